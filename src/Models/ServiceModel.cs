/*
 * Defines a service record and several small data holders. ServiceModel binds its snake_case JSON
 * keys through Newtonsoft attributes and prints every field through ToString. It also copies
 * itself into a Couchbase Lite MutableDictionaryObject under the same keys. TxnInvoiceQueryResult
 * bundles an invoice with its customer, schedule, fit names and redo options. The other classes
 * carry name-value options, dashboard comments, notification counts and weekly deposit lists.
 */
using System;
using Couchbase.Lite;
using Newtonsoft.Json;
using GalvoLin.Models.Core.InvoiceModel;

namespace GalvoLin.Models
{
    public class ServiceModel
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("picture")]
        public string Picture { get; set; }

        [JsonProperty("priority")]
        public int? Priority { get; set; }

        [JsonProperty("service_type")]
        public string ServiceType { get; set; }

        [JsonProperty("status")]
        public string Status { get; set; }

        [JsonProperty("created_date")]
        public string CreatedDate { get; set; }

        [JsonProperty("branch_id")]
        public string BranchId { get; set; }

        [JsonProperty("updated_date")]
        public string UpdatedDate { get; set; }

        [JsonProperty("type")]
        public string Type { get; set; }
        
        public override string ToString()
        {
            // Null properties print as empty text inside the interpolated string.
            return $"ServiceModel(id: {Id}, name: {Name}, picture: {Picture}, priority: {Priority}, " +
                   $"serviceType: {ServiceType}, status: {Status}, createdDate: {CreatedDate}, " +
                   $"branchId: {BranchId}, updatedDate: {UpdatedDate}, type: {Type})";
        }
        /// <summary>
        /// Builds a Couchbase Lite dictionary whose keys match the JsonProperty names, so data
        /// stored this way uses the same key names as the JSON form.
        /// </summary>
        public MutableDictionaryObject ToMutableDictionary()
        {
            var dictionary = new MutableDictionaryObject();
            dictionary.SetString("id", Id);
            dictionary.SetString("name", Name);
            dictionary.SetString("picture", Picture);
            // A null Priority is stored as 0, so once saved, a service with no priority cannot be
            // told apart from one with priority 0.
            dictionary.SetInt("priority", Priority.GetValueOrDefault());
            dictionary.SetString("service_type", ServiceType);
            dictionary.SetString("status", Status);
            dictionary.SetString("created_date", CreatedDate);
            dictionary.SetString("branch_id", BranchId);
            dictionary.SetString("updated_date", UpdatedDate);
            dictionary.SetString("type", Type);
            return dictionary;
        }
    }
    public class TxnInvoiceQueryResult
    {
        public Core.InvoiceModel.InvoiceModel Invoice { get; set; }
        /// <summary>
        /// Customer is typed as object, so callers must cast or inspect it before use.
        /// </summary>
        public object Customer { get; set; }
        public ScheduleModel Schedule { get; set; }
        public System.Collections.Generic.List<SewInName> FitNames { get; set; }
        public System.Collections.Generic.List<OptionModel> RedoList { get; set; }
    }
    public class SewInName
    {
        public string id { get; set; }
        public string ef { get; set; }
        public string en { get; set; }
    }
    public class OptionModel
    {
        public string Name { get; set; }
        public string Value { get; set; }
    }
    public class DashComments
    {
        public string Date { get; set; }
        public string Message { get; set; }
        [JsonProperty("store_id")]
        public string StoreId { get; set; }
    }
    public class DashNotificationCount
    { 
        [JsonProperty("seen_status")]
        public string SeenStatus { get; set; }
        /// <summary>
        /// comments has no JsonProperty attribute, so Newtonsoft uses the property name itself as
        /// the key.
        /// </summary>
        public DashComments comments { get; set; } 
    }
    public class WeeksDepositModel
    {
        /// <summary>
        /// The three lists are independent, and nothing here makes them the same length.
        /// </summary>
        public System.Collections.Generic.List<double> deposit_amount { get; set; }
        public System.Collections.Generic.List<string> deposit_associate { get; set; }
        public System.Collections.Generic.List<string> deposit_date { get; set; }
        
    }
}
