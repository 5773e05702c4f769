/*
 * Keeps a player's bag and seven equipment slots in Mirror-synced int-keyed dictionaries, along
 * with a synced slot count and coin total, and redraws the owning client's UI from them. Server
 * code loads and saves both dictionaries, resizes the bag, stacks added items, and checks moves
 * against each item's slot requirement and CanEquip. Both the drag command and the quick equip
 * command move items through SwapSlots, and a refused move sends a targeted redraw so the client's
 * UI returns to the server's state. On the local player, sync callbacks and hooks start coroutines
 * that wait for the UI handler to exist and finish setup before drawing.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Mirror;

public class SyncListItem : SyncList<Item> {
    /// <summary>
    /// Items go over the wire through the WriteItem and ReadItem writer and reader methods, so this
    /// list and the dictionary below encode an Item the same way.
    /// </summary>
    public override void SerializeItem(NetworkWriter writer, Item item) => writer.WriteItem(item);
    public override Item DeserializeItem(NetworkReader reader) => reader.ReadItem();
}

public class SyncDictionaryItem : SyncDictionary<int, Item> {

    /// <summary>
    /// Keys are slot indices written as packed ints, which Mirror sends with a variable-length
    /// encoding.
    /// </summary>
    public override void SerializeKey(NetworkWriter writer, int item) => writer.WritePackedInt32(item);
    public override int DeserializeKey(NetworkReader reader) => reader.ReadPackedInt32();
    public override void SerializeItem(NetworkWriter writer, Item item) => writer.WriteItem(item);
    public override Item DeserializeItem(NetworkReader reader) => reader.ReadItem();
}

public partial class PlayerInventory : NetworkBehaviour {
    private PlayerUIHandler ui;
    private PlayerStats stats;

    SyncDictionaryItem inventory = new SyncDictionaryItem();
    SyncDictionaryItem equipped = new SyncDictionaryItem();
    
    /// <summary>
    /// Maps each equip-slot kind to its key in equipped; these indices 0 to 6 must match the keys
    /// GenerateEquipDictionary creates and the cases checked in SwapSlots.
    /// </summary>
    Dictionary<DraggingItem.WindowType, Dictionary<Item.SlotEquipable, int>> equipSlots = new Dictionary<DraggingItem.WindowType, Dictionary<Item.SlotEquipable, int>>() {
        [DraggingItem.WindowType.Player] = new Dictionary<Item.SlotEquipable, int>() {
            [Item.SlotEquipable.Head] = 0,
            [Item.SlotEquipable.Neck] = 1,
            [Item.SlotEquipable.Offhand] = 2,
            [Item.SlotEquipable.Body] = 3,
            [Item.SlotEquipable.Mainhand] = 4,
            [Item.SlotEquipable.Feet] = 5,
            [Item.SlotEquipable.Leg] = 6
        }
    };

    //Inventory
    [SyncVar(hook = nameof(InvRedrawHook))]
    public int inventorySlots;

    [SyncVar(hook = nameof(CoinsRedrawHook))]
    public int coins;
    
    public override void OnStartServer() {
        // Stats are only fetched on the server, where CanEquip checks in SwapSlots read them.
        stats = GetComponent<PlayerStats>();
        GenerateEquipDictionary();
    }

    [ServerCallback]
    public void Update() {
        // When this condition holds, each press of the 1 key asks to shrink the bag by one slot,
        // and ResizeInventory refuses the shrink if the filled items would no longer fit.
        if (isLocalPlayer && inventorySlots > 0 && Input.GetKeyDown(KeyCode.Alpha1))
            ResizeInventory(inventorySlots - 1);
    }

    /// <summary>
    /// Looks up the slot's key in equipSlots and reads equipped at that key; itemExists is true
    /// only when that entry holds a real item, and a slot kind with no mapping returns a new empty
    /// Item.
    /// </summary>
    public Item GetEquippedItem(Item.SlotEquipable slot, out bool itemExists){
        int slotID = -1;
        Dictionary<Item.SlotEquipable, int> types;
        if (equipSlots.TryGetValue(DraggingItem.WindowType.Player, out types) && !types.TryGetValue(slot, out slotID))
            slotID = -1;
        
        if(slotID != -1) {
            // Indexing relies on GenerateEquipDictionary having created every key from 0 to 6.
            var itemInSlot = equipped[slotID];
            if (itemInSlot.isItem) {
                itemExists = true;
                return itemInSlot;
            }
            itemExists = false;
            return itemInSlot;
        }
        itemExists = false;
        return new Item();
    }

    private void GenerateEquipDictionary() {
        // Fills only the missing keys, so equips loaded before this runs are kept.
        for (int i = 0; i < 7; i++) {
            if (!equipped.ContainsKey(i))
                equipped[i] = new Item();
        }
    }

    public void ResizeInventory(int newSize) {
        var numSlotsOld = inventorySlots;
        // An empty bag is built from scratch: keys 0 to newSize-1 each get an empty Item and no
        // fit check is made.
        if (numSlotsOld == 0) {
            for (int i = 0; i < newSize; i++)
                inventory[i] = new Item();

            inventorySlots = newSize;
            return;
        }

        // Counts filled entries across the whole dictionary; a shrink that leaves fewer slots than
        // filled items is dropped.
        var numNotEmpty = inventory.Count(x => x.Value.isItem);
        
        if (numNotEmpty > newSize) return;
        if (numSlotsOld <= newSize) {
            for (int i = numSlotsOld; i < newSize; i++) 
                inventory[i] = new Item();
        } else {
            // The count is lowered before re-adding so AddItem only scans slots below newSize. For
            // example, going from 10 to 8 slots with 5 items removes keys 8 and 9 and places their
            // contents back into slots 0 to 7.
            inventorySlots = newSize;

            List<Item> itemsToAdd = new List<Item>();
            for (int i = newSize; i < numSlotsOld; i++) {
                itemsToAdd.Add(inventory[i]);
                inventory.Remove(i);
            }

            foreach (Item i in itemsToAdd)
                AddItem(i);

        }
        inventorySlots = newSize;
    }

    public void LoadInventory(Dictionary<string, SavedPlayerItem> inv) => LoadGeneric(inventory, inv);

    public void LoadEquips(Dictionary<string, SavedPlayerItem> equips) => LoadGeneric(equipped, equips);
    /// <summary>
    /// Save keys are slot indices stored as decimal strings and parsed back here; a key that is not
    /// an integer makes int.Parse throw.
    /// </summary>
    public void LoadGeneric(SyncDictionaryItem inv, Dictionary<string, SavedPlayerItem> toLoad) {
        if (toLoad == null) return;

        foreach (var item in toLoad) {
            inv[int.Parse(item.Key)] = DatabaseHelper.GetGameItem(item.Value);
        }
    }

    public Dictionary<string, SavedPlayerItem> GetSaveableInventory() => GetSaveable(inventory);

    /// <summary>
    /// Only filled slots are written, so empty slots are absent from the save and keep whatever the
    /// dictionary already holds on load.
    /// </summary>
    private Dictionary<string, SavedPlayerItem> GetSaveable(SyncDictionaryItem inventory){
        Dictionary<string, SavedPlayerItem> savedItems = new Dictionary<string, SavedPlayerItem>();
        foreach (var item in inventory) {
            if (item.Value.isItem)
                savedItems.Add(item.Key.ToString(), DatabaseHelper.GetSaveableItem(item.Value));
        }

        return savedItems;
    }

    public Dictionary<string, SavedPlayerItem> GetSaveableEquips() => GetSaveable(equipped);
    
    /// <summary>
    /// Both coin methods write the SyncVar, so CoinsRedrawHook fires on clients with the new total.
    /// </summary>
    internal void AddCoins(int toAdd) => coins = coins + toAdd;

    internal void RemoveCoins(int toRemove) => coins = coins - toRemove;

    //--- INVENTORY -------
    [Server]
    public void CmdAddItem(Item item) => AddItem(item);
    /// <summary>
    /// First tops up a matching stackable stack, then falls back to the first empty slot; returns
    /// false when neither works. For example, with maxStack 10, a slot holding 7 and 5 incoming:
    /// the slot becomes 10 and a remainder of 2 is added recursively.
    /// </summary>
    public bool AddItem(Item item) {
        for (int i = 0; i < inventorySlots; i++) {
            Item itemInSlot = inventory[i];
            // Items are copied out, changed and written back, because the dictionary only syncs a
            // slot when it is assigned.
            if (itemInSlot.baseItemID == item.baseItemID && item.stackable && itemInSlot.amount < itemInSlot.maxStack) {
                
                if (itemInSlot.amount + item.amount <= itemInSlot.maxStack) {
                    itemInSlot.amount += item.amount;
                    inventory[i] = itemInSlot;
                }
                else {
                    var amountToMaxStack = itemInSlot.maxStack - itemInSlot.amount;
                    itemInSlot.amount = itemInSlot.maxStack;
                    // The remainder copies the slot's item, so it keeps that stack's properties
                    // and only its amount changes.
                    var remainder = inventory[i];
                    remainder.amount = item.amount - amountToMaxStack;

                    inventory[i] = itemInSlot;

                    // A remainder that finds no room undoes the fill, so nothing is lost.
                    if (!AddItem(remainder)) {
                        // Returns the slot to its earlier amount, for example from 10 back to 7. A
                        // failed recursive call has already undone its own partial fills, so
                        // nothing is left changed.
                        itemInSlot.amount -= amountToMaxStack;
                        inventory[i] = itemInSlot;
                        return false;
                    }
                }
                return true;
            }
        }

        for (int i = 0; i < inventorySlots; i++) {
            if (!inventory[i].isItem) {
                inventory[i] = item;
                return true;
            }
        }

        return false;
    }

    [Command]
    public void CmdSwapInventorySlot(int from, int to, DraggingItem.WindowType fromType, DraggingItem.WindowType toType) => SwapSlots(from, to, fromType, toType);
    /// <summary>
    /// Resolves both window types to the bag or the equip dictionary, checks that each item can go
    /// where it lands, and only then exchanges the two entries.
    /// </summary>
    private bool SwapSlots(int from, int to, DraggingItem.WindowType fromType, DraggingItem.WindowType toType) {

        SyncDictionaryItem tempFrom = null;
        switch (fromType) {
            case DraggingItem.WindowType.Inventory:
                tempFrom = inventory;
                break;
            case DraggingItem.WindowType.Player:
                tempFrom = equipped;
                break;
        }
        
        SyncDictionaryItem tempTo = null;
        switch (toType) {
            case DraggingItem.WindowType.Inventory:
                tempTo = inventory;
                break;
            case DraggingItem.WindowType.Player:
                tempTo = equipped;
                break;
        }

        var fromItem = tempFrom[from];
        var toItem = tempTo[to];
        var canEquip = true;
        // An item placed in an equip slot must pass CanEquip, and unless its slot kind is Any, its
        // kind must match the index: 0 Head, 1 Neck, 2 Offhand, 3 Body, 4 Mainhand, 5 Feet, 6 Leg.
        if (toType == DraggingItem.WindowType.Player) {
            if(!fromItem.CanEquip(stats))
                canEquip = false;
            else if (fromItem.requirements.slotEquipable != Item.SlotEquipable.Any) {
                switch (to) {
                    case 0:
                        if (fromItem.requirements.slotEquipable != Item.SlotEquipable.Head)
                            canEquip = false;
                        break;
                    case 1:
                        if (fromItem.requirements.slotEquipable != Item.SlotEquipable.Neck)
                            canEquip = false;
                        break;
                    case 2:
                        if (fromItem.requirements.slotEquipable != Item.SlotEquipable.Offhand)
                            canEquip = false;
                        break;
                    case 3:
                        if (fromItem.requirements.slotEquipable != Item.SlotEquipable.Body)
                            canEquip = false;
                        break;
                    case 4:
                        if (fromItem.requirements.slotEquipable != Item.SlotEquipable.Mainhand)
                            canEquip = false;
                        break;
                    case 5:
                        if (fromItem.requirements.slotEquipable != Item.SlotEquipable.Feet)
                            canEquip = false;
                        break;
                    case 6:
                        if (fromItem.requirements.slotEquipable != Item.SlotEquipable.Leg)
                            canEquip = false;
                        break;
                }

            }
        }
        // The item swapped back into an equip slot must fit that slot as well.
        if (fromType == DraggingItem.WindowType.Player && toItem.isItem) {
            if (!toItem.CanEquip(stats))
                canEquip = false;
            else if (toItem.requirements.slotEquipable != Item.SlotEquipable.Any
                && (!equipSlots[DraggingItem.WindowType.Player].TryGetValue(toItem.requirements.slotEquipable, out int toSlot) || toSlot != from))
                canEquip = false;
        }

        if (!canEquip) {
            //Cannot equip item, update local UI back to normal. (player.leg item ended in inv.10 but cannot equip)
            TargetRpcForceRedraw(coins, inventorySlots);
            return false;
        }

        // The two entries are exchanged, so an empty target slot leaves an empty Item behind at
        // the source.
        tempTo[to] = fromItem;
        tempFrom[from] = toItem;
        return true;
    }

    [Command]
    public void CmdEquipDeEquipItem(int from, DraggingItem.WindowType fromType) => EquipDequipItem(from, fromType);

    /// <summary>
    /// Moving from the bag looks up the item's fixed equip slot, and moving from equips picks the
    /// first empty bag slot; SwapSlots then runs its own checks and, if it refuses the move, sends
    /// its own redraw.
    /// </summary>
    private bool EquipDequipItem(int from, DraggingItem.WindowType fromType) {

        SyncDictionaryItem tempFrom = null;
        DraggingItem.WindowType toType = DraggingItem.WindowType.Inventory;
        switch (fromType) {
            case DraggingItem.WindowType.Inventory:
                tempFrom = inventory;
                toType = DraggingItem.WindowType.Player;
                break;
            case DraggingItem.WindowType.Player:
                tempFrom = equipped;
                toType = DraggingItem.WindowType.Inventory;
                break;
        }

        var item = tempFrom[from];
        bool canMove = true;
        int emptySlot = -1;
        // Items whose slot kind is None never move this way.
        if (item.requirements.slotEquipable == Item.SlotEquipable.None)
            canMove = false;

        if (canMove) {

            if (fromType == DraggingItem.WindowType.Inventory) {
                print("trying to find slot");
                Dictionary<Item.SlotEquipable, int> types;
                if (equipSlots.TryGetValue(DraggingItem.WindowType.Player, out types)) {
                    // Only kinds listed in equipSlots resolve, so an item with kind Any finds no
                    // slot here; the found slot may already be occupied, and SwapSlots then sends
                    // that item back to the bag slot.
                    if (types.TryGetValue(item.requirements.slotEquipable, out emptySlot))
                        print("Found slot");
                    else
                        emptySlot = -1;
                }
            }

            if (fromType == DraggingItem.WindowType.Player)
                emptySlot = FirstEmptySlot(inventory);
        }

        if (emptySlot != -1) {
            //Move
            SwapSlots(from, emptySlot, fromType, toType);
            return true;
        }

        //Cannot equip item, update local UI back to normal. (player.leg item ended in inv.10 but cannot equip)
        TargetRpcForceRedraw(coins, inventorySlots);
        return false;
    }
    //---- Helpers

    public int FirstEmptySlot(SyncDictionaryItem inventory) {
        // Treats keys as contiguous from 0 to Count-1 and returns -1 when every slot is filled.
        for (int i = 0; i < inventory.Count; i++){
            if (!inventory[i].isItem)
                return i;
        }
        return -1;
    }

    [TargetRpc]
    public void TargetRpcForceRedraw(int coins, int slots) => ForceRedraw(coins, slots);

    
    //--- UI ------
    public override void OnStartLocalPlayer() {
        ui = GetComponent<PlayerUIHandler>();

        // The callbacks are added only on the local player, so only the owning client reacts to
        // individual slot changes.
        inventory.Callback += OnInventoryChanged;
        equipped.Callback += OnEquipsChanged;
    
        // Draws once at start, because values that were synced before the callbacks were added
        // raise no change events.
        ForceRedraw(coins, inventorySlots);
    }

    private void ForceRedraw(int coins, int slots) {
        // Each redraw is a coroutine because the UI handler may not be found or set up yet when
        // syncing or hooks fire.
        StartCoroutine(InvRedrawDelay(slots));
        StartCoroutine(EquipRedrawDelay());
        StartCoroutine(CoinsRedrawDelay(coins));
    }

    private void CoinsRedrawHook(int old, int value) { StartCoroutine(CoinsRedrawDelay(value));}
    private void InvRedrawHook(int old, int value) { StartCoroutine(InvRedrawDelay(value)); }
    /// <summary>
    /// Waits one frame at a time until ui is assigned and reports setup, then draws the slot count
    /// with a snapshot of every bag entry.
    /// </summary>
    IEnumerator InvRedrawDelay(int value) {
        while (!ui) yield return null;
        while (!ui.setup) yield return null;

        List<KeyValuePair<int,Item>> itemList = inventory.ToList();
        ui.RedrawInventory(value, itemList);
    }

    IEnumerator EquipRedrawDelay() {
        while (!ui) yield return null;
        while (!ui.setup) yield return null;

        List<KeyValuePair<int, Item>> itemList = equipped.ToList();

        ui.RedrawAllEquipped(itemList);
    }

    IEnumerator CoinsRedrawDelay(int value) {
        while (!ui) yield return null;
        while (!ui.setup) yield return null;

        ui.RedrawCoins(value);
    }

    /// <summary>
    /// Both slot updates call ui directly, so they need OnStartLocalPlayer to have assigned it
    /// first.
    /// </summary>
    public void UpdateSlot(int index, Item newItem) => ui.RedrawSlot(index, newItem);
    public void UpdateEquipped(int index, Item newItem) {
        print("Test");
        ui.RedrawEquipped(index, newItem);
        
    }
}
