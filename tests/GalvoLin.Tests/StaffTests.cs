/*
 * Drives the staff endpoints of one seeded host per test class through a logged-in client:
 * attendance clock in, verify, list and clock out, the employee credential check, associate
 * search, and the store list fed by a posted invoice. The fixture database lives across a class's
 * tests, and replication may bring shifts of other runs, so each attendance test first closes the
 * employee's open shifts of today and closes them again at the end. Shifts and ClockOut read
 * today's attendance list and patch each open shift with its owner's PIN. PosSettingsTests joins
 * the gateway collection because it changes pos_config.json and the static AppConstants that every
 * host reads.
 */
using System.Net;
using GalvoLin.Modules;
using Newtonsoft.Json.Linq;
using Xunit;
using static GalvoLin.Tests.PosApp;

namespace GalvoLin.Tests;

public class StaffTests : IClassFixture<PosApp>
{
    private readonly PosApp _app;
    public StaffTests(PosApp app) => _app = app;

    /// <summary>
    /// Local date in the form date_from expects, so the list covers shifts opened by these tests.
    /// </summary>
    static string Today => DateTime.Now.ToString("yyyy-MM-dd");

    /// <summary>
    /// Each list result wraps the attendance record under "a"; only the given employee's records
    /// are kept.
    /// </summary>
    static async Task<List<JObject>> Shifts(HttpClient c, string employeeId) =>
        ((JArray)(await Json(await c.PostAsync("api/attendance/list", Form(("date_from", Today)))))["data"]["results"])
            .Select(r => (JObject)r["a"]).Where(a => (string)a["employee_id"] == employeeId).ToList();

    /// Closes the employee's open shifts of today (replication may bring shifts of other runs).
    static async Task ClockOut(HttpClient c, string employeeId, string pin)
    {
        // A shift is open while time_out is an empty string; patching with its id, the owner and
        // the owner's PIN closes it.
        foreach (var a in (await Shifts(c, employeeId)).Where(a => (string)a["time_out"] == ""))
            await c.PatchAsync("api/attendance/update", Form(("id", (string)a["id"]), ("associate_id", employeeId), ("pin", pin)));
    }

    [Fact]
    public async Task Attendance_add_verify_list_and_update_follow_one_shift()
    {
        var c = await _app.LoggedInClient();
        await ClockOut(c, "10003", "3333");

        var add = await c.PostAsync("api/attendance/add", Form(("pin", "3333"), ("image", "in.png")));
        Assert.Equal(HttpStatusCode.OK, add.StatusCode);
        // The add reply's id carries the "attendence_" prefix; slicing it off gives the bare id
        // used by list records and by update, e.g. "attendence_X" becomes "X".
        string id = ((string)(await Json(add))["data"]["id"])["attendence_".Length..];

        // While the shift is open the PIN verifies and names its employee.
        var verify = await Json(await c.PostAsync("api/attendance/verify", Form(("pin", "3333"))));
        Assert.Equal("Daniel Kowalski", (string)verify["data"]["name"]);
        Assert.Equal("10003", (string)verify["data"]["id"]);

        // Single also proves the list holds this shift exactly once.
        var shift = (await Shifts(c, "10003")).Single(a => (string)a["id"] == id);
        // The list record joins the employee's names and job class and the branch mall; time_out
        // stays empty until clock out.
        Assert.Equal(("Daniel", "Kowalski", "Associate", "Riverside Centre", "in.png", ""),
            ((string)shift["employee_firstname"], (string)shift["employee_name"], (string)shift["job_class"],
             (string)shift["branch_name"], (string)shift["picture_in"], (string)shift["time_out"]));

        // The update closes the shift and stores the clock-out picture.
        var update = await c.PatchAsync("api/attendance/update", Form(("id", id), ("associate_id", "10003"), ("pin", "3333"), ("image", "out.png")));
        Assert.Equal(HttpStatusCode.OK, update.StatusCode);
        shift = (await Shifts(c, "10003")).Single(a => (string)a["id"] == id);
        Assert.Equal("out.png", (string)shift["picture_out"]);
        // Clock-out time is written as HH:mm.
        Assert.Matches(@"^\d\d:\d\d$", (string)shift["time_out"]);

        // after the clock out the PIN no longer verifies, and a new shift may start
        var closed = await c.PostAsync("api/attendance/verify", Form(("pin", "3333")));
        Assert.Equal("Associate authentication required", (string)(await Json(closed))["message"]);
        // With no shift open a new add succeeds; ClockOut then closes it so later runs start
        // clean.
        Assert.Equal(HttpStatusCode.OK, (await c.PostAsync("api/attendance/add", Form(("pin", "3333"), ("image", "again.png")))).StatusCode);
        await ClockOut(c, "10003", "3333");
    }

    [Fact]
    public async Task Attendance_refuses_unknown_pins_a_second_open_shift_and_another_associates_clock_out()
    {
        var c = await _app.LoggedInClient();
        await ClockOut(c, "10001", "1111");

        // Both endpoints reject an unknown PIN with the same 400 message.
        foreach (var path in new[] { "api/attendance/add", "api/attendance/verify" })
        {
            var unknown = await c.PostAsync(path, Form(("pin", "9999")));
            Assert.Equal(HttpStatusCode.BadRequest, unknown.StatusCode);
            Assert.Equal("Invalid associate pin", (string)(await Json(unknown))["message"]);
        }

        string id = ((string)(await Json(await c.PostAsync("api/attendance/add", Form(("pin", "1111")))))["data"]["id"])["attendence_".Length..];
        // A second add while the first shift is open is refused.
        var second = await c.PostAsync("api/attendance/add", Form(("pin", "1111")));
        Assert.Equal("Associate already logged in", (string)(await Json(second))["message"]);

        // 10002's own PIN and id do not close 10001's shift; nor does an unknown shift id
        var other = await c.PatchAsync("api/attendance/update", Form(("id", id), ("associate_id", "10002"), ("pin", "2222")));
        // Another associate's matching id and PIN do not close this shift.
        Assert.Equal(HttpStatusCode.BadRequest, other.StatusCode);
        var unknownId = await c.PatchAsync("api/attendance/update", Form(("id", "nope"), ("associate_id", "10001"), ("pin", "1111")));
        Assert.Equal("Document not found.", (string)(await Json(unknownId))["message"]);
        // After both refused updates the shift is still open.
        Assert.Equal("", (string)(await Shifts(c, "10001")).Single(a => (string)a["id"] == id)["time_out"]);
        await ClockOut(c, "10001", "1111");
    }

    [Fact]
    public async Task Employee_credential_needs_an_active_employee_on_shift()
    {
        var c = await _app.LoggedInClient();
        await ClockOut(c, "10002", "2222");
        // Posts the PIN as employeePin and returns the parsed reply.
        async Task<JObject> Check(string pin) => await Json(await c.PostAsync("api/employee/check-employee-credential", Form(("employeePin", pin))));

        // Without an open shift the credential check is refused, even for an active employee.
        Assert.Equal("Please log in your self :", (string)(await Check("2222"))["message"]);
        await c.PostAsync("api/attendance/add", Form(("pin", "2222")));
        var on = await Check("2222");
        // With a shift open the check returns the employee's id and names.
        Assert.Equal(("10002", "Anh", "Nguyen"), ((string)on["data"]["employee_id"], (string)on["data"]["employee_firstname"], (string)on["data"]["employee_name"]));

        // the inactive 10004 can open a shift but never passes the credential check
        await c.PostAsync("api/attendance/add", Form(("pin", "4444")));
        // The inactive employee and an unknown PIN get the same refusal.
        Assert.Equal("Associate not logged in or invalid associate id", (string)(await Check("4444"))["message"]);
        Assert.Equal("Associate not logged in or invalid associate id", (string)(await Check("9999"))["message"]);
        await ClockOut(c, "10002", "2222");
        await ClockOut(c, "10004", "4444");
    }

    [Fact]
    public async Task Associate_search_matches_contact_id_or_branch_in_id_order()
    {
        var c = await _app.LoggedInClient();
        // Returns the employee_id of each search result in reply order.
        async Task<string[]> Ids(string q) =>
            ((JArray)(await Json(await c.PostAsync("api/associate/search", Form(("search_query", q)))))["data"]).Select(r => (string)r["employee_id"]).ToArray();

        // A phone number matches only its contact; an employee id matches only that employee.
        Assert.Equal(new[] { "10002" }, await Ids("604-555-0142"));
        Assert.Equal(new[] { "10003" }, await Ids("10003"));
        // The branch code matches every associate of the store.
        var all = await Ids("3221");
        // xUnit's Subset takes the superset first: all four seeded associates must be among the
        // results.
        Assert.Subset(all.ToHashSet(), new HashSet<string> { "10001", "10002", "10003", "10004" });
        // Results come sorted by id in ordinal order.
        Assert.Equal(all.OrderBy(i => i, StringComparer.Ordinal), all);
        Assert.Empty(await Ids("nobody"));
    }

    [Fact]
    public async Task Store_list_gives_branches_regions_coupons_and_the_products_sold_on_invoices()
    {
        var c = await _app.LoggedInClient();
        // Eight hex characters that make this run's product names and item ids unique in the
        // shared database.
        string tag = Guid.NewGuid().ToString("N")[..8];
        // Fills every service field with empty strings or zeros; item i of the given names gets
        // item id "{tag}-{i}", so Bag, BAG and Roller get -0, -1 and -2.
        JObject Service(string type, params string[] names) => new()
        {
            ["serviceId"] = "11", ["serviceName"] = type, ["serviceType"] = type, ["discountId"] = "", ["discountMethod"] = "", ["discountName"] = "",
            ["description"] = "", ["tag1"] = "", ["tag2"] = "", ["prodDueDate"] = "", ["dueDate"] = "", ["dueTime"] = "", ["express"] = "", ["internalStatus"] = "",
            ["discount"] = 0, ["totalDiscountAmt"] = 0, ["qty"] = 1, ["tax"] = 0, ["upchargeCharges"] = 0, ["upchargeChargesPer"] = 0, ["expressAmt"] = 0, ["totalBill"] = 0,
            ["categoryList"] = new JArray(), ["invoiceWavier"] = new JArray(),
            ["itemList"] = new JArray(names.Select((n, i) => new JObject
            {
                ["salesItemId"] = "", ["departmentId"] = "4", ["departmentName"] = "Retail", ["itemId"] = $"{tag}-{i}", ["itemName"] = n, ["tag3"] = "", ["tax"] = "", ["status"] = "",
                ["itemQty"] = 1, ["price"] = 0, ["itemDetailCharges"] = 0, ["itemTotal"] = 0, ["fedTaxAmount"] = 0, ["provTaxAmount"] = 0, ["totalTaxAmount"] = 0, ["itemNetTotal"] = 0
            }))
        };
        // One Products service holding two names that differ only in case plus a third, and one
        // Alterations service.
        var receipt = new JObject { ["corporateMeta"] = new JArray(), ["invoiceTaxes"] = new JArray(),
            ["invoiceServices"] = new JArray(Service("Products", $"Bag {tag}", $"BAG {tag}", $"Roller {tag}"), Service("Alterations", $"Hem {tag}")) };
        // The remaining top-level text fields are set to empty strings.
        foreach (var k in "dueDate prodDate dueTime canadaExempt provinceExempt exempt1 exempt2 discountName discountMethod discountId description cusId customer customerTel customerEmail taxCode employeeName employeeId priceListId accountType referalOrCorp referalOrCorpId referralOrCorpName corpEmp corpPo corpReq status paymentMethod".Split(' '))
            receipt[k] = "";
        // The remaining numeric fields are set to zero.
        foreach (var k in "discount customerNeedles currentNeedles subTotal totalAfterDisc totalBill totalPaid totalDiscount totalExpress totalQty corporateLimit taxAmountPrice totalTendered totalChange totalRound".Split(' '))
            receipt[k] = 0;
        // The receipt goes as a JSON string in one form field.
        Assert.Equal(HttpStatusCode.OK, (await c.PostAsync("api/check-in/create-invoice", Form(("receipt", receipt.ToString())))).StatusCode);

        var data = (await Json(await c.GetAsync("api/shared-resources/store-list")))["data"];
        // Seeded branch, region and coupon lookups come back under their keys.
        Assert.Equal("Riverside Centre", (string)data["branch_list"].Single(b => (string)b["code"] == "3221")["mall"]);
        Assert.Equal("Lower Mainland", (string)data["regions"].Single(r => (string)r["region_id"] == "5")["region_name"]);
        Assert.Equal("10% off entire order", (string)data["promos"].Single(p => (string)p["value"] == "1")["name"]);
        Assert.Equal("Free hemming with suit dry clean", (string)data["services"].Single(p => (string)p["value"] == "2")["name"]);
        // Coupon 2 is listed under services and not among promos.
        Assert.DoesNotContain(data["promos"], p => (string)p["value"] == "2");
        // Products items only, one per name whatever its case
        var mine = data["products"].Where(p => ((string)p["name"]).EndsWith(tag)).Select(p => $"{p["name"]}={p["value"]}");
        Assert.Equal(new[] { $"Bag {tag}={tag}-0", $"Roller {tag}={tag}-2" }, mine);
    }
}

/// <summary>Runs alone (pos_config.json and AppConstants are shared by every test host).</summary>
[Collection("gateway")]
public class PosSettingsTests : IClassFixture<PosApp>
{
    private readonly PosApp _app;
    public PosSettingsTests(PosApp app) => _app = app;

    [Fact]
    public async Task Update_settings_changes_only_the_given_fields_and_the_next_start_reads_them()
    {
        // The settings endpoints are called without a token.
        var c = _app.CreateClient();
        var old = (await Json(await c.GetAsync("api/developers-settings/get-settings")))["data"];
        // Store id and gateway address are the ones PosApp wrote into pos_config.json.
        Assert.Equal(("3221", "127.0.0.1"), ((string)old["store_id"], (string)old["gateway_ip"]));
        try
        {
            // Only pos_id and language are sent, so the other settings must stay as they were.
            var set = await Json(await c.PostAsync("api/developers-settings/update-settings", Form(("pos_id", "7"), ("language", "fr"))));
            // An empty pos_id and a blank store_id are ignored: the checks below still expect "7"
            // and "3221".
            var blank = await Json(await c.PostAsync("api/developers-settings/update-settings", Form(("pos_id", ""), ("store_id", " "))));
            var got = (await Json(await c.GetAsync("api/developers-settings/get-settings")))["data"];
            // Both update replies and a fresh read agree on every field.
            foreach (var d in new[] { set["data"], blank["data"], got })
                Assert.Equal(("7", "3221", "127.0.0.1", "fr"), ((string)d["pos_id"], (string)d["store_id"], (string)d["gateway_ip"], (string)d["language"]));

            // Reloading the statics from the file shows the change reached pos_config.json, as the
            // next start would read it.
            AppConstants.LoadPosConfig();
            Assert.Equal(("7", "3221", "127.0.0.1"), (AppConstants.POS_ID, AppConstants.STORE_ID, AppConstants.GATEWAY_IP));
        }
        finally
        {
            // Restores the old values; store id and gateway address are pinned to what PosApp
            // writes, since every host shares the file.
            await c.PostAsync("api/developers-settings/update-settings", Form(("pos_id", (string)old["pos_id"]), ("store_id", "3221"),
                ("gateway_ip", "127.0.0.1"), ("language", (string)old["language"])));
            // Reloads so the statics match the restored file for later tests.
            AppConstants.LoadPosConfig();
        }
        Assert.Equal((string)old["pos_id"], AppConstants.POS_ID);
    }
}
