namespace Asn1Codec
{
	/// <summary>
	/// Algorithm identifiers written into the AlgorithmIdentifier of encoded keys.
	/// </summary>
	internal class KeyOids
	{
		/// <summary>
		/// RSA public key OID
		/// </summary>
		internal const string RsaEncryptionOid = "1.2.840.113549.1.1.1";

		/// <summary>
		/// DSA algorithm parameters OID
		/// </summary>
		internal const string DsaOid = "1.2.840.10040.4.1";
		
		/// <summary>
		/// EC public key OID
		/// </summary>
		internal const string EcPublicKeyOid = "1.2.840.10045.2.1";
	}
}
