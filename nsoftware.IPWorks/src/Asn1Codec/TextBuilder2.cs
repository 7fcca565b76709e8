using System.Globalization;
using System.Text;

namespace Asn1Codec
{
	/// <summary>
	/// Editable text used by the parsers: besides appending, it can keep or drop ranges and trim.
	/// </summary>
	internal class TextBuilder2
	{
		private readonly StringBuilder text;

		public TextBuilder2()
		{
			text = new StringBuilder();
		}

		public TextBuilder2(string initial)
		{
			text = new StringBuilder(initial ?? "");
		}

		public int Length()
		{
			return text.Length;
		}

		public char CharAt(int index)
		{
			return text[index];
		}

		public void Clear()
		{
			text.Length = 0;
		}

		public TextBuilder2 Append(string value)
		{
			text.Append(value);
			return this;
		}

		public TextBuilder2 Append(char value)
		{
			text.Append(value);
			return this;
		}

		public TextBuilder2 Append(char[] value, int offset, int count)
		{
			text.Append(value, offset, count);
			return this;
		}

		/// <summary>
		/// Appends bytes as Latin-1 text, one character a byte.
		/// </summary>
		public TextBuilder2 AppendBytes(byte[] value)
		{
			if (value != null)
			{
				foreach (byte b in value)
				{
					text.Append((char) b);
				}
			}
			return this;
		}

		/// <summary>
		/// Appends bytes as lower-case hexadecimal.
		/// </summary>
		public TextBuilder2 AppendHex(byte[] value)
		{
			if (value != null)
			{
				foreach (byte b in value)
				{
					text.Append(b.ToString("x2", CultureInfo.InvariantCulture));
				}
			}
			return this;
		}

		public TextBuilder2 AppendFormat(string format, params object[] args)
		{
			text.AppendFormat(CultureInfo.InvariantCulture, format, args);
			return this;
		}

		public TextBuilder2 AppendFormatLine(string format, params object[] args)
		{
			text.AppendFormat(CultureInfo.InvariantCulture, format, args).Append("\r\n");
			return this;
		}

		public void SetText(string value)
		{
			text.Length = 0;
			text.Append(value);
		}

		/// <summary>
		/// Drops every copy of the character from the end of the text.
		/// </summary>
		public void TrimEndChar(char value)
		{
			int end = text.Length;
			while (end > 0 && text[end - 1] == value)
			{
				end--;
			}
			text.Length = end;
		}

		/// <summary>
		/// Appends the character count times.
		/// </summary>
		public TextBuilder2 AppendRepeated(int count, char value)
		{
			text.Append(value, count > 0 ? count : 0);
			return this;
		}

		public void CopyFrom(TextBuilder2 other)
		{
			SetText(other.ToString());
		}

		/// <summary>
		/// Keeps only count characters from start.
		/// </summary>
		public void Keep(int start, int count)
		{
			string kept = text.ToString(start, count);
			SetText(kept);
		}

		/// <summary>
		/// Keeps the characters from start up to end.
		/// </summary>
		public void SetRange(int start, int end)
		{
			Keep(start, end - start);
		}

		/// <summary>
		/// Drops the first count characters.
		/// </summary>
		public void RemoveStart(int count)
		{
			text.Remove(0, count);
		}

		public string SubstringFrom(int start)
		{
			return text.ToString(start, text.Length - start);
		}

		public bool EndsWith(string value)
		{
			return text.ToString().EndsWith(value, System.StringComparison.Ordinal);
		}

		public void Trim()
		{
			SetText(text.ToString().Trim());
		}

		public void TrimLeading()
		{
			SetText(text.ToString().TrimStart());
		}

		public string GetText()
		{
			return text.ToString();
		}

		/// <summary>
		/// The text as UTF-8 bytes.
		/// </summary>
		public byte[] GetBytes()
		{
			return Encoding.UTF8.GetBytes(text.ToString());
		}

		public override string ToString()
		{
			return text.ToString();
		}
	}
}
