using System.Security.Cryptography;

namespace Asn1Codec
{
	/// <summary>
	/// Base of the managed RSA implementation used for key exchange: PKCS #1 v1.5 key encryption
	/// and decryption, and a release hook the finalizer runs.
	/// </summary>
	internal abstract class KeyExchangeBase : RSA
	{
		~KeyExchangeBase()
		{
			ReleaseUnmanaged();
		}

		/// <summary>Decrypts a PKCS #1 v1.5 encrypted key with the private key.</summary>
		public abstract byte[] DecryptKeyPkcs1(byte[] data);

		/// <summary>Encrypts a key with the public key and PKCS #1 v1.5 padding.</summary>
		public abstract byte[] EncryptKeyPkcs1(byte[] data);

		protected virtual void ReleaseUnmanaged()
		{
		}
	}
}
