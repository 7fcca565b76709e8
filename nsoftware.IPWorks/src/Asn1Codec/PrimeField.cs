/*
 * Wraps a positive prime as a field, rejecting null and non-positive values; equality and hashing
 * follow the prime's value.
 */
namespace Asn1Codec
{
	internal class PrimeField : IIdentityProvider
	{
		private BigNumber prime;
		public PrimeField(BigNumber q)
		{
			if (q == null)
			{
				throw new System.NullReferenceException("P is null");
			}
			if (q.Signum() != 1)
			{
				throw new System.ArgumentException("P is not positive");
			}
			this.prime = q;
		}
		/// <summary>
		/// Returns the prime's bit length; for 23, binary 10111, this is 5.
		/// </summary>
		public int GetId()
		{
			return this.prime.BitLength();
		}
		public BigNumber GetPrime()
		{
			return this.prime;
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
			PrimeField field = (PrimeField)o;
			return this.prime.Equals(field.prime);
		}
		public override int GetHashCode()
		{
			return this.prime.GetHashCode();
		}
	}
}
