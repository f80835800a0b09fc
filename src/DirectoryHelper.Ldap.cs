using PelsaRix.Config;
using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.Net.NetworkInformation;
using System.Text;

partial class DirectoryHelper
{
    public static SearchResult FindEntry(String path, String filter, String[] propertiesToLoad)
    {
        // The path and filter go to the calling thread's buffered log, which reaches a file only
        // if LogManager flushes that thread.
        LogManager.CurrentLog.LogInfo(String.Format("DirectoryEntry.パス：{0} FILTER：{1}", path, filter));
        using (DirectoryEntry root = new DirectoryEntry(path))
        {
            using (DirectorySearcher searcher = new DirectorySearcher(root, filter))
            {
                if (propertiesToLoad != null)
                {
                    // A null list leaves PropertiesToLoad empty, and the searcher then returns
                    // every attribute it can read.
                    searcher.PropertiesToLoad.AddRange(propertiesToLoad);
                }
                // One hit is enough here; FindOne returns null when nothing matches the filter.
                searcher.SizeLimit = 1;
                return searcher.FindOne();
            }
        }
    }
    public static SearchResultCollection FindAllEntries(String path, String filter, String[] propertiesToLoad)
    {
        using (DirectoryEntry root = new DirectoryEntry(path))
        {
            using (DirectorySearcher searcher = new DirectorySearcher(root, filter))
            {
                if (propertiesToLoad != null)
                {
                    searcher.PropertiesToLoad.AddRange(propertiesToLoad);
                }
                // Unlike FindEntry there is no size limit and no logging; SearchResultCollection
                // is disposable, so the caller owns it and should dispose it.
                return searcher.FindAll();
            }
        }
    }

    public static String BuildGlobalCatalogPath(String ldapserver, bool usedn, String ldapdn)
    {
        string path = "GC://";
        if (!String.IsNullOrEmpty(ldapserver))
        {
            path += String.Format("{0}", ldapserver);
        }
        if (usedn)
        {
            if (String.Compare(ldapdn, 0, path, 0, path.Length, true) == 0)
            {
                return ldapdn;
            }
            return String.Format("{0}/{1}", path, ldapdn);
        }
        string domain = GetDomain(GetHostDomainFqdn());
        return String.Format("{0}/{1}", path, domain);
    }

    public static String BuildLdapPath(String ldapserver, bool usedn, String ldapdn)
    {
        string path = "LDAP://";
        if (!String.IsNullOrEmpty(ldapserver))
        {
            path += String.Format("{0}", ldapserver);
        }
        if (usedn)
        {
            if (String.Compare(ldapdn, 0, path, 0, path.Length, true) == 0)
            {
                return ldapdn;
            }
            return String.Format("{0}/{1}", path, ldapdn);
        }
        string domain = GetDomain(GetHostDomainFqdn());
        return String.Format("{0}/{1}", path, domain);
    }
    /// <summary>
    /// Same steps as BuildLdapPath, fed from the rule's server, name flag and root distinguished
    /// name.
    /// </summary>
    public static String GetRuleLdapPath(RouterRule rule)
    {
        string path = "LDAP://";
        if (!String.IsNullOrEmpty(rule.LdapServer))
        {
            path += String.Format("{0}", rule.LdapServer);
        }
        if (rule.IsUseDistinguishedName)
        {
            if (String.Compare(rule.LdapRootDistinguishedName, 0, path, 0, path.Length, true) == 0)
            {
                return rule.LdapRootDistinguishedName;
            }
            return String.Format("{0}/{1}", path, rule.LdapRootDistinguishedName);
        }

        string domain = GetDomain(GetHostDomainFqdn());
        return String.Format("{0}/{1}", path, domain);
    }

    static string GetHostDomainFqdn()
    {
        // This is the DNS domain the local computer is set up with; if it is empty, GetDomain
        // gives an empty name.
        return IPGlobalProperties.GetIPGlobalProperties().DomainName;
    }


    static String GetDomain(String domain)
    {
        string ret = domain;

        // Everything up to and including an '@' is dropped, so a user principal name also works.
        // The split drops empty parts, so "corp..example." and "corp.example" both give
        // "DC=corp,DC=example".
        int index = ret.IndexOf('@');
        if (index != -1)
        {
            ret = ret.Substring(index + 1);
        }
        string[] result = ret.Split(".".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);

        StringBuilder rootDse = new StringBuilder();
        for (int i = 0; i < result.Length; i++)
        {
            rootDse.Append("DC=");
            rootDse.Append(result[i]);
            if (i < result.Length - 1)
            {
                rootDse.Append(",");
            }
        }
        return rootDse.ToString();
    }
}
