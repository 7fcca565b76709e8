using System;
using System.Security.Cryptography;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Digests;

namespace Asn1Codec
{
	/// <summary>
	/// Creates the hash, HMAC, cipher, random and public-key algorithm objects by name. GetDefault()
	/// gives the default factory and ForProvider(kind) the factory of a provider kind: kind 2 takes the
	/// platform's own hash implementations where it has them, other kinds the library's managed
	/// ones. Names are matched without regard to case; an unknown name throws
	/// InvalidPaddingException.
	/// </summary>
	internal class SignatureFactory
	{
		private static readonly SignatureFactory DefaultFactory = new SignatureFactory(1);

		private readonly int providerKind;

		private SignatureFactory(int providerKind)
		{
			this.providerKind = providerKind;
		}

		public static SignatureFactory GetDefault()
		{
			return DefaultFactory;
		}

		public static SignatureFactory ForProvider(int providerKind)
		{
			return providerKind == DefaultFactory.providerKind ? DefaultFactory : new SignatureFactory(providerKind);
		}

		public static bool IsFipsMode()
		{
			return EmptyBytes.FipsMode;
		}

		private static string Normalize(string name)
		{
			return name == null ? "" : name.Replace("-", "").Replace("_", "").ToUpperInvariant();
		}

		/// <summary>A hash algorithm: SHA1, SHA224, SHA256, SHA384, SHA512, MD5, MD5SHA1, MD2, MD4, RIPEMD160, BLAKE2B.</summary>
		public HashAlgorithm CreateHash(string name)
		{
			string key = Normalize(name);
			if (providerKind == 2)
			{
				HashAlgorithm platform = null;
				try
				{
					platform = HashAlgorithm.Create(key == "SHA1" ? "SHA1" : key);
				}
				catch (Exception)
				{
				}
				if (platform != null && key != "MD5SHA1")
				{
					return platform;
				}
			}
			switch (key)
			{
				case "SHA": case "SHA1": return new Sha1Hash();
				case "SHA224": return new Sha224Hash();
				case "SHA256": return new Sha256Hash();
				case "SHA384": return new Sha384Hash();
				case "SHA512": return new Hash512Base();
				case "MD5": return new Md5Hash();
				case "MD5SHA1": return new Md5Sha1Hash();
				case "MD2": return new Md2Hash();
				case "MD4": return new DigestAdapter(new MD4Digest());
				case "RIPEMD160": return new Ripemd160Hash();
				case "BLAKE2B": return new Blake2b();
			}
			throw new InvalidPaddingException("Hash algorithm \"" + name + "\" is not supported.");
		}

		/// <summary>An HMAC: HMACMD5, HMACRIPEMD160, HMACSHA1, HMACSHA224, HMACSHA256, HMACSHA384, HMACSHA512.</summary>
		public KeyedHashAlgorithm CreateHmac(string name)
		{
			switch (Normalize(name))
			{
				case "HMACMD5": return new HmacMd5();
				case "HMACRIPEMD160": return new HmacRipemd160();
				case "HMACSHA1": return new HmacSha1();
				case "HMACSHA224": return new HmacSha224();
				case "HMACSHA256": return new HmacSha256();
				case "HMACSHA384": return new HmacSha384();
				case "HMACSHA512": return new HmacSha512();
			}
			throw new InvalidPaddingException("Keyed hash algorithm \"" + name + "\" is not supported.");
		}

		/// <summary>
		/// A symmetric cipher by its base name: aes, rijndael and aes-ccm (the managed AES, which also
		/// does CCM), des, 3des, tripledes, rc2, idea, salsa20.
		/// </summary>
		public SymmetricAlgorithm CreateCipher(string name)
		{
			switch (Normalize(name))
			{
				case "AES": case "RIJNDAEL": case "AESCCM": return new ManagedAesCipher();
				case "DES": return new DesCipher();
				case "3DES": case "TRIPLEDES": return TripleDES.Create();
				case "RC2": return RC2.Create();
				case "IDEA": return new IdeaCipher();
				case "SALSA20": return new Salsa20Cipher();
			}
			throw new InvalidPaddingException("Symmetric algorithm \"" + name + "\" is not supported.");
		}

		/// <summary>A random generator: "hash_drbg" gives the SHA-based DRBG, anything else the platform generator.</summary>
		public RandomNumberGenerator CreateRandom(string name)
		{
			if (Normalize(name) == "HASHDRBG")
			{
				return new HashDrbgRandom();
			}
			return new NativeRandomGenerator();
		}

		/// <summary>A public-key algorithm: RSA, DSA, ElGamal, or ECC (ECDSA, ECDH, EdDSA).</summary>
		public AsymmetricAlgorithm CreateAsymmetric(string name)
		{
			switch (Normalize(name))
			{
				case "RSA": return new RsaPkcs1KeyExchange();
				case "DSA": return new ManagedDsa();
				case "ELGAMAL": return new ElGamalImplementation();
				case "ECC": case "ECDSA": case "ECDH": case "EDDSA": return CngEccKey.CreateDefault();
			}
			throw new InvalidPaddingException("Asymmetric algorithm \"" + name + "\" is not supported.");
		}

		/// <summary>A HashAlgorithm over a BouncyCastle digest.</summary>
		private sealed class DigestAdapter : DigestHashAlgorithm
		{
			public DigestAdapter(IDigest digest) : base(digest)
			{
			}
		}
	}
}
