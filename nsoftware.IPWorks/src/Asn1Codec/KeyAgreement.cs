using System;
using Org.BouncyCastle.Crypto.Agreement;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Security;

namespace Asn1Codec
{
	/// <summary>
	/// A key agreement of the TLS handshake. CreateStandard() gives the elliptic-curve agreement
	/// (EcKeyExchange); CreateInitiator() and CreateResponder() give finite-field Diffie-Hellman,
	/// whose group is either received (SetPrime, SetGenerator) or chosen by Initialize. KeyBits is
	/// the key size in bits and GroupSize the TLS named group.
	/// </summary>
	internal abstract class KeyAgreement
	{
		protected int KeyBits;
		protected int GroupSize;
		protected byte[] prime;
		protected byte[] generator;

		public static KeyAgreement CreateStandard()
		{
			return new EcKeyExchange();
		}

		public static KeyAgreement CreateInitiator()
		{
			return new DhKeyAgreement();
		}

		public static KeyAgreement CreateResponder()
		{
			return new DhKeyAgreement();
		}

		public int GetKeySize()
		{
			return KeyBits;
		}

		public int GetGroupSize()
		{
			return GroupSize;
		}

		public abstract byte[] GetLocalPublic();
		public abstract byte[] GetLocalPublicDigest();
		public abstract void SetLocalPublic(BigNumber value);
		public abstract void SetPeerPublic(BigNumber value);
		public abstract void SetPeerPublicBytes(byte[] data);
		public abstract void ComputeSharedSecret();
		public abstract void GeneratePrivateExponent(int bits);
		public abstract byte[] GetSharedSecret();
		public abstract byte[] GetDerivedKey();

		/// <summary>Creates the local key pair.</summary>
		public void GeneratePrivateKey()
		{
			GeneratePrivateExponent(KeyBits);
		}

		/// <summary>
		/// Chooses the group: a TLS named group when namedGroup is set, otherwise a group of
		/// groupOrBits bits (512 bits when exportable), and creates the local key pair.
		/// </summary>
		public virtual void Initialize(bool exportable, int groupOrBits, bool namedGroup)
		{
			GroupSize = namedGroup ? groupOrBits : 0;
		}

		public virtual void SetPrime(byte[] value)
		{
			prime = value;
			KeyBits = value == null ? 0 : new BigNumber(1, value).BitLength();
		}

		public virtual void SetGenerator(byte[] value)
		{
			generator = value;
		}

		public byte[] GetPrimeBytes()
		{
			return prime;
		}

		public byte[] GetGeneratorBytes()
		{
			return generator;
		}
	}

	/// <summary>
	/// Finite-field Diffie-Hellman over the group in prime and generator; the standard groups are
	/// BouncyCastle's RFC 7919 and RFC 3526 ones.
	/// </summary>
	internal class DhKeyAgreement : KeyAgreement
	{
		private static readonly SecureRandom Random = new SecureRandom();

		private BigNumber privateValue;
		private BigNumber localPublic;
		private BigNumber peerPublic;
		private BigNumber sharedSecret;

		public override void Initialize(bool exportable, int groupOrBits, bool namedGroup)
		{
			base.Initialize(exportable, groupOrBits, namedGroup);
			DHParameters group;
			if (namedGroup)
			{
				group = NamedGroup(groupOrBits);
			}
			else if (exportable)
			{
				DHParametersGenerator generatorOfGroup = new DHParametersGenerator();
				generatorOfGroup.Init(512, 20, Random);
				group = generatorOfGroup.GenerateParameters();
			}
			else
			{
				group = GroupOfSize(groupOrBits);
			}
			SetPrime(group.P.ToByteArrayUnsigned());
			SetGenerator(group.G.ToByteArrayUnsigned());
			GeneratePrivateKey();
		}

		private static DHParameters NamedGroup(int group)
		{
			switch (group)
			{
				case TlsConstants.FfdheGroup2048Id: return DHStandardGroups.rfc7919_ffdhe2048;
				case TlsConstants.FfdheGroup3072Id: return DHStandardGroups.rfc7919_ffdhe3072;
				case TlsConstants.FfdheGroup4096Id: return DHStandardGroups.rfc7919_ffdhe4096;
				case TlsConstants.FfdheGroup6144Id: return DHStandardGroups.rfc7919_ffdhe6144;
				case TlsConstants.FfdheGroup8192Id: return DHStandardGroups.rfc7919_ffdhe8192;
			}
			throw new InvalidPaddingException("Unsupported Diffie-Hellman group " + group + ".");
		}

		/// <summary>The smallest standard group of at least bits bits (the largest when none is).</summary>
		private static DHParameters GroupOfSize(int bits)
		{
			DHParameters[] groups = { DHStandardGroups.rfc2409_768, DHStandardGroups.rfc2409_1024, DHStandardGroups.rfc3526_1536,
				DHStandardGroups.rfc3526_2048, DHStandardGroups.rfc3526_3072, DHStandardGroups.rfc3526_4096,
				DHStandardGroups.rfc3526_6144, DHStandardGroups.rfc3526_8192 };
			foreach (DHParameters group in groups)
			{
				if (group.P.BitLength >= bits)
				{
					return group;
				}
			}
			return groups[groups.Length - 1];
		}

		private BigNumber P
		{
			get
			{
				if (prime == null || generator == null)
				{
					throw new InvalidPaddingException("Diffie-Hellman group not set.");
				}
				return new BigNumber(1, prime);
			}
		}

		/// <summary>A private exponent of twice the security of the group (at least 256 bits) and its public value.</summary>
		public override void GeneratePrivateExponent(int bits)
		{
			BigNumber p = P;
			int exponentBits = Math.Min(Math.Max(256, bits / 4), p.BitLength() - 1);
			BigNumber two = BigNumber.ValueOf(2);
			do
			{
				privateValue = new BigNumber(exponentBits, Random);
			}
			while (privateValue.CompareTo(two) < 0);
			localPublic = new BigNumber(1, generator).ModPow(privateValue, p);
		}

		public override void SetLocalPublic(BigNumber value)
		{
			localPublic = value;
		}

		public override void SetPeerPublic(BigNumber value)
		{
			BigNumber p = P;
			if (value.CompareTo(BigNumber.Unity) <= 0 || value.CompareTo(p.Subtract(BigNumber.Unity)) >= 0)
			{
				throw new InvalidPaddingException("Invalid Diffie-Hellman public value.");
			}
			peerPublic = value;
		}

		public override void SetPeerPublicBytes(byte[] data)
		{
			SetPeerPublic(new BigNumber(1, data));
		}

		/// <summary>The public value in signed big-endian form (a leading zero byte when the top bit is set).</summary>
		public override byte[] GetLocalPublic()
		{
			if (localPublic == null)
			{
				GeneratePrivateKey();
			}
			return localPublic.ToByteArray();
		}

		/// <summary>The public value padded to the length of the prime, as a key share carries it.</summary>
		public override byte[] GetLocalPublicDigest()
		{
			if (localPublic == null)
			{
				GeneratePrivateKey();
			}
			return EcKeyData.PadToLength(localPublic.ToUnsignedBytes(), prime.Length);
		}

		public override void ComputeSharedSecret()
		{
			if (privateValue == null || peerPublic == null)
			{
				throw new InvalidPaddingException("Diffie-Hellman keys not set.");
			}
			sharedSecret = peerPublic.ModPow(privateValue, P);
		}

		/// <summary>The shared secret without leading zero bytes (TLS 1.2).</summary>
		public override byte[] GetSharedSecret()
		{
			ComputeSharedSecret();
			return sharedSecret.ToUnsignedBytes();
		}

		/// <summary>The shared secret padded to the length of the prime (TLS 1.3).</summary>
		public override byte[] GetDerivedKey()
		{
			if (sharedSecret == null)
			{
				ComputeSharedSecret();
			}
			return EcKeyData.PadToLength(sharedSecret.ToUnsignedBytes(), prime.Length);
		}
	}
}
