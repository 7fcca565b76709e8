/*
 * Describes a curve by its field, two coefficients a and b, and an optional seed. Both
 * coefficients are range-checked against the field at construction, and equality compares field,
 * coefficients and seed by value.
 */
namespace Asn1Codec
{
	internal class EllipticCurve
	{
		private IIdentityProvider field;
		private BigNumber a;
		private BigNumber b;
		private byte[] seed;
		public EllipticCurve(IIdentityProvider fb, BigNumber a, BigNumber b, byte[] seed)
		{
			if (fb == null)
			{
				throw new System.NullReferenceException("field is null");
			}
			if (a == null)
			{
				throw new System.NullReferenceException("first coefficient is null");
			}
			if (b == null)
			{
				throw new System.NullReferenceException("second coefficient is null");
			}
			EllipticCurve.CheckValidity(fb, a, "first coefficient");
			EllipticCurve.CheckValidity(fb, b, "second coefficient");
			this.field = fb;
			this.a = a;
			this.b = b;
			// A null seed stays null, and GetSeed then returns null rather than an empty array.
			if (seed != null)
			{
				this.seed = CodecUtilities.CopyBytesOrEmpty(seed);
			}
		}
		public IIdentityProvider GetField()
		{
			return this.field;
		}
		public BigNumber GetA()
		{
			return this.a;
		}
		public BigNumber GetB()
		{
			return this.b;
		}
		public byte[] GetSeed()
		{
			if (this.seed != null)
			{
				return CodecUtilities.CopyBytesOrEmpty(this.seed);
			}
			return null;
		}
		public override bool Equals(object o)
		{
			if (o == null)
			{
				return false;
			}
			if (this == o)
			{
				return true;
			}
			if (o.GetType() != base.GetType())
			{
				return false;
			}
			EllipticCurve curve = (EllipticCurve)o;
			// The seed arrays are compared by content.
			return this.field.Equals(curve.field) && this.a.Equals(curve.a) && this.b.Equals(curve.b) && (this.seed == null ? curve.seed == null : curve.seed != null && System.Linq.Enumerable.SequenceEqual(this.seed, curve.seed));
		}
		public override int GetHashCode()
		{
			// The seed adds only its length, which keeps the hash consistent with the content
			// comparison in Equals.
			return (this.field.GetHashCode() << 6) + (this.a.GetHashCode() << 4) + (this.b.GetHashCode() << 2) + ((this.seed == null) ? 0 : this.seed.Length);
		}
		/// <summary>
		/// Checks apply only to a PrimeField; any other field type passes. With prime 23: 23 makes
		/// CompareTo return 0 and throws as too large, 22 passes, and -1 throws as negative.
		/// </summary>
		private static void CheckValidity(IIdentityProvider fb, BigNumber value, string s)
		{
			if (fb is PrimeField)
			{
				if (((PrimeField)fb).GetPrime().CompareTo(value) != 1)
				{
					throw new System.ArgumentException(s + " is too large");
				}
				if (value.Signum() < 0)
				{
					throw new System.ArgumentException(s + " is negative");
				}
			}
		}
	}
}
