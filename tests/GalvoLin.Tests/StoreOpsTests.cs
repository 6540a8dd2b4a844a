/*
 * Covers the store operation endpoints of one seeded host per class: health and safety surveys,
 * request tickets, printers, receipt texts, and schedule assistance with its week, labour,
 * projection and rack data. Records made here are told apart from those of other tests by GUID
 * tags in names or headings, since the class shares one database. Survey and ticket ids come from
 * the time to the second and printer and receipt ids to the millisecond, so back-to-back creations
 * are spaced by a delay. Some tests save documents straight into the program's database through
 * Documents to stand for data from another store or branch.
 */
using Couchbase.Lite;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;
using static GalvoLin.Tests.PosApp;

namespace GalvoLin.Tests;

/// <summary>Health and safety survey, request items (tickets), printers, receipts and schedule assistance.</summary>
public class StoreOpsTests : IClassFixture<PosApp>
{
    private readonly PosApp _app;
    public StoreOpsTests(PosApp app) => _app = app;

    static string Today => DateTime.Now.ToString("yyyy-MM-dd");

    /// <summary>
    /// Post and Patch send the fields as a form body and parse the reply, whatever its status.
    /// </summary>
    static async Task<JObject> Post(HttpClient c, string url, params (string, string)[] form) => await Json(await c.PostAsync(url, Form(form)));
    static async Task<JObject> Patch(HttpClient c, string url, params (string, string)[] form) => await Json(await c.PatchAsync(url, Form(form)));

    // Ids of surveys and tickets are the store, the POS and the time to the second: one creation per second.
    static Task NextSecond() => Task.Delay(1100);

    /// <summary>
    /// Two sections of one radio question each; only the first answer varies, so reading it back
    /// shows whether an update landed.
    /// </summary>
    static string Questions(string answer) => JsonConvert.SerializeObject(new[]
    {
        new { title = "Fire", questionList = new[] { new { question = "Extinguishers tagged?", answer, type = "radio" } } },
        new { title = "First aid", questionList = new[] { new { question = "Kit stocked?", answer = "Yes", type = "radio" } } },
    });

    [Fact]
    public async Task Question_list_gives_the_active_categories_of_each_section()
    {
        // Five keys, one per section, each listing the active categories by name.
        var d = (await Json(await (await _app.LoggedInClient()).GetAsync("api/health-safety-survey/question-list")))["data"];
        string Names(string k) => string.Join("|", d[k].Select(c => (string)c["category_name"]));
        Assert.Equal("Fire extinguishers are inspected, tagged and unobstructed", Names("fireCategories"));
        Assert.Equal("First aid kit is fully stocked and easy to reach", Names("firstAidCategories"));
        Assert.Equal("Steam presser and irons are switched off and cooled at close", Names("facilitiesCategories"));
        Assert.Equal("Health and safety board shows current emergency contacts", Names("freezerCategories"));
        Assert.Equal("All associates completed WHMIS training this year", Names("generalInfoCategories"));
    }

    [Fact]
    public async Task Surveys_save_list_by_dates_read_back_and_update()
    {
        var c = await _app.LoggedInClient();
        // Associate names end in this GUID so this run's surveys can be picked out of today's
        // list.
        string tag = Guid.NewGuid().ToString("N");
        var saved = await Post(c, "api/health-safety-survey/save-survey", ("associateId", "10001"), ("associateName", "A" + tag), ("surveyQuestions", Questions("No")));
        Assert.Equal("Health and Safety Survey saved successfully", (string)saved["message"]);
        // The two saves need distinct ids, which change only with the second.
        await NextSecond();
        await Post(c, "api/health-safety-survey/save-survey", ("associateId", "10002"), ("associateName", "B" + tag), ("surveyQuestions", Questions("Yes")));

        // Filter None with today as both ends returns every survey of today.
        var list = (await Post(c, "api/health-safety-survey/get-all-survey", ("filter", "None"), ("dateFrom", Today), ("dateTo", Today)))["data"];
        var mine = list["safetySurveys"].Where(s => ((string)s["associate_name"]).EndsWith(tag)).ToList();
        Assert.Equal(new[] { "10001", "10002" }, mine.Select(s => (string)s["associate_id"]).Order());
        // The reported count equals the number of surveys returned.
        Assert.Equal(list["safetySurveys"].Count(), (int)list["count"]);
        // A range with no saved surveys gives count 0.
        var last = await Post(c, "api/health-safety-survey/get-all-survey", ("filter", "None"), ("dateFrom", "2026-01-01"), ("dateTo", "2026-01-31"));
        Assert.Equal(0, (int)last["data"]["count"]);

        string id = (string)mine.Single(s => (string)s["associate_id"] == "10001")["id"];
        // The survey id goes in the URL path.
        var one = (await Json(await c.GetAsync("api/health-safety-survey/single-survey/" + id)))["data"];
        // The reply adds store id, name and email from the branch, the type and the creation date.
        Assert.Equal(("3221", "Riverside Centre", "store3221@example.com", "health_safety", Today),
            ((string)one["store_id"], (string)one["store_name"], (string)one["store_email"], (string)one["type"], (string)one["created_date"]));
        Assert.Equal("No", (string)one["survey_questions"][0]["questionList"][0]["answer"]);

        // Only the questions are sent; the associate name must survive the update.
        var upd = await Post(c, "api/health-safety-survey/update-survey", ("id", id), ("surveyQuestions", Questions("Yes")));
        Assert.True((bool)upd["success"]);
        one = (await Json(await c.GetAsync("api/health-safety-survey/single-survey/" + id)))["data"];
        Assert.Equal(("Yes", "A" + tag, 2), ((string)one["survey_questions"][0]["questionList"][0]["answer"], (string)one["associate_name"], one["survey_questions"].Count()));

        // An unknown id and empty questions both fail.
        var unknown = await Post(c, "api/health-safety-survey/update-survey", ("id", "nope"), ("surveyQuestions", Questions("Yes")));
        Assert.Equal("Sorry cannot update health and safety survey", (string)unknown["message"]);
        var noQuestions = await Post(c, "api/health-safety-survey/update-survey", ("id", id), ("surveyQuestions", ""));
        Assert.False((bool)noQuestions["success"]);
    }

    /// <summary>
    /// Today's tickets of a request type, or "All", with the given status; store_type defaults to
    /// the single store.
    /// </summary>
    static async Task<List<JToken>> Tickets(HttpClient c, string type, string status, string storeType = "single_store") =>
        (await Post(c, "api/request-items/tickets", ("filter", "today"), ("type", type), ("status", status), ("store_type", storeType)))["data"]["tickets"].ToList();

    [Fact]
    public async Task Tickets_add_list_update_comment_and_seen()
    {
        var c = await _app.LoggedInClient();
        string item = "Hangers " + Guid.NewGuid().ToString("N");
        // One item already Received and one still Ordered; the ticket status below depends on the
        // Ordered one.
        var cats = JsonConvert.SerializeObject(new object[] { new { name = "Wire", qty = 2, price = 1.5, status = "Received" }, new { name = "Tags", qty = 1, status = "Ordered" } });
        // add-ticket returns the new id as data.
        string id = (string)(await Post(c, "api/request-items/add-ticket", ("employee_id", "10002"), ("request_type", "supplies"), ("urgency_level", "High"),
            ("description", "Need hangers"), ("status", "Pending"), ("hq_status", "Pending"), ("item_name", item), ("cat_list", cats)))["data"];
        // The second ticket needs its own id, which changes only with the second.
        await NextSecond();
        // An unknown employee and an empty description make a ticket with no employee name and no
        // comments.
        string other = (string)(await Post(c, "api/request-items/add-ticket", ("employee_id", "99999"), ("request_type", "maintenance"),
            ("description", ""), ("status", "Pending"), ("item_name", item)))["data"];

        // The employee's last name is looked up, the description becomes the first comment, and
        // seen_status starts as not_seen.
        var t = (await Tickets(c, "All", "Pending")).Single(x => (string)x["id"] == id);
        Assert.Equal(("10002", "Nguyen", "3221", "Riverside Centre", "not_seen", "Need hangers", 2),
            ((string)t["employee_id"], (string)t["employee_name"], (string)t["store_id"], (string)t["store_name"], (string)t["seen_status"],
             (string)t["comments"].Single()["message"], t["cat_list"].Count()));
        var o = (await Tickets(c, "maintenance", "Pending")).Single(x => (string)x["item_name"] == item);
        Assert.Equal((other, "", 0), ((string)o["id"], (string)o["employee_name"], o["comments"].Count()));
        // Filtering by type maintenance leaves out this supplies ticket.
        Assert.DoesNotContain(await Tickets(c, "maintenance", "Pending"), x => (string)x["id"] == id);

        async Task<JToken> Single() => (await Post(c, "api/request-items/single-ticket", ("id", id)))["data"];
        // seen-comment answers true and marks the ticket seen.
        Assert.True((bool)(await Post(c, "api/request-items/seen-comment", ("id", id)))["data"]);
        Assert.Equal("seen", (string)(await Single())["seen_status"]);

        // an item still Ordered keeps the status; once none is, the ticket is Received
        (string, string)[] Update(string list) => new[] { ("id", id), ("employee_id", "10001"), ("request_type", "supplies"), ("urgency_level", "Low"), ("status", "Done"), ("item_name", item), ("cat_list", list) };
        // Status Done is sent, yet with Tags still Ordered the ticket stays Pending.
        Assert.True((bool)(await Post(c, "api/request-items/update-ticket", Update(cats)))["success"]);
        var s = await Single();
        // The update stores the new urgency and the updating associate and resets seen_status to
        // not_seen.
        Assert.Equal(("Pending", "Low", "10001", "not_seen"), ((string)s["status"], (string)s["urgency_level"], (string)s["update_associate"], (string)s["seen_status"]));
        // With no item left Ordered the status becomes Received, and the Received list includes
        // the ticket.
        await Post(c, "api/request-items/update-ticket", Update(JsonConvert.SerializeObject(new[] { new { name = "Wire", qty = 2, status = "Received" } })));
        Assert.Equal("Received", (string)(await Single())["status"]);
        Assert.Contains(await Tickets(c, "supplies", "Received"), x => (string)x["id"] == id);

        await Post(c, "api/request-items/seen-comment", ("id", id));
        // A comment is appended after the first one and sets seen_status back to not_seen.
        Assert.True((bool)(await Post(c, "api/request-items/add-comment", ("id", id), ("description", "Any news?")))["success"]);
        s = await Single();
        Assert.Equal(("Need hangers|Any news?", "not_seen"), (string.Join("|", s["comments"].Select(m => (string)m["message"])), (string)s["seen_status"]));

        // Unknown or empty ids give error messages, and single-ticket gives null data.
        Assert.Equal("Could not update", (string)(await Post(c, "api/request-items/update-ticket", ("id", "nope")))["message"]);
        Assert.Equal("Failed to add", (string)(await Post(c, "api/request-items/add-comment", ("id", "nope"), ("description", "x")))["message"]);
        Assert.Equal("Failed to mark comment as seen", (string)(await Post(c, "api/request-items/seen-comment", ("id", "")))["message"]);
        Assert.Equal(JTokenType.Null, (await Post(c, "api/request-items/single-ticket", ("id", "nope")))["data"].Type);
    }

    [Fact]
    public async Task Printers_add_list_and_update()
    {
        var c = await _app.LoggedInClient();
        string name = "Till " + Guid.NewGuid().ToString("N");
        // The reply's item_id is "printer_" plus the printer_id shown in the list.
        var added = await Post(c, "api/printer-setup/add", ("name", name), ("type", "thermal"), ("status", "Active"));
        await Task.Delay(2); // ids are the store and the time to the millisecond: one add per millisecond
        await Post(c, "api/printer-setup/add", ("name", name + "b"), ("type", "label"), ("status", "Inactive"));
        // List rows wrap the printer under "p"; the name prefix also matches the "b" printer.
        async Task<List<JToken>> Mine() => (await Json(await c.GetAsync("api/printer-setup/lists")))["data"]
            .Select(r => r["p"]).Where(p => ((string)p["printer_name"]).StartsWith(name)).ToList();

        var p = (await Mine()).Single(x => (string)x["printer_name"] == name);
        Assert.Equal((string)added["data"]["item_id"], "printer_" + (string)p["printer_id"]);
        // updated_date stays empty until the first update; branch_id is the store code.
        Assert.Equal(("thermal", "Active", "3221", ""), ((string)p["printer_type"], (string)p["status"], (string)p["branch_id"], (string)p["updated_date"]));
        Assert.Equal(2, (await Mine()).Count);

        // Update finds the printer by printer_id and also renames it, so it is read back under the
        // new name.
        await Patch(c, "api/printer-setup/update", ("id", (string)p["printer_id"]), ("name", name + "c"), ("type", "laser"), ("status", "Inactive"));
        p = (await Mine()).Single(x => (string)x["printer_name"] == name + "c");
        Assert.Equal(("laser", "Inactive"), ((string)p["printer_type"], (string)p["status"]));
        Assert.NotEqual("", (string)p["updated_date"]);
        // An unknown id is refused.
        Assert.Equal("Document not found", (string)(await Patch(c, "api/printer-setup/update", ("id", "nope"), ("name", "x")))["message"]);
    }

    [Fact]
    public async Task Printer_receipts_add_list_update_and_store_list()
    {
        var c = await _app.LoggedInClient();
        string heading = "Thanks " + Guid.NewGuid().ToString("N");
        await Post(c, "api/printer-receipt/add", ("heading", heading), ("content", "Come again"), ("priority", "1"), ("status", "Active"));
        await Task.Delay(2); // ids are the store and the time to the millisecond: one add per millisecond
        await Post(c, "api/printer-receipt/add", ("heading", heading + "b"), ("content", "No refunds"), ("priority", "2"), ("status", "Active"));
        // List rows wrap the receipt under "pr"; the heading prefix also matches the "b" receipt.
        async Task<List<JToken>> Mine() => (await Json(await c.GetAsync("api/printer-receipt/lists")))["data"]
            .Select(r => r["pr"]).Where(p => ((string)p["receipt_heading"]).StartsWith(heading)).ToList();

        var r = (await Mine()).Single(x => (string)x["receipt_heading"] == heading);
        // Priority is stored and returned as a string.
        Assert.Equal(("Come again", "1", "3221"), ((string)r["receipt_content"], (string)r["priority"], (string)r["branch_id"]));
        Assert.Equal(2, (await Mine()).Count);

        // Update finds the receipt by receipt_id and replaces content, priority and status.
        await Patch(c, "api/printer-receipt/update", ("id", (string)r["receipt_id"]), ("heading", heading), ("content", "See you"), ("priority", "3"), ("status", "Inactive"));
        r = (await Mine()).Single(x => (string)x["receipt_heading"] == heading);
        Assert.Equal(("See you", "3", "Inactive"), ((string)r["receipt_content"], (string)r["priority"], (string)r["status"]));
        // An empty id gives success false.
        Assert.False((bool)(await Patch(c, "api/printer-receipt/update", ("id", ""), ("heading", "x")))["success"]);

        var stores = (await Json(await c.GetAsync("api/printer-receipt/store-list")))["data"];
        Assert.Contains(stores, s => (string)s["code"] == "3221" && (string)s["mall"] == "Riverside Centre");
    }

    [Fact]
    public async Task Updates_leave_another_stores_printer_receipt_and_survey_alone()
    {
        var c = await _app.LoggedInClient();
        var store = _app.Documents;
        // Begins with another store's code, followed by a GUID, so no earlier test made these ids.
        string id = "9999" + Guid.NewGuid().ToString("N");
        // The three documents sit under prefixed ids built from id and belong to branch or store
        // 9999, as replication could bring them.
        store.Save(new MutableDocument("printer_" + id).SetString("type", "printer").SetString("printer_name", "Theirs").SetString("branch_id", "9999"));
        store.Save(new MutableDocument("printer_receipt_" + id).SetString("type", "printer_receipt").SetString("receipt_content", "Theirs").SetString("branch_id", "9999"));
        store.Save(new MutableDocument("health_safety_" + id).SetString("type", "health_safety").SetString("id", id).SetString("store_id", "9999"));

        // Each update is refused although the document id matches, because it belongs to another
        // store.
        Assert.Equal("Document not found", (string)(await Patch(c, "api/printer-setup/update", ("id", id), ("name", "Ours")))["message"]);
        Assert.Equal("Document not found", (string)(await Patch(c, "api/printer-receipt/update", ("id", id), ("content", "Ours")))["message"]);
        Assert.False((bool)(await Post(c, "api/health-safety-survey/update-survey", ("id", id), ("surveyQuestions", Questions("Yes"))))["success"]);
        // Names are still Theirs and the survey never got an updated_date.
        Assert.Equal(("Theirs", "Theirs", null), (store.GetDocument("printer_" + id).GetString("printer_name"),
            store.GetDocument("printer_receipt_" + id).GetString("receipt_content"), store.GetDocument("health_safety_" + id).GetString("updated_date")));
    }

    /// <summary>
    /// Posts a search date to the schedule assistance index and returns its data.
    /// </summary>
    static async Task<JToken> Sa(HttpClient c, string date) => (await Post(c, "api/sa/index", ("search_date", date)))["data"];

    [Fact]
    public async Task Sa_index_gives_the_week_branch_rates_associates_hours_and_labour_cost()
    {
        var c = await _app.LoggedInClient();
        var d = await Sa(c, "2026-12-09");
        // Regular, daily and break hours and the overtime and statutory holiday rates come from
        // the seeded settings.
        Assert.Equal((40.0, 8.0, 0.5, 1.5, 1.5), ((double)d["regular_hrs"], (double)d["daily_hrs"], (double)d["break_hrs"], (double)d["overtime_rate"], (double)d["stat_holiday_rate"]));
        // The week runs Sunday to Saturday around the search date: a Wednesday gives the Sunday
        // three days before, the Saturday three days after and the next Sunday after that.
        Assert.Equal(("2026-12-06", "2026-12-12", "2026-12-13"), ((string)d["date"]["sunday"], (string)d["date"]["saturday"], (string)d["date"]["next_sunday"]));
        // Previous and next week dates are the search date minus and plus seven days.
        Assert.Equal(("2026-12-02", "2026-12-16"), ((string)d["previous_week_date"], (string)d["next_week_date"]));
        // Active associates of the store in id order with the branch mall; the inactive 10004 is
        // left out.
        Assert.Equal(new[] { "10001:Riverside Centre", "10002:Riverside Centre", "10003:Riverside Centre" },
            d["associate_list"].Select(a => $"{a["employee_id"]}:{a["mall"]}"));
        Assert.Equal("32212650", (string)d["fetch_store_hours"]["id"]);
        // approved hours times the hourly rate; overtime times the overtime rate
        var labour = d["fetch_record_actual_labour"].ToDictionary(l => $"{l["employee_id"]} {l["logged_date"]} {l["pay_code"]}", l => (double)l["hrs"]);
        Assert.Equal(196.0, labour["10001 2026-12-07 Regular"], 2);
        // 1.5 hours at a rate of 22.0 times the overtime rate 1.5 gives 49.5.
        Assert.Equal(1.5 * 22.0 * 1.5, labour["10002 2026-12-09 Overtime"], 2);
        // 2 training hours at 17.85 give 35.7; the checks compare to two decimals.
        Assert.Equal(2.0 * 17.85, labour["10003 2026-12-11 Training"], 2);
        // Six labour rows fall in that week.
        Assert.Equal(6, labour.Count);

        // no hours that week: the stored magic stays
        var quiet = await Sa(c, "2026-03-11");
        Assert.Equal(38.0, (double)quiet["associate_list"].Single(a => (string)a["employee_id"] == "10001")["magic"]);
        Assert.Empty(quiet["fetch_record_actual_labour"]);
        Assert.Empty(quiet["fetch_store_hours"]);
        // A week without projection reports zero forecasts.
        Assert.Equal(0.0, (double)quiet["projected_sales"]["sundayForeCast"]);

        // an associate of this store and of a second branch is listed once, with the home branch
        var db = _app.Documents;
        // A second branch and an employee whose home branch is this store and whose second branch
        // is the new one.
        db.Save(new MutableDocument("branch_3222").SetString("type", "branch").SetString("code", "3222").SetString("mall", "Eastgate Mall"));
        db.Save(new MutableDocument("employee_10005").SetString("type", "employee").SetString("employee_id", "10005").SetString("status", "Active")
            .SetString("job_class", "Tailor").SetString("branch_id", StoreCode).SetString("branch_id_2", "3222").SetString("branch_id_3", ""));
        // The employee appears once, with the home branch mall.
        Assert.Equal(new[] { "10005:Riverside Centre" }, (await Sa(c, "2026-12-09"))["associate_list"].Where(a => (string)a["employee_id"] == "10005").Select(a => $"{a["employee_id"]}:{a["mall"]}"));
    }

    [Fact]
    public async Task Sa_week_runs_sunday_to_saturday_across_the_year_end_and_refuses_a_bad_date()
    {
        var c = await _app.LoggedInClient();
        // A Sunday starts its own week, and days around the year end go back to a Sunday of the
        // previous year when needed.
        foreach (var (search, sunday) in new[] { ("2026-12-13", "2026-12-13"), ("2025-12-29", "2025-12-28"), ("2024-12-31", "2024-12-29"), ("2027-01-01", "2026-12-27") })
        {
            var date = (await Sa(c, search))["date"];
            Assert.Equal(sunday, (string)date["sunday"]);
            // Saturday is always the Sunday plus six days.
            Assert.Equal(DateTime.Parse(sunday).AddDays(6).ToString("yyyy-MM-dd"), (string)date["saturday"]);
        }
        // An empty date is refused with a message.
        var bad = await Post(c, "api/sa/index", ("search_date", ""));
        Assert.Equal("Invalid date format.", (string)bad["message"]);
    }

    [Fact]
    public async Task Sa_add_schedule_saves_shifts_and_projection_that_index_reads_back()
    {
        var c = await _app.LoggedInClient();
        // One shift with every field the schedule form carries; only employee, date and time in
        // vary.
        object Shift(string emp, string date, string timeIn) => new
        {
            branchId = "3221", employeeId = emp, timeIn, timeOut = "17:00", capacityChk = "1", brManagerId = "10001", employeeMagic = 38.5,
            shiftDate = date, notes = "", paycode = "Regular", sendMail = "no", breakTimings = "12:00", employeeBranch1 = "3221", employeeBranch2 = "",
            employeeBranch3 = "", employeeFirstName = "F", employeeHourlyRate = 20.0, employeeJobClass = "Tailor", employeeLastName = "L",
        };
        // weekNo becomes each saved shift's shift_week; weekDate matches the week end date sent
        // below.
        var proj = new Dictionary<string, object> { ["weekNo"] = "10", ["weekDate"] = "2027-03-13", ["rushCapacity"] = 0.8 };
        // Every day gets a projection of 100 and a forecast of 2.5.
        foreach (var day in new[] { "sunday", "monday", "tuesday", "wednesday", "thursday", "friday", "saturday" }) { proj[day] = 100.0; proj[day + "ForeCast"] = 2.5; }
        string shifts = JsonConvert.SerializeObject(new[] { Shift("10002", "2027-03-08", "09:00"), Shift("10003", "2027-03-10", "10:00") });

        // Shifts and projection go as JSON strings beside the week end date.
        var saved = await Post(c, "api/sa/add-schedule", ("schedule", shifts), ("proj_schedule", JsonConvert.SerializeObject(proj)), ("week_end_date", "2027-03-13"));
        // The reply carries an id string as data and a success message.
        Assert.Equal(("32212710", "Saved successfully"), ((string)saved["data"], (string)saved["message"]));

        // Any date inside that week reads the saved schedule back.
        var d = await Sa(c, "2027-03-09");
        // Each row wraps a shift under schedule_list; sorting by counter_id gives save order.
        var list = d["shift_list"].Select(s => s["schedule_list"]).OrderBy(s => (int)s["counter_id"]).ToList();
        Assert.Equal(new[] { "10002 2027-03-08 09:00 10", "10003 2027-03-10 10:00 10" },
            list.Select(s => $"{s["employee_id"]} {s["shift_date"]} {s["time_in"]} {s["shift_week"]}"));
        // Projection keys come back snake_case: mondayForeCast as monday_fore_cast, rushCapacity
        // as rush_capacity, with the store's branch_id.
        Assert.Equal((100.0, 2.5, 0.8, "3221"), ((double)d["projected_sales"]["monday"], (double)d["projected_sales"]["monday_fore_cast"],
            (double)d["projected_sales"]["rush_capacity"], (string)d["projected_sales"]["branch_id"]));

        // An empty schedule saves nothing and answers "failed".
        var none = await Post(c, "api/sa/add-schedule", ("schedule", "[]"), ("proj_schedule", JsonConvert.SerializeObject(proj)), ("week_end_date", "2027-03-13"));
        Assert.Equal("failed", (string)none["data"]);
    }

    [Fact]
    public async Task Sa_rack_reaches_two_weeks_past_the_next_sunday()
    {
        var c = await _app.LoggedInClient();
        var cid = await CustomerCheckInTests.CreateCustomer(c, "Rack", "Window");
        await CustomerCheckInTests.CreateInvoice(c, cid); // due 2026-12-20, services on the rack
        // week of 2026-11-29: next Sunday 2026-12-06, so the rack window ends 2026-12-20
        var rack = (await Sa(c, "2026-12-01"))["fetch_record_week_rack"];
        // The rack window ends 14 days after the week's next Sunday, so the invoice due on that
        // last day is included.
        Assert.Contains(rack, r => (string)r["due_date"] == "2026-12-20" && (double)r["service_total"] == 40.32);
        // One week earlier the window ends a week sooner and misses the invoice.
        Assert.DoesNotContain((await Sa(c, "2026-11-24"))["fetch_record_week_rack"], r => (string)r["due_date"] == "2026-12-20");
    }
}
