namespace Asn1Codec {
  using System;
  using System.Numerics;

  /// <summary>
  /// Arithmetic in the Ed448 field GF(p), p = 2^448 - 2^224 - 1. A Word16Set holds an element as
  /// sixteen 28-bit limbs, least significant first; every operation here leaves its result in
  /// that canonical form (each limb below 2^28, the value below p). Flags follow the mask
  /// convention of the point code: -1 (all ones) for true, 0 for false.
  /// </summary>
  internal partial class Ed448Ops {

    /// <summary>Index of the third 7-byte chunk of an encoding; also the word count of a 448-bit scalar.</summary>
    internal const int ThirdChunkOffset = 14;

    /// <summary>All 28 limb bits set; the mask TryUnpackElement compares against.</summary>
    internal const int LimbMaskInt = 0x0FFFFFFF;

    internal const string InvalidBufferLengthMessage = "Invalid buffer length.";
    internal const string NotReducedMessage = "Field element is not reduced.";
    internal const string ZeroSecretMessage = "The shared secret is zero.";

    internal static readonly BigInteger FieldPrime = (BigInteger.One << 448) - (BigInteger.One << 224) - 1;

    private const int LimbBits = 28;
    private const uint LimbMask = 0x0FFFFFFF;

    internal static BigInteger ToInteger(Word16Set a) {
      uint[] limbs = { a.Word1, a.Word2, a.Word3, a.Word4, a.Word5, a.Word6, a.Word7, a.Word8,
          a.Word9, a.Word10, a.Word11, a.Word12, a.Word13, a.Word14, a.Word15, a.Word16 };
      BigInteger value = BigInteger.Zero;
      for (int i = limbs.Length - 1; i >= 0; i--) {
        value = (value << LimbBits) + limbs[i];
      }
      return value;
    }

    /// <summary>Stores value mod p in canonical limbs.</summary>
    internal static void SetInteger(Word16Set r, BigInteger value) {
      value %= FieldPrime;
      if (value.Sign < 0) {
        value += FieldPrime;
      }
      uint[] limbs = new uint[16];
      for (int i = 0; i < limbs.Length; i++) {
        limbs[i] = (uint)(value & LimbMask);
        value >>= LimbBits;
      }
      r.Word1 = limbs[0]; r.Word2 = limbs[1]; r.Word3 = limbs[2]; r.Word4 = limbs[3];
      r.Word5 = limbs[4]; r.Word6 = limbs[5]; r.Word7 = limbs[6]; r.Word8 = limbs[7];
      r.Word9 = limbs[8]; r.Word10 = limbs[9]; r.Word11 = limbs[10]; r.Word12 = limbs[11];
      r.Word13 = limbs[12]; r.Word14 = limbs[13]; r.Word15 = limbs[14]; r.Word16 = limbs[15];
    }

    /// <summary>Copy: r = a.</summary>
    internal static void Copy(ref Word16Set r, Word16Set a) {
      SetInteger(r, ToInteger(a));
    }

    /// <summary>Product: r = a * b.</summary>
    internal static void Multiply(ref Word16Set r, Word16Set a, Word16Set b) {
      SetInteger(r, ToInteger(a) * ToInteger(b));
    }

    /// <summary>Square: r = a^2.</summary>
    internal static void Square(ref Word16Set r, Word16Set a) {
      BigInteger value = ToInteger(a);
      SetInteger(r, value * value);
    }

    /// <summary>Sum: r = a + b.</summary>
    internal static void Add(ref Word16Set r, Word16Set a, Word16Set b) {
      SetInteger(r, ToInteger(a) + ToInteger(b));
    }

    /// <summary>Difference: r = a - b.</summary>
    internal static void Subtract(ref Word16Set r, Word16Set a, Word16Set b) {
      SetInteger(r, ToInteger(a) - ToInteger(b));
    }

    /// <summary>Negation: r = -a.</summary>
    internal static void Negate(ref Word16Set r, Word16Set a) {
      SetInteger(r, -ToInteger(a));
    }

    /// <summary>Product with a small word: r = a * w.</summary>
    internal static void MultiplyWord(ref Word16Set r, Word16Set a, uint w) {
      SetInteger(r, ToInteger(a) * w);
    }

    /// <summary>Adds a small word in place: r = r + w.</summary>
    internal static void AddWord(ref Word16Set r, uint w) {
      SetInteger(r, ToInteger(r) + w);
    }

    /// <summary>Subtracts a small word in place: r = r - w.</summary>
    internal static void SubtractWord(ref Word16Set r, uint w) {
      SetInteger(r, ToInteger(r) - w);
    }

    /// <summary>Sets a to the small word w.</summary>
    internal static void SetWord(Word16Set a, uint w) {
      SetInteger(a, w);
    }

    /// <summary>Sets a to one.</summary>
    internal static void SetOne(Word16Set a) {
      SetInteger(a, BigInteger.One);
    }

    /// <summary>Sets a to zero.</summary>
    internal static void SetZero(Word16Set a) {
      SetInteger(a, BigInteger.Zero);
    }

    /// <summary>Inverse: r = a^(p-2), which is 1/a for nonzero a and 0 for zero.</summary>
    internal static void Invert(ref Word16Set r, Word16Set a) {
      SetInteger(r, BigInteger.ModPow(ToInteger(a), FieldPrime - 2, FieldPrime));
    }

    /// <summary>
    /// Inverse square root: r = a^((p-3)/4), which is 1/sqrt(a) when a is a nonzero square.
    /// </summary>
    internal static void InverseSqrt(ref Word16Set r, Word16Set a) {
      SetInteger(r, BigInteger.ModPow(ToInteger(a), (FieldPrime - 3) / 4, FieldPrime));
    }

    /// <summary>Full reduction to the canonical form that EncodeElement packs.</summary>
    internal static void Reduce(ref Word16Set a) {
      SetInteger(a, ToInteger(a));
    }

    /// <summary>Zero test: -1 when a is 0 mod p, otherwise 0.</summary>
    internal static int ZeroMask(Word16Set a) {
      return (ToInteger(a) % FieldPrime).IsZero ? -1 : 0;
    }

    /// <summary>Swaps the values of a and b when swap is nonzero.</summary>
    internal static void ConditionalSwap(ref Word16Set a, ref Word16Set b, int swap) {
      if (swap != 0) {
        BigInteger first = ToInteger(a);
        SetInteger(a, ToInteger(b));
        SetInteger(b, first);
      }
    }

    /// <summary>Reads the first 56 bytes, little-endian, as fourteen 32-bit words.</summary>
    internal static void ReadWords(ref uint[] words, byte[] input) {
      for (int i = 0; i < ThirdChunkOffset; i++) {
        words[i] = (uint)(input[4 * i] | (input[4 * i + 1] << 8) | (input[4 * i + 2] << 16) | (input[4 * i + 3] << 24));
      }
    }

    /// <summary>
    /// Multiplies the Ed448 base point by a little-endian word scalar; the result is in extended
    /// coordinates with Z = 1 (Lane4 and Lane5 repeat x and y, as LoadEdwardsFromPoint2D does).
    /// </summary>
    internal static void MultiplyBasePoint(WordQuintet result, uint[] scalar) {
      BigInteger x, y;
      Ed448Curve.MultiplyBase(WordsToInteger(scalar), out x, out y);
      SetInteger(result.Lane1, x);
      SetInteger(result.Lane2, y);
      SetOne(result.Lane3);
      SetInteger(result.Lane4, x);
      SetInteger(result.Lane5, y);
    }

    internal static BigInteger WordsToInteger(uint[] words) {
      BigInteger value = BigInteger.Zero;
      for (int i = words.Length - 1; i >= 0; i--) {
        value = (value << 32) + words[i];
      }
      return value;
    }

    internal static void IntegerToWords(BigInteger value, uint[] words) {
      for (int i = 0; i < words.Length; i++) {
        words[i] = (uint)(value & uint.MaxValue);
        value >>= 32;
      }
    }

    /// <summary>
    /// Affine arithmetic on the Edwards curves a*x^2 + y^2 = 1 + d*x^2*y^2 used by the EdDSA code,
    /// in projective coordinates with the complete addition law.
    /// </summary>
    internal sealed class EdwardsCurve {
      private readonly BigInteger prime;
      private readonly BigInteger a;
      private readonly BigInteger d;
      private readonly BigInteger baseX;
      private readonly BigInteger baseY;

      public EdwardsCurve(BigInteger prime, BigInteger a, BigInteger d, BigInteger baseX, BigInteger baseY) {
        this.prime = prime;
        this.a = Mod(a);
        this.d = Mod(d);
        this.baseX = baseX;
        this.baseY = baseY;
      }

      public BigInteger Prime { get { return prime; } }
      public BigInteger D { get { return d; } }
      public BigInteger BaseX { get { return baseX; } }
      public BigInteger BaseY { get { return baseY; } }

      public BigInteger Mod(BigInteger value) {
        value %= prime;
        return value.Sign < 0 ? value + prime : value;
      }

      public BigInteger Inverse(BigInteger value) {
        return BigInteger.ModPow(Mod(value), prime - 2, prime);
      }

      private void Add(ref BigInteger x1, ref BigInteger y1, ref BigInteger z1, BigInteger x2, BigInteger y2, BigInteger z2) {
        BigInteger za = Mod(z1 * z2);
        BigInteger zb = Mod(za * za);
        BigInteger c = Mod(x1 * x2);
        BigInteger e = Mod(y1 * y2);
        BigInteger f = Mod(d * c * e);
        BigInteger g = Mod(zb - f);
        BigInteger h = Mod(zb + f);
        BigInteger x3 = Mod(za * g * ((x1 + y1) * (x2 + y2) - c - e));
        BigInteger y3 = Mod(za * h * (e - a * c));
        z1 = Mod(g * h);
        x1 = x3;
        y1 = y3;
      }

      /// <summary>k * (x, y) in affine coordinates; k = 0 gives the neutral point (0, 1).</summary>
      public void Multiply(BigInteger k, BigInteger x, BigInteger y, out BigInteger rx, out BigInteger ry) {
        BigInteger qx = BigInteger.Zero, qy = BigInteger.One, qz = BigInteger.One;
        BigInteger px = Mod(x), py = Mod(y);
        for (int bit = (int)BitLength(k) - 1; bit >= 0; bit--) {
          Add(ref qx, ref qy, ref qz, qx, qy, qz);
          if (!(k >> bit).IsEven) {
            Add(ref qx, ref qy, ref qz, px, py, BigInteger.One);
          }
        }
        BigInteger zInverse = Inverse(qz);
        rx = Mod(qx * zInverse);
        ry = Mod(qy * zInverse);
      }

      public void MultiplyBase(BigInteger k, out BigInteger rx, out BigInteger ry) {
        Multiply(k, baseX, baseY, out rx, out ry);
      }

      /// <summary>(x1, y1) + (x2, y2) in affine coordinates.</summary>
      public void AddPoints(BigInteger x1, BigInteger y1, BigInteger x2, BigInteger y2, out BigInteger rx, out BigInteger ry) {
        BigInteger z = BigInteger.One;
        Add(ref x1, ref y1, ref z, x2, y2, BigInteger.One);
        BigInteger zInverse = Inverse(z);
        rx = Mod(x1 * zInverse);
        ry = Mod(y1 * zInverse);
      }

      private static long BitLength(BigInteger value) {
        long bits = 0;
        while (!value.IsZero) {
          value >>= 1;
          bits++;
        }
        return bits;
      }
    }

    /// <summary>Ed448 (RFC 8032): x^2 + y^2 = 1 - 39081*x^2*y^2 over GF(2^448 - 2^224 - 1).</summary>
    internal static readonly EdwardsCurve Ed448Curve = new EdwardsCurve(FieldPrime, BigInteger.One, new BigInteger(-39081),
        BigInteger.Parse("224580040295924300187604334099896036246789641632564134246125461686950415467406032909029192869357953282578032075146446173674602635247710"),
        BigInteger.Parse("298819210078481492676017930443930673437544040154080242095928241372331506189835876003536878655418784733982303233503462500531545062832660"));
  }
}
