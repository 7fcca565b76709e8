namespace Asn1Codec
{
	/// <summary>
	/// The short name under which the certificate store code finds the matches of a pattern.
	/// </summary>
	partial class PatternMatcher
	{
		public MatchCursor FindAll(string input)
		{
			return FindMatches(input);
		}
	}
}
