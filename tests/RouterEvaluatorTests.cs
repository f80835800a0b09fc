/*
 * Checks how a RouterEvaluator picks a rule for a queued message. Each test builds a message from
 * raw header text and a recipient list, gives a fresh evaluator a list of RouterRule objects, and
 * reads a returned rule as a pass and null as a fail. The helpers build on each other in that
 * order: Message, then Find, then Passes. Sender, header, subject and recipient conditions are
 * each tried alone, and the last test reads the thread log the evaluator writes while it works.
 */
using System.Collections.Generic;
using System.Text;
using Microsoft.Exchange.Data.Transport.Routing;
using PelsaRix.Config;
using Xunit;

public class RouterEvaluatorTests
{
    const string Figures = "From: Alice <alice@example.com>\r\nSubject: Quarterly figures, Quarterly\r\nX-Spam: maybe yes\r\n\r\nbody";

    static QueuedMessageEventArgs Message(string text, params string[] recipients)
    {
        return new QueuedMessageEventArgs(RouteMessage.ReadMessage(text, "alice@example.com", recipients));
    }

    /// <summary>
    /// Returns the rule the evaluator chose, or null when none of the given rules passes.
    /// </summary>
    static RouterRule Find(QueuedMessageEventArgs message, params RouterRule[] rules)
    {
        return new RouterEvaluator().FindMatchingRule(new List<RouterRule>(rules), message);
    }

    static bool Passes(RouterRule rule, string text, params string[] recipients)
    {
        return Find(Message(text, recipients), rule) != null;
    }

    [Fact]
    public void InactiveRulesAreSkippedAndTheFirstPassingRuleWinsAsACopy()
    {
        RouterRule inactive = new RouterRule { Uid = "inactive", IsActive = false };
        RouterRule otherSender = new RouterRule { Uid = "other", SenderPattern = "*@other.example.org" };
        RouterRule first = new RouterRule { Uid = "first", AddressSpaceList = { new AddressSpaceConfig("*", "a.example.net") } };
        RouterRule second = new RouterRule { Uid = "second" };

        RouterRule found = Find(Message(Figures, "bob@partner.example.org"), inactive, otherSender, first, second);

        Assert.Equal("first", found.Uid);
        // The evaluator hands back a copy of the rule, with its address space entries copied too,
        // not the configured instance.
        Assert.NotSame(first, found);
        Assert.NotSame(first.AddressSpaceList[0], found.AddressSpaceList[0]);
        Assert.Null(Find(Message(Figures, "bob@partner.example.org"), inactive, otherSender));
    }

    [Fact]
    public void SenderPatternsMatchOrExclude()
    {
        // The test expects a rule to pass when any one of its space-separated patterns matches,
        // and "*@EXAMPLE.com" shows that the sender match ignores case.
        Assert.True(Passes(new RouterRule { SenderPattern = "nobody@example.com *@EXAMPLE.com" }, Figures));
        Assert.False(Passes(new RouterRule { SenderPattern = "*@other.example.org" }, Figures));
        // NoMatchPattern turns the result round, so a sender that matches the pattern makes the
        // rule fail.
        Assert.False(Passes(new RouterRule { SenderCondition = SenderConditions.NoMatchPattern, SenderPattern = "*@example.com" }, Figures));
        Assert.True(Passes(new RouterRule { SenderCondition = SenderConditions.NoMatchPattern, SenderPattern = "*@other.example.org" }, Figures));
    }

    [Fact]
    public void HeaderConditionsLookForAHeaderWithAWildcardValue()
    {
        // The star lets "X-Spam: *yes" match "X-Spam: maybe yes" but not "X-Spam: no", so
        // ExistsOne and NonExistsOne split the two messages opposite ways.
        RouterRule exists = new RouterRule { HeaderCondition = HeaderConditions.ExistsOne, HeaderContainsList = { "X-Spam: *yes" } };
        RouterRule notExists = new RouterRule { HeaderCondition = HeaderConditions.NonExistsOne, HeaderContainsList = { "X-Spam: *yes" } };
        const string noSpam = "From: alice@example.com\r\nX-Spam: no\r\n\r\n";

        Assert.True(Passes(exists, Figures));
        Assert.False(Passes(exists, noSpam));
        Assert.False(Passes(notExists, Figures));
        Assert.True(Passes(notExists, noSpam));
    }

    [Fact]
    public void SubjectWordConditions()
    {
        // "FIG*" matches "figures," whatever the case, so oneOf passes, while all needs both of
        // its words and fails on "budget" until that entry becomes "fig*".
        RouterRule oneOf = new RouterRule { SubjectCondition = SubjectConditions.OneOfWordIsInSubject, SubjectPatternList = { "budget", "FIG*" } };
        RouterRule all = new RouterRule { SubjectCondition = SubjectConditions.AllWordIsInSubject, SubjectPatternList = { "quarterly", "budget" } };
        RouterRule notIn = new RouterRule { SubjectCondition = SubjectConditions.AllWordIsNotInSubject, SubjectPatternList = { "budget", "draft" } };
        RouterRule isNull = new RouterRule { SubjectCondition = SubjectConditions.SubjectIsNull, SubjectPatternList = { "x" } };

        Assert.True(Passes(oneOf, Figures));
        Assert.False(Passes(all, Figures));
        all.SubjectPatternList[1] = "fig*";
        Assert.True(Passes(all, Figures));
        Assert.True(Passes(notIn, Figures));
        // notIn passes only while none of its words appears in the subject, so adding "quarterly"
        // makes it fail.
        notIn.SubjectPatternList.Add("quarterly");
        Assert.False(Passes(notIn, Figures));
        // SubjectIsNull passes only for the message with no Subject header, and emptying its
        // pattern list still does not let a message with a subject pass.
        Assert.False(Passes(isNull, Figures));
        Assert.True(Passes(isNull, "From: alice@example.com\r\n\r\n"));
        isNull.SubjectPatternList.Clear();
        Assert.False(Passes(isNull, Figures));
    }

    [Fact]
    public void RecipientConditionsOverTheRecipientList()
    {
        // mixed has one recipient in the partner domain and one outside, so it passes both One-of
        // conditions and fails both All conditions, while the single-recipient lists settle each
        // case the other way.
        string[] mixed = { "bob@partner.example.org", "dave@elsewhere.example.net" };
        string[] outside = { "dave@elsewhere.example.net" };
        RouterRule rule = new RouterRule { RecipientPatternList = { "*@partner.example.org" } };

        rule.RecipientCondition = RecipientConditions.OneOfRecipientInList;
        Assert.True(Passes(rule, Figures, mixed));
        Assert.False(Passes(rule, Figures, outside));
        rule.RecipientCondition = RecipientConditions.AllRecipientInList;
        Assert.False(Passes(rule, Figures, mixed));
        Assert.True(Passes(rule, Figures, "bob@partner.example.org"));
        rule.RecipientCondition = RecipientConditions.OneOfRecipientNotInList;
        Assert.True(Passes(rule, Figures, mixed));
        Assert.False(Passes(rule, Figures, "bob@partner.example.org"));
        rule.RecipientCondition = RecipientConditions.AllRecipientNotInList;
        Assert.False(Passes(rule, Figures, mixed));
        Assert.True(Passes(rule, Figures, outside));
    }

    [Fact]
    public void EmptyPatternListsPass()
    {
        // Conditions are set but every pattern list is empty, and the rule still passes, even for
        // a recipient that matches no pattern.
        RouterRule rule = new RouterRule
        {
            HeaderCondition = HeaderConditions.ExistsOne,
            SubjectCondition = SubjectConditions.AllWordIsInSubject,
            RecipientCondition = RecipientConditions.AllRecipientInList
        };
        Assert.True(Passes(rule, Figures, "dave@elsewhere.example.net"));
    }

    [Fact]
    public void MailInfoEntryClosesItsHeaderBlock()
    {
        // Discarding first leaves only this evaluation's output in the thread log, and discarding
        // again afterwards keeps that output out of later tests.
        LogManager.DiscardCurrentThread();
        // No rules are given, but the mail info is still logged.
        Find(Message(Figures, "bob@partner.example.org"));
        string log = Encoding.UTF8.GetString(LogManager.CurrentLog.Bytes);
        LogManager.DiscardCurrentThread();

        // Headers are written between braces, one per line, in the form "Name: [value];".
        Assert.Contains("\r\n{\r\nFrom: [Alice <alice@example.com>];\r\n", log);
        Assert.Contains("X-Spam: [maybe yes];\r\n}\r\n", log);
    }
}
