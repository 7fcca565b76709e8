namespace Asn1Codec
{
	/// <summary>
	/// The RSAPublicKey SEQUENCE of a certificate's key (modulus, publicExponent); the element
	/// structure is RsaPublicKey's, and PublicExponent is the name the key code reads the exponent
	/// under.
	/// </summary>
	internal class RsaPublicKeyData : RsaPublicKey
	{
		internal Asn1BigInteger PublicExponent
		{
			get { return Exponent; }
			set { Exponent = value; }
		}
	}
}
