using System.Collections;
using System.Security.Cryptography;

namespace Asn1Codec
{
	/// <summary>
	/// One key of any kind, as read from or written to a key file or store. KeyType (also
	/// KeyAlgorithm, KeyKind) is 1 RSA, 2 DSA, 3 EC, 4 EdDSA/Montgomery. The RSA values are one
	/// RSAParameters (RsaParams; Rsa, RsaParameters and RsaKeyParameters refer to the same), the DSA values one
	/// DSAParameters (DsaParams; Dsa, DsaParameters, DsaKeyParameters), and the EC or EdDSA key one EcKeyData
	/// (EcKey, Ecdsa, EdKey, EdDsa, EdKeyParams). Attributes (Properties, AttributeTable) hold the key's
	/// comment and other named values.
	/// </summary>
	internal class KeyContainer
	{
		public int KeyType;
		public RSAParameters RsaParams;
		public DSAParameters DsaParams;
		private EcKeyData ecKey = new EcKeyData();
		private Hashtable attributes = new Hashtable();
		private string name = "";

		public int KeyAlgorithm { get { return KeyType; } set { KeyType = value; } }
		public ref RSAParameters RsaParameters { get { return ref RsaParams; } }
		public ref DSAParameters DsaParameters { get { return ref DsaParams; } }

		public EcKeyData EcKey { get { return ecKey; } set { ecKey = value ?? new EcKeyData(); } }

		public Hashtable Attributes { get { return attributes; } set { attributes = value ?? new Hashtable(); } }

		/// <summary>Forgets the key and its attributes.</summary>
		public void Reset()
		{
			KeyType = 0;
			RsaParams = new RSAParameters();
			DsaParams = new DSAParameters();
			ecKey = new EcKeyData();
			attributes = new Hashtable();
		}

		public string GetName() { return name; }
		public void SetName(string value) { name = value == null ? "" : value; }

		public bool IsRsa() { return KeyType == 1; }
		public bool IsDsa() { return KeyType == 2; }
		public bool IsEc() { return KeyType == 3; }
		public bool IsEd() { return KeyType == 4; }
		public bool IsOther() { return KeyType < 1 || KeyType > 4; }

		public bool HasRsaParameters() { return RsaParams.Modulus != null && RsaParams.Modulus.Length > 0; }
		public bool HasDsaParameters() { return DsaParams.P != null && DsaParams.P.Length > 0; }

		public bool HasPrivateKey()
		{
			switch (KeyType)
			{
				case 1: return RsaParams.D != null && RsaParams.D.Length > 0;
				case 2: return DsaParams.X != null && DsaParams.X.Length > 0;
				case 3:
				case 4: return ecKey.HasPrivateKey();
			}
			return false;
		}

		/// <summary>True for a private RSA, DSA or ECDSA key, which can sign a certificate.</summary>
		public bool CanSign()
		{
			return KeyType >= 1 && KeyType <= 3 && HasPrivateKey();
		}

		public RSAParameters GetRsaParameters() { return RsaParams; }

		public RSAParameters GetRsaPublicParameters()
		{
			RSAParameters result = new RSAParameters();
			result.Modulus = RsaParams.Modulus;
			result.Exponent = RsaParams.Exponent;
			return result;
		}

		public DSAParameters GetDsaParameters() { return DsaParams; }

		public DSAParameters GetDsaPublicParameters()
		{
			DSAParameters result = DsaParams;
			result.X = null;
			return result;
		}

		public EcKeyData GetEcKey() { return ecKey; }
		public EcKeyData GetEcPrivateKey() { return CopyKey(true); }
		public EcKeyData GetEcPublicKey() { return CopyKey(false); }

		private EcKeyData CopyKey(bool includePrivate)
		{
			EcKeyData result = new EcKeyData();
			result.CopyFrom(ecKey, includePrivate);
			return result;
		}
	}
}
