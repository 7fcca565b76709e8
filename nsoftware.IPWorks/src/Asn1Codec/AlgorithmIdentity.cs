using System;
using System.Text;

namespace Asn1Codec
{
	/// <summary>OBJECT IDENTIFIER element; the value is the dotted text.</summary>
	internal class AlgorithmIdentifierAsn : Asn1Encoder
	{
		private string oid = "";

		public AlgorithmIdentifierAsn()
		{
			typeTag = BerCodec.ObjectIdentifierTag;
		}

		internal string Oid { get { return oid; } set { oid = value ?? ""; } }

		public override void Encode(BerCodec codec)
		{
			codec.WriteOidWithTag(oid, typeTag);
		}

		protected internal override void Decode()
		{
			oid = DecodeOid(contentBytes);
		}

		internal static string DecodeOid(byte[] content)
		{
			StringBuilder text = new StringBuilder();
			long value = 0;
			bool first = true;
			for (int i = 0; i < content.Length; i++)
			{
				if ((value & unchecked((long)0xFE00000000000000L)) != 0)
				{
					throw new MailException(BerCodec.DecodeErrorCode, "Error decoding: subidentifier too long.");
				}
				value = (value << 7) | (long)(content[i] & 0x7F);
				if ((content[i] & 0x80) != 0)
				{
					continue;
				}
				if (first)
				{
					long top = value < 80 ? value / 40 : 2;
					text.Append(top).Append('.').Append(value - top * 40);
					first = false;
				}
				else
				{
					text.Append('.').Append(value);
				}
				value = 0;
			}
			return text.ToString();
		}
	}

	/// <summary>AlgorithmIdentifier: SEQUENCE { algorithm OBJECT IDENTIFIER, parameters ANY OPTIONAL }.</summary>
	internal class AlgorithmIdentity : Asn1Encoder
	{
		internal AlgorithmIdentifierAsn algorithmOid = new AlgorithmIdentifierAsn();
		// Parameters default to NULL; callers mark them absent where the algorithm has none.
		internal Asn1Encoder parameters = new Asn1Encoder { TypeTag = BerCodec.NullTag };

		public AlgorithmIdentity()
		{
			typeTag = 0x30;
		}

		internal AlgorithmIdentifierAsn AlgorithmOid { get { return algorithmOid; } set { algorithmOid = value; } }
		internal Asn1Encoder Parameters { get { return parameters; } set { parameters = value; } }

		public override void Encode(BerCodec codec)
		{
			BerCodec content = new BerCodec();
			algorithmOid.Encode(content);
			if (parameters != null && parameters.IsPresent)
			{
				parameters.Encode(content);
			}
			content.SetOffset(typeTag);
			codec.WriteEncoded(content.BuildEncoded());
		}

		protected internal override int DecodeContent(byte[] data, int offset)
		{
			offset = algorithmOid.Decode(data, offset);
			if (!algorithmOid.IsDecoded)
			{
				return offset;
			}
			if (!parameters.IsDecoded && !parameters.HeaderRead)
			{
				if (AtContentEnd(data, offset))
				{
					parameters = new Asn1Encoder { TypeTag = BerCodec.NullTag, IsPresent = false };
					return FinishDecode(data, offset);
				}
				if (offset >= data.Length)
				{
					return offset;
				}
				// A curve or other OID parameter is kept as an OID element, anything else as bytes.
				if (PeekTag(data, offset) == BerCodec.ObjectIdentifierTag)
				{
					parameters = new AlgorithmIdentifierAsn();
				}
				else
				{
					parameters = new Asn1Encoder();
					parameters.SetExplicit(false);
				}
			}
			if (parameters.IsPresent)
			{
				offset = parameters.Decode(data, offset);
				if (!parameters.IsDecoded)
				{
					return offset;
				}
			}
			return FinishDecode(data, offset);
		}
	}

	/// <summary>INTEGER element that keeps its contents octets (big values such as key parts).</summary>
	internal class Asn1BigInteger : Asn1Encoder
	{
		public Asn1BigInteger()
		{
			typeTag = BerCodec.IntegerTag;
		}
	}

	/// <summary>INTEGER element with a small value read and written as an int.</summary>
	internal class CertVersion : Asn1Encoder
	{
		public CertVersion()
		{
			typeTag = BerCodec.IntegerTag;
			contentBytes = new byte[] { 0 };
		}

		internal int DecodedValue
		{
			get
			{
				if (contentBytes == null || contentBytes.Length == 0)
				{
					return 0;
				}
				int value = (contentBytes[0] & 0x80) != 0 ? -1 : 0;
				for (int i = 0; i < contentBytes.Length; i++)
				{
					value = (value << 8) | (contentBytes[i] & 0xFF);
				}
				return value;
			}
			set
			{
				int size = 4;
				int shifted = value;
				// Drop leading octets that only repeat the sign.
				while (size > 1 && ((shifted >> 23) == 0 || (shifted >> 23) == -1))
				{
					shifted <<= 8;
					size--;
				}
				byte[] bytes = new byte[size];
				for (int i = 0; i < size; i++)
				{
					bytes[i] = (byte)(value >> (8 * (size - 1 - i)));
				}
				contentBytes = bytes;
			}
		}
	}

	/// <summary>INTEGER element, used where the field is optional.</summary>
	internal class CertVersion2 : CertVersion
	{
		public CertVersion2()
		{
		}
	}

	/// <summary>DigestInfo: SEQUENCE { digestAlgorithm AlgorithmIdentifier, digest OCTET STRING }.</summary>
	internal class IntegerElement : Asn1Encoder
	{
		internal AlgorithmIdentity DigestAlgorithm = new AlgorithmIdentity();
		internal OctetStringElement Digest = new OctetStringElement();

		public IntegerElement()
		{
			typeTag = 0x30;
		}

		public override void Encode(BerCodec codec)
		{
			BerCodec content = new BerCodec();
			DigestAlgorithm.Encode(content);
			Digest.Encode(content);
			content.SetOffset(typeTag);
			codec.WriteEncoded(content.BuildEncoded());
		}

		protected internal override int DecodeContent(byte[] data, int offset)
		{
			offset = DigestAlgorithm.Decode(data, offset);
			if (!DigestAlgorithm.IsDecoded)
			{
				return offset;
			}
			offset = Digest.Decode(data, offset);
			if (!Digest.IsDecoded)
			{
				return offset;
			}
			return FinishDecode(data, offset);
		}
	}

	/// <summary>OCTET STRING element holding an encoded value (a certificate in a CertBag).</summary>
	internal class BinaryValue : OctetStringElement
	{
		public BinaryValue()
		{
		}
	}

	/// <summary>OCTET STRING content of a PKCS#7 data ContentInfo.</summary>
	internal class PlainBagValue : OctetStringElement
	{
		public PlainBagValue()
		{
		}
	}

	/// <summary>An element written as a complete encoding given by the caller.</summary>
	internal class ExtensionSet : Asn1Encoder
	{
		private byte[] encoded;

		public ExtensionSet()
		{
			typeTag = 0x30;
		}

		public void SetEncoded(byte[] value)
		{
			encoded = value;
		}

		public override void Encode(BerCodec codec)
		{
			if (encoded == null)
			{
				base.Encode(codec);
				return;
			}
			codec.WriteRawBytes(encoded);
		}
	}
}
