using System.Globalization;
using Couchbase.Lite;

namespace GalvoLin.Helpers
{
    public static class DateHelpers
    {
        /// <summary>
        /// Calculates the dates of the week in which the given date falls in,
        /// where the week starts on Sunday and ends on Saturday, plus the following Sunday.
        /// </summary>
        /// <param name="weekDate">The date string in "yyyy-MM-dd" format.</param>
        /// <returns>
        /// A dictionary mapping each day name to its corresponding date in "yyyy-MM-dd" format.
        /// </returns>
        public static Dictionary<string, string> FetchTheWeekDates(string weekDate)
        {
            // Parse the input date
            DateTime date = DateTime.Parse(weekDate);

            // Determine if it's a Sunday, and adjust if necessary
            if (date.DayOfWeek == DayOfWeek.Sunday)
            {
                // Move to the next day (Monday) if date is Sunday
                date = date.AddDays(1);
            }

            // Compute the ISO week number and ISO week year for the adjusted date
            int isoYear = ISOWeek.GetYear(date);
            // A Sunday input was moved to Monday above, so its ISO week is the one that begins the
            // next day. The "sunday" entry therefore equals the input itself: 2025-01-05 (Sunday)
            // gives 2025-01-05 to 2025-01-12. The ISO year is used together with the ISO week so
            // that weeks crossing New Year resolve correctly: 2024-12-30 falls in ISO 2025 week 1.
            int isoWeek = ISOWeek.GetWeekOfYear(date);

            // DateTime corresponding to Monday of this ISO week
            DateTime monday = ISOWeek.ToDateTime(isoYear, isoWeek, DayOfWeek.Monday);

            // Compute the days from the Sunday before Monday up to the following Sunday
            var sunday = monday.AddDays(-1);
            // There are eight entries, not seven. "next_sunday" is always "sunday" plus 7 days, so
            // callers get both ends of a Sunday-to-Sunday span.
            var dates = new Dictionary<string, string>
            {
                {"sunday", sunday.ToString("yyyy-MM-dd")},
                {"monday", monday.ToString("yyyy-MM-dd")},
                {"tuesday", monday.AddDays(1).ToString("yyyy-MM-dd")},
                {"wednesday", monday.AddDays(2).ToString("yyyy-MM-dd")},
                {"thursday", monday.AddDays(3).ToString("yyyy-MM-dd")},
                {"friday", monday.AddDays(4).ToString("yyyy-MM-dd")},
                {"saturday", monday.AddDays(5).ToString("yyyy-MM-dd")},
                {"next_sunday", monday.AddDays(6).ToString("yyyy-MM-dd")}
            };

            return dates;
        }

        /// <summary>
        /// Given an input date (yyyy-MM-dd), returns the first day of the PREVIOUS month
        /// as a string in the format yyyy-MM-dd.
        /// </summary>
        /// <param name="dateString">A date string in yyyy-MM-dd format.</param>
        /// <returns>First day of the previous month as a string (yyyy-MM-dd).</returns>
        public static string GetFirstDayOfLastMonth(string dateString)
        {
            // Parse the input date
            DateTime parsedDate = DateTime.Parse(dateString);

            // Create a DateTime for the first day of the CURRENT month
            DateTime firstDayOfCurrentMonth = new DateTime(parsedDate.Year, parsedDate.Month, 1);
            // Subtract one month to get the previous month's first day
            var firstDayOfLastMonth = firstDayOfCurrentMonth.AddMonths(-1);

            // Format as yyyy-MM-dd
            return firstDayOfLastMonth.ToString("yyyy-MM-dd");
        }

        /// <summary>
        /// Given an input date (yyyy-MM-dd), returns the last day of the NEXT month
        /// as a string in the format yyyy-MM-dd.
        /// </summary>
        /// <param name="dateString">A date string in yyyy-MM-dd format.</param>
        /// <returns>Last day of the next month as a string (yyyy-MM-dd).</returns>
        public static string GetLastDayOfNextMonth(string dateString)
        {
            DateTime parsedDate = DateTime.Parse(dateString);

            // Compute the first day of the month AFTER next
            DateTime firstDayOfMonthAfterNext;
            // December is built directly as February 1 of the next year, so the result is January
            // 31 of the next year: 2024-12-15 gives 2025-01-31. For other months, the first of the
            // month plus two months minus one day is used: 2025-01-20 goes to 2025-03-01 and then
            // to 2025-02-28.
            if (parsedDate.Month == 12)
            {
                // If December, next month is January
                firstDayOfMonthAfterNext = new DateTime(parsedDate.Year + 1, 2, 1);
            }
            else
            {
                // Otherwise, move two months forward from the first day of the current month
                firstDayOfMonthAfterNext = new DateTime(parsedDate.Year, parsedDate.Month, 1).AddMonths(2);
            }

            // Subtract one day to get the LAST day of next month
            DateTime lastDayOfNextMonth = firstDayOfMonthAfterNext.AddDays(-1);

            // Format as yyyy-MM-dd
            return lastDayOfNextMonth.ToString("yyyy-MM-dd");
        }

        /// <summary>
        /// Builds a "date1"/"date2" range as yyyy-MM-dd strings. Only the exact text "None" (any
        /// case) skips the presets. Any other unmatched filter, including null, passes the caller's
        /// date1 and date2 through unchanged, even when they are empty.
        /// </summary>
        public static Dictionary<string, string> GetTheDates(string filter, string date1, string date2)
        {
            var filterDates = new Dictionary<string, string>
            {
                { "date1", "" },
                { "date2", "" }
            };

            // All presets are relative to the local clock at the moment of the call.
            var today = DateTime.Now;
            var fmt = "yyyy-MM-dd";

            if (!string.Equals(filter, "None", StringComparison.OrdinalIgnoreCase))
            {
                if (filter == "today")
                {
                    var todayStr = today.ToString(fmt);
                    date1 = todayStr;
                    date2 = todayStr;
                }
                else if (filter == "this_week")
                {
                    // DayOfWeek is Sunday-based (0 to 6), so subtracting it always lands on the
                    // Sunday on or before today. For example, Wednesday 2025-01-08 gives
                    // 2025-01-05 to 2025-01-11.
                    int dotnetDayOfWeek = (int)today.DayOfWeek; // Sunday=0 ... Saturday=6

                    DateTime sunday = today.AddDays(-dotnetDayOfWeek); // Move back to this week's Sunday
                    DateTime saturday = sunday.AddDays(6);             // Saturday = Sunday + 6

                    date1 = sunday.ToString(fmt);
                    date2 = saturday.ToString(fmt);
                }
                else if (filter == "this_month")
                {
                    // first day of current month
                    var firstOfMonth = new DateTime(today.Year, today.Month, 1);

                    // last day of current month = first_of_month + 1 month - 1 day
                    var lastOfMonth = firstOfMonth.AddMonths(1).AddDays(-1);

                    date1 = firstOfMonth.ToString(fmt);
                    date2 = lastOfMonth.ToString(fmt);
                }
                else if (filter == "last_week")
                {
                    // Move today back by 7 days
                    var lastWeekDate = today.AddDays(-7);

                    // Find the Sunday of that week
                    var dow = (int)lastWeekDate.DayOfWeek; // Sunday=0 ... Saturday=6
                    // The same Sunday rule is applied to the date seven days back, so the range is
                    // the full Sunday-to-Saturday week before the current one.
                    var lastSunday = lastWeekDate.AddDays(-dow); // Move back to last Sunday

                    // The Saturday
                    var lastSaturday = lastSunday.AddDays(6);

                    date1 = lastSunday.ToString(fmt);
                    date2 = lastSaturday.ToString(fmt);
                }
                else if (filter == "last_month")
                {
                    // Move back 1 month from today
                    var lastMonthDate = today.AddMonths(-1);

                    // The first day of that month
                    var firstOfLastMonth = new DateTime(lastMonthDate.Year, lastMonthDate.Month, 1);

                    // The last day of that month
                    //    => first_of_month.AddMonths(1).AddDays(-1)
                    var lastOfLastMonth = firstOfLastMonth.AddMonths(1).AddDays(-1);

                    // AddMonths clamps the day (March 31 becomes February 28), but only the year
                    // and month are used here, so the month chosen is always correct.
                    date1 = firstOfLastMonth.ToString(fmt);
                    date2 = lastOfLastMonth.ToString(fmt);
                }
                else if (filter == "next_week")
                {
                    // Move forward 7 days
                    var nextWeekDate = today.AddDays(7);

                    // Sunday of that week
                    var dow = (int)nextWeekDate.DayOfWeek; // Sunday=0 ... Saturday=6
                    // The same Sunday rule is applied to the date seven days ahead.
                    var nextSunday = nextWeekDate.AddDays(-dow);

                    // The Saturday = nextSunday + 6
                    var nextSaturday = nextSunday.AddDays(6);

                    date1 = nextSunday.ToString(fmt);
                    date2 = nextSaturday.ToString(fmt);
                }
                else if (filter == "next_month")
                {
                    // Move forward 1 month
                    var nextMonthDate = today.AddMonths(1);

                    // First day of that next month
                    var firstOfNextMonth = new DateTime(
                        nextMonthDate.Year,
                        nextMonthDate.Month,
                        1
                    );

                    // Last day of that next month
                    //    => firstOfNextMonth.AddMonths(1).AddDays(-1)
                    var lastOfNextMonth = firstOfNextMonth.AddMonths(1).AddDays(-1);

                    date1 = firstOfNextMonth.ToString(fmt);
                    date2 = lastOfNextMonth.ToString(fmt);
                }
                else if (filter == "last_three")
                {
                    // First day of the current month
                    var firstOfCurrentMonth = new DateTime(today.Year, today.Month, 1);

                    // Subtract 3 months from firstOfCurrentMonth
                    var lastThreeStart = firstOfCurrentMonth.AddMonths(-3);

                    // For the end, subtract 1 day from the first day of the current month
                    //    => that is the last day of the previous month
                    var lastThreeEnd = firstOfCurrentMonth.AddDays(-1);

                    // Three whole months ending before the current month. Today 2025-05-14 gives
                    // 2025-02-01 to 2025-04-30.
                    date1 = lastThreeStart.ToString(fmt);
                    date2 = lastThreeEnd.ToString(fmt);
                }
                else if (filter == "this_year")
                {
                    // Jan 1, Dec 31 of the current year
                    var firstOfYear = new DateTime(today.Year, 1, 1);
                    var endOfYear = new DateTime(today.Year, 12, 31);

                    date1 = firstOfYear.ToString(fmt);
                    date2 = endOfYear.ToString(fmt);
                }
                else if (filter == "last_year")
                {
                    // Jan 1, Dec 31 of the previous year
                    var firstOfLastYear = new DateTime(today.Year - 1, 1, 1);
                    var endOfLastYear = new DateTime(today.Year - 1, 12, 31);

                    date1 = firstOfLastYear.ToString(fmt);
                    date2 = endOfLastYear.ToString(fmt);
                }
                else if (filter == "this_last_month")
                {
                    // Move back 1 month from today
                    var localToday = today.AddMonths(-1);

                    // First day of that month
                    var firstOfLastMonth = new DateTime(localToday.Year, localToday.Month, 1);

                    // Last day of the current month:
                    // => new DateTime(today.Year, today.Month, 1) then AddMonths(1).AddDays(-1)
                    var currentMonthFirst = new DateTime(today.Year, today.Month, 1);
                    var lastOfCurrentMonth = currentMonthFirst.AddMonths(1).AddDays(-1);

                    // Covers two months, the previous one plus the current one. Today 2025-03-10
                    // gives 2025-02-01 to 2025-03-31.
                    date1 = firstOfLastMonth.ToString(fmt);
                    date2 = lastOfCurrentMonth.ToString(fmt);
                }

                // Store results
                filterDates["date1"] = date1;
                // When the filter matched none of the branches above, these are the caller's
                // original values, with no validation.
                filterDates["date2"] = date2;
            }
            // If no filter but both date1 and date2 are provided
            else if (!string.IsNullOrEmpty(date1) && !string.IsNullOrEmpty(date2))
            {
                // Custom ranges are stored as given; the format and the order of the two dates are
                // not checked.
                filterDates["date1"] = date1;
                filterDates["date2"] = date2;
            }
            else
            {
                // Default: first day of current month → last day of current month
                var firstOfMonth = new DateTime(today.Year, today.Month, 1);
                // Fallback when no filter and no complete custom range: the whole current month.
                var lastOfMonth = firstOfMonth.AddMonths(1).AddDays(-1);

                filterDates["date1"] = firstOfMonth.ToString(fmt);
                filterDates["date2"] = lastOfMonth.ToString(fmt);
            }

            return filterDates;
        }

        /// <summary>
        /// Resolves a named filter against the "calendar_1" document. It returns today/today when
        /// that document is missing. The "start"/"end" values come from the fiscal calendar arrays
        /// "calendar", "quarters" and "fiscal_year_ranges".
        /// </summary>
        public static Dictionary<string, string>? GetFilterDateRange(string filterDate, Collection collection)
        {
            // Retrieve the main calendar document
            var calendarDoc = collection.GetDocument("calendar_1");

            // If doc doesn't exist, fallback to today for both start and end
            if (calendarDoc == null)
            {
                return new Dictionary<string, string>
                {
                    { "start", DateHelpers.GetDateToday() },
                    { "end", DateHelpers.GetDateToday() }
                };
            }

            // Retrieve arrays
            var calendar = calendarDoc.GetArray("calendar");
            var quarters = calendarDoc.GetArray("quarters");
            var fiscalYearRanges = calendarDoc.GetArray("fiscal_year_ranges");
            // Couchbase Lite's GetInt yields 0 when the key is missing, so every fiscal lookup
            // below then searches for fiscal year 0.
            var currentFiscalYear = calendarDoc.GetInt("current_fiscal_year");

            // Today
            var today = DateTime.Today;
            // This comes from DateTime.Now while "today" comes from DateTime.Today; both give the
            // same local calendar day.
            var todayString = DateHelpers.GetDateToday();

            // Matching is case-sensitive, and the lowercase "none" here differs from the
            // case-insensitive "None" check in GetTheDates. Unknown values and null fall to the
            // default case.
            switch (filterDate)
            {
                // ---------------- “TODAY” ----------------
                case "today":
                    {
                        return new Dictionary<string, string>
                        {
                            { "start", DateHelpers.GetDateToday() },
                            { "end", DateHelpers.GetDateToday() }
                        };
                    }

                // ---------------- “THIS WEEK” or “NONE” ----------------
                case "this_week":
                case "none":
                    {
                        // Convert .NET day of week to a Monday-based index:
                        //   Sunday=0 → 6, Monday=1 → 0, Tuesday=2 → 1, ...
                        int dotnetDayOfWeek = (int)today.DayOfWeek; // 0..6
                        // Monday-based index, 0 (Monday) to 6 (Sunday).
                        int mondayBasedWeekday = (dotnetDayOfWeek == 0) ? 6 : dotnetDayOfWeek - 1;

                        // On Sunday the week starts today; otherwise move back to the previous Sunday
                        DateTime startOfWeek;
                        if (mondayBasedWeekday == 6)
                        {
                            startOfWeek = today;
                        }
                        else
                        {
                            // Moves back to the Sunday before. Wednesday (index 2) steps back 3
                            // days: 2025-01-08 gives 2025-01-05 to 2025-01-11.
                            startOfWeek = today.AddDays(-(mondayBasedWeekday + 1));
                        }
                        // Then add 6 days to get the end of that week
                        var endOfWeek = startOfWeek.AddDays(6);

                        return new Dictionary<string, string>
                        {
                            { "start", startOfWeek.ToString("yyyy-MM-dd") },
                            { "end",   endOfWeek.ToString("yyyy-MM-dd") }
                        };
                    }

                // ---------------- “CURRENT FISCAL PERIOD” ----------------
                case "fiscal_period":
                    {
                        // Looks for a period that contains today and belongs to the current fiscal
                        // year. If none is found, both values are empty strings rather than null.
                        var currentFiscalPeriod = GetDatesQuarters(currentFiscalYear, todayString, calendar);
                        string startStr = (currentFiscalPeriod != null)
                                            ? currentFiscalPeriod["start"]
                                            : "";
                        string endStr = (currentFiscalPeriod != null)
                                            ? currentFiscalPeriod["end"]
                                            : "";

                        return new Dictionary<string, string>
                        {
                            { "start", startStr },
                            { "end", endStr }
                        };
                    }

                // ---------------- “FISCAL YEAR FULL” ----------------
                case "fiscal_year_full":
                    {
                        // Returns null when the "calendar" array is absent. Values are empty
                        // strings when the P01 or P12 period is missing.
                        return GetFiscalYearBoundaries(currentFiscalYear, calendar);
                    }

                // ---------------- “FISCAL YEAR YTD” ----------------
                case "fiscal_year_ytd":
                    {
                        var fiscalBoundaries = GetFiscalYearBoundaries(currentFiscalYear, calendar);
                        // start from boundaries, end from today
                        return new Dictionary<string, string>
                        {
                            { "start", fiscalBoundaries?["start"] ?? "" },
                            { "end",   DateHelpers.GetDateToday() }
                        };
                    }

                // ---------------- “LAST FISCAL YEAR” ----------------
                case "last_fiscal_year":
                    {
                        // The same boundaries for the fiscal year before the stored current one.
                        return GetFiscalYearBoundaries(currentFiscalYear - 1, calendar);
                    }

                // ---------------- FY QUARTER 1..4 ----------------
                case "fiscal_year_quarter_1":
                    {
                        // Quarters are matched on an integer "name" equal to the quarter number.
                        return GetFiscalYearQuarters(currentFiscalYear, quarters, 1);
                    }
                case "fiscal_year_quarter_2":
                    {
                        return GetFiscalYearQuarters(currentFiscalYear, quarters, 2);
                    }
                case "fiscal_year_quarter_3":
                    {
                        return GetFiscalYearQuarters(currentFiscalYear, quarters, 3);
                    }
                case "fiscal_year_quarter_4":
                    {
                        return GetFiscalYearQuarters(currentFiscalYear, quarters, 4);
                    }

                // ---------------- “WEEK TO DATE” ----------------
                case "week_to_date":
                    {
                        // start of the week as in “this_week”, but we end at today
                        int dotnetDayOfWeek = (int)today.DayOfWeek;  // Sunday=0
                        int mondayBasedWeekday = (dotnetDayOfWeek == 0) ? 6 : dotnetDayOfWeek - 1;
                        var startOfWeek = (mondayBasedWeekday == 6) ? today : today.AddDays(-(mondayBasedWeekday + 1));

                        return new Dictionary<string, string>
                        {
                            { "start", startOfWeek.ToString("yyyy-MM-dd") },
                            { "end",   todayString }
                        };
                    }

                // ---------------- “MONTH TO DATE” ----------------
                case "month_to_date":
                    {
                        // Returns null when no calendar period contains today.
                        return GetCurrentFiscalPeriod(calendar);
                    }

                // ---------------- “YEAR TO DATE” ----------------
                case "year_to_date":
                    {
                        string newStart = string.Empty;
                        string newEnd = todayString;
                        // Take the start of the range whose fiscal year is the current one
                        for (int i = 0; i < (fiscalYearRanges?.Count ?? 0); i++)
                        {
                            // Every matching entry overwrites newStart, so the last entry for the
                            // current fiscal year wins. When nothing matches, start stays empty.
                            var range = fiscalYearRanges.GetDictionary(i);
                            if (range == null)
                                continue;

                            int fy = range.GetInt("fiscal_year");
                            if (fy == currentFiscalYear)
                            {
                                newStart = range.GetString("start");
                            }
                        }

                        return new Dictionary<string, string>
                        {
                            { "start", newStart },
                            { "end",   newEnd }
                        };
                    }


                default:
                    // Could not match a known filter => default to "today" for both start/end
                    {
                        return new Dictionary<string, string>
                        {
                            { "start", DateHelpers.GetDateToday() },
                            { "end", DateHelpers.GetDateToday() }
                        };
                    }
            }
        }

        /// <summary>
        /// Both strings must be exactly yyyy-MM-dd. Null or unparsable input on either side gives
        /// false, so two identical invalid strings still compare unequal.
        /// </summary>
        public static bool IsDatesEqual(string date1Str, string date2Str)
        {
            try
            {
                var culture = CultureInfo.InvariantCulture;

                DateTime date1 = DateTime.ParseExact(date1Str, "yyyy-MM-dd", culture);
                DateTime date2 = DateTime.ParseExact(date2Str, "yyyy-MM-dd", culture);

                // Compare only the day portion
                return (date1.Date == date2.Date);
            }
            catch
            {
                // If either string fails to parse, we return false
                return false;
            }
        }

        public static bool IsDateBetween(string targetDateStr, string startDateStr, string endDateStr)
        {
            try
            {
                var culture = CultureInfo.InvariantCulture;

                DateTime targetDate = DateTime.ParseExact(targetDateStr, "yyyy-MM-dd", culture);
                DateTime start = DateTime.ParseExact(startDateStr, "yyyy-MM-dd", culture);
                DateTime end = DateTime.ParseExact(endDateStr, "yyyy-MM-dd", culture);

                // If the start is after the end, swap them
                if (start > end)
                {
                    // Reversed bounds are swapped, so the check is an inclusive range whichever
                    // order the caller passes.
                    var temp = start;
                    start = end;
                    end = temp;
                }

                // Compare only the .Date part
                return targetDate.Date >= start.Date && targetDate.Date <= end.Date;
            }
            catch
            {
                // If any date fails to parse, return false
                return false;
            }
        }

        /// <summary>
        /// Converts a date from "yyyy-MM-dd" to "dd-MMM-yyyy".
        /// For example, "2025-01-03" becomes "03-Jan-2025".
        /// </summary>
        /// <param name="date">The date to convert, must be in "yyyy-MM-dd" format.</param>
        /// <returns>The converted date string in "dd-MMM-yyyy" format.</returns>
        public static string FormatDate(string date)
        {

            // Attempt to parse the "yyyy-MM-dd" date

            if (DateTime.TryParseExact(date, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var parsedDate))
            {
                // Format it to "dd-MMM-yyyy" (e.g. 03-Jan-2025)
                return parsedDate.ToString("dd-MMM-yyyy", CultureInfo.InvariantCulture);
            }
            else
            {
                // Unlike the bool helpers, this throws on null or badly formatted input.
                throw new ArgumentException("Input must be in yyyy-MM-dd format: received '" + date + "'", nameof(date));
            }

        }

        /// <summary>
        /// Converts a date from "yyyy-MM-dd" to "ddd, dd MMM yyyy".
        /// For example, "2025-01-03" becomes "Fri, 03 Jan 2025".
        /// </summary>
        /// <param name="date">The date string in "yyyy-MM-dd" format.</param>
        /// <returns>The formatted date string in "ddd, dd MMM yyyy" format.</returns>
        public static string FormatDateWithDay(string date)
        {
            if (DateTime.TryParseExact(date, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var parsedDate))
            {
                // The invariant culture keeps English day and month abbreviations whatever the
                // user's locale.
                return parsedDate.ToString("ddd, dd MMM yyyy", CultureInfo.InvariantCulture);
            }
            else
            {
                throw new ArgumentException("Input must be in yyyy-MM-dd format: received '" + date + "'", nameof(date));
            }


        }

        /// <summary>
        /// Returns today's date in the format "yyyy-MM-dd".
        /// </summary>
        public static string GetDateToday()
        {
            // Uses the local clock. This is the single source of "today" strings in these helpers.
            return DateTime.Now.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Returns the full day name of the given date in the current UI culture,
        /// or an empty string if the date cannot be parsed.
        /// </summary>
        public static string GetDayName(string date)
        {
            try
            {
                // A lenient parse, so formats other than yyyy-MM-dd are also accepted.
                var parsedDate = DateTime.Parse(date, CultureInfo.InvariantCulture);
                return parsedDate.ToString("dddd", CultureInfo.CurrentUICulture);
            }
            catch
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Finds the period that contains today and returns its start, with today as the end.
        /// </summary>
        public static Dictionary<string, string>? GetCurrentFiscalPeriod(ArrayObject periods)
        {
            // Returns the first period, in array order, that contains today. The result has the
            // period's start and today as its end; a null array gives null.
            if (periods != null)
            {
                var today = DateTime.Today;
                var todayStr = GetDateToday();

                for (int i = 0; i < periods.Count; i++)
                {
                    var period = periods.GetDictionary(i);
                    if (period == null) continue;

                    string start = period.GetString("start");
                    string end = period.GetString("end");

                    // Attempt to parse "yyyy-MM-dd"
                    if (DateTime.TryParseExact(start, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var sDate) &&
                        DateTime.TryParseExact(end, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var eDate))
                    {
                        // Inclusive on both ends. DateTime.Today has no time part, so the
                        // comparison is by whole day.
                        if (sDate <= today && today <= eDate)
                        {
                            return new Dictionary<string, string>
                    {
                        { "start", start },
                        { "end",   todayStr }
                    };
                        }
                    }
                }
            }

            // If no matching period, return null
            return null;
        }


    /// <summary>
    /// Returns null only when the document is missing. A missing field comes back as 0.
    /// </summary>
    public static int? GetCurrentFiscalYear(Collection collection)
    {

        var calendarDoc = collection.GetDocument("calendar_1");
        // If the doc doesn't exist, return null
        if (calendarDoc == null)
            return null;

        // Retrieve only the value for "current_fiscal_year"
        int currentFiscalYear = calendarDoc.GetInt("current_fiscal_year");

        // Return this value
        return currentFiscalYear;
    }

    /// <summary>
    /// Returns the period dictionary if 'date' is contained in that period
    /// and the period belongs to the given fiscal year. Otherwise, returns null.
    /// </summary>
    /// <param name="fiscal">Fiscal year (e.g. 2023)</param>
    /// <param name="date">Date in "yyyy-MM-dd"</param>
    /// <param name="periods">List of period dictionaries: [ { "start", "end", "name", ... } ]</param>
    /// <returns>A dictionary with the period info if matched, otherwise null</returns>
    public static Dictionary<string, string>? GetDatesQuarters(
        int fiscal,
        string date,
        ArrayObject periods)
    {
        // Attempt to parse the input date
        if (!DateTime.TryParseExact(date, "yyyy-MM-dd", CultureInfo.InvariantCulture,
                                    DateTimeStyles.None, out var parsedDate))
        {
            // Return null when the parse fails
            return null;
        }

        // If periods is null => no match
        if (periods == null)
            return null;

        // For each period, see if `parsedDate` is within [start, end]
        for (int i = 0; i < periods.Count; i++)
        {
            // The first period in array order that contains the date and has the matching fiscal
            // year wins. The returned "fiscal_year" is formatted invariantly.
            var quarter = periods.GetDictionary(i);
            string start = quarter.GetString("start");
            string end = quarter.GetString("end");
            int fiscalYear = quarter.GetInt("fiscal_year");
            string name = quarter.GetString("name");

            // Only proceed if start/end can both parse
            if (DateTime.TryParseExact(start, "yyyy-MM-dd", CultureInfo.InvariantCulture,
                                       DateTimeStyles.None, out var startDate) &&
                DateTime.TryParseExact(end, "yyyy-MM-dd", CultureInfo.InvariantCulture,
                                       DateTimeStyles.None, out var endDate))
            {
                // (start_date <= parsed_date <= end_date) and (fiscal == fiscal_year)
                if (startDate <= parsedDate && parsedDate <= endDate && fiscalYear == fiscal)
                {
                    Console.WriteLine($" {start} === {name} ====  {end} ");

                    // Return the matching period dictionary
                    return new Dictionary<string, string>
                {
                    { "start",       start      },
                    { "end",         end        },
                    { "name",        name       },
                    { "fiscal_year", fiscalYear.ToString(CultureInfo.InvariantCulture)}
                };
                }
            }
        }

        // If we never found a match, return null
        return null;
    }


    /// <summary>
    /// Looks for the "P01" entry and "P12" entry in the periods list.
    /// Returns a dictionary containing the "start" of P01 and the "end" of P12,
    /// for the specified fiscal year.
    /// If either P01 or P12 is missing, its value is an empty string.
    /// Returns null if the periods list is null.
    /// </summary>
    /// <param name="fiscal">Fiscal year (e.g., 2025)</param>
    /// <param name="periods">List of period dictionaries.</param>
    /// <returns>Dictionary with { "start", "end" }, 
    ///          possibly { "start" = "", "end" = "" } if not found.</returns>
    public static Dictionary<string, string>? GetFiscalYearBoundaries(int fiscal, ArrayObject periods)
    {
        // Only a null list gives null. An empty or non-matching list gives empty "start" and
        // "end".
        if (periods == null)
            return null;

        string start = string.Empty;
        string end = string.Empty;

        // Loop over all periods
        for (int i = 0; i < periods.Count; i++)
        {
            var period = periods.GetDictionary(i);
            if (period == null) continue;

            string name = period.GetString("name");
            int fiscalYear = period.GetInt("fiscal_year");

            // If it's P01 and fiscal matches, grab its "start"
            if (name == "P01" && fiscalYear == fiscal)
            {
                // Later P01 entries for the same fiscal year overwrite earlier ones; the same
                // applies to P12 below.
                start = period.GetString("start");
            }

            // If it's P12 and fiscal matches, grab its "end"
            if (name == "P12" && fiscalYear == fiscal)
            {
                end = period.GetString("end");
            }
        }

        // Return dictionary with both
        return new Dictionary<string, string>
{
    { "start", start },
    { "end", end }
};
    }

    /// <summary>
    /// Searches `quaters` (list of dictionaries) for an entry where:
    ///   - "name" == num
    ///   - "fiscal_year" == fiscal
    /// Returns a dictionary containing "start" and "end" for that quarter.
    /// If nothing is found, returns empty "start" and "end".
    /// Returns null if the list is null.
    /// </summary>
    /// <param name="fiscal">Fiscal year (e.g., 2025)</param>
    /// <param name="quaters">List containing quarter dictionaries with "name", "fiscal_year", plus "start"/"end".</param>
    /// <param name="num">Quarter number (e.g., 1, 2, 3, or 4).</param>
    /// <returns>A dictionary with { "start", "end" } for the requested quarter, or empty strings if not found.</returns>
    public static Dictionary<string, string>? GetFiscalYearQuarters(int fiscal, ArrayObject quaters, int num)
    {
        if (quaters == null)
            return null;

        string start = string.Empty;
        string end = string.Empty;

        for (int i = 0; i < quaters.Count; i++)
        {
            var q = quaters.GetDictionary(i);
            if (q == null) continue;

            // Compare the quarter name to num
            int quarterName = q.GetInt("name");
            int fiscalYear = q.GetInt("fiscal_year");

            if (quarterName == num && fiscalYear == fiscal)
            {
                // The last matching quarter in the array wins.
                start = q.GetString("start");
                end = q.GetString("end");
            }
        }

        return new Dictionary<string, string>
    {
        { "start", start },
        { "end",   end   }
    };
    }

    /// <summary>
    /// Searches `periods` (list of period dictionaries) for an entry where:
    ///   - "name" == name
    ///   - "fiscal_year" == fiscal
    /// Returns a dictionary with { "start", "end", "name", "fiscal_year" } if found.
    /// If nothing is found, returns null.
    /// </summary>
    /// <param name="fiscal">Fiscal year (e.g. 2025)</param>
    /// <param name="name">Quarter/period name (e.g."P12")</param>
    /// <param name="periods">List of dictionaries, each typically containing "name", "fiscal_year", "start", "end"</param>
    /// <returns>A dictionary with { "start", "end", "name", "fiscal_year" } if found, else null.</returns>
    public static Dictionary<string, string>? GetLastPeriod(int fiscal, string name, ArrayObject periods)
    {
        // If the input is null, return null
        if (periods == null)
            return null;

        // Iterate over each "period" dictionary in the list
        for (int i = 0; i < periods.Count; i++)
        {
            var period = periods.GetDictionary(i);
            if (period == null) continue;

            // Unlike the quarter and boundary lookups, the first match wins here.
            string pName = period.GetString("name");
            int pFiscalYear = period.GetInt("fiscal_year");

            // Compare name and fiscal year to find a match
            if (pName == name && pFiscalYear == fiscal)
            {
                // Return dictionary with the found period
                return new Dictionary<string, string>
            {
                { "start",        period.GetString("start") },
                { "end",          period.GetString("end")   },
                { "name",         pName                     },
                { "fiscal_year",  pFiscalYear.ToString(CultureInfo.InvariantCulture) }
            };
            }
        }

        // If no match found, return null
        return null;
    }

    /// <summary>
    /// Searches `ranges` (a list of dictionaries, each with “start”, “end”, “fiscal_year”)
    /// to find the range that contains `date`. If found, returns that range. 
    /// Otherwise, returns empty “start” and “end” with “year” = "0".
    /// Returns null if the date cannot be parsed.
    /// </summary>
    /// <param name="date">Date in "yyyy-MM-dd" format</param>
    /// <param name="ranges">List of dictionaries of the form [{ "start": "...", "end": "...", "fiscal_year": "..." }]</param>
    /// <returns>The range dictionary that contains `date`, or an empty default dictionary if not found.</returns>
    public static Dictionary<string, string>? SearchFiscalYearDate(string date, ArrayObject ranges)
    {
        // Attempt to parse the input date
        if (!DateTime.TryParseExact(date, "yyyy-MM-dd", CultureInfo.InvariantCulture,
                                    DateTimeStyles.None, out var parsedDate))
        {
            // An unparsable date gives null. A null or non-matching range list gives empty dates
            // with year "0".
            return null;
        }

        // Iterate over each range
        if (ranges != null)
        {
            for (int i = 0; i < ranges.Count; i++)
            {
                var item = ranges.GetDictionary(i); // the i-th dictionary
                if (item == null) continue;

                string start = item.GetString("start");
                string end = item.GetString("end");
                // "fiscal_year" is stored as a number and returned as its text.
                string fiscalYr = item.GetInt("fiscal_year").ToString();

                // Attempt to parse the start, end dates
                if (DateTime.TryParseExact(start, "yyyy-MM-dd", CultureInfo.InvariantCulture,
                                           DateTimeStyles.None, out var sDate) &&
                    DateTime.TryParseExact(end, "yyyy-MM-dd", CultureInfo.InvariantCulture,
                                           DateTimeStyles.None, out var eDate))
                {
                    // Check if the date is within [start, end]
                    if (parsedDate >= sDate && parsedDate <= eDate)
                    {
                        return new Dictionary<string, string>
{
    { "start", start },
    { "end", end },
    { "year", fiscalYr }
};
                    }
                }
            }
        }

        // If we didn't find a matching range, return a dict of empty strings
        return new Dictionary<string, string>
{
    { "start", "" },
    { "end", "" },
    { "year", "0" }
};
    }

    /// <summary>
    /// Calculates the week number (Sunday-start) and the fiscal year based on the provided date,
    /// fiscal year start date, and fiscal year end date.
    /// </summary>
    /// <param name="date">Date: "yyyy-MM-dd"</param>
    /// <param name="fiscalYearStartDate">Fiscal year start: "yyyy-MM-dd"</param>
    /// <param name="fiscalYearEndDate">Fiscal year end: "yyyy-MM-dd"</param>
    /// <returns>
    /// Dictionary with:
    ///   - "week_number" (Sunday-start)
    ///   - "fiscal_year"
    /// For example:
    ///   {
    ///     "week_number": "3",
    ///     "fiscal_year": "2023"
    ///   }
    /// or null if any date fails to parse in "yyyy-MM-dd" format.
    /// </returns>
    /// <exception cref="Exception">If fiscal end date is earlier than fiscal start date.</exception>
    public static Dictionary<string, string>? GetFiscalWeekNumberAndYear(
        string date,
        string fiscalYearStartDate,
        string fiscalYearEndDate)
    {
        // Parse strings into DateTime
        int fiscalYear = 0;
        // Null unless all three strings are exactly yyyy-MM-dd.
        if (DateTime.TryParseExact(date, "yyyy-MM-dd", CultureInfo.InvariantCulture,
                                   DateTimeStyles.None, out var parsedDate) &&
            DateTime.TryParseExact(fiscalYearStartDate, "yyyy-MM-dd", CultureInfo.InvariantCulture,
                                   DateTimeStyles.None, out var fiscalYearStart) &&
            DateTime.TryParseExact(fiscalYearEndDate, "yyyy-MM-dd", CultureInfo.InvariantCulture,
                                   DateTimeStyles.None, out var fiscalYearEnd))
        {

            // Validate that fiscalYearEnd is not before fiscalYearStart
            if (fiscalYearEnd < fiscalYearStart)
            {
                throw new Exception("Fiscal year end date must be after the start date.");
            }

            // Determine the fiscal year for the given date

            {
                // The bounds are shifted by one year at most, so a date more than a year outside
                // yields a week number of zero or below, or one past the year's last week. The
                // fiscal year is the start date's year. Example: start 2024-07-01, date
                // 2024-07-15: 14 days, so ceil(15/7) = week 3, fiscal year 2024.
                if (parsedDate >= fiscalYearStart && parsedDate <= fiscalYearEnd)
                {
                    // The date belongs to the current fiscal year
                    fiscalYear = fiscalYearStart.Year;
                }
                else if (parsedDate < fiscalYearStart)
                {
                    // The date belongs to the previous fiscal year
                    fiscalYearStart = fiscalYearStart.AddYears(-1);
                    fiscalYearEnd = fiscalYearEnd.AddYears(-1);
                    fiscalYear = fiscalYearStart.Year;
                }
                else
                {
                    // The date belongs to the next fiscal year
                    fiscalYearStart = fiscalYearStart.AddYears(1);
                    fiscalYearEnd = fiscalYearEnd.AddYears(1);
                    fiscalYear = fiscalYearStart.Year;

                }
            }
        }
        else
        {
            return null;
        }

        // Calculate the number of days between the date and the fiscal year start
        var totalDays = (parsedDate - fiscalYearStart).Days;

        // Determine the Sunday-start week number via Ceiling
        int weekNumberSunday = (int)Math.Ceiling((totalDays + 1) / 7.0);

        // Return dictionary of results
        return new Dictionary<string, string>
{
    { "week_number", weekNumberSunday.ToString() },
    { "fiscal_year", fiscalYear.ToString() }
};
    }


    /// <summary>
    /// Given fiscalStartDate and fiscalEndDate (strings in "yyyy-MM-dd" format),
    /// generates consecutive 7-day weeks from fiscalStartDate until fiscalEndDate, each consisting of:
    ///   - "week_no"         (1, 2, ...)
    ///   - "week_start_date" (start of the week)
    ///   - "week_end_date"   (start of the week + 6 days)
    /// If the last week exceeds fiscalEndDate, it's capped at fiscalEndDate.
    /// </summary>
    /// <param name="fiscalStartDate">Fiscal start date in yyyy-MM-dd</param>
    /// <param name="fiscalEndDate">Fiscal end date in yyyy-MM-dd</param>
    /// <returns>List of dictionaries, each containing week_no, week_start_date, and week_end_date.</returns>
    public static List<Dictionary<string, string>>? GenerateWeekStartEndDates(string fiscalStartDate, string fiscalEndDate)
    {
        // Bad or reversed input throws, so this never returns null despite the nullable return
        // type.
        var culture = CultureInfo.InvariantCulture;

        // Parse the two date strings into DateTime
        if (!DateTime.TryParseExact(fiscalStartDate, "yyyy-MM-dd", culture, DateTimeStyles.None, out DateTime fiscalStart))
            throw new ArgumentException($"fiscalStartDate must be in yyyy-MM-dd format. Received '{fiscalStartDate}'.", nameof(fiscalStartDate));
        if (!DateTime.TryParseExact(fiscalEndDate, "yyyy-MM-dd", culture, DateTimeStyles.None, out DateTime fiscalEnd))
            throw new ArgumentException($"fiscalEndDate must be in yyyy-MM-dd format. Received '{fiscalEndDate}'.", nameof(fiscalEndDate));

        // Ensure the fiscalStart is before or equal to fiscalEnd
        if (fiscalStart > fiscalEnd)
            throw new ArgumentException("fiscalStartDate must be on or before fiscalEndDate.");

        // We'll store the results here
        var output = new List<Dictionary<string, string>>();

        // Loop week by week until the fiscal end date is passed.
        //    We track weekStartDate incrementally to avoid drifting.
        var weekStartDate = fiscalStart;
        int weekNo = 1;
        // Weeks are counted from the fiscal start date, not from calendar Sundays. 2024-07-01 to
        // 2025-06-30 is 365 days, giving 53 weeks; week 53 is the single day 2025-06-30.
        while (weekStartDate <= fiscalEnd)
        {
            // weekEndDate = weekStartDate + 6 days
            var weekEndDate = weekStartDate.AddDays(6);

            // If weekEndDate > fiscalEnd, cap it at fiscalEnd
            if (weekEndDate > fiscalEnd)
                weekEndDate = fiscalEnd;

            // Add to output
            output.Add(new Dictionary<string, string>
    {
        { "week_no",        weekNo.ToString(CultureInfo.InvariantCulture) },
        { "week_start_date", weekStartDate.ToString("yyyy-MM-dd", culture) },
        { "week_end_date",   weekEndDate.ToString("yyyy-MM-dd", culture)   }
    });

            // The next week starts 7 days after current weekStartDate
            weekStartDate = weekStartDate.AddDays(7);
            weekNo++;
        }

        return output;
    }

    public static Dictionary<string, string>? GetFiscalYearRange(Collection collection, string fiscalYear)
    {
        // A missing document gives today/today, while a missing array or unmatched year gives
        // null. The first matching entry wins.
        var calendarDoc = collection.GetDocument("calendar_1");
        // If the doc doesn't exist -> fall back to today for both start and end
        if (calendarDoc == null)
            return new Dictionary<string, string>
            {
                { "start", DateHelpers.GetDateToday() },
                { "end",  DateHelpers.GetDateToday() }
            };

        // Retrieve the "fiscal_year_ranges" array
        var fiscalYearRanges = calendarDoc.GetArray("fiscal_year_ranges");
        if (fiscalYearRanges == null)
            return null;

        // Enumerate each dictionary in the array
        for (int i = 0; i < fiscalYearRanges.Count; i++)
        {
            var rangeDict = fiscalYearRanges.GetDictionary(i);
            if (rangeDict == null)
                continue;

            // Check for the matching fiscal year string
            var fy = rangeDict.GetInt("fiscal_year").ToString();
            // An ordinal string comparison, so the caller's text must equal the stored year's
            // text exactly.
            if (fy == fiscalYear)
            {
                // Extract "start" and "end"
                var start = rangeDict.GetString("start");
                var end = rangeDict.GetString("end");

                // Return them in a dictionary
                return new Dictionary<string, string>
                {
                    { "start", start },
                    { "end",   end   }
                };
            }
        }

        // If never matched, return null
        return null;
    }

    public static Dictionary<string, string>? GetWeekRangeFormDate(Collection collection, string date)
    {
        // Get the current fiscal year from the database
        var currentFiscalYearNullable = GetCurrentFiscalYear(collection);
        // A stored fiscal year of 0 becomes "0", which is not empty and therefore continues to the
        // range lookup.
        string? currentFiscalYear = currentFiscalYearNullable.HasValue
            ? currentFiscalYearNullable.Value.ToString()
            : null;

        if (string.IsNullOrEmpty(currentFiscalYear))
        {
            return null;
        }

        // Get the fiscal year range for the current fiscal year
        var fiscalRange = GetFiscalYearRange(collection, currentFiscalYear);
        // Also reached when the fiscal year has no range entry. Because the document's existence
        // was already checked above, today/today never arrives here.
        if (fiscalRange == null)
        {
            // No range found for the current fiscal year
            return null;
        }

        // Generate the list of weeks from start/end
        var weeks = GenerateWeekStartEndDates(fiscalRange["start"], fiscalRange["end"]);
        // GenerateWeekStartEndDates throws on unparsable or reversed range strings rather than
        // returning null.
        if (weeks == null)
        {
            return null;
        }
        // Find the week that contains our date
        foreach (var week in weeks)
        {
            // Weeks do not overlap, so at most one can contain the date. An unparsable date
            // matches none.
            if (DateHelpers.IsDateBetween(date, week["week_start_date"], week["week_end_date"]))
            {
                return week; // Return the entire week dictionary
            }
        }

        return null; // not found in any week
    }

    /// <summary>
    /// Returns the first day of the current month one year ago in "yyyy-MM-dd" format
    /// (e.g., "2024-03-01" when today is in March 2025).
    /// Returns an empty string on error.
    /// </summary>
    public static string FirstDayLastYear()
    {
        try
        {
            // The day is always 1, so a leap-day date cannot make the constructor fail.
            var now = DateTime.Now;

            // Create a new date for the first day of the same month in the previous year
            var firstDayLastYear = new DateTime(now.Year - 1, now.Month, 1);

            // Format as "yyyy-MM-dd"
            return firstDayLastYear.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
        }
        catch
        {
            return string.Empty;
        }
    }

    /// <summary>
    /// Returns the year from the specified date string.
    /// For example, for "2025-01-03" it returns 2025.
    /// </summary>
    public static int GetYearFromDate(string date)
    {
        try
        {
            // Attempt to parse the date in "yyyy-MM-dd" format
            if (!DateTime.TryParseExact(
                    date,
                    "yyyy-MM-dd",
                    CultureInfo.InvariantCulture,
                    DateTimeStyles.None,
                    out var parsedDate))
            {
                // Could not parse; return 0
                return 0;
            }

            // Return the Year portion
            return parsedDate.Year;
        }
        catch
        {
            // If anything unexpected happens, return 0
            return 0;
        }
    }

    /// <summary>
    /// Converts "HH:mm" time to 12-hour format with AM/PM, e.g. "14:33" -> "2:33 PM".
    /// Returns an empty string on any error or if input is null/blank.
    /// </summary>
    public static string FormatTime(string time)
    {
        // if time is empty or null => return ""
        if (string.IsNullOrWhiteSpace(time))
            return string.Empty;

        try
        {
            // Parse the string as HH:mm in 24-hour format
            var parsedTime = DateTime.ParseExact(time, "HH:mm", CultureInfo.InvariantCulture, DateTimeStyles.None);

            // Format to something like "2:33 PM"
            // "h:mm tt" => single-digit hour (2:33 PM), "tt" => AM/PM
            return parsedTime.ToString("h:mm tt", CultureInfo.InvariantCulture);
        }
        catch
        {
            // If parsing fails => return ""
            return string.Empty;
        }
    }

    /// <summary>
    /// Attempt to parse a date string "yyyy-MM-dd" and return the Month portion (1–12).
    /// If the input is invalid or not strictly in "yyyy-MM-dd" format, return 0.
    /// </summary>
    public static int GetMonthNumber(string date)
    {
        // If null or empty => return 0
        if (string.IsNullOrWhiteSpace(date))
            return 0;

        // Requires the exact yyyy-MM-dd text; anything else gives 0.
        try
        {
            // Attempt to parse
            if (!DateTime.TryParseExact(
                    date,
                    "yyyy-MM-dd",
                    CultureInfo.InvariantCulture,
                    DateTimeStyles.None,
                    out var parsedDate))
            {
                return 0;
            }

            // Format back to ensure the input was exactly in "yyyy-MM-dd" form.
            string reFormatted = parsedDate.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);

            // If original wasn't exactly the same, return 0
            if (!string.Equals(reFormatted, date, StringComparison.Ordinal))
                return 0;

            // Return the month (1..12)
            return parsedDate.Month;
        }
        catch
        {
            return 0;
        }
    }

    /// <summary>
    /// Given an integer month number [1..12], return the abbreviated month name,
    /// e.g. 1 -> "Jan", 2 -> "Feb", ... 12 -> "Dec".
    /// If month is outside 1..12, returns an empty string.
    /// </summary>
    public static string GetShortMonthName(int month)
    {
        if (month < 1 || month > 12)
            return string.Empty;

        // The abbreviated names array is zero-based and has 13 entries, so month - 1 maps 1 to 12 onto
        // the real names.
        return CultureInfo
            .InvariantCulture
            .DateTimeFormat
            .AbbreviatedMonthNames[month - 1];  // abbreviatedMonthNames[0] => "Jan"
    }

    /// <summary>
    /// Attempt to parse a date string and return the year portion (e.g. 2025).
    /// If the input is invalid, return 0.
    /// </summary>
    public static int GetYear(string date)
    {
        // If null or empty => return 0
        if (string.IsNullOrWhiteSpace(date))
            return 0;

        // A lenient parse, unlike GetYearFromDate, which requires exactly yyyy-MM-dd.
        try
        {
            // Attempt to parse
            if (!DateTime.TryParse(date, CultureInfo.InvariantCulture, DateTimeStyles.None, out var parsedDate))
            {
                return 0; // If parsing fails
            }

            // If it parses, return the "Year" portion
            return parsedDate.Year;
        }
        catch
        {
            return 0;
        }
    }


}

/// <summary>
/// The dates are kept as strings and are parsed by FiscalYearResult.SearchFiscalYearDate.
/// </summary>
public class FiscalPeriod
{
    public string Start { get; set; } = string.Empty;
    public string End { get; set; } = string.Empty;
    public string FiscalYear { get; set; } = string.Empty;
}

/// <summary>
/// Same week arithmetic as DateHelpers.GetFiscalWeekNumberAndYear, but here the fiscal year is the
/// end date's year. Start 2024-07-01, end 2025-06-30, date 2024-07-15 gives (3, 2025).
/// </summary>
public static class FiscalYearResult
{
    /// <summary>
    /// Calculates the week number (Sunday-start) and the fiscal year 
    /// based on the provided date, fiscal year start date, and fiscal year end date.
    /// </summary>
    /// <param name="date">The date for which the week number and fiscal year are to be determined.</param>
    /// <param name="fiscalStart">The start date of the fiscal year.</param>
    /// <param name="fiscalEnd">The end date of the fiscal year.</param>
    /// <returns>
    /// A tuple representing the 1-based week number (Sunday-start) and the fiscal year.
    /// </returns>
    public static (int WeekNumber, int FiscalYear) GetFiscalWeekNumberAndYear(DateTime date, DateTime fiscalStart, DateTime fiscalEnd)
    {
        // Validate that fiscalEnd is not before fiscalStart
        if (fiscalEnd < fiscalStart)
        {
            // Shifted by one year at most, as in the string version.
            throw new Exception("Fiscal year end date must be after the start date.");
        }

        int fiscalYear;

        // Determine the fiscal year for the given date
        if (date >= fiscalStart && date <= fiscalEnd)
        {
            // The date belongs to the current fiscal year
            fiscalYear = fiscalEnd.Year;
        }
        else if (date < fiscalStart)
        {
            // The date belongs to the previous fiscal year
            fiscalStart = fiscalStart.AddYears(-1);
            fiscalEnd = fiscalEnd.AddYears(-1);
            fiscalYear = fiscalEnd.Year;
        }
        else
        {
            // The date belongs to the next fiscal year
            fiscalStart = fiscalStart.AddYears(1);
            fiscalEnd = fiscalEnd.AddYears(1);
            fiscalYear = fiscalEnd.Year;

        }

        // Calculate the number of days between the date and the fiscal year start
        int totalDays = (date - fiscalStart).Days;

        // Determine the 7-day week number counted from the fiscal year start
        int weekNumberSunday = (int)Math.Ceiling((totalDays + 1) / 7.0);


        return (weekNumberSunday, fiscalYear);
    }


    /// <summary>
    /// Searches the provided list of fiscal periods for a period that includes the specified date.
    /// Returns the fiscal period that contains the date, or the last period if none is found.
    /// </summary>
    /// <param name="date">The date to search within the fiscal periods.</param>
    /// <param name="periods">The list of fiscal periods to search through.</param>
    /// <returns>The matching <see cref="FiscalPeriod"/> that includes the date, or the last period as a fallback.</returns>
    public static FiscalPeriod SearchFiscalYearDate(DateTime date, List<FiscalPeriod> periods)
    {
        // Iterate through the list of fiscal periods to find a matching range
        foreach (var period in periods)
        {
            // Parse the start and end strings of the fiscal period into DateTime
            DateTime startDate = DateTime.Parse(period.Start);
            // Parsed with the current culture. An unparsable Start or End throws.
            DateTime endDate = DateTime.Parse(period.End);

            // Check if the provided date falls within the current fiscal period's range
            if (date >= startDate && date <= endDate)
            {
                // Return a new FiscalPeriod with data
                return new FiscalPeriod
                {
                    Start = period.Start,
                    End = period.End,
                    FiscalYear = period.FiscalYear
                };
            }
        }

        // Fallback: if no exact match is found, return the last period's range
        return new FiscalPeriod
        {
            Start = periods.Last().Start,
            End = periods.Last().End,
            FiscalYear = periods.Last().FiscalYear
        };
    }
}
}
