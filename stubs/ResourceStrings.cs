// Stand-in for the program's hidden string table. The real table is not part of this source, and
// its texts are not recovered here: every id gives string.Empty. The default rules-file path, the
// LDAP filters and attribute names, some prefixes, header names and log labels are therefore empty.

/// <summary>
/// Gives the text behind a string id; this stand-in gives string.Empty for every id.
/// </summary>
static class ResourceStrings
{
    public static string GetString(int id)
    {
        return string.Empty;
    }
}
