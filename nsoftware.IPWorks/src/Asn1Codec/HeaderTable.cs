using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Asn1Codec
{
	/// <summary>
	/// An HPACK (RFC 7541) header table: the 61 static entries followed by the dynamic entries,
	/// newest first, whose size (name and value length plus 32 each) is held under the maximum.
	/// It also holds the HPACK string coding (plain or Huffman) and integer coding.
	/// </summary>
	internal class HeaderTable
	{
		private static readonly string[] StaticTable =
		{
			":authority", "", ":method", "GET", ":method", "POST", ":path", "/", ":path", "/index.html",
			":scheme", "http", ":scheme", "https", ":status", "200", ":status", "204", ":status", "206",
			":status", "304", ":status", "400", ":status", "404", ":status", "500", "accept-charset", "",
			"accept-encoding", "gzip, deflate", "accept-language", "", "accept-ranges", "", "accept", "",
			"access-control-allow-origin", "", "age", "", "allow", "", "authorization", "", "cache-control", "",
			"content-disposition", "", "content-encoding", "", "content-language", "", "content-length", "",
			"content-location", "", "content-range", "", "content-type", "", "cookie", "", "date", "", "etag", "",
			"expect", "", "expires", "", "from", "", "host", "", "if-match", "", "if-modified-since", "",
			"if-none-match", "", "if-range", "", "if-unmodified-since", "", "last-modified", "", "link", "",
			"location", "", "max-forwards", "", "proxy-authenticate", "", "proxy-authorization", "", "range", "",
			"referer", "", "refresh", "", "retry-after", "", "server", "", "set-cookie", "",
			"strict-transport-security", "", "transfer-encoding", "", "user-agent", "", "vary", "", "via", "",
			"www-authenticate", ""
		};

		private const int StaticCount = 61;

		// Code lengths of the HPACK Huffman code (symbols 0 to 255 and 256, the end of string);
		// the code is canonical, so the codes follow from the lengths.
		private static readonly int[] HuffmanLengths =
		{
			13, 23, 28, 28, 28, 28, 28, 28, 28, 24, 30, 28, 28, 30, 28, 28,
			28, 28, 28, 28, 28, 28, 30, 28, 28, 28, 28, 28, 28, 28, 28, 28,
			6, 10, 10, 12, 13, 6, 8, 11, 10, 10, 8, 11, 8, 6, 6, 6,
			5, 5, 5, 6, 6, 6, 6, 6, 6, 6, 7, 8, 15, 6, 12, 10,
			13, 6, 7, 7, 7, 7, 7, 7, 7, 7, 7, 7, 7, 7, 7, 7,
			7, 7, 7, 7, 7, 7, 7, 7, 8, 7, 8, 13, 19, 13, 14, 6,
			15, 5, 6, 5, 6, 5, 6, 6, 6, 5, 7, 7, 6, 6, 6, 5,
			6, 7, 6, 5, 5, 6, 7, 7, 7, 7, 7, 15, 11, 14, 13, 28,
			20, 22, 20, 20, 22, 22, 22, 23, 22, 23, 23, 23, 23, 23, 24, 23,
			24, 24, 22, 23, 24, 23, 23, 23, 23, 21, 22, 23, 22, 23, 23, 24,
			22, 21, 20, 22, 22, 23, 23, 21, 23, 22, 22, 24, 21, 22, 23, 23,
			21, 21, 22, 21, 23, 22, 23, 23, 20, 22, 22, 22, 23, 22, 22, 23,
			26, 26, 20, 19, 22, 23, 22, 25, 26, 26, 26, 27, 27, 26, 24, 25,
			19, 21, 26, 27, 27, 26, 27, 24, 21, 21, 26, 26, 28, 27, 27, 27,
			20, 24, 20, 21, 22, 21, 21, 23, 22, 22, 25, 25, 24, 24, 26, 23,
			26, 27, 26, 26, 27, 27, 27, 27, 27, 28, 27, 27, 27, 27, 27, 26,
			30
		};

		private static readonly int[] HuffmanCounts = new int[31];
		private static readonly int[] HuffmanSymbols = new int[257];

		static HeaderTable()
		{
			for (int i = 0; i < 257; i++)
			{
				HuffmanCounts[HuffmanLengths[i]]++;
			}
			int[] offsets = new int[32];
			for (int len = 1; len < 31; len++)
			{
				offsets[len + 1] = offsets[len] + HuffmanCounts[len];
			}
			for (int i = 0; i < 257; i++)
			{
				HuffmanSymbols[offsets[HuffmanLengths[i]]++] = i;
			}
		}

		private readonly List<string[]> entries = new List<string[]>();
		private int size;
		private int maxSize = Http2Connection.DefaultTableSize;

		public void Clear()
		{
			entries.Clear();
			size = 0;
			maxSize = Http2Connection.DefaultTableSize;
		}

		public int Count
		{
			get { return StaticCount + entries.Count; }
		}

		public void Add(string name, string value)
		{
			entries.Insert(0, new string[] { name, value });
			size += EntrySize(name, value);
			Evict();
		}

		public void Resize(int newSize)
		{
			maxSize = newSize;
			Evict();
		}

		private static int EntrySize(string name, string value)
		{
			return Encoding.UTF8.GetByteCount(name) + Encoding.UTF8.GetByteCount(value) + 32;
		}

		private void Evict()
		{
			while (size > maxSize && entries.Count > 0)
			{
				string[] last = entries[entries.Count - 1];
				size -= EntrySize(last[0], last[1]);
				entries.RemoveAt(entries.Count - 1);
			}
		}

		/// <summary>
		/// The name (part 0) or value (part 1) of entry index, counted from 1.
		/// </summary>
		public string Get(int index, int part)
		{
			if (index >= 1 && index <= StaticCount)
			{
				return StaticTable[(index - 1) * 2 + part];
			}
			if (index > StaticCount && index <= Count)
			{
				return entries[index - StaticCount - 1][part];
			}
			throw new MailException(1, "COMPRESSION_ERROR: Header table index " + index + " is out of range.");
		}

		/// <summary>
		/// The index of an entry with this name and value; when there is none, the negated index
		/// of an entry with this name, or 0.
		/// </summary>
		public int Find(string name, string value)
		{
			int nameIndex = 0;
			for (int i = 1; i <= Count; i++)
			{
				if (Get(i, 0) == name)
				{
					if (Get(i, 1) == value)
					{
						return i;
					}
					if (nameIndex == 0)
					{
						nameIndex = -i;
					}
				}
			}
			return nameIndex;
		}

		/// <summary>
		/// Writes value with an N-bit prefix; flags fill the bits above the prefix.
		/// </summary>
		public static void WriteInteger(MemoryStream output, int value, int prefixBits, int flags)
		{
			int max = (1 << prefixBits) - 1;
			if (value < max)
			{
				output.WriteByte((byte) (flags | value));
				return;
			}
			output.WriteByte((byte) (flags | max));
			value -= max;
			while (value >= 128)
			{
				output.WriteByte((byte) (value % 128 + 128));
				value /= 128;
			}
			output.WriteByte((byte) value);
		}

		public static int ReadInteger(byte[] block, ref int pos, int end, int prefixBits)
		{
			int max = (1 << prefixBits) - 1;
			if (pos >= end)
			{
				throw new MailException(1, "COMPRESSION_ERROR: Truncated header block.");
			}
			int value = block[pos++] & max;
			if (value < max)
			{
				return value;
			}
			int shift = 0;
			int next;
			do
			{
				if (pos >= end || shift > 28)
				{
					throw new MailException(1, "COMPRESSION_ERROR: Invalid HPACK integer.");
				}
				next = block[pos++];
				value += (next & 127) << shift;
				shift += 7;
			}
			while ((next & 128) != 0);
			return value;
		}

		/// <summary>
		/// Writes a string as plain UTF-8 bytes.
		/// </summary>
		public static void WriteString(MemoryStream output, string text)
		{
			byte[] bytes = Encoding.UTF8.GetBytes(text);
			WriteInteger(output, bytes.Length, 7, 0);
			output.Write(bytes, 0, bytes.Length);
		}

		public static string ReadString(byte[] block, ref int pos, int end)
		{
			if (pos >= end)
			{
				throw new MailException(1, "COMPRESSION_ERROR: Truncated header block.");
			}
			bool huffman = (block[pos] & 128) != 0;
			int length = ReadInteger(block, ref pos, end, 7);
			if (length > end - pos)
			{
				throw new MailException(1, "COMPRESSION_ERROR: Truncated header block.");
			}
			byte[] bytes = huffman ? DecodeHuffman(block, pos, length) : Slice(block, pos, length);
			pos += length;
			return Encoding.UTF8.GetString(bytes);
		}

		private static byte[] Slice(byte[] data, int offset, int count)
		{
			byte[] part = new byte[count];
			System.Array.Copy(data, offset, part, 0, count);
			return part;
		}

		private static byte[] DecodeHuffman(byte[] data, int offset, int count)
		{
			MemoryStream output = new MemoryStream();
			int code = 0;
			int first = 0;
			int index = 0;
			int len = 0;
			for (int i = 0; i < count * 8; i++)
			{
				code |= (data[offset + i / 8] >> (7 - i % 8)) & 1;
				len++;
				int n = HuffmanCounts[len];
				if (code - first < n)
				{
					int symbol = HuffmanSymbols[index + code - first];
					if (symbol == 256)
					{
						throw new MailException(1, "COMPRESSION_ERROR: End of string code in a header string.");
					}
					output.WriteByte((byte) symbol);
					code = first = index = len = 0;
					continue;
				}
				if (len == 30)
				{
					throw new MailException(1, "COMPRESSION_ERROR: Invalid Huffman code.");
				}
				index += n;
				first = (first + n) << 1;
				code <<= 1;
			}
			// What is left must be padding: fewer than 8 bits, all ones.
			if (len > 7 || len > 0 && code >> 1 != (1 << len) - 1)
			{
				throw new MailException(1, "COMPRESSION_ERROR: Invalid Huffman padding.");
			}
			return output.ToArray();
		}
	}
}
