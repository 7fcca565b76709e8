/*
 * Overrides Random so that every value comes from a NativeRandomGenerator through
 * CryptoHelper.FillRandomRangeFrom; Next and NextDouble share one four-byte scratch array.
 */
using System;
using System.Security.Cryptography;

namespace Asn1Codec
{
	internal class CryptoRandom : Random
	{
		private RandomNumberGenerator generator = new NativeRandomGenerator();
		private byte[] scratch = new byte[4];

		public override int Next()
		{
			NextBytes(scratch);
			return (int)(BitConverter.ToUInt32(scratch, 0) % int.MaxValue);
		}

		public override int Next(int maxValue)
		{
			if (maxValue < 0)
			{
				throw new ArgumentOutOfRangeException("maxValue");
			}
			return Next(0, maxValue);
		}

		public override int Next(int minValue, int maxValue)
		{
			if (minValue > maxValue)
			{
				throw new ArgumentOutOfRangeException("minValue is greater than maxValue.");
			}
			// Scales a draw into the range, subtracts 0.5, rounds and clamps. For 0 and 10, a draw
			// of 0.55 gives 5.5 − 0.5 = 5, and a draw of 0 gives −0.5, rounded to −1 and clamped
			// to 0.
			return (int)Math.Min(Math.Max(Math.Round((double)(minValue + NextDouble() * (double)(maxValue - minValue)) - 0.5, 0, MidpointRounding.AwayFromZero), (double)minValue), (double)maxValue);
		}

		public override void NextBytes(byte[] buffer)
		{
			if (buffer == null)
			{
				throw new ArgumentOutOfRangeException("buffer");
			}
			CryptoHelper.FillRandomRangeFrom(generator, buffer, 0, buffer.Length);
		}

		public override double NextDouble()
		{
			NextBytes(scratch);
			// Dividing by 2^32 maps the 32-bit value into [0, 1).
			return BitConverter.ToUInt32(scratch, 0) / 4.294967296E+09;
		}
	}
}
