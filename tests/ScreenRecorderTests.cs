/*
 * Tests the screen-recorder routes under api/iclass/screenRecorder against the shared app. Each
 * test connects a DesktopPeer, presets the answers it should give and calls a route. It then
 * checks the HTTP status together with the request the peer received or the code the server
 * derived from the answer.
 */
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc.Testing;
using Newtonsoft.Json.Linq;
using PC.Framework.Core;
using Xunit;

namespace PC.Server.Main.Tests;

[Collection("app")]
public class ScreenRecorderTests(WebApplicationFactory<Program> factory)
{
    private const string Startup = "startup?publishId=p1&addrId=a1&userId=u1&identityId=i1&fileName=f1";
    private const string DeleteTask = "deleteTask?publishId=p1&addrId=a1&id=t1";

    private readonly HttpClient _client = factory.CreateClient();

    private Task<(HttpStatusCode, JToken)> Get(string route) =>
        _client.GetAsync("api/iclass/screenRecorder/" + route).ReadAsync();

    private static SignalRMessage Answer(MessageType type, string message) => new((int)type, message);

    [Fact]
    public async Task StartupAsksTheDesktopClientToRecord()
    {
        await using var peer = await DesktopPeer.ConnectAsync(factory);
        // With result "0" from the peer the route answers 200, and the forwarded request carries
        // the fileName query value inside its JSON.
        peer.Answers[MessageType.StartScreenRecorder] = Answer(MessageType.StartScreenRecorderResult, "0");

        Assert.Equal(HttpStatusCode.OK, (await Get(Startup)).Item1);
        Assert.Equal("f1", JObject.Parse((await peer.NextAsync()).Message)["fileName"]);
    }

    [Fact]
    public async Task ReuploadHandsTheTaskToTheDesktopClient()
    {
        await using var peer = await DesktopPeer.ConnectAsync(factory);

        // No answer is preset here; the test still expects 200 and a ReuploadScreenRecorder
        // request holding the task id.
        Assert.Equal(HttpStatusCode.OK, (await Get("reupload?publishId=p1&addrId=a1&id=t1")).Item1);
        var message = await peer.NextAsync();
        Assert.Equal((int)MessageType.ReuploadScreenRecorder, message.Type);
        Assert.Equal("t1", JObject.Parse(message.Message)["id"]);
    }

    [Fact]
    public async Task DeleteTaskAnswersOkWhenTheDesktopClientRemovedIt()
    {
        await using var peer = await DesktopPeer.ConnectAsync(factory);
        peer.Answers[MessageType.DeleteUploadTask] = Answer(MessageType.DeleteUploadTaskResult, "0");

        Assert.Equal(HttpStatusCode.OK, (await Get(DeleteTask)).Item1);
        Assert.Equal("t1", JObject.Parse((await peer.NextAsync()).Message)["id"]);
    }

    [Fact]
    public async Task GetUploadListAnswersTheDesktopClientsTasks()
    {
        await using var peer = await DesktopPeer.ConnectAsync(factory);
        // The answer's Message is JSON array text, which the server is expected to return parsed
        // under data.
        peer.Answers[MessageType.GetUploadList] = Answer(MessageType.GetUploadListResult, """[{"id":"t1"}]""");

        var (status, body) = await Get("getUploadList?publishId=p1&addrId=a1");

        Assert.Equal(HttpStatusCode.OK, status);
        Assert.Equal("t1", body["data"][0]["id"]);
    }

    [Fact]
    public async Task RequestsFailOnAMissingFieldOrABadAnswer()
    {
        // Each route lacks a field: startup has no publishId or fileName, reupload no id,
        // deleteTask no addrId and getUploadList no publishId. All four are rejected with 400
        // before any peer is connected.
        foreach (var route in new[] { "startup?addrId=a1&userId=u1&identityId=i1", "reupload?publishId=p1&addrId=a1",
                     "deleteTask?publishId=p1&id=t1", "getUploadList?addrId=a1" })
        {
            Assert.Equal(HttpStatusCode.BadRequest, (await Get(route)).Item1);
        }

        await using var peer = await DesktopPeer.ConnectAsync(factory);
        // Both answers are reset on each pass, and only the one for the request's type is used.
        // Desktop results map to body codes differently per route: for startup "-1" gives 1002,
        // while for deleteTask "-1" gives -1, "-2" gives 1002 and "-3" gives 1003. A non-numeric
        // answer such as "x" gives -1 on both routes.
        foreach (var (request, answer, code) in new[]
                 {
                     (Startup, "-1", 1002), (Startup, "x", -1),
                     (DeleteTask, "-1", -1), (DeleteTask, "-2", 1002), (DeleteTask, "-3", 1003), (DeleteTask, "x", -1)
                 })
        {
            peer.Answers[MessageType.StartScreenRecorder] = Answer(MessageType.StartScreenRecorderResult, answer);
            peer.Answers[MessageType.DeleteUploadTask] = Answer(MessageType.DeleteUploadTaskResult, answer);
            var (status, body) = await Get(request);
            Assert.Equal(HttpStatusCode.BadRequest, status);
            Assert.Equal(code, (int)body["code"]);
        }
    }
}
