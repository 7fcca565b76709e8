using System.Security.Cryptography;

namespace Asn1Codec
{
	/// <summary>
	/// The WinZip AES keys of an archive: the salt, the encryption and authentication keys and
	/// the two-byte password verifier, derived from the password with PBKDF2. When keys are
	/// reused, they are derived once and kept for every later entry of the same strength;
	/// otherwise each entry gets a new random salt. PresetVerifier, when set, is the salt to use
	/// instead of a random one.
	/// </summary>
	internal class AesExtraData
	{
		public byte[] PresetVerifier;
		private bool reuseKeys;
		private byte[] salt;
		private byte[] encryptionKey;
		private byte[] authenticationKey;
		private byte[] passwordVerifier;
		private byte[] keyPassword;

		public void SetGenerateKeys(bool value)
		{
			reuseKeys = value;
		}

		public void DeriveKeys(byte[] password, KeyDerivationSettings settings)
		{
			if (reuseKeys && salt != null && salt.Length == settings.SaltLength && SamePassword(password))
			{
				return;
			}
			byte[] newSalt;
			if (PresetVerifier != null && PresetVerifier.Length > 0)
			{
				newSalt = new byte[settings.SaltLength];
				System.Array.Copy(PresetVerifier, newSalt, System.Math.Min(PresetVerifier.Length, newSalt.Length));
			}
			else
			{
				newSalt = new byte[settings.SaltLength];
				using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
				{
					rng.GetBytes(newSalt);
				}
			}
			DeriveKeys(password, settings, newSalt);
		}

		/// <summary>
		/// Derives the keys for a salt read from an entry; the keys of the last call are kept when
		/// the salt and password are the same.
		/// </summary>
		public void DeriveKeys(byte[] password, KeyDerivationSettings settings, byte[] entrySalt)
		{
			if (salt != null && encryptionKey != null && encryptionKey.Length == settings.KeyLength && SamePassword(password) && Same(salt, entrySalt))
			{
				return;
			}
			byte[] material;
			using (Rfc2898DeriveBytes deriver = new Rfc2898DeriveBytes(password, entrySalt, KeyDerivationSettings.Iterations))
			{
				material = deriver.GetBytes(2 * settings.KeyLength + KeyDerivationSettings.VerifierLength);
			}
			salt = (byte[]) entrySalt.Clone();
			encryptionKey = new byte[settings.KeyLength];
			authenticationKey = new byte[settings.KeyLength];
			passwordVerifier = new byte[KeyDerivationSettings.VerifierLength];
			System.Array.Copy(material, 0, encryptionKey, 0, settings.KeyLength);
			System.Array.Copy(material, settings.KeyLength, authenticationKey, 0, settings.KeyLength);
			System.Array.Copy(material, 2 * settings.KeyLength, passwordVerifier, 0, KeyDerivationSettings.VerifierLength);
			keyPassword = (byte[]) password.Clone();
		}

		private bool SamePassword(byte[] password)
		{
			return keyPassword != null && Same(keyPassword, password);
		}

		private static bool Same(byte[] a, byte[] b)
		{
			if (a.Length != b.Length)
			{
				return false;
			}
			for (int i = 0; i < a.Length; i++)
			{
				if (a[i] != b[i])
				{
					return false;
				}
			}
			return true;
		}

		public byte[] GetSalt()
		{
			return salt;
		}

		public byte[] GetEncryptionKey()
		{
			return encryptionKey;
		}

		public byte[] GetAuthenticationKey()
		{
			return authenticationKey;
		}

		public byte[] GetPasswordVerifier()
		{
			return passwordVerifier;
		}
	}
}
