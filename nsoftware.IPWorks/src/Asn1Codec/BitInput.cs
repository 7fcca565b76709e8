namespace Asn1Codec
{
	/// <summary>
	/// The compressed input of a decoder, read as bits, least significant bit of each byte first
	/// (the deflate order). Bits are taken from the byte array given last; reads that need more
	/// bits than are there return -1 and take nothing, so decoding can go on when more input
	/// comes.
	/// </summary>
	internal class BitInput
	{
		private byte[] window = new byte[0];
		private int start;
		private int end;
		private uint buffer;
		private int bitsInBuffer;

		/// <summary>
		/// Adds input; bytes not yet read are kept in front of it.
		/// </summary>
		public void SetInput(byte[] data, int offset, int count)
		{
			int left = end - start;
			byte[] next = new byte[left + count];
			System.Array.Copy(window, start, next, 0, left);
			System.Array.Copy(data, offset, next, left, count);
			window = next;
			start = 0;
			end = next.Length;
		}

		public bool IsNeedingInput()
		{
			return start == end;
		}

		public int PeekBits(int count)
		{
			while (bitsInBuffer < count)
			{
				if (start == end)
				{
					return -1;
				}
				buffer |= (uint) window[start++] << bitsInBuffer;
				bitsInBuffer += 8;
			}
			return (int) (buffer & ((1u << count) - 1));
		}

		public void DropBits(int count)
		{
			buffer >>= count;
			bitsInBuffer -= count;
		}

		/// <summary>
		/// The next count bits (at most 24) as a number, or -1 when there are fewer.
		/// </summary>
		public int ReadBits(int count)
		{
			int value = PeekBits(count);
			if (value >= 0)
			{
				DropBits(count);
			}
			return value;
		}

		public int GetAvailableBits()
		{
			return bitsInBuffer + ((end - start) << 3);
		}

		public int GetAvailableBytes()
		{
			return (bitsInBuffer >> 3) + end - start;
		}

		public void SkipToByteBoundary()
		{
			buffer >>= bitsInBuffer & 7;
			bitsInBuffer &= ~7;
		}

		/// <summary>
		/// Copies whole bytes (after the bits of a partly read byte are dropped) and returns how
		/// many it copied.
		/// </summary>
		public int CopyBytes(byte[] output, int offset, int count)
		{
			SkipToByteBoundary();
			int copied = 0;
			while (bitsInBuffer > 0 && copied < count)
			{
				output[offset + copied++] = (byte) buffer;
				buffer >>= 8;
				bitsInBuffer -= 8;
			}
			int n = end - start < count - copied ? end - start : count - copied;
			System.Array.Copy(window, start, output, offset + copied, n);
			start += n;
			return copied + n;
		}

		/// <summary>
		/// Takes up to count whole bytes that were not read, for the data that follows the
		/// compressed stream.
		/// </summary>
		public byte[] TakeRemaining(int count)
		{
			int n = GetAvailableBytes() < count ? GetAvailableBytes() : count;
			byte[] rest = new byte[n];
			CopyBytes(rest, 0, n);
			return rest;
		}
	}
}
