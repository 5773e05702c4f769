// Stand-in for Mirror: NetworkConnection and its two sides. A connection is either one end of the
// in-process pair between a host and its own client, or a TCP socket (see Transport.cs).
using System;
using System.Collections.Concurrent;

namespace Mirror
{
    public abstract class NetworkConnection
    {
        public int connectionId;
        public string address;
        public bool isAuthenticated;
        public object authenticationData;
        public bool isReady;
        /// <summary>The player object of this connection, once added.</summary>
        public NetworkIdentity identity { get; internal set; }

        internal bool isLocal;
        internal TcpPipe pipe;
        internal volatile bool closed;

        public void Send<T>(T msg) where T : MessageBase
        {
            if (closed) return;
            SendBytes(MessagePacker.Pack(msg));
        }

        internal abstract void SendBytes(byte[] data);
        public abstract void Disconnect();

        public override string ToString() => $"connection({connectionId})";
    }

    /// <summary>The server's end of a client's connection.</summary>
    public class NetworkConnectionToClient : NetworkConnection
    {
        internal NetworkConnectionToServer localPeer;

        public NetworkConnectionToClient(int connectionId, string address)
        {
            this.connectionId = connectionId;
            this.address = address;
        }

        internal override void SendBytes(byte[] data)
        {
            if (isLocal) NetworkClient.Enqueue(NetEventKind.Data, localPeer, data);
            else pipe?.Send(data);
        }

        /// <summary>Drops the client; OnServerDisconnect follows on the next pump (and, for the host's
        /// own client, OnClientDisconnect too).</summary>
        public override void Disconnect()
        {
            if (closed) return;
            closed = true;
            isReady = false;
            if (isLocal) NetworkClient.Enqueue(NetEventKind.Disconnect, localPeer, null);
            else pipe?.Close();
            NetworkServer.Enqueue(NetEventKind.Disconnect, this, null);
        }
    }

    /// <summary>The client's end of its connection to the server.</summary>
    public class NetworkConnectionToServer : NetworkConnection
    {
        internal NetworkConnectionToClient localPeer;

        internal override void SendBytes(byte[] data)
        {
            if (isLocal) NetworkServer.Enqueue(NetEventKind.Data, localPeer, data);
            else pipe?.Send(data);
        }

        /// <summary>The client leaves. Over TCP this calls no client callback (the server sees the
        /// socket close); the host's own client gets OnClientDisconnect on the next pump.</summary>
        public override void Disconnect()
        {
            if (closed) return;
            closed = true;
            isReady = false;
            NetworkClient.ConnectionClosed(this);
            if (isLocal)
            {
                NetworkServer.Enqueue(NetEventKind.Disconnect, localPeer, null);
                NetworkClient.Enqueue(NetEventKind.Disconnect, this, null);
            }
            else pipe?.Close();
        }
    }

    internal enum NetEventKind { Connect, Data, Disconnect }

    internal struct NetEvent
    {
        public NetEventKind kind;
        public NetworkConnection conn;
        public byte[] data;
    }

    /// <summary>Events from sockets (reader threads) and the local pair, pumped on the main thread.</summary>
    internal class NetEventQueue : ConcurrentQueue<NetEvent>
    {
        public void Add(NetEventKind kind, NetworkConnection conn, byte[] data) =>
            Enqueue(new NetEvent { kind = kind, conn = conn, data = data });
    }
}
