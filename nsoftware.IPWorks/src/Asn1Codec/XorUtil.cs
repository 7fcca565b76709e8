using System;
using System.Reflection;
using Org.BouncyCastle.Crypto.Engines;

namespace Asn1Codec
{
	/// <summary>
	/// The bcrypt hash step of OpenSSH's bcrypt_pbkdf: an expensive-key-schedule Blowfish keyed
	/// with the SHA-512 of the password and salted with the SHA-512 of the salt and counter, which
	/// encrypts "OxychromaticBlowfishSwatDynamite" 64 times. The Blowfish start tables are
	/// BouncyCastle's.
	/// </summary>
	internal static class XorUtil
	{
		private static readonly byte[] Magic = System.Text.Encoding.ASCII.GetBytes("OxychromaticBlowfishSwatDynamite");

		/// <summary>Writes bcrypt_hash(passwordHash, saltHash) into the 32-byte result.</summary>
		internal static void _N6c(byte[] passwordHash, byte[] saltHash, byte[] result)
		{
			uint[] p = Table("KP");
			uint[] s = new uint[1024];
			Array.Copy(Table("KS0"), 0, s, 0, 256);
			Array.Copy(Table("KS1"), 0, s, 256, 256);
			Array.Copy(Table("KS2"), 0, s, 512, 256);
			Array.Copy(Table("KS3"), 0, s, 768, 256);

			ExpandState(p, s, saltHash, passwordHash);
			for (int i = 0; i < 64; i++)
			{
				ExpandState(p, s, null, saltHash);
				ExpandState(p, s, null, passwordHash);
			}

			uint[] data = new uint[8];
			int position = 0;
			for (int i = 0; i < 8; i++)
			{
				data[i] = StreamToWord(Magic, ref position);
			}
			for (int round = 0; round < 64; round++)
			{
				for (int i = 0; i < 8; i += 2)
				{
					Encipher(p, s, ref data[i], ref data[i + 1]);
				}
			}
			for (int i = 0; i < 8 && 4 * i + 3 < result.Length; i++)
			{
				result[4 * i + 3] = (byte)(data[i] >> 24);
				result[4 * i + 2] = (byte)(data[i] >> 16);
				result[4 * i + 1] = (byte)(data[i] >> 8);
				result[4 * i] = (byte)data[i];
			}
		}

		private static uint[] Table(string name)
		{
			FieldInfo field = typeof(BlowfishEngine).GetField(name, BindingFlags.NonPublic | BindingFlags.Static);
			return (uint[])((uint[])field.GetValue(null)).Clone();
		}

		/// <summary>Blowfish_expandstate (with data) or Blowfish_expand0state (data null).</summary>
		private static void ExpandState(uint[] p, uint[] s, byte[] data, byte[] key)
		{
			int position = 0;
			for (int i = 0; i < 18; i++)
			{
				p[i] ^= StreamToWord(key, ref position);
			}
			uint left = 0;
			uint right = 0;
			position = 0;
			for (int i = 0; i < 18; i += 2)
			{
				if (data != null)
				{
					left ^= StreamToWord(data, ref position);
					right ^= StreamToWord(data, ref position);
				}
				Encipher(p, s, ref left, ref right);
				p[i] = left;
				p[i + 1] = right;
			}
			for (int i = 0; i < 1024; i += 2)
			{
				if (data != null)
				{
					left ^= StreamToWord(data, ref position);
					right ^= StreamToWord(data, ref position);
				}
				Encipher(p, s, ref left, ref right);
				s[i] = left;
				s[i + 1] = right;
			}
		}

		private static uint StreamToWord(byte[] data, ref int position)
		{
			uint word = 0;
			for (int i = 0; i < 4; i++)
			{
				if (position >= data.Length)
				{
					position = 0;
				}
				word = (word << 8) | data[position++];
			}
			return word;
		}

		private static uint F(uint[] s, uint x)
		{
			return ((s[x >> 24] + s[0x100 + ((x >> 16) & 0xFF)]) ^ s[0x200 + ((x >> 8) & 0xFF)]) + s[0x300 + (x & 0xFF)];
		}

		private static void Encipher(uint[] p, uint[] s, ref uint xl, ref uint xr)
		{
			uint left = xl ^ p[0];
			uint right = xr;
			for (int i = 1; i <= 16; i += 2)
			{
				right ^= F(s, left) ^ p[i];
				left ^= F(s, right) ^ p[i + 1];
			}
			xl = right ^ p[17];
			xr = left;
		}
	}
}
