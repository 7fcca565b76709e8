/*
 * Static helpers wrap members of .NET symmetric, hash, keyed-hash and asymmetric algorithms, and
 * build algorithm objects through SignatureFactory, either its default factory or one picked by an
 * integer provider kind. The signing, verification and RSA encryption methods choose an algorithm
 * from the runtime type of the key object (RSAParameters, DSAParameters or EcKeyData). When the
 * factory returns a CryptoServiceProvider class, the key is first resized to fixed component
 * lengths by the Normalize methods. Random bytes come from a generator created per call and never
 * contain zero. The rest covers PBKDF2 derivation, block-wise stream transforms, a prime search,
 * and DER encoding and decoding of a pair of integers.
 */
using System;
using System.Security.Cryptography;

namespace Asn1Codec {
	internal class CryptoHelper {

		/// <summary>
		/// Only group 1, the base cipher name, is passed on to the factory, so "aes256-cbc" and
		/// "aes" create the same algorithm; size and mode text must be applied by the caller.
		/// </summary>
		private static PatternMatcher algorithmPattern = new PatternMatcher(@"((?:3|triple)?des|aes-gcm$|aes-ccm$|aes|rijndael|rc2|cast5|cast128|(?:blow|two)fish|rc4|chacha20-poly1305|chacha20|idea|salsa20|arcfour|(?:xx|x)?tea)((?<=aes)128|192|256)?((?<=arcfour)[128|256])?(?:(?<=(?:3|triple)des)-ede)?(?:-(cbc|ecb))?", 4);

		public const int KindOne = 1;
		public const int KindTwo = 2;

		public const int KindThree = 3;
		public const int KindFour = 4;

		/// <summary>
		/// Casting to unsigned makes the shift fill with zero bits instead of copying the sign bit,
		/// so -8 (0xFFFFFFF8) shifted by 1 gives 0x7FFFFFFC (2147483644) rather than -4.
		/// </summary>
		public static int UnsignedShiftRight(int value, int count) {
			return (int)((uint)value >> count);
		}

		public static long UnsignedShiftRight(long value, int count) {
			return (long)((ulong)value >> count);
		}

		public static void SetCipherMode(SymmetricAlgorithm algorithm, CipherMode mode) {
			algorithm.Mode = mode;
		}

		public static CipherMode GetCipherMode(SymmetricAlgorithm algorithm) {
			return algorithm.Mode;
		}

		public static void SetPaddingMode(SymmetricAlgorithm algorithm, PaddingMode padding) {
			algorithm.Padding = padding;
		}

		public static PaddingMode GetPaddingMode(SymmetricAlgorithm algorithm) {
			return algorithm.Padding;
		}

		/// <summary>
		/// SymmetricAlgorithmBase instances are given the IV through their own SetIV method; any
		/// other algorithm goes through the standard IV property.
		/// </summary>
		public static void SetIv(SymmetricAlgorithm algorithm, byte[] iv) {
			if (algorithm is SymmetricAlgorithmBase ) {
				((SymmetricAlgorithmBase)algorithm).SetIV(iv);
			} else {
				algorithm.IV = iv;
			}
		}

		public static byte[] GetIv(SymmetricAlgorithm algorithm) {
			return algorithm.IV;
		}

		/// <summary>
		/// Routed the same way as SetIv: SymmetricAlgorithmBase gets its own SetKey call, other
		/// algorithms the Key property.
		/// </summary>
		public static void SetKey(SymmetricAlgorithm algorithm, byte[] key) {
			if (algorithm is SymmetricAlgorithmBase ) {
				((SymmetricAlgorithmBase)algorithm).SetKey(key);
			} else {
				algorithm.Key = key;
			}
		}

		public static byte[] GetKey(SymmetricAlgorithm algorithm) {
			return algorithm.Key;
		}

		public static void SetKeySize(SymmetricAlgorithm algorithm, int keySize) {
			algorithm.KeySize = keySize;
		}

		public static int GetKeySize(SymmetricAlgorithm algorithm) {
			return algorithm.KeySize;
		}

		public static int GetBlockSize(SymmetricAlgorithm algorithm) {
			return algorithm.BlockSize;
		}

		public static int GetFeedbackSize(SymmetricAlgorithm algorithm) {
			return algorithm.FeedbackSize;
		}

		public static void SetAsymmetricKeySize(AsymmetricAlgorithm algorithm, int keySize) {
			algorithm.KeySize = keySize;
		}

		public static int GetAsymmetricKeySize(AsymmetricAlgorithm algorithm) {
			return algorithm.KeySize;
		}

		/// <summary>
		/// The boxed parameters must match the algorithm class, for example RSAParameters for RSA
		/// classes; otherwise the unboxing cast throws InvalidCastException. An unlisted algorithm
		/// class raises InvalidPaddingException.
		/// </summary>
		public static void ImportAsymmetricKey(AsymmetricAlgorithm algorithm, Object parameters) {

			if (algorithm is RSACryptoServiceProvider ) {
				((RSACryptoServiceProvider)algorithm).ImportParameters((RSAParameters)parameters);
			} else if (algorithm is DSACryptoServiceProvider ) {
				((DSACryptoServiceProvider)algorithm).ImportParameters((DSAParameters)parameters);
			} else if (algorithm is RsaPkcs1KeyExchange ) {
				((RsaPkcs1KeyExchange)algorithm).ImportParameters((RSAParameters)parameters);
			} else if (algorithm is ManagedDsa ) {
				((ManagedDsa)algorithm).ImportParameters((DSAParameters)parameters);
			} else if (algorithm is ElGamalImplementation ) {
				((ElGamalImplementation)algorithm).ImportParameters((ElGamalParameters)parameters);
			} else if (algorithm is CngEccKey ) {
				((CngEccKey)algorithm).ImportKey((EcKeyData)parameters);
			} else {
				throw new InvalidPaddingException("Invalid asymmetric algorithm");
			}
		}

		/// <summary>
		/// Returns the boxed parameter or key object of the matching class, which
		/// ImportAsymmetricKey accepts back for the same class.
		/// </summary>
		public static Object ExportAsymmetricKey(AsymmetricAlgorithm algorithm, bool includePrivate) {
			if (algorithm is RSACryptoServiceProvider ) {
				return ((RSACryptoServiceProvider)algorithm).ExportParameters(includePrivate);
			} else if (algorithm is DSACryptoServiceProvider ) {
				return ((DSACryptoServiceProvider)algorithm).ExportParameters(includePrivate);
			} else if (algorithm is RsaPkcs1KeyExchange ) {
				return ((RsaPkcs1KeyExchange)algorithm).ExportParameters(includePrivate);
			} else if (algorithm is ManagedDsa ) {
				return ((ManagedDsa)algorithm).ExportParameters(includePrivate);
			} else if (algorithm is ElGamalImplementation ) {
				return ((ElGamalImplementation)algorithm).ExportParameters(includePrivate);
			} else if (algorithm is CngEccKey ) {
				return ((CngEccKey)algorithm).ExportKey(includePrivate);
			} else {
				throw new InvalidPaddingException("Invalid asymmetric algorithm");
			}
		}

		public static int GetOutputBlockSize(ICryptoTransform transform) {
			return transform.OutputBlockSize;
		}

		public static int GetInputBlockSize(ICryptoTransform transform) {
			return transform.InputBlockSize;
		}

		public static int GetHashSize(HashAlgorithm algorithm) {
			return algorithm.HashSize;
		}

		/// <summary>
		/// Returns the digest length in bits for a name matched case-insensitively, with or without
		/// the dash, so "SHA-384" gives 384 and "md5" gives 128; any other name gives -1.
		/// </summary>
		public static int GetHashSizeByName(String name) {
			if (CodecUtilities.EqualsIgnoreCase(name, "sha1")) {
				return 160;
			}
			if (CodecUtilities.EqualsIgnoreCase(name, "sha256") || CodecUtilities.EqualsIgnoreCase(name, "sha-256")) {
				return 256;
			}
			if (CodecUtilities.EqualsIgnoreCase(name, "sha224") || CodecUtilities.EqualsIgnoreCase(name, "sha-224")) {
				return 224;
			}
			if (CodecUtilities.EqualsIgnoreCase(name, "sha384") || CodecUtilities.EqualsIgnoreCase(name, "sha-384")) {
				return 384;
			}
			if (CodecUtilities.EqualsIgnoreCase(name, "sha512") || CodecUtilities.EqualsIgnoreCase(name, "sha-512")) {
				return 512;
			}
			if (CodecUtilities.EqualsIgnoreCase(name, "md5")) {
				return 128;
			}

			return -1;
		}

		public static byte[] GetHashValue(HashAlgorithm algorithm) {
			return algorithm.Hash;
		}

		public static void SetKeyedHashKey(KeyedHashAlgorithm algorithm, byte[] key) {
			algorithm.Key = key;
		}

		public static byte[] GetKeyedHashKey(KeyedHashAlgorithm algorithm) {
			return algorithm.Key;
		}

		/// <summary>
		/// Works only for CngEccKey; any other algorithm fails the cast with InvalidCastException.
		/// </summary>
		public static void SetCurveSize(AsymmetricAlgorithm algorithm, int curve) {
			((CngEccKey)algorithm).SetCurveId(curve);
		}

		public static bool EqualsIgnoreCase(String first, String second) {
			return String.Compare(first, second, StringComparison.OrdinalIgnoreCase) == 0;
		}

		public static Type GetAesProviderType() {
			// Type.GetType with only a name returns null rather than throwing when the assembly
			// cannot be resolved, so callers must check the result.
			return Type.GetType("System.Security.Cryptography.AesCryptoServiceProvider, System.Core, Version=3.5.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089");
		}

		/// <summary>
		/// A name the pattern does not match raises InvalidPaddingException naming the rejected
		/// text.
		/// </summary>
		public static SymmetricAlgorithm CreateSymmetricAlgorithm(String name) {
			MatchCursor algoString = algorithmPattern.FindMatches(name);
			if (algoString.HasAnyMatch()) {
				return SignatureFactory.GetDefault().CreateCipher(algoString.GetGroupValue(1));
			} else {
				throw new InvalidPaddingException("Symmetric algorithm \"" + name + "\" is not supported.");
			}
		}

		public static SymmetricAlgorithm CreateSymmetricAlgorithmWithSize(String name, int providerKind) {
			MatchCursor algoString = algorithmPattern.FindMatches(name);
			if (algoString.HasAnyMatch()) {
				return SignatureFactory.ForProvider(providerKind).CreateCipher(algoString.GetGroupValue(1));
			} else {
				throw new InvalidPaddingException("Symmetric algorithm \"" + name + "\" is not supported.");
			}
		}

		/// <summary>
		/// The algorithm is fully configured before the transform is created, because the transform
		/// takes the key, IV, mode and padding at creation. A feedbackSize of zero or less leaves
		/// the algorithm's default feedback size.
		/// </summary>
		public static ICryptoTransform CreateSymmetricTransform(String name, byte[] key, byte[] iv, CipherMode mode, PaddingMode padding, int feedbackSize, bool encrypt) {
			SymmetricAlgorithm algorithm = CreateSymmetricAlgorithm(name);
			SetKey(algorithm, key);
			SetIv(algorithm, iv);
			if (feedbackSize > 0) {
				algorithm.FeedbackSize = feedbackSize;
			}
			SetCipherMode(algorithm, mode);
			SetPaddingMode(algorithm, padding);
			return encrypt ? algorithm.CreateEncryptor() : algorithm.CreateDecryptor();
		}

		public static RandomNumberGenerator CreateRandomGenerator() {
			// The EmptyBytes.RandomGeneratorKind flag is read on each call, so a change to it
			// affects the next generator created; 2 selects "hash_drbg", any other value "RNG".
			return SignatureFactory.GetDefault().CreateRandom(EmptyBytes.RandomGeneratorKind == 2 ? "hash_drbg" : "RNG");
		}

		/// <summary>
		/// Only InvalidPaddingException is swallowed, leaving null as the result; any other
		/// exception propagates.
		/// </summary>
		public static RandomNumberGenerator TryCreateRandomGenerator() {

			RandomNumberGenerator rnd = null;
			try {
				rnd = CreateRandomGenerator();
			} catch (InvalidPaddingException) {
			}
			return rnd;
		}

		public static CryptoRandom CreateEmptyState(String name) {
			return new CryptoRandom();
		}

		public static HashAlgorithm CreateHashAlgorithm(String name) {
			return SignatureFactory.GetDefault().CreateHash(name);
		}

		public static HashAlgorithm CreateHashAlgorithmWithSize(String name, int providerKind) {
			return SignatureFactory.ForProvider(providerKind).CreateHash(name);
		}

		public static HashAlgorithm CreateHashAlgorithmByName(String name) {
			return SignatureFactory.GetDefault().CreateHash(name);
		}

		public static byte[] ComputeHashRange(String name, byte[] data, int offset, int count) {
			return CreateHashAlgorithm(name).ComputeHash(data, offset, count);
		}

		public static byte[] ComputeHash3(String name, byte[] data) {
			return ComputeHashRange(name, data, 0, data.Length);
		}

		public static KeyedHashAlgorithm CreateKeyedHashAlgorithm(String name) {
			return SignatureFactory.GetDefault().CreateHmac(name);
		}

		public static KeyedHashAlgorithm CreateKeyedHashAlgorithmWithFlag(String name, bool flag) {
			// true selects provider kind 2, false selects kind 1.
			return SignatureFactory.ForProvider(flag ? 2 : 1).CreateHmac(name);
		}

		public static byte[] ComputeKeyedHash(String name, byte[] key, byte[] data) {
			return ComputeKeyedHashRange(name, key, data, 0, data.Length);
		}

		/// <summary>
		/// A new HMAC object is created on every call, and its key is set before hashing.
		/// </summary>
		public static byte[] ComputeKeyedHashRange(String name, byte[] key, byte[] data, int offset, int count) {
			KeyedHashAlgorithm hmac = CreateKeyedHashAlgorithm(name);
			SetKeyedHashKey(hmac, key);
			return hmac.ComputeHash(data, offset, count);
		}

		public static AsymmetricAlgorithm CreateAsymmetricAlgorithm(String name) {
			return SignatureFactory.GetDefault().CreateAsymmetric(name);
		}

		public static byte[] GenerateRandomBytes(int length) {
			byte[] buffer = new byte[length];
			FillRandomRange(buffer, 0, length);
			return buffer;
		}

		public static byte[] GenerateRandomBytesFrom(RandomNumberGenerator generator, int length) {
			byte[] buffer = new byte[length];
			FillRandomRangeFrom(generator, buffer, 0, length);
			return buffer;
		}

		public static void FillRandomBytes(byte[] buffer) {
			FillRandomRange(buffer, 0, buffer.Length);
		}

		public static void FillRandomBytesFrom(RandomNumberGenerator generator, byte[] buffer) {
			FillRandomRangeFrom(generator, buffer, 0, buffer.Length);
		}

		/// <summary>
		/// Each call creates its own generator through TryCreateRandomGenerator.
		/// </summary>
		public static void FillRandomRange(byte[] buffer, int offset, int count) {
			FillRandomRangeFrom(TryCreateRandomGenerator(), buffer, offset, count);
		}

		/// <summary>
		/// count is clamped to the room left after offset: a 10-byte buffer with offset 4 and count
		/// 8 receives 6 bytes. The copied bytes are always non-zero because ReplaceZeroBytes runs
		/// before the copy.
		/// </summary>
		public static void FillRandomRangeFrom(RandomNumberGenerator generator, byte[] buffer, int offset, int count) {
			count = Math.Min(count, buffer.Length - offset);
			byte[] randomBytes = new byte[count];
			generator.GetBytes(randomBytes);
			ReplaceZeroBytes(generator, randomBytes);
			Array.Copy(randomBytes, 0, buffer, offset, count);
		}

		/// <summary>
		/// Counts the zero bytes, draws three spare random bytes for each zero still unfilled, and
		/// walks forward replacing each zero with the next non-zero spare byte. For [5,0,7,0] with
		/// spares starting [0,9,3], index 1 becomes 9 and index 3 becomes 3.
		/// </summary>
		private static void ReplaceZeroBytes(RandomNumberGenerator generator, byte[] buffer) {
			int zeroCount = 0;
			for (int i = 0; i < buffer.Length; i++) {
				if (buffer[i] == 0) {
					zeroCount++;
				}
			}
			int spareIndex = 0;
			int position = 0;
			while (zeroCount > 0) {
				byte[] spare = new byte[zeroCount * 3];
				generator.GetBytes(spare);
				for (; position < buffer.Length; position++) {
					if (buffer[position] == 0) {
						for (; spareIndex < spare.Length; spareIndex++) {
							if (spare[spareIndex] != 0) {
								buffer[position] = spare[spareIndex++];
								zeroCount--;
								break;
							}
						}
						// The scan stops when this round's spare bytes ran out before the slot was
						// filled, so the outer loop draws a new spare array, or when no zeros
						// remain.
						if (buffer[position] == 0 || zeroCount <= 0) {
							break;
						}
					}
				}
			}
		}

		public static byte[] SignData(Object key, byte[] data, String hashAlgorithm) {
			return SignDataWithHash(key, data, hashAlgorithm, false);
		}

		/// <summary>
		/// An EdDSA key with no hash name signs the raw message with a non-CNG key. Every other
		/// case hashes data first and signs the digest, passing flag through.
		/// </summary>
		public static byte[] SignDataWithHash(Object key, byte[] data, String hashAlgorithm, bool flag) {
			if (key is EcKeyData ) {
				EcKeyData ecKey = (EcKeyData)key;
				if (ecKey.IsEdDsa() && CodecUtilities.IsNullOrEmpty(hashAlgorithm)) {
					CngEccKey eccKey = (CngEccKey)CreateAsymmetricAlgorithm("EdDSA");
					eccKey.SetUseCng(false);
					eccKey.ImportKey(ecKey);
					return eccKey.SignDataDefault(data);
				}
			}
			byte[] hash = CreateHashAlgorithm(hashAlgorithm).ComputeHash(data);
			return SignHashedWithAlgorithm(key, hash, hashAlgorithm, flag);
		}

		public static byte[] SignHashed(Object key, byte[] hash, String hashAlgorithm) {
			return SignHashedWithAlgorithm(key, hash, hashAlgorithm, false);
		}

		public static byte[] SignHashedWithAlgorithm(Object key, byte[] hash, String hashAlgorithm, bool flag) {
			// The MGF hash defaults to the signature hash, and the salt length is -1.
			return SignHashedCore(key, hash, hashAlgorithm, flag, hashAlgorithm, -1, false, true);
		}

		public static byte[] SignHashedWithOptions(Object key, byte[] hash, String hashAlgorithm, bool flag, String mgfHashAlgorithm, int saltLength, bool alternateFormat) {
			return SignHashedCore(key, hash, hashAlgorithm, flag, mgfHashAlgorithm, saltLength, alternateFormat, true);
		}

		/// <summary>
		/// Dispatches on the runtime type of key. The RSA CryptoServiceProvider branch uses only
		/// the hash name, while the other RSA class also receives flag, the MGF hash and the salt
		/// length; useHashName decides whether it is given the hash name. alternateFormat switches
		/// DSA to signature format 1 and EC to hash mode 1.
		/// </summary>
		public static byte[] SignHashedCore(Object key, byte[] hash, String hashAlgorithm, bool flag, String mgfHashAlgorithm, int saltLength, bool alternateFormat, bool useHashName) {
			if (key is RSAParameters ) {
				AsymmetricAlgorithm rsaAlgorithm = CreateAsymmetricAlgorithm("RSA");
				if (rsaAlgorithm is RSACryptoServiceProvider ) {
					RSACryptoServiceProvider rsaProvider = (RSACryptoServiceProvider)rsaAlgorithm;
					RSAParameters rsaParameters = (RSAParameters)key;
					// Resizing happens only on this branch; the other RSA class imports the
					// parameters exactly as given.
					NormalizeRsaParameters(ref rsaParameters);
					rsaProvider.ImportParameters(rsaParameters);
					return rsaProvider.SignHash(hash, hashAlgorithm);
				} else {
					RsaPkcs1KeyExchange rsa = (RsaPkcs1KeyExchange)rsaAlgorithm;
					rsa.ImportParameters((RSAParameters)key);
					if (useHashName) {
						return rsa.SignHashWithOptions(hash, hashAlgorithm, flag, mgfHashAlgorithm, saltLength);
					} else {
						return rsa.SignHashWithFlag(hash, flag, mgfHashAlgorithm, saltLength);
					}
				}

			} else if (key is DSAParameters ) {
				AsymmetricAlgorithm dsaAlgorithm = CreateAsymmetricAlgorithm("DSA");
				if (dsaAlgorithm is DSACryptoServiceProvider ) {
					DSACryptoServiceProvider dsaProvider = (DSACryptoServiceProvider)dsaAlgorithm;
					DSAParameters dsaParameters = (DSAParameters)key;
					NormalizeDsaParameters(ref dsaParameters);
					dsaProvider.ImportParameters(dsaParameters);
					return dsaProvider.SignHash(hash, hashAlgorithm);
				} else {
					ManagedDsa dsa = (ManagedDsa)dsaAlgorithm;
					dsa.ImportParameters((DSAParameters)key);
					if (alternateFormat) {
						dsa.SetSignatureFormat(1);
					}
					return dsa.CreateSignatureWithAlgorithm(hash, hashAlgorithm);
				}
			} else if (key is EcKeyData ) {
				EcKeyData ecKey = (EcKeyData)key;
				CngEccKey eccKey;
				if (ecKey.IsEdDsa()) {
					eccKey = (CngEccKey)CreateAsymmetricAlgorithm("EdDSA");
				} else {
					eccKey = (CngEccKey)CreateAsymmetricAlgorithm("ECDSA");
				}
				eccKey.ImportKey(ecKey);
				if (alternateFormat) {
					eccKey.SetHashMode(1);
				}
				return eccKey.SignHash(hash);
			} else {
				throw new InvalidPaddingException("Cannot use \"" + key.ToString() + "\" algorithm for data signing.");
			}
		}

		public static bool VerifyData(Object key, byte[] signature, byte[] data, String hashAlgorithm) {
			return VerifyDataWithOptions(key, signature, data, hashAlgorithm, false);
		}

		/// <summary>
		/// Only InvalidPaddingException becomes false; other exceptions propagate to the caller.
		/// </summary>
		public static bool VerifyDataWithOptions(Object key, byte[] signature, byte[] data, String hashAlgorithm, bool flag) {
			try {
				if (key is EcKeyData ) {
					EcKeyData ecKey = (EcKeyData)key;
					if (ecKey.IsEdDsa() && CodecUtilities.IsNullOrEmpty(hashAlgorithm)) {
						CngEccKey eccKey = (CngEccKey)CreateAsymmetricAlgorithm("EdDSA");
						eccKey.SetUseCng(false);
						eccKey.ImportKey(ecKey);
						return eccKey.VerifyData(data, signature);
					}
				}
				byte[] hash = CreateHashAlgorithm(hashAlgorithm).ComputeHash(data);
				return VerifyHashedWithOptions(key, signature, hash, hashAlgorithm, flag, hashAlgorithm, -1);
			} catch (InvalidPaddingException) {
				return false;
			}
		}

		public static bool VerifyHashed(Object key, byte[] signature, byte[] hash, String hashAlgorithm) {
			return VerifyHashedCore(key, signature, hash, hashAlgorithm, false, hashAlgorithm, -1, true);
		}

		public static bool VerifyHashedWithOptions(Object key, byte[] signature, byte[] hash, String hashAlgorithm, bool flag, String mgfHashAlgorithm, int saltLength) {
			return VerifyHashedCore(key, signature, hash, hashAlgorithm, flag, mgfHashAlgorithm, saltLength, true);
		}

		/// <summary>
		/// Any key that is neither RSAParameters nor EcKeyData falls through to the DSA path and is
		/// cast to DSAParameters. The EC branch picks EdDSA or ECDSA from the key itself, and
		/// hashAlgorithm is not used there.
		/// </summary>
		public static bool VerifyHashedCore(Object key, byte[] signature, byte[] hash, String hashAlgorithm, bool flag, String mgfHashAlgorithm, int saltLength, bool useHashName) {
			try {
				if (key is RSAParameters ) {
					AsymmetricAlgorithm rsaAlgorithm = CreateAsymmetricAlgorithm("RSA");
					if (rsaAlgorithm is RSACryptoServiceProvider ) {
						RSACryptoServiceProvider rsaProvider = (RSACryptoServiceProvider)rsaAlgorithm;
						RSAParameters rsaParameters = (RSAParameters)key;
						NormalizeRsaParameters(ref rsaParameters);
						rsaProvider.ImportParameters(rsaParameters);
						return rsaProvider.VerifyHash(hash, hashAlgorithm, signature);
					}
					RsaPkcs1KeyExchange rsa = (RsaPkcs1KeyExchange)rsaAlgorithm;
					rsa.ImportParameters((RSAParameters)key);
					return rsa.VerifyHashCore(hash, hashAlgorithm, signature, flag, mgfHashAlgorithm, saltLength, useHashName);
				} else if (key is EcKeyData ) {
					CngEccKey eccKey = (CngEccKey)CreateAsymmetricAlgorithm(((EcKeyData)key).IsEdDsa() ? "EdDSA" : "ECDSA");
					eccKey.ImportKey((EcKeyData)key);
					return eccKey.VerifyHash(hash, signature);
				}
				AsymmetricAlgorithm dsaAlgorithm = CreateAsymmetricAlgorithm("DSA");
				if (dsaAlgorithm is DSACryptoServiceProvider ) {
					DSACryptoServiceProvider dsaProvider = (DSACryptoServiceProvider)dsaAlgorithm;
					DSAParameters dsaParameters = (DSAParameters)key;
					NormalizeDsaParameters(ref dsaParameters);
					dsaProvider.ImportParameters(dsaParameters);
					return dsaProvider.VerifyHash(hash, hashAlgorithm, signature);
				} else {
					ManagedDsa dsa = (ManagedDsa)dsaAlgorithm;
					dsa.ImportParameters((DSAParameters)key);
					return dsa.VerifyDataWithAlgorithm(hash, hashAlgorithm, signature);
				}
			} catch (InvalidPaddingException) {
			}
			return false;
		}

		public static byte[] EncryptPublic(Object key, byte[] data, bool useOaep) {
			return EncryptPublicCore(key, data, useOaep, null, null, null);
		}

		/// <summary>
		/// label, options and hashAlgorithm reach only the managed RSA class; the
		/// CryptoServiceProvider branch uses just useOaep. A DSA key only changes the name in the
		/// error message.
		/// </summary>
		public static byte[] EncryptPublicCore(Object key, byte[] data, bool useOaep, byte[] label, Object options, String hashAlgorithm) {
			String algorithmName = "UNKNOWN";
			if (key is RSAParameters ) {
				algorithmName = "RSA";
				AsymmetricAlgorithm algorithm = CreateAsymmetricAlgorithm(algorithmName);
				if (algorithm is RSACryptoServiceProvider ) {
					RSACryptoServiceProvider rsaProvider = (RSACryptoServiceProvider)algorithm;
					RSAParameters rsaParameters = (RSAParameters)key;
					NormalizeRsaParameters(ref rsaParameters);
					rsaProvider.ImportParameters(rsaParameters);
					return rsaProvider.Encrypt(data, useOaep);
				}
				RsaPkcs1KeyExchange rsa = (RsaPkcs1KeyExchange)algorithm;
				rsa.ImportParameters((RSAParameters)key);
				return rsa.EncryptWithOptions(data, useOaep, label, options, hashAlgorithm);
			}
			if (key is DSAParameters ) {
				algorithmName = "DSA";
			}
			throw new InvalidPaddingException("Algorithm \"" + algorithmName + "\" cannot be used to for public-key data encryption.");
		}

		public static byte[] DecryptPublic(Object key, byte[] data, bool useOaep) {
			return DecryptPublicCore(key, data, useOaep, null, null, null);
		}

		public static byte[] DecryptPublicCore(Object key, byte[] data, bool useOaep, byte[] label, Object options, String hashAlgorithm) {
			String algorithmName = "UNKNOWN";
			if (key is RSAParameters ) {
				algorithmName = "RSA";
				AsymmetricAlgorithm algorithm = CreateAsymmetricAlgorithm(algorithmName);
				if (algorithm is RSACryptoServiceProvider ) {
					RSACryptoServiceProvider rsaProvider = (RSACryptoServiceProvider)algorithm;
					RSAParameters rsaParameters = (RSAParameters)key;
					NormalizeRsaParameters(ref rsaParameters);
					rsaProvider.ImportParameters(rsaParameters);
					return rsaProvider.Decrypt(data, useOaep);
				}
				RsaPkcs1KeyExchange rsa = (RsaPkcs1KeyExchange)algorithm;
				rsa.ImportParameters((RSAParameters)key);
				return rsa.DecryptWithOptions(data, useOaep, label, options, hashAlgorithm);
			}
			if (key is DSAParameters ) {
				algorithmName = "DSA";
			}
			throw new InvalidPaddingException("Algorithm \"" + algorithmName + "\" cannot be used to for public-key data decryption.");
		}

		/// <summary>
		/// The password is turned into bytes by CodecUtilities.EncodeUtf8Direct; keyLength is in
		/// bytes.
		/// </summary>
		public static byte[] ComputeMac(int iterations, String hashAlgorithm, String password, byte[] salt, int keyLength) {
			return DeriveKey(iterations, hashAlgorithm, CodecUtilities.EncodeUtf8Direct(password), salt, keyLength);
		}

		public static byte[] ComputeMacWithBytes(int iterations, String hashAlgorithm, byte[] password, byte[] salt, int keyLength) {
			return DeriveKey(iterations, hashAlgorithm, password, salt, keyLength);
		}

		private static byte[] DeriveKey(int iterations, String hashAlgorithm, byte[] password, byte[] salt, int keyLength) {
			Pbkdf2KeyDeriver deriver = new Pbkdf2KeyDeriver();
			deriver.SetHashAlgorithmName(hashAlgorithm);
			// The deriver takes bits, so a 32-byte request becomes 256.
			deriver.SetKeyLength(keyLength * 8);
			deriver.SetPassword(password);
			deriver.SetIterations(iterations);
			deriver.SetSalt(salt);
			return deriver.DeriveBytes();
		}

		/// <summary>
		/// Both keys must exist and share a curve. With EmptyBytes.UseFipsCompliantApi set,
		/// derivation runs through a CNG-backed key; otherwise the static ComputeSharedSecret is
		/// used.
		/// </summary>
		public static byte[] ComputeEcdhSecret(EcKeyData privateKey, EcKeyData publicKey) {
			if (privateKey == null) {
				throw new InvalidPaddingException("Private key is missing. Should not happen.");
			}
			if (privateKey.CurveId != publicKey.CurveId) {
				throw new InvalidPaddingException("Not on the same curve. Should not happen.");
			}
			if (EmptyBytes.UseFipsCompliantApi) {
				CngEccKey eccKey = new CngEccKey();
				eccKey.SetUseCng(true);
				eccKey.ImportKey(privateKey);
				return eccKey.DeriveKeyMaterial(publicKey, 99, null, null, null);
			}
			return CngEccKey.ComputeSharedSecret(privateKey.IsMontgomeryCurve() ? privateKey.PrivateKey : privateKey.PrivateKey, publicKey, false);
		}

		/// <summary>
		/// Generates a key on the given curve without CNG and exports it with includePrivate set to
		/// true.
		/// </summary>
		public static Object CreateEcdhPublicKey(int curve) {
			CngEccKey eccKey = (CngEccKey)CreateAsymmetricAlgorithm("ecdh");
			eccKey.SetUseCng(false);
			eccKey.SetCurveId(curve);
			return eccKey.ExportKey(true);
		}

		public static byte[] GetTrimmedKeyBytes(BigNumber value) {
			return TrimLeadingZero(value.ToByteArray());
		}

		/// <summary>
		/// Removes at most one leading zero: [0x00,0x80,0x01] becomes [0x80,0x01]. The array must
		/// be non-empty, because data[0] is read.
		/// </summary>
		public static byte[] TrimLeadingZero(byte[] data) {
			if (data[0] == 0) {
				byte[] trimmed = new byte[data.Length - 1];
				Array.Copy(data, 1, trimmed, 0, trimmed.Length);
				data = trimmed;
			}
			return data;
		}

		public static byte[] GetPaddedKeyBytes(BigNumber value) {
			return PadLeadingZero(value.ToByteArray());
		}

		/// <summary>
		/// Prepends one zero when the top bit of the first byte is set, so the value reads as
		/// positive: [0x80,0x01] becomes [0x00,0x80,0x01].
		/// </summary>
		public static byte[] PadLeadingZero(byte[] data) {
			if (data[0] > 127) {
				byte[] padded = new byte[data.Length + 1];
				Array.Copy(data, 0, padded, 1, data.Length);
				padded[0] = (byte)0;
				data = padded;
			}
			return data;
		}

		/// <summary>
		/// The key size is P's bit length rounded to a multiple of 64, so 127-, 128- or 129-byte P
		/// values all give 1024 bits. Y, G and P are then resized to that many bytes.
		/// </summary>
		public static void NormalizeDsaParameters(ref DSAParameters parameters) {

			//  Hack to make DSA work on .NET Core environment, which by default
			//  does not support shortened lengths for Q, P, G, X, Y components.

			int keySize = (parameters.P.Length * 8 + 8) / 64 * 64;
			parameters.Y = ResizeBytes(keySize / 8, parameters.Y);
			parameters.G = ResizeBytes(keySize / 8, parameters.G);
			parameters.P = ResizeBytes(keySize / 8, parameters.P);

			// Q and X take 160 bits below 2048-bit keys and 256 bits from 3072 up. Between those,
			// a Q of 31 to 33 bytes keeps 256 bits, and any other Q gets 224.
			int sLen;
			if (keySize < 2048) {
				sLen = 160;
			} else if (keySize < 3072) {
				if (parameters.Q.Length <= 33 && parameters.Q.Length >= 31) {
					sLen = 256;
				} else {
					sLen = 224;
				}
			} else {
				sLen = 256;
			}

			parameters.Q = ResizeBytes(sLen / 8, parameters.Q);
			parameters.X = ResizeBytes(sLen / 8, parameters.X);
		}

		public static void NormalizeRsaParameters(ref RSAParameters parameters) {

			//  Hack to make RSA work on .NET Core environment, which by default
			//  does not support shortened lengths for Modulus, D, P, Q, DQ, InverseQ, DP components.

			if (parameters.Modulus == null) {
				return;
			}

			// The modulus byte count is rounded to a multiple of 8, rounding up when the remainder
			// is 4 or more, then converted to bits: 257 bytes and 255 bytes both give 2048 bits.
			int modLen = (parameters.Modulus.Length - parameters.Modulus.Length % 8 +
					(parameters.Modulus.Length % 8 < 4 ? 0 : 8)) * 8;
			parameters.Modulus = ResizeBytes(modLen / 8, parameters.Modulus);
			parameters.D = ResizeBytes(modLen / 8, parameters.D);

			// The CRT components are half the modulus length, so a 2048-bit modulus gives them 128
			// bytes.
			parameters.P = ResizeBytes(modLen / 16, parameters.P);
			parameters.Q = ResizeBytes(modLen / 16, parameters.Q);
			parameters.DQ = ResizeBytes(modLen / 16, parameters.DQ);
			parameters.InverseQ = ResizeBytes(modLen / 16, parameters.InverseQ);
			parameters.DP = ResizeBytes(modLen / 16, parameters.DP);
		}

		/// <summary>
		/// Left-pads with zeros when data is shorter and drops leading bytes when it is longer;
		/// null stays null. With length 4, [1,2] becomes [0,0,1,2]; with length 2, [0,0,1,2]
		/// becomes [1,2].
		/// </summary>
		public static byte[] ResizeBytes(int length, byte[] data) {
			if (data == null) {
				return null;
			}

			int difference = length - data.Length;
			if (difference != 0) {
				byte[] resized = new byte[data.Length + difference];
				if (difference > 0) {
					Array.Copy(data, 0, resized, difference, data.Length);
				} else {
					Array.Copy(data, -difference, resized, 0, resized.Length);
				}
				return resized;
			}
			return data;
		}

		public static int GetMinSize(KeySizes sizes) {
			return sizes.MinSize;
		}

		public static int GetMaxSize(KeySizes sizes) {
			return sizes.MaxSize;
		}

		public static int GetSkipSize(KeySizes sizes) {
			return sizes.SkipSize;
		}

		/// <summary>
		/// A size is legal if any entry contains it on its step grid; a skip size of 0 allows only
		/// the minimum. With min 128, max 256 and skip 64, 192 passes and 160 fails.
		/// </summary>
		public static bool IsValidKeySize(KeySizes[] legalSizes, int size) {

			for (int i = 0; i < legalSizes.Length; i++) {
				KeySizes sizes = legalSizes[i];
				if (size >= GetMinSize(sizes) && size <= GetMaxSize(sizes) && (GetSkipSize(sizes) == 0 ? size == GetMinSize(sizes) : (size - GetMinSize(sizes)) % GetSkipSize(sizes) == 0)) {
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Always throws. The message reports the smallest minimum, the largest maximum and the
		/// first non-zero skip size, and an empty array reports zeros.
		/// </summary>
		public static void ThrowInvalidKeySize(KeySizes[] legalSizes) {

			int minSize = 0;
			int maxSize = 0;
			int skipSize = 0;

			for (int i = 0; i < legalSizes.Length; i++) {
				KeySizes sizes = legalSizes[i];
				if (minSize == 0 || GetMinSize(sizes) < minSize) {
					minSize = GetMinSize(sizes);
				}
				if (maxSize == 0 || GetMaxSize(sizes) > maxSize) {
					maxSize = GetMaxSize(sizes);
				}
				if (skipSize == 0) {
					skipSize = GetSkipSize(sizes);
				}
			}
			throw new InvalidPaddingException("Invalid key size: must be a multiple of " + skipSize + " bits between " + minSize + " and " + maxSize + ".");
		}

		/// <summary>
		/// Reads into a buffer of 1000 input blocks and always holds back the last block, partial
		/// or full, in lastBlock. That block only reaches TransformFinalBlock once input ends, so
		/// padding is applied to the true end of the stream. Returns the total number of bytes
		/// written.
		/// </summary>
		public static int TransformStream(ICryptoTransform transform, System.IO.Stream input, System.IO.Stream output) {

			int blockSize = GetInputBlockSize(transform);
			byte[] buffer = new byte[blockSize * 1000];
			byte[] lastBlock = new byte[blockSize];
			bool hasLastBlock = false;
			int read;
			int offset = 0;
			int total = 0;
			int written = 0;
			int lastLength = lastBlock.Length;

			// offset carries bytes the transform did not consume on the previous pass, and the
			// next read appends after them.
			while ((read = input.Read(buffer, offset, buffer.Length - offset)) > 0) {
				int available = offset + read;
				offset = 0;
				// The held-back block from the previous read is topped up from the new data. If
				// the new data was entirely used for that, the loop reads again. Otherwise the
				// now-full block is transformed and processing continues after the bytes used to
				// fill it.
				if (hasLastBlock) {
					if (lastLength < blockSize) {
						int fill = Math.Min(available, blockSize - lastLength);
						Array.Copy(buffer, 0, lastBlock, lastLength, fill);
						available -= fill;
						lastLength += fill;
						if (available == 0) {
							continue;
						}
						offset = fill;
					}
					written = transform.TransformBlock(lastBlock, 0, lastLength, lastBlock, 0);
					output.Write(lastBlock, 0, written);
					total += written;
					hasLastBlock = false;
				}
				// Decides how much to hold back. With 16-byte blocks, 40 available bytes keep the
				// last 8 and transform 32. With 32 available bytes, the remainder is 0, so a full
				// 16-byte block is held and 16 are transformed.
				lastLength = available % blockSize;
				if (lastLength == 0) {
					lastLength = Math.Min(available, lastBlock.Length);
				}
				Array.Copy(buffer, offset + available - lastLength, lastBlock, 0, lastLength);
				available -= lastLength;
				hasLastBlock = true;
				written = transform.TransformBlock(buffer, offset, available, buffer, 0);
				output.Write(buffer, 0, written);
				total += written;
				// Moves any input left unconsumed by TransformBlock to the front of the buffer so
				// the next read continues after it.
				Array.Copy(buffer, offset + available - written, buffer, 0, available - written);
				offset = available - written;
			}
			// The held-back block always goes through TransformFinalBlock. Empty input never sets
			// hasLastBlock, so nothing is written and 0 is returned.
			if (hasLastBlock) {
				byte[] finalBlock = transform.TransformFinalBlock(lastBlock, 0, lastLength);
				output.Write(finalBlock, 0, finalBlock.Length);
				total += finalBlock.Length;
			}
			return total;
		}

		/// <summary>
		/// Every value congruent to residue is divisible by gcd(residue, modulus). When that gcd is
		/// not 1, the gcd is the only value offered, and only if it lies in [lower, upper].
		/// </summary>
		private static BigNumber FindPrimeCandidate(BigNumber lower, BigNumber upper, BigNumber residue, BigNumber modulus) {

			BigNumber candidate = residue.Gcd(modulus);
			BigNumber two = BigNumber.ValueOf(2L);
			if (!candidate.Equals(BigNumber.Unity)) {
				if (lower.CompareTo(candidate) <= 0 && candidate.CompareTo(upper) <= 0) {
					return candidate;
				} else {
					return null;
				}
			} else if (modulus.TestBit(0)) {
				// An odd modulus is doubled before recursing, with the residue adjusted by this
				// expression, so the step between candidates is even.
				return FindPrimeCandidate(lower, upper, BigNumber.Unity.Subtract(residue).Multiply(modulus).Mod(two).Add(residue), modulus.Multiply(two));
			} else {
				// lower is moved up to the first value congruent to residue modulo modulus.
				// PrimeStepEnumerator then supplies candidates up to upper, and the first one
				// passing 20 probable-prime rounds is returned.
				lower = residue.Subtract(lower).Mod(modulus).Add(lower);
				if (lower.CompareTo(upper) == 1) {
					return null;
				}
				PrimeStepEnumerator enumerator = new PrimeStepEnumerator(lower, upper, modulus);
				lower = enumerator.NextValue();
				while (lower != null) {
					if (lower.IsProbablePrime(20)) {
						return lower;
					}
					lower = enumerator.NextValue();
				}
				return null;
			}
		}

		/// <summary>
		/// Each attempt picks a random start in [lower, upper], then searches a window of modulus
		/// times the bit length of upper above it, capped at upper. Attempts repeat until a
		/// candidate is found.
		/// </summary>
		public static BigNumber GeneratePrimeInRange(BigNumber lower, BigNumber upper, BigNumber residue, BigNumber modulus, Random random) {

			BigNumber candidate;
			int attempts = 0;
			do {
				// On the sixteenth attempt, a search from lower runs first; if it finds nothing,
				// the method returns null.
				if (++attempts == 16) {
					candidate = FindPrimeCandidate(lower, upper, residue, modulus);
					if (candidate != null) {
						if (FindPrimeCandidate(candidate, upper, residue, modulus) == null) {
							return candidate;
						}
					} else {
						return null;
					}
				}
				BigNumber range = upper.Subtract(lower);
				// Values above range are redrawn, so the start is uniform over [0, range] before
				// lower is added.
				do {
					candidate = new BigNumber(range.BitLength(), random);
				} while (candidate.CompareTo(range) > 0);

				candidate = candidate.Add(lower);
				BigNumber bound = candidate.Add(modulus.Multiply(BigNumber.ValueOf(upper.BitLength())));
				if (bound.CompareTo(upper) > 0) {
					bound = upper;
				}
				candidate = FindPrimeCandidate(candidate, bound, residue, modulus);
			} while (candidate == null);

			return candidate;
		}

		/// <summary>
		/// Parses a DER SEQUENCE of two INTEGERs into parts.RValue and parts.SValue, copying the
		/// integer bytes unchanged. 30 06 02 01 05 02 01 07 gives R [05] and S [07]. The sequence
		/// length may use up to four long-form bytes, but each INTEGER length is read as a single
		/// byte. RValue may already be set when a later check returns false.
		/// </summary>
		public static bool TryParseDerIntegers(byte[] data, SignatureParts parts) {

			//  Decode ECDSA signature.
			//  http://msdn.microsoft.com/library/windows/desktop/bb648646.aspx

			int userArrayLen = data == null ? 0 : data.Length;
			if (userArrayLen < 6) {
				return false;
			}

			int position = 0;
			if (data[position++] != 0x30) {
				return false;
			}
			int length = data[position++] & 0xff;
			int sequenceLength = 0;
			if ((length & 0x80) > 0) {
				length &= (~0x80);
				if (length > 4) {
					return false;
				}
				for (int i = 0; i < length; i++) {
					if (position >= userArrayLen) {
						return false;
					}
					sequenceLength = (sequenceLength << 8) | (data[position++] & 0xff);
				}
			} else {
				sequenceLength = length;
			}
			if (position + sequenceLength > userArrayLen) {
				return false;
			}

			if (data[position++] != 0x02) {
				return false;
			}
			length = data[position++] & 0xff;
			if (position + length > userArrayLen) {
				return false;
			}
			parts.RValue = new byte[length];
			Array.Copy(data, position, parts.RValue, 0, length);
			position += length;

			if (position >= userArrayLen) {
				return false;
			}
			if (data[position++] != 0x02) {
				return false;
			}
			length = data[position++] & 0xff;
			if (position + length > userArrayLen) {
				return false;
			}
			parts.SValue = new byte[length];
			Array.Copy(data, position, parts.SValue, 0, length);

			return true;
		}

		/// <summary>
		/// A top-bit-set value longer than one byte gets a zero prefix, so [0x80,0x01] becomes
		/// [0x00,0x80,0x01]. A zero followed by a byte below 0x80 is dropped only when the array is
		/// longer than two bytes, so [0x00,0x05,0x06] becomes [0x05,0x06] while [0x00,0x05] is
		/// unchanged.
		/// </summary>
		public static byte[] NormalizeSignedInteger(byte[] data) {

			byte[] result = data;
			int userArrayLen = data.Length;
			if (userArrayLen > 1 && (data[0] & 0xff) >= 0x80) {
				result = new byte[userArrayLen + 1];
				Array.Copy(data, 0, result, 1, userArrayLen);
				return result;
			}
			if (userArrayLen > 2 && data[0] == 0 && (data[1] & 0xff) < 0x80) {
				result = new byte[userArrayLen - 1];
				Array.Copy(data, 1, result, 0, result.Length);
			}

			return result;
		}

		/// <summary>
		/// Builds SEQUENCE { INTEGER first, INTEGER second }, where content length is both values
		/// plus four header bytes. [05] and [07] give 30 06 02 01 05 02 01 07. Two 66-byte values
		/// give 136, whose bit 7 is set, so the 0x81 long form is written. Each integer's length is
		/// written as a single byte.
		/// </summary>
		public static byte[] EncodeDerIntegerPair(byte[] first, byte[] second) {

			//  Encode ECDSA signature.
			//  http://msdn.microsoft.com/library/windows/desktop/bb648646.aspx

			first = NormalizeSignedInteger(first);
			second = NormalizeSignedInteger(second);

			byte[] result;
			int position = 0;
			int userArrayLen = first.Length + second.Length + 4;
			if ((userArrayLen & 0x80) > 0) {
				result = new byte[userArrayLen + 3];
				result[position++] = 0x30;
				result[position++] = (byte)0x81;
			} else {
				result = new byte[userArrayLen + 2];
				result[position++] = 0x30;
			}
			result[position++] = (byte)(userArrayLen & 0xff);
			result[position++] = 0x02;
			result[position++] = (byte)(first.Length & 0xff);
			Array.Copy(first, 0, result, position, first.Length);
			position += first.Length;
			result[position++] = 0x02;
			result[position++] = (byte)(second.Length & 0xff);
			Array.Copy(second, 0, result, position, second.Length);

			return result;
		}
	}
}
