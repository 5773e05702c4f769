using System.Collections.Generic;
using MongoDB.Bson;
using MongoDB.Bson.Serialization.Attributes;

/// <summary>
/// Base class container for a character, contains the identifier used to look the character up in the database
/// as well as the inventory and the equips slots that are designed for shiz
/// </summary>
[BsonIgnoreExtraElements]
public class CharacterInformation
{
    /// <summary>
    /// Left unset, _id is omitted so MongoDB assigns one; lookups use identifier plus characterID.
    /// </summary>
    [BsonIgnoreIfDefault] [BsonId] public ObjectId _id;
    //The unique identifier of the player, grabbed when they logged in
    public System.Guid identifier;
    //The id of this character for the player
    public int characterID;

    //Player stats
    public int hp;
    public int mp;
    public int xp;
    public int coins;
    public int currentLevel;
    public string characterName;

    //Character Position
    public float positionX;
    public float positionY;
 
    public int inventorySlots;

    //character stats
    public int strength;
    public int dexterity;
    public int agility;
    public int constitution;
    public int intelligence;
    public int wisdom;

    //The serializable inventory
    public Dictionary<string, SavedPlayerItem> inventory;

    //All savable equips, aka equips that can be saved
    public Dictionary<string, SavedPlayerItem> equipped;
}
