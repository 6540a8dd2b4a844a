/*
 * Holds one branch tax line and copies it into a Couchbase Lite dictionary under the same
 * camelCase keys used for JSON. ToMutableArray in UtilityHelpers can turn a list of these into an
 * array.
 */
using Couchbase.Lite;
using Newtonsoft.Json;

namespace GalvoLin.Models.Core.BranchModel
{
    public class BranchTaxes : IConvertibleToDictionary
    {
        [JsonProperty("taxName")]
        public string? TaxName { get; set; }

        [JsonProperty("taxValue")]
        public int? TaxValue { get; set; }

        [JsonProperty("taxAmt")]
        public int? TaxAmt { get; set; }

        public MutableDictionaryObject ToMutableDictionary()
        {
            var dict = new MutableDictionaryObject();
            dict.SetString("taxName", TaxName);
            // A null value or amount is stored as 0, while a null name is passed through as it
            // stands.
            dict.SetInt("taxValue", TaxValue ?? 0);
            dict.SetInt("taxAmt", TaxAmt ?? 0);
            return dict;
        }
    }
}
