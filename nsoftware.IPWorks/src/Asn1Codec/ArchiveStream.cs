using System.IO;
using Support;

namespace Asn1Codec
{
	/// <summary>
	/// Random-access reader over an archive: a file (through FileStreamOpener), a byte array or a
	/// caller's stream. Seeking in a caller's stream needs a seekable stream.
	/// </summary>
	internal class ArchiveStream
	{
		private FileStreamOpener file;
		private Stream stream;

		public ArchiveStream(FileStreamOpener file)
		{
			this.file = file;
		}

		public ArchiveStream(string path, string mode)
			: this(new FileStreamOpener(path, mode))
		{
		}

		public ArchiveStream(FilePath path, string mode)
			: this(path.GetPath(), mode)
		{
		}

		public ArchiveStream(byte[] data)
		{
			stream = new MemoryStream(data, false);
		}

		public ArchiveStream(StreamAdapter source)
		{
			stream = source.BaseStream;
		}

		/// <summary>
		/// The file underneath, or null when the archive is in memory or in a caller's stream.
		/// </summary>
		public FileStreamOpener GetFileStream()
		{
			return file;
		}

		/// <summary>
		/// True when the archive is a file.
		/// </summary>
		public bool IsFile()
		{
			return file != null;
		}

		public long Length
		{
			get { return file != null ? file.GetLength() : stream.Length; }
		}

		public long GetPosition()
		{
			return file != null ? file.GetPosition() : stream.Position;
		}

		public void Seek(long position)
		{
			if (file != null)
			{
				file.Seek(position);
			}
			else
			{
				stream.Seek(position, SeekOrigin.Begin);
			}
		}

		/// <summary>
		/// The next byte, or -1 at the end.
		/// </summary>
		public int ReadByte()
		{
			return file != null ? file.ReadByte() : stream.ReadByte();
		}

		/// <summary>
		/// The next byte; the end of the archive is an error here.
		/// </summary>
		public byte ReadRequiredByte()
		{
			int value = ReadByte();
			if (value < 0)
			{
				throw new EndOfStreamException("Unexpected end of the archive.");
			}
			return (byte) value;
		}

		/// <summary>
		/// Reads up to count bytes; -1 at the end.
		/// </summary>
		public int Read(byte[] buffer, int offset, int count)
		{
			if (file != null)
			{
				return file.Read(buffer, offset, count);
			}
			if (count == 0)
			{
				return 0;
			}
			int read = stream.Read(buffer, offset, count);
			return read > 0 ? read : -1;
		}

		/// <summary>
		/// Reads count bytes, fewer only at the end of the archive, and returns how many it read.
		/// </summary>
		public int ReadFully(byte[] buffer, int offset, int count)
		{
			int total = 0;
			while (total < count)
			{
				int read = Read(buffer, offset + total, count - total);
				if (read <= 0)
				{
					break;
				}
				total += read;
			}
			return total;
		}

		/// <summary>
		/// Moves count bytes forward.
		/// </summary>
		public void Skip(int count)
		{
			Seek(GetPosition() + count);
		}

		public void Close()
		{
			if (file != null)
			{
				file.Close();
			}
			else if (stream != null)
			{
				stream.Dispose();
			}
		}
	}
}
