/*
 * Triple-DES with 8-byte blocks and 16- or 24-byte keys. DesEdeAlgorithm passes key, IV, mode,
 * padding and feedback size to DesEncryptor or DesDecryptor2, which build three key schedules once
 * in their constructors and leave chaining to their base classes. Each block goes through
 * DesCore2, which packs the 8 bytes into two little-endian words, runs three DesCore passes and
 * writes the words back in place.
 */
using System.Security.Cryptography;

namespace Asn1Codec {
  internal class DesEdeAlgorithm : DesCipher {
    public DesEdeAlgorithm() {
      LegalKeySizesValue = new KeySizes[1];
      // Minimum 128, maximum 192 and step 64 bits, so only 16-byte and 24-byte keys are legal.
      LegalKeySizesValue[0] = new KeySizes (128, 192, 64);
      KeySizeValue = 0x80;
      BlockSizeValue = FeedbackSizeValue = 0x40;
    }

    public override ICryptoTransform CreateDecryptor (byte[] key, byte[]
      iv) { return new DesDecryptor2 (key, iv, ModeValue, PaddingValue,
                           FeedbackSizeValue); }
    public override ICryptoTransform CreateEncryptor (byte[] key, byte[]
      iv) {
      return new DesEncryptor (key, iv, ModeValue, PaddingValue, FeedbackSizeValue);
    }

    /// <summary>
    /// After the base stores the key, ValidateKey checks each 8-byte part: offsets 0 and 8 always,
    /// and offset 16 only for a 24-byte key.
    /// </summary>
    public override void SetKey(byte[] key) {
      base.SetKey(key);
      ValidateKey(KeyValue, 0);
      ValidateKey(KeyValue, 8);
      if (KeyValue.Length == 24)
        ValidateKey (KeyValue, 16);
    }
  }

  internal class DesEncryptor : BlockModeEncryptBase {
    private uint[] key1 = new uint[32], key2 = new uint[32],
      key3 = new uint[32];
    internal DesEncryptor (byte[] key, byte[] iv, CipherMode mode, PaddingMode padding,
      int feedbackSize) : base (iv, 8, 8, mode, padding, feedbackSize) {
      DesCore.MakeSchedule (key, 0, key1);
      DesCore.MakeSchedule (key, 8, key2);
      // A 16-byte key has no third part, so key3 points at key1's schedule and the third pass
      // reuses the first key (K1, K2, K1).
      if (key.Length == 24) {
        key3 = new uint[32];
        DesCore.MakeSchedule (key, 16, key3);
      } else
        key3 = key1;
      ReuseAllowed = true;
      MultiBlockAllowed = true;
    }

    /// <summary>
    /// Transforms the 8-byte WorkBlock in place with all three schedules.
    /// </summary>
    protected override void TransformBuffer() { DesCore2.EncryptDesBlock (WorkBlock, key1, key2, key3); }
  }
  internal class DesDecryptor2 : ModeTransformBase {
    private uint[] key1 = new uint[32], key2 = new uint[32],
      key3 = new uint[32];
    internal DesDecryptor2 (byte[] key, byte[] iv, CipherMode mode, PaddingMode padding,
      int feedbackSize) : base (iv, 8, 8, mode, padding, feedbackSize) {
      DesCore.MakeSchedule (key, 0, key1);
      DesCore.MakeSchedule (key, 8, key2);
      if (key.Length == 24) {
        key3 = new uint[32];
        DesCore.MakeSchedule (key, 16, key3);
      } else
        key3 = key1;
      ReuseAllowed = true;
      MultiBlockAllowed = true;
    }

    protected override void EncryptBlock() {
      // CFB and OFB decrypt by running the block cipher forward, so only the other modes use the
      // reverse sequence.
      if (Mode == CipherMode.CFB || Mode == CipherMode.OFB)
        DesCore2.EncryptDesBlock (WorkBlock, key1, key2, key3);
      else
        DesCore2.DecryptDesBlock (WorkBlock, key1, key2, key3);
    }
  }

  internal class DesCore2 : DesEdeAlgorithm {
    // -----------------------------------------------------
    // triple DES encrypt routine to work according to FIPS-46.
    internal static void EncryptDesBlock (byte[] data, uint[] key1, uint[] key2, uint[]
      key3) {
      // Bytes are packed little-endian: data[0..3] = 01 02 03 04 gives block[0] = 0x04030201, so
      // data must hold at least 8 bytes.
      uint[] block = new uint[2];
      int i, pos;
      i = pos = 0;
      //pack computes rotated 32-bit numbers.
      for (; i < 2; i++)
        block[i] = (uint) (data[pos++] & 0xFF | (data[pos++] << 8) & 0xFF00 |
                         (data[pos++] << 16) & 0xFF0000
                         | (uint) (data[pos++] << 24) & 0xFF000000);
      //return encryption results to the three cores E,D,E.
      DesCore._ILA (block, key1);
      DesCore._KVb (block, key2);
      DesCore._ILA (block, key3);
      //unpack the data cast last core results to uint= 32 bit data to bytes.
      i = pos = 0;
      // Writes the words back little-endian over the same 8 bytes, so the caller's buffer is
      // overwritten.
      for (; i < 2; i++) {
        data[pos++] = (byte) block[i];
        data[pos++] = (byte) (block[i] >> 8);
        data[pos++] = (byte) (block[i] >> 16);
        data[pos++] = (byte) (block[i] >> 24);
      }
    }
    // -----------------------------------------------------
    // triple DES decrypt routine to work according to FIPS-46.
    internal static void DecryptDesBlock (byte[] data, uint[] key1, uint[] key2, uint[]
      key3) {
      // Uses the same packing as EncryptDesBlock, but the passes run in reverse key order (key3,
      // key2, key1) with _KVb and _ILA swapped.
      uint[] block = new uint[2];
      int i, pos;
      i = pos = 0;
      //pack computes rotated 32-bit numbers.
      for (; i < 2; i++)
        block[i] = (uint) (data[pos++] & 0xFF | (data[pos++] << 8) & 0xFF00 |
                         (data[pos++] << 16) & 0xFF0000
                         | (uint) (data[pos++] << 24) & 0xFF000000);
      //return decryption results to the three cores D,E,D.
      DesCore._KVb (block, key3);
      DesCore._ILA (block, key2);
      DesCore._KVb (block, key1);
      //unpack the data cast last core results to uint= 32 bit data to bytes.
      i = pos = 0;
      for (; i < 2; i++) {
        data[pos++] = (byte) block[i];
        data[pos++] = (byte) (block[i] >> 8);
        data[pos++] = (byte) (block[i] >> 16);
        data[pos++] = (byte) (block[i] >> 24);
      }
    }
  }
}
