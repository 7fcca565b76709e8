/*
 * Manages one working X.509 certificate and the store it comes from. It creates certificates (with
 * no issuer, or signed by the current one), imports and exports them, lists store contents and
 * chains, and builds and signs certificate signing requests. Callers first pick a store through
 * storeType, certificateData and password, then call an operation; operations that produce a
 * certificate install it through SetCertificate, which also reloads defaultExtensions.
 * GetOrSetConfig reaches the fields by name, sending usage and alternative-name values to the
 * certificate when one is set and to customExtensions otherwise. Results leave through
 * outputBytes, listingWriter with ICertificateEvents callbacks, and a level-filtered log.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Asn1Codec
{
	using Support;

		/// <summary>
		/// Relies on EmptyBytes for the fallback GetOrSetConfig, the error-code constants and
		/// PendingException; configuration names not matched here go to the base class.
		/// </summary>
		internal class CertificateManager : EmptyBytes
		{

			/// <summary>
			/// Used both as the separator between the two key encodings returned for CreatedKey and
			/// as the suffix LogMessage strips from messages.
			/// </summary>
			internal const string NewLine = "\r\n";
			public const string InfoCategory = "Info";

			/// <summary>
			/// True only when the base reports the native API as available and this instance is not
			/// currently set to the internal API. ImportIntoSystemStore refuses to import in that
			/// case.
			/// </summary>
			internal bool IsNativeStoreUsed()
			{
				return EmptyBytes.NativeApiAvailable && !this.useInternalSecurityApi;
			}

			/// <summary>
			/// Passed to the store's WriteData when a signed CSR is imported; exposed as
			/// CertKeyType.
			/// </summary>
			private int keyType;

			/// <summary>
			/// Only stored and returned; nothing in this class reads it otherwise.
			/// </summary>
			private int pendingFlags;

			/// <summary>
			/// Chooses the store everywhere: 0 and 1 are the Windows user and machine stores (per
			/// the log text), 2 writes the created PFX to the file named by certificateData, 3
			/// keeps it in certificateData, 11 and 12 open a PKCS7 store, and 22 scans PKCS#11
			/// tokens.
			/// </summary>
			private int storeType;

			/// <summary>
			/// Passed unchanged, together with validityTime, to certificate creation, issuing and
			/// CSR signing; it starts at 0.
			/// </summary>
			private int validityOffset;

			private bool replaceKey;

			private bool encodeExportedCert;

			/// <summary>
			/// Recreated at the start of each listing call. The Report* methods append to it, so
			/// they must not run before a listing call has created it.
			/// </summary>
			private System.IO.StringWriter listingWriter;

			/// <summary>
			/// Stays null when the event sink does not implement ICertificateEvents; the Report*
			/// methods then only write to the listing.
			/// </summary>
			private ICertificateEvents events;

			public const int DefaultKeyBits = 2048;

			private int requestUsageFlags;

			/// <summary>
			/// CreateCertificate switches this on for some key algorithms and restores it
			/// afterwards, so it reads differently during that call.
			/// </summary>
			public bool useInternalSecurityApi;

			/// <summary>
			/// When true, a JWK export first stores the certificate chain as an "x5c" attribute.
			/// </summary>
			private bool jwkExportX5c;

			private void Initialize()
			{
			}

			internal CertificateManager(object eventSink, object owner) : this(eventSink, owner, false)
			{
			}

			private Certificate2 certificate = new Certificate2();

			/// <summary>
			/// Replaced with the certificate's own extensions each time a non-null certificate is
			/// set. CSRs always use it; creation uses it only when customExtensions is empty.
			/// </summary>
			private ObjectList defaultExtensions = new ObjectList();

			/// <summary>
			/// Each entry is a BinaryAttachment whose name is the OID, whose data is the encoded
			/// value and whose inline flag is the criticality.
			/// </summary>
			private ObjectList customExtensions = new ObjectList();

			private int keyLength = DefaultKeyBits;

			/// <summary>
			/// Value 3 is logged as CERT_STORE_ADD_REPLACE_EXISTING by GetImportActionName; this
			/// class only logs it.
			/// </summary>
			private int importCertAction = 3;

			/// <summary>
			/// 99 is a sentinel: with it, ImportCertificate skips ValidateImportStoreType.
			/// </summary>
			private int importCertStoreType = 99;

			private int validityTime = 365;

			private string certComment = "";

			private string subjectName = "";

			private string serialNumber = "";

			private string signatureAlgorithm = "SHA256";

			private string publicKeyAlgorithm = "";

			private string password = "";

			private string csp = "Microsoft Base Cryptographic Provider v1.0";

			/// <summary>
			/// Its meaning depends on storeType: a store name for 0 and 1 (defaulting to the UTF-8
			/// bytes of "MY"), a file path for 2, and the PFX bytes themselves for 3.
			/// </summary>
			private byte[] certificateData = CodecUtilities.EncodeUtf8Bytes("MY");

			/// <summary>
			/// Holds the result of the last WriteCertificateFile or ExportCertificate. It is set
			/// before any file write, so ExportedCert returns it even when no file name is given.
			/// </summary>
			private byte[] outputBytes = EmptyBytes.Empty;

			/// <summary>
			/// A semicolon-separated list of candidate CA bundle paths; this class only stores and
			/// returns it.
			/// </summary>
			private string caCertFilePaths = "/etc/ssl/ca-bundle.pem;/etc/pki/tls/certs/ca-bundle.crt;/etc/ssl/certs/ca-certificates.crt;/etc/pki/tls/cacert.pem";

			private string requestSubjectAltNames = "";

			private string requestExtendedKeyUsage = "";

			private string exportFormat = "PFX";

			private string certificateOutputFormat = "PEM";

			private bool exportPrivateKey = true;

			/// <summary>
			/// Holds the key set through CSRKey under the name "CSRKey" and the key made by
			/// GenerateKeyPair.
			/// </summary>
			private Pkcs12Store2 keyStore = new Pkcs12Store2();

			/// <summary>
			/// Messages whose level is above this are dropped. The default of 1 lets LogInfo
			/// through, while LogCertificateContent needs 3 or more.
			/// </summary>
			private int logLevel = 1;

			/// <summary>
			/// The events sink is kept only if it implements ICertificateEvents. Initialize runs
			/// only for the non-internal API and currently does nothing. ResetState then gives the
			/// default store settings and a tick-based serial number.
			/// </summary>
			internal CertificateManager(object eventSink, object owner, bool useInternalApi) : base(owner)
			{
				if (eventSink is ICertificateEvents)
				{
					this.events = ((ICertificateEvents)(eventSink));
				}
				this.useInternalSecurityApi = useInternalApi;
				if (!useInternalApi)
				{
					this.Initialize();
				}
				this.ResetState();
			}

			/// <summary>
			/// Runs the bytes through TransformBytesNoFlag with mode 8, then decodes the result as
			/// UTF-8.
			/// </summary>
			private string DecodeText(byte[] data)
			{
				return CodecUtilities.DecodeUtf8Bytes(CodecUtilities.TransformBytesNoFlag(8, ((byte[]) data)));
			}

			internal ObjectList GetDefaultExtensions()
			{
				return defaultExtensions;
			}

			internal Certificate2 GetCertificate()
			{
				return certificate;
			}

			/// <summary>
			/// A null value clears the certificate but leaves defaultExtensions as they were. A
			/// non-null value replaces them with the certificate's loaded extensions.
			/// </summary>
			internal void SetCertificate(Certificate2 value)
			{
				certificate = value;
				if (value != null)
				{
					defaultExtensions = value.LoadExtensions();
				}
			}

			internal void SetStoreType(int value)
			{
				storeType = value;
			}

			internal int GetStoreType()
			{
				return storeType;
			}

			internal void SetCertificateData(byte[] value)
			{
				// value must be non-null because its Length is read; the whole array is copied
				// through SetCertificateDataRange.
				SetCertificateDataRange(value, 0, value.Length);
			}

			internal void SetCertificateDataRange(byte[] value, int offset, int length)
			{
				certificateData = CodecUtilities.SliceBytes(value, offset, length);
			}

			internal byte[] GetCertificateData()
			{
				return certificateData;
			}

			internal void SetPassword(string value)
			{
				password = value;
			}

			internal string GetPassword()
			{
				return password;
			}

			internal int GetValidityTime()
			{
				return validityTime;
			}

			internal void SetValidityTime(int value)
			{
				validityTime = value;
			}

			internal int GetKeyLength()
			{
				return keyLength;
			}

			internal void SetKeyLength(int value)
			{
				keyLength = value;
			}

			internal int GetKeyType()
			{
				return keyType;
			}

			internal void SetKeyType(int value)
			{
				keyType = value;
			}

			internal string GetCsp()
			{
				return csp;
			}

			internal void SetCsp(string value)
			{
				csp = value;
			}

			internal int GetPendingFlags()
			{
				return pendingFlags;
			}

			internal void SetPendingFlags(int value)
			{
				pendingFlags = value;
			}

			internal void SetSubjectName(string value)
			{
				subjectName = (value != null) ? value : "";
			}

			/// <summary>
			/// A null value is stored as an empty string. The value passes through
			/// TransformUtf8ToString with mode 8 before it is kept.
			/// </summary>
			internal void SetSerialNumber(string value)
			{
				if (value == null)
				{
					value = "";
				}
				serialNumber = CodecUtilities.TransformUtf8ToString(8, value);
			}

			internal void SetSignatureAlgorithm(string value)
			{
				signatureAlgorithm = (value != null) ? value : "";
			}

			internal string GetSignatureAlgorithm()
			{
				return signatureAlgorithm;
			}

			internal void SetPublicKeyAlgorithm(string value)
			{
				publicKeyAlgorithm = (value != null) ? value : "";
			}

			internal string GetPublicKeyAlgorithm()
			{
				return publicKeyAlgorithm;
			}

			internal string GetCaCertFilePaths()
			{
				return caCertFilePaths;
			}

			internal void SetCaCertFilePaths(string value)
			{
				caCertFilePaths = value;
			}

			internal string GetExportFormat()
			{
				return exportFormat;
			}

			internal void SetExportFormat(string value)
			{
				exportFormat = value;
			}

			internal bool GetExportPrivateKey()
			{
				return exportPrivateKey;
			}

			internal void SetExportPrivateKey(bool value)
			{
				exportPrivateKey = value;
			}

			internal byte[] GetOutputBytes()
			{
				return outputBytes;
			}

			/// <summary>
			/// Maps "OpenSSHPublicKey" (in any case) to "OpenSSH" for the exporter; any other value
			/// is passed through as set.
			/// </summary>
			internal string GetOutputFormatName()
			{
				if (CodecUtilities.EqualsIgnoreCase(certificateOutputFormat, "OpenSSHPublicKey"))
				{
					return "OpenSSH";
				}
				return certificateOutputFormat;
			}

			protected internal override string GetOrSetConfig(PropertyRequest request)
			{
				if (request.Matches("CertValidityTime"))
				{
					if (request.IsQuery())
					{
						return "" + GetValidityTime();
					}
					SetValidityTime(request.GetInt());
				}
				else if (request.Matches("CertValidityOffset"))
				{
					if (request.IsQuery())
					{
						return "" + validityOffset;
					}
					validityOffset = request.GetInt();
				}
				else if (request.Matches("CertKeyLength"))
				{
					if (request.IsQuery())
					{
						return "" + GetKeyLength();
					}
					SetKeyLength(request.GetInt());
				}
				else if (request.Matches("CSP"))
				{
					if (request.IsQuery())
					{
						return GetCsp();
					}
					SetCsp(request.GetValue());
				}
				else if (request.Matches("CertKeyType"))
				{
					if (request.IsQuery())
					{
						return "" + GetKeyType();
					}
					SetKeyType(request.GetInt());
				}
				else if (request.Matches("CertFriendlyName"))
				{
					// A set of CertFriendlyName is ignored, and a query with no certificate
					// returns "".
					if (request.IsQuery() && certificate != null)
					{
						return certificate.GetSubjectName();
					}
				}
				else if (request.Matches("CertificateOutputFormat"))
				{
					if (request.IsQuery())
					{
						return certificateOutputFormat;
					}
					certificateOutputFormat = request.GetValue();
				}
				else if (request.Matches("ExportFormat"))
				{
					if (request.IsQuery())
					{
						return exportFormat;
					}
					exportFormat = request.GetValue();
					// Setting a new export format turns private-key export back on, so it must be
					// cleared again after each ExportFormat change if it is not wanted.
					exportPrivateKey = true;
				}
				else if (request.Matches("CertComment"))
				{
					if (request.IsQuery())
					{
						return certComment;
					}
					certComment = request.GetValue();
				}
				else if (request.Matches("ImportCertAction"))
				{
					if (request.IsQuery())
					{
						return "" + importCertAction;
					}
					importCertAction = request.GetInt();
				}
				else if (request.Matches("CertSignatureAlgorithm"))
				{
					if (request.IsQuery())
					{
						return GetSignatureAlgorithm();
					}
					SetSignatureAlgorithm(request.GetValue());
				}
				else if (request.Matches("CertPublicKeyAlgorithm"))
				{
					if (request.IsQuery())
					{
						return GetPublicKeyAlgorithm();
					}
					SetPublicKeyAlgorithm(request.GetValue());
				}
				else if (request.Matches("ReplaceKey"))
				{
					if (request.IsQuery())
					{
						return "" + replaceKey;
					}
					replaceKey = request.GetBool();
				}
				else if (request.Matches("KeyFormat"))
				{
					if (request.IsQuery())
					{
						return "" + KeyFormatter.Counter;
					}
					// KeyFormatter.Counter is static, so this setting affects every instance, not
					// just this manager.
					KeyFormatter.Counter = request.GetInt();
				}
				else if (request.Matches("RequestSubjectAltNames"))
				{
					if (request.IsQuery())
					{
						return requestSubjectAltNames;
					}
					requestSubjectAltNames = request.GetValue();
				}
				else if (request.Matches("RequestUsageFlags"))
				{
					if (request.IsQuery())
					{
						return "" + requestUsageFlags;
					}
					requestUsageFlags = request.GetInt();
				}
				else if (request.Matches("RequestExtendedKeyUsage"))
				{
					if (request.IsQuery())
					{
						return requestExtendedKeyUsage;
					}
					requestExtendedKeyUsage = request.GetValue();
				}
				else if (request.Matches("CertUsageFlags"))
				{
					if (request.IsQuery())
					{
						// The usage value is read from the certificate's key-usage extension or
						// from the custom one and turned into a number by ComputeKeyIdentifier. If
						// neither exists, null is passed.
						return "" + KeyFormatter.ComputeKeyIdentifier(((certificate != null) ? certificate.GetExtensionValue("2.5.29.15") : GetCustomExtension("2.5.29.15")));
					}
					if (certificate != null)
					{
						// The certificate is marked new only while the setter runs. The earlier
						// flag is restored in finally even if the setter throws; the same pattern
						// repeats for the other certificate-side setters below.
						bool wasNew = certificate.IsNewCertificate();
						try
						{
							certificate.SetIsNew(true);
							certificate.SetKeyUsageFlags(request.GetInt());
						}
						finally
						{
							certificate.SetIsNew(wasNew);
						}
					}
					else
					{
						// A flag value of 0 yields null, which makes SetCustomExtension remove the
						// key-usage entry. Any other value is wrapped as a BIT STRING of the
						// integer encoded to width 2.
						byte[] usageBytes = (request.GetInt() == 0) ? null : new BitStringElement
						{
							Bits = CodecUtilities.EncodeIntFixed(request.GetInt(), 2)
						}.Encode();
						SetCustomExtension("2.5.29.15", usageBytes);
					}
				}
				else if (request.Matches("CertUsage"))
				{
					if (request.IsQuery())
					{
						return KeyFormatter.FormatKeyUsage(KeyFormatter.ComputeKeyIdentifier(((certificate != null) ? certificate.GetExtensionValue("2.5.29.15") : GetCustomExtension("2.5.29.15"))));
					}
					if (certificate != null)
					{
						bool wasNew = certificate.IsNewCertificate();
						try
						{
							certificate.SetIsNew(true);
							certificate.SetKeyUsageDescription(request.GetValue());
						}
						finally
						{
							certificate.SetIsNew(wasNew);
						}
					}
					else
					{
						// Without a certificate, the usage names become the same flag set that
						// CertUsageFlags takes, kept as the custom key-usage extension.
						int usage = KeyFormatter.ParseKeyUsage(request.GetValue());
						byte[] usageBytes = (usage == 0) ? null : new BitStringElement
						{
							Bits = CodecUtilities.EncodeIntFixed(usage, 2)
						}.Encode();
						SetCustomExtension("2.5.29.15", usageBytes);
					}
				}
				else if (request.Matches("SubjectAltNames") || request.Matches("CertSubjectAltNames"))
				{
					if (request.IsQuery())
					{
						// With no extension present on either side, the query returns "" instead
						// of formatting null.
						byte[] altNames = (certificate != null) ? certificate.GetExtensionValue("2.5.29.17") : GetCustomExtension("2.5.29.17");
						if (altNames != null)
						{
							return KeyFormatter.FormatSubjectAltNames(altNames);
						}
						return "";
					}
					if (certificate != null)
					{
						bool wasNew = certificate.IsNewCertificate();
						try
						{
							certificate.SetIsNew(true);
							certificate.SetSubjectAltNames(request.GetValue());
						}
						finally
						{
							certificate.SetIsNew(wasNew);
						}
					}
					else
					{
						// An empty or null value removes the custom alternative-name extension;
						// otherwise the parsed list is encoded and stored.
						byte[] altNameBytes = CodecUtilities.IsNullOrEmpty(request.GetValue()) ? null : KeyFormatter.ParseSubjectAltNames(request.GetValue()).Encode();
						SetCustomExtension("2.5.29.17", altNameBytes);
					}
				}
				else if (request.Matches("CertExtendedKeyUsage"))
				{
					if (request.IsQuery())
					{
						return KeyFormatter.DecodeStringList(((certificate != null) ? certificate.GetExtensionValue("2.5.29.37") : GetCustomExtension("2.5.29.37")));
					}
					if (certificate != null)
					{
						bool wasNew = certificate.IsNewCertificate();
						try
						{
							certificate.SetIsNew(true);
							certificate.SetExtendedKeyUsage(request.GetValue());
						}
						finally
						{
							certificate.SetIsNew(wasNew);
						}
					}
					else
					{
						// An empty value removes the custom extended-key-usage entry; otherwise
						// the list string is encoded and stored.
						byte[] ekuBytes = CodecUtilities.IsNullOrEmpty(request.GetValue()) ? null : KeyFormatter.EncodeStringList(request.GetValue());
						SetCustomExtension("2.5.29.37", ekuBytes);
					}
				}
				else if (request.Matches("CertIsGenerated") && request.IsQuery())
				{
					// Reports whether a certificate is set and holds a private key; this is
					// query-only.
					return ((certificate != null) && certificate.IsPrivateKeyPresent()).ToString();
				}
				else if (request.Matches("ExportedCert"))
				{
					// This branch answers both query and set with the last output. Output
					// containing high bytes is first passed through TransformBytesNoFlag mode 8,
					// so the Latin-1 text stays printable.
					return CodecUtilities.DecodeLatin1Bytes((CodecUtilities.ContainsHighBytes(outputBytes)) ? CodecUtilities.TransformBytesNoFlag(8, outputBytes) : outputBytes);
				}
				else if (request.Matches("SavedCert") && request.IsQuery())
				{
					return CodecUtilities.DecodeLatin1Bytes((CodecUtilities.ContainsHighBytes(outputBytes)) ? CodecUtilities.TransformBytesNoFlag(8, outputBytes) : outputBytes);
				}
				else if (request.Matches("JWKAlgorithm"))
				{
					if (request.IsQuery())
					{
						if (certificate != null)
						{
							// JWK values live in the certificate's attribute dictionary under
							// prefixed keys; ExportCertificate strips the first six characters
							// when logging them.
							return (string)(SystemUtil.GetDictionaryValue(certificate.GetAttributes(), "JWK_2_alg"));
						}
						return "";
					}
					else
					{
						if (certificate == null)
						{
							// Setting any JWK attribute requires a certificate, because the
							// attributes belong to it; queries without one just return "".
							throw new MailException(202, "Cert must be set before attempting to set this configuration setting.");
						}
						SystemUtil.SetDictionaryValue(certificate.GetAttributes(), "JWK_2_alg", request.GetValue());
					}
				}
				else if (request.Matches("JWKKeyId"))
				{
					if (request.IsQuery())
					{
						if (certificate != null)
						{
							return (string)(SystemUtil.GetDictionaryValue(certificate.GetAttributes(), "JWK_2_kid"));
						}
						return "";
					}
					else
					{
						if (certificate == null)
						{
							throw new MailException(202, "Cert must be set before attempting to set this configuration setting.");
						}
						SystemUtil.SetDictionaryValue(certificate.GetAttributes(), "JWK_2_kid", request.GetValue());
					}
				}
				else if (request.Matches("JWKKeyOps"))
				{
					if (request.IsQuery())
					{
						if (certificate != null)
						{
							return (string)(SystemUtil.GetDictionaryValue(certificate.GetAttributes(), "JWK_1_key_ops"));
						}
						return "";
					}
					else
					{
						if (certificate == null)
						{
							throw new MailException(202, "Cert must be set before attempting to set this configuration setting.");
						}
						SystemUtil.SetDictionaryValue(certificate.GetAttributes(), "JWK_1_key_ops", request.GetValue());
					}
				}
				else if (request.Matches("JWKUse"))
				{
					if (request.IsQuery())
					{
						if (certificate != null)
						{
							return (string)(SystemUtil.GetDictionaryValue(certificate.GetAttributes(), "JWK_2_use"));
						}
						return "";
					}
					if (certificate == null)
					{
						throw new MailException(202, "Cert must be set before attempting to set this configuration setting.");
					}
					SystemUtil.SetDictionaryValue(certificate.GetAttributes(), "JWK_2_use", request.GetValue());
				}
				else if (request.Matches("JWKExportX5C"))
				{
					if (request.IsQuery())
					{
						return "" + jwkExportX5c;
					}
					jwkExportX5c = request.GetBool();
				}
				else if (request.Matches("CACertFilePaths"))
				{
					if (request.IsQuery())
					{
						return caCertFilePaths;
					}
					caCertFilePaths = request.GetValue();
				}
				else if (request.Matches("ImportCertFormat") && request.IsQuery())
				{
					return "";
				}
				else if (request.Matches("CSRKey"))
				{
					if (request.IsQuery())
					{
						// Returns the stored CSR key as PKCS#8 PEM, or "" when none has been set.
						KeyContainer existingKey = keyStore.FindKey("CSRKey");
						if (existingKey != null)
						{
							return KeyFormatter.ExportPkcs8Pem(existingKey);
						}
						return "";
					}
					else
					{
						KeyContainer newKey = new KeyContainer();
						try
						{
							// Parse errors are rethrown as code 202 with the parser's message; the
							// key must also carry a private part before it is accepted.
							KeyFormatter.ImportPem2(newKey, request.GetValue());
						}
						catch (Exception ex)
						{
							throw new MailException(202, "Invalid key: " + MailException.GetMessageText(ex));
						}
						if (!newKey.HasPrivateKey())
						{
							throw new MailException(202, "Invalid key. Private key is required.");
						}
						// Any earlier key named "CSRKey" is removed first, so at most one such key
						// exists in keyStore.
						keyStore.RemoveKey("CSRKey");
						newKey.SetName("CSRKey");
						keyStore.AddKey(newKey);
					}
				}
				else if (request.Matches("CreatedKey") && request.IsQuery())
				{
					// Returns "" unless keyStore has a key other than the CSR key. Otherwise it
					// returns the current key as encrypted PKCS#8 with an empty password, then
					// NewLine, then the unencrypted PKCS#8.
					if (!keyStore.HasOtherKey())
					{
						return "";
					}
					return KeyFormatter.ExportPkcs8Encrypted(keyStore.CurrentKeyContainer(), "") + NewLine + KeyFormatter.ExportPkcs8Unencrypted(keyStore.CurrentKeyContainer());
				}
				else if (request.Matches("LogLevel"))
				{
					if (request.IsQuery())
					{
						return "" + logLevel;
					}
					logLevel = request.GetInt();
				}
				else if (request.Matches("EncodeExportedCert"))
				{
					if (request.IsQuery())
					{
						return "" + encodeExportedCert;
					}
					encodeExportedCert = request.GetBool();
				}
				else if (request.Matches("ImportCertStoreType"))
				{
					if (request.IsQuery())
					{
						return "" + importCertStoreType;
					}
					importCertStoreType = request.GetInt();
				}
				else if (request.Matches("CertCustomExtensionCount"))
				{
					if (request.IsQuery())
					{
						return "" + customExtensions.GetCount();
					}
					// Setting the count discards every existing custom extension, including those
					// added through CertUsage or SubjectAltNames, and creates that many empty
					// entries. For example, 2 gives two blank entries at indexes 0 and 1.
					customExtensions.Clear();
					for (int i = 0; i < request.GetInt(); i++)
					{
						customExtensions.Add((object)new BinaryAttachment());
					}
				}
				else if (request.Matches("CertCustomExtensionCritical"))
				{
					// Only the upper bound is checked here; an index at or past the count fails
					// with code 202.
					if (request.GetIndex() >= customExtensions.GetCount())
					{
						throw new MailException(202, "Index out of Extensions boundary");
					}
					BinaryAttachment extension = (BinaryAttachment)customExtensions.GetItem(request.GetIndex());
					if (request.IsQuery())
					{
						return "" + extension.IsInline();
					}
					// The criticality of a custom extension is kept in the attachment's inline
					// flag.
					extension.SetInline(request.GetBool());
				}
				else if (request.Matches("CertCustomExtensionOID"))
				{
					if (request.GetIndex() >= customExtensions.GetCount())
					{
						throw new MailException(202, "Index out of Extensions boundary");
					}
					BinaryAttachment extension = (BinaryAttachment)customExtensions.GetItem(request.GetIndex());
					if (request.IsQuery())
					{
						return extension.GetName();
					}
					extension.SetName(request.GetValue());
				}
				else if (request.Matches("CertCustomExtensionValue"))
				{
					if (request.GetIndex() >= customExtensions.GetCount())
					{
						throw new MailException(202, "Index out of Extensions boundary");
					}
					BinaryAttachment extension = (BinaryAttachment)(customExtensions.GetItem(request.GetIndex()));
					if (request.IsQuery())
					{
						return CodecUtilities.EncodeBytesToLatin1Text(extension.GetData());
					}
					// The value travels as Latin-1 text, so each character maps to one byte in
					// both directions.
					extension.SetData(CodecUtilities.DecodeLatin1ToBytes(request.GetValue()));
				}
				else if (request.Matches("X509Algorithm") && request.IsQuery())
				{
					if (certificate != null)
					{
						return certificate.GetSubjectCommonName();
					}
				}
				else if (request.Matches("X509SignatureAlgorithm") && request.IsQuery())
				{
					if (certificate != null)
					{
						return certificate.GetIssuerCommonName();
					}
				}
				else
				{
					return base.GetOrSetConfig(request);
				}
				// Every set and every query branch that did not return earlier ends here with "".
				return "";
			}

			internal void LoadCertificate(string data)
			{
				// Parsing is done by the Certificate2 constructor; SetCertificate then refreshes
				// defaultExtensions.
				SetCertificate(new Certificate2(data));
			}

			/// <summary>
			/// Builds the public certificate in CertificateOutputFormat into outputBytes and, only
			/// if fileName is non-empty, writes it there. The private key is never included (the
			/// false argument). P7B takes the chain bytes directly; every other format goes through
			/// KeyFormatter.ExportKey.
			/// </summary>
			internal void WriteCertificateFile(string fileName)
			{
				if (certificate == null)
				{
					string message = "A certificate must be specified prior to this operation.";
					throw new MailException(272, message);
				}
				string format = GetOutputFormatName();
				Hashtable options = new Hashtable();
				// For JWK the certificate's attribute dictionary travels in the options, so values
				// set through the JWK* settings appear in the output.
				if (CodecUtilities.EqualsIgnoreCase("JWK", format))
				{
					SystemUtil.SetDictionaryValue(options, "CertAttrs", certificate.GetAttributes());
				}
				if (certComment.Length > 0)
				{
					SystemUtil.SetDictionaryValue(options, "Comment", certComment);
				}
				try
				{
					if (CodecUtilities.EqualsIgnoreCase("P7B", format))
					{
						outputBytes = certificate.ExportChainBytes();
					}
					else
					{
						outputBytes = KeyFormatter.ExportKey(certificate.ExportCertificate(), format, false, "", options);
					}
				}
				catch (MailException ex)
				{
					// Error 292 from the exporter becomes a 202 that names the raw
					// CertificateOutputFormat value. For example, "XYZ" gives:
					// CertificateOutputFormat "XYZ" not supported.
					if (ex.ErrorCode() == 292)
					{
						string message = string.Format("CertificateOutputFormat \"{0}\" not supported.", certificateOutputFormat);
						throw new MailException(202, message);
					}
					throw ex;
				}
				if (CodecUtilities.IsNullOrEmpty(fileName))
				{
					return;
				}
				FileSource file = null;
				try
				{
					file = new FileSource(fileName);
					file.Write(outputBytes);
				}
				catch (MailException)
				{
					// If the FileSource constructor threw, file is still null and the error is
					// reported as an open failure; a failure after opening is reported with
					// ErrorFileRead. Only MailException is translated here.
					if (file == null)
					{
						throw new MailException(ErrorFileOpen, "Cannot open certificate file.");
					}
					throw new MailException(ErrorFileRead, "Cannot read from certificate file.");
				}
				finally
				{
					if (file != null)
					{
						file.Close();
					}
				}
			}

			/// <summary>
			/// Creates a certificate with no issuer, reusing the current certificate's key when one
			/// is set. The extensions come from customExtensions when it has entries and from
			/// defaultExtensions otherwise. The result is placed in the store chosen by storeType
			/// (0 to 3 only) and then loaded back as the current certificate.
			/// </summary>
			internal void CreateCertificate(string subject, int serial)
			{
				bool previousInternalApi = useInternalSecurityApi;
				string algorithm = publicKeyAlgorithm.ToUpper();
				// The check runs on the upper-cased name, so "ecdsa_p256" becomes "ECDSA_P256",
				// matches the prefix and forces the internal API for this call.
				if (algorithm.Equals("ED25519") || algorithm.Equals("ED448") || algorithm.StartsWith("ECDSA_", StringComparison.Ordinal))
				{
					useInternalSecurityApi = true;
				}
				try
				{
					LogInfo(string.Concat(new object[]
					{
						"Creating certificate:\n\tSubject: ",
						subject,
						"\n\tSerial Number: ",
						serial,
						"\n\tValidity Offset: ",
						validityOffset,
						"\n\tValidity Time: ",
						validityTime,
						"\n\tIssuer: null\n\tCSP: ",
						csp,
						"\n\tKey Length: ",
						keyLength,
						"\n\tSignature Algorithm: ",
						signatureAlgorithm,
						"\n\tPublic Key Algorithm: ",
						publicKeyAlgorithm
					}));
					if (storeType == 0 || storeType == 1 || storeType == 2 || storeType == 3)
					{
						LogInfo("Creating PFX certificate and setting it to the Certificate property.");
						// Builds the certificate and PFX in one step from the current settings;
						// password protects the resulting PFX.
						byte[] pfxData = KeyFormatter.EncryptPkcs8Key(subject, serial, password, validityOffset, validityTime, null, (certificate == null) ? null : certificate.GetKey(), (customExtensions.GetCount() > 0) ? customExtensions : GetDefaultExtensions(), keyLength, signatureAlgorithm, publicKeyAlgorithm);
						// Stores 0 and 1 load the PFX back with the same password and import it
						// into the Windows store, so password must match on both sides.
						if (storeType == 1 || storeType == 0)
						{
							LogInfo("Adding newly created certificate into Windows " + ((storeType == 1) ? "machine" : "user") + " store.");
							Pkcs12Store2 store = new Pkcs12Store2();
							store.LoadWithPassword(pfxData, password);
							ImportIntoSystemStore(store, password, subject);
						}
						else if (storeType == 2)
						{
							// For store 2, certificateData is read as a null-trimmed UTF-8 file
							// path and the PFX is written there.
							FileSource file = new FileSource(CodecUtilities.DecodeUtf8TrimNull(certificateData));
							file.Write(pfxData);
							file.Close();
						}
						else
						{
							// For store 3 the PFX replaces certificateData itself, which the
							// Certificate2 constructed below then reads as the store content.
							certificateData = CodecUtilities.CopyBytesOrEmpty(pfxData);
						}
					}
					else
					{
						throw new MailException(ErrorNotSupported, "Functionality not available");
					}
					LogInfo("Successfully created certificate, setting it to the Certificate property.");
					LogCertificateContent(certificateData, "Created certificate content");
					// The option string records the API choice made above, which may be the
					// temporary override, so the loaded certificate uses the same API that created
					// it.
					string options = "UseInternalSecurityAPI=" + useInternalSecurityApi;
					SetCertificate(new Certificate2(storeType, certificateData, password, subject, options));
				}
				finally
				{
					// Restores the caller's API choice even when creation throws.
					useInternalSecurityApi = previousInternalApi;
				}
			}

			/// <summary>
			/// Issues a certificate signed by the current certificate and its key, then imports it
			/// into the Windows store. Only store types 0 and 1 are accepted. A current certificate
			/// must already be set, since it is used for logging before any check.
			/// </summary>
			internal void IssueCertificate(string subject, int serial)
			{
				LogInfo(string.Concat(new object[]
				{
					"Issuing a certificate:\n\tSubject: ",
					subject,
					"\n\tSerial Number: ",
					serial,
					"\n\tValidity Offset: ",
					validityOffset,
					"\n\tValidity Time: ",
					validityTime,
					"\n\tIssuer Subject: ",
					certificate.GetPrivateKeyName(),
					"\n\tCSP: ",
					csp,
					"\n\tKey Length: ",
					keyLength,
					"\n\tSignature Algorithm: ",
					signatureAlgorithm
				}));
				if (storeType == 0 || storeType == 1)
				{
					LogInfo("Issuing certificate and setting it to the Certificate property.");
					byte[] pfxData = KeyFormatter.EncryptPkcs8Key(subject, serial, password, validityOffset, validityTime, certificate, certificate.GetKey(), (customExtensions.GetCount() > 0) ? customExtensions : GetDefaultExtensions(), keyLength, signatureAlgorithm, publicKeyAlgorithm);
					LogInfo("Adding newly issued certificate into Windows " + ((storeType == 1) ? "machine" : "user") + " store.");
					Pkcs12Store2 store = new Pkcs12Store2();
					store.LoadWithPassword(pfxData, password);
					ImportIntoSystemStore(store, password, subject);
				}
				else
				{
					throw new MailException(ErrorNotSupported, "Functionality not available");
				}
				LogInfo("Issued the certificate successfully, setting it to the Certificate property.");
				// The issued certificate is reloaded from the store by subject, using
				// certificateData as the store name.
				SetCertificate(new Certificate2(storeType, certificateData, password, subject));
			}

			/// <summary>
			/// Removes the certificate's key through RemoveKey and then clears the current
			/// certificate; without a certificate it fails with 272 before touching anything.
			/// </summary>
			internal void DeleteCertificate()
			{
				if (certificate == null)
				{
					string message = "A certificate must be specified prior to this operation.";
					throw new MailException(272, message);
				}
				certificate.RemoveKey();
				SetCertificate(null);
			}

			/// <summary>
			/// Loads the input as a PKCS#12 or similar store with certPassword, selects the entry
			/// matching subject, optionally checks its detected type against ImportCertStoreType,
			/// and imports it into the Windows store chosen by storeType.
			/// </summary>
			internal void ImportCertificate(string data, string certPassword, string subject)
			{
				LogInfo("Parsing the input certificate. (data: " + data + ", password: " + (string.IsNullOrEmpty(certPassword) ? "" : "********") + ", subject: " + subject + ")");
				LogCertificateContent(CodecUtilities.EncodeUtf8Direct(data), "Input certificate");
				Pkcs12Store2 store = new Pkcs12Store2();
				try
				{
					store.LoadWithPassword(CodecUtilities.EncodeUtf8Direct(data), certPassword);
					store.SelectBySubject(subject);
				}
				finally
				{
					LogInfo(store.GetPassword());
				}
				// The check uses GetIterationCount as the detected store type of the parsed input.
				if (importCertStoreType != 99)
				{
					ValidateImportStoreType(importCertStoreType, store.GetIterationCount());
				}
				ImportIntoSystemStore(store, certPassword, subject);
			}

			/// <summary>
			/// Expected types 0 and 1, 4 and 5, and any value not listed all pass. 6, 8 and 13
			/// accept each other, as do 7, 9 and 10, and every other listed type must match
			/// exactly. For example, expected 8 and actual 6 passes, while expected 2 and actual 3
			/// throws 271.
			/// </summary>
			private void ValidateImportStoreType(int expected, int actual)
			{
				if (expected == 0 || expected == 1)
				{
					return;
				}
				// The error is built before the switch but thrown only on a mismatch; its text
				// names both types through GetFormatName.
				MailException error = new MailException(271, "Cannot open certificate store: invalid CertStoreType(expected: " + KeyFormatter.GetFormatName(expected) + ", actual: " + KeyFormatter.GetFormatName(actual) + ")");
				switch (expected)
				{
				default:
					return;
				case 2:
					if (actual != 2)
					{
						throw error;
					}
					break;
				case 3:
					if (actual != 3)
					{
						throw error;
					}
					break;
				case 6:
				case 8:
				case 13:
					if (actual != 8 && actual != 6 && actual != 13)
					{
						throw error;
					}
					break;
				case 7:
				case 9:
				case 10:
					if (actual != 9 && actual != 7 && actual != 10)
					{
						throw error;
					}
					break;
				case 11:
					if (actual != 11)
					{
						throw error;
					}
					break;
				case 12:
					if (actual != 12)
					{
						throw error;
					}
					break;
				case 14:
					if (actual != 14)
					{
						throw error;
					}
					break;
				case 15:
					if (actual != 15)
					{
						throw error;
					}
					break;
				case 16:
					if (actual != 16)
					{
						throw error;
					}
					break;
				case 17:
					if (actual != 17)
					{
						throw error;
					}
					break;
				case 18:
					if (actual != 18)
					{
						throw error;
					}
					break;
				case 19:
					if (actual != 19)
					{
						throw error;
					}
					break;
				case 4:
				case 5:
					break;
				}
			}

			/// <summary>
			/// Imports into the Windows user (0) or machine (1) store only; any other storeType
			/// fails with 282 before anything is opened. A full certificate bag is imported as the
			/// encoded store, while a PKCS7 bag or a bare certificate is imported as the selected
			/// certificate's encoding. Anything else fails with 271.
			/// </summary>
			private void ImportIntoSystemStore(Pkcs12Store2 source, string importPassword, string subject)
			{
				if (storeType != 1 && storeType != 0)
				{
					string message = "Cannot import certificates into a " + KeyFormatter.GetFormatName(storeType) + " store.";
					throw new MailException(282, message);
				}
				LogInfo("Importing the certificate into Windows " + ((storeType == 1) ? "machine" : "user") + " store.");
				LogInfo(string.Concat(new object[]
				{
					"Import Certificate Action: ",
					importCertAction,
					" (",
					GetImportActionName(importCertAction),
					")"
				}));
				if (IsNativeStoreUsed())
				{
					throw new MailException(282, "Cannot import certificate to System Certificate Store: IPWSSL_UNMANAGED is not defined.");
				}
				WindowsCertificateStore systemStore = new WindowsCertificateStore();
				// The target store is opened with storeType, certificateData (the store name) and
				// password, not the import password, which is only used for the imported data.
				systemStore.SendFrame(storeType, certificateData, password);
				try
				{
					if (source.HasCertificateBag())
					{
						systemStore.ImportPfx(source.GetEncodedData(), importPassword, subject);
						return;
					}
					if (source.HasPkcs7Bag() || source.HasDirectCertificate())
					{
						systemStore.ImportPfx(source.CurrentCertificateEncoded(), importPassword, subject);
						return;
					}
					throw new MailException(271, "Cannot import certificate of type (" + KeyFormatter.GetFormatName(source.GetIterationCount()) + ") to the Windows certificate store.");
				}
				finally
				{
					// The store is disconnected on success, on the unsupported-type error and on
					// any import failure.
					systemStore.Disconnect();
				}
			}

			/// <summary>
			/// Exports the current certificate in ExportFormat into outputBytes and, if fileName is
			/// non-empty, to that file. PFX or PKCS12 with a certificate bag and private-key export
			/// on goes through ExportPfx, which needs a Windows store behind the certificate. Every
			/// other case goes through KeyFormatter.ExportKey.
			/// </summary>
			internal void ExportCertificate(string fileName, string exportPassword)
			{
				if (certificate == null)
				{
					string message = "A certificate must be specified prior to this operation.";
					throw new MailException(272, message);
				}
				string format = exportFormat;
				bool includeKey = exportPrivateKey;
				Pkcs12Store2 source = certificate.ExportCertificate();
				LogInfo("Exporting certificate: \n\tExport Format: " + format + "\n\tExport Private Key: " + includeKey + "\n\tPFXFile: " + fileName + "\n\tPassword: " + (string.IsNullOrEmpty(exportPassword) ? "" : "********") + "\n\tCurrent Certificate Type: " + KeyFormatter.GetFormatName(source.GetIterationCount()));
				if (source.HasCertificateBag() && includeKey && (CodecUtilities.EqualsIgnoreCase("PFX", format) || CodecUtilities.EqualsIgnoreCase("PKCS12", format)))
				{
					outputBytes = ExportPfx(exportPassword);
				}
				else
				{
					Hashtable options = new Hashtable();
					if (CodecUtilities.EqualsIgnoreCase("JWK", format))
					{
						if (jwkExportX5c)
						{
							// The chain is written as a JSON-style array of base64 DER strings.
							// For two certificates A and B it reads ["A", "B"] and is stored under
							// the attribute key "JWK_6_x5c".
							Certificate2[] chain = certificate.GetCertificateChain();
							if (chain != null && chain.Length != 0)
							{
								string x5c = "[";
								for (int i = 0; i < chain.Length; i++)
								{
									if (i > 0)
									{
										x5c += ", ";
									}
									string encoded = CodecUtilities.DecodeLatin1Bytes(CodecUtilities.EncodeBase64Option(chain[i].GetRawCertificateBytes(), false));
									x5c = x5c + "\"" + encoded + "\"";
								}
								x5c += "]";
								SystemUtil.SetDictionaryValue(certificate.GetAttributes(), "JWK_6_x5c", x5c);
							}
						}
						string attributes = "";
						IEnumerator keys = SystemUtil.GetDictionaryKeyEnumerator(certificate.GetAttributes());
						while (keys.MoveNext())
						{
							// Attribute keys carry a six-character prefix: "JWK_2_alg" logs as
							// "alg" and "JWK_1_key_ops" as "key_ops". Any key shorter than six
							// characters would make Substring throw.
							string name = ((string)(keys.Current)).Substring(6);
							attributes = string.Concat(new object[]
							{
								attributes,
								"\n\t",
								name,
								": ",
								SystemUtil.GetDictionaryValue(certificate.GetAttributes(), keys.Current)
							});
						}
						if (attributes.Length > 0)
						{
							LogInfo(attributes);
						}
						SystemUtil.SetDictionaryValue(options, "CertAttrs", certificate.GetAttributes());
					}
					if (certComment.Length > 0)
					{
						LogInfo("\n\tComment: " + certComment);
						SystemUtil.SetDictionaryValue(options, "Comment", certComment);
					}
					if (CodecUtilities.EqualsIgnoreCase("PFX", format) || CodecUtilities.EqualsIgnoreCase("PKCS12", format))
					{
						// For PFX or PKCS12 without the Windows path, the private key name is
						// passed in the options as FakeCertSubject.
						SystemUtil.SetDictionaryValue(options, "FakeCertSubject", certificate.GetPrivateKeyName());
					}
					outputBytes = KeyFormatter.ExportKey(source, format, includeKey, exportPassword, options);
				}
				LogInfo("Successfully exported certificate.");
				LogCertificateContent(outputBytes, "Exported certificate content");
				// Only P7B (PEM with the PKCS7 label) and PFX or PKCS12 (wrapped base64) are
				// re-encoded; other formats keep their exported bytes.
				if (encodeExportedCert)
				{
					if (CodecUtilities.EqualsIgnoreCase(format, "P7B") || CodecUtilities.EqualsIgnoreCase(format, "PKCS12") || CodecUtilities.EqualsIgnoreCase(format, "PFX"))
					{
						LogInfo("Encoding the exported certificate data in Base64 format.");
					}
					if (CodecUtilities.EqualsIgnoreCase(format, "P7B"))
					{
						outputBytes = CodecUtilities.EncodePemLabeled(outputBytes, "PKCS7");
					}
					else if (CodecUtilities.EqualsIgnoreCase(format, "PFX") || CodecUtilities.EqualsIgnoreCase(format, "PKCS12"))
					{
						outputBytes = CodecUtilities.EncodeBase64Wrapped(outputBytes);
					}
				}
				try
				{
					if (!CodecUtilities.IsNullOrEmpty(fileName))
					{
						LogInfo("Writing exported certificate data to file: " + fileName + ".");
						System.IO.File.WriteAllBytes(fileName, (byte[])outputBytes);
					}
				}
				catch (Exception ex)
				{
					// Any write failure, including a bad path or missing rights, surfaces as 288
					// with the underlying message.
					string message = "Cannot export certificate: " + MailException.GetMessageText(ex);
					throw new MailException(288, message);
				}
			}

			/// <summary>
			/// keyStore is reset before the new key is added under name. Any failure, including an
			/// unknown algorithm, becomes a 202 with the underlying message.
			/// </summary>
			internal void GenerateKeyPair(string name)
			{
				keyStore.Reset();
				try
				{
					string algorithm = CodecUtilities.IsNullOrEmpty(publicKeyAlgorithm) ? "RSA" : publicKeyAlgorithm;
					// A CSP name containing "DSS" forces DSA whatever publicKeyAlgorithm says, and
					// an empty algorithm falls back to RSA. The same rule is used in GenerateCsr.
					KeyContainer key = KeyFormatter.GenerateKey(csp.Contains("DSS") ? "DSA" : algorithm, keyLength);
					key.SetName(name);
					keyStore.AddKey(key);
				}
				catch (Exception ex)
				{
					throw new MailException(202, "Key creation failed: " + MailException.GetMessageText(ex));
				}
			}

			/// <summary>
			/// Always throws ErrorNotSupported with the platform name; action is not used.
			/// </summary>
			internal void RejectUnsupportedAction(string action)
			{
				throw new MailException(ErrorNotSupported, "Functionality not available on " + PlatformInfo.GetPlatformName() + ".");
			}

			internal string BuildKeyEntry(KeyContainer key, string name, string format)
			{
				// Always returns "", whatever the arguments.
				return "";
			}

			/// <summary>
			/// Builds a PEM "CERTIFICATE REQUEST" for subject. The requested extensions are, in
			/// order: every default extension, then alternative names, usage flags and extended key
			/// usage from the Request* settings. The key is the stored CSRKey or a freshly
			/// generated key that is not kept, and any failure becomes ErrorCsrFailed. options is
			/// not read.
			/// </summary>
			internal string GenerateCsr(string subject, string options)
			{
				try
				{
					ObjectList attributes = new ObjectList();
					BerCodec extensions = null;
					// Each extension becomes SEQUENCE { OID, OCTET STRING value }. Criticality is
					// not written, so default extensions enter the request without it.
					for (int i = 0; i < defaultExtensions.GetCount(); i++)
					{
						BinaryAttachment extension = (BinaryAttachment)defaultExtensions[i];
						BerCodec entry = new BerCodec();
						entry.MarkAsSequence();
						entry.WriteOid(extension.GetName());
						entry.WriteOctetStringValue(extension.GetData());
						// The outer sequence is created only when the first entry appears, so
						// extensions stays null when there is nothing to request.
						if (extensions == null)
						{
							extensions = new BerCodec();
							extensions.MarkAsSequence();
						}
						extensions.AppendReader(entry);
					}
					if (!CodecUtilities.IsNullOrEmpty(requestSubjectAltNames))
					{
						SubjectAltNameList altNames = KeyFormatter.ParseSubjectAltNames(requestSubjectAltNames);
						BerCodec altNameEntry = new BerCodec();
						altNameEntry.MarkAsSequence();
						altNameEntry.WriteOid("2.5.29.17");
						altNameEntry.WriteOctetStringValue(altNames.Encode());
						if (extensions == null)
						{
							extensions = new BerCodec();
							extensions.MarkAsSequence();
						}
						extensions.AppendReader(altNameEntry);
					}
					// Usage flags of 0 or below add no key-usage entry.
					if (requestUsageFlags > 0)
					{
						BitStringElement usage = new BitStringElement();
						usage.Bits = CodecUtilities.EncodeIntFixed(requestUsageFlags, 2);
						BerCodec usageEntry = new BerCodec();
						usageEntry.MarkAsSequence();
						usageEntry.WriteOid("2.5.29.15");
						usageEntry.WriteOctetStringValue(usage.Encode());
						if (extensions == null)
						{
							extensions = new BerCodec();
							extensions.MarkAsSequence();
						}
						extensions.AppendReader(usageEntry);
					}
					if (!CodecUtilities.IsNullOrEmpty(requestExtendedKeyUsage))
					{
						BerCodec ekuEntry = new BerCodec();
						ekuEntry.MarkAsSequence();
						ekuEntry.WriteOid("2.5.29.37");
						ekuEntry.WriteOctetStringValue(KeyFormatter.EncodeStringList(requestExtendedKeyUsage));
						if (extensions == null)
						{
							extensions = new BerCodec();
							extensions.MarkAsSequence();
						}
						extensions.AppendReader(ekuEntry);
					}
					// All collected entries go into one attribute with OID 1.2.840.113549.1.9.14,
					// and that attribute is added only if at least one entry exists.
					if (extensions != null)
					{
						Asn1Attribute attribute = new Asn1Attribute();
						ExtensionSet extensionSet = new ExtensionSet();
						extensionSet.SetEncoded(extensions.GetEncodedBytes());
						attribute.AttributeType.Oid = "1.2.840.113549.1.9.14";
						attribute.Values.AddChild(extensionSet);
						attributes.Add((object)attribute);
					}
					KeyContainer key = keyStore.FindKey("CSRKey");
					if (key != null)
					{
						LogInfo("Using private key specified by the CSRKey setting.");
					}
					if (key == null)
					{
						string algorithm = (CodecUtilities.IsNullOrEmpty(publicKeyAlgorithm)) ? "RSA" : publicKeyAlgorithm;
						key = KeyFormatter.GenerateKey(csp.Contains("DSS") ? "DSA" : algorithm, keyLength);
					}
					// The request is signed with signatureAlgorithm, DER-encoded, wrapped as PEM
					// and returned as Latin-1 text.
					return CodecUtilities.DecodeLatin1Bytes(CodecUtilities.EncodePemLabeled(KeyFormatter.CreateCertificateRequest(key, subject, signatureAlgorithm, attributes).Encode(), "CERTIFICATE REQUEST"));
				}
				catch (Exception ex)
				{
					throw new MailException(ex, ErrorCsrFailed, ex.Message);
				}
			}

			/// <summary>
			/// First asks the current certificate's store to sign. An exception there is only
			/// logged, and an empty result also falls through, to signing with KeyFormatter using
			/// the certificate. A failure of that fallback becomes a 202. A current certificate is
			/// required, since its store is read first.
			/// </summary>
			internal string SignCsr(byte[] csr, int serial)
			{
				string result = "";
				IProtocolSession store = certificate.GetStore();
				try
				{
					result = store.FormatLine(csr, serial, validityOffset, validityTime, signatureAlgorithm);
					if (!CodecUtilities.IsNullOrEmpty(result))
					{
						return result;
					}
				}
				catch (Exception ex)
				{
					LogInfo("CSR signing via Windows API failed: " + MailException.GetMessageText(ex));
				}
				try
				{
					result = KeyFormatter.SignCertificateRequest(csr, serial, validityOffset, validityTime, certificate, signatureAlgorithm);
				}
				catch (Exception ex)
				{
					throw new MailException(202, "CSR signing failed: " + MailException.GetMessageText(ex));
				}
				return result;
			}

			internal string ImportPkcs12Certificate(string data)
			{
				string[] result = new string[1];
				// The certificate is assigned directly instead of through SetCertificate, so
				// defaultExtensions keep the values from the previous certificate. The second
				// result comes back through the one-element array.
				certificate = KeyFormatter.ReadCertificateRequest(data, result);
				return result[0];
			}

			/// <summary>
			/// data may be DER or PEM PKCS7. The store is opened from the current storeType
			/// settings before the format check, and the data is written there under name with the
			/// configured CSP and key type.
			/// </summary>
			internal void ImportSignedCsr(byte[] data, string name)
			{
				IProtocolSession store = OpenStore();
				// For PEM PKCS7, the root certificate of the decoded bundle replaces data; type 12
				// tells the PKCS7 store how to read the input.
				if (ByteBuffer.StartsWith(data, CodecUtilities.EncodeLatin1Bytes("-----BEGIN PKCS7-----")))
				{
					LogInfo("Decoding signed CSR from PKCS#7 format.");
					Pkcs7CertificateStore pkcs7 = new Pkcs7CertificateStore();
					pkcs7.SendFrame(12, data, "");
					data = pkcs7.GetRootCertificate();
				}
				try
				{
					LogInfo("Importing signed CSR into current certificate store.");
					store.WriteData(data, name, csp, keyType);
				}
				finally
				{
					// The store is disconnected even when WriteData throws.
					store.Disconnect();
				}
				LogInfo("Successfully imported signed CSR into current certificate store.");
			}

			internal string RejectUnsupportedQuery()
			{
				// Always throws ErrorNotSupported with the platform name.
				throw new MailException(ErrorNotSupported, "Functionality not available on " + PlatformInfo.GetPlatformName() + ".");
			}

			private string DecodeNullTerminated(byte[] data)
			{
				// Decodes the bytes before the first zero byte as UTF-8.
				int length = ByteBuffer.IndexOf(data, new byte[1]);
				return CodecUtilities.DecodeUtf8Range(data, 0, length);
			}

			internal void ResetCertificateState()
			{
				ResetState();
			}

			/// <summary>
			/// Restores the store defaults: no certificate, store type 0, store name "MY" and an
			/// empty password. The serial number is set from the current tick count, so each reset
			/// gives a different serial.
			/// </summary>
			private void ResetState()
			{
				SetCertificate(null);
				storeType = 0;
				certificateData = CodecUtilities.EncodeUtf8Bytes("MY");
				password = "";
				subjectName = "";
				SetSerialNumber("" + System.DateTime.Now.Ticks);
			}

			internal string RejectUnsupportedExport()
			{
				throw new MailException(ErrorNotSupported, "Functionality not available on " + PlatformInfo.GetPlatformName() + ".");
			}

			internal string RejectUnsupportedImport()
			{
				throw new MailException(ErrorNotSupported, "Functionality not available on " + PlatformInfo.GetPlatformName() + ".");
			}

			private string NormalizeList(string list)
			{
				// Splits on commas with the flags shown and joins the parts back with commas.
				return CodecUtilities.JoinStringArray(CodecUtilities.SplitByAnyChar(list, ",", true, false), ",");
			}

			/// <summary>
			/// Returns one tab-separated line per item reported while the call runs, and also fires
			/// the matching events.
			/// </summary>
			internal string ListCertificates()
			{
				listingWriter = new System.IO.StringWriter();
				// Store type 22 scans PKCS#11 tokens, using certificateData as a null-trimmed
				// library string and password. Each certificate found is reported, and the client
				// is reset even on failure.
				if (storeType == 22)
				{
					Pkcs11Client client = new Pkcs11Client(null, new object());
					try
					{
						client.ScanTokens(CodecUtilities.DecodeUtf8TrimNull(certificateData), password);
						ObjectList certificates = client.GetCertificates();
						for (int i = 0; i < certificates.GetCount(); i++)
						{
							Certificate2 cert = (Certificate2)(certificates.GetItem(i));
							ReportCertificateListing(cert.GetStoreData(), cert.GetPrivateKeyName(), cert.GetDistinguishedName(), cert.GetSerialNumber(), cert.HasPrivateKey());
						}
					}
					finally
					{
						client.Reset();
					}
					return listingWriter.ToString();
				}
				// For other types the store is opened and handed this manager as its handler.
				// Whatever it reports through the Report* methods lands in listingWriter before
				// the disconnect in finally.
				IProtocolSession store = OpenStore();
				try
				{
					store.SetHandler(this);
				}
				finally
				{
					store.Disconnect();
				}
				return listingWriter.ToString();
			}

			/// <summary>
			/// Opens the store for storeType with certificateData and password, logging the store
			/// content at level 3. Types 11 and 12 open PKCS7, 0 and 1 open Windows, other values
			/// from 6 up open the general store, and 2 and 3 open PKCS#12. For example, 4, 5 or a
			/// negative value fails with 271.
			/// </summary>
			private IProtocolSession OpenStore()
			{
				LogInfo("Opening certificate store: \nStore Type: " + KeyFormatter.GetFormatName(storeType) + "\nPassword: " + (string.IsNullOrEmpty(password) ? "" : "********"));
				LogCertificateContent(certificateData, "Store content");
				IProtocolSession store = null;
				if (storeType == 11 || storeType == 12)
				{
					store = new Pkcs7CertificateStore();
				}
				else if (storeType == 0 || storeType == 1)
				{
					store = new WindowsCertificateStore();
				}
				else if (storeType >= 6)
				{
					// The 11 and 12 check comes first, so only the remaining types of 6 and above
					// reach the general store.
					store = new CertificateStore();
				}
				else
				{
					if (storeType != 3 && storeType != 2)
					{
						throw new MailException(271, "Store type not supported.");
					}
					store = new Pkcs12Store();
				}
				store.SendFrame(storeType, certificateData, password);
				LogInfo("Successfully opened certificate store.");
				return store;
			}

			/// <summary>
			/// Reports each certificate of the current chain with trust status and info fixed at 0,
			/// and returns the listing text. It needs a current certificate.
			/// </summary>
			internal string ListCertificateChain()
			{
				if (certificate == null)
				{
					string message = "A certificate must be specified prior to this operation.";
					throw new MailException(272, message);
				}
				listingWriter = new System.IO.StringWriter();
				int errorCode = 0;
				int status = 0;
				foreach (Certificate2 chainCert in certificate.GetCertificateChain())
				{
					ReportCertificate(chainCert.GetCertificateData(), chainCert.GetPrivateKeyName(), chainCert.GetDistinguishedName(), chainCert.GetSerialNumber(), errorCode, status);
				}
				return listingWriter.ToString();
			}

			/// <summary>
			/// Only certificates backed by a Windows store can be read out as PFX with pfxPassword;
			/// any other store fails with 288.
			/// </summary>
			private byte[] ExportPfx(string pfxPassword)
			{
				IProtocolSession store = certificate.GetStore();
				if (store is WindowsCertificateStore)
				{
					return store.ReadData(pfxPassword);
				}
				throw new MailException(288, "Cannot export certificate to PFX.");
			}

			/// <summary>
			/// Callback for native store enumeration: the Unicode store name is reported, and
			/// returning false stops the enumeration once PendingException has been set.
			/// </summary>
			private bool OnStoreEnumerated(IntPtr storeName, uint flags, IntPtr storeInfo, IntPtr reserved, IntPtr argument)
			{
				ReportStoreItem(System.Runtime.InteropServices.Marshal.PtrToStringUni(storeName));
				return PendingException == null;
			}

			/// <summary>
			/// Fires CertChain when events exist, then appends one line to listingWriter.
			/// </summary>
			internal virtual void ReportCertificate(byte[] certEncoded, string certSubject, string certIssuer, string certSerialNumber, int trustStatus, int trustInfo)
			{
				if (events != null)
				{
					events.FireCertChain(certEncoded, certSubject, certIssuer, certSerialNumber, trustStatus, trustInfo);
				}
				// The {3:x} and {4:x} items are the two integer trust values, written in hex; for
				// example, 255 is written as "ff".
				listingWriter.WriteLine("{0}\t{1}\t{2}\t{3:x}\t{4:x}", new object[]
				{
					certSubject,
					certIssuer,
					certSerialNumber,
					trustStatus,
					trustInfo
				});
			}

			/// <summary>
			/// Fires CertList when events exist and appends subject, issuer, serial and the
			/// private-key flag as a tab-separated line.
			/// </summary>
			internal virtual void ReportCertificateListing(byte[] certEncoded, string certSubject, string certIssuer, string certSerialNumber, bool hasPrivateKey)
			{
				if (events != null)
				{
					events.FireCertList(certEncoded, certSubject, certIssuer, certSerialNumber, hasPrivateKey);
				}
				listingWriter.WriteLine("{0}\t{1}\t{2}\t{3}", new object[]
				{
					certSubject,
					certIssuer,
					certSerialNumber,
					hasPrivateKey
				});
			}

			/// <summary>
			/// Fires KeyList when events exist and appends the container, type, algorithm and bit
			/// count as a tab-separated line.
			/// </summary>
			internal virtual void ReportKeyListing(string keyContainer, int containerKeyType, string algorithmId, int keyBits)
			{
				if (events != null)
				{
					events.FireKeyList(keyContainer, containerKeyType, algorithmId, keyBits);
				}
				listingWriter.WriteLine("{0}\t{1}\t{2}\t{3}", new object[]
				{
					keyContainer,
					containerKeyType,
					algorithmId,
					keyBits
				});
			}

			/// <summary>
			/// Forwards only to the error event; nothing is written to the listing.
			/// </summary>
			public override void ReportError(int code, string description)
			{
				if (events != null)
				{
					events.FireError(code, description);
				}
			}

			/// <summary>
			/// Fires StoreList when events exist and writes the store name as its own line.
			/// </summary>
			internal virtual void ReportStoreItem(string store)
			{
				if (events != null)
				{
					events.FireStoreList(store);
				}
				listingWriter.WriteLine(store);
			}

			/// <summary>
			/// Forwards only to the log event, and does nothing when no events sink exists.
			/// </summary>
			internal virtual void ReportLog(int level, string message, string logType)
			{
				if (events != null)
				{
					events.FireLog(level, message, logType);
				}
			}

			/// <summary>
			/// Dumps content at log level 3 only. If the bytes name an existing file, the file's
			/// bytes are logged instead. Content with high bytes passes through
			/// TransformBytesNoFlag mode 1 before Latin-1 decoding.
			/// </summary>
			public void LogCertificateContent(byte[] content, string label)
			{
				if (logLevel < 3)
				{
					return;
				}
				if (System.IO.File.Exists(CodecUtilities.DecodeUtf8TrimNull(content)))
				{
					content = KeyFormatter.ReadFileBytes(CodecUtilities.DecodeUtf8TrimNull(content));
				}
				if (CodecUtilities.ContainsHighBytes(content))
				{
					content = CodecUtilities.TransformBytesNoFlag(1, content);
				}
				LogMessage(3, label + ": \n" + CodecUtilities.DecodeLatin1Bytes(content), "Certificate Store");
			}

			public void LogInfo(string message)
			{
				LogMessage(1, message, InfoCategory);
			}

			/// <summary>
			/// A message above logLevel is dropped. One trailing "\r\n" is removed, so "done\r\n"
			/// is reported as "done".
			/// </summary>
			public void LogMessage(int level, string message, string category)
			{
				if (level > logLevel)
				{
					return;
				}
				if (message.EndsWith(NewLine, StringComparison.Ordinal))
				{
					message = message.Substring(0, message.Length - 2);
				}
				ReportLog(level, message, category);
			}

			/// <summary>
			/// Maps the ImportCertAction number to the name shown in the log; values outside 1 to 7
			/// give the unknown-value text.
			/// </summary>
			private string GetImportActionName(int action)
			{
				switch (action)
				{
				case 1:
					return "CERT_STORE_ADD_NEW";
				case 2:
					return "CERT_STORE_ADD_USE_EXISTING ";
				case 3:
					return "CERT_STORE_ADD_REPLACE_EXISTING";
				case 4:
					return "CERT_STORE_ADD_ALWAYS";
				case 5:
					return "CERT_STORE_ADD_REPLACE_EXISTING_INHERIT_PROPERTIES";
				case 6:
					return "CERT_STORE_ADD_NEWER";
				case 7:
					return "CERT_STORE_ADD_NEWER_INHERIT_PROPERTIES";
				default:
					return "Unknown import certificate action value.";
				}
			}

			/// <summary>
			/// Works on the first entry whose name equals oid. A non-empty value replaces its data,
			/// while a null or empty value removes the entry. With no match, a non-empty value is
			/// added as a non-critical entry and an empty one does nothing.
			/// </summary>
			private void SetCustomExtension(string oid, byte[] value)
			{
				for (int i = 0; i < customExtensions.GetCount(); i++)
				{
					BinaryAttachment extension = (BinaryAttachment)(customExtensions.GetItem(i));
					if (oid.Equals(extension.GetName()))
					{
						if (value == null || value.Length == 0)
						{
							customExtensions.RemoveAt(i);
							return;
						}
						((BinaryAttachment)customExtensions.GetItem(i)).SetData(value);
						return;
					}
				}
				// same one not found: add new one
				if (value == null || value.Length == 0)
				{
					return;
				}
				customExtensions.Add((object)new BinaryAttachment(oid, value, false));
			}

			/// <summary>
			/// Returns the data of the first entry whose name equals oid, or null when none
			/// matches.
			/// </summary>
			private byte[] GetCustomExtension(string oid)
			{
				for (int i = 0; i < customExtensions.GetCount(); i++)
				{
					BinaryAttachment extension = (BinaryAttachment)(customExtensions.GetItem(i));
					if (oid.Equals(extension.GetName()))
					{
						return extension.GetData();
					}
				}
				return null;
			}
			/// <summary>
			/// Static, so this table is shared by every instance.
			/// </summary>
			private static Hashtable storeCache = new Hashtable();

			/// <summary>
			/// Pairs a general certificate store with a numeric offset.
			/// </summary>
			private class StoreHolder
			{
				public CertificateStore Store;
				public long Offset;
			}

		}
}
