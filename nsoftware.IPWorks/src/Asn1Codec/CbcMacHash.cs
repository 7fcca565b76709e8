/*
 * Computes a CBC-chained MAC as a HashAlgorithm. Data is gathered into one block-sized buffer, and
 * each full block is pushed through a CBC encryptor made from the given key and IV. Only the
 * chaining state inside that transform carries from block to block. HashFinal passes the buffered
 * tail to TransformFinalBlock and returns its output, cut to one block when the tail was a full
 * block. It then calls Initialize, which clears the buffer and keeps the transform only if it
 * reports CanReuseTransform.
 */
using System;
using System.Security.Cryptography;

namespace Asn1Codec
{
  internal class CbcMacHash : HashAlgorithm
  {
    private SymmetricAlgorithmBase cipher;

    private ICryptoTransform transform;

    private byte[] key;

    private byte[] iv;

    private byte[] buffer;

    private int bufferCount;

    private CbcMacHash()
    {
	  }

    /// <summary>
    /// Defaults to a 16-byte all-zero IV, zero padding and a hash size of the cipher's block
    /// size in bits.
    /// </summary>
    public CbcMacHash(SymmetricAlgorithmBase cipher, byte[] key)
      : this(cipher, key, new byte[16], cipher.GetBlockSize(), System.Security.Cryptography.PaddingMode.Zeros)
    {
	  }

    public CbcMacHash(SymmetricAlgorithmBase cipher, byte[] key, byte[] iv, int hashSize, System.Security.Cryptography.PaddingMode padding)
    {
      this.HashSizeValue = hashSize;
      this.cipher = cipher;
      this.cipher.Mode = System.Security.Cryptography.CipherMode.CBC;
      this.cipher.Padding = padding;
      this.key = key;
      this.iv = iv;
      // The buffer holds one cipher block; GetBlockSize is divided by 8 here and used as HashSize
      // in bits by the shorter constructor.
      this.buffer = new System.Byte[cipher.GetBlockSize() / 8];
      this.Initialize();
	  }
    public override void Initialize()
    {
      this.bufferCount = 0;
      for (int i = 0; i < this.buffer.Length; i++)
      {
        this.buffer[i] = 0;
      }
      // A transform that cannot be reused is replaced with a new encryptor from the stored key and
      // IV; a reusable one is kept.
      if (this.transform == null || !this.transform.CanReuseTransform)
      {
        this.transform = this.cipher.CreateEncryptor(this.key, this.iv);
      }
	  }

    public void AddByte(byte value)
    {
      // Flushes a full buffer only when another byte arrives, so a full last block stays buffered
      // for HashFinal.
      if (this.bufferCount == this.buffer.Length)
      {
        try
        {
          this.transform.TransformBlock(this.buffer, 0, this.buffer.Length, this.buffer, 0);
        }
        catch (System.Exception ex)
        {
          // Any failure from the transform is rethrown as InvalidPaddingException carrying the
          // original exception text.
          throw new InvalidPaddingException(ex.ToString());
        }
        this.bufferCount = 0;
      }
      this.buffer[this.bufferCount++] = value;
	  }

    protected override void HashCore(byte[] data, int offset, int count)
    {
      int blockSize = this.buffer.Length;
      int space = blockSize - this.bufferCount;
      // The test is strictly greater, so data that only fills the buffer is kept rather than
      // transformed, and the last full block reaches HashFinal.
      if (count > space)
      {
        System.Array.Copy((System.Array) data, offset, (System.Array) this.buffer, this.bufferCount, space);
        try
        {
          this.transform.TransformBlock(this.buffer, 0, blockSize, this.buffer, 0);
        }
        catch (System.Exception ex)
        {
          throw new InvalidPaddingException(ex.ToString());
        }
        this.bufferCount = 0;
        count -= space;
        offset += space;
        // Also strict, so the final full block is copied into the buffer below. Example with
        // 16-byte blocks, an empty buffer and 48 bytes: one block goes through the buffer, one
        // through this loop, and 16 bytes remain buffered.
        while (count > blockSize)
        {
          try
          {
            // The output lands in buffer and is overwritten by the copy below; only the
            // transform's internal chaining matters.
            this.transform.TransformBlock(data, offset, blockSize, this.buffer, 0);
          }
          catch (System.Exception ex)
          {
            throw new InvalidPaddingException(ex.ToString());
          }
          count -= blockSize;
          offset += blockSize;
        }
      }
      System.Array.Copy((System.Array) data, offset, (System.Array) this.buffer, this.bufferCount, count);
      this.bufferCount += count;
    }

    protected override byte[] HashFinal()
    {
      byte[] result;
      try
      {
        result = this.transform.TransformFinalBlock(this.buffer, 0, this.bufferCount);
      }
      catch (System.Exception ex)
      {
        throw new InvalidPaddingException(ex.ToString());
      }
      if (this.bufferCount == this.cipher.GetBlockSize() / 8)
      {
        byte[] truncated = new System.Byte[this.cipher.GetBlockSize() / 8];
        System.Array.Copy((System.Array) result, 0, (System.Array) truncated, 0, truncated.Length);
        result = truncated;
      }
      // Resets the buffer and the transform state so the same object can hash a new message.
      this.Initialize();
      return result;
	  }
  }
}
