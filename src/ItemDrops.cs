/*
 * Serializable drop settings for a mob, made of a coin range and a table of item drops.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class ItemDrops : System.Object
{
    public int minCoins;
    public int maxCoins;
    public List<ItemDrop> dropTable;

    /// <summary>
    /// Each entry goes through ItemDrop.Clone into a new list, and dropTable must not be null.
    /// </summary>
    public ItemDrops Clone()
    {
        List<ItemDrop> c = new List<ItemDrop>();
        foreach (var item in dropTable)
        {
            c.Add(item.Clone());
        }

        return new ItemDrops
        {
            minCoins = minCoins,
            maxCoins = maxCoins,
            dropTable = c
        };
    }
}
