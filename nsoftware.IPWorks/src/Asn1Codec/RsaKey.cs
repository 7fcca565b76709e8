namespace Asn1Codec
{
	/// <summary>
	/// An RSA key as big integers. The long names (PublicExponent, Prime1, Exponent1, …) and the
	/// short ones (N modulus, E public exponent, PrivateKeyExponent private exponent, QInverse coefficient,
	/// PrimeP and PrimeQ the primes) name the same values.
	/// </summary>
	internal class RsaKey : StoredKey
	{
		public BigNumber Modulus;
		public BigNumber Exponent;
		public BigNumber D;
		public BigNumber P;
		public BigNumber Q;
		public BigNumber DP;
		public BigNumber DQ;
		public BigNumber InverseQ;

		public BigNumber PublicExponent { get { return Exponent; } set { Exponent = value; } }
		public BigNumber PrivateExponent { get { return D; } set { D = value; } }
		public BigNumber Prime1 { get { return P; } set { P = value; } }
		public BigNumber Prime2 { get { return Q; } set { Q = value; } }
		public BigNumber Exponent1 { get { return DP; } set { DP = value; } }
		public BigNumber Exponent2 { get { return DQ; } set { DQ = value; } }
		public BigNumber Coefficient { get { return InverseQ; } set { InverseQ = value; } }
		public BigNumber N { get { return Modulus; } set { Modulus = value; } }

		public override int GetKeyType()
		{
			return 1;
		}

		public override AsymmetricKey PrivatePart()
		{
			if (Modulus == null || D == null)
			{
				return null;
			}
			KeyFactory factory = KeyFactory.GetFactory("RSA");
			if (P != null && Q != null && DP != null && DQ != null && InverseQ != null && Exponent != null)
			{
				return factory.GeneratePrivate(new RsaPrivateCrtKeySpec(Modulus, Exponent, D, P, Q, DP, DQ, InverseQ));
			}
			return factory.GeneratePrivate(new RsaKeySpecBase(Modulus, D));
		}

		public override CryptoKey PublicPart()
		{
			if (Modulus == null || Exponent == null)
			{
				return null;
			}
			return KeyFactory.GetFactory("RSA").GeneratePublic(new RsaPublicKeySpec(Modulus, Exponent));
		}
	}
}
