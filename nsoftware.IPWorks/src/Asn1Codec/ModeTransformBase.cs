/*
 * Implements the per-mode loops and final-block handling on top of one abstract EncryptBlock that
 * transforms the shared WorkBlock in place. Each Process method stages bytes in WorkBlock, calls
 * EncryptBlock, and combines the result with input bytes and, in most modes, with ChainBlock.
 * ChainBlock carries the chaining value, feedback register or counter from one call to the next,
 * and the feedback modes write their updated register back to it when done. TransformFinalBlock
 * chooses the stream, CTS or block path from StreamMode and Mode, enforces whole-block lengths
 * where needed, then strips padding after checking it with CheckPadLength, throwing
 * InvalidPaddingException on a mismatch.
 */
using System;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;

namespace Asn1Codec
{
  using System;
  using System.Security.Cryptography;

  abstract class ModeTransformBase : CipherTransformBase
  {
    /// <summary>
    /// Transforms each block independently; every pass consumes exactly BlockSizeBytes, so count is
    /// taken to be a whole number of blocks.
    /// </summary>
    override protected void ProcessEcb(byte[] input, int inputOffset, int count, byte[] output, int outputOffset)
    {
      while (count > 0)
      {
        Array.Copy(input, inputOffset, WorkBlock, 0, BlockSizeBytes);
        inputOffset += BlockSizeBytes;
        EncryptBlock();
        Array.Copy(WorkBlock, 0, output, outputOffset, BlockSizeBytes);
        outputOffset += BlockSizeBytes;
        count -= BlockSizeBytes;
      }
    }

    /// <summary>
    /// Transforms each input block, XORs the result with ChainBlock, then makes that input block
    /// the new ChainBlock, so each block chains on the previous input rather than on the previous
    /// output.
    /// </summary>
    override protected void ProcessCbc(byte[] input, int inputOffset, int count, byte[] output, int outputOffset)
    {
      while (count > 0)
      {
        Array.Copy(input, inputOffset, WorkBlock, 0, BlockSizeBytes);
        EncryptBlock();
        for (int x = 0; x < BlockSizeBytes; x++)
        {
          WorkBlock[x] ^= ChainBlock[x];
          ChainBlock[x] = input[inputOffset++];
        }
        Array.Copy(WorkBlock, 0, output, outputOffset, BlockSizeBytes);
        outputOffset += BlockSizeBytes;
        count -= BlockSizeBytes;
      }
    }

    override protected void ProcessOfb(byte[] input, int inputOffset, int count, byte[] output, int outputOffset)
    {
      // The transform output of each pass is both the keystream and the next register; it is
      // written back to ChainBlock at the end so the next call continues the same stream.
      Array.Copy(ChainBlock, 0, WorkBlock, 0, BlockSizeBytes);

      while(count > 0)
      {
        EncryptBlock();
        // A tail shorter than a block uses only part of the keystream; with 5 bytes left and a
        // 16-byte block, only WorkBlock[0..4] are used.
        int stopAt = Math.Min(count, BlockSizeBytes);
        for (int i = 0; i < stopAt; i++)
        {
          output[outputOffset++] = (byte)(WorkBlock[i] ^ input[inputOffset++]);
          count--;
        }
      }
      Array.Copy(WorkBlock, 0, ChainBlock, 0, BlockSizeBytes);
    }

    override protected void ProcessOfb8(byte[] input, int inputOffset, int count, byte[] output, int outputOffset)
    {
      Array.Copy(ChainBlock, 0, WorkBlock, 0, BlockSizeBytes);

      // shifter keeps the register as it was before the transform, since EncryptBlock overwrites
      // WorkBlock.
      byte[] shifter = new byte[BlockSizeBytes];

      while(count > 0)
      {
        Array.Copy(WorkBlock, 0, shifter, 0, BlockSizeBytes);
        EncryptBlock();

        output[outputOffset++] = (byte)(WorkBlock[0] ^ input[inputOffset++]);
        count--;

        // Shifts the register left one byte and appends the first transform output byte; this must
        // come before the copy, which overwrites WorkBlock[0].
        WorkBlock[BlockSizeBytes - 1] = WorkBlock[0];
        Array.Copy(shifter, 1, WorkBlock, 0, BlockSizeBytes - 1);
      }

      Array.Copy(WorkBlock, 0, ChainBlock, 0, BlockSizeBytes);
    }

    override protected void ProcessCfb8(byte[] input, int inputOffset, int count, byte[] output, int outputOffset)
    {
      Array.Copy(ChainBlock, 0, WorkBlock, 0, BlockSizeBytes);

      byte[] shifter = new byte[BlockSizeBytes];

      while(count > 0)
      {
        Array.Copy(WorkBlock, 0, shifter, 0, BlockSizeBytes);
        EncryptBlock();

        byte next = (byte) (WorkBlock[0] ^ input[inputOffset]);
        // Unlike the OFB8 loop, the byte fed back is the input byte, not the transform output;
        // next is taken before the register changes.
        WorkBlock[BlockSizeBytes - 1] = input[inputOffset++];

        output[outputOffset++] = next;
        count--;

        Array.Copy(shifter, 1, WorkBlock, 0, BlockSizeBytes - 1);
      }

      Array.Copy(WorkBlock, 0, ChainBlock, 0, BlockSizeBytes);
    }

    override protected void ProcessCfb(byte[] input, int inputOffset, int count, byte[] output, int outputOffset)
    {
      Array.Copy(ChainBlock, 0, WorkBlock, 0, BlockSizeBytes);

      while(count > 0)
      {
        EncryptBlock();

        int shifting = Math.Min(count, BlockSizeBytes);
        for (int i = 0; i < shifting; i++)
        {
          byte next = (byte)(WorkBlock[i] ^ input[inputOffset]);
          // Each input byte replaces the keystream byte it was XORed with, so after a full block
          // WorkBlock holds that input block as the next register.
          WorkBlock[i] = input[inputOffset++];

          output[outputOffset++] = next;
          count--;
        }
      }

      Array.Copy(WorkBlock, 0, ChainBlock, 0, BlockSizeBytes);
    }

    override protected void ProcessStream(byte[] input, int inputOffset, int count, byte[] output, int outputOffset)
    {
      // WorkBlock is resized to count so the whole chunk goes through a single EncryptBlock call;
      // this changes the length of the buffer the block modes share.
      if (WorkBlock == null || WorkBlock.Length != count)
        WorkBlock = new byte[count];

      Array.Copy(input, inputOffset, WorkBlock, 0, count);
      EncryptBlock();
      Array.Copy(WorkBlock, 0, output, outputOffset, count);
    }

    override protected byte[] ProcessCts(byte[] input, int inputOffset, int count)
    {
      byte[] buffered = new byte[count + CtsBufferCount];
      // The leading processed bytes of buffered are final output; the held-back tail of
      // CtsBufferCount bytes is read from CtsBuffer below.
      int processed = ProcessCtsBuffered(input, inputOffset, count, buffered, 0);

      // The tail must be longer than one block, and the copies below also need it to be at most
      // two blocks.
      if (CtsBufferCount <= BlockSizeBytes)
        throw new Exception("CTS require the cipher text to be longer than one block.");

      byte[] temp = new byte[BlockSizeBytes];
      // The chain value is saved because each ProcessCbc call below replaces ChainBlock with its
      // input block.
      Array.Copy(ChainBlock, 0, temp, 0, BlockSizeBytes);
      // The partial last block, zero-filled to a full block, becomes the chain for the first block
      // of CtsBuffer; with a 16-byte block and a 20-byte tail that is 4 tail bytes plus 12 zeros.
      Array.Copy(CtsBuffer, BlockSizeBytes, ChainBlock, 0, CtsBufferCount - BlockSizeBytes);

      for (int i = CtsBufferCount - BlockSizeBytes; i < BlockSizeBytes; i++)
      {
        ChainBlock[i] = 0;
      }

      byte[] c_n_1 = new byte[BlockSizeBytes];
      ProcessCbc(CtsBuffer, 0, BlockSizeBytes, c_n_1, 0);

      // The original chain is restored for the second step.
      Array.Copy(temp, 0, ChainBlock, 0, BlockSizeBytes);

      byte[] padded = new byte[BlockSizeBytes];
      Array.Copy(CtsBuffer, BlockSizeBytes, padded, 0, CtsBufferCount - BlockSizeBytes);
      // padded is the partial block followed by the rest of c_n_1 from the same position, in the
      // example the 4 tail bytes plus c_n_1[4..15].
      Array.Copy(c_n_1, CtsBufferCount - BlockSizeBytes, padded, CtsBufferCount - BlockSizeBytes, 2 * BlockSizeBytes - CtsBufferCount);

      byte[] progOut = new byte[BlockSizeBytes];

      ProcessCbc(padded, 0, BlockSizeBytes, progOut, 0);

      // The result is the processed bytes, the full block from padded, then the first bytes of
      // c_n_1, in the example processed + 16 + 4 bytes.
      byte[] done = new byte[processed + CtsBufferCount];

      Array.Copy(buffered, 0, done, 0, processed);
      Array.Copy(progOut, 0, done, processed, progOut.Length);
      Array.Copy(c_n_1, 0, done, processed + progOut.Length, CtsBufferCount - BlockSizeBytes);

      return done;
    }

    override protected void ProcessCtr(byte[] input, int inputOffset, int count, byte[] output, int outputOffset)
    {
      while(count > 0)
      {
        // The counter is copied into WorkBlock so that ChainBlock still holds it for
        // IncrementCounter.
        Array.Copy(ChainBlock, 0, WorkBlock, 0, BlockSizeBytes);
        EncryptBlock();

        int blockSize = BlockSizeBytes;
        if (count < BlockSizeBytes)
          blockSize = count;

        for (int i = 0; i < blockSize; i++)
          output[outputOffset++] = (byte) (WorkBlock[i] ^ input[inputOffset++]);

        count -= blockSize;
        // The counter advances after every block, including a partial last one, so a later call
        // starts on a fresh value.
        IncrementCounter(ChainBlock);
      }
    }

    /// <summary>
    /// Does nothing here; subclasses may override it.
    /// </summary>
    virtual public void ResetState(byte[] key, byte[] iv, byte[] extra, int length) {}

    override public byte[] TransformFinalBlock(byte[] inputBuffer, int inputOffset, int inputCount)
    {
      if (inputOffset + inputCount > inputBuffer.Length) throw new Exception("Offset and length combination goes beyond bounds of array.");

      // Stream mode returns output of the input's length and skips both the length check and
      // padding removal.
      if (StreamMode)
      {
        byte[] encrypted = new byte[inputCount];

        ProcessStream(inputBuffer, inputOffset, inputCount, encrypted, 0);

        return encrypted;
      }

      if (Mode == CipherMode.CTS)
      {
        // CipherTextStealing
        return ProcessCts(inputBuffer, inputOffset, inputCount);
      }

      // A whole number of blocks is required except in OFB, and in CFB with no padding; for
      // example, 20 bytes at a 16-byte block in CFB with PKCS7 throws.
      if ((Mode != CipherMode.OFB) && (Mode != CipherMode.CFB || Padding != PaddingMode.None))
      {
        if (inputCount % BlockSizeBytes != 0)
          throw new Exception("Length must be a multiple of InputBlockSize.");
      }

      byte[] dataOut = new byte[inputCount];

      ProcessBlocks(inputBuffer, inputOffset, inputCount, dataOut, 0);

      // remove padding if cipher mode is not OFB (which doesn't need padding)
      if (Mode != CipherMode.OFB)
      {
        // Any padding mode not listed leaves padVal at 0, so nothing is stripped.
        int padVal = 0;
        switch(Padding)
        {
          case PaddingMode.PKCS7: 
            // The last byte n must lie in 1..block size and the n-1 bytes before it must also
            // equal n; for example, ending 04 04 04 04 strips 4 bytes.
            padVal = CheckPadLength(dataOut, dataOut[dataOut.Length - 1], dataOut[dataOut.Length - 1]); break;
          case PaddingMode.ANSIX923: 
            // ANSIX923 requires zero bytes before the length byte; ISO10126, passing -1, accepts
            // any bytes there.
            padVal = CheckPadLength(dataOut, dataOut[dataOut.Length - 1], 0); break;
          case PaddingMode.ISO10126: 
            padVal = CheckPadLength(dataOut, dataOut[dataOut.Length - 1], -1); break;
          case PaddingMode.Zeros:
            // Every trailing zero byte is stripped, even across block boundaries, so data that
            // ends in zeros loses them and an all-zero result becomes empty.
            while(dataOut.Length > padVal && dataOut[dataOut.Length - (1+padVal)] == 0)
            {
              padVal++;
            }
            break;
        }
        // A -1 from CheckPadLength surfaces here as InvalidPaddingException.
        if (padVal < 0 || padVal > dataOut.Length) 
          throw new InvalidPaddingException ("Invalid padding. This may be an indication that the key is incorrect.");
        if (padVal > 0)
        {
          byte[] temp = new byte[dataOut.Length - padVal];
          Array.Copy(dataOut, 0, temp, 0, temp.Length);
          dataOut = temp;
        }
      }

      return dataOut;
    }

    protected ModeTransformBase(byte[] key, int keySize, int blockSize, CipherMode mode, PaddingMode padding, int feedbackSize) : base(key, keySize, blockSize, mode, padding, feedbackSize)
    {
    }

    /// <summary>
    /// Every mode above places data in WorkBlock, calls this, and reads the result back from
    /// WorkBlock, so implementations transform WorkBlock in place; ProcessStream may pass a buffer
    /// of any length.
    /// </summary>
    abstract protected void EncryptBlock();

    // Returns the pad length, or -1 if the length or the filler bytes before the final byte do not match.
    // A filler of -1 means the filler bytes are arbitrary.
    private int CheckPadLength(byte[] data, int padVal, int filler)
    {
      // Rejects a length byte of 0, one above the block size, or one longer than the data.
      if (padVal < 1 || padVal > BlockSizeBytes || padVal > data.Length)
        return -1;
      if (filler < 0)
        return padVal;
      int diff = 0;
      // i starts at 2 so the length byte itself is skipped, and every filler byte is checked
      // before deciding; ANSIX923 data ending 00 00 03 checks the two zeros and returns 3.
      for (int i = 2; i <= padVal; i++)
        diff |= data[data.Length - i] ^ filler;
      return diff == 0 ? padVal : -1;
    }
  }
}
