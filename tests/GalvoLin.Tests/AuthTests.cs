/*
 * Checks three things over HTTP against one shared PosApp. First, the login endpoint gives a token
 * for the store password. Second, it answers 401 to a wrong password and 400 to another store id.
 * Third, a client that never logged in gets 401 from a shared resource and from each listed
 * backroom, bank deposit, cash register, survey, request and transaction route. Each test makes
 * its own client, so it sends no token.
 */
using System.Net;
using Xunit;
using static GalvoLin.Tests.PosApp;

namespace GalvoLin.Tests;

/// <summary>
/// xUnit builds one PosApp for the whole class and passes it to each test's constructor.
/// </summary>
public class AuthTests : IClassFixture<PosApp>
{
    private readonly PosApp _app;
    public AuthTests(PosApp app) => _app = app;

    [Fact]
    public async Task Login_gives_a_token_for_the_store_password_and_refuses_others()
    {
        var client = _app.CreateClient();

        var ok = await client.PostAsync("api/auth/login", Form(("store_id", StoreCode), ("password", StorePassword)));
        Assert.Equal(HttpStatusCode.OK, ok.StatusCode);
        Assert.False(string.IsNullOrEmpty((string)(await Json(ok))["data"]["token"]));

        var wrong = await client.PostAsync("api/auth/login", Form(("store_id", StoreCode), ("password", "not-the-password")));
        Assert.Equal(HttpStatusCode.Unauthorized, wrong.StatusCode);

        // An unknown store id is a bad request, not an authentication failure.
        var otherStore = await client.PostAsync("api/auth/login", Form(("store_id", "9999"), ("password", StorePassword)));
        Assert.Equal(HttpStatusCode.BadRequest, otherStore.StatusCode);

        var anonymous = await client.GetAsync("api/shared-resources/store-list");
        Assert.Equal(HttpStatusCode.Unauthorized, anonymous.StatusCode);
    }

    [Fact]
    public async Task Jobs_refuse_a_caller_without_a_token()
    {
        var client = _app.CreateClient();
        // Comparing (path, status) pairs makes a failing assertion name the route that let the
        // caller through. Each route gets an empty form.
        foreach (var path in new[] { "backroom/orders-of-the-week", "backroom/single-order-details", "backroom/save-order-status",
            "bank-deposit/bank-deposits", "bank-deposit/add", "cash-register/update-payment-summery", "cash-register/save-todays-balance",
            "health-safety-survey/save-survey", "health-safety-survey/update-survey", "request-items/tickets",
            "transaction/search-invoice", "transaction/void-invoice", "transaction/refund-invoice", "transaction/checkout-invoice" })
            Assert.Equal((path, HttpStatusCode.Unauthorized), (path, (await client.PostAsync("api/" + path, Form())).StatusCode));
        // These two routes are not POST, so they are checked with their own verbs.
        Assert.Equal(HttpStatusCode.Unauthorized, (await client.PatchAsync("api/bank-deposit/update", Form(("id", "x")))).StatusCode);
        Assert.Equal(HttpStatusCode.Unauthorized, (await client.GetAsync("api/health-safety-survey/single-survey/x")).StatusCode);
    }
}
