// Stand-in for Mirror: NetworkManager. Starts and stops server, client and host, runs Mirror's order
// of callbacks (authenticator, connect, ready, add player, disconnect, stop) and pumps the network in
// LateUpdate, so every callback runs on the main thread.
using System.Collections.Generic;
using UnityEngine;

namespace Mirror
{
    public enum SceneOperation { Normal, LoadAdditive, UnloadAdditive }

    /// <summary>Host side (tests): resets all networking state (server, client, handlers, spawned
    /// objects) without callbacks, so that a test can start afresh.</summary>
    public static class NetworkReset
    {
        public static void Reset()
        {
            NetworkClient.Shutdown();
            NetworkServer.Shutdown(false);
            NetworkClient.ClearHandlers();
            NetworkServer.ClearHandlers();
            NetworkIdentity.spawned.Clear();
        }
    }

    public class NetworkManager : MonoBehaviour
    {
        public string networkAddress = "localhost";
        /// <summary>TCP port the server listens on and clients connect to.</summary>
        public int port = 7777;
        public GameObject playerPrefab;
        /// <summary>Prefabs the server may spawn (a remote client would need them; only held here).</summary>
        public List<GameObject> spawnPrefabs = new List<GameObject>();
        public NetworkAuthenticator authenticator;
        public bool autoCreatePlayer = true;

        /// <summary>
        /// Empty here; Mirror's OnValidate fills in a missing transport and checks that the player
        /// prefab has a NetworkIdentity.
        /// </summary>
        public virtual void OnValidate() { }

        public virtual void Awake()
        {
            // Only the authenticator is looked up; Mirror's Awake also makes this manager the
            // singleton and, if set to, keeps it across scene loads.
            if (authenticator == null) authenticator = GetComponent<NetworkAuthenticator>();
        }

        /// <summary>
        /// Empty here; Mirror's Start starts the server on its own in a headless build.
        /// </summary>
        public virtual void Start() { }

        public virtual void LateUpdate()
        {
            NetworkServer.Update();
            NetworkClient.Update();
        }

        /// <summary>Stops everything when the manager goes (as when a test tears its scene down).</summary>
        public virtual void OnDestroy() => NetworkReset.Reset();

        public virtual void OnApplicationQuit()
        {
            if (NetworkClient.isConnected) StopClient();
            if (NetworkServer.active) StopServer();
        }

        /// <summary>
        /// Empty here, so the frame rate is left alone; Mirror's sets the application's target
        /// frame rate to the server tick rate.
        /// </summary>
        public virtual void ConfigureServerFrameRate() { }

        // ---- start and stop

        public virtual void StartServer()
        {
            if (NetworkServer.active)
            {
                Debug.LogWarning("Server already started.");
                return;
            }
            if (authenticator != null)
            {
                authenticator.OnStartServer();
                authenticator.OnServerAuthenticated.RemoveListener(OnServerAuthenticated);
                authenticator.OnServerAuthenticated.AddListener(OnServerAuthenticated);
            }
            ConfigureServerFrameRate();
            NetworkServer.Listen(port);
            NetworkServer.onConnect = OnServerConnectInternal;
            NetworkServer.onDisconnect = conn => OnServerDisconnect(conn);
            NetworkServer.RegisterHandler<ReadyMessage>((conn, msg) => OnServerReady(conn));
            NetworkServer.RegisterHandler<AddPlayerMessage>(OnServerAddPlayerInternal);
            OnStartServer();
        }

        public virtual void StartClient()
        {
            StartClientSide();
            NetworkClient.Connect(networkAddress, port);
            OnStartClient();
        }

        public virtual void StartHost()
        {
            OnStartHost();
            StartServer();
            if (!NetworkServer.active) return;
            StartClientSide();
            NetworkClient.ConnectLocal();
            OnStartClient();
        }

        void StartClientSide()
        {
            if (authenticator != null)
            {
                authenticator.OnStartClient();
                authenticator.OnClientAuthenticated.RemoveListener(OnClientAuthenticated);
                authenticator.OnClientAuthenticated.AddListener(OnClientAuthenticated);
            }
            NetworkClient.onConnect = OnClientConnectInternal;
            NetworkClient.onDisconnect = conn => OnClientDisconnect(conn);
        }

        public virtual void StopServer()
        {
            if (!NetworkServer.active) return;
            if (authenticator != null)
            {
                authenticator.OnServerAuthenticated.RemoveListener(OnServerAuthenticated);
                authenticator.OnStopServer();
            }
            OnStopServer();
            NetworkServer.Shutdown();
        }

        public virtual void StopClient()
        {
            if (authenticator != null)
            {
                authenticator.OnClientAuthenticated.RemoveListener(OnClientAuthenticated);
                authenticator.OnStopClient();
            }
            OnStopClient();
            NetworkClient.Shutdown();
        }

        public virtual void StopHost()
        {
            OnStopHost();
            StopClient();
            StopServer();
        }

        /// <summary>
        /// Does nothing here; Mirror's loads the new scene on the server and tells the clients to
        /// load it too.
        /// </summary>
        public virtual void ServerChangeScene(string newSceneName) { }

        // ---- server side

        void OnServerConnectInternal(NetworkConnectionToClient conn)
        {
            if (authenticator != null) authenticator.OnServerAuthenticate(conn);
            else OnServerAuthenticated(conn);
        }

        void OnServerAuthenticated(NetworkConnection conn)
        {
            conn.isAuthenticated = true;
            OnServerConnect(conn);
        }

        void OnServerAddPlayerInternal(NetworkConnection conn, AddPlayerMessage msg)
        {
            if (playerPrefab == null)
                Debug.LogError("The PlayerPrefab is empty on the NetworkManager. Please setup a PlayerPrefab object.");
            else if (conn.identity != null)
                Debug.LogError("There is already a player for this connection.");
            else
                OnServerAddPlayer(conn);
        }

        public virtual void OnServerConnect(NetworkConnection conn) { }

        public virtual void OnServerReady(NetworkConnection conn) => NetworkServer.SetClientReady(conn);

        public virtual void OnServerAddPlayer(NetworkConnection conn)
        {
            GameObject player = Instantiate(playerPrefab);
            NetworkServer.AddPlayerForConnection(conn, player);
        }

        public virtual void OnServerError(NetworkConnection conn, int errorCode) { }

        public virtual void OnServerDisconnect(NetworkConnection conn) => NetworkServer.DestroyPlayerForConnection(conn);

        // ---- client side

        void OnClientConnectInternal(NetworkConnection conn)
        {
            if (authenticator != null) authenticator.OnClientAuthenticate(conn);
            else OnClientAuthenticated(conn);
        }

        void OnClientAuthenticated(NetworkConnection conn)
        {
            conn.isAuthenticated = true;
            OnClientConnect(conn);
        }

        /// <summary>Default: become ready and ask the server for a player.</summary>
        public virtual void OnClientConnect(NetworkConnection conn)
        {
            if (!ClientScene.ready) ClientScene.Ready(conn);
            if (autoCreatePlayer) ClientScene.AddPlayer(conn);
        }

        public virtual void OnClientDisconnect(NetworkConnection conn) => StopClient();

        public virtual void OnClientError(NetworkConnection conn, int errorCode) { }

        public virtual void OnClientNotReady(NetworkConnection conn) { }

        public virtual void OnClientChangeScene(string newSceneName, SceneOperation sceneOperation, bool customHandling) { }

        public virtual void OnClientSceneChanged(NetworkConnection conn)
        {
            if (!ClientScene.ready) ClientScene.Ready(conn);
            if (autoCreatePlayer && ClientScene.localPlayer == null) ClientScene.AddPlayer(conn);
        }

        // ---- start and stop callbacks

        public virtual void OnStartHost() { }
        public virtual void OnStartServer() { }
        public virtual void OnStartClient() { }
        public virtual void OnStopServer() { }
        public virtual void OnStopClient() { }
        public virtual void OnStopHost() { }
    }
}
