namespace Asn1Codec
{
	/// <summary>
	/// A key read from a key store or key file: RsaKey, DsaKey, CurveHelper (EC) or EdKey. It
	/// hands out the private and public key objects (PrivatePart, PublicPart) and carries the password and the
	/// iteration count used when the key is written back.
	/// </summary>
	internal abstract class StoredKey
	{
		public const int DefaultIterations = 2048;

		protected string password = "";
		protected int iterations = DefaultIterations;

		/// <summary>1 RSA, 2 DSA, 3 EC, 4 EdDSA.</summary>
		public abstract int GetKeyType();

		/// <summary>The private key object, or null when the key holds no private part.</summary>
		public abstract AsymmetricKey PrivatePart();

		/// <summary>The public key object, or null when the key holds no public part.</summary>
		public abstract CryptoKey PublicPart();

		public int KeyKind()
		{
			return GetKeyType();
		}

		public AsymmetricKey GetKey()
		{
			return PrivatePart();
		}

		public void SetPassword(string value)
		{
			password = value == null ? "" : value;
		}

		/// <summary>The key-derivation iteration count for writing the key protected by its password.</summary>
		public int IterationCount()
		{
			return iterations;
		}
	}
}
