using System;

namespace Asn1Codec
{
	/// <summary>Certificate: SEQUENCE { tbsCertificate, signatureAlgorithm, signatureValue BIT STRING }.</summary>
	internal class CertificateStructure : Asn1Encoder
	{
		internal TbsCertificateInfo _tPA = new TbsCertificateInfo();
		internal AlgorithmIdentity _B0b = new AlgorithmIdentity();
		internal BitStringElement _SZA = new BitStringElement();

		public CertificateStructure()
		{
			_6z = 0x30;
		}

		internal TbsCertificateInfo TbsCertificate { get { return _tPA; } set { _tPA = value; } }
		internal TbsCertificateInfo ToBeSigned { get { return _tPA; } set { _tPA = value; } }
		internal AlgorithmIdentity SignatureAlgorithm { get { return _B0b; } set { _B0b = value; } }
		internal BitStringElement SignatureValue { get { return _SZA; } set { _SZA = value; } }

		public override void Encode(BerCodec codec)
		{
			BerCodec content = new BerCodec();
			_tPA.Encode(content);
			_B0b.Encode(content);
			_SZA.Encode(content);
			content.SetOffset(_6z);
			codec.WriteEncoded(content.BuildEncoded());
		}

		protected internal override int DecodeContent(byte[] data, int offset)
		{
			offset = _tPA.Decode(data, offset);
			if (!_tPA.IsDecoded)
			{
				return offset;
			}
			offset = _B0b.Decode(data, offset);
			if (!_B0b.IsDecoded)
			{
				return offset;
			}
			offset = _SZA.Decode(data, offset);
			if (!_SZA.IsDecoded)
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
		internal VersionHolder _K7A = new VersionHolder();
		internal Asn1BigInteger _To = new Asn1BigInteger();
		internal AlgorithmIdentity _8N = new AlgorithmIdentity();
		internal Asn1AlgorithmParameters _TQc = new Asn1AlgorithmParameters();
		internal ValidityPeriod _WjC = new ValidityPeriod();
		internal Asn1AlgorithmParameters _6Yb = new Asn1AlgorithmParameters();
		internal PublicKeyInfo2 _7Sc = new PublicKeyInfo2();
		internal Asn1Encoder IssuerUniqueId = new Asn1Encoder { Tag = 0x81, IsPresent = false };
		internal Asn1Encoder SubjectUniqueId = new Asn1Encoder { Tag = 0x82, IsPresent = false };
		internal Asn1Encoder _LuA = new Asn1Encoder { Tag = 0xA3, IsPresent = false };

		public TbsCertificateInfo()
		{
			_6z = 0x30;
		}

		internal VersionHolder VersionHolder { get { return _K7A; } set { _K7A = value; } }
		internal Asn1BigInteger SerialNumber { get { return _To; } set { _To = value; } }
		internal AlgorithmIdentity Signature { get { return _8N; } set { _8N = value; } }
		internal Asn1AlgorithmParameters Issuer { get { return _TQc; } set { _TQc = value; } }
		internal ValidityPeriod Validity { get { return _WjC; } set { _WjC = value; } }
		internal Asn1AlgorithmParameters Subject { get { return _6Yb; } set { _6Yb = value; } }
		internal PublicKeyInfo2 SubjectPublicKeyInfo { get { return _7Sc; } set { _7Sc = value; } }
		internal Asn1Encoder Extensions { get { return _LuA; } set { _LuA = value; } }

		public override void Encode(BerCodec codec)
		{
			BerCodec content = new BerCodec();
			if (_K7A.IsPresent)
			{
				_K7A.Encode(content);
			}
			_To.Encode(content);
			_8N.Encode(content);
			_TQc.Encode(content);
			_WjC.Encode(content);
			_6Yb.Encode(content);
			_7Sc.Encode(content);
			if (IssuerUniqueId.IsPresent)
			{
				IssuerUniqueId.Encode(content);
			}
			if (SubjectUniqueId.IsPresent)
			{
				SubjectUniqueId.Encode(content);
			}
			if (_LuA.IsPresent)
			{
				_LuA.Encode(content);
			}
			content.SetOffset(_6z);
			codec.WriteEncoded(content.BuildEncoded());
		}

		protected internal override int DecodeContent(byte[] data, int offset)
		{
			offset = DecodeOptional(_K7A, data, offset, 0xA0);
			if (_K7A.IsPresent && !_K7A.IsDecoded)
			{
				return offset;
			}
			Asn1Encoder[] fields = { _To, _8N, _TQc, _WjC, _6Yb, _7Sc };
			foreach (Asn1Encoder field in fields)
			{
				offset = field.Decode(data, offset);
				if (!field.IsDecoded)
				{
					return offset;
				}
			}
			Asn1Encoder[] optional = { IssuerUniqueId, SubjectUniqueId, _LuA };
			foreach (Asn1Encoder field in optional)
			{
				offset = DecodeOptional(field, data, offset, field.Tag);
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
		internal UtcTimeElement _yeB = new UtcTimeElement();
		internal UtcTimeElement _tIC = new UtcTimeElement();

		public ValidityPeriod()
		{
			_6z = 0x30;
		}

		internal UtcTimeElement NotBefore { get { return _yeB; } set { _yeB = value; } }
		internal UtcTimeElement NotAfter { get { return _tIC; } set { _tIC = value; } }

		public override void Encode(BerCodec codec)
		{
			BerCodec content = new BerCodec();
			_yeB.Encode(content);
			_tIC.Encode(content);
			content.SetOffset(_6z);
			codec.WriteEncoded(content.BuildEncoded());
		}

		protected internal override int DecodeContent(byte[] data, int offset)
		{
			offset = _yeB.Decode(data, offset);
			if (!_yeB.IsDecoded)
			{
				return offset;
			}
			offset = _tIC.Decode(data, offset);
			if (!_tIC.IsDecoded)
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
		internal AlgorithmIdentity _EK = new AlgorithmIdentity();
		internal BitStringElement _pVA = new BitStringElement();

		public PublicKeyInfo2()
		{
			_6z = 0x30;
		}

		internal AlgorithmIdentity Algorithm { get { return _EK; } set { _EK = value; } }
		internal AlgorithmIdentity KeyAlgorithm { get { return _EK; } set { _EK = value; } }

		internal Asn1Encoder KeyElement
		{
			get
			{
				string oid = _EK.AlgorithmOid.Oid;
				byte[] bits = _pVA.RawValue;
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
				return _pVA;
			}
		}

		internal Asn1Encoder PublicKey { get { return KeyElement; } }

		/// <summary>The key size in bytes.</summary>
		public int _6V()
		{
			return KeyFormatter.GetPublicKeyBits(this) / 8;
		}

		public override void Encode(BerCodec codec)
		{
			BerCodec content = new BerCodec();
			_EK.Encode(content);
			_pVA.Encode(content);
			content.SetOffset(_6z);
			codec.WriteEncoded(content.BuildEncoded());
		}

		protected internal override int DecodeContent(byte[] data, int offset)
		{
			offset = _EK.Decode(data, offset);
			if (!_EK.IsDecoded)
			{
				return offset;
			}
			offset = _pVA.Decode(data, offset);
			if (!_pVA.IsDecoded)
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
		internal CertificateStructure _HAC = new CertificateStructure();
		private byte[] encoded;
		private CertificateStructure encodedFrom;

		public CertificateBlob()
		{
			_6z = 0x30;
		}

		internal CertificateStructure Certificate { get { return _HAC; } set { _HAC = value; } }
		internal CertificateStructure Structure { get { return _HAC; } set { _HAC = value; } }

		/// <summary>The encoded certificate.</summary>
		public byte[] GetBytes()
		{
			if (encoded != null && encodedFrom == _HAC)
			{
				return encoded;
			}
			return _HAC.Encode();
		}

		public byte[] _xub()
		{
			return GetBytes();
		}

		public override void Encode(BerCodec codec)
		{
			codec.WriteRawBytes(GetBytes());
		}

		public override int Decode(byte[] data, int offset)
		{
			int start = offset;
			offset = _HAC.Decode(data, offset);
			_Xdc = _HAC.IsDecoded;
			_76 = _HAC._76;
			_sCc = _HAC._sCc;
			StartOffset = _HAC.StartOffset;
			if (_Xdc)
			{
				encoded = new byte[offset - _HAC.StartOffset];
				Array.Copy(data, _HAC.StartOffset, encoded, 0, encoded.Length);
				encodedFrom = _HAC;
			}
			return offset;
		}
	}

	/// <summary>A certificate chain: SEQUENCE OF Certificate.</summary>
	internal class CertChainBuilder : ConstructedElement
	{
		public CertChainBuilder()
		{
			_6z = 0x30;
		}

		internal Support.ObjectList Certificates { get { return children; } }

		public override void Encode(BerCodec codec)
		{
			BerCodec content = new BerCodec();
			for (int i = 0; i < GetChildCount(); i++)
			{
				GetChild(i).Encode(content);
			}
			content.SetOffset(_6z);
			codec.WriteEncoded(content.BuildEncoded());
		}

		protected internal override Asn1Encoder CreateChild()
		{
			return new CertificateStructure();
		}
	}

	/// <summary>
	/// A certificate revocation list (CertificateList), read by _CcC: the issuer name (_bnA, in the
	/// normalized text form), the signed part (_zic), the signature algorithm (_cX) and value
	/// (_vTc), and the revoked serial numbers (_uIC) with their revocation dates (_7zb).
	/// </summary>
	internal class RevocationList
	{
		internal string _bnA = "";
		internal byte[] _zic = new byte[0];
		internal string _cX = "";
		internal byte[] _vTc = new byte[0];
		internal Support.ObjectList _uIC = new Support.ObjectList();
		internal Support.ObjectList _7zb = new Support.ObjectList();

		public void _CcC(byte[] data)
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
			_zic = tbs.GetBuffer();
			BerCodec algorithm = list.GetChild(1);
			algorithm.ParseChildren();
			_cX = new BerCodec(algorithm.GetChild(0).GetBuffer()).ReadOidString();
			_vTc = new BerCodec(list.GetChild(2).GetBuffer()).ReadValueBytes();

			tbs.ParseChildren();
			int index = 0;
			if (tbs.GetChild(index).GetTag() == BerCodec.IntegerTag)
			{
				index++; // version
			}
			index++; // signature
			DistinguishedName issuer = new DistinguishedName();
			issuer.Decode(tbs.GetChild(index++).GetBuffer());
			_bnA = KeyFormatter.NormalizeDistinguishedName(KeyFormatter.FormatDistinguishedName(issuer));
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
					_uIC.Add(new BerCodec(entry.GetChild(0).GetBuffer()).ReadValueBytes());
					BerCodec date = entry.GetChild(1);
					string text = CodecUtilities.DecodeUtf8Bytes(new BerCodec(date.GetBuffer()).ReadValueBytes());
					_7zb.Add(DateTimeHelper.FormatDate(KeyFormatter.ParseAsn1Time(date.GetTag(), text), "dd-MMM-yyyy HH:mm:ss"));
				}
			}
		}
	}
}
