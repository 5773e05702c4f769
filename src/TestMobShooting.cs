/*
 * Server-only mob behaviour. One coroutine picks a random player within 7 units every 2 seconds.
 * The other fires at that target every 0.5–1.5 seconds until the mob is dead.
 */
using System.Collections;
using UnityEngine;

[RequireComponent(typeof(Shooting))]
[RequireComponent(typeof(MobStats))]
public class TestMobShooting : Mirror.NetworkBehaviour
{
    Shooting shooting;
    MobStats stats;
    GameObject toFireAt;

    
    public override void OnStartServer(){
        shooting = GetComponent<Shooting>();
        stats = GetComponent<MobStats>();
        StartCoroutine(ShootLoop());
        StartCoroutine(FindPlayerLoop());
    }
    IEnumerator FindPlayerLoop(){
        Collider2D[] cols = Physics2D.OverlapCircleAll(transform.position,7,LayerMask.GetMask("Players"));
        if (cols.Length != 0){
            toFireAt = cols[Random.Range(0,cols.Length)].gameObject;
        }
        else{
            toFireAt = null;
        }
        yield return new WaitForSeconds(2f);
        // Starts a new copy of this coroutine, so the search repeats for as long as the mob
        // exists, even after it dies.
        StartCoroutine(FindPlayerLoop());
        
    }

    IEnumerator ShootLoop(){
        while(true){
            // Death ends only the shooting; the target search keeps running.
            if(stats.IsDead){yield break;}
            if(toFireAt){
                Vector2 shootDir = toFireAt.transform.position - transform.position;
                shootDir.Normalize();
                // Adds up to ±5° of random spread.
                shootDir = Quaternion.Euler(0,0,Random.Range(-5f,5f)) * shootDir;
                // Spawns one unit out from the mob's centre, at speed 8, with projectile id 0,
                // damage 5, hitting only players.
                shooting.ShootProjectile(shootDir + (Vector2)transform.position,shootDir,8,0,5,Projectile.HitFlags.Players);
            }
            yield return new WaitForSeconds(Random.Range(.5f,1.5f));
        }
        
    }
}
