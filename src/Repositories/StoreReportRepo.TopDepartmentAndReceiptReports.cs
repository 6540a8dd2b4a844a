/*
 * Builds report rows for one store over a date range by running parameterized SQL++ queries
 * through Couchbase Lite against _collection, then reshaping each result row into dictionaries or
 * typed report models. Each method binds the store id and the two date strings as query
 * parameters, turns the result set into a list of dictionaries, and numbers its output rows from
 * 1. The department and dry-cleaner rankings also take a comparison operator and an amount that
 * filter totals. The refund, redo and transaction reports round-trip rows through JSON to reach
 * typed models, then copy fields across into the report models. Each call creates, runs and
 * disposes its own query.
 */
using Couchbase.Lite;
using Couchbase.Lite.Query;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Globalization;
using GalvoLin.Models;
using GalvoLin.Models.Core.InvoiceModel;
using GalvoLin.Models.Core.VoidReceiptModel;
using GalvoLin.Modules;

namespace GalvoLin.Repositories
{
    public partial class StoreReportRepo
    {
        #region RESPONSIBILITY CENTER

        /// <summary>
        /// Builds a ranked list of departments by summed item totals across the store's invoices in
        /// the date range, keeping only departments whose total passes the caller's comparison against
        /// the caller's amount.
        /// </summary>
        public List<Dictionary<string, object>> GetTopDepartment(string branchId, string dateFrom, string dateTo, string filterCondition, string amountOrValue, string sort = "DESC")
        {
            var databaseName = AppConstants.DATABASE_NAME;
            var resultList = new List<Dictionary<string, object>>();

            // Any value other than a case-insensitive "ASC", null included, becomes "DESC", so
            // only these two words ever reach the query text below.
            sort = string.Equals(sort, "ASC", StringComparison.OrdinalIgnoreCase) ? "ASC" : "DESC";

            // The operator is written into the HAVING clause as text rather than bound as a
            // parameter, so it is checked against this fixed list first; a null, blank or unlisted
            // value, such as "LIKE", falls back to ">=".
            var allowedConditions = new[] { "=", "!=", "<>", "<", "<=", ">", ">=" };
            var condition = filterCondition?.Trim() ?? string.Empty;
            filterCondition = Array.IndexOf(allowedConditions, condition) >= 0 ? condition : ">=";

            // Parsed with the invariant culture and NumberStyles.Any, so "1,234.50" gives 1234.5;
            // null or text that does not parse gives 0, which with the default ">=" keeps every
            // department whose total is not negative.
            var amount = double.TryParse(amountOrValue, NumberStyles.Any, CultureInfo.InvariantCulture, out var parsedAmount) ? parsedAmount : 0d;

            // UNNEST flattens each invoice twice, giving one row per item of each service, and
            // those rows are summed per department_id. MIN picks a single department_name per id,
            // so if one id carries two spellings the alphabetically first is shown. BETWEEN
            // includes both bounds, and the dates are compared as the strings passed in.
            var strSql = $@"
                SELECT
                    SUM(inst.item_total)      AS total_amount,
                    MIN(inst.department_name) AS department
                FROM {databaseName} AS inv
                UNNEST inv.invoice_services AS ins
                UNNEST ins.item_list        AS inst
                WHERE inv.type = 'invoice'
                  AND inv.date BETWEEN $dateFrom AND $dateTo
                  AND inv.store_id = $branchId
                GROUP BY inst.department_id
                HAVING SUM(inst.item_total) {filterCondition} $amount
                ORDER BY total_amount {sort}";

            using var query = _collection.CreateQuery(strSql);
            var parameters = new Parameters();
            parameters.SetString("dateFrom", dateFrom);
            parameters.SetString("dateTo", dateTo);
            parameters.SetString("branchId", branchId);
            // Bound as a double so the HAVING test compares numbers; only the operator and the
            // sort word are part of the query text.
            parameters.SetDouble("amount", amount);
            query.Parameters = parameters;
            var result = query.Execute();

            // All rows are read into memory at once; the query object is disposed when the method
            // returns.
            var resultData = result.Select(r => r.ToDictionary()).ToList();

            // ctr is the rank: rows keep the query's ORDER BY, so 1 is the largest total under
            // DESC and the smallest under ASC.
            var ctr = 1;

            foreach (var item in resultData)
            {
                // A missing or null department name becomes an empty string and a missing total
                // becomes 0, so each added row carries all three keys.
                string department = item.TryGetValue("department", out var u) && u is not null ? Convert.ToString(u) ?? string.Empty : string.Empty;
                double totalAmount = item.TryGetValue("total_amount", out var p) && p is not null ? Convert.ToDouble(p) : 0d;

                resultList.Add(new Dictionary<string, object>(StringComparer.Ordinal)
                {
                    ["ctr"] = ctr++,
                    ["department"] = department,
                    ["total_amount"] = totalAmount
                });
            }

            return resultList;
        }

        /// <summary>
        /// Lists dry-cleaning lines per invoice of the given store in the date range, together with
        /// the dry cleaner linked to the invoice's branch. Only lines whose total passes the
        /// caller's comparison against the caller's amount are kept, ranked by that total.
        /// </summary>
        public List<Dictionary<string, object>> GetTopDryCleaners(string activeStoreId, string dateFrom, string dateTo,
            string filterCondition, string amountOrValue, string sort = "DESC")
        {
            var databaseName = AppConstants.DATABASE_NAME;

            var resultList = new List<Dictionary<string, object>>();
            // The switch further down reads this operator; any value it does not list is treated
            // as ">=".
            var op = ToComparisonOperator(filterCondition);
            var amount = ToThresholdAmount(amountOrValue);

            // The LEFT JOINs reach the dry cleaner through a branch link document whose branch_id
            // equals the invoice's branch_code. An invoice without a link still comes back with
            // null dry-cleaner fields, and a branch with several links returns the invoice once
            // per link, repeating its services. Amounts are not filtered here: the services come
            // back whole and are filtered in C# below.
            var strSql = $@"
                SELECT 
                    inv.branch_code  AS branch_code,
                    inv.branch_name  AS branch_name,
                    inv.invoice_services  AS services,
                    dc.name    AS dry_cleaner_name,
                    dc.address AS dry_cleaner_address,
                    dc.phone   AS dry_cleaner_phone
                FROM {databaseName} AS inv
                LEFT JOIN {databaseName} AS bc
                ON bc.branch_id = inv.branch_code
                AND bc.type = 'branch_dry_cleaners'
                LEFT JOIN {databaseName} AS dc
                ON dc.dry_clearner_id = bc.dry_clearner_id
                AND dc.type = 'drycleaners'
                    WHERE inv.type = 'invoice'
                    AND inv.date BETWEEN $dateFrom AND $dateTo
                    AND inv.store_id = $storeId";

            using var query = _collection.CreateQuery(strSql);
            var parameters = new Parameters();
            parameters.SetString("dateFrom", dateFrom);
            parameters.SetString("dateTo", dateTo);
            parameters.SetString("storeId", activeStoreId);
            query.Parameters = parameters;
            var result = query.Execute();

            var resultData = result.Select(r => r.ToDictionary()).ToList();

            var ctr = 1;

            foreach (var item in resultData)
            {
                // Null fields from an unmatched join end up as empty strings, so the row still has
                // every key.
                string branchCode = item.TryGetValue("branch_code", out var u) && u is not null ? Convert.ToString(u) ?? string.Empty : string.Empty;
                string branchName = item.TryGetValue("branch_name", out var p) && p is not null ? Convert.ToString(p) ?? string.Empty : string.Empty;
                string dryCleanerName = item.TryGetValue("dry_cleaner_name", out var g) && g is not null ? Convert.ToString(g) ?? string.Empty : string.Empty;
                string dryCleanerAddress = item.TryGetValue("dry_cleaner_address", out var h) && h is not null ? Convert.ToString(h) ?? string.Empty : string.Empty;
                string dryCleanerPhone = item.TryGetValue("dry_cleaner_phone", out var i) && i is not null ? Convert.ToString(i) ?? string.Empty : string.Empty;

                // services is expected to be enumerable of dictionaries with keys service_id and total_bill
                if (item.TryGetValue("services", out var servicesObj) && servicesObj is IEnumerable<object> servicesEnum)
                {
                    foreach (var svcObj in servicesEnum)
                    {
                        if (svcObj is not IDictionary<string, object> svcDict) continue;

                        // service_id is kept only when it is a string; an id stored as the number
                        // 12 gives null from the as-cast and is skipped, like a missing id.
                        var serviceId = svcDict.TryGetValue("service_id", out var sidObj) ? sidObj as string : null;
                        if (serviceId == null) continue;
                        if (serviceId != "12") continue; // only DC

                        // The total is only taken when it is a number, whole or not. A total_bill of
                        // any other type, or a missing one, drops the whole entry without adding a
                        // row, and so does a total that fails the caller's comparison.
                        if (svcDict.TryGetValue("total_bill", out var tbObj) && tbObj is double or long)
                        {
                            var totalBill = Convert.ToDouble(tbObj);
                            // CompareTo gives negative, zero or positive. With op ">" and amount
                            // 100, a total_bill of 150 gives c = 1 and is kept, while exactly 100
                            // gives c = 0 and is skipped.
                            var c = totalBill.CompareTo(amount);
                            if (!(op switch { "=" or "==" => c == 0, "!=" or "<>" => c != 0, "<" => c < 0, "<=" => c <= 0, ">" => c > 0, _ => c >= 0 })) continue;
                            // A missing or null service name becomes an empty string; it does not
                            // drop the row.
                            var serviceName = svcDict.TryGetValue("service_name", out var snObj) && snObj is not null ? Convert.ToString(snObj) ?? string.Empty : string.Empty;

                            // The counter only advances when a row is actually added; the rows are
                            // numbered again in rank order below.
                            resultList.Add(new Dictionary<string, object>(StringComparer.Ordinal)
                            {
                                ["ctr"] = ctr++,
                                ["code"] = branchCode,
                                ["mall"] = branchName,
                                ["service"] = serviceName,
                                ["dc_name"] = dryCleanerName,
                                ["dc_address"] = dryCleanerAddress,
                                ["dc_phone"] = dryCleanerPhone,
                                ["total_amount"] = totalBill
                            });
                        }
                    }
                }
            }

            // Highest total first unless the caller asks for "ASC"; the rank follows that order.
            resultList = string.Equals(sort, "ASC", StringComparison.OrdinalIgnoreCase)
                ? resultList.OrderBy(r => (double)r["total_amount"]).ToList()
                : resultList.OrderByDescending(r => (double)r["total_amount"]).ToList();
            ctr = 1;
            foreach (var row in resultList) row["ctr"] = ctr++;

            return resultList;
        }

        /// <summary>
        /// Returns one report row per refund document of the store in the date range, in ascending
        /// date order, numbered from 1.
        /// </summary>
        public List<RefundReportModel> RefundReport(string activeStoreId, string dateFrom, string dateTo)
        {
            var resultList = new List<RefundReportModel>();
            var databaseName = AppConstants.DATABASE_NAME;

            // The whole refund document is selected so every field the model needs is available
            // without naming each one.
            var strSql = $@"
                SELECT rf.*
                FROM {databaseName} AS rf
                WHERE rf.store_id = $storeId AND rf.date BETWEEN $dateFrom 
                AND $dateTo AND rf.type = 'refund' ORDER BY rf.date";

            using var query = _collection.CreateQuery(strSql);
            var parameters = new Parameters();
            parameters.SetString("dateFrom", dateFrom);
            parameters.SetString("dateTo", dateTo);
            parameters.SetString("storeId", activeStoreId);
            query.Parameters = parameters;
            var result = query.Execute();

            var resultData = result.Select(r => r.ToDictionary()).ToList();

            // Expand the JSON rows we get from the query way (jobjs), and make a result list out of it Models.  

            var refundReceiptList = new List<RefundReceiptModel>();

            // Rows that lack an "rf" entry, or hold null there, add nothing to the report.
            foreach (var rowDict in resultData)
            {
                // rowDict["rf"] contains the actual refund document (dictionary). Serialize->Deserialize to typed model.
                if (rowDict.TryGetValue("rf", out var rfObj) && rfObj is not null)
                {
                    // The JSON round trip lets Newtonsoft map the document's keys onto
                    // RefundReceiptModel instead of reading each key by hand; a null result from
                    // deserialization is skipped.
                    var json = JsonConvert.SerializeObject(rfObj);
                    var typed = JsonConvert.DeserializeObject<RefundReceiptModel>(json);
                    if (typed is not null) refundReceiptList.Add(typed);
                }
            }

            // The counter runs only over documents that deserialized, so the numbers have no gaps.
            var resultCtr = 1;

            foreach (var item in refundReceiptList)
            {
                // Fields are copied one to one; no amounts are computed for this report.
                var model = new RefundReportModel
                {
                    ctr = resultCtr++,
                    StoreId = item.StoreId,
                    BranchName = item.BranchName,
                    Date = item.Date,
                    TimeEntrance = item.TimeEntrance,
                    InvoiceId = item.InvoiceId,
                    CusId = item.CusId,
                    CustomerName = item.CustomerName,
                    EmployeeId = item.EmployeeId,
                    EmployeeName = item.EmployeeName,
                    TotalBill = item.TotalBill,
                    TotalPaid = item.TotalPaid,
                    TotalItems = item.TotalItems,
                    Description = item.Description
                };
                resultList.Add(model);
            }

            return resultList;
        }

        /// <summary>
        /// Returns one row per buyback document of the store in the date range, in date order, with
        /// the name of a dry cleaner linked to the store.
        /// </summary>
        public List<BuyBackReportModel> BuybackReport(string activeStoreId, string dateFrom, string dateTo)
        {
            var resultList = new List<BuyBackReportModel>();
            var databaseName = AppConstants.DATABASE_NAME;

            // The link document is matched on the buyback's store_id, not on a branch code. LEFT
            // JOIN keeps buybacks that have no linked dry cleaner, and a store with several links
            // repeats each buyback once per link. customer is aliased to customer_name, which is
            // the key read below.
            var strSql = $@"
                SELECT
                    bb.id,
                    bb.inv_id,
                    bb.date,
                    bb.time,
                    bb.store_id,
                    bb.branch_name,
                    bb.customer as customer_name,
                    bb.customer_id,
                    bb.employee_id,
                    bb.employee_name,
                    bb.address,
                    bb.cheque_need_customer,
                    bb.payout_in_store,
                    bb.total_of_garments,
                    bb.refund_alteration_cus,
                    bb.fill_in_price,
                    bb.total_to_paid,
                    bb.reason,
                    bb.garment_description,
                    bb.receipt_in_mail,
                    bb.garment_in_mail,
                    bb.fit_expert_name,
                    bb.sew_expert_name,
                    bb.associate_responsible,
                    bb.admin_approve,
                    bb.responsible,
                    dc.name as dry_cleaner
                    FROM {databaseName} bb
                    LEFT JOIN {databaseName} bdc ON bdc.branch_id = bb.store_id AND bdc.type = 'branch_dry_cleaners'
			        LEFT JOIN {databaseName} dc ON dc.dry_clearner_id = bdc.dry_clearner_id  AND dc.type = 'drycleaners'
			    WHERE  bb.type = 'buyback' AND bb.date BETWEEN $dateFrom AND $dateTo AND bb.store_id = $storeId
			    ORDER BY bb.date ";

            using var query = _collection.CreateQuery(strSql);
            var parameters = new Parameters();
            parameters.SetString("dateFrom", dateFrom);
            parameters.SetString("dateTo", dateTo);
            parameters.SetString("storeId", activeStoreId);
            query.Parameters = parameters;
            var result = query.Execute();

            var resultData = result.Select(r => r.ToDictionary()).ToList();

            var ctr = 1;

            foreach (var item in resultData)
            {
                // Every field, numeric ones included, becomes a string through Convert.ToString,
                // which formats numbers with the current culture; a missing or null field becomes
                // an empty string.
                var id = item.TryGetValue("id", out var u) && u is not null ? Convert.ToString(u) ?? string.Empty : string.Empty;
                var invId = item.TryGetValue("inv_id", out var p) && p is not null ? Convert.ToString(p) ?? string.Empty : string.Empty;
                var date = item.TryGetValue("date", out var g) && g is not null ? Convert.ToString(g) ?? string.Empty : string.Empty;
                var time = item.TryGetValue("time", out var h) && h is not null ? Convert.ToString(h) ?? string.Empty : string.Empty;
                var storeId = item.TryGetValue("store_id", out var i) && i is not null ? Convert.ToString(i) ?? string.Empty : string.Empty;
                var branchName = item.TryGetValue("branch_name", out var j) && j is not null ? Convert.ToString(j) ?? string.Empty : string.Empty;
                var customer = item.TryGetValue("customer_name", out var k) && k is not null ? Convert.ToString(k) ?? string.Empty : string.Empty;
                var customerId = item.TryGetValue("customer_id", out var l) && l is not null ? Convert.ToString(l) ?? string.Empty : string.Empty;
                var employeeId = item.TryGetValue("employee_id", out var m) && m is not null ? Convert.ToString(m) ?? string.Empty : string.Empty;
                var employeeName = item.TryGetValue("employee_name", out var n) && n is not null ? Convert.ToString(n) ?? string.Empty : string.Empty;
                var address = item.TryGetValue("address", out var o) && o is not null ? Convert.ToString(o) ?? string.Empty : string.Empty;
                var chequeNeedCustomer = item.TryGetValue("cheque_need_customer", out var q) && q is not null ? Convert.ToString(q) ?? string.Empty : string.Empty;
                var payoutInStore = item.TryGetValue("payout_in_store", out var r) && r is not null ? Convert.ToString(r) ?? string.Empty : string.Empty;
                var totalOfGarments = item.TryGetValue("total_of_garments", out var s) && s is not null ? Convert.ToString(s) ?? string.Empty : string.Empty;
                var refundAlterationCus = item.TryGetValue("refund_alteration_cus", out var t) && t is not null ? Convert.ToString(t) ?? string.Empty : string.Empty;
                var fillInPrice = item.TryGetValue("fill_in_price", out var v) && v is not null ? Convert.ToString(v) ?? string.Empty : string.Empty;
                var totalToPaid = item.TryGetValue("total_to_paid", out var w) && w is not null ? Convert.ToString(w) ?? string.Empty : string.Empty;
                var reason = item.TryGetValue("reason", out var x) && x is not null ? Convert.ToString(x) ?? string.Empty : string.Empty;
                var garmentDescription = item.TryGetValue("garment_description", out var y) && y is not null ? Convert.ToString(y) ?? string.Empty : string.Empty;
                var receiptInMail = item.TryGetValue("receipt_in_mail", out var z) && z is not null ? Convert.ToString(z) ?? string.Empty : string.Empty;
                var garmentInMail = item.TryGetValue("garment_in_mail", out var aa) && aa is not null ? Convert.ToString(aa) ?? string.Empty : string.Empty;
                var fitExpertName = item.TryGetValue("fit_expert_name", out var ab) && ab is not null ? Convert.ToString(ab) ?? string.Empty : string.Empty;
                var sewExpertName = item.TryGetValue("sew_expert_name", out var ac) && ac is not null ? Convert.ToString(ac) ?? string.Empty : string.Empty;
                var associateResponsible = item.TryGetValue("associate_responsible", out var ad) && ad is not null ? Convert.ToString(ad) ?? string.Empty : string.Empty;
                var adminApprove = item.TryGetValue("admin_approve", out var ae) && ae is not null ? Convert.ToString(ae) ?? string.Empty : string.Empty;
                var responsible = item.TryGetValue("responsible", out var af) && af is not null ? Convert.ToString(af) ?? string.Empty : string.Empty;
                var dryCleaner = item.TryGetValue("dry_cleaner", out var ag) && ag is not null ? Convert.ToString(ag) ?? string.Empty : string.Empty;

                // Ctr follows the query's date order; InvId is copied like the other fields
                // despite being listed last.
                var jsonModel = new BuyBackReportModel
                {
                    Ctr = ctr++,
                    Id = id,
                    Date = date,
                    Time = time,
                    StoreId = storeId,
                    BranchName = branchName,
                    Customer = customer,
                    CustomerId = customerId,
                    EmployeeId = employeeId,
                    EmployeeName = employeeName,
                    Address = address,
                    ChequeNeedCustomer = chequeNeedCustomer,
                    PayoutInStore = payoutInStore,
                    TotalOfGarments = totalOfGarments,
                    RefundAlterationCus = refundAlterationCus,
                    FillInPrice = fillInPrice,
                    TotalToPaid = totalToPaid,
                    Reason = reason,
                    GarmentDescription = garmentDescription,
                    ReceiptInMail = receiptInMail,
                    GarmentInMail = garmentInMail,
                    FitExpertName = fitExpertName,
                    SewExpertName = sewExpertName,
                    AssociateResponsible = associateResponsible,
                    AdminApprove = adminApprove,
                    Responsible = responsible,
                    DryCleaner = dryCleaner,
                    InvId = invId
                };
                resultList.Add(jsonModel);
            }

            return resultList;
        }

        /// <summary>
        /// Returns redo rows of the store filtered by the kind of refunded item. A filterType of
        /// exactly "dry_clean" keeps items whose ServiceId is "12"; any other value, null included,
        /// keeps all other items.
        /// </summary>
        public List<RedoReportModel> RedoReport(string activeStoreId, string dateFrom, string dateTo, string filterType)
        {
            var resultList = new List<RedoReportModel>();
            var databaseName = AppConstants.DATABASE_NAME;

            // refund_items_list is selected whole so its items can be filtered in C# below.
            var strSql = $@"
                SELECT
                    r.store_id,
                    r.branch_name,
                    r.customer_name,
                    r.cus_id,
                    r.customer_tel,
                    r.invoice_id,
                    r.employee_name,
                    r.employee_id,
                    r.date,
                    r.time_entrance,
                    r.total_inv_bill,
                    r.total_inv_paid,
                    r.description,
                    r.total_items,
                    r.refund_items_list
                FROM {databaseName} r
			WHERE r.type = 'redo' AND r.date BETWEEN $dateFrom AND $dateTo AND r.store_id = $storeId
			ORDER BY r.date";

            using var query = _collection.CreateQuery(strSql);
            var parameters = new Parameters();
            parameters.SetString("dateFrom", dateFrom);
            parameters.SetString("dateTo", dateTo);
            parameters.SetString("storeId", activeStoreId);
            query.Parameters = parameters;
            var result = query.Execute();

            var resultData = result.Select(r => r.ToDictionary()).ToList();

            // Expand the JSON rows we get from the query way (jobjs), and make a result list out of it Models.  
            var redoReceiptList = new List<RefundReceiptModel>();

            foreach (var rowDict in resultData)
            {
                // rowDict holds the selected redo fields. Serialize->Deserialize to typed model.
                if (rowDict.TryGetValue("invoice_id", out var rObj) && rObj is not null)
                {
                    var json = JsonConvert.SerializeObject(rowDict);
                    var typed = JsonConvert.DeserializeObject<RefundReceiptModel>(json);
                    if (typed is not null) redoReceiptList.Add(typed);
                }
            }

            var resultCtr = 1;

            // The match is exact and case-sensitive; "Dry_Clean" takes the else branch.
            if (filterType == "dry_clean")
            {
                // One row is made per matching item, not per redo document: a redo with three
                // matching items yields three rows with the same fields and consecutive Ctr
                // values. A null item list adds no rows.
                foreach (var item in redoReceiptList)
                {
                    var refundItemsListDry = item.RefundItemsList ?? new List<RefundItemsList>();
                    foreach (var refundItem in refundItemsListDry)
                    {
                        if (refundItem.ServiceId == "12")
                        {
                            var model = new RedoReportModel
                            {
                                Ctr = resultCtr++,
                                StoreId = item.StoreId,
                                BranchName = item.BranchName,
                                CustomerName = item.CustomerName,
                                CusId = item.CusId,
                                CustomeTel = item.CustomerTel,
                                InvoiceId = item.InvoiceId,
                                EmployeeName = item.EmployeeName,
                                EmployeeId = item.EmployeeId,
                                Date = item.Date,
                                TimeEntrance = item.TimeEntrance,
                                TotalBill = item.TotalInvBill,
                                TotalPaid = item.TotalInvPaid,
                                Description = item.Description,
                                TotalItems = item.TotalItems
                            };
                            resultList.Add(model);
                        }
                    }
                }
            }
            else
            {
                // Same copy as the branch above with the test reversed; an item whose ServiceId is
                // null counts as not "12" and is included.
                foreach (var item in redoReceiptList)
                {
                    var refundItemsList = item.RefundItemsList ?? new List<RefundItemsList>();
                    foreach (var refundItem in refundItemsList)
                    {
                        if (refundItem.ServiceId != "12")
                        {
                            var model = new RedoReportModel
                            {
                                Ctr = resultCtr++,
                                StoreId = item.StoreId,
                                BranchName = item.BranchName,
                                CustomerName = item.CustomerName,
                                CusId = item.CusId,
                                CustomeTel = item.CustomerTel,
                                InvoiceId = item.InvoiceId,
                                EmployeeName = item.EmployeeName,
                                EmployeeId = item.EmployeeId,
                                Date = item.Date,
                                TimeEntrance = item.TimeEntrance,
                                TotalBill = item.TotalInvBill,
                                TotalPaid = item.TotalInvPaid,
                                Description = item.Description,
                                TotalItems = item.TotalItems
                            };
                            resultList.Add(model);
                        }
                    }
                }
            }

            // The per-item rows go to UtilityHelpers.GroupByInvoiceId, and the values of the
            // dictionary it returns become the result, so the final order and Ctr values are
            // whatever that helper leaves.
            var groupedResult = UtilityHelpers.GroupByInvoiceId(resultList);
            resultList = groupedResult.Values.ToList();

            return resultList;
        }

        /// <summary>
        /// Lists each invoice of the store in the date range with its customer, status, dates,
        /// outstanding balance and payment type, in date order.
        /// </summary>
        public List<TransactionReportModel> TransactionReport(string activeStoreId, string dateFrom,
            string dateTo)
        {
            var resultList = new List<TransactionReportModel>();
            var databaseName = AppConstants.DATABASE_NAME;

            // invoice_payment is selected so the payment type can be read from the first payment.
            var strSql = $@"
                SELECT
                    inv.customer,
                    inv.cus_id, 
                    inv.id,
                    inv.total_bill,
                    inv.total_paid,
                    inv.status,
                    inv.date,
                    inv.time_entrance,
                    inv.due_date,
                    inv.employee_id,
                    inv.employee_name,
                    inv.invoice_payment
                FROM {databaseName} inv
                WHERE inv.type = 'invoice'
                AND inv.date BETWEEN $dateFrom AND  $dateTo
                AND inv.store_id = $storeId
                ORDER BY inv.date";

            using var query = _collection.CreateQuery(strSql);
            var parameters = new Parameters();
            parameters.SetString("dateFrom", dateFrom);
            parameters.SetString("dateTo", dateTo);
            parameters.SetString("storeId", activeStoreId);
            query.Parameters = parameters;
            var result = query.Execute();

            var resultData = result.Select(r => r.ToDictionary()).ToList();

            var resultDataList = new List<InvoiceModel>();

            foreach (var rowDict in resultData)
            {
                // rowDict holds the selected invoice fields.
                if (rowDict.TryGetValue("id", out var invObj) && invObj is not null)
                {
                    var json = JsonConvert.SerializeObject(rowDict);
                    var typed = JsonConvert.DeserializeObject<InvoiceModel>(json);
                    if (typed is not null) resultDataList.Add(typed);
                }
            }

            var resultCtr = 1;

            foreach (var item in resultDataList)
            {
                // A missing bill counts as 0.
                var totalBill = item.TotalBill ?? 0;
                // A missing paid amount counts as 0, which makes the balance equal to the full bill.
                var totalPaid = item.TotalPaid ?? 0;

                // Only the first payment's type is reported; a null list, an empty list, a null
                // first entry or a null type each give an empty string.
                var invoicePayments = item.InvoicePayment ?? new List<InvoicePayment>();
                var paymentType = invoicePayments.Count > 0 && invoicePayments[0] != null
                                      ? invoicePayments[0].PaymentType ?? string.Empty
                                      : string.Empty;

                // Example: a bill of 80 with 30 paid gives 50; with 100 paid it gives -20, so an
                // overpayment shows as a negative balance.
                var totalBalance = totalBill - totalPaid;

                var transModel = new TransactionReportModel
                {
                    Ctr = resultCtr++,
                    Customer = item.Customer,
                    CusId = item.CusId,
                    Id = item.Id,
                    TotalBalance = totalBalance,
                    Status = item.Status,
                    Date = item.Date,
                    TimeEntrance = item.TimeEntrance,
                    DueDate = item.DueDate,
                    EmployeeId = item.EmployeeId,
                    EmployeeName = item.EmployeeName,
                    PaymentType = paymentType
                };

                resultList.Add(transModel);
            }

            return resultList;
        }

        #endregion
    }
}
