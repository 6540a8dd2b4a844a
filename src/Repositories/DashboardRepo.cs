/*
 * Computes dashboard figures for a branch and a date range by running SQL++ queries against the
 * default collection of a Couchbase Lite database, then totals, counts or turns the rows into
 * percentages in C#. Many methods bind branchId, dateFrom and dateTo as string parameters and add
 * the store filter only when a branch id is given. Several methods read whole documents back
 * through Newtonsoft.Json into model classes and re-check per-service or per-entry conditions that
 * the query only tests with ANY. Percentage figures divide by GetTotalInvoicesAmt, which sums
 * invoice sub_total, and stay 0 when that total is not positive. Fiscal-period figures read the
 * calendar_1 document and pass its arrays to DateHelpers, while labour and announcement figures
 * look up branches and employees through the injected repositories. Apart from the collection and
 * the repositories set in the constructor the class keeps no state, so its methods can be called
 * in any order.
 */
using Couchbase.Lite.Query;
using Couchbase.Lite;
using Newtonsoft.Json;
using LanlenorDbService.Modules;
using GalvoLin.Helpers;
using GalvoLin.Models;
using GalvoLin.Models.Core.AnnouncementModel;
using GalvoLin.Models.Core.BranchModel;
using GalvoLin.Models.Core.CustomerModel;
using GalvoLin.Models.Core.InvoiceModel;
using GalvoLin.Models.Core.StoreHoursModel;
using GalvoLin.Models.Core.VoidReceiptModel;
using GalvoLin.Models.DashboardModel;
using GalvoLin.Modules;
using System.Diagnostics;
using Microsoft.AspNetCore.Mvc;
namespace GalvoLin.Repositories
{
    public class DashboardRepo
    {
        
        #region Properties

        /// <summary>
        /// The default collection of the database supplied by DatabaseModule; every query in the
        /// class and each calendar_1 document lookup goes through it.
        /// </summary>
        private readonly Collection _collection;
        /// <summary>
        /// Used by GetTotalLabourCost to read a branch's overtime and stat-holiday rates.
        /// </summary>
        private readonly SharedResourcesRepo _sharedResourceRepo;
        /// <summary>
        /// Looks up employees by id: the hourly rate when pricing labour, and the names shown next
        /// to announcements.
        /// </summary>
        private readonly EmployeeRepo _employeeRepo;
        /// <summary>
        /// A second SharedResourcesRepo reference, used by the announcement methods to look up the
        /// branch named on each announcement.
        /// </summary>
        private readonly SharedResourcesRepo _sharedResourcesRepo;

        public DashboardRepo(DatabaseModule databaseModule, SharedResourcesRepo sharedResourceRepo, EmployeeRepo employeeRepo, SharedResourcesRepo sharedResourcesRepo)
        {
            // The database is resolved once, at construction; only its default collection is kept
            // for the queries.
            var db = databaseModule.GetDatabase();
            _collection = db.GetDefaultCollection();
            _sharedResourceRepo = sharedResourceRepo;
            _employeeRepo = employeeRepo;
            _sharedResourcesRepo = sharedResourcesRepo;
        }

        #endregion
        #region Gross Earnings / Cash in
        /// <summary>
        /// Average invoice value: the sub_total sum divided by the invoice count, each taken from
        /// its own query. For example, 1,500 over 6 invoices gives 250. When the count is 0 the
        /// total is returned undivided, so no division by zero occurs.
        /// </summary>
        public double AvgTransactionValue(string branchId, string dateFrom, string dateTo)
        {
            double avgTS = 0.0;
            // Both helper queries use the same optional branch filter, the same inclusive date
            // range and the same invoice type test, so the numerator and the divisor describe the
            // same set of invoices.
            double invoiceAmt = GetTotalInvoicesAmt(branchId, dateFrom, dateTo);
            int invoiceCount = GetTotalInvoiceCount(branchId, dateFrom, dateTo);

            if (invoiceCount > 0)
            {
                avgTS = invoiceAmt / invoiceCount;
            }
            else
            {
                avgTS = invoiceAmt;
            }

            return avgTS;
        }
        //Function - Total Invoice amt
        public double GetTotalInvoicesAmt(string? branchId, string? dateFrom, string? dateTo)
        {
            // Sums sub_total over invoices whose date lies within the inclusive range. Many other
            // methods call this to get the divisor for their percentages, so its filters define
            // what total sales means for those figures.
            var databaseName = AppConstants.DATABASE_NAME;

            // Without a branch id this fragment is empty and the invoices of every store are
            // summed. The $branchId parameter is still bound, to an empty string, and is not
            // referenced by the query text.
            var branchCondition = !string.IsNullOrEmpty(branchId)
                ? "AND invoice.store_id = $branchId"
                : "";

            var total_sales = 0.0;

            // The dates are bound as strings, so BETWEEN compares text, and the bounds need the
            // same layout as the stored invoice dates. A null bound becomes an empty string, and
            // with an empty dateTo no non-empty date can fall in the range.
            var inv_sql = $@"
                SELECT SUM(invoice.sub_total) AS total_bill
                FROM {databaseName} invoice
                WHERE invoice.type = 'invoice'
                AND invoice.date BETWEEN $dateFrom AND $dateTo
                {branchCondition}
            ";

            // The using declaration disposes the query when the method returns; the rows are read
            // before that.
            using var query = _collection.CreateQuery(inv_sql);
            query.Parameters = new Parameters()
                .SetString("branchId", branchId ?? "")
                .SetString("dateFrom", dateFrom ?? "")
                .SetString("dateTo", dateTo ?? "");

            var results = query.Execute();
            var result = results.FirstOrDefault();

            // An aggregate query yields a single row. The null check covers the case where no row
            // comes back, and the float literal 0f widens to 0.0.
            total_sales = result?.GetDouble("total_bill") ?? 0f;

            return total_sales;
        }

        //Function - Total Count of all invoices
        public int GetTotalInvoiceCount(string? branchId, string? dateFrom, string? dateTo)
        {
            // Counts invoices with the same date, branch and type filters as GetTotalInvoicesAmt,
            // so that AvgTransactionValue can divide one result by the other. COUNT counts only
            // the rows in which invoice.id is present.
            var databaseName = AppConstants.DATABASE_NAME;

            var branchCondition = !string.IsNullOrEmpty(branchId)
               ? "AND invoice.store_id = $branchId"
               : "";

            var inv_sql = $@"
                SELECT COUNT(invoice.id) AS total_count
                FROM {databaseName} invoice
                WHERE invoice.date BETWEEN $dateFrom AND $dateTo
                {branchCondition}
                AND invoice.type = 'invoice'
            ";


            using var query = _collection.CreateQuery(inv_sql);
            query.Parameters = new Parameters()
                .SetString("branchId", branchId ?? "")
                .SetString("dateFrom", dateFrom ?? "")
                .SetString("dateTo", dateTo ?? "");
            var results = query.Execute();


            var result = results.FirstOrDefault();


            // The count is read as text and converted to an int; when no row comes back the text
            // is "0", which gives 0.
            var invoiceCount = Convert.ToInt32(result?["total_count"]?.ToString() ?? "0");

            return invoiceCount;
        }

        //Function - Total ready services of invoices due in the period
        public int InvoicesReadyBeforeDue(string? branchId, string? dateFrom, string? dateTo)
        {

            // Counts ready services, not invoices. For example, an invoice with three services,
            // two of them 'ready', adds 2. The date filter here is due_date, not the invoice date
            // that the sales totals use.
            var databaseName = AppConstants.DATABASE_NAME;

            var branchCondition = !string.IsNullOrEmpty(branchId)
                ? "AND invoice.store_id = $branchId"
                : "";

            // ANY ... SATISFIES keeps an invoice when at least one of its services is ready. The
            // whole document is then loaded, and each of its services is checked again below.
            var inv_sql = $@"
                SELECT invoice.*
                FROM {databaseName} AS invoice
                WHERE ANY ins IN invoice.invoice_services SATISFIES ins.working_status = 'ready' END
                AND invoice.due_date BETWEEN $dateFrom AND $dateTo
                {branchCondition}
                AND invoice.type = 'invoice'
            ";

            using var query = _collection.CreateQuery(inv_sql);
            query.Parameters = new Parameters()
                .SetString("branchId", branchId ?? "")
                .SetString("dateFrom", dateFrom ?? "")
                .SetString("dateTo", dateTo ?? "");
            var results = query.Execute();

            // Each row becomes a dictionary, and the document is expected under the 'invoice'
            // alias key. A row without that key, or one that fails to deserialize, is skipped. The
            // JSON round trip maps the stored field names onto InvoiceModel properties.
            var jsonResults = results.Select(result => result.ToDictionary()).ToList();
            var invoiceList = new List<InvoiceModel>();

            foreach (Dictionary<string, object?> dict in jsonResults)
            {
                if (dict.TryGetValue("invoice", out object? jsonAttObject) && jsonAttObject != null)
                {

                    var jsonString = JsonConvert.SerializeObject(jsonAttObject);

                    var invObject = JsonConvert.DeserializeObject<InvoiceModel>(jsonString);
                    if (invObject != null)
                    {
                        invoiceList.Add(invObject);
                    }
                }
            }

            int allReady = 0;

            if (invoiceList.Count > 0)
            {
 
                foreach (var inv in invoiceList)
                {
                    // A missing services list counts as empty, so that invoice adds nothing.
                    var listServices = inv.InvoiceServices ?? new List<InvoiceService>();

                    foreach (var ser in listServices)
                    {
                        // The comparison is exact and case-sensitive: only the text 'ready'
                        // counts, the same value the query tests.
                        string? workStatus = ser.WorkingStatus ?? "";
                        if (workStatus == "ready")
                        {
                            allReady++;
                        }
                    }
                }
            }
            return allReady;
        }

        //Function - Percentage of invoice was completed before or on due date
        public double InvCompletedOnTime(string? branchId, string? dateFrom, string? dateTo)
        {
            // Percentage of ready services that were finished by their invoice's due date, over
            // invoices due in the range. The numerator comes from this method's own query and
            // loop. The denominator is the ready-service count from InvoicesReadyBeforeDue, a
            // second query over a wider set of invoices.
            var databaseName = AppConstants.DATABASE_NAME;

            var branchCondition = !string.IsNullOrEmpty(branchId)
                ? "AND invoice.store_id = $branchId"
                : "";

            // The two ANY clauses are independent: one service may be ready while a different
            // service meets the completed_date test. The query therefore only narrows the
            // candidates, and the loop below applies both tests to the same service.
            var inv_sql = $@"
                SELECT invoice.*
                FROM {databaseName} AS invoice
                WHERE ANY ins IN invoice.invoice_services SATISFIES ins.working_status = 'ready' END
                AND ANY ins IN invoice.invoice_services SATISFIES ins.completed_date <= invoice.due_date END
                AND invoice.due_date BETWEEN $dateFrom AND $dateTo
                {branchCondition}
                AND invoice.type = 'invoice'
            ";


            using var query = _collection.CreateQuery(inv_sql);
            query.Parameters = new Parameters()
                .SetString("branchId", branchId ?? "")
                .SetString("dateFrom", dateFrom ?? "")
                .SetString("dateTo", dateTo ?? "");
            var results = query.Execute();

            var jsonResults = results.Select(result => result.ToDictionary()).ToList();
            var invoiceList = new List<InvoiceModel>();

            foreach (Dictionary<string, object?> dict in jsonResults)
            {
                if (dict.TryGetValue("invoice", out object? jsonAttObject) && jsonAttObject != null)
                {

                    var jsonString = JsonConvert.SerializeObject(jsonAttObject);

                    var invObject = JsonConvert.DeserializeObject<InvoiceModel>(jsonString);
                    if (invObject != null)
                    {
                        invoiceList.Add(invObject);
                    }
                }
            }


            int onTimeReady = 0;

            if (invoiceList.Count > 0)
            {
                foreach (var inv in invoiceList)
                {
                    // A missing due date or completed date becomes an empty string before it
                    // reaches UtilityHelpers.IsDateLessThanOrEqual. How that helper treats empty
                    // text decides whether such a service counts as on time.
                    string? dueDate = inv.DueDate ?? "";
                    var listServices = inv.InvoiceServices ?? new List<InvoiceService>();

                    foreach (var ser in listServices)
                    {
                        string? workStatus = ser.WorkingStatus ?? "";
                        if (workStatus == "ready")
                        {
                            string? completedDate = ser.CompletedDate ?? "";
                            var isOnTime = UtilityHelpers.IsDateLessThanOrEqual(completedDate, dueDate);
                            if (isOnTime)
                            {
                                onTimeReady++;
                            }

                        }
                    }
                }
            }

            // The denominator counts every ready service on invoices due in the range, whether or
            // not it was finished on time. For example, 8 on-time services out of 10 ready ones
            // give 80. With no ready services the result stays 0 rather than dividing by zero.
            var onTimeInv = this.InvoicesReadyBeforeDue(branchId, dateFrom, dateTo);
            var percentage = 0.0;
            if (onTimeInv > 0)
            {
                percentage = (double)onTimeReady / onTimeInv * 100;

                // Clip the percentage to ensure it doesn't exceed 100
                if (percentage > 100.0)
                {
                    percentage = 100.0;
                }
            }
            return percentage;
        }

        //Function - Total express services
        public int TotalRushInv(string? branchId, string? dateFrom, string? dateTo)
        {
            // Counts express services, not invoices, across invoices whose invoice date falls in
            // the range, so an invoice with two express services adds 2. The query keeps invoices
            // with at least one service whose express field is the text 'express', and the loop
            // counts each such service.
            var databaseName = AppConstants.DATABASE_NAME;

            var branchCondition = !string.IsNullOrEmpty(branchId)
                ? "AND invoice.store_id = $branchId"
                : "";

            var inv_sql = $@"
                SELECT invoice.*
                FROM {databaseName} AS invoice
                WHERE ANY ins IN invoice.invoice_services SATISFIES ins.express = 'express' END
                AND invoice.date BETWEEN $dateFrom AND $dateTo
                {branchCondition}
                AND invoice.type = 'invoice'
            ";

            using var query = _collection.CreateQuery(inv_sql);
            query.Parameters = new Parameters()
                .SetString("branchId", branchId ?? "")
                .SetString("dateFrom", dateFrom ?? "")
                .SetString("dateTo", dateTo ?? "");
            var results = query.Execute();

            // Rows are read back as InvoiceModel objects from the 'invoice' key, as in the other
            // per-service methods; rows without that key are skipped.
            var jsonResults = results.Select(result => result.ToDictionary()).ToList();
            var invoiceList = new List<InvoiceModel>();

            foreach (Dictionary<string, object?> dict in jsonResults)
            {
                if (dict.TryGetValue("invoice", out object? jsonAttObject) && jsonAttObject != null)
                {

                    var jsonString = JsonConvert.SerializeObject(jsonAttObject);

                    var invObject = JsonConvert.DeserializeObject<InvoiceModel>(jsonString);
                    if (invObject != null)
                    {
                        invoiceList.Add(invObject);
                    }
                }
            }

            int allExpress = 0;

            foreach (var inv in invoiceList)
            {
                var listServices = inv.InvoiceServices ?? new List<InvoiceService>();

                foreach (var ser in listServices)
                {
                    if (ser.Express == "express") 
                    {
                        allExpress = allExpress + 1;
                    }
                }
            }
            return allExpress;
        }
        #endregion
        #region Gross Profit

        // Labour cost as a percentage of total sales
        public double GetTotalLabourCost(string? branchId, string? dateFrom, string? dateTo)
        {
            // Returns labour cost as a percentage of total sales, not the cost itself. Sales come
            // from GetTotalInvoicesAmt. The cost is approved hours times each employee's hourly
            // rate, scaled by the branch's rates for the overtime and stat-holiday pay codes. For
            // example, 2,000 of labour against 10,000 of sales gives 20.
            var databaseName = AppConstants.DATABASE_NAME;

            var total_sales = GetTotalInvoicesAmt(branchId, dateFrom, dateTo);

            var labour_cost = 0.0;

            // Unlike the invoice queries, this branch test is always present, so an empty branch
            // id matches only entries whose branch_id is empty. The two ANY clauses may be met by
            // different entries of hours_list, so the loop re-checks every entry against both the
            // range and the branch.
            var sh_sql = $@"
                SELECT sh.*
                FROM {databaseName} AS sh
                WHERE ANY hl IN sh.hours_list SATISFIES hl.logged_date BETWEEN $dateFrom AND $dateTo END AND
                ANY hl IN sh.hours_list SATISFIES hl.branch_id = $branchId END AND
                sh.type = 'store_hours'
            ";

            using var query = _collection.CreateQuery(sh_sql);
            query.Parameters = new Parameters()
                .SetString("branchId", branchId ?? "")
                .SetString("dateFrom", dateFrom ?? "")
                .SetString("dateTo", dateTo ?? "");
            var results = query.Execute();

            var jsonResults = results.Select(result => result.ToDictionary()).ToList();
            // The rates are read once per call. When the branch lookup returns null both rates are
            // 0. Overtime and stat-holiday hours then add nothing to the cost, while the other pay
            // codes still do.
            var branchRates = _sharedResourceRepo.GetSingleBranch(branchId);
            var overtimeRate = branchRates?.OvertimeRate ?? 0;
            var holidayRate = branchRates?.StatHolidayRate ?? 0;
            foreach (Dictionary<string, object?> dict in jsonResults)
            {
                if (dict.TryGetValue("sh", out object? storeHoursObj) && storeHoursObj != null)
                {
                    var jsonString = JsonConvert.SerializeObject(storeHoursObj);

                    // Each store_hours document is read whole into StoreHoursModel, and its
                    // hours_list entries are then filtered one by one.
                    var storeHours = JsonConvert.DeserializeObject<StoreHoursModel>(jsonString);

                    if (storeHours != null)
                    {
                        var empHours = storeHours.HoursList ?? new List<HoursListModel>();
                        foreach (var hL in empHours)
                        {
                            // DateHelpers.IsDateBetween repeats the range test for each entry, and
                            // the branch match is exact, so only this branch's entries inside the
                            // range are priced.
                            if (DateHelpers.IsDateBetween(
                                        hL.LoggedDate ?? "",
                                        dateFrom,
                                        dateTo
                                    ) && hL.BranchId == branchId)
                            {
                                // Only these five pay codes are costed, and any other pay code is
                                // ignored. The test is exact text equality, so a code with
                                // different case or spacing does not match.
                                if (hL.PayCode == "Regular" || hL.PayCode == "Training" || hL.PayCode == "Meeting" || hL.PayCode == "Stat Holiday Working 1.5" || hL.PayCode == "Overtime")
                                {
                                    // The employee is looked up once for each qualifying entry, so
                                    // an employee with several entries is looked up each time.
                                    var emp = _employeeRepo.GetSngleEmployee(hL.EmployeeId ?? "");
         
                                    // Missing approved hours count as 0. For example, 8 hours at a
                                    // rate of 20 give a base of 160. As Overtime with a branch
                                    // rate of 1.5 that entry adds 240; as Regular, Training or
                                    // Meeting it adds 160.
                                    var basePay = (hL.ApproveHrs ?? 0) * emp.hourly_rate;
                                    if (hL.PayCode == "Overtime")
                                    {
                                        labour_cost += basePay * overtimeRate;
                                    }
                                    else if (hL.PayCode == "Stat Holiday Working 1.5")
                                    {
                                        labour_cost += basePay * holidayRate;
                                    }
                                    else
                                    {
                                        labour_cost += basePay;
                                    }
                                }
                            }
                        }

                    }
                }
            }

            // When sales are not positive the percentage stays 0.
            double labourPercent = 0;
            if (total_sales > 0)
            {
                labourPercent = (labour_cost / total_sales) * 100;
            }

            return labourPercent;

        }

        //Store magic = total sales / employee working hours
        //Function - Total hours worked

        public double GetEmployeeWorkedHrs(string? branchId, string? dateFrom, string? dateTo)
        {

            // Total approved hours for the branch in the range. It uses the same query, the same
            // per-entry date and branch checks and the same five pay codes as GetTotalLabourCost,
            // but no rates, so each overtime hour counts once. It is the divisor in GetStoreMagic.
            var databaseName = AppConstants.DATABASE_NAME;

            double totalHrs = 0.0;

            var sh_sql = $@"
                SELECT sh.*
                FROM {databaseName} AS sh
                WHERE ANY hl IN sh.hours_list SATISFIES hl.logged_date BETWEEN $dateFrom AND $dateTo END AND
                ANY hl IN sh.hours_list SATISFIES hl.branch_id = $branchId END AND
                sh.type = 'store_hours'
            ";

            using var query = _collection.CreateQuery(sh_sql);
            query.Parameters = new Parameters()
                .SetString("branchId", branchId ?? "")
                .SetString("dateFrom", dateFrom ?? "")
                .SetString("dateTo", dateTo ?? "");
            var results = query.Execute();

            var jsonResults = results.Select(result => result.ToDictionary()).ToList();

            foreach (Dictionary<string, object?> dict in jsonResults)
            {
                if (dict.TryGetValue("sh", out object? storeHoursObj) && storeHoursObj != null)
                {
                    var jsonString = JsonConvert.SerializeObject(storeHoursObj);

                    var storeHours = JsonConvert.DeserializeObject<StoreHoursModel>(jsonString);

                    if (storeHours != null)
                    {
                        var empHours = storeHours.HoursList ?? new List<HoursListModel>();
                        foreach (var hL in empHours)
                        {
                            if (DateHelpers.IsDateBetween(
                                hL.LoggedDate ?? "",
                                dateFrom,
                                dateTo
                            ) && hL.BranchId == branchId)
                            {
                                if (hL.PayCode == "Regular" || hL.PayCode == "Training" || hL.PayCode == "Meeting" || hL.PayCode == "Stat Holiday Working 1.5" || hL.PayCode == "Overtime")
                                {
                                    // An entry with no approved hours adds 0.
                                    totalHrs += hL.ApproveHrs ?? 0;
                                }
                            }
                        }

                    }
                }
            }

            return totalHrs;
        }

        //Function - Store Magic = Calculate ratio
        public double GetStoreMagic(string branchId, string dateFrom, string dateTo)
        {
            // Sales per worked hour: GetTotalInvoicesAmt divided by GetEmployeeWorkedHrs, each
            // running its own query. For example, 12,000 over 400 hours gives 30. With zero hours
            // the result is 0.
            double storeMagic = 0.0;
            var totalSales = GetTotalInvoicesAmt(branchId, dateFrom, dateTo);
            var totalHours = GetEmployeeWorkedHrs(branchId, dateFrom, dateTo);

            if (totalHours != 0)
            {
                storeMagic = totalSales / totalHours;
            }

            return storeMagic;
        }
        #endregion

        #region Activity Types of Customers

        // returns amount nad percentages
        public List<double> GetRegularCustomers(string? branchId, string? dateFrom, string? dateTo)
        {
            // Returns two values, in this order: the sub_total sum of invoices whose
            // referal_or_corp is exactly 'Walk in', and that sum as a percentage of all invoices'
            // sub_total under the same filters. For example, 2,500 of 10,000 gives [2500, 25]. The
            // percentage is 0 when total sales are not positive.
            var totalBill = 0.0;
            var percentage = 0.0;
            var total_sales = GetTotalInvoicesAmt(branchId, dateFrom, dateTo);
            var databaseName = AppConstants.DATABASE_NAME;

            var branchCondition = !string.IsNullOrEmpty(branchId)
                ? "AND invoice.store_id = $branchId"
                : "";

            var inv_sql = $@"
                SELECT SUM(invoice.sub_total) AS total_bill
                FROM {databaseName} invoice
                WHERE invoice.type = 'invoice'
                AND invoice.date BETWEEN $dateFrom AND $dateTo
                AND invoice.referal_or_corp = 'Walk in'
                {branchCondition}
            ";

            using var query = _collection.CreateQuery(inv_sql);
            query.Parameters = new Parameters()
                .SetString("branchId", branchId ?? "")
                .SetString("dateFrom", dateFrom ?? "")
                .SetString("dateTo", dateTo ?? "");
            var results = query.Execute();

            var result = results.FirstOrDefault();

            totalBill = result?.GetDouble("total_bill") ?? 0f;

            if (total_sales > 0)
            {
                percentage = (totalBill / total_sales) * 100;
            }

            List<double> listResult = new()
            {
                totalBill,
                percentage
            };

            return listResult;

        }
        public List<double> GetReferralCustomers(string? branchId, string? dateFrom, string? dateTo)
        {
            // Same two-value result as GetRegularCustomers, for referal_or_corp 'Referral'. The
            // three customer-type methods differ only in this literal, so their amounts add up to
            // total sales only when every invoice carries one of the three values.
            var totalBill = 0.0;
            var percentage = 0.0;
            var total_sales = GetTotalInvoicesAmt(branchId, dateFrom, dateTo);
            var databaseName = AppConstants.DATABASE_NAME;

            var branchCondition = !string.IsNullOrEmpty(branchId)
                ? "AND invoice.store_id = $branchId"
                : "";

            var inv_sql = $@"
                SELECT SUM(invoice.sub_total) AS total_bill
                FROM {databaseName} invoice
                WHERE invoice.type = 'invoice'
                AND invoice.date BETWEEN $dateFrom AND $dateTo
                AND invoice.referal_or_corp = 'Referral'
                {branchCondition}
            ";

            using var query = _collection.CreateQuery(inv_sql);
            query.Parameters = new Parameters()
                .SetString("branchId", branchId ?? "")
                .SetString("dateFrom", dateFrom ?? "")
                .SetString("dateTo", dateTo ?? "");
            var results = query.Execute();

            var result = results.FirstOrDefault();

            totalBill = result?.GetDouble("total_bill") ?? 0f;

            if (total_sales > 0)
            {
                percentage = (totalBill / total_sales) * 100;
            }

            List<double> listResult = new()
            {
                totalBill,
                percentage
            };

            return listResult;

        }
        public List<double> GetCorporateCustomers(string? branchId, string? dateFrom, string? dateTo)
        {
            // Same two-value result for 'Corporate'. GetSumTotalCorporate runs the same sum query
            // and returns only the amount.
            var totalBill = 0.0;
            var percentage = 0.0;
            var total_sales = GetTotalInvoicesAmt(branchId, dateFrom, dateTo);
            var databaseName = AppConstants.DATABASE_NAME;

            var branchCondition = !string.IsNullOrEmpty(branchId)
                ? "AND invoice.store_id = $branchId"
                : "";

            var inv_sql = $@"
                SELECT SUM(invoice.sub_total) AS total_bill
                FROM {databaseName} invoice
                WHERE invoice.type = 'invoice'
                AND invoice.date BETWEEN $dateFrom AND $dateTo
                AND invoice.referal_or_corp = 'Corporate'
                {branchCondition}
            ";

            using var query = _collection.CreateQuery(inv_sql);
            query.Parameters = new Parameters()
                .SetString("branchId", branchId ?? "")
                .SetString("dateFrom", dateFrom ?? "")
                .SetString("dateTo", dateTo ?? "");
            var results = query.Execute();

            var result = results.FirstOrDefault();

            totalBill = result?.GetDouble("total_bill") ?? 0f;

            if (total_sales > 0)
            {
                percentage = (totalBill / total_sales) * 100;
            }

            List<double> listResult = new()
            {
                totalBill,
                percentage
            };

            return listResult;

        }

        public List<double> GetProductAmount(string? branchId, string? dateFrom, string? dateTo)
        {
            // Returns [amount, percentage]. The amount sums only the services whose service_id is
            // '11', using each service's TotalBill rather than the invoice sub_total. The
            // percentage divides that amount by GetTotalInvoicesAmt, which is built from
            // sub_total, so the two figures come from different fields.
            double subTotal = 0.0;
            var totalBill = 0.0;
            var percentage = 0.0;
            var total_sales = GetTotalInvoicesAmt(branchId, dateFrom, dateTo);
            var databaseName = AppConstants.DATABASE_NAME;
            var branchCondition = !string.IsNullOrEmpty(branchId)
                ? "AND invoice.store_id = $branchId"
                : "";

            // The query keeps invoices with at least one such service, and the loop then adds only
            // those services. For example, an invoice with service '11' at 30 and service '4' at
            // 50 adds 30.
            var inv_sql = $@"
                SELECT invoice.*
                FROM {databaseName} invoice
                WHERE ANY ins IN invoice.invoice_services SATISFIES ins.service_id = '11' END
                AND invoice.type = 'invoice'
                AND invoice.date BETWEEN $dateFrom AND $dateTo
                {branchCondition}
            ";

            using var query = _collection.CreateQuery(inv_sql);
            query.Parameters = new Parameters()
                .SetString("branchId", branchId ?? "")
                .SetString("dateFrom", dateFrom ?? "")
                .SetString("dateTo", dateTo ?? "");

            var results = query.Execute();

            var jsonResults = results.Select(result => result.ToDictionary()).ToList();
            var invoiceList = new List<InvoiceModel>();

            foreach (Dictionary<string, object?> dict in jsonResults)
            {
                if (dict.TryGetValue("invoice", out object? jsonAttObject) && jsonAttObject != null)
                {

                    var jsonString = JsonConvert.SerializeObject(jsonAttObject);

                    var invObject = JsonConvert.DeserializeObject<InvoiceModel>(jsonString);
                    if (invObject != null)
                    {
                        invoiceList.Add(invObject);
                    }
                }
            }

            foreach (var inv in invoiceList)
            {

                var listServices = inv.InvoiceServices ?? new List<InvoiceService>();

                foreach (var ser in listServices)
                {
                    // ServiceId is compared as text, matching the quoted '11' in the query.
                    if (ser.ServiceId == "11")
                    {
                        subTotal += ser.TotalBill ?? 0;
                    }
                }
            }

            totalBill = subTotal;
            if (total_sales > 0)
            {

                percentage = (totalBill / total_sales) * 100;
            }

            List<double> listResult = new()
            {
                totalBill,
                percentage
            };

            return listResult;
        }
        #endregion

        #region Customer Service Issues

        public double AmtInvRedo(string? branchId, string? dateFrom, string? dateTo)
        {
            // Sums the TotalBill of services flagged check_redo = 'yes' on invoices dated in the
            // range. The other services on those invoices are left out, and a missing TotalBill
            // adds 0.
            double subTotal = 0.0;
            var databaseName = AppConstants.DATABASE_NAME;

            var branchCondition = !string.IsNullOrEmpty(branchId)
                ? "AND invoice.store_id = $branchId"
                : "";

            var inv_sql = $@"
                SELECT invoice.*
                FROM {databaseName} invoice
                WHERE ANY ins IN invoice.invoice_services SATISFIES ins.check_redo = 'yes' END
                AND invoice.type = 'invoice'
                AND invoice.date BETWEEN $dateFrom AND $dateTo
                {branchCondition}
            ";

            using var query = _collection.CreateQuery(inv_sql);
            query.Parameters = new Parameters()
                .SetString("branchId", branchId ?? "")
                .SetString("dateFrom", dateFrom ?? "")
                .SetString("dateTo", dateTo ?? "");
            var results = query.Execute();

            var jsonResults = results.Select(result => result.ToDictionary()).ToList();
            var invoiceList = new List<InvoiceModel>();

            foreach (Dictionary<string, object?> dict in jsonResults)
            {
                if (dict.TryGetValue("invoice", out object? jsonAttObject) && jsonAttObject != null)
                {

                    var jsonString = JsonConvert.SerializeObject(jsonAttObject);

                    var invObject = JsonConvert.DeserializeObject<InvoiceModel>(jsonString);
                    if (invObject != null)
                    {
                        invoiceList.Add(invObject);
                    }
                }
            }

            foreach (var inv in invoiceList)
            {

                var listServices = inv.InvoiceServices ?? new List<InvoiceService>();

                foreach (var ser in listServices)
                {
                    if (ser.CheckRedo == "yes")
                    {
                        subTotal += ser.TotalBill ?? 0;
                    }
                }
            }

            return subTotal;
        }

        public double AmtInvRefund(string? branchId, string? dateFrom, string? dateTo)
        {
            // Sums whole refund documents, not items. A refund dated in the range counts when at
            // least one of its items has a service_id other than '11' and '12', and then its
            // entire TotalAfterDisc is added. For example, a refund of 80 with items '11' and '5'
            // adds 80, while one whose items are all '11' or '12' adds nothing.
            double totalBill = 0.0;
            var databaseName = AppConstants.DATABASE_NAME;
            var branchCondition = !string.IsNullOrEmpty(branchId)
                ? "AND rf.store_id = $branchId"
                : "";

            var rf_sql = $@"
                SELECT rf.*
                FROM {databaseName} rf
                WHERE ANY ril IN rf.refund_items_list SATISFIES ril.service_id != '11' AND ril.service_id != '12' END
                AND rf.type = 'refund'
                AND rf.date BETWEEN $dateFrom AND $dateTo
                {branchCondition}
            ";

            using var query = _collection.CreateQuery(rf_sql);
            query.Parameters = new Parameters()
                .SetString("branchId", branchId ?? "")
                .SetString("dateFrom", dateFrom ?? "")
                .SetString("dateTo", dateTo ?? "");

            var results = query.Execute();

            var jsonResults = results.Select(result => result.ToDictionary()).ToList();
            var refundList = new List<RefundReceiptModel>();

            foreach (Dictionary<string, object?> dict in jsonResults)
            {
                if (dict.TryGetValue("rf", out object? jsonAttObject) && jsonAttObject != null)
                {

                    var jsonString = JsonConvert.SerializeObject(jsonAttObject);

                    var refundReceipt = JsonConvert.DeserializeObject<RefundReceiptModel>(jsonString);
                    if (refundReceipt != null)
                    {
                        refundList.Add(refundReceipt);
                    }
                }
            }

            foreach (var rf in refundList)
            {

                var listServices = rf.RefundItemsList ?? new List<RefundItemsList>();

                // Any repeats the query's ANY test, so it is true for every fetched refund that
                // has items. An empty or missing item list gives false, and that refund is
                // skipped.
                bool allMatch = listServices.Any(service => service.ServiceId != "11" && service.ServiceId != "12");

                if (allMatch)
                {
                    totalBill += rf.TotalAfterDisc ?? 0;
                }
            }
            return totalBill;
        }

        public double AmtInvBuyback(string? branchId, string? dateFrom, string? dateTo)
        {
            // A single aggregate: the total_after_disc sum of buyback documents dated in the
            // range, with the optional store filter. When no row comes back the result is 0.
            double totalBill = 0.0;
            var databaseName = AppConstants.DATABASE_NAME;
            var branchCondition = !string.IsNullOrEmpty(branchId)
                ? "AND bb.store_id = $branchId"
                : "";

            var inv_sql = $@"
                SELECT SUM(bb.total_after_disc) AS total_bill
                FROM {databaseName} bb
                WHERE bb.type = 'buyback'
                AND bb.date BETWEEN $dateFrom AND $dateTo
                {branchCondition}
            ";

            using var query = _collection.CreateQuery(inv_sql);
            query.Parameters = new Parameters()
                .SetString("branchId", branchId ?? "")
                .SetString("dateFrom", dateFrom ?? "")
                .SetString("dateTo", dateTo ?? "");

            var results = query.Execute();

            var result = results.FirstOrDefault();

            totalBill = result?.GetDouble("total_bill") ?? 0f;
            return totalBill;
        }

        public double GetDryCleanerAmount(string? branchId, string? dateFrom, string? dateTo)
        {
            // Same per-service sum as GetProductAmount but for service_id '12'. It returns only
            // the amount, without a percentage.
            double subTotal = 0.0;
            var databaseName = AppConstants.DATABASE_NAME;

            var branchCondition = !string.IsNullOrEmpty(branchId)
                ? "AND invoice.store_id = $branchId"
                : "";

            var inv_sql = $@"
                SELECT invoice.*
                FROM {databaseName} invoice
                WHERE ANY ins IN invoice.invoice_services SATISFIES ins.service_id = '12' END
                AND invoice.type = 'invoice'
                AND invoice.date BETWEEN $dateFrom AND $dateTo
                {branchCondition}
            ";

            using var query = _collection.CreateQuery(inv_sql);
            query.Parameters = new Parameters()
                .SetString("branchId", branchId ?? "")
                .SetString("dateFrom", dateFrom ?? "")
                .SetString("dateTo", dateTo ?? "");

            var results = query.Execute();

            var jsonResults = results.Select(result => result.ToDictionary()).ToList();
            var invoiceList = new List<InvoiceModel>();

            foreach (Dictionary<string, object?> dict in jsonResults)
            {
                if (dict.TryGetValue("invoice", out object? jsonAttObject) && jsonAttObject != null)
                {

                    var jsonString = JsonConvert.SerializeObject(jsonAttObject);

                    var invObject = JsonConvert.DeserializeObject<InvoiceModel>(jsonString);
                    if (invObject != null)
                    {
                        invoiceList.Add(invObject);
                    }
                }
            }

            foreach (var inv in invoiceList)
            {

                var listServices = inv.InvoiceServices ?? new List<InvoiceService>();

                foreach (var ser in listServices)
                {
                    if (ser.ServiceId == "12")
                    {
                        subTotal += ser.TotalBill ?? 0;
                    }
                }
            }

            return subTotal;
        }
        #endregion

        #region Total Sales
        public Dictionary<string, object> AmountSalesYtdLy(string? branchId, string? dateFrom, string? dateTo)
        {
            // Year-to-date sales against the whole previous fiscal year for one store, with both
            // periods taken from the calendar_1 document. The store filter is always applied, so a
            // null branch id is bound as an empty string and matches only invoices with an empty
            // store_id.
            var databaseName = AppConstants.DATABASE_NAME;
            double fiscalSales = 0.0;
            double lastFiscalSales = 0.0;

            var doc = _collection.GetDocument("calendar_1");

            // Without the calendar document the method returns zero sales and empty date strings,
            // under the same six keys as the normal result.
            if (doc == null)
            {
                return new Dictionary<string, object> { ["sales_ytd"] = 0.0, ["sales_ly"] = 0.0, ["current_start"] = "", ["current_end"] = "", ["last_start"] = "", ["last_end"] = "" }; ;
            }

            var calendar = doc.GetArray("calendar");

            // The calendar document supplies the current fiscal year number and a calendar array,
            // and DateHelpers.GetFiscalYearBoundaries turns them into start and end dates.
            var currentFiscal = DateHelpers.GetFiscalYearBoundaries(doc.GetInt("current_fiscal_year"), calendar);

            // Replacing the end with today's date turns the current fiscal year into a
            // year-to-date range. The previous year below keeps its full end date, so the two
            // totals cover different lengths of time.
            currentFiscal["end"] = DateHelpers.GetDateToday();

            var inv_sql = $@"
                SELECT SUM(invoice.sub_total) AS total_bill
                FROM {databaseName} invoice
                WHERE invoice.type = 'invoice'
                AND invoice.date BETWEEN $start AND $end
                AND invoice.store_id = $branchId
            ";

            using var query = _collection.CreateQuery(inv_sql);
            query.Parameters = new Parameters()
                .SetString("branchId", branchId ?? "")
                .SetString("start", currentFiscal["start"] ?? "")
                .SetString("end", currentFiscal["end"] ?? "");

            var results = query.Execute();

            var result = results.FirstOrDefault();

            fiscalSales = result?.GetDouble("total_bill") ?? 0f;

            // The previous fiscal year is found by subtracting 1 from the stored current year
            // number.
            var lastFiscal = DateHelpers.GetFiscalYearBoundaries(doc.GetInt("current_fiscal_year") - 1, calendar);

            var inv_last_sql = $@"
                SELECT SUM(invoice.sub_total) AS sub_total
                FROM {databaseName} invoice
                WHERE invoice.type = 'invoice'
                AND invoice.date BETWEEN $start AND $end
                AND invoice.store_id = $branchId 
            ";


            using var query2 = _collection.CreateQuery(inv_last_sql);
            query2.Parameters = new Parameters()
                .SetString("branchId", branchId ?? "")
                .SetString("start", lastFiscal["start"] ?? "")
                .SetString("end", lastFiscal["end"] ?? "");

            var results2 = query2.Execute();

            var result2 = results2.FirstOrDefault();

            // This query names its sum sub_total instead of total_bill, so the value is read under
            // that alias.
            lastFiscalSales = result2?.GetDouble("sub_total") ?? 0f;

            // Sales are rounded to two decimals. Each boundary is reformatted as dd-MMM-yyyy when
            // DateTime.TryParse accepts it under the current culture, and is passed through
            // unchanged otherwise.
            return new Dictionary<string, object>
            {
                ["sales_ytd"] = Math.Round(fiscalSales, 2),
                ["sales_ly"] = Math.Round(lastFiscalSales, 2),
                ["current_start"] = DateTime.TryParse(currentFiscal["start"], out var cs) ? cs.ToString("dd-MMM-yyyy") : currentFiscal["start"],
                ["current_end"] = DateTime.TryParse(currentFiscal["end"], out var ce) ? ce.ToString("dd-MMM-yyyy") : currentFiscal["end"],
                ["last_start"] = DateTime.TryParse(lastFiscal["start"], out var ls) ? ls.ToString("dd-MMM-yyyy") : lastFiscal["start"],
                ["last_end"] = DateTime.TryParse(lastFiscal["end"], out var le) ? le.ToString("dd-MMM-yyyy") : lastFiscal["end"],
            };
        }


        public Dictionary<string, object> AmountSalesQuatre(string? branchId, string? dateFrom, string? dateTo)
        {
            // Compares the fiscal period that DateHelpers.GetDatesQuarters returns for today in
            // the current fiscal year with the same-named period of the previous fiscal year,
            // taken from DateHelpers.GetLastPeriod. The store filter is always applied, and the
            // periods come from calendar_1.
            var databaseName = AppConstants.DATABASE_NAME;
 

            var doc = _collection.GetDocument("calendar_1");

            if (doc == null)
            {
                // Both this early return and the final fallback use the year-to-date key names
                // such as current_start. A found period instead returns c_start, c_end, c_name,
                // l_start, l_end and l_name, so a caller has to allow for either shape.
                return new Dictionary<string, object> { ["sales_ytd"] = 0.0, ["sales_ly"] = 0.0, ["current_start"] = "", ["current_end"] = "", ["last_start"] = "", ["last_end"] = "" }; ;
            }
            var calendar = doc.GetArray("calendar");
            // GetDatesQuarters receives the current fiscal year number, today's date and the
            // calendar array, and its result may be null, which the check below handles.
            var current_fiscal = DateHelpers.GetDatesQuarters(doc.GetInt("current_fiscal_year"), DateHelpers.GetDateToday(), calendar);

            double fiscalSales = 0.0;
            double lastFiscalSales = 0.0;

            string currentStart = string.Empty;
            string currentEnd = string.Empty;
            string currentName = string.Empty;

            string lastStart = string.Empty;
            string lastEnd = string.Empty;
            string lastName = string.Empty;

            // A null period leaves sales at 0 and skips both queries, so the method falls through
            // to the fallback dictionary at the end.
            if (current_fiscal != null)
            {
                currentStart = current_fiscal["start"];
                currentEnd = current_fiscal["end"];
                currentName = current_fiscal["name"];

                var inv_sql = $@"
                    SELECT SUM(invoice.sub_total) AS sub_total
                    FROM {databaseName} invoice
                    WHERE invoice.type = 'invoice'
                    AND invoice.date BETWEEN $start AND $end
                    AND invoice.store_id = $branchId
                ";


                using var query = _collection.CreateQuery(inv_sql);
                query.Parameters = new Parameters()
                    .SetString("branchId", branchId ?? "")
                    .SetString("start", currentStart ?? "")
                    .SetString("end", currentEnd ?? "");

                var results = query.Execute();

                var result = results.FirstOrDefault();

                fiscalSales = result?.GetDouble("sub_total") ?? 0f;

                // The previous year's period is matched by the current period's name, so both
                // dictionaries need a 'name' entry.
                var last_fiscal = DateHelpers.GetLastPeriod(doc.GetInt("current_fiscal_year") - 1, current_fiscal["name"], calendar);

                lastStart = last_fiscal["start"];
                lastEnd = last_fiscal["end"];
                lastName = last_fiscal["name"];

                var inv_last_sql = $@"
                    SELECT SUM(invoice.sub_total) AS sub_total
                    FROM {databaseName} invoice
                    WHERE invoice.type = 'invoice'
                    AND invoice.date BETWEEN $start AND $end
                    AND invoice.store_id = $branchId
                ";


                using var query2 = _collection.CreateQuery(inv_last_sql);
                query2.Parameters = new Parameters()
                    .SetString("branchId", branchId ?? "")
                    .SetString("start", lastStart ?? "")
                    .SetString("end", lastEnd ?? "");

                var results2 = query2.Execute();

                var result2 = results2.FirstOrDefault();

                lastFiscalSales = result2?.GetDouble("sub_total") ?? 0f;

                // Unlike in AmountSalesYtdLy, the sums here are returned without rounding.
                return new Dictionary<string, object>
                {
                    ["sales_ytd"] = fiscalSales,
                    ["sales_ly"] = lastFiscalSales,
                    ["c_start"] = DateTime.TryParse(currentStart, out var cs) ? cs.ToString("dd-MMM-yyyy") : currentStart,
                    ["c_end"] = DateTime.TryParse(currentEnd, out var ce) ? ce.ToString("dd-MMM-yyyy") : currentEnd,
                    ["c_name"] = currentName,
                    ["l_start"] = DateTime.TryParse(lastStart, out var ls) ? ls.ToString("dd-MMM-yyyy") : lastStart,
                    ["l_end"] = DateTime.TryParse(lastEnd, out var le) ? le.ToString("dd-MMM-yyyy") : lastEnd,
                    ["l_name"] = lastName,
                };
            }

            return new Dictionary<string, object> { ["sales_ytd"] = 0.0, ["sales_ly"] = 0.0, ["current_start"] = "", ["current_end"] = "", ["last_start"] = "", ["last_end"] = "" }; ;
        }


        // Function - New Total Customer
        public double GetCountTotalCustomers(string? branchId, string? dateFrom, string? dateTo)
        {
            // Counts customer documents whose created_date lies in the range. The optional filter
            // uses the customer's branch_id, not store_id. The count is returned as a double, and
            // no row gives 0.
            double customerCount = 0.0;


            var databaseName = AppConstants.DATABASE_NAME;

            var branchCondition = !string.IsNullOrEmpty(branchId)
                ? "AND cus.branch_id = $branchId"
                : "";

            var cus_sql = $@"
                SELECT COUNT(cus.customer_id) AS total_customers
                FROM {databaseName} cus
                WHERE cus.type = 'customer'
                AND cus.created_date BETWEEN $dateFrom AND $dateTo
                {branchCondition}
            ";



            using var query = _collection.CreateQuery(cus_sql);
            query.Parameters = new Parameters()
                .SetString("branchId", branchId ?? "")
                .SetString("dateFrom", dateFrom ?? "")
                .SetString("dateTo", dateTo ?? "");
            var results = query.Execute();

            var result = results.FirstOrDefault();
            customerCount = result?.GetInt("total_customers") ?? 0;
            return customerCount;
        }
        #endregion

        #region Year over Year Comparison

        public double GetSumTotalCorporate(string? branchId, string? dateFrom, string? dateTo)
        {
            // The same 'Corporate' sum as the first value of GetCorporateCustomers, without the
            // percentage or the extra total-sales query.
            var sumCorporate = 0.0;
            var databaseName = AppConstants.DATABASE_NAME;

            var branchCondition = !string.IsNullOrEmpty(branchId)
                ? "AND invoice.store_id = $branchId"
                : "";

            var inv_sql = $@"
                SELECT SUM(invoice.sub_total) AS total_bill
                FROM {databaseName} invoice
                WHERE invoice.type = 'invoice'
                AND invoice.date BETWEEN $dateFrom AND $dateTo
                AND invoice.referal_or_corp = 'Corporate'                   
                {branchCondition}
            ";
            using var query = _collection.CreateQuery(inv_sql);
            query.Parameters = new Parameters()
                .SetString("branchId", branchId ?? "")
                .SetString("dateFrom", dateFrom ?? "")
                .SetString("dateTo", dateTo ?? "");
            var results = query.Execute();

            var result = results.FirstOrDefault();

            sumCorporate = result?.GetDouble("total_bill") ?? 0f;

            return sumCorporate;
        }

        #endregion


        #region Planned Sales

        public Dictionary<string, string> GetProjectedSales(string branchId, string dateFrom, string dateTo)
        {
            // Converts a date range into fiscal week numbers within one fiscal year, for use with
            // FetchProjectedSales. DateHelpers.SearchFiscalYearDate locates each date in the
            // calendar_1 document's fiscal_year_ranges. If the two dates fall in different fiscal
            // years, or a needed boundary is empty, the result is start and end '0000-00-00' with
            // fiscal_year '0'.
            var databaseName = AppConstants.DATABASE_NAME;

            var doc = _collection.GetDocument("calendar_1");
            var calendar = doc?.GetArray("calendar");

            var fiscalYears = doc?.GetArray("fiscal_year_ranges");
            var date_search_from = DateHelpers.SearchFiscalYearDate(dateFrom, fiscalYears);
            var date_search_to = DateHelpers.SearchFiscalYearDate(dateTo, fiscalYears);

            // The year, start and end of each lookup are read through UtilityHelpers.GetOrDefault,
            // with '0' as the year default and an empty string as the date default.
            var year_from = UtilityHelpers.GetOrDefault(date_search_from, "year", "0");
            var year_to = UtilityHelpers.GetOrDefault(date_search_to, "year", "0");


            // Years are compared as text. When neither lookup yields a year, both default to '0'
            // and pass this test, and the empty-boundary check below then returns the same zero
            // result.
            if (year_from != year_to)
            {
                return new Dictionary<string, string> { ["start"] = "0000-00-00", ["fiscal_year"] = "0", ["end"] = "0000-00-00" };
            }

            var year_search_from_start = UtilityHelpers.GetOrDefault(date_search_from, "start", "");
            var year_search_from_end = UtilityHelpers.GetOrDefault(date_search_from, "end", "");

            var year_search_to_start = UtilityHelpers.GetOrDefault(date_search_to, "start", "");
            var year_search_to_end = UtilityHelpers.GetOrDefault(date_search_to, "end", "");
            // Only the from-date's start and the to-date's end are tested for emptiness; with
            // equal years these are the two ends of the same fiscal year.
            if (year_search_from_start == "" || year_search_to_end == "")
            {
                return new Dictionary<string, string> { ["start"] = "0000-00-00", ["fiscal_year"] = "0", ["end"] = "0000-00-00" };
            }
            // Each date gets its week number within its own fiscal year's bounds, and the
            // fiscal_year returned comes from the from-date's lookup.
            var weekNumber_from = DateHelpers.GetFiscalWeekNumberAndYear(dateFrom, year_search_from_start, year_search_from_end);

            var weekNumber_to = DateHelpers.GetFiscalWeekNumberAndYear(dateTo, year_search_to_start, year_search_to_end);

            var start = UtilityHelpers.GetOrDefault(weekNumber_from, "week_number", "");
            var fiscal_year = UtilityHelpers.GetOrDefault(weekNumber_from, "fiscal_year", "");
            var end = UtilityHelpers.GetOrDefault(weekNumber_to, "week_number", "");



            // The week numbers stay strings here, while FetchProjectedSales takes them as int, so
            // they need converting before they are passed there.
            return new Dictionary<string, string> { ["start"] = start, ["fiscal_year"] = fiscal_year, ["end"] = end };
        }


        public Dictionary<string, string> FetchProjectedSales(string? branchId, string? year, int weekStartNo, int weekEndNo, string filter)
        {
            // Sums budgeted weekly figures for a run of weeks. Each fy_budget document for the
            // year, and for the branch when one is given, holds one array per sales category
            // indexed by week, with week 1 at index 0. Weeks weekStartNo to weekEndNo inclusive
            // are added across all matching documents, so an empty branch id totals every branch's
            // budget.
            var databaseName = AppConstants.DATABASE_NAME;
            
            double p_corp = 0.0;
            double p_refer = 0.0;
            double p_walk = 0.0;
            double p_prod = 0.0;
            double p_dry = 0.0;
            double p_total = 0.0;


            var branchCondition = !string.IsNullOrEmpty(branchId)
                ? "AND ps.branch_for_id = $branchId"
                : "";

            // year is bound as a string, so ps.year must be stored as text; a numeric year field
            // does not equal a string parameter.
            var projected_sql = $@"
                SELECT ps.*
                FROM {databaseName} ps
                WHERE ps.type = 'fy_budget'
                AND ps.year = $year               
                {branchCondition}
            ";

            using var query = _collection.CreateQuery(projected_sql);
            query.Parameters = new Parameters()
                .SetString("branchId", branchId ?? "")
                .SetString("year", year ?? "");
            var results = query.Execute();

            var jsonResults = results.Select(result => result.ToDictionary()).ToList();

            // With no budget document every total stays 0, and the zero sums are returned as text.
            if (jsonResults.Count > 0)
            {
                foreach (var json_obj in jsonResults)
                {
                    // For example, weeks 3 to 5 give startIndex 2 and perLength 3, which adds
                    // indexes 2, 3 and 4. Skip and Take stop at the end of the array, so weeks
                    // past it add nothing. An end before the start gives a length of 0 or less,
                    // and Take then yields no elements.
                    var startIndex = weekStartNo - 1;
                    var endIndex = weekEndNo - 1;
                    var perLength = endIndex - startIndex + 1;

                    // Rows from "SELECT ps.*" hold the document under "ps"; its arrays come back
                    // as lists of numbers, read here as doubles. A missing array contributes
                    // nothing to its total.
                    var ps = json_obj["ps"] as Dictionary<string, object?>;
                    List<double>? Weeks(string key) => (ps?.GetValueOrDefault(key) as List<object?>)?.Select(v => Convert.ToDouble(v)).ToList();
                    var corporate = Weeks("corporate");
                    var dry_clean = Weeks("dry_clean");
                    var products = Weeks("products");
                    var referral = Weeks("referral");
                    var walk_in = Weeks("walk_in");
                    var totals = Weeks("totals");

                    if (corporate != null)
                    {
                        p_corp += corporate.Skip(startIndex).Take(perLength).Sum();
                    }

                    if (dry_clean != null)
                    {
                        p_dry += dry_clean.Skip(startIndex).Take(perLength).Sum();
                    }

                    if (products != null)
                    {
                        p_prod += products.Skip(startIndex).Take(perLength).Sum();
                    }

                    if (referral != null)
                    {
                        p_refer += referral.Skip(startIndex).Take(perLength).Sum();
                    }

                    if (walk_in != null)
                    {
                        p_walk += walk_in.Skip(startIndex).Take(perLength).Sum();
                    }

                    if (totals != null)
                    {
                        p_total += totals.Skip(startIndex).Take(perLength).Sum();
                    }
                }
            }
            // For a single day, each weekly figure, the "totals" entry too, is spread evenly over
            // 7 days, for example a week of 700 gives 100.
            if (filter == "today")
            {

                return new Dictionary<string, string>
                {
                    ["corp"] = (p_corp / 7).ToString(),
                    ["dc"] = (p_dry / 7).ToString(),
                    ["prod"] = (p_prod / 7).ToString(),
                    ["ref"] = (p_refer / 7).ToString(),
                    ["walk"] = (p_walk / 7).ToString(),
                    ["totals"] = (p_total / 7).ToString(),
                };
            }
            // Any other filter value returns the plain sums. Each value is turned into text with
            // double.ToString(), which follows the current culture's decimal separator.
            return new Dictionary<string, string>
            {
                ["corp"] = p_corp.ToString(),
                ["dc"] = p_dry.ToString(),
                ["prod"] = p_prod.ToString(),
                ["ref"] = p_refer.ToString(),
                ["walk"] = p_walk.ToString(),
                ["totals"] = p_total.ToString(),
            };

        }
        #endregion

        public List<object[]> GetPlannedData(string branchId, string? dateFrom, string? dateTo)
        {
            // Builds seven rows, Sunday to Saturday, each holding [day label, planned figure,
            // actual sales], for the week that contains dateTo, or the current week when dateTo is
            // null. The incoming dateFrom is replaced by that week's Sunday, so only dateTo
            // selects the week.
            var databaseName = AppConstants.DATABASE_NAME;
            double sun = 0;
            double mon = 0;
            double tue = 0;
            double wed = 0;
            double thu = 0;
            double fri = 0;
            double sat = 0;

            // DateHelpers.FetchTheWeekDates returns the week's dates keyed by lowercase day name,
            // and only Sunday and Saturday are taken, as the query bounds.
            if (dateTo == null)
            {
                var getWeekDates = DateHelpers.FetchTheWeekDates(DateHelpers.GetDateToday());
                dateTo = getWeekDates["saturday"] ?? "";
                dateFrom = getWeekDates["sunday"] ?? "";
            }
            else
            { 
                // A given dateTo only selects the week, so an invoice dated later in that week is
                // included even when it falls after the original dateTo.
                var getWeekDates = DateHelpers.FetchTheWeekDates(dateTo);
                dateTo = getWeekDates["saturday"] ?? "";
                dateFrom = getWeekDates["sunday"] ?? "";
            }

            // Only sub_total and date are selected, so each row dictionary holds those two keys
            // directly rather than a nested document. The store filter here is always applied.
            var sun_sql = $@"
                SELECT inv.sub_total, inv.date
                FROM {databaseName} AS inv
                WHERE inv.type = 'invoice' AND
                inv.date BETWEEN $dateFrom AND $dateTo
                AND inv.store_id = $branchId
            ";
            // The braces after the using declaration only open a plain block; the query stays
            // alive until the method returns.
            using var query = _collection.CreateQuery(sun_sql);
            {
                query.Parameters = new Parameters()
                    .SetString("branchId", branchId ?? "")
                    .SetString("dateFrom", dateFrom ?? "")
                    .SetString("dateTo", dateTo ?? "");
                var results = query.Execute();

                var jsonResults = results
                .Select(result => result.ToDictionary())
                .ToList();

                foreach (Dictionary<string, object?> dict in jsonResults)
                {
                    var invDate = dict.TryGetValue("date", out var invDateObject)
                        ? invDateObject as string ?? ""
                        : "";
            
                    // A sub_total comes back as a double, or as a long when it is a whole number;
                    // any other value counts as 0.
                    var subTotal = dict.TryGetValue("sub_total", out var subTotalObject) && subTotalObject is double or long
                        ? Convert.ToDouble(subTotalObject)
                        : 0.0;

                    // Invoices are grouped by the weekday name that DateHelpers.GetDayName gives
                    // for their date. A result outside the seven English names below leaves every
                    // total unchanged. For example, two Monday invoices of 40 and 60 make mon 100.
                    var dayName = DateHelpers.GetDayName(invDate);
                    switch (dayName)
                    {
                        case "Monday":
                            mon = mon + subTotal;
                            break;
                        case "Tuesday":
                            tue = tue + subTotal;
                            break;
                        case "Wednesday":
                            wed = wed + subTotal;
                            break;
                        case "Thursday":
                            thu = thu + subTotal;
                            break;
                        case "Friday":
                            fri = fri + subTotal;
                            break;
                        case "Saturday":
                            sat = sat + subTotal;
                            break;
                        case "Sunday":
                            sun = sun + subTotal;
                            break;

                    }
                }

                var sSun = 0.0;
                var sMon = 0.0;
                var sTue = 0.0;
                var sWed = 0.0;
                var sThu = 0.0;
                var sFri = 0.0;
                var sSat = 0.0;


                // The planned figures come from week_percentage documents whose week_date lies in
                // the same Sunday–Saturday range and whose branch_for_id is the branch. Each
                // document holds one value per weekday.
                var plan_sql = $@"
                    SELECT w.* FROM {databaseName} AS w
                    WHERE w.type = 'week_percentage' AND w.week_date BETWEEN $dateFrom AND $dateTo
                    AND w.branch_for_id = $branchId
                ";

                using var query2 = _collection.CreateQuery(plan_sql);
                query2.Parameters = new Parameters()
                    .SetString("branchId", branchId ?? "")
                    .SetString("dateFrom", dateFrom ?? "")
                    .SetString("dateTo", dateTo ?? "");

                var results2 = query2.Execute();

                var jsonResults2 = results2
                .Select(result => result.ToDictionary())
                .ToList();

                foreach (Dictionary<string, object?> dict in jsonResults2)
                {
                    if (dict.TryGetValue("w", out object? jsonValueObj) && jsonValueObj != null)
                    {
                        string jsonString = JsonConvert.SerializeObject(jsonValueObj);

                        // WeekPercentageModel is filled from the document through the JSON round
                        // trip, one nullable value per weekday.
                        WeekPercentageModel? wpModel = JsonConvert.DeserializeObject<WeekPercentageModel>(jsonString);

                        // When more than one document falls in the week their values add up day by
                        // day, and a missing day value adds 0.
                        if (wpModel != null)
                        {
                            sMon += wpModel.Monday ?? 0;
                            sTue += wpModel.Tuesday ?? 0;
                            sWed += wpModel.Wednesday ?? 0;
                            sThu += wpModel.Thursday ?? 0;
                            sFri += wpModel.Friday ?? 0;
                            sSat += wpModel.Saturday ?? 0;
                            sSun += wpModel.Sunday ?? 0;
                        }
                    }
                }

                // The row order is fixed from Sunday to Saturday. Each row holds the short label,
                // then the planned sum, then the actual sales.
                List<object[]> dataArray =
                 new List<object[]>
                 {
                        new object[] {"Sun", sSun, sun},
                        new object[] {"Mon", sMon, mon},
                        new object[] {"Tue", sTue, tue},
                        new object[] {"Wed", sWed, wed},
                        new object[] {"Thu", sThu, thu},
                        new object[] {"Fri", sFri, fri},
                        new object[] {"Sat", sSat, sat},
                 };
                return dataArray;
            }

        }

        public List<DashbaordAnnouncementModel> GetAllAnnoucementsLimited(string branchId)
        {         
            // Returns up to 10 active Dashboard announcements visible to the branch, ordered by
            // annoucement_id from high to low. Each is joined with the branch record of its
            // BranchId and the employee record of its ManagerId. An announcement is visible when
            // the branch is in its assigned_branch_id list, when it targets 'All Branches', or
            // when its own branch_id is the branch.
            var databaseName = AppConstants.DATABASE_NAME;

            // Sorting happens in the query, so the 10-item cap below keeps the rows with the
            // highest annoucement_id values.
            var anc_sql = $@"
                SELECT anc.* FROM {databaseName} anc
                WHERE anc.status = 'active' AND anc.type = 'annoucements' AND anc.location = 'Dashboard' 
                AND (
                    ANY b IN anc.assigned_branch_id SATISFIES b = $branchId END
                    OR anc.annoucements_type = 'All Branches'
                    OR anc.branch_id = $branchId
                )
                ORDER BY anc.annoucement_id DESC
            ";


            using var query = _collection.CreateQuery(anc_sql);
            query.Parameters = new Parameters()
                .SetString("branchId", branchId ?? "");
            var results = query.Execute();



            var jsonResults = results.Select(result => result.ToDictionary()).ToList();
            var announceList = new List<AnnouncementModel>();

            foreach (Dictionary<string, object?> dict in jsonResults)
            {
                if (dict.TryGetValue("anc", out object? jsonAncObject) && jsonAncObject != null)
                {
                    var jsonString = JsonConvert.SerializeObject(jsonAncObject);

                    var ancObj = JsonConvert.DeserializeObject<AnnouncementModel>(jsonString);
                    if (ancObj != null)
                    {
                        announceList.Add(ancObj);
                    }
                }
            }

            var announcementList = new List<DashbaordAnnouncementModel>();

            foreach (var anc in announceList)
            {

                // Once 10 announcements are collected the loop stops, and the remaining rows get
                // no lookups.
                if (announcementList.Count >= 10)
                {
                    break;
                }

                // Both lookups run before the visibility test, so they also happen for an
                // announcement that the test then drops. A null lookup result leaves the matching
                // fields (employee names, Mall, isAdmin) null.
                var hit = _sharedResourcesRepo.GetSingleBranch(anc.BranchId ?? "");
                var emp = _employeeRepo.GetSngleEmployee(anc.ManagerId ?? "");


                // Repeats the query's visibility test in C#. Here the assigned-branch match
                // ignores case, while the query's equality test is exact.
                if (anc.AssignedBranchId?.Contains(branchId, StringComparer.OrdinalIgnoreCase) == true || anc.AnnoucementsType == "All Branches" || anc.BranchId == branchId)
                {
                    var dataJson = new DashbaordAnnouncementModel
                    {
                        BranchId = anc.BranchId,
                        Time = anc.Time,
                        CreatedDate = anc.CreatedDate,
                        Status = anc.Status,
                        Title = anc.Title,
                        AnnoucementId = anc.AnnoucementId,
                        Notification = anc.Notification,
                        ManagerId = anc?.ManagerId,
                        EmployeeName = emp?.employee_name,
                        EmployeeFirstname = emp?.employee_firstname,
                        Mall = hit?.Mall,
                        isAdmin = hit?.IsAdmin,
                    };
                    announcementList.Add(dataJson);
                }

            }

            return announcementList;

        }

        public int CountAllAnnouncementsToday(string branchId)
        {
            // Counts Dashboard announcements for the branch created on today's date, under the
            // same visibility rules as GetAllAnnoucementsLimited but with no status filter and no
            // cap. created_date must equal DateHelpers.GetDateToday() as text. Every announcement
            // still goes through the branch and employee lookups and is built into a model before
            // the count is taken.
            var databaseName = AppConstants.DATABASE_NAME;
            var dateToday = DateHelpers.GetDateToday();

            var anc_sql = $@"
                SELECT anc.* FROM {databaseName} anc
                WHERE anc.type = 'annoucements' AND anc.created_date = $dateToday AND anc.location = 'Dashboard'
                AND (
                    ANY b IN anc.assigned_branch_id SATISFIES b = $branchId END
                    OR anc.annoucements_type = 'All Branches'
                    OR anc.branch_id = $branchId
                )
            ";

            using var query = _collection.CreateQuery(anc_sql);
            query.Parameters = new Parameters()
                .SetString("branchId", branchId ?? "")
                .SetString("dateToday", dateToday ?? "");
            var results = query.Execute();

            var jsonResults = results.Select(result => result.ToDictionary()).ToList();
            var announceList = new List<AnnouncementModel>();

            foreach (Dictionary<string, object?> dict in jsonResults)
            {
                if (dict.TryGetValue("anc", out object? jsonAncObject) && jsonAncObject != null)
                {
                    var jsonString = JsonConvert.SerializeObject(jsonAncObject);

                    var ancObj = JsonConvert.DeserializeObject<AnnouncementModel>(jsonString);
                    if (ancObj != null)
                    {
                        announceList.Add(ancObj);
                    }
                }
            }

            var announcementList = new List<DashbaordAnnouncementModel>();

            foreach (var anc in announceList)
            {
                var hit = _sharedResourcesRepo.GetSingleBranch(anc.BranchId ?? "");
                var emp = _employeeRepo.GetSngleEmployee(anc.ManagerId ?? "");


                if (anc.AssignedBranchId?.Contains(branchId, StringComparer.OrdinalIgnoreCase) == true || anc.AnnoucementsType == "All Branches" || anc.BranchId == branchId)
                {
                    var dataJson = new DashbaordAnnouncementModel
                    {
                        BranchId = anc.BranchId,
                        Time = anc.Time,
                        CreatedDate = anc.CreatedDate,
                        Status = anc.Status,
                        Title = anc.Title,
                        AnnoucementId = anc.AnnoucementId,
                        Notification = anc.Notification,
                        ManagerId = anc?.ManagerId,
                        EmployeeName = emp?.employee_name,
                        EmployeeFirstname = emp?.employee_firstname,
                        Mall = hit?.Mall,
                        isAdmin = hit?.IsAdmin,
                    };
                    announcementList.Add(dataJson);
                }

            }
            // Only the number of announcements that passed the re-check leaves the method; the
            // built models are discarded.
            return announcementList.Count;

        }

        public List<Dictionary<string, object?>> GetServices(string? branchId, string? dateFrom, string? dateTo)
        {
            // Top 10 services by billed amount for one store in the date range. The services of
            // every matching invoice are pooled, grouped by ServiceId, named after the first
            // service seen in each group, and ordered by the sum of TotalBill from highest to
            // lowest. The store filter is always applied, so a null branch id matches only
            // invoices with an empty store_id.
            var databaseName = AppConstants.DATABASE_NAME;
            var dateToday = DateHelpers.GetDateToday();

            var sql = $@"
                SELECT invoice.invoice_services, invoice.date FROM {databaseName} invoice
                WHERE invoice.date BETWEEN $dateFrom AND $dateTo AND invoice.store_id = $branchId
                AND invoice.type = 'invoice'
            ";

            using var query = _collection.CreateQuery(sql);
            query.Parameters = new Parameters()
                .SetString("branchId", branchId ?? "")
                .SetString("dateFrom", dateFrom ?? "")
                .SetString("dateTo", dateTo ?? "");
            var results = query.Execute();

            var jsonResults = results.Select(result => result.ToDictionary()).ToList();
            var serList = new List<InvoiceService>();

            if (jsonResults.Count > 0)
            {
                foreach (Dictionary<string, object?> dict in jsonResults)
                {
                    // Get "invoice_services" from the dictionary
                    var invSevObj = dict["invoice_services"];

                    // Convert to a string
                    if (invSevObj != null)
                    {
                        // Each row's invoice_services array is read back into InvoiceService
                        // objects through a JSON round trip, and a null entry is skipped.
                        string? json = JsonConvert.SerializeObject(invSevObj);
                        var invString = JsonConvert.DeserializeObject<List<InvoiceService>>(json);

                        if (invString != null)
                        {
                            serList.AddRange(invString);
                        }
                    }
                }
              
            }


            // The sum over nullable amounts skips null TotalBill values, and services with a null
            // ServiceId form a group of their own. For example, services with id '3' billed 20 and
            // 35 and one with id '7' billed 40 put '3' at 55 ahead of '7' at 40.
            var getLimit = serList.GroupBy(s => s.ServiceId)
            .Select(g => new { Key = g.Key, Name = g.First().ServiceName, TotalBill = g.Sum(x => x.TotalBill) })
            .OrderByDescending(x => x.TotalBill)
            .Take(10)
            .ToList();

            var resultList = new List<Dictionary<string, object?>>();

            foreach (var serv in getLimit)
            {

                // Only the name and the total are returned. The group key is dropped, so two ids
                // that share a name show up as two entries with the same name.
                resultList.Add(new Dictionary<string, object?>
                {
                    ["name"] = serv.Name ?? "",
                    ["total_bill"] = serv.TotalBill ?? 0.0,
                });
            }

            return resultList ?? new List<Dictionary<string, object?>>();
        }


        public List<Dictionary<string, object?>> GetDepartments(string? branchId, string? dateFrom, string? dateTo)
        {
            // Same top-10 ranking as GetServices, one level deeper. The item lists inside every
            // service of every matching invoice are pooled, grouped by DepartmentId, named after
            // the first item in each group and ranked by the sum of ItemTotal.
            var databaseName = AppConstants.DATABASE_NAME;
            var dateToday = DateHelpers.GetDateToday();

            var sql = $@"
                SELECT invoice.invoice_services, invoice.date FROM {databaseName} invoice
                WHERE invoice.date BETWEEN $dateFrom AND $dateTo AND invoice.store_id = $branchId
                AND invoice.type = 'invoice'
            ";


            using var query = _collection.CreateQuery(sql);
            query.Parameters = new Parameters()
                .SetString("branchId", branchId ?? "")
                .SetString("dateFrom", dateFrom ?? "")
                .SetString("dateTo", dateTo ?? "");
            var results = query.Execute();

            var jsonResults = results.Select(result => result.ToDictionary()).ToList();
            var serList = new List<GalvoLin.Models.Core.InvoiceModel.ItemList>();

            if (jsonResults.Count > 0)
            {
                foreach (Dictionary<string, object?> dict in jsonResults)
                {
                    // Get "invoice_services" from the dictionary
                    var invSevObj = dict["invoice_services"];

                    // Convert to a string
                    if (invSevObj != null)
                    {
                        string? json = JsonConvert.SerializeObject(invSevObj);
                        var invString = JsonConvert.DeserializeObject<List<InvoiceService>>(json);

                        if (invString != null)
                        {
                            foreach (var invS in invString) 
                            { 
                                // A service without an item list adds nothing.
                                var itemList = invS.ItemList;
                                if (itemList != null)
                                    {
                                        serList.AddRange(itemList);
                                    }
                            }

                        }
                    }
                }

            }

            // The ItemTotal sums skip null values, and a null DepartmentId forms its own group.
            // For example, items of department 'A' at 15 and 25 give 'A' a total of 40.
            var getLimit = serList.GroupBy(s => s.DepartmentId)
            .Select(g => new { Key = g.Key, Name = g.First().DepartmentName, TotalBill = g.Sum(x => x.ItemTotal) })
            .OrderByDescending(x => x.TotalBill)
            .Take(10)
            .ToList();

            var resultList = new List<Dictionary<string, object?>>();

            foreach (var serv in getLimit)
            {

                resultList.Add(new Dictionary<string, object?>
                {
                    ["name"] = serv.Name ?? "",
                    ["total_bill"] = serv.TotalBill ?? 0.0,
                });
            }

            return resultList ?? new List<Dictionary<string, object?>>();
        }


        public List<double> GetCustomerVisitings(string? branchId, string? dateFrom, string? dateTo)
        {
            var databaseName = AppConstants.DATABASE_NAME;
            // Counts the invoices of one store in the date range by the time of day in
            // time_entrance, and returns [morning, afternoon, night] as doubles. The store filter
            // is always applied.
            var dateToday = DateHelpers.GetDateToday();

            int morning_visit = 0;
            int afternoon_visit = 0;
            int night_visit = 0;

            var sql = $@"
                SELECT invoice.time_entrance FROM {databaseName} invoice
                WHERE invoice.date BETWEEN $dateFrom AND $dateTo AND invoice.store_id = $branchId
                AND invoice.type = 'invoice'
            ";


            using var query = _collection.CreateQuery(sql);
            query.Parameters = new Parameters()
                .SetString("branchId", branchId ?? "")
                .SetString("dateFrom", dateFrom ?? "")
                .SetString("dateTo", dateTo ?? "");
            var results = query.Execute();

            var jsonResults = results.Select(result => result.ToDictionary()).ToList();
            var timeEntrances = new List<string>();


            foreach (Dictionary<string, object?> dict in jsonResults)
            {
                // Get "time_entrance" from the dictionary
                var timeEntranceObj = dict["time_entrance"];

                // Convert to a string
                if (timeEntranceObj != null)
                {
                    // time_entrance is read back as a string through a JSON round trip, and a null
                    // value is skipped.
                    string? json = JsonConvert.SerializeObject(timeEntranceObj);
                    var timeEntrance = JsonConvert.DeserializeObject<string>(json);

                    if (timeEntrance != null)
                    {
                        timeEntrances.Add(timeEntrance);
                    }
                }

            }

            if (timeEntrances.Count > 0)
            {
                foreach (string objTime in timeEntrances)
                {



                    // The text must be in a form that TimeSpan.Parse accepts, such as '09:30', or
                    // the call throws. The boundary times are rebuilt on every pass of the loop,
                    // with the same values each time.
                    TimeSpan time = TimeSpan.Parse(objTime ?? "00:00");
                    TimeSpan end2PM = TimeSpan.Parse("13:59");
                    TimeSpan beginAfterNoon = TimeSpan.Parse("14:00");
                    TimeSpan endAfterNoon = TimeSpan.Parse("18:59");
                    TimeSpan beginNight = TimeSpan.Parse("19:00");
                    // Morning takes times up to 13:59, afternoon takes times after 14:00 up to
                    // 18:59, and night takes times after 19:00 up to 21:00. Any other time, such
                    // as 22:15, is not counted. For example, '14:30' counts as afternoon and
                    // '13:30' as morning.
                    TimeSpan end9PM = TimeSpan.Parse("21:00");

                    // Morning
                    if (time <= end2PM)
                    {

                        morning_visit += 1;
                    }
                    // Afternoon
                    else if (time > beginAfterNoon && time <= endAfterNoon)
                    {
                        afternoon_visit += 1;
                    }
                    // Night
                    else if (time > beginNight && time <= end9PM)
                    {
                        night_visit += 1;
                    }
                }
            }

            // The order is fixed: morning, afternoon, night. The int counts widen to double.
            List<double> dataArray =
                 new List<double>
                 {
                        morning_visit,
                        afternoon_visit,
                        night_visit,
                 };
            return dataArray;
        }
         

        public List<DashNotificationCount> CountTotalRequest(string branchId)
        {
            // Lists the branch's tickets whose status is 'New' and whose seen_status is
            // 'not_seen', one DashNotificationCount per ticket, so the number of such tickets is
            // the list's length. Each row carries seen_status and comments, where ARRAY_MAX picks
            // the largest element of the ticket's comments array by SQL++ ordering.
            var databaseName = AppConstants.DATABASE_NAME;
             
            var sql = $@"
                SELECT t.seen_status, ARRAY_MAX(t.comments) as comments FROM {databaseName} t
                WHERE t.store_id = $branchId AND t.status = 'New' And t.seen_status = 'not_seen'
                AND t.type = 'ticket'
            ";

            using var query = _collection.CreateQuery(sql);
            query.Parameters = new Parameters()
                .SetString("branchId", branchId ?? "");
            var results = query.Execute();

            var jsonResults = results.Select(result => result.ToDictionary()).ToList();
            var notificationCounts = new List<DashNotificationCount>();

            if (jsonResults.Count > 0)
            {
                foreach (Dictionary<string, object?> dict in jsonResults)
                {

                    // Convert the row to a notification count
                    if (dict != null)
                    {
                        // The whole row is serialized and read back, so DashNotificationCount
                        // receives the seen_status and comments keys that the query produced.
                        string? json = JsonConvert.SerializeObject(dict);
                        var ticketResults = JsonConvert.DeserializeObject<DashNotificationCount>(json);

                        if (ticketResults != null)
                        {
                            notificationCounts.Add(ticketResults);
                        }
                    }

                }

            }
            return notificationCounts;
        }

    }
}
