/*
 * Implements an Exchange transport routing agent that can send chosen recipients of a message
 * through another routing domain. The factory gives each request a new agent, and each agent
 * handles OnResolvedMessage. For each message the handler reads settings, runs the license check
 * and asks RouterRuleCache for the matching rule. It picks the rule's targets through
 * GetRecipientsInRule, overrides each target's routing domain with the address space from
 * GetRouterRuleForAddress, and can add a loop-prevention header. All steps log to the thread's
 * buffered log, which the finally block writes out or drops.
 */
using PelsaRix.Config;
using Microsoft.Exchange.Data.Mime;
using Microsoft.Exchange.Data.Transport;
using Microsoft.Exchange.Data.Transport.Routing;
using System;
using System.Collections.Generic;

namespace PelsaRix
{
    public class EARouterRoutingAgentFactory : RoutingAgentFactory
    {
        /// <summary>
        /// Each call returns a new agent, which subscribes its handler in its own constructor.
        /// </summary>
        public override RoutingAgent CreateAgent(SmtpServer server)
        {
            return new EARouterAgent();
        }
    }

    public class EARouterAgent : RoutingAgent
    {
        public EARouterAgent()
            : base()
        {
            this.OnResolvedMessage += new ResolvedMessageEventHandler(OnResolvedMessageEventHandler);
        }
        void OnResolvedMessageEventHandler(ResolvedMessageEventSource source, QueuedMessageEventArgs args)
        {
            // Starts at FullDebug so that, if reading the settings throws before the real level is
            // known, the finally block still writes the log.
            RouterLogLevel logLevel = RouterLogLevel.FullDebug;

            try
            {
                // Turns output back on in case this thread's writer was disabled; CurrentLog
                // creates the writer on first use.
                LogManager.CurrentLog.Enable();

                LogManager.CurrentLog.LogInfo(String.Format("{0}受信", args.MailItem.InboundDeliveryMethod));
                // コンフィグ
                RouterSettings config = RouterSettings.GetInstance();
                logLevel = config.GetLogLevel();

                string licenseCode = config.GetLicenseCode();
                // ライセンス認証
                LogManager.CurrentLog.LogInfo("ライセンス認証");
                LicenseValidator lm = new LicenseValidator();
                // A failed check only logs and calls CheckAssemblyDate; routing continues afterwards
                // whatever CheckAssemblyDate does, unless it throws.
                if (lm.ValidateLicenseCode(licenseCode) == false)
                {
                    LogManager.CurrentLog.LogInfo("ライセンス認証 失敗");
                    lm.CheckAssemblyDate();
                }

                RouterRuleCache rrm = RouterRuleCache.GetInstance();
                // When no rule carries recipient conditions, a message with no external
                // recipients, as IsExternalRecipient judges them, ends here; otherwise rule
                // matching goes ahead.
                if (rrm.HasRecipientConditions() == false)
                {
                    LogManager.CurrentLog.LogInfo("プロファイルの指定なし");
                    if (GetExternalRecipients(args.MailItem.Recipients).Count == 0)
                    {
                        LogManager.CurrentLog.LogInfo("プロファイルの外向き処理対象者なし");
                        return;
                    }
                    LogManager.CurrentLog.LogInfo("プロファイル指定なしの外向き処理実行");
                }
                else
                {
                    LogManager.CurrentLog.LogInfo("プロファイル指定あり");
                }
                // 対象のプロファイルを探す
                RouterRule rule = rrm.GetMatchingRule(args);
                if (rule == null)
                {
                    LogManager.CurrentLog.LogInfo("対象のプロファイルなし");
                    return;
                }
                LogManager.CurrentLog.LogInfo("対象プロファイルあり");
                // アドレススペース設定なしと*が等しい
                if (rule.AddressSpaceList.Count == 0 && rule.AddressSpace.Length == 1 && rule.AddressSpace[0] == '*')
                {
                    LogManager.CurrentLog.LogInfo("外向き処理なし");
                    return;
                }
                //  ターゲットの宛先を呼び出す
                List<EnvelopeRecipient> target = GetRecipientsInRule(args.MailItem.Recipients, rule);
                if (target.Count == 0)
                {
                    LogManager.CurrentLog.LogInfo("ターゲットの宛先が無しなので外向き処理しない");
                    return;
                }
                foreach (EnvelopeRecipient recipient in target)
                {
                    LogManager.CurrentLog.LogInfo(String.Format("ターゲット受信者 {0} : 配信経路 {1}", recipient.Address, recipient.OutboundDeliveryMethod));
                    // アドレスから外向き設定を探す
                    LogManager.CurrentLog.LogInfo(String.Format("この時点でドメイン再設定は無い"));
                    // "*" keeps this recipient's normal route; any other value becomes its routing
                    // domain.
                    String newDomain = GetRouterRuleForAddress(recipient.Address.ToString(), rule);
                    if (newDomain != null && newDomain.Length == 1 && newDomain[0] == '*')
                    {
                        // ドメイン再設定なしと*が等しい
                        LogManager.CurrentLog.LogInfo("ドメイン再設定処理なし");
                        continue;
                    }
                    LogManager.CurrentLog.LogInfo(String.Format("ドメインを{0}へ再設定する", newDomain));
                    // SetRoutingOverride makes transport route this recipient through newDomain
                    // instead of the domain in its address.
                    recipient.SetRoutingOverride(new RoutingDomain(newDomain));
                }
                // ループ防止の設定がある場合
                if (rule.IsPreventDeadLoop)
                {
                    // Without a root MIME part there are no headers to add to, so the header step
                    // is skipped.
                    HeaderList headers = args.MailItem.Message.RootPart != null ? args.MailItem.Message.RootPart.Headers : null;
                    if (headers != null)
                    {
                        String header = rule.SbrHeader;
                        // SbrHeader is split at its first colon and both sides trimmed, so "X-Loop
                        // : on" adds header X-Loop with value on; text with no colon adds nothing.
                        int index = header.IndexOf(':');
                        if (index != -1)
                        {
                            String headerName = header.Substring(0, index).Trim();
                            String headerBody = header.Substring(index + 1).Trim();

                            LogManager.CurrentLog.LogInfo("ループ防止ヘッダを付与する");
                            headers.AppendChild(new AsciiTextHeader(headerName, headerBody));
                        }
                    }
                }
                LogManager.CurrentLog.LogInfo("処理正常終了");
                return;
            }
            catch (Exception ex)
            {
                // LogException marks the writer as having an error, so the finally block writes
                // the log. The exception is not rethrown, and overrides already set on recipients
                // stay.
                LogManager.CurrentLog.LogException(ex);
                return;
            }
            finally
            {
                // Both branches remove this thread's writer, so the next message on the thread
                // starts a fresh buffer. The log is written when an error was logged or the level
                // is FullDebug, and dropped otherwise.
                if (LogManager.CurrentLog.HasError || logLevel == RouterLogLevel.FullDebug)
                {
                    LogManager.FlushCurrentThread();
                }
                else
                {
                    LogManager.DiscardCurrentThread();
                }
            }
        }

        String GetRouterRuleForAddress(String address, RouterRule rule)
        {
            String addressSpace = rule.AddressSpace;
            for (int i = 0; i < rule.AddressSpaceList.Count; ++i)
            {
                AddressSpaceConfig config = rule.AddressSpaceList[i];
                if (WildcardMatcher.IsWildcardMatch(address, config.RecipientPattern))
                {
                    addressSpace = config.AddressSpace;
                }
            }
            return addressSpace;
        }

        /// <summary>
        /// Collects the recipients that IsExternalRecipient treats as outside the organisation.
        /// </summary>
        List<EnvelopeRecipient> GetExternalRecipients(EnvelopeRecipientCollection recipients)
        {
            List<EnvelopeRecipient> list = new List<EnvelopeRecipient>();
            foreach (EnvelopeRecipient recipient in recipients)
            {
                if (IsExternalRecipient(recipient))
                {
                    list.Add(recipient);
                }
            }
            return list;

        }

        /// <summary>
        /// Tests each recipient on its own against the rule's condition and returns those that
        /// pass, in input order. The one-of and all variants of each list condition use the same
        /// per-recipient test here, so they select the same recipients.
        /// </summary>
        List<EnvelopeRecipient> GetRecipientsInRule(EnvelopeRecipientCollection recipients, RouterRule rule)
        {
            List<EnvelopeRecipient> target = new List<EnvelopeRecipient>();
            foreach (EnvelopeRecipient recipient in recipients)
            {
                string recipientAddress = recipient.Address.ToString();
                switch (rule.RecipientCondition)
                {
                    case RecipientConditions.OneOfRecipientInList:
                        if (RouterEvaluator.IsRecipientMatch(recipientAddress, rule))
                        {
                            target.Add(recipient);
                            LogManager.CurrentLog.LogInfo(String.Format(" この受信者はターゲットです {0}", recipientAddress));
                        }
                        break;
                    case RecipientConditions.AllRecipientInList:
                        if (RouterEvaluator.IsRecipientMatch(recipientAddress, rule))
                        {
                            target.Add(recipient);
                            LogManager.CurrentLog.LogInfo(String.Format(" この受信者はターゲットです {0}", recipientAddress));
                        }
                        break;
                    // The not-in-list conditions take the recipients that IsRecipientMatch
                    // rejects.
                    case RecipientConditions.OneOfRecipientNotInList:
                        if (RouterEvaluator.IsRecipientMatch(recipientAddress, rule) == false)
                        {
                            target.Add(recipient);
                            LogManager.CurrentLog.LogInfo(String.Format(" この受信者はターゲットです {0}", recipientAddress));
                        }
                        break;
                    case RecipientConditions.AllRecipientNotInList:
                        if (RouterEvaluator.IsRecipientMatch(recipientAddress, rule) == false)
                        {
                            target.Add(recipient);
                            LogManager.CurrentLog.LogInfo(String.Format(" この受信者はターゲットです {0}", recipientAddress));
                        }
                        break;
                    case RecipientConditions.SentToOneOfGroup:
                        if (RouterEvaluator.IsRecipientGroupMember(recipientAddress, rule))
                        {
                            target.Add(recipient);
                            LogManager.CurrentLog.LogInfo(String.Format(" この受信者はターゲットです {0}", recipientAddress));
                        }
                        break;
                    case RecipientConditions.SentToInOrganization:
                        if (RouterEvaluator.IsInOrganization(recipientAddress, rule))
                        {
                            target.Add(recipient);
                            LogManager.CurrentLog.LogInfo(String.Format(" この受信者はターゲットです {0}", recipientAddress));
                        }
                        break;
                    case RecipientConditions.SentToNotInOrganization:
                        if (RouterEvaluator.IsInOrganization(recipientAddress, rule) == false)
                        {
                            target.Add(recipient);
                            LogManager.CurrentLog.LogInfo(String.Format(" この受信者はターゲットです {0}", recipientAddress));
                        }
                        break;
                    case RecipientConditions.NoneRecipientPolicy:
                    // NoneRecipientPolicy and any unknown condition both fall back to the
                    // External/Unknown recipient-type test.
                    default:
                        if (IsExternalRecipient(recipient))
                        {
                            target.Add(recipient);
                            LogManager.CurrentLog.LogInfo(String.Format(" この受信者は外部です {0}", recipientAddress));
                        }
                        else
                        {
                            LogManager.CurrentLog.LogInfo(String.Format(" この受信者は内部です {0}", recipientAddress));
                        }
                        break;
                }
            }
            return target;
        }


        /// <summary>
        /// A recipient without the RecipientP2Type property counts as external, since the default
        /// stays "External"; otherwise the property's text must equal External or Unknown, ignoring
        /// case.
        /// </summary>
        private bool IsExternalRecipient(EnvelopeRecipient recipient)
        {
            string value = "External";
            object val;
            if (recipient.Properties.TryGetValue("Microsoft.Exchange.Transport.RecipientP2Type", out val))
            {
                value = val.ToString();
            }
            return String.Compare(value, "External", true) == 0 ||
                   String.Compare(value, "Unknown", true) == 0;
        }
    }
}
