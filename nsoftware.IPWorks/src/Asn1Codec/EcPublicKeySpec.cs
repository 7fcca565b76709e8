/*
 * Pairs a public point w with its domain parameters. Construction throws NullReferenceException
 * for a null in either, and ArgumentException when w is the Infinity point.
 */
namespace Asn1Codec
{
	internal class EcPublicKeySpec : IKeySpec
	{
		private EcPoint w;
		private EcDomainParameters parameters;
		public EcPublicKeySpec(EcPoint w, EcDomainParameters parameters)
		{
			if (w == null)
			{
				throw new System.NullReferenceException("W is null");
			}
			if (parameters == null)
			{
				throw new System.NullReferenceException("Params is null");
			}
			if (w.Equals(EcPoint.Infinity))
			{
				throw new System.ArgumentException("W is ECPoint.POINT_INFINITY");
			}
			this.w = w;
			this.parameters = parameters;
		}
		public EcPoint GetW()
		{
			return this.w;
		}
		public EcDomainParameters GetParameters()
		{
			return this.parameters;
		}
	}
}
