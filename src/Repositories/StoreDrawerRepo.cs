/*
 * Persists drawer history entries as documents in the default collection of the supplied database.
 */
using Couchbase.Lite;
using Couchbase.Lite.Query;
using LanlenorDbService.Modules;
using GalvoLin.Models.Core.CustomerModel;
using GalvoLin.Models.Core.DrawerModel;
using GalvoLin.Modules;

namespace GalvoLin.Repositories
{
    public class StoreDrawerRepo
    {
        private readonly Collection _collection;
        public CustomerModel Customer { get; set; }

        public StoreDrawerRepo(DatabaseModule databaseModule)
        {
            var database = databaseModule.GetDatabase();
            _collection = database.GetDefaultCollection();
        }

        public bool create(DrawerHistoryModel drawer)
        {
            // The document id is the store_drawer_history_ prefix plus drawer.Id, so entries with
            // the same Id share one document id; true is returned once Save returns without
            // throwing.
            string storeDrawerHistory = "store_drawer_history_" + drawer.Id;
            var mutableDoc = new MutableDocument(storeDrawerHistory);
            var drawerDoc = drawer.ToDocument(mutableDoc);
            _collection.Save(drawerDoc);

            return true;
        }
    }
}
