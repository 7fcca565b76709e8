using System.Security.Cryptography;
using Support;

namespace Asn1Codec
{
	/// <summary>
	/// Reads a WinZip AES entry: the salt and password verifier first, then the data decrypted in
	/// counter mode while HMAC-SHA1 runs over the ciphertext, then the 10-byte auth code, which
	/// must match. length is the size of the whole encrypted entry.
	/// </summary>
	internal class AesDecryptStream : StreamAdapter
	{
		private const int AuthCodeLength = 10;
		private readonly StreamAdapter source;
		private readonly AesCtrTransform ctr;
		private readonly KeyedHashAlgorithm hmac;
		private long remaining;
		private readonly byte[] block = new byte[16];
		private int blockCount;
		private int blockPos;
		private bool finished;

		public AesDecryptStream(StreamAdapter source, byte[] password, int strength, long length, AesExtraData keys)
		{
			this.source = source;
			KeyDerivationSettings settings = new KeyDerivationSettings(strength);
			byte[] salt = ReadExactly(settings.SaltLength);
			byte[] verifier = ReadExactly(KeyDerivationSettings.VerifierLength);
			keys.DeriveKeys(password, settings, salt);
			byte[] expected = keys.GetPasswordVerifier();
			if (expected[0] != verifier[0] || expected[1] != verifier[1])
			{
				throw new MailException(105, "The password supplied is incorrect.");
			}
			ctr = new AesCtrTransform(keys.GetEncryptionKey());
			hmac = CryptoHelper.CreateKeyedHashAlgorithm("hmacsha1");
			CryptoHelper.SetKeyedHashKey(hmac, keys.GetAuthenticationKey());
			hmac.Initialize();
			remaining = length - settings.SaltLength - KeyDerivationSettings.VerifierLength - AuthCodeLength;
			if (remaining < 0)
			{
				throw new MailException(101, "The AES entry is too short.");
			}
		}

		private byte[] ReadExactly(int count)
		{
			byte[] data = new byte[count];
			int total = 0;
			while (total < count)
			{
				int read = source.Read(data, total, count - total);
				if (read <= 0)
				{
					throw new MailException(101, "The AES entry is truncated.");
				}
				total += read;
			}
			return data;
		}

		public override int Available()
		{
			return (int) System.Math.Min(int.MaxValue, remaining + blockCount - blockPos);
		}

		public override int ReadByte()
		{
			byte[] single = new byte[1];
			return Read(single, 0, 1) > 0 ? single[0] : -1;
		}

		public override int Read(byte[] buffer, int offset, int count)
		{
			int total = 0;
			while (total < count)
			{
				if (blockPos == blockCount)
				{
					if (remaining == 0)
					{
						Finish();
						break;
					}
					blockCount = (int) System.Math.Min(16, remaining);
					byte[] cipherText = ReadExactly(blockCount);
					hmac.TransformBlock(cipherText, 0, blockCount, cipherText, 0);
					System.Array.Copy(cipherText, block, blockCount);
					ctr.Transform(block, 0, blockCount);
					remaining -= blockCount;
					blockPos = 0;
				}
				int n = System.Math.Min(count - total, blockCount - blockPos);
				System.Array.Copy(block, blockPos, buffer, offset + total, n);
				blockPos += n;
				total += n;
			}
			return total > 0 || count == 0 ? total : -1;
		}

		private void Finish()
		{
			if (finished)
			{
				return;
			}
			finished = true;
			byte[] stored = ReadExactly(AuthCodeLength);
			hmac.TransformFinalBlock(EmptyBytes.Value, 0, 0);
			byte[] computed = CryptoHelper.GetHashValue(hmac);
			for (int i = 0; i < AuthCodeLength; i++)
			{
				if (stored[i] != computed[i])
				{
					throw new MailException(127, "The AES authentication code is incorrect.");
				}
			}
		}

		public override void Close()
		{
			source.Close();
		}
	}
}
