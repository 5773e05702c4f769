using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using UnityEngine;

/// <summary>
/// Starts the game the way the example does (database, scene, first frame) and runs frames.
/// </summary>
public static class Game
{
    public static Scene Start()
    {
        Reset();
        Database.Start();
        var scene = Scene.Build();
        PlayerLoop.RunFrame();
        return scene;
    }

    /// <summary>Stops networking and clears the scene, so the next test starts fresh.</summary>
    public static void Reset()
    {
        Mirror.NetworkReset.Reset();
        PlayerLoop.Reset();
    }

    /// <summary>Resets as <see cref="Reset"/> does, failing the test if a script threw during it.</summary>
    public static void End()
    {
        var errors = PlayerLoop.Errors.ToList();
        Reset();
        Xunit.Assert.Empty(errors);
    }

    /// <summary>Puts the pointer over a UI object (null: over the world); the EventSystem tells the handlers in the next frame.</summary>
    public static void Over(GameObject ui) => UnityEngine.EventSystems.EventSystem.current.pointerOver = ui;

    public static void Frames(int n)
    {
        for (int i = 0; i < n; i++) PlayerLoop.RunFrame();
    }

    /// <summary>
    /// Runs frames until the condition holds or the game time runs out. With a server in another
    /// process the frames also take real time, so its messages can arrive.
    /// </summary>
    public static bool Until(Func<bool> condition, float seconds = 10, bool realTime = false)
    {
        float end = Time.time + seconds;
        while (!condition())
        {
            if (Time.time > end) return false;
            PlayerLoop.RunFrame();
            if (realTime) Thread.Sleep(5);
        }
        return true;
    }

    /// <summary>Logs in as the host with the given account, registering it first if needed; before may change the scene first.</summary>
    public static Scene Host(string user = "alice", string password = "secret", Action<Scene> before = null)
    {
        Account(user, password);
        var scene = Start();
        before?.Invoke(scene);
        scene.TypeLogin(user, password);
        scene.Click("Host");
        if (!Until(() => scene.Player != null)) throw new TimeoutException("host player did not spawn");
        return scene;
    }

    static readonly HashSet<string> accounts = new HashSet<string>();

    /// <summary>Registers an account through a dedicated server, once per test run.</summary>
    public static void Account(string user, string password)
    {
        if (accounts.Contains(user)) return;
        Database.Start();
        using (var server = new ServerProcess())
        {
            var scene = Start();
            scene.TypeLogin(user, password);
            scene.Click("RegisterAccount");
            if (!Until(() => scene["AccountCreationPopup"].activeSelf, 10, true)) throw new TimeoutException("no register answer");
            Reset();
        }
        accounts.Add(user);
    }

    /// <summary>
    /// `example server` in a child process (Mirror's state is per process); ends when disposed, as
    /// the example does when its standard input ends.
    /// </summary>
    public sealed class ServerProcess : IDisposable
    {
        readonly Process process;
        readonly List<string> output = new List<string>();

        public ServerProcess()
        {
            var info = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "example.dll") + " server")
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                UseShellExecute = false,
            };
            process = Process.Start(info);
            process.OutputDataReceived += (_, e) => { if (e.Data != null) lock (output) output.Add(e.Data); };
            process.BeginOutputReadLine();
            if (!WaitFor("Clicked Server", 30, false)) throw new TimeoutException("server did not start:\n" + Output);
        }

        /// <summary>Waits in real time, running frames, for a line of the server's console that contains the text.</summary>
        public bool WaitFor(string text, float seconds = 10, bool frames = true)
        {
            var clock = Stopwatch.StartNew();
            while (clock.Elapsed.TotalSeconds < seconds)
            {
                lock (output) if (output.Exists(l => l.Contains(text))) return true;
                if (frames) PlayerLoop.RunFrame();
                Thread.Sleep(5);
            }
            return false;
        }

        public string Output { get { lock (output) return string.Join("\n", output); } }

        public void Dispose()
        {
            process.StandardInput.Close();
            if (!process.WaitForExit(5000)) process.Kill();
        }
    }
}
