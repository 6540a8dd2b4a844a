/*
 * Runs the real program in-process as an xUnit fixture against a database folder of its own, which
 * the constructor fills from the seed JSON before the host starts. The constructor first rewrites
 * the machine-wide pos_config.json so the store id and gateway address are fixed, then saves each
 * seed entry as a document and closes the database. ConfigureWebHost hands the same folder to the
 * host, so the program opens the documents just written. LoggedInClient, Form and Json give tests
 * a token-bearing client, form bodies and parsed replies.
 */
using System.Net.Http.Headers;
using Couchbase.Lite;
using GalvoLin.Modules;
using LanlenorDbService.Modules;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GalvoLin.Tests;

/// <summary>
/// The real program in-process on a temporary database folder that holds the head office's seed
/// documents (stubs/SyncGateway/store_data.json), as replication would have brought them.
/// </summary>
public class PosApp : WebApplicationFactory<Program>
{
    /// <summary>
    /// Store code and password of the seeded store; every test logs in with these and expects
    /// branch lists filtered to this code.
    /// </summary>
    public const string StoreCode = "3221";
    public const string StorePassword = "store3221pass";
    /// <summary>
    /// A fresh GUID folder for each instance, so fixtures of different test classes never share a
    /// database.
    /// </summary>
    public readonly string DatabasePath = Path.Combine(Path.GetTempPath(), "galvolin-tests", Guid.NewGuid().ToString("N"));

    /// <summary>
    /// Parameterless constructor for xUnit's class fixtures, which always seeds.
    /// </summary>
    public PosApp() : this(seed: true) { }

    /// <summary>
    /// The config is written even when seeding is skipped, so an unseeded host still reads this
    /// store id and the local gateway address.
    /// </summary>
    protected PosApp(bool seed)
    {
        PointGatewayAtThisMachine();
        if (!seed) return;
        // Opened under the program's own database name inside DatabasePath, so the host later
        // finds these files.
        var database = new Database(AppConstants.DATABASE_NAME, new DatabaseConfiguration { Directory = DatabasePath });
        var collection = database.GetDefaultCollection();
        // Each top-level property of the seed file is a document id mapped to its body; the cast
        // below expects every body to be an object.
        foreach (var (id, body) in JObject.Parse(File.ReadAllText("store_data.json")))
        {
            var doc = new MutableDocument(id);
            // The document takes plain dictionaries, lists and scalars rather than Json.NET
            // tokens, so each value goes through Plain first.
            foreach (var (key, value) in (JObject)body) doc.SetValue(key, Plain(value));
            collection.Save(doc);
        }
        // Closing releases the database before the host of this factory opens the same folder.
        database.Close();
    }

    /// <summary>No run may call the default gateway address: pos_config.json names 127.0.0.1.</summary>
    public static void PointGatewayAtThisMachine()
    {
        // Test classes may build fixtures in parallel; the lock keeps their read-modify-write of
        // the one shared file from interleaving.
        lock (typeof(PosApp)) WriteConfig();
    }

    static void WriteConfig()
    {
        // CommonApplicationData is machine-wide, so the file is shared by every test host and any
        // other run on the machine.
        string dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "LanlenorConfig");
        string path = Path.Combine(dir, "pos_config.json");
        Directory.CreateDirectory(dir);
        // Existing settings are kept; a missing file or a null deserialization falls back to an
        // empty AppConfig, and only store id and gateway address are overwritten.
        var config = File.Exists(path) ? JsonConvert.DeserializeObject<AppConfig>(File.ReadAllText(path)) ?? new AppConfig() : new AppConfig();
        config.StoreId = StoreCode;
        config.GatewayIp = "127.0.0.1";
        File.WriteAllText(path, JsonConvert.SerializeObject(config, Formatting.Indented));
    }

    /// <summary>
    /// Recursive conversion: {"a":[1,{"b":"x"}]} becomes a dictionary whose "a" is a list holding 1
    /// and a dictionary {"b":"x"}; a JSON null gives null, as does any token kind not matched.
    /// </summary>
    static object Plain(JToken token) => token switch
    {
        JObject o => o.Properties().ToDictionary(p => p.Name, p => Plain(p.Value)),
        JArray a => a.Select(Plain).ToList(),
        JValue v => v.Value,
        _ => null
    };

    /// <summary>The program's own database, where replication brings the head office's and other stores' documents.</summary>
    public Collection Documents => Services.GetRequiredService<DatabaseModule>().GetDatabase().GetDefaultCollection();

    /// <summary>
    /// The "DatabasePath" setting points the program at this instance's seeded folder.
    /// </summary>
    protected override void ConfigureWebHost(IWebHostBuilder builder) => builder.UseSetting("DatabasePath", DatabasePath);

    /// <summary>A client logged in as the till would: api/auth/login, then the bearer token.</summary>
    public async Task<HttpClient> LoggedInClient()
    {
        var client = CreateClient();
        // Same form fields the till sends; the reply is parsed without a status check, so a failed
        // login shows up as a null token or parse error.
        var login = await client.PostAsync("api/auth/login", Form(("store_id", StoreCode), ("password", StorePassword)));
        var token = (string)JObject.Parse(await login.Content.ReadAsStringAsync())["data"]["token"];
        // Every later request on this client carries the bearer token from data.token.
        client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
        return client;
    }

    /// <summary>
    /// Keeps the order of the given fields and allows repeated keys.
    /// </summary>
    public static FormUrlEncodedContent Form(params (string Key, string Value)[] fields) =>
        new(fields.Select(f => new KeyValuePair<string, string>(f.Key, f.Value)));

    /// <summary>
    /// Parses the body whatever the status code, so tests can read error messages from 400 replies.
    /// </summary>
    public static async Task<JObject> Json(HttpResponseMessage response) => JObject.Parse(await response.Content.ReadAsStringAsync());
}
