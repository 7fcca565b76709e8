/*
 * Loads keys and certificates from a byte buffer whose layout is chosen by a numeric encoding
 * type, and answers lookups over what was loaded. SendFrame records the password and type and
 * hands the data to LoadStore, which fills the shared Certificates list and the PrivateKey,
 * PublicKeyData and Attributes fields. FindIdentity, GetCipher, Hash, GetMessages and the export
 * methods read those fields. Key blocks are decoded through DecodeKey and KeyFormatter, and when a
 * load adds no certificate but yields a private key, a self-signed certificate is generated for
 * it. EncodeKeyWithCipher works the other way, writing a key in the openssh-key-v1 layout with
 * DeriveBcryptKey supplying the cipher key and IV.
 */
using System;
using System.Collections;
using System.Security.Cryptography;
using Support;

namespace Asn1Codec
{
	/// <summary>
	/// Certificate store backed by in-memory key and certificate data.
	/// </summary>
	internal class CertificateStore : EmptyBytes, IProtocolSession, IDisposable
	{
		/// <summary>
		/// Written at the start of every buffer that EncodeKeyWithCipher produces.
		/// </summary>
		public const string OpenSshKeyMagic = "openssh-key-v1";
		internal const int ErrorNotImplemented = NotImplementedCode;

		/// <summary>
		/// Set by whichever load branch last decodes a key, so each later PEM key block overwrites
		/// it. For types 20 and 21 it is set by FindIdentity once a certificate is chosen. It stays
		/// null until a key is decoded.
		/// </summary>
		protected internal StoredKey PrivateKey = null;
		/// <summary>
		/// Encoding type of the last SendFrame; GetPath and HasItem treat type 22 specially.
		/// </summary>
		protected internal int	EncodingType = 0;
		/// <summary>
		/// Kept only for types 20 and 21, so that FindIdentity can later pick the key that belongs
		/// to the chosen certificate's subject.
		/// </summary>
		private Pkcs12Store2 bcfksStore = null;
		protected internal string	Alias = "";
		/// <summary>
		/// Nothing in this class clears the list, so a second SendFrame adds to the certificates of
		/// the first.
		/// </summary>
		protected internal ObjectList	Certificates = new ObjectList();
		/// <summary>
		/// Set by FindIdentity to the subject of the certificate it found.
		/// </summary>
		protected internal string	SubjectName = "";

		protected internal byte[]	StoreData = (byte[]) NoBytes;
		protected internal string	Password = "";

		/// <summary>
		/// When non-empty, FindIdentity reports on this key instead of on a found certificate. It
		/// is filled by PEM public key blocks, by SSH public key loads and by JWK containers
		/// without a private key.
		/// </summary>
		protected internal byte[]	PublicKeyData  = (byte[]) NoBytes;

		/// <summary>
		/// Data of the last result built by FindIdentity.
		/// </summary>
		protected internal byte[]	LastResult   = (byte[]) NoBytes;

		/// <summary>
		/// Returned by GetOptions. JWK, type 22 and BCFKS key loads replace the whole table rather
		/// than merging into it.
		/// </summary>
		protected internal Hashtable Attributes = new Hashtable();
		
		protected internal CertificateStore(): base(new object()) 
		{

		}

		/// <summary>
		/// Alias is read whenever a key is built, so it must be set before SendFrame to affect that
		/// load.
		/// </summary>
		public void SetFilter(string alias) 
		{
			Alias = CodecUtilities.NullToEmptyString(alias);
			if (Alias.Equals("*")) 
			{
				Alias = "";
			}
		}

		/// <summary>
		/// Password must be stored before LoadStore runs, because the PEM, PuTTY and store paths
		/// and DecodeKey read the field rather than a parameter.
		/// </summary>
		public virtual void SendFrame(int encodingType, byte[] data, string password)
		{
			Password = password;
			EncodingType = encodingType;

			StoreData = CodecUtilities.CopyBytesOrEmpty(data);

			LoadStore(encodingType, data);
		}

		public virtual void Disconnect()
		{
			
		}

		private void LoadStore(int encodingType, byte[] data)
		{
			// The UTF-8 text form of the input is used for PEM matching and, for the types below,
			// as the argument to ReadAllFileBytes.
			string text = CodecUtilities.DecodeUtf8TrimNull(data);
			// For these types the decoded text is handed to KeyFormatter.ReadAllFileBytes, and the
			// returned bytes and their text replace the input for every later step.
			if (encodingType == 6 || encodingType == 8 || encodingType == 13 || encodingType == 14 ||
				encodingType == 16 || encodingType == 18 || encodingType == 20)
			{
				data = KeyFormatter.ReadAllFileBytes(text);
				text = CodecUtilities.DecodeUtf8Bytes(data);
			}

			// Empty text ends the load quietly: no exception, nothing added and no self-signed
			// certificate.
			if (CodecUtilities.IsNullOrEmpty(text)) 
			{
				return;
			}

			// Types 14 to 21 go to their own importers and never pass through the PEM regex below.
			bool isStructured = (encodingType == 18 || encodingType == 19 || encodingType == 16 || encodingType == 17 ||
				encodingType == 14 || encodingType == 15 || encodingType == 20 || encodingType == 21);
			// Single-line, non-structured input is narrowed to a PEM block by ExtractPemBlock, and
			// is kept unchanged if none is found. Multi-line text goes straight to the regex.
			if (isStructured == false && text.IndexOf("\n", StringComparison.Ordinal) < 0) 
			{
				string block = KeyFormatter.ExtractPemBlock(text);
				if (block.Length > 0) 
				{
					text = block;
				}
			}


			// Count taken before this load. It is compared at the end so that certificates from
			// earlier loads do not stop a self-signed one from being made for this key.
			int initialCount = Certificates.GetCount();

			// Structured types get a cursor over an empty string, so they skip the PEM loop and
			// reach their own branches below.
			MatchCursor match = isStructured ? new MatchCursor("", null) : KeyFormatter.PemBlockRegex.FindMatches(text);
			if (match.HasAnyMatch()) 
			{
				do 
				{
					// Regex groups: 0 is the whole block, 3 the label, 5 and 7 the key type and
					// kind words, 8 the headers and 9 the body.
					string fullBlock = match.GetGroupValue(0);
					string label = match.GetGroupValue(3);
					string keyType = match.GetGroupValue(5);
					string keyKind = match.GetGroupValue(7);
					string headers = match.GetGroupValue(8);
					string body = match.GetGroupValue(9);

					// Without a label the key kind must be inferred. Types 6 to 9 cannot be
					// handled and throw 271. Types 10 and 13 build keyType from the matched kind
					// before that kind is overwritten, e.g. kind "PUBLIC" gives "SSH2 PUBLIC".
					if (label == null || label.Length == 0) 
					{
						switch (encodingType)
						{
							case 6:
							case 7:
							case 8:
							case 9:
								throw new MailException(271, "Cannot open certificate store: public key encoding method is unknown.");
							case 10:
							case 13:
								keyType = "SSH2 " + keyKind;
								break;	
						}

						// A non-empty password makes an unlabelled block count as private;
						// otherwise it counts as public.
						if (Password != null && Password.Length > 0) 
						{
							keyKind = "PRIVATE";
						} 
						else 
						{
							keyKind = "PUBLIC";
						}
					}

					// Certificate blocks get a sign prefix ensured on their body bytes, are
					// decoded, and are keyed by their formatted subject name.
					if (label != null && CodecUtilities.EqualsIgnoreCase(label, "CERTIFICATE")) 
					{
						CertificateEntry certEntry = new CertificateEntry();
						certEntry.Certificate = ParseCertificate(KeyFormatter.EnsureSignedPrefix(CodecUtilities.EncodeUtf8Bytes(body)));
						certEntry.LocalKeyId = GetSubjectName(certEntry.Certificate);
						Certificates.Add(certEntry);
					} 
					else 
					{
						// Only public blocks keep their full PEM text in PublicKeyData; private
						// blocks leave it as it was.
						if (CodecUtilities.EqualsIgnoreCase(keyKind, "PUBLIC")) 
						{
							PublicKeyData = CodecUtilities.EncodeUtf8Bytes(fullBlock);
						}

						// Runs for every non-certificate block, so with several key blocks the
						// last one wins.
						PrivateKey = DecodePemKey(body, Password, headers, keyKind, keyType, Alias);
					}
				} while(match.MoveNextMatch());
			} 
			else if (encodingType == 8 || encodingType == 9) 
			{
				// Raw input for types 8 and 9 is parsed as one certificate. A parse failure is
				// rethrown as 271 with the original as inner exception.
				try 
				{
					CertificateEntry entry = new CertificateEntry();
					entry.Certificate = ParseCertificate(KeyFormatter.EnsureSignedPrefix(data));
					entry.LocalKeyId = GetSubjectName(entry.Certificate);
					Certificates.Add(entry);
				} 
				catch (MailException ex) 
				{
					throw new MailException(ex, 271, "Invalid certificate."); 
				}
			} 
			else if (encodingType == 13 || encodingType == 10) 
			{
				// When SshKeyRegex matches, its group 6 replaces the data. Otherwise the raw bytes
				// are kept and still decoded as an SSH2 public key blob.
				match = KeyFormatter.SshKeyRegex.FindMatches(text);
				if (match.HasAnyMatch()) 
				{
					text = match.GetGroupValue(6);
					data = CodecUtilities.EncodeUtf8Direct(text);
				} 

				PublicKeyData = data;

				PrivateKey = DecodeKey(data, "", "", "PUBLIC", "SSH2 PUBLIC", Alias);
			} 
			else if (encodingType == 14 || encodingType == 15) 
			{
				// The stored password is passed to the PuTTY importer.
				KeyContainer puttyContainer = new KeyContainer();
				KeyFormatter.ImportPuttyKey(puttyContainer, text, Password);

				PrivateKey = KeyFormatter.ToDotNetKey(puttyContainer, Alias);
			} 
			else if (encodingType == 16 || encodingType == 17) 
			{
				// XML is accepted only if it contains one of these element names. The DOM is then
				// walked recursively by ParseXmlKeyInfo.
				if (text.IndexOf("DSAKeyValue", StringComparison.Ordinal) >= 0 || text.IndexOf("RSAKeyValue", StringComparison.Ordinal) >= 0 || text.IndexOf("X509Data", StringComparison.Ordinal) >= 0) 
				{
					LenientXmlReader reader = new LenientXmlReader(null, new object());
					reader.SetBuildDom(true);
					reader.Process(text);

					ObjectList keys = new ObjectList();
					ParseXmlKeyInfo(reader.RootNode, Alias, Certificates, keys);

					// A document that yields neither a certificate nor a key is rejected, like one
					// without the marker names.
					if (Certificates.GetCount() <= 0 && keys.GetCount() <= 0) 
					{
						throw new MailException(271, "Cannot open certificate store: XML encoding method is unknown.");
					}

					// Only the first key found in document order is kept.
					if (keys.GetCount() > 0) 
					{
						PrivateKey = (StoredKey) keys.GetItem(0);
					}
				} 
				else 
				{
					throw new MailException(271, "Cannot open certificate store: XML encoding method is unknown.");
				}
			} 
			else if (encodingType == 19 || encodingType == 18) 
			{
				KeyContainer jwkContainer = new KeyContainer();
				KeyFormatter.ImportJwk(jwkContainer, text);

				// JWK attributes replace any earlier Attributes. The PEM public key is stored only
				// when IsPrivate() returns false for the container.
				Attributes = jwkContainer.Attributes;
				if (!jwkContainer.HasPrivateKey()) 
				{
					PublicKeyData = CodecUtilities.ExtractPemBlock(CodecUtilities.EncodeLatin1Bytes(KeyFormatter.ExportPkcs8Pem(jwkContainer)), "PUBLIC KEY");
				}

				PrivateKey = KeyFormatter.ToDotNetKey(jwkContainer, Alias);
			} 
			else if (encodingType == 7 || encodingType == 6) 
			{
				// Types 6 and 7 without a PEM match are parsed as one certificate. Here a failure
				// gets a fixed message and the original exception is dropped.
				try 
				{
					CertificateEntry entry = new CertificateEntry();
					entry.Certificate = ParseCertificate(KeyFormatter.EnsureSignedPrefix(data));
					entry.LocalKeyId = GetSubjectName(entry.Certificate);
					Certificates.Add(entry);
				} 
				catch (MailException)
				{
					throw new MailException(271, "Cannot open certificate store: could not read store data.");
				}
			} 
			else if (encodingType == 22) 
			{
				try 
                {
					// The store is loaded with the stored password. Data without a key container
					// is rejected and, like any MailException in this block, surfaces as 271.
					Pkcs12Store2 pkcs11 = new Pkcs12Store2();
					pkcs11.LoadWithPassword(data, Password);

					if (pkcs11.CurrentKeyContainer() == null) 
					{
						throw new MailException("Invalid PKCS#11 certificate data");
					}

					// At most one certificate is taken: the store's current one.
					if (pkcs11.CurrentCertificate() != null) 
					{
						CertificateEntry entry = new CertificateEntry();
						entry.Certificate = pkcs11.CurrentCertificate().content;
						entry.LocalKeyId = GetSubjectName(entry.Certificate);
						Certificates.Add(entry);
					}

					if (pkcs11.CurrentKeyContainer() != null) 
					{
						PrivateKey = KeyFormatter.ToDotNetKey(pkcs11.CurrentKeyContainer(), Alias);
						Attributes = pkcs11.CurrentKeyContainer().Attributes;
					}
				} 
				catch (MailException)
				{
					throw new MailException(271, "Cannot open certificate store: Invalid PKCS#11 certificate data.");
				}
			} 
			else if (encodingType == 21 || encodingType == 20) 
			{
				try 
                {
					// Unlike type 22, no key is built here. Every certificate in the store is
					// added, and FindIdentity later picks the key by subject through bcfksStore.
					bcfksStore = new Pkcs12Store2();
					bcfksStore.LoadWithPassword(data, Password);
					if (bcfksStore.CurrentKeyContainer() == null) 
					{
						throw new MailException("Invalid BCFKS certificate data");
					}

					ObjectList entries = bcfksStore.GetCertificates();
					for (int i = 0; i < entries.GetCount(); i++) 
					{
						BcfksEntry bcfksEntry = (BcfksEntry) entries.GetItem(i);
						CertificateEntry entry = new CertificateEntry();
						entry.Certificate = bcfksEntry.content;
						entry.LocalKeyId = GetSubjectName(bcfksEntry.content);
						Certificates.Add(entry);
					}
                }
				catch (MailException)
				{
					throw new MailException(271, "Cannot open certificate store: Invalid BCFKS certificate data.");
				}
            }
			else 
			{
				// Any other encoding type without a PEM match is rejected.
				throw new MailException(271, "Cannot open certificate store: could not read store data.");
			}

			// A private key whose load added no certificate gets a newly built self-signed one,
			// marked IsLoaded, which FindIdentity reports through SetEnabled. For example, a lone
			// "RSA PRIVATE KEY" block adds no entry, so one certificate with a pem_key_ subject is
			// added.
			if (Certificates.GetCount() == initialCount && PrivateKey != null && PrivateKey.PrivatePart() != null) 
			{
				CertificateEntry entry = new CertificateEntry();
				entry.Certificate = CreateSelfSignedCertificate(PrivateKey);
				CodecUtilities.EncodeBase64ToString(GetEncodedCertificate(entry.Certificate));

				entry.LocalKeyId = GetSubjectName(entry.Certificate);
				entry.IsLoaded = true;
				Certificates.Add(entry);
			}
		}

		/// <summary>
		/// Builds a certificate from the key with a GUID-based CN, so each generated subject
		/// differs. An InvalidPaddingException from the builder is wrapped in MailException.
		/// </summary>
		private static CertificateBlob CreateSelfSignedCertificate(StoredKey key) 
		{
			CertificateBlob blob = new CertificateBlob();

			KeyContainer container = new KeyContainer();
			KeyFormatter.ImportParsedKey(container, key);
			try 
			{
				blob.certificate = KeyFormatter.BuildCertificate(container, "CN=pem_key_" + CodecUtilities.NewGuidText(), 1, 0, 365, null, null, "SHA1");
			}  
			catch (InvalidPaddingException ex) 
			{
				throw new MailException(ex); 
			}
			return blob;
		}

		/// <summary>
		/// Decode errors reach the caller, which in LoadStore may wrap them with error 271.
		/// </summary>
		private static CertificateBlob ParseCertificate(byte[] encoded) 
		{
			CertificateBlob blob = new CertificateBlob();
			blob.Decode(encoded);
			return blob;
		}
		

		/// <summary>
		/// Walks the tree depth-first. X509Data, RSAKeyValue and DSAKeyValue nodes are consumed and
		/// not descended into, while any other node recurses into all of its children. Certificates
		/// and keys are appended in document order.
		/// </summary>
		private static void ParseXmlKeyInfo(XPathNode node, string alias, ObjectList certificates, ObjectList keys) 
		{
			if (node == null) 
			{
				return;
			}
			

			if (node.MatchesName("X509Data")) 
			{
				// Only the first X509Certificate under an X509Data node is read.
				XPathNode certNode = node.FindByName("X509Certificate");
				if (certNode != null) 
				{
					CertificateEntry entry = new CertificateEntry();
					entry.Certificate = ParseCertificate(CodecUtilities.Base64ToBytes(certNode.GetText()));
					entry.LocalKeyId = GetSubjectName(entry.Certificate);
					certificates.Add(entry);
				}
				return;
			} 
			else if (node.MatchesName("RSAKeyValue")) 
			{
				KeyContainer container = new KeyContainer();
				// Algorithm 1 is the RSA code used across this class (see the RsaKey cast in
				// EncodeKeyWithCipher). Missing children leave their parameters unset.
				container.KeyAlgorithm = 1;
				for (int i = 0; i < node.CountChildren(); i++) 
				{
					XPathNode child = node.GetChildAt(i);
					if (child.MatchesName("Modulus")) 
					{
						container.RsaParameters.Modulus = CodecUtilities.Base64ToBytes(child.GetText());
					} 
					else if (child.MatchesName("Exponent")) 
					{
						container.RsaParameters.Exponent = CodecUtilities.Base64ToBytes(child.GetText());
					} 
					else if (child.MatchesName("D")) 
					{
						container.RsaParameters.D = CodecUtilities.Base64ToBytes(child.GetText());
					} 
					else if (child.MatchesName("P")) 
					{
						container.RsaParameters.P = CodecUtilities.Base64ToBytes(child.GetText());
					} 
					else if (child.MatchesName("Q")) 
					{
						container.RsaParameters.Q  = CodecUtilities.Base64ToBytes(child.GetText());
					} 
					else if (child.MatchesName("InverseQ")) 
					{
						container.RsaParameters.InverseQ = CodecUtilities.Base64ToBytes(child.GetText());
					}
				}

				keys.Add(KeyFormatter.ToDotNetKey(container, alias));
				return;
			} 
			else if (node.MatchesName("DSAKeyValue")) 
			{
				KeyContainer container = new KeyContainer();
				// Algorithm 2 is the DSA code, matching the DsaKey cast in EncodeKeyWithCipher.
				container.KeyAlgorithm = 2;
				for (int i = 0; i < node.CountChildren(); i++) 
				{
					XPathNode child = node.GetChildAt(i);
					if (child.MatchesName("P")) 
					{
						container.DsaParameters.P =CodecUtilities.Base64ToBytes(child.GetText());
					} 
					else if (child.MatchesName("Q")) 
					{
						container.DsaParameters.Q = CodecUtilities.Base64ToBytes(child.GetText());
					} 
					else if (child.MatchesName("G")) 
					{
						container.DsaParameters.G = CodecUtilities.Base64ToBytes(child.GetText());
					} 
					else if (child.MatchesName("Y")) 
					{
						container.DsaParameters.Y = CodecUtilities.Base64ToBytes(child.GetText());
					} 
					else if (child.MatchesName("X")) 
					{
						container.DsaParameters.X = CodecUtilities.Base64ToBytes(child.GetText());
					}
				}


				keys.Add(KeyFormatter.ToDotNetKey(container, alias));
				return;
			}

			for (int i = 0; i < node.CountChildren(); i++) 
			{
				ParseXmlKeyInfo(node.GetChildAt(i), alias, certificates, keys);
			}
		}

		/// <summary>
		/// The body text is turned into UTF-8 bytes and decoded by DecodeKey with the same
		/// arguments.
		/// </summary>
		private static StoredKey DecodePemKey(string body, string password, string headers, string keyKind, string keyType, string alias) 
		{
			return DecodeKey(CodecUtilities.EncodeUtf8Bytes(body), password, headers, keyKind, keyType, alias);
		}

		/// <summary>
		/// Picks a decoder from keyType first and then from whether keyKind is PRIVATE. cipherName
		/// and iv come only from a DEK-Info header. Throws 271 if no branch produced a key.
		/// </summary>
		private static StoredKey DecodeKey(byte[] keyData, string password, string headers, string keyKind, string keyType, string alias) 
		{
			byte[] iv = null;
			string cipherName = null;
			
			bool isPrivate = (keyKind != null && CodecUtilities.EqualsIgnoreCase(keyKind, "PRIVATE"));

			StoredKey key = null;

			KeyContainer container = new KeyContainer();

			// Header lines have the form "Name: value". A value may continue onto the next line
			// after a trailing backslash, and each line needs a newline for the scan to move on.
			if (headers != null && headers.Length > 0) 
			{
				// Parse the private key info
				int pos = 0;
				while (headers.IndexOf(':', pos) > 0) 
				{
					// Get the 'name' part of the line
					string name = "";
					string value = "";

					// The name collects every character up to the colon; the colons and spaces
					// that follow are then skipped.
					for (; headers[pos] != ':'; pos++) 
					{
						name += headers[pos];
					}

					// Skip the :
					for (; headers[pos] == ':' || headers[pos] == ' '; pos++) 
					{
					}

					// Get the 'value' part of the line
					for (;headers[pos] != '\r' && headers[pos] != '\n'; pos++) 
					{
						// A backslash followed by CR or LF skips past the newline, so the value
						// continues with the first character of the next line.
						if (headers[pos] == '\\' && headers.Length > pos + 1 && 
							(headers[pos + 1] == '\n' || headers[pos + 1] == '\r'))
						{
							for (; headers[pos] != '\n'; pos++) 
							{
							}
							
							pos++;
						} 

						value += headers[pos];
					}
					
					// Skips the line ending, including a CR before the LF.
					for (;headers[pos] != '\n'; pos++) 
					{
					}

					pos++;
					
					name.Trim();
					value.Trim();

					// We only need to be concerned with the DEK-Info.
					if (CodecUtilities.EqualsIgnoreCase(name, "DEK-Info")) 
					{
						// A DEK-Info value has the form "cipher,iv": the first part names the
						// cipher and the second becomes the IV bytes through TransformBytes.
						string[] parts = CodecUtilities.SplitByCharsTrimmed(value, ",", true);
						cipherName = parts[0];
						iv = CodecUtilities.TransformBytes(8, CodecUtilities.EncodeUtf8Bytes(parts[1]));
					}
				}
			}

			// SSH2 types are checked before the private/public split, so keyKind does not affect
			// them.
			if (CodecUtilities.EqualsIgnoreCase(keyType, "SSH2 ENCRYPTED PRIVATE")) 
			{
				KeyFormatter.ImportSsh2EncryptedPrivate(container, keyData, password);
				key = KeyFormatter.ToDotNetKey(container, alias);
			}
			else if (CodecUtilities.EqualsIgnoreCase(keyType, "SSH2 PUBLIC")) 
			{
				KeyFormatter.ImportSshPublicKeyBlob(container, keyData);
				key = KeyFormatter.ToDotNetKey(container, alias);
			} 
			else if (isPrivate) 
			{
				keyData = KeyFormatter.EnsureSignedPrefix(keyData);

				// Without DEK-Info, "PRIVATE" and "ENCRYPTED PRIVATE" blocks go to
				// DecodePkcs8Private, which gets the password and a flag saying whether the block
				// is encrypted.
				if (cipherName == null && iv == null && 
					(CodecUtilities.EqualsIgnoreCase(keyType, "ENCRYPTED PRIVATE") || CodecUtilities.EqualsIgnoreCase(keyType,
					"PRIVATE"))) 
				{
					KeyFormatter.DecodePkcs8Private(container, keyData, false,
						CodecUtilities.EqualsIgnoreCase(keyType, "ENCRYPTED PRIVATE"), password);
					key = KeyFormatter.ToDotNetKey(container, alias);
				}
				else if (CodecUtilities.EqualsIgnoreCase(keyType, "OPENSSH PRIVATE")) 
				{
					key = DecodeOpenSshKey(keyData, password, alias);
				} 
                else 
				{
					// Other private types are decrypted with the DEK-Info cipher and IV, then
					// parsed as DER. algorithm stays 0 for any type other than RSA, DSA and EC
					// PRIVATE.
					keyData = KeyFormatter.DecryptPem(keyData, password, cipherName, iv, false);
		
					int algorithm = 0;
					if (CodecUtilities.EqualsIgnoreCase(keyType, "RSA PRIVATE")) 
					{
						algorithm = 1;
					} 
					else if (CodecUtilities.EqualsIgnoreCase(keyType, "DSA PRIVATE")) 
					{
						algorithm = 2;
					} 
					else if (CodecUtilities.EqualsIgnoreCase(keyType, "EC PRIVATE")) 
					{
						algorithm = 3;
					}
	
					// Any failure while decoding the decrypted bytes is reported as error 280, an
					// incorrect password, whatever its actual cause.
					try 
					{
						KeyFormatter.LoadKeyFromDer(container, algorithm, keyData);
					} 
					catch (MailException) 
					{
						throw new MailException(280, "Error decoding key: Password was incorrect.");
					}
	
					key = KeyFormatter.ToDotNetKey(container, alias);
				}
			} 
			else 
			{
				// Public key bytes are wrapped again in PEM with a label chosen from keyType and
				// then parsed. For an unrecognised type the empty string goes to
				// ParsePublicKeyPem.
				string pem = "";
				if (CodecUtilities.EqualsIgnoreCase(keyType, "RSA PUBLIC")) 
				{
					pem = CodecUtilities.DecodeUtf8Bytes(CodecUtilities.EncodePemLabeled(keyData, "RSA PUBLIC KEY"));
				} 
				else if (CodecUtilities.EqualsIgnoreCase(keyType, "DSA PUBLIC")) 
				{
					pem =  CodecUtilities.DecodeUtf8Bytes(CodecUtilities.EncodePemLabeled(keyData, "DSA PUBLIC KEY"));
				} 
				else if (CodecUtilities.EqualsIgnoreCase(keyType, "EC PUBLIC")) 
				{
					pem = CodecUtilities.DecodeUtf8Bytes(CodecUtilities.EncodePemLabeled(keyData, "EC PUBLIC KEY"));
				} 
				else if (CodecUtilities.EqualsIgnoreCase(keyType, "PUBLIC")) 
				{
					pem = CodecUtilities.DecodeUtf8Bytes(CodecUtilities.EncodePemLabeled(keyData, "PUBLIC KEY"));
				}
							
				KeyFormatter.ParsePublicKeyPem(container, pem);
							
				key = KeyFormatter.ToDotNetKey(container, alias);
			}

			if (key == null) 
			{
				throw new MailException(271, "Cannot open certificate store: the private key format is unknown.");
			}
			return key;
		}

		/// <summary>
		/// Returns the live Attributes table, so later loads that replace the field are not
		/// reflected in an earlier returned reference.
		/// </summary>
		public Hashtable GetOptions() 
		{
			return Attributes;
		}
		
		
		/// <summary>
		/// In FIPS mode it throws at once. For any kdfName other than "bcrypt" it returns without
		/// touching key or iv.
		/// </summary>
		internal static void DeriveBcryptKey(string password, string kdfName, byte[] salt, int rounds, byte[]
									key, byte[] iv)
		{
			if (UseFipsCompliantApi)
			{
				throw new InvalidPaddingException("OpenSSH formatted keys are not supported in FIPS compliance mode.");
			}

			if (CodecUtilities.EqualsIgnoreCase(kdfName, "bcrypt"))
			{
				// 48 output bytes: the first 32 become the cipher key and the next 16 the IV.
				byte[] output = new byte[32 + 16]; 
				byte[] block = new byte[32];
				byte[] result = new byte[32];

				int remaining = output.Length;
				// Output is built in 32-byte blocks whose bytes are interleaved by stride. For 48
				// bytes, stride = (48 + 31) / 32 = 2 and amount = (48 + 1) / 2 = 24, so each block
				// contributes 24 bytes.
				int stride = (int) ((remaining + block.Length - 1) / block.Length);
				int amount = (remaining + stride - 1) / stride;

				int total = remaining;

				// The password is hashed once with SHA-512, and that hash is reused for every
				// block and round.
				HashAlgorithm sha512 = CryptoHelper.CreateHashAlgorithm("sha512");
				sha512.Initialize();
				byte[] passwordBytes = CodecUtilities.EncodeUtf8Bytes(password);
				sha512.TransformFinalBlock(passwordBytes, 0, passwordBytes.Length);
				byte[] passwordHash = CryptoHelper.GetHashValue(sha512);

				// Holds the salt followed by a 4-byte big-endian block counter, rewritten for each
				// block starting at 1.
				byte[] countSalt = new byte[salt.Length + 4];
				SystemUtil.CopyBytes(salt, 0, countSalt, 0, salt.Length);
				
				int count = 1;
				while (remaining > 0)
				{
					countSalt[salt.Length] = (byte) ((count & 0xff000000L) >> 24); 
                    countSalt[salt.Length + 1] = (byte) ((count & 0x00ff0000) >> 16); 
                    countSalt[salt.Length + 2] = (byte) ((count & 0x0000ff00) >> 8); 
                    countSalt[salt.Length + 3] = (byte) (count & 0x000000ff);

					sha512.Initialize();
					sha512.TransformFinalBlock(countSalt, 0, countSalt.Length);
					byte[] saltHash;
					saltHash = CryptoHelper.GetHashValue(sha512);

					// The first round of each block combines the password hash with the hash of
					// salt and counter through XorUtil._N6c. result accumulates the output, and
					// block carries the value into the next round.
					XorUtil._N6c(passwordHash, saltHash, result);
					Array.Copy(result, 0, block, 0, block.Length);

					int used;
					// Each further round hashes the previous block, combines it with the password
					// hash again and XORs its 32 bytes into result. A rounds value of 1 or less
					// leaves only the first round.
					for (int i = 1; i < rounds; i++)
					{
						sha512.Initialize();
						sha512.TransformFinalBlock(block, 0, block.Length);
						saltHash = CryptoHelper.GetHashValue(sha512);

						XorUtil._N6c(passwordHash, saltHash, block);
						for (int j = 0; j < 32; j++)
						{
							result[j] ^= block[j];
						}
					}

                    // Block count writes result[j] to position j * stride + count - 1. With stride
                    // 2, block 1 fills even positions 0 to 46 and block 2 fills odd positions 1 to
                    // 47. Each uses 24 bytes, so remaining goes from 48 to 24 to 0.
                    used = (int) amount;
                    amount = amount > remaining ? remaining : amount;
                    for (int j = 0; j < amount; j++) 
					{
						int dest = (int) (j * stride + (count - 1));
						// A position past the end stops the copy, and only the bytes actually
						// written are counted.
						if (dest >= total) 
						{
							used = j;
							break;
						}
						
						output[dest] = result[j];
					}

                    remaining -= used;

                    count++;
				}

				// key.Length must not exceed 48 and iv.Length must not exceed 16, or Array.Copy
				// throws.
				Array.Copy(output, 0, key, 0, key.Length);
				Array.Copy(output, 32, iv, 0, iv.Length);
			}
		}
		
		/// <summary>
		/// The OpenSSH importer gets the password directly and decrypts the key itself.
		/// </summary>
		private static StoredKey DecodeOpenSshKey(byte[] keyData, string password, string alias) 
		{
			KeyContainer container = new KeyContainer();
			KeyFormatter.ImportOpenSshPrivateKey(container, keyData, password);
			
			return KeyFormatter.ToDotNetKey(container, alias);
		}

		
		/// <summary>
		/// Uses aes256-cbc with 16 KDF rounds.
		/// </summary>
		public static byte[] EncodeKey(StoredKey key, string password, string comment)
		{
			return EncodeKeyWithCipher(key, password, comment, "aes256-cbc", 16);
		}

		/// <summary>
		/// Output layout: magic, cipher and KDF names, KDF options, a key count of 1, the public
		/// blob, then the private section, which is encrypted only when a password is given. Only
		/// aes256-cbc or no encryption can be produced.
		/// </summary>
		public static byte[] EncodeKeyWithCipher(StoredKey key, string password, string comment, string cipherName, int rounds)
		{
			string kdfName = "bcrypt";

			// A rounds value of zero or less falls back to 16.
			if (rounds <= 0) 
			{
				rounds = 16;
			}

			// A null or empty password forces an unencrypted key, whatever cipherName says.
			// Otherwise an empty cipherName means aes256-cbc, and any other name throws 283.
			if (CodecUtilities.IsNullOrEmpty(password)) 
			{
				cipherName = "none";
				kdfName = "none";
			} 
			else if (CodecUtilities.IsNullOrEmpty(cipherName)) 
			{
				cipherName = "aes256-cbc";
			} 
			else if (!CodecUtilities.EqualsIgnoreCase(cipherName, "aes256-cbc")) 
			{
				throw new MailException(283, "Cannot encode certificate: unsupported encryption algorithm " + cipherName);
			}

			byte[] cipherKey = new byte[32];
			byte[] cipherIv = new byte[16];

			// The AES block size, also used as the padding unit when the output is unencrypted.
			int blockSize = 16;

			PacketBuffer output = new PacketBuffer();
			output.WriteCString(OpenSshKeyMagic);
			output.WriteString(cipherName);
			output.WriteString(kdfName);

			try 
			{
				if (CodecUtilities.EqualsIgnoreCase(kdfName, "bcrypt")) 
				{
					// Each call uses a fresh random 16-byte salt, so encoding the same key twice
					// gives different output. Salt and rounds go into the KDF options so that a
					// decoder can derive the same key.
					byte[] salt = new byte[16];
					CryptoHelper.FillRandomBytes(salt);

					DeriveBcryptKey(password, kdfName, salt, rounds, cipherKey, cipherIv);

					PacketBuffer kdfOptions = new PacketBuffer();
					kdfOptions.WriteBuffer(salt);
					kdfOptions.WriteInt32(rounds);

					output.WriteBuffer(kdfOptions.ToArray());
				} 
				else if (CodecUtilities.EqualsIgnoreCase(kdfName, "none")) 
				{
					// With no KDF, the options field is an empty string.
					output.WriteString("");
				}

				output.WriteInt32(1);

				int paddingLength;
				PacketBuffer publicBlob = new PacketBuffer();
				PacketBuffer privateBlob = new PacketBuffer();

				// The private section opens with two copies of the same random check value, which
				// a decoder compares after decryption to detect a wrong password.
				byte[] checkBytes = new byte[4];
				CryptoHelper.FillRandomBytes(checkBytes);
				int checkInt = BitConverter.ToInt32(checkBytes, 0);
				privateBlob.WriteInt32(checkInt);
				privateBlob.WriteInt32(checkInt);

				// KeyKind codes map to RSA for 1, DSA for 2, EC for 3 and Ed for 4, as the casts
				// below show; any other value throws.
				int keyAlgorithm = key.KeyKind();
				if (keyAlgorithm == 1) 
				{
					RsaKey rsa = (RsaKey) key;
					publicBlob.WriteString("ssh-rsa");
					// The public blob writes E then N, and the private blob writes them in
					// the opposite order, matching the order each OpenSSH section expects.
					publicBlob.WriteBuffer(rsa.PublicExponent.ToByteArray());
					publicBlob.WriteBuffer(rsa.N.ToByteArray());

					output.WriteBuffer(publicBlob.ToArray());

					privateBlob.WriteString("ssh-rsa");
					privateBlob.WriteBuffer(rsa.N.ToByteArray());
					privateBlob.WriteBuffer(rsa.PublicExponent.ToByteArray());
					privateBlob.WriteBuffer(rsa.PrivateExponent.ToByteArray());
					privateBlob.WriteBuffer(rsa.Coefficient.ToByteArray());
					privateBlob.WriteBuffer(rsa.Prime1.ToByteArray());
					privateBlob.WriteBuffer(rsa.Prime2.ToByteArray());
				} 
				else if (keyAlgorithm == 2) 
				{
					publicBlob.WriteString("ssh-dss");

					DsaKey dsa = (DsaKey) key;
					publicBlob.WriteBuffer(dsa.PrimeP.ToByteArray());
					publicBlob.WriteBuffer(dsa.SubprimeQ.ToByteArray());
					publicBlob.WriteBuffer(dsa.GeneratorG.ToByteArray());
					publicBlob.WriteBuffer(dsa.PublicY.ToByteArray());

					output.WriteBuffer(publicBlob.ToArray());

					privateBlob.WriteString("ssh-dss");
					privateBlob.WriteBuffer(dsa.PrimeP.ToByteArray());
					privateBlob.WriteBuffer(dsa.SubprimeQ.ToByteArray());
					privateBlob.WriteBuffer(dsa.GeneratorG.ToByteArray());
					privateBlob.WriteBuffer(dsa.PublicY.ToByteArray());
					privateBlob.WriteBuffer(dsa.PrivateX.ToByteArray());
				} 
				else if (keyAlgorithm == 3) 
				{
					CurveHelper ecKey = (CurveHelper) key;
					int curveId = ecKey.CurveCode;
					string curveName;
					// Curve codes 0, 1 and 2 select nistp256, nistp384 and nistp521; any other
					// code throws 283.
					if (curveId == 0) 
					{
						publicBlob.WriteString("ecdsa-sha2-nistp256");
						privateBlob.WriteString("ecdsa-sha2-nistp256");
						curveName = "nistp256";
					} 
					else if (curveId == 1)
					{
						publicBlob.WriteString("ecdsa-sha2-nistp384");
						privateBlob.WriteString("ecdsa-sha2-nistp384");
						curveName = "nistp384";
					}
					else if (curveId == 2) 
					{
						publicBlob.WriteString("ecdsa-sha2-nistp521");
						privateBlob.WriteString("ecdsa-sha2-nistp521");
						curveName = "nistp521";
					}
					else 
					{
						throw new MailException(283, "Unsupported algorithm.");
					}

					// Both coordinates are padded to the curve's field size, then the point is
					// encoded once and written to both blobs.
					EcKeyData point = new EcKeyData();
					point.CurveId = curveId;
					point.X = EcKeyData.PadToLength(ecKey.PointX.ToByteArray(), point.GetFieldSize());
					point.Y = EcKeyData.PadToLength(ecKey.PointY.ToByteArray(), point.GetFieldSize());

					byte[] pointBytes = point.EncodePoint(false);
					publicBlob.WriteString(curveName);
					publicBlob.WriteBuffer(pointBytes);

					output.WriteBuffer(publicBlob.ToArray());

					privateBlob.WriteString(curveName);
					privateBlob.WriteBuffer(pointBytes);
					privateBlob.WriteBuffer(ecKey.PrivateD.ToByteArray());
				}
				else if (keyAlgorithm == 4) 
				{
					EdKey edKey = (EdKey) key;
					byte[] publicBytes = ((EdKey2) edKey.PublicPart()).GetPublicKeyBytes();
					// A _iCc value of 3 selects ssh-ed25519; any other value selects ssh-ed448.
					string algorithmName = edKey._iCc == 3 ? "ssh-ed25519" : "ssh-ed448";
					publicBlob.WriteString(algorithmName);
					publicBlob.WriteBuffer(publicBytes);

					output.WriteBuffer(publicBlob.ToArray());

					byte[] privateBytes = ((EdPrivateKey) edKey.PrivatePart()).GetPrivateKeyBytes();
					// Ed keys write the name, the public key, and the private bytes followed by
					// the public bytes. These are built in a separate buffer that is then appended
					// to the private section.
					PacketBuffer edBuffer = new PacketBuffer();
					edBuffer.WriteString(algorithmName);
					edBuffer.WriteBuffer(publicBytes);
					byte[] combined = new byte[privateBytes.Length + publicBytes.Length];
					ArrayUtil.Copy(privateBytes, 0, combined, 0, privateBytes.Length);
					ArrayUtil.Copy(publicBytes, 0, combined, privateBytes.Length, publicBytes.Length);
					edBuffer.WriteBuffer(combined);
					privateBlob.WriteBytes(edBuffer.ToArray());
				}
				else 
				{
					throw new MailException("Unsupported key algorithm.");
				}

				privateBlob.WriteString(comment);

				// Padding always adds 1 to 16 bytes, valued 1, 2, 3 and so on, to reach a multiple
				// of 16. For example, a 37-byte section gets 16 - 5 = 11 bytes, making 48, while a
				// 48-byte section gets a full 16.
				paddingLength = blockSize - privateBlob.GetLength() % blockSize;
				byte[] padding = new byte[paddingLength];

				for (int i = 0; i < paddingLength; i++) 
				{
					padding[i] = (byte) (i + 1);
				}
				privateBlob.WriteBytes(padding);

				byte[] privateData = privateBlob.ToArray();

				// Only aes256-cbc encrypts; with "none" the padded section is written as it is.
				// PaddingMode.None works because the padding above already makes the length a
				// multiple of the block size.
				if (CodecUtilities.EqualsIgnoreCase(cipherName, "aes256-cbc")) 
				{
					SymmetricAlgorithm aes = CryptoHelper.CreateSymmetricAlgorithm("aes");
					CryptoHelper.SetCipherMode(aes, CipherMode.CBC);
					CryptoHelper.SetPaddingMode(aes, PaddingMode.None);

					ICryptoTransform safeTransform = aes.CreateEncryptor(cipherKey, cipherIv);

					try 
					{
						privateData = safeTransform.TransformFinalBlock(privateData, 0, 
							privateData.Length);
					}
					catch (Exception ex) 
					{
						throw new MailException(283, MailException.GetMessageText(ex));
					}
				}

				output.WriteBuffer(privateData);
			} 
			catch (InvalidPaddingException ex) 
			{
				// An InvalidPaddingException, including DeriveBcryptKey's FIPS refusal, becomes
				// error 271.
				throw new MailException(271, "Failed to encode OpenSSH private key: " + MailException.GetMessageText
									(ex));
			}
			return output.ToArray();
		}

		/// <summary>
		/// Searches by certificate thumbprint only.
		/// </summary>
		public virtual EnvelopeOptions OpenChannel(string thumbprint) 
		{
			return FindIdentity("", "", "", null, thumbprint);
		}

		/// <summary>
		/// Searches by exact issuer name and serial number.
		/// </summary>
		public virtual EnvelopeOptions OpenNamed(string issuer, string serialNumber) 
		{
			return FindIdentity(issuer, serialNumber, "", null, null);
		}

		/// <summary>
		/// Searches by subject text, and by encoded certificate bytes when they are given.
		/// </summary>
		public virtual EnvelopeOptions OpenWithData(string subject, byte[] encoded) 
		{
			return FindIdentity("", "", subject, encoded, null);
		}

		/// <summary>
		/// Scans Certificates with whichever criteria are set, then builds the result from
		/// PublicKeyData, or from the found certificate, or throws 272 when neither applies and no
		/// key is loaded. With a key loaded but no match, an empty result is returned.
		/// </summary>
		protected internal virtual EnvelopeOptions FindIdentity(string issuer, string serialNumber, string subject,
			byte[] encoded, string thumbprint) 
		{
			CertificateEntry found = null;

			// Thumbprints are compared in lowercase, so the entry hash helpers must yield
			// lowercase hex.
			if (thumbprint != null) 
			{
				thumbprint = thumbprint.ToLower(System.Globalization.CultureInfo.InvariantCulture);
			}
			for (int i = 0; i < Certificates.GetCount(); i++) 
			{
				CertificateEntry entry = (CertificateEntry) Certificates.GetItem(i);

				if (thumbprint != null && thumbprint.Length > 0) 
				{
					// The hex length picks the hash: 32 characters for MD5, 40 for SHA-1, 64 for
					// SHA-256. Any other length throws 272 on the first entry, and with no
					// certificates it never throws.
					string hash = "";
					if (thumbprint.Length == 32) 
					{
						hash = entry.ComputeMd5Hash();
					} 
					else if (thumbprint.Length == 40) 
					{
						hash = entry.ComputeSha1Hash();
					} 
					else if (thumbprint.Length == 64) 
					{
						hash = entry.ComputeSha256Hash();
					}
					else 
					{
						throw new MailException(272, "Unsupported thumbprint hash algorithm.");
					}
		
					if (!hash.Equals(thumbprint)) 
					{
						continue;
					}
		
					found = entry;
					break;
				}
				
				// The issuer must match exactly and the serial case-insensitively. There is no
				// break, so with duplicates the last matching entry wins.
				if (issuer.Length > 0 && serialNumber.Length > 0) 
				{
					string issuerName = GetIssuerName(entry.Certificate);
					string serial = GetSerialNumber(entry.Certificate);

					if (issuerName.Equals(issuer) && serial.ToUpper(System.Globalization.CultureInfo.InvariantCulture).Equals(serialNumber.ToUpper(System.Globalization.CultureInfo.InvariantCulture))) 
					{
						found = entry;
					}
				}
				else 
				{
					string entrySubject = GetSubjectName(entry.Certificate);

					// "*" takes the first entry.
					if (subject.Equals("*")) 
					{
						found = entry;
						break;
					}
					
					// An exact, or DN-normalised, case-insensitive subject match stops the scan.
					if (CodecUtilities.EqualsIgnoreCase(entrySubject, subject) || CodecUtilities.EqualsIgnoreCase(KeyFormatter.NormalizeDistinguishedName(entrySubject), KeyFormatter.NormalizeDistinguishedName(subject))) 
					{
						found = entry;
						break;
					}
					
					// Substring matching applies only while nothing has been found, so the first
					// partial match is kept over later partial ones.
					if (found == null) 
					{
						if (entrySubject.ToLower(System.Globalization.CultureInfo.InvariantCulture).IndexOf(subject.ToLower(System.Globalization.CultureInfo.InvariantCulture), StringComparison.Ordinal) > -1 ||
							KeyFormatter.NormalizeDistinguishedName(entrySubject).ToLower(System.Globalization.CultureInfo.InvariantCulture).IndexOf(KeyFormatter.NormalizeDistinguishedName(subject.ToLower(System.Globalization.CultureInfo.InvariantCulture)), StringComparison.Ordinal) > -1) 
						{
							found = entry;
						}
					}
				
					// Matching encoded bytes replace any partial subject match found so far.
					if (CodecUtilities.BytesEqual(encoded, GetEncodedCertificate(entry.Certificate))) 
					{
						found = entry;
					}
				}
			}

			EnvelopeOptions result = new EnvelopeOptions();
			
			// A stored public key takes precedence over a found certificate. The algorithm label
			// goes into the password slot, and the three fingerprints are computed over the key
			// bytes.
			if (PublicKeyData != null && PublicKeyData.Length > 0) 
			{
				result.SetData(PublicKeyData);

				if (PrivateKey.KeyKind() == 1) 
				{
					result.SetPassword("RSA_RSA");
				} 
				else if (PrivateKey.KeyKind() == 2) 
				{
					result.SetPassword("X957_DSA");
				} 
				else if (PrivateKey.KeyKind() == 3) 
				{
					result.SetPassword("IdEcPublicKey");
				}
				else if (PrivateKey.KeyKind() == 4) 
				{
					result.SetPassword("EdDSA");
				}
				
				byte[] keyBytes = (byte[]) NoBytes;

				// Non-PEM data is fingerprinted after EnsureSignedPrefix; PEM data is first
				// unwrapped by UnwrapPrivateKeyEnvelope.
				if (!KeyFormatter.PemBlockRegex.FindMatches(CodecUtilities.DecodeLatin1Bytes(PublicKeyData)).HasAnyMatch()) 
				{
					keyBytes = KeyFormatter.EnsureSignedPrefix(PublicKeyData);
				} 
				else 
				{
					keyBytes = KeyFormatter.UnwrapPrivateKeyEnvelope(PublicKeyData);
				}

				result.SetLocation(KeyFormatter.ComputeHashHex("MD5", keyBytes));
				result.SetHost(KeyFormatter.ComputeHashHex("SHA1", keyBytes));
				result.SetResource(KeyFormatter.ComputeHashHex("SHA256", keyBytes));

				if (PrivateKey != null) 
				{
					result.SetIterations(PrivateKey.IterationCount());
				}
			} 
			else if (found != null) 
			{
				SubjectName = GetSubjectName(found.Certificate);

				// For types 20 and 21 the key is chosen now, from the store entry matching the
				// found subject, and it replaces PrivateKey and Attributes.
				if (bcfksStore != null) 
				{
					bcfksStore.SelectBySubject(SubjectName);
					PrivateKey = KeyFormatter.ToDotNetKey(bcfksStore.CurrentKeyContainer(), Alias);
					Attributes = bcfksStore.CurrentKeyContainer().Attributes;
				}

				byte[] certBytes = GetEncodedCertificate(found.Certificate);
				result.SetData(certBytes);
				// Values go into slots by position, not by setter name. SetSubject gets the
				// not-before date, SetIssuer the not-after date, SetRecipient the issuer name and
				// SetPadding the subject name.
				result.SetSubject(GetValidFrom(found.Certificate));
				result.SetIssuer(GetValidTo(found.Certificate));
				result.SetParameters(GetExtensionData(found.Certificate));
				result.SetRecipient(GetIssuerName(found.Certificate));
				result.SetToken(GetIssuerHexSerial(found.Certificate));
				result.SetSender(found.LocalKeyId);
				result.SetPassword(GetPublicKeyAlgorithm(found.Certificate));
				result.SetIterations(GetPublicKeySize(found.Certificate));
				result.SetAlgorithm(GetSerialNumber(found.Certificate));
				result.SetMode(GetSignatureAlgorithm(found.Certificate));
				result.SetPadding(SubjectName);
				result.SetIdentifier(GetSubjectKeyId(found.Certificate));

				result.SetLocation(KeyFormatter.ComputeHashHex("MD5", certBytes));
				result.SetHost(KeyFormatter.ComputeHashHex("SHA1", certBytes));
				result.SetResource(KeyFormatter.ComputeHashHex("SHA256", certBytes));
				result.SetSignature(GetVersionName(found.Certificate));
				result.SetComment(found.FriendlyName);
				result.SetEnabled(found.IsLoaded);
			} 
			else if (PrivateKey == null) 
			{
				throw new MailException(272, "Cannot find specified certificate.");
			}

			// Set for every returned result, including an empty one.
			LastResult = result.GetData();

			return result;
		}

		public virtual void SetName(string name) 
		{
			throw new MailException(ErrorNotImplemented, "Not implemented.");
		}

		protected internal byte[] GetEncodedCertificate(CertificateBlob cert) 
		{
			return CodecUtilities.CopyBytesOrEmpty(cert.GetBytes());
		}

		protected internal string GetValidFrom(CertificateBlob cert) 
		{
			// Both validity bounds are formatted with the pattern dd-MMM-yyyy HH:mm:ss.
			return DateTimeHelper.FormatDate(KeyFormatter.ParseAsn1Time(cert.certificate.tbsCertificate.validity.notBefore.typeTag, cert.certificate.tbsCertificate.validity.notBefore._SkA), "dd-MMM-yyyy HH:mm:ss");
		}

		protected internal string GetValidTo(CertificateBlob cert) 
		{
			return DateTimeHelper.FormatDate(KeyFormatter.ParseAsn1Time(cert.certificate.tbsCertificate.validity.notAfter.typeTag, cert.certificate.tbsCertificate.validity.notAfter._SkA), "dd-MMM-yyyy HH:mm:ss");
		}

		protected internal ObjectList GetExtensionData(CertificateBlob cert) 
		{
			// A certificate without an extensions field yields an empty list.
			if (cert.certificate.tbsCertificate.extensions.IsPresent) 
			{
				ExtensionList extensions = new ExtensionList();
				extensions.Decode(cert.certificate.tbsCertificate.extensions.contentBytes);

				return KeyFormatter.ToExtensions(extensions);
			}

			return new ObjectList();
		}

		protected internal string GetIssuerName(CertificateBlob cert) 
		{
			return KeyFormatter.FormatDistinguishedName(cert.certificate.tbsCertificate.issuer.entries);
		}

		protected internal string GetIssuerHexSerial(CertificateBlob cert) 
		{
			return KeyFormatter.FormatRdnSequence(cert.certificate.tbsCertificate.issuer.entries, true);
		}

		protected internal static string GetPublicKeyInfo(CertificateBlob cert) 
		{
			return KeyFormatter.ExportPublicKeyPem(cert.certificate.tbsCertificate.subjectPublicKeyInfo);
		}

		protected internal string GetPublicKeyAlgorithm(CertificateBlob cert) 
		{
			return KeyFormatter.GetKeyAlgorithmName(cert.certificate.tbsCertificate.subjectPublicKeyInfo);
		}

		protected internal int GetPublicKeySize(CertificateBlob cert) 
		{
			return KeyFormatter.GetPublicKeyBits(cert.certificate.tbsCertificate.subjectPublicKeyInfo);
		}

		protected internal string GetSerialNumber(CertificateBlob cert) 
		{
			// The serial hex is padded with leading zeros to two digits per content byte. For
			// example, content bytes 00 0A give BigNumber hex "A", which is padded to "000A".
			byte[] serialBytes = cert.certificate.tbsCertificate.serialNumber.contentBytes;
            string serial = new BigNumber(1, serialBytes).ToString(16).ToUpper(System.Globalization.CultureInfo.InvariantCulture);
			
			for(int i = serial.Length; i < serialBytes.Length * 2; i++)
			{
				serial = "0" + serial;				
			}
			
			return serial;
		}
		
		protected internal string GetSignatureAlgorithm(CertificateBlob cert) 
		{
			return KeyFormatter.GetSignatureAlgorithmName(cert.certificate.signatureAlgorithm.algorithmOid.Oid);
		}

		protected internal static string GetSubjectName(CertificateBlob cert) 
		{
			return KeyFormatter.FormatDistinguishedName(cert.certificate.tbsCertificate.subject.entries);
		}

		protected internal static string GetSubjectKeyId(CertificateBlob cert) 
		{
			return KeyFormatter.FormatRdnSequence(cert.certificate.tbsCertificate.subject.entries, true);
		}

		protected internal string GetVersionName(CertificateBlob cert) 
		{
			// Decoded version 0, 1 or 2 maps to V1, V2 or V3; any other value gives an empty
			// string.
			switch (cert.certificate.tbsCertificate.versionHolder.inner.DecodedValue) 
			{
				case 0:
					return "V1";
				case 1:
					return "V2";
				case 2:
					return "V3";
				default:
					return "";
			}
        }

        /// <summary>
        /// Returns the private part of the loaded key, or null; name is not used.
        /// </summary>
        public virtual AsymmetricKey GetSession(string name) 
		{
			if (PrivateKey != null) 
			{
				return PrivateKey.PrivatePart();
			}
			
			return null;
		}

		/// <summary>
		/// A loaded key returns at once, before any certificate search. Otherwise "*" matches every
		/// entry, so the last one wins, and an exact subject match replaces the current choice. A
		/// case-sensitive substring match counts only while nothing is chosen, equal encoded bytes
		/// override, and no match yields null.
		/// </summary>
		public virtual CryptoKey GetCipher(string subject, byte[] encoded) 
		{
			if (PrivateKey != null) 
			{
				return PrivateKey.PublicPart();
			}
			
			CertificateEntry match = null;
			for (int i = 0; i < Certificates.GetCount(); i++) 
			{
				CertificateEntry entry = (CertificateEntry) Certificates.GetItem(i);

				if (subject.Equals("*")) 
				{
					match = entry;
				} 
				else if (GetSubjectName(entry.Certificate).Equals(subject)) 
				{
					match = entry;
				} 
				else if (match == null && GetSubjectName(entry.Certificate).IndexOf(subject, StringComparison.Ordinal) > -1) 
				{
					match = entry;
				}

				if (CodecUtilities.BytesEqual(encoded, GetEncodedCertificate(entry.Certificate))) 
				{
					match = entry;
				}
			}

			return ToCryptoKey(match != null ? match.Certificate : null);
		}

		protected internal CryptoKey ToCryptoKey(CertificateBlob cert) 
		{
			if (cert == null) 
			{
				return (CryptoKey) null;
			}
			
			return KeyFormatter.ImportPublicKey(cert.certificate.tbsCertificate.subjectPublicKeyInfo);
		}

		/// <summary>
		/// Matches entries as GetCipher does, but prefers a matching certificate's key over
		/// PrivateKey. With neither, the PEM of an empty byte array is returned.
		/// </summary>
		public virtual string Hash(string subject, byte[] encoded) 
		{
			CertificateEntry match = null;
			for (int i = 0; i < Certificates.GetCount(); i++) 
			{
				CertificateEntry entry = (CertificateEntry) Certificates.GetItem(i);

				if (subject.Equals("*")) 
				{
					match = entry;
				} 
				else if (GetSubjectName(entry.Certificate).Equals(subject)) 
				{
					match = entry;
				} 
				else if (match == null && GetSubjectName(entry.Certificate).IndexOf(subject, StringComparison.Ordinal) > -1) 
				{
					match = entry;
				}

				if (CodecUtilities.BytesEqual(encoded, GetEncodedCertificate(entry.Certificate))) 
				{
					match = entry;
				}
			}


			byte[] res = (byte[]) NoBytes;

			CryptoKey publicKey = null;
						
			if (match != null && match.Certificate != null) 
			{
				publicKey = ToCryptoKey(match.Certificate);

				GetPublicKeyAlgorithm(match.Certificate);
			} 
			else if (PrivateKey != null) 
			{
				publicKey = PrivateKey.PublicPart();				
			}

			if (publicKey != null) 
			{
				res = publicKey.GetKeyBuffer();
			}

			return CodecUtilities.DecodeUtf8Bytes(CodecUtilities.EncodePemLabeled(res, "PUBLIC KEY"));
		}

		/// <summary>
		/// Type 22 keys are refused with error 288. Any failure while building the PEM returns null
		/// instead of throwing, and a key without a private part gives the PEM of an empty byte
		/// array.
		/// </summary>
		public virtual string GetPath(string name) 
		{
			if (EncodingType == 22) 
			{
				throw new MailException(288, "PKCS#11 private key cannot be exported");
			}

			try 
			{
				if (PrivateKey == null) 
				{
					return null;
				}
				
				AsymmetricKey privateKey = PrivateKey.PrivatePart();
				byte[] res = (byte[]) NoBytes;

				if (privateKey != null) 
				{
					res = privateKey.GetKeyBuffer();
				}

				return CodecUtilities.DecodeUtf8Bytes(CodecUtilities.EncodePemLabeled(res, "PRIVATE KEY"));
			} 
			catch (Exception) 
			{

			}

			return null;
		}

		/// <summary>
		/// For type 22 the answer is whether the PKCS11_PRIVATE_KEY_HANDLE attribute converts to a
		/// non-zero number. A conversion failure ends as false through the catch.
		/// </summary>
		public virtual bool HasItem(string name) 
		{
			try 
			{
				if (EncodingType == 22) 
				{
					return Convert.ToUInt64(SystemUtil.GetDictionaryValue(Attributes, "PKCS11_PRIVATE_KEY_HANDLE")) != 0;
				}

				if (PrivateKey == null) 
				{
					return false;
				}
				
				return PrivateKey.PrivatePart() != null;
			} 
			catch (Exception) 
			{

			}

			return false;
		}

		public virtual string GetToken(string name) 
		{
			return "";
		}

		/// <summary>
		/// Returns the loaded key's KeyKind, -1 when only certificates are loaded, and 0 when
		/// nothing is.
		/// </summary>
		public virtual int GetCount()
		{
			if (PrivateKey == null) 
			{
				if (Certificates.GetCount() > 0) 
				{
					return -1;
				}

				return 0;
			}

			return PrivateKey.KeyKind();
		}

		/// <summary>
		/// Picks the last entry whose LocalKeyId matches, falling back to the first certificate,
		/// then appends issuer certificates through AddIssuerChain. An empty store gives an empty
		/// array.
		/// </summary>
		public virtual Certificate2[] GetMessages(string localKeyId) 
		{
			ObjectList chain = new ObjectList();
			CertificateBlob cert = null;

			for (int i = 0; i < Certificates.GetCount(); i++)
			{
				CertificateEntry entry = (CertificateEntry) Certificates.GetItem(i);
				if (entry.LocalKeyId.Equals(localKeyId))
				{
					cert = entry.Certificate;
				}
			}

			if (cert == null && Certificates.GetCount() > 0)
			{
				cert = ((CertificateEntry) Certificates.GetItem(0)).Certificate;
			}

			if (cert != null) 
			{
				chain.Add(new Certificate2(CodecUtilities.EncodePemLabeled(GetEncodedCertificate(cert), "CERTIFICATE")));
				AddIssuerChain(cert, chain);
			}

			return (Certificate2[]) chain.ToArray(typeof(Certificate2));
		}

		/// <summary>
		/// Walks up the chain and stops at a certificate whose subject equals its issuer. Otherwise
		/// it tries each entry whose subject equals this issuer and keeps the first that verifies
		/// this certificate's signature, then recurses from it. A failed check or an
		/// InvalidPaddingException moves on to the next candidate.
		/// </summary>
		private void AddIssuerChain(CertificateBlob cert, ObjectList chain) 
		{
            string subject = GetSubjectName(cert);
            string issuer = GetIssuerName(cert);
			
            if (subject.Equals(issuer)) 
			{
				return;
			}

			for (int i = 0; i < Certificates.GetCount(); i++) 
			{
				CertificateEntry entry = (CertificateEntry) Certificates.GetItem(i);

                string entrySubject = GetSubjectName(entry.Certificate);

                if (issuer.Equals(entrySubject)) 
				{
                    Certificate2 issuerCert = new Certificate2(CodecUtilities.EncodePemLabeled(GetEncodedCertificate(entry.Certificate), "CERTIFICATE"));

                    try 
					{
						if (KeyFormatter.VerifyCertificateSignature(cert.certificate, issuerCert)) 
						{
							chain.Add(issuerCert);
							AddIssuerChain(entry.Certificate, chain);
							break;
						}
                    }  
					catch (InvalidPaddingException) 
					{
                        
                    }
				}
			}
		}

		/// <summary>
		/// Reports each certificate in list order as PEM, with its subject, issuer and serial.
		/// </summary>
		public virtual void SetHandler(CertificateManager manager) 
		{
			for (int i = 0; i < Certificates.GetCount(); i++) 
			{
				CertificateBlob cert = ((CertificateEntry) Certificates.GetItem(i)).Certificate;
				manager.ReportCertificateListing(CodecUtilities.EncodePemLabeled(GetEncodedCertificate(cert), "CERTIFICATE"), GetSubjectName(cert), GetIssuerName(cert),
					GetSerialNumber(cert), false);
			}
		}

		/// <summary>
		/// This method and the ones after it always throw ErrorNotImplemented.
		/// </summary>
		public virtual void Connect(string host, int port, int flags, int timeout, Certificate2 certificate, EnvelopeOptions options, ObjectList items, string user, int mode, string password, string target)
		{
			throw new MailException(ErrorNotImplemented, "Functionality not available");
		}

		public virtual byte[] ReadData(string name)
		{
			throw new MailException(ErrorNotImplemented, "Functionality not available");
		}

		public virtual void SetKeyPassword(string name, string oldPassword, string newPassword, int flags)
		{
			throw new MailException(ErrorNotImplemented, "Functionality not available");
		}

		public virtual void WriteData(byte[] data, string name, string password, int flags)
		{
			throw new MailException(ErrorNotImplemented, "Functionality not available");
		}

		public virtual void ConnectAsync(string host, int port, int flags, int timeout, Certificate2 certificate, EnvelopeOptions options, ObjectList items, string user, int mode, string password)
		{
			throw new MailException(ErrorNotImplemented, "Functionality not available");
		}

		public virtual string FormatLine(byte[] data, int offset, int length, int flags, string format)
		{
			throw new MailException(ErrorNotImplemented, "Functionality not available");
		}

		public virtual IntPtr GetHandle()
		{
			throw new MailException(ErrorNotImplemented, "Functionality not available");
		}

		public virtual void SetTimeout(IntPtr handle)
		{
			throw new MailException(ErrorNotImplemented, "Functionality not available");
		}		
	}
}
