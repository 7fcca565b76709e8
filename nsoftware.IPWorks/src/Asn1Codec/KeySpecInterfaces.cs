namespace Asn1Codec
{
	/// <summary>
	/// Marker for the key specs (RSA, DSA and EC public and private values) that the key factories
	/// turn into key objects.
	/// </summary>
	internal interface IKeySpec
	{
	}

	/// <summary>
	/// A public key object; its implementations also provide the encoded form through
	/// IBufferProvider.
	/// </summary>
	internal interface CryptoKey
	{
	}

	/// <summary>
	/// A private key object; its implementations also provide the encoded form through
	/// IBufferProvider.
	/// </summary>
	internal interface AsymmetricKey
	{
	}

	internal static class KeyEncodingExtensions
	{
		/// <summary>The encoded key, or null when the key has no encoded form.</summary>
		public static byte[] GetKeyBuffer(this CryptoKey key)
		{
			IBufferProvider provider = key as IBufferProvider;
			return provider == null ? null : provider.GetBuffer();
		}

		/// <summary>The encoded key, or null when the key has no encoded form.</summary>
		public static byte[] GetKeyBuffer(this AsymmetricKey key)
		{
			IBufferProvider provider = key as IBufferProvider;
			return provider == null ? null : provider.GetBuffer();
		}
	}
}
