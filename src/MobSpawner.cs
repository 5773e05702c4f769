/*
 * Spawns mobs on the server for one spawner. LoadSpawner fills its settings from a map record.
 * OnStartServer looks up the MobInfo and starts a loop that adds one mob per random interval while
 * fewer than maxMobsSpawned exist. Each mob lowers curMobsSpawned when disabled.
 */
using UnityEngine;
using Mirror;
using System;
using System.Collections;
using static MapHandler;

public class MobSpawner : NetworkBehaviour
{
    public int maxMobsSpawned;
	public int curMobsSpawned;

	public float minSpawnTime, maxSpawnTime;
	public int mobID;
	public float roamRadius;

    public GameObject mobPrefab;
    MobInfo info;

    public override void OnStartServer() {
        info = MobHandler.GetMobInfo(mobID);
        curMobsSpawned = 0;
        StartCoroutine(SpawnMobLoop());
    }
    /// <summary>
    /// Each pass spawns at most one mob, then waits between minSpawnTime and maxSpawnTime. It
    /// repeats only while the server is active and otherwise resets the count.
    /// </summary>
    IEnumerator SpawnMobLoop() {
        if(curMobsSpawned < maxMobsSpawned) {
            SpawnMob();
            curMobsSpawned++;
        }
        yield return new WaitForSeconds(UnityEngine.Random.Range(minSpawnTime, maxSpawnTime));
        if (!NetworkServer.active) {
            curMobsSpawned = 0;
        } else {
            StartCoroutine(SpawnMobLoop());
        }
    }
    void SpawnMob() {
        // The offset is drawn from a square of side 2×roamRadius, so a corner spawn can lie
        // outside roamRadius.
        GameObject mob = Instantiate(mobPrefab, transform.position + new Vector3(UnityEngine.Random.Range(-roamRadius, roamRadius), UnityEngine.Random.Range(-roamRadius, roamRadius)), Quaternion.identity);
        NetworkServer.Spawn(mob);
        // Setup runs after Spawn and needs this spawner and the looked-up info.
        mob.GetComponent<MobMovement>().Setup(this, info);
    }

    public void LoadSpawner(SpawnerDetails item) {
        // A local position, so it is relative to the chunk object this spawner is parented to.
        transform.localPosition = new Vector2(item.posX, item.posY);
        maxMobsSpawned = item.maxMobsSpawned;
        curMobsSpawned = 0;
        minSpawnTime = item.minSpawnTime;
        maxSpawnTime = item.maxSpawnTime;
        mobID = item.mobID;
        roamRadius = item.roamRadius;
    }
}
