// Stand-in for the head office's Sync Gateway: the documents of one store, each with a sequence number.
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace SyncGatewayStandIn;

/// <summary>
/// The seed documents (read once from the seed file, numbered 1..n in file order) overlaid with the
/// documents stores have pushed, which are kept with their sequence numbers in a separate working
/// file so the seed stays untouched.
/// </summary>
public sealed class DocumentStore
{
    private sealed class Entry
    {
        public long Seq;
        public string? Origin;   // client that pushed the current version; null for seed documents
        public JsonObject Body = new();
        public bool Pushed;
    }

    private readonly object _lock = new();
    private readonly Dictionary<string, Entry> _docs = new(StringComparer.Ordinal);
    private readonly string _pushedFile;
    private long _lastSeq;

    private DocumentStore(string pushedFile) => _pushedFile = pushedFile;

    public static DocumentStore Load(string seedFile, string pushedFile, TextWriter log)
    {
        var store = new DocumentStore(pushedFile);
        if (File.Exists(seedFile))
        {
            foreach (var (id, body) in JsonNode.Parse(File.ReadAllText(seedFile))!.AsObject())
                store._docs[id] = new Entry { Seq = ++store._lastSeq, Body = (JsonObject)body!.DeepClone() };
            log.WriteLine($"Seed: {store._docs.Count} document(s) from {seedFile}");
        }
        else
        {
            log.WriteLine($"Seed: {seedFile} not found, starting with no seed documents");
        }

        if (File.Exists(pushedFile))
        {
            // { "last_seq": N, "docs": { "<id>": { "seq": s, "origin": "...", "doc": { ... } } } }
            var saved = JsonNode.Parse(File.ReadAllText(pushedFile))!;
            var docs = saved["docs"]!.AsObject();
            foreach (var (id, node) in docs)
            {
                store._docs[id] = new Entry
                {
                    Seq = node!["seq"]!.GetValue<long>(),
                    Origin = node["origin"]?.GetValue<string>(),
                    Body = (JsonObject)node["doc"]!.DeepClone(),
                    Pushed = true,
                };
            }
            store._lastSeq = Math.Max(store._lastSeq, saved["last_seq"]!.GetValue<long>());
            log.WriteLine($"Pushed: {docs.Count} document(s) from {pushedFile}");
        }
        log.WriteLine($"Pushed documents are kept in {pushedFile}");
        return store;
    }

    /// <summary>Documents with seq &gt; since, in seq order, leaving out those whose current version
    /// <paramref name="client"/> pushed itself; also the gateway's last sequence, the client's next
    /// checkpoint.</summary>
    public (List<(string Id, long Seq, JsonObject Body)> Changes, long LastSeq) ChangesSince(long since, string? client)
    {
        lock (_lock)
        {
            var changes = _docs
                .Where(d => d.Value.Seq > since && (client == null || d.Value.Origin != client))
                .OrderBy(d => d.Value.Seq)
                .Select(d => (d.Key, d.Value.Seq, (JsonObject)d.Value.Body.DeepClone()))
                .ToList();
            return (changes, _lastSeq);
        }
    }

    /// <summary>Stores pushed documents; a document whose body is unchanged keeps its seq and origin.
    /// Pushed documents are then written to the working file.</summary>
    public (List<(string Id, long Seq, bool Changed)> Saved, long LastSeq) Save(IEnumerable<(string Id, JsonObject Body)> docs, string? client)
    {
        lock (_lock)
        {
            var saved = new List<(string, long, bool)>();
            var changed = false;
            foreach (var (id, body) in docs)
            {
                if (_docs.TryGetValue(id, out var existing) && JsonNode.DeepEquals(existing.Body, body))
                {
                    saved.Add((id, existing.Seq, false));
                    continue;
                }
                var entry = new Entry { Seq = ++_lastSeq, Origin = client, Body = (JsonObject)body.DeepClone(), Pushed = true };
                _docs[id] = entry;
                saved.Add((id, entry.Seq, true));
                changed = true;
            }
            if (changed) WritePushedFile();
            return (saved, _lastSeq);
        }
    }

    private void WritePushedFile()
    {
        var docs = new JsonObject();
        foreach (var (id, entry) in _docs.Where(d => d.Value.Pushed).OrderBy(d => d.Value.Seq))
            docs[id] = new JsonObject { ["seq"] = entry.Seq, ["origin"] = entry.Origin, ["doc"] = entry.Body.DeepClone() };
        var file = new JsonObject { ["last_seq"] = _lastSeq, ["docs"] = docs };

        Directory.CreateDirectory(Path.GetDirectoryName(_pushedFile)!);
        var temp = _pushedFile + ".tmp";
        File.WriteAllText(temp, file.ToJsonString(new JsonSerializerOptions { WriteIndented = true, Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping }));
        File.Move(temp, _pushedFile, overwrite: true);
    }
}
