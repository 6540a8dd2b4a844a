/*
 * Tests drive the transaction endpoints through a logged-in HTTP client from the PosApp fixture.
 * Customers and invoices are built with the check-in helpers, and the results are checked two
 * ways: through the JSON answers and by reading the local Couchbase Lite collection directly.
 * Post, Invoice and Needles wrap the HTTP calls. Rows and Drawers query stored documents such as
 * drawer history and receipts. PostReceipt posts void, redo, refund and buyback jobs. Each test
 * makes its own customer and invoices and filters results by them, because the fixture's database
 * is shared by every test in the class.
 */
using Couchbase.Lite;
using Couchbase.Lite.Query;
using GalvoLin.Modules;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;
using static GalvoLin.Tests.CustomerCheckInTests;
using static GalvoLin.Tests.PosApp;

namespace GalvoLin.Tests;

/// <summary>
/// One PosApp instance serves all tests here, so documents left by one test stay visible to the
/// next; assertions pick out their own ids or unique reasons rather than counting everything.
/// </summary>
public class TransactionTests : IClassFixture<PosApp>
{
    private readonly PosApp _app;
    public TransactionTests(PosApp app) => _app = app;

    // The program replicates with the gateway, so reasons and ids are made unique per run.
    static readonly string U = Guid.NewGuid().ToString("N")[..8];

    /// <summary>
    /// Every job answers with a JSON object; the tuples become form fields in the order given.
    /// </summary>
    static async Task<JObject> Post(HttpClient c, string job, params (string, string)[] form) =>
        await Json(await c.PostAsync("api/transaction/" + job, Form(form)));

    /// <summary>
    /// For an unknown id, data is a JSON null token rather than a missing key, which callers test
    /// through its Type.
    /// </summary>
    static async Task<JToken> Invoice(HttpClient c, string id) => (await Post(c, "single-invoice", ("id", id)))["data"]!;

    /// <summary>
    /// The cast throws if the answer's data is not numeric, so a refused customer lookup fails the
    /// test here.
    /// </summary>
    static async Task<double> Needles(HttpClient c, string cid) =>
        (double)(await Json(await c.PostAsync("api/customer/customer-needles", Form(("customer_id", cid)))))["data"]!;

    /// <summary>
    /// Reads bypass HTTP, so tests can see exactly what the jobs stored, including fields no
    /// endpoint returns.
    /// </summary>
    Collection Db => _app.Documents;

    /// <summary>
    /// The where text is spliced into the query, and only the compared value is bound as $v;
    /// callers pass fixed fragments ending in a property path. Rows keep only employee_id, source
    /// and branch_id, so existence checks on other fields use the row count.
    /// </summary>
    List<Dictionary<string, object>> Rows(string where, string value)
    {
        using var q = Db.CreateQuery($"SELECT d.employee_id, d.source, d.branch_id FROM {AppConstants.DATABASE_NAME} d WHERE {where} = $v");
        q.Parameters = new Parameters().SetString("v", value);
        // ToList reads every result before the using disposes the query on return.
        return q.Execute().Select(r => (Dictionary<string, object>)r.ToDictionary()).ToList();
    }

    /// <summary>
    /// The fragment expands to d.type = 'store_drawer_history' AND d.reason = $v, so only drawer
    /// records with that exact reason match.
    /// </summary>
    List<Dictionary<string, object>> Drawers(string reason) =>
        Rows("d.type = 'store_drawer_history' AND d.reason", reason);

    /// <summary>
    /// Posts a receipt job the way the till does: the receipt as order_items and the invoice as
    /// single-invoice gave it as customer_receipt. Receipt ids are the store, the POS and the
    /// current second, so each receipt is posted in a second of its own.
    /// </summary>
    static async Task<JObject> PostReceipt(HttpClient c, string job, string invoiceId, string status, string drawer, object order)
    {
        // This polls every 50 ms until the wall-clock second changes. A call starting at 5.97 s
        // waits about 30 ms, while one at 5.01 s waits nearly a second.
        var second = DateTime.Now.Second;
        while (DateTime.Now.Second == second) await Task.Delay(50);
        var inv = await Invoice(c, invoiceId);
        // For an unknown invoice, a bare object holding only the id is sent, so the server's own
        // refusal is what gets tested.
        var receipt = inv.Type == JTokenType.Null ? new JObject { ["id"] = invoiceId }.ToString() : inv.ToString();
        return await Post(c, job, ("inv_status", status), ("drawer_status", drawer),
            ("order_items", JsonConvert.SerializeObject(order)), ("customer_receipt", receipt));
    }

    [Fact]
    public async Task Search_invoice_lists_the_invoices_of_the_month_or_of_the_dates_given()
    {
        var client = await _app.LoggedInClient();
        var cid = await CreateCustomer(client, "Search", "Person");
        // This invoice comes from the helper; the next one is posted directly so its receipt can
        // carry a purchase order number.
        var plain = await CreateInvoice(client, cid);
        var receipt = Receipt(cid, null, ("1", "Alterations", new[] { 14.0, 22.0 }), ("12", "Dry Cleaning", new[] { 22.0, 6.5 }));
        // Replace only changes anything if Receipt serializes corpPo as an empty string with no
        // spaces; otherwise the invoice has no PO and the corp_po assertion fails.
        var corp = await Json(await client.PostAsync("api/check-in/create-invoice",
            Form(("receipt", receipt.Replace("\"corpPo\":\"\"", "\"corpPo\":\"PO-7\"")))));
        // The answer's data is the id with an invoice_ prefix, which is cut off to match the ids
        // the search lists.
        var corpId = ((string)corp["data"]!).Substring("invoice_".Length);

        // With no dates posted, the search is expected to default to the current month. In a
        // 30-day month, that means from day 1 to day 30, via AddMonths(1).AddDays(-1).
        var month = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1);
        var d = (await Post(client, "search-invoice"))["data"]!;
        Assert.Equal(month.ToString("yyyy-MM-dd"), (string)d["date_from"]!);
        Assert.Equal(month.AddMonths(1).AddDays(-1).ToString("yyyy-MM-dd"), (string)d["date_to"]!);
        // Filtering to this test's two ids keeps other tests' invoices in the shared database from
        // affecting the count.
        var mine = d["invoices"]!.Where(i => (string)i["id"]! == plain || (string)i["id"]! == corpId).ToList();
        Assert.Equal(2, mine.Count);
        Assert.All(mine, i => Assert.Equal(72.24, (double)i["total_bill"]!, 2));
        // a purchase order number with letters is read back as written
        Assert.Equal("PO-7", (string)mine.Single(i => (string)i["id"]! == corpId)["corp_po"]!);

        // The range covers all of the previous month and ends the day before this month starts, so
        // an invoice made today must be absent.
        var earlier = (await Post(client, "search-invoice", ("date_from", month.AddMonths(-1).ToString("yyyy-MM-dd")),
            ("date_to", month.AddDays(-1).ToString("yyyy-MM-dd"))))["data"]!["invoices"]!;
        Assert.DoesNotContain(earlier, i => (string)i["id"]! == plain);
    }

    [Fact]
    public async Task Single_invoice_details_and_receipt_history_read_back_the_check_in()
    {
        var client = await _app.LoggedInClient();
        var cid = await CreateCustomer(client, "Detail", "Person");
        var inv = await CreateInvoice(client, cid);

        var single = await Invoice(client, inv);
        Assert.Equal(("Paid", cid, 72.24), ((string)single["status"]!, (string)single["cus_id"]!, (double)single["total_bill"]!));
        // Service ids are the invoice id plus a two-digit index. Order sorts them, so the server's
        // ordering does not matter.
        Assert.Equal(new[] { inv + "00", inv + "01" }, single["invoice_services"]!.Select(s => (string)s["id"]!).Order());
        Assert.All(single["invoice_services"]!, s => Assert.Equal("Navy", (string)s["tags_list"]![0]!["category_name"]!));

        var details = (await Post(client, "invoice-details", ("id", inv)))["data"]!;
        Assert.Equal("1", (string)details["scheduleId"]!);
        Assert.Equal("Standard Price List 2026", (string)details["scheduleName"]!);
        Assert.Equal("Test Customer", (string)details["customerName"]!);
        Assert.Equal(72.24, (double)details["totalBill"]!, 2);
        Assert.Equal(inv, (string)details["invoice"]!["id"]!);

        // Each process entry is joined as item:employee and sorted before comparing.
        var history = (await Post(client, "receipt-history", ("id", inv)))["data"]!;
        Assert.Equal(new[] { "Alterations:Maria Santos", "Dry Cleaning:Maria Santos" },
            history["invoiceProcess"]!.Select(p => $"{p["item_name"]}:{p["employee_id"]}").Order());
        var sale = history["invoiceTransaction"]!.Single();
        // A fully paid check-in gives one SALES transaction whose sales and proceeds both equal
        // the bill.
        Assert.Equal((72.24, 72.24, "SALES"), ((double)sale["sales"]!, (double)sale["proceed"]!, (string)sale["description"]!));

        // An unknown id still gets a receipt-history data object, but its invoiceProcess is a JSON
        // null.
        Assert.Equal(JTokenType.Null, (await Invoice(client, "nope" + U)).Type);
        Assert.Equal(JTokenType.Null, (await Post(client, "receipt-history", ("id", "nope" + U)))["data"]!["invoiceProcess"]!.Type);
    }

    [Fact]
    public async Task Redo_reason_list_gives_the_head_office_redo_reasons_of_the_keyword()
    {
        var client = await _app.LoggedInClient();
        var reasons = (await Post(client, "redo-reason-list", ("keyword", "redo_reason")))["data"]!;
        Assert.Equal(new[] { "c30:Hem length incorrect", "c31:Fit too tight after alteration" },
            reasons.Select(r => $"{r["value"]}:{r["name"]}").Order());
        // An unknown keyword yields an empty array rather than null, since Assert.Empty needs an
        // enumerable.
        Assert.Empty((await Post(client, "redo-reason-list", ("keyword", "no-such-kind")))["data"]!);
    }

    [Fact]
    public async Task Checkout_saves_the_invoice_nets_used_and_earned_needles_and_opens_the_drawer_only_when_asked()
    {
        var client = await _app.LoggedInClient();
        // The customer starts with 10 needles and a store credit entry whose amount is null, so
        // the test can check that saving the customer leaves that null in place.
        var cid = await CreateCustomer(client, "Checkout", "Person", "604-555-0102", ("cust_store_credit", "10"),
            ("store_credit", "[{\"amount\":null}]"));
        var first = await CreateInvoice(client, cid);
        var second = await CreateInvoice(client, cid);

        // The stored invoice is reused as the receipt when it exists. For an unknown id, a minimal
        // object with id and cus_id is built instead. Status and needle fields are overwritten
        // either way.
        async Task<JObject> Checkout(string id, string drawer, double used, double earned)
        {
            var inv = await Invoice(client, id);
            var receipt = inv.Type == JTokenType.Null ? new JObject { ["id"] = id, ["cus_id"] = cid } : (JObject)inv;
            receipt["status"] = "Completed"; receipt["used_needles"] = used; receipt["current_needles"] = earned;
            return await Post(client, "checkout-invoice", ("invoice_id", id), ("drawer_status", drawer), ("receipt", receipt.ToString()));
        }

        Assert.True((bool)(await Checkout(first, "Yes", 3, 5))["success"]!);
        Assert.Equal(12, await Needles(client, cid));   // 10 - 3 used + 5 earned
        var credit = (await Json(await client.PostAsync("api/customer/customer_doc", Form(("customer_id", cid)))))["data"]!["store_credit"]![0]!;
        Assert.Equal(JTokenType.Null, credit["amount"]!.Type);   // the saved customer keeps a null amount null
        Assert.Equal("Completed", (string)(await Invoice(client, first))["status"]!);
        Assert.Equal("Navy", (string)(await Invoice(client, first))["invoice_services"]![0]!["tags_list"]![0]!["category_name"]!);
        // Single asserts that exactly one drawer record carries this reason, so a duplicate
        // opening also fails.
        var drawer = Drawers("checkout receipt no " + first).Single();
        Assert.Equal(("10001", "checkout", "3221"), ((string)drawer["employee_id"], (string)drawer["source"], (string)drawer["branch_id"]));

        // With drawer No, needles still move: 12 - 2 used + 0 earned = 10, but no drawer record is
        // written.
        Assert.True((bool)(await Checkout(second, "No", 2, 0))["success"]!);
        Assert.Equal(10, await Needles(client, cid));
        Assert.Empty(Drawers("checkout receipt no " + second));

        // an unknown invoice is refused and leaves needles and drawer alone
        var unknown = await Checkout("nope" + U, "Yes", 0, 5);
        Assert.False((bool)unknown["success"]!);
        Assert.Equal(10, await Needles(client, cid));
        Assert.Empty(Drawers("checkout receipt no nope" + U));
    }

    [Fact]
    public async Task Void_and_redo_keep_their_receipt_and_give_the_invoice_its_new_status()
    {
        var client = await _app.LoggedInClient();
        var cid = await CreateCustomer(client, "Void", "Person");
        var voided = await CreateInvoice(client, cid);
        var redone = await CreateInvoice(client, cid);

        // An empty drawer_status is sent, and the test only checks the stored receipt and the
        // invoice status.
        var v = await PostReceipt(client, "void-invoice", voided, "Void", "", new { invoice_id = voided, store_id = "3221", employee_id = "10001",
            cus_id = cid, description = "Changed mind " + U, total_inv_bill = 72.24, total_items = 2, type = "void" });
        Assert.True((bool)v["success"]!);
        // The answer's data id names the new receipt document, whose void_id repeats that same id.
        var voidDoc = Db.GetDocument((string)v["data"]!["id"]!)!;
        Assert.Equal((voided, (string)v["data"]!["id"]!, "void"), (voidDoc.GetString("invoice_id"), voidDoc.GetString("void_id"), voidDoc.GetString("type")));
        Assert.Equal(72.24, voidDoc.GetDouble("total_inv_bill"), 2);

        var r = await PostReceipt(client, "redo-invoice", redone, "Redo", "", new { invoice_id = redone, store_id = "3221", employee_id = "10002",
            cus_id = cid, description = "Hem length incorrect", type = "redo",
            refund_items_list = new[] { new { id = redone + "00", service_id = "1", service_name = "Alterations" } } });
        Assert.True((bool)r["success"]!);
        var redoDoc = Db.GetDocument((string)r["data"]!["id"]!)!;
        Assert.Equal((redone, (string)r["data"]!["id"]!, "redo"), (redoDoc.GetString("invoice_id"), redoDoc.GetString("redo_id"), redoDoc.GetString("type")));
        Assert.Equal("Alterations", redoDoc.GetArray("refund_items_list")!.GetDictionary(0)!.GetString("service_name"));

        // The default current-month search is used to see the voided invoice's new status.
        var found = (await Post(client, "search-invoice"))["data"]!["invoices"]!;
        Assert.Equal("Void", (string)found.Single(i => (string)i["id"]! == voided)["status"]!);
        Assert.Equal("Redo", (string)(await Post(client, "invoice-details", ("id", redone)))["data"]!["invoice"]!["status"]!);
    }

    [Fact]
    public async Task Refund_and_buyback_take_back_the_earned_needles_and_log_the_drawer_with_the_receipts_employee()
    {
        var client = await _app.LoggedInClient();
        // The customer starts at 10 needles. The refund's new_needle of 4 leaves 6, and the
        // buyback's 3 then leaves 3.
        var cid = await CreateCustomer(client, "Refund", "Person", "604-555-0103", ("cust_store_credit", "10"));
        var refunded = await CreateInvoice(client, cid);
        var bought = await CreateInvoice(client, cid);

        var rf = await PostReceipt(client, "refund-invoice", refunded, "Refund", "Yes", new { invoice_id = refunded, store_id = "3221",
            employee_id = "10002", cus_id = cid, new_needle = 4, description = "Hem wrong " + U, total_after_disc = 40.32, type = "refund" });
        Assert.True((bool)rf["success"]!);
        Assert.Equal(6, await Needles(client, cid));
        // Refund drawer records are found by the receipt's description; the later buyback's are
        // found by its reason field.
        var rfDrawer = Drawers("Hem wrong " + U).Single();
        // The drawer record takes the employee from the receipt, not from the logged-in client.
        Assert.Equal(("10002", "refund"), ((string)rfDrawer["employee_id"], (string)rfDrawer["source"]));
        var rfDoc = Db.GetDocument((string)rf["data"]!["id"]!)!;
        Assert.Equal((refunded, "refund", cid), (rfDoc.GetString("invoice_id"), rfDoc.GetString("type"), rfDoc.GetString("cus_id")));
        Assert.Equal("Refund", (string)(await Invoice(client, refunded))["status"]!);

        // Buyback receipts name the invoice and customer with inv_id and customer_id instead of
        // invoice_id and cus_id.
        var bb = await PostReceipt(client, "buyback-invoice", bought, "Buyback", "Yes", new { inv_id = bought, store_id = "3221",
            employee_id = "10003", customer_id = cid, new_needle = 3, reason = "Damaged " + U, garment_in_mail = "yes",
            responsible = "Tailor", total_after_disc = 31.92, type = "buyback" });
        Assert.True((bool)bb["success"]!);
        Assert.Equal(3, await Needles(client, cid));
        var bbDrawer = Drawers("Damaged " + U).Single();
        Assert.Equal(("10003", "buyback"), ((string)bbDrawer["employee_id"], (string)bbDrawer["source"]));
        // the buyback report reads garment_in_mail and responsible from the receipt
        var bbDoc = Db.GetDocument((string)bb["data"]!["id"]!)!;
        Assert.Equal((bought, "yes", "Tailor"), (bbDoc.GetString("inv_id"), bbDoc.GetString("garment_in_mail"), bbDoc.GetString("responsible")));
        Assert.Equal("Buyback", (string)(await Invoice(client, bought))["status"]!);
    }

    [Fact]
    public async Task Receipts_for_an_unknown_invoice_are_refused_and_change_nothing()
    {
        var client = await _app.LoggedInClient();
        var cid = await CreateCustomer(client, "Unknown", "Person", "604-555-0104", ("cust_store_credit", "10"));
        var id = "nope" + U;
        // Every job is tried with an id no invoice has. Since PostReceipt waits for a fresh second
        // before each post, this loop takes up to about four seconds.
        foreach (var (job, order) in new (string, object)[] {
            ("void-invoice", new { invoice_id = id, type = "void" }),
            ("redo-invoice", new { invoice_id = id, type = "redo" }),
            ("refund-invoice", new { invoice_id = id, cus_id = cid, new_needle = 4, description = "Refund " + id, type = "refund" }),
            ("buyback-invoice", new { inv_id = id, customer_id = cid, new_needle = 3, reason = "Buyback " + id, type = "buyback" }) })
        {
            var answer = await PostReceipt(client, job, id, "Void", "Yes", order);
            // The job name is the failure message, so a failing assertion shows which job accepted
            // the unknown invoice.
            Assert.False((bool)answer["success"]!, job);
        }
        // No needles were taken back: the balance stays at the starting 10.
        Assert.Equal(10, await Needles(client, cid));
        Assert.Empty(Drawers("Refund " + id));
        Assert.Empty(Drawers("Buyback " + id));
        // Both id field spellings are checked, because buyback receipts use inv_id while the
        // others use invoice_id.
        Assert.Empty(Rows("d.invoice_id", id));
        Assert.Empty(Rows("d.inv_id", id));
    }

    [Fact]
    public async Task Save_signature_is_read_back_by_invoice_details_and_refused_for_an_unknown_invoice()
    {
        var client = await _app.LoggedInClient();
        var inv = await CreateInvoice(client, await CreateCustomer(client, "Signing", "Person"));

        var saved = await Post(client, "save-signature", ("invoice_id", inv), ("save_customer_signature", "data:image/png;base64,AAA"),
            ("customer_pickup_name", "Pat Pickup"));
        Assert.True((bool)saved["success"]!);
        var details = (await Post(client, "invoice-details", ("id", inv)))["data"]!;
        // Saving a signature leaves the invoice status at Paid.
        Assert.Equal(("data:image/png;base64,AAA", "Pat Pickup", "Paid"),
            ((string)details["customerSignature"]!, (string)details["pickupName"]!, (string)details["invoice"]!["status"]!));

        // Even without a pickup name, an unknown invoice is refused.
        Assert.False((bool)(await Post(client, "save-signature", ("invoice_id", "nope" + U), ("save_customer_signature", "x")))["success"]!);
    }
}
