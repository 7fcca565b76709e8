using System.Text;

namespace Asn1Codec
{
	/// <summary>
	/// The text codec of one object (EmptyBytes.TextEncoder): the MIME header encoder with the
	/// short names its callers use. Text goes out in the encoding name and comes in through the
	/// charset; both default to UTF-8.
	/// </summary>
	internal class TextEncoder : MimeHeaderEncoder
	{
		internal byte[] GetBytes(string text)
		{
			return EncodeToBytes(text);
		}

		internal string GetString(byte[] data)
		{
			return GetStringFromBytes(data);
		}

		internal string DecodeRange(byte[] data, int offset, int length)
		{
			return DecodeBytes(data, offset, length);
		}

		internal string EncodingName()
		{
			return GetEncodingName();
		}

		internal string CharsetName()
		{
			return GetCharset();
		}

		internal void UseCharset(string charset)
		{
			SetCharset(charset);
		}

		internal void SetOutputEncoding(string encoding)
		{
			SetEncodingName(encoding);
		}

		/// <summary>
		/// The platform's default charset name.
		/// </summary>
		internal string GetDefaultCharset()
		{
			return Encoding.Default.WebName;
		}

		internal string FoldHeader(string start, string value, int lineLength)
		{
			return EncodeHeaderFolded(start, value, lineLength);
		}

		internal string DecodeHeaderText(string text)
		{
			return DecodeHeader(text);
		}
	}
}
