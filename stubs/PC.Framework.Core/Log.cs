// Stand-in for the maker's framework library PC.Framework.Core: only what this program calls.
using System;
using System.IO;

namespace PC.Framework.Core.Log;

/// <summary>
/// 按日期把日志追加到程序目录下 LoggerDir 文件夹中的文件
/// </summary>
public abstract class LogBase
{
    private readonly object _lock = new();

    protected abstract string LoggerDir { get; }

    public void Info(string message) => Write("INFO", message);

    public void Error(string message, Exception exception) => Write("ERROR", $"{message}{Environment.NewLine}{exception}");

    private void Write(string level, string message)
    {
        var dir = Path.Combine(AppContext.BaseDirectory, LoggerDir);
        lock (_lock)
        {
            Directory.CreateDirectory(dir);
            File.AppendAllText(Path.Combine(dir, $"{DateTime.Now:yyyy-MM-dd}.log"),
                $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} [{level}] {message}{Environment.NewLine}");
        }
    }
}
