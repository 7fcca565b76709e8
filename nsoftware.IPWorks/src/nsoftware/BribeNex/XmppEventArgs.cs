/*
 * Defines the exception type and the data carriers for the XMPP events. Each EventArgs class keeps
 * its values in internal fields, which only code in this assembly can fill before the event is
 * raised, and exposes them through public getters. Ignore, Accept, Filename and Cancel are the
 * only properties with setters, so they are the only values an event handler can change. Every
 * constructor is parameterless and empty, so each field starts at its default: null for strings
 * and arrays, 0 for numbers and false for flags.
 */
using System;
namespace nsoftware.BribeNex {
	/// <summary>
	/// Every constructor only forwards to BribeNexException, so catching that base type also
	/// catches this one.
	/// </summary>
	public class BribeNexXmppException : BribeNexException {
		public BribeNexXmppException() : base() {
		}

		public BribeNexXmppException(string msg) : base(msg) {
		}

		public BribeNexXmppException(string msg, System.Exception e) : base(msg, e) {
		}

		/// <summary>
		/// Internal, so only code in this assembly can wrap an Asn1Codec.MailException this way.
		/// The wrapped exception is passed to the base constructor as is.
		/// </summary>
		internal BribeNexXmppException(Asn1Codec.MailException e) : base(e) {
		}
	}

	/// <summary>
	/// BuddyIdx has no setter, so handlers can only read the index. It stays 0 until internal code
	/// assigns _BuddyIdx.
	/// </summary>
	public class XmppBuddyUpdateEventArgs : System.EventArgs {
		internal string Charset;
		internal int _BuddyIdx;
		public int BuddyIdx {
			get {
				return _BuddyIdx; 
			}
		}

		public XmppBuddyUpdateEventArgs() {
		}
	}

	public class XmppConnectedEventArgs : System.EventArgs {
		internal string Charset;
		internal int _StatusCode;
		internal string _Description;
		public int StatusCode {
			get {
				return _StatusCode; 
			}
		}

		public string Description {
			get {
				return _Description; 
			}
		}

		public XmppConnectedEventArgs() {
		}
	}

	/// <summary>
	/// Unlike the connected and disconnected args, this class pairs the numeric StatusCode and
	/// Description with a ConnectionEvent string.
	/// </summary>
	public class XmppConnectionStatusEventArgs : System.EventArgs {
		internal string Charset;
		internal string _ConnectionEvent;
		internal int _StatusCode;
		internal string _Description;
		public string ConnectionEvent {
			get {
				return _ConnectionEvent; 
			}
		}

		public int StatusCode {
			get {
				return _StatusCode; 
			}
		}

		public string Description {
			get {
				return _Description; 
			}
		}

		public XmppConnectionStatusEventArgs() {
		}
	}

	public class XmppDisconnectedEventArgs : System.EventArgs {
		internal string Charset;
		internal int _StatusCode;
		internal string _Description;
		public int StatusCode {
			get {
				return _StatusCode; 
			}
		}

		public string Description {
			get {
				return _Description; 
			}
		}

		public XmppDisconnectedEventArgs() {
		}
	}

	/// <summary>
	/// All four values are read-only for handlers. Success stays false unless internal code sets
	/// _Success.
	/// </summary>
	public class XmppEndTransferEventArgs : System.EventArgs {
		internal string Charset;
		internal int _Direction;
		internal string _FileId;
		internal string _Filename;
		internal bool _Success;
		public int Direction {
			get {
				return _Direction; 
			}
		}

		public string FileId {
			get {
				return _FileId; 
			}
		}

		public string Filename {
			get {
				return _Filename; 
			}
		}

		public bool Success {
			get {
				return _Success; 
			}
		}

		public XmppEndTransferEventArgs() {
		}
	}

	public class XmppErrorEventArgs : System.EventArgs {
		internal string Charset;
		internal int _ErrorCode;
		internal string _Description;
		public int ErrorCode {
			get {
				return _ErrorCode; 
			}
		}

		public string Description {
			get {
				return _Description; 
			}
		}

		public XmppErrorEventArgs() {
		}
	}

	public class XmppIQEventArgs : System.EventArgs {
		internal string Charset;
		internal string _Iq;
		internal string _Id;
		internal string _From;
		internal string _IqType;
		/// <summary>
		/// Starts false, so an IQ stays un-ignored unless a handler assigns true.
		/// </summary>
		internal bool _Ignore;
		public string Iq {
			get {
				return _Iq; 
			}
		}

		public string Id {
			get {
				return _Id; 
			}
		}

		public string From {
			get {
				return _From; 
			}
		}

		public string IqType {
			get {
				return _IqType; 
			}
		}

		/// <summary>
		/// Ignore is the only writable member of this class. The getter returns whatever a handler
		/// last stored.
		/// </summary>
		public bool Ignore {
			get {
				return _Ignore; 
			}
			set {
				_Ignore = value; 
			}
		}

		public XmppIQEventArgs() {
		}
	}

	/// <summary>
	/// A single incoming message is exposed through ten read-only values. Any that internal code
	/// does not assign stay null, or 0 for MessageType.
	/// </summary>
	public class XmppMessageInEventArgs : System.EventArgs {
		internal string Charset;
		internal string _MessageId;
		internal string _From;
		internal string _Domain;
		internal string _Resource;
		internal int _MessageType;
		internal string _Subject;
		internal string _MessageThread;
		internal string _MessageText;
		internal string _MessageHTML;
		internal string _Other;
		public string MessageId {
			get {
				return _MessageId; 
			}
		}

		public string From {
			get {
				return _From; 
			}
		}

		public string Domain {
			get {
				return _Domain; 
			}
		}

		public string Resource {
			get {
				return _Resource; 
			}
		}

		public int MessageType {
			get {
				return _MessageType; 
			}
		}

		public string Subject {
			get {
				return _Subject; 
			}
		}

		public string MessageThread {
			get {
				return _MessageThread; 
			}
		}

		public string MessageText {
			get {
				return _MessageText; 
			}
		}

		public string MessageHTML {
			get {
				return _MessageHTML; 
			}
		}

		public string Other {
			get {
				return _Other; 
			}
		}

		public XmppMessageInEventArgs() {
		}
	}

	/// <summary>
	/// Direction and Pi are both read-only. Pi stays null until internal code assigns _Pi.
	/// </summary>
	public class XmppPITrailEventArgs : System.EventArgs {
		internal string Charset;
		internal int _Direction;
		internal string _Pi;
		public int Direction {
			get {
				return _Direction; 
			}
		}

		public string Pi {
			get {
				return _Pi; 
			}
		}

		public XmppPITrailEventArgs() {
		}
	}

	public class XmppPresenceEventArgs : System.EventArgs {
		internal string Charset;
		internal string _User;
		internal string _Domain;
		internal string _Resource;
		internal int _Availability;
		internal string _Status;
		public string User {
			get {
				return _User; 
			}
		}

		public string Domain {
			get {
				return _Domain; 
			}
		}

		public string Resource {
			get {
				return _Resource; 
			}
		}

		public int Availability {
			get {
				return _Availability; 
			}
		}

		public string Status {
			get {
				return _Status; 
			}
		}

		public XmppPresenceEventArgs() {
		}
	}

	/// <summary>
	/// Besides Charset, this class holds no data, so raising the event is itself the whole signal.
	/// </summary>
	public class XmppReadyToSendEventArgs : System.EventArgs {
		internal string Charset;

		public XmppReadyToSendEventArgs() {
		}
	}

	public class XmppSSLServerAuthenticationEventArgs : System.EventArgs {
		internal string Charset;
		/// <summary>
		/// The raw certificate bytes. CertEncoded below gives a string view of the same array.
		/// </summary>
		internal byte[] _CertEncodedB;
		internal string _CertSubject;
		internal string _CertIssuer;
		internal string _Status;
		internal bool _Accept;
		public byte[] CertEncodedB {
			get {
				return _CertEncodedB; 
			}
		}

		/// <summary>
		/// Nothing is cached: each read calls Support.TextCodec.GetString on CertEncodedB with the
		/// current Charset. If Charset changes between two reads, the two results can differ.
		/// </summary>
		public string CertEncoded {
			get {
				return Support.TextCodec.GetString(CertEncodedB, Charset); 
			}
		}

		public string CertSubject {
			get {
				return _CertSubject; 
			}
		}

		public string CertIssuer {
			get {
				return _CertIssuer; 
			}
		}

		public string Status {
			get {
				return _Status; 
			}
		}

		/// <summary>
		/// The default is false, so the certificate is not accepted unless a handler assigns true.
		/// </summary>
		public bool Accept {
			get {
				return _Accept; 
			}
			set {
				_Accept = value; 
			}
		}

		public XmppSSLServerAuthenticationEventArgs() {
		}
	}

	public class XmppSSLStatusEventArgs : System.EventArgs {
		internal string Charset;
		internal string _Message;
		public string Message {
			get {
				return _Message; 
			}
		}

		public XmppSSLStatusEventArgs() {
		}
	}

	public class XmppStartTransferEventArgs : System.EventArgs {
		internal string Charset;
		internal int _Direction;
		internal string _FileId;
		internal string _User;
		internal string _Domain;
		internal string _Resource;
		internal string _Filename;
		internal string _Datetime;
		/// <summary>
		/// Declared long rather than int, so sizes above int's maximum of 2,147,483,647 fit.
		/// </summary>
		internal long _Size;
		internal bool _Accept;
		public int Direction {
			get {
				return _Direction; 
			}
		}

		public string FileId {
			get {
				return _FileId; 
			}
		}

		public string User {
			get {
				return _User; 
			}
		}

		public string Domain {
			get {
				return _Domain; 
			}
		}

		public string Resource {
			get {
				return _Resource; 
			}
		}

		/// <summary>
		/// Here Filename has a setter, while the Filename of the end-transfer and transfer args is
		/// read-only. This makes it the one point where a handler can replace the name.
		/// </summary>
		public string Filename {
			get {
				return _Filename; 
			}
			set {
				_Filename = value; 
			}
		}

		public string Datetime {
			get {
				return _Datetime; 
			}
		}

		public long Size {
			get {
				return _Size; 
			}
		}

		/// <summary>
		/// Like the other Accept flags, this starts false, so the transfer is refused unless a
		/// handler sets it to true.
		/// </summary>
		public bool Accept {
			get {
				return _Accept; 
			}
			set {
				_Accept = value; 
			}
		}

		public XmppStartTransferEventArgs() {
		}
	}

	public class XmppSubscriptionRequestEventArgs : System.EventArgs {
		internal string Charset;
		internal string _From;
		internal string _Domain;
		internal bool _Accept;
		public string From {
			get {
				return _From; 
			}
		}

		public string Domain {
			get {
				return _Domain; 
			}
		}

		/// <summary>
		/// The subscription request counts as not accepted unless a handler sets this to true. From
		/// and Domain stay read-only.
		/// </summary>
		public bool Accept {
			get {
				return _Accept; 
			}
			set {
				_Accept = value; 
			}
		}

		public XmppSubscriptionRequestEventArgs() {
		}
	}

	/// <summary>
	/// This class carries only Charset, with no payload of its own.
	/// </summary>
	public class XmppSyncEventArgs : System.EventArgs {
		internal string Charset;

		public XmppSyncEventArgs() {
		}
	}

	public class XmppTransferEventArgs : System.EventArgs {
		internal string Charset;
		internal int _Direction;
		internal string _FileId;
		internal string _Filename;
		/// <summary>
		/// BytesTransferred and PercentDone are stored independently, and nothing in this class
		/// derives one from the other. A value of 50 for PercentDone is kept as given, whatever
		/// BytesTransferred holds.
		/// </summary>
		internal long _BytesTransferred;
		internal int _PercentDone;
		internal byte[] _TextB;
		internal bool _Cancel;
		public int Direction {
			get {
				return _Direction; 
			}
		}

		public string FileId {
			get {
				return _FileId; 
			}
		}

		public string Filename {
			get {
				return _Filename; 
			}
		}

		public long BytesTransferred {
			get {
				return _BytesTransferred; 
			}
		}

		public int PercentDone {
			get {
				return _PercentDone; 
			}
		}

		public byte[] TextB {
			get {
				return _TextB; 
			}
		}

		/// <summary>
		/// Decodes TextB with Charset on every read through Support.TextCodec.GetString, the same
		/// way CertEncoded works. Nothing is stored between reads.
		/// </summary>
		public string Text {
			get {
				return Support.TextCodec.GetString(TextB, Charset); 
			}
		}

		/// <summary>
		/// Cancel starts false, so the transfer continues unless a handler sets it to true.
		/// </summary>
		public bool Cancel {
			get {
				return _Cancel; 
			}
			set {
				_Cancel = value; 
			}
		}

		public XmppTransferEventArgs() {
		}
	}

	/// <summary>
	/// This is the only args class here without a Charset field. Neither of its values needs
	/// decoding, and both are read-only.
	/// </summary>
	public class XmppAsyncCompletedEventArgs : System.EventArgs {
		internal int _ErrorCode;
		internal string _Description;
		public int ErrorCode {
			get {
				return _ErrorCode; 
			}
		}

		public string Description {
			get {
				return _Description; 
			}
		}
		public XmppAsyncCompletedEventArgs() {
		}
	}
}
