using System;
using System.Text;
using Support;

namespace Asn1Codec
{
	/// <summary>
	/// A growable byte array. The append calls return the buffer itself so they can be chained.
	/// Text is turned into bytes and back with the buffer's charset (UTF-8 unless set).
	/// </summary>
	internal class ByteBuffer
	{
		private byte[] data;
		private int length;
		private string charset = "";

		public ByteBuffer()
			: this(256)
		{
		}

		public ByteBuffer(int capacity)
		{
			data = new byte[capacity > 0 ? capacity : 16];
		}

		public ByteBuffer(byte[] initial)
			: this(initial == null ? 16 : initial.Length + 16)
		{
			Append(initial);
		}

		private void EnsureCapacity(int needed)
		{
			if (needed > data.Length)
			{
				int size = Math.Max(needed, data.Length * 2);
				byte[] grown = new byte[size];
				Buffer.BlockCopy(data, 0, grown, 0, length);
				data = grown;
			}
		}

		public int GetLength()
		{
			return length;
		}

		public int Length
		{
			get { return length; }
		}

		public void Clear()
		{
			length = 0;
		}

		public byte ByteAt(int index)
		{
			if (index < 0 || index >= length)
			{
				throw new IndexOutOfRangeException();
			}
			return data[index];
		}

		public ByteBuffer Append(byte[] bytes)
		{
			if (bytes != null)
			{
				Append(bytes, 0, bytes.Length);
			}
			return this;
		}

		public ByteBuffer Append(byte[] bytes, int offset, int count)
		{
			if (bytes == null || count <= 0)
			{
				return this;
			}
			EnsureCapacity(length + count);
			Buffer.BlockCopy(bytes, offset, data, length, count);
			length += count;
			return this;
		}

		public ByteBuffer Append(byte value)
		{
			EnsureCapacity(length + 1);
			data[length++] = value;
			return this;
		}

		public ByteBuffer AppendByte(int value)
		{
			return Append((byte) value);
		}

		public ByteBuffer WriteByte(int value)
		{
			return Append((byte) value);
		}

		public ByteBuffer AppendBytes(byte[] bytes)
		{
			return Append(bytes);
		}

		public ByteBuffer AppendRange(byte[] bytes, int offset, int count)
		{
			return Append(bytes, offset, count);
		}

		public ByteBuffer Write(byte[] bytes)
		{
			return Append(bytes);
		}

		public ByteBuffer Write(byte[] bytes, int offset, int count)
		{
			return Append(bytes, offset, count);
		}

		public ByteBuffer _PfC(byte[] bytes)
		{
			return Append(bytes);
		}

		public ByteBuffer _v6b(byte[] bytes)
		{
			return Append(bytes);
		}

		/// <summary>
		/// Appends text as Latin-1, one byte a character.
		/// </summary>
		public ByteBuffer AppendString(string text)
		{
			return Append(CodecUtilities.EncodeLatin1Bytes(text ?? ""));
		}

		public ByteBuffer _wpA(string text)
		{
			return AppendString(text);
		}

		/// <summary>
		/// Appends text in the buffer's charset.
		/// </summary>
		public ByteBuffer AppendText(string text)
		{
			return Append(TextCodec.GetBytes(text ?? "", charset));
		}

		public void SetEncoding(string charsetName)
		{
			charset = charsetName ?? "";
		}

		public byte[] ToArray()
		{
			byte[] copy = new byte[length];
			Buffer.BlockCopy(data, 0, copy, 0, length);
			return copy;
		}

		public byte[] _NBA()
		{
			return ToArray();
		}

		/// <summary>
		/// The bytes as text in the buffer's charset.
		/// </summary>
		public string ToText()
		{
			return TextCodec.GetString(ToArray(), charset);
		}

		/// <summary>
		/// The bytes as Latin-1 text.
		/// </summary>
		public string GetString()
		{
			return CodecUtilities.DecodeLatin1Bytes(ToArray());
		}

		public override string ToString()
		{
			return ToText();
		}

		/// <summary>
		/// A copy of the bytes from start up to end.
		/// </summary>
		public byte[] Slice(int start, int end)
		{
			if (start < 0)
			{
				start = 0;
			}
			if (end > length)
			{
				end = length;
			}
			int count = Math.Max(0, end - start);
			byte[] part = new byte[count];
			Buffer.BlockCopy(data, start, part, 0, count);
			return part;
		}

		/// <summary>
		/// Removes count bytes at start and returns the buffer.
		/// </summary>
		public ByteBuffer RemoveRange(int start, int count)
		{
			if (start < 0 || count <= 0 || start >= length)
			{
				return this;
			}
			if (start + count > length)
			{
				count = length - start;
			}
			Buffer.BlockCopy(data, start + count, data, start, length - start - count);
			length -= count;
			return this;
		}

		/// <summary>
		/// The first index of the pattern, or -1.
		/// </summary>
		public int _Gab(byte[] pattern)
		{
			return IndexOf(data, pattern, 0, length);
		}

		/// <summary>
		/// The first index of the pattern at or after start, or -1.
		/// </summary>
		public int _WUB(byte[] pattern, int start)
		{
			return IndexOf(data, pattern, start, length);
		}

		public static int IndexOf(byte[] data, byte[] pattern)
		{
			return IndexOf(data, pattern, 0, data.Length);
		}

		/// <summary>
		/// The first index at or after start where pattern begins and ends before end, or -1.
		/// </summary>
		public static int IndexOf(byte[] data, byte[] pattern, int start, int end)
		{
			if (data == null || pattern == null)
			{
				return -1;
			}
			if (start < 0)
			{
				start = 0;
			}
			if (end > data.Length)
			{
				end = data.Length;
			}
			for (int i = start; i + pattern.Length <= end; i++)
			{
				if (RegionMatches(data, i, pattern, 0, pattern.Length))
				{
					return i;
				}
			}
			return -1;
		}

		public static bool RegionMatches(byte[] first, int firstOffset, byte[] second, int secondOffset, int count)
		{
			if (first == null || second == null || firstOffset < 0 || secondOffset < 0 || firstOffset + count > first.Length || secondOffset + count > second.Length)
			{
				return false;
			}
			for (int i = 0; i < count; i++)
			{
				if (first[firstOffset + i] != second[secondOffset + i])
				{
					return false;
				}
			}
			return true;
		}

		public static bool AreEqual(byte[] first, byte[] second)
		{
			if (first == null || second == null)
			{
				return first == second;
			}
			return first.Length == second.Length && RegionMatches(first, 0, second, 0, first.Length);
		}

		public static bool _aOC(byte[] first, byte[] second)
		{
			return AreEqual(first, second);
		}

		public static bool StartsWith(byte[] data, byte[] prefix)
		{
			return data != null && prefix != null && RegionMatches(data, 0, prefix, 0, prefix.Length);
		}

		public static bool EndsWith(byte[] data, byte[] suffix)
		{
			return data != null && suffix != null && data.Length >= suffix.Length && RegionMatches(data, data.Length - suffix.Length, suffix, 0, suffix.Length);
		}

		public static bool _dGB(byte[] data, byte[] suffix)
		{
			return EndsWith(data, suffix);
		}

		public static bool _ahB(byte[] data, byte[] prefix)
		{
			return StartsWith(data, prefix);
		}
	}
}
