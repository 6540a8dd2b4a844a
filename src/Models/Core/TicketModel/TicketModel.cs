/*
 * Models a support ticket together with the catalogue items it lists and the comments attached to
 * it. CatList and Comment each convert themselves to a Couchbase Lite dictionary with snake_case
 * keys, while TicketModel itself only carries the fields read from JSON by Newtonsoft.
 */
using Couchbase.Lite;
using Newtonsoft.Json;
using GalvoLin.Modules;
using System.Collections.Generic;

namespace GalvoLin.Models.Core.TicketModel
{
    // Ticket Model
    public class CatList : IConvertibleToDictionary
    {
        /// <summary>
        /// The empty-string defaults only hold when the JSON omits the key; an explicit null in the
        /// JSON still sets null.
        /// </summary>
        [JsonProperty("description")] public string? Description { get; set; } = "";
        [JsonProperty("name")] public string? Name { get; set; } = "";
        /// <summary>
        /// Keys here are snake_case, unlike the camelCase orderQty and totalQty of the invoice
        /// CategoryList, so JSON for one doesn't bind to the other's quantities.
        /// </summary>
        [JsonProperty("order_qty")] public int? OrderQty { get; set; }
        [JsonProperty("picture")] public string? Picture { get; set; } = "";
        [JsonProperty("price")] public double? Price { get; set; }
        [JsonProperty("qty")] public int? Qty { get; set; }
        [JsonProperty("total_qty")] public int? TotalQty { get; set; }
        [JsonProperty("status")] public string? Status { get; set; } = "";
        [JsonProperty("hq_status")] public string? HqStatus { get; set; } = "";

        /// <summary>
        /// Null numbers become 0; strings, which default to "", are stored as they are.
        /// </summary>
        public MutableDictionaryObject ToMutableDictionary()
        {
            var dic = new MutableDictionaryObject();

            dic.SetString("description", Description);
            dic.SetString("name", Name);
            dic.SetInt("order_qty", OrderQty ?? 0);
            dic.SetString("picture", Picture);
            dic.SetDouble("price", Price ?? 0);
            dic.SetInt("qty", Qty ?? 0);
            dic.SetInt("total_qty", TotalQty ?? 0);
            dic.SetString("status", Status);
            dic.SetString("hq_status", HqStatus);

            return dic;
        }
    }

    /// <summary>
    /// One comment on a ticket; Date is kept as text with no parsing.
    /// </summary>
    public class Comment : IConvertibleToDictionary
    {
        [JsonProperty("date")] public string? Date { get; set; } = "";
        [JsonProperty("store_id")] public string? StoreId { get; set; } = "";
        [JsonProperty("message")] public string? Message { get; set; } = "";

        public MutableDictionaryObject ToMutableDictionary()
        {
            var dic = new MutableDictionaryObject();

            dic.SetString("date", Date);
            dic.SetString("store_id", StoreId);
            dic.SetString("message", Message);

            return dic;
        }
    }

    /// <summary>
    /// Has no conversion to a Couchbase Lite document of its own; its CatList and Comments lists
    /// stay null when the JSON lacks them.
    /// </summary>
    public class TicketModel   
    {
        [JsonProperty("id")] public string? Id { get; set; }
        [JsonProperty("employee_id")] public string? EmployeeId { get; set; }
        [JsonProperty("employee_name")] public string? EmployeeName { get; set; }
        [JsonProperty("store_id")] public string? StoreId { get; set; }
        [JsonProperty("pos_id")] public string? PosId { get; set; }
        [JsonProperty("company_id")] public string? CompanyId { get; set; }
        [JsonProperty("store_name")] public string? StoreName { get; set; }
        [JsonProperty("date")] public string? Date { get; set; }
        [JsonProperty("request_type")] public string? RequestType { get; set; }
        [JsonProperty("urgency_level")] public string? UrgencyLevel { get; set; }
        [JsonProperty("item_name")] public string? ItemName { get; set; }
        [JsonProperty("cat_list")] public List<CatList>? CatList { get; set; }
        [JsonProperty("status")] public string? Status { get; set; }
        [JsonProperty("comments")] public List<Comment>? Comments { get; set; }
        [JsonProperty("seen_status")] public string? SeenStatus { get; set; }
        [JsonProperty("update_associate")] public string? UpdateAssociate { get; set; }
        [JsonProperty("updated_status_associate")] public string? UpdatedStatusAssociate { get; set; }
        [JsonProperty("updated_date")] public string? UpdatedDate { get; set; }
        [JsonProperty("type")] public string? Type { get; set; }
        /// <summary>
        /// HqStatus here is the ticket-level value, separate from the hq_status each CatList item
        /// carries.
        /// </summary>
        [JsonProperty("hq_status")] public string? HqStatus { get; set; }
    }
}
