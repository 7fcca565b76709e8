/*
 * Describes an algorithm with 256-bit keys and 512-bit blocks, whose encryptor and decryptor are
 * 64-byte stream transforms built on ChaCha20Engine. A starting counter is kept as state. The
 * factories pass the current mode, padding and counter to each new transform, so SetCounter
 * affects only transforms created afterwards.
 */
using System.Security.Cryptography;

namespace Asn1Codec
{
  internal class WideBlockCipher : SymmetricAlgorithmBase
  {
    private long counter;

    public WideBlockCipher()
    {
      this.LegalKeySizesValue = new System.Security.Cryptography.KeySizes[]
			{
				new System.Security.Cryptography.KeySizes(256, 256, 0)
			};
      this.LegalBlockSizesValue = new System.Security.Cryptography.KeySizes[]
			{
				new System.Security.Cryptography.KeySizes(512, 512, 0)
			};
      this.BlockSizeValue = 512;
      this.FeedbackSizeValue = 512;
      this.KeySizeValue = 256;
      this.PaddingValue = System.Security.Cryptography.PaddingMode.None;
	  }

    public void SetCounter(long value)
    {
      this.counter = value;
	  }

    public long GetCounter()
    {
      return this.counter;
	  }

    public override byte[] IV
    {
      get
      {
        return this.GetIV();
      }
      set
      {
        this.SetIV(value);
      }
	  }

    public override void SetIV(byte[] value)
    {
      // Stores a copy, so later changes to the caller's array do not alter the IV; a null value
      // throws.
      this.IVValue = (byte[]) value.Clone();
	  }

    public override byte[] GetIV()
    {
      // Returns the stored array itself, not a copy.
      return this.IVValue;
	  }

    public override void GenerateKey()
    {
      this.SetKey(CryptoHelper.GenerateRandomBytes(this.KeySizeValue / 8));
	  }

    public override void GenerateIV()
    {
      // The random IV is BlockSizeValue / 8, which is 64 bytes.
      this.SetIV(CryptoHelper.GenerateRandomBytes(this.BlockSizeValue / 8));
	  }

    public override System.Security.Cryptography.ICryptoTransform CreateDecryptor(byte[] key, byte[] iv)
    {
      return new WideBlockDecryptor2(key, iv, this.ModeValue, this.PaddingValue, this.counter);
	  }

    public override System.Security.Cryptography.ICryptoTransform CreateEncryptor(byte[] key, byte[] iv)
    {
      return new WideBlockEncryptor(key, iv, this.ModeValue, this.PaddingValue, this.counter);
	  }
  }
}
