namespace Asn1Codec
{
	/// <summary>
	/// A DSA key as big integers; PrimeP, SubprimeQ, GeneratorG, PublicY and PrivateX are P, Q, G, Y and X in the order
	/// an OpenSSH key writes them.
	/// </summary>
	internal class DsaKey : StoredKey
	{
		public BigNumber P;
		public BigNumber Q;
		public BigNumber G;
		public BigNumber X;
		public BigNumber Y;

		public BigNumber PrimeP { get { return P; } set { P = value; } }
		public BigNumber SubprimeQ { get { return Q; } set { Q = value; } }
		public BigNumber GeneratorG { get { return G; } set { G = value; } }
		public BigNumber PublicY { get { return Y; } set { Y = value; } }
		public BigNumber PrivateX { get { return X; } set { X = value; } }

		public override int GetKeyType()
		{
			return 2;
		}

		public override AsymmetricKey PrivatePart()
		{
			if (X == null || P == null || Q == null || G == null)
			{
				return null;
			}
			return KeyFactory.GetFactory("DSA").GeneratePrivate(new DsaPrivateKeySpec(X, P, Q, G));
		}

		public override CryptoKey PublicPart()
		{
			if (Y == null || P == null || Q == null || G == null)
			{
				return null;
			}
			return KeyFactory.GetFactory("DSA").GeneratePublic(new DsaPublicKeySpec(Y, P, Q, G));
		}
	}
}
