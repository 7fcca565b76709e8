using Support;

namespace Asn1Codec
{
	/// <summary>
	/// A stream that bytes can be pushed back into: bytes given to Unread are read again, first,
	/// before the rest of the source. The size is the room for pushed-back bytes.
	/// </summary>
	internal class CountingStream : StreamAdapter
	{
		private readonly StreamAdapter source;
		private byte[] pushedBack;
		private int start;

		public CountingStream(StreamAdapter source, int size)
		{
			this.source = source;
			pushedBack = new byte[size];
			start = size;
		}

		/// <summary>
		/// Pushes count bytes back, so that the next reads return them in order.
		/// </summary>
		public void Unread(byte[] buffer, int offset, int count)
		{
			if (count > start)
			{
				byte[] larger = new byte[pushedBack.Length - start + count];
				System.Array.Copy(pushedBack, start, larger, count, pushedBack.Length - start);
				pushedBack = larger;
				start = count;
			}
			start -= count;
			System.Array.Copy(buffer, offset, pushedBack, start, count);
		}

		public override int Available()
		{
			return pushedBack.Length - start + source.Available();
		}

		public override int ReadByte()
		{
			if (start < pushedBack.Length)
			{
				return pushedBack[start++];
			}
			return source.ReadByte();
		}

		public override int Read(byte[] buffer, int offset, int count)
		{
			if (count == 0)
			{
				return 0;
			}
			int available = pushedBack.Length - start;
			if (available > 0)
			{
				int n = available < count ? available : count;
				System.Array.Copy(pushedBack, start, buffer, offset, n);
				start += n;
				return n;
			}
			return source.Read(buffer, offset, count);
		}

		public override void Close()
		{
			source.Close();
		}
	}
}
