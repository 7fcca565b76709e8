using System.IO;
using ICSharpCode.SharpZipLib.BZip2;

namespace Asn1Codec
{
	/// <summary>
	/// Block-sorting (bzip2) compressor, SharpZipLib's BZip2OutputStream with a block size of
	/// 1 to 9 (times 100 KB). The compressed bytes go to the sink, or to output when there is no
	/// sink, in pieces of up to bufferSize bytes.
	/// </summary>
	internal class BlockEncoder
	{
		private readonly BZip2OutputStream encoder;

		public BlockEncoder(Stream output, int blockSize, IArchiveComponent sink, int bufferSize)
		{
			Stream target = sink != null ? new SinkStream(sink) : output;
			encoder = new BZip2OutputStream(new BufferedStream(target, bufferSize > 0 ? bufferSize : 4096), blockSize < 1 ? 1 : blockSize > 9 ? 9 : blockSize);
		}

		/// <summary>
		/// Adds one byte to the data.
		/// </summary>
		public void _tJc(int value)
		{
			encoder.WriteByte((byte) value);
		}

		/// <summary>
		/// Compresses the last block, writes the end of the stream and hands on the rest.
		/// </summary>
		public void _G7B()
		{
			encoder.Close();
		}

		private sealed class SinkStream : Stream
		{
			private readonly IArchiveComponent sink;

			public SinkStream(IArchiveComponent sink)
			{
				this.sink = sink;
			}

			public override void Write(byte[] buffer, int offset, int count)
			{
				sink.OnData(buffer, offset, count);
			}

			public override bool CanRead
			{
				get { return false; }
			}

			public override bool CanSeek
			{
				get { return false; }
			}

			public override bool CanWrite
			{
				get { return true; }
			}

			public override long Length
			{
				get { throw new System.NotSupportedException(); }
			}

			public override long Position
			{
				get { throw new System.NotSupportedException(); }
				set { throw new System.NotSupportedException(); }
			}

			public override void Flush()
			{
			}

			public override int Read(byte[] buffer, int offset, int count)
			{
				throw new System.NotSupportedException();
			}

			public override long Seek(long offset, SeekOrigin origin)
			{
				throw new System.NotSupportedException();
			}

			public override void SetLength(long value)
			{
				throw new System.NotSupportedException();
			}
		}
	}
}
