/*
 * Contract for models that can turn themselves into a mutable database dictionary.
 */
using Couchbase.Lite;
using Newtonsoft.Json;
using GalvoLin.Models;
using GalvoLin.Models.Core.DrawerModel;
using GalvoLin.Models.Core.InvoiceModel;
using GalvoLin.Modules;


namespace GalvoLin.Models
{
    public interface IConvertibleToDictionary
    {
        MutableDictionaryObject ToMutableDictionary();
    }
}
