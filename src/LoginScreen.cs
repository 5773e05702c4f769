/*
 * Login screen that drives the client connection. Update copies the address field into the network
 * manager every frame, and the buttons start a server, a host, a connection or a registration.
 * Connecting and registering both start the client and poll every 0.4 seconds until the
 * authenticator reports HasDH, giving up after about five seconds. They then call Authenticate or
 * Register on it. Authenticator events show a shared popup with the result, disconnect the client
 * and clear the inputs.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using Mirror;
using UnityEngine.Events;

public class LoginScreen : MonoBehaviour
{
    [SerializeField] GameObject mainScreen = default;
    [SerializeField] GameObject accountCreationPopup = default;
    [SerializeField] CustomNetworkManager manager = default;

    [SerializeField] TMP_InputField username = default;
    [SerializeField] TMP_InputField password = default;
    [SerializeField] TMP_InputField ipAddress = default;
    [SerializeField] TextMeshProUGUI accountCreationPopupText = default;

    /// <summary>
    /// Taken from the manager's authenticator in Start. If that is not a DHAuth this is null and
    /// RegisterHandlers throws.
    /// </summary>
    DHAuth auth;

    /// <summary>
    /// Seconds to wait for the handshake before stopping the client.
    /// </summary>
    float registerAuthTimeout = 5.0f;
    /// <summary>
    /// Keeps a second connect or register from starting while one is still waiting for the
    /// handshake.
    /// </summary>
    [SerializeField] bool doingNetworkOperation = false;

    float curTimeout = 0.0f;

    void Start ()
    {
        // Replaces any manager assigned in the inspector with the first one found in the scene.
        manager = FindObjectOfType<CustomNetworkManager>();
        auth = manager.authenticator as DHAuth;

        mainScreen.SetActive(true);

        // SetTextWithoutNotify fills the field without firing its change events.
        ipAddress.SetTextWithoutNotify("127.0.0.1");

        username.SetTextWithoutNotify("test");
        password.SetTextWithoutNotify("test");

        RegisterHandlers();
    }

    void RegisterHandlers()
    {
        auth.OnAccountCreatedSucessfully.AddListener(RegistrationComplete);
        auth.OnAccountCreationFailed.AddListener(RegistrationFailed);
        auth.OnLoginFailed.AddListener(LoginFailed);
    }

    private void OnDisable()
    {
        auth.OnAccountCreatedSucessfully.RemoveListener(RegistrationComplete);
        auth.OnAccountCreationFailed.RemoveListener(RegistrationFailed);
        auth.OnLoginFailed.RemoveListener(LoginFailed);
    }

    /// <summary>
    /// Runs every frame, so the manager always uses whatever address is currently typed.
    /// </summary>
    private void Update()
    {
        manager.networkAddress = ipAddress.text;
    }

    public void Server()
    {
        manager.StartServer();
    }

    /// <summary>
    /// The credentials go into the authenticator before StartHost, because the authenticator holds
    /// them rather than reading the fields.
    /// </summary>
    public void Host()
    {
        auth.username = username.text;
        auth.password = password.text;

        manager.StartHost();
    }

    /// <summary>
    /// The client is disconnected even on success, so logging in needs a new connection.
    /// </summary>
    public void RegistrationComplete(NetworkConnection conn)
    {
        accountCreationPopupText.text = "Account created successfully, click to return to login.";
        accountCreationPopup.SetActive(true);

        //Kick em off!
        NetworkClient.Disconnect();

        ClearAllInputs();
    }
    public void RegistrationFailed (string reason)
    {
        accountCreationPopupText.text = reason + ", click to return to login.";
        accountCreationPopup.SetActive(true);

        //Kick em off!
        NetworkClient.Disconnect();

        ClearAllInputs();
    }
    public void LoginFailed (string reason)
    {
        accountCreationPopupText.text = reason + ", click to return to login.";
        accountCreationPopup.SetActive(true);

        //Kick em off!
        NetworkClient.Disconnect();

        ClearAllInputs();
    }

    public void DisablePopup()
    {
        accountCreationPopup.SetActive(false);
    }

    private void ClearAllInputs()
    {
        password.text = "";
        username.text = "";
    }

    public void ConnectToServer()
    {
        StartCoroutine(ConnectionRoutine());
    }

    private IEnumerator ConnectionRoutine()
    {
        curTimeout = 0.0f;

        if (doingNetworkOperation)
            yield break;

        //Client needs to start to do the initial handshake to server
        manager.StartClient();

        // Set only after StartClient here, while RegisterRoutine sets it before.
        doingNetworkOperation = true;

        //Timeout argh
        while (!auth.HasDH && curTimeout <= registerAuthTimeout)
        {
            yield return new WaitForSeconds(0.4f);
            curTimeout += 0.4f;
        }

        // Decided by elapsed time, not by HasDH, so a handshake seen on the last poll still counts
        // as a timeout.
        if (curTimeout >= registerAuthTimeout)
        {
            doingNetworkOperation = false;
            // On timeout the client is stopped and no popup is shown.
            manager.StopClient();
            yield break;
        }

        //We are now inside

        auth.Authenticate(username.text, password.text);

        // Cleared as soon as the request is sent, before any reply arrives.
        doingNetworkOperation = false;
    }

    //Register account 

    private IEnumerator RegisterRoutine()
    {
        curTimeout = 0.0f;

        if (doingNetworkOperation)
            yield break;

        //Client needs to start to do the initial handshake to server
        doingNetworkOperation = true;
        // Started after the flag is set, so a second press during StartClient already sees the
        // operation as busy.
        manager.StartClient();

        //Wait unitl the initial handshake is complete, start a timeout.
        while (!auth.HasDH && curTimeout <= registerAuthTimeout)
        {
            yield return new WaitForSeconds(0.4f);
            curTimeout += 0.4f;
        }

        //Out of time, stop trying
        if (curTimeout >= registerAuthTimeout)
        {
            doingNetworkOperation = false;
            manager.StopClient();
            yield break;
        }

        // The outcome comes back through the authenticator's account-creation events, which
        // RegisterHandlers wires to the popup.
        auth.Register(username.text, password.text);

        doingNetworkOperation = false;
    }

    public void RegisterAccount()
    {
        StartCoroutine(RegisterRoutine());
    }
}
