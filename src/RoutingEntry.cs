using System;

/// <summary>
/// this class expresses an Exchange routing (SMTP) connector's name and address space and is returned by the GetRoutes method.
/// </summary>
internal class RoutingEntry
{
    #region Properties

    /// <summary>
    /// Gets or sets the connector name.
    /// </summary>
    /// <value>The connector name.</value>
    public string Name
    {
        get { return _connectorDisplayName; }
        set { _connectorDisplayName = value; }
    }

    /// <summary>
    /// Gets or sets the SMTP address space.
    /// </summary>
    /// <value>The SMTP address space.</value>
    public string Address
    {
        get { return _expressSMTPAddress; }
        set { _expressSMTPAddress = value; }
    }
    #endregion Properties

    #region Instance Variables
    private String _connectorDisplayName = "";
    private String _expressSMTPAddress = "";
    #endregion Instance Variables
}
