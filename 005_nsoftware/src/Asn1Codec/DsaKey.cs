namespace Asn1Codec
{
	/// <summary>
	/// A DSA key as big integers; _2uA, _yC, _ET, _saA and _8ub are P, Q, G, Y and X in the order
	/// an OpenSSH key writes them.
	/// </summary>
	internal class DsaKey : StoredKey
	{
		public BigNumber P;
		public BigNumber Q;
		public BigNumber G;
		public BigNumber X;
		public BigNumber Y;

		public BigNumber _2uA { get { return P; } set { P = value; } }
		public BigNumber _yC { get { return Q; } set { Q = value; } }
		public BigNumber _ET { get { return G; } set { G = value; } }
		public BigNumber _saA { get { return Y; } set { Y = value; } }
		public BigNumber _8ub { get { return X; } set { X = value; } }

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
