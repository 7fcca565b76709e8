/*
 * Holds a DSA public value y with the domain values p, q and g as given, without validation, for
 * DsaKeyFactory to read back.
 */
namespace Asn1Codec
{
	internal class DsaPublicKeySpec : IKeySpec
	{
		private BigNumber y;
		private BigNumber p;
		private BigNumber q;
		private BigNumber g;
		public DsaPublicKeySpec(BigNumber y, BigNumber p, BigNumber q, BigNumber g)
		{
			this.y = y;
			this.p = p;
			this.q = q;
			this.g = g;
		}
		public BigNumber GetY()
		{
			return this.y;
		}
		public BigNumber GetP()
		{
			return this.p;
		}
		public BigNumber GetQ()
		{
			return this.q;
		}
		public BigNumber GetG()
		{
			return this.g;
		}
	}
}
