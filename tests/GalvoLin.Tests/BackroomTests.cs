/*
 * Drives the backroom endpoints over HTTP against one shared PosApp. Each test builds its own
 * customer and invoice through the check-in endpoints, then posts form fields to api/backroom and
 * reads the reply's data, message or success field. Invoice() also clocks in two employees by PIN,
 * so the status-changing jobs accept PINs 2222 and 3333 and log them as 10002 and 10003. Details
 * reads the invoice back, so assertions check the stored service rows and the invoice_process
 * history. Tests skip the first two history entries and look only at the steps they made.
 */
using Newtonsoft.Json.Linq;
using Xunit;
using static GalvoLin.Tests.PosApp;

namespace GalvoLin.Tests;

/// <summary>
/// The backroom jobs on invoices made through api/check-in/create-invoice (CustomerCheckInTests helpers):
/// Alterations (service 1, total 40.32, row id + "00") and Dry Cleaning (service 12, total 31.92, row id + "01").
/// </summary>
public class BackroomTests : IClassFixture<PosApp>
{
    private readonly PosApp _app;
    public BackroomTests(PosApp app) => _app = app;

    /// <summary>
    /// Route prefix shared by every backroom call below.
    /// </summary>
    const string B = "api/backroom/";

    /// <summary>
    /// Passes the name/value pairs to Form, posts them, and hands the response to Json. Callers
    /// index the result as data, message or success.
    /// </summary>
    static async Task<JObject> Post(HttpClient client, string url, params (string, string)[] form) =>
        await Json(await client.PostAsync(url, Form(form)));

    /// <summary>An invoice of the default two services; employees 10002 (PIN 2222) and 10003 (PIN 3333) clocked in.</summary>
    async Task<(HttpClient Client, string Id)> Invoice()
    {
        var client = await _app.LoggedInClient();
        // The clock-in replies are not checked. A failure here shows up later as "Invalid
        // associate pin".
        foreach (var pin in new[] { "2222", "3333" }) await client.PostAsync("api/attendance/add", Form(("pin", pin)));
        var customer = await CustomerCheckInTests.CreateCustomer(client, "Back", "Room");
        // Each call makes a new customer and invoice, so tests sharing the fixture never touch
        // each other's rows.
        return (client, await CustomerCheckInTests.CreateInvoice(client, customer));
    }

    /// <summary>
    /// req_type defaults to "no". Asking for "express" returns no services for these invoices.
    /// </summary>
    static async Task<JToken> Details(HttpClient client, string id, string status, string reqType = "no") =>
        (await Post(client, B + "single-order-details", ("invoice_id", id), ("working_status", status), ("req_type", reqType)))["data"]!;

    /// <summary>
    /// Each tuple field goes into its own JSON array in tuple order, so element i of every array
    /// describes the same item. For example, (id + "00", "Alterations", 2, 40.32) gives
    /// selected_items [id00], selected_service_name ["Alterations"], selected_service_qty [2] and
    /// selected_order_bills [40.32].
    /// </summary>
    static async Task<JObject> SaveStatus(HttpClient client, string id, string pin, string action, params (string Row, string Name, int Qty, double Bill)[] items) =>
        await Post(client, B + "save-order-status", ("invoice_id", id), ("pin", pin), ("order_action", action),
            ("selected_items", JArray.FromObject(items.Select(i => i.Row)).ToString()),
            ("selected_service_name", JArray.FromObject(items.Select(i => i.Name)).ToString()),
            ("selected_service_qty", JArray.FromObject(items.Select(i => i.Qty)).ToString()),
            ("selected_order_bills", JArray.FromObject(items.Select(i => i.Bill)).ToString()));

    /// <summary>
    /// Single fails the test when the row id is missing or appears twice.
    /// </summary>
    static JToken Service(JToken invoice, string rowId) => invoice["invoice_services"]!.Single(s => (string)s["id"]! == rowId);

    [Fact]
    public async Task Orders_of_the_week_put_each_invoice_on_its_production_day_and_list_dry_cleaning_apart()
    {
        var client = await _app.LoggedInClient();
        var customer = await CustomerCheckInTests.CreateCustomer(client, "Week", "Board");
        // A week of its own, so orders replicated from other tills don't share its days.
        var prod = new DateTime(2035, 1, 1).AddDays(Random.Shared.Next(3000));
        string p = prod.ToString("yyyy-MM-dd"), due = prod.AddDays(1).ToString("yyyy-MM-dd");
        // Receipt writes the fixed dates 2026-12-19 and 2026-12-20. The replacements move
        // production to p and the due date to the following day.
        var receipt = CustomerCheckInTests.Receipt(customer, null,
            ("1", "Alterations", new[] { 14.0, 22.0 }), ("12", "Dry Cleaning", new[] { 22.0, 6.5 })).Replace("2026-12-19", p).Replace("2026-12-20", due);
        // create-invoice answers "invoice_" followed by the id. The prefix is cut off to get the
        // bare id used by the backroom routes.
        var id = ((string)(await Post(client, "api/check-in/create-invoice", ("receipt", receipt)))["data"]!).Substring("invoice_".Length);

        // Picks the board entry for the production day. Single fails if that day is absent or
        // listed twice.
        JToken Day(JToken d) => d["orders_of_the_week"]!.Single(x => (string)x["rDate"]! == p);
        var week = (await Post(client, B + "orders-of-the-week", ("week_date", p)))["data"]!;
        // The previous and next week links are week_date minus and plus seven days.
        Assert.Equal(prod.AddDays(-7).ToString("yyyy-MM-dd"), (string)week["prev_week_date"]!);
        Assert.Equal(prod.AddDays(7).ToString("yyyy-MM-dd"), (string)week["next_week_date"]!);
        Assert.Equal(7, week["orders_of_the_week"]!.Count());
        var order = Day(week)["order"]!.Single();
        // The invoice shows once under service 1 with status rack. Its totalBill 72.24 is the
        // whole invoice: 40.32 + 31.92.
        Assert.Equal((id, "1", "rack", 72.24), ((string)order["invoiceId"]!, (string)order["serviceId"]!, (string)order["status"]!, (double)order["totalBill"]!));
        Assert.Equal(40.32, (double)Day(week)["dayTotal"]!, 2); // dry cleaning (12) stays out of the day total

        // With status dryCleaning the board lists the service 12 order instead, and its day total
        // is that service's 31.92 alone.
        var dry = Day((await Post(client, B + "orders-of-the-week", ("week_date", p), ("status", "dryCleaning")))["data"]!);
        Assert.Equal(("12", 31.92), ((string)dry["order"]!.Single()["serviceId"]!, (double)dry["order"]!.Single()["totalBill"]!));
        Assert.Equal(31.92, (double)dry["dayTotal"]!, 2);
        // A new invoice is on rack, so the pending filter finds nothing on its day.
        Assert.Empty(Day((await Post(client, B + "orders-of-the-week", ("week_date", p), ("status", "pending")))["data"]!)["order"]!);
    }

    [Fact]
    public async Task Single_order_details_pair_the_matching_services_with_their_pictures()
    {
        var (client, id) = await Invoice();
        var d = await Details(client, id, "rack");
        Assert.Equal(id, (string)d["invoice"]!["id"]!);
        // Each orderService entry pairs an invoice service row with its catalogue service and
        // picture. Order() makes the check independent of the reply's order.
        Assert.Equal(new[] { "services/alterations.png:1", "services/dry_cleaning.png:12" },
            d["orderService"]!.Select(o => $"{o["service"]!["picture"]}:{o["invoiceService"]!["service_id"]}").Order());
        Assert.Empty((await Details(client, id, "rack", "express"))["orderService"]!);
        // An unknown invoice gives an empty list rather than an error message. Only an empty id
        // gets a message.
        Assert.Empty((await Details(client, "00000000000000", "rack"))["orderService"]!);
        Assert.Equal("Invoice ID is required.", (string)(await Post(client, B + "single-order-details", ("invoice_id", "")))["message"]!);
    }

    [Fact]
    public async Task Save_order_status_starts_finishes_and_cancels_services_and_logs_each_step()
    {
        var (client, id) = await Invoice();
        // The row ids end in 00 and 01, matching the invoice's two service rows.
        var alt = (id + "00", "Alterations", 2, 40.32); var dc = (id + "01", "Dry Cleaning", 1, 31.92);
        // PIN 3333 starts both services, so both become pending under employee 10003.
        Assert.Equal("Order status updated to pending", (string)(await SaveStatus(client, id, "3333", "start", alt, dc))["message"]!);
        Assert.True((bool)(await SaveStatus(client, id, "2222", "ready", alt))["success"]!);
        Assert.True((bool)(await SaveStatus(client, id, "2222", "cancel", dc))["success"]!);

        var inv = (await Details(client, id, "ready"))["invoice"]!;
        var a = Service(inv, id + "00");
        // Finishing with another PIN keeps the employee who started the service and sets
        // completed_date to today.
        Assert.Equal(("ready", "10003", DateTime.Now.ToString("yyyy-MM-dd")), ((string)a["working_status"]!, (string)a["working_employee"]!, (string)a["completed_date"]!));
        var c = Service(inv, id + "01");
        // Cancelling records the cancelling employee, 10002, and leaves start_date empty.
        Assert.Equal(("cancel", "10002", ""), ((string)c["working_status"]!, (string)c["working_employee"]!, (string)c["start_date"]!));
        // the history entries are read back with the invoice's own field names
        Assert.Equal(new[] { "pending 10003 " + id + "00 Alterations 2 40.32", "pending 10003 " + id + "01 Dry Cleaning 1 31.92",
                "ready 10002 " + id + "00 Alterations 2 40.32", "cancel 10002 " + id + "01 Dry Cleaning 1 31.92" },
            inv["invoice_process"]!.Skip(2).Select(p => $"{p["status"]} {p["employee_id"]} {p["item_id"]} {p["item_name"]} {p["qty"]} {p["total_bill"]}"));
        // Every history entry also carries the invoice id.
        Assert.All(inv["invoice_process"]!.Skip(2), p => Assert.Equal(id, (string)p["invoice_id"]!));
    }

    [Fact]
    public async Task Save_order_status_refuses_bad_pins_unknown_invoices_and_actions()
    {
        var (client, id) = await Invoice();
        var alt = (id + "00", "Alterations", 2, 40.32);
        Assert.Equal("Invalid associate pin", (string)(await SaveStatus(client, id, "9999", "start", alt))["message"]!);
        Assert.Equal("Invalid associate pin", (string)(await SaveStatus(client, id, "4444", "start", alt))["message"]!); // inactive
        // An unknown invoice and an unknown action both get the same generic failure.
        Assert.Equal("Failed to update order status.", (string)(await SaveStatus(client, "00000000000000", "3333", "start", alt))["message"]!);
        Assert.Equal("Failed to update order status.", (string)(await SaveStatus(client, id, "3333", "bogus", alt))["message"]!);
        // None of the refused calls changed the service, which is still on rack.
        Assert.Equal("rack", (string)Service((await Details(client, id, "rack"))["invoice"]!, id + "00")["working_status"]!);
    }

    [Fact]
    public async Task Employee_worked_orders_name_the_employee_working_each_service()
    {
        var (client, id) = await Invoice();
        await SaveStatus(client, id, "3333", "start", (id + "00", "Alterations", 2, 40.32));
        // Each service is started by a different employee, so each row must name its own worker.
        await SaveStatus(client, id, "2222", "start", (id + "01", "Dry Cleaning", 1, 31.92));
        var rows = (await Post(client, B + "employee-worked-orders", ("id", id)))["data"]!;
        // Each row joins the service name with the worker's id, first name and name. The rows are
        // sorted before comparing.
        Assert.Equal(new[] { "Alterations 10003 Daniel Kowalski", "Dry Cleaning 10002 Anh Nguyen" },
            rows.Select(r => $"{r["serviceName"]} {r["employeeId"]} {r["employeeFirstName"]} {r["employeeName"]}").Order());
        Assert.All(rows, r => Assert.Equal(DateTime.Now.ToString("yyyy-MM-dd"), (string)r["startDate"]!));
        // An unknown invoice gives empty data, while an empty id is refused with success false.
        Assert.Empty((await Post(client, B + "employee-worked-orders", ("id", "00000000000000")))["data"]!);
        Assert.False((bool)(await Post(client, B + "employee-worked-orders", ("id", "")))["success"]!);
    }

    [Fact]
    public async Task Barcode_scan_moves_a_whole_invoice_or_only_the_scanned_item()
    {
        var (client, id) = await Invoice();
        // inv_item takes either a bare invoice id or an invoice id plus a row suffix. emp_id takes
        // a PIN, not an employee id.
        async Task<string> Scan(string code, string action, string pin = "2222") =>
            (string)(await Post(client, B + "barcode-order-employee", ("inv_item", code), ("emp_id", pin), ("action_type", action)))["message"]!;

        // Scanning the bare invoice id moves every service to pending under 10002.
        Assert.Equal("Invoice status updated to pending successfully", await Scan(id, "pending"));
        // Scanning a row id moves only that service, here dry cleaning, to ready under 10003.
        Assert.Equal("Item status updated to ready successfully", await Scan(id + "01", "ready", "3333"));
        var inv = (await Details(client, id, "ready"))["invoice"]!;
        Assert.Equal(("pending", "10002"), ((string)Service(inv, id + "00")["working_status"]!, (string)Service(inv, id + "00")["working_employee"]!));
        var dc = Service(inv, id + "01");
        Assert.Equal(("ready", "10003"), ((string)dc["working_status"]!, (string)dc["working_employee"]!));
        // The item scan is the newest history entry, naming both the invoice and the scanned row.
        var item = inv["invoice_process"]!.Last();
        Assert.Equal(("ready", id, id + "01"), ((string)item["status"]!, (string)item["invoice_id"]!, (string)item["item_id"]!));

        // a ready service is not pulled back by a later invoice scan
        Assert.Equal("Invoice status updated to rack successfully", await Scan(id, "rack"));
        inv = (await Details(client, id, "rack"))["invoice"]!;
        Assert.Equal(("rack", "ready"), ((string)Service(inv, id + "00")["working_status"]!, (string)Service(inv, id + "01")["working_status"]!));

        // A code too short to be an invoice gets its own message, unlike the well-formed unknown
        // id further down.
        Assert.Equal("Invalid Scanned Id", await Scan("123", "rack"));
        Assert.Equal("Invalid associate pin", await Scan(id, "rack", "9999"));
        Assert.Equal("Failed to update order status", await Scan("00000000000000", "rack"));
        Assert.Equal("Failed to update order status", await Scan(id, "bogus"));
    }

    [Fact]
    public async Task Prep_receipt_lists_the_services_and_prep_order_logs_the_chosen_items()
    {
        var (client, id) = await Invoice();
        var receipt = (await Post(client, B + "prep-receipt", ("id", id)))["data"]!;
        Assert.Equal(id, (string)receipt["invoice"]!["id"]!);
        // Each service row lists its picture and two entries in item_list, one per item price
        // given to Receipt.
        Assert.Equal(new[] { "Alterations:services/alterations.png:2", "Dry Cleaning:services/dry_cleaning.png:2" },
            receipt["orderService"]!.Select(o => $"{o["invoiceService"]!["service_name"]}:{o["service"]!["picture"]}:{o["invoiceService"]!["item_list"]!.Count()}").Order());
        Assert.Equal("Invoice ID is required.", (string)(await Post(client, B + "prep-receipt", ("id", "")))["message"]!);

        async Task<JObject> Prep(string invoiceId, string items) =>
            await Post(client, B + "prep-order", ("invoice_id", invoiceId), ("employee_id", "2222"), ("action_type", "prep"), ("item_id", items));
        // Each item_id entry is a service id and an item number joined by "_". "1_1" is logged as
        // item 1, "Alterations / Item 1", 40.32, and "12_2" as item 2, "Dry Cleaning / Item 2",
        // 31.92. PIN 2222 is logged as employee 10002. The double space in the message is matched
        // as the endpoint returns it.
        Assert.Equal("Prep invoice  added successfully", (string)(await Prep(id, "[\"1_1\",\"12_2\"]"))["message"]!);
        var log = (await Post(client, B + "prep-receipt", ("id", id)))["data"]!["invoice"]!["invoice_process"]!.Skip(2);
        Assert.Equal(new[] { "prep 10002 1 Alterations / Item 1 40.32", "prep 10002 2 Dry Cleaning / Item 2 31.92" },
            log.Select(p => $"{p["status"]} {p["employee_id"]} {p["item_id"]} {p["item_name"]} {p["total_bill"]}").Order());

        Assert.Equal("Please choose any service item for prep", (string)(await Prep(id, "[]"))["message"]!);
        // The invoice_id field needs the bare invoice id. A row id such as id + "00" finds no
        // service, just as an unknown invoice does.
        Assert.Equal("Sorry cannot update or not found any matching service", (string)(await Prep(id + "00", "[\"1_1\"]"))["message"]!);
        Assert.Equal("Sorry cannot update or not found any matching service", (string)(await Prep("00000000000000", "[\"1_1\"]"))["message"]!);
    }
}
