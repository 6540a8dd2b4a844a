/*
 * Holds the fields of one refunded entry as nullable properties bound to snake_case JSON keys
 * through Newtonsoft.Json attributes, and copies those values into a Couchbase Lite
 * MutableDictionaryObject under the same keys. When Newtonsoft.Json fills an instance, any key
 * absent from the input stays null. ToMutableDictionary then writes strings as given, replaces
 * null numbers with 0 and replaces null lists with empty arrays. The nested ItemList and
 * InvoiceWavier collections go through the ToMutableArray extension, so their element types must
 * support that call.
 */
using Newtonsoft.Json;
using GalvoLin.Modules;
using System.Collections.Generic;
using System.Linq;

namespace GalvoLin.Models.Core.VoidReceiptModel
{
    /// <summary>
    /// Implements IConvertibleToDictionary through ToMutableDictionary. Every property is nullable,
    /// so a partial JSON object leaves its unset values as null.
    /// </summary>
    public class RefundItemsList : IConvertibleToDictionary
    {
        [JsonProperty("id")]
        public string? Id { get; set; }

        [JsonProperty("service_id")]
        public string? ServiceId { get; set; }

        [JsonProperty("service_name")]
        public string? ServiceName { get; set; }

        [JsonProperty("service_type")]
        public string? ServiceType { get; set; }

        [JsonProperty("total_bill")]
        public double? TotalBill { get; set; }

        /// <summary>
        /// In ToMutableDictionary a null list is written as an empty array instead of being left
        /// out, so the stored dictionary has an item_list entry either way.
        /// </summary>
        [JsonProperty("item_list")]
        public List<ItemList>? ItemList { get; set; }

        /// <summary>
        /// Dates and times here, such as date, due_date, start_time and completed_time, are kept as
        /// strings, so no parsing or format check takes place.
        /// </summary>
        [JsonProperty("date")]
        public string? Date { get; set; }

        [JsonProperty("branch_id")]
        public string? BranchId { get; set; }

        [JsonProperty("inv_id")]
        public string? InvId { get; set; }

        [JsonProperty("discount_id")]
        public string? DiscountId { get; set; }

        [JsonProperty("discount")]
        public double? Discount { get; set; }

        [JsonProperty("total_discount_amt")]
        public double? TotalDiscountAmt { get; set; }

        [JsonProperty("discount_method")]
        public string? DiscountMethod { get; set; }

        [JsonProperty("discount_name")]
        public string? DiscountName { get; set; }

        /// <summary>
        /// Qty is the only integer field in this class. It is stored with SetInt, so its null
        /// fallback is the integer 0.
        /// </summary>
        [JsonProperty("qty")]
        public int? Qty { get; set; }

        [JsonProperty("tax")]
        public double? Tax { get; set; }

        [JsonProperty("description")]
        public string? Description { get; set; }

        [JsonProperty("tag1")]
        public string? Tag1 { get; set; }

        [JsonProperty("tag2")]
        public string? Tag2 { get; set; }

        [JsonProperty("due_date")]
        public string? DueDate { get; set; }

        [JsonProperty("due_time")]
        public string? DueTime { get; set; }

        [JsonProperty("upcharge_charges")]
        public double? UpchargeCharges { get; set; }

        [JsonProperty("upcharge_charges_per")]
        public double? UpchargeChargesPer { get; set; }

        [JsonProperty("express")]
        public string? Express { get; set; }

        [JsonProperty("express_amt")]
        public double? ExpressAmt { get; set; }

        [JsonProperty("express_notification")]
        public string? ExpressNotification { get; set; }

        [JsonProperty("check_status")]
        public string? CheckStatus { get; set; }

        [JsonProperty("working_status")]
        public string? WorkingStatus { get; set; }

        [JsonProperty("internal_status")]
        public string? InternalStatus { get; set; }

        [JsonProperty("check_redo")]
        public string? CheckRedo { get; set; }

        [JsonProperty("created_emp_id")]
        public string? CreatedEmpId { get; set; }

        [JsonProperty("completed_time")]
        public string? CompletedTime { get; set; }

        [JsonProperty("completed_date")]
        public string? CompletedDate { get; set; }

        [JsonProperty("start_time")]
        public string? StartTime { get; set; }

        [JsonProperty("start_date")]
        public string? StartDate { get; set; }

        /// <summary>
        /// Uses the InvoiceWavier type from the InvoiceModel namespace by full name;
        /// RefundReceiptModel declares a list of the same type.
        /// </summary>
        [JsonProperty("invoice_wavier")]
        public List<GalvoLin.Models.Core.InvoiceModel.InvoiceWavier>? InvoiceWavier { get; set; }

        /// <summary>
        /// Builds the dictionary in one fluent chain: each Set call returns the same
        /// MutableDictionaryObject, and the finished object is returned. Nullable doubles and the
        /// int use ?? 0, so a missing TotalBill and a real TotalBill of 0 both become 0 and can't
        /// be told apart afterwards. Each key string repeats its property's JsonProperty name, so
        /// renaming one without the other makes the dictionary and the JSON disagree.
        /// </summary>
        public Couchbase.Lite.MutableDictionaryObject ToMutableDictionary()
        {
            // For example, an entry with TotalBill 12.5, Discount null and ItemList null is stored
            // as total_bill 12.5, discount 0 and item_list as an empty array.
            return new Couchbase.Lite.MutableDictionaryObject()
            .SetString("id", this.Id)
            .SetString("service_id", this.ServiceId)
            .SetString("service_name", this.ServiceName)
            .SetString("service_type", this.ServiceType)
            .SetDouble("total_bill", this.TotalBill ?? 0)
            .SetArray("item_list", this.ItemList?.ToMutableArray() ?? Enumerable.Empty<ItemList>().ToMutableArray())
            .SetString("date", this.Date)
            .SetString("branch_id", this.BranchId)
            .SetString("inv_id", this.InvId)
            .SetString("discount_id", this.DiscountId)
            .SetDouble("discount", this.Discount ?? 0)
            .SetDouble("total_discount_amt", this.TotalDiscountAmt ?? 0)
            .SetString("discount_method", this.DiscountMethod)
            .SetString("discount_name", this.DiscountName)
            .SetInt("qty", this.Qty ?? 0)
            .SetDouble("tax", this.Tax ?? 0)
            .SetString("description", this.Description)
            .SetString("tag1", this.Tag1)
            .SetString("tag2", this.Tag2)
            .SetString("due_date", this.DueDate)
            .SetString("due_time", this.DueTime)
            .SetDouble("upcharge_charges", this.UpchargeCharges ?? 0)
            .SetDouble("upcharge_charges_per", this.UpchargeChargesPer ?? 0)
            .SetString("express", this.Express)
            .SetDouble("express_amt", this.ExpressAmt ?? 0)
            .SetString("express_notification", this.ExpressNotification)
            .SetString("check_status", this.CheckStatus)
            .SetString("working_status", this.WorkingStatus)
            .SetString("internal_status", this.InternalStatus)
            .SetString("check_redo", this.CheckRedo)
            .SetString("created_emp_id", this.CreatedEmpId)
            .SetString("completed_time", this.CompletedTime)
            .SetString("completed_date", this.CompletedDate)
            .SetString("start_time", this.StartTime)
            .SetString("start_date", this.StartDate)
            .SetArray("invoice_wavier", this.InvoiceWavier?.ToMutableArray() ?? Enumerable.Empty<GalvoLin.Models.Core.InvoiceModel.InvoiceWavier>().ToMutableArray())
            ;
        }


    }



}
