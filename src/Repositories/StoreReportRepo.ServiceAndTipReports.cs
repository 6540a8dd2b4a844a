/*
 * Builds store reports from a Couchbase Lite collection: service totals, per-employee tip shares,
 * per-branch tip statistics and a customer's invoice history. Each method runs a parameterized
 * query over _collection and copies the rows into dictionaries. Most methods then map the stored
 * documents to models by serializing them to JSON and deserializing them with Newtonsoft.
 * TipReport relies on StoreTotalHours and StoreTotalTips, which repeat its filters to produce the
 * tip pool and the hours divisor. StoreOverallTotalTips calls the four per-store counters once for
 * each branch it finds. Date bounds are plain strings compared with BETWEEN, so they select
 * correctly only when their text order matches date order.
 */
using Couchbase.Lite;
using Couchbase.Lite.Query;
using Newtonsoft.Json;
using GalvoLin.Helpers;
using GalvoLin.Models;
using GalvoLin.Models.Core.BranchModel;
using GalvoLin.Models.Core.InvoiceModel;
using GalvoLin.Models.Core.StoreHoursModel;
using GalvoLin.Modules;

namespace GalvoLin.Repositories
{
    public partial class StoreReportRepo
    {
        /// <summary>
        /// Returns one summary entry per service for the store's invoices dated within the
        /// inclusive range. Each service line of each matching invoice first becomes its own entry.
        /// The entries are then merged through UtilityHelpers.GroupByServiceId, and only that
        /// dictionary's values are returned, so the result order follows the dictionary rather than
        /// the invoices.
        /// </summary>
        public List<ServiceSummaryReportModel> ServiceSummaryReport(
           string activeStoreId,
           string dateFrom,
           string dateTo)
        {
            string dbName = AppConstants.DATABASE_NAME;

            // The database name is spliced into the query text because a FROM target can't be
            // bound as a parameter; every caller-supplied value goes through a $ placeholder
            // instead.
            string strQuery = $@"
               SELECT inv.*
                FROM {dbName} inv
                WHERE inv.type = 'invoice'
                AND inv.date BETWEEN $dateFrom AND $dateTo
                AND inv.store_id = $activeStoreId";

            using (var query = _collection.CreateQuery(strQuery))
            {
                query.Parameters = new Parameters()
                    .SetString("dateFrom", dateFrom)
                    .SetString("dateTo", dateTo)
                    .SetString("activeStoreId", activeStoreId);

                // Rows are copied into dictionaries with ToList while still inside the using
                // block, so nothing reads the results after the query is disposed.
                var results = query.Execute();
                List<Dictionary<string, object?>> resultList = results.
                    Select(r => r.ToDictionary())
                    .ToList();

                var serviceSummaryReports = new List<ServiceSummaryReportModel>();

                foreach (var result in resultList)
                {
                    // SELECT inv.* is read back under the alias key "inv"; a row without that key,
                    // or with a null value, is skipped silently.
                    if (result.TryGetValue("inv", out var invValue) && invValue != null)
                    {
                        // The round trip through JSON lets the model's own Newtonsoft mappings
                        // turn the stored document fields into InvoiceModel properties.
                        string invJson = JsonConvert.SerializeObject(invValue);
                        InvoiceModel? invoice = JsonConvert.DeserializeObject<InvoiceModel>(invJson);

                        if (invoice != null)
                        {
                            // An invoice without a service list contributes nothing rather than
                            // throwing.
                            List<InvoiceService> invoiceServices = invoice.InvoiceServices ?? [];

                            foreach (InvoiceService invoiceService in invoiceServices)
                            {
                                // A missing TotalBill counts as 0, and Adj always starts at 0
                                // here. For example, two lines of the same service at 25 and 40
                                // arrive as two separate entries before grouping.
                                var serviceSummary = new ServiceSummaryReportModel
                                {
                                    Service = invoiceService.ServiceName,
                                    Total = invoiceService.TotalBill ?? 0,
                                    Adj = 0,
                                    ServiceId = invoiceService.ServiceId
                                };

                                serviceSummaryReports.Add(serviceSummary);
                            }
                        }
                    }
                }
                Dictionary<string, ServiceSummaryReportModel> serviceGroupById =
                        UtilityHelpers.GroupByServiceId(serviceSummaryReports);

                serviceSummaryReports = serviceGroupById.Values.ToList();
                // The spread builds a fresh list from the grouped values.
                return [.. serviceSummaryReports];
            }
        }

        /// <summary>
        /// Splits the store's tip pool for the range among employees in proportion to their
        /// approved hours, producing one row per hours entry before grouping by employee. mallName
        /// is only copied into each row's StoreName.
        /// </summary>
        public List<TipReportModel> TipReport(
                        string activeStoreId,
                        string mallName,
                        string dateFrom,
                        string dateTo)
        {
            var tipReportsList = new List<TipReportModel>();
            string dbName = AppConstants.DATABASE_NAME;

            // ANY checks the date and the branch independently. A document therefore matches if
            // some entry is in range and some entry, possibly a different one, belongs to the
            // store. The loop below re-checks both conditions on each entry.
            string strQuery = $@"
                SELECT sh.*
                FROM {dbName} sh
                WHERE ANY hl IN sh.hours_list SATISFIES hl.logged_date BETWEEN $dateFrom AND $dateTo END
                AND ANY hl IN sh.hours_list SATISFIES hl.branch_id = $activeStoreId END
                AND sh.type = 'store_hours'";

            using (var query = _collection.CreateQuery(strQuery))
            {
                query.Parameters = new Parameters()
                    .SetString("dateFrom", dateFrom)
                    .SetString("dateTo", dateTo)
                    .SetString("activeStoreId", activeStoreId);

                var results = query.Execute();
                List<Dictionary<string, object?>> resultList = results.
                    Select(r => r.ToDictionary())
                    .ToList();

                // Both totals are computed once for the whole range, before the loop, and every
                // row carries the same pair. StoreTotalHours applies the same document query,
                // entry checks and pay codes, so the divisor covers exactly the hours that receive
                // shares.
                double totalStoreHours = StoreTotalHours(activeStoreId, dateFrom, dateTo);
                double storeTotalTips = StoreTotalTips(activeStoreId, dateFrom, dateTo);

                // Each store-hours document is mapped through JSON the same way the invoices are
                // in ServiceSummaryReport, under the "sh" alias key.
                foreach (var result in resultList)
                {
                    if (result.TryGetValue("sh", out var shValue) && shValue != null)
                    {
                        string shJson = JsonConvert.SerializeObject(shValue);
                        StoreHoursModel? storeHoursModel = JsonConvert.DeserializeObject<StoreHoursModel>(shJson);

                        if (storeHoursModel != null)
                        {
                            List<HoursListModel> hoursLists = storeHoursModel.HoursList ?? [];

                            foreach (HoursListModel hourList in hoursLists)
                            {
                                if (DateHelpers.IsDateBetween(
                                        hourList.LoggedDate ?? "",
                                        dateFrom,
                                        dateTo) && hourList.BranchId == activeStoreId)
                                {
                                    // Only these three pay codes earn a share; an entry with any
                                    // other code, or a null one, is left out of both the rows and
                                    // the divisor.
                                    if (hourList.PayCode == "Regular" ||
                                        hourList.PayCode == "Training" ||
                                        hourList.PayCode == "Overtime")
                                    {
                                        // Missing or negative hours become 0, matching how
                                        // StoreTotalHours sums them.
                                        double approveHrs = hourList.ApproveHrs ?? 0;
                                        if (approveHrs < 0)
                                            approveHrs = 0.0d;
                                        double earningAmount = 0.0d;

                                        // With no qualifying hours the divisor is 0, so the share
                                        // stays 0 instead of dividing by zero. Example: 6 approved
                                        // hours out of 40, with 200 in tips, gives 6 / 40 * 200 =
                                        // 30.
                                        if (totalStoreHours > 0)
                                        {
                                            earningAmount = approveHrs / totalStoreHours * storeTotalTips;
                                        }

                                        // The employee id is left-padded with zeros to eight
                                        // characters and placed after a fixed prefix and a space.
                                        // For example, "123" becomes "00000123" after the prefix.
                                        // An id of eight or more characters is kept whole, and a
                                        // null id becomes all zeros.
                                        var employeeID = $"T4ZZ0 {(hourList.EmployeeId ?? string.Empty).PadLeft(8, '0')}";
                                        var tipReport = new TipReportModel
                                        {
                                            ApproveHrs = approveHrs,
                                            EmployeeId = employeeID,
                                            EmployeeName = hourList.EmployeeName ?? string.Empty,
                                            StoreTotalTips = storeTotalTips,
                                            PaymentType = "CPA",
                                            TotalHourstore = totalStoreHours,
                                            EarningCode = "22",
                                            StoreId = activeStoreId,
                                            StoreName = mallName,
                                            EarningAmount = earningAmount
                                        };
                                        tipReportsList.Add(tipReport);
                                    }
                                }
                            }
                        }
                    }
                }

                // Rows are collapsed through UtilityHelpers.GroupByEmployeeId, and only that
                // dictionary's values are returned, so several hours entries for one employee end
                // up as one entry per key.
                Dictionary<string, TipReportModel> tipGroupById =
                        UtilityHelpers.GroupByEmployeeId(tipReportsList);

                tipReportsList = tipGroupById.Values.ToList();
                return [.. tipReportsList];
            }
        }

        /// <summary>
        /// Returns tip statistics for every active branch, or for the single active branch whose
        /// code equals storeId, ordered by branch code. Each branch costs four more queries, one
        /// per counter, all over the same date range.
        /// </summary>
        public List<StoreTipReportModel> StoreOverallTotalTips(string storeType,
                        string storeId,
                        string startDate,
                        string endDate)
        {
            List<StoreTipReportModel> resultList = [];
            string dbName = AppConstants.DATABASE_NAME;

            string commonQuery = "b.type = 'branch' AND b.status = 'Active'";
            // The value "all_stores" drops the code filter entirely, and storeId is then ignored.
            string whereQuery = storeType == "all_stores" ? commonQuery : commonQuery + " AND b.code = $storeId";

            string strQuery = $@"
                SELECT b.*
                FROM {dbName} b
                WHERE {whereQuery}
                ORDER BY b.code ASC";

            using (var query = _collection.CreateQuery(strQuery))
            {
                // The parameter is bound only when the $storeId placeholder is present in the
                // query text.
                if (storeType != "all_stores")
                {
                    query.Parameters = new Parameters().SetString("storeId", storeId);
                }

                var results = query.Execute();
                List<Dictionary<string, object?>> resultDict = results.
                    Select(r => r.ToDictionary())
                    .ToList();

                // Rows without a "b" value, or that deserialize to null, add no entry.
                foreach (var result in resultDict)
                {
                    if (result.TryGetValue("b", out var branchValue) && branchValue != null)
                    {

                        string branchJson = JsonConvert.SerializeObject(branchValue);
                        BranchModel? branch = JsonConvert.DeserializeObject<BranchModel>(branchJson);

                        if (branch != null)
                        {
                            // The branch code is the key that the invoice counters match against
                            // store_id; Mall supplies the display name.
                            string sId = branch.Code ?? string.Empty;
                            string storeName = branch.Mall ?? string.Empty;
                            double tipAmount = StoreTotalTips(sId, startDate, endDate);
                            long totalInv = StoreTotalInv(sId, startDate, endDate);
                            long tipCount = StoreNoTips(sId, startDate, endDate);
                            long tipsNoInv = StoreInvTips(sId, startDate, endDate);
                            // The average is the tip sum divided by the number of tip payments,
                            // and stays 0 when there are none. For example, 90 in tips over 4
                            // payments gives 22.5. NoInv counts invoices by invoice date, while
                            // the tip figures use payment dates, so the two can cover different
                            // invoices.
                            double avgTip = 0.0;
                            if (tipCount > 0)
                            {
                                avgTip = tipAmount / tipCount;
                            }

                            resultList.Add(new StoreTipReportModel
                            {
                                NoInv = totalInv,
                                TipsNoInv = tipsNoInv,
                                TipAmount = tipAmount,
                                AvgTip = avgTip,
                                StoreId = sId,
                                StoreName = storeName
                            });
                        }
                    }
                }

                return resultList;
            }

        }
        /// <summary>
        /// Sums approved hours for the store within the inclusive range. It uses the same document
        /// query and entry checks as TipReport, so it can serve as that report's divisor. Returns 0
        /// when nothing matches.
        /// </summary>
        public double StoreTotalHours(string activeStoreId, string dateFrom, string dateTo)
        {
            double totalHours = 0;
            string dbName = AppConstants.DATABASE_NAME;

            string strQuery = $@"
            SELECT sh.*
            FROM {dbName} AS sh
            WHERE ANY hl IN sh.hours_list SATISFIES hl.logged_date BETWEEN $dateFrom AND $dateTo END
              AND ANY hl IN sh.hours_list SATISFIES hl.branch_id = $activeStoreId END
              AND sh.type = 'store_hours'";

            using (var query = _collection.CreateQuery(strQuery))
            {
                query.Parameters = new Parameters()
                    .SetString("dateFrom", dateFrom)
                    .SetString("dateTo", dateTo)
                    .SetString("activeStoreId", activeStoreId);

                var results = query.Execute();
                List<Dictionary<string, object?>> resultList = results.
                    Select(r => r.ToDictionary())
                    .ToList();

                foreach (var result in resultList)
                {
                    if (result.TryGetValue("sh", out var shValue) && shValue != null)
                    {
                        string shJson = JsonConvert.SerializeObject(shValue);
                        StoreHoursModel? storeHours = JsonConvert.DeserializeObject<StoreHoursModel>(shJson);

                        if (storeHours != null && storeHours != null)
                        {
                            List<HoursListModel> hoursList =
                                storeHours.HoursList ?? new List<HoursListModel>();

                            foreach (HoursListModel list in hoursList)
                            {
                                if (list != null)
                                {
                                    string loggedDate = list.LoggedDate ?? string.Empty;
                                    string branchId = list.BranchId ?? string.Empty;

                                    // The branch comparison is ordinal, so ids that differ only in
                                    // case don't match.
                                    if (DateHelpers.IsDateBetween(loggedDate, dateFrom, dateTo) &&
                                        string.Equals(branchId, activeStoreId, StringComparison.Ordinal))
                                    {
                                        string payCode = list.PayCode ?? string.Empty;

                                        if (payCode == "Regular" ||
                                            payCode == "Training" ||
                                            payCode == "Overtime")
                                        {
                                            // Missing hours count as 0, and negative ones too, as
                                            // in TipReport's shares, so the shares add up to the tips.
                                            totalHours += Math.Max(list.ApproveHrs ?? 0, 0);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                return totalHours;
            }
        }

        /// <summary>
        /// Counts tip payments on the store's invoices whose payment date falls in the range.
        /// UNNEST yields one row per payment, and the count runs over the rows left after
        /// filtering.
        /// </summary>
        public long StoreInvTips(string activeStoreId, string dateFrom, string dateTo)
        {
            string dbName = AppConstants.DATABASE_NAME;

            string strQuery = $@"
                SELECT DISTINCT COUNT(inv.id) as total_inv
                FROM {dbName} inv
                UNNEST inv.invoice_payment AS inp
                WHERE inv.type = 'invoice'
                AND inp.trans_date BETWEEN $dateFrom AND $dateTo
                AND inp.payment_type = 'Tip'
                AND inv.store_id = $activeStoreId";

            using (var query = _collection.CreateQuery(strQuery))
            {
                query.Parameters = new Parameters()
                    .SetString("dateFrom", dateFrom)
                    .SetString("dateTo", dateTo)
                    .SetString("activeStoreId", activeStoreId);

                var results = query.Execute();
                List<Dictionary<string, object?>> resultList = results.
                    Select(r => r.ToDictionary())
                    .ToList();

                // No row, a missing or null count, or a value Convert.ToInt64 rejects all return
                // 0, so callers can't tell an empty range from a failed conversion.
                if (resultList.Count > 0 &&
                    resultList[0].TryGetValue("total_inv", out var inv) && inv != null)
                {
                    try
                    {
                        return Convert.ToInt64(inv);
                    }
                    catch
                    {
                        return 0;
                    }
                }

                return 0;
            }
        }

        /// <summary>
        /// Sums the amounts of the store's tip payments by payment date. This is the pool that
        /// TipReport divides and that StoreOverallTotalTips averages.
        /// </summary>
        public double StoreTotalTips(string activeStoreId, string dateFrom, string dateTo)
        {
            string dbName = AppConstants.DATABASE_NAME;

            string strQuery = $@"
                SELECT SUM(inp.trans_total_amount) as total_amount
                FROM {dbName} AS inv
                UNNEST inv.invoice_payment as inp
                WHERE inv.type = 'invoice' 
                  AND inp.trans_date BETWEEN $dateFrom AND $dateTo 
                  AND inp.payment_type = 'Tip'
                  AND inv.store_id = $activeStoreId";

            using (var query = _collection.CreateQuery(strQuery))
            {
                query.Parameters = new Parameters()
                    .SetString("dateFrom", dateFrom)
                    .SetString("dateTo", dateTo)
                    .SetString("activeStoreId", activeStoreId);

                var results = query.Execute();
                List<Dictionary<string, object?>> resultList = results.
                    Select(r => r.ToDictionary())
                    .ToList();

                if (resultList.Count > 0 &&
                    resultList[0].TryGetValue("total_amount", out var amount) && amount != null)
                {
                    try
                    {
                        return Convert.ToDouble(amount);
                    }
                    catch
                    {
                        return 0.0;
                    }
                }

                return 0.0;
            }
        }

        /// <summary>
        /// Counts tip payments with a non-null amount, because COUNT of a field skips rows where
        /// that field is missing or null. StoreOverallTotalTips divides by this count for the
        /// average tip.
        /// </summary>
        public long StoreNoTips(string activeStoreId, string dateFrom, string dateTo)
        {
            string dbName = AppConstants.DATABASE_NAME;

            string strQuery = $@"
                SELECT COUNT(inp.trans_total_amount) as total
                FROM {dbName} inv
                UNNEST inv.invoice_payment AS inp
                WHERE inv.type = 'invoice'
                AND inp.trans_date BETWEEN $dateFrom AND $dateTo
                AND inp.payment_type = 'Tip'
                AND inv.store_id = $activeStoreId";

            using (var query = _collection.CreateQuery(strQuery))
            {
                query.Parameters = new Parameters()
                    .SetString("dateFrom", dateFrom)
                    .SetString("dateTo", dateTo)
                    .SetString("activeStoreId", activeStoreId);

                var results = query.Execute();
                List<Dictionary<string, object?>> resultList = results.
                    Select(r => r.ToDictionary())
                    .ToList();

                // Same fallback as the other counters: anything missing or unreadable yields 0.
                if (resultList.Count > 0 &&
                    resultList[0].TryGetValue("total", out var total) && total != null)
                {
                    try
                    {
                        return Convert.ToInt64(total);
                    }
                    catch
                    {
                        return 0;
                    }
                }
            }

            return 0;
        }

        /// <summary>
        /// Counts the store's invoices by the invoice's own date rather than by any payment date.
        /// </summary>
        public long StoreTotalInv(string activeStoreId, string dateFrom, string dateTo)
        {
            string dbName = AppConstants.DATABASE_NAME;

            string strQuery = $@"
                SELECT COUNT(inv.id) as total
                FROM {dbName} inv
                WHERE inv.date BETWEEN $dateFrom AND $dateTo AND inv.type = 'invoice'
                AND inv.store_id = $activeStoreId";

            using (var query = _collection.CreateQuery(strQuery))
            {
                query.Parameters = new Parameters()
                    .SetString("dateFrom", dateFrom)
                    .SetString("dateTo", dateTo)
                    .SetString("activeStoreId", activeStoreId);

                var results = query.Execute();
                List<Dictionary<string, object?>> resultList = results.
                    Select(r => r.ToDictionary())
                    .ToList();

                if (resultList.Count > 0 &&
                    resultList[0].TryGetValue("total", out var total) && total != null)
                {
                    try
                    {
                        return Convert.ToInt64(total);
                    }
                    catch
                    {
                        return 0;
                    }
                }
            }

            return 0;
        }

        /// <summary>
        /// Lists every process entry on the customer's invoices dated in the range, as one flat row
        /// per entry sorted by the entry's date. The filter uses the invoice date, while the sort
        /// uses the entry date.
        /// </summary>
        public List<CustomerHistoryReportModel> CustomerHistoryDetails(string customerId,
                        string dateFrom, string dateTo)
        {

            string dbName = AppConstants.DATABASE_NAME;
            List<CustomerHistoryReportModel> data = [];

            // The aliases become the JSON property names that CustomerHistoryReportModel is filled
            // from, so renaming one without changing the model's mapping leaves that field unset.
            // `time` is backtick-quoted so the parser reads it as a plain field name.
            string strQuery = $@"
                SELECT 
                    inv.branch_code              AS branchId,     
                    inv.branch_name              AS branchName,
                    inp.date                     AS date,
                    inv.employee_id              AS employeeId,
                    inv.employee_name            AS employeeName,
                    inp.invoice_id               AS invoiceId,             
                    inv.id                       AS id,      
                    inp.item_id                  AS itemId,
                    inp.item_name                AS itemName,
                    inp.qty                      AS qty,
                    inp.status                   AS status,
                    inp.`time`                   AS `time`,
                    inp.total_bill               AS totalBill
                FROM {dbName} AS inv
                UNNEST inv.invoice_process AS inp
                WHERE inv.date BETWEEN $dateFrom AND $dateTo
                  AND inv.type = 'invoice'
                  AND inv.cus_id = $customerId
                ORDER BY inp.date ASC";

            using (var query = _collection.CreateQuery(strQuery))
            {
                query.Parameters = new Parameters()
                    .SetString("dateFrom", dateFrom)
                    .SetString("dateTo", dateTo)
                    .SetString("customerId", customerId);

                var results = query.Execute();
                var resultList = results.
                    Select(r => r.ToDictionary())
                    .ToList();

                foreach (var result in resultList)
                {
                    // Each row is already flat, so the whole dictionary is serialized rather than
                    // a nested alias entry.
                    string invJSON = JsonConvert.SerializeObject(result);
                    CustomerHistoryReportModel? historyReport =
                        JsonConvert.DeserializeObject<CustomerHistoryReportModel>(invJSON);

                    if (historyReport != null)
                    {
                        data.Add(historyReport);
                    }
                }
                // A row that deserializes to null is skipped; an empty list means no entry
                // matched.
                return data;
            }

        }

    }
}
