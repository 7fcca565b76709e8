using System.Security.Cryptography;

namespace Asn1Codec {
  internal class WideBlockAlgorithm : SymmetricAlgorithmBase {
    public WideBlockAlgorithm() {
      LegalKeySizesValue = new KeySizes[1];
      // Keys from 128 to 256 bits in 8-bit steps; the block is always 128 bits.
      LegalKeySizesValue[0] = new KeySizes(128, 256, 8);
      LegalBlockSizesValue = new KeySizes[1];
      LegalBlockSizesValue[0] = new KeySizes(128, 128, 0);

      // store as bits(*8).
      BlockSizeValue = 0x80;
      FeedbackSizeValue = 0x80;
      // store as bits(*8).
      KeySizeValue = 256;
      ModeValue = CipherMode.CBC;
      PaddingValue = PaddingMode.None;
    }

    public override ICryptoTransform CreateDecryptor(byte[] key, byte[]
    iv) {
      return new WideBlockDecryptor(key, iv, ModeValue, PaddingValue, FeedbackSizeValue);
    }
    public override ICryptoTransform CreateEncryptor(byte[] key, byte[] iv) {
      return new WideBlockEncryptor2(key, iv, ModeValue, PaddingValue, FeedbackSizeValue);
    }

    public override void GenerateKey() {
      SetKey(CryptoHelper.GenerateRandomBytes(KeySizeValue / 8));
    }
    public override void GenerateIV() {
      SetIV(CryptoHelper.GenerateRandomBytes(BlockSizeValue / 8));
    }

    public override void SetKey(byte[] key) { base.SetKey(key); }
  }

  // Encrypts 16 byte blocks with a key of 128 to 256 bits; the key schedule
  // is set up once from the key in the constructor.
  internal class WideBlockEncryptor2 : BlockModeEncryptBase {
    /// <summary>
    /// Space for 40 round-key words and a 1024-word table, both filled once in the constructor.
    /// </summary>
    private uint[] roundKeys = new uint[40];
    private uint[] tables = new uint[1024];

    internal WideBlockEncryptor2(byte[] key, byte[] iv, CipherMode mode, PaddingMode padding,
      int feedbackSize) : base(iv, 16, 16, mode, padding, feedbackSize)
    {// init ks from key
      _UrC._Bsc(key, roundKeys, tables);
      ReuseAllowed = true;
      MultiBlockAllowed = true;
    }

    protected override void TransformBuffer() {
      _UrC._WdC(WorkBlock, roundKeys, tables);
    }
  }

  internal class WideBlockDecryptor : ModeTransformBase {
    private uint[] roundKeys = new uint[40];
    private uint[] tables = new uint[1024];

    internal WideBlockDecryptor(byte[] key, byte[] iv, CipherMode mode, PaddingMode padding,
      int feedbackSize) : base(iv, 16, 16, mode, padding, feedbackSize) {
      _UrC._Bsc(key, roundKeys, tables);
      ReuseAllowed = true;
      MultiBlockAllowed = true;
    }

    // Transforms the work block in place with the key schedule set up in the constructor.
    protected override void EncryptBlock() {
      // for cfb n ofb we only use encrypt to get an output, we only use the invrs 
      // transform to decrypt, in other modes.From the standards.
      if ((Mode == CipherMode.CFB) || (Mode == CipherMode.OFB))
        _UrC._WdC(WorkBlock, roundKeys, tables);
      else
        _UrC._Ibc(WorkBlock, roundKeys, tables);
    }
  }
}
