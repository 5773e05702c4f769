// Stand-in for a MongoDB server: answers the part of MongoDB's wire protocol that MongoDB.Driver 2.30 sends
// for this game (handshake, find/getMore/killCursors, insert/update/delete, endSessions, ping), keeping the
// documents in memory. Start: dotnet run --project stubs/MongoServer -- [--port N] data/mmodatabase.json
using System.Net;
using System.Net.Sockets;
using MongoDB.Bson;
using MongoDB.Bson.Serialization;

namespace MongoServer;

/// <summary>
/// In-memory MongoDB stand-in. Collections are keyed "database.collection"; a JSON file named at start
/// fills the database named after the file (data/mmodatabase.json fills "mmodatabase").
/// </summary>
public class Server
{
    const int OpReply = 1, OpQuery = 2004, OpMsg = 2013;

    readonly Dictionary<string, List<BsonDocument>> collections = new();
    /// <summary>
    /// Open cursors stay here until they are used up or killed; they never time out, unlike
    /// MongoDB, which closes a cursor left idle for ten minutes.
    /// </summary>
    readonly Dictionary<long, (string ns, Queue<BsonDocument> docs)> cursors = new();
    readonly List<TcpClient> clients = new();
    readonly object gate = new();
    TcpListener listener;
    long nextCursor = 1;
    int nextConnection, nextRequest;

    public int Port { get; private set; }

    public static void Main(string[] args)
    {
        int port = int.TryParse(Environment.GetEnvironmentVariable("MONGO_PORT"), out int p) ? p : 27017;
        var files = new List<string>();
        for (int i = 0; i < args.Length; i++)
        {
            if (args[i] == "--port") port = int.Parse(args[++i]);
            else files.Add(args[i]);
        }
        var server = new Server();
        server.Start(port, files.ToArray());
        Console.WriteLine($"MongoDB stand-in listening on 127.0.0.1:{server.Port} ({files.Count} file(s) loaded)");
        var done = new ManualResetEventSlim();
        Console.CancelKeyPress += (_, e) => { e.Cancel = true; done.Set(); };
        AppDomain.CurrentDomain.ProcessExit += (_, _) => done.Set();
        done.Wait();
        server.Stop();
    }

    /// <summary>Loads the files, then listens on 127.0.0.1:port (0 picks a free port, see Port).</summary>
    public void Start(int port, params string[] files)
    {
        foreach (var file in files) Load(file);
        listener = new TcpListener(IPAddress.Loopback, port);
        listener.Start();
        Port = ((IPEndPoint)listener.LocalEndpoint).Port;
        _ = AcceptLoop(listener);
    }

    public void Stop()
    {
        listener?.Stop();
        listener = null;
        lock (clients)
        {
            foreach (var c in clients) c.Close();
            clients.Clear();
        }
    }

    /// <summary>Adds the documents of an Extended JSON file shaped { "collection": [ documents ] }.</summary>
    public void Load(string file)
    {
        string db = Path.GetFileNameWithoutExtension(file);
        var root = BsonDocument.Parse(File.ReadAllText(file));
        lock (gate)
        {
            foreach (var element in root)
            {
                var coll = Collection(db + "." + element.Name);
                foreach (var doc in element.Value.AsBsonArray) coll.Add(WithId(doc.AsBsonDocument));
            }
        }
    }

    async Task AcceptLoop(TcpListener l)
    {
        try
        {
            while (true)
            {
                var client = await l.AcceptTcpClientAsync();
                client.NoDelay = true;
                lock (clients) clients.Add(client);
                _ = Serve(client);
            }
        }
        catch (Exception) { } // listener stopped
    }

    async Task Serve(TcpClient client)
    {
        int connectionId = Interlocked.Increment(ref nextConnection);
        var stream = client.GetStream();
        var header = new byte[16];
        try
        {
            while (true)
            {
                await stream.ReadExactlyAsync(header);
                int length = BitConverter.ToInt32(header, 0), requestId = BitConverter.ToInt32(header, 4);
                int opCode = BitConverter.ToInt32(header, 12);
                var body = new byte[length - 16];
                await stream.ReadExactlyAsync(body);
                byte[] reply = Handle(opCode, requestId, body, connectionId);
                if (reply != null) await stream.WriteAsync(reply);
            }
        }
        catch (Exception) { } // the driver closed the connection or an unknown message arrived
        finally
        {
            lock (clients) clients.Remove(client);
            client.Close();
        }
    }

    /// <summary>Runs one message and returns the reply bytes, or null when no reply is due.</summary>
    byte[] Handle(int opCode, int requestId, byte[] body, int connectionId)
    {
        int pos = 4; // both messages start with an int32 of flags
        if (opCode == OpQuery)
        {
            string ns = CString(body, ref pos);
            pos += 8; // numberToSkip, numberToReturn
            var query = ReadDocument(body, ref pos);
            if (query.Contains("$query")) query = query["$query"].AsBsonDocument;
            var result = Run(query, ns.Substring(0, ns.IndexOf('.')), connectionId).ToBson();
            var ms = new MemoryStream();
            var w = new BinaryWriter(ms);
            WriteHeader(w, 16 + 20 + result.Length, requestId, OpReply);
            w.Write(0); // responseFlags
            w.Write(0L); // cursorID
            w.Write(0); // startingFrom
            w.Write(1); // numberReturned
            w.Write(result);
            return ms.ToArray();
        }
        if (opCode == OpMsg)
        {
            uint flags = BitConverter.ToUInt32(body, 0);
            int end = body.Length - ((flags & 1) != 0 ? 4 : 0); // checksum present
            BsonDocument command = null;
            var sequences = new List<(string, BsonArray)>();
            while (pos < end)
            {
                byte kind = body[pos++];
                if (kind == 0)
                {
                    command = ReadDocument(body, ref pos);
                    continue;
                }
                int start = pos, size = BitConverter.ToInt32(body, pos);
                pos += 4;
                string id = CString(body, ref pos);
                var docs = new BsonArray();
                while (pos < start + size) docs.Add(ReadDocument(body, ref pos));
                sequences.Add((id, docs));
            }
            foreach (var (id, docs) in sequences) command[id] = docs;
            var result = Run(command, command.GetValue("$db", "admin").AsString, connectionId).ToBson();
            if ((flags & 2) != 0) return null; // moreToCome: the driver wants no answer
            var ms = new MemoryStream();
            var w = new BinaryWriter(ms);
            WriteHeader(w, 16 + 5 + result.Length, requestId, OpMsg);
            w.Write(0); // flagBits
            w.Write((byte)0);
            w.Write(result);
            return ms.ToArray();
        }
        throw new NotSupportedException($"opCode {opCode}");
    }

    void WriteHeader(BinaryWriter w, int length, int responseTo, int opCode)
    {
        w.Write(length);
        w.Write(Interlocked.Increment(ref nextRequest));
        w.Write(responseTo);
        w.Write(opCode);
    }

    static string CString(byte[] b, ref int pos)
    {
        int end = Array.IndexOf(b, (byte)0, pos);
        string s = System.Text.Encoding.UTF8.GetString(b, pos, end - pos);
        pos = end + 1;
        return s;
    }

    static BsonDocument ReadDocument(byte[] b, ref int pos)
    {
        int length = BitConverter.ToInt32(b, pos);
        var doc = BsonSerializer.Deserialize<BsonDocument>(b[pos..(pos + length)]);
        pos += length;
        return doc;
    }

    /// <summary>Runs a command; failures become MongoDB's error answer { ok: 0, errmsg, code }.</summary>
    public BsonDocument Run(BsonDocument command, string db, int connectionId = 0)
    {
        string name = command.GetElement(0).Name;
        try
        {
            lock (gate) return Execute(name, command, db, connectionId);
        }
        catch (Exception e)
        {
            // Every failure, whatever its cause, is answered with code 2 BadValue, where MongoDB
            // gives each kind of error its own code.
            return Error(e.Message, 2, "BadValue");
        }
    }

    static BsonDocument Error(string message, int code, string codeName) =>
        new BsonDocument { { "ok", 0.0 }, { "errmsg", message }, { "code", code }, { "codeName", codeName } };

    BsonDocument Execute(string name, BsonDocument cmd, string db, int connectionId)
    {
        string ns = cmd[0].IsString ? db + "." + cmd[0].AsString : null;
        switch (name)
        {
            case "hello":
            case "isMaster":
            case "ismaster":
                return new BsonDocument
                {
                    { name == "hello" ? "isWritablePrimary" : "ismaster", true },
                    { "helloOk", true },
                    { "maxBsonObjectSize", 16 * 1024 * 1024 },
                    { "maxMessageSizeBytes", 48000000 },
                    { "maxWriteBatchSize", 100000 },
                    { "localTime", DateTime.UtcNow },
                    { "logicalSessionTimeoutMinutes", 30 },
                    { "connectionId", connectionId },
                    { "minWireVersion", 0 },
                    { "maxWireVersion", 17 },
                    { "readOnly", false },
                    { "ok", 1.0 },
                };
            case "ping":
            case "endSessions":
                return Ok();
            case "buildInfo":
            case "buildinfo":
                return Ok().Add("version", "6.0.0").Add("versionArray", new BsonArray { 6, 0, 0, 0 });
            case "getLastError":
                return Ok().Add("n", 0).Add("err", BsonNull.Value);
            case "find":
                return Find(ns, cmd);
            case "getMore":
                return GetMore(db + "." + cmd["collection"].AsString, cmd);
            case "killCursors":
                // Ids that name no cursor are just left out of the answer; MongoDB lists them
                // under cursorsNotFound, which here stays empty.
                var killed = new BsonArray();
                foreach (var id in cmd["cursors"].AsBsonArray)
                    if (cursors.Remove(id.ToInt64())) killed.Add(id);
                return Ok().Add("cursorsKilled", killed).Add("cursorsNotFound", new BsonArray())
                    .Add("cursorsAlive", new BsonArray()).Add("cursorsUnknown", new BsonArray());
            case "insert":
                var docs = cmd["documents"].AsBsonArray;
                // There is no unique check on _id: a document whose _id already exists is added
                // again, where MongoDB refuses it with a duplicate key error.
                foreach (var doc in docs) Collection(ns).Add(WithId((BsonDocument)doc.DeepClone()));
                return Ok().Add("n", docs.Count);
            case "update":
                return Update(ns, cmd["updates"].AsBsonArray);
            case "delete":
                int n = 0;
                foreach (BsonDocument d in cmd["deletes"].AsBsonArray)
                {
                    var list = Collection(ns);
                    var hits = list.Where(x => Matches(x, d["q"].AsBsonDocument)).ToList();
                    if (d.GetValue("limit", 0).ToInt32() == 1) hits = hits.Take(1).ToList();
                    foreach (var hit in hits) list.Remove(hit);
                    n += hits.Count;
                }
                return Ok().Add("n", n);
            case "drop":
                collections.Remove(ns);
                return Ok();
            default:
                // Any other command, such as aggregate, count or createIndexes, gets
                // CommandNotFound, where MongoDB runs it.
                return Error($"no such command: '{name}'", 59, "CommandNotFound");
        }
    }

    static BsonDocument Ok() => new BsonDocument("ok", 1.0);

    List<BsonDocument> Collection(string ns)
    {
        if (!collections.TryGetValue(ns, out var list)) collections[ns] = list = new List<BsonDocument>();
        return list;
    }

    static BsonDocument WithId(BsonDocument doc)
    {
        if (!doc.Contains("_id")) doc.InsertAt(0, new BsonElement("_id", ObjectId.GenerateNewId()));
        return doc;
    }

    BsonDocument Find(string ns, BsonDocument cmd)
    {
        // The find command's sort and projection are ignored: documents come back whole, in the
        // order the list keeps them, while MongoDB sorts and projects them.
        var filter = cmd.GetValue("filter", new BsonDocument()).AsBsonDocument;
        IEnumerable<BsonDocument> docs = Collection(ns).Where(d => Matches(d, filter));
        docs = docs.Skip(cmd.GetValue("skip", 0).ToInt32());
        long limit = cmd.GetValue("limit", 0).ToInt64();
        bool single = cmd.GetValue("singleBatch", false).ToBoolean() || limit < 0;
        if (limit != 0) docs = docs.Take((int)Math.Abs(limit));
        var queue = new Queue<BsonDocument>(docs.Select(d => (BsonDocument)d.DeepClone()));
        return Batch(ns, queue, cmd, "firstBatch", single, 0);
    }

    BsonDocument GetMore(string ns, BsonDocument cmd)
    {
        long id = cmd["getMore"].ToInt64();
        if (!cursors.Remove(id, out var cursor)) return Error($"cursor id {id} not found", 43, "CursorNotFound");
        return Batch(cursor.ns, cursor.docs, cmd, "nextBatch", false, id);
    }

    /// <summary>Answers up to batchSize documents; the rest stays behind a cursor for getMore.</summary>
    BsonDocument Batch(string ns, Queue<BsonDocument> docs, BsonDocument cmd, string field, bool single, long id)
    {
        // Without batchSize every remaining document goes into one batch, while MongoDB puts at
        // most 101 in a first batch and caps each batch at 16 MB.
        int size = cmd.Contains("batchSize") ? cmd["batchSize"].ToInt32() : int.MaxValue;
        var batch = new BsonArray();
        while (docs.Count > 0 && batch.Count < size) batch.Add(docs.Dequeue());
        if (docs.Count == 0 || single) id = 0;
        else
        {
            if (id == 0) id = nextCursor++;
            cursors[id] = (ns, docs);
        }
        return new BsonDocument { { "cursor", new BsonDocument { { field, batch }, { "id", id }, { "ns", ns } } }, { "ok", 1.0 } };
    }

    BsonDocument Update(string ns, BsonArray updates)
    {
        int n = 0, modified = 0;
        var upserted = new BsonArray();
        var list = Collection(ns);
        for (int i = 0; i < updates.Count; i++)
        {
            var u = updates[i].AsBsonDocument;
            var query = u["q"].AsBsonDocument;
            var spec = u["u"].AsBsonDocument;
            var hits = list.Where(d => Matches(d, query)).ToList();
            if (!u.GetValue("multi", false).ToBoolean()) hits = hits.Take(1).ToList();
            foreach (var old in hits)
            {
                var doc = Apply(old, spec);
                if (!doc.Equals(old)) modified++;
                list[list.IndexOf(old)] = doc;
                n++;
            }
            if (hits.Count == 0 && u.GetValue("upsert", false).ToBoolean())
            {
                // A replacement keeps only its own fields; operators start from the query's equalities.
                var seed = new BsonDocument();
                if (IsOperators(spec))
                    foreach (var e in query)
                        if (!e.Name.StartsWith('$') && !IsOperators(e.Value)) Set(seed, e.Name, e.Value);
                if (!IsOperators(spec) && query.Contains("_id") && !IsOperators(query["_id"])) seed["_id"] = query["_id"];
                var doc = WithId(Apply(seed, spec));
                list.Add(doc);
                upserted.Add(new BsonDocument { { "index", i }, { "_id", doc["_id"] } });
                n++;
            }
        }
        var result = Ok().Add("n", n).Add("nModified", modified);
        if (upserted.Count > 0) result["upserted"] = upserted;
        return result;
    }

    static bool IsOperators(BsonValue v) =>
        v is BsonDocument d && d.ElementCount > 0 && d.GetElement(0).Name.StartsWith('$');

    /// <summary>A replacement takes the old _id; $set and $unset change a copy of the old document.</summary>
    static BsonDocument Apply(BsonDocument old, BsonDocument spec)
    {
        if (!IsOperators(spec))
        {
            var doc = (BsonDocument)spec.DeepClone();
            // A replacement always keeps the old _id and drops any other _id it carries, where
            // MongoDB rejects a replacement that would change _id.
            if (old.Contains("_id")) doc.Remove("_id");
            if (old.Contains("_id")) doc.InsertAt(0, new BsonElement("_id", old["_id"]));
            return doc;
        }
        var copy = (BsonDocument)old.DeepClone();
        foreach (var op in spec)
        {
            foreach (var e in op.Value.AsBsonDocument)
            {
                // Only $set and $unset are known; any other operator, $inc or $setOnInsert among
                // them, throws and Run answers BadValue, where MongoDB applies it.
                if (op.Name == "$set") Set(copy, e.Name, e.Value);
                else if (op.Name == "$unset") Parent(copy, e.Name, out string last)?.Remove(last);
                else throw new NotSupportedException($"unknown update operator {op.Name}");
            }
        }
        return copy;
    }

    static void Set(BsonDocument doc, string path, BsonValue value)
    {
        var parent = Parent(doc, path, out string last, create: true);
        parent[last] = value;
    }

    static BsonDocument Parent(BsonDocument doc, string path, out string last, bool create = false)
    {
        var parts = path.Split('.');
        last = parts[^1];
        for (int i = 0; i < parts.Length - 1; i++)
        {
            if (!doc.TryGetValue(parts[i], out var next) || !next.IsBsonDocument)
            {
                if (!create) return null;
                doc[parts[i]] = next = new BsonDocument();
            }
            doc = next.AsBsonDocument;
        }
        return doc;
    }

    /// <summary>Equality on (dotted) fields, $eq, $ne, $in, $and and $or.</summary>
    public static bool Matches(BsonDocument doc, BsonDocument filter)
    {
        foreach (var e in filter)
        {
            // A top-level operator other than $and and $or, such as $nor or $expr, is looked up as
            // a field name instead, where MongoDB evaluates the operator.
            bool ok = e.Name switch
            {
                "$and" => e.Value.AsBsonArray.All(f => Matches(doc, f.AsBsonDocument)),
                "$or" => e.Value.AsBsonArray.Any(f => Matches(doc, f.AsBsonDocument)),
                _ => FieldMatches(Lookup(doc, e.Name), e.Value),
            };
            if (!ok) return false;
        }
        return true;
    }

    static bool FieldMatches(BsonValue field, BsonValue condition)
    {
        if (!IsOperators(condition)) return Equal(field, condition);
        foreach (var op in condition.AsBsonDocument)
        {
            // Field operators other than $eq, $ne and $in, such as $gt or $exists, throw, so the
            // command gets BadValue instead of MongoDB's answer.
            bool ok = op.Name switch
            {
                "$eq" => Equal(field, op.Value),
                "$ne" => !Equal(field, op.Value),
                "$in" => op.Value.AsBsonArray.Any(v => Equal(field, v)),
                _ => throw new NotSupportedException($"unknown operator {op.Name}"),
            };
            if (!ok) return false;
        }
        return true;
    }

    static BsonValue Lookup(BsonValue value, string path)
    {
        // Only a numeric part descends into an array, so "items.name" on an array of documents
        // yields null, where MongoDB matches it against each element's name.
        foreach (var part in path.Split('.'))
        {
            if (value is BsonDocument d) value = d.TryGetValue(part, out var v) ? v : null;
            else if (value is BsonArray a && int.TryParse(part, out int i) && i < a.Count) value = a[i];
            else return null;
        }
        return value;
    }

    /// <summary>Numbers compare by value across int/long/double; an array matches if an element does.</summary>
    static bool Equal(BsonValue field, BsonValue value)
    {
        if (field == null) return value.IsBsonNull;
        if (field is BsonArray a && !(value is BsonArray) && a.Any(x => Same(x, value))) return true;
        return Same(field, value);
    }

    static bool Same(BsonValue a, BsonValue b) => a.IsNumeric && b.IsNumeric ? a.ToDouble() == b.ToDouble() : a.Equals(b);
}
