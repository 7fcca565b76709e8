using System;

namespace Asn1Codec
{
	/// <summary>
	/// Base of the ASN.1 element classes: one tag-length-value element. Decoding runs over a byte
	/// array from an offset and can resume: an element that runs out of input returns the offset it
	/// reached with IsDecoded still false, and the next call with more data goes on from there.
	/// A plain Asn1Encoder keeps its contents as bytes; the element classes override DecodeContent
	/// (or DecodeContents) and Encode for their fields.
	/// </summary>
	internal class Asn1Encoder
	{
		internal int typeTag;                 // tag to expect and to write
		internal int readTag;                // tag read from the input
		internal byte[] contentBytes = new byte[0]; // contents octets
		internal bool isDecoded;               // element fully decoded
		internal int headerLength;                 // header length (tag and length octets)
		internal int contentLength;                // contents length
		internal bool indefiniteLength;               // indefinite length
		internal int StartOffset;         // offset of the tag in the decoded input
		private bool strictTag = true;
		private bool present = true;
		private bool headerRead;
		private bool contentsHookDone;
		private int contentStart;

		public Asn1Encoder()
		{
		}

		internal int TypeTag { get { return typeTag; } set { typeTag = value; } }
		internal int ContentLength { get { return contentLength; } set { contentLength = value; } }

		internal byte[] Bytes { get { return contentBytes; } set { contentBytes = value; } }
		internal byte[] Value { get { return contentBytes; } set { contentBytes = value; } }

		internal bool IsDecoded { get { return isDecoded; } set { isDecoded = value; } }

		/// <summary>Whether an optional element is there (to be encoded, or found when decoding).</summary>
		internal bool IsPresent { get { return present; } set { present = value; } }

		public void SetPresent(bool value)
		{
			present = value;
		}

		internal bool HeaderRead { get { return headerRead; } }

		public void SetTag(int tag)
		{
			typeTag = tag;
		}

		/// <summary>With false, any tag is accepted when decoding and becomes this element's tag.</summary>
		public void SetExplicit(bool value)
		{
			strictTag = value;
		}

		public bool HasValue()
		{
			return contentBytes != null && contentBytes.Length > 0;
		}

		internal static int ByteAt(byte[] data, int index)
		{
			return data[index] & 0xFF;
		}

		/// <summary>Tag byte at the offset, or -1 at the end of the input.</summary>
		protected internal int PeekTag(byte[] data, int offset)
		{
			if (data == null || offset >= data.Length)
			{
				return -1;
			}
			return data[offset] & 0xFF;
		}

		/* Encoding */

		public virtual void Encode(BerCodec codec)
		{
			codec.WriteBytesWithLength(contentBytes, typeTag);
		}

		public byte[] Encode()
		{
			BerCodec codec = new BerCodec();
			Encode(codec);
			return codec.GetEncodedBytes();
		}

		/// <summary>The complete encoding of this element, as an element holding it in Bytes.</summary>
		public Asn1Encoder GetEncoded()
		{
			return new Asn1Encoder { Bytes = Encode() };
		}

		/* Decoding */

		/// <summary>Decodes a whole encoding; throws when it is incomplete.</summary>
		public void Decode(byte[] data)
		{
			if (data == null)
			{
				throw new MailException(BerCodec.DecodeErrorCode, "Error decoding.");
			}
			isDecoded = false;
			headerRead = false;
			contentsHookDone = false;
			Decode(data, 0);
			if (!isDecoded)
			{
				throw new MailException(BerCodec.EndOfDataCode, "No more data.");
			}
		}

		public int Parse(byte[] data, int offset)
		{
			return Decode(data, offset);
		}

		public int DecodeFrom(byte[] data, int offset)
		{
			return Decode(data, offset);
		}

		/// <summary>
		/// Decodes from the offset and returns the offset reached. IsDecoded tells whether the
		/// element is complete; if not, the call is repeated with more data from the offset returned.
		/// </summary>
		public virtual int Decode(byte[] data, int offset)
		{
			if (isDecoded)
			{
				return offset;
			}
			if (!headerRead)
			{
				int next = DecodeHeader(data, offset);
				if (next == offset)
				{
					return offset;
				}
				offset = next;
				if (!indefiniteLength && contentLength == 0)
				{
					// Nothing inside: an empty value or an empty SEQUENCE/SET.
					contentBytes = new byte[0];
					DecodeContentsOnce();
					isDecoded = true;
					return offset;
				}
			}
			return DecodeContent(data, offset);
		}

		/// <summary>Contents decoding of a structured element; by default the contents are kept as bytes.</summary>
		protected internal virtual int DecodeContent(byte[] data, int offset)
		{
			return DecodeContents(data, offset);
		}

		protected internal virtual int DecodeContents(byte[] data, int offset)
		{
			int end;
			int next;
			if (indefiniteLength)
			{
				end = FindEndOfContents(data, offset);
				if (end < 0)
				{
					return offset;
				}
				next = end + 2;
			}
			else
			{
				if (offset + contentLength > data.Length)
				{
					return offset;
				}
				end = offset + contentLength;
				next = end;
			}
			contentBytes = new byte[end - offset];
			Array.Copy(data, offset, contentBytes, 0, contentBytes.Length);
			if (indefiniteLength)
			{
				contentLength = next - offset;
			}
			DecodeContentsOnce();
			isDecoded = true;
			return next;
		}

		/// <summary>Hook run once the contents octets are in; element classes turn them into their value.</summary>
		protected internal virtual void Decode()
		{
		}

		internal void DecodeContentsOnce()
		{
			if (!contentsHookDone)
			{
				contentsHookDone = true;
				Decode();
			}
		}

		/// <summary>Whether the offset is at the end of this element's contents.</summary>
		protected internal bool AtContentEnd(byte[] data, int offset)
		{
			if (indefiniteLength)
			{
				return offset + 1 < data.Length && data[offset] == 0 && data[offset + 1] == 0;
			}
			return offset >= contentStart + contentLength;
		}

		/// <summary>
		/// Decodes an optional field of a structured element: it is there when the contents go on
		/// and the next tag is the given one (any tag when tag is negative). The caller goes on only
		/// when the field is absent or decoded.
		/// </summary>
		protected internal int DecodeOptional(Asn1Encoder field, byte[] data, int offset, int tag)
		{
			if (field.isDecoded)
			{
				return offset;
			}
			if (!field.headerRead)
			{
				if (AtContentEnd(data, offset))
				{
					field.present = false;
					return offset;
				}
				if (offset >= data.Length)
				{
					return offset;
				}
				field.present = tag < 0 || PeekTag(data, offset) == tag;
				if (!field.present)
				{
					return offset;
				}
			}
			return field.Decode(data, offset);
		}

		/// <summary>
		/// Ends a structured element once its fields are decoded: an indefinite length needs its
		/// end-of-contents octets, which are consumed.
		/// </summary>
		protected internal int FinishDecode(byte[] data, int offset)
		{
			if (indefiniteLength)
			{
				if (offset + 1 >= data.Length)
				{
					return offset;
				}
				if (data[offset] != 0 || data[offset + 1] != 0)
				{
					throw new MailException(BerCodec.DecodeErrorCode, "Error decoding.");
				}
				offset += 2;
				contentLength = offset - contentStart;
			}
			else if (offset != contentStart + contentLength)
			{
				if (offset > contentStart + contentLength)
				{
					throw new MailException(BerCodec.DecodeErrorCode, "Error decoding.");
				}
				// Fields this class does not know are skipped up to the declared end.
				if (contentStart + contentLength > data.Length)
				{
					return offset;
				}
				offset = contentStart + contentLength;
			}
			int contentEnd = indefiniteLength ? offset - 2 : offset;
			contentBytes = new byte[contentEnd - contentStart];
			Array.Copy(data, contentStart, contentBytes, 0, contentBytes.Length);
			DecodeContentsOnce();
			isDecoded = true;
			return offset;
		}

		/// <summary>Reads tag and length; returns the offset unchanged when they are not all there.</summary>
		private int DecodeHeader(byte[] data, int offset)
		{
			if (data == null || offset + 1 >= data.Length)
			{
				return offset;
			}
			int pos = offset;
			int tag = data[pos++] & 0xFF;
			if ((tag & BerCodec.TagNumberMask) == BerCodec.TagNumberMask)
			{
				throw new MailException(BerCodec.UnsupportedVersionCode, "Unsupported version.");
			}
			int lengthByte = data[pos++] & 0xFF;
			int length = 0;
			bool indefinite = false;
			if ((lengthByte & 0x80) != 0)
			{
				int count = lengthByte & 0x7F;
				if (count == 0)
				{
					indefinite = true;
				}
				else
				{
					if (count > 4)
					{
						throw new MailException(BerCodec.DecodeErrorCode, "Error decoding.");
					}
					if (pos + count > data.Length)
					{
						return offset;
					}
					for (int i = 0; i < count; i++)
					{
						length = (length << 8) | (data[pos++] & 0xFF);
					}
					if (length < 0)
					{
						throw new MailException(BerCodec.DecodeErrorCode, "Error decoding.");
					}
				}
			}
			else
			{
				length = lengthByte;
			}

			if (strictTag && tag != typeTag)
			{
				throw new MailException(Asn1ErrorCodes.TagMismatchError, "Error decoding: unexpected tag " + tag + ", expected " + typeTag + ".");
			}
			readTag = tag;
			if (!strictTag)
			{
				typeTag = tag;
			}
			StartOffset = offset;
			headerLength = pos - offset;
			indefiniteLength = indefinite;
			contentLength = length;
			contentStart = pos;
			headerRead = true;
			return pos;
		}

		/// <summary>Offset of the end-of-contents octets closing an indefinite length, or -1 if not there yet.</summary>
		private static int FindEndOfContents(byte[] data, int offset)
		{
			int pos = offset;
			while (pos + 1 < data.Length)
			{
				if (data[pos] == 0 && data[pos + 1] == 0)
				{
					return pos;
				}
				int next = SkipElement(data, pos);
				if (next < 0)
				{
					return -1;
				}
				pos = next;
			}
			return -1;
		}

		/// <summary>Offset after the element at pos, or -1 when it is not complete.</summary>
		private static int SkipElement(byte[] data, int pos)
		{
			if (pos + 1 >= data.Length)
			{
				return -1;
			}
			pos++;
			int lengthByte = data[pos++] & 0xFF;
			if ((lengthByte & 0x80) == 0)
			{
				return pos + lengthByte <= data.Length ? pos + lengthByte : -1;
			}
			int count = lengthByte & 0x7F;
			if (count == 0)
			{
				int end = FindEndOfContents(data, pos);
				return end < 0 ? -1 : end + 2;
			}
			if (count > 4 || pos + count > data.Length)
			{
				return count > 4 ? throw new MailException(BerCodec.DecodeErrorCode, "Error decoding.") : -1;
			}
			int length = 0;
			for (int i = 0; i < count; i++)
			{
				length = (length << 8) | (data[pos++] & 0xFF);
			}
			return length >= 0 && pos + length <= data.Length ? pos + length : -1;
		}
	}

	/// <summary>IsPresent() in the call form some element classes use.</summary>
	internal static class Asn1EncoderPresence
	{
		internal static bool IsPresent(this Asn1Encoder element)
		{
			return element.IsPresent;
		}
	}
}
