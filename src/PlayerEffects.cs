using System.Collections;
using System.Collections.Generic;
using Mirror;
using TMPro;
using UnityEngine;
using Random = UnityEngine.Random;

public class PlayerEffects : NetworkBehaviour
{
    [SerializeField] SpriteRenderer playerRenderer;
    [SerializeField] Material outlineMaterial;
    [SerializeField] Material defaultMaterial;
    [SerializeField] GameObject indicator;

    [SerializeField] private AudioSource levelUpSound;

    [SerializeField] private AudioSource pickupSound;

    Coroutine flashRoutine;

    private ParticleSystem levelUpParticles;

    private Vector3 hitScale;
    private Vector3 normalScale;

    /// <summary>
    /// Client on join routine to initialize variables
    /// </summary>
    public override void OnStartClient()
    {
        normalScale = transform.localScale;
        // The hit scale is an eighth of a unit larger on each axis, e.g. 1 becomes 1.125.
        hitScale = normalScale + Vector3.one / 8f;
        levelUpParticles = GetComponentInChildren<ParticleSystem>();
    }

    /// <summary>
    /// Flashes the player outline
    /// </summary>
    [ClientRpc]
    public void RpcFlash()
    {
        
        // Restarting the flash means overlapping hits don't restore the default material early.
        Extensions.StopCoroutineIfRunning(flashRoutine, this);
        flashRoutine = StartCoroutine(OutlineFlash());
    }

    /// <summary>
    /// TargetRcp that plays the pickup sound of the inventory
    /// </summary>
    [TargetRpc]
    public void TargetRpcInvPickupSound()
    {
        pickupSound.Play();
    }

    /// <summary>
    /// Plays the outline flash
    /// </summary>
    /// <returns></returns>
    IEnumerator OutlineFlash()
    {
        // sharedMaterial changes the renderer's material slot without creating a per-instance
        // copy.
        playerRenderer.sharedMaterial = outlineMaterial;
        yield return new WaitForSeconds(0.2f);
        playerRenderer.sharedMaterial = defaultMaterial;
    }

    /// <summary>
    /// Plays the level up sound on the player
    /// </summary>
    [ClientRpc]
    public void RpcLevelUp()
    {
        levelUpParticles.Play();
        levelUpSound.Play();
    }

    /// <summary>
    /// Indicator that shows the player what they've gained by killing a mob.
    /// </summary>
    /// <param name="xpGained">Amount of XP they've gained</param>
    /// <param name="position">Position where their character is, because we're putting it in the world</param>
    [TargetRpc]
    public void TargetRpcXpIndicator(int xpGained, Vector2 position)
    {
        //The direction the indicator can go, it wont always be up
        Vector2 dir = position + new Vector2(-Random.Range(0.4f, 0.9f), Random.Range(0.2f, 0.7f));
        GameObject obj = Instantiate(indicator, dir, Quaternion.identity);
        //Get to the text indicator
        TextMeshPro textIndicator = obj.transform.Find("TextIndicator").GetComponent<TextMeshPro>();
        //Add up all of the pieces of the indicator
        TextMeshPro[] pieces = obj.GetComponentsInChildren<TextMeshPro>();

        //Add velocity to the indicator
        obj.GetComponent<Rigidbody2D>().velocity =
            new Vector2(-Random.Range(0.2f, 0.7f), Random.Range(0.2f, 0.7f));


        //Go through all of the pieces
        foreach (TextMeshPro text in pieces)
        {
            //Cool string that details the xp 
            text.SetText($"+{xpGained}XP");
        }

        //Make it yellow!
        textIndicator.color = Color.yellow;
    }

    /// <summary>
    /// Indicator that shows the player that they've been damaged by their opponent.
    /// </summary>
    /// <param name="damage">Amount of damage that was gotten, positive value</param>
    [ClientRpc]
    public void RpcDamageIndicator(int damage)
    {
        // Spawns up and to the right of the player, the opposite side from the XP indicator.
        GameObject obj = Instantiate(indicator, transform.position + new Vector3(Random.Range(0.4f, 0.9f), Random.Range(0.2f, 0.7f)),
            Quaternion.identity);

        TextMeshPro textIndicator = obj.transform.Find("TextIndicator").GetComponent<TextMeshPro>();
        TextMeshPro[] pieces = obj.GetComponentsInChildren<TextMeshPro>();

        obj.GetComponent<Rigidbody2D>().velocity =
            new Vector2(Random.Range(0.2f, 0.7f), Random.Range(0.2f, 0.7f));
        
        foreach (TextMeshPro text in pieces)
        {
            text.SetText($"-{damage}HP");
        }
        textIndicator.color = Color.red;
    }
}
