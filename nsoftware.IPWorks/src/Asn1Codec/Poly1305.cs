using Org.BouncyCastle.Crypto.Parameters;

namespace Asn1Codec
{
	/// <summary>
	/// The Poly1305 one-time authenticator of ChaCha20-Poly1305 (RFC 8439): a 32-byte key (r then
	/// s) and a 16-byte tag. The arithmetic is handed on to BouncyCastle.
	/// </summary>
	internal class Poly1305
	{
		private readonly Org.BouncyCastle.Crypto.Macs.Poly1305 mac = new Org.BouncyCastle.Crypto.Macs.Poly1305();
		private byte[] tag = new byte[16];
		private bool keyed;

		public void SetKey(byte[] key)
		{
			mac.Init(new KeyParameter(key));
			keyed = true;
		}

		public void Update(byte[] data, int offset, int count)
		{
			if (!keyed)
			{
				throw new InvalidPaddingException("Poly1305 key not set.");
			}
			mac.BlockUpdate(data, offset, count);
		}

		/// <summary>Computes the tag of everything given since the key was set.</summary>
		public void Finish()
		{
			if (!keyed)
			{
				throw new InvalidPaddingException("Poly1305 key not set.");
			}
			tag = new byte[16];
			mac.DoFinal(tag, 0);
		}

		public byte[] GetTag()
		{
			return tag;
		}

		/// <summary>Drops the data given so far; the key stays.</summary>
		public void Reset()
		{
			if (keyed)
			{
				mac.Reset();
			}
			tag = new byte[16];
		}

		/// <summary>Drops the key, the data and the tag.</summary>
		public void Clear()
		{
			Reset();
			keyed = false;
		}
	}
}
