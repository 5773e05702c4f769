/*
 * Copies a character's state between this GameObject's components and a CharacterInformation
 * document in the "characters" collection. LoadInformation pushes a document's fields into the
 * transform, name, stats and inventory, while SaveInformation gathers the same fields back and
 * hands them to WriteInformation for an upsert. characterID and playerID only change through
 * LoadInformation, so a save before any load writes characterID 0 and a default Guid. Pressing Y
 * triggers a save.
 */
using Mirror;
using MongoDB.Bson;
using MongoDB.Driver;
using UnityEngine;

public class PlayerInformationSaverLoader : MonoBehaviour
{
    // PlayerID
    private System.Guid playerID;

    //Scripts
    //We use 0 to tell if this is a new character, there's no need for another ID really
    private int characterID;
    private PlayerInventory inventory;
    private PlayerStats stats;
    private PlayerName name;

    /// <summary>
    /// Caches sibling components once, so they must already be on the same GameObject when Awake
    /// runs.
    /// </summary>
    private void Awake()
    {
        inventory = GetComponent<PlayerInventory>();
        stats = GetComponent<PlayerStats>();
        name = GetComponent<PlayerName>();
        characterID = 0;
    }

    private void Update()
    {
        // GetKeyDown is true only on the frame the key goes down, so holding Y saves once per
        // press.
        if (Input.GetKeyDown(KeyCode.Y))
        {
            SaveInformation();
        }
    }

    public void LoadInformation(CharacterInformation info)
    {
        transform.position = new Vector2(info.positionX, info.positionY);
        name.playerName = info.characterName;
        playerID = info.identifier;
        characterID = info.characterID;
        // The SyncVars replicate the loaded values to clients.
        stats.currentHp = info.hp;
        stats.currentMp = info.mp;
        stats.currentXp = info.xp;
         stats.currentLevel = info.currentLevel;
        stats.strength = info.strength;
        stats.agility = info.agility;
        stats.dexterity = info.dexterity;
        stats.constitution = info.constitution;
        stats.intelligence = info.intelligence;
        stats.wisdom = info.wisdom;
        inventory.coins = info.coins;
        // The saved slot count is applied before LoadInventory and LoadEquips fill the inventory
        // from the document.
        inventory.ResizeInventory(info.inventorySlots);

        //Load the inventory
        inventory.LoadInventory(info.inventory);
        inventory.LoadEquips(info.equipped);
    }


    /// <summary>
    /// Gathers the player's information and writes it to the database
    /// </summary>
    public void SaveInformation()
    {
        CharacterInformation info = new CharacterInformation()
        {
            identifier = playerID,
            characterID = characterID,
            positionX = transform.position.x,
            positionY = transform.position.y,

            inventory = inventory.GetSaveableInventory(),
            equipped = inventory.GetSaveableEquips(),
            inventorySlots = inventory.inventorySlots,
            hp = stats.currentHp,
            mp = stats.currentMp,
            xp = stats.currentXp,
            coins = inventory.coins,
            currentLevel = stats.currentLevel,
            characterName = name.playerName,
            agility = stats.agility,
            strength = stats.strength,
            dexterity = stats.dexterity,
            constitution = stats.constitution,
            intelligence = stats.intelligence,
            wisdom = stats.wisdom
        };

        WriteInformation(info);
    }

    private bool WriteInformation(CharacterInformation info)
    {
        var collection = MongoDBConnector.Instance.Db.GetCollection<CharacterInformation>("characters");
        var builder = new FilterDefinitionBuilder<CharacterInformation>();
        // Matches on both the player Guid and the per-player character number, so one player can
        // keep several characters as separate documents.
        var filter = builder.Eq("identifier", info.identifier) & builder.Eq("characterID", characterID);
        var options = new ReplaceOptions {IsUpsert = true};

        try
        {
            // With IsUpsert, a first save inserts a new document and later saves replace the whole
            // matching document.
            collection.ReplaceOne(filter, info, options);

            return true;
        }
        catch (System.Exception e)
        {
            // A failed write is only logged; SaveInformation ignores the false return value.
            Debug.Log(e);
            return false;
        }
    }
}
