/*
 * Builds read-only store reports from invoice documents in the local Couchbase Lite collection.
 * Staff, item and stock reports query whole invoices for one store, round-trip each result through
 * JSON into an InvoiceModel, then flatten its services (and, for items, each service's item list)
 * into one report row per matching entry. The sales summary reports select only each invoice's
 * date or entrance time with its sub-total, then sum those amounts into hour, weekday, month or
 * year buckets for chart axes. Every query is built per call, takes its values through named
 * parameters, and is disposed before the method returns.
 */
using System.Globalization;
using Couchbase.Lite;
using Couchbase.Lite.Query;
using Newtonsoft.Json;
using GalvoLin.Helpers;
using GalvoLin.Models;
using GalvoLin.Models.Core.InvoiceModel;
using GalvoLin.Modules;
using GalvoLin.RequestModels;

namespace GalvoLin.Repositories;

public partial class StoreReportRepo
{
    /// <summary>
    /// Lists one report row per invoice service in the store whose working status equals
    /// workingStatus and whose CompletedDate passes DateHelpers.IsDateBetween for the given range;
    /// services with ServiceId "11" or "12" are left out. The query filters only by type and store,
    /// so the whole date check happens here on each service's completion date, not on the invoice
    /// date. A non-empty associateId further limits rows to services whose WorkingEmployee equals
    /// it.
    /// </summary>
    public List<StaffDetailedProductionReportModel> StaffDetailedReady(
        string activeStoreId,
        string workingStatus,
        string dateFrom,
        string dateTo,
        string associateId = null)
    {
        var retVal = new List<StaffDetailedProductionReportModel>();

        // The database name is put into the FROM clause as text, while store and date values go
        // through named parameters.
        string db = AppConstants.DATABASE_NAME;

        // Deserialize the full invoice so each invoice service's
        // working employee and completion date can be inspected.
        string query = $@"
                SELECT inv.*
                FROM {db} AS inv
                WHERE inv.type = 'invoice'
                  AND inv.store_id = $activeStoreId
            ";

        using (var query_ = _collection.CreateQuery(query))
        {
            // A null store id is sent as the empty string, so the query then matches only invoices
            // whose store_id is empty.
            query_.Parameters = new Parameters()
                .SetString("activeStoreId", activeStoreId ?? string.Empty);

            // The result set is materialised into a list of dictionaries before any row is
            // processed.
            var rs = query_.Execute();

            // fast dictionary mapping to retain full invoice JSON
            var rows = rs.Select(r => r.ToDictionary()).ToList();

            foreach (var row in rows)
            {
                // Rows that lack an "inv" entry, or have a null one, add nothing to the report.
                if (!row.TryGetValue("inv", out var invRaw) || invRaw == null) continue;

                // Many libs return nested objects as IDictionary<string, object> or dynamic.
                // Convert to JSON first then deserialize into the strong model.
                var invDict = invRaw as IDictionary<string, object>;
                if (invDict == null) continue;

                // Serialising the dictionary and reading it back lets Newtonsoft map the stored
                // field names onto InvoiceModel's typed properties in one step.
                string invJson = Newtonsoft.Json.JsonConvert.SerializeObject(invDict);
                var invoice = Newtonsoft.Json.JsonConvert.DeserializeObject<InvoiceModel>(invJson);

                // An invoice that fails to deserialise or has no service list is skipped as a
                // whole.
                if (invoice?.InvoiceServices == null) continue;

                // Null and the empty string both mean "no associate filter", so the else branch
                // keeps services from every working employee.
                if (associateId != null && associateId != string.Empty)
                {
                    foreach (var ins in invoice.InvoiceServices)
                    {
                        if (ins == null) continue;

                        // Null fields become empty strings so the comparisons below never see
                        // null; a service with no WorkingStatus therefore matches only when
                        // workingStatus is itself "".
                        var serviceId = ins.ServiceId ?? string.Empty;
                        var wStatus = ins.WorkingStatus ?? string.Empty;
                        var createdEmpId = ins.WorkingEmployee ?? string.Empty;
                        var completedDate = ins.CompletedDate ?? string.Empty;

                        // All four tests must hold; for example associateId "E7" and workingStatus
                        // "ready" keep a service only if its WorkingEmployee is "E7", its status
                        // is exactly "ready" (case-sensitive), and it is not service "11" or "12".
                        if (serviceId != "11" && serviceId != "12" && createdEmpId == associateId && wStatus == workingStatus &&
                            DateHelpers.IsDateBetween(completedDate, dateFrom, dateTo))
                        {
                            // The employee is looked up again for each matching service, so an
                            // invoice with three matching services makes three lookups.
                            var emp = _employeeRepo.GetSngleEmployee(createdEmpId);
                            var report = GenerateStaffReport(invoice, ins, emp);
                            retVal.Add(report);
                        }
                    }
                }
                else
                {
                    foreach (var ins in invoice.InvoiceServices)
                    {
                        if (ins == null) continue;

                        var serviceId = ins.ServiceId ?? string.Empty;
                        var wStatus = ins.WorkingStatus ?? string.Empty;
                        var createdEmpId = ins.WorkingEmployee ?? string.Empty;
                        var completedDate = ins.CompletedDate ?? string.Empty;

                        // Same test as the associate branch without the employee check, so
                        // services from every employee, including those with no WorkingEmployee,
                        // are kept.
                        if (serviceId != "11" && serviceId != "12" && wStatus == workingStatus &&
                            DateHelpers.IsDateBetween(completedDate, dateFrom, dateTo))
                        {
                            // When WorkingEmployee was null the lookup is called with the empty
                            // string, and GenerateStaffReport then reads name fields from whatever
                            // it returns.
                            var emp = _employeeRepo.GetSngleEmployee(createdEmpId);
                            var report = GenerateStaffReport(invoice, ins, emp);
                            retVal.Add(report);
                        }
                    }
                }
            }

            // Rows come in query-result order, and within one invoice in the order of its service
            // list.
            return retVal;
        }
    }

    /// <summary>
    /// Lists one report row per service whose working status equals workingStatus, with ServiceId
    /// "11" and "12" left out, like StaffDetailedReady. Here the date range and the optional
    /// associate filter run in the query on the invoice's own date and employee_id, and no
    /// completion date is checked.
    /// </summary>
    public List<StaffDetailedProductionReportModel> StaffDetailedRack(
        string activeStoreId,
        string workingStatus,
        string dateFrom,
        string dateTo,
        string associateId = null)
    {
        var retVal = new List<StaffDetailedProductionReportModel>();

        string db = AppConstants.DATABASE_NAME;
        string query = $@"
                SELECT inv.*
                FROM {db} AS inv
                WHERE inv.type = 'invoice'
                  AND inv.date BETWEEN $dateFrom AND $dateTo
                  AND inv.store_id = $activeStoreId";

        // The associate clause is appended only for a non-empty associateId; it compares against
        // the invoice's employee_id, not the service's working employee.
        query = !string.IsNullOrEmpty(associateId) ? query + " AND inv.employee_id = $associateId" : query;

        using (var query_ = _collection.CreateQuery(query))
        {
            var parameters = new Parameters()
                .SetString("dateFrom", dateFrom ?? string.Empty)
                .SetString("dateTo", dateTo ?? string.Empty)
                .SetString("activeStoreId", activeStoreId ?? string.Empty);
            // The $associateId parameter is set only when the clause above was appended, so the
            // parameter list and the placeholders in the query always match.
            if (!string.IsNullOrEmpty(associateId))
                parameters.SetString("associateId", associateId);
            query_.Parameters = parameters;

            var rs = query_.Execute();

            // fast dictionary mapping to retain full invoice JSON
            var rows = rs.Select(r => r.ToDictionary()).ToList();

            foreach (var row in rows)
                {
                    if (!row.TryGetValue("inv", out var invRaw) || invRaw == null) continue;

                    // Many libs return nested objects as IDictionary<string, object> or dynamic.
                    // Convert to JSON first then deserialize into the strong model.
                    var invDict = invRaw as IDictionary<string, object>;
                    if (invDict == null) continue;

                    string invJson = Newtonsoft.Json.JsonConvert.SerializeObject(invDict);
                    var invoice = Newtonsoft.Json.JsonConvert.DeserializeObject<InvoiceModel>(invJson);

                    if (invoice?.InvoiceServices == null) continue;

                    // Once an invoice passes the query, each of its non-null services is tested on
                    // its own; one invoice can give zero or many rows.
                    foreach (var ins in invoice.InvoiceServices)
                    {
                        if (ins == null) continue;

                        var serviceId = ins.ServiceId ?? string.Empty;
                        var wStatus = ins.WorkingStatus ?? string.Empty;
                        var createdEmpId = ins.WorkingEmployee ?? string.Empty;

                        // No WorkingEmployee or CompletedDate test here: every service of a
                        // selected invoice counts if its status matches.
                        if (serviceId != "11" && serviceId != "12" && wStatus == workingStatus)
                        {
                            // The employee record comes from the service's WorkingEmployee, while
                            // the row's employeeId and employeeName come from the invoice.
                            var emp = _employeeRepo.GetSngleEmployee(createdEmpId);
                            var report = GenerateStaffReport(invoice, ins, emp);
                            retVal.Add(report);
                        }
                    }
                }

            // The list is returned empty when no invoice or service matches.
            return retVal;
        }
    }

    // ---------- helpers ----------



    private StaffDetailedProductionReportModel GenerateStaffReport(InvoiceModel inv, InvoiceService ins, EmployeeModel emp){
        // Copies invoice-level fields, service-level fields and two name fields from emp into a
        // flat row. emp must not be null, because its fields are read directly. Missing Qty and
        // TotalBill become 0 through GetValueOrDefault, while the other fields are copied as they
        // are, nulls included.
        var report = new StaffDetailedProductionReportModel
            {
                // invoice-level
                branchCode = inv.BranchCode,
                branchName = inv.BranchName,
                dueDate = inv.DueDate,
                dueTime = inv.DueTime,
                date = inv.Date,
                timeEntrance = inv.TimeEntrance,
                customer = inv.Customer,
                employeeId = inv.EmployeeId,
                employeeName = inv.EmployeeName,
                id = inv.Id,

                // service-level
                serviceName = ins.ServiceName,
                serviceType = ins.ServiceType,
                qty = ins.Qty.GetValueOrDefault(),
                totalBill = ins.TotalBill.GetValueOrDefault(),
                workingStatus = ins.WorkingStatus,
                completedDate = ins.CompletedDate,
                completedTime = ins.CompletedTime,
                startDate = ins.StartDate,
                startTime = ins.StartTime,
                createdEmpId = ins.CreatedEmpId,
                workingEmployee = ins.WorkingEmployee,

                // employee details
                en = emp.employee_name,
                ef = emp.employee_firstname
            };
        // The row is returned without being added anywhere; callers add it to their own lists.
        return report;
    } 

    #region "summary report"
    /// <summary>
    /// Sends the request to one of the four bucketed sales reports by request.type; null dates are
    /// passed on as empty strings.
    /// </summary>
    public SalesSummaryReportModel SalesSummaryReport(SalesSummaryFormRequest request, string activeStoreId)
    {
        // The match is exact and case-sensitive, so "hour" or a null type falls through to the
        // empty result below.
        string type = request.type ?? string.Empty;

        // Each branch returns at once, and only one report query runs for each call.
        if (type == "Hour")
            return SalesReportHour(request.date_from ?? string.Empty, request.date_to ?? string.Empty, activeStoreId);
        else if (type == "Day")
            return SalesReportDay(request.date_from ?? string.Empty, request.date_to ?? string.Empty, activeStoreId);
        else if (type == "Month")
            return SalesReportMonth(request.date_from ?? string.Empty, request.date_to ?? string.Empty, activeStoreId);
        else if (type == "Year")
            return SalesReportYear(request.date_from ?? string.Empty, request.date_to ?? string.Empty, activeStoreId);

        // default empty model
        return new SalesSummaryReportModel
        {
            xaxis = new List<string>(),
            yaxis = new List<double>()
        };
    }

    /// <summary>
    /// Sums invoice sub-totals by the weekday name that DateHelpers.GetDayName gives for each
    /// invoice date within the inclusive date range of the store's invoices.
    /// </summary>
    public SalesSummaryReportModel SalesReportDay(string dateFrom, string dateTo, string activeStoreId)
    {
        string db = AppConstants.DATABASE_NAME;
        // sub_total is aliased as total_bill, so every summary report sums invoice sub-totals
        // under that key.
        string query = $@"
                SELECT invoice.date AS date, invoice.sub_total AS total_bill
                FROM {db} AS invoice
                WHERE invoice.date BETWEEN $dateFrom AND $dateTo
                  AND invoice.store_id = $activeStoreId
                  AND invoice.type = 'invoice'
            ";

        using (var query_ = _collection.CreateQuery(query))
        {
            query_.Parameters = new Parameters()
                .SetString("dateFrom", dateFrom ?? string.Empty)
                .SetString("dateTo", dateTo ?? string.Empty)
                .SetString("activeStoreId", activeStoreId ?? string.Empty);

            var rs = query_.Execute();

            var rows = rs.Select(r => r.ToDictionary()).ToList();

            // sum per day name
            var daySum = new Dictionary<string, double>(StringComparer.OrdinalIgnoreCase);

            // Rows without a usable date are skipped outright and add nothing to any bucket.
            foreach (var row in rows)
            {
                if (!row.TryGetValue("date", out var dateRaw) || dateRaw == null) continue;
                string dateStr = Convert.ToString(dateRaw) ?? string.Empty;
                if (string.IsNullOrWhiteSpace(dateStr)) continue;

                // parse day name
                string dayName = DateHelpers.GetDayName(dateStr);

                // The amount starts at 0 so that a row with a missing or null total still creates
                // or touches its bucket.
                double totalBill = 0.0;
                if (row.TryGetValue("total_bill", out var tbRaw) && tbRaw != null)
                {
                    try { totalBill = Convert.ToDouble(tbRaw); }
                    catch { totalBill = 0.0; }
                }

                // The dictionary ignores case, so day names differing only in letter case share
                // one bucket.
                if (daySum.ContainsKey(dayName))
                    daySum[dayName] += totalBill;
                else
                    daySum[dayName] = totalBill;
            }

            // xaxis and yaxis are parallel: index i of each describes the same bucket.
            var xaxis = new List<string>();
            var yaxis = new List<double>();

            // The day buckets are not sorted, unlike the hour, month and year reports; the axis
            // follows the dictionary's own enumeration.
            foreach (var kv in daySum)
            {
                xaxis.Add(kv.Key);
                yaxis.Add(kv.Value);
            }

            // With no qualifying rows both lists are empty rather than null.
            var result = new SalesSummaryReportModel
            {
                xaxis = xaxis,
                yaxis = yaxis
            };

            return result;
        }
    }

    /// <summary>
    /// Sums invoice sub-totals by the hour of day read from each invoice's time_entrance, for the
    /// store's invoices dated within the inclusive range; only hours that occur appear on the axis.
    /// </summary>
    public SalesSummaryReportModel SalesReportHour(string dateFrom, string dateTo, string activeStoreId)
    {
        string db = AppConstants.DATABASE_NAME;
        string query = $@"
                SELECT invoice.time_entrance AS time_entrance, invoice.sub_total AS total_bill
                FROM {db} AS invoice
                WHERE invoice.date BETWEEN $dateFrom AND $dateTo
                  AND invoice.store_id = $activeStoreId
                  AND invoice.type = 'invoice'
            ";

        using (var query_ = _collection.CreateQuery(query))
        {
            query_.Parameters = new Parameters()
                .SetString("dateFrom", dateFrom ?? string.Empty)
                .SetString("dateTo", dateTo ?? string.Empty)
                .SetString("activeStoreId", activeStoreId ?? string.Empty);

            var rs = query_.Execute();

            // transform to list of dictionaries
            var rows = rs.Select(r => r.ToDictionary()).ToList();

            // Builder: sum per hour (0..23)
            var hourSum = new Dictionary<int, double>();

            foreach (var row in rows)
            {
                // Invoices with no entrance time are left out, even if they have a total.
                if (!row.TryGetValue("time_entrance", out var teRaw) || teRaw == null) continue;
                string time = Convert.ToString(teRaw) ?? string.Empty;
                if (string.IsNullOrWhiteSpace(time)) continue;

                // parse hour: expects HH:mm or similar
                int hourIndex = time.IndexOf(':');
                // A time with no colon cannot yield an hour and is dropped.
                if (hourIndex >= 0)
                {
                    // Everything before the first colon is the hour, so "14:30" gives "14" and
                    // "9:05 AM" gives "9".
                    string hourStr = time.Substring(0, hourIndex).Trim();
                    // Only 0 to 23 is accepted; "25:00" or a non-numeric prefix is dropped, and a
                    // 12-hour value such as "9:05 PM" lands in bucket 9.
                    if (int.TryParse(hourStr, out int hourIdx) && hourIdx >= 0 && hourIdx <= 23)
                    {
                        // Same total handling as the day report: missing or non-convertible
                        // amounts add 0.
                        double totalBill = 0.0;
                        if (row.TryGetValue("total_bill", out var tbRaw) && tbRaw != null)
                        {
                            try { totalBill = Convert.ToDouble(tbRaw); }
                            catch { totalBill = 0.0; }
                        }

                        // Buckets are keyed by the integer hour, so "09:15" and "9:40" both add
                        // into bucket 9.
                        if (hourSum.ContainsKey(hourIdx))
                            hourSum[hourIdx] += totalBill;
                        else
                            hourSum[hourIdx] = totalBill;
                    }
                }
            }

            // build xaxis and yaxis in ascending hour order
            var xaxis = new List<string>();
            // Sorting by key below puts the axis in clock order, for example buckets 14, 9 and 17
            // come out as 9, 14, 17.
            var yaxis = new List<double>();

            // only hours present in the dictionary are included
            foreach (var kv in hourSum.OrderBy(kv => kv.Key))
            {
                // build HH:00 then format using helper
                string rawHourString = $"{kv.Key:D2}:00";
                // The label starts from a zero-padded string such as "09:00" built from the bucket
                // key.
                string formatted;
                // If FormatTime throws, the label falls back to formatting the hour directly, so
                // one bad label does not fail the report.
                try
                {
                    formatted = DateHelpers.FormatTime(rawHourString);
                }
                catch
                {
                    // fallback when FormatTime fails
                    if (TimeSpan.TryParse(rawHourString, out TimeSpan ts))
                    {
                        // TimeSpan "09:00" added to today's midnight gives a DateTime at 9
                        // o'clock, used only for its display form.
                        var dt = DateTime.Today.Add(ts);
                        // "h tt" uses the current culture, so the AM/PM designator can differ
                        // between machines.
                        formatted = dt.ToString("h tt"); // e.g. 1 PM
                    }
                    else
                    {
                        // Reached only if TimeSpan.TryParse rejects the string, in which case the
                        // padded "HH:00" text is used as is.
                        formatted = rawHourString;
                    }
                }

                // Each label is added with its sum in the same pass, keeping the two lists
                // aligned.
                xaxis.Add(formatted);
                yaxis.Add(kv.Value);
            }

            var result = new SalesSummaryReportModel
            {
                xaxis = xaxis,
                yaxis = yaxis
            };

            return result;
        }
    }

    /// <summary>
    /// Sums invoice sub-totals by calendar month of the invoice date within the range; invoices
    /// from the same month in different years fall into the same bucket.
    /// </summary>
    public SalesSummaryReportModel SalesReportMonth(string dateFrom, string dateTo, string activeStoreId)
    {
        string db = AppConstants.DATABASE_NAME;
        string query = $@"
                SELECT invoice.date AS date, invoice.sub_total AS total_bill
                FROM {db} AS invoice
                WHERE invoice.date BETWEEN $dateFrom AND $dateTo
                  AND invoice.store_id = $activeStoreId
                  AND invoice.type = 'invoice'
            ";

        using (var query_ = _collection.CreateQuery(query))
        {
            query_.Parameters = new Parameters()
                .SetString("dateFrom", dateFrom ?? string.Empty)
                .SetString("dateTo", dateTo ?? string.Empty)
                .SetString("activeStoreId", activeStoreId ?? string.Empty);

            var rs = query_.Execute();

            // transform query results to list of dictionaries
            var rows = rs.Select(r => r.ToDictionary()).ToList();

            // month sums (1..12)
            var monthSum = new Dictionary<int, double>();

            // Rows without a date string are skipped before the month is parsed.
            foreach (var row in rows)
            {
                if (!row.TryGetValue("date", out var dateRaw) || dateRaw == null) continue;
                string dateStr = Convert.ToString(dateRaw) ?? string.Empty;
                if (string.IsNullOrWhiteSpace(dateStr)) continue;

                // month number (1..12)
                int month = DateHelpers.GetMonthNumber(dateStr);

                // Whatever GetMonthNumber returns outside 1 to 12 is dropped, so those invoices
                // add nothing.
                if (month >= 1 && month <= 12)
                {
                    double totalBill = 0.0;
                    if (row.TryGetValue("total_bill", out var tbRaw) && tbRaw != null)
                    {
                        try { totalBill = Convert.ToDouble(tbRaw); }
                        catch { totalBill = 0.0; }
                    }

                    // Buckets are keyed by month number, which then gives their calendar order.
                    if (monthSum.ContainsKey(month))
                        monthSum[month] += totalBill;
                    else
                        monthSum[month] = totalBill;
                }
            }

            // Both lists stay empty when no invoice in the range has a usable month.
            var xaxis = new List<string>();
            var yaxis = new List<double>();

            // iterate ascending months
            foreach (var kv in monthSum.OrderBy(kv => kv.Key))
            {
                // short month name (e.g. "Jan", "Feb")
                string monthName;
                // The helper gives the label; if it throws, the invariant culture's abbreviated
                // names are used instead.
                try { monthName = DateHelpers.GetShortMonthName(kv.Key); }
                catch
                {
                    // fallback: use invariant short month names if the helper fails
                    string[] monthsShort = CultureInfo.InvariantCulture.DateTimeFormat.AbbreviatedMonthNames;
                    // The array is zero-based, so month 3 reads index 2, "Mar"; the range check
                    // keeps the index inside the array.
                    monthName = (kv.Key >= 1 && kv.Key <= 12) ? monthsShort[kv.Key - 1] : kv.Key.ToString();
                }

                // Label and sum are appended together so their positions match.
                xaxis.Add(monthName);
                yaxis.Add(kv.Value);
            }

            var result = new SalesSummaryReportModel
            {
                xaxis = xaxis,
                yaxis = yaxis
            };

            return result;
        }
    }

    /// <summary>
    /// Sums invoice sub-totals by the year of each invoice date within the range, with one axis
    /// entry per year that occurs, oldest first.
    /// </summary>
    public SalesSummaryReportModel SalesReportYear(string dateFrom, string dateTo, string activeStoreId)
    {
        string db = AppConstants.DATABASE_NAME;
        string query = $@"
                SELECT invoice.date AS date, invoice.sub_total AS total_bill
                FROM {db} AS invoice
                WHERE invoice.date BETWEEN $dateFrom AND $dateTo
                  AND invoice.store_id = $activeStoreId
                  AND invoice.type = 'invoice'
            ";

        using (var query_ = _collection.CreateQuery(query))
        {
            query_.Parameters = new Parameters()
                .SetString("dateFrom", dateFrom ?? string.Empty)
                .SetString("dateTo", dateTo ?? string.Empty)
                .SetString("activeStoreId", activeStoreId ?? string.Empty);

            var rs = query_.Execute();

            // transform query results to list of dictionaries
            var rows = rs.Select(r => r.ToDictionary()).ToList();

            // builder: year -> sum (keys are year numbers)
            // order will be determined by OrderBy yearKey when building final lists
            var yearSum = new Dictionary<int, double>();

            foreach (var row in rows)
            {
                if (!row.TryGetValue("date", out var dateRaw) || dateRaw == null) continue;
                string dateStr = Convert.ToString(dateRaw) ?? string.Empty;
                if (string.IsNullOrWhiteSpace(dateStr)) continue;

                // integer year (e.g. 2025)
                int yearVal = DateHelpers.GetYear(dateStr);

                // Only positive years are kept, so whatever non-positive value GetYear returns for
                // a date drops that row.
                if (yearVal > 0)
                {
                    double totalBill = 0.0;
                    if (row.TryGetValue("total_bill", out var tbRaw) && tbRaw != null)
                    {
                        try { totalBill = Convert.ToDouble(tbRaw); }
                        catch { totalBill = 0.0; }
                    }

                    // Buckets are keyed by year number, for example two invoices dated in 2023
                    // with 40 and 60 give one bucket of 100.
                    if (yearSum.ContainsKey(yearVal))
                        yearSum[yearVal] += totalBill;
                    else
                        yearSum[yearVal] = totalBill;
                }
            }

            var xaxis = new List<string>();
            var yaxis = new List<double>();

            // build ordered lists (ascending by year)
            foreach (var kv in yearSum.OrderBy(kv => kv.Key))
            {
                // Invariant formatting keeps the year label as plain digits, such as "2024",
                // whatever the current culture.
                xaxis.Add(kv.Key.ToString(CultureInfo.InvariantCulture));
                yaxis.Add(kv.Value);
            }

            var result = new SalesSummaryReportModel
            {
                xaxis = xaxis,
                yaxis = yaxis
            };

            return result;
        }
    }
    #endregion "summary report"

    /// <summary>
    /// Lists one row per item in each service's ItemList for the store's invoices dated within the
    /// range, optionally only those whose invoice employee_id equals associateId. Each row carries
    /// invoice header fields, the item's name and quantity, and the quantity of the service it
    /// belongs to.
    /// </summary>
    public List<StoreItemsReportModel> StoreItems(string activeStoreId, string dateFrom, string dateTo, string associateId = null)
    {
        var retVal = new List<StoreItemsReportModel>();

        string db = AppConstants.DATABASE_NAME;
        string query = $@"
                SELECT inv.*
                FROM {db} AS inv
                WHERE inv.type = 'invoice'
                  AND inv.date BETWEEN $dateFrom AND $dateTo
                  AND inv.store_id = $activeStoreId";

        // As in StaffDetailedRack, the associate clause and its parameter are added together or
        // not at all.
        query = !string.IsNullOrEmpty(associateId) ? query + " AND inv.employee_id = $associateId" : query;

        using (var query_ = _collection.CreateQuery(query))
        {
            var parameters = new Parameters()
                .SetString("dateFrom", dateFrom ?? string.Empty)
                .SetString("dateTo", dateTo ?? string.Empty)
                .SetString("activeStoreId", activeStoreId ?? string.Empty);
            // Null or empty associateId leaves the parameter unset, matching the query text built
            // above.
            if (!string.IsNullOrEmpty(associateId))
                parameters.SetString("associateId", associateId);
            query_.Parameters = parameters;

            var rs = query_.Execute();

            // fast dictionary mapping to retain full invoice JSON
            var rows = rs.Select(r => r.ToDictionary()).ToList();

            foreach (var row in rows)
            {
                if (!row.TryGetValue("inv", out var invRaw) || invRaw == null) continue;

                // Many libs return nested objects as IDictionary<string, object> or dynamic.
                // Convert to JSON first then deserialize into the strong model.
                var invDict = invRaw as IDictionary<string, object>;
                if (invDict == null) continue;

                string invJson = Newtonsoft.Json.JsonConvert.SerializeObject(invDict);
                var invoice = Newtonsoft.Json.JsonConvert.DeserializeObject<InvoiceModel>(invJson);

                // Invoices without a service list add no rows, and neither do services without an
                // item list.
                if (invoice?.InvoiceServices != null)
                {
                    foreach (var ins in invoice.InvoiceServices)
                    {
                        if (ins != null)
                        {

                            if (ins?.ItemList != null)
                            {
                                // An invoice with two services of three items each gives six rows,
                                // one per non-null item.
                                foreach (var itm in ins.ItemList)
                                {
                                    if (itm != null)
                                    {
                                        // qty is the service's quantity copied unchanged, so every
                                        // item row of one service repeats the same value.
                                        var report = new StoreItemsReportModel
                                        {
                                            branchCode = invoice.BranchCode,
                                            branchName = invoice.BranchName,
                                            customer = invoice.Customer,
                                            cusId = invoice.CusId,
                                            customerTel = invoice.CustomerTel,
                                            id = invoice.Id,
                                            employeeName = invoice.EmployeeName,
                                            employeeId = invoice.EmployeeId,
                                            date = invoice.Date,
                                            timeEntrance = invoice.TimeEntrance,
                                            dueDate = invoice.DueDate,
                                            dueTime = invoice.DueTime,
                                            itemName = itm.ItemName,
                                            itemQty = itm.ItemQty,
                                            qty = ins.Qty
                                        };

                                        // Rows are appended in invoice, service, item order.
                                        retVal.Add(report);
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // Returned empty when no invoice in range has any items.
            return retVal;
        }
    }

    /// <summary>
    /// Lists one row per invoice service for the store's invoices dated within the range, ordered
    /// by invoice date and numbered by a running counter. filterType "all" (the default) keeps
    /// every non-null service; any other value keeps only services whose WorkingStatus equals it
    /// exactly.
    /// </summary>
    public List<StockReportModel> StockReport(string activeStoreId, string dateFrom, string dateTo, 
        string filterType = "all")
    {
        var retVal = new List<StockReportModel>();

        // Same database name as the other reports, written here with its full namespace.
        string db = GalvoLin.Modules.AppConstants.DATABASE_NAME;
        // ORDER BY inv.date makes the counter follow invoice date order; services of one invoice
        // keep their list order.
        string query = $@"
                SELECT inv.*
                FROM {db} AS inv
                WHERE inv.store_id = $activeStoreId
                  AND inv.date BETWEEN $dateFrom AND $dateTo
                  AND inv.type = 'invoice'
                ORDER BY inv.date";

        using (var qy = _collection.CreateQuery(query))
        {
            qy.Parameters = new Parameters()
                .SetString("activeStoreId", activeStoreId ?? string.Empty)
                .SetString("dateFrom", dateFrom ?? string.Empty)
                .SetString("dateTo", dateTo ?? string.Empty);

            var rs = qy.Execute();

            // Transform query results to list of dictionaries
            var rows = rs.Select(r => r.ToDictionary()).ToList();

            // An empty result returns the empty list before any counter or filter work.
            if (rows.Count == 0)
            {
                return retVal;
            }
            // The counter starts at 1 and is shared by all rows of the result, not reset per
            // invoice.
            int ctr = 1;

            // all filter types
            if (filterType == "all")
            {
                // In the "all" branch every non-null service gets a row, whatever its status.
                foreach (var row in rows)
                {
                    if (!row.TryGetValue("inv", out var invRaw) || invRaw == null) continue;

                    // Many libs return nested objects as IDictionary<string, object> or dynamic.
                    // Convert to JSON first then deserialize into the strong model.
                    var invDict = invRaw as IDictionary<string, object>;
                    if (invDict == null) continue;

                    string invJson = Newtonsoft.Json.JsonConvert.SerializeObject(invDict);
                    var invoice = Newtonsoft.Json.JsonConvert.DeserializeObject<InvoiceModel>(invJson);

                    if (invoice?.InvoiceServices == null) continue;

                    foreach(var ins in invoice.InvoiceServices)
                    {
                        if(ins != null)
                        {
                            // Missing TotalBill becomes 0 and a null EmployeeName becomes "",
                            // while the other fields are copied as they are.
                            var report = new StockReportModel
                            {
                                ctr = ctr,
                                id = invoice.Id,
                                code = invoice.BranchCode,
                                mall = invoice.BranchName,
                                customerTel = invoice.CustomerTel,
                                customer = invoice.Customer,
                                cusId = invoice.CusId,
                                date = invoice.Date,
                                timeEntrance = invoice.TimeEntrance,
                                dueDate = invoice.DueDate,
                                dueTime = invoice.DueTime,
                                employeeId = invoice.EmployeeId,
                                employeeName = invoice.EmployeeName ?? string.Empty,
                                serviceName = ins.ServiceName,
                                serviceType = ins.ServiceType,
                                serviceTotal = ins.TotalBill.GetValueOrDefault(),
                                serviceQty = ins.Qty,
                                workingStatus = ins.WorkingStatus,
                                checkStatus = ins.CheckStatus
                            };

                            // The counter rises only when a row is created, so row numbers run 1,
                            // 2, 3 with no gaps.
                            ctr++;
                            retVal.Add(report);
                        }
                    }

                }
            } else {
                // Any filterType other than "all", including null, takes this branch and is
                // compared with each service's status.
                foreach (var row in rows)
                {
                    if (!row.TryGetValue("inv", out var invRaw) || invRaw == null) continue;

                    // Many libs return nested objects as IDictionary<string, object> or dynamic.
                    // Convert to JSON first then deserialize into the strong model.
                    var invDict = invRaw as IDictionary<string, object>;
                    if (invDict == null) continue;

                    string invJson = Newtonsoft.Json.JsonConvert.SerializeObject(invDict);
                    var invoice = Newtonsoft.Json.JsonConvert.DeserializeObject<InvoiceModel>(invJson);

                    if (invoice?.InvoiceServices == null) continue;

                    foreach(var ins in invoice.InvoiceServices)
                    {
                        if(ins != null)
                        {
                            // The comparison is exact and case-sensitive; a null filterType keeps
                            // only services whose WorkingStatus is null.
                            if(ins.WorkingStatus == filterType)
                            {
                                var report = new StockReportModel
                                {
                                    ctr = ctr,
                                    id = invoice.Id,
                                    code = invoice.BranchCode,
                                    mall = invoice.BranchName,
                                    customerTel = invoice.CustomerTel,
                                    customer = invoice.Customer,
                                    cusId = invoice.CusId,
                                    date = invoice.Date,
                                    timeEntrance = invoice.TimeEntrance,
                                    dueDate = invoice.DueDate,
                                    dueTime = invoice.DueTime,
                                    employeeId = invoice.EmployeeId,
                                    employeeName = invoice.EmployeeName ?? string.Empty,
                                    serviceName = ins.ServiceName,
                                    serviceType = ins.ServiceType,
                                    serviceTotal = ins.TotalBill.GetValueOrDefault(),
                                    serviceQty = ins.Qty,
                                    workingStatus = ins.WorkingStatus,
                                    checkStatus = ins.CheckStatus
                                };

                                // Because the counter rises only for matching services, filtered
                                // rows are also numbered without gaps, for example matches in the
                                // 2nd and 5th services become 1 and 2.
                                ctr++;
                                retVal.Add(report);
                            }
                        }
                    }

                }
            }

            

            // Returned empty when no service passes the filter.
            return retVal;
        }
    }
}
