using System;
using System.Text;

namespace Support
{
	/// <summary>
	/// Converts between text and bytes in a named charset. An empty or unknown charset name falls
	/// back to UTF-8.
	/// </summary>
	internal static class TextCodec
	{
		public static Encoding GetEncoding(string charset)
		{
			if (charset == null || charset.Length == 0)
			{
				return new UTF8Encoding(false);
			}
			try
			{
				int codePage;
				if (int.TryParse(charset, out codePage))
				{
					return Encoding.GetEncoding(codePage);
				}
				return Encoding.GetEncoding(charset);
			}
			catch (ArgumentException)
			{
				return new UTF8Encoding(false);
			}
			catch (NotSupportedException)
			{
				return new UTF8Encoding(false);
			}
		}

		public static string GetString(byte[] data, string charset)
		{
			if (data == null)
			{
				return "";
			}
			return GetEncoding(charset).GetString(data);
		}

		public static byte[] GetBytes(string text, string charset)
		{
			if (text == null)
			{
				return new byte[0];
			}
			return GetEncoding(charset).GetBytes(text);
		}
	}
}
