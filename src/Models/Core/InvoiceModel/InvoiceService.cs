/*
 * Represents one service line on an invoice, with pricing, discount, express, redo and work-status
 * fields plus three nested lists, and converts it into a Couchbase Lite mutable dictionary. Scalar
 * properties are copied with SetString, SetDouble or SetInt, and nullable numbers collapse to 0
 * when unset. The nested tag, item and service-discount lists are turned into arrays through the
 * ToMutableArray extension, so their element types must support that conversion. Keys repeat the
 * JSON attribute names, so the JSON and dictionary forms use the same field names.
 */
using System.Linq;
using Couchbase.Lite;
using Newtonsoft.Json;
using GalvoLin.Modules;

namespace GalvoLin.Models.Core.InvoiceModel;

public class InvoiceService : IConvertibleToDictionary
{
    [JsonProperty("id")]
    public string? Id { get; set; }

    [JsonProperty("date")]
    public string? Date { get; set; }

    [JsonProperty("upcharge_charges")]
    public double? UpchargeCharges { get; set; }

    [JsonProperty("tax")]
    public double? Tax { get; set; }

    [JsonProperty("total_discount_amt")]
    public double? TotalDiscountAmt { get; set; }

    [JsonProperty("due_date")]
    public string? DueDate { get; set; }

    [JsonProperty("discount_id")]
    public string? DiscountId { get; set; }

    [JsonProperty("service_name")]
    public string? ServiceName { get; set; }

    [JsonProperty("tag1")]
    public string? Tag1 { get; set; }

    [JsonProperty("completed_time")]
    public string? CompletedTime { get; set; }

    [JsonProperty("working_employee")]
    public string? WorkingEmployee { get; set; }

    [JsonProperty("prod_due_date")]
    public string? ProdDueDate { get; set; }

    [JsonProperty("discount_name")]
    public string? DiscountName { get; set; }

    [JsonProperty("store_id")]
    public string? StoreId { get; set; }

    [JsonProperty("inv_id")]
    public string? InvId { get; set; }

    [JsonProperty("completed_date")]
    public string? CompletedDate { get; set; }

    [JsonProperty("tag2")]
    public string? Tag2 { get; set; }

    [JsonProperty("redo_qty")]
    public int? RedoQty { get; set; }

    [JsonProperty("express_amt")]
    public double? ExpressAmt { get; set; }

    [JsonProperty("working_status")]
    public string? WorkingStatus { get; set; }

    [JsonProperty("created_emp_id")]
    public string? CreatedEmpId { get; set; }

    [JsonProperty("start_date")]
    public string? StartDate { get; set; }

    [JsonProperty("service_type")]
    public string? ServiceType { get; set; }

    [JsonProperty("discount")]
    public double? Discount { get; set; }

    [JsonProperty("internal_status")]
    public string? InternalStatus { get; set; }

    [JsonProperty("express_notification")]
    public string? ExpressNotification { get; set; }

    [JsonProperty("description")]
    public string? Description { get; set; }

    [JsonProperty("due_time")]
    public string? DueTime { get; set; }

    [JsonProperty("express")]
    public string? Express { get; set; }

    [JsonProperty("qty")]
    public int? Qty { get; set; }

    [JsonProperty("total_bill")]
    public double? TotalBill { get; set; }

    [JsonProperty("check_redo")]
    public string? CheckRedo { get; set; }

    [JsonProperty("start_time")]
    public string? StartTime { get; set; }

    [JsonProperty("upcharge_charges_per")]
    public double? UpchargeChargesPer { get; set; }

    [JsonProperty("service_id")]
    public string? ServiceId { get; set; }

    [JsonProperty("discount_method")]
    public string? DiscountMethod { get; set; }

    [JsonProperty("check_status")]
    public string? CheckStatus { get; set; }

    /// <summary>
    /// The three lists start empty, but an explicit JSON null sets them to null, which is why
    /// ToMutableDictionary guards each one with a null check.
    /// </summary>
    [JsonProperty("tags_list")]
    public List<CategoryModel>? TagsList { get; set; } = new();

    /// <summary>
    /// The property shares its name with its element type; in the type argument of
    /// Enumerable.Empty&lt;ItemList&gt;() the name resolves to the type, not the property.
    /// </summary>
    [JsonProperty("item_list")]
    public List<ItemList>? ItemList { get; set; } = new();

    [JsonProperty("service_discount")]
    public List<ServiceDiscount>? ServiceDiscount { get; set; } = new();

    /// <summary>
    /// Only properties with a Set call here reach the dictionary, so adding a property means adding
    /// both a JsonProperty attribute and a matching Set call.
    /// </summary>
    public MutableDictionaryObject ToMutableDictionary()
    {
        var dictionary = new MutableDictionaryObject();
        dictionary.SetString("id", Id);
        dictionary.SetString("date", Date);
        // UpchargeCharges and UpchargeChargesPer are stored as independent doubles, with null
        // becoming 0; neither is derived from the other here.
        dictionary.SetDouble("upcharge_charges", UpchargeCharges.GetValueOrDefault());
        dictionary.SetDouble("tax", Tax.GetValueOrDefault());
        dictionary.SetDouble("total_discount_amt", TotalDiscountAmt.GetValueOrDefault());
        dictionary.SetString("due_date", DueDate);
        dictionary.SetString("discount_id", DiscountId);
        dictionary.SetString("service_name", ServiceName);
        dictionary.SetString("tag1", Tag1);
        dictionary.SetString("completed_time", CompletedTime);
        dictionary.SetString("working_employee", WorkingEmployee);
        dictionary.SetString("prod_due_date", ProdDueDate);
        dictionary.SetString("discount_name", DiscountName);
        dictionary.SetString("store_id", StoreId);
        dictionary.SetString("inv_id", InvId);
        dictionary.SetString("completed_date", CompletedDate);
        dictionary.SetString("tag2", Tag2);
        // An unset redo quantity is stored as 0, the same as an explicit zero.
        dictionary.SetInt("redo_qty", RedoQty.GetValueOrDefault());
        dictionary.SetDouble("express_amt", ExpressAmt.GetValueOrDefault());
        dictionary.SetString("working_status", WorkingStatus);
        dictionary.SetString("created_emp_id", CreatedEmpId);
        dictionary.SetString("start_date", StartDate);
        dictionary.SetString("service_type", ServiceType);
        // Discount, TotalDiscountAmt and the service_discount list are stored independently, so
        // the dictionary keeps whatever combination the model holds without reconciling them.
        dictionary.SetDouble("discount", Discount.GetValueOrDefault());
        dictionary.SetString("internal_status", InternalStatus);
        // The null coalescing keeps ToMutableArray from being called on null.
        dictionary.SetArray(
            "tags_list",
            (TagsList ?? Enumerable.Empty<CategoryModel>()).ToMutableArray());
        dictionary.SetString("express_notification", ExpressNotification);
        dictionary.SetString("description", Description);
        dictionary.SetString("due_time", DueTime);
        dictionary.SetString("express", Express);
        dictionary.SetInt("qty", Qty.GetValueOrDefault());
        dictionary.SetDouble("total_bill", TotalBill.GetValueOrDefault());
        dictionary.SetString("check_redo", CheckRedo);
        dictionary.SetString("start_time", StartTime);
        // ItemList = null and ItemList = new() both pass an empty sequence to ToMutableArray, so
        // the two cases store the same item_list value.
        dictionary.SetArray(
            "item_list",
            (ItemList ?? Enumerable.Empty<ItemList>()).ToMutableArray());
        dictionary.SetDouble("upcharge_charges_per", UpchargeChargesPer.GetValueOrDefault());
        dictionary.SetString("service_id", ServiceId);
        dictionary.SetString("discount_method", DiscountMethod);
        dictionary.SetString("check_status", CheckStatus);
        // The discount list gets the same guard before the finished dictionary is returned.
        dictionary.SetArray(
            "service_discount",
            (ServiceDiscount ?? Enumerable.Empty<ServiceDiscount>()).ToMutableArray());
        return dictionary;
    }
}
