using System;
using System.IO;
using System.Security.Cryptography;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Modes;
using Org.BouncyCastle.Crypto.Parameters;

namespace Asn1Codec
{
	/// <summary>
	/// AES: the block modes through the platform AES, and authenticated encryption in CCM mode
	/// (as BCFKS stores use it) through BouncyCastle.
	/// </summary>
	internal class ManagedAesCipher : AuthenticatedCipherBase
	{
		public ManagedAesCipher()
		{
			LegalBlockSizesValue = new KeySizes[] { new KeySizes(128, 128, 0) };
			LegalKeySizesValue = new KeySizes[] { new KeySizes(128, 256, 64) };
			tagSizes = new KeySizes[] { new KeySizes(32, 128, 16) };
			BlockSizeValue = 128;
			KeySizeValue = 256;
			FeedbackSizeValue = 128;
			ModeValue = CipherMode.CBC;
			PaddingValue = PaddingMode.PKCS7;
		}

		public override ICryptoTransform CreateEncryptor(byte[] key, byte[] iv)
		{
			using (Aes aes = CreatePlatformAes())
			{
				return aes.CreateEncryptor(key, iv);
			}
		}

		public override ICryptoTransform CreateDecryptor(byte[] key, byte[] iv)
		{
			using (Aes aes = CreatePlatformAes())
			{
				return aes.CreateDecryptor(key, iv);
			}
		}

		public override void GenerateKey()
		{
			SetKey(CryptoHelper.GenerateRandomBytes(KeySizeValue / 8));
		}

		public override void GenerateIV()
		{
			SetIV(CryptoHelper.GenerateRandomBytes(BlockSizeValue / 8));
		}

		public override IBlockTransform CreateEncryptor(byte[] key, byte[] nonce, byte[] authData)
		{
			return new AeadTransform(CreateCcm(true, key, nonce, authData), null);
		}

		public override IBlockTransform CreateDecryptor(byte[] key, byte[] nonce, byte[] authData, byte[] tag)
		{
			return new AeadTransform(CreateCcm(false, key, nonce, authData), tag);
		}

		private IAeadCipher CreateCcm(bool encrypt, byte[] key, byte[] nonce, byte[] authData)
		{
			IAeadCipher cipher = new CcmBlockCipher(new AesEngine());
			cipher.Init(encrypt, new AeadParameters(new KeyParameter(key), tagSizeBits, nonce, authData));
			return cipher;
		}

		private Aes CreatePlatformAes()
		{
			Aes aes = Aes.Create();
			aes.Mode = ModeValue;
			aes.Padding = PaddingValue;
			return aes;
		}
	}

	/// <summary>
	/// An AEAD operation as a transform: input is collected and processed at the end; a decryptor
	/// checks the tag given to it, which follows the ciphertext.
	/// </summary>
	internal class AeadTransform : IBlockTransform
	{
		private readonly IAeadCipher cipher;
		private readonly byte[] tag;
		private readonly MemoryStream input = new MemoryStream();

		internal AeadTransform(IAeadCipher cipher, byte[] tag)
		{
			this.cipher = cipher;
			this.tag = tag;
		}

		public int InputBlockSize { get { return 1; } }
		public int OutputBlockSize { get { return 1; } }
		public bool CanTransformMultipleBlocks { get { return true; } }
		public bool CanReuseTransform { get { return false; } }

		public int TransformBlock(byte[] inputBuffer, int inputOffset, int inputCount, byte[] outputBuffer, int outputOffset)
		{
			input.Write(inputBuffer, inputOffset, inputCount);
			return 0;
		}

		public byte[] TransformFinalBlock(byte[] inputBuffer, int inputOffset, int inputCount)
		{
			input.Write(inputBuffer, inputOffset, inputCount);
			return Finish();
		}

		public void Update(byte[] data)
		{
			input.Write(data, 0, data.Length);
		}

		public byte[] Finish()
		{
			if (tag != null)
			{
				input.Write(tag, 0, tag.Length);
			}
			byte[] data = input.ToArray();
			input.SetLength(0);
			byte[] output = new byte[cipher.GetOutputSize(data.Length)];
			try
			{
				int length = cipher.ProcessBytes(data, 0, data.Length, output, 0);
				length += cipher.DoFinal(output, length);
				if (length != output.Length)
				{
					Array.Resize(ref output, length);
				}
			}
			catch (InvalidCipherTextException ex)
			{
				throw new CryptographicException("The authentication tag does not match.", ex);
			}
			return output;
		}

		public void Dispose()
		{
			input.Dispose();
		}
	}
}
