/*
 * Holds a networked player's health, mana, XP, level, attributes and class as Mirror SyncVars, so
 * values changed on the server reach every client. On server start it caches the effects and
 * inventory components and begins a regeneration loop. ReceiveXp carries XP across level
 * thresholds and asks the effects component for XP and level-up indicators; it relies on
 * `effects`, which is only assigned in OnStartServer. The weapon-equipped flag is read from the
 * inventory where one is cached and written back to its SyncVar, whose hook shows or hides the
 * weapon through the combat component on clients.
 */
using Mirror;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PlayerStats : NetworkBehaviour
{
    [SyncVar] public int maxHp;
    [SyncVar] public int currentHp;
    [SyncVar] public int maxMp;
    [SyncVar] public int currentMp;

    [SyncVar] public int currentXp;
    [SyncVar] public int currentLevel = 1;

    [SyncVar] public int strength = 1;
    [SyncVar] public int dexterity = 1;
    [SyncVar] public int agility = 1;
    [SyncVar] public int constitution = 1;
    [SyncVar] public int intelligence = 1;
    [SyncVar] public int wisdom = 1;

    public float accuracy = 1f;

    public float AttackSpeed
    {
        get
        {
            // The inventory is cached only on the server and the local player, so other instances
            // get float.MaxValue; the equipped flag from the lookup is discarded.
            if (inventory != null)
                return inventory.GetEquippedItem(Item.SlotEquipable.Mainhand, out _).stats.attackSpeed;
            else
                return float.MaxValue;
        }
    }

    private PlayerEffects effects;
    private PlayerInventory inventory;
    private PlayerCombat combat;

    [SyncVar] public Class playerClass = Class.Ranger;

    public bool IsDead
    {
        get
        {
            return currentHp <= 0;
        }
    }

    [SyncVar(hook = nameof(OnWeaponEquippedChanged))]
    public bool hasWeaponEquipped;

    public bool HasWeaponEquipped
    {
        get
        {
            // Remote players' copies on a client cache no inventory, so they can only report the
            // synced value.
            if (!isLocalPlayer && isClient)
                return hasWeaponEquipped;

            bool equipped = false;
            if (inventory != null)
            {
                inventory.GetEquippedItem(Item.SlotEquipable.Mainhand, out equipped);
            }
            // Writing the SyncVar on every read keeps it in step with the inventory.
            hasWeaponEquipped = equipped;
            return equipped;
        }
    }

    /// <summary>
    /// Runs on clients when the synced flag changes, using `combat`, which is cached in
    /// OnStartClient.
    /// </summary>
    private void OnWeaponEquippedChanged(bool old, bool newValue)
    {
        if (newValue)
        {
            combat.ShowWeapon();
            return;
        }
        combat.HideWeapon();
    }

    /// <summary>
    /// The XP needed for the next level grows linearly: level 1 needs 20, level 3 needs 60.
    /// </summary>
    public int LevelXP => currentLevel * 20;

    public override void OnStartServer()
    {
        effects = GetComponent<PlayerEffects>();
        inventory = GetComponent<PlayerInventory>();
        StartCoroutine(HealRoutine());
    }

    public override void OnStartLocalPlayer()
    {
        inventory = GetComponent<PlayerInventory>();
    }

    public override void OnStartClient()
    {
        combat = GetComponent<PlayerCombat>();
    }

    public void ReceiveXp(int xp, Vector2 position)
    {
        ReceiveXp(xp);

        if (xp > 0)
        {
            effects.TargetRpcXpIndicator(xp, position);
        }
    }

    public void ReceiveXp(int xp)
    {
        int remainingXp = xp;
        bool levelUp = false;
        // Example: level 1 with 15 XP receives 30; 5 completes level 1 (level 2, XP 0), then 25 is
        // less than the 40 needed, so XP ends at 25.
        while (remainingXp != 0)
        {
            int neccessaryForLevel = LevelXP - currentXp;
            if (remainingXp >= neccessaryForLevel)
            {
                remainingXp -= neccessaryForLevel;
                currentXp = 0;
                currentLevel = currentLevel + 1;
                levelUp = true;
            }
            else
            {
                currentXp = currentXp + remainingXp;
                remainingXp = 0;
            }
        }

        // Only one level-up RPC is sent, even when several levels were gained in one call.
        if (levelUp)
        {
            effects.RpcLevelUp();
        }
    }

    IEnumerator HealRoutine()
    {
        // Each tick adds 5 HP and 5 MP, then clamps them to 0 through the current maximum.
        currentHp = currentHp + 5;
        currentHp = Mathf.Clamp(currentHp, 0, maxHp);

        currentMp = currentMp + 5;
        currentMp = Mathf.Clamp(currentMp, 0, maxMp);

        yield return new WaitForSeconds(2f);

        // Each pass starts the next pass and then ends, giving one tick every 2 seconds.
        StartCoroutine(HealRoutine());
    }
}
