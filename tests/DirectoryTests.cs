/*
 * Runs DirectoryHelper, ConnectorRouteReader and RouterEvaluator against the LDAP server that
 * LdapFixture starts once for the DirectoryTests class. The tests read connector routes, search
 * for entries, and check that rules with directory conditions evaluate without throwing.
 * DirectoryPathTests needs no server. It checks how LDAP, global catalog and connector paths are
 * built from a server and a base DN, and that a DN already carrying a prefix is not prefixed
 * twice.
 */
using System;
using System.DirectoryServices;
using System.Linq;
using Microsoft.Exchange.Data.Transport.Routing;
using PelsaRix.Config;
using Xunit;

public class DirectoryTests : IClassFixture<LdapFixture>
{
    /// <summary>
    /// Every search root and rule in these tests is anchored at this base.
    /// </summary>
    const string BaseDN = "dc=example,dc=com";
    readonly string root;
    readonly LdapFixture ldap;

    public DirectoryTests(LdapFixture ldap)
    {
        this.ldap = ldap;
        root = DirectoryHelper.BuildLdapPath(ldap.Server, true, BaseDN);
    }

    [Fact]
    public void ConnectorRoutesListEachConnectorWithARoutingList()
    {
        // Each connector with a routing list gives one entry of name and address. The results are
        // sorted before comparing because the reader's order is not pinned.
        RoutingEntry[] routes = new ConnectorRouteReader(ldap.Server, false, "", "", true, BaseDN).GetRoutes();

        Assert.Equal(
            new[] { "Legacy Connector @other.example.net", "Partner Connector @partner.example.org" },
            routes.Select(r => r.Name + " " + r.Address).OrderBy(s => s));
    }

    [Fact]
    public void SearchesFindOneEntryOrNoneOrAll()
    {
        // Properties are indexed by the lowercase attribute name requested.
        SearchResult alice = DirectoryHelper.FindEntry(root, "(mail=alice@example.com)", new[] { "cn" });
        Assert.Equal("Alice Example", alice.Properties["cn"][0]);
        Assert.Equal("Bob Example", DirectoryHelper.FindOneEntry(root, "(mail=bob@example.com)", null).Properties["cn"][0]);
        // A search with no match gives null from both single-entry helpers rather than throwing.
        Assert.Null(DirectoryHelper.FindEntry(root, "(mail=nobody@example.com)", null));
        Assert.Null(DirectoryHelper.FindOneEntry(root, "(mail=nobody@example.com)", null));
        // SearchResultCollection holds unmanaged resources, so it is disposed here. Two person
        // entries are expected.
        using (SearchResultCollection people = DirectoryHelper.FindAllEntries(root, "(objectClass=inetOrgPerson)", new[] { "mail" }))
        {
            Assert.Equal(2, people.Count);
        }
    }

    [Fact]
    public void RulesThatAskTheDirectoryAreEvaluatedWithoutAnException()
    {
        QueuedMessageEventArgs message = new QueuedMessageEventArgs(
            RouteMessage.ReadMessage("From: alice@example.com\r\n\r\n", "alice@example.com", new[] { "bob@example.com" }));
        // A factory, so each rule is its own instance with its own lists, all pointed at the
        // fixture's server and base.
        Func<RouterRule> pointed = () => new RouterRule { LdapServer = ldap.Server, IsUseDistinguishedName = true, LdapRootDistinguishedName = BaseDN };
        RouterRule senderGroup = pointed();
        senderGroup.SenderGroupCondition = GroupConditions.SenderIsInOneOfGroup;
        senderGroup.SenderGroupList.Add("Staff");
        RouterRule senderInOrganization = pointed();
        senderInOrganization.SenderGroupCondition = GroupConditions.SenderFromInOrganization;
        RouterRule recipientGroup = pointed();
        recipientGroup.RecipientCondition = RecipientConditions.SentToOneOfGroup;
        recipientGroup.RecipientPatternList.Add("Staff");
        RouterRule recipientInOrganization = pointed();
        recipientInOrganization.RecipientCondition = RecipientConditions.SentToInOrganization;

        foreach (RouterRule rule in new[] { senderGroup, senderInOrganization, recipientGroup, recipientInOrganization })
        {
            // Only checks that evaluation does not throw; whether the rule matches is not
            // asserted.
            Assert.Null(Record.Exception(() => new RouterEvaluator().FindMatchingRule(new System.Collections.Generic.List<RouterRule> { rule }, message)));
        }
        // The agent's own recipient choice asks the directory through these two.
        Assert.Null(Record.Exception(() => RouterEvaluator.IsRecipientGroupMember("bob@example.com", recipientGroup)));
        Assert.Null(Record.Exception(() => RouterEvaluator.IsInOrganization("bob@example.com", recipientInOrganization)));
        LogManager.DiscardCurrentThread();
    }
}

/// <summary>
/// Has no fixture and opens no connection; it checks path building only.
/// </summary>
public class DirectoryPathTests
{
    [Fact]
    public void PathsJoinServerAndDNUnlessTheDNHoldsThePrefix()
    {
        const string dn = "DC=example,DC=com";
        RouterRule rule = new RouterRule { LdapServer = "dc1.example.com", IsUseDistinguishedName = true, LdapRootDistinguishedName = dn };

        // Without a prefix in the DN, the path is the scheme, the server, a slash and the DN. The
        // connectors path inserts the Exchange configuration containers before the DN.
        Assert.Equal("LDAP://dc1.example.com/DC=example,DC=com", DirectoryHelper.BuildLdapPath("dc1.example.com", true, dn));
        Assert.Equal("GC://dc1.example.com/DC=example,DC=com", DirectoryHelper.BuildGlobalCatalogPath("dc1.example.com", true, dn));
        Assert.Equal("LDAP://dc1.example.com/CN=Microsoft Exchange,CN=Services,CN=Configuration,DC=example,DC=com",
            DirectoryHelper.BuildExchangeConnectorsPath("dc1.example.com", true, dn));
        Assert.Equal("LDAP://dc1.example.com/DC=example,DC=com", DirectoryHelper.GetRuleLdapPath(rule));
        Assert.Equal("LDAP://dc1.example.com/DC=example,DC=com", DirectoryHelper.BuildLdapPathFromRule(rule));

        // A DN that already holds the prefix, in any case, comes back unchanged, even when its
        // host's case differs from the server argument.
        Assert.Equal("ldap://DC1.example.com/DC=x", DirectoryHelper.BuildLdapPath("dc1.example.com", true, "ldap://DC1.example.com/DC=x"));
        Assert.Equal("gc://DC1.example.com/DC=x", DirectoryHelper.BuildGlobalCatalogPath("dc1.example.com", true, "gc://DC1.example.com/DC=x"));
        // Here the prefixed DN is stripped to "DC=x" and the path is rebuilt on the server
        // argument.
        Assert.Equal("LDAP://dc1.example.com/CN=Microsoft Exchange,CN=Services,CN=Configuration,DC=x",
            DirectoryHelper.BuildExchangeConnectorsPath("dc1.example.com", true, "LDAP://dc1.example.com/DC=x"));
        // With a prefixed DN on the rule, both rule helpers return it as given.
        rule.LdapRootDistinguishedName = "LDAP://dc1.example.com/DC=x";
        Assert.Equal("LDAP://dc1.example.com/DC=x", DirectoryHelper.GetRuleLdapPath(rule));
        Assert.Equal("LDAP://dc1.example.com/DC=x", DirectoryHelper.BuildLdapPathFromRule(rule));
    }
}
