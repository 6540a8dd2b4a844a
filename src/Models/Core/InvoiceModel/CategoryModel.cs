/*
 * Describes a category with its nested items and flattens it into a Couchbase Lite dictionary.
 * ToMutableDictionary copies each string property under its JSON key and turns CategoryList into
 * an array through ToMutableArray, so the nested items are stored inside the same dictionary.
 */
using Couchbase.Lite;
using Newtonsoft.Json;
using GalvoLin.Modules;
using System;
using System.Collections.Generic;
using System.Linq;

namespace GalvoLin.Models.Core.InvoiceModel
{
    public class CategoryModel : IConvertibleToDictionary
    {

        [JsonProperty("branch_id")]
        public string? BranchId { get; set; }

        /// <summary>
        /// Starts as an empty list, but JSON holding null or code assigning null can still leave it
        /// null.
        /// </summary>
        [JsonProperty("category_list")]
        public List<CategoryList> CategoryList { get; set; } = new();

        [JsonProperty("category_name")]
        public string? CategoryName { get; set; }

        [JsonProperty("category_type")]
        public string? CategoryType { get; set; }

        [JsonProperty("created_date")]
        public string? CreatedDate { get; set; }

        [JsonProperty("description")]
        public string? Description { get; set; }

        [JsonProperty("id")]
        public string? Id { get; set; }

        [JsonProperty("status")]
        public string? Status { get; set; }

        [JsonProperty("type")]
        public string? Type { get; set; }

        [JsonProperty("updated_date")]
        public string? UpdatedDate { get; set; }

        /// <summary>
        /// Only strings and the item array are written; CreatedDate and UpdatedDate are copied as
        /// the text they hold, with no date parsing.
        /// </summary>
        public MutableDictionaryObject ToMutableDictionary()
        {
            var dictionary = new MutableDictionaryObject();
            dictionary.SetString("branch_id", BranchId);
            dictionary.SetString("category_name", CategoryName);
            dictionary.SetString("category_type", CategoryType);
            dictionary.SetString("created_date", CreatedDate);
            dictionary.SetString("description", Description);
            dictionary.SetString("id", Id);
            dictionary.SetString("status", Status);
            dictionary.SetString("type", Type);
            dictionary.SetString("updated_date", UpdatedDate);
            // The fallback to an empty sequence means category_list is written as an array even
            // when the property is null.
            dictionary.SetArray("category_list", (CategoryList ?? Enumerable.Empty<CategoryList>()).ToMutableArray());

            return dictionary;
        }
    }
}
