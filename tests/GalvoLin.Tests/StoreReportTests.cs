/*
 * Tests the store-report endpoints end to end. Each test logs in a client, reads a report, then
 * makes data through the API or by writing documents straight into the local store, and reads the
 * report again. Store-wide figures are checked as before-and-after differences, and listed rows
 * are picked out by the ids the test made. Report fills in today's range and the None filter,
 * Invoice builds and posts a cash receipt, Save writes a raw document, and Rows and D pick rows
 * and read numbers that may be null. The tests share one PosApp fixture and the static suffix U.
 */
using Couchbase.Lite;
using Newtonsoft.Json.Linq;
using Xunit;
using static GalvoLin.Tests.PosApp;

namespace GalvoLin.Tests;

/// <summary>
/// The store reports (api/store-reports/...) read what the program's own jobs saved. The program replicates with the
/// gateway, so store-wide figures are checked as the change that this test's own data makes, and listed rows are
/// found by the ids the test made.
/// </summary>
public class StoreReportTests : IClassFixture<PosApp>
{
    /// <summary>
    /// xUnit builds one PosApp for the whole class, so every test uses the same database through
    /// _app.Documents and its logged-in clients.
    /// </summary>
    private readonly PosApp _app;
    public StoreReportTests(PosApp app) => _app = app;

    /// <summary>
    /// Static, so it is made once per test run: the first 8 of the 32 hex digits of a GUID in "N"
    /// format. It is appended to ids, notes and names so rows made by this run can be told apart
    /// from rows already in the store.
    /// </summary>
    static readonly string U = Guid.NewGuid().ToString("N")[..8];
    /// <summary>
    /// Recomputed on each read, and compared as a plain string with the dates the reports return.
    /// </summary>
    static string Today => DateTime.Now.ToString("yyyy-MM-dd");

    /// <summary>Posts a report over today (filter None) unless the form names other dates; returns data.</summary>
    static async Task<JToken> Report(HttpClient client, string name, params (string Key, string Value)[] form)
    {
        // Copies the caller's fields, then adds each default only if the caller gave no field with
        // that key. Passing ("date_from", "") therefore keeps the empty value instead of Today,
        // which the last test relies on.
        var fields = form.ToList();
        foreach (var f in new[] { ("filter", "None"), ("date_from", Today), ("date_to", Today) })
            if (!form.Any(e => e.Key == f.Item1)) fields.Add(f);
        // The form is posted to api/store-reports/ followed by the report name.
        var answer = await Json(await client.PostAsync("api/store-reports/" + name, Form(fields.ToArray())));
        // A refused report fails the test with the server's message, so tests that expect a
        // refusal post directly instead of calling Report.
        Assert.True((bool)answer["success"], (string)answer["message"]);
        // Only the data part is returned; callers index into info_rs, rs or other keys themselves.
        return answer["data"];
    }

    /// <summary>An invoice through api/check-in/create-invoice (CustomerCheckInTests.Receipt: 12 % tax, paid in cash), edited first.</summary>
    static async Task<string> Invoice(HttpClient client, string customerId, string employeeId, Action<JObject> edit,
        params (string, string, double[])[] services)
    {
        // The shared receipt is parsed into a JObject so fields can be set or replaced before it
        // is posted.
        var receipt = JObject.Parse(CustomerCheckInTests.Receipt(customerId, null, services));
        // Sets which associate the invoice is credited to, which the associate-filtered reports
        // later check.
        receipt["employeeId"] = employeeId;
        // The edit is optional; passing null posts the receipt as built.
        edit?.Invoke(receipt);
        var answer = await Json(await client.PostAsync("api/check-in/create-invoice", Form(("receipt", receipt.ToString()))));
        Assert.True((bool)answer["success"], (string)answer["message"]);
        // The server answers with an id that starts with "invoice_"; cutting that prefix gives the
        // bare id that report rows carry in their id fields.
        return ((string)answer["data"]).Substring("invoice_".Length);
    }

    /// <summary>Saves a document as replication from the head office (or another store) would bring it.</summary>
    void Save(string id, string body)
    {
        // The document gets the caller's id, so each call needs a fresh id to add a new record.
        var doc = new MutableDocument(id);
        // The bodies use unquoted keys and single-quoted strings, which the Json.NET parser
        // accepts. Each top-level property is copied across as it is.
        foreach (var (key, value) in JObject.Parse(body)) doc.SetValue(key, value);
        // The document is written into the program's database without going through the API, so
        // the reports must pick it up the same way they pick up replicated data.
        _app.Documents.Save(doc);
    }

    /// <summary>
    /// Keeps the report's row order and compares the key as a string, so numeric ids must be passed
    /// as strings.
    /// </summary>
    static IEnumerable<JToken> Rows(JToken data, string key, string id) => data["info_rs"].Where(r => (string)r[key] == id);
    /// <summary>
    /// A JSON null reads as 0, so a day or field with no figure yet still gives a usable
    /// difference; any other non-number token would fail the cast.
    /// </summary>
    static double D(JToken t) => t.Type == JTokenType.Null ? 0 : (double)t;

    /// <summary>
    /// Weekly payments are checked per column of the week: today's column must grow by exactly what
    /// this test adds.
    /// </summary>
    [Fact]
    public async Task Weekly_payments_add_todays_expenses_deposits_and_cash_register_summary()
    {
        var client = await _app.LoggedInClient();
        // Returns the report together with today's position among the weekDates properties;
        // FindIndex gives -1 if today is not listed.
        async Task<(JToken Data, int Day)> Week()
        {
            var data = await Report(client, "weekly-payments", ("week_date", Today));
            // Property order in weekDates gives the column index used for every weekly array in
            // the report.
            return (data, ((JObject)data["weekDates"]).Properties().ToList().FindIndex(p => (string)p.Value == Today));
        }
        // Snapshot taken before adding anything, because today's columns may already hold
        // replicated or earlier figures.
        var (before, day) = await Week();

        // The responses are not checked here; the assertions below cover them through the report:
        // 12.5 + 7.25 = 19.75.
        await client.PostAsync("api/store-expense/add", Form(("associate_id", "10001"), ("reason", "Lunch"), ("amount", "12.5")));
        await client.PostAsync("api/store-expense/add", Form(("associate_id", "10003"), ("reason", "Thread"), ("amount", "7.25")));
        await client.PostAsync("api/bank-deposit/add", Form(("associate_id", "10003"), ("store_code", StoreCode), ("notes", U),
            ("deposit_date", Today), ("deposit_amount", "300.5")));
        // The register list read next is searched for an open register of manager 10001, which
        // this save is expected to leave.
        Assert.True((bool)(await Json(await client.PostAsync("api/cash-register/save-todays-balance",
            Form(("manager_id", "10001"), ("total_hundreds", "1"), ("total_balance", "100")))))["success"]);
        var registers = (await Json(await client.PostAsync("api/cash-register/cash-register-today", Form(("filter", "today")))))["data"]["cashRegisterList"];
        // First throws if no such register is listed, failing the test at this point.
        var register = registers.Select(r => r["cashRegister"]).First(r => (string)r["manager_id"] == "10001" && (string)r["status_type"] == "open");
        // These figures reappear in the asserts below: cash 120.5, visa 40, tip 3, a difference of
        // -2.5 and a bank deposit of 150.
        Assert.True((bool)(await Json(await client.PostAsync("api/cash-register/update-payment-summery", Form(("register_id", (string)register["register_id"]),
            ("manager_id", "10001"), ("actual_cash", "120.5"), ("actual_visa", "40"), ("actual_tip", "3"), ("total_diff", "-2.5"), ("amount_deposit", "150")))))["success"]);

        // Two days after today, wrapping within the week; for example, day 6 gives 1. This never
        // equals day or day + 1, so the columns checked below stay apart.
        var other = (day + 2) % 7; // a whole-number amount reads back as a long
        // A whole-number amount of 20 dated on that other day, to show the report reads whole
        // numbers and puts them in the right column.
        Save("store_expense_" + U, $"{{type: 'store_expense', branch_id: '{StoreCode}', amount: 20, date: '{((JObject)before["weekDates"]).Properties().ElementAt(other).Value}'}}");

        var (after, _) = await Week();
        // Reads the value at index day in both snapshots, with nulls as 0, and subtracts.
        double Change(string path) => D(after.SelectToken(path)[day]) - D(before.SelectToken(path)[day]);
        Assert.Equal(19.75, Change("weeksExpense"), 2);
        Assert.Equal(300.5, Change("deposit_amount"), 2);
        Assert.Equal(Today, (string)after["deposit_date"][day]);
        Assert.Equal(120.5, Change("weeksPayments.cash"), 2);
        Assert.Equal(40, Change("weeksPayments.visa"), 2);
        Assert.Equal(3, Change("weeksPayments.tip"), 2);
        Assert.Equal(150, Change("weeksBankDeposit"), 2);
        // Checked as an absolute value rather than a difference.
        Assert.Equal(-2.5, (double)after["weeksCashRegDiff"][day], 2);
        // Also absolute: the document dated two days away must not spill into the column right
        // after today.
        Assert.Equal(0, (double)after["weeksExpense"][(day + 1) % 7]);
        Assert.Equal(20, D(after["weeksExpense"][other]) - D(before["weeksExpense"][other]), 2);
        // the report is the logged-in store's, whatever store the form names
        var named = await Report(client, "weekly-payments", ("week_date", Today), ("store_id", "9999"));
        Assert.Equal(after["weeksExpense"].ToString(), named["weeksExpense"].ToString());
    }

    /// <summary>
    /// Hours come from the seeded December data; tips are shared out by each associate's approved
    /// hours in the store.
    /// </summary>
    [Fact]
    public async Task Time_sheet_tips_and_associate_hours_follow_the_head_office_store_hours()
    {
        // December 2026 is the seeded range; the comment below gives the seeded entries.
        var client = await _app.LoggedInClient();
        (string, string)[] december = { ("date_from", "2026-12-01"), ("date_to", "2026-12-31") };

        // Seed: Maria 8 + 8 + 8, Anh 8 + 1.5 (Overtime) + 7.5, Daniel 5.5 + 2 (Training) + 6.
        var sheet = await Report(client, "time-sheet-report", december);
        // ToDictionary throws on a repeated employeeId, so this also requires one row per
        // associate.
        var hours = sheet["info_rs"].ToDictionary(r => (string)r["employeeId"], r => (double)r["totalHrs"]);
        // The sums include the Overtime and Training entries; for example, 8 + 1.5 + 7.5 = 17 for
        // the second associate.
        Assert.Equal(24, hours["10001"]);
        Assert.Equal(17, hours["10002"]);
        Assert.Equal(13.5, hours["10003"]);
        // Only the first row's cost center is checked, so the check depends on the report's row
        // order.
        Assert.Equal("CC-3221", (string)sheet["info_rs"][0]["costCenter"]);

        // Append builds a new sequence, so december itself keeps just the two date fields.
        var associates = await Report(client, "associate-report", december.Append(("id", "10003")).ToArray());
        Assert.Equal(13.5, (double)associates["info_rs"].Single()["hoursWorked"]);

        // A tip paid today is shared by approved hours (54.5 in the store over a range holding today and December).
        var wide = new[] { ("date_from", string.CompareOrdinal(Today, "2026-12-01") < 0 ? Today : "2026-12-01"),
                           ("date_to", string.CompareOrdinal(Today, "2026-12-31") > 0 ? Today : "2026-12-31") };
        // Single requires the store-tip report to return exactly one summary row for the store.
        var storeTipsBefore = (await Report(client, "store-tip-report", wide))["info_rs"].Single();
        // Adds a second payment copied from the first one's fields, with type Tip and 10.9 as the
        // amount, on a 10.0 Alterations invoice.
        await Invoice(client, "tip" + U, "10001", r => ((JArray)r["invoicePayment"]).Add(new JObject(((JObject)r["invoicePayment"][0]).Properties())
            { ["paymentType"] = "Tip", ["transTotalAmount"] = 10.9, ["transAmount"] = 10.9 }), ("1", "Alterations", new[] { 10.0 }));
        var storeTips = (await Report(client, "store-tip-report", wide))["info_rs"].Single();
        // The tip, the count of invoices carrying a tip and the invoice count must each grow by
        // exactly this one invoice.
        Assert.Equal(10.9, (double)storeTips["tipAmount"] - (double)storeTipsBefore["tipAmount"], 2);
        Assert.Equal(1, (long)storeTips["tipsNoInv"] - (long)storeTipsBefore["tipsNoInv"]);
        Assert.Equal(1, (long)storeTips["noInv"] - (long)storeTipsBefore["noInv"]);

        var tips = (await Report(client, "tip-report", wide))["info_rs"];
        // The row is found by the employeeId value exactly as this report writes it.
        var anh = tips.Single(t => (string)t["employeeId"] == "T4ZZ0 00010002");
        // 54.5 = 24 + 17 + 13.5, the store's approved hours over the range.
        Assert.Equal(54.5, (double)anh["totalHourstore"]);
        // The share is hours over store hours times all tips in the range; with 10.9 alone, 17 /
        // 54.5 × 10.9 = 3.4.
        Assert.Equal(17 / 54.5 * (double)storeTips["tipAmount"], (double)anh["earningAmount"], 6);
        Assert.DoesNotContain(tips, t => (string)t["employeeName"] == "Priya Sharma");

        // a correction entry (negative hours) counts for nothing in the store's hours either, so the shares add up to the tips
        Save("store_hours_" + U, $"{{type: 'store_hours', branch_id: '{StoreCode}', hours_list: [" + string.Join(",", new[] { "3.0", "-1.0" }.Select(h =>
            $"{{logged_date: '{Today}', employee_id: '10003', branch_id: '{StoreCode}', pay_code: 'Regular', approve_hrs: {h}}}")) + "]}");
        // Uses tipAmount from the earlier snapshot, since no tip was added. The shares must still
        // sum to it after entries of 3.0 and -1.0 for 10003 today.
        Assert.Equal((double)storeTips["tipAmount"], (await Report(client, "tip-report", wide))["info_rs"].Sum(t => (double)t["earningAmount"]), 6);
    }

    [Fact]
    public async Task Sales_stock_and_service_reports_show_the_invoices_entered_today()
    {
        var client = await _app.LoggedInClient();
        // Sums every bar of the sales chart for the given grouping, so any grouping should give
        // the same total.
        async Task<double> Sales(string type) => (await Report(client, "sales-summary-report", ("type", type)))["rs"]["yaxis"].Sum(v => (double)v);
        // Totals by service id; ToDictionary throws if a service id repeats.
        async Task<Dictionary<string, double>> Services() => (await Report(client, "service-summary-report"))["info_rs"]
            .ToDictionary(s => (string)s["serviceId"], s => (double)s["total"]);
        // Picks this store's row; Single fails if there is none or more than one.
        async Task<JToken> Flash() => (await Report(client, "flash-report"))["info_rs"].Single(r => (string)r["branchCode"] == StoreCode);
        var salesBefore = await Sales("Day");
        var servicesBefore = await Services();
        var flashBefore = await Flash();

        var cus = "walk" + U;
        // Two invoices for one new customer: Alterations at 14 and 22 plus a 4.1 product, then Dry
        // Cleaning at 22 and 6.5.
        var first = await Invoice(client, cus, "10002", null, ("1", "Alterations", new[] { 14.0, 22.0 }), ("11", "Products", new[] { 4.1 }));
        var second = await Invoice(client, cus, "10002", null, ("12", "Dry Cleaning", new[] { 22.0, 6.5 }));
        // Sub-totals 40.1 + 28.5; bills 40.32 + 4.59 and 31.92.
        foreach (var type in new[] { "Day", "Hour", "Month", "Year" }) Assert.Equal(salesBefore + 68.6, await Sales(type), 2);
        // Service totals include the 12 % tax: 36 × 1.12 = 40.32, 4.1 × 1.12 = 4.592, read as
        // 4.59, and 28.5 × 1.12 = 31.92.
        var services = await Services();
        Assert.Equal(40.32, services["1"] - servicesBefore.GetValueOrDefault("1"), 2);
        Assert.Equal(4.59, services["11"] - servicesBefore.GetValueOrDefault("11"), 2);
        Assert.Equal(31.92, services["12"] - servicesBefore.GetValueOrDefault("12"), 2);
        var flash = await Flash();
        // 40.32 + 4.59 + 31.92 = 76.83, the taxed bills, unlike the chart above, which grows by
        // the 68.6 of sub-totals.
        Assert.Equal(76.83, D(flash["totalActual"]) - D(flashBefore["totalActual"]), 2);
        Assert.Equal(4.59, D(flash["productActual"]) - D(flashBefore["productActual"]), 2);
        Assert.Equal(31.92, D(flash["dryCleaningActual"]) - D(flashBefore["dryCleaningActual"]), 2);
        Assert.Equal(76.83, D(flash["salesRegularActual"]) - D(flashBefore["salesRegularActual"]), 2);
        // The ty field is expected to grow by 2 over the two invoices.
        Assert.Equal(2, D(flash["ty"]) - D(flashBefore["ty"]));

        var items = await Report(client, "store-items-report", ("associate_id", "10002"));
        // Compared as an ordered sequence, so the report's row order matters.
        Assert.Equal(new[] { "Item 1", "Item 2", "Item 1" }, Rows(items, "id", first).Select(r => (string)r["itemName"]));
        var stock = await Report(client, "stock-report", ("report_type", "all"));
        // One row per service line of the first invoice, each with its taxed total.
        Assert.Equal(new[] { 40.32, 4.59 }, Rows(stock, "id", first).Select(r => (double)r["serviceTotal"]));
        Assert.Equal(2, Rows(await Report(client, "stock-report", ("report_type", "rack")), "id", first).Count());
        var rack = await Report(client, "associate-productivity-report", ("working_status", "rack"), ("associate_id", "10002"));
        Assert.Equal(new[] { "Alterations" }, Rows(rack, "id", first).Select(r => (string)r["serviceName"]));
        var products = await Report(client, "product-invoices-report");
        // The product row shows the untaxed 4.1; the dry-cleaning invoice has no product line, so
        // it gives no row.
        Assert.Equal(4.1, (double)Rows(products, "id", first).Single()["itemTotal"]);
        Assert.Empty(Rows(products, "id", second));
        var dryclean = await Report(client, "dryclean-report");
        // Dry-cleaning rows list each item's untaxed price separately rather than the line total.
        Assert.Equal(new[] { 22.0, 6.5 }, Rows(dryclean, "id", second).Select(r => (double)r["price"]));
        var transactions = await Report(client, "transaction-report");
        // The helper's receipt is paid in cash in full, so the balance left is 0.
        Assert.Equal("Cash", (string)Rows(transactions, "id", second).Single()["paymentType"]);
        Assert.Equal(0, (double)Rows(transactions, "id", second).Single()["totalBalance"]);
        var history = (await Report(client, "customer-history-report", ("customer_id", cus)))["info_rs"];
        // Order sorts the bills ascending, so the report's own order is not tested.
        Assert.Equal(new[] { 4.59, 31.92, 40.32 }, history.Select(h => (double)h["totalBill"]).Order());

        var associate = (await Report(client, "associate-report", ("id", "10002")))["info_rs"].Single();
        // Only lower bounds, because the associate's figures also hold earlier invoices from the
        // same range.
        Assert.True((double)associate["invoiceEntered"] >= 2 && (double)associate["productSalesValue"] >= 4.59);
        Assert.True((double)associate["twMonthSales"] >= (double)associate["saleInvoicesEntered"] && (double)associate["saleInvoicesEntered"] >= 76.83);
        Assert.True((double)associate["twMonthAverageSale"] > 0 && (double)associate["twMonthAverageOfProductSales"] > 0);
    }

    /// <summary>
    /// Checks reports keyed by referral, corporate account, coupon and ranking dimension against
    /// two invoices made for one customer.
    /// </summary>
    [Fact]
    public async Task Referral_corporate_coupon_and_top_performance_reports_find_their_invoices()
    {
        var client = await _app.LoggedInClient();
        // Every key carries U so each report filter finds only this run's invoices.
        string referrer = "ref" + U, coupon = "cp" + U, accountType = "Hotel" + U, cus = "cc" + U;
        async Task<JToken> Flash() => (await Report(client, "flash-report"))["info_rs"].Single(r => (string)r["branchCode"] == StoreCode);
        var flashBefore = await Flash();
        // A 50.0 Alterations invoice marked as a referral, with a coupon on the invoice and on its
        // first service, a quantity of 2 and a 7.5 discount.
        var referred = await Invoice(client, cus, "10003", r =>
        {
            r["referalOrCorp"] = "Referral"; r["referalOrCorpId"] = referrer; r["referralOrCorpName"] = "Jane Doe";
            r["discountId"] = coupon; r["discountName"] = "10% off"; r["invoiceServices"][0]["discountId"] = coupon;
            r["totalQty"] = 2; r["totalDiscount"] = 7.5;
        }, ("1", "Alterations", new[] { 50.0 }));
        // the pick-up saves the invoice back through the program's invoice model
        var picked = (JObject)(await Json(await client.PostAsync("api/transaction/single-invoice", Form(("id", referred)))))["data"];
        picked["status"] = "Completed";
        Assert.True((bool)(await Json(await client.PostAsync("api/transaction/checkout-invoice",
            Form(("invoice_id", referred), ("drawer_status", "No"), ("receipt", picked.ToString())))))["success"]);
        var corporate = await Invoice(client, cus, "10003", r =>
        {
            r["referalOrCorp"] = "Corporate"; r["referalOrCorpId"] = "501"; r["referralOrCorpName"] = "Burnaby Hotel Group"; r["accountType"] = accountType;
        }, ("1", "Alterations", new[] { 20.0, 30.0 }));
        var flash = await Flash();

        // The flash discount grows by the 7.5 set on the referred invoice.
        Assert.Equal(7.5, D(flash["disc"]) - D(flashBefore["disc"]), 2);
        var referral = (await Report(client, "referral-invoices-report", ("referralor_corp_id", referrer)))["info_rs"].Single();
        // 56.0 = 50 × 1.12; the 7.5 discount set on the receipt is not taken off this bill.
        Assert.Equal((referred, 56.0), ((string)referral["id"], (double)referral["totalBill"]));
        var corpRows = Rows(await Report(client, "corporate-report"), "id", corporate).ToList();
        // One row per item price of the corporate invoice, with 20 and 30 in that order.
        Assert.Equal(new[] { 20.0, 30.0 }, corpRows.Select(r => (double)r["price"]));
        Assert.Equal("88 Hotel Way, Burnaby, BC", (string)corpRows[0]["address"]);
        var customerCorp = (await Report(client, "customer-corporate-report", ("corporate_type", accountType)))["info_rs"].Single();
        // 56.0 = (20 + 30) × 1.12 for the corporate invoice.
        Assert.Equal(("501", 56.0), ((string)customerCorp["corporateId"], (double)customerCorp["totalBill"]));
        var coupons = (await Report(client, "coupon-report", ("discount_id", coupon)))["info_rs"].Single();
        // Counts come from the referred invoice: one invoice, the taxed 56.0, and the totalQty of
        // 2 set in the edit.
        Assert.Equal((referred, 1, 56.0, 2), ((string)coupons["id"], (int)coupons["totalInvoice"], (double)coupons["totalBill"], (int)coupons["totalQty"]));
        var serviceCoupons = (await Report(client, "service-coupon-report", ("discount_id", coupon)))["info_rs"].Single();
        // The service coupon row belongs to this customer and counts 1.
        Assert.Equal((cus, 1), ((string)serviceCoupons["cusId"], (int)serviceCoupons["totalQty"]));

        // By default keeps rows whose total is above 0 and sorts them from highest to lowest.
        async Task<JToken> Top(string dimension, string condition = ">", string amount = "0", string sort = "DESC") =>
            (await Report(client, "top-performance-report", ("dimension", dimension), ("condition", condition), ("amount_value", amount), ("sort", sort)))["info_rs"];
        // 100 = 50 + 20 + 30, the untaxed sub-totals of both invoices for the customer.
        Assert.Equal(100.0, (double)(await Top("Customer")).Single(r => (string)r["customer_id"] == cus)["total_amount"]);
        // Only the referred invoice carries this referrer, so its 50 is the total.
        Assert.Equal(50.0, (double)(await Top("Referral")).Single(r => (string)r["referral_or_corp_id"] == referrer)["total_amount"]);
        Assert.Contains(await Top("Corporate"), r => (string)r["referal_or_corp_id"] == "501" && (double)r["total_amount"] >= 50);
        Assert.Contains(await Top("Associate"), r => (string)r["employee_id"] == "10003" && (string)r["job_class"] == "Associate");
        Assert.Contains(await Top("Store"), r => (string)r["mall"] == "Riverside Centre" && (double)r["total_amount"] >= 100);
        Assert.Contains(await Top("Service"), r => (string)r["service"] == "Alterations");
        Assert.Contains(await Top("Department"), r => (string)r["department"] == "Pants & Skirts");
        // The customer's total is exactly 100, so it is left out by a strict less-than.
        Assert.DoesNotContain(await Top("Customer", "<", "100"), r => (string)r["customer_id"] == cus);
        // An unknown dimension still succeeds, since Report asserts success, but lists nothing.
        Assert.Empty(await Top("Nobody"));

        // another store's invoice counts for no dimension of this store
        Save("invoice_9999" + U, $"{{type: 'invoice', store_id: '9999', date: '{Today}', invoice_services: [{{service_id: 'S{U}', service_name: 'Other {U}', total_bill: 500, " +
            $"item_list: [{{item_id: 'X{U}', item_name: 'Other {U}', department_id: 'D{U}', department_name: 'Other {U}', item_total: 500}}]}}]}}");
        // Each row is searched as serialized text, so the other store's names must appear in no
        // field of any row.
        foreach (var dimension in new[] { "Item", "Service", "Department" })
            Assert.DoesNotContain(await Top(dimension), r => r.ToString().Contains("Other " + U));
        // dry-cleaning lines, whole-number totals too, kept by the condition and amount and ranked in the asked order
        Save("invoice_dc" + U, $"{{type: 'invoice', store_id: '{StoreCode}', date: '{Today}', invoice_services: [" +
            string.Join(",", new[] { "2801", "2.5", "2800.5" }.Select(b => $"{{service_id: '12', service_name: 'Dry Cleaning', total_bill: {b}}}")) + "]}");
        // Of the bills 2801, 2.5 and 2800.5, only 2800.5 and 2801 reach 2800. In ascending order
        // they rank 1 and 2, and the whole list is compared, so no other row may reach 2800.
        var dryCleaners = await Top("Dry Cleaners", ">=", "2800", "ASC");
        Assert.Equal(new[] { (1, 2800.5), (2, 2801.0) }, dryCleaners.Select(r => ((int)r["ctr"], (double)r["total_amount"])));
        // An unsupported operator and an amount written with a thousands comma must both be
        // refused with these messages.
        foreach (var (condition, amount, message) in new[] { ("LIKE", "0", "Unsupported comparison operator."), (">", "1,000", "Amount must be numeric.") })
        {
            // Posted directly rather than through Report, because Report would fail the test on a
            // refusal.
            var refused = await Json(await client.PostAsync("api/store-reports/top-performance-report", Form(("filter", "today"),
                ("dimension", "Customer"), ("condition", condition), ("amount_value", amount))));
            Assert.False((bool)refused["success"]);
            Assert.StartsWith(message, (string)refused["message"]);
        }
    }

    [Fact]
    public async Task Customer_reports_count_the_stores_customers_and_their_sales()
    {
        var client = await _app.LoggedInClient();
        // The customer report gives one summary row; its counts are compared before and after.
        async Task<JToken> Customers() => (await Report(client, "customer-report"))["info_rs"].Single();
        // Sums the billed totals over every row the region filter returns.
        async Task<double> Region() => (await Report(client, "customer-related-report", ("filter_region", "5")))["info_rs"].Sum(r => (double)r["totalBill"]);
        var before = await Customers();
        var regionBefore = await Region();

        var withEmail = await CustomerCheckInTests.CreateCustomer(client, "Report" + U, "Mail");
        // Made with an empty email, so it counts as a customer but not as a customer with email.
        await CustomerCheckInTests.CreateCustomer(client, "Report" + U, "NoMail", extra: ("email", ""));
        await Invoice(client, withEmail, "10001", null, ("1", "Alterations", new[] { 25.0 }));

        var after = await Customers();
        long Change(string key) => (long)after[key] - (long)before[key];
        // Two customers, one with email, both new, and one invoice.
        Assert.Equal((2, 1, 2, 1), (Change("overallCustomer"), Change("overallCustomerEmail"), Change("newCustomer"), Change("totalInvoices")));
        // Sales figures use the untaxed 25.
        Assert.Equal(25, (double)after["totalSales"] - (double)before["totalSales"], 2);
        Assert.Equal(25, (double)after["salesNewCustomerEmail"] - (double)before["salesNewCustomerEmail"], 2);
        // The region figure uses the taxed bill: 25 × 1.12 = 28.
        Assert.Equal(28, await Region() - regionBefore, 2);
        // Only the first row's region name is checked.
        Assert.Equal("Lower Mainland", (string)(await Report(client, "customer-related-report", ("filter_region", "5")))["info_rs"][0]["regionName"]);
    }

    /// <summary>
    /// Saves a refund, a buyback and a redo against one invoice through the transaction endpoints,
    /// then finds each in its report.
    /// </summary>
    [Fact]
    public async Task Refund_buyback_and_redo_reports_list_what_the_transaction_jobs_saved()
    {
        var client = await _app.LoggedInClient();
        // Sub-total 60, so the bill is 60 × 1.12 = 67.2, the total_inv_bill sent below.
        var id = await Invoice(client, "rr" + U, "10002", null, ("1", "Alterations", new[] { 50.0 }), ("12", "Dry Cleaning", new[] { 10.0 }));
        // The stored receipt is read back and sent as it is as customer_receipt with each saved
        // record.
        var receipt = (await Json(await client.PostAsync("api/transaction/single-invoice", Form(("id", id)))))["data"].ToString();
        // Snapshot of this store's flash refund figure before the refund.
        var flashBefore = D((await Report(client, "flash-report"))["info_rs"].Single(r => (string)r["branchCode"] == StoreCode)["refund"]);
        foreach (var kind in new[] { "refund", "buyback", "redo" })
        {
            // Invoice, customer and id fields are each sent under two keys, since the reports
            // below look rows up by invoiceId or invId. The refund lists service 1 twice; the
            // others list service 12 once.
            var items = new JObject { ["type"] = kind, ["store_id"] = StoreCode, ["date"] = Today, ["invoice_id"] = id, ["inv_id"] = id,
                ["cus_id"] = "rr" + U, ["customer"] = "Rita " + kind, ["customer_name"] = "Rita " + kind, ["employee_id"] = "10002",
                ["total_bill"] = 56.0, ["total_inv_bill"] = 67.2, ["description"] = kind + " " + U, ["branch_name"] = "Riverside Centre",
                ["total_after_disc"] = 50.0, ["refund_items_list"] = kind == "refund"
                    ? new JArray(new JObject { ["service_id"] = "1" }, new JObject { ["service_id"] = "1" })
                    : new JArray(new JObject { ["service_id"] = "12" }) };
            var saved = await Json(await client.PostAsync($"api/transaction/{kind}-invoice",
                Form(("order_items", items.ToString()), ("customer_receipt", receipt), ("inv_status", "Paid"))));
            Assert.True((bool)saved["success"], (string)saved["message"]);
            await Task.Delay(1100); // record ids are made to the second
        }
        // Single requires exactly one refund row for this invoice.
        var refund = Rows(await Report(client, "refund-report"), "invoiceId", id).Single();
        Assert.Equal(("refund " + U, 56.0), ((string)refund["description"], (double)refund["totalBill"]));
        Assert.Equal("Rita buyback", (string)Rows(await Report(client, "buyback-report"), "invId", id).Single()["customer"]);
        // The redo lists only service 12 and is found under the dry_clean type.
        var redo = Rows(await Report(client, "redo-report", ("redo_type", "dry_clean")), "invoiceId", id).Single();
        Assert.Equal(("Rita redo", 67.2, "Riverside Centre"), ((string)redo["customerName"], (double)redo["totalBill"], (string)redo["branchName"]));
        // a refund of two services counts its total once
        Assert.Equal(50.0, D((await Report(client, "flash-report"))["info_rs"].Single(r => (string)r["branchCode"] == StoreCode)["refund"]) - flashBefore, 2);
        // The alteration redo type shows nothing for this invoice, because its redo lists only
        // service 12.
        Assert.Empty(Rows(await Report(client, "redo-report", ("redo_type", "alteration")), "invoiceId", id));
    }

    [Fact]
    public async Task Reports_with_no_dates_and_no_filter_are_refused_and_unknown_choices_give_empty_lists()
    {
        var client = await _app.LoggedInClient();
        // Posted directly with neither dates nor a filter; Report would have added both.
        var refused = await Json(await client.PostAsync("api/store-reports/associate-report", Form(("id", "10001"))));
        Assert.False((bool)refused["success"]);
        // An unknown chart grouping succeeds but gives no x-axis labels.
        Assert.Empty((await Report(client, "sales-summary-report", ("type", "Week")))["rs"]["xaxis"]);
        Assert.Empty((await Report(client, "customer-history-report", ("customer_id", "nobody" + U)))["info_rs"]);
        Assert.Empty((await Report(client, "coupon-report", ("discount_id", "none" + U)))["info_rs"]);
        // An associate id with no rows gives an empty list rather than a refusal.
        Assert.Empty((await Report(client, "associate-report", ("id", "10004")))["info_rs"]);
        // filter None with the date fields posted empty takes each report's default range
        foreach (var r in new[] { "associate-report", "flash-report", "associate-productivity-report", "sales-summary-report",
                     "store-items-report", "stock-report", "referral-invoices-report" })
            Assert.StartsWith("From ", (string)(await Report(client, r, ("date_from", ""), ("date_to", "")))["daterange"]);
    }
}
