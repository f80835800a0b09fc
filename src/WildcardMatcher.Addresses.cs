/*
 * Matches addresses against patterns where '*' stands for any run of characters and '?' for
 * exactly one, with or without case. Every public method ends in MatchWithWildCard. It walks text
 * and pattern together and, on a mismatch, backs up to the latest '*' and lets it take one more
 * character. The domain helpers turn a domain into a pattern that matches any address ending in
 * it.
 */
using System;

/// <summary>
/// アドレスのパターンマッチングを行う
/// </summary>
partial class WildcardMatcher
{
    /// <summary>
    /// ワイルドカードでマッチングする(アスタリスク * クエスチョン ?)。大文字小文字を区別
    /// </summary>
    /// <param name="target"></param>
    /// <param name="pattern"></param>
    /// <returns></returns>
    public static bool IsExactMatch(String target, String pattern)
    {
        return WildcardMatcher.MatchWithWildCard(target, pattern, true);
    }

    /// <summary>
    /// ワイルドカードでマッチングする(アスタリスク * クエスチョン ?)。大文字小文字を無視
    /// </summary>
    /// <param name="target"></param>
    /// <param name="pattern"></param>
    /// <returns></returns>
    public static bool IsWildcardMatch(String target, String pattern)
    {
        return WildcardMatcher.MatchWithWildCard(target, pattern, false);
    }

    public static bool IsExactDomainMatch(String smtpAddress, String pattern)
    {
        // Stars are trimmed from both ends and one put in front: "example.com*" becomes
        // "*example.com", and "*.example.com" stays as it is; case must match.
        pattern = pattern.Trim('*');
        pattern = String.Format("*{0}", pattern);
        return IsExactMatch(smtpAddress, pattern);
    }

    public static bool IsDomainMatch(String smtpAddress, String pattern)
    {
        pattern = pattern.Trim('@');
        pattern = String.Format("*@{0}", pattern);
        return IsWildcardMatch(smtpAddress, pattern);
    }

    static bool IsEqual(char target, char regexp, bool matchCase)
    {
        if (matchCase)
        {
            if (target == regexp)
            {
                return true;
            }
        }
        else
        {
            if (target == regexp ||
                Char.ToLowerInvariant(target) == Char.ToLowerInvariant(regexp))
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// ワイルドカードで検索を行う
    /// </summary>
    /// <param name="target"></param>
    /// <param name="pattern"></param>
    /// <param name="matchCase"></param>
    /// <returns></returns>
    private static bool MatchWithWildCard(String target, String pattern, bool matchCase)
    {
        // A null text or empty pattern never matches; an empty text matches only a pattern made
        // wholly of stars.
        if (target == null || String.IsNullOrEmpty(pattern))
        {
            return false;
        }

        CharCursor pattern_p = pattern;
        CharCursor str_p = target;

        CharCursor pattern_next = null;
        CharCursor str_next = str_p;
        while (str_p.Current != 0)
        {
            // The loop treats a Current of 0 as the end of the text. Tracing "a*c" on "abc": a
            // matches, the star is remembered, b fails against c, the star then takes b, matching
            // resumes after the star, c matches, and the text ends.
            if (pattern_p.Current != '*' && (pattern_p.Current == '?' ||
                IsEqual(pattern_p.Current, str_p.Current, matchCase)))
            {
                ++str_p;
                ++pattern_p;
                continue;
            }
            else if (pattern_p.Current == '*')
            {
                pattern_next = pattern_p.Clone();
                ++pattern_p;
                str_next = str_p;
                continue;
            }
            else if (pattern_next != null)
            {
                // Back up: the pattern restarts just after the remembered star and the text one
                // character further than the last retry.
                pattern_p = pattern_next + 1;
                ++str_next;
                str_p = str_next.Clone();
                continue;
            }
            else
            {
                return false;
            }
        }

        // Trailing stars can match nothing, so reaching the pattern's end after skipping them
        // means a full match.
        for (; pattern_p.Current == '*'; ++pattern_p) ;

        return (pattern_p.Current == '\0');
    }
}
