/*
 * Captures one status entry in an invoice's processing history for an item and converts it into a
 * Couchbase Lite mutable dictionary keyed by its JSON names. String fields are copied as they are,
 * while the total and quantity are written as concrete numbers.
 */
using Couchbase.Lite;
using Newtonsoft.Json;

namespace GalvoLin.Models.Core.InvoiceModel;

public class InvoiceProcess : IConvertibleToDictionary
{
    [JsonProperty("id")]
    public string? Id { get; set; }

    [JsonProperty("invoice_id")]
    public string? InvoiceId { get; set; }

    [JsonProperty("status")]
    public string? Status { get; set; }

    [JsonProperty("created_by")]
    public string? CreatedBy { get; set; }

    [JsonProperty("created_date")]
    public string? CreatedDate { get; set; }

    [JsonProperty("created_time")]
    public string? CreatedTime { get; set; }

    [JsonProperty("description")]
    public string? Description { get; set; }

    [JsonProperty("item_id")]
    public string? ItemId { get; set; }

    [JsonProperty("date")]
    public string? Date { get; set; }

    [JsonProperty("time")]
    public string? Time { get; set; }

    [JsonProperty("item_name")]
    public string? ItemName { get; set; }

    [JsonProperty("total_bill")]
    public double? TotalBill { get; set; }

    [JsonProperty("branch_id")]
    public string? BranchId { get; set; }

    [JsonProperty("employee_id")]
    public string? EmployeeId { get; set; }

    [JsonProperty("qty")]
    public int? Qty { get; set; }

    public MutableDictionaryObject ToMutableDictionary()
    {
        var dictionary = new MutableDictionaryObject();
        dictionary.SetString("id", Id);
        dictionary.SetString("invoice_id", InvoiceId);
        dictionary.SetString("status", Status);
        dictionary.SetString("created_by", CreatedBy);
        dictionary.SetString("created_date", CreatedDate);
        dictionary.SetString("created_time", CreatedTime);
        dictionary.SetString("description", Description);
        dictionary.SetString("item_id", ItemId);
        dictionary.SetString("date", Date);
        dictionary.SetString("time", Time);
        dictionary.SetString("item_name", ItemName);
        // TotalBill and Qty fall back to 0 when unset, so a null quantity is stored as qty 0
        // rather than left out.
        dictionary.SetDouble("total_bill", TotalBill.GetValueOrDefault());
        dictionary.SetString("branch_id", BranchId);
        dictionary.SetString("employee_id", EmployeeId);
        // SetInt is used here because Qty is an int?, so the stored value stays an integer like
        // the JSON field.
        dictionary.SetInt("qty", Qty.GetValueOrDefault());
        return dictionary;
    }
}
