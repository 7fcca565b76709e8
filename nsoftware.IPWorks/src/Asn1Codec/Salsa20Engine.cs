using System;
using Org.BouncyCastle.Crypto.Parameters;

namespace Asn1Codec
{
	/// <summary>
	/// The Salsa20 keystream for Salsa20Cipher's transforms, through BouncyCastle: variant 2 is
	/// XSalsa20 (24-byte nonce), any other variant Salsa20 (8-byte nonce). Each 64-byte block is
	/// XORed with the next keystream block; position is the block counter to start from.
	/// </summary>
	internal class Salsa20Engine
	{
		private Org.BouncyCastle.Crypto.Engines.Salsa20Engine engine;

		public void Initialize(byte[] key, byte[] iv, ulong position, int rounds, int variant)
		{
			int nonceLength = variant == 2 ? 24 : 8;
			if (iv == null || iv.Length < nonceLength)
			{
				throw new InvalidPaddingException("The IV must be at least " + nonceLength + " bytes.");
			}
			byte[] nonce = new byte[nonceLength];
			Array.Copy(iv, 0, nonce, 0, nonceLength);
			engine = variant == 2 ? new Org.BouncyCastle.Crypto.Engines.XSalsa20Engine() : new Org.BouncyCastle.Crypto.Engines.Salsa20Engine(rounds);
			engine.Init(true, new ParametersWithIV(new KeyParameter(key), nonce));
			byte[] skip = new byte[64];
			for (ulong i = 0; i < position; i++)
			{
				engine.ProcessBytes(skip, 0, skip.Length, skip, 0);
			}
		}

		public void Transform(byte[] block)
		{
			engine.ProcessBytes(block, 0, block.Length, block, 0);
		}
	}
}
