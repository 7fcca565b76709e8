/*
 * Byte source over a growable in-memory queue. Writers append, ReadByte walks an index that starts
 * at -1, and DiscardConsumed trims what has been read so the queue does not keep growing.
 */
using Support;
using Asn1Codec;

namespace Asn1Codec {
internal class ByteQueueStream : ByteSourceBase {

  private ByteBuffer queue = new ByteBuffer ();
  private int readIndex = -1;
  public ByteQueueStream () : base ()
  {
  }

  public void WriteAll ( byte[] data )
  {
    queue.Append ( data );
  }

  public void WriteRange ( byte[] data, int offset, int length )
  {
    queue.Append ( data, offset, length );
  }

  public void DiscardConsumed ()
  {
    if ( readIndex >= 0 && queue.GetLength () > 0 )
    {
      queue.RemoveRange ( 0, readIndex );
      readIndex = -1;
    }
  }

  public override int ReadByte ()
  {
    // Running past the end clears the whole queue and resets the index, so later writes start a
    // fresh queue.
    if ( ++readIndex >= 0 && readIndex < queue.GetLength () )
    {
      return queue._hYA ( readIndex ) & 255;
    }
    readIndex = -1;
    queue.Clear ();
    return -1;
  }

  public override int Available ()
  {
    if ( readIndex < 0 )
    {
      return queue.GetLength ();
    }
    // Example: with 10 queued bytes and readIndex 2 (three bytes read), 7 remain.
    return queue.GetLength () - readIndex - 1;
  }

  public void Clear ()
  {
    queue.Clear ();
    readIndex = -1;
  }

}
}
