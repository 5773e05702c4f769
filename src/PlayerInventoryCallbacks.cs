public partial class PlayerInventory {
    /// <summary>
    /// Redraws the inventory slot whose item changed; slots added or removed come with a new slot
    /// count, whose hook redraws the whole inventory.
    /// </summary>
    void OnInventoryChanged(SyncDictionaryItem.Operation op, int key, Item item) {
        if (op == SyncDictionaryItem.Operation.OP_SET) UpdateSlot(key, item);
    }

    /// <summary>
    /// Redraws the equip slot whose item changed.
    /// </summary>
    void OnEquipsChanged(SyncDictionaryItem.Operation op, int key, Item item) {
        if (op == SyncDictionaryItem.Operation.OP_SET) UpdateEquipped(key, item);
    }
}
