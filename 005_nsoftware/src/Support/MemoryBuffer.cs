using System.IO;

namespace Support
{
	/// <summary>
	/// A stream that collects written bytes in memory.
	/// </summary>
	internal class MemoryBuffer : StreamAdapter
	{
		private readonly MemoryStream memory;

		public MemoryBuffer()
			: this(new MemoryStream())
		{
		}

		private MemoryBuffer(MemoryStream memory)
			: base(memory)
		{
			this.memory = memory;
		}

		public void _RC(int value)
		{
			memory.WriteByte((byte) value);
		}

		public void Append(byte value)
		{
			memory.WriteByte(value);
		}

		public void _EKb(long value)
		{
			memory.WriteByte((byte) value);
		}

		public void _9hA(byte[] data)
		{
			memory.Write(data, 0, data.Length);
		}

		public byte[] ToArray()
		{
			return memory.ToArray();
		}

		public byte[] _mBB()
		{
			return memory.ToArray();
		}

		/// <summary>
		/// Drops everything written so far.
		/// </summary>
		public void _jlb()
		{
			memory.SetLength(0);
		}

		public long _mxB()
		{
			return memory.Length;
		}
	}
}
