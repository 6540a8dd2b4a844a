/*
 * Carries one customer review record, read from JSON by the Newtonsoft names and written back to a
 * Couchbase Lite dictionary by ToMutableDictionary under the same snake_case keys. Every field is
 * nullable, so a record with missing keys still deserializes.
 */
namespace GalvoLin.Models.Core.InvoiceModel
{
    using System;
    using Couchbase.Lite;
    using Newtonsoft.Json;
    using GalvoLin.Modules;

    public class CustomerReview : IConvertibleToDictionary

    {
        [JsonProperty("id")] public string? Id { get; set; }
        [JsonProperty("branch_id")] public string? BranchId { get; set; }
        [JsonProperty("created_by")] public string? CreatedBy { get; set; }
        [JsonProperty("created_date")] public string? CreatedDate { get; set; }
        [JsonProperty("created_time")] public string? CreatedTime { get; set; }
        [JsonProperty("description")] public string? Description { get; set; }
        /// <summary>
        /// TotalAmount is the sole numeric field; every other value, including CreatedDate and
        /// CreatedTime, is kept as text.
        /// </summary>
        [JsonProperty("total_amount")] public double? TotalAmount { get; set; }
        [JsonProperty("receipt_content")] public string? ReceiptContent { get; set; }
        [JsonProperty("receipt_heading")] public string? ReceiptHeading { get; set; }
        [JsonProperty("type")] public string? Type { get; set; }
        [JsonProperty("status")] public string? Status { get; set; }
        [JsonProperty("priority")] public string? Priority { get; set; }
        [JsonProperty("receipt_id")] public string? ReceiptId { get; set; }

        /// <summary>
        /// Strings go in as they are, null included; a null TotalAmount is stored as 0, so a stored
        /// 0 can't be told apart from a missing amount.
        /// </summary>
        public MutableDictionaryObject ToMutableDictionary()
        {
            var dic = new MutableDictionaryObject();
            dic.SetString("id", Id);
            dic.SetString("branch_id", BranchId);
            dic.SetString("created_by", CreatedBy);
            dic.SetString("created_date", CreatedDate);
            dic.SetString("created_time", CreatedTime);
            dic.SetString("description", Description);
            dic.SetDouble("total_amount", TotalAmount ?? 0);
            dic.SetString("receipt_content", ReceiptContent);
            dic.SetString("receipt_heading", ReceiptHeading);
            dic.SetString("type", Type);
            dic.SetString("status", Status);
            dic.SetString("priority", Priority);
            dic.SetString("receipt_id", ReceiptId);
            return dic;
        }
    }

}
