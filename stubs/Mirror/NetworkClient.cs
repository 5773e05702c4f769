// Stand-in for Mirror: NetworkClient and ClientScene. One connection to a server: over TCP, or the
// in-process pair of a host. Connect/disconnect events and messages are handled when pumped.
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Threading;
using UnityEngine;

namespace Mirror
{
    public static class NetworkClient
    {
        enum ConnectState { None, Connecting, Connected, Disconnected }
        static ConnectState state;

        /// <summary>Connecting or connected.</summary>
        public static bool active => state == ConnectState.Connecting || state == ConnectState.Connected;
        public static bool isConnected => state == ConnectState.Connected;
        public static NetworkConnection connection { get; private set; }

        static readonly Dictionary<int, MessageHandler> handlers = new Dictionary<int, MessageHandler>();
        static NetEventQueue events = new NetEventQueue();

        // NetworkManager's reactions to connecting and being disconnected.
        internal static Action<NetworkConnection> onConnect, onDisconnect;

        internal static void Enqueue(NetEventKind kind, NetworkConnection conn, byte[] data) => events.Add(kind, conn, data);

        public static void RegisterHandler<T>(Action<NetworkConnection, T> handler, bool requireAuthentication = true) where T : MessageBase, new()
            => MessagePacker.Register(handlers, handler, requireAuthentication);

        /// <summary>Connects over TCP in the background. If nothing listens there the client just stays
        /// not connected.</summary>
        public static void Connect(string address, int port)
        {
            Disconnect();
            state = ConnectState.Connecting;
            NetEventQueue q = events = new NetEventQueue();
            NetworkConnectionToServer conn = new NetworkConnectionToServer { address = address };
            connection = conn;
            Thread thread = new Thread(() =>
            {
                TcpClient client = new TcpClient();
                try { client.Connect(address, port); }
                catch (Exception) { client.Dispose(); return; }
                conn.pipe = new TcpPipe(client);
                if (conn.closed) { conn.pipe.Close(); return; }
                q.Add(NetEventKind.Connect, conn, null);
                conn.pipe.StartReading(d => q.Add(NetEventKind.Data, conn, d), () => { if (!conn.closed) q.Add(NetEventKind.Disconnect, conn, null); });
            });
            thread.IsBackground = true;
            thread.Start();
        }

        /// <summary>The host's own client: an in-process pair with NetworkServer.localConnection (id 0).</summary>
        internal static void ConnectLocal()
        {
            Disconnect();
            state = ConnectState.Connecting;
            events = new NetEventQueue();
            NetworkConnectionToClient server = new NetworkConnectionToClient(0, "localhost") { isLocal = true };
            NetworkConnectionToServer client = new NetworkConnectionToServer { isLocal = true, address = "localhost", localPeer = server };
            server.localPeer = client;
            connection = client;
            NetworkServer.localConnection = server;
            NetworkServer.Enqueue(NetEventKind.Connect, server, null);
            events.Add(NetEventKind.Connect, client, null);
        }

        public static void Send<T>(T msg) where T : MessageBase
        {
            if (connection == null || !isConnected)
            {
                Debug.LogError("NetworkClient Send when not connected to a server");
                return;
            }
            connection.Send(msg);
        }

        /// <summary>Leaves the server (no longer active). A TCP client gets no OnClientDisconnect for it;
        /// the host's own client does, on the next pump.</summary>
        public static void Disconnect()
        {
            NetworkConnection conn = connection;
            if (conn == null) return;
            conn.Disconnect();
            if (!conn.isLocal) connection = null;
        }

        internal static void ConnectionClosed(NetworkConnection conn)
        {
            if (conn != connection) return;
            state = ConnectState.Disconnected;
            ClientScene.ready = false;
        }

        /// <summary>Handles what arrived since the last pump.</summary>
        public static void Update()
        {
            NetEventQueue q = events;
            int n = q.Count;
            while (n-- > 0 && q == events && q.TryDequeue(out NetEvent e))
            {
                if (e.conn != connection) continue;
                try
                {
                    if (e.kind == NetEventKind.Connect)
                    {
                        state = ConnectState.Connected;
                        onConnect?.Invoke(e.conn);
                    }
                    else if (e.kind == NetEventKind.Data && isConnected)
                        MessagePacker.Dispatch(handlers, e.conn, e.data);
                    else if (e.kind == NetEventKind.Disconnect)
                    {
                        state = ConnectState.Disconnected;
                        ClientScene.ready = false;
                        ClientScene.localPlayer = null;
                        onDisconnect?.Invoke(e.conn);
                    }
                }
                catch (Exception ex) { Debug.LogException(ex); }
            }
        }

        /// <summary>Disconnects and forgets the connection; the client is no longer active.</summary>
        internal static void Shutdown()
        {
            Disconnect();
            connection = null;
            state = ConnectState.None;
            ClientScene.ready = false;
            ClientScene.localPlayer = null;
            events = new NetEventQueue();
            onConnect = onDisconnect = null;
        }

        internal static void ClearHandlers() => handlers.Clear();
    }

    public static class ClientScene
    {
        public static bool ready { get; internal set; }
        public static NetworkIdentity localPlayer { get; internal set; }

        /// <summary>Tells the server this client is ready (the server then calls OnServerReady).</summary>
        public static bool Ready(NetworkConnection conn)
        {
            if (ready)
            {
                Debug.LogError("A connection has already been set as ready. There can only be one.");
                return false;
            }
            ready = true;
            conn.isReady = true;
            conn.Send(new ReadyMessage());
            return true;
        }

        /// <summary>Asks the server for a player object (the server then calls OnServerAddPlayer).</summary>
        public static bool AddPlayer(NetworkConnection conn)
        {
            if (!ready)
            {
                Debug.LogError("Must call AddPlayer() with a connection the first time to become ready.");
                return false;
            }
            conn.Send(new AddPlayerMessage());
            return true;
        }
    }
}
