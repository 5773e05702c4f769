/*
 * Plays the HUD as the logged-in host would, by putting the pointer over UI objects, moving it in
 * 320x180 reference units and pressing keys and buttons a frame at a time, then reads back fills,
 * texts, sibling order, cursor sprites and slot contents. Inventory changes go through the host's
 * own PlayerInventory, whose server commands run in the same process, and slots and windows redraw
 * in later frames. Private fields of the UI and slots are read by name through Scene.Read. Dispose
 * only resets, so each test checks PlayerLoop.Errors itself before it ends.
 */
using System;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>The HUD, windows, inventory and tooltips, played by the logged-in host through the pointer and keys.</summary>
public class HudTests : IDisposable
{
    public void Dispose() => Game.Reset();

    /// <summary>Puts the pointer over a UI object and runs a frame.</summary>
    static void Over(GameObject ui)
    {
        Game.Over(ui);
        Game.Frames(1);
    }

    /// <summary>Moves the pointer to a point of the 320x180 reference space (the screen is 1280x720) and runs a frame.</summary>
    static void Point(float x, float y)
    {
        // Scales by 1280 / 320 = 4 and 720 / 180 = 4, so the reference point (160, 45) becomes
        // (640, 180) in screen pixels.
        Input.mousePosition = new Vector3(x * Screen.width / 320f, y * Screen.height / 180f);
        Game.Frames(1);
    }

    /// <summary>
    /// The key is down for one frame and up for the next, so both press and release handlers run
    /// before the helper returns.
    /// </summary>
    static void Press(KeyCode key)
    {
        Input.SetKey(key, true);
        Game.Frames(1);
        Input.SetKey(key, false);
        Game.Frames(1);
    }

    static string Text(Scene s, string name) => s.Get<TextMeshProUGUI>(name).text;
    static Sprite CursorSprite(Scene s) => s.Get<Image>("CursorImage").sprite;
    /// <summary>
    /// Reads a private sprite field of the UI by name, so tests compare the cursor with the sprites
    /// the UI holds instead of loading assets.
    /// </summary>
    static Sprite Field(Scene s, string name) => (Sprite)Scene.Read(s.UI, name);

    static InventorySlot Slot(Scene s, int i) => s["InventorySlots"].transform.GetChild(i).GetComponent<InventorySlot>();
    static Image SlotImage(InventorySlot slot) => (Image)Scene.Read(slot, "itemImage");

    /// <summary>Logs in and gives the host a stack of 5 worm tails (slot 0) and a wooden bow (slot 1) on the server.</summary>
    static (Scene, PlayerInventory) Stocked()
    {
        var s = Game.Host("hud", "secret");
        Game.Frames(3);
        var inv = s.Player.GetComponent<PlayerInventory>();
        // AddItem must succeed for both items; the two frames afterwards let the changes reach the
        // slots.
        var tails = ItemHandler.GetItem(Item.ItemType.MobDrop, 11);
        tails.amount = 5;
        Assert.True(inv.AddItem(tails));
        Assert.True(inv.AddItem(ItemHandler.GetItem(Item.ItemType.Equip, 0)));
        Game.Frames(2);
        return (s, inv);
    }

    [Fact]
    public void HudShowsStatsTogglesWindowsAndMovesTheCursor()
    {
        var s = Game.Host("hud", "secret");
        var stats = s.Player.GetComponent<PlayerStats>();
        // Fills are current over maximum: 30 mana of 120 gives 0.25, and 5 XP of the 20 shown for
        // level 1 gives 0.25.
        stats.currentHp = 30; stats.maxMp = 120; stats.currentMp = 30; stats.currentXp = 5; stats.strength = 7; stats.wisdom = 3;
        Game.Frames(2);
        Assert.Equal(0.3f, s.Get<Image>("HpBar").fillAmount, 3);
        Assert.Equal(0.25f, s.Get<Image>("MpBar").fillAmount, 3);
        Assert.Equal(0.25f, s.Get<Image>("XpFill").fillAmount, 3);
        Assert.Equal("30", Text(s, "HpBarText"));
        Assert.Equal("5", Text(s, "XpBarText"));
        Assert.Equal("1", Text(s, "LevelText"));
        Assert.Equal("hud", Text(s, "PlayerNameText"));
        Assert.Equal("STR: 7", Text(s, "StrText"));
        Assert.Equal("WIS: 3", Text(s, "WisText"));
        Assert.Equal("30/120", Text(s, "MpText"));
        Assert.Equal("5/20", Text(s, "XpText"));

        GameObject inv = s["InventoryWindow"], pw = s["PlayerWindow"];
        Assert.True(inv.activeSelf && pw.activeSelf);
        Press(KeyCode.I);
        Assert.False(inv.activeSelf);
        Press(KeyCode.P);
        Assert.False(pw.activeSelf);
        Press(KeyCode.P);
        Assert.True(pw.activeSelf);
        Over(s["InventoryButton"]);
        Press(KeyCode.Mouse0);
        Assert.True(inv.activeSelf);
        s.UI.HideWindow("Player");
        Assert.False(pw.activeSelf);
        s.UI.ToggleWindow("Inventory");
        Assert.False(inv.activeSelf);
        // Toggling and hiding the chat must leave the other two windows as they were.
        s.UI.ToggleWindow("Chat");
        s.UI.HideWindow("Chat");
        Assert.False(inv.activeSelf || pw.activeSelf);
        // Both windows are reopened so the raise order can be checked.
        s.UI.ToggleWindow("Inventory");
        s.UI.ToggleWindow("Player");

        // A press inside the inventory window raises it over the player window, the cursor stays on top.
        var c = s["Container"].transform;
        Over(inv);
        Press(KeyCode.Mouse0);
        // The cursor stays the last child of Container and the raised window becomes the one
        // before it.
        Assert.Equal(c.childCount - 1, s["Cursor"].transform.GetSiblingIndex());
        Assert.Equal(c.childCount - 2, inv.transform.GetSiblingIndex());
        Assert.True(pw.transform.GetSiblingIndex() < inv.transform.GetSiblingIndex());

        // The cursor follows the pointer in reference pixels and changes over the HUD and the drag strip.
        Point(160, 45);
        Assert.Equal(new Vector2(160, 45), s.Get<RectTransform>("Cursor").anchoredPosition);
        Assert.Same(Field(s, "overUISprite"), CursorSprite(s));
        var strip = inv.GetComponent<RectTransform>();
        // Half the height above the centre minus 4 units lands inside the top strip, where the
        // cursor shows the drag sprite; the window centre shows the plain UI sprite.
        Point(strip.anchoredPosition.x, strip.anchoredPosition.y + strip.sizeDelta.y / 2 - 4);
        Assert.Same(Field(s, "dragSprite"), CursorSprite(s));
        Point(strip.anchoredPosition.x, strip.anchoredPosition.y);
        Assert.Same(Field(s, "overUISprite"), CursorSprite(s));
        // Over nothing the pointer is over the world, so the cursor shows the reticle.
        Over(null);
        Assert.Same(Field(s, "reticleSprite"), CursorSprite(s));

        // The system cursor starts hidden; after it is shown, a click on the Hide Cursor button
        // hides it again.
        Assert.False(Cursor.visible);
        Cursor.visible = true;
        Input.mousePosition = new Vector3(50, Screen.height - 150); // inside the Hide Cursor button, drawn from the top left
        Press(KeyCode.Mouse0);
        Assert.False(Cursor.visible);
        Assert.Empty(PlayerLoop.Errors);
    }

    [Fact]
    public void WindowsDragByTheirStripButtonsDepressAndTheChatSlidesAway()
    {
        var s = Game.Host("hud", "secret");
        Game.Frames(2);
        var pw = s.Get<RectTransform>("PlayerWindow");
        // top lies 4 units below the window's upper edge, inside the drag strip.
        Vector2 start = pw.anchoredPosition, top = start + new Vector2(0, pw.sizeDelta.y / 2 - 4);

        // A press on the close button in the strip does not start a drag; released off the button, it does not close.
        var icon = s["PlayerCloseIcon"].transform;
        float iconY = icon.position.y;
        // The pointer is over the close button while placed in the strip, so the press goes to the
        // button and no drag starts.
        Over(s["PlayerClose"]);
        Point(top.x, top.y);
        Input.SetKey(KeyCode.Mouse0, true);
        Game.Frames(1);
        // A pressed button drops its icon by one sixteenth of a unit.
        Assert.Equal(iconY - 1 / 16f, icon.position.y, 4);
        Point(top.x + 30, top.y - 20);
        Assert.Equal(start, pw.anchoredPosition);
        // Releasing over the window body instead of the button restores the icon without closing
        // the window.
        Over(pw.gameObject);
        Input.SetKey(KeyCode.Mouse0, false);
        Game.Frames(1);
        Assert.Equal(iconY, icon.position.y, 4);
        Assert.True(pw.gameObject.activeSelf);

        // Pressed in the strip, the window follows the pointer keeping its offset, until the button is released.
        Point(top.x, top.y);
        Input.SetKey(KeyCode.Mouse0, true);
        Game.Frames(1);
        Point(top.x + 30, top.y - 20);
        // The window moves by the same (30, -20) as the pointer; after release, moving the pointer
        // back leaves it where it is.
        Assert.Equal(start + new Vector2(30, -20), pw.anchoredPosition);
        Input.SetKey(KeyCode.Mouse0, false);
        Game.Frames(1);
        Point(top.x, top.y);
        Assert.Equal(start + new Vector2(30, -20), pw.anchoredPosition);

        // The chat's button slides it out leaving a 10-unit strip, and back.
        var chat = s.Get<RectTransform>("ChatPanel");
        var sac = chat.GetComponent<SlideAwayChat>();
        var arrow = s["ChatSlideButtonIcon"].transform;
        Vector2 open = chat.anchoredPosition;
        Over(s["ChatSlideButton"]);
        Press(KeyCode.Mouse0);
        // The open flag and the arrow's x scale flip at once, while the panel eases to x = -190
        // within three seconds of game time.
        Assert.False(sac.open);
        Assert.Equal(1, arrow.localScale.x);
        Assert.True(Game.Until(() => Mathf.Abs(chat.anchoredPosition.x + 190) <= 0.01f, 3));
        Press(KeyCode.Mouse0);
        Assert.True(sac.open);
        Assert.Equal(-1, arrow.localScale.x);
        Assert.True(Game.Until(() => Vector2.Distance(chat.anchoredPosition, open) <= 0.01f, 3));
        Assert.Empty(PlayerLoop.Errors);
    }

    [Fact]
    public void InventoryShowsItemsDragsSwapsEquipsAndShrinks()
    {
        var (s, inv) = Stocked();
        var grid = s["InventorySlots"].transform;
        // Twenty slots give the default window size of 114x132.
        Assert.Equal(20, grid.childCount);
        Assert.Equal(new Vector2(114, 132), s.Get<RectTransform>("InventoryWindow").sizeDelta);
        InventorySlot tails = Slot(s, 0), bow = Slot(s, 1);
        Assert.Same(SpriteHandler.GetSprite(tails.currentItem), SlotImage(tails).sprite);
        Assert.Equal("5", tails.GetComponentInChildren<TextMeshProUGUI>().text);
        Assert.True(SlotImage(bow).enabled);
        Assert.False(bow.GetComponentInChildren<TextMeshProUGUI>().enabled);
        inv.coins = 123456;
        Game.Frames(2);
        // 123456 splits into pairs of digits: 12 gold, 34 silver, 56 copper.
        Assert.Equal(("12", "34", "56"), (Text(s, "GoldCoinsText"), Text(s, "SilverCoinsText"), Text(s, "CopperCoinsText")));

        // Drag the tails more than 5 units and drop them on slot 3: the two slots redraw, the others stay.
        Point(100, 100);
        Over(tails.gameObject);
        Input.SetKey(KeyCode.Mouse0, true);
        // A move of (4, 3) is exactly 5 units, not more, so no drag starts; (6, 4) is about 7.2
        // units and starts one.
        Point(104, 103);
        Assert.False(s.UI.doingDrag);
        Point(106, 104);
        Game.Frames(1);
        Assert.True(s.UI.doingDrag && s.Player.GetComponent<PlayerUIHandler>().draggingItem);
        // While dragged, the source slot hides its image and DragDisplay shows the same sprite
        // fully opaque at the cursor.
        Assert.False(SlotImage(tails).enabled);
        var display = s.Get<Image>("DragDisplayImage");
        Assert.Same(SlotImage(tails).sprite, display.sprite);
        Assert.Equal(1, display.color.a);
        Assert.Equal(s.UI.cursorPosition, s.Get<RectTransform>("DragDisplay").anchoredPosition);
        var target = Slot(s, 3);
        Over(target.gameObject);
        Input.SetKey(KeyCode.Mouse0, false);
        Game.Frames(2);
        // The slot objects stay in place and only their items move, so slot 0 is empty and slot 3
        // shows the stack of 5.
        Assert.Same(tails, Slot(s, 0));
        Assert.Same(target, Slot(s, 3));
        Assert.False(Slot(s, 0).currentItem.isItem);
        Assert.Equal("5", Slot(s, 3).GetComponentInChildren<TextMeshProUGUI>().text);
        // After the drop the drag display turns transparent.
        Assert.Equal(0, display.color.a);

        // Dropped on the head slot, the tails may not go there and come back.
        var head = s.Get<InventorySlot>("HeadSlot");
        // The pointer is still over slot 3 from the last drop, so this press picks the tails up
        // again.
        Input.SetKey(KeyCode.Mouse0, true);
        Point(120, 120);
        Game.Frames(1);
        Over(head.gameObject);
        Input.SetKey(KeyCode.Mouse0, false);
        // The refused drop returns the tails to slot 3 with their image shown again.
        Game.Frames(3);
        Assert.True(Slot(s, 3).currentItem.isItem);
        Assert.True(SlotImage(Slot(s, 3)).enabled);
        Assert.False(head.currentItem.isItem);

        // A right click equips the bow to the weapon slot and shows the weapon; two left clicks take it off.
        var weapon = s.Player.transform.Find("WeaponParent/Weapon").GetComponent<SpriteRenderer>();
        Game.Frames(1);
        // The weapon sprite stays hidden while the weapon slot is empty.
        Assert.False(weapon.enabled);
        Over(Slot(s, 1).gameObject);
        Press(KeyCode.Mouse1);
        Assert.False(Slot(s, 1).currentItem.isItem);
        var weaponSlot = s.Get<InventorySlot>("WeaponSlot");
        Assert.Equal("Wooden Bow", weaponSlot.currentItem.name);
        Assert.True(weapon.enabled);
        Over(weaponSlot.gameObject);
        // Two presses in quick succession act as a double click and unequip the bow to the first
        // free slot, slot 0.
        Press(KeyCode.Mouse0);
        Press(KeyCode.Mouse0);
        Game.Frames(1);
        Assert.False(weaponSlot.currentItem.isItem);
        Assert.Equal("Wooden Bow", Slot(s, 0).currentItem.name);
        Assert.False(weapon.enabled);
        Over(Slot(s, 0).gameObject);
        Press(KeyCode.Mouse0);
        // A quarter second between presses is too slow for a double click, so the bow stays in
        // slot 0 and the weapon slot stays empty.
        Game.Until(() => false, 0.25f);
        Press(KeyCode.Mouse0);
        Assert.False(weaponSlot.currentItem.isItem);
        Over(null);

        // On the server, 1 drops the last slot, whose item moves to a free one, but not below the items held.
        inv.CmdSwapInventorySlot(0, 19, DraggingItem.WindowType.Inventory, DraggingItem.WindowType.Inventory);
        Press(KeyCode.Alpha1);
        Game.Frames(2);
        Assert.Equal(19, inv.inventorySlots);
        Assert.Equal(19, grid.childCount);
        Assert.Equal("Wooden Bow", Slot(s, 0).currentItem.name);
        // Eighteen more presses would go down to 1, but two items are held, so the size stops at 2
        // with the tails in slot 1.
        for (int i = 0; i < 18; i++) Press(KeyCode.Alpha1);
        Game.Frames(1);
        Assert.Equal(2, inv.inventorySlots);
        Assert.Equal(2, grid.childCount);
        Assert.Equal("5", Slot(s, 1).GetComponentInChildren<TextMeshProUGUI>().text);

        // 49 slots make 8 columns of 7 rows.
        inv.ResizeInventory(49);
        Game.Frames(2);
        Assert.Equal(new Vector2(174, 192), s.Get<RectTransform>("InventoryWindow").sizeDelta);
        Assert.Empty(PlayerLoop.Errors);
    }

    [Fact]
    public void HoveringAnItemShowsItsTooltipUntilHalfASecondAfterLeaving()
    {
        var (s, _) = Stocked();
        var window = s.Get<CanvasGroup>("InventoryItemWindow");
        var bow = Slot(s, 1);
        Over(bow.gameObject);
        // The tooltip shows at once at full alpha with the item's coloured name and its
        // description.
        Assert.Equal(1, window.alpha);
        Assert.Equal("<color=white>Wooden Bow</color>", Text(s, "InventoryItemWindowName"));
        Assert.Equal("A PLAIN WOODEN BOW \n\nSTATS:\nDMG: 5  SPD: 0.50  \n\n\nREQS:\n<color=#85FF15>CLASS: RANGER</color>\n<color=#85FF15>LVL: 1</color>\n",
            Text(s, "InventoryItemWindowDesc"));
        // The height follows the description: 150 for the bow's stats and requirements, 70 for the
        // two-line tails text.
        Assert.Equal(new Vector2(80, 150), s.Get<RectTransform>("InventoryItemWindow").sizeDelta);
        Over(Slot(s, 0).gameObject);
        // Passing over the tails and then off swaps the tooltip to the tails; it stays visible 0.4
        // seconds after leaving and is hidden by 0.6.
        Over(null);
        Assert.Equal("A WRIGGLING WORM \nTAIL ", Text(s, "InventoryItemWindowDesc"));
        Assert.Equal(new Vector2(80, 70), s.Get<RectTransform>("InventoryItemWindow").sizeDelta);
        Game.Until(() => false, 0.4f);
        Assert.Equal(1, window.alpha);
        Game.Until(() => false, 0.2f);
        Assert.Equal(0, window.alpha);
        Assert.Empty(PlayerLoop.Errors);
    }

    [Fact]
    public void EquipIsRefusedForTheWrongSlotClassOrLevelAndForItemsWithoutASlot()
    {
        var (s, inv) = Stocked();
        var stats = s.Player.GetComponent<PlayerStats>();
        var strongBow = ItemHandler.GetItem(Item.ItemType.Equip, 0);
        strongBow.requirements.levelReq = 3;
        inv.AddItem(strongBow);
        var weaponSlot = s.Get<InventorySlot>("WeaponSlot");
        // Sends the server command from an inventory slot to a player window slot; in these calls
        // 0 is the head slot, 3 the body slot and 4 the weapon slot.
        void Equip(int from, int to)
        {
            inv.CmdSwapInventorySlot(from, to, DraggingItem.WindowType.Inventory, DraggingItem.WindowType.Player);
            Game.Frames(2);
        }

        // The bow fits the mainhand only, so the head slot refuses it.
        Equip(1, 0);
        Assert.False(s.Get<InventorySlot>("HeadSlot").currentItem.isItem);
        // The bow needs Ranger, so a player without a class is refused.
        stats.playerClass = Class.NoClass;
        Equip(1, 4);
        Assert.False(weaponSlot.currentItem.isItem);
        stats.playerClass = Class.Ranger;
        // The strong bow in slot 2 needs level 3 while the host is still level 1.
        Equip(2, 4);
        Assert.False(weaponSlot.currentItem.isItem);
        // The worm tail in slot 0 has no equip slot, so equipping it leaves all three items where
        // they were.
        inv.CmdEquipDeEquipItem(0, DraggingItem.WindowType.Inventory);
        Game.Frames(2);
        Assert.True(Slot(s, 0).currentItem.isItem && Slot(s, 1).currentItem.isItem && Slot(s, 2).currentItem.isItem);

        // 60 XP brings the host to level 3, after which the same equip succeeds and slot 2
        // empties.
        stats.ReceiveXp(60);
        Assert.Equal(3, stats.currentLevel);
        Equip(2, 4);
        Assert.Equal(3, weaponSlot.currentItem.requirements.levelReq);
        Assert.False(Slot(s, 2).currentItem.isItem);

        // Dropped from the weapon slot on a full inventory slot, it swaps only with an item that fits the weapon slot.
        void Unequip(int from, int to)
        {
            inv.CmdSwapInventorySlot(from, to, DraggingItem.WindowType.Player, DraggingItem.WindowType.Inventory);
            Game.Frames(2);
        }
        // The worm tail cannot go in the weapon slot, so that swap is refused; the level-1 bow in
        // slot 1 fits, so the two bows trade places.
        Unequip(4, 0);
        Assert.Equal((3, "Worm Tail"), (weaponSlot.currentItem.requirements.levelReq, Slot(s, 0).currentItem.name));
        Unequip(4, 1);
        Assert.Equal((1, 3), (weaponSlot.currentItem.requirements.levelReq, Slot(s, 1).currentItem.requirements.levelReq));

        // An item without a class requirement fits any class.
        var vest = ItemHandler.GetItem(Item.ItemType.Equip, 1);
        // With the class requirement cleared the vest goes to the body slot even for a Ranger.
        vest.requirements.classReq = Class.NoClass;
        inv.AddItem(vest);
        Equip(2, 3);
        Assert.Equal("Leather Vest", s.Get<InventorySlot>("BodySlot").currentItem.name);
        Assert.Empty(PlayerLoop.Errors);
    }

    [Fact]
    public void DescriptionWrapsAt17LettersPairsStatsWithModifiersAndColoursRequirements()
    {
        // A bare PlayerStats with no class at level 2 is the reader whose class and level colour
        // the requirements.
        var player = new GameObject("Reader").AddComponent<PlayerStats>();
        player.playerClass = Class.NoClass;
        player.currentLevel = 2;
        var item = new Item(Item.ItemType.Equip, 7, 0, 1, "one two three four five six seven", "Rare Bow",
            new ItemRequirements { slotEquipable = Item.SlotEquipable.Mainhand, classReq = Class.Ranger, levelReq = 2 },
            new ItemStats { attackStat = 5, attackSpeed = 1.5f, defenseStat = 2, strengthStat = 3 });
        // Modifiers add to the stats: DMG 5 + 1 = 6 and SPD 1.5 + 0.25 = 1.75; the dexterity
        // modifier has no base stat and appears nowhere in the text.
        item = new Item(item, new ItemModifier { attackModifier = 1, attackSpeedModifier = 0.25f, dexterityModifier = 4 });
        Assert.Equal("<color=#85FF15>Rare Bow</color>", item.GetName());
        // Class is red because the reader has no class against Ranger; level is green because 2
        // meets 2.
        Assert.Equal("ONE TWO THREE FOUR \nFIVE SIX SEVEN \n\nSTATS:\nDMG: 6  SPD: 1.75  \nDEF: 2  \n\nSTR: 3  \n\nREQS:\n" +
            "<color=#C6001A>CLASS: RANGER</color>\n<color=#85FF15>LVL: 2</color>\n", item.GetDescription(player).mainDesc);

        // 8 + 9 = 17 letters fill the first line, so r wraps to the next; lineCount is 1 for this
        // two-line text.
        var drop = new Item(1, 0, true, 10, "abcdefgh ijklmnopq r", "Goo");
        var text = drop.GetDescription(player);
        Assert.Equal("ABCDEFGH IJKLMNOPQ \nR ", text.mainDesc);
        Assert.Equal(1, text.lineCount);
        Assert.Equal("purple", drop.GetRarityColor());
    }
}
