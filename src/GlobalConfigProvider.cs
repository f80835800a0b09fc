/*
 * Serves the licence code and log level from a JSON config file through one shared instance. Each
 * getter takes the shared lock and calls RefreshConfig. RefreshConfig looks at the file at most
 * once every five seconds, and re-reads it only when its last-write time is newer than the one
 * last loaded. The path comes from the first caller, or defaults to global.json in a conf folder
 * next to the assembly. Errors are logged, and the config loaded before keeps being served.
 */
using PelsaRix.Config;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Reflection;
using System.Text;



class GlobalConfigProvider
{
    private static object syncRoot = new object();
    private static GlobalConfigProvider instance = null;
    private const int RefreshIntervalSeconds = 5; // 5 secs
    public static GlobalConfigProvider Instance()
    {
        return InstanceFromPath(string.Empty);
    }
    /// <summary>
    /// Creation is double-checked, so only the first call's path is used. Later calls return the
    /// existing instance and ignore their argument.
    /// </summary>
    public static GlobalConfigProvider InstanceFromPath(string path)
    {
        if (instance == null)
        {
            lock (syncRoot)
            {
                if (instance == null)
                {
                    instance = new GlobalConfigProvider(path);
                    instance.Initialize();
                }
            }
        }
        return instance;
    }
    private DateTime lastWriteTime = DateTime.MinValue;
    private DateTime lastCheckTime = DateTime.MinValue;
    private GlobalConfig config = new GlobalConfig();
    private string configPath = string.Empty;
    private GlobalConfigProvider(string path)
    {
        configPath = path;
    }
    /// <summary>
    /// A path given by the caller is kept as it is; only an empty one is replaced by the default
    /// location.
    /// </summary>
    private void Initialize()
    {
        if (!string.IsNullOrEmpty(configPath))
        {
            return;
        }
        configPath = GetConfigDirectory();
        configPath += "\\global.json";
    }
    /// <summary>
    /// Takes the assembly's folder and, if it ends in \2013SP1 (in any case), drops that part
    /// before appending \conf. For example, C:\App\2013SP1\X.dll gives C:\App\conf.
    /// </summary>
    private string GetConfigDirectory()
    {
        string directory = Assembly.GetAssembly(GetType()).Location;
        int separatorIndex = directory.LastIndexOf('\\');
        if (separatorIndex != -1)
        {
            directory = directory.Substring(0, separatorIndex);
        }
        string suffix = "\\2013SP1";
        if (directory.EndsWith(suffix, StringComparison.OrdinalIgnoreCase))
        {
            directory = directory.Substring(0, directory.Length - suffix.Length);
        }
        directory += "\\conf";
        return directory;
    }
    private bool ShouldCheck()
    {
        return DateTime.Now > lastCheckTime.AddSeconds(RefreshIntervalSeconds);
    }
    private void RefreshConfig()
    {
        try
        {
            if (!ShouldCheck())
            {
                return;
            }
            // The check time is stamped before the file is touched, so a missing or unreadable
            // file is tried again only after the next interval, not on every call.
            lastCheckTime = DateTime.Now;
            FileInfo fileInfo = new FileInfo(configPath);
            if (!fileInfo.Exists)
            {
                throw new FileNotFoundException();
            }
            // If the file has not been written since the last load, the current config stays.
            if (fileInfo.LastWriteTime <= lastWriteTime)
            {
                return;
            }

            LogManager.Current.LogVerbose("Global configuration file updated, refresh");
            // The write time is recorded before parsing. A file that fails to deserialize is
            // therefore not read again until it is written again.
            lastWriteTime = fileInfo.LastWriteTime;
            using (FileStream fileStream = new FileStream(configPath, FileMode.Open, FileAccess.Read))
            {
                byte[] buffer = new byte[fileStream.Length];
                fileStream.Read(buffer, 0, buffer.Length);
                string content = Encoding.UTF8.GetString(buffer);
                fileStream.Close();
                LogManager.Current.LogInfo(content);
                // An empty or null JSON document deserializes to null, which is replaced by a
                // default config.
                config = JsonConvert.DeserializeObject<GlobalConfig>(content) ?? new GlobalConfig();
                lastCheckTime = DateTime.Now;
            }
        }
        catch (FileNotFoundException ex)
        {
            LogManager.Current.LogException(ex);
            lastCheckTime = DateTime.Now;
        }
        catch (Exception ex)
        {
            LogManager.Current.LogException(ex);
        }
    }
    /// <summary>
    /// The lock makes each refresh and the read that follows it one step, because the provider's
    /// fields have no other protection.
    /// </summary>
    public string GetLicenseCode()
    {
        lock (syncRoot)
        {
            RefreshConfig();
            return config.LicenseCode;
        }
    }
    public RouterLogLevel GetLogLevel()
    {
        lock (syncRoot)
        {
            RefreshConfig();
            return config.LogLevel;
        }
    }
}
