/*
 * Two log types that differ only in the LoggerDir value they give LogBase.
 */
using PC.Framework.Core.Log;

namespace PC.Server.Main;

class FrameworkExceptionLog:LogBase
{
    protected override string LoggerDir => "FrameworkExceptionLog";
}

class FrameworkMainLog: LogBase
{
    protected override string LoggerDir => "FrameworkMainLog";
}
