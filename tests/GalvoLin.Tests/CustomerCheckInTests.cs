/*
 * Tests for customer records, customer search and the check-in endpoints that create invoices and
 * report on them. Its static helpers are shared by the other test classes. CreateCustomer adds a
 * customer; Receipt builds the till's receipt JSON with the tax and totals worked out;
 * CreateInvoice posts that receipt and returns the new invoice id. Customer names and numbers are
 * suffixed with the random U, so search results are not confused by customers from earlier runs.
 * Some tests write documents straight into the fixture's store to stand for records coming from
 * head office.
 */
using System.Globalization;
using Couchbase.Lite;
using GalvoLin.Modules;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;
using static GalvoLin.Tests.PosApp;

namespace GalvoLin.Tests;

public class CustomerCheckInTests : IClassFixture<PosApp>
{
    private readonly PosApp _app;
    public CustomerCheckInTests(PosApp app) => _app = app;

    /// <summary>Adds an Active customer through api/customer/add; returns its customer_id (no "customer_" prefix).</summary>
    public static async Task<string> CreateCustomer(HttpClient client, string first, string last, string contact = "604-555-0101",
        params (string Key, string Value)[] extra)
    {
        // Fields the caller passes in extra go first, and each default is added only when extra
        // lacks that key. This lets a test override status, phone and so on.
        var fields = extra.ToList();
        foreach (var f in new[] { ("first_name", first), ("last_name", last), ("contact", contact), ("phone", contact),
            ("email", first.ToLowerInvariant() + "@example.com"), ("status", "Active") })
            if (!extra.Any(e => e.Key == f.Item1)) fields.Add(f);
        await Task.Delay(2); // a customer id is the store and the time to the millisecond: one creation per millisecond
        // The add reply's customerId carries the "customer_" prefix, which is removed before
        // returning.
        var docId = (string)(await Json(await client.PostAsync("api/customer/add", Form(fields.ToArray()))))["data"]!["customerId"]!;
        return docId.Substring("customer_".Length);
    }

    /// <summary>
    /// The receipt JSON the till posts to api/check-in/create-invoice: one service per entry, each item one piece
    /// at its price, 12 % tax (GST 5 + PST 7) per service, paid in cash (totalPaid = totalBill unless given).
    /// </summary>
    public static string Receipt(string customerId, double? paid, params (string ServiceId, string ServiceName, double[] Prices)[] services)
    {
        // One service entry per tuple. The item count is qty, and each price becomes one item of
        // quantity 1.
        var svc = services.Select(s =>
        {
            var sub = s.Prices.Sum();
            // Tax is 12 % of the service's pre-tax sum, rounded to cents. For example, 14 + 22 =
            // 36 gives a tax of 4.32 and a totalBill of 40.32, while 22 + 6.5 = 28.5 gives 3.42
            // and 31.92.
            var tax = Math.Round(sub * 0.12, 2);
            return new Dictionary<string, object>
            {
                ["serviceId"] = s.ServiceId, ["serviceName"] = s.ServiceName, ["serviceType"] = s.ServiceName, ["discountId"] = "", ["discount"] = 0,
                ["totalDiscountAmt"] = 0, ["discountMethod"] = "", ["discountName"] = "", ["qty"] = s.Prices.Length, ["tax"] = tax,
                ["description"] = "", ["tag1"] = "T" + s.ServiceId, ["tag2"] = "", ["prodDueDate"] = "2026-12-19", ["dueDate"] = "2026-12-20",
                ["dueTime"] = "17:00", ["upchargeCharges"] = 0, ["upchargeChargesPer"] = 0, ["express"] = "no", ["expressAmt"] = 0,
                ["totalBill"] = Math.Round(sub + tax, 2), ["internalStatus"] = "", ["categoryList"] = new[] { new { id = "category_navy", category_name = "Navy" } }, ["invoiceWavier"] = new object[0],
                ["itemList"] = s.Prices.Select((p, i) => new Dictionary<string, object>
                {
                    ["salesItemId"] = (i + 1).ToString(), ["departmentId"] = "1", ["departmentName"] = "Pants & Skirts", ["itemId"] = "10" + (i + 1),
                    ["itemName"] = "Item " + (i + 1), ["itemQty"] = 1, ["price"] = p, ["tag3"] = "", ["itemDetailCharges"] = 0, ["tax"] = "GST/PST",
                    ["itemTotal"] = p, ["fedTaxAmount"] = Math.Round(p * 0.05, 2), ["provTaxAmount"] = Math.Round(p * 0.07, 2),
                    ["totalTaxAmount"] = Math.Round(p * 0.12, 2), ["itemNetTotal"] = Math.Round(p * 1.12, 2), ["status"] = "Active",
                }).ToList(),
            };
        }).ToList();
        double Sum(string k) => Math.Round(svc.Sum(s => Convert.ToDouble(s[k])), 2);
        var bill = Sum("totalBill");
        // subTotal and totalAfterDisc are the pre-tax sum, for example 64.5 for the default
        // services. The single cash payment, the tendered amount and totalPaid all equal paid when
        // it is given, otherwise the bill.
        return JsonConvert.SerializeObject(new Dictionary<string, object>
        {
            ["dueDate"] = "2026-12-20", ["prodDate"] = "2026-12-19", ["dueTime"] = "17:00", ["canadaExempt"] = "no", ["provinceExempt"] = "no",
            ["exempt1"] = "", ["exempt2"] = "", ["discount"] = 0, ["discountName"] = "", ["discountMethod"] = "", ["discountId"] = "", ["description"] = "",
            ["cusId"] = customerId, ["customer"] = "Test Customer", ["customerTel"] = "604-555-0101", ["customerEmail"] = "c@example.com",
            ["taxCode"] = "GST/PST", ["employeeName"] = "Maria Santos", ["employeeId"] = "10001", ["customerNeedles"] = 0, ["currentNeedles"] = 0,
            ["subTotal"] = Math.Round(services.Sum(s => s.Prices.Sum()), 2), ["totalAfterDisc"] = Math.Round(services.Sum(s => s.Prices.Sum()), 2),
            ["totalBill"] = bill, ["totalPaid"] = paid ?? bill, ["totalDiscount"] = 0, ["totalExpress"] = 0, ["totalQty"] = services.Sum(s => s.Prices.Length),
            ["priceListId"] = "1", ["accountType"] = "Walk in", ["referalOrCorp"] = "", ["referalOrCorpId"] = "", ["referralOrCorpName"] = "",
            ["corporateLimit"] = 0, ["corpEmp"] = "", ["corpPo"] = "", ["corpReq"] = "", ["corporateMeta"] = new object[0], ["status"] = "Paid",
            ["taxAmountPrice"] = Sum("tax"), ["paymentMethod"] = "Cash", ["totalTendered"] = paid ?? bill, ["totalChange"] = 0, ["totalRound"] = 0,
            ["invoiceTaxes"] = new[] { new { tax_name = "GST", tax_value = 5.0, tax_amt = 0.0 }, new { tax_name = "PST", tax_value = 7.0, tax_amt = 0.0 } },
            ["invoiceServices"] = svc,
            ["invoicePayment"] = new[] { new Dictionary<string, object> { ["accountNo"] = "", ["authCode"] = "", ["cardBalance"] = "", ["entryMode"] = "",
                ["giftCardRef"] = "", ["hostResponse"] = "", ["paymentType"] = "Cash", ["terminalId"] = "", ["transAmount"] = paid ?? bill, ["transId"] = "",
                ["transRef"] = "", ["transStatus"] = "Approved", ["tendered"] = paid ?? bill, ["change"] = 0, ["roundOff"] = 0,
                ["transTotalAmount"] = paid ?? bill, ["transType"] = "Sale" } },
            ["invoiceWavier"] = new object[0],
        });
    }

    /// <summary>
    /// Creates an invoice through api/check-in/create-invoice and returns its id (the document is "invoice_" + id).
    /// Default: Alterations (14 + 22) and Dry Cleaning (22 + 6.5), total_bill 72.24.
    /// </summary>
    public static async Task<string> CreateInvoice(HttpClient client, string customerId, double? paid = null,
        params (string ServiceId, string ServiceName, double[] Prices)[] services)
    {
        // With no services given, the invoice holds two services, 36 and 28.5 before tax.
        if (services.Length == 0) services = new[] { ("1", "Alterations", new[] { 14.0, 22.0 }), ("12", "Dry Cleaning", new[] { 22.0, 6.5 }) };
        var answer = await Json(await client.PostAsync("api/check-in/create-invoice", Form(("receipt", Receipt(customerId, paid, services)))));
        // If this fails, the server's message is shown as the assertion text.
        Assert.True((bool)answer["success"]!, (string?)answer["message"]);
        // data is the new document id, "invoice_" followed by the invoice id.
        return ((string)answer["data"]!).Substring("invoice_".Length);
    }

    // The program replicates with the gateway, so names and numbers are made unique per run.
    static readonly string U = Guid.NewGuid().ToString("N")[..8];

    /// <summary>
    /// Returns only the reply's data member, without checking success.
    /// </summary>
    static async Task<JToken> Data(HttpClient client, string url, params (string, string)[] form) =>
        (await Json(await client.PostAsync(url, Form(form))))["data"]!;

    [Fact]
    public async Task Setup_lists_the_active_categories_departments_price_list_week_and_branch_taxes()
    {
        var client = await _app.LoggedInClient();
        var d = (await Json(await client.GetAsync("api/check-in/setup")))["data"]!;

        // Colors and conditions come back as category rows. They are sorted here because their
        // order is not fixed.
        Assert.Equal(new[] { "Black", "Navy" }, d["colors"]!.Select(c => (string)c["c"]!["category_name"]!).Order());
        Assert.Equal(new[] { "Missing button", "Stain" }, d["conditions"]!.Select(c => (string)c["c"]!["category_name"]!).Order());
        Assert.Equal(new[] { "1", "2", "3", "4" }, d["departments"]!.Select(x => (string)x["d"]!["id"]!));
        Assert.Equal("1", (string)d["schDefault"]!);
        Assert.Equal("Standard Price List 2026", (string)d["schedules"]!.Single()["schedule_name"]!);
        // The selected price list's schedule has eight entries.
        Assert.Equal(8, d["schedule"]!.Count());
        Assert.Equal(new[] { "GST:5", "PST:7" }, d["taxes"]!.Select(t => $"{t["taxName"]}:{t["taxValue"]}"));
        var now = DateTime.Now;
        // Monday of the current ISO week. weekRange starts on the Sunday before it and ends 12
        // days after it, on the Saturday of the following week.
        var monday = ISOWeek.ToDateTime(ISOWeek.GetYear(now), ISOWeek.GetWeekOfYear(now), DayOfWeek.Monday);
        Assert.Equal(monday.AddDays(-1).ToString("yyyy-MM-dd"), (string)d["weekRange"]!["sunday"]!);
        Assert.Equal(monday.AddDays(12).ToString("yyyy-MM-dd"), (string)d["weekRange"]!["next_saturday"]!);
    }

    [Fact]
    public async Task Create_invoice_saves_services_and_totals_that_referral_or_corp_reads_back()
    {
        var client = await _app.LoggedInClient();
        var cid = await CreateCustomer(client, "Invoiced", "Person");
        var first = await CreateInvoice(client, cid);
        var second = await CreateInvoice(client, cid, null, ("1", "Alterations", new[] { 50.0 }));

        // Invoice ids are the store code, the two-digit year and the POS id, followed by a
        // counter. They are 14 digits long, and the next invoice's counter is one higher.
        Assert.StartsWith("3221" + DateTime.Now.ToString("yy") + AppConstants.POS_ID, first);
        Assert.Equal(14, first.Length);
        Assert.Equal(long.Parse(first) + 1, long.Parse(second));

        var d = await Data(client, "api/check-in/referral-or-corp", ("customer_id", cid));
        Assert.Equal("Invoiced", (string)d["customer"]!["first_name"]!);
        // Both invoices count as visits this year, and lastVisit uses the dd-MM-yyyy form, unlike
        // the yyyy-MM-dd used elsewhere.
        Assert.Equal(2, (int)d["invoiceCount"]!);
        Assert.Equal(2, (int)d["ytdVisits"]!);
        Assert.Equal(DateTime.Now.ToString("dd-MM-yyyy"), (string)d["lastVisit"]!);
        // 72.24 plus the second invoice's 50 + 6 tax = 56.
        Assert.Equal(72.24 + 56.0, (double)d["totalSpent"]!, 2);
        // a customer whose only invoice, replicated from head office, has a whole-number total (read back as an integer)
        var db = _app.Documents;
        // total_bill is stored as an integer here; the report still reads it back as a double.
        db.Save(new MutableDocument("invoice_hq" + cid).SetString("type", "invoice").SetString("cus_id", "hq" + cid).SetInt("total_bill", 30));
        Assert.Equal(30.0, (double)(await Data(client, "api/check-in/referral-or-corp", ("customer_id", "hq" + cid)))["totalSpent"]!);
        // Alterations 40.32 + 56.00, Dry Cleaning 31.92, largest first
        Assert.Equal(new[] { "Alterations:96.32", "Dry Cleaning:31.92" },
            d["services"]!.Select(s => $"{s["name"]}:{((double)s["total_bill"]!).ToString("0.00", CultureInfo.InvariantCulture)}"));
    }

    [Fact]
    public async Task Create_invoice_refuses_a_receipt_lacking_a_field_and_saves_nothing_and_skips_services_without_items()
    {
        var client = await _app.LoggedInClient();
        var cid = await CreateCustomer(client, "Partial", "Receipt");

        // A valid receipt with dueDate removed.
        var broken = JObject.Parse(Receipt(cid, null, ("1", "Alterations", new[] { 10.0 })));
        broken.Remove("dueDate");
        var refused = await Json(await client.PostAsync("api/check-in/create-invoice", Form(("receipt", broken.ToString()))));
        Assert.False((bool)refused["success"]!);
        // The refused invoice left no invoice for this customer.
        Assert.Equal(0, (int)(await Data(client, "api/check-in/referral-or-corp", ("customer_id", cid)))["invoiceCount"]!);

        // The service without prices has no items, so it is left out of the saved invoice. A paid
        // amount of 5, below the bill, is still accepted.
        await CreateInvoice(client, cid, 5.0, ("2", "Tailoring", Array.Empty<double>()), ("12", "Dry Cleaning", new[] { 10.0 }));
        var d = await Data(client, "api/check-in/referral-or-corp", ("customer_id", cid));
        Assert.Equal("Dry Cleaning", (string)d["services"]!.Single()["name"]!);
        // Only the dry-cleaning line counts: 10 + 1.2 tax = 11.2.
        Assert.Equal(11.2, (double)d["totalSpent"]!, 2);

        // An unknown customer still succeeds: customer is null, the count is zero and lastVisit is
        // empty.
        var unknown = await Data(client, "api/check-in/referral-or-corp", ("customer_id", "no-such-customer"));
        Assert.Equal(JTokenType.Null, unknown["customer"]!.Type);
        Assert.Equal(0, (int)unknown["invoiceCount"]!);
        Assert.Equal("", (string)unknown["lastVisit"]!);
    }

    [Fact]
    public async Task Add_stores_the_form_with_reviews_and_store_credit_and_customer_doc_reads_it()
    {
        var client = await _app.LoggedInClient();
        // Reviews and store credit are sent as JSON array strings. misc is read back as
        // company_name and sms_notification as text_msg.
        var cid = await CreateCustomer(client, "Adda", "Byron", "604-555-0111", ("cust_store_credit", "12.5"), ("misc", "Acme"),
            ("reviews", "[{\"customer_mood\":\"Happy\"}]"), ("store_credit", "[{\"amount\":12.5}]"), ("sms_notification", "true"));

        var doc = await Data(client, "api/customer/customer_doc", ("customer_id", cid));
        // The branch is the logged-in store, set by the server rather than the form.
        Assert.Equal(("Adda", "Byron", "Acme", "3221", "true"), ((string)doc["first_name"]!, (string)doc["last_name"]!,
            (string)doc["company_name"]!, (string)doc["branch_id"]!, (string)doc["text_msg"]!));
        Assert.Equal(12.5, (double)doc["cust_store_credit"]!);
        Assert.Equal("Happy", (string)doc["customer_reviews"]![0]!["customer_mood"]!);
        Assert.Equal(12.5, (double)doc["store_credit"]![0]!["amount"]!);

        var missing = await Json(await client.PostAsync("api/customer/customer_doc", Form(("customer_id", "nobody"))));
        Assert.Equal("Customer not found.", (string)missing["message"]!);
    }

    [Fact]
    public async Task Update_replaces_fields_reviews_and_store_credit_and_needles_report_the_rounded_credit()
    {
        var client = await _app.LoggedInClient();
        var cid = await CreateCustomer(client, "Upda", "Before", "604-555-0122", ("cust_store_credit", "3"));
        // The update form omits email, and the fields it sends replace the stored ones.
        var res = await client.PatchAsync("api/customer/update", Form(("customer_id", cid), ("first_name", "Upda"), ("last_name", "After"),
            ("contact", "604-555-0122"), ("status", "Active"), ("cust_store_credit", "17.256"),
            ("reviews", "[{\"customer_mood\":\"Happy\"},{\"customer_mood\":\"Upset\"}]"), ("store_credit", "[{\"amount\":3},{\"amount\":14.256}]")));
        Assert.Equal("customer_" + cid, (string)(await Json(res))["data"]!["customerId"]!);

        var doc = await Data(client, "api/customer/customer_doc", ("customer_id", cid));
        Assert.Equal("After", (string)doc["last_name"]!);
        Assert.Equal("", (string)doc["email"]!); // the form replaces every field
        Assert.Equal(new[] { "Happy", "Upset" }, doc["customer_reviews"]!.Select(r => (string)r["customer_mood"]!));
        Assert.Equal(2, doc["store_credit"]!.Count());
        // customer-needles returns cust_store_credit rounded to cents (17.256 → 17.26), and 0 for
        // an unknown customer.
        Assert.Equal(17.26, (double)await Data(client, "api/customer/customer-needles", ("customer_id", cid)));
        Assert.Equal(0.0, (double)await Data(client, "api/customer/customer-needles", ("customer_id", "nobody")));

        var unknown = await client.PatchAsync("api/customer/update", Form(("customer_id", "nobody"), ("first_name", "X")));
        Assert.Equal("Document not found", (string)(await Json(unknown))["message"]!);
    }

    [Fact]
    public async Task Search_matches_first_or_last_name_ignoring_case_or_exact_contact_or_phone()
    {
        var client = await _app.LoggedInClient();
        // The phone in extra replaces the default, which would otherwise equal contact, so the two
        // can be searched apart.
        var cid = await CreateCustomer(client, "Searchy" + U, "Findme" + U, "604-" + U, ("phone", "778-" + U));
        // Name queries differ in case from the stored names, while the contact and phone queries
        // are exact.
        foreach (var q in new[] { "SEARCHY" + U, "findme" + U, "604-" + U, "778-" + U })
            Assert.Equal(cid, (string)(await Data(client, "api/customer/search", ("search_query", q))).Single()["customer_id"]!);
        // The bare first name without the U suffix matches no customer.
        Assert.Empty(await Data(client, "api/customer/search", ("search_query", "Searchy")));
    }

    [Fact]
    public async Task Check_in_search_ranks_full_text_hits_keeps_active_customers_and_shows_the_last_mood()
    {
        var client = await _app.LoggedInClient();
        // Prepares the full-text index before the check-in search runs.
        Assert.True((bool)(await Json(await client.GetAsync("api/setup/fts")))["success"]!);
        var q = "Quillon" + U;
        // The term appears in this customer's last name only, while the next customer has it in
        // both names and ranks first. The third is inactive and must not be returned.
        var once = await CreateCustomer(client, "Zed", q, "1", ("reviews", "[{\"customer_mood\":\"Happy\"},{\"customer_mood\":\"Upset\"}]"));
        var twice = await CreateCustomer(client, q, q, "2");
        await CreateCustomer(client, q, "Gone", "3", ("status", "Inactive"));

        // The query has spaces around it and is lower-cased, so both are ignored.
        var hits = await Data(client, "api/customer/check-in-search", ("search_query", $" {q.ToLower()} "));
        Assert.Equal(new[] { twice, once }, hits.Select(h => (string)h["customer_id"]!));
        // customer_reviews shows only the last review's mood, or "" when there are none.
        Assert.Equal(new[] { "", "Upset" }, hits.Select(h => (string)h["customer_reviews"]!));
        // a cut-off word matches only when written as a prefix (word*)
        Assert.Equal(once, (string)(await Data(client, "api/customer/check-in-search", ("search_query", "upset " + q[..9] + "*"))).Single()["customer_id"]!);
        // The same nine letters without * match nothing.
        Assert.Empty(await Data(client, "api/customer/check-in-search", ("search_query", q[..9])));

        // A blank query is refused rather than answered with an empty list.
        var empty = await Json(await client.PostAsync("api/customer/check-in-search", Form(("search_query", " "))));
        Assert.False((bool)empty["success"]!);
    }
}
