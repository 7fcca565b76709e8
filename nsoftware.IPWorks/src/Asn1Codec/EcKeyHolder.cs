using Org.BouncyCastle.Asn1;

namespace Asn1Codec
{
	/// <summary>
	/// An EC public key object: the point W on the curve of its domain parameters. Its encoded
	/// form is a SubjectPublicKeyInfo with the named-curve OID.
	/// </summary>
	internal class EcKeyHolder : ICertificateStoreProvider
	{
		private readonly EcPoint w;
		private readonly EcDomainParameters domain;
		private readonly string curveOid;

		public EcKeyHolder(BigNumber x, BigNumber y, EcDomainParameters domain, string curveOid)
		{
			this.w = new EcPoint(x, y);
			this.domain = domain;
			this.curveOid = curveOid;
		}

		public EcPoint GetStore()
		{
			return w;
		}

		public EcDomainParameters GetConnection()
		{
			return domain;
		}

		public byte[] GetBuffer()
		{
			EcKeyData key = new EcKeyData();
			key.SetCurveOid(curveOid);
			key.X = CurveHelper.ToBytes(w.GetX());
			key.Y = CurveHelper.ToBytes(w.GetY());
			AlgorithmIdentifierHelper algorithm = new AlgorithmIdentifierHelper(KeyOids.EcPublicKeyOid, new DerObjectIdentifier(curveOid));
			return new DerSequence(algorithm.ToAsn1(), new DerBitString(key.EncodePoint(false))).GetEncoded();
		}
	}

	/// <summary>An AlgorithmIdentifier (OID and optional parameters) for the DER key encodings.</summary>
	internal class AlgorithmIdentifierHelper
	{
		private readonly string oid;
		private readonly Asn1Encodable parameters;

		public AlgorithmIdentifierHelper(string oid, Asn1Encodable parameters)
		{
			this.oid = oid;
			this.parameters = parameters;
		}

		public Asn1Object ToAsn1()
		{
			if (parameters == null)
			{
				return new DerSequence(new DerObjectIdentifier(oid));
			}
			return new DerSequence(new DerObjectIdentifier(oid), parameters);
		}
	}
}
