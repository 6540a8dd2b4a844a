using Couchbase.Lite;
using Couchbase.Lite.Query;
using Newtonsoft.Json;
using GalvoLin.Helpers;
using GalvoLin.Models.Core.InvoiceModel;
using GalvoLin.Models.Core.StoreHoursModel;
using GalvoLin.Modules;

namespace GalvoLin.Repositories
{
    public partial class StoreReportRepo
    {
        /// <summary>
        /// Calculates the average revenue per invoice for services completed by an employee over the last year,
        /// based on invoice services marked as "ready" and not belonging to restricted service categories (IDs 11 and 12).
        /// The total is divided by the number of invoices returned by TotalInvoiceReadyYear.
        /// Returns 0 if no matching services or invoices are found.
        /// </summary>
        public double AvgAlterationYear(string employeeId, string activeStoreId)
        {
            double totalAmount = 0;
            double averageRevenue = 0;

            string firstDayLast12Months = DateHelpers.FirstDayLastYear();
            string dateToday = DateHelpers.GetDateToday();

            // The invoice date range is widened by a month on each side. This is because the
            // filter that matters is the service completion date, and an invoice can be dated a
            // little before or after its services are completed.
            string firstMonth = DateHelpers.GetFirstDayOfLastMonth(firstDayLast12Months);
            string lastMonth = DateHelpers.GetLastDayOfNextMonth(dateToday);

            // The divisor counts invoices that have a ready service by this employee, including
            // services 11 and 12. The numerator leaves those two services out.
            var yearBill = TotalInvoiceReadyYear(employeeId, activeStoreId);
            var totalYearBill = Convert.ToDouble(yearBill);

            string databaseName = AppConstants.DATABASE_NAME;

            // ANY only requires that one service on the invoice qualifies. Other services on the
            // same invoice can still be outside the filter, so every service is checked again
            // below.
            using var query = _collection.CreateQuery($@"
                SELECT inv.*
                FROM {databaseName} AS inv
                WHERE inv.type = 'invoice'
                  AND ANY ins IN inv.invoice_services SATISFIES 
                      ins.completed_date BETWEEN '{firstDayLast12Months}' AND '{dateToday}'
                      AND ins.working_status = 'ready'
                      AND ins.service_id != '11'
                      AND ins.service_id != '12'
                      AND ins.working_employee = $employeeId
                  END
                  AND inv.store_id = $storeId
                  AND inv.date BETWEEN '{firstMonth}' AND '{lastMonth}'
            ");
            query.Parameters = new Parameters()
                .SetString("employeeId", employeeId)
                .SetString("storeId", activeStoreId);

            var rs = query.Execute();
            var results = rs.Select(r => r.ToDictionary()).ToList();

            foreach (var row in results)
            {
                // Rows without an "inv" entry, or where it is null, add nothing.
                if (row.TryGetValue("inv", out var obj) && obj != null)
                {
                    // The row is serialized and read back so that the loose dictionary becomes a
                    // typed InvoiceModel.
                    var json = JsonConvert.SerializeObject(obj);
                    var invoice = JsonConvert.DeserializeObject<InvoiceModel>(json);

                    if (invoice?.InvoiceServices != null)
                    {
                        foreach (var invoiceService in invoice.InvoiceServices)
                        {
                            var serviceId = invoiceService.ServiceId ?? "";
                            var status = invoiceService.WorkingStatus ?? "";
                            var employee = invoiceService.WorkingEmployee ?? "";
                            var completedDate = invoiceService.CompletedDate ?? "";

                            // These conditions repeat the query's ANY clause for each service
                            // separately. Without them, every service on a matching invoice would
                            // be summed.
                            if (serviceId != "11" &&
                                serviceId != "12" &&
                                status == "ready" &&
                                employee == employeeId &&
                                DateHelpers.IsDateBetween(completedDate, firstDayLast12Months, dateToday))
                            {
                                // A null bill counts as 0, so the service is still checked but
                                // adds nothing.
                                totalAmount += invoiceService.TotalBill ?? 0;
                            }
                        }
                    }
                }
            }

            // If there are no sales or no ready invoices, the result is 0, which also avoids a
            // division by zero.
            if (totalAmount > 0 && totalYearBill > 0)
            {
                averageRevenue = totalAmount / totalYearBill;
            }

            return averageRevenue;
        }
    
        /// <summary>
        /// Calculates the total sum of all invoice service bills for services completed
        /// between the specified date range, excluding services with IDs "11" and "12"
        /// and services that are not marked as "ready". Filters invoices by store and by an invoice date
        /// range widened by one month on each side.
        /// </summary>
        /// <param name="dateFrom">Start date of the filtering range.</param>
        /// <param name="dateTo">End date of the filtering range.</param>
        /// <param name="activeStoreId">The branch/store identifier to filter invoices.</param>
        /// <returns>Total sum of all eligible invoice service bills.</returns>
        public double TotalStoreProductionCompleted(string dateFrom, string dateTo, string activeStoreId)
        {
            double totalProduction = 0;
            // The invoice date window is one month wider on each side than the completion range.
            // This catches invoices raised before or after the period whose services were
            // completed inside it.
            string firstMonth = DateHelpers.GetFirstDayOfLastMonth(dateFrom);
            string lastMonth = DateHelpers.GetLastDayOfNextMonth(dateTo);

            string databaseName = AppConstants.DATABASE_NAME;
            // Unlike the per-employee queries, all dates here are bound as parameters. There is
            // also no employee filter, so the total covers the whole store.
            using var query = _collection.CreateQuery($@"
                SELECT inv.*
                FROM {databaseName} AS inv
                WHERE inv.type = 'invoice'
                AND ANY ins IN inv.invoice_services SATISFIES 
                    ins.completed_date BETWEEN $dateFrom AND $dateTo
                    AND ins.working_status = 'ready'
                    AND ins.service_id != '11'
                    AND ins.service_id != '12'
                END
                AND inv.store_id = $storeId
                AND inv.date BETWEEN $firstMonth AND $lastMonth
            ");
            query.Parameters = new Parameters()
                .SetString("dateFrom", dateFrom)
                .SetString("dateTo", dateTo)
                .SetString("storeId", activeStoreId)
                .SetString("firstMonth", firstMonth)
                .SetString("lastMonth", lastMonth);

            var resultSet = query.Execute();
            var results = resultSet.Select(result => result.ToDictionary()).ToList();

            foreach (var result in results)
            {
                if (result.TryGetValue("inv", out var obj) && obj != null)
                {
                    var json = JsonConvert.SerializeObject(obj);
                    var readyInvoice = JsonConvert.DeserializeObject<InvoiceModel>(json);

                    if (readyInvoice?.InvoiceServices != null)
                    {
                        foreach (var invoiceService in readyInvoice.InvoiceServices)
                        {
                            var serviceId = invoiceService.ServiceId ?? "";
                            var status = invoiceService.WorkingStatus ?? "";
                            var completedDate = invoiceService.CompletedDate ?? "";

                            // Each service is filtered again. The query only guarantees that at
                            // least one service on the invoice matches.
                            if (serviceId != "11" &&
                                serviceId != "12" &&
                                status == "ready" &&
                                DateHelpers.IsDateBetween(completedDate, dateFrom, dateTo))
                            {
                                totalProduction += invoiceService.TotalBill ?? 0;
                            }
                        }
                    }
                }
            }

            return totalProduction;
        }
  
        /// <summary>
        /// Counts the distinct invoices of a store that contain at least one service marked as "ready"
        /// which the given employee completed during the last year.
        /// </summary>
        public long TotalInvoiceReadyYear(string employeeId, string activeStoreId)
        {
            string databaseName = AppConstants.DATABASE_NAME;

            var firstDayLast12Months = DateHelpers.FirstDayLastYear();
            var dateToday = DateHelpers.GetDateToday();

            var firstMonth = DateHelpers.GetFirstDayOfLastMonth(firstDayLast12Months);
            var lastMonth = DateHelpers.GetLastDayOfNextMonth(dateToday);
            // Invoice ids go into a set, so an invoice with several matching services is counted
            // only once.
            var uniqueInvoiceIds = new HashSet<string>();

            // Services 11 and 12 are not excluded here, so this count is broader than the sums it
            // divides in AvgAlterationYear.
            using var query = _collection.CreateQuery($@"
                SELECT inv.*
                FROM {databaseName} AS inv
                WHERE inv.type = 'invoice'
                  AND ANY ins IN inv.invoice_services SATISFIES 
                        ins.completed_date BETWEEN '{firstDayLast12Months}' AND '{dateToday}'
                        AND ins.working_status = 'ready'
                        AND ins.working_employee = $employeeId
                      END
                  AND inv.store_id = $storeId
                  AND inv.date BETWEEN '{firstMonth}' AND '{lastMonth}'
            ");
            query.Parameters = new Parameters()
                .SetString("employeeId", employeeId)
                .SetString("storeId", activeStoreId);

            var resultSet = query.Execute();
            var results = resultSet.Select(r => r.ToDictionary()).ToList();

            foreach (var result in results)
            {
                if (result.TryGetValue("inv", out var obj) && obj != null)
                {
                    var json = JsonConvert.SerializeObject(obj);
                    var invoice = JsonConvert.DeserializeObject<InvoiceModel>(json);

                    if (invoice?.InvoiceServices != null)
                    {
                        foreach (var invoiceService in invoice.InvoiceServices)
                        {
                            var status = invoiceService.WorkingStatus ?? "";
                            var employee = invoiceService.WorkingEmployee ?? "";
                            var completedDate = invoiceService.CompletedDate ?? "";

                            if (employee == employeeId &&
                                status == "ready" &&
                                DateHelpers.IsDateBetween(completedDate, firstDayLast12Months, dateToday))
                            {
                                // Invoices with a null or empty id are never counted, even if they
                                // have matching services.
                                if (!string.IsNullOrEmpty(invoice.Id))
                                    uniqueInvoiceIds.Add(invoice.Id);
                            }
                        }
                    }
                }
            }

            // The result is zero when there are no matches.
            return uniqueInvoiceIds.Count;
        }
       
        /// <summary>
        /// Calculates the average magic for a specific employee by weighing total production, yearly invoice count, and total work hours.
        /// </summary>
        public double AvgIndividualMagic(string dateFrom, string dateTo, string employeeId, string activeStoreId)
        {
            string firstDayLast12Months = DateHelpers.FirstDayLastYear();
            string dateToday = DateHelpers.GetDateToday();

            // Production and hours use the caller's dateFrom..dateTo. The invoice count always covers
            // the last year from TotalInvoiceYear, whatever dates are passed in.
            double totalProduction = TotalProductionCompleted(dateFrom, dateTo, employeeId, activeStoreId);
            double yearBill = Convert.ToDouble(TotalInvoiceYear(employeeId, activeStoreId));
            double totalWorkingHours = 0;

            string databaseName = AppConstants.DATABASE_NAME;
            // The query only narrows the search to store-hours documents that have some entry in
            // the last year and some entry for this branch. These can be two different entries.
            // The loop below checks every entry on its own.
            using var query = _collection.CreateQuery($@"
                SELECT sh.*
                FROM {databaseName} AS sh
                WHERE sh.type = 'store_hours'
                  AND ANY hl IN sh.hours_list SATISFIES hl.logged_date BETWEEN '{firstDayLast12Months}' AND '{dateToday}' END
                  AND ANY hl IN sh.hours_list SATISFIES hl.branch_id = $storeId END
            ");
            query.Parameters = new Parameters()
                .SetString("storeId", activeStoreId);

            var resultSet = query.Execute();
            var results = resultSet.Select(r => r.ToDictionary()).ToList();

            foreach (var result in results)
            {
                if (result.TryGetValue("sh", out var obj) && obj != null)
                {
                    var json = JsonConvert.SerializeObject(obj);
                    var storeHours = JsonConvert.DeserializeObject<StoreHoursModel>(json);

                    if (storeHours?.HoursList != null)
                    {
                        foreach (var hoursList in storeHours.HoursList)
                        {
                            string loggedDate = hoursList?.LoggedDate ?? "";
                            string branchId = hoursList?.BranchId ?? "";
                            string empId = hoursList?.EmployeeId ?? "";
                            string payCode = hoursList?.PayCode ?? "";
                            double approveHrs = hoursList?.ApproveHrs ?? 0;

                            // Entries are filtered by the caller's dates, not by the last-year
                            // window used in the query. An entry inside dateFrom..dateTo is only seen
                            // if its document also has an entry in the last year.
                            if (DateHelpers.IsDateBetween(loggedDate, dateFrom, dateTo) &&
                                branchId == activeStoreId &&
                                empId == employeeId &&
                                IsEligiblePayCode(payCode))
                            {
                                totalWorkingHours += approveHrs;
                            }
                        }
                    }
                }
            }

            // SumHours is given a starting value of 0.0, so the accumulated total goes through
            // that helper's hour arithmetic before the division.
            totalWorkingHours = UtilityHelpers.SumHours(0.0, totalWorkingHours);

            // If there are no eligible hours or no invoices, the result is 0 rather than a
            // division by zero.
            if (totalWorkingHours > 0 && yearBill > 0)
            {
                // This is production per hour, divided again by the number of invoices. For
                // example, 12000 production over 600 hours gives 20, and 20 over 300 invoices
                // gives about 0.067. Unlike AvgComparableMagic, no time is taken off the hours for
                // each invoice.
                return (totalProduction / totalWorkingHours) / yearBill;
            }

            return 0;
        }
       
        /// <summary>
        /// Pay codes whose approved hours count as working hours.
        /// </summary>
        private static readonly HashSet<string> EligiblePayCodes = new HashSet<string>
        {
            "Regular",
            "Training",
            "Meeting",
            "Stat Holiday Working 1.5",
            "Overtime"
        };

        /// <summary>
        /// The match is exact and case-sensitive. Any pay code not in the set, including an empty
        /// string for a missing code, contributes no hours.
        /// </summary>
        private static bool IsEligiblePayCode(string payCode)
        {
            return EligiblePayCodes.Contains(payCode);
        }
        
        
        /// <summary>
        /// Counts the invoices created by a specific employee in a given store within the last year.
        /// </summary>
        public long TotalInvoiceYear(string employeeId, string activeStoreId)
        {
            long totalInvoice = 0;

            string databaseName = AppConstants.DATABASE_NAME;
            var firstDayLast12Months = DateHelpers.FirstDayLastYear();
            var dateToday = DateHelpers.GetDateToday();

            // COUNT returns a single row whose count is read from the alias "id". The filter is on
            // the invoice's creating employee, not on the employee who worked the services.
            using var query = _collection.CreateQuery($@"
                SELECT COUNT(inv.id) AS id
                FROM {databaseName} AS inv
                WHERE inv.type = 'invoice'
                  AND inv.store_id = $storeId
                  AND inv.date BETWEEN '{firstDayLast12Months}' AND '{dateToday}'
                  AND inv.employee_id = $employeeId
            ");
            query.Parameters = new Parameters()
                .SetString("storeId", activeStoreId)
                .SetString("employeeId", employeeId);

            var resultSet = query.Execute();
            var results = resultSet.Select(r => r.ToDictionary()).ToList();

            // With no row, a null value or a value that cannot be converted, the count is 0.
            if (results.Count > 0 && results[0].TryGetValue("id", out var idVal) && idVal != null)
            {
                try
                {
                    // If conversion fails, the catch below turns the result into 0 instead of
                    // throwing.
                    totalInvoice = Convert.ToInt64(idVal);
                }
                catch
                {
                    totalInvoice = 0;
                }
            }

            return totalInvoice;
        }
      
        
        /// <summary>
        /// Calculates the average sales per service transaction for an employee, excluding services with ID "11".
        /// </summary>
        public double AvgSalesService(string employeeId, string activeStoreId)
        {
            string firstDayLast12Months = DateHelpers.FirstDayLastYear();
            string dateToday = DateHelpers.GetDateToday();
            // The divisor is the count of invoices the employee created in the last year. It is
            // the same invoice set that the query below sums.
            double yearBill = Convert.ToDouble(TotalInvoiceYear(employeeId, activeStoreId));
            double totalBill = 0;

            string databaseName = AppConstants.DATABASE_NAME;
            using var query = _collection.CreateQuery($@"
                SELECT inv.*
                FROM {databaseName} AS inv
                WHERE inv.type = 'invoice'
                  AND inv.date BETWEEN '{firstDayLast12Months}' AND '{dateToday}'
                  AND inv.store_id = $storeId
                  AND inv.employee_id = $employeeId
            ");
            query.Parameters = new Parameters()
                .SetString("storeId", activeStoreId)
                .SetString("employeeId", employeeId);

            var resultSet = query.Execute();
            var results = resultSet.Select(r => r.ToDictionary()).ToList();

            foreach (var result in results)
            {
                if (result.TryGetValue("inv", out var obj) && obj != null)
                {
                    var json = JsonConvert.SerializeObject(obj);
                    var invoice = JsonConvert.DeserializeObject<InvoiceModel>(json);

                    if (invoice?.InvoiceServices != null)
                    {
                        foreach (var service in invoice.InvoiceServices)
                        {
                            // Every service except 11 is summed, whatever its working status or
                            // completion date.
                            if ((service?.ServiceId ?? "") != "11") // Exclude service ID 11
                            {
                                totalBill += service?.TotalBill ?? 0;
                            }
                        }
                    }
                }
            }

            // If there are no sales or no invoices, the method returns the raw total without
            // dividing. When there are no sales that total is 0.
            if (totalBill > 0 && yearBill > 0)
            {
                totalBill /= yearBill;
            }

            return totalBill;
        }
     
        /// <summary>
        /// Calculates the average sales generated by service ID "11" across all invoices in the last year for the specified employee and store.
        /// </summary>
        public double AvgSalesProduct(string employeeId, string activeStoreId)
        {
            string firstDayLast12Months = DateHelpers.FirstDayLastYear();
            string dateToday = DateHelpers.GetDateToday();
            double yearBill = Convert.ToDouble(TotalInvoiceYear(employeeId, activeStoreId));
            double totalBill = 0;

            string databaseName = AppConstants.DATABASE_NAME;
            using var query = _collection.CreateQuery($@"
                SELECT inv.*
                FROM {databaseName} AS inv
                WHERE inv.type = 'invoice'
                  AND inv.date BETWEEN '{firstDayLast12Months}' AND '{dateToday}'
                  AND inv.store_id = $storeId
                  AND inv.employee_id = $employeeId
            ");
            query.Parameters = new Parameters()
                .SetString("storeId", activeStoreId)
                .SetString("employeeId", employeeId);

            var resultSet = query.Execute();
            var results = resultSet.Select(r => r.ToDictionary()).ToList();

            foreach (var result in results)
            {
                if (result.TryGetValue("inv", out var obj) && obj != null)
                {
                    var json = JsonConvert.SerializeObject(obj);
                    var invoice = JsonConvert.DeserializeObject<InvoiceModel>(json);

                    if (invoice?.InvoiceServices != null)
                    {
                        foreach (var service in invoice.InvoiceServices)
                        {
                            // Only service 11 is summed. Status and completion date are not
                            // checked.
                            if ((service?.ServiceId ?? "") == "11")
                            {
                                totalBill += service?.TotalBill ?? 0;
                            }
                        }
                    }
                }
            }

            // Without invoices, totalBill is returned undivided. A non-zero total cannot normally
            // occur without invoices, because both come from the same invoice set.
            if (totalBill > 0 && yearBill > 0)
            {
                totalBill /= yearBill;
            }

            return totalBill;
        }

      
        /// <summary>
        /// Calculates the total number of working hours logged by a specific employee at a given store between the given dates,
        /// looking only at store-hours documents with entries from the past year.
        /// It iterates through each store-hours log entry, checking if the log date falls within the given dates, if the log entry belongs to the specified store, if the employee is the one who logged the hours, and if the pay code is among accepted options. Approved hours are accumulated only for those entries that qualify. This final sum represents the employee's contribution in hours.
        /// </summary>
        public double EmpYearWorkingHrs(string dateFrom, string dateTo, string employeeId, string activeStoreId)
        {
            string firstDayLast12Months = DateHelpers.FirstDayLastYear();
            string dateToday = DateHelpers.GetDateToday();

            double totalWorkingHours = 0;

            string databaseName = AppConstants.DATABASE_NAME;
            // The query keeps only documents with some entry in the last year and some entry for
            // the store. Entries are then tested against dateFrom..dateTo, so hours outside the last
            // year are only found if their document also has an entry inside it.
            using var query = _collection.CreateQuery($@"
                SELECT sh.*
                FROM {databaseName} AS sh
                WHERE sh.type = 'store_hours'
                  AND ANY hl IN sh.hours_list SATISFIES hl.logged_date BETWEEN '{firstDayLast12Months}' AND '{dateToday}' END
                  AND ANY hl IN sh.hours_list SATISFIES hl.branch_id = $storeId END
            ");
            query.Parameters = new Parameters()
                .SetString("storeId", activeStoreId);

            var resultSet = query.Execute();
            var results = resultSet.Select(r => r.ToDictionary()).ToList();

            foreach (var result in results)
            {
                if (result.TryGetValue("sh", out var obj) && obj != null)
                {
                    var json = JsonConvert.SerializeObject(obj);
                    var storeHours = JsonConvert.DeserializeObject<StoreHoursModel>(json);

                    if (storeHours?.HoursList != null)
                    {
                        foreach (var hoursList in storeHours.HoursList)
                        {
                            string loggedDate = hoursList?.LoggedDate ?? "";
                            string branchId = hoursList?.BranchId ?? "";
                            string empId = hoursList?.EmployeeId ?? "";
                            string payCode = hoursList?.PayCode ?? "";
                            double approveHrs = hoursList?.ApproveHrs ?? 0;

                            // All four conditions are checked per entry. A single store-hours
                            // document can hold entries for other dates, branches or employees.
                            if (DateHelpers.IsDateBetween(loggedDate, dateFrom, dateTo) &&
                                branchId == activeStoreId &&
                                empId == employeeId &&
                                IsEligiblePayCode(payCode))
                            {
                                totalWorkingHours += approveHrs;
                            }
                        }
                    }
                }
            }

            // SumHours is applied to the sum, with a starting value of 0.0.
            totalWorkingHours = UtilityHelpers.SumHours(0.0, totalWorkingHours);

            return totalWorkingHours;
        }
      
        /// <summary>
        /// Calculates the sum of the invoice totals created by an employee in the given store during the last year.
        /// </summary>
        public double EmpSalesOfYear(string employeeId, string activeStoreId)
        {
            double totalBill = 0;

            string databaseName = AppConstants.DATABASE_NAME;
            var firstDayLast12Months = DateHelpers.FirstDayLastYear();
            var dateToday = DateHelpers.GetDateToday();

            // SUM is computed by the database. A null aggregate or a value that cannot be
            // converted leaves the result at 0.
            using var query = _collection.CreateQuery($@"
                SELECT SUM(inv.total_bill) AS total
                FROM {databaseName} AS inv
                WHERE inv.type = 'invoice'
                  AND inv.date BETWEEN '{firstDayLast12Months}' AND '{dateToday}'
                  AND inv.store_id = $storeId
                  AND inv.employee_id = $employeeId
            ");
            query.Parameters = new Parameters()
                .SetString("storeId", activeStoreId)
                .SetString("employeeId", employeeId);

            var resultSet = query.Execute();
            var results = resultSet.Select(r => r.ToDictionary()).ToList();

            // If the result row is missing, or its total is null, the method returns 0.
            if (results.Count > 0 && results[0].TryGetValue("total", out var totalVal) && totalVal != null)
            {
                try
                {
                    totalBill = Convert.ToDouble(totalVal);
                }
                catch
                {
                    totalBill = 0;
                }
            }

            return totalBill;
        }

       
        /// <summary>
        /// Calculates the average revenue per invoice for employee-specific services (ID 11),
        /// based on invoice data filtered by date, employee, and store ID.
        /// </summary>
        public double AvgProduct(string dateFrom, string dateTo, string employeeId, string activeStoreId)
        {
            double totalBill = 0;

            string databaseName = AppConstants.DATABASE_NAME;
            // This is the only method here that takes invoice dates from the caller and binds them
            // as parameters.
            using var query = _collection.CreateQuery($@"
                SELECT inv.*
                FROM {databaseName} AS inv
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

            var resultSet = query.Execute();
            var results = resultSet.Select(r => r.ToDictionary()).ToList();

            // Summation
            foreach (var result in results)
            {
                if (result.TryGetValue("inv", out var obj) && obj != null)
                {
                    var json = JsonConvert.SerializeObject(obj);
                    var invoice = JsonConvert.DeserializeObject<InvoiceModel>(json);

                    if (invoice?.InvoiceServices != null)
                    {
                        foreach (var service in invoice.InvoiceServices)
                        {
                            // Only service 11 counts. Its status and employee are not checked,
                            // because the invoice is already filtered by its creating employee.
                            if ((service?.ServiceId ?? "") == "11")
                            {
                                totalBill += service?.TotalBill ?? 0;
                            }
                        }
                    }
                }
            }

            // Final aggregation
            long invoiceCount = TotalInvoiceCreated(dateFrom, dateTo, employeeId, activeStoreId);
            // The divisor comes from TotalInvoiceCreated for the same range. With zero invoices
            // the result is 0 instead of a division by zero.
            return (invoiceCount > 0) ? totalBill / invoiceCount : 0;
        }

        /// <summary>
        /// Computes the average "magic" metric — total service production relative to adjusted hours and total yearly invoices — for a specific employee in a given store. Adjusted hours are the approved working hours minus 8 minutes for each invoice of the year.
        /// </summary>
        public double AvgComparableMagic(string employeeId, string activeStoreId)
        {
            string firstDayLast12Months = DateHelpers.FirstDayLastYear();
            string dateToday = DateHelpers.GetDateToday();

            double yearBill = Convert.ToDouble(TotalInvoiceYear(employeeId, activeStoreId));
            // Production and hours both use the same last-year window. The invoice count, however,
            // comes from invoices the employee created, not invoices the employee completed.
            double totalProduction = TotalProductionCompleted(firstDayLast12Months, dateToday, employeeId, activeStoreId);
            double totalWorkingHours = 0;

            string databaseName = AppConstants.DATABASE_NAME;
            using var query = _collection.CreateQuery($@"
                SELECT sh.*
                FROM {databaseName} AS sh
                WHERE sh.type = 'store_hours'
                  AND ANY hl IN sh.hours_list SATISFIES hl.logged_date BETWEEN '{firstDayLast12Months}' AND '{dateToday}' END
                  AND ANY hl IN sh.hours_list SATISFIES hl.branch_id = $storeId END
            ");
            query.Parameters = new Parameters()
                .SetString("storeId", activeStoreId);

            var resultSet = query.Execute();
            var results = resultSet.Select(r => r.ToDictionary()).ToList();

            foreach (var result in results)
            {
                if (result.TryGetValue("sh", out var obj) && obj != null)
                {
                    var json = JsonConvert.SerializeObject(obj);
                    var storeHours = JsonConvert.DeserializeObject<StoreHoursModel>(json);

                    if (storeHours?.HoursList != null)
                    {
                        foreach (var hoursList in storeHours.HoursList)
                        {
                            string loggedDate = hoursList?.LoggedDate ?? "";
                            string branchId = hoursList?.BranchId ?? "";
                            string empId = hoursList?.EmployeeId ?? "";
                            string payCode = hoursList?.PayCode ?? "";
                            // A missing approved-hours value counts as 0.
                            double approveHrs = hoursList?.ApproveHrs ?? 0;

                            // Here the entry filter uses the same last-year window as the query,
                            // so the two agree.
                            if (DateHelpers.IsDateBetween(loggedDate, firstDayLast12Months, dateToday) &&
                                branchId == activeStoreId &&
                                empId == employeeId &&
                                IsEligiblePayCode(payCode))
                            {
                                totalWorkingHours += approveHrs;
                            }
                        }
                    }
                }
            }

            totalWorkingHours = UtilityHelpers.SumHours(0.0, totalWorkingHours);

            // Each invoice of the year takes 8 minutes off the working hours. For example, 30
            // invoices give 30 * 8 / 60 = 4 hours, so 100 approved hours become 96 adjusted hours.
            double invoiceHours = yearBill * 8 / 60;
            double adjustedHours = totalWorkingHours - invoiceHours;

            double averageComparableMagic = 0;
            // If the invoice minutes use up all the approved hours, adjustedHours is zero or
            // negative and the result stays 0. This check also prevents division by zero or by a
            // negative number.
            if (adjustedHours > 0 && yearBill > 0)
            {
                // The result is production per adjusted hour, divided again by the invoice count.
                // For example, 9600 production over 96 hours gives 100, and 100 over 30 invoices
                // gives about 3.33.
                averageComparableMagic = (totalProduction / adjustedHours) / yearBill;
            }

            return averageComparableMagic;
        }


    }

}
