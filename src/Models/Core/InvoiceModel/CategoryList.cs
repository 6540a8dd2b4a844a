/*
 * Holds one category item as it moves between JSON, through the Newtonsoft property names, and a
 * Couchbase Lite dictionary, whose keys ToMutableDictionary writes with the same camelCase names.
 */
using Couchbase.Lite;
using Newtonsoft.Json;
using GalvoLin.Modules;

namespace GalvoLin.Models.Core.InvoiceModel
{
    public class CategoryList : IConvertibleToDictionary
    { 
        [JsonProperty("description")]
        public string? Description { get; set; }

        [JsonProperty("name")]
        public string? Name { get; set; }

        [JsonProperty("orderQty")]
        public int? OrderQty { get; set; }

        [JsonProperty("picture")]
        public string? Picture { get; set; }

        [JsonProperty("price")]
        public double? Price { get; set; }

        /// <summary>
        /// Qty alone reads through DynamicToNullableIntConverter; the other numeric properties use
        /// Newtonsoft's default binding.
        /// </summary>
        [JsonProperty("qty"), JsonConverter(typeof(DynamicToNullableIntConverter))]
        public int? Qty { get; set; }

        [JsonProperty("status")]
        public string? Status { get; set; }

        [JsonProperty("totalQty")]
        public int? TotalQty { get; set; }

        /// <summary>
        /// Null strings are stored as given, but null numbers become 0, so a missing price is
        /// stored as 0 rather than left absent.
        /// </summary>
        public MutableDictionaryObject ToMutableDictionary()
        {
            var dic = new MutableDictionaryObject();
            dic.SetString("description", Description);
            dic.SetString("name", Name);
            dic.SetInt("orderQty", OrderQty ?? 0);
            dic.SetString("picture", Picture);
            dic.SetDouble("price", Price ?? 0);
            dic.SetInt("qty", Qty ?? 0);
            dic.SetString("status", Status);
            dic.SetInt("totalQty", TotalQty ?? 0);

            return dic;
        }
    }
}
