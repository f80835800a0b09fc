/*
 * Maps a text setting to a log level: only a case-insensitive match with one resource string gives
 * FullDebug, and null, empty or any other text gives OnlyError.
 */
using PelsaRix.Config;

/// <summary>
/// 跟踪解析辅助类
/// </summary>
class LogLevelParser
{
    /// <summary>
    /// 字符串转换为日志级别
    /// </summary>
    /// <param name="p">字符串</param>
    /// <returns>日志级别</returns>
    public static RouterLogLevel ParseLogLevel(string p)
    {
        if (string.IsNullOrEmpty(p)) return RouterLogLevel.OnlyError;

        if (string.Compare(p, ResourceStrings.GetString(24627), true) != 0) return RouterLogLevel.OnlyError;

        return RouterLogLevel.FullDebug;
    }
}
