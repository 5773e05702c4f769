using System.Reflection;
using Mirror;
using MongoDB.Bson;
using MongoDB.Driver;
using UnityEngine;
using Xunit;

/// <summary>
/// Reading and writing the database, through the game's own classes and the
/// MongoDB stand-in started in this process with data/mmodatabase.json.
/// </summary>
public class DatabaseTests
{
    /// <summary>
    /// The connector's Db member gives the raw database that some tests use for direct collection
    /// access.
    /// </summary>
    static MongoDBConnector Db => MongoDBConnector.Instance;

    /// <summary>
    /// Runs before every test, and after the first call Database.Start returns the server it
    /// already started.
    /// </summary>
    public DatabaseTests() => Database.Start();

    /// <summary>Builds the scene, starts the server, runs <paramref name="frames"/> frames, then stops and clears it.</summary>
    static void WithServer(int frames, Action<Scene> test)
    {
        // Resets first so that state left by an earlier test does not leak into this one.
        Game.Reset();
        var scene = Scene.Build();
        try
        {
            scene.Manager.StartServer();
            // With zero frames, the test body runs right after StartServer, before any frame.
            for (int i = 0; i < frames; i++) PlayerLoop.RunFrame();
            test(scene);
        }
        finally
        {
            // Stops the server only if it is still running, and the Reset below runs even when the
            // test throws.
            if (NetworkServer.active) scene.Manager.StopServer();
            Game.Reset();
        }
    }

    /// <summary>
    /// Gives null for a missing field, so a renamed field shows up as a NullReferenceException in
    /// the caller.
    /// </summary>
    static FieldInfo StaticField(Type type, string name) => type.GetField(name, BindingFlags.NonPublic | BindingFlags.Static);

    // Item catalogue

    [Fact]
    public void ItemCatalogueLoadsTheStoredItems()
    {
        var bow = ItemHandler.GetItem(Item.ItemType.Equip, 0);
        Assert.Equal(("Wooden Bow", 5, 0.5f), (bow.name, bow.stats.attackStat, bow.stats.attackSpeed));
        Assert.Equal(new ItemRequirements { classReq = Class.Ranger, slotEquipable = Item.SlotEquipable.Mainhand, levelReq = 1 }, bow.requirements);
        var vest = ItemHandler.GetItem(Item.ItemType.Equip, 1);
        Assert.Equal((2, Item.SlotEquipable.Body), (vest.stats.defenseStat, vest.requirements.slotEquipable));
        // xUnit's Subset checks that its second set lies within the first, so the catalogue must
        // hold mob drops 11 to 14 and may hold more.
        Assert.Subset(ItemHandler.GetItemDictionaryOfType(Item.ItemType.MobDrop).Keys.ToHashSet(), new HashSet<int> { 11, 12, 13, 14 });
        Assert.Equal(ItemHandler.GetItemDictionaryOfType(Item.ItemType.Equip).Count, ItemHandler.ItemCount(Item.ItemType.Equip));
        // The stored mob drops have no stats: they load with empty ones.
        var tail = ItemHandler.GetItem(Item.ItemType.MobDrop, 11);
        Assert.True(tail.isItem && tail.stackable);
        Assert.Equal(new ItemStats(), tail.stats);
    }

    [Fact]
    public void GetItemGivesACopyAndEmptyItemsForUnknownIdsCoinAndMaxItems()
    {
        var bow = ItemHandler.GetItem(Item.ItemType.Equip, 0);
        bow.name = "Changed";
        // Renaming the returned item leaves the catalogue entry unchanged, so GetItem hands out a
        // copy.
        Assert.Equal("Wooden Bow", ItemHandler.GetItem(Item.ItemType.Equip, 0).name);
        Assert.False(ItemHandler.GetItem(Item.ItemType.Equip, 999).isItem);
        Assert.False(ItemHandler.GetItem(Item.ItemType.Coin, 0).isItem);
        // Unknown ids and the Coin and MaxItems types give an item whose isItem is false, not
        // null.
        Assert.False(ItemHandler.GetItem(Item.ItemType.MaxItems, 0).isItem);
    }

    [Fact]
    public void AddMobDropRefusesAnIdAlreadyThere()
    {
        var drops = ItemHandler.GetItemDictionaryOfType(Item.ItemType.MobDrop);
        try
        {
            // Adding an existing id returns false and keeps the stored Worm Tail.
            Assert.False(ItemHandler.AddMobDrop(11, 3, true, 0, "other", "Other"));
            Assert.Equal("Worm Tail", ItemHandler.GetItem(Item.ItemType.MobDrop, 11).name);
            Assert.True(ItemHandler.AddMobDrop(90, 2, true, 1, "slime core", "Core", 16));
            var core = ItemHandler.GetItem(Item.ItemType.MobDrop, 90);
            Assert.Equal((Item.ItemType.MobDrop, 16, "Core"), (core.type, core.maxStack, core.name));
        }
        finally { drops.Remove(90); }
    }

    [Fact]
    public void AddItemToDatabaseUpsertsOnIdAndTypeAndKeepsStatsAndRequirements()
    {
        var reqs = new ItemRequirements { classReq = Class.Ranger, slotEquipable = Item.SlotEquipable.Head, levelReq = 3 };
        var stats = new ItemStats { defenseStat = 4, attackSpeed = 0.25f, wisdomStat = 2 };
        var items = Db.Db.GetCollection<SavedBaseItem>("items");
        try
        {
            Assert.True(ItemHandler.AddWeapon(Item.ItemType.Equip, 91, 1, 1, "a leather cap", "Cap", reqs, stats));
            var cap = ItemHandler.GetItem(Item.ItemType.Equip, 91);
            Assert.True(ItemHandler.AddItemToDatabase(cap));
            // Saving the same item twice keeps one document for that id and type.
            Assert.True(ItemHandler.AddItemToDatabase(cap));
            Assert.True(ItemHandler.AddItemToDatabase(new Item(91, 0, true, 0, "same id, other type", "Drop")));
            var stored = Db.FindDocuments<SavedBaseItem>("items", x => x.baseItemID == 91);
            // The same id under another type makes a second document, so documents are keyed by id
            // and type together.
            Assert.Equal(2, stored.Count);
            var back = stored.Single(x => x.type == Item.ItemType.Equip).GetGameItem();
            Assert.Equal((reqs, stats, "Cap"), (back.requirements, back.stats, back.name));
        }
        finally
        {
            ItemHandler.GetItemDictionaryOfType(Item.ItemType.Equip).Remove(91);
            // Both the catalogue and the collection are cleaned, because the item lives in both.
            items.DeleteMany(x => x.baseItemID == 91);
        }
    }

    // Mob catalogue

    [Fact]
    public void MobCatalogueReadsStoredMobsLetsBuiltInsWinAndWritesAllBack()
    {
        var mobs = Db.Db.GetCollection<MobInfo>("mobs");
        // Empties the mobs collection so that only the two inserted documents are stored when
        // loading begins.
        mobs.DeleteMany(new BsonDocument());
        mobs.InsertOne(new MobInfo { mobID = 0, mobName = "Impostor", dropTable = new ItemDrops { dropTable = new List<ItemDrop>() } });
        mobs.InsertOne(new MobInfo { mobID = 7, mobName = "Bat", spriteID = 1, dropTable = new ItemDrops { minCoins = 2, maxCoins = 3,
            dropTable = new List<ItemDrop> { new ItemDrop(Item.ItemType.MobDrop, 0.5f, 12, 1, 2) } } });
        try
        {
            WithServer(0, _ =>
            {
                // Clearing init after the server start makes the handler read the store again on
                // its next use. The five mobs are the four built-ins plus the stored Bat.
                StaticField(typeof(MobHandler), "init").SetValue(null, false);
                Assert.Equal(5, MobHandler.MobCount);
            });
            // The built-in mob 0 wins over the stored Impostor with the same id.
            Assert.Equal("Worm", MobHandler.GetMobInfo(0).mobName);
            var bat = MobHandler.GetMobInfo(7);
            Assert.Equal(("Bat", 12, 0.5f), (bat.mobName, bat.dropTable.dropTable[0].itemID, bat.dropTable.dropTable[0].dropChance));
            // An unknown id gives a MobInfo with no name rather than null.
            Assert.Null(MobHandler.GetMobInfo(42).mobName);
            var stored = Db.FindDocuments<MobInfo>("mobs");
            // Loading writes the whole catalogue back, so the store ends with the built-ins 0 to 3
            // and the Bat.
            Assert.Equal(new[] { 0, 1, 2, 3, 7 }, stored.Select(m => m.mobID).OrderBy(i => i));
            Assert.Equal("Worm", stored.Single(m => m.mobID == 0).mobName);
            Assert.Equal(11, stored.Single(m => m.mobID == 0).dropTable.dropTable[0].itemID);
        }
        finally
        {
            mobs.DeleteMany(m => m.mobID == 7);
            ((Dictionary<int, MobInfo>)StaticField(typeof(MobHandler), "mobs").GetValue(null))?.Remove(7);
        }
    }

    [Fact]
    public void AllMobsGivesClonesAndAnimatorsFollowTheReferenceTable()
    {
        WithServer(0, _ =>
        {
            StaticField(typeof(MobHandler), "init").SetValue(null, false);
            var all = MobHandler.AllMobs;
            // Changes to AllMobs, down to a drop table entry, do not reach the catalogue, so
            // AllMobs returns deep copies.
            all[1].mobName = "Changed";
            all[1].dropTable.dropTable[0].itemID = 99;
            Assert.Equal("Green slime", MobHandler.GetMobInfo(1).mobName);
            Assert.Equal(13, MobHandler.GetMobInfo(1).dropTable.dropTable[0].itemID);
            MobHandler.GetMobInfo(1).stats = new MobInfoStats { hp = 5 };
            MobHandler.AllMobs[1].stats.hp = 9;
            // GetMobInfo returns the stored object itself, so setting its stats sticks, while the
            // copy's change does not.
            Assert.Equal(5, MobHandler.GetMobInfo(1).stats.hp);
            // Restores the empty stats so later tests see the catalogue as loaded.
            MobHandler.GetMobInfo(1).stats = null;
        });
        // The table names an animator for sprite ids 0 to 3; no controller asset is shipped, so each is null.
        for (int id = 0; id < 4; id++) Assert.Null(MobHandler.GetAnimatorFromSpriteID(id));
        Assert.Null(MobHandler.GetAnimator(3));
        // Ids missing from the reference table throw rather than giving null.
        Assert.Throws<KeyNotFoundException>(() => MobHandler.GetAnimatorFromSpriteID(9));
        Assert.Throws<KeyNotFoundException>(() => MobHandler.GetAnimator(42));
    }

    // Map

    [Fact]
    public void LoadChunkGivesTheStoredChunkOrNull()
    {
        WithServer(0, scene =>
        {
            var chunk = scene.Map.LoadChunk(0, 0);
            Assert.Equal(6, chunk.tiles.Count);
            var s = chunk.spawners.Single();
            Assert.Equal((0, 3, 2, 5, 5, 10, 10), (s.mobID, s.maxMobsSpawned, s.minSpawnTime, s.maxSpawnTime, s.roamRadius, s.posX, s.posY));
            // A chunk with no stored document gives null.
            Assert.Null(scene.Map.LoadChunk(3, 4));
        });
    }

    [Fact]
    public void StartLoadsChunkZeroBakesItsTilesAndSpawnsItsSpawner()
    {
        WithServer(3, scene =>
        {
            // Three frames let start-up load chunk 0, bake its tiles and place its one spawner.
            var spawner = UnityEngine.Object.FindObjectsOfType<MobSpawner>().Single();
            var chunk = spawner.transform.parent.GetComponent<SpriteRenderer>();
            // The spawner's parent holds the baked chunk: a 1024 by 1024 texture drawn at sorting
            // order -1.
            Assert.Equal((1024, 1024, -1), (chunk.sprite.texture.width, chunk.sprite.texture.height, chunk.sortingOrder));
            // The spawner's local position comes from the stored posX and posY of 10 and 10.
            Assert.Equal(new Vector3(10, 10, 0), spawner.transform.localPosition);
            Assert.Equal((0, 3, 2f, 5f, 5f), (spawner.mobID, spawner.maxMobsSpawned, spawner.minSpawnTime, spawner.maxSpawnTime, spawner.roamRadius));
            // One mob has already spawned within the three frames.
            Assert.Equal(1, spawner.curMobsSpawned);
        });
    }

    // Characters

    [Fact]
    public void CharacterLoadsSavesOneDocumentAndLoadsBackTheSame()
    {
        // A fresh Guid keeps this character's document apart from those of earlier runs.
        var id = Guid.NewGuid();
        var info = new CharacterInformation
        {
            identifier = id, characterID = 0, characterName = "Tess", hp = 80, mp = 60, xp = 7, coins = 12, currentLevel = 2,
            positionX = 3.5f, positionY = -2f, inventorySlots = 20, strength = 2, dexterity = 3, agility = 4, constitution = 5, intelligence = 6, wisdom = 7,
            inventory = new Dictionary<string, SavedPlayerItem>
            {
                ["3"] = new SavedPlayerItem { baseItemID = 11, type = Item.ItemType.MobDrop, amount = 5 },
                ["4"] = new SavedPlayerItem { baseItemID = 0, type = Item.ItemType.Equip, amount = 1,
                    modifier = new SavedItemModifier { attackModifier = 2, attackSpeedModifier = 0.25f } },
            },
            equipped = new Dictionary<string, SavedPlayerItem> { ["3"] = new SavedPlayerItem { baseItemID = 1, type = Item.ItemType.Equip, amount = 1 } },
        };
        Db.Db.GetCollection<CharacterInformation>("characters").InsertOne(info);
        WithServer(0, scene =>
        {
            var player = UnityEngine.Object.Instantiate(scene.PlayerPrefab);
            player.GetComponent<PlayerInformationSaverLoader>().LoadInformation(info);
            AssertPlayer(player);
            player.transform.position = new Vector2(8, 9);
            player.GetComponent<PlayerInformationSaverLoader>().SaveInformation();
            // Saving twice must still leave one document, which Single below checks, so a save
            // updates the character's document rather than adding one.
            player.GetComponent<PlayerInformationSaverLoader>().SaveInformation();

            var saved = Db.FindDocuments<CharacterInformation>("characters", x => x.identifier == id);
            var again = UnityEngine.Object.Instantiate(scene.PlayerPrefab);
            again.GetComponent<PlayerInformationSaverLoader>().LoadInformation(saved.Single());
            // The reloaded player takes the position saved after the move, with z 0.
            Assert.Equal(new Vector3(8, 9, 0), again.transform.position);
            AssertPlayer(again);
        });
    }

    static void AssertPlayer(GameObject player)
    {
        var stats = player.GetComponent<PlayerStats>();
        var inv = player.GetComponent<PlayerInventory>();
        Assert.Equal("Tess", player.GetComponent<PlayerName>().playerName);
        Assert.Equal((80, 60, 7, 2), (stats.currentHp, stats.currentMp, stats.currentXp, stats.currentLevel));
        Assert.Equal((2, 3, 4, 5, 6, 7), (stats.strength, stats.dexterity, stats.agility, stats.constitution, stats.intelligence, stats.wisdom));
        Assert.Equal((12, 20), (inv.coins, inv.inventorySlots));
        var items = inv.GetSaveableInventory();
        // Inventory keys are slot numbers kept as strings.
        Assert.Equal(new[] { "3", "4" }, items.Keys.OrderBy(k => k));
        Assert.Equal((11, 5), (items["3"].baseItemID, items["3"].amount));
        Assert.Equal((2, 0.25f), (items["4"].modifier.attackModifier, items["4"].modifier.attackSpeedModifier));
        // The vest saved under equipped key "3" comes back as the Body item.
        var vest = inv.GetEquippedItem(Item.SlotEquipable.Body, out bool worn);
        Assert.True(worn);
        Assert.Equal(("Leather Vest", 2), (vest.name, vest.stats.defenseStat));
    }

    // Database access

    [Fact]
    public void ConnectorFindsWithAFilterAnExpressionOrNone()
    {
        // FindDocument accepts a BsonDocument filter, no filter, or an expression, and gives null
        // when nothing matches.
        Assert.Equal(6, Db.FindDocument<MapHandler.MapChunk>("map", new BsonDocument { { "chunkX", 0 }, { "chunkY", 0 } }).tiles.Count);
        Assert.Null(Db.FindDocument<MapHandler.MapChunk>("map", new BsonDocument("chunkX", 5)));
        Assert.NotNull(Db.FindDocument<MapHandler.MapChunk>("map"));
        Assert.Equal("Leather Vest", Db.FindDocument<SavedBaseItem>("items", x => x.type == Item.ItemType.Equip && x.baseItemID == 1).name);
        var drops = Db.FindDocuments<SavedBaseItem>("items", new BsonDocument("type", (int)Item.ItemType.MobDrop));
        Assert.Subset(drops.Select(d => d.baseItemID).ToHashSet(), new HashSet<int> { 11, 12, 13, 14 });
        // Every stackable stored item is a mob drop.
        Assert.All(Db.FindDocuments<SavedBaseItem>("items", x => x.stackable), d => Assert.Equal(Item.ItemType.MobDrop, d.type));
        Assert.True(Db.FindDocuments<SavedBaseItem>("items").Count >= 6);
    }

    // Sprites

    [Fact]
    public void SpriteSheetsLoadOnceAndGiveSpritesByTypeAndId()
    {
        // Asked for all of a sheet first, the handler loads the sheets itself.
        StaticField(typeof(SpriteHandler), "init").SetValue(null, false);
        ((Dictionary<Item.ItemType, Sprite[]>)StaticField(typeof(SpriteHandler), "loadedSprites").GetValue(null)).Clear();
        // init and loadedSprites were cleared above, so this call has to load the sheets itself.
        var weapons = SpriteHandler.GetAllSprites(Item.ItemType.Equip);
        Assert.Equal((3, 4, 2), (SpriteHandler.SpriteCount(Item.ItemType.Coin), SpriteHandler.SpriteCount(Item.ItemType.MobDrop), SpriteHandler.SpriteCount(Item.ItemType.Equip)));
        // An item's sprite is the very Sprite at its spriteID in its type's sheet.
        Assert.Same(weapons[1], new Item { type = Item.ItemType.Equip, spriteID = 1 }.GetSprite());
        // A second call gives the same cached array instead of loading again.
        Assert.Same(weapons, SpriteHandler.GetAllSprites(Item.ItemType.Equip));
        // A spriteID past the end of the sheet gives null.
        Assert.Null(new Item { type = Item.ItemType.Equip, spriteID = 7 }.GetSprite());
        Assert.Null(new Item { type = Item.ItemType.Consumable }.GetSprite());
        // Consumable has no sheet: GetSprite gives null for it, while SpriteCount throws.
        Assert.Throws<KeyNotFoundException>(() => SpriteHandler.SpriteCount(Item.ItemType.Consumable));
        // Every item of the world data has its sprite.
        Assert.All(Db.FindDocuments<SavedBaseItem>("items"), i => Assert.NotNull(i.GetGameItem().GetSprite()));
    }
}
