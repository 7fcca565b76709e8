/*
 * Builds a 64-byte stream-mode transform whose EncryptBlock passes WorkBlock to a ChaCha20Engine
 * started from the key, IV and counter.
 */
using System.Security.Cryptography;

namespace Asn1Codec
{
  internal class WideBlockDecryptor2 : ModeTransformBase
  {
    private ChaCha20Engine engine = new ChaCha20Engine();

    internal WideBlockDecryptor2(byte[] key, byte[] iv, System.Security.Cryptography.CipherMode mode, System.Security.Cryptography.PaddingMode padding, long counter):base(iv, 64, 64, mode, padding, 64)
    {
      this.engine.Initialize(key, iv, counter);
      this.StreamMode = true;
      this.ReuseAllowed = true;
      this.MultiBlockAllowed = true;
	  }

    protected override void EncryptBlock()
    {
      this.engine.ProcessKeyStream(this.WorkBlock);
    }
	}
}
