using System;
using System.Collections.Generic;
using System.Linq;
using System.DirectoryServices;
using PelsaRix.Config;


/// <summary>
/// This class queries for Exchange SMTP routing connectors and their address spaces.
/// </summary>
internal class ConnectorRouteReader
{
    #region Instance Variables
    private bool _isDefaultServer;
    private bool _isUseDistinguishedName;
    private string _ldapServerName = "";
    private string _ldapAccount = "";
    private string _ldapPassword = "";
    private string _defaultBaseDN = "";
    #endregion Instance Variables

    #region Constructor

    /// <summary>
    /// Constructor, supply the ldap server name, the credentials and the base distinguished name.
    /// When isUseDistinguishedName is false, the base path is built from the local machine's domain.
    /// </summary>
    /// <param name="ldapServerName"></param>
    /// <param name="isDefaultServer"></param>
    /// <param name="credentialAccount"></param>
    /// <param name="credentialPassword"></param>
    /// <param name="isUseDistinguishedName"></param>
    /// <param name="defaultBaseDN"></param>
    public ConnectorRouteReader(string ldapServerName, bool isDefaultServer, string credentialAccount, string credentialPassword, bool isUseDistinguishedName, string defaultBaseDN)
    {
        _ldapServerName = ldapServerName;
        _isDefaultServer = isDefaultServer;

        _ldapAccount = credentialAccount;
        _ldapPassword = credentialPassword;
        _isUseDistinguishedName = isUseDistinguishedName;
        _defaultBaseDN = defaultBaseDN;
    }

    #endregion Constructor

    #region Class Methods
    /// <summary>
    /// Lists SMTP connectors below the Exchange configuration container; connectors with no cn or
    /// no routingList value are skipped.
    /// </summary>
    public RoutingEntry[] GetRoutes()
    {
        List<RoutingEntry> _connectorAdSpace = new List<RoutingEntry>();

        string LDAPBasePath = DirectoryHelper.BuildExchangeConnectorsPath(_ldapServerName, _isUseDistinguishedName, _defaultBaseDN);

        // The stored account and password are used only when _isDefaultServer is true; otherwise
        // the bind uses the process's own identity.
        DirectoryEntry rootEntry = _isDefaultServer ? new DirectoryEntry(LDAPBasePath, _ldapAccount, _ldapPassword) : new DirectoryEntry(LDAPBasePath);

        //always cleanup after soiling yourselves!
        try
        {
            //define the connector search
            DirectorySearcher _objSearcher = new DirectorySearcher(
            rootEntry,  //search root 
            "objectClass=msExchRoutingSMTPConnector",   //query for SMTP connectors and their address spaces.
            new string[] { "cn", "routingList" }, //routingList is multi valued.
            SearchScope.Subtree);//scope is everything 

            //always cleanup after soiling yourselves!
            try
            {
                //find all connectors
                using (SearchResultCollection allMatchingObjects = _objSearcher.FindAll())
                //loop through the collection 
                for (int _index = 0; _index < allMatchingObjects.Count; _index++)
                {
                    SearchResult eachMatchingObject = allMatchingObjects[_index];

                    string _expressSMTPAddress = null;
                    string _connectorDisplayName = null;
                    // Only the first routingList value is read, so a connector with several
                    // address spaces yields a single entry.
                    if (eachMatchingObject.Properties["cn"].Count > 0 && eachMatchingObject.Properties.Contains("routingList"))
                    {
                        _connectorDisplayName = eachMatchingObject.Properties["cn"][0].ToString();
                        // "smtp:@domain;100" becomes "@domain": the text after the first ':' and
                        // before the last ';'.
                        _expressSMTPAddress = ParseExpressAddress(eachMatchingObject.Properties["routingList"][0].ToString());
                        //a valid routingList value looks like "smtp:@domain;100".
                        if (!string.IsNullOrEmpty(_connectorDisplayName) && !string.IsNullOrEmpty(_expressSMTPAddress))
                        {
                            RoutingEntry _objConnectorAddressSpaces = new RoutingEntry();
                            _objConnectorAddressSpaces.Name = _connectorDisplayName;
                            _objConnectorAddressSpaces.Address = _expressSMTPAddress;
                            _connectorAdSpace.Add(_objConnectorAddressSpaces);
                        }
                    }
                }

            }
            finally
            {
                if (_objSearcher != null)
                {
                    _objSearcher.Dispose();
                }
            }
        }
        finally
        {
            if (rootEntry != null)
            {
                rootEntry.Dispose();
            }
        }

        // Returns an empty array, not null, when nothing matches.
        return _connectorAdSpace.ToArray();
    }

    private string ParseExpressAddress(string src)
    {
        if (src == null)
            return null;

        string result = src;

        // erase the SMTP id : string and the ';100' cost number string
        // in Exchange 5.5 the routingList looks like 'SMTP:@domain;1',
        // so, trim the ':' to fit in case.
        int n = result.IndexOf(':');
        if (n != -1)
        {
            result = result.Substring(n + 1);
        }
        n = result.LastIndexOf(';');
        if (n != -1)
            result = result.Substring(0, n);

        return result;
    }
    #endregion Class Methods
}
