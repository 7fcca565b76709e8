namespace Asn1Codec
{
	/// <summary>
	/// CRC-32 (the zip, gzip and PNG polynomial 0xEDB88320) of the bytes written to it.
	/// </summary>
	internal class ByteBuffer2 : IBufferedStream
	{
		private static readonly uint[] Table = MakeTable();
		private uint crc;

		private static uint[] MakeTable()
		{
			uint[] table = new uint[256];
			for (uint n = 0; n < 256; n++)
			{
				uint c = n;
				for (int k = 0; k < 8; k++)
				{
					c = (c & 1) != 0 ? 0xEDB88320 ^ (c >> 1) : c >> 1;
				}
				table[n] = c;
			}
			return table;
		}

		/// <summary>
		/// One step of the raw CRC register, without the start and end inversions.
		/// </summary>
		internal static uint UpdateCrc(uint register, byte value)
		{
			return Table[(register ^ value) & 0xff] ^ (register >> 8);
		}

		public void Reset()
		{
			crc = 0;
		}

		public void Update(byte[] buffer, int offset, int count)
		{
			uint c = ~crc;
			for (int i = 0; i < count; i++)
			{
				c = UpdateCrc(c, buffer[offset + i]);
			}
			crc = ~c;
		}

		public void Update(int value)
		{
			crc = ~UpdateCrc(~crc, (byte) value);
		}

		/// <summary>
		/// The CRC so far, as an unsigned value.
		/// </summary>
		public long GetValue()
		{
			return crc;
		}

		public void Write(byte[] buffer, int offset, int count)
		{
			Update(buffer, offset, count);
		}

		public long GetLength()
		{
			return crc;
		}

		/// <summary>
		/// The CRC as four bytes, least significant first, as gzip stores it.
		/// </summary>
		public byte[] ReadAll()
		{
			return new byte[] { (byte) crc, (byte) (crc >> 8), (byte) (crc >> 16), (byte) (crc >> 24) };
		}
	}
}
