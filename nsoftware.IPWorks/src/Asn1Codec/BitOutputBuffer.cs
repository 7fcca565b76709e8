/*
 * Packs variable-width bit fields into a byte array, least significant bit first, and hands the
 * bytes back through ReadBytes. The array doubles when it runs short. WriteBits spills two bytes
 * whenever 16 or more bits are pending, and AlignToByte pads any remaining bits out to whole
 * bytes. ReadBytes rewinds both indices once everything written has been read, so the same array
 * is reused.
 */
using System;
using Support;
using Asn1Codec;

namespace Asn1Codec {
internal class BitOutputBuffer {
	public const int BufferSize = 33048 + 20;
  protected internal byte[] outputBytes;
  internal int readIndex;
  internal int writeIndex;
  internal int bitAccumulator;
  internal int bitCount;
  internal int growThreshold;
  public BitOutputBuffer ()
  {
    outputBytes = new byte[BufferSize];
    // Leaves 20 bytes of headroom. WriteBits grows the array only once writeIndex passes this
    // mark, so its two unchecked byte stores stay inside the array.
    growThreshold = outputBytes.Length - 20;
  }

  public void ResetBuffer ()
  {
    readIndex = writeIndex = bitCount = bitAccumulator = 0;
  }

  public void GrowBuffer ()
  {
    byte[] larger = new byte[outputBytes.Length * 2];
    ArrayUtil.Copy ( outputBytes, 0, larger, 0, outputBytes.Length );
    outputBytes = larger;
    growThreshold = outputBytes.Length - 20;
  }

  public void AlignToByte ()
  {
    if ( writeIndex == outputBytes.Length )
    {
      GrowBuffer ();
    }
    if ( bitCount > 0 )
    {
      outputBytes[ writeIndex++] = ( byte ) bitAccumulator;
    }
    // More than 8 pending bits need a second byte: 12 bits yield two bytes and 3 bits yield one.
    if ( bitCount > 8 )
    {
      outputBytes[ writeIndex++] = ( byte ) ( bitAccumulator >> 8 );
    }
    bitAccumulator = bitCount = 0;
  }

  public void WriteBits ( int value, int count )
  {
    // Example: after WriteBits(5, 3), a call to WriteBits(0x1FFF, 13) makes the accumulator 0xFFFD
    // with 16 bits, so bytes 0xFD and then 0xFF are stored and 0 bits remain.
    bitAccumulator |= value << bitCount;
    bitCount += count;
    if ( bitCount >= 16 )
    {
      if ( writeIndex > growThreshold )
      {
        GrowBuffer ();
      }
      outputBytes[ writeIndex++] = ( byte ) bitAccumulator;
      outputBytes[ writeIndex++] = ( byte ) ( bitAccumulator >> 8 );
      bitAccumulator >>= 16;
      bitCount -= 16;
    }
  }

  public bool IsEmpty ()
  {
    return writeIndex == 0;
  }

  public int ReadBytes ( byte[] buffer, int offset, int length )
  {
    // At most one complete byte still held in the accumulator is moved out first, so a reader sees
    // it. Fewer than 8 bits stay behind until AlignToByte.
    if ( bitCount >= 8 )
    {
      outputBytes[ writeIndex++] = ( byte ) bitAccumulator;
      bitAccumulator >>= 8;
      bitCount -= 8;
    }
    length = Math.Min ( length, writeIndex - readIndex );
    ArrayUtil.Copy ( outputBytes, readIndex, buffer, offset, length );
    readIndex += length;
    if ( readIndex == writeIndex )
    {
      writeIndex = readIndex = 0;
    }
    return length;
  }
}
}
