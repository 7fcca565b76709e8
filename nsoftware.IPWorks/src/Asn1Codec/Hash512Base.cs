/*
 * Hashes in 128-byte blocks with eight 64-bit state words. HashCore copies input one byte at a
 * time into block, keeps a 128-bit bit count, and calls ProcessBlock each time 128 bytes are
 * buffered. ProcessBlock expands the block to 80 schedule words, runs 80 rounds with
 * RoundConstants, adds the result into state and empties the buffer. HashFinal pads once through
 * PadMessage and then serializes the leading HashSizeValue bits of state big-endian. Derived
 * classes change only the output size and the starting state, through the protected state array
 * and CopyStateTo.
 */
using System;
using System.Security.Cryptography;

namespace Asn1Codec {
  internal class Hash512Base : HashAlgorithm {
    private int bufferCount;   // count of bytes in the block yet to be processed
    private const int BlockSize = 128;  // Block size is 1024 bits, or 128 bytes
    private ulong bitCountHigh;   // count of high order bits
    private ulong bitCountLow; // count of low order bits
    private bool finalized;  // indicator that the final block has been computed
    private bool overflowed;  // indicates permanent close
    /// <summary>
    /// Protected so that derived Initialize overrides can replace the starting words after
    /// base.Initialize has reset the counters.
    /// </summary>
    protected ulong[] state = new ulong[8];
    private byte[] block = new byte[128];

    /// <summary>
    /// Initialize is virtual, so for a derived instance this call already runs the derived
    /// override; the derived constructor then sets its own size and calls it again.
    /// </summary>
    public Hash512Base()
      {
        HashSizeValue = 512;
        Initialize();
      }

    // copy block procesing variables to a derived SHA512 hashing algorithm
    protected void CopyStateTo(Hash512Base target) {
      // Copies element by element into the target's own arrays, so the copy and the original keep
      // hashing independently.
      for (int i = 0; i < state.Length; i++) target.state[i] = state[i];
      target.bufferCount = bufferCount;
      for (int j = 0; j < block.Length; j++) target.block[j] = block[j];
      target.bitCountHigh = bitCountHigh;
      target.bitCountLow = bitCountLow;
      target.finalized = finalized;
      target.overflowed = overflowed;
    }

    /// <summary>
    /// Derived classes override this to construct their own type before copying, which keeps their
    /// output size and starting values.
    /// </summary>
    public virtual object Clone() {
      Hash512Base copy = new Hash512Base();
      CopyStateTo(copy);
      return copy;
    }

    /// <summary>
    /// Resets the counters, flags and state so the instance can be reused after HashFinal; with
    /// bufferCount at 0, old bytes in block are simply overwritten.
    /// </summary>
    public override void Initialize() {
      bitCountLow = 0;
      bitCountHigh = 0;
      bufferCount = 0;
      state[0] = 0x6a09e667f3bcc908;
      state[1] = 0xbb67ae8584caa73b;
      state[2] = 0x3c6ef372fe94f82b;
      state[3] = 0xa54ff53a5f1d36f1;
      state[4] = 0x510e527fade682d1;
      state[5] = 0x9b05688c2b3e6c1f;
      state[6] = 0x1f83d9abfb41bd6b;
      state[7] = 0x5be0cd19137e2179;
      finalized = false;
      overflowed = false;
    }

    // circularly rotate the value to the right by the specified position
    private ulong RotateRight(ulong value, int bits) { return ((value >> bits) | (value << (64 - bits))); }

    // finalize - returns final hash
    protected override byte[] HashFinal() {
      // The finalized flag keeps padding from running twice: a second HashFinal without Initialize
      // only re-serializes the finished state.
      if(!finalized)
        {
          PadMessage();
          // After the last block is processed, the buffer and bit counts are zeroed.
          for(int i = 0; i < block.Length; i++)
              block[i] = 0;
          bitCountLow = 0;
          bitCountHigh = 0;
          finalized = true;
        }
      HashValue = new byte[HashSizeValue/8];
      for(int i =0; i < HashValue.Length; i++)
          HashValue[i] = (byte)(state[i>>3] >> ((7-(i&0x7))<<3));
      return HashValue;
    }

    protected override void HashCore(byte[] data, int offset, int count) {
      if(data == null) throw new ArgumentNullException("data");
      // Once overflowed is set, the loop stops and any further bytes are ignored without an error.
      while(count > 0 && !overflowed)
        {
          --count;
          block[bufferCount++] = data[offset++];
          bitCountLow += 8;
          // bitCountLow wraps to 0 after 2^64 bits, and the carry goes into bitCountHigh; if that
          // word also wraps, overflowed is set.
          if(bitCountLow == 0) // hash is limited to 2^128 bits
            {
              ++bitCountHigh;
              if(bitCountHigh == 0) { overflowed = true; }
            }
          // ProcessBlock sets bufferCount back to 0, so block fills again from the start.
          if(bufferCount == BlockSize) // block is ready to be processed.
              ProcessBlock();
        }
    }

    private void ProcessBlock() {
      ulong[] w = new ulong[80];
      // Each schedule word takes 8 bytes big-endian: block[0] becomes the top byte of w[0] and
      // block[7] its lowest byte.
      for(int i =0; i < 16; ++i) {
          w[i] = ((((ulong)block[i*8]) << 56) & 0xff00000000000000);
          w[i] |= (((ulong)block[i*8+1]) << 48 & 0x00ff000000000000);
          w[i] |= (((ulong)block[i*8+2]) << 40 & 0x0000ff0000000000);
          w[i] |= (((ulong)block[i*8+3]) << 32 & 0x000000ff00000000);
          w[i] |= (((ulong)block[i*8+4]) << 24) & 0x00000000ff000000;
          w[i] |= (((ulong)block[i*8+5]) << 16) & 0x0000000000ff0000;
          w[i] |= (((ulong)block[i*8+6]) << 8) & 0x000000000000ff00;
          w[i] |= ((ulong)block[i*8+7] & 0x00000000000000ff);
      }
      // Transform the data according to the FIPS 180 SHA512 specification.
      for(int t = 16; t < 80; t++)
        {
          ulong sigma0, sigma1;
          sigma0 = RotateRight (w[t-15],  1) ^ RotateRight (w[t-15],  8) ^ (w[t-15]  >> 7);
          sigma1 = RotateRight (w[t-2], 19) ^ RotateRight (w[t-2], 61) ^ (w[t-2]  >> 6);
          // Each new word depends on the words 2, 7, 15 and 16 places back, so the 16 loaded words
          // must be in place before t = 16.
          w[t] = w[t-16] + sigma0 + w[t-7] + sigma1;
        }
      // Sets the working hash values from the last calculated hash values.
      ulong a;
      ulong b;
      ulong c;
      ulong d;
      ulong e;
      ulong f;
      ulong g;
      ulong h;
      a =state[0];
      b =state[1];
      c =state[2];
      d =state[3];
      e =state[4];
      f =state[5];
      g =state[6];
      h =state[7];

      // Each round computes temp1 and temp2 from the current working values. It then shifts the
      // eight values down one place, with d + temp1 becoming the new e and temp1 + temp2 the new
      // a.
      for(int t = 0; t < 80; ++t) {
          ulong sum0, sum1, choose, majority, temp1, temp2;
          sum0 = RotateRight (a,  28) ^ RotateRight (a,  34) ^ RotateRight (a, 39);
          sum1 = RotateRight (e, 14) ^ RotateRight (e, 18) ^ RotateRight (e, 41);
          majority =  (a & b) ^ (a & c) ^ (b & c);
          choose = (e & f) ^ (~e & g);
          temp2 = sum0 + majority;
          temp1 = h + sum1 + choose + RoundConstants[t] + w[t];
          h = g;
          g = f;
          f = e;
          e = d + temp1;
          d = c;
          c = b;
          b = a;
          a = temp1 + temp2;
        }
      // Adding the working values modulo 2^64, rather than replacing state, chains this block onto
      // all earlier ones.
      state[0] += a;
      state[1] += b;
      state[2] += c;
      state[3] += d;
      state[4] += e;
      state[5] += f;
      state[6] += g;
      state[7] += h;
      bufferCount = 0;
    }

    private void PadMessage() {
      // With more than 111 bytes buffered there is no room for the marker byte plus the 16-byte
      // length in bytes 112-127, so an extra block is needed. For example, bufferCount 112 puts
      // the marker at 112 and zeros at 113-127, processes that block, and then zero-fills bytes
      // 0-111 of the next one.
      if(bufferCount > 111)
        {
          // BlockSize is 128, which as a byte is 0x80: a single 1 bit followed by zero bits that
          // marks the end of the message.
          block[bufferCount++] = BlockSize;
          while(bufferCount < BlockSize)
            { block[bufferCount++] = 0; }
          ProcessBlock();
          // Must have room left for 128 bit length
          while(bufferCount < (BlockSize-16))
            { block[bufferCount++] = 0; }
        }
      else
        {
          // For example, a 5-byte message puts the marker at 5 and zeros at 6-111; with 111 bytes
          // the marker lands at 111 and no zeros follow.
          block[bufferCount++] = BlockSize;
          // Must have room left for 128 bit length
          while(bufferCount < (BlockSize-16))
            { block[bufferCount++] = 0; }
        }
      // store the high order 64 bits of the count
      block[112] = (byte)(bitCountHigh >> 56);
      block[113] = (byte)(bitCountHigh >> 48);
      block[114] = (byte)(bitCountHigh >> 40);
      block[115] = (byte)(bitCountHigh >> 32);
      block[116] = (byte)(bitCountHigh >> 24);
      block[117] = (byte)(bitCountHigh >> 16);
      block[118] = (byte)(bitCountHigh >> 8);
      block[119] = (byte)(bitCountHigh);

      // store the low order 64 bits of the count
      block[120] = (byte)(bitCountLow >> 56);
      block[121] = (byte)(bitCountLow >> 48);
      block[122] = (byte)(bitCountLow >> 40);
      block[123] = (byte)(bitCountLow >> 32);
      block[124] = (byte)(bitCountLow >> 24);
      block[125] = (byte)(bitCountLow >> 16);
      block[126] = (byte)(bitCountLow >> 8);
      block[127] = (byte)(bitCountLow);
      // The final block holds the marker, the zero fill and the big-endian 128-bit count. The
      // count covers message bits only, because padding bytes bypass HashCore.
      ProcessBlock();
    }

    // 80 64-bit constants, table SHA2 standard.
    public static ulong[] RoundConstants =
      {
        0x428a2f98d728ae22,0x7137449123ef65cd,0xb5c0fbcfec4d3b2f,0xe9b5dba58189dbbc,
        0x3956c25bf348b538,0x59f111f1b605d019,0x923f82a4af194f9b,0xab1c5ed5da6d8118,
        0xd807aa98a3030242,0x12835b0145706fbe,0x243185be4ee4b28c,0x550c7dc3d5ffb4e2,
        0x72be5d74f27b896f,0x80deb1fe3b1696b1,0x9bdc06a725c71235,0xc19bf174cf692694,
        0xe49b69c19ef14ad2,0xefbe4786384f25e3,0x0fc19dc68b8cd5b5,0x240ca1cc77ac9c65,
        0x2de92c6f592b0275,0x4a7484aa6ea6e483,0x5cb0a9dcbd41fbd4,0x76f988da831153b5,
        0x983e5152ee66dfab,0xa831c66d2db43210,0xb00327c898fb213f,0xbf597fc7beef0ee4,
        0xc6e00bf33da88fc2,0xd5a79147930aa725,0x06ca6351e003826f,0x142929670a0e6e70,
        0x27b70a8546d22ffc,0x2e1b21385c26c926,0x4d2c6dfc5ac42aed,0x53380d139d95b3df,
        0x650a73548baf63de,0x766a0abb3c77b2a8,0x81c2c92e47edaee6,0x92722c851482353b,
        0xa2bfe8a14cf10364,0xa81a664bbc423001,0xc24b8b70d0f89791,0xc76c51a30654be30,
        0xd192e819d6ef5218,0xd69906245565a910,0xf40e35855771202a,0x106aa07032bbd1b8,
        0x19a4c116b8d2d0c8,0x1e376c085141ab53,0x2748774cdf8eeb99,0x34b0bcb5e19b48a8,
        0x391c0cb3c5c95a63,0x4ed8aa4ae3418acb,0x5b9cca4f7763e373,0x682e6ff3d6b2b8a3,
        0x748f82ee5defb2fc,0x78a5636f43172f60,0x84c87814a1f0ab72,0x8cc702081a6439ec,
        0x90befffa23631e28,0xa4506cebde82bde9,0xbef9a3f7b2c67915,0xc67178f2e372532b,
        0xca273eceea26619c,0xd186b8c721c0c207,0xeada7dd6cde0eb1e,0xf57d4f7fee6ed178,
        0x06f067aa72176fba,0x0a637dc5a2c898a6,0x113f9804bef90dae,0x1b710b35131c471b,
        0x28db77f523047d84,0x32caab7b40c72493,0x3c9ebe0a15c9bebc,0x431d67c49c100d4c,
        0x4cc5d4becb3e42b6,0x597f299cfc657e2a,0x5fcb6fab3ad6faec,0x6c44198c4a475817
      };
      }
}
