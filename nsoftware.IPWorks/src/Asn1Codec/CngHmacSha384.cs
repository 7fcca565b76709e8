/*
 * HMAC over SHA384; the parameterless constructor yields an empty key.
 */
namespace Asn1Codec
{
	internal class CngHmacSha384 : CngHmac
	{
		public CngHmacSha384()
			: this(null)
		{}	

		public CngHmacSha384(byte[] key)
			: base("SHA384", key)
		{}			
	}
}
