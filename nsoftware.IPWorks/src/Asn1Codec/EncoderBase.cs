/*
 * Shared state for the encoders. It holds an input window set by SetInputRange and read one byte
 * at a time, a BitOutputBuffer for produced bits, and a mode. Callers switch the mode with
 * BeginStream or BeginFlush, and subclasses advance it in Encode. IsInputConsumed,
 * IsFinishComplete and IsIdleAndEmpty all also require the bit buffer to be empty.
 */
using Support;
using Asn1Codec;

namespace Asn1Codec {
internal abstract class EncoderBase {
  internal const int ModeIdle = 0;
  internal const int ModeInit = 1;
  internal const int ModeFinish = 2;
  internal const int ModeFlush = 3;
  internal const int SixteenBitMask = 65535;
  internal const int EndMarker = 257;
  public const int ProcessChunkLimit = 1000;
  internal byte[] outputBuffer;
  protected internal int primaryIndex;
  protected internal int secondaryIndex;
  protected internal byte[] inputData;
  protected internal int inputPos;
  protected internal int inputEnd;
  protected internal long totalBytes;
  protected internal BitOutputBuffer bitWriter;
  protected internal int mode;
  internal static short EmptySentinel = -1;
  public abstract int Encode ( byte[] p0, int p1, int p2 );

  public virtual void ResetEncoder ()
  {
    mode = 0;
    totalBytes = 0L;
    bitWriter.ResetBuffer ();
    primaryIndex = secondaryIndex = 1;
  }

  public long GetTotalBytes ()
  {
    return totalBytes;
  }

  public bool IsInputConsumed ()
  {
    // Input counts as consumed only when the window is exhausted and the bit buffer holds no
    // unread bytes.
    return inputPos == inputEnd && bitWriter.IsEmpty ();
  }

  public bool IsFinishComplete ()
  {
    return mode == ModeFinish && bitWriter.IsEmpty ();
  }

  public bool IsIdleAndEmpty ()
  {
    return mode == ModeIdle && bitWriter.IsEmpty ();
  }

  public int DrainOutput ( byte[] buffer, int offset, int length )
  {
    int read = bitWriter.ReadBytes ( buffer, offset, length );
    totalBytes += read;
    return read;
  }

  public int FlushWithEndMarker ( byte[] buffer, int offset, int length )
  {
    // When bits are pending, appends an empty stored block as in deflate: three zero header bits,
    // byte alignment, then LEN 0 and its complement 0xFFFF. This leaves the output byte-aligned.
    if ( bitWriter.bitCount > 0 )
    {
      bitWriter.WriteBits ( 0, 3 );
      bitWriter.AlignToByte ();
      bitWriter.WriteBits ( 0, 16 );
      bitWriter.WriteBits ( SixteenBitMask, 16 );
    }
    return bitWriter.ReadBytes ( buffer, offset, length );
  }

  public void SetInput ( byte[] data )
  {
    SetInputRange ( data, 0, data.Length );
  }

  public void SetInputRange ( byte[] data, int offset, int length )
  {
    // Keeps a reference to the caller's array rather than a copy, so that array must not change
    // until the window is consumed.
    inputData = data;
    inputPos = offset;
    inputEnd = offset + length;
  }

  public void BeginStream ()
  {
    mode = ModeInit;
  }

  public void BeginFlush ()
  {
    mode = ModeFlush;
  }

  protected internal int ReadInputByte ()
  {
    if ( inputPos == inputEnd )
    {
      return -1;
    }
    return inputData [ inputPos++ ] & 255;
  }

}
}
