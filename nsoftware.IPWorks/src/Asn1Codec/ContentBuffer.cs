using System.Collections.Generic;
using System.IO;

namespace Asn1Codec
{
	/// <summary>
	/// A request body made of several streams read one after the other (the post data, then the
	/// upload stream).
	/// </summary>
	internal class ContentBuffer : Stream
	{
		private readonly List<Stream> parts = new List<Stream>();
		private int current;

		/// <summary>
		/// Adds a stream to read after the ones already added.
		/// </summary>
		public void AddPart(Stream part)
		{
			parts.Add(part);
		}

		public override int Read(byte[] buffer, int offset, int count)
		{
			while (current < parts.Count)
			{
				int read = parts[current].Read(buffer, offset, count);
				if (read > 0)
				{
					return read;
				}
				current++;
			}
			return 0;
		}

		public override bool CanRead
		{
			get { return true; }
		}

		public override bool CanSeek
		{
			get { return false; }
		}

		public override bool CanWrite
		{
			get { return false; }
		}

		public override long Length
		{
			get
			{
				long length = 0;
				foreach (Stream part in parts)
				{
					length += part.Length;
				}
				return length;
			}
		}

		public override long Position
		{
			get { throw new System.NotSupportedException(); }
			set { throw new System.NotSupportedException(); }
		}

		public override void Flush()
		{
		}

		public override long Seek(long offset, SeekOrigin origin)
		{
			throw new System.NotSupportedException();
		}

		public override void SetLength(long value)
		{
			throw new System.NotSupportedException();
		}

		public override void Write(byte[] buffer, int offset, int count)
		{
			throw new System.NotSupportedException();
		}
	}
}
