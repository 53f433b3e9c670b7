// Stand-in for the maker's framework library PC.Framework.Core: only what this program calls.
using System;
using Microsoft.AspNetCore.SignalR;

namespace PC.Framework.Core;

/// <summary>
/// 经 MessageHub 与桌面端往来的消息
/// </summary>
public record SignalRMessage(int Type, string Message = null);

/// <summary>
/// 交给桌面端的框架消息
/// </summary>
public record FrameworkMessage(int Type, string Message = null);

public enum MessageType
{
    ActiveWindow,
    ActiveWithData,
    ActiveHDWithData,
    ForceActiveHD,
    GetScreens,
    SetDefaultScreen,
    StartScreenRecorder,
    StartScreenRecorderResult,
    ReuploadScreenRecorder,
    DeleteUploadTask,
    DeleteUploadTaskResult,
    GetUploadList,
    GetUploadListResult
}

/// <summary>
/// 桌面端连接的集线器：服务端发 "ReceiveMessage"，桌面端以 SendMessage 应答
/// </summary>
public class MessageHub(SignalRClient signalRClient) : Hub
{
    public void SendMessage(SignalRMessage message) => signalRClient.OnMessageChanged(message);
}

public interface ISignalRClient
{
    event Action<SignalRMessage> MessageChanged;
}

/// <summary>
/// 桌面端的应答
/// </summary>
public class SignalRClient : ISignalRClient
{
    public event Action<SignalRMessage> MessageChanged;

    public void OnMessageChanged(SignalRMessage message) => MessageChanged?.Invoke(message);
}

public class FrameworkCore
{
    public static FrameworkCore Instance { get; } = new();

    /// <summary>
    /// 新的框架消息
    /// </summary>
    public event Action<FrameworkMessage> FrameworkMessageAdded;

    public void AddFrameworkMessage(FrameworkMessage message) => FrameworkMessageAdded?.Invoke(message);
}
