/*
 * Writes a gzip member. WriteHeader emits the magic, method, flags, modification time and the
 * optional zero-terminated name and comment before the first compressed byte. Every Write also
 * feeds its data into crc and a byte count. When the base Close runs, WriteTrailer appends both as
 * 32-bit little-endian values.
 */
using System;
using Support;

namespace Asn1Codec {
internal class GzipOutputStream : CompressedOutputStream {

  private static byte[] Magic = new byte[] { ( byte ) 31, ( byte ) 139 };
  internal long bytesWritten;
  internal long modificationTimeSeconds;
  private String comment = "";
  private String fileName = "";
  private String charset = "";
  private ByteBuffer2 crc = new ByteBuffer2 ();
  internal void SetModificationTimeMillis ( long millis )
  {
    modificationTimeSeconds = millis / 1000;
  }

  public void SetComment ( String value )
  {
    comment = value;
  }

  public String GetComment ()
  {
    return comment;
  }

  public void SetFileName ( String value )
  {
    fileName = value;
  }

  public String GetFileName ()
  {
    return fileName;
  }

  /// <summary>
  /// The implicit base constructor runs first and marks the stream open. The sink and engine it
  /// left null are set here, and the handler is passed to the sink.
  /// </summary>
  internal GzipOutputStream ( StreamAdapter stream, String encoding, IArchiveComponent handler )
  {
    outputSinkWrapper = new ZipSinkStream ( stream, handler );
    engine = new DeflateEngine ( outputSinkWrapper );
    headerWritten = false;
    bytesWritten = 0L;
    charset = encoding;
  }

  public GzipOutputStream ( StreamAdapter stream ) : this ( stream, "", (IArchiveComponent) null )
  {
  }

  protected internal override void WriteHeader ()
  {
    outputSinkWrapper.WriteSegment ( Magic, 0, 2 );
    // After the magic, the bytes follow the gzip header layout: method 8, the flag byte, four time
    // bytes, extra flags 0 and OS 255.
    outputSinkWrapper.SetMaxSize ( 8 );
    int flags = 0;
    if ( comment.Length > 0 )
    {
      flags |= 16;
    }
    if ( fileName.Length > 0 )
    {
      flags |= 8;
    }
    outputSinkWrapper.SetMaxSize ( flags );
    // A zero time means none was set, so the current time is used.
    if ( modificationTimeSeconds == 0L )
    {
      SetModificationTimeMillis ( DateTimeConverter.FromDateTimeTicks ( DateTime.Now.Ticks ) );
    }
    WriteUInt32 ( ( int ) ( modificationTimeSeconds & 0xffffffffL ) );
    outputSinkWrapper.SetMaxSize ( 0 );
    outputSinkWrapper.SetMaxSize ( 255 );
    if ( fileName.Length > 0 )
    {
      // Name, then comment, each encoded with charset or UTF-8 and ended by a zero byte, matching
      // the flag bits set above.
      byte[] nameBytes = CodecUtilities.IsNullOrEmpty ( charset ) ? CodecUtilities.EncodeUtf8Bytes ( fileName ) : CodecUtilities.EncodeWithCharset ( fileName, charset );
      outputSinkWrapper.WriteSegment ( nameBytes, 0, nameBytes.Length );
      outputSinkWrapper.SetMaxSize ( 0 );
    }
    if ( comment.Length > 0 )
    {
      byte[] commentBytes = CodecUtilities.IsNullOrEmpty ( charset ) ? CodecUtilities.EncodeUtf8Bytes ( comment ) : CodecUtilities.EncodeWithCharset ( comment, charset );
      outputSinkWrapper.WriteSegment ( commentBytes, 0, commentBytes.Length );
      outputSinkWrapper.SetMaxSize ( 0 );
    }
  }

  public override void Write ( byte[] data, int offset, int count )
  {
    // The base call runs first, so a closed stream or a bad range throws before crc and
    // bytesWritten change.
    base.Write ( data, offset, count );
    crc._cY ( data, offset, count );
    bytesWritten += count;
  }

  protected internal override void WriteTrailer ()
  {
    WriteUInt32 ( ( int ) ( crc.GetLength () & 0xffffffffL ) );
    // The size is stored modulo 2^32, so 5,000,000,000 bytes are written as 705,032,704.
    WriteUInt32 ( ( int ) ( bytesWritten & 0xffffffffL ) );
  }
}
}
