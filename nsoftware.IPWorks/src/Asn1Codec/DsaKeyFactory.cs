/*
 * Turns DSA key specs into key objects that compare by value and encode themselves with BerCodec.
 * Each generate method checks the spec's runtime type, throws on a mismatch, and copies the spec's
 * values into a private key class. Both key classes keep p, q and g together in one DsaParameters
 * object. GetBuffer builds its output inside out: the three parameters, then the algorithm OID
 * with them, then the key value, then one outer sequence.
 */
using System;

namespace Asn1Codec
{
	internal class DsaKeyFactory : KeyFactory
	{
		internal DsaKeyFactory()
			: base(null)
		{
		}
		internal DsaKeyFactory(string algorithmName)
			: base(algorithmName)
		{
		}

		/// <summary>
		/// Any other spec type, including null, fails the is test and throws.
		/// </summary>
		public override CryptoKey GeneratePublic(IKeySpec pk)
		{
			if (!(pk is DsaPublicKeySpec))
			{
				throw new Exception("KeySpec must be a DSA public key spec.");
			}
			return new DsaPublicKeyImpl((DsaPublicKeySpec)pk);
		}
		public override AsymmetricKey GeneratePrivate(IKeySpec pk)
		{
			if (!(pk is DsaPrivateKeySpec))
			{
				throw new Exception("KeySpec must be a DSA public key spec.");
			}
			return new DsaPrivateKeyImpl((DsaPrivateKeySpec)pk);
		}

		/// <summary>
		/// Holds p, q and g and returns them through GetPrimary, GetSecondary and GetFallback in
		/// that order; every encoding and comparison below reads them through these getters.
		/// </summary>
		private class DsaParameters : IProviderSource
		{
			private BigNumber p;
			private BigNumber q;
			private BigNumber g;
			internal DsaParameters(BigNumber p, BigNumber q, BigNumber g)
			{
				this.p = p;
				this.q = q;
				this.g = g;
			}
			public BigNumber GetPrimary()
			{
				return this.p;
			}
			public BigNumber GetSecondary()
			{
				return this.q;
			}
			public BigNumber GetFallback()
			{
				return this.g;
			}
		}
		private class DsaPublicKeyImpl : IExtendedProviderHost, IProviderHost, CryptoKey, IBufferProvider
		{
			private BigNumber y;
			private IProviderSource parameters;
			internal DsaPublicKeyImpl(DsaPublicKeySpec spec)
			{
				this.y = spec.GetY();
				this.parameters = new DsaParameters(spec.GetP(), spec.GetQ(), spec.GetG());
			}

			public BigNumber GetMainProvider()
			{
				return this.y;
			}
			public IProviderSource GetProviders()
			{
				return this.parameters;
			}
			public byte[] GetBuffer()
			{
				byte[] parameterBytes;
				byte[] algorithmBytes;

				BerCodec parameterEncoder = new BerCodec();
				// Writes p, q and g with tag 2 in that order; the whole run is then wrapped with
				// tag 48 after the DSA OID.
				parameterEncoder.WriteBytesWithLength(this.parameters.GetPrimary().ToByteArray(), 2);
				parameterEncoder.WriteBytesWithLength(this.parameters.GetSecondary().ToByteArray(), 2);
				parameterEncoder.WriteBytesWithLength(this.parameters.GetFallback().ToByteArray(), 2);
				parameterBytes = parameterEncoder.GetEncodedBytes();

				BerCodec algorithmEncoder = new BerCodec();
				algorithmEncoder.WriteOid(KeyOids.DsaOid);
				algorithmEncoder.WriteBytesWithLength(parameterBytes, 48);
				algorithmBytes = algorithmEncoder.GetEncodedBytes();

				BerCodec keyEncoder = new BerCodec();
				keyEncoder.WriteBytesWithLength(this.y.ToByteArray(), 2);
				byte[] keyBytes = keyEncoder.GetEncodedBytes();
				
				// bitString holds the encoded y after one leading byte, which is zero because new
				// arrays start zeroed; the outer encoder writes it with tag 3.
				byte[] bitString = new byte[keyBytes.Length + 1];
				Array.Copy(keyBytes, 0, bitString, 1, keyBytes.Length);
				keyBytes[0] = 0;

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
			/// Accepts any IExtendedProviderHost, not only this class, and compares p, q, g and y
			/// by value through the other key's getters.
			/// </summary>
			public override bool Equals(object other)
			{
				if (!(other is IExtendedProviderHost))
				{
					return false;
				}
				IExtendedProviderHost key = (IExtendedProviderHost)other;
				IProviderSource otherParameters = key.GetProviders();
				return otherParameters.GetPrimary().Equals(this.parameters.GetPrimary()) && otherParameters.GetSecondary().Equals(this.parameters.GetSecondary()) && otherParameters.GetFallback().Equals(this.parameters.GetFallback()) && key.GetMainProvider().Equals(this.y);
			}
		}

		private class DsaPrivateKeyImpl : IProviderAggregate, IProviderHost, AsymmetricKey, IBufferProvider
		{
			private BigNumber x;
			private IProviderSource parameters;
			internal DsaPrivateKeyImpl(DsaPrivateKeySpec spec)
			{
				this.x = spec.GetX();
				this.parameters = new DsaParameters(spec.GetP(), spec.GetQ(), spec.GetG());
			}

			public BigNumber GetHandle()
			{
				return this.x;
			}
			public IProviderSource GetProviders()
			{
				return this.parameters;
			}
			public byte[] GetBuffer()
			{
				byte[] parameterBytes;
				byte[] algorithmBytes;

				BerCodec parameterEncoder = new BerCodec();
				parameterEncoder.WriteBytesWithLength(this.parameters.GetPrimary().ToByteArray(), 2);
				parameterEncoder.WriteBytesWithLength(this.parameters.GetSecondary().ToByteArray(), 2);
				parameterEncoder.WriteBytesWithLength(this.parameters.GetFallback().ToByteArray(), 2);
				parameterBytes = parameterEncoder.GetEncodedBytes();

				BerCodec algorithmEncoder = new BerCodec();
				algorithmEncoder.WriteOid(KeyOids.DsaOid);
				algorithmEncoder.WriteBytesWithLength(parameterBytes, 48);
				algorithmBytes = algorithmEncoder.GetEncodedBytes();

				BerCodec keyEncoder = new BerCodec();
				keyEncoder.WriteBytesWithLength(this.x.ToByteArray(), 2);
				byte[] keyBytes = keyEncoder.GetEncodedBytes();
				
				// The private form is a sequence of the integer 0, the algorithm block under tag
				// 48, and the tag-2 encoding of x wrapped again under tag 4.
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
			/// Matches any IProviderAggregate whose p, q, g and GetHandle value equal this key's.
			/// </summary>
			public override bool Equals(object other)
			{
				if (!(other is IProviderAggregate))
				{
					return (false);
				}
				IProviderAggregate key = (IProviderAggregate)other;
				IProviderSource otherParameters = key.GetProviders();
				return otherParameters.GetPrimary().Equals(this.parameters.GetPrimary()) && otherParameters.GetSecondary().Equals(this.parameters.GetSecondary()) && otherParameters.GetFallback().Equals(this.parameters.GetFallback()) && key.GetHandle().Equals(this.x);
			}
		}
	}
}
