using Org.BouncyCastle.Asn1;

namespace Asn1Codec
{
	/// <summary>
	/// An EC key read from a key store (curve id, public point X/Y, private value D; CurveCode, PointX,
	/// PointY and PrivateD name the same values), and the static helpers that map between curve ids,
	/// SSH curve names and domain parameters.
	/// </summary>
	internal class CurveHelper : StoredKey
	{
		public BigNumber X;
		public BigNumber Y;
		public BigNumber D;
		public int Curve;

		public int CurveCode { get { return Curve; } set { Curve = value; } }
		public BigNumber PointX { get { return X; } set { X = value; } }
		public BigNumber PointY { get { return Y; } set { Y = value; } }
		public BigNumber PrivateD { get { return D; } set { D = value; } }

		public override int GetKeyType()
		{
			return 3;
		}

		public override AsymmetricKey PrivatePart()
		{
			if (D == null)
			{
				return null;
			}
			return new EcPrivateKeyObject(D, Curve);
		}

		public override CryptoKey PublicPart()
		{
			if (X == null || Y == null)
			{
				return null;
			}
			return new EcKeyHolder(X, Y, GetDomainParameters(Curve), CurveOid(Curve));
		}

		private static string CurveOid(int curve)
		{
			EcKeyData key = new EcKeyData();
			key.CurveId = curve;
			return key.GetCurveOid();
		}

		/// <summary>The SSH curve name (nistp256, nistp384, nistp521, …) of a curve id.</summary>
		public static string GetCurveName(int curve)
		{
			switch (curve)
			{
				case 0: return "nistp256";
				case 1: return "nistp384";
				case 2: return "nistp521";
				case 3: return "ed25519";
				case 4: return "ed448";
				case 5: return "curve25519";
				case 6: return "curve448";
				case 7: return "secp160r1";
				case 8: return "nistp192";
				case 9: return "nistp224";
				case 10: return "secp256k1";
			}
			throw new MailException(288, "Unsupported curve.");
		}

		/// <summary>The curve id of an SSH curve name or an OID; -1 when unknown.</summary>
		public static int GetCurveId(string name)
		{
			switch (name == null ? "" : name.ToLowerInvariant())
			{
				case "ed25519": return 3;
				case "ed448": return 4;
				case "curve25519": return 5;
				case "curve448": return 6;
			}
			return EcKeyData.GetCurveId(name);
		}

		/// <summary>The curve id whose domain parameters equal the given ones; -1 when none does.</summary>
		public static int GetCurveId(EcDomainParameters domain)
		{
			if (domain == null)
			{
				return -1;
			}
			for (int curve = 0; curve <= 10; curve++)
			{
				EcDomainParameters known = GetDomainParameters(curve);
				if (known != null && known.GetN().Equals(domain.GetN()) && known.GetG().Equals(domain.GetG())
					&& known.GetCurve().GetField().Equals(domain.GetCurve().GetField()))
				{
					return curve;
				}
			}
			return -1;
		}

		/// <summary>The domain parameters of a Weierstrass curve id; null for other ids.</summary>
		public static EcDomainParameters GetDomainParameters(int curve)
		{
			EccCurveParameters parameters = EccCurveParameters.ForCurve(curve);
			if (!parameters.IsValid())
			{
				return null;
			}
			EllipticCurve ellipticCurve = new EllipticCurve(new PrimeField(new BigNumber(1, parameters.Prime)),
				new BigNumber(1, parameters.A), new BigNumber(1, parameters.B), null);
			EcPoint g = new EcPoint(new BigNumber(1, parameters.Gx), new BigNumber(1, parameters.Gy));
			return new EcDomainParameters(ellipticCurve, g, new BigNumber(1, parameters.Order), parameters.Cofactor);
		}

		/// <summary>The magnitude of a value as big-endian bytes, without a sign byte.</summary>
		public static byte[] ToBytes(BigNumber value)
		{
			return value.ToUnsignedBytes();
		}

		/// <summary>
		/// An EC private key object; its encoded form is a PKCS#8 PrivateKeyInfo holding an
		/// RFC 5915 ECPrivateKey.
		/// </summary>
		private class EcPrivateKeyObject : ISecureSession
		{
			private readonly BigNumber d;
			private readonly int curve;

			public EcPrivateKeyObject(BigNumber d, int curve)
			{
				this.d = d;
				this.curve = curve;
			}

			public BigNumber GetSession()
			{
				return d;
			}

			public EcDomainParameters GetConnection()
			{
				return GetDomainParameters(curve);
			}

			public byte[] GetBuffer()
			{
				byte[] value = EcKeyData.PadToLength(d.ToUnsignedBytes(), EcKeyData.GetFieldLength(curve));
				Asn1Object ecPrivateKey = new DerSequence(new DerInteger(1), new DerOctetString(value));
				return new DerSequence(new DerInteger(0),
					new AlgorithmIdentifierHelper(KeyOids.EcPublicKeyOid, new DerObjectIdentifier(CurveOid(curve))).ToAsn1(),
					new DerOctetString(ecPrivateKey.GetEncoded())).GetEncoded();
			}
		}
	}
}
