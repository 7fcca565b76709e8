using System.Security.Cryptography;

namespace Asn1Codec
{
	/// <summary>
	/// AES in the counter mode of WinZip AES: a 16-byte little-endian counter starting at 1,
	/// encrypted with the key and XORed over the data, one counter per 16-byte block. The same
	/// call encrypts and decrypts. Every call but the last must cover whole blocks.
	/// </summary>
	internal class AesCtrTransform
	{
		private readonly ICryptoTransform cipher;
		private readonly byte[] counter = new byte[16];
		private readonly byte[] keyStream = new byte[16];

		public AesCtrTransform(byte[] key)
		{
			using (Aes aes = Aes.Create())
			{
				aes.Mode = CipherMode.ECB;
				aes.Padding = PaddingMode.None;
				aes.Key = key;
				cipher = aes.CreateEncryptor();
			}
		}

		public void Transform(byte[] data)
		{
			Transform(data, 0, data.Length);
		}

		public void Transform(byte[] data, int offset, int count)
		{
			for (int pos = 0; pos < count; pos += 16)
			{
				for (int i = 0; i < 16 && ++counter[i] == 0; i++)
				{
				}
				cipher.TransformBlock(counter, 0, 16, keyStream, 0);
				int n = count - pos < 16 ? count - pos : 16;
				for (int i = 0; i < n; i++)
				{
					data[offset + pos + i] ^= keyStream[i];
				}
			}
		}
	}
}
