// Stand-in for the maker's framework library PC.Framework.Core: only what this program calls.
using System;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace PC.Framework.Core;

/// <summary>
/// 程序目录下 Config/Framework 中的设置文件
/// </summary>
internal static class ConfigFile
{
    private static string PathOf(string fileName) =>
        Path.Combine(AppContext.BaseDirectory, "Config", "Framework", fileName);

    public static T Read<T>(string fileName) => JsonConvert.DeserializeObject<T>(File.ReadAllText(PathOf(fileName)));

    public static void Write(string fileName, object setting) =>
        File.WriteAllText(PathOf(fileName), JsonConvert.SerializeObject(setting, Formatting.Indented));
}

public class SettingHelper
{
    public static SettingHelper Instance { get; } = new();

    public JObject GetSetting() => ConfigFile.Read<JObject>("Setting.json");
}

public class NetworkSetting
{
    public string ip { get; set; }
    public string mac { get; set; }
}

public class NetworkSettingHelper
{
    public static NetworkSettingHelper Instance { get; } = new();

    public NetworkSetting GetSetting() => ConfigFile.Read<NetworkSetting>("NetworkSetting.json");

    /// <summary>
    /// 给该 MAC 的网卡设置 IP：网卡是设备，这里只把 ip 和 mac 记为网络设置
    /// </summary>
    public void ModifyNetworkInterface(string ip, string mac) =>
        ConfigFile.Write("NetworkSetting.json", new NetworkSetting { ip = ip, mac = mac });
}
