/*
 * Pairs an elliptic-curve private scalar s with its domain parameters; a null for either throws
 * NullReferenceException at construction.
 */
namespace Asn1Codec
{
	internal class EcPrivateKeySpec : IKeySpec
	{
		private BigNumber s;
		private EcDomainParameters parameters;
		public EcPrivateKeySpec(BigNumber s, EcDomainParameters parameters)
		{
			if (s == null)
			{
				throw new System.NullReferenceException("S is null");
			}
			if (parameters == null)
			{
				throw new System.NullReferenceException("Params is null");
			}
			this.s = s;
			this.parameters = parameters;
		}
		public BigNumber GetS()
		{
			return this.s;
		}
		public EcDomainParameters GetParameters()
		{
			return this.parameters;
		}
	}
}
