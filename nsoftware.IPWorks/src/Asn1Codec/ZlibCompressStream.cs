/*
 * Emits a fixed two-byte header through WriteHeader, passes data through the base stream while
 * keeping a running checksum of every byte given to Write, and appends that checksum's bytes
 * through WriteTrailer.
 */
namespace Asn1Codec {
using System;

using Support;

internal class ZlibCompressStream : CompressedOutputStream
{
  public ZlibCompressStream(StreamAdapter sink) : base(sink)
  {}

  public ZlibCompressStream(StreamAdapter sink, Boolean leaveOpen) : base(sink)
  { SetLeaveOpen(leaveOpen); }

  /// <summary>
  /// The checksum is taken over the caller's uncompressed bytes, not the compressed output.
  /// </summary>
  public override void Write(Byte[] data, Int32 offset, Int32 count)
  {
    base.Write(data, offset, count);
    checksum.Update(data, offset, count);
  }

  protected internal override void WriteHeader()
  {
    outputSinkWrapper.WriteSegment(ZlibHeader, 0, 2);
  }

  protected internal override void WriteTrailer()
  {
    // The checksum only reflects bytes written so far, so the trailer belongs after the last
    // Write.
    Byte[] sum = checksum.GetBytes();
    outputSinkWrapper.WriteSegment(sum, 0, sum.Length);
  }

  private static Byte[] ZlibHeader = new Byte[]{120, 156};
  private Adler32Checksum checksum = new Adler32Checksum();
}

}
