/*
 * Base output stream that feeds written bytes through a DeflateEngine into a ZipSinkStream. Format
 * wrappers override the virtual WriteHeader and WriteTrailer hooks. The header is written lazily
 * on the first Write, or on Close if nothing was written, so an empty stream still gets one. Close
 * then finishes the compressed blocks and adds the trailer.
 */
using System;
using System.IO;
using Support;

namespace Asn1Codec {
internal class CompressedOutputStream : StreamAdapter {
  protected internal DeflateEngine engine;
  protected internal IConnectionBuffer outputSinkWrapper;
  protected internal bool headerWritten;
  /// <summary>
  /// Constructors set this to false. Once Close sets it back to true, Write and Flush throw.
  /// </summary>
  internal bool isClosed = true;
  public CompressedOutputStream ()
  {
    // Leaves the engine and sink null, so a subclass using this constructor must assign both
    // before any write, as GzipOutputStream does.
    outputSinkWrapper = null;
    engine = null;
    isClosed = false;
  }

  public CompressedOutputStream ( StreamAdapter stream )
  {
    outputSinkWrapper = new ZipSinkStream ( stream, null );
    engine = new DeflateEngine ( outputSinkWrapper );
    headerWritten = false;
    isClosed = false;
  }

  internal void SetLeaveOpen ( bool value )
  {
    if ( outputSinkWrapper != null )
    {
      outputSinkWrapper.SetBlocking ( value );
    }
  }

  internal void SetLevel ( int level )
  {
    engine.SetCompressionLevel ( level );
  }

  protected internal virtual void WriteHeader ()
  {
  }

  protected internal virtual void WriteTrailer ()
  {
  }

  public override void WriteByte ( int value )
  {
    byte[] single = new byte[1];
    single [ 0 ] = ( byte ) value;
    Write ( single, 0, 1 );
  }

  public override void Write ( byte[] data )
  {
    Write ( data, 0, data.Length );
  }

  public override void Write ( byte[] data, int offset, int count )
  {
    if ( isClosed )
    {
      throw new IOException ( "Output stream was already closed." );
    }
    if ( offset < 0 || offset + count > data.Length )
    {
      throw new Exception ( "Array index out of bounds." );
    }
    if ( !headerWritten )
    {
      WriteHeader ();
      headerWritten = true;
    }
    engine.WriteInput ( data, offset, count );
  }

  public override void Close ()
  {
    if ( isClosed )
    {
      // Close is idempotent: a second call does nothing.
      return;
    }
    if ( !headerWritten )
    {
      WriteHeader ();
    }
    // Order matters here: the remaining compressed blocks must reach the sink before the trailer
    // that follows them.
    engine.FinishBlocks ();
    WriteTrailer ();
    outputSinkWrapper.Rewind ();
    outputSinkWrapper.Truncate ();
    isClosed = true;
  }

  public override void Flush ()
  {
    if ( isClosed )
    {
      throw new IOException ( "Output stream was already closed." );
    }
    // Pushes pending compressed data out without closing, so writes may continue afterwards.
    engine.FlushAll ();
    outputSinkWrapper.Rewind ();
  }

  protected internal void WriteUInt16 ( int value )
  {
    engine.WriteInt16 ( value );
  }

  protected internal void WriteUInt32 ( int value )
  {
    engine.WriteInt32 ( value );
  }

  protected internal void WriteUInt64 ( int value )
  {
    engine.WriteInt64 ( value );
  }
}
}
