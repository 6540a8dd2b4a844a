/*
 * Collects stateless static helpers shared across the app. They convert JSON into Couchbase Lite
 * mutable arrays and dictionaries, format and compare yyyy-MM-dd dates, and add hours in an hh.mm
 * format. They also collapse report rows into dictionaries keyed by employee, invoice or service
 * ID. No state is shared between calls. SumHours is the only helper that builds on another,
 * passing its result through RoundOffAmount.
 */
using Couchbase.Lite;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using GalvoLin.Models;
using GalvoLin.Models.Core.InvoiceModel;
using System.Globalization;
using System.Text;

namespace GalvoLin.Modules
{
    public static class UtilityHelpers
    {
        /// <summary>
        /// Only JSON objects in the top-level array become dictionaries. Other elements are
        /// skipped, and input that is not a JSON array makes JArray.Parse throw.
        /// </summary>
        public static MutableArrayObject ConvertJsonArrayToMutableArray(string json)
        {
            var jsonArray = JArray.Parse(json);
            var mutableArray = new MutableArrayObject();

            foreach (var token in jsonArray)
            {
                if (token is JObject obj)
                {
                    var dict = new MutableDictionaryObject();

                    foreach (var prop in obj.Properties())
                    {
                        string key = prop.Name;
                        JToken value = prop.Value;

                        switch (value.Type)
                        {
                            case JTokenType.String:
                                dict.SetString(key, value.ToString());
                                break;

                            case JTokenType.Integer:
                                // Integers up to int.MaxValue are stored as int, and larger ones
                                // as long. For example, 3000000000 goes through SetLong.
                                if (value.ToObject<long>() <= int.MaxValue)
                                    dict.SetInt(key, value.ToObject<int>());
                                else
                                    dict.SetLong(key, value.ToObject<long>());
                                break;

                            case JTokenType.Float:
                                dict.SetDouble(key, value.ToObject<double>());
                                break;

                            case JTokenType.Boolean:
                                dict.SetBoolean(key, value.ToObject<bool>());
                                break;

                            case JTokenType.Date:
                                // A date token keeps only its yyyy-MM-dd part, so the time of day
                                // is dropped.
                                dict.SetString(key, value.ToObject<DateTime>().ToString("yyyy-MM-dd"));
                                break;

                            case JTokenType.Null:
                                dict.SetValue(key, null);
                                break;

                            default:
                                // Nested objects, arrays and any other token type reach here and
                                // are converted through ToObject<object>().
                                dict.SetValue(key, value.ToObject<object>());
                                break;
                        }
                    }

                    mutableArray.AddDictionary(dict);
                }
            }

            return mutableArray;
        }

        public static List<T> ParseJsonList<T>(string json)
        {
            if (string.IsNullOrWhiteSpace(json))
                return new List<T>();

            // The fallback turns the literal "null" into an empty list. Malformed JSON still
            // throws.
            return JsonConvert.DeserializeObject<List<T>>(json) ?? new List<T>();
        }

        public static (int WeekNo, string FormattedDate) WeekNoTransition(string type, string weekDate)
        {
            // DateTime.Parse uses the current culture and throws on text it cannot read.
            DateTime date = DateTime.Parse(weekDate);

            // Any type other than exactly "next" moves the date back a week. So a Wednesday input
            // gives the Wednesday a week later or a week earlier.
            if (type == "next")
                date = date.AddDays(7);
            else
                date = date.AddDays(-7);

            // Weeks start on Sunday, and week 1 is the first week with at least four days in the
            // new year.
            int weekNo = CultureInfo.InvariantCulture.Calendar.GetWeekOfYear(date, CalendarWeekRule.FirstFourDayWeek, DayOfWeek.Sunday);
            string formattedDate = date.ToString("yyyy-MM-dd");

            return (weekNo, formattedDate);
        }

        public static string GenerateUniqueID(string activeStoreID)
        {
            string posID = "2";
            string uniqueID = $"{activeStoreID}{posID}";
            // The fixed "2" follows the store ID, then the timestamp. The H format does not pad
            // the hour, so a 9 o'clock ID is one digit shorter than a 14 o'clock one. Two calls
            // within the same second return the same ID, as in store "3221" giving "32212" plus
            // the timestamp.
            return uniqueID + $"{DateTime.Now:yyyyMMddHmmss}";
        }

        /// <summary>
        /// A null sequence gives an empty array, and each item supplies its own dictionary through
        /// IConvertibleToDictionary.
        /// </summary>
        public static MutableArrayObject ToMutableArray<T>(this IEnumerable<T> items) where T : class, IConvertibleToDictionary
        {
            MutableArrayObject mutableArray = new MutableArrayObject();
            if (items != null)
            {
                foreach (var item in items)
                {
                    var dict = item.ToMutableDictionary();
                    mutableArray.AddDictionary(dict);
                }
            }
            return mutableArray;
        }

        public static double RoundOffAmount(double amt)
        {
            // Values within 1e-10 of zero return exactly 0, so float noise never rounds to -0 or
            // shows up as a tiny amount.
            if (Math.Abs(amt) < 1e-10) return 0;
            // Midpoints round away from zero, so 0.125 becomes 0.13 and -0.125 becomes -0.13.
            return Math.Round(amt, 2, MidpointRounding.AwayFromZero);
        }

        public static string GetCurrentTime() => DateTime.Now.ToString("HH:mm:ss", CultureInfo.InvariantCulture);

        public static string GetDateToday() => DateTime.Now.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);

        /// <summary>
        /// Uses a 12-hour clock with an AM/PM marker and no leading zero on the hour, such as
        /// "2024-05-01 3:07 PM".
        /// </summary>
        public static string GetDateTimeCurrent() => DateTime.Now.ToString("yyyy-MM-dd h:mm tt", CultureInfo.InvariantCulture);

        public static bool IsDateLessThanOrEqual(string date1Str, string date2Str)
        {
            // Returns false when either string fails to parse. Both are parsed the same way, so
            // the comparison is consistent.
            return DateTime.TryParse(date1Str, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out var date1) &&
                   DateTime.TryParse(date2Str, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out var date2) &&
                   date1 <= date2;
        }

        /// <summary>
        /// Accepts only strict yyyy-MM-dd and includes both ends of the range. Any unparsable input
        /// returns false.
        /// </summary>
        public static bool IsDateBetweenYmd(string targetDateStr, string startDateStr, string endDateStr)
        {
            if (!DateTime.TryParseExact(targetDateStr, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var targetDate) ||
                !DateTime.TryParseExact(startDateStr, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var start) ||
                !DateTime.TryParseExact(endDateStr, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var end))
            {
                return false;
            }

            // Reversed bounds are swapped, so a start after the end still defines the same range.
            if (start > end)
                (start, end) = (end, start);

            return targetDate >= start && targetDate <= end;
        }

        public static string GetOrDefault(Dictionary<string, string> dict, string key, string fallback = "")
        {
            if (dict == null) return fallback;
            // A missing dictionary, a missing key and a stored null all produce the fallback.
            return dict.TryGetValue(key, out var val) ? (val ?? fallback) : fallback;
        }

        /// <summary>
        /// The values use hh.mm, where the digits after the point are minutes, not decimal hours.
        /// For example, 1.45 + 0.30 is 105 + 30 = 135 minutes, which gives 2.15. Likewise, -0.30 +
        /// 1.00 is -30 + 60 = 30 minutes, which gives 0.30.
        /// </summary>
        public static double SumHours(double hours1, double hours2)
        {
            // Convert hh.mm to total minutes (handles negatives)
            int ToMinutes(double hm)
            {
                int sign = hm < 0 ? -1 : 1;
                double abs = Math.Abs(hm);
                int hrs = (int)abs;
                // Rounding after multiplying by 100 absorbs binary error: 1.45 leaves 0.4499…,
                // which becomes 45. A fraction of .60 or more is taken as that many minutes, so
                // 0.75 counts as 75 minutes.
                int mins = (int)Math.Round((abs - hrs) * 100, MidpointRounding.AwayFromZero);
                return sign * (hrs * 60 + mins);
            }

            int totalMin = ToMinutes(hours1) + ToMinutes(hours2);

            // Rebuild hh.mm with signed minutes
            int sgn = totalMin < 0 ? -1 : 1;
            int absMin = Math.Abs(totalMin);

            int hh = absMin / 60;
            int mm = absMin % 60;

            // Minutes are padded to two digits, so 125 minutes gives "2.05" and not "2.5".
            string reformatted = $"{(sgn < 0 ? "-" : "")}{hh}.{mm:00}";

            double sumHours = double.Parse(reformatted, CultureInfo.InvariantCulture);

            return RoundOffAmount(sumHours);
        }

        public static string SubtractYear(string date)
        {
            try
            {
                // Accepts only yyyy-MM-dd and returns an empty string otherwise.
                if (!DateTime.TryParseExact(date, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var inputDate))
                {
                    return string.Empty;
                }

                // AddYears on 29 February gives 28 February. An out-of-range year throws and is
                // caught below as an empty string.
                var resultDate = inputDate.AddYears(-1);
                return resultDate.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
            }
            catch
            {
                return string.Empty;
            }
        }

        public static string InvoiceTax(List<InvoiceTax> taxes, int index)
        {
            string tax = string.Empty;

            if (taxes != null && taxes.Count > 0)
            {
                // Index 0 is served whenever the list is non-empty. Other indexes also need at
                // least two entries and must be in range, or the result is empty.
                if (index == 0)
                {
                    var taxEntry = taxes[0];
                    // An entry named "None" gives an empty string. Otherwise the output looks like
                    // "GST $5". A null entry has no name and so yields " $0".
                    tax = (taxEntry?.TaxName ?? "") != "None" ? (taxEntry?.TaxName + " $" + (taxEntry?.TaxAmount ?? 0)) : "";
                }
                else if (taxes.Count > 1 && index >= 0 && index < taxes.Count)
                {
                    var taxEntry = taxes[index];
                    tax = (taxEntry?.TaxName ?? "") != "None" ? (taxEntry?.TaxName + " $" + (taxEntry?.TaxAmount ?? 0)) : "";
                }
            }
            return tax;
        }

        public static string SerializedMeta(List<CorporateMeta> corp)
        {
            if (corp == null) return string.Empty;

            var sb = new StringBuilder();
            foreach (var c in corp)
            {
                string name = c?.FieldName ?? string.Empty;
                string val = c?.FieldValue ?? string.Empty;

                if (!string.IsNullOrWhiteSpace(name) && !string.IsNullOrWhiteSpace(val)) // skip empty placeholders if any
                {
                    // Each pair gets a leading space, so two fields render as " A: 1 B: 2". Pairs
                    // with a blank name or a blank value are left out.
                    sb.Append(' ').Append(name).Append(": ").Append(val);
                }
            }
            return sb.ToString();
        }

        public static double CalculateGrossAmt(int itemQty, double price, double itemDetailCharges)
        {
            // The quantity applies to the price only, e.g. qty 2, price 10, charges 5 gives
            // (20 + 5) = 25.
            return (itemQty * price) + itemDetailCharges;
        }

        public static Dictionary<string, TimeSheetReportModel> GroupByEmployeeId(List<TimeSheetReportModel> timeSheetList)
        {
            // Rows come in order. The first row per employee is copied, so the caller's objects
            // are never changed. Rows with a null or empty employee ID are skipped.
            Dictionary<string, TimeSheetReportModel> result = new(StringComparer.Ordinal);

            if (timeSheetList == null || timeSheetList.Count == 0) return result;

            foreach (var data in timeSheetList)
            {
                if (data == null) continue;
                var empId = data.employeeId ?? string.Empty;
                if (string.IsNullOrEmpty(empId)) continue;

                if (result.TryGetValue(empId, out var existing))
                {
                    // Only totalHrs is combined, with plain +. Every other field keeps the first
                    // row's value.
                    existing.totalHrs = existing.totalHrs + data.totalHrs;
                }
                else
                {
                    result[empId] = new TimeSheetReportModel
                    {
                        shiftDate = data.shiftDate,
                        totalHrs = data.totalHrs,
                        code = data.code,
                        costCenter = data.costCenter,
                        mall = data.mall,
                        employeeId = data.employeeId,
                        employeeName = data.employeeName,
                        jobClass = data.jobClass,
                    };
                }
            }
            return result;
        }

        public static Dictionary<string, RedoReportModel> GroupByInvoiceId(List<RedoReportModel> rows)
        {
            // Keeps the first row per invoice and ignores later duplicates completely, without
            // summing anything. A null invoice ID goes under the empty-string key.
            Dictionary<string, RedoReportModel> result = new();

            if (rows == null || rows.Count == 0) return result;

            int num = 1;

            foreach (var data in rows)
            {
                if (data == null) continue;
                var invoiceId = data.InvoiceId ?? string.Empty;
                if (!result.ContainsKey(invoiceId))
                {
                    result[invoiceId] = new RedoReportModel
                    {
                        Ctr = num,
                        StoreId = data.StoreId,
                        BranchName = data.BranchName,
                        CustomerName = data.CustomerName,
                        CusId = data.CusId,
                        CustomeTel = data.CustomeTel,
                        InvoiceId = data.InvoiceId,
                        EmployeeName = data.EmployeeName,
                        EmployeeId = data.EmployeeId,
                        Date = data.Date,
                        TimeEntrance = data.TimeEntrance,
                        TotalBill = data.TotalBill,
                        TotalPaid = data.TotalPaid,
                        Description = data.Description,
                        TotalItems = data.TotalItems
                    };
                    num += 1;
                }
            }
            return result;
        }

        public static Dictionary<string, ServiceSummaryReportModel> GroupByServiceId(List<ServiceSummaryReportModel> rows)
        {
            // Unlike the timesheet grouping, a null service ID is not skipped but grouped under
            // the empty-string key.
            Dictionary<string, ServiceSummaryReportModel> result = new Dictionary<string, ServiceSummaryReportModel>(StringComparer.Ordinal);

            int num = 1;
            if (rows == null || rows.Count == 0) return result;

            foreach (var data in rows)
            {
                if (data == null) continue;
                var serviceId = data.ServiceId ?? string.Empty;

                if (result.TryGetValue(serviceId, out var existing))
                {
                    // Later rows add their Total to the first row's copy. For example, rows X:10,
                    // Y:5, X:7 give X→17 (Ctr 1) and Y→5 (Ctr 2).
                    existing.Total = existing.Total + data.Total;
                }
                else
                {
                    result[serviceId] = new ServiceSummaryReportModel
                    {
                        Ctr = num,
                        Service = data.Service,
                        Total = data.Total,
                        ServiceId = data.ServiceId
                    };
                    num += 1;
                }
            }
            return result;
        }

        /// <summary>
        /// Same logic as the List overload. A List argument binds to that overload, while arrays
        /// and other read-only lists bind here.
        /// </summary>
        public static Dictionary<string, RedoReportModel> GroupByInvoiceId(IReadOnlyList<RedoReportModel> rows)
        {
            Dictionary<string, RedoReportModel> result = new();

            if (rows == null || rows.Count == 0) return result;

            int num = 1;

            foreach (var data in rows)
            {
                if (data == null) continue;
                var invoiceId = data.InvoiceId ?? string.Empty;
                if (!result.ContainsKey(invoiceId))
                {
                    result[invoiceId] = new RedoReportModel
                    {
                        Ctr = num,
                        StoreId = data.StoreId,
                        BranchName = data.BranchName,
                        CustomerName = data.CustomerName,
                        CusId = data.CusId,
                        CustomeTel = data.CustomeTel,
                        InvoiceId = data.InvoiceId,
                        EmployeeName = data.EmployeeName,
                        EmployeeId = data.EmployeeId,
                        Date = data.Date,
                        TimeEntrance = data.TimeEntrance,
                        TotalBill = data.TotalBill,
                        TotalPaid = data.TotalPaid,
                        Description = data.Description,
                        TotalItems = data.TotalItems
                    };
                    num += 1;
                }
            }
            return result;
        }

        /// <summary>
        /// Sums approved hours and earning amounts per employee, treating null as 0; other fields
        /// come from the first row, and a null ID goes under the empty-string key.
        /// </summary>
        public static Dictionary<string, TipReportModel> GroupByEmployeeId(List<TipReportModel> tips)
        {
            Dictionary<string, TipReportModel> result = new();

            if (tips == null || tips.Count == 0) return result;

            foreach (var data in tips)
            {
                if (data == null) continue;
                var empId = data.EmployeeId ?? string.Empty;
                if (result.TryGetValue(empId, out var existing))
                {
                    // A single row with null hours keeps null in the result. A second row for the
                    // same employee turns the total into a number.
                    existing.ApproveHrs = (existing.ApproveHrs ?? 0.0) + (data.ApproveHrs ?? 0.0);
                    existing.EarningAmount = (existing.EarningAmount ?? 0.0) + (data.EarningAmount ?? 0.0);
                }
                else
                {
                    // A copy is stored, so summing never changes the caller's rows.
                    result[empId] = new TipReportModel
                    {
                        ApproveHrs = data.ApproveHrs,
                        EmployeeId = data.EmployeeId,
                        EmployeeName = data.EmployeeName,
                        StoreTotalTips = data.StoreTotalTips,
                        PaymentType = data.PaymentType,
                        TotalHourstore = data.TotalHourstore,
                        EarningCode = data.EarningCode,
                        StoreId = data.StoreId,
                        StoreName = data.StoreName,
                        EarningAmount = data.EarningAmount,
                    };
                }
            }
            return result;
        }
    }
}
