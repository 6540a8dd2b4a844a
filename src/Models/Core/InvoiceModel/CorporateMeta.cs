/*
 * Holds one corporate metadata name/value pair and copies both strings into a Couchbase Lite
 * mutable dictionary under the same keys its JSON attributes use.
 */
using Couchbase.Lite;
using Newtonsoft.Json;

namespace GalvoLin.Models.Core.InvoiceModel;

public class CorporateMeta : IConvertibleToDictionary
{
    [JsonProperty("field_value")]
    public string? FieldValue { get; set; }

    [JsonProperty("field_name")]
    public string? FieldName { get; set; }

    public MutableDictionaryObject ToMutableDictionary()
    {
        var dictionary = new MutableDictionaryObject();
        dictionary.SetString("field_value", FieldValue);
        dictionary.SetString("field_name", FieldName);
        return dictionary;
    }
}
