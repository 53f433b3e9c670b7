/*
 * Tests the control routes under api/iclass/controls: Ping against AppSetting.json, Stop on a
 * separate app, healthCheck and repair against ClassInfo.json, activeWindow with and without a
 * class, and the monitor routes through a DesktopPeer. Tests that overwrite ClassInfo.json put the
 * original text back in finally, because the app and its files are shared with the other test
 * classes of the collection.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Newtonsoft.Json.Linq;
using PC.Framework.Core;
using Xunit;

namespace PC.Server.Main.Tests;

[Collection("app")]
public class ServerManagerTests(WebApplicationFactory<Program> factory)
{
    private static readonly string ClassInfoPath =
        Path.Combine(AppContext.BaseDirectory, "Config", "ServiceManager", "ClassInfo.json");

    private readonly HttpClient _client = factory.CreateClient();

    private Task<(HttpStatusCode, JToken)> Get(string route) =>
        _client.GetAsync("api/iclass/controls/" + route).ReadAsync();

    [Fact]
    public async Task PingAnswersTheVersionOfAppSetting()
    {
        // The expected version is read from the same config file when the test runs, so the test
        // holds whatever version is configured.
        var version = JObject.Parse(File.ReadAllText(
            Path.Combine(AppContext.BaseDirectory, "Config", "Framework", "AppSetting.json")))["version"];

        var (status, body) = await Get("Ping");

        Assert.Equal(HttpStatusCode.OK, status);
        Assert.Equal(version["version_name"], body["versionName"]);
        Assert.Equal(version["version_code"], body["versionCode"]);
    }

    [Fact]
    public async Task StopStopsTheApplication()
    {
        // A private factory is used because stopping the shared app would break every later test
        // in the collection.
        await using var own = new WebApplicationFactory<Program>();
        var lifetime = own.Services.GetRequiredService<IHostApplicationLifetime>();

        var response = await own.CreateClient().GetAsync("api/iclass/controls/Stop");

        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        // Only the stopping signal is checked, right after the 200 answer; the host is left to
        // shut down when the factory is disposed.
        Assert.True(lifetime.ApplicationStopping.IsCancellationRequested);
    }

    [Fact]
    public async Task HealthCheckReportsEachPlug()
    {
        var (status, body) = await Get("healthCheck");

        Assert.Equal(HttpStatusCode.OK, status);
        Assert.Equal("PC.Server.Main", body["name"]);
        var plug = Assert.Single(body["childrenRunningInfos"]);
        Assert.Equal("Server.Module.ServiceManager", plug["name"]);
        Assert.True((bool)plug["isNormalRunning"]);
    }

    [Fact]
    public async Task RepairMendsAPlugThatDoesNotRun()
    {
        var original = File.ReadAllText(ClassInfoPath);
        try
        {
            // A lone brace is invalid JSON, so the plug's data file cannot be read. healthCheck
            // must then answer 400 with the plug not running, and after repair a second
            // healthCheck must answer 200 again.
            File.WriteAllText(ClassInfoPath, "{");
            var (status, body) = await Get("healthCheck");
            Assert.Equal(HttpStatusCode.BadRequest, status);
            Assert.False((bool)body["childrenRunningInfos"][0]["isNormalRunning"]);

            Assert.Equal(HttpStatusCode.OK, (await Get("repair")).Item1);
            Assert.Equal(HttpStatusCode.OK, (await Get("healthCheck")).Item1);
        }
        finally
        {
            File.WriteAllText(ClassInfoPath, original);
        }
    }

    [Fact]
    public async Task GetActiveWindowReachesTheDesktopClient()
    {
        await using var peer = await DesktopPeer.ConnectAsync(factory);

        Assert.Equal(HttpStatusCode.OK, (await Get("activeWindow")).Item1);
        Assert.Equal((int)MessageType.ActiveWindow, (await peer.NextAsync()).Type);
    }

    [Fact]
    public async Task PostActiveWindowFollowsTheClassState()
    {
        const string noClass = """{"classData":null}""";
        const string streamBeforeClass = """{"classData":null,"playStreamBeforeClass":true}""";
        const string hdClass = """{"classData":{"publishId":"p","classId":"c","status":1,"deviceType":2}}""";
        const string otherClass = """{"classData":{"publishId":"p","classId":"c","status":1,"deviceType":1}}""";
        // Each case gives the ClassInfo.json text, the force value (null posts no body), the
        // expected body code and the message type the peer should receive. No class and no body
        // sends ActiveWindow, and force 0 sends ActiveWithData. A stream playing before class
        // refuses force 0 with 2003, but force 1 sends ForceActiveHD. A class with deviceType 2
        // sends ActiveHDWithData, while another deviceType refuses force 0 with 2001. An
        // unreadable file gives -1.
        var cases = new (string ClassInfo, int? Force, int Code, MessageType? Sent)[]
        {
            (noClass, null, 0, MessageType.ActiveWindow),
            (noClass, 0, 0, MessageType.ActiveWithData),
            (streamBeforeClass, 0, 2003, null),
            (streamBeforeClass, 1, 0, MessageType.ForceActiveHD),
            (hdClass, 0, 0, MessageType.ActiveHDWithData),
            (otherClass, 0, 2001, null),
            (otherClass, 1, 0, MessageType.ForceActiveHD),
            ("{", 0, -1, null)
        };
        var original = File.ReadAllText(ClassInfoPath);
        await using var peer = await DesktopPeer.ConnectAsync(factory);
        try
        {
            foreach (var (classInfo, force, code, sent) in cases)
            {
                File.WriteAllText(ClassInfoPath, classInfo);
                // Null content posts an empty body, which the app can bind because Program allows
                // empty body input.
                var request = force == null
                    ? null
                    : new StringContent($"{{\"force\":{force}}}", Encoding.UTF8, "application/json");

                var (status, body) = await _client.PostAsync("api/iclass/controls/activeWindow", request).ReadAsync();

                Assert.Equal(code == 0 ? HttpStatusCode.OK : HttpStatusCode.BadRequest, status);
                Assert.Equal(code, (int)body["code"]);
                if (sent != null)
                {
                    Assert.Equal((int)sent, (await peer.NextAsync()).Type);
                }
            }
        }
        finally
        {
            File.WriteAllText(ClassInfoPath, original);
        }
    }

    [Fact]
    public async Task ListMonitorsAnswersTheDesktopClientsMonitors()
    {
        await using var peer = await DesktopPeer.ConnectAsync(factory);
        // The request is left running so the test can answer the GetScreens request by hand while
        // the server waits.
        var request = Get("listMonitors");
        // Waiting for the request first keeps the answer from arriving before the server has
        // asked.
        await peer.NextAsync();
        // 其后到来的别种应答不顶替它
        await peer.SendAsync(new((int)MessageType.GetScreens, """[{"DeviceName":"DISPLAY1"}]"""));
        await peer.SendAsync(new((int)MessageType.GetUploadListResult, "[]"));

        var (status, body) = await request;

        Assert.Equal(HttpStatusCode.OK, status);
        Assert.Equal("DISPLAY1", body["data"][0]["DeviceName"]);
    }

    [Fact]
    public async Task SetMonitorAnswersTheValueOfTheDesktopClient()
    {
        await using var peer = await DesktopPeer.ConnectAsync(factory);
        // The answer reuses the SetDefaultScreen type, and the route is expected to return the
        // object under Value, unwrapped.
        peer.Answers[MessageType.SetDefaultScreen] =
            new((int)MessageType.SetDefaultScreen, """{"Value":{"DeviceName":"DISPLAY2"}}""");

        var (status, body) = await Get("setMonitor?deviceName=DISPLAY2");

        Assert.Equal(HttpStatusCode.OK, status);
        Assert.Equal("DISPLAY2", body["DeviceName"]);
        // The request's Message is the bare device name rather than JSON.
        Assert.Equal("DISPLAY2", (await peer.NextAsync()).Message);
    }
}
