/*
 * Exposes an RSS/OPML feed engine as a designer-visible component. Every property and method
 * forwards to one engine instance, `obj`, and turns its `MailException` into
 * `IPWorksRssException`. The engine calls back into the `Fire*` methods through the event
 * interfaces this class implements. Each one builds an args object, stamps it with the engine's
 * current charset and invokes subscribers. A handler's exception is reported both to `OnError` and
 * back to the engine. Most methods run the license check at most once, guarded by `rtk_pass`. The
 * `Async` variants run the same engine call on the thread pool, allow one in flight at a time
 * through `asyncMethodName`, and report success or failure through a matching `Completed` event
 * instead of faulting the task.
 */
using System;
using System.ComponentModel;
using Asn1Codec;
using Support;

namespace nsoftware.IPWorks {
	/// <summary>
	///   The Rss component allows you to query, read, and write RSS (Really Simple Syndication) feeds.
	/// </summary>
	public class Rss : System.ComponentModel.Component, Asn1Codec.IFeedReaderEvents, Asn1Codec.ISslEvents {

		/// <summary>
		/// Engine that holds all feed, HTTP, cookie and SSL state. It is created once in the
		/// key-taking constructor and disposed in `MyDispose`, and it receives this component as
		/// its event sink. Every public member reads or writes through it, so a disposed component
		/// has no usable state.
		/// </summary>
		private Asn1Codec.RssFeed obj;
		/// <summary>
		/// Lock object handed to the engine at construction. The `SyncRoot` property reads and
		/// replaces the engine's copy, not this field, so after a `SyncRoot` set this field no
		/// longer reflects what the engine locks on.
		/// </summary>
		private object syncObj;
		// runtime key
		private string rtk;

		// <summary>Default constructor.</summary>
		public Rss() : this("") {
		}
		// <summary>Default constructor.</summary>
		public Rss(object context) : this("") {
			// Both the parameterless and context constructors chain with an empty key. The
			// key-taking constructor then skips the license check and leaves `rtk_pass` false, so
			// the check is deferred to the first guarded method call. The context is stored only
			// after the engine is built.
			uiContext = context;
		}
		/// <summary>
		/// Name of the async operation in flight, or empty when none is running. Each `Async`
		/// method refuses to start while this is non-empty and clears it in its `finally` block. A
		/// failed or completed call therefore always frees the slot for the next one.
		/// </summary>
		private string asyncMethodName = "";

		/// <summary>Default constructor, this constructor creates an instance of the component using the given runtime key.</summary>
		/// <param name="rtk">A valid run-time key or null.</param>
		public Rss(string rtk)  {
			// The lock object must exist before the engine, because the engine constructor
			// receives it. The defaults set below are pushed into the engine explicitly. For
			// example, the timeout of 60 and transfer limit of 0 match the `DefaultValue`
			// attributes on `Timeout` and `TransferredDataLimit`, so the designer sees them as
			// unchanged.
			try {
				this.syncObj = new object();
				this.obj = new Asn1Codec.RssFeed(this, syncObj);
				obj.SetAcceptTypes("");
				obj.SetAuthorization("");
				obj.SetAuthScheme(0);
				obj.SetFollowRedirects(0);
				obj.SetFilePath("");
				obj.SetPassword("");
				obj.SetVersion(3);
				obj.SetTimeoutCount(60);
				obj.SetTransferredDataLimit(0L);
				obj.SetUsername("");
			} catch (Asn1Codec.MailException) {}
			// A null or empty key leaves `rtk` unset and `rtk_pass` false, deferring the check. A
			// non-empty key is stored first because `DoLicenseCheck` reads `rtk`. The check then
			// runs immediately, and `rtk_pass` is set so guarded methods do not repeat it.
			if (rtk != null) {
				if (rtk.Length > 0)
				{
					this.rtk = rtk; DoLicenseCheck(); 
					this.rtk_pass = true;
				}
			}
		}



		/// <summary>Disposes of the component, freeing all resources.</summary>
		private void MyDispose() {
			// Releases the engine. The wrapper objects returned by properties such as `Channel` or
			// `Items` are built over engine data, so they should not be used after this.
			this.obj.Dispose();
		}
		/// <summary>
		/// The `try`/`finally` guarantees that the base `Component` disposal, which removes the
		/// component from its container, runs even if the engine's `Dispose` throws. That engine
		/// exception still propagates after the base call.
		/// </summary>
		protected override void Dispose (bool disposing) {
			try {
				this.MyDispose();
			} finally {
				base.Dispose(disposing);
			}
		}

		private void DoLicenseCheck () {
			try {
				// Validates the stored key for this component type. Only `LicenseException` is
				// caught here. Any other exception type propagates to the guarded method that
				// triggered the check, before that method reaches the engine.
				Asn1Codec.LicenseManager.CheckLicense(59, typeof(Rss), rtk);
			} catch (Asn1Codec.LicenseException e) {
				String STYPE = "IPWorks 2020 (Rss)";
				String SMESSAGE = e.Message;
				ShowTrialDialog(SMESSAGE, STYPE);
				this.rtk_pass = true;
			}
		}
		
		/// <summary>Used internally when the license check fails.</summary>
		private void ShowTrialDialog(string error, string title) {
		}

		// <summary>Runtime license key.</summary>
		[
			System.ComponentModel.Category("RSS"),
			System.ComponentModel.DefaultValue(""),
			System.ComponentModel.Description("Runtime license key (derived automatically from the development license).")
		]
		public string RuntimeLicense {
			// The getter has a side effect: when no key is cached, it asks `LicenseManager` for
			// one and stores the result in `rtk`. Any exception from that lookup is ignored, and a
			// null result is reported as an empty string, so the getter never returns null.
			get {
				if (this.rtk != null && this.rtk.Length > 0) {
					return this.rtk;
				} else {
					try {
						int ret = 0;
						this.rtk = Asn1Codec.LicenseManager.GetRuntimeKey(59, typeof(Rss), ref ret);
					} catch (System.Exception) {
					}
					if (this.rtk != null) {
						return this.rtk;
					} else {
						return "";
					}
				}
			} set {
				// Null and empty values are ignored, so assigning `""` cannot clear an existing
				// key. The value `"-"` is the only way to clear it: it is first stored like any
				// key and then replaced with null. Setting the key neither runs the check nor
				// changes `rtk_pass`.
				if (value != null) {
					if (value.Length > 0) {
						this.rtk = value; 
					}
				}
				if (value == "-") {
					this.rtk = null;
				}
			}
		}

		/// <summary>Information about the component.</summary>
		[
			DefaultValue("IPWorks 2020 - www.vendor.example"),
			System.ComponentModel.Description("Information about the component. Click to visit the product web page.")
		]
		public string About {
			get {
				// Returns a fixed descriptive string independent of engine state.
				return "IPWorks 2020 [Build 8131]";
			}
			// The empty setter lets designers assign the value during deserialization without
			// error. Anything assigned is discarded.
			set {}
		}

		/// <summary>Fired immediately after a connection completes (or fails).</summary>

		[System.ComponentModel.Description("Fired immediately after a connection completes (or fails).")]
		public event OnConnectedHandler OnConnected;
		/// <include file='docs.xml' path='docs/events[@name="Connected"]/*' />
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireConnected(int statusCode, string description) {
			// The same shape is used by every `Fire*` method. With no subscribers, nothing is
			// built and the engine's charset is not read. Otherwise an args object is filled and
			// the handler invoked inside a `try`.
			if (OnConnected != null) {
				RssConnectedEventArgs e = new RssConnectedEventArgs();
				// The charset is read from the engine at fire time, so handlers see the encoding
				// in effect for the current transfer. Args members that decode text would depend
				// on it.
				e.Charset = this.obj.GetCharset();
				e._StatusCode = statusCode;
				e._Description = description;
				try {
					// A handler exception does not propagate into the engine's calling code. It is
					// wrapped with code -1 and a message naming the event, passed to `OnError`
					// subscribers through `ReportEventError`, and then handed to the engine's
					// `ReportError`.
					OnConnected(this, e);
				} catch (System.Exception ex) {
					Asn1Codec.MailException _ex = new Asn1Codec.MailException(ex, -1, "An unhandled error occurred in the Connected event handler: " + ex.Message);
					this.ReportEventError(_ex);
					this.obj.ReportError(_ex);
				}
			}
		}

		/// <summary>Fired to indicate changes in connection state.</summary>

		[System.ComponentModel.Description("Fired to indicate changes in connection state.")]
		public event OnConnectionStatusHandler OnConnectionStatus;
		/// <include file='docs.xml' path='docs/events[@name="ConnectionStatus"]/*' />
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireConnectionStatus(string connectionEvent, int statusCode, string description) {
			if (OnConnectionStatus != null) {
				// Same pattern as `FireConnected`, plus the connection event name, which the
				// engine supplies as a string.
				RssConnectionStatusEventArgs e = new RssConnectionStatusEventArgs();
				e.Charset = this.obj.GetCharset();
				e._ConnectionEvent = connectionEvent;
				e._StatusCode = statusCode;
				e._Description = description;
				try {
					OnConnectionStatus(this, e);
				} catch (System.Exception ex) {
					Asn1Codec.MailException _ex = new Asn1Codec.MailException(ex, -1, "An unhandled error occurred in the ConnectionStatus event handler: " + ex.Message);
					this.ReportEventError(_ex);
					this.obj.ReportError(_ex);
				}
			}
		}

		/// <summary>Fired when a connection is closed.</summary>

		[System.ComponentModel.Description("Fired when a connection is closed.")]
		public event OnDisconnectedHandler OnDisconnected;
		/// <include file='docs.xml' path='docs/events[@name="Disconnected"]/*' />
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireDisconnected(int statusCode, string description) {
			if (OnDisconnected != null) {
				// Same pattern as `FireConnected`. The status code and description come from the
				// engine as given.
				RssDisconnectedEventArgs e = new RssDisconnectedEventArgs();
				e.Charset = this.obj.GetCharset();
				e._StatusCode = statusCode;
				e._Description = description;
				try {
					OnDisconnected(this, e);
				} catch (System.Exception ex) {
					Asn1Codec.MailException _ex = new Asn1Codec.MailException(ex, -1, "An unhandled error occurred in the Disconnected event handler: " + ex.Message);
					this.ReportEventError(_ex);
					this.obj.ReportError(_ex);
				}
			}
		}

		/// <summary>Fired when a document finishes transferring.</summary>

		[System.ComponentModel.Description("Fired when a document finishes transferring.")]
		public event OnEndTransferHandler OnEndTransfer;
		/// <include file='docs.xml' path='docs/events[@name="EndTransfer"]/*' />
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireEndTransfer(int direction) {
			if (OnEndTransfer != null) {
				// The direction value is copied through as an integer without mapping. Handler
				// failures are reported as in the other `Fire*` methods.
				RssEndTransferEventArgs e = new RssEndTransferEventArgs();
				e.Charset = this.obj.GetCharset();
				e._Direction = direction;
				try {
					OnEndTransfer(this, e);
				} catch (System.Exception ex) {
					Asn1Codec.MailException _ex = new Asn1Codec.MailException(ex, -1, "An unhandled error occurred in the EndTransfer event handler: " + ex.Message);
					this.ReportEventError(_ex);
					this.obj.ReportError(_ex);
				}
			}
		}

		/// <summary>Information about errors during data delivery.</summary>

		[System.ComponentModel.Description("Information about errors during data delivery.")]
		public event OnErrorHandler OnError;
		/// <include file='docs.xml' path='docs/events[@name="Error"]/*' />
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireError(int errorCode, string description) {
			if (OnError != null) {
				RssErrorEventArgs e = new RssErrorEventArgs();
				// Charset is stamped here as in the other events, unlike the args built in
				// `ReportEventError`.
				e.Charset = this.obj.GetCharset();
				e._ErrorCode = errorCode;
				e._Description = description;
				try {
					OnError(this, e);
				} catch (System.Exception ex) {
					Asn1Codec.MailException _ex = new Asn1Codec.MailException(ex, -1, "An unhandled error occurred in the Error event handler: " + ex.Message);
					// A failing `OnError` handler is reported only to the engine. Routing it
					// through `ReportEventError` would invoke `OnError` again from within its own
					// failure.
					this.obj.ReportError(_ex);
				}
			}
		}

		/// <summary>Fired every time a header line comes in.</summary>

		[System.ComponentModel.Description("Fired every time a header line comes in.")]
		public event OnHeaderHandler OnHeader;
		/// <include file='docs.xml' path='docs/events[@name="Header"]/*' />
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireHeader(string field, string value) {
			if (OnHeader != null) {
				RssHeaderEventArgs e = new RssHeaderEventArgs();
				// Called per header line. Field and value are passed as the engine supplies them,
				// with no trimming or splitting.
				e.Charset = this.obj.GetCharset();
				e._Field = field;
				e._Value = value;
				try {
					OnHeader(this, e);
				} catch (System.Exception ex) {
					Asn1Codec.MailException _ex = new Asn1Codec.MailException(ex, -1, "An unhandled error occurred in the Header event handler: " + ex.Message);
					this.ReportEventError(_ex);
					this.obj.ReportError(_ex);
				}
			}
		}

		/// <summary>Fires once for each log message.</summary>

		[System.ComponentModel.Description("Fires once for each log message.")]
		public event OnLogHandler OnLog;
		/// <include file='docs.xml' path='docs/events[@name="Log"]/*' />
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireLog(int logLevel, string message, string logType) {
			if (OnLog != null) {
				RssLogEventArgs e = new RssLogEventArgs();
				// The three values are forwarded unchanged. Any filtering by level happens in the
				// engine or the handler, not here.
				e.Charset = this.obj.GetCharset();
				e._LogLevel = logLevel;
				e._Message = message;
				e._LogType = logType;
				try {
					OnLog(this, e);
				} catch (System.Exception ex) {
					Asn1Codec.MailException _ex = new Asn1Codec.MailException(ex, -1, "An unhandled error occurred in the Log event handler: " + ex.Message);
					this.ReportEventError(_ex);
					this.obj.ReportError(_ex);
				}
			}
		}

		/// <summary>Fired for each value in the Header section of the current OPML document.</summary>

		[System.ComponentModel.Description("Fired for each value in the Header section of the current OPML document.")]
		public event OnOPMLHeaderHandler OnOPMLHeader;
		/// <include file='docs.xml' path='docs/events[@name="OPMLHeader"]/*' />
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireOPMLHeader(string field, string value) {
			if (OnOPMLHeader != null) {
				// Fired per header value of an OPML document, presumably while `ReadOPML` runs.
				// Field and value are copied unchanged.
				RssOPMLHeaderEventArgs e = new RssOPMLHeaderEventArgs();
				e.Charset = this.obj.GetCharset();
				e._Field = field;
				e._Value = value;
				try {
					OnOPMLHeader(this, e);
				} catch (System.Exception ex) {
					Asn1Codec.MailException _ex = new Asn1Codec.MailException(ex, -1, "An unhandled error occurred in the OPMLHeader event handler: " + ex.Message);
					this.ReportEventError(_ex);
					this.obj.ReportError(_ex);
				}
			}
		}

		/// <summary>Fired for each outline in the current OPML document.</summary>

		[System.ComponentModel.Description("Fired for each outline in the current OPML document.")]
		public event OnOPMLOutlineHandler OnOPMLOutline;
		/// <include file='docs.xml' path='docs/events[@name="OPMLOutline"]/*' />
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireOPMLOutline(int level, string text, string typeName, string title, string URL, string XMLURL, string HTMLURL, string created, string description, string otherAttrs) {
			// Ten outline values are copied onto the args. Level is an integer supplied by the
			// engine, and all other outline attributes travel as strings. Attributes the engine
			// does not break out arrive together in `otherAttrs`.
			if (OnOPMLOutline != null) {
				RssOPMLOutlineEventArgs e = new RssOPMLOutlineEventArgs();
				e.Charset = this.obj.GetCharset();
				e._Level = level;
				e._Text = text;
				e._TypeName = typeName;
				e._Title = title;
				e._URL = URL;
				e._XMLURL = XMLURL;
				e._HTMLURL = HTMLURL;
				e._Created = created;
				e._Description = description;
				e._OtherAttrs = otherAttrs;
				try {
					OnOPMLOutline(this, e);
				} catch (System.Exception ex) {
					Asn1Codec.MailException _ex = new Asn1Codec.MailException(ex, -1, "An unhandled error occurred in the OPMLOutline event handler: " + ex.Message);
					this.ReportEventError(_ex);
					this.obj.ReportError(_ex);
				}
			}
		}

		/// <summary>Fired when a redirection is received from the server.</summary>

		[System.ComponentModel.Description("Fired when a redirection is received from the server.")]
		public event OnRedirectHandler OnRedirect;
		/// <include file='docs.xml' path='docs/events[@name="Redirect"]/*' />
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireRedirect(string location, bool[] accept) {
			// The one-element array acts as a by-reference flag between engine and handler. Its
			// current value seeds `e._Accept`, the handler may change it, and the result is
			// written back into `accept[0]` for the engine to read.
			if (OnRedirect != null) {
				RssRedirectEventArgs e = new RssRedirectEventArgs();
				e.Charset = this.obj.GetCharset();
				e._Location = location;
				e._Accept = accept[0];
				try {
					OnRedirect(this, e);
				} catch (System.Exception ex) {
					Asn1Codec.MailException _ex = new Asn1Codec.MailException(ex, -1, "An unhandled error occurred in the Redirect event handler: " + ex.Message);
					this.ReportEventError(_ex);
					this.obj.ReportError(_ex);
				}
			// The write-back happens after the `try`/`catch`, so a handler that sets `Accept` and
			// then throws still has its choice applied. With no subscribers, this block is skipped
			// and `accept[0]` keeps the engine's value.
			accept[0] = e._Accept;
			}
		}

		/// <summary>Fired for every cookie set by the server.</summary>

		[System.ComponentModel.Description("Fired for every cookie set by the server.")]
		public event OnSetCookieHandler OnSetCookie;
		/// <include file='docs.xml' path='docs/events[@name="SetCookie"]/*' />
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireSetCookie(string name, string value, string expires, string domain, string path, bool secure) {
			if (OnSetCookie != null) {
				// Expires, domain and path are passed as strings, exactly as the engine extracted
				// them. `secure` is copied as the flag the engine parsed.
				RssSetCookieEventArgs e = new RssSetCookieEventArgs();
				e.Charset = this.obj.GetCharset();
				e._Name = name;
				e._Value = value;
				e._Expires = expires;
				e._Domain = domain;
				e._Path = path;
				e._Secure = secure;
				try {
					OnSetCookie(this, e);
				} catch (System.Exception ex) {
					Asn1Codec.MailException _ex = new Asn1Codec.MailException(ex, -1, "An unhandled error occurred in the SetCookie event handler: " + ex.Message);
					this.ReportEventError(_ex);
					this.obj.ReportError(_ex);
				}
			}
		}

		/// <summary>Fired after the server presents its certificate to the client.</summary>

		[System.ComponentModel.Description("Fired after the server presents its certificate to the client.")]
		public event OnSSLServerAuthenticationHandler OnSSLServerAuthentication;
		/// <include file='docs.xml' path='docs/events[@name="SSLServerAuthentication"]/*' />
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireSSLServerAuthentication(byte[] certEncoded, string certSubject, string certIssuer, string status, bool[] accept) {
			if (OnSSLServerAuthentication != null) {
				// The certificate arrives as raw encoded bytes alongside subject, issuer and a
				// status string. `accept[0]` seeds the handler's `Accept` flag the same way as in
				// `FireRedirect`.
				RssSSLServerAuthenticationEventArgs e = new RssSSLServerAuthenticationEventArgs();
				e.Charset = this.obj.GetCharset();
				e._CertEncodedB = certEncoded;
				e._CertSubject = certSubject;
				e._CertIssuer = certIssuer;
				e._Status = status;
				e._Accept = accept[0];
				try {
					OnSSLServerAuthentication(this, e);
				} catch (System.Exception ex) {
					Asn1Codec.MailException _ex = new Asn1Codec.MailException(ex, -1, "An unhandled error occurred in the SSLServerAuthentication event handler: " + ex.Message);
					this.ReportEventError(_ex);
					this.obj.ReportError(_ex);
				}
			// The handler's decision is copied back even when the handler threw. Without
			// subscribers, `accept[0]` is left exactly as the engine set it.
			accept[0] = e._Accept;
			}
		}

		/// <summary>Shows the progress of the secure connection.</summary>

		[System.ComponentModel.Description("Shows the progress of the secure connection.")]
		public event OnSSLStatusHandler OnSSLStatus;
		/// <include file='docs.xml' path='docs/events[@name="SSLStatus"]/*' />
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireSSLStatus(string message) {
			if (OnSSLStatus != null) {
				// Only a message string is carried. Handler failures follow the usual
				// report-to-`OnError`-then-engine path.
				RssSSLStatusEventArgs e = new RssSSLStatusEventArgs();
				e.Charset = this.obj.GetCharset();
				e._Message = message;
				try {
					OnSSLStatus(this, e);
				} catch (System.Exception ex) {
					Asn1Codec.MailException _ex = new Asn1Codec.MailException(ex, -1, "An unhandled error occurred in the SSLStatus event handler: " + ex.Message);
					this.ReportEventError(_ex);
					this.obj.ReportError(_ex);
				}
			}
		}

		/// <summary>Fired when a document starts transferring (after the headers).</summary>

		[System.ComponentModel.Description("Fired when a document starts transferring (after the headers).")]
		public event OnStartTransferHandler OnStartTransfer;
		/// <include file='docs.xml' path='docs/events[@name="StartTransfer"]/*' />
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireStartTransfer(int direction) {
			if (OnStartTransfer != null) {
				// Fired once a transfer begins. The direction integer is passed through without
				// mapping.
				RssStartTransferEventArgs e = new RssStartTransferEventArgs();
				e.Charset = this.obj.GetCharset();
				e._Direction = direction;
				try {
					OnStartTransfer(this, e);
				} catch (System.Exception ex) {
					Asn1Codec.MailException _ex = new Asn1Codec.MailException(ex, -1, "An unhandled error occurred in the StartTransfer event handler: " + ex.Message);
					this.ReportEventError(_ex);
					this.obj.ReportError(_ex);
				}
			}
		}

		/// <summary>Fired when the HTTP status line is received from the server.</summary>

		[System.ComponentModel.Description("Fired when the HTTP status line is received from the server.")]
		public event OnStatusHandler OnStatus;
		/// <include file='docs.xml' path='docs/events[@name="Status"]/*' />
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireStatus(string HTTPVersion, int statusCode, string description) {
			if (OnStatus != null) {
				// The HTTP version and status arrive as separate values from the engine. No
				// parsing or validation happens here.
				RssStatusEventArgs e = new RssStatusEventArgs();
				e.Charset = this.obj.GetCharset();
				e._HTTPVersion = HTTPVersion;
				e._StatusCode = statusCode;
				e._Description = description;
				try {
					OnStatus(this, e);
				} catch (System.Exception ex) {
					Asn1Codec.MailException _ex = new Asn1Codec.MailException(ex, -1, "An unhandled error occurred in the Status event handler: " + ex.Message);
					this.ReportEventError(_ex);
					this.obj.ReportError(_ex);
				}
			}
		}

		/// <summary>Fired while a document transfers (delivers document).</summary>

		[System.ComponentModel.Description("Fired while a document transfers (delivers document).")]
		public event OnTransferHandler OnTransfer;
		/// <include file='docs.xml' path='docs/events[@name="Transfer"]/*' />
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireTransfer(int direction, long bytesTransferred, int percentDone, byte[] text) {
			if (OnTransfer != null) {
				// The chunk is handed over as the byte array the engine passes in. Percent done is
				// supplied by the engine, not computed here from `bytesTransferred`.
				RssTransferEventArgs e = new RssTransferEventArgs();
				e.Charset = this.obj.GetCharset();
				e._Direction = direction;
				e._BytesTransferred = bytesTransferred;
				e._PercentDone = percentDone;
				e._TextB = text;
				try {
					OnTransfer(this, e);
				} catch (System.Exception ex) {
					Asn1Codec.MailException _ex = new Asn1Codec.MailException(ex, -1, "An unhandled error occurred in the Transfer event handler: " + ex.Message);
					this.ReportEventError(_ex);
					this.obj.ReportError(_ex);
				}
			}
		}

		/// <summary>
		/// Builds error args from the wrapped exception but, unlike the `Fire*` methods, does not
		/// set `Charset`. `OnError` is invoked outside any `try`. If that handler throws here, the
		/// exception leaves the calling `Fire*` method's `catch` block, and the engine's
		/// `ReportError` call after this one is skipped.
		/// </summary>
		private void ReportEventError (Asn1Codec.MailException ce) {
			if (this.OnError != null) {
				RssErrorEventArgs e = new RssErrorEventArgs();
				e._ErrorCode = ce.ErrorCode();
				e._Description = ce.GetDescription();
				this.OnError(this, e);
			}
		}
		
		//// <summary>Fired when AddItem completes.</summary>
		public event OnAddItemCompletedHandler AddItemCompleted;
		//// <summary>Fired when AddNamespace completes.</summary>
		public event OnAddNamespaceCompletedHandler AddNamespaceCompleted;
		//// <summary>Fired when GetFeed completes.</summary>
		public event OnGetFeedCompletedHandler GetFeedCompleted;
		//// <summary>Fired when GetProperty completes.</summary>
		public event OnGetPropertyCompletedHandler GetPropertyCompleted;
		//// <summary>Fired when GetURL completes.</summary>
		public event OnGetURLCompletedHandler GetURLCompleted;
		//// <summary>Fired when OPMLAttr completes.</summary>
		public event OnOPMLAttrCompletedHandler OPMLAttrCompleted;
		//// <summary>Fired when Put completes.</summary>
		public event OnPutCompletedHandler PutCompleted;
		//// <summary>Fired when ReadFile completes.</summary>
		public event OnReadFileCompletedHandler ReadFileCompleted;
		//// <summary>Fired when ReadOPML completes.</summary>
		public event OnReadOPMLCompletedHandler ReadOPMLCompleted;
		//// <summary>Fired when SetProperty completes.</summary>
		public event OnSetPropertyCompletedHandler SetPropertyCompleted;
		//// <summary>Fired when WriteFile completes.</summary>
		public event OnWriteFileCompletedHandler WriteFileCompleted;
		/// <summary>Gets or sets an object that can be used to synchronize access to this component.</summary>
		[
		System.ComponentModel.Description("Gets or sets an object that can be used to synchronize access to this component.")]
		public object SyncRoot {
			// Reads and replaces the lock object held by the engine. Callers that lock on this
			// value share the engine's synchronization, whatever object was last assigned.
			get { return obj.GetSyncRoot(); }
			set { obj.SetSyncRoot(value); }
		}

		/// <summary>A list of acceptable MIME types for the request.</summary>

		[
		System.ComponentModel.Category("RSS"),
		System.ComponentModel.Description("A list of acceptable MIME types for the request."),
		System.ComponentModel.DefaultValue("")]
		public string Accept {
			// Properties from here on follow one pattern: forward to the engine and rethrow any
			// `MailException` as `IPWorksRssException` built from it. Other exception types pass
			// through untranslated.
			get {
				try {
				return obj.GetAcceptTypes();
				} catch(Asn1Codec.MailException _ex) {
					throw new IPWorksRssException(_ex);
				}
			}
			set {
				try {
				obj.SetAcceptTypes(value);
				} catch(Asn1Codec.MailException _ex) {
					throw new IPWorksRssException(_ex);
				}
			}
		}

		/// <summary>The Authorization string to be sent to the server.</summary>

		[
		System.ComponentModel.Category("RSS"),
		System.ComponentModel.Description("The Authorization string to be sent to the server."),
		System.ComponentModel.DefaultValue("")]
		public string Authorization {
			get {
				try {
				return obj.GetAuthorization();
				} catch(Asn1Codec.MailException _ex) {
					throw new IPWorksRssException(_ex);
				}
			}
			set {
				try {
				obj.SetAuthorization(value);
				} catch(Asn1Codec.MailException _ex) {
					throw new IPWorksRssException(_ex);
				}
			}
		}

		/// <summary>The authentication scheme to use when server authorization is required.</summary>

		[
		System.ComponentModel.Category("RSS"),
		System.ComponentModel.Description("The authentication scheme to use when server authorization is required."),
		System.ComponentModel.DefaultValue(RssAuthSchemes.authBasic)]
		public RssAuthSchemes AuthScheme {
			get {
				try {
				// The engine stores the scheme as an integer. Casting to and from the enum does
				// not check range, so any integer the engine holds comes back as an enum value,
				// even one with no named member.
				return (RssAuthSchemes) obj.GetAuthScheme();
				} catch(Asn1Codec.MailException _ex) {
					throw new IPWorksRssException(_ex);
				}
			}
			set {
				try {
				obj.SetAuthScheme((int) value);
				} catch(Asn1Codec.MailException _ex) {
					throw new IPWorksRssException(_ex);
				}
			}
		}

		/// <summary>The channel data for the feed.</summary>

		[
		System.ComponentModel.Category("RSS"),
		System.ComponentModel.Description("The channel data for the feed.")]
		public RSSChannel Channel {
			get {
				try {
					// Each read wraps the engine's channel object in a new `RSSChannel`, so two
					// reads give distinct wrappers over the same engine data. A null from the
					// engine is returned as null.
					Asn1Codec.Channel ent = this.obj.GetChannel();
					return ent != null ? new RSSChannel(ent) : null;
				} catch(Asn1Codec.MailException _ex) {
					throw new IPWorksRssException(_ex);
				}
			}
			set {
				try {
				// The wrapper is unwrapped to the engine type before storing, and null is passed
				// through as null. Whatever the engine does with null defines clearing.
				this.obj.SetChannel(value == null ? null : value.Unwrap());
				} catch(Asn1Codec.MailException _ex) {
					throw new IPWorksRssException(_ex);
				}
			}
		}
		/// <summary>
		/// Designer serialization hook found by name. It reads `Channel`, which calls the engine
		/// and allocates a wrapper, and writes the property only when the engine reports a channel.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeChannel() { return Channel != null; }
		/// <summary>Shows whether the component is connected.</summary>

		[
		System.ComponentModel.Category("RSS"),
		System.ComponentModel.Description("Shows whether the component is connected."),
		System.ComponentModel.DefaultValue(false)]
		public bool Connected {
			get {
				try {
				// Reading asks the engine for the live connection state. Writing passes the
				// desired state to `ConnectInternal`, so setting true or false asks the engine to
				// connect or disconnect rather than storing a flag.
				return obj.IsConnected2();
				} catch(Asn1Codec.MailException _ex) {
					throw new IPWorksRssException(_ex);
				}
			}
			set {
				try {
				obj.ConnectInternal(value);
				} catch(Asn1Codec.MailException _ex) {
					throw new IPWorksRssException(_ex);
				}
			}
		}

		/// <summary>Collection of cookies.</summary>

		[
		System.ComponentModel.Category("RSS"),
		System.ComponentModel.Description("Collection of cookies.")]
		public HTTPCookieList Cookies {
			get {
				try {
				// A new list wrapper is built over the engine's cookie collection on every read.
				// The second argument is false here, while `ParsedHeaders` passes true.
				return new HTTPCookieList(obj.GetCookies(), false);
				} catch(Asn1Codec.MailException _ex) {
					throw new IPWorksRssException(_ex);
				}
			}
		}


		/// <summary>A set of properties related to firewall access.</summary>
		[
		System.ComponentModel.Category("RSS"),
		System.ComponentModel.Description("A set of properties related to firewall access.")]
		public Firewall Firewall {
			get {
				try {
					// Same wrapping rule as `Channel`: a fresh `Firewall` per read, and null when
					// the engine has no settings object.
					Asn1Codec.FirewallSettings ent = this.obj.GetFirewall();
					return ent != null ? new Firewall(ent) : null;
				} catch(Asn1Codec.MailException _ex) {
					throw new IPWorksRssException(_ex);
				}
			}
			set {
				try {
				this.obj.SetFirewall(value == null ? null : value.Unwrap());
				} catch(Asn1Codec.MailException _ex) {
					throw new IPWorksRssException(_ex);
				}
			}
		}
		/// <summary>
		/// Serialized only when the engine returns settings, which again costs an engine call and a
		/// wrapper allocation.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeFirewall() { return this.Firewall != null; }
		/// <summary>Determines what happens when the server issues a redirect.</summary>

		[
		System.ComponentModel.Category("RSS"),
		System.ComponentModel.Description("Determines what happens when the server issues a redirect."),
		System.ComponentModel.DefaultValue(RssFollowRedirects.frNever)]
		public RssFollowRedirects FollowRedirects {
			get {
				try {
				// The enum is converted to and from the engine's integer with plain casts, and no
				// range check happens here.
				return (RssFollowRedirects) obj.GetFollowRedirects();
				} catch(Asn1Codec.MailException _ex) {
					throw new IPWorksRssException(_ex);
				}
			}
			set {
				try {
				obj.SetFollowRedirects((int) value);
				} catch(Asn1Codec.MailException _ex) {
					throw new IPWorksRssException(_ex);
				}
			}
		}

		/// <summary>The current status of the component.</summary>

		[
		System.ComponentModel.Category("RSS"),
		System.ComponentModel.Description("The current status of the component."),
		System.ComponentModel.DefaultValue(true)]
		public bool Idle {
			get {
				try {
				// Read-only and taken directly from the engine, so it reflects engine activity,
				// not `asyncMethodName`. An async call can be pending while this reports the
				// engine's own state.
				return obj.IsIdle();
				} catch(Asn1Codec.MailException _ex) {
					throw new IPWorksRssException(_ex);
				}
			}
		}

		/// <summary>A date determining the maximum age of the desired document.</summary>

		[
		System.ComponentModel.Category("RSS"),
		System.ComponentModel.Description("A date determining the maximum age of the desired document."),
		System.ComponentModel.DefaultValue("")]
		public string IfModifiedSince {
			get {
				try {
				// Stored and returned as a string, and no date parsing or format check happens at
				// this layer.
				return obj.GetIfModifiedSince();
				} catch(Asn1Codec.MailException _ex) {
					throw new IPWorksRssException(_ex);
				}
			}
			set {
				try {
				obj.SetIfModifiedSince(value);
				} catch(Asn1Codec.MailException _ex) {
					throw new IPWorksRssException(_ex);
				}
			}
		}

		/// <summary>A collection of items in the current RSS feed.</summary>

		[
		System.ComponentModel.Category("RSS"),
		System.ComponentModel.Description("A collection of items in the current RSS feed.")]
		public RSSItemList Items {
			get {
				try {
				// A fresh list wrapper over the engine's item collection is built on every read.
				// `AddItem` changes the engine collection, so later wrappers see the new item.
				return new RSSItemList(obj.GetItems(), false);
				} catch(Asn1Codec.MailException _ex) {
					throw new IPWorksRssException(_ex);
				}
			}
		}

		/// <summary>The path to a local file for downloading.  If the file exists, it is overwritten.</summary>

		[
		System.ComponentModel.Category("RSS"),
		System.ComponentModel.Description("The path to a local file for downloading.  If the file exists, it is overwritten."),
		System.ComponentModel.DefaultValue("")]
		public string LocalFile {
			get {
				try {
				// Backed by the engine's file path. It is set to an empty string in the
				// constructor, matching the `DefaultValue` attribute.
				return obj.GetFilePath();
				} catch(Asn1Codec.MailException _ex) {
					throw new IPWorksRssException(_ex);
				}
			}
			set {
				try {
				obj.SetFilePath(value);
				} catch(Asn1Codec.MailException _ex) {
					throw new IPWorksRssException(_ex);
				}
			}
		}

		/// <summary>The name of the local host or user-assigned IP interface through which connections are initiated or accepted.</summary>

		[
		System.ComponentModel.Category("RSS"),
		System.ComponentModel.Description("The name of the local host or user-assigned IP interface through which connections are initiated or accepted."),
		System.ComponentModel.DefaultValue("")]
		public string LocalHost {
			get {
				try {
				// Forwarded as text, and no address validation happens here.
				return obj.GetLocalHost();
				} catch(Asn1Codec.MailException _ex) {
					throw new IPWorksRssException(_ex);
				}
			}
			set {
				try {
				obj.SetLocalHost(value);
				} catch(Asn1Codec.MailException _ex) {
					throw new IPWorksRssException(_ex);
				}
			}
		}

		/// <summary>A collection of namespaces in the current namespace stack.</summary>

		[
		System.ComponentModel.Category("RSS"),
		System.ComponentModel.Description("A collection of namespaces in the current namespace stack.")]
		public XMLNamespaceList Namespaces {
			get {
				try {
				// Wraps the engine's namespace stack, which `AddNamespace` pushes onto. The flag
				// false is passed as for `Items` and `Cookies`.
				return new XMLNamespaceList(obj.GetNamespaces(), false);
				} catch(Asn1Codec.MailException _ex) {
					throw new IPWorksRssException(_ex);
				}
			}
		}

		/// <summary>Other headers as determined by the user (optional).</summary>

		[
		System.ComponentModel.Category("RSS"),
		System.ComponentModel.Description("Other headers as determined by the user (optional)."),
		System.ComponentModel.DefaultValue("")]
		public string OtherHeaders {
			get {
				try {
				// The string is forwarded unchanged, with no splitting or validation of header
				// lines here.
				return obj.GetOtherHeaders();
				} catch(Asn1Codec.MailException _ex) {
					throw new IPWorksRssException(_ex);
				}
			}
			set {
				try {
				obj.SetOtherHeaders(value);
				} catch(Asn1Codec.MailException _ex) {
					throw new IPWorksRssException(_ex);
				}
			}
		}

		/// <summary>Collection of headers returned from the last request.</summary>

		[
		System.ComponentModel.Category("RSS"),
		System.ComponentModel.Description("Collection of headers returned from the last request.")]
		public HeaderList ParsedHeaders {
			get {
				try {
				// Built from the engine's response headers of the last request, with the flag
				// true. `TransferredHeaders` returns the same response as a single string.
				return new HeaderList(obj.GetResponseHeaders(), true);
				} catch(Asn1Codec.MailException _ex) {
					throw new IPWorksRssException(_ex);
				}
			}
		}

		/// <summary>A password if authentication is to be used.</summary>

		[
		System.ComponentModel.Category("RSS"),
		System.ComponentModel.Description("A password if authentication is to be used."),
		System.ComponentModel.DefaultValue("")]
		public string Password {
			get {
				try {
				// Stored in the engine as plain text and returned as set. The constructor resets
				// it to empty.
				return obj.GetPassword();
				} catch(Asn1Codec.MailException _ex) {
					throw new IPWorksRssException(_ex);
				}
			}
			set {
				try {
				obj.SetPassword(value);
				} catch(Asn1Codec.MailException _ex) {
					throw new IPWorksRssException(_ex);
				}
			}
		}

		/// <summary>A set of properties related to proxy access.</summary>
		[
		System.ComponentModel.Category("RSS"),
		System.ComponentModel.Description("A set of properties related to proxy access.")]
		public Proxy Proxy {
			get {
				try {
					// Same wrapping and null rule as `Firewall` and `Channel`.
					Asn1Codec.ProxyConfiguration ent = this.obj.GetProxySettings();
					return ent != null ? new Proxy(ent) : null;
				} catch(Asn1Codec.MailException _ex) {
					throw new IPWorksRssException(_ex);
				}
			}
			set {
				try {
				this.obj.SetProxySettings(value == null ? null : value.Unwrap());
				} catch(Asn1Codec.MailException _ex) {
					throw new IPWorksRssException(_ex);
				}
			}
		}
		/// <summary>
		/// Serialized only when the engine returns proxy settings.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeProxy() { return this.Proxy != null; }
		/// <summary>Referer URL/document (optional).</summary>

		[
		System.ComponentModel.Category("RSS"),
		System.ComponentModel.Description("Referer URL/document (optional)."),
		System.ComponentModel.DefaultValue("")]
		public string Referer {
			get {
				try {
				// Forwarded unchanged.
				return obj.GetReferer();
				} catch(Asn1Codec.MailException _ex) {
					throw new IPWorksRssException(_ex);
				}
			}
			set {
				try {
				obj.SetReferer(value);
				} catch(Asn1Codec.MailException _ex) {
					throw new IPWorksRssException(_ex);
				}
			}
		}

		/// <summary>The complete text of the RSS XML file.</summary>

		[
		System.ComponentModel.Category("RSS"),
		System.ComponentModel.Description("The complete text of the RSS XML file."),
		System.ComponentModel.DefaultValue("")]
		public string RSSData {
			get {
				try {
				// The getter serializes the engine's current feed with `ToXml`, while the setter
				// hands raw text to `SetRawText`. The two directions use different engine paths
				// rather than one stored string.
				return obj.ToXml();
				} catch(Asn1Codec.MailException _ex) {
					throw new IPWorksRssException(_ex);
				}
			}
			set {
				try {
				obj.SetRawText(value);
				} catch(Asn1Codec.MailException _ex) {
					throw new IPWorksRssException(_ex);
				}
			}
		}

		/// <summary>The RSS protocol version of the current RSS feed.</summary>

		[
		System.ComponentModel.Category("RSS"),
		System.ComponentModel.Description("The RSS protocol version of the current RSS feed."),
		System.ComponentModel.DefaultValue(RssRSSVersions.rssVersion200)]
		public RssRSSVersions RSSVersion {
			get {
				try {
				// Plain casts in both directions. The constructor wrote the integer 3 before any
				// caller could change it.
				return (RssRSSVersions) obj.GetVersion();
				} catch(Asn1Codec.MailException _ex) {
					throw new IPWorksRssException(_ex);
				}
			}
			set {
				try {
				obj.SetVersion((int) value);
				} catch(Asn1Codec.MailException _ex) {
					throw new IPWorksRssException(_ex);
				}
			}
		}

		/// <summary>Instructs the component to unconditionally accept the server certificate that matches the supplied certificate.</summary>
		[
		System.ComponentModel.Category("RSS"),
		System.ComponentModel.Description("Instructs the component to unconditionally accept the server certificate that matches the supplied certificate.")]
		public Certificate SSLAcceptServerCert {
			get {
				try {
					// Fresh `Certificate` wrapper per read. A null from the engine stays null, and
					// assigning null passes null down.
					Asn1Codec.Certificate2 ent = this.obj.GetSslCertificate();
					return ent != null ? new Certificate(ent) : null;
				} catch(Asn1Codec.MailException _ex) {
					throw new IPWorksRssException(_ex);
				}
			}
			set {
				try {
				this.obj.SetSslCertificate(value == null ? null : value.Unwrap());
				} catch(Asn1Codec.MailException _ex) {
					throw new IPWorksRssException(_ex);
				}
			}
		}
		/// <summary>
		/// Serialized only when a certificate is present.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeSSLAcceptServerCert() { return SSLAcceptServerCert != null; }
		/// <summary>The certificate to be used during SSL negotiation.</summary>
		[
		System.ComponentModel.Category("RSS"),
		System.ComponentModel.Description("The certificate to be used during SSL negotiation.")]
		public Certificate SSLCert {
			get {
				try {
					// Backed by the engine's `GetState`/`SetState` pair, with the same wrap and
					// unwrap rules as the other certificate properties.
					Asn1Codec.Certificate2 ent = this.obj.GetState();
					return ent != null ? new Certificate(ent) : null;
				} catch(Asn1Codec.MailException _ex) {
					throw new IPWorksRssException(_ex);
				}
			}
			set {
				try {
				this.obj.SetState(value == null ? null : value.Unwrap());
				} catch(Asn1Codec.MailException _ex) {
					throw new IPWorksRssException(_ex);
				}
			}
		}
		/// <summary>
		/// Serialized only when the engine holds a certificate.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeSSLCert() { return SSLCert != null; }
		/// <summary>The server certificate for the last established connection.</summary>
		[
		System.ComponentModel.Category("RSS"),
		System.ComponentModel.Description("The server certificate for the last established connection.")]
		public Certificate SSLServerCert {
			get {
				try {
					// Read-only, with no setter. A null engine value yields null.
					Asn1Codec.Certificate2 ent = this.obj.GetServerCertificate();
					return ent != null ? new Certificate(ent) : null;
				} catch(Asn1Codec.MailException _ex) {
					throw new IPWorksRssException(_ex);
				}
			}
		}
		/// <summary>
		/// Always false, so the designer never writes this value. It is produced by a connection,
		/// not configured.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeSSLServerCert() { return false; }
		/// <summary>A timeout for the component.</summary>

		[
		System.ComponentModel.Category("RSS"),
		System.ComponentModel.Description("A timeout for the component."),
		System.ComponentModel.DefaultValue(60)]
		public int Timeout {
			get {
				try {
				// The integer is forwarded unchanged. Its meaning and range are interpreted by the
				// engine, and the constructor set it to 60.
				return obj.GetTimeoutCount();
				} catch(Asn1Codec.MailException _ex) {
					throw new IPWorksRssException(_ex);
				}
			}
			set {
				try {
				obj.SetTimeoutCount(value);
				} catch(Asn1Codec.MailException _ex) {
					throw new IPWorksRssException(_ex);
				}
			}
		}

		/// <summary>The contents of the last response from the server.</summary>

		[
		System.ComponentModel.Category("RSS"),
		System.ComponentModel.Description("The contents of the last response from the server.")]
		public byte[] TransferredDataB {
			get {
				try {
				// Returns whatever byte array the engine gives.
				return obj.GetTransferredData();
				} catch(Asn1Codec.MailException _ex) {
					throw new IPWorksRssException(_ex);
				}
			}
		}

		/// <summary>The contents of the last response from the server, as text.</summary>

		[
		System.ComponentModel.Category("RSS"),
		System.ComponentModel.Description("The contents of the last response from the server."),
		System.ComponentModel.DefaultValue("")]
		public string TransferredData {
			get {
				try {
				// Decodes the same bytes as `TransferredDataB` using the engine's current charset.
				// If the charset changes after the transfer, the decoded text changes with it.
				return Support.TextCodec.GetString(obj.GetTransferredData(), obj.GetCharset());
				} catch(Asn1Codec.MailException _ex) {
					throw new IPWorksRssException(_ex);
				}
			}
		}

		/// <summary>The maximum of bytes of data to be transferred.</summary>

		[
		System.ComponentModel.Category("RSS"),
		System.ComponentModel.Description("The maximum of bytes of data to be transferred."),
		System.ComponentModel.DefaultValue(0L)]
		public long TransferredDataLimit {
			get {
				try {
				// Forwarded as a long. The constructor sets 0, matching the `DefaultValue`
				// attribute, and the engine decides what 0 means.
				return obj.GetTransferredDataLimit();
				} catch(Asn1Codec.MailException _ex) {
					throw new IPWorksRssException(_ex);
				}
			}
			set {
				try {
				obj.SetTransferredDataLimit(value);
				} catch(Asn1Codec.MailException _ex) {
					throw new IPWorksRssException(_ex);
				}
			}
		}

		/// <summary>The full set of headers as received from the server.</summary>

		[
		System.ComponentModel.Category("RSS"),
		System.ComponentModel.Description("The full set of headers as received from the server."),
		System.ComponentModel.DefaultValue("")]
		public string TransferredHeaders {
			get {
				try {
				// Returns the headers as the engine kept them in one string, unlike the list built
				// by `ParsedHeaders`.
				return obj.GetTransferredHeaders();
				} catch(Asn1Codec.MailException _ex) {
					throw new IPWorksRssException(_ex);
				}
			}
		}

		/// <summary>A user name if authentication is to be used.</summary>

		[
		System.ComponentModel.Category("RSS"),
		System.ComponentModel.Description("A user name if authentication is to be used."),
		System.ComponentModel.DefaultValue("")]
		public string User {
			get {
				try {
				// Forwarded unchanged. The constructor resets it to empty.
				return obj.GetUsername();
				} catch(Asn1Codec.MailException _ex) {
					throw new IPWorksRssException(_ex);
				}
			}
			set {
				try {
				obj.SetUsername(value);
				} catch(Asn1Codec.MailException _ex) {
					throw new IPWorksRssException(_ex);
				}
			}
		}


		/// <summary>Adds or replaces a cookie in the Cookies collection.</summary>
		public void AddCookie(string cookieName	, string cookieValue	) {
			// License guard used by most methods: the first call on an instance without a key runs
			// the check, then marks it done so later calls skip straight to the engine. The flag
			// is set even when `DoLicenseCheck` already set it.
			if (!this.rtk_pass) { DoLicenseCheck(); this.rtk_pass = true;}
			try {
			this.obj.SetCookie(cookieName	,cookieValue	);
			} catch(Asn1Codec.MailException _ex) {
				throw new IPWorksRssException(_ex);
			}
		}

		/// <summary>Adds an item to the current RSS feed.</summary>
		public void AddItem(string title	, string description	, string link	) {
			if (!this.rtk_pass) { DoLicenseCheck(); this.rtk_pass = true;}
			try {
			// Adds a new item built from the three strings to the engine's item collection, which
			// the `Items` property then exposes.
			this.obj.AddItemWithFields(title	,description	,link	);
			} catch(Asn1Codec.MailException _ex) {
				throw new IPWorksRssException(_ex);
			}
		}

		/// <summary>Adds an item to the current RSS feed.</summary>
		public System.Threading.Tasks.Task AddItemAsync(string title	, string description	, string link	) {
			if (!this.rtk_pass) { DoLicenseCheck(); this.rtk_pass = true;}
			// Only one async call may be pending. A second call throws synchronously, before any
			// task is created. Synchronous methods do not consult this field.
			if (this.asyncMethodName.Length > 0) {
				throw new System.InvalidOperationException("The previous call to '" + this.asyncMethodName + "' has not yet completed.");
			}
			this.asyncMethodName = "AddItemAsync";
			// Runs on a thread pool thread, so `Completed` handlers are also invoked there, not on
			// the caller's thread.
			return System.Threading.Tasks.Task.Run(() => {
				Asn1Codec.MailException ex = null;
				try {
					obj.AddItemWithFields(title,description,link);
				} catch(Asn1Codec.MailException _ex) {
					// The engine exception is captured instead of rethrown, so the returned task
					// completes normally even on failure. The error code and description reach
					// callers only through `AddItemCompleted`.
					ex = _ex;
				} finally {
					// The slot is cleared before `Completed` is raised, so a handler may start the
					// next async call. A handler exception escapes this `finally` and faults the
					// returned task.
					this.asyncMethodName = "";
					if (this.AddItemCompleted != null) {
						RssAsyncCompletedEventArgs errorArgs = new RssAsyncCompletedEventArgs();
						// On success the args keep their defaults. On failure they carry the
						// engine's error code and description.
						if (ex != null) {
							errorArgs._ErrorCode = ex.ErrorCode();
							errorArgs._Description = ex.GetDescription();
						}
						this.AddItemCompleted(this, errorArgs);
					}
				}
			});
		}



		/// <summary>Adds an XML namespace to the current namespace stack.</summary>
		public void AddNamespace(string prefix	, string namespaceURI	) {
			if (!this.rtk_pass) { DoLicenseCheck(); this.rtk_pass = true;}
			try {
			// Pushes a prefix and URI onto the engine's namespace stack, which the `Namespaces`
			// list reflects.
			obj.AddNamespace(prefix	,namespaceURI	);
			} catch(Asn1Codec.MailException _ex) {
				throw new IPWorksRssException(_ex);
			}
		}

		/// <summary>Adds an XML namespace to the current namespace stack.</summary>
		public System.Threading.Tasks.Task AddNamespaceAsync(string prefix	, string namespaceURI	) {
			if (!this.rtk_pass) { DoLicenseCheck(); this.rtk_pass = true;}
			if (this.asyncMethodName.Length > 0) {
				throw new System.InvalidOperationException("The previous call to '" + this.asyncMethodName + "' has not yet completed.");
			}
			this.asyncMethodName = "AddNamespaceAsync";
			// Same async contract as `AddItemAsync`: a single in-flight slot, errors captured, and
			// `AddNamespaceCompleted` raised on the worker thread.
			return System.Threading.Tasks.Task.Run(() => {
				Asn1Codec.MailException ex = null;
				try {
					obj.AddNamespace(prefix,namespaceURI);
				} catch(Asn1Codec.MailException _ex) {
					ex = _ex;
				} finally {
					this.asyncMethodName = "";
					if (this.AddNamespaceCompleted != null) {
						RssAsyncCompletedEventArgs errorArgs = new RssAsyncCompletedEventArgs();
						if (ex != null) {
							errorArgs._ErrorCode = ex.ErrorCode();
							errorArgs._Description = ex.GetDescription();
						}
						this.AddNamespaceCompleted(this, errorArgs);
					}
				}
			});
		}



		/// <summary>Sets or retrieves a configuration setting.</summary>
		public string Config(string configurationString) {
			// The first four keys are answered locally by exact, case-sensitive match, before the
			// license guard and without touching the engine. For example, `"MajorVersion"` returns
			// a constant, while `"majorversion"` falls through to the engine.
			if (configurationString == "NodeID") {
				return Asn1Codec.NodeIdentity.GetNodeId();
			} else if (configurationString == "BuildInfo") {
				return "20.0.8131";
			} else if (configurationString == "MajorVersion") {
				return "20";
			} else if (configurationString == "LicenseInfo") {
				// Passes the current key field, which may be null when no key was set or
				// retrieved.
				return Asn1Codec.LicenseManager.GetLicenseInfo(59, typeof(Rss), rtk, "");
			}
			if (!this.rtk_pass) { DoLicenseCheck(); this.rtk_pass = true;}
			try {
			// Any other key is forwarded to the engine, whose reply string is returned unchanged.
			return obj.Config(configurationString);
			} catch(Asn1Codec.MailException _ex) {
				throw new IPWorksRssException(_ex);
			}
		}

		/// <summary>Processes events from the internal message queue.</summary>
		public void DoEvents() {
			if (!this.rtk_pass) { DoLicenseCheck(); this.rtk_pass = true;}
			try {
			// Delegates to the engine's `WaitBriefly`. Nothing here loops or dispatches events
			// itself.
			obj.WaitBriefly();
			} catch(Asn1Codec.MailException _ex) {
				throw new IPWorksRssException(_ex);
			}
		}

		/// <summary>Fetches an RSS feed from the given URL.</summary>
		public void GetFeed(string URL	) {
			if (!this.rtk_pass) { DoLicenseCheck(); this.rtk_pass = true;}
			try {
			// Uses `LoadAndValidate`, while `GetURL` uses `LoadText`. The two methods share a URL
			// argument but take different engine paths.
			obj.LoadAndValidate(URL	);
			} catch(Asn1Codec.MailException _ex) {
				throw new IPWorksRssException(_ex);
			}
		}

		/// <summary>Fetches an RSS feed from the given URL.</summary>
		public System.Threading.Tasks.Task GetFeedAsync(string URL	) {
			if (!this.rtk_pass) { DoLicenseCheck(); this.rtk_pass = true;}
			if (this.asyncMethodName.Length > 0) {
				throw new System.InvalidOperationException("The previous call to '" + this.asyncMethodName + "' has not yet completed.");
			}
			this.asyncMethodName = "GetFeedAsync";
			// Same async contract as the other methods. A failed fetch completes the task normally
			// and reports through `GetFeedCompleted`.
			return System.Threading.Tasks.Task.Run(() => {
				Asn1Codec.MailException ex = null;
				try {
					obj.LoadAndValidate(URL);
				} catch(Asn1Codec.MailException _ex) {
					ex = _ex;
				} finally {
					this.asyncMethodName = "";
					if (this.GetFeedCompleted != null) {
						RssAsyncCompletedEventArgs errorArgs = new RssAsyncCompletedEventArgs();
						if (ex != null) {
							errorArgs._ErrorCode = ex.ErrorCode();
							errorArgs._Description = ex.GetDescription();
						}
						this.GetFeedCompleted(this, errorArgs);
					}
				}
			});
		}



		/// <summary>Gets the value of a property (optional).</summary>
		public string GetProperty(string propertyName	) {
			if (!this.rtk_pass) { DoLicenseCheck(); this.rtk_pass = true;}
			try {
			// The property name is forwarded, and the engine's string is returned unchanged.
			return obj.GetProperty(propertyName	);
			} catch(Asn1Codec.MailException _ex) {
				throw new IPWorksRssException(_ex);
			}
		}

		/// <summary>Gets the value of a property (optional).</summary>
		public System.Threading.Tasks.Task<string> GetPropertyAsync(string propertyName	) {
			if (!this.rtk_pass) { DoLicenseCheck(); this.rtk_pass = true;}
			if (this.asyncMethodName.Length > 0) {
				throw new System.InvalidOperationException("The previous call to '" + this.asyncMethodName + "' has not yet completed.");
			}
			this.asyncMethodName = "GetPropertyAsync";
			return System.Threading.Tasks.Task.Run(() => {
				Asn1Codec.MailException ex = null;
				try {
					// The task's result is the engine value. On failure it is null
					// (`default(string)`), and the error appears only in `GetPropertyCompleted`,
					// so a null result alone does not distinguish failure.
					return obj.GetProperty(propertyName);
				} catch(Asn1Codec.MailException _ex) {
					ex = _ex;
					return default(string);
				} finally {
					this.asyncMethodName = "";
					if (this.GetPropertyCompleted != null) {
						RssAsyncCompletedEventArgs errorArgs = new RssAsyncCompletedEventArgs();
						if (ex != null) {
							errorArgs._ErrorCode = ex.ErrorCode();
							errorArgs._Description = ex.GetDescription();
						}
						this.GetPropertyCompleted(this, errorArgs);
					}
				}
			});
		}



		/// <summary>Retrieves an RSS feed from the given URL.</summary>
		public void GetURL(string URL	) {
			if (!this.rtk_pass) { DoLicenseCheck(); this.rtk_pass = true;}
			try {
			// Loads via the engine's `LoadText`, unlike `GetFeed`.
			obj.LoadText(URL	);
			} catch(Asn1Codec.MailException _ex) {
				throw new IPWorksRssException(_ex);
			}
		}

		/// <summary>Retrieves an RSS feed from the given URL.</summary>
		public System.Threading.Tasks.Task GetURLAsync(string URL	) {
			if (!this.rtk_pass) { DoLicenseCheck(); this.rtk_pass = true;}
			if (this.asyncMethodName.Length > 0) {
				throw new System.InvalidOperationException("The previous call to '" + this.asyncMethodName + "' has not yet completed.");
			}
			this.asyncMethodName = "GetURLAsync";
			// Same async contract. `GetURLCompleted` carries any failure.
			return System.Threading.Tasks.Task.Run(() => {
				Asn1Codec.MailException ex = null;
				try {
					obj.LoadText(URL);
				} catch(Asn1Codec.MailException _ex) {
					ex = _ex;
				} finally {
					this.asyncMethodName = "";
					if (this.GetURLCompleted != null) {
						RssAsyncCompletedEventArgs errorArgs = new RssAsyncCompletedEventArgs();
						if (ex != null) {
							errorArgs._ErrorCode = ex.ErrorCode();
							errorArgs._Description = ex.GetDescription();
						}
						this.GetURLCompleted(this, errorArgs);
					}
				}
			});
		}



		/// <summary>Interrupts the current protocol action.</summary>
		public void Interrupt() {
			if (!this.rtk_pass) { DoLicenseCheck(); this.rtk_pass = true;}
			try {
			// Asks the engine to stop its current operation. It does not touch `asyncMethodName`,
			// which is cleared only when the running task's `finally` block executes.
			obj.Interrupt();
			} catch(Asn1Codec.MailException _ex) {
				throw new IPWorksRssException(_ex);
			}
		}

		/// <summary>Reads a specific property from the OPML document.</summary>
		public string OPMLAttr(string attrName	) {
			if (!this.rtk_pass) { DoLicenseCheck(); this.rtk_pass = true;}
			try {
			// Reads one attribute through the engine's `GetBufferText`. `ReadOPML` fills the
			// buffer through `SetBufferText`, so that call is expected first.
			return obj.GetBufferText(attrName	);
			} catch(Asn1Codec.MailException _ex) {
				throw new IPWorksRssException(_ex);
			}
		}

		/// <summary>Reads a specific property from the OPML document.</summary>
		public System.Threading.Tasks.Task<string> OPMLAttrAsync(string attrName	) {
			if (!this.rtk_pass) { DoLicenseCheck(); this.rtk_pass = true;}
			if (this.asyncMethodName.Length > 0) {
				throw new System.InvalidOperationException("The previous call to '" + this.asyncMethodName + "' has not yet completed.");
			}
			this.asyncMethodName = "OPMLAttrAsync";
			return System.Threading.Tasks.Task.Run(() => {
				Asn1Codec.MailException ex = null;
				try {
					// Returns null on failure, with details only in `OPMLAttrCompleted`, the same
					// as `GetPropertyAsync`.
					return obj.GetBufferText(attrName);
				} catch(Asn1Codec.MailException _ex) {
					ex = _ex;
					return default(string);
				} finally {
					this.asyncMethodName = "";
					if (this.OPMLAttrCompleted != null) {
						RssAsyncCompletedEventArgs errorArgs = new RssAsyncCompletedEventArgs();
						if (ex != null) {
							errorArgs._ErrorCode = ex.ErrorCode();
							errorArgs._Description = ex.GetDescription();
						}
						this.OPMLAttrCompleted(this, errorArgs);
					}
				}
			});
		}



		/// <summary>Posts the RSSData buffer to the specified URL.</summary>
		public void Put(string URL	) {
			if (!this.rtk_pass) { DoLicenseCheck(); this.rtk_pass = true;}
			try {
			// Sends to the engine's `Put` with the given URL. The data sent is whatever the engine
			// currently holds.
			obj.Put(URL	);
			} catch(Asn1Codec.MailException _ex) {
				throw new IPWorksRssException(_ex);
			}
		}

		/// <summary>Posts the RSSData buffer to the specified URL.</summary>
		public System.Threading.Tasks.Task PutAsync(string URL	) {
			if (!this.rtk_pass) { DoLicenseCheck(); this.rtk_pass = true;}
			if (this.asyncMethodName.Length > 0) {
				throw new System.InvalidOperationException("The previous call to '" + this.asyncMethodName + "' has not yet completed.");
			}
			this.asyncMethodName = "PutAsync";
			// Same async contract. `PutCompleted` carries any failure.
			return System.Threading.Tasks.Task.Run(() => {
				Asn1Codec.MailException ex = null;
				try {
					obj.Put(URL);
				} catch(Asn1Codec.MailException _ex) {
					ex = _ex;
				} finally {
					this.asyncMethodName = "";
					if (this.PutCompleted != null) {
						RssAsyncCompletedEventArgs errorArgs = new RssAsyncCompletedEventArgs();
						if (ex != null) {
							errorArgs._ErrorCode = ex.ErrorCode();
							errorArgs._Description = ex.GetDescription();
						}
						this.PutCompleted(this, errorArgs);
					}
				}
			});
		}



		/// <summary>Reads an RSS feed from a local file.</summary>
		public void ReadFile(string fileName	) {
			if (!this.rtk_pass) { DoLicenseCheck(); this.rtk_pass = true;}
			try {
			// Loads the named file into the engine through `LoadFile`, replacing what `Items` and
			// `Channel` expose.
			obj.LoadFile(fileName	);
			} catch(Asn1Codec.MailException _ex) {
				throw new IPWorksRssException(_ex);
			}
		}

		/// <summary>Reads an RSS feed from a local file.</summary>
		public System.Threading.Tasks.Task ReadFileAsync(string fileName	) {
			if (!this.rtk_pass) { DoLicenseCheck(); this.rtk_pass = true;}
			if (this.asyncMethodName.Length > 0) {
				throw new System.InvalidOperationException("The previous call to '" + this.asyncMethodName + "' has not yet completed.");
			}
			this.asyncMethodName = "ReadFileAsync";
			// Same async contract, reporting through `ReadFileCompleted`.
			return System.Threading.Tasks.Task.Run(() => {
				Asn1Codec.MailException ex = null;
				try {
					obj.LoadFile(fileName);
				} catch(Asn1Codec.MailException _ex) {
					ex = _ex;
				} finally {
					this.asyncMethodName = "";
					if (this.ReadFileCompleted != null) {
						RssAsyncCompletedEventArgs errorArgs = new RssAsyncCompletedEventArgs();
						if (ex != null) {
							errorArgs._ErrorCode = ex.ErrorCode();
							errorArgs._Description = ex.GetDescription();
						}
						this.ReadFileCompleted(this, errorArgs);
					}
				}
			});
		}



		/// <summary>Reads an OPML file.</summary>
		public void ReadOPML(string OPMLFile	) {
			if (!this.rtk_pass) { DoLicenseCheck(); this.rtk_pass = true;}
			try {
			// The file name is passed to the engine's `SetBufferText`, which feeds later
			// `OPMLAttr` reads and the OPML events.
			obj.SetBufferText(OPMLFile	);
			} catch(Asn1Codec.MailException _ex) {
				throw new IPWorksRssException(_ex);
			}
		}

		/// <summary>Reads an OPML file.</summary>
		public System.Threading.Tasks.Task ReadOPMLAsync(string OPMLFile	) {
			if (!this.rtk_pass) { DoLicenseCheck(); this.rtk_pass = true;}
			if (this.asyncMethodName.Length > 0) {
				throw new System.InvalidOperationException("The previous call to '" + this.asyncMethodName + "' has not yet completed.");
			}
			this.asyncMethodName = "ReadOPMLAsync";
			// Same async contract. `ReadOPMLCompleted` carries any failure, while OPML header and
			// outline events are raised from the worker thread.
			return System.Threading.Tasks.Task.Run(() => {
				Asn1Codec.MailException ex = null;
				try {
					obj.SetBufferText(OPMLFile);
				} catch(Asn1Codec.MailException _ex) {
					ex = _ex;
				} finally {
					this.asyncMethodName = "";
					if (this.ReadOPMLCompleted != null) {
						RssAsyncCompletedEventArgs errorArgs = new RssAsyncCompletedEventArgs();
						if (ex != null) {
							errorArgs._ErrorCode = ex.ErrorCode();
							errorArgs._Description = ex.GetDescription();
						}
						this.ReadOPMLCompleted(this, errorArgs);
					}
				}
			});
		}



		/// <summary>Resets the component.</summary>
		public void Reset() {
			if (!this.rtk_pass) { DoLicenseCheck(); this.rtk_pass = true;}
			try {
			// Delegates entirely to the engine. Fields held here, such as `rtk`, `rtk_pass` and
			// `asyncMethodName`, are not changed.
			obj.Reset();
			} catch(Asn1Codec.MailException _ex) {
				throw new IPWorksRssException(_ex);
			}
		}

		/// <summary>Sets the value of a property (optional).</summary>
		public void SetProperty(string propertyName	, string propertyValue	) {
			if (!this.rtk_pass) { DoLicenseCheck(); this.rtk_pass = true;}
			try {
			// Name and value are forwarded as strings, with no validation here.
			obj.SetProperty(propertyName	,propertyValue	);
			} catch(Asn1Codec.MailException _ex) {
				throw new IPWorksRssException(_ex);
			}
		}

		/// <summary>Sets the value of a property (optional).</summary>
		public System.Threading.Tasks.Task SetPropertyAsync(string propertyName	, string propertyValue	) {
			if (!this.rtk_pass) { DoLicenseCheck(); this.rtk_pass = true;}
			if (this.asyncMethodName.Length > 0) {
				throw new System.InvalidOperationException("The previous call to '" + this.asyncMethodName + "' has not yet completed.");
			}
			this.asyncMethodName = "SetPropertyAsync";
			// Same async contract. `SetPropertyCompleted` carries any failure.
			return System.Threading.Tasks.Task.Run(() => {
				Asn1Codec.MailException ex = null;
				try {
					obj.SetProperty(propertyName,propertyValue);
				} catch(Asn1Codec.MailException _ex) {
					ex = _ex;
				} finally {
					this.asyncMethodName = "";
					if (this.SetPropertyCompleted != null) {
						RssAsyncCompletedEventArgs errorArgs = new RssAsyncCompletedEventArgs();
						if (ex != null) {
							errorArgs._ErrorCode = ex.ErrorCode();
							errorArgs._Description = ex.GetDescription();
						}
						this.SetPropertyCompleted(this, errorArgs);
					}
				}
			});
		}



		/// <summary>Writes the current RSS data to a local file.</summary>
		public void WriteFile(string filename	) {
			if (!this.rtk_pass) { DoLicenseCheck(); this.rtk_pass = true;}
			try {
			// Writes the engine's current feed to the named file through `SaveFile`.
			obj.SaveFile(filename	);
			} catch(Asn1Codec.MailException _ex) {
				throw new IPWorksRssException(_ex);
			}
		}

		/// <summary>Writes the current RSS data to a local file.</summary>
		public System.Threading.Tasks.Task WriteFileAsync(string filename	) {
			if (!this.rtk_pass) { DoLicenseCheck(); this.rtk_pass = true;}
			if (this.asyncMethodName.Length > 0) {
				throw new System.InvalidOperationException("The previous call to '" + this.asyncMethodName + "' has not yet completed.");
			}
			this.asyncMethodName = "WriteFileAsync";
			// Same async contract. `WriteFileCompleted` carries any failure.
			return System.Threading.Tasks.Task.Run(() => {
				Asn1Codec.MailException ex = null;
				try {
					obj.SaveFile(filename);
				} catch(Asn1Codec.MailException _ex) {
					ex = _ex;
				} finally {
					this.asyncMethodName = "";
					if (this.WriteFileCompleted != null) {
						RssAsyncCompletedEventArgs errorArgs = new RssAsyncCompletedEventArgs();
						if (ex != null) {
							errorArgs._ErrorCode = ex.ErrorCode();
							errorArgs._Description = ex.GetDescription();
						}
						this.WriteFileCompleted(this, errorArgs);
					}
				}
			});
		}


		/// <summary>
		/// False until the license check has run once for this instance. It is set by the
		/// key-taking constructor, by `DoLicenseCheck` on `LicenseException`, and by each guarded
		/// method.
		/// </summary>
		bool rtk_pass;
		/// <summary>
		/// Set only by the context-taking constructor.
		/// </summary>
		object uiContext;
		#region EventArg Classes
		//// <summary>Fired when AddItem completes.</summary>
		public delegate void OnAddItemCompletedHandler(object sender, RssAsyncCompletedEventArgs e);
		//// <summary>Fired when AddNamespace completes.</summary>
		public delegate void OnAddNamespaceCompletedHandler(object sender, RssAsyncCompletedEventArgs e);

		/// <summary>Fired immediately after a connection completes (or fails).</summary>
		public delegate void OnConnectedHandler(object sender, RssConnectedEventArgs e);

		/// <summary>Fired to indicate changes in connection state.</summary>
		public delegate void OnConnectionStatusHandler(object sender, RssConnectionStatusEventArgs e);

		/// <summary>Fired when a connection is closed.</summary>
		public delegate void OnDisconnectedHandler(object sender, RssDisconnectedEventArgs e);

		/// <summary>Fired when a document finishes transferring.</summary>
		public delegate void OnEndTransferHandler(object sender, RssEndTransferEventArgs e);

		/// <summary>Information about errors during data delivery.</summary>
		public delegate void OnErrorHandler(object sender, RssErrorEventArgs e);
		//// <summary>Fired when GetFeed completes.</summary>
		public delegate void OnGetFeedCompletedHandler(object sender, RssAsyncCompletedEventArgs e);
		//// <summary>Fired when GetProperty completes.</summary>
		public delegate void OnGetPropertyCompletedHandler(object sender, RssAsyncCompletedEventArgs e);
		//// <summary>Fired when GetURL completes.</summary>
		public delegate void OnGetURLCompletedHandler(object sender, RssAsyncCompletedEventArgs e);

		/// <summary>Fired every time a header line comes in.</summary>
		public delegate void OnHeaderHandler(object sender, RssHeaderEventArgs e);

		/// <summary>Fires once for each log message.</summary>
		public delegate void OnLogHandler(object sender, RssLogEventArgs e);
		//// <summary>Fired when OPMLAttr completes.</summary>
		public delegate void OnOPMLAttrCompletedHandler(object sender, RssAsyncCompletedEventArgs e);

		/// <summary>Fired for each value in the Header section of the current OPML document.</summary>
		public delegate void OnOPMLHeaderHandler(object sender, RssOPMLHeaderEventArgs e);

		/// <summary>Fired for each outline in the current OPML document.</summary>
		public delegate void OnOPMLOutlineHandler(object sender, RssOPMLOutlineEventArgs e);
		//// <summary>Fired when Put completes.</summary>
		public delegate void OnPutCompletedHandler(object sender, RssAsyncCompletedEventArgs e);
		//// <summary>Fired when ReadFile completes.</summary>
		public delegate void OnReadFileCompletedHandler(object sender, RssAsyncCompletedEventArgs e);
		//// <summary>Fired when ReadOPML completes.</summary>
		public delegate void OnReadOPMLCompletedHandler(object sender, RssAsyncCompletedEventArgs e);

		/// <summary>Fired when a redirection is received from the server.</summary>
		public delegate void OnRedirectHandler(object sender, RssRedirectEventArgs e);

		/// <summary>Fired after the server presents its certificate to the client.</summary>
		public delegate void OnSSLServerAuthenticationHandler(object sender, RssSSLServerAuthenticationEventArgs e);

		/// <summary>Shows the progress of the secure connection.</summary>
		public delegate void OnSSLStatusHandler(object sender, RssSSLStatusEventArgs e);

		/// <summary>Fired for every cookie set by the server.</summary>
		public delegate void OnSetCookieHandler(object sender, RssSetCookieEventArgs e);
		//// <summary>Fired when SetProperty completes.</summary>
		public delegate void OnSetPropertyCompletedHandler(object sender, RssAsyncCompletedEventArgs e);

		/// <summary>Fired when a document starts transferring (after the headers).</summary>
		public delegate void OnStartTransferHandler(object sender, RssStartTransferEventArgs e);

		/// <summary>Fired when the HTTP status line is received from the server.</summary>
		public delegate void OnStatusHandler(object sender, RssStatusEventArgs e);

		/// <summary>Fired while a document transfers (delivers document).</summary>
		public delegate void OnTransferHandler(object sender, RssTransferEventArgs e);
		//// <summary>Fired when WriteFile completes.</summary>
		public delegate void OnWriteFileCompletedHandler(object sender, RssAsyncCompletedEventArgs e);
		#endregion
		
		#region Shared
		private static bool IsAndroid;
		static Rss() {
		}
		#endregion Shared
		#region UI
		private static System.Reflection.Assembly UIAssembly;
		#endregion UI
	}
}
