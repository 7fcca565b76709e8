/*
 * Plain holder pairing a count with two byte arrays, no behavior.
 */
namespace Asn1Codec
{
	internal class ByteBlock
	{
		public int		Count;
		public byte[]	Primary;
		public byte[]	Secondary;
	}
}
