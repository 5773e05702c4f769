/*
 * Loads item sprite sheets from Resources into a static per-type cache the first time any accessor
 * is called. GetSprite then picks one frame by the item's spriteID.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public static class SpriteHandler{
    static Dictionary<Item.ItemType, Sprite[]> loadedSprites = new Dictionary<Item.ItemType, Sprite[]>();
    static bool init = false;

    public static int SpriteCount(Item.ItemType type){
        if(!init){InitializeSprites();}
        return loadedSprites[type].Length;
    }

    public static void InitializeSprites(){
        // Only Coin, MobDrop and Equip get entries. For any other type, SpriteCount and
        // GetAllSprites throw KeyNotFoundException.
        foreach (var type in ((Item.ItemType[])Enum.GetValues(typeof(Item.ItemType))).Cast<Item.ItemType>()){
            switch(type){
                case Item.ItemType.Coin:
                    loadedSprites[type] = Resources.LoadAll<Sprite>("Sprites/Coin/coins");
                    break;
                case Item.ItemType.MobDrop:
                    loadedSprites[type] = Resources.LoadAll<Sprite>("Sprites/MobDrops/mob_drops");
                    break;
                case Item.ItemType.Equip:
                    loadedSprites[type] = Resources.LoadAll<Sprite>("Sprites/Weapon/weapons");
                    break;
                default: break;
            }
        }
        // Set only after the loop, so an exception while loading makes the next call try again.
        init = true;
    }

    public static Sprite[] GetAllSprites(Item.ItemType t){
        if(!init){InitializeSprites();}
        return loadedSprites[t];
    }

    public static Sprite GetSprite(this Item item){
        if(!init){InitializeSprites();}
        try
        {
            // A missing type or an out-of-range spriteID lands in the catch, which logs both
            // values and returns null.
            return loadedSprites[item.type][item.spriteID];
        }
        catch
        {
            Debug.Log(item.type);
            Debug.Log(item.spriteID);
            return null;
        }
        
    }

    
}
