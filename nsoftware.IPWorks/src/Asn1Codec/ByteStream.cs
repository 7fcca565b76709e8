using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Support;

namespace Asn1Codec
{
	/// <summary>
	/// The encode/decode engine. It holds decoded and encoded data: encoding turns the decoded
	/// data into encoded data in the current format, decoding the other way. Formats (the
	/// NetcodeFormats numbers): 0 UUEncode, 1 Base64, 2 quoted-printable, 3 URL, 6 MD5, 7 SHA-1
	/// and 15 SHA-256 (encode only: the raw hash), 8 hex, 13 Base32, 14 Base64URL. Base64 and
	/// quoted-printable output is broken into CRLF lines unless line breaks are off; Base64
	/// lines are 76 characters long unless set otherwise, and a CRLF follows each full line.
	/// The streaming members move data from Input to Output for the MIME parts.
	/// </summary>
	internal class ByteStream : EmptyBytes
	{
		public const int FormatUUEncode = 0;
		public const int FormatBase64 = 1;
		public const int FormatQP = 2;
		public const int FormatUrl = 3;
		public const int FormatMD5 = 6;
		public const int FormatSHA1 = 7;
		public const int FormatHex = 8;
		public const int FormatBase32 = 13;
		public const int FormatBase64Url = 14;
		public const int FormatSHA256 = 15;
		public const int UnsupportedFormatError = 105;
		public const int InvalidDataError = 101;

		private const string Base64Chars = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789+/";
		private const string Base64UrlChars = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789-_";
		private const string Base32Chars = "ABCDEFGHIJKLMNOPQRSTUVWXYZ234567";
		private const string HexUpper = "0123456789ABCDEF";
		private const string HexLower = "0123456789abcdef";

		/// <summary>
		/// The input of the streaming members.
		/// </summary>
		public StreamAdapter Input;

		/// <summary>
		/// The output of the streaming members.
		/// </summary>
		public StreamAdapter Output;

		private int format = FormatBase64;
		private byte[] decodedData = new byte[0];
		private byte[] encodedData = new byte[0];
		private bool lastWasDecode;
		private bool lineBreaks = true;
		private int lineLength = 76;
		private bool upperHex;
		private bool modifiedUtf7;
		private readonly bool[] urlKeep = new bool[128];

		public ByteStream(object events, object owner)
			: base(owner)
		{
			for (int c = 0; c < 128; c++)
			{
				urlKeep[c] = c >= 'a' && c <= 'z' || c >= 'A' && c <= 'Z' || c >= '0' && c <= '9' || "-_.*".IndexOf((char) c) >= 0;
			}
		}

		// Format, flags and data.

		public void SetFormat(int value)
		{
			format = value;
		}

		public void SetLineBreaks(bool value)
		{
			lineBreaks = value;
		}

		/// <summary>
		/// 0 for no line breaks, any other value for CRLF line breaks.
		/// </summary>
		public void SetLineBreakMode(int value)
		{
			lineBreaks = value != 0;
		}

		public void SetLineLength(int value)
		{
			lineLength = value;
		}

		/// <summary>
		/// Upper case hex digits when true.
		/// </summary>
		public void SetUpperHex(bool value)
		{
			upperHex = value;
		}

		/// <summary>
		/// UTF-7 mailbox names in the modified form of IMAP (RFC 3501) when true.
		/// </summary>
		public void SetModifiedUtf7(bool value)
		{
			modifiedUtf7 = value;
		}

		/// <summary>
		/// Marks a character that URL encoding leaves as it is (true) or escapes (false).
		/// </summary>
		public void SetUrlKeep(char c, bool keep)
		{
			if (c < 128)
			{
				urlKeep[c] = keep;
			}
		}

		public void SetDecodedRange(byte[] data, int offset, int count)
		{
			decodedData = Slice(data, offset, count);
		}

		public void SetDecodedData(byte[] data)
		{
			decodedData = Copy(data);
		}

		/// <summary>
		/// Adds bytes to the data to encode.
		/// </summary>
		public void Write(byte[] data, int offset, int count)
		{
			byte[] joined = new byte[decodedData.Length + count];
			Array.Copy(decodedData, joined, decodedData.Length);
			Array.Copy(data, offset, joined, decodedData.Length, count);
			decodedData = joined;
		}

		public void SetEncodedRange(byte[] data, int offset, int count)
		{
			encodedData = Slice(data, offset, count);
		}

		public void SetEncodedData(byte[] data)
		{
			encodedData = Copy(data);
		}

		/// <summary>
		/// The data for the next operation in either direction: what Decode decodes and what
		/// Encode encodes.
		/// </summary>
		public void SetInput(byte[] data)
		{
			decodedData = Copy(data);
			encodedData = Copy(data);
		}

		public byte[] GetEncodedData()
		{
			return encodedData;
		}

		public byte[] GetDecodedData()
		{
			return decodedData;
		}

		/// <summary>
		/// The result of the last operation: the decoded data after Decode, the encoded data
		/// after Encode.
		/// </summary>
		public byte[] GetOutput()
		{
			return lastWasDecode ? decodedData : encodedData;
		}

		// Operations: 1 decodes, 2 encodes.

		public void PerformAction(int action)
		{
			if (action == 1)
			{
				Decode();
			}
			else
			{
				Encode();
			}
		}

		public void Encode()
		{
			encodedData = EncodeBytes(format, decodedData);
			lastWasDecode = false;
		}

		public void Decode()
		{
			decodedData = DecodeBytes(format, encodedData);
			lastWasDecode = true;
		}

		private byte[] EncodeBytes(int kind, byte[] data)
		{
			switch (kind)
			{
				case FormatUUEncode:
					return UUEncode(data);
				case FormatBase64:
					return Wrap(Base64Encode(data, Base64Chars, true), lineLength);
				case FormatQP:
					return QPEncode(data);
				case FormatUrl:
					return UrlEncode(data);
				case FormatMD5:
					using (MD5 md5 = MD5.Create())
					{
						return md5.ComputeHash(data);
					}
				case FormatSHA1:
					using (SHA1 sha1 = SHA1.Create())
					{
						return sha1.ComputeHash(data);
					}
				case FormatSHA256:
					using (SHA256 sha256 = SHA256.Create())
					{
						return sha256.ComputeHash(data);
					}
				case FormatHex:
					return Ascii(HexString(data, upperHex));
				case FormatBase32:
					return Wrap(Base32Encode(data), lineLength);
				case FormatBase64Url:
					return Wrap(Base64Encode(data, Base64UrlChars, false), lineLength);
				default:
					throw new MailException(UnsupportedFormatError, "Unsupported format " + kind + ".");
			}
		}

		private byte[] DecodeBytes(int kind, byte[] data)
		{
			switch (kind)
			{
				case FormatUUEncode:
					return UUDecode(data);
				case FormatBase64:
				case FormatBase64Url:
					return Base64Decode(data);
				case FormatQP:
					return QPDecode(data, true);
				case FormatUrl:
					return UrlDecode(data);
				case FormatHex:
					return HexDecode(data);
				case FormatBase32:
					return Base32Decode(data);
				default:
					throw new MailException(UnsupportedFormatError, "Unsupported format " + kind + " for decoding.");
			}
		}

		// Streams: read all of Input, write the result to Output.

		private byte[] ReadInput()
		{
			MemoryStream all = new MemoryStream();
			byte[] buffer = new byte[65536];
			int count;
			while ((count = Input.Read(buffer, 0, buffer.Length)) > 0)
			{
				all.Write(buffer, 0, count);
			}
			return all.ToArray();
		}

		private void WriteOutput(byte[] data)
		{
			Output.Write(data, 0, data.Length);
		}

		/// <summary>
		/// Decodes quoted-printable input; with ignoreInvalid set, a bad escape is copied as it
		/// is instead of failing.
		/// </summary>
		public void StreamQPDecode(bool ignoreInvalidEncoding)
		{
			WriteOutput(QPDecode(ReadInput(), ignoreInvalidEncoding));
		}

		public void StreamBase64Decode()
		{
			WriteOutput(Base64Decode(ReadInput()));
		}

		/// <summary>
		/// Selects UUEncode for the stream that follows.
		/// </summary>
		public void UseUUEncode()
		{
			format = FormatUUEncode;
		}

		/// <summary>
		/// Decodes the input stream in the current format.
		/// </summary>
		public void StreamDecode()
		{
			WriteOutput(DecodeBytes(format, ReadInput()));
		}

		public void StreamQPEncode()
		{
			WriteOutput(QPEncode(ReadInput()));
		}

		/// <summary>
		/// Base64 of the input stream in CRLF lines of 76 characters.
		/// </summary>
		public void StreamBase64Encode()
		{
			WriteOutput(WrapLines(Base64Encode(ReadInput(), Base64Chars, true), 76));
		}

		// Static helpers.

		/// <summary>
		/// Base64 of data on one line (singleLine) or in CRLF lines of 76 characters.
		/// </summary>
		public static byte[] Encode(byte[] data, bool singleLine)
		{
			string text = Base64Encode(data, Base64Chars, true);
			return singleLine ? Ascii(text) : WrapLines(text, 76);
		}

		public static byte[] EncodeHex(byte[] data, bool upper)
		{
			return Ascii(HexString(data, upper));
		}

		/// <summary>
		/// The byte written as two hex digits at position.
		/// </summary>
		public static byte HexToByte(byte[] data, int position)
		{
			return (byte) (HexValue(data[position]) << 4 | HexValue(data[position + 1]));
		}

		private static int HexValue(int c)
		{
			if (c >= '0' && c <= '9')
			{
				return c - '0';
			}
			if (c >= 'a' && c <= 'f')
			{
				return c - 'a' + 10;
			}
			if (c >= 'A' && c <= 'F')
			{
				return c - 'A' + 10;
			}
			throw new MailException(InvalidDataError, "Invalid hex digit '" + (char) c + "'.");
		}

		/// <summary>
		/// The Punycode (RFC 3492) form of a domain label, without the "xn--" prefix.
		/// </summary>
		public static string _slA(string label)
		{
			const int Base = 36, TMin = 1, TMax = 26, Skew = 38, Damp = 700, InitialBias = 72, InitialN = 128;
			int[] input = new int[label.Length];
			int length = 0;
			for (int i = 0; i < label.Length; i++)
			{
				input[length++] = char.IsSurrogatePair(label, i) ? char.ConvertToUtf32(label[i], label[++i]) : label[i];
			}
			StringBuilder output = new StringBuilder();
			for (int i = 0; i < length; i++)
			{
				if (input[i] < 128)
				{
					output.Append((char) input[i]);
				}
			}
			int basic = output.Length;
			int handled = basic;
			if (basic > 0)
			{
				output.Append('-');
			}
			int n = InitialN;
			int delta = 0;
			int bias = InitialBias;
			while (handled < length)
			{
				int m = int.MaxValue;
				for (int i = 0; i < length; i++)
				{
					if (input[i] >= n && input[i] < m)
					{
						m = input[i];
					}
				}
				delta += (m - n) * (handled + 1);
				n = m;
				for (int i = 0; i < length; i++)
				{
					if (input[i] < n)
					{
						delta++;
					}
					if (input[i] == n)
					{
						int q = delta;
						for (int k = Base; ; k += Base)
						{
							int t = k <= bias ? TMin : k >= bias + TMax ? TMax : k - bias;
							if (q < t)
							{
								break;
							}
							output.Append(PunycodeDigit(t + (q - t) % (Base - t)));
							q = (q - t) / (Base - t);
						}
						output.Append(PunycodeDigit(q));
						int d = handled == basic ? delta / Damp : delta / 2;
						d += d / (handled + 1);
						int shift = 0;
						while (d > (Base - TMin) * TMax / 2)
						{
							d /= Base - TMin;
							shift += Base;
						}
						bias = shift + (Base - TMin + 1) * d / (d + Skew);
						delta = 0;
						handled++;
					}
				}
				delta++;
				n++;
			}
			return output.ToString();
		}

		private static char PunycodeDigit(int d)
		{
			return (char) (d < 26 ? 'a' + d : '0' + d - 26);
		}

		// UTF-7 mailbox names.

		/// <summary>
		/// A mailbox name in UTF-7: printable ASCII as it is, other text as shifted Base64 of
		/// UTF-16. The modified form of IMAP shifts with '&amp;' and writes '/' as ','.
		/// </summary>
		public string _9Pb(string text)
		{
			char shift = modifiedUtf7 ? '&' : '+';
			StringBuilder output = new StringBuilder();
			int i = 0;
			while (i < text.Length)
			{
				char c = text[i];
				if (c >= 0x20 && c <= 0x7e)
				{
					output.Append(c);
					if (c == shift)
					{
						output.Append('-');
					}
					i++;
					continue;
				}
				int start = i;
				while (i < text.Length && (text[i] < 0x20 || text[i] > 0x7e))
				{
					i++;
				}
				string encoded = Base64Encode(Encoding.BigEndianUnicode.GetBytes(text.Substring(start, i - start)), Base64Chars, false);
				output.Append(shift).Append(modifiedUtf7 ? encoded.Replace('/', ',') : encoded).Append('-');
			}
			return output.ToString();
		}

		public string _YT(string text)
		{
			char shift = modifiedUtf7 ? '&' : '+';
			StringBuilder output = new StringBuilder();
			int i = 0;
			while (i < text.Length)
			{
				char c = text[i++];
				if (c != shift)
				{
					output.Append(c);
					continue;
				}
				int end = text.IndexOf('-', i);
				if (end < 0)
				{
					throw new IOException("Unterminated UTF-7 sequence in \"" + text + "\".");
				}
				if (end == i)
				{
					output.Append(shift);
				}
				else
				{
					string encoded = text.Substring(i, end - i);
					byte[] utf16 = Base64Decode(Ascii(modifiedUtf7 ? encoded.Replace(',', '/') : encoded));
					output.Append(Encoding.BigEndianUnicode.GetString(utf16));
				}
				i = end + 1;
			}
			return output.ToString();
		}

		// The codings.

		private static byte[] Copy(byte[] data)
		{
			return data == null ? new byte[0] : (byte[]) data.Clone();
		}

		private static byte[] Slice(byte[] data, int offset, int count)
		{
			byte[] part = new byte[count];
			Array.Copy(data, offset, part, 0, count);
			return part;
		}

		private static byte[] Ascii(string text)
		{
			return Encoding.ASCII.GetBytes(text);
		}

		private byte[] Wrap(string text, int length)
		{
			return lineBreaks ? WrapLines(text, length) : Ascii(text);
		}

		/// <summary>
		/// The text in lines of length characters: a CRLF follows each full line, so text that
		/// fits on one line comes back as it is.
		/// </summary>
		private static byte[] WrapLines(string text, int length)
		{
			if (length <= 0)
			{
				return Ascii(text);
			}
			StringBuilder output = new StringBuilder(text.Length + text.Length / length * 2);
			for (int i = 0; i < text.Length; i += length)
			{
				int n = Math.Min(length, text.Length - i);
				output.Append(text, i, n);
				if (n == length)
				{
					output.Append("\r\n");
				}
			}
			return Ascii(output.ToString());
		}

		private static string Base64Encode(byte[] data, string alphabet, bool pad)
		{
			StringBuilder output = new StringBuilder((data.Length + 2) / 3 * 4);
			for (int i = 0; i < data.Length; i += 3)
			{
				int n = data.Length - i;
				int v = data[i] << 16 | (n > 1 ? data[i + 1] << 8 : 0) | (n > 2 ? data[i + 2] : 0);
				output.Append(alphabet[v >> 18 & 63]).Append(alphabet[v >> 12 & 63]);
				if (n > 1)
				{
					output.Append(alphabet[v >> 6 & 63]);
				}
				else if (pad)
				{
					output.Append('=');
				}
				if (n > 2)
				{
					output.Append(alphabet[v & 63]);
				}
				else if (pad)
				{
					output.Append('=');
				}
			}
			return output.ToString();
		}

		/// <summary>
		/// Decodes Base64 or Base64URL; line breaks, other characters and the padding are
		/// skipped.
		/// </summary>
		private static byte[] Base64Decode(byte[] data)
		{
			MemoryStream output = new MemoryStream(data.Length * 3 / 4);
			int bits = 0;
			int count = 0;
			foreach (byte b in data)
			{
				int v;
				if (b >= 'A' && b <= 'Z')
				{
					v = b - 'A';
				}
				else if (b >= 'a' && b <= 'z')
				{
					v = b - 'a' + 26;
				}
				else if (b >= '0' && b <= '9')
				{
					v = b - '0' + 52;
				}
				else if (b == '+' || b == '-')
				{
					v = 62;
				}
				else if (b == '/' || b == '_')
				{
					v = 63;
				}
				else
				{
					continue;
				}
				bits = bits << 6 | v;
				count += 6;
				if (count >= 8)
				{
					count -= 8;
					output.WriteByte((byte) (bits >> count));
				}
			}
			return output.ToArray();
		}

		private static string Base32Encode(byte[] data)
		{
			StringBuilder output = new StringBuilder((data.Length + 4) / 5 * 8);
			int bits = 0;
			int count = 0;
			foreach (byte b in data)
			{
				bits = bits << 8 | b;
				count += 8;
				while (count >= 5)
				{
					count -= 5;
					output.Append(Base32Chars[bits >> count & 31]);
				}
			}
			if (count > 0)
			{
				output.Append(Base32Chars[bits << (5 - count) & 31]);
			}
			while (output.Length % 8 != 0)
			{
				output.Append('=');
			}
			return output.ToString();
		}

		private static byte[] Base32Decode(byte[] data)
		{
			MemoryStream output = new MemoryStream();
			int bits = 0;
			int count = 0;
			foreach (byte b in data)
			{
				int v = Base32Chars.IndexOf(char.ToUpperInvariant((char) b));
				if (v < 0)
				{
					continue;
				}
				bits = bits << 5 | v;
				count += 5;
				if (count >= 8)
				{
					count -= 8;
					output.WriteByte((byte) (bits >> count));
				}
			}
			return output.ToArray();
		}

		private static string HexString(byte[] data, bool upper)
		{
			string digits = upper ? HexUpper : HexLower;
			StringBuilder output = new StringBuilder(data.Length * 2);
			foreach (byte b in data)
			{
				output.Append(digits[b >> 4]).Append(digits[b & 15]);
			}
			return output.ToString();
		}

		/// <summary>
		/// Decodes pairs of hex digits; white space between them is skipped.
		/// </summary>
		private static byte[] HexDecode(byte[] data)
		{
			MemoryStream output = new MemoryStream(data.Length / 2);
			int high = -1;
			foreach (byte b in data)
			{
				if (b == ' ' || b == '\t' || b == '\r' || b == '\n')
				{
					continue;
				}
				int v = HexValue(b);
				if (high < 0)
				{
					high = v;
				}
				else
				{
					output.WriteByte((byte) (high << 4 | v));
					high = -1;
				}
			}
			return output.ToArray();
		}

		/// <summary>
		/// Quoted-printable (RFC 2045): "=XX" for '=', control and 8-bit bytes and for white space
		/// at a line end; CRLF stays a line break; lines over 76 characters get a soft break.
		/// </summary>
		private byte[] QPEncode(byte[] data)
		{
			StringBuilder output = new StringBuilder(data.Length * 3 / 2);
			int column = 0;
			for (int i = 0; i < data.Length; i++)
			{
				byte b = data[i];
				if (b == '\r' && i + 1 < data.Length && data[i + 1] == '\n')
				{
					output.Append("\r\n");
					column = 0;
					i++;
					continue;
				}
				bool atLineEnd = i + 1 == data.Length || data[i + 1] == '\r';
				string piece = b >= 33 && b <= 126 && b != '=' || (b == ' ' || b == '\t') && !atLineEnd
					? ((char) b).ToString()
					: "=" + HexUpper[b >> 4] + HexUpper[b & 15];
				if (lineBreaks && column + piece.Length > 75)
				{
					output.Append("=\r\n");
					column = 0;
				}
				output.Append(piece);
				column += piece.Length;
			}
			return Ascii(output.ToString());
		}

		private static byte[] QPDecode(byte[] data, bool ignoreInvalidEscapes)
		{
			MemoryStream output = new MemoryStream(data.Length);
			for (int i = 0; i < data.Length; i++)
			{
				byte b = data[i];
				if (b != '=')
				{
					output.WriteByte(b);
					continue;
				}
				int j = i + 1;
				while (j < data.Length && (data[j] == ' ' || data[j] == '\t'))
				{
					j++;
				}
				if (j == data.Length || data[j] == '\r' || data[j] == '\n')
				{
					// A soft line break.
					if (j < data.Length && data[j] == '\r')
					{
						j++;
					}
					if (j < data.Length && data[j] == '\n')
					{
						j++;
					}
					i = j - 1;
					continue;
				}
				if (i + 2 < data.Length && IsHex(data[i + 1]) && IsHex(data[i + 2]))
				{
					output.WriteByte(HexToByte(data, i + 1));
					i += 2;
					continue;
				}
				if (!ignoreInvalidEscapes)
				{
					throw new MailException(InvalidDataError, "Invalid quoted-printable escape.");
				}
				output.WriteByte(b);
			}
			return output.ToArray();
		}

		private static bool IsHex(byte b)
		{
			return b >= '0' && b <= '9' || b >= 'a' && b <= 'f' || b >= 'A' && b <= 'F';
		}

		/// <summary>
		/// URL encoding: the kept characters as they are, space as '+', any other byte as
		/// "%XX".
		/// </summary>
		private byte[] UrlEncode(byte[] data)
		{
			StringBuilder output = new StringBuilder(data.Length * 3 / 2);
			foreach (byte b in data)
			{
				if (b < 128 && urlKeep[b])
				{
					output.Append((char) b);
				}
				else if (b == ' ')
				{
					output.Append('+');
				}
				else
				{
					output.Append('%').Append(HexUpper[b >> 4]).Append(HexUpper[b & 15]);
				}
			}
			return Ascii(output.ToString());
		}

		private static byte[] UrlDecode(byte[] data)
		{
			MemoryStream output = new MemoryStream(data.Length);
			for (int i = 0; i < data.Length; i++)
			{
				byte b = data[i];
				if (b == '+')
				{
					output.WriteByte((byte) ' ');
				}
				else if (b == '%' && i + 2 < data.Length && IsHex(data[i + 1]) && IsHex(data[i + 2]))
				{
					output.WriteByte(HexToByte(data, i + 1));
					i += 2;
				}
				else
				{
					output.WriteByte(b);
				}
			}
			return output.ToArray();
		}

		/// <summary>
		/// UUEncode: a "begin 644 data" line, lines of up to 45 bytes, each led by its length
		/// character, a "`" line and "end".
		/// </summary>
		private static byte[] UUEncode(byte[] data)
		{
			StringBuilder output = new StringBuilder("begin 644 data\r\n");
			for (int i = 0; i < data.Length; i += 45)
			{
				int n = Math.Min(45, data.Length - i);
				output.Append(UUChar(n));
				for (int j = 0; j < n; j += 3)
				{
					int b0 = data[i + j];
					int b1 = j + 1 < n ? data[i + j + 1] : 0;
					int b2 = j + 2 < n ? data[i + j + 2] : 0;
					output.Append(UUChar(b0 >> 2)).Append(UUChar((b0 << 4 | b1 >> 4) & 63)).Append(UUChar((b1 << 2 | b2 >> 6) & 63)).Append(UUChar(b2 & 63));
				}
				output.Append("\r\n");
			}
			output.Append("`\r\nend\r\n");
			return Ascii(output.ToString());
		}

		private static char UUChar(int value)
		{
			return value == 0 ? '`' : (char) (value + 32);
		}

		private static byte[] UUDecode(byte[] data)
		{
			string[] lines = Encoding.GetEncoding(28591).GetString(data).Replace("\r", "").Split('\n');
			MemoryStream output = new MemoryStream();
			int first = 0;
			while (first < lines.Length && !lines[first].StartsWith("begin ", StringComparison.Ordinal))
			{
				first++;
			}
			first = first < lines.Length ? first + 1 : 0;
			for (int l = first; l < lines.Length; l++)
			{
				string line = lines[l];
				if (line == "end" || line.Length == 0)
				{
					if (line == "end")
					{
						break;
					}
					continue;
				}
				int n = (line[0] - 32) & 63;
				int written = 0;
				for (int j = 1; written < n && j + 3 < line.Length + 1; j += 4)
				{
					int c0 = UUValue(line, j);
					int c1 = UUValue(line, j + 1);
					int c2 = UUValue(line, j + 2);
					int c3 = UUValue(line, j + 3);
					int[] bytes = { c0 << 2 | c1 >> 4, (c1 << 4 | c2 >> 2) & 255, (c2 << 6 | c3) & 255 };
					for (int k = 0; k < 3 && written < n; k++, written++)
					{
						output.WriteByte((byte) bytes[k]);
					}
				}
			}
			return output.ToArray();
		}

		private static int UUValue(string line, int index)
		{
			return index < line.Length ? (line[index] - 32) & 63 : 0;
		}
	}
}
