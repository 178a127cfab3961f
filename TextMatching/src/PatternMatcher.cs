/*
 * Wraps .NET Regex behind integer bit flags: the constructor turns the flags into RegexOptions
 * once, and each query passes the stored pattern and options to the static Regex methods. Match
 * pairs the input with its matches in a MatchSet, which the static Replace uses.
 */
#nullable disable
namespace TextMatching;

#nullable enable
internal class PatternMatcher
{
    public const int NoFlags = 0;

    public const int SingleLineFlag = 1;

    public const int MultiLineFlag = 2;

    public const int IgnoreCaseFlag = 4;

    private System.Text.RegularExpressions.RegexOptions options;

    public PatternMatcher(string? pattern)
        : this(pattern, NoFlags)
    {
    }

    private string pattern = "";

    public PatternMatcher(string? pattern, int flags)
    {
        options = System.Text.RegularExpressions.RegexOptions.None;
        // With flags 3 (SingleLineFlag plus MultiLineFlag) only Singleline is set, because
        // MultiLineFlag is checked only in the else branch.
        if ((flags & SingleLineFlag) == SingleLineFlag)
        {
            options |= System.Text.RegularExpressions.RegexOptions.Singleline;
        }
        else if ((flags & MultiLineFlag) == MultiLineFlag)
        {
            options |= System.Text.RegularExpressions.RegexOptions.Multiline;
        }
        if ((flags & IgnoreCaseFlag) == IgnoreCaseFlag)
        {
            options |= System.Text.RegularExpressions.RegexOptions.IgnoreCase;
        }
        // CultureInvariant is added whatever the flags are.
        options |= System.Text.RegularExpressions.RegexOptions.CultureInvariant;
        this.pattern = pattern!;
    }

    public string? GetPattern()
    {
        return pattern;
    }

    public bool IsMatch(string? input)
    {
        return System.Text.RegularExpressions.Regex.IsMatch(input!, pattern, options);
    }

    public MatchSet Match(string? input)
    {
        return new MatchSet(input, System.Text.RegularExpressions.Regex.Matches(input!, pattern, options));
    }

    public static string? Replace(string? input, string? pattern, string? replacement)
    {
        // NoFlags means Replace matches case-sensitively with no line options.
        PatternMatcher matcher = new(pattern, NoFlags);
        MatchSet matches = matcher.Match(input);
        // With no matches, the input is returned as it was.
        if (!matches.HasMatches())
        {
            return input;
        }
        return matches.ReplaceAll(replacement);
    }
}
#nullable restore
