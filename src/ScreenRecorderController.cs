/*
 * Exposes screen-recording endpoints that broadcast each request to every connected hub client as
 * a SignalRMessage. Except for reupload, each endpoint then polls until a reply arrives. Replies
 * come back through ISignalRClient's MessageChanged event, whose handler sorts them by result type
 * into one nullable field per operation. Each endpoint clears its field before sending and loops
 * in 50 ms steps until the field is set or about 30 seconds pass. Reupload instead queues a
 * FrameworkMessage on FrameworkCore and returns at once.
 */
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.SignalR;
using Microsoft.Extensions.Hosting;
using Newtonsoft.Json;
using PC.Framework.Core;

namespace PC.Server.Main;

[Route("api/iclass/screenRecorder/")]
[ApiController]
public class ScreenRecorderController : ServerControllerBase
{
    private readonly IHostApplicationLifetime _applicationLifetime;
    private readonly IServiceProvider _provider;
    private readonly IHubContext<MessageHub> _hubContext;
    private readonly ISignalRClient _signalRClient;

    /// <summary>
    /// One reply slot per operation; null means no reply has arrived yet for the current call, and
    /// only SignalRClient_MessageChanged sets a slot.
    /// </summary>
    private SignalRMessage? _signalRMessage_GetUploadList;
    private SignalRMessage? _signalRMessage_DeleteTask;
    private SignalRMessage? _signalRMessage_Startup;

    public ScreenRecorderController(IHostApplicationLifetime applicationLifetime, IServiceProvider provider,
        IHubContext<MessageHub> hubContext, ISignalRClient signalRClient)
    {
        _applicationLifetime = applicationLifetime;
        _provider = provider;
        _hubContext = hubContext;
        _signalRClient = signalRClient;
        // Replies reach this controller instance only while this handler is attached; Dispose
        // detaches it.
        _signalRClient.MessageChanged += SignalRClient_MessageChanged;
    }

    /// <summary>
    /// 启动录屏
    /// </summary>
    /// <param name="publishId"></param>
    /// <param name="addrId"></param>
    /// <param name="userId"></param>
    /// <param name="identityId"></param>
    /// <param name="fileName"></param>
    /// <returns></returns>
    [HttpGet]
    [Route("startup")]
    public async Task<IActionResult> StartScreenRecorderAsync(string publishId, string addrId, string userId,
        string identityId, string fileName)
    {
        // fileName is not checked, so it may be null or empty and is forwarded as is.
        if (string.IsNullOrEmpty(publishId) || string.IsNullOrEmpty(addrId) || string.IsNullOrEmpty(userId) ||
            string.IsNullOrEmpty(identityId))
        {
            return Result.BadRequest("参数错误");
        }

        var req = new
        {
            publishId = publishId,
            addrId = addrId,
            userId = userId,
            identityId = identityId,
            fileName = fileName
        };

        // Clearing the slot before sending stops a reply left over from an earlier call from
        // ending this call's wait at once.
        _signalRMessage_Startup = null;

        await _hubContext.Clients.All.SendAsync("ReceiveMessage",
            new SignalRMessage((int)MessageType.StartScreenRecorder,
                JsonConvert.SerializeObject(req)));

        // The timeout check runs before each delay, so the loop gives up after 601 delays of 50
        // ms, once timeLength reaches 30050.
        int timeLength = 0;
        while (_signalRMessage_Startup == null)
        {
            if (timeLength > 30000)
            {
                return Result.Error("接口StartScreenRecorderAsync请求30秒超时,请稍后再试.");
            }

            await Task.Delay(50);
            timeLength += 50;
        }

        // The reply's Message must be an integer status; any other text, including a null message,
        // gives a bad request.
        if (!int.TryParse(_signalRMessage_Startup?.Message, out int result))
        {
            return Result.BadRequest("内部错误：无法解析返回值");
        }

        // Any negative status is reported as code 1002, meaning a recording is already running;
        // zero or a positive value counts as started.
        if (result < 0)
        {
            return Result.BadRequest(1002, "正在录制中，请稍后再试！");
        }

        return Result.Ok();
    }

    /// <summary>
    /// 重新上传视频
    /// </summary>
    /// <param name="publishId"></param>
    /// <param name="addrId"></param>
    /// <param name="id"></param>
    /// <returns></returns>
    [Route("reupload")]
    [HttpGet]
    public IActionResult ReuploadVideo(string publishId, string addrId, string id)
    {
        if (string.IsNullOrEmpty(publishId) || string.IsNullOrEmpty(addrId) || string.IsNullOrEmpty(id))
        {
            return Result.BadRequest("参数错误");
        }

        var req = new
        {
            publishId = publishId,
            addrId = addrId,
            id = id
        };

        // The reupload is queued on FrameworkCore without waiting for a result, so Ok only means
        // the message was queued.
        FrameworkMessage sendFrameworkMessage =
            new FrameworkMessage((int)MessageType.ReuploadScreenRecorder, JsonConvert.SerializeObject(req));
        FrameworkCore.Instance.AddFrameworkMessage(sendFrameworkMessage);

        return Result.Ok();
    }

    /// <summary>
    /// 删除某个上传任务
    /// </summary>
    /// <param name="publishId"></param>
    /// <param name="addrId"></param>
    /// <param name="id"></param>
    /// <returns></returns>
    [HttpGet]
    [Route("deleteTask")]
    public async Task<IActionResult> DeleteUploadTaskAsync(string publishId, string addrId, string id)
    {
        if (string.IsNullOrEmpty(publishId) || string.IsNullOrEmpty(addrId) || string.IsNullOrEmpty(id))
        {
            return Result.BadRequest("参数错误");
        }

        var req = new
        {
            publishId = publishId,
            addrId = addrId,
            id = id
        };

        // Cleared before sending for the same reason as in StartScreenRecorderAsync.
        _signalRMessage_DeleteTask = null;

        await _hubContext.Clients.All.SendAsync("ReceiveMessage",
            new SignalRMessage((int)MessageType.DeleteUploadTask,
                JsonConvert.SerializeObject(req)));

        int timeLength = 0;
        while (_signalRMessage_DeleteTask == null)
        {
            if (timeLength > 30000)
            {
                return Result.Error("接口DeleteUploadTaskAsync请求30秒超时,请稍后再试.");
            }

            await Task.Delay(50);
            timeLength += 50;
        }

        if (!int.TryParse(_signalRMessage_DeleteTask?.Message, out int result))
        {
            return Result.BadRequest("内部错误：无法解析返回值");
        }

        // Status mapping: 0 succeeds, -1 is a parameter error, -2 means the task was not found
        // (code 1002), and any other integer, such as 5, falls through to code 1003.
        if (result == 0)
        {
            return Result.Ok();
        }

        if (result == -1)
        {
            return Result.BadRequest("参数错误");
        }

        if (result == -2)
        {
            return Result.BadRequest(1002, "未找到该任务数据");
        }

        return Result.BadRequest(1003, "未知原因");
    }


    /// <summary>
    /// 获取上传任务列表
    /// </summary>
    /// <param name="publishId"></param>
    /// <param name="addrId"></param>
    /// <returns></returns>
    [HttpGet]
    [Route("getUploadList")]
    public async Task<IActionResult> GetUploadListAsync(string publishId, string addrId)
    {
        if (string.IsNullOrEmpty(publishId) || string.IsNullOrEmpty(addrId))
        {
            return Result.BadRequest("参数错误");
        }

        _signalRMessage_GetUploadList = null;
        var req = new
        {
            publishId = publishId,
            addrId = addrId,
        };
        string data = JsonConvert.SerializeObject(req);
        await _hubContext.Clients.All.SendAsync("ReceiveMessage",
            new SignalRMessage((int)MessageType.GetUploadList, data));

        int timeLength = 0;
        while (_signalRMessage_GetUploadList == null)
        {
            if (timeLength > 30000)
            {
                return Result.Error("接口GetUploadListAsync请求30秒超时,请稍后再试.");
            }

            await Task.Delay(50);
            timeLength += 50;
        }

        // The reply text is parsed as untyped JSON and returned unchanged under data; its shape is
        // not checked here.
        object result =
            JsonConvert.DeserializeObject(_signalRMessage_GetUploadList?.Message);

        return Result.Ok(new { data = result });
    }

    /// <summary>
    /// Routes each incoming reply to its slot by message type and ignores all other types; a later
    /// reply of the same type overwrites the slot.
    /// </summary>
    void SignalRClient_MessageChanged(SignalRMessage obj)
    {
        switch ((MessageType)obj.Type)
        {
            case MessageType.GetUploadListResult:
                _signalRMessage_GetUploadList = obj;
                break;
            case MessageType.DeleteUploadTaskResult:
                _signalRMessage_DeleteTask = obj;
                break;
            case MessageType.StartScreenRecorderResult:
                _signalRMessage_Startup = obj;
                break;
        }
    }

    /// <summary>
    /// Detaching the handler stops the client from keeping this controller reachable and calling it
    /// after the request ends.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        _signalRClient.MessageChanged -= SignalRClient_MessageChanged;
        base.Dispose(disposing);
    }
}
