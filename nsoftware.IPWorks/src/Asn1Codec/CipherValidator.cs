using System;
using System.Security.Cryptography;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Modes;
using Org.BouncyCastle.Crypto.Parameters;

namespace Asn1Codec
{
	/// <summary>
	/// A TLS cipher suite: its table entry (key exchange, bulk cipher, MAC and PRF hash, sizes)
	/// and, per connection direction, the record protection state. Transform sets the bulk key and
	/// IV, Update the MAC key, SetInput the implicit IV (nonce salt); Encrypt and Decrypt protect
	/// one record, using the nonce and additional data of SetAeadParameters for AEAD suites.
	/// The static members hold the suite table, the suite choice and the TLS 1.3 HKDF steps.
	/// </summary>
	internal class CipherValidator
	{
		// Key exchange kinds.
		internal const int KxNone = 0;
		internal const int KxRsa = 1;
		internal const int KxRsaExport = 2;
		internal const int KxDheDss = 7;
		internal const int KxDheRsa = 8;
		internal const int KxDhAnon = 9;
		internal const int KxEcdheEcdsa = 11;
		internal const int KxEcdheRsa = 12;
		internal const int KxEcdhEcdsa = 13;
		internal const int KxEcdhRsa = 14;
		internal const int KxEcdhAnon = 15;

		internal static readonly byte[] Md5Pad1 = Fill(48, 0x36);
		internal static readonly byte[] Md5Pad2 = Fill(48, 0x5C);
		internal static readonly byte[] ShaPad1 = Fill(40, 0x36);
		internal static readonly byte[] ShaPad2 = Fill(40, 0x5C);

		private sealed class Suite
		{
			internal int Id;
			internal string Name;
			internal int KeyExchange;
			internal string Cipher;   // AES, 3DES, DES, AESGCM, CHACHA20, NULL
			internal int KeyLength;   // bytes
			internal int IvLength;    // block size, implicit IV (TLS 1.2 AEAD: 4, TLS 1.3: 12), 0 for stream
			internal string MacHash;  // record MAC hash (MD5, SHA1, SHA256, SHA384); null for AEAD
			internal string PrfHash;  // SHA256 or SHA384
			internal bool Tls12Only;
			internal bool Tls13;
			internal bool Weak;
			internal int ExportKeyLength;
		}

		private static readonly Suite[] Suites = new Suite[]
		{
			S(0x1301, "TLS_AES_128_GCM_SHA256", KxNone, "AESGCM", 16, 12, null, "SHA256", true, true),
			S(0x1302, "TLS_AES_256_GCM_SHA384", KxNone, "AESGCM", 32, 12, null, "SHA384", true, true),
			S(0x1303, "TLS_CHACHA20_POLY1305_SHA256", KxNone, "CHACHA20", 32, 12, null, "SHA256", true, true),
			S(0xC02B, "TLS_ECDHE_ECDSA_WITH_AES_128_GCM_SHA256", KxEcdheEcdsa, "AESGCM", 16, 4, null, "SHA256", true, false),
			S(0xC02C, "TLS_ECDHE_ECDSA_WITH_AES_256_GCM_SHA384", KxEcdheEcdsa, "AESGCM", 32, 4, null, "SHA384", true, false),
			S(0xC02F, "TLS_ECDHE_RSA_WITH_AES_128_GCM_SHA256", KxEcdheRsa, "AESGCM", 16, 4, null, "SHA256", true, false),
			S(0xC030, "TLS_ECDHE_RSA_WITH_AES_256_GCM_SHA384", KxEcdheRsa, "AESGCM", 32, 4, null, "SHA384", true, false),
			S(0x009E, "TLS_DHE_RSA_WITH_AES_128_GCM_SHA256", KxDheRsa, "AESGCM", 16, 4, null, "SHA256", true, false),
			S(0x009F, "TLS_DHE_RSA_WITH_AES_256_GCM_SHA384", KxDheRsa, "AESGCM", 32, 4, null, "SHA384", true, false),
			S(0x009C, "TLS_RSA_WITH_AES_128_GCM_SHA256", KxRsa, "AESGCM", 16, 4, null, "SHA256", true, false),
			S(0x009D, "TLS_RSA_WITH_AES_256_GCM_SHA384", KxRsa, "AESGCM", 32, 4, null, "SHA384", true, false),
			S(0xC023, "TLS_ECDHE_ECDSA_WITH_AES_128_CBC_SHA256", KxEcdheEcdsa, "AES", 16, 16, "SHA256", "SHA256", true, false),
			S(0xC024, "TLS_ECDHE_ECDSA_WITH_AES_256_CBC_SHA384", KxEcdheEcdsa, "AES", 32, 16, "SHA384", "SHA384", true, false),
			S(0xC027, "TLS_ECDHE_RSA_WITH_AES_128_CBC_SHA256", KxEcdheRsa, "AES", 16, 16, "SHA256", "SHA256", true, false),
			S(0xC028, "TLS_ECDHE_RSA_WITH_AES_256_CBC_SHA384", KxEcdheRsa, "AES", 32, 16, "SHA384", "SHA384", true, false),
			S(0xC009, "TLS_ECDHE_ECDSA_WITH_AES_128_CBC_SHA", KxEcdheEcdsa, "AES", 16, 16, "SHA1", "SHA256", false, false),
			S(0xC00A, "TLS_ECDHE_ECDSA_WITH_AES_256_CBC_SHA", KxEcdheEcdsa, "AES", 32, 16, "SHA1", "SHA256", false, false),
			S(0xC013, "TLS_ECDHE_RSA_WITH_AES_128_CBC_SHA", KxEcdheRsa, "AES", 16, 16, "SHA1", "SHA256", false, false),
			S(0xC014, "TLS_ECDHE_RSA_WITH_AES_256_CBC_SHA", KxEcdheRsa, "AES", 32, 16, "SHA1", "SHA256", false, false),
			S(0x0067, "TLS_DHE_RSA_WITH_AES_128_CBC_SHA256", KxDheRsa, "AES", 16, 16, "SHA256", "SHA256", true, false),
			S(0x006B, "TLS_DHE_RSA_WITH_AES_256_CBC_SHA256", KxDheRsa, "AES", 32, 16, "SHA256", "SHA256", true, false),
			S(0x0033, "TLS_DHE_RSA_WITH_AES_128_CBC_SHA", KxDheRsa, "AES", 16, 16, "SHA1", "SHA256", false, false),
			S(0x0039, "TLS_DHE_RSA_WITH_AES_256_CBC_SHA", KxDheRsa, "AES", 32, 16, "SHA1", "SHA256", false, false),
			S(0x0032, "TLS_DHE_DSS_WITH_AES_128_CBC_SHA", KxDheDss, "AES", 16, 16, "SHA1", "SHA256", false, false),
			S(0x0038, "TLS_DHE_DSS_WITH_AES_256_CBC_SHA", KxDheDss, "AES", 32, 16, "SHA1", "SHA256", false, false),
			S(0x003C, "TLS_RSA_WITH_AES_128_CBC_SHA256", KxRsa, "AES", 16, 16, "SHA256", "SHA256", true, false),
			S(0x003D, "TLS_RSA_WITH_AES_256_CBC_SHA256", KxRsa, "AES", 32, 16, "SHA256", "SHA256", true, false),
			S(0x002F, "TLS_RSA_WITH_AES_128_CBC_SHA", KxRsa, "AES", 16, 16, "SHA1", "SHA256", false, false),
			S(0x0035, "TLS_RSA_WITH_AES_256_CBC_SHA", KxRsa, "AES", 32, 16, "SHA1", "SHA256", false, false),
			S(0xC004, "TLS_ECDH_ECDSA_WITH_AES_128_CBC_SHA", KxEcdhEcdsa, "AES", 16, 16, "SHA1", "SHA256", false, false),
			S(0xC005, "TLS_ECDH_ECDSA_WITH_AES_256_CBC_SHA", KxEcdhEcdsa, "AES", 32, 16, "SHA1", "SHA256", false, false),
			S(0xC00E, "TLS_ECDH_RSA_WITH_AES_128_CBC_SHA", KxEcdhRsa, "AES", 16, 16, "SHA1", "SHA256", false, false),
			S(0xC00F, "TLS_ECDH_RSA_WITH_AES_256_CBC_SHA", KxEcdhRsa, "AES", 32, 16, "SHA1", "SHA256", false, false),
			S(0xC012, "TLS_ECDHE_RSA_WITH_3DES_EDE_CBC_SHA", KxEcdheRsa, "3DES", 24, 8, "SHA1", "SHA256", false, false),
			S(0x0016, "TLS_DHE_RSA_WITH_3DES_EDE_CBC_SHA", KxDheRsa, "3DES", 24, 8, "SHA1", "SHA256", false, false),
			S(0x0013, "TLS_DHE_DSS_WITH_3DES_EDE_CBC_SHA", KxDheDss, "3DES", 24, 8, "SHA1", "SHA256", false, false),
			S(0x000A, "TLS_RSA_WITH_3DES_EDE_CBC_SHA", KxRsa, "3DES", 24, 8, "SHA1", "SHA256", false, false),
			// Weak suites, offered and accepted only when weak ciphers are allowed.
			Weak(S(0x0009, "TLS_RSA_WITH_DES_CBC_SHA", KxRsa, "DES", 8, 8, "SHA1", "SHA256", false, false), 0),
			Weak(S(0x0015, "TLS_DHE_RSA_WITH_DES_CBC_SHA", KxDheRsa, "DES", 8, 8, "SHA1", "SHA256", false, false), 0),
			Weak(S(0x0008, "TLS_RSA_EXPORT_WITH_DES40_CBC_SHA", KxRsaExport, "DES", 5, 8, "SHA1", "SHA256", false, false), 8),
			Weak(S(0x0034, "TLS_DH_anon_WITH_AES_128_CBC_SHA", KxDhAnon, "AES", 16, 16, "SHA1", "SHA256", false, false), 0),
			Weak(S(0x003A, "TLS_DH_anon_WITH_AES_256_CBC_SHA", KxDhAnon, "AES", 32, 16, "SHA1", "SHA256", false, false), 0),
			Weak(S(0xC018, "TLS_ECDH_anon_WITH_AES_128_CBC_SHA", KxEcdhAnon, "AES", 16, 16, "SHA1", "SHA256", false, false), 0),
			Weak(S(0xC019, "TLS_ECDH_anon_WITH_AES_256_CBC_SHA", KxEcdhAnon, "AES", 32, 16, "SHA1", "SHA256", false, false), 0),
			Weak(S(0x0002, "TLS_RSA_WITH_NULL_SHA", KxRsa, "NULL", 0, 0, "SHA1", "SHA256", false, false), 0),
			Weak(S(0x003B, "TLS_RSA_WITH_NULL_SHA256", KxRsa, "NULL", 0, 0, "SHA256", "SHA256", true, false), 0),
			Weak(S(0x0001, "TLS_RSA_WITH_NULL_MD5", KxRsa, "NULL", 0, 0, "MD5", "SHA256", false, false), 0),
		};

		private static Suite S(int id, string name, int kx, string cipher, int keyLength, int ivLength, string macHash, string prfHash, bool tls12Only, bool tls13)
		{
			return new Suite { Id = id, Name = name, KeyExchange = kx, Cipher = cipher, KeyLength = keyLength, IvLength = ivLength, MacHash = macHash, PrfHash = prfHash, Tls12Only = tls12Only, Tls13 = tls13 };
		}

		private static Suite Weak(Suite suite, int exportKeyLength)
		{
			suite.Weak = true;
			suite.ExportKeyLength = exportKeyLength;
			return suite;
		}

		private static byte[] Fill(int count, byte value)
		{
			byte[] result = new byte[count];
			for (int i = 0; i < count; i++)
			{
				result[i] = value;
			}
			return result;
		}

		private static Suite Find(int id)
		{
			foreach (Suite suite in Suites)
			{
				if (suite.Id == id)
				{
					return suite;
				}
			}
			return null;
		}

		/* ---------------- instance: one direction of a connection ---------------- */

		private readonly Suite suite;
		private readonly bool enabled;
		private byte[] key = new byte[0];
		private byte[] iv = new byte[0];
		private byte[] macKey = new byte[0];
		private byte[] implicitIv = new byte[0];
		private byte[] nonce;
		private byte[] additionalData;
		private byte[] expectedTag;
		private ICryptoTransform encryptor;
		private ICryptoTransform decryptor;

		private CipherValidator(Suite suite, bool enabled)
		{
			this.suite = suite;
			this.enabled = enabled;
		}

		/// <summary>The suite with this id; an unknown id is refused.</summary>
		public static CipherValidator Create(int suiteId, bool enabled)
		{
			Suite suite = Find(suiteId);
			if (suite == null)
			{
				throw new MailException(276, "Unsupported cipher suite: " + GetSuiteName(suiteId));
			}
			return new CipherValidator(suite, enabled);
		}

		/// <summary>The same suite with fresh record state.</summary>
		public CipherValidator Clone(bool enabled)
		{
			return new CipherValidator(suite, enabled);
		}

		public int GetSuiteId() { return suite.Id; }
		public string GetSuiteDisplayName() { return suite.Name; }
		public string GetCipherName() { return suite.Cipher; }
		public int GetKeyExchangeType() { return suite.KeyExchange; }
		public int GetKeyLength() { return suite.KeyLength; }
		public int GetIvLength() { return suite.IvLength; }
		public int GetTagLength() { return IsAead() ? 16 : 0; }
		public int GetVerifyDataLength() { return 12; }
		public bool IsAead() { return suite.MacHash == null; }
		public bool IsStreamCipher() { return suite.Cipher == "NULL"; }
		public bool IsExportable() { return suite.ExportKeyLength > 0; }
		public int GetExportKeyLength() { return suite.ExportKeyLength; }
		public bool IsAnonymous() { return suite.KeyExchange == KxDhAnon || suite.KeyExchange == KxEcdhAnon; }
		public bool IsRsaSigned() { return suite.KeyExchange == KxRsaExport || suite.KeyExchange == KxDheRsa || suite.KeyExchange == KxEcdheRsa; }
		public bool IsEcdhe() { return suite.KeyExchange == KxEcdheEcdsa || suite.KeyExchange == KxEcdheRsa || suite.KeyExchange == KxEcdhAnon; }
		public bool IsEcdsa() { return suite.KeyExchange == KxEcdheEcdsa || suite.KeyExchange == KxEcdhEcdsa; }

		/// <summary>The PRF / HKDF hash name.</summary>
		public string GetHashAlgorithm() { return suite.PrfHash; }

		/// <summary>The record MAC hash (the HKDF hash for TLS 1.3 and AEAD suites).</summary>
		public string GetHashName() { return suite.MacHash ?? suite.PrfHash; }

		/// <summary>MAC key length: the record MAC size, or the hash size for TLS 1.3 finished keys; 0 for TLS 1.2 AEAD.</summary>
		public int GetMacLength()
		{
			if (suite.Tls13)
			{
				return HashLength(suite.PrfHash);
			}
			return suite.MacHash == null ? 0 : HashLength(suite.MacHash);
		}

		/// <summary>0 for the MD5+SHA-1 handshake hash (before TLS 1.2), 1 for SHA-256, 2 for SHA-384.</summary>
		public int GetHashAlgorithmIndex(int protocolVersion)
		{
			if (protocolVersion < 771)
			{
				return 0;
			}
			return suite.PrfHash == "SHA384" ? 2 : 1;
		}

		public string GetKeyExchangeName()
		{
			switch (suite.KeyExchange)
			{
				case KxRsa: return "RSA";
				case KxRsaExport: return "RSA_EXPORT";
				case KxDheDss: return "DHE_DSS";
				case KxDheRsa: return "DHE_RSA";
				case KxDhAnon: return "DH_anon";
				case KxEcdheEcdsa: return "ECDHE_ECDSA";
				case KxEcdheRsa: return "ECDHE_RSA";
				case KxEcdhEcdsa: return "ECDH_ECDSA";
				case KxEcdhRsa: return "ECDH_RSA";
				case KxEcdhAnon: return "ECDH_anon";
				default: return "ECDHE";
			}
		}

		public byte[] GetPad1() { return suite.MacHash == "MD5" ? Md5Pad1 : ShaPad1; }
		public byte[] GetPad2() { return suite.MacHash == "MD5" ? Md5Pad2 : ShaPad2; }

		/// <summary>Sets the bulk key and IV; the record state starts anew.</summary>
		public void Transform(byte[] key, byte[] iv)
		{
			this.key = key ?? new byte[0];
			this.iv = iv ?? new byte[0];
			encryptor = null;
			decryptor = null;
		}

		public byte[] GetKey() { return key; }

		/// <summary>Sets the MAC key.</summary>
		public void Update(byte[] macKey) { this.macKey = macKey ?? new byte[0]; }
		public byte[] GetMacKey() { return macKey; }

		/// <summary>Sets the implicit IV (the nonce salt of AEAD suites).</summary>
		public void SetInput(byte[] value) { implicitIv = value ?? new byte[0]; }
		public byte[] GetImplicitIv() { return implicitIv; }

		public void SetAeadParameters(byte[] nonce, byte[] additionalData, byte[] tag)
		{
			this.nonce = nonce;
			this.additionalData = additionalData;
			expectedTag = tag;
		}

		/// <summary>HMAC of the data under the MAC key with the MAC hash.</summary>
		public byte[] ComputeMac(byte[] data)
		{
			using (HMAC hmac = CreateHmac(GetHashName(), macKey))
			{
				return hmac.ComputeHash(data);
			}
		}

		/// <summary>Protects one record; AEAD output is the ciphertext followed by the tag.</summary>
		public byte[] Encrypt(byte[] data)
		{
			if (!enabled || suite.Cipher == "NULL")
			{
				return data;
			}
			if (IsAead())
			{
				IAeadCipher aead = CreateAead(true);
				byte[] output = new byte[aead.GetOutputSize(data.Length)];
				int length = aead.ProcessBytes(data, 0, data.Length, output, 0);
				aead.DoFinal(output, length);
				return output;
			}
			if (encryptor == null)
			{
				encryptor = CreateBlockCipher().CreateEncryptor();
			}
			return TransformBlocks(encryptor, data);
		}

		/// <summary>Opens one record; for AEAD suites the tag given to SetAeadParameters is checked.</summary>
		public byte[] Decrypt(byte[] data)
		{
			if (!enabled || suite.Cipher == "NULL")
			{
				return data;
			}
			if (IsAead())
			{
				byte[] tag = expectedTag ?? new byte[0];
				byte[] input = new byte[data.Length + tag.Length];
				Array.Copy(data, 0, input, 0, data.Length);
				Array.Copy(tag, 0, input, data.Length, tag.Length);
				IAeadCipher aead = CreateAead(false);
				byte[] output = new byte[aead.GetOutputSize(input.Length)];
				try
				{
					int length = aead.ProcessBytes(input, 0, input.Length, output, 0);
					length += aead.DoFinal(output, length);
					if (length != output.Length)
					{
						Array.Resize(ref output, length);
					}
				}
				catch (InvalidCipherTextException ex)
				{
					throw new CryptographicException("Bad record MAC.", ex);
				}
				return output;
			}
			if (decryptor == null)
			{
				decryptor = CreateBlockCipher().CreateDecryptor();
			}
			return TransformBlocks(decryptor, data);
		}

		private static byte[] TransformBlocks(ICryptoTransform transform, byte[] data)
		{
			if (data.Length % transform.InputBlockSize != 0)
			{
				throw new CryptographicException("The record is not a whole number of blocks.");
			}
			byte[] output = new byte[data.Length];
			if (data.Length > 0)
			{
				transform.TransformBlock(data, 0, data.Length, output, 0);
			}
			return output;
		}

		private SymmetricAlgorithm CreateBlockCipher()
		{
			SymmetricAlgorithm algorithm;
			switch (suite.Cipher)
			{
				case "3DES":
					algorithm = TripleDES.Create();
					break;
				case "DES":
					algorithm = DES.Create();
					break;
				default:
					algorithm = Aes.Create();
					break;
			}
			algorithm.Mode = CipherMode.CBC;
			algorithm.Padding = PaddingMode.None;
			algorithm.Key = key;
			algorithm.IV = iv;
			return algorithm;
		}

		private IAeadCipher CreateAead(bool forEncryption)
		{
			IAeadCipher aead;
			if (suite.Cipher == "CHACHA20")
			{
				aead = new ChaCha20Poly1305();
			}
			else
			{
				aead = new GcmBlockCipher(new AesEngine());
			}
			aead.Init(forEncryption, new AeadParameters(new KeyParameter(key), GetTagLength() * 8, nonce ?? new byte[0], additionalData));
			return aead;
		}

		/* ---------------- suite table lookups ---------------- */

		public static string GetSuiteName(int id)
		{
			Suite suite = Find(id);
			return suite != null ? suite.Name : "Unknown cipher suite (0x" + id.ToString("X4") + ")";
		}

		/// <summary>The id of the named suite (name with or without the TLS_ prefix, or 0xNNNN), if it is one of the known suites; 0 if not.</summary>
		public static int FindCipherSuite(string name, string knownSuites)
		{
			int id = IdFromName(name);
			if (id == 0)
			{
				return 0;
			}
			if (knownSuites == null || knownSuites.Trim() == "*" || knownSuites.Trim().Length == 0)
			{
				return id;
			}
			foreach (string known in knownSuites.Split(';', ','))
			{
				if (IdFromName(known.Trim()) == id)
				{
					return id;
				}
			}
			return 0;
		}

		private static int IdFromName(string name)
		{
			if (name == null)
			{
				return 0;
			}
			string text = name.Trim().ToUpperInvariant();
			if (text.StartsWith("0X", StringComparison.Ordinal))
			{
				int value;
				if (int.TryParse(text.Substring(2), System.Globalization.NumberStyles.HexNumber, null, out value) && Find(value) != null)
				{
					return value;
				}
				return 0;
			}
			foreach (Suite suite in Suites)
			{
				string upper = suite.Name.ToUpperInvariant();
				if (upper == text || upper == "TLS_" + text || upper.Replace("TLS_", "") == text.Replace("TLS_", ""))
				{
					return suite.Id;
				}
			}
			return 0;
		}

		public static bool IsEccSuite(int id)
		{
			Suite suite = Find(id);
			return suite != null && (suite.Tls13 || (suite.KeyExchange >= KxEcdheEcdsa && suite.KeyExchange <= KxEcdhAnon));
		}

		public static bool HasEccSuite(int[] ids)
		{
			foreach (int id in ids)
			{
				if (IsEccSuite(id))
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// The suites to offer: those named in the list ("*" for all), in table order, without weak
		/// suites unless allowed, and only for the protocol versions enabled (TLS 1.3 suites with
		/// TLS 1.3, SHA-256/SHA-384 and AEAD suites with TLS 1.2 or 1.3).
		/// </summary>
		public static int[] GetSuiteIds(string names, int version, bool allowWeak, int enabledProtocols, object providerKind)
		{
			bool tls13 = (enabledProtocols & 0x3000) != 0;
			bool tls12 = (enabledProtocols & 0x0C00) != 0;
			bool older = (enabledProtocols & 0x03F0) != 0;
			System.Collections.Generic.List<int> ids = new System.Collections.Generic.List<int>();
			foreach (Suite suite in Suites)
			{
				if (!IsNamed(suite, names) || (suite.Weak && !allowWeak))
				{
					continue;
				}
				if (suite.Tls13 ? !tls13 : (suite.Tls12Only ? !tls12 : !(tls12 || older)))
				{
					continue;
				}
				ids.Add(suite.Id);
			}
			return ids.ToArray();
		}

		private static bool IsNamed(Suite suite, string names)
		{
			if (names == null || names.Trim().Length == 0 || names.Trim() == "*")
			{
				return true;
			}
			foreach (string name in names.Split(';', ','))
			{
				if (IdFromName(name) == suite.Id)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// The server's choice among the client's suites, in the client's order: a known suite that
		/// is enabled, fits the protocol (TLS 1.3 suites only for TLS 1.3), the local certificate's
		/// key (RSA or ECDSA) and the offered groups; null when none fits.
		/// </summary>
		public static CipherValidator SelectSuite(int[] offered, Certificate2 localCertificate, Support.ObjectList groups, string names, bool requestClientCertificate, bool allowWeak, bool isTls13, int highestVersion)
		{
			string keyAlgorithm = "";
			if (localCertificate != null)
			{
				try
				{
					keyAlgorithm = localCertificate.GetKeyAlgorithmName() ?? "";
				}
				catch (Exception)
				{
					keyAlgorithm = "";
				}
			}
			bool rsaKey = keyAlgorithm.IndexOf("RSA", StringComparison.OrdinalIgnoreCase) >= 0;
			bool ecKey = keyAlgorithm.IndexOf("EC", StringComparison.OrdinalIgnoreCase) >= 0;
			bool dsaKey = keyAlgorithm.IndexOf("DSA", StringComparison.OrdinalIgnoreCase) >= 0 && !ecKey;
			foreach (int id in offered)
			{
				Suite suite = Find(id);
				if (suite == null || !IsNamed(suite, names) || (suite.Weak && !allowWeak))
				{
					continue;
				}
				if (suite.Tls13 != isTls13 || (suite.Tls12Only && highestVersion < 771))
				{
					continue;
				}
				if (!isTls13)
				{
					bool fits;
					switch (suite.KeyExchange)
					{
						case KxRsa:
						case KxRsaExport:
						case KxDheRsa:
						case KxEcdheRsa:
						case KxEcdhRsa:
							fits = rsaKey;
							break;
						case KxDheDss:
							fits = dsaKey;
							break;
						case KxEcdheEcdsa:
						case KxEcdhEcdsa:
							fits = ecKey;
							break;
						default:
							// Anonymous suites need no certificate, and cannot ask for a client one.
							fits = !requestClientCertificate;
							break;
					}
					if (!fits)
					{
						continue;
					}
				}
				if ((isTls13 || suite.KeyExchange == KxEcdheEcdsa || suite.KeyExchange == KxEcdheRsa || suite.KeyExchange == KxEcdhAnon) && groups != null && groups.GetCount() == 0)
				{
					continue;
				}
				return new CipherValidator(suite, true);
			}
			return null;
		}

		/* ---------------- TLS 1.3 key schedule (RFC 8446, 7.1) ---------------- */

		/// <summary>HKDF-Extract(salt, ikm).</summary>
		public static byte[] Extract(string hashName, byte[] salt, byte[] ikm)
		{
			if (salt == null || salt.Length == 0)
			{
				salt = new byte[HashLength(hashName)];
			}
			using (HMAC hmac = CreateHmac(hashName, salt))
			{
				return hmac.ComputeHash(ikm ?? new byte[0]);
			}
		}

		/// <summary>HKDF-Expand-Label(secret, prefix + label, context, length).</summary>
		public static byte[] ExpandLabel(string hashName, byte[] secret, byte[] label, byte[] context, int length, byte[] prefix)
		{
			prefix = prefix ?? new byte[0];
			context = context ?? new byte[0];
			byte[] info = new byte[2 + 1 + prefix.Length + label.Length + 1 + context.Length];
			int position = 0;
			info[position++] = (byte)(length >> 8);
			info[position++] = (byte)length;
			info[position++] = (byte)(prefix.Length + label.Length);
			Array.Copy(prefix, 0, info, position, prefix.Length);
			position += prefix.Length;
			Array.Copy(label, 0, info, position, label.Length);
			position += label.Length;
			info[position++] = (byte)context.Length;
			Array.Copy(context, 0, info, position, context.Length);
			return Expand(hashName, secret, info, length);
		}

		/// <summary>Derive-Secret(secret, label, messages hash).</summary>
		public static byte[] DeriveSecret(string hashName, byte[] secret, byte[] label, byte[] messagesHash, byte[] prefix)
		{
			return ExpandLabel(hashName, secret, label, messagesHash, HashLength(hashName), prefix);
		}

		private static byte[] Expand(string hashName, byte[] secret, byte[] info, int length)
		{
			byte[] output = new byte[length];
			byte[] previous = new byte[0];
			int offset = 0;
			using (HMAC hmac = CreateHmac(hashName, secret))
			{
				for (byte counter = 1; offset < length; counter++)
				{
					byte[] input = new byte[previous.Length + info.Length + 1];
					Array.Copy(previous, 0, input, 0, previous.Length);
					Array.Copy(info, 0, input, previous.Length, info.Length);
					input[input.Length - 1] = counter;
					previous = hmac.ComputeHash(input);
					int count = Math.Min(previous.Length, length - offset);
					Array.Copy(previous, 0, output, offset, count);
					offset += count;
				}
			}
			return output;
		}

		private static int HashLength(string hashName)
		{
			switch (hashName)
			{
				case "MD5": return 16;
				case "SHA1": return 20;
				case "SHA384": return 48;
				default: return 32;
			}
		}

		private static HMAC CreateHmac(string hashName, byte[] key)
		{
			switch (hashName)
			{
				case "MD5": return new HMACMD5(key);
				case "SHA1": return new HMACSHA1(key);
				case "SHA384": return new HMACSHA384(key);
				default: return new HMACSHA256(key);
			}
		}
	}
}
