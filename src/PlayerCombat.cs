using System.Collections;
using System.Collections.Generic;
using Mirror;
using UnityEngine;

[RequireComponent(typeof(PlayerStats))]
[RequireComponent(typeof(PlayerEffects))]
[RequireComponent(typeof(NetworkAnimator))]
//The equipment script is also there but, we couldn't add it here because of iteration order
[RequireComponent(typeof(PlayerMovement))]
public class PlayerCombat : NetworkBehaviour
{
    //Script References
    private PlayerStats stats;
    private PlayerEffects effects;
    private PlayerMovement movement;
    private PlayerInventory inventory;
    private NetworkAnimator anim;
    private PlayerShooting shooting;

    private Coroutine damageRoutine;

    /// <summary>
    /// Server-side only: stats is assigned in OnStartServer and OnStartLocalPlayer.
    /// </summary>
    public bool IsDead
    {
        get { return stats.IsDead; }
    }

    public bool HasWeaponEquipped
    {
        get { return stats.HasWeaponEquipped; }
    }

    /// <summary>
    /// Returns Whether or not the player is invulnerable, will return true if they are dashing
    /// </summary>
    public bool IsInvulnerable
    {
        get { return movement.dashing; }
    }

    public bool CanAttack { get; set; } = true;

    public override void OnStartClient()
    {
        shooting = GetComponent<PlayerShooting>();
    }

    /// <summary>
    /// Init the scripts for the game objects this script is attached to
    /// </summary>
    public override void OnStartServer()
    {
        stats = GetComponent<PlayerStats>();
        effects = GetComponent<PlayerEffects>();
        anim = GetComponent<NetworkAnimator>();
        movement = GetComponent<PlayerMovement>();
        inventory = GetComponent<PlayerInventory>();
    }

    /// <summary>
    /// Start the local player, ensure their stats are all there
    /// </summary>
    public override void OnStartLocalPlayer()
    {
        stats = GetComponent<PlayerStats>();
    }

    /// <summary>
    /// Server only, since inventory, effects and anim are set only in OnStartServer.
    /// </summary>
    public void TakeDamage(GameObject attacker, int damage)
    {
        if (stats.IsDead)
            return;
        
        //Stop the damage coroutine before starting it
        Extensions.StopCoroutineIfRunning(damageRoutine, this);

        int realDamage = CalculateRealDamage(attacker, damage);
        
        damageRoutine = StartCoroutine(DamageRoutine(attacker, realDamage));
    }

    int CalculateRealDamage(GameObject attacker, int damage)
    {
        Item item = inventory.GetEquippedItem(Item.SlotEquipable.Body, out _);

        // Defense is subtracted as is, e.g. 10 damage minus 4 defense is 6; a result below 0 is
        // clamped to 0 later.
        return damage - item.stats.defenseStat;

    }
    
    
    public IEnumerator DamageRoutine(GameObject attacker, int damage)
    {
        //Clamp the damage to ensure that we're not dealing more damage than the player has health
        damage = Mathf.Clamp(damage, 0, stats.currentHp);

        // Writes the SyncVar so the new hp syncs to clients.
        stats.currentHp = stats.currentHp - damage;

        //Flash the player that they're being hit, and tell them what was done to them via the damage indicator
        //The indicator only shows if damage was actually dealt
        effects.RpcFlash();
        if(damage > 0 )
        effects.RpcDamageIndicator(damage);
        
        //This is the hit trigger, will activate the hurt animation
        anim.SetTrigger("Hit");

        // The wait changes nothing after the hit, but it sets how long damageRoutine counts as
        // running.
        yield return new WaitForSeconds(0.2f);
    }

    internal void HideWeapon()
    {
        // shooting is set only in OnStartClient, so on a dedicated server this is null.
        shooting.HideWeapon();
    }

    internal void ShowWeapon()
    {
        shooting.ShowWeapon();
    }
}
