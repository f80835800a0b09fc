/*
 * Supplies the router's global settings from a UTF-8 JSON file and reloads them when the file
 * changes. One shared instance is created on first request. Its getters take the shared lock and
 * call CheckConfig, which looks at the file at most once every five seconds. It parses the file
 * again only when its write time is newer than the last one seen, and until a parse succeeds the
 * getters return a default GlobalConfig.
 */
using PelsaRix.Config;
using System;
using Newtonsoft.Json;
using System.IO;

/// <summary>
/// UTF8以外での保存禁止
/// </summary>
class RouterSettings
{
    private const int READ_MARGIN_SEC = 5;

    DateTime mLastModifyTime = DateTime.MinValue;
    DateTime mLastReadTime = DateTime.MinValue;

    static RouterSettings mInstance = null;
    static object mObject = new object();

    GlobalConfig mConfig = new GlobalConfig();
    String mConfigFile = "";
    public static RouterSettings GetInstance()
    {
        return GetInstance(String.Empty);
    }

    public static RouterSettings GetInstance(String path)
    {
        // Double-checked creation: only the first call's path is used, and later calls get the
        // same instance whatever path they pass.
        if (mInstance == null)
        {
            lock (mObject)
            {
                if (mInstance == null)
                {
                    mInstance = new RouterSettings(path);
                    mInstance.LoadConfig();
                }
            }
        }
        return mInstance;
    }

    /// <summary>
    /// A path given at creation is kept; otherwise the file is LocalConfig.json in the folder from
    /// GetAppPath.
    /// </summary>
    private void LoadConfig()
    {
        if (!String.IsNullOrEmpty(mConfigFile))
        {
            return;
        }
        mConfigFile = GetAppPath();
        mConfigFile += "\\LocalConfig.json";
    }

    String GetAppPath()
    {
        string appPath = System.Reflection.Assembly.GetAssembly(GetType()).Location;
        int index = appPath.LastIndexOf('\\');
        if (index != -1)
        {
            appPath = appPath.Substring(0, index);
        }
        string binFolder = "\\bin";
        if (appPath.EndsWith(binFolder, StringComparison.OrdinalIgnoreCase))
        {
            appPath = appPath.Substring(0, appPath.Length - binFolder.Length);
        }
        // The resource string is appended after the bin step, so it extends the folder reached
        // from the assembly location.
        appPath += ResourceStrings.GetString(25738);
        return appPath;
    }

    private RouterSettings(String path)
    {
        mConfigFile = path;
    }

    // 5秒に一度しか確認しない
    bool IsReadEnable()
    {
        // With mLastReadTime at MinValue the first call always passes; after a read at 10:00:00
        // the next passes only after 10:00:05.
        return DateTime.Now > mLastReadTime.AddSeconds(READ_MARGIN_SEC);

    }
    void CheckConfig()
    {
        try
        {
            // 5秒に一度しか確認しない
            if (IsReadEnable() == false)
            {
                return;
            }
            // Stamped before the file is touched, so a failed check also waits out the margin
            // instead of retrying on every call.
            mLastReadTime = DateTime.Now;

            FileInfo info = new FileInfo(mConfigFile);
            if (info.Exists == false)
            {
                // A missing file is logged and checked again after the margin, and the settings
                // already held stay in use.
                throw new FileNotFoundException();
            }

            // Equal or older write times skip parsing; only a time newer than the last one parsed
            // triggers a reload.
            if (info.LastWriteTime <= mLastModifyTime)
            {
                return;
            }
            LogManager.CurrentLog.LogInfo("ファイルの更新を検知しました");

            // ファイルのタイムスタンプを記録しておく
            mLastModifyTime = info.LastWriteTime;

            using (FileStream fileStream = new FileStream(mConfigFile, FileMode.Open, FileAccess.Read))
            {
                byte[] bytes = new Byte[fileStream.Length];
                fileStream.Read(bytes, 0, bytes.Length);
                String jsoncontent = System.Text.Encoding.UTF8.GetString(bytes);
                fileStream.Close();
                // A parse failure leaves the previous settings in place, but mLastModifyTime has
                // already advanced, so the same file is not parsed again.
                // A blank file holds no settings, so the defaults hold.
                mConfig = JsonConvert.DeserializeObject<GlobalConfig>(jsoncontent) ?? new GlobalConfig();
                mLastReadTime = DateTime.Now;
            }
        }
        catch (FileNotFoundException ex)
        {
            LogManager.CurrentLog.LogException(ex);
            mLastReadTime = DateTime.Now;
        }
        catch (Exception ex)
        {
            LogManager.CurrentLog.LogException(ex);
        }
    }

    /// <summary>
    /// Both getters run CheckConfig under the static lock, so one thread at a time reads the file
    /// and the value returned matches the settings just checked.
    /// </summary>
    public String GetLicenseCode()
    {
        lock (mObject)
        {
            CheckConfig();
            return mConfig.LicenseCode;
        }
    }

    public RouterLogLevel GetLogLevel()
    {
        lock (mObject)
        {
            CheckConfig();
            return mConfig.LogLevel;
        }
    }


}
