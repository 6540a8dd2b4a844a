using System.Net;
using Xunit;
using static GalvoLin.Tests.PosApp;

namespace GalvoLin.Tests;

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

        var otherStore = await client.PostAsync("api/auth/login", Form(("store_id", "9999"), ("password", StorePassword)));
        Assert.Equal(HttpStatusCode.BadRequest, otherStore.StatusCode);

        var anonymous = await client.GetAsync("api/shared-resources/store-list");
        Assert.Equal(HttpStatusCode.Unauthorized, anonymous.StatusCode);
    }
}
