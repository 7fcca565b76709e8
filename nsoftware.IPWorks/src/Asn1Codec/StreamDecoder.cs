/*
 * Base class for header skippers. Process collects incoming bytes in the accumulator and calls
 * Emit each time pendingCount bytes are available, letting a subclass set the next count. A count
 * of zero means done. Process returns how many input bytes it took.
 */
using Support;
using Asn1Codec;

namespace Asn1Codec {
internal class StreamDecoder {

  private int pendingCount;
  private int consumedOffset;
  private TextBuilder2 accumulator = new TextBuilder2 ();
  public StreamDecoder ()
  {
    Reset ();
  }

  public bool IsDone ()
  {
    return ( pendingCount == 0 );
  }

  public void Reset ()
  {
    accumulator._77c ();
    pendingCount = 0;
    consumedOffset = 0;
  }

  public int GetPending ()
  {
    return pendingCount;
  }

  public void SetPending ( int count )
  {
    pendingCount = count;
  }

  public int Process ( byte[] data, int offset, int length )
  {
    int position = offset;
    byte[] chunk = new byte[length];
    System.Array.Copy ( data, offset, chunk, 0, length );
    accumulator._YDC ( chunk, length );
    while ( pendingCount > 0 && length > 0 )
    {
      int available = accumulator._fPc () - consumedOffset;
      if ( pendingCount <= available )
      {
        // Example: with _fPc() at 10, consumedOffset 4, pendingCount 3 and length 6, available is
        // 6 and used is 6 + 3 + 4 - 10 = 3.
        int used = length + pendingCount + consumedOffset - accumulator._fPc ();
        position += used;
        length -= used;
        int count = pendingCount;

        Emit ( accumulator._sBB (), consumedOffset, count );
        consumedOffset += count;
      }
      else
      {
        position += length;
        length = 0;
        break;
      }
    }
    return position - offset;
  }

  public virtual void Emit ( byte[] data, int offset, int length )
  {
  }

}
}
