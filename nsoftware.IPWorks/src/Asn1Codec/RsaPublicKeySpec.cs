/*
 * Holds an RSA modulus and public exponent as given, without validation, for
 * RsaKeyFactory.GeneratePublic to read.
 */
namespace Asn1Codec
{
	internal class RsaPublicKeySpec : IKeySpec
	{
		private BigNumber modulus;
		private BigNumber publicExponent;
		public RsaPublicKeySpec(BigNumber modulus, BigNumber publicExponent)
		{
			this.modulus = modulus;
			this.publicExponent = publicExponent;
		}
		public BigNumber GetModulus()
		{
			return this.modulus;
		}
		public BigNumber GetPublicExponent()
		{
			return this.publicExponent;
		}
	}
}
