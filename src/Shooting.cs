/*
 * Fires networked projectiles. ShootProjectile runs on the server (or host): it builds the
 * projectile locally, then sends a spawn message to the shooter's own connection and to every
 * other observer. Clients handle that message in OnProjectileSpawn to make their own copy, and
 * OnProjectileDestroy plays the hit on it. spawnedProjectiles maps each projectile's GUID to its
 * local copy so destroy messages can find it. The handlers are registered only when the local
 * player starts.
 */
using System;
using System.Collections.Generic;
using Mirror;
using UnityEngine;

public class Shooting : NetworkBehaviour
{
    [SerializeField]
    private GameObject projectilePrefab;

    /// <summary>
    /// Filled on clients, and on a host, for its own shots. The dedicated-server path never adds to
    /// it.
    /// </summary>
    Dictionary<Guid, Projectile> spawnedProjectiles = new Dictionary<Guid, Projectile>();

    public override void OnStartLocalPlayer()
    {
        RegisterHandlers();
    }

    private void RegisterHandlers(){
        NetworkClient.RegisterHandler<ProjectileDestroyMessage>(OnProjectileDestroy);
        NetworkClient.RegisterHandler<ProjectileSpawnMessage>(OnProjectileSpawn);
    }

    private void OnProjectileSpawn(NetworkConnection conn, ProjectileSpawnMessage msg){
        // On a host, ShootProjectile has already created and stored this projectile, so making a
        // second copy is skipped.
        if(netIdentity.isClient && netIdentity.isServer){return;}
        
        Projectile baseObject;
        baseObject = Instantiate(projectilePrefab,msg.position,Quaternion.Euler(0,0, msg.rotation)).GetComponent<Projectile>();
        baseObject.guid = msg.projGUID;
        // isRecievers is true only in the message sent to the shooter's own connection. That copy
        // gets this shooter's GameObject.
        if (msg.isRecievers){
            baseObject.SpawnClient(msg,gameObject);

        }
        else{
            
            baseObject.SpawnClient(msg);
        }
        // Dictionary.Add throws if this GUID is already stored.
        spawnedProjectiles.Add(msg.projGUID,baseObject);
        
    }

    private void OnProjectileDestroy(NetworkConnection conn, ProjectileDestroyMessage msg){
        try{
            // An unknown GUID makes the indexer throw, and the catch below ignores the message.
            Projectile baseObject = spawnedProjectiles[msg.id];
            spawnedProjectiles.Remove(msg.id);
            // Unity's null check catches a projectile whose GameObject has already been destroyed.
            // It has still been removed from the map above.
            if(baseObject == null){return;}
            
            baseObject.Hit(msg.hitPos,msg.hitNormal, msg.hitType);
        }catch(KeyNotFoundException){
            return;
        }
        
    }

    public void ShootProjectile(Vector2 spawnPosition, Vector2 spawnDirection, float projectileVelocity,int projectileID,int damage, Projectile.HitFlags flags, NetworkConnection shotBy = null){
        
        // With no observers, nothing is spawned at all, not even on the server.
        if(netIdentity.observers == null || netIdentity.observers.Count == 0){
            print("no observers");
            return;
        }

        Vector2 velocity = spawnDirection * projectileVelocity;
        // Angle of travel in degrees. For example, velocity (0, 8) gives Atan2(8, 0), which is
        // 90°.
        float rotation = Mathf.Atan2(velocity.y, velocity.x) * Mathf.Rad2Deg;
        Guid guid = Guid.NewGuid();
        ProjectileSpawnMessage spawn = new ProjectileSpawnMessage{
            projGUID = guid,
            position = spawnPosition,
            velocity = velocity,
            rotation = rotation,
            timeAlive = 1.5f,
            isRecievers = true
        };


        GameObject proj = Instantiate(projectilePrefab,spawnPosition,Quaternion.Euler(0,0,rotation));
        proj.GetComponent<Rigidbody2D>().velocity = velocity;
        Projectile baseObject = proj.GetComponent<Projectile>();
        baseObject.damage = damage;
        baseObject.flags = flags;
        baseObject.guid = guid;

        Dictionary<int, NetworkConnection>.ValueCollection observers = netIdentity.observers.Values;
        baseObject.isServer = true;
        // A host is also a client, so it keeps the projectile in the map to receive its destroy
        // message.
        if(isClient){
            baseObject.SpawnHost(spawn, observers, gameObject);
            spawnedProjectiles.Add(spawn.projGUID,baseObject);
        }
        else{
            baseObject.SpawnServer(spawn, observers, gameObject);
        }

        // This is null when no client owns the object, as with server-run mobs. The shooter then
        // receives no owner message.
        NetworkConnection source = connectionToClient;
        if(source != null){
            source.Send(spawn);
        }

        //send to other clients
        spawn.isRecievers = false;
        // The shooter's own connection is skipped because it was already sent the isRecievers =
        // true version.
        foreach (var observer in observers){
            if(observer != connectionToClient){
                observer.Send(spawn);
            }
        }
    }

    

}
