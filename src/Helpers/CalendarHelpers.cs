using Couchbase.Lite;
using Newtonsoft.Json.Linq;

namespace GalvoLin.Helpers;

/// <summary>
/// Provides helper methods for calendar-related operations.
/// </summary>
public static class CalendarHelpers
{
    /// <summary>
    /// Gets the date range for the specified filter date from the given collection.
    /// </summary>
    /// <param name="filterDate">The filter date.</param>
    /// <param name="collection">The collection to search in.</param>
    /// <returns>A dictionary containing the start and end dates of the filter date range.</returns>
    public static Dictionary<string, string> GetFilterDateRange(string filterDate, Collection collection)
    {
        // Couchbase Lite returns null for a missing document, and this method then returns null.
        var calendar = collection.GetDocument("calendar_1");

        if (calendar is null)
        {
            return null;
        }

        var document = calendar.ToDictionary();
        // The indexer throws KeyNotFoundException if the document has no "calendar" key.
        Console.WriteLine(document["calendar"]);

        return new Dictionary<string, string>
    {
        { "start", "2024-01-01" },
        { "end", "2024-01-01" }
    };
    }


    /// <summary>
    /// Gets the dates of the quarters based on the fiscal year and the provided date.
    /// </summary>
    /// <param name="fiscal">The fiscal year.</param>
    /// <param name="date">The date to find the quarters for.</param>
    /// <param name="periods">The array of periods.</param>
    /// <returns>A dictionary containing the quarter information.</returns>
    public static Dictionary<string, string> GetDatesQuarters(int fiscal, string date, JArray periods)
    {

        // Returns null for null periods, for a date not in yyyy-MM-dd form, or when no period
        // matches. Callers must handle null.
        if (periods is null)
        {
            return null;
        }

        // Parse the date to find its corresponding period
        if (!DateTime.TryParseExact(date, "yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out DateTime parsedDate))
        {
            return null;
        }

        // Periods are checked in array order, and the first match wins.
        foreach (var period in periods)
        {
            var start = period["start"]?.ToString();
            var end = period["end"]?.ToString();
            // If fiscal_year cannot be converted to int, ToObject throws out of this method. That
            // exception is not caught here.
            var fiscalYear = period["fiscal_year"];

            if (!string.IsNullOrWhiteSpace(start) && !string.IsNullOrWhiteSpace(end) && fiscalYear != null)
            {
                if (DateTime.TryParseExact(start, "yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out var startDate) &&
                    DateTime.TryParseExact(end, "yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out var endDate))
                {
                    var fiscalYearValue = fiscalYear.ToObject<int>();

                    // Both bounds are inclusive. A period from 2024-01-01 to 2024-01-28 contains
                    // both of those days.
                    if (startDate <= parsedDate && parsedDate <= endDate && fiscalYearValue == fiscal)
                    {
                        // start and end are returned as the original strings from the period.
                        return new Dictionary<string, string>
                    {
                        { "start", start },
                        { "end", end },
                        { "name", period["name"]?.ToString() ?? string.Empty },
                        { "fiscal_year", fiscalYearValue.ToString() }
                    };
                    }
                }
            }
        }

        return null;
    }

    /// <summary>
    /// Gets the fiscal year boundaries based on the fiscal year and the array of periods.
    /// </summary>
    /// <param name="fiscal">The fiscal year.</param>
    /// <param name="periods">The array of periods.</param>
    /// <returns>A tuple containing the start date of P01 and the end date of P12 for the specified fiscal year.</returns>
    public static Tuple<string, string> GetFiscalYearBoundaries(int fiscal, JArray periods)
    {
        string P01 = string.Empty;
        string P12 = string.Empty;

        if (periods is not null)
        {
            foreach (var period in periods)
            {
                var name = period["name"]?.ToString();
                // A missing fiscal_year reads as 0.
                int fiscalYear = period["fiscal_year"]?.ToObject<int>() ?? 0;

                // Later matches overwrite earlier ones, so the last P01 and the last P12 in the
                // array win. A name that is not found leaves an empty string.
                if (name == "P01" && fiscalYear == fiscal)
                {
                    P01 = period["start"]?.ToString() ?? string.Empty;
                }

                if (name == "P12" && fiscalYear == fiscal)
                {
                    P12 = period["end"]?.ToString() ?? string.Empty;
                }
            }
        }

        return new Tuple<string, string>(P01, P12);
    }

    /// <summary>
    /// Gets the start and end dates of a fiscal year quarter based on the fiscal year and quarter number.
    /// </summary>
    /// <param name="fiscal">The fiscal year.</param>
    /// <param name="quarters">The array of quarters.</param>
    /// <param name="number">The quarter number.</param>
    /// <returns>A tuple containing the start date and end date of the specified quarter.</returns>
    public static Tuple<string, string> GetFiscalYearQuarter(int fiscal, JArray quarters, int number)
    {
        string start = string.Empty;
        string end = string.Empty;

        if (quarters is not null)
        {
            foreach (var quarter in quarters)
            {
                var name = quarter["name"];
                var year = quarter["fiscal_year"];

                if (name is not null && year is not null)
                {
                    int y = year.ToObject<int>();
                    int.TryParse(name.ToString(), out int q); // q stays 0 when the name is not a number

                    // The last matching quarter wins. With no match, both values stay empty.
                    if (q == number && y == fiscal)
                    {
                        start = quarter["start"]?.ToString() ?? string.Empty;
                        end = quarter["end"]?.ToString() ?? string.Empty;
                    }
                }
            }
        }

        return new Tuple<string, string>(start, end);
    }

    /// <summary>
    /// Gets the current fiscal period based on the provided array of periods.
    /// </summary>
    /// <param name="periods">The array of periods.</param>
    /// <returns>A dictionary containing the start and end dates of the current fiscal period.</returns>
    public static Dictionary<string, string> GetCurrentFiscalPeriod(JArray periods)
    {
        if (periods is null)
        {
            return null;
        }

        // Uses the local server date. Fiscal year is not considered, so the first period
        // containing today wins.
        var today = DateTime.Today;
        var todayString = today.ToString("yyyy-MM-dd");

        foreach (var period in periods)
        {
            var start = period["start"]?.ToString();
            var end = period["end"]?.ToString();

            if (!string.IsNullOrWhiteSpace(start) && !string.IsNullOrWhiteSpace(end))
            {
                if (DateTime.TryParseExact(start, "yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out var startDate) &&
                    DateTime.TryParseExact(end, "yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out var endDate) && startDate <= today && today <= endDate)
                {
                    // end is today, not the period's end, so the range runs from the period start
                    // to date.
                    return new Dictionary<string, string>
                {
                    { "start", start },
                    { "end", todayString }
                };
                }
            }
        }

        return null;
    }
}
