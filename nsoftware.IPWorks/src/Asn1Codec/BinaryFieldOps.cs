/*
 * Implements arithmetic on multiword BigNumber2 values over a prime modulus and over a binary
 * polynomial modulus, and builds point doubling, point addition, scalar multiplication, root
 * finding and membership tests on top of it. On the prime side, AddModulo, SubtractModulo,
 * HalveModulo and MultiplyAndReduce are used; MultiplyAndReduce picks a curve-specific reduction
 * through curveId in DispatchMultiply. On the binary side, XorInto, MultiplyPolynomialMod,
 * ExpandSquare, ReduceDispatch and DivideByX are used. Both sides run left-to-right double-and-add
 * loops over the scalar bits and mark the point at infinity with an x whose Length is 0. Most
 * helpers work over modulus.Length words and ignore each input's own Length. Caller-supplied
 * scratch objects are overwritten freely.
 */
using System;

namespace Asn1Codec
{
	/// <summary>
	/// Holds only static methods and the BitSpreadTable field, so all working state lives in the
	/// BigNumber2 arguments.
	/// </summary>
	internal class BinaryFieldOps {

		/// <summary>
		/// Reduces a product of up to 12 words to 6 words by folding the high word pairs into fixed
		/// low positions. Words 6–7 are added at word offsets 0 and 2, words 8–9 at offsets 2 and
		/// 4, and words 10–11 at offsets 0, 2 and 4. The folded sum is then lowered by subtracting
		/// modulus and copied back into value. sum and term are caller scratch and are left
		/// overwritten.
		/// </summary>
		public static void Karatsuba6Multiply(BigNumber2 value, BigNumber2 modulus, BigNumber2 sum, BigNumber2 term) {
			// Clears the words above the product's length so the fixed-index reads below see zeros
			// for a shorter product; value.Digits must hold at least 12 entries.
			int i = value.Length;
			for (; i < 12; i++) {
				value.Digits[i] = 0u;
			}
			for (int k = 0; k < 6; k++) {
				sum.Digits[k] = value.Digits[k];
			}
			sum.Length = 6;
			term.Digits[0] = value.Digits[6];
			term.Digits[1] = value.Digits[7];
			term.Digits[2] = value.Digits[6];
			term.Digits[3] = value.Digits[7];
			term.Length = 4;
			BigNumber2.Add(sum, term, sum);
			// Only entries 0–5 are rewritten, and Length 6 covers the newly filled words 4 and 5.
			term.Digits[0] = 0u;
			term.Digits[1] = 0u;
			term.Digits[2] = value.Digits[8];
			term.Digits[3] = value.Digits[9];
			term.Digits[4] = value.Digits[8];
			term.Digits[5] = value.Digits[9];
			term.Length = 6;
			BigNumber2.Add(sum, term, sum);
			term.Digits[0] = value.Digits[10];
			term.Digits[1] = value.Digits[11];
			term.Digits[2] = value.Digits[10];
			term.Digits[3] = value.Digits[11];
			term.Digits[4] = value.Digits[10];
			term.Digits[5] = value.Digits[11];
			term.Length = 6;
			BigNumber2.Add(sum, term, sum);
			// Trims leading zero words so Length counts only significant words before
			// IsGreaterThan compares with modulus.
			i = sum.Length - 1;
			for (; i > 0 && sum.Digits[i] == 0u; i--) {
			}
			sum.Length = i + 1;
			// Subtracts modulus until the sum no longer exceeds it, then overwrites value with the
			// result.
			while (BigNumber2.IsGreaterThan(sum, modulus)) {
				BigNumber2.Subtract(sum, modulus, sum);
			}
			BigNumber2.CopyFrom(ref value, sum);
		}

		/// <summary>
		/// Reduces a product of up to 14 words to 7 words. Words 7–10 and then words 11–13 are
		/// added in at word offset 3. Words 7–13 and then words 11–13 are subtracted at offset 0. A
		/// final trim and repeated subtraction of modulus bring the sum into range before it is
		/// copied into value.
		/// </summary>
		public static void Karatsuba7Multiply(BigNumber2 value, BigNumber2 modulus, BigNumber2 sum, BigNumber2 term) {
			int i = value.Length;
			for (; i < 14; i++) {
				value.Digits[i] = 0u;
			}
			sum.Length = 7;
			term.Length = 7;
			for (int k = 0; k < 7; k++) {
				sum.Digits[k] = value.Digits[k];
			}
			term.Digits[0] = 0u;
			term.Digits[1] = 0u;
			term.Digits[2] = 0u;
			term.Digits[3] = value.Digits[7];
			term.Digits[4] = value.Digits[8];
			term.Digits[5] = value.Digits[9];
			term.Digits[6] = value.Digits[10];
			BigNumber2.Add(sum, term, sum);
			term.Digits[3] = value.Digits[11];
			term.Digits[4] = value.Digits[12];
			term.Digits[5] = value.Digits[13];
			term.Digits[6] = 0u;
			BigNumber2.Add(sum, term, sum);
			// Reuses term as the first subtrahend, words 7–13 taken as one 7-word number at offset
			// 0.
			for (int k = 0; k < 7; k++) {
				term.Digits[k] = value.Digits[k + 7];
			}
			i = term.Length - 1;
			for (; i > 0 && term.Digits[i] == 0u; i--) {
			}
			term.Length = i + 1;
			// When term exceeds sum, modulus is added first so the Subtract below starts from a
			// larger value; adding modulus leaves the residue unchanged.
			if (BigNumber2.IsGreaterThan(term, sum)) {
				BigNumber2.Add(sum, modulus, sum);
			}
			BigNumber2.Subtract(sum, term, sum);
			term.Digits[0] = value.Digits[11];
			term.Digits[1] = value.Digits[12];
			term.Digits[2] = value.Digits[13];
			term.Digits[3] = 0u;
			term.Digits[4] = 0u;
			term.Digits[5] = 0u;
			term.Digits[6] = 0u;
			// Only entries 0–2 of this term can be nonzero, so the length scan starts at index 2.
			i = 2;
			for (; i > 0 && term.Digits[i] == 0u; i--) {
			}
			term.Length = i + 1;
			if (BigNumber2.IsGreaterThan(term, sum)) {
				BigNumber2.Add(sum, modulus, sum);
			}
			BigNumber2.Subtract(sum, term, sum);
			i = sum.Length - 1;
			for (; i > 0 && sum.Digits[i] == 0u; i--) {
			}
			sum.Length = i + 1;
			while (BigNumber2.IsGreaterThan(sum, modulus)) {
				BigNumber2.Subtract(sum, modulus, sum);
			}
			BigNumber2.CopyFrom(ref value, sum);
		}

		/// <summary>
		/// Reduces a product of up to 16 words to 8 words by combining eight fixed arrangements of
		/// the high words 8–15 with the low 8 words. Two arrangements are added twice each, two are
		/// added once, and four are subtracted. Before each subtraction, modulus is added if the
		/// term exceeds the running sum. All eight entries of term are rewritten for every
		/// arrangement, so no entries carry over between terms.
		/// </summary>
		public static void Karatsuba8Multiply(BigNumber2 value, BigNumber2 modulus, BigNumber2 sum, BigNumber2 term) {
			int i = value.Length;
			for (; i < 16; i++) {
				value.Digits[i] = 0u;
			}
			sum.Length = 8;
			term.Length = 8;
			for (int k = 0; k < 8; k++) {
				sum.Digits[k] = value.Digits[k];
			}
			term.Digits[0] = 0u;
			term.Digits[1] = 0u;
			term.Digits[2] = 0u;
			term.Digits[3] = value.Digits[11];
			term.Digits[4] = value.Digits[12];
			term.Digits[5] = value.Digits[13];
			term.Digits[6] = value.Digits[14];
			term.Digits[7] = value.Digits[15];
			// The same term is added twice, giving this arrangement weight two in the fold.
			BigNumber2.Add(sum, term, sum);
			BigNumber2.Add(sum, term, sum);
			term.Digits[0] = 0u;
			term.Digits[1] = 0u;
			term.Digits[2] = 0u;
			term.Digits[3] = value.Digits[12];
			term.Digits[4] = value.Digits[13];
			term.Digits[5] = value.Digits[14];
			term.Digits[6] = value.Digits[15];
			term.Digits[7] = 0u;
			BigNumber2.Add(sum, term, sum);
			BigNumber2.Add(sum, term, sum);
			term.Digits[0] = value.Digits[8];
			term.Digits[1] = value.Digits[9];
			term.Digits[2] = value.Digits[10];
			term.Digits[3] = 0u;
			term.Digits[4] = 0u;
			term.Digits[5] = 0u;
			term.Digits[6] = value.Digits[14];
			term.Digits[7] = value.Digits[15];
			BigNumber2.Add(sum, term, sum);
			term.Digits[0] = value.Digits[9];
			term.Digits[1] = value.Digits[10];
			term.Digits[2] = value.Digits[11];
			term.Digits[3] = value.Digits[13];
			term.Digits[4] = value.Digits[14];
			term.Digits[5] = value.Digits[15];
			term.Digits[6] = value.Digits[13];
			term.Digits[7] = value.Digits[8];
			BigNumber2.Add(sum, term, sum);
			term.Digits[0] = value.Digits[11];
			term.Digits[1] = value.Digits[12];
			term.Digits[2] = value.Digits[13];
			term.Digits[3] = 0u;
			term.Digits[4] = 0u;
			term.Digits[5] = 0u;
			term.Digits[6] = value.Digits[8];
			term.Digits[7] = value.Digits[10];
			// The scan starts at the last entry, index 7, so Length reflects the significant words
			// before IsGreaterThan compares term with sum.
			i = 7;
			for (; i > 0 && term.Digits[i] == 0u; i--) {
			}
			term.Length = i + 1;
			if (BigNumber2.IsGreaterThan(term, sum)) {
				BigNumber2.Add(sum, modulus, sum);
			}
			BigNumber2.Subtract(sum, term, sum);
			term.Digits[0] = value.Digits[12];
			term.Digits[1] = value.Digits[13];
			term.Digits[2] = value.Digits[14];
			term.Digits[3] = value.Digits[15];
			term.Digits[4] = 0u;
			term.Digits[5] = 0u;
			term.Digits[6] = value.Digits[9];
			term.Digits[7] = value.Digits[11];
			i = 7;
			for (; i > 0 && term.Digits[i] == 0u; i--) {
			}
			term.Length = i + 1;
			if (BigNumber2.IsGreaterThan(term, sum)) {
				BigNumber2.Add(sum, modulus, sum);
			}
			BigNumber2.Subtract(sum, term, sum);
			term.Digits[0] = value.Digits[13];
			term.Digits[1] = value.Digits[14];
			term.Digits[2] = value.Digits[15];
			term.Digits[3] = value.Digits[8];
			term.Digits[4] = value.Digits[9];
			term.Digits[5] = value.Digits[10];
			term.Digits[6] = 0u;
			term.Digits[7] = value.Digits[12];
			i = 7;
			for (; i > 0 && term.Digits[i] == 0u; i--) {
			}
			term.Length = i + 1;
			if (BigNumber2.IsGreaterThan(term, sum)) {
				BigNumber2.Add(sum, modulus, sum);
			}
			BigNumber2.Subtract(sum, term, sum);
			term.Digits[0] = value.Digits[14];
			term.Digits[1] = value.Digits[15];
			term.Digits[2] = 0u;
			term.Digits[3] = value.Digits[9];
			term.Digits[4] = value.Digits[10];
			term.Digits[5] = value.Digits[11];
			term.Digits[6] = 0u;
			term.Digits[7] = value.Digits[13];
			i = 7;
			for (; i > 0 && term.Digits[i] == 0u; i--) {
			}
			term.Length = i + 1;
			if (BigNumber2.IsGreaterThan(term, sum)) {
				BigNumber2.Add(sum, modulus, sum);
			}
			BigNumber2.Subtract(sum, term, sum);
			i = sum.Length - 1;
			for (; i > 0 && sum.Digits[i] == 0u; i--) {
			}
			sum.Length = i + 1;
			while (BigNumber2.IsGreaterThan(sum, modulus)) {
				BigNumber2.Subtract(sum, modulus, sum);
			}
			BigNumber2.CopyFrom(ref value, sum);
		}

		/// <summary>
		/// Reduces a product of up to 24 words to 12 words. The sum starts as words 0–11. Seven
		/// arrangements of the high words 12–23 are added, the first of them twice, and three are
		/// subtracted. Several arrangements change only some entries of the previous term, so the
		/// untouched entries carry over. Any edit here must account for what the previous term
		/// leaves in place.
		/// </summary>
		public static void Karatsuba12Multiply(BigNumber2 value, BigNumber2 modulus, BigNumber2 sum, BigNumber2 term) {
			int i = value.Length;
			for (; i < 24; i++) {
				value.Digits[i] = 0u;
			}
			sum.Length = 12;
			term.Length = 12;
			for (int k = 0; k < 12; k++) {
				sum.Digits[k] = value.Digits[k];
			}
			term.Digits[0] = 0u;
			term.Digits[1] = 0u;
			term.Digits[2] = 0u;
			term.Digits[3] = 0u;
			term.Digits[4] = value.Digits[21];
			term.Digits[5] = value.Digits[22];
			term.Digits[6] = value.Digits[23];
			term.Digits[7] = 0u;
			term.Digits[8] = 0u;
			term.Digits[9] = 0u;
			term.Digits[10] = 0u;
			term.Digits[11] = 0u;
			BigNumber2.Add(sum, term, sum);
			BigNumber2.Add(sum, term, sum);
			// Adds the whole upper half, words 12–23, at offset 0.
			for (int k = 0; k < 12; k++) {
				term.Digits[k] = value.Digits[k + 12];
			}
			BigNumber2.Add(sum, term, sum);
			term.Digits[0] = value.Digits[21];
			term.Digits[1] = value.Digits[22];
			term.Digits[2] = value.Digits[23];
			for (int k = 3; k < 12; k++) {
				term.Digits[k] = value.Digits[k + 9];
			}
			BigNumber2.Add(sum, term, sum);
			term.Digits[0] = 0u;
			term.Digits[1] = value.Digits[23];
			term.Digits[2] = 0u;
			term.Digits[3] = value.Digits[20];
			for (int k = 4; k < 12; k++) {
				term.Digits[k] = value.Digits[k + 8];
			}
			BigNumber2.Add(sum, term, sum);
			// Entries 0 and 2 are still zero from the previous term, so this term is words 20–23
			// at offsets 4–7.
			term.Digits[1] = 0u;
			term.Digits[3] = 0u;
			term.Digits[4] = value.Digits[20];
			term.Digits[5] = value.Digits[21];
			term.Digits[6] = value.Digits[22];
			term.Digits[7] = value.Digits[23];
			term.Digits[8] = 0u;
			term.Digits[9] = 0u;
			term.Digits[10] = 0u;
			term.Digits[11] = 0u;
			BigNumber2.Add(sum, term, sum);
			// Entries 1 and 2 stay zero, so this term has word 20 at offset 0 and words 21–23 at
			// offsets 3–5.
			term.Digits[0] = value.Digits[20];
			term.Digits[3] = value.Digits[21];
			term.Digits[4] = value.Digits[22];
			term.Digits[5] = value.Digits[23];
			term.Digits[6] = 0u;
			term.Digits[7] = 0u;
			term.Digits[8] = 0u;
			term.Digits[9] = 0u;
			term.Digits[10] = 0u;
			term.Digits[11] = 0u;
			BigNumber2.Add(sum, term, sum);
			// The first subtracted term is word 23 at offset 0 followed by words 12–22 at offsets
			// 1–11.
			term.Digits[0] = value.Digits[23];
			for (int k = 1; k < 12; k++) {
				term.Digits[k] = value.Digits[k + 11];
			}
			i = 11;
			for (; i > 0 && term.Digits[i] == 0u; i--) {
			}
			term.Length = i + 1;
			if (BigNumber2.IsGreaterThan(term, sum)) {
				BigNumber2.Add(sum, modulus, sum);
			}
			BigNumber2.Subtract(sum, term, sum);
			// The second subtracted term is words 20–23 at offsets 1–4.
			term.Digits[0] = 0u;
			term.Digits[1] = value.Digits[20];
			term.Digits[2] = value.Digits[21];
			term.Digits[3] = value.Digits[22];
			term.Digits[4] = value.Digits[23];
			term.Digits[5] = 0u;
			term.Digits[6] = 0u;
			term.Digits[7] = 0u;
			term.Digits[8] = 0u;
			term.Digits[9] = 0u;
			term.Digits[10] = 0u;
			term.Digits[11] = 0u;
			i = 11;
			for (; i > 0 && term.Digits[i] == 0u; i--) {
			}
			term.Length = i + 1;
			if (BigNumber2.IsGreaterThan(term, sum)) {
				BigNumber2.Add(sum, modulus, sum);
			}
			BigNumber2.Subtract(sum, term, sum);
			// Entry 0 stays zero from the previous term, so the last subtracted term holds word 23
			// at both offsets 3 and 4.
			term.Digits[1] = 0u;
			term.Digits[2] = 0u;
			term.Digits[3] = value.Digits[23];
			term.Digits[4] = value.Digits[23];
			term.Digits[5] = 0u;
			term.Digits[6] = 0u;
			term.Digits[7] = 0u;
			term.Digits[8] = 0u;
			term.Digits[9] = 0u;
			term.Digits[10] = 0u;
			term.Digits[11] = 0u;
			i = 11;
			for (; i > 0 && term.Digits[i] == 0u; i--) {
			}
			term.Length = i + 1;
			if (BigNumber2.IsGreaterThan(term, sum)) {
				BigNumber2.Add(sum, modulus, sum);
			}
			BigNumber2.Subtract(sum, term, sum);
			i = sum.Length - 1;
			for (; i > 0 && sum.Digits[i] == 0u; i--) {
			}
			sum.Length = i + 1;
			while (BigNumber2.IsGreaterThan(sum, modulus)) {
				BigNumber2.Subtract(sum, modulus, sum);
			}
			BigNumber2.CopyFrom(ref value, sum);
		}

		/// <summary>
		/// Splits value at bit 521 and adds the part above the split onto the low part, then
		/// subtracts modulus while the sum exceeds it; high is caller scratch. The low part is 16
		/// full words plus 9 bits of word 16 (16·32 + 9 = 521). This is why word 16 is masked with
		/// 511 and why the high part starts 9 bits into word 16.
		/// </summary>
		public static void Reduce521(BigNumber2 value, BigNumber2 modulus, BigNumber2 high) {
			// value.Digits needs at least 35 entries, because the shift loop reads up to index 33
			// and this loop clears up to index 34.
			int i = value.Length;
			for (; i < 35; i++) {
				value.Digits[i] = 0u;
			}
			high.Length = 17;
			for (i = 0; i < 17; i++) {
				// Each high word joins the upper 23 bits of one word with the low 9 bits of the
				// next, which shifts the number right by 521 bits; for i = 0 it takes bits
				// 521–552.
				high.Digits[i] = value.Digits[i + 16] >> 9 | value.Digits[i + 17] << 23;
			}
			value.Digits[16] = value.Digits[16] & 511u;
			for (i = 17; i < 34; i++) {
				value.Digits[i] = 0u;
			}
			value.Length = 17;
			BigNumber2.Add(value, high, value);
			// Trims leading zero words after the addition so IsGreaterThan sees only significant
			// words.
			i = value.Length - 1;
			for (; i > 0 && value.Digits[i] == 0u; i--) {
			}
			value.Length = i + 1;
			while (BigNumber2.IsGreaterThan(value, modulus)) {
				BigNumber2.Subtract(value, modulus, value);
			}
		}

		/// <summary>
		/// Reduces a binary polynomial held in up to 11 words to its low 163 bits, in place. Each
		/// high word w at index i, starting at bit 32·i, is XORed into words i−6 to i−4 at fixed
		/// shifts. For example, w &lt;&lt; 29 into word i−6 puts w's bit 0 at 32·(i−6) + 29 = 32·i
		/// − 163, exactly 163 positions lower. Word 5 keeps 3 bits (5·32 + 3 = 163), and Length
		/// becomes 6.
		/// </summary>
		public static void Reduce163(BigNumber2 value) {
			int i = 10;
			uint word;
			// The loop runs top-down because folding word i sets bits in word i−4. For i = 10 that
			// is word 6, which is itself folded later in the loop.
			for (; i >= 6; i--) {
				word = value.Digits[i];
				value.Digits[i - 6] = value.Digits[i - 6] ^ word << 29;
				value.Digits[i - 5] = value.Digits[i - 5] ^ word << 4 ^ word << 3 ^ word ^ word >> 3;
				value.Digits[i - 4] = value.Digits[i - 4] ^ word >> 28 ^ word >> 29;
			}
			// Bits 163 and up sit in word 5 above bit 2; shifting right by 3 moves bit 163 to
			// position 0, so the same fold pattern applies at word offset 0.
			word = value.Digits[5] >> 3;
			value.Digits[0] = value.Digits[0] ^ word << 7 ^ word << 6 ^ word << 3 ^ word;
			value.Digits[1] = value.Digits[1] ^ word >> 25 ^ word >> 26;
			value.Digits[5] = value.Digits[5] & 7u;
			// Clears the folded words up to the old Length so stale high words cannot reappear if
			// Length grows later.
			for (i = 6; i < value.Length; i++) {
				value.Digits[i] = 0u;
			}
			value.Length = 6;
		}

		/// <summary>
		/// Applies the Reduce163 fold for a 233-bit result. Words 15 down to 8 are XORed into words
		/// i−8, i−7, i−5 and i−4. w &lt;&lt; 23 into word i−8 moves bit 0 of word i down 233
		/// positions (32·(i−8) + 23 = 32·i − 233). w &lt;&lt; 1 into word i−5 adds a second copy
		/// 159 positions down. Word 7 keeps 9 bits (7·32 + 9 = 233), and Length becomes 8.
		/// </summary>
		public static void Reduce233(BigNumber2 value) {
			int i = 15;
			uint word;
			for (; i >= 8; i--) {
				word = value.Digits[i];
				value.Digits[i - 8] = value.Digits[i - 8] ^ word << 23;
				value.Digits[i - 7] = value.Digits[i - 7] ^ word >> 9;
				value.Digits[i - 5] = value.Digits[i - 5] ^ word << 1;
				value.Digits[i - 4] = value.Digits[i - 4] ^ word >> 31;
			}
			// The top bits of word 7 are moved to position 0 and folded the same way: into word 0,
			// and into word 2 at shift 10 for the second copy (2·32 + 10 = 74 = 233 − 159).
			word = value.Digits[7] >> 9;
			value.Digits[0] = value.Digits[0] ^ word;
			value.Digits[2] = value.Digits[2] ^ word << 10;
			value.Digits[3] = value.Digits[3] ^ word >> 22;
			value.Digits[7] = value.Digits[7] & 511u;
			for (i = 8; i < value.Length; i++) {
				value.Digits[i] = 0u;
			}
			value.Length = 8;
		}

		/// <summary>
		/// Folds words 17 down to 9 into words i−9 and i−8, four shifted copies each, leaving the
		/// low 283 bits. w &lt;&lt; 5 into word i−9 puts bit 0 of word i at 32·(i−9) + 5 = 32·i −
		/// 283. Word 8 keeps 27 bits (8·32 + 27 = 283), and Length becomes 9.
		/// </summary>
		public static void Reduce283(BigNumber2 value) {
			int i = 17;
			uint word;
			for (; i >= 9; i--) {
				word = value.Digits[i];
				value.Digits[i - 9] = value.Digits[i - 9] ^ word << 5 ^ word << 10 ^ word << 12 ^ word << 17;
				value.Digits[i - 8] = value.Digits[i - 8] ^ word >> 27 ^ word >> 22 ^ word >> 20 ^ word >> 15;
			}
			word = value.Digits[8] >> 27;
			value.Digits[0] = value.Digits[0] ^ word ^ word << 5 ^ word << 7 ^ word << 12;
			value.Digits[8] = value.Digits[8] & 134217727u;
			for (i = 9; i < value.Length; i++) {
				value.Digits[i] = 0u;
			}
			value.Length = 9;
		}

		/// <summary>
		/// Folds words 25 down to 13, leaving the low 409 bits. w &lt;&lt; 7 into word i−13 moves
		/// bit 0 of word i to 32·i − 409, and w &lt;&lt; 30 into word i−11 adds a second copy 87
		/// positions higher. Word 12 keeps 25 bits (12·32 + 25 = 409), and the final fold of word
		/// 12's top bits places that second copy in word 2 at shift 23 (2·32 + 23 = 87).
		/// </summary>
		public static void Reduce409(BigNumber2 value) {
			int i = 25;
			uint word;
			for (; i >= 13; i--) {
				word = value.Digits[i];
				value.Digits[i - 13] = value.Digits[i - 13] ^ word << 7;
				value.Digits[i - 12] = value.Digits[i - 12] ^ word >> 25;
				value.Digits[i - 11] = value.Digits[i - 11] ^ word << 30;
				value.Digits[i - 10] = value.Digits[i - 10] ^ word >> 2;
			}
			word = value.Digits[12] >> 25;
			value.Digits[0] = value.Digits[0] ^ word;
			value.Digits[2] = value.Digits[2] ^ word << 23;
			value.Digits[12] = value.Digits[12] & 33554431u;
			for (i = 13; i < value.Length; i++) {
				value.Digits[i] = 0u;
			}
			value.Length = 13;
		}

		/// <summary>
		/// Folds words 35 down to 18 into words i−18 and i−17 with four shifted copies each,
		/// leaving the low 571 bits. w &lt;&lt; 5 into word i−18 puts bit 0 of word i at 32·(i−18)
		/// + 5 = 32·i − 571. Word 17 keeps 27 bits (17·32 + 27 = 571), and Length becomes 18.
		/// </summary>
		public static void Reduce571(BigNumber2 value) {
			int i = 35;
			uint word;
			for (; i >= 18; i--) {
				word = value.Digits[i];
				value.Digits[i - 18] = value.Digits[i - 18] ^ word << 5 ^ word << 7 ^ word << 10 ^ word << 15;
				value.Digits[i - 17] = value.Digits[i - 17] ^ word >> 27 ^ word >> 25 ^ word >> 22 ^ word >> 17;
			}
			word = value.Digits[17] >> 27;
			value.Digits[0] = value.Digits[0] ^ word ^ word << 2 ^ word << 5 ^ word << 10;
			value.Digits[17] = value.Digits[17] & 134217727u;
			for (i = 18; i < value.Length; i++) {
				value.Digits[i] = 0u;
			}
			value.Length = 18;
		}

		/// <summary>
		/// Makes result the zero element at field width: Length becomes modulus.Length and that
		/// many words are cleared.
		/// </summary>
		public static void SetZero(ref BigNumber2 result, BigNumber2 modulus) {
			result.Length = modulus.Length;
			for (int i = 0; i < result.Length; i++) {
				result.Digits[i] = 0u;
			}
		}

		/// <summary>
		/// Makes result the element 1 at field width, with word 0 set and words 1 to modulus.Length
		/// − 1 cleared.
		/// </summary>
		public static void SetOne(ref BigNumber2 result, BigNumber2 modulus) {
			result.Length = modulus.Length;
			result.Digits[0] = 1u;
			for (int i = 1; i < result.Length; i++) {
				result.Digits[i] = 0u;
			}
		}

		/// <summary>
		/// Clears words 1 to modulus.Length − 1 by copying from BigNumber2.Zero, then stores value
		/// in word 0. With value 3 and a 6-word modulus the words become {3, 0, 0, 0, 0, 0}.
		/// </summary>
		public static void SetSmallValue(ref BigNumber2 result, BigNumber2 modulus, uint value) {
			result.Length = modulus.Length;
			Array.Copy(BigNumber2.Zero.Digits, 0, result.Digits, 1, result.Length - 1);
			result.Digits[0] = value;
		}

		/// <summary>
		/// Tests for 1 over modulus.Length words only; value.Length and any words above the field
		/// width are not examined.
		/// </summary>
		public static bool IsOne(BigNumber2 value, BigNumber2 modulus) {
			if (value.Digits[0] != 1u) {
				return false;
			}
			for (int i = 1; i < modulus.Length; i++) {
				if (value.Digits[i] != 0u) {
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Returns true when the first modulus.Length words are all zero, whatever value.Length
		/// says.
		/// </summary>
		public static bool IsZero(BigNumber2 value, BigNumber2 modulus) {
			for (int i = 0; i < modulus.Length; i++) {
				if (value.Digits[i] != 0u) {
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Multiplies value by itself and reduces, which is the squaring step used by the
		/// prime-field point formulas.
		/// </summary>
		public static void MultiplyInField(BigNumber2 value, BigNumber2 modulus, BigNumber2 temp1, BigNumber2 temp2, int curveId, ref BigNumber2 result) {
			MultiplyAndReduce(value, value, modulus, temp1, temp2, curveId, ref result);
		}

		/// <summary>
		/// Forms the full product with BigNumber2.Multiply into result, then reduces it in place.
		/// temp1 and temp2 are overwritten by the reduction and must be objects other than result.
		/// </summary>
		public static void MultiplyAndReduce(BigNumber2 left, BigNumber2 right, BigNumber2 modulus, BigNumber2 temp1, BigNumber2 temp2, int curveId, ref BigNumber2 result) {
			BigNumber2.Multiply(left, right, ref result);
			DispatchMultiply(ref result, modulus, temp1, temp2, curveId);
		}

		/// <summary>
		/// Chooses the reduction by curveId. The five listed ids use the fixed word-fold routines
		/// above; any other id falls back to BigNumber2.ReduceModulo through temp1, whose result is
		/// copied back into value.
		/// </summary>
		public static void DispatchMultiply(ref BigNumber2 value, BigNumber2 modulus, BigNumber2 temp1, BigNumber2 temp2, int curveId) {
			switch (curveId) {
			case 24833:
				Karatsuba6Multiply(value, modulus, temp1, temp2);
				break;
			case 24834:
				Karatsuba7Multiply(value, modulus, temp1, temp2);
				break;
			case 24835:
				Karatsuba8Multiply(value, modulus, temp1, temp2);
				break;
			case 24836:
				Karatsuba12Multiply(value, modulus, temp1, temp2);
				break;
			case 24837:
				Reduce521(value, modulus, temp1);
				break;
			default:
				BigNumber2.ReduceModulo(value, modulus, ref temp1);
				BigNumber2.CopyFrom(ref value, temp1);
				break;
			}
			// Zero-pads the reduced value to modulus.Length words so every field element has the
			// width the word-by-word helpers assume.
			for (int i = value.Length; i < modulus.Length; i++) {
				value.Digits[i] = 0u;
			}
			value.Length = modulus.Length;
		}

		/// <summary>
		/// Compares left and right as unsigned numbers of modulus.Length words, from the top word
		/// down, and returns 1, −1 or 0; Length fields are ignored. Example with two words: {5, 2}
		/// against {9, 1} differ first at word 1, where 2 &gt; 1, so the result is 1.
		/// </summary>
		public static int CompareMagnitude(BigNumber2 left, BigNumber2 right, BigNumber2 modulus) {
			for (int i = modulus.Length - 1; i >= 0; i--) {
				if (left.Digits[i] != right.Digits[i]) {
					if (left.Digits[i] > right.Digits[i]) {
						return 1;
					}
					return -1;
				}
			}
			return 0;
		}

		/// <summary>
		/// Raises value to exponent modulo modulus with BigNumber2.ModPow, then zero-pads the
		/// result to field width.
		/// </summary>
		public static void MultiplyTruncated(BigNumber2 value, BigNumber2 exponent, BigNumber2 modulus, ref BigNumber2 result) {
			BigNumber2.ModPow(value, exponent, modulus, ref result);
			for (int i = result.Length; i < modulus.Length; i++) {
				result.Digits[i] = 0u;
			}
			result.Length = modulus.Length;
		}

		/// <summary>
		/// Adds two field elements word by word, then subtracts modulus once if the sum carried out
		/// of the top word or is at least modulus. Both inputs must already be below modulus for
		/// one subtraction to be enough. result may be the same object as left or right, because
		/// each word is read before it is written.
		/// </summary>
		public static void AddModulo(BigNumber2 left, BigNumber2 right, BigNumber2 modulus, ref BigNumber2 result) {
			uint carry = 0u;
			uint word;
			int i = 0;
			for (; i < modulus.Length; i++) {
				// The low 31 bits of both words plus a carry of at most 1 total at most 2^32 − 1,
				// so this cannot overflow, and bit 31 of word then holds the carry out of the low
				// halves.
				word = (left.Digits[i] & 2147483647u) + (right.Digits[i] & 2147483647u) + carry;
				// carry counts both top bits plus that carry, from 0 to 3. Its low bit becomes bit
				// 31 of the result word, and after the shift the rest is the carry into the next
				// word. Example: both top bits set and no low carry give carry 2, result bit 31 =
				// 0 and next carry 1.
				carry = (left.Digits[i] >> 31) + (right.Digits[i] >> 31) + (word >> 31);
				result.Digits[i] = word & 2147483647u | carry << 31;
				carry >>= 1;
			}
			if (carry != 0u || CompareMagnitude(result, modulus, modulus) >= 0) {
				carry = 0u;
				for (i = 0; i < modulus.Length; i++) {
					word = modulus.Digits[i];
					// Here carry is a borrow flag, either 0 or all ones. With a pending borrow the
					// step subtracts the modulus word plus one, and the borrow clears only when
					// the result word was strictly larger. With no borrow, a new borrow starts
					// when the result word is smaller.
					if (carry != 0u) {
						if (result.Digits[i] > word) {
							carry = 0u;
						}
						result.Digits[i] = result.Digits[i] - word - 1u;
					} else {
						if (result.Digits[i] < word) {
							carry = ~carry;
						}
						result.Digits[i] -= word;
					}
				}
			}
			result.Length = modulus.Length;
		}

		/// <summary>
		/// Computes left − right modulo modulus; both inputs must be below modulus. When left &lt;
		/// right it forms left + modulus − right in one pass, adding a word of modulus and
		/// subtracting a word of right at each step, with separate carry and borrow. Otherwise it
		/// subtracts directly. Example with modulus 7: left 2 and right 5 give 2 + 7 − 5 = 4.
		/// </summary>
		public static void SubtractModulo(BigNumber2 left, BigNumber2 right, BigNumber2 modulus, ref BigNumber2 result) {
			uint carry, borrow, word, subtrahend;
			int i;
			if (CompareMagnitude(left, right, modulus) < 0) {
				carry = 0u;
				borrow = 0u;
				for (i = 0; i < modulus.Length; i++) {
					word = (left.Digits[i] & 2147483647u) + (modulus.Digits[i] & 2147483647u) + carry;
					carry = (left.Digits[i] >> 31) + (modulus.Digits[i] >> 31) + (word >> 31);
					// word now holds word i of left + modulus; carry feeds the next word's
					// addition while borrow tracks the subtraction of right independently.
					word = word & 2147483647u | carry << 31;
					carry >>= 1;
					subtrahend = right.Digits[i];
					if (borrow != 0u) {
						if (word > subtrahend) {
							borrow = 0u;
						}
						result.Digits[i] = word - subtrahend - 1u;
					} else {
						if (word < subtrahend) {
							borrow = ~borrow;
						}
						result.Digits[i] = word - subtrahend;
					}
				}
			} else {
				borrow = 0u;
				for (i = 0; i < modulus.Length; i++) {
					subtrahend = right.Digits[i];
					if (borrow != 0u) {
						if (left.Digits[i] > subtrahend) {
							borrow = 0u;
						}
						result.Digits[i] = left.Digits[i] - subtrahend - 1u;
					} else {
						if (left.Digits[i] < subtrahend) {
							borrow = ~borrow;
						}
						result.Digits[i] = left.Digits[i] - subtrahend;
					}
				}
			}
			result.Length = modulus.Length;
		}

		/// <summary>
		/// Divides a field element by two modulo an odd modulus. An even value is shifted right one
		/// bit. An odd value first has modulus added, which makes it even, and the carry of that
		/// addition goes into an extra word that the shift brings down into bit 31 of the top word.
		/// Example with modulus 7: 3 is odd, 3 + 7 = 10, halved gives 5, and 2·5 = 10 ≡ 3.
		/// </summary>
		public static void HalveModulo(BigNumber2 value, BigNumber2 modulus, ref BigNumber2 result) {
			int i;
			if ((value.Digits[0] & 1u) != 0u) {
				uint carry = 0u;
				for (i = 0; i < modulus.Length; i++) {
					uint word = (value.Digits[i] & 2147483647u) + (modulus.Digits[i] & 2147483647u) + carry;
					carry = (value.Digits[i] >> 31) + (modulus.Digits[i] >> 31) + (word >> 31);
					result.Digits[i] = word & 2147483647u | carry << 31;
					carry >>= 1;
				}
				// Stores the carry one word above the field width, so result.Digits needs
				// modulus.Length + 1 entries.
				result.Digits[modulus.Length] = carry;
				for (i = 0; i < modulus.Length; i++) {
					result.Digits[i] = result.Digits[i] >> 1 | result.Digits[i + 1] << 31;
				}
			} else {
				for (i = 0; i < modulus.Length - 1; i++) {
					result.Digits[i] = value.Digits[i] >> 1 | value.Digits[i + 1] << 31;
				}
				result.Digits[modulus.Length - 1] = value.Digits[modulus.Length - 1] >> 1;
			}
			result.Length = modulus.Length;
		}

		/// <summary>
		/// Computes numerator / denominator modulo an odd modulus with the binary extended
		/// Euclidean method, without a separate inversion. It keeps x1·denominator ≡ numerator·u
		/// and x2·denominator ≡ numerator·v; halving u with x1, halving v with x2, and subtracting
		/// the smaller of u and v from the larger (with the matching x) all preserve these. When u
		/// or v reaches 1, the matching x is the quotient. denominator must be nonzero and below
		/// modulus.
		/// </summary>
		public static void InvertElement(BigNumber2 numerator, BigNumber2 denominator, BigNumber2 modulus, ref BigNumber2 result) {
			BigNumber2 u = new BigNumber2();
			BigNumber2 v = new BigNumber2();
			BigNumber2 x1 = new BigNumber2();
			BigNumber2 x2 = new BigNumber2();
			BigNumber2.CopyFrom(ref u, denominator);
			BigNumber2.CopyFrom(ref v, modulus);
			BigNumber2.CopyFrom(ref x1, numerator);
			SetZero(ref x2, modulus);
			while (!IsOne(u, modulus) && !IsOne(v, modulus)) {
				// Strips factors of two from u. Because u is even, HalveModulo is an exact shift
				// for u, while for x1 it is a division by two modulo modulus.
				while ((u.Digits[0] & 1u) == 0u) {
					HalveModulo(u, modulus, ref u);
					HalveModulo(x1, modulus, ref x1);
				}
				while ((v.Digits[0] & 1u) == 0u) {
					HalveModulo(v, modulus, ref v);
					HalveModulo(x2, modulus, ref x2);
				}
				// Example with modulus 7, numerator 1 and denominator 3: after v becomes 4, then
				// 1, x2 is 5, and 3·5 = 15 ≡ 1.
				if (CompareMagnitude(u, v, modulus) >= 0) {
					SubtractModulo(u, v, modulus, ref u);
					SubtractModulo(x1, x2, modulus, ref x1);
				} else {
					SubtractModulo(v, u, modulus, ref v);
					SubtractModulo(x2, x1, modulus, ref x2);
				}
			}
			if (IsOne(u, modulus)) {
				BigNumber2.CopyFrom(ref result, x1);
			} else {
				BigNumber2.CopyFrom(ref result, x2);
			}
			result.Length = modulus.Length;
		}

		/// <summary>
		/// Finds a square root of value modulo modulus, choosing the method by the residue of
		/// modulus mod 4 or mod 8, and writes result only on success. An even modulus matches no
		/// branch and returns false.
		/// </summary>
		public static bool SolveQuadratic(BigNumber2 value, BigNumber2 modulus, int curveId, ref BigNumber2 result) {
			bool found = false;
			BigNumber2 root, exponent, temp1, temp2, check;
			if ((modulus.Digits[0] & 3u) == 3u) {
				root = new BigNumber2();
				exponent = new BigNumber2();
				temp1 = new BigNumber2();
				temp2 = new BigNumber2();
				check = new BigNumber2();
				// (modulus >> 2) + 1 equals (modulus + 1)/4 when modulus ≡ 3 mod 4. Example with
				// modulus 7 and value 2: the exponent is 2, the root is 2² = 4, and 4² = 16 ≡ 2.
				BigNumber2.CopyFrom(ref exponent, modulus);
				BigNumber2.ShiftRight(exponent, 2);
				BigNumber2.Increment(exponent);
				MultiplyTruncated(value, exponent, modulus, ref root);
				MultiplyInField(root, modulus, temp1, temp2, curveId, ref check);
				// The candidate is accepted only if its square equals value; a non-residue fails
				// this check and returns false.
				found = CompareMagnitude(value, check, modulus) == 0;
				if (found) {
					BigNumber2.CopyFrom(ref result, root);
				}
			} else if ((modulus.Digits[0] & 7u) == 5u) {
				exponent = new BigNumber2();
				temp1 = new BigNumber2();
				temp2 = new BigNumber2();
				check = new BigNumber2();
				BigNumber2 doubled = new BigNumber2();
				BigNumber2 factor = new BigNumber2();
				// modulus >> 3 equals (modulus − 5)/8 here. With d = 2·value and c = d^((modulus −
				// 5)/8), the code forms i = d·c², then root = value·c·(i − 1), and checks root² =
				// value. exponent is reused for c², then (i − 1)·c, then root². Example with
				// modulus 13 and value 4: d = 8, c = 8, i = 8·64 ≡ 5, root = 4·8·4 = 128 ≡ 11, and
				// 11² = 121 ≡ 4.
				BigNumber2.CopyFrom(ref exponent, modulus);
				BigNumber2.ShiftRight(exponent, 3);
				AddModulo(value, value, modulus, ref doubled);
				MultiplyTruncated(doubled, exponent, modulus, ref check);
				MultiplyInField(check, modulus, temp1, temp2, curveId, ref exponent);
				MultiplyAndReduce(doubled, exponent, modulus, temp1, temp2, curveId, ref factor);
				SetOne(ref temp1, modulus);
				SubtractModulo(factor, temp1, modulus, ref factor);
				MultiplyAndReduce(factor, check, modulus, temp1, temp2, curveId, ref exponent);
				MultiplyAndReduce(exponent, value, modulus, temp1, temp2, curveId, ref check);
				MultiplyInField(check, modulus, temp1, temp2, curveId, ref exponent);
				found = CompareMagnitude(exponent, value, modulus) == 0;
				if (found) {
					BigNumber2.CopyFrom(ref result, check);
				}
			} else if ((modulus.Digits[0] & 3u) == 1u) {
				exponent = new BigNumber2();
				temp1 = new BigNumber2();
				temp2 = new BigNumber2();
				check = new BigNumber2();
				root = new BigNumber2();
				BigNumber2 candidate = new BigNumber2();
				BigNumber2 square = new BigNumber2();
				BigNumber2 lucas = new BigNumber2();
				BigNumber2 order = new BigNumber2();
				// Each attempt draws a random P, reduces it, and runs FindTraceRoot with Q = value
				// and index (modulus − 1)/2 + 1 = (modulus + 1)/2. This leaves lucas = V and root
				// = U. If V² = 4·Q, the answer is V/2. If U is neither 1 nor −1, the loop breaks
				// and returns false. A zero discriminant or U = ±1 leads to another draw.
				while (true) {
					BigNumber2.Randomize(candidate, modulus.Length);
					DispatchMultiply(ref candidate, modulus, temp1, temp2, curveId);
					BigNumber2.CopyFrom(ref square, value);
					BigNumber2.CopyFrom(ref order, modulus);
					BigNumber2.ShiftRightOne(order);
					BigNumber2.Increment(order);
					if (FindTraceRoot(order, candidate, square, modulus, curveId, ref root, ref lucas)) {
						MultiplyInField(lucas, modulus, temp1, temp2, curveId, ref exponent);
						AddModulo(square, square, modulus, ref check);
						AddModulo(check, check, modulus, ref check);
						if (CompareMagnitude(exponent, check, modulus) == 0) {
							HalveModulo(lucas, modulus, ref result);
							return true;
						}
						// U + 1 = 0 identifies U = −1, which, like U = 1, sends the loop back for
						// a new random P.
						if (!IsOne(root, modulus)) {
							SetOne(ref temp1, modulus);
							AddModulo(root, temp1, modulus, ref check);
							if (!IsZero(check, modulus)) {
								break;
							}
						}
					}
				}
				return false;
			}
			return found;
		}

		/// <summary>
		/// Applies the InvertElement loop with numerator 1, giving the inverse of value modulo an
		/// odd modulus; value must be nonzero.
		/// </summary>
		public static void InvertModuloN(BigNumber2 value, BigNumber2 modulus, ref BigNumber2 result) {
			BigNumber2 u = new BigNumber2();
			BigNumber2 v = new BigNumber2();
			BigNumber2 x1 = new BigNumber2();
			BigNumber2 x2 = new BigNumber2();
			BigNumber2.CopyFrom(ref u, value);
			BigNumber2.CopyFrom(ref v, modulus);
			SetOne(ref x1, modulus);
			SetZero(ref x2, modulus);
			while (!IsOne(u, modulus) && !IsOne(v, modulus)) {
				while ((u.Digits[0] & 1u) == 0u) {
					HalveModulo(u, modulus, ref u);
					HalveModulo(x1, modulus, ref x1);
				}
				while ((v.Digits[0] & 1u) == 0u) {
					HalveModulo(v, modulus, ref v);
					HalveModulo(x2, modulus, ref x2);
				}
				if (CompareMagnitude(u, v, modulus) >= 0) {
					SubtractModulo(u, v, modulus, ref u);
					SubtractModulo(x1, x2, modulus, ref x1);
				} else {
					SubtractModulo(v, u, modulus, ref v);
					SubtractModulo(x2, x1, modulus, ref x2);
				}
			}
			if (IsOne(u, modulus)) {
				BigNumber2.CopyFrom(ref result, x1);
			} else {
				BigNumber2.CopyFrom(ref result, x2);
			}
			result.Length = modulus.Length;
		}

		/// <summary>
		/// Evaluates the Lucas sequences U and V with parameters p and q at index exponent; v
		/// receives U and u receives V. It starts from U = 1 and V = p and scans exponent's bits
		/// below the top. Each step doubles the index with U ← U·V and V ← (V² + D·U²)/2. A set bit
		/// then adds one with U ← (p·U + V)/2 and V ← (p·V + D·U)/2, where D = p² − 4q. Returns
		/// false when D is zero.
		/// </summary>
		public static bool FindTraceRoot(BigNumber2 exponent, BigNumber2 p, BigNumber2 q, BigNumber2 modulus, int curveId, ref BigNumber2 v, ref BigNumber2 u) {
			BigNumber2 first = new BigNumber2();
			BigNumber2 scratch = new BigNumber2();
			BigNumber2 spare = new BigNumber2();
			BigNumber2 second = new BigNumber2();
			BigNumber2 discriminant = new BigNumber2();
			SetOne(ref v, modulus);
			BigNumber2.CopyFrom(ref u, p);
			MultiplyInField(p, modulus, scratch, spare, curveId, ref discriminant);
			AddModulo(q, q, modulus, ref scratch);
			AddModulo(scratch, scratch, modulus, ref scratch);
			SubtractModulo(discriminant, scratch, modulus, ref discriminant);
			if (IsZero(discriminant, modulus)) {
				return false;
			}
			// Example with exponent 3 (binary 11), p = 3 and q = 1, so D = 5: doubling gives U = 3
			// and V = (9 + 5)/2 = 7, and the set bit gives U = (9 + 7)/2 = 8 and V = (21 + 15)/2 =
			// 18.
			for (int bit = BigNumber2.BitLength(exponent) - 2; bit >= 0; bit--) {
				MultiplyInField(v, modulus, scratch, spare, curveId, ref first);
				MultiplyAndReduce(first, discriminant, modulus, scratch, spare, curveId, ref second);
				MultiplyInField(u, modulus, scratch, spare, curveId, ref first);
				AddModulo(first, second, modulus, ref scratch);
				HalveModulo(scratch, modulus, ref first);
				MultiplyAndReduce(v, u, modulus, scratch, spare, curveId, ref second);
				BigNumber2.CopyFrom(ref v, second);
				BigNumber2.CopyFrom(ref u, first);
				if (BigNumber2.TestBit(exponent, bit)) {
					MultiplyAndReduce(discriminant, v, modulus, scratch, spare, curveId, ref first);
					MultiplyAndReduce(p, u, modulus, scratch, spare, curveId, ref second);
					AddModulo(second, first, modulus, ref scratch);
					HalveModulo(scratch, modulus, ref second);
					MultiplyAndReduce(p, v, modulus, scratch, spare, curveId, ref first);
					AddModulo(first, u, modulus, ref scratch);
					HalveModulo(scratch, modulus, ref first);
					BigNumber2.CopyFrom(ref v, first);
					BigNumber2.CopyFrom(ref u, second);
				}
			}
			return true;
		}

		/// <summary>
		/// Doubles a Jacobian point (x, y, z) on y² = x³ + coeffA·x + b. With M = 3x² + coeffA·z⁴
		/// and S = 4x·y², it computes X' = M² − 2S, Y' = M(S − X') − 8y⁴ and Z' = 2y·z. An x with
		/// Length 0 is the point at infinity and maps to infinity. temps[0..5] are overwritten. The
		/// results are written while x is still being read, so they must be objects separate from
		/// the inputs.
		/// </summary>
		public static void FieldStepA(BigNumber2 x, BigNumber2 y, BigNumber2 z, BigNumber2 modulus, BigNumber2 coeffA, int curveId, BigNumber2[] temps, ref BigNumber2 resultX, ref BigNumber2 resultY, ref BigNumber2 resultZ) {
			if (x.Length == 0) {
				resultX.Length = 0;
				return;
			}
			BigNumber2 t0 = temps[0];
			BigNumber2 t1 = temps[1];
			BigNumber2 t2 = temps[2];
			BigNumber2 t3 = temps[3];
			BigNumber2 scratch1 = temps[4];
			BigNumber2 scratch2 = temps[5];
			// A zero coeffA skips computing z⁴ and leaves the coeffA·z⁴ term as zero.
			if (!IsZero(coeffA, modulus)) {
				MultiplyInField(z, modulus, scratch1, scratch2, curveId, ref t0);
				MultiplyInField(t0, modulus, scratch1, scratch2, curveId, ref t2);
				MultiplyAndReduce(coeffA, t2, modulus, scratch1, scratch2, curveId, ref t0);
			} else {
				SetZero(ref t0, modulus);
			}
			// t1 becomes 3x², built from x² with two additions, and t2 becomes M.
			MultiplyInField(x, modulus, scratch1, scratch2, curveId, ref t1);
			AddModulo(t1, t1, modulus, ref t2);
			AddModulo(t2, t1, modulus, ref t1);
			AddModulo(t0, t1, modulus, ref t2);
			AddModulo(y, y, modulus, ref t0);
			MultiplyAndReduce(t0, z, modulus, scratch1, scratch2, curveId, ref resultZ);
			// resultY holds 4y² here, then 16y⁴ is halved into 8y⁴; it gets its final value only
			// in the last step.
			MultiplyInField(t0, modulus, scratch1, scratch2, curveId, ref resultY);
			MultiplyAndReduce(resultY, x, modulus, scratch1, scratch2, curveId, ref t3);
			MultiplyInField(resultY, modulus, scratch1, scratch2, curveId, ref t0);
			HalveModulo(t0, modulus, ref resultY);
			MultiplyInField(t2, modulus, scratch1, scratch2, curveId, ref t0);
			AddModulo(t3, t3, modulus, ref t1);
			SubtractModulo(t0, t1, modulus, ref resultX);
			SubtractModulo(t3, resultX, modulus, ref t0);
			MultiplyAndReduce(t0, t2, modulus, scratch1, scratch2, curveId, ref t1);
			SubtractModulo(t1, resultY, modulus, ref t0);
			BigNumber2.CopyFrom(ref resultY, t0);
		}

		/// <summary>
		/// Performs the same doubling as FieldStepA, but computes M as 3(x − z²)(x + z²) = 3x² −
		/// 3z⁴, which matches coeffA = −3. ExponentiateChain's loop picks it when coeffA + 3 ≡ 0,
		/// and FieldStepC calls it to double an affine point.
		/// </summary>
		public static void FieldStepB(BigNumber2 x, BigNumber2 y, BigNumber2 z, BigNumber2 modulus, int curveId, BigNumber2[] temps, ref BigNumber2 resultX, ref BigNumber2 resultY, ref BigNumber2 resultZ) {
			if (x.Length == 0) {
				resultX.Length = 0;
				return;
			}
			BigNumber2 t0 = temps[0];
			BigNumber2 t1 = temps[1];
			BigNumber2 t2 = temps[2];
			BigNumber2 t3 = temps[3];
			BigNumber2 scratch1 = temps[4];
			BigNumber2 scratch2 = temps[5];
			MultiplyInField(z, modulus, scratch1, scratch2, curveId, ref t0);
			SubtractModulo(x, t0, modulus, ref t2);
			AddModulo(x, t0, modulus, ref t1);
			MultiplyAndReduce(t1, t2, modulus, scratch1, scratch2, curveId, ref t0);
			// scratch1 serves as a temporary for 2·t0 here; the next MultiplyAndReduce overwrites
			// it.
			AddModulo(t0, t0, modulus, ref scratch1);
			AddModulo(scratch1, t0, modulus, ref t2);
			AddModulo(y, y, modulus, ref t0);
			MultiplyAndReduce(t0, z, modulus, scratch1, scratch2, curveId, ref resultZ);
			MultiplyInField(t0, modulus, scratch1, scratch2, curveId, ref resultY);
			MultiplyAndReduce(resultY, x, modulus, scratch1, scratch2, curveId, ref t3);
			MultiplyInField(resultY, modulus, scratch1, scratch2, curveId, ref t0);
			HalveModulo(t0, modulus, ref resultY);
			MultiplyInField(t2, modulus, scratch1, scratch2, curveId, ref t0);
			AddModulo(t3, t3, modulus, ref t1);
			SubtractModulo(t0, t1, modulus, ref resultX);
			SubtractModulo(t3, resultX, modulus, ref t0);
			MultiplyAndReduce(t0, t2, modulus, scratch1, scratch2, curveId, ref t1);
			SubtractModulo(t1, resultY, modulus, ref t0);
			BigNumber2.CopyFrom(ref resultY, t0);
		}

		/// <summary>
		/// Adds an affine point (x2, y2) to a Jacobian point (x1, y1, z1). With H = x2·z1² − x1 and
		/// r = y2·z1³ − y1, it computes Z' = z1·H, X' = r² − 2x1·H² − H³ and Y' = r(x1·H² − X') −
		/// y1·H³. If either point is infinity (x.Length 0), the other is returned, with z = 1 for
		/// the affine one. temps needs seven entries.
		/// </summary>
		public static void FieldStepC(BigNumber2 x1, BigNumber2 y1, BigNumber2 z1, BigNumber2 x2, BigNumber2 y2, BigNumber2 modulus, int curveId, BigNumber2[] temps, ref BigNumber2 resultX, ref BigNumber2 resultY, ref BigNumber2 resultZ) {
			if (x2.Length == 0) {
				BigNumber2.CopyFrom(ref resultX, x1);
				BigNumber2.CopyFrom(ref resultY, y1);
				BigNumber2.CopyFrom(ref resultZ, z1);
				return;
			}
			if (x1.Length == 0) {
				BigNumber2.CopyFrom(ref resultX, x2);
				BigNumber2.CopyFrom(ref resultY, y2);
				SetOne(ref resultZ, modulus);
				return;
			}
			BigNumber2 t0 = temps[0];
			BigNumber2 t1 = temps[1];
			BigNumber2 t2 = temps[2];
			BigNumber2 t3 = temps[3];
			BigNumber2 t4 = temps[4];
			BigNumber2 scratch1 = temps[5];
			BigNumber2 scratch2 = temps[6];
			MultiplyInField(z1, modulus, scratch1, scratch2, curveId, ref t1);
			MultiplyAndReduce(t1, z1, modulus, scratch1, scratch2, curveId, ref t2);
			MultiplyAndReduce(t1, x2, modulus, scratch1, scratch2, curveId, ref t0);
			SubtractModulo(t0, x1, modulus, ref t1);
			MultiplyAndReduce(t2, y2, modulus, scratch1, scratch2, curveId, ref t0);
			SubtractModulo(t0, y1, modulus, ref t2);
			// H = 0 means equal x coordinates. If r is also 0 the points coincide, so the affine
			// point is doubled through FieldStepB with z = 1; otherwise the sum is infinity.
			if (IsZero(t1, modulus)) {
				if (IsZero(t2, modulus)) {
					BigNumber2 one = new BigNumber2();
					SetOne(ref one, modulus);
					FieldStepB(x2, y2, one, modulus, curveId, temps, ref resultX, ref resultY, ref resultZ);
					return;
				}
				resultX.Length = 0;
				return;
			}
			MultiplyAndReduce(z1, t1, modulus, scratch1, scratch2, curveId, ref resultZ);
			MultiplyInField(t1, modulus, scratch1, scratch2, curveId, ref t3);
			MultiplyAndReduce(t3, t1, modulus, scratch1, scratch2, curveId, ref t4);
			MultiplyAndReduce(t3, x1, modulus, scratch1, scratch2, curveId, ref t0);
			// t3 becomes x1·H², which serves both the 2x1·H² term and the final Y' formula.
			BigNumber2.CopyFrom(ref t3, t0);
			AddModulo(t3, t3, modulus, ref t1);
			MultiplyInField(t2, modulus, scratch1, scratch2, curveId, ref resultX);
			SubtractModulo(resultX, t1, modulus, ref t0);
			SubtractModulo(t0, t4, modulus, ref resultX);
			SubtractModulo(t3, resultX, modulus, ref t0);
			MultiplyAndReduce(t0, t2, modulus, scratch1, scratch2, curveId, ref t3);
			MultiplyAndReduce(t4, y1, modulus, scratch1, scratch2, curveId, ref t0);
			SubtractModulo(t3, t0, modulus, ref resultY);
		}

		/// <summary>
		/// Doubles an affine point (x, y) on the prime curve. slope = (3x² + coeffA)/(2y) is
		/// obtained with one InvertElement, then X' = slope² − 2x and Y' = slope(x − X') − y.
		/// Infinity or y = 0 gives infinity.
		/// </summary>
		public static void SolveQuadraticPair(BigNumber2 x, BigNumber2 y, BigNumber2 modulus, BigNumber2 coeffA, int curveId, ref BigNumber2 resultX, ref BigNumber2 resultY) {
			if (x.Length == 0 || IsZero(y, modulus)) {
				resultX.Length = 0;
				return;
			}
			BigNumber2 t0 = new BigNumber2();
			BigNumber2 t1 = new BigNumber2();
			BigNumber2 slope = new BigNumber2();
			BigNumber2 scratch1 = new BigNumber2();
			BigNumber2 scratch2 = new BigNumber2();
			MultiplyInField(x, modulus, scratch1, scratch2, curveId, ref t0);
			AddModulo(t0, t0, modulus, ref t1);
			AddModulo(t1, t0, modulus, ref slope);
			AddModulo(slope, coeffA, modulus, ref t1);
			AddModulo(y, y, modulus, ref t0);
			InvertElement(t1, t0, modulus, ref slope);
			MultiplyInField(slope, modulus, scratch1, scratch2, curveId, ref t0);
			AddModulo(x, x, modulus, ref t1);
			SubtractModulo(t0, t1, modulus, ref resultX);
			SubtractModulo(x, resultX, modulus, ref t0);
			MultiplyAndReduce(slope, t0, modulus, scratch1, scratch2, curveId, ref t1);
			SubtractModulo(t1, y, modulus, ref resultY);
		}

		/// <summary>
		/// Adds two affine points. slope = (y2 − y1)/(x2 − x1) comes from one InvertElement, then
		/// X' = slope² − x1 − x2 and Y' = slope(x1 − X') − y1. Infinity on either side returns the
		/// other point.
		/// </summary>
		public static void GcdCombine(BigNumber2 x1, BigNumber2 y1, BigNumber2 x2, BigNumber2 y2, BigNumber2 modulus, BigNumber2 coeffA, int curveId, ref BigNumber2 resultX, ref BigNumber2 resultY) {
			if (x1.Length == 0) {
				BigNumber2.CopyFrom(ref resultX, x2);
				BigNumber2.CopyFrom(ref resultY, y2);
				return;
			}
			if (x2.Length == 0) {
				BigNumber2.CopyFrom(ref resultX, x1);
				BigNumber2.CopyFrom(ref resultY, y1);
				return;
			}
			BigNumber2 t0 = new BigNumber2();
			BigNumber2 dx = new BigNumber2();
			BigNumber2 dy = new BigNumber2();
			BigNumber2 slope = new BigNumber2();
			BigNumber2 scratch1 = new BigNumber2();
			BigNumber2 scratch2 = new BigNumber2();
			SubtractModulo(x2, x1, modulus, ref dx);
			SubtractModulo(y2, y1, modulus, ref dy);
			// Equal x with equal y means the same point, so it is doubled; equal x with different
			// y gives infinity.
			if (IsZero(dx, modulus)) {
				if (IsZero(dy, modulus)) {
					SolveQuadraticPair(x1, y1, modulus, coeffA, curveId, ref resultX, ref resultY);
					return;
				}
				resultX.Length = 0;
				return;
			}
			InvertElement(dy, dx, modulus, ref slope);
			// dx is reused to hold slope² and later x1 − X'.
			MultiplyInField(slope, modulus, scratch1, scratch2, curveId, ref dx);
			SubtractModulo(dx, x1, modulus, ref t0);
			SubtractModulo(t0, x2, modulus, ref resultX);
			SubtractModulo(x1, resultX, modulus, ref dx);
			MultiplyAndReduce(slope, dx, modulus, scratch1, scratch2, curveId, ref t0);
			SubtractModulo(t0, y1, modulus, ref resultY);
		}

		/// <summary>
		/// Converts a Jacobian point to affine with one inversion: X = x·z⁻² and Y = y·z⁻³. resultX
		/// briefly holds z⁻³ before receiving X, so the last three steps must stay in this order.
		/// </summary>
		public static void PowerChain(BigNumber2 x, BigNumber2 y, BigNumber2 z, BigNumber2 modulus, int curveId, ref BigNumber2 resultX, ref BigNumber2 resultY) {
			BigNumber2 zInverse = new BigNumber2();
			BigNumber2 zInverseSquared = new BigNumber2();
			BigNumber2 scratch1 = new BigNumber2();
			BigNumber2 scratch2 = new BigNumber2();
			InvertModuloN(z, modulus, ref zInverse);
			MultiplyInField(zInverse, modulus, scratch1, scratch2, curveId, ref zInverseSquared);
			MultiplyAndReduce(zInverse, zInverseSquared, modulus, scratch1, scratch2, curveId, ref resultX);
			MultiplyAndReduce(y, resultX, modulus, scratch1, scratch2, curveId, ref resultY);
			MultiplyAndReduce(x, zInverseSquared, modulus, scratch1, scratch2, curveId, ref resultX);
		}

		/// <summary>
		/// Multiplies the affine point (px, py) by scalar with a left-to-right double-and-add in
		/// Jacobian coordinates, then converts the result with PowerChain. Each bit from the top
		/// down to bit 1 adds the base point when set and then doubles; bit 0 only adds. Example
		/// with scalar 5 (binary 101): bit 2 gives P and then 2P, bit 1 gives 4P, and bit 0 adds P
		/// for 5P.
		/// </summary>
		public static void ExponentiateChain(BigNumber2 px, BigNumber2 py, BigNumber2 modulus, BigNumber2 coeffA, BigNumber2 scalar, int curveId, ref BigNumber2 resultX, ref BigNumber2 resultY) {
			BigNumber2 x = new BigNumber2();
			BigNumber2 y = new BigNumber2();
			BigNumber2 z = new BigNumber2();
			BigNumber2 nextX = new BigNumber2();
			BigNumber2 nextY = new BigNumber2();
			BigNumber2 nextZ = new BigNumber2();
			BigNumber2[] temps = new BigNumber2[7];
			bool coeffIsMinusThree;
			for (int i = 0; i < temps.Length; i++) {
				temps[i] = new BigNumber2();
			}
			// x is borrowed to test coeffA + 3 ≡ 0, then given Length 0 so the accumulator starts
			// as the point at infinity.
			SetSmallValue(ref x, modulus, 3u);
			AddModulo(coeffA, x, modulus, ref x);
			coeffIsMinusThree = IsZero(x, modulus);
			x.Length = 0;
			for (int bit = BigNumber2.BitLength(scalar) - 1; bit >= 1; bit--) {
				if (BigNumber2.TestBit(scalar, bit)) {
					// The addition writes into nextX/nextY/nextZ and the doubling writes back into
					// x, y, z, so no step's output is also its input.
					FieldStepC(x, y, z, px, py, modulus, curveId, temps, ref nextX, ref nextY, ref nextZ);
				} else {
					BigNumber2.CopyFrom(ref nextX, x);
					BigNumber2.CopyFrom(ref nextY, y);
					BigNumber2.CopyFrom(ref nextZ, z);
				}
				if (coeffIsMinusThree) {
					FieldStepB(nextX, nextY, nextZ, modulus, curveId, temps, ref x, ref y, ref z);
				} else {
					FieldStepA(nextX, nextY, nextZ, modulus, coeffA, curveId, temps, ref x, ref y, ref z);
				}
			}
			if (BigNumber2.TestBit(scalar, 0)) {
				FieldStepC(x, y, z, px, py, modulus, curveId, temps, ref nextX, ref nextY, ref nextZ);
				BigNumber2.CopyFrom(ref x, nextX);
				BigNumber2.CopyFrom(ref y, nextY);
				BigNumber2.CopyFrom(ref z, nextZ);
			}
			// An infinite result, or one with z = 0, is reported as resultX.Length 0 with resultY
			// zeroed, before any inversion of z is attempted.
			if (x.Length == 0 || IsZero(z, modulus)) {
				resultX.Length = 0;
				SetZero(ref resultY, modulus);
				return;
			}
			PowerChain(x, y, z, modulus, curveId, ref resultX, ref resultY);
		}

		/// <summary>
		/// Performs the same double-and-add as ExponentiateChain but stays in affine coordinates,
		/// so each GcdCombine addition and each SolveQuadraticPair doubling costs an InvertElement.
		/// An infinite result comes back with resultX.Length 0.
		/// </summary>
		public static void ExponentiateWindow(BigNumber2 px, BigNumber2 py, BigNumber2 modulus, BigNumber2 coeffA, BigNumber2 scalar, int curveId, ref BigNumber2 resultX, ref BigNumber2 resultY) {
			BigNumber2 x = new BigNumber2();
			BigNumber2 y = new BigNumber2();
			BigNumber2 nextX = new BigNumber2();
			BigNumber2 nextY = new BigNumber2();
			x.Length = 0;
			for (int bit = BigNumber2.BitLength(scalar) - 1; bit >= 1; bit--) {
				if (BigNumber2.TestBit(scalar, bit)) {
					GcdCombine(x, y, px, py, modulus, coeffA, curveId, ref nextX, ref nextY);
				} else {
					BigNumber2.CopyFrom(ref nextX, x);
					BigNumber2.CopyFrom(ref nextY, y);
				}
				SolveQuadraticPair(nextX, nextY, modulus, coeffA, curveId, ref x, ref y);
			}
			if (BigNumber2.TestBit(scalar, 0)) {
				GcdCombine(x, y, px, py, modulus, coeffA, curveId, ref nextX, ref nextY);
				BigNumber2.CopyFrom(ref x, nextX);
				BigNumber2.CopyFrom(ref y, nextY);
			}
			BigNumber2.CopyFrom(ref resultX, x);
			BigNumber2.CopyFrom(ref resultY, y);
		}

		/// <summary>
		/// Recovers y for x on the prime curve by computing x³ + coeffA·x + coeffB and taking its
		/// square root with SolveQuadratic. Of the roots t and modulus − t, it returns the one
		/// whose bit 0 equals parity. Returns false, leaving result unchanged, when no root is
		/// found.
		/// </summary>
		public static bool HalfTraceTest(int parity, BigNumber2 x, BigNumber2 coeffA, BigNumber2 coeffB, BigNumber2 modulus, int curveId, ref BigNumber2 result) {
			BigNumber2 t0 = new BigNumber2();
			BigNumber2 scratch1 = new BigNumber2();
			BigNumber2 scratch2 = new BigNumber2();
			BigNumber2 rhs = new BigNumber2();
			MultiplyAndReduce(x, x, modulus, scratch1, scratch2, curveId, ref t0);
			MultiplyAndReduce(t0, x, modulus, scratch1, scratch2, curveId, ref rhs);
			MultiplyAndReduce(coeffA, x, modulus, scratch1, scratch2, curveId, ref t0);
			AddModulo(rhs, t0, modulus, ref rhs);
			AddModulo(rhs, coeffB, modulus, ref rhs);
			bool found = SolveQuadratic(rhs, modulus, curveId, ref t0);
			if (found) {
				if ((long)(t0.Digits[0] & 1u) != parity) {
					SubtractModulo(modulus, t0, modulus, ref result);
					return found;
				}
				BigNumber2.CopyFrom(ref result, t0);
			}
			return found;
		}

		/// <summary>
		/// Returns whether y² = x³ + coeffA·x + coeffB modulo modulus.
		/// </summary>
		public static bool EqualityCheck(BigNumber2 x, BigNumber2 y, BigNumber2 coeffA, BigNumber2 coeffB, BigNumber2 modulus, int curveId) {
			BigNumber2 t0 = new BigNumber2();
			BigNumber2 scratch1 = new BigNumber2();
			BigNumber2 scratch2 = new BigNumber2();
			BigNumber2 t1 = new BigNumber2();
			MultiplyInField(x, modulus, scratch1, scratch2, curveId, ref t0);
			MultiplyAndReduce(t0, x, modulus, scratch1, scratch2, curveId, ref t1);
			MultiplyAndReduce(x, coeffA, modulus, scratch1, scratch2, curveId, ref t0);
			AddModulo(t0, t1, modulus, ref t0);
			AddModulo(t0, coeffB, modulus, ref t0);
			MultiplyInField(y, modulus, scratch1, scratch2, curveId, ref t1);
			return CompareMagnitude(t0, t1, modulus) == 0;
		}

		/// <summary>
		/// This wrapper and the four after it, through CompareTo, forward unchanged to SetZero,
		/// SetOne, IsZero, IsOne and CompareMagnitude; the binary-field code calls them.
		/// </summary>
		public static void ClearTo(ref BigNumber2 result, BigNumber2 modulus) {
			SetZero(ref result, modulus);
		}

		public static void SetOneTo(ref BigNumber2 result, BigNumber2 modulus) {
			SetOne(ref result, modulus);
		}

		public static bool CheckZero(BigNumber2 value, BigNumber2 modulus) {
			return IsZero(value, modulus);
		}

		public static bool CheckOne(BigNumber2 value, BigNumber2 modulus) {
			return IsOne(value, modulus);
		}

		public static int CompareTo(BigNumber2 left, BigNumber2 right, BigNumber2 modulus) {
			return CompareMagnitude(left, right, modulus);
		}

		/// <summary>
		/// Adds two binary-field elements by word-wise XOR over modulus.Length words. result may be
		/// left or right, because each word is read before it is written.
		/// </summary>
		public static void XorInto(BigNumber2 left, BigNumber2 right, BigNumber2 modulus, ref BigNumber2 result) {
			result.Length = modulus.Length;
			for (int i = 0; i < result.Length; i++) {
				result.Digits[i] = left.Digits[i] ^ right.Digits[i];
			}
		}

		/// <summary>
		/// Chooses a binary-field reduction by curveId. The five listed ids map to the fixed fold
		/// routines, which set Length themselves and ignore modulus; any other id goes to
		/// ReduceGeneric.
		/// </summary>
		public static void ReduceDispatch(ref BigNumber2 value, BigNumber2 modulus, int curveId) {
			switch (curveId) {
			case 24838:
				Reduce163(value);
				return;
			case 24839:
				Reduce233(value);
				return;
			case 24840:
				Reduce283(value);
				return;
			case 24841:
				Reduce409(value);
				return;
			case 24842:
				Reduce571(value);
				return;
			default:
				ReduceGeneric(value, modulus);
				return;
			}
		}

		/// <summary>
		/// Reduces a binary polynomial bit by bit; degree here is the bit length of modulus.
		/// shifted starts as modulus positioned by ExpandBitsInto for shift. Each step XORs shifted
		/// into value when bit i + degree − 1 is set, then moves shifted down one bit. Example: a
		/// modulus of bit length 4 and a value of bit length 6 give shift 2, so bits 5, 4 and then
		/// 3 are tested.
		/// </summary>
		public static void ReduceGeneric(BigNumber2 value, BigNumber2 modulus) {
			BigNumber2 shifted = new BigNumber2();
			int i, j, shift;
			int degree = BigNumber2.BitLength(modulus);
			shift = BigNumber2.BitLength(value) - degree;
			// A value already shorter than modulus needs no reduction and only gets the field
			// width as Length.
			if (shift < 0) {
				value.Length = modulus.Length;
				return;
			}
			BigNumber2.ExpandBitsInto(modulus, shift, shifted);
			for (i = shift; i >= 1; i--) {
				if (BigNumber2.TestBit(value, i + degree - 1)) {
					for (j = 0; j < shifted.Length; j++) {
						value.Digits[j] = value.Digits[j] ^ shifted.Digits[j];
					}
				}
				BigNumber2.ShiftRight(shifted, 1);
			}
			if (BigNumber2.TestBit(value, degree - 1)) {
				for (j = 0; j < shifted.Length; j++) {
					value.Digits[j] = value.Digits[j] ^ shifted.Digits[j];
				}
			}
			value.Length = modulus.Length;
		}

		/// <summary>
		/// Multiplies two binary polynomials without carries, then reduces the product with
		/// ReduceDispatch. For each bit position b from 0 to 31, shifted holds left shifted up b
		/// bits and is XORed into result at word offset w for every word w of right that has bit b
		/// set. result is cleared first, so it must not be left or right; shifted is caller
		/// scratch.
		/// </summary>
		public static void MultiplyPolynomialMod(BigNumber2 left, BigNumber2 right, BigNumber2 modulus, int curveId, ref BigNumber2 shifted, ref BigNumber2 result) {
			ClearTo(ref result, modulus);
			// The accumulator is sized 2·left.Length + 1 words and cleared, because the XOR loop
			// only adds into it.
			result.Length = (left.Length << 1) + 1;
			int bit;
			for (bit = 0; bit < result.Length; bit++) {
				result.Digits[bit] = 0u;
			}
			BigNumber2.CopyFrom(ref shifted, left);
			int word, k;
			uint mask = 1u;
			for (bit = 0; bit < 32; bit++) {
				for (word = 0; word < right.Length; word++) {
					if ((right.Digits[word] & mask) != 0u) {
						for (k = 0; k < shifted.Length; k++) {
							result.Digits[k + word] = result.Digits[k + word] ^ shifted.Digits[k];
						}
					}
				}
				BigNumber2.ShiftLeftOne(shifted);
				mask <<= 1;
			}
			ReduceDispatch(ref result, modulus, curveId);
		}

		/// <summary>
		/// Builds a double-width result by looking up each byte of value in BitSpreadTable. The two
		/// low bytes of word i fill the halves of word 2i, and the two high bytes fill the halves
		/// of word 2i + 1. The result is then reduced. result must be a different object from
		/// value, because its words are written while value is still being read.
		/// </summary>
		public static void ExpandSquare(BigNumber2 value, BigNumber2 modulus, int curveId, ref BigNumber2 result) {
			result.Length = value.Length << 1;
			for (int i = 0; i < value.Length; i++) {
				result.Digits[i << 1] = BitSpreadTable[(int)value.Digits[i] & 255] | BitSpreadTable[(int)(value.Digits[i] >> 8) & 255] << 16;
				result.Digits[(i << 1) + 1] = BitSpreadTable[(int)(value.Digits[i] >> 16) & 255] | BitSpreadTable[(int)(value.Digits[i] >> 24) & 255] << 16;
			}
			ReduceDispatch(ref result, modulus, curveId);
		}

		/// <summary>
		/// Divides by x in the binary field. If bit 0 is clear, the element is shifted right one
		/// bit. Otherwise modulus is XORed in first, which clears bit 0 because InitFromDegree
		/// always sets bit 0 of modulus. result may be value; Length is left as it was.
		/// </summary>
		public static void DivideByX(BigNumber2 value, BigNumber2 modulus, ref BigNumber2 result) {
			int i;
			if ((value.Digits[0] & 1u) == 0u) {
				for (i = 0; i < modulus.Length - 1; i++) {
					result.Digits[i] = value.Digits[i] >> 1 | value.Digits[i + 1] << 31;
				}
				result.Digits[modulus.Length - 1] = value.Digits[modulus.Length - 1] >> 1;
				return;
			}
			for (i = 0; i < modulus.Length - 1; i++) {
				result.Digits[i] = (value.Digits[i] ^ modulus.Digits[i]) >> 1 | (value.Digits[i + 1] ^ modulus.Digits[i + 1]) << 31;
			}
			result.Digits[modulus.Length - 1] = (value.Digits[modulus.Length - 1] ^ modulus.Digits[modulus.Length - 1]) >> 1;
		}

		/// <summary>
		/// Applies the InvertElement method to the binary field, computing numerator/denominator
		/// modulo the polynomial modulus. DivideByX does the halving and XorInto the subtraction,
		/// keeping x1·denominator ≡ numerator·u and x2·denominator ≡ numerator·v. u and v are
		/// compared as integers, and v is XORed into u when u is larger, else u into v. denominator
		/// must be nonzero.
		/// </summary>
		public static void InvertBinary(BigNumber2 numerator, BigNumber2 denominator, BigNumber2 modulus, ref BigNumber2 result) {
			BigNumber2 u = new BigNumber2();
			BigNumber2 v = new BigNumber2();
			BigNumber2 x1 = new BigNumber2();
			BigNumber2 x2 = new BigNumber2();
			BigNumber2.CopyFrom(ref u, denominator);
			BigNumber2.CopyFrom(ref v, modulus);
			BigNumber2.CopyFrom(ref x1, numerator);
			// x1 is given the field width because DivideByX and XorInto work over modulus.Length
			// words.
			x1.Length = modulus.Length;
			ClearTo(ref x2, modulus);
			while (!CheckOne(u, modulus) && !CheckOne(v, modulus)) {
				while ((u.Digits[0] & 1u) == 0u) {
					DivideByX(u, modulus, ref u);
					DivideByX(x1, modulus, ref x1);
				}
				while ((v.Digits[0] & 1u) == 0u) {
					DivideByX(v, modulus, ref v);
					DivideByX(x2, modulus, ref x2);
				}
				if (CompareTo(u, v, modulus) == 1) {
					XorInto(u, v, modulus, ref u);
					XorInto(x1, x2, modulus, ref x1);
				} else {
					XorInto(v, u, modulus, ref v);
					XorInto(x2, x1, modulus, ref x2);
				}
			}
			if (CheckOne(u, modulus)) {
				BigNumber2.CopyFrom(ref result, x1);
				return;
			}
			BigNumber2.CopyFrom(ref result, x2);
		}

		/// <summary>
		/// Runs the InvertBinary loop with numerator 1, giving the inverse of value; value must be
		/// nonzero.
		/// </summary>
		public static void InvertModulo(BigNumber2 value, BigNumber2 modulus, ref BigNumber2 result) {
			BigNumber2 u = new BigNumber2();
			BigNumber2 v = new BigNumber2();
			BigNumber2 x1 = new BigNumber2();
			BigNumber2 x2 = new BigNumber2();
			BigNumber2.CopyFrom(ref u, value);
			BigNumber2.CopyFrom(ref v, modulus);
			SetOneTo(ref x1, modulus);
			ClearTo(ref x2, modulus);
			while (!CheckOne(u, modulus) && !CheckOne(v, modulus)) {
				while ((u.Digits[0] & 1u) == 0u) {
					DivideByX(u, modulus, ref u);
					DivideByX(x1, modulus, ref x1);
				}
				while ((v.Digits[0] & 1u) == 0u) {
					DivideByX(v, modulus, ref v);
					DivideByX(x2, modulus, ref x2);
				}
				if (CompareTo(u, v, modulus) == 1) {
					XorInto(u, v, modulus, ref u);
					XorInto(x1, x2, modulus, ref x1);
				} else {
					XorInto(v, u, modulus, ref v);
					XorInto(x2, x1, modulus, ref x2);
				}
			}
			if (CheckOne(u, modulus)) {
				BigNumber2.CopyFrom(ref result, x1);
				return;
			}
			BigNumber2.CopyFrom(ref result, x2);
		}

		/// <summary>
		/// Starting from r = value, repeats r ← E(E(r)) XOR value (bitLength(modulus) − 1) &gt;&gt;
		/// 1 times, E being ExpandSquare; TryComputeRoot uses it when the degree is odd. Example: a
		/// modulus of bit length 164 gives 163 &gt;&gt; 1 = 81 rounds.
		/// </summary>
		public static void SquareRepeated(BigNumber2 value, BigNumber2 modulus, int curveId, ref BigNumber2 result) {
			int i, count;
			BigNumber2 temp = new BigNumber2();
			count = BigNumber2.BitLength(modulus);
			count = count - 1 >> 1;
			BigNumber2.CopyFrom(ref result, value);
			for (i = 0; i < count; i++) {
				ExpandSquare(result, modulus, curveId, ref temp);
				ExpandSquare(temp, modulus, curveId, ref result);
				XorInto(result, value, modulus, ref result);
			}
		}

		/// <summary>
		/// Raises value to exponent with left-to-right ExpandSquare steps and
		/// MultiplyPolynomialMod. Because result starts as value, exponent's top bit is treated as
		/// already consumed. Example with exponent 5 (binary 101): bit 1 is clear, giving E(value),
		/// and bit 0 is set, giving E(E(value))·value.
		/// </summary>
		public static void PowerByBits(BigNumber2 value, BigNumber2 exponent, BigNumber2 modulus, int curveId, ref BigNumber2 result) {
			BigNumber2 squared = new BigNumber2();
			BigNumber2 scratch = new BigNumber2();
			BigNumber2.CopyFrom(ref result, value);
			for (int bit = BigNumber2.BitLength(exponent) - 2; bit >= 0; bit--) {
				ExpandSquare(result, modulus, curveId, ref squared);
				if (BigNumber2.TestBit(exponent, bit)) {
					MultiplyPolynomialMod(squared, value, modulus, curveId, ref scratch, ref result);
				} else {
					BigNumber2.CopyFrom(ref result, squared);
				}
			}
		}

		/// <summary>
		/// Looks for z with E(z) XOR z = value, E being ExpandSquare and degree being
		/// bitLength(modulus) − 1. For odd degree, the SquareRepeated output is tried once and
		/// returned only if it passes that check. For even degree, a random element drives degree −
		/// 1 accumulation steps.
		/// </summary>
		public static bool TryComputeRoot(BigNumber2 value, BigNumber2 modulus, int curveId, ref BigNumber2 result) {
			int degree = BigNumber2.BitLength(modulus) - 1;
			BigNumber2 root = new BigNumber2();
			BigNumber2 temp = new BigNumber2();
			if ((degree & 1) == 1) {
				SquareRepeated(value, modulus, curveId, ref root);
				ExpandSquare(root, modulus, curveId, ref temp);
				XorInto(temp, root, modulus, ref temp);
				if (CompareTo(value, temp, modulus) == 0) {
					BigNumber2.CopyFrom(ref result, root);
					return true;
				}
			} else {
				BigNumber2 scratch = new BigNumber2();
				BigNumber2 squared = new BigNumber2();
				BigNumber2 product = new BigNumber2();
				BigNumber2 accumulator = new BigNumber2();
				do {
					BigNumber2.Randomize(temp, modulus.Length);
					ReduceDispatch(ref temp, modulus, curveId);
					ClearTo(ref root, modulus);
					BigNumber2.CopyFrom(ref accumulator, value);
					for (int i = 1; i <= degree - 1; i++) {
						ExpandSquare(accumulator, modulus, curveId, ref squared);
						MultiplyPolynomialMod(temp, squared, modulus, curveId, ref scratch, ref product);
						ExpandSquare(root, modulus, curveId, ref scratch);
						XorInto(product, scratch, modulus, ref root);
						XorInto(squared, value, modulus, ref accumulator);
					}
					// A nonzero accumulator after the steps means no solution, and the method
					// returns false at once.
					if (!CheckZero(accumulator, modulus)) {
						return false;
					}
					ExpandSquare(root, modulus, curveId, ref scratch);
					XorInto(scratch, root, modulus, ref scratch);
				} while (CheckZero(scratch, modulus));
				BigNumber2.CopyFrom(ref result, root);
				return true;
			}
			return false;
		}

		/// <summary>
		/// Adds two affine points on the binary side. With λ = (y1 + y2)/(x1 + x2) from one
		/// InvertBinary, X' = E(λ) + λ + x1 + x2 + coeffA and Y' = λ·(x1 + X') + X' + y1; addition
		/// is XOR and E is ExpandSquare. Infinity on either side returns the other point.
		/// </summary>
		public static void GcdFieldStep(BigNumber2 x1, BigNumber2 y1, BigNumber2 x2, BigNumber2 y2, BigNumber2 coeffA, BigNumber2 modulus, int curveId, ref BigNumber2 resultX, ref BigNumber2 resultY) {
			if (x2.Length == 0) {
				BigNumber2.CopyFrom(ref resultX, x1);
				BigNumber2.CopyFrom(ref resultY, y1);
				return;
			}
			if (x1.Length == 0) {
				BigNumber2.CopyFrom(ref resultX, x2);
				BigNumber2.CopyFrom(ref resultY, y2);
				return;
			}
			BigNumber2 dx = new BigNumber2();
			BigNumber2 dy = new BigNumber2();
			BigNumber2 slope = new BigNumber2();
			BigNumber2 scratch = new BigNumber2();
			// Equal points go to MulInverseStep for doubling; equal x with different y gives
			// infinity.
			if (CompareTo(x1, x2, modulus) == 0) {
				if (CompareTo(y1, y2, modulus) == 0) {
					MulInverseStep(x1, y1, coeffA, modulus, curveId, ref resultX, ref resultY);
					return;
				}
				resultX.Length = 0;
				return;
			}
			XorInto(x1, x2, modulus, ref dx);
			XorInto(y1, y2, modulus, ref dy);
			InvertBinary(dy, dx, modulus, ref slope);
			ExpandSquare(slope, modulus, curveId, ref resultX);
			XorInto(resultX, slope, modulus, ref resultX);
			XorInto(resultX, dx, modulus, ref resultX);
			XorInto(resultX, coeffA, modulus, ref resultX);
			XorInto(x1, resultX, modulus, ref dx);
			MultiplyPolynomialMod(slope, dx, modulus, curveId, ref scratch, ref resultY);
			XorInto(resultY, resultX, modulus, ref resultY);
			XorInto(resultY, y1, modulus, ref resultY);
		}

		/// <summary>
		/// Doubles an affine point on the binary side with λ = x + y/x, X' = E(λ) + λ + coeffA and
		/// Y' = E(x) + λ·X' + X'. Infinity, or x equal to zero, gives infinity.
		/// </summary>
		public static void MulInverseStep(BigNumber2 x, BigNumber2 y, BigNumber2 coeffA, BigNumber2 modulus, int curveId, ref BigNumber2 resultX, ref BigNumber2 resultY) {
			if (x.Length == 0 || CheckZero(x, modulus)) {
				resultX.Length = 0;
				return;
			}
			BigNumber2 slope = new BigNumber2();
			BigNumber2 t0 = new BigNumber2();
			BigNumber2 scratch = new BigNumber2();
			InvertBinary(y, x, modulus, ref slope);
			XorInto(x, slope, modulus, ref slope);
			ExpandSquare(slope, modulus, curveId, ref t0);
			XorInto(slope, t0, modulus, ref resultX);
			XorInto(resultX, coeffA, modulus, ref resultX);
			ExpandSquare(x, modulus, curveId, ref resultY);
			MultiplyPolynomialMod(slope, resultX, modulus, curveId, ref scratch, ref t0);
			XorInto(resultY, t0, modulus, ref resultY);
			XorInto(resultY, resultX, modulus, ref resultY);
		}

		/// <summary>
		/// Performs affine double-and-add over the binary field, in the same bit order as
		/// ExponentiateChain: GcdFieldStep adds the base point on set bits and MulInverseStep
		/// doubles. An infinite result comes back with resultX.Length 0.
		/// </summary>
		public static void PowerWindowedMod(BigNumber2 px, BigNumber2 py, BigNumber2 coeffA, BigNumber2 modulus, BigNumber2 scalar, int curveId, ref BigNumber2 resultX, ref BigNumber2 resultY) {
			BigNumber2 x = new BigNumber2();
			BigNumber2 y = new BigNumber2();
			BigNumber2 nextX = new BigNumber2();
			BigNumber2 nextY = new BigNumber2();
			x.Length = 0;
			for (int bit = BigNumber2.BitLength(scalar) - 1; bit >= 1; bit--) {
				if (BigNumber2.TestBit(scalar, bit)) {
					GcdFieldStep(x, y, px, py, coeffA, modulus, curveId, ref nextX, ref nextY);
				} else {
					BigNumber2.CopyFrom(ref nextX, x);
					BigNumber2.CopyFrom(ref nextY, y);
				}
				MulInverseStep(nextX, nextY, coeffA, modulus, curveId, ref x, ref y);
			}
			if (BigNumber2.TestBit(scalar, 0)) {
				GcdFieldStep(x, y, px, py, coeffA, modulus, curveId, ref nextX, ref nextY);
				BigNumber2.CopyFrom(ref x, nextX);
				BigNumber2.CopyFrom(ref y, nextY);
			}
			BigNumber2.CopyFrom(ref resultX, x);
			BigNumber2.CopyFrom(ref resultY, y);
		}

		/// <summary>
		/// Returns whether E(x)·coeffA + E(x)·x + coeffB equals E(y) + x·y, addition being XOR and
		/// E being ExpandSquare.
		/// </summary>
		public static bool TraceEqualsZero(BigNumber2 x, BigNumber2 y, BigNumber2 coeffA, BigNumber2 coeffB, BigNumber2 modulus, int curveId) {
			BigNumber2 lhs = new BigNumber2();
			BigNumber2 scratch = new BigNumber2();
			BigNumber2 t0 = new BigNumber2();
			BigNumber2 t1 = new BigNumber2();
			ExpandSquare(x, modulus, curveId, ref lhs);
			MultiplyPolynomialMod(lhs, coeffA, modulus, curveId, ref scratch, ref t0);
			MultiplyPolynomialMod(lhs, x, modulus, curveId, ref scratch, ref t1);
			XorInto(t0, t1, modulus, ref lhs);
			XorInto(lhs, coeffB, modulus, ref lhs);
			ExpandSquare(y, modulus, curveId, ref t1);
			MultiplyPolynomialMod(y, x, modulus, curveId, ref scratch, ref t0);
			XorInto(t0, t1, modulus, ref t1);
			return CompareTo(lhs, t1, modulus) == 0;
		}

		/// <summary>
		/// Returns bit 0 of y·x⁻¹, or 0 when x is zero, using one inversion and one multiplication.
		/// </summary>
		public static int TraceBit(BigNumber2 x, BigNumber2 y, BigNumber2 modulus, int curveId) {
			BigNumber2 inverse = new BigNumber2();
			BigNumber2 scratch = new BigNumber2();
			BigNumber2 product = new BigNumber2();
			if (CheckZero(x, modulus)) {
				return 0;
			}
			InvertModulo(x, modulus, ref inverse);
			MultiplyPolynomialMod(y, inverse, modulus, curveId, ref scratch, ref product);
			return (int)product.Digits[0] & 1;
		}

		/// <summary>
		/// Recovers y for x on the binary side. For nonzero x it forms β = x + coeffA +
		/// coeffB·E(x⁻¹) and solves E(z) + z = β with TryComputeRoot. If bit 0 of z differs from
		/// parity, z is XORed with 1. The method then returns y = z·x, or false when no z exists.
		/// </summary>
		public static bool SolveEquation(int parity, BigNumber2 x, BigNumber2 coeffA, BigNumber2 coeffB, BigNumber2 modulus, int curveId, ref BigNumber2 result) {
			BigNumber2 t0 = new BigNumber2();
			if (CheckZero(x, modulus)) {
				// For zero x, coeffB is raised through PowerByBits with an exponent built by
				// ShiftLeft on a fresh number by bitLength(modulus) − 1.
				BigNumber2.ShiftLeft(t0, BigNumber2.BitLength(modulus) - 1);
				PowerByBits(coeffB, t0, modulus, curveId, ref result);
				return true;
			}
			BigNumber2 root = new BigNumber2();
			BigNumber2 scratch = new BigNumber2();
			InvertModulo(x, modulus, ref t0);
			ExpandSquare(t0, modulus, curveId, ref root);
			MultiplyPolynomialMod(root, coeffB, modulus, curveId, ref scratch, ref t0);
			XorInto(t0, coeffA, modulus, ref t0);
			XorInto(t0, x, modulus, ref t0);
			if (TryComputeRoot(t0, modulus, curveId, ref root)) {
				if ((long)(root.Digits[0] & 1u) == parity) {
					MultiplyPolynomialMod(root, x, modulus, curveId, ref scratch, ref result);
				} else {
					SetOneTo(ref t0, modulus);
					XorInto(root, t0, modulus, ref root);
					MultiplyPolynomialMod(root, x, modulus, curveId, ref scratch, ref result);
				}
				return true;
			}
			return false;
		}

		/// <summary>
		/// Doubles a projective point whose affine form is (x/z, y/E(z)), the form SplitEvaluation
		/// uses. It computes Z' = E(x)·E(z), X' = E(E(x)) + coeffB·E(E(z)), and Y' =
		/// coeffB·E(E(z))·Z' + X'·(coeffA·Z' + E(y) + coeffB·E(E(z))). Infinity maps to infinity.
		/// </summary>
		public static void ReduceAuxiliary(BigNumber2 x, BigNumber2 y, BigNumber2 z, BigNumber2 coeffA, BigNumber2 coeffB, BigNumber2 modulus, int curveId, ref BigNumber2 resultX, ref BigNumber2 resultY, ref BigNumber2 resultZ) {
			if (x.Length == 0) {
				resultX.Length = 0;
				return;
			}
			BigNumber2 t0 = new BigNumber2();
			BigNumber2 t1 = new BigNumber2();
			BigNumber2 t2 = new BigNumber2();
			BigNumber2 scratch = new BigNumber2();
			ExpandSquare(z, modulus, curveId, ref t1);
			ExpandSquare(x, modulus, curveId, ref t2);
			MultiplyPolynomialMod(t1, t2, modulus, curveId, ref scratch, ref resultZ);
			ExpandSquare(t2, modulus, curveId, ref resultX);
			ExpandSquare(t1, modulus, curveId, ref t0);
			MultiplyPolynomialMod(coeffB, t0, modulus, curveId, ref scratch, ref t2);
			XorInto(resultX, t2, modulus, ref resultX);
			ExpandSquare(y, modulus, curveId, ref t1);
			// A coeffA of 1 adds Z' directly and a coeffA of zero drops the term, so only other
			// values pay for a multiplication.
			if (CheckOne(coeffA, modulus)) {
				XorInto(t1, resultZ, modulus, ref t1);
			} else if (!CheckZero(coeffA, modulus)) {
				MultiplyPolynomialMod(coeffA, resultZ, modulus, curveId, ref scratch, ref t0);
				XorInto(t1, t0, modulus, ref t1);
			}
			XorInto(t1, t2, modulus, ref t1);
			MultiplyPolynomialMod(resultX, t1, modulus, curveId, ref scratch, ref resultY);
			MultiplyPolynomialMod(t2, resultZ, modulus, curveId, ref scratch, ref t1);
			XorInto(resultY, t1, modulus, ref resultY);
		}

		/// <summary>
		/// Adds an affine point (x2, y2) to a projective point (x1, y1, z1). With A = y2·E(z1) +
		/// y1, B = x2·z1 + x1 and C = z1·B, it computes Z' = E(C) and D = C·A. Then X' = (C +
		/// coeffA·E(z1))·E(B) + E(A) + D and Y' = (x2·Z' + X')·(D + Z') + E(Z')·(x2 + y2). Infinity
		/// on either side returns the other point, with z = 1 for the affine one.
		/// </summary>
		public static void StepAuxiliary(BigNumber2 x1, BigNumber2 y1, BigNumber2 z1, BigNumber2 x2, BigNumber2 y2, BigNumber2 coeffA, BigNumber2 coeffB, BigNumber2 modulus, int curveId, ref BigNumber2 resultX, ref BigNumber2 resultY, ref BigNumber2 resultZ) {
			if (x2.Length == 0) {
				BigNumber2.CopyFrom(ref resultX, x1);
				BigNumber2.CopyFrom(ref resultY, y1);
				BigNumber2.CopyFrom(ref resultZ, z1);
				return;
			}
			if (x1.Length == 0) {
				BigNumber2.CopyFrom(ref resultX, x2);
				BigNumber2.CopyFrom(ref resultY, y2);
				SetOneTo(ref resultZ, modulus);
				return;
			}
			BigNumber2 t0 = new BigNumber2();
			BigNumber2 t1 = new BigNumber2();
			BigNumber2 t2 = new BigNumber2();
			BigNumber2 t3 = new BigNumber2();
			BigNumber2 scratch = new BigNumber2();
			MultiplyPolynomialMod(x2, z1, modulus, curveId, ref scratch, ref t0);
			ExpandSquare(z1, modulus, curveId, ref t1);
			XorInto(t0, x1, modulus, ref resultX);
			MultiplyPolynomialMod(z1, resultX, modulus, curveId, ref scratch, ref t0);
			MultiplyPolynomialMod(t1, y2, modulus, curveId, ref scratch, ref t2);
			XorInto(y1, t2, modulus, ref resultY);
			// B = 0 means equal x. Equal points are doubled through ReduceAuxiliary with z = 1;
			// otherwise the sum is infinity.
			if (CheckZero(resultX, modulus)) {
				if (CheckZero(resultY, modulus)) {
					SetOneTo(ref t0, modulus);
					ReduceAuxiliary(x2, y2, t0, coeffA, coeffB, modulus, curveId, ref resultX, ref resultY, ref resultZ);
					return;
				}
				resultX.Length = 0;
				return;
			}
			ExpandSquare(t0, modulus, curveId, ref resultZ);
			MultiplyPolynomialMod(t0, resultY, modulus, curveId, ref scratch, ref t2);
			if (CheckOne(coeffA, modulus)) {
				XorInto(t0, t1, modulus, ref t0);
			} else if (!CheckZero(coeffA, modulus)) {
				MultiplyPolynomialMod(t1, coeffA, modulus, curveId, ref scratch, ref t3);
				XorInto(t0, t3, modulus, ref t0);
			}
			ExpandSquare(resultX, modulus, curveId, ref t1);
			MultiplyPolynomialMod(t0, t1, modulus, curveId, ref scratch, ref resultX);
			ExpandSquare(resultY, modulus, curveId, ref t1);
			XorInto(resultX, t1, modulus, ref resultX);
			XorInto(resultX, t2, modulus, ref resultX);
			MultiplyPolynomialMod(x2, resultZ, modulus, curveId, ref scratch, ref t1);
			XorInto(t1, resultX, modulus, ref t1);
			ExpandSquare(resultZ, modulus, curveId, ref t0);
			XorInto(t2, resultZ, modulus, ref t2);
			MultiplyPolynomialMod(t1, t2, modulus, curveId, ref scratch, ref resultY);
			XorInto(x2, y2, modulus, ref t1);
			MultiplyPolynomialMod(t0, t1, modulus, curveId, ref scratch, ref t2);
			XorInto(resultY, t2, modulus, ref resultY);
		}

		/// <summary>
		/// Carries out the same steps as MulInverseStep: affine doubling with λ = x + y/x, and
		/// infinity for a zero or infinite x.
		/// </summary>
		public static void InverseMultiply(BigNumber2 x, BigNumber2 y, BigNumber2 coeffA, BigNumber2 modulus, int curveId, ref BigNumber2 resultX, ref BigNumber2 resultY) {
			if (x.Length == 0 || CheckZero(x, modulus)) {
				resultX.Length = 0;
				return;
			}
			BigNumber2 slope = new BigNumber2();
			BigNumber2 t0 = new BigNumber2();
			BigNumber2 scratch = new BigNumber2();
			InvertBinary(y, x, modulus, ref slope);
			XorInto(x, slope, modulus, ref slope);
			ExpandSquare(slope, modulus, curveId, ref t0);
			XorInto(slope, t0, modulus, ref resultX);
			XorInto(resultX, coeffA, modulus, ref resultX);
			ExpandSquare(x, modulus, curveId, ref resultY);
			MultiplyPolynomialMod(slope, resultX, modulus, curveId, ref scratch, ref t0);
			XorInto(resultY, t0, modulus, ref resultY);
			XorInto(resultY, resultX, modulus, ref resultY);
		}

		/// <summary>
		/// Converts a projective point to affine with one inversion: X = x·z⁻¹ and Y = y·E(z⁻¹).
		/// </summary>
		public static void SplitEvaluation(BigNumber2 x, BigNumber2 y, BigNumber2 z, BigNumber2 modulus, int curveId, ref BigNumber2 resultX, ref BigNumber2 resultY) {
			BigNumber2 zInverse = new BigNumber2();
			BigNumber2 zInverseSquared = new BigNumber2();
			BigNumber2 scratch = new BigNumber2();
			InvertModulo(z, modulus, ref zInverse);
			ExpandSquare(zInverse, modulus, curveId, ref zInverseSquared);
			MultiplyPolynomialMod(x, zInverse, modulus, curveId, ref scratch, ref resultX);
			MultiplyPolynomialMod(y, zInverseSquared, modulus, curveId, ref scratch, ref resultY);
		}

		/// <summary>
		/// Performs binary-field scalar multiplication in projective form. StepAuxiliary adds the
		/// base point on set bits, ReduceAuxiliary doubles, bit 0 only adds, and SplitEvaluation
		/// converts the result. An infinite result, or one with z = 0, comes back as resultX.Length
		/// 0 with resultY cleared.
		/// </summary>
		public static void EvaluateTrace(BigNumber2 px, BigNumber2 py, BigNumber2 coeffA, BigNumber2 coeffB, BigNumber2 modulus, BigNumber2 scalar, int curveId, ref BigNumber2 resultX, ref BigNumber2 resultY) {
			BigNumber2 x = new BigNumber2();
			BigNumber2 y = new BigNumber2();
			BigNumber2 z = new BigNumber2();
			BigNumber2 nextX = new BigNumber2();
			BigNumber2 nextY = new BigNumber2();
			BigNumber2 nextZ = new BigNumber2();
			x.Length = 0;
			for (int bit = BigNumber2.BitLength(scalar) - 1; bit > 0; bit--) {
				if (BigNumber2.TestBit(scalar, bit)) {
					StepAuxiliary(x, y, z, px, py, coeffA, coeffB, modulus, curveId, ref nextX, ref nextY, ref nextZ);
				} else {
					BigNumber2.CopyFrom(ref nextX, x);
					BigNumber2.CopyFrom(ref nextY, y);
					BigNumber2.CopyFrom(ref nextZ, z);
				}
				ReduceAuxiliary(nextX, nextY, nextZ, coeffA, coeffB, modulus, curveId, ref x, ref y, ref z);
			}
			if (BigNumber2.TestBit(scalar, 0)) {
				StepAuxiliary(x, y, z, px, py, coeffA, coeffB, modulus, curveId, ref nextX, ref nextY, ref nextZ);
				BigNumber2.CopyFrom(ref x, nextX);
				BigNumber2.CopyFrom(ref y, nextY);
				BigNumber2.CopyFrom(ref z, nextZ);
			}
			if (x.Length == 0 || IsZero(z, modulus)) {
				resultX.Length = 0;
				ClearTo(ref resultY, modulus);
				return;
			}
			SplitEvaluation(x, y, z, modulus, curveId, ref resultX, ref resultY);
		}

		/// <summary>
		/// Writes value as big-endian bytes, four per word, most significant word first, keeping
		/// leading zeros. Example: digits {1, 2}, with word 0 = 1, give 00 00 00 02 00 00 00 01.
		/// </summary>
		public static byte[] ToBytes(BigNumber2 value) {
			byte[] bytes = new byte[value.Length << 2];
			int offset = 0;
			for (int i = value.Length - 1; i >= 0; i--) {
				bytes[offset] = (byte)(value.Digits[i] >> 24 & 255u);
				bytes[offset + 1] = (byte)(value.Digits[i] >> 16 & 255u);
				bytes[offset + 2] = (byte)(value.Digits[i] >> 8 & 255u);
				bytes[offset + 3] = (byte)(value.Digits[i] & 255u);
				offset += 4;
			}
			return bytes;
		}

		/// <summary>
		/// Strips leading zero bytes from ToBytes and right-aligns the remaining bytes in a
		/// zero-filled array of size bytes. Example: a single word 258 gives 00 00 01 02; start
		/// stops at 2, leaving two significant bytes, and size 4 yields 00 00 01 02. A zero value
		/// yields size zero bytes.
		/// </summary>
		public static byte[] ToFixedBytes(BigNumber2 value, int size) {
			byte[] result;
			byte[] bytes = ToBytes(value);
			int total = bytes.Length;
			int significant;
			int start = 0;
			for (; start < total && bytes[start] == 0; start++) {
			}
			if (start <= total) {
				significant = total - start;
				// Throws InvalidPaddingException when the significant bytes do not fit in size.
				if (size < significant) {
					throw new InvalidPaddingException("Size too small");
				}
				result = new byte[size];
				Array.Copy(bytes, start, result, size - significant, significant);
			} else {
				result = new byte[0];
			}
			return result;
		}

		/// <summary>
		/// Builds the polynomial x^degree + x^k1 + x^k2 + x^k3 + 1 as set bits, leaving out any k
		/// that is 0 or less. Length is (degree + 32) &gt;&gt; 5 words; for example degree 163
		/// gives 195 &gt;&gt; 5 = 6.
		/// </summary>
		public static void InitFromDegree(BigNumber2 value, int degree, int k1, int k2, int k3) {
			value.Length = degree + 32 >> 5;
			for (int i = 0; i < value.Length; i++) {
				value.Digits[i] = 0u;
			}
			BigNumber2.SetBit(value, degree, true);
			BigNumber2.SetBit(value, 0, true);
			if (k1 > 0) {
				BigNumber2.SetBit(value, k1, true);
			}
			if (k2 > 0) {
				BigNumber2.SetBit(value, k2, true);
			}
			if (k3 > 0) {
				BigNumber2.SetBit(value, k3, true);
			}
		}

		/// <summary>
		/// Reads back the form InitFromDegree builds. degree is the top bit, and k1 &lt; k2 &lt; k3
		/// are the first three set bits from 1 up to degree − 1, each left 0 when absent. Results
		/// go out through element 0 of the caller's arrays. Example: bits 10, 5, 2 and 0 set give
		/// degree 10, k1 2, k2 5 and k3 0.
		/// </summary>
		public static void ExtractTerms(BigNumber2 polynomial, int[] degree, int[] k1, int[] k2, int[] k3) {
			int first = 0;
			int second = 0;
			int third = 0;
			int top = BigNumber2.BitLength(polynomial) - 1;
			int bit;
			int next = 0;
			for (bit = 1; bit < top; bit++) {
				if (BigNumber2.TestBit(polynomial, bit)) {
					first = bit;
					next = bit + 1;
					break;
				}
			}
			for (bit = next; bit < top; bit++) {
				if (BigNumber2.TestBit(polynomial, bit)) {
					second = bit;
					next = bit + 1;
					break;
				}
			}
			for (bit = next; bit < top; bit++) {
				if (BigNumber2.TestBit(polynomial, bit)) {
					third = bit;
					break;
				}
			}
			degree[0] = top;
			k1[0] = first;
			k2[0] = second;
			k3[0] = third;
		}

		/// <summary>
		/// A table indexed by a byte value, read only by ExpandSquare, which places each looked-up
		/// entry in one 16-bit half of a result word.
		/// </summary>
		private static uint[] BitSpreadTable = new uint[]{0, 1, 4, 5, 16, 17,
20, 21, 64, 
65, 68, 69, 80, 81, 84, 85, 256, 257, 260, 261, 272, 273, 276, 277, 320, 321, 324, 325, 336, 337, 
340, 341, 1024, 1025, 1028, 1029, 1040, 1041, 1044, 1045, 1088, 1089, 1092, 1093, 1104, 1105, 1108, 
1109, 1280, 1281, 1284, 1285, 1296, 1297, 1300, 1301, 1344, 1345, 1348, 1349, 1360, 1361, 1364, 1365, 
4096, 4097, 4100, 4101, 4112, 4113, 4116, 4117, 4160, 4161, 4164, 4165, 4176, 4177, 4180, 4181, 4352, 
4353, 4356, 4357, 4368, 4369, 4372, 4373, 4416, 4417, 4420, 4421, 4432, 4433, 4436, 4437, 5120, 5121,
 5124, 5125, 5136, 5137, 5140, 5141, 5184, 5185, 5188, 5189, 5200, 5201, 5204, 5205, 5376, 5377, 5380, 
5381, 5392, 5393, 5396, 5397, 5440, 5441, 5444, 5445, 5456, 5457, 5460, 5461, 16384, 16385, 16388, 16389, 
16400, 16401, 16404, 16405, 16448, 16449, 16452, 16453, 16464, 16465, 16468, 16469, 16640, 16641, 16644, 
16645, 16656, 16657, 16660, 16661, 16704, 16705, 16708, 16709, 16720, 16721, 16724, 16725, 17408, 17409,
 17412, 17413, 17424, 17425, 17428, 17429, 17472, 17473, 17476, 17477, 17488, 17489, 17492, 17493, 17664, 
17665, 17668, 17669, 17680, 17681, 17684, 17685, 17728, 17729, 17732, 17733, 17744, 17745, 17748, 17749, 
20480, 20481, 20484, 20485, 20496, 20497, 20500, 20501, 20544, 20545, 20548, 20549, 20560, 20561, 20564, 
20565, 20736, 20737, 20740, 20741, 20752, 20753, 20756, 20757, 20800, 20801, 20804, 20805, 20816, 20817, 
20820, 20821, 21504, 21505, 21508, 21509, 21520, 21521, 21524, 21525, 21568, 21569, 21572, 21573, 21584, 
21585, 21588, 21589, 21760, 21761, 21764, 21765, 21776, 21777, 21780, 21781, 21824, 21825, 21828, 21829, 
21840, 21841, 21844, 21845};
	}
}
