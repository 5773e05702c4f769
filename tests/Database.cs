using System;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;

/// <summary>
/// Starts the MongoDB stand-in in this process once, on the game's port 27017, with data/mmodatabase.json.
/// </summary>
public static class Database
{
    static readonly object gate = new object();
    static MongoServer.Server server;

    /// <summary>The folder holding Program.slnx, above the test binaries (or above this source file when built elsewhere).</summary>
    public static string RepoRoot => new[] { AppContext.BaseDirectory, SourceDir(), Directory.GetCurrentDirectory() }
        .Select(Above).FirstOrDefault(d => d != null) ?? throw new DirectoryNotFoundException("Program.slnx not found");

    static string SourceDir([CallerFilePath] string path = null) => Path.GetDirectoryName(path);

    static string Above(string start)
    {
        for (var dir = new DirectoryInfo(start); dir != null; dir = dir.Parent)
            if (File.Exists(Path.Combine(dir.FullName, "Program.slnx"))) return dir.FullName;
        return null;
    }

    public static MongoServer.Server Start()
    {
        lock (gate)
        {
            if (server == null)
            {
                // Another test run on this machine may hold the port for a while: wait for it.
                for (var deadline = DateTime.UtcNow.AddMinutes(3); server == null;)
                {
                    var s = new MongoServer.Server();
                    try
                    {
                        s.Start(27017, Path.Combine(RepoRoot, "data", "mmodatabase.json"));
                        server = s;
                    }
                    catch (System.Net.Sockets.SocketException) when (DateTime.UtcNow < deadline)
                    {
                        System.Threading.Thread.Sleep(500);
                    }
                }
            }
            return server;
        }
    }
}
