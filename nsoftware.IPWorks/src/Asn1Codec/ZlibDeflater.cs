/*
 * Wraps LzCompressor output in a zlib-style stream: a two-byte header, compressed data, then the
 * Adler32Checksum bytes over all input. CompressRange writes the header once and feeds input in
 * chunks of at most 1000 bytes, draining encoded bytes through a shared 4096-byte buffer. Finish
 * flushes pending data, ends the stream and appends the checksum, so it comes after all
 * CompressRange calls.
 */
namespace Asn1Codec {

using System;
using System.IO;

internal class ZlibDeflater
{
  public ZlibDeflater()
  {
    buffer = new Byte[4096];
    encoder = new LzCompressor();
  }

  public void SetLevel(Int32 level)
  {
    if (encoder is LzCompressor)
      ((LzCompressor)encoder).SetCompressionLevel(level);
  }

  private Int32 DrainEncoder(ByteBuffer output)
  {
    Int32 written = encoder.Encode(buffer, 0, buffer.Length);
    if (written > 0)
      output.Append(buffer, 0, written);
    return written;
  }

  public Byte[] Compress(Byte[] data)
  {
    return CompressRange(data, 0, data.Length);
  }

  public Byte[] CompressRange(Byte[] data, Int32 offset, Int32 count)
  {
    ByteBuffer output = new ByteBuffer();
    if (!headerWritten) { WriteHeader(output); headerWritten = true; }
    // The checksum covers the whole range before chunking, so the trailer reflects every byte
    // passed in.
    checksum.Update(data, offset, count);
    while (count > 0)
    {
      Int32 chunk = count < 1000 ? count : 1000;
      encoder.SetInputRange(data, offset, chunk);
      while (!encoder.IsInputConsumed())
      {
        // Zero output while input remains means the encoder is stuck, so it throws instead of
        // looping forever.
        if (DrainEncoder(output) <= 0 && !encoder.IsInputConsumed())
          throw new IOException("Failed to deflate input.");
      }
      offset += chunk;
      count -= chunk;
    }
    return output.ToArray();
  }

  public virtual Byte[] Finish()
  {
    ByteBuffer output = new ByteBuffer();
    if (!headerWritten) WriteHeader(output);
    output.Append(FlushOutput());

    encoder.BeginStream();
    // Drain until the encoder reports the final block done; each pass empties at most one buffer.
    while (!encoder.IsFinishComplete())
      DrainEncoder(output);
    WriteTrailer(output);
    return output.ToArray();
  }

  public virtual Byte[] FlushOutput()
  {
    ByteBuffer output = new ByteBuffer();
    encoder.BeginFlush();
    while(!encoder.IsIdleAndEmpty())
    {
      if (DrainEncoder(output) <= 0 && !encoder.IsIdleAndEmpty())
        throw new MailException(199, "Unable to deflate all input.");
    }
    Int32 written = encoder.FlushWithEndMarker(buffer, 0, buffer.Length);
    output.Append(buffer, 0, written);
    return output.ToArray();
  }

  private void WriteHeader(ByteBuffer output)
  {
    output.Append(ZlibHeader, 0, 2);
  }

	private void WriteTrailer(ByteBuffer output)
	{
    Byte[] sum = checksum.GetBytes();
    output.Append(sum, 0, sum.Length);
  }

  private Byte[] buffer;
  private EncoderBase encoder;
  private Boolean headerWritten;
  private Adler32Checksum checksum = new Adler32Checksum();
  private static Byte[] ZlibHeader = new Byte[]{120, 156};
}

}
