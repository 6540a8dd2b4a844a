/*
 * Runs as a hosted service that does nothing on start. On host shutdown it stops replication and
 * then closes the local database. The order keeps the database open while replication is being
 * stopped. Both modules come from dependency injection, so it acts on the same instances the rest
 * of the app uses.
 */
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Hosting;
using Serilog;
using LanlenorDbService.Modules;

namespace GalvoLin.Modules
{
    public class CleanupService : IHostedService
    {
        private readonly LanlenorReplication _replicationModule;
        private readonly DatabaseModule _databaseModule;

        public CleanupService(LanlenorReplication replicationModule, DatabaseModule databaseModule)
        {
            _replicationModule = replicationModule;
            _databaseModule = databaseModule;
        }

        public Task StartAsync(CancellationToken cancellationToken)
        {
            // Startup work is left to other code. This service only hooks the shutdown path.
            return Task.CompletedTask;
        }

        public Task StopAsync(CancellationToken cancellationToken)
        {
            Log.Information("Stopping replication and closing database...");
            // Replication stops before the database closes, so replication is not left running
            // against a closed store.
            _replicationModule.StopReplication();
            _databaseModule.CloseDatabase();
            return Task.CompletedTask;
        }
    }
}
