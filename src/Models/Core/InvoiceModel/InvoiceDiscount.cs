/*
 * Carries one discount entry of an invoice and converts it into a Couchbase Lite mutable
 * dictionary whose keys match its JSON property names.
 */
using Couchbase.Lite;
using Newtonsoft.Json;

namespace GalvoLin.Models.Core.InvoiceModel;

public class InvoiceDiscount : IConvertibleToDictionary
{
    [JsonProperty("discount")]
    public double? Discount { get; set; }

    [JsonProperty("discount_id")]
    public string? DiscountId { get; set; }

    [JsonProperty("discount_name")]
    public string? DiscountName { get; set; }

    [JsonProperty("discount_method")]
    public string? DiscountMethod { get; set; }

    public MutableDictionaryObject ToMutableDictionary()
    {
        var dictionary = new MutableDictionaryObject();
        // A null Discount is stored as 0, so the dictionary cannot tell a missing amount from a
        // zero one.
        dictionary.SetDouble("discount", Discount.GetValueOrDefault());
        dictionary.SetString("discount_id", DiscountId);
        dictionary.SetString("discount_name", DiscountName);
        dictionary.SetString("discount_method", DiscountMethod);
        return dictionary;
    }
}
