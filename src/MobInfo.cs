using System;
using System.Collections.Generic;
using System.Linq;
using MongoDB.Bson;
using MongoDB.Bson.Serialization.Attributes;
using UnityEngine;

public static class DictionaryExtensions
{
    /// <summary>
    /// Clones a dictionary, using the clone interface
    /// </summary>
    /// <typeparam name="TKey"></typeparam>
    /// <typeparam name="TValue"></typeparam>
    /// <param name="original"></param>
    /// <returns></returns>
    public static Dictionary<TKey, TValue> CloneDictionaryCloningValues<TKey, TValue>
        (Dictionary<TKey, TValue> original) where TValue : ICloneable
    {
        // Presizes the copy and keeps the source comparer so key matching stays the same.
        Dictionary<TKey, TValue> ret = new Dictionary<TKey, TValue>(original.Count,
            original.Comparer);
        foreach (KeyValuePair<TKey, TValue> entry in original)
        {
            ret.Add(entry.Key, (TValue) entry.Value.Clone());
        }

        return ret;
    }
}


/// <summary>
/// This class holds the info for a single mob
/// 
/// It's in charge of serializing information that needs to be saved in the database
/// </summary>
public class MobInfo : ICloneable
{
    /// <summary>
    /// The ID of the mob in the database
    /// </summary>
    [BsonIgnoreIfDefault][BsonId] public ObjectId _id;

    /// <summary>
    /// The ID we are using to keep track of mobs locally
    /// </summary>
    public int mobID;

    /// <summary>
    /// The name of the mob
    /// </summary>
    public string mobName;

    /// <summary>
    /// The description of the mob, which is an object that can be hovered over
    /// </summary>
    public string mobDesc;

    /// <summary>
    /// The behaviour id of the mob, this determines how the mob interacts with the world
    /// </summary>
    public int behaviourID;

    /// <summary>
    /// The id of the sprite
    /// </summary>
    public int spriteID;

    /// <summary>
    /// The dropTable of items that this mob can drop
    /// </summary>
    public ItemDrops dropTable;

    /// <summary>
    /// May be null in stored documents; Clone puts an empty MobInfoStats in its place.
    /// </summary>
    public MobInfoStats stats;

    /// <summary>
    /// A clone of the class Mob Info, used when doing things such as getting a record for the database
    /// This is done so you don't touch the actual values of what our dictionary is referncing, basically we do it to be safe
    /// </summary>
    /// <returns></returns>
    public object Clone()
    {
        MobInfoStats statsCopy = null;
        if (stats == null)
        {
            statsCopy = new MobInfoStats();
        }
        else
        {
            statsCopy = stats.Clone();
        }
        // _id is not copied, and dropTable.Clone() throws when dropTable is null.
        return new MobInfo()
        {
            mobID = mobID,
            mobDesc = mobDesc,
            mobName = mobName,
            behaviourID = behaviourID,
            dropTable = dropTable.Clone(),
            spriteID = spriteID,
            stats = statsCopy
        };
    }
}


/// <summary>
/// Plain value container; Clone copies every field.
/// </summary>
public class MobInfoStats
{
    public int level;
    public int xpToDrop;
    public int hp;
    public int mp;
    public int strength;
    public int wisdom;
    public int agility;
    public int dexterity;
    public int intelligence;
    public int constitution;
    public int attack;
    public int defense;

    public MobInfoStats Clone()
    {
        return new MobInfoStats()
        {
            hp = hp,
            mp = mp,
            xpToDrop = xpToDrop,
            agility = agility,
            attack = attack,
            constitution = constitution,
            defense = defense,
            dexterity = dexterity,
            intelligence = intelligence,
            level = level,
            strength = strength,
            wisdom = wisdom
        };
    }
}
