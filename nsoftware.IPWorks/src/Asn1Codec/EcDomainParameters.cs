/*
 * Holds an elliptic curve, its base point g, the order n and the cofactor h, checked once at
 * construction and never changed afterward.
 */
namespace Asn1Codec
{
	internal class EcDomainParameters
	{
		private EllipticCurve curve;
		private EcPoint g;
		private BigNumber n;
		private int h;
		public EcDomainParameters(EllipticCurve curve, EcPoint g, BigNumber n, int h)
		{
			if (curve == null)
			{
				throw new System.NullReferenceException("Curve is null");
			}
			if (g == null)
			{
				throw new System.NullReferenceException("G is null");
			}
			if (n == null)
			{
				throw new System.NullReferenceException("N is null");
			}
			// n must have Signum exactly 1 and h must be at least 1, so zero or negative values
			// throw ArgumentException; nulls are rejected first with NullReferenceException.
			if (n.Signum() != 1)
			{
				throw new System.ArgumentException("N is not positive");
			}
			if (h <= 0)
			{
				throw new System.ArgumentException("H is not positive");
			}
			this.curve = curve;
			this.g = g;
			this.n = n;
			this.h = h;
		}
		public EllipticCurve GetCurve()
		{
			return this.curve;
		}
		public EcPoint GetG()
		{
			return this.g;
		}
		public BigNumber GetN()
		{
			return this.n;
		}
		public int GetH()
		{
			return this.h;
		}
	}
}
