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

		/// <summary>
		/// A buffer holding a copy of count bytes of the array from offset on.
		/// </summary>
		public ByteBuffer(byte[] initial, int offset, int count)
			: this(count > 0 ? count + 16 : 16)
		{
			Append(initial, offset, count);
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

		/// <summary>
		/// Makes room for at least the given number of bytes.
		/// </summary>
		public void Reserve(int capacity)
		{
			EnsureCapacity(capacity);
		}

		/// <summary>
		/// Cuts the buffer to its first count bytes and returns it.
		/// </summary>
		public ByteBuffer Truncate(int count)
		{
			if (count >= 0 && count < length)
			{
				length = count;
			}
			return this;
		}

		/// <summary>
		/// Replaces the contents with the given bytes.
		/// </summary>
		public ByteBuffer Assign(byte[] bytes)
		{
			Clear();
			return Append(bytes);
		}

		/// <summary>
		/// Replaces the contents with the text, encoded as AppendString encodes it.
		/// </summary>
		public ByteBuffer SetString(string text)
		{
			Clear();
			return AppendString(text);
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

		/// <summary>
		/// Appends the number as decimal text.
		/// </summary>
		public ByteBuffer AppendValue(long value)
		{
			return AppendString(value.ToString(System.Globalization.CultureInfo.InvariantCulture));
		}

		/// <summary>
		/// Appends text in the charset set by SetCharset; without one, as Latin-1, one byte a
		/// character.
		/// </summary>
		public ByteBuffer AppendString(string text)
		{
			if (charset.Length > 0)
			{
				return AppendText(text);
			}
			return Append(CodecUtilities.EncodeLatin1Bytes(text ?? ""));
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

		/// <summary>
		/// A copy of the bytes from start to the end.
		/// </summary>
		public byte[] GetBytesFrom(int start)
		{
			return Slice(start, length);
		}

		/// <summary>
		/// A copy of count bytes from offset on.
		/// </summary>
		public byte[] CopyRange(int offset, int count)
		{
			return Slice(offset, offset + count);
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
		/// The last index of the pattern, or -1.
		/// </summary>
		public int LastIndexOf(byte[] pattern)
		{
			if (pattern == null || pattern.Length == 0 || pattern.Length > length)
			{
				return -1;
			}
			for (int i = length - pattern.Length; i >= 0; i--)
			{
				if (RegionMatches(data, i, pattern, 0, pattern.Length))
				{
					return i;
				}
			}
			return -1;
		}

		/// <summary>
		/// The first index of the pattern, or -1.
		/// </summary>
		public int Find(byte[] pattern)
		{
			return IndexOf(data, pattern, 0, length);
		}

		/// <summary>
		/// The first index of the pattern at or after start, or -1.
		/// </summary>
		public int FindFrom(byte[] pattern, int start)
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

		public static bool StartsWith(byte[] data, byte[] prefix)
		{
			return data != null && prefix != null && RegionMatches(data, 0, prefix, 0, prefix.Length);
		}

		public static bool EndsWith(byte[] data, byte[] suffix)
		{
			return data != null && suffix != null && data.Length >= suffix.Length && RegionMatches(data, data.Length - suffix.Length, suffix, 0, suffix.Length);
		}
	}
}

/// <summary>
/// Lets callers write buffer.Length() beside the Length property.
/// </summary>
internal static class ByteBufferExtensions
{
	public static int Length(this Asn1Codec.ByteBuffer buffer)
	{
		return buffer.GetLength();
	}
}
