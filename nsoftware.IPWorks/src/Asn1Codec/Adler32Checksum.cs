namespace Asn1Codec
{
	/// <summary>
	/// Adler-32 checksum of a zlib stream's uncompressed bytes.
	/// </summary>
	internal class Adler32Checksum
	{
		private const uint Base = 65521;
		private uint a = 1;
		private uint b;

		public void Update(byte[] buffer, int offset, int count)
		{
			while (count > 0)
			{
				// 3800 bytes keep the sums inside 32 bits before the modulo.
				int n = count < 3800 ? count : 3800;
				count -= n;
				while (n-- > 0)
				{
					a += buffer[offset++];
					b += a;
				}
				a %= Base;
				b %= Base;
			}
		}

		public long GetValue()
		{
			return ((long) b << 16) | a;
		}

		/// <summary>
		/// The checksum as four bytes, most significant first, as zlib stores it.
		/// </summary>
		public byte[] GetBytes()
		{
			return new byte[] { (byte) (b >> 8), (byte) b, (byte) (a >> 8), (byte) a };
		}
	}
}
