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

		public void AddByte(int value)
		{
			memory.WriteByte((byte) value);
		}

		public void Append(byte value)
		{
			memory.WriteByte(value);
		}

		public void AddLowByte(long value)
		{
			memory.WriteByte((byte) value);
		}

		public void AddAll(byte[] data)
		{
			memory.Write(data, 0, data.Length);
		}

		public byte[] ToArray()
		{
			return memory.ToArray();
		}

		/// <summary>
		/// Drops everything written so far.
		/// </summary>
		public void Discard()
		{
			memory.SetLength(0);
		}

		public long Size()
		{
			return memory.Length;
		}
	}
}
