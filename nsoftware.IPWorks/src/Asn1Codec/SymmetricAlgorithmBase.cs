using System;
using System.Security.Cryptography;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Parameters;

namespace Asn1Codec
{
	/// <summary>
	/// Base of the managed ciphers: Key and IV go through SetKey/SetIV, which the ciphers override
	/// to check or copy the values.
	/// </summary>
	internal abstract class SymmetricAlgorithmBase : SymmetricAlgorithm
	{
		public override byte[] Key
		{
			get { return GetKey(); }
			set { SetKey(value); }
		}

		public override byte[] IV
		{
			get { return GetIV(); }
			set { SetIV(value); }
		}

		public virtual void SetKey(byte[] key)
		{
			if (key == null)
			{
				throw new ArgumentNullException("key");
			}
			KeyValue = (byte[])key.Clone();
			KeySizeValue = key.Length * 8;
		}

		public virtual byte[] GetKey()
		{
			if (KeyValue == null)
			{
				GenerateKey();
			}
			return (byte[])KeyValue.Clone();
		}

		public virtual void SetIV(byte[] iv)
		{
			if (iv == null)
			{
				throw new ArgumentNullException("iv");
			}
			IVValue = (byte[])iv.Clone();
		}

		public virtual byte[] GetIV()
		{
			if (IVValue == null)
			{
				GenerateIV();
			}
			return (byte[])IVValue.Clone();
		}
	}

	/// <summary>
	/// Base of the authenticated (AEAD) ciphers: a tag size in bits and transforms made from a
	/// key, a nonce, associated data and, for decryption, the expected tag.
	/// </summary>
	internal abstract class AuthenticatedCipherBase : SymmetricAlgorithmBase
	{
		protected KeySizes[] tagSizes = new KeySizes[] { new KeySizes(32, 128, 8) };
		protected int tagSizeBits = 128;

		public int GetTagSize()
		{
			return tagSizeBits;
		}

		public void SetTagSize(int bits)
		{
			CheckTagSize(bits);
		}

		protected void CheckTagSize(int bits)
		{
			foreach (KeySizes sizes in tagSizes)
			{
				if (bits >= sizes.MinSize && bits <= sizes.MaxSize && (sizes.SkipSize == 0 ? bits == sizes.MinSize : (bits - sizes.MinSize) % sizes.SkipSize == 0))
				{
					tagSizeBits = bits;
					return;
				}
			}
			throw new InvalidPaddingException("Invalid tag size.");
		}

		public abstract IBlockTransform CreateEncryptor(byte[] key, byte[] nonce, byte[] authData);

		public abstract IBlockTransform CreateDecryptor(byte[] key, byte[] nonce, byte[] authData, byte[] tag);

		public ICryptoTransform CreateAeadDecryptor(byte[] key, byte[] nonce, byte[] authData, byte[] tag)
		{
			return CreateDecryptor(key, nonce, authData, tag);
		}
	}

	/// <summary>
	/// The DES block function for the DES transforms. The schedule array made by MakeSchedule carries the
	/// eight key bytes (in its first two words); the rounds are done by BouncyCastle's DesEngine.
	/// </summary>
	internal static class DesCore
	{
		internal static void MakeSchedule(byte[] key, int offset, uint[] schedule)
		{
			for (int i = 0; i < 2; i++)
			{
				schedule[i] = (uint)(key[offset + 4 * i] << 24 | key[offset + 4 * i + 1] << 16 | key[offset + 4 * i + 2] << 8 | key[offset + 4 * i + 3]);
			}
		}

		/// <summary>Encrypts one 8-byte block in place.</summary>
		internal static void EncryptBlock(byte[] block, uint[] schedule)
		{
			Process(true, block, schedule);
		}

		/// <summary>Decrypts one 8-byte block in place.</summary>
		internal static void DecryptBlock(byte[] block, uint[] schedule)
		{
			Process(false, block, schedule);
		}

		private static void Process(bool encrypt, byte[] block, uint[] schedule)
		{
			byte[] key = new byte[8];
			for (int i = 0; i < 2; i++)
			{
				key[4 * i] = (byte)(schedule[i] >> 24);
				key[4 * i + 1] = (byte)(schedule[i] >> 16);
				key[4 * i + 2] = (byte)(schedule[i] >> 8);
				key[4 * i + 3] = (byte)schedule[i];
			}
			DesEngine engine = new DesEngine();
			engine.Init(encrypt, new KeyParameter(key));
			engine.ProcessBlock(block, 0, block, 0);
		}
	}

	/// <summary>RC2 in CBC mode through the platform RC2; KeySize is also the effective key size.</summary>
	internal class Rc2Algorithm
	{
		internal int KeySize = 128;
		internal PaddingMode Padding = PaddingMode.PKCS7;

		public ICryptoTransform CreateEncryptor(byte[] key, byte[] iv)
		{
			using (RC2 rc2 = Create(key))
			{
				return rc2.CreateEncryptor(key, iv);
			}
		}

		public ICryptoTransform CreateDecryptor(byte[] key, byte[] iv)
		{
			using (RC2 rc2 = Create(key))
			{
				return rc2.CreateDecryptor(key, iv);
			}
		}

		private RC2 Create(byte[] key)
		{
			RC2 rc2 = RC2.Create();
			rc2.Mode = CipherMode.CBC;
			rc2.Padding = Padding;
			rc2.KeySize = key.Length * 8;
			if (KeySize != rc2.EffectiveKeySize)
			{
				rc2.EffectiveKeySize = KeySize;
			}
			return rc2;
		}
	}
}
