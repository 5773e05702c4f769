// Stand-in for Mirror: NetworkServer. Keeps the connections (the host's own client as connection 0,
// remote TCP clients from 1), dispatches their messages to registered handlers when pumped, spawns
// and destroys networked objects on the server (no replication to remote clients).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using UnityEngine;

namespace Mirror
{
    public static class NetworkServer
    {
        public static bool active { get; private set; }
        public static NetworkConnectionToClient localConnection { get; internal set; }
        internal static bool localClientActive => localConnection != null;
        public static readonly Dictionary<int, NetworkConnectionToClient> connections = new Dictionary<int, NetworkConnectionToClient>();

        static readonly Dictionary<int, MessageHandler> handlers = new Dictionary<int, MessageHandler>();
        static NetEventQueue events = new NetEventQueue();
        static TcpListener listener;
        static int nextConnectionId;
        static uint nextNetId = 1;

        // NetworkManager's reactions to a connection arriving and leaving.
        internal static Action<NetworkConnectionToClient> onConnect, onDisconnect;

        internal static void Enqueue(NetEventKind kind, NetworkConnection conn, byte[] data) => events.Add(kind, conn, data);

        /// <summary>Starts the server and accepts TCP clients on the port. If the port is taken the
        /// server still runs, for its own local client only.</summary>
        internal static void Listen(int port)
        {
            active = true;
            try
            {
                listener = TcpListener.Create(port);
                listener.Start();
            }
            catch (SocketException e)
            {
                Debug.LogError($"Server could not listen on port {port}: {e.Message}");
                listener = null;
                return;
            }
            TcpListener l = listener;
            NetEventQueue q = events;
            Thread thread = new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        TcpClient client = l.AcceptTcpClient();
                        NetworkConnectionToClient conn = new NetworkConnectionToClient(Interlocked.Increment(ref nextConnectionId), TcpPipe.AddressOf(client));
                        conn.pipe = new TcpPipe(client);
                        q.Add(NetEventKind.Connect, conn, null);
                        conn.pipe.StartReading(d => q.Add(NetEventKind.Data, conn, d), () => q.Add(NetEventKind.Disconnect, conn, null));
                    }
                }
                catch (Exception) { }
            });
            thread.IsBackground = true;
            thread.Start();
        }

        public static void RegisterHandler<T>(Action<NetworkConnection, T> handler, bool requireAuthentication = true) where T : MessageBase, new()
            => MessagePacker.Register(handlers, handler, requireAuthentication);

        public static void SendToAll<T>(T msg) where T : MessageBase
        {
            foreach (NetworkConnectionToClient conn in connections.Values.ToList())
                conn.Send(msg);
        }

        /// <summary>Handles what arrived since the last pump (connects, messages, disconnects), then
        /// runs SyncVar hooks on a host.</summary>
        public static void Update()
        {
            NetEventQueue q = events;
            int n = q.Count;
            while (n-- > 0 && q == events && q.TryDequeue(out NetEvent e))
            {
                NetworkConnectionToClient conn = (NetworkConnectionToClient)e.conn;
                bool current = connections.TryGetValue(conn.connectionId, out NetworkConnectionToClient known) && known == conn;
                try
                {
                    if (e.kind == NetEventKind.Connect && !conn.closed)
                    {
                        connections[conn.connectionId] = conn;
                        onConnect?.Invoke(conn);
                    }
                    else if (e.kind == NetEventKind.Data && current)
                        MessagePacker.Dispatch(handlers, conn, e.data);
                    else if (e.kind == NetEventKind.Disconnect && current)
                        RemoveConnection(conn);
                }
                catch (Exception ex) { Debug.LogException(ex); }
            }
            // In Mirror, a host's SyncVar hook runs at once inside the generated setter. Here it
            // runs only on the next Update, after the queued events. A value that is changed and
            // then changed back between two pumps runs no hook at all.
            if (active && localClientActive)
                NetworkIdentity.RunSyncVarHooks();
        }

        static void RemoveConnection(NetworkConnectionToClient conn)
        {
            conn.isReady = false;
            foreach (NetworkIdentity identity in NetworkIdentity.spawned.Values)
                identity.observers.Remove(conn.connectionId);
            try
            {
                if (onDisconnect != null) onDisconnect(conn);
                else DestroyPlayerForConnection(conn);
            }
            finally
            {
                connections.Remove(conn.connectionId);
                if (conn == localConnection) localConnection = null;
                conn.closed = true;
                conn.pipe?.Close();
            }
        }

        static NetworkIdentity IdentityOf(GameObject obj)
        {
            NetworkIdentity identity = obj.GetComponent<NetworkIdentity>();
            // An object without a NetworkIdentity is given one here, so Spawn and
            // AddPlayerForConnection go ahead with it. Mirror instead logs an error and gives up
            // on such an object, and AddPlayerForConnection returns false.
            if (identity == null) identity = obj.AddComponent<NetworkIdentity>();
            return identity;
        }

        /// <summary>Spawns on the server: netId, observers (every ready connection), OnStartServer,
        /// and on a host whose client is ready OnStartClient (and OnStartLocalPlayer for its player).</summary>
        public static void Spawn(GameObject obj, NetworkConnection ownerConnection = null)
        {
            if (!active)
            {
                Debug.LogError($"SpawnObject for {obj}, NetworkServer is not active. Cannot spawn objects without an active server.");
                return;
            }
            NetworkIdentity identity = IdentityOf(obj);
            if (identity.netId != 0 && NetworkIdentity.spawned.ContainsKey(identity.netId))
                return;
            identity.netId = nextNetId++;
            identity.isServer = true;
            if (ownerConnection is NetworkConnectionToClient owner) identity.connectionToClient = owner;
            NetworkIdentity.spawned[identity.netId] = identity;
            foreach (NetworkConnectionToClient conn in connections.Values)
                if (conn.isReady) identity.observers[conn.connectionId] = conn;
            identity.TakeBaselines(false);
            identity.StartServerSide();
            if (localConnection != null && localConnection.isReady)
                identity.StartClientSide();
        }

        /// <summary>Makes player the connection's player object and spawns it; for the host's own
        /// connection it is the local player.</summary>
        public static bool AddPlayerForConnection(NetworkConnection conn, GameObject player)
        {
            NetworkIdentity identity = IdentityOf(player);
            if (conn.identity != null)
            {
                Debug.Log("AddPlayer: player object already exists");
                return false;
            }
            conn.identity = identity;
            identity.connectionToClient = conn as NetworkConnectionToClient;
            if (conn == localConnection)
            {
                identity.isLocalPlayer = true;
                ClientScene.localPlayer = identity;
            }
            SetClientReady(conn);
            Spawn(player, conn);
            return true;
        }

        /// <summary>The connection becomes an observer of every spawned object; the host's own client
        /// starts the objects spawned so far.</summary>
        public static void SetClientReady(NetworkConnection conn)
        {
            conn.isReady = true;
            foreach (NetworkIdentity identity in NetworkIdentity.spawned.Values.ToList())
            {
                if (identity == null) continue;
                identity.observers[conn.connectionId] = conn;
                if (conn == localConnection) identity.StartClientSide();
            }
        }

        /// <summary>OnStopClient/OnStopServer, forgotten by the server, and Object.Destroy.</summary>
        public static void Destroy(GameObject obj)
        {
            if (obj == null) return;
            NetworkIdentity identity = obj.GetComponent<NetworkIdentity>();
            if (identity != null) identity.Unspawn();
            UnityEngine.Object.Destroy(obj);
        }

        /// <summary>Destroys the connection's player and every object it owns.</summary>
        public static void DestroyPlayerForConnection(NetworkConnection conn)
        {
            foreach (NetworkIdentity identity in NetworkIdentity.spawned.Values.ToList())
                if (identity != null && identity.connectionToClient == conn)
                    Destroy(identity.gameObject);
            if (conn.identity != null) Destroy(conn.identity.gameObject);
            conn.identity = null;
        }

        /// <summary>Stops listening, closes every connection (the host's own client gets its
        /// disconnect), destroys the spawned objects and forgets everything but the handlers.</summary>
        internal static void Shutdown() => Shutdown(true);

        internal static void Shutdown(bool destroyObjects)
        {
            try { listener?.Stop(); } catch (Exception) { }
            listener = null;
            List<NetworkConnectionToClient> all = connections.Values.ToList();
            if (localConnection != null && !all.Contains(localConnection)) all.Add(localConnection);
            foreach (NetworkConnectionToClient conn in all)
            {
                conn.closed = true;
                if (conn.isLocal) NetworkClient.Enqueue(NetEventKind.Disconnect, conn.localPeer, null);
                else conn.pipe?.Close();
            }
            if (destroyObjects)
                foreach (NetworkIdentity identity in NetworkIdentity.spawned.Values.ToList())
                    if (identity != null) UnityEngine.Object.Destroy(identity.gameObject);
            NetworkIdentity.spawned.Clear();
            connections.Clear();
            localConnection = null;
            active = false;
            events = new NetEventQueue();
            onConnect = onDisconnect = null;
            nextConnectionId = 0;
            nextNetId = 1;
        }

        internal static void ClearHandlers() => handlers.Clear();
    }
}
