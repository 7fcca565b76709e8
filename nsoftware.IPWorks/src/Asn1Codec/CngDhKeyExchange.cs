/*
 * Computes a Diffie-Hellman shared secret through the Windows CNG wrappers in BCryptNative,
 * starting from big-number inputs. Both public entry points call DeriveSecretCore. They differ
 * only in the kdf string they pass and in whether a hash name and prepend/append bytes come with
 * it. DeriveSecretCore sizes every number to one common keyLength and imports the peer's values as
 * one key and the caller's pair as another. It then agrees a secret between the two keys and
 * derives the output bytes in two passes. Its finally block releases each native handle and
 * unmanaged buffer it obtained.
 */
using System;
using System.Runtime.InteropServices;

namespace Asn1Codec
{
	internal class CngDhKeyExchange
	{
		/// <summary>
		/// Derives with BCryptNative.TruncateFlag and no KDF parameters; on this path the output
		/// bytes are reversed before return.
		/// </summary>
		static public byte[] DeriveSecret(BigNumber peerPublic, BigNumber ownPublic, BigNumber ownPrivate, BigNumber prime, BigNumber generator)
		{
			return CngDhKeyExchange.DeriveSecretCore(peerPublic, ownPublic, ownPrivate, prime, generator, BCryptNative.TruncateFlag, null, null, null);
		}
        /// <summary>
        /// Derives with BCryptNative.HashHandleType. hashAlgorithm must be non-null, because its
        /// length is read when the parameters are built; prepend and append may be null or empty.
        /// </summary>
        static public byte[] DeriveSecretWithKdf(BigNumber peerPublic, BigNumber ownPublic, BigNumber ownPrivate, BigNumber prime, BigNumber generator, string hashAlgorithm, byte[] prepend, byte[] append)
		{
			return CngDhKeyExchange.DeriveSecretCore(peerPublic, ownPublic, ownPrivate, prime, generator, BCryptNative.HashHandleType, hashAlgorithm, prepend, append);
		}
		static public byte[] DeriveSecretCore(BigNumber peerPublic, BigNumber ownPublic, BigNumber ownPrivate, BigNumber prime, BigNumber generator, string kdf, string hashAlgorithm, byte[] prepend, byte[] append)
		{
			IntPtr algorithmHandle = IntPtr.Zero;
			IntPtr publicKeyHandle = IntPtr.Zero;
			IntPtr privateKeyHandle = IntPtr.Zero;
			IntPtr secretHandle = IntPtr.Zero;
			IntPtr prependPointer = IntPtr.Zero;
			IntPtr appendPointer = IntPtr.Zero;
			IntPtr hashNamePointer = IntPtr.Zero;
			GCHandle parametersHandle = default(GCHandle);

			BCryptNative.SecretParameters[] parameters = new BCryptNative.SecretParameters[3];
			byte[] blob = null;

			// The provider is opened before the try block, so a failure here throws with nothing
			// yet to release.
			if(BCryptNative.OpenAlgorithmProvider(out algorithmHandle, BCryptNative.DhAlgorithmName, null, 0) != 0)
			{
				throw new MailException(1003, "Cannot open Diffie Hellman algorithm provider.");
			}

			try
			{
				byte[] primeBytes = prime.ToByteArray();
				// Rounds the prime's byte count to a multiple of 8: down when the remainder is
				// under 4, up otherwise. For 129 bytes, 129 % 8 = 1 gives 128; for 132 bytes, the
				// remainder 4 gives 136.
				int keyLength = ((primeBytes.Length - (primeBytes.Length % 8)) + ((primeBytes.Length % 8) < 4 ? 0 : 8));

				// The copies below take exactly keyLength bytes from each resized value, so each
				// must come back at least that long.
				byte[] peerBytes = CryptoHelper.ResizeBytes(keyLength, peerPublic.ToByteArray());
				byte[] publicBytes = CryptoHelper.ResizeBytes(keyLength, ownPublic.ToByteArray());
				byte[] privateBytes = CryptoHelper.ResizeBytes(keyLength, ownPrivate.ToByteArray());
				primeBytes = CryptoHelper.ResizeBytes(keyLength, primeBytes);
				byte[] generatorBytes = CryptoHelper.ResizeBytes(keyLength, generator.ToByteArray());

				// Sized for the larger four-value layout and reused for both imports; the first
				// import reads only its first 8 + 3 * keyLength bytes.
				blob = new byte[8 + ((keyLength) * 4)];
				byte[] lengthBytes = BitConverter.GetBytes(keyLength);

				int blobLength = (8 + ((keyLength) * 3));
				int offset = 0;
				Array.Copy(BCryptNative.DhPrivateMagic, 0, blob, offset, 4); offset += 4;
				Array.Copy(lengthBytes, 0, blob, offset, 4); offset += 4;
				Array.Copy(primeBytes, 0, blob, offset, keyLength); offset += keyLength;
				Array.Copy(generatorBytes, 0, blob, offset, keyLength); offset += keyLength;
				Array.Copy(peerBytes, 0, blob, offset, keyLength);

				// First import: DhPrivateMagic, the length, prime, generator and peer value,
				// passed as DhPublicBlobType.
				if(BCryptNative.ImportKeyPair(algorithmHandle, IntPtr.Zero, BCryptNative.DhPublicBlobType, ref publicKeyHandle, blob, blobLength, 0) != 0)
				{
                    throw new MailException(1004, "Cannot import Diffie Hellman key pair. A");
				}

				// Overwrites the same buffer with DhParamsMagic, the length, prime, generator, own
				// public and own private value, passed as DhPrivateBlobType.
				blobLength = (8 + ((keyLength) * 4));
				offset = 0;
				Array.Copy(BCryptNative.DhParamsMagic, 0, blob, offset, 4); offset += 4;
				Array.Copy(lengthBytes, 0, blob, offset, 4); offset += 4;
				Array.Copy(primeBytes, 0, blob, offset, keyLength); offset += keyLength;
				Array.Copy(generatorBytes, 0, blob, offset, keyLength); offset += keyLength;
				Array.Copy(publicBytes, 0, blob, offset, keyLength); offset += keyLength;
				Array.Copy(privateBytes, 0, blob, offset, keyLength);

				if(BCryptNative.ImportKeyPair(algorithmHandle, IntPtr.Zero, BCryptNative.DhPrivateBlobType, ref privateKeyHandle, blob, blobLength, 0) != 0)
				{
                    throw new MailException(1004, "Cannot import Diffie Hellman key pair.");
				}

				// Zeroes the buffer once both imports are done, so the private value does not stay
				// in it for the rest of the call.
				Array.Clear(blob, 0, blob.Length);

				if(BCryptNative.SecretAgreement(privateKeyHandle, publicKeyHandle, ref secretHandle, 0) != 0)
				{
					throw new MailException(1005, "Cannot do Diffie Hellman key exchange.");
				}

				uint secretLength = 0;
				BCryptNative.KdfParameters kdfParameters = new BCryptNative.KdfParameters();

				// Builds three entries: the hash name as UTF-16 counted with its terminator
				// ("SHA256" gives (6 + 1) * 2 = 14 bytes), then the prepend bytes, then the append
				// bytes. Null or empty prepend or append bytes keep a zero pointer and a count of
				// 0.
				if(kdf == BCryptNative.HashHandleType)
				{
					parameters[0].ParamType = BCryptNative.FlagNone;
					parameters[0].ParamCount = (hashAlgorithm.Length + 1) * 2;
					hashNamePointer = Marshal.StringToCoTaskMemUni(hashAlgorithm);
					parameters[0].ParamPointer = hashNamePointer;

					parameters[1].ParamType = BCryptNative.FlagFirst;
					parameters[1].ParamCount = ((prepend == null) ? 0 : prepend.Length);
					if(prepend != null && prepend.Length > 0)
					{
						prependPointer = Marshal.AllocHGlobal(prepend.Length);
						Marshal.Copy(prepend, 0, prependPointer, prepend.Length);
					}
					parameters[1].ParamPointer = prependPointer;

					parameters[2].ParamType = BCryptNative.FlagSecond;
					parameters[2].ParamCount = ((append == null) ? 0 : append.Length);
					if(append != null && append.Length > 0)
					{
						appendPointer = Marshal.AllocHGlobal(append.Length);
						Marshal.Copy(append, 0, appendPointer, append.Length);
					}
					parameters[2].ParamPointer = appendPointer;
	
					kdfParameters.BufferType = parameters.Length;
					// Pins the managed parameters array and hands its address to native
					// code.
					parametersHandle = GCHandle.Alloc(parameters, GCHandleType.Pinned);
					kdfParameters.BufferPointer = parametersHandle.AddrOfPinnedObject();
					kdfParameters.BufferLength = 0;
				}

				// This first pass gives a null buffer so that secretLength receives the required
				// size; the second pass fills a buffer of exactly that size.
				if(BCryptNative.DeriveKey(secretHandle, kdf, ref kdfParameters, null, 0, out secretLength, 0) != 0)
				{
					throw new MailException(1005, "Cannot derive Diffie Hellman key pair.");
				}

				byte[] secret = new byte[secretLength];

				if(BCryptNative.DeriveKey(secretHandle, kdf, ref kdfParameters, secret, secretLength, out secretLength, 0) != 0)
				{
					throw new MailException(1005, "Cannot derive Diffie Hellman key pair.");
				}

				if(kdf == BCryptNative.TruncateFlag)
				{
					Array.Reverse(secret, 0, secret.Length);
				}
			
				return secret;
			}
			finally
			{
				// Each resource is released only if it was obtained, so an exception at any
				// earlier step frees just what existed at that point.
				if(parametersHandle.IsAllocated)
					parametersHandle.Free();

				if(hashNamePointer != IntPtr.Zero)
					Marshal.FreeCoTaskMem(hashNamePointer);

				if(appendPointer != IntPtr.Zero)
					Marshal.FreeHGlobal(appendPointer);

				if(prependPointer != IntPtr.Zero)
					Marshal.FreeHGlobal(prependPointer);

				if(secretHandle != IntPtr.Zero)
					BCryptNative.DestroySecret(secretHandle);

				if(publicKeyHandle != IntPtr.Zero)
					BCryptNative.DestroyKey(publicKeyHandle);

				if(privateKeyHandle != IntPtr.Zero)
					BCryptNative.DestroyKey(privateKeyHandle);

				if(algorithmHandle != IntPtr.Zero)
					BCryptNative.CloseAlgorithmProvider(algorithmHandle, 0);
			}
		}
	}
}
