using System;
using PatternMatching;
using TextMatching;

// Matches the pattern against the input with the flags (1 single line, 2 multi line, 4 ignore case)
// and replaces every match, through both matchers.
if (args.Length != 4)
{
  Console.WriteLine("usage: MatchExample <pattern> <flags> <input> <replacement>");
  return 1;
}

string pattern = args[0], input = args[2], replacement = args[3];
int flags = int.Parse(args[1]);

var matcher = new PatternMatcher(pattern, flags);
Console.WriteLine($"PatternMatcher: matched {matcher.IsMatch(input)}, replaced: {matcher.Match(input).ReplaceAll(replacement)}");

var regexPattern = new RegexPattern(pattern, flags);
Console.WriteLine($"RegexPattern: matched {regexPattern.IsMatch(input)}, replaced: {regexPattern.Matches(input).ReplaceAll(replacement)}");
return 0;
