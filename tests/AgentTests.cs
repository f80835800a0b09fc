/*
 * Drives the routing agent the way the mail server would: each test builds a mail item through
 * RouteMessage.ReadMessage, raises OnResolvedMessage on a newly created agent, then reads routing
 * overrides and headers back off the item. The class is in the "Files" collection, so the
 * settings, rules and global files are already bound by FilesFixture and these tests do not run in
 * parallel with other classes in that collection. Tests that rewrite a file sleep through
 * WaitForReread before checking. RuleCacheFollowsItsFile puts the agent rules back at its end
 * because the other tests route by them.
 */
using System;
using System.IO;
using System.Linq;
using Microsoft.Exchange.Data.Mime;
using Microsoft.Exchange.Data.Transport;
using Microsoft.Exchange.Data.Transport.Routing;
using PelsaRix;
using PelsaRix.Config;
using Xunit;

/// <summary>
/// Sharing the collection gives one FilesFixture for every class marked "Files", created before the
/// first of their tests.
/// </summary>
[Collection("Files")]
public class AgentTests
{
    readonly FilesFixture files;

    public AgentTests(FilesFixture files)
    {
        this.files = files;
    }

    /// <summary>
    /// Does the host's part as the example does: builds the message and raises it once.
    /// </summary>
    internal static MailItem Raise(string subject, params string[] recipients)
    {
        // The blank line ends the header block, so "body" is never parsed. The envelope sender is
        // the same mailbox as the From header, which satisfies the "route" rule's SenderPattern.
        MailItem item = RouteMessage.ReadMessage("From: Alice <alice@example.com>\r\nSubject: " + subject + "\r\n\r\nbody", "alice@example.com", recipients);
        Raise(item);
        return item;
    }

    /// <summary>
    /// A new agent is created for every raise, so raising an item twice is how the loop guard gets
    /// exercised.
    /// </summary>
    static void Raise(MailItem item)
    {
        RoutingAgent agent = new EARouterRoutingAgentFactory().CreateAgent(new SmtpServer());
        agent.RaiseResolvedMessage(new ResolvedMessageEventSource(), new QueuedMessageEventArgs(item));
    }

    /// <summary>
    /// Returns null when the agent set no override for that recipient, otherwise the domain's text.
    /// </summary>
    static string Override(MailItem item, int index)
    {
        RoutingDomain domain = item.Recipients[index].RoutingOverride;
        return domain == null ? null : domain.ToString();
    }

    static int HeaderCount(MailItem item, string name)
    {
        // Matches names exactly and case-sensitively, unlike HeaderList.FindFirst, which ignores
        // case.
        return item.Message.RootPart.Headers.Count(h => h.Name == name);
    }

    [Fact]
    public void MatchingRuleRoutesTargetsAndGuardsAgainstLoops()
    {
        // The expectations pin how the "route" rule's AddressSpaceList resolves. The first
        // recipient matches both the partner-domain pattern and "bob@*" and gets the latter's
        // space. The third matches no entry and falls back to the rule's own AddressSpace. The
        // fourth matches the entry whose space is "*" and gets no override.
        MailItem item = Raise("Figures", "bob@partner.example.org", "carol@partner.example.org", "dave@elsewhere.example.net", "erin@example.com");

        Assert.Equal("bob.example.org", Override(item, 0));
        Assert.Equal("partner.example.org", Override(item, 1));
        Assert.Equal("relay.example.net", Override(item, 2));
        Assert.Null(Override(item, 3));
        // SbrHeader "X-Routed: yes" arrives as a header named by the text before the colon.
        Assert.Equal("yes", item.Message.RootPart.Headers.FindFirst("X-Routed").Value);

        // A second raise of the already routed item, with IsPreventDeadLoop set, must not add the
        // header again.
        Raise(item);
        Assert.Equal(1, HeaderCount(item, "X-Routed"));
    }

    [Fact]
    public void OnlyExternalRecipientsAreTargetsWhenNoRuleAsksForRecipients()
    {
        // A "=Internal" suffix sets the recipient's P2 type. With no rule using recipient
        // conditions, only recipients without that type are targets, so this message is neither
        // routed nor stamped.
        MailItem internalOnly = Raise("Internal", "bob@partner.example.org=Internal", "dave@elsewhere.example.net=Internal");
        Assert.Null(Override(internalOnly, 0));
        Assert.Null(Override(internalOnly, 1));
        Assert.Equal(0, HeaderCount(internalOnly, "X-Routed"));

        // Only the untyped recipient is a target; it falls back to the rule's AddressSpace.
        MailItem mixed = Raise("Mixed", "bob@partner.example.org=Internal", "dave@elsewhere.example.net");
        Assert.Null(Override(mixed, 0));
        Assert.Equal("relay.example.net", Override(mixed, 1));
    }

    [Fact]
    public void SettingsComeFromTheirFileAndDecideWhetherTheAgentLogIsKept()
    {
        // Without a path, GetInstance returns the instance the fixture already bound to
        // SettingsFile.
        RouterSettings settings = RouterSettings.GetInstance();
        // The file does not exist yet: the defaults stay.
        Assert.Equal("", settings.GetLicenseCode());
        Assert.Equal(RouterLogLevel.OnlyError, settings.GetLogLevel());

        File.WriteAllText(files.SettingsFile, "{ \"LicenseCode\": \"ABC\", \"LogLevel\": \"FullDebug\" }");
        FilesFixture.WaitForReread();
        Assert.Equal("ABC", settings.GetLicenseCode());
        Assert.Equal(RouterLogLevel.FullDebug, settings.GetLogLevel());
        // The GUID makes the subject unique, so the log checks can only match this raise.
        string kept = "kept-" + Guid.NewGuid();
        Raise(kept, "dave@elsewhere.example.net");
        Assert.Contains(kept, LogTests.ErrorLogText());

        File.WriteAllText(files.SettingsFile, "{ \"LogLevel\": \"OnlyError\" }");
        FilesFixture.WaitForReread();
        LogManager.DiscardCurrentThread();
        string dropped = "dropped-" + Guid.NewGuid();
        Raise(dropped, "dave@elsewhere.example.net");
        Assert.DoesNotContain(dropped, LogTests.ErrorLogText());

        // A blank file holds no settings: the defaults hold.
        File.WriteAllText(files.SettingsFile, "");
        FilesFixture.WaitForReread();
        Assert.Equal(RouterLogLevel.OnlyError, settings.GetLogLevel());

        // A settings file gone missing is logged as an error, so the log is kept again.
        File.Delete(files.SettingsFile);
        FilesFixture.WaitForReread();
        string afterError = "error-" + Guid.NewGuid();
        Raise(afterError, "dave@elsewhere.example.net");
        Assert.Contains(afterError, LogTests.ErrorLogText());
    }

    [Fact]
    public void RuleCacheFollowsItsFile()
    {
        // Bound to RulesFile by the fixture. The inactive rule comes first in the file, yet
        // "route" is the match.
        RouterRuleCache cache = RouterRuleCache.GetInstance();
        QueuedMessageEventArgs message = new QueuedMessageEventArgs(
            RouteMessage.ReadMessage("From: alice@example.com\r\n\r\n", "alice@example.com", new[] { "bob@partner.example.org" }));
        Assert.Equal("route", cache.GetMatchingRule(message).Uid);
        Assert.False(cache.HasRecipientConditions());

        // The only rule now has a recipient condition, so HasRecipientConditions turns true.
        const string listed = "[ { \"Uid\": \"listed\", \"RecipientCondition\": \"OneOfRecipientInList\", \"RecipientPatternList\": [ \"*@partner.example.org\" ] } ]";
        File.WriteAllText(files.RulesFile, listed);
        FilesFixture.WaitForReread();
        Assert.Equal("listed", cache.GetMatchingRule(message).Uid);
        Assert.True(cache.HasRecipientConditions());

        // Saved so the restored file can carry the same write time as before the delete.
        DateTime written = File.GetLastWriteTime(files.RulesFile);
        File.Delete(files.RulesFile);
        FilesFixture.WaitForReread();
        // With the file gone there are no rules, so nothing matches.
        Assert.Null(cache.GetMatchingRule(message));
        Assert.False(cache.HasRecipientConditions());

        // Restored as it was, with its old write time, the file is read again.
        File.WriteAllText(files.RulesFile, listed);
        // With the write time reset, the file's return is the only change since the last read.
        File.SetLastWriteTime(files.RulesFile, written);
        FilesFixture.WaitForReread();
        Assert.Equal("listed", cache.GetMatchingRule(message).Uid);

        // Truncated JSON: the lookup yields no rule and an error lands in the current thread's
        // log.
        File.WriteAllText(files.RulesFile, "[ { \"Uid\": ");
        FilesFixture.WaitForReread();
        LogManager.DiscardCurrentThread();
        Assert.Null(cache.GetMatchingRule(message));
        Assert.True(LogManager.CurrentLog.HasError);
        LogManager.DiscardCurrentThread();

        // Back to the rules the other tests route by.
        File.WriteAllText(files.RulesFile, FilesFixture.AgentRules);
        FilesFixture.WaitForReread();
        Assert.Equal("route", cache.GetMatchingRule(message).Uid);
    }

    [Fact]
    public void GlobalConfigComesFromItsFileAndAMissingFileKeepsTheDefaults()
    {
        // The fixture bound the provider to GlobalFile, which starts missing, so the defaults
        // show.
        GlobalConfigProvider provider = GlobalConfigProvider.Instance();
        Assert.Equal("", provider.GetLicenseCode());
        Assert.Equal(RouterLogLevel.OnlyError, provider.GetLogLevel());

        File.WriteAllText(files.GlobalFile, "{ \"LicenseCode\": \"XYZ\", \"LogLevel\": \"FullDebug\" }");
        FilesFixture.WaitForReread();
        Assert.Equal("XYZ", provider.GetLicenseCode());
        Assert.Equal(RouterLogLevel.FullDebug, provider.GetLogLevel());

        // An empty file counts as no settings, so the log level returns to its default.
        File.WriteAllText(files.GlobalFile, "");
        FilesFixture.WaitForReread();
        Assert.Equal(RouterLogLevel.OnlyError, provider.GetLogLevel());
    }
}
