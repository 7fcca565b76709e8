using System;
using System.Security.Cryptography;
using System.Text;

namespace Asn1Codec
{
	/// <summary>Hash algorithms by name for the key derivers ("SHA1", "SHA-256", "md5", ...).</summary>
	internal static class DeriverHashes
	{
		internal static HashAlgorithm Create(string name)
		{
			string key = (name ?? "").Replace("-", "").Replace("_", "").ToUpperInvariant();
			switch (key)
			{
				case "MD5":
					return new Md5Hash();
				case "MD2":
					return new Md2Hash();
				case "SHA1":
				case "SHA":
					return SHA1.Create();
				case "SHA256":
					return SHA256.Create();
				case "SHA384":
					return SHA384.Create();
				case "SHA512":
					return SHA512.Create();
				case "RIPEMD160":
					return new Ripemd160Hash();
				default:
					return CryptoHelper.CreateHashAlgorithm(name);
			}
		}

		internal static int BlockSize(string name)
		{
			string key = (name ?? "").Replace("-", "").Replace("_", "").ToUpperInvariant();
			return key == "SHA384" || key == "SHA512" ? 128 : (key == "MD2" ? 16 : 64);
		}
	}

	/// <summary>
	/// The PKCS#12 password-based derivation (RFC 7292, appendix B.2): key, IV or MAC key
	/// material from a password, a salt and an iteration count.
	/// </summary>
	internal class PasswordKeyDeriver
	{
		private byte[] salt = new byte[0];
		private byte[] password = new byte[2];
		private string hashName = "SHA1";

		public void SetSalt(byte[] value)
		{
			salt = value ?? new byte[0];
		}

		public void SetHashName(string value)
		{
			DeriverHashes.Create(value).Dispose();
			hashName = value;
		}

		/// <summary>The password as a BMPString with a two-byte zero terminator.</summary>
		public void SetPassword(string value)
		{
			if (value == null)
			{
				password = new byte[0];
				return;
			}
			byte[] text = Encoding.BigEndianUnicode.GetBytes(value);
			password = new byte[text.Length + 2];
			Array.Copy(text, 0, password, 0, text.Length);
		}

		public byte[] DeriveKey(int iterations, int length)
		{
			return Derive(1, iterations, length);
		}

		public byte[] DeriveIv(int iterations, int length)
		{
			return Derive(2, iterations, length);
		}

		public byte[] DeriveMac(int iterations, int length)
		{
			return Derive(3, iterations, length);
		}

		private byte[] Derive(byte id, int iterations, int length)
		{
			int v = DeriverHashes.BlockSize(hashName);
			using (HashAlgorithm hash = DeriverHashes.Create(hashName))
			{
				int u = hash.HashSize / 8;
				byte[] d = new byte[v];
				for (int i = 0; i < v; i++)
				{
					d[i] = id;
				}
				byte[] s = Stretch(salt, v);
				byte[] p = Stretch(password, v);
				byte[] input = new byte[s.Length + p.Length];
				Array.Copy(s, 0, input, 0, s.Length);
				Array.Copy(p, 0, input, s.Length, p.Length);

				byte[] result = new byte[length];
				byte[] b = new byte[v];
				for (int offset = 0; offset < length; offset += u)
				{
					hash.Initialize();
					hash.TransformBlock(d, 0, d.Length, null, 0);
					hash.TransformFinalBlock(input, 0, input.Length);
					byte[] a = hash.Hash;
					for (int j = 1; j < iterations; j++)
					{
						a = hash.ComputeHash(a);
					}
					Array.Copy(a, 0, result, offset, Math.Min(u, length - offset));
					for (int j = 0; j < v; j++)
					{
						b[j] = a[j % a.Length];
					}
					// I_j = (I_j + B + 1) mod 2^(8v) for each v-byte block of I.
					for (int block = 0; block < input.Length / v; block++)
					{
						int carry = 1;
						for (int k = v - 1; k >= 0; k--)
						{
							int sum = (input[block * v + k] & 0xFF) + (b[k] & 0xFF) + carry;
							input[block * v + k] = (byte)sum;
							carry = sum >> 8;
						}
					}
				}
				return result;
			}
		}

		private static byte[] Stretch(byte[] value, int v)
		{
			if (value.Length == 0)
			{
				return new byte[0];
			}
			byte[] result = new byte[v * ((value.Length + v - 1) / v)];
			for (int i = 0; i < result.Length; i++)
			{
				result[i] = value[i % value.Length];
			}
			return result;
		}
	}

	/// <summary>MGF1 (RFC 8017, B.2.1): a mask of any length from a seed and a counter.</summary>
	internal class CounterHashDeriver
	{
		private string hashName = "SHA1";

		public void SetHashName(string value)
		{
			DeriverHashes.Create(value).Dispose();
			hashName = value;
		}

		public byte[] Transform(byte[] seed, int length)
		{
			byte[] mask = new byte[length];
			using (HashAlgorithm hash = DeriverHashes.Create(hashName))
			{
				byte[] counter = new byte[4];
				int offset = 0;
				for (uint i = 0; offset < length; i++)
				{
					counter[0] = (byte)(i >> 24);
					counter[1] = (byte)(i >> 16);
					counter[2] = (byte)(i >> 8);
					counter[3] = (byte)i;
					hash.Initialize();
					hash.TransformBlock(seed, 0, seed.Length, null, 0);
					hash.TransformFinalBlock(counter, 0, 4);
					byte[] block = hash.Hash;
					int count = Math.Min(block.Length, length - offset);
					Array.Copy(block, 0, mask, offset, count);
					offset += count;
				}
			}
			return mask;
		}
	}

	/// <summary>
	/// The older PEM key derivation (as OpenSSL's EVP_BytesToKey): D_i = hash^count(D_(i-1) ||
	/// password || salt), joined until the key and then the IV are filled.
	/// </summary>
	internal class HmacComputer
	{
		private string hashName = "MD5";
		private byte[] password = new byte[0];
		private byte[] data = new byte[0];

		public void SetHashName(string value)
		{
			DeriverHashes.Create(value).Dispose();
			hashName = value;
		}

		public void SetKey(string value)
		{
			password = Encoding.UTF8.GetBytes(value ?? "");
		}

		public void SetKey(byte[] value)
		{
			password = value ?? new byte[0];
		}

		public void SetData(byte[] value)
		{
			data = value ?? new byte[0];
		}

		/// <summary>
		/// Fills key and then iv (when given) with derived bytes. With zeroIv the IV is not
		/// derived and is left as zeros.
		/// </summary>
		public void ComputeAndSplit(int iterations, byte[] key, byte[] iv, bool zeroIv)
		{
			int keyLength = key == null ? 0 : key.Length;
			int ivLength = iv == null || zeroIv ? 0 : iv.Length;
			byte[] output = new byte[keyLength + ivLength];
			using (HashAlgorithm hash = DeriverHashes.Create(hashName))
			{
				byte[] previous = new byte[0];
				int offset = 0;
				while (offset < output.Length)
				{
					hash.Initialize();
					hash.TransformBlock(previous, 0, previous.Length, null, 0);
					hash.TransformBlock(password, 0, password.Length, null, 0);
					hash.TransformFinalBlock(data, 0, data.Length);
					byte[] block = hash.Hash;
					for (int i = 1; i < iterations; i++)
					{
						block = hash.ComputeHash(block);
					}
					int count = Math.Min(block.Length, output.Length - offset);
					Array.Copy(block, 0, output, offset, count);
					offset += count;
					previous = block;
				}
			}
			if (keyLength > 0)
			{
				Array.Copy(output, 0, key, 0, keyLength);
			}
			if (ivLength > 0)
			{
				Array.Copy(output, keyLength, iv, 0, ivLength);
			}
			else if (iv != null && zeroIv)
			{
				Array.Clear(iv, 0, iv.Length);
			}
		}
	}
}
