/*
 * Runs typed server commands. Incoming text is split on spaces, the first word is lowercased and
 * looked up in a table of descriptions and handlers, and the matching handler gets the whole word
 * array and the requesting connection. Unknown words are dropped without a reply. Most handlers
 * answer the requester with a DebugMessage whose color is a ConsoleColor cast to short, and say
 * also posts to the scene's Chat. Chat is looked up when the parser is built, and again on each
 * parse while it is still null.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using System.Linq;
using Mirror;

class CommandParser
{
    /// <summary>
    /// Pairs the text that help prints with the handler that ParseCommand calls.
    /// </summary>
    struct CommandDefinition
    {
        public string description;
        public Action<string[], NetworkConnection> action;
    }

    /// <summary>
    /// Keys are all lowercase, and ParseCommand lowercases the first word, so keywords match
    /// regardless of case.
    /// </summary>
    Dictionary<string, CommandDefinition> commandDelegates;

    Chat chat;

    public CommandParser()
    {
        commandDelegates = new Dictionary<string, CommandDefinition>();
        // Dictionary.Add throws on a repeated key, so each keyword can be registered only once.
        commandDelegates.Add("help", new CommandDefinition() { description = "help: Prints a list of possible commands/specific command. Useage (help [command])", action = Help });
        commandDelegates.Add("say", new CommandDefinition() { description = "say: Sends a message to all clients. Useage (say <msg>)", action = Say });
        commandDelegates.Add("playing", new CommandDefinition() { description = "playing: Prints all logged in users with their connection id. Useage (playing)", action = Playing });
        commandDelegates.Add("additem", new CommandDefinition() { description = "additem: Adds an item to a players inventory. Useage (additem <playername|playerid> <itemtype> <itemid> [amount])", action = AddItem });
        commandDelegates.Add("restart", new CommandDefinition() { description = "restart: Restarts the game server safely", action = Restart });

        //Get the chat field for messaging
        chat = UnityEngine.Object.FindObjectOfType<Chat>();
    }

    //Ensures command call and checks it against the commands table for validity
    public void ParseCommand(string command, NetworkConnection requester)
    {
        //If we don't have a valid chat!
        if(chat == null)
            chat = UnityEngine.Object.FindObjectOfType<Chat>();

        //Check command against commandTable
        var segments = command.Split(' ');

        // string.Split always returns at least one element. Empty input gives one empty segment,
        // which matches no keyword.
        if (segments.Length > 0)
        {
            // Lowercased in place, so handlers see the normalized keyword at index 0.
            segments[0] = segments[0].ToLower();

            string keyWord = segments[0];

            if (commandDelegates.ContainsKey(keyWord))
            {
                // Handlers receive the keyword as segments[0], so their arguments start at index
                // 1.
                commandDelegates[keyWord].action(segments, requester);
            }
        }
    }

    /// <summary>
    /// Calls Application.Quit and sends nothing back to the requester.
    /// </summary>
    void Restart (string[] segments, NetworkConnection requester)
    {
        Application.Quit();
    }

    void Say(string[] segments, NetworkConnection requester)
    {
        var s = new DebugMessage();

        var totalMessage = "";

        // Consecutive spaces leave empty segments, so the join keeps the original spacing: "say hi
        // there" gives "hi  there". Input of "say " gives segments ["say", ""], so the requester
        // gets "[Server]: " but chat is not called.
        if (segments.Length > 1)
        {
            //Join the end of the array like a sentence
            totalMessage = String.Join(" ", segments.Skip(1));

            s.message = "[Server]: " + totalMessage;
            s.color = (short)ConsoleColor.Magenta;
        }
        else
        {
            s.message = "Not enough arguments";
            s.color = (short)ConsoleColor.Red;
        }

        //Alert everyone/print to chat
        if (totalMessage != "")
            chat.SendMessage(totalMessage);

        // The requester gets a reply in every branch.
        requester.Send(s);
    }

    void Help(string[] segments, NetworkConnection requester)
    {

        var helpMsg = "";

        // With no argument, every description is listed, one per line, and the trailing newline is
        // trimmed. Otherwise only segments[1] is looked up, lowercased, and any further words are
        // ignored.
        if (segments.Length == 1)
        {
            foreach (KeyValuePair<string, CommandDefinition> entry in commandDelegates)
            {
                helpMsg += entry.Value.description + "\n";
            }

            if (helpMsg.Length > 0)
                helpMsg = helpMsg.Substring(0, helpMsg.Length - 1);
        }
        else
        {
            CommandDefinition definition;
            if (commandDelegates.TryGetValue(segments[1].ToLower(), out definition))
                helpMsg = definition.description;
            else
                helpMsg = "Unknown command";
        }

        var d = new DebugMessage()
        {
            message = helpMsg,
            color = (short)ConsoleColor.Green
        };
        requester.Send(d);
    }

    void Playing(string[] segments, NetworkConnection requester)
    {
        var s = new DebugMessage();
        var playerNames = "";
        // Only authenticated connections are listed, as "id: name" lines. An empty server sends an
        // empty green message.
        foreach (KeyValuePair<int, NetworkConnectionToClient> entry in NetworkServer.connections)
        {
            //Check if they are authenticated, since they may be connected but in the authentication process
            if (entry.Value.isAuthenticated)
            {
                // Relies on each authenticated connection having an identity that carries a
                // PlayerName.
                string charName = entry.Value.identity.GetComponent<PlayerName>().playerName;
                playerNames += string.Format("{0}: {1}\n", entry.Key, charName);
            }

        }

        if (playerNames.Length > 0)
            playerNames = playerNames.Substring(0, playerNames.Length - 1);

        s.message = playerNames;
        s.color = (short)ConsoleColor.Green;

        requester.Send(s);
    }

    void AddItem(string[] segments, NetworkConnection requester)
    {
        var s = new DebugMessage();
        // Needs the keyword, a player, a type and an id. The amount is optional and defaults to 1.
        if (segments.Length < 4)
        {
            s.color = (short)ConsoleColor.Red;
            s.message = "Invalid argument count";
        }
        else
        {
            try
            {
                string playerNameOrID = segments[1];
                // The type is given as a number and cast to Item.ItemType.
                int type = int.Parse(segments[2]);
                int itemId = int.Parse(segments[3]);
                int amount = segments.Length > 4 ? int.Parse(segments[4]) : 1;

                // An argument of digits only is taken as a connection id, anything else as a
                // player name. For "additem 3 1 5 10": connection 3, type 1, id 5, amount 10.
                bool isNumber = System.Text.RegularExpressions.Regex.IsMatch(playerNameOrID, @"^[0-9]+$");

                PlayerInventory playerInventory = null;
                Item item = ItemHandler.GetItem((Item.ItemType)type, itemId);

                // Non-stackable items are forced to amount 1, whatever was typed.
                if (item.stackable)
                    item.amount = amount;
                else
                    item.amount = 1;

                if (isNumber)
                {
                    var id = int.Parse(playerNameOrID);

                    // The connections indexer throws for an unknown id, and that lands in the
                    // catch below.
                    playerInventory = NetworkServer.connections[id].identity.GetComponent<PlayerInventory>();
                }
                else
                {
                    // First throws when no authenticated player has this name, which is also
                    // caught below.
                    var conn = NetworkServer.connections.Values.First(c => c.isAuthenticated && c.identity.GetComponent<PlayerName>().playerName == playerNameOrID);

                    playerInventory = conn.identity.GetComponent<PlayerInventory>();
                }

                bool added = playerInventory.AddItem(item);

                s.color = (short)(added ? ConsoleColor.Green : ConsoleColor.Red);
                // The reply names the player exactly as typed, whether it was an id or a name.
                s.message = string.Format(added ? "Added {0}x{1} to player: {2}" : "No room for {0}x{1} in player: {2}", item.name, item.amount, playerNameOrID);
            }
            catch
            {
                s.color = (short)ConsoleColor.Red;
                s.message = "Syntax error";
            }
        }

        requester.Send(s);
    }
}
