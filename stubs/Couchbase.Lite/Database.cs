// Replacement of the Couchbase.Lite library for this project, written from its callers in src/.
// Storage: every document lives in memory; each save is appended as one JSON line to
// {Directory}/{name}.cblite2/db.jsonl ({"id","seq","body"}).
// Opening replays the log; Close() rewrites it compactly (the store stays usable afterwards).
using Couchbase.Lite.Query;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Couchbase.Lite
{
    public class CouchbaseLiteException : Exception
    {
        public CouchbaseLiteException(string message) : base(message) { }
    }

    public class DatabaseConfiguration
    {
        public string? Directory { get; set; }
    }

    public class Database
    {
        private readonly Collection _collection;

        public string Name { get; }
        public string Path { get; }

        public Database(string name, DatabaseConfiguration? config = null)
        {
            Name = name;
            var dir = string.IsNullOrEmpty(config?.Directory) ? AppContext.BaseDirectory : config!.Directory!;
            Path = System.IO.Path.GetFullPath(System.IO.Path.Combine(dir, name + ".cblite2"));
            System.IO.Directory.CreateDirectory(Path);
            _collection = new Collection(this, System.IO.Path.Combine(Path, "db.jsonl"));
        }

        public Collection GetDefaultCollection() => _collection;

        /// <summary>
        /// Couchbase Lite refuses further operations on a closed database. This Close only compacts
        /// the log and releases the writer, so the same object goes on reading and saving
        /// documents, and the next save reopens the log file.
        /// </summary>
        public void Close() => _collection.Close();
    }

    public class Collection
    {
        private sealed record Entry(long Sequence, Dictionary<string, object?> Body);

        private readonly object _lock = new();
        private readonly string _file;
        private readonly Dictionary<string, Entry> _docs = new();
        private readonly Dictionary<string, IIndex> _indexes = new();
        private StreamWriter? _log;
        private long _lastSequence;

        public Database Database { get; }

        internal Collection(Database db, string file)
        {
            Database = db;
            _file = file;
            if (File.Exists(file))
            {
                foreach (var line in File.ReadLines(file))
                {
                    if (string.IsNullOrWhiteSpace(line)) continue;
                    JObject rec;
                    try { rec = ParseLine(line); } catch (JsonException) { continue; } // torn last line
                    var seq = (long)rec["seq"]!;
                    _lastSequence = Math.Max(_lastSequence, seq);
                    if (rec["id"] == null) continue; // header line carrying the last sequence
                    _docs[(string)rec["id"]!] = new Entry(seq, (Dictionary<string, object?>)Values.Plain(rec["body"])!);
                }
            }
            // Full-text indexes outlive a restart, as the documents do (value indexes change no result).
            if (File.Exists(IndexFile))
                foreach (var (name, paths) in JObject.Parse(File.ReadAllText(IndexFile)))
                    _indexes[name] = new FullTextIndex(paths!.Select(p => FullTextIndexItem.Property((string)p!)));
        }

        private string IndexFile => Path.Combine(Path.GetDirectoryName(_file)!, "fulltext_indexes.json");

        // ---- documents ----

        public Document? GetDocument(string id)
        {
            lock (_lock)
                return _docs.TryGetValue(id, out var e)
                    ? new Document(id, (Dictionary<string, object?>)Values.Plain(e.Body)!) { Sequence = e.Sequence }
                    : null;
        }

        public void Save(MutableDocument document)
        {
            lock (_lock) document.Sequence = Put(document.Id, (Dictionary<string, object?>)Values.Plain(document.Data)!);
        }

        // ---- queries and indexes ----

        public IQuery CreateQuery(string sql) => new SqlQuery(this, sql);

        public void CreateIndex(string name, IIndex config)
        {
            lock (_lock)
            {
                _indexes[name] = config;
                if (config is FullTextIndex)
                    File.WriteAllText(IndexFile, new JObject(_indexes.Where(i => i.Value is FullTextIndex)
                        .Select(i => new JProperty(i.Key, new JArray(((FullTextIndex)i.Value).Paths)))).ToString());
            }
        }

        internal IIndex? GetIndex(string name)
        {
            lock (_lock) return _indexes.GetValueOrDefault(name);
        }

        /// Stored bodies are never changed in place (a save replaces them), so a query can read this
        /// snapshot without holding the lock.
        internal List<(string Id, Dictionary<string, object?> Body)> Snapshot()
        {
            lock (_lock) return _docs.Select(kv => (kv.Key, kv.Value.Body)).ToList();
        }

        // ---- replicator hooks ----

        internal long LastSequence { get { lock (_lock) return _lastSequence; } }

        internal List<(string Id, long Sequence, Dictionary<string, object?> Body)> ChangesSince(long sequence)
        {
            lock (_lock)
                return _docs.Where(kv => kv.Value.Sequence > sequence)
                    .OrderBy(kv => kv.Value.Sequence)
                    .Select(kv => (kv.Key, kv.Value.Sequence, (Dictionary<string, object?>)Values.Plain(kv.Value.Body)!))
                    .ToList();
        }

        internal long SaveRemote(string id, Dictionary<string, object?> body)
        {
            lock (_lock) return Put(id, (Dictionary<string, object?>)Values.Plain(body)!);
        }

        // ---- storage ----

        private long Put(string id, Dictionary<string, object?> body)
        {
            var seq = ++_lastSequence;
            _docs[id] = new Entry(seq, body);
            Append(new JObject { ["id"] = id, ["seq"] = seq, ["body"] = JObject.FromObject(body) });
            return seq;
        }

        private void Append(JObject rec)
        {
            _log ??= new StreamWriter(_file, append: true);
            _log.WriteLine(rec.ToString(Formatting.None));
            _log.Flush();
        }

        private void Compact()
        {
            _log?.Dispose();
            _log = null;
            var tmp = _file + ".tmp";
            using (var w = new StreamWriter(tmp, append: false))
            {
                w.WriteLine(new JObject { ["seq"] = _lastSequence }.ToString(Formatting.None));
                foreach (var (id, e) in _docs.OrderBy(kv => kv.Value.Sequence))
                    w.WriteLine(new JObject { ["id"] = id, ["seq"] = e.Sequence, ["body"] = JObject.FromObject(e.Body) }.ToString(Formatting.None));
            }
            File.Move(tmp, _file, overwrite: true);
        }

        internal static JObject ParseLine(string line)
        {
            using var reader = new JsonTextReader(new StringReader(line)) { DateParseHandling = DateParseHandling.None };
            return JObject.Load(reader);
        }

        internal void Close()
        {
            lock (_lock)
            {
                Compact();
                _log?.Dispose();
                _log = null;
            }
        }
    }
}
