/*
 * Decides which routing rule, if any, applies to a queued mail message. FindMatchingRule copies
 * the envelope sender, header Sender and From addresses, subject, root headers and recipients into
 * instance fields, logs them, then tests each active rule in list order through _isMatchRule,
 * whose checks all read those fields. The sender group, organization and recipient group checks
 * query the directory through DirectoryHelper with LDAP-escaped values, and a lookup error is
 * logged and makes that lookup return false. Because the fields hold one message at a time, an
 * instance must finish FindMatchingRule for one message before it starts another.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.DirectoryServices;

using Microsoft.Exchange.Data.Mime;
using Microsoft.Exchange.Data.Transport;
using Microsoft.Exchange.Data.Transport.Routing;

using PelsaRix.Config;

/// <summary>
/// 路由规则主函数类
/// </summary>
class RouterEvaluator
{
    /// <summary>
    /// Root part headers of the current message, or null when the message has no root part; the
    /// header, dead-loop and organization checks treat null as having no headers.
    /// </summary>
    private HeaderList m_MailHeaders;
    /// <summary>
    /// Envelope sender address; when it is empty it is replaced with a resource-defined
    /// placeholder, and the checks compare against that placeholder instead.
    /// </summary>
    private string m_MailFrom = string.Empty;
    private string m_MailSubject = string.Empty;
    /// <summary>
    /// SMTP address of the header Sender, or empty when the message has none.
    /// </summary>
    private string m_AddrSender = string.Empty;
    /// <summary>
    /// SMTP address of the From header; like m_MailFrom, it is replaced by the placeholder when
    /// empty.
    /// </summary>
    private string m_AddrFrom = string.Empty;
    /// <summary>
    /// Envelope recipient addresses as strings, one per recipient, in the order of
    /// e.MailItem.Recipients.
    /// </summary>
    private string[] m_Recipients = new string[0];

    #region (agent) 代理函数

    /// <summary>
    /// 返回匹配的规则，无匹配返回null
    /// </summary>
    /// <param name="prs">路由规则集</param>
    /// <param name="e">当前邮件事件参数</param>
    /// <returns>返回匹配上的路由规则</returns>
    public RouterRule FindMatchingRule(List<RouterRule> prs, QueuedMessageEventArgs e)
    {
        LogManager.CurrentLog.WriteVerbose("RouterRuleMatcher.IsMailMatchRule in.");

        /* 获取发件人，发信人，主题，邮件头，收件人信息 */
        this.m_MailFrom = e.MailItem.FromAddress.ToString();
        // The header Sender and From may be absent, so both fall back to empty and later string
        // calls get a non-null value.
        this.m_AddrSender = (e.MailItem.Message.Sender == null) ? string.Empty : e.MailItem.Message.Sender.SmtpAddress;
        this.m_AddrFrom = (e.MailItem.Message.From == null) ? string.Empty : e.MailItem.Message.From.SmtpAddress;
        // Empty envelope sender and From addresses get the same resource placeholder, so sender
        // patterns written for that placeholder can match messages without a sender; m_AddrSender
        // keeps its empty value.
        if (string.IsNullOrEmpty(m_MailFrom)) m_MailFrom = ResourceStrings.GetString(26190);
        if (string.IsNullOrEmpty(m_AddrFrom)) m_AddrFrom = ResourceStrings.GetString(26190);

        this.m_MailSubject = (e.MailItem.Message.Subject == null) ? string.Empty : e.MailItem.Message.Subject;

        // With no root part this stays null, and the header-based checks then treat the message as
        // having no headers.
        this.m_MailHeaders = (e.MailItem.Message.RootPart == null) ? null : e.MailItem.Message.RootPart.Headers;

        // The array is sized to the recipient count, so a message without recipients leaves it
        // empty and the loop in _isMatchRecipients never runs.
        this.m_Recipients = new string[e.MailItem.Recipients.Count];
        for (int i = 0; i < e.MailItem.Recipients.Count; ++i)
        {
            this.m_Recipients[i] = e.MailItem.Recipients[i].Address.ToString();
        }

        /* 记录邮件信息 */
        this._writeMailInfo();

        /* 规则匹配 */
        for (int i = 0; i < prs.Count; ++i)
        {
            // Rules are tried in list order and the first active rule that passes every check
            // wins, so earlier rules take priority over later ones.
            RouterRule re = prs[i];

            LogManager.CurrentLog.WriteVerbose(string.Format("match rule {0}.", re.Uid));

            // Inactive rules are skipped before any check, so they never trigger directory
            // lookups.
            if (re.IsActive == false)
            {
                LogManager.CurrentLog.WriteVerbose("not active, skip.");
                continue;
            }

            if (this._isMatchRule(re, e) == false)
            {
                continue;
            }

            LogManager.CurrentLog.WriteVerbose("find matched rule.");
            // The result of DeepCopy is returned rather than the list's own entry, so the caller
            // does not hold the instance kept in the cached rule list.
            return re.DeepCopy();
        }

        LogManager.CurrentLog.WriteVerbose("not in any rule, skip.");
        // Null tells the caller that no rule applies to this message.
        return null;
    }

    /// <summary>
    /// 记录邮件头
    /// </summary>
    private void _writeMailInfo()
    {
        // Builds one log entry of the form MailFrom = [..]; AddrSender = [..]; AddrFrom = [..];
        // Subject = [..]; Recipients = [a@x;b@y]. Each root header follows as Name: [Value]; on
        // its own line inside braces, and the braces are written even when there are no headers.
        StringBuilder s = new StringBuilder();
        s.Append(string.Format("MailFrom = [{0}]; ", this.m_MailFrom));
        s.Append(string.Format("AddrSender = [{0}]; ", this.m_AddrSender));
        s.Append(string.Format("AddrFrom = [{0}]; ", this.m_AddrFrom));
        s.Append(string.Format("Subject = [{0}]; ", this.m_MailSubject));

        s.Append("Recipients = [");
        for (int i = 0; i < this.m_Recipients.Length; ++i)
        {
            s.Append(this.m_Recipients[i]);
            if (i < (this.m_Recipients.Length - 1)) s.Append(";"); // 以分号间隔
        }
        s.Append(']');

        s.Append("\r\n{\r\n");
        if (this.m_MailHeaders != null)
        {
            foreach (Header h in this.m_MailHeaders)
            {
                s.Append(string.Format("{0}: [{1}];\r\n", h.Name, h.Value));
            }
        }
        s.Append('}');

        LogManager.CurrentLog.LogInfo(s.ToString());
    }

    /// <summary>
    /// 邮件是否匹配规则
    /// </summary>
    /// <param name="r">规则</param>
    /// <param name="e">事件信息</param>
    /// <returns>是/否</returns>
    private bool _isMatchRule(RouterRule r, QueuedMessageEventArgs e)
    {
        LogManager.CurrentLog.WriteVerbose("RouterRuleMatcher._isMatchRule in.");

        // Checks run in a fixed order and the first failure ends the evaluation, so the directory
        // lookups made by the group check only run for rules that already passed the dead-loop,
        // sender and header checks.
        if (this._isDeadLoop(r) == true)
        {
            LogManager.CurrentLog.WriteVerbose("!!!Dead loop!!!. check SBR-Header fail.");
            return false;
        }
        LogManager.CurrentLog.WriteVerbose("check SBR-Header success.");

        if (this._isMatchSender(r) == false)
        {
            LogManager.CurrentLog.WriteVerbose("check Sender fail.");
            return false;
        }
        LogManager.CurrentLog.WriteVerbose("check Sender success.");

        if (this._isMatchHeaders(r) == false)
        {
            LogManager.CurrentLog.WriteVerbose("check Headers fail.");
            return false;
        }
        LogManager.CurrentLog.WriteVerbose("check Headers success.");

        if (this._isMemberOfADGroup(r) == false)
        {
            LogManager.CurrentLog.WriteVerbose(ResourceStrings.GetString(28255));
            return false;
        }
        LogManager.CurrentLog.WriteVerbose(ResourceStrings.GetString(28181));

        if (this._isMatchSubject(r) == false)
        {
            LogManager.CurrentLog.WriteVerbose("check Subject fail.");
            return false;
        }
        LogManager.CurrentLog.WriteVerbose("check Subject success.");

        if (this._isMatchRecipients(r) == false)
        {
            LogManager.CurrentLog.WriteVerbose("check Recipients fail.");
            return false;
        }

        // Reaching here means all six checks passed.
        return true;
    }

    /// <summary>
    /// 是OA系统的SBR邮件，避免路由死循环
    /// </summary>
    /// <param name="r">规则</param>
    /// <returns>是/否</returns>
    private bool _isDeadLoop(RouterRule r)
    {
        // Only rules that opt in through IsPreventDeadLoop look at the marker header; for every
        // other rule this reports no loop.
        if (r.IsPreventDeadLoop == false) return false;

        if (this.m_MailHeaders == null) return false;

        string sh = r.SbrHeader;
        // SbrHeader holds name:value and is split at the first colon, so the value part may
        // contain more colons. A setting without a colon turns the check off. For example, Name:
        // abc* gives the header name Name and the wildcard abc*.
        int ci = sh.IndexOf(':');
        if (ci == -1) return false;

        string hn = sh.Substring(0, ci).Trim();
        string hv = sh.Substring(ci + 1).Trim();

        LogManager.CurrentLog.WriteVerbose(string.Format("match SBR-Header: [{0}] ~ [{1}]", hn, hv));

        // Only the first header with that name is compared, so a later duplicate header with a
        // matching value is not seen.
        Header h = this.m_MailHeaders.FindFirst(hn);
        if (h != null && WildcardMatcher.IsWildcardMatch(h.Value, hv))
        {
            LogManager.CurrentLog.WriteVerbose("match SBR: true.");

            return true;
        }

        return false;
    }

    /// <summary>
    /// 发件人列表匹配
    /// </summary>
    /// <param name="r">规则</param>
    /// <returns>是/否</returns>
    private bool _isMatchSender(RouterRule r)
    {
        // The pattern list is split on the characters of a resource string, and empty pieces are
        // dropped. The first pattern that matches decides: it returns whether SenderCondition is
        // MatchPattern. If no pattern matches, the result is whether it is NoMatchPattern, so any
        // other condition value fails either way.
        string[] pas = r.SenderPattern.Split(ResourceStrings.GetString(28449).ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
        for (int i = 0; i < pas.Length; ++i)
        {
            string pa = pas[i].Trim();
            if (string.IsNullOrEmpty(pa)) continue;

            // This prefixed form tests only the From header address against the text after the
            // prefix; if that fails, the loop moves on without trying the plain-address
            // comparison.
            if (pa.StartsWith(ResourceStrings.GetString(28460), StringComparison.OrdinalIgnoreCase)) // 邮件地址是否在组中
            {
                string ug = pa.Substring(ResourceStrings.GetString(28460).Length).Trim();
                LogManager.CurrentLog.WriteVerbose(string.Format("match [IsInUserGroup]: [{0}]", ug));
                if (WildcardMatcher.IsWildcardMatch(this.m_AddrFrom, ug))
                {
                    return r.SenderCondition == SenderConditions.MatchPattern;
                }
            }
            else if (pa.StartsWith(ResourceStrings.GetString(28445), StringComparison.OrdinalIgnoreCase)) // 邮件地址是否匹配组
            {
                // This prefixed form tests only the envelope sender against the text after the
                // prefix.
                string ug = pa.Substring(ResourceStrings.GetString(28445).Length).Trim();
                LogManager.CurrentLog.WriteVerbose(string.Format("match [IsMatchUserGroup]: [{0}]", ug));
                if (WildcardMatcher.IsWildcardMatch(this.m_MailFrom, ug))
                {
                    return r.SenderCondition == SenderConditions.MatchPattern;
                }
            }
            else  // 普通邮件地址是否匹配
            {
                /* 邮件地址是否匹配 */
                if (WildcardMatcher.IsWildcardMatch(this.m_MailFrom, pa) || WildcardMatcher.IsWildcardMatch(this.m_AddrFrom, pa))
                {
                    // Reached when a plain pattern fits either the envelope sender or the From
                    // address.
                    return r.SenderCondition == SenderConditions.MatchPattern;
                }
            }
        }

        /* 邮件地址不匹配 */
        return r.SenderCondition == SenderConditions.NoMatchPattern;
    }

    /// <summary>
    /// 匹配邮件主题
    /// </summary>
    /// <param name="r">规则</param>
    /// <returns>是/否</returns>
    private bool _isMatchSubject(RouterRule r)
    {
        // No limit, or an empty pattern list, accepts every subject, except under SubjectIsNull,
        // which uses no list.
        if (r.SubjectCondition == SubjectConditions.NoneSubjectPolicy) return true;
        if (r.SubjectPatternList.Count == 0 && r.SubjectCondition != SubjectConditions.SubjectIsNull)
        {
            return true;
        }

        // SubjectIsNull passes at once on an empty subject. A non-empty subject falls through to
        // the loop, where either the default branch or an empty list that skips the loop leaves c
        // false.
        if (r.SubjectCondition == SubjectConditions.SubjectIsNull)
        {
            if (this.m_MailSubject.Length == 0) return true;
        }

        // Words are split on resource-defined separator characters and de-duplicated ignoring
        // case. The word conditions compare each pattern to these words, and the string conditions
        // compare it to the whole subject.
        string[] subwords = _getStringItem(this.m_MailSubject);

        bool b = true; // 继续匹配?
        bool c = (r.SubjectCondition == SubjectConditions.AllStringIsNotInSubject ||
            r.SubjectCondition == SubjectConditions.AllWordIsNotInSubject); // 且关系时初始化TRUE，或关系初始化FALSE
        // The One-of conditions stop at the first pattern that gives true, and the All conditions
        // stop at the first that gives false; c then holds the last result. For example, with
        // OneOfStringIsInSubject and patterns x and y where only y is found, x gives c false and b
        // true, y gives c true and b false, the loop stops and true is returned.
        for (int i = 0; i < r.SubjectPatternList.Count; ++i)
        {
            string pa = r.SubjectPatternList[i];

            switch (r.SubjectCondition)
            {
                case SubjectConditions.OneOfStringIsInSubject:
                    // The string conditions apply IsDomainMatch to the whole subject, while the
                    // word conditions below apply IsWildcardMatch to each word.
                    c = WildcardMatcher.IsDomainMatch(this.m_MailSubject, pa);
                    b = !c;
                    break;

                case SubjectConditions.OneOfStringIsNotInSubject:
                    c = !WildcardMatcher.IsDomainMatch(this.m_MailSubject, pa);
                    b = !c;
                    break;

                case SubjectConditions.AllStringIsInSubject:
                    c = WildcardMatcher.IsDomainMatch(this.m_MailSubject, pa);
                    b = c;
                    break;

                case SubjectConditions.AllStringIsNotInSubject:
                    c = !WildcardMatcher.IsDomainMatch(this.m_MailSubject, pa);
                    b = c;
                    break;

                case SubjectConditions.OneOfWordIsInSubject:
                    c = _isMatchWildcardWords(subwords, pa);
                    b = !c;
                    break;

                case SubjectConditions.OneOfWordIsNotInSubject:
                    c = !_isMatchWildcardWords(subwords, pa);
                    b = !c;
                    break;

                case SubjectConditions.AllWordIsInSubject:
                    c = _isMatchWildcardWords(subwords, pa);
                    b = c;
                    break;

                case SubjectConditions.AllWordIsNotInSubject:
                    c = !_isMatchWildcardWords(subwords, pa);
                    b = c;
                    break;

                // An unknown condition, including SubjectIsNull with a non-empty subject, stops
                // the loop with c false.
                default:
                    b = false;
                    c = false;
                    break;
            }
            if (false == b) break;
        }

        return c;
    }

    /// <summary>
    /// 接收者匹配
    /// </summary>
    /// <param name="r">规则</param>
    /// <returns>是/否</returns>
    private bool _isMatchRecipients(RouterRule r)
    {
        // With no recipient policy every message passes. An empty pattern list also passes, except
        // under the two organization conditions, which query the directory instead of using the
        // list.
        if (r.RecipientCondition == RecipientConditions.NoneRecipientPolicy) return true;
        if (r.RecipientPatternList.Count == 0 && r.RecipientCondition != RecipientConditions.SentToInOrganization && r.RecipientCondition != RecipientConditions.SentToNotInOrganization)
        {
            return true;
        }

        bool b = true; // 继续匹配?
        bool c = (r.RecipientCondition == RecipientConditions.AllRecipientNotInList); // 且关系时初始化TRUE，或关系初始化FALSE
        // The loop runs over the message's recipients, not over the patterns.
        // OneOfRecipientInList, OneOfRecipientNotInList, SentToNotInOrganization and
        // SentToOneOfGroup stop at the first recipient that gives true. AllRecipientInList,
        // AllRecipientNotInList and SentToInOrganization stop at the first that gives false. With
        // no recipients the loop is skipped, and only AllRecipientNotInList returns true.
        for (int i=0; i < this.m_Recipients.Length; ++i)
        {
            string ar = this.m_Recipients[i];

            switch (r.RecipientCondition)
            {
                case RecipientConditions.OneOfRecipientInList:
                    c = _isMatchRecipientPatternList(ar, r);
                    b = !c;
                    break;

                case RecipientConditions.OneOfRecipientNotInList:
                    c = !_isMatchRecipientPatternList(ar, r);
                    b = !c;
                    break;

                case RecipientConditions.AllRecipientInList:
                    c = _isMatchRecipientPatternList(ar, r);
                    b = c;
                    break;

                case RecipientConditions.SentToInOrganization:
                    // Each recipient costs one directory lookup. A failed lookup returns false, so
                    // under both organization conditions that recipient counts as outside the
                    // organization.
                    c = _isMatchExchangeMailBox(ar, r);
                    b = c;
                    break;

                case RecipientConditions.SentToNotInOrganization:
                    c = !_isMatchExchangeMailBox(ar, r);
                    b = !c;
                    break;

                case RecipientConditions.SentToOneOfGroup:
                    // Compares the groups the directory lists for this recipient with
                    // RecipientPatternList.
                    c = _isMemberOfExchangeGroup(ar, r);
                    b = !c;
                    break;

                case RecipientConditions.AllRecipientNotInList:
                    c = !_isMatchRecipientPatternList(ar, r);
                    b = c;
                    break;

                // Any other condition ends the loop with c false.
                default:
                    b = false;
                    c = false;
                    break;
            }
            if (false == b) break;
        }

        return c;
    }

    /// <summary>
    /// 组内邮箱发件人检测
    /// </summary>
    /// <param name="sl">发件人地址列表</param>
    /// <returns>是/否</returns>
    private bool _isInGroupSenderCheck(IEnumerable<string> sl)
    {
        // An entry may carry a resource-defined prefix, which is stripped and the rest trimmed; an
        // entry without the prefix is used untrimmed. The sender matches when either the From
        // address or the envelope address fits any entry.
        foreach (string pa in sl)
        {
            string sacn = pa;

            /* 如果有前缀，先将前缀丢弃 */
            if (pa.StartsWith(ResourceStrings.GetString(26836), StringComparison.OrdinalIgnoreCase))
            {
                sacn = pa.Substring(ResourceStrings.GetString(26836).Length).Trim();
                LogManager.CurrentLog.WriteVerbose(string.Format("normalize email in list: [{0}]", sacn));
            }

            if (WildcardMatcher.IsWildcardMatch(this.m_AddrFrom, sacn)) return true;
            if (WildcardMatcher.IsWildcardMatch(this.m_MailFrom, sacn)) return true;
        }

        return false;
    }

    /// <summary>
    /// 发件人是否在AD组列表中
    /// </summary>
    /// <param name="r">规则</param>
    /// <returns>是/否</returns>
    private bool _isMemberOfADGroup(RouterRule r)
    {
        /* AD范围和额外说明范围保持一致 */
        if (r.SenderGroupCondition == GroupConditions.SenderFromInOrganization || r.SenderGroupCondition == GroupConditions.SenderFromNotInOrganization)
        {
            // The organization conditions ignore SenderGroupList and are decided by
            // _isFromInOrganization before the empty-list check below.
            return this._isFromInOrganization(r);
        }

        // With no policy or an empty group list every sender passes, including under the negated
        // conditions.
        if (r.SenderGroupCondition == GroupConditions.NoneGroupPolicy || r.SenderGroupList.Count == 0)
        {
            return true;
        }

        // The two list conditions compare addresses directly and need no directory lookup.
        if (r.SenderGroupCondition == GroupConditions.SenderIsInList)
        {
            return this._isInGroupSenderCheck(r.SenderGroupList);
        }
        else if (r.SenderGroupCondition == GroupConditions.SenderIsNotInList)
        {
            return !this._isInGroupSenderCheck(r.SenderGroupList);
        }

        string[] mygs;
        try
        {
            // The sender's entry is found with a filter built from a resource template and the
            // escaped envelope sender, and its group values are read from one multi-valued
            // property.
            string sdp = DirectoryHelper.GetRuleLdapPath(r);
            string sdf = string.Format(ResourceStrings.GetString(26757), _escapeLdapFilterValue(this.m_MailFrom));
            SearchResult ds = DirectoryHelper.FindEntry(sdp, sdf, new string[] { ResourceStrings.GetString(26745) });
            // A sender not found in the directory is in none of the groups, so only the negated
            // conditions pass.
            if (ds == null)
            {
                mygs = new string[0];
            }
            else
            {
                ResultPropertyValueCollection pmg = ds.Properties[ResourceStrings.GetString(26690)];

                mygs = new string[pmg.Count];
                for (int j = 0; j < mygs.Length; ++j)
                {
                    mygs[j] = pmg[j].ToString();
                }
            }
        }
        catch (Exception e)
        {
            // A directory error fails the group check under every condition, the negated ones
            // included.
            LogManager.CurrentLog.LogException(e);

            return false;
        }

        // mygs holds the directory values and SenderGroupList holds the rule's patterns. The
        // any-of conditions use _isMemberOfADGroup, the all-of conditions use
        // _isMemberOfADGroupAll, and the Not forms negate them.
        switch (r.SenderGroupCondition)
        {
            case GroupConditions.SenderIsInOneOfGroup:
                return _isMemberOfADGroup(mygs, r.SenderGroupList);
            case GroupConditions.SenderIsNotInOneOfGroup:
                return !_isMemberOfADGroup(mygs, r.SenderGroupList);
            case GroupConditions.SenderIsInAllGroup:
                return _isMemberOfADGroupAll(mygs, r.SenderGroupList);
            case GroupConditions.SenderIsNotInAllGroup:
                return !_isMemberOfADGroupAll(mygs, r.SenderGroupList);
            default:
                // Unrecognised conditions fail.
                return false;
        }
    }

    /// <summary>
    /// 发件人发送邮件方式和范围
    /// </summary>
    /// <param name="r">规则</param>
    /// <returns>是/否</returns>
    private bool _isFromInOrganization(RouterRule r)
    {
        /* 先判断邮件头中的提交来源信息 */
        if (this.m_MailHeaders != null)
        {
            // When a resource-named header is present, it decides directly. Its trimmed value is
            // compared, ignoring case, with two resource values: one means inside the organization
            // and the other means outside. Any other value falls through to the directory lookup.
            Header sh = this.m_MailHeaders.FindFirst(ResourceStrings.GetString(26699));
            if (sh != null)
            {
                string ss = (sh.Value != null) ? sh.Value.Trim() : string.Empty;
                if (string.Compare(ss, ResourceStrings.GetString(26677), true) == 0)
                {
                    return r.SenderGroupCondition == GroupConditions.SenderFromInOrganization;
                }
                else if (string.Compare(ss, ResourceStrings.GetString(26686), true) == 0)
                {
                    return r.SenderGroupCondition == GroupConditions.SenderFromNotInOrganization;
                }
            }
        }

        /* 请求头没有转发器指定相关信息，查询邮箱本身是否属于 Exchange 系统 */
        bool ifadu = _isMatchExchangeMailBox(this.m_MailFrom, r);

        // Without a deciding header, a sender found in the directory counts as inside the
        // organization; a failed lookup returns false and so counts as outside.
        return (ifadu) ? r.SenderGroupCondition == GroupConditions.SenderFromInOrganization : r.SenderGroupCondition == GroupConditions.SenderFromNotInOrganization;
    }

    /// <summary>
    /// 发件人匹配组列表
    /// </summary>
    /// <param name="sl">发件人列表</param>
    /// <param name="pl">组列表</param>
    /// <returns>是/否</returns>
    private static bool _isMemberOfADGroup(string[] sl, IEnumerable<string> pl)
    {
        // True when any rule pattern in pl names any of the directory values in sl; an empty pl
        // gives false.
        foreach (string pa in pl)
        {
            if (_isMatchADGroupPatternList(pa, sl))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// 发件人是否属于所有AD组
    /// </summary>
    /// <param name="sl">发件人列表</param>
    /// <param name="pl">规则的列表</param>
    /// <returns>是/否</returns>
    private static bool _isMemberOfADGroupAll(string[] sl, IEnumerable<string> pl)
    {
        // Every rule pattern must name at least one directory value; an empty pl gives true.
        foreach (string pa in pl)
        {
            if (!_isMatchADGroupPatternList(pa, sl))
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// 匹配发件人列表和给定的发件人
    /// </summary>
    /// <param name="v">发件人</param>
    /// <param name="sl">发件人列表</param>
    /// <returns>是/否</returns>
    private static bool _isMatchADGroupPatternList(string v, IEnumerable<string> sl)
    {
        // v is the rule pattern and each sa is a directory value. The argument order matters
        // because MatchesNameParts splits the two on different separators.
        foreach (string sa in sl)
        {
            if (MatchesNameParts(v, sa))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// 检查收件人是否一企业邮箱
    /// </summary>
    /// <param name="v">收件人</param>
    /// <param name="r">规则</param>
    /// <returns>是/否</returns>
    public static bool IsInOrganization(string v, RouterRule r)
    {
        // Public entry to the directory mailbox lookup, for callers outside this class.
        return _isMatchExchangeMailBox(v, r);
    }

    /// <summary>
    /// 检查收件人是否一企业邮箱
    /// </summary>
    /// <param name="a">收件人</param>
    /// <param name="r">规则</param>
    /// <returns>是/否</returns>
    private static bool _isMatchExchangeMailBox(string a, RouterRule r)
    {
        try
        {
            // The whole test is whether any entry exists for the escaped address under the rule's
            // LDAP path; the requested property is not read.
            string sdp = DirectoryHelper.GetRuleLdapPath(r);
            string sdf = string.Format(ResourceStrings.GetString(26624), _escapeLdapFilterValue(a));
            SearchResult ds = DirectoryHelper.FindEntry(sdp, sdf, new string[] { ResourceStrings.GetString(27076) });
            return (ds != null);
        }
        catch (Exception e)
        {
            // Errors are logged and reported as not found.
            LogManager.CurrentLog.LogException(e);

            return false;
        }
    }

    /// <summary>
    /// 判断给出的成员是否属于指定组
    /// </summary>
    /// <param name="v">成员邮件地址或其他许可定义的值</param>
    /// <param name="r">规则</param>
    /// <returns>是/否</returns>
    public static bool IsRecipientGroupMember(string v, RouterRule r)
    {
        return _isMemberOfExchangeGroup(v, r);
    }

    /// <summary>
    /// 判断给出的成员是否属于指定组
    /// </summary>
    /// <param name="v">成员邮件地址或其他许可定义的值</param>
    /// <param name="r">规则</param>
    /// <returns>属于/不属于</returns>
    private static bool _isMemberOfExchangeGroup(string v, RouterRule r)
    {
        string[] myms;

        try
        {
            string sdp = DirectoryHelper.GetRuleLdapPath(r);
            string sdf = string.Format(ResourceStrings.GetString(27083), _escapeLdapFilterValue(v));
            SearchResult ds = DirectoryHelper.FindEntry(sdp, sdf, new string[] { ResourceStrings.GetString(27023) });
            // An address with no directory entry belongs to no group.
            if (ds == null) return false;

            ResultPropertyValueCollection pmg = ds.Properties[ResourceStrings.GetString(27024)];

            myms = new string[pmg.Count];
            for (int j = 0; j < myms.Length; ++j)
            {
                myms[j] = pmg[j].ToString();
            }

            // Membership means that some RecipientPatternList pattern names one of the entry's
            // values.
            return _isMemberOfADGroup(myms, r.RecipientPatternList);
        }
        catch (Exception e)
        {
            LogManager.CurrentLog.LogException(e);

            return false;
        }
    }

    /// <summary>
    /// 转义查询条件中的特殊字符
    /// </summary>
    /// <param name="v">原始值</param>
    /// <returns>转义后的值</returns>
    private static string _escapeLdapFilterValue(string v)
    {
        // Null or empty input is returned unchanged.
        if (string.IsNullOrEmpty(v)) return v;

        // Each special filter character becomes a backslash and its two-digit hex code, as LDAP
        // string filters require, so the value is matched literally. For example, a*(b) becomes
        // a\2a\28b\29.
        StringBuilder s = new StringBuilder();
        foreach (char ch in v)
        {
            switch (ch)
            {
                case '\\': s.Append("\\5c"); break;
                case '*': s.Append("\\2a"); break;
                case '(': s.Append("\\28"); break;
                case ')': s.Append("\\29"); break;
                case '\0': s.Append("\\00"); break;
                default: s.Append(ch); break;
            }
        }
        return s.ToString();
    }

    /// <summary>
    /// 名称各部分与路径逐段匹配
    /// </summary>
    /// <param name="p">名称</param>
    /// <param name="s">路径</param>
    /// <returns>是/否</returns>
    public static bool MatchesNameParts(string p, string s)
    {
        // The name p and the path s are split on two different resource-defined separator sets,
        // and empty pieces are dropped. The name parts are then reversed, so the name's last part
        // lines up with the first path segment.
        string[] nps = p.Split(ResourceStrings.GetString(27033).ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
        string[] sps = s.Split(ResourceStrings.GetString(26980).ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
        Array.Reverse(nps);
        // An empty name never matches, and neither does a path with fewer segments than the name
        // has parts. Extra trailing path segments are ignored; for example, a three-part name
        // needs at least three path segments and is compared only with the first three.
        if (nps.Length < 1 || sps.Length < nps.Length) return false;

        for (int i = 0; i < nps.Length; ++i)
        {
            // Each name part is put into a resource template, one for the first segment and
            // another for the rest. The result is compared, ignoring case, with the trimmed path
            // segment, and one difference fails the match.
            string ex = string.Format((i == 0) ? ResourceStrings.GetString(26989) : ResourceStrings.GetString(26982), nps[i]);
            string sv = sps[i].Trim();
            if (string.Compare(ex, sv, true) != 0)
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// 邮件头匹配
    /// </summary>
    /// <param name="r">规则</param>
    /// <returns>是/否</returns>
    private bool _isMatchHeaders(RouterRule r)
    {
        LogManager.CurrentLog.WriteVerbose(string.Format(ResourceStrings.GetString(26996), r.HeaderCondition.ToString()));

        // Condition Any or an empty list accepts every message. Otherwise a message without root
        // headers fails under both ExistsOne and NonExistsOne.
        if (r.HeaderCondition == HeaderConditions.Any || r.HeaderContainsList.Count == 0) return true;

        if (this.m_MailHeaders == null) return false;

        for (int i = 0; i < r.HeaderContainsList.Count; ++i)
        {
            string hc = r.HeaderContainsList[i];
            // Entries are name:value and are split at the first colon. Entries without a colon are
            // skipped, so a list made only of such entries ends with the NonExistsOne result.
            int ci = hc.IndexOf(':');
            if (ci == -1) continue;

            string hn = hc.Substring(0, ci).Trim();
            string hv = hc.Substring(ci + 1).Trim();

            LogManager.CurrentLog.WriteVerbose(string.Format(ResourceStrings.GetString(26965), hn, hv));

            // Only the first header of each name is compared with the wildcard value.
            Header h = this.m_MailHeaders.FindFirst(hn);
            if (h != null)
            {
                LogManager.CurrentLog.WriteVerbose(ResourceStrings.GetString(26924));
            }
            else
            {
                LogManager.CurrentLog.WriteVerbose(ResourceStrings.GetString(26901));
            }

            if (h != null && WildcardMatcher.IsWildcardMatch(h.Value, hv))
            {
                LogManager.CurrentLog.WriteVerbose(string.Format(ResourceStrings.GetString(27379), r.HeaderCondition == HeaderConditions.ExistsOne));
                // The first entry that matches decides: true for ExistsOne, false for
                // NonExistsOne.
                return r.HeaderCondition == HeaderConditions.ExistsOne;
            }
        }

        LogManager.CurrentLog.WriteVerbose(string.Format(ResourceStrings.GetString(27350), r.HeaderCondition == HeaderConditions.NonExistsOne));
        // No entry matched, so only NonExistsOne passes.
        return r.HeaderCondition == HeaderConditions.NonExistsOne;
    }

    /// <summary>
    /// 收件人匹配列表
    /// </summary>
    /// <param name="v">收件人</param>
    /// <param name="r">规则</param>
    /// <returns>是/否</returns>
    public static bool IsRecipientMatch(string v, RouterRule r)
    {
        return _isMatchRecipientPatternList(v, r);
    }

    /// <summary>
    /// 匹配收件列表和给定的收件人
    /// </summary>
    /// <param name="v">收件人</param>
    /// <param name="r">规则</param>
    /// <returns>是/否</returns>
    private static bool _isMatchRecipientPatternList(string v, RouterRule r)
    {
        // True as soon as one RecipientPatternList wildcard fits the address; an empty list gives
        // false.
        for (int i = 0; i < r.RecipientPatternList.Count; ++i)
        {
            string pa = r.RecipientPatternList[i];
            if (WildcardMatcher.IsWildcardMatch(v, pa))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// 匹配单词
    /// </summary>
    /// <param name="c">给出的词汇列表</param>
    /// <param name="v">匹配模式</param>
    /// <returns>是/否</returns>
    private static bool _isMatchWildcardWords(string[] c, string v)
    {
        // Each word is compared with the pattern on its own, and the first word that fits returns
        // true.
        for (int i = 0; i < c.Length; ++i)
        {
            if (WildcardMatcher.IsWildcardMatch(c[i], v))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// 拆分字符串为不重复的词汇
    /// </summary>
    /// <param name="v">字符串</param>
    /// <returns>词汇列表</returns>
    private static string[] _getStringItem(string v)
    {
        // Keys are compared ignoring case, so words that differ only in case are kept once, under
        // the first spelling seen; the order of the returned words plays no part in the matching.
        Dictionary<string, bool> ws = new Dictionary<string, bool>(StringComparer.OrdinalIgnoreCase);
        string sp = ResourceStrings.GetString(27317);
        string[] its = v.Split(sp.ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
        for (int i = 0; i < its.Length; ++i)
        {
            ws[its[i]] = true;
        }

        its = new string[ws.Keys.Count];
        ws.Keys.CopyTo(its, 0);
        return its;
    }

    #endregion (agent) 代理函数
}
