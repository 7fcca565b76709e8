/*
 * Implements ByteOrderConverter by passing each integer read and write to CodecUtilities'
 * little-endian routines; BigEndianPacketBuffer creates this converter.
 */
namespace Asn1Codec
{
	internal class BigEndianConverter: ByteOrderConverter
	{
		public override void WriteValue(long value, byte[] buffer, int offset, int length)
		{
			CodecUtilities.WriteLittleEndian(value, buffer, offset, length);
		}

		public override long ReadValue(byte[] buffer, int offset, int length)
		{
			return(CodecUtilities.ReadLittleEndianValue(buffer, offset, length));
		}
	}
}
