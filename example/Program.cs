using System.Collections.Concurrent;
using System.Diagnostics;
using Mirror;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// The start: dotnet run --project example -- &lt;server|register|connect|host&gt; [user] [password] [address]
/// Builds the scene, types into the login fields, clicks the button and runs the player loop at 60
/// frames a second until standard input ends. Each input line is the next frame's input: KeyCode names
/// pressed (D*30 holds D for 30 frames), "mouse X Y" moves the pointer, "over NAME [N]" puts it over the
/// N-th active UI object of that name ("over" alone: over the world), "&gt;text" types into the focused field,
/// "look" prints where the player, mobs, ground items and panels are, the GUI labels and the cursor.
/// Or: example admin [address], the admin tool, sending each input line to the server as a console command.
/// </summary>
static class Program
{
    static readonly Dictionary<string, string> buttons = new Dictionary<string, string> {
        ["server"] = "Server", ["register"] = "RegisterAccount", ["connect"] = "ConnectToServer", ["host"] = "Host" };

    static int Main(string[] args)
    {
        if (args.Length == 0 || !buttons.ContainsKey(args[0]) && args[0] != "admin")
        {
            Console.Error.WriteLine("usage: example <server|register|connect|host> [user] [password] [address] | example admin [address]");
            return 1;
        }

        var lines = new BlockingCollection<string>();
        new Thread(() => { string l; while ((l = Console.ReadLine()) != null) lines.Add(l); lines.CompleteAdding(); }) { IsBackground = true }.Start();
        if (args[0] == "admin") return Admin(args.Length > 1 ? args[1] : "127.0.0.1", lines);

        scene = Scene.Build();
        ShowTexts();
        PlayerLoop.RunFrame(); // Start: the login screen fills in its defaults
        scene.TypeLogin(args.Length > 1 ? args[1] : null, args.Length > 2 ? args[2] : null, args.Length > 3 ? args[3] : null);
        scene.Click(buttons[args[0]]);
        Console.WriteLine("Clicked " + buttons[args[0]]);

        var held = new Dictionary<KeyCode, int>();
        var clock = Stopwatch.StartNew();
        for (long frame = 1; !lines.IsCompleted && !Application.quitRequested; frame++)
        {
            if (lines.TryTake(out var line)) Input(line, held);
            foreach (var key in held.Keys.ToList())
            {
                UnityEngine.Input.SetKey(key, held[key] > 0);
                if (held[key]-- <= 0) held.Remove(key);
            }
            if (EventSystem.current != null) EventSystem.current.pointerOver = Over();
            PlayerLoop.RunFrame();
            ShowPending();
            ShowMobs();
            var wait = frame * 1000 / 60 - clock.ElapsedMilliseconds;
            if (wait > 0) Thread.Sleep((int)wait);
        }

        if (NetworkServer.active && NetworkClient.isConnected) scene.Manager.StopHost();
        else if (NetworkServer.active) scene.Manager.StopServer();
        else if (NetworkClient.active) scene.Manager.StopClient();
        PlayerLoop.RunFrame();
        Console.Out.Flush();
        Environment.Exit(0);
        return 0;
    }

    /// <summary>One line of input for the next frame.</summary>
    static void Input(string line, Dictionary<KeyCode, int> held)
    {
        if (line.StartsWith(">"))
        {
            var field = EventSystem.current?.currentSelectedGameObject?.GetComponent<TMP_InputField>();
            if (field != null) field.text += line.Substring(1);
            return;
        }
        var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 3 && words[0] == "mouse")
        {
            UnityEngine.Input.mousePosition = new Vector3(float.Parse(words[1]), float.Parse(words[2]));
            return;
        }
        if (words.Length > 0 && words[0] == "over")
        {
            over = (words.Length > 1 ? words[1] : null, words.Length > 2 ? int.Parse(words[2]) : 0);
            return;
        }
        if (line.Trim() == "look")
        {
            Look();
            return;
        }
        foreach (var w in words)
        {
            var parts = w.Split('*');
            if (Enum.TryParse(parts[0], out KeyCode key))
                held[key] = parts.Length > 1 ? int.Parse(parts[1]) : 1;
            else
                Console.Error.WriteLine("unknown key: " + parts[0]);
        }
    }

    static Scene scene;
    static (string name, int n) over;

    /// <summary>The N-th active object of the name the pointer is over, found each frame as Unity's raycast finds what lies under the pointer.</summary>
    static GameObject Over() => over.name == null ? null : UnityEngine.Object.FindObjectsOfType<Transform>()
        .Select(t => t.gameObject).Where(go => go.name == over.name).Skip(over.n).FirstOrDefault();

    /// <summary>Prints the local player, the mobs and the ground items with their world positions and screen pixels, the panels, the GUI labels and the cursor.</summary>
    static void Look()
    {
        static string At(Component c)
        {
            Vector3 p = c.transform.position, px = Camera.main.WorldToScreenPoint(p);
            return $"at ({p.x:0.00}, {p.y:0.00}), pixel {Mathf.RoundToInt(px.x)} {Mathf.RoundToInt(px.y)}";
        }
        var player = UnityEngine.Object.FindObjectsOfType<PlayerName>().FirstOrDefault(p => p.isLocalPlayer);
        if (player != null) Console.WriteLine($"player {player.playerName} {At(player)}");
        foreach (var mob in UnityEngine.Object.FindObjectsOfType<MobStats>())
            Console.WriteLine($"mob {MobHandler.GetMobInfo(mob.GetComponent<MobEffects>().mobID).mobName} {mob.currentHp}/{mob.maxHp} {At(mob)}");
        foreach (var item in UnityEngine.Object.FindObjectsOfType<GroundItem>())
            Console.WriteLine(item is GroundCoin coin ? $"coin {coin.type} x{coin.item.amount} {At(coin)}" : $"item {item.item.name} x{item.item.amount} {At(item)}");
        foreach (var panel in new[] { "InventoryWindow", "PlayerWindow", "ChatPanel", "AccountCreationPopup" })
            Console.WriteLine($"panel {panel} {(scene[panel].activeInHierarchy ? "shown" : "hidden")} at {scene.Get<RectTransform>(panel).anchoredPosition}");
        foreach (var label in GUI.labels) Console.WriteLine("label " + label);
        Console.WriteLine("cursor " + (Cursor.visible ? "visible" : "hidden"));
    }

    /// <summary>The admin tool: connects without logging in, sends each input line as a console command and prints the answers until the input ends or the server goes.</summary>
    static int Admin(string address, BlockingCollection<string> lines)
    {
        NetworkClient.RegisterHandler<DebugMessage>((conn, m) =>
        {
            Console.ForegroundColor = (ConsoleColor)m.color;
            Console.WriteLine(m.message);
            Console.ResetColor();
        }, false);
        NetworkClient.Connect(address, 7777);
        var quiet = Stopwatch.StartNew();
        bool connected = false;
        while (NetworkClient.active && !(lines.IsAddingCompleted && quiet.ElapsedMilliseconds > 1000 && (lines.Count == 0 || !connected)))
        {
            NetworkClient.Update();
            if (NetworkClient.isConnected && !connected) Console.WriteLine("Connected to " + address);
            connected |= NetworkClient.isConnected;
            if (NetworkClient.isConnected && lines.TryTake(out var line))
            {
                NetworkClient.Send(new ConsoleMessage { message = line });
                quiet.Restart();
            }
            Thread.Sleep(10);
        }
        if (!NetworkClient.isConnected) Console.WriteLine(connected ? "Server gone" : "Not connected to " + address);
        return 0;
    }

    static int mobs;

    /// <summary>Prints "mobs: N" whenever the number of mobs in the world changes (they have no text of their own).</summary>
    static void ShowMobs()
    {
        int n = UnityEngine.Object.FindObjectsOfType<MobStats>().Length;
        if (n != mobs) Console.WriteLine("mobs: " + n);
        mobs = n;
    }

    static readonly HashSet<TMP_Text> pending = new HashSet<TMP_Text>();
    static readonly Dictionary<TMP_Text, string> shown = new Dictionary<TMP_Text, string>();

    /// <summary>Prints "object: text" whenever a text on screen changes.</summary>
    static void ShowTexts() => TMP_Text.TextChanged += Show;

    /// <summary>Texts changed while hidden are shown once they are on screen.</summary>
    static void ShowPending()
    {
        foreach (var t in pending.ToList()) Show(t);
    }

    static void Show(TMP_Text t)
    {
        if (t == null) { pending.Remove(t); return; }
        if (!t.gameObject.activeInHierarchy || !t.enabled) { pending.Add(t); return; }
        pending.Remove(t);
        if (shown.TryGetValue(t, out var old) && old == t.text) return;
        shown[t] = t.text;
        Console.WriteLine($"{t.gameObject.name}: {t.text}");
    }
}
