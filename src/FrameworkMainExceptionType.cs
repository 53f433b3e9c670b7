namespace PC.Server.Main;

/// <summary>
/// 框架主程序异常类型
/// </summary>
enum FrameworkMainExceptionType
{
    Unknown
}
