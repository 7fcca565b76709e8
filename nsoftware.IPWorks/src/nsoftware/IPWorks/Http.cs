/*
 * Wraps an internal HTTP request client as a designer-visible component that gets and sets request
 * settings, sends GET, HEAD, POST, PUT and DELETE requests, and reports progress through events.
 * Each property and action method forwards to the private obj client and rethrows its
 * MailException as the component's public HTTP exception type. The inner client is built with a
 * reference to this component and calls back into the Fire methods. Each Fire method builds an
 * event-args object stamped with the client's charset, invokes subscribers, and routes any handler
 * exception back to the client through SetEventError. Action methods run a runtime-key check the
 * first time they are called on an instance. The Async variants run the same blocking call on the
 * thread pool, allow one at a time, and report the result through a matching Completed event.
 */
using System;
using System.ComponentModel;

using Asn1Codec;
using Support;

namespace nsoftware.IPWorks {
	/// <summary>
	///   The HTTP client supports URL-based GET, HEAD, POST, PUT and DELETE operations.
	/// </summary>
	public class Http : System.ComponentModel.Component, Asn1Codec.IHttpStreamEvents, Asn1Codec.ISslEvents {
		/// <summary>
		/// Inner request client that does all the work. Every property and method below delegates
		/// to it. It is constructed with this component so it can raise the Fire methods, and with
		/// syncObj.
		/// </summary>
		private HttpRequestClient2 obj;		
		/// <summary>
		/// Lock object handed to the inner client at construction. The SyncRoot property does not
		/// read this field; it goes through obj.GetSyncRoot and obj.SetSyncRoot instead.
		/// </summary>
		private Object syncObj;		
		/// <summary>
		/// Runtime key supplied to the string constructor or to the RuntimeLicense setter. It is
		/// read by DoLicenseCheck and by Config("LicenseInfo").
		/// </summary>
		private string rtk;		
		/// <summary>
		/// Once true, action methods skip DoLicenseCheck. It becomes true after the first check
		/// whether or not that check threw a LicenseException, so the check runs at most once per
		/// instance unless a different exception escapes it.
		/// </summary>
		private bool rtk_pass;		
		
		/// <summary>Creates a new instance of Http.</summary>
		public Http() : this("") {}
		/// <summary>
		/// Chains to the string constructor with an empty key, so no check happens during
		/// construction; the context object is stored only after that constructor finishes.
		/// </summary>
		public Http(object context) : this("") {this.uiContext = context;}

		/// <summary>
		/// Name of the Async method now running, or empty when none is. It is set before the task
		/// starts and cleared in the task's finally block, and it is how a second overlapping Async
		/// call is detected.
		/// </summary>
		private string asyncMethodName = "";

		/// <summary>Creates a new instance of Http.</summary>
		public Http(String rtk) {
			// Pushes starting values into the inner client. A MailException from any setter is
			// swallowed, so construction does not fail here, and the settings after the failing
			// one keep whatever the client had before.
			try {
				syncObj = new Object();
				obj = new HttpRequestClient2(this, syncObj);
				obj.SetAcceptTypes("");
				obj.SetAllowCompression(true);
				obj.SetAuthorization("");
				obj.SetAuthScheme(0);
				obj.SetFollowRedirects(0);
				obj.SetFilePath("");
				obj.SetPassword("");
				obj.SetRangeBytes("");
				// Sixty matches the DefaultValue(60) declared on the Timeout property, so designer
				// serialization treats a fresh instance as unchanged.
				obj.SetTimeoutCount(60);
				obj.SetTransferredDataLimit(0);
				obj.SetUrl("");
				obj.SetUsername("");
			}
			catch (MailException _e) {
			}

			// A null or empty key skips the check here and leaves rtk_pass false, which defers the
			// check to the first action method called.
			if (rtk != null && rtk.Length > 0) {
				this.rtk = rtk;
				DoLicenseCheck();
				rtk_pass = true;
			}
		}

		/// <summary>
		/// Releases the inner client, which owns the connection state for this component.
		/// </summary>
		private void MyDispose() {
			this.obj.Dispose();
		}
		
		/// <summary>
		/// The finally block makes sure the base Component disposal still runs even if disposing
		/// the inner client throws.
		/// </summary>
		protected override void Dispose(bool disposing) {
			try {
				MyDispose();
			} finally {
				base.Dispose(disposing);
			}
		}

		/// <summary>
		/// Runs the license manager check for this type with the current key. Only a
		/// LicenseException is caught: its message goes to ShowTrialDialog and rtk_pass is set. Any
		/// other exception type propagates to the calling method, which then never reaches its own
		/// rtk_pass assignment.
		/// </summary>
		private void DoLicenseCheck() {
			try {
				LicenseManager.CheckLicense(18, typeof(Http), rtk);
			} catch (LicenseException ex) {
				string title = "IPWorks 2020 (Http)";
				string msg = ex.Message;
				ShowTrialDialog(msg, title);
				rtk_pass = true;
			}
		}

		private static bool IsAndroid = false;
		private static System.Reflection.Assembly UIAssembly;
		/// <summary>
		/// Holds the object passed to the Http(object) constructor; the shown code only stores it.
		/// </summary>
		private object uiContext;
		private void ShowTrialDialog(string error, string title) {
		}

		/// <summary>Runtime license key (derived automatically from the development license).</summary>
		[DefaultValue("")]
		[Category("HTTP")]
		[Description("Runtime license key (derived automatically from the development license).")]
		public string RuntimeLicense {
			// Returns an explicitly set key at once. Otherwise it asks the license manager for one
			// and caches the result in rtk, so later reads skip the lookup. Any failure is
			// swallowed, and a null result is returned as an empty string. The ret_code output is
			// not inspected.
			get{
				if (rtk != null && rtk.Length > 0) return rtk;
				try {
					int ret_code = 0;
					rtk = LicenseManager.GetRuntimeLicense(18,typeof(Http),ref ret_code);
				} catch (Exception) { }
				return rtk != null? rtk : "";
			}
			// A null or empty value is ignored, so assigning "" does not clear the key. The value
			// "-" clears it: being one character long, it is first stored and then replaced with
			// null by the next line. After that, the getter falls back to the license manager
			// lookup again.
			set {
				if (value != null && value.Length > 0) rtk = value;
				if (value == "-") rtk = null;
			}
		}

		/// <summary>Information about the component. Click to visit the product web page.</summary>
		[DefaultValue("IPWorks 2020 - www.vendor.example")]
		[Description("Information about the component. Click to visit the product web page.")]
		public string About {
			// Returns a fixed build string, and the setter discards its value. The setter exists
			// so the designer can treat About as a read/write property.
			get { return "IPWorks 2020 [Build 8131]"; }
			set { }
		}

		/// <summary>
		///   Fired immediately after a connection completes (or fails).
		/// </summary>
		[Description("Fired immediately after a connection completes (or fails).")]
		public event OnConnectedHandler OnConnected;
		/// <exclude/>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireConnected(int statusCode, string description) {
			// Pattern shared by most Fire methods: nothing is allocated when no one has
			// subscribed. The charset comes from the inner client so that the args convert strings
			// the same way the client does. A handler exception is wrapped with code -1, reported
			// through OnError, and stored on the client through SetEventError so the client can
			// act on it after the callback returns.
			if (OnConnected != null) {
				HttpConnectedEventArgs e = new HttpConnectedEventArgs();
				e.Charset = this.obj.GetCharset();				
				e._StatusCode = statusCode;
				e._Description = description;
				try {
					OnConnected(this, e);
				} catch (Exception _ex) {
					MailException _cex = new MailException(_ex, -1, "An unhandled error occurred in the Connected event handler: " + _ex.Message);
					ReportEventError(_cex);
					obj.SetEventError(_cex);
				}
			}
		}

		/// <summary>
		///   Fired to indicate changes in connection state.
		/// </summary>
		[Description("Fired to indicate changes in connection state.")]
		public event OnConnectionStatusHandler OnConnectionStatus;
		/// <exclude/>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireConnectionStatus(string connectionEvent, int statusCode, string description) {
			// ConnectionEvent is a free-form string from the inner client, passed through
			// unchanged alongside the numeric status.
			if (OnConnectionStatus != null) {
				HttpConnectionStatusEventArgs e = new HttpConnectionStatusEventArgs();
				e.Charset = this.obj.GetCharset();				
				e._ConnectionEvent = connectionEvent;
				e._StatusCode = statusCode;
				e._Description = description;
				try {
					OnConnectionStatus(this, e);
				} catch (Exception _ex) {
					MailException _cex = new MailException(_ex, -1, "An unhandled error occurred in the ConnectionStatus event handler: " + _ex.Message);
					ReportEventError(_cex);
					obj.SetEventError(_cex);
				}
			}
		}

		/// <summary>
		///   Fired when a connection is closed.
		/// </summary>
		[Description("Fired when a connection is closed.")]
		public event OnDisconnectedHandler OnDisconnected;
		/// <exclude/>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireDisconnected(int statusCode, string description) {
			// Raised by the inner client when its connection closes. The statusCode and
			// description come straight from the client, so their meaning depends on it.
			if (OnDisconnected != null) {
				HttpDisconnectedEventArgs e = new HttpDisconnectedEventArgs();
				e.Charset = this.obj.GetCharset();				
				e._StatusCode = statusCode;
				e._Description = description;
				try {
					OnDisconnected(this, e);
				} catch (Exception _ex) {
					MailException _cex = new MailException(_ex, -1, "An unhandled error occurred in the Disconnected event handler: " + _ex.Message);
					ReportEventError(_cex);
					obj.SetEventError(_cex);
				}
			}
		}

		/// <summary>
		///   Fired when a document finishes transferring.
		/// </summary>
		[Description("Fired when a document finishes transferring.")]
		public event OnEndTransferHandler OnEndTransfer;
		/// <exclude/>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireEndTransfer(int direction) {
			// Direction is passed through as an int. FireStartTransfer and FireTransfer use the
			// same parameter, so a handler can match the start, progress and end of the same
			// stream.
			if (OnEndTransfer != null) {
				HttpEndTransferEventArgs e = new HttpEndTransferEventArgs();
				e.Charset = this.obj.GetCharset();				
				e._Direction = direction;
				try {
					OnEndTransfer(this, e);
				} catch (Exception _ex) {
					MailException _cex = new MailException(_ex, -1, "An unhandled error occurred in the EndTransfer event handler: " + _ex.Message);
					ReportEventError(_cex);
					obj.SetEventError(_cex);
				}
			}
		}

		/// <summary>
		///   Information about errors during data delivery.
		/// </summary>
		[Description("Information about errors during data delivery.")]
		public event OnErrorHandler OnError;
		/// <exclude/>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireError(int errorCode, string description) {
			// Unlike the other Fire methods, a failing Error handler is not sent to
			// ReportEventError, which would invoke OnError again. The exception is only stored on
			// the inner client.
			if (OnError != null) {
				HttpErrorEventArgs e = new HttpErrorEventArgs();
				e.Charset = this.obj.GetCharset();				
				e._ErrorCode = errorCode;
				e._Description = description;
				try {
					OnError(this, e);
				} catch (Exception _ex) {
					MailException _cex = new MailException(_ex, -1, "An unhandled error occurred in the Error event handler: " + _ex.Message);
					obj.SetEventError(_cex);
				}
			}
		}

		/// <summary>
		///   Fired every time a header line comes in.
		/// </summary>
		[Description("Fired every time a header line comes in.")]
		public event OnHeaderHandler OnHeader;
		/// <exclude/>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireHeader(string field, string value) {
			// Called once per header line with the field and value already split by the inner
			// client. Subscribers see headers in the order the client delivers them.
			if (OnHeader != null) {
				HttpHeaderEventArgs e = new HttpHeaderEventArgs();
				e.Charset = this.obj.GetCharset();				
				e._Field = field;
				e._Value = value;
				try {
					OnHeader(this, e);
				} catch (Exception _ex) {
					MailException _cex = new MailException(_ex, -1, "An unhandled error occurred in the Header event handler: " + _ex.Message);
					ReportEventError(_cex);
					obj.SetEventError(_cex);
				}
			}
		}

		/// <summary>
		///   Fires once for each log message.
		/// </summary>
		[Description("Fires once for each log message.")]
		public event OnLogHandler OnLog;
		/// <exclude/>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireLog(int logLevel, string message, string logType) {
			// Log level, message and type are forwarded without filtering; any level-based
			// filtering happens in the inner client before this call.
			if (OnLog != null) {
				HttpLogEventArgs e = new HttpLogEventArgs();
				e.Charset = this.obj.GetCharset();				
				e._LogLevel = logLevel;
				e._Message = message;
				e._LogType = logType;
				try {
					OnLog(this, e);
				} catch (Exception _ex) {
					MailException _cex = new MailException(_ex, -1, "An unhandled error occurred in the Log event handler: " + _ex.Message);
					ReportEventError(_cex);
					obj.SetEventError(_cex);
				}
			}
		}

		/// <summary>
		///   Fired when a redirection is received from the server.
		/// </summary>
		[Description("Fired when a redirection is received from the server.")]
		public event OnRedirectHandler OnRedirect;
		/// <exclude/>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireRedirect(string location, bool[] accept) {
			// accept is a one-element array used as a by-reference flag. The handler sees
			// accept[0] as e.Accept, may change it, and the value is copied back for the inner
			// client to read.
			if (OnRedirect != null) {
				HttpRedirectEventArgs e = new HttpRedirectEventArgs();
				e.Charset = this.obj.GetCharset();				
				e._Location = location;
				e._Accept = accept[0];
				try {
					OnRedirect(this, e);
				} catch (Exception _ex) {
					MailException _cex = new MailException(_ex, -1, "An unhandled error occurred in the Redirect event handler: " + _ex.Message);
					ReportEventError(_cex);
					obj.SetEventError(_cex);
				}
				// Runs after the try/catch, so the handler's choice is copied back even when the
				// handler threw after setting e.Accept.
				accept[0] = e._Accept;
			}
		}

		/// <summary>
		///   Fired for every cookie set by the server.
		/// </summary>
		[Description("Fired for every cookie set by the server.")]
		public event OnSetCookieHandler OnSetCookie;
		/// <exclude/>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireSetCookie(string name, string value, string expires, string domain, string path, bool secure) {
			if (OnSetCookie != null) {
				HttpSetCookieEventArgs e = new HttpSetCookieEventArgs();
				e.Charset = this.obj.GetCharset();				
				e._Name = name;
				e._Value = value;
				e._Expires = expires;
				e._Domain = domain;
				e._Path = path;
				e._Secure = secure;
				try {
					OnSetCookie(this, e);
				} catch (Exception _ex) {
					MailException _cex = new MailException(_ex, -1, "An unhandled error occurred in the SetCookie event handler: " + _ex.Message);
					ReportEventError(_cex);
					obj.SetEventError(_cex);
				}
			}
		}

		/// <summary>
		///   Fired after the server presents its certificate to the client.
		/// </summary>
		[Description("Fired after the server presents its certificate to the client.")]
		public event OnSSLServerAuthenticationHandler OnSSLServerAuthentication;
		/// <exclude/>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireSSLServerAuthentication(byte[] certEncoded, string certSubject, string certIssuer, string status, bool[] accept) {
			// The same one-element accept array carries the decision back to the inner client. It
			// is initialised from the client's own verdict, so a handler that does nothing leaves
			// that verdict in place. If there are no subscribers, accept[0] is left untouched.
			if (OnSSLServerAuthentication != null) {
				HttpSSLServerAuthenticationEventArgs e = new HttpSSLServerAuthenticationEventArgs();
				e.Charset = this.obj.GetCharset();				
				e._CertEncodedB = certEncoded;
				e._CertSubject = certSubject;
				e._CertIssuer = certIssuer;
				e._Status = status;
				e._Accept = accept[0];
				try {
					OnSSLServerAuthentication(this, e);
				} catch (Exception _ex) {
					MailException _cex = new MailException(_ex, -1, "An unhandled error occurred in the SSLServerAuthentication event handler: " + _ex.Message);
					ReportEventError(_cex);
					obj.SetEventError(_cex);
				}
				// Copied back even if the handler threw, so a partial decision made before the
				// exception still reaches the inner client.
				accept[0] = e._Accept;
			}
		}

		/// <summary>
		///   Shows the progress of the secure connection.
		/// </summary>
		[Description("Shows the progress of the secure connection.")]
		public event OnSSLStatusHandler OnSSLStatus;
		/// <exclude/>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireSSLStatus(string message) {
			// Forwards SSL progress text with no code or status, so subscribers get only the
			// message string.
			if (OnSSLStatus != null) {
				HttpSSLStatusEventArgs e = new HttpSSLStatusEventArgs();
				e.Charset = this.obj.GetCharset();				
				e._Message = message;
				try {
					OnSSLStatus(this, e);
				} catch (Exception _ex) {
					MailException _cex = new MailException(_ex, -1, "An unhandled error occurred in the SSLStatus event handler: " + _ex.Message);
					ReportEventError(_cex);
					obj.SetEventError(_cex);
				}
			}
		}

		/// <summary>
		///   Fired when a document starts transferring (after the headers).
		/// </summary>
		[Description("Fired when a document starts transferring (after the headers).")]
		public event OnStartTransferHandler OnStartTransfer;
		/// <exclude/>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireStartTransfer(int direction) {
			// Raised when a document starts transferring. The direction value is what lets a
			// handler tell an upload from a download in the later Transfer and EndTransfer events.
			if (OnStartTransfer != null) {
				HttpStartTransferEventArgs e = new HttpStartTransferEventArgs();
				e.Charset = this.obj.GetCharset();				
				e._Direction = direction;
				try {
					OnStartTransfer(this, e);
				} catch (Exception _ex) {
					MailException _cex = new MailException(_ex, -1, "An unhandled error occurred in the StartTransfer event handler: " + _ex.Message);
					ReportEventError(_cex);
					obj.SetEventError(_cex);
				}
			}
		}

		/// <summary>
		///   Fired when the HTTP status line is received from the server.
		/// </summary>
		[Description("Fired when the HTTP status line is received from the server.")]
		public event OnStatusHandler OnStatus;
		/// <exclude/>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireStatus(string HTTPVersion, int statusCode, string description) {
			// The version, code and description of the status line are passed separately. The
			// whole line remains readable afterwards through StatusLine.
			if (OnStatus != null) {
				HttpStatusEventArgs e = new HttpStatusEventArgs();
				e.Charset = this.obj.GetCharset();				
				e._HTTPVersion = HTTPVersion;
				e._StatusCode = statusCode;
				e._Description = description;
				try {
					OnStatus(this, e);
				} catch (Exception _ex) {
					MailException _cex = new MailException(_ex, -1, "An unhandled error occurred in the Status event handler: " + _ex.Message);
					ReportEventError(_cex);
					obj.SetEventError(_cex);
				}
			}
		}

		/// <summary>
		///   Fired while a document transfers (delivers document).
		/// </summary>
		[Description("Fired while a document transfers (delivers document).")]
		public event OnTransferHandler OnTransfer;
		/// <exclude/>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireTransfer(int direction, long bytesTransferred, int percentDone, byte[] text) {
			// The text bytes are placed on the args as the array received, with no copy made here.
			// bytesTransferred is a long, so counts above the int range are carried as they come.
			if (OnTransfer != null) {
				HttpTransferEventArgs e = new HttpTransferEventArgs();
				e.Charset = this.obj.GetCharset();				
				e._Direction = direction;
				e._BytesTransferred = bytesTransferred;
				e._PercentDone = percentDone;
				e._TextB = text;
				try {
					OnTransfer(this, e);
				} catch (Exception _ex) {
					MailException _cex = new MailException(_ex, -1, "An unhandled error occurred in the Transfer event handler: " + _ex.Message);
					ReportEventError(_cex);
					obj.SetEventError(_cex);
				}
			}
		}

		/// <summary>
		/// Turns a handler failure into an Error event with the exception's code and description.
		/// It does nothing when OnError has no subscribers. Unlike the Fire methods, it does not
		/// set Charset on the args it builds.
		/// </summary>
		private void ReportEventError(MailException ce) {
			if (OnError == null) return;
			HttpErrorEventArgs oneev = new HttpErrorEventArgs();
			oneev._ErrorCode = ce.ErrorCode();
			oneev._Description = ce.GetDescription();
			OnError(this, oneev);
		}
		
		/// <summary>
		/// All five Completed delegates share HttpAsyncCompletedEventArgs. Only the event they are
		/// attached to tells which operation finished.
		/// </summary>
		public delegate void OnConnectedHandler(object sender, HttpConnectedEventArgs e);
		public delegate void OnConnectionStatusHandler(object sender, HttpConnectionStatusEventArgs e);
		public delegate void OnDeleteCompletedHandler(object sender, HttpAsyncCompletedEventArgs e);
		public delegate void OnDisconnectedHandler(object sender, HttpDisconnectedEventArgs e);
		public delegate void OnEndTransferHandler(object sender, HttpEndTransferEventArgs e);
		public delegate void OnErrorHandler(object sender, HttpErrorEventArgs e);
		public delegate void OnGetCompletedHandler(object sender, HttpAsyncCompletedEventArgs e);
		public delegate void OnHeadCompletedHandler(object sender, HttpAsyncCompletedEventArgs e);
		public delegate void OnHeaderHandler(object sender, HttpHeaderEventArgs e);
		public delegate void OnLogHandler(object sender, HttpLogEventArgs e);
		public delegate void OnPostCompletedHandler(object sender, HttpAsyncCompletedEventArgs e);
		public delegate void OnPutCompletedHandler(object sender, HttpAsyncCompletedEventArgs e);
		public delegate void OnRedirectHandler(object sender, HttpRedirectEventArgs e);
		public delegate void OnSSLServerAuthenticationHandler(object sender, HttpSSLServerAuthenticationEventArgs e);
		public delegate void OnSSLStatusHandler(object sender, HttpSSLStatusEventArgs e);
		public delegate void OnSetCookieHandler(object sender, HttpSetCookieEventArgs e);
		public delegate void OnStartTransferHandler(object sender, HttpStartTransferEventArgs e);
		public delegate void OnStatusHandler(object sender, HttpStatusEventArgs e);
		public delegate void OnTransferHandler(object sender, HttpTransferEventArgs e);

		/// <summary>
		/// Raised at the end of the matching Async method, on the thread-pool thread that ran the
		/// request and not on the caller's thread. Unlike the Fire methods, the invocation is not
		/// wrapped in a try/catch.
		/// </summary>
		public event OnDeleteCompletedHandler DeleteCompleted;
		public event OnGetCompletedHandler GetCompleted;
		public event OnHeadCompletedHandler HeadCompleted;
		public event OnPostCompletedHandler PostCompleted;
		public event OnPutCompletedHandler PutCompleted;

		/// <summary> Gets or sets an object that can be used to synchronize access to this component. </summary>
		[Description("Gets or sets an object that can be used to synchronize access to this component.")]
		public object SyncRoot {
			// Reads and writes the inner client's sync root, not the syncObj field. Replacing it
			// after construction changes only what the client reports.
			get {return obj.GetSyncRoot();}	
			set {obj.SetSyncRoot(value);}
		}
		/// <summary> A list of acceptable MIME types for the request. </summary>
		[DefaultValue("")]
		[Category("HTTP")]
		[Description("A list of acceptable MIME types for the request.")]
		public string Accept {
			// Every property below follows this shape: only MailException is translated into the
			// public exception type, and any other exception from the inner client passes through
			// unchanged.
			get {
				try {
					return this.obj.GetAcceptTypes();
				}
				catch(MailException _e) {					throw new IPWorksHttpException(_e);
				}
			}
			set {
				try {
					this.obj.SetAcceptTypes(value);
				}
				catch(MailException _e) {					throw new IPWorksHttpException(_e);
				}
			}
		}
		
		/// <summary> Enables HTTP compression for receiving data. </summary>
		[DefaultValue(true)]
		[Category("HTTP")]
		[Description("Enables HTTP compression for receiving data.")]
		public bool AllowHTTPCompression {
			get {
				try {
					return this.obj.GetAllowCompression();
				}
				catch(MailException _e) {					throw new IPWorksHttpException(_e);
				}
			}
			set {
				try {
					this.obj.SetAllowCompression(value);
				}
				catch(MailException _e) {					throw new IPWorksHttpException(_e);
				}
			}
		}
		
		/// <summary> A file to append to PostData if the POST or PUT methods are used. </summary>
		[DefaultValue("")]
		[Category("HTTP")]
		[Description("A file to append to PostData if the POST or PUT methods are used.")]
		public string AttachedFile {
			get {
				try {
					// AttachedFile maps to the client's FileName pair, which is distinct from the
					// FilePath pair that LocalFile uses, so the upload file and the download file
					// are held separately.
					return this.obj.GetFileName();
				}
				catch(MailException _e) {					throw new IPWorksHttpException(_e);
				}
			}
			set {
				try {
					this.obj.SetFileName(value);
				}
				catch(MailException _e) {					throw new IPWorksHttpException(_e);
				}
			}
		}
		
		/// <summary> The Authorization string to be sent to the server. </summary>
		[DefaultValue("")]
		[Category("HTTP")]
		[Description("The Authorization string to be sent to the server.")]
		public string Authorization {
			get {
				try {
					return this.obj.GetAuthorization();
				}
				catch(MailException _e) {					throw new IPWorksHttpException(_e);
				}
			}
			set {
				try {
					this.obj.SetAuthorization(value);
				}
				catch(MailException _e) {					throw new IPWorksHttpException(_e);
				}
			}
		}
		
		/// <summary> The authentication scheme to use when server authorization is required. </summary>
		[DefaultValue(HttpAuthSchemes.authBasic)]
		[Category("HTTP")]
		[Description("The authentication scheme to use when server authorization is required.")]
		public HttpAuthSchemes AuthScheme {
			get {
				try {
					// The client's int is cast straight to the enum, with no range check here. A
					// value outside the declared members comes back as an unnamed enum value.
					return (HttpAuthSchemes) this.obj.GetAuthScheme();
				}
				catch(MailException _e) {					throw new IPWorksHttpException(_e);
				}
			}
			set {
				try {
					this.obj.SetAuthScheme((int) value);
				}
				catch(MailException _e) {					throw new IPWorksHttpException(_e);
				}
			}
		}
		
		/// <summary> Shows whether the component is connected. </summary>
		[DefaultValue(false)]
		[Category("HTTP")]
		[Description("Shows whether the component is connected.")]
		public bool Connected {
			get {
				try {
					// Reads IsConnected2 but writes through ConnectInternal, so setting the
					// property asks the client to change state rather than storing a flag.
					return this.obj.IsConnected2();
				}
				catch(MailException _e) {					throw new IPWorksHttpException(_e);
				}
			}
			set {
				try {
					this.obj.ConnectInternal(value);
				}
				catch(MailException _e) {					throw new IPWorksHttpException(_e);
				}
			}
		}
		
		/// <summary> Content type for posts and puts. </summary>
		[DefaultValue("")]
		[Category("HTTP")]
		[Description("Content type for posts and puts.")]
		public string ContentType {
			get {
				try {
					return this.obj.GetContentType();
				}
				catch(MailException _e) {					throw new IPWorksHttpException(_e);
				}
			}
			set {
				try {
					this.obj.SetContentType(value);
				}
				catch(MailException _e) {					throw new IPWorksHttpException(_e);
				}
			}
		}
		
		/// <summary> Collection of cookies. </summary>
		[Category("HTTP")]
		[Description("Collection of cookies.")]
		public HTTPCookieList Cookies {
			get {
				try {
					// Each read builds a fresh wrapper over the client's cookie data. Two reads
					// therefore give two different wrapper objects.
					return new HTTPCookieList(this.obj.GetCookies(), false);
				}
				catch(MailException _e) {					throw new IPWorksHttpException(_e);
				}
			}
		}
		
		/// <summary> A set of properties related to firewall access. </summary>
		[Category("HTTP")]
		[Description("A set of properties related to firewall access.")]
		public Firewall Firewall {
			get {
				// A null from the client becomes a null property. Otherwise a new wrapper is built
				// on each read. The setter unwraps the given object, and assigning null passes
				// null through.
				try { FirewallSettings _val = this.obj.GetFirewall();
					return (_val == null) ? null : new Firewall(_val);
				}
				catch(MailException _e) {					throw new IPWorksHttpException(_e);
				}
			}
			set {
				try {
					this.obj.SetFirewall(value != null ? value.Unwrap() : null);
				}
				catch(MailException _e) {					throw new IPWorksHttpException(_e);
				}
			}
		}
		/// <exclude/>
		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeFirewall() { return Firewall != null; }

		/// <summary> Determines what happens when the server issues a redirect. </summary>
		[DefaultValue(HttpFollowRedirects.frNever)]
		[Category("HTTP")]
		[Description("Determines what happens when the server issues a redirect.")]
		public HttpFollowRedirects FollowRedirects {
			get {
				try {
					return (HttpFollowRedirects) this.obj.GetFollowRedirects();
				}
				catch(MailException _e) {					throw new IPWorksHttpException(_e);
				}
			}
			set {
				try {
					// The enum is cast to int for the client, so any integer-backed value,
					// including one outside the named members, is passed along unchanged.
					this.obj.SetFollowRedirects((int) value);
				}
				catch(MailException _e) {					throw new IPWorksHttpException(_e);
				}
			}
		}
		
		/// <summary> The email address of the HTTP agent (optional). </summary>
		[DefaultValue("")]
		[Category("HTTP")]
		[Description("The email address of the HTTP agent (optional).")]
		public string From {
			get {
				try {
					return this.obj.GetFromHeader();
				}
				catch(MailException _e) {					throw new IPWorksHttpException(_e);
				}
			}
			set {
				try {
					this.obj.SetFromHeader(value);
				}
				catch(MailException _e) {					throw new IPWorksHttpException(_e);
				}
			}
		}
		
		/// <summary> The HTTP method used for the request. </summary>
		[DefaultValue("")]
		[Category("HTTP")]
		[Description("The HTTP method used for the request.")]
		public string HTTPMethod {
			get {
				try {
					// The request method is held as a free string, not an enum. This wrapper does
					// not validate it.
					return this.obj.GetHttpMethod();
				}
				catch(MailException _e) {					throw new IPWorksHttpException(_e);
				}
			}
			set {
				try {
					this.obj.SetHttpMethod(value);
				}
				catch(MailException _e) {					throw new IPWorksHttpException(_e);
				}
			}
		}
		
		/// <summary> The HTTP Version used by the component. </summary>
		[DefaultValue("1.1")]
		[Category("HTTP")]
		[Description("The HTTP Version used by the component.")]
		public string HTTPVersion {
			get {
				try {
					return this.obj.GetHttpVersion();
				}
				catch(MailException _e) {					throw new IPWorksHttpException(_e);
				}
			}
			set {
				try {
					this.obj.SetHttpVersion(value);
				}
				catch(MailException _e) {					throw new IPWorksHttpException(_e);
				}
			}
		}
		
		/// <summary> The current status of the component. </summary>
		[DefaultValue(true)]
		[Category("HTTP")]
		[Description("The current status of the component.")]
		public bool Idle {
			get {
				try {
					// Read-only. It reports the client's IsIdle and gives no way to force the
					// state.
					return this.obj.IsIdle();
				}
				catch(MailException _e) {					throw new IPWorksHttpException(_e);
				}
			}
		}
		
		/// <summary> A date determining the maximum age of the desired document. </summary>
		[DefaultValue("")]
		[Category("HTTP")]
		[Description("A date determining the maximum age of the desired document.")]
		public string IfModifiedSince {
			get {
				try {
					return this.obj.GetIfModifiedSince();
				}
				catch(MailException _e) {					throw new IPWorksHttpException(_e);
				}
			}
			set {
				try {
					this.obj.SetIfModifiedSince(value);
				}
				catch(MailException _e) {					throw new IPWorksHttpException(_e);
				}
			}
		}
		
		/// <summary> The path to a local file for downloading.  If the file exists, it is overwritten. </summary>
		[DefaultValue("")]
		[Category("HTTP")]
		[Description("The path to a local file for downloading.  If the file exists, it is overwritten.")]
		public string LocalFile {
			get {
				try {
					// Download target path. The property description says an existing file is
					// overwritten; that behaviour is the client's, and nothing here checks the
					// path.
					return this.obj.GetFilePath();
				}
				catch(MailException _e) {					throw new IPWorksHttpException(_e);
				}
			}
			set {
				try {
					this.obj.SetFilePath(value);
				}
				catch(MailException _e) {					throw new IPWorksHttpException(_e);
				}
			}
		}
		
		/// <summary> The name of the local host or user-assigned IP interface through which connections are initiated or accepted. </summary>
		[DefaultValue("")]
		[Category("HTTP")]
		[Description("The name of the local host or user-assigned IP interface through which connections are initiated or accepted.")]
		public string LocalHost {
			get {
				try {
					return this.obj.GetLocalHost();
				}
				catch(MailException _e) {					throw new IPWorksHttpException(_e);
				}
			}
			set {
				try {
					this.obj.SetLocalHost(value);
				}
				catch(MailException _e) {					throw new IPWorksHttpException(_e);
				}
			}
		}
		
		/// <summary> Other headers as determined by the user (optional). </summary>
		[DefaultValue("")]
		[Category("HTTP")]
		[Description("Other headers as determined by the user (optional).")]
		public string OtherHeaders {
			get {
				try {
					return this.obj.GetOtherHeaders();
				}
				catch(MailException _e) {					throw new IPWorksHttpException(_e);
				}
			}
			set {
				try {
					this.obj.SetOtherHeaders(value);
				}
				catch(MailException _e) {					throw new IPWorksHttpException(_e);
				}
			}
		}
		
		/// <summary> Collection of headers returned from the last request. </summary>
		[Category("HTTP")]
		[Description("Collection of headers returned from the last request.")]
		public HeaderList ParsedHeaders {
			get {
				try {
					// Like Cookies, each read wraps the client's response headers in a new list,
					// constructed here with the flag set to true.
					return new HeaderList(this.obj.GetResponseHeaders(), true);
				}
				catch(MailException _e) {					throw new IPWorksHttpException(_e);
				}
			}
		}
		
		/// <summary> A password if authentication is to be used. </summary>
		[DefaultValue("")]
		[Category("HTTP")]
		[Description("A password if authentication is to be used.")]
		public string Password {
			get {
				try {
					return this.obj.GetPassword();
				}
				catch(MailException _e) {					throw new IPWorksHttpException(_e);
				}
			}
			set {
				try {
					this.obj.SetPassword(value);
				}
				catch(MailException _e) {					throw new IPWorksHttpException(_e);
				}
			}
		}

		/// <summary> The data to post with the URL if the POST method is used. </summary>
		[Category("HTTP")]
		[Description("The data to post with the URL if the POST method is used.")]
		public byte[] PostDataB {
			get {
				try {
					return this.obj.GetPostData();
				}
				catch(MailException _e) {					throw new IPWorksHttpException(_e);
				}
			}
			set {
				try {
					// The array is cloned before it is stored, so changing the caller's array
					// afterwards does not alter the data to be posted. The getter hands back
					// whatever the client returns, with no clone made here.
					this.obj.SetPostData(value != null ? (byte[])value.Clone() : null);
				}
				catch(MailException _e) {					throw new IPWorksHttpException(_e);
				}
			}
		}
		
		/// <summary>The data to post with the URL if the POST method is used.</summary>
		/// <remarks>String property that works in conjunction with PostDataB, converted using the prevailing Charset.</remarks>
		[Description("The data to post with the URL if the POST method is used.")]
		[Category("HTTP")]
		[DefaultValue("")]
		public string PostData {
			get {
				try {
					// Decodes the stored bytes with the client's current charset on every read. If
					// the charset changes between a set and a get, the same bytes are read back
					// under the new encoding.
					return TextCodec.GetString(this.obj.GetPostData(), this.obj.GetCharset());
				}
				catch(MailException _e) {					throw new IPWorksHttpException(_e);
				}
			}
			set {
				try {
					// Encodes with the charset in effect at the moment of the assignment. Both
					// this string property and PostDataB write the same client buffer, so the last
					// one set wins.
					this.obj.SetPostData(TextCodec.GetBytes(value, this.obj.GetCharset()));
				}
				catch(MailException _e) {					throw new IPWorksHttpException(_e);
				}
			}
		}
		
		/// <summary>
		/// Stores only part of a caller's buffer by passing the result of CodecUtilities.SliceBytes
		/// to the client. Any bounds checking on offset and length is left to that helper.
		/// </summary>
		public void SetPostData(byte[] value, int offset, int length) {
			try {
				this.obj.SetPostData(CodecUtilities.SliceBytes(value, offset, length));
			}
			catch(MailException _e) {				throw new IPWorksHttpException(_e);
			}
		}
	
		/// <summary> A browser/server specific header line (optional). </summary>
		[DefaultValue("")]
		[Category("HTTP")]
		[Description("A browser/server specific header line (optional).")]
		public string Pragma {
			get {
				try {
					return this.obj.GetPragma();
				}
				catch(MailException _e) {					throw new IPWorksHttpException(_e);
				}
			}
			set {
				try {
					this.obj.SetPragma(value);
				}
				catch(MailException _e) {					throw new IPWorksHttpException(_e);
				}
			}
		}
		
		/// <summary> A set of properties related to proxy access. </summary>
		[Category("HTTP")]
		[Description("A set of properties related to proxy access.")]
		public Proxy Proxy {
			get {
				try { ProxyConfiguration _val = this.obj.GetProxySettings();
					// Proxy follows the same wrap/unwrap rule as Firewall: null maps to null in
					// both directions, and each read builds a new wrapper.
					return (_val == null) ? null : new Proxy(_val);
				}
				catch(MailException _e) {					throw new IPWorksHttpException(_e);
				}
			}
			set {
				try {
					this.obj.SetProxySettings(value != null ? value.Unwrap() : null);
				}
				catch(MailException _e) {					throw new IPWorksHttpException(_e);
				}
			}
		}
		/// <exclude/>
		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeProxy() { return Proxy != null; }

		/// <summary> The byte-range to be sent to the server. </summary>
		[DefaultValue("")]
		[Category("HTTP")]
		[Description("The byte-range to be sent to the server.")]
		public string Range {
			get {
				try {
					return this.obj.GetRangeBytes();
				}
				catch(MailException _e) {					throw new IPWorksHttpException(_e);
				}
			}
			set {
				try {
					this.obj.SetRangeBytes(value);
				}
				catch(MailException _e) {					throw new IPWorksHttpException(_e);
				}
			}
		}
		
		/// <summary> Referer URL/document (optional). </summary>
		[DefaultValue("")]
		[Category("HTTP")]
		[Description("Referer URL/document (optional).")]
		public string Referer {
			get {
				try {
					return this.obj.GetReferer();
				}
				catch(MailException _e) {					throw new IPWorksHttpException(_e);
				}
			}
			set {
				try {
					this.obj.SetReferer(value);
				}
				catch(MailException _e) {					throw new IPWorksHttpException(_e);
				}
			}
		}
		
		/// <summary> Instructs the component to unconditionally accept the server certificate that matches the supplied certificate. </summary>
		[Category("HTTP")]
		[Description("Instructs the component to unconditionally accept the server certificate that matches the supplied certificate.")]
		public Certificate SSLAcceptServerCert {
			get {
				// Backed by the client's SslCertificate pair. This is the certificate accepted
				// without validation, separate from the SSLCert property that follows.
				try { Certificate2 _val = this.obj.GetSslCertificate();
					return (_val == null) ? null : new Certificate(_val);
				}
				catch(MailException _e) {					throw new IPWorksHttpException(_e);
				}
			}
			set {
				try {
					this.obj.SetSslCertificate(value != null ? value.Unwrap() : null);
				}
				catch(MailException _e) {					throw new IPWorksHttpException(_e);
				}
			}
		}
		/// <exclude/>
		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeSSLAcceptServerCert() { return SSLAcceptServerCert != null; }

		/// <summary> The certificate to be used during SSL negotiation. </summary>
		[Category("HTTP")]
		[Description("The certificate to be used during SSL negotiation.")]
		public Certificate SSLCert {
			get {
				// SSLCert is backed by the client's GetState/SetState pair, not by the
				// SslCertificate pair used just above.
				try { Certificate2 _val = this.obj.GetState();
					return (_val == null) ? null : new Certificate(_val);
				}
				catch(MailException _e) {					throw new IPWorksHttpException(_e);
				}
			}
			set {
				try {
					this.obj.SetState(value != null ? value.Unwrap() : null);
				}
				catch(MailException _e) {					throw new IPWorksHttpException(_e);
				}
			}
		}
		/// <exclude/>
		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeSSLCert() { return SSLCert != null; }

		/// <summary> The server certificate for the last established connection. </summary>
		[Category("HTTP")]
		[Description("The server certificate for the last established connection.")]
		public Certificate SSLServerCert {
			get {
				// Read-only view of the certificate presented in the last connection. A null from
				// the client maps to null.
				try { Certificate2 _val = this.obj.GetServerCertificate();
					return (_val == null) ? null : new Certificate(_val);
				}
				catch(MailException _e) {					throw new IPWorksHttpException(_e);
				}
			}
		}
		/// <exclude/>
		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeSSLServerCert() { return false; }

		/// <summary> The first line of the last server response. </summary>
		[DefaultValue("")]
		[Category("HTTP")]
		[Description("The first line of the last server response.")]
		public string StatusLine {
			get {
				try {
					// Holds the first line of the last response. FireStatus delivers the same
					// information split into fields.
					return this.obj.GetStatusLine();
				}
				catch(MailException _e) {					throw new IPWorksHttpException(_e);
				}
			}
		}
		
		/// <summary> A timeout for the component. </summary>
		[DefaultValue(60)]
		[Category("HTTP")]
		[Description("A timeout for the component.")]
		public int Timeout {
			get {
				try {
					return this.obj.GetTimeoutCount();
				}
				catch(MailException _e) {					throw new IPWorksHttpException(_e);
				}
			}
			set {
				try {
					// The value is passed to the client's timeout counter unchanged. No range
					// check is done here, so zero or negative values reach the client as given.
					this.obj.SetTimeoutCount(value);
				}
				catch(MailException _e) {					throw new IPWorksHttpException(_e);
				}
			}
		}

		/// <summary> The contents of the last response from the server. </summary>
		[Category("HTTP")]
		[Description("The contents of the last response from the server.")]
		public byte[] TransferredDataB {
			get {
				try {
					// Returns the client's stored response body array. The string TransferredData
					// property decodes the same array.
					return this.obj.GetTransferredData();
				}
				catch(MailException _e) {					throw new IPWorksHttpException(_e);
				}
			}
		}
		
		/// <summary>The contents of the last response from the server.</summary>
		/// <remarks>String property that works in conjunction with TransferredDataB, converted using the prevailing Charset.</remarks>
		[Description("The contents of the last response from the server.")]
		[Category("HTTP")]
		[DefaultValue("")]
		public string TransferredData {
			get {
				try {
					// Decoded with the client's current charset on each read, so a charset change
					// after the transfer changes the resulting text.
					return TextCodec.GetString(this.obj.GetTransferredData(), this.obj.GetCharset());
				}
				catch(MailException _e) {					throw new IPWorksHttpException(_e);
				}
			}
		}
		
		/// <summary> The maximum of data to be transferred. </summary>
		[DefaultValue(0L)]
		[Category("HTTP")]
		[Description("The maximum of data to be transferred.")]
		public long TransferredDataLimit {
			get {
				try {
					return this.obj.GetTransferredDataLimit();
				}
				catch(MailException _e) {					throw new IPWorksHttpException(_e);
				}
			}
			set {
				try {
					// Passed through as a long. The constructor sets it to zero, matching the
					// DefaultValue(0L) attribute.
					this.obj.SetTransferredDataLimit(value);
				}
				catch(MailException _e) {					throw new IPWorksHttpException(_e);
				}
			}
		}
		
		/// <summary> The full set of headers as received from the server. </summary>
		[DefaultValue("")]
		[Category("HTTP")]
		[Description("The full set of headers as received from the server.")]
		public string TransferredHeaders {
			get {
				try {
					// Raw header text as the client received it, as opposed to the parsed list
					// that ParsedHeaders returns.
					return this.obj.GetTransferredHeaders();
				}
				catch(MailException _e) {					throw new IPWorksHttpException(_e);
				}
			}
		}
		
		/// <summary> The URL to fetch. </summary>
		[DefaultValue("")]
		[Category("HTTP")]
		[Description("The URL to fetch.")]
		public string URL {
			get {
				try {
					// The getter reads GetRequestUrl while the setter calls SetUrl. The URLPath,
					// URLPort, URLScheme and URLServer properties reach the same request through
					// their own client pairs.
					return this.obj.GetRequestUrl();
				}
				catch(MailException _e) {					throw new IPWorksHttpException(_e);
				}
			}
			set {
				try {
					this.obj.SetUrl(value);
				}
				catch(MailException _e) {					throw new IPWorksHttpException(_e);
				}
			}
		}
		
		/// <summary> The path for the URL. </summary>
		[DefaultValue("")]
		[Category("HTTP")]
		[Description("The path for the URL.")]
		public string URLPath {
			get {
				try {
					return this.obj.GetPath();
				}
				catch(MailException _e) {					throw new IPWorksHttpException(_e);
				}
			}
			set {
				try {
					this.obj.SetPath(value);
				}
				catch(MailException _e) {					throw new IPWorksHttpException(_e);
				}
			}
		}
		
		/// <summary> The port for the URL. </summary>
		[DefaultValue(443)]
		[Category("HTTP")]
		[Description("The port for the URL.")]
		public int URLPort {
			get {
				try {
					// Backed by the client's Port3 pair. The declared default of 443 matches the
					// declared default scheme of https.
					return this.obj.GetPort3();
				}
				catch(MailException _e) {					throw new IPWorksHttpException(_e);
				}
			}
			set {
				try {
					this.obj.SetPort3(value);
				}
				catch(MailException _e) {					throw new IPWorksHttpException(_e);
				}
			}
		}
		
		/// <summary> The scheme for the URL. </summary>
		[DefaultValue("https")]
		[Category("HTTP")]
		[Description("The scheme for the URL.")]
		public string URLScheme {
			get {
				try {
					return this.obj.GetScheme();
				}
				catch(MailException _e) {					throw new IPWorksHttpException(_e);
				}
			}
			set {
				try {
					this.obj.SetScheme(value);
				}
				catch(MailException _e) {					throw new IPWorksHttpException(_e);
				}
			}
		}
		
		/// <summary> The server for the URL. </summary>
		[DefaultValue("")]
		[Category("HTTP")]
		[Description("The server for the URL.")]
		public string URLServer {
			get {
				try {
					return this.obj.GetHost();
				}
				catch(MailException _e) {					throw new IPWorksHttpException(_e);
				}
			}
			set {
				try {
					this.obj.SetHost(value);
				}
				catch(MailException _e) {					throw new IPWorksHttpException(_e);
				}
			}
		}
		
		/// <summary> A user name if authentication is to be used. </summary>
		[DefaultValue("")]
		[Category("HTTP")]
		[Description("A user name if authentication is to be used.")]
		public string User {
			get {
				try {
					return this.obj.GetUsername();
				}
				catch(MailException _e) {					throw new IPWorksHttpException(_e);
				}
			}
			set {
				try {
					this.obj.SetUsername(value);
				}
				catch(MailException _e) {					throw new IPWorksHttpException(_e);
				}
			}
		}

		/// <summary>Adds a cookie to the Cookies property.</summary>
		/// <param name="cookieName">The name of the cookie.</param>
		/// <param name="cookieValue">The value of the cookie.</param>
		public void AddCookie(string cookieName, string cookieValue) {
			// Gate shared by every action method: the check runs only while rtk_pass is false, and
			// rtk_pass is then set here too. So a constructor call with a key, or any earlier
			// action, means later calls skip it.
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			try {
				this.obj.SetCookie(cookieName, cookieValue);
			}
			catch(MailException _e) {				throw new IPWorksHttpException(_e);
			}
		}
		
		/// <summary>
		/// Four exact-match keys are answered here before the gate and without touching the client,
		/// so they work before any check has run. The == comparison is ordinal and case-sensitive;
		/// for example, "nodeid" is not matched and falls through to obj.Config. Every other string
		/// goes to the client.
		/// </summary>
		public string Config(string configurationString) {
			if (configurationString == "NodeID") return NodeIdentity.GetNodeId();
			if (configurationString == "BuildInfo") return "20.0.8131";
			if (configurationString == "MajorVersion") return "20";
			if (configurationString == "LicenseInfo") return LicenseManager.GetLicenseInfo(18,typeof(Http),rtk,"");
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			try {
				return this.obj.Config(configurationString);
			}
			catch(MailException _e) {				throw new IPWorksHttpException(_e);
			}
		}

		
		/// <summary>Performs a DELETE request to delete the file or object specified in the URL.</summary>
		/// <param name="URL">The URL of the resource to delete.</param>
		public void Delete(string URL) {
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			try {
				// The blocking form. It is not guarded by asyncMethodName, so it can run while an
				// Async call is still in progress.
				this.obj.Delete(URL);
			}
			catch(MailException _e) {				throw new IPWorksHttpException(_e);
			}
		}
		
		/// <summary>
		/// Throws InvalidOperationException if another Async method's name is still recorded.
		/// Otherwise it records its own name and runs the blocking Delete on the thread pool. A
		/// MailException is caught and reported through DeleteCompleted instead of being thrown, so
		/// the returned Task still completes normally.
		/// </summary>
		public System.Threading.Tasks.Task DeleteAsync(string URL) {
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			if (this.asyncMethodName.Length > 0)
				throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			this.asyncMethodName = "DeleteAsync";
			return System.Threading.Tasks.Task.Run(() => {
			MailException _e = null;
			try {
				this.obj.Delete(URL);
			}
			catch(MailException _e2) { _e = _e2; } finally { this.asyncMethodName = "";
			if (DeleteCompleted != null) {
				HttpAsyncCompletedEventArgs ea = new HttpAsyncCompletedEventArgs();
				// On success the args keep their default error fields. A subscriber tells success
				// from failure only by whether these were filled in.
				if (_e != null) {
				ea._ErrorCode = _e.ErrorCode();
				ea._Description = _e.GetDescription();
				}
				DeleteCompleted(this, ea);
			} }
			});
		}
		
		/// <summary>Processes pending events.</summary>
		public void DoEvents() {
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			try {
				// Delegates to the client's WaitBriefly so that pending work can make progress
				// when called from the caller's loop.
				this.obj.WaitBriefly();
			}
			catch(MailException _e) {				throw new IPWorksHttpException(_e);
			}
		}

		/// <summary>Performs a GET operation on the URL.</summary>
		/// <param name="URL">The URL to fetch.</param>
		public void Get(string URL) {
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			try {
				this.obj.Get(URL);
			}
			catch(MailException _e) {				throw new IPWorksHttpException(_e);
			}
		}
		
		/// <summary>
		/// Same scheme as DeleteAsync: it shares the single asyncMethodName slot, so a GetAsync
		/// call while a PutAsync is still running is rejected, and so on. The outcome arrives
		/// through GetCompleted.
		/// </summary>
		public System.Threading.Tasks.Task GetAsync(string URL) {
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			if (this.asyncMethodName.Length > 0)
				throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			this.asyncMethodName = "GetAsync";
			return System.Threading.Tasks.Task.Run(() => {
			MailException _e = null;
			try {
				this.obj.Get(URL);
			}
			catch(MailException _e2) { _e = _e2; } finally { this.asyncMethodName = "";
			if (GetCompleted != null) {
				HttpAsyncCompletedEventArgs ea = new HttpAsyncCompletedEventArgs();
				if (_e != null) {
				ea._ErrorCode = _e.ErrorCode();
				ea._Description = _e.GetDescription();
				}
				GetCompleted(this, ea);
			} }
			});
		}
		
		/// <summary>Performs a HEAD operation on the URL.</summary>
		/// <param name="URL">The URL to fetch.</param>
		public void Head(string URL) {
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			try {
				this.obj.Head(URL);
			}
			catch(MailException _e) {				throw new IPWorksHttpException(_e);
			}
		}
		
		/// <summary>
		/// Same single-slot guard and completion path as the other Async methods. A MailException
		/// from Head reaches HeadCompleted as a code and description instead of faulting the Task.
		/// </summary>
		public System.Threading.Tasks.Task HeadAsync(string URL) {
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			if (this.asyncMethodName.Length > 0)
				throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			this.asyncMethodName = "HeadAsync";
			return System.Threading.Tasks.Task.Run(() => {
			MailException _e = null;
			try {
				this.obj.Head(URL);
			}
			catch(MailException _e2) { _e = _e2; } finally { this.asyncMethodName = "";
			if (HeadCompleted != null) {
				HttpAsyncCompletedEventArgs ea = new HttpAsyncCompletedEventArgs();
				if (_e != null) {
				ea._ErrorCode = _e.ErrorCode();
				ea._Description = _e.GetDescription();
				}
				HeadCompleted(this, ea);
			} }
			});
		}
		
		/// <summary>Interrupt an operation that is still in progress.</summary>
		public void Interrupt() {
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			try {
				// Asks the client to stop the operation in progress. Whether a blocked Get or Post
				// then fails with a MailException depends on the client.
				this.obj.Interrupt();
			}
			catch(MailException _e) {				throw new IPWorksHttpException(_e);
			}
		}

		/// <summary>Performs a POST operation on the URL.</summary>
		/// <param name="URL">The URL to fetch.</param>
		public void Post(string URL) {
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			try {
				this.obj.Post(URL);
			}
			catch(MailException _e) {				throw new IPWorksHttpException(_e);
			}
		}
		
		/// <summary>
		/// Runs the blocking Post on the thread pool. The data and file set beforehand on the
		/// component are read by the client when the task runs, not when PostAsync is called.
		/// </summary>
		public System.Threading.Tasks.Task PostAsync(string URL) {
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			if (this.asyncMethodName.Length > 0)
				throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			this.asyncMethodName = "PostAsync";
			return System.Threading.Tasks.Task.Run(() => {
			MailException _e = null;
			try {
				this.obj.Post(URL);
			}
			catch(MailException _e2) { _e = _e2; } finally { this.asyncMethodName = "";
			if (PostCompleted != null) {
				HttpAsyncCompletedEventArgs ea = new HttpAsyncCompletedEventArgs();
				if (_e != null) {
				ea._ErrorCode = _e.ErrorCode();
				ea._Description = _e.GetDescription();
				}
				PostCompleted(this, ea);
			} }
			});
		}

		/// <summary>Performs a PUT operation on the URL.</summary>
		/// <param name="URL">The URL to fetch.</param>
		public void Put(string URL) {
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			try {
				this.obj.Put(URL);
			}
			catch(MailException _e) {				throw new IPWorksHttpException(_e);
			}
		}
		
		/// <summary>
		/// Same single-slot guard as the other Async methods. The outcome goes to PutCompleted,
		/// which is raised after asyncMethodName has been cleared.
		/// </summary>
		public System.Threading.Tasks.Task PutAsync(string URL) {
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			if (this.asyncMethodName.Length > 0)
				throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			this.asyncMethodName = "PutAsync";
			return System.Threading.Tasks.Task.Run(() => {
			MailException _e = null;
			try {
				this.obj.Put(URL);
			}
			catch(MailException _e2) { _e = _e2; } finally { this.asyncMethodName = "";
			if (PutCompleted != null) {
				HttpAsyncCompletedEventArgs ea = new HttpAsyncCompletedEventArgs();
				if (_e != null) {
				ea._ErrorCode = _e.ErrorCode();
				ea._Description = _e.GetDescription();
				}
				PutCompleted(this, ea);
			} }
			});
		}
		
		/// <summary>Resets the component to a default state.</summary>
		public void Reset() {
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			try {
				// Delegates to the client's Reset. Values from this component's constructor are
				// not applied again here.
				this.obj.Reset();
			}
			catch(MailException _e) {				throw new IPWorksHttpException(_e);
			}
		}
		
		public void ResetHeaders() {
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			try {
				// ResetHeaders calls the client's Cancel, not a method named after headers.
				this.obj.Cancel();
			}
			catch(MailException _e) {				throw new IPWorksHttpException(_e);
			}
		}
		
		public void SetDownloadStream(System.IO.Stream downloadStream) {
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			try {
				// Wraps the caller's Stream through StreamAdapter.FromStream before handing it to
				// the client as the download target.
				this.obj.SetDownloadStream(StreamAdapter.FromStream(downloadStream));
			}
			catch(MailException _e) {				throw new IPWorksHttpException(_e);
			}
		}
		
		public void SetUploadStream(System.IO.Stream uploadStream) {
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			try {
				// The upload counterpart goes to the client's SetUploadStream2, also after
				// adapting the Stream through StreamAdapter.FromStream.
				this.obj.SetUploadStream2(StreamAdapter.FromStream(uploadStream));
			}
			catch(MailException _e) {				throw new IPWorksHttpException(_e);
			}
		}

	}
}
