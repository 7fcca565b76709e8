/*
 * Opens one CNG algorithm provider handle for each of SHA1, SHA256, SHA384 and SHA512 on first
 * request, and closes them in its finalizer. It also carries flagsAllowed, which CngHmac reads and
 * clears. flagsAllowed starts true and goes false once a provider or hash opens only without
 * BCryptNative.SecretLengthBytes.
 */
using System;

namespace Asn1Codec
{
	internal class HashProviderCache
	{
		private IntPtr sha1Handle = IntPtr.Zero;
		private IntPtr sha256Handle = IntPtr.Zero;
		private IntPtr sha384Handle = IntPtr.Zero;
		private IntPtr sha512Handle = IntPtr.Zero;

		~HashProviderCache()
		{
			if(sha1Handle != IntPtr.Zero)
			{
				BCryptNative.CloseAlgorithmProvider(sha1Handle, 0);
				sha1Handle = IntPtr.Zero;
			}

			if(sha256Handle != IntPtr.Zero)
			{
				BCryptNative.CloseAlgorithmProvider(sha256Handle, 0);
				sha256Handle = IntPtr.Zero;
			}

			if(sha384Handle != IntPtr.Zero)
			{
				BCryptNative.CloseAlgorithmProvider(sha384Handle, 0);
				sha384Handle = IntPtr.Zero;
			}

			if(sha512Handle != IntPtr.Zero)
			{
				BCryptNative.CloseAlgorithmProvider(sha512Handle, 0);
				sha512Handle = IntPtr.Zero;
			}
		}

		private bool flagsAllowed = true;
		public bool IsFlagsAllowed()
		{
			return this.flagsAllowed;
		}
		public void SetFlagsAllowed(bool allowed)
		{
			this.flagsAllowed = allowed;
		}

		/// <summary>
		/// Names must match exactly, case included; any other name returns IntPtr.Zero, which
		/// CngHmac reports as unsupported. Each handle is opened once and reused afterward.
		/// </summary>
		public IntPtr GetProviderHandle(string algorithm)
		{
			if(algorithm == "SHA1")
			{
				if(sha1Handle == IntPtr.Zero)
				{
					OpenProvider(BCryptNative.Sha1AlgorithmName, true, out sha1Handle);
				}

				return sha1Handle;
			}

			if(algorithm == "SHA256")
			{
				if(sha256Handle == IntPtr.Zero)
				{
					OpenProvider(BCryptNative.Sha256AlgorithmName, true, out sha256Handle);
				}

				return sha256Handle;
			}

			if(algorithm == "SHA384")
			{
				if(sha384Handle == IntPtr.Zero)
				{
					OpenProvider(BCryptNative.Sha384AlgorithmName, true, out sha384Handle);
				}

				return sha384Handle;
			}

			if(algorithm == "SHA512")
			{
				if(sha512Handle == IntPtr.Zero)
				{
					OpenProvider(BCryptNative.Sha512AlgorithmName, true, out sha512Handle);
				}

				return sha512Handle;
			}

			return IntPtr.Zero;
		}
		private void OpenProvider(string algorithm, bool hmac, out IntPtr handle)
		{
			int flags = 0;
			if (hmac) { flags |= BCryptNative.BitsPerByte; }

			// The hmac argument adds BitsPerByte to the flags. The call first tries those flags
			// plus SecretLengthBytes. If that fails and the plain flags succeed, flagsAllowed goes
			// false for every later caller; if both fail, it throws with the last status.
			int status = BCryptNative.OpenAlgorithmProvider(out handle, algorithm, null, (flags | BCryptNative.SecretLengthBytes));
			if(status != 0)
			{
				status = BCryptNative.OpenAlgorithmProvider(out handle, algorithm, null, flags);
				if(status == 0)
				{
					this.flagsAllowed = false;
				}
			}
			if(status != 0)
			{
				throw new MailException(1005, "Cannot open algorithm provider: " + algorithm + ". Error: " + status);
			}
		}
	}
}
