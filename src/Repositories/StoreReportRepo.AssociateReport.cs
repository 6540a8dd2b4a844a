/*
 * Builds per-employee performance figures for an associate report from Couchbase Lite documents:
 * employees joined to branch stores, invoices with nested service lines, and store-hours
 * documents. EmployeeAssociate picks the employee rows with one of four queries. For each row it
 * calls the metric methods below with that row's employee id and store code, then copies the
 * results into an AssociateReportModel. The lower-level methods each run their own parameterized
 * query and map matched documents into models through a JSON round trip. Where a query uses
 * ANY…SATISFIES, the C# loop checks each nested entry again, because the query keeps whole
 * documents and not single entries.
 */
using Couchbase.Lite;
using Couchbase.Lite.Query;
using Newtonsoft.Json;
using Serilog;
using GalvoLin.Helpers;
using GalvoLin.Models;
using GalvoLin.Models.Core.InvoiceModel;
using GalvoLin.Models.Core.StoreHoursModel;
using GalvoLin.Modules;
using GalvoLin.RequestModels;
using System.Collections.Generic;
using System.Globalization;

namespace GalvoLin.Repositories
{
    public partial class StoreReportRepo
    {
        /// <summary>
        /// Returns one report row per employee-store row from the chosen query, or an empty list
        /// when no employee matches. A request id takes precedence over emp_filter and ignores
        /// activeStoreId. "associated" and "all" can return the same employee several times, once
        /// for each branch they are joined to. Any other filter value, including none, keeps only
        /// the row for activeStoreId.
        /// </summary>
        public List<AssociateReportModel> EmployeeAssociate(AssociateReportFormRequest request, string activeStoreId)
        {
            var db = AppConstants.DATABASE_NAME;
            var associateReports = new List<AssociateReportModel>();

            // Null request fields become empty strings and are passed unchanged into every metric
            // query.
            var dateFrom = request.date_from ?? string.Empty;
            var dateTo = request.date_to ?? string.Empty;
            var specific = request.id ?? string.Empty;
            var filter = request.emp_filter ?? string.Empty;

            var employeeId = "";
            List<Dictionary<string, object>> employees = new List<Dictionary<string, object>>();
            if (specific != "")
            {
                // The join yields one row per value among branch_id, branch_id_2 and branch_id_3
                // that matches a branch document. All four queries drop inactive employees and the
                // Universal job class.
                using var query = _collection.CreateQuery(@$"
                    SELECT e.employee_id, e.employee_firstname, e.employee_name, e.job_title,e.job_class, e.hourly_rate, e.hire_date, e.status, store.code, store.mall
                    FROM {db} AS e   
                    JOIN {db} AS store ON store.code IN[e.branch_id, e.branch_id_2, e.branch_id_3] AND store.type = 'branch'
                    WHERE e.type = 'employee' AND e.job_class != 'Universal' AND e.status = 'Active'
                    AND e.employee_id = $employeeId
                ");
                query.Parameters = new Parameters().SetString("employeeId", specific);

                var result = query.Execute();
                employees = result.Select(result => result.ToDictionary()).ToList();
            }
            else if (filter == "associated")
            { 

                // The ANY condition only chooses which employees qualify. The join is not limited
                // to activeStoreId, so a qualifying employee also gets rows for their other
                // branches.
                using var query = _collection.CreateQuery(@$"
                    SELECT e.employee_id, e.employee_firstname, e.employee_name, e.job_title,e.job_class, e.hourly_rate, e.hire_date, e.status, store.code, store.mall
                    FROM {db} AS e   
                    JOIN {db} AS store ON store.code IN[e.branch_id, e.branch_id_2, e.branch_id_3] AND store.type = 'branch'
                    WHERE e.type = 'employee' AND e.job_class != 'Universal' AND e.status = 'Active' 
                    AND ANY v IN[e.branch_id, e.branch_id_2, e.branch_id_3] SATISFIES v = $storeId END
                ");
                query.Parameters = new Parameters().SetString("storeId", activeStoreId);

                var result = query.Execute();
                employees = result.Select(result => result.ToDictionary()).ToList();
            }
            else if (filter == "all") { 
                // Has no parameters: it returns every active, non-Universal employee once per
                // branch they belong to.
                using var query = _collection.CreateQuery(@$"
                    SELECT e.employee_id, e.employee_firstname, e.employee_name, e.job_title,e.job_class, e.hourly_rate, e.hire_date, e.status, store.code, store.mall
                    FROM {db} AS e   
                    JOIN {db} AS store ON store.code IN[e.branch_id, e.branch_id_2, e.branch_id_3] AND store.type = 'branch'
                    WHERE e.type = 'employee' AND e.job_class != 'Universal' AND e.status = 'Active'
                ");

                var result = query.Execute();
                employees = result.Select(result => result.ToDictionary()).ToList();

            }
            else
            {
                // Filtering on store.code keeps only the joined row for activeStoreId, so each
                // matching employee appears once.
                using var query = _collection.CreateQuery(@$"
                    SELECT e.employee_id, e.employee_firstname, e.employee_name, e.job_title,e.job_class, e.hourly_rate, e.hire_date, e.status, store.code, store.mall
                    FROM {db} AS e   
                    JOIN {db} AS store ON store.code IN[e.branch_id, e.branch_id_2, e.branch_id_3] AND store.type = 'branch'
                    WHERE e.type = 'employee' AND e.job_class != 'Universal' AND e.status = 'Active'
                    AND store.code = $storeId
                ");
                query.Parameters = new Parameters().SetString("storeId", activeStoreId);

                var result = query.Execute();
                employees = result.Select(result => result.ToDictionary()).ToList();
            }


            // An empty employee list skips the loop and returns an empty report list.
            if (employees.Any())
            {
                foreach (var employeeDict in employees)
                {
                    // The parameter is overwritten on each row, so every metric below uses the
                    // row's own store and not the caller's. After the first row, the caller's
                    // value is no longer available in this method.
                    activeStoreId = employeeDict["code"] as string ?? "";
                    employeeId = employeeDict["employee_id"] as string ?? "";
                    // Each call runs at least one query. AvgAlteration and GetComparableMagic run
                    // TotalProductionCompleted again internally, so each employee row triggers
                    // many queries.
                    var totalProduction = TotalProductionCompleted(dateFrom, dateTo, employeeId, activeStoreId);
                    var avgAlteration = AvgAlteration(dateFrom, dateTo, employeeId, activeStoreId);
                    double workingHours = EmployeeWorkingHrs(dateFrom, dateTo, employeeId, activeStoreId);
                    double invoiceCount = TotalInvoiceCreated(dateFrom, dateTo, employeeId, activeStoreId);
                    double invoiceAmount = GetTotalInvoiceAmt(dateFrom, dateTo, employeeId, activeStoreId);
                    double magic = GetComparableMagic(dateFrom, dateTo, employeeId, activeStoreId);
                    double totalProductSale = TotalAlterationProduction(dateFrom, dateTo, employeeId, activeStoreId);

                    // AvgAlterationYear, AvgComparableMagic, AvgSalesService, AvgSalesProduct and
                    // EmpSalesOfYear receive no dates, so the request range does not reach them.
                    var twMonthAvgAlteration = AvgAlterationYear(employeeId, activeStoreId); // Double
                    var twMonthIndividualMagic = AvgIndividualMagic(dateFrom, dateTo, employeeId, activeStoreId); // Double
                    var twMonthAvgCompMagic = AvgComparableMagic(employeeId, activeStoreId); // Double
                    var twMonthAvgSale = AvgSalesService(employeeId, activeStoreId); // Double
                    var twMonthAvgProductSales = AvgSalesProduct(employeeId, activeStoreId);
                    var twMonthhrs = EmployeeWorkingHrs(dateFrom, dateTo, employeeId, activeStoreId); // Double
                    var twMonthSales = EmpSalesOfYear(employeeId, activeStoreId); // Double
                    var avgProduct = AvgProduct(dateFrom, dateTo, employeeId, activeStoreId);

                    // Years of service are whole 365-day blocks since the hire date. For example,
                    // 1,459 days gives 1,459 / 365 = 3.997, floored to 3. A hire date in the
                    // future gives a negative span, which becomes 0.
                    int yos = 0;
                    var hireDateString = employeeDict["hire_date"];
                    if (hireDateString != null && !string.IsNullOrEmpty(hireDateString.ToString()))
                    {
                        // DateTime.Parse reads the text with the current culture's date rules.
                        DateTime hireDate = DateTime.Parse(employeeDict["hire_date"] as string ?? "");
                        TimeSpan difference = DateTime.Today - hireDate.Date;
                        double totalDaysInDouble = difference.TotalDays;
                        yos = totalDaysInDouble >= 0 ? (int)Math.Floor(totalDaysInDouble / 365.0):0;
                    }
                    // payRate is read with the invariant culture, so "12.5" means twelve and a
                    // half on any machine. associateName joins first name and surname with one
                    // space, so a missing part leaves a stray space.
                    var report = new AssociateReportModel
                    {
                        empId = employeeId,
                        associateName = $"{employeeDict["employee_firstname"] ?? ""} {employeeDict["employee_name"] ?? ""}",
                        jobClass = employeeDict["job_class"] as string ?? "",
                        jobTitle = employeeDict["job_title"] as string ?? "",
                        store = employeeDict["mall"] as string ?? "",
                        payRate = employeeDict["hourly_rate"] != null ? Convert.ToDouble(employeeDict["hourly_rate"], CultureInfo.InvariantCulture) : 0,
                        hireDate = employeeDict["hire_date"] as string ?? "",
                        yos = yos,
                        positionStatus = totalProduction,
                        totalProduction = totalProduction,
                        avgAlteration = avgAlteration,
                        hoursWorked = workingHours,
                        individualMagic = workingHours != 0 ? totalProduction / workingHours : 0,
                        comparableMagic = magic,
                        invoiceEntered = invoiceCount,
                        saleInvoicesEntered = invoiceAmount,
                        averageSale = invoiceCount != 0 ? invoiceAmount / invoiceCount : 0,
                        productSalesValue = totalProductSale,
                        avgProduct = avgProduct,
                        twMonthAvgAlteration = twMonthAvgAlteration,
                        twMonthAverageIndividualMagic = twMonthIndividualMagic,
                        twMonthAverageComparableMagic = twMonthAvgCompMagic,
                        twMonthAverageSale = twMonthAvgSale,
                        twMonthAverageOfProductSales = twMonthAvgProductSales,
                        twMonthHoursWorked = twMonthhrs,
                        twMonthSales = twMonthSales,
                    };
                    associateReports.Add(report);
                }
            }
            return associateReports;
        }
        /// <summary>
        /// Sums TotalBill over service lines that this employee completed in the date range at this
        /// store, with working status "ready" and service id neither "11" nor "12". The query keeps
        /// invoices that have at least one such line. The nested loop then checks each line again,
        /// so other lines on the same invoice are not counted. Example: lines (ready, this
        /// employee, 40), (service 11, 25) and (another employee, 30) add 40.
        /// </summary>
        public double TotalProductionCompleted(string dateFrom, string dateTo, string employeeId,string activeStoreId)
        {
            double totalBill = 0.0;
            // The invoice's own date must fall between the two bounds DateHelpers derives from the
            // request dates. The service lines are judged separately by completed_date against
            // dateFrom and dateTo.
            string dateStart=DateHelpers.GetFirstDayOfLastMonth(dateFrom);
            string dateEnd = DateHelpers.GetLastDayOfNextMonth(dateTo);
            var db = AppConstants.DATABASE_NAME;
            using var query = _collection.CreateQuery($@"
                SELECT inv.*
                FROM {db} AS inv
                WHERE inv.type = 'invoice'
                AND ANY ins IN inv.invoice_services SATISFIES 
                    ins.completed_date BETWEEN $dateFrom AND $dateTo
                    AND ins.working_status = 'ready'
                    AND ins.service_id != '11'
                    AND ins.service_id != '12'
                    AND ins.working_employee = $employeeId
                END
                AND inv.store_id = $storeId
                AND inv.date BETWEEN $dateStart AND $dateEnd
            ");
            query.Parameters = new Parameters()
                .SetString("dateFrom", dateFrom)
                .SetString("dateTo", dateTo)
                .SetString("employeeId", employeeId)
                .SetString("storeId", activeStoreId)
                .SetString("dateStart", dateStart)
                .SetString("dateEnd", dateEnd);

            var result = query.Execute();
            var results = result.Select(r => r.ToDictionary()).ToList();
            foreach (var dict in results)
            {
                // Rows from SELECT inv.* are read under the "inv" key; a row without it
                // contributes nothing.
                if (dict.TryGetValue("inv", out var invoiceObj) && invoiceObj != null)
                {
                    // Serializing and deserializing maps the untyped query result onto
                    // InvoiceModel property names.
                    string json = JsonConvert.SerializeObject(invoiceObj);
                    var invoice = JsonConvert.DeserializeObject<InvoiceModel>(json);

                    if (invoice?.InvoiceServices != null)
                    {
                        foreach (var service in invoice.InvoiceServices)
                        {
                            if ((service.ServiceId ?? "") != "11")
                            {
                                if ((service.ServiceId ?? "") != "12")
                                {
                                    if ((service.WorkingStatus ?? "") == "ready")
                                    {
                                        if ((service.WorkingEmployee ?? "") == employeeId)
                                        {
                                            if (DateHelpers.IsDateBetween(service.CompletedDate ?? "", dateFrom, dateTo))
                                            {
                                                // A line with no TotalBill adds 0.
                                                totalBill += service.TotalBill ?? 0.0;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return totalBill;
        }

        /// <summary>
        /// Counts distinct invoices that have at least one service line passing the same checks as
        /// TotalProductionCompleted. The HashSet means an invoice with three qualifying lines
        /// counts once. Here the invoice is also filtered by due_date within dateFrom..dateTo, not
        /// by the widened invoice-date window.
        /// </summary>
        public long TotalInvoiceReady(string dateFrom, string dateTo, string employeeId,string activeStoreId)
        {
            var db = AppConstants.DATABASE_NAME;
            var invoiceIds = new HashSet<string>();
            using var query = _collection.CreateQuery($@"
                SELECT inv.*
                FROM {db} AS inv
                WHERE inv.type = 'invoice'
                AND ANY ins IN inv.invoice_services SATISFIES 
                    ins.completed_date BETWEEN $dateFrom AND $dateTo
                    AND ins.working_status = 'ready'
                    AND ins.service_id != '11'
                    AND ins.service_id != '12'
                    AND ins.working_employee = $employeeId
                END
                AND inv.due_date BETWEEN $dateFrom AND $dateTo
                AND inv.store_id = $storeId
            ");
            query.Parameters = new Parameters()
                .SetString("dateFrom", dateFrom)
                .SetString("dateTo", dateTo)
                .SetString("employeeId", employeeId)
                .SetString("storeId", activeStoreId);

            var result = query.Execute();
            var results = result.Select(r => r.ToDictionary()).ToList();
            foreach (var dict in results)
            {
                if (dict.TryGetValue("inv", out var invoiceObj) && invoiceObj != null)
                {
                    string json = JsonConvert.SerializeObject(invoiceObj);
                    var invoice = JsonConvert.DeserializeObject<InvoiceModel>(json);

                    if (invoice?.InvoiceServices != null)
                    {
                        foreach (var service in invoice.InvoiceServices)
                        {
                            if ((service.ServiceId ?? "") != "11")
                            {
                                if ((service.ServiceId ?? "") != "12")
                                {
                                    if ((service.WorkingEmployee ?? "") == employeeId)
                                    {
                                        if ((service.WorkingStatus ?? "") == "ready")
                                        {
                                            // Invoices with a null or empty Id never enter the
                                            // set, so they are not counted.
                                            if (DateHelpers.IsDateBetween(service.CompletedDate ?? "", dateFrom, dateTo) && !string.IsNullOrEmpty(invoice.Id)) {
                                                invoiceIds.Add(invoice.Id);
                                            }
                                                
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return invoiceIds.Count;
        }

        /// <summary>
        /// Average production value per ready invoice, e.g. 600 over 4 invoices = 150. It returns 0
        /// when no invoice qualifies, which avoids dividing by zero.
        /// </summary>
        public double AvgAlteration(string dateFrom, string dateTo, string employeeId,string activeStoreId)
        {
            double totalBill = TotalProductionCompleted(dateFrom, dateTo, employeeId,activeStoreId);
            long totalReady = TotalInvoiceReady(dateFrom, dateTo, employeeId, activeStoreId);
            if (totalReady <= 0)
                return 0.0;
            return totalBill / totalReady;
        }

        /// <summary>
        /// Totals approved hours for one employee at one store within the date range. The query
        /// keeps a store-hours document when any entry falls in the range and any entry names the
        /// store, and these may be different entries. Each entry is therefore checked again for
        /// date, branch and employee together.
        /// </summary>
        public double EmployeeWorkingHrs(string dateFrom, string dateTo, string employeeId,string activeStoreId)
        {
            double totalHrs = 0.0;
            var db = AppConstants.DATABASE_NAME;
            using var query = _collection.CreateQuery($@"
                SELECT sh.*
                FROM {db} AS sh
                WHERE sh.type = 'store_hours'
                  AND ANY hl IN sh.hours_list SATISFIES hl.logged_date BETWEEN $dateFrom AND $dateTo END
                  AND ANY hl IN sh.hours_list SATISFIES hl.branch_id = $storeId END
            ");
            query.Parameters = new Parameters()
                .SetString("dateFrom", dateFrom)
                .SetString("dateTo", dateTo)
                .SetString("storeId", activeStoreId);

            var result = query.Execute();
            var dictList = result.Select(r => r.ToDictionary()).ToList();
            foreach (var dict in dictList)
            {
                if (dict.TryGetValue("sh", out var storeHoursObj) && storeHoursObj != null)
                {
                    string json = JsonConvert.SerializeObject(storeHoursObj);
                    var storeHours = JsonConvert.DeserializeObject<StoreHoursModel>(json);

                    if (storeHours?.HoursList != null)
                    {
                        foreach (var hl in storeHours.HoursList)
                        {
                            string logDate = hl?.LoggedDate ?? "";
                            string branchId = hl?.BranchId ?? "";
                            string empId = hl?.EmployeeId ?? "";
                            string payCode = hl?.PayCode ?? "";
                            double approveHrs = hl?.ApproveHrs ?? 0.0;
                            if (DateHelpers.IsDateBetween(logDate, dateFrom, dateTo)
                                && branchId == activeStoreId
                                && empId == employeeId)
                            {
                                // Only these five pay codes count, compared exactly and
                                // case-sensitively. Entries with any other pay code add nothing.
                                if (payCode == "Regular" || payCode == "Training" || payCode == "Meeting"
                                    || payCode == "Stat Holiday Working 1.5" || payCode == "Overtime")
                                {
                                    totalHrs += approveHrs;
                                }
                            }
                        }
                    }
                }
            }
            // The raw total passes through UtilityHelpers.SumHours with 0 before it is returned.
            totalHrs = UtilityHelpers.SumHours(0, totalHrs);
            return totalHrs;
        }

        /// <summary>
        /// Counts invoices whose employee_id (not a service line's working employee) is this
        /// employee, dated within the range at this store.
        /// </summary>
        public long TotalInvoiceCreated(string dateFrom, string dateTo, string employeeId,string activeStoreId)
        {
            long total = 0;
            var db = AppConstants.DATABASE_NAME;
            using var query = _collection.CreateQuery($@"
                SELECT COUNT(inv.id) AS id
                FROM {db} AS inv
                WHERE inv.type = 'invoice'
                  AND inv.date BETWEEN $dateFrom AND $dateTo
                  AND inv.store_id = $storeId
                  AND inv.employee_id = $employeeId
            ");
            query.Parameters = new Parameters()
                .SetString("dateFrom", dateFrom)
                .SetString("dateTo", dateTo)
                .SetString("storeId", activeStoreId)
                .SetString("employeeId", employeeId);

            var result = query.Execute();
            var list = result.Select(r => r.ToDictionary()).ToList();
            // The count comes back under the alias "id". An empty result, a missing value or a
            // failed conversion all yield 0.
            if (list.Count > 0 && list[0].TryGetValue("id", out var countObj) && countObj != null)
            {
                try
                {
                    total = Convert.ToInt64(countObj);
                }
                catch
                {
                    total = 0;
                }
            }
            return total;
        }

        /// <summary>
        /// Adds every service line's TotalBill on invoices this employee created in the range.
        /// Unlike TotalProductionCompleted, no line is skipped by service id, status or working
        /// employee.
        /// </summary>
        public double GetTotalInvoiceAmt(string dateFrom, string dateTo, string employeeId,string activeStoreId)
        {
            double totalBill = 0.0;
            var db = AppConstants.DATABASE_NAME;
            using var query = _collection.CreateQuery($@"
                SELECT inv.*
                FROM {db} AS inv
                WHERE inv.type = 'invoice'
                  AND inv.date BETWEEN $dateFrom AND $dateTo
                  AND inv.store_id = $storeId
                  AND inv.employee_id = $employeeId
            ");
            query.Parameters = new Parameters()
                .SetString("dateFrom", dateFrom)
                .SetString("dateTo", dateTo)
                .SetString("storeId", activeStoreId)
                .SetString("employeeId", employeeId);

            var result = query.Execute();
            var dictList = result.Select(r => r.ToDictionary()).ToList();
            foreach (var dict in dictList)
            {
                if (dict.TryGetValue("inv", out var invoiceObj) && invoiceObj != null)
                {
                    string json = JsonConvert.SerializeObject(invoiceObj);
                    var invoice = JsonConvert.DeserializeObject<InvoiceModel>(json);
                    if (invoice?.InvoiceServices != null)
                    {
                        foreach (var service in invoice.InvoiceServices)
                        {
                            totalBill += service?.TotalBill ?? 0;
                        }
                    }
                }
            }
            return totalBill;
        }
        /// <summary>
        /// Same sum as GetTotalInvoiceAmt, but over every invoice at the store regardless of
        /// employee.
        /// </summary>
        public double GetStoreTotalInvoiceAmt(string dateFrom, string dateTo, string activeStoreId)
        {
            double totalBill = 0.0;
            var db = AppConstants.DATABASE_NAME;
            using var query = _collection.CreateQuery($@"
                SELECT inv.*
                FROM {db} AS inv
                WHERE inv.type = 'invoice'
                  AND inv.date BETWEEN $dateFrom AND $dateTo
                  AND inv.store_id = $storeId
            ");
            query.Parameters = new Parameters()
                .SetString("dateFrom", dateFrom)
                .SetString("dateTo", dateTo)
                .SetString("storeId", activeStoreId);

            var result = query.Execute();
            var dictList = result.Select(r => r.ToDictionary()).ToList();
            foreach (var dict in dictList)
            {
                if (dict.TryGetValue("inv", out var invoiceObj) && invoiceObj != null)
                {
                    string json = JsonConvert.SerializeObject(invoiceObj);
                    var invoice = JsonConvert.DeserializeObject<InvoiceModel>(json);
                    if (invoice?.InvoiceServices != null)
                    {
                        foreach (var service in invoice.InvoiceServices)
                        {
                            totalBill += service?.TotalBill ?? 0;
                        }
                    }
                }
            }
            return totalBill;
        }

        /// <summary>
        /// Production per hour after setting aside 8 minutes for each invoice created. Example: 30
        /// invoices use 30 × 8 / 60 = 4 hours; with 40 hours worked and 1,200 production, 1,200 /
        /// 36 ≈ 33.33. A difference of exactly zero returns 0. When invoice time exceeds hours
        /// worked, the divisor is negative and so is the result.
        /// </summary>
        public double GetComparableMagic(string dateFrom, string dateTo, string employeeId,string activeStoreId)
        {
            double productionCompleted = TotalProductionCompleted(dateFrom, dateTo, employeeId,activeStoreId);
            double invoicesCreated = Convert.ToDouble(TotalInvoiceCreated(dateFrom, dateTo, employeeId,activeStoreId));
            double workingHoursDec = EmployeeWorkingHrs(dateFrom, dateTo, employeeId,activeStoreId);
            double hours = invoicesCreated * 8.0 / 60.0; // in hours
            double difference = workingHoursDec - hours;

            if (Math.Abs(difference) > 0)
            {
                return productionCompleted / difference;
            }
            return 0.0;
        }

        /// <summary>
        /// Sums TotalBill of service id "11" lines on invoices this employee created in the range
        /// at this store. These are the lines that TotalProductionCompleted leaves out.
        /// </summary>
        public double TotalAlterationProduction(string dateFrom, string dateTo, string employeeId,string activeStoreId)
        {
            double totalBill = 0.0;
            var db = AppConstants.DATABASE_NAME;
            using var query = _collection.CreateQuery($@"
                SELECT inv.*
                FROM {db} AS inv
                WHERE inv.type = 'invoice'
                  AND inv.date BETWEEN $dateFrom AND $dateTo
                  AND inv.store_id = $storeId
                  AND inv.employee_id = $employeeId
            ");
            query.Parameters = new Parameters()
                .SetString("dateFrom", dateFrom)
                .SetString("dateTo", dateTo)
                .SetString("storeId", activeStoreId)
                .SetString("employeeId", employeeId);

            var result = query.Execute();
            var dictList = result.Select(r => r.ToDictionary()).ToList();
            foreach (var dict in dictList)
            {
                if (dict.TryGetValue("inv", out var invoiceObj) && invoiceObj != null)
                {
                    string json = JsonConvert.SerializeObject(invoiceObj);
                    var invoice = JsonConvert.DeserializeObject<InvoiceModel>(json);

                    if (invoice?.InvoiceServices != null)
                    {
                        foreach (var service in invoice.InvoiceServices)
                        {
                            // A null service or ServiceId compares as "" and is skipped.
                            if ((service?.ServiceId ?? "") == "11")
                            {
                                totalBill += service?.TotalBill ?? 0;
                            }
                        }
                    }
                }
            }
            return totalBill;
        }
    }
}
