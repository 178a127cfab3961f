/*
 * Gives two regex wrappers, TextMatching.PatternMatcher and PatternMatching.RegexPattern, the same
 * inputs, checking how their flags combine, replace-all and the static Replace helper.
 */
using Xunit;

namespace Tests
{
    public class MatchingTests
    {
        [Fact]
        public void PatternMatcherAppliesFlagsAndReplaces()
        {
            const string input = "Cat\ncat";
            // Singleline wins over Multiline, so ^...$ cannot match a single line.
            Assert.False(new TextMatching.PatternMatcher("^cat$", TextMatching.PatternMatcher.SingleLineFlag | TextMatching.PatternMatcher.MultiLineFlag).Match(input).HasMatches());
            // With Multiline and IgnoreCase, ^cat$ matches each line, "Cat" and "cat" alike, so
            // both become "dog" and the newline stays.
            Assert.Equal("dog\ndog", new TextMatching.PatternMatcher("^cat$", TextMatching.PatternMatcher.MultiLineFlag | TextMatching.PatternMatcher.IgnoreCaseFlag).Match(input).ReplaceAll("dog"));
            // $1 inserts the captured digit, so "a1b2" becomes "a<1>b<2>".
            Assert.Equal("a<1>b<2>", TextMatching.PatternMatcher.Replace("a1b2", @"(\d)", "<$1>"));
            // Without IgnoreCase, "CAT" finds nothing, and Replace must return the very same
            // string instance, not an equal copy.
            Assert.Same(input, TextMatching.PatternMatcher.Replace(input, "CAT", "dog"));
        }

        [Fact]
        public void RegexPatternAppliesFlagsAndReplaces()
        {
            const string input = "Cat\ncat";
            Assert.False(new PatternMatching.RegexPattern("^cat$", PatternMatching.RegexPattern.SingleLineFlag | PatternMatching.RegexPattern.MultiLineFlag).Matches(input).HasMatches());
            Assert.Equal("dog\ndog", new PatternMatching.RegexPattern("^cat$", PatternMatching.RegexPattern.MultiLineFlag | PatternMatching.RegexPattern.IgnoreCaseFlag).Matches(input).ReplaceAll("dog"));
            Assert.Same(input, PatternMatching.RegexPattern.Replace(input, "CAT", "dog"));
        }
    }
}
