/*
 * Derives key bytes with PBKDF2 over a keyed hash chosen by name, HMACSHA1 unless set. Setters
 * store the password, salt, iteration count and key length in bits. DeriveBytes passes these to
 * DeriveKeyCore, which fills whole hash-sized blocks with DeriveBlock and keeps the requested
 * prefix.
 */
using System;

namespace Asn1Codec {

	class Pbkdf2KeyDeriver {

		public const int KeyTooLongErrorCode = 200;

		private string _hashAlgorithmName = "HMACSHA1";
		private byte[] _password = new byte [0];
		private byte[] _salt = new byte [0];
		private int _iterations;
		private int _keyLength;

		private byte[] _derivedKey;

	    public string GetHashAlgorithmName () { return _hashAlgorithmName; }
		public void SetHashAlgorithmName (string value) { _hashAlgorithmName = value; }
		public byte[] GetPassword () { return _password; }
	    public void SetPassword (byte[] value) { _password = value; }
	    public byte[] GetSalt () { return _salt; }
	    public void SetSalt (byte[] value) { _salt = value; }
	    public int GetIterations () { return _iterations; }
		public void SetIterations (int value) { _iterations = value; }
		public int GetKeyLength () { return _keyLength; }
		public void SetKeyLength (int value) { _keyLength = value; }

		public byte[] DeriveBytes () {
			return DeriveKeyCore (CryptoHelper.CreateKeyedHashAlgorithm(GetHashAlgorithmName ()), GetPassword (), GetSalt (), GetIterations (), GetKeyLength ());
		}

		public byte[] DeriveKeyCore (System.Security.Cryptography.KeyedHashAlgorithm alg, byte[] pwdBytes, byte[] saltBytes, int iter, int length) {

			// The length arrives in bits, so 256 becomes 32 bytes. GetHashSize is also in bits.
			length /= 8;
			int hashBlockSize = CryptoHelper.GetHashSize (alg) / 8;
			_derivedKey = new byte [length];

			// The limit is 2^32 - 1 hash blocks, and exceeding it raises error code 200.
			if (length > (Math.Pow (2d, 32d) - 1) * hashBlockSize)
				throw new MailException (KeyTooLongErrorCode, "derived key too long");

			if (pwdBytes == null)
				pwdBytes = EmptyBytes;
			if (saltBytes == null)
				saltBytes = EmptyBytes;

			// Whole blocks are computed: 32 bytes with a 20-byte hash need 2 blocks, or 40 bytes,
			// of which the first 32 are kept.
			int l = GetBlockCount (length, hashBlockSize); // l = number of blocks needed to get desired length
			byte[] derivedKey = new byte [l * hashBlockSize];

			int offset = 0;
			for (int a = 0; a < l; a++) {
				DeriveBlock (alg, pwdBytes, saltBytes, iter, a, derivedKey, offset);
				offset += hashBlockSize;
			}

			// derivedKey now has sufficient length, so use it
			SystemUtil.CopyBytes(derivedKey, 0, _derivedKey, 0, length);
			
			return _derivedKey;
		}

		private static void DeriveBlock(System.Security.Cryptography.KeyedHashAlgorithm alg, byte[] pwdBytes, byte[] saltBytes, int iter, int count, byte[] derivedKey, int offset) {
			// Block numbers are 1-based and appended to the salt as 4 big-endian bytes.
			count = count + 1; // use big-endian and start from 1
			byte[] big = new byte[saltBytes.Length + 4];
			SystemUtil.CopyBytes (saltBytes, 0, big, 0, saltBytes.Length);
			big [saltBytes.Length] = (byte) ((count & 0xff000000L) >> 24);
			big [saltBytes.Length + 1] = (byte) ((count & 0x00ff0000) >> 16);
			big [saltBytes.Length + 2] = (byte) ((count & 0x0000ff00) >> 8);
			big [saltBytes.Length + 3] = (byte) (count & 0x000000ff);

			byte[] r = new byte [CryptoHelper.GetHashSize (alg) / 8];

			// The first round hashes the salt plus the block number, and each later round hashes
			// the previous result. Every result is XORed into r, so an iteration count of 0 leaves
			// the block all zero.
			for (int i = 0; i < iter; i++) {
				// We have to initialize for each TransformFinalBlock
				alg.Initialize ();
				CryptoHelper.SetKeyedHashKey (alg, pwdBytes);
				alg.TransformFinalBlock (big, 0, big.Length);
				big = CryptoHelper.GetHashValue (alg);
				XorInto (r, big);
			}
			SystemUtil.CopyBytes (r, 0, derivedKey, offset, r.Length);
		}

		private static void XorInto (byte[] dst, byte[] src) {
			for (int i = 0; i < dst.Length; i++)
				dst [i] ^= src [i];
		}

		private int GetBlockCount (int dkLen, int hLen) {
			return (dkLen / hLen) + (dkLen % hLen > 0 ? 1 : 0);
		}

		private static byte[] EmptyBytes = new byte [0]; // the Zero-length array
	}

}
