using UnityEngine;

/// <summary>
/// One entry of a mob's loot table; values are copied on clone, so edits to a clone never reach the
/// shared table.
/// </summary>
public class ItemDrop
{
    //The type of item this drop is, MobDrop or Equipment for now
    public Item.ItemType itemType;
    //The chance of dropping, a percentage
    public float dropChance;
    //The id of the drop, an equipment drop id or mob drop id
    public int itemID;
    //The minimum of the item this mob can drop
    public int minDrop;
    //The maximum of the item this mob can drop
    public int maxDrop;


    /// <summary>
    /// Nothing here checks the ranges, so minDrop may exceed maxDrop and dropChance may fall
    /// outside 0 to 1.
    /// </summary>
    public ItemDrop(
        Item.ItemType itemType,
        float dropChance,
        int itemID,
        int minDrop,
        int maxDrop)
    {
        this.itemType = itemType;
        this.dropChance = dropChance;
        this.itemID = itemID;
        this.minDrop = minDrop;
        this.maxDrop = maxDrop;
    }


    /// <summary>
    /// Copy constructor its passed a itemdrop you're copying information FROM
    /// </summary>
    /// <param name="original"></param>
    public ItemDrop(ItemDrop original)
    {
        this.dropChance = original.dropChance;
        this.itemID = original.itemID;
        this.itemType = original.itemType;
        this.minDrop = original.minDrop;
        this.maxDrop = original.maxDrop;
    }


    /// <summary>
    /// This is the clone function you must use this to get a usable copy of me
    /// </summary>
    /// <returns></returns>
    public ItemDrop Clone()
    {
        // Every field is a value type, so this copy shares no state with the original.
        return new ItemDrop(this);
    }
}
