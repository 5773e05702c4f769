/*
 * Links the networked local player to the scene's PlayerUI. At local-player start it finds the UI,
 * calls Setup with this player's GameObject and sets setup. It holds input-state flags that the UI
 * writes, and forwards coin, inventory and equipment redraws, which rely on ui having been found
 * there.
 */
using Mirror;
using System.Collections.Generic;
using UnityEngine;

public class PlayerUIHandler : NetworkBehaviour {
    PlayerUI ui;

    public bool holdingDownAttack;

    public bool editingText;

    public bool draggingItem;

    public bool overUI;

    public bool setup;

    public override void OnStartLocalPlayer() {
        ui = FindObjectOfType<PlayerUI>();
        ui.Setup(gameObject);
        setup = true;
    }

    public void RedrawCoins(int coins) {
        ui.RedrawCoins(coins);
    }

    public void RedrawInventory(int slots, List<KeyValuePair<int, Item>> inv) {
        ui.RedrawInventory(slots, inv);
    }

    internal void RedrawSlot(int index, Item newItem) {
        ui.RedrawSlot(index, newItem);
    }

    internal void RedrawEquipped(int index, Item newItem) {
        ui.RedrawEquipped(index, newItem);
    }

    internal void RedrawAllEquipped(List<KeyValuePair<int, Item>> equips) {
        ui.RedrawAllEquipped(equips);
    }
}
