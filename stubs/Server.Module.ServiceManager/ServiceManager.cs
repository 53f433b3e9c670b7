// Stand-in for the maker's service-manager module Server.Module.ServiceManager: only what this program calls.
using System;
using System.IO;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using PC.Framework.Core;
using Server.Module.ServiceManager.Entity;
using Server.Module.ServiceManager.Interface;

namespace Server.Module.ServiceManager;

/// <summary>
/// 数据文件 Config/ServiceManager/ClassInfo.json：当前课堂，以及上课前是否在播放推流
/// </summary>
public class ClassInfo
{
    private static readonly string FilePath =
        Path.Combine(AppContext.BaseDirectory, "Config", "ServiceManager", "ClassInfo.json");

    public ClassData classData { get; set; }
    public bool playStreamBeforeClass { get; set; }

    public static ClassInfo Read() => JsonConvert.DeserializeObject<ClassInfo>(File.ReadAllText(FilePath)) ??
                                      throw new InvalidDataException($"{FilePath} 为空");

    public static void Write(ClassInfo classInfo)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
        File.WriteAllText(FilePath, JsonConvert.SerializeObject(classInfo, Formatting.Indented));
    }
}

public class ServiceManager : IServiceManager
{
    public ClassData GetClassInfoInternal() => ClassInfo.Read().classData;

    public bool IsPlayStreamBeforeClassInternal() => ClassInfo.Read().playStreamBeforeClass;
}

public class ServiceManagerService : ServiceBase
{
    public override void ConfigureServices(IServiceCollection services)
    {
        services.AddSingleton<IServiceManager, ServiceManager>();
    }

    public override void ConfigApplication(IApplicationBuilder app)
    {
    }
}

public class ServiceManagerPlug : IPlug
{
    public PlugInfo PlugInfo { get; } = new() { Name = "Server.Module.ServiceManager" };

    public RunningInfo GetRunningInfo()
    {
        try
        {
            ClassInfo.Read();
            return new RunningInfo(PlugInfo.Name, 0, true, "Running");
        }
        catch (Exception ex)
        {
            return new RunningInfo(PlugInfo.Name, -1, false, $"数据文件无法读取：{ex.Message}");
        }
    }

    /// <summary>
    /// 数据文件无法读取时写回默认内容
    /// </summary>
    public Task RepairWorkAsync()
    {
        if (!GetRunningInfo().IsNormalRunning)
        {
            ClassInfo.Write(new ClassInfo());
        }

        return Task.CompletedTask;
    }
}
