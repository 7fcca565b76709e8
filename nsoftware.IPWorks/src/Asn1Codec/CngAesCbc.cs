/*
 * Defines AES fixed to CBC mode with no padding, 128-bit blocks and keys of 128, 192 or 256 bits,
 * defaulting to 256. Encryptors and decryptors are CipherTransform instances built from the given
 * key and IV plus this object's settings. GenerateIV and GenerateKey draw BlockSize/8 and
 * KeySize/8 random bytes: 16 and 32 at the defaults.
 */
using System.Security.Cryptography;

namespace Asn1Codec
{
	internal class CngAesCbc : SymmetricAlgorithmBase
	{
		public CngAesCbc()
		{
			base.LegalKeySizesValue = new KeySizes[1]
			{
				new KeySizes(128, 256, 64)
			};
			base.LegalBlockSizesValue = new KeySizes[1]
			{
				new KeySizes(128, 128, 0)
			};
			base.BlockSizeValue = 128;
			FeedbackSizeValue = 128;
			KeySizeValue = 256;
			ModeValue = CipherMode.CBC;
			PaddingValue = PaddingMode.None;
		}

		public override ICryptoTransform CreateDecryptor(byte[] rgbKey, byte[] rgbIV)
		{
			return new CipherTransform(rgbKey, rgbIV, false, ModeValue, PaddingValue, FeedbackSize);
		}

		public override ICryptoTransform CreateEncryptor(byte[] rgbKey, byte[] rgbIV)
		{
			return new CipherTransform(rgbKey, rgbIV, true, ModeValue, PaddingValue, FeedbackSize);
		}

		public override void GenerateIV()
		{
			SetIV(CryptoHelper.GenerateRandomBytes(base.BlockSize / 8));
		}

		public override void GenerateKey()
		{
			SetKey(CryptoHelper.GenerateRandomBytes(base.KeySize / 8));
		}
	}
}
