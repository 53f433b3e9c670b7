// Stand-in for the maker's framework library PC.Framework.Core: only what this program calls.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.DependencyInjection;

namespace PC.Framework.Core;

/// <summary>
/// 带错误码的异常
/// </summary>
public class ExceptionBase : Exception
{
    public ExceptionBase(int code, string message) : base(message) => Code = code;

    public ExceptionBase(int code, string message, Exception innerException) : base(message, innerException) =>
        Code = code;

    public int Code { get; }
}

/// <summary>
/// 模块的服务注册与应用配置
/// </summary>
public abstract class ServiceBase
{
    public abstract void ConfigureServices(IServiceCollection services);

    public abstract void ConfigApplication(IApplicationBuilder app);
}

/// <summary>
/// 插件
/// </summary>
public interface IPlug
{
    PlugInfo PlugInfo { get; }

    RunningInfo GetRunningInfo();

    Task RepairWorkAsync();
}

public class PlugInfo
{
    public string Name { get; set; }
}

/// <summary>
/// 运行状态
/// </summary>
public class RunningInfo(string name, int code, bool isNormalRunning, string message)
{
    public string Name { get; } = name;
    public int Code { get; } = code;
    public bool IsNormalRunning { get; } = isNormalRunning;
    public string Message { get; } = message;
    public List<RunningInfo> ChildrenRunningInfos { get; } = new();
}

/// <summary>
/// PluginsSetting.json 中的一个插件程序集
/// </summary>
public class PluginAssemblyInfo
{
    public string Name { get; set; }
    public bool Enable { get; set; }
    public int BootSequence { get; set; }
}

public abstract class ServerControllerBase : Controller
{
}

/// <summary>
/// 接口应答
/// </summary>
public static class Result
{
    public static IActionResult Ok() => Answer(200, 0, "OK", null);

    public static IActionResult Ok(object data) => new ObjectResult(data) { StatusCode = 200 };

    public static IActionResult BadRequest(string message) => Answer(400, -1, message, null);

    public static IActionResult BadRequest(int code, string message) => Answer(400, code, message, null);

    public static IActionResult BadRequest(object data) => new ObjectResult(data) { StatusCode = 400 };

    public static IActionResult BadRequest(string message, object data) => Answer(400, -1, message, data);

    public static IActionResult Error(string message) => Answer(500, -1, message, null);

    private static IActionResult Answer(int statusCode, int code, string message, object data) =>
        new ObjectResult(new { code, message, data }) { StatusCode = statusCode };
}
