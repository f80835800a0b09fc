/*
 * Keeps one in-memory ThreadLogWriter per managed thread and writes the logs to dated files in a
 * log folder beside the assembly. CurrentLog gives a thread its writer and creates it on first
 * use. The thread then ends its work with FlushCurrentThread, which appends the buffer to the
 * error log and drops the writer, or with DiscardCurrentThread, which drops the writer unwritten.
 * The dictionary and every file write share the mObject lock, so each buffer or message lands in
 * its file as one piece. AppendToFile writes a single message straight to a separate temp log and
 * skips the buffers.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;

partial class LogManager
{
    /// <summary>
    /// Keyed by ManagedThreadId; an entry stays here until it is saved or discarded.
    /// </summary>
    static Dictionary<int, ThreadLogWriter> mLoggebleList = new Dictionary<int, ThreadLogWriter>();

    static object mObject = new object();

    /// <summary>
    /// Must stay declared above mExeName: static initializers in one file run in textual order, and
    /// mExeName calls GetType on this instance.
    /// </summary>
    static ThreadLogWriter mDefaultLogger = new ThreadLogWriter(0);

    public static ThreadLogWriter CurrentLog
    {
        get
        {
            lock (mObject)
            {
                // ログ出力用のオブジェクトを作成して、使える状態にしておく
                int threadId = Thread.CurrentThread.ManagedThreadId;
                ThreadLogWriter logger = null;
                if (mLoggebleList.ContainsKey(threadId))
                {
                    logger = mLoggebleList[threadId];
                }
                else
                {
                    logger = new ThreadLogWriter(threadId);
                    mLoggebleList[threadId] = logger;
                }
                return logger;
            }
        }
    }

    /// <summary>
    /// Full path of the assembly that defines ThreadLogWriter, file name included; GetLogFilePath
    /// cuts the file name off.
    /// </summary>
    static string mExeName = System.Reflection.Assembly.GetAssembly(mDefaultLogger.GetType()).Location;

    public static void SaveLog(ThreadLogWriter logger)
    {
        lock (mObject)
        {
            SaveLog_(logger);
        }
    }

    /// <summary>
    /// Callers must already hold mObject. The writer is removed under its own ThreadId, which need
    /// not match the calling thread, and its bytes are read before Close.
    /// </summary>
    private static void SaveLog_(ThreadLogWriter logger)
    {
        WriteLogFile(logger.Bytes);
        mLoggebleList.Remove(logger.ThreadId);
        logger.Close();
    }

    public static void FlushCurrentThread()
    {
        lock (mObject)
        {
            int threadId = Thread.CurrentThread.ManagedThreadId;
            // Does nothing when this thread never used CurrentLog or its writer was already saved
            // or discarded.
            if (mLoggebleList.ContainsKey(threadId))
            {
                SaveLog_(mLoggebleList[threadId]);
            }
        }
    }

    public static void DiscardCurrentThread()
    {
        lock (mObject)
        {
            int threadId = Thread.CurrentThread.ManagedThreadId;
            if (mLoggebleList.ContainsKey(threadId))
            {
                DiscardLog_(mLoggebleList[threadId]);
            }
        }
    }

    public static void DiscardLog(ThreadLogWriter logger)
    {
        lock (mObject)
        {
            DiscardLog_(logger);
        }
    }

    private static void DiscardLog_(ThreadLogWriter logger)
    {
        mLoggebleList.Remove(logger.ThreadId);
        logger.Close();
    }

    public static void AppendToFile(String msg)
    {
        lock (mObject)
        {
            // Any failure, such as a missing log folder (FileStream does not create directories),
            // is swallowed and the message is lost.
            try
            {
                string logFilePath = GetLogFilePath();
                // Names come out as temp.txt, then the date as yyyyMMdd, then .log, so each day
                // starts a new file.
                logFilePath += "temp.txt";

                DateTime nowDateTime = DateTime.Now;
                logFilePath += String.Format("{0:d4}{1:d2}{2:d2}", nowDateTime.Year, nowDateTime.Month, nowDateTime.Day);
                logFilePath += ".log";

                StringBuilder strHeader = new StringBuilder();
                strHeader.Append(String.Format("====== THREAD ID: {0}", Thread.CurrentThread.ManagedThreadId));
                // The message follows the timestamp with no line break between them, so a caller
                // that wants one must start msg with it.
                string date = String.Format("\r\n=== {0}/{1}/{2} {3}:{4}:{5}-{6}", new object[]{
                nowDateTime.Year,
                nowDateTime.Month,
                nowDateTime.Day,
                nowDateTime.Hour,
                nowDateTime.Minute,
                nowDateTime.Second,
                nowDateTime.Millisecond});
                strHeader.Append(date);
                Byte[] header = System.Text.Encoding.UTF8.GetBytes(strHeader.ToString());
                Byte[] msgData = System.Text.Encoding.UTF8.GetBytes(msg);
                using (FileStream fileStream = new FileStream(logFilePath, System.IO.FileMode.OpenOrCreate, System.IO.FileAccess.Write))
                {
                    // OpenOrCreate opens at offset 0; seeking to the end turns the write into an
                    // append instead of overwriting earlier entries.
                    fileStream.Seek(0, System.IO.SeekOrigin.End);
                    // オープンからクローズまでをひとまとまりにする
                    fileStream.Write(header, 0, header.Length);
                    fileStream.Write(msgData, 0, msgData.Length);
                    fileStream.Close();
                }
            }
            catch
            {
            }
        }
    }

    /// <summary>
    /// Appends a thread's buffer to the day's error log and then a trailer with this thread's id
    /// and time, ending in 76 '=' signs. The buffer already starts with its own header from
    /// ThreadLogWriter, so each saved block is framed on both sides. Failures are swallowed as in
    /// AppendToFile.
    /// </summary>
    static void WriteLogFile(Byte[] data)
    {
        Byte[] header = null;

        try
        {
            string logFilePath = GetLogFilePath();
            logFilePath += "error.txt";
            DateTime now = DateTime.Now;
            logFilePath += String.Format("{0:d4}{1:d2}{2:d2}", now.Year, now.Month, now.Day);
            logFilePath += ".log";


            DateTime nowDateTime = DateTime.Now;
            StringBuilder strHeader = new StringBuilder();
            strHeader.Append(String.Format("====== THREAD ID : {0}", Thread.CurrentThread.ManagedThreadId));
            string date = String.Format("\r\n=== {0}/{1}/{2} {3}:{4}:{5}-{6}", new object[]{
                nowDateTime.Year,
                nowDateTime.Month,
                nowDateTime.Day,
                nowDateTime.Hour,
                nowDateTime.Minute,
                nowDateTime.Second,
                nowDateTime.Millisecond});
            strHeader.Append(date);
            string header_char = new string('=', 76);
            strHeader.Append(header_char);
            strHeader.Append("\r\n");
            header = System.Text.Encoding.UTF8.GetBytes(strHeader.ToString());

            using (FileStream fileStream = new FileStream(logFilePath, System.IO.FileMode.OpenOrCreate, System.IO.FileAccess.Write))
            {
                fileStream.Seek(0, System.IO.SeekOrigin.End);
                // オープンからクローズまでをひとまとまりにする
                fileStream.Write(data, 0, data.Length);
                fileStream.Write(header, 0, header.Length);
                fileStream.Close();
            }
        }
        catch { }

    }

    /// <summary>
    /// The log folder sits next to the assembly's folder, or next to its parent if that folder is
    /// named bin, e.g. C:\X\bin\a.dll gives C:\X\log\.
    /// </summary>
    static String GetLogFilePath()
    {
        string logfilepath = mExeName;
        int index = logfilepath.LastIndexOf('\\');
        if (index != -1)
        {
            logfilepath = logfilepath.Substring(0, index);
        }
        string binFolder = "\\bin";
        if (logfilepath.EndsWith(binFolder, StringComparison.OrdinalIgnoreCase))
        {
            logfilepath = logfilepath.Substring(0, logfilepath.Length - binFolder.Length);
        }
        logfilepath += "\\log\\";
        return logfilepath;
    }
}
