/*
 * Defines the child records nested inside an invoice: taxes, transactions, waivers, sold items
 * with their ItemPopupList entries, and service discounts. Each class takes its JSON keys from
 * Newtonsoft's JsonProperty and implements IConvertibleToDictionary by building a Couchbase Lite
 * MutableDictionaryObject under the very same keys, so that an invoice can embed them as
 * dictionaries. ItemList is the only class here that holds a list of another class, and it hands
 * its ItemPopupList entries to ToMutableArray when it is converted. On the way out, nullable
 * numbers and flags fall back to their defaults, so null quantities become 0 and a null checked
 * flag becomes false.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Serialization;
using Newtonsoft.Json;
using Couchbase.Lite;
using GalvoLin.Modules;

namespace GalvoLin.Models.Core.InvoiceModel
{
    public class InvoiceTax : IConvertibleToDictionary
    {
        [JsonProperty("tax_name")]
        public string? TaxName { get; set; }

        [JsonProperty("tax_value")]
        public double? TaxValue { get; set; }

        /// <summary>
        /// The property is named TaxAmount but its key is tax_amt in both the JSON mapping and the
        /// dictionary, so lookups by key must use tax_amt.
        /// </summary>
        [JsonProperty("tax_amt")]
        public double? TaxAmount { get; set; }

        public MutableDictionaryObject ToMutableDictionary()
        {
            // A new dictionary is built on every call, so converting the same object twice gives
            // two separate dictionaries that share nothing.
            var obj = new MutableDictionaryObject();

            obj.SetString("tax_name", TaxName);
            obj.SetDouble("tax_value", TaxValue ?? default);
            obj.SetDouble("tax_amt", TaxAmount ?? default);

            return obj;
        }
    }

    public class InvoiceTransaction : IConvertibleToDictionary
    {
        [JsonProperty("time")]
        public string? Time { get; set; }

        [JsonProperty("invoice_id")]
        public string? InvoiceId { get; set; }

        [JsonProperty("method")]
        public string? Method { get; set; }

        [JsonProperty("extra_info")]
        public string? ExtraInfo { get; set; }

        /// <summary>
        /// Proceed, CreditNote and Sales are nullable doubles that ToMutableDictionary writes as
        /// 0.0 when null. For example, a transaction with only Sales = 25 set stores proceed 0,
        /// credit_note 0 and sales 25.
        /// </summary>
        [JsonProperty("proceed")]
        public double? Proceed { get; set; }

        [JsonProperty("credit_note")]
        public double? CreditNote { get; set; }

        [JsonProperty("branch_id")]
        public string? BranchId { get; set; }

        [JsonProperty("date")]
        public string? Date { get; set; }

        [JsonProperty("description")]
        public string? Description { get; set; }

        [JsonProperty("sales")]
        public double? Sales { get; set; }

        public MutableDictionaryObject ToMutableDictionary()
        {
            var obj = new MutableDictionaryObject();

            obj.SetString("time", Time);
            obj.SetString("invoice_id", InvoiceId);
            obj.SetString("method", Method);
            obj.SetString("extra_info", ExtraInfo);
            obj.SetDouble("proceed", Proceed ?? default);
            obj.SetDouble("credit_note", CreditNote ?? default);
            obj.SetString("branch_id", BranchId);
            obj.SetString("date", Date);
            obj.SetString("description", Description);
            obj.SetDouble("sales", Sales ?? default);

            return obj;
        }
    }

    public class InvoiceWavier : IConvertibleToDictionary
    {
        [JsonProperty("id")]
        public string? Id { get; set; }

        [JsonProperty("title")]
        public string? Title { get; set; }

        [JsonProperty("description")]
        public string? Description { get; set; }

        public MutableDictionaryObject ToMutableDictionary()
        {
            var obj = new MutableDictionaryObject();

            // All three fields are strings, and a null Id, Title or Description is passed to
            // SetString as null rather than replaced.
            obj.SetString("id", Id);
            obj.SetString("title", Title);
            obj.SetString("description", Description);

            return obj;
        }
    }

    public class ItemList : IConvertibleToDictionary
    {
        /// <summary>
        /// sales_item_id is typed double? here and is written with SetDouble, so a null value
        /// becomes 0.0 in the stored dictionary.
        /// </summary>
        [JsonProperty("sales_item_id")]
        public double? SalesItemId { get; set; }

        [JsonProperty("department_id")]
        public string? DepartmentId { get; set; }

        /// <summary>
        /// ItemQty is an int? and is written with SetInt, which keeps the stored quantity an
        /// integer; null becomes 0.
        /// </summary>
        [JsonProperty("item_qty")]
        public int? ItemQty { get; set; }

        [JsonProperty("item_net_total")]
        public double? ItemNetTotal { get; set; }

        [JsonProperty("status")]
        public string? Status { get; set; }

        [JsonProperty("fed_tax_amount")]
        public double? FedTaxAmount { get; set; }

        /// <summary>
        /// The list starts out empty, so JSON without item_popup_list still yields an empty
        /// collection. An explicit null from JSON is caught later by the guard in
        /// ToMutableDictionary.
        /// </summary>
        [JsonProperty("item_popup_list")]
        public List<ItemPopupList> ItemPopupList { get; set; } = new List<ItemPopupList>();

        [JsonProperty("item_detail_charges")]
        public double? ItemDetailCharges { get; set; }

        [JsonProperty("item_name")]
        public string? ItemName { get; set; }

        [JsonProperty("price")]
        public double? Price { get; set; }

        [JsonProperty("tax")]
        public string? Tax { get; set; }

        [JsonProperty("department_name")]
        public string? DepartmentName { get; set; }

        [JsonProperty("item_total")]
        public double? ItemTotal { get; set; }

        [JsonProperty("prov_tax_amount")]
        public double? ProvTaxAmount { get; set; }

        [JsonProperty("total_tax_amount")]
        public double? TotalTaxAmount { get; set; }

        [JsonProperty("item_id")]
        public string? ItemId { get; set; }

        [JsonProperty("tag3")]
        public string? Tag3 { get; set; }

        public MutableDictionaryObject ToMutableDictionary()
        {
            var obj = new MutableDictionaryObject();

            obj.SetDouble("sales_item_id", SalesItemId ?? default);
            obj.SetString("department_id", DepartmentId);
            obj.SetInt("item_qty", ItemQty ?? default);
            obj.SetDouble("item_net_total", ItemNetTotal ?? default);
            obj.SetString("status", Status);
            obj.SetDouble("fed_tax_amount", FedTaxAmount ?? default);
            // The pop-up entries are passed to ToMutableArray as part of this call, which nests
            // them inside the item dictionary. The ?? guard swaps a null list for an empty
            // sequence, so the extension never receives null.
            obj.SetArray("item_popup_list", (ItemPopupList ?? Enumerable.Empty<ItemPopupList>()).ToMutableArray());
            obj.SetDouble("item_detail_charges", ItemDetailCharges ?? default);
            obj.SetString("item_name", ItemName);
            obj.SetDouble("price", Price ?? default);
            obj.SetString("tax", Tax);
            obj.SetString("department_name", DepartmentName);
            obj.SetDouble("item_total", ItemTotal ?? default);
            obj.SetDouble("prov_tax_amount", ProvTaxAmount ?? default);
            obj.SetDouble("total_tax_amount", TotalTaxAmount ?? default);
            obj.SetString("item_id", ItemId);
            obj.SetString("tag3", Tag3);

            return obj;
        }
    }

    public class ItemPopupList : IConvertibleToDictionary
    {
        [JsonProperty("condition_price")]
        public double? ConditionPrice { get; set; }

        [JsonProperty("section_type")]
        public string? SectionType { get; set; }

        [JsonProperty("item_sp_id")]
        public string? ItemSpId { get; set; }

        [JsonProperty("item_sp_name")]
        public string? ItemSpName { get; set; }

        [JsonProperty("section_name")]
        public string? SectionName { get; set; }

        [JsonProperty("quantity")]
        public int? Quantity { get; set; }

        [JsonProperty("total_amount")]
        public double? TotalAmount { get; set; }

        [JsonProperty("checked_item")]
        public bool? CheckedItem { get; set; }

        [JsonProperty("status")]
        public string? Status { get; set; }

        public MutableDictionaryObject ToMutableDictionary()
        {
            var obj = new MutableDictionaryObject();

            obj.SetDouble("condition_price", ConditionPrice ?? default);
            obj.SetString("section_type", SectionType);
            obj.SetString("item_sp_id", ItemSpId);
            obj.SetString("item_sp_name", ItemSpName);
            obj.SetString("section_name", SectionName);
            obj.SetInt("quantity", Quantity ?? default);
            obj.SetDouble("total_amount", TotalAmount ?? default);
            // A null CheckedItem is stored as false, so after conversion an unset flag cannot be
            // told apart from an unchecked one.
            obj.SetBoolean("checked_item", CheckedItem ?? default);
            obj.SetString("status", Status);

            return obj;
        }
    }

    public class ServiceDiscount : IConvertibleToDictionary
    {
        [JsonProperty("id")]
        public string? Id { get; set; }

        [JsonProperty("discount_name")]
        public string? DiscountName { get; set; }

        /// <summary>
        /// Discount is stored as a bare number. DiscountMethod is only written beside it as a
        /// string, and nothing in this class combines the two.
        /// </summary>
        [JsonProperty("discount")]
        public double? Discount { get; set; }

        [JsonProperty("discount_method")]
        public string? DiscountMethod { get; set; }

        public MutableDictionaryObject ToMutableDictionary()
        {
            var obj = new MutableDictionaryObject();

            obj.SetString("id", Id);
            obj.SetString("discount_name", DiscountName);
            obj.SetDouble("discount", Discount ?? default);
            obj.SetString("discount_method", DiscountMethod);

            return obj;
        }
    }
}
