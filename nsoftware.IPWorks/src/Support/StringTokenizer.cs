namespace Support
{
	/// <summary>
	/// Splits text into tokens at any of the delimiter characters; empty tokens are skipped.
	/// </summary>
	internal class StringTokenizer
	{
		private readonly string text;
		private readonly string delimiters;
		private int position;

		public StringTokenizer(string text)
			: this(text, " \t\n\r\f")
		{
		}

		public StringTokenizer(string text, string delimiters)
		{
			this.text = text ?? "";
			this.delimiters = delimiters ?? "";
		}

		private void SkipDelimiters()
		{
			while (position < text.Length && delimiters.IndexOf(text[position]) >= 0)
			{
				position++;
			}
		}

		public bool HasMoreTokens()
		{
			SkipDelimiters();
			return position < text.Length;
		}

		public string NextToken()
		{
			SkipDelimiters();
			if (position >= text.Length)
			{
				throw new System.InvalidOperationException("No more tokens.");
			}
			int start = position;
			while (position < text.Length && delimiters.IndexOf(text[position]) < 0)
			{
				position++;
			}
			return text.Substring(start, position - start);
		}

		public int CountTokens()
		{
			int saved = position;
			int count = 0;
			while (HasMoreTokens())
			{
				NextToken();
				count++;
			}
			position = saved;
			return count;
		}
	}
}
