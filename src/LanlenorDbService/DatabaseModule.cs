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
        private readonly Database _database;

        public DatabaseModule(string databaseName, string databasePath)
        {
            _database = new Database(databaseName, new DatabaseConfiguration { Directory = databasePath });
            Log.Information("Database {DatabaseName} opened in {DatabasePath}", databaseName, databasePath);
        }

        public Database GetDatabase() => _database;

        public void CloseDatabase()
        {
            _database.Close();
            Log.Information("Database {DatabaseName} closed", _database.Name);
        }
    }
}
