/*
 * Holds the shared state and dispatch for block-mode cipher transforms behind ICryptoTransform.
 * TransformBlock checks bounds and sends stream-mode data straight to ProcessStream. For block
 * modes it trims the data to whole blocks where needed and passes it to ProcessBlocks, which picks
 * a mode routine from Mode and FeedbackBits. ChainBlock carries the IV or chaining value between
 * calls, and WorkBlock is the scratch block the routines transform. CtsBuffer and CtsBufferCount
 * hold back the tail that ciphertext stealing needs until TransformFinalBlock. Subclasses supply
 * every mode routine and the final-block logic.
 */
using System;
using System.Security.Cryptography;

namespace Asn1Codec
{
  internal abstract class CipherTransformBase : System.Security.Cryptography.ICryptoTransform, System.IDisposable
  {
    /// <summary>
    /// 6 lies outside the named CipherMode values, so it marks counter mode without clashing with a
    /// built-in mode.
    /// </summary>
    protected const System.Security.Cryptography.CipherMode CounterMode = (System.Security.Cryptography.CipherMode) 6;

    protected bool ReuseAllowed;

    protected bool MultiBlockAllowed;

    protected int BlockSizeBytes;

    protected int OutputBlockBytes;

    protected int FeedbackBits;

    protected System.Security.Cryptography.CipherMode Mode = System.Security.Cryptography.CipherMode.ECB;

    protected System.Security.Cryptography.PaddingMode Padding = System.Security.Cryptography.PaddingMode.None;

    /// <summary>
    /// The scratch block for the mode routines; it is one block long at first, but stream
    /// processing may replace it with an array the length of a call.
    /// </summary>
    protected byte[] WorkBlock;

    /// <summary>
    /// A private copy of the IV that the chained modes update after each call and counter mode
    /// increments; it is null when no IV was given.
    /// </summary>
    protected byte[] ChainBlock;

    protected bool StreamMode;

    /// <summary>
    /// Two blocks long, holding the unprocessed CTS tail; only the first CtsBufferCount bytes are
    /// live.
    /// </summary>
    protected byte[] CtsBuffer;

    protected int CtsBufferCount;

    /// <summary>
    /// The number of bytes of the current counter-mode keystream block already used, from 0 up to
    /// BlockSizeBytes - 1.
    /// </summary>
    protected int FeedbackOffset;

    private bool disposed;

    public abstract byte[] TransformFinalBlock(byte[] buff, int offset, int count);

    protected abstract void ProcessEcb(byte[] input, int inputOffset, int count, byte[] output, int outputOffset);

    protected abstract void ProcessCbc(byte[] input, int inputOffset, int count, byte[] output, int outputOffset);

    protected abstract void ProcessOfb(byte[] input, int inputOffset, int count, byte[] output, int outputOffset);

    protected abstract void ProcessOfb8(byte[] input, int inputOffset, int count, byte[] output, int outputOffset);

    protected abstract void ProcessCfb(byte[] input, int inputOffset, int count, byte[] output, int outputOffset);

    protected abstract void ProcessCfb8(byte[] input, int inputOffset, int count, byte[] output, int outputOffset);

    protected abstract void ProcessStream(byte[] input, int inputOffset, int count, byte[] output, int outputOffset);

    protected abstract byte[] ProcessCts(byte[] input, int inputOffset, int count);

    protected abstract void ProcessCtr(byte[] input, int inputOffset, int count, byte[] output, int outputOffset);

    protected CipherTransformBase(byte[] iv, int inputBlockBytes, int outputBlockBytes, System.Security.Cryptography.CipherMode mode, System.Security.Cryptography.PaddingMode padding, int feedbackBits)
    {
      this.BlockSizeBytes = inputBlockBytes;
      this.OutputBlockBytes = outputBlockBytes;
      this.FeedbackBits = feedbackBits;
      this.Mode = mode;
      this.Padding = padding;
      // Cloning means updates to ChainBlock never change the caller's IV array.
      this.ChainBlock = iv != null ? (byte[]) iv.Clone() : null;
      this.WorkBlock = new System.Byte[this.BlockSizeBytes];
      this.CtsBuffer = new System.Byte[this.BlockSizeBytes * 2];
      this.CtsBufferCount = 0;
      this.FeedbackOffset = 0;
	  }

    public virtual bool IsReuseAllowed()
    {
      return this.ReuseAllowed;
	  }

    public virtual bool IsMultiBlockAllowed()
    {
      return this.MultiBlockAllowed;
	  }

    public virtual int GetInputBlockBytes()
    {
      return this.BlockSizeBytes;
	  }

    public virtual int GetOutputBlockBytes()
    {
      return this.OutputBlockBytes;
	  }

    public virtual bool CanReuseTransform
    {
      get
      {
        return this.IsReuseAllowed();
      }
	  }

    public virtual bool CanTransformMultipleBlocks
    {
      get
      {
        return this.IsMultiBlockAllowed();
      }
	  }

    public virtual int InputBlockSize
    {
      get
      {
        return this.GetInputBlockBytes();
      }
	  }

    public virtual int OutputBlockSize
    {
      get
      {
        return this.GetOutputBlockBytes();
      }
	  }

    /// <summary>
    /// Only records disposal, and a repeated call returns early.
    /// </summary>
    protected virtual void DisposeCore(bool disposing)
    {
      if (this.disposed)
      {
        return;
      }
      this.disposed = true;
	  }

    ~CipherTransformBase()
    {
      this.DisposeCore(false);
	  }

    public void Dispose()
    {
      this.DisposeCore(true);
    }

    public int TransformBlock(byte[] input, int inputOffset, int count, byte[] output, int outputOffset)
    {
      if (inputOffset + count > input.Length)
      {
        throw new System.Exception("Input offset and length combination goes beyond bounds of array.");
      }
      if (outputOffset + count > output.Length)
      {
        throw new System.Exception("Output offset and length combination goes beyond bounds of array.");
      }
      if (this.StreamMode)
      {
        this.ProcessStream(input, inputOffset, count, output, outputOffset);
        return count;
      }
      if (this.Mode != System.Security.Cryptography.CipherMode.CFB && this.Mode != System.Security.Cryptography.CipherMode.OFB)
      {
        // Counter mode without padding keeps a partial block, as CFB and OFB do, while the other
        // block modes drop it. For example, 40 bytes with 16-byte blocks become 32, and the return
        // value tells the caller only 32 bytes were used.
        if (this.Mode != CounterMode || this.Padding != System.Security.Cryptography.PaddingMode.None)
        {
          count = count / this.BlockSizeBytes * this.BlockSizeBytes;
        }
      }
      return this.ProcessBlocks(input, inputOffset, count, output, outputOffset);
	  }

    /// <summary>
    /// Returns count for every mode except CTS, which returns the bytes actually written; that can
    /// be fewer because the tail is held back.
    /// </summary>
    public int ProcessBlocks(byte[] input, int inputOffset, int count, byte[] output, int outputOffset)
    {
      if (this.Mode == System.Security.Cryptography.CipherMode.ECB)
      {
        this.ProcessEcb(input, inputOffset, count, output, outputOffset);
      }
      else if (this.Mode == System.Security.Cryptography.CipherMode.CBC)
      {
        this.ProcessCbc(input, inputOffset, count, output, outputOffset);
      }
      else if (this.Mode == System.Security.Cryptography.CipherMode.OFB)
      {
        if (this.FeedbackBits == 8)
        {
          this.ProcessOfb8(input, inputOffset, count, output, outputOffset);
        }
        else
        {
          this.ProcessOfb(input, inputOffset, count, output, outputOffset);
        }
      }
      else if (this.Mode == System.Security.Cryptography.CipherMode.CFB)
      {
        if (this.FeedbackBits == 8)
        {
          this.ProcessCfb8(input, inputOffset, count, output, outputOffset);
        }
        else
        {
          this.ProcessCfb(input, inputOffset, count, output, outputOffset);
        }
      }
      else
      {
        if (this.Mode == System.Security.Cryptography.CipherMode.CTS)
        {
          return this.ProcessCtsBuffered(input, inputOffset, count, output, outputOffset);
        }
        if (this.Mode == CounterMode)
        {
          this.ProcessCtr(input, inputOffset, count, output, outputOffset);
        }
      }
      return count;
    }

    /// <summary>
    /// Encrypts only whole blocks that leave more than two blocks' worth of data still to come, so
    /// once anything is emitted, between one and two blocks stay buffered for ProcessCts. Example
    /// with 16-byte blocks, 10 bytes buffered and 30 new: the total is 40, so 16 bytes are
    /// encrypted and 24 stay. A total of 32 or less is all buffered, which always fits in
    /// CtsBuffer.
    /// </summary>
    protected int ProcessCtsBuffered(byte[] input, int inputOffset, int count, byte[] output, int outputOffset)
    {
      int processed = 0;
      while (this.CtsBufferCount + count - processed > 2 * this.BlockSizeBytes)
      {
        processed += this.BlockSizeBytes;
      }
      if (processed > 0)
      {
        byte[] combined = new System.Byte[this.CtsBufferCount + count];
        System.Array.Copy((System.Array) this.CtsBuffer, 0, (System.Array) combined, 0, this.CtsBufferCount);
        System.Array.Copy((System.Array) input, inputOffset, (System.Array) combined, this.CtsBufferCount, count);
        this.ProcessCbc(combined, 0, processed, output, outputOffset);
        this.CtsBufferCount = combined.Length - processed;
        System.Array.Copy((System.Array) combined, processed, (System.Array) this.CtsBuffer, 0, this.CtsBufferCount);
      }
      else
      {
        System.Array.Copy((System.Array) input, inputOffset, (System.Array) this.CtsBuffer, this.CtsBufferCount, count);
        this.CtsBufferCount += count;
      }
      return processed;
	  }

    /// <summary>
    /// Treats the array as a big-endian number and adds one, carrying into earlier bytes: 00 FF
    /// becomes 01 00, and all FF bytes wrap to all zeros.
    /// </summary>
    protected void IncrementCounter(byte[] counter)
    {
      int i = counter.Length - 1;
      while (i >= 0)
      {
        counter[i] = (byte) ((int) counter[i] + 1 & 255);
        if (counter[i] != 0)
        {
          return;
        }
        i--;
      }
	  }
  }
}
