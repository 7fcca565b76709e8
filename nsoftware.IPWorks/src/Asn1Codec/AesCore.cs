/*
 * Implements the AES block cipher on 16-byte blocks with lookup tables that the static constructor
 * builds once from GF(2^8) exponent and logarithm tables. ExpandKey turns a 16, 24 or 32 byte key
 * into an encryption schedule and a decryption schedule, and returns the round count. EncryptBlock
 * and DecryptBlock then take one of those schedules with that count and transform a block in
 * place. State and round keys are handled as big-endian 32-bit words, and only the static
 * constructor writes the shared tables.
 */
using System.Security.Cryptography;

namespace Asn1Codec {
  internal class AesCore : BlockCipher {
    /// <summary>
    /// S-box: sBox[x] is the multiplicative inverse of x in GF(2^8) passed through the affine step,
    /// and invSBox undoes it.
    /// </summary>
    private static uint[] sBox;
    /// <summary>
    /// Encryption T-table: for byte x it packs the column (2·s, s, s, 3·s) big-endian, where s =
    /// sBox[x], so one lookup performs SubBytes and MixColumns for row 0. encTable1..3 hold the
    /// same words rotated right by 8, 16 and 24 bits for the other rows.
    /// </summary>
    private static uint[] encTable0;
    private static uint[] encTable1;
    private static uint[] encTable2;
    private static uint[] encTable3;
    private static uint[] invSBox;
    /// <summary>
    /// Decryption T-table: the column (14, 9, 13, 11) times invSBox[x], rotated for the other rows
    /// as on the encryption side.
    /// </summary>
    private static uint[] decTable0;
    private static uint[] decTable1;
    private static uint[] decTable2;
    private static uint[] decTable3;
    /// <summary>
    /// Round constants 1, 2, 4, ... in the top byte of a word; the key-expansion loops read at most
    /// ten of them.
    /// </summary>
    private static uint[] roundConstants;

    /// <summary>
    /// keyTable_k[x] is decTable_k[sBox[x]]; since invSBox[sBox[x]] is x, a lookup applies only
    /// inverse MixColumns to the raw byte x, which ExpandKey uses to convert round keys for
    /// DecryptBlock.
    /// </summary>
    private static uint[] keyTable0;
    private static uint[] keyTable1;
    private static uint[] keyTable2;
    private static uint[] keyTable3;

    /// <summary>
    /// Rotates a word right by one byte, so 0x11223344 becomes 0x44112233.
    /// </summary>
    private static uint RotateRight8(uint value) {
      return (value << 24 | value >> 8);
    }
    /// <summary>
    /// Multiplies a byte by 2 in GF(2^8): shift left, keep 8 bits, and reduce with 27 when the top
    /// bit falls off, so 0x80 gives 0x1B.
    /// </summary>
    private static uint XTime(uint value) {
      return (((value << 1) & 255) ^ ((value & 128) != 0 ? 27u : 0u));
    }

    /// <summary>
    /// Multiplies by adding logarithms modulo 255; zero has no logarithm, so a zero operand returns
    /// 0 before any lookup.
    /// </summary>
    private static uint GfMultiply(uint a, uint b, uint[] expTable, uint[] logTable) {
      if (a == 0 || b == 0) {
        return 0;
      }
      return expTable[(logTable[a] + logTable[b]) % 255];
    }

    static AesCore() {
      sBox = new uint[256];
      encTable0 = new uint[256];
      encTable1 = new uint[256];
      encTable2 = new uint[256];
      encTable3 = new uint[256];
      invSBox = new uint[256];
      decTable0 = new uint[256];
      decTable1 = new uint[256];
      decTable2 = new uint[256];
      decTable3 = new uint[256];
      roundConstants = new uint[10];

      keyTable0 = new uint[256];
      keyTable1 = new uint[256];
      keyTable2 = new uint[256];
      keyTable3 = new uint[256];

      uint index, value, temp;
      uint[] expTable = new uint[256];
      uint[] logTable = new uint[256];
      // Walks the powers of 3, since v ^ XTime(v) is 3·v. At i = 255 the power is 1 again, so
      // logTable[1] ends as 255, which is 0 modulo 255 and gives the same products.
      index = 0;
      value = 1;
      while (index < 256) {
        expTable[index] = value;
        logTable[value] = index;
        index++;
        value ^= XTime(value);
      }
      // Repeated doubling; the ninth value is XTime(0x80) = 0x1B.
      index = 0;
      value = 1;
      while (index < 10) {
        roundConstants[index] = value << 24;
        index++;
        value = XTime(value);
      }
      // Zero has no inverse, so its entry is the affine constant alone.
      sBox[0] = 99;
      invSBox[99] = 0;
      index = 1;
      for (; index < 256; index++) {
        // 255 - log(x) is the log of x's inverse. For x = 1, logTable[1] = 255, so the inverse is
        // expTable[0] = 1; the four one-bit rotations give 2, 4, 8 and 16, and 1^2^4^8^16^99 =
        // 124, so sBox[1] = 124.
        value = expTable[255 - logTable[index]];
        temp = value;
        temp = (temp << 1 | temp >> 7) & 255;
        value = value ^ temp;
        temp = (temp << 1 | temp >> 7) & 255;
        value = value ^ temp;
        temp = (temp << 1 | temp >> 7) & 255;
        value = value ^ temp;
        temp = (temp << 1 | temp >> 7) & 255;
        value = value ^ temp ^ 99;
        sBox[index] = value;
        invSBox[value] = index;
      }
      index = 0;
      for (; index < 256; index++) {
        value = sBox[index];
        temp = XTime(value);
        encTable0[index] =
            value ^ temp ^ (value << 8) ^ (value << 16) ^ (temp << 24);
        encTable1[index] = RotateRight8(encTable0[index]);
        encTable2[index] = RotateRight8(encTable1[index]);
        encTable3[index] = RotateRight8(encTable2[index]);
        temp = invSBox[index];
        decTable0[index] =
            GfMultiply(11, temp, expTable, logTable) ^
            (GfMultiply(13, temp, expTable, logTable) << 8) ^
            (GfMultiply(9, temp, expTable, logTable) << 16) ^
            (GfMultiply(14, temp, expTable, logTable) << 24);
        decTable1[index] = RotateRight8(decTable0[index]);
        decTable2[index] = RotateRight8(decTable1[index]);
        decTable3[index] = RotateRight8(decTable2[index]);
      }
      index = 0;
      for (; index < 256; index++) {
        keyTable0[index] = decTable0[sBox[index]];
        keyTable1[index] = decTable1[sBox[index]];
        keyTable2[index] = decTable2[sBox[index]];
        keyTable3[index] = decTable3[sBox[index]];
      }
    }
    private static uint ReadUInt32(byte[] buffer, int offset) {
      return (
        ((((uint)buffer[offset]) << 24) & 0xff000000) |
        ((((uint)buffer[offset + 1]) << 16) & 0x00ff0000) |
        ((((uint)buffer[offset + 2]) << 8) & 0x0000ff00) |
        (((uint)buffer[offset + 3]) & 0x000000ff)
      );
    }
    private static void WriteUInt32(uint value, byte[] buffer, int offset) {
      buffer[offset] = (byte)(value >> 24);
      buffer[offset + 1] = (byte)(value >> 16);
      buffer[offset + 2] = (byte)(value >> 8);
      buffer[offset + 3] = (byte)value;
    }
    /// <summary>
    /// Preconditions: length is 16, 24 or 32, and key holds that many bytes from offset. encKey
    /// must fit every word the chosen loop writes (44, 54 or 64 entries), because the 192- and
    /// 256-bit loops run past the 52 and 60 words their rounds use. decKey needs 4 × (rounds + 1)
    /// entries. Returns 10, 12 or 14, the count the block methods expect.
    /// </summary>
    internal static int ExpandKey(byte[] key, int offset, int length, uint[] encKey, uint[] decKey) {
      int i = 0;
      int w = 0;
      int outIndex = 0;
      int keyBits = length * 8;
      int rounds = 10;
      switch (keyBits) {
        case 128:
          rounds = 10;
          break;
        case 192:
          rounds = 12;
          break;
        case 256:
          rounds = 14;
          break;
      }
      i = 0;
      for (; i < (keyBits >> 5); i++) {
        encKey[i] = ReadUInt32(key, offset + (i << 2));
      }
      switch (keyBits) {
        case 128:
          i = 0;
          w = 0;
          while (i < 10) {
            // Each step adds one round key. The first new word is the word four back, XORed with
            // the round constant and with the previous word rotated left one byte through sBox
            // (the byte from bits 16-23 lands in the top byte). The other three words chain by
            // XOR.
            encKey[w + 4] =
              encKey[w] ^
              roundConstants[i] ^
              (sBox[(encKey[w + 3] >> 16) & 255] << 24) ^
              (sBox[(encKey[w + 3] >> 8) & 255] << 16) ^
              (sBox[encKey[w + 3] & 255] << 8) ^
              (sBox[(encKey[w + 3] >> 24) & 255]);
            encKey[w + 5] = encKey[w + 1] ^ encKey[w + 4];
            encKey[w + 6] = encKey[w + 2] ^ encKey[w + 5];
            encKey[w + 7] = encKey[w + 3] ^ encKey[w + 6];
            i++;
            w += 4;
          }
          break;
        case 192:
          i = 0;
          w = 0;
          while (i < 8) {
            encKey[w + 6] =
              encKey[w] ^
              roundConstants[i] ^
              (sBox[(encKey[w + 5] >> 16) & 255] << 24) ^
              (sBox[(encKey[w + 5] >> 8) & 255] << 16) ^
              (sBox[encKey[w + 5] & 255] << 8) ^
              (sBox[(encKey[w + 5] >> 24) & 255]);
            encKey[w + 7] = encKey[w + 1] ^ encKey[w + 6];
            encKey[w + 8] = encKey[w + 2] ^ encKey[w + 7];
            encKey[w + 9] = encKey[w + 3] ^ encKey[w + 8];
            encKey[w + 10] = encKey[w + 4] ^ encKey[w + 9];
            encKey[w + 11] = encKey[w + 5] ^ encKey[w + 10];
            i++;
            w += 6;
          }
          break;
        case 256:
          i = 0;
          while (i < 7) {
            encKey[w + 8] =
              encKey[w] ^
              roundConstants[i] ^
              (sBox[(encKey[w + 7] >> 16) & 255] << 24) ^
              (sBox[(encKey[w + 7] >> 8) & 255] << 16) ^
              (sBox[encKey[w + 7] & 255] << 8) ^
              (sBox[(encKey[w + 7] >> 24) & 255]);
            encKey[w + 9] = encKey[w + 1] ^ encKey[w + 8];
            encKey[w + 10] = encKey[w + 2] ^ encKey[w + 9];
            encKey[w + 11] = encKey[w + 3] ^ encKey[w + 10];
            // The 256-bit schedule also substitutes the middle word of each step through sBox,
            // with no rotation and no round constant.
            encKey[w + 12] =
              encKey[w + 4] ^
              (sBox[(encKey[w + 11] >> 24) & 255] << 24) ^
              (sBox[(encKey[w + 11] >> 16) & 255] << 16) ^
              (sBox[(encKey[w + 11] >> 8) & 255] << 8) ^
              (sBox[encKey[w + 11] & 255]);
            encKey[w + 13] = encKey[w + 5] ^ encKey[w + 12];
            encKey[w + 14] = encKey[w + 6] ^ encKey[w + 13];
            encKey[w + 15] = encKey[w + 7] ^ encKey[w + 14];
            i++;
            w += 8;
          }
          break;
      }
      // w now sits just past the last full round key (40, 48 or 56), so the decryption schedule
      // starts with the final encryption round key, unchanged.
      decKey[outIndex++] = encKey[w++];
      decKey[outIndex++] = encKey[w++];
      decKey[outIndex++] = encKey[w++];
      decKey[outIndex++] = encKey[w++];
      // Walks the encryption keys backwards: w is 4 past the key just read, so subtracting 8 lands
      // on the previous round key. The middle keys get inverse MixColumns through keyTable. For a
      // 128-bit key the order is words 40-43, then 36-39 down to 4-7 converted, then 0-3 as they
      // are.
      i = 1;
      for (; i < rounds; i++) {
        w -= 8;
        decKey[outIndex++] =
            keyTable0[(encKey[w] >> 24) & 255] ^ keyTable1[(encKey[w] >> 16) & 255] ^
            keyTable2[(encKey[w] >> 8) & 255] ^ keyTable3[encKey[w] & 255];
        w++;
        decKey[outIndex++] =
            keyTable0[(encKey[w] >> 24) & 255] ^ keyTable1[(encKey[w] >> 16) & 255] ^
            keyTable2[(encKey[w] >> 8) & 255] ^ keyTable3[encKey[w] & 255];
        w++;
        decKey[outIndex++] =
            keyTable0[(encKey[w] >> 24) & 255] ^ keyTable1[(encKey[w] >> 16) & 255] ^
            keyTable2[(encKey[w] >> 8) & 255] ^ keyTable3[encKey[w] & 255];
        w++;
        decKey[outIndex++] =
            keyTable0[(encKey[w] >> 24) & 255] ^ keyTable1[(encKey[w] >> 16) & 255] ^
            keyTable2[(encKey[w] >> 8) & 255] ^ keyTable3[encKey[w] & 255];
        w++;
      }
      w -= 8;
      decKey[outIndex++] = encKey[w++];
      decKey[outIndex++] = encKey[w++];
      decKey[outIndex++] = encKey[w++];
      decKey[outIndex++] = encKey[w++];
      return rounds;
    }
    //                  ___E_N_C_R_Y_P_T___
    internal static void EncryptBlock(
        byte[] block, uint[] roundKeys, int rounds
    ) {
      // The two word buffers swap roles each round instead of being copied; after the loop, state
      // names whichever one holds the current value.
      uint[] state = new uint[4];
      uint[] next = new uint[4];
      int keyIndex = 0;
      int i = 0;
      int pos = 0;
      i = 0;
      // Initial AddRoundKey on the block read big-endian; block needs at least 16 bytes and is
      // overwritten at the end.
      for (; i < 4; i++) {
        state[i] = roundKeys[keyIndex++] ^ (
          (((uint)block[pos++] << 24) & 0xff000000) |
          (((uint)block[pos++] << 16) & 0x00ff0000) |
          (((uint)block[pos++] << 8) & 0x0000ff00) |
          ((uint)block[pos++] & 0x000000ff)
        );
      }
      // Runs rounds - 1 full rounds. Output column c takes row r from column c + r mod 4, which is
      // ShiftRows, and the table lookups supply SubBytes and MixColumns. Keys are used four words
      // per round, 4 × (rounds + 1) in all.
      i = 1;
      for (; i < rounds; i++) {
        next[0] = roundKeys[keyIndex++] ^
          encTable0[(state[0] >> 24) & 255] ^
          encTable1[(state[1] >> 16) & 255] ^
          encTable2[(state[2] >> 8) & 255] ^
          encTable3[state[3] & 255];
        next[1] = roundKeys[keyIndex++] ^
          encTable0[(state[1] >> 24) & 255] ^
          encTable1[(state[2] >> 16) & 255] ^
          encTable2[(state[3] >> 8) & 255] ^
          encTable3[state[0] & 255];
        next[2] = roundKeys[keyIndex++] ^
          encTable0[(state[2] >> 24) & 255] ^
          encTable1[(state[3] >> 16) & 255] ^
          encTable2[(state[0] >> 8) & 255] ^
          encTable3[state[1] & 255];
        next[3] = roundKeys[keyIndex++] ^
          encTable0[(state[3] >> 24) & 255] ^
          encTable1[(state[0] >> 16) & 255] ^
          encTable2[(state[1] >> 8) & 255] ^
          encTable3[state[2] & 255];
        uint[] tmp = next; next = state; state = tmp;
      }
      // The last round has no MixColumns, so each row byte goes through the plain S-box in its own
      // byte position.
      next[0] = roundKeys[keyIndex++] ^
        ((sBox[(state[0] >> 24) & 255] << 24) & 0xff000000) ^
        ((sBox[(state[1] >> 16) & 255] << 16) & 0x00ff0000) ^
        ((sBox[(state[2] >> 8) & 255] << 8) & 0x0000ff00) ^
        (sBox[state[3] & 255] & 0x000000ff);
      next[1] = roundKeys[keyIndex++] ^
        ((sBox[(state[1] >> 24) & 255] << 24) & 0xff000000) ^
        ((sBox[(state[2] >> 16) & 255] << 16) & 0x00ff0000) ^
        ((sBox[(state[3] >> 8) & 255] << 8) & 0x0000ff00) ^
        (sBox[state[0] & 255] & 0x000000ff);
      next[2] = roundKeys[keyIndex++] ^
        ((sBox[(state[2] >> 24) & 255] << 24) & 0xff000000) ^
        ((sBox[(state[3] >> 16) & 255] << 16) & 0x00ff0000) ^
        ((sBox[(state[0] >> 8) & 255] << 8) & 0x0000ff00) ^
        (sBox[state[1] & 255] & 0x000000ff);
      next[3] = roundKeys[keyIndex++] ^
        ((sBox[(state[3] >> 24) & 255] << 24) & 0xff000000) ^
        ((sBox[(state[0] >> 16) & 255] << 16) & 0x00ff0000) ^
        ((sBox[(state[1] >> 8) & 255] << 8) & 0x0000ff00) ^
        (sBox[state[2] & 255] & 0x000000ff);
      i = 0;
      pos = 0;
      for (; i < 4; i++) {
        block[pos++] = (byte)(next[i] >> 24);
        block[pos++] = (byte)(next[i] >> 16);
        block[pos++] = (byte)(next[i] >> 8);
        block[pos++] = (byte)next[i];
      }
    }

    //                  ___D_E_C_R_Y_P_T___
    internal static void DecryptBlock(
        byte[] block, uint[] roundKeys, int rounds
    ) {
      // roundKeys must be ExpandKey's decKey: the keys in reverse with inverse MixColumns on the
      // middle ones, which lets each round mirror EncryptBlock's layout.
      uint[] state = new uint[4];
      uint[] next = new uint[4];
      int keyIndex = 0;
      int i = 0;
      int pos = 0;
      i = 0;
      for (; i < 4; i++) {
        state[i] = roundKeys[keyIndex++] ^ (
          (((uint)block[pos++] << 24) & 0xff000000) |
          (((uint)block[pos++] << 16) & 0x00ff0000) |
          (((uint)block[pos++] << 8) & 0x0000ff00) |
          ((uint)block[pos++] & 0x000000ff)
        );
      }
      i = 1;
      // Inverse ShiftRows: column c takes row r from column c - r mod 4, hence the 0, 3, 2, 1
      // pattern.
      for (; i < rounds; i++) {
        next[0] = roundKeys[keyIndex++] ^
          decTable0[(state[0] >> 24) & 255] ^
          decTable1[(state[3] >> 16) & 255] ^
          decTable2[(state[2] >> 8) & 255] ^
          decTable3[state[1] & 255];
        next[1] = roundKeys[keyIndex++] ^
          decTable0[(state[1] >> 24) & 255] ^
          decTable1[(state[0] >> 16) & 255] ^
          decTable2[(state[3] >> 8) & 255] ^
          decTable3[state[2] & 255];
        next[2] = roundKeys[keyIndex++] ^
          decTable0[(state[2] >> 24) & 255] ^
          decTable1[(state[1] >> 16) & 255] ^
          decTable2[(state[0] >> 8) & 255] ^
          decTable3[state[3] & 255];
        next[3] = roundKeys[keyIndex++] ^
          decTable0[(state[3] >> 24) & 255] ^
          decTable1[(state[2] >> 16) & 255] ^
          decTable2[(state[1] >> 8) & 255] ^
          decTable3[state[0] & 255];
        uint[] tmp = next; next = state; state = tmp;
      }
      next[0] = roundKeys[keyIndex++] ^
        ((invSBox[(state[0] >> 24) & 255] << 24) & 0xff000000) ^
        ((invSBox[(state[3] >> 16) & 255] << 16) & 0x00ff0000) ^
        ((invSBox[(state[2] >> 8) & 255] << 8) & 0x0000ff00) ^
        (invSBox[state[1] & 255] & 0x000000ff);
      next[1] = roundKeys[keyIndex++] ^
        ((invSBox[(state[1] >> 24) & 255] << 24) & 0xff000000) ^
        ((invSBox[(state[0] >> 16) & 255] << 16) & 0x00ff0000) ^
        ((invSBox[(state[3] >> 8) & 255] << 8) & 0x0000ff00) ^
        (invSBox[state[2] & 255] & 0x000000ff);
      next[2] = roundKeys[keyIndex++] ^
        ((invSBox[(state[2] >> 24) & 255] << 24) & 0xff000000) ^
        ((invSBox[(state[1] >> 16) & 255] << 16) & 0x00ff0000) ^
        ((invSBox[(state[0] >> 8) & 255] << 8) & 0x0000ff00) ^
        (invSBox[state[3] & 255] & 0x000000ff);
      next[3] = roundKeys[keyIndex++] ^
        ((invSBox[(state[3] >> 24) & 255] << 24) & 0xff000000) ^
        ((invSBox[(state[2] >> 16) & 255] << 16) & 0x00ff0000) ^
        ((invSBox[(state[1] >> 8) & 255] << 8) & 0x0000ff00) ^
        (invSBox[state[0] & 255] & 0x000000ff);
      i = 0;
      pos = 0;
      for (; i < 4; i++) {
        block[pos++] = (byte)(next[i] >> 24);
        block[pos++] = (byte)(next[i] >> 16);
        block[pos++] = (byte)(next[i] >> 8);
        block[pos++] = (byte)next[i];
      }
    }
  }
}
