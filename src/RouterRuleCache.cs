/*
 * Keeps the routing rules loaded from a JSON file and returns the first matching one for each
 * queued message. One shared instance is created on the first request, with the rule file path
 * either given or derived from the assembly's folder. Each public call takes the shared lock and
 * refreshes the rules through _loadConfigInterval. That refresh checks the file at most once every
 * few seconds and reparses it only when its write time is later than the one last stored.
 * GetMatchingRule then hands the refreshed list to a new RouterEvaluator for each message.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.IO;
using System.Text;

using Newtonsoft.Json;

using Microsoft.Exchange.Data.Transport.Routing;

using PelsaRix.Config;

class RouterRuleCache
{
    // 使用单件模式
    private static object _rcparseobj = new object();
    /// <summary>
    /// Created once under _rcparseobj; the same object also guards every rule load and match.
    /// </summary>
    private static RouterRuleCache _rcparse = null;

    /// <summary>
    /// Write time of the rule file at the last parse; a file whose write time is not later is not
    /// parsed again.
    /// </summary>
    private DateTime _lastLoadConfigTime = DateTime.MinValue; // 规则更新时间
    /// <summary>
    /// When the file was last checked, used to space the checks EVERY_READ_CONFIG_SECONDS apart.
    /// </summary>
    private DateTime _lastLoadConfigTick = DateTime.MinValue; // 规则加载时间
    private string _routerRuleInfoFile = string.Empty;
    /// <summary>
    /// Cleared and refilled in place on each reload, and in this class touched only while
    /// _rcparseobj is held.
    /// </summary>
    private List<RouterRule> _routerRules = new List<RouterRule>();

    /// <summary>
    /// 读取配置文件最小间隔 秒
    /// </summary>
    private const int EVERY_READ_CONFIG_SECONDS = 5;

    #region (factory) 创建解析器对象

    /// <summary>
    /// 创建配置解析器
    /// </summary>
    /// <returns>解析器对象，配置文件的目录假定</returns>
    public static RouterRuleCache GetInstance()
    {
        // 使用单件模式
        return GetInstanceForPath(string.Empty);
    }

    /// <summary>
    /// 创建配置解析器
    /// </summary>
    /// <param name="filepath">规则文件路径</param>
    /// <returns>解析器对象</returns>
    public static RouterRuleCache GetInstanceForPath(string filepath)
    {
        /* 创建路由规则解析器对象，由于开始使用了单件模式，这里按同一目录处理 */
        if (_rcparse == null)
        {
            // Double-checked locking: only the first caller creates the instance, so a filepath
            // passed by any later caller is ignored.
            lock (_rcparseobj)
            {
                if (_rcparse == null)
                {
                    _rcparse = new RouterRuleCache(filepath);
                    // Runs inside the lock, so no caller gets the instance before its file path is
                    // set.
                    _rcparse._initializeRouterRuleService();
                }
            }
        }

        /* 返回构造的对象指针 */
        return _rcparse;
    }

    private RouterRuleCache(string fpath)
    {
        this._routerRuleInfoFile = fpath;
    }

    /// <summary>
    /// 构造函数辅助，简单参数初始化
    /// </summary>
    private void _initializeRouterRuleService()
    {
        // An explicit path is kept as given; only an empty one is replaced by the default
        // location.
        if (!string.IsNullOrEmpty(this._routerRuleInfoFile)) return;

        // 规则标识就是路由模块路径名
        this._routerRuleInfoFile = this._getRouterConfigDirectoryInternal();

        // A file name taken from a resource string is appended to the derived folder.
        this._routerRuleInfoFile += ResourceStrings.GetString(26234);
    }

    /// <summary>
    /// 获取路由规则设置目录
    /// </summary>
    /// <returns>设置目录</returns>
    private string _getRouterConfigDirectoryInternal()
    {
        string exepath = Assembly.GetAssembly(GetType()).Location; // 程序完整路径

        // Cuts the assembly file name at the last backslash, leaving its folder.
        int i = exepath.LastIndexOf('\\'); // 文件分界

        if (i != -1)
        {
            exepath = exepath.Substring(0, i);
        }

        string hsn = ResourceStrings.GetString(26185);
        // If the folder ends with a resource-defined name, that ending is cut off before another
        // resource string is appended.
        if (exepath.EndsWith(hsn, StringComparison.OrdinalIgnoreCase)) // 截断路径
        {
            exepath = exepath.Substring(0, exepath.Length - hsn.Length);
        }

        exepath += ResourceStrings.GetString(26152);

        return exepath;
    }

    /// <summary>
    /// 是否刷新规则
    /// </summary>
    /// <returns>需要/不需要</returns>
    private bool _isNeedReloadConfig()
    {
        // The file date is checked at most once every EVERY_READ_CONFIG_SECONDS seconds; calls
        // inside that window keep the cached rules.
        return DateTime.Now > (this._lastLoadConfigTick.AddSeconds(RouterRuleCache.EVERY_READ_CONFIG_SECONDS));
    }

    /// <summary>
    /// 加载规则
    /// </summary>
    private void _loadConfigInterval()
    {
        FileStream fs = null; // 安全释放管理
        try
        {
            // The tick is set before the file is touched, so a missing, unreadable or bad file is
            // tried again at most once per interval.
            if (!this._isNeedReloadConfig()) return; // 判断间隔加载
            this._lastLoadConfigTick = DateTime.Now; // 更新TICK

            FileInfo fi = new FileInfo(this._routerRuleInfoFile);
            if (!fi.Exists) throw new FileNotFoundException();
            // When the write time has not moved forward, the current rules are kept.
            if (fi.LastWriteTime <= this._lastLoadConfigTime) return; // 判断内容更新

            LogManager.CurrentLog.WriteVerbose("reloading rule config files.");

            // The write time is stored before parsing, so a file that fails to parse is not tried
            // again until it is written again.
            this._lastLoadConfigTime = fi.LastWriteTime; // 代表解析了

            fs = new FileStream(this._routerRuleInfoFile, FileMode.Open, FileAccess.Read);
            byte[] bb = new byte[fs.Length];
            fs.Read(bb, 0, bb.Length);

            string ss = Encoding.UTF8.GetString(bb);

            fs.Close();

            // Old rules are cleared before parsing, so if deserialization throws, the list stays
            // empty until the file changes.
            this._routerRules.Clear(); // 更新规则时，清除旧规则

            LogManager.CurrentLog.LogInfo(ss);

            RouterRule[] rrule = JsonConvert.DeserializeObject<RouterRule[]>(ss);
            LogManager.CurrentLog.WriteVerbose(string.Format("load rules count {0}.", (rrule == null) ? 0 : rrule.Length));
            // A file whose JSON is null leaves the list with no rules.
            if (rrule == null) return;
            for (int i = 0; i < rrule.Length; ++i)
            {
                this._routerRules.Add(rrule[i]);
            }

            this._lastLoadConfigTick = DateTime.Now; // 更新TICK
        }
        catch (FileNotFoundException)
        {
            // 找不到规则文件表示没有规则
            this._routerRules.Clear();
            // A missing file means no rules, and the file is read again when it comes back, even
            // with its old write time; it is checked again only after the interval has passed.
            this._lastLoadConfigTime = DateTime.MinValue;
            this._lastLoadConfigTick = DateTime.Now; // 更新TICK
        }
        catch (Exception e)
        {
            // Any other error is logged, and the list is left as it stands at that point.
            LogManager.CurrentLog.LogException(e);
        }
        finally
        {
            if (fs != null) fs.Dispose();
        }
    }

    #endregion (factory) 创建解析器对象

    #region (loader) 加载配置文件

    /// <summary>
    /// 是否存在活跃的路由规则，用于判断是否可执行之用
    /// </summary>
    /// <returns>是/否</returns>
    public bool HasRecipientConditions()
    {
        // Shares the singleton lock, so a reload and a match never run at the same time.
        lock (_rcparseobj)
        {
            this._loadConfigInterval();

            // Every loaded rule is inspected, whether active or not. SentToInOrganization counts
            // on its own, while the list and group conditions count only when their pattern list
            // is not empty.
            foreach (RouterRule rr in this._routerRules)
            {
                if (rr.RecipientCondition == RecipientConditions.SentToInOrganization)
                {
                    /* 目标企业内邮箱：转发 */
                    return true;
                }
                else if (rr.RecipientCondition == RecipientConditions.OneOfRecipientInList || rr.RecipientCondition == RecipientConditions.AllRecipientInList || rr.RecipientCondition == RecipientConditions.SentToOneOfGroup)
                {
                    if (rr.RecipientPatternList.Count > 0)
                    {
                        /* 目标邮箱/组 在企业内的，必须填写 */
                        return true;
                    }
                }
            }

            return false;
        }
    }

    /// <summary>
    /// 获取当前邮件所请求的路由操作
    /// </summary>
    /// <param name="e">发件请求时参数</param>
    /// <returns>路由操作的结果</returns>
    public RouterRule GetMatchingRule(QueuedMessageEventArgs e)
    {
        lock (_rcparseobj)
        {
            this._loadConfigInterval();

            // A new evaluator for each message keeps its per-message fields from being shared
            // between calls.
            RouterEvaluator rrc = new RouterEvaluator();
            return rrc.FindMatchingRule(this._routerRules, e);
        }
    }

    #endregion (loader) 加载配置文件
}
