using Couchbase.Lite;
using Couchbase.Lite.Query;
using GalvoLin.Modules;
using LanlenorDbService.Modules;
using System;
using System.Globalization;
using System.Text.Json;
using System.Collections.Generic;
using System.Linq;

namespace GalvoLin.Repositories
{
    /// <summary>
    /// Each instance holds one collection handle, and every method below reads or writes through
    /// it.
    /// </summary>
    public class CheckInRepo
    {
        /// <summary>
        /// Set once in the constructor from the database's default collection. All document
        /// lookups, queries and the invoice save use it.
        /// </summary>
        private readonly Collection _collection;

        /// <summary>
        /// Asks the module for its database and keeps only the default collection. Nothing else
        /// from the module is kept.
        /// </summary>
        public CheckInRepo(DatabaseModule databaseModule)
        {
            var database = databaseModule.GetDatabase();
            _collection = database.GetDefaultCollection();
        }

        /// <summary>
        /// Returns every document with type 'category', status 'Active' and a category_type equal
        /// to the argument, one string-keyed dictionary per result row. It returns an empty list
        /// when nothing matches.
        /// </summary>
        public List<Dictionary<string, object>> CategoryList(string type)
        {
            string databaseName = AppConstants.DATABASE_NAME;

            // The database name is spliced into the FROM clause as the data source. The caller's
            // type is not spliced in; it is bound as $categoryType.
            string sql = $@"
            SELECT c.*
            FROM {databaseName} AS c
            WHERE
            c.type = 'category' 
            AND c.category_type = $categoryType 
            AND c.status = 'Active'";

            using (var query = this._collection.CreateQuery(sql))
            {
                query.Parameters = new Parameters().SetString("categoryType", type);
                var rows = query.Execute();
                // Each Result becomes a dictionary and is then copied into a Dictionary<string,
                // object>. The null-forgiving operator only changes the compile-time type, so a
                // property stored as JSON null still arrives as a null value.
                var results = rows?.Select(result => result.ToDictionary().ToDictionary(kvp => kvp.Key, kvp => kvp.Value!)).ToList();
                // Falls back to an empty list only when the result set itself is null. A query
                // with zero matches already yields an empty list from Select.
                return results ?? new List<Dictionary<string, object>> { };
            }
        }

        /// <summary>
        /// Lists all active department documents ordered by their priority property, lowest first.
        /// It takes no parameters, and query errors reach the caller.
        /// </summary>
        public List<Dictionary<string, object>> DeptList()
        {
            string databaseName = AppConstants.DATABASE_NAME;

            string sql = $@"
            SELECT d.*
            FROM {databaseName} AS d
            WHERE d.type = 'department' 
            AND d.status = 'Active'  ORDER BY d.priority ASC
            ";

            using (var query = this._collection.CreateQuery(sql))
            {
                var rows = query.Execute();
                var results = rows?.Select(result => result.ToDictionary().ToDictionary(kvp => kvp.Key, kvp => kvp.Value!)).ToList();
                return results ?? new List<Dictionary<string, object>> { };
            }
        }

        /// <summary>
        /// Lists the active schedules that name the given branch in their schedule_branches array.
        /// Each row holds only the schedule id and its name.
        /// </summary>
        public List<Dictionary<string, object>> SchList(string activeBranchId)
        {
            string databaseName = AppConstants.DATABASE_NAME;

            // UNNEST yields one row per array entry, so a schedule listing the same branch twice
            // would produce two rows. GROUP BY schedule.id folds them back into one. Because
            // schedule_name is not grouped it has to be aggregated, and MIN simply takes the one
            // name per group.
            string sql = $@"
            SELECT schedule.id,  MIN(schedule.schedule_name) AS schedule_name
            FROM {databaseName} AS schedule
            UNNEST schedule.schedule_branches AS sb
            WHERE schedule.type = 'schedule'
            AND sb.branch_id = $activeBranchId
            AND schedule.status = 'Active' GROUP BY schedule.id";

            using (var query = this._collection.CreateQuery(sql))
            {
                query.Parameters = new Parameters().SetString("activeBranchId", activeBranchId);
                var rows = query.Execute();
                var results = rows?.Select(result => result.ToDictionary().ToDictionary(kvp => kvp.Key, kvp => kvp.Value!)).ToList();
                return results ?? new List<Dictionary<string, object>> { };
            }
        }

        /// <summary>
        /// Returns the Sunday-to-Saturday week of the given ISO week of today's ISO week-numbering
        /// year (which differs from the calendar year around New Year) and the week after it, as
        /// yyyy-MM-dd strings.
        /// </summary>
        public Dictionary<string, string> FetchTheWeekDates(int weekNo)
        {
            // Keys are the weekday names for the first seven dates and "next_" plus the weekday
            // for the following seven, which makes 14 consecutive dates in all.
            Dictionary<string, string> result = new Dictionary<string, string>();

            // The year comes from the local clock and is the ISO week-numbering year. Near New
            // Year this can differ by one from DateTime.Now.Year.
            int year = ISOWeek.GetYear(DateTime.Now);

            // ISOWeek.ToDateTime throws ArgumentOutOfRangeException when weekNo is below 1 or
            // above the number of ISO weeks (52 or 53) in that year, and this method does not
            // catch it.
            DateTime firstMonday = ISOWeek.ToDateTime(year, weekNo, DayOfWeek.Monday);
            // The returned week starts on the Sunday just before the ISO week's Monday, so
            // "sunday" falls in the previous ISO week.
            DateTime firstSunday = firstMonday.AddDays(-1);

            result["sunday"] = firstSunday.ToString("yyyy-MM-dd");
            DateTime current = firstSunday;
            // Each assignment first moves current one day forward and then formats it, so the
            // dates run Sunday+1 through Sunday+6 in order. Changing the order of these lines
            // would shift every key.
            result["monday"] = (current = current.AddDays(1)).ToString("yyyy-MM-dd");
            result["tuesday"] = (current = current.AddDays(1)).ToString("yyyy-MM-dd");
            result["wednesday"] = (current = current.AddDays(1)).ToString("yyyy-MM-dd");
            result["thursday"] = (current = current.AddDays(1)).ToString("yyyy-MM-dd");
            result["friday"] = (current = current.AddDays(1)).ToString("yyyy-MM-dd");
            result["saturday"] = (current = current.AddDays(1)).ToString("yyyy-MM-dd");

            // Keeps advancing from Saturday, so next_sunday is the seventh day after the first
            // Sunday and next_saturday the thirteenth.
            result["next_sunday"] = (current = current.AddDays(1)).ToString("yyyy-MM-dd");
            result["next_monday"] = (current = current.AddDays(1)).ToString("yyyy-MM-dd");
            result["next_tuesday"] = (current = current.AddDays(1)).ToString("yyyy-MM-dd");
            result["next_wednesday"] = (current = current.AddDays(1)).ToString("yyyy-MM-dd");
            result["next_thursday"] = (current = current.AddDays(1)).ToString("yyyy-MM-dd");
            result["next_friday"] = (current = current.AddDays(1)).ToString("yyyy-MM-dd");
            result["next_saturday"] = (current = current.AddDays(1)).ToString("yyyy-MM-dd");
            return result;
        }

        /// <summary>
        /// Builds a two-entry tax list from the branch document with id "branch_" + branchId. It
        /// returns an empty list when the document does not exist or anything throws.
        /// </summary>
        public List<Dictionary<string, object>> GetBranchTaxes(string branchId)
        {

            try
            {
                // Branch documents are addressed directly by id with this prefix;
                // GetScheduleDefault uses the same convention.
                string docId = $"branch_{branchId}";
                Document? branchDoc = this._collection.GetDocument(docId);

                if (branchDoc == null)
                {
                    return new List<Dictionary<string, object>> { };
                }

                // Convert the document to a dictionary
                Dictionary<string, object?> docData = branchDoc.ToDictionary();

                // Extract values from the dictionary
                string taxCriteria1 = docData.ContainsKey("tax_criteria_1") ? docData["tax_criteria_1"]?.ToString() ?? "" : "";
                double taxValue1 = docData.ContainsKey("tax_value_1") ? Convert.ToDouble(docData["tax_value_1"]) : 0.0;
                string taxCriteria2 = docData.ContainsKey("tax_criteria_2") ? docData["tax_criteria_2"]?.ToString() ?? "" : "";
                double taxValue2 = docData.ContainsKey("tax_value_2") ? Convert.ToDouble(docData["tax_value_2"]) : 0.0;


                // The list always has exactly two entries, even when both criteria are missing;
                // such entries carry an empty name and a value of 0.0. taxAmt is always the int 0
                // here, not a double.
                List<Dictionary<string, object>> taxes = new List<Dictionary<string, object>>
                {
                    new Dictionary<string, object>
                    {
                        { "taxName", taxCriteria1 },
                        { "taxValue", taxValue1 },
                        { "taxAmt", 0 }
                    },
                    new Dictionary<string, object>
                    {
                        { "taxName", taxCriteria2 },
                        { "taxValue", taxValue2 },
                        { "taxAmt", 0 }
                    }
                };
                return taxes;
            }
            catch (Exception ex)
            {
                // Any failure is logged with its message only, and the caller gets an empty list,
                // the same result as a missing branch.
                Console.WriteLine("Error in : " + ex.Message);
                return new List<Dictionary<string, object>> { };
            }
        }

        /// <summary>
        /// Reads default_schedule from the branch document. Results: "failed" if the document is
        /// missing; "" if the key is absent; "failed" if the key is present but null; "" on any
        /// exception; otherwise the stored value as text.
        /// </summary>
        public string GetScheduleDefault(string branchId)
        {
            try
            {
                string docId = $"branch_{branchId}";
                Document? branchDoc = this._collection.GetDocument(docId);

                if (branchDoc == null)
                {
                    return "failed";
                }
                
                Dictionary<string, object?> docData = branchDoc.ToDictionary();
                // Example: {"default_schedule": null} gives "failed" through the ?? branch, while
                // a document with no such key gives "" through the outer conditional.
                string defaultSchedule = docData.ContainsKey("default_schedule") ? docData["default_schedule"]?.ToString() ?? "failed" : "";
                
                
                return defaultSchedule;
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error in : " + ex.Message);
                return "";
            }
        }

        /// <summary>
        /// Returns the schedule_pricelist array from the document "schedule_" + scheduleId. A
        /// missing document, a missing key, a value of any other shape or an exception all give an
        /// empty list.
        /// </summary>
        public List<object> GetSingleSchedule(string scheduleId)
        {
            try
            {
                string docId = $"schedule_{scheduleId}";
                Document? scheduleDoc = this._collection.GetDocument(docId);

                if (scheduleDoc == null)
                {
                    return new List<object>();
                }

                Dictionary<string, object?> docData = scheduleDoc.ToDictionary();

                // Extract and return schedule_pricelist
                if (docData.TryGetValue("schedule_pricelist", out var priceListObj) && priceListObj is List<object> priceList)
                {   
                    return priceList;
                }
                else
                {
                    return new List<object>();
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error in : " + ex.Message);
                return new List<object>();
            }
        }
        /// <summary>
        /// Returns every property of the document "customer_" + customerId as a dictionary. It
        /// returns null when the document is missing or a read throws, so callers must check for
        /// null.
        /// </summary>
        public Dictionary<string, object>? GetSingleCustomer(string customerId)
        {
            try
            {
                string docId = $"customer_{customerId}";
                Document? customerDoc = this._collection.GetDocument(docId);

                if (customerDoc == null)
                {
                    return null;
                }
                var customerData = customerDoc.ToDictionary();
                return customerData;
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error in : " + ex.Message);
                return null;
            }
        }
        
        /// <summary>
        /// Counts the documents with type 'invoice' whose cus_id equals customerId. Any failure,
        /// and any count that cannot be read, gives 0.
        /// </summary>
        public int GetInvoiceCountForCustomer(string customerId)
        {
            try
            {
                string databaseName = AppConstants.DATABASE_NAME;

                string sql = $@"
                SELECT COUNT(*) AS total
                FROM {databaseName}
                WHERE cus_id = $customerId AND type = 'invoice'";

                using (var query = this._collection.CreateQuery(sql))
                {
                    query.Parameters = new Parameters().SetString("customerId", customerId);
                    var rows = query.Execute();
                    var result = rows?.FirstOrDefault();
                    if (result != null)
                    {
                        var data = result.ToDictionary();
                        if (data.TryGetValue("total", out var totalObj))
                        {
                            // Couchbase will return Int64 type
                            if (int.TryParse(totalObj?.ToString(), out int totalInt))
                            {
                                return totalInt;
                            }
                        }
                    }
                    return 0;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error in GetInvoiceCountForCustomer: " + ex.Message);
                return 0;
            }
        }
        /// <summary>
        /// Finds the customer's newest invoice date and returns it as dd-MM-yyyy. It returns ""
        /// when the customer has no invoices or the date cannot be parsed.
        /// </summary>
        public string LastVisitDate(string customerId)
        {
            try
            {
                string databaseName = AppConstants.DATABASE_NAME;

                // ORDER BY compares the stored date strings, which matches date order for the
                // yyyy-MM-dd form that createReceipt writes. LIMIT 1 keeps only the newest.
                string sql = $@"
                SELECT date
                FROM {databaseName}
                WHERE cus_id = $customerId
                AND type = 'invoice'
                ORDER BY date DESC
                LIMIT 1";

                using (var query = this._collection.CreateQuery(sql))
                {
                    query.Parameters = new Parameters().SetString("customerId", customerId);
                    var rows = query.Execute();
                    var result = rows?.FirstOrDefault();

                    if (result != null)
                    {
                        var data = result.ToDictionary();
                        if (data.TryGetValue("date", out var dateObj) && dateObj != null)
                        {
                            // DateTime.TryParse uses the current culture. The stored value is
                            // reformatted from yyyy-MM-dd to dd-MM-yyyy for display.
                            if (DateTime.TryParse(dateObj.ToString(), out DateTime parsedDate))
                            {
                                return parsedDate.ToString("dd-MM-yyyy");
                            }
                        }
                    }

                    return "";
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error in LastVisitDate: " + ex.Message);
                return "";
            }
        }

        /// <summary>
        /// Counts the customer's invoices dated on or after 1 January of the current local year.
        /// </summary>
        public int GetYTDVisits(string customerId)
        {
            try
            {
                string databaseName = AppConstants.DATABASE_NAME;
                DateTime now = DateTime.Now;
                int currentYear = now.Year;
                // The bound is text such as "<year>-01-01" and is compared with the stored date
                // string. Any invoice date of this year or later passes, including dates after
                // today.
                string startOfYear = $"{currentYear}-01-01";
                string sql = $@"
                SELECT COUNT(*) AS total
                FROM {databaseName}
                WHERE cus_id = $customerId
                AND date >= '{startOfYear}'
                AND type = 'invoice'";

                using (var query = this._collection.CreateQuery(sql))
                {
                    query.Parameters = new Parameters().SetString("customerId", customerId);
                    var rows = query.Execute();
                    var result = rows?.FirstOrDefault();

                    if (result != null)
                    {
                        var data = result.ToDictionary();
                        if (data.TryGetValue("total", out var totalObj))
                        {
                            // Same text-then-int parsing as GetInvoiceCountForCustomer: an
                            // unreadable or oversized count gives 0.
                            if (int.TryParse(totalObj?.ToString(), out int ytdCount))
                            {
                                return ytdCount;
                            }
                        }
                    }
                    return 0;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error in GetYTDVisits: " + ex.Message);
                return 0;
            }
        }

        /// <summary>
        /// Returns customer_id and customer_reviews for customer documents whose customer_id
        /// property matches. This matches on a property, not on the "customer_" document id. Query
        /// errors reach the caller.
        /// </summary>
        public List<Dictionary<string, object>> GetCustomerReviews(string customerId)
        {
            string databaseName = AppConstants.DATABASE_NAME;
            string sql = $@"
            SELECT customer.customer_id, customer.customer_reviews
            FROM {databaseName} AS customer
            WHERE customer.customer_id = $customerId
            AND customer.type = 'customer'";
            using (var query = this._collection.CreateQuery(sql))
            {
                query.Parameters = new Parameters().SetString("customerId", customerId);
                var rows = query.Execute();
                var results = rows?.Select(result => result.ToDictionary().ToDictionary(kvp => kvp.Key, kvp => kvp.Value!)).ToList();
                return results ?? new List<Dictionary<string, object>> { };
            }
        }
        /// <summary>
        /// Works out the outstanding balance as the sum of total_bill minus the sum of total_paid
        /// over all of the customer's invoices, rounded to 2 decimals.
        /// </summary>
        public double GetCustomerTotalDues(string customerId)
        {
            string databaseName = AppConstants.DATABASE_NAME;
            double totalDue = 0;
            string sql = $@"
            SELECT SUM(total_bill) AS total_bill, SUM(total_paid) AS total_paid
            FROM {databaseName}
            WHERE cus_id = $customerId AND type = 'invoice'";
            try
            {
                using (var query = this._collection.CreateQuery(sql))
                {
                    query.Parameters = new Parameters().SetString("customerId", customerId);
                    var rows = query.Execute();
                    var result = rows?.FirstOrDefault();
                    if (result != null)
                    {
                        var data = result.ToDictionary();
                        // Both sums must arrive as double or long. A whole-number sum can come
                        // back as a long, which is why both types are accepted. A null or missing
                        // sum, or any other type, leaves totalDue at 0.
                        if (data.TryGetValue("total_bill", out var billObj) &&
                            data.TryGetValue("total_paid", out var paidObj) &&
                            billObj is double or long && paidObj is double or long)
                        {
                            // Example: bills of 120.5 and 80 with payments of 150 give 200.5 - 150
                            // = 50.5.
                            totalDue = Convert.ToDouble(billObj) - Convert.ToDouble(paidObj);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error calculating total dues: " + ex.Message);
            }
            // Math.Round with no mode rounds midpoints to even. Errors reach this line too, after
            // logging, and return 0.
            return Math.Round(totalDue, 2);
        }

        /// <summary>
        /// Same bill-minus-paid balance as GetCustomerTotalDues, but counting only invoices dated
        /// before the 30-day cutoff. This gives the part of the balance that is older than 30 days.
        /// </summary>
        public double GetCustomerLastDues(string customerId)
        {
            string databaseName = AppConstants.DATABASE_NAME;
            double lastDue = 0.0;
            // Get date that is 30 days before today
            var thirtyDaysAgo = DateTime.UtcNow.AddDays(-30).ToString("yyyy-MM-dd");
            // The cutoff is embedded as a yyyy-MM-dd literal and compared with the stored date
            // string. Strict less-than leaves out invoices dated exactly on the cutoff day.
            string sql = $@"
            SELECT SUM(total_bill) AS total_bill, SUM(total_paid) AS total_paid
            FROM {databaseName}
            WHERE cus_id = $customerId 
            AND date < '{thirtyDaysAgo}'
            AND type = 'invoice'";
            try
            {
                using (var query = this._collection.CreateQuery(sql))
                {
                    query.Parameters = new Parameters().SetString("customerId", customerId);
                    var rows = query.Execute();
                    var result = rows?.FirstOrDefault();
                    if (result != null)
                    {
                        var data = result.ToDictionary();
                        if (data.TryGetValue("total_bill", out var billObj) &&
                            data.TryGetValue("total_paid", out var paidObj) &&
                            billObj is double or long && paidObj is double or long)
                        {
                            lastDue = Convert.ToDouble(billObj) - Convert.ToDouble(paidObj);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error retrieving customer last dues: " + ex.Message);
            }
            return Math.Round(lastDue, 2);
        }
        /// <summary>
        /// Returns the customer's lifetime billed amount, which is the sum of total_bill over their
        /// invoices, rounded to 2 decimals. Errors are logged and give 0.
        /// </summary>
        public double GetTotalServiceAmount(string customerId)
        {
            string databaseName = AppConstants.DATABASE_NAME;
            double totalAmount = 0;
            string sql = $@"
            SELECT SUM(total_bill) AS total_bill
            FROM {databaseName}
            WHERE cus_id = $customerId
            AND type = 'invoice'";
            try
            {
                using (var query = this._collection.CreateQuery(sql))
                {
                    query.Parameters = new Parameters().SetString("customerId", customerId);
                    var rows = query.Execute();
                    var result = rows?.FirstOrDefault();
                    if (result != null)
                    {
                        var data = result.ToDictionary();
                        // Only a number sum is used (a whole-number sum comes back as a long);
                        // otherwise the amount stays 0.
                        if (data.TryGetValue("total_bill", out var billObj) &&
                            billObj is double or long)
                        {
                            totalAmount = Convert.ToDouble(billObj);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error getting total service amount: " + ex.Message);
            }
            return Math.Round(totalAmount, 2);
        }
        /// <summary>
        /// Ranks the services the customer has been billed for by the sum of the per-service
        /// total_bill lines across all their invoices, and returns at most three rows, each holding
        /// total_bill and name. Query errors reach the caller.
        /// </summary>
        public List<Dictionary<string, object>> GetTopUsedCustomerServices(string customerId)
        {
            string databaseName = AppConstants.DATABASE_NAME;
            // Group by service and sum total_bill, order descending, limit 3
            string sql = $@"
            SELECT SUM(ins.total_bill) AS total_bill, MIN(service.name) AS name
            FROM {databaseName} AS invoice
            UNNEST invoice.invoice_services AS ins
            LEFT JOIN {databaseName} AS service ON ins.service_id = service.id AND service.type = 'service'
            WHERE invoice.type = 'invoice' AND invoice.cus_id = $customerId
            GROUP BY service.id";
            using (var query = this._collection.CreateQuery(sql))
            {
                query.Parameters = new Parameters().SetString("customerId", customerId);
                var rows = query.Execute();
                var results = rows?.Select(result => result.ToDictionary().ToDictionary(kvp => kvp.Key, kvp => kvp.Value!)).ToList();
                // Sorting and the top-three cut happen here in memory, after all groups are
                // fetched. A null sum sorts as 0, and Convert.ToDecimal throws if a sum is not
                // numeric.
                var topServices = results?.OrderByDescending(x => Convert.ToDecimal(x["total_bill"] ?? 0)).Take(3).ToList();
                return topServices ?? new List<Dictionary<string, object>> { };
            }
        }


        /// <summary>
        /// Builds the next invoice id for a branch, POS and company in the current year. The id is
        /// the branch id left-padded to at least 4 digits, then the two-digit year, then the POS
        /// id, then a 7-digit serial.
        /// </summary>
        public string GenerateInvoiceId(string branchId, string posId, string companyId)
        {
            string databaseName = AppConstants.DATABASE_NAME;

            var now = DateTime.Now;
            // The year bounds use the local clock and are compared as yyyy-MM-dd strings with the
            // stored invoice dates.
            string yearStart = new DateTime(now.Year, 1, 1).ToString("yyyy-MM-dd");
            string yearEnd = new DateTime(now.Year, 12, 31).ToString("yyyy-MM-dd");

            // PadLeft only adds zeros, so "12" becomes "0012" while "12345" stays 5 characters and
            // lengthens the prefix.
            string branchCode = branchId.PadLeft(4, '0');
            string branchTransCode = now.ToString("yy");
            // Empty ids are replaced before they are used both in the prefix and as query
            // parameters, so lookups and generated ids agree.
            posId = string.IsNullOrEmpty(posId) ? "0" : posId;
            companyId = string.IsNullOrEmpty(companyId) ? "0" : companyId;

            string prefix = branchCode + branchTransCode + posId;
            // Example: branch "12" and POS "3" give prefix "0012YY3" (7 characters, where YY is
            // the year). PadRight fills it to 14 with seven zeros, so serial 0000000 is used when
            // no earlier invoice is found.
            string defaultId = prefix.PadRight(14, '0');

            // ORDER BY id DESC compares ids as strings. Within one branch, POS and year they share
            // the same prefix and the fixed 7-digit serial, so the first row is the highest
            // serial.
            string sql = $@"
            SELECT id, date FROM {databaseName}
            WHERE store_id = $branchId
            AND date BETWEEN '{yearStart}' AND '{yearEnd}'
            AND pos_id = $posId
            AND company_id = $companyId
            AND type = 'invoice'
            ORDER BY id DESC
            LIMIT 1";

            try
            {
                using (var query = this._collection.CreateQuery(sql))
                {
                    query.Parameters = new Parameters()
                        .SetString("branchId", branchId)
                        .SetString("posId", posId)
                        .SetString("companyId", companyId);
                    var rows = query.Execute();
                    var firstRow = rows.FirstOrDefault();

                    if (firstRow != null && firstRow.GetString("id") != null)
                    {

                        string lastId = firstRow.GetString("id") ?? "";

                        // Ids shorter than seven characters, or whose last seven characters are
                        // not digits, fall through to defaultId.
                        if (!string.IsNullOrEmpty(lastId) && lastId.Length >= 7)
                        {
                            string lastSeven = lastId.Substring(lastId.Length - 7);

                            // Example: last id "0012YY30000041" has the tail "0000041", which
                            // parses to 41. The next serial is 42, padded to "0000042".
                            if (int.TryParse(lastSeven, out int lastSerial))
                            {
                                lastSerial += 1;
                                string nextSerial = lastSerial.ToString().PadLeft(7, '0');
                                // The new id is rebuilt from the current prefix; only the serial
                                // is taken from the stored id.
                                return prefix + nextSerial;
                            }
                        }
                    }

                    // fallback
                    return defaultId;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error generating invoice ID: " + ex.Message);
                // A failing query also yields defaultId, the serial-zero id for this prefix.
                return defaultId;
            }
        }

        /// <summary>
        /// Parses a JSON receipt, builds one invoice document with nested service, process,
        /// payment, waiver and transaction arrays, saves it, and returns its document id. Nothing
        /// catches exceptions here, so any missing key, wrong JSON kind or bad JSON throws before
        /// Save and no document is written.
        /// </summary>
        public string createReceipt(string receipt, string branchId, string mallName){

            var options = new JsonSerializerOptions { PropertyNameCaseInsensitive = true };
            // With a target of Dictionary<string, object>, each value is a boxed JsonElement,
            // which is why numbers are read below by casting to JsonElement. Invalid JSON throws
            // JsonException.
            var receiptDict = JsonSerializer.Deserialize<Dictionary<string, object>>(receipt, options);

            if (receiptDict == null)
            {
                // Reached when the input is the JSON literal null, which deserializes to a null
                // dictionary.
                throw new Exception("Invalid receipt input");
            }

            string timestamp = DateTime.Now.ToString("yyMMddHHmmssfff"); // millisecond precision
            // The company is passed as "1" and the POS as AppConstants.POS_ID, the same values
            // written to company_id and pos_id below. Together with store_id and a yyyy-MM-dd
            // date, the saved invoice matches GenerateInvoiceId's next query and its serial is
            // continued.
            string invoiceId = GenerateInvoiceId(branchId,AppConstants.POS_ID,"1");
            string documentId = $"invoice_" + invoiceId;
            // Date and time are read from the local clock in separate calls. The date format is
            // the same yyyy-MM-dd string that every date query in this class compares against.
            string date = DateTime.Now.ToString("yyyy-MM-dd"); // Couchbase likes ISO8601
            string time = DateTime.Now.ToString("HH:mm:ss");

            var mutableInvoice = new MutableDocument(documentId);
            mutableInvoice.SetString("id", invoiceId);
            mutableInvoice.SetString("date", date);
            mutableInvoice.SetString("time_entrance", time);
            // Each indexer lookup throws KeyNotFoundException if the receipt lacks that exact
            // camelCase key. ToString on a JsonElement gives a string's value without quotes and
            // the raw text for other kinds.
            mutableInvoice.SetString("due_date", receiptDict["dueDate"].ToString());
            mutableInvoice.SetString("prod_date", receiptDict["prodDate"].ToString());
            mutableInvoice.SetString("due_time", receiptDict["dueTime"].ToString());
            mutableInvoice.SetString("canada_exempt", receiptDict["canadaExempt"].ToString());
            mutableInvoice.SetString("province_exempt", receiptDict["provinceExempt"].ToString());
            mutableInvoice.SetString("exempt1", receiptDict["exempt1"].ToString());
            mutableInvoice.SetString("exempt2", receiptDict["exempt2"].ToString());
            // The cast and GetDouble require a JSON number. A quoted number such as "5" throws
            // InvalidOperationException.
            mutableInvoice.SetDouble("discount", ((JsonElement)receiptDict["discount"]).GetDouble());
            mutableInvoice.SetString("discount_name", receiptDict["discountName"].ToString());
            mutableInvoice.SetString("discount_method", receiptDict["discountMethod"].ToString());
            mutableInvoice.SetString("discount_id", receiptDict["discountId"].ToString());
            mutableInvoice.SetString("description", receiptDict["description"].ToString());
            mutableInvoice.SetString("cus_id", receiptDict["cusId"].ToString());
            mutableInvoice.SetString("customer", receiptDict["customer"].ToString());
            mutableInvoice.SetString("customer_tel", receiptDict["customerTel"].ToString());
            mutableInvoice.SetString("customer_email", receiptDict["customerEmail"].ToString());
            mutableInvoice.SetString("tax_code", receiptDict["taxCode"].ToString());
            mutableInvoice.SetString("employee_name", receiptDict["employeeName"].ToString());
            // branch_code and store_id both take branchId. The contact and rating fields that
            // follow are fixed literals, not values from the receipt.
            mutableInvoice.SetString("branch_code", branchId);
            mutableInvoice.SetString("telephone", "1234567890");
            mutableInvoice.SetString("branch_name", mallName);          
            mutableInvoice.SetString("tax_no", "TX123456");            
            mutableInvoice.SetString("address", "123 Main St");
            mutableInvoice.SetString("postal_code", "12345");
            mutableInvoice.SetString("rating_desc", "Excellent");
            mutableInvoice.SetString("rating_link", "http://rating.link");
            mutableInvoice.SetDouble("customer_needles", ((JsonElement)receiptDict["customerNeedles"]).GetDouble());
            mutableInvoice.SetDouble("current_needles", ((JsonElement)receiptDict["currentNeedles"]).GetDouble());
            mutableInvoice.SetDouble("sub_total", ((JsonElement)receiptDict["subTotal"]).GetDouble());
            mutableInvoice.SetDouble("total_after_disc", ((JsonElement)receiptDict["totalAfterDisc"]).GetDouble());
            mutableInvoice.SetDouble("total_bill", ((JsonElement)receiptDict["totalBill"]).GetDouble());
            mutableInvoice.SetDouble("total_paid", ((JsonElement)receiptDict["totalPaid"]).GetDouble());
            mutableInvoice.SetDouble("total_discount", ((JsonElement)receiptDict["totalDiscount"]).GetDouble());
            mutableInvoice.SetDouble("total_express", ((JsonElement)receiptDict["totalExpress"]).GetDouble());
            // GetInt16 throws FormatException when the number is not an integer or lies outside
            // -32768..32767. For example, a totalQty of 40000 throws.
            mutableInvoice.SetInt("total_qty", (int)((JsonElement)receiptDict["totalQty"]).GetInt16());
            mutableInvoice.SetString("store_id", branchId);
            mutableInvoice.SetString("employee_id", receiptDict["employeeId"].ToString());
            mutableInvoice.SetString("price_list_id", receiptDict["priceListId"].ToString());
            mutableInvoice.SetString("account_type", receiptDict["accountType"].ToString());
            // A JSON null or empty string gives empty text, so the invoice records "Walk in". Any
            // other value is stored as sent.
            mutableInvoice.SetString("referal_or_corp", string.IsNullOrEmpty(receiptDict["referalOrCorp"]?.ToString()) ? "Walk in" : receiptDict["referalOrCorp"].ToString());
            mutableInvoice.SetString("referal_or_corp_id", receiptDict["referalOrCorpId"].ToString());
            mutableInvoice.SetString("referral_or_corp_name", receiptDict["referralOrCorpName"].ToString());
            mutableInvoice.SetDouble("corporate_limit", ((JsonElement)receiptDict["corporateLimit"]).GetDouble());
            mutableInvoice.SetString("corp_emp", receiptDict["corpEmp"].ToString());
            mutableInvoice.SetString("corp_po", receiptDict["corpPo"].ToString());
            mutableInvoice.SetString("corp_req", receiptDict["corpReq"].ToString());
            // The corporateMeta element's JSON text is handed to the helper to become the stored
            // array. The ?? "[]" only applies if that text is null.
            mutableInvoice.SetArray("corporate_meta", UtilityHelpers.ConvertJsonArrayToMutableArray(receiptDict["corporateMeta"]?.ToString() ?? "[]"));
            mutableInvoice.SetString("status", receiptDict["status"].ToString());
            mutableInvoice.SetString("partial_status", "");
            mutableInvoice.SetDouble("tax_amount_price", ((JsonElement)receiptDict["taxAmountPrice"]).GetDouble());
            mutableInvoice.SetString("payment_method", receiptDict["paymentMethod"].ToString());
            mutableInvoice.SetString("customer_signature", "");
            mutableInvoice.SetString("pickup_name", "");
            mutableInvoice.SetString("defect_reason", "");
            mutableInvoice.SetDouble("total_tendered", ((JsonElement)receiptDict["totalTendered"]).GetDouble());
            mutableInvoice.SetDouble("total_change", ((JsonElement)receiptDict["totalChange"]).GetDouble());
            mutableInvoice.SetDouble("total_round", ((JsonElement)receiptDict["totalRound"]).GetDouble());
            mutableInvoice.SetString("notification_status", "waiting");
            mutableInvoice.SetString("completed_notification", "waiting");
            mutableInvoice.SetString("pos_id", AppConstants.POS_ID);
            mutableInvoice.SetString("company_id", "1");
            mutableInvoice.SetString("type", "invoice");
            // Every array property is first set empty, so the document has these keys even when
            // the receipt has no services, payments or waivers. Some are replaced further down.
            mutableInvoice.SetArray("invoice_services", UtilityHelpers.ConvertJsonArrayToMutableArray("[]"));
            mutableInvoice.SetArray("invoice_payment", UtilityHelpers.ConvertJsonArrayToMutableArray("[]"));
            mutableInvoice.SetArray("invoice_wavier", UtilityHelpers.ConvertJsonArrayToMutableArray("[]"));
            mutableInvoice.SetArray("invoice_transaction", UtilityHelpers.ConvertJsonArrayToMutableArray("[]"));
            mutableInvoice.SetArray("invoice_process", UtilityHelpers.ConvertJsonArrayToMutableArray("[]"));
            // invoiceTaxes is required, since a missing key throws; its JSON text is stored as the
            // tax array.
            mutableInvoice.SetArray("invoice_taxes", UtilityHelpers.ConvertJsonArrayToMutableArray(receiptDict["invoiceTaxes"]?.ToString() ?? "[]"));
            mutableInvoice.SetString("notification_status", "waiting");
            mutableInvoice.SetString("completed_notification", "waiting");
            mutableInvoice.SetArray("active_statements", UtilityHelpers.ConvertJsonArrayToMutableArray("[]"));
            mutableInvoice.SetString("type", "invoice");
            
            // Services are optional. When present, the element's JSON text is parsed again into
            // dictionaries. A JSON null turns into empty text, and Deserialize then throws
            // JsonException.
            if (receiptDict.TryGetValue("invoiceServices", out var invoiceServices)){
                var services = JsonSerializer.Deserialize<List<Dictionary<string, object>>>(invoiceServices.ToString() ?? "");
                var invoiceServicesInvoice = UtilityHelpers.ConvertJsonArrayToMutableArray("[]");
                var invoiceProcess = UtilityHelpers.ConvertJsonArrayToMutableArray("[]");
                // Counts only the services actually stored, and supplies the two-digit suffix of
                // each service row id.
                int serviceIndex = 0;
                foreach (var item in services)
                {
                    // Services whose itemList is missing, not an array or empty are skipped
                    // entirely: they get no service row and no process row, and the index does not
                    // advance.
                    if (item.TryGetValue("itemList", out var itemList2) && itemList2 is JsonElement && ((JsonElement)itemList2).ValueKind == JsonValueKind.Array &&
                ((JsonElement)itemList2).GetArrayLength() > 0)
                    {
                        // Example: for invoice id "0012YY30000042", the first stored service gets
                        // row id "0012YY3000004200" and the second "…4201". A hundredth service
                        // would get a three-digit suffix.
                        string suffix = serviceIndex.ToString("D2");
                        string rowId = invoiceId + suffix;
                        var itemInvoiceServices = new MutableDictionaryObject();
                        itemInvoiceServices.SetString("id", rowId);
                        itemInvoiceServices.SetString("inv_id", invoiceId);
                        itemInvoiceServices.SetString("date", date);
                        itemInvoiceServices.SetString("service_id", item["serviceId"].ToString());
                        itemInvoiceServices.SetString("service_name", item["serviceName"].ToString());
                        itemInvoiceServices.SetString("service_type", item["serviceType"].ToString());
                        itemInvoiceServices.SetString("discount_id", item["discountId"].ToString());
                        itemInvoiceServices.SetDouble("discount", ((JsonElement)item["discount"]).GetDouble());
                        itemInvoiceServices.SetDouble("total_discount_amt", ((JsonElement)item["totalDiscountAmt"]).GetDouble());
                        itemInvoiceServices.SetString("discount_method", item["discountMethod"].ToString());
                        itemInvoiceServices.SetString("discount_name", item["discountName"].ToString());
                        // qty uses the same Int16 range rule as totalQty, and reading it again for
                        // the process entry below would throw in the same way.
                        itemInvoiceServices.SetInt("qty", (int)((JsonElement)item["qty"]).GetInt16());
                        itemInvoiceServices.SetDouble("tax", ((JsonElement)item["tax"]).GetDouble());
                        itemInvoiceServices.SetString("description", item["description"].ToString());
                        itemInvoiceServices.SetString("tag1", item["tag1"].ToString());
                        itemInvoiceServices.SetString("tag2", item["tag2"].ToString());
                        itemInvoiceServices.SetString("prod_due_date", item["prodDueDate"].ToString());
                        itemInvoiceServices.SetString("due_date", item["dueDate"].ToString());
                        itemInvoiceServices.SetString("due_time", item["dueTime"].ToString());
                        itemInvoiceServices.SetDouble("upcharge_charges", ((JsonElement)item["upchargeCharges"]).GetDouble());
                        itemInvoiceServices.SetDouble("upcharge_charges_per", ((JsonElement)item["upchargeChargesPer"]).GetDouble());
                        itemInvoiceServices.SetString("express", item["express"].ToString());
                        itemInvoiceServices.SetDouble("express_amt", ((JsonElement)item["expressAmt"]).GetDouble());
                        itemInvoiceServices.SetString("express_notification", "waiting");
                        itemInvoiceServices.SetDouble("total_bill", ((JsonElement)item["totalBill"]).GetDouble());
                        // New service rows start checked in ("IN") with working_status "rack", and
                        // all completion and start fields are empty.
                        itemInvoiceServices.SetString("check_status", "IN");
                        itemInvoiceServices.SetString("working_status", "rack");
                        itemInvoiceServices.SetString("internal_status", item["internalStatus"].ToString());
                        itemInvoiceServices.SetString("check_redo", "no");
                        // The creating employee is the receipt-level employeeId, not a per-service
                        // value.
                        itemInvoiceServices.SetString("created_emp_id", receiptDict["employeeId"].ToString());
                        itemInvoiceServices.SetString("store_id", "STORE001");
                        itemInvoiceServices.SetString("completed_time", "");
                        itemInvoiceServices.SetString("completed_date", "");
                        itemInvoiceServices.SetString("start_time", "");
                        itemInvoiceServices.SetString("start_date", "");
                        itemInvoiceServices.SetString("working_employee", "");
                        var itemMutableInvoiceItemList = UtilityHelpers.ConvertJsonArrayToMutableArray("[]");
                        // The item list element is re-serialized to text and parsed again, so each
                        // item's values are fresh JsonElements read by the same key and kind
                        // rules.
                        var itemListData = JsonSerializer.Deserialize<List<Dictionary<string, object>>>(itemList2.ToString() ?? "");
                        foreach (var itemData in itemListData)
                        {
                            var itemDataObject = new MutableDictionaryObject();
                            itemDataObject.SetString("sales_item_id", itemData["salesItemId"].ToString());
                            itemDataObject.SetString("department_id", itemData["departmentId"].ToString());
                            itemDataObject.SetString("department_name", itemData["departmentName"].ToString());
                            itemDataObject.SetString("item_id", itemData["itemId"].ToString());
                            itemDataObject.SetString("item_name", itemData["itemName"].ToString());
                            // GetInt16's short widens to int for SetInt, so item quantities also
                            // must fit -32768..32767.
                            itemDataObject.SetInt("item_qty", ((JsonElement)itemData["itemQty"]).GetInt16());
                            itemDataObject.SetDouble("price", ((JsonElement)itemData["price"]).GetDouble());
                            itemDataObject.SetString("tag3", itemData["tag3"].ToString());
                            itemDataObject.SetDouble("item_detail_charges", ((JsonElement)itemData["itemDetailCharges"]).GetDouble());
                            itemDataObject.SetString("tax", itemData["tax"].ToString());
                            itemDataObject.SetDouble("item_total", ((JsonElement)itemData["itemTotal"]).GetDouble());
                            itemDataObject.SetDouble("fed_tax_amount", ((JsonElement)itemData["fedTaxAmount"]).GetDouble());
                            itemDataObject.SetDouble("prov_tax_amount", ((JsonElement)itemData["provTaxAmount"]).GetDouble());
                            itemDataObject.SetDouble("total_tax_amount", ((JsonElement)itemData["totalTaxAmount"]).GetDouble());
                            itemDataObject.SetDouble("item_net_total", ((JsonElement)itemData["itemNetTotal"]).GetDouble());
                            itemDataObject.SetString("status", itemData["status"].ToString());

                            var itemMutableInvoiceItemPopup = UtilityHelpers.ConvertJsonArrayToMutableArray("[]");
                            // Popup lists are optional per item. Without one, the item still gets
                            // an empty item_popup_list array.
                            if (itemData.TryGetValue("itemPopupList", out var itemPopupList))
                            {
                                var popupList = JsonSerializer.Deserialize<List<Dictionary<string, object>>>(itemPopupList.ToString() ?? "");
                                foreach (var popup in popupList)
                                {
                                    var popupItem = new MutableDictionaryObject();
                                    popupItem.SetDouble("condition_price", ((JsonElement)popup["conditionPrice"]).GetDouble());
                                    popupItem.SetString("section_type", popup["sectionType"].ToString());
                                    popupItem.SetString("item_sp_id", popup["itemSpId"].ToString());
                                    popupItem.SetString("item_sp_name", popup["itemSpName"].ToString());
                                    popupItem.SetString("section_name", popup["sectionName"].ToString());
                                    popupItem.SetInt("quantity", (int)((JsonElement)popup["quantity"]).GetInt16());
                                    popupItem.SetDouble("total_amount", ((JsonElement)popup["totalAmount"]).GetDouble());
                                    popupItem.SetString("checked_item", popup["checkedItem"].ToString());
                                    popupItem.SetString("status", popup["status"].ToString());
                                    itemMutableInvoiceItemPopup.AddDictionary(popupItem);
                                }
                            }

                            itemDataObject.SetArray("item_popup_list", itemMutableInvoiceItemPopup);

                            itemMutableInvoiceItemList.AddDictionary(itemDataObject);
                        }

                        itemInvoiceServices.SetArray("item_list", itemMutableInvoiceItemList);

                        // categoryList and invoiceWavier are required on every stored service.
                        // Their JSON text is stored as the row's tags_list and invoice_wavier
                        // arrays.
                        var itemMutableInvoiceCategoryList = UtilityHelpers.ConvertJsonArrayToMutableArray(item["categoryList"].ToString() ?? "[]");
                        itemInvoiceServices.SetArray("tags_list", itemMutableInvoiceCategoryList);

                        var itemMutableInvoiceWavier = UtilityHelpers.ConvertJsonArrayToMutableArray(item["invoiceWavier"].ToString() ?? "[]");
                        itemInvoiceServices.SetArray("invoice_wavier", itemMutableInvoiceWavier);

                        invoiceServicesInvoice.AddDictionary(itemInvoiceServices);

                        
                        // Each stored service also gets one process entry with the same service
                        // id, name, quantity and bill, stamped with the invoice's date, time,
                        // branch and employee and the status "IN".
                        var itemMutableInvoiceProcess = new MutableDictionaryObject();
                        itemMutableInvoiceProcess.SetString("date", date);
                        itemMutableInvoiceProcess.SetString("time", time);
                        itemMutableInvoiceProcess.SetString("branch_id", branchId);
                        itemMutableInvoiceProcess.SetString("employee_id", receiptDict["employeeId"].ToString());
                        itemMutableInvoiceProcess.SetString("invoice_id", invoiceId);
                        itemMutableInvoiceProcess.SetString("item_id", item["serviceId"].ToString());
                        itemMutableInvoiceProcess.SetString("item_name", item["serviceName"].ToString());
                        itemMutableInvoiceProcess.SetInt("qty", (int)((JsonElement)item["qty"]).GetInt16());
                        itemMutableInvoiceProcess.SetDouble("total_bill", ((JsonElement)item["totalBill"]).GetDouble());
                        itemMutableInvoiceProcess.SetString("status", "IN");
                        invoiceProcess.AddDictionary(itemMutableInvoiceProcess);
                        serviceIndex ++;
                        }
                    }
                // Replaces the empty arrays set earlier. This runs only when invoiceServices was
                // present; otherwise those empty arrays stay.
                mutableInvoice.SetArray("invoice_services", invoiceServicesInvoice);
                mutableInvoice.SetArray("invoice_process", invoiceProcess);
            }

            // Payments are optional. Each entry's trans_date and trans_time are the invoice's own
            // date and time rather than values from the receipt, and trans_source is always
            // "invoice".
            if (receiptDict.TryGetValue("invoicePayment", out var invoicePayment))
            {
                var payments = JsonSerializer.Deserialize<List<Dictionary<string, object>>>(invoicePayment.ToString() ?? "");
                var invoicePaymentInvoice = UtilityHelpers.ConvertJsonArrayToMutableArray("[]");
                foreach (var payment in payments)
                {
                    var mutableInvoicePayment = new MutableDictionaryObject();
                    mutableInvoicePayment.SetString("account_no", payment["accountNo"].ToString());
                    mutableInvoicePayment.SetString("auth_code", payment["authCode"].ToString());
                    mutableInvoicePayment.SetString("card_balance", payment["cardBalance"].ToString());
                    mutableInvoicePayment.SetString("entry_mode", payment["entryMode"].ToString());
                    mutableInvoicePayment.SetString("gift_card_ref", payment["giftCardRef"].ToString());
                    mutableInvoicePayment.SetString("host_response", payment["hostResponse"].ToString());
                    mutableInvoicePayment.SetString("payment_type", payment["paymentType"].ToString());
                    mutableInvoicePayment.SetString("terminal_id", payment["terminalId"].ToString());
                    mutableInvoicePayment.SetDouble("trans_amount", ((JsonElement)payment["transAmount"]).GetDouble());
                    mutableInvoicePayment.SetString("trans_date", date);
                    mutableInvoicePayment.SetString("trans_id", payment["transId"].ToString());
                    mutableInvoicePayment.SetString("trans_ref", payment["transRef"].ToString());
                    mutableInvoicePayment.SetString("trans_status", payment["transStatus"].ToString());
                    mutableInvoicePayment.SetDouble("tendered", ((JsonElement)payment["tendered"]).GetDouble());
                    mutableInvoicePayment.SetDouble("change", ((JsonElement)payment["change"]).GetDouble());
                    mutableInvoicePayment.SetDouble("round_off", ((JsonElement)payment["roundOff"]).GetDouble());
                    mutableInvoicePayment.SetString("trans_time", time);
                    mutableInvoicePayment.SetDouble("trans_total_amount", ((JsonElement)payment["transTotalAmount"]).GetDouble());
                    mutableInvoicePayment.SetString("trans_type", payment["transType"].ToString());
                    mutableInvoicePayment.SetString("trans_source", "invoice");
                    invoicePaymentInvoice.AddDictionary(mutableInvoicePayment);
                }
                mutableInvoice.SetArray("invoice_payment", invoicePaymentInvoice);
            }

            // Waivers are optional. Each one keeps only its title (taken from categoryName),
            // description and id.
            if (receiptDict.TryGetValue("invoiceWavier", out var invoiceWavier))
            {
                var wavier = JsonSerializer.Deserialize<List<Dictionary<string, object>>>(invoiceWavier.ToString() ?? "");
                var itemMutableInvoiceWavier = UtilityHelpers.ConvertJsonArrayToMutableArray("[]");
                foreach (var wavierItem in wavier)
                {
                    var mutableInvoiceWavier = new MutableDictionaryObject();
                    mutableInvoiceWavier.SetString("title", wavierItem["categoryName"].ToString());
                    mutableInvoiceWavier.SetString("description", wavierItem["description"].ToString());
                    mutableInvoiceWavier.SetString("id", wavierItem["id"].ToString());
                    itemMutableInvoiceWavier.AddDictionary(mutableInvoiceWavier);
                }
                mutableInvoice.SetArray("invoice_wavier", itemMutableInvoiceWavier);
            }

            // Exactly one transaction entry is always written: sales is totalBill, proceed is
            // totalPaid, credit_note is 0 and description is "SALES". This replaces the empty
            // invoice_transaction array.
            var invoiceTransaction = new MutableDictionaryObject();
            invoiceTransaction.SetString("invoice_id", invoiceId);
            invoiceTransaction.SetString("date", date);
            invoiceTransaction.SetString("time", time);
            invoiceTransaction.SetString("branch_id", branchId);
            invoiceTransaction.SetDouble("sales", ((JsonElement)receiptDict["totalBill"]).GetDouble());
            invoiceTransaction.SetDouble("proceed", ((JsonElement)receiptDict["totalPaid"]).GetDouble());
            invoiceTransaction.SetDouble("credit_note", 0);
            invoiceTransaction.SetString("method", receiptDict["paymentMethod"].ToString());
            invoiceTransaction.SetString("extra_info", "");
            invoiceTransaction.SetString("description", "SALES");
            var invoiceTransactionData = UtilityHelpers.ConvertJsonArrayToMutableArray("[]");
            invoiceTransactionData.AddDictionary(invoiceTransaction);
            mutableInvoice.SetArray("invoice_transaction", invoiceTransactionData);

                                    
            // Save writes the document under "invoice_" + invoiceId. The method returns that
            // document id, not the bare invoice id.
            _collection.Save(mutableInvoice);
            return documentId;
            
        }
    }
}
