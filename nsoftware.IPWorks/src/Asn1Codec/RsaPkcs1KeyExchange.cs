/*
 * Implements RSA with managed big-number arithmetic: encryption and decryption with PKCS#1 v1.5
 * type-2 padding or OAEP, signing and verification with PKCS#1 v1.5 type-1 padding or PSS, and
 * import, export and generation of keys. Each public entry point resolves a hash from a name or an
 * instance, builds or checks an encoded block one modulus long, and passes it through
 * PublicKeyOperation (encrypt, verify) or PrivateKeyOperation (decrypt, sign). All key state lives
 * in the BigNumber fields. ImportParameters or key generation must run first; otherwise operations
 * throw "RSA parameters not set", except ExportParameters, which generates a key on demand.
 */
using System;
using System.IO;
using System.Globalization;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
namespace Asn1Codec
{
    #pragma warning disable 1591

	/// <summary>
	/// Overrides the PKCS#1 key-exchange and parameter members of KeyExchangeBase. All padding,
	/// masking and modular arithmetic is done in this class on BigNumber values.
	/// </summary>
	internal class RsaPkcs1KeyExchange : KeyExchangeBase
	{
        /// <summary>
        /// Fixed digests used as the OAEP label hash when no label is given. DecryptOaep and
        /// EncryptOaep pick one by hash length in bytes (20, 28, 32, 48 or 64) and fall back to
        /// EmptySha1Hash for any other length.
        /// </summary>
        private static byte[] EmptySha1Hash = new byte[] {218, 57, 163, 238, 94, 107, 75, 13, 50, 85, 191, 239, 149, 96, 24, 144, 175, 216, 7, 9};
        private static byte[] EmptySha224Hash = new byte[] {209, 74, 2, 140, 42, 58, 43, 201, 71, 97, 2, 187, 40, 130, 52, 196, 21, 162, 176, 31, 130, 142, 166, 42, 197, 179, 228, 47};
        private static byte[] EmptySha256Hash = new byte[] {227, 176, 196, 66, 152, 252, 28, 20, 154, 251, 244, 200, 153, 111, 185, 36, 39, 174, 65, 228, 100, 155, 147, 76, 164, 149, 153, 27, 120, 82, 184, 85};
        private static byte[] EmptySha384Hash = new byte[] {56, 176, 96, 167, 81, 172, 150, 56, 76, 217, 50, 126, 177, 177, 227, 106, 33, 253, 183, 17, 20, 190, 7, 67, 76, 12, 199, 191, 99, 246, 225, 218, 39, 78, 222, 191, 231, 111, 101, 251, 213, 26, 210, 241, 72, 152, 185, 91};
        private static byte[] EmptySha512Hash = new byte[] {207, 131, 225, 53, 126, 239, 184, 189, 241, 84, 40, 80, 214, 109, 128, 7, 214, 32, 228, 5, 11, 87, 21, 220, 131, 244, 169, 33, 211, 108, 233, 206, 71, 208, 209, 60, 93, 133, 242, 176, 255, 131, 24, 210, 135, 126, 236, 47, 99, 185, 49, 189, 71, 65, 122, 129, 165, 56, 50, 122, 249, 39, 218, 62};
        /// <summary>
        /// Byte strings placed between the separator and the digest in PKCS#1 v1.5 signature
        /// blocks. SignPkcs1 and VerifyPkcs1 read the last byte of each as the digest length the
        /// supplied hash must have.
        /// </summary>
        private static byte[] Md2Prefix = new byte[] {48, 32, 48, 12, 6, 8, 42, 134, 72, 134, 247, 13, 2, 2, 5, 0, 4, 16};
        private static byte[] Md5Prefix = new byte[] {48, 32, 48, 12, 6, 8, 42, 134, 72, 134, 247, 13, 2, 5, 5, 0, 4, 16};
        private static byte[] Sha1Prefix = new byte[] {48, 33, 48, 9, 6, 5, 43, 14, 3, 2, 26, 5, 0, 4, 20};
        private static byte[] Sha256Prefix = new byte[] {48, 49, 48, 13, 6, 9, 96, 134, 72, 1, 101, 3, 4, 2, 1, 5, 0, 4, 32};
        private static byte[] Sha384Prefix = new byte[] {48, 65, 48, 13, 6, 9, 96, 134, 72, 1, 101, 3, 4, 2, 2, 5, 0, 4, 48};
        private static byte[] Sha512Prefix = new byte[] {48, 81, 48, 13, 6, 9, 96, 134, 72, 1, 101, 3, 4, 2, 3, 5, 0, 4, 64};
        private static byte[] Sha224Prefix = new byte[] {48, 45, 48, 13, 6, 9, 96, 134, 72, 1, 101, 3, 4, 2, 4, 5, 0, 4, 28};
        private static byte[] Ripemd160Prefix = new byte[] {48, 33, 48, 9, 6, 5, 43, 36, 3, 2, 1, 5, 0, 4, 20};
        /// <summary>
        /// Never copied into a block. SignPkcs1 and VerifyPkcs1 test for this exact array by
        /// reference and then skip prefix handling. Its single byte serves only as the expected
        /// hash length.
        /// </summary>
        private static byte[] Md5Sha1Prefix = new byte[] {36};
        /// <summary>
        /// Empty, so SignPkcs1 skips the hash-length check. The resulting block holds only padding,
        /// a zero separator and the raw hash.
        /// </summary>
        private static byte[] NoPrefix = new byte[0];
        /// <summary>
        /// Picks a prefix by the runtime type of the algorithm. The first matching type test wins,
        /// so a type deriving from an earlier-tested class gets that earlier prefix. Any unmatched
        /// algorithm throws InvalidPaddingException.
        /// </summary>
        private static byte[] GetPrefixForAlgorithm(System.Security.Cryptography.HashAlgorithm algorithm)
		{
            if (algorithm is Md5Hash)
			{
				return Md5Prefix;
			}
			if (algorithm is Md2Hash)
			{
				return Md2Prefix;
			}
			if (algorithm is Sha1Hash)
			{
				return Sha1Prefix;
			}
			if (algorithm is Sha224Hash)
			{
				return Sha224Prefix;
			}
			if (algorithm is Sha256Hash)
			{
				return Sha256Prefix;
			}
			if (algorithm is Sha384Hash)
			{
				return Sha384Prefix;
			}
			if (algorithm is Hash512Base)
			{
				return Sha512Prefix;
			}
			if (algorithm is Md5Sha1Hash)
			{
				return Md5Sha1Prefix;
			}
			if (algorithm is Ripemd160Hash)
			{
				return Ripemd160Prefix;
			}
			throw new InvalidPaddingException("Unsupported hash.");
		}
		/// <summary>
		/// Maps a hash name to its prefix. A null name selects Sha1Prefix. Matching ignores case,
		/// so "sha256" returns Sha256Prefix, and both "RIPEMD160" and "RIPEMD-160" are accepted.
		/// Any other name throws.
		/// </summary>
		private static byte[] GetPrefixForName(string name)
		{
			if (name != null)
			{
				name = name.ToUpper(CultureInfo.InvariantCulture);
			}
			
			if (name == null || name.Equals("SHA1", StringComparison.OrdinalIgnoreCase))
			{
				return Sha1Prefix;
			}
			
			if (name.Equals("MD5", StringComparison.OrdinalIgnoreCase))
			{
				return Md5Prefix;
			}
			
			if (name.Equals("MD2", StringComparison.OrdinalIgnoreCase))
			{
				return Md2Prefix;
			}
			
			if (name.Equals("SHA256", StringComparison.OrdinalIgnoreCase))
			{
				return Sha256Prefix;
			}
			
			if (name.Equals("SHA384", StringComparison.OrdinalIgnoreCase))
			{
				return Sha384Prefix;
			}
			
			if (name.Equals("SHA512", StringComparison.OrdinalIgnoreCase))
			{
				return Sha512Prefix;
			}
			
			if (name.Equals("SHA224", StringComparison.OrdinalIgnoreCase))
			{
				return Sha224Prefix;
			}
			
			if (name.Equals("RIPEMD160", StringComparison.OrdinalIgnoreCase) || name.Equals("RIPEMD-160", StringComparison.OrdinalIgnoreCase))
			{
				return Ripemd160Prefix;
			}

			if (name.Equals("MD5SHA1", StringComparison.OrdinalIgnoreCase))
			{
				return Md5Sha1Prefix;
			}

			throw new InvalidPaddingException("Unsupported hash.");
		}
		/// <summary>
		/// Accepts either a hash name, which is turned into a new algorithm by
		/// CryptoHelper.CreateHashAlgorithm, or a HashAlgorithm instance, which is returned as the
		/// same reference, so its state is shared with the caller. Null throws
		/// ArgumentNullException; any other type throws ArgumentException.
		/// </summary>
		private static System.Security.Cryptography.HashAlgorithm ResolveHashAlgorithm(object hashAlgorithm)
		{
			if (hashAlgorithm == null)
			{
				throw new ArgumentNullException("halg");
			}
			
			System.Security.Cryptography.HashAlgorithm result;

			if (hashAlgorithm is string)
			{
				result = CryptoHelper.CreateHashAlgorithm((string)hashAlgorithm);
			}
			else if (hashAlgorithm is System.Security.Cryptography.HashAlgorithm)
			{
				result = (System.Security.Cryptography.HashAlgorithm)hashAlgorithm;
			}
			else
			{
				throw new ArgumentException("RSA requires a hash.");
			}

			return result;
		}
		private static string InvalidCipherTextMessage = "Invalid cipher text. The data may not have been encrypted with the public key corresponding to the specified private key data.";
		/// <summary>
		/// Key components. After import, the modulus may be held together with only the public
		/// exponent or only the private exponent. The prime and CRT fields are optional; when all
		/// of them are present, PrivateKeyOperation takes the CRT path.
		/// </summary>
		private BigNumber modulus;
		private BigNumber publicExponent;
		private BigNumber privateExponent;
		private BigNumber primeP;
		private BigNumber primeQ;
		private BigNumber inverseQ;
		private BigNumber exponentP;
		private BigNumber exponentQ;
		/// <summary>
		/// Read only by ImportParameters, which then rejects a modulus whose bit length falls
		/// outside LegalKeySizesValue.
		/// </summary>
		private bool enforceKeySize;

		public RsaPkcs1KeyExchange() : this(false)
		{
		}
		
		/// <summary>
		/// Legal sizes run from 384 to 4096 bits in steps of 8, and the default size is 1024 bits.
		/// ImportParameters replaces KeySizeValue with the imported modulus bit length.
		/// </summary>
		public RsaPkcs1KeyExchange(bool enforceLegalKeySize)
		{
            enforceKeySize = enforceLegalKeySize;
			this.LegalKeySizesValue = new KeySizes[1];
			this.LegalKeySizesValue[0] = new KeySizes(384, 4096, 8);
			this.KeySizeValue = 1024;
		}

		/// <summary>
		/// Reads data as an unsigned big-endian integer and raises it to the public exponent mod n.
		/// The trimmed result is left-padded with zeros to KeySizeValue/8 bytes; for example, a
		/// 127-byte result under a 1024-bit key becomes 128 bytes with one leading zero. Results
		/// are never shortened.
		/// </summary>
		private byte[] PublicKeyOperation(byte[] data)
		{
			if (modulus == null || publicExponent == null)
			{
				throw new InvalidPaddingException("RSA parameters not set (public key data missing).");
			}
			

			BigNumber input = new BigNumber(1, data);
			byte[] result = CryptoHelper.GetTrimmedKeyBytes(input.ModPow(publicExponent, modulus));
			if (result.Length < this.KeySizeValue / 8)
			{
				byte[] padded = new byte[this.KeySizeValue / 8];
				SystemUtil.CopyBytes(result, 0, padded, padded.Length - result.Length, result.Length);
				result = padded;
			}
			return result;
		}
		
		/// <summary>
		/// The guard passes if either (d, n) or (p, q, qInv) is available. The CRT path
		/// additionally needs dP and dQ. If only the primes are set without CRT exponents and no d
		/// exists, the final else throws. The result is not padded to the key length, so callers
		/// either PadLeft it or compare its length.
		/// </summary>
		private byte[] PrivateKeyOperation(byte[] data)
		{
			if (((this.privateExponent == null || this.modulus == null) && (this.primeP == null || this.primeQ == null || this.inverseQ == null)))
			{
				throw new InvalidPaddingException("RSA parameters not set (private key data missing).");
			}
			
			BigNumber input = new BigNumber(1, data);
			byte[] result = null;
			if (this.exponentP != null && this.exponentQ != null && this.primeP != null && this.primeQ != null && this.inverseQ != null)
			{
				// CRT recombination: m1 = c^dP mod p, m2 = c^dQ mod q, h = (m1 − m2)·qInv mod p,
				// and the result is m2 + q·h, which equals c^d mod n.
				BigNumber resultP = input.ModPow(this.exponentP, this.primeP);
				BigNumber resultQ = input.ModPow(this.exponentQ, this.primeQ);
				BigNumber h = resultP.Subtract(resultQ).Multiply(this.inverseQ).Mod(this.primeP);
				BigNumber offset = this.primeQ.Multiply(h);
				result = resultQ.Add(offset).ToByteArray();
			}
			else if (this.privateExponent != null && this.modulus != null)
			{
				result = input.ModPow(this.privateExponent, this.modulus).ToByteArray();
			}
			else
			{
				throw new InvalidPaddingException("RSA parameters not set (private key data missing).");
			}

			// At most one leading zero byte is dropped. Callers that need a fixed width pad the
			// result back to keyLength.
			if (result[0] == 0)
			{
				byte[] trimmed = new byte[result.Length - 1];
				System.Array.Copy(result, 1, trimmed, 0, trimmed.Length);
				result = trimmed;
			}
			return result;
		}

    	/// <summary>
    	/// Reverses EncryptOaep. With no hash argument, the hash length defaults to 20 and a
    	/// non-empty label is hashed with SHA1.Create. The block layout is 00 || maskedSeed (h
    	/// bytes) || maskedDB (keyLength − h − 1 bytes). For example, a 128-byte key with a 32-byte
    	/// hash puts the seed at block[1..32] and maskedDB at block[33..127], which is 95 bytes.
    	/// </summary>
    	internal byte[] DecryptOaep(byte[] data, byte[] label, object hashAlgorithm, string mgfHashName)
		{
			if (data == null)
			{
				throw new ArgumentNullException("rgb");
			}
			if (this.modulus == null)
			{
				throw new InvalidPaddingException("RSA parameters not set.");
			}

			// Set hash length
			int hashLength = 20;

			// Get the hash, even if null.
			System.Security.Cryptography.HashAlgorithm hash = null;
			if (hashAlgorithm != null)
			{
                hash = global::Asn1Codec.RsaPkcs1KeyExchange.ResolveHashAlgorithm(hashAlgorithm);
                hashLength = CryptoHelper.GetHashSize(hash)/8;
			}

			// Rounds the modulus bit length up to whole bytes: both 2047 and 2048 bits give 256.
			int keyLength = (this.modulus.BitLength()+7)/8;
			// Requires room for the seed, the label hash, the 0x01 delimiter and the leading zero
			// byte.
			if (keyLength < 2*hashLength + 2)
			{
				throw new InvalidPaddingException("RSA key too short.");
			}
			
			byte[] decrypted = this.PrivateKeyOperation(data);

			// PrivateKeyOperation can return fewer bytes than the key, so the value is
			// right-aligned into a zeroed keyLength block, and a longer result is rejected.
			if (decrypted.Length > keyLength)
			{
				throw new InvalidPaddingException("Invalid cipher text length.");
			}
			

			byte[] block = new byte[keyLength];
			System.Array.Copy(decrypted, 0, block, keyLength-decrypted.Length, decrypted.Length);
			
			// Generate Mask
			CounterHashDeriver deriver = new CounterHashDeriver();
			// With no name given, CounterHashDeriver keeps its own default hash. Errors from an
			// unknown name are rethrown as InvalidPaddingException.
			if (!CodecUtilities.IsNullOrEmpty(mgfHashName))
			{
				try
				{
					deriver.SetHashName(mgfHashName);
				}
				catch (Exception ex)
				{
					throw new InvalidPaddingException(ex.Message);
				}
			}


			// maskedDB length = key length - hash length - 1
			byte[] maskedDb = new byte[keyLength-hashLength-1];
			System.Array.Copy(block, hashLength+1, maskedDb, 0, keyLength-hashLength-1);
			// The seed mask must be derived from the still-masked DB, before maskedDb is unmasked
			// in place below. Swapping these steps would recover a wrong seed.
			byte[] seedMask = deriver.Transform(maskedDb, hashLength);
			byte[] seed = new byte[hashLength];
			
			// recover the seed
			for (int index = 0; index < hashLength; index++)
			{
				seed[index] = (byte)(block[index+1] ^ seedMask[index]);
			}
			
			//generate mask and recover message
			byte[] dbMask = deriver.Transform(seed, maskedDb.Length);
			for (int index = 0; index < maskedDb.Length; index++)
			{
				maskedDb[index] ^= dbMask[index];
			}

			// get header
			int check = block[0];

			// Generate the hash of the optional data we were
			// provided to the decrypt method.
			byte[] labelHash = null;
			// This label-hash choice mirrors EncryptOaep exactly, so both sides derive the same
			// lHash for the same hash length and label.
			if (label == null || label.Length == 0)
			{
				if (hashLength == 20)
				{
					labelHash = EmptySha1Hash;
				}
				else if (hashLength == 28)
				{	
					#pragma warning disable CA5351
					labelHash = EmptySha224Hash;
				}
				else if (hashLength == 32)
				{
					labelHash = EmptySha256Hash;
				}
				else if (hashLength == 48)
				{
					labelHash = EmptySha384Hash;
				}
				else if (hashLength == 64)
				{
					labelHash = EmptySha512Hash;
				}
				else // set to the default
				{
					labelHash = EmptySha1Hash;
				}
			}
			else if (hash != null)
			{
				labelHash = hash.ComputeHash(label);
			}
			else
			{
				labelHash = SHA1.Create().ComputeHash(label);
			}

			// Mismatches between the recovered lHash and the expected lHash are OR-ed into check
			// rather than returning early.
			int position = 0;
	    	for (; position < hashLength; position++)
	    	{
				check |= maskedDb[position] ^ labelHash[position];
			}

			// Look for the 0x01 delimiter to separate the data.
            for (position = hashLength; position < keyLength-hashLength-2; position++) 
            {
				if (maskedDb[position] != 0) break;
            }
			check |= maskedDb[position] ^ 1;


			// any set bit means the padding check failed
    		if (check != 0)
			{
				// Every padding failure raises the same exception, whichever check failed.
				throw new InvalidPaddingException("Invalid cipher text length.");
    		}

			// step over the 0x01 delimiter in the Mask of DB. Should
			// be where the actual data starts now.
			position++;
			
			// The message is everything after the delimiter; for example, a 95-byte DB with the
			// delimiter at index 40 yields 54 bytes.
			byte[] message = new byte[maskedDb.Length - position];
		    System.Array.Copy(maskedDb, position, message, 0, maskedDb.Length - position);
		    return message;
		}

    	/// <summary>
    	/// Reverses EncryptPkcs1. The private-key result is right-aligned into a keyLength block,
    	/// which must read 00 02, then at least eight non-zero bytes, then a zero separator, then
    	/// the message.
    	/// </summary>
    	internal byte[] DecryptPkcs1(byte[] data)
		{
			if (data == null)
			{
				throw new ArgumentNullException("rgb");
			}
			if (this.modulus == null)
			{
				throw new InvalidPaddingException("RSA parameters not set.");
			}

			int keyLength = (this.modulus.BitLength()+7)/8;
			
			// The PKCS#1 stipulation that the padding is at least 11 bytes is forced by the requirement
			// that there is at least 8 bytes of consecutive non-zero padding and a 0x00 delimiter ahead
			// of the message.
			if (keyLength < 11)
			{
				throw new InvalidPaddingException("RSA key too short to decrypt message.");
			}
			
			byte[] decrypted = this.PrivateKeyOperation(data);
			if (decrypted.Length > keyLength)
			{
				throw new InvalidPaddingException("Invalid cipher text length.");
			}
			
			// EM = 0x00 || 0x02 || PS || 0x00 || M, examined without data-dependent branches
			byte[] block = this.PadLeft(decrypted, keyLength);
			int invalid = block[0] | (block[1] ^ 2);
			
			int position = 0;
			int found = 0;
	    	for (int index = 2; index < block.Length; index++)
	    	{
				// Bytes are 0..255, so (b − 1) is negative only when b is 0. The shift then yields
				// 1 for a zero byte and 0 otherwise.
				int isZero = ((block[index] - 1) >> 31) & 1;
				// take is 1 only for the first zero byte found. index & -take then copies that
				// index into position and adds nothing for any other byte.
				int take = isZero & (found ^ 1);
				position |= index & -take;
				found |= isZero;
			}
			
			// Invalid if no separator was found, or if it lies before index 10. For example, a
			// zero at index 10 leaves padding bytes 2..9 (eight bytes) and is accepted, while a
			// zero at index 9 gives (9 − 10) >> 31 = −1, marking the block invalid.
			invalid |= found ^ 1;
			invalid |= ((position - 10) >> 31) & 1;
			
			if (invalid != 0)
			{
				throw new InvalidPaddingException(InvalidCipherTextMessage);
			}
			
			// Message length is keyLength − position − 1; for example, a 128-byte block with the
			// separator at 107 yields 20 bytes.
			byte[] message = new byte[block.Length-position-1];
		    System.Array.Copy(block, position+1, message, 0, message.Length);
		    return message;
		}

		/// <summary>
		/// Uses no label, the default 20-byte hash length and the default MGF hash for OAEP.
		/// </summary>
		public byte[] DecryptData(byte[] data, bool useOaep)
		{
			return DecryptWithOptions(data, useOaep, null, null, null);
		}
		
		public byte[] DecryptWithOptions(byte[] data, bool useOaep, byte[] label, object hashAlgorithm, string mgfHashName)
		{
			if (useOaep)
			{
				return DecryptOaep(data, label, hashAlgorithm, mgfHashName);
			}
			return DecryptPkcs1(data);
		}
		
		/// <summary>
		/// Key-exchange entry point; always uses PKCS#1 v1.5 padding.
		/// </summary>
		public override byte[] DecryptKeyPkcs1(byte[] data)
		{
			return this.DecryptPkcs1(data);
		}

    	/// <summary>
    	/// Builds EM = 00 || maskedSeed || maskedDB with DB = lHash || PS || 01 || M, then applies
    	/// the public-key operation. The message limit is keyLength − 2h − 2; for example, a
    	/// 128-byte key with a 20-byte hash allows up to 86 bytes.
    	/// </summary>
    	internal byte[] EncryptOaep(byte[] data, byte[] parameters, byte[] label, object hashAlgorithm, string mgfHashName)
		{
			if (data == null)
			{
				throw new ArgumentNullException("rgb");
			}
			if (this.modulus == null)
			{
				throw new InvalidPaddingException("RSA parameters not set.");
			}

			// Set hash length
			int hashLength = 20;

			// Get the hash, even if null.
			System.Security.Cryptography.HashAlgorithm hash = null;
			if (hashAlgorithm != null)
			{
                hash = global::Asn1Codec.RsaPkcs1KeyExchange.ResolveHashAlgorithm(hashAlgorithm);
                hashLength = CryptoHelper.GetHashSize(hash)/8;
			}

			int keyLength = (this.modulus.BitLength()+7)/8;
			if (data.Length > (keyLength - 2 * hashLength) - 2)
			{
				throw new InvalidPaddingException("Message too long.");
			}
			
			// Generate DB:  lHash || PS || 01 || M
			byte[] db = new byte[keyLength-hashLength-1];

			// Create the Hash
			byte[] labelHash = null;
			if (label == null || label.Length == 0)
			{
				if (hashLength == 20)
				{
					labelHash = EmptySha1Hash;
				}
				else if (hashLength == 28)
				{
					#pragma warning disable CA5351
					labelHash = EmptySha224Hash;
				}
				else if (hashLength == 32)
				{
					labelHash = EmptySha256Hash;
				}
				else if (hashLength == 48)
				{
					labelHash = EmptySha384Hash;
				}
				else if (hashLength == 64)
				{
					labelHash = EmptySha512Hash;
				}
				else // set to the default
				{
					labelHash = EmptySha1Hash;
				}
			}
			else if (hash != null)
			{
				labelHash = hash.ComputeHash(label);
			}
			else
			{
				labelHash = SHA1.Create().ComputeHash(label);
			}


			// Add the hash :: lHash
    		int offset = 0;
			System.Array.Copy(labelHash, 0, db, offset, labelHash.Length);
			// Advances by hashLength rather than labelHash.Length. The two agree when the label
			// digest comes from the same hash that set hashLength.
			offset += hashLength;


			// Calculate the pad size
			int padLength = (keyLength - data.Length) - (2 * hashLength) - 2;


			// Add the Args
			if (padLength > 0 && parameters != null)
			{
				// Add the first [0 to min len] bytes of the optional args.
				if (parameters.Length <= padLength)
				{
					System.Array.Copy(parameters, 0, db, offset, parameters.Length);
				}
				// or, add the first [min .. min+PS bytes] of the optional args
				else
				{
					System.Array.Copy(parameters, 0, db, offset, padLength);
				}
			}
			offset += padLength;
			db[offset++] = 0x01;

			// Add the Data
			System.Array.Copy(data, 0, db, offset, data.Length);
			

			// Mask generator
			CounterHashDeriver deriver = new CounterHashDeriver();
			if (!CodecUtilities.IsNullOrEmpty(mgfHashName))
			{
				try
				{
					deriver.SetHashName(mgfHashName);
				}
				catch (Exception ex)
				{
					throw new InvalidPaddingException(ex.Message);
				}
			}
			
			// Get a cryptographically random value for 'seed'
			byte[] seed = CryptoHelper.GenerateRandomBytes(hashLength);

			// XOR dbMask with MGF1 of the 'seed' for masking
			byte[] dbMask = deriver.Transform(seed, db.Length);
			int index = 0;
	    	for (; index < db.Length; index++)
	    	{
	    		db[index] ^= dbMask[index];
			}
			
			// XOR 'seed' with the mask of MGF1 of the Masked DB (dbMask)
			byte[] seedMask = deriver.Transform(db, hashLength);
			// The seed is XOR'ed with the masked value of dbMask
	    	index = 0;
			for (; index < hashLength; index++)
			{
				seed[index] ^= seedMask[index];
			}

			// {00 || maskedSeed || maskedDb}
			byte[] encoded = new byte[keyLength];
			
			// step over the leading zero
			// maskedSeed = seed XOR mask of dbMask.
		    System.Array.Copy(seed, 0, encoded, 1, hashLength);

			// maskedDb = 'data' XOR mask of seed
		    System.Array.Copy(db, 0, encoded, hashLength+1, db.Length);

			return this.PublicKeyOperation(encoded);
    	}

    	/// <summary>
    	/// Builds 00 || 02 || PS || 00 || M. The limit keyLength − 11 guarantees at least eight
    	/// padding bytes; for example, a 128-byte key with 20 bytes of data puts PS at indices
    	/// 2..106, the zero separator at 107 and the data at 108..127.
    	/// </summary>
    	internal byte[] EncryptPkcs1(byte[] data)
		{
			if (data == null)
			{
				throw new ArgumentNullException("rgb");
			}
			if (this.modulus == null)
			{
				throw new InvalidPaddingException("RSA parameters not set.");
			}
			int keyLength = (this.modulus.BitLength()+7)/8;
			if (data.Length > keyLength - 11)
			{
				throw new InvalidPaddingException("Message too long.");
			}

			byte[] block = new byte[keyLength];
			
			// block type 2
			block[1] = 2;

			// Fill the buffer zeros (padding) with random values.
			CryptoHelper.FillRandomRange(block, 2, keyLength - data.Length - 3);
	    	// Any zero among the random padding bytes is replaced with 1, so the first zero
	    	// DecryptPkcs1 finds is the separator at keyLength − data.Length − 1. That byte is
	    	// never written and stays zero.
	    	for (int index = 2; index < (keyLength - data.Length) - 1; index++)
	    	{
	    		if (block[index] == 0)
	    		{
	    			block[index] = 1;
	    		}
    		}
    		
    		// Copy the message into the buffer
    	    System.Array.Copy(data, 0, block, keyLength - data.Length, data.Length);
	    	return this.PublicKeyOperation(block);
		}
		
		public byte[] EncryptData(byte[] data, bool useOaep)
		{
			return EncryptWithOptions(data, useOaep, null, null, null);
		}
		
		/// <summary>
		/// Always passes null OAEP parameters to EncryptOaep.
		/// </summary>
		public byte[] EncryptWithOptions(byte[] data, bool useOaep, byte[] label, object hashAlgorithm, string mgfHashName)
		{
			if (useOaep)
			{
				return EncryptOaep(data, null, label, hashAlgorithm, mgfHashName);
			}
			return EncryptPkcs1(data);
		}
		
		public override byte[] EncryptKeyPkcs1(byte[] data)
		{
			return this.EncryptPkcs1(data);
		}
		
		/// <summary>
		/// Generates a key with GenerateKeyInRange only when none is set and skipGeneration is
		/// false. If skipGeneration is true and no key exists, ExportParameters still generates
		/// one, using GenerateKey.
		/// </summary>
		public RSAParameters ExportParametersOrGenerate(bool includePrivateParameters, bool skipGeneration)
		{
			if (this.modulus == null && !skipGeneration)
			{
				this.GenerateKeyInRange();
			}
			return this.ExportParameters(includePrivateParameters);
		}
		
		/// <summary>
		/// With no modulus set, a fresh key of KeySizeValue bits is generated before export. Each
		/// exported value is trimmed by CryptoHelper.GetTrimmedKeyBytes.
		/// </summary>
		public override RSAParameters ExportParameters(bool includePrivateParameters)
		{
			if (this.modulus == null)
			{
				this.GenerateKey();
			}

			RSAParameters parameters = default(RSAParameters);
			parameters.Modulus = CryptoHelper.GetTrimmedKeyBytes(this.modulus);
			parameters.Exponent = CryptoHelper.GetTrimmedKeyBytes(this.publicExponent);
			if (includePrivateParameters)
			{
				parameters.P = CryptoHelper.GetTrimmedKeyBytes(this.primeP);
				parameters.Q = CryptoHelper.GetTrimmedKeyBytes(this.primeQ);
				parameters.DP = CryptoHelper.GetTrimmedKeyBytes(this.exponentP);
				parameters.DQ = CryptoHelper.GetTrimmedKeyBytes(this.exponentQ);
				parameters.InverseQ = CryptoHelper.GetTrimmedKeyBytes(this.inverseQ);
				parameters.D = CryptoHelper.GetTrimmedKeyBytes(this.privateExponent);
			}
			return parameters;
		}
		
		/// <summary>
		/// Validates the modulus and exponents before touching any field, so a rejected import,
		/// including a key-size rejection, leaves the previous key in place. The modulus must be
		/// present and non-zero, and at least one of Exponent and D must be present; whichever are
		/// given must be non-zero. Empty P, Q, DP, DQ and InverseQ arrays count as absent.
		/// </summary>
		public override void ImportParameters(RSAParameters parameters)
		{
			BigNumber newModulus = null;
			BigNumber newExponent = null;
			BigNumber newPrivateExponent = null;

			if (parameters.Modulus == null)
			{
				throw new InvalidPaddingException("Missing RSA parameter: Modulus.");
			}
			else
			{
				newModulus = new BigNumber(1, parameters.Modulus);
				if (newModulus.Equals(BigNumber.Zero))
				{
					throw new InvalidPaddingException("Invalid RSA parameter: Modulus cannot be zero.");
				}
			}

			if (parameters.Exponent == null && parameters.D == null)
			{
				throw new InvalidPaddingException("Missing RSA parameters: Public or Private exponent must be present.");
			}
			else
			{
				if (parameters.Exponent != null)
				{
					newExponent = new BigNumber(1, parameters.Exponent);

					if (newExponent.Equals(BigNumber.Zero))
					{
						throw new InvalidPaddingException("Invalid RSA parameter: Exponent cannot be zero.");
					}
				}

				if (parameters.D != null)
				{
					newPrivateExponent = new BigNumber(1, parameters.D);

					if (newPrivateExponent.Equals(BigNumber.Zero))
					{
						throw new InvalidPaddingException("Invalid RSA paramete: D cannot be zero.");
					}
				}
			}
			
			if (this.enforceKeySize && !CryptoHelper.IsValidKeySize(this.LegalKeySizesValue, newModulus.BitLength()))
			{
				CryptoHelper.ThrowInvalidKeySize(this.LegalKeySizesValue);
			}
			// KeySizeValue follows the imported modulus, which sets the padding width in
			// PublicKeyOperation.
			this.KeySizeValue = newModulus.BitLength();
			this.modulus = newModulus;
			this.publicExponent = newExponent;
			this.privateExponent = newPrivateExponent;
			this.primeP = null;
			this.primeQ = null;
			this.exponentP = null;
			this.exponentQ = null;
			this.inverseQ = null;
			
			if (parameters.P != null && parameters.P.Length != 0)
			{
				this.primeP = new BigNumber(1, parameters.P);
			}
			if (parameters.Q != null && parameters.Q.Length != 0)
			{
				this.primeQ = new BigNumber(1, parameters.Q);
			}
			if (parameters.DP != null && parameters.DP.Length != 0)
			{
				this.exponentP = new BigNumber(1, parameters.DP);
			}
			else if (this.privateExponent != null && this.primeP != null)
			{
				this.exponentP = this.privateExponent.Mod(this.primeP.Subtract(BigNumber.Unity));
			}
			if (parameters.DQ != null && parameters.DQ.Length != 0)
			{
				this.exponentQ = new BigNumber(1, parameters.DQ);
			}
			else if (this.privateExponent != null && this.primeQ != null)
			{
				this.exponentQ = this.privateExponent.Mod(this.primeQ.Subtract(BigNumber.Unity));
			}
			if (parameters.InverseQ != null && parameters.InverseQ.Length != 0)
			{
				this.inverseQ = new BigNumber(1, parameters.InverseQ);
				// A supplied InverseQ is used as given and not recomputed from the primes.
				return;
			}
			if (this.primeP != null && this.primeQ != null)
			{
				// Computes qInv = q⁻¹ mod p, the coefficient the CRT branch of PrivateKeyOperation
				// expects.
				this.inverseQ = this.primeQ.ModInverse(this.primeP);
			}
		}
		
		/// <summary>
		/// Builds 00 || 01 || FF… || 00 || prefix || hash and applies the private-key operation.
		/// For a 256-byte key with SHA-256 (19-byte prefix, 32-byte hash), prefixStart is 205, FF
		/// fills indices 2..203, index 204 stays zero, and the digest ends at 255.
		/// </summary>
		private byte[] SignPkcs1(byte[] hash, byte[] prefix)
		{
			if (hash == null)
			{
				throw new ArgumentNullException("rgbHash");
			}
			
			// The hash must have the length recorded in the prefix's last byte. NoPrefix, being
			// empty, skips this check.
			if (((prefix.Length != 0) && (hash.Length != prefix[prefix.Length - 1])))
			{
				throw new InvalidPaddingException("Hash size invalid.");
			}
			
			if (this.modulus == null)
			{
				throw new InvalidPaddingException("RSA parameters not set.");
			}

			int keyLength = (this.modulus.BitLength()+7)/8;
			// Reserves 11 bytes for the 00 01 header, at least eight FF bytes and the zero
			// separator.
			if (keyLength < prefix.Length + hash.Length + 11)
			{
				throw new InvalidPaddingException("RSA key too short to sign message.");
			}

			byte[] block = new byte[keyLength];
			block[1] = 1;

			if (prefix != Md5Sha1Prefix)
			{
				int prefixStart = keyLength - prefix.Length - hash.Length;
				for (int index = 2; index < prefixStart - 1; index++)
				{
					block[index] = 0xFF;
	    		}
	    		
				System.Array.Copy(prefix, 0, block, prefixStart, prefix.Length);
				System.Array.Copy(hash, 0, block, prefixStart + prefix.Length, hash.Length);
			}
			else
			{
				// For the combined prefix, no prefix bytes are written. FF fills indices 2 to
				// padLength + 1, index padLength + 2 stays zero, and the hash fills the last
				// hash.Length bytes.
				int padLength = keyLength - hash.Length - 3;
	    		for (int index = 2; index < padLength + 2; index++)
	    		{
					block[index] = 0xFF;	
	    		}
	    		

	    		System.Array.Copy(hash, 0, block, padLength + 3, hash.Length);
			}

			byte[] signature = this.PrivateKeyOperation(block);
			// The signature is always exactly keyLength bytes, matching the length VerifyPss
			// requires.
			return this.PadLeft(signature, keyLength);
		}
		
		/// <summary>
		/// Right-aligns data in a zero-filled array. Input that is already at least length bytes is
		/// returned as the same array, unchanged.
		/// </summary>
		private byte[] PadLeft(byte[] data, int length)
		{
			if (data.Length < length)
			{
				byte[] padded = new byte[length];
				System.Array.Copy(data, 0, padded, length - data.Length, data.Length);
				data = padded;
			}
			return data;
		}
		
		/// <summary>
		/// An MGF hash name is mandatory here. The encoding uses emBits = modulus bits − 1, so the
		/// encoded value stays below the modulus.
		/// </summary>
		private byte[] SignPss(byte[] hash, object hashAlgorithm, string mgfHashName, int saltLength)
		{
			if (mgfHashName == null || mgfHashName.Length == 0)
			{
				throw new ArgumentNullException("mgf1HashAlg");
			}
			if (hash == null)
			{
				throw new ArgumentNullException("rgbHash");
			}
			if (this.modulus == null)
			{
				throw new InvalidPaddingException("RSA parameters not set.");
			}

			byte[] encoded = this.EncodePss(hash, hashAlgorithm, mgfHashName, this.modulus.BitLength()-1, saltLength);
			byte[] signature = this.PrivateKeyOperation(encoded);
			int keyLength = (this.modulus.BitLength()+7)/8;
			
			return this.PadLeft(signature, keyLength);
		}
			
		/// <summary>
		/// Produces EM = maskedDB || H || 0xBC, where H is the hash of eight zero bytes, the
		/// message hash and the salt. A negative saltLength means "use the digest size of the
		/// resolved algorithm". The encoded length must hold the hash, the salt, the 0x01 marker
		/// and the trailer byte.
		/// </summary>
		private byte[] EncodePss(byte[] hash, object hashAlgorithm, string mgfHashName, int emBits, int saltLength)
		{
			System.Security.Cryptography.HashAlgorithm algorithm = global::Asn1Codec.RsaPkcs1KeyExchange.ResolveHashAlgorithm(hashAlgorithm);
			int encodedLength = (emBits+7)/8;
			if (saltLength < 0)
			{
				saltLength = CryptoHelper.GetHashSize(algorithm)/8;
			}

			if (encodedLength < hash.Length+saltLength+2)
			{
				throw new InvalidPaddingException("RSA key too short to sign message.");
			}

			// M' — A byte string of 0 x 00 of length m_len.
			// H — A byte string (from MHash) of 0 x 00 of length lenHash.

			byte[] salt = new byte[0];
			if (saltLength > 0)
			{
				salt = CryptoHelper.GenerateRandomBytes(saltLength);
			}

			byte[] hashOutput = new byte[hash.Length];
			byte[] zeros = new byte[8];

			// hash the zero padding
			algorithm.TransformBlock(zeros, 0, zeros.Length, hashOutput, 0);
			// hash the hash
			algorithm.TransformBlock(hash, 0, hash.Length, hashOutput, 0);
			// hash the salt
			algorithm.TransformFinalBlock(salt, 0, salt.Length);

			// H comes from algorithm.Hash, so the digest is fed incrementally through
			// TransformBlock and TransformFinalBlock.
			hashOutput = algorithm.Hash;


			// Formatted Message
			int dbLength = encodedLength - hash.Length - 1;

			CounterHashDeriver deriver = new CounterHashDeriver();
    		try
    		{
	    		deriver.SetHashName(mgfHashName);
    		}
    		catch (Exception ex)
    		{
	    	    throw new InvalidPaddingException(ex.Message);
    		}

			// mask from MGF1 of the hash
			byte[] dbMask = deriver.Transform(hashOutput, dbLength);

			byte[] db = new byte[dbLength];
			// DB is zero padding || 0x01 || salt. For example, 256 encoded bytes with a 32-byte
			// hash give dbLength 223, the 0x01 at index 190 and the salt at 191..222.
			db[dbLength - saltLength - 1] = 0x01;

			// Salt
			System.Array.Copy(salt, 0, db, dbLength - saltLength, saltLength);
	    	for (int index = 0; index < dbLength; index++)
	    	{
	    		db[index] ^= dbMask[index];
			}


			// clear the unused leading bits
			int usedBits = (this.modulus.BitLength()-1) & 7;
			if (usedBits > 0)
			{
				db[0] &= (byte)(0xFF >> (8 - usedBits));
			}


			// EM = maskedDB || H || 0xBC
			byte[] encoded = new byte[dbLength + hashOutput.Length + 1];
		    System.Array.Copy(db, 0, encoded, 0, dbLength);
		    System.Array.Copy(hashOutput, 0, encoded, dbLength, hashOutput.Length);
			encoded[encoded.Length - 1] = 0xBC;

			return encoded;
		}
		
		/// <summary>
		/// Hashes the whole data with the resolved algorithm and signs it with PKCS#1 v1.5, taking
		/// the prefix from the algorithm's type.
		/// </summary>
		public byte[] SignData(byte[] data, object hashAlgorithm)
		{
			System.Security.Cryptography.HashAlgorithm algorithm = global::Asn1Codec.RsaPkcs1KeyExchange.ResolveHashAlgorithm(hashAlgorithm);
            return this.SignPkcs1(algorithm.ComputeHash(data), global::Asn1Codec.RsaPkcs1KeyExchange.GetPrefixForAlgorithm(algorithm));
		}
		
		/// <summary>
		/// Always PKCS#1 v1.5. The empty MGF name and zero salt length are unused on that path.
		/// </summary>
		public byte[] SignBuffer(byte[] buffer, int offset, int count, object hashAlgorithm)
		{
			return SignBufferCore(buffer, offset, count, hashAlgorithm, false, "", 0);
		}
		
		/// <summary>
		/// A salt length of −1 makes the PSS salt as long as the digest.
		/// </summary>
		public byte[] SignBufferWithOptions(byte[] buffer, int offset, int count, object hashAlgorithm, bool usePss, string mgfHashName)
		{
			return SignBufferCore(buffer, offset, count, hashAlgorithm, usePss, mgfHashName, -1);
		}
		
		/// <summary>
		/// The PSS branch passes the unresolved hashAlgorithm argument, so SignPss resolves it
		/// again to compute H.
		/// </summary>
		public byte[] SignBufferCore(byte[] buffer, int offset, int count, object hashAlgorithm, bool usePss, string mgfHashName, int saltLength)
		{
			System.Security.Cryptography.HashAlgorithm algorithm = global::Asn1Codec.RsaPkcs1KeyExchange.ResolveHashAlgorithm(hashAlgorithm);
            if (usePss)
			{
				return this.SignPss(algorithm.ComputeHash(buffer, offset, count), hashAlgorithm, mgfHashName, saltLength);
			}
            return this.SignPkcs1(algorithm.ComputeHash(buffer, offset, count), global::Asn1Codec.RsaPkcs1KeyExchange.GetPrefixForAlgorithm(algorithm));
		}
		
		/// <summary>
		/// Read failures while hashing the stream are rethrown as InvalidPaddingException.
		/// </summary>
		public byte[] SignStream(Stream input, object hashAlgorithm)
		{
			System.Security.Cryptography.HashAlgorithm algorithm = global::Asn1Codec.RsaPkcs1KeyExchange.ResolveHashAlgorithm(hashAlgorithm);
			try
			{
                return this.SignPkcs1(algorithm.ComputeHash(input), global::Asn1Codec.RsaPkcs1KeyExchange.GetPrefixForAlgorithm(algorithm));
			}
			catch (IOException)
			{
				throw new InvalidPaddingException("Cannot read from input stream.");
			}
		}

		/// <summary>
		/// The caller supplies the digest; hashName only chooses the prefix, and a null name
		/// selects the SHA-1 prefix.
		/// </summary>
		public byte[] SignHashByName(byte[] hash, string hashName)
		{
			return SignPkcs1(hash, global::Asn1Codec.RsaPkcs1KeyExchange.GetPrefixForName(hashName));
		}
		
		public byte[] SignHashWithOptions(byte[] hash, string hashName, bool usePss, string mgfHashName, int saltLength)
		{
			if (usePss)
			{
				return SignPss(hash, hashName, mgfHashName, saltLength);
			}
			return SignPkcs1(hash, global::Asn1Codec.RsaPkcs1KeyExchange.GetPrefixForName(hashName));
		}
		
		/// <summary>
		/// The PKCS#1 path signs the bare hash with NoPrefix. The PSS path passes mgfHashName as
		/// both the hash algorithm and the MGF hash name.
		/// </summary>
		public byte[] SignHashWithFlag(byte[] hash, bool usePss, string mgfHashName, int saltLength)
		{
			if (usePss)
			{
				return SignPss(hash, mgfHashName, mgfHashName, saltLength);
			}
			return this.SignPkcs1(hash, global::Asn1Codec.RsaPkcs1KeyExchange.NoPrefix);
		}
		
		/// <summary>
		/// PKCS#1 v1.5 over the raw hash with no prefix; the PSS arguments are unused.
		/// </summary>
		public byte[] SignHashRaw(byte[] hash)
		{
			return this.SignHashWithFlag(hash, false, "", -1);
		}

    	/// <summary>
    	/// A wrong-length signature throws rather than returning false. Otherwise the public-key
    	/// result is padded back to keyLength and handed to VerifyPssEncoding.
    	/// </summary>
    	private bool VerifyPss(byte[] hash, object hashAlgorithm, string mgfHashName, byte[] signature, int saltLength)
		{
			if (hash == null)
			{
				throw new ArgumentNullException("rgbHash");
			}
			if (signature == null)
			{
				throw new ArgumentNullException("rgbSignature");
			}
			if (mgfHashName == null || mgfHashName.Length == 0)
			{
				throw new ArgumentNullException("mgf1HashAlg");
			}
			if (this.modulus == null)
			{
				throw new InvalidPaddingException("RSA parameters not set.");
			}

			int keyLength = (this.modulus.BitLength() + 7)/ 8;
			if (signature.Length != keyLength)
			{
				throw new InvalidPaddingException("Invalid signature.");
			}

			byte[] encoded = this.PublicKeyOperation(signature);
			return this.VerifyPssEncoding(hash, this.PadLeft(encoded, keyLength), hashAlgorithm, mgfHashName, this.modulus.BitLength() - 1, saltLength);
		}

		/// <summary>
		/// Reverses EncodePss. Malformed encodings return false; only an unusable MGF hash name
		/// throws. A negative saltLength again means the digest size.
		/// </summary>
		private bool VerifyPssEncoding(byte[] hash, byte[] encoded, object hashAlgorithm, string mgfHashName, int emBits, int saltLength)
		{
			System.Security.Cryptography.HashAlgorithm algorithm = global::Asn1Codec.RsaPkcs1KeyExchange.ResolveHashAlgorithm(hashAlgorithm);
			int hashLength = hash.Length;
			int encodedLength = (emBits + 7)/8;
			if (saltLength < 0)
			{
				saltLength = CryptoHelper.GetHashSize(algorithm)/8;
			}

			if (encodedLength < hash.Length + saltLength + 2)
			{
				return false;
			}

			// EM[-1] == 0xBC
			if (encoded[encoded.Length-1] != 188)
			{
				return false;
			}

			// EM[0..(8𝑏−emBits)] == 0
			int usedBits = (this.modulus.BitLength() - 1) & 7;
			// The bits above emBits in the first byte must be zero. For a 2048-bit modulus,
			// usedBits is 7 and (byte)(0xFF << 7) is 0x80, so only the top bit is tested.
			if ((encoded[0] & ((byte)(0xFF << usedBits))) != 0)
			{
				return false;
			}

			// maskedDB: Length emLen - hLen -1
			int dbLength = encodedLength - hashLength - 1;
			byte[] maskedDb = new byte[dbLength];
			byte[] expectedHash = new byte[hashLength];
    	    System.Array.Copy(encoded, 0, maskedDb, 0, maskedDb.Length);
    	    System.Array.Copy(encoded, maskedDb.Length, expectedHash, 0, hashLength);
			
			CounterHashDeriver deriver = new CounterHashDeriver();

			// generate dbMask
    		try
    		{
	    		deriver.SetHashName(mgfHashName);
    		}
    		catch (Exception ex)
    		{
	    	    throw new InvalidPaddingException(ex.Message);
    		}
    		
    		// get dbMask by hashing H
			byte[] dbMask = deriver.Transform(expectedHash, dbLength);

			// get the DB
			byte[] db = new byte[dbLength];
	    	for (int index = 0; index < dbLength; index++)
	    	{
	    		db[index] = (byte)(maskedDb[index] ^ dbMask[index]);
			}

			// emBits
			if (usedBits > 0)
			{
				db[0] &= (byte)(0xFF >> (8 - usedBits));
			}


			// check the DB contents, Ignore leading zeros
    		int position = 0;
    		// Skips DB's leading zeros but never past its last index, so the following read stays
    		// in bounds. The byte found must be 0x01.
    		for (; db[position] == 0 && position < dbLength - 1; position++)
    		{
    		}
    		if (db[position++] != 0x01)
    		{
	    		return false;
    		}

			// When saltLength is positive, exactly that many bytes must follow the 0x01. The salt
			// is then taken from the end of DB.
			if (saltLength > 0 && dbLength - position != saltLength)
			{
				return false;
			}

			// Get salt
    		byte[] salt = new byte[saltLength];
    	    System.Array.Copy(db, dbLength - saltLength, salt, 0, saltLength);


			// Put it back together  { EM' : { "00"*8 || H(M) || {00..|| 0x01 || Salt }

			byte[] zeros = new byte[8];
			byte[] computedHash = new byte[hashLength];

    		// Resets the algorithm before recomputing H′ from eight zeros, the hash and the salt,
    		// so leftover state from earlier use cannot affect the result.
    		algorithm.Initialize();
			algorithm.TransformBlock(zeros, 0, zeros.Length, computedHash, 0);
			algorithm.TransformBlock(hash, 0, hash.Length, computedHash, 0);
			algorithm.TransformFinalBlock(salt, 0, salt.Length);

    	    computedHash = algorithm.Hash;

			// if hash matches, then good
	    	position = 0;
			for (; position < expectedHash.Length; position++)
			{
				if (expectedHash[position] != computedHash[position])
				{
					return false;
				}
			}
			return true;
		}
		
		/// <summary>
		/// Recomputes the type-1 block from the signature and compares it field by field. A hash
		/// length that disagrees with the prefix, or a key that is too short, throws; any mismatch
		/// inside the block returns false.
		/// </summary>
		private bool VerifyPkcs1(byte[] hash, byte[] prefix, byte[] signature, bool checkPrefix)
		{
			if (hash == null)
			{
				throw new ArgumentNullException("rgbHash");
			}
			if (signature == null)
			{
				throw new ArgumentNullException("rgbSignature");
			}
			
			if (hash.Length != prefix[prefix.Length - 1])
			{
				throw new InvalidPaddingException("Invalid hash size.");
			}
			
			if (this.modulus == null)
			{
				throw new InvalidPaddingException("RSA parameters not set.");
			}

			int keyLength = (this.modulus.BitLength() + 7)/ 8;
			if (keyLength < prefix.Length + hash.Length + 11)
			{
				throw new InvalidPaddingException("RSA key too short to decrypt message.");
			}

			byte[] block = this.PublicKeyOperation(signature);
			block = this.PadLeft(block, keyLength);

			// check the first two bytes are zero/one
			if (block[0] != 0 || block[1] != 1)
			{
				return false;
			}

			// check the header, 
			int position = (keyLength - prefix.Length) - hash.Length - 1;
			int index = 2;
			for (; index < position; index++)
			{
				if (block[index] != 255)
				{
					return false;
				}
			}

			// check the digest prefix
			int prefixIndex;
			// When checkPrefix is false, or the combined prefix is in use, the separator and
			// prefix bytes are only stepped over, not compared.
			if ((checkPrefix && prefix != Md5Sha1Prefix))
			{
				if (block[position++] != 0)
				{
					return false;
				}
				
				for (prefixIndex = 0; prefixIndex < prefix.Length; prefixIndex++)
				{
					if (prefix[prefixIndex] != block[position + prefixIndex])
					{
						return false;
					}
				}
			}
			else
			{
				position++;
			}

			// check the hash itself
			position += prefix.Length;
			int hashIndex = 0;
			while (hashIndex < hash.Length)
			{
				if (block[position] != hash[hashIndex])
				{
					return false;
				}

				hashIndex++;
				position++;
			}
			return true;
		}
		
		public bool VerifyData(byte[] data, object hashAlgorithm, byte[] signature)
		{
			// Uses PKCS#1 v1.5 with prefix checking; the salt length is unused.
			return VerifyDataCore(data, hashAlgorithm, signature, false, null, 0, true);
		}
		
		public bool VerifyDataWithOptions(byte[] data, object hashAlgorithm, byte[] signature, bool usePss, string mgfHashName)
		{
			return VerifyDataCore(data, hashAlgorithm, signature, usePss, mgfHashName, -1, true);
		}
		
		public bool VerifyDataWithSaltLength(byte[] data, object hashAlgorithm, byte[] signature, bool usePss, string mgfHashName, int saltLength)
		{
			return VerifyDataCore(data, hashAlgorithm, signature, usePss, mgfHashName, saltLength, true);
		}
		
		/// <summary>
		/// Every public wrapper passes checkPrefix as true. The PSS branch forwards the unresolved
		/// hashAlgorithm, which VerifyPssEncoding resolves again.
		/// </summary>
		public bool VerifyDataCore(byte[] data, object hashAlgorithm, byte[] signature, bool usePss, string mgfHashName, int saltLength, bool checkPrefix)
		{
			System.Security.Cryptography.HashAlgorithm algorithm = global::Asn1Codec.RsaPkcs1KeyExchange.ResolveHashAlgorithm(hashAlgorithm);
			if (usePss)
			{
				return VerifyPss(algorithm.ComputeHash(data), hashAlgorithm, mgfHashName, signature, saltLength);
			}
			return VerifyPkcs1(algorithm.ComputeHash(data), global::Asn1Codec.RsaPkcs1KeyExchange.GetPrefixForAlgorithm(algorithm), signature, checkPrefix);
		}
		
		public bool VerifyHash(byte[] hash, string hashName, byte[] signature)
		{
			// usePss is false here, so passing hashName as the MGF name has no effect.
			return VerifyHashWithOptions(hash, hashName, signature, false, hashName, 0);
		}
		
		public bool VerifyHashWithOptions(byte[] hash, string hashName, byte[] signature, bool usePss, string mgfHashName, int saltLength)
		{
			return VerifyHashCore(hash, hashName, signature, usePss, mgfHashName, saltLength, true);
		}
		
		public bool VerifyHashCore(byte[] hash, string hashName, byte[] signature, bool usePss, string mgfHashName, int saltLength, bool checkPrefix)
		{
			if (usePss)
			{
				return VerifyPss(hash, hashName, mgfHashName, signature, saltLength);
			}
			return VerifyPkcs1(hash, global::Asn1Codec.RsaPkcs1KeyExchange.GetPrefixForName(hashName), signature, checkPrefix);
		}
		
		/// <summary>
		/// Clears every key field but keeps KeySizeValue, so a later ExportParameters generates a
		/// key of the same size. Other operations throw until a key is imported or generated.
		/// </summary>
		public void ResetKey()
		{
			this.modulus = null;
			this.publicExponent = null;
			this.privateExponent = null;
			this.primeP = null;
			this.primeQ = null;
			this.inverseQ = null;
			this.exponentP = null;
			this.exponentQ = null;
		}
		
		/// <summary>
		/// p is drawn once with CryptoHelper.GeneratePrimeInRange between lowerBound and
		/// upperBound; only q is redrawn until the modulus has exactly KeySizeValue bits and e is
		/// coprime to φ. Unlike GenerateKey, the byte length of d is not checked.
		/// </summary>
		private void GenerateKeyInRange()
		{
			this.publicExponent = new BigNumber("65537");

			CryptoRandom random = new CryptoRandom();
            

			// 182 has its top bit set in eight bits, so shifting it left by KeySizeValue/2 − 8
			// gives a KeySizeValue/2-bit lower bound; the upper bound 2^(KeySizeValue/2) − 1 is
			// the largest value of that width.
			BigNumber lowerBound = BigNumber.ValueOf(182L).ShiftLeft(this.KeySizeValue/2 - 8);

			BigNumber upperBound = BigNumber.ValueOf(2L).Pow(this.KeySizeValue/2).Subtract(BigNumber.Unity);

			this.primeP = CryptoHelper.GeneratePrimeInRange(lowerBound, upperBound, BigNumber.Zero, BigNumber.Unity, random);
			BigNumber pMinusOne, qMinusOne, phi;
			while (true)
			{
				this.primeQ = new BigNumber(this.KeySizeValue/2, 100, random);

				// Swapping keeps primeP ≥ primeQ. Because p is kept between attempts, primeP after
				// a swap is the larger prime from the previous try.
				if (this.primeP.CompareTo(this.primeQ) < 0)
				{
					BigNumber swap = this.primeP;
					this.primeP = this.primeQ;
					this.primeQ = swap;
				}

				this.modulus = this.primeP.Multiply(this.primeQ);
				if (this.modulus.BitLength() == this.KeySizeValue)
				{
					pMinusOne = this.primeP.Subtract(BigNumber.Unity);
					qMinusOne = this.primeQ.Subtract(BigNumber.Unity);
					phi = pMinusOne.Multiply(qMinusOne);
					if (this.publicExponent.Gcd(phi).Equals(BigNumber.Unity))
					{
						break;
					}
				}
			}
			this.privateExponent = this.publicExponent.ModInverse(phi);
			// e⁻¹ mod (p − 1) equals d mod (p − 1) because e·d ≡ 1 mod φ; dQ follows the same
			// reasoning.
			this.exponentP = this.publicExponent.ModInverse(pMinusOne);
			this.exponentQ = this.publicExponent.ModInverse(qMinusOne);

			// CRT coefficient
			this.inverseQ = this.primeQ.ModInverse(this.primeP);
		}
		
		/// <summary>
		/// Both primes are redrawn on each attempt. A key is accepted only when the modulus has
		/// exactly KeySizeValue bits, e is coprime to φ, and d takes KeySizeValue/8 bytes; for a
		/// 1024-bit key, d must have between 1017 and 1024 bits.
		/// </summary>
		private void GenerateKey()
		{
			this.publicExponent = new BigNumber("65537");
			CryptoRandom random = new CryptoRandom();
			
			while (true)
			{
				this.primeP = new BigNumber(this.KeySizeValue/2, 100, random);
				this.primeQ = new BigNumber(this.KeySizeValue/2, 100, random);

				// make sure p is bigger than q
				if (this.primeP.CompareTo(this.primeQ) < 0)
				{
					BigNumber swap = this.primeP;
					this.primeP = this.primeQ;
					this.primeQ = swap;
				}

				this.modulus = this.primeP.Multiply(this.primeQ);
				if (this.modulus.BitLength() == this.KeySizeValue)
				{
					// φ(pq) = (p-1) * (q-1) aka φ(n) = φ(p)*φ(q)
					BigNumber pMinusOne = this.primeP.Subtract(BigNumber.Unity);
					BigNumber qMinusOne = this.primeQ.Subtract(BigNumber.Unity);

					// don't forget to multiple (p- 1)(q- 1)
					BigNumber phi = pMinusOne.Multiply(qMinusOne);

					/*
					* Make sure e and φ(n) are coprime, so that there exists a d
					* such that e*d = 1 mod φ(pq)
					*/
					if (this.publicExponent.Gcd(phi).Equals(BigNumber.Unity))
					{
						this.privateExponent = this.publicExponent.ModInverse(phi);

						this.exponentP = this.publicExponent.ModInverse(pMinusOne);
						this.exponentQ = this.publicExponent.ModInverse(qMinusOne);

						// inverse. Precalculated for speed
						this.inverseQ = this.primeQ.ModInverse(this.primeP);

						// Now, make sure private exp actually takes us past the filter of 8
						if ((this.privateExponent.BitLength() + 7)/8 == KeySizeValue/8)
						{
							break;
						}
					}
				}
			}
		}
		
		public override string SignatureAlgorithm
		{
			get
			{
				return "RSA-PKCS1-KeyEx";
			}
		}
		
		public override string KeyExchangeAlgorithm
		{
			get
			{
				return "http://www.w3.org/2000/09/xmldsig#rsa-sha1";
			}
		}
		
		/// <summary>
		/// Dispose here does no work, so this releases nothing.
		/// </summary>
		protected override void ReleaseUnmanaged()
		{
			Dispose(false);
		}
		
		/// <summary>
		/// No work is done here. ResetKey is the member that drops the key values.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
		}
	}
}
