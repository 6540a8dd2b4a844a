using Couchbase.Lite;
using Couchbase.Lite.Sync;
using GalvoLin.Modules;
using Serilog;

namespace LanlenorDbService.Modules
{
    /// <summary>
    /// Continuous push-and-pull replication of the database's default collection with the head
    /// office's Sync Gateway at ws://{AppConstants.GATEWAY_IP}:4984/{database name}. An unreachable
    /// gateway is retried by the replicator; it never stops the program.
    /// </summary>
    public class LanlenorReplication
    {
        private const int GatewayPort = 4984;

        private readonly Database _database;
        private Replicator _replicator;
        private Uri _gatewayUrl;

        public LanlenorReplication(Database database)
        {
            _database = database;
        }

        /// <summary>Starts replication in the background; returns at once.</summary>
        public void StartReplication()
        {
            _gatewayUrl = new Uri($"ws://{AppConstants.GATEWAY_IP}:{GatewayPort}/{_database.Name}");
            var config = new ReplicatorConfiguration(new URLEndpoint(_gatewayUrl))
            {
                ReplicatorType = ReplicatorType.PushAndPull,
                Continuous = true,
            };
            config.AddCollection(_database.GetDefaultCollection());

            _replicator = new Replicator(config);
            _replicator.Start();
            Log.Information("Replication with {GatewayUrl} started (continuous, push and pull)", _gatewayUrl);
        }

        /// <summary>Stops replication; returns when the replicator has stopped.</summary>
        public void StopReplication()
        {
            _replicator.Stop();
            Log.Information("Replication with {GatewayUrl} stopped", _gatewayUrl);
        }
    }
}
