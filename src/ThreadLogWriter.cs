/*
 * Buffers one thread's log entries in memory until LogManager writes or drops them. The
 * constructor writes a header with the thread id and start time, and each entry becomes one line
 * holding a time, a level word and the message. HasError, set by LogException, is what the routing
 * agent reads to decide whether the buffer gets written. Bytes returns a copy of the buffer for
 * writing, and Close ends the buffer.
 */
using System;
using System.IO;
using System.Text;

class ThreadLogWriter
{

    int mThreadId;
    bool mOpenHeader;
    bool mError;
    bool mFatal;
    MemoryStream mMemoryStream = new MemoryStream();
    bool mIsOutputEnable = true;

    /// <summary>
    /// ログ出力するうえでエラーがあったかどうかを返します。
    /// </summary>
    public bool HasError
    {
        get { return mError; }
        private set { mError = value; }
    }

    public bool HasFatal
    {
        get { return mFatal; }
        private set { mFatal = value; }
    }

    public ThreadLogWriter(int id)
    {
        mThreadId = id;
        // mOpenHeader is still false for a new object, so the header is written at construction.
        if (mOpenHeader == false)
        {
            OpenLog();
        }
    }

    public void Close()
    {
        mMemoryStream.Close();
    }

    /// <summary>
    /// Only WriteLog checks this flag; WriteDelimitedBlock writes even while output is disabled.
    /// </summary>
    public void Disable()
    {
        mIsOutputEnable = false;
    }

    public void Enable()
    {
        if (mIsOutputEnable == true)
        {
            return;
        }
        mIsOutputEnable = true;
        if (mOpenHeader == false)
        {
            OpenLog();
        }
    }

    /// <summary>
    /// 出力するメッセージをセットする
    /// </summary>
    /// <param name="msg"></param>
    public void LogInfo(String msg)
    {
        WriteLog(ResourceStrings.GetString(25817), msg);
    }

    public void WriteVerbose(String msg)
    {
        WriteLog("Verbose", msg);
    }

    public void LogWarning(String msg)
    {
        WriteLog(ResourceStrings.GetString(25744), msg);
    }

    public void LogFatal(String msg)
    {
        HasFatal = true;
        WriteLog(ResourceStrings.GetString(25664), msg);
    }

    /// <summary>
    /// 区切り線で囲んでバイナリデータを出力する
    /// </summary>
    /// <param name="data"></param>
    public void WriteDelimitedBlock(byte[] data)
    {
        // Frames the data between two lines of 76 '=' signs, each followed by a blank line, and
        // ends the data with CR LF.
        WriteDashLine(76);
        Write(data);
        Write(new Byte[] { 0x0d, 0x0a });
        WriteDashLine(76);
    }

    /// <summary>
    /// エラー情報を出力する
    /// </summary>
    /// <param name="ex"></param>
    public void LogException(System.Exception ex)
    {
        // The flag is set even while output is disabled, so the agent still saves the buffer. The
        // message line comes first, then the full ToString text with type and stack trace.
        mError = true;
        WriteLog(ResourceStrings.GetString(26090), ex.Message);
        WriteLog("Exception", ex.ToString());
    }

    void OpenLog()
    {
        DateTime nowDateTime = DateTime.Now;

        WriteLine(String.Format("====== THREAD ID : {0}", mThreadId));
        string date = String.Format("{0}/{1}/{2} {3}:{4}:{5}-{6}", new object[]{
            nowDateTime.Year,
            nowDateTime.Month,
            nowDateTime.Day,
            nowDateTime.Hour,
            nowDateTime.Minute,
            nowDateTime.Second,
            nowDateTime.Millisecond});
        WriteLine(date);
        WriteDashLine();

        mOpenHeader = true;
    }

    void WriteDashLine(int num = 76)
    {
        string header = new string('=', num);
        WriteLine(header);
        WriteLine("");
    }

    /// <summary>
    /// 日時付と要素名ありの情報で出力。
    /// </summary>
    /// <param name="point"></param>
    /// <param name="msg"></param>
    void WriteLog(String point, String msg)
    {
        if (mIsOutputEnable == false)
        {
            return;
        }
        DateTime nowDateTime = DateTime.Now;

        string log = String.Format(ResourceStrings.GetString(25894), new object[]{
            nowDateTime.Hour,
            nowDateTime.Minute,
            nowDateTime.Second,
            nowDateTime.Millisecond});
        log += " " + point + " ";
        if (msg == null)
        {
            msg = String.Empty;
        }
        // Exception entries keep their text untrimmed so the stack trace layout survives; all
        // others are trimmed, and null becomes empty.
        if (String.Compare(point, "Exception", true) == 0)
        {
            log += msg;
        }
        else
        {
            log += msg.Trim();
        }
        log += "\r\n";
        Write(System.Text.Encoding.UTF8.GetBytes(log));
    }

    void WriteLine(String data)
    {
        Write(System.Text.Encoding.UTF8.GetBytes(data + "\r\n"));
    }

    void Write(byte[] data)
    {
        mMemoryStream.Write(data, 0, data.Length);
    }

    public byte[] Bytes
    {
        // ToArray copies, so later writes do not change an array already handed out; LogManager
        // reads this before calling Close.
        get { return mMemoryStream.ToArray(); }
    }

    public int ThreadId
    {
        get { return mThreadId; }
    }
}
