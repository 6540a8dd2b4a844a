/*
 * Checks replication both ways against the gateway stub started as a separate dotnet process on
 * copies of the seed file. An unseeded host can only log in once the store's documents have been
 * pulled, so the test polls login until it succeeds, then saves a probe document and polls the
 * stub's output file until the probe shows up there. The collection disables parallel runs because
 * any other host started meanwhile would also replicate with the listening gateway.
 */
using System.Diagnostics;
using System.Net;
using Couchbase.Lite;
using Xunit;
using static GalvoLin.Tests.PosApp;

namespace GalvoLin.Tests;

/// <summary>Runs alone: while its gateway listens, every other test host would replicate with it.</summary>
[CollectionDefinition("gateway", DisableParallelization = true)]
public class GatewayCollection { }

[Collection("gateway")]
public class ReplicationTests
{
    /// <summary>
    /// Skips seeding, so the login data can reach this host only by replication.
    /// </summary>
    private class EmptyPosApp : PosApp { public EmptyPosApp() : base(seed: false) { } }

    [Fact]
    public async Task Store_documents_arrive_from_the_gateway_and_saved_ones_reach_it()
    {
        // A per-run folder keeps the stub's seed copy and pushed file apart from other runs.
        string folder = Path.Combine(Path.GetTempPath(), "galvolin-tests", Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(folder);
        string seed = Path.Combine(folder, "store_data.json"), pushed = Path.Combine(folder, "pushed.json");
        File.Copy("store_data.json", seed);
        // The stub reads the seed path and writes documents it receives to the pushed path.
        using var gateway = Process.Start(new ProcessStartInfo("dotnet", $"SyncGateway.dll \"{seed}\" \"{pushed}\"") { RedirectStandardOutput = true });
        try
        {
            using var app = new EmptyPosApp();
            var client = app.CreateClient();
            HttpResponseMessage login = null;
            // The first pass runs because login is null; up to 60 tries 500 ms apart, about 30 s,
            // stopping at the first OK.
            for (int i = 0; i < 60 && login?.StatusCode != HttpStatusCode.OK; i++)
            {
                await Task.Delay(500);
                login = await client.PostAsync("api/auth/login", Form(("store_id", StoreCode), ("password", StorePassword)));
            }
            Assert.Equal(HttpStatusCode.OK, login.StatusCode);

            var collection = app.Documents;
            collection.Save(new MutableDocument("replication_probe").SetString("type", "probe"));
            // Up to 40 polls 500 ms apart, about 20 s, for the probe to be pushed and written to
            // the file.
            for (int i = 0; i < 40 && !(File.Exists(pushed) && File.ReadAllText(pushed).Contains("replication_probe")); i++)
                await Task.Delay(500);
            Assert.Contains("replication_probe", File.ReadAllText(pushed));
        }
        finally
        {
            // In finally, so the gateway stops even when an assertion fails.
            gateway.Kill();
        }
    }
}
