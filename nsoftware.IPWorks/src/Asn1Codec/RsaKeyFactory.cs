/*
 * Turns RSA key specs into key objects that expose their numbers and compare by value. Public
 * specs become RsaPublicKeyImpl. Private requests branch on the spec's runtime type: a CRT spec
 * becomes RsaPrivateCrtKeyImpl, and any other RsaKeySpecBase becomes RsaSimplePublicKeyImpl. The
 * BerCodec encodings are built inside out: an algorithm block of the RSA OID and a null, then the
 * key numbers, then an outer sequence.
 */
using System;

namespace Asn1Codec
{
	internal class RsaKeyFactory : KeyFactory
	{
		internal RsaKeyFactory()
			: base(null)
		{
		}
		internal RsaKeyFactory(string algorithmName)
			: base(algorithmName)
		{
		}

		public override CryptoKey GeneratePublic(IKeySpec pk)
		{
			if (!(pk is RsaPublicKeySpec))
			{
				throw new Exception("KeySpec must be an RSA public key spec.");
			}
			return new RsaPublicKeyImpl((RsaPublicKeySpec)pk);
		}
		/// <summary>
		/// RsaPrivateCrtKeySpec derives from RsaKeySpecBase, so it passes the base-type test. The
		/// more specific test must therefore come before the fallback; swapping them would turn
		/// every CRT spec into the two-number class.
		/// </summary>
		public override AsymmetricKey GeneratePrivate(IKeySpec pk)
		{
			if (!(pk is RsaKeySpecBase))
			{
				throw new Exception("KeySpec must be an RSA public key spec.");
			}
			if (pk is RsaPrivateCrtKeySpec)
			{
				return new RsaPrivateCrtKeyImpl((RsaPrivateCrtKeySpec)pk);
			}
			return new RsaSimplePublicKeyImpl((RsaKeySpecBase)pk);
		}
		
		/// <summary>
		/// Holds the modulus, returned by GetKey, and the public exponent, returned by GetCore.
		/// </summary>
		private class RsaPublicKeyImpl : ICompositeSession, CryptoKey, IBufferProvider, IKeyProvider
		{
			private BigNumber modulus;
			private BigNumber publicExponent;
			internal RsaPublicKeyImpl(RsaPublicKeySpec rsaKey)
			{
				this.modulus = rsaKey.GetModulus();
				this.publicExponent = rsaKey.GetPublicExponent();
			}

			public BigNumber GetCore()
			{
				return this.publicExponent;
			}
			public BigNumber GetKey()
			{
				return this.modulus;
			}
			public byte[] GetBuffer()
			{
				byte[] algorithmBytes;
				byte[] keyBytes;

				BerCodec algorithmEncoder = new BerCodec();
				algorithmEncoder.WriteOid(KeyOids.RsaEncryptionOid);
				algorithmEncoder.WriteNull();
				algorithmBytes = algorithmEncoder.GetEncodedBytes();

				// The modulus, then the exponent, each with tag 2, form an inner sequence. That
				// encoding is prefixed with one zero byte and written with tag 3 beside the tag-48
				// algorithm block.
				BerCodec keyEncoder = new BerCodec();
				keyEncoder.WriteBytesWithLength(this.modulus.ToByteArray(), 2);
				keyEncoder.WriteBytesWithLength(this.publicExponent.ToByteArray(), 2);
				keyEncoder.MarkAsSequence();
				keyBytes = keyEncoder.GetEncodedBytes();

				byte[] bitString = new byte[keyBytes.Length + 1];
				Array.Copy(keyBytes, 0, bitString, 1, keyBytes.Length);
				bitString[0] = 0;

				BerCodec encoder = new BerCodec();
				encoder.WriteBytesWithLength(algorithmBytes, 48);
				encoder.WriteBytesWithLength(bitString, 3);
				encoder.MarkAsSequence();

				return encoder.GetEncodedBytes();
			}
			public override int GetHashCode()
			{
				return base.GetHashCode();
			}
			/// <summary>
			/// Matches any ICompositeSession with the same modulus and exponent by value.
			/// </summary>
			public override bool Equals(object other)
			{
				if (!(other is ICompositeSession))
				{
					return false;
				}
				ICompositeSession key = (ICompositeSession)other;
				return key.GetKey().Equals(this.modulus) && key.GetCore().Equals(this.publicExponent);
			}
		}
		
		/// <summary>
		/// Built from a spec carrying only two numbers: the modulus through GetKey, and the spec's
		/// GetPublicExponent value through GetProvider.
		/// </summary>
		private class RsaSimplePublicKeyImpl : IProviderHolder, AsymmetricKey, IBufferProvider, IKeyProvider
		{
			private BigNumber modulus;
			private BigNumber exponent;
			internal RsaSimplePublicKeyImpl(RsaKeySpecBase rsaKey)
			{
				this.modulus = rsaKey.GetModulus();
				this.exponent = rsaKey.GetPublicExponent();
			}
			public BigNumber GetProvider()
			{
				return this.exponent;
			}
			public BigNumber GetKey()
			{
				return this.modulus;
			}
			public byte[] GetBuffer()
			{
				return null;
			}
			public override int GetHashCode()
			{
				return base.GetHashCode();
			}
			public override bool Equals(object other)
			{
				if (!(other is IProviderHolder))
				{
					return false;
				}
				IProviderHolder key = (IProviderHolder)other;
				return key.GetKey().Equals(this.modulus) && key.GetProvider().Equals(this.exponent);
			}
		}

		private class RsaPrivateCrtKeyImpl : ICompositeProvider, IProviderHolder, AsymmetricKey, IBufferProvider, IKeyProvider
		{
			private BigNumber modulus;
			private BigNumber privateExponent;
			private BigNumber publicExponent;
			private BigNumber primeP;
			private BigNumber primeQ;
			private BigNumber primeExponentP;
			private BigNumber primeExponentQ;
			private BigNumber crtCoefficient;
			/// <summary>
			/// The spec's getter names cross over, so each field here still ends up with the value
			/// its name says. GetPublicExponent on the spec returns the privateExponent argument
			/// stored by RsaKeySpecBase. GetPrivateExponent returns the publicExponent argument
			/// stored by RsaPrivateCrtKeySpec.
			/// </summary>
			internal RsaPrivateCrtKeyImpl(RsaPrivateCrtKeySpec rsaKey)
			{
				modulus = rsaKey.GetModulus();
				privateExponent = rsaKey.GetPublicExponent();
				publicExponent = rsaKey.GetPrivateExponent();
				primeP = rsaKey.GetPrimeP();
				primeQ = rsaKey.GetPrimeQ();
				primeExponentP = rsaKey.GetPrimeExponentP();
				primeExponentQ = rsaKey.GetPrimeExponentQ();
				crtCoefficient = rsaKey.GetCrtCoefficient();
			}

			/// <summary>
			/// Getter map: GetKeyStore gives the public exponent, GetProvider the private exponent,
			/// GetCertStore and GetSigner the two primes, GetEncryptor and GetDecryptor their
			/// exponents, GetHasher the coefficient, and GetKey the modulus. Equals relies on this
			/// map.
			/// </summary>
			public BigNumber GetKeyStore()
			{
				return this.publicExponent;
			}
			public BigNumber GetCertStore()
			{
				return this.primeP;
			}
			public BigNumber GetSigner()
			{
				return this.primeQ;
			}
			public BigNumber GetEncryptor()
			{
				return this.primeExponentP;
			}
			public BigNumber GetDecryptor()
			{
				return this.primeExponentQ;
			}
			public BigNumber GetHasher()
			{
				return this.crtCoefficient;
			}
			public BigNumber GetProvider()
			{
				return this.privateExponent;
			}
			public BigNumber GetKey()
			{
				return this.modulus;
			}
			public byte[] GetBuffer()
			{
				byte[] algorithmBytes;
				byte[] keyBytes;
				
				BerCodec algorithmEncoder = new BerCodec();
				algorithmEncoder.WriteOid(KeyOids.RsaEncryptionOid);
				algorithmEncoder.WriteNull();
				algorithmBytes = algorithmEncoder.GetEncodedBytes();

				// Inner order, all with tag 2: 0, modulus, public exponent, private exponent, p,
				// q, both prime exponents, then the coefficient. The outer sequence holds 0, the
				// tag-48 algorithm block, and this encoding under tag 4.
				BerCodec keyEncoder = new BerCodec();
				keyEncoder.WriteIntegerValue(0);
				keyEncoder.WriteBytesWithLength(this.modulus.ToByteArray(), 2);
				keyEncoder.WriteBytesWithLength(this.publicExponent.ToByteArray(), 2);
				keyEncoder.WriteBytesWithLength(this.privateExponent.ToByteArray(), 2);
				keyEncoder.WriteBytesWithLength(this.primeP.ToByteArray(), 2);
				keyEncoder.WriteBytesWithLength(this.primeQ.ToByteArray(), 2);
				keyEncoder.WriteBytesWithLength(this.primeExponentP.ToByteArray(), 2);
				keyEncoder.WriteBytesWithLength(this.primeExponentQ.ToByteArray(), 2);
				keyEncoder.WriteBytesWithLength(this.crtCoefficient.ToByteArray(), 2);
				keyEncoder.MarkAsSequence();
				keyBytes = keyEncoder.GetEncodedBytes();

				BerCodec encoder = new BerCodec();
				encoder.WriteIntegerValue(0);
				encoder.WriteBytesWithLength(algorithmBytes, 48);
				encoder.WriteBytesWithLength(keyBytes, 4);
				encoder.MarkAsSequence();

				return encoder.GetEncodedBytes();
			}
			public override int GetHashCode()
			{
				return base.GetHashCode();
			}
			/// <summary>
			/// Matches any ICompositeProvider whose eight numbers all equal this key's by value.
			/// </summary>
			public override bool Equals(object other)
			{
				if (!(other is ICompositeProvider))
				{
					return false;
				}
				ICompositeProvider key = (ICompositeProvider)other;
				return key.GetKey().Equals(this.modulus) && key.GetKeyStore().Equals(this.publicExponent) && key.GetProvider().Equals(this.privateExponent) && key.GetCertStore().Equals(this.primeP) && key.GetSigner().Equals(this.primeQ) && key.GetEncryptor().Equals(this.primeExponentP) && key.GetDecryptor().Equals(this.primeExponentQ) && key.GetHasher().Equals(this.crtCoefficient);
			}
		}
	}
}
