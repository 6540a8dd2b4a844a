using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using GalvoLin.Modules;
using Couchbase.Lite;
namespace GalvoLin.Models.Core.CorporateModel
{
    /// <summary>
    /// One extra name/value field attached to a corporate account, both held as strings, with its
    /// own created and updated dates.
    /// </summary>
    public class CorporateMeta : IConvertibleToDictionary
    {
        /// <summary>
        /// corporate_id is read through DynamicToStringConverter, so the converter decides how the
        /// incoming JSON value becomes this string property.
        /// </summary>
        [JsonProperty("corporate_id")]
        [JsonConverter(typeof(DynamicToStringConverter))]
        public string? CorporateId { get; set; }

        [JsonProperty("field_name")]
        public string? FieldName { get; set; }

        [JsonProperty("field_value")]
        public string? FieldValue { get; set; }

        [JsonProperty("created_date")]
        public string? CreatedDate { get; set; }

        [JsonProperty("updated_date")]
        public string? UpdatedDate { get; set; }

        /// <summary>
        /// Writes all five strings under their JSON key names into a new dictionary. There are no
        /// numeric fields, so nothing is defaulted.
        /// </summary>
        public MutableDictionaryObject ToMutableDictionary()
        {
            var dictionary = new MutableDictionaryObject();
            dictionary.SetString("corporate_id", CorporateId);
            dictionary.SetString("field_name", FieldName);
            dictionary.SetString("field_value", FieldValue);
            dictionary.SetString("created_date", CreatedDate);
            dictionary.SetString("updated_date", UpdatedDate);
            return dictionary;
        }
    }
    public class CorporateModel
    {
        [JsonProperty("corporate_main_id")]
        [JsonConverter(typeof(DynamicToStringConverter))]
        public string? CorporateMainId { get; set; }

        [JsonProperty("account_type")]
        public string? AccountType { get; set; }

        [JsonProperty("corporate_id")]
        [JsonConverter(typeof(DynamicToStringConverter))]
        public string? CorporateId { get; set; }

        [JsonProperty("corporate_name")]
        public string? CorporateName { get; set; }

        [JsonProperty("title")]
        public string? Title { get; set; }

        [JsonProperty("address")]
        public string? Address { get; set; }

        [JsonProperty("contact")]
        public string? Contact { get; set; }

        [JsonProperty("email")]
        public string? Email { get; set; }

        [JsonProperty("description")]
        public string? Description { get; set; }

        [JsonProperty("corporate_limit")]
        public int? CorporateLimit { get; set; }

        [JsonProperty("fax")]
        public string? Fax { get; set; }

        [JsonProperty("emp_no")]
        [JsonConverter(typeof(DynamicToStringConverter))]
        public string? EmpNo { get; set; }

        [JsonProperty("po_no")]
        [JsonConverter(typeof(DynamicToStringConverter))]
        public string? PoNo { get; set; }

        [JsonProperty("requisition_form")]
        public string? RequisitionForm { get; set; }

        [JsonProperty("price_list_id")]
        [JsonConverter(typeof(DynamicToStringConverter))]
        public string? PriceListId { get; set; }

        [JsonProperty("status")]
        public string? Status { get; set; }

        [JsonProperty("corporate_meta")]
        public List<CorporateMeta>? CorporateMeta { get; set; }

        [JsonProperty("created_date")]
        public string? CreatedDate { get; set; }

        [JsonProperty("updated_date")]
        public string? UpdatedDate { get; set; }

        [JsonProperty("type")]
        public string? Type { get; set; }

        [JsonProperty("branch_id")]
        [JsonConverter(typeof(DynamicToStringConverter))]
        public string BranchId { get; set; } = string.Empty;
    }


    public static class CorporateModelExtensions
    {
        /// <summary>
        /// Writes the account into the given document and returns that same instance, so the caller
        /// chooses the document and its id and can chain further calls. Fields are set in place
        /// rather than replacing the document, so keys this method does not touch keep their
        /// values.
        /// </summary>
        public static MutableDocument ToDocument(
            this CorporateModel instance,
            MutableDocument d
        )
        {
            d.SetString("corporate_main_id", instance.CorporateMainId);
            d.SetString("account_type", instance.AccountType);
            d.SetString("corporate_id", instance.CorporateId);
            d.SetString("corporate_name", instance.CorporateName);
            d.SetString("title", instance.Title);
            d.SetString("address", instance.Address);
            d.SetString("contact", instance.Contact);
            d.SetString("email", instance.Email);
            d.SetString("description", instance.Description);
            // Skipping the write on null keeps any corporate_limit already in d. For example, a
            // document holding 500 keeps 500 when CorporateLimit is null, while each string field
            // is always written.
            if (instance.CorporateLimit.HasValue)
            {
                d.SetInt("corporate_limit", instance.CorporateLimit.Value);
            }
            d.SetString("fax", instance.Fax);
            d.SetString("emp_no", instance.EmpNo);
            d.SetString("po_no", instance.PoNo);
            d.SetString("requisition_form", instance.RequisitionForm);
            d.SetString("price_list_id", instance.PriceListId);
            d.SetString("status", instance.Status);
            // A null meta list is written as an empty array, so after this call corporate_meta is
            // always present as an array.
            if (instance.CorporateMeta != null)
            {
                d.SetArray(
                    "corporate_meta",
                    instance.CorporateMeta.ToMutableArray()
                );
            }
            else
            {
                d.SetArray(
                    "corporate_meta",
                    Enumerable.Empty<CorporateMeta>().ToMutableArray()
                );
            }
            d.SetString("branch_id", instance.BranchId);
            d.SetString("created_date", instance.CreatedDate);
            d.SetString("updated_date", instance.UpdatedDate);
            d.SetString("type", instance.Type);
            return d;
        }
    }
}
