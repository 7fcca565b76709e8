/*
 * Implements GCM authenticated encryption on AesCore, keeping all state in a KeyContainer2. Its
 * workWords and wordIndex must already hold an expanded encryption key and round count before
 * Initialize, which uses them to build the hash-key table. Calls follow the phase in roundCount.
 * While it is 0, AddAssociatedData gathers the bytes that become the initial counter block. The
 * first HashCipherInput call turns them into that block and moves to 1, and its input is hashed
 * only. The first ProcessData call moves to 2 and encrypts or decrypts, and FinalizeTag writes the
 * tag and returns to 0.
 */
using System;
using System.Security.Cryptography;

namespace Asn1Codec {
  internal class GaloisCounterMode : AeadModeBase {
    public const int PhaseAad = 0;
    public const int PhaseData = 1;
    public const int PhaseFinal = 2;

    internal static void Initialize(KeyContainer2 ctx) {
      ctx.inputBlock = new byte[16];
      ctx.outputBlock = new byte[16];
      ctx.keyBytes = new byte[16];
      ctx.initVector = new byte[16];
      ctx.counter = 0;
      ctx.roundCount = 0;
      ctx.isFinal = true;
      ctx.low64 = 0;
      ctx.high64 = 0;
      ctx.wordsLow = new ulong[16];
      ctx.wordsHigh = new ulong[16];
      ctx.workBytes = null;
      ctx.lastIndex = -1;
      BuildHashTable(ctx);
    }

    /// <summary>
    /// Computes H by encrypting a zero block, then fills the table with n·H for each 4-bit n in
    /// GCM's reflected bit order. Entry 8 is H, and entries 4, 2 and 1 are H shifted right one bit
    /// at a time. Every other entry is an XOR, so entry 12 = entry 8 ^ entry 4, and entry 0 stays
    /// zero.
    /// </summary>
    private static void BuildHashTable(KeyContainer2 ctx) {
      var hashKey = new byte[16];
      AesCore.EncryptBlock(hashKey, ctx.workWords, ctx.wordIndex);
      ulong upper = ReadUInt32(hashKey, 0);
      ulong lower = ReadUInt32(hashKey, 4);
      ulong carry;
      ulong high = ((upper << 32) | lower);
      upper = ReadUInt32(hashKey, 8);
      lower = ReadUInt32(hashKey, 12);
      ulong low = ((upper << 32) | lower);
      ctx.wordsLow[8] = low;
      ctx.wordsHigh[8] = high;
      for (int i = 4; i > 0; i >>= 1) {
        // When a 1 bit is shifted out, 0xE1 goes into the top byte; carry << 32 places it at bits
        // 56-63.
        carry = ((low & 1) * 0xE1000000UL);
        low = (high << 63) | (low >> 1);
        high = (high >> 1) ^ (carry << 32);
        ctx.wordsLow[i] = low;
        ctx.wordsHigh[i] = high;
      }
      for (int i = 2; i <= 8; i *= 2) {
        low = ctx.wordsLow[i];
        high = ctx.wordsHigh[i];
        for (int j = 0; j < i; j++) {
          ctx.wordsLow[i + j] = low ^ ctx.wordsLow[j];
          ctx.wordsHigh[i + j] = high ^ ctx.wordsHigh[j];
        }
      }
    }

    /// <summary>
    /// Indexed by the four bits MultiplyH shifts out of the low word; the entry is shifted left 48
    /// and XORed into the high word.
    /// </summary>
    static ulong[] ReductionTable = new ulong[]{
      0, 0x1c20, 0x3840, 0x2460, 0x7080, 0x6ca0, 0x48c0, 0x54e0,
      0xe100, 0xfd20, 0xd940, 0xc560, 0x9180, 0x8da0, 0xa9c0, 0xb5e0
    };

    /// <summary>
    /// Valid only while roundCount is 0. Whole blocks are hashed at once and low64 counts bits. An
    /// incomplete block waits in initVector, with its length in counter. isFinal stays true only
    /// while the running total is at most 12 bytes.
    /// </summary>
    public static void AddAssociatedData(KeyContainer2 ctx, byte[] data) {
      int pos;
      int dataIndex;

      if (ctx.roundCount != 0) {
        throw new InvalidPaddingException("Invalid call.");
      }
      if (ctx.counter < 0 || ctx.counter >= 16) {
        throw new InvalidPaddingException("Invalid arguments.");
      }
      if (data == null) {
        data = new byte[0];
      }

      if (data.Length + ctx.counter > (12)) {
        ctx.isFinal = false;
      }

      pos = 0;
      dataIndex = 0;
      // data.Length & ~0xf rounds down to a multiple of 16, so for 40 bytes 32 are hashed here and
      // 8 go to the byte loop.
      if (ctx.counter == (0)) {
        for (pos = 0; pos < (data.Length & ((int)(~0xf))); pos += 16) {
          for (int i = 0; i < 16; i++) {
            ctx.inputBlock[i] ^= data[pos + i];
          }
          MultiplyH(ctx, ctx.inputBlock);
          ctx.low64 += 128;
        }
        dataIndex += pos;
      }
      for (; pos < data.Length; pos++) {
        ctx.initVector[ctx.counter] = data[dataIndex];
        dataIndex++;
        ctx.counter++;
        if (ctx.counter == 16) {
          for (int i = 0; i < 16; i++) {
            ctx.inputBlock[i] ^= ctx.initVector[i];
          }
          MultiplyH(ctx, ctx.inputBlock);
          ctx.counter = 0;
          ctx.low64 += 128;
        }
      }
    }

    /// <summary>
    /// The first call finishes the initial counter block. Exactly 12 gathered bytes become those
    /// bytes followed by 00 00 00 01. Any other amount is hashed zero-padded, followed by a block
    /// with its bit length in the last 8 bytes. The result goes to outputBlock, the running
    /// counter, and keyBytes, kept for the tag. The accumulators then reset.
    /// </summary>
    public static void HashCipherInput(KeyContainer2 ctx, byte[] data) {
      int pos;
      int dataIndex;

      if (ctx.counter > 16 || ctx.counter < 0) {
        throw new InvalidPaddingException("Invalid arguments.");
      }
      if (ctx.roundCount == (0)) {
        if (ctx.isFinal && ctx.counter == 12) {
          Array.Copy(ctx.initVector, 0, ctx.outputBlock, 0, 12);
          ctx.outputBlock[12] = 0;
          ctx.outputBlock[13] = 0;
          ctx.outputBlock[14] = 0;
          ctx.outputBlock[15] = 1;
        } else {
          for (int i = 0; i < ctx.counter; i++) {
            ctx.inputBlock[i] ^= ctx.initVector[i];
          }
          if (ctx.counter > 0) {
            ctx.low64 += ((ulong)ctx.counter) << 3;
            MultiplyH(ctx, ctx.inputBlock);
          }
          for (int i = 0; i < 8; i++) {
            ctx.initVector[i] = 0;
          }
          WriteUInt32((uint)(ctx.low64 >> 32), ctx.initVector, 8);
          WriteUInt32((uint)(ctx.low64), ctx.initVector, 12);
          for (int i = 0; i < 16; i++) {
            ctx.inputBlock[i] ^= ctx.initVector[i];
          }
          MultiplyH(ctx, ctx.inputBlock);
          Array.Copy(ctx.inputBlock, 0, ctx.outputBlock, 0, 16);
          ctx.inputBlock = new byte[16];
        }
        Array.Copy(ctx.outputBlock, 0, ctx.keyBytes, 0, 16);
        ctx.initVector = new byte[16];
        ctx.counter = 0;
        ctx.low64 = 0;
        ctx.roundCount = 1;
      }

      if (ctx.roundCount != (1) || ctx.counter >= 16) {
        throw new InvalidPaddingException("Invalid arguments.");
      }
      if (data == null) {
        data = new byte[0];
      }

      pos = 0;
      dataIndex = 0;
      if (ctx.counter == (0)) {
        for (pos = 0; pos < (data.Length & ((int)(~0xf))); pos += 16) {
          for (int i = 0; i < 16; i++) {
            ctx.inputBlock[i] ^= data[pos + i];
          }
          MultiplyH(ctx, ctx.inputBlock);
          ctx.low64 += 128;
        }
        dataIndex += pos;
      }
      for (; pos < data.Length; pos++) {
        ctx.inputBlock[ctx.counter] ^= data[dataIndex];
        dataIndex++;
        ctx.counter++;
        if (ctx.counter == 16) {
          MultiplyH(ctx, ctx.inputBlock);
          ctx.counter = 0;
          ctx.low64 += 128;
        }
      }
    }

    /// <summary>
    /// The first call hashes any partial input block, advances the counter and encrypts it into the
    /// keystream in initVector; while roundCount is 0 it throws. plainText's length drives both
    /// directions, so cipherText must be at least that long. The hash always takes ciphertext, and
    /// high64 counts it in bits.
    /// </summary>
    public static void ProcessData(
        KeyContainer2 ctx, byte[] plainText, byte[] cipherText, bool encrypt
    ) {
      int pos;

      if (ctx.counter > 16 || ctx.counter < 0) {
        throw new InvalidPaddingException("Invalid arguments.");
      }

      if (ctx.roundCount == (1)) {
        if (ctx.counter > 0) {
          ctx.low64 += ((ulong)ctx.counter) << 3;
          MultiplyH(ctx, ctx.inputBlock);
        }
        IncrementCounter(ctx);

        Array.Copy(ctx.outputBlock, 0, ctx.initVector, 0, 16);
        AesCore.EncryptBlock(ctx.initVector, ctx.workWords, ctx.wordIndex);

        ctx.counter = 0;
        ctx.roundCount = 2;
      }

      if (ctx.roundCount != (2)) {
        throw new InvalidPaddingException("Invalid arguments.");
      }

      if (plainText == null) {
        plainText = new byte[0];
      }

      pos = 0;
      if (ctx.counter == (0)) {
        if (encrypt) {
          for (pos = 0; pos < (plainText.Length & ((int)(~0xf))); pos += 16) {
            for (int i = 0; i < 16; i++) {
              cipherText[pos + i] = (byte)(plainText[pos + i] ^ ctx.initVector[i]);
              ctx.inputBlock[i] ^= cipherText[pos + i];
            }
            ctx.high64 += 128;
            MultiplyH(ctx, ctx.inputBlock);
            IncrementCounter(ctx);
            Array.Copy(ctx.outputBlock, 0, ctx.initVector, 0, 16);
            AesCore.EncryptBlock(ctx.initVector, ctx.workWords, ctx.wordIndex);
          }
        } else {
          for (pos = 0; pos < (plainText.Length & ((int)(~0xf))); pos += 16) {
            for (int i = 0; i < 16; i++) {
              ctx.inputBlock[i] ^= cipherText[pos + i];
              plainText[pos + i] =
                  (byte)(cipherText[pos + i] ^ ctx.initVector[i]);
            }
            ctx.high64 += 128;
            MultiplyH(ctx, ctx.inputBlock);
            IncrementCounter(ctx);
            Array.Copy(ctx.outputBlock, 0, ctx.initVector, 0, 16);
            AesCore.EncryptBlock(ctx.initVector, ctx.workWords, ctx.wordIndex);
          }
        }
      }
      // A block filled here is hashed only when another byte arrives or FinalizeTag runs, so a
      // call ending on a block boundary leaves counter at 16.
      for (; pos < plainText.Length; pos++) {
        if (ctx.counter == 16) {
          ctx.high64 += 128;
          MultiplyH(ctx, ctx.inputBlock);
          IncrementCounter(ctx);
          Array.Copy(ctx.outputBlock, 0, ctx.initVector, 0, 16);
          AesCore.EncryptBlock(ctx.initVector, ctx.workWords, ctx.wordIndex);

          ctx.counter = 0;
        }
        byte cipherByte;
        if (encrypt) {
          cipherText[pos] = (byte)(plainText[pos] ^ ctx.initVector[ctx.counter]);
          cipherByte = cipherText[pos];
        } else {
          // The ciphertext byte is read before plainText is written, so the hash still sees it
          // when both arguments are one array.
          cipherByte = cipherText[pos];
          plainText[pos] = (byte)(cipherText[pos] ^ ctx.initVector[ctx.counter]);
        }
        ctx.inputBlock[ctx.counter++] ^= cipherByte;
      }
    }

    /// <summary>
    /// Needs roundCount 2, so ProcessData must run first, even with no data. Hashes the last
    /// partial block and a block of both bit lengths, then XORs the result with the encrypted
    /// initial counter block from keyBytes. Only min(16, tag.Length) bytes are written.
    /// </summary>
    public static void FinalizeTag(KeyContainer2 ctx, byte[] tag) {
      if (ctx.counter > 16 || ctx.counter < 0) {
        throw new InvalidPaddingException("Invalid arguments.");
      }
      if (ctx.roundCount != (2)) {
        throw new InvalidPaddingException("Invalid arguments.");
      }
      if (ctx.counter > 0) {
        ctx.high64 += ((ulong)ctx.counter) << 3;
        MultiplyH(ctx, ctx.inputBlock);
      }

      WriteUInt32((uint)(ctx.low64 >> 32), ctx.initVector, 0);
      WriteUInt32((uint)(ctx.low64), ctx.initVector, 4);
      WriteUInt32((uint)(ctx.high64 >> 32), ctx.initVector, 8);
      WriteUInt32((uint)(ctx.high64), ctx.initVector, 12);

      for (int index = 0; index < 16; index++) {
        ctx.inputBlock[index] ^= ctx.initVector[index];
      }
      MultiplyH(ctx, ctx.inputBlock);
      Array.Copy(ctx.keyBytes, 0, ctx.initVector, 0, 16);
      AesCore.EncryptBlock(ctx.initVector, ctx.workWords, ctx.wordIndex);

      int pos = 0;
      while (pos < 16 && pos < tag.Length) {
        tag[pos] = (byte)(ctx.initVector[pos] ^ ctx.inputBlock[pos]);
        pos++;
      }

      // Returns to phase 0 with the gathering state cleared for the next message.
      ctx.roundCount = 0;
      ctx.inputBlock = new byte[16];
      ctx.initVector = new byte[16];
      ctx.counter = 0;
      ctx.isFinal = true;
      ctx.low64 = 0;
      ctx.high64 = 0;
    }

    private static ulong ReadUInt32(byte[] buffer, int offset) {
      return
        ((((ulong)buffer[offset]) << 24) & 0xFF000000UL) |
        ((((ulong)buffer[offset + 1]) << 16) & 0x00FF0000UL) |
        ((((ulong)buffer[offset + 2]) << 8) & 0x0000FF00UL) |
        (((ulong)buffer[offset + 3]) & 0x000000FFUL);
    }

    private static void WriteUInt32(uint value, byte[] buffer, int offset) {
      buffer[offset] = (byte)(value >> 24);
      buffer[offset + 1] = (byte)(value >> 16);
      buffer[offset + 2] = (byte)(value >> 8);
      buffer[offset + 3] = (byte)(value);
    }
    /// <summary>
    /// Multiplies the block by H in place, taking nibbles from byte 15 down to byte 0, low nibble
    /// first. Before each nibble but the first, the 128-bit accumulator shifts right 4 bits, with
    /// the bits that leave reduced through ReductionTable. Then that nibble's table entry is XORed
    /// in, and the result is stored big-endian, high word first.
    /// </summary>
    private static void MultiplyH(KeyContainer2 ctx, byte[] block) {
      byte lowNibble = (byte)(block[15] & 0x0F);
      byte highNibble;
      ulong high;
      ulong low = ctx.wordsLow[lowNibble];
      high = ctx.wordsHigh[lowNibble];
      for (int i = 15; i >= 0; i--) {
        lowNibble = (byte)(block[i] & 0x0F);
        highNibble = (byte)((block[i] & 0xFF) >> 4);
        if (i != 15) {
          uint rem = (uint)(low & 0x0F);
          low = (high << 60) | (low >> 4);
          high = high >> 4;
          high ^= (ReductionTable[rem] << 48);
          low ^= ctx.wordsLow[lowNibble];
          high ^= ctx.wordsHigh[lowNibble];
        }
        uint rem2 = (uint)(low & 0x0F);
        low = (high << 60) | (low >> 4);
        high = high >> 4;
        high ^= ReductionTable[rem2] << 48;
        low ^= ctx.wordsLow[highNibble];
        high ^= ctx.wordsHigh[highNibble];
      }
      WriteUInt32((uint)(high >> 32), block, 0);
      WriteUInt32((uint)(high), block, 4);
      WriteUInt32((uint)(low >> 32), block, 8);
      WriteUInt32((uint)(low), block, 12);
    }

    /// <summary>
    /// Increments only bytes 12-15 as a big-endian number, so ...00 00 00 FF becomes ...00 00 01 00
    /// and FF FF FF FF wraps to zero without touching byte 11. A positive lastIndex allows that
    /// many more increments before throwing.
    /// </summary>
    private static void IncrementCounter(KeyContainer2 ctx) {
      if (ctx.lastIndex == 0) {
        throw new InvalidPaddingException("Too many blocks.");
      }
      ctx.lastIndex--;
      for (int i = 15; i >= 12; i--) {
        ctx.outputBlock[i]++;
        if ((ctx.outputBlock[i] & 0xFF) != 0) break;
      }
    }
  };
}
