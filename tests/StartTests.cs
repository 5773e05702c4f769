/*
 * Checks the start screen's Server, RegisterAccount and ConnectToServer buttons and the host login
 * by clicking them on a started scene, then reads the network state, popup text and stored account
 * and character. The register and login tests run a separate server through Game.ServerProcess,
 * disposed by using, and Dispose calls Game.Reset after every test.
 */
using System;
using System.Linq;
using Mirror;
using TMPro;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>The four login-screen buttons, each clicked as the example clicks it.</summary>
public class StartTests : IDisposable
{
    public void Dispose() => Game.Reset();

    /// <summary>
    /// Returns null when no account has the username; otherwise it returns the character whose
    /// identifier matches the account's.
    /// </summary>
    static CharacterInformation Character(string user)
    {
        var account = MongoDBConnector.Instance.FindDocument<AccountInformation>("accounts", a => a.username == user);
        return account == null ? null : MongoDBConnector.Instance.FindDocument<CharacterInformation>("characters", c => c.identifier == account.identifier);
    }

    static string Popup(Scene s) => s.Get<TextMeshProUGUI>("PopupText").text;

    [Fact]
    public void ServerLoadsTheMapAndSpawnsMobsUpToTheSpawnersMaximum()
    {
        var s = Game.Start();
        s.Click("Server");
        Assert.True(NetworkServer.active);
        // Three mobs must appear within 30 s, and after 600 more frames there are still 3, so
        // spawning stops at that count.
        Assert.True(Game.Until(() => Object.FindObjectsOfType<MobStats>().Length == 3, 30));
        var spawner = Object.FindObjectOfType<MobSpawner>();
        Assert.Equal(new Vector3(10, 10, 0), spawner.transform.position);
        // Every spawned mob has mobID 0.
        foreach (var mob in Object.FindObjectsOfType<MobEffects>())
            Assert.Equal(0, mob.mobID);
        Game.Frames(600);
        Assert.Equal(3, Object.FindObjectsOfType<MobStats>().Length);
        Assert.Empty(PlayerLoop.Errors);
    }

    [Fact]
    public void RegisterStoresTheAccountAndItsCharacterOrShowsTheServersReason()
    {
        using var server = new Game.ServerProcess();
        // A fresh random name keeps the first registration from meeting an account left by an
        // earlier run.
        string user = "reg" + Guid.NewGuid().ToString("N").Substring(0, 8);
        var s = Game.Start();
        // The same name is registered twice: it first succeeds and then is refused as taken. Both
        // times the fields are cleared, no client stays active and the character exists under that
        // name.
        foreach (var answer in new[] { "Account created successfully", "Username is already taken" })
        {
            s.TypeLogin(user, "pw");
            s.Click("RegisterAccount");
            Assert.True(Game.Until(() => s["AccountCreationPopup"].activeSelf, 10, true));
            Assert.Equal(answer + ", click to return to login.", Popup(s));
            Assert.Equal("", s.Get<TMP_InputField>("Username").text);
            Assert.Equal("", s.Get<TMP_InputField>("Password").text);
            Assert.False(NetworkClient.active);
            Assert.Equal(user, Character(user).characterName);
            s.Click("DisablePopup");
            Assert.False(s["AccountCreationPopup"].activeSelf);
        }
    }

    [Fact]
    public void LoginSpawnsTheStoredCharacterOnTheServerAndAWrongPasswordIsRefused()
    {
        Game.Account("bob", "secret");
        using var server = new Game.ServerProcess();
        var s = Game.Start();
        // A wrong password brings the popup and no client. After the popup is closed, the right
        // password reaches OnServerAddPlayer, whose output includes the character's identifier.
        s.TypeLogin("bob", "wrong");
        s.Click("ConnectToServer");
        Assert.True(Game.Until(() => s["AccountCreationPopup"].activeSelf, 10, true));
        Assert.Equal("Wrong username or password, click to return to login.", Popup(s));
        Assert.False(NetworkClient.active);

        s.Click("DisablePopup");
        s.TypeLogin("bob", "secret");
        s.Click("ConnectToServer");
        Assert.True(server.WaitFor("OnServerAddPlayer"));
        Assert.Contains(Character("bob").identifier.ToString(), server.Output);
        Assert.True(NetworkClient.isConnected);
        Assert.False(s["AccountCreationPopup"].activeSelf);
    }

    [Fact]
    public void LoginWithoutAServerGivesUpAfterFiveSeconds()
    {
        var s = Game.Start();
        // With no server process running, the login is still busy at 4.5 s and gives up by 6 s.
        s.TypeLogin("bob", "secret", "127.0.0.1");
        s.Click("ConnectToServer");
        Game.Until(() => Time.time > 4.5f);
        Assert.True((bool)Scene.Read(s.Login, "doingNetworkOperation"));
        Assert.True(Game.Until(() => !(bool)Scene.Read(s.Login, "doingNetworkOperation"), 1.5f));
        Assert.False(NetworkClient.active);
    }

    [Fact]
    public void HostLogsInAndShowsTheStoredCharacter()
    {
        Game.Account("carol", "secret");
        var stored = Character("carol");
        // The stored character is moved to (3, -2) directly in the collection, so the spawn
        // position shows it was read back.
        var characters = MongoDBConnector.Instance.Db.GetCollection<CharacterInformation>("characters");
        stored.positionX = 3;
        stored.positionY = -2;
        MongoDB.Driver.IMongoCollectionExtensions.ReplaceOne(characters, c => c.identifier == stored.identifier, stored);

        var s = Game.Host("carol", "secret");
        Assert.True(NetworkServer.active && NetworkClient.active);
        Assert.Equal("carol", s.Player.GetComponent<PlayerName>().playerName);
        Assert.Equal(new Vector3(3, -2, 0), s.Player.transform.position);
        // After two frames the HUD shows a new character: level 1, 100 HP and MP, and 0 of 20 XP.
        Game.Frames(2);
        Assert.True(s["Container"].activeSelf);
        Assert.Equal("carol", s.Get<TextMeshProUGUI>("PlayerNameText").text);
        Assert.Equal("1", s.Get<TextMeshProUGUI>("LevelText").text);
        Assert.Equal("100", s.Get<TextMeshProUGUI>("HpBarText").text);
        Assert.Equal("100/100", s.Get<TextMeshProUGUI>("MpText").text);
        Assert.Equal("0/20", s.Get<TextMeshProUGUI>("XpText").text);
        Assert.Equal(new Vector2(3, -2), (Vector2)s.Camera.transform.position);
        Assert.True(Game.Until(() => Object.FindObjectsOfType<MobStats>().Length == 3, 30));
        Assert.Empty(PlayerLoop.Errors);
    }
}
