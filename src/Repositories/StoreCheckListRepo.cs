/*
 * Counts store_manager documents that have no response recorded from a given branch, using one
 * parameterised SQL++ aggregate over the default collection.
 */
using Couchbase.Lite;
using Couchbase.Lite.Query;
using Newtonsoft.Json;
using LanlenorDbService.Modules;
using GalvoLin.Modules;

namespace GalvoLin.Repositories
{
    public class StoreCheckListRepo
    {
        private readonly Collection _collection;

        public StoreCheckListRepo(DatabaseModule databaseModule)
        {
            var database = databaseModule.GetDatabase();
            _collection = database.GetDefaultCollection();
        }

        /// <summary>
        /// A record counts when it is active, applies to the branch through store_type all_stores
        /// or a store_list entry whose code matches, and has no response whose store_id matches. A
        /// null branch id is sent as an empty string.
        /// </summary>
        public int? CountAllRecords(string banchId)
        {
            string dbname = AppConstants.DATABASE_NAME;

            string query = $@"
                SELECT COUNT(r.id) AS total
                FROM {dbname} r 
                    WHERE r.type = 'store_manager'
                    AND r.status = 'Active'
                    AND 
                    (
                        r.store_type IN ['all_stores']
                        OR (ARRAY_COUNT(r.store_list) > 0 AND ANY v IN r.store_list SATISFIES v.code = $banchId END)
                    )
                    AND
                    (
                        ARRAY_COUNT(r.responses) = 0
                        OR NOT ANY resp IN r.responses SATISFIES resp.store_id = $banchId END
                    )
            ";
            using var queryObj = _collection.CreateQuery(query);
            queryObj.Parameters = new Parameters().SetString("banchId", banchId ?? string.Empty);

            IResultSet resultSet = queryObj.Execute();
            // When no row comes back, the null fallback gives 0, so on this path the nullable
            // result is never null.
            return resultSet.FirstOrDefault()?.GetInt("total") ?? 0;
        }
    }
}
