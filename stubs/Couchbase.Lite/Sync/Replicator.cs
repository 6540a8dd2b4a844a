// Replacement of the Couchbase.Lite library for this project: replication of one collection with the head office's Sync Gateway (stand-in: stubs/SyncGateway).
//
// Protocol: plain HTTP on the host and port of the ws:// URL (ws -> http, wss -> https), under the database's path:
//   GET  /{db}/_changes?since=N&client=C   -> { "results": [ { "id", "seq", "doc" } ], "last_seq": M }
//   POST /{db}/_bulk_docs  { "client": C, "docs": [ { "id", "doc" } ] }  -> { "results": [ { "id", "seq" } ], "last_seq": M }
// One pass: push local changes since the push checkpoint, pull remote changes since the pull
// checkpoint, and, if anything was pulled, push once more (which only moves the push checkpoint past
// the pulled documents, unless the app saved something meanwhile). Continuous: a pass every 1.5 s
// until Stop(); after a failure the wait grows 2, 4, 8 s... up to 15 s, and the pass is retried.
// No ping-pong: a document saved from a pull is not pushed back (its local sequence is remembered),
// and the gateway does not return to client C what C pushed. Checkpoints (client id, push and pull
// sequences) are kept in memory and in {database folder}/replication_checkpoint.json.
// Deletions are not replicated.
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

        private readonly object _lock = new();
        private readonly List<EventHandler<ReplicatorStatusChangedEventArgs>> _listeners = new();
        private readonly Collection _collection;
        private readonly Uri _remote;              // http(s)://host:port/{db}/
        private readonly bool _continuous;
        private readonly string _checkpointFile;

        // Used by the replication loop only (one loop at a time).
        private readonly HashSet<long> _pulledLocalSequences = new();
        private Checkpoint? _checkpoint;
        private ReplicatorStatus _status = new(ReplicatorActivityLevel.Stopped, null);

        private CancellationTokenSource? _cancel;
        private Task? _loop;

        public Replicator(ReplicatorConfiguration config)
        {
            ArgumentNullException.ThrowIfNull(config);
            _collection = config.Collection
                ?? throw new ArgumentException("The configuration names no collection (AddCollection).", nameof(config));
            if (config.Target is not URLEndpoint endpoint)
                throw new ArgumentException("This replacement replicates with a URLEndpoint only.", nameof(config));

            var http = new UriBuilder(endpoint.Url) { Scheme = endpoint.Url.Scheme == "wss" ? "https" : "http" };
            if (endpoint.Url.IsDefaultPort) http.Port = -1;
            http.Path = http.Path.TrimEnd('/') + "/";
            http.Query = "";
            _remote = http.Uri;
            _continuous = config.Continuous;
            _checkpointFile = Path.Combine(_collection.Database.Path, "replication_checkpoint.json");
        }

        /// <summary>Calls <paramref name="handler"/> on each status change, on the replicator's thread.</summary>
        public void AddChangeListener(EventHandler<ReplicatorStatusChangedEventArgs> handler)
        {
            ArgumentNullException.ThrowIfNull(handler);
            lock (_lock) _listeners.Add(handler);
        }

        /// <summary>Starts replicating in the background; returns at once. No-op while running.</summary>
        public void Start()
        {
            lock (_lock)
            {
                if (_loop is { IsCompleted: false }) return;
                _cancel = new CancellationTokenSource();
                var token = _cancel.Token;
                _loop = Task.Run(() => RunAsync(token));
            }
        }

        /// <summary>Stops replicating and waits (a few seconds at most) for the loop to end, so that
        /// the database can be closed right after.</summary>
        public void Stop()
        {
            Task? loop;
            lock (_lock)
            {
                if (_cancel == null) return;
                _cancel.Cancel();
                _cancel = null;
                loop = _loop;
            }
            loop?.Wait(StopTimeout);
        }

        private async Task RunAsync(CancellationToken stop)
        {
            using var http = new HttpClient { Timeout = RequestTimeout };
            _checkpoint ??= LoadCheckpoint();
            Exception? lastError = null;
            var failures = 0;
            Notify(ReplicatorActivityLevel.Connecting, null);

            while (!stop.IsCancellationRequested)
            {
                var wait = PollInterval;
                try
                {
                    await PassAsync(http, _checkpoint, stop);
                    failures = 0;
                    lastError = null;
                    Notify(ReplicatorActivityLevel.Idle, null);
                    if (!_continuous) break;
                }
                catch (OperationCanceledException) when (stop.IsCancellationRequested)
                {
                    break;
                }
                catch (Exception ex)
                {
                    // Unreachable gateway, HTTP error, bad answer, closed database...: report and retry.
                    failures++;
                    lastError = ex;
                    Notify(ReplicatorActivityLevel.Offline, ex);
                    if (!_continuous) break;
                    wait = TimeSpan.FromSeconds(Math.Min(MaxRetryDelay.TotalSeconds, Math.Pow(2, failures)));
                }

                try { await Task.Delay(wait, stop); }
                catch (OperationCanceledException) { break; }
            }

            Notify(ReplicatorActivityLevel.Stopped, _continuous ? null : lastError);
        }

        private async Task PassAsync(HttpClient http, Checkpoint checkpoint, CancellationToken stop)
        {
            await PushAsync(http, checkpoint, stop);
            if (await PullAsync(http, checkpoint, stop) > 0)
                await PushAsync(http, checkpoint, stop);
            SaveCheckpoint(checkpoint);
        }

        /// <summary>Sends the documents changed locally since the push checkpoint, leaving out those
        /// that were saved by a pull; returns how many were sent.</summary>
        private async Task<int> PushAsync(HttpClient http, Checkpoint checkpoint, CancellationToken stop)
        {
            var changes = _collection.ChangesSince(checkpoint.Pushed);
            if (changes.Count == 0) return 0;

            var local = changes.Where(c => !_pulledLocalSequences.Contains(c.Sequence)).ToList();
            if (local.Count > 0)
            {
                Notify(ReplicatorActivityLevel.Busy, null);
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
            return local.Count;
        }

        /// <summary>Saves the documents changed on the gateway since the pull checkpoint; returns how
        /// many were saved.</summary>
        private async Task<int> PullAsync(HttpClient http, Checkpoint checkpoint, CancellationToken stop)
        {
            var url = new Uri(_remote, $"_changes?since={checkpoint.Pulled}&client={Uri.EscapeDataString(checkpoint.Client)}");
            using var response = await http.GetAsync(url, stop);
            response.EnsureSuccessStatusCode();
            var answer = ParseObject(await response.Content.ReadAsStringAsync(stop));
            var lastSeq = answer["last_seq"]?.Value<long>()
                ?? throw new InvalidDataException($"{url}: the answer has no last_seq");

            if (lastSeq < checkpoint.Pulled)
            {
                // The gateway's data was reset: pull everything again on the next pass.
                checkpoint.Pulled = 0;
                return 0;
            }

            var results = answer["results"] as JArray ?? new JArray();
            if (results.Count > 0) Notify(ReplicatorActivityLevel.Busy, null);
            foreach (var result in results)
            {
                var id = result["id"]?.Value<string>();
                if (string.IsNullOrEmpty(id) || result["doc"] is not JObject doc)
                    throw new InvalidDataException($"{url}: a result lacks \"id\" or \"doc\"");
                var localSequence = _collection.SaveRemote(id, (Dictionary<string, object?>)Plain(doc)!);
                _pulledLocalSequences.Add(localSequence);
            }

            checkpoint.Pulled = lastSeq;
            return results.Count;
        }

        private void Notify(ReplicatorActivityLevel activity, Exception? error)
        {
            // Every error is reported; otherwise only changes of activity.
            if (error == null && _status.Error == null && _status.Activity == activity) return;
            _status = new ReplicatorStatus(activity, error);

            EventHandler<ReplicatorStatusChangedEventArgs>[] listeners;
            lock (_lock) listeners = _listeners.ToArray();
            var args = new ReplicatorStatusChangedEventArgs(_status);
            foreach (var listener in listeners)
            {
                try { listener(this, args); }
                catch (Exception) { /* a failing listener must not stop replication */ }
            }
        }

        // ---- JSON ----

        private static JObject ParseObject(string json)
        {
            using var reader = new JsonTextReader(new StringReader(json))
            {
                DateParseHandling = DateParseHandling.None,
                FloatParseHandling = FloatParseHandling.Double,
            };
            return JObject.Load(reader);
        }

        /// <summary>JSON to plain values: Dictionary, List, string, long, double, bool, null.</summary>
        private static object? Plain(JToken token) => token switch
        {
            JObject o => o.Properties().ToDictionary(p => p.Name, p => Plain(p.Value)),
            JArray a => a.Select(Plain).ToList(),
            JValue { Type: JTokenType.Integer, Value: long l } => l,
            JValue { Type: JTokenType.Integer, Value: System.Numerics.BigInteger b } => (double)b,
            JValue { Type: JTokenType.Float } v => Convert.ToDouble(v.Value),
            JValue { Type: JTokenType.Boolean } v => (bool)v.Value!,
            JValue { Type: JTokenType.Null or JTokenType.Undefined } => null,
            JValue v => Convert.ToString(v.Value, System.Globalization.CultureInfo.InvariantCulture),
            _ => token.ToString(),
        };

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
            try
            {
                if (File.Exists(_checkpointFile))
                {
                    var saved = ParseObject(File.ReadAllText(_checkpointFile));
                    checkpoint.Client = saved["client"]?.Value<string>() ?? "";
                    if (saved["remote"]?.Value<string>() == checkpoint.Remote)
                    {
                        checkpoint.Pushed = saved["pushed"]?.Value<long>() ?? 0;
                        checkpoint.Pulled = saved["pulled"]?.Value<long>() ?? 0;
                    }
                }
            }
            catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or JsonException or FormatException or InvalidCastException)
            {
                // Unreadable checkpoint: replicate from the start (pulls are idempotent; the gateway
                // ignores pushed documents it already has unchanged).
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
            try
            {
                var temp = _checkpointFile + ".tmp";
                File.WriteAllText(temp, text);
                File.Move(temp, _checkpointFile, overwrite: true);
                checkpoint.Saved = text;
            }
            catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
            {
                // The checkpoint stays in memory; the file is written again after the next pass.
            }
        }
    }
}
