// Stand-in for Mirror: NetworkAuthenticator, the component NetworkManager asks to authenticate each
// connection before it counts as connected.
using UnityEngine;
using UnityEngine.Events;

namespace Mirror
{
    public abstract class NetworkAuthenticator : MonoBehaviour
    {
        /// <summary>Raised on the server when a client is accepted (NetworkManager then calls OnServerConnect).</summary>
        public UnityEvent<NetworkConnection> OnServerAuthenticated = new UnityEvent<NetworkConnection>();
        /// <summary>Raised on the client when the server accepted it (NetworkManager then calls OnClientConnect).</summary>
        public UnityEvent<NetworkConnection> OnClientAuthenticated = new UnityEvent<NetworkConnection>();

        public virtual void OnStartServer() { }
        public virtual void OnStopServer() { }
        public virtual void OnStartClient() { }
        public virtual void OnStopClient() { }

        /// <summary>Server: a client connected.</summary>
        public abstract void OnServerAuthenticate(NetworkConnection conn);
        /// <summary>Client: connected to the server.</summary>
        public abstract void OnClientAuthenticate(NetworkConnection conn);

        protected void ServerAccept(NetworkConnection conn)
        {
            conn.isAuthenticated = true;
            OnServerAuthenticated.Invoke(conn);
        }

        protected void ClientAccept(NetworkConnection conn)
        {
            conn.isAuthenticated = true;
            OnClientAuthenticated.Invoke(conn);
        }
    }
}
