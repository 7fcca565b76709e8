using System;
using System.IO;

namespace Support
{
	/// <summary>
	/// Byte stream with read and write calls in the style the codecs use: Read returns -1 at the
	/// end of the data. A subclass overrides the calls it serves; the others are built on them.
	/// An adapter made by FromStream hands every call on to the wrapped .NET stream. ToStream gives
	/// a .NET view (0 at the end) for .NET readers.
	/// </summary>
	internal class StreamAdapter : Stream
	{
		private Stream inner;
		private bool inDefaultRead;
		private bool inDefaultWrite;

		public StreamAdapter()
		{
		}

		protected StreamAdapter(Stream inner)
		{
			this.inner = inner;
		}

		/// <summary>
		/// The wrapped .NET stream, or this adapter when it wraps none.
		/// </summary>
		public Stream BaseStream
		{
			get { return inner ?? this; }
		}

		public static StreamAdapter FromStream(Stream stream)
		{
			if (stream == null)
			{
				return null;
			}
			return stream as StreamAdapter ?? new StreamAdapter(stream);
		}

		public long GetLength()
		{
			return Length;
		}

		public bool IsSeekable()
		{
			return CanSeek;
		}

		public int AvailableBytes()
		{
			return Available();
		}

		public static Stream ToStream(StreamAdapter stream)
		{
			if (stream == null)
			{
				return null;
			}
			return new NetStreamView(stream);
		}

		public override bool CanRead
		{
			get { return inner == null || inner.CanRead; }
		}

		public override bool CanWrite
		{
			get { return inner == null || inner.CanWrite; }
		}

		public override bool CanSeek
		{
			get { return inner != null && inner.CanSeek; }
		}

		public override long Length
		{
			get
			{
				if (inner == null)
				{
					throw new NotSupportedException("The stream has no length.");
				}
				return inner.Length;
			}
		}

		public override long Position
		{
			get
			{
				if (inner == null)
				{
					throw new NotSupportedException("The stream has no position.");
				}
				return inner.Position;
			}
			set
			{
				if (inner == null)
				{
					throw new NotSupportedException("The stream cannot seek.");
				}
				inner.Position = value;
			}
		}

		public override long Seek(long offset, SeekOrigin origin)
		{
			if (inner == null)
			{
				throw new NotSupportedException("The stream cannot seek.");
			}
			return inner.Seek(offset, origin);
		}

		/// <summary>
		/// Moves by offset bytes from the current position (back when negative) and returns the
		/// new position.
		/// </summary>
		public virtual long Seek(long offset)
		{
			return Seek(offset, SeekOrigin.Current);
		}

		public override void SetLength(long value)
		{
			if (inner == null)
			{
				throw new NotSupportedException("The stream has no length.");
			}
			inner.SetLength(value);
		}

		/// <summary>
		/// The number of bytes that can be read without blocking, as far as known.
		/// </summary>
		public virtual int Available()
		{
			if (inner != null && inner.CanSeek)
			{
				return (int) Math.Min(int.MaxValue, Math.Max(0, inner.Length - inner.Position));
			}
			return 0;
		}

		public override int ReadByte()
		{
			if (inner != null)
			{
				return inner.ReadByte();
			}
			if (inDefaultRead)
			{
				return -1;
			}
			inDefaultRead = true;
			try
			{
				byte[] single = new byte[1];
				return Read(single, 0, 1) > 0 ? single[0] : -1;
			}
			finally
			{
				inDefaultRead = false;
			}
		}

		public virtual int Read(byte[] buffer)
		{
			return Read(buffer, 0, buffer.Length);
		}

		public virtual int ReadBytes(byte[] buffer)
		{
			return Read(buffer);
		}

		public override int Read(byte[] buffer, int offset, int count)
		{
			return ReadRange(buffer, offset, count);
		}

		/// <summary>
		/// Reads up to count bytes; -1 when the stream has ended.
		/// </summary>
		public virtual int ReadRange(byte[] buffer, int offset, int count)
		{
			if (count == 0)
			{
				return 0;
			}
			if (inner != null)
			{
				int read = inner.Read(buffer, offset, count);
				return read > 0 ? read : -1;
			}
			int total = 0;
			while (total < count)
			{
				int b = ReadByte();
				if (b < 0)
				{
					break;
				}
				buffer[offset + total++] = (byte) b;
				if (Available() <= 0)
				{
					break;
				}
			}
			return total > 0 ? total : -1;
		}

		public int ReadBlock(byte[] buffer, int offset, int count)
		{
			return Read(buffer, offset, count);
		}

		public int ReadBytes(byte[] buffer, int offset, int count)
		{
			return Read(buffer, offset, count);
		}

		/// <summary>
		/// Skips up to count bytes and returns how many were skipped.
		/// </summary>
		public virtual long Skip(long count)
		{
			byte[] scratch = new byte[4096];
			long skipped = 0;
			while (skipped < count)
			{
				int read = Read(scratch, 0, (int) Math.Min(scratch.Length, count - skipped));
				if (read <= 0)
				{
					break;
				}
				skipped += read;
			}
			return skipped;
		}

		public virtual void WriteByte(int value)
		{
			if (inner != null)
			{
				inner.WriteByte((byte) value);
				return;
			}
			if (inDefaultWrite)
			{
				throw new NotSupportedException("The stream cannot be written.");
			}
			inDefaultWrite = true;
			try
			{
				Write(new byte[] { (byte) value }, 0, 1);
			}
			finally
			{
				inDefaultWrite = false;
			}
		}

		public override void WriteByte(byte value)
		{
			WriteByte((int) value);
		}

		public virtual void Write(byte[] buffer)
		{
			Write(buffer, 0, buffer.Length);
		}

		public virtual void WriteBytes(byte[] buffer)
		{
			Write(buffer, 0, buffer.Length);
		}

		public override void Write(byte[] buffer, int offset, int count)
		{
			WriteBytes(buffer, offset, count);
		}

		public virtual void WriteBytes(byte[] buffer, int offset, int count)
		{
			if (inner != null)
			{
				inner.Write(buffer, offset, count);
				return;
			}
			for (int i = 0; i < count; i++)
			{
				WriteByte((int) buffer[offset + i]);
			}
		}

		public void WriteBlock(byte[] buffer, int offset, int count)
		{
			Write(buffer, offset, count);
		}

		public void WriteRange(byte[] buffer, int offset, int count)
		{
			Write(buffer, offset, count);
		}

		public void WriteAll(byte[] buffer)
		{
			Write(buffer);
		}

		public void PutByte(byte value)
		{
			WriteByte(value);
		}

		/// <summary>
		/// Tells a writer how many bytes follow; plain streams ignore it.
		/// </summary>
		public virtual void SetCount(int value)
		{
		}

		public override void Flush()
		{
			if (inner != null)
			{
				inner.Flush();
			}
		}

		public override void Close()
		{
			if (inner != null)
			{
				inner.Close();
			}
			base.Close();
		}

		public void CloseAdapter()
		{
			Close();
		}

		/// <summary>
		/// A .NET stream over an adapter: the end of the data reads as 0.
		/// </summary>
		private sealed class NetStreamView : Stream
		{
			private readonly StreamAdapter source;

			internal NetStreamView(StreamAdapter source)
			{
				this.source = source;
			}

			public override bool CanRead
			{
				get { return source.CanRead; }
			}

			public override bool CanSeek
			{
				get { return source.CanSeek; }
			}

			public override bool CanWrite
			{
				get { return source.CanWrite; }
			}

			public override long Length
			{
				get { return source.Length; }
			}

			public override long Position
			{
				get { return source.Position; }
				set { source.Position = value; }
			}

			public override int Read(byte[] buffer, int offset, int count)
			{
				int read = source.Read(buffer, offset, count);
				return read > 0 ? read : 0;
			}

			public override void Write(byte[] buffer, int offset, int count)
			{
				source.Write(buffer, offset, count);
			}

			public override long Seek(long offset, SeekOrigin origin)
			{
				return source.Seek(offset, origin);
			}

			public override void SetLength(long value)
			{
				source.SetLength(value);
			}

			public override void Flush()
			{
				source.Flush();
			}

			public override void Close()
			{
				source.Close();
				base.Close();
			}
		}
	}
}

/// <summary>
/// Lets callers write stream.CanSeek() beside the CanSeek property.
/// </summary>
internal static class StreamAdapterExtensions
{
	public static bool CanSeek(this Support.StreamAdapter stream)
	{
		return stream.CanSeek;
	}
}
