/*
 * Sets up an authenticated cipher with one fixed shape: 256-bit keys, 128-bit blocks, 128-bit tags
 * and a 12-byte random IV. It also keeps an additional-data length and a tag-first flag as state.
 * The two factory methods copy that state into a new Encryptor or Decryptor when they create it,
 * so later setter calls do not reach transforms that already exist. Both transforms run in stream
 * mode and pass all the work to their own ChaCha20Poly1305Cipher instance. Finish reads that
 * instance's tag, and Update supplies one, which only the Decryptor accepts.
 */
using System.Security.Cryptography;

namespace Asn1Codec
{
  internal class AuthenticatedCipher : AuthenticatedCipherBase
  {
    /// <summary>
    /// Passed as the associated-data length to every transform the factories create; it stays zero
    /// until SetAdditionalDataLength is called.
    /// </summary>
    private long additionalDataLength;

    /// <summary>
    /// Handed to each new transform's SetDetached call.
    /// </summary>
    private bool tagFirst;

    public AuthenticatedCipher()
    {
      this.LegalBlockSizesValue = new System.Security.Cryptography.KeySizes[]
                {
                    new System.Security.Cryptography.KeySizes(128, 128, 0)
                };
      this.LegalKeySizesValue = new System.Security.Cryptography.KeySizes[]
                {
                    new System.Security.Cryptography.KeySizes(256, 256, 0)
                };
      this.LegalTagSizesValue = new System.Security.Cryptography.KeySizes[]
                {
                    new System.Security.Cryptography.KeySizes(128, 128, 64)
                };
      this.KeySizeValue = 256;
      this.BlockSizeValue = 128;
      this.FeedbackSizeValue = 128;
      this.tagFirst = false;
      // This is set before IsValidTagSize is consulted, and that override accepts only 128.
      this.SetTagSize(128);
	  }

    protected override bool IsValidTagSize(int size)
    {
      // Only 128 is accepted here, matching LegalTagSizesValue.
      return size == 128;
	  }

    public override void GenerateKey()
    {
      // The key length follows KeySizeValue, so 256 / 8 gives 32 random bytes.
      this.SetKey(CryptoHelper.GenerateRandomBytes(this.KeySizeValue / 8));
	  }

    public override void GenerateIV()
    {
      // The IV is always 12 bytes, whatever BlockSizeValue holds, while the key above is sized
      // from KeySizeValue.
      this.SetIV(CryptoHelper.GenerateRandomBytes(12));
	  }

    public void SetAdditionalDataLength(long length)
    {
      this.additionalDataLength = length;
	  }

    public long GetAdditionalDataLength()
    {
      return this.additionalDataLength;
	  }

    public void SetTagFirst(bool value)
    {
      this.tagFirst = value;
	  }

    public bool GetTagFirst()
    {
      return this.tagFirst;
	  }

    public override IBlockTransform CreateAuthenticatedEncryptor(byte[] key, byte[] iv, byte[] associatedData)
    {
      // The tag size comes from GetTagSize, which the constructor fixed at 128.
      return new AuthenticatedCipher.Encryptor(key, iv, associatedData, this.GetTagSize(), this.additionalDataLength, this.tagFirst);
	  }

    public override IBlockTransform CreateAuthenticatedDecryptor(byte[] key, byte[] iv, byte[] associatedData, byte[] tag)
    {
      return new AuthenticatedCipher.Decryptor(key, iv, associatedData, tag, this.additionalDataLength, this.tagFirst);
	  }

	
	internal class Encryptor : BlockModeEncryptBase, IBlockTransform
    {
      private ChaCha20Poly1305Cipher cipher = new ChaCha20Poly1305Cipher();
	  /// <summary>
	  /// The base is given 16-byte blocks, CBC and no padding, but StreamMode below makes the
	  /// inherited TransformBlock skip block chaining and pass each call's bytes whole to
	  /// TransformBuffer.
	  /// </summary>
	  internal Encryptor(byte[] key, byte[] iv, byte[] associatedData, int tagSize, long associatedDataLength, bool detached):base(iv, 16, 16, System.Security.Cryptography.CipherMode.CBC, System.Security.Cryptography.PaddingMode.None, 16)
      {
        this.ReuseAllowed = true;
        this.MultiBlockAllowed = true;
        this.StreamMode = true;
        // No tag is supplied when encrypting; the final argument true selects encryption, and
        // Finish later reads the tag back from the cipher.
        this.cipher.Initialize(key, iv, associatedData, null, tagSize, associatedDataLength, true);
        this.cipher.SetDetached(detached);
	  }

      public override void ProcessBlock(byte[] input, byte[] output, int count)
      {
        // Only hands the buffers and count to the cipher; nothing is written to output here.
        this.cipher.SetParameters(input, output, null, count);
		  }

      protected override void TransformBuffer()
      {
        // Called by the inherited ProcessStream after it copies the input into WorkBlock; the
        // returned array replaces WorkBlock, and the input's length of bytes is then copied out of
        // it.
        this.WorkBlock = this.cipher.Encrypt(this.WorkBlock);
      }

      public override byte[] TransformFinalBlock(byte[] input, int offset, int count)
      {
        // Skips the base class's padding and stream logic, so the final segment goes straight to
        // the cipher.
        return this.cipher.ProcessSegment(input, offset, count);
	  }

      public byte[] Finish()
      {
        return this.cipher.GetTag();
	  }

      public void Update(byte[] tag)
      {
        // The encrypting side only gives out a tag through Finish, so any attempt to supply one
        // throws.
        throw new MailException("Encrypt cannot set tag.");
      }
	}

	
	internal class Decryptor : ModeTransformBase, IBlockTransform
    {
      private ChaCha20Poly1305Cipher cipher = new ChaCha20Poly1305Cipher();
	  internal Decryptor(byte[] key, byte[] iv, byte[] associatedData, byte[] tag, long associatedDataLength, bool detached):base(iv, 16, 16, System.Security.Cryptography.CipherMode.CBC, System.Security.Cryptography.PaddingMode.None, 16)
      {
        this.ReuseAllowed = true;
        this.MultiBlockAllowed = true;
        this.StreamMode = true;
        // The false argument selects decryption, and the tag from the factory is handed to the
        // cipher with it.
        this.cipher.Initialize(key, iv, associatedData, tag, 16, associatedDataLength, false);
        this.cipher.SetDetached(detached);
	  }

      public override void ResetState(byte[] input, byte[] output, byte[] tag, int count)
      {
        this.cipher.SetParameters(input, output, tag, count);
		  }

      protected override void EncryptBlock()
      {
        this.WorkBlock = this.cipher.Decrypt(this.WorkBlock);
      }

      public override byte[] TransformFinalBlock(byte[] input, int offset, int count)
      {
        return this.cipher.ProcessSegment(input, offset, count);
	  }

      public byte[] Finish()
      {
        return this.cipher.GetTag();
	  }

      public void Update(byte[] tag)
      {
        // Replaces the tag given at construction with the one passed here.
        this.cipher.SetTag(tag);
	  }
	}

  }
}
