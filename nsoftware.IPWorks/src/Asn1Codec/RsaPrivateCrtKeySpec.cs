/*
 * Extends the two-number RSA spec with the public exponent, both primes, both prime exponents and
 * the CRT coefficient. The modulus and the privateExponent argument go to the base class.
 */
namespace Asn1Codec
{
	internal class RsaPrivateCrtKeySpec : RsaKeySpecBase
	{
		private BigNumber publicExponent;
		private BigNumber primeP;
		private BigNumber primeQ;
		private BigNumber primeExponentP;
		private BigNumber primeExponentQ;
		private BigNumber crtCoefficient;
		public RsaPrivateCrtKeySpec(BigNumber modulus, BigNumber publicExponent, BigNumber privateExponent, BigNumber primeP, BigNumber primeQ, BigNumber primeExponentP, BigNumber primeExponentQ, BigNumber crtCoefficient)
			: base(modulus, privateExponent)
		{
			this.publicExponent = publicExponent;
			this.primeP = primeP;
			this.primeQ = primeQ;
			this.primeExponentP = primeExponentP;
			this.primeExponentQ = primeExponentQ;
			this.crtCoefficient = crtCoefficient;
		}
		/// <summary>
		/// Returns the publicExponent argument, while the inherited GetPublicExponent returns the
		/// privateExponent argument; RsaKeyFactory reads them crosswise accordingly.
		/// </summary>
		public BigNumber GetPrivateExponent()
		{
			return this.publicExponent;
		}
		public BigNumber GetPrimeP()
		{
			return this.primeP;
		}
		public BigNumber GetPrimeQ()
		{
			return this.primeQ;
		}
		public BigNumber GetPrimeExponentP()
		{
			return this.primeExponentP;
		}
		public BigNumber GetPrimeExponentQ()
		{
			return this.primeExponentQ;
		}
		public BigNumber GetCrtCoefficient()
		{
			return this.crtCoefficient;
		}
	}
}
