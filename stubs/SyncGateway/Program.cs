// Stand-in for the head office's Sync Gateway: a plain HTTP server that the replicator of stubs/Couchbase.Lite talks to.
//
// Start: dotnet run --project stubs/SyncGateway [-- SEED_FILE [PUSHED_FILE]]
//   SEED_FILE   (or env SYNC_GATEWAY_SEED)   default stubs/SyncGateway/store_data.json; shape { "<doc id>": { ...fields... }, ... }
//   PUSHED_FILE (or env SYNC_GATEWAY_PUSHED) default data/pushed_data.json in the seed file's folder (git-ignored)
//
// Protocol (any database name; the gateway serves one store):
//   GET  /{db}/_changes?since=N&client=C  -> { "results": [ { "id", "seq", "doc" } ], "last_seq": M }
//        documents with seq > N, except those whose current version client C itself pushed.
//   POST /{db}/_bulk_docs  { "client": C, "docs": [ { "id", "doc" } ] }  -> { "results": [ { "id", "seq" } ], "last_seq": M }
//        a document whose body is unchanged keeps its seq.
using System.Reflection;
using System.Text.Json.Nodes;
using SyncGatewayStandIn;

var projectDirectory = typeof(DocumentStore).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>()
    .FirstOrDefault(a => a.Key == "ProjectDirectory")?.Value ?? AppContext.BaseDirectory;

string? FromArgsOrEnv(int index, string variable)
{
    var positional = args.Where(a => !a.StartsWith("--")).ToArray();
    if (positional.Length > index) return Path.GetFullPath(positional[index]);
    var value = Environment.GetEnvironmentVariable(variable);
    return string.IsNullOrWhiteSpace(value) ? null : Path.GetFullPath(value);
}

var seedFile = FromArgsOrEnv(0, "SYNC_GATEWAY_SEED") ?? Path.Combine(projectDirectory, "store_data.json");
var pushedFile = FromArgsOrEnv(1, "SYNC_GATEWAY_PUSHED")
    ?? Path.Combine(Path.GetDirectoryName(seedFile)!, "data", "pushed_data.json");

var store = DocumentStore.Load(seedFile, pushedFile, Console.Out);

var builder = WebApplication.CreateSlimBuilder();
builder.WebHost.UseUrls("http://127.0.0.1:4984");
builder.Logging.SetMinimumLevel(LogLevel.Warning);
var app = builder.Build();

app.MapGet("/", () => Results.Json(new { gateway = "stand-in", documents = store.Count, last_seq = store.LastSeq }));

app.MapGet("/{db}/_changes", (string db, long? since, string? client) =>
{
    var (changes, lastSeq) = store.ChangesSince(since ?? 0, client);
    var results = new JsonArray();
    foreach (var change in changes)
        results.Add(new JsonObject { ["id"] = change.Id, ["seq"] = change.Seq, ["doc"] = change.Body });
    if (changes.Count > 0)
        Console.WriteLine($"[{db}] pull by {client ?? "?"} since {since ?? 0}: {changes.Count} document(s)");
    return Results.Text(new JsonObject { ["results"] = results, ["last_seq"] = lastSeq }.ToJsonString(), "application/json");
});

app.MapPost("/{db}/_bulk_docs", async (string db, HttpRequest request) =>
{
    JsonObject? payload;
    try
    {
        payload = (await JsonNode.ParseAsync(request.Body)) as JsonObject;
    }
    catch (System.Text.Json.JsonException ex)
    {
        return Results.BadRequest(new { error = "bad_request", reason = ex.Message });
    }
    if (payload?["docs"] is not JsonArray docs)
        return Results.BadRequest(new { error = "bad_request", reason = "expected { \"client\": ..., \"docs\": [ { \"id\": ..., \"doc\": { ... } } ] }" });

    var client = payload["client"]?.GetValue<string>();
    var incoming = new List<(string Id, JsonObject Body)>();
    foreach (var item in docs)
    {
        if (item?["id"]?.GetValue<string>() is not { Length: > 0 } id || item["doc"] is not JsonObject body)
            return Results.BadRequest(new { error = "bad_request", reason = "each entry needs a string \"id\" and an object \"doc\"" });
        incoming.Add((id, body));
    }

    var (saved, lastSeq) = store.Save(incoming, client);
    Console.WriteLine($"[{db}] push by {client ?? "?"}: {incoming.Count} document(s), {saved.Count(s => s.Changed)} changed");
    var results = new JsonArray();
    foreach (var s in saved)
        results.Add(new JsonObject { ["id"] = s.Id, ["seq"] = s.Seq });
    return Results.Text(new JsonObject { ["results"] = results, ["last_seq"] = lastSeq }.ToJsonString(), "application/json");
});

Console.WriteLine($"Sync Gateway stand-in on http://127.0.0.1:4984 (replicator URL ws://127.0.0.1:4984/<db>)");
app.Run();
