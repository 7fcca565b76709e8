using System;
using System.Globalization;
using System.IO;
using System.Security.Cryptography;
namespace Asn1Codec {
	/// <summary>Message digest computation over a hash algorithm.</summary>
	class HashComputer {
		internal HashAlgorithm Algorithm;

		/// <summary>Compute the SHA-1 of the given data.</summary>
		public static byte[] ComputeSha1(byte[] data) {
			// Any failure gives an empty array instead of an exception.
			byte[] result = new byte[0];
			try {
				result = HashComputer.ComputeHash2("sha1", data);
			} catch (Exception) {
			}
			return result;
		}

		public static byte[] ComputeHash2(string algorithm, byte[] data) {
			// A null or empty name returns null without throwing.
			if (algorithm == null || algorithm.Length <= 0) {
				return null;
			}
			// The name is upper-cased with the invariant culture so that "md5" and "MD5" both
			// reach the FIPS check.
			algorithm = algorithm.ToUpper(CultureInfo.InvariantCulture);
			// In FIPS mode, any name beginning with "MD" is refused.
			if (EmptyBytes.FipsMode && algorithm.StartsWith("MD", StringComparison.Ordinal)) {
				throw new InvalidPaddingException("Hash algorithm \"" + algorithm + "\" is not supported in FIPS compliance mode.");
			}
			return CryptoHelper.ComputeHash3(algorithm, data);
		}

		/// <summary>Compute the hash of the given input using the given algorithm.</summary>
		/// <param name="algorithm">hash algorithm to use</param>
		/// <param name="stream">input to hash</param>
		/// <returns>digest data</returns>
		/// <exception cref="MailException">
		/// if the input cannot be read
		/// </exception>
		public static byte[] ComputeHashOfStream(string algorithm, Support.StreamAdapter stream) {
			if (algorithm == null || algorithm.Length <= 0) {
				return null;
			}
			algorithm = algorithm.ToUpper(CultureInfo.InvariantCulture);
			if (EmptyBytes.FipsMode && algorithm.StartsWith("MD", StringComparison.Ordinal)) {
				throw new InvalidPaddingException("Hash algorithm \"" + algorithm + "\" is not supported in FIPS compliance mode.");
			}
			try {
				return CryptoHelper.CreateHashAlgorithm(algorithm).ComputeHash(Support.StreamAdapter.ToStream(stream));
			} catch (IOException ioe) {
				throw new MailException(ioe);
			}
		}

		/// <summary>Initialize this message digest.</summary>
		public HashComputer(string algorithm) {
			this.Algorithm = CryptoHelper.CreateHashAlgorithm(algorithm);
			this.Reset();
		}

		/// <summary>Initialize this message digest.</summary>
		public void Reset() {
			try {
				this.Algorithm.Initialize();
			} catch (InvalidPaddingException ex) {
				throw new MailException(ex);
			}
		}

		/// <summary>Update a block of this message digest.</summary>
		public void Update(byte[] data) {
			try {
				this.Algorithm.TransformBlock(data, 0, data.Length, data, 0);
			} catch (InvalidPaddingException ise) {
				throw new MailException(ise);
			}
		}

		/// <summary>Update a block of this message digest.</summary>
		public void UpdateRange(byte[] data, int offset, int count) {
			try {
				this.Algorithm.TransformBlock(data, offset, count, data, offset);
			} catch (InvalidPaddingException ise) {
				throw new MailException(ise);
			}
		}

		/// <summary>Complete and get the message digest.</summary>
		/// <returns>digest bytes</returns>
		public byte[] Finish() {
			try {
				byte[] empty = new byte[0];
				// An empty final block completes the digest, and Hash is valid only after this.
				// Call Reset before reusing the object.
				this.Algorithm.TransformFinalBlock(empty, 0, 0);
				return this.Algorithm.Hash;
			} catch (InvalidPaddingException ise) {
				throw new MailException(ise);
			}
		}
	}  //  HashComputer
}
