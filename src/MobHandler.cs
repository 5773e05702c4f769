using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Mirror;
using MongoDB.Bson;
using MongoDB.Driver;
using UnityEngine;
using Object = System.Object;

/// <summary>
/// Static cache of mob definitions and animators, filled lazily on the first call that reads it.
/// </summary>
public static class MobHandler
{
    //The dictionaryu for all of the mobs' references, id and the name of the animation file under resources
    private static Dictionary<int, string> animatorReferences = new Dictionary<int, string>();

    //All of the loaded animators, key = name of animator, value = the actual animator
    private static Dictionary<string, RuntimeAnimatorController> loadedAnimators =
        new Dictionary<string, RuntimeAnimatorController>();

    //All of the mobs that are in the game, mobId - mobInfo
    private static Dictionary<int, MobInfo> mobs;

    //Used to know when we've fumbled about with the mobs
    private static bool init = false;

    //Used to determine when we've set up the animator controller references
    private static bool initAnimators = false;

    /// <summary>
    /// Returns the amount of mobs in the dictionary
    /// </summary>
    public static int MobCount
    {
        get
        {
            if (!init)
            {
                InitializeMobs();
            }

            return mobs.Count;
        }
    }

    /// <summary>
    /// Returns all of the mobs in the game as a clone so you cannot alter them
    /// </summary>
    public static Dictionary<int, MobInfo> AllMobs
    {
        get
        {
            if (!init)
            {
                InitializeMobs();
            }

            // Callers get cloned values, so changing a returned MobInfo leaves the cache
            // untouched.
            return DictionaryExtensions.CloneDictionaryCloningValues(mobs);
        }
    }

    /// <summary>
    /// Returns an animator object based upon the ID that you send
    /// </summary>
    /// <param name="id"></param>
    /// <returns></returns>
    public static RuntimeAnimatorController GetAnimatorFromSpriteID(int id)
    {
        if (!init)
        {
            InitializeMobs();
        }

        if (!initAnimators)
        {
            LoadAnimators();
        }

        // Throws KeyNotFoundException when the reference table has no entry for this sprite id.
        string spriteName = animatorReferences[id];

        if (loadedAnimators.ContainsKey(spriteName))
        {
            return loadedAnimators[spriteName];
        }
        else
        {
            string location = $"Animators/{spriteName}";
            Debug.Log(location);
            // A missing asset loads as null, and that null is cached, so later calls return null
            // without retrying the load.
            RuntimeAnimatorController obj = Resources.Load<RuntimeAnimatorController>(location);
            loadedAnimators[spriteName] = obj;
            return obj;
        }
    }

    public static RuntimeAnimatorController GetAnimator(int mobId)
    {
        if (!init)
        {
            InitializeMobs();
        }

        // Unlike GetMobInfo, an unknown mobId throws here instead of giving back an empty mob.
        MobInfo mob = mobs[mobId];

        if (!initAnimators)
        {
            LoadAnimators();
        }

        string spriteName = animatorReferences[mob.spriteID];

        if (loadedAnimators.ContainsKey(spriteName))
        {
            return loadedAnimators[spriteName];
        }
        else
        {
            string location = $"Animators/{spriteName}";
            Debug.Log(location);
            RuntimeAnimatorController obj = Resources.Load<RuntimeAnimatorController>(location);
            loadedAnimators[spriteName] = obj;
            return obj;
        }
    }

    /// <summary>
    /// Loads all of the mobs in the game from the DB, sets the default mobs and saves them back to the DB
    /// </summary>
    static void InitializeMobs()
    {
        // Off the server, mobs stays null while init still becomes true, so MobCount and the other
        // lookups would hit a null dictionary.
        if (NetworkServer.active)
        {
            //Initialize the Dictionary that we're going to be saving the mobs to
            mobs = new Dictionary<int, MobInfo>();

            //Get the DB
            IMongoDatabase db = MongoDBConnector.Instance.Db;
            //Get the cursor that we're going to use to iterate through all of the mob documents
            using (IAsyncCursor<MobInfo> cursor =
                db.GetCollection<MobInfo>("mobs").Find(new BsonDocument()).ToCursor())
            {
                while (cursor.MoveNext())
                {
                    //This will run as many times as there are documents in the database
                    foreach (var document in cursor.Current)
                    {
                        //Wowwie each document is a mob! Meaning that we can just add it to our dictionary!
                        mobs[document.mobID] = document;
                    }
                }
            }

            // The built-in mobs are written after the database load, so they replace any stored
            // documents with ids 0 to 3.
            mobs[0] = new MobInfo()
            {
                dropTable = new ItemDrops()
                {
                    minCoins = 5,
                    maxCoins = 25,
                    dropTable = new List<ItemDrop>()
                    {
                        new ItemDrop(Item.ItemType.MobDrop, 0.7f, 11, 1, 1),
                        new ItemDrop(Item.ItemType.Equip, 0.05f, 0, 1, 1),
                        new ItemDrop(Item.ItemType.Equip, 1e-09f, 1, 1, 1)
                    }
                },
                behaviourID = 0,
                spriteID = 0,
                mobID = 0,
                mobName = "Worm",
                mobDesc = "A small worm"
            };

            mobs[1] = new MobInfo()
            {
                dropTable = new ItemDrops()
                {
                    minCoins = 1,
                    maxCoins = 30,
                    dropTable = new List<ItemDrop>()
                    {
                        new ItemDrop(Item.ItemType.MobDrop, 0.7f, 13, 1, 2)
                    }
                },
                behaviourID = 0,
                spriteID = 2,
                mobID = 1,
                mobName = "Green slime",
                mobDesc = ""
            };

            mobs[2] = new MobInfo()
            {
                dropTable = new ItemDrops()
                {
                    minCoins = 1,
                    maxCoins = 30,
                    dropTable = new List<ItemDrop>()
                    {
                        new ItemDrop(Item.ItemType.MobDrop, 0.7f, 12, 1, 2)
                    }
                },
                behaviourID = 0,
                spriteID = 1,
                mobID = 2,
                mobName = "Blue slime",
                mobDesc = ""
            };

            mobs[3] = new MobInfo()
            {
                dropTable = new ItemDrops()
                {
                    minCoins = 1,
                    maxCoins = 30,
                    dropTable = new List<ItemDrop>()
                    {
                        new ItemDrop(Item.ItemType.MobDrop, 0.7f, 14, 1, 2)
                    }
                },
                behaviourID = 0,
                spriteID = 3,
                mobID = 3,
                mobName = "Red slime",
                mobDesc = ""
            };

             //Temp saving mobs, do this in the admin panel or after our server has been reviewed
             //This is a one time thing. We could also even add it to our ScriptableObject but I don't think that you should
             foreach (var pair in mobs)
             {
                 // Every mob is upserted, including the ones just read from the database, so each
                 // start writes the whole set back.
                 SaveMobToDatabase(pair.Value);
             }
             // Mob 0 was already saved by the loop, so this writes it a second time.
             SaveMobToDatabase(mobs[0]);
        }

        // Set even when the server was not active, so initialization is never attempted again.
        init = true;
    }

    /// <summary>
    /// Saves a single mob into the database, returns whether or not the save was successful or not
    /// </summary>
    /// <param name="info"></param>
    static bool SaveMobToDatabase(MobInfo info)
    {
        IMongoCollection<MobInfo> mobs = MongoDBConnector.Instance.Db.GetCollection<MobInfo>("mobs");
        // Upserting on mobID means a save replaces the document with that local id or inserts a
        // new one.
        var filter = new FilterDefinitionBuilder<MobInfo>().Eq("mobID", info.mobID);
        var options = new ReplaceOptions {IsUpsert = true};
        try
        {
            mobs.ReplaceOne(filter, info, options);
            return true;
        }
        catch (Exception e)
        {
            // Failures are only logged; callers learn of them from the return value.
            Debug.Log(e);
            return false;
        }
    }

    /// <summary>
    /// Loads the mob animators from the Resources/Animators folder using the AnimatorReferenceTable file
    /// </summary>
    static void LoadAnimators()
    {
        //We load the reference table first
        TextAsset mobText = Resources.Load<TextAsset>("Animators/AnimatorReferenceTable");
        // Throws NullReferenceException if the reference table asset is missing.
        Debug.Log(mobText.text);

        //We get the matches first
        string[] lines = Regex.Matches(mobText.text, "\\[(.*?)\\]")
            .OfType<Match>()
            .Select(m => m.Groups[0].Value)
            .ToArray();

        //Go through each match
        foreach (var mob in lines)
        {
            //we save the information into two segments, the id is the unique id of the mob
            //and t he mob name is the name of the animator.overridecontroller that will be loaded in

            string[] mobInfo = mob.Split(':');
            // Substring(1) drops the leading '[', e.g. "[2" gives 2; a non-numeric id throws
            // FormatException.
            int id = Int32.Parse(mobInfo[0].Substring(1));
            // Drops the trailing ']', e.g. "slime]" gives "slime"; an entry with no ':' throws
            // IndexOutOfRange.
            string mobName = mobInfo[1].Substring(0, mobInfo[1].Length - 1);
            // A repeated id keeps the last name read.
            animatorReferences[id] = mobName;
            Debug.Log(mob);
        }

        initAnimators = true;
    }

    /// <summary>
    /// Returns all information for a single mob, or an empty mob if there is none with that id
    /// </summary>
    /// <param name="id"></param>
    /// <returns></returns>
    public static MobInfo GetMobInfo(int id)
    {
        if (!init)
        {
            InitializeMobs();
        }

        if (mobs.TryGetValue(id, out MobInfo mob))
        {
            // This is the cached instance and not a clone, so changes to it reach every caller.
            return mob;
        }
        else
        {
            // Unknown ids get a default MobInfo whose dropTable and stats are null.
            return new MobInfo();
        }
    }
}
