using System;

/// <summary>
/// Wildcard matcher where '*' matches any run of characters, including none, and '?' matches
/// exactly one character.
/// </summary>
internal partial class WildcardMatcher
{
    #region Methods

    /// <summary>
    /// Matches the specified text against a wildcard pattern.
    /// </summary>
    /// <param name="m">The text.</param>
    /// <param name="p">The wildcard pattern.</param>
    /// <returns>true if match using case sensitive algorithm.</returns>
    public static bool IsMatch(string m, string p)
    {
        return Match(m, p, true);
    }

    /// <summary>
    /// Matches the specified text against a wildcard pattern.
    /// </summary>
    /// <param name="m">The text.</param>
    /// <param name="p">The wildcard pattern.</param>
    /// <returns>true if match using case INsensitive algorithm.</returns>
    public static bool IsMatchIgnoreCase(string m, string p)
    {
        return Match(m, p, false);
    }

    /// <summary>
    /// Checks whether the specified text contains the pattern.
    /// </summary>
    /// <param name="m">The text.</param>
    /// <param name="p">The wildcard pattern.</param>
    /// <returns>true if contains using case sensitive algorithm.</returns>
    public static bool ContainsText(string m, string p)
    {
        // trim leading and trailing stars
        p = p.Trim("*".ToCharArray());

        // add them back
        p = string.Format("*{0}*", p);

        return IsMatch(m, p);
    }

    /// <summary>
    /// Checks whether the specified text contains the pattern.
    /// </summary>
    /// <param name="m">The text.</param>
    /// <param name="p">The wildcard pattern.</param>
    /// <returns>true if contains using case INsensitive algorithm.</returns>
    public static bool ContainsTextIgnoreCase(string m, string p)
    {
        // trim leading and trailing stars
        p = p.Trim("*".ToCharArray());

        // add them back
        p = string.Format("*{0}*", p);

        return IsMatchIgnoreCase(m, p);
    }

    private static bool CharEquals(char m, char p, bool s)
    {
        // The invariant lower-casing runs only after an exact compare fails, so the
        // case-insensitive mode still accepts every exact match.
        return s ? m == p : (m == p || Char.ToLowerInvariant(m) == Char.ToLowerInvariant(p));
    }

    private static bool Match(string m, string p, bool s)
    {
        // A null text or a null or empty pattern never matches, even when the text is empty as
        // well.
        if (m == null || string.IsNullOrEmpty(p))
            return false;

        CharCursor pointer = p;
        CharCursor text = m;
        CharCursor starPointer = null;
        CharCursor starText = text;

        // The loop relies on the cursor returning '\0' past the end of the string, so a '\0'
        // inside the text also ends matching early.
        while (text.Current != '\0')
        {
            // A '?' in the pattern moves past one text character whatever that character is; a '*'
            // is always a wildcard, even against a '*' in the text.
            if (pointer.Current != '*' && (pointer.Current == '?' || CharEquals(pointer.Current, text.Current, s)))
            {
                text++;
                pointer++;
                continue;
            }

            if (pointer.Current == '*')
            {
                // Only the most recent star is remembered; later stars replace it, which keeps
                // backtracking to one level.
                starPointer = pointer.Clone();
                pointer++;
                starText = text;
                continue;
            }

            // With no star seen yet, the first mismatch is final.
            if (starPointer == null)
                return false;

            // retry after the last star, one character further in the text
            pointer = starPointer + 1;
            // Each retry lets the last star swallow one more character, e.g. "*b" against "aab"
            // retries from text positions 0, 1, then 2.
            starText++;
            text = starText.Clone();
        }

        // Leftover trailing stars match the empty rest of the text, so "ab*" matches "ab".
        while (pointer.Current == '*')
            pointer++;

        return pointer.Current == '\0';
    }
    #endregion
}
