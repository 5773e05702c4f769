/*
 * Drives a hosted game with simulated keys, pointer position and hovered UI objects, then checks
 * movement, shooting, combat, levelling, pickup and saving by reading components and the stored
 * character. Each test opens its own account through Host with a fixed Unity random seed, and
 * Dispose calls Game.End after it. The small input helpers build on each other: Press is a
 * one-frame Hold plus one idle frame, and PickUp aims and then presses E. Equip, Drop and StillMob
 * set up items, ground objects and a stopped mob for several tests. Many asserts compare tuples so
 * several values are checked in one line.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Mirror;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>Playing as the host, driven by input through the example's scene.</summary>
public class PlayTests : IDisposable
{
    /// <summary>
    /// xUnit creates a new instance for each test and disposes it afterwards, so Game.End runs
    /// after every test, whether it passed or failed.
    /// </summary>
    public void Dispose() => Game.End();

    // Each test plays its own account, the world's randomness seeded
    static Scene Host(string user, int seed = 1)
    {
        Game.Account(user, "pw");
        // Seeding before hosting fixes the rolls made once the world starts, and later asserts on
        // spawns and drop amounts depend on them.
        UnityEngine.Random.InitState(seed);
        return Game.Host(user, "pw");
    }

    static void Keys(bool down, KeyCode[] keys) { foreach (var k in keys) Input.SetKey(k, down); }
    /// <summary>
    /// The keys are released without stepping a frame, so the release only counts from the caller's
    /// next Game.Frames.
    /// </summary>
    static void Hold(int frames, params KeyCode[] keys) { Keys(true, keys); Game.Frames(frames); Keys(false, keys); }
    /// <summary>
    /// The key is down for one frame and up for the next, so a Press always takes two frames.
    /// </summary>
    static void Press(KeyCode key) { Hold(1, key); Game.Frames(1); }
    /// <summary>
    /// The world point is converted through the main camera, so the pointer lands on that point
    /// wherever the camera has followed the player.
    /// </summary>
    static void Aim(Vector3 world) => Input.mousePosition = Camera.main.WorldToScreenPoint(world);
    static T[] All<T>() where T : Object => Object.FindObjectsOfType<T>();
    static T Get<T>(Component c, string child) => c.transform.Find(child).GetComponent<T>();
    /// <summary>
    /// The XP of every finished level is added, with level l costing l * 20, plus the XP into the
    /// current level. At level 4 with 7 XP this is 20 + 40 + 60 + 7 = 127. At level 1 the range is
    /// empty and only currentXp counts, so totals can be compared across level-ups.
    /// </summary>
    static int TotalXp(PlayerStats st) => Enumerable.Range(1, st.currentLevel - 1).Sum(l => l * 20) + st.currentXp;
    static string Text(Component indicator) => Get<TextMeshPro>(indicator, "TextIndicator").text;
    static Dictionary<string, SavedPlayerItem> Inventory(Scene s) => s.Player.GetComponent<PlayerInventory>().GetSaveableInventory();
    /// <summary>
    /// The slot is matched by its slotNumber, not by its child order; First throws if no slot has
    /// that number.
    /// </summary>
    static InventorySlot Slot(Scene s, int i) => s["InventorySlots"].GetComponentsInChildren<InventorySlot>().First(x => x.slotNumber == i);
    static List<Projectile> Mine(GameObject p) => All<Projectile>().Where(x => x.shotFrom == p).ToList();
    /// <summary>
    /// True while the sprite's shared material is the value held in the component's outlineMaterial
    /// field, which is how hover and hit flashes are detected.
    /// </summary>
    static bool Flashed(Component c, string sprite) => Scene.Read(c, "outlineMaterial") == Get<SpriteRenderer>(c, sprite).sharedMaterial;
    /// <summary>
    /// This maps each projectile's GUID to the projectile. Asserts check that a flying shot is in
    /// the map and that a stopped one is gone from it.
    /// </summary>
    static Dictionary<Guid, Projectile> Tracked(Scene s) => (Dictionary<Guid, Projectile>)Scene.Read(s.Player.GetComponent<Shooting>(), "spawnedProjectiles");
    /// <summary>
    /// Equip item 0 is the weapon. The save test finds it under equipped key "4" and as the
    /// Mainhand item.
    /// </summary>
    static Item Bow => ItemHandler.GetItem(Item.ItemType.Equip, 0);

    /// <summary>
    /// Mob drop 11 is the item the kill test names Worm Tail. Its amount is set on the item GetItem
    /// returns, so a stack of any size can be built.
    /// </summary>
    static Item Tail(int amount) { var i = ItemHandler.GetItem(Item.ItemType.MobDrop, 11); i.amount = amount; return i; }

    // Gives the item through the server's inventory, then right-clicks its slot in the HUD
    static void Equip(Scene s, Item item)
    {
        Assert.True(s.Player.GetComponent<PlayerInventory>().AddItem(item));
        Game.Frames(2);
        // The saved inventory is keyed by slot number as a string. The first entry found with the
        // item's type and base ID gives the slot to hover.
        var slot = Slot(s, int.Parse(Inventory(s).First(i => i.Value.baseItemID == item.baseItemID && i.Value.type == item.type).Key));
        Game.Over(slot.gameObject);
        Press(KeyCode.Mouse1);
        // Clearing the hover keeps later mouse presses off the slot.
        Game.Over(null);
    }

    // Drops an item or coin next to the player as MobDrops does
    static T Drop<T>(Scene s, Vector2 offset, Action<T> setup) where T : GroundItem
    {
        // Coins use their own prefab, and every other GroundItem type uses the item prefab.
        var go = Object.Instantiate(typeof(T) == typeof(GroundCoin) ? s.GroundCoinPrefab : s.GroundItemPrefab);
        // The setup runs before NetworkServer.Spawn, so the item or coin is already filled in when
        // it is spawned.
        setup(go.GetComponent<T>());
        NetworkServer.Spawn(go);
        // The position is set after spawning, relative to the player's 2D position; an offset of
        // (2, 0) puts it two units to the right.
        go.transform.position = (Vector2)s.Player.transform.position + offset;
        Game.Frames(1);
        return go.GetComponent<T>();
    }

    /// <summary>
    /// One frame passes between aiming and pressing so the hover is in place first. Whether
    /// anything is taken is left to the caller's asserts.
    /// </summary>
    static void PickUp(Component g) { Aim(g.transform.position); Game.Frames(1); Press(KeyCode.E); }

    static MobCombat StillMob(Scene s, Vector3 playerOffset)
    {
        // This waits up to 10 seconds for the first mob, stops it, and places the player at the
        // given offset, so shots to or from it cover a known distance.
        Assert.True(Game.Until(() => All<MobCombat>().Length > 0, 10));
        var mob = All<MobCombat>()[0];
        mob.GetComponent<MobMovement>().StopMovement();
        s.Player.transform.position = mob.transform.position + playerOffset;
        Game.Frames(1);
        return mob;
    }

    [Fact]
    public void WalkAndDashByKeysCameraFollowsSpaceRunsStopwatch()
    {
        var s = Host("walker");
        var p = s.Player.transform;
        var move = s.Player.GetComponent<PlayerMovement>();
        var anim = s.Player.GetComponent<Animator>();
        Vector3 a = p.position;
        // Sixty held frames should carry the player about five units right; the range allows for
        // frame timing.
        Hold(60, KeyCode.D);
        Assert.True(anim.GetBool("Moving"));
        Assert.InRange(p.position.x - a.x, 4.7f, 5.1f);
        Assert.Equal(new Vector3(p.position.x, p.position.y, -10), Camera.main.transform.position);

        Game.Frames(1);
        a = p.position;
        // Two keys together move diagonally at the single-key speed, so the distance matches the
        // straight walk and x equals y to three places.
        Hold(60, KeyCode.W, KeyCode.RightArrow);
        Vector3 d = p.position - a;
        Assert.InRange(d.magnitude, 4.7f, 5.1f);
        Assert.Equal(d.x, d.y, 3);
        Game.Frames(2);
        Assert.False(anim.GetBool("Moving"));

        // Typing in chat, the keys do not move the player
        EventSystem.current.SetSelectedGameObject(s["ChatInput"]);
        a = p.position;
        Hold(30, KeyCode.D);
        Assert.Equal(a, p.position);
        EventSystem.current.SetSelectedGameObject(null);

        // Right click with D dashes 35 physics steps (and one); none starts during it
        Input.SetKey(KeyCode.D, true);
        // D stays down through the dash so it heads right, and the second right click ten frames
        // in adds no second Dash trigger.
        float t0 = Time.time;
        Press(KeyCode.Mouse1);
        Assert.True(move.dashing);
        Game.Frames(10);
        Press(KeyCode.Mouse1);
        Assert.Single(anim.triggers, "Dash");
        Input.SetKey(KeyCode.D, false);
        Assert.True(Game.Until(() => !move.dashing, 1));
        // If the fixed step is 0.02 s, 36 physics steps last 0.72 s, inside this range.
        Assert.InRange(Time.time - t0, 0.7f, 0.75f);
        Game.Frames(2);

        // Right click, then A within 0.2 s dashes left (A released); after 0.2 s it does not
        a = p.position;
        Press(KeyCode.Mouse1);
        // With Press taking two frames, A comes 6 frames after the click, inside the window, so
        // the dash runs left.
        Game.Frames(4);
        Press(KeyCode.A);
        Assert.True(move.dashing);
        Assert.True(Game.Until(() => !move.dashing, 1));
        Assert.InRange(p.position.x - a.x, -3.2f, -2f);
        Press(KeyCode.Mouse1);
        // Here A comes 15 frames after the click, past the window, so no dash starts.
        Game.Frames(13);
        Press(KeyCode.A);
        Assert.False(move.dashing);

        // Space starts and stops the stopwatch. The 31 frames between the presses read as 0.48 to
        // 0.54, and the stopped time stays the same for the next 30 frames.
        Press(KeyCode.Space);
        Game.Frames(29);
        Press(KeyCode.Space);
        // The number after "Time: " is read from the one label that starts with it; Single fails
        // if there is none or more than one.
        float Shown() => float.Parse(GUI.labels.Single(l => l.StartsWith("Time: ")).Substring(6));
        float t = Shown();
        Assert.InRange(t, 0.48f, 0.54f);
        Game.Frames(30);
        Assert.Equal(t, Shown());
    }

    [Fact]
    public void LeftButtonFiresAtPointerPerAttackSpeedWithWeaponOffHud()
    {
        var s = Host("archer");
        var p = s.Player;
        var weapon = p.transform.Find("WeaponParent/Weapon");
        var fired = weapon.GetComponent<Animator>().triggers;
        Aim(p.transform.position + new Vector3(4, 0));
        // With no weapon equipped, the weapon sprite stays hidden and holding the button fires
        // nothing.
        Hold(30, KeyCode.Mouse0);
        Assert.False(weapon.GetComponent<SpriteRenderer>().enabled);
        Assert.Empty(Mine(p));

        Equip(s, Bow);
        // The tail added here sits in slot 0, which is dragged later on.
        p.GetComponent<PlayerInventory>().AddItem(Tail(1));
        Game.Frames(1);
        Assert.True(weapon.GetComponent<SpriteRenderer>().enabled);
        // Forty held frames give exactly two shots, which bounds the attack interval.
        Hold(40, KeyCode.Mouse0);
        Assert.Equal(2, Mine(p).Count);
        foreach (var x in Mine(p)) // damage 1 to 5, spread up to 5 degrees, tracked by GUID
            Assert.Equal((true, x), (x.damage is >= 1 and <= 5 && Mathf.Abs(x.GetComponent<Rigidbody2D>().velocity.y) < 0.875f, Tracked(s)[x.guid]));

        // None starts over the HUD; a press begun outside keeps firing
        Game.Frames(30);
        // After a 30-frame pause, holding over the Portrait adds no trigger and the count stays at
        // 2.
        Game.Over(s["Portrait"]);
        Hold(20, KeyCode.Mouse0);
        Assert.Equal(2, fired.Count);
        Game.Over(null);
        Game.Frames(1);
        // The button goes down off the HUD one frame before the pointer reaches the Portrait, and
        // the 35 held frames take the count from 2 to 4.
        Input.SetKey(KeyCode.Mouse0, true);
        Game.Frames(1);
        Game.Over(s["Portrait"]);
        Hold(35, KeyCode.Mouse0);
        Assert.Equal(4, fired.Count);

        // None while dragging the tail out of its slot
        Game.Over(Slot(s, 0).gameObject);
        // Pressing over slot 0 and moving 100 pixels starts a drag. The 40 frames held after it
        // fire nothing, since the count checked below is still 4.
        Game.Frames(1);
        Input.SetKey(KeyCode.Mouse0, true);
        Input.mousePosition += new Vector3(100, 0);
        Game.Frames(3);
        Game.Over(null);
        Hold(40, KeyCode.Mouse0);
        Assert.True(p.GetComponent<PlayerUIHandler>().draggingItem);
        Game.Frames(1);

        // None while dashing
        Hold(1, KeyCode.D, KeyCode.Mouse1);
        // The dash starts in the one frame of D with a right click. The 20 frames of left button
        // that follow fire nothing while dashing stays true.
        Hold(20, KeyCode.Mouse0);
        Assert.True(p.GetComponent<PlayerMovement>().dashing);
        Assert.Equal(4, fired.Count);

        // Another player's synced aim turns and flips its weapon here
        var other = Object.Instantiate(s.PlayerPrefab);
        NetworkServer.Spawn(other);
        // Only the field is set, without any input, so the turn and flip seen one frame later come
        // from the synced value alone.
        Scene.Set(other.GetComponent<PlayerShooting>(), "weaponRotation", 200f);
        Game.Frames(1);
        Assert.Equal(202.5f, other.transform.Find("WeaponParent").localEulerAngles.z, 3);
        Assert.True(Get<SpriteRenderer>(other.transform, "PlayerSprite").flipX);
    }

    [Fact]
    public void ProjectileHurtsFlashesGivesXpAndKillsMobWhichDrops()
    {
        // Seed 2 fixes the world rolls and System.Random(3) in PlayerShooting's r field fixes the
        // shot rolls, so the kill's drops come out the same every run.
        var s = Host("hunter", 2);
        var st = s.Player.GetComponent<PlayerStats>();
        Equip(s, Bow);
        Scene.Set(s.Player.GetComponent<PlayerShooting>(), "r", new System.Random(3));
        // The player stands four units left of the stopped mob, which starts at 30 HP.
        var mob = StillMob(s, new Vector3(-4, 0));
        var ms = mob.GetComponent<MobStats>();
        int xp0 = TotalXp(st);

        Aim(mob.transform.position);
        Input.SetKey(KeyCode.Mouse0, true);
        Assert.True(Game.Until(() => Mine(s.Player).Count > 0, 1));
        var shot = Mine(s.Player)[0];
        // The first hit removes exactly that shot's damage and adds 1 to the total XP.
        Assert.True(Game.Until(() => ms.currentHp < 30, 1));
        Assert.Equal(30 - shot.damage, ms.currentHp);
        Assert.True(Flashed(mob.GetComponent<MobEffects>(), "MobSprite"));
        // Single requires the indicator right of the mob to be the only one there.
        var ind = All<Indicator>().Single(i => i.transform.position.x > mob.transform.position.x);
        Assert.Equal($"-{shot.damage}HP", Text(ind));
        Assert.Equal(xp0 + 1, TotalXp(st));
        // It stops and tells the observers where it hit
        Assert.Equal((Vector2.zero, false), (shot.GetComponent<Rigidbody2D>().velocity, Tracked(s).ContainsKey(shot.guid)));
        // After sixty frames the indicator has been destroyed, and Unity's overloaded == reports a
        // destroyed object as null.
        Game.Frames(60);
        Assert.True(ind == null);

        // The killing hit gives its XP and the kill XP to the top damager
        int before = 0;
        // Until stores the XP on every check before the mob dies, so before holds the total from
        // just ahead of the killing hit.
        Assert.True(Game.Until(() => { if (mob.IsDead) return true; before = TotalXp(st); return false; }, 20));
        Input.SetKey(KeyCode.Mouse0, false);
        // The killing hit adds 2 to the total, and HP ends at exactly 0.
        Assert.Equal((before + 2, 0), (TotalXp(st), ms.currentHp));
        // All 30 HP are credited to the player in damageDealt, which makes the player the top
        // damager.
        Assert.Equal(30, ((Dictionary<GameObject, int>)Scene.Read(mob.GetComponent<MobDamageHandler>(), "damageDealt"))[s.Player]);
        // This seed's rolls drop 20 copper (of 5 to 24) and the worm tail (70 %)
        var coin = All<GroundCoin>().Single();
        Assert.Equal((GroundCoin.CoinType.Copper, 20), (coin.type, coin.item.amount));
        Assert.Equal("Worm Tail", All<GroundItem>().Single(g => g != coin).item.name);
        Game.Frames(30);
        // Thirty frames after death the sprite is partly transparent, and within a second more the
        // mob object is gone.
        Assert.InRange(Get<SpriteRenderer>(mob, "MobSprite").color.a, 0.1f, 0.9f);
        Assert.True(Game.Until(() => mob == null, 1));

        // A killing blow of 30 earns 30 / 5 for the hit, then 1 for the kill
        var next = StillMob(s, new Vector3(-4, 0));
        before = TotalXp(st);
        next.TakeDamage(s.Player, 30);
        Game.Frames(1);
        Assert.Equal(before + 7, TotalXp(st));
    }

    [Fact]
    public void MobsRoamAndShootNearbyPlayersWhomArmourAndDashingProtect()
    {
        var s = Host("ranger");
        // Moving is sampled for every mob over 600 frames, and at least one mob must be seen both
        // moving and standing.
        Assert.True(Game.Until(() => All<MobMovement>().Length == 3, 20));
        var seen = new HashSet<(MobMovement, bool)>();
        var mobs = All<MobMovement>();
        for (int i = 0; i < 600; i++, Game.Frames(1))
            foreach (var m in mobs) seen.Add((m, m.GetComponent<Animator>().GetBool("Moving")));
        Assert.Contains(mobs, m => seen.Contains((m, true)) && seen.Contains((m, false)));

        // Knockback pushes a mob away from the hit position
        var from = mobs[0].transform.position;
        mobs[0].StopMovement();
        // Hit from one unit to its right with force 10, the mob moves left and keeps the same y.
        mobs[0].Knockback(from + new Vector3(1, 0), 10);
        Game.Frames(5);
        Assert.True(mobs[0].transform.position.x < from.x && mobs[0].transform.position.y == from.y);

        // A mob 5 units away shoots every 0.5 to 1.5 s; 2 defence softens each hit
        Equip(s, ItemHandler.GetItem(Item.ItemType.Equip, 1));
        var p = s.Player;
        var st = p.GetComponent<PlayerStats>();
        var shooter = StillMob(s, new Vector3(-5, 0));
        // Full HP first means the first drop measured comes from this shooter.
        Assert.True(Game.Until(() => st.currentHp == st.maxHp, 5));
        var shots = new List<float>();
        var known = new HashSet<Projectile>();
        int loss = 0;
        for (int i = 0; i < 360; i++, Game.Frames(1))
        {
            // known.Add is true only for a projectile not seen before, so each new shot records
            // the time of the frame it was first found.
            shots.AddRange(Mine(shooter.gameObject).Where(known.Add).Select(_ => Time.time));
            if (loss == 0 && (loss = st.maxHp - st.currentHp) > 0)
                Assert.True(Flashed(p.GetComponent<PlayerEffects>(), "PlayerSprite") && All<Indicator>().Any(x => Text(x) == "-3HP"));
        }
        Assert.Equal(3, loss);
        Assert.InRange(shots.Count, 3, 8);
        // The gaps between first sightings must fall within 0.49 to 1.52 s.
        for (int i = 1; i < shots.Count; i++) Assert.InRange(shots[i] - shots[i - 1], 0.49f, 1.52f);

        // Defence above the damage takes nothing; a dashing player is not hit
        var vest = ItemHandler.GetItem(Item.ItemType.Equip, 1);
        // Equip 1 gets its defence raised to 10, above the mob shot's damage.
        vest.stats.defenseStat = 10;
        Equip(s, vest);
        Assert.True(Game.Until(() => st.currentHp == st.maxHp, 20));
        // Fire shoots at the player from three units to the right with the Players hit flag. It
        // returns the one projectile that did not exist before.
        Projectile Fire()
        {
            var before = All<Projectile>();
            shooter.GetComponent<Shooting>().ShootProjectile(p.transform.position + new Vector3(3, 0), new Vector2(-1, 0), 8, 0, 5, Projectile.HitFlags.Players);
            return All<Projectile>().Except(before).Single();
        }
        var shot = Fire();
        // The shot stops on reaching the player, yet HP stays full.
        Assert.True(Game.Until(() => shot.GetComponent<Rigidbody2D>().velocity == Vector2.zero, 1));
        Assert.Equal(st.maxHp, st.currentHp);
        // While dashing, a second shot is not stopped: 30 frames later it is more than a unit left
        // of the player and still moving.
        Hold(1, KeyCode.D, KeyCode.Mouse1);
        shot = Fire();
        Game.Frames(30);
        Assert.True(shot.transform.position.x < p.transform.position.x - 1);
        Assert.NotEqual(Vector2.zero, shot.GetComponent<Rigidbody2D>().velocity);
    }

    [Fact]
    public void XpFillsLevelsOfTwentyTimesLevelCarryingOverAndHpMpRegenerate()
    {
        var s = Host("leveller");
        var p = s.Player;
        var st = p.GetComponent<PlayerStats>();
        (int, int, int, int) Now() => (st.currentLevel, st.currentXp, p.GetComponentInChildren<ParticleSystem>().playCount, Get<AudioSource>(p.transform, "LevelUpSound").playCount);
        // Now reads the level, the XP into the level, and the play counts of the child particle
        // system and the LevelUpSound source.
        st.ReceiveXp(15, p.transform.position);
        Assert.Equal((1, 15, 0, 0), Now());
        // Added to 15, this makes 127. Level 1 takes 20, leaving 107; level 2 takes 40, leaving
        // 67; level 3 takes 60, leaving 7 at level 4. The effects play once for the three
        // level-ups.
        st.ReceiveXp(5 + 40 + 60 + 7, p.transform.position);
        Assert.Equal((4, 7, 1, 1), Now());
        Game.Frames(1);
        // The indicator shows the whole 112 received, and the XP text shows 7 of level 4's 80.
        Assert.Contains(All<Indicator>(), x => Text(x) == "+112XP");
        Assert.Equal("7/80", s.Get<TextMeshProUGUI>("XpText").text);

        // 5 HP and 5 MP every 2 s, up to the maxima
        p.GetComponent<PlayerCombat>().TakeDamage(p, 12);
        st.currentMp = 97;
        Assert.True(Game.Until(() => st.currentHp == 93, 2.05f));
        float t = Time.time;
        Assert.True(Game.Until(() => st.currentHp == 98, 2.05f));
        Assert.InRange(Time.time - t, 1.95f, 2.05f);
        // After 240 more frames both values sit at their cap of 100.
        Game.Frames(240);
        Assert.Equal((100, 100), (st.currentHp, st.currentMp));
    }

    [Fact]
    public void EPicksUpHoveredItemOrCoinInReachAndItemsFadeThenVanish()
    {
        var s = Host("picker");
        var inv = s.Player.GetComponent<PlayerInventory>();
        var sound = Get<AudioSource>(s.Player.transform, "PickupSound");
        // A stack of 3 tails lies two units right of the player, within reach.
        var tail = Drop<GroundItem>(s, new Vector2(2, 0), g => g.item = Tail(3));
        var label = Get<TextMeshPro>(tail, "GroundItemLabel");
        Aim(tail.transform.position);
        Game.Frames(1);
        // Hovering shows the label with the stack size and flashes the sprite.
        Assert.Equal((true, "3", true), (label.enabled, label.text, Flashed(tail, "GroundItemSprite")));
        Press(KeyCode.E);
        // The tails land in slot "0" and the pickup sound has played once.
        Assert.Equal((true, 3, 1), (tail == null, Inventory(s)["0"].amount, sound.playCount));

        // A silver coin of 2 adds 200 to coins, while the silver text shows 2.
        var coin = Drop<GroundCoin>(s, new Vector2(0, 2), c => c.SpawnAsSilver(2));
        PickUp(coin);
        Game.Frames(1);
        Assert.Equal((true, 200, "2"), (coin == null, inv.coins, s.Get<TextMeshProUGUI>("SilverCoinsText").text));

        // Stacks spill over 64; a full inventory leaves the item, the sound plays
        inv.AddItem(Tail(57));
        // Slot 0 holds 3 + 57 = 60, so picking up 10 fills it to 64 and puts 6 in slot 1.
        PickUp(Drop<GroundItem>(s, new Vector2(2, 0), g => g.item = Tail(10)));
        Assert.Equal((64, 6), (Inventory(s)["0"].amount, Inventory(s)["1"].amount));
        // Eighteen bows take slots 2 to 19, after which a dropped bow stays on the ground, though
        // the sound count rises to 4.
        for (int i = 2; i < 20; i++) Assert.True(inv.AddItem(Bow));
        var bow = Drop<GroundItem>(s, new Vector2(2, 0), g => g.item = Bow);
        PickUp(bow);
        Assert.Equal((true, 4), (bow != null, sound.playCount));
        // Nor is a stack taken in part when its remainder finds no room
        var tails = Drop<GroundItem>(s, new Vector2(-2, 0), g => g.item = Tail(60));
        // Slot 1 has 58 free of 64, so 60 do not fit; none are taken and slot 1 stays at 6.
        PickUp(tails);
        Assert.Equal((true, 6), (tails != null, Inventory(s)["1"].amount));

        // Out of reach E does nothing; it fades after 15 s, gone after 20 s
        var far = Drop<GroundItem>(s, new Vector2(4, 0), g => g.item = Tail(1));
        // Four units away, hovering does not even enable the label.
        var farSprite = Get<SpriteRenderer>(far, "GroundItemSprite");
        PickUp(far);
        Assert.False(Get<TextMeshPro>(far, "GroundItemLabel").enabled);
        // The waits add up to 14.5 s opaque, up to 2 s more to fade, then up to 4.5 s more to be
        // destroyed.
        Assert.False(Game.Until(() => farSprite.color.a < 1, 14.5f));
        Assert.True(Game.Until(() => farSprite.color.a < 1, 2));
        Assert.True(Game.Until(() => far == null, 4.5f));
    }

    /// <summary>
    /// The stored character is read straight from the accounts and characters collections, linked
    /// by the account's identifier.
    /// </summary>
    static CharacterInformation Character(string user)
    {
        var account = MongoDBConnector.Instance.FindDocument<AccountInformation>("accounts", a => a.username == user);
        return MongoDBConnector.Instance.FindDocument<CharacterInformation>("characters", c => c.identifier == account.identifier);
    }

    [Fact]
    public void YAndEveryFifteenSecondsSaveAndLoggingInAgainRestores()
    {
        var s = Host("saver");
        var p = s.Player;
        Hold(30, KeyCode.D);
        Equip(s, Bow);
        p.GetComponent<PlayerInventory>().AddItem(Tail(5));
        // A gold coin of 1 adds 10000 to coins.
        PickUp(Drop<GroundCoin>(s, new Vector2(0, 2), c => c.SpawnAsGold(1)));
        // 25 XP gives level 2 with 5 over, since level 1 takes 20.
        p.GetComponent<PlayerStats>().ReceiveXp(25, p.transform.position);
        // Y saves at once, so the stored character is read right after it.
        Press(KeyCode.Y);
        var c = Character("saver");
        Vector3 at = p.transform.position;
        Assert.Equal((at.x, at.y, 10000, 2, 5), (c.positionX, c.positionY, c.coins, c.currentLevel, c.xp));
        // The bow is stored under equipped key "4", and the five tails are the only inventory
        // entry.
        Assert.Equal((0, 5), (c.equipped["4"].baseItemID, c.inventory.Values.Single().amount));

        // After Game.Reset a new host logs into the same account, so every value checked below has
        // to come from the store.
        Game.Reset();
        s = Game.Host("saver", "pw");
        p = s.Player;
        var st = p.GetComponent<PlayerStats>();
        var inv = p.GetComponent<PlayerInventory>();
        Assert.Equal(at, p.transform.position);
        Assert.Equal((10000, 2, 5), (inv.coins, st.currentLevel, st.currentXp));
        Assert.Equal((0, true), (inv.GetEquippedItem(Item.SlotEquipable.Mainhand, out bool has).baseItemID, has));
        var tail = Inventory(s).Values.Single();
        Assert.Equal((11, 5), (tail.baseItemID, tail.amount));

        // After walking up, the stored y differs from the player's until the periodic save, which
        // must come within 15.5 s.
        Hold(30, KeyCode.W);
        Game.Frames(1);
        float y = p.transform.position.y;
        Assert.NotEqual(y, Character("saver").positionY);
        Assert.True(Game.Until(() => Character("saver").positionY == y, 15.5f));
    }
}
