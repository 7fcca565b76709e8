namespace Asn1Codec
{
	/// <summary>
	/// Decoder of Deflate64 (zip method 9): deflate with a 64 KB history, 16 extra bits on length
	/// code 285 and distance codes 30 and 31.
	/// </summary>
	internal class Deflate64Decoder : DecoderBase
	{
		public Deflate64Decoder()
			: base(true)
		{
		}
	}
}
