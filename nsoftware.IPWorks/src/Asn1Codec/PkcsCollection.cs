using System;

namespace Asn1Codec
{
	/// <summary>
	/// PKCS#7 ContentInfo: SEQUENCE { contentType OBJECT IDENTIFIER, [0] EXPLICIT content OPTIONAL }.
	/// The content is decoded by its type: data, signedData or encryptedData.
	/// </summary>
	internal class PkcsCollection : Asn1Encoder
	{
		internal AlgorithmIdentifierAsn ContentType = new AlgorithmIdentifierAsn();
		internal Asn1Tagged Content = new Asn1Tagged();

		public PkcsCollection()
		{
			typeTag = 0x30;
		}

		internal Asn1Tagged ContentValue { get { return Content; } set { Content = value; } }

		public override void Encode(BerCodec codec)
		{
			BerCodec content = new BerCodec();
			ContentType.Encode(content);
			if (Content != null && Content.IsPresent && Content.Inner != null)
			{
				Content.Encode(content);
			}
			content.SetOffset(typeTag);
			codec.WriteEncoded(content.BuildEncoded());
		}

		protected internal override int DecodeContent(byte[] data, int offset)
		{
			offset = ContentType.Decode(data, offset);
			if (!ContentType.IsDecoded)
			{
				return offset;
			}
			if (!Content.IsDecoded && !Content.HeaderRead)
			{
				if (AtContentEnd(data, offset))
				{
					Content.IsPresent = false;
					return FinishDecode(data, offset);
				}
				if (offset >= data.Length)
				{
					return offset;
				}
			}
			offset = Content.DecodeWith(data, offset, CreateContent(ContentType.Oid));
			if (!Content.IsDecoded)
			{
				return offset;
			}
			return FinishDecode(data, offset);
		}

		private static Asn1Encoder CreateContent(string oid)
		{
			switch (oid)
			{
				case "1.2.840.113549.1.7.1":
					return new PlainBagValue();
				case "1.2.840.113549.1.7.2":
					return new SignedDataContent();
				case "1.2.840.113549.1.7.6":
					return new EncryptedDataInfo();
				default:
					Asn1Encoder any = new Asn1Encoder();
					any.SetExplicit(false);
					return any;
			}
		}
	}

	/// <summary>
	/// PKCS#7 SignedData: SEQUENCE { version, digestAlgorithms SET, encapContentInfo,
	/// [0] IMPLICIT certificates OPTIONAL, [1] IMPLICIT crls OPTIONAL, signerInfos SET }.
	/// Only the certificates are taken apart; the other fields are kept as they are.
	/// </summary>
	internal class SignedDataContent : Asn1Encoder
	{
		internal CertVersion Version = new CertVersion { DecodedValue = 1 };
		internal Asn1Encoder DigestAlgorithms = new Asn1Encoder { TypeTag = 0x31 };
		internal PkcsCollection EncapsulatedContent = new PkcsCollection();
		internal CertificateSetElement CertificateSet = new CertificateSetElement();
		internal Asn1Encoder Crls = new Asn1Encoder { TypeTag = 0xA1, IsPresent = false };
		internal Asn1Encoder SignerInfos = new Asn1Encoder { TypeTag = 0x31 };

		public SignedDataContent()
		{
			typeTag = 0x30;
		}

		internal Support.ObjectList Certificates { get { return CertificateSet.children; } }

		public override void Encode(BerCodec codec)
		{
			BerCodec content = new BerCodec();
			Version.Encode(content);
			DigestAlgorithms.Encode(content);
			EncapsulatedContent.Encode(content);
			if (CertificateSet.GetChildCount() > 0)
			{
				CertificateSet.Encode(content);
			}
			if (Crls.IsPresent)
			{
				Crls.Encode(content);
			}
			SignerInfos.Encode(content);
			content.SetOffset(typeTag);
			codec.WriteEncoded(content.BuildEncoded());
		}

		protected internal override int DecodeContent(byte[] data, int offset)
		{
			Asn1Encoder[] fields = { Version, DigestAlgorithms, EncapsulatedContent };
			foreach (Asn1Encoder field in fields)
			{
				offset = field.Decode(data, offset);
				if (!field.IsDecoded)
				{
					return offset;
				}
			}
			offset = DecodeOptional(CertificateSet, data, offset, 0xA0);
			if (CertificateSet.IsPresent && !CertificateSet.IsDecoded)
			{
				return offset;
			}
			offset = DecodeOptional(Crls, data, offset, 0xA1);
			if (Crls.IsPresent && !Crls.IsDecoded)
			{
				return offset;
			}
			offset = SignerInfos.Decode(data, offset);
			if (!SignerInfos.IsDecoded)
			{
				return offset;
			}
			return FinishDecode(data, offset);
		}
	}

	/// <summary>[0] IMPLICIT SET OF Certificate in SignedData.</summary>
	internal class CertificateSetElement : ConstructedElement
	{
		public CertificateSetElement()
		{
			typeTag = 0xA0;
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
			return new CertificateBlob();
		}
	}

	/// <summary>
	/// PKCS#12 SafeBag: SEQUENCE { bagId OBJECT IDENTIFIER, [0] EXPLICIT bagValue, bagAttributes SET OPTIONAL }.
	/// The value is decoded by bag type: keyBag, pkcs8ShroudedKeyBag or certBag.
	/// </summary>
	internal class Pkcs12Attribute : Asn1Encoder
	{
		internal AlgorithmIdentifierAsn BagId = new AlgorithmIdentifierAsn();
		internal Asn1Tagged BagValue = new Asn1Tagged();
		internal AttributeList Attributes = new AttributeList();

		public Pkcs12Attribute()
		{
			typeTag = 0x30;
		}

		internal AttributeList BagAttributes { get { return Attributes; } set { Attributes = value; } }

		public override void Encode(BerCodec codec)
		{
			BerCodec content = new BerCodec();
			BagId.Encode(content);
			BagValue.Encode(content);
			if (Attributes.IsPresent && Attributes.GetChildCount() > 0)
			{
				Attributes.Encode(content);
			}
			content.SetOffset(typeTag);
			codec.WriteEncoded(content.BuildEncoded());
		}

		protected internal override int DecodeContent(byte[] data, int offset)
		{
			offset = BagId.Decode(data, offset);
			if (!BagId.IsDecoded)
			{
				return offset;
			}
			offset = BagValue.DecodeWith(data, offset, CreateValue(BagId.Oid));
			if (!BagValue.IsDecoded)
			{
				return offset;
			}
			offset = DecodeOptional(Attributes, data, offset, 0x31);
			if (Attributes.IsPresent && !Attributes.IsDecoded)
			{
				return offset;
			}
			return FinishDecode(data, offset);
		}

		private static Asn1Encoder CreateValue(string oid)
		{
			switch (oid)
			{
				case "1.2.840.113549.1.12.10.1.1":
					return new KeyBag();
				case "1.2.840.113549.1.12.10.1.2":
					return new PrivateKeyInfo();
				case "1.2.840.113549.1.12.10.1.3":
					return new OidValue();
				default:
					Asn1Encoder any = new Asn1Encoder();
					any.SetExplicit(false);
					return any;
			}
		}
	}

	/// <summary>PKCS#12 CertBag: SEQUENCE { certId OBJECT IDENTIFIER, [0] EXPLICIT certValue }.</summary>
	internal class OidValue : Asn1Encoder
	{
		internal AlgorithmIdentifierAsn CertId = new AlgorithmIdentifierAsn();
		internal Asn1Tagged CertValue = new Asn1Tagged();

		public OidValue()
		{
			typeTag = 0x30;
		}

		internal AlgorithmIdentifierAsn CertType { get { return CertId; } set { CertId = value; } }

		public override void Encode(BerCodec codec)
		{
			BerCodec content = new BerCodec();
			CertId.Encode(content);
			CertValue.Encode(content);
			content.SetOffset(typeTag);
			codec.WriteEncoded(content.BuildEncoded());
		}

		protected internal override int DecodeContent(byte[] data, int offset)
		{
			offset = CertId.Decode(data, offset);
			if (!CertId.IsDecoded)
			{
				return offset;
			}
			Asn1Encoder value;
			if (CertId.Oid.Equals("1.2.840.113549.1.9.22.1"))
			{
				value = new BinaryValue();
			}
			else
			{
				value = new Asn1Encoder();
				value.SetExplicit(false);
			}
			offset = CertValue.DecodeWith(data, offset, value);
			if (!CertValue.IsDecoded)
			{
				return offset;
			}
			return FinishDecode(data, offset);
		}
	}

	/// <summary>PKCS#12 keyBag: an unencrypted PKCS#8 PrivateKeyInfo.</summary>
	internal class KeyBag : SignedInfoSequence
	{
		public KeyBag()
		{
		}
	}

	/// <summary>EncryptedPrivateKeyInfo: SEQUENCE { encryptionAlgorithm AlgorithmIdentifier, encryptedData OCTET STRING }.</summary>
	internal class PrivateKeyInfo : Asn1Encoder
	{
		internal AlgorithmIdentity EncryptionAlgorithm = new AlgorithmIdentity();
		internal OctetStringElement EncryptedData = new OctetStringElement();

		public PrivateKeyInfo()
		{
			typeTag = 0x30;
		}

		public override void Encode(BerCodec codec)
		{
			BerCodec content = new BerCodec();
			EncryptionAlgorithm.Encode(content);
			EncryptedData.Encode(content);
			content.SetOffset(typeTag);
			codec.WriteEncoded(content.BuildEncoded());
		}

		protected internal override int DecodeContent(byte[] data, int offset)
		{
			offset = EncryptionAlgorithm.Decode(data, offset);
			if (!EncryptionAlgorithm.IsDecoded)
			{
				return offset;
			}
			offset = EncryptedData.Decode(data, offset);
			if (!EncryptedData.IsDecoded)
			{
				return offset;
			}
			return FinishDecode(data, offset);
		}
	}

	/// <summary>PKCS#7 EncryptedData: SEQUENCE { version INTEGER, encryptedContentInfo }.</summary>
	internal class EncryptedDataInfo : Asn1Encoder
	{
		internal CertVersion DataVersion = new CertVersion();
		internal EncryptedContentData EncryptedContentInfo = new EncryptedContentData();

		public EncryptedDataInfo()
		{
			typeTag = 0x30;
		}

		internal EncryptedContentData EncryptedContent { get { return EncryptedContentInfo; } set { EncryptedContentInfo = value; } }

		public override void Encode(BerCodec codec)
		{
			BerCodec content = new BerCodec();
			DataVersion.Encode(content);
			EncryptedContentInfo.Encode(content);
			content.SetOffset(typeTag);
			codec.WriteEncoded(content.BuildEncoded());
		}

		protected internal override int DecodeContent(byte[] data, int offset)
		{
			offset = DataVersion.Decode(data, offset);
			if (!DataVersion.IsDecoded)
			{
				return offset;
			}
			offset = EncryptedContentInfo.Decode(data, offset);
			if (!EncryptedContentInfo.IsDecoded)
			{
				return offset;
			}
			return FinishDecode(data, offset);
		}
	}

	/// <summary>
	/// EncryptedContentInfo: SEQUENCE { contentType OBJECT IDENTIFIER, contentEncryptionAlgorithm,
	/// [0] IMPLICIT encryptedContent OPTIONAL }.
	/// </summary>
	internal class EncryptedContentData : Asn1Encoder
	{
		internal AlgorithmIdentifierAsn ContentTypeOid = new AlgorithmIdentifierAsn();
		internal AlgorithmIdentity EncryptionAlgorithm = new AlgorithmIdentity();
		internal ImplicitOctets EncryptedContentBytes = new ImplicitOctets();

		public EncryptedContentData()
		{
			typeTag = 0x30;
		}

		internal AlgorithmIdentity ContentEncryptionAlgorithm { get { return EncryptionAlgorithm; } set { EncryptionAlgorithm = value; } }
		internal ImplicitOctets EncryptedContent { get { return EncryptedContentBytes; } set { EncryptedContentBytes = value; } }

		public override void Encode(BerCodec codec)
		{
			BerCodec content = new BerCodec();
			ContentTypeOid.Encode(content);
			EncryptionAlgorithm.Encode(content);
			if (EncryptedContentBytes.IsPresent)
			{
				EncryptedContentBytes.Encode(content);
			}
			content.SetOffset(typeTag);
			codec.WriteEncoded(content.BuildEncoded());
		}

		protected internal override int DecodeContent(byte[] data, int offset)
		{
			offset = ContentTypeOid.Decode(data, offset);
			if (!ContentTypeOid.IsDecoded)
			{
				return offset;
			}
			offset = EncryptionAlgorithm.Decode(data, offset);
			if (!EncryptionAlgorithm.IsDecoded)
			{
				return offset;
			}
			offset = DecodeOptional(EncryptedContentBytes, data, offset, -1);
			if (EncryptedContentBytes.IsPresent && !EncryptedContentBytes.IsDecoded)
			{
				return offset;
			}
			return FinishDecode(data, offset);
		}
	}

	/// <summary>
	/// [0] IMPLICIT OCTET STRING. A constructed (BER) encoding is read as the joined contents of
	/// its segments; it is written back in the primitive form.
	/// </summary>
	internal class ImplicitOctets : Asn1Encoder
	{
		public ImplicitOctets()
		{
			typeTag = 0x80;
			SetExplicit(false);
		}

		protected internal override void Decode()
		{
			if ((typeTag & BerCodec.ConstructedFlag) != 0)
			{
				BerCodec reader = new BerCodec(contentBytes);
				System.IO.MemoryStream joined = new System.IO.MemoryStream();
				while (reader.GetPosition() < contentBytes.Length)
				{
					byte[] segment = reader.ReadValueBytes();
					joined.Write(segment, 0, segment.Length);
				}
				contentBytes = joined.ToArray();
				typeTag &= ~BerCodec.ConstructedFlag;
			}
		}
	}

	/// <summary>PKCS#5 PBEParameter / PKCS#12 pbeParams: SEQUENCE { salt OCTET STRING, iterations INTEGER }.</summary>
	internal class PbeParameters : Asn1Encoder
	{
		internal OctetStringElement Salt = new OctetStringElement();
		internal CertVersion Iterations = new CertVersion();

		public PbeParameters()
		{
			typeTag = 0x30;
		}

		public override void Encode(BerCodec codec)
		{
			BerCodec content = new BerCodec();
			Salt.Encode(content);
			Iterations.Encode(content);
			content.SetOffset(typeTag);
			codec.WriteEncoded(content.BuildEncoded());
		}

		protected internal override int DecodeContent(byte[] data, int offset)
		{
			offset = Salt.Decode(data, offset);
			if (!Salt.IsDecoded)
			{
				return offset;
			}
			offset = Iterations.Decode(data, offset);
			if (!Iterations.IsDecoded)
			{
				return offset;
			}
			return FinishDecode(data, offset);
		}
	}
}
