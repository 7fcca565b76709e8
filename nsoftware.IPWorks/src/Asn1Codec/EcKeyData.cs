using System;
using Org.BouncyCastle.Asn1.X9;
using Org.BouncyCastle.Math.EC.Rfc7748;
using Org.BouncyCastle.Math.EC.Rfc8032;
using Org.BouncyCastle.Security;
using BcBigInteger = Org.BouncyCastle.Math.BigInteger;

namespace Asn1Codec
{
	/// <summary>
	/// An elliptic-curve key: the curve id, the public point (X, Y) or raw public key, and the
	/// private value. Curve ids: 0 P-256, 1 P-384, 2 P-521, 3 Ed25519, 4 Ed448, 5 X25519, 6 X448,
	/// 7 secp160r1, 8 P-192, 9 P-224, 10 secp256k1. The many property names are the names the
	/// callers use for the same three values; the curve arithmetic is handed on to BouncyCastle.
	/// </summary>
	internal class EcKeyData
	{
		public const string OidCurve256 = "1.2.840.10045.3.1.7";
		public const string OidCurve384 = "1.3.132.0.34";
		public const string OidCurve521 = "1.3.132.0.35";
		public const string OidCurve160 = "1.3.132.0.8";
		public const string OidCurve192 = "1.2.840.10045.3.1.1";
		public const string OidCurve224 = "1.3.132.0.33";
		public const string OidCurve256K = "1.3.132.0.10";
		public const string OidEd25519 = "1.3.101.112";
		public const string OidEd448 = "1.3.101.113";
		public const string X25519Oid = "1.3.101.110";
		public const string X448Oid = "1.3.101.111";

		// Per curve id: OID, BouncyCastle name, field length in bytes.
		private static readonly string[] CurveOids = { OidCurve256, OidCurve384, OidCurve521, OidEd25519, OidEd448, X25519Oid, X448Oid, OidCurve160, OidCurve192, OidCurve224, OidCurve256K };
		private static readonly string[] CurveNames = { "secp256r1", "secp384r1", "secp521r1", "Ed25519", "Ed448", "X25519", "X448", "secp160r1", "secp192r1", "secp224r1", "secp256k1" };
		private static readonly int[] FieldLengths = { 32, 48, 66, 32, 57, 32, 56, 20, 24, 28, 32 };

		private static readonly SecureRandom Random = new SecureRandom();

		private int curveId = -1;
		private byte[] x;
		private byte[] y;
		private byte[] publicKey;
		private byte[] privateKey;

		public int CurveId { get { return curveId; } set { SetCurveId(value); } }

		/// <summary>Sets the curve; a point given before the curve was known is decoded now.</summary>
		private void SetCurveId(int value)
		{
			curveId = value;
			if (IsWeierstrass() && publicKey != null && publicKey.Length > 0 && (x == null || y == null))
			{
				byte[] point = publicKey;
				publicKey = null;
				DecodePoint(point);
			}
		}

		public byte[] X { get { return x; } set { x = value; } }
		public byte[] Y { get { return y; } set { y = value; } }
		public byte[] PrivateKey { get { return privateKey; } set { privateKey = value; } }
		/// <summary>The private key of an Edwards or Montgomery key, which RFC 8410 calls the seed.</summary>
		public byte[] PrivateSeed { get { return privateKey; } set { privateKey = value; } }

		/// <summary>
		/// The raw public key of an Edwards or Montgomery key; on a Weierstrass curve the
		/// uncompressed point, and setting it decodes the point into X and Y.
		/// </summary>
		public byte[] PublicKey
		{
			get
			{
				if (IsWeierstrass() && publicKey == null && HasPublicKey())
				{
					return EncodePoint(false);
				}
				return publicKey;
			}
			set
			{
				SetPublicKey(value);
			}
		}
		public byte[] RawPublicKey { get { return PublicKey; } set { SetPublicKey(value); } }

		public void SetPublicKey(byte[] value)
		{
			if (IsWeierstrass() && value != null && value.Length > 0)
			{
				DecodePoint(value);
				publicKey = null;
				return;
			}
			publicKey = value;
		}

		/// <summary>Derives the public key when only the private key is present.</summary>
		public void CompleteKey()
		{
			if (!HasPublicKey() && HasPrivateKey())
			{
				ComputePublicKey();
			}
		}

		//
		// Curve identification
		//

		public static int GetCurveId(string oid)
		{
			if (oid == null)
			{
				return -1;
			}
			for (int i = 0; i < CurveOids.Length; i++)
			{
				if (CurveOids[i].Equals(oid) || CurveNames[i].Equals(oid, StringComparison.OrdinalIgnoreCase))
				{
					return i;
				}
			}
			switch (oid.ToLowerInvariant())
			{
				case "nistp256": case "p-256": case "prime256v1": return 0;
				case "nistp384": case "p-384": return 1;
				case "nistp521": case "p-521": return 2;
				case "nistp192": case "p-192": case "prime192v1": return 8;
				case "nistp224": case "p-224": return 9;
			}
			return -1;
		}

		public int GetCurveId()
		{
			return curveId;
		}

		public void SetCurveOid(string oid)
		{
			int id = GetCurveId(oid);
			if (id < 0)
			{
				throw new InvalidPaddingException("Unsupported curve: " + oid);
			}
			SetCurveId(id);
		}

		public string GetCurveOid()
		{
			return IsKnownCurve(curveId) ? CurveOids[curveId] : "";
		}

		/// <summary>The algorithm OID of a key: the curve OID for Edwards and Montgomery keys, id-ecPublicKey otherwise.</summary>
		public string GetAlgorithmOid()
		{
			if (IsEdDsa() || IsMontgomeryCurve())
			{
				return CurveOids[curveId];
			}
			return KeyOids.EcPublicKeyOid;
		}

		private static bool IsKnownCurve(int id)
		{
			return id >= 0 && id < CurveOids.Length;
		}

		public bool IsEd25519() { return curveId == 3; }
		public bool IsEd448() { return curveId == 4; }
		public bool IsX25519() { return curveId == 5; }
		public bool IsX448() { return curveId == 6; }
		public bool IsEdDsa() { return IsEd25519() || IsEd448(); }
		public bool IsMontgomeryCurve() { return IsX25519() || IsX448(); }
		public bool IsWeierstrass() { return IsKnownCurve(curveId) && !IsEdDsa() && !IsMontgomeryCurve(); }
		/// <summary>Weierstrass keys are carried as encoded points; the others as raw bytes.</summary>
		public bool IsPointEncoded() { return IsWeierstrass(); }

		/// <summary>Bytes of a coordinate, private value or raw key on the curve; 0 for an unknown curve.</summary>
		public static int GetFieldLength(int curve)
		{
			return IsKnownCurve(curve) ? FieldLengths[curve] : 0;
		}

		public int GetFieldSize() { return GetFieldLength(curveId); }
		public int GetKeyBits() { return GetFieldSize() * 8; }

		/// <summary>
		/// The curve parameters of a Weierstrass curve; for other or unknown ids an instance whose
		/// IsValid() is false.
		/// </summary>
		public EccCurveParameters GetCurve()
		{
			return EccCurveParameters.ForCurve(curveId);
		}

		internal static X9ECParameters GetNamedCurve(int curve)
		{
			if (curve < 0 || curve >= CurveNames.Length || curve == 3 || curve == 4 || curve == 5 || curve == 6)
			{
				return null;
			}
			return ECNamedCurveTable.GetByName(CurveNames[curve]);
		}

		//
		// Key state
		//

		public bool HasPrivateKey()
		{
			return privateKey != null && privateKey.Length > 0;
		}

		public bool HasPublicKey()
		{
			if (IsWeierstrass())
			{
				return x != null && x.Length > 0 && y != null && y.Length > 0;
			}
			return publicKey != null && publicKey.Length > 0;
		}

		public void Clear()
		{
			if (privateKey != null)
			{
				Array.Clear(privateKey, 0, privateKey.Length);
			}
			x = y = publicKey = privateKey = null;
		}

		public void CopyFrom(EcKeyData other, bool includePrivate)
		{
			curveId = other.curveId;
			x = Copy(other.x);
			y = Copy(other.y);
			publicKey = Copy(other.publicKey);
			privateKey = includePrivate ? Copy(other.privateKey) : null;
		}

		private static byte[] Copy(byte[] value)
		{
			return value == null ? null : (byte[])value.Clone();
		}

		/// <summary>
		/// Checks the key against its curve: the point must lie on the curve and the private value
		/// must be below the order (strict adds the order check of the point).
		/// </summary>
		public bool IsValid(bool strict)
		{
			if (!IsKnownCurve(curveId))
			{
				return false;
			}
			int length = GetFieldSize();
			if (!IsWeierstrass())
			{
				if (publicKey != null && publicKey.Length != length)
				{
					return false;
				}
				return privateKey == null || privateKey.Length == length;
			}
			X9ECParameters curve = GetNamedCurve(curveId);
			try
			{
				if (HasPublicKey())
				{
					Org.BouncyCastle.Math.EC.ECPoint point = curve.Curve.ValidatePoint(new BcBigInteger(1, x), new BcBigInteger(1, y));
					if (strict && !point.Multiply(curve.N).IsInfinity)
					{
						return false;
					}
				}
				if (HasPrivateKey())
				{
					BcBigInteger d = new BcBigInteger(1, privateKey);
					if (d.SignValue <= 0 || d.CompareTo(curve.N) >= 0)
					{
						return false;
					}
				}
			}
			catch (ArgumentException)
			{
				return false;
			}
			return true;
		}

		//
		// Key generation
		//

		public static EcKeyData GenerateKey(int curve)
		{
			EcKeyData key = new EcKeyData();
			key.curveId = curve;
			int length = GetFieldLength(curve);
			switch (curve)
			{
				case 3:
					key.privateKey = new byte[Ed25519.SecretKeySize];
					Ed25519.GeneratePrivateKey(Random, key.privateKey);
					break;
				case 4:
					key.privateKey = new byte[Ed448.SecretKeySize];
					Ed448.GeneratePrivateKey(Random, key.privateKey);
					break;
				case 5:
					key.privateKey = new byte[X25519.ScalarSize];
					X25519.GeneratePrivateKey(Random, key.privateKey);
					break;
				case 6:
					key.privateKey = new byte[X448.ScalarSize];
					X448.GeneratePrivateKey(Random, key.privateKey);
					break;
				default:
					X9ECParameters parameters = GetNamedCurve(curve);
					if (parameters == null)
					{
						throw new InvalidPaddingException("Unsupported ECC curve.");
					}
					BcBigInteger d;
					do
					{
						d = new BcBigInteger(parameters.N.BitLength, Random);
					}
					while (d.SignValue == 0 || d.CompareTo(parameters.N) >= 0);
					key.privateKey = PadToLength(d.ToByteArrayUnsigned(), length);
					break;
			}
			key.ComputePublicKey();
			return key;
		}

		/// <summary>Derives the public key from the private value.</summary>
		public void ComputePublicKey()
		{
			if (!HasPrivateKey())
			{
				throw new InvalidPaddingException("Cannot compute the public key without a private key.");
			}
			switch (curveId)
			{
				case 3:
					publicKey = new byte[Ed25519.PublicKeySize];
					Ed25519.GeneratePublicKey(privateKey, 0, publicKey, 0);
					break;
				case 4:
					publicKey = new byte[Ed448.PublicKeySize];
					Ed448.GeneratePublicKey(privateKey, 0, publicKey, 0);
					break;
				case 5:
					publicKey = new byte[X25519.PointSize];
					X25519.GeneratePublicKey(privateKey, 0, publicKey, 0);
					break;
				case 6:
					publicKey = new byte[X448.PointSize];
					X448.GeneratePublicKey(privateKey, 0, publicKey, 0);
					break;
				default:
					X9ECParameters parameters = GetNamedCurve(curveId);
					if (parameters == null)
					{
						throw new InvalidPaddingException("Unsupported ECC curve.");
					}
					Org.BouncyCastle.Math.EC.ECPoint q = parameters.G.Multiply(new BcBigInteger(1, privateKey)).Normalize();
					int length = GetFieldSize();
					x = PadToLength(q.AffineXCoord.ToBigInteger().ToByteArrayUnsigned(), length);
					y = PadToLength(q.AffineYCoord.ToBigInteger().ToByteArrayUnsigned(), length);
					break;
			}
		}

		//
		// Point encoding
		//

		/// <summary>
		/// The public key as an encoded point (0x04 X Y, or 0x02/0x03 X when compressed); an
		/// Edwards or Montgomery key gives its raw public key.
		/// </summary>
		public byte[] EncodePoint(bool compressed)
		{
			if (!IsWeierstrass())
			{
				return publicKey;
			}
			if (!HasPublicKey())
			{
				throw new InvalidPaddingException("ECC public key not set.");
			}
			int length = GetFieldSize();
			byte[] px = PadToLength(x, length);
			if (compressed)
			{
				byte[] result = new byte[1 + length];
				result[0] = (byte)(((y[y.Length - 1] & 1) != 0) ? 3 : 2);
				Array.Copy(px, 0, result, 1, length);
				return result;
			}
			byte[] py = PadToLength(y, length);
			byte[] point = new byte[1 + 2 * length];
			point[0] = 4;
			Array.Copy(px, 0, point, 1, length);
			Array.Copy(py, 0, point, 1 + length, length);
			return point;
		}

		/// <summary>Reads an encoded point into X and Y; an Edwards or Montgomery key takes the bytes as they are.</summary>
		public void DecodePoint(byte[] data)
		{
			if (!IsWeierstrass())
			{
				publicKey = data;
				return;
			}
			X9ECParameters parameters = GetNamedCurve(curveId);
			Org.BouncyCastle.Math.EC.ECPoint point;
			try
			{
				point = parameters.Curve.DecodePoint(data).Normalize();
			}
			catch (ArgumentException ex)
			{
				throw new InvalidPaddingException("Invalid ECC point: " + ex.Message);
			}
			int length = GetFieldSize();
			x = PadToLength(point.AffineXCoord.ToBigInteger().ToByteArrayUnsigned(), length);
			y = PadToLength(point.AffineYCoord.ToBigInteger().ToByteArrayUnsigned(), length);
		}

		//
		// Padding helpers
		//

		/// <summary>
		/// Left-pads with zero bytes to length; leading zero bytes beyond length are dropped (as
		/// from a sign byte), and a longer value is returned unchanged. Null counts as empty.
		/// </summary>
		public static byte[] PadToLength(byte[] value, int length)
		{
			if (value == null)
			{
				value = new byte[0];
			}
			int start = 0;
			while (value.Length - start > length && value[start] == 0)
			{
				start++;
			}
			int significant = value.Length - start;
			if (significant >= length)
			{
				if (start == 0)
				{
					return value;
				}
				byte[] trimmed = new byte[significant];
				Array.Copy(value, start, trimmed, 0, significant);
				return trimmed;
			}
			byte[] result = new byte[length];
			Array.Copy(value, start, result, length - significant, significant);
			return result;
		}
	}
}
