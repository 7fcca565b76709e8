namespace Asn1Codec
{
	/// <summary>
	/// WinZip AES sizes for an encryption strength: 1 is AES-128, 2 AES-192, 3 AES-256. The salt
	/// is half the key length; keys come from PBKDF2-HMAC-SHA1 with 1000 iterations.
	/// </summary>
	internal class KeyDerivationSettings
	{
		public const int Iterations = 1000;
		public const int VerifierLength = 2;

		public KeyDerivationSettings(int strength)
		{
			if (strength < 1 || strength > 3)
			{
				throw new MailException(199, "Invalid AES encryption strength " + strength + ".");
			}
			Strength = strength;
			KeyLength = 8 + 8 * strength;
			SaltLength = KeyLength / 2;
		}

		public int Strength { get; private set; }

		public int KeyLength { get; private set; }

		public int SaltLength { get; private set; }
	}
}
