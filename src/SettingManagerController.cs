/*
 * Reads and changes local settings under the same route prefix and area as
 * ServerManagerController. The read returns the general and network settings in one object, and
 * the network change forwards ip and mac unchecked to NetworkSettingHelper.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using PC.Framework.Core;

namespace PC.Server.Main;

[Area("ServerManager")]
[Route("api/iclass/controls/")]
[ApiController]
public class SettingManagerController : ServerControllerBase
{
    /// <summary>
    /// 获取所有设置
    /// </summary>
    /// <returns></returns>
    [HttpGet]
    [Route("getSettings")]
    public IActionResult GetSettings()
    {
        var networkSetting = NetworkSettingHelper.Instance.GetSetting();

        var result = new
        {
            setting = SettingHelper.Instance.GetSetting(),
            networkSetting = networkSetting
        };
        return Result.Ok(result);
    }

    /// <summary>
    /// 根据IP和Mac地址配置网卡,修改IP地址
    /// </summary>
    /// <param name="ip"></param>
    /// <param name="mac"></param>
    /// <returns></returns>
    [HttpGet]
    [Route("configNetworkInterface")]
    public IActionResult ConfigNetworkInterface(string ip, string mac)
    {
        // The action reports success whenever ModifyNetworkInterface returns without throwing,
        // even for empty or null arguments.
        NetworkSettingHelper.Instance.ModifyNetworkInterface(ip, mac);
        return Result.Ok();
    }
}
