/*
 * Checks that getSettings returns both setting and networkSetting, and that configNetworkInterface
 * changes the ip and mac that getSettings then reports.
 */
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc.Testing;
using Xunit;

namespace PC.Server.Main.Tests;

[Collection("app")]
public class SettingManagerTests(WebApplicationFactory<Program> factory)
{
    private readonly HttpClient _client = factory.CreateClient();

    [Fact]
    public async Task GetSettingsShowsTheConfiguredNetworkInterface()
    {
        var (status, body) = await _client.GetAsync("api/iclass/controls/getSettings").ReadAsync();
        Assert.Equal(HttpStatusCode.OK, status);
        Assert.NotNull(body["setting"]);
        // The reported values are kept so that finally can configure them back, since the change
        // persists for later tests sharing the app.
        var original = body["networkSetting"];
        try
        {
            var configured = await _client.GetAsync("api/iclass/controls/configNetworkInterface?ip=10.1.2.3&mac=00-11");
            (_, body) = await _client.GetAsync("api/iclass/controls/getSettings").ReadAsync();

            Assert.Equal(HttpStatusCode.OK, configured.StatusCode);
            Assert.Equal("10.1.2.3", body["networkSetting"]["ip"]);
            Assert.Equal("00-11", body["networkSetting"]["mac"]);
        }
        finally
        {
            // Restores the original interface even when an assertion failed.
            await _client.GetAsync($"api/iclass/controls/configNetworkInterface?ip={original["ip"]}&mac={original["mac"]}");
        }
    }
}
