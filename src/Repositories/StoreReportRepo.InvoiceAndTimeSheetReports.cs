/*
 * Builds flat report rows for one store and date range from invoice and store-hours documents in a
 * Couchbase Lite collection. Each method runs one parameterized query on _collection and copies
 * every result row into a dictionary before reading it. It then maps the rows to report models,
 * either key by key or by passing the stored document through JSON into InvoiceModel or
 * StoreHoursModel. The corporate and time-sheet reports also look up one related record per
 * invoice or entry, through _corporateRepo or _sharedResourceRepo. Item-based reports emit one row
 * per line item, and time-sheet rows are grouped per employee and sorted by hours.
 */
using Couchbase.Lite;
using Couchbase.Lite.Query;
using Newtonsoft.Json;
using GalvoLin.Models;
using GalvoLin.Models.Core.BranchModel;
using GalvoLin.Models.Core.CorporateModel;
using GalvoLin.Models.Core.EmployeeModel;
using GalvoLin.Models.Core.InvoiceModel;
using GalvoLin.Models.Core.StoreHoursModel;
using System.Dynamic;
namespace GalvoLin.Repositories
{
    public partial class StoreReportRepo
    {
        /// <summary>
        /// Returns one row per referral invoice of the store in the date range. An empty or
        /// whitespace referralId means every referral; otherwise only invoices whose
        /// referal_or_corp_id equals it are returned.
        /// </summary>
        public List<ReferralInvoicesReportModel> ReferralInvoicesReport(string activeStoreId, string dateFrom, string dateTo, string referralId = "")
        {
            var result = new List<ReferralInvoicesReportModel>();
            // The collection name is spliced into the FROM clause as text because a name cannot be
            // bound like a value. Every other value reaches the query through $-parameters. The
            // dates are bound as strings, so BETWEEN compares them as text and only works when the
            // stored and passed formats sort the same way.
            string databaseName = Modules.AppConstants.DATABASE_NAME;

            // Get all referral invoices
            var query = $@"
                SELECT
                    invoice.branch_code,
                    invoice.branch_name,
                    invoice.customer,
                    invoice.customer_tel,
                    invoice.cus_id,
                    invoice.referal_or_corp_id,
                    invoice.referral_or_corp_name,
                    invoice.id,
                    invoice.date,
                    invoice.time_entrance,
                    invoice.total_bill,
                    invoice.payment_method
                FROM {databaseName} AS invoice
                WHERE invoice.date BETWEEN $dateFrom AND $dateTo
                    AND invoice.referal_or_corp = 'Referral'
                    AND invoice.store_id = $activeStoreId
                    AND invoice.type = 'invoice'";

            // The extra condition is appended only when referralId has text. The same
            // IsNullOrWhiteSpace test guards the binding below, so the $referralId placeholder and
            // its value always appear together.
            var queryWithParams = string.IsNullOrWhiteSpace(referralId)
                ? query
                : query + " AND invoice.referal_or_corp_id = $referralId";

            using (IQuery q = _collection.CreateQuery(queryWithParams))
            {
                // Each SetString name must match a $-name in the query text exactly, without the
                // dollar sign.
                var parameters = new Parameters()
                    .SetString("dateFrom", dateFrom)
                    .SetString("dateTo", dateTo)
                    .SetString("activeStoreId", activeStoreId);
                if (!string.IsNullOrWhiteSpace(referralId))
                {
                    parameters.SetString("referralId", referralId);
                }
                q.Parameters = parameters;

                IResultSet rs = q.Execute();

                // Read each result into a dictionary now to avoid referencing Result outside this scope
                var rawDicts = rs.Select(r => r.ToDictionary())
                                .ToList();

                // With no rows the loop is skipped and the empty list is returned, the same result
                // the loop would give.
                if (rawDicts.Count > 0)
                {
                    foreach (var d in rawDicts)
                    {
                        // map keys -> model properties
                        var referralInvoice = new ReferralInvoicesReportModel
                        {
                            branchCode = d.TryGetValue("branch_code", out var v0) && v0 != null ? Convert.ToString(v0) ?? string.Empty : string.Empty,
                            branchName = d.TryGetValue("branch_name", out var v1) && v1 != null ? Convert.ToString(v1) ?? string.Empty : string.Empty,
                            customer = d.TryGetValue("customer", out var v2) && v2 != null ? Convert.ToString(v2) ?? string.Empty : string.Empty,
                            customerTel = d.TryGetValue("customer_tel", out var v3) && v3 != null ? Convert.ToString(v3) ?? string.Empty : string.Empty,
                            cusId = d.TryGetValue("cus_id", out var v4) && v4 != null ? Convert.ToString(v4) ?? string.Empty : string.Empty,
                            referalOrCorpId = d.TryGetValue("referal_or_corp_id", out var v5) && v5 != null ? Convert.ToString(v5) ?? string.Empty : string.Empty,
                            referralOrCorpName = d.TryGetValue("referral_or_corp_name", out var v6) && v6 != null ? Convert.ToString(v6) ?? string.Empty : string.Empty,
                            id = d.TryGetValue("id", out var v7) && v7 != null ? Convert.ToString(v7) ?? string.Empty : string.Empty,
                            date = d.TryGetValue("date", out var v8) && v8 != null ? Convert.ToString(v8) : string.Empty,
                            timeEntrance = d.TryGetValue("time_entrance", out var v9) && v9 != null ? Convert.ToString(v9) : string.Empty,
                            totalBill = d.TryGetValue("total_bill", out var v10) && v10 != null ? Convert.ToDouble(v10) : (double?)0.0,
                            paymentMethod = d.TryGetValue("payment_method", out var v11) && v11 != null ? Convert.ToString(v11) ?? string.Empty : string.Empty
                        };

                        result.Add(referralInvoice);
                    }
                }

                // Returning inside the using block still disposes the query on the way out.
                return result;
            }
        }

        /// <summary>
        /// Returns one row per line item of every corporate invoice in range, so an invoice with no
        /// services or no items adds nothing. SELECT invoice places the whole document under the
        /// "invoice" key of each row.
        /// </summary>
        public List<CorporateReportModel> CorporateReport(string activeStoreId, string dateFrom, string dateTo)
        {
            var result = new List<CorporateReportModel>();
            string databaseName = Modules.AppConstants.DATABASE_NAME;

            // Get all corporate invoices
            var query = $@"
                SELECT invoice
                FROM {databaseName} AS invoice
                WHERE invoice.date BETWEEN $dateFrom AND $dateTo
                    AND invoice.referal_or_corp = 'Corporate'
                    AND invoice.store_id = $activeStoreId
                    AND invoice.type = 'invoice'";

            using (IQuery q = _collection.CreateQuery(query))
            {
                q.Parameters = new Parameters()
                    .SetString("dateFrom", dateFrom)
                    .SetString("dateTo", dateTo)
                    .SetString("activeStoreId", activeStoreId);

                IResultSet rs = q.Execute();
                // The rows are materialized into plain dictionaries up front, so the loop below,
                // which calls another repository, never holds a live result set.
                var rawResults = rs.Select(r => r.ToDictionary()).ToList();

                foreach (var raw in rawResults)
                {
                    // Rows without a usable "invoice" entry are skipped rather than failing the
                    // report.
                    if (!raw.TryGetValue("invoice", out var invoiceObj) || invoiceObj == null) continue;

                    // Serializing the dictionary and reading it back lets Newtonsoft map the
                    // stored keys onto the typed InvoiceModel properties. A document that does not
                    // fit the model throws here.
                    string invoiceJson = JsonConvert.SerializeObject(invoiceObj);
                    var invoiceData = JsonConvert.DeserializeObject<InvoiceModel>(invoiceJson);

                    if (invoiceData == null) continue;

                    // The lookup runs once per invoice, before the item loops, so all rows of an
                    // invoice share one address. A null corporate id is passed as an empty string,
                    // and a null result leaves the address empty.
                    CorporateModel? _corporateModel = _corporateRepo.GetSingleCorporate(invoiceData.ReferalOrCorpId ?? string.Empty);

                    var invoiceServices = invoiceData.InvoiceServices ?? new List<InvoiceService>();

                    foreach (var items in invoiceServices)
                    {
                        var itemLists = items.ItemList ?? new List<ItemList>();

                        foreach (var item in itemLists)
                        {
                            // Invoice-level values are copied onto every item row. For example, an
                            // invoice with two services holding three and one items yields four
                            // rows that all carry the same totalPaid, so summing totalPaid across
                            // rows counts that invoice four times.
                            var corpModel = new CorporateReportModel
                            {
                                accountType = invoiceData.AccountType,
                                branchCode = invoiceData.BranchCode,
                                branchName = invoiceData.BranchName,
                                corpEmp = invoiceData.CorpEmp,
                                corpPo = invoiceData.CorpPo,
                                corpReq = invoiceData.CorpReq,
                                corporateMeta = invoiceData.CorporateMeta ?? new List<GalvoLin.Models.Core.InvoiceModel.CorporateMeta>(),
                                invoiceTaxes = invoiceData.InvoiceTaxes,
                                taxCode = invoiceData.TaxCode,
                                cusId = invoiceData.CusId,
                                customer = invoiceData.Customer,
                                customerTel = invoiceData.CustomerTel,
                                date = invoiceData.Date,
                                id = invoiceData.Id,
                                itemDetailCharges = item.ItemDetailCharges,
                                taxAmountPrice = invoiceData.TaxAmountPrice,
                                itemId = item.ItemId,
                                itemName = item.ItemName,
                                itemQty = item.ItemQty,
                                price = item.Price,
                                status = item.Status,
                                itemTotal = item.ItemTotal,
                                totalPaid = invoiceData.TotalPaid,
                                referalOrCorpId = invoiceData.ReferalOrCorpId,
                                referralOrCorpName = invoiceData.ReferralOrCorpName,
                                address = _corporateModel?.Address ?? "",
                                serviceName = items.ServiceName,
                                timeEntrance = invoiceData.TimeEntrance
                            };

                            result.Add(corpModel);
                        }
                    }
                }

                return result;
            }
        }

        /// <summary>
        /// Returns one row per item of the matching service lines of every invoice in range. The
        /// query does no service filtering; it is done in code per service.
        /// </summary>
        public List<DrycleanInvoiceReportModel> DrycleanInvoiceReport(string activeStoreId, string dateFrom, string dateTo)
        {
            var result = new List<DrycleanInvoiceReportModel>();
            string databaseName = Modules.AppConstants.DATABASE_NAME;

            // Get all invoices; drycleaning lines (serviceId "12") are picked below
            var query = $@"
                SELECT invoice
                FROM {databaseName} AS invoice
                WHERE invoice.date BETWEEN $dateFrom AND $dateTo
                    AND invoice.store_id = $activeStoreId
                    AND invoice.type = 'invoice'";

            using (IQuery q = _collection.CreateQuery(query))
            {
                q.Parameters = new Parameters()
                    .SetString("dateFrom", dateFrom)
                    .SetString("dateTo", dateTo)
                    .SetString("activeStoreId", activeStoreId);

                IResultSet rs = q.Execute();
                // Read raw results (as dictionaries) and close them before creating other queries
                var rawResults = rs.Select(r => r.ToDictionary()).ToList();

                foreach (var raw in rawResults)
                {
                    if (!raw.TryGetValue("invoice", out var invoiceObj) || invoiceObj == null) continue;

                    string invoiceJson = JsonConvert.SerializeObject(invoiceObj);
                    var invoiceData = JsonConvert.DeserializeObject<InvoiceModel>(invoiceJson);

                    if (invoiceData == null) continue;

                    var invoiceServices = invoiceData.InvoiceServices ?? new List<InvoiceService>();

                    foreach (var items in invoiceServices)
                    {
                        // Null entries in the services list are skipped so that reading ServiceId
                        // cannot throw.
                        if (items == null) continue;
                        // This is an exact, case-sensitive string match on the service id.
                        if (items.ServiceId == "12")
                        {
                            var itemLists = items.ItemList ?? new List<ItemList>();

                            foreach (var item in itemLists)
                            {
                                // sector is filled from the item's department name, and price and
                                // quantity come from the item rather than the service.
                                var drycleanModel = new DrycleanInvoiceReportModel
                                {
                                    branchCode = invoiceData.BranchCode,
                                    branchName = invoiceData.BranchName,
                                    customer = invoiceData.Customer,
                                    cusId = invoiceData.CusId,
                                    date = invoiceData.Date,
                                    id = invoiceData.Id,
                                    itemDetailCharges = item.ItemDetailCharges,
                                    sector = item.DepartmentName,
                                    itemName = item.ItemName,
                                    itemId = item.ItemId,
                                    itemQty = item.ItemQty,
                                    price = item.Price,
                                    timeEntrance = invoiceData.TimeEntrance
                                };

                                result.Add(drycleanModel);
                            }
                        }
                    }
                }

                return result;
            }
        }
        /// <summary>
        /// Returns product line items of invoices in range. An exactly empty productId returns
        /// every product item; any other value, including whitespace or null, keeps only items
        /// whose ItemId equals it.
        /// </summary>
        public List<ProductInvoiceReportModel> ProductInvoicesReport(string activeStoreId, string dateFrom, string dateTo, string productId)
        {
            var result = new List<ProductInvoiceReportModel>();
            string databaseName = Modules.AppConstants.DATABASE_NAME;

            // Get all invoices
            var query = $@"
                SELECT invoice
                FROM {databaseName} AS invoice
                WHERE invoice.date BETWEEN $dateFrom AND $dateTo
                    AND invoice.store_id = $activeStoreId
                    AND invoice.type = 'invoice'";

            using (IQuery q = _collection.CreateQuery(query))
            {
                q.Parameters = new Parameters()
                    .SetString("dateFrom", dateFrom)
                    .SetString("dateTo", dateTo)
                    .SetString("activeStoreId", activeStoreId);

                IResultSet rs = q.Execute();

                // Read each result into a dictionary now to avoid referencing Result outside this scope
                var rawDicts = rs.Select(r => r.ToDictionary())
                                .ToList();

                // The two branches are identical except for the ItemId check. Any change to the
                // mapping has to be made in both.
                if (productId == "")
                {
                    foreach (var d in rawDicts)
                    {
                        if (!d.TryGetValue("invoice", out var invoiceObj) || invoiceObj == null) continue;

                        string invoiceJson = JsonConvert.SerializeObject(invoiceObj);
                        var invoiceData = JsonConvert.DeserializeObject<InvoiceModel>(invoiceJson);

                        if (invoiceData == null) continue;

                        var invoiceServices = invoiceData.InvoiceServices ?? new List<InvoiceService>();

                        foreach (var items in invoiceServices)
                        {
                            // Null service entries are skipped before their ServiceType is read.
                            if (items == null) continue;
                            // Only services whose ServiceType is exactly "Products",
                            // case-sensitive, contribute rows.
                            if (items.ServiceType == "Products")
                            {
                                var itemLists = items.ItemList ?? new List<ItemList>();

                                foreach (var item in itemLists)
                                {
                                    // qty is the service-level quantity, repeated on each item row
                                    // of that service, while itemQty is the item's own quantity.
                                    var prodModel = new ProductInvoiceReportModel
                                    {
                                        branchCode = invoiceData.BranchCode,
                                        branchName = invoiceData.BranchName,
                                        customer = invoiceData.Customer,
                                        customerTel = invoiceData.CustomerTel,
                                        cusId = invoiceData.CusId,
                                        departmentName = item.DepartmentName,
                                        itemName = item.ItemName,
                                        itemQty = item.ItemQty,
                                        qty = items.Qty,
                                        price = item.Price,
                                        id = invoiceData.Id,
                                        serviceName = items.ServiceName,
                                        date = invoiceData.Date,
                                        itemTotal = item.ItemTotal,
                                        timeEntrance = invoiceData.TimeEntrance
                                    };

                                    result.Add(prodModel);
                                }
                            }
                        }

                    }
                    return result;
                }

                else
                {
                    foreach (var d in rawDicts)
                    {
                        if (!d.TryGetValue("invoice", out var invoiceObj) || invoiceObj == null) continue;

                        string invoiceJson = JsonConvert.SerializeObject(invoiceObj);
                        var invoiceData = JsonConvert.DeserializeObject<InvoiceModel>(invoiceJson);

                        if (invoiceData == null) continue;

                        var invoiceServices = invoiceData.InvoiceServices ?? new List<InvoiceService>();

                        foreach (var items in invoiceServices)
                        {
                            // The null check and the "Products" filter repeat the first branch, so
                            // both branches treat the same services as product lines.
                            if (items == null) continue;
                            if (items.ServiceType == "Products")
                            {
                                var itemLists = items.ItemList ?? new List<ItemList>();

                                foreach (var item in itemLists)
                                {
                                    // The == operator here compares string contents ordinally. A
                                    // null productId therefore matches items whose ItemId is null.
                                    if (item.ItemId == productId)
                                    {
                                        var prodModel = new ProductInvoiceReportModel
                                        {
                                            branchCode = invoiceData.BranchCode,
                                            branchName = invoiceData.BranchName,
                                            customer = invoiceData.Customer,
                                            customerTel = invoiceData.CustomerTel,
                                            cusId = invoiceData.CusId,
                                            departmentName = item.DepartmentName,
                                            itemName = item.ItemName,
                                            itemQty = item.ItemQty,
                                            qty = items.Qty,
                                            price = item.Price,
                                            id = invoiceData.Id,
                                            serviceName = items.ServiceName,
                                            date = invoiceData.Date,
                                            itemTotal = item.ItemTotal,
                                            timeEntrance = invoiceData.TimeEntrance
                                        };

                                        result.Add(prodModel);
                                    }
                                }
                            }
                        }

                    }
                    return result;
                }
            }
        }

        /// <summary>
        /// Returns time-sheet rows built from the hours entries of store_hours documents, merged
        /// per employee and ordered by total hours.
        /// </summary>
        public List<TimeSheetReportModel> TimeSheetList(string activeStoreId, string dateFrom, string dateTo)
        {
            var result = new List<TimeSheetReportModel>();
            string databaseName = Modules.AppConstants.DATABASE_NAME;

            // Get store hours documents for the branch and filter by logged_date inside HoursList
            var query = $@"
            SELECT sh.*
            FROM {databaseName} AS sh
            WHERE ANY hl IN sh.hours_list SATISFIES hl.logged_date BETWEEN $dateFrom AND $dateTo END
                AND ANY hl IN sh.hours_list SATISFIES hl.branch_id = $activeStoreId END
                AND sh.type = 'store_hours'";

            // The two ANY clauses are checked independently, so a document also matches when one
            // entry is in range and a different entry has the branch. That is why each entry is
            // checked again below.
            using (IQuery q = _collection.CreateQuery(query))
            {
                q.Parameters = new Parameters()
                    .SetString("dateFrom", dateFrom)
                    .SetString("dateTo", dateTo)
                    .SetString("activeStoreId", activeStoreId);

                IResultSet rs = q.Execute();

                // Read results as dictionaries once to avoid concurrent properties-enumeration
                var rawResults = rs.Select(r => r.ToDictionary()).ToList();

                foreach (var d in rawResults)
                {
                    // Rows lacking an "sh" entry, or whose value is not a string-keyed dictionary,
                    // produce nothing.
                    if (!d.TryGetValue("sh", out var shObj) || shObj == null) continue;

                    // The "sh" property is an IDictionary; serialize to JSON and deserialize into model
                    if (shObj is IDictionary<string, object?> dict)
                    {
                        // The JSON round trip maps the stored keys onto StoreHoursModel and its
                        // HoursList entries.
                        string shJson = JsonConvert.SerializeObject(dict);
                        var storeHours = JsonConvert.DeserializeObject<StoreHoursModel>(shJson);

                        if (storeHours == null) continue;

                        var hoursList = storeHours.HoursList ?? new List<HoursListModel>();

                        foreach (var hours in hoursList)
                        {
                            // Null hour entries are skipped so that their fields can be read
                            // safely.
                            if (hours == null) continue;

                            // Strict checks: logged_date must be between the requested dates and branch must match
                            string loggedDateStr = hours.LoggedDate ?? string.Empty;
                            // Null dates and branch ids become empty strings before the checks, so
                            // they reach the helper and the comparison as empty text.
                            string branchId = hours.BranchId ?? string.Empty;

                            // Both conditions are applied to the same entry, which the query alone
                            // does not guarantee. The branch comparison is ordinal and therefore
                            // case-sensitive.
                            if (Helpers.DateHelpers.IsDateBetween(loggedDateStr, dateFrom, dateTo) &&
                                string.Equals(branchId, activeStoreId, StringComparison.Ordinal))
                            {
                                // The branch is fetched once per matching entry with no caching. A
                                // missing branch leaves costCenter empty.
                                var branch = _sharedResourceRepo.GetSingleBranch(branchId);

                                // totalHrs takes the approved hours, and the branch name from the
                                // entry fills the mall column.
                                var entry = new TimeSheetReportModel
                                {
                                    shiftDate = loggedDateStr,
                                    totalHrs = hours.ApproveHrs,
                                    code = branchId,
                                    costCenter = branch?.CostCenter ?? string.Empty,
                                    mall = hours.BranchName ?? string.Empty,
                                    employeeId = hours.EmployeeId ?? string.Empty,
                                    employeeName = hours.EmployeeName ?? string.Empty,
                                    jobClass = hours.JobClass ?? string.Empty
                                };

                                result.Add(entry);
                            }
                        }
                    }
                }

                // The rows are regrouped by employee through the helper. The report then holds one
                // row per group, in whatever form the helper produces.
                var grouped = Modules.UtilityHelpers.GroupByEmployeeId(result);

                result = grouped.Values.ToList();

                // Nullable.Compare sorts in ascending order and places rows with null hours first.
                // List.Sort is not stable, so rows with equal hours may come back in any order.
                result.Sort((a, b) => Nullable.Compare<double>(a.totalHrs, b.totalHrs));
                return result;
            }
        }
    }
}
