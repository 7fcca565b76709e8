using System.IO;
using SharpCompress.Compressors.PPMd;

namespace Asn1Codec
{
	/// <summary>
	/// The PPMd variant I model of zip method 98, with the model order and the memory size in MB
	/// that the 16-bit header holds. The coding itself is SharpCompress's PpmdStream. Decoding
	/// reads the compressed bytes from a BitInput into a SlidingWindow; encoding reads an
	/// encoder's input and writes to its BitOutputBuffer.
	/// </summary>
	internal class PpmdModel
	{
		private const int StatusMore = 0;
		private const int StatusFinished = 1;
		private const int StatusNeedsInput = 2;

		// The range decoder reads a few bytes ahead per symbol, so decoding only goes on while
		// this many compressed bytes are buffered, until the input is complete.
		private const int ReadAhead = 64;

		private readonly int order;
		private readonly int memorySize;
		private long expectedInput;
		private bool inputComplete;
		private MemoryStream compressed = new MemoryStream();
		private PpmdStream coder;
		private MemoryStream encoded;
		private bool finished;

		public PpmdModel(int order, int memorySize)
		{
			this.order = order;
			this.memorySize = memorySize;
		}

		private PpmdProperties Properties()
		{
			return new PpmdProperties(memorySize << 20, order);
		}

		/// <summary>
		/// Sets up the model. inputLength is the number of compressed bytes that follow the header
		/// when decoding (0 or less when not known).
		/// </summary>
		public bool Allocate(long inputLength)
		{
			if (memorySize < 1 || memorySize > 256 || order < 2 || order > 16)
			{
				return false;
			}
			expectedInput = inputLength;
			return true;
		}

		/// <summary>
		/// Called when the input has ended: what is buffered is all there is.
		/// </summary>
		public void Restart(int state)
		{
			inputComplete = true;
		}

		/// <summary>
		/// Decodes what the buffered input allows into output. Returns 1 when the end of the data
		/// is reached, 2 when more input is needed and 0 when output is waiting to be read.
		/// </summary>
		public int Decode(BitInput input, SlidingWindow output)
		{
			if (finished)
			{
				return StatusFinished;
			}
			byte[] more = input.TakeRemaining(int.MaxValue);
			long position = compressed.Position;
			compressed.Seek(0, SeekOrigin.End);
			compressed.Write(more, 0, more.Length);
			compressed.Position = position;
			if (expectedInput > 0 && compressed.Length >= expectedInput)
			{
				inputComplete = true;
			}
			if (coder == null)
			{
				if (!inputComplete && compressed.Length < ReadAhead)
				{
					return StatusNeedsInput;
				}
				coder = new PpmdStream(Properties(), compressed, false);
			}
			bool produced = false;
			while (output.GetFreeSpace() > 0)
			{
				if (!inputComplete && compressed.Length - compressed.Position < ReadAhead)
				{
					return produced ? StatusMore : StatusNeedsInput;
				}
				int value = coder.ReadByte();
				if (value < 0)
				{
					finished = true;
					return StatusFinished;
				}
				output.PutByte(value);
				produced = true;
			}
			return StatusMore;
		}

		/// <summary>
		/// Encodes what source holds and moves the coded bytes to writer. An empty source (made
		/// without an encoder) ends the data: the end marker is written and 1 returned.
		/// </summary>
		public int EncodeFrom(EncoderInput source, BitOutputBuffer writer)
		{
			if (coder == null)
			{
				encoded = new MemoryStream();
				coder = new PpmdStream(Properties(), encoded, true);
			}
			int status = StatusMore;
			if (source.IsEnd)
			{
				coder.Dispose();
				status = StatusFinished;
			}
			else
			{
				int value;
				while ((value = source.Next()) >= 0)
				{
					coder.WriteByte((byte) value);
				}
			}
			byte[] bytes = encoded.ToArray();
			encoded.SetLength(0);
			for (int i = 0; i < bytes.Length; i++)
			{
				writer.WriteBits(bytes[i], 8);
			}
			return status;
		}

		/// <summary>
		/// The bytes an encoder has been given to compress; made without an encoder, the end of
		/// the data.
		/// </summary>
		internal class EncoderInput
		{
			private readonly EncoderBase encoder;

			public EncoderInput()
			{
			}

			public EncoderInput(EncoderBase encoder)
			{
				this.encoder = encoder;
			}

			public bool IsEnd
			{
				get { return encoder == null; }
			}

			public int Next()
			{
				if (encoder == null || encoder.inputPos >= encoder.inputEnd)
				{
					return -1;
				}
				return encoder.inputData[encoder.inputPos++] & 255;
			}
		}
	}
}
