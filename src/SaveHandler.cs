/*
 * Keeps one instance alive that, every 15 seconds, asks the PlayerInformationSaverLoader on each
 * connected player object to save, but only while a server is active.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Mirror;
using MongoDB.Driver;
using MongoDB.Bson;

public class SaveHandler : MonoBehaviour {
    static SaveHandler instance;

    public IInteractable test;

    private void Awake() {
        // A second instance destroys its own GameObject before starting another save loop, so only
        // the first instance saves.
        if(instance != null) {
            Destroy(gameObject);
            return;
        }

        instance = this;

        StartCoroutine(SaveLoop());
    }

    IEnumerator SaveLoop() {
        yield return new WaitForSeconds(15);

        SaveInformation();

        // Each pass starts a fresh coroutine, giving a repeating 15-second cycle.
        StartCoroutine(SaveLoop());
    }

    public void SaveInformation() {
        Debug.Log("Saved information");

        if (NetworkServer.active) {
            foreach (var conn in NetworkServer.connections.Values) {
                // Connections that do not yet hold a player object are skipped.
                if (conn.identity == null)
                    continue;

                PlayerInformationSaverLoader saveLoad = conn.identity.GetComponent<PlayerInformationSaverLoader>();

                saveLoad.SaveInformation();
            }
        }
    }
}
