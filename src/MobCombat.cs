/*
 * Handles damage and death for a mob on the server. TakeDamage lowers HP, triggers client effects
 * and damage tracking, and makes the mob flinch for 0.2 s. At zero HP the mob drops items, stops
 * moving, grants XP and is destroyed one second later. Setup must run first; MobMovement.Setup
 * calls it.
 */
using Mirror;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class MobCombat : MonoBehaviour
{
    private MobStats stats;
    private MobMovement movement;
    private MobDamageHandler experienceDrop;
    private MobEffects effects;
    private NetworkAnimator anim;
    Coroutine damageRoutine;
    public bool IsFlinching { get; private set; }
    public bool IsDead { get; private set; }
    public bool InCombat = true;

    public void Setup() {
        stats = GetComponent<MobStats>();
        anim = GetComponent<NetworkAnimator>();
        movement = GetComponent<MobMovement>();
        effects = GetComponent<MobEffects>();
        experienceDrop = GetComponent<MobDamageHandler>();
    }

    /// <summary>
    /// A new hit stops the previous damage routine, so IsFlinching clears 0.2 s after the latest
    /// hit rather than the first.
    /// </summary>
    public void TakeDamage(GameObject hitBy, int damage) {
        if (IsDead) {
            return;
        }
        damageRoutine.StopCoroutineIfRunning(this);
        damageRoutine = StartCoroutine(DamageRoutine(hitBy, damage));
    }

    IEnumerator DamageRoutine(GameObject attacker, int damage) {
        IsFlinching = true;
        // Damage is capped at the remaining HP: 15 damage against 10 HP records 10 and leaves 0.
        // Negative damage becomes 0.
        damage = Mathf.Clamp(damage, 0, stats.currentHp);
        stats.currentHp = stats.currentHp - damage;

        effects.RpcFlash();
        effects.RpcDamageIndicator(damage);
        experienceDrop.ReceiveDamage(attacker, damage);
        anim.SetTrigger("Hit");

        if (stats.currentHp <= 0) {
            // StartCoroutine runs Die up to its first yield at once, so IsDead is already true and
            // later hits return early.
            StartCoroutine(Die());
        }
        yield return new WaitForSeconds(0.2f);
        IsFlinching = false;
    }

    IEnumerator Die() {
        GetComponent<MobDrops>().DropItems();
        anim.SetTrigger("Die");
        movement.StopMovement();
        IsDead = true;
        effects.RpcDie();
        experienceDrop.GiveXP();
        yield return new WaitForSeconds(1);
        NetworkServer.Destroy(gameObject);
    }

}
