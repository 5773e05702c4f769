/*
 * Tests drive the game frame by frame, either as a host started with Game.Host or as a client of a
 * separate server process. They press keys through Input.SetKey, click named UI objects and type
 * by setting an input field's text, then read the chat panel, the Chat component's message list
 * and the lines shown under ChatMessages. Console builds a small admin client that sends
 * ConsoleMessage commands and waits for one DebugMessage answer each, and Held sums items in the
 * private inventory field read through Scene.Read. Dispose ends the game after each test, and each
 * test then starts its own game with Game.Start or Game.Host.
 */
using System;
using System.Linq;
using Mirror;
using TMPro;
using UnityEngine;
using Xunit;

/// <summary>Chat and the console commands an admin tool sends, with the host logged in.</summary>
public class ChatTests : IDisposable
{
    /// <summary>
    /// xUnit makes a new instance for each test and disposes it afterwards, so Game.End runs even
    /// when an assertion fails.
    /// </summary>
    public void Dispose() => Game.End();

    /// <summary>
    /// Holds the key for exactly one frame and releases it for another, so the next Press starts
    /// from a released key.
    /// </summary>
    static void Press(KeyCode key)
    {
        Input.SetKey(key, true);
        Game.Frames(1);
        Input.SetKey(key, false);
        Game.Frames(1);
    }

    /// <summary>The chat lines shown, top first.</summary>
    static string[] Lines(Scene s) =>
        s["ChatMessages"].GetComponentsInChildren<TextMeshProUGUI>().Select(t => t.text).ToArray();

    [Fact]
    public void ReturnOpensTheChatAndSendsTheTypedLineStampedByTheServer()
    {
        var s = Game.Host("chatter", "secret");
        Game.Frames(1); // the HUD shown at Setup starts
        var panel = s.Get<SlideAwayChat>("ChatPanel");
        var input = s.Get<TMP_InputField>("ChatInput");
        // The slide button toggles the panel, and 60 frames let it finish, so the test starts from
        // a closed panel.
        s.Click("ChatSlideButton");
        Game.Frames(60);
        Assert.False(panel.open);

        // Return on a closed panel opens it and gives the chat input focus.
        Press(KeyCode.Return);
        Assert.True(panel.open);
        Assert.Same(input, TMP_InputField.focused);
        var group = s.Get<CanvasGroup>("ChatPanel");
        var ui = s.Player.GetComponent<PlayerUIHandler>();
        Assert.Equal((1f, true), (group.alpha, ui.editingText));
        var at = s.Player.transform.position; // keys typed into the chat do not move the player
        Input.SetKey(KeyCode.D, true);
        Game.Frames(10);
        Input.SetKey(KeyCode.D, false);
        Assert.Equal(at, s.Player.transform.position);
        TMP_InputField.focused.text += "hello";
        Press(KeyCode.Return);
        Assert.Null(TMP_InputField.focused);
        // The second Return sends the line, clears the field, drops focus and fades the panel back
        // to 0.7 alpha.
        Assert.Equal(("", 0.7f, false), (input.text, group.alpha, ui.editingText));
        // messages[0] is the newest line, and the host's own connection is id 0.
        Assert.Equal(("hello", "chatter", 0), (s.Chat.messages[0].message, s.Chat.messages[0].senderName, s.Chat.messages[0].senderID));
        Assert.Equal(new[] { "<color=black>[chatter]:</color> hello" }, Lines(s));

        // A client's message reaches everyone under the name and id of its connection.
        NetworkClient.Send(new Chat.ChatMessage { message = "hi", senderName = "mallory", senderID = 7 });
        // Two frames let the message reach the server and come back. The asserts below show that
        // the server replaced the claimed name and id 7 with the host's.
        Game.Frames(2);
        Assert.Equal(("hi", "chatter", 0), (s.Chat.messages[0].message, s.Chat.messages[0].senderName, s.Chat.messages[0].senderID));
        // The table maps id 0 to Server even though the host's lines carry the name chatter.
        Assert.Equal((2, "Server"), (s.Chat.messages.Count, s.Chat.nameTranslationTable[0]));
    }

    [Fact]
    public void ARemoteClientsLineShowsOnlyWhenTheServerSendsItBackUnderItsConnection()
    {
        Game.Account("chatter", "secret");
        using var server = new Game.ServerProcess();
        var s = Game.Start();
        s.TypeLogin("chatter", "secret");
        s.Click("ConnectToServer");
        // WaitFor is given the log text that marks the login finishing on the server process
        // before the client sends.
        Assert.True(server.WaitFor("OnServerAddPlayer"));
        s.Chat.SendMessage("over tcp");
        // Sending adds nothing locally: the line appears only when the server broadcasts it back.
        Assert.Empty(s.Chat.messages);
        Assert.True(Game.Until(() => s.Chat.messages.Count == 1, 10, true));
        var m = s.Chat.messages[0];
        Assert.Equal(("over tcp", "chatter"), (m.message, m.senderName));
        // A remote connection gets a nonzero id, and the name table resolves that id to the
        // sender's name.
        Assert.NotEqual(0, m.senderID);
        Assert.Equal("chatter", s.Chat.nameTranslationTable[m.senderID]);
    }

    [Fact]
    public void ClientsKeepTheNewestHundredShowFourScrolledByTheButtonsAndSkipEmptyLines()
    {
        var s = Game.Host("chatter", "secret");
        Press(KeyCode.Return);
        // The first Return opens the chat, and the second, with nothing typed, closes it without
        // sending anything.
        Press(KeyCode.Return); // an empty line is not sent
        Game.Frames(2);
        Assert.Empty(s.Chat.messages);
        for (int i = 1; i <= 102; i++) s.Chat.SendMessage("m" + i);
        Game.Frames(2);
        Assert.Equal(100, s.Chat.messages.Count);
        // Of 102 lines only the newest 100 stay, newest first: m102 is at index 0 and m3 at 99, so
        // m1 and m2 were dropped.
        Assert.Equal(("m102", "m3"), (s.Chat.messages[0].message, s.Chat.messages[99].message));
        // Keeps the text after the last space, so "<color=black>[chatter]:</color> m102" becomes
        // "m102".
        string[] Shown() => Lines(s).Select(l => l.Substring(l.LastIndexOf(' ') + 1)).ToArray();
        Assert.Equal(new[] { "m102", "m101", "m100", "m99" }, Shown());

        s.Click("ScrollChatUp");
        s.Click("ScrollChatUp");
        Game.Frames(1);
        // Each ScrollChatUp moves the four-line window one line older, so two clicks show m100
        // down to m97.
        Assert.Equal(new[] { "m100", "m99", "m98", "m97" }, Shown());
        for (int i = 0; i < 5; i++) s.Click("ScrollChatDown");
        Game.Frames(1);
        // Five downs from two lines up stop at the newest line instead of going past it.
        Assert.Equal(new[] { "m102", "m101", "m100", "m99" }, Shown());
        for (int i = 0; i < 200; i++) s.Click("ScrollChatUp");
        Game.Frames(1);
        // Scrolling up stops at the oldest kept lines, indices 96 to 99, which hold m6 to m3.
        Assert.Equal(new[] { "m6", "m5", "m4", "m3" }, Shown());
    }

    /// <summary>The admin tool: this process's client connection sends ConsoleMessages and collects the DebugMessages.</summary>
    delegate DebugMessage Ask(string command, float seconds = 2);

    /// <summary>
    /// Each call registers its own handler, so each test should call it once. The false argument is
    /// Mirror's requireAuthentication flag, which lets answers reach a connection that never logged
    /// in.
    /// </summary>
    static Ask Console()
    {
        var answers = new List<DebugMessage>();
        NetworkClient.RegisterHandler<DebugMessage>((conn, m) => answers.Add(m), false);
        return (command, seconds) =>
        {
            answers.Clear();
            NetworkClient.Send(new ConsoleMessage { message = command });
            // A timeout is not reported: ask then returns null, which the tests use to mean no
            // answer. SingleOrDefault throws if more than one answer arrived.
            Game.Until(() => answers.Count > 0, seconds, true);
            return answers.SingleOrDefault();
        };
    }

    [Fact]
    public void AnAdminToolOverTcpIsAnsweredWithoutLoggingInAndRestartEndsTheServer()
    {
        using var server = new Game.ServerProcess();
        Game.Start();
        var ask = Console();
        // Connects as a plain client to the server process on port 7777, with no login.
        NetworkClient.Connect("localhost", 7777);
        Assert.True(Game.Until(() => NetworkClient.isConnected, 10, true));
        Assert.Equal("restart: Restarts the game server safely", ask("help restart", 30).message); // the server may still be loading its map
        Assert.Equal("", ask("playing").message); // the admin's own connection never logged in

        // say reaches every connection, the admin's too, from a server without a client as SYSTEM.
        Chat.ChatMessage heard = null;
        // Keeps only the last ChatMessage heard, which here is the say broadcast.
        NetworkClient.RegisterHandler<Chat.ChatMessage>((c, m) => heard = m, false);
        Assert.Equal("[Server]: restarting", ask("say restarting").message);
        // With no local client, say goes out as SYSTEM with id 0, unlike the host case below,
        // where it carries the host's name.
        Assert.Equal(("restarting", "SYSTEM", 0), (heard.message, heard.senderName, heard.senderID));
        ask("restart");
        // restart gets no awaited answer, and the server then closes the connection.
        Assert.True(Game.Until(() => !NetworkClient.isConnected, 10, true));
    }

    /// <summary>
    /// Sums the amount of every slot holding a real item with that name. For example, stacks of 5
    /// and 3 Blue Goo give 8.
    /// </summary>
    static int Held(Scene s, string item) =>
        ((IEnumerable<KeyValuePair<int, Item>>)Scene.Read(s.Player.GetComponent<PlayerInventory>(), "inventory"))
        .Where(p => p.Value.isItem && p.Value.name == item).Sum(p => p.Value.amount);

    [Fact]
    public void ConsoleCommandsRunAndAnswerTheAskingConnection()
    {
        var s = Game.Host("bob2", "secret"); // a name holding a digit is still a name
        var ask = Console();

        var help = ask("help");
        Assert.Equal((short)ConsoleColor.Green, help.color);
        // The help text has one "name: description" line per command, and the test checks the
        // names in this order.
        Assert.Equal(new[] { "help", "say", "playing", "additem", "restart" }, help.message.Split('\n').Select(l => l.Split(':')[0]));
        Assert.Equal("say: Sends a message to all clients. Useage (say <msg>)", ask("help say").message);

        var say = ask("say hi all");
        Assert.Equal(("[Server]: hi all", (short)ConsoleColor.Magenta), (say.message, say.color));
        // On a host, the said line shows in chat under the host player's name.
        Assert.Equal(("hi all", "bob2"), (s.Chat.messages[0].message, s.Chat.messages[0].senderName));

        // playing lists each logged-in player as "connection id: name".
        Assert.Equal("0: bob2", ask("playing").message);

        int goo = Held(s, "Blue Goo"), bows = Held(s, "Wooden Bow");
        // The target player may be given by name or by connection id, as the next line shows. The
        // reply names the item and the amount added.
        Assert.Equal("Added Blue Goox5 to player: bob2", ask("additem bob2 2 12 5").message);
        // Nine bows are asked for, but the reply and the inventory both show one added.
        Assert.Equal("Added Wooden Bowx1 to player: 0", ask("additem 0 3 0 9").message);
        Assert.Equal((goo + 5, bows + 1), (Held(s, "Blue Goo"), Held(s, "Wooden Bow")));

        Assert.Null(ask("restart"));
        // On a host, restart sends no answer and asks the application to quit instead.
        Assert.True(Application.quitRequested);
    }

    [Fact]
    public void BadConsoleCommandsAnswerWithTheirErrorAndUnknownOnesDoNothing()
    {
        var s = Game.Host("chatter", "secret");
        var ask = Console();
        var few = ask("additem chatter 2");
        Assert.Equal(("Invalid argument count", (short)ConsoleColor.Red), (few.message, few.color));
        Assert.Equal("Syntax error", ask("additem chatter two 12 5").message);
        Assert.Equal("Syntax error", ask("additem nobody 2 12 5").message);
        // An unknown player name and an unknown connection id both answer Syntax error, just like
        // a non-numeric argument.
        Assert.Equal("Syntax error", ask("additem 9 2 12 5").message);
        // Adds bows until AddItem refuses one, leaving the inventory full.
        while (s.Player.GetComponent<PlayerInventory>().AddItem(ItemHandler.GetItem(Item.ItemType.Equip, 0))) { }
        var full = ask("additem chatter 3 0 1");
        Assert.Equal(("No room for Wooden Bowx1 in player: chatter", (short)ConsoleColor.Red), (full.message, full.color));
        Assert.Equal("Not enough arguments", ask("say").message);
        Assert.Equal("Unknown command", ask("help dance").message);
        // Command names match regardless of case.
        Assert.Equal("0: chatter", ask("PLAYING").message);
        // An unknown command gets no answer at all, so ask waits out its default two seconds and
        // returns null.
        Assert.Null(ask("dance"));
        Assert.False(Application.quitRequested);
    }
}
