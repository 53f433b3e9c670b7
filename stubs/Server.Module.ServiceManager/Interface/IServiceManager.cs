// Stand-in for the maker's service-manager module Server.Module.ServiceManager: only what this program calls.
using Server.Module.ServiceManager.Entity;

namespace Server.Module.ServiceManager.Interface;

public interface IServiceManager
{
    ClassData GetClassInfoInternal();

    /// <summary>
    /// 上课前是否在播放推流
    /// </summary>
    bool IsPlayStreamBeforeClassInternal();
}
