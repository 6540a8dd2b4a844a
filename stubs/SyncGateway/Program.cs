// Stand-in for the head office's Sync Gateway: a plain HTTP server that the replicator of stubs/Couchbase.Lite talks to.
//
// Start: dotnet run --project stubs/SyncGateway [-- SEED_FILE [PUSHED_FILE]]
//   SEED_FILE   default stubs/SyncGateway/store_data.json; shape { "<doc id>": { ...fields... }, ... }
//   PUSHED_FILE default data/pushed_data.json in the seed file's folder (git-ignored)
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

var seedFile = args.Length > 0 ? Path.GetFullPath(args[0]) : Path.Combine(projectDirectory, "store_data.json");
var pushedFile = args.Length > 1 ? Path.GetFullPath(args[1]) : Path.Combine(Path.GetDirectoryName(seedFile)!, "data", "pushed_data.json");

var store = DocumentStore.Load(seedFile, pushedFile, Console.Out);

var builder = WebApplication.CreateSlimBuilder();
builder.WebHost.UseUrls("http://127.0.0.1:4984");
builder.Logging.SetMinimumLevel(LogLevel.Warning);
var app = builder.Build();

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
    var payload = (JsonObject)(await JsonNode.ParseAsync(request.Body))!;
    var client = payload["client"]?.GetValue<string>();
    var incoming = ((JsonArray)payload["docs"]!).Select(item => (item!["id"]!.GetValue<string>(), (JsonObject)item["doc"]!)).ToList();

    var (saved, lastSeq) = store.Save(incoming, client);
    Console.WriteLine($"[{db}] push by {client ?? "?"}: {incoming.Count} document(s), {saved.Count(s => s.Changed)} changed");
    var results = new JsonArray();
    foreach (var s in saved)
        results.Add(new JsonObject { ["id"] = s.Id, ["seq"] = s.Seq });
    return Results.Text(new JsonObject { ["results"] = results, ["last_seq"] = lastSeq }.ToJsonString(), "application/json");
});

Console.WriteLine($"Sync Gateway stand-in on http://127.0.0.1:4984 (replicator URL ws://127.0.0.1:4984/<db>)");
app.Run();
