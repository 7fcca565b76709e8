/*
 * Computes an HMAC through the CNG wrappers in BCryptNative as a .NET KeyedHashAlgorithm. The
 * first HashCore call creates the native hash object from the current Key, later HashCore calls
 * feed it, and HashFinal reads it out. Initialize only destroys the object, so the next HashCore
 * starts over. One static HashProviderCache, shared by all instances, supplies provider handles
 * and the flag setting.
 */
using System;
using System.Security.Cryptography;

namespace Asn1Codec
{
    internal class CngHmac : KeyedHashAlgorithm
    {
        static private HashProviderCache providerCache = new HashProviderCache();

        private readonly string algorithmName;
        private IntPtr hashHandle = IntPtr.Zero;

		~CngHmac()
		{
			if(this.hashHandle != IntPtr.Zero)
			{
				BCryptNative.DestroyHash(this.hashHandle);
				this.hashHandle = IntPtr.Zero;
			}
		}

		/// <summary>
		/// A null key becomes an empty array; the hash size comes from the algorithm name, not from
		/// the native object.
		/// </summary>
		protected CngHmac(string algorithm, byte[] key)
		{
			this.algorithmName = algorithm;

			if(key == null)
			{ 
				key = new byte[0];
			}

			this.Key = key;

			this.HashSizeValue = CryptoHelper.GetHashSizeByName(algorithm);
		}

        private void CreateHashHandle(string algorithm, byte[] key)
        {
            if (this.hashHandle != IntPtr.Zero)
            {
                BCryptNative.DestroyHash(this.hashHandle);
                this.hashHandle = IntPtr.Zero;
            }

            IntPtr provider = CngHmac.providerCache.GetProviderHandle(algorithm);
            if (provider == IntPtr.Zero)
            {
                throw new MailException(1005, "Keyed hash algorithm " + algorithm + " is not supported.");
            }

            // Tries SecretLengthBytes first while the shared cache allows it. If that fails but a
            // flagless retry succeeds, the cache stops offering the flag to later instances.
            int flags = CngHmac.providerCache.IsFlagsAllowed() ? BCryptNative.SecretLengthBytes : 0;

            int status = BCryptNative.CreateHash(provider, out this.hashHandle, IntPtr.Zero, 0, key, key.Length, flags);
            if (status != 0 && CngHmac.providerCache.IsFlagsAllowed())
            {
                status = BCryptNative.CreateHash(provider, out this.hashHandle, IntPtr.Zero, 0, key, key.Length, 0);
                if (status == 0)
                {
                    CngHmac.providerCache.SetFlagsAllowed(false);
                }
            }

            if (status != 0)
            {
                throw new MailException(1005, "Cannot create HMAC " + algorithm + ". Error: " + status);
            }
        }

        public override void Initialize()
		{
			if(this.hashHandle != IntPtr.Zero)
			{
				BCryptNative.DestroyHash(this.hashHandle);
				this.hashHandle = IntPtr.Zero;
			}
		}

		protected override void HashCore(byte[] data, int offset, int count)
		{
			if(this.hashHandle == IntPtr.Zero)
			{
				CreateHashHandle(algorithmName, this.Key);
			}

			byte[] buffer;
			// HashData reads count bytes from the start of its buffer, so a slice that does not
			// cover the whole array is copied out first; offset 4 with count 10 copies ten bytes
			// into a fresh array.
			if(offset == 0 && data.Length == count)
			{
				buffer = data;
			}
			else
			{
				buffer = new byte[count];
				Array.Copy(data, offset, buffer, 0, count);
			}

			int status = BCryptNative.HashData(this.hashHandle, buffer, count, 0);
			if(status != 0)
			{
				throw new MailException(1005, "Cannot hash data. Error: " + status);
			}
		}

		protected override byte[] HashFinal()
		{
			// The output length comes from the hash object's digest length property, not from
			// HashSizeValue.
			var length = BitConverter.ToInt32(BCryptNative.GetPropertyBytes(this.hashHandle, BCryptNative.HashDigestLengthProperty), 0);
			byte[] hash = new byte[length];

			int status = BCryptNative.FinishHash(this.hashHandle, hash, length, 0);
			if(status != 0)
			{
				throw new MailException(1005, "Cannot finish hash. Error: " + status);
			}

			return hash;
		}
    }
}
