using System;
using System.Security.Cryptography;
namespace Asn1Codec {
	/// <summary>RC2 encryption and decryption.</summary>
	class Rc2Cipher {

		/// <summary>Encrypt a byte array using the given key/IV.</summary>
		public static byte[] EncryptRc2(byte[] data, byte[] key, byte[] iv, int keySize) {
			// Every entry point refuses RC2 in FIPS mode before the key is used.
			if (EmptyBytes.FipsMode) {
				throw new InvalidPaddingException("Symmetric algorithm \"RC2\" is not supported in FIPS compliance mode.");
			}
			Rc2Algorithm algorithm = new Rc2Algorithm();
			algorithm.KeySize = keySize;
			// PKCS7 padding always adds 1 to 8 bytes to the 8-byte RC2 block. For example, 16
			// bytes in gives 24 out, and 13 bytes in gives 16 out.
			algorithm.Padding = PaddingMode.PKCS7;
			return algorithm.CreateEncryptor(key, iv).TransformFinalBlock(data, 0, data.Length);
		}

		/// <summary>Decrypt a byte array using the given key/IV.</summary>
		public static byte[] DecryptRc2(byte[] data, byte[] key, byte[] iv, int keySize) {
			if (EmptyBytes.FipsMode) {
				throw new InvalidPaddingException("Symmetric algorithm \"RC2\" is not supported in FIPS compliance mode.");
			}
			Rc2Algorithm algorithm = new Rc2Algorithm();
			algorithm.KeySize = keySize;
			algorithm.Padding = PaddingMode.PKCS7;
			return algorithm.CreateDecryptor(key, iv).TransformFinalBlock(data, 0, data.Length);
		}

		/// <summary>Encrypt a stream with RC2, feeding the given hashes with the input.</summary>
		/// <exception cref="InvalidPaddingException">if RC2 is used in FIPS compliance mode</exception>
		public static void EncryptStream(byte[] prefix, Support.StreamAdapter input, Support.StreamAdapter output, byte[] key, byte[] iv, int keySize, HashAlgorithm[] hashes) {
			if (EmptyBytes.FipsMode) {
				throw new InvalidPaddingException("Symmetric algorithm \"RC2\" is not supported in FIPS compliance mode.");
			}
			ICryptoTransform transform = null;
			Rc2Algorithm algorithm = new Rc2Algorithm();
			algorithm.KeySize = keySize;
			algorithm.Padding = PaddingMode.PKCS7;
			transform = algorithm.CreateEncryptor(key, iv);
			// Buffers hold 1000 blocks, which is 8000 bytes for RC2.
			byte[] inputBuffer = new byte[transform.InputBlockSize * 1000];
			byte[] outputBuffer = new byte[transform.OutputBlockSize * 1000];
			int count = 0;
			int written = 0;
			// Prefix bytes are encrypted and hashed ahead of the input, as its first part. The
			// prefix must fit in the buffer.
			if (prefix.Length != 0) {
				System.Array.Copy(prefix, 0, inputBuffer, 0, prefix.Length);
				count = prefix.Length;
			}
			for (int i = 0; i < hashes.Length; i++) {
				if (hashes[i] != null) {
					hashes[i].Initialize();
				}
			}
			// Only a completely full buffer is transformed inside the loop, so TransformBlock
			// always gets whole blocks. A short read ends the loop, and the remainder goes to
			// TransformFinalBlock, which adds the padding.
			while ((count += Math.Max(0, input.ReadBlock(inputBuffer, count, inputBuffer.Length - count))) > 0) {
				if (count != inputBuffer.Length) {
					break;
				}
				written = transform.TransformBlock(inputBuffer, 0, count, outputBuffer, 0);
				// The hashes see the same plaintext bytes as the cipher.
				for (int i = 0; i < hashes.Length; i++) {
					if (hashes[i] != null) {
						hashes[i].TransformBlock(inputBuffer, 0, count, inputBuffer, 0);
					}
				}
				output.WriteBlock(outputBuffer, 0, written);
				count = 0;
			}
			// always call TransformFinalBlock so the padding is written out
			output.Write(transform.TransformFinalBlock(inputBuffer, 0, count == -1 ? 0 : count));
			for (int i = 0; i < hashes.Length; i++) {
				if (hashes[i] != null) {
					hashes[i].TransformFinalBlock(inputBuffer, 0, count == -1 ? 0 : count);
				}
			}
		}  //  EncryptStream

		/// <summary>Decrypt a stream with RC2.</summary>
		/// <exception cref="InvalidPaddingException">if RC2 is used in FIPS compliance mode</exception>
		public static void DecryptStream(Support.StreamAdapter input, Support.StreamAdapter output, byte[] key, byte[] iv, int keySize) {
			if (EmptyBytes.FipsMode) {
				throw new InvalidPaddingException("Symmetric algorithm \"RC2\" is not supported in FIPS compliance mode.");
			}
			ICryptoTransform transform = null;
			Rc2Algorithm algorithm = new Rc2Algorithm();
			algorithm.KeySize = keySize;
			algorithm.Padding = PaddingMode.PKCS7;
			transform = algorithm.CreateDecryptor(key, iv);
			byte[] inputBuffer = new byte[transform.InputBlockSize * 1000];
			int count = 0;
			// As with encryption, a short final buffer is left for TransformFinalBlock, which
			// checks and removes the padding.
			while ((count = input.Read(inputBuffer)) > 0) {
				byte[] outputBuffer = new byte[transform.OutputBlockSize * 1000];
				if (count != inputBuffer.Length) {
					break;
				}
				int written = transform.TransformBlock(inputBuffer, 0, count, outputBuffer, 0);
				output.WriteBlock(outputBuffer, 0, written);
			}
			// always call TransformFinalBlock so any padding is gathered and verified
			output.Write(transform.TransformFinalBlock(inputBuffer, 0, (count == -1 ? 0 : count)));
		}  //  DecryptStream

		/// <summary>Get the input block size of an RC2 encryptor.</summary>
		/// <exception cref="InvalidPaddingException">if RC2 is used in FIPS compliance mode</exception>
		public static int GetBlockSize(byte[] key, byte[] iv, int keySize) {
			// Returns the input block size in bytes, which is 8 for RC2.
			if (EmptyBytes.FipsMode) {
				throw new InvalidPaddingException("Symmetric algorithm \"RC2\" is not supported in FIPS compliance mode.");
			}
			Rc2Algorithm algorithm = new Rc2Algorithm();
			algorithm.KeySize = keySize;
			algorithm.Padding = PaddingMode.PKCS7;
			return algorithm.CreateEncryptor(key, iv).InputBlockSize;
		}  //  GetBlockSize
	}  //  Rc2Cipher
}
