// Stand-in for the maker's service-manager module Server.Module.ServiceManager: only what this program calls.
namespace Server.Module.ServiceManager.Entity;

/// <summary>
/// 当前课堂
/// </summary>
public class ClassData
{
    public string publishId { get; set; }
    public string classId { get; set; }
    public int status { get; set; }
    public int deviceType { get; set; }
}
