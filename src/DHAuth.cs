using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using Mirror;
using MongoDB.Bson;
using MongoDB.Bson.Serialization.Attributes;
using UnityEngine.Events;

/// <summary>
/// A stored account: the user name, a salted hash of the password and the identifier its characters are kept under.
/// </summary>
[BsonIgnoreExtraElements]
public class AccountInformation
{
    [BsonIgnoreIfDefault] [BsonId] public ObjectId _id;
    public string username;
    public string passwordHash;
    public string salt;
    public Guid identifier;
}

/// <summary>
/// Client and server agree on a key through a Diffie-Hellman exchange when a client connects; the user name and
/// password then cross the network only encrypted with that key.
/// </summary>
public class DHAuth : NetworkAuthenticator
{
    public class KeyMessage : MessageBase
    {
        public string publicKey;

        public override void Serialize(NetworkWriter writer)
        {
            base.Serialize(writer);
            writer.WriteString(publicKey);
        }

        public override void Deserialize(NetworkReader reader)
        {
            base.Deserialize(reader);
            publicKey = reader.ReadString();
        }
    }

    public class CredentialsMessage : MessageBase
    {
        public bool register;
        public string username;
        public string password;

        public override void Serialize(NetworkWriter writer)
        {
            base.Serialize(writer);
            writer.WriteBoolean(register);
            writer.WriteString(username);
            writer.WriteString(password);
        }

        public override void Deserialize(NetworkReader reader)
        {
            base.Deserialize(reader);
            register = reader.ReadBoolean();
            username = reader.ReadString();
            password = reader.ReadString();
        }
    }

    public class ResponseMessage : MessageBase
    {
        public bool register;
        public bool success;
        public string reason;

        public override void Serialize(NetworkWriter writer)
        {
            base.Serialize(writer);
            writer.WriteBoolean(register);
            writer.WriteBoolean(success);
            writer.WriteString(reason);
        }

        public override void Deserialize(NetworkReader reader)
        {
            base.Deserialize(reader);
            register = reader.ReadBoolean();
            success = reader.ReadBoolean();
            reason = reader.ReadString();
        }
    }

    public string username;
    public string password;

    public bool HasDH;

    public UnityEvent<NetworkConnection> OnAccountCreatedSucessfully = new UnityEvent<NetworkConnection>();
    public UnityEvent<string> OnAccountCreationFailed = new UnityEvent<string>();
    public UnityEvent<string> OnLoginFailed = new UnityEvent<string>();

    //Server side, the key agreed with each connection
    Dictionary<NetworkConnection, byte[]> serverKeys = new Dictionary<NetworkConnection, byte[]>();
    Dictionary<NetworkConnection, ECDiffieHellman> pendingExchanges = new Dictionary<NetworkConnection, ECDiffieHellman>();

    //Client side
    byte[] clientKey;
    NetworkConnection clientConnection;

    #region Server

    public override void OnStartServer()
    {
        NetworkServer.RegisterHandler<KeyMessage>(OnServerKey, false);
        NetworkServer.RegisterHandler<CredentialsMessage>(OnServerCredentials, false);
    }

    /// <summary>
    /// A client connected: start the key exchange by sending it the server's public key.
    /// </summary>
    public override void OnServerAuthenticate(NetworkConnection conn)
    {
        ECDiffieHellman dh = ECDiffieHellman.Create();
        pendingExchanges[conn] = dh;
        conn.Send(new KeyMessage() { publicKey = Convert.ToBase64String(dh.PublicKey.ExportSubjectPublicKeyInfo()) });
    }

    void OnServerKey(NetworkConnection conn, KeyMessage msg)
    {
        if (!pendingExchanges.TryGetValue(conn, out ECDiffieHellman dh))
            return;

        pendingExchanges.Remove(conn);
        serverKeys[conn] = DeriveKey(dh, msg.publicKey);
        dh.Dispose();
    }

    void OnServerCredentials(NetworkConnection conn, CredentialsMessage msg)
    {
        if (!serverKeys.TryGetValue(conn, out byte[] key))
            return;

        string user = Decrypt(key, msg.username);
        string pass = Decrypt(key, msg.password);

        if (msg.register)
            RegisterAccount(conn, user, pass);
        else
            Login(conn, user, pass);
    }

    void RegisterAccount(NetworkConnection conn, string user, string pass)
    {
        var accounts = MongoDBConnector.Instance.Db.GetCollection<AccountInformation>("accounts");

        if (MongoDBConnector.Instance.FindDocument<AccountInformation>("accounts", x => x.username == user) != null)
        {
            conn.Send(new ResponseMessage() { register = true, success = false, reason = "Username is already taken" });
            return;
        }

        byte[] salt = RandomNumberGenerator.GetBytes(16);
        AccountInformation account = new AccountInformation()
        {
            username = user,
            salt = Convert.ToBase64String(salt),
            passwordHash = HashPassword(pass, salt),
            identifier = Guid.NewGuid()
        };
        accounts.InsertOne(account);

        //The account's first character
        MongoDBConnector.Instance.Db.GetCollection<CharacterInformation>("characters").InsertOne(new CharacterInformation()
        {
            identifier = account.identifier,
            characterID = 0,
            characterName = user,
            currentLevel = 1,
            hp = 100,
            mp = 100,
            inventorySlots = 20,
            strength = 1,
            dexterity = 1,
            agility = 1,
            constitution = 1,
            intelligence = 1,
            wisdom = 1
        });

        conn.Send(new ResponseMessage() { register = true, success = true, reason = "" });
    }

    void Login(NetworkConnection conn, string user, string pass)
    {
        AccountInformation account = MongoDBConnector.Instance.FindDocument<AccountInformation>("accounts", x => x.username == user);

        if (account == null || account.passwordHash != HashPassword(pass, Convert.FromBase64String(account.salt)))
        {
            conn.Send(new ResponseMessage() { register = false, success = false, reason = "Wrong username or password" });
            return;
        }

        conn.authenticationData = new AuthInfo() { playerIdentifer = account.identifier, characterID = 0 };
        conn.Send(new ResponseMessage() { register = false, success = true, reason = "" });

        ServerAccept(conn);
    }

    /// <summary>
    /// Forgets the keys of a connection that left.
    /// </summary>
    public void OnClientDisconnect(NetworkConnection conn)
    {
        serverKeys.Remove(conn);
        if (pendingExchanges.Remove(conn, out ECDiffieHellman dh))
            dh.Dispose();
    }

    #endregion

    #region Client

    /// <summary>
    /// A new client has no key yet, even when the last one was kicked without stopping.
    /// </summary>
    public override void OnStartClient()
    {
        HasDH = false;
        NetworkClient.RegisterHandler<KeyMessage>(OnClientKey, false);
        NetworkClient.RegisterHandler<ResponseMessage>(OnClientResponse, false);
    }

    /// <summary>
    /// Connected to the server: wait for its public key.
    /// </summary>
    public override void OnClientAuthenticate(NetworkConnection conn)
    {
        clientConnection = conn;
    }

    void OnClientKey(NetworkConnection conn, KeyMessage msg)
    {
        using (ECDiffieHellman dh = ECDiffieHellman.Create())
        {
            clientKey = DeriveKey(dh, msg.publicKey);
            conn.Send(new KeyMessage() { publicKey = Convert.ToBase64String(dh.PublicKey.ExportSubjectPublicKeyInfo()) });
        }
        HasDH = true;

        //A host's own client logs in with what the login screen set
        if (NetworkServer.active)
            Authenticate(username, password);
    }

    public void Authenticate(string user, string pass)
    {
        SendCredentials(false, user, pass);
    }

    public void Register(string user, string pass)
    {
        SendCredentials(true, user, pass);
    }

    void SendCredentials(bool register, string user, string pass)
    {
        NetworkClient.Send(new CredentialsMessage()
        {
            register = register,
            username = Encrypt(clientKey, user),
            password = Encrypt(clientKey, pass)
        });
    }

    void OnClientResponse(NetworkConnection conn, ResponseMessage msg)
    {
        if (msg.register)
        {
            if (msg.success)
                OnAccountCreatedSucessfully.Invoke(conn);
            else
                OnAccountCreationFailed.Invoke(msg.reason);
        }
        else
        {
            if (msg.success)
                ClientAccept(clientConnection);
            else
                OnLoginFailed.Invoke(msg.reason);
        }
    }

    #endregion

    #region Crypto

    static byte[] DeriveKey(ECDiffieHellman own, string otherPublicKey)
    {
        using (ECDiffieHellman other = ECDiffieHellman.Create())
        {
            other.ImportSubjectPublicKeyInfo(Convert.FromBase64String(otherPublicKey), out _);
            return own.DeriveKeyFromHash(other.PublicKey, HashAlgorithmName.SHA256);
        }
    }

    static string Encrypt(byte[] key, string text)
    {
        using (Aes aes = Aes.Create())
        {
            aes.Key = key;
            byte[] cipher = aes.EncryptCbc(Encoding.UTF8.GetBytes(text), aes.IV);
            byte[] res = new byte[aes.IV.Length + cipher.Length];
            aes.IV.CopyTo(res, 0);
            cipher.CopyTo(res, aes.IV.Length);
            return Convert.ToBase64String(res);
        }
    }

    static string Decrypt(byte[] key, string text)
    {
        byte[] data = Convert.FromBase64String(text);
        using (Aes aes = Aes.Create())
        {
            aes.Key = key;
            return Encoding.UTF8.GetString(aes.DecryptCbc(data.AsSpan(16), data.AsSpan(0, 16)));
        }
    }

    static string HashPassword(string pass, byte[] salt)
    {
        return Convert.ToBase64String(Rfc2898DeriveBytes.Pbkdf2(pass, salt, 10000, HashAlgorithmName.SHA256, 32));
    }

    #endregion
}
