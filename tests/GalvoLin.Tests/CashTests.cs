/*
 * Integration tests for the cash endpoints: bank deposits, store expenses, the cash-register day
 * and the store drawer. Each test gets a logged-in HttpClient from the shared PosApp fixture. It
 * sends form pairs built by Form and parses each reply with Json, both statically imported from
 * PosApp. Later asserts read back what earlier calls in the same test saved, so the steps must run
 * in the order written. CashRegisterDayTests reuses the Post helper and Today string declared
 * here.
 */
using Couchbase.Lite;
using Newtonsoft.Json.Linq;
using Xunit;
using static GalvoLin.Tests.PosApp;

namespace GalvoLin.Tests;

public class CashTests : IClassFixture<PosApp>
{
    private readonly PosApp _app;
    public CashTests(PosApp app) => _app = app;
    /// <summary>
    /// Read once from the local clock when the type is initialised. It is in the same yyyy-MM-dd
    /// form that the server's list filters and returned date fields are compared against.
    /// </summary>
    internal static readonly string Today = DateTime.Now.ToString("yyyy-MM-dd");

    /// <summary>
    /// Internal so the register tests can share it. It posts the pairs as form content and returns
    /// the parsed JSON reply, whatever its success flag.
    /// </summary>
    internal static async Task<JObject> Post(HttpClient c, string url, params (string, string)[] f) => await Json(await c.PostAsync(url, Form(f)));
    static async Task<JObject> Patch(HttpClient c, string url, params (string, string)[] f) => await Json(await c.PatchAsync(url, Form(f)));

    [Fact]
    public async Task Bank_deposits_added_and_updated_are_listed_by_creation_date_in_deposit_date_order()
    {
        var c = await _app.LoggedInClient();
        // The deposit dates lie far from today, yet the list below filters on today. This shows
        // the date range is matched against when a deposit was created, not its deposit_date.
        await Post(c, "api/bank-deposit/add", ("associate_id", "10001"), ("store_code", "3221"), ("notes", "late"), ("deposit_date", "2026-12-20"), ("deposit_amount", "150.25"));
        var docId = (string)(await Post(c, "api/bank-deposit/add", ("associate_id", "10002"), ("store_code", "3221"), ("notes", "early"),
            ("deposit_date", "2026-12-21"), ("deposit_amount", "80")))["data"]["document_id"];
        // This add lacks store_code, notes and amount and is refused. Since total_count stays 2
        // below, a refused add leaves nothing behind.
        Assert.Equal("Failed to save store deposit.", (string)(await Post(c, "api/bank-deposit/add", ("associate_id", "10002"), ("deposit_date", "2026-12-10")))["message"]);
        // The add reply's document_id carries the "store_deposit_" prefix, but update expects the
        // bare id.
        var id = docId.Substring("store_deposit_".Length);
        // Moving this deposit's date before the other one's puts it first in the deposit-date
        // ordering. Changing associate_id changes the employee name the list shows for it.
        var ok = await Patch(c, "api/bank-deposit/update", ("id", id), ("associate_id", "10003"), ("store_code", "3221"), ("notes", "fixed"),
            ("deposit_date", "2026-12-12"), ("deposit_amount", "85.5"));
        // The same document id comes back, so an update rewrites the existing deposit rather than
        // adding one.
        Assert.Equal(docId, (string)ok["data"]["document_id"]);
        Assert.Equal("Document not found.", (string)(await Patch(c, "api/bank-deposit/update", ("id", "nope"), ("deposit_amount", "1")))["message"]);

        var d = (await Post(c, "api/bank-deposit/bank-deposits", ("date_from", Today), ("date_to", Today), ("current_page", "1")))["data"];
        Assert.Equal(2, (int)d["total_count"]);
        // Rows come earliest deposit_date first. The notes are returned as "reason", and the
        // employee name follows the updated associate.
        Assert.Equal(new[] { "fixed:85.5:2026-12-12:Kowalski:3221", "late:150.25:2026-12-20:Santos:3221" },
            d["deposits"].Select(r => $"{r["dp"]["reason"]}:{r["dp"]["amount"]}:{r["dp"]["deposit_date"]}:{r["employee_name"]}:{r["dp"]["store_id"]}"));
        // Update stamps updated_date with the current time, so it starts with today's date.
        Assert.StartsWith(Today, (string)d["deposits"][0]["dp"]["updated_date"]);
        // Page two is empty, yet total_count still counts every match, so a page holds more than
        // two rows.
        var page2 = (await Post(c, "api/bank-deposit/bank-deposits", ("date_from", Today), ("date_to", Today), ("current_page", "2")))["data"];
        Assert.Empty(page2["deposits"]);
        Assert.Equal(2, (int)page2["total_count"]);
        // No current_page is sent here, and a range with no deposits created in it reports zero.
        Assert.Equal(0, (int)(await Post(c, "api/bank-deposit/bank-deposits", ("date_from", "2020-01-01"), ("date_to", "2020-12-31")))["data"]["total_count"]);

        var store = _app.Documents;
        // This document is written straight into the local store and carries a store_id other than
        // the one the API-made deposits got. Its id is exactly "store_deposit_" plus the id sent
        // below.
        store.Save(new MutableDocument("store_deposit_9999" + id).SetString("type", "store_deposit").SetString("store_id", "9999").SetDouble("amount", 60));
        // Although a document with that id exists, update answers not found. The next line shows
        // its amount of 60 is untouched.
        Assert.Equal("Document not found.", (string)(await Patch(c, "api/bank-deposit/update", ("id", "9999" + id), ("deposit_amount", "1")))["message"]);
        Assert.Equal(60, store.GetDocument("store_deposit_9999" + id).GetDouble("amount"));
    }

    [Fact]
    public async Task Store_expenses_added_and_updated_are_paged_by_date_range_with_the_employee()
    {
        var c = await _app.LoggedInClient();
        var ids = new List<string>();
        // Thirteen expenses, with amounts 1.5, 2.5 … 13.5 and reasons r1 … r13.
        for (int i = 1; i <= 13; i++)
        {
            ids.Add((string)(await Post(c, "api/store-expense/add", ("associate_id", "10001"), ("reason", "r" + i), ("amount", i + ".5")))["data"]["expense_id"]);
            await Task.Delay(2); // the id is the store code and a millisecond time stamp
        }
        // Without an amount the add is refused. Its message has no trailing period, unlike the
        // deposit one.
        Assert.Equal("Failed to save store expense", (string)(await Post(c, "api/store-expense/add", ("associate_id", "10001"), ("reason", "no amount")))["message"]);
        var id = ids[0].Substring("store_expense_".Length);
        // Only the first expense is changed: its amount becomes 22.75 and its associate 10003.
        Assert.True((bool)(await Patch(c, "api/store-expense/update", ("id", id), ("associate_id", "10003"), ("reason", "taxi"), ("amount", "22.75")))["success"]);
        Assert.Equal("Document not found", (string)(await Patch(c, "api/store-expense/update", ("id", "nope"), ("associate_id", "10002"), ("amount", "1")))["message"]);

        var p1 = (await Post(c, "api/store-expense/expenses", ("date_from", Today), ("date_to", Today), ("current_page", "1")))["data"];
        var p2 = (await Post(c, "api/store-expense/expenses", ("date_from", Today), ("date_to", Today), ("current_page", "2")))["data"];
        // total_rows counts all 13 matches, while a page holds 12.
        Assert.Equal(13, (int)p1["total_rows"]);
        Assert.Equal(12, p1["expense_list"].Count());
        var all = p1["expense_list"].Concat(p2["expense_list"]).ToList();
        // Thirteen distinct ids across both pages means no row repeats or goes missing between
        // pages.
        Assert.Equal(13, all.Select(r => (string)r["ex"]["id"]).Distinct().Count());
        // Expected sum: 22.75 for the updated expense plus 2.5 through 13.5 (90 + 12 × 0.5 = 96),
        // giving 118.75, compared to six decimals.
        Assert.Equal(22.75 + Enumerable.Range(2, 12).Sum(i => i + 0.5), all.Sum(r => (double)r["ex"]["amount"]), 6);
        var ex = all.Single(r => (string)r["ex"]["id"] == id);
        // The expense date is today and branch_id is the store code. The employee name follows the
        // associate set by the update.
        Assert.Equal($"taxi:{Today}:3221:Kowalski", $"{ex["ex"]["reason"]}:{ex["ex"]["date"]}:{ex["ex"]["branch_id"]}:{ex["employee_name"]}");
        var tomorrow = DateTime.Now.AddDays(1).ToString("yyyy-MM-dd");
        Assert.Equal(0, (int)(await Post(c, "api/store-expense/expenses", ("date_from", tomorrow), ("date_to", tomorrow)))["data"]["total_rows"]);
    }
}

public class CashRegisterDayTests : IClassFixture<PosApp>
{
    private readonly PosApp _app;
    public CashRegisterDayTests(PosApp app) => _app = app;
    static readonly string Today = CashTests.Today;
    static Task<JObject> Post(HttpClient c, string url, params (string, string)[] f) => CashTests.Post(c, url, f);

    [Fact]
    public async Task A_register_day_opens_takes_sales_counts_reconciles_and_closes()
    {
        var c = await _app.LoggedInClient();
        // Opening count: 1 × 100 + 2 × 20 + 3 × 5 + 4 × 1 = 159, matching total_balance.
        var open = await Post(c, "api/cash-register/save-todays-balance", ("manager_id", "10001"), ("total_hundreds", "1"), ("total_twenties", "2"),
            ("total_fives", "3"), ("total_coins_ones", "4"), ("total_balance", "159"));
        Assert.Equal("Cash Register Opened", (string)open["message"]);
        // A second opening on the same day is refused while today's register exists.
        Assert.False((bool)(await Post(c, "api/cash-register/save-todays-balance", ("manager_id", "10001"), ("total_balance", "1")))["success"]);

        var list = (await Post(c, "api/cash-register/cash-register-today", ("filter", "today"), ("current_page", "1")))["data"];
        Assert.Equal(1, (int)list["totalCount"]);
        var row = list["cashRegisterList"].Single();
        Assert.Equal("Santos:3221:open", $"{row["employee"]["employee_name"]}:{row["branch"]["code"]}:{row["cashRegister"]["status_type"]}");
        // Every later register call names this register_id.
        var id = (string)row["cashRegister"]["register_id"];
        // Local function so the register can be read again after closing.
        Task<JObject> Single() => Post(c, "api/cash-register/single-cash-register", ("register_id", id));
        var counts = (await Single())["data"]["cash_register_open"];
        // Stored count keys differ from the form names: total_twenties becomes twenty and
        // total_coins_ones becomes cone. Counts not posted read back as 0.
        Assert.Equal("1 2 3 4 0 0 0 0 159", string.Join(" ", new[] { "hundreds", "twenty", "five", "cone", "ctwo", "conezero", "czerotwofive", "czerozerofive", "total_balance" }.Select(k => counts[k])));

        // Sales: a cash invoice of 72.24, then at checkout a Visa payment of 20, a Discover payment of 15, a cash refund of 10 and a cash payment of another day.
        var invoiceId = await CustomerCheckInTests.CreateInvoice(c, await CustomerCheckInTests.CreateCustomer(c, "Cash", "Day"));
        // The saved invoice is read back so its payment array can be extended and sent again as
        // the checkout receipt.
        var invoice = (JObject)(await Post(c, "api/transaction/single-invoice", ("id", invoiceId)))["data"];
        var payments = (JArray)invoice["invoice_payment"];
        // Builds a payment entry with the snake_case field names the stored invoice uses, not the
        // camelCase of the create receipt.
        JObject Pay(string type, string source, double amount, string date) => new() { ["payment_type"] = type, ["trans_source"] = source,
            ["trans_total_amount"] = amount, ["trans_amount"] = amount, ["trans_date"] = date };
        payments.Add(Pay("Visa", "invoice", 20, Today));
        payments.Add(Pay("Discover", "invoice", 15, Today));
        payments.Add(Pay("Cash", "refund", 10, Today));
        // This cash payment is dated yesterday, so it must not count toward today's stated cash.
        payments.Add(Pay("Cash", "invoice", 100, DateTime.Now.AddDays(-1).ToString("yyyy-MM-dd")));
        Assert.True((bool)(await Post(c, "api/transaction/checkout-invoice", ("invoice_id", invoiceId), ("drawer_status", "No"), ("receipt", invoice.ToString())))["success"]);
        // The 12.5 expense is drawn from the till and lowers stated cash.
        await Post(c, "api/store-expense/add", ("associate_id", "10001"), ("reason", "coffee"), ("amount", "12.5"));

        // Replaces the opening count. Only hundreds = 2 is sent, and the closed register later
        // shows hundreds 2.
        Assert.True((bool)(await Post(c, "api/cash-register/update-todays-balance", ("register_id", id), ("manager_id", "10001"), ("total_hundreds", "2"), ("total_balance", "200")))["success"]);
        Assert.True((bool)(await Post(c, "api/cash-register/update-payment-summery", ("register_id", id), ("manager_id", "10001"), ("actual_cash", "49.74"),
            ("actual_visa", "20"), ("total_end_balance_val", "249.74"), ("total_diff", "0"), ("amount_deposit", "49.74"), ("total_twenties", "3"), ("notes", "ok")))["success"]);
        // The end-of-day job names the register by end_day_id rather than register_id.
        Assert.True((bool)(await Post(c, "api/cash-register/update-todays-end-balance", ("end_day_id", id), ("manager_id", "10001"), ("total_hundreds", "2"), ("total_balance", "200")))["success"]);

        var recon = (await Post(c, "api/cash-register/register-recon", ("register_id", id)))["data"];
        // Stated cash = 72.24 (today's invoice cash) − 10 (cash refund) − 12.5 (expense) = 49.74.
        // The 100 dated yesterday is left out.
        Assert.Equal(72.24 - 10 - 12.5, (double)recon["statedCash"], 6);
        // The two card payments of 20 and 15 land in their own stated totals, and debit stays 0.
        // The opening and end sums are both 200. The summary's cash, notes and twenties are
        // returned as posted, and the status is still open before the drawer closes.
        Assert.Equal("20 15 0 200 200 49.74 ok 3 open", $"{recon["statedVisa"]} {recon["statedDiscover"]} {recon["statedDebit"]} {recon["openSum"]} {recon["endOfDaySum"]} " +
            $"{recon["paymentSummery"]["cash"]} {recon["paymentSummery"]["notes"]} {recon["totalTwenties"]} {recon["statusType"]}");

        // Closing records the associate who closed it, which need not be the manager who opened
        // it.
        Assert.True((bool)(await Post(c, "api/cash-register/close-drawer", ("register_id", id), ("associate_id", "10002")))["success"]);
        var closed = (await Single())["data"];
        // After closing: status "close", closing date today, and closing balance 200 from the end
        // count. The deposit amount 49.74 comes from the payment summary, and hundreds 2 from the
        // updated opening count.
        Assert.Equal($"close 10002 {Today} 200 49.74 2", $"{closed["status_type"]} {closed["closed_by"]} {closed["cash_register_end"]["closing_date"]} " +
            $"{closed["cash_register_end"]["closing_balance"]} {closed["amount_deposit"]} {closed["cash_register_open"]["hundreds"]}");
        // Even after closing, a second opening the same day is still refused.
        Assert.False((bool)(await Post(c, "api/cash-register/save-todays-balance", ("manager_id", "10001"), ("total_balance", "1")))["success"]);
    }

    [Fact]
    public async Task Register_jobs_refuse_an_unknown_register_and_the_store_drawer_opens_for_the_store()
    {
        var c = await _app.LoggedInClient();
        // Each register job answers an unknown id with the same message. The end-of-day job is
        // keyed by end_day_id like above.
        foreach (var (url, key) in new[] { ("update-todays-balance", "register_id"), ("update-todays-end-balance", "end_day_id"), ("register-recon", "register_id"),
                     ("update-payment-summery", "register_id"), ("close-drawer", "register_id") })
            Assert.Equal("Cash register not found.", (string)(await Post(c, "api/cash-register/" + url, (key, "nope")))["message"]);

        // Opening the store drawer saves a store_drawer_history record for the store, dated today,
        // with the reason and source as posted.
        var drawer = await Post(c, "api/cash-register/open-store-drawer", ("reason", "change for a 50"), ("source", "manual"));
        Assert.Equal($"3221 {Today} change for a 50 manual store_drawer_history",
            $"{drawer["data"]["branch_id"]} {drawer["data"]["date"]} {drawer["data"]["reason"]} {drawer["data"]["source"]} {drawer["data"]["type"]}");
    }
}
