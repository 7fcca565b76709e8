using Org.BouncyCastle.Asn1;

namespace Asn1Codec
{
	/// <summary>
	/// An EdDSA key read from a key store: curve id (3 Ed25519, 4 Ed448; _iCc), raw public and
	/// private keys, and the comment stored with it.
	/// </summary>
	internal class EdKey : StoredKey
	{
		public int Curve;
		public byte[] PublicKey;
		public byte[] PrivateKey;
		public string Comment;

		public EdKey(int curve, byte[] publicKey, byte[] privateKey, string comment, string password)
		{
			this.Curve = curve;
			this.PublicKey = publicKey;
			this.PrivateKey = privateKey;
			this.Comment = comment;
			SetPassword(password);
		}

		public int _iCc
		{
			get { return Curve; }
		}

		public override int GetKeyType()
		{
			return 4;
		}

		public byte[] GetPublicKey()
		{
			return PublicKey;
		}

		public byte[] GetPrivateKey()
		{
			return PrivateKey;
		}

		public override AsymmetricKey PrivatePart()
		{
			if (PrivateKey == null || PrivateKey.Length == 0)
			{
				return null;
			}
			return new EdPrivateKey(PrivateKey, new EcCurveParameters(Curve));
		}

		public override CryptoKey PublicPart()
		{
			byte[] publicKey = PublicKey;
			if ((publicKey == null || publicKey.Length == 0) && PrivateKey != null && PrivateKey.Length > 0)
			{
				EcKeyData key = new EcKeyData();
				key.CurveId = Curve;
				key.PrivateKey = PrivateKey;
				key.ComputePublicKey();
				publicKey = key.PublicKey;
			}
			if (publicKey == null || publicKey.Length == 0)
			{
				return null;
			}
			return new EdKey2(publicKey, new EcCurveParameters(Curve));
		}
	}

	/// <summary>
	/// An EdDSA public key object; its encoded form is a SubjectPublicKeyInfo (RFC 8410).
	/// </summary>
	internal class EdKey2 : CryptoKey, IBufferProvider
	{
		private readonly byte[] publicKey;
		private readonly EcCurveParameters curve;

		public EdKey2(byte[] publicKey, EcCurveParameters curve)
		{
			this.publicKey = publicKey;
			this.curve = curve;
		}

		public byte[] GetPublicKeyBytes() { return publicKey; }
		public EcCurveParameters GetCurveParameters() { return curve; }

		public byte[] GetBuffer()
		{
			return new DerSequence(new AlgorithmIdentifierHelper(curve.GetOid(), null).ToAsn1(), new DerBitString(publicKey)).GetEncoded();
		}
	}

	/// <summary>
	/// An EdDSA private key object; its encoded form is a PKCS#8 PrivateKeyInfo (RFC 8410) and
	/// GetText gives that form as PEM.
	/// </summary>
	internal class EdPrivateKey : AsymmetricKey, IBufferProvider
	{
		private readonly byte[] privateKey;
		private readonly EcCurveParameters curve;

		public EdPrivateKey(byte[] privateKey, EcCurveParameters curve)
		{
			this.privateKey = privateKey;
			this.curve = curve;
		}

		public byte[] GetPrivateKeyBytes() { return privateKey; }
		public EcCurveParameters GetCurveParameters() { return curve; }

		public byte[] GetBuffer()
		{
			return new DerSequence(new DerInteger(0), new AlgorithmIdentifierHelper(curve.GetOid(), null).ToAsn1(),
				new DerOctetString(new DerOctetString(privateKey).GetEncoded())).GetEncoded();
		}

		public string GetText()
		{
			return CodecUtilities.DecodeUtf8Bytes(CodecUtilities.EncodePemLabeled(GetBuffer(), "PRIVATE KEY"));
		}
	}
}
