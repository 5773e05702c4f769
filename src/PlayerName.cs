/*
 * Shows the synced player name on a child TextMeshPro, updating it through the SyncVar hook
 * whenever the name changes.
 */
using UnityEngine;
using Mirror;
using TMPro;

public class PlayerName : NetworkBehaviour
{
    [SyncVar(hook = nameof(OnChangeName))]
    public string playerName;
    TextMeshPro nameMesh;

    void Awake()
    {
        nameMesh = GetComponentInChildren<TextMeshPro>();
    }

	void OnChangeName(string old, string newName)
	{
        nameMesh.SetText(newName);
    }
}
