/*
 * Client-side visuals for a mob. It picks the animator controller from the synced mobID, flashes
 * an outline on hit, fades the sprite and shadow on death, and spawns floating damage numbers. The
 * server calls the Rpc methods and they run on clients. OnStartClient caches the renderers and
 * animator they use.
 */
using Mirror;
using System.Collections;
using TMPro;
using UnityEngine;

public class MobEffects : NetworkBehaviour
{
    SpriteRenderer renderer;
    SpriteRenderer shadowRenderer;
    [SerializeField]
    private Material outlineMaterial, defaultMaterial;
    [SerializeField]
    private GameObject indicator;
    NetworkAnimator anim;
    Coroutine flashRoutine;
    Coroutine dieRoutine;
    [SyncVar(hook = nameof(OnMobIDChanged))]
    public int mobID;
    Vector3 hitScale, normalScale;

    public override void OnStartClient() {
        renderer = transform.Find("MobSprite").GetComponent<SpriteRenderer>();
        normalScale = transform.localScale;
        hitScale = normalScale + Vector3.one / 8f;
        shadowRenderer = transform.Find("shadow").GetComponent<SpriteRenderer>();
        anim = GetComponent<NetworkAnimator>();
        // Calls the hook by hand so the controller matches the mobID already present when the
        // client starts.
        OnMobIDChanged(0, mobID);
    }
    public void WrapCollider() {
        Vector2 spriteSize = transform.Find("MobSprite").GetComponent<SpriteRenderer>().sprite.bounds.size;
        GetComponent<BoxCollider2D>().size = spriteSize;
        // The offset shifts the collider by half the sprite width minus 0.5; a width of 2 gives an
        // x offset of 0.5.
        GetComponent<BoxCollider2D>().offset = new Vector2((spriteSize.x / 2) - 0.5f, 0);
    }
    void OnMobIDChanged(int old, int newID) {
        // anim is null until OnStartClient, so a change before then is skipped and applied by the
        // call there instead.
        if (anim != null) {
            anim.animator.runtimeAnimatorController = MobHandler.GetAnimator(newID);
        }
    }


    [ClientRpc]
    public void RpcFlash() {
        flashRoutine.StopCoroutineIfRunning(this);
        flashRoutine = StartCoroutine(OutlineFlash());
    }
    [ClientRpc]
    public void RpcDie() {
        dieRoutine.StopCoroutineIfRunning(this);
        dieRoutine = StartCoroutine(DieRoutine());
    }

    /// <summary>
    /// Steps t by 1/60 over 60 frames, so alpha goes from 1 to about 0, taking about a second at 60
    /// fps.
    /// </summary>
    IEnumerator DieRoutine() {
        float t = 0;
        Color transparent = Color.white;
        transparent.a = 0;

        for (int i = 0; i < 60; i++) {
            t += (1f / 60);
            Color color = Color.Lerp(Color.white, transparent, t);
            renderer.color = color;
            shadowRenderer.color = color;
            yield return new WaitForEndOfFrame();
        }
    }
    [ClientRpc]
    public void RpcDamageIndicator(int damage) {
        // Spawns the indicator 0.4–0.9 units right and 0.2–0.7 units up from the mob, and gives it
        // a random rightward and upward velocity.
        GameObject indicatorNew = Instantiate(indicator, transform.position + new Vector3(Random.Range(0.4f, 0.9f), Random.Range(0.2f, 0.7f)), Quaternion.identity);
        TextMeshPro textMeshPro = indicatorNew.transform.Find("TextIndicator").GetComponent<TextMeshPro>();
        TextMeshPro[] indicatorTextMeshPros = indicatorNew.GetComponentsInChildren<TextMeshPro>();
        indicatorNew.GetComponent<Rigidbody2D>().velocity = new Vector2(Random.Range(0.4f, 0.9f), Random.Range(0.2f, 0.7f));

        foreach (TextMeshPro tm in indicatorTextMeshPros) {
            // Every text child shows, for example, "-12HP" for 12 damage; only the one named
            // TextIndicator is turned red.
            tm.SetText(string.Format("-{0}HP", damage));
        }

        textMeshPro.color = Color.red;
    }

    IEnumerator OutlineFlash() {
        // Restarting this routine from RpcFlash means an earlier flash cannot restore the default
        // material partway through a newer one.
        renderer.sharedMaterial = outlineMaterial;
        yield return new WaitForSeconds(0.2f);
        renderer.sharedMaterial = defaultMaterial;
    }
}
