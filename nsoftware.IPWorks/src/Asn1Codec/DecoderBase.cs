namespace Asn1Codec
{
	/// <summary>
	/// Decoder of a compressed stream that is fed input in pieces (SetInput) and read out in
	/// pieces (ReadOutput). The base decodes raw deflate (RFC 1951); subclasses for other methods
	/// override DecodeBlock and work on Input, Output and State the same way. DecodeBlock returns
	/// true while it makes progress and false when it needs more input, more room in Output, or
	/// has finished.
	/// </summary>
	internal class DecoderBase
	{
		protected internal const int StateBlockHeader = 0;
		protected internal const int StateFinished = 7;
		private const int StateStoredLength = 1;
		private const int StateStored = 2;
		private const int StateTableHeader = 3;
		private const int StateTableLengths = 4;
		private const int StateLiteral = 5;
		private const int StateLengthBits = 6;
		private const int StateDistance = 8;
		private const int StateDistanceBits = 9;

		private static readonly int[] LengthBase = { 3, 4, 5, 6, 7, 8, 9, 10, 11, 13, 15, 17, 19, 23, 27, 31, 35, 43, 51, 59, 67, 83, 99, 115, 131, 163, 195, 227, 258 };
		private static readonly int[] LengthExtra = { 0, 0, 0, 0, 0, 0, 0, 0, 1, 1, 1, 1, 2, 2, 2, 2, 3, 3, 3, 3, 4, 4, 4, 4, 5, 5, 5, 5, 0 };
		private static readonly int[] DistanceBase = { 1, 2, 3, 4, 5, 7, 9, 13, 17, 25, 33, 49, 65, 97, 129, 193, 257, 385, 513, 769, 1025, 1537, 2049, 3073, 4097, 6145, 8193, 12289, 16385, 24577, 32769, 49153 };
		private static readonly int[] DistanceExtra = { 0, 0, 0, 0, 1, 1, 2, 2, 3, 3, 4, 4, 5, 5, 6, 6, 7, 7, 8, 8, 9, 9, 10, 10, 11, 11, 12, 12, 13, 13, 14, 14 };
		private static readonly int[] CodeLengthOrder = { 16, 17, 18, 0, 8, 7, 9, 6, 10, 5, 11, 4, 12, 3, 13, 2, 14, 1, 15 };

		protected internal int State;
		protected internal BitInput Input = new BitInput();
		protected internal SlidingWindow Output;
		private readonly bool deflate64;
		private readonly int maxMatch;
		private bool endOfInput;
		private bool lastBlock;
		private int storedLeft;
		private Huffman literals;
		private Huffman distances;
		private int literalCount;
		private int distanceCount;
		private int codeLengthCount;
		private int[] codeLengths;
		private int lengthIndex;
		private Huffman lengthCodes;
		private int matchLength;
		private int symbol;
		private long totalOut;

		public DecoderBase()
			: this(false)
		{
		}

		/// <summary>
		/// Deflate64 has a 64 KB history, matches of up to 65538 bytes and two more distance
		/// codes.
		/// </summary>
		protected internal DecoderBase(bool deflate64)
		{
			this.deflate64 = deflate64;
			maxMatch = deflate64 ? 65538 : 258;
			Output = new SlidingWindow(deflate64 ? 131072 : 32768);
		}

		public void SetInput(byte[] buffer, int offset, int count)
		{
			Input.SetInput(buffer, offset, count);
		}

		/// <summary>
		/// The input has ended; a subclass may finish its work here.
		/// </summary>
		public virtual void SetResumeState()
		{
			endOfInput = true;
		}

		public bool NeedsInput()
		{
			return !endOfInput && State != StateFinished && Input.IsNeedingInput();
		}

		public bool IsFinished()
		{
			return State == StateFinished && Output.GetFilledBytes() == 0;
		}

		public long GetTotalOut()
		{
			return totalOut;
		}

		/// <summary>
		/// Decodes into buffer as much as the input allows, up to count bytes.
		/// </summary>
		public int ReadOutput(byte[] buffer, int offset, int count)
		{
			int total = 0;
			while (true)
			{
				if (Output.GetFilledBytes() > 0)
				{
					int n = Output.CopyOut(buffer, offset + total, count - total);
					total += n;
					totalOut += n;
				}
				if (total == count || !DecodeBlock() && Output.GetFilledBytes() == 0)
				{
					return total;
				}
			}
		}

		/// <summary>
		/// The decoded bytes waiting to be read, after decoding what the input allows.
		/// </summary>
		public int GetAvailable()
		{
			while (DecodeBlock())
			{
			}
			return Output.GetFilledBytes();
		}

		/// <summary>
		/// Takes up to count input bytes that follow the compressed data (such as a trailer).
		/// </summary>
		public byte[] TakeRemainingInput(int count)
		{
			return Input.TakeRemaining(count);
		}

		public byte[] _MhB()
		{
			return Input.TakeRemaining(int.MaxValue);
		}

		protected internal virtual bool DecodeBlock()
		{
			switch (State)
			{
				case StateBlockHeader:
					return DecodeHeader();
				case StateStoredLength:
					return DecodeStoredLength();
				case StateStored:
					return DecodeStored();
				case StateTableHeader:
				case StateTableLengths:
					return DecodeTables();
				case StateLiteral:
				case StateLengthBits:
				case StateDistance:
				case StateDistanceBits:
					return DecodeCodes();
				case StateFinished:
					return false;
				default:
					throw new MailException(101, "Invalid decoder state.");
			}
		}

		private bool DecodeHeader()
		{
			int header = Input.ReadBits(3);
			if (header < 0)
			{
				return false;
			}
			lastBlock = (header & 1) != 0;
			switch (header >> 1)
			{
				case 0:
					Input.SkipToByteBoundary();
					State = StateStoredLength;
					break;
				case 1:
					int[] fixedLengths = new int[288];
					for (int i = 0; i < 288; i++)
					{
						fixedLengths[i] = i < 144 ? 8 : i < 256 ? 9 : i < 280 ? 7 : 8;
					}
					int[] fixedDistances = new int[32];
					for (int i = 0; i < 32; i++)
					{
						fixedDistances[i] = 5;
					}
					literals = new Huffman(fixedLengths, 0, 288);
					distances = new Huffman(fixedDistances, 0, 32);
					State = StateLiteral;
					break;
				case 2:
					State = StateTableHeader;
					break;
				default:
					throw new MailException(101, "Invalid block type in compressed data.");
			}
			return true;
		}

		private bool DecodeStoredLength()
		{
			if (Input.GetAvailableBits() < 32)
			{
				return false;
			}
			int length = Input.ReadBits(16);
			int check = Input.ReadBits(16);
			if ((length ^ 0xffff) != check)
			{
				throw new MailException(101, "Invalid stored block length in compressed data.");
			}
			storedLeft = length;
			State = StateStored;
			return true;
		}

		private bool DecodeStored()
		{
			if (storedLeft > 0)
			{
				int copied = Output.ReadFrom(Input, storedLeft);
				storedLeft -= copied;
				if (storedLeft > 0)
				{
					return copied > 0;
				}
			}
			EndBlock();
			return true;
		}

		private void EndBlock()
		{
			State = lastBlock ? StateFinished : StateBlockHeader;
		}

		private bool DecodeTables()
		{
			if (State == StateTableHeader)
			{
				if (Input.GetAvailableBits() < 14)
				{
					return false;
				}
				literalCount = Input.ReadBits(5) + 257;
				distanceCount = Input.ReadBits(5) + 1;
				codeLengthCount = Input.ReadBits(4) + 4;
				codeLengths = new int[19 + literalCount + distanceCount];
				lengthIndex = 0;
				lengthCodes = null;
				State = StateTableLengths;
			}
			if (lengthCodes == null)
			{
				while (lengthIndex < codeLengthCount)
				{
					int bits = Input.ReadBits(3);
					if (bits < 0)
					{
						return false;
					}
					codeLengths[CodeLengthOrder[lengthIndex++]] = bits;
				}
				lengthCodes = new Huffman(codeLengths, 0, 19);
				lengthIndex = 0;
			}
			int total = literalCount + distanceCount;
			while (lengthIndex < total)
			{
				int code = lengthCodes.PeekSymbol(Input, out int codeBits);
				if (code < 0)
				{
					return false;
				}
				int repeat;
				int value;
				int extra = code == 16 ? 2 : code == 17 ? 3 : code == 18 ? 7 : 0;
				if (Input.GetAvailableBits() < codeBits + extra)
				{
					return false;
				}
				Input.DropBits(codeBits);
				if (code < 16)
				{
					repeat = 1;
					value = code;
				}
				else if (code == 16)
				{
					if (lengthIndex == 0)
					{
						throw new MailException(101, "Invalid code lengths in compressed data.");
					}
					value = codeLengths[19 + lengthIndex - 1];
					repeat = 3 + Input.ReadBits(2);
				}
				else
				{
					value = 0;
					repeat = code == 17 ? 3 + Input.ReadBits(3) : 11 + Input.ReadBits(7);
				}
				if (lengthIndex + repeat > total)
				{
					throw new MailException(101, "Invalid code lengths in compressed data.");
				}
				while (repeat-- > 0)
				{
					codeLengths[19 + lengthIndex++] = value;
				}
			}
			if (codeLengths[19 + 256] == 0)
			{
				throw new MailException(101, "Missing end-of-block code in compressed data.");
			}
			literals = new Huffman(codeLengths, 19, literalCount);
			distances = new Huffman(codeLengths, 19 + literalCount, distanceCount);
			State = StateLiteral;
			return true;
		}

		private bool DecodeCodes()
		{
			bool progress = false;
			while (true)
			{
				switch (State)
				{
					case StateLiteral:
						if (Output.GetFreeSpace() < maxMatch)
						{
							return progress;
						}
						symbol = literals.ReadSymbol(Input);
						if (symbol < 0)
						{
							return progress;
						}
						progress = true;
						if (symbol < 256)
						{
							Output.PutByte(symbol);
							break;
						}
						if (symbol == 256)
						{
							EndBlock();
							return true;
						}
						symbol -= 257;
						if (symbol >= 29)
						{
							throw new MailException(101, "Invalid length code in compressed data.");
						}
						State = StateLengthBits;
						goto case StateLengthBits;
					case StateLengthBits:
						int lengthBits = deflate64 && symbol == 28 ? 16 : LengthExtra[symbol];
						int lengthExtra = Input.ReadBits(lengthBits);
						if (lengthExtra < 0)
						{
							return progress;
						}
						matchLength = (deflate64 && symbol == 28 ? 3 : LengthBase[symbol]) + lengthExtra;
						State = StateDistance;
						goto case StateDistance;
					case StateDistance:
						symbol = distances.ReadSymbol(Input);
						if (symbol < 0)
						{
							return progress;
						}
						if (symbol >= (deflate64 ? 32 : 30))
						{
							throw new MailException(101, "Invalid distance code in compressed data.");
						}
						State = StateDistanceBits;
						goto case StateDistanceBits;
					case StateDistanceBits:
						int distanceExtra = Input.ReadBits(DistanceExtra[symbol]);
						if (distanceExtra < 0)
						{
							return progress;
						}
						Output.CopyMatch(matchLength, DistanceBase[symbol] + distanceExtra);
						progress = true;
						State = StateLiteral;
						break;
					default:
						return progress;
				}
			}
		}

		/// <summary>
		/// A canonical Huffman code: the number of codes of each length and the symbols in code
		/// order.
		/// </summary>
		private sealed class Huffman
		{
			private readonly int[] counts = new int[16];
			private readonly int[] symbols;

			public Huffman(int[] lengths, int offset, int count)
			{
				symbols = new int[count];
				for (int i = 0; i < count; i++)
				{
					counts[lengths[offset + i]]++;
				}
				counts[0] = 0;
				int left = 1;
				for (int len = 1; len < 16; len++)
				{
					left <<= 1;
					left -= counts[len];
					if (left < 0)
					{
						throw new MailException(101, "Invalid Huffman code in compressed data.");
					}
				}
				int[] offsets = new int[16];
				for (int len = 1; len < 15; len++)
				{
					offsets[len + 1] = offsets[len] + counts[len];
				}
				for (int i = 0; i < count; i++)
				{
					if (lengths[offset + i] != 0)
					{
						symbols[offsets[lengths[offset + i]]++] = i;
					}
				}
			}

			/// <summary>
			/// The next symbol without taking its bits; codeBits is its length. -1 when the input
			/// ends inside the code.
			/// </summary>
			public int PeekSymbol(BitInput input, out int codeBits)
			{
				int code = 0;
				int first = 0;
				int index = 0;
				for (int len = 1; len < 16; len++)
				{
					int bits = input.PeekBits(len);
					if (bits < 0)
					{
						codeBits = 0;
						return -1;
					}
					code |= (bits >> (len - 1)) & 1;
					int count = counts[len];
					if (code - first < count)
					{
						codeBits = len;
						return symbols[index + code - first];
					}
					index += count;
					first = (first + count) << 1;
					code <<= 1;
				}
				throw new MailException(101, "Invalid Huffman code in compressed data.");
			}

			public int ReadSymbol(BitInput input)
			{
				int value = PeekSymbol(input, out int codeBits);
				if (value >= 0)
				{
					input.DropBits(codeBits);
				}
				return value;
			}
		}
	}
}
