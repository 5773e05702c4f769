using UnityEngine;
using Mirror;
using System;
using MongoDB.Bson;
using MongoDB.Driver;

public class CustomNetworkManager : NetworkManager
{
    /// <summary>
    /// Both fields are set in Awake. auth is null unless the authenticator is a DHAuth, yet
    /// OnServerDisconnect and OnStopClient use it.
    /// </summary>
    DHAuth auth;
    CommandParser cmdParser;

    public override void OnValidate()
    {
        base.OnValidate();
    }

    public override void Awake()
    {
        base.Awake();

        auth = authenticator as DHAuth;
        cmdParser = new CommandParser();
    }

    public override void Start()
    {
        base.Start();
    }

    public override void LateUpdate()
    {
        base.LateUpdate();
    }

    public override void OnDestroy()
    {
        base.OnDestroy();
    }

    public override void ConfigureServerFrameRate()
    {
        base.ConfigureServerFrameRate();
    }

    public override void StartHost()
    {
        base.StartHost();
    }

    public override void OnApplicationQuit()
    {
        base.OnApplicationQuit();
    }

    void Update()
    {
        if(NetworkServer.active)
        {

        }
    }

    void ProcessInput(NetworkConnection connection, ConsoleMessage input)
    {
        // Every console line from a client goes through the shared CommandParser with that
        // client's connection as requester.
        cmdParser.ParseCommand(input.message, connection);
    }

    #region Server things
    public override void ServerChangeScene(string newSceneName)
    {
        base.ServerChangeScene(newSceneName);
    }

    /// <summary>
    /// Called on the server when a new client connects.
    /// </summary>
    /// <param name="conn">Connection from client.</param>
    public override void OnServerConnect(NetworkConnection conn)
    {
        Console.ForegroundColor = ConsoleColor.Green;
        Console.WriteLine("OnServerConnect: {0} from {1}", conn.connectionId, conn.address);
        Console.ResetColor();

        base.OnServerConnect(conn);
    }

    /// <summary>
    /// Called on the server when a client is ready.
    /// <para>The default implementation of this function calls NetworkServer.SetClientReady() to continue the network setup process.</para>
    /// </summary>
    /// <param name="conn">Connection from client.</param>
    public override void OnServerReady(NetworkConnection conn)
    {
        Console.ForegroundColor = ConsoleColor.Green;
        Console.WriteLine("OnServerReady: {0}", conn.connectionId);
        Console.ResetColor();

        base.OnServerReady(conn);
    }

    /// <summary>
    /// Called on the server when an error occurs
    /// </summary>
    /// <param name="conn">Connection from client.</param>
    public override void OnServerError(NetworkConnection conn, int errorCode)
    {
        Console.ForegroundColor = ConsoleColor.DarkYellow;
        Console.WriteLine("OnServerError: {0} {1}", conn.connectionId, errorCode);
        Console.ResetColor();

        base.OnServerError(conn, errorCode);
    }

    /// <summary>
    /// Called on the server when a client disconnects.
    /// <para>This is called on the Server when a Client disconnects from the Server. Use an override to decide what should happen when a disconnection is detected.</para>
    /// </summary>
    /// <param name="conn">Connection from client.</param>
    public override void OnServerDisconnect(NetworkConnection conn)
    {
        //Kick em from the authenticator
        auth.OnClientDisconnect(conn);

        Console.ForegroundColor = ConsoleColor.DarkRed;
        Console.WriteLine("OnServerDisconnect: ID {0} from {1}", conn.connectionId, conn.address);
        Console.ResetColor();

        base.OnServerDisconnect(conn);
    }

    /// <summary>
    /// Called on the server when a client adds a new player with ClientScene.AddPlayer.
    /// <para>The default implementation for this function creates a new player object from the playerPrefab.</para>
    /// </summary>
    /// <param name="conn">Connection from client.</param>
    public override void OnServerAddPlayer(NetworkConnection conn)
    {
        // This cast expects the authenticator to have stored an AuthInfo on the connection during
        // login.
        AuthInfo authInfo = (AuthInfo)conn.authenticationData;

        //Create player
        GameObject player = Instantiate(playerPrefab);

        PlayerInformationSaverLoader loader = player.GetComponent<PlayerInformationSaverLoader>();

        print(authInfo.characterID);
        print(authInfo.playerIdentifer);

       // A character loads only when both its characterID and its identifier match the login's
       // values.
       CharacterInformation info = MongoDBConnector.Instance.FindDocument<CharacterInformation>("characters", x => x.characterID == authInfo.characterID && x.identifier == authInfo.playerIdentifer);

        // Saved information is applied before AddPlayerForConnection, so the player object holds
        // its loaded state when it is added for the connection.
        loader.LoadInformation(info);

        //Adds the player to the players list for the connection
        NetworkServer.AddPlayerForConnection(conn, player);

        Console.ForegroundColor = ConsoleColor.Green;
        // The id is zero-padded to four digits, for example 7 prints as "0007".
        Console.WriteLine("OnServerAddPlayer ID: {0:0000}", conn.connectionId);
        Console.ResetColor();
    }

    #endregion

    #region Client things

    /// <summary>
    /// Called on client when connected to server.
    /// <para>This is called on the client when it connects to server.</para>
    /// </summary>
    /// <param name="conn">Connection to the server.</param>
    public override void OnClientConnect(NetworkConnection conn)
    {
        base.OnClientConnect(conn);
    }

    /// <summary>
    /// Called on clients when disconnected from a server.
    /// <para>This is called on the client when the client is disconnected from the server.Use an override to decide what should happen when disconnection is detected.</para>
    /// </summary>
    /// <param name="conn">Connection to the server.</param>
    public override void OnClientDisconnect(NetworkConnection conn)
    {
        base.OnClientDisconnect(conn);
    }

    /// <summary>
    /// Called on clients when a network error occurs.
    /// <para>This is called on a client when a transport level error occurs, or an error is recieved from a server.</para>
    /// </summary>
    /// <param name="conn">Connection to a server.</param>
    public override void OnClientError(NetworkConnection conn, int errorCode)
    {
    }

    /// <summary>
    /// Called on clients when a servers tells the client it is no longer ready.
    /// <para>This is commonly used when switching scenes.</para>
    /// </summary>
    /// <param name="conn">Connection to a server.</param>
    public override void OnClientNotReady(NetworkConnection conn)
    {
    }

    /// <summary>
    /// Called from ClientChangeScene immediately before SceneManager.LoadSceneAsync is executed
    /// <para>This allows client to do work / cleanup / prep before the scene changes.</para>
    /// </summary>
    /// <param name="newSceneName">Name of the scene that's about to be loaded</param>
    /// <param name="sceneOperation">Scene operation that's about to happen</param>
    /// <param name="customHandling">true to indicate that scene loading will be handled through overrides</param>
    public override void OnClientChangeScene(string newSceneName, SceneOperation sceneOperation, bool customHandling)
    {
    }

    /// <summary>
    /// Called on client when a scene has completed loaded, when the scene load was initiated by the server.
    /// <para>Scene changes can cause player objects to be destroyed. The default implementation of OnClientSceneChanged in the NetworkManager is to add a player object for the connection if no player object exists.</para>
    /// </summary>
    /// <param name="conn">The network connection that the scene change message arrived on.</param>
    public override void OnClientSceneChanged(NetworkConnection conn)
    {
        // The connection is readied first if it isn't already, so base handling runs on a ready
        // client.
        if (!ClientScene.ready)
            ClientScene.Ready(conn);

        base.OnClientSceneChanged(conn);
    }
    #endregion

    #region Start & Stop callbacks

    /// <summary>
    /// This is invoked when a host is started.
    /// <para>StartHost has multiple signatures, but they all cause this hook to be called.</para>
    /// </summary>
    public override void OnStartHost()
    {

    }

    /// <summary>
    /// This is invoked when the server is started.
    /// </summary>
    public override void OnStartServer()
    {
        // The false argument lets console messages through from connections that have not finished
        // authentication.
        NetworkServer.RegisterHandler<ConsoleMessage>(ProcessInput, false);
    }

    /// <summary>
    /// This is invoked when the client is started.
    /// </summary>
    public override void OnStartClient()
    {
        base.OnStartClient();
    }

    /// <summary>
    /// This is called when a server is stopped - including when a host is stopped.
    /// </summary>
    public override void OnStopServer()
    {
    }

    /// <summary>
    /// This is called when a client is stopped.
    /// </summary>
    public override void OnStopClient()
    {
        // HasDH is cleared so that the next connect from LoginScreen waits for a new handshake
        // instead of seeing the old one.
        auth.HasDH = false;
    }

    /// <summary>
    /// This is called when a host is stopped.
    /// </summary>
    public override void OnStopHost()
    {

    }

    #endregion

}
