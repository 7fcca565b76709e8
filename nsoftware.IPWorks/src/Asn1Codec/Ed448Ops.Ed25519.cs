namespace Asn1Codec {
  using System;
  using System.Numerics;

  /// <summary>
  /// The Ed25519 and X25519 operations of the EdDSA code (RFC 8032, RFC 7748). A Block10 holds a
  /// GF(2^255 - 19) element as ten limbs of alternately 26 and 25 bits, least significant first;
  /// ScaledBlocks is a point in extended coordinates (X, Y, Z, T) and BlockTriple one in
  /// projective coordinates (X, Y, Z). Scalars are 32-byte little-endian values modulo the group
  /// order L. X25519 is handed on to BouncyCastle.
  /// </summary>
  internal partial class Ed448Ops {

    private static readonly BigInteger Prime25519 = (BigInteger.One << 255) - 19;

    /// <summary>The order L of the Ed25519 base point.</summary>
    private static readonly BigInteger Order25519 = (BigInteger.One << 252) + BigInteger.Parse("27742317777372353535851937790883648493");

    /// <summary>Ed25519: -x^2 + y^2 = 1 - (121665/121666)*x^2*y^2.</summary>
    private static readonly EdwardsCurve Ed25519Curve = new EdwardsCurve(Prime25519, BigInteger.MinusOne,
        -121665 * BigInteger.ModPow(121666, Prime25519 - 2, Prime25519),
        BigInteger.Parse("15112221349535400772501151409588531511454012693041857206046113283949847762202"),
        BigInteger.Parse("46316835694926478169428394003475163141307993866256225615783033603165251855960"));

    private static readonly int[] LimbOffsets = { 0, 26, 51, 77, 102, 128, 153, 179, 204, 230 };

    private static BigInteger ToInteger(Block10 a) {
      int[] limbs = { a.Value1, a.Value2, a.Value3, a.Value4, a.Value5, a.Value6, a.Value7, a.Value8, a.Value9, a.Value10 };
      BigInteger value = BigInteger.Zero;
      for (int i = 0; i < limbs.Length; i++) {
        value += new BigInteger(limbs[i]) << LimbOffsets[i];
      }
      return Ed25519Curve.Mod(value);
    }

    private static void SetInteger(Block10 r, BigInteger value) {
      value = Ed25519Curve.Mod(value);
      int[] limbs = new int[10];
      for (int i = 0; i < limbs.Length; i++) {
        int width = (i & 1) == 0 ? 26 : 25;
        limbs[i] = (int)((value >> LimbOffsets[i]) & ((1 << width) - 1));
      }
      r.Value1 = limbs[0]; r.Value2 = limbs[1]; r.Value3 = limbs[2]; r.Value4 = limbs[3]; r.Value5 = limbs[4];
      r.Value6 = limbs[5]; r.Value7 = limbs[6]; r.Value8 = limbs[7]; r.Value9 = limbs[8]; r.Value10 = limbs[9];
    }

    private static BigInteger Scalar32(byte[] data) {
      return LittleEndianToInteger(data, 0, 32);
    }

    /// <summary>Reduces the 64-byte little-endian value in s modulo L into its first 32 bytes.</summary>
    public static void ReduceScalar(byte[] s) {
      IntegerToLittleEndian(LittleEndianToInteger(s, 0, 64) % Order25519, s, 0, 32);
    }

    /// <summary>sig[offset..offset+32] = (r + k * a) mod L, a being the first 32 bytes of the expanded secret h.</summary>
    public static void ComputeSignatureS(byte[] sig, int offset, byte[] k, byte[] h, byte[] r) {
      BigInteger s = (Scalar32(r) + Scalar32(k) * Scalar32(h)) % Order25519;
      IntegerToLittleEndian(s, sig, offset, 32);
    }

    private static void SetAffine(ScaledBlocks point, BigInteger x, BigInteger y) {
      SetInteger(point.First, x);
      SetInteger(point.Second, y);
      SetInteger(point.Third, BigInteger.One);
      SetInteger(point.Fourth, x * y);
    }

    /// <summary>point = a * B, a being the first 32 bytes (little-endian).</summary>
    public static void ScalarMultiplyBase(ref ScaledBlocks point, byte[] a) {
      BigInteger x, y;
      Ed25519Curve.MultiplyBase(Scalar32(a), out x, out y);
      SetAffine(point, x, y);
    }

    private static void EncodeAffine(byte[] output, BigInteger x, BigInteger y) {
      IntegerToLittleEndian(y, output, 0, 32);
      if (!x.IsEven) {
        output[31] |= 0x80;
      }
    }

    /// <summary>Writes the 32-byte encoding of an extended point: y with the sign of x in the top bit.</summary>
    public static void EncodeScaledPoint(byte[] output, ScaledBlocks point) {
      BigInteger zInverse = Ed25519Curve.Inverse(ToInteger(point.Third));
      EncodeAffine(output, Ed25519Curve.Mod(ToInteger(point.First) * zInverse), Ed25519Curve.Mod(ToInteger(point.Second) * zInverse));
    }

    /// <summary>Writes the 32-byte encoding of a projective point.</summary>
    public static void EncodeBlockTriple(byte[] output, BlockTriple point) {
      BigInteger zInverse = Ed25519Curve.Inverse(ToInteger(point.Tertiary));
      EncodeAffine(output, Ed25519Curve.Mod(ToInteger(point.Primary) * zInverse), Ed25519Curve.Mod(ToInteger(point.Secondary) * zInverse));
    }

    /// <summary>
    /// Decodes a 32-byte public key and stores its negation, so that DoubleScalarMultiply with
    /// the challenge gives R = S*B - k*A. Returns false when no point has that encoding.
    /// </summary>
    public static bool TryDecodeScaledPoint(ref ScaledBlocks point, byte[] encoded) {
      if (encoded.Length < 32) {
        throw new InvalidPaddingException(InvalidBufferLengthMessage);
      }
      BigInteger y = Scalar32(encoded) & ((BigInteger.One << 255) - 1);
      if (y >= Prime25519) {
        return false;
      }
      BigInteger p = Prime25519;
      BigInteger y2 = y * y % p;
      BigInteger u = Ed25519Curve.Mod(y2 - 1);
      BigInteger v = Ed25519Curve.Mod(Ed25519Curve.D * y2 + 1);
      // x = (u/v)^((p+3)/8), corrected by sqrt(-1) when its square is -u/v.
      BigInteger x = Ed25519Curve.Mod(u * BigInteger.ModPow(v, p - 2, p));
      x = BigInteger.ModPow(x, (p + 3) / 8, p);
      BigInteger check = Ed25519Curve.Mod(v * x * x);
      if (check != u) {
        if (check != Ed25519Curve.Mod(-u)) {
          return false;
        }
        x = Ed25519Curve.Mod(x * BigInteger.ModPow(2, (p - 1) / 4, p));
      }
      int sign = (encoded[31] >> 7) & 1;
      if (x.IsZero && sign == 1) {
        return false;
      }
      if ((x.IsEven ? 0 : 1) != sign) {
        x = Ed25519Curve.Mod(-x);
      }
      SetAffine(point, Ed25519Curve.Mod(-x), y);
      return true;
    }

    /// <summary>result = a * A + b * B, a and b being 32-byte little-endian scalars.</summary>
    public static void DoubleScalarMultiply(ref BlockTriple result, byte[] a, ScaledBlocks point, byte[] b) {
      BigInteger zInverse = Ed25519Curve.Inverse(ToInteger(point.Third));
      BigInteger ax, ay, bx, by, x, y;
      Ed25519Curve.Multiply(Scalar32(a), Ed25519Curve.Mod(ToInteger(point.First) * zInverse), Ed25519Curve.Mod(ToInteger(point.Second) * zInverse), out ax, out ay);
      Ed25519Curve.MultiplyBase(Scalar32(b), out bx, out by);
      Ed25519Curve.AddPoints(ax, ay, bx, by, out x, out y);
      SetInteger(result.Primary, x);
      SetInteger(result.Secondary, y);
      SetInteger(result.Tertiary, BigInteger.One);
    }

    /// <summary>X25519 (RFC 7748) of the scalar and the peer's u-coordinate; an all-zero result is refused.</summary>
    public static void ScalarMultiplyX25519(byte[] scalar, byte[] peerPublic, byte[] output) {
      if (scalar.Length != 32 || peerPublic.Length != 32 || output.Length != 32) {
        throw new InvalidPaddingException(InvalidBufferLengthMessage);
      }
      Org.BouncyCastle.Math.EC.Rfc7748.X25519.ScalarMult(scalar, 0, peerPublic, 0, output, 0);
      byte nonZero = 0;
      for (int i = 0; i < 32; i++) {
        nonZero |= output[i];
      }
      if (nonZero == 0) {
        throw new InvalidPaddingException(ZeroSecretMessage);
      }
    }
  }
}
