/*
 * Reads and writes scheduling data in the database's default collection: branch records, active
 * employees with a computed productivity ratio, weekly shift entries, labour cost, invoice totals,
 * racked work and weekly sales projections. Dates travel as strings, mostly yyyy-MM-dd, and the
 * queries compare them as text with inclusive BETWEEN ranges. GenerateScheduleId links the
 * documents CreateSchedule writes to the lookups in GetProjectedSales and FetchStoreHours, so the
 * branch id and week date must match on both sides. Most methods catch their own exceptions, log
 * the message to the console and return an empty list, an empty dictionary or 0. Callers therefore
 * cannot tell a failure apart from "no data".
 */
using Couchbase.Lite;
using Couchbase.Lite.Query;
using LanlenorDbService.Modules;
using System.Globalization;
using GalvoLin.Modules;
using System.Text.Json;

namespace GalvoLin.Repositories
{
    public class SaRepo
    {
        /// <summary>
        /// Every query and document read or write goes through this one collection, which is taken
        /// when the repository is built.
        /// </summary>
        private readonly Collection _collection;

        public SaRepo(DatabaseModule databaseModule)
        {
            // The database is fetched once here, so the collection handle is held for the lifetime
            // of the repository.
            Database database = databaseModule.GetDatabase();
            _collection = database.GetDefaultCollection();
        }

        // Equivalent to JS: branch_details
        public Dictionary<string, object?> GetBranchDetails(string branchId)
        {
            try
            {
                // The branch id is used exactly as passed, with no padding, so "12" looks up
                // "branch_12". This differs from the zero-padded ids that GenerateScheduleId
                // builds.
                string docId = $"branch_{branchId}";
                var doc = _collection.GetDocument(docId);

                // Return empty dictionary if doc doesn't exist
                if (doc == null)
                {
                    return new Dictionary<string, object?>();
                }

                return doc.ToDictionary();
            }
            catch (Exception ex)
            {
                // Both a missing document and a failed read give an empty dictionary, so callers
                // should check for keys rather than expect an exception.
                Console.WriteLine($"Error retrieving branch document: {ex.Message}");
                return new Dictionary<string, object?>();
            }
        }

        // Equivalent to JS: week_no_transition
        public (int WeekNo, string WeekDate) WeekNoTransition(string type, string weekDate)
        {
            DateTime baseDate;
            // An empty or unparseable date does not throw. It falls back to the current local
            // time, so the result becomes "one week from today" or "one week before today".
            if (!DateTime.TryParse(weekDate, out baseDate))
            {
                baseDate = DateTime.Now;
            }

            // Adjust the date based on whether we are moving "next" or "last" week
            if (type == "next")
            {
                baseDate = baseDate.AddDays(7);
            }
            else
            {
                // Any type other than exactly "next", including "last", null or a differently
                // cased "Next", moves the date back a week.
                baseDate = baseDate.AddDays(-7);
            }

            // Calculate the week number with the current culture's calendar
            var culture = CultureInfo.CurrentCulture;
            // Example: "2024-03-13" with "next" becomes 2024-03-20, which is week 12 because 2024
            // starts on a Monday; the method returns (12, "2024-03-20"). This culture-calendar
            // rule can number the last days of December differently from ISOWeek, so the result
            // need not match FetchWeekDates near New Year.
            int weekNo = culture.Calendar.GetWeekOfYear(
                baseDate,
                CalendarWeekRule.FirstFourDayWeek,
                DayOfWeek.Monday
            );

            // Format the shifted date back into yyyy-MM-dd
            string formattedWeekDate = baseDate.ToString("yyyy-MM-dd");

            return (weekNo, formattedWeekDate);
        }

        // Equivalent to JS: fetch_week_dates
        public Dictionary<string, string> FetchWeekDates(string weekDate)
        {
            // The result always holds the same eight keys, from the Sunday before the week's
            // Monday through the following Sunday.
            Dictionary<string, string> weekDaysHashArr = new Dictionary<string, string>();

            // Parse the input date
            if (!DateTime.TryParse(weekDate, out DateTime selectedDate))
            {
                // Unlike the query methods, a bad date throws here instead of returning an empty
                // result.
                throw new ArgumentException("Invalid date format.");
            }

            // If the selected date falls on a Sunday, adjust to the Monday of that week.
            if (selectedDate.DayOfWeek == DayOfWeek.Sunday)
            {
                // Moving a Sunday forward places it in the week that starts the next day, so an
                // input Sunday comes back as the "sunday" key itself. Example: 2024-03-17 becomes
                // Monday 2024-03-18, so sunday is 2024-03-17 and next_sunday is 2024-03-24.
                selectedDate = selectedDate.AddDays(1);
            }

            // ISO week number and ISO week-based year, so the two always describe the same week.
            int weekNo = ISOWeek.GetWeekOfYear(selectedDate);
            // The week-based year matters at year edges. For 2024-12-30 the ISO year is 2025 and
            // the week is 1, and pairing 1 with 2024 instead would give the wrong Monday.
            int weekYear = ISOWeek.GetYear(selectedDate);

            // Calculate Monday's date for The week.
            DateTime monday = ISOWeek.ToDateTime(weekYear, weekNo, DayOfWeek.Monday);

            // Prepare results
            weekDaysHashArr["sunday"] = monday.AddDays(-1).ToString("yyyy-MM-dd");
            // Example: Wednesday 2024-03-13 gives monday 2024-03-11, sunday 2024-03-10, saturday
            // 2024-03-16 and next_sunday 2024-03-17.
            weekDaysHashArr["monday"] = monday.ToString("yyyy-MM-dd");
            weekDaysHashArr["tuesday"] = monday.AddDays(1).ToString("yyyy-MM-dd");
            weekDaysHashArr["wednesday"] = monday.AddDays(2).ToString("yyyy-MM-dd");
            weekDaysHashArr["thursday"] = monday.AddDays(3).ToString("yyyy-MM-dd");
            weekDaysHashArr["friday"] = monday.AddDays(4).ToString("yyyy-MM-dd");
            weekDaysHashArr["saturday"] = monday.AddDays(5).ToString("yyyy-MM-dd");
            weekDaysHashArr["next_sunday"] = monday.AddDays(6).ToString("yyyy-MM-dd");

            return weekDaysHashArr;
        }

        // Equivalent to JS: associate_list
        public List<Dictionary<string, object?>> GetAssociateList(string dateFrom, string dateTo, string activeStoreId)
        {
            // The list is returned even if the query fails partway, holding whatever rows were
            // read before the exception.
            var associateList = new List<Dictionary<string, object?>>();
            try
            {
                string dbName = AppConstants.DATABASE_NAME;
                // The query selects active, non-Universal employees who list the store in any of
                // their three branch fields. It left-joins the branch document matching only the
                // first branch field, so code and mall can be missing. Only the collection name is
                // interpolated; the store id is bound as a parameter.
                string sql = $@"
                SELECT e.employee_id, e.employee_email, e.job_class, e.magic, e.branch_id, e.branch_id_2,
                e.branch_id_3, e.hourly_rate, e.employee_firstname,
                e.employee_name, e.employee_type, b.code, b.mall
                FROM {dbName} AS e
                LEFT JOIN {dbName} AS b 
                 ON b.code = e.branch_id AND b.type = 'branch'
                WHERE e.type = 'employee'
                AND ANY v IN [e.branch_id, e.branch_id_2, e.branch_id_3] SATISFIES v = $storeId END
                AND e.status = 'Active'
                AND e.job_class != 'Universal'
                ORDER BY e.employee_id ASC";

                // The query object is disposed when the block ends, so rows must be read inside
                // it.
                using (IQuery q = _collection.CreateQuery(sql))
                {
                    var parameters = new Parameters();
                    parameters.SetString("storeId", activeStoreId);
                    q.Parameters = parameters;

                    IResultSet rs = q.Execute();
                    foreach (var row in rs)
                    {
                        Dictionary<string, object?> associate = row.ToDictionary();

                        // Each employee row triggers two more queries, one for production and one
                        // for hours, so the time taken grows with the number of employees.
                        if (associate.TryGetValue("employee_id", out var employeeIdObj) && employeeIdObj != null)
                        {
                            string employeeId = employeeIdObj.ToString() ?? "0000";

                            double totalFees = GetTotalProduction(dateFrom, dateTo, activeStoreId, employeeId);
                            // GetEmployeeWorkingHours takes the employee id before the dates,
                            // which is a different order from GetTotalProduction, and this call
                            // follows that order.
                            double workingHours = GetEmployeeWorkingHours(activeStoreId, employeeId, dateFrom, dateTo);

                            // The stored magic value is replaced only when hours are positive.
                            // Example: 1500 in fees over 37.5 hours gives 40. With zero or
                            // unparsed hours the value read from the employee document stays as it
                            // is.
                            if (workingHours > 0)
                            {
                                associate["magic"] = totalFees / workingHours;
                            }
                        }

                        associateList.Add(associate);
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors from the two helper queries never reach here, because each helper catches
                // its own errors and returns 0.
                Console.WriteLine($"Error retrieving associate list: {ex.Message}");
            }

            return associateList;
        }

        // Equivalent to JS: fetch_shift_timing
        public List<Dictionary<string, object?>> FetchShiftTiming(string weekStartDate, string weekEndDate, string branchId)
        {
            string dbName = AppConstants.DATABASE_NAME;
            var shiftData = new List<Dictionary<string, object?>>();

            try
            {
                // UNNEST turns each schedule document into one row per schedule_list entry, and
                // schedule_list.* flattens that entry's fields into the row.
                string sql = $@"
            SELECT schedule_list.*
            FROM {dbName} AS shifts
            UNNEST shifts.schedule_list AS schedule_list
            WHERE shifts.type = 'employee_schedule'
              AND schedule_list.shift_date BETWEEN $weekStartDate AND $weekEndDate
              AND (
                   schedule_list.employee_branch_1 = $branchId OR
                   schedule_list.employee_branch_2 = $branchId OR
                   schedule_list.employee_branch_3 = $branchId
              )";

                // The branch filter uses the employee_branch fields of each entry, not the entry's
                // branch_id, so one shift can appear for up to three branches.
                using (IQuery q = _collection.CreateQuery(sql))
                {
                    var parameters = new Parameters();
                    parameters.SetString("weekStartDate", weekStartDate);
                    parameters.SetString("weekEndDate", weekEndDate);
                    parameters.SetString("branchId", branchId);
                    q.Parameters = parameters;

                    IResultSet rs = q.Execute();
                    foreach (var row in rs)
                    {
                        shiftData.Add(row.ToDictionary());
                    }
                }
            }
            catch (Exception ex)
            {
                // A failed query yields an empty list, which looks the same as a week with no
                // shifts.
                Console.WriteLine($"Error fetching shift timing: {ex.Message}");
            }

            return shiftData;
        }

        // Equivalent to JS: fetch_record_actual_labour
        public List<Dictionary<string, object?>> FetchRecordActualLabour(string sunday, string saturday, double otMultiplier, double statMultiplier, string branchId)
        {
            var dataList = new List<Dictionary<string, object?>>();
            try
            {
                string dbName = AppConstants.DATABASE_NAME;
                // Despite its name, "hrs" is a cost: approved hours times hourly rate, summed per
                // pay code, date and employee. Because of the left join, an entry with no matching
                // employee has no rate, and its sum is then not a number.
                string sql = $@"
                 SELECT SUM(hl.approve_hrs * e.hourly_rate) AS hrs,
                hl.pay_code,
                hl.employee_id,
                hl.logged_date
                FROM `{dbName}` AS sh
                UNNEST sh.hours_list AS hl
                LEFT JOIN `{dbName}` AS e ON e.employee_id = hl.employee_id AND e.type = 'employee'
                WHERE hl.logged_date BETWEEN $sunday AND $saturday
                AND (hl.pay_code = 'Regular' OR hl.pay_code = 'Training' OR hl.pay_code = 'Meeting'
                OR hl.pay_code = 'Stat Holiday Working 1.5' OR hl.pay_code = 'Overtime')
                AND hl.branch_id = $branchId
                AND sh.type = 'store_hours'
                GROUP BY hl.pay_code, hl.logged_date, hl.employee_id";

                using (IQuery q = _collection.CreateQuery(sql))
                {
                    var parameters = new Parameters();
                    parameters.SetString("sunday", sunday);
                    parameters.SetString("saturday", saturday);
                    parameters.SetString("branchId", branchId);
                    q.Parameters = parameters;

                    IResultSet rs = q.Execute();
                    foreach (var row in rs)
                    {
                        Dictionary<string, object?> data = row.ToDictionary();

                        // A missing or null pay_code becomes an empty string, so no multiplier is
                        // applied to that row.
                        string payCode = data.ContainsKey("pay_code") ? data["pay_code"]?.ToString() ?? "" : "";

                        // Conditionally apply multipliers
                        if (data.TryGetValue("hrs", out var hrsObj))
                        {
                            // The value is parsed from its text form. A missing or non-numeric hrs
                            // leaves the row unchanged instead of dropping it.
                            if (double.TryParse(hrsObj?.ToString(), out double hrs))
                            {
                                if (payCode == "Overtime")
                                {
                                    // Example: 8 hours at 20 gives 160, and with otMultiplier 1.5
                                    // the Overtime row becomes 240. Regular, Training and Meeting
                                    // rows keep their raw cost.
                                    data["hrs"] = hrs * otMultiplier;
                                }
                                else if (payCode == "Stat Holiday Working 1.5")
                                {
                                    data["hrs"] = hrs * statMultiplier;
                                }
                            }
                        }

                        // Every grouped row is added, whether or not a multiplier was applied.
                        dataList.Add(data);
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Error fetching actual labour data: {ex.Message}");
            }

            return dataList;
        }

        // Equivalent to JS: fetch_record_week_actual
        public List<Dictionary<string, object?>> FetchRecordWeekActual(string sunday, string saturday, string branchId)
        {
            var dataList = new List<Dictionary<string, object?>>();
            try
            {
                string dbName = AppConstants.DATABASE_NAME;
                // Rows are grouped by invoice date, so MIN(inv.date) is simply that date. The
                // result is one row per day with the summed total_bill of all services on those
                // invoices.
                string sql = $@"
                SELECT MIN(inv.date) AS date, SUM(ins.total_bill) AS service_total
                FROM `{dbName}` AS inv
                UNNEST inv.invoice_services AS ins
                WHERE inv.type = 'invoice'
                  AND inv.date BETWEEN $sunday AND $saturday
                  AND inv.store_id = $branchId
                GROUP BY inv.date";

                using (IQuery q = _collection.CreateQuery(sql))
                {
                    var parameters = new Parameters();
                    parameters.SetString("sunday", sunday);
                    parameters.SetString("saturday", saturday);
                    parameters.SetString("branchId", branchId);
                    q.Parameters = parameters;

                    IResultSet rs = q.Execute();
                    foreach (var row in rs)
                    {
                        // Days with no invoices have no row at all, so callers must fill the gaps
                        // themselves.
                        dataList.Add(row.ToDictionary());
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Error fetching weekly actuals: {ex.Message}");
            }

            return dataList;
        }

        // Equivalent to JS: get_projected_sales
        public Dictionary<string, object?> GetProjectedSales(string weekEndDate, string branchId)
        {
            // The fallback uses camelCase keys, while a stored projection document uses the
            // snake_case keys written by CreateSchedule, such as sunday_fore_cast and
            // rush_capacity. Callers receive one key shape or the other depending on whether the
            // document exists.
            var fallback = new Dictionary<string, object?>
            {
                ["sunday"] = 0,
                ["monday"] = 0,
                ["tuesday"] = 0,
                ["wednesday"] = 0,
                ["thursday"] = 0,
                ["friday"] = 0,
                ["saturday"] = 0,
                ["sundayForeCast"] = 0,
                ["mondayForeCast"] = 0,
                ["tuesdayForeCast"] = 0,
                ["wednesdayForeCast"] = 0,
                ["thursdayForeCast"] = 0,
                ["fridayForeCast"] = 0,
                ["saturdayForeCast"] = 0,
                ["rushCapacity"] = 0,
                ["weekDate"] = 0,
                ["weekNo"] = 0
            };

            try
            {
                // The projection and store-hours document ids come from GenerateScheduleId,
                // so lookups only match documents saved by CreateSchedule when the same branch id
                // and a date in the same week are passed; a different culture calendar or week
                // rule gives a different id and the lookup falls back.
                string scheduleId = GenerateScheduleId(branchId, weekEndDate);
                string projectionDocId = $"week_percentage_{scheduleId}";

                // The document is read directly by id, with no query involved.
                var doc = _collection.GetDocument(projectionDocId);
                if (doc != null)
                {
                    return doc.ToDictionary();
                }
                else
                {
                    return fallback;
                }
            }
            catch (Exception ex)
            {
                // A bad week date makes GenerateScheduleId throw, and that case also ends here
                // with the fallback.
                Console.WriteLine($"Projected Sales not found or error: {ex.Message}");
                return fallback;
            }
        }

        // Helper method for schedule tracking
        public string GenerateScheduleId(string branchId, string weekEndDate)
        {
            // DateTime.Parse throws on text it cannot read. Callers here call it inside a try
            // block, so the failure turns into their fallback result.
            DateTime parsedDate = DateTime.Parse(weekEndDate);
            string year = parsedDate.ToString("yy"); // e.g., "24" for 2024

            // Week number with Monday as the first day of the week
            CultureInfo culture = CultureInfo.CurrentCulture;
            // This uses the current culture's calendar, while the shift_week value in
            // CreateSchedule uses the invariant culture's calendar; the two agree only while both
            // calendars are Gregorian.
            int weekNo = culture.Calendar.GetWeekOfYear(
                parsedDate,
                CalendarWeekRule.FirstFourDayWeek,
                DayOfWeek.Monday
            );

            // Ids shorter than four characters are left-padded with zeros; longer ids are kept
            // whole, which makes the result longer. Example: branch "7" and 2024-03-20 give "0007"
            // + "24" + "12" = "00072412".
            string paddedBranchId = branchId.PadLeft(4, '0');

            // Format week number padded to 2 digits
            string generatedId = $"{paddedBranchId}{year}{weekNo:D2}";
            return generatedId;
        }

        // Equivalent to JS: total_production
        public double GetTotalProduction(string dateFrom, string dateTo, string storeId, string employeeId)
        {
            double totalFees = 0.0;
            try
            {
                string dbName = AppConstants.DATABASE_NAME;

                // The query sums total_bill of the employee's services that were completed in the
                // date range and have working_status 'ready'. Service ids '11' and '12' are left
                // out, and the invoice must belong to the store.
                string sql = $@"
                SELECT RAW SUM(ins.total_bill)
                FROM {dbName} AS invoice
                UNNEST invoice.invoice_services AS ins
                WHERE invoice.type = 'invoice'
                  AND invoice.store_id = $storeId
                  AND ins.completed_date BETWEEN $dateFrom AND $dateTo
                  AND ins.working_status = 'ready'
                  AND ins.working_employee = $employeeId
                  AND ins.service_id != '11'
                  AND ins.service_id != '12'";

                using (IQuery q = _collection.CreateQuery(sql))
                {
                    var parameters = new Parameters();
                    parameters.SetString("storeId", storeId);
                    parameters.SetString("dateFrom", dateFrom);
                    parameters.SetString("dateTo", dateTo);
                    parameters.SetString("employeeId", employeeId);
                    q.Parameters = parameters;

                    // The result set is materialised into a list before the query is disposed, so
                    // the first row stays readable.
                    List<Result> rs = q.Execute().ToList();

                    // Check if results exist; otherwise keep 0.0
                    if (rs != null && rs.Any())
                    {
                        // SELECT RAW SUM(...) returns the value directly in the first index
                        Result? firstRow = rs.FirstOrDefault();

                        if (firstRow != null)
                        {
                            // Index 0 is the first column of the query
                            string? totalString = firstRow[0]?.ToString();

                            // Safely parse double, otherwise maintain fallback 0.0
                            if (double.TryParse(totalString, out double parsedFees))
                            {
                                totalFees = parsedFees;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Error calculating total production: {ex.Message}");
            }

            return totalFees;
        }

        // Equivalent to JS: get_employee_working_hrs
        public double GetEmployeeWorkingHours(string branchId, string employeeId, string dateFrom, string dateTo)
        {
            double workingHours = 0.0;
            try
            {
                string dbName = AppConstants.DATABASE_NAME;

                // The pay-code list is the same as in FetchRecordActualLabour, so hours and labour
                // cost cover the same entries.
                string sql = $@"
                SELECT RAW SUM(hl.approve_hrs)
                FROM {dbName} AS sth
                UNNEST sth.hours_list AS hl
                WHERE sth.type = 'store_hours'
                  AND hl.branch_id = $branchId
                  AND hl.logged_date BETWEEN $dateFrom AND $dateTo
                  AND hl.employee_id = $employeeId
                  AND hl.pay_code IN ['Regular', 'Training', 'Meeting', 'Stat Holiday Working 1.5', 'Overtime']";

                using (IQuery q = _collection.CreateQuery(sql))
                {
                    var parameters = new Parameters();
                    parameters.SetString("branchId", branchId);
                    parameters.SetString("dateFrom", dateFrom);
                    parameters.SetString("dateTo", dateTo);
                    parameters.SetString("employeeId", employeeId);
                    q.Parameters = parameters;

                    List<Result> rs = q.Execute().ToList();

                    if (rs != null && rs.Any())
                    {
                        // SELECT RAW SUM(...) extracts the primitive sum directly into the first cell
                        Result? firstRow = rs.FirstOrDefault();

                        if (firstRow != null)
                        {
                            // When no hours match, the null sum fails TryParse and the result
                            // stays 0.0. GetAssociateList treats this as "keep the stored magic".
                            string? hoursString = firstRow[0]?.ToString();

                            if (double.TryParse(hoursString, out double parsedHours))
                            {
                                workingHours = parsedHours;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Error calculating employee working hours: {ex.Message}");
            }

            return workingHours;
        }

        // Equivalent to JS: fetch_store_hours
        public Dictionary<string, object?> FetchStoreHours(string weekEndDate, string branchId)
        {
            try
            {
                // The same id rules as GetProjectedSales apply. CreateSchedule in this class
                // writes no store_hours document, so these documents must be saved elsewhere.
                string scheduleId = GenerateScheduleId(branchId, weekEndDate);
                string docId = $"store_hours_{scheduleId}";

                var doc = _collection.GetDocument(docId);
                if (doc != null)
                {
                    return doc.ToDictionary();
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Error fetching store hours: {ex.Message}");
            }

            // A missing document and an error both end here with an empty dictionary.
            return new Dictionary<string, object?>(); // Return empty dictionary as fallback
        }

        // Equivalent to JS: fetch_record_week_rack
        public List<Dictionary<string, object?>> FetchRecordWeekRack(string sunday, string nextSunday, string branchId)
        {
            var listData = new List<Dictionary<string, object?>>();

            try
            {
                DateTime parsedSunday = DateTime.Parse(sunday);
                DateTime parsedNextSunday = DateTime.Parse(nextSunday);

                // The search window runs from two weeks before sunday to two weeks after
                // nextSunday. Example: 2024-03-17 and 2024-03-24 give 2024-03-03 to 2024-04-07. A
                // bad date throws and the method returns an empty list.
                string backward = parsedSunday.AddDays(-14).ToString("yyyy-MM-dd");
                string forward = parsedNextSunday.AddDays(14).ToString("yyyy-MM-dd");

                string dbName = AppConstants.DATABASE_NAME;

                // The window dates are inserted into the SQL as quoted literals, and only the
                // branch id is a parameter. Filtering uses the invoice due_date, while both
                // invoice-level and service-level due fields are returned.
                string sql = $@"
                SELECT 
                inv.due_time AS due_time,
                inv.due_date AS due_date,
                inv.prod_date AS prod_date,
                ins.due_time AS s_due_time,
                ins.due_date AS s_due_date,
                ins.prod_due_date AS s_prod_date,
                ins.total_bill AS service_total,
                ins.express
                FROM {dbName} AS inv
                UNNEST inv.invoice_services AS ins
                WHERE inv.type = 'invoice'
                AND inv.due_date BETWEEN '{backward}' AND '{forward}'
                AND ins.service_id != '11'
                AND ins.service_id != '12'
                AND inv.store_id = $branchId
                AND ins.working_status = 'rack'";

                using (IQuery q = _collection.CreateQuery(sql))
                {
                    var parameters = new Parameters();
                    parameters.SetString("branchId", branchId);
                    q.Parameters = parameters;

                    IResultSet rs = q.Execute();
                    foreach (var row in rs)
                    {
                        // Each row is one racked service, so one invoice can contribute several
                        // rows.
                        listData.Add(row.ToDictionary());
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Error in FetchRecordWeekRack: {ex.Message}");
            }

            return listData;
        }

        // Equivalent to JS: create_schedule
        public string CreateSchedule(string schedule, string projSchedule, string weekEndDate, string branchId)
        {
            // Values deserialized into object? come out as JsonElement, which is why each field
            // below is cast and read with GetString or GetDouble.
            var serializeOptions = new JsonSerializerOptions
            {
                PropertyNameCaseInsensitive = true
            };

            // Malformed JSON throws here, before the try block, so that exception reaches the
            // caller instead of becoming "failed".
            List<Dictionary<string, object?>>? schedules = JsonSerializer.Deserialize<List<Dictionary<string, object?>>>(schedule, serializeOptions);
            Dictionary<string, object?>? projSchedules = JsonSerializer.Deserialize<Dictionary<string, object?>>(projSchedule, serializeOptions);

            // An empty schedule list or a JSON null returns "failed" without writing anything.
            if (schedules == null || schedules.Count == 0 || projSchedules == null)
            {
                return "failed";
            }

            try
            {
                string scheduleId = GenerateScheduleId(branchId, weekEndDate);
                // The creation date is the local date at save time, and updated_date starts equal
                // to it.
                string createdDate = DateTime.Now.ToString("yyyy-MM-dd");

                // Prepare Projected Sales Document
                var projDoc = new MutableDocument($"week_percentage_{scheduleId}");
                projDoc.SetString("week_percentage_id", scheduleId);
                projDoc.SetString("branch_for_id", branchId);
                projDoc.SetString("branch_id", branchId);
                projDoc.SetString("created_date", createdDate);
                projDoc.SetString("updated_date", createdDate);
                projDoc.SetString("type", "week_percentage");
                // Any missing key, null value or wrong JSON kind throws inside the try. The result
                // is "failed", and nothing is saved because both saves come after all the fields
                // are read.
                projDoc.SetString("week_no", ((JsonElement)projSchedules["weekNo"]!).GetString());
                projDoc.SetString("week_date", ((JsonElement)projSchedules["weekDate"]!).GetString());

                string[] days = { "sunday", "monday", "tuesday", "wednesday", "thursday", "friday", "saturday" };
                foreach (string day in days)
                {
                    // Each day needs two numeric entries in the projection JSON, for example
                    // "monday" and "mondayForeCast". A numeric value sent as a string would throw.
                    projDoc.SetDouble(day, ((JsonElement)projSchedules[day]!).GetDouble());
                    projDoc.SetDouble($"{day}_fore_cast", ((JsonElement)projSchedules[$"{day}ForeCast"]!).GetDouble());
                }
                projDoc.SetDouble("rush_capacity", ((JsonElement)projSchedules["rushCapacity"]!).GetDouble());

                // Prepare Employee Schedule Document List
                var scheduleDoc = new MutableDocument($"employee_schedule_{scheduleId}");
                scheduleDoc.SetString("id", scheduleId);
                scheduleDoc.SetString("branch_id", branchId);
                scheduleDoc.SetString("created_date", createdDate);
                scheduleDoc.SetString("type", "employee_schedule");

                var scheduleArray = new MutableArrayObject();
                // counter_id numbers the entries from 0 in the order they appear in the input
                // list.
                int counterId = 0;

                foreach (var item in schedules)
                {
                    var scheduleEntry = new MutableDictionaryObject();
                    scheduleEntry.SetInt("counter_id", counterId++);
                    scheduleEntry.SetString("branch_id", ((JsonElement)item["branchId"]!).GetString());
                    scheduleEntry.SetString("employee_id", ((JsonElement)item["employeeId"]!).GetString());
                    scheduleEntry.SetString("time_in", ((JsonElement)item["timeIn"]!).GetString());
                    scheduleEntry.SetString("time_out", ((JsonElement)item["timeOut"]!).GetString());
                    scheduleEntry.SetString("capacity_chk", ((JsonElement)item["capacityChk"]!).GetString());
                    scheduleEntry.SetString("br_manager_id", ((JsonElement)item["brManagerId"]!).GetString());
                    scheduleEntry.SetDouble("employee_magic", ((JsonElement)item["employeeMagic"]!).GetDouble());

                    string shiftDate = ((JsonElement)item["shiftDate"]!).GetString()!;
                    // Example: a shift on 2024-03-20 is stored with shift_week "12". Each entry
                    // gets its own week from its shift date, not from weekEndDate.
                    int weekNo = CultureInfo.InvariantCulture.Calendar.GetWeekOfYear(DateTime.Parse(shiftDate), CalendarWeekRule.FirstFourDayWeek, DayOfWeek.Monday);

                    scheduleEntry.SetString("shift_week", weekNo.ToString());
                    scheduleEntry.SetString("shift_date", shiftDate);
                    scheduleEntry.SetString("notes", ((JsonElement)item["notes"]!).GetString());
                    scheduleEntry.SetString("paycode", ((JsonElement)item["paycode"]!).GetString());
                    scheduleEntry.SetString("send_mail", ((JsonElement)item["sendMail"]!).GetString());
                    scheduleEntry.SetString("break_timings", ((JsonElement)item["breakTimings"]!).GetString());
                    scheduleEntry.SetString("employee_branch_1", ((JsonElement)item["employeeBranch1"]!).GetString());
                    scheduleEntry.SetString("employee_branch_2", ((JsonElement)item["employeeBranch2"]!).GetString());
                    scheduleEntry.SetString("employee_branch_3", ((JsonElement)item["employeeBranch3"]!).GetString());
                    scheduleEntry.SetString("employee_first_name", ((JsonElement)item["employeeFirstName"]!).GetString());
                    scheduleEntry.SetDouble("employee_hourly_rate", ((JsonElement)item["employeeHourlyRate"]!).GetDouble());
                    scheduleEntry.SetString("employee_job_class", ((JsonElement)item["employeeJobClass"]!).GetString());
                    scheduleEntry.SetString("employee_last_name", ((JsonElement)item["employeeLastName"]!).GetString());

                    scheduleArray.AddDictionary(scheduleEntry);
                }

                // The whole list is stored in one document, so saving a week again replaces all of
                // its entries instead of merging them.
                scheduleDoc.SetArray("schedule_list", scheduleArray);

                // A new document saved under an existing id replaces that document. The projection
                // is saved first, so if the second save fails the method returns "failed" while
                // the projection stays written.
                _collection.Save(projDoc);
                _collection.Save(scheduleDoc);

                // The returned id is the same one GetProjectedSales later derives from the same
                // branch and week date.
                return scheduleId;
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Error saving schedule: {ex.Message}");
                return "failed";
            }
        }
    }
}
