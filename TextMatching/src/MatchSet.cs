#nullable enable
namespace TextMatching;

/// <summary>
/// The matches of a pattern in one input.
/// </summary>
internal class MatchSet
{
    private readonly string? input;

    private readonly System.Text.RegularExpressions.MatchCollection matches;

    public MatchSet(string? input, System.Text.RegularExpressions.MatchCollection matches)
    {
        this.input = input;
        this.matches = matches;
    }

    /// <summary>
    /// Whether the pattern matched anywhere in the input.
    /// </summary>
    public bool HasMatches()
    {
        return matches.Count > 0;
    }

    /// <summary>
    /// The input with every match replaced; the replacement may name groups as in Regex.Replace.
    /// </summary>
    public string ReplaceAll(string? replacement)
    {
        System.Text.StringBuilder result = new();
        int last = 0;
        foreach (System.Text.RegularExpressions.Match match in matches)
        {
            result.Append(input!, last, match.Index - last);
            result.Append(match.Result(replacement ?? ""));
            last = match.Index + match.Length;
        }
        result.Append(input!, last, input!.Length - last);
        return result.ToString();
    }
}
#nullable restore
