/*
 * Wraps one certificate and the store it came from. A constructor or the store setters choose a
 * store type. ApplyConfig reads optional config lines, and Load builds a store object for that
 * type through CreateStore, opens the certificate entry into _certInfo and, for most types, also
 * parses the store bytes into a Pkcs12Store2. Most getters then read _certInfo, or ask _store for
 * data keyed by _certInfo.GetSender(). Extensions are read lazily from _certInfo and can be edited
 * only while _isNew is set, and the store setters are refused once a load has set _loaded.
 */
using System;
using System.Collections;
using Support;

namespace Asn1Codec
{
	class Certificate2 : CloneableBase, IDescriptiveProperties, IDisposable
	{

		/// <summary>
		/// Composite format for a date as two-digit day, month text, four-digit year and two-digit
		/// hours, minutes and seconds.
		/// </summary>
		public const string DateTimeFormat = "{0:D2}-{1}-{2:D4} {3:D2}:{4:D2}:{5:D2}";

		public const string RsaKeyAlgorithm = "RSA_RSA";

		public const string DsaKeyAlgorithm = "X957_DSA";

		public const string EcKeyAlgorithm = "IdEcPublicKey";

		public const string EdDsaKeyAlgorithm = "EdDSA";
		public const int KindZero = 0;

		public const int KindOne = 1;

		public const int KindTwo = 2;

		public const int ModeZero = 0;

		public const int ModeOne = 1;

		/// <summary>
		/// Numeric store type; CreateStore uses it to choose the store class, and Load and
		/// GetCertificateData use it to choose other branches.
		/// </summary>
		private int _storeType;

		/// <summary>
		/// Opened certificate entry that most getters read; the default constructor creates an
		/// empty one, so a new certificate always has one.
		/// </summary>
		private EnvelopeOptions _certInfo;

		/// <summary>
		/// Extension list taken from _certInfo on first use by LoadExtensions and then cached, so
		/// edits made through SetExtensionValue persist for this object.
		/// </summary>
		private ObjectList _extensions;

		/// <summary>
		/// Store object made by CreateStore; private-key, chain and PEM lookups go through it and
		/// return empty results while it is null.
		/// </summary>
		private IProtocolSession _store;

		/// <summary>
		/// Parsed container set by Load or cached by ExportCertificate; BuildChain takes the chain
		/// from it when it is present.
		/// </summary>
		private Pkcs12Store2 _pkcs12;

		/// <summary>
		/// Gates SetExtensionValue, SetKeyFormat and the key-usage setters, which throw once the
		/// certificate counts as loaded rather than new.
		/// </summary>
		private bool _isNew;

		/// <summary>
		/// Set at the end of any load; after that, every store and key setter throws error 290.
		/// </summary>
		private bool _loaded;

		/// <summary>
		/// Set by the DNFormat config line; the value 1 switches GetPrivateKeyName and
		/// GetDistinguishedName to their alternative _certInfo accessors.
		/// </summary>
		private int _dnFormat;

		private bool _loadAnyPfxKey;

		/// <summary>
		/// Names the four properties reported as descriptive for this object.
		/// </summary>
		string[] IDescriptiveProperties.GetDescriptiveProps()
		{
			return new string[4]
			{
				"StoreType",
				"Store",
				"StorePassword",
				"Subject"
			};
		}

		bool IDescriptiveProperties.GetShouldSerialize()
		{
			return true;
		}

		/// <summary>
		/// Disconnects before disposing, then clears the field so that a second call does nothing.
		/// </summary>
		public void Dispose()
		{
			if (_store != null)
			{
				_store.Disconnect();
				_store.Dispose();
				_store = null;
			}
		}

		/// <summary>
		/// Single-bit masks from the high bit down to the low bit, paired by index with
		/// KeyUsageNames.
		/// </summary>
		protected internal static int[] KeyUsageBits = new int[8] { 128, 64, 32, 16, 8, 4, 2, 1 };

		protected internal static string[] KeyUsageNames = new string[8] { "Digital Signatures", "Key Authentication", "Key Encryption", "Data Encryption", "Key Agreement", "Certificate Signing", "Key Signing", "Encryption Only" };

		private byte[] _certificateData = PlatformInfo.EmptyArray;

		/// <summary>
		/// Default store bytes are the UTF-8 encoding of "MY" until a constructor or SetStoreData
		/// replaces them.
		/// </summary>
		private byte[] _storeData = CodecUtilities.EncodeUtf8Bytes("MY");

		private string _alias = "";

		private string _lastPassword = "";

		private string _storePassword = "";

		private string _subject = "";

		/// <summary>
		/// Sentinel -1 means GetKeyType has not yet computed and cached the key type.
		/// </summary>
		private int _keyType = -1;

		/// <summary>
		/// Defaults to the internal API whenever the platform is not Windows.
		/// </summary>
		private bool _useInternalApi = !EmptyBytes.IsWindows;

		private bool _persistPfxKey = true;

		private string _thumbprint = "";

		private string _config = "";

		private bool _initMyCertStore = true;

		/// <summary>
		/// Starts a new certificate with an empty EnvelopeOptions, so the extension and key-usage
		/// setters can run without a load.
		/// </summary>
		public Certificate2()
		{
			_isNew = true;
			_certInfo = new EnvelopeOptions();
		}

		public Certificate2(EnvelopeOptions certInfo)
		{
			_certInfo = certInfo;
			_isNew = false;
		}

		public Certificate2(int storeType, byte[] store, string storePassword, string subject, byte[] encoded)
			: this(storeType, store, storePassword, subject, encoded, "")
		{
		}

		/// <summary>
		/// Calls this() first so every field default is set, then marks the object as loaded rather
		/// than new. ApplyConfig runs before Load because the Thumbprint, InitMyCertStore and
		/// LoadAnyPFXKey settings change what Load does.
		/// </summary>
		public Certificate2(int storeType, byte[] store, string storePassword, string subject, byte[] encoded, string config)
			: this()
		{
			_isNew = false;
			// Store type 99 is probed: the store is parsed as a Pkcs12Store2 and the type is
			// replaced by the value that probe reports. If parsing fails the exception is
			// swallowed and the type stays 99, which CreateStore then handles in its branch for
			// types of 6 and above.
			if (storeType == 99)
			{
				try
				{
					Pkcs12Store2 probe = new Pkcs12Store2();
					probe.LoadWithPassword(store, storePassword);
					storeType = probe.GetIterationCount();
					// EC and Ed keys in a certificate bag force the internal API, whatever the
					// platform default was.
					if (probe.HasCertificateBag() && (probe.CurrentKeyContainer().IsEc() || probe.CurrentKeyContainer().IsEd()))
					{
						_useInternalApi = true;
					}
				}
				catch (Exception)
				{
				}
			}
			ApplyConfig(config, false);
			Load(storeType, store, storePassword, subject, encoded);
		}

		public Certificate2(int storeType, byte[] store, string storePassword, string subject)
			: this(storeType, store, storePassword, subject, PlatformInfo.EmptyArray)
		{
		}

		public Certificate2(int storeType, byte[] store, string storePassword, string subject, string config)
			: this(storeType, store, storePassword, subject, PlatformInfo.EmptyArray, config)
		{
		}

		public Certificate2(int storeType, string store, string storePassword, string subject)
			: this(storeType, CodecUtilities.EncodeUtf8Direct(store), storePassword, subject, PlatformInfo.EmptyArray)
		{
		}

		public Certificate2(int storeType, string store, string storePassword, string subject, string config)
			: this(storeType, CodecUtilities.EncodeUtf8Direct(store), storePassword, subject, PlatformInfo.EmptyArray, config)
		{
		}

		public Certificate2(int storeType, string store, string storePassword, byte[] encoded)
			: this(storeType, CodecUtilities.EncodeUtf8Direct(store), storePassword, "", encoded)
		{
		}

		public Certificate2(int storeType, byte[] store, string storePassword, byte[] encoded)
			: this(storeType, store, storePassword, "", encoded)
		{
		}

		/// <summary>
		/// Byte-store shortcut: type 9, no password and subject "*".
		/// </summary>
		public Certificate2(byte[] store)
			: this(9, store, "", "*", PlatformInfo.EmptyArray)
		{
		}

		/// <summary>
		/// String-store shortcut: type 8 with the string UTF-8 encoded, no password and subject
		/// "*".
		/// </summary>
		public Certificate2(string store)
			: this(8, CodecUtilities.EncodeUtf8Direct(store), "", "*", PlatformInfo.EmptyArray)
		{
		}

		/// <summary>
		/// Stores the config text before checking it, so a config that throws on an unknown name is
		/// still the one GetConfig returns. Lines are split on LF and one trailing CR is removed,
		/// so CRLF text parses the same as LF text.
		/// </summary>
		private void ApplyConfig(string config, bool reload)
		{
			_config = config;
			if (CodecUtilities.IsNullOrEmpty(config))
			{
				return;
			}
			string[] array = CodecUtilities.SplitByAnyChar(config, "\n", true, false);
			foreach (string text in array)
			{
				string line = text;
				if (line.EndsWith("\r", StringComparison.Ordinal))
				{
					line = CodecUtilities.SubstringRange(line, 0, line.Length - 1);
				}
				PropertyRequest property = new PropertyRequest(line);
				if (property.Matches("PersistPFXKey"))
				{
					_persistPfxKey = property.GetBool();
				}
				else if (property.Matches("UseInternalSecurityAPI"))
				{
					_useInternalApi = property.GetBool();
				}
				else if (property.Matches("DNFormat"))
				{
					_dnFormat = property.GetInt();
				}
				else if (property.Matches("InitMyCertStore"))
				{
					_initMyCertStore = property.GetBool();
				}
				else if (property.Matches("Thumbprint"))
				{
					_thumbprint = property.GetValue();
				}
				else
				{
					// Any name that is not one of the six known properties aborts with error 202;
					// settings on earlier lines stay applied.
					if (!property.Matches("LoadAnyPFXKey"))
					{
						throw new MailException(202, "Unknown config property name \"" + property.GetName() + "\".");
					}
					_loadAnyPfxKey = property.GetBool();
				}
			}
			// LoadConfig passes true here, so new settings take effect by rerunning Load with the
			// stored type, store, password, subject and certificate bytes.
			if (reload)
			{
				Load(_storeType, _storeData, _storePassword, _subject, _certificateData);
			}
		}

		/// <summary>
		/// Copies the store and encoded bytes so later changes by the caller do not reach this
		/// object, and keeps the password as the alias. CreateStore must run before the open calls
		/// because they use _store. A thumbprint set by config takes priority over subject
		/// matching. Any exception from the store or the PKCS#12 parse propagates, leaving _loaded
		/// false.
		/// </summary>
		private void Load(int storeType, byte[] store, string storePassword, string subject, byte[] encoded)
		{
			_storeType = storeType;
			_storeData = CodecUtilities.CopyBytesOrEmpty(store);
			_storePassword = storePassword;
			_subject = subject;
			_certificateData = CodecUtilities.CopyBytesOrEmpty(encoded);
			_alias = storePassword;
			CreateStore();
			if (_thumbprint != null && _thumbprint.Length > 0)
			{
				_certInfo = _store.OpenChannel(_thumbprint);
			}
			else
			{
				_certInfo = _store.OpenWithData(subject, encoded);
			}
			// Types 0 and 1 take the Windows store branch in CreateStore and are not parsed here
			// as PKCS#12; all other types are parsed when InitMyCertStore is on, which is its
			// default.
			if (_initMyCertStore && storeType != 0 && storeType != 1)
			{
				_pkcs12 = new Pkcs12Store2();
				_pkcs12.LoadWithPassword(store, storePassword);
				_pkcs12.SelectBySubject(subject);
				if (_loadAnyPfxKey)
				{
					_pkcs12.EnsureKeyAssigned();
				}
			}
			_lastPassword = subject;
			_loaded = true;
		}

		/// <summary>
		/// Branch order matters: types 11 and 12 are tested before the general branch for 6 and
		/// above, so they get the PKCS#7 store. Types 2 and 3 get the PKCS#12 store, and 4, 5 and
		/// negative types throw error 271.
		/// </summary>
		private void CreateStore()
		{
			if (_storeType == 11 || _storeType == 12)
			{
				_store = new Pkcs7CertificateStore();
			}
			else if (_storeType == 0 || _storeType == 1)
			{
				_store = new WindowsCertificateStore();
			}
			else if (_storeType >= 6)
			{
				_store = new CertificateStore();
				// For the general store with non-empty data, the store bytes also become the
				// certificate bytes unless the type is 6, 8, 13, 14, 16, 18 or 20. For example,
				// type 7 with a byte store copies those bytes into _certificateData.
				if (_storeData.Length != 0 && _storeType != 6 && _storeType != 8 && _storeType != 13 && _storeType != 14 && _storeType != 16 && _storeType != 18 && _storeType != 20)
				{
					_certificateData = CodecUtilities.CopyBytesOrEmpty(_storeData);
				}
			}
			else if (_storeType == 3 || _storeType == 2)
			{
				_store = new Pkcs12Store(_loadAnyPfxKey);
			}
			else
			{
				throw new MailException(271, "Store type not supported.");
			}
			_store.SendFrame(_storeType, _storeData, _storePassword);
		}

		public void LoadPrivateKey(string name, string password)
		{
			_certInfo = _store.OpenNamed(name, password);
		}

		public string GetConfig()
		{
			return _config;
		}

		public EnvelopeOptions GetKey()
		{
			return _certInfo;
		}

		/// <summary>
		/// Passes the entry's sender value to the store's SetName, keyed the same way as the other
		/// store lookups.
		/// </summary>
		public void RemoveKey()
		{
			if (_certInfo != null)
			{
				_store.SetName(_certInfo.GetSender());
			}
		}

		public IProtocolSession GetStore()
		{
			return _store;
		}

		/// <summary>
		/// Returns an empty table instead of null when there is no store, so callers such as
		/// ExportAsBytes can assign it directly.
		/// </summary>
		public Hashtable GetAttributes()
		{
			if (_store != null)
			{
				return _store.GetOptions();
			}
			return new Hashtable();
		}

		public bool IsNewCertificate()
		{
			return _isNew;
		}

		public void SetIsNew(bool isNew)
		{
			_isNew = isNew;
		}

		public byte[] GetStoreData()
		{
			return _storeData;
		}

		public string GetStoreName()
		{
			return _storePassword;
		}

		public int GetStoreType()
		{
			return _storeType;
		}

		public string GetCertificateHashText()
		{
			return GetCertificateHash();
		}

		public void SetStoreType(int storeType)
		{
			if (_loaded)
			{
				throw new MailException(290, "This field cannot be set if a certificate is already loaded.");
			}
			_storeType = storeType;
		}

		public void SetStoreData(byte[] data)
		{
			if (_loaded)
			{
				throw new MailException(290, "This field cannot be set if a certificate is already loaded.");
			}
			_storeData = CodecUtilities.CopyBytesOrEmpty(data);
		}

		public void SetStoreDataRange(byte[] data, int offset, int length)
		{
			if (_loaded)
			{
				throw new MailException(290, "This field cannot be set if a certificate is already loaded.");
			}
			_storeData = CodecUtilities.SliceBytes(data, offset, length);
		}

		/// <summary>
		/// Also sets the alias and rebuilds the store at once with the current type and data, so
		/// SetStoreType and SetStoreData must be called before this.
		/// </summary>
		public void SetStoreName(string name)
		{
			if (_loaded)
			{
				throw new MailException(290, "This field cannot be set if a certificate is already loaded.");
			}
			_storePassword = name;
			_alias = name;
			CreateStore();
		}

		/// <summary>
		/// Sets the subject, creates the store only if none exists, opens the entry with the
		/// current certificate bytes and locks further setters.
		/// </summary>
		public void SetKeyPassword(string subject)
		{
			if (_loaded)
			{
				throw new MailException(290, "This field cannot be set if a certificate is already loaded.");
			}
			_subject = subject;
			if (_store == null)
			{
				CreateStore();
			}
			_certInfo = _store.OpenWithData(subject, _certificateData);
			_loaded = true;
		}

		/// <summary>
		/// _store must already exist, as after SetStoreName, because it is used here without a null
		/// check.
		/// </summary>
		public void SetPrivateKeyBytes(byte[] data)
		{
			if (_loaded)
			{
				throw new MailException(290, "This field cannot be set if a certificate is already loaded.");
			}
			_certificateData = CodecUtilities.CopyBytesOrEmpty(data);
			_certInfo = _store.OpenWithData(_subject, data);
			_loaded = true;
		}

		/// <summary>
		/// Same as SetPrivateKeyBytes, but takes a slice of the array; the sliced copy is both
		/// stored and passed to the store.
		/// </summary>
		public void SetPrivateKeyBytesRange(byte[] data, int offset, int length)
		{
			if (_loaded)
			{
				throw new MailException(290, "This field cannot be set if a certificate is already loaded.");
			}
			_certificateData = CodecUtilities.SliceBytes(data, offset, length);
			_certInfo = _store.OpenWithData(_subject, _certificateData);
			_loaded = true;
		}

		public void LoadConfig(string config)
		{
			ApplyConfig(config, true);
		}

		/// <summary>
		/// Returns the cached container when there is one. Otherwise only a Windows store can
		/// produce one, by reading its data under the store name. Any failure there, or any other
		/// store kind, ends in error 288, and a success is cached for later calls.
		/// </summary>
		public Pkcs12Store2 ExportCertificate()
		{
			if (_pkcs12 == null)
			{
				Pkcs12Store2 pkcs12 = new Pkcs12Store2();
				if (_store is WindowsCertificateStore)
				{
					WindowsCertificateStore windowsStore = (WindowsCertificateStore)_store;
					try
					{
						byte[] data = windowsStore.ReadData(_storePassword);
						pkcs12.LoadWithPassword(data, _storePassword);
						pkcs12.SelectBySubject(_subject);
						_pkcs12 = pkcs12;
						return _pkcs12;
					}
					catch (Exception)
					{
					}
				}
				throw new MailException(288, "Cannot export certificate.");
			}
			return _pkcs12;
		}

		/// <summary>
		/// Without a parsed container this defers to the store's own chain. Otherwise every
		/// certificate in the container, followed by any extra certificates parsed from the given
		/// text, is joined as Latin-1 PEM text. KeyFormatter.AppendMatchingChain then collects the
		/// matching Certificate2 objects into the chain.
		/// </summary>
		public Certificate2[] BuildChain(string extraCertificates)
		{
			if (_pkcs12 == null)
			{
				return GetCertificateChain();
			}
			try
			{
				string text = "";
				ObjectList chain = new ObjectList();
				ObjectList certificates = _pkcs12.GetCertificates();
				for (int i = 0; i < certificates.GetCount(); i++)
				{
					text += CodecUtilities.DecodeLatin1Bytes(CodecUtilities.EncodePemLabeled(((BcfksEntry)certificates.GetItem(i)).Content.Certificate.Encode(), "CERTIFICATE"));
				}
				if (!CodecUtilities.IsNullOrEmpty(extraCertificates))
				{
					Pkcs12Store2 extraStore = new Pkcs12Store2();
					extraStore.LoadFromEncodedString(extraCertificates);
					ObjectList extraList = extraStore.GetCertificates();
					for (int j = 0; j < extraList.GetCount(); j++)
					{
						text += CodecUtilities.DecodeLatin1Bytes(CodecUtilities.EncodePemLabeled(((BcfksEntry)extraList.GetItem(j)).Content.Certificate.Encode(), "CERTIFICATE"));
					}
				}
				KeyFormatter.AppendMatchingChain(this, text, chain);
				return (Certificate2[])chain.ToArray(typeof(Certificate2));
			}
			catch (Exception ex)
			{
				throw new MailException(274, "Unable to retrieve certificate chain: " + MailException.GetMessageText(ex));
			}
		}

		/// <summary>
		/// Returns null rather than an empty array when no store exists.
		/// </summary>
		public Certificate2[] GetCertificateChain()
		{
			if (_store == null)
			{
				return null;
			}
			try
			{
				return _store.GetMessages(_certInfo.GetSender());
			}
			catch (Exception ex)
			{
				throw new MailException(274, "Unable to retrieve certificate chain: " + MailException.GetMessageText(ex));
			}
		}

		public void SetAlias(string alias)
		{
			_alias = alias;
		}

		public string GetAlias()
		{
			if (_alias == null)
			{
				return "";
			}
			return _alias;
		}

		/// <summary>
		/// KeyFormatter.Counter selects the output: when it equals 1 the key-string form from
		/// GetPemData is returned, otherwise the certificate bytes are.
		/// </summary>
		public byte[] GetEncodedCertificate()
		{
			if (KeyFormatter.Counter == 1)
			{
				return GetPemData();
			}
			return GetCertificateData();
		}

		/// <summary>
		/// Fills the cache lazily. For types 13 and 10 the raw bytes are kept as they are; for
		/// other types they are wrapped as a PEM CERTIFICATE block. When the raw bytes are empty
		/// for other types nothing is cached, so the next call tries again.
		/// </summary>
		public byte[] GetCertificateData()
		{
			if (_certificateData == null || _certificateData.Length == 0)
			{
				byte[] array = GetRawCertificateBytes();
				if (_storeType == 13 || _storeType == 10)
				{
					_certificateData = array;
				}
				else if (array.Length != 0)
				{
					_certificateData = CodecUtilities.EncodePemLabeled(array, "CERTIFICATE");
				}
			}
			return _certificateData;
		}

		/// <summary>
		/// Builds a PKCS#7 signed-data structure holding the raw bytes of each chain certificate,
		/// in chain order, and returns its encoding.
		/// </summary>
		public byte[] ExportChainBytes()
		{
			Certificate2[] array = GetCertificateChain();
			PkcsCollection signedData = Pkcs7CertificateStore.CreateEmptySignedData();
			for (int i = 0; i < array.Length; i++)
			{
				byte[] raw = array[i].GetRawCertificateBytes();
				Pkcs7CertificateStore.AddContent(signedData, raw);
			}
			return signedData.Encode();
		}

		public byte[] GetPemData()
		{
			return GetX509DataBytes(true);
		}

		/// <summary>
		/// When _certInfo is enabled (the flag IsPrivateKeyPresent reports) or no raw bytes exist,
		/// this returns the key string, preferring the form with the key if asked and falling back
		/// to the form without it. Otherwise the raw certificate is base64-encoded in 72-character
		/// chunks inside X509Data and X509Certificate elements. The text is returned as UTF-8.
		/// </summary>
		public byte[] GetX509DataBytes(bool includeKey)
		{
			if (_certInfo == null)
			{
				return PlatformInfo.EmptyArray;
			}
			byte[] raw = GetRawCertificateBytes();
			string text = "";
			if (_certInfo.IsEnabled() || raw == null || raw.Length == 0)
			{
				if (includeKey)
				{
					text = GetPemWithKey();
				}
				if (CodecUtilities.IsNullOrEmpty(text))
				{
					text = GetPemWithoutKey();
				}
			}
			else
			{
				text = "<X509Data><X509Certificate>";
				text += CodecUtilities.DecodeUtf8Bytes(CodecUtilities.EncodeBase64Chunked(raw, 0, raw.Length, true, 72));
				text += "</X509Certificate></X509Data>";
			}
			return CodecUtilities.EncodeUtf8Bytes(text);
		}

		/// <summary>
		/// Chooses the store's PEM block when includePrivate is true and the GetPrivateKeyBlob text
		/// otherwise. It imports that into a fresh KeyContainer, attaches the store attributes and
		/// returns the KeyFormatter.ExportJwk text as Latin-1 bytes.
		/// </summary>
		public byte[] ExportAsBytes(bool includePrivate)
		{
			string pem = (includePrivate ? GetPemBlock() : GetPrivateKeyBlob());
			KeyContainer container = new KeyContainer();
			KeyFormatter.ImportPem2(container, pem);
			container.Attributes = GetAttributes();
			return CodecUtilities.EncodeLatin1Bytes(KeyFormatter.ExportJwk(container, includePrivate));
		}

		public byte[] ExportDefaultBytes()
		{
			return ExportAsBytes(true);
		}

		public byte[] GetRawCertificateBytes()
		{
			if (_certInfo == null)
			{
				return PlatformInfo.EmptyArray;
			}
			return _certInfo.GetData();
		}

		public string GetSubjectAlternativeNames()
		{
			string text = "";
			byte[] array = GetExtensionValue("2.5.29.17");
			if (array != null && array.Length != 0)
			{
				SubjectAltNameList altNames = new SubjectAltNameList();
				altNames.Decode(array);
				for (int i = 0; i < altNames.GetChildCount(); i++)
				{
					GeneralName name = (GeneralName)(object)altNames.GetChild(i);
					if (name.NameValue != null)
					{
						if (text.Length > 0)
						{
							text += ", ";
						}
						text += name.NameValue;
					}
				}
			}
			return text;
		}

		public byte[] GetSubjectKeyIdentifier()
		{
			byte[] array = GetExtensionValue("2.5.29.14");
			if (array != null && array.Length != 0)
			{
				if (array.Length > 1)
				{
					OctetStringElement identifier = new OctetStringElement();
					identifier.Decode(array);
					return identifier.Value;
				}
				throw new MailException("Unrecognized subject key identifier");
			}
			return array;
		}

		public string GetSubjectAltNameText()
		{
			byte[] array = GetExtensionValue("2.5.29.17");
			if (array != null && array.Length != 0)
			{
				return KeyFormatter.FormatSubjectAltNames(array);
			}
			return "";
		}

		public void SetSubjectAltNames(string names)
		{
			SubjectAltNameList altNames = KeyFormatter.ParseSubjectAltNames(names);
			SetExtensionValue("2.5.29.17", altNames.Encode());
		}

		/// <summary>
		/// Matches the OID string exactly and returns the first match. It returns an empty array,
		/// never null, when the extension is absent or when no extension list can be loaded because
		/// _certInfo is null.
		/// </summary>
		public byte[] GetExtensionValue(string oid)
		{
			byte[] array = PlatformInfo.EmptyArray;
			if (_extensions == null)
			{
				LoadExtensions();
			}
			if (_extensions != null)
			{
				for (int i = 0; i < _extensions.GetCount(); i++)
				{
					BinaryAttachment extension = (BinaryAttachment)_extensions.GetItem(i);
					if (oid.Equals(extension.GetName()))
					{
						array = extension.GetData();
						break;
					}
				}
			}
			return array;
		}

		/// <summary>
		/// Replaces the data of an existing entry with the same OID in place; otherwise it appends
		/// a new entry holding a copy of the value. It returns without effect when no extension
		/// list exists.
		/// </summary>
		public void SetExtensionValue(string oid, byte[] value)
		{
			if (!_isNew)
			{
				throw new MailException(202, "This property may not be set when a certificate is loaded.");
			}
			if (_extensions == null)
			{
				LoadExtensions();
			}
			if (_extensions == null)
			{
				return;
			}
			for (int i = 0; i < _extensions.GetCount(); i++)
			{
				BinaryAttachment extension = (BinaryAttachment)_extensions.GetItem(i);
				if (oid.Equals(extension.GetName()))
				{
					extension.SetData(value);
					return;
				}
			}
			_extensions.Add((object)new BinaryAttachment(oid, CodecUtilities.CopyBytesOrEmpty(value), false));
		}

		public ObjectList LoadExtensions()
		{
			if (_extensions == null && _certInfo != null)
			{
				_extensions = _certInfo.GetParameters();
			}
			return _extensions;
		}

		public ObjectList GetCrlDistributionPoints()
		{
			ObjectList points = new ObjectList();
			byte[] array = GetExtensionValue("2.5.29.31");
			if (array.Length == 0)
			{
				return points;
			}
			BerCodec root = new BerCodec(array);
			root.ParseRecursive();
			for (int i = 0; i < root.GetChildCount(); i++)
			{
				BerCodec point = root.GetChild(i);
				for (int j = 0; j < point.GetChildCount(); j++)
				{
					BerCodec field = point.GetChild(j);
					if (field.GetTag() == 160)
					{
						BerCodec name = field.GetChild(0);
						if (name.GetTag() == 160)
						{
							BerCodec fullName = name;
							for (int k = 0; k < fullName.GetChildCount(); k++)
							{
								points.Add((object)CodecUtilities.DecodeUtf8Bytes(fullName.GetChild(k).ReadBytesAt(0)));
							}
						}
					}
				}
			}
			return points;
		}

		public string GetExtendedKeyUsage()
		{
			return KeyFormatter.DecodeStringList(GetExtensionValue("2.5.29.37"));
		}

		public void SetExtendedKeyUsage(string usage)
		{
			if (!_isNew)
			{
				throw new MailException(202, "This property may not be set when a certificate is loaded.");
			}
			SetExtensionValue("2.5.29.37", KeyFormatter.EncodeStringList(usage));
		}

		public string GetSubjectName()
		{
			if (_certInfo == null)
			{
				return "";
			}
			return _certInfo.GetComment();
		}

		public string GetNotBeforeText()
		{
			if (_certInfo == null)
			{
				return "";
			}
			return _certInfo.GetSubject();
		}

		public string GetNotAfterText()
		{
			if (_certInfo == null)
			{
				return "";
			}
			return _certInfo.GetIssuer();
		}

		/// <summary>
		/// Formats the current time and parses it back through the same parser as the two validity
		/// texts, so all three values are compared the same way. It returns -1 before the start
		/// time, 1 after the end time and 0 in between, including at the exact boundaries.
		/// </summary>
		public int CompareValidityPeriod()
		{
			DateTime now = DateTimeHelper.ParseDate(DateTimeHelper.FormatNow("dd-MMM-yyyy HH:mm:ss"));
			DateTime notBefore = DateTimeHelper.ParseDate(GetNotBeforeText());
			DateTime notAfter = DateTimeHelper.ParseDate(GetNotAfterText());
			if (now.CompareTo(notBefore) < 0)
			{
				return -1;
			}
			if (now.CompareTo(notAfter) > 0)
			{
				return 1;
			}
			return 0;
		}

		/// <summary>
		/// Falls back to the stored subject when no entry is open.
		/// </summary>
		public string GetPrivateKeyName()
		{
			if (_certInfo == null)
			{
				return _subject;
			}
			if (_dnFormat == 1)
			{
				return _certInfo.GetIdentifier();
			}
			return _certInfo.GetPadding();
		}

		public string GetLastPassword()
		{
			return _lastPassword;
		}

		public string GetDistinguishedName()
		{
			if (_certInfo == null)
			{
				return "";
			}
			if (_dnFormat == 1)
			{
				return _certInfo.GetToken();
			}
			return _certInfo.GetRecipient();
		}

		/// <summary>
		/// Splits the DN on commas outside double quotes, drops empty segments, then rejoins the
		/// trimmed parts in reverse order with plain commas. S= becomes ST= and E= becomes
		/// emailAddress=. For example, CN=a, O="x, y", S=CA becomes ST=CA,O="x, y",CN=a. Text with
		/// no comma is returned unchanged.
		/// </summary>
		public string GetReversedDistinguishedName()
		{
			string text = _certInfo.GetToken();
			if (CodecUtilities.IsNullOrEmpty(text) || !text.Contains(","))
			{
				return text;
			}
			bool inQuotes = false;
			System.Text.StringBuilder current = new System.Text.StringBuilder();
			ObjectList parts = new ObjectList();
			for (int i = 0; i < text.Length; i++)
			{
				char c = text[i];
				if (inQuotes)
				{
					if (c == '"')
					{
						inQuotes = false;
						current.Append(c);
					}
					else
					{
						current.Append(c);
					}
				}
				else if (c == '"')
				{
					inQuotes = true;
					current.Append(c);
				}
				else if (c == ',')
				{
					if (current.Length > 0)
					{
						parts.Add((object)current.ToString());
						current = new System.Text.StringBuilder();
					}
				}
				else
				{
					current.Append(c);
				}
			}
			if (current.Length > 0)
			{
				parts.Add((object)current.ToString());
			}
			System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
			for (int num = parts.GetCount() - 1; num >= 0; num--)
			{
				string part = parts.GetItem(num).ToString().Trim();
				if (!CodecUtilities.IsNullOrEmpty(part))
				{
					if (part.StartsWith("S=", StringComparison.Ordinal))
					{
						part = "ST=" + CodecUtilities.SubstringFrom(part, 2);
					}
					else if (part.StartsWith("E=", StringComparison.Ordinal))
					{
						part = "emailAddress=" + CodecUtilities.SubstringFrom(part, 2);
					}
					stringBuilder.Append(part);
					if (num > 0)
					{
						stringBuilder.Append(",");
					}
				}
			}
			return stringBuilder.ToString();
		}

		public string GetKeyContainerName()
		{
			if (_store == null)
			{
				return "";
			}
			return _store.GetToken(_certInfo.GetSender());
		}

		public bool HasPrivateKey()
		{
			if (_store == null)
			{
				return false;
			}
			return _store.HasItem(_certInfo.GetSender());
		}

		public string GetPemCertificate()
		{
			if (KeyFormatter.Counter == 1)
			{
				return GetPemWithKey();
			}
			return GetPemBlock();
		}

		public string GetPrivateKeyPem()
		{
			if (KeyFormatter.Counter == 1)
			{
				return GetPemWithoutKey();
			}
			return GetPrivateKeyBlob();
		}

		public string GetPemBlock()
		{
			if (_store == null)
			{
				return "";
			}
			return _store.GetPath(_certInfo.GetSender());
		}

		public string GetPrivateKeyBlob()
		{
			if (_store == null)
			{
				return "";
			}
			return _store.Hash(_subject, _certificateData);
		}

		public string GetPemWithKey()
		{
			if (_store == null || !HasPrivateKey())
			{
				return "";
			}
			return KeyFormatter.ToXmlKeyString(this, true);
		}

		public string GetPemWithoutKey()
		{
			if (_store == null)
			{
				return "";
			}
			return KeyFormatter.ToXmlKeyString(this, false);
		}

		/// <summary>
		/// The result is cached after the first call. The store's own count is asked first; only
		/// when it returns -1 is the algorithm name mapped: empty gives 0, RSA_RSA 1, X957_DSA 2,
		/// IdEcPublicKey 3, EdDSA 4 and any other name 255. GetFingerprint depends on these values
		/// 1 to 4.
		/// </summary>
		public int GetKeyType()
		{
			if (_store == null)
			{
				return 0;
			}
			if (_keyType == -1)
			{
				_keyType = _store.GetCount();
				if (_keyType == -1)
				{
					string text = GetKeyAlgorithmName();
					if (text == null || text.Length == 0)
					{
						_keyType = 0;
					}
					else if (text.Equals("RSA_RSA"))
					{
						_keyType = 1;
					}
					else if (text.Equals("X957_DSA"))
					{
						_keyType = 2;
					}
					else if (text.Equals("IdEcPublicKey"))
					{
						_keyType = 3;
					}
					else if (text.Equals("EdDSA"))
					{
						_keyType = 4;
					}
					else
					{
						_keyType = 255;
					}
				}
			}
			return _keyType;
		}

		public string GetKeyAlgorithmName()
		{
			if (_certInfo == null)
			{
				return "";
			}
			return _certInfo.GetPassword();
		}

		public void SetKeyFormat(string format)
		{
			if (!_isNew)
			{
				throw new MailException(202, "This property may not be set when a certificate is loaded.");
			}
			if (_certInfo != null)
			{
				_certInfo.SetPassword(format);
			}
		}

		public int GetKeySize()
		{
			if (_certInfo == null)
			{
				return 0;
			}
			return _certInfo.GetIterations();
		}

		public string GetSerialNumber()
		{
			if (_certInfo == null)
			{
				return "";
			}
			return _certInfo.GetAlgorithm();
		}

		public string GetThumbprintText()
		{
			if (_certInfo == null)
			{
				return "";
			}
			return _certInfo.GetMode();
		}

		public string GetSignatureAlgorithm()
		{
			return _certInfo.GetLocation();
		}

		public string GetCertificateHash()
		{
			return _certInfo.GetHost();
		}

		public string GetKeyUsageText()
		{
			return _certInfo.GetResource();
		}

		public string GetKeyUsageDescription()
		{
			return KeyFormatter.FormatKeyUsage(GetKeyUsageFlags());
		}

		public void SetKeyUsageDescription(string description)
		{
			if (!_isNew)
			{
				throw new MailException(202, "This property may not be set when a certificate is loaded.");
			}
			SetKeyUsageFlags(KeyFormatter.ParseKeyUsage(description));
		}

		public int GetKeyUsageFlags()
		{
			byte[] array = GetExtensionValue("2.5.29.15");
			if (array == null || array.Length == 0)
			{
				return 0;
			}
			BitStringElement keyUsage = new BitStringElement();
			keyUsage.Decode(array);
			int length = keyUsage.Value.Length;
			return CodecUtilities.ReadBigEndianInt(keyUsage.Value, 0, length) & 0xFF;
		}

		/// <summary>
		/// A positive value is written as a two-byte BIT STRING value into the keyUsage extension.
		/// Zero or a negative value removes the first keyUsage entry instead, if the extension list
		/// can be loaded.
		/// </summary>
		public void SetKeyUsageFlags(int flags)
		{
			if (!_isNew)
			{
				throw new MailException(202, "This property may not be set when a certificate is loaded.");
			}
			if (flags > 0)
			{
				BitStringElement keyUsage = new BitStringElement();
				keyUsage.Value = CodecUtilities.EncodeIntFixed(flags, 2);
				SetExtensionValue("2.5.29.15", keyUsage.Encode());
				return;
			}
			if (_extensions == null)
			{
				LoadExtensions();
			}
			if (_extensions == null)
			{
				return;
			}
			for (int i = 0; i < _extensions.GetCount(); i++)
			{
				BinaryAttachment extension = (BinaryAttachment)_extensions.GetItem(i);
				if ("2.5.29.15".Equals(extension.GetName()))
				{
					_extensions.RemoveAt(i);
					break;
				}
			}
		}

		public string GetPublicKeyParameters()
		{
			if (_certInfo == null)
			{
				return "";
			}
			return _certInfo.GetSignature();
		}

		public AsymmetricKey GetPrivateKeyObject()
		{
			if (_store == null)
			{
				return null;
			}
			return _store.GetSession(_certInfo.GetSender());
		}

		public CryptoKey GetKeyObject()
		{
			if (_store == null)
			{
				return null;
			}
			return _store.GetCipher(_subject, _certificateData);
		}

		/// <summary>
		/// Throws for a missing key as well as for any key that is not an IProviderHolder.
		/// </summary>
		private IProviderHolder GetRsaKeyHolder()
		{
			AsymmetricKey key = GetPrivateKeyObject();
			if (!(key is IProviderHolder))
			{
				throw new MailException(0, "Private key found with algorithm other than RSA.");
			}
			return (IProviderHolder)key;
		}

		public byte[] GetRsaModulusBytes()
		{
			return GetRsaKeyHolder().GetProvider().ToUnsignedBytes();
		}

		public byte[] GetRsaExponentBytes()
		{
			return GetRsaKeyHolder().GetKey().ToUnsignedBytes();
		}

		public nint GetStoreHandle()
		{
			if (_store == null)
			{
				return IntPtr.Zero;
			}
			return _store.GetHandle();
		}

		public void SetStoreHandle(nint handle)
		{
		}

		public string GetMd5Fingerprint()
		{
			return GetFingerprint("MD5");
		}

		/// <summary>
		/// Builds an SSH-style public key blob from the key object, taking the key from the
		/// private-key blob when the store gives none. Each length-prefixed part is written in the
		/// order used for ssh-rsa, ssh-dss, ecdsa-sha2 with the curve name, or the Ed key type,
		/// according to GetKeyType. The blob is transformed with selector 7 for SHA1, 15 for SHA256
		/// and 6 for any other name, and that result is transformed again with selector 8. The
		/// output characters are then joined in pairs with colons, so "abcd" becomes "ab:cd".
		/// </summary>
		public string GetFingerprint(string algorithm)
		{
			string text = "";
			try
			{
				PacketBuffer buffer = new PacketBuffer();
				CryptoKey key = GetKeyObject();
				if (key == null && GetPrivateKeyBlob().Length > 0)
				{
					Certificate2 keyCertificate = new Certificate2(CodecUtilities.EncodeLatin1Bytes(GetPrivateKeyBlob()));
					key = keyCertificate.GetKeyObject();
				}
				if (key != null)
				{
					if (GetKeyType() == 1)
					{
						ICompositeSession rsaKey = (ICompositeSession)(object)key;
						if (rsaKey == null && GetPrivateKeyBlob().Length > 0)
						{
							Certificate2 rsaCertificate = new Certificate2(CodecUtilities.EncodeLatin1Bytes(GetPrivateKeyBlob()));
							rsaKey = (ICompositeSession)(object)rsaCertificate.GetKeyObject();
						}
						if (rsaKey != null)
						{
							buffer.WriteString("ssh-rsa");
							buffer.WriteBuffer(rsaKey.GetCore().ToUnsignedBytes());
							buffer.WriteBuffer(rsaKey.GetKey().ToUnsignedBytes());
						}
					}
					else if (GetKeyType() == 2)
					{
						IExtendedProviderHost dsaKey = (IExtendedProviderHost)(object)key;
						if (dsaKey != null)
						{
							buffer.WriteString("ssh-dss");
							buffer.WriteBuffer(dsaKey.GetProviders().GetPrimary().ToUnsignedBytes());
							buffer.WriteBuffer(dsaKey.GetProviders().GetSecondary().ToUnsignedBytes());
							buffer.WriteBuffer(dsaKey.GetProviders().GetFallback().ToUnsignedBytes());
							buffer.WriteBuffer(dsaKey.GetMainProvider().ToUnsignedBytes());
						}
					}
					else if (GetKeyType() == 3)
					{
						ICertificateStoreProvider ecKey = (ICertificateStoreProvider)(object)key;
						if (ecKey != null)
						{
							EcKeyData ecData = new EcKeyData();
							ecData.CurveId = CurveHelper.GetCurveId(ecKey.GetConnection());
							ecData.X = EcKeyData.PadToLength(CurveHelper.ToBytes(ecKey.GetStore().GetX()), ecData.GetFieldSize());
							ecData.Y = EcKeyData.PadToLength(CurveHelper.ToBytes(ecKey.GetStore().GetY()), ecData.GetFieldSize());
							string curveName = CurveHelper.GetCurveName(ecData.CurveId);
							buffer.WriteString("ecdsa-sha2-" + curveName);
							buffer.WriteString(curveName);
							buffer.WriteBuffer(ecData.EncodePoint(false));
						}
					}
					else if (GetKeyType() == 4)
					{
						EdKey2 edKey = (EdKey2)(object)key;
						if (edKey != null)
						{
							EcKeyData edData = new EcKeyData();
							edData.CurveId = edKey.GetCurveParameters().GetCurveId();
							edData.PublicKey = edKey.GetPublicKeyBytes();
							// Curve id 3 is written as ssh-ed25519; every other Ed curve id is
							// written as ssh-ed448.
							if (edData.CurveId == 3)
							{
								buffer.WriteString("ssh-ed25519");
							}
							else
							{
								buffer.WriteString("ssh-ed448");
							}
							buffer.WriteBuffer(edData.PublicKey);
						}
					}
				}
				if (buffer.GetLength() > 0)
				{
					byte[] array = buffer.ToArray();
					int num;
					if (CodecUtilities.EqualsIgnoreCase(algorithm, "SHA1"))
					{
						num = 7;
					}
					else if (CodecUtilities.EqualsIgnoreCase(algorithm, "SHA256"))
					{
						num = 15;
					}
					else
					{
						num = 6;
					}
					byte[] array2 = CodecUtilities.TransformBytesNoFlag(8, CodecUtilities.TransformBytesNoFlag(num, array));
					int num2 = 0;
					while (num2 < array2.Length)
					{
						text += ((char)array2[num2++]).ToString();
						text += ((char)array2[num2++]).ToString();
						if (num2 < array2.Length)
						{
							text += ":";
						}
					}
				}
			}
			catch (MailException)
			{
			}
			return text;
		}

		public bool IsPrivateKeyPresent()
		{
			return _certInfo != null && _certInfo.IsEnabled();
		}

		public string GetEdKeyText()
		{
			if (GetKeyType() == 4)
			{
				EdPrivateKey edKey = (EdPrivateKey)(object)GetPrivateKeyObject();
				if (edKey != null)
				{
					return edKey.GetText();
				}
			}
			return "";
		}

		/// <summary>
		/// Parses the store bytes again on every call instead of using _pkcs12, and returns "" when
		/// the subject matches no certificate. GetIssuerCommonName works the same way.
		/// </summary>
		public string GetSubjectCommonName()
		{
			Pkcs12Store2 pkcs12 = new Pkcs12Store2();
			pkcs12.LoadWithPassword(_storeData, _storePassword);
			pkcs12.SelectBySubject(_subject);
			if (pkcs12.CurrentCertificate() != null)
			{
				return pkcs12.CurrentCertificate().Content.Certificate.TbsCertificate.Subject.CommonName.Value.Text;
			}
			return "";
		}

		public string GetIssuerCommonName()
		{
			Pkcs12Store2 pkcs12 = new Pkcs12Store2();
			pkcs12.LoadWithPassword(_storeData, _storePassword);
			pkcs12.SelectBySubject(_subject);
			if (pkcs12.CurrentCertificate() != null)
			{
				return pkcs12.CurrentCertificate().Content.Certificate.TbsCertificate.Issuer.CommonName.Value.Text;
			}
			return "";
		}

		/// <summary>
		/// Scans at most the first 5000 bytes. Any byte below 43 ('+') other than space, CR, LF or
		/// tab, or any byte above 122 ('z'), marks the data as binary, and the data is returned
		/// unchanged. Otherwise all the data is decoded as base64.
		/// </summary>
		internal static byte[] DecodeTextOrBinary(byte[] data)
		{
			int num = 5000;
			if (data.Length < 5000)
			{
				num = data.Length;
			}
			for (int i = 0; i < num; i++)
			{
				if ((data[i] < 43 && data[i] != 32 && data[i] != 13 && data[i] != 10 && data[i] != 9) || data[i] > 122)
				{
					return data;
				}
			}
			return CodecUtilities.DecodeBase64FromBytes(data);
		}

		public void SetUseInternalApi(bool useInternalApi)
		{
			_useInternalApi = useInternalApi;
		}

		/// <summary>
		/// Reports the internal API as in use off Windows even when the flag was set to false.
		/// </summary>
		public bool UsesInternalApi()
		{
			return _useInternalApi || !EmptyBytes.IsWindows;
		}

		public bool IsSpecialStoreType()
		{
			return _storeType == 22;
		}

		/// <summary>
		/// MemberwiseClone makes a shallow copy, so the clone shares the store, entry, extension
		/// list, container and byte arrays; disposing either copy disconnects the store both of
		/// them use.
		/// </summary>
		public override object Clone()
		{
			return MemberwiseClone();
		}
	}
}
