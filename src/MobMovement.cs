/*
 * Makes a mob wander around its spawner. Setup links the components, generates drops, sets the
 * synced mobID and starts MovementLoop. MovementLoop picks a point inside the spawner's roam
 * radius, moves toward it each frame (slower while flinching), idles 0.5–10 s and repeats.
 * Knockback pushes the mob away from a hit. OnDisable frees the mob's slot in its spawner.
 */
using Mirror;
using UnityEngine;
using System.Collections;

public class MobMovement : MonoBehaviour
{
    private MobSpawner spawnedFrom;
    private NetworkAnimator animator;
    private MobCombat mobCombat;
    [SerializeField]
    public float minMoveDist = 1.5f, maxMoveDist = 5f;
    Coroutine movementRoutine;
    Coroutine knockbackRoutine;
    Rigidbody2D rigid;

    /// <summary>
    /// Must run after the mob is spawned and before it takes damage, because MobCombat.Setup is
    /// called here.
    /// </summary>
    public void Setup(MobSpawner spawnedFrom, MobInfo info) {
        this.spawnedFrom = spawnedFrom;
        animator = GetComponent<NetworkAnimator>();
        mobCombat = GetComponent<MobCombat>();
        mobCombat.Setup();

        rigid = GetComponent<Rigidbody2D>();

        GetComponent<MobDrops>().GenerateDrops(info);
        movementRoutine = StartCoroutine(MovementLoop());
        // Set on the server; the SyncVar carries it to clients, where the hook swaps the animator.
        GetComponent<MobEffects>().mobID = info.mobID;
        GetComponent<MobEffects>().WrapCollider();
    }

    private void Update() {
        
    }
    public void StopMovement() {
        if(movementRoutine != null) {
            StopCoroutine(movementRoutine);
        }
    }
    public void Knockback(Vector2 hitPosition, float mag) {
        knockbackRoutine.StopCoroutineIfRunning(this);
        knockbackRoutine = StartCoroutine(KnockbackRoutine(hitPosition, mag));
    }

    /// <summary>
    /// Pushes away from the hit point with an impulse of length mag/5, so mag 10 gives 2. A hit at
    /// the mob's own position normalizes to zero and applies no force.
    /// </summary>
    IEnumerator KnockbackRoutine(Vector2 hitPos, float mag) {
        Vector2 force = (Vector2)transform.position - hitPos;
        force.Normalize();
        force *= mag / 5;

        rigid.AddForce(force, ForceMode2D.Impulse);

        yield return new WaitForEndOfFrame();
    }

    public void OnDisable() {
        if(spawnedFrom != null) {
            // Freeing the slot lets the spawner's loop spawn another mob.
            spawnedFrom.curMobsSpawned--;
        }
    }

    /// <summary>
    /// Makes up to 10 tries at a point moveDist around the mob and accepts one within roamRadius of
    /// the spawner. If every try fails, the last candidate is returned anyway.
    /// </summary>
    Vector2 FindNewPoint() {
        bool newSelectedPoint = false;
        float moveDist = UnityEngine.Random.Range(minMoveDist, maxMoveDist);
        Vector2 newPoint = spawnedFrom.transform.position;
        int checkingLoop = 0;
        int maxLooksNeeded = 10;
        while (!newSelectedPoint && checkingLoop < maxLooksNeeded) {
            checkingLoop++;
            newPoint = (moveDist * UnityEngine.Random.insideUnitCircle + new Vector2(transform.position.x, transform.position.y));
            if (Vector2.Distance(newPoint, spawnedFrom.transform.position) < spawnedFrom.roamRadius) {
                newSelectedPoint = true;
            }
            
        }
        return newPoint;
    }
    IEnumerator MovementLoop() {
        var newLocation = FindNewPoint();
        Vector2 oldPosition = new Vector2(transform.position.x, transform.position.y);
        while (Vector2.Distance(newLocation, oldPosition) > 0.1f) {
            // Moves a fixed 0.05 units per frame, or 0.025 while flinching, so speed depends on
            // frame rate.
            transform.position = Vector2.MoveTowards(transform.position, newLocation, mobCombat.IsFlinching ? 0.025f : 0.05f);
            oldPosition = transform.position;
            animator.animator.SetBool("Moving", true);
            yield return new WaitForEndOfFrame();
        }
        animator.animator.SetBool("Moving", false);
        yield return new WaitForSeconds(UnityEngine.Random.Range(0.5f, 10f));
        // Stores the new handle so StopMovement stops the routine that is currently running.
        movementRoutine = StartCoroutine(MovementLoop());
    }
}
