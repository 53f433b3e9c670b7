/*
 * Reads the plugin list from Config/Framework/PluginsSetting.json under the application base
 * directory and binds it to PluginsSetting. The file is optional, so a missing file yields an
 * empty configuration.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Extensions.Configuration;

namespace PC.Server.Main;

using PC.Framework.Core;

class ConfigHelper
{
    public static IConfiguration GetPluginsConfiguration()
    {
        var builder = new ConfigurationBuilder()
            .SetBasePath(Path.Combine(AppContext.BaseDirectory, "Config", "Framework"))
            .AddJsonFile("PluginsSetting.json", optional: true, reloadOnChange: true);

        var configuration = builder.Build();
        return configuration;
    }

    public static PluginsSetting GetPluginsSetting()
    {
        // Binding an empty configuration gives null rather than an empty list, so callers must
        // handle null.
        var configuration = GetPluginsConfiguration()
            .Get<PluginsSetting>();
        return configuration;
    }
}

public class PluginsSetting
{
    public List<PluginAssemblyInfo> Plugins { get; set; }
}
