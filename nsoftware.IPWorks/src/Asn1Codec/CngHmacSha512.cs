/*
 * HMAC over SHA512; the parameterless constructor yields an empty key.
 */
namespace Asn1Codec
{
	internal class CngHmacSha512 : CngHmac
	{
		public CngHmacSha512()
			: this(null)
		{}	

		public CngHmacSha512(byte[] key)
			: base("SHA512", key)
		{}			
	}
}
