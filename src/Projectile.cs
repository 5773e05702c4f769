/*
 * A 2D projectile whose setup depends on where it runs: the server, a remote client, a host, or
 * the client that fired it. The server and host track the shooter and the connections that watch
 * it, and only they handle trigger contacts. CalculateCollision filters by layer and HitFlags,
 * applies damage, and raycasts for an exact hit point and normal. It then plays the hit effect
 * locally if this instance is also a client, and sends a ProjectileDestroyMessage tagged with
 * `guid` to every observer. Hit stops the lifetime timeout, spawns a particle and its shadow,
 * plays a sound, and removes the object one second later.
 */
using Mirror;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Projectile : MonoBehaviour
{
    public int damage;
    [SerializeField] Vector3 startPos;
    Vector2 realPosition;
    Rigidbody2D rigid;
    [SerializeField] float bulletDamp;
    [SerializeField] Material shadowMaterial;
    /// <summary>
    /// Set by SpawnServer and SpawnHost; OnTriggerEnter2D ignores contacts while it is false.
    /// </summary>
    public bool isServer;

    [SerializeField] AudioSource audio;
    [SerializeField] AudioClip enemyHit;
    [SerializeField] AudioClip otherHit;
    public enum AudioType
    {
        Terrain,
        Player,
        Enemy,
    }
    /// <summary>
    /// Used both as the timeout before self-destruction and as the span of the shadow's rise in
    /// UpdateShadow.
    /// </summary>
    float lifeTime;
    private bool isClient;
    public Guid guid;
    private bool isLocalPlayersProjectile = false;

    [SerializeField] GameObject particle;

    private Animator anim;

    public GameObject shotFrom;
    GameObject spawnedShadow;
    private float timeSinceSpawn;
    private Coroutine destroyRoutine;
    /// <summary>
    /// Connections that receive the destroy message; assigned only by SpawnServer and SpawnHost.
    /// </summary>
    public Dictionary<int, NetworkConnection>.ValueCollection observers;
    /// <summary>
    /// Set just before the timeout destroys the object, so a late Hit call does nothing.
    /// </summary>
    private bool destroyed;

    /// <summary>
    /// Bit flags that can be combined; Players | Enemies (value 3) lets the projectile damage both.
    /// </summary>
    [Flags]
    public enum HitFlags
    {
        None = 0,

        Players = (1 << 0),
        Enemies = (1 << 1)
    }
    public HitFlags flags = HitFlags.None;



    private void Awake()
    {
        anim = GetComponent<Animator>();
        startPos = transform.position;
        rigid = GetComponent<Rigidbody2D>();
    }

    private void FixedUpdate()
    {
        // Only the firing client's copy on a non-server instance integrates the predicted
        // position, advancing it by velocity for each physics step.
        if (!isServer && isLocalPlayersProjectile && rigid != null)
        {
            realPosition += rigid.velocity * Time.fixedDeltaTime;
        }
        
    }

    private void Update()
    {
        if (isLocalPlayersProjectile)
            UpdatePosition();

        if (isClient)
            UpdateShadow();
    }

    void UpdatePosition()
    {
        // Moves at most bulletDamp units per frame toward the predicted position; with bulletDamp
        // 0.5 a 2-unit gap closes in 4 frames.
        transform.position = Vector3.MoveTowards(transform.position, realPosition, bulletDamp);
    }

    void SpawnShadow(float rot)
    {
        // Requires the first child to be the shadow object, which starts one unit below the
        // projectile.
        spawnedShadow = transform.GetChild(0).gameObject;
        spawnedShadow.transform.rotation = Quaternion.Euler(0, 0, rot);
        spawnedShadow.transform.position = (Vector2)transform.position + Vector2.down;
    }

    public void SpawnServer(ProjectileSpawnMessage msg, Dictionary<int, NetworkConnection>.ValueCollection observers, GameObject shotFrom)
    {
        this.observers = observers;
        this.shotFrom = shotFrom;
        lifeTime = msg.timeAlive;
        destroyRoutine = StartCoroutine(DestroyInTime(lifeTime));
        isServer = true;
    }

    public void SpawnClient(ProjectileSpawnMessage msg)
    {

        rigid.velocity = msg.velocity;
        lifeTime = msg.timeAlive;
        destroyRoutine = StartCoroutine(DestroyInTime(lifeTime));
        SpawnShadow(msg.rotation);
        isClient = true;
    }

    /// <summary>
    /// A host runs the client setup for visuals and sets the server fields, so it both simulates
    /// hits and shows them.
    /// </summary>
    internal void SpawnHost(ProjectileSpawnMessage msg, Dictionary<int, NetworkConnection>.ValueCollection observers, GameObject shotFrom)
    {
        SpawnClient(msg);
        isServer = true;
        this.observers = observers;
        this.shotFrom = shotFrom;
    }

    public void SpawnClient(ProjectileSpawnMessage msg, GameObject shotFrom)
    {

        lifeTime = msg.timeAlive;
        realPosition = msg.position;
        rigid.velocity = msg.velocity;
        // The sprite appears one unit from the shooter along the direction of travel, while the
        // predicted position starts at the message's position.
        transform.position = (Vector2)shotFrom.transform.position + msg.velocity.normalized;
        this.shotFrom = shotFrom;
        isLocalPlayersProjectile = true;

        destroyRoutine = StartCoroutine(DestroyInTime(lifeTime));

        SpawnShadow(msg.rotation);
        isClient = true;
    }

    IEnumerator DestroyInTime(float time)
    {
        yield return new WaitForSeconds(time);
        destroyed = true;
        Destroy(gameObject);
    }

    private void UpdateShadow()
    {
        if (spawnedShadow == null)
            return;

        timeSinceSpawn += Time.deltaTime;

        // The lerp factor is timeSinceSpawn / lifeTime - 0.1, clamped to 0..1 by Vector2.Lerp. The
        // shadow stays one unit below for the first tenth of the lifetime, then rises to meet the
        // projectile. With lifeTime 2 and 1 second elapsed, t is 0.4 and the offset is (0, -0.6).
        Vector2 spawnedShadowPos = Vector2.Lerp(Vector2.down, Vector2.zero, timeSinceSpawn / lifeTime - 0.1f);
        Vector2 shadowPos = (Vector2)transform.position + spawnedShadowPos;

        spawnedShadow.transform.position = shadowPos;
    }

    public void Hit(Vector2 pos, Vector2 normal, AudioType hitType)
    {
        if (destroyed)
            return;

        // Cancels the lifetime timeout so the one-second post-hit removal below replaces it.
        StopCoroutine(destroyRoutine);

        anim.SetTrigger("Hit");
        Destroy(spawnedShadow);
        rigid.velocity = Vector3.zero;
        
        // Converts the surface normal into a Z angle in degrees so the particle faces away from
        // the surface.
        float angle = Mathf.Atan2(normal.y, normal.x) * Mathf.Rad2Deg;

        GameObject spawnedParticle = Instantiate(particle);

        spawnedParticle.transform.rotation = Quaternion.Euler(0, 0, angle);
        spawnedParticle.transform.position = pos;
        spawnedParticle.transform.SetParent(transform);

        // A second copy placed 1/8 unit lower with the shadow material acts as the particle's
        // shadow and is parented to it.
        GameObject particleShadow = Instantiate(particle);
        particleShadow.transform.rotation = spawnedParticle.transform.rotation;
        particleShadow.transform.position = pos;
        particleShadow.transform.position += Vector3.down * 0.125f;
        particleShadow.transform.SetParent(spawnedParticle.transform);
        particleShadow.GetComponent<SpriteRenderer>().material = shadowMaterial;

        spawnedParticle.GetComponent<SpriteRenderer>().sortingOrder = 1;

        destroyRoutine = StartCoroutine(DestroyInTime(1f));

        // Terrain hits use otherHit; player and enemy hits both use enemyHit.
        if (audio.isActiveAndEnabled)
        {
            switch (hitType)
            {
                case AudioType.Terrain:
                    audio.clip = otherHit;
                    break;
                case AudioType.Player:
                case AudioType.Enemy:
                    audio.clip = enemyHit;
                    break;
            }
            audio.Play();
        }
    }

    void FreezeProjectile()
    {
        rigid.isKinematic = true;
        GetComponent<Collider2D>().enabled = false;
    }

    private bool hitSomething = false;

    public void CalculateCollision(GameObject hit)
    {
        // A projectile reports at most one hit; later contacts are ignored.
        if (hitSomething)
            return;

        bool didDamage = false;

        // The shooter, other projectiles and items never stop the projectile.
        if (hit == shotFrom)
            return;

        if (hit.layer == LayerMask.NameToLayer("Projectiles"))
            return;

        if (hit.layer == LayerMask.NameToLayer("Items"))
            return;

        AudioType type = AudioType.Terrain;

        // Dead enemies, like dead or invulnerable players below, return early, so the projectile
        // keeps flying through them.
        if (flags.HasFlag(HitFlags.Enemies) && hit.layer == LayerMask.NameToLayer("Enemy"))
        {
            MobCombat enemyCombat = hit.gameObject.GetComponent<MobCombat>();
            if (enemyCombat.IsDead)
                return;

            enemyCombat.TakeDamage(shotFrom, damage);
            didDamage = true;
            type = AudioType.Enemy;
        }

        if (flags.HasFlag(HitFlags.Players) && hit.layer == LayerMask.NameToLayer("Players"))
        {
            PlayerCombat playerCombat = hit.gameObject.GetComponent<PlayerCombat>();
            if (playerCombat.IsDead || playerCombat.IsInvulnerable)
                return;

            playerCombat.TakeDamage(shotFrom, damage);
            didDamage = true;
            type = AudioType.Player;
        }

        // Obstacles stop the projectile whatever its flags are.
        if (hit.layer == LayerMask.NameToLayer("Obstacles"))
        {
            didDamage = true;
            type = AudioType.Terrain;
        }

        // Any other contact, or a target whose flag is not set, leaves the projectile flying.
        if (!didDamage)
            return;

        bool sendTelePortedDestroy = true;

        Physics2D.Raycast(this.transform.position, transform.right, 1f);
        // Casts 1 unit along the projectile's facing to find the collider it touched and read an
        // exact point and normal, skipping its own collider.
        RaycastHit2D[] hits = Physics2D.RaycastAll(transform.position, transform.right, 1f);
        for (int i = 0; i < hits.Length; i++)
        {
            RaycastHit2D rayHit = hits[i];
            if (rayHit.collider.gameObject == this.gameObject)
                continue;

            if (rayHit.collider.gameObject == hit.gameObject)
            {

                Vector2 normal = rayHit.normal;
                Vector2 pos = rayHit.point;

                // A dedicated server only sends the message; a host also shows the effect itself.
                if (isClient)
                    Hit(pos, normal, type);

                ProjectileDestroyMessage destroyMsg = new ProjectileDestroyMessage();
                destroyMsg.hitNormal = normal;
                destroyMsg.hitPos = pos;
                destroyMsg.id = guid;
                destroyMsg.hitType = type;

                foreach (NetworkConnection item in observers)
                {
                    item.Send(destroyMsg);
                }

                // Freezes the projectile and removes it after 2 seconds, which leaves time for the
                // message to go out.
                StartCoroutine(Destroy());
                sendTelePortedDestroy = false;
                hitSomething = true;
                break;
            }
        }

        if (hits.Length == 0)
        {
            sendTelePortedDestroy = true;
        }

        // This is the fallback used when the forward ray did not reach the touched object. It
        // casts toward the nearest point on that object's collider, using the composite collider
        // when the collider belongs to one.
        if (sendTelePortedDestroy)
        {
            Collider2D hitCollider = hit.gameObject.GetComponent<Collider2D>();
            Vector2 closestPoint;
            if (hitCollider.usedByComposite)
                closestPoint = hitCollider.composite.ClosestPoint(transform.position);
            else
                closestPoint = hitCollider.ClosestPoint(transform.position);
            Vector2 direction = closestPoint - (Vector2)transform.position;

            Physics2D.Raycast(this.transform.position, direction, 1f);
            RaycastHit2D[] telePortedhits = Physics2D.RaycastAll(transform.position, direction, 1f);
            foreach (RaycastHit2D rayHit in telePortedhits)
            {
                if (rayHit.collider.gameObject == this.gameObject)
                    continue;

                // The first hit here that is not the projectile itself is used, even if it belongs
                // to a different object.
                if (rayHit && rayHit.collider.gameObject != this.gameObject)
                {
                    Vector2 normal = rayHit.normal;
                    Vector2 pos = rayHit.point;

                    if (isClient)
                        Hit(pos, normal, type);

                    ProjectileDestroyMessage destroyMsg = new ProjectileDestroyMessage();
                    destroyMsg.hitNormal = normal;
                    destroyMsg.hitPos = pos;
                    destroyMsg.id = guid;
                    destroyMsg.hitType = type;

                    foreach (NetworkConnection item in observers)
                    {
                        item.Send(destroyMsg);
                    }

                    hitSomething = true;

                    StartCoroutine(Destroy());
                    break;
                }
            }
        }
    }

    private void OnTriggerEnter2D(Collider2D collision)
    {
        // Only the server decides collisions; clients react to the destroy message instead.
        if (!isServer)
            return;

        if (hitSomething)
            return;

        GameObject hit = collision.gameObject;
        CalculateCollision(hit);
    }

    /// <summary>
    /// Coroutine that makes the body kinematic and disables its collider right away so no further
    /// contacts occur, then destroys the object after 2 seconds.
    /// </summary>
    private IEnumerator Destroy()
    {
        rigid.isKinematic = true;
        GetComponent<Collider2D>().enabled = false;

        yield return new WaitForSeconds(2);
        Destroy(this.gameObject);
    }
}
