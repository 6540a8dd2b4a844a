using Couchbase.Lite;
using Serilog;

namespace LanlenorDbService.Modules
{
    /// <summary>
    /// Owns the program's local Couchbase Lite database: opened once when the module is created,
    /// closed by CleanupService at shutdown (after replication has stopped).
    /// </summary>
    public class DatabaseModule
    {
        private readonly object _lock = new object();
        private readonly Database _database;
        private bool _closed;

        public DatabaseModule(string databaseName, string databasePath)
        {
            try
            {
                _database = new Database(databaseName, new DatabaseConfiguration { Directory = databasePath });
                Log.Information("Database {DatabaseName} opened in {DatabasePath}", databaseName, databasePath);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Cannot open database {DatabaseName} in {DatabasePath}", databaseName, databasePath);
                throw;
            }
        }

        public Database GetDatabase() => _database;

        /// <summary>Closes the database; later calls do nothing.</summary>
        public void CloseDatabase()
        {
            lock (_lock)
            {
                if (_closed) return;
                _closed = true;
                try
                {
                    _database.Close();
                    Log.Information("Database {DatabaseName} closed", _database.Name);
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "Error closing database {DatabaseName}", _database.Name);
                }
            }
        }
    }
}
