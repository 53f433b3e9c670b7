// Stand-in for the maker's framework library PC.Framework.Core: only what this program calls.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace PC.Framework.Core.Utils;

public static class Singleton<T> where T : new()
{
    public static T Instance { get; } = new();
}

public static class AssemblyHelper
{
    /// <summary>
    /// 按给出的顺序加载插件程序集，返回其中每个 T 的具体类型的实例
    /// </summary>
    public static List<T> GetAssemblies<T>(IEnumerable<PluginAssemblyInfo> plugins) =>
        GetInstances<T>(plugins.Select(x => Assembly.Load(x.Name)));

    public static List<T> GetInstances<T>(IEnumerable<Assembly> assemblies) => assemblies
        .SelectMany(x => x.GetTypes())
        .Where(x => typeof(T).IsAssignableFrom(x) && !x.IsAbstract)
        .Select(x => (T)Activator.CreateInstance(x))
        .ToList();
}
