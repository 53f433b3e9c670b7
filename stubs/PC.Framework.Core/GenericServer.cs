// Stand-in for the maker's framework library PC.Framework.Core: only what this program calls.
using PC.Framework.Core;

namespace PC.Framework.GenericServer;

public class AppSettingHelper
{
    public static AppSettingHelper Instance { get; } = new();

    public AppSetting GetSetting() => ConfigFile.Read<AppSetting>("AppSetting.json");
}

public class AppSetting
{
    public AppVersion version { get; set; }
}

public class AppVersion
{
    public string version_name { get; set; }
    public int version_code { get; set; }
}
