/*
 * Carries chat text over Mirror: a client sends a message to the server, which stamps it with the
 * sender's connection ID and name and broadcasts it, and receiving clients store it and raise
 * OnMessageReceived. Start registers both handlers, so it must run before messages arrive.
 * Messages are kept newest-first and capped in count, and sender names learned from incoming
 * messages are cached by ID.
 */
using Mirror;
using System.Collections.Generic;
using UnityEngine;

public class Chat : MonoBehaviour {
    [System.Serializable]
    public class ChatMessage : MessageBase {
        public string message;
        public int senderID;
        public string senderName;

        /// <summary>
        /// Field order here must match Deserialize exactly, since the reader consumes values in the
        /// order they were written.
        /// </summary>
        public override void Serialize(NetworkWriter writer) {
            base.Serialize(writer);
            writer.WriteString(message);
            writer.WritePackedInt32(senderID);
            writer.WriteString(senderName);
        }

        public override void Deserialize(NetworkReader reader) {
            base.Deserialize(reader);
            message = reader.ReadString();
            senderID = reader.ReadPackedInt32();
            senderName = reader.ReadString();
        }
    }

    public Dictionary<int, string> nameTranslationTable = new Dictionary<int, string>() {
        { 0, "Server" }
    };

    public List<ChatMessage> messages = new List<ChatMessage>();

    private int maxMessagesLogged = 100;

    public delegate void OnMessageReceivedEvent(ChatMessage m);
    public event OnMessageReceivedEvent OnMessageReceived;

    private void Start() {
        NetworkClient.RegisterHandler<ChatMessage>(OnChatMessageClient, true);

        NetworkServer.RegisterHandler<ChatMessage>(OnChatMessageServer, true);
    }

    void OnChatMessageClient(NetworkConnection conn, ChatMessage message) {
        // The ContainsKey guard keeps Add from throwing on a repeated ID; the first name seen for
        // an ID is the one kept.
        if(!nameTranslationTable.ContainsKey(message.senderID))
            nameTranslationTable.Add(message.senderID, message.senderName);

        LogMessage(message);

        OnMessageReceived?.Invoke(message);
    }

    void LogMessage(ChatMessage message) {
        // Newest sits at index 0; once 101 are stored, index 100 (the oldest) is dropped, holding
        // the list at 100.
        messages.Insert(0, message);

        if(messages.Count > maxMessagesLogged) {
            messages.RemoveAt(maxMessagesLogged);
        }
    }

    void OnChatMessageServer(NetworkConnection conn, ChatMessage message) {
        // Any sender fields the client filled in are replaced with those of the connection the
        // message arrived on.
        message.senderName = conn.identity.GetComponent<PlayerName>().playerName;
        message.senderID = conn.connectionId;

        NetworkServer.SendToAll(message);
    }

    public void SendMessage(string message) {
        if (message.Length == 0)
            return;

        ChatMessage messageToSend = new ChatMessage { message = message};

        if (NetworkServer.active) {
            if(!NetworkClient.active) {
                messageToSend.senderID = 0;
                messageToSend.senderName = "SYSTEM";
            } else {
                messageToSend.senderID = NetworkServer.localConnection.connectionId;
                messageToSend.senderName = NetworkServer.localConnection.identity.GetComponent<PlayerName>().playerName;
            }
            
            // Logged directly only when no client is running, since then OnChatMessageClient has
            // nothing to receive the broadcast.
            if (NetworkClient.active == false)
                LogMessage(messageToSend);

            NetworkServer.SendToAll(messageToSend);
        } else {
            // A pure client leaves the sender fields empty; the server fills them in
            // OnChatMessageServer.
            NetworkClient.Send(messageToSend);
        }
    }
}
