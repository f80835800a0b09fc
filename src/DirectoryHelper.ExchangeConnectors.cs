using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net.NetworkInformation;
using System.DirectoryServices;

using PelsaRix.Config;

internal partial class DirectoryHelper
{
    #region Methods

    private static string GetLocalDomainName()
    {
        IPGlobalProperties ipProp = IPGlobalProperties.GetIPGlobalProperties();
        return ipProp.DomainName;
    }

    private static string ToDomainDistinguishedName(string address)
    {

        if (address.IndexOf('@') != -1)
        {
            address = address.Substring(address.IndexOf('@') + 1);
        }

        // Empty labels are skipped, so "corp..example." still gives "DC=corp,DC=example"; an empty
        // domain gives an empty string.
        string[] aryDomain = address.Split(".".ToCharArray(), System.StringSplitOptions.RemoveEmptyEntries);

        StringBuilder domainDN = new StringBuilder();
        for (int i = 0; i < aryDomain.Length; i++)
        {
            if (i != 0)
            {
                domainDN.Append(",");
            }
            domainDN.Append("DC=");
            domainDN.Append(aryDomain[i]);
        }
        return domainDN.ToString();
    }
    /// <summary>
    /// Finds the first entry below the root that matches the filter.
    /// </summary>
    /// <param name="root">the LDAP rootpath</param>
    /// <param name="filter">the query string</param>
    /// <param name="properties">the property names to load, or null.</param>
    /// <returns></returns>
    public static SearchResult FindOneEntry(string root, string filter, string[] properties)
    {
        LogManager.Current.LogVerbose(string.Format("Start dc query: {0}, filter={1}", root, filter));
        // Both the searcher and its root are disposed on return; the SearchResult returned holds
        // the properties that were loaded.
        using (DirectoryEntry rootEntry = new DirectoryEntry(root))
        using (DirectorySearcher objSearcher = new DirectorySearcher(
                                   rootEntry,  //search root 
                                   filter))
        {
            if (properties != null)
            {
                objSearcher.PropertiesToLoad.AddRange(properties);
            }

            // The server may stop after the first hit; FindOne returns null when nothing matches
            // the filter.
            objSearcher.SizeLimit = 1;
            return objSearcher.FindOne();
        }
    }

    public static string BuildExchangeConnectorsPath(string ldapServerName, bool isUseDistinguishedName, string defaultBaseDN)
    {
        string LDAPBasePath = "LDAP://";
        if (!string.IsNullOrEmpty(ldapServerName))
            LDAPBasePath += string.Format("{0}/", ldapServerName);

        if (isUseDistinguishedName)
        {
            // A base DN given with the scheme and server prefix loses it, so the container is
            // still put in front of the DN.
            if (string.Compare(defaultBaseDN, 0, LDAPBasePath, 0, LDAPBasePath.Length, true) == 0)
            {
                defaultBaseDN = defaultBaseDN.Substring(LDAPBasePath.Length);
            }
            return string.Format("{0}CN=Microsoft Exchange,CN=Services,CN=Configuration,{1}", LDAPBasePath, defaultBaseDN);
        }

        // The domain DN is rebuilt from the machine's domain on every call.
        string strADsDomainDN = ToDomainDistinguishedName(GetLocalDomainName());
        return string.Format("{0}CN=Microsoft Exchange,CN=Services,CN=Configuration,{1}", LDAPBasePath, strADsDomainDN);
    }

    /// <summary>
    /// returns the ldap path stored in the rule.
    /// </summary>
    /// <param name="rule">rule</param>
    /// <returns>reutrn the path <see cref="string"/></returns>
    public static string BuildLdapPathFromRule(RouterRule rule)
    {
        string LDAPBasePath = "LDAP://";
        if (!string.IsNullOrEmpty(rule.LdapServer))
            LDAPBasePath += string.Format("{0}/", rule.LdapServer);

        if (rule.IsUseDistinguishedName)
        {
            // A DN that already starts with the scheme and server prefix is returned unchanged,
            // because nothing has to be inserted after that prefix.
            if (string.Compare(rule.LdapRootDistinguishedName, 0, LDAPBasePath, 0, LDAPBasePath.Length, true) == 0)
            {
                return rule.LdapRootDistinguishedName;
            }
            return string.Format("{0}{1}", LDAPBasePath, rule.LdapRootDistinguishedName);
        }

        string strADsDomainDN = ToDomainDistinguishedName(GetLocalDomainName());
        return string.Format("{0}{1}", LDAPBasePath, strADsDomainDN);
    }
    #endregion      
}
