/*
 * Holds a DSA private value x with the domain values p, q and g exactly as given; nothing is
 * validated and null is accepted.
 */
namespace Asn1Codec
{
	internal class DsaPrivateKeySpec : IKeySpec
	{
		private BigNumber x;
		private BigNumber p;
		private BigNumber q;
		private BigNumber g;
		public DsaPrivateKeySpec(BigNumber x, BigNumber p, BigNumber q, BigNumber g)
		{
			this.x = x;
			this.p = p;
			this.q = q;
			this.g = g;
		}
		public BigNumber GetX()
		{
			return this.x;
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
