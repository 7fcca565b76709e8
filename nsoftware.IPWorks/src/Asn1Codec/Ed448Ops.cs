/*
 * Implements arithmetic for a 448-bit field whose elements (Word16Set) hold sixteen 28-bit limbs,
 * along with the point formulas built on it. Elements are read from and written to 56-byte
 * little-endian strings, and points to 57 bytes: the y encoding followed by one byte whose top bit
 * is the low bit of x. ComputeSharedSecret runs a constant-pattern ladder over a clamped 56-byte
 * scalar. ScalarMultiplyWithBase takes a separate fixed-point path for one exact input encoding.
 * The remaining methods copy, reset, convert, add and double points held as five lanes
 * (WordQuintet), five bands (WordFiveSet), or precomputed terms (WordTriple, TripleWithWord). Each
 * one mutates only the caller's arguments.
 */
namespace Asn1Codec {
  using System;

  internal partial class Ed448Ops {

    /// <summary>
    /// Splits 56 bytes into eight 7-byte little-endian groups, and each group into a low and a high
    /// 28-bit limb, giving 16 × 28 = 448 bits. It throws when fewer than 56 bytes are given and
    /// ignores any bytes past the 56th. The boolean reports the outcome of the mask test at the
    /// end.
    /// </summary>
    public static bool TryUnpackElement(ref Word16Set element, byte[] input) {
      if (input.Length < 56) {
         throw new InvalidPaddingException(InvalidBufferLengthMessage);
      }
      // Assembling 7 bytes gives a 56-bit value. For example, seven 0xFF bytes give 2^56 − 1,
      // which splits into Word1 = 0x0FFFFFFF and Word2 = 0x0FFFFFFF.
      ulong chunk = ((ulong)(input[0] & 0xFF)) | (((ulong)(input[1] & 0xFF)) << 8)
          | (((ulong)(input[2] & 0xFF)) << 16) | (((ulong)(input[3] & 0xFF)) << 24)
          | (((ulong)(input[4] & 0xFF)) << 32) | (((ulong)(input[5] & 0xFF)) << 40)
          | (((ulong)(input[6] & 0xFF)) << 48);
      element.Word1 = (uint)(chunk & 0x0FFFFFFF);
      // The group is only 56 bits wide, so shifting right by 28 leaves exactly the top 28 bits and
      // no mask is needed.
      element.Word2 = (uint)(chunk >> 28);
      chunk = ((ulong)(input[7] & 0xFF)) | (((ulong)(input[8] & 0xFF)) << 8)
          | (((ulong)(input[9] & 0xFF)) << 16) | (((ulong)(input[10] & 0xFF)) << 24)
          | (((ulong)(input[11] & 0xFF)) << 32) | (((ulong)(input[12] & 0xFF)) << 40)
          | (((ulong)(input[13] & 0xFF)) << 48);
      element.Word3 = (uint)(chunk & 0x0FFFFFFF);
      element.Word4 = (uint)(chunk >> 28);
      // ThirdChunkOffset is used here as the index of the third group's first byte. EncodeElement
      // writes the same group at that same offset.
      chunk = ((ulong)(input[ThirdChunkOffset] & 0xFF)) | (((ulong)(input[15] & 0xFF)) << 8)
          | (((ulong)(input[16] & 0xFF)) << 16) | (((ulong)(input[17] & 0xFF)) << 24)
          | (((ulong)(input[18] & 0xFF)) << 32) | (((ulong)(input[19] & 0xFF)) << 40)
          | (((ulong)(input[20] & 0xFF)) << 48);
      element.Word5 = (uint)(chunk & 0x0FFFFFFF);
      element.Word6 = (uint)(chunk >> 28);
      chunk = ((ulong)(input[21] & 0xFF)) | (((ulong)(input[22] & 0xFF)) << 8)
          | (((ulong)(input[23] & 0xFF)) << 16) | (((ulong)(input[24] & 0xFF)) << 24)
          | (((ulong)(input[25] & 0xFF)) << 32) | (((ulong)(input[26] & 0xFF)) << 40)
          | (((ulong)(input[27] & 0xFF)) << 48);
      element.Word7 = (uint)(chunk & 0x0FFFFFFF);
      element.Word8 = (uint)(chunk >> 28);
      chunk = ((ulong)(input[28] & 0xFF)) | (((ulong)(input[29] & 0xFF)) << 8)
          | (((ulong)(input[30] & 0xFF)) << 16) | (((ulong)(input[31] & 0xFF)) << 24)
          | (((ulong)(input[32] & 0xFF)) << 32) | (((ulong)(input[33] & 0xFF)) << 40)
          | (((ulong)(input[34] & 0xFF)) << 48);
      element.Word9 = (uint)(chunk & 0x0FFFFFFF);
      element.Word10 = (uint)(chunk >> 28);
      chunk = ((ulong)(input[35] & 0xFF)) | (((ulong)(input[36] & 0xFF)) << 8)
          | (((ulong)(input[37] & 0xFF)) << 16) | (((ulong)(input[38] & 0xFF)) << 24)
          | (((ulong)(input[39] & 0xFF)) << 32) | (((ulong)(input[40] & 0xFF)) << 40)
          | (((ulong)(input[41] & 0xFF)) << 48);
      element.Word11 = (uint)(chunk & 0x0FFFFFFF);
      element.Word12 = (uint)(chunk >> 28);
      chunk = ((ulong)(input[42] & 0xFF)) | (((ulong)(input[43] & 0xFF)) << 8)
          | (((ulong)(input[44] & 0xFF)) << 16) | (((ulong)(input[45] & 0xFF)) << 24)
          | (((ulong)(input[46] & 0xFF)) << 32) | (((ulong)(input[47] & 0xFF)) << 40)
          | (((ulong)(input[48] & 0xFF)) << 48);
      element.Word13 = (uint)(chunk & 0x0FFFFFFF);
      element.Word14 = (uint)(chunk >> 28);
      chunk = ((ulong)(input[49] & 0xFF)) | (((ulong)(input[50] & 0xFF)) << 8)
          | (((ulong)(input[51] & 0xFF)) << 16) | (((ulong)(input[52] & 0xFF)) << 24)
          | (((ulong)(input[53] & 0xFF)) << 32) | (((ulong)(input[54] & 0xFF)) << 40)
          | (((ulong)(input[55] & 0xFF)) << 48);
      element.Word15 = (uint)(chunk & 0x0FFFFFFF);
      element.Word16 = (uint)(chunk >> 28);
      // The mask is the bitwise AND of every limb, with Word9 + 1 folded in too. When Word9 equals
      // 0x0FFFFFFF, Word1 through Word9 are left out of the AND entirely.
      int mask = -1;
      if ((element.Word9 ^ 0x0FFFFFFF) != 0) {
         mask &= (int)element.Word1 & (int)element.Word2 & (int)element.Word3 & (int)element.Word4 & (int)element.Word5 & (int)element.Word6 & (int)element.Word7 & (int)element.Word8;
         mask &= (int)element.Word9 + 1;
      }
      mask &= (int)element.Word10 & (int)element.Word11 & (int)element.Word12 & (int)element.Word13 & (int)element.Word14 & (int)element.Word15 & (int)element.Word16;
      // The result depends on the mask compared with LimbMaskInt, so the exact bit pattern built above
      // must be kept.
      return (mask ^ LimbMaskInt) != 0;
    }

    /// <summary>
    /// Writes the low 56 bits of value as 7 little-endian bytes at offset. It then throws if any
    /// bits are left over, so a limb pair wider than 56 bits is rejected rather than silently
    /// truncated.
    /// </summary>
    public static void StoreChunk(byte[] output, ulong value, int offset) {
      for (int i = 0; i <= 6; i++) {
         output[offset + i] = (byte)(value & 0xFF);
         value >>= 8;
      }
      if (value != 0) {
         throw new InvalidPaddingException(NotReducedMessage);
      }
    }

    /// <summary>
    /// Produces the 56-byte form of an element. It works on a reduced copy, so the caller's element
    /// is not changed. Each pair of limbs (low, high) is recombined as low + high·2^28 and stored 7
    /// bytes at a time, at offsets 0, 7, ThirdChunkOffset, 21 and so on up to 49.
    /// </summary>
    public static void EncodeElement(byte[] output, Word16Set element) {
      Word16Set reduced = new Word16Set();
      if (output.Length < 56) {
         throw new InvalidPaddingException(InvalidBufferLengthMessage);
      }
      Copy(ref reduced, element);
      // Reduce runs before packing so that each limb pair fits in 56 bits. Without it, StoreChunk
      // could throw on a value that is valid but not reduced.
      Reduce(ref reduced);
      ulong chunk = reduced.Word1 + (((ulong)reduced.Word2) << 28);
      StoreChunk(output, chunk, 0);
      chunk = reduced.Word3 + (((ulong)reduced.Word4) << 28);
      StoreChunk(output, chunk, 7);
      chunk = reduced.Word5 + (((ulong)reduced.Word6) << 28);
      StoreChunk(output, chunk, ThirdChunkOffset);
      chunk = reduced.Word7 + (((ulong)reduced.Word8) << 28);
      StoreChunk(output, chunk, 21);
      chunk = reduced.Word9 + (((ulong)reduced.Word10) << 28);
      StoreChunk(output, chunk, 28);
      chunk = reduced.Word11 + (((ulong)reduced.Word12) << 28);
      StoreChunk(output, chunk, 35);
      chunk = reduced.Word13 + (((ulong)reduced.Word14) << 28);
      StoreChunk(output, chunk, 42);
      chunk = reduced.Word15 + (((ulong)reduced.Word16) << 28);
      StoreChunk(output, chunk, 49);
    }

    /// <summary>
    /// Returns 1 when the reduced element's encoding is odd and 0 when it is even. It encodes into
    /// a scratch buffer, so the cost is a full Reduce plus packing.
    /// </summary>
    public static int IsNegative(Word16Set element) {
      byte[] encoded = new byte[56];
      EncodeElement(encoded, element);
      return encoded[0] & 1;
    }

    /// <summary>
    /// Inverts count elements with a single Invert call. It builds prefix products in
    /// results[1..count−1], inverts the full product held in results[0], then walks back down,
    /// peeling one factor off each time. For inputs a, b, c: results[1] = a, results[2] = ab,
    /// results[0] = 1/(abc). Then results[2] = ab·1/(abc) = 1/c and results[0] becomes 1/(ab); next
    /// results[1] = a·1/(ab) = 1/b and results[0] = 1/a. results must hold at least count entries.
    /// </summary>
    public static void BatchInvert(ref Word16Set[] results, Word16Set[] inputs, int count) {
      Word16Set temp = new Word16Set();
      if (count == 0) {
         return;
      }
      if (count == 1) {
         Invert(ref results[0], inputs[0]);
         return;
      }
      Copy(ref results[1], inputs[0]);
      int i;
      for (i = 1; i <= count - 2; i++) {
         Multiply(ref results[i + 1], results[i], inputs[i]);
      }
      // results[0] acts as the running accumulator, so it must be written only after every prefix
      // product has been formed.
      Multiply(ref results[0], results[count - 1], inputs[count - 1]);
      Invert(ref temp, results[0]);
      Copy(ref results[0], temp);
      for (i = count - 1; i >= 1; i--) {
         Multiply(ref temp, results[i], results[0]);
         Copy(ref results[i], temp);
         Multiply(ref temp, results[0], inputs[i]);
         Copy(ref results[0], temp);
      }
    }

    /// <summary>
    /// Runs a ladder over 448 scalar bits. It keeps two projective u-values (x2:z2) and (x3:z3),
    /// starting from (1:0) and (u:1), and at the end writes x2/z2 as 56 bytes. All three buffers
    /// must be exactly 56 bytes. An all-zero result throws ZeroSecretMessage after output has
    /// already been written.
    /// </summary>
    public static void ComputeSharedSecret(byte[] scalar, byte[] peerPublic, byte[] output) {
      if (scalar.Length != 56 || peerPublic.Length != 56 || output.Length != 56) {
         throw new InvalidPaddingException(InvalidBufferLengthMessage);
      }
      int i, t, swap, bit;
      byte[] clamped = new byte[56];
      for (i = 0; i <= 55; i++) {
         clamped[i] = scalar[i];
      }
      // Clamping clears the two lowest scalar bits and sets bit 447. For example, a first byte of
      // 0x07 becomes 0x04, and the last byte always has its top bit on.
      clamped[0] &= 252;
      clamped[55] |= 128;
      Word16Set u = new Word16Set();
      // The boolean result of the unpack is not consulted, so the ladder runs on whatever limbs
      // were read.
      TryUnpackElement(ref u, peerPublic);
      Word16Set x2 = new Word16Set();
      SetOne(x2);
      Word16Set z2 = new Word16Set();
      SetZero(z2);
      Word16Set x3 = new Word16Set();
      Copy(ref x3, u);
      Word16Set z3 = new Word16Set();
      SetOne(z3);
      Word16Set tmpA = new Word16Set();
      Word16Set tmpB = new Word16Set();
      swap = 0;
      for (t = 447; t >= 0; t--) {
         // Bit t sits in byte t/8 at position t mod 8. For t = 447 that is byte 55, bit 7, which
         // clamping forced to 1.
         bit = (clamped[t / 8] & 0xFF) >> (t & 7);
         bit &= 1;
         // swap carries the previous bit, so XOR with the current bit swaps only when consecutive
         // bits differ. Bits 1 then 1 swap once and leave the pair swapped, and the swap after the
         // loop undoes the last pending state. This avoids branching on secret bits.
         swap ^= bit;
         ConditionalSwap(ref x2, ref x3, swap);
         ConditionalSwap(ref z2, ref z3, swap);
         swap = bit;
         // One combined ladder step updates both pairs together. The order of the scratch writes
         // matters because z2, x2 and x3 are reused as temporaries before their final values are
         // set.
         Add(ref tmpA, x2, z2);
         Subtract(ref tmpB, x2, z2);
         Subtract(ref z2, x3, z3);
         Multiply(ref x2, tmpA, z2);
         Add(ref z2, z3, x3);
         Multiply(ref x3, tmpB, z2);
         Subtract(ref z3, x2, x3);
         Square(ref z2, z3);
         Multiply(ref z3, u, z2);
         Add(ref z2, x2, x3);
         Square(ref x3, z2);
         Square(ref z2, tmpA);
         Square(ref tmpA, tmpB);
         Multiply(ref x2, z2, tmpA);
         Subtract(ref tmpB, z2, tmpA);
         // The small constant 39081 is applied with MultiplyWord rather than a full Multiply.
         MultiplyWord(ref tmpA, tmpB, 39081);
         Add(ref tmpA, tmpA, z2);
         Multiply(ref z2, tmpB, tmpA);
      }
      ConditionalSwap(ref x2, ref x3, swap);
      ConditionalSwap(ref z2, ref z3, swap);
      // Inverting z2 in place relies on Invert accepting the same element as both source and
      // destination.
      Invert(ref z2, z2);
      Multiply(ref u, x2, z2);

      EncodeElement(output, u);
      // The OR over all 56 bytes is zero only when every output byte is zero, and that case
      // throws.
      byte nonZero = 0;
      for (i = 0; i <= 55; i++) {
         nonZero |= output[i];
      }
      if (nonZero == 0) {
         throw new InvalidPaddingException(ZeroSecretMessage);
      }
    }

    /// <summary>
    /// When point is exactly the byte 5 followed by 55 zero bytes, it clamps the scalar the same
    /// way as ComputeSharedSecret, reads it into words, runs MultiplyBasePoint, and outputs
    /// (Lane2/Lane1)² from the resulting point. Any other point goes through the generic ladder.
    /// All buffers must be 56 bytes.
    /// </summary>
    public static void ScalarMultiplyWithBase(byte[] scalar, byte[] point, byte[] output) {
      if (scalar.Length != 56 || point.Length != 56 || output.Length != 56) {
         throw new InvalidPaddingException(InvalidBufferLengthMessage);
      }
      bool isBasePoint = true;
      if (point[0] == 5) {
         int i;
         byte rest = 0;
         // Any nonzero byte after the first disqualifies the shortcut, so 5 followed by a stray
         // nonzero byte takes the ladder path.
         for (i = 1; i <= 55; i++) {
            rest |= point[i];
         }
         if (rest != 0) {
            isBasePoint = false;
         }
      }
      else
      {
         isBasePoint = false;
      }
      if (isBasePoint) {
         byte[] clamped = new byte[56];
         System.Array.Copy(scalar, 0, clamped, 0, clamped.Length);
         clamped[0] &= 252;
         clamped[55] |= 128;
         uint[] scalarWords = new uint[ThirdChunkOffset];
         ReadWords(ref scalarWords, clamped);
         WordQuintet product = new WordQuintet();
         MultiplyBasePoint(product, scalarWords);
         Word16Set ySquared = new Word16Set();
         // Computes Lane2² · (Lane1²)⁻¹ with one inversion. Unlike the ladder path, this path does
         // not reject an all-zero result.
         Square(ref ySquared, product.Lane2);
         Word16Set xSquared = new Word16Set();
         Square(ref xSquared, product.Lane1);
         Word16Set inverse = new Word16Set();
         Invert(ref inverse, xSquared);
         Multiply(ref xSquared, ySquared, inverse);
         EncodeElement(output, xSquared);
      }
      else
      {
         ComputeSharedSecret(scalar, point, output);
      }
    }

    public static void CopyPoint2D(ref WordPair target, WordPair source) {
      Copy(ref target.Lower, source.Lower);
      Copy(ref target.Upper, source.Upper);
    }

    public static void CopyEdwards(ref WordQuintet target, WordQuintet source) {
      Copy(ref target.Lane1, source.Lane1);
      Copy(ref target.Lane2, source.Lane2);
      Copy(ref target.Lane3, source.Lane3);
      Copy(ref target.Lane4, source.Lane4);
      Copy(ref target.Lane5, source.Lane5);
    }

    public static void CopyCached(ref WordFiveSet target, WordFiveSet source) {
      Copy(ref target.Band1, source.Band1);
      Copy(ref target.Band2, source.Band2);
      Copy(ref target.Band3, source.Band3);
      Copy(ref target.Band4, source.Band4);
      Copy(ref target.Band5, source.Band5);
    }

    public static void CopyTerms(ref WordTriple target, WordTriple source) {
      Copy(ref target.Pivot, source.Pivot);
      Copy(ref target.Offset, source.Offset);
      Copy(ref target.Scale, source.Scale);
    }

    public static void CopyPrecompEntry(ref TripleWithWord target, TripleWithWord source) {
      CopyTerms(ref target.Core, source.Core);
      Copy(ref target.Extra, source.Extra);
    }

    /// <summary>
    /// The identity has Lower = 0 and Upper = 1.
    /// </summary>
    public static void SetIdentityPoint2D(WordPair point) {
      SetZero(point.Lower);
      SetOne(point.Upper);
    }

    /// <summary>
    /// Lanes 1 to 3 become (0, 1, 1). Lanes 4 and 5 are both zero, so their product is still 0,
    /// matching Lane1·Lane2/Lane3 = 0.
    /// </summary>
    public static void SetIdentityEdwards(WordQuintet point) {
      SetZero(point.Lane1);
      SetOne(point.Lane2);
      SetOne(point.Lane3);
      SetZero(point.Lane4);
      SetZero(point.Lane5);
    }

    public static void SetIdentityCached(WordFiveSet point) {
      SetZero(point.Band1);
      SetOne(point.Band2);
      SetOne(point.Band3);
      SetZero(point.Band4);
      SetZero(point.Band5);
    }

    /// <summary>
    /// Every term is set to zero, not to a neutral point.
    /// </summary>
    public static void SetIdentityTerms(WordTriple terms) {
      SetZero(terms.Pivot);
      SetZero(terms.Offset);
      SetZero(terms.Scale);
    }

    public static void SetIdentityEntry(TripleWithWord entry) {
      SetIdentityTerms(entry.Core);
      SetZero(entry.Extra);
    }

    /// <summary>
    /// Sets Z = 1 and duplicates x and y into lanes 4 and 5, so that Lane4·Lane5 equals
    /// Lane1·Lane2/Lane3.
    /// </summary>
    public static void LoadEdwardsFromPoint2D(ref WordQuintet target, WordPair source) {
      Copy(ref target.Lane1, source.Lower);
      Copy(ref target.Lane2, source.Upper);
      SetOne(target.Lane3);
      Copy(ref target.Lane4, source.Lower);
      Copy(ref target.Lane5, source.Upper);
    }

    public static void LoadCachedFromAffine(ref WordFiveSet target, WordDuo source) {
      Copy(ref target.Band1, source.Lead);
      Copy(ref target.Band2, source.Follow);
      SetOne(target.Band3);
      Copy(ref target.Band4, source.Lead);
      Copy(ref target.Band5, source.Follow);
    }

    /// <summary>
    /// Normalizes by one inversion of Lane3 to get affine x and y. It writes y into bytes 0–55 and
    /// puts x's low bit into bit 7 of byte 56, clearing the other seven bits. output must have at
    /// least 57 bytes.
    /// </summary>
    public static void EncodePoint(byte[] output, WordQuintet point) {
      Word16Set x = new Word16Set();
      Word16Set y = new Word16Set();
      Word16Set zInverse = new Word16Set();
      if (output.Length < 57) {
         throw new InvalidPaddingException(InvalidBufferLengthMessage);
      }
      Invert(ref zInverse, point.Lane3);
      Multiply(ref x, point.Lane1, zInverse);
      Multiply(ref y, point.Lane2, zInverse);
      EncodeElement(output, y);
      output[56] = (byte)((IsNegative(x) << 7) & 255);
    }

    /// <summary>
    /// Rebuilds a point from 57 bytes. It reads y, forms x² = (y² − 1) / −(39081·y² + 1), takes x =
    /// x²·InverseSqrt(x²), and negates x if its low bit disagrees with bit 7 of byte 56. It returns
    /// false only when TryUnpackElement does. Lane4 is used as scratch for y² before it receives
    /// its final value.
    /// </summary>
    public static bool TryDecodePoint(ref WordQuintet point, byte[] input) {
      if (input.Length < 57) {
         throw new InvalidPaddingException(InvalidBufferLengthMessage);
      }
      if (!TryUnpackElement(ref point.Lane2, input)) {
         return false;
      }
      Square(ref point.Lane4, point.Lane2);
      MultiplyWord(ref point.Lane5, point.Lane4, 39081);
      AddWord(ref point.Lane5, 1);
      Negate(ref point.Lane5, point.Lane5);
      // Lane4 still holds y² here, so subtracting 1 turns it into the numerator y² − 1.
      SubtractWord(ref point.Lane4, 1);
      Invert(ref point.Lane5, point.Lane5);
      Multiply(ref point.Lane3, point.Lane4, point.Lane5);
      InverseSqrt(ref point.Lane4, point.Lane3);
      // Multiplying x² by its inverse square root gives a root of x², provided InverseSqrt
      // returned one. The sign bit then picks between the two roots.
      Multiply(ref point.Lane1, point.Lane3, point.Lane4);
      if (IsNegative(point.Lane1) != ((input[56] & 255) >> 7)) {
         Negate(ref point.Lane1, point.Lane1);
      }
      // The point leaves in the same shape LoadEdwardsFromPoint2D produces: Z = 1 and lanes 4, 5
      // holding copies of x and y.
      SetOne(point.Lane3);
      Copy(ref point.Lane4, point.Lane1);
      Copy(ref point.Lane5, point.Lane2);
      return true;
    }

    /// <summary>
    /// Adds a precomputed entry to a band-form point in place. It reads the product Band5·Band4 as
    /// the point's extra coordinate and forms (Y−X)·Pivot, (X+Y)·Offset and Scale·Band5·Band4. It
    /// writes Band4 = E and Band5 = H, so afterwards Band1·Band2 = Band3·Band4·Band5 holds. That is
    /// the relation the next call relies on.
    /// </summary>
    public static void MixedAddition(ref WordFiveSet point, WordTriple terms) {
      Word16Set t0 = new Word16Set();
      Word16Set t1 = new Word16Set();
      Subtract(ref t1, point.Band2, point.Band1);
      Multiply(ref t0, terms.Pivot, t1);
      Add(ref t1, point.Band1, point.Band2);
      Multiply(ref point.Band2, terms.Offset, t1);
      // This read must happen before Band4 and Band5 are overwritten two lines later.
      Multiply(ref t1, point.Band5, point.Band4);
      Multiply(ref point.Band1, terms.Scale, t1);
      Add(ref point.Band5, t0, point.Band2);
      Subtract(ref point.Band4, point.Band2, t0);
      Subtract(ref point.Band2, point.Band3, point.Band1);
      Add(ref t0, point.Band1, point.Band3);
      Multiply(ref point.Band3, t0, point.Band2);
      Multiply(ref point.Band1, point.Band2, point.Band4);
      Multiply(ref point.Band2, t0, point.Band5);
    }

    /// <summary>
    /// Same as MixedAddition, but with Pivot and Offset exchanged and the sign of the Band1 term
    /// flipped. For terms built by PrecomputeEntry (Pivot = y−x, Offset = x+y, Scale a multiple of
    /// x·y), this amounts to adding the entry's point with x negated.
    /// </summary>
    public static void MixedAdditionSwapped(ref WordFiveSet point, WordTriple terms) {
      Word16Set t0 = new Word16Set();
      Word16Set t1 = new Word16Set();
      Subtract(ref t1, point.Band2, point.Band1);
      Multiply(ref t0, terms.Offset, t1);
      Add(ref t1, point.Band1, point.Band2);
      Multiply(ref point.Band2, terms.Pivot, t1);
      Multiply(ref t1, point.Band5, point.Band4);
      Multiply(ref point.Band1, terms.Scale, t1);
      Add(ref point.Band5, t0, point.Band2);
      Subtract(ref point.Band4, point.Band2, t0);
      Add(ref point.Band2, point.Band1, point.Band3);
      Subtract(ref t0, point.Band3, point.Band1);
      Multiply(ref point.Band3, t0, point.Band2);
      Multiply(ref point.Band1, point.Band2, point.Band4);
      Multiply(ref point.Band2, t0, point.Band5);
    }

    /// <summary>
    /// Scales Band3 by the entry's Extra before the mixed addition, so the formula sees the product
    /// of the point's Band3 and the entry's factor. That factor is 2 for entries from
    /// PrecomputeEntry.
    /// </summary>
    public static void AddPrecompEntry(ref WordFiveSet point, TripleWithWord entry) {
      Word16Set product = new Word16Set();
      Multiply(ref product, point.Band3, entry.Extra);
      Copy(ref point.Band3, product);
      MixedAddition(ref point, entry.Core);
    }

    public static void AddPrecompEntryAlt(ref WordFiveSet point, TripleWithWord entry) {
      Word16Set product = new Word16Set();
      Multiply(ref product, point.Band3, entry.Extra);
      Copy(ref point.Band3, product);
      MixedAdditionSwapped(ref point, entry.Core);
    }

    /// <summary>
    /// Doubles a band-form point in place using only Band1 to Band3. It forms X²+Y², 2XY from
    /// (X+Y)² − (X²+Y²), Y²−X², and 2Z². It then leaves Band4 = 2XY and Band5 = X²+Y² as the factor
    /// pair for the next addition.
    /// </summary>
    public static void DoubleCached(WordFiveSet point) {
      Word16Set t0 = new Word16Set();
      Word16Set t1 = new Word16Set();
      Word16Set t2 = new Word16Set();
      Square(ref t2, point.Band1);
      Square(ref t0, point.Band2);
      Add(ref point.Band5, t2, t0);
      Add(ref point.Band4, point.Band2, point.Band1);
      Square(ref t1, point.Band4);
      Subtract(ref point.Band4, t1, point.Band5);
      Subtract(ref t1, t0, t2);
      Square(ref point.Band1, point.Band3);
      Add(ref point.Band3, point.Band1, point.Band1);
      Subtract(ref t0, point.Band3, t1);
      Multiply(ref point.Band3, t1, t0);
      Multiply(ref point.Band1, t0, point.Band4);
      Multiply(ref point.Band2, t1, point.Band5);
    }

    /// <summary>
    /// Doubles a lane-form point in place with the same shape as DoubleCached. The difference is
    /// that the Z factor is built from X²+Y² rather than Y²−X²: Z = (X²+Y²)(2Z² − (X²+Y²)).
    /// </summary>
    public static void DoubleEdwards(WordQuintet point) {
      Word16Set t0 = new Word16Set();
      Word16Set t1 = new Word16Set();
      Word16Set t2 = new Word16Set();
      Square(ref t2, point.Lane1);
      Square(ref t0, point.Lane2);
      Add(ref t1, t2, t0);
      Add(ref point.Lane4, point.Lane2, point.Lane1);
      Square(ref point.Lane5, point.Lane4);
      Subtract(ref point.Lane4, point.Lane5, t1);
      Subtract(ref point.Lane5, t0, t2);
      Square(ref point.Lane1, point.Lane3);
      Add(ref point.Lane3, point.Lane1, point.Lane1);
      Subtract(ref t0, point.Lane3, t1);
      Multiply(ref point.Lane3, t1, t0);
      Multiply(ref point.Lane1, t0, point.Lane4);
      Multiply(ref point.Lane2, t1, point.Lane5);
    }

    /// <summary>
    /// Adds other into point. It forms A = Z1Z2, C = X1X2, D = Y1Y2, E = 39081·C·D, then A² ± E,
    /// and the cross term (X1+Y1)(X2+Y2) − C − D. Lanes 4 and 5 end as A(A²+E) and A(A²−E) rather
    /// than copies of x and y.
    /// </summary>
    public static void AddEdwards(ref WordQuintet point, WordQuintet other) {
      Word16Set xx = new Word16Set();
      Multiply(ref xx, point.Lane1, other.Lane1);
      Word16Set yy = new Word16Set();
      Multiply(ref yy, point.Lane2, other.Lane2);
      Word16Set zz = new Word16Set();
      Multiply(ref zz, point.Lane3, other.Lane3);
      Word16Set t0 = new Word16Set();
      Multiply(ref t0, xx, yy);
      Word16Set t1 = new Word16Set();
      MultiplyWord(ref t1, t0, 39081);
      Square(ref t0, zz);
      Word16Set t2 = new Word16Set();
      Add(ref t2, t0, t1);
      Word16Set t3 = new Word16Set();
      Subtract(ref t3, t0, t1);
      Multiply(ref point.Lane4, zz, t2);
      Multiply(ref point.Lane5, zz, t3);
      Multiply(ref point.Lane3, t2, t3);
      Subtract(ref t0, yy, xx);
      // X1+Y1 has to be taken before the next line overwrites Lane2.
      Add(ref t1, point.Lane1, point.Lane2);
      Multiply(ref point.Lane2, point.Lane5, t0);
      Add(ref t0, other.Lane1, other.Lane2);
      Multiply(ref zz, t1, t0);
      Subtract(ref t2, zz, xx);
      Subtract(ref zz, t2, yy);
      Multiply(ref point.Lane1, point.Lane4, zz);
    }

    /// <summary>
    /// Despite the name, reads only source Lane1 to Lane3 and nothing from target. It writes into
    /// target the same doubling pattern as DoubleCached: Band3 = (Y²−X²)(2Z²−X²−Y²), Band4 = 2XY,
    /// Band5 = X²+Y².
    /// </summary>
    public static void AddEdwardsToCached(ref WordFiveSet target, WordQuintet source) {
      Word16Set temp = new Word16Set();
      Square(ref target.Band1, source.Lane1);
      Square(ref target.Band3, source.Lane2);
      Add(ref target.Band5, target.Band1, target.Band3);
      Add(ref target.Band4, source.Lane2, source.Lane1);
      Square(ref temp, target.Band4);
      Subtract(ref target.Band4, temp, target.Band5);
      Subtract(ref temp, target.Band3, target.Band1);
      Square(ref target.Band1, source.Lane3);
      Add(ref target.Band3, target.Band1, target.Band1);
      Subtract(ref target.Band2, target.Band3, target.Band5);
      Multiply(ref target.Band3, temp, target.Band2);
      Multiply(ref target.Band1, target.Band2, target.Band4);
      Multiply(ref target.Band2, temp, target.Band5);
    }

    /// <summary>
    /// Reads only source Band1 to Band3 and fills every target lane with the DoubleCached pattern:
    /// Lane3 = (X²+Y²)(2Z²−(Y²−X²)), Lane4 = 2XY, Lane5 = Y²−X².
    /// </summary>
    public static void AddCachedToEdwards(ref WordQuintet target, WordFiveSet source) {
      Word16Set temp = new Word16Set();
      Square(ref target.Lane1, source.Band1);
      Square(ref target.Lane3, source.Band2);
      Add(ref temp, target.Lane1, target.Lane3);
      Add(ref target.Lane4, source.Band2, source.Band1);
      Square(ref target.Lane5, target.Lane4);
      Subtract(ref target.Lane4, target.Lane5, temp);
      Subtract(ref target.Lane5, target.Lane3, target.Lane1);
      Square(ref target.Lane1, source.Band3);
      Add(ref target.Lane3, target.Lane1, target.Lane1);
      Subtract(ref target.Lane2, target.Lane3, target.Lane5);
      Multiply(ref target.Lane3, temp, target.Lane2);
      Multiply(ref target.Lane1, target.Lane2, target.Lane4);
      Multiply(ref target.Lane2, temp, target.Lane5);
    }

    /// <summary>
    /// Turns an affine pair (Lead = x, Follow = y) into addition terms: Pivot = y−x, Offset = x+y,
    /// Scale = −78164·x·y, Extra = 2. MixedAddition and MixedAdditionSwapped consume these.
    /// </summary>
    public static void PrecomputeEntry(ref TripleWithWord entry, WordDuo point) {
      Subtract(ref entry.Core.Pivot, point.Follow, point.Lead);
      Add(ref entry.Core.Offset, point.Lead, point.Follow);
      Multiply(ref entry.Core.Scale, point.Follow, point.Lead);
      MultiplyWord(ref entry.Extra, entry.Core.Scale, 78164);
      // Extra serves as scratch for the scaled product, so this negation must come before SetWord
      // overwrites Extra with 2.
      Negate(ref entry.Core.Scale, entry.Extra);
      SetWord(entry.Extra, 2);
    }

    /// <summary>
    /// Same terms as PrecomputeEntry, but from a band-form point. It uses Band5·Band4 in place of
    /// x·y and sets Extra = 2·Band3, so entries built from non-normalized points carry their own Z
    /// factor.
    /// </summary>
    public static void PrecomputeFromCached(ref TripleWithWord entry, WordFiveSet point) {
      Subtract(ref entry.Core.Pivot, point.Band2, point.Band1);
      Add(ref entry.Core.Offset, point.Band1, point.Band2);
      Multiply(ref entry.Core.Scale, point.Band5, point.Band4);
      MultiplyWord(ref entry.Extra, entry.Core.Scale, 78164);
      Negate(ref entry.Core.Scale, entry.Extra);
      Add(ref entry.Extra, point.Band3, point.Band3);
    }

    /// <summary>
    /// Rebuilds band form from an entry. Offset + Pivot and Offset − Pivot give 2y and 2x for
    /// PrecomputeEntry terms. With Extra = 2 the result is (4x, 4y, 4) with Band4 = 2x and Band5 =
    /// 2y, so Band4·Band5 = 4xy = Band1·Band2/Band3.
    /// </summary>
    public static void ConvertPrecompEntry(ref WordFiveSet target, TripleWithWord entry) {
      Add(ref target.Band5, entry.Core.Offset, entry.Core.Pivot);
      Subtract(ref target.Band4, entry.Core.Offset, entry.Core.Pivot);
      Multiply(ref target.Band1, entry.Extra, target.Band4);
      Multiply(ref target.Band2, entry.Extra, target.Band5);
      Square(ref target.Band3, entry.Extra);
    }

    /// <summary>
    /// Like ConvertPrecompEntry, but without the Extra scaling. Band3 is set to one, and for
    /// PrecomputeEntry terms Band1 = 2x and Band2 = 2y.
    /// </summary>
    public static void ComputeAddSub(ref WordFiveSet target, WordTriple terms) {
      Add(ref target.Band2, terms.Offset, terms.Pivot);
      Subtract(ref target.Band1, terms.Offset, terms.Pivot);
      SetOne(target.Band3);
      Copy(ref target.Band4, target.Band1);
      Copy(ref target.Band5, target.Band2);
    }

    /// <summary>
    /// Reads lanes 1 to 3 and builds t1 = (Y−Z)²·Z·X and t2 = (Y−Z)³·(Y+Z)·(Z·X)². Then result =
    /// t1·InverseSqrt(t2). When t2 has an exact inverse root, result² = (Y−Z)/(Y+Z), obtained with
    /// a single inverse-root call.
    /// </summary>
    public static void ComputeRatio(ref Word16Set result, WordQuintet point) {
      Word16Set t0 = new Word16Set();
      Subtract(ref t0, point.Lane2, point.Lane3);
      Add(ref result, point.Lane3, point.Lane2);
      Word16Set t1 = new Word16Set();
      Multiply(ref t1, point.Lane3, point.Lane1);
      Word16Set t2 = new Word16Set();
      Multiply(ref t2, t0, t1);
      Multiply(ref t1, t2, t0);
      Multiply(ref t0, t2, result);
      Multiply(ref t2, t1, t0);
      InverseSqrt(ref t0, t2);
      Multiply(ref result, t1, t0);
      Square(ref t1, t0);
      Multiply(ref t0, t2, t1);
    }

    /// <summary>
    /// Forms X·Y and X²+Y² (as (X+Y)² − 2XY) and Z⁴. It scales by the constant 39082 twice with
    /// alternating negations, combines everything into one value t2, and takes its inverse square
    /// root once. The returned element is that root times a multiple of X²+Y², times X·Y.
    /// </summary>
    public static void SqrtRatio(ref Word16Set result, WordFiveSet point) {
      Word16Set t0 = new Word16Set();
      Word16Set t1 = new Word16Set();
      Word16Set t2 = new Word16Set();
      Word16Set t3 = new Word16Set();
      Multiply(ref t3, point.Band2, point.Band1);
      Add(ref result, point.Band2, point.Band1);
      Square(ref t1, result);
      Add(ref t2, t3, t3);
      Subtract(ref result, t1, t2);
      Square(ref t2, point.Band3);
      Square(ref t1, t2);
      Add(ref t2, result, result);
      MultiplyWord(ref result, t2, 39082);
      Negate(ref t2, result);
      MultiplyWord(ref t0, t2, 39082);
      Negate(ref result, t0);
      Multiply(ref t0, t2, t1);
      Multiply(ref t2, result, t0);
      InverseSqrt(ref t0, t2);
      Multiply(ref t1, result, t0);
      Square(ref result, t0);
      Multiply(ref t0, t2, result);
      Multiply(ref result, t1, t3);
    }

    /// <summary>
    /// Maps a lane-form point to band form with Band3 = 1. It builds B = (Z−Y)(Z−X)·Y and one
    /// inverse square root of B²·(Z²−X²), giving s = B·root with s² = 1/(Z²−X²) when the root is
    /// exact. It outputs Band1 = X·s and Band2 = Y·s, and duplicates both into Band4 and Band5.
    /// </summary>
    public static void ToCached(ref WordFiveSet target, WordQuintet point) {
      Square(ref target.Band2, point.Lane3);
      Square(ref target.Band3, point.Lane1);
      Subtract(ref target.Band5, target.Band2, target.Band3);
      Subtract(ref target.Band3, point.Lane3, point.Lane1);
      Multiply(ref target.Band2, target.Band3, point.Lane2);
      Subtract(ref target.Band3, point.Lane3, point.Lane2);
      Multiply(ref target.Band1, target.Band3, target.Band2);
      Multiply(ref target.Band4, target.Band1, target.Band5);
      Multiply(ref target.Band2, target.Band1, target.Band4);
      // A single InverseSqrt call serves both the normalization and the square root, which saves a
      // second costly exponentiation.
      InverseSqrt(ref target.Band4, target.Band2);
      Multiply(ref target.Band5, target.Band1, target.Band4);
      Square(ref target.Band1, target.Band4);
      Multiply(ref target.Band4, target.Band2, target.Band1);
      Multiply(ref target.Band1, point.Lane1, target.Band5);
      Multiply(ref target.Band2, point.Lane2, target.Band5);
      // Band3 holds Z−Y at this point. The ZeroMask-derived word adjusts Band2 for the case Z = Y
      // without branching.
      int  mask = -ZeroMask(target.Band3);
      AddWord(ref target.Band2, (uint) mask);
      SetOne(target.Band3);
      Copy(ref target.Band4, target.Band1);
      Copy(ref target.Band5, target.Band2);
    }

    /// <summary>
    /// Mirror of ToCached in the other direction, with + wherever ToCached has −. It uses
    /// (Z+Y)(Z+X)·Y and Z²+X², sets s² = 1/(Z²+X²) when the root is exact, and leaves Lane3 = 1
    /// with Lane4 and Lane5 copying x and y.
    /// </summary>
    public static void FromCached(ref WordQuintet target, WordFiveSet point) {
      Square(ref target.Lane2, point.Band3);
      Square(ref target.Lane3, point.Band1);
      Add(ref target.Lane5, target.Lane2, target.Lane3);
      Add(ref target.Lane3, point.Band3, point.Band1);
      Multiply(ref target.Lane2, target.Lane3, point.Band2);
      Add(ref target.Lane3, point.Band3, point.Band2);
      Multiply(ref target.Lane1, target.Lane3, target.Lane2);
      Multiply(ref target.Lane4, target.Lane1, target.Lane5);
      Multiply(ref target.Lane2, target.Lane1, target.Lane4);
      InverseSqrt(ref target.Lane4, target.Lane2);
      Multiply(ref target.Lane5, target.Lane1, target.Lane4);
      Square(ref target.Lane1, target.Lane4);
      Multiply(ref target.Lane4, target.Lane2, target.Lane1);
      Multiply(ref target.Lane1, point.Band1, target.Lane5);
      Multiply(ref target.Lane2, point.Band2, target.Lane5);
      int  mask = -ZeroMask(target.Lane3);
      AddWord(ref target.Lane2, (uint) mask);
      SetOne(target.Lane3);
      Copy(ref target.Lane4, target.Lane1);
      Copy(ref target.Lane5, target.Lane2);
    }

    /// <summary>
    /// Combines a doubling-style step with the ToCached map. It uses 4(Z²−X²), (Z−X)·Y and (Z−Y),
    /// so one inverse square root yields s with s² = 1/(4(Z²−X²)) when exact. It then forms Band1
    /// and Band2 from (X−Y) and (X+Y) terms scaled by s. Each is adjusted by a ZeroMask word for Z
    /// = X and Z = Y respectively.
    /// </summary>
    public static void DoubleAndConvert(ref WordFiveSet target, WordQuintet point) {
      Word16Set t0 = new Word16Set();
      Word16Set t1 = new Word16Set();
      Square(ref target.Band5, point.Lane3);
      Square(ref target.Band2, point.Lane1);
      Subtract(ref target.Band3, target.Band5, target.Band2);
      Add(ref target.Band2, target.Band3, target.Band3);
      Add(ref target.Band5, target.Band2, target.Band2);
      Subtract(ref target.Band2, point.Lane3, point.Lane1);
      Multiply(ref target.Band1, target.Band2, point.Lane2);
      Subtract(ref target.Band3, point.Lane3, point.Lane2);
      Multiply(ref target.Band4, target.Band3, target.Band1);
      Multiply(ref t1, target.Band4, target.Band5);
      Multiply(ref target.Band1, target.Band4, t1);
      InverseSqrt(ref t0, target.Band1);
      Multiply(ref target.Band5, target.Band4, t0);
      Square(ref t1, t0);
      Multiply(ref target.Band4, target.Band1, t1);
      Add(ref t1, point.Lane2, point.Lane1);
      Subtract(ref t0, point.Lane1, point.Lane2);
      Multiply(ref target.Band1, target.Band4, t0);
      Add(ref t0, target.Band1, t1);
      Subtract(ref target.Band4, t1, target.Band1);
      Multiply(ref target.Band1, t0, target.Band5);
      int  flag = ZeroMask(target.Band2);
      int  mask = -flag;
      AddWord(ref target.Band1, (uint) mask);
      Multiply(ref target.Band2, target.Band4, target.Band5);
      flag = ZeroMask(target.Band3);
      mask = -flag;
      AddWord(ref target.Band2, (uint) mask);
      // Band3 becomes 1 plus the ZeroMask result for Y rather than a fixed one.
      mask = ZeroMask(point.Lane2);
      flag = mask + 1;
      SetWord(target.Band3, (uint) flag);
      Copy(ref target.Band4, target.Band1);
      Copy(ref target.Band5, target.Band2);
    }

    /// <summary>
    /// Same 57-byte layout as EncodePoint, after converting the band-form point back to lanes.
    /// Because FromCached leaves Lane3 at one, the inversion yields one and x, y are Lane1 and
    /// Lane2.
    /// </summary>
    public static void EncodeCachedPoint(byte[] output, WordFiveSet point) {
      WordQuintet edwards = new WordQuintet();
      Word16Set x = new Word16Set();
      Word16Set y = new Word16Set();
      Word16Set zInverse = new Word16Set();
      if (output.Length < 57) {
         throw new InvalidPaddingException(InvalidBufferLengthMessage);
      }
      FromCached(ref edwards, point);
      Invert(ref zInverse, edwards.Lane3);
      Multiply(ref x, edwards.Lane1, zInverse);
      Multiply(ref y, edwards.Lane2, zInverse);
      EncodeElement(output, y);
      output[56] = (byte)((IsNegative(x) << 7) & 255);
    }

    /// <summary>
    /// Despite the name, it returns the OR of two ZeroMask flags: one for e·r² − 1 where r =
    /// InverseSqrt(e), and one for e itself. It therefore flags both zero and any element whose
    /// inverse-root check comes out to one.
    /// </summary>
    public static int IsZero(Word16Set element) {
      Word16Set t0 = new Word16Set();
      InverseSqrt(ref t0, element);
      Word16Set t1 = new Word16Set();
      Square(ref t1, t0);
      Multiply(ref t0, element, t1);
      SubtractWord(ref t0, 1);
      int flagA = ZeroMask(t0);
      int  flagB = ZeroMask(element);
      return flagA | flagB;
    }

    /// <summary>
    /// Applies IsZero to Z² − X², the quantity whose root ToCached and DoubleAndConvert take.
    /// </summary>
    public static int EdwardsZeroCheck(WordQuintet point) {
      Word16Set difference = new Word16Set();
      Word16Set xSquared = new Word16Set();
      Word16Set zSquared = new Word16Set();
      Square(ref zSquared, point.Lane3);
      Square(ref xSquared, point.Lane1);
      Subtract(ref difference, zSquared, xSquared);
      return IsZero(difference);
    }

    /// <summary>
    /// Applies IsZero to X² + Z², the quantity whose root FromCached takes.
    /// </summary>
    public static int CachedZeroCheck(WordFiveSet point) {
      Word16Set sum = new Word16Set();
      Word16Set xSquared = new Word16Set();
      Word16Set zSquared = new Word16Set();
      Square(ref zSquared, point.Band3);
      Square(ref xSquared, point.Band1);
      Add(ref sum, xSquared, zSquared);
      return IsZero(sum);
    }

    /// <summary>
    /// Builds from input v the values v²+1, 4v² − 39082·(v²+1)², and 1 − v². It raises these to a
    /// combined value with a single inverse square root r. It leaves result.Lower = 2·v·(1−v²)²·r
    /// and result.Upper = (v²+1) times a derived factor. The return value is the ZeroMask flag for
    /// the check value minus one.
    /// </summary>
    public static int ComputeRootParity(ref WordPair result, Word16Set input) {
      Word16Set t0 = new Word16Set();
      Word16Set square = new Word16Set();
      Word16Set t1 = new Word16Set();
      Word16Set t2 = new Word16Set();
      Square(ref square, input);
      Copy(ref t2, square);
      AddWord(ref t2, 1);
      Square(ref result.Lower, t2);
      MultiplyWord(ref t2, result.Lower, 39082);
      Negate(ref result.Lower, t2);
      Add(ref t2, square, square);
      Add(ref result.Upper, t2, t2);
      Add(ref t2, result.Upper, result.Lower);
      Copy(ref result.Upper, square);
      SubtractWord(ref result.Upper, 1);
      Negate(ref result.Lower, result.Upper);
      Multiply(ref result.Upper, result.Lower, t2);
      Square(ref t1, result.Lower);
      Multiply(ref t0, t1, result.Upper);
      Multiply(ref result.Upper, result.Lower, t0);
      // result.Upper holds (1−v²)⁴ times the earlier combination, so one InverseSqrt supplies both
      // the root and the inverse that follow.
      InverseSqrt(ref t2, result.Upper);
      Multiply(ref result.Upper, t1, t2);
      Square(ref t1, t2);
      Multiply(ref t2, t0, t1);
      Multiply(ref t0, result.Lower, t2);
      Add(ref t1, result.Upper, result.Upper);
      Multiply(ref result.Lower, input, t1);
      AddWord(ref square, 1);
      Multiply(ref result.Upper, square, t2);
      // The subtraction turns the check "t0 equals one" into a zero test for ZeroMask.
      SubtractWord(ref t0, 1);
      return ZeroMask(t0);
    }

  }

}
