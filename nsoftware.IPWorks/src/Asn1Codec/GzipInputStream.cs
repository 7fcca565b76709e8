/*
 * Reads gzip data. ReadHeader checks the fixed gzip header, records the modification time, file
 * name and comment, and skips the other optional fields. That leaves the stream at the compressed
 * data, which the DecoderStream base then inflates. At end of stream, the eight-byte trailer is
 * read and compared against the running checksum. ReadTrailerSize can fetch the uncompressed size
 * from the end of a seekable source beforehand.
 */
using System;
using System.IO;
using Support;
using Asn1Codec;

namespace Asn1Codec {
internal class GzipInputStream : DecoderStream {
  private String comment = "";
  private String fileName = "";
  private long expectedSize = -1L;
  private static int TrailerSize = 8;
  private int modificationTime;
  private StreamAdapter sourceStream;
  private const int BufferSize = 4096;
  private long skipCount;
  internal String GetComment ()
  {
    return comment;
  }

  internal String GetFileName ()
  {
    return fileName;
  }

  internal long GetLastModifiedMillis ()
  {
    // Widened to long before multiplying so large second counts do not overflow int.
    return ( ( long ) modificationTime ) * 1000;
  }

  private static CountingStream WrapCounting ( StreamAdapter stream, int size )
  {
    // An existing CountingStream is reused rather than wrapped a second time.
    if ( ! ( stream is CountingStream ) )
    {
      return new CountingStream ( stream, size );
    }
    return ( CountingStream ) stream;
  }

  public GzipInputStream ( StreamAdapter stream ) : base ( WrapCounting ( stream, BufferSize ), new DecoderBase (), BufferSize )
  {
    // The unwrapped stream is kept for ReadTrailerSize, which seeks on its BaseStream.
    sourceStream = stream;
    SetCloseUnderlying ( true );
  }

  private String ReadZeroTerminatedString ( String charset )
  {
    int value;
    ByteBuffer bytes = new ByteBuffer ();
    int count = 0;
    // Stops at a zero byte or at end of input. Bytes are collected raw and decoded afterwards.
    while ( ( value = UnderlyingStream.ReadByte () ) > 0 && count++ < 500 )
    {
      bytes.Append ( ( byte ) ( value & 255 ) );
    }
    // Adds the bytes read, plus one for the terminator or end marker that stopped the loop.
    BytesConsumed += count + ( value > 0 ? 0 : 1 );
    if ( value == -1 || count == 500 )
    {
      throw new MailException ( 102, "File name unreadable." );
    }
    // Decodes as UTF-8 when no charset is given, otherwise with the named charset.
    if ( CodecUtilities.IsNullOrEmpty ( charset ) )
    {
      return CodecUtilities.DecodeUtf8Bytes ( bytes.ToArray () );
    }
    return CodecUtilities.DecodeBytesCharsetChecked ( bytes.ToArray (), charset );
  }

  public bool HasAvailable ()
  {
    try
    {
      return UnderlyingStream.Available () > 0;
    }
    catch ( IOException )
    {
      return false;
    }
  }

  private void SkipRemaining ()
  {
    UnderlyingStream.Skip ( skipCount );
  }

  internal long GetExpectedSize ()
  {
    return expectedSize;
  }

  /// <summary>
  /// Needs a seekable source: the uncompressed size (mod 2^32) is the last 4 trailer bytes, read
  /// from the end, and the position is then restored. Failures leave the size at -1.
  /// </summary>
  public void ReadTrailerSize ()
  {
    try
    {
      long position = sourceStream.BaseStream.Position;
      sourceStream.BaseStream.Seek ( -4L, SeekOrigin.End );
      byte[] trailer = new byte[4];
      sourceStream.Read ( trailer, 0, 4 );
      expectedSize = ConvertLittleEndian ( trailer, 0, 4 ) & 0xffffffffL;
      sourceStream.BaseStream.Seek ( position, SeekOrigin.Begin );
    }
    catch ( Exception )
    {
    }
  }

  public void ReadHeader ( String charset )
  {
    // Magic bytes 31 and 139 and method 8 are required, and any reserved flag bit (mask 224) is
    // rejected.
    if ( UnderlyingStream.ReadByte () != 31 )
    {
      throw new MailException ( 102, "The GZIP header is invalid." );
    }
    if ( UnderlyingStream.ReadByte () != 139 )
    {
      throw new MailException ( 102, "The GZIP header is invalid." );
    }
    if ( UnderlyingStream.ReadByte () != 8 )
    {
      throw new MailException ( 102, "The GZIP header is invalid." );
    }
    int flags = UnderlyingStream.ReadByte ();
    if ( ( flags & 224 ) != 0 )
    {
      throw new MailException ( 102, "The GZIP header is invalid." );
    }
    // Covers the three checked bytes and the flag byte.
    BytesConsumed += 4;
    modificationTime = ReadLittleEndianInt32 ();
    // ReadHeaderMarker is called once for each header byte that is skipped: extra flags and OS
    // here, then each extra-field byte and the two header-CRC bytes below.
    ReadHeaderMarker ();
    ReadHeaderMarker ();
    if ( ( flags & 4 ) != 0 )
    {
      int low = UnderlyingStream.ReadByte ();
      BytesConsumed++;
      if ( low == -1 )
      {
        throw new MailException ( 102, "The GZIP header is invalid." );
      }
      byte lowByte = ( byte ) ( low & 255 );
      int high = UnderlyingStream.ReadByte ();
      BytesConsumed++;
      if ( high == -1 )
      {
        throw new MailException ( 102, "The GZIP header is invalid." );
      }
      int highByte = ( byte ) ( high & 255 );
      // The array is used only for its length: bytes 0x10 and 0x01 mean 272 bytes are skipped.
      byte[] extra = new byte[lowByte + ( highByte << 8 )];
      for ( int i = 0; i < extra.Length; i++ )
      {
        ReadHeaderMarker ();
      }
    }
    if ( ( flags & 8 ) != 0 )
    {
      fileName = ReadZeroTerminatedString ( charset );
    }
    if ( ( flags & 16 ) != 0 )
    {
      comment = ReadZeroTerminatedString ( charset );
    }
    if ( ( flags & 2 ) != 0 )
    {
      ReadHeaderMarker ();
      ReadHeaderMarker ();
    }
    // A fresh checksum is started so it covers only the data after the header.
    Checksum = new ByteBuffer2 ();
  }

  public void PushBackInput ()
  {
    // Bytes held by the decoder buffer are returned to the counting stream and removed from
    // BytesConsumed. A new empty buffer replaces the old one, so the next read starts from those
    // bytes again.
    byte[] pending = Buffer._MhB ();
    ( ( CountingStream ) UnderlyingStream ).Unread ( pending, 0, pending.Length );
    BytesConsumed -= pending.Length;
    Buffer = new DecoderBase ();
  }

  protected internal override void OnEndOfStream ()
  {
    byte[] trailer = ReadFooter ( TrailerSize );
    // The first four trailer bytes, read as an unsigned little-endian value, are compared with
    // Checksum.GetLength(). A mismatch raises error 127.
    long crc = ConvertLittleEndian ( trailer, 0, 4 ) & 0xffffffffL;
    ConvertLittleEndian ( trailer, 4, 4 );
    if ( crc != Checksum.GetLength () )
    {
      throw new MailException ( 127, "The CRC-32 checksum is incorrect." );
    }
  }

  public override void Close ()
  {
    if ( Closed )
    {
      return;
    }
    // A nonzero ExpectedCrc is checked against the running checksum before the stream is closed.
    if ( ExpectedCrc != 0 && Checksum != null && ( long ) ( ( uint ) ExpectedCrc ) != Checksum.GetLength () )
    {
      throw new MailException ( 127, "The CRC checksum is incorrect." );
    }
    if ( CloseUnderlying )
    {
      UnderlyingStream.Close ();
    }
    Closed = true;
  }
}
}
