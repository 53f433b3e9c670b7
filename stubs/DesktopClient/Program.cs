// Stand-in for the desktop client, another program: it owns the monitors, the screen recorder and the upload queue.
// It keeps them in memory and answers the back end's requests over MessageHub.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.SignalR.Client;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PC.Framework.Core;

namespace DesktopClient;

public class Monitor
{
    public string DeviceName { get; set; }
    public int Width { get; set; }
    public int Height { get; set; }
    public bool IsDefault { get; set; }
}

public class UploadTask
{
    public string id { get; set; }
    public string publishId { get; set; }
    public string addrId { get; set; }
    public string fileName { get; set; }
    public string status { get; set; }
}

public class Program
{
    private static readonly List<Monitor> _monitors =
    [
        new() { DeviceName = "DISPLAY1", Width = 1920, Height = 1080, IsDefault = true },
        new() { DeviceName = "DISPLAY2", Width = 1280, Height = 720 }
    ];

    private static readonly List<UploadTask> _uploadTasks = new();
    private static bool _recording;

    public static async Task Main(string[] args)
    {
        var connection = new HubConnectionBuilder().WithUrl(args[0]).WithAutomaticReconnect().Build();
        connection.On<SignalRMessage>("ReceiveMessage", message =>
        {
            Console.WriteLine($"收到 {(MessageType)message.Type}: {message.Message}");
            SignalRMessage answer;
            lock (_uploadTasks)
            {
                answer = Answer(message);
            }

            if (answer != null)
            {
                Console.WriteLine($"应答 {(MessageType)answer.Type}: {answer.Message}");
                _ = connection.SendAsync("SendMessage", answer);
            }
        });
        await connection.StartAsync();
        Console.WriteLine($"已连接 {args[0]}");
        await Task.Delay(Timeout.Infinite);
    }

    /// <summary>
    /// 对请求给出应答，对框架消息返回 null
    /// </summary>
    private static SignalRMessage Answer(SignalRMessage message)
    {
        var request = message.Message?.StartsWith('{') == true ? JObject.Parse(message.Message) : new JObject();
        string publishId = (string)request["publishId"], addrId = (string)request["addrId"], id = (string)request["id"];
        switch ((MessageType)message.Type)
        {
            case MessageType.GetScreens:
                return new SignalRMessage(message.Type, JsonConvert.SerializeObject(_monitors));
            case MessageType.SetDefaultScreen:
                if (_monitors.Any(x => x.DeviceName == message.Message))
                {
                    _monitors.ForEach(x => x.IsDefault = x.DeviceName == message.Message);
                }

                return new SignalRMessage(message.Type,
                    JsonConvert.SerializeObject(new { Value = _monitors.First(x => x.IsDefault) }));
            case MessageType.ActiveWindow or MessageType.ActiveWithData or MessageType.ActiveHDWithData
                or MessageType.ForceActiveHD:
                Console.WriteLine($"窗口置于最前 {request["user"]?["loginName"]}");
                return null;
            case MessageType.StartScreenRecorder:
                if (_recording)
                {
                    return new SignalRMessage((int)MessageType.StartScreenRecorderResult, "-1");
                }

                _recording = true;
                _ = RecordAsync(new UploadTask
                {
                    id = Guid.NewGuid().ToString("N"), publishId = publishId, addrId = addrId,
                    fileName = (string)request["fileName"], status = "failed"
                });
                return new SignalRMessage((int)MessageType.StartScreenRecorderResult, "0");
            case MessageType.GetUploadList:
                return new SignalRMessage((int)MessageType.GetUploadListResult, JsonConvert.SerializeObject(
                    _uploadTasks.Where(x => x.publishId == publishId && x.addrId == addrId)));
            case MessageType.DeleteUploadTask:
                var result = string.IsNullOrEmpty(publishId) || string.IsNullOrEmpty(addrId) ||
                             string.IsNullOrEmpty(id) ? "-1"
                    : _uploadTasks.RemoveAll(x => x.publishId == publishId && x.addrId == addrId && x.id == id) > 0
                        ? "0" : "-2";
                return new SignalRMessage((int)MessageType.DeleteUploadTaskResult, result);
            case MessageType.ReuploadScreenRecorder:
                _uploadTasks.Where(x => x.id == id).ToList().ForEach(x => x.status = "uploading");
                return null;
            default:
                return null;
        }
    }

    /// <summary>
    /// 录几秒后把录像排进上传队列；这里没有上传服务器，任务先记为上传失败
    /// </summary>
    private static async Task RecordAsync(UploadTask uploadTask)
    {
        await Task.Delay(5000);
        lock (_uploadTasks)
        {
            _uploadTasks.Add(uploadTask);
            _recording = false;
        }

        Console.WriteLine($"录制结束，任务 {uploadTask.id} 已排队");
    }
}
