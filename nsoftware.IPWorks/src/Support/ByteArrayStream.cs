using System.IO;

namespace Support
{
	/// <summary>A read-only stream over a byte array or a range of it.</summary>
	internal class ByteArrayStream : StreamAdapter
	{
		public ByteArrayStream(byte[] data) : this(data, 0, data.Length)
		{
		}

		public ByteArrayStream(byte[] data, int offset, int count) : base(new MemoryStream(data, offset, count, false))
		{
		}
	}
}
