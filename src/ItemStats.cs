/// <summary>
/// Base stats of an item; a default value has every stat at zero.
/// </summary>
[System.Serializable]
public struct ItemStats
{
    public int attackStat;
    public float attackSpeed;
    public int defenseStat;
    public int strengthStat;
    public int dexterityStat;
    public int agilityStat;
    public int constitutionStat;
    public int intelligenceStat;
    public int wisdomStat;
}

/// <summary>
/// Per-instance bonus added to an item's base stats.
/// </summary>
[System.Serializable]
public struct ItemModifier
{
    public int attackModifier;
    public float attackSpeedModifier;
    public int defenseModifier;
    public int strengthModifier;
    public int dexterityModifier;
    public int agilityModifier;
    public int constitutionModifier;
    public int intelligenceModifier;
    public int wisdomModifier;
}

/// <summary>
/// Where an item is worn and who may wear it.
/// </summary>
[System.Serializable]
public struct ItemRequirements
{
    public Item.SlotEquipable slotEquipable;
    public Class classReq;
    public int levelReq;
}
