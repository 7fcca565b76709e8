using System;
using System.Text;

namespace Asn1Codec
{
	/// <summary>RDNSequence: SEQUENCE OF RelativeDistinguishedName.</summary>
	internal class DistinguishedName : ConstructedElement
	{
		public DistinguishedName()
		{
			typeTag = 0x30;
		}

		internal Support.ObjectList Elements { get { return children; } }

		public void Add(RelativeDistinguishedName rdn)
		{
			AddChild(rdn);
		}

		public override void Encode(BerCodec codec)
		{
			BerCodec content = new BerCodec();
			for (int i = 0; i < GetChildCount(); i++)
			{
				GetChild(i).Encode(content);
			}
			content.SetOffset(typeTag);
			codec.WriteEncoded(content.BuildEncoded());
		}

		protected internal override Asn1Encoder CreateChild()
		{
			return new RelativeDistinguishedName();
		}
	}

	/// <summary>RelativeDistinguishedName: SET OF AttributeTypeAndValue.</summary>
	internal class RelativeDistinguishedName : ConstructedElement
	{
		public RelativeDistinguishedName()
		{
			typeTag = 0x31;
		}

		internal Support.ObjectList Elements { get { return children; } }

		public void Add(AttributeTypeAndValue attribute)
		{
			AddChild(attribute);
		}

		public override void Encode(BerCodec codec)
		{
			BerCodec content = new BerCodec();
			for (int i = 0; i < GetChildCount(); i++)
			{
				GetChild(i).Encode(content);
			}
			content.SetOffset(typeTag);
			codec.WriteEncoded(content.BuildEncoded());
		}

		protected internal override Asn1Encoder CreateChild()
		{
			return new AttributeTypeAndValue();
		}
	}

	/// <summary>AttributeTypeAndValue: SEQUENCE { type OBJECT IDENTIFIER, value ANY }.</summary>
	internal class AttributeTypeAndValue : Asn1Encoder
	{
		internal AlgorithmIdentifierAsn AttributeType = new AlgorithmIdentifierAsn();
		internal Asn1Encoder AttributeValue = new Asn1Encoder();

		public AttributeTypeAndValue()
		{
			typeTag = 0x30;
			AttributeValue.SetExplicit(false);
		}

		/// <summary>The value as text.</summary>
		internal new AttributeText Value { get { return new AttributeText(AttributeValue); } }

		public override void Encode(BerCodec codec)
		{
			BerCodec content = new BerCodec();
			AttributeType.Encode(content);
			AttributeValue.Encode(content);
			content.SetOffset(typeTag);
			codec.WriteEncoded(content.BuildEncoded());
		}

		protected internal override int DecodeContent(byte[] data, int offset)
		{
			offset = AttributeType.Decode(data, offset);
			if (!AttributeType.IsDecoded)
			{
				return offset;
			}
			offset = AttributeValue.Decode(data, offset);
			if (!AttributeValue.IsDecoded)
			{
				return offset;
			}
			return FinishDecode(data, offset);
		}
	}

	/// <summary>The text of a directory string value: BMPString as UTF-16BE, others as UTF-8.</summary>
	internal class AttributeText
	{
		internal string Text;

		internal AttributeText(Asn1Encoder value)
		{
			byte[] data = value == null || value.Bytes == null ? new byte[0] : value.Bytes;
			Text = value != null && value.TypeTag == 30 ? Encoding.BigEndianUnicode.GetString(data) : Encoding.UTF8.GetString(data);
		}
	}

	/// <summary>Name: CHOICE { rdnSequence RDNSequence }.</summary>
	internal class Asn1AlgorithmParameters : Asn1Encoder
	{
		internal DistinguishedName entries = new DistinguishedName();

		public Asn1AlgorithmParameters()
		{
			typeTag = 0x30;
		}

		internal DistinguishedName Entries { get { return entries; } set { entries = value; } }

		/// <summary>The first common name (2.5.4.3) attribute, or an empty one.</summary>
		internal AttributeTypeAndValue CommonName
		{
			get
			{
				for (int i = 0; i < entries.GetChildCount(); i++)
				{
					RelativeDistinguishedName rdn = (RelativeDistinguishedName)entries.GetChild(i);
					for (int j = 0; j < rdn.GetChildCount(); j++)
					{
						AttributeTypeAndValue attribute = (AttributeTypeAndValue)rdn.GetChild(j);
						if (attribute.AttributeType.Oid.Equals("2.5.4.3"))
						{
							return attribute;
						}
					}
				}
				return new AttributeTypeAndValue();
			}
		}

		public override void Encode(BerCodec codec)
		{
			entries.Encode(codec);
		}

		public override int Decode(byte[] data, int offset)
		{
			offset = entries.Decode(data, offset);
			isDecoded = entries.IsDecoded;
			headerLength = entries.headerLength;
			contentLength = entries.contentLength;
			StartOffset = entries.StartOffset;
			return offset;
		}
	}

	/// <summary>Attribute: SEQUENCE { type OBJECT IDENTIFIER, values SET OF ANY }.</summary>
	internal class Asn1Attribute : Asn1Encoder
	{
		internal AlgorithmIdentifierAsn AttributeType = new AlgorithmIdentifierAsn();
		internal AttributeValueSet AttributeValues = new AttributeValueSet();

		public Asn1Attribute()
		{
			typeTag = 0x30;
		}

		internal AttributeValueSet Values { get { return AttributeValues; } set { AttributeValues = value; } }

		public override void Encode(BerCodec codec)
		{
			BerCodec content = new BerCodec();
			AttributeType.Encode(content);
			AttributeValues.Encode(content);
			content.SetOffset(typeTag);
			codec.WriteEncoded(content.BuildEncoded());
		}

		protected internal override int DecodeContent(byte[] data, int offset)
		{
			offset = AttributeType.Decode(data, offset);
			if (!AttributeType.IsDecoded)
			{
				return offset;
			}
			offset = AttributeValues.Decode(data, offset);
			if (!AttributeValues.IsDecoded)
			{
				return offset;
			}
			return FinishDecode(data, offset);
		}
	}

	/// <summary>PKCS#12 bag attribute (friendly name, local key id).</summary>
	internal class BagAttribute : Asn1Attribute
	{
		public BagAttribute()
		{
		}

		internal AlgorithmIdentifierAsn AttributeId { get { return AttributeType; } set { AttributeType = value; } }
	}

	/// <summary>SET OF ANY: the values of an attribute. Without children the contents octets are written as set.</summary>
	internal class AttributeValueSet : ConstructedElement
	{
		public AttributeValueSet()
		{
			typeTag = 0x31;
		}

		public override void Encode(BerCodec codec)
		{
			if (GetChildCount() == 0)
			{
				codec.WriteBytesWithLength(contentBytes, typeTag);
				return;
			}
			BerCodec content = new BerCodec();
			for (int i = 0; i < GetChildCount(); i++)
			{
				GetChild(i).Encode(content);
			}
			content.SetOffset(typeTag);
			codec.WriteEncoded(content.BuildEncoded());
		}

		protected internal override Asn1Encoder CreateChild()
		{
			return new Asn1Encoder();
		}
	}

	/// <summary>SET OF Attribute (request attributes, bag attributes).</summary>
	internal class AttributeList : ConstructedElement
	{
		public AttributeList()
		{
			typeTag = 0x31;
		}

		public override void Encode(BerCodec codec)
		{
			BerCodec content = new BerCodec();
			for (int i = 0; i < GetChildCount(); i++)
			{
				GetChild(i).Encode(content);
			}
			content.SetOffset(typeTag);
			codec.WriteEncoded(content.BuildEncoded());
		}

		protected internal override Asn1Encoder CreateChild()
		{
			return new BagAttribute();
		}
	}
}
