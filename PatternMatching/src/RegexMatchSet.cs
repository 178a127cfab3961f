using System.Text.RegularExpressions;
using TextMatching;

namespace PatternMatching
{
    /// <summary>
    /// RegexPattern's name for TextMatching's MatchSet.
    /// </summary>
    class RegexMatchSet : MatchSet
    {
        public RegexMatchSet(string input, MatchCollection matches) : base(input, matches) { }
    }
}
