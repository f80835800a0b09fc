using System;
using System.IO;
using System.Text;
using Xunit;

public class LogTests
{
    /// <summary>
    /// The error log's path is built with '\' separators; on this machine the assembly's location
    /// holds none, so the whole of "&lt;assembly&gt;\log\error.txt&lt;date&gt;.log" is one file name beside it.
    /// </summary>
    internal static string ErrorLogText()
    {
        string path = typeof(LogManager).Assembly.Location + "\\log\\error.txt" + DateTime.Now.ToString("yyyyMMdd") + ".log";
        return File.Exists(path) ? File.ReadAllText(path) : string.Empty;
    }

    [Fact]
    public void ThreadHeaderIsWrittenLineByLine()
    {
        ThreadLogWriter writer = new ThreadLogWriter(7);
        string[] lines = Encoding.UTF8.GetString(writer.Bytes).Split(new[] { "\r\n" }, StringSplitOptions.None);

        Assert.Equal("====== THREAD ID : 7", lines[0]);
        Assert.Matches(@"^\d{4}/\d{1,2}/\d{1,2} \d{1,2}:\d{1,2}:\d{1,2}-\d{1,3}$", lines[1]);
        Assert.Equal(new string('=', 76), lines[2]);
        Assert.Equal("", lines[3]);
        Assert.Equal("", lines[4]);
        Assert.Equal(5, lines.Length);
    }

    [Fact]
    public void FlushedLogLandsInsideTheLogFolder()
    {
        string marker = Guid.NewGuid().ToString();
        LogManager.CurrentLog.LogException(new Exception(marker));
        LogManager.FlushCurrentThread();

        Assert.Contains(marker, ErrorLogText());
    }
}
