using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Mirror;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>The seven jobs of playing as the host, each driven by input through the example's scene.</summary>
public class PlayTests : IDisposable
{
    public void Dispose() => Game.Reset();

    /// <summary>Logs in as the host with an account of its own, the world's randomness seeded.</summary>
    static Scene Host(string user, int seed = 1)
    {
        Game.Account(user, "pw");
        UnityEngine.Random.InitState(seed);
        return Game.Host(user, "pw");
    }

    static void Hold(int frames, params KeyCode[] keys)
    {
        foreach (var k in keys) Input.SetKey(k, true);
        Game.Frames(frames);
        foreach (var k in keys) Input.SetKey(k, false);
    }

    static void Press(KeyCode key) { Hold(1, key); Game.Frames(1); }

    static void Aim(Vector3 world) => Input.mousePosition = Camera.main.WorldToScreenPoint(world);

    static T[] All<T>() where T : Object => Object.FindObjectsOfType<T>();

    static int TotalXp(PlayerStats st) => Enumerable.Range(1, st.currentLevel - 1).Sum(l => l * 20) + st.currentXp;

    static string Text(GameObject indicator) => indicator.transform.Find("TextIndicator").GetComponent<TextMeshPro>().text;

    static Dictionary<string, SavedPlayerItem> Inventory(Scene s) => s.Player.GetComponent<PlayerInventory>().GetSaveableInventory();

    /// <summary>Gives the item through the server's inventory, then right-clicks its slot in the HUD to equip it.</summary>
    static void Equip(Scene s, Item item)
    {
        Assert.True(s.Player.GetComponent<PlayerInventory>().AddItem(item));
        Game.Frames(2);
        int index = int.Parse(Inventory(s).First(i => i.Value.baseItemID == item.baseItemID && i.Value.type == item.type).Key);
        var slot = s["InventorySlots"].GetComponentsInChildren<InventorySlot>().First(x => x.slotNumber == index);
        var e = new PointerEventData(EventSystem.current);
        s.UI.OnPointerEnter(e);
        slot.OnPointerEnter(e);
        Press(KeyCode.Mouse1);
        slot.OnPointerExit(e);
        s.UI.OnPointerExit(e);
    }

    static Item Bow => ItemHandler.GetItem(Item.ItemType.Equip, 0);

    /// <summary>Drops an item or coin on the ground the way MobDrops does, next to the player.</summary>
    static T Drop<T>(Scene s, GameObject prefab, Vector2 offset, Action<T> setup) where T : GroundItem
    {
        var go = Object.Instantiate(prefab);
        var g = go.GetComponent<T>();
        setup(g);
        NetworkServer.Spawn(go);
        go.transform.position = (Vector2)s.Player.transform.position + offset;
        Game.Frames(1);
        return g;
    }

    static MobCombat StillMob(Scene s, Vector3 playerOffset)
    {
        Assert.True(Game.Until(() => All<MobCombat>().Length > 0, 10));
        var mob = All<MobCombat>()[0];
        mob.GetComponent<MobMovement>().StopMovement();
        s.Player.transform.position = mob.transform.position + playerOffset;
        Game.Frames(1);
        return mob;
    }

    [Fact]
    public void WalkingAndDashingFollowTheKeysTheCameraFollowsAndSpaceRunsTheStopwatch()
    {
        var s = Host("walker");
        var p = s.Player.transform;
        var move = s.Player.GetComponent<PlayerMovement>();
        var anim = s.Player.GetComponent<Animator>();

        Vector3 a = p.position;
        Hold(60, KeyCode.D);
        Assert.True(anim.GetBool("Moving"));
        Assert.InRange(p.position.x - a.x, 4.7f, 5.1f);
        Assert.Equal(a.y, p.position.y, 3);
        Assert.Equal(new Vector3(p.position.x, p.position.y, -10), Camera.main.transform.position);

        Game.Frames(1);
        a = p.position;
        Hold(60, KeyCode.W, KeyCode.RightArrow);
        Vector3 d = p.position - a;
        Assert.InRange(d.magnitude, 4.7f, 5.1f);
        Assert.Equal(d.x, d.y, 3);
        Game.Frames(2);
        Assert.False(anim.GetBool("Moving"));

        // Typing in chat: the keys do not move the player
        EventSystem.current.SetSelectedGameObject(s["ChatInput"]);
        a = p.position;
        Hold(30, KeyCode.D);
        Assert.Equal(a, p.position);
        EventSystem.current.SetSelectedGameObject(null);

        // Right click while D is held dashes right; another right click during the dash does nothing
        Input.SetKey(KeyCode.D, true);
        Press(KeyCode.Mouse1);
        Assert.True(move.dashing);
        Game.Frames(10);
        Press(KeyCode.Mouse1);
        Assert.Single(anim.triggers, "Dash");
        Input.SetKey(KeyCode.D, false);
        Assert.True(Game.Until(() => !move.dashing, 1));
        Game.Frames(2);

        // A right click without a direction, then A within 0.2 s: dashes left with no key held after
        a = p.position;
        Press(KeyCode.Mouse1);
        Game.Frames(4);
        Press(KeyCode.A);
        Assert.True(move.dashing);
        Assert.True(Game.Until(() => !move.dashing, 1));
        Assert.InRange(p.position.x - a.x, -3.2f, -2f);

        // Space starts and stops the stopwatch shown as "Time: ..."
        Press(KeyCode.Space);
        Game.Frames(29);
        Press(KeyCode.Space);
        float Shown() => float.Parse(GUI.labels.Single(l => l.StartsWith("Time: ")).Substring(6), CultureInfo.CurrentCulture);
        float t = Shown();
        Assert.InRange(t, 0.48f, 0.54f);
        Game.Frames(30);
        Assert.Equal(t, Shown());
        Assert.Empty(PlayerLoop.Errors);
    }

    [Fact]
    public void HoldingTheLeftButtonFiresTowardThePointerOncePerAttackSpeedWithAWeaponOnly()
    {
        var s = Host("archer");
        var p = s.Player;
        var weapon = p.transform.Find("WeaponParent/Weapon");
        Mine(p).Clear();
        Aim(p.transform.position + new Vector3(4, 0));
        Hold(30, KeyCode.Mouse0);
        Assert.False(weapon.GetComponent<SpriteRenderer>().enabled);
        Assert.Empty(Mine(p));

        Equip(s, Bow);
        Game.Frames(1);
        Assert.True(weapon.GetComponent<SpriteRenderer>().enabled);
        Hold(40, KeyCode.Mouse0);
        var shots = Mine(p);
        Assert.Equal(2, shots.Count);
        var tracked = (Dictionary<Guid, Projectile>)Scene.Read(p.GetComponent<Shooting>(), "spawnedProjectiles");
        foreach (var shot in shots)
        {
            Assert.InRange(shot.damage, 1, 5);
            Assert.Equal(Projectile.HitFlags.Enemies, shot.flags);
            var v = shot.GetComponent<Rigidbody2D>().velocity;
            Assert.InRange(Mathf.Abs(Mathf.Atan2(v.y, v.x) * Mathf.Rad2Deg), 0f, 5.01f);
            Assert.Same(shot, tracked[shot.guid]);
        }
        Assert.Equal(2, weapon.GetComponent<Animator>().triggers.Count(t => t == "Shoot"));
        Assert.Equal(2, weapon.GetComponent<AudioSource>().playCount);
        Assert.Empty(PlayerLoop.Errors);
    }

    static List<Projectile> Mine(GameObject p) => All<Projectile>().Where(x => x.shotFrom == p).ToList();

    [Fact]
    public void ProjectilesHurtAMobThatFlashesShowsTheDamageAndGivesXpThenDiesAndDrops()
    {
        var s = Host("hunter");
        var st = s.Player.GetComponent<PlayerStats>();
        Equip(s, Bow);
        Scene.Set(s.Player.GetComponent<PlayerShooting>(), "r", new System.Random(3));
        var mob = StillMob(s, new Vector3(-4, 0));
        var ms = mob.GetComponent<MobStats>();
        var sprite = mob.transform.Find("MobSprite").GetComponent<SpriteRenderer>();
        int xp0 = TotalXp(st);

        Aim(mob.transform.position);
        Input.SetKey(KeyCode.Mouse0, true);
        Assert.True(Game.Until(() => Mine(s.Player).Count > 0, 1));
        var shot = Mine(s.Player)[0];
        Assert.True(Game.Until(() => ms.currentHp < 30, 1));
        Assert.Equal(30 - shot.damage, ms.currentHp);
        Assert.Same(Scene.Read(mob.GetComponent<MobEffects>(), "outlineMaterial"), sprite.sharedMaterial);
        var ind = All<Indicator>().Single(i => i.transform.position.x > mob.transform.position.x).gameObject;
        Assert.Equal($"-{shot.damage}HP", Text(ind));
        Assert.Equal(xp0 + 1, TotalXp(st));
        Assert.Contains(All<Indicator>(), i => Text(i.gameObject) == "+1XP");
        Assert.Equal(Vector2.zero, shot.GetComponent<Rigidbody2D>().velocity);
        Assert.Contains("Hit", shot.GetComponent<Animator>().triggers);
        Game.Frames(60);
        Assert.True(ind == null);

        Assert.True(Game.Until(() => mob.IsDead, 20));
        Input.SetKey(KeyCode.Mouse0, false);
        Assert.Equal(0, ms.currentHp);
        int hits = mob.GetComponent<Animator>().triggers.Count(t => t == "Hit");
        Assert.Equal(xp0 + hits + 1, TotalXp(st));
        var dealt = (Dictionary<GameObject, int>)Scene.Read(mob.GetComponent<MobDamageHandler>(), "damageDealt");
        Assert.Equal(30, dealt[s.Player]);
        var coins = All<GroundCoin>();
        Assert.All(coins, c => Assert.Equal(GroundCoin.CoinType.Copper, c.type));
        Assert.InRange(coins.Sum(c => c.item.amount), coins.Length == 0 ? 0 : 5, 24);
        Assert.All(All<GroundItem>().Except(coins), g => Assert.Contains((g.item.type, g.item.baseItemID),
            new[] { (Item.ItemType.MobDrop, 11), (Item.ItemType.Equip, 0), (Item.ItemType.Equip, 1) }));
        Game.Frames(30);
        Assert.InRange(sprite.color.a, 0.1f, 0.9f);
        Assert.True(Game.Until(() => mob == null, 1));
        Assert.Empty(PlayerLoop.Errors);
    }
}
