using System;
using System.Collections;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Asn1Codec
{
	/// <summary>
	/// A certificate entry of a store: the decoded certificate, its encoding and, on demand, its
	/// public key.
	/// </summary>
	internal class BcfksEntry
	{
		internal CertificateBlob content;
		private KeyContainer key;

		internal BcfksEntry(CertificateBlob blob)
		{
			content = blob;
		}

		/// <summary>From an encoded certificate (DER, or a PEM CERTIFICATE block).</summary>
		internal BcfksEntry(byte[] data)
		{
			if (data != null && data.Length > 0 && data[0] != 0x30)
			{
				data = CodecUtilities.ExtractPemBlock(data, "CERTIFICATE");
			}
			content = new CertificateBlob();
			content.Decode(data);
		}

		internal CertificateBlob Content { get { return content; } }

		/// <summary>The certificate's subject public key.</summary>
		internal PublicKeyInfo2 SubjectPublicKeyInfo { get { return content.Certificate.TbsCertificate.SubjectPublicKeyInfo; } }

		/// <summary>A key container holding the certificate's public key.</summary>
		internal KeyContainer Key
		{
			get
			{
				if (key == null)
				{
					KeyContainer container = new KeyContainer();
					KeyFormatter.ImportPublicKey(container, SubjectPublicKeyInfo);
					key = container;
				}
				return key;
			}
		}

		public byte[] GetEncoded()
		{
			return content.GetBytes();
		}
	}

	/// <summary>
	/// A "SECURITY KEY" store: the table that names a PKCS#11 library, slot, token and key,
	/// packed into a PEM block encrypted under the PIN (PBKDF2 and AES-256-CBC), and read back
	/// with the same PIN. Key is a container with the table as attributes and the recorded
	/// public key; there is no certificate.
	/// </summary>
	internal class SecretKeyBag
	{
		private const string Label = "SECURITY KEY";
		private const int SaltLength = 16;
		private const int Iterations = 10000;
		internal Hashtable entries = new Hashtable();
		internal BcfksEntry Certificate;
		internal KeyContainer Key;

		/// <summary>Packs the table into the store text under the PIN.</summary>
		public string Pack(string pin)
		{
			MemoryStream plain = new MemoryStream();
			BinaryWriter writer = new BinaryWriter(plain, Encoding.UTF8);
			writer.Write(entries.Count);
			foreach (DictionaryEntry entry in entries)
			{
				writer.Write(Convert.ToString(entry.Key));
				object value = entry.Value;
				if (value is byte[])
				{
					writer.Write('b');
					writer.Write(((byte[])value).Length);
					writer.Write((byte[])value);
				}
				else if (value is int)
				{
					writer.Write('i');
					writer.Write((int)value);
				}
				else if (value is ulong)
				{
					writer.Write('u');
					writer.Write((ulong)value);
				}
				else if (value is long)
				{
					writer.Write('l');
					writer.Write((long)value);
				}
				else
				{
					writer.Write('s');
					writer.Write(value == null ? "" : Convert.ToString(value));
				}
			}
			writer.Flush();
			byte[] salt = CryptoHelper.GenerateRandomBytes(SaltLength);
			byte[] encrypted;
			using (SymmetricAlgorithm aes = CreateCipher(pin, salt))
			{
				encrypted = aes.CreateEncryptor().TransformFinalBlock(plain.ToArray(), 0, (int)plain.Length);
			}
			byte[] body = new byte[salt.Length + encrypted.Length];
			Array.Copy(salt, 0, body, 0, salt.Length);
			Array.Copy(encrypted, 0, body, salt.Length, encrypted.Length);
			return CodecUtilities.DecodeLatin1Bytes(CodecUtilities.EncodePemLabeled(body, Label));
		}

		/// <summary>Reads the store text with the PIN it was packed under.</summary>
		public void Unpack(string text, string password)
		{
			byte[] body = CodecUtilities.ExtractPemBlock(CodecUtilities.EncodeLatin1Bytes(text), Label);
			if (body == null || body.Length <= SaltLength)
			{
				throw new MailException(202, "Invalid security key store.");
			}
			byte[] salt = new byte[SaltLength];
			Array.Copy(body, 0, salt, 0, SaltLength);
			byte[] plain;
			try
			{
				using (SymmetricAlgorithm aes = CreateCipher(password, salt))
				{
					plain = aes.CreateDecryptor().TransformFinalBlock(body, SaltLength, body.Length - SaltLength);
				}
			}
			catch (CryptographicException)
			{
				throw new MailException(202, "Invalid security key store password.");
			}
			BinaryReader reader = new BinaryReader(new MemoryStream(plain), Encoding.UTF8);
			Hashtable table = new Hashtable();
			int count = reader.ReadInt32();
			for (int i = 0; i < count; i++)
			{
				string name = reader.ReadString();
				char type = reader.ReadChar();
				switch (type)
				{
					case 'b':
						table[name] = reader.ReadBytes(reader.ReadInt32());
						break;
					case 'i':
						table[name] = reader.ReadInt32();
						break;
					case 'u':
						table[name] = reader.ReadUInt64();
						break;
					case 'l':
						table[name] = reader.ReadInt64();
						break;
					default:
						table[name] = reader.ReadString();
						break;
				}
			}
			entries = table;
			KeyContainer container = new KeyContainer();
			string publicKey = table["PKCS11_PUBLIC_KEY_PEM"] as string;
			if (!CodecUtilities.IsNullOrEmpty(publicKey))
			{
				KeyFormatter.ImportPem2(container, publicKey);
			}
			container.Attributes = table;
			Key = container;
		}

		private static SymmetricAlgorithm CreateCipher(string pin, byte[] salt)
		{
			Rfc2898DeriveBytes deriver = new Rfc2898DeriveBytes(Encoding.UTF8.GetBytes(pin ?? ""), salt, Iterations);
			Aes aes = Aes.Create();
			aes.Mode = CipherMode.CBC;
			aes.Padding = PaddingMode.PKCS7;
			aes.Key = deriver.GetBytes(32);
			aes.IV = deriver.GetBytes(16);
			return aes;
		}
	}
}
