/*
 * Holds a pattern and a flag set, runs them through the static Regex methods, and hands the
 * results to MatchCursor for walking and replacement.
 */
namespace Asn1Codec
{
using System;
using System.Text.RegularExpressions;

using Support;

partial class PatternMatcher
{
	private RegexOptions options;
	public PatternMatcher(String expr) : this(expr, OptionNone)
	{
	}

	private String pattern = "";

	public PatternMatcher(String expr, int cpRegexOptions)
	{
		/* mapping RegexpOptions */
		options = RegexOptions.None;

		// SingleLine takes precedence: when both the SingleLine and MultiLine bits are set, only
		// RegexOptions.Singleline is applied.
		if((cpRegexOptions & SingleLine) == SingleLine)
		{
			options |= RegexOptions.Singleline;
		}
		else if((cpRegexOptions & MultiLine) == MultiLine)
		{
			options |= RegexOptions.Multiline;
		}

		if((cpRegexOptions & IgnoreCase) == IgnoreCase)
		{
			options |= RegexOptions.IgnoreCase;
		}

		// Always added, so IgnoreCase matching does not depend on the current culture.
		options |= RegexOptions.CultureInvariant;
		pattern = expr;
	}

	public String GetPattern()
	{
		return pattern;
	}

	public bool IsMatch(String input)
	{
		return Regex.IsMatch(input, pattern, options);
	}

	public MatchCursor FindMatches(String input)
	{
		return new MatchCursor(input, Regex.Matches(input, pattern, options));
	}

	/// <summary>
	/// Uses no options; the replacement follows .NET substitution syntax such as $1, because
	/// MatchCursor applies it through Match.Result.
	/// </summary>
	public static String ReplacePattern(String input, String expr, String replacement)
	{
		PatternMatcher t = new PatternMatcher(expr, 0);
		MatchCursor m = t.FindMatches(input);

		if(! m.HasAnyMatch())
		{
			return input;
		}

		return m.ReplaceAllMatches(replacement);
	}

	public const int OptionNone = 0;
	public const int SingleLine = 1;
	public const int MultiLine = 2;
	public const int IgnoreCase = 4;
}
}
