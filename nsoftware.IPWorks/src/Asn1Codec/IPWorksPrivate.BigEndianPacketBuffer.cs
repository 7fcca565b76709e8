namespace Asn1Codec
{
	/// <summary>
	/// A packet buffer that reads and writes its values through the
	/// <code>BigEndianConverter</code>.
	/// </summary>
	internal class BigEndianPacketBuffer: PacketBuffer
	{
		internal BigEndianPacketBuffer() : base()
		{
		}

		internal BigEndianPacketBuffer(byte[] data, int offset, int length) : this()
		{
			AssignBytes(data, offset, length);
		}

		internal BigEndianPacketBuffer(byte[] data) : this(data, 0, data.Length)
		{
		}

		/// <summary>
		/// Unlike PacketBuffer(int), Length is left at size, so the zeroed array counts as content
		/// and writes append after it.
		/// </summary>
		internal BigEndianPacketBuffer(int size) : this(new byte[size])
		{
		}

		/// <summary>
		/// Delegates to the little-endian helpers, so this subclass stores the least significant
		/// byte first despite its name.
		/// </summary>
		protected internal override ByteOrderConverter CreateConverter()
		{
			return(new BigEndianConverter());
		}
	}
}
