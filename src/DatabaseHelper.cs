/*
 * Converts items between the in-game Item struct and the Saved* classes that the MongoDB driver
 * serializes, using extension methods that go in both directions. A base item is stored whole,
 * with nested stats and requirements documents. A player's item keeps only its base ID, type,
 * amount and modifier, and GetGameItem(SavedPlayerItem) rebuilds the rest by looking up the base
 * item through ItemHandler by type and ID, then reapplying amount and modifier. Each pair of
 * conversions copies the same set of fields, so a field added to one side must be added to both
 * methods of the pair to survive a round trip.
 */
using MongoDB.Bson;
using MongoDB.Bson.Serialization;
using MongoDB.Bson.Serialization.Attributes;

/// <summary>
/// Stored fields that match no member here are skipped on deserialization rather than raising an
/// error.
/// </summary>
[BsonIgnoreExtraElements]
public class SavedBaseItem
{
    /// <summary>
    /// An ObjectId still at its default value is left out of the written document.
    /// </summary>
    [BsonId, BsonIgnoreIfDefault]
    public ObjectId _id;

    public int baseItemID;
    public int spriteID;
    public bool stackable;
    public Item.ItemType type;
    public string description;
    public string name;
    public int maxStack;

    public int rarity;

    /// <summary>
    /// These are nested sub-documents; when stats reads back null, GetGameItem falls back to a
    /// default ItemStats.
    /// </summary>
    public SavedItemStats stats;
    public SavedItemRequirements requirements;
}

[BsonIgnoreExtraElements]
public class SavedItemRequirements
{
    [BsonId, BsonIgnoreIfDefault]
    public ObjectId _id;
    public Class classReq;
    public Item.SlotEquipable slotEquipable;
    public int levelReq;
}

public class SavedItemStats
{
    public int defenseStat;

    public int attackStat;

    public int strengthStat;

    public int dexterityStat;

    public int agilityStat;

    public int constitutionStat;

    public int wisdomStat;

    public int intelligenceStat;

    /// <summary>
    /// The float is written as a BSON double, and AllowTruncation lets a stored double that a float
    /// cannot hold exactly be read back instead of failing.
    /// </summary>
    [BsonRepresentation(BsonType.Double, AllowTruncation = true)]
    public float attackSpeed;
}

public class SavedItemModifier
{
    public int defenseModifier;
    public int attackModifier;

    public int strengthModifier;

    public int dexterityModifier;

    public int agilityModifier;

    public int constitutionModifier;

    public int wisdomModifier;

    public int intelligenceModifier;

    public float attackSpeedModifier;
}

/// <summary>
/// A player's copy of an item keeps only what differs per copy; everything else comes from the base
/// item with the same type and baseItemID.
/// </summary>
public class SavedPlayerItem
{
    public int baseItemID;
    public Item.ItemType type;
    public int amount;

    public SavedItemModifier modifier;
}

public static class DatabaseHelper
{
    /// <summary>
    /// Writes the shared template of an item; amount and modifier belong to individual copies and
    /// are not stored here.
    /// </summary>
    public static SavedBaseItem GetBaseItem(this Item item)
    {
        return new SavedBaseItem()
        {
            baseItemID = item.baseItemID,
            spriteID = item.spriteID,
            type = item.type,
            rarity = item.rarity,
            stackable = item.stackable,
            description = item.description,
            name = item.name,
            maxStack = item.maxStack,
            requirements = item.requirements.GetSaveableRequirements(),
            stats = item.stats.GetSaveableStats()
        };
    }

    /// <summary>
    /// Builds a fresh template with amount 0 and a default modifier. If the first build throws, for
    /// example because the stats sub-document is null and GetGameStats dereferences it, the catch
    /// builds the same item with a default ItemStats instead.
    /// </summary>
    public static Item GetGameItem(this SavedBaseItem item)
    {
        try
        {
            return new Item()
            {
                isItem = true,
                amount = 0,
                rarity = item.rarity,
                baseItemID = item.baseItemID,
                spriteID = item.spriteID,
                type = item.type,
                description = item.description,
                name = item.name,
                maxStack = item.maxStack,
                modifier = new ItemModifier(),
                requirements = item.requirements.GetGameRequirements(),
                stackable = item.stackable,
                stats = item.stats.GetGameStats()
            };
        }
        catch
        {
            return new Item()
            {
                isItem = true,
                amount = 0,
                rarity = item.rarity,
                baseItemID = item.baseItemID,
                spriteID = item.spriteID,
                type = item.type,
                description = item.description,
                name = item.name,
                maxStack = item.maxStack,
                modifier = new ItemModifier(),
                requirements = item.requirements.GetGameRequirements(),
                stackable = item.stackable,
                stats = new ItemStats()
            };
        }
    }

    public static SavedItemStats GetSaveableStats(this ItemStats stats)
    {
        return new SavedItemStats()
        {
            attackStat = stats.attackStat,
            attackSpeed = stats.attackSpeed,
            defenseStat = stats.defenseStat,
            agilityStat = stats.agilityStat,
            dexterityStat = stats.dexterityStat,
            constitutionStat = stats.constitutionStat,
            wisdomStat = stats.wisdomStat,
            intelligenceStat = stats.intelligenceStat,
            strengthStat = stats.strengthStat,
        };
    }

    public static ItemStats GetGameStats(this SavedItemStats stats)
    {
        return new ItemStats()
        {
            attackStat = stats.attackStat,
            attackSpeed = stats.attackSpeed,
            defenseStat = stats.defenseStat,
            agilityStat = stats.agilityStat,
            dexterityStat = stats.dexterityStat,
            constitutionStat = stats.constitutionStat,
            wisdomStat = stats.wisdomStat,
            intelligenceStat = stats.intelligenceStat,
            strengthStat = stats.strengthStat,
        };
    }

    /// <summary>
    /// Requirement fields are copied across, and the SavedItemRequirements _id stays default, so it
    /// is omitted when the nested document is written.
    /// </summary>
    public static SavedItemRequirements GetSaveableRequirements(this ItemRequirements reqs)
    {
        return new SavedItemRequirements()
        {
            classReq = reqs.classReq,
            slotEquipable = reqs.slotEquipable,
            levelReq = reqs.levelReq
        };
    }

    public static ItemRequirements GetGameRequirements(this SavedItemRequirements reqs)
    {
        return new ItemRequirements()
        {
            classReq = reqs.classReq,
            slotEquipable = reqs.slotEquipable,
            levelReq = reqs.levelReq
        };
    }

    public static SavedItemModifier GetSaveableModifier(this ItemModifier modifier)
    {
        return new SavedItemModifier()
        {
            attackModifier = modifier.attackModifier,
            attackSpeedModifier = modifier.attackSpeedModifier,
            agilityModifier = modifier.agilityModifier,
            constitutionModifier = modifier.constitutionModifier,
            defenseModifier = modifier.defenseModifier,
            dexterityModifier = modifier.dexterityModifier,
            intelligenceModifier = modifier.intelligenceModifier,
            strengthModifier = modifier.strengthModifier,
            wisdomModifier = modifier.wisdomModifier
        };
    }

    public static ItemModifier GetGameModifier(this SavedItemModifier modifier)
    {
        return new ItemModifier()
        {
            attackModifier = modifier.attackModifier,
            attackSpeedModifier = modifier.attackSpeedModifier,
            agilityModifier = modifier.agilityModifier,
            constitutionModifier = modifier.constitutionModifier,
            defenseModifier = modifier.defenseModifier,
            dexterityModifier = modifier.dexterityModifier,
            intelligenceModifier = modifier.intelligenceModifier,
            strengthModifier = modifier.strengthModifier,
            wisdomModifier = modifier.wisdomModifier
        };
    }

    // Player items
    public static SavedPlayerItem GetSaveableItem(this Item item)
    {
        // Only per-copy data is saved; name, stats, requirements and the other template fields are
        // dropped and recovered on load from the base item.
        return new SavedPlayerItem()
        {
            baseItemID = item.baseItemID,
            type = item.type,
            amount = item.amount,
            modifier = GetSaveableModifier(item.modifier)
        };
    }

    /// <summary>
    /// Rebuilds a player item: the template comes from ItemHandler.GetItem by type and baseItemID,
    /// and this copy's amount and modifier are then written over it.
    /// </summary>
    public static Item GetGameItem(this SavedPlayerItem item)
    {
        Item baseItem = ItemHandler.GetItem(item.type, item.baseItemID);
        baseItem.amount = item.amount;
        // A saved copy with no modifier document gets a default ItemModifier, replacing whatever
        // the template carried.
        if (item.modifier != null)
        {
            baseItem.modifier = GetGameModifier(item.modifier);
        }
        else
        {
            baseItem.modifier = new ItemModifier();
        }

        return baseItem;
    }
}
