using Couchbase.Lite;
using Newtonsoft.Json;
using GalvoLin.Models;
using GalvoLin.Models.Core.AnalyticsCommandModels;
using GalvoLin.Models.Core.DrawerModel;
using GalvoLin.Models.Core.InvoiceModel;
using GalvoLin.Models.Core.StoreModel;
using GalvoLin.Models.Dao;
using GalvoLin.Modules;
using AnalyticsModuleService = LanlenorDbService.Modules.AnalyticsModuleService;


namespace GalvoLin.Models
{
    public interface IConvertibleToDictionary
    {
        MutableDictionaryObject ToMutableDictionary();
    }
}
