/*
 * Wraps .NET regular expressions: the constructor maps integer flags once to RegexOptions and
 * stores them with the pattern text, and each IsMatch or Matches call passes both to the static
 * Regex methods. The static Replace builds a flag-free pattern, collects its matches and hands
 * them to RegexMatchSet for substitution.
 */
using System.Text.RegularExpressions;

namespace PatternMatching
{
    class RegexPattern
    {
        public const int NoFlags = 0x00,
                 SingleLineFlag = 0x01,
                 MultiLineFlag = 0x02,
                 IgnoreCaseFlag = 0x04;

        RegexOptions options;
        public RegexPattern(string pattern) : this(pattern, NoFlags) { }
        private string patternText = "";
        public RegexPattern(string pattern, int flags)
        {
            options = RegexOptions.None;
            // Singleline wins over Multiline, so flags 0x03 give only Singleline, while 0x06 give
            // Multiline and IgnoreCase.
            if ((flags & SingleLineFlag) == SingleLineFlag)
            {
                options |= RegexOptions.Singleline;
            }
            else if ((flags & MultiLineFlag) == MultiLineFlag)
            {
                options |= RegexOptions.Multiline;
            }
            if ((flags & IgnoreCaseFlag) == IgnoreCaseFlag)
            {
                options |= RegexOptions.IgnoreCase;
            }
            // CultureInvariant is added whatever flags are passed.
            options |= RegexOptions.CultureInvariant;
            // The pattern is only stored here, so an invalid pattern throws when IsMatch or
            // Matches runs, not in the constructor.
            patternText = pattern;
        }

        public string GetPattern() { return patternText; }

        public bool IsMatch(string input)
        {
            return Regex.IsMatch(input, patternText, options);
        }

        public RegexMatchSet Matches(string input)
        {
            return new RegexMatchSet(input, Regex.Matches(input, patternText, options));
        }

        public static string Replace(string input, string pattern, string replacement)
        {
            RegexPattern regexPattern = new RegexPattern(pattern, NoFlags);
            RegexMatchSet matchSet = regexPattern.Matches(input);
            // Without any match the input is returned unchanged and ReplaceAll is never called.
            if (!matchSet.HasMatches())
            {
                return input;
            }
            return matchSet.ReplaceAll(replacement);
        }
    }
}
