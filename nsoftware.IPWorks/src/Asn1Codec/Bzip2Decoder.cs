using System.IO;
using ICSharpCode.SharpZipLib.BZip2;

namespace Asn1Codec
{
	/// <summary>
	/// Decoder of bzip2 data (zip method 12), SharpZipLib's BZip2InputStream. It reads the
	/// input it was given first, then pulls the rest straight from the source of the stream it
	/// is attached to.
	/// </summary>
	internal class Bzip2Decoder : DecoderBase
	{
		private DecoderStream owner;
		private BZip2InputStream decoder;
		private readonly byte[] chunk = new byte[4096];

		public void AttachStream(DecoderStream stream)
		{
			owner = stream;
		}

		protected internal override bool DecodeBlock()
		{
			if (State == StateFinished)
			{
				return false;
			}
			if (decoder == null)
			{
				decoder = new BZip2InputStream(new SourceStream(this));
				decoder.IsStreamOwner = false;
			}
			int count = Output.GetFreeSpace() < chunk.Length ? Output.GetFreeSpace() : chunk.Length;
			if (count == 0)
			{
				return false;
			}
			int read;
			try
			{
				read = decoder.Read(chunk, 0, count);
			}
			catch (BZip2Exception ex)
			{
				throw new MailException(ex, 101, "Error decoding compressed data.");
			}
			if (read <= 0)
			{
				State = StateFinished;
				return false;
			}
			for (int i = 0; i < read; i++)
			{
				Output.PutByte(chunk[i]);
			}
			return true;
		}

		/// <summary>
		/// The compressed bytes: the given input, then the attached stream's source.
		/// </summary>
		private sealed class SourceStream : Stream
		{
			private readonly Bzip2Decoder decoder;

			public SourceStream(Bzip2Decoder decoder)
			{
				this.decoder = decoder;
			}

			public override int Read(byte[] buffer, int offset, int count)
			{
				if (decoder.Input.GetAvailableBytes() > 0)
				{
					return decoder.Input.CopyBytes(buffer, offset, count);
				}
				if (decoder.owner == null || count == 0)
				{
					return 0;
				}
				int read = decoder.owner.UnderlyingStream.Read(buffer, offset, count);
				if (read > 0)
				{
					decoder.owner.BytesConsumed += read;
				}
				return read > 0 ? read : 0;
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
}
