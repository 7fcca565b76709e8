using Org.BouncyCastle.Asn1.X9;

namespace Asn1Codec
{
	/// <summary>
	/// Domain parameters of a Weierstrass curve over a prime field, as big-endian bytes, for the
	/// managed ECDSA and ECDH code. FieldType 24577 marks a prime field; FieldSize names the fast
	/// reduction BinaryFieldOps uses for the prime (24833 P-192 … 24837 P-521, 0 for generic
	/// division). An instance converts to its curve id.
	/// </summary>
	internal class EccCurveParameters
	{
		public const int PrimeFieldType = 24577;

		public int CurveId = -1;
		public byte[] Prime;
		public byte[] Order;
		public byte[] A;
		public byte[] B;
		public byte[] Gx;
		public byte[] Gy;
		public int Cofactor;
		public int FieldType;
		public int FieldSize;

		public static implicit operator int(EccCurveParameters curve)
		{
			return curve == (object)null ? -1 : curve.CurveId;
		}

		public static EccCurveParameters ForCurve(int curveId)
		{
			EccCurveParameters result = new EccCurveParameters();
			result.CurveId = curveId;
			X9ECParameters parameters = EcKeyData.GetNamedCurve(curveId);
			if (parameters == null)
			{
				return result;
			}
			Org.BouncyCastle.Math.EC.ECPoint g = parameters.G.Normalize();
			result.Prime = parameters.Curve.Field.Characteristic.ToByteArrayUnsigned();
			result.Order = parameters.N.ToByteArrayUnsigned();
			result.A = parameters.Curve.A.ToBigInteger().ToByteArrayUnsigned();
			result.B = parameters.Curve.B.ToBigInteger().ToByteArrayUnsigned();
			result.Gx = g.AffineXCoord.ToBigInteger().ToByteArrayUnsigned();
			result.Gy = g.AffineYCoord.ToBigInteger().ToByteArrayUnsigned();
			result.Cofactor = parameters.H.IntValue;
			result.FieldType = PrimeFieldType;
			switch (curveId)
			{
				case 8: result.FieldSize = 24833; break;
				case 9: result.FieldSize = 24834; break;
				case 0: result.FieldSize = 24835; break;
				case 1: result.FieldSize = 24836; break;
				case 2: result.FieldSize = 24837; break;
				default: result.FieldSize = 0; break;
			}
			if (result.A.Length == 0)
			{
				result.A = new byte[1];
			}
			return result;
		}

		/// <summary>True when all the domain values are present.</summary>
		public bool IsValid()
		{
			return FieldType == PrimeFieldType && Prime != null && Prime.Length > 0 && Order != null && Order.Length > 0
				&& A != null && B != null && Gx != null && Gx.Length > 0 && Gy != null && Gy.Length > 0;
		}

		/// <summary>Bit length of a big-endian value.</summary>
		public static int GetBitLength(byte[] value)
		{
			return value == null ? 0 : new BigNumber(1, value).BitLength();
		}

		public int GetFieldBitLength()
		{
			return GetBitLength(Prime);
		}

		/// <summary>
		/// Reads value reduced modulo modulus into result, padded with zero words to the modulus
		/// length as the word-wise field routines expect.
		/// </summary>
		public static void Reduce(byte[] value, BigNumber2 modulus, ref BigNumber2 result)
		{
			BigNumber2 number = new BigNumber2();
			BigNumber2.FromBytesRange(value, 0, value.Length, number);
			BigNumber2.ReduceModulo(number, modulus, ref result);
			for (int i = result.Length; i < modulus.Length; i++)
			{
				result.Digits[i] = 0u;
			}
			if (result.Length < modulus.Length)
			{
				result.Length = modulus.Length;
			}
		}
	}
}
