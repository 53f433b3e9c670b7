/*
 * Loads the enabled plugins in ascending BootSequence order through AssemblyHelper, treating a
 * missing plugin list as empty, then logs how many were loaded and their names joined by '、'.
 * PCServerLog is one more log type that only sets LoggerDir.
 */
using System.Collections.Generic;
using System.Linq;
using PC.Framework.Core;
using PC.Framework.Core.Log;
using PC.Framework.Core.Utils;

namespace PC.Server.Main;

class PlugHelper
{
/// <summary>
/// 加载插件
/// </summary>
    public static IEnumerable<IPlug> LoadPlug()
    {
        // 获取插件
        var plugs = AssemblyHelper.GetAssemblies<IPlug>((ConfigHelper.GetPluginsSetting()?.Plugins ?? [])
            .Where(x => x.Enable).OrderBy(x => x.BootSequence));

        var mainLog = Singleton<FrameworkMainLog>.Instance;
        mainLog.Info($"当前插件个数:{plugs.Count},插件名称:{string.Join('、', plugs.Select(x => x.PlugInfo.Name))}");

        return plugs;
    }
}

class PCServerLog: LogBase
{
    protected override string LoggerDir => "PCServerLog";
}
