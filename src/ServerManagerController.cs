/*
 * Serves control endpoints: monitor listing and selection relayed to hub clients, plugin health
 * and repair, a version ping, shutdown, and window activation queued on FrameworkCore. Both
 * monitor endpoints share one reply field. Each one sets _replyType, clears the field, broadcasts
 * its request and then polls every 500 ms for about 30 seconds. Meanwhile the MessageChanged
 * handler stores only replies of the expected type. Plugins are resolved from the service provider
 * as all registered IPlug services.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.SignalR;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PC.Framework.Core;
using PC.Framework.Core.Utils;
using PC.Framework.GenericServer;
using Server.Module.ServiceManager;
using Server.Module.ServiceManager.Entity;
using Server.Module.ServiceManager.Interface;

namespace PC.Server.Main;

[Area("ServerManager")]
[Route("api/iclass/controls/")]
[ApiController]
public class ServerManagerController : ServerControllerBase
{
    private readonly IHostApplicationLifetime _applicationLifetime;
    private readonly IServiceProvider _provider;
    private readonly IHubContext<MessageHub> _hubContext;
    private readonly ISignalRClient _signalRClient;

    /// <summary>
    /// Shared by ListMonitors and SetMonitor; _replyType tells the handler which reply to accept,
    /// and here that is the same type as the request sent.
    /// </summary>
    private SignalRMessage? _signalRMessage;
    private MessageType _replyType;

    public ServerManagerController(IHostApplicationLifetime applicationLifetime, IServiceProvider provider,
        IHubContext<MessageHub> hubContext, ISignalRClient signalRClient)
    {
        _applicationLifetime = applicationLifetime;
        _provider = provider;
        _hubContext = hubContext;
        _signalRClient = signalRClient;
        _signalRClient.MessageChanged += SignalRClient_MessageChanged;
    }

    [HttpGet]
    [Route("listMonitors")]
    public async Task<IActionResult> ListMonitors()
    {
        _signalRMessage = null;
        // The expected type is set before broadcasting so that a reply arriving immediately is not
        // dropped by the handler.
        _replyType = MessageType.GetScreens;
        await _hubContext.Clients.All.SendAsync("ReceiveMessage",
            new SignalRMessage((int)MessageType.GetScreens));

        // With 500 ms steps the loop times out after 61 delays, once timeLength reaches 30500.
        int timeLength = 0;
        while (_signalRMessage == null)
        {
            if (timeLength > 30000)
            {
                return Result.Error("接口ListMonitors请求30秒超时,请稍后再试.");
            }

            await Task.Delay(500);
            timeLength += 500;
        }

        var result =
            JsonConvert.DeserializeObject(_signalRMessage?.Message);
        return Result.Ok(new
        {
            data = result
        });
    }

    [HttpGet]
    [Route("setMonitor")]
    public async Task<IActionResult> SetMonitor(string deviceName)
    {
        _signalRMessage = null;
        _replyType = MessageType.SetDefaultScreen;
        await _hubContext.Clients.All.SendAsync("ReceiveMessage",
            new SignalRMessage((int)MessageType.SetDefaultScreen, deviceName));

        int timeLength = 0;
        while (_signalRMessage == null)
        {
            if (timeLength > 30000)
            {
                return Result.Error("接口SetMonitor请求30秒超时,请稍后再试.");
            }

            await Task.Delay(500);
            timeLength += 500;
        }

        // The reply must be a JSON object. Its Value token is returned directly as the body
        // instead of being wrapped by Result, and a missing key gives a null body.
        JObject jObject = JsonConvert.DeserializeObject<JObject>(_signalRMessage.Message);
        var model = jObject["Value"];
        return new JsonResult(model);
    }

    [HttpGet]
    [Route("healthCheck")]
    public IActionResult Check()
    {
        // Each registered plug reports its own RunningInfo, and these become children of a
        // combined entry named PC.Server.Main.
        var allRunningInfos =
            _provider.GetServices<IPlug>().Select(x => x.GetRunningInfo());

        // All is true for an empty sequence, so with no plugins registered the check reports
        // healthy with no children.
        if (allRunningInfos.All(x => x.IsNormalRunning))
        {
            RunningInfo allOkRunningInfo = new RunningInfo("PC.Server.Main", 0, true, "Running");
            allOkRunningInfo.ChildrenRunningInfos.AddRange(allRunningInfos);
            return Result.Ok(allOkRunningInfo);
        }

        // One abnormal plugin is enough to return code -1 as a bad request that still lists every
        // plugin's info.
        RunningInfo badRequestRunningInfo = new RunningInfo("PC.Server.Main", -1, false,
            "有运行异常的子插件,请检查ChildrenRunningInfos中的子插件状态");
        badRequestRunningInfo.ChildrenRunningInfos.AddRange(allRunningInfos);
        return Result.BadRequest(badRequestRunningInfo);
    }

    [HttpGet]
    [Route("Ping")]
    public IActionResult PingApplication()
    {
        var setting = AppSettingHelper.Instance.GetSetting();
        return Result.Ok(new
        {
            VersionName = setting.version.version_name,
            VersionCode = setting.version.version_code
        });
    }

    [HttpGet]
    [Route("Stop")]
    public IActionResult StopApplication()
    {
        // Only requests host shutdown and returns without waiting for it; a null lifetime makes
        // this a plain Ok.
        _applicationLifetime?.StopApplication();
        return Result.Ok();
    }

    [HttpPost]
    [Route("activeWindow")]
    public IActionResult ActiveWindow([FromServices] IServiceManager serviceManager,
        [FromBody] ActiveWindowRequest request)
    {
        // A missing body falls back to the same plain activation message that the GET activeWindow
        // endpoint sends.
        if (request == null)
        {
            FrameworkCore.Instance.AddFrameworkMessage(new FrameworkMessage((int)MessageType.ActiveWindow));
            return Result.Ok();
        }

        ClassData? classData = null;
        try
        {
            classData = serviceManager.GetClassInfoInternal();

            // A missing class record, an empty publishId or classId, or a status of 0 counts as no
            // class in progress.
            if (classData is null || string.IsNullOrEmpty(classData.publishId) ||
                string.IsNullOrEmpty(classData.classId) || classData.status == 0)
            {
                // 上课前置
                if (serviceManager.IsPlayStreamBeforeClassInternal())
                {
                    // Without force, the pre-class stream case is refused with code 2003; with
                    // Force set, the serialized request is queued as ForceActiveHD.
                    if (request.Force == 0)
                    {
                        return Result.BadRequest(2003, "");
                    }

                    FrameworkCore.Instance.AddFrameworkMessage(new FrameworkMessage((int)MessageType.ForceActiveHD,
                        JsonConvert.SerializeObject(request)));
                    return Result.Ok();
                }

                // With no class and no pre-class stream, activation goes ahead and carries the
                // serialized request as data.
                FrameworkCore.Instance.AddFrameworkMessage(new FrameworkMessage((int)MessageType.ActiveWithData,
                    JsonConvert.SerializeObject(request)));
                return Result.Ok();
            }

            // For deviceType 2 during a class, activation ignores Force and sends no request data.
            if (classData.deviceType == 2)
            {
                FrameworkCore.Instance.AddFrameworkMessage(
                    new FrameworkMessage((int)MessageType.ActiveHDWithData));
                return Result.Ok();
            }

            // Any other device during a class needs Force: 0 yields code 2001, while a value such
            // as 1 queues ForceActiveHD.
            if (request.Force == 0)
            {
                return Result.BadRequest(2001, "");
            }

            FrameworkCore.Instance.AddFrameworkMessage(new FrameworkMessage((int)MessageType.ForceActiveHD,
                JsonConvert.SerializeObject(request)));
            return Result.Ok();
        }
        catch (Exception ex)
        {
            // Failures from the service manager or from serialization are logged and returned as a
            // bad request carrying the exception message.
            Singleton<PCServerLog>.Instance.Error("ServerManagerController::ActiveWindow Exception", ex);
            return Result.BadRequest($"激活窗口异常：{ex.Message}", null);
        }
    }

    [HttpGet]
    [Route("activeWindow")]
    public IActionResult ActiveWindow()
    {
        FrameworkMessage frameworkMessage = new FrameworkMessage((int)MessageType.ActiveWindow);
        FrameworkCore.Instance.AddFrameworkMessage(frameworkMessage);
        return Result.Ok();
    }

    [HttpGet]
    [Route("repair")]
    public async Task<IActionResult> Repair()
    {
        try
        {
            // Plugins are repaired one after another, so the first exception skips the remaining
            // plugins and is returned as a bad request.
            var plugs = _provider.GetServices<IPlug>();
            foreach (var plug in plugs)
            {
                await plug.RepairWorkAsync();
            }

            return Result.Ok();
        }
        catch (Exception ex)
        {
            Singleton<PCServerLog>.Instance.Error($"ServerManagerController.Repair -> Error {ex.Message}", ex);
            return Result.BadRequest(ex.Message);
        }
    }

    void SignalRClient_MessageChanged(SignalRMessage obj)
    {
        // Replies of any type other than the one the current call expects are dropped.
        if ((MessageType)obj.Type == _replyType)
        {
            _signalRMessage = obj;
        }
    }

    protected override void Dispose(bool disposing)
    {
        // Detaching the handler stops the client from keeping this controller reachable and
        // calling it after the request ends.
        _signalRClient.MessageChanged -= SignalRClient_MessageChanged;
        base.Dispose(disposing);
    }
}
