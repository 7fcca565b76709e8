/*
 * Pumps input through an EncoderBase and drains the encoder's output through a 4096-byte scratch
 * chunk. Each output byte is optionally XORed with a keystream from cipher, and the result is
 * written to an IConnectionBuffer sink. WriteInput, FlushAll and FinishBlocks each put the encoder
 * into the matching mode and loop until its done test holds. The Write helpers emit little-endian
 * integers for format headers and trailers.
 */
using System.IO;
using Support;
using Asn1Codec;

namespace Asn1Codec {
internal class DeflateEngine {
  protected internal CryptoKeys cipher;
  private byte[] chunk;
  protected internal EncoderBase codec;
  protected internal IConnectionBuffer outputSink;
  public DeflateEngine ( IConnectionBuffer sink, EncoderBase encoder )
  {
    outputSink = sink;
    chunk = new byte[4096];
    codec = encoder;
  }

  /// <summary>
  /// The one-argument form uses an LzCompressor, which is the only codec SetCompressionLevel
  /// affects.
  /// </summary>
  public DeflateEngine ( IConnectionBuffer sink ) : this ( sink, new LzCompressor () )
  {
  }

  public IConnectionBuffer GetSink ()
  {
    return outputSink;
  }

  public void SetCompressionLevel ( int level )
  {
    if ( codec is LzCompressor )
    {
      ( ( LzCompressor ) codec ).SetCompressionLevel ( level );
    }
  }

  private int EncodeChunk ()
  {
    int count = codec.Encode ( chunk, 0, chunk.Length );
    ApplyCipherAndWrite ( chunk, count );
    return count;
  }

  public void ApplyCipherAndWrite ( byte[] data, int length )
  {
    if ( cipher != null )
    {
      // Each byte is XORed with the next key byte, and the keys are then updated with the original
      // plaintext byte before it is overwritten. Swapping these steps would change every later key
      // byte.
      for ( int i = 0; i < length; i++ )
      {
        byte encrypted = ( byte ) ( data [ i ] ^ cipher.NextKeyByte () );
        cipher.UpdateKeys ( data [ i ] );
        data [ i ] = encrypted;
      }
    }
    if ( length > 0 )
    {
      outputSink.WriteSegment ( data, 0, length );
    }
  }

  public virtual void WriteInput ( byte[] data, int offset, int length )
  {
    while ( length > 0 )
    {
      // Input is fed at most 1000 bytes at a time, so 2500 bytes go in as 1000, 1000 and 500.
      int count = length < 1000 ? length : 1000;
      codec.SetInputRange ( data, offset, count );
      while ( !codec.IsInputConsumed () )
      {
        // An Encode call that yields no bytes while input remains would otherwise loop forever, so
        // it is reported as a failure.
        if ( EncodeChunk () <= 0 && !codec.IsInputConsumed () )
        {
          throw new IOException ( "Failed to deflate input." );
        }
      }
      offset += count;
      length -= count;
    }
  }

  public virtual void FinishBlocks ()
  {
    codec.BeginStream ();
    while ( !codec.IsFinishComplete () )
    {
      EncodeChunk ();
    }
    outputSink.Rewind ();
  }

  public virtual void FlushAll ()
  {
    codec.BeginFlush ();
    while ( !codec.IsIdleAndEmpty () )
    {
      if ( EncodeChunk () <= 0 && !codec.IsIdleAndEmpty () )
      {
        throw new MailException ( 199, "Unable to deflate all input." );
      }
    }
    int count = codec.FlushWithEndMarker ( chunk, 0, chunk.Length );
    if ( count > 0 )
    {
      outputSink.WriteSegment ( chunk, 0, count );
    }
    outputSink.Rewind ();
  }

  public virtual void CloseSink ()
  {
    outputSink.Truncate ();
  }

  protected internal void WriteInt16 ( int value )
  {
    // Bytes go out low byte first: WriteInt32(0x12345678) emits 0x78, 0x56, 0x34, 0x12.
    outputSink.SetMaxSize ( ( byte ) value );
    outputSink.SetMaxSize ( ( byte ) ( value >> 8 ) );
  }

  protected internal void WriteInt32 ( int value )
  {
    WriteInt16 ( value );
    WriteInt16 ( value >> 16 );
  }

  protected internal void WriteInt64 ( long value )
  {
    WriteInt32 ( ( int ) value );
    WriteInt32 ( ( int ) ( value >> 32 ) );
  }

}
}
