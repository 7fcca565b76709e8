/*
 * Drives stored, deflate or gzip compression and decompression, either by wrapping a caller's
 * Stream or by processing one byte array at a time through SetInput. For chunked work,
 * CompressBuffer pushes input through an encoder into an in-memory buffer, and DecompressBuffer
 * strips the format header, queues the rest and pulls decoded bytes out. Both pass results to
 * EmitCompressed or EmitDecompressed, which feed an optional sink and, during the AndFinish calls,
 * the collected buffer. MethodId and leaveOpen must be set before the first chunk, because
 * encoders and decoders are built lazily and kept until ResetState.
 */
using System;
using System.IO;
using Support;
using Asn1Codec;

namespace Asn1Codec {
internal class CodecStream : ScriptedSession {
	/// <summary>
	/// Method codes compared against MethodId when choosing encoders, decoders and header skippers.
	/// </summary>
	public static int MethodStored = 0;
	public static int MethodDeflate = 1;
	public static int MethodGzip = 2;
  public int MethodId;
  private byte[] input;
  private IBufferSink sink;
  private MemoryBuffer memoryBuffer;
  private StreamAdapter compressStream;
  private ByteQueueStream inputQueue;
  private DecoderStream decoder;
  private bool collecting;
  private StreamDecoder headerSkipper;
  private bool leaveOpen;
  private String charset = "";
  private ByteBuffer collected = new ByteBuffer ();
  private int level = 4;
  public CodecStream ( Object target, Object owner ) : base ( owner )
  {
    // Any other target leaves sink null, so results are reachable only through GetCollectedBytes.
    if ( target is IBufferSink )
    {
      sink = ( IBufferSink ) target;
    }
  }

  public int GetLevel ()
  {
    return level;
  }

  public void SetLevel ( int value )
  {
    level = value;
  }

  public bool GetLeaveOpen ()
  {
    return leaveOpen;
  }

  public void SetLeaveOpen ( bool value )
  {
    leaveOpen = value;
  }

  public int GetMethod ()
  {
    return MethodId;
  }

  public void SetMethod ( int value )
  {
    MethodId = value;
  }

  /// <summary>
  /// Returns null for a MethodId other than the three method codes. An IOException while building
  /// the decoder is rethrown as MailException.
  /// </summary>
  private DecoderStream CreateDecoder ( Stream stream )
  {
    try
    {
      DecoderStream result = null;
      if ( MethodId == MethodGzip )
      {
        result = new GzipInputStream ( StreamAdapter.FromStream ( stream ) );
      }
      else if ( MethodId == MethodDeflate )
      {
        result = new ZlibInflaterStream ( StreamAdapter.FromStream ( stream ), false );
        ( ( ZlibInflaterStream ) result ).SetHeaderRead ( true );
      }
      else if ( MethodId == MethodStored )
      {
        result = new DecoderStream ( StreamAdapter.FromStream ( stream ) );
      }
      if ( result != null )
      {
        // The decoder closes the wrapped stream only when leaveOpen is false.
        result.SetCloseUnderlying ( !leaveOpen );
      }
      return result;
    }
    catch ( IOException ex )
    {
      throw new MailException ( ex );
    }
  }

  public Stream WrapForRead ( Stream stream )
  {
    StreamAdapter adapter = new StreamAdapter ( stream );
    DecoderStream decoderStream = CreateDecoder ( StreamAdapter.ToStream ( adapter ) );
    // An IOException while reading the header is ignored, and the wrapper is still returned.
    if ( decoderStream is GzipInputStream )
    {
      try
      {
        ( ( GzipInputStream ) decoderStream ).ReadHeader ( charset );
      }
      catch ( IOException )
      {
      }
    }
    else if ( decoderStream is ZlibInflaterStream )
    {
      try
      {
        ( ( ZlibInflaterStream ) decoderStream ).ReadZlibHeader ();
      }
      catch ( IOException )
      {
      }
    }
    return new ReadOnlyStreamWrapper ( decoderStream );
  }

  private StreamAdapter CreateEncoder ( Stream stream )
  {
    CompressedOutputStream output = null;
    if ( MethodId == MethodGzip )
    {
      output = new GzipOutputStream ( StreamAdapter.FromStream ( stream ) );
    }
    else if ( MethodId == MethodDeflate )
    {
      output = new ZlibCompressStream ( StreamAdapter.FromStream ( stream ) );
    }
    else if ( MethodId == MethodStored )
    {
      output = new CompressedOutputStream ( StreamAdapter.FromStream ( stream ) );
    }
    if ( output != null )
    {
      // Both settings are applied only when a known method produced an encoder.
      output.SetLeaveOpen ( leaveOpen );
      output.SetLevel ( level );
    }
    return StreamAdapter.FromStream ( new ReadableStreamWrapper ( output ) );
  }

  public Stream WrapForWrite ( Stream stream )
  {
    return StreamAdapter.ToStream ( CreateEncoder ( stream ) );
  }

  public void CompressBuffer ( bool finish )
  {
    try
    {
      // The encoder and its backing memory buffer are created on the first call and reused by
      // later calls until a finishing call drops them.
      if ( compressStream == null )
      {
        if ( memoryBuffer == null )
        {
          memoryBuffer = new MemoryBuffer ();
        }
        compressStream = CreateEncoder ( StreamAdapter.ToStream ( memoryBuffer ) );
      }
      if ( input != null && input.Length != 0 )
      {
        compressStream.Write ( input, 0, input.Length );
        input = null;
      }
      // Closing before the buffer is read lets bytes written by Close, such as a trailer, be
      // emitted in this same call.
      if ( finish )
      {
        compressStream.Flush ();
        compressStream.Close ();
        compressStream = null;
      }
      // Each call emits whatever the encoder has produced so far. When finish is false, Discard is
      // called on the buffer, which is kept for the next call.
      byte[] output = memoryBuffer.ToArray ();
      EmitCompressed ( output );
      if ( finish )
      {
        memoryBuffer = null;
      }
      else
      {
        memoryBuffer.Discard ();
      }
    }
    catch ( IOException ex )
    {
      throw new MailException ( ex );
    }
  }

  public void DecompressBuffer ()
  {
    try
    {
      if ( inputQueue == null )
      {
        inputQueue = new ByteQueueStream ();
      }
      // Gzip input gets a GzipHeaderDecoder and deflate input a two-byte StoredBlockDecoder.
      // Stored input gets a plain StreamDecoder, which is done from the start because its pending
      // count is zero.
      if ( headerSkipper == null )
      {
        if ( MethodGzip == MethodId )
        {
          headerSkipper = new GzipHeaderDecoder ();
        }
        else if ( MethodDeflate == MethodId )
        {
          headerSkipper = new StoredBlockDecoder ();
        }
        else
        {
          headerSkipper = new StreamDecoder ();
        }
      }
      // While the header is incomplete, each input chunk goes to the skipper and the call returns
      // with nothing decoded. The chunk that completes the header passes its remaining bytes on to
      // the queue.
      if ( !headerSkipper.IsDone () )
      {
        int consumed = headerSkipper.Process ( input, 0, input.Length );
        if ( headerSkipper.IsDone () )
        {
          inputQueue.WriteRange ( input, consumed, input.Length );
          input = null;
        }
        else
        {
          input = null;
          return;
        }
      }
      if ( input != null && input.Length != 0 )
      {
        inputQueue.WriteAll ( input );
        input = null;
      }
      // The decoder is built once over inputQueue, and later chunks keep arriving in that queue
      // behind it.
      if ( decoder == null )
      {
        decoder = CreateDecoder ( inputQueue );
        decoder.SetAllowEmptyRead ( true );
        decoder.SetEndOfInput ( true );
      }
      byte[] buffer = new byte[_tZB];
      // Reads continue while the decoder reports available data, and stop early on a zero or
      // negative read.
      while ( decoder.Available () > 0 )
      {
        int read = decoder.Read ( buffer, 0, buffer.Length );
        if ( read <= 0 )
        {
          break;
        }
        EmitDecompressed ( buffer, 0, read );
      }
      // Bytes read in this call are trimmed from the front of the queue.
      inputQueue.DiscardConsumed ();
    }
    catch ( IOException ex )
    {
      throw new MailException ( ex );
    }
  }

  public void ResetState ()
  {
    // Restores leaveOpen true, level 4 and the stored method. It then closes any live streams,
    // ignoring IOException, so the object can start a new operation.
    leaveOpen = true;
    level = 4;
    MethodId = 0;
    if ( compressStream != null )
    {
      try
      {
        compressStream.Close ();
      }
      catch ( IOException )
      {
      }
      compressStream = null;
    }
    if ( memoryBuffer != null )
    {
      try
      {
        memoryBuffer.Close ();
      }
      catch ( IOException )
      {
      }
      memoryBuffer = null;
    }
    if ( decoder != null )
    {
      try
      {
        decoder.Close ();
      }
      catch ( IOException )
      {
      }
      decoder = null;
    }
    if ( inputQueue != null )
    {
      try
      {
        inputQueue.Clear ();
      }
      catch ( IOException )
      {
      }
      inputQueue = null;
    }
    input = null;
    headerSkipper = null;
    collected.Clear ();
    collecting = false;
  }

  public void SetInput ( byte[] data )
  {
    input = data;
  }

  public byte[] GetInput ()
  {
    return input;
  }

  private void EmitCompressed ( byte[] data )
  {
    if ( data != null && data.Length != 0 )
    {
      // Compressed output goes to the collected buffer while an AndFinish call is running, and to
      // the sink, if any, through WriteBuffer.
      if ( collecting )
      {
        collected.Append ( data );
      }
      if ( sink != null )
      {
        sink.WriteBuffer ( data );
      }
    }
  }

  private void EmitDecompressed ( byte[] data, int offset, int length )
  {
    if ( data != null && data.Length != 0 && length > 0 )
    {
      // A copy is taken because DecompressBuffer reuses its read buffer for every Read. The sink
      // receives the copy through Append.
      byte[] chunk = new byte[length];
      ArrayUtil.Copy ( data, offset, chunk, 0, length );
      if ( collecting )
      {
        collected.Append ( chunk );
      }
      if ( sink != null )
      {
        sink.Append ( chunk );
      }
    }
  }

  public override void ReportProgress ( int code, String text )
  {
    if ( sink != null )
    {
      sink.SetText ( code, text );
    }
  }

  public byte[] GetCollectedBytes ()
  {
    return collected.ToArray ();
  }

  public void CompressAndFinish ()
  {
    try
    {
      // collected is cleared first so it holds only this call's output. The finally block turns
      // collecting off even when compression throws.
      collecting = true;
      collected.Clear ();
      CompressBuffer ( true );
    }
    finally
    {
      collecting = false;
    }
  }

  public void DecompressAndFinish ()
  {
    try
    {
      // Same pattern as CompressAndFinish, applied to the bytes decoded in this call.
      collecting = true;
      collected.Clear ();
      DecompressBuffer ();
    }
    finally
    {
      collecting = false;
    }
  }
}
}
