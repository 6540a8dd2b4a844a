using Couchbase.Lite;
using Couchbase.Lite.Sync;
using GalvoLin.Modules;
using Serilog;

namespace LanlenorDbService.Modules
{
    /// <summary>
    /// Continuous push-and-pull replication of the database's default collection with the head
    /// office's Sync Gateway at ws://{AppConstants.GATEWAY_IP}:4984/{database name}. An unreachable
    /// gateway is logged and retried by the replicator; it never stops the program.
    /// </summary>
    public class LanlenorReplication
    {
        private const int GatewayPort = 4984;

        private readonly object _lock = new object();
        private readonly Database _database;
        private Replicator _replicator;
        private Uri _gatewayUrl;

        public LanlenorReplication(Database database)
        {
            _database = database ?? throw new ArgumentNullException(nameof(database));
        }

        /// <summary>Starts replication in the background; returns at once. No-op while running.</summary>
        public void StartReplication()
        {
            lock (_lock)
            {
                if (_replicator != null) return;

                _gatewayUrl = new Uri($"ws://{AppConstants.GATEWAY_IP}:{GatewayPort}/{_database.Name}");
                var config = new ReplicatorConfiguration(new URLEndpoint(_gatewayUrl))
                {
                    ReplicatorType = ReplicatorType.PushAndPull,
                    Continuous = true,
                };
                config.AddCollection(_database.GetDefaultCollection());

                var replicator = new Replicator(config);
                replicator.AddChangeListener(OnStatusChanged);
                replicator.Start();
                _replicator = replicator;
                Log.Information("Replication with {GatewayUrl} started (continuous, push and pull)", _gatewayUrl);
            }
        }

        /// <summary>Stops replication; returns when the replicator has stopped. No-op when not running.</summary>
        public void StopReplication()
        {
            lock (_lock)
            {
                if (_replicator == null) return;
                try
                {
                    _replicator.Stop();
                    Log.Information("Replication with {GatewayUrl} stopped", _gatewayUrl);
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "Error stopping replication with {GatewayUrl}", _gatewayUrl);
                }
                _replicator = null;
            }
        }

        private void OnStatusChanged(object sender, ReplicatorStatusChangedEventArgs e)
        {
            var status = e.Status;
            if (status.Error != null)
            {
                Log.Warning("Replication with {GatewayUrl}: {Activity}, will retry: {Error}",
                    _gatewayUrl, status.Activity, status.Error.Message);
            }
            else
            {
                Log.Information("Replication with {GatewayUrl}: {Activity}", _gatewayUrl, status.Activity);
            }
        }
    }
}
