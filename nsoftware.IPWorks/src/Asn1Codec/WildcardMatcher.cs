namespace Asn1Codec
{
	/// <summary>
	/// Matches text against a pattern where '*' stands for any run of characters and '?' for one
	/// character.
	/// </summary>
	internal static class WildcardMatcher
	{
		public static bool Matches(string text, string pattern)
		{
			return Matches(text, pattern, false);
		}

		/// <summary>
		/// In host-name mode the match ignores case and '*' does not reach across a '.', so
		/// "*.example.com" matches "www.example.com" but not "a.b.example.com".
		/// </summary>
		public static bool Matches(string text, string pattern, bool hostName)
		{
			if (text == null || pattern == null)
			{
				return false;
			}
			if (hostName)
			{
				text = text.ToLowerInvariant();
				pattern = pattern.ToLowerInvariant();
			}
			return MatchFrom(text, 0, pattern, 0, hostName);
		}

		private static bool MatchFrom(string text, int t, string pattern, int p, bool hostName)
		{
			while (p < pattern.Length)
			{
				char c = pattern[p];
				if (c == '*')
				{
					// Collapse a run of stars, then try every split point the star may cover.
					while (p < pattern.Length && pattern[p] == '*')
					{
						p++;
					}
					if (p == pattern.Length)
					{
						return !hostName || text.IndexOf('.', t) < 0;
					}
					for (int k = t; k <= text.Length; k++)
					{
						if (MatchFrom(text, k, pattern, p, hostName))
						{
							return true;
						}
						if (k < text.Length && hostName && text[k] == '.')
						{
							break;
						}
					}
					return false;
				}
				if (t >= text.Length)
				{
					return false;
				}
				if (c != '?' && c != text[t])
				{
					return false;
				}
				p++;
				t++;
			}
			return t == text.Length;
		}
	}
}
