/*
 * Tests for the dashboard endpoints: top tiles, budget projections, date filters, sales graph,
 * announcements, and top services with visits by time of day. Today's figures are read, new
 * invoices are made through the check-in helpers, and the difference is asserted. This keeps
 * results independent of invoices already saved. Expected projections and date ranges come from
 * the same store_data.json seed that Seed loads. Several tests save documents straight into the
 * fixture's store to stand for records replicated from head office or another store.
 */
using System.Globalization;
using Couchbase.Lite;
using Newtonsoft.Json.Linq;
using Xunit;
using static GalvoLin.Tests.PosApp;

namespace GalvoLin.Tests;

/// <summary>
/// The dashboard jobs over invoices and customers made through the program (CustomerCheckInTests helpers)
/// and the head-office seed (calendar_1, fy_budget_3221_2026, announcements, store hours).
/// Figures over today's invoices are compared before and after this test's own invoices.
/// </summary>
public class DashboardTests : IClassFixture<PosApp>
{
    private readonly PosApp _app;
    const string D = "api/dashboard/";
    /// <summary>
    /// Loaded once from the working directory. Projections are computed from its fiscal calendar
    /// and budget arrays.
    /// </summary>
    static readonly JObject Seed = JObject.Parse(File.ReadAllText("store_data.json"));

    public DashboardTests(PosApp app) => _app = app;

    /// <summary>
    /// Unlike the other files' helpers, this one fails the test when success is false and shows the
    /// server's message.
    /// </summary>
    static async Task<JToken> Data(HttpClient client, string job, params (string, string)[] form)
    {
        var answer = await Json(await client.PostAsync(D + job, Form(form)));
        Assert.True((bool)answer["success"]!, (string?)answer["message"]);
        return answer["data"]!;
    }

    /// <summary>An invoice of the given services whose customer is of the given kind ("" = walk in).</summary>
    static async Task Invoice(HttpClient client, string customer, string kind, string express, params (string, string, double[])[] services)
    {
        // The customer kind goes in referalOrCorp, and only the first service gets the express
        // flag.
        var receipt = JObject.Parse(CustomerCheckInTests.Receipt(customer, null, services));
        receipt["referalOrCorp"] = kind;
        receipt["invoiceServices"]![0]!["express"] = express;
        var answer = await Json(await client.PostAsync("api/check-in/create-invoice", Form(("receipt", receipt.ToString()))));
        Assert.True((bool)answer["success"]!, (string?)answer["message"]);
    }

    /// <summary>
    /// One budget value per fiscal week, in week order.
    /// </summary>
    static double[] Budget(string field) => Seed["fy_budget_3221_2026"]![field]!.Select(v => (double)v).ToArray();

    [Fact]
    public async Task Top_tiles_add_todays_invoices_by_customer_kind_and_service_and_count_new_customers()
    {
        var client = await _app.LoggedInClient();
        // The tiles sit under data inside the returned data.
        var before = (await Data(client, "get-top-tiles", ("filter", "today")))["data"]!;

        var customer = await CustomerCheckInTests.CreateCustomer(client, "Tile", "Counter");
        // Sub-totals of 64.5 (walk-in), 10 (referral) and 20 (corporate, express).
        await Invoice(client, customer, "", "no", ("1", "Alterations", new[] { 14.0, 22.0 }), ("12", "Dry Cleaning", new[] { 22.0, 6.5 }));
        await Invoice(client, customer, "Referral", "no", ("11", "Products", new[] { 10.0 }));
        await Invoice(client, customer, "Corporate", "express", ("1", "Alterations", new[] { 20.0 }));
        var note = "Call me " + customer;
        // A new ticket shows up in the tiles' appoint_rem list as an unseen notice for the store.
        await client.PostAsync("api/request-items/add-ticket", Form(("employee_id", "10002"), ("request_type", "supplies"), ("status", "New"), ("description", note)));

        var after = await Data(client, "get-top-tiles", ("filter", "today"));
        var today = DateTime.Now.ToString("yyyy-MM-dd");
        Assert.Equal((today, today), ((string)after["start_date"]!, (string)after["end_date"]!));
        var notice = after["appoint_rem"]!.Single(n => (string)n["comments"]!["message"]! == note);
        Assert.Equal(("not_seen", "3221"), ((string)notice["seen_status"]!, (string)notice["comments"]!["store_id"]!));
        // The difference this test's invoices made to a tile.
        double Added(string tile) => (double)after["data"]![tile]! - (double)before[tile]!;
        Assert.Equal(94.5, Added("total_inv_amount"), 2);   // sub_totals 64.5 + 10 + 20
        Assert.Equal(64.5, Added("walkin"), 2);
        Assert.Equal(10.0, Added("refferal"), 2);
        Assert.Equal(20.0, Added("corp"), 2);
        // The corporate invoice counts toward both corp and cust_corp.
        Assert.Equal(20.0, Added("cust_corp"), 2);
        // 28.5 × 1.12 = 31.92.
        Assert.Equal(31.92, Added("dc_amounts"), 2);        // the dry-cleaning line, tax included
        Assert.Equal(11.2, Added("prod_amounts"), 2);       // the product line
        // Only the corporate invoice was marked express.
        Assert.Equal(1.0, Added("total_rush_inv"));
        Assert.Equal(1.0, Added("cust_counts"));
        Assert.Equal(94.5, Added("amt_yearly"), 2);

        // A day's projection is a seventh of its fiscal week in the store's budget.
        var range = Seed["calendar_1"]!["fiscal_year_ranges"]!.Single(r =>
            string.CompareOrdinal((string)r["start"]!, today) <= 0 && string.CompareOrdinal(today, (string)r["end"]!) <= 0);
        // Zero-based fiscal week, counted in whole weeks. For example, 20 days after the range
        // start gives week 2.
        var week = (DateTime.Today - DateTime.Parse((string)range["start"]!)).Days / 7;
        // With no budget for that fiscal year, every projection is expected to be 0.
        var budget = Seed["fy_budget_3221_" + (string)range["fiscal_year"]!];
        foreach (var (tile, field) in new[] { ("projected_dc", "dry_clean"), ("projected_walk", "walk_in"), ("projected_reff", "referral"),
                     ("projected_corp", "corporate"), ("projected_prod", "products") })
            Assert.Equal(budget == null ? 0 : (double)budget[field]![week]! / 7, (double)after["data"]![tile]!, 6);
    }

    [Fact]
    public async Task Projected_tiles_sum_the_budget_weeks_the_range_covers_and_nothing_across_two_fiscal_years()
    {
        var client = await _app.LoggedInClient();
        var full = (await Data(client, "get-top-tiles", ("filter", "fiscal_year_full")))["data"]!;
        // The full fiscal year's projection is the sum of every budget week.
        Assert.Equal(Budget("corporate").Sum(), (double)full["projected_corp"]!, 6);
        Assert.Equal(Budget("referral").Sum(), (double)full["projected_reff"]!, 6);

        // 2026-03-01 is in fiscal week 9 and 2026-03-14 in week 11 (weeks counted from 2026-01-01).
        var march = (await Data(client, "get-top-tiles", ("filter", "none"), ("dateFrom", "2026-03-01"), ("dateTo", "2026-03-14")))["data"]!;
        // Indices 8 to 10 are fiscal weeks 9 to 11.
        Assert.Equal(Budget("dry_clean")[8..11].Sum(), (double)march["projected_dc"]!, 6);
        Assert.Equal(Budget("walk_in")[8..11].Sum(), (double)march["projected_walk"]!, 6);
        // The seed's store hours of 2026-12-07..11: Regular, Overtime and Training hours all count.
        var hours = await Data(client, "get-top-tiles", ("filter", "none"), ("dateFrom", "2026-12-07"), ("dateTo", "2026-12-11"));
        Assert.Equal(33.0, (double)hours["data"]!["staff_hrs"]!);

        // A range reaching into the next fiscal year projects nothing.
        var across = (await Data(client, "get-top-tiles", ("filter", "none"), ("dateFrom", "2026-12-20"), ("dateTo", "2027-01-05")))["data"]!;
        Assert.Equal(0.0, (double)across["projected_corp"]!);
    }

    [Fact]
    public async Task Date_filters_resolve_from_the_fiscal_calendar_and_none_without_dates_means_this_month()
    {
        var client = await _app.LoggedInClient();
        // Returns the resolved range as "start..end".
        async Task<string> Range(params (string, string)[] form)
        {
            var d = await Data(client, "get-top-tiles", form);
            return $"{d["start_date"]}..{d["end_date"]}";
        }
        var today = DateTime.Now.ToString("yyyy-MM-dd");
        var month = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1);
        // With filter none and no dates, the range runs from the first to the last day of the
        // current month.
        Assert.Equal($"{month:yyyy-MM-dd}..{month.AddMonths(1).AddDays(-1):yyyy-MM-dd}", await Range(("filter", "none")));
        Assert.Equal("2026-02-02..2026-02-09", await Range(("filter", "none"), ("dateFrom", "2026-02-02"), ("dateTo", "2026-02-09")));
        // Year to date runs from the seed's fiscal year start to today.
        Assert.Equal($"2026-01-01..{today}", await Range(("filter", "year_to_date")));
        Assert.Equal("2026-01-01..2026-03-31", await Range(("filter", "fiscal_year_quarter_1")));
        Assert.Equal("2025-01-01..2025-12-31", await Range(("filter", "last_fiscal_year")));

        // An impossible month is refused.
        var bad = await Json(await client.PostAsync(D + "get-top-tiles", Form(("filter", "none"), ("dateFrom", "2026-13-01"), ("dateTo", "2026-12-31"))));
        Assert.False((bool)bad["success"]!);
    }

    [Fact]
    public async Task Sales_graph_gives_each_weekday_its_planned_share_from_the_schedule_and_todays_sales()
    {
        var client = await _app.LoggedInClient();
        // A planned week of its own (a Saturday in a far year), saved through api/sa/add-schedule.
        var saturday = new DateTime(2040 + Random.Shared.Next(50), 1, 7).AddDays(7 * Random.Shared.Next(40));
        saturday = saturday.AddDays(DayOfWeek.Saturday - saturday.DayOfWeek);
        var days = new[] { "sunday", "monday", "tuesday", "wednesday", "thursday", "friday", "saturday" };
        var plan = new JObject { ["weekNo"] = "1", ["weekDate"] = saturday.ToString("yyyy-MM-dd"), ["rushCapacity"] = 3 };
        // Planned figures of 10.5 to 16.5 for Sunday to Saturday, with forecasts of 0 to 600.
        for (var i = 0; i < 7; i++) { plan[days[i]] = 10 + i + 0.5; plan[days[i] + "ForeCast"] = 100 * i; }
        var shift = new JObject
        {
            ["branchId"] = StoreCode, ["employeeId"] = "10003", ["timeIn"] = "09:00", ["timeOut"] = "17:00", ["capacityChk"] = "no", ["brManagerId"] = "10001",
            ["employeeMagic"] = 35, ["shiftDate"] = saturday.ToString("yyyy-MM-dd"), ["notes"] = "", ["paycode"] = "Regular", ["sendMail"] = "no",
            ["breakTimings"] = "30", ["employeeBranch1"] = StoreCode, ["employeeBranch2"] = "", ["employeeBranch3"] = "", ["employeeFirstName"] = "Daniel",
            ["employeeHourlyRate"] = 17.85, ["employeeJobClass"] = "Associate", ["employeeLastName"] = "Kowalski",
        };
        var saved = await Json(await client.PostAsync("api/sa/add-schedule", Form(("schedule", new JArray(shift).ToString()),
            ("proj_schedule", plan.ToString()), ("week_end_date", saturday.ToString("yyyy-MM-dd")))));
        Assert.Equal("Saved successfully", (string)saved["message"]!);
        // an invoice replicated from head office with a whole-number sub_total (read back as an integer)
        _app.Documents.Save(new MutableDocument("invoice_hq" + saturday.Ticks)
            .SetString("type", "invoice").SetString("store_id", StoreCode).SetString("date", saturday.ToString("yyyy-MM-dd")).SetInt("sub_total", 40));

        // Each row is [weekday, planned, sold]. Only Saturday has sales: the 40 from the
        // head-office invoice.
        var planned = await Data(client, "get-sales-graph", ("filter", "none"), ("dateFrom", saturday.AddDays(-6).ToString("yyyy-MM-dd")),
            ("dateTo", saturday.ToString("yyyy-MM-dd")));
        Assert.Equal(new[] { "Sun:10.5:0", "Mon:11.5:0", "Tue:12.5:0", "Wed:13.5:0", "Thu:14.5:0", "Fri:15.5:0", "Sat:16.5:40" },
            planned.Select(r => string.Create(CultureInfo.InvariantCulture, $"{r[0]}:{(double)r[1]!}:{(double)r[2]!}")));

        // Graph rows run Sunday first, so DayOfWeek indexes them directly.
        int weekday = (int)DateTime.Today.DayOfWeek;
        double Sold(JToken graph) => (double)graph[weekday]![2]!;
        var before = await Data(client, "get-sales-graph", ("filter", "today"));
        await CustomerCheckInTests.CreateInvoice(client, await CustomerCheckInTests.CreateCustomer(client, "Graph", "Buyer"));
        // The default invoice adds its 64.5 sub-total to today's bar.
        Assert.Equal(64.5, Sold(await Data(client, "get-sales-graph", ("filter", "today"))) - Sold(before), 2);
    }

    [Fact]
    public async Task Announcements_list_the_active_ones_for_this_store_or_all_branches_and_count_todays()
    {
        var client = await _app.LoggedInClient();
        var collection = _app.Documents;
        var today = DateTime.Now.ToString("yyyy-MM-dd");
        var id = DateTime.UtcNow.Ticks.ToString();   // newest first, as the list is ordered by id
        // Saved directly with the "annoucements" spelling the stored documents use, and with
        // branch 9001 as the sender.
        void Announce(string suffix, string branch, string kind, string status, params string[] assigned)
        {
            var doc = new MutableDocument("annoucements_" + id + suffix);
            foreach (var (k, v) in new (string, object?)[] { ("type", "annoucements"), ("annoucement_id", id + suffix), ("status", status),
                         ("location", "Dashboard"), ("branch_id", branch), ("assigned_branch_id", assigned.Cast<object?>().ToList()),
                         ("annoucements_type", kind), ("manager_id", "10001"), ("title", "T" + id + suffix), ("created_date", today) })
                doc.SetValue(k, v);
            collection.Save(doc);
        }
        var before = await Data(client, "get-announcements");

        Announce("4", "9001", "All Branches", "active");             // head office, to every branch
        Announce("3", "9001", "Selected Branches", "active", StoreCode);
        Announce("2", "9001", "Selected Branches", "active", "9002"); // another store's
        Announce("1", "9001", "All Branches", "inactive");

        var d = await Data(client, "get-announcements");
        var titles = d["annoucement_list"]!.Select(a => (string)a["title"]!).ToList();
        // Only active announcements for all branches, or assigned to this store, are listed, with
        // the higher id first.
        Assert.Equal(new[] { "T" + id + "4", "T" + id + "3" }, titles.Where(t => t.StartsWith("T" + id)));
        Assert.Contains("Holiday hours", titles);   // the seed's, of branch 3221
        Assert.Equal("Riverside Centre", (string)d["annoucement_list"]!.Single(a => (string)a["title"]! == "Holiday hours")["mall"]!);
        // The first entry carries the name the server looks up for manager 10001.
        Assert.Equal("Santos", (string)d["annoucement_list"]![0]!["employee_name"]!);
        // Today's count covers every status but not another store's.
        Assert.Equal((int)before["annoucement_count"]! + 3, (int)d["annoucement_count"]!);
    }

    [Fact]
    public async Task Top_services_and_departments_and_visits_by_time_of_day_add_each_new_invoice()
    {
        var client = await _app.LoggedInClient();
        async Task<(Dictionary<string, double> Services, Dictionary<string, double> Departments, double[] Visits)> Read()
        {
            var top = await Data(client, "get-top-service-depart", ("filter", "today"));
            // Maps each list's entry names to their total_bill.
            Dictionary<string, double> Map(string list) => top[list]!.ToDictionary(s => (string)s["name"]!, s => (double)s["total_bill"]!);
            // Three counts: morning, afternoon, night.
            var visits = (await Data(client, "get-customers-visitings", ("filter", "today"))).Select(v => (double)v).ToArray();
            return (Map("serviceslist"), Map("departmentslist"), visits);
        }
        var before = await Read();
        var customer = await CustomerCheckInTests.CreateCustomer(client, "Top", "Service");
        // The hour is taken before the invoice, so it picks the bucket the visit should land in.
        var hour = DateTime.Now.Hour;
        await CustomerCheckInTests.CreateInvoice(client, customer);
        var after = await Read();

        // A name missing before counts as 0.
        double Added(Dictionary<string, double> a, Dictionary<string, double> b, string name) => a[name] - b.GetValueOrDefault(name);
        Assert.Equal(40.32, Added(after.Services, before.Services, "Alterations"), 2);
        Assert.Equal(31.92, Added(after.Services, before.Services, "Dry Cleaning"), 2);
        // The one department's item totals before tax: 36 + 28.5.
        Assert.Equal(64.5, Added(after.Departments, before.Departments, "Pants & Skirts"), 2);   // items' totals before tax
        // Morning up to 13:59, afternoon 14:00-18:59, night 19:00-21:00.
        var expected = before.Visits.ToArray();
        // From 21:00 on, no bucket is expected to change.
        if (hour < 14) expected[0]++; else if (hour < 19) expected[1]++; else if (hour < 21) expected[2]++;
        Assert.Equal(expected, after.Visits);

        // another store's invoice, replicated from head office, is not this store's
        var other = new MutableDocument("invoice_9001_2001").SetString("type", "invoice").SetString("store_id", "9001").SetString("date", "2001-01-15");
        other.SetValue("invoice_services", new List<object> { new Dictionary<string, object> { ["service_id"] = "1", ["service_name"] = "Alterations", ["total_bill"] = 50.0 } });
        _app.Documents.Save(other);
        var none = await Data(client, "get-top-service-depart", ("filter", "none"), ("dateFrom", "2001-01-01"), ("dateTo", "2001-01-31"));
        Assert.Empty(none["serviceslist"]!);
        // The last fiscal year has no visits, so all three counts are 0.
        Assert.Equal(new[] { 0.0, 0.0, 0.0 }, (await Data(client, "get-customers-visitings", ("filter", "last_fiscal_year"))).Select(v => (double)v));
    }
}
