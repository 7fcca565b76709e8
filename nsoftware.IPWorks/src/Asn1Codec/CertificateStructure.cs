using System;

namespace Asn1Codec
{
	/// <summary>Certificate: SEQUENCE { tbsCertificate, signatureAlgorithm, signatureValue BIT STRING }.</summary>
	internal class CertificateStructure : Asn1Encoder
	{
		internal TbsCertificateInfo tbsCertificate = new TbsCertificateInfo();
		internal AlgorithmIdentity signatureAlgorithm = new AlgorithmIdentity();
		internal BitStringElement signatureValue = new BitStringElement();

		public CertificateStructure()
		{
			typeTag = 0x30;
		}

		internal TbsCertificateInfo TbsCertificate { get { return tbsCertificate; } set { tbsCertificate = value; } }
		internal AlgorithmIdentity SignatureAlgorithm { get { return signatureAlgorithm; } set { signatureAlgorithm = value; } }
		internal BitStringElement SignatureValue { get { return signatureValue; } set { signatureValue = value; } }

		public override void Encode(BerCodec codec)
		{
			BerCodec content = new BerCodec();
			tbsCertificate.Encode(content);
			signatureAlgorithm.Encode(content);
			signatureValue.Encode(content);
			content.SetOffset(typeTag);
			codec.WriteEncoded(content.BuildEncoded());
		}

		protected internal override int DecodeContent(byte[] data, int offset)
		{
			offset = tbsCertificate.Decode(data, offset);
			if (!tbsCertificate.IsDecoded)
			{
				return offset;
			}
			offset = signatureAlgorithm.Decode(data, offset);
			if (!signatureAlgorithm.IsDecoded)
			{
				return offset;
			}
			offset = signatureValue.Decode(data, offset);
			if (!signatureValue.IsDecoded)
			{
				return offset;
			}
			return FinishDecode(data, offset);
		}
	}

	/// <summary>
	/// TBSCertificate: SEQUENCE { [0] version OPTIONAL, serialNumber, signature, issuer, validity,
	/// subject, subjectPublicKeyInfo, [1] issuerUniqueID OPTIONAL, [2] subjectUniqueID OPTIONAL,
	/// [3] extensions OPTIONAL }. The extensions are kept as the contents octets of [3].
	/// </summary>
	internal class TbsCertificateInfo : Asn1Encoder
	{
		internal VersionHolder versionHolder = new VersionHolder();
		internal Asn1BigInteger serialNumber = new Asn1BigInteger();
		internal AlgorithmIdentity signature = new AlgorithmIdentity();
		internal Asn1AlgorithmParameters issuer = new Asn1AlgorithmParameters();
		internal ValidityPeriod validity = new ValidityPeriod();
		internal Asn1AlgorithmParameters subject = new Asn1AlgorithmParameters();
		internal PublicKeyInfo2 subjectPublicKeyInfo = new PublicKeyInfo2();
		internal Asn1Encoder IssuerUniqueId = new Asn1Encoder { TypeTag = 0x81, IsPresent = false };
		internal Asn1Encoder SubjectUniqueId = new Asn1Encoder { TypeTag = 0x82, IsPresent = false };
		internal Asn1Encoder extensions = new Asn1Encoder { TypeTag = 0xA3, IsPresent = false };

		public TbsCertificateInfo()
		{
			typeTag = 0x30;
		}

		internal VersionHolder VersionHolder { get { return versionHolder; } set { versionHolder = value; } }
		internal Asn1BigInteger SerialNumber { get { return serialNumber; } set { serialNumber = value; } }
		internal AlgorithmIdentity Signature { get { return signature; } set { signature = value; } }
		internal Asn1AlgorithmParameters Issuer { get { return issuer; } set { issuer = value; } }
		internal ValidityPeriod Validity { get { return validity; } set { validity = value; } }
		internal Asn1AlgorithmParameters Subject { get { return subject; } set { subject = value; } }
		internal PublicKeyInfo2 SubjectPublicKeyInfo { get { return subjectPublicKeyInfo; } set { subjectPublicKeyInfo = value; } }
		internal Asn1Encoder Extensions { get { return extensions; } set { extensions = value; } }

		public override void Encode(BerCodec codec)
		{
			BerCodec content = new BerCodec();
			if (versionHolder.IsPresent)
			{
				versionHolder.Encode(content);
			}
			serialNumber.Encode(content);
			signature.Encode(content);
			issuer.Encode(content);
			validity.Encode(content);
			subject.Encode(content);
			subjectPublicKeyInfo.Encode(content);
			if (IssuerUniqueId.IsPresent)
			{
				IssuerUniqueId.Encode(content);
			}
			if (SubjectUniqueId.IsPresent)
			{
				SubjectUniqueId.Encode(content);
			}
			if (extensions.IsPresent)
			{
				extensions.Encode(content);
			}
			content.SetOffset(typeTag);
			codec.WriteEncoded(content.BuildEncoded());
		}

		protected internal override int DecodeContent(byte[] data, int offset)
		{
			offset = DecodeOptional(versionHolder, data, offset, 0xA0);
			if (versionHolder.IsPresent && !versionHolder.IsDecoded)
			{
				return offset;
			}
			Asn1Encoder[] fields = { serialNumber, signature, issuer, validity, subject, subjectPublicKeyInfo };
			foreach (Asn1Encoder field in fields)
			{
				offset = field.Decode(data, offset);
				if (!field.IsDecoded)
				{
					return offset;
				}
			}
			Asn1Encoder[] optional = { IssuerUniqueId, SubjectUniqueId, extensions };
			foreach (Asn1Encoder field in optional)
			{
				offset = DecodeOptional(field, data, offset, field.TypeTag);
				if (field.IsPresent && !field.IsDecoded)
				{
					return offset;
				}
			}
			return FinishDecode(data, offset);
		}
	}

	/// <summary>Validity: SEQUENCE { notBefore Time, notAfter Time }.</summary>
	internal class ValidityPeriod : Asn1Encoder
	{
		internal UtcTimeElement notBefore = new UtcTimeElement();
		internal UtcTimeElement notAfter = new UtcTimeElement();

		public ValidityPeriod()
		{
			typeTag = 0x30;
		}

		internal UtcTimeElement NotBefore { get { return notBefore; } set { notBefore = value; } }
		internal UtcTimeElement NotAfter { get { return notAfter; } set { notAfter = value; } }

		public override void Encode(BerCodec codec)
		{
			BerCodec content = new BerCodec();
			notBefore.Encode(content);
			notAfter.Encode(content);
			content.SetOffset(typeTag);
			codec.WriteEncoded(content.BuildEncoded());
		}

		protected internal override int DecodeContent(byte[] data, int offset)
		{
			offset = notBefore.Decode(data, offset);
			if (!notBefore.IsDecoded)
			{
				return offset;
			}
			offset = notAfter.Decode(data, offset);
			if (!notAfter.IsDecoded)
			{
				return offset;
			}
			return FinishDecode(data, offset);
		}
	}

	/// <summary>
	/// SubjectPublicKeyInfo: SEQUENCE { algorithm AlgorithmIdentifier, subjectPublicKey BIT STRING }.
	/// KeyElement reads the key inside the bit string by algorithm: an RSA key, a DSA integer, or
	/// the bit string itself for EC and Edwards keys.
	/// </summary>
	internal class PublicKeyInfo2 : Asn1Encoder
	{
		internal AlgorithmIdentity algorithm = new AlgorithmIdentity();
		internal BitStringElement subjectPublicKey = new BitStringElement();

		public PublicKeyInfo2()
		{
			typeTag = 0x30;
		}

		internal AlgorithmIdentity Algorithm { get { return algorithm; } set { algorithm = value; } }

		internal Asn1Encoder KeyElement
		{
			get
			{
				string oid = algorithm.AlgorithmOid.Oid;
				byte[] bits = subjectPublicKey.Bytes;
				if (bits != null && bits.Length > 1)
				{
					byte[] key = new byte[bits.Length - 1];
					Array.Copy(bits, 1, key, 0, key.Length);
					if (oid.Equals("1.2.840.113549.1.1.1"))
					{
						RsaPublicKeyData rsa = new RsaPublicKeyData();
						rsa.Decode(key);
						return rsa;
					}
					if (oid.Equals("1.2.840.10040.4.1"))
					{
						Asn1BigInteger y = new Asn1BigInteger();
						y.Decode(key);
						return y;
					}
				}
				return subjectPublicKey;
			}
		}

		/// <summary>The key size in bytes.</summary>
		public int _6V()
		{
			return KeyFormatter.GetPublicKeyBits(this) / 8;
		}

		public override void Encode(BerCodec codec)
		{
			BerCodec content = new BerCodec();
			algorithm.Encode(content);
			subjectPublicKey.Encode(content);
			content.SetOffset(typeTag);
			codec.WriteEncoded(content.BuildEncoded());
		}

		protected internal override int DecodeContent(byte[] data, int offset)
		{
			offset = algorithm.Decode(data, offset);
			if (!algorithm.IsDecoded)
			{
				return offset;
			}
			offset = subjectPublicKey.Decode(data, offset);
			if (!subjectPublicKey.IsDecoded)
			{
				return offset;
			}
			return FinishDecode(data, offset);
		}
	}

	/// <summary>
	/// A certificate as held in stores and bags: the parsed structure and, once decoded, its
	/// encoding as it came in.
	/// </summary>
	internal class CertificateBlob : Asn1Encoder
	{
		internal CertificateStructure certificate = new CertificateStructure();
		private byte[] encoded;
		private CertificateStructure encodedFrom;

		public CertificateBlob()
		{
			typeTag = 0x30;
		}

		internal CertificateStructure Certificate { get { return certificate; } set { certificate = value; } }

		/// <summary>The encoded certificate.</summary>
		public byte[] GetBytes()
		{
			if (encoded != null && encodedFrom == certificate)
			{
				return encoded;
			}
			return certificate.Encode();
		}

		public override void Encode(BerCodec codec)
		{
			codec.WriteRawBytes(GetBytes());
		}

		public override int Decode(byte[] data, int offset)
		{
			int start = offset;
			offset = certificate.Decode(data, offset);
			isDecoded = certificate.IsDecoded;
			headerLength = certificate.headerLength;
			contentLength = certificate.contentLength;
			StartOffset = certificate.StartOffset;
			if (isDecoded)
			{
				encoded = new byte[offset - certificate.StartOffset];
				Array.Copy(data, certificate.StartOffset, encoded, 0, encoded.Length);
				encodedFrom = certificate;
			}
			return offset;
		}
	}

	/// <summary>A certificate chain: SEQUENCE OF Certificate.</summary>
	internal class CertChainBuilder : ConstructedElement
	{
		public CertChainBuilder()
		{
			typeTag = 0x30;
		}

		internal Support.ObjectList Certificates { get { return children; } }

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
			return new CertificateStructure();
		}
	}

	/// <summary>
	/// A certificate revocation list (CertificateList), read by Load: the issuer name (issuerName, in the
	/// normalized text form), the signed part (signedPart), the signature algorithm (signatureAlgorithm) and value
	/// (signatureValue), and the revoked serial numbers (revokedSerials) with their revocation dates (revocationDates).
	/// </summary>
	internal class RevocationList
	{
		internal string issuerName = "";
		internal byte[] signedPart = new byte[0];
		internal string signatureAlgorithm = "";
		internal byte[] signatureValue = new byte[0];
		internal Support.ObjectList revokedSerials = new Support.ObjectList();
		internal Support.ObjectList revocationDates = new Support.ObjectList();

		public void Load(byte[] data)
		{
			if (data == null || !BerCodec.IsValidEncoding(data))
			{
				throw new MailException(BerCodec.DecodeErrorCode, "Error decoding CRL.");
			}
			BerCodec list = new BerCodec(data);
			list.ParseChildren();
			if (list.GetChildCount() < 3)
			{
				throw new MailException(BerCodec.DecodeErrorCode, "Error decoding CRL.");
			}
			BerCodec tbs = list.GetChild(0);
			signedPart = tbs.GetBuffer();
			BerCodec algorithm = list.GetChild(1);
			algorithm.ParseChildren();
			signatureAlgorithm = new BerCodec(algorithm.GetChild(0).GetBuffer()).ReadOidString();
			signatureValue = new BerCodec(list.GetChild(2).GetBuffer()).ReadValueBytes();

			tbs.ParseChildren();
			int index = 0;
			if (tbs.GetChild(index).GetTag() == BerCodec.IntegerTag)
			{
				index++; // version
			}
			index++; // signature
			DistinguishedName issuer = new DistinguishedName();
			issuer.Decode(tbs.GetChild(index++).GetBuffer());
			issuerName = KeyFormatter.NormalizeDistinguishedName(KeyFormatter.FormatDistinguishedName(issuer));
			index++; // thisUpdate
			if (index < tbs.GetChildCount() && (tbs.GetChild(index).GetTag() == 23 || tbs.GetChild(index).GetTag() == 24))
			{
				index++; // nextUpdate
			}
			if (index < tbs.GetChildCount() && tbs.GetChild(index).GetTag() == 0x30)
			{
				BerCodec revoked = tbs.GetChild(index);
				revoked.ParseChildren();
				for (int i = 0; i < revoked.GetChildCount(); i++)
				{
					BerCodec entry = revoked.GetChild(i);
					entry.ParseChildren();
					revokedSerials.Add(new BerCodec(entry.GetChild(0).GetBuffer()).ReadValueBytes());
					BerCodec date = entry.GetChild(1);
					string text = CodecUtilities.DecodeUtf8Bytes(new BerCodec(date.GetBuffer()).ReadValueBytes());
					revocationDates.Add(DateTimeHelper.FormatDate(KeyFormatter.ParseAsn1Time(date.GetTag(), text), "dd-MMM-yyyy HH:mm:ss"));
				}
			}
		}
	}
}
