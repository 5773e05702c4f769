/*
 * Defines the game-side item value and turns it into tooltip text. GetDescription word-wraps the
 * description and uppercases it. For equippable items it then appends combat and attribute values
 * (base stat plus this copy's modifier), laid out two per row, followed by requirement lines
 * colored by whether the given player meets them. CanEquip applies the same level and class tests
 * that color those lines.
 */
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// As a struct, an Item is copied on assignment, so setting amount on one copy leaves the others
/// untouched.
/// </summary>
[System.Serializable]
public struct Item
{
    public struct ItemText
    {
        public string mainDesc;
        public List<KeyValuePair<string, string>> stats;
        public string classReq;
        public string levelReq;

        public int lineCount;
    }

    public enum ItemType
    {
        None,
        Coin,
        MobDrop,
        Equip,
        Consumable,
        MaxItems,
    }

    public enum SlotEquipable
    {
        None,
        Any,
        Head,
        Neck,
        Mainhand,
        Offhand,
        Body,
        Leg,
        Feet,
    }

    public bool isItem;
    public int baseItemID;
    public int spriteID;
    public int amount;
    public bool stackable;
    public ItemType type;
    public string description;
    public string name;
    public int maxStack;
    public int rarity;
    public ItemRequirements requirements;
    public ItemStats stats;
    public ItemModifier modifier;

    public string GetName()
    {
        return $"<color={GetRarityColor()}>{name}</color>";
    }

    public string GetRarityColor()
    {
        // Rarities 0, 1 and 10 each have their own color, and every other value falls through to
        // the default below. The color for rarity 1 is also the one GetDescription uses for met
        // requirements.
        switch (rarity)
        {
            case 0:
                return "white";
            case 1:
                return "#85FF15";
            case 10:
                return "purple";
        }
        return "#F1FF79";
    }

    public ItemText GetDescription(PlayerStats player)
    {
        ItemText res = new ItemText();

        // This is a greedy word wrap: charCount sums word lengths without the spaces, and a word
        // that pushes the sum past 17 starts a new line and becomes the new count. For "a sharp
        // iron sword of old" the sums run 1, 6, 10, 15, 17, then 20 at "old", giving "A SHARP IRON
        // SWORD OF \nOLD " with lineCount 1. A word longer than 17 characters always starts with a
        // line break, even when it is the first word.
        string str = "";
        string[] split = description.Split(' ');
        int lineCount = 0;

        int charCount = 0;
        for(int i = 0; i < split.Length; i++)
        {
            if (i <= split.Length + 1)
            {
                charCount += split[i].Length;
                if (charCount > 17)
                {
                    str += "\n" + split[i] + " ";
                    lineCount++;
                    charCount = split[i].Length;
                }
                else
                {
                    str += split[i] + " ";
                }
            }
            else
            {
                str += split[i];
            }
        }
        // Uppercasing happens before any rich-text tags are appended, so the color tags added
        // later keep their lowercase form.
        str = str.ToUpper();

        res.mainDesc = str;

        if (requirements.slotEquipable == SlotEquipable.None)
        {
            res.lineCount = lineCount;
            return res;
        }

        // Create stat list
        str += "\n" + "\n";
        // Attributes
        str += "STATS:\n";

        // Display stat UI
        List<string> listS = new List<string>();
        // listA takes damage, speed and defense, and listS takes the six attributes. A value
        // appears only when its base stat is above zero, and the number shown is base plus
        // modifier, so a modifier alone never adds a line.
        List<string> listA = new List<string>();

        if (stats.attackStat > 0) listA.Add($"DMG: {stats.attackStat + modifier.attackModifier}");
        if (stats.attackSpeed > 0) {
            string sp = string.Format("{0:F2}", (stats.attackSpeed + modifier.attackSpeedModifier));
            listA.Add("SPD: " + sp ?? "");
        };
        if (stats.defenseStat > 0) listA.Add($"DEF: {stats.defenseStat + modifier.defenseModifier}");
        if (stats.strengthStat > 0) listS.Add($"STR: {stats.strengthStat + modifier.strengthModifier}");
        if (stats.dexterityStat > 0) listS.Add($"DEX: {stats.dexterityStat + modifier.dexterityModifier}");
        if (stats.agilityStat > 0) listS.Add($"AGI: {stats.agilityStat + modifier.agilityModifier}");
        if (stats.constitutionStat > 0) listS.Add($"CON: {stats.constitutionStat + modifier.constitutionModifier}");
        if (stats.intelligenceStat > 0) listS.Add($"INT: {stats.intelligenceStat + modifier.intelligenceModifier}");
        if (stats.wisdomStat > 0) listS.Add($"WIS: {stats.wisdomStat + modifier.wisdomModifier}");

        // Entries are laid out two per row, each followed by two spaces. A row is flushed when it
        // holds two entries, and an odd last entry is flushed by matching it against Last(), which
        // works because every entry starts with a different label. DMG, SPD and DEF give the rows
        // "DMG: 5  SPD: 1.20  " and "DEF: 3  ".
        int maxCol = 2;
        int colCount = 0;
        List<string> attributesLines = new List<string>();
        string line = "";
        foreach(var l in listA)
        {
            line += l + "  ";
            colCount++;
            if (colCount >= maxCol)
            {
                colCount = 0;
                attributesLines.Add(line);
                line = "";
            }
            else
            {
                if (listA.Last() == l) attributesLines.Add(line);
            }
        }

        colCount = 0;
        List<string> statsLines = new List<string>();
        line = "";
        foreach (var l in listS)
        {
            line += l + "  ";
            colCount++;
            if (colCount >= maxCol)
            {
                colCount = 0;
                statsLines.Add(line);
                line = "";
            }
            else
            {
                if (listS.Last() == l) statsLines.Add(line);
            }
        }

        foreach (var l in attributesLines)
        {
            str += l + "\n";
        }

        str += "\n";
        foreach (var l in statsLines)
        {
            str += l + "\n";
        }

        str += "\n";
        str += "REQS:\n";

        // Each requirement line uses the first color when met and the second when not; a NoClass
        // class or a level requirement of 0 or less adds no line.
        if (requirements.classReq != Class.NoClass)
        {
            if (player.playerClass == requirements.classReq) str += $"<color=#85FF15>CLASS: {requirements.classReq.ToString().ToUpper()}</color>\n";
            else str += $"<color=#C6001A>CLASS: {requirements.classReq.ToString().ToUpper()}</color>\n";
        }
        if (requirements.levelReq > 0)
        {
            if (player.currentLevel >= requirements.levelReq) str += $"<color=#85FF15>LVL: {requirements.levelReq.ToString().ToUpper()}</color>\n";
            else str += $"<color=#C6001A>LVL: {requirements.levelReq.ToString().ToUpper()}</color>\n";
        }

        res.mainDesc = str;
        return res;
    }

    /// <summary>
    /// Every requirement line that GetDescription shows in the unmet color makes this return false.
    /// </summary>
    public bool CanEquip(PlayerStats stats)
    {
        // An item with classReq NoClass has no class requirement; any other must match exactly.
        return stats.currentLevel >= requirements.levelReq && (requirements.classReq == Class.NoClass || stats.playerClass == requirements.classReq);
    }

    /// <summary>
    /// Creates a stackable drop: type is MobDrop, maxStack defaults to 64, and stats, requirements
    /// and modifier start empty.
    /// </summary>
    public Item(
        int itemID, 
        int spriteID, 
        bool stackable,
        int rarity,
        string desc,
        string name,
        int maxStack = 64
    )
    {
        isItem = true;
        this.rarity = rarity;
        type = ItemType.MobDrop;
        this.baseItemID = itemID;
        this.spriteID = spriteID;
        this.stackable = stackable;
        description = desc;
        this.name = name;
        this.maxStack = maxStack;
        amount = 0;
        stats = new ItemStats();
        modifier = new ItemModifier();
        requirements = new ItemRequirements();
    }

    /// <summary>
    /// Creates a non-stackable item of a given type, with maxStack 0 and an empty modifier.
    /// </summary>
    public Item(
        ItemType type,
        int itemID,
        int spriteID, 
        int rarity,
        string desc,
        string name,
        ItemRequirements reqs,
        ItemStats stats)
    {
        isItem = true;
        this.rarity = rarity;
        this.baseItemID = itemID;
        this.type = type;
        this.spriteID = spriteID;
        stackable = false;
        description = desc;
        this.name = name;
        maxStack = 0;
        amount = 0;
        requirements = reqs;
        this.stats = stats;
        modifier = new ItemModifier();
    }

    /// <summary>
    /// Copies the template fields of item, but resets amount to 0, makes it non-stackable and uses
    /// the given modifier.
    /// </summary>
    public Item(
        Item item,
        ItemModifier modifier)
    {
        isItem = true;
        rarity = item.rarity;
        this.baseItemID = item.baseItemID;
        this.type = item.type;
        this.spriteID = item.spriteID;
        stackable = false;
        description = item.description;
        name = item.name;
        maxStack = 0;
        amount = 0;
        requirements = item.requirements;
        this.stats = item.stats;
        this.modifier = modifier;
    }
}
