/*
 * Carries out the encrypt direction of every block mode that CipherTransformBase dispatches to,
 * all through one hook, TransformBuffer, which a subclass supplies to transform WorkBlock. ECB and
 * CBC feed whole input blocks through the hook. OFB, CFB and their 8-bit variants transform a
 * register and XOR its output with the data. Counter mode encrypts the counter held in ChainBlock
 * and resumes mid-block across calls through FeedbackOffset. The chained modes load ChainBlock
 * into WorkBlock at the start and store it back at the end, so a sequence of TransformBlock calls
 * continues one stream. TransformFinalBlock adds padding or CTS handling before the last run.
 */
using System.Security.Cryptography;

namespace Asn1Codec
{
  internal abstract class BlockModeEncryptBase : CipherTransformBase
  {
    /// <summary>
    /// Subclasses transform WorkBlock in place or assign a new array to it; every mode routine
    /// reads the result back from WorkBlock.
    /// </summary>
    protected abstract void TransformBuffer();

    protected BlockModeEncryptBase(byte[] iv, int inputBlockBytes, int outputBlockBytes, System.Security.Cryptography.CipherMode mode, System.Security.Cryptography.PaddingMode padding, int feedbackBits):base(iv, inputBlockBytes, outputBlockBytes, mode, padding, feedbackBits)
    {
	  }

    /// <summary>
    /// Copies whole blocks only, so count must be a multiple of BlockSizeBytes; TransformBlock
    /// trims it to whole blocks before it gets here.
    /// </summary>
    protected override void ProcessEcb(byte[] input, int inputOffset, int count, byte[] output, int outputOffset)
    {
      while (count > 0)
      {
        System.Array.Copy((System.Array) input, inputOffset, (System.Array) this.WorkBlock, 0, this.BlockSizeBytes);
        inputOffset += this.BlockSizeBytes;
        this.TransformBuffer();
        System.Array.Copy((System.Array) this.WorkBlock, 0, (System.Array) output, outputOffset, this.BlockSizeBytes);
        outputOffset += this.BlockSizeBytes;
        count -= this.BlockSizeBytes;
      }
	  }

    protected override void ProcessCbc(byte[] input, int inputOffset, int count, byte[] output, int outputOffset)
    {
      // WorkBlock starts as the previous ciphertext block, or the IV on the first call, so XORing
      // the plaintext into it gives the CBC input.
      System.Array.Copy((System.Array) this.ChainBlock, 0, (System.Array) this.WorkBlock, 0, this.BlockSizeBytes);
      while (count > 0)
      {
        for (int i = 0; i < this.BlockSizeBytes; i++)
        {
          this.WorkBlock[i] ^= input[inputOffset++];
        }
        this.TransformBuffer();
        System.Array.Copy((System.Array) this.WorkBlock, 0, (System.Array) output, outputOffset, this.BlockSizeBytes);
        outputOffset += this.BlockSizeBytes;
        count -= this.BlockSizeBytes;
      }
      // The last ciphertext block becomes the chaining value for the next call.
      System.Array.Copy((System.Array) this.WorkBlock, 0, (System.Array) this.ChainBlock, 0, this.BlockSizeBytes);
	  }

    protected override void ProcessOfb(byte[] input, int inputOffset, int count, byte[] output, int outputOffset)
    {
      // The register is transformed again and again without mixing in data, so the keystream
      // depends only on ChainBlock. A partial last block uses just the first chunk bytes of the
      // keystream, but the register has still advanced one full step.
      System.Array.Copy((System.Array) this.ChainBlock, 0, (System.Array) this.WorkBlock, 0, this.BlockSizeBytes);
      while (count > 0)
      {
        this.TransformBuffer();
        int chunk = System.Math.Min(count, this.BlockSizeBytes);
        int i = 0;
        while (i < chunk)
        {
          output[outputOffset++] = (byte) ((int) this.WorkBlock[i] ^ (int) input[inputOffset++]);
          i++;
          count--;
        }
      }
      // When the last block was partial, its unused keystream bytes are lost: the next call
      // transforms the stored register again before it uses any.
      System.Array.Copy((System.Array) this.WorkBlock, 0, (System.Array) this.ChainBlock, 0, this.BlockSizeBytes);
	  }

    /// <summary>
    /// Each output byte costs one full transform. The first keystream byte is XORed with the input,
    /// then the register shifts left by one byte and that keystream byte enters at the end.
    /// </summary>
    protected override void ProcessOfb8(byte[] input, int inputOffset, int count, byte[] output, int outputOffset)
    {
      System.Array.Copy((System.Array) this.ChainBlock, 0, (System.Array) this.WorkBlock, 0, this.BlockSizeBytes);
      byte[] previous = new System.Byte[this.BlockSizeBytes];
      while (count > 0)
      {
        System.Array.Copy((System.Array) this.WorkBlock, 0, (System.Array) previous, 0, this.BlockSizeBytes);
        this.TransformBuffer();
        output[outputOffset++] = (byte) ((int) this.WorkBlock[0] ^ (int) input[inputOffset++]);
        count--;
        // This must come before the copy below, which overwrites WorkBlock[0].
        this.WorkBlock[this.BlockSizeBytes - 1] = this.WorkBlock[0];
        System.Array.Copy((System.Array) previous, 1, (System.Array) this.WorkBlock, 0, this.BlockSizeBytes - 1);
      }
      System.Array.Copy((System.Array) this.WorkBlock, 0, (System.Array) this.ChainBlock, 0, this.BlockSizeBytes);
	  }

    /// <summary>
    /// Shifts the register like the OFB8 routine, but the byte fed back into it is the ciphertext
    /// byte, not the raw keystream byte.
    /// </summary>
    protected override void ProcessCfb8(byte[] input, int inputOffset, int count, byte[] output, int outputOffset)
    {
      System.Array.Copy((System.Array) this.ChainBlock, 0, (System.Array) this.WorkBlock, 0, this.BlockSizeBytes);
      byte[] previous = new System.Byte[this.BlockSizeBytes];
      while (count > 0)
      {
        System.Array.Copy((System.Array) this.WorkBlock, 0, (System.Array) previous, 0, this.BlockSizeBytes);
        this.TransformBuffer();
        byte value = (byte) ((int) this.WorkBlock[0] ^ (int) input[inputOffset++]);
        this.WorkBlock[this.BlockSizeBytes - 1] = value;
        output[outputOffset++] = value;
        count--;
        System.Array.Copy((System.Array) previous, 1, (System.Array) this.WorkBlock, 0, this.BlockSizeBytes - 1);
      }
      System.Array.Copy((System.Array) this.WorkBlock, 0, (System.Array) this.ChainBlock, 0, this.BlockSizeBytes);
	  }

    /// <summary>
    /// Each ciphertext byte is written back into WorkBlock, so after a full block the register
    /// holds that ciphertext and the next transform continues the chain.
    /// </summary>
    protected override void ProcessCfb(byte[] input, int inputOffset, int count, byte[] output, int outputOffset)
    {
      System.Array.Copy((System.Array) this.ChainBlock, 0, (System.Array) this.WorkBlock, 0, this.BlockSizeBytes);
      while (count > 0)
      {
        this.TransformBuffer();
        int chunk = System.Math.Min(count, this.BlockSizeBytes);
        int i = 0;
        while (i < chunk)
        {
          byte value = (byte) ((int) this.WorkBlock[i] ^ (int) input[inputOffset++]);
          this.WorkBlock[i] = value;
          output[outputOffset++] = value;
          i++;
          count--;
        }
      }
      System.Array.Copy((System.Array) this.WorkBlock, 0, (System.Array) this.ChainBlock, 0, this.BlockSizeBytes);
	  }

    /// <summary>
    /// Resizes WorkBlock to exactly count bytes so TransformBuffer sees only this call's data. For
    /// example, a 100-byte call replaces a 64-byte WorkBlock with a 100-byte one, and a second
    /// 100-byte call then reuses it.
    /// </summary>
    protected override void ProcessStream(byte[] input, int inputOffset, int count, byte[] output, int outputOffset)
    {
      if (this.WorkBlock == null || this.WorkBlock.Length != count)
      {
        this.WorkBlock = new System.Byte[count];
      }
      System.Array.Copy((System.Array) input, inputOffset, (System.Array) this.WorkBlock, 0, count);
      this.TransformBuffer();
      System.Array.Copy((System.Array) this.WorkBlock, 0, (System.Array) output, outputOffset, count);
	  }

    /// <summary>
    /// Finishes ciphertext stealing: the held-back tail goes through CBC, and the last two blocks
    /// come out in swapped order, with the later one cut to the tail length. Example with 16-byte
    /// blocks and 40 bytes in one call: 16 bytes are encrypted at once and 24 are buffered. The
    /// first buffered block gives firstBlock, and the second, padded with 8 zeros, gives
    /// secondBlock. The output is 16 + 16 + 8 = 40 bytes.
    /// </summary>
    protected override byte[] ProcessCts(byte[] input, int inputOffset, int count)
    {
      byte[] buffered = new System.Byte[count + this.CtsBufferCount];
      int processed = this.ProcessCtsBuffered(input, inputOffset, count, buffered, 0);
      // The check comes after buffering, so it counts everything held back, including bytes from
      // earlier calls; with 16-byte blocks, a total of 16 bytes or fewer fails.
      if (this.CtsBufferCount <= this.BlockSizeBytes)
      {
        throw new System.Exception("CTS require the plaintext to be longer than one block.");
      }
      byte[] firstBlock = new System.Byte[this.BlockSizeBytes];
      this.ProcessCbc(this.CtsBuffer, 0, this.BlockSizeBytes, firstBlock, 0);
      byte[] secondBlock;
      // Zeros the unused tail of the second buffered block so the last CBC step encrypts a full
      // block; its ciphertext is the full block placed before the cut one.
      for (int i = this.CtsBufferCount; i < this.CtsBuffer.Length; i++)
      {
        this.CtsBuffer[i] = 0;
      }
      secondBlock = new System.Byte[this.BlockSizeBytes];
      this.ProcessCbc(this.CtsBuffer, this.BlockSizeBytes, this.BlockSizeBytes, secondBlock, 0);
      byte[] result = new System.Byte[processed + this.CtsBufferCount];
      System.Array.Copy((System.Array) buffered, 0, (System.Array) result, 0, processed);
      System.Array.Copy((System.Array) secondBlock, 0, (System.Array) result, processed, secondBlock.Length);
      // Only CtsBufferCount minus one block of the earlier block's bytes are kept, which makes the
      // output exactly as long as the input.
      System.Array.Copy((System.Array) firstBlock, 0, (System.Array) result, processed + secondBlock.Length, this.CtsBufferCount - this.BlockSizeBytes);
      return result;
	  }

    /// <summary>
    /// FeedbackOffset records how much of the current keystream block has been used, so a call that
    /// ends mid-block resumes there next time. The counter in ChainBlock is incremented only when a
    /// block is used up. Example with 16-byte blocks and two 10-byte calls: the first transforms
    /// the counter and leaves the offset at 10. The second uses bytes 10 to 15, increments the
    /// counter, transforms it and uses 4 bytes, leaving the offset at 4.
    /// </summary>
    protected override void ProcessCtr(byte[] input, int inputOffset, int count, byte[] output, int outputOffset)
    {
      while (count > 0)
      {
        if (this.FeedbackOffset == 0)
        {
          System.Array.Copy((System.Array) this.ChainBlock, 0, (System.Array) this.WorkBlock, 0, this.BlockSizeBytes);
          this.TransformBuffer();
        }
        int start = this.FeedbackOffset;
        int length = this.BlockSizeBytes - start;
        if (length > count)
        {
          length = count;
          this.FeedbackOffset += length;
        }
        else
        {
          this.IncrementCounter(this.ChainBlock);
          this.FeedbackOffset = 0;
        }
        for (int end = start + length, i = start; i < end; i++)
        {
          output[outputOffset++] = (byte) ((int) this.WorkBlock[i] ^ (int) input[inputOffset++]);
        }
        count -= length;
      }
	  }

    /// <summary>
    /// Does nothing here; AuthenticatedCipher.Encryptor overrides it.
    /// </summary>
    public virtual void ProcessBlock(byte[] input, byte[] output, int count)
    {
	  }

    /// <summary>
    /// Chooses the final step in this order. Stream mode passes the bytes through ProcessStream
    /// unchanged in length, and CTS finishes ciphertext stealing. Every other mode pads if needed
    /// and then runs ProcessBlocks once over the result.
    /// </summary>
    public override byte[] TransformFinalBlock(byte[] input, int offset, int count)
    {
      if (offset + count > input.Length)
      {
        throw new System.Exception("Offset and length combination goes beyond bounds of array.");
      }
      if (this.StreamMode)
      {
        byte[] streamOutput = new System.Byte[count];
        this.ProcessStream(input, offset, count, streamOutput, 0);
        return streamOutput;
      }
      if (this.Mode == System.Security.Cryptography.CipherMode.CTS)
      {
        return this.ProcessCts(input, offset, count);
      }
      int remainder = count % this.BlockSizeBytes;
      // Without padding, a partial last block is allowed only in OFB, CFB and counter mode, which
      // XOR a keystream and need no full block; for example, 20 bytes in CBC with a 16-byte block
      // throw here.
      if (this.Mode != System.Security.Cryptography.CipherMode.OFB && remainder > 0 && this.Padding == System.Security.Cryptography.PaddingMode.None && this.Mode != System.Security.Cryptography.CipherMode.CFB && this.Mode != CounterMode)
      {
        throw new System.Exception("Length is not a multiple of InputBlockSize and Padding is set to None.");
      }
      if (this.Mode != System.Security.Cryptography.CipherMode.OFB && this.Padding != System.Security.Cryptography.PaddingMode.None)
      {
        // When count is already a multiple of the block, remainder is 0 and padLength is one whole
        // block, so padding adds between 1 and BlockSizeBytes bytes. For example, 20 bytes with
        // 16-byte blocks get 12 pad bytes, and under PKCS7 each of them is 12.
        int padLength = this.BlockSizeBytes - remainder;
        if (padLength > 0)
        {
          byte[] padded = new System.Byte[count + padLength];
          System.Array.Copy((System.Array) input, offset, (System.Array) padded, 0, count);
          byte padValue = 0;
          switch (this.Padding)
          {
            case System.Security.Cryptography.PaddingMode.PKCS7:
            case System.Security.Cryptography.PaddingMode.ANSIX923:
            case System.Security.Cryptography.PaddingMode.ISO10126:
              padValue = (byte) padLength;
              break;
            case System.Security.Cryptography.PaddingMode.Zeros:
              padValue = 0;
              break;
          }
          byte[] random = null;
          if (this.Padding == System.Security.Cryptography.PaddingMode.ISO10126)
          {
            if (!EmptyBytes.AllowDeprecatedPadding)
            {
              throw new MailException(702, "ISO10126 is deprecated.");
            }
            random = CryptoHelper.GenerateRandomBytes(this.BlockSizeBytes);
          }
          for (int i = count; i < count + padLength; i++)
          {
            byte value = padValue;
            // Every pad byte except the last is overridden by scheme: ANSIX923 uses zeros and
            // ISO10126 uses random bytes, while the last byte keeps padValue, which is the pad
            // length, or 0 for Zeros.
            if (i < count + padLength - 1)
            {
              if (this.Padding == System.Security.Cryptography.PaddingMode.ANSIX923)
              {
                value = 0;
              }
              if (this.Padding == System.Security.Cryptography.PaddingMode.ISO10126)
              {
                // random is one block long, so indexing it by i modulo the block size stays in
                // range.
                value = random[i % this.BlockSizeBytes];
              }
            }
            padded[i] = value;
          }
          input = padded;
          offset = 0;
          count += padLength;
        }
      }
      byte[] output = new System.Byte[count];
      this.ProcessBlocks(input, offset, count, output, 0);
      return output;
	  }
  }
}
