namespace Asn1Codec {
  using System;
  using System.Numerics;

  /// <summary>
  /// Ed448 scalars (little-endian 32-bit words, modulo the group order q) and the scalar
  /// multiplications of Ed448 signing and verification. Verification works in the cached
  /// (twisted) form that ToCached produces, with the doubling and addition of this class.
  /// </summary>
  internal partial class Ed448Ops {

    /// <summary>The order of the Ed448 base point.</summary>
    internal static readonly BigInteger Ed448Order = (BigInteger.One << 446)
        - BigInteger.Parse("13818066809895115352007386748515426880336692474882178609894547503885");

    private static BigInteger LittleEndianToInteger(byte[] data, int offset, int length) {
      byte[] bytes = new byte[length + 1];
      Array.Copy(data, offset, bytes, 0, length);
      return new BigInteger(bytes);
    }

    private static void IntegerToLittleEndian(BigInteger value, byte[] output, int offset, int length) {
      byte[] bytes = value.ToByteArray();
      for (int i = 0; i < length; i++) {
        output[offset + i] = i < bytes.Length ? bytes[i] : (byte)0;
      }
    }

    /// <summary>
    /// Reads the scalar's words from the first 4 * words.Length bytes; returns all ones when the
    /// value is below the group order and 0 otherwise. The value is kept as read.
    /// </summary>
    public static uint DecodeScalar(ref uint[] words, byte[] input) {
      BigInteger value = LittleEndianToInteger(input, 0, 4 * words.Length);
      IntegerToWords(value, words);
      return value < Ed448Order ? uint.MaxValue : 0u;
    }

    /// <summary>Reduces the first length bytes of data (little-endian) modulo the group order.</summary>
    public static void ReduceWideScalar(ref uint[] words, byte[] data, int length) {
      IntegerToWords(LittleEndianToInteger(data, 0, length) % Ed448Order, words);
    }

    /// <summary>
    /// acc = acc + a * b, each taken over its given word count; with reduce nonzero the result is
    /// reduced modulo the group order.
    /// </summary>
    public static void MultiplyAddScalar(ref uint[] acc, int accWords, uint[] a, int aWords, uint[] b, int bWords, int reduce) {
      BigInteger value = Prefix(acc, accWords) + Prefix(a, aWords) * Prefix(b, bWords);
      if (reduce != 0) {
        value %= Ed448Order;
      }
      uint[] result = new uint[accWords];
      IntegerToWords(value, result);
      Array.Copy(result, acc, accWords);
    }

    private static BigInteger Prefix(uint[] words, int count) {
      uint[] prefix = new uint[count];
      Array.Copy(words, prefix, count);
      return WordsToInteger(prefix);
    }

    /// <summary>Writes the scalar as length little-endian bytes.</summary>
    public static void EncodeScalar(ref byte[] output, uint[] words, int length) {
      IntegerToLittleEndian(WordsToInteger(words), output, 0, length);
    }

    /// <summary>The cached form of scalar * B, using the low bits of the scalar.</summary>
    public static void ScalarMultiplyBaseCached(ref WordFiveSet result, uint[] scalar, int bits) {
      WordQuintet basePoint = new WordQuintet();
      SetInteger(basePoint.Lane1, Ed448Curve.BaseX);
      SetInteger(basePoint.Lane2, Ed448Curve.BaseY);
      SetOne(basePoint.Lane3);
      SetInteger(basePoint.Lane4, Ed448Curve.BaseX);
      SetInteger(basePoint.Lane5, Ed448Curve.BaseY);
      ToCached(ref result, basePoint);
      uint[] low = new uint[scalar.Length];
      IntegerToWords(WordsToInteger(scalar) & ((BigInteger.One << bits) - 1), low);
      ScalarMultiplyCached(ref result, low);
    }

    /// <summary>point = scalar * point in the cached form, by double-and-add with DoubleCached and AddPrecompEntry.</summary>
    public static void ScalarMultiplyCached(ref WordFiveSet point, uint[] scalar) {
      BigInteger k = WordsToInteger(scalar);
      WordFiveSet sum = new WordFiveSet();
      if (k.IsZero) {
        SetIdentityCached(sum);
        CopyCached(ref point, sum);
        return;
      }
      TripleWithWord entry = new TripleWithWord();
      PrecomputeFromCached(ref entry, point);
      CopyCached(ref sum, point);
      int top = 0;
      while ((k >> (top + 1)) > 0) {
        top++;
      }
      for (int bit = top - 1; bit >= 0; bit--) {
        DoubleCached(sum);
        if (!(k >> bit).IsEven) {
          AddPrecompEntry(ref sum, entry);
        }
      }
      CopyCached(ref point, sum);
    }

    /// <summary>True when the two cached points are the same projective point.</summary>
    public static bool CachedPointsEqual(WordFiveSet a, WordFiveSet b) {
      BigInteger az = ToInteger(a.Band3), bz = ToInteger(b.Band3);
      return ((ToInteger(a.Band1) * bz - ToInteger(b.Band1) * az) % FieldPrime).IsZero
          && ((ToInteger(a.Band2) * bz - ToInteger(b.Band2) * az) % FieldPrime).IsZero;
    }

  }
}
