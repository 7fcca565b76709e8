/*
 * Provides DES as a symmetric algorithm with a fixed 64-bit key and block, default CBC mode and no
 * padding. Encryptors and decryptors are built only while EmptyBytes.AllowDeprecatedCiphers is
 * true, and each gets the mode, padding and feedback size current at that moment. Each transform
 * expands the key once into a 32-entry schedule through DesCore and then runs single blocks, with
 * chaining left to its base class. Every key passes through SetKey, which rejects any key whose
 * first eight bytes equal an entry of either key table.
 */
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security;

namespace Asn1Codec
{
	internal class DesCipher : SymmetricAlgorithmBase
	{
		/// <summary>
		/// Multiplying by 8 gives 64 bits, the only size used for key, block and feedback.
		/// </summary>
		protected const int ByteLength = 8;
		public DesCipher()
		{
			// A KeySizes with equal minimum and maximum and a skip of zero allows exactly one
			// size, 64 bits.
			LegalKeySizesValue = new KeySizes[1];
			LegalKeySizesValue[0] = new KeySizes(ByteLength * 8, ByteLength * 8, 0x0); 
			LegalBlockSizesValue = new KeySizes[1];
			LegalBlockSizesValue[0] = new KeySizes(ByteLength * 8, ByteLength * 8, 0x0);
			BlockSizeValue = ByteLength * 8;
			FeedbackSizeValue = ByteLength * 8;
			KeySizeValue = ByteLength * 8;
			ModeValue = CipherMode.CBC;
			PaddingValue = PaddingMode.None;
		}
		public override System.Security.Cryptography.ICryptoTransform CreateDecryptor(byte[] key, byte[] iv)
		{
			// The flag is read on every call, so it can be changed between creating transforms.
			if (!EmptyBytes.AllowDeprecatedCiphers)
			{
				throw new InvalidPaddingException("DES is deprecated.");
			}
			// The chaining state starts from iv, while the key goes only into the schedule built
			// by the transform.
			return new DesDecryptor(key, iv, ModeValue, PaddingValue, FeedbackSizeValue);
		}
		public override System.Security.Cryptography.ICryptoTransform CreateEncryptor(byte[] key, byte[] iv)
		{
			if (!EmptyBytes.AllowDeprecatedCiphers)
			{
				throw new InvalidPaddingException("DES is deprecated.");
			}
			return new DesEncryptor2(key, iv, ModeValue, PaddingValue, FeedbackSizeValue);
		}
		public override void GenerateKey()
		{
			// The length comes from KeySizeValue, here 64 / 8 = 8 bytes, and the key passes
			// through SetKey, so a random key equal to a table entry throws.
			SetKey(CryptoHelper.GenerateRandomBytes(KeySizeValue / 8));
		}
		public override void GenerateIV()
		{
			SetIV(CryptoHelper.GenerateRandomBytes(BlockSizeValue / 8));
		}


		public override void SetKey(byte[] key)
		{
			// The check runs before base.SetKey, so a rejected key never replaces the stored one.
			ValidateKey(key, 0);
			base.SetKey(key);
		}

		protected static void ValidateKey(byte[] key, int offset)
		{
			// A key shorter than eight bytes makes the byte comparison index past its end.
			if (IsWeakKeyAt(key, 0) || IsSemiWeakKeyAt(key, 0))
			{
				throw new InvalidPaddingException("Invalid key: too weak.");
			}
		}

		public static bool IsSemiWeakKey(byte[] key)
		{
			return IsSemiWeakKeyAt(key, 0);
		}
	
		public static bool IsSemiWeakKeyAt(byte[] key, int offset)
		{
			int  i = 0;
			int  j = 0;
			// The inner loop stops at the first differing byte, so j reaches 8 only when all eight
			// bytes match the row.
			for (; i < SemiWeakKeys.Length; i++)
			{
				for (j = 0; j < 8; j++)
				{
					if (SemiWeakKeys[i][j] != key[j + offset])
						break;
				}
				// For example, a key equal to the second row matches on i = 1 and returns true at
				// once.
				if (j == 8)
					return true;
			}
			return false;
		}



		public static bool IsWeakKey(byte[] key)
		{
			return IsWeakKeyAt(key, 0);
		}



		public static bool IsWeakKeyAt(byte[] key, int offset)
		{
			int  i = 0;
			int  j = 0;
			// Uses the same row-by-row matching as IsSemiWeakKeyAt, against the other table.
			for (; i < WeakKeys.Length; i++)
			{
				for (j = 0; j < 8; j++)
				{
					if (WeakKeys[i][j] != key[j + offset])
						break;
				}
				if (j == 8)
					return true;
			}
			return false;
		}
		private static byte[][] WeakKeys = new byte[][] {
			new byte[] {0x01, 0x01, 0x01, 0x01, 0x01, 0x01, 0x01, 0x01}, new byte[] {0xFE, 0xFE, 0xFE, 0xFE,
			0xFE, 0xFE, 0xFE, 0xFE}, new byte[] {0x1F, 0x1F, 0x1F, 0x1F, 0x0E, 0x0E, 0x0E, 0x0E}, new byte[] {0xE0, 0xE0, 0xE0,
			0xE0, 0xF1, 0xF1, 0xF1, 0xF1}};
		private static byte[][] SemiWeakKeys = new byte[][] {new byte[] {0x01, 0xFE, 0x01, 0xFE, 0x01, 0xFE, 0x01, 0xFE}, new byte[]{
			0xFE, 0x01, 0xFE, 0x01, 0xFE, 0x01, 0xFE, 0x01}, new byte[] {0x1F, 0xE0, 0x1F, 0xE0, 0x0E, 0xF1, 0x0E, 0xF1}, new byte[]{
			0xE0, 0x1F, 0xE0, 0x1F, 0xF1, 0x0E, 0xF1, 0x0E}, new byte[] {0x01, 0xE0, 0x01, 0xE0, 0x01, 0xF1, 0x01, 0xF1}, new byte[]{
			0xE0, 0x01, 0xE0, 0x01, 0xF1, 0x01, 0xF1, 0x01}, new byte[] {0x1F, 0xFE, 0x1F, 0xFE, 0x0E, 0xFE, 0x0E, 0xFE}, new byte[]{
			0xFE, 0x1F, 0xFE, 0x1F, 0xFE, 0x0E, 0xFE, 0x0E}, new byte[] {0x01, 0x1F, 0x01, 0x1F, 0x01, 0x0E, 0x01, 0x0E}, new byte[]{
			0x1F, 0x01, 0x1F, 0x01, 0x0E, 0x01, 0x0E, 0x01}, new byte[] {
			0xE0, 0xFE, 0xE0, 0xFE, 0xF1, 0xFE, 0xF1, 0xFE}, new byte[] {0xFE, 0xE0, 0xFE, 0xE0, 0xFE, 0xF1, 0xFE, 0xF1}
		};
	}
	internal class DesEncryptor2 : BlockModeEncryptBase
	{
		private uint[] keySchedule;

		internal DesEncryptor2(byte[] key, byte[] iv, CipherMode mode, PaddingMode padding, int feedbackSize) : base(iv, 8, 8, mode, padding, feedbackSize)
		{
			// The schedule is sized at 32 entries to hold the expanded key that DesCore.MakeSchedule
			// writes into it.
			keySchedule = new uint[32];
			DesCore.MakeSchedule(key, 0, keySchedule);
			ReuseAllowed = true;
			MultiBlockAllowed = true;
		}

		/// <summary>
		/// The block is transformed in place, and the base class applies the mode before and after.
		/// </summary>
		protected override void TransformBuffer()
		{
			DesCore.EncryptBlock(WorkBlock, keySchedule);
		}
	}

	internal class DesDecryptor : ModeTransformBase
	{

		private uint[] keySchedule;


		internal DesDecryptor(byte[] key, byte[] iv, CipherMode mode, PaddingMode padding, int feedbackSize) : base(iv, 8, 8, mode, padding, feedbackSize)
		{
			keySchedule = new uint[32];
			DesCore.MakeSchedule(key, 0, keySchedule);
			ReuseAllowed = true;
			MultiBlockAllowed = true;
		}

		protected override void EncryptBlock()
		{
			// CFB and OFB build their keystream by encrypting the feedback block in both
			// directions, so decryption in these modes uses the forward cipher and the other modes
			// use the inverse.
			if (Mode == CipherMode.CFB || Mode == CipherMode.OFB)
			{
				DesCore.EncryptBlock(WorkBlock, keySchedule);
			}
			else
			{
				DesCore.DecryptBlock(WorkBlock, keySchedule);
			}
		}

	}
}
