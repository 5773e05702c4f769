/*
 * A networked item lying on the ground. On the server, OnStartServer schedules its removal and
 * SpawnAnim places it at a random landing spot, and each step tells clients by ClientRpc to fade
 * it or to animate the arc from the drop point. On clients, OnStartClient caches the child sprite
 * and sets setup, after which Update bobs the sprite and the item SyncVar hook keeps the sprite
 * and stack label current. Hover swaps in the outline material and shows the label, and Interact
 * moves the item into the player's inventory.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using Mirror;

public class GroundItem : NetworkBehaviour, IInteractable
{
    [SerializeField] private Material outlineMaterial = null;
    [SerializeField] private Material defaultMaterial = null;
    [SerializeField] private TextMeshPro text = null;
    private bool setup = false;

    public float destroyTime = 20f;
    public float timeToSignalPlayers = 5f;

    public int amount;

    Transform sprite;
    SpriteRenderer spriteRenderer;

    [SyncVar(hook = nameof(OnItemChanged))]
    public Item item;

    public void Hover(PlayerInteraction player)
    {
        spriteRenderer.sharedMaterial = outlineMaterial;
        text.enabled = true;
    }

    public void UnHover(PlayerInteraction player)
    {
        spriteRenderer.sharedMaterial = defaultMaterial;
        text.enabled = false;
    }

    public void Interact(PlayerInteraction player)
    {
        // The sound is requested even when AddItem returns false and the item stays on the ground.
        player.GetComponent<PlayerEffects>().TargetRpcInvPickupSound();

        if (player.GetComponent<PlayerInventory>().AddItem(item))
        {
            Destroy(gameObject);
        }
    }
    float startTime;
    public override void OnStartServer()
    {
        StartCoroutine(DestroyInTime(destroyTime));
    }

    IEnumerator DestroyInTime(float time)
    {
        // With the defaults of 20 and 5, it waits 15 seconds, starts the client fade, then removes
        // the object 5 seconds later.
        yield return new WaitForSeconds(destroyTime - timeToSignalPlayers);
        RpcDestroyAnimation(destroyTime);
        yield return new WaitForSeconds(timeToSignalPlayers);
        NetworkServer.Destroy(gameObject);
    }


    public override void OnStartClient()
    {
        setup = true;
        sprite = transform.GetChild(0);
        spriteRenderer = sprite.GetComponent<SpriteRenderer>();
        // Applies the item that arrived with the spawn, so the sprite and label match it from the
        // start.
        OnItemChanged(default, item);
        startTime = Time.time;
    }

    void Update()
    {
        if (setup)
        {
            // (sin + 1) / 8 keeps the bob between 0 and 0.25 units above the base, with one cycle
            // about every 2.5 seconds.
            sprite.localPosition = (Vector2.up * (Mathf.Sin((Time.time - startTime) * 2.5f) + 1) / 8);
        }
    }

    void OnItemChanged(Item oldItem, Item newItem)
    {
        StartCoroutine(ChangeSpriteDelay(newItem.spriteID));

        // Single items show no count.
        if (newItem.amount > 1)
        {
            text.text = newItem.amount.ToString();
            return;
        }

        text.text = "";
    }

    /// <summary>
    /// The hook can fire before OnStartClient has cached spriteRenderer, so this waits for setup
    /// before assigning the sprite.
    /// </summary>
    IEnumerator ChangeSpriteDelay(int newSpriteID)
    {
        while (!setup) yield return null;
        spriteRenderer.sprite = SpriteHandler.GetSprite(item);
    }


    public void SpawnAnim(Vector2 position)
    {
        Vector2 dist = Random.insideUnitCircle.normalized * Random.Range(2f, 3.5f);
        transform.position = position + dist;

        RpcSpawnAnim(position, dist);
    }


    [ClientRpc]
    public void RpcSpawnAnim(Vector2 pos, Vector2 distance)
    {
        StartCoroutine(SpawnAnimationRoutine(pos, distance));
    }

    Coroutine destroyRoutine;
    [ClientRpc]
    public void RpcDestroyAnimation(float destroyTime)
    {
        Extensions.StopCoroutineIfRunning(destroyRoutine, this);
        destroyRoutine = StartCoroutine(DestroyAnimation(destroyTime));
    }

    IEnumerator DestroyAnimation(float destroyTime)
    {
        float t = 0;
        Color start = spriteRenderer.color;
        float timeAtDestroy = Time.time;

        while (t < destroyTime)
        {
            t += Time.deltaTime;
            Color tmp = start;

            float interpolatedSin = ((Time.time - timeAtDestroy) * Mathf.PI);
            // sin + 1 spans 0 to 2, so alpha stays 1 while the sine is non-negative and dips when
            // it is negative. The argument grows with both elapsed time and t, so the flicker
            // speeds up.
            tmp.a = Mathf.Clamp01(Mathf.Sin(interpolatedSin * t) + 1);
            spriteRenderer.color = tmp;
            yield return null;
        }
    }


    IEnumerator SpawnAnimationRoutine(Vector2 pos, Vector2 dir)
    {
        float animTime = 1f;
        animTime += Random.Range(-0.1f, 0.1f);

        transform.position = pos;
        Vector2 end = pos + dir;

        float t = 0;
        while (t < animTime)
        {
            t += Time.deltaTime;

            pos += dir * Time.deltaTime;
            Vector2 height = Vector2.up * Mathf.Sin(t * Mathf.PI);

            transform.position = pos;
            sprite.localPosition = height;
            yield return null;
        }
        // The random duration travels a little more or less than dir, so it ends on the server's spot.
        transform.position = end;
    }

}
