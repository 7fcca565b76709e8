using System.Globalization;
using System.Text;

namespace Support
{
	/// <summary>
	/// Builds text piece by piece; the append calls return the builder so they can be chained.
	/// </summary>
	internal class TextBuilder
	{
		private readonly StringBuilder text;

		public TextBuilder()
		{
			text = new StringBuilder();
		}

		public TextBuilder(string initial)
		{
			text = new StringBuilder(initial ?? "");
		}

		public TextBuilder(int capacity)
		{
			text = new StringBuilder(capacity > 0 ? capacity : 16);
		}

		public int Length
		{
			get { return text.Length; }
		}

		public TextBuilder Append(string value)
		{
			text.Append(value);
			return this;
		}

		public TextBuilder Append(char value)
		{
			text.Append(value);
			return this;
		}

		public TextBuilder Append(object value)
		{
			text.Append(value);
			return this;
		}

		public TextBuilder AppendNumber(long value)
		{
			text.Append(value.ToString(CultureInfo.InvariantCulture));
			return this;
		}

		/// <summary>
		/// Appends bytes as Latin-1 text, one character a byte.
		/// </summary>
		public TextBuilder AppendBytes(byte[] value)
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

		public char CharAt(int index)
		{
			return text[index];
		}

		public char this[int index]
		{
			get { return text[index]; }
		}

		public void SetCharAt(int index, char value)
		{
			text[index] = value;
		}

		public TextBuilder AddNumber(int value)
		{
			return AppendNumber(value);
		}

		public string Substring(int start, int count)
		{
			return text.ToString(start, count);
		}

		public void SetLength(int length)
		{
			text.Length = length;
		}

		public void SetValue(string value)
		{
			text.Length = 0;
			text.Append(value);
		}

		public string GetText()
		{
			return text.ToString();
		}

		/// <summary>
		/// The text as Latin-1 bytes.
		/// </summary>
		public byte[] ToByteArray()
		{
			byte[] bytes = new byte[text.Length];
			for (int i = 0; i < text.Length; i++)
			{
				bytes[i] = (byte) text[i];
			}
			return bytes;
		}

		public override string ToString()
		{
			return text.ToString();
		}
	}
}
