/*
 * Lets tests act as the desktop client: DesktopPeer connects to the in-memory test server's
 * /messageHub and queues every ReceiveMessage it gets. When Answers holds an entry for that
 * message type, it sends the entry back through SendMessage. AppCollection makes the test classes
 * share one WebApplicationFactory, and so one running app. ReadAsync turns a response into its
 * status code and parsed JSON body.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http.Connections;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.AspNetCore.SignalR.Client;
using Newtonsoft.Json.Linq;
using PC.Framework.Core;
using Xunit;

namespace PC.Server.Main.Tests;

/// <summary>
/// 所有测试共用一个程序，依次运行
/// </summary>
[CollectionDefinition("app")]
public class AppCollection : ICollectionFixture<WebApplicationFactory<Program>>
{
}

/// <summary>
/// 在测试服务器上扮演桌面端：记下收到的消息，按请求类型给出应答
/// </summary>
public sealed class DesktopPeer : IAsyncDisposable
{
    private readonly HubConnection _connection;
    private readonly Channel<SignalRMessage> _received = Channel.CreateUnbounded<SignalRMessage>();

    public Dictionary<MessageType, SignalRMessage> Answers { get; } = new();

    private DesktopPeer(WebApplicationFactory<Program> factory)
    {
        _connection = new HubConnectionBuilder().WithUrl(new Uri(factory.Server.BaseAddress, "messageHub"), x =>
        {
            // The TestServer is reached only through its HttpMessageHandler, and long polling runs
            // over plain HTTP requests on that handler.
            x.Transports = HttpTransportType.LongPolling;
            x.HttpMessageHandlerFactory = _ => factory.Server.CreateHandler();
        }).Build();
        _connection.On<SignalRMessage>("ReceiveMessage", x =>
        {
            // The message is queued before any answer goes out, so NextAsync also returns requests
            // that the peer answers.
            _received.Writer.TryWrite(x);
            if (Answers.TryGetValue((MessageType)x.Type, out var answer))
            {
                _ = SendAsync(answer);
            }
        });
    }

    public static async Task<DesktopPeer> ConnectAsync(WebApplicationFactory<Program> factory)
    {
        var peer = new DesktopPeer(factory);
        await peer._connection.StartAsync();
        return peer;
    }

    public async Task<SignalRMessage> NextAsync()
    {
        // After ten seconds ReadAsync throws OperationCanceledException, so a message that never
        // comes fails the test instead of hanging it.
        using var cancellation = new CancellationTokenSource(10000);
        return await _received.Reader.ReadAsync(cancellation.Token);
    }

    public Task SendAsync(SignalRMessage message) => _connection.SendAsync("SendMessage", message);

    public ValueTask DisposeAsync() => _connection.DisposeAsync();
}

public static class HttpExtensions
{
    /// <summary>
    /// 应答的状态码与 JSON
    /// </summary>
    public static async Task<(HttpStatusCode, JToken)> ReadAsync(this Task<HttpResponseMessage> request)
    {
        var response = await request;
        return (response.StatusCode, JToken.Parse(await response.Content.ReadAsStringAsync()));
    }
}
