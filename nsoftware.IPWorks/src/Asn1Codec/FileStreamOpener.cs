using System.IO;
using System.Text;

namespace Asn1Codec
{
	/// <summary>
	/// A file opened for random access, in mode "r" (read), "w" or "rw" (read and write, created
	/// when missing, never truncated). Reads return -1 at the end of the file.
	/// </summary>
	internal class FileStreamOpener
	{
		private FileStream file;

		public FileStreamOpener(string path, string mode)
		{
			if (mode == "r")
			{
				file = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
			}
			else
			{
				file = new FileStream(path, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.Read);
			}
		}

		public FileStreamOpener(Support.FilePath path, string mode)
			: this(path.GetPath(), mode)
		{
		}

		public long Position
		{
			get { return file.Position; }
		}

		public long GetPosition()
		{
			return file.Position;
		}

		public long GetLength()
		{
			return file.Length;
		}

		public void SetLength(long value)
		{
			file.SetLength(value);
		}

		public void Seek(long position)
		{
			file.Seek(position, SeekOrigin.Begin);
		}

		public virtual int Read(byte[] buffer, int offset, int count)
		{
			if (count == 0)
			{
				return 0;
			}
			int read = file.Read(buffer, offset, count);
			return read > 0 ? read : -1;
		}

		public int _aQA(byte[] buffer, int offset, int count)
		{
			return Read(buffer, offset, count);
		}

		public int ReadByte()
		{
			return file.ReadByte();
		}

		/// <summary>
		/// Reads one line of single-byte text, without its CR, LF or CR LF; "" at the end of the
		/// file.
		/// </summary>
		public string _B1A()
		{
			StringBuilder line = new StringBuilder();
			int c;
			while ((c = file.ReadByte()) != -1)
			{
				if (c == '\n')
				{
					break;
				}
				if (c == '\r')
				{
					int next = file.ReadByte();
					if (next != '\n' && next != -1)
					{
						file.Seek(-1, SeekOrigin.Current);
					}
					break;
				}
				line.Append((char) c);
			}
			return line.ToString();
		}

		public void Write(byte[] buffer, int offset, int count)
		{
			file.Write(buffer, offset, count);
		}

		public void WriteBytes(byte[] buffer)
		{
			file.Write(buffer, 0, buffer.Length);
		}

		public void WriteByte(int value)
		{
			file.WriteByte((byte) value);
		}

		public void Close()
		{
			if (file != null)
			{
				file.Dispose();
				file = null;
			}
		}
	}
}
