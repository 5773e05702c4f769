/*
 * Exercises display and utility pieces of the client against a hosted game, a bare scene or no
 * scene at all, driving frames through Game and reading back transforms, canvas scale, serialized
 * bytes or random samples. Tests that need a logged-in player start with Game.Host; the snapping
 * test needs only Game.Start. Dispose ends every test through Game.End, so a script error raised
 * during any frame fails the test even when all its asserts passed.
 */
using System;
using System.Linq;
using Mirror;
using TMPro;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>Name tag and mob bar, rendering helpers, the 3D orbit camera and the value helpers.</summary>
public class HelperTests : IDisposable
{
    public void Dispose() => Game.End();

    /// <summary>
    /// Compares by distance rather than equality because positions pass through float arithmetic;
    /// the default tolerance of 0.001 suits grid-snapped values, and callers loosen it for eased
    /// motion.
    /// </summary>
    static void Near(Vector3 expected, Vector3 actual, float within = 0.001f) =>
        Assert.True(Vector3.Distance(expected, actual) < within, $"expected {expected}, got {actual}");

    [Fact]
    public void NameTagFollowsTheSyncedNameAndTheMobBarShrinksInSixteenths()
    {
        var s = Game.Host("chatter", "secret");
        var name = s.Player.GetComponent<PlayerName>();
        var tag = s.Player.GetComponentInChildren<TextMeshPro>();
        Assert.Equal("chatter", tag.text);
        // Setting the synced name on the host is enough; one frame later the tag text follows it.
        name.playerName = "Chatty";
        Game.Frames(1);
        Assert.Equal("Chatty", tag.text);
        name.playerName = "chatter";

        // A mob appears without anything in the test spawning it, so the test waits up to 30
        // seconds of game time for one.
        Assert.True(Game.Until(() => Object.FindObjectOfType<MobStats>() != null, 30));
        var mob = Object.FindObjectOfType<MobStats>();
        Game.Frames(1);
        mob.currentHp = 20; // 20/30 rounds up to 11/16
        Game.Frames(1);
        Assert.Equal(11 / 16f, mob.transform.GetChild(0).localScale.x);
        // At 1 hp of 30 the bar is 0.53 sixteenths, still drawn as one; 20 hp is 10.67 sixteenths,
        // drawn as 11.
        mob.currentHp = 1;
        Game.Frames(1);
        Assert.Equal(1 / 16f, mob.transform.GetChild(0).localScale.x);
    }

    [Fact]
    public void RenderingHelpersKeepThePixelGridAndScaleTheHud()
    {
        var s = Game.Host("chatter", "secret");
        // 1.03 × 16 = 16.48 rounds to 16 and 2.1 × 16 = 33.6 rounds to 34, so the sprite child is
        // expected at (1, 2.125) on the sixteenth-unit grid.
        s.Player.transform.position = new Vector3(1.03f, 2.1f);
        Game.Frames(1);
        Near(new Vector3(1f, 2.125f), s.Player.transform.Find("PlayerSprite").position);

        // PixelBoy renders through a point-filtered buffer 720 wide with the screen's aspect.
        var buffer = RenderTexture.lastTemporary;
        // The height follows from the 1280x720 test screen: 720 × 720 / 1280 = 405.
        Assert.Equal((720, 405, FilterMode.Point), (buffer.width, buffer.height, buffer.filterMode));

        // The font's texture starts with default filtering; FontFix is expected to switch it to
        // point filtering within one frame.
        var font = new Font { material = new Material(Shader.Find("Font")) { mainTexture = new Texture2D(64, 64) } };
        new GameObject("FontFix").AddComponent<FontFix>().fonts = new[] { font };
        Game.Frames(1);
        Assert.Equal(FilterMode.Point, font.material.mainTexture.filterMode);

        // The HUD scales by the screen against 320x180, measured through the camera's viewport.
        var hud = s.Get<Canvas>("HUD");
        var scaler = s.Get<CameraCanvasScaler>("HUD");
        // At 1280x720 against 320x180 both the width and the height ratio are 4.
        Assert.Equal(4f, hud.scaleFactor);
        // With the height halved the width ratio stays 4 and the height ratio drops to 2; matching
        // halfway blends them on a log scale, 2 to the power (2 + 1) / 2.
        Screen.height = 360;
        scaler.matchWidthOrHeight = 0.5f;
        Game.Frames(1);
        Assert.Equal(MathF.Pow(2, 1.5f), hud.scaleFactor, 4);
        // Expand takes the smaller of the two ratios (2), Shrink the larger (4).
        scaler.screenMatchMode = UnityEngine.UI.CanvasScaler.ScreenMatchMode.Expand;
        Game.Frames(1);
        Assert.Equal(2f, hud.scaleFactor);
        scaler.screenMatchMode = UnityEngine.UI.CanvasScaler.ScreenMatchMode.Shrink;
        Game.Frames(1);
        Assert.Equal(4f, hud.scaleFactor);
        // A viewport half the screen wide gives 640 / 320 = 2 and 360 / 180 = 2, so even Shrink
        // yields 2.
        s.Camera.rect = new Rect(0, 0, 0.5f, 1);
        Game.Frames(1);
        Assert.Equal(2f, hud.scaleFactor);
        hud.renderMode = RenderMode.ScreenSpaceOverlay; // the camera's viewport counts only for a camera canvas
        Game.Frames(1);
        Assert.Equal(4f, hud.scaleFactor);
    }

    [Fact]
    public void SnapMovementAddsUpSmallMovesAndResetsOnAJump()
    {
        Game.Start();
        var go = new GameObject("Snapped");
        var snap = go.AddComponent<SnapMovement>();
        // A frame runs before any move so the component has run once at the origin.
        Game.Frames(1);
        go.transform.position += new Vector3(0.02f, 0);
        // The kept position is 0.02, less than half a sixteenth, so the shown x stays 0.
        Game.Frames(1);
        Assert.Equal(0f, go.transform.position.x);
        go.transform.position += new Vector3(0.02f, 0);
        // The kept position reaches 0.04, which rounds to one sixteenth (0.0625), so small moves
        // add up instead of being lost.
        Game.Frames(1);
        Assert.Equal(0.0625f, go.transform.position.x);

        // A kept position off the shown one by up to 0.2 still counts; beyond that the shown position wins.
        Scene.Set(snap, "realPosition", new Vector2(0.2125f, 0));
        // 0.2125 is 0.15 from the shown 0.0625, within 0.2, so it is kept and rounds to 3
        // sixteenths, 0.1875.
        Game.Frames(1);
        Assert.Equal(0.1875f, go.transform.position.x);
        Scene.Set(snap, "realPosition", new Vector2(0.4f, 0));
        // 0.4 is 0.2125 from the shown 0.1875, beyond 0.2, so the shown position stays and
        // overwrites the kept one.
        Game.Frames(1);
        Assert.Equal(0.1875f, go.transform.position.x);
        Assert.Equal(new Vector2(0.1875f, 0), (Vector2)Scene.Read(snap, "realPosition"));
    }

    [Fact]
    public void OrbitCameraFollowsTheLocalPlayerTurnsAndZooms()
    {
        GameObject rig = null, camLock = null, cam = null;
        // The rig (rotator, lock, camera) is built and CameraFollow added to the player prefab
        // before login, so the spawned host player carries the component.
        var s = Game.Host("chatter", "secret", scene =>
        {
            rig = new GameObject("CameraRotator") { tag = "CameraRotator" };
            camLock = new GameObject("CameraLock");
            camLock.transform.SetParent(rig.transform, false);
            cam = new GameObject("OrbitCamera");
            cam.transform.SetParent(camLock.transform, false);
            var follow = scene.PlayerPrefab.AddComponent<CameraFollow>();
            follow.zoomCurve = new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, 1));
            (follow.startAngle, follow.endAngle, follow.dragSensitivityX) = (60, 10, 10);
        });

        s.Player.transform.position = new Vector3(4, 1);
        // Sixty frames let the eased follow catch up with the moved player and settle at the start
        // angle of 60.
        Game.Frames(60);
        Near(s.Player.transform.position, rig.transform.position, 0.01f);
        Near(new Vector3(0, 8.7f, -6.47f), camLock.transform.localPosition);
        Assert.Equal(60f, cam.transform.localEulerAngles.x, 2);

        // The horizontal axis turns one degree a frame.
        Input.SetKey(KeyCode.D, true);
        Game.Frames(10);
        Input.SetKey(KeyCode.D, false);
        Game.Frames(1);
        Assert.Equal(10f, rig.transform.eulerAngles.y, 2);

        // A middle-button drag of 20 pixels a frame eases up to 2 degrees a frame and back down.
        Input.SetKey(KeyCode.Mouse2, true);
        for (int i = 1; i <= 4; i++)
        {
            Input.mousePosition = new Vector3(20 * i, 0);
            Game.Frames(1);
        }
        Input.SetKey(KeyCode.Mouse2, false);
        Game.Frames(10);
        // The drag adds 8 degrees to the earlier 10, counting the easing down over the ten frames
        // after release.
        Assert.Equal(18f, rig.transform.eulerAngles.y, 2);

        // Scrolling zooms in to the low height and the end angle.
        Input.mouseScrollDelta = new Vector2(0, 10);
        // One frame of a large scroll is enough; with the linear zoom curve set above, 180 frames
        // let height and angle ease to the zoomed-in end.
        Game.Frames(1);
        Input.mouseScrollDelta = Vector2.zero;
        Game.Frames(180);
        Near(new Vector3(0, 1.72f, -7f), camLock.transform.localPosition, 0.01f);
        Assert.Equal(10f, cam.transform.localEulerAngles.x, 1);
        Near(s.Player.transform.position, rig.transform.position, 0.01f);
    }

    /// <summary>
    /// Round-trips a message through its own Serialize and Deserialize into a fresh instance, so
    /// each compared field must survive both methods in matching order.
    /// </summary>
    static T Back<T>(T message) where T : MessageBase, new()
    {
        var writer = new NetworkWriter();
        message.Serialize(writer);
        var copy = new T();
        copy.Deserialize(new NetworkReader(writer.ToArray()));
        return copy;
    }

    [Fact]
    public void DatesItemsAndEveryMessageComeBackEqualThroughTheWriterAndReader()
    {
        // The millisecond part checks that the date keeps sub-second precision through the writer.
        var date = new DateTime(2026, 12, 14, 9, 30, 15, 123);
        var item = new Item
        {
            isItem = true, baseItemID = 0, spriteID = 3, amount = 1, type = Item.ItemType.Equip, description = "A bow",
            name = "Wooden Bow", rarity = 1,
            requirements = new ItemRequirements { slotEquipable = Item.SlotEquipable.Mainhand, classReq = Class.Ranger, levelReq = 2 },
            stats = new ItemStats { attackStat = 5, attackSpeed = 1.5f, defenseStat = -1, dexterityStat = 2, wisdomStat = 9 },
            modifier = new ItemModifier { attackModifier = 1, attackSpeedModifier = 0.25f, intelligenceModifier = 3 },
        };
        // Date and item share one buffer, so reading the item also checks that the date consumed
        // exactly its own bytes.
        var writer = new NetworkWriter();
        writer.WriteDateTime(date);
        writer.WriteItem(item);
        var reader = new NetworkReader(writer.ToArray());
        Assert.Equal(date, reader.ReadDateTime());
        Assert.Equal(item, reader.ReadItem());

        var chat = Back(new Chat.ChatMessage { message = "hi", senderID = -3, senderName = "chatter" });
        Assert.Equal(("hi", -3, "chatter"), (chat.message, chat.senderID, chat.senderName));
        Assert.Equal("help", Back(new ConsoleMessage { message = "help" }).message);
        var debug = Back(new DebugMessage { message = "ok", color = (short)ConsoleColor.Green });
        Assert.Equal(("ok", (short)ConsoleColor.Green), (debug.message, debug.color));
        Assert.Equal("key", Back(new DHAuth.KeyMessage { publicKey = "key" }).publicKey);
        var cred = Back(new DHAuth.CredentialsMessage { register = true, username = "u", password = "p" });
        Assert.Equal((true, "u", "p"), (cred.register, cred.username, cred.password));
        var response = Back(new DHAuth.ResponseMessage { register = true, success = false, reason = "taken" });
        Assert.Equal((true, false, "taken"), (response.register, response.success, response.reason));
        var spawn = new ProjectileSpawnMessage { projGUID = Guid.NewGuid(), position = new Vector2(1, 2), rotation = 45, velocity = new Vector2(-3, 0.5f), isRecievers = true, timeAlive = 0.25f };
        var spawnBack = Back(spawn);
        Assert.Equal((spawn.projGUID, spawn.position, spawn.rotation, spawn.velocity, spawn.isRecievers, spawn.timeAlive),
            (spawnBack.projGUID, spawnBack.position, spawnBack.rotation, spawnBack.velocity, spawnBack.isRecievers, spawnBack.timeAlive));
        // The audio type is cast from 1 so a value other than the enum's default is carried.
        var hit = new ProjectileDestroyMessage { id = Guid.NewGuid(), hitPos = new Vector2(5, 6), hitNormal = new Vector2(0, -1), hitType = (Projectile.AudioType)1 };
        var hitBack = Back(hit);
        Assert.Equal((hit.id, hit.hitPos, hit.hitNormal, hit.hitType), (hitBack.id, hitBack.hitPos, hitBack.hitNormal, hitBack.hitType));
    }

    [Fact]
    public void GaussianCentresOnMuAndWeightedNumbersStayInRangeLeaningByTheExponent()
    {
        // A fixed seed keeps the samples repeatable; 20000 draws bring the mean and the population
        // standard deviation within 0.1 of mu 5 and sigma 2.
        var r = new System.Random(7);
        var g = Enumerable.Range(0, 20000).Select(_ => r.NextGaussian(5, 2)).ToArray();
        double mean = g.Average();
        Assert.Equal(5, mean, 0.1);
        Assert.Equal(2, Math.Sqrt(g.Average(x => (x - mean) * (x - mean))), 0.1);

        // Same bounds with exponents below, above and at 1: all three sets must reach both ends 1
        // and 10, the exponent-1 set averages the midpoint 5.5, 0.5 leans high and 2 leans low.
        var high = Enumerable.Range(0, 20000).Select(_ => r.WeightedRandomNumber(1, 10, 0.5f)).ToArray();
        var low = Enumerable.Range(0, 20000).Select(_ => r.WeightedRandomNumber(1, 10, 2f)).ToArray();
        var even = Enumerable.Range(0, 20000).Select(_ => r.WeightedRandomNumber(1, 10, 1f)).ToArray();
        foreach (var values in new[] { high, low, even })
            Assert.Equal((1, 10), (values.Min(), values.Max()));
        Assert.Equal(5.5, even.Average(), 0.1);
        Assert.True(high.Average() > 6.5 && low.Average() < 4.5, $"{high.Average()} {low.Average()}");
    }
}
