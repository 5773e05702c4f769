/*
 * Static item catalog keyed by item type and then base item id, filled lazily from the MongoDB
 * "items" collection. The first lookup through ItemCount, GetItemDictionaryOfType,
 * GetAllItemsOfType or GetItem runs InitializeItems. That creates one dictionary per type except
 * Coin and MaxItems, loads every stored item, and writes each one back with an upsert. AddMobDrop
 * and AddWeapon change only the in-memory catalog, while AddItemToDatabase saves a single item.
 */
using System.Collections.Generic;
using MongoDB.Bson;
using MongoDB.Driver;
using UnityEngine;

//Static itemhandler to be a blanket catch all for basic game data
public static class ItemHandler
{
    /// <summary>
    /// Set only at the end of InitializeItems, so an exception while loading leaves it false and
    /// the next lookup tries again.
    /// </summary>
    static bool init;

    //Wrapper
    public static int ItemCount(Item.ItemType type) 
    {
        // Coin and MaxItems never get a dictionary, so passing them here throws
        // KeyNotFoundException.
        if (!init)
            InitializeItems();

        return items[type].Count;
    }

    //Make sure this gets ran somewhere
    public static void InitializeItems ()
    {
        //Init item dictionary
        foreach(Item.ItemType type in System.Enum.GetValues(typeof(Item.ItemType)))
        {
            // These two types are skipped, so GetItem has to special-case them.
            if (type == Item.ItemType.Coin || type == Item.ItemType.MaxItems)
                continue;

            // Assigning rather than adding lets a repeat call reset each type to an empty
            // dictionary.
            items[type] = new Dictionary<int, Item>();
        }

        //Get all items from db and init
        var collection = MongoDBConnector.Instance.Db.GetCollection<SavedBaseItem>("items");

        //Get everything
        using (var allItems = collection.Find(new BsonDocument()).ToCursor())
        {
            while (allItems.MoveNext())
            {
                foreach (var i in allItems.Current)
                {
                    // A later document with the same type and id overwrites an earlier one. A
                    // stored type without a dictionary would throw here.
                    items[i.type][i.baseItemID] = DatabaseHelper.GetGameItem(i);
                }
            }
        }

        //Adds items to db (if not already added)
        foreach (var itemsOfType in items)
        {
            // Every loaded item is saved back, costing one ReplaceOne call per item.
            foreach(var item in itemsOfType.Value)
            {
                AddItemToDatabase(item.Value);
            }
        }

        init = true;
    }

    public static Dictionary<int, Item> GetItemDictionaryOfType (Item.ItemType t)
    {
        if (!init)
            InitializeItems();

        return items[t];
    }

    internal static List<Item> GetAllItemsOfType(Item.ItemType t)
    {
        //Create list of items
        var itemList = new List<Item>();

        //Iterate through dictionary and add them to item list
        foreach (KeyValuePair<int, Item> kp in GetItemDictionaryOfType(t))
        {
            // The list is new, but it holds the same Item references that the catalog stores.
            itemList.Add(kp.Value);
        }

        return itemList;
    }

    //INTERNAL HELPERS BELOW THIS LINE WOO

    public static bool AddItemToDatabase(Item m)
    {
        var toSave = DatabaseHelper.GetBaseItem(m);

        //Add (or replace existing item :) ) to db
        var collection = MongoDBConnector.Instance.Db.GetCollection<SavedBaseItem>("items");

        // Matches on both id and type, with the type stored as a short, so the same id under two
        // types is kept as two documents.
        var filter = new FilterDefinitionBuilder<SavedBaseItem>()
            .Eq("baseItemID", m.baseItemID) & new FilterDefinitionBuilder<SavedBaseItem>()
            .Eq("type", (short)m.type);
        // An upsert inserts when nothing matches, otherwise it replaces the document.
        var options = new ReplaceOptions() { IsUpsert = true };

        try
        {
            collection.ReplaceOne(filter, toSave, options);
            return true;
        } catch(System.Exception e)
        {
            // Database errors are logged and returned as false, not thrown.
            Debug.Log(e);
            return false;
        }            
    }

    //Add items
    public static bool AddMobDrop(int itemID, int spriteID, bool stackable, int rarity, string desc, string name, int maxStack = 64)
    {
        // Requires the MobDrop dictionary from InitializeItems. An existing id is left as it is
        // and false is returned, whereas AddWeapon overwrites.
        if (items[Item.ItemType.MobDrop].ContainsKey(itemID))
            return false;

        items[Item.ItemType.MobDrop][itemID] = new Item(itemID, spriteID, stackable, rarity, desc, name, maxStack);
        return true;
    }

    public static bool AddWeapon(Item.ItemType type, int itemID, int spriteID, int rarity, string desc, string name, ItemRequirements reqs, ItemStats stats)
    {
        items[type][itemID] = new Item(type, itemID, spriteID, rarity, desc, name, reqs, stats);
        return true;
    }

    //Grabs a copy with the item type + id
    public static Item GetItem(Item.ItemType type, int itemID)
    {
        if (!init)
            InitializeItems();

        // These types have no dictionary, so a default Item stands in for them.
        if (type == Item.ItemType.Coin || type == Item.ItemType.MaxItems)
            return new Item();

        Item i;
        // Returns the catalog's entry for the id, or a new default Item when the id is unknown.
        if(items[type].TryGetValue(itemID, out i))
            return i;
        else
            return new Item();
    }

    private static string LoremIpsum(int minWords, int maxWords,
                          int minSentences, int maxSentences, int numParagraphs)
    {

        string[] words = { "lorem", "ipsum", "dolor", "sit", "amet", "consectetuer",
                "adipiscing", "elit", "sed", "diam", "nonummy", "nibh", "euismod",
                "tincidunt", "ut", "laoreet", "dolore", "magna", "aliquam", "erat"};

        // The seed comes from Unity's Random.Range, which for ints excludes the upper bound.
        System.Random rand = new System.Random(Random.Range(1000, 10000000));

        // rand.Next(n) gives 0 to n-1, so the count falls between min+1 and max. With min 2 and
        // max 5, Next(3) gives 0 to 2, so 3 to 5 sentences. If min equals max, Next(0) returns 0
        // and the count is min+1.
        int numSentences = rand.Next(maxSentences - minSentences)
            + minSentences + 1;
        int numWords = rand.Next(maxWords - minWords) + minWords + 1;

        System.Text.StringBuilder result = new System.Text.StringBuilder();

        // Every paragraph reuses the same sentence and word counts, which are chosen once above.
        for (int p = 0; p < numParagraphs; p++)
        {
            for (int s = 0; s < numSentences; s++)
            {
                for (int w = 0; w < numWords; w++)
                {
                    if (w > 0) { result.Append(" "); }
                    result.Append(words[rand.Next(words.Length)]);
                }
                // Each sentence ends with a period, a newline and a space.
                result.Append(".\n ");
            }
            result.Append("\n");
        }

        return result.ToString();
    }
    private static Dictionary<Item.ItemType, Dictionary<int, Item>> items = new Dictionary<Item.ItemType, Dictionary<int, Item>>();
}
