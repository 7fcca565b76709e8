using System;
using System.Security.Cryptography;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Digests;

namespace Asn1Codec
{
	/// <summary>MD5, handing on to the platform implementation.</summary>
	internal class Md5Hash : HashAlgorithm
	{
		private MD5 md5 = MD5.Create();

		public Md5Hash()
		{
			HashSizeValue = 128;
		}

		public override void Initialize()
		{
			md5.Initialize();
		}

		protected override void HashCore(byte[] array, int ibStart, int cbSize)
		{
			md5.TransformBlock(array, ibStart, cbSize, null, 0);
		}

		protected override byte[] HashFinal()
		{
			md5.TransformFinalBlock(new byte[0], 0, 0);
			byte[] result = md5.Hash;
			md5.Initialize();
			return result;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				md5.Dispose();
			}
			base.Dispose(disposing);
		}
	}

	/// <summary>The MD5 and SHA-1 digests of the same data, joined (36 bytes), as TLS 1.0/1.1 signs.</summary>
	internal class Md5Sha1Hash : HashAlgorithm
	{
		private MD5 md5 = MD5.Create();
		private SHA1 sha1 = SHA1.Create();

		public Md5Sha1Hash()
		{
			HashSizeValue = 288;
		}

		public override void Initialize()
		{
			md5.Initialize();
			sha1.Initialize();
		}

		protected override void HashCore(byte[] array, int ibStart, int cbSize)
		{
			md5.TransformBlock(array, ibStart, cbSize, null, 0);
			sha1.TransformBlock(array, ibStart, cbSize, null, 0);
		}

		protected override byte[] HashFinal()
		{
			md5.TransformFinalBlock(new byte[0], 0, 0);
			sha1.TransformFinalBlock(new byte[0], 0, 0);
			byte[] result = new byte[36];
			Array.Copy(md5.Hash, 0, result, 0, 16);
			Array.Copy(sha1.Hash, 0, result, 16, 20);
			Initialize();
			return result;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				md5.Dispose();
				sha1.Dispose();
			}
			base.Dispose(disposing);
		}
	}

	/// <summary>A hash algorithm over a BouncyCastle digest.</summary>
	internal abstract class DigestHashAlgorithm : HashAlgorithm
	{
		protected IDigest digest;

		protected DigestHashAlgorithm(IDigest digest)
		{
			this.digest = digest;
			HashSizeValue = digest.GetDigestSize() * 8;
		}

		public override void Initialize()
		{
			digest.Reset();
		}

		protected override void HashCore(byte[] array, int ibStart, int cbSize)
		{
			digest.BlockUpdate(array, ibStart, cbSize);
		}

		protected override byte[] HashFinal()
		{
			byte[] result = new byte[digest.GetDigestSize()];
			digest.DoFinal(result, 0);
			return result;
		}
	}

	/// <summary>MD2 (RFC 1319).</summary>
	internal class Md2Hash : DigestHashAlgorithm
	{
		public Md2Hash() : base(new MD2Digest())
		{
		}
	}

	/// <summary>RIPEMD-160.</summary>
	internal class Ripemd160Hash : DigestHashAlgorithm
	{
		public Ripemd160Hash() : base(new RipeMD160Digest())
		{
		}
	}

	/// <summary>BLAKE2b with an output of 1 to 64 bytes (64 unless set by SetDigestSize).</summary>
	internal class Blake2b : DigestHashAlgorithm
	{
		public Blake2b() : base(new Blake2bDigest(512))
		{
		}

		/// <summary>Sets the digest length in bytes; the state starts anew.</summary>
		public void SetDigestSize(int size)
		{
			if (size < 1 || size > 64)
			{
				throw new InvalidPaddingException("Invalid BLAKE2b digest size.");
			}
			digest = new Blake2bDigest(size * 8);
			HashSizeValue = size * 8;
		}
	}
}
