/*
 * Holds helper classes for checking certificate chains and for building MIME mail and form parts.
 * CertChainValidator passes itself to a CertificateManager as the event sink, so the manager's
 * per-certificate callbacks (FireCertChain, FireCertList) fill the fields that Validate and
 * GetSubjectList then return. MessageBuilder keeps the text body in part 0 of a MimeMessage,
 * appends its MailAttachment parts when Send runs, and forwards transfer events to its owner.
 * FormDataPart and FormFieldPart are MIME parts with disposition form-data. FirewallSettings holds
 * proxy settings that can't change while connected.
 */
namespace Asn1Codec {
	using System;
    using System.Collections;
    using System.Runtime.CompilerServices;
	
	using Support;

	#pragma warning disable CS0169, CS0649

	#region CertChainValidator

	/// <summary>
	/// Works out a trust status by letting a CertificateManager walk a certificate's chain and
	/// report each certificate back through the ICertificateEvents callbacks below. It also builds
	/// a cached list of DER-encoded subject names for the certificates in the "Root" store.
	/// </summary>
	internal class CertChainValidator : ICertificateEvents {

		#region Constants

		/// <summary>
		/// Bit cleared from the trust status when the chain reaches a trusted or accepted
		/// self-signed certificate. For example, a status of 48 becomes 16.
		/// </summary>
		public const int UnknownCaFlag = 32;

		#endregion

		#region Fields

		/// <summary>
		/// Result of the latest FireCertChain callback that was not skipped. RunValidation doesn't
		/// reset it, so a run with no callbacks returns the value left by the previous run (0 at
		/// first).
		/// </summary>
		private int trustStatus;

		/// <summary>
		/// Map from subject string to encoded distinguished name, filled by FireCertList. It is
		/// null until the first GetSubjectList call, which also marks that the cache has been
		/// built.
		/// </summary>
		private Hashtable rootCertificates;
		/// <summary>
		/// Map from short attribute names such as "CN" to OIDs. It is filled only by
		/// InitAttributeOids, which runs inside GetSubjectList before any FireCertList callback can
		/// use it.
		/// </summary>
		private Hashtable attributeOids;

		/// <summary>
		/// Option bits (SelfSignedFlag, AllowUnknownRootFlag) read by FireCertChain during one
		/// validation run.
		/// </summary>
		private int validationOptions;

		/// <summary>
		/// Certificates the caller accepts as trust anchors, checked against each chain certificate
		/// in FireCertChain. When null, trustStatus is taken from the manager unchanged apart from
		/// the option bits.
		/// </summary>
		private ObjectList trustedCertificates;

		/// <summary>
		/// Set once a chain certificate matches or is signed by a trusted certificate. After that,
		/// later callbacks in the same run are ignored, so the status set at the match is the one
		/// returned.
		/// </summary>
		private bool chainVerified;


		public const int Ia5StringTag = 22;

		public const string CommonNameOid = "2.5.4.3";
		public const string SerialNumberOid = "2.5.4.5";
		public const string CountryOid = "2.5.4.6";
		public const string LocalityOid = "2.5.4.7";
		public const string StateOid = "2.5.4.8";
		public const string StreetOid = "2.5.4.9";
		public const string OrganizationOid = "2.5.4.10";
		public const string OrganizationalUnitOid = "2.5.4.11";
		public const string TitleOid = "2.5.4.12";
		public const string PostalCodeOid = "2.5.4.17";

		public const string UidOid = "0.9.2342.19200300.100.1.1";
		public const string Rfc822MailboxOid = "0.9.2342.19200300.100.1.3";

		public const string EmailOid = "1.2.840.113549.1.9.1";
		public const string DomainComponentOid = "0.9.2342.19200300.100.1.25";
		public const string UnstructuredNameOid = "1.2.840.113549.1.9.2";
		public const string Pkcs9Reserved8Oid = "1.2.840.113549.1.9.8";

		public const int SelfSignedFlag = 16;
		/// <summary>
		/// Used both as an option bit and as a trust-status bit: when this option is set, bit 1 is
		/// cleared from each reported status.
		/// </summary>
		public const int AllowUnknownRootFlag = 1;

		#endregion

		/// <summary>
		/// Clears any options from an earlier call and searches a fixed semicolon-separated list of
		/// CA bundle files.
		/// </summary>
		public int Validate(Certificate2 e) {
			validationOptions = 0;
			return RunValidation(e, "/etc/ssl/ca-bundle.pem;/etc/pki/tls/certs/ca-bundle.crt;/etc/ssl/certs/ca-certificates.crt;/etc/pki/tls/cacert.pem");
		}

		/// <summary>
		/// Same as Validate, but the caller supplies the semicolon-separated CA file paths and the
		/// option bits.
		/// </summary>
		public int ValidateWithOptions(Certificate2 e, string o, int options) {
			validationOptions = options;
			return RunValidation(e, o);
		}

		/// <summary>
		/// ListCertificateChain calls FireCertChain on this instance for each certificate it
		/// reports, and those calls set trustStatus before it is returned here. chainVerified is
		/// reset first so a match in an earlier run can't suppress this run's callbacks.
		/// </summary>
		public int RunValidation(Certificate2 e, string o) {
			chainVerified = false;
			CertificateManager manager = new CertificateManager(this, this, true);
			manager.SetCaCertFilePaths(o);
			manager.SetCertificate(e);
			manager.ListCertificateChain();
			return trustStatus;
		}

		public void SetTrustedCertificates(ObjectList e) {
			trustedCertificates = e;
		}

		/// <summary>
		/// On the first call it lists the "Root" store through a manager whose FireCertList
		/// callbacks fill rootCertificates. Later calls reuse that cache. The returned values come
		/// in Hashtable enumeration order, which is not guaranteed to match insertion order.
		/// </summary>
		public ObjectList GetSubjectList() {
			if (rootCertificates == null) {
				InitAttributeOids();
				CertificateManager manager = new CertificateManager(this, this);
				// The map must exist before ListCertificates runs, because FireCertList writes
				// into it during that call.
				rootCertificates = new Hashtable();
				manager.useInternalSecurityApi = true;
				manager.SetCertificateData(CodecUtilities.EncodeLatin1Bytes("Root"));
				manager.SetStoreType(1);
				manager.ListCertificates();
				// After listing, the manager state is reset and the store settings are written
				// again with store type 0, leaving the manager as it was configured before the
				// listing.
				manager.ResetCertificateState();
				manager.SetCertificateData(CodecUtilities.EncodeLatin1Bytes("Root"));
				manager.SetStoreType(0);
			}
			ObjectList e = new ObjectList();
			IEnumerator keys = SystemUtil.GetDictionaryKeyEnumerator(rootCertificates);
			while (keys.MoveNext()) {
				e.Add(SystemUtil.GetDictionaryValue(rootCertificates, keys.Current));
			}
			return e;
		}

		/// <summary>
		/// Called by the manager for each chain certificate. Each call that isn't skipped
		/// overwrites trustStatus, so the last certificate reported decides the result unless a
		/// trusted match stops further updates.
		/// </summary>
		public void FireCertChain(byte[] certEncoded, string certSubject, string certIssuer, string serialNumber, int trustStatus, int trustInfo) {
			if (chainVerified) {
				return;
			}
			this.trustStatus = trustStatus;
			// With the self-signed option, a certificate whose subject string equals its issuer
			// string loses the unknown-CA bit. For example, 48 with subject "CN=a" and issuer
			// "CN=a" gives 16.
			if ((validationOptions & SelfSignedFlag) == SelfSignedFlag && certSubject.Equals(certIssuer)) {
				this.trustStatus = this.trustStatus & ~UnknownCaFlag;
			}
			if ((validationOptions & AllowUnknownRootFlag) == AllowUnknownRootFlag) {
				this.trustStatus = this.trustStatus & ~AllowUnknownRootFlag;
			}
			if ((trustedCertificates != null) && !chainVerified) {
				// The trusted list is scanned in order, and the first certificate that is the same
				// one, or whose subject matches this issuer, ends the scan.
				for (int i = 0; i < trustedCertificates.GetCount(); i++) {
					Certificate2 trusted = (Certificate2)trustedCertificates.GetItem(i);
					try {
						// Matching by subject, issuer, serial and MD5 fingerprint accepts the
						// chain certificate itself as trusted.
						if (IsSameCertificate(certEncoded, certSubject, certIssuer, serialNumber, trusted)) {
							chainVerified = true;
							this.trustStatus = this.trustStatus & ~UnknownCaFlag;
							break;
						}
						// Otherwise a trusted certificate whose subject (GetPrivateKeyName) equals
						// this certificate's issuer must also verify this certificate's signature.
						// The loop breaks after such an issuer match even when the self-check
						// below fails, so later trusted entries are not tried.
						if (trusted.GetPrivateKeyName().Equals(certIssuer) && KeyFormatter.VerifyCertificate(new Certificate2(certEncoded).GetRawCertificateBytes(), trusted.GetRawCertificateBytes())) {
							bool selfSigned = true;
							if (trusted.GetPrivateKeyName().Equals(trusted.GetDistinguishedName())) { // if cert is not self-signed, then don't check signature
								selfSigned = KeyFormatter.VerifyCertificate(trusted.GetRawCertificateBytes(),
									trusted.GetRawCertificateBytes());
							}
							// Verification is marked only when the trusted issuer passed its own
							// signature check or was not self-issued.
							if (selfSigned) {
								chainVerified = true;
								this.trustStatus = this.trustStatus & ~UnknownCaFlag;
							}
							break;
						}
					} catch (Exception) {
					}
				}
			}
		}

		/// <summary>
		/// Called during GetSubjectList's listing. The first certificate seen for a subject string
		/// keeps its entry, and later duplicates are ignored.
		/// </summary>
		public void FireCertList(byte[] certEncoded, string certSubject, string certIssuer, string serialNumber, bool hasPrivateKey) {
			if (!rootCertificates.ContainsKey(certSubject)) {
				SystemUtil.SetDictionaryValue(rootCertificates, certSubject, EncodeDistinguishedName(certSubject));
			}
		}

		/// <summary>
		/// Errors from the manager are ignored, so they leave trustStatus and the root cache
		/// unchanged.
		/// </summary>
		public void FireError(int errorCode, string description) {
		}

		public void FireKeyList(string container, int keyType, string algId, int keyLen) {
		}

		public void FireStoreList(string certStore) {
		}

		public void FireLog(int logLevel, string message, string logType) {
		}

		/// <summary>
		/// Parses a string like "CN=a, O=\"x,y\"" into a SEQUENCE of SETs, each holding one
		/// attribute. Spaces are dropped from names but kept in values, and commas inside quotes
		/// stay part of the value. Tracing "CN=a, O=b": (CN, a) is emitted at the comma, the space
		/// is skipped, and (O, b) is emitted at the last character.
		/// </summary>
		private byte[] EncodeDistinguishedName(string e) {
			BerCodec encoded = new BerCodec();
			TextBuilder attributeName = new TextBuilder();
			TextBuilder attributeValue = new TextBuilder();
			bool readingName = true;
			bool inQuotes = false;
			bool attributeDone = false;
			for (int i = 0; i < e.Length; i++) {
				char current = e[i];
				if (readingName) {
					// Only the first '=' of an attribute switches to value mode. Any further '='
					// is appended to the value.
					if (current == '=') {
						readingName = false;
					} else if (current != ' ') {
						attributeName.Append(current);
					}
				} else {
					if (inQuotes) {
						if (current == '\"') {
							inQuotes = false;
						} else {
							attributeValue.Append(current);
						}
					} else {
						if (current == '\"') {
							inQuotes = true;
						} else if (current == ',') {
							readingName = true;
							attributeDone = true;
						} else {
							attributeValue.Append(current);
						}
					}
					// The last character closes the pending attribute even without a trailing
					// comma. A string that ends while a name is still being read, such as one with
					// a trailing comma, emits no attribute for that name.
					if (i == e.Length - 1) {
						attributeDone = true;
					}
					if (attributeDone) {
						BerCodec attribute = EncodeAttribute(attributeName.GetText(), attributeValue.GetText());
						BerCodec attributeSet = WrapInSet(attribute);
						encoded.AppendReader(attributeSet);
						attributeValue.SetLength(0);
						attributeName.SetLength(0);
						attributeDone = false;
					}
				}
			}
			// 48 is the BER SEQUENCE tag for the outer Name. An empty input gives just this tag
			// with no attributes.
			encoded.SetOffset(48);
			return encoded.GetEncodedBytes();
		}

		/// <summary>
		/// Adds a SET tag to the given encoded sequence data.
		/// </summary>
		private BerCodec WrapInSet(BerCodec e) {
			BerCodec set = new BerCodec();
			set.SetOffset(49);
			set.AppendReader(e);
			return set;
		}

		/// <summary>
		/// Builds one attribute as a SEQUENCE of the OID (tag 6, OBJECT IDENTIFIER) and the value
		/// as UTF-8 bytes under the string tag chosen for that OID.
		/// </summary>
		private BerCodec EncodeAttribute(string e, string o) {
			BerCodec attribute = new BerCodec();
			string oid = GetAttributeOid(e);
			attribute.WriteOidWithTag(oid, 6);
			attribute.WriteBytesWithLength(CodecUtilities.EncodeUtf8Direct(o), GetStringTag(oid));
			attribute.MarkAsSequence();
			return attribute;
		}

		private string GetAttributeOid(string e) {
			string oid = (string)SystemUtil.GetDictionaryValue(attributeOids, e);
			if (oid == null) {
				oid = e;
			}
			return oid;
		}

		/// <summary>
		/// Country, serial number and the PKCS#9 OID ending in .8 use tag 19 (PrintableString).
		/// Email, domain component, RFC 822 mailbox and unstructured name use 22 (IA5String).
		/// Everything else uses 12 (UTF8String).
		/// </summary>
		private int GetStringTag(string e) {
			if (e.Equals(CountryOid) || e.Equals(SerialNumberOid) || e.Equals(Pkcs9Reserved8Oid)) {
				return 19;
			} else {
				if (e.Equals(EmailOid) || e.Equals(DomainComponentOid) || e.Equals(Rfc822MailboxOid) || e.Equals(UnstructuredNameOid)) {
					return Ia5StringTag;
				} else {
					return 12;
				}
			}
		}

		private void InitAttributeOids() {
			attributeOids = new Hashtable();
			SystemUtil.SetDictionaryValue(attributeOids, "E", EmailOid);
			SystemUtil.SetDictionaryValue(attributeOids, "DC", DomainComponentOid);
			SystemUtil.SetDictionaryValue(attributeOids, "CN", CommonNameOid);
			SystemUtil.SetDictionaryValue(attributeOids, "C", CountryOid);
			SystemUtil.SetDictionaryValue(attributeOids, "L", LocalityOid);
			SystemUtil.SetDictionaryValue(attributeOids, "S", StateOid);
			SystemUtil.SetDictionaryValue(attributeOids, "STREET", StreetOid);
			SystemUtil.SetDictionaryValue(attributeOids, "O", OrganizationOid);
			SystemUtil.SetDictionaryValue(attributeOids, "OU", OrganizationalUnitOid);
			SystemUtil.SetDictionaryValue(attributeOids, "T", TitleOid);
			SystemUtil.SetDictionaryValue(attributeOids, "PostalCode", PostalCodeOid);
			SystemUtil.SetDictionaryValue(attributeOids, "SERIALNUMBER", SerialNumberOid);
			SystemUtil.SetDictionaryValue(attributeOids, "UNSTRUCTUREDNAME", UnstructuredNameOid);
			// Both UNSTRUCTUREDNAME and UNSTRUCTUREDADDRESS map to the same OID here.
			SystemUtil.SetDictionaryValue(attributeOids, "UNSTRUCTUREDADDRESS", UnstructuredNameOid);
		}

		/// <summary>
		/// The subject, issuer and serial strings must all match before the more costly step of
		/// parsing the encoded bytes for an MD5 fingerprint comparison.
		/// </summary>
		private bool IsSameCertificate(byte[] e, string o, string issuer, string serialNumber, Certificate2 candidate) {
			string candidateSubject = candidate.GetPrivateKeyName();
			string candidateIssuer = candidate.GetDistinguishedName();
			string candidateSerial = candidate.GetSerialNumber();
			if (o.Equals(candidateSubject) && issuer.Equals(candidateIssuer) && serialNumber.Equals(candidateSerial)) {
				string fingerprint = candidate.GetMd5Fingerprint();
				if (new Certificate2(e).GetMd5Fingerprint() == fingerprint) {
					return true;
				}
			}
			return false;
		}


	}
	#endregion

	#region MailAttachment

	/// <summary>
	/// A MIME part with disposition "attachment" whose display name and name are kept through the
	/// base part's source text and name fields.
	/// </summary>
	internal class MailAttachment : MimePart {
		#region Constructors

		public MailAttachment() : this("", "", (StreamAdapter)null, "") { }

		public MailAttachment(string e) : this(e, "", (StreamAdapter)null, "") { }

		/// <summary>
		/// The two-string form takes the name first and the display name second, and passes them to
		/// the main constructor in swapped positions.
		/// </summary>
		public MailAttachment(string e, string o) : this(o, e, (StreamAdapter)null, "") { }

		public MailAttachment(string e, StreamAdapter o) : this("", e, o, "") { }

		public MailAttachment(string e, StreamAdapter o, string encoding)
			: this("", e, o, encoding) { }

		/// <summary>
		/// Only non-empty strings and a non-null stream are applied, so base defaults remain for
		/// anything left empty. The name is set before the stream so that SetContentStream2 can
		/// copy it into the file name.
		/// </summary>
		public MailAttachment(string e, string o, StreamAdapter stream, string encoding) {
			if (encoding.Length > 0) {
				SetTransferEncoding(encoding);
			}
			if (e.Length > 0) {
				SetDisplayName(e);
			}
			if (o.Length > 0) {
				SetName(o);
			}
			if (stream != null) {
				SetContentStream2(stream);
			}
			SetDisposition("attachment");
		}

		#endregion

		#region Methods

		public string GetDisplayName() {
			return GetSourceText();
		}

		public StreamAdapter GetContentStream2() {
			return GetContentStream();
		}

		/// <summary>
		/// When content comes from a stream, the file name follows the name, so renaming after
		/// attaching keeps both in step.
		/// </summary>
		public override void SetName(string e) {
			base.SetName(e);
			if (GetContentStream2() != null) {
				SetFileName(e);
			}
		}

		public void SetDisplayName(string e) {
			SetSourceText(e);
		}

		/// <summary>
		/// The file name is taken from the current name before the stream is attached. A null
		/// stream is still passed to AttachStream but leaves the file name unchanged.
		/// </summary>
		public void SetContentStream2(StreamAdapter e) {
			if (e != null) {
				SetFileName(GetName());
			}
			AttachStream(e);
		}

		/// <summary>
		/// MemberwiseClone is shallow, so a clone shares the same stream and other referenced
		/// objects with the original.
		/// </summary>
		public override object Clone() {
			return MemberwiseClone();
		}
		#endregion
	}

	#endregion

	#region MessageBuilder

	/// <summary>
	/// Turns an SMTP session into a message sender: the body text lives in part 0 of mimeMessage,
	/// and attachments are appended as further parts only while Send runs. messagePrepared blocks
	/// changes to the text and attachments between building and sending.
	/// </summary>
	internal class MessageBuilder : SmtpSession {
		#region Constants

		internal const int StateIdle = 0;
		internal const int StateRunning = 1;
		#endregion

		#region Fields
		/// <summary>
		/// Set only when the owner implements ITransferStatusEvents. Otherwise the event overrides
		/// below do nothing.
		/// </summary>
		private ITransferStatusEvents transferEvents;
		private int currentAction;
		private MimeMessage mimeMessage;
		private bool messagePrepared;
		private FilePath tempFile;

		private string mimeHeaders = "";
		private ObjectList attachments = new ObjectList();
		/// <summary>
		/// Transfer encoding applied to body part 0 unless the charset is ISO-2022-JP.
		/// </summary>
		private int messageTextEncoding = 1;
		private bool overrideFilename;
		#endregion

		public MessageBuilder(object owner, object events)
			: base(owner, events) {
			if (owner is ITransferStatusEvents) {
				transferEvents = (ITransferStatusEvents)owner;
			}
			InitFields();
		}

		/// <summary>
		/// Also used by Reset. It creates a new MimeMessage holding a single empty part that serves
		/// as the text body. A MailException from adding that part is ignored.
		/// </summary>
		private void InitFields() {
			currentAction = 0;
			mimeHeaders = "";
			messagePrepared = false;
			tempFile = null;
			attachments = new ObjectList();
			messageTextEncoding = 1;
			overrideFilename = false;
			mimeMessage = new MimeMessage(null, SyncRoot);
			mimeMessage.SetMaxParts(MaxParts);
			try {
				mimeMessage.GetParts().Add(new MimePart());
			} catch (MailException) {
			}
		}

		public override void Reset() {
			InitFields();
		}

		/// <summary>
		/// Disposes the MIME message before the base class handles the interrupt.
		/// </summary>
		public override void HandleInterruptRequest(bool e) {
			if (mimeMessage != null) {
				mimeMessage.Dispose();
			}
			base.HandleInterruptRequest(e);
		}

		/// <summary>
		/// Handles four configuration names and passes the rest to the base class. Queries return
		/// the current value as text, and assignments return "". The attachment options index into
		/// attachments directly without EnsureAttachment's range check.
		/// </summary>
		protected internal override string ApplyOption(PropertyRequest request) {
			if (request.Matches("MessageTextEncoding")) {
				if (request.IsQuery()) {
					return "" + messageTextEncoding;
				}
				messageTextEncoding = request.GetInt();
			} else if (request.Matches("OverrideFilename")) {
				if (request.IsQuery()) {
					return "" + GetOverrideFilename();
				}
				SetOverrideFilename(request.GetBool());
			} else if (request.Matches("AttachmentType")) {
				int typeIndex = request.GetIndex();
				if (request.IsQuery()) {
					return ((MailAttachment)attachments.GetItem(typeIndex)).GetContentType();
				}
				((MailAttachment)attachments.GetItem(typeIndex)).SetContentType(request.GetValue());
				return "";
			} else if (request.Matches("AttachmentEncoding")) {
				int encodingIndex = request.GetIndex();
				if (request.IsQuery()) {
					return "" + ((MailAttachment)attachments.GetItem(encodingIndex)).GetTransferEncodingIndex();
				}
				((MailAttachment)attachments.GetItem(encodingIndex)).SetTransferEncodingIndex(request.GetInt());
			} else {
				return base.ApplyOption(request);
			}
			return "";
		}

		/// <summary>
		/// Throws error 166 while a message is prepared for sending. The file name becomes the
		/// attachment's name, with no display name or stream.
		/// </summary>
		public void AddFileAttachment(string fileName) {
			if (messagePrepared) {
				throw new MailException(166, "Busy performing current action.");
			}
			AddAttachment(new MailAttachment(fileName, "", (StreamAdapter)null, ""));
		}

		/// <summary>
		/// Action 1 builds and sends the message.
		/// </summary>
		public override void Send() {
			DoAction(1);
		}

		/// <summary>
		/// Action 0 only raises the interrupt and doesn't take the busy lock.
		/// </summary>
		public override void Interrupt() {
			DoAction(0);
		}

		public override bool IsIdle() {
			return currentAction == 0;
		}

		public override int GetCurrentAction() {
			return currentAction;
		}

		/// <summary>
		/// Clears attachments before the base fields, so a reset message carries none.
		/// </summary>
		protected internal override void ResetMessageFields() {
			if (attachments != null) {
				attachments.Clear();
			}
			base.ResetMessageFields();
		}

		/// <summary>
		/// Returns true here, so PrepareMessage uses the temp-file path unless a subclass overrides
		/// it.
		/// </summary>
		protected internal virtual bool ShouldEncodeAsMime() {
			return true;
		}

		protected internal void PrepareMessage() {
			if (!messagePrepared) {
				BuildMessage(ShouldEncodeAsMime());
			}
		}

		public void SetContentHeader(string boundary) {
			mimeMessage.SetBoundary(boundary);
		}

		/// <summary>
		/// Part 1 is removed, and each attachment is then appended after the body part. With
		/// attachments, the MIME body goes either to a temp file, which becomes the session's file
		/// to send, or into memory, where it is appended to the preamble text. Without attachments,
		/// the plain body from part 0 is sent and the file name is cleared.
		/// </summary>
		private void BuildMessage(bool useTempFile) {
			if (messagePrepared) {
				throw new MailException(166, "Busy performing current action.");
			}
			mimeMessage.RemovePart(1);
			
			ObjectList parts = mimeMessage.GetParts();
			for (int i = 0; i < GetAttachmentCount(); i++) {
				MailAttachment attachment = (MailAttachment)attachments.GetItem(i);
				// With OverrideFilename set, each attachment's file name is replaced by its name
				// before it is added.
				if (overrideFilename) {
					attachment.SetFileName(attachment.GetName());
				}
				parts.Add(attachment);
			}
			if (GetAttachmentCount() > 0) {
				if (useTempFile) {
					tempFile = Support.FilePath.CreateTempFile("ipw", "tmp");
					mimeMessage.SetRootData(CodecUtilities.EncodeUtf8Bytes(tempFile.GetAbsolutePath()));
					mimeMessage.RunAction(3);
					// The root marker returned after building is added to the outgoing headers
					// through GetOtherHeaders.
					mimeHeaders = mimeMessage.GetRootMarker();

					base.SetMessageText("\r\nThis is a message encoded in MIME format.\r\n\r\n");
					SetFileName(tempFile.GetAbsolutePath());
				} else {
					mimeMessage.SaveToMemory();
					mimeHeaders = mimeMessage.GetRootMarker();

					base.SetMessageText("\r\nThis is a message encoded in MIME format.\r\n\r\n" + CodecUtilities.DecodeBytesCharsetChecked(mimeMessage.GetRootData(), TextEncoder.GetCharset()));
				}
			} else {

				mimeHeaders = "";

				base.SetMessageText(GetMessageText());
				SetFileName("");
			}
			// Stays true until DoAction's finally block, which blocks SetMessageText,
			// AddFileAttachment and a second build.
			messagePrepared = true;
		}

		/// <summary>
		/// Checking and setting currentAction inside the lock makes a second concurrent Send fail
		/// with error 166 instead of running twice. Cleanup runs in finally so that a failed send
		/// still clears messagePrepared, deletes the temp file and returns to idle.
		/// </summary>
		private void DoAction(int action) {
			if (action == 0) {
				RaiseInterrupt();
				return;
			}
			if (action != 1) {
				return;
			}
			lock (SyncRoot) {
				if (currentAction != 0) {
					throw new MailException(166, "Busy performing current action.");
				}
				ResetSession();
				currentAction = action;
			}
			try {
				PrepareMessage();
				StartAction(3);
			} finally {
				messagePrepared = false;
				if (tempFile != null) {
					try {
						tempFile.Delete();
					} catch (Exception) {
						// A temp file that can't be deleted raises a warning instead of an
						// exception, and tempFile is cleared either way.
						RaiseWarning(new MailException(WarningCode, "Could not delete temporary file \"" + tempFile.GetName() + "\"."));
					} finally {
						tempFile = null;
					}
				}
				lock (SyncRoot) {
					currentAction = 0;
				}
			}
		}

		/// <summary>
		/// mimeHeaders is empty unless the last build included attachments.
		/// </summary>
		public override string GetOtherHeaders() {
			return base.GetOtherHeaders() + mimeHeaders;
		}

		public MailAttachment GetAttachment(int e) {
			EnsureAttachment(e);
			return (MailAttachment)attachments.GetItem(e);
		}

		/// <summary>
		/// Indexes outside 0..count-1 throw error 202. A null slot inside the range is filled with
		/// an empty attachment, so GetAttachment never returns null.
		/// </summary>
		internal void EnsureAttachment(int e) {
			if ((e < 0) || (e >= attachments.GetCount())) {
				throw new MailException(202, "Invalid FileAttachmentIndex.");
			}
			if (attachments.GetItem(e) == null) {
				attachments.SetItem(new MailAttachment(), e);
			}
		}

		public ObjectList GetAttachments() {
			return attachments;
		}

		public int GetAttachmentCount() {
			return attachments.GetCount();
		}

		public bool GetOverrideFilename() {
			return overrideFilename;
		}

		public void SetOverrideFilename(bool e) {
			overrideFilename = e;
		}

		public void AddAttachment(MailAttachment e) {
			attachments.Add(e);
		}

		public void RemoveAttachment(int e) {
			attachments.RemoveAt(e);
		}

		/// <summary>
		/// Decodes part 0 with the current charset. If that part can't be read, it returns "".
		/// </summary>
		public override string GetMessageText() {
			try {
				return CodecUtilities.DecodeBytesCharsetChecked(mimeMessage.ReadPartData(0), TextEncoder.GetCharset());
			} catch (MailException) {
				return "";
			}
		}

		/// <summary>
		/// ISO-2022-JP forces encoding 0 and always writes the charset parameter. Other charsets
		/// use messageTextEncoding and write the parameter only when the charset is non-empty. A
		/// null text stores an empty body.
		/// </summary>
		public override void SetMessageText(string e) {
			if (messagePrepared) {
				throw new MailException(166, "Busy performing current action.");
			}
			if (CodecUtilities.EqualsIgnoreCase("ISO-2022-JP", TextEncoder.GetCharset())) {
				mimeMessage.SetPartEncoding(0, 0);
				mimeMessage.SetPartContentId(0, "charset=\"" + TextEncoder.GetCharset() + "\"");
			} else {
				if (TextEncoder.GetCharset().Length > 0) {
					mimeMessage.SetPartContentId(0, "charset=\"" + TextEncoder.GetCharset() + "\"");
				}
				mimeMessage.SetPartEncoding(0, messageTextEncoding);
			}
			mimeMessage.SetPartContentType(0, "text/plain");
			mimeMessage.WritePartData(0, e == null ? EmptyBytes.Value : TextEncoder.GetBytes(e));
		}

		/// <summary>
		/// The last argument is not forwarded to the listener.
		/// </summary>
		public override void RaiseConnectionStatus(string connectionEvent, int statusCode, string e, string o) {
			if (transferEvents != null) {
				transferEvents.FireConnectionStatus(connectionEvent, statusCode, e);
			}
		}

		public override void OnMessage(int direction, string e) {
			if (transferEvents != null) {
				transferEvents.FirePITrail(direction, e);
			}
		}

		public override void OnProgress(int direction) {
			if (transferEvents != null) {
				transferEvents.FireStartTransfer(direction);
			}
		}

		/// <summary>
		/// TransferBytes is updated even without a listener. The percentage comes from the progress
		/// tracker for the same direction.
		/// </summary>
		public override void OnData(int direction, long bytesTransferred, byte[] data) {
			TransferBytes = data;
			if (transferEvents != null) {
				transferEvents.FireTransfer(direction, bytesTransferred, ProgressTrackers[direction].GetPercent(bytesTransferred));
			}
		}

		public override void OnFinished(int direction) {
			if (transferEvents != null) {
				transferEvents.FireEndTransfer(direction);
			}
		}

		public override void NotifyError(int e, string description) {
			if (transferEvents != null) {
				transferEvents.FireError(e, description);
			}
		}
	}

	#endregion

	#region FormDataPart
	/// <summary>
	/// A form-data MIME part whose content comes either from a byte array, held in byteStream, or
	/// from a caller's stream. The display file name is kept as source text.
	/// </summary>
	internal class FormDataPart : MimePart {
		#region Fields
		/// <summary>
		/// Non-null only while the content came from SetBytes or SetBytesRange. GetStream uses it
		/// to hide that internal stream.
		/// </summary>
		private ByteArrayStream byteStream;
		#endregion
		#region Constructors

		public FormDataPart() : this("", "", (StreamAdapter)null, (byte[])null) { }

		public FormDataPart(string e, string o) : this(e, o, (StreamAdapter)null, (byte[])null) { }

		public FormDataPart(string e, StreamAdapter o) : this(e, "", o, (byte[])null) { }

		public FormDataPart(string e, byte[] o) : this(e, "", (StreamAdapter)null, o) { }
		
		private string boundary = "";
		/// <summary>
		/// Non-empty bytes take precedence over the stream when both are given. The disposition is
		/// set last so it stays form-data.
		/// </summary>
		public FormDataPart(string name, string o, StreamAdapter stream, byte[] data) {
			if (o.Length > 0) {
				SetFileName2(o);
			}
			if (name.Length > 0) {
				SetName(name);
			}
			if (data != null && data.Length != 0) {
				SetBytes(data);
			} else if (stream != null) {
				SetStream(stream);
			}
			SetDisposition("form-data");
		}

		/// <summary>
		/// Returning "" leaves the Content-Type line without extra parameters.
		/// </summary>
		protected internal override string BuildContentTypeParams() {
			return "";
		}

		#endregion
		#region Methods
		public string GetName2() {
			return GetSourceText();
		}

		public StreamAdapter GetStream() {
			if (byteStream != null) {
				return null;
			} else {
				return GetContentStream();
			}
		}
		
		/// <summary>
		/// The full path is kept as source text, and only the last path component, taken through
		/// FilePath.GetName, becomes the file name.
		/// </summary>
		public void SetFileName2(string e) {
			SetSourceText(e);
			FilePath o = new FilePath(e);
			SetFileName(o.GetName());
			SetDisposition("form-data");
		}

		public void SetStream(StreamAdapter e) {
			AttachStream(e);
		}

		public void SetBytes(byte[] e) {
			SetBytesRange(e, 0, e != null ? e.Length : 0);
		}

		/// <summary>
		/// Any earlier byte stream is closed first. A null array or a count of zero or less
		/// attaches no new stream.
		/// </summary>
		public void SetBytesRange(byte[] e, int o, int count) {
			CloseByteStream();
			if (e != null && count > 0) {
				byteStream = new ByteArrayStream(e, o, count);
				AttachStream(byteStream);
			}
		}

		/// <summary>
		/// Close errors are ignored, and the field is cleared in all cases.
		/// </summary>
		private void CloseByteStream() {
			if (byteStream != null) {
				try {
					byteStream.Close();
				} catch (Exception) {
				} finally {
					byteStream = null;
				}
			}
		}

		public string GetBoundary2() {
			return boundary;
		}

		/// <summary>
		/// Null is stored as "" so GetBoundary2 never returns null.
		/// </summary>
		public void SetBoundary2(string e) {
			if (e == null) {
				boundary = "";
				return;
			}
			boundary = e;
		}
		public override object Clone() {
			return MemberwiseClone();
		}
		#endregion
	}
	#endregion

	#region FirewallSettings
	/// <summary>
	/// Proxy settings whose connection-related setters throw error 211 while connected. The custom
	/// header, custom value and enabled flag can change at any time.
	/// </summary>
	internal class FirewallSettings : CloneableBase {
		#region Fields
		public const int FirewallErrorCode = 211;
		public const int TypeNone = 0;
		public const int TypeHttpProxy = 1;
		public const int TypeSocks4 = 2;
		public const int TypeSocks4a = 3;
		public const int TypeSocks5 = 4;
		public const int TypeCustom = 5;

		public const int TypeHttpsTunnel = 8;
		public const int TypeSocksV5Tunnel = 10;

		public const int TypeSsl = 7;

		private bool connected;

		/// <summary>
		/// Stores the value of the FirewallPort property.
		/// </summary>
		private int port;

		/// <summary>
		/// Stores the value of the FirewallType property.
		/// </summary>
		private int firewallType;

		/// <summary>
		/// Stores the value of the FirewallAutoDetect property.
		/// </summary>
		private bool autoDetect;

		/// <summary>
		/// Stores the value of the FirewallAuthorization property.
		/// </summary>
		private string authorization = "";

		/// <summary>
		/// Stores the value of the FirewallHost property.
		/// </summary>
		private string host = "";

		/// <summary>
		/// Stores the value of the FirewallPassword property.
		/// </summary>
		private string password = "";

		/// <summary>
		/// Stores the value of the FirewallUser property.
		/// </summary>
		private string user = "";

		private string customHeader = "";

		private string customValue = "";

		private bool enabled = true;

		#endregion
		#region Constructors
		public FirewallSettings() { }

		/// <summary>
		/// The port is set before the type, so a non-zero port passed in is kept. A zero port is
		/// replaced by SetFirewallType's default.
		/// </summary>
		public FirewallSettings(string host, string o, int port, int type, string user) {
			SetHost(host);
			SetPassword(o);
			SetPort(port);
			SetFirewallType(type);
			SetUser(user);
		}

		#endregion
		#region Methods

		public string GetAuthorization() {
			return authorization;
		}

		public string GetHost() {
			return host;
		}

		public string GetPassword() {
			return password;
		}

		public int GetPort() {
			return port;
		}

		public int GetFirewallType() {
			return firewallType;
		}

		public string GetUser() {
			return user;
		}

		public bool IsConnected() {
			return connected;
		}

		public bool GetAutoDetect() {
			return autoDetect;
		}

		public string GetCustomHeader() {
			return customHeader;
		}

		public string GetCustomValue() {
			return customValue;
		}

		public void SetAuthorization(string e) {
			if (connected) {
				throw new MailException(FirewallErrorCode, "Cannot change Firewall Authorization while connected.");
			}
			authorization = e != null ? e : "";
		}

		public void SetHost(string e) {
			if (connected) {
				throw new MailException(FirewallErrorCode, "Cannot change Firewall Host while connected.");
			}
			host = e != null ? e : "";
		}

		public void SetPassword(string e) {
			if (connected) {
				throw new MailException(FirewallErrorCode, "Cannot change Firewall Password while connected.");
			}
			password = e != null ? e : "";
			UpdateAuthorization();
		}

		public void SetPort(int e) {
			if (connected) {
				throw new MailException(FirewallErrorCode, "Cannot change Firewall Port while connected.");
			}
			port = e;
		}

		/// <summary>
		/// A default port is filled only when none is set: 80 for type 1 and 1080 for any other
		/// non-zero type. For example, type 2 with port 0 gives 1080, and type 0 leaves 0.
		/// </summary>
		public void SetFirewallType(int e) {
			if (connected) {
				throw new MailException(FirewallErrorCode, "Cannot change Firewall Type while connected.");
			}
			firewallType = e;
			if (port == 0 && e != 0) {
				port = e == 1 ? 80 : 1080;
			}
		}

		public void SetUser(string e) {
			if (connected) {
				throw new MailException(FirewallErrorCode, "Cannot change Firewall User while connected.");
			}
			user = e != null ? e : "";
			UpdateAuthorization();
		}

		public void SetAutoDetect(bool e) {
			if (connected) {
				throw new MailException(FirewallErrorCode, "Cannot change Firewall AutoDetect while connected.");
			}
			autoDetect = e;
		}

		public void SetCustomHeader(string e) {
			customHeader = e;
		}

		public void SetCustomValue(string e) {
			customValue = e;
		}

		/// <summary>
		/// Rebuilt whenever the user or password changes, so a value from SetAuthorization is
		/// replaced by the next SetUser or SetPassword. It encodes "user:password" through
		/// ByteStream with a 65535 line length. An encoder MailException is ignored, and the output
		/// is read anyway.
		/// </summary>
		private void UpdateAuthorization() {
			if (user.Length == 0 && password.Length == 0) {
				authorization = "";
				return;
			}
			ByteStream encoder = new ByteStream(null, new object());
			encoder.SetFormat(1);
			encoder.SetLineLength(65535);
			encoder.SetInput(CodecUtilities.EncodeUtf8Bytes(user + ":" + password));
			try {
				encoder.PerformAction(2);
			} catch (MailException) { }
			authorization = CodecUtilities.DecodeLatin1Bytes(encoder.GetOutput());
		}

		public bool IsEnabled() {
			return enabled;
		}

		public void SetEnabled(bool e) {
			enabled = e;
		}

		public void SetConnected(bool e) {
			connected = e;
		}

		#endregion

		#region Equality Members
		/// <summary>
		/// Compares every setting except the connected flag. GetHashCode combines the same fields,
		/// so equal objects hash alike.
		/// </summary>
		public override bool Equals2(object e) {
			if (this == e) {
				return true;
			}
			if (!(e is FirewallSettings))
				return false;
			FirewallSettings o = (FirewallSettings)e;
			return authorization.Equals(o.authorization) &&
				host.Equals(o.host) && 
				password.Equals(o.password) && 
				user.Equals(o.user) && 
				customHeader.Equals(o.customHeader) &&
				customValue.Equals(o.customValue) && 
				autoDetect.Equals(o.autoDetect) && 
				port.Equals(o.port) && 
				firewallType.Equals(o.firewallType) &&
				enabled.Equals(o.enabled);
		}

		public override int GetHashCode() {
			return authorization.GetHashCode() ^
				host.GetHashCode() ^
				password.GetHashCode() ^
				user.GetHashCode() ^
				customHeader.GetHashCode() ^
				customValue.GetHashCode() ^
				autoDetect.GetHashCode() ^
				port.GetHashCode() ^
				firewallType.GetHashCode() ^
				enabled.GetHashCode();
		}

		#endregion
	}

	#endregion

	#region FormFieldPart

	/// <summary>
	/// A form-data MIME part holding a field name and a nonAscii flag.
	/// </summary>
	internal class FormFieldPart : MimePart {
		#region Fields

		private string fieldName;

		private bool nonAscii;

		#endregion

		#region Constructors

		public FormFieldPart() : this("", "") { }

		/// <summary>
		/// The second argument is stored through SetFieldName, and the disposition is set to
		/// form-data.
		/// </summary>
		public FormFieldPart(string name, string value) {
			SetName(name);
			SetFieldName(value);
			SetDisposition("form-data");
		}

		#endregion

		protected internal override string BuildContentTypeParams() {
			return "";
		}

		#region Methods

		public string GetFieldName() {
			return fieldName;
		}

		public void SetFieldName(string e) {
			fieldName = e;
		}

		/// <summary>
		/// The flag is true when the given value is null or empty. The headers collection is
		/// cleared after the base call, unlike in SetBodyRaw, which changes neither the headers nor
		/// the flag.
		/// </summary>
		public override void SetContentType(string e) {
			nonAscii = CodecUtilities.IsNullOrEmpty(e);
			base.SetContentType(e);
			headers.Clear();
		}

		public void SetBodyRaw(string e) {
			base.SetContentType(e);
		}

		public bool HasNonAscii() {
			return nonAscii;
		}

		public override object Clone() {
			return MemberwiseClone();
		}

		#endregion
	}
	#endregion
}
