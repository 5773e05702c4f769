/*
 * Turns an Item into bytes on a Mirror NetworkWriter and back from a NetworkReader. The stream
 * carries no field names or tags, so WriteItem and ReadItem must handle the same fields in the
 * same order with the same encodings: the top-level fields first, then requirements, stats and
 * modifier. Adding, removing or reordering a field on only one side shifts every later field.
 */
using Mirror;

public static class ItemReaderWriter
{
    public static void WriteItem(this NetworkWriter writer, Item item)
    {
        writer.WriteBoolean(item.isItem);
        // Packed ints are zigzag-encoded and then sent 7 bits per byte. For example, 1 becomes 2
        // and takes one byte, -1 becomes 1, and 300 becomes 600, which is sent as the two bytes
        // 0xD8 0x04.
        writer.WritePackedInt32(item.baseItemID);
        writer.WritePackedInt32(item.spriteID);
        writer.WritePackedInt32(item.amount);
        writer.WriteBoolean(item.stackable);
        // The enum is sent as its number and cast back on read, so both peers need the same member
        // values, and an unknown number is kept as is.
        writer.WritePackedInt32((int)item.type);
        // A string is written as its UTF-8 length plus one and then its bytes, so a null
        // description or name arrives as null, not as an empty string.
        writer.WriteString(item.description);
        writer.WriteString(item.name);
        writer.WritePackedInt32(item.maxStack);
        writer.WritePackedInt32(item.rarity);

        writer.WritePackedInt32((int)item.requirements.slotEquipable);
        writer.WritePackedInt32((int)item.requirements.classReq);
        writer.WritePackedInt32(item.requirements.levelReq);

        writer.WritePackedInt32(item.stats.attackStat);
        // Floats are written as four raw bytes, not packed, so ReadItem must read them with
        // ReadSingle at the same positions.
        writer.WriteSingle(item.stats.attackSpeed);
        writer.WritePackedInt32(item.stats.defenseStat);
        writer.WritePackedInt32(item.stats.strengthStat);
        writer.WritePackedInt32(item.stats.dexterityStat);
        writer.WritePackedInt32(item.stats.agilityStat);
        writer.WritePackedInt32(item.stats.constitutionStat);
        writer.WritePackedInt32(item.stats.intelligenceStat);
        writer.WritePackedInt32(item.stats.wisdomStat);

        writer.WritePackedInt32(item.modifier.attackModifier);
        writer.WriteSingle(item.modifier.attackSpeedModifier);
        writer.WritePackedInt32(item.modifier.defenseModifier);
        writer.WritePackedInt32(item.modifier.strengthModifier);
        writer.WritePackedInt32(item.modifier.dexterityModifier);
        writer.WritePackedInt32(item.modifier.agilityModifier);
        writer.WritePackedInt32(item.modifier.constitutionModifier);
        writer.WritePackedInt32(item.modifier.intelligenceModifier);
        writer.WritePackedInt32(item.modifier.wisdomModifier);
    }

    public static Item ReadItem(this NetworkReader reader)
    {
        // C# runs the initializers of an object initializer in textual order, including the nested
        // ones, so the reads happen in exactly the order WriteItem wrote them. Data that ends too
        // early makes the reader throw.
        return new Item()
        {
            isItem = reader.ReadBoolean(),
            baseItemID = reader.ReadPackedInt32(),
            spriteID = reader.ReadPackedInt32(),
            amount = reader.ReadPackedInt32(),
            stackable = reader.ReadBoolean(),
            type = (Item.ItemType)reader.ReadPackedInt32(),
            description = reader.ReadString(),
            name = reader.ReadString(),
            maxStack = reader.ReadPackedInt32(),
            rarity = reader.ReadPackedInt32(),
            requirements = new ItemRequirements()
            {
                slotEquipable = (Item.SlotEquipable)reader.ReadPackedInt32(),
                classReq = (Class)reader.ReadPackedInt32(),
                levelReq = reader.ReadPackedInt32()
            },
            stats = new ItemStats()
            {
                attackStat = reader.ReadPackedInt32(),
                attackSpeed = reader.ReadSingle(),
                defenseStat = reader.ReadPackedInt32(),
                strengthStat = reader.ReadPackedInt32(),
                dexterityStat = reader.ReadPackedInt32(),
                agilityStat = reader.ReadPackedInt32(),
                constitutionStat = reader.ReadPackedInt32(),
                intelligenceStat = reader.ReadPackedInt32(),
                wisdomStat = reader.ReadPackedInt32()
            },
            modifier = new ItemModifier()
            {
                attackModifier = reader.ReadPackedInt32(),
                attackSpeedModifier = reader.ReadSingle(),
                defenseModifier = reader.ReadPackedInt32(),
                strengthModifier = reader.ReadPackedInt32(),
                dexterityModifier = reader.ReadPackedInt32(),
                agilityModifier = reader.ReadPackedInt32(),
                constitutionModifier = reader.ReadPackedInt32(),
                intelligenceModifier = reader.ReadPackedInt32(),
                wisdomModifier = reader.ReadPackedInt32()
            }
        };
    }
}
