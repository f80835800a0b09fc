/*
 * Pins down how WildcardMatcher matches text, where "*" takes any run of characters and "?" takes
 * exactly one. IsWildcardMatch and IsMatchIgnoreCase ignore case, while IsExactMatch and IsMatch
 * do not. The domain forms match the part of an address after its "@".
 */
using Xunit;

public class WildcardMatcherTests
{
    [Fact]
    public void StarBacktracksInBothMatchers()
    {
        // A leading star must give characters back: in "aab" against "*ab" it takes only one "a",
        // which leaves "ab" to match.
        Assert.True(WildcardMatcher.IsWildcardMatch("aab", "*ab"));
        Assert.True(WildcardMatcher.IsExactMatch("xaxab", "*a*b"));
        Assert.True(WildcardMatcher.IsMatch("aab", "*ab"));
        Assert.True(WildcardMatcher.IsMatchIgnoreCase("xaxab", "*A*B"));
        Assert.False(WildcardMatcher.IsWildcardMatch("aac", "*ab"));
        Assert.False(WildcardMatcher.IsMatch("aac", "*ab"));
        // A star in the text is still taken by a star of the pattern.
        Assert.True(WildcardMatcher.IsWildcardMatch("**urgent", "*urgent"));
        // ContainsText finds "urgent" even with stars on both sides of it in the text.
        Assert.True(WildcardMatcher.ContainsText("**urgent**", "urgent"));
    }

    [Fact]
    public void QuestionMarkTakesExactlyOneCharacter()
    {
        Assert.True(WildcardMatcher.IsWildcardMatch("abc", "a?c"));
        // "?" must consume one character, so "ac" is too short for "a?c" and "abbc" is too long.
        Assert.False(WildcardMatcher.IsWildcardMatch("ac", "a?c"));
        Assert.True(WildcardMatcher.IsMatch("abc", "a?c"));
        Assert.False(WildcardMatcher.IsMatch("abbc", "a?c"));
    }

    [Fact]
    public void CaseCountsOnlyInTheExactForms()
    {
        // The same pair of strings matches or fails only because of case.
        Assert.True(WildcardMatcher.IsWildcardMatch("Bob@Example.COM", "bob@example.com"));
        Assert.False(WildcardMatcher.IsExactMatch("Bob@Example.COM", "bob@example.com"));
        Assert.True(WildcardMatcher.IsMatchIgnoreCase("Bob@Example.COM", "bob@example.com"));
        Assert.False(WildcardMatcher.IsMatch("Bob@Example.COM", "bob@example.com"));
    }

    [Fact]
    public void TrailingStarMatchesTheEmptyRest()
    {
        // A trailing star, even a doubled one, may match nothing, but without a star any extra
        // text makes the match fail.
        Assert.True(WildcardMatcher.IsWildcardMatch("ab", "ab**"));
        Assert.True(WildcardMatcher.IsMatch("ab", "ab*"));
        Assert.False(WildcardMatcher.IsWildcardMatch("abc", "ab"));
    }

    [Fact]
    public void NullOrEmptyPatternNeverMatches()
    {
        // A null or empty pattern fails even against empty text, and null text fails even against
        // "*".
        Assert.False(WildcardMatcher.IsWildcardMatch("", ""));
        Assert.False(WildcardMatcher.IsMatch("a", null));
        Assert.False(WildcardMatcher.IsWildcardMatch(null, "*"));
    }

    [Fact]
    public void DomainMatchesTakeTheAddressEnd()
    {
        // The pattern, with or without a leading "@", must match the whole domain, so
        // "notexample.com" does not count as ending in "example.com".
        Assert.True(WildcardMatcher.IsDomainMatch("bob@example.com", "example.com"));
        Assert.True(WildcardMatcher.IsDomainMatch("bob@EXAMPLE.com", "@example.com"));
        Assert.False(WildcardMatcher.IsDomainMatch("bob@notexample.com", "example.com"));
        // The exact domain form accepts a star but compares case exactly as written.
        Assert.True(WildcardMatcher.IsExactDomainMatch("bob@example.com", "*example.com"));
        Assert.True(WildcardMatcher.IsExactDomainMatch("bob@example.com", "example.com"));
        Assert.False(WildcardMatcher.IsExactDomainMatch("bob@EXAMPLE.com", "example.com"));
    }
}
