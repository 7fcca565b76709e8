using System.Security.Cryptography;

namespace Asn1Codec
{
	/// <summary>
	/// Random number generator backed by the platform's cryptographic generator.
	/// </summary>
	internal class NativeRandomGenerator : RandomNumberGenerator
	{
		private readonly RandomNumberGenerator generator = RandomNumberGenerator.Create();

		public override void GetBytes(byte[] data)
		{
			generator.GetBytes(data);
		}

		public override void GetNonZeroBytes(byte[] data)
		{
			generator.GetNonZeroBytes(data);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				generator.Dispose();
			}
			base.Dispose(disposing);
		}
	}
}
