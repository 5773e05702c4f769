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
        float t0 = Time.time;
        Press(KeyCode.Mouse1);
        Assert.True(move.dashing);
        Game.Frames(10);
        Press(KeyCode.Mouse1);
        Assert.Single(anim.triggers, "Dash");
        Input.SetKey(KeyCode.D, false);
        Assert.True(Game.Until(() => !move.dashing, 1));
        Assert.InRange(Time.time, 0.7f + t0, 0.75f + t0); // 35 physics steps and one more
        Game.Frames(2);

        // A right click without a direction, then A within 0.2 s: dashes left with no key held after
        a = p.position;
        Press(KeyCode.Mouse1);
        Game.Frames(4);
        Press(KeyCode.A);
        Assert.True(move.dashing);
        Assert.True(Game.Until(() => !move.dashing, 1));
        Assert.InRange(p.position.x - a.x, -3.2f, -2f);
        Press(KeyCode.Mouse1);
        Game.Frames(13);
        Press(KeyCode.A);
        Assert.False(move.dashing);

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
        var s = Host("hunter", 2);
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
        var tracked = (Dictionary<Guid, Projectile>)Scene.Read(s.Player.GetComponent<Shooting>(), "spawnedProjectiles");
        Assert.False(tracked.ContainsKey(shot.guid)); // the observers were told where it hit
        Game.Frames(60);
        Assert.True(ind == null);

        // The killing hit gives its own XP and the kill XP to the top damager
        int before = 0;
        Assert.True(Game.Until(() => { if (mob.IsDead) return true; before = TotalXp(st); return false; }, 20));
        Input.SetKey(KeyCode.Mouse0, false);
        Assert.Equal(before + 2, TotalXp(st));
        Assert.Equal(0, ms.currentHp);
        var dealt = (Dictionary<GameObject, int>)Scene.Read(mob.GetComponent<MobDamageHandler>(), "damageDealt");
        Assert.Equal(30, dealt[s.Player]);
        // With this seed the drop rolls give 20 copper (5 to 24, all copper) and the worm tail (70 %)
        var coin = All<GroundCoin>().Single();
        Assert.Equal((GroundCoin.CoinType.Copper, 20), (coin.type, coin.item.amount));
        Assert.Equal("Worm Tail", All<GroundItem>().Single(g => g != coin).item.name);
        Game.Frames(30);
        Assert.InRange(sprite.color.a, 0.1f, 0.9f);
        Assert.True(Game.Until(() => mob == null, 1));
        Assert.Empty(PlayerLoop.Errors);
    }

    [Fact]
    public void SpawnersKeepTheirMobsThatRoamAndShootNearbyPlayersWhoseArmourSoftensTheHits()
    {
        var s = Host("ranger");
        Assert.True(Game.Until(() => All<MobMovement>().Length == 3, 20));
        var spawner = All<MobSpawner>().Single();
        Assert.Equal(3, spawner.curMobsSpawned);
        Game.Frames(300);
        Assert.Equal(3, All<MobMovement>().Length);

        // Roaming: moving and pausing, near the spawner
        var seen = new HashSet<(MobMovement, bool)>();
        var mobs = All<MobMovement>();
        var from = mobs.Select(m => m.transform.position).ToArray();
        for (int i = 0; i < 600; i++)
        {
            Game.Frames(1);
            foreach (var m in mobs)
            {
                seen.Add((m, m.GetComponent<Animator>().GetBool("Moving")));
                Assert.InRange(Vector3.Distance(m.transform.position, spawner.transform.position), 0f, spawner.roamRadius * 1.42f);
            }
        }
        Assert.Contains(mobs, m => seen.Contains((m, true)) && seen.Contains((m, false)));
        Assert.Contains(mobs, m => m.transform.position != from[Array.IndexOf(mobs, m)]);

        // Knockback pushes away from the hit position
        var pushed = All<MobMovement>().Last();
        pushed.StopMovement();
        Vector3 at = pushed.transform.position;
        pushed.Knockback(at + new Vector3(-1, 0), 10);
        Game.Frames(30);
        Assert.InRange(pushed.transform.position.x - at.x, 0.9f, 1.1f);

        // A mob within 7 units shoots at the player every 0.5 to 1.5 s; the vest's 2 defence softens each hit
        Equip(s, ItemHandler.GetItem(Item.ItemType.Equip, 1));
        var st = s.Player.GetComponent<PlayerStats>();
        var shooter = StillMob(s, new Vector3(-5, 0));
        Assert.True(Game.Until(() => st.currentHp == st.maxHp, 5));
        var shots = new List<float>();
        var known = new HashSet<Projectile>();
        bool hit = false;
        for (int i = 0; i < 360; i++)
        {
            Game.Frames(1);
            foreach (var pr in All<Projectile>().Where(x => x.shotFrom == shooter.gameObject && known.Add(x))) shots.Add(Time.time);
            if (!hit && st.currentHp < st.maxHp)
            {
                hit = true;
                Assert.Equal(st.maxHp - 3, st.currentHp);
                Assert.Contains(All<Indicator>(), x => Text(x.gameObject) == "-3HP" && x.transform.position.x < shooter.transform.position.x - 2);
                Assert.Same(Scene.Read(s.Player.GetComponent<PlayerEffects>(), "outlineMaterial"),
                    s.Player.transform.Find("PlayerSprite").GetComponent<SpriteRenderer>().sharedMaterial);
            }
        }
        Assert.True(hit);
        Assert.InRange(shots.Count, 3, 8);
        for (int i = 1; i < shots.Count; i++) Assert.InRange(shots[i] - shots[i - 1], 0.49f, 1.52f);
        Assert.Empty(PlayerLoop.Errors);
    }

    [Fact]
    public void XpFillsLevelsOfTwentyTimesTheLevelCarryingOverAndTheServerRegeneratesHpAndMp()
    {
        var s = Host("leveller");
        var p = s.Player;
        var st = p.GetComponent<PlayerStats>();
        var particles = p.GetComponentInChildren<ParticleSystem>();
        var sound = p.transform.Find("LevelUpSound").GetComponent<AudioSource>();

        st.ReceiveXp(15, p.transform.position);
        Assert.Equal((1, 15, 0, 0), (st.currentLevel, st.currentXp, particles.playCount, sound.playCount));
        st.ReceiveXp(5 + 40 + 60 + 7, p.transform.position);
        Assert.Equal((4, 7, 1, 1), (st.currentLevel, st.currentXp, particles.playCount, sound.playCount));
        Game.Frames(1);
        Assert.Contains(All<Indicator>(), x => Text(x.gameObject) == "+112XP");
        Assert.Equal("7/80", s.Get<TextMeshProUGUI>("XpText").text);
        Assert.Equal("4", s.Get<TextMeshProUGUI>("LevelText").text);

        // 5 HP and 5 MP every 2 s, up to the maxima
        p.GetComponent<PlayerCombat>().TakeDamage(p, 12);
        st.currentMp = 97;
        Assert.Equal(88, st.currentHp);
        Assert.True(Game.Until(() => st.currentHp == 93, 2.05f));
        Assert.Equal(100, st.currentMp);
        Assert.False(Game.Until(() => st.currentHp != 93, 1.9f));
        Assert.True(Game.Until(() => st.currentHp == 98, 0.2f));
        Assert.True(Game.Until(() => st.currentHp == 100, 2.05f));
        Game.Frames(150);
        Assert.Equal((100, 100), (st.currentHp, st.currentMp));
        Assert.Empty(PlayerLoop.Errors);
    }

    static Item Tail(int amount)
    {
        var i = ItemHandler.GetItem(Item.ItemType.MobDrop, 11);
        i.amount = amount;
        return i;
    }

    static void PickUp(Component g)
    {
        Aim(g.transform.position);
        Game.Frames(1);
        Press(KeyCode.E);
    }

    [Fact]
    public void EPicksUpTheHoveredItemOrCoinInReachAndGroundItemsFadeBeforeTheyVanish()
    {
        var s = Host("picker");
        var sound = s.Player.transform.Find("PickupSound").GetComponent<AudioSource>();
        var tail = Drop<GroundItem>(s, s.GroundItemPrefab, new Vector2(2, 0), g => g.item = Tail(3));
        var label = tail.transform.Find("GroundItemLabel").GetComponent<TextMeshPro>();
        var sprite = tail.transform.Find("GroundItemSprite").GetComponent<SpriteRenderer>();
        Aim(tail.transform.position);
        Game.Frames(1);
        Assert.True(label.enabled);
        Assert.Equal("3", label.text);
        Assert.Same(Scene.Read(tail, "outlineMaterial"), sprite.sharedMaterial);
        Press(KeyCode.E);
        Assert.True(tail == null);
        Assert.Equal(3, Inventory(s)["0"].amount);
        Assert.Equal(1, sound.playCount);

        var coin = Drop<GroundCoin>(s, s.GroundCoinPrefab, new Vector2(0, 2), c => c.SpawnAsSilver(2));
        PickUp(coin);
        Assert.True(coin == null);
        Assert.Equal(200, s.Player.GetComponent<PlayerInventory>().coins);
        Game.Frames(1);
        Assert.Equal("2", s.Get<TextMeshProUGUI>("SilverCoinsText").text);
        Assert.Equal(2, sound.playCount);

        // Out of reach: no outline, E does nothing; after 15 s it fades, after 20 s it is gone
        var far = Drop<GroundItem>(s, s.GroundItemPrefab, new Vector2(4, 0), g => g.item = Tail(1));
        var farSprite = far.transform.GetChild(0).GetComponent<SpriteRenderer>();
        PickUp(far);
        Assert.False(far.transform.Find("GroundItemLabel").GetComponent<TextMeshPro>().enabled);
        Assert.True(far != null);
        Assert.False(Game.Until(() => farSprite.color.a < 1, 14.5f));
        Assert.True(Game.Until(() => farSprite.color.a < 1, 2));
        Assert.True(Game.Until(() => far == null, 4.5f));
        Assert.Empty(PlayerLoop.Errors);
    }

    static CharacterInformation Character(string user)
    {
        var account = MongoDBConnector.Instance.FindDocument<AccountInformation>("accounts", a => a.username == user);
        return MongoDBConnector.Instance.FindDocument<CharacterInformation>("characters", c => c.identifier == account.identifier);
    }

    [Fact]
    public void YSavesAtOnceTheServerSavesEveryFifteenSecondsAndLoggingInAgainRestores()
    {
        var s = Host("saver");
        var p = s.Player;
        Hold(30, KeyCode.D);
        Game.Frames(1);
        Equip(s, Bow);
        p.GetComponent<PlayerInventory>().AddItem(Tail(5));
        PickUp(Drop<GroundCoin>(s, s.GroundCoinPrefab, new Vector2(0, 2), c => c.SpawnAsGold(1)));
        p.GetComponent<PlayerStats>().ReceiveXp(25, p.transform.position);
        Press(KeyCode.Y);

        var c = Character("saver");
        Vector3 at = p.transform.position;
        Assert.Equal((at.x, at.y, 10000, 2, 5), (c.positionX, c.positionY, c.coins, c.currentLevel, c.xp));
        Assert.Equal(0, c.equipped["4"].baseItemID);
        Assert.Equal(5, c.inventory.Values.Single().amount);

        Game.Reset();
        s = Game.Host("saver", "pw");
        p = s.Player;
        Assert.Equal(at, p.transform.position);
        var st = p.GetComponent<PlayerStats>();
        var inv = p.GetComponent<PlayerInventory>();
        Assert.Equal((10000, 2, 5), (inv.coins, st.currentLevel, st.currentXp));
        Assert.Equal(0, inv.GetEquippedItem(Item.SlotEquipable.Mainhand, out bool has).baseItemID);
        Assert.True(has);
        Assert.Equal((11, 5), (Inventory(s).Values.Single().baseItemID, Inventory(s).Values.Single().amount));

        Hold(30, KeyCode.W);
        Game.Frames(1);
        float y = p.transform.position.y;
        Assert.NotEqual(y, Character("saver").positionY);
        Assert.True(Game.Until(() => Character("saver").positionY == y, 15.5f));
        Assert.Empty(PlayerLoop.Errors);
    }

    [Fact]
    public void NoShotStartsOverTheHudWhileDraggingAnItemOrWhileDashing()
    {
        var s = Host("gunner");
        var p = s.Player;
        var fired = p.transform.Find("WeaponParent/Weapon").GetComponent<Animator>().triggers;
        Equip(s, Bow);
        p.GetComponent<PlayerInventory>().AddItem(Tail(1));
        Game.Frames(2);
        Aim(p.transform.position + new Vector3(4, 0));
        var e = new PointerEventData(EventSystem.current);
        s.UI.OnPointerEnter(e);
        Hold(20, KeyCode.Mouse0);
        Assert.Empty(fired);
        s.UI.OnPointerExit(e);

        // A press that began outside keeps firing over the HUD
        Game.Frames(1);
        Input.SetKey(KeyCode.Mouse0, true);
        Game.Frames(1);
        s.UI.OnPointerEnter(e);
        Hold(35, KeyCode.Mouse0);
        s.UI.OnPointerExit(e);
        Assert.Equal(2, fired.Count);

        // Dragging the tail out of its slot
        var slot = s["InventorySlots"].GetComponentsInChildren<InventorySlot>().First(x => x.slotNumber == 0);
        s.UI.OnPointerEnter(e);
        slot.OnPointerEnter(e);
        slot.OnPointerDown(e);
        Input.mousePosition += new Vector3(100, 0);
        Game.Frames(3);
        slot.OnPointerExit(e);
        s.UI.OnPointerExit(e);
        Assert.True(p.GetComponent<PlayerUIHandler>().draggingItem);
        Hold(40, KeyCode.Mouse0);
        Assert.Equal(2, fired.Count);
        slot.OnPointerUp(e);

        // Dashing
        Input.SetKey(KeyCode.D, true);
        Press(KeyCode.Mouse1);
        Hold(20, KeyCode.Mouse0);
        Assert.True(p.GetComponent<PlayerMovement>().dashing);
        Assert.Equal(2, fired.Count);
        Input.SetKey(KeyCode.D, false);
        Assert.Empty(PlayerLoop.Errors);
    }

    [Fact]
    public void DefenceAboveTheDamageTakesNoHpAndADashingPlayerIsNotHit()
    {
        var s = Host("tank");
        var p = s.Player;
        var vest = ItemHandler.GetItem(Item.ItemType.Equip, 1);
        vest.stats.defenseStat = 10;
        Equip(s, vest);
        Assert.True(Game.Until(() => All<MobCombat>().Length > 0, 10));
        var gun = All<MobCombat>()[0].GetComponent<Shooting>();
        Projectile Fire()
        {
            var before = All<Projectile>();
            gun.ShootProjectile(p.transform.position + new Vector3(3, 0), new Vector2(-1, 0), 8, 0, 5, Projectile.HitFlags.Players);
            return All<Projectile>().Except(before).Single();
        }

        var shot = Fire();
        Assert.True(Game.Until(() => shot.GetComponent<Rigidbody2D>().velocity == Vector2.zero, 1));
        Assert.Equal(100, p.GetComponent<PlayerStats>().currentHp);
        Assert.DoesNotContain(All<Indicator>(), x => Text(x.gameObject).StartsWith("-"));
        Assert.Same(Scene.Read(p.GetComponent<PlayerEffects>(), "outlineMaterial"),
            p.transform.Find("PlayerSprite").GetComponent<SpriteRenderer>().sharedMaterial);

        Game.Frames(30);
        Input.SetKey(KeyCode.D, true);
        Press(KeyCode.Mouse1);
        Input.SetKey(KeyCode.D, false);
        shot = Fire();
        Game.Frames(30);
        Assert.True(shot.transform.position.x < p.transform.position.x - 1);
        Assert.NotEqual(Vector2.zero, shot.GetComponent<Rigidbody2D>().velocity);
        Assert.Empty(PlayerLoop.Errors);
    }

    [Fact]
    public void StacksSpillIntoTheNextSlotAndAFullInventoryLeavesTheItemOnTheGround()
    {
        var s = Host("hoarder");
        var inv = s.Player.GetComponent<PlayerInventory>();
        inv.AddItem(Tail(60));
        PickUp(Drop<GroundItem>(s, s.GroundItemPrefab, new Vector2(2, 0), g => g.item = Tail(10)));
        Assert.Equal((64, 6), (Inventory(s)["0"].amount, Inventory(s)["1"].amount));

        for (int i = 2; i < 20; i++) Assert.True(inv.AddItem(Bow));
        var bow = Drop<GroundItem>(s, s.GroundItemPrefab, new Vector2(2, 0), g => g.item = Bow);
        PickUp(bow);
        Assert.True(bow != null);
        Assert.Equal(2, s.Player.transform.Find("PickupSound").GetComponent<AudioSource>().playCount);
        Assert.Empty(PlayerLoop.Errors);
    }
}
