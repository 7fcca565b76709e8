/*
 * Writes to a local file through FileStreamOpener, and the constructor decides how existing
 * content is treated. A missing file is created. An existing file is deleted and recreated unless
 * append is set, and in append mode writing starts at the current end. Once Close clears the
 * handle, the other members throw IOException.
 */
using System;
using System.IO;

namespace Asn1Codec
{
  using Support;

  internal class LocalFileStream : StreamAdapter
  {
    private FileStreamOpener file;

    public LocalFileStream(String localFile, bool append)
      : base()
    {
      FilePath path = new FilePath(localFile);
      if (!path.Exists())
      { //Not exist
        // Creation and deletion report failure by return value, which is turned into an
        // IOException here.
        if (!path.CreateNewFile())
        {
          throw new IOException("Failed to create file.");
        }
        else
        {
          file = new FileStreamOpener(localFile, "rw");
          return;
        }
      }
      if (!append)
      {
        if (!path.Delete())
        {
          throw new IOException("Failed to delete old file.");
        }
        if (!path.CreateNewFile())
        {
          throw new IOException("Failed to create file.");
        }
        file = new FileStreamOpener(localFile, "rw");
        return;
      }
      file = new FileStreamOpener(localFile, "rw");
      // In append mode the position is moved to the current end of the file, so new data follows
      // the existing bytes.
      file.Seek(file.GetLength());
    }

    public override void WriteByte(int value)
    {
      // Only the low 8 bits are kept: a value of 0x1FF writes 0xFF.
      this.Write(new byte[] { (byte)(value & 0xff) }, 0, 1);
    }

    public override void Write(byte[] buffer, int offset, int count)
    {
      if (file == null)
      {
        throw new IOException("The file is closed.");
      }
      file.Write(buffer, offset, count);
    }

    public override void Close()
    {
      if (file != null)
      {
        file.Close();
        file = null;
      }
    }

    public long GetLength()
    {
      if (file == null)
      {
        throw new IOException("The file is closed.");
      }
      return file.GetLength();
    }

    public void SetLength(long value)
    {
      if (file == null)
      {
        throw new IOException("The file is closed.");
      }
      file.SetLength(value);
    }

    public long GetPosition()
    {
      if (file == null)
      {
        throw new IOException("The file is closed.");
      }
      return file.Position;
    }

    public bool IsClosed()
    {
      if (file == null)
      {
        return true;
      }
      return false;
    }
  }
}
