/*
 * Holds an RSA modulus and one exponent; GetPublicExponent returns the value passed as the
 * privateExponent argument.
 */
namespace Asn1Codec
{
	internal class RsaKeySpecBase : IKeySpec
	{
		private BigNumber modulus;
		private BigNumber privateExponent;
		public RsaKeySpecBase(BigNumber modulus, BigNumber privateExponent)
		{
			this.modulus = modulus;
			this.privateExponent = privateExponent;
		}
		public BigNumber GetModulus()
		{
			return this.modulus;
		}
		public BigNumber GetPublicExponent()
		{
			return this.privateExponent;
		}
	}
}
