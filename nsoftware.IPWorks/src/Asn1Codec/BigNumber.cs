using System;
using BcBigInteger = Org.BouncyCastle.Math.BigInteger;

namespace Asn1Codec
{
	/// <summary>
	/// Arbitrary-precision signed integer with the Java-style API the key code calls; the
	/// arithmetic is handed on to BouncyCastle's BigInteger.
	/// </summary>
	internal class BigNumber
	{
		private BcBigInteger value;

		public static readonly BigNumber Zero = new BigNumber(BcBigInteger.Zero);
		public static readonly BigNumber Unity = new BigNumber(BcBigInteger.One);
		public static readonly BigNumber One = Unity;

		private BigNumber(BcBigInteger value)
		{
			this.value = value;
		}

		/// <summary>Two's-complement big-endian bytes.</summary>
		public BigNumber(byte[] bytes)
		{
			this.value = new BcBigInteger(bytes);
		}

		/// <summary>Sign and big-endian magnitude.</summary>
		public BigNumber(int sign, byte[] magnitude)
		{
			this.value = new BcBigInteger(sign, magnitude);
		}

		public BigNumber(string text)
		{
			this.value = new BcBigInteger(text);
		}

		/// <summary>A uniformly random value in [0, 2^bits).</summary>
		public BigNumber(int bits, Random random)
		{
			this.value = new BcBigInteger(bits, random);
		}

		/// <summary>A probable prime of exactly bits bits.</summary>
		public BigNumber(int bits, int certainty, Random random)
		{
			this.value = new BcBigInteger(bits, certainty, random);
		}

		public static BigNumber ValueOf(long value)
		{
			return new BigNumber(BcBigInteger.ValueOf(value));
		}

		/// <summary>Magnitude as 32-bit words, most significant first.</summary>
		public int[] MagnitudeWords
		{
			get
			{
				byte[] magnitude = value.Abs().ToByteArrayUnsigned();
				int count = (magnitude.Length + 3) / 4;
				int[] words = new int[count];
				for (int i = 0; i < magnitude.Length; i++)
				{
					int fromEnd = magnitude.Length - 1 - i;
					words[count - 1 - fromEnd / 4] |= magnitude[i] << (8 * (fromEnd % 4));
				}
				return words;
			}
			set
			{
				byte[] magnitude = new byte[value.Length * 4];
				for (int i = 0; i < value.Length; i++)
				{
					magnitude[4 * i] = (byte)(value[i] >> 24);
					magnitude[4 * i + 1] = (byte)(value[i] >> 16);
					magnitude[4 * i + 2] = (byte)(value[i] >> 8);
					magnitude[4 * i + 3] = (byte)value[i];
				}
				BcBigInteger result = new BcBigInteger(1, magnitude);
				this.value = this.value.SignValue < 0 ? result.Negate() : result;
			}
		}

		/// <summary>The sign: -1, 0 or 1; setting a negative sign negates the magnitude.</summary>
		public int Sign
		{
			get { return value.SignValue; }
			set
			{
				BcBigInteger magnitude = this.value.Abs();
				this.value = value < 0 ? magnitude.Negate() : magnitude;
			}
		}

		public BigNumber Add(BigNumber other) { return new BigNumber(value.Add(other.value)); }
		public BigNumber Subtract(BigNumber other) { return new BigNumber(value.Subtract(other.value)); }
		public BigNumber Multiply(BigNumber other) { return new BigNumber(value.Multiply(other.value)); }
		public BigNumber Divide(BigNumber other) { return new BigNumber(value.Divide(other.value)); }
		public BigNumber Mod(BigNumber modulus) { return new BigNumber(value.Mod(modulus.value)); }
		public BigNumber ModInverse(BigNumber modulus) { return new BigNumber(value.ModInverse(modulus.value)); }
		public BigNumber ModPow(BigNumber exponent, BigNumber modulus) { return new BigNumber(value.ModPow(exponent.value, modulus.value)); }
		public BigNumber Pow(int exponent) { return new BigNumber(value.Pow(exponent)); }
		public BigNumber ShiftLeft(int bits) { return new BigNumber(value.ShiftLeft(bits)); }
		public BigNumber Gcd(BigNumber other) { return new BigNumber(value.Gcd(other.value)); }
		public bool IsProbablePrime(int certainty) { return value.IsProbablePrime(certainty); }
		public bool TestBit(int bit) { return value.TestBit(bit); }
		public int CompareTo(BigNumber other) { return value.CompareTo(other.value); }
		public int BitLength() { return value.BitLength; }
		public int IntValue() { return value.IntValue; }
		public int Signum() { return value.SignValue; }

		/// <summary>Two's-complement big-endian bytes, with a leading zero when the top bit is set.</summary>
		public byte[] ToByteArray() { return value.ToByteArray(); }
		/// <summary>Magnitude bytes without a sign byte.</summary>
		public byte[] ToUnsignedBytes() { return value.ToByteArrayUnsigned(); }

		public string ToString(int radix) { return value.ToString(radix); }
		public override string ToString() { return value.ToString(); }

		public override bool Equals(object other)
		{
			BigNumber number = other as BigNumber;
			return number != null && value.Equals(number.value);
		}

		public override int GetHashCode()
		{
			return value.GetHashCode();
		}
	}
}
