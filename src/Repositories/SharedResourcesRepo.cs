/*
 * Reads shared lookup data from the default collection of the database supplied by DatabaseModule
 * and shapes it for option lists. Most methods run a SQL++ query against
 * AppConstants.DATABASE_NAME, filter documents by their type field, and either return each row as
 * a plain dictionary or map fields into OptionModel name and value pairs. Single branches are
 * fetched directly by document id, and GetFilterDates touches no data at all. Nothing is cached,
 * so each query method reads the database anew on every call.
 */
using Couchbase.Lite;
using Couchbase.Lite.Query;
using Newtonsoft.Json;
using System.Collections.Generic;
using GalvoLin.Models.Core.InvoiceModel;
using GalvoLin.Models.Core.BranchModel;
using GalvoLin.Modules;
using LanlenorDbService.Modules;
using GalvoLin.Models;
using System;

namespace GalvoLin.Repositories
{
    public class SharedResourcesRepo
    {
        private readonly Collection _collection;

        public SharedResourcesRepo(DatabaseModule databaseModule)
        {
            var database = databaseModule.GetDatabase();
            _collection = database.GetDefaultCollection();

        }

        /// <summary>
        /// Returns code and mall of active branch documents as raw row dictionaries keyed by the
        /// selected property names.
        /// </summary>
        public List<Dictionary<string, object>> GetBranchBasic()
        {
            string dbname = AppConstants.DATABASE_NAME;

            // TO_NUMBER sorts branch codes numerically, so "2" comes before "10", which plain
            // string ordering would reverse.
            string query = $@"
                SELECT br.code, br.mall
                FROM {dbname} AS br
                WHERE br.status = 'Active'
                AND br.type = 'branch'   
                ORDER BY TO_NUMBER(br.code) ASC";
            using var queryObj = _collection.CreateQuery(query);
            IResultSet resultSet = queryObj.Execute();
            List<Dictionary<string, object>> all_results = resultSet
                    .Select(result => result.ToDictionary())
                    .ToList();
            return all_results;
        }

        /// <summary>
        /// Collects product items from invoices that have at least one service of type Products, as
        /// OptionModel entries with the item name as Name and the item id as Value, deduplicated by
        /// name.
        /// </summary>
        public List<OptionModel> GetAllActiveProducts()
        {
            string dbname = AppConstants.DATABASE_NAME;

            string query = $@"
                SELECT invoice.*
                FROM {dbname} AS invoice
                WHERE ANY ins IN invoice.invoice_services SATISFIES ins.service_type = 'Products' END
                AND invoice.type = 'invoice'";

            using var queryObj = _collection.CreateQuery(query);

            IResultSet resultSet = queryObj.Execute();

            List<Dictionary<string, object>> all_results = resultSet
                .Select(result => result.ToDictionary())
                .ToList();

            List<OptionModel> products = new List<OptionModel>();

            if (all_results.Count > 0)
            {
                foreach (var result in all_results)
                {
                    // The code expects each row to hold the invoice under the key invoice; rows
                    // without it, or with a null value there, contribute nothing.
                    if (result.TryGetValue("invoice", out var invoiceValue) && invoiceValue != null)
                    {
                        // Deserialize invoice into strongly typed model
                        var invoiceJson = JsonConvert.SerializeObject(invoiceValue);
                        // The serialize-then-deserialize round trip lets Json.NET apply
                        // InvoiceModel's mapping to the nested row data; a null result skips the
                        // row.
                        var invoiceModel = JsonConvert.DeserializeObject<InvoiceModel>(invoiceJson);
                        if (invoiceModel != null)
                        {
                            foreach (var serviceModel in invoiceModel.InvoiceServices ?? new List<InvoiceService>())
                            {
                                // The query only proves that some service is Products, so each
                                // service is checked again here; the ordinal comparison means
                                // products or PRODUCTS is ignored.
                                if (string.Equals(serviceModel?.ServiceType ?? string.Empty, "Products", StringComparison.Ordinal))
                                {
                                    foreach (var item in serviceModel?.ItemList ?? new List<ItemList>())
                                    {
                                        // Null items still produce an entry with empty Name and
                                        // Value, which the dedup pass below then drops.
                                        products.Add(new OptionModel
                                        {
                                            Name = item?.ItemName ?? string.Empty,
                                            Value = item?.ItemId ?? string.Empty
                                        });
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // Deduplicate by Name and return
            var deduped = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            var uniqueProducts = new List<OptionModel>();
            foreach (var p in products)
            {
                // Only the first entry per name survives and case is ignored: Soap with id A
                // followed by soap with id B yields just Soap/A. Empty or null names are dropped.
                if (!string.IsNullOrEmpty(p?.Name) && deduped.Add(p.Name))
                {
                    uniqueProducts.Add(p);
                }
            }

            return uniqueProducts;
        }

        /// <summary>
        /// Builds the document id by prefixing branch_, so storeId 12 reads document branch_12;
        /// returns null when no such document exists.
        /// </summary>
        public BranchModel GetSingleBranch(string storeId)
        {
            string id = "branch_" + storeId;
            var document = _collection.GetDocument(id);
            if (document == null)
            {
                return null; // Return null if the document does not exist
            }

            var item_dictionary = document.ToDictionary();
            var jsonString = JsonConvert.SerializeObject(item_dictionary);
            return JsonConvert.DeserializeObject<BranchModel>(jsonString);
        }

        /// <summary>
        /// Returns region_id and region_name of active region documents; the query has no ORDER BY,
        /// so the order of rows is not fixed.
        /// </summary>
        public List<Dictionary<string, object>> GetRegionList()
        {
            string dbname = AppConstants.DATABASE_NAME;

            string query = $@"
                SELECT pr.region_id, pr.region_name
                FROM {dbname} AS pr
                WHERE pr.status = 'Active'
                AND pr.type = 'region'";
            using var queryObj = _collection.CreateQuery(query);
            IResultSet resultSet = queryObj.Execute();
            List<Dictionary<string, object>> all_results = resultSet
                    .Select(result => result.ToDictionary())
                    .ToList();

            return all_results;
        }

        public List<OptionModel> GetFilterDates()
        {
            // A new list is built on each call, so callers may change it freely. Note that None is
            // capitalised in Value, unlike the other values.
            List<OptionModel> data = new()
            {
                new OptionModel { Name = "None", Value = "None" },
                new OptionModel { Name = "Today", Value = "today" },
                new OptionModel { Name = "This Week", Value = "this_week" },
                new OptionModel { Name = "This Month", Value = "this_month" },
                new OptionModel { Name = "Last Week", Value = "last_week" },
                new OptionModel { Name = "Last Month", Value = "last_month" },
                new OptionModel { Name = "This Month + Last Month", Value = "this_last_month" },
                new OptionModel { Name = "Next Week", Value = "next_week" },
                new OptionModel { Name = "Next Month", Value = "next_month" },
                new OptionModel { Name = "Last Three Months", Value = "last_three" },
                new OptionModel { Name = "This Year", Value = "this_year" },
                new OptionModel { Name = "Last Year", Value = "last_year" }
            };

            return data;
        }

        /// <summary>
        /// Lists discount documents whose discount_type equals the argument, as OptionModel pairs
        /// of discount_name and id.
        /// </summary>
        public List<OptionModel> GetCouponList(string discountType)
        {
            var masterlist = new List<OptionModel>();

            string dbname = AppConstants.DATABASE_NAME;

            string query = $@"
                SELECT discount.*
                FROM {dbname} AS discount
                WHERE discount.type = 'discount' 
                AND discount.discount_type = $discountType ";
            using var queryObj = _collection.CreateQuery(query);
            // The type is bound as a query parameter rather than spliced into the text; a null
            // argument becomes an empty string, matching only discounts whose discount_type is
            // empty.
            queryObj.Parameters = new Parameters().SetString("discountType", discountType ?? string.Empty);
            IResultSet resultSet = queryObj.Execute();
            List<Dictionary<string, object>> all_results = resultSet
                    .Select(result => result.ToDictionary())
                    .ToList();
            foreach (var result in all_results)
            {
                if (result.TryGetValue("discount", out var discountValue))
                {
                    // Rows whose discount value is not a dictionary are skipped; a missing or null
                    // name or id becomes an empty string instead of dropping the row, so entries
                    // with empty Name or Value can appear.
                    if (discountValue is IDictionary<string, object> discountDict)
                    {
                        string discountName = discountDict.TryGetValue("discount_name", out var nameVal) && nameVal != null
                            ? Convert.ToString(nameVal) ?? string.Empty
                            : string.Empty;

                        string id = discountDict.TryGetValue("id", out var idVal) && idVal != null
                            ? Convert.ToString(idVal) ?? string.Empty
                            : string.Empty;

                        masterlist.Add(new OptionModel { Name = discountName, Value = id });
                    }
                }
            }
            return masterlist;
        }
    }
}
