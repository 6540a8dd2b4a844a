/*
 * Loads one corporate record from the default collection of the module's database, stored under
 * "corporate_" plus the id. Returns null when no such document exists.
 */
using Couchbase.Lite;
using Newtonsoft.Json;
using LanlenorDbService.Modules;
using GalvoLin.Models.Core.CorporateModel;

namespace GalvoLin.Repositories;

public class CorporateRepo
{
    private readonly Collection _collection;
    public CorporateRepo(DatabaseModule databaseModule)
    {
        Database database = databaseModule.GetDatabase();
        _collection = database.GetDefaultCollection();
    }

    public CorporateModel? GetSingleCorporate(string corpId)
    {
        var documentId = "corporate_" + corpId;   
        var document = _collection.GetDocument(documentId);
        if (document == null)
        {
            return null;
        }
        var dict = document.ToDictionary();
        // The dictionary is round-tripped through JSON so that Newtonsoft's mapping fills the
        // model's properties.
        var corporateJsonString = JsonConvert.SerializeObject(dict);
        return JsonConvert.DeserializeObject<CorporateModel>(corporateJsonString);
    }
}
