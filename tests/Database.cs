using System;
using System.IO;

/// <summary>
/// Starts the MongoDB stand-in in this process once, on the game's port 27017, with data/mmodatabase.json.
/// </summary>
public static class Database
{
    static readonly object gate = new object();
    static MongoServer.Server server;

    public static string RepoRoot
    {
        get
        {
            var dir = new DirectoryInfo(AppContext.BaseDirectory);
            while (dir != null && !File.Exists(Path.Combine(dir.FullName, "Program.slnx"))) dir = dir.Parent;
            return dir?.FullName ?? throw new DirectoryNotFoundException("Program.slnx not found above " + AppContext.BaseDirectory);
        }
    }

    public static MongoServer.Server Start()
    {
        lock (gate)
        {
            if (server == null)
            {
                var s = new MongoServer.Server();
                s.Start(27017, Path.Combine(RepoRoot, "data", "mmodatabase.json"));
                server = s;
            }
            return server;
        }
    }
}
