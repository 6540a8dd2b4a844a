/*
 * Works out store figures for a flash report from a Couchbase Lite collection: invoice and receipt
 * counts, redo, refund, express and tip amounts, discounts, approved staff hours, a
 * payroll-to-receipts ratio and a weekly sales plan. Each public method builds its own SQL++ query
 * against `_collection`, filtering on document type, a date field and the store id, with dates and
 * store id bound as string parameters. Each turns the result rows into dictionaries. It then reads
 * a single aggregate column, or round-trips each nested document through JSON into a model and
 * totals its fields in C#. The methods share only `_collection` and `_employeeRepo`, so they can
 * be called in any order.
 */
using Couchbase.Lite;
using Couchbase.Lite.Query;
using Newtonsoft.Json;
using GalvoLin.Helpers;
using GalvoLin.Models.Core.InvoiceModel;
using GalvoLin.Models.Core.StoreHoursModel;
using GalvoLin.Models.Core.VoidReceiptModel;
using GalvoLin.Models;
using GalvoLin.Modules;
using System;
using System.Collections.Generic;
using System.Linq;

namespace GalvoLin.Repositories
{
    public partial class StoreReportRepo
    {
        // LY: last-year equivalent between dateFrom/dateTo
        public long LastYearStoreQty(string dateFrom, string dateTo, string activeStoreId)
        {
            // Counts invoices for the same period one year earlier. The count comes from the
            // query's COUNT, so no invoice bodies are loaded. It returns 0 when there is no row,
            // when qty is null, or when Convert.ToInt64 rejects the value.
            long totalQty = 0;

            string DATABASE_NAME = AppConstants.DATABASE_NAME;
            // Each end of the range is shifted separately by SubtractYear. The shifted strings
            // replace the caller's dates as parameters, so the SQL text is the same as in
            // TotalReceiptsQty.
            string dateFromLastYear = UtilityHelpers.SubtractYear(dateFrom);
            string dateToLastYear = UtilityHelpers.SubtractYear(dateTo);

            // DATABASE_NAME is spliced into the query text as the source name. Dates and store id
            // go in as $ parameters. BETWEEN includes both ends.
            string sql = $@"
                SELECT COUNT(inv.id) AS qty
                FROM {DATABASE_NAME} AS inv
                WHERE inv.type = 'invoice'
                  AND inv.date BETWEEN $dateFrom AND $dateTo
                  AND inv.store_id = $storeId
            ";

            // The query object is disposed when the using block ends. The rows have already been
            // copied into dictionaries with ToList by then.
            using (var q = _collection.CreateQuery(sql))
            {
                q.Parameters = new Parameters()
                    .SetString("dateFrom", dateFromLastYear)
                    .SetString("dateTo", dateToLastYear)
                    .SetString("storeId", activeStoreId);

                var rs = q.Execute();
                var rows = rs.Select(r => r.ToDictionary()).ToList();

                // COUNT without GROUP BY gives a single row, so only rows[0] is read. The key must
                // match the alias "qty" in the SQL above.
                if (rows.Count > 0 && rows[0] is { } row && row.TryGetValue("qty", out var v) && v != null)
                {
                    // Any value Convert.ToInt64 cannot handle is swallowed, and the method reports
                    // 0 instead of throwing.
                    try { totalQty = Convert.ToInt64(v); }
                    catch { totalQty = 0; }
                }

                return totalQty;
            }
        }

        public long TotalReceiptsQty(string dateFrom, string dateTo, string activeStoreId)
        {
            // Counts invoices dated in the given range for one store, as the current-period
            // counterpart to LastYearStoreQty. The result is 0 for no matches or an unconvertible
            // value.
            long totalQty = 0;
            string DATABASE_NAME = AppConstants.DATABASE_NAME;

            string sql = $@"
                SELECT COUNT(inv.id) AS id
                FROM {DATABASE_NAME} AS inv
                WHERE inv.type = 'invoice'
                    AND inv.date BETWEEN $dateFrom AND $dateTo
                    AND inv.store_id = $storeId
            ";

            using (var q = _collection.CreateQuery(sql))
            {
                q.Parameters = new Parameters()
                    .SetString("dateFrom", dateFrom)
                    .SetString("dateTo", dateTo)
                    .SetString("storeId", activeStoreId);

                var rs = q.Execute();
                var rows = rs.Select(r => r.ToDictionary()).ToList();

                // The count is aliased "id" in the SQL, so this lookup uses "id". Renaming the
                // alias in one place without the other always yields 0.
                if (rows.Count > 0 && rows[0] is { } row && row.TryGetValue("id", out var v) && v != null)
                {
                    try { totalQty = Convert.ToInt64(v); }
                    catch { totalQty = 0; }
                }

                return totalQty;
            }
        }

        public double AmtInvRedo(string dateFrom, string dateTo, string activeStoreId)
        {
            // Sums TotalBill over every invoice service whose CheckRedo is exactly "yes". For
            // example, an invoice with services {yes, 40.0}, {no, 25.0} and {yes, null} adds 40.0.
            double totalAmt = 0.0;
            string DATABASE_NAME = AppConstants.DATABASE_NAME;

            string sql = $@"
                SELECT inv.*
                FROM {DATABASE_NAME} AS inv
                WHERE inv.type = 'invoice'
                  AND inv.date BETWEEN $dateFrom AND $dateTo
                  AND inv.store_id = $storeId
            ";

            using (var q = _collection.CreateQuery(sql))
            {
                q.Parameters = new Parameters()
                    .SetString("dateFrom", dateFrom)
                    .SetString("dateTo", dateTo)
                    .SetString("storeId", activeStoreId);

                var rs = q.Execute();
                var rows = rs.Select(r => r.ToDictionary()).ToList();

                foreach (var o in rows)
                {
                    if (o is { } row && row.TryGetValue("inv", out var invObj) && invObj != null)
                    {
                        if (invObj is IDictionary<string, object> invDict)
                        {
                            // The nested dictionary is serialised and read back so Newtonsoft maps
                            // the stored keys onto InvoiceModel properties. Fields absent from a
                            // document keep their default values.
                            var json = JsonConvert.SerializeObject(invDict);
                            var invoice = JsonConvert.DeserializeObject<InvoiceModel>(json);

                            if (invoice?.InvoiceServices != null)
                            {
                                foreach (var service in invoice.InvoiceServices)
                                {
                                    if (service is null) continue;

                                    // A null CheckRedo becomes an empty string and is not a redo.
                                    // The comparison is ordinal and case-sensitive, so "Yes" does
                                    // not count.
                                    bool isRedo = (service.CheckRedo ?? string.Empty) == "yes";

                                    if (isRedo)
                                    {
                                        // Use double? arithmetic, defaulting null to 0
                                        totalAmt += (double)(service.TotalBill ?? 0.0);
                                    }
                                }
                            }
                        }
                    }
                }

                return totalAmt;
            }
        }

        public double AmtInvRefund(string dateFromYmd, string dateToYmd, string activeStoreId)
        {
            // Totals refund receipts of type 'refund' whose rf.date falls in the range for the
            // store. The amount comes from each receipt's TotalAfterDisc, not from the item lines.
            // A receipt with an empty or null item list adds nothing.
            double totalAmt = 0.0;
            string DATABASE_NAME = AppConstants.DATABASE_NAME;

            string sql = $@"
                SELECT rf.*
                FROM {DATABASE_NAME} AS rf
                WHERE rf.type = 'refund'
                  AND rf.date BETWEEN $dateFrom AND $dateTo
                  AND rf.store_id = $storeId
            ";

            using (var q = _collection.CreateQuery(sql))
            {
                q.Parameters = new Parameters()
                    .SetString("dateFrom", dateFromYmd)
                    .SetString("dateTo", dateToYmd)
                    .SetString("storeId", activeStoreId);

                var rs = q.Execute();
                var rows = rs.Select(r => r.ToDictionary()).ToList();

                foreach (var o in rows)
                {
                    if (o is { } row && row.TryGetValue("rf", out var rfObj) && rfObj != null)
                    {
                        if (rfObj is IDictionary<string, object> rfDict)
                        {
                            var json = JsonConvert.SerializeObject(rfDict);
                            // Each refund document is mapped onto RefundReceiptModel the same way
                            // invoices are mapped in the other methods. Only its item list and
                            // TotalAfterDisc are used.
                            var refundReceipt = JsonConvert.DeserializeObject<RefundReceiptModel>(json);

                            if (refundReceipt?.RefundItemsList != null)
                            {
                                foreach (var item in refundReceipt.RefundItemsList)
                                {
                                    if (item is null) continue;

                                    // Exclude ServiceId "11" or "12"
                                    var sid = item.ServiceId ?? string.Empty;
                                    // Items with service id "11" or "12" are left out; the first
                                    // other item adds the whole receipt's TotalAfterDisc, once.
                                    if (sid != "11" && sid != "12")
                                    {
                                        totalAmt += refundReceipt.TotalAfterDisc ?? 0.0;
                                        // The break ends the item loop, so a receipt such as items
                                        // ["11", "5", "7"] adds its TotalAfterDisc once, at item
                                        // "5", and not twice.
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return totalAmt;
        }

        public double CountReadyReceipt(string dateFromYmd, string dateToYmd, string activeStoreId)
        {
            // Counts services, not invoices, whose WorkingStatus is "ready", on invoices selected
            // by due_date rather than date. An invoice with three ready services adds 3. The count
            // is returned as a double.
            double totalReadyReceipts = 0.0;
            string DATABASE_NAME = AppConstants.DATABASE_NAME;

            string sql = $@"
                SELECT inv.*
                FROM {DATABASE_NAME} AS inv
                WHERE inv.type = 'invoice'
                  AND inv.due_date BETWEEN $dateFrom AND $dateTo
                  AND inv.store_id = $storeId
            ";

            using (var q = _collection.CreateQuery(sql))
            {
                q.Parameters = new Parameters()
                    .SetString("dateFrom", dateFromYmd)
                    .SetString("dateTo", dateToYmd)
                    .SetString("storeId", activeStoreId);

                var rs = q.Execute();
                var rows = rs.Select(r => r.ToDictionary()).ToList();

                foreach (var o in rows)
                {
                    if (o is { } row && row.TryGetValue("inv", out var invObj) && invObj != null)
                    {
                        if (invObj is IDictionary<string, object> invDict)
                        {
                            var json = JsonConvert.SerializeObject(invDict);
                            var invoice = JsonConvert.DeserializeObject<InvoiceModel>(json);

                            if (invoice?.InvoiceServices != null)
                            {
                                foreach (var svc in invoice.InvoiceServices)
                                {
                                    if (svc is null) continue;

                                    // This match is ordinal and case-sensitive. GetOnTimeReceipt
                                    // ignores case, so a status of "Ready" is counted there but
                                    // not here.
                                    if ((svc.WorkingStatus ?? string.Empty) == "ready")
                                    {
                                        totalReadyReceipts += 1;
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return totalReadyReceipts;
        }
        public long GetOnTimeReceipt(string dateFrom, string dateTo, string activeStoreId)
        {
            // Counts ready services finished on or before their own due date. Invoices are picked
            // by the invoice-level due_date, but the comparison below uses each service's
            // CompletedDate and DueDate.
            long countTotalOnTimeReceipts = 0;
            string DATABASE_NAME = AppConstants.DATABASE_NAME;

            string sql = $@"
                SELECT inv.*
                FROM {DATABASE_NAME} AS inv
                WHERE inv.type = 'invoice'
                  AND inv.due_date BETWEEN $dateFrom AND $dateTo
                  AND inv.store_id = $storeId
            ";

            using (var q = _collection.CreateQuery(sql))
            {
                q.Parameters = new Parameters()
                    .SetString("dateFrom", dateFrom)
                    .SetString("dateTo", dateTo)
                    .SetString("storeId", activeStoreId);

                var rs = q.Execute();
                var rows = rs.Select(r => r.ToDictionary()).ToList();

                foreach (var o in rows)
                {
                    if (o is { } row && row.TryGetValue("inv", out var invObj) && invObj != null)
                    {
                        if (invObj is IDictionary<string, object> invDict)
                        {
                            var json = JsonConvert.SerializeObject(invDict);
                            var invoice = JsonConvert.DeserializeObject<InvoiceModel>(json);

                            if (invoice?.InvoiceServices != null)
                            {
                                foreach (var item in invoice.InvoiceServices)
                                {
                                    if (item is null) continue;

                                    string workingStatus = item.WorkingStatus ?? string.Empty;
                                    // The status check ignores case, so "READY" and "ready" both
                                    // qualify.
                                    if (workingStatus.Equals("ready", StringComparison.OrdinalIgnoreCase))
                                    {
                                        // Null dates become empty strings before they reach
                                        // IsDateLessThanOrEqual. Whether such a service counts
                                        // depends on how that helper treats empty input.
                                        string completed = item.CompletedDate ?? string.Empty;
                                        string due = item.DueDate ?? string.Empty;

                                        if (UtilityHelpers.IsDateLessThanOrEqual(completed, due))
                                        {
                                            countTotalOnTimeReceipts += 1;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return countTotalOnTimeReceipts;
        }
        public double GetDiscountAmt(string dateFrom, string dateTo, string activeStoreId)
        {
            // Sums total_discount inside the query over invoices dated in the range. Only the
            // first row's "total" is read, and the method returns 0 when that value is missing,
            // null or not convertible.
            double totalDiscounts = 0.0;
            string DATABASE_NAME = AppConstants.DATABASE_NAME;

            string sql = $@"
                SELECT SUM(inv.total_discount) AS total
                FROM {DATABASE_NAME} AS inv
                WHERE inv.type = 'invoice'
                  AND inv.date BETWEEN $dateFrom AND $dateTo
                  AND inv.store_id = $storeId
            ";

            using (var q = _collection.CreateQuery(sql))
            {
                q.Parameters = new Parameters()
                    .SetString("dateFrom", dateFrom)
                    .SetString("dateTo", dateTo)
                    .SetString("storeId", activeStoreId);

                var rs = q.Execute();
                // FirstOrDefault yields null when the query returns no rows, which the next check
                // handles.
                var totalRow = rs.Select(r => r.ToDictionary()).FirstOrDefault();

                if (totalRow != null && totalRow.TryGetValue("total", out var v) && v != null)
                {
                    try
                    {
                        totalDiscounts = Convert.ToDouble(v);
                    }
                    catch
                    {
                        totalDiscounts = 0.0; // safety: if conversion fails
                    }
                }
            }

            return totalDiscounts;
        }
        public double TotalHrs(string dateFrom, string dateTo, string activeStoreId)
        {
            // Adds up approved hours from 'store_hours' documents for entries in the range, for
            // this branch, and under one of the listed pay codes.
            double totalHrs = 0.0;
            string DATABASE_NAME = AppConstants.DATABASE_NAME;

            // The two ANY clauses are tested separately. A document passes if one entry is in
            // range and any entry, possibly a different one, has the branch id. That is why the
            // loop below checks both conditions again on every single entry.
            string sql = $@"
                SELECT sh.*
                FROM {DATABASE_NAME} AS sh
                WHERE sh.type = 'store_hours'
                  AND ANY hl IN sh.hours_list SATISFIES hl.logged_date BETWEEN $dateFrom AND $dateTo END
                  AND ANY hl IN sh.hours_list SATISFIES hl.branch_id = $storeId END
            ";

            using (var q = _collection.CreateQuery(sql))
            {
                q.Parameters = new Parameters()
                    .SetString("dateFrom", dateFrom)
                    .SetString("dateTo", dateTo)
                    .SetString("storeId", activeStoreId);

                var rs = q.Execute();
                var allData = rs.Select(r => r.ToDictionary()).ToList();

                // Pay codes are matched ignoring case. Entries with any other or null pay code add
                // nothing.
                var paycodes = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
                {
                    "Regular", "Training", "Meeting", "Stat Holiday Working 1.5", "Overtime"
                };

                foreach (var o in allData)
                {
                    if (o is { } obj && obj.TryGetValue("sh", out var shObj) && shObj != null)
                    {
                        if (shObj is IDictionary<string, object> shDict)
                        {
                            var json = JsonConvert.SerializeObject(shDict);
                            var storeHours = JsonConvert.DeserializeObject<StoreHoursModel>(json);

                            if (storeHours?.HoursList != null)
                            {
                                foreach (var hour in storeHours.HoursList)
                                {
                                    if (hour is null) continue;

                                    // Parse potentially impure date string and check range
                                    var loggedDateStr = hour.LoggedDate ?? string.Empty;

                                    // The date check uses IsDateBetweenYmd on the raw logged date
                                    // string with the caller's bounds. BranchId is compared
                                    // ordinally and case-sensitively, so a null BranchId never
                                    // matches a non-null store id.
                                    if (UtilityHelpers.IsDateBetweenYmd(loggedDateStr, dateFrom, dateTo) &&
                                        string.Equals(hour.BranchId, activeStoreId, StringComparison.Ordinal))
                                    {
                                        // Check if the pay code is valid
                                        var payCode = hour.PayCode ?? string.Empty;
                                        if (paycodes.Contains(payCode))
                                        {
                                            // Safely add approved hours
                                            totalHrs += hour.ApproveHrs ?? 0.0;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                // The running total is passed through SumHours with 0.0 as its first argument, and
                // that helper's return value is what the caller receives.
                totalHrs = UtilityHelpers.SumHours(0.0, totalHrs);
                return totalHrs;
            }
        }

        // MARK: Salary Ratio Based per Return
        public double SalaryRatio(string dateFrom, string dateTo, string activeStoreId, double totalReceipt)
        {
            // Returns payroll cost as a percentage of totalReceipt. It selects entries with the
            // same query and filters as TotalHrs, then prices each entry with the employee's
            // hourly rate.
            double salaryRatio = 0.0;
            string DATABASE_NAME = AppConstants.DATABASE_NAME;

            string sql = $@"
                SELECT sh.*
                FROM {DATABASE_NAME} AS sh
                WHERE sh.type = 'store_hours'
                  AND ANY hl IN sh.hours_list SATISFIES hl.logged_date BETWEEN $dateFrom AND $dateTo END
                  AND ANY hl IN sh.hours_list SATISFIES hl.branch_id = $storeId END
            ";

            using (var q = _collection.CreateQuery(sql))
            {
                q.Parameters = new Parameters()
                    .SetString("dateFrom", dateFrom)
                    .SetString("dateTo", dateTo)
                    .SetString("storeId", activeStoreId);

                var rs = q.Execute();
                var allData = rs.Select(r => r.ToDictionary()).ToList();

                // This must stay the same as the set in TotalHrs, or the hours and the payroll
                // figures will cover different entries.
                var paycodes = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
                {
                    "Regular", "Training", "Meeting", "Stat Holiday Working 1.5", "Overtime"
                };

                double payrollTotal = 0.0;

                foreach (var o in allData)
                {
                    if (o is { } obj && obj.TryGetValue("sh", out var shObj) && shObj != null &&
                        shObj is IDictionary<string, object> shDict)
                    {
                        var json = JsonConvert.SerializeObject(shDict);
                        var storeHours = JsonConvert.DeserializeObject<StoreHoursModel>(json);

                        if (storeHours?.HoursList != null)
                        {
                            foreach (var hour in storeHours.HoursList)
                            {
                                if (hour is null) continue;

                                // Parse potentially impure date string and check range (inclusive)
                                var loggedDateStr = hour.LoggedDate ?? string.Empty;
                                if (UtilityHelpers.IsDateBetweenYmd(loggedDateStr, dateFrom, dateTo) &&
                                    string.Equals(hour.BranchId, activeStoreId, StringComparison.Ordinal))
                                {
                                    var payCode = hour.PayCode ?? string.Empty;
                                    if (paycodes.Contains(payCode))
                                    {
                                        // Each qualifying entry triggers its own employee lookup.
                                        // If the employee is not found, or has a null hourly_rate,
                                        // the rate is 0 and the entry adds nothing.
                                        var emp = _employeeRepo.GetSngleEmployee(hour.EmployeeId ?? string.Empty);
                                        var approveHrs = hour.ApproveHrs ?? 0.0;
                                        var hourlyRate = emp?.hourly_rate ?? 0.0;

                                        var rate = approveHrs * hourlyRate;
                                        // "Overtime" and "Stat Holiday Working 1.5" are paid at
                                        // 1.5 times the base cost. Regular, Training and Meeting
                                        // are paid at the base rate.
                                        var isOt = payCode.Equals("Overtime", StringComparison.OrdinalIgnoreCase) ||
                                                   payCode.Equals("Stat Holiday Working 1.5", StringComparison.OrdinalIgnoreCase);

                                        payrollTotal += isOt ? rate * 1.5 : rate;
                                    }
                                }
                            }
                        }
                    }
                }

                // Example: 10 Regular hours at 20.0 give 200. Then 4 Overtime hours at 20.0 give
                // 80 × 1.5 = 120, for a payroll of 320. With totalReceipt 1600 the result is 320 /
                // 1600 × 100 = 20.0. A totalReceipt of zero or less returns 0 instead of dividing.
                salaryRatio = totalReceipt > 0 ? (payrollTotal / totalReceipt) * 100.0 : 0.0;
                return salaryRatio;
            }
        }

        public double TotalExpress(string dateFrom, string dateTo, string activeStoreId)
        {
            // Sums TotalBill of services flagged "express" on invoices dated in the range.
            // Services with id "11" or "12" are left out even when flagged.
            double expressTotal = 0.0;
            string DATABASE_NAME = AppConstants.DATABASE_NAME;

            string sql = $@"
                SELECT inv.*
                FROM {DATABASE_NAME} AS inv
                WHERE inv.type = 'invoice'
                  AND inv.date BETWEEN $dateFrom AND $dateTo
                  AND inv.store_id = $storeId
            ";

            using (var q = _collection.CreateQuery(sql))
            {
                q.Parameters = new Parameters()
                    .SetString("dateFrom", dateFrom)
                    .SetString("dateTo", dateTo)
                    .SetString("storeId", activeStoreId);

                var rs = q.Execute();
                var rows = rs.Select(r => r.ToDictionary()).ToList();

                foreach (var o in rows)
                {
                    if (o is { } row && row.TryGetValue("inv", out var invObj) && invObj != null &&
                        invObj is IDictionary<string, object> invDict)
                    {
                        var json = JsonConvert.SerializeObject(invDict);
                        var invoice = JsonConvert.DeserializeObject<InvoiceModel>(json);

                        if (invoice?.InvoiceServices != null)
                        {
                            foreach (var service in invoice.InvoiceServices)
                            {
                                if (service is null) continue;

                                // Null ids and flags become empty strings, so they pass the id
                                // exclusion but fail the exact, case-sensitive "express" match.
                                var serviceId = service.ServiceId ?? string.Empty;
                                var express = service.Express ?? string.Empty;

                                // Exclude services "11" or "12"
                                if (serviceId != "11" && serviceId != "12")
                                {
                                    // Count only services marked as "express"
                                    if (express == "express")
                                    {
                                        expressTotal += service.TotalBill ?? 0.0;
                                    }
                                }
                            }
                        }
                    }
                }

                return expressTotal;
            }
        }

        public double TotalTips(string dateFrom, string dateTo, string activeStoreId)
        {
            // Totals tip payments on invoices dated in the range. Only the payment list is read,
            // and service lines play no part.
            double totalTips = 0.0;
            string DATABASE_NAME = AppConstants.DATABASE_NAME;

            string sql = $@"
                SELECT inv.*
                FROM {DATABASE_NAME} AS inv
                WHERE inv.type = 'invoice'
                  AND inv.date BETWEEN $dateFrom AND $dateTo
                  AND inv.store_id = $storeId
            ";

            using (var q = _collection.CreateQuery(sql))
            {
                q.Parameters = new Parameters()
                    .SetString("dateFrom", dateFrom)
                    .SetString("dateTo", dateTo)
                    .SetString("storeId", activeStoreId);

                var rs = q.Execute();
                var rows = rs.Select(r => r.ToDictionary()).ToList();

                foreach (var o in rows)
                {
                    if (o is { } row && row.TryGetValue("inv", out var invObj) && invObj != null &&
                        invObj is IDictionary<string, object> invDict)
                    {
                        var json = JsonConvert.SerializeObject(invDict);
                        var invoice = JsonConvert.DeserializeObject<InvoiceModel>(json);

                        if (invoice?.InvoicePayment != null)
                        {
                            foreach (var item in invoice.InvoicePayment)
                            {
                                if (item is null) continue;

                                // PaymentType must equal "Tip" exactly; other cases or a null type
                                // are skipped. A null TransTotalAmount adds 0.
                                if ((item.PaymentType ?? string.Empty) == "Tip")
                                {
                                    totalTips += item.TransTotalAmount ?? 0.0;
                                }
                            }
                        }
                    }
                }
            }

            return totalTips;
        }

        public double GetTotalInvoiceLastYearAmt(string dateFromYmd, string dateToYmd, string activeStoreId)
        {
            // Sums every service's TotalBill on invoices from the period one year before the given
            // range. LastYearStoreQty counts those same invoices, and this method totals their
            // amounts.
            double totalAmt = 0.0;
            string DATABASE_NAME = AppConstants.DATABASE_NAME;

            // Shift the input range back by one year and use it to filter the invoices.
            string dateFromLastYear = UtilityHelpers.SubtractYear(dateFromYmd);
            string dateToLastYear = UtilityHelpers.SubtractYear(dateToYmd);

            string sql = $@"
                SELECT inv.*
                FROM {DATABASE_NAME} AS inv
                WHERE inv.type = 'invoice'
                  AND inv.date BETWEEN $dateFrom AND $dateTo
                  AND inv.store_id = $storeId
            ";

            using (var q = _collection.CreateQuery(sql))
            {
                q.Parameters = new Parameters()
                    .SetString("dateFrom", dateFromLastYear)
                    .SetString("dateTo", dateToLastYear)
                    .SetString("storeId", activeStoreId);

                var rs = q.Execute();
                var rows = rs.Select(r => r.ToDictionary()).ToList();

                foreach (var o in rows)
                {
                    if (o is { } row && row.TryGetValue("inv", out var invObj) && invObj != null &&
                        invObj is IDictionary<string, object> invDict)
                    {
                        var json = JsonConvert.SerializeObject(invDict);
                        var invoice = JsonConvert.DeserializeObject<InvoiceModel>(json);

                        if (invoice?.InvoiceServices != null)
                        {
                            // The null-conditional s?.TotalBill lets null service entries count as
                            // 0 without a separate check.
                            totalAmt += invoice.InvoiceServices
                            .Sum(s => s?.TotalBill ?? 0.0);
                        }
                    }
                }
            }

            return totalAmt;
        }

        public List<double> BranchWeekAmountPlan(string dateFrom, string activeStoreId)
        {
            // Reads the projected weekly sales for the store's plan in the year of dateFrom. Only
            // that year is used; the day and month do not matter.
            int getYear = DateHelpers.GetYearFromDate(dateFrom);
            string DATABASE_NAME = AppConstants.DATABASE_NAME;

            string sql = $@"
                SELECT ps.*
                FROM {DATABASE_NAME} AS ps
                WHERE ps.branch_for_id = $storeId
                  AND ps.type = 'projected_sales'
                  AND ps.year = $year
            ";

            using (var q = _collection.CreateQuery(sql))
            {
                // The year goes into the query as a string, so a match depends on the stored year
                // field comparing equal to that text.
                q.Parameters = new Parameters()
                    .SetString("storeId", activeStoreId)
                    .SetString("year", getYear.ToString());

                var rs = q.Execute();
                var rows = rs.Select(r => r.ToDictionary()).ToList();

                // The list stays empty when no 'projected_sales' document matches, so callers must
                // check Count before indexing.
                var result = new List<double>(); // index 0 is a placeholder (0)

                // In our dictionary result, the "ps" column contains the nested dictionary
                if (rows.Count > 0 &&
                    rows[0] is { } first &&
                    first.TryGetValue("ps", out var psObj) &&
                    psObj is IDictionary<string, object> psDict)
                {
                    // Start with a placeholder 0
                    result.Add(0.0);

                    // Loop weekN for N = 1...53 with defaulting to 0.0 when missing/invalid
                    for (int week = 1; week <= 53; week++)
                    {
                        // Keys run from week1 to week53. A plan document may hold fewer weeks; the
                        // missing ones become 0.
                        var key = $"week{week}";
                        double value = 0.0;

                        if (psDict.TryGetValue(key, out var v) && v != null)
                        {
                            try
                            {
                                value = Convert.ToDouble(v);
                            }
                            catch
                            {
                                value = 0.0;
                            }
                        }

                        // One value is added for every week even when the key is missing. A found
                        // plan therefore always gives 54 entries, with result[N] holding weekN and
                        // result[0] holding 0. Only the first matching row is used.
                        result.Add(value);
                    }
                }

                return result;
            }
        }
    }
}
