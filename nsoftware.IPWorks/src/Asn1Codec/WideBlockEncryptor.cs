/*
 * Encrypts in stream mode: the inherited ProcessStream copies each call's bytes into WorkBlock,
 * and TransformBuffer has ChaCha20Engine XOR its keystream into them, so output length equals
 * input length.
 */
using System.Security.Cryptography;

namespace Asn1Codec
{
  internal class WideBlockEncryptor : BlockModeEncryptBase
  {
    private ChaCha20Engine engine = new ChaCha20Engine();

    internal WideBlockEncryptor(byte[] key, byte[] iv, System.Security.Cryptography.CipherMode mode, System.Security.Cryptography.PaddingMode padding, long counter):base(iv, 64, 64, mode, padding, 64)
    {
      this.engine.Initialize(key, iv, counter);
      this.StreamMode = true;
      this.ReuseAllowed = true;
      this.MultiBlockAllowed = true;
	  }

    /// <summary>
    /// Resets the engine and starts it again from a new key, IV and counter, leaving this
    /// transform's own fields unchanged.
    /// </summary>
    public void Reinitialize(byte[] key, byte[] iv, long counter)
    {
      this.engine.Reset();
      this.engine.Initialize(key, iv, counter);
	  }

    protected override void TransformBuffer()
    {
      this.engine.XorKeyStream(this.WorkBlock);
    }
	}
}
