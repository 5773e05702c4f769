/*
 * Keeps server-side damage records for a mob and pays out experience from them. OnStartServer
 * creates the per-attacker damage tally and the PlayerStats cache. ReceiveDamage, called for each
 * hit, adds to the tally and grants hit experience at once. GiveXP then pays the kill reward
 * according to xpDropType, using the same tally. Both experience formulas shrink as the level gap
 * between player and mob grows.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Mirror;

public class MobDamageHandler : NetworkBehaviour
{
    public enum XpDropType
    {
        OnHit,
        Shared, //Shared based on contribution
        Single //For the highest contributor
    }

    private Dictionary<GameObject, int> damageDealt;

    private Dictionary<GameObject, PlayerStats> playerCache;
    MobStats stats;
    MobCombat combat;
    MobDrops drops;

    public XpDropType xpDropType = XpDropType.OnHit;
    public int xpOnKill = 5;

    bool setup;

    public override void OnStartServer()
    {
        damageDealt = new Dictionary<GameObject, int>();
        playerCache = new Dictionary<GameObject, PlayerStats>();

        stats = GetComponent<MobStats>();
        combat = GetComponent<MobCombat>();
        drops = GetComponent<MobDrops>();
        
        setup = true;
    }

    public void ReceiveDamage(GameObject attacker, int damage)
    {
        if (combat.InCombat == false)
        {
            // A hit on a mob out of combat starts a new fight, so earlier tallies are dropped.
            damageDealt = new Dictionary<GameObject, int>();
            playerCache = new Dictionary<GameObject, PlayerStats>();
        }

        if (damageDealt.ContainsKey(attacker) == true)
        {
            int tmp = damageDealt[attacker];
            tmp += damage;
            // Each tally stays within 0 to maxHp, which keeps a Shared damage fraction at most 1.
            tmp = Mathf.Clamp(tmp, 0, stats.maxHp);
            damageDealt[attacker] = tmp;
        }
        else
        {
            playerCache.Add(attacker, attacker.GetComponent<PlayerStats>());
            damageDealt.Add(attacker, Mathf.Clamp(damage, 0, stats.maxHp));
        }

        playerCache[attacker].ReceiveXp(CalculateXPOnHit(playerCache[attacker], damage), transform.position);
    }

    public void GiveXP()
    {
        if (xpDropType == XpDropType.OnHit)
        {
            KeyValuePair<GameObject, int> dealer = HighestDamage(damageDealt);

            // A destroyed attacker compares equal to null in Unity and gets nothing.
            if (dealer.Key != null)
            {
                PlayerStats p = dealer.Key.GetComponent<PlayerStats>();
                int xp = CalculateXPOnDeath(p, xpOnKill);
                p.ReceiveXp(xp, transform.position);
                return;
            }
        }
        else if (xpDropType == XpDropType.Single)
        {
            KeyValuePair<GameObject, int> dealer = HighestDamage(damageDealt);

            if (dealer.Key != null)
            {
                dealer.Key.GetComponent<PlayerStats>().ReceiveXp(xpOnKill, transform.position);
                return;
            }
        }
        else if (xpDropType == XpDropType.Shared)
        {
            foreach (var item in damageDealt)
            {
                if (item.Key != null)
                {
                    PlayerStats p = item.Key.GetComponent<PlayerStats>();
                    // Example: maxHp 100, 40 damage and xpOnKill 5 give 0.4 × 5 = 2, while 10
                    // damage gives 0.5, truncated to 0.
                    float dmgPercent = (float)item.Value / stats.maxHp;
                    p.ReceiveXp((int)(dmgPercent * xpOnKill), transform.position);
                }
            }

        }
    }

    KeyValuePair<GameObject, int> HighestDamage(Dictionary<GameObject, int> damages)
    {
        // First throws on an empty dictionary, so OnHit and Single need at least one recorded hit.
        // On a tie, the earlier entry is kept.
        KeyValuePair<GameObject, int> maxDamageDealer = damages.First();

        foreach (var item in damages)
        {
            if (item.Value > maxDamageDealer.Value)
            {
                maxDamageDealer = item;
            }
        }

        return maxDamageDealer;
    }


    private int CalculateXPOnDeath(PlayerStats player, int inXp)
    {
        // More than 10 levels apart gives nothing, and otherwise the result is at least 1. For
        // example, xpOnKill 5 with a 3-level gap gives 5 / 3 / 5 = 0, which is raised to 1.
        int dif = Mathf.Abs(player.currentLevel - stats.level);

        if (dif > 10)
        {
            return 0;
        }
        dif = Mathf.Abs(dif);
        if (dif == 0) dif = 1;

        int outXp = inXp / dif / 5;
        if (outXp == 0) outXp = 1;

        return outXp;
    }

    private int CalculateXPOnHit(PlayerStats player, int damage)
    {
        // Clamped to the health the hit took (already subtracted from currentHp) so overkill earns
        // no extra.
        damage = Mathf.Clamp(damage, 0, stats.currentHp + damage);
        // Example: 50 damage that leaves currentHp at −20 counts as 30, and with a 2-level gap
        // that is 30 / 2 / 5 = 3 XP.
        int dif = Mathf.Abs(player.currentLevel - stats.level);

        if (dif > 10)
        {
            return 0;
        }
        dif = Mathf.Abs(dif);
        if (dif == 0) dif = 1;

        int outXp = damage / dif / 5;
        if (outXp == 0) outXp = 1;

        return outXp;
    }
}
