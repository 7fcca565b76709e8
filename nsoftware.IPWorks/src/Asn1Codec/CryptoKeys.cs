namespace Asn1Codec
{
	/// <summary>
	/// The three keys of traditional PKWARE zip encryption, set up from the password. The key
	/// stream byte comes from key 2; the keys move on with each plain byte.
	/// </summary>
	internal class CryptoKeys
	{
		private uint key0 = 0x12345678;
		private uint key1 = 0x23456789;
		private uint key2 = 0x34567890;

		public CryptoKeys(byte[] password)
		{
			for (int i = 0; i < password.Length; i++)
			{
				UpdateKeys(password[i]);
			}
		}

		public byte NextKeyByte()
		{
			uint temp = (key2 | 2) & 0xffff;
			return (byte) ((temp * (temp ^ 1)) >> 8);
		}

		public void UpdateKeys(byte plain)
		{
			key0 = ByteBuffer2.UpdateCrc(key0, plain);
			key1 = key1 + (key0 & 0xff);
			key1 = key1 * 134775813 + 1;
			key2 = ByteBuffer2.UpdateCrc(key2, (byte) (key1 >> 24));
		}
	}
}
