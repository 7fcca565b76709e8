/*
 * Abstract strategy PacketBuffer uses to read and write fixed-width integers at a given buffer
 * offset.
 */
namespace Asn1Codec
{
	internal abstract class ByteOrderConverter
	{
		public abstract void WriteValue(long value, byte[] buffer, int offset, int length);

		public abstract long ReadValue(byte[] buffer, int offset, int length);

		protected ByteOrderConverter()
		{
		}
	}
}
