/*
 * Every RC4 entry point here throws a plain Exception stating that RC4 requires UseCryptoAPI; none
 * of them returns a value or reads its arguments.
 */
using System;
using System.Security.Cryptography;
namespace Asn1Codec {
	class Rc4Stub {

		/// <summary>
		/// Callers must catch System.Exception rather than MailException, since that is the type
		/// thrown.
		/// </summary>
		public static byte[] Encrypt(byte[] data, byte[] key) {
			throw new Exception("RC4 is not supported unless UseCryptoAPI is true.");
		}

		public static byte[] Decrypt(byte[] data, byte[] key) {
			throw new Exception("RC4 is not supported unless UseCryptoAPI is true.");
		}

		public static void EncryptStream(byte[] prefix, Support.StreamAdapter input, Support.StreamAdapter output, byte[] key, HashAlgorithm[] hashes) {
			throw new Exception("RC4 is not supported unless UseCryptoAPI is true.");
		}

		public static void DecryptStream(Support.StreamAdapter input, Support.StreamAdapter output, byte[] key) {
			throw new Exception("RC4 is not supported unless UseCryptoAPI is true.");
		}

		public static int ComputeKeyLength(byte[] key, byte[] iv) {
			throw new Exception("RC4 is not supported unless UseCryptoAPI is true.");
		}
	}  // Rc4Stub
}
