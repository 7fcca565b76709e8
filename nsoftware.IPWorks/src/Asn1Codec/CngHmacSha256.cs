/*
 * HMAC over SHA256; the parameterless constructor yields an empty key.
 */
namespace Asn1Codec
{
	internal class CngHmacSha256 : CngHmac
	{
		public CngHmacSha256()
			: this(null)
		{}	

		public CngHmacSha256(byte[] key)
			: base("SHA256", key)
		{}			
	}
}
