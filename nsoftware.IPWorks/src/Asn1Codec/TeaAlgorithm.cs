/*
 * Implements the TEA block cipher behind the .NET SymmetricAlgorithm interface. TeaAlgorithm holds
 * the key size, block size, mode, padding and round count, and hands them to a new TeaEncryptor or
 * TeaDecryptor. Each transform turns its key into four big-endian words once through
 * TeaCore.LoadKey. Its base class then calls it back to encrypt or decrypt the 8-byte WorkBlock in
 * place. Because the round count is copied into each transform when it is built, SetFeedbackBits
 * must be called before CreateEncryptor or CreateDecryptor to have any effect.
 */
using System.Security.Cryptography;

namespace Asn1Codec {
  /// <summary>
  /// Only a 128-bit key and a 64-bit block are legal, and the defaults are CBC mode with no
  /// padding.
  /// </summary>
  internal class TeaAlgorithm : SymmetricAlgorithmBase {
    private int rounds;
    public TeaAlgorithm() {
      LegalKeySizesValue = new KeySizes[1];
      LegalKeySizesValue[0] = new KeySizes(128, 128, 0);
      LegalBlockSizesValue = new KeySizes[1];
      LegalBlockSizesValue[0] = new KeySizes(64, 64, 0);

      // 32 rounds (the standard TEA cycle count), passed unchanged to EncryptBlock and DecryptBlock.
      rounds = 32;
      BlockSizeValue = 0x40;
      FeedbackSizeValue = 0x40;
      KeySizeValue = 128;
      ModeValue = CipherMode.CBC;
      PaddingValue = PaddingMode.None;
    }

    /// <summary>
    /// Generates 128 / 8 = 16 random bytes, exactly the four words LoadKey reads.
    /// </summary>
    public override void GenerateKey() {
      SetKey(CryptoHelper.GenerateRandomBytes(KeySizeValue / 8));
    }
    /// <summary>
    /// Generates 64 / 8 = 8 random bytes, one cipher block.
    /// </summary>
    public override void GenerateIV() {
      SetIV(CryptoHelper.GenerateRandomBytes(BlockSizeValue / 8));
    }

    /// <summary>
    /// Despite the name, this sets the round count, not FeedbackSizeValue.
    /// </summary>
    public void SetFeedbackBits(int value) { rounds = value; }

    /// <summary>
    /// The current rounds value is passed by value, so later round changes leave already created
    /// transforms unchanged.
    /// </summary>
    public override ICryptoTransform CreateDecryptor(byte[] key, byte[]
    iv) {
      return new TeaDecryptor(key, iv, ModeValue, PaddingValue, rounds, FeedbackSizeValue);
    }
    public override ICryptoTransform CreateEncryptor(byte[] key, byte[] iv) {
      return new TeaEncryptor(key, iv, ModeValue, PaddingValue, rounds, FeedbackSizeValue);
    }
  }

  internal class TeaEncryptor : BlockModeEncryptBase {
    private uint[] keyWords = new uint[4];
    private int rounds = 32;
    internal TeaEncryptor(byte[] key, byte[] iv, CipherMode mode, PaddingMode padding, int
      roundCount, int feedbackSize) : base(iv, 8, 8, mode, padding, feedbackSize) {
      TeaCore.LoadKey (key, keyWords);
      rounds = roundCount;
      ReuseAllowed = true;
      MultiBlockAllowed = true;
    }
    /// <summary>
    /// Encrypts the base class's 8-byte WorkBlock in place, and the base class does the chaining
    /// around it.
    /// </summary>
    protected override void TransformBuffer() {
      TeaCore.EncryptBlock(WorkBlock, keyWords, rounds);
    }
  }

  internal class TeaDecryptor : ModeTransformBase {
    private uint[] keyWords = new uint[4];
    private int rounds = 32;

    internal TeaDecryptor(byte[] key, byte[] iv, CipherMode mode, PaddingMode padding,
                int roundCount, int feedbackSize) : base(iv, 8, 8, mode, padding, feedbackSize) {
      TeaCore.LoadKey (key, keyWords);
      rounds = roundCount;
      ReuseAllowed = true;
      MultiBlockAllowed = true;
    }

    protected override void EncryptBlock() {
      // CFB and OFB decrypt with the forward cipher.
      if ((Mode == CipherMode.CFB)
          || (Mode == CipherMode.OFB))
        TeaCore.EncryptBlock(WorkBlock, keyWords, rounds);
      else
        TeaCore.DecryptBlock(WorkBlock, keyWords, rounds);
    }
  }

  internal class TeaCore : TeaAlgorithm {
    /// <summary>
    /// Reads four bytes big-endian, so bytes 01 02 03 04 give 0x01020304; the masks keep each byte
    /// in its own lane.
    /// </summary>
    private static uint ReadUInt32(byte[] data, int offset) {
      return
        ((uint) (data[offset] << 24) & 0xff000000) |
        ((uint) (data[offset+1] << 16) & 0x00ff0000) |
        ((uint) (data[offset+2] << 8) & 0x0000ff00) |
        ((uint) (data[offset+3] & 0x000000ff));
    }
    private static void WriteUInt32(uint value, byte[] data, int offset) {
      data[offset] = (byte) ((value >> 24) & 0xff);
      data[offset+1] = (byte) ((value >> 16) & 0xff);
      data[offset+2] = (byte) ((value >> 8) & 0xff);
      data[offset+3] = (byte) (value & 0xff);
    }
    internal static void LoadKey(byte[] key, uint[] keyWords) {
      // The 16-byte key is read as four big-endian words; shorter keys throw when indexed.
      for (int i = 0; i < 4; i++)
        keyWords[i] = ReadUInt32 (key, i * 4);
    }
    /// <summary>
    /// Each round adds delta to sum first, then mixes v1 into v0 with key[0] and key[1], and then
    /// the new v0 into v1 with key[2] and key[3]. All sums rely on uint wrap-around.
    /// </summary>
    internal static void EncryptBlock(byte[] data, uint[] key, int rounds) {
      uint delta = 0x9E3779B9;
      uint sum = 0;
      uint v0 = ReadUInt32 (data, 0);
      uint v1 = ReadUInt32 (data, 4);

      for (int i = 0; i < rounds; i++) {
        sum += delta;
        v0 += ((v1 << 4) + key[0]) ^ (v1 + sum) ^ ((v1 >> 5) + key[1]);
        v1 += ((v0 << 4) + key[2]) ^ (v0 + sum) ^ ((v0 >> 5) + key[3]);
      }
      WriteUInt32(v0, data, 0);
      WriteUInt32(v1, data, 4);
    }
    /// <summary>
    /// The round count must match the one used to encrypt, or the starting sum differs and the
    /// block is not recovered.
    /// </summary>
    internal static void DecryptBlock(byte[] data, uint[] key, int rounds) {
      uint delta = 0x9E3779B9;
      // Decryption starts from the sum after all rounds, delta*rounds. For 32 rounds this is
      // 0xC6EF3720, and uint wrap-around handles any other count.
      uint sum = (uint) ((rounds == 32) ? unchecked((int) 0xc6ef3720) :
                        (int) (delta * rounds));
      // Start cycle.
      uint v0 = ReadUInt32 (data, 0);
      uint v1 = ReadUInt32 (data, 4);
      for (int i = 0; i < rounds; i++) {
        // Undoes the encryption steps in reverse order: v1 before v0, then sum is decreased.
        v1 -= ((v0 << 4) + key[2]) ^ (v0 + sum) ^ ((v0 >> 5) + key[3]);
        v0 -= ((v1 << 4) + key[0]) ^ (v1 + sum) ^ ((v1 >> 5) + key[1]);
        sum -= delta;
      }
      // Writes the halves back big-endian over the input, the inverse of ReadUInt32.
      WriteUInt32(v0, data, 0);
      WriteUInt32(v1, data, 4);
    }
  }
      }
