/*
 * Implements ByteOrderConverter by passing each integer read and write to CodecUtilities'
 * big-endian routines; PacketBuffer creates this converter by default.
 */
namespace Asn1Codec
{
	internal class LittleEndianConverter: ByteOrderConverter
	{
		public override void WriteValue(long value, byte[] buffer, int offset, int length)
		{
			CodecUtilities.WriteBigEndian(value, buffer, offset, length);
		}

		public override long ReadValue(byte[] buffer, int offset, int length)
		{
			return(CodecUtilities.ReadBigEndianValue(buffer, offset, length));
		}
	}
}
