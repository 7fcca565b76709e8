/*
 * Collects written bytes in memory and hands them to the session as its data payload on Close.
 * With append set, the buffer is first seeded with the payload the session already holds, so new
 * writes follow it. After Close, the other members throw IOException.
 */
using System.IO;

namespace Asn1Codec
{
  using Support;

  internal class MemoryFileStream : StreamAdapter
  {
    private FtpSession session;
    private MemoryBuffer buffer;

    public MemoryFileStream(FtpSession owner, bool append)
      : base()
    {
      this.session = owner;
      this.buffer = new MemoryBuffer();
      if (append)
      {
        byte[] existing = owner.GetDataPayload();
        if (existing != null && existing.Length != 0)
        {
          buffer.Write(existing, 0, existing.Length);
        }
      }
    }

    public override void WriteByte(int value)
    {
      this.Write(new byte[] { (byte)(value & 0xff) }, 0, 1);
    }

    public override void Write(byte[] data, int offset, int count)
    {
      if (buffer == null)
      {
        throw new IOException("The stream is closed.");
      }
      buffer.Write(data, offset, count);
    }

    public override void Close()
    {
      if (buffer != null)
      {
        buffer.Flush();
        // The session's payload is replaced only here, so nothing written reaches the session
        // before Close.
        session.SetDataPayload(buffer.ToArray());
        buffer.Close();
        buffer = null;
      }
    }

    public long GetLength()
    {
      if (buffer == null)
      {
        throw new IOException("The file is closed.");
      }
      return buffer.GetLength();
    }

    public void SetLength(long value)
    {
      if (buffer == null)
      {
        throw new IOException("The file is closed.");
      }
      throw new IOException("It is not supported for the stream.");
    }

    public long GetPosition()
    {
      if (buffer == null)
      {
        throw new IOException("The file is closed.");
      }
      // Writes always go to the end of the buffer, so the position equals the length.
      return buffer.GetLength();
    }

    public bool IsClosed()
    {
      if (buffer == null)
      {
        return true;
      }
      return false;
    }
  }
}
