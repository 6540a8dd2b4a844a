// Replacement of the Couchbase.Lite library for this project: replication of one collection with the head office's Sync Gateway (stand-in: stubs/SyncGateway).
//
// Protocol: plain HTTP on the host and port of the ws:// URL, under the database's path:
//   GET  /{db}/_changes?since=N&client=C   -> { "results": [ { "id", "seq", "doc" } ], "last_seq": M }
//   POST /{db}/_bulk_docs  { "client": C, "docs": [ { "id", "doc" } ] }  -> { "results": [ { "id", "seq" } ], "last_seq": M }
// One pass: push local changes since the push checkpoint, pull remote changes since the pull
// checkpoint, and, if anything was pulled, push once more (which only moves the push checkpoint past
// the pulled documents, unless the app saved something meanwhile). Continuous: a pass every 1.5 s
// until Stop(); after a failure the wait grows 2, 4, 8 s... up to 15 s, and the pass is retried.
// No ping-pong: a document saved from a pull is not pushed back (its local sequence is remembered),
// and the gateway does not return to client C what C pushed. Checkpoints (client id, push and pull
// sequences) are kept in memory and in {database folder}/replication_checkpoint.json.
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Couchbase.Lite.Sync
{
    public sealed class Replicator
    {
        private static readonly TimeSpan PollInterval = TimeSpan.FromSeconds(1.5);
        private static readonly TimeSpan MaxRetryDelay = TimeSpan.FromSeconds(15);
        private static readonly TimeSpan RequestTimeout = TimeSpan.FromSeconds(10);
        private static readonly TimeSpan StopTimeout = TimeSpan.FromSeconds(15);

        private readonly Collection _collection;
        private readonly Uri _remote;              // http://host:port/{db}/
        private readonly string _checkpointFile;

        // Used by the replication loop only.
        private readonly HashSet<long> _pulledLocalSequences = new();
        private Checkpoint? _checkpoint;

        private CancellationTokenSource? _cancel;
        private Task? _loop;

        public Replicator(ReplicatorConfiguration config)
        {
            _collection = config.Collection!;
            var url = ((URLEndpoint)config.Target).Url;
            _remote = new UriBuilder(url) { Scheme = "http", Path = url.AbsolutePath.TrimEnd('/') + "/" }.Uri;
            _checkpointFile = Path.Combine(_collection.Database.Path, "replication_checkpoint.json");
        }

        /// <summary>Starts replicating in the background; returns at once.</summary>
        public void Start()
        {
            _cancel = new CancellationTokenSource();
            var token = _cancel.Token;
            _loop = Task.Run(() => RunAsync(token));
        }

        /// <summary>Stops replicating and waits (a few seconds at most) for the loop to end, so that
        /// the database can be closed right after.</summary>
        public void Stop()
        {
            _cancel?.Cancel();
            _loop?.Wait(StopTimeout);
        }

        private async Task RunAsync(CancellationToken stop)
        {
            using var http = new HttpClient { Timeout = RequestTimeout };
            _checkpoint ??= LoadCheckpoint();
            var failures = 0;

            while (!stop.IsCancellationRequested)
            {
                var wait = PollInterval;
                try
                {
                    await PassAsync(http, _checkpoint, stop);
                    failures = 0;
                }
                catch (OperationCanceledException) when (stop.IsCancellationRequested)
                {
                    break;
                }
                catch (Exception)
                {
                    // Unreachable gateway, HTTP error, bad answer, closed database...: retry later.
                    failures++;
                    wait = TimeSpan.FromSeconds(Math.Min(MaxRetryDelay.TotalSeconds, Math.Pow(2, failures)));
                }

                try { await Task.Delay(wait, stop); }
                catch (OperationCanceledException) { break; }
            }
        }

        private async Task PassAsync(HttpClient http, Checkpoint checkpoint, CancellationToken stop)
        {
            await PushAsync(http, checkpoint, stop);
            if (await PullAsync(http, checkpoint, stop) > 0)
                await PushAsync(http, checkpoint, stop);
            SaveCheckpoint(checkpoint);
        }

        /// <summary>Sends the documents changed locally since the push checkpoint, leaving out those
        /// that were saved by a pull.</summary>
        private async Task PushAsync(HttpClient http, Checkpoint checkpoint, CancellationToken stop)
        {
            var changes = _collection.ChangesSince(checkpoint.Pushed);
            if (changes.Count == 0) return;

            var local = changes.Where(c => !_pulledLocalSequences.Contains(c.Sequence)).ToList();
            if (local.Count > 0)
            {
                var docs = new JArray();
                foreach (var (id, _, body) in local)
                    docs.Add(new JObject { ["id"] = id, ["doc"] = JObject.FromObject(body) });
                var payload = new JObject { ["client"] = checkpoint.Client, ["docs"] = docs };
                using var content = new StringContent(payload.ToString(Formatting.None), Encoding.UTF8, "application/json");
                using var response = await http.PostAsync(new Uri(_remote, "_bulk_docs"), content, stop);
                response.EnsureSuccessStatusCode();
            }

            checkpoint.Pushed = changes.Max(c => c.Sequence);
            _pulledLocalSequences.RemoveWhere(s => s <= checkpoint.Pushed);
        }

        /// <summary>Saves the documents changed on the gateway since the pull checkpoint; returns how
        /// many were saved.</summary>
        private async Task<int> PullAsync(HttpClient http, Checkpoint checkpoint, CancellationToken stop)
        {
            var url = new Uri(_remote, $"_changes?since={checkpoint.Pulled}&client={Uri.EscapeDataString(checkpoint.Client)}");
            using var response = await http.GetAsync(url, stop);
            response.EnsureSuccessStatusCode();
            var answer = Collection.ParseLine(await response.Content.ReadAsStringAsync(stop));

            var results = (JArray)answer["results"]!;
            foreach (var result in results)
            {
                var body = (Dictionary<string, object?>)Values.Plain(result["doc"])!;
                _pulledLocalSequences.Add(_collection.SaveRemote((string)result["id"]!, body));
            }

            checkpoint.Pulled = (long)answer["last_seq"]!;
            return results.Count;
        }

        // ---- checkpoint ----

        private sealed class Checkpoint
        {
            public string Remote = "";
            public string Client = "";
            public long Pushed;
            public long Pulled;
            public string Saved = "";   // what the file holds, to write it only on change
        }

        private Checkpoint LoadCheckpoint()
        {
            var checkpoint = new Checkpoint { Remote = _remote.ToString() };
            if (File.Exists(_checkpointFile))
            {
                var saved = Collection.ParseLine(File.ReadAllText(_checkpointFile));
                checkpoint.Client = (string)saved["client"]!;
                if ((string?)saved["remote"] == checkpoint.Remote)
                {
                    checkpoint.Pushed = (long)saved["pushed"]!;
                    checkpoint.Pulled = (long)saved["pulled"]!;
                }
            }
            if (checkpoint.Client.Length == 0) checkpoint.Client = Guid.NewGuid().ToString("N");
            return checkpoint;
        }

        private void SaveCheckpoint(Checkpoint checkpoint)
        {
            var text = new JObject
            {
                ["remote"] = checkpoint.Remote,
                ["client"] = checkpoint.Client,
                ["pushed"] = checkpoint.Pushed,
                ["pulled"] = checkpoint.Pulled,
            }.ToString(Formatting.Indented);
            if (text == checkpoint.Saved) return;
            var temp = _checkpointFile + ".tmp";
            File.WriteAllText(temp, text);
            File.Move(temp, _checkpointFile, overwrite: true);
            checkpoint.Saved = text;
        }
    }
}
