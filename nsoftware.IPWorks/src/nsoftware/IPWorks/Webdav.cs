/*
 * Wraps a client object held in obj as a designer component. Each public property forwards to a
 * getter or setter on obj and rethrows its MailException as IPWorksWebdavException. Each operation
 * method runs the license check on first use and then forwards to obj. Callbacks go the other way:
 * obj calls the public Fire methods, which build an args object stamped with obj's current
 * charset, invoke subscribers, and hand any handler exception back to obj through SetEventError.
 * The Async variants run the same client call on the thread pool, one at a time, guarded by
 * asyncMethodName, and report the outcome through a per-operation Completed event.
 */
using Asn1Codec;
using System;
using System.ComponentModel;
using System.IO;
using System.Threading.Tasks;

namespace nsoftware.IPWorks {
	/// <summary>
	/// Implements IDavEvents and ISslEvents so that obj, which receives this instance at
	/// construction, can call back into the Fire methods below; the class adds no protocol logic of
	/// its own beyond forwarding, license gating and event dispatch.
	/// </summary>
	public class Webdav : System.ComponentModel.Component
, Asn1Codec.IDavEvents
, Asn1Codec.ISslEvents
	{
		/// <summary>
		/// The client every property and method delegates to; created once in the string
		/// constructor with this instance as its event sink, and released by MyDispose when the
		/// component is disposed.
		/// </summary>
		private Asn1Codec.DavClient obj;
		/// <summary>
		/// Lock object handed to the client at construction; SyncRoot does not read this field but
		/// goes through obj.GetSyncRoot and obj.SetSyncRoot.
		/// </summary>
		private object syncObj;
		/// <summary>
		/// Holds the key passed to the constructor, assigned through RuntimeLicense, or fetched
		/// lazily by the RuntimeLicense getter; DoLicenseCheck and Config("LicenseInfo") pass it on
		/// to the license manager.
		/// </summary>
		private string rtk;
		/// <summary>
		/// Becomes true once DoLicenseCheck has run, either in the constructor or in the first
		/// gated method; every operation method tests it first so the check is skipped on later
		/// calls.
		/// </summary>
		private bool rtk_pass;
		private object uiContext;
		private static bool IsAndroid;
		private static System.Reflection.Assembly UIAssembly;

		static Webdav() {
		}

		/// <summary>
		/// Parameterless constructor for designers; chains to the string constructor with an empty
		/// key, so no license check runs until the first gated method call.
		/// </summary>
		public Webdav() : this("") {
		}

		/// <summary>
		/// Chains the same way as the parameterless constructor, with an empty key, and only
		/// afterwards stores context in uiContext.
		/// </summary>
		public Webdav(object context) : this("") {
			uiContext = context; 
		}

		/// <summary>
		/// Name of the Async method whose task is still running, or empty when none is; each Async
		/// method refuses to start while it is non-empty, and each task clears it in its finally
		/// block.
		/// </summary>
		private string asyncMethodName = "";

		/// <summary>
		/// Creates the client and writes initial values into it; when rtk is non-empty the license
		/// check also runs immediately, otherwise it is deferred to the first call that finds
		/// rtk_pass false.
		/// </summary>
		public Webdav(string rtk) : base() {
        
			try {
				syncObj = new object();
				// Passing this registers the wrapper as the client's event sink, so client
				// callbacks arrive in the Fire methods; syncObj is the lock object handed over
				// with it.
				obj = new Asn1Codec.DavClient(this,syncObj);

				// Several values written here match the DefaultValue attributes on the properties,
				// for example an empty Accept, LockType "write", Timeout 60 and
				// TransferredDataLimit 0, so a new instance starts at the values the designer
				// treats as defaults.
				obj.SetAcceptTypes("");
				obj.SetAuthorization("");
				obj.SetAuthScheme(0);
				obj.SetDepth(0);
				obj.SetFollowRedirects(0);
				obj.SetFilePath("");
				obj.SetLockOwner("");
				obj.SetLockScope("");
				// LockTimeout's setter uses this SetTimeout2 call, while Timeout below uses
				// SetTimeoutCount; the two properties go through separate client setters.
				obj.SetTimeout2(0);
				obj.SetLockToken("");
				obj.SetLockType("write");
				obj.SetPassword("");
				// Timeout starts at 60 here, matching the DefaultValue(60) attribute on the
				// Timeout property.
				obj.SetTimeoutCount(60);
				obj.SetTransferredDataLimit(0L);
				obj.SetUsername("");
			} catch(Asn1Codec.MailException) {
			}
        
			// A null or empty key skips the eager check; rtk_pass then stays false and the first
			// gated method runs DoLicenseCheck instead.
			if (rtk!=null&&rtk.Length>0) {
				this.rtk=rtk;
				DoLicenseCheck();
				rtk_pass=true;
			}
		} 

		/// <summary>
		/// Releases the client; Dispose calls this before the base component is disposed.
		/// </summary>
		private void MyDispose() {
			obj.Dispose();
		}

		/// <summary>
		/// The finally block makes the base Component disposal run even when disposing the client
		/// throws.
		/// </summary>
		override protected void Dispose(bool disposing) {
			try { MyDispose(); }
			finally { base.Dispose(disposing); }
		}

		/// <summary>
		/// Checks rtk with the license manager under the same product code that RuntimeLicense and
		/// Config use; a LicenseException is caught here and its message passed to ShowTrialDialog,
		/// so it never reaches the caller.
		/// </summary>
		private void DoLicenseCheck() {
			try {
				Asn1Codec.LicenseManager.CheckLicense(61, typeof(Webdav), rtk);
			} catch (Asn1Codec.LicenseException ex) {
				string msg = "IPWorks 2020 (Webdav)";
				string msgString = ex.Message;
				ShowTrialDialog(msgString, msg);
				rtk_pass=true;
			}
		}

		private void ShowTrialDialog(string error, string title) {
		}

		[DefaultValue("")]
		[Category("WebDAV")]
		[Description("Runtime license key (derived automatically from the development license).")]
		public string RuntimeLicense {
			// Returns a non-empty rtk unchanged; otherwise asks the license manager for a runtime
			// key, caches it in rtk, and returns "" when the lookup yields null.
			get { 
				if (rtk != null && rtk.Length > 0) {
					return rtk;
				
				}
				// Any exception from the lookup is swallowed before rtk is assigned, so rtk keeps
				// its earlier value and reading this property does not throw.
				try { 
					int licenseFlags = 0;
					rtk = Asn1Codec.LicenseManager.GetRuntimeLicense(61, typeof(Webdav), ref licenseFlags);
				} catch (Exception) {
				}
				if (rtk != null) { 
					return rtk;
				
				}
				return ""; 
			}
			// A null or empty value is ignored and keeps the current key. Setting "-" clears it:
			// the first test stores "-" because its length is 1, then the second test replaces it
			// with null, so the next get asks the license manager again.
			set { 
				if (value != null && value.Length > 0) {
					rtk = value;
				
				}
				if (value == "-") {
					rtk = null;
				
				}
			}
		}

		[Description("Information about the component. Click to visit the product web page.")]
		[DefaultValue("IPWorks 2020 - www.componentvendor.example")]
		public string About {
			// Returns a fixed build string; the setter discards whatever is assigned.
			get { return "IPWorks 2020 [Build 8131]"; }
			set {  }
		}

		#region Connected Event

		[Description("Fired immediately after a connection completes (or fails).")]
		public event OnConnectedHandler OnConnected;
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireConnected(int statusCode, string description) {
			if (OnConnected != null) {
				WebdavConnectedEventArgs e = new WebdavConnectedEventArgs();
				// Charset is read from the client at the moment the event fires and stored in the
				// args, so a later change on the client does not alter this args object.
				e.Charset = obj.GetCharset();
				e._StatusCode = statusCode;
				e._Description = description;

				try {
					OnConnected(this, e);
				} catch(Exception ex) {
					// A handler exception is wrapped as a MailException with code -1 and a message
					// naming the event, reported to OnError subscribers, then passed to the client
					// through SetEventError; it does not propagate out of this method.
					Asn1Codec.MailException ce = new Asn1Codec.MailException (ex, -1, "An unhandled error occurred in the Connected event handler: " + ex.Message);
					ReportEventError(ce);
					obj.SetEventError(ce);
				}
						  
			}
		}
		#endregion
		#region ConnectionStatus Event

		[Description("Fired to indicate changes in connection state.")]
		public event OnConnectionStatusHandler OnConnectionStatus;
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireConnectionStatus(string connectionEvent, int statusCode, string description) {
			if (OnConnectionStatus != null) {
				WebdavConnectionStatusEventArgs e = new WebdavConnectionStatusEventArgs();
				e.Charset = obj.GetCharset();
				e._ConnectionEvent = connectionEvent;
				e._StatusCode = statusCode;
				e._Description = description;

				try {
					OnConnectionStatus(this, e);
				} catch(Exception ex) {
					Asn1Codec.MailException ce = new Asn1Codec.MailException (ex, -1, "An unhandled error occurred in the ConnectionStatus event handler: " + ex.Message);
					ReportEventError(ce);
					obj.SetEventError(ce);
				}
						  
			}
		}
		#endregion
		#region DirList Event

		[Description("Fires for each entry returned in a directory listing.")]
		public event OnDirListHandler OnDirList;
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireDirList(string resourceURI, string displayName, string contentLanguage, string contentLength, string contentType, string lastModified) {
			if (OnDirList != null) {
				WebdavDirListEventArgs e = new WebdavDirListEventArgs();
				e.Charset = obj.GetCharset();
				e._ResourceURI = resourceURI;
				e._DisplayName = displayName;
				e._ContentLanguage = contentLanguage;
				e._ContentLength = contentLength;
				e._ContentType = contentType;
				e._LastModified = lastModified;

				try {
					OnDirList(this, e);
				} catch(Exception ex) {
					Asn1Codec.MailException ce = new Asn1Codec.MailException (ex, -1, "An unhandled error occurred in the DirList event handler: " + ex.Message);
					ReportEventError(ce);
					obj.SetEventError(ce);
				}
						  
			}
		}
		#endregion
		#region Disconnected Event

		[Description("Fired when a connection is closed.")]
		public event OnDisconnectedHandler OnDisconnected;
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireDisconnected(int statusCode, string description) {
			if (OnDisconnected != null) {
				WebdavDisconnectedEventArgs e = new WebdavDisconnectedEventArgs();
				e.Charset = obj.GetCharset();
				e._StatusCode = statusCode;
				e._Description = description;

				try {
					OnDisconnected(this, e);
				} catch(Exception ex) {
					Asn1Codec.MailException ce = new Asn1Codec.MailException (ex, -1, "An unhandled error occurred in the Disconnected event handler: " + ex.Message);
					ReportEventError(ce);
					obj.SetEventError(ce);
				}
						  
			}
		}
		#endregion
		#region EndTransfer Event

		[Description("Fired when a document finishes transferring.")]
		public event OnEndTransferHandler OnEndTransfer;
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireEndTransfer(int direction) {
			if (OnEndTransfer != null) {
				WebdavEndTransferEventArgs e = new WebdavEndTransferEventArgs();
				e.Charset = obj.GetCharset();
				e._Direction = direction;

				try {
					OnEndTransfer(this, e);
				} catch(Exception ex) {
					Asn1Codec.MailException ce = new Asn1Codec.MailException (ex, -1, "An unhandled error occurred in the EndTransfer event handler: " + ex.Message);
					ReportEventError(ce);
					obj.SetEventError(ce);
				}
						  
			}
		}
		#endregion
		#region Error Event

		[Description("Information about errors during data delivery.")]
		public event OnErrorHandler OnError;
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireError(int errorCode, string description) {
			if (OnError != null) {
				WebdavErrorEventArgs e = new WebdavErrorEventArgs();
				e.Charset = obj.GetCharset();
				e._ErrorCode = errorCode;
				e._Description = description;

				try {
					OnError(this, e);
				} catch (Exception ex) {
					Asn1Codec.MailException ce = new Asn1Codec.MailException (ex, -1, "An unhandled error occurred in the Error event handler: " + ex.Message);
					obj.SetEventError(ce);
				}
						  
			}
		}
		#endregion
		#region Header Event

		[Description("Fired every time a header line comes in.")]
		public event OnHeaderHandler OnHeader;
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireHeader(string field, string value) {
			if (OnHeader != null) {
				WebdavHeaderEventArgs e = new WebdavHeaderEventArgs();
				e.Charset = obj.GetCharset();
				e._Field = field;
				e._Value = value;

				try {
					OnHeader(this, e);
				} catch(Exception ex) {
					Asn1Codec.MailException ce = new Asn1Codec.MailException (ex, -1, "An unhandled error occurred in the Header event handler: " + ex.Message);
					ReportEventError(ce);
					obj.SetEventError(ce);
				}
						  
			}
		}
		#endregion
		#region Log Event

		[Description("Fires once for each log message.")]
		public event OnLogHandler OnLog;
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireLog(int logLevel, string message, string logType) {
			if (OnLog != null) {
				WebdavLogEventArgs e = new WebdavLogEventArgs();
				e.Charset = obj.GetCharset();
				e._LogLevel = logLevel;
				e._Message = message;
				e._LogType = logType;

				try {
					OnLog(this, e);
				} catch(Exception ex) {
					Asn1Codec.MailException ce = new Asn1Codec.MailException (ex, -1, "An unhandled error occurred in the Log event handler: " + ex.Message);
					ReportEventError(ce);
					obj.SetEventError(ce);
				}
						  
			}
		}
		#endregion
		#region Redirect Event

		[Description("Fired when a redirection is received from the server.")]
		public event OnRedirectHandler OnRedirect;
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireRedirect(string location, bool[] accept) {
			if (OnRedirect != null) {
				WebdavRedirectEventArgs e = new WebdavRedirectEventArgs();
				e.Charset = obj.GetCharset();
				e._Location = location;
				e._Accept = accept[0];

				try {
					OnRedirect(this, e);
				} catch(Exception ex) {
					Asn1Codec.MailException ce = new Asn1Codec.MailException (ex, -1, "An unhandled error occurred in the Redirect event handler: " + ex.Message);
					ReportEventError(ce);
					obj.SetEventError(ce);
				}
						  
				// Runs after the try/catch, so a handler that changes Accept and then throws still
				// has its change returned to the client.
				accept[0] = e._Accept;
			}
		}
		#endregion
		#region ResourceProperties Event

		[Description("Fires for each entry returned through a property search.")]
		public event OnResourcePropertiesHandler OnResourceProperties;
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireResourceProperties(string resourceURI, string resourceProperties) {
			if (OnResourceProperties != null) {
				WebdavResourcePropertiesEventArgs e = new WebdavResourcePropertiesEventArgs();
				e.Charset = obj.GetCharset();
				e._ResourceURI = resourceURI;
				e._ResourceProperties = resourceProperties;

				try {
					OnResourceProperties(this, e);
				} catch(Exception ex) {
					Asn1Codec.MailException ce = new Asn1Codec.MailException (ex, -1, "An unhandled error occurred in the ResourceProperties event handler: " + ex.Message);
					ReportEventError(ce);
					obj.SetEventError(ce);
				}
						  
			}
		}
		#endregion
		#region SetCookie Event

		[Description("Fired for every cookie set by the server.")]
		public event OnSetCookieHandler OnSetCookie;
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireSetCookie(string name, string value, string expires, string domain, string path, bool secure) {
			if (OnSetCookie != null) {
				WebdavSetCookieEventArgs e = new WebdavSetCookieEventArgs();
				e.Charset = obj.GetCharset();
				e._Name = name;
				e._Value = value;
				e._Expires = expires;
				e._Domain = domain;
				e._Path = path;
				e._Secure = secure;

				try {
					OnSetCookie(this, e);
				} catch(Exception ex) {
					Asn1Codec.MailException ce = new Asn1Codec.MailException (ex, -1, "An unhandled error occurred in the SetCookie event handler: " + ex.Message);
					ReportEventError(ce);
					obj.SetEventError(ce);
				}
						  
			}
		}
		#endregion
		#region SSLServerAuthentication Event

		[Description("Fired after the server presents its certificate to the client.")]
		public event OnSSLServerAuthenticationHandler OnSSLServerAuthentication;
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireSSLServerAuthentication(byte[] certEncoded, string certSubject, string certIssuer, string status, bool[] accept) {
			if (OnSSLServerAuthentication != null) {
				WebdavSSLServerAuthenticationEventArgs e = new WebdavSSLServerAuthenticationEventArgs();
				e.Charset = obj.GetCharset();
				e._CertEncodedB = certEncoded;
				e._CertSubject = certSubject;
				e._CertIssuer = certIssuer;
				e._Status = status;
				e._Accept = accept[0];

				try {
					OnSSLServerAuthentication(this, e);
				} catch(Exception ex) {
					Asn1Codec.MailException ce = new Asn1Codec.MailException (ex, -1, "An unhandled error occurred in the SSLServerAuthentication event handler: " + ex.Message);
					ReportEventError(ce);
					obj.SetEventError(ce);
				}
						  
				accept[0] = e._Accept;
			}
		}
		#endregion
		#region SSLStatus Event

		[Description("Shows the progress of the secure connection.")]
		public event OnSSLStatusHandler OnSSLStatus;
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireSSLStatus(string message) {
			if (OnSSLStatus != null) {
				WebdavSSLStatusEventArgs e = new WebdavSSLStatusEventArgs();
				e.Charset = obj.GetCharset();
				e._Message = message;

				try {
					OnSSLStatus(this, e);
				} catch(Exception ex) {
					Asn1Codec.MailException ce = new Asn1Codec.MailException (ex, -1, "An unhandled error occurred in the SSLStatus event handler: " + ex.Message);
					ReportEventError(ce);
					obj.SetEventError(ce);
				}
						  
			}
		}
		#endregion
		#region StartTransfer Event

		[Description("Fired when a document starts transferring (after the headers).")]
		public event OnStartTransferHandler OnStartTransfer;
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireStartTransfer(int direction) {
			if (OnStartTransfer != null) {
				WebdavStartTransferEventArgs e = new WebdavStartTransferEventArgs();
				e.Charset = obj.GetCharset();
				e._Direction = direction;

				try {
					OnStartTransfer(this, e);
				} catch(Exception ex) {
					Asn1Codec.MailException ce = new Asn1Codec.MailException (ex, -1, "An unhandled error occurred in the StartTransfer event handler: " + ex.Message);
					ReportEventError(ce);
					obj.SetEventError(ce);
				}
						  
			}
		}
		#endregion
		#region Status Event

		[Description("Fired when the HTTP status line is received from the server.")]
		public event OnStatusHandler OnStatus;
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireStatus(string HTTPVersion, int statusCode, string description) {
			if (OnStatus != null) {
				WebdavStatusEventArgs e = new WebdavStatusEventArgs();
				e.Charset = obj.GetCharset();
				e._HTTPVersion = HTTPVersion;
				e._StatusCode = statusCode;
				e._Description = description;

				try {
					OnStatus(this, e);
				} catch(Exception ex) {
					Asn1Codec.MailException ce = new Asn1Codec.MailException (ex, -1, "An unhandled error occurred in the Status event handler: " + ex.Message);
					ReportEventError(ce);
					obj.SetEventError(ce);
				}
						  
			}
		}
		#endregion
		#region Transfer Event

		[Description("Fired while a document transfers (delivers document).")]
		public event OnTransferHandler OnTransfer;
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireTransfer(int direction, long bytesTransferred, int percentDone, byte[] text) {
			if (OnTransfer != null) {
				WebdavTransferEventArgs e = new WebdavTransferEventArgs();
				e.Charset = obj.GetCharset();
				e._Direction = direction;
				e._BytesTransferred = bytesTransferred;
				e._PercentDone = percentDone;
				e._TextB = text;

				try {
					OnTransfer(this, e);
				} catch(Exception ex) {
					Asn1Codec.MailException ce = new Asn1Codec.MailException (ex, -1, "An unhandled error occurred in the Transfer event handler: " + ex.Message);
					ReportEventError(ce);
					obj.SetEventError(ce);
				}
						  
			}
		}
		#endregion
		/// <summary>
		/// Raises OnError with the code and description taken from the wrapped handler exception,
		/// without setting Charset on the args; it does nothing when no OnError handler is
		/// attached.
		/// </summary>
		private void ReportEventError(Asn1Codec.MailException ce) {
			if (OnError != null) {
				WebdavErrorEventArgs e = new WebdavErrorEventArgs();
				e._ErrorCode = ce.ErrorCode();
				e._Description = ce.GetDescription();
				OnError(this, e);
			}
		}
		/// <summary>
		/// Completion events for the Async methods; each is raised from its task's finally block on
		/// a thread-pool thread, with error fields filled only when the client threw a
		/// MailException.
		/// </summary>
		public event OnAddNamespaceCompletedHandler AddNamespaceCompleted;
		public event OnCopyResourceCompletedHandler CopyResourceCompleted;
		public event OnDeleteResourceCompletedHandler DeleteResourceCompleted;
		public event OnFindPropertiesCompletedHandler FindPropertiesCompleted;
		public event OnFindPropertyNamesCompletedHandler FindPropertyNamesCompleted;
		public event OnGetPropertyCompletedHandler GetPropertyCompleted;
		public event OnGetResourceCompletedHandler GetResourceCompleted;
		public event OnListDirectoryCompletedHandler ListDirectoryCompleted;
		public event OnLockResourceCompletedHandler LockResourceCompleted;
		public event OnMakeDirectoryCompletedHandler MakeDirectoryCompleted;
		public event OnMoveResourceCompletedHandler MoveResourceCompleted;
		public event OnPatchPropertiesCompletedHandler PatchPropertiesCompleted;
		public event OnPostToResourceCompletedHandler PostToResourceCompleted;
		public event OnPutResourceCompletedHandler PutResourceCompleted;
		public event OnSetPropertyCompletedHandler SetPropertyCompleted;
		public event OnUnLockResourceCompletedHandler UnLockResourceCompleted;

		[Description("Gets or sets an object that can be used to synchronize access to this component.")]
		public object SyncRoot {
			// Reads and replaces the synchronization object held by the client rather than any
			// field of this class.
			get { return obj.GetSyncRoot(); }
			set { obj.SetSyncRoot(value); }
		}

		[Category("WebDAV")]
		[Description("A list of acceptable MIME types for the request.")]
		[DefaultValue("")]
		public string Accept {
			get {
				// Like every property below, the accessors call straight through to the client and
				// translate only MailException into IPWorksWebdavException; other exception types
				// pass through unchanged.
				try { return obj.GetAcceptTypes(); }
				catch(Asn1Codec.MailException ex) { throw new IPWorksWebdavException(ex); }
				
			}
			set {
				try { obj.SetAcceptTypes(value); }
				catch(Asn1Codec.MailException ex) { throw new IPWorksWebdavException(ex); }
			}
		}

		[Category("WebDAV")]
		[Description("The Authorization string to be sent to the server.")]
		[DefaultValue("")]
		public string Authorization {
			get {
				try { return obj.GetAuthorization(); }
				catch(Asn1Codec.MailException ex) { throw new IPWorksWebdavException(ex); }
				
			}
			set {
				try { obj.SetAuthorization(value); }
				catch(Asn1Codec.MailException ex) { throw new IPWorksWebdavException(ex); }
			}
		}

		[Category("WebDAV")]
		[Description("The authentication scheme to use when server authorization is required.")]
		[DefaultValue(WebdavAuthSchemes.authBasic)]
		public WebdavAuthSchemes AuthScheme {
			get {
				// The client stores the scheme as an int; the casts convert in both directions
				// without a range check, so an undefined enum value passes through as its number.
				try { return (WebdavAuthSchemes) obj.GetAuthScheme(); }
				catch(Asn1Codec.MailException ex) { throw new IPWorksWebdavException(ex); }
				
			}
			set {
				try { obj.SetAuthScheme((int) value); }
				catch(Asn1Codec.MailException ex) { throw new IPWorksWebdavException(ex); }
			}
		}

		[Category("WebDAV")]
		[Description("Shows whether the component is connected.")]
		[DefaultValue(false)]
		public bool Connected {
			get {
				// The getter asks the client through IsConnected2, while the setter calls
				// ConnectInternal with the requested value; the getter therefore reports the
				// client's state, not the last value assigned.
				try { return obj.IsConnected2(); }
				catch(Asn1Codec.MailException ex) { throw new IPWorksWebdavException(ex); }
				
			}
			set {
				try { obj.ConnectInternal(value); }
				catch(Asn1Codec.MailException ex) { throw new IPWorksWebdavException(ex); }
			}
		}

		[Category("WebDAV")]
		[Description("Collection of cookies.")]
		public HTTPCookieList Cookies {
			get {
				// Each read builds a new HTTPCookieList around the client's cookie collection with
				// false as the second argument; ParsedHeaders and Resources pass true instead.
				try { return new HTTPCookieList(obj.GetCookies(), false); }
				catch(Asn1Codec.MailException ex) { throw new IPWorksWebdavException(ex); }
			}
			
		}

		[Category("WebDAV")]
		[Description("The depth associated with the current operation.")]
		[DefaultValue(WebdavDepths.dpUnspecified)]
		public WebdavDepths Depth {
			get {
				try { return (WebdavDepths) obj.GetDepth(); }
				catch(Asn1Codec.MailException ex) { throw new IPWorksWebdavException(ex); }
				
			}
			set {
				try { obj.SetDepth((int) value); }
				catch(Asn1Codec.MailException ex) { throw new IPWorksWebdavException(ex); }
			}
		}

		[Category("WebDAV")]
		[Description("A set of properties related to firewall access.")]
		public Firewall Firewall {
			get {
				// Each read wraps the client's settings in a new Firewall object; writing unwraps
				// it, and null maps to null in both directions.
				try { Asn1Codec.FirewallSettings firewall = obj.GetFirewall(); return firewall != null ? new Firewall(firewall) : null; }
				catch(Asn1Codec.MailException ex) { throw new IPWorksWebdavException(ex); }
				
			}
			set {
				try { obj.SetFirewall(value != null ? value.Unwrap() : null); }
				catch(Asn1Codec.MailException ex) { throw new IPWorksWebdavException(ex); }
			}
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeFirewall() {
			return this.Firewall != null;
		}

		[Category("WebDAV")]
		[Description("Determines what happens when the server issues a redirect.")]
		[DefaultValue(WebdavFollowRedirects.frNever)]
		public WebdavFollowRedirects FollowRedirects {
			get {
				try { return (WebdavFollowRedirects) obj.GetFollowRedirects(); }
				catch(Asn1Codec.MailException ex) { throw new IPWorksWebdavException(ex); }
				
			}
			set {
				try { obj.SetFollowRedirects((int) value); }
				catch(Asn1Codec.MailException ex) { throw new IPWorksWebdavException(ex); }
			}
		}

		[Category("WebDAV")]
		[Description("The current status of the component.")]
		[DefaultValue(true)]
		public bool Idle {
			get {
				// Read-only; the value comes from the client's IsIdle each time it is read.
				try { return obj.IsIdle(); }
				catch(Asn1Codec.MailException ex) { throw new IPWorksWebdavException(ex); }
				
			}
		}

		[Category("WebDAV")]
		[Description("The path to a local file used for DAV operations.")]
		[DefaultValue("")]
		public string LocalFile {
			get {
				// Forwards the path string to the client; no file check is made in this class.
				try { return obj.GetFilePath(); }
				catch(Asn1Codec.MailException ex) { throw new IPWorksWebdavException(ex); }
				
			}
			set {
				try { obj.SetFilePath(value); }
				catch(Asn1Codec.MailException ex) { throw new IPWorksWebdavException(ex); }
			}
		}

		[Category("WebDAV")]
		[Description("The name of the local host or user-assigned IP interface through which connections are initiated or accepted.")]
		[DefaultValue("")]
		public string LocalHost {
			get {
				try { return obj.GetLocalHost(); }
				catch(Asn1Codec.MailException ex) { throw new IPWorksWebdavException(ex); }
				
			}
			set {
				try { obj.SetLocalHost(value); }
				catch(Asn1Codec.MailException ex) { throw new IPWorksWebdavException(ex); }
			}
		}

		[Category("WebDAV")]
		[Description("The principle that owns the current resource lock.")]
		[DefaultValue("")]
		public string LockOwner {
			get {
				try { return obj.GetLockOwner(); }
				catch(Asn1Codec.MailException ex) { throw new IPWorksWebdavException(ex); }
				
			}
			set {
				try { obj.SetLockOwner(value); }
				catch(Asn1Codec.MailException ex) { throw new IPWorksWebdavException(ex); }
			}
		}

		[Category("WebDAV")]
		[Description("The scope of the current resource lock.")]
		[DefaultValue("")]
		public string LockScope {
			get {
				try { return obj.GetLockScope(); }
				catch(Asn1Codec.MailException ex) { throw new IPWorksWebdavException(ex); }
				
			}
			set {
				try { obj.SetLockScope(value); }
				catch(Asn1Codec.MailException ex) { throw new IPWorksWebdavException(ex); }
			}
		}

		[Category("WebDAV")]
		[Description("The time to live for the current resource lock.")]
		[DefaultValue(0)]
		public int LockTimeout {
			get {
				// Reads through GetTimeoutSeconds but writes through SetTimeout2; the
				// constructor's initial value is 0, matching DefaultValue(0).
				try { return obj.GetTimeoutSeconds(); }
				catch(Asn1Codec.MailException ex) { throw new IPWorksWebdavException(ex); }
				
			}
			set {
				try { obj.SetTimeout2(value); }
				catch(Asn1Codec.MailException ex) { throw new IPWorksWebdavException(ex); }
			}
		}

		[Category("WebDAV")]
		[Description("The lock string to be used when submitting operations on a locked resource.")]
		[DefaultValue("")]
		public string LockTokens {
			get {
				// A single string passed to the client as given, with no splitting or validation
				// in this class.
				try { return obj.GetLockToken(); }
				catch(Asn1Codec.MailException ex) { throw new IPWorksWebdavException(ex); }
				
			}
			set {
				try { obj.SetLockToken(value); }
				catch(Asn1Codec.MailException ex) { throw new IPWorksWebdavException(ex); }
			}
		}

		[Category("WebDAV")]
		[Description("The type of the current resource lock.")]
		[DefaultValue("write")]
		public string LockType {
			get {
				try { return obj.GetLockType(); }
				catch(Asn1Codec.MailException ex) { throw new IPWorksWebdavException(ex); }
				
			}
			set {
				try { obj.SetLockType(value); }
				catch(Asn1Codec.MailException ex) { throw new IPWorksWebdavException(ex); }
			}
		}

		[Category("WebDAV")]
		[Description("Collection of namespaces in the current stack.")]
		public XMLNamespaceList Namespaces {
			get {
				// Each read wraps the client's namespace collection in a new XMLNamespaceList,
				// passing false as the second argument like Cookies.
				try { return new XMLNamespaceList(obj.GetNamespaces(), false); }
				catch(Asn1Codec.MailException ex) { throw new IPWorksWebdavException(ex); }
			}
			
		}

		[Category("WebDAV")]
		[Description("Other headers as determined by the user (optional).")]
		[DefaultValue("")]
		public string OtherHeaders {
			get {
				try { return obj.GetOtherHeaders(); }
				catch(Asn1Codec.MailException ex) { throw new IPWorksWebdavException(ex); }
				
			}
			set {
				try { obj.SetOtherHeaders(value); }
				catch(Asn1Codec.MailException ex) { throw new IPWorksWebdavException(ex); }
			}
		}

		[Category("WebDAV")]
		[Description("Collection of headers returned from the last request.")]
		public HeaderList ParsedHeaders {
			get {
				// Wrapped fresh on each read with true as the second argument, unlike Cookies,
				// Namespaces and Properties.
				try { return new HeaderList(obj.GetResponseHeaders(), true); }
				catch(Asn1Codec.MailException ex) { throw new IPWorksWebdavException(ex); }
			}
			
		}

		[Category("WebDAV")]
		[Description("A password if authentication is to be used.")]
		[DefaultValue("")]
		public string Password {
			get {
				try { return obj.GetPassword(); }
				catch(Asn1Codec.MailException ex) { throw new IPWorksWebdavException(ex); }
				
			}
			set {
				try { obj.SetPassword(value); }
				catch(Asn1Codec.MailException ex) { throw new IPWorksWebdavException(ex); }
			}
		}

		[Category("WebDAV")]
		[Description("A collection of WebDAV properties.")]
		public DAVPropertyList Properties {
			get {
				// Each read returns a new DAVPropertyList around the client's property list, with
				// false as the second argument.
				try { return new DAVPropertyList(obj.GetPropertyList(), false); }
				catch(Asn1Codec.MailException ex) { throw new IPWorksWebdavException(ex); }
			}
			
		}

		[Category("WebDAV")]
		[Description("A set of properties related to proxy access.")]
		public Proxy Proxy {
			get {
				// Same null-preserving wrap and unwrap as Firewall, with a new Proxy object built
				// on each read.
				try { Asn1Codec.ProxyConfiguration proxy = obj.GetProxySettings(); return proxy != null ? new Proxy(proxy) : null; }
				catch(Asn1Codec.MailException ex) { throw new IPWorksWebdavException(ex); }
				
			}
			set {
				try { obj.SetProxySettings(value != null ? value.Unwrap() : null); }
				catch(Asn1Codec.MailException ex) { throw new IPWorksWebdavException(ex); }
			}
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeProxy() {
			return this.Proxy != null;
		}

		[Category("WebDAV")]
		[Description("Referer URL/document (optional).")]
		[DefaultValue("")]
		public string Referer {
			get {
				try { return obj.GetReferer(); }
				catch(Asn1Codec.MailException ex) { throw new IPWorksWebdavException(ex); }
				
			}
			set {
				try { obj.SetReferer(value); }
				catch(Asn1Codec.MailException ex) { throw new IPWorksWebdavException(ex); }
			}
		}

		[Category("WebDAV")]
		[Description("Collection of resources resulting from the last directory listing.")]
		public DAVResourceList Resources {
			get {
				// New DAVResourceList on each read, built with true as the second argument.
				try { return new DAVResourceList(obj.GetResourceList(), true); }
				catch(Asn1Codec.MailException ex) { throw new IPWorksWebdavException(ex); }
			}
			
		}

		[Category("WebDAV")]
		[Description("Instructs the component to unconditionally accept the server certificate that matches the supplied certificate.")]
		public Certificate SSLAcceptServerCert {
			get {
				// Wrapped fresh on every read, so two reads return different Certificate objects
				// for the same client certificate; compare contents, not references.
				try { Asn1Codec.Certificate2 cert = obj.GetSslCertificate(); return cert != null ? new Certificate(cert) : null; }
				catch(Asn1Codec.MailException ex) { throw new IPWorksWebdavException(ex); }
				
			}
			set {
				try { obj.SetSslCertificate(value != null ? value.Unwrap() : null); }
				catch(Asn1Codec.MailException ex) { throw new IPWorksWebdavException(ex); }
			}
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeSSLAcceptServerCert() {
			return SSLAcceptServerCert != null;
		}

		[Category("WebDAV")]
		[Description("The certificate to be used during SSL negotiation.")]
		public Certificate SSLCert {
			get {
				// Stored in the client through GetState and SetState; a null value is passed
				// through as null and a null result reads back as null.
				try { Asn1Codec.Certificate2 cert = obj.GetState(); return cert != null ? new Certificate(cert) : null; }
				catch(Asn1Codec.MailException ex) { throw new IPWorksWebdavException(ex); }
				
			}
			set {
				try { obj.SetState(value != null ? value.Unwrap() : null); }
				catch(Asn1Codec.MailException ex) { throw new IPWorksWebdavException(ex); }
			}
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeSSLCert() {
			return SSLCert != null;
		}

		[Category("WebDAV")]
		[Description("The server certificate for the last established connection.")]
		public Certificate SSLServerCert {
			get {
				// Read-only; each read builds a new Certificate when the client holds one,
				// otherwise returns null.
				try { Asn1Codec.Certificate2 cert = obj.GetServerCertificate(); return cert != null ? new Certificate(cert) : null; }
				catch(Asn1Codec.MailException ex) { throw new IPWorksWebdavException(ex); }
				
			}
			
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeSSLServerCert() {
			// Always false, so the designer never writes this read-only certificate.
			return false;
		}

		[Category("WebDAV")]
		[Description("The first line of the last server response.")]
		[DefaultValue("")]
		public string StatusLine {
			get {
				// Read-only; returns the client's stored status line string.
				try { return obj.GetStatusLine(); }
				catch(Asn1Codec.MailException ex) { throw new IPWorksWebdavException(ex); }
				
			}
			
		}

		[Category("WebDAV")]
		[Description("A timeout for the component.")]
		[DefaultValue(60)]
		public int Timeout {
			get {
				try { return obj.GetTimeoutCount(); }
				catch(Asn1Codec.MailException ex) { throw new IPWorksWebdavException(ex); }
				
			}
			set {
				try { obj.SetTimeoutCount(value); }
				catch(Asn1Codec.MailException ex) { throw new IPWorksWebdavException(ex); }
			}
		}

		[Category("WebDAV")]
		[Description("The contents of the last response from the server.")]
		public byte[] TransferredDataB {
			get {
				// Returns the array the client hands back; TransferredData decodes the same bytes
				// as text.
				try { return obj.GetTransferredData(); }
				catch(Asn1Codec.MailException ex) { throw new IPWorksWebdavException(ex); }
			}
			
		}

		[Description("The contents of the last response from the server.")]
		[Category("WebDAV")]
		[DefaultValue("")]
		public string TransferredData {
			get {
				// Decodes the bytes with the client's charset as it stands at the time of the
				// read, so a charset change between two reads can change the returned text for the
				// same bytes.
				try { return Support.TextCodec.GetString(obj.GetTransferredData(),obj.GetCharset()); }
				catch(Asn1Codec.MailException ex) { throw new IPWorksWebdavException(ex); }
				
			}
			
		}

		[Category("WebDAV")]
		[Description("The maximum of data to be transferred.")]
		[DefaultValue(0L)]
		public long TransferredDataLimit {
			get {
				// A long; the constructor starts it at 0L, matching its DefaultValue attribute.
				try { return obj.GetTransferredDataLimit(); }
				catch(Asn1Codec.MailException ex) { throw new IPWorksWebdavException(ex); }
				
			}
			set {
				try { obj.SetTransferredDataLimit(value); }
				catch(Asn1Codec.MailException ex) { throw new IPWorksWebdavException(ex); }
			}
		}

		[Category("WebDAV")]
		[Description("The full set of headers as received from the server.")]
		[DefaultValue("")]
		public string TransferredHeaders {
			get {
				// Read-only; returns the client's stored header text as one string.
				try { return obj.GetTransferredHeaders(); }
				catch(Asn1Codec.MailException ex) { throw new IPWorksWebdavException(ex); }
				
			}
			
		}

		[Category("WebDAV")]
		[Description("A user name if authentication is to be used.")]
		[DefaultValue("")]
		public string User {
			get {
				try { return obj.GetUsername(); }
				catch(Asn1Codec.MailException ex) { throw new IPWorksWebdavException(ex); }
				
			}
			set {
				try { obj.SetUsername(value); }
				catch(Asn1Codec.MailException ex) { throw new IPWorksWebdavException(ex); }
			}
		}

		#region Methods

		/// <summary>
		/// Every Async completion event shares WebdavAsyncCompletedEventArgs, while each ordinary
		/// event has its own args type.
		/// </summary>
		public delegate void OnAddNamespaceCompletedHandler(object sender, WebdavAsyncCompletedEventArgs e);
		public delegate void OnConnectedHandler(object sender, WebdavConnectedEventArgs e);
		public delegate void OnConnectionStatusHandler(object sender, WebdavConnectionStatusEventArgs e);
		public delegate void OnCopyResourceCompletedHandler(object sender, WebdavAsyncCompletedEventArgs e);
		public delegate void OnDeleteResourceCompletedHandler(object sender, WebdavAsyncCompletedEventArgs e);
		public delegate void OnDirListHandler(object sender, WebdavDirListEventArgs e);
		public delegate void OnDisconnectedHandler(object sender, WebdavDisconnectedEventArgs e);
		public delegate void OnEndTransferHandler(object sender, WebdavEndTransferEventArgs e);
		public delegate void OnErrorHandler(object sender, WebdavErrorEventArgs e);
		public delegate void OnFindPropertiesCompletedHandler(object sender, WebdavAsyncCompletedEventArgs e);
		public delegate void OnFindPropertyNamesCompletedHandler(object sender, WebdavAsyncCompletedEventArgs e);
		public delegate void OnGetPropertyCompletedHandler(object sender, WebdavAsyncCompletedEventArgs e);
		public delegate void OnGetResourceCompletedHandler(object sender, WebdavAsyncCompletedEventArgs e);
		public delegate void OnHeaderHandler(object sender, WebdavHeaderEventArgs e);
		public delegate void OnListDirectoryCompletedHandler(object sender, WebdavAsyncCompletedEventArgs e);
		public delegate void OnLockResourceCompletedHandler(object sender, WebdavAsyncCompletedEventArgs e);
		public delegate void OnLogHandler(object sender, WebdavLogEventArgs e);
		public delegate void OnMakeDirectoryCompletedHandler(object sender, WebdavAsyncCompletedEventArgs e);
		public delegate void OnMoveResourceCompletedHandler(object sender, WebdavAsyncCompletedEventArgs e);
		public delegate void OnPatchPropertiesCompletedHandler(object sender, WebdavAsyncCompletedEventArgs e);
		public delegate void OnPostToResourceCompletedHandler(object sender, WebdavAsyncCompletedEventArgs e);
		public delegate void OnPutResourceCompletedHandler(object sender, WebdavAsyncCompletedEventArgs e);
		public delegate void OnRedirectHandler(object sender, WebdavRedirectEventArgs e);
		public delegate void OnResourcePropertiesHandler(object sender, WebdavResourcePropertiesEventArgs e);
		public delegate void OnSSLServerAuthenticationHandler(object sender, WebdavSSLServerAuthenticationEventArgs e);
		public delegate void OnSSLStatusHandler(object sender, WebdavSSLStatusEventArgs e);
		public delegate void OnSetCookieHandler(object sender, WebdavSetCookieEventArgs e);
		public delegate void OnSetPropertyCompletedHandler(object sender, WebdavAsyncCompletedEventArgs e);
		public delegate void OnStartTransferHandler(object sender, WebdavStartTransferEventArgs e);
		public delegate void OnStatusHandler(object sender, WebdavStatusEventArgs e);
		public delegate void OnTransferHandler(object sender, WebdavTransferEventArgs e);
		public delegate void OnUnLockResourceCompletedHandler(object sender, WebdavAsyncCompletedEventArgs e);

		/// <summary>
		/// Like every operation method, it runs the license check on first use and then forwards to
		/// the client, translating MailException into IPWorksWebdavException.
		/// </summary>
		public void AddCookie(string cookieName, string cookieValue) {
			// Reached with rtk_pass false only when the constructor got no key and no earlier
			// gated call ran; later calls skip straight to the client.
			if (rtk_pass==false) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			try { obj.SetCookie(cookieName, cookieValue);  }
			catch(Asn1Codec.MailException ex) { throw new IPWorksWebdavException(ex); }
		}


		public void AddNamespace(string prefix, string namespaceURI) {
			if (rtk_pass==false) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			try { obj.AddNamespaceDeclaration(prefix, namespaceURI);  }
			catch(Asn1Codec.MailException ex) { throw new IPWorksWebdavException(ex); }
		}

		/// <summary>
		/// The license check and the busy test run on the caller's thread before the task starts,
		/// so the InvalidOperationException is thrown synchronously and never stored in the
		/// returned task.
		/// </summary>
		public Task AddNamespaceAsync(string prefix, string namespaceURI) {
			if (rtk_pass==false) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			// One guard covers all Async methods together, not each operation separately. Example:
			// while DeleteResourceAsync runs, this throws "The previous call to
			// 'DeleteResourceAsync' has not yet completed."
			if (asyncMethodName.Length > 0) {
				throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			}
			// Set before Task.Run so a second call made immediately afterwards already sees the
			// name.
			asyncMethodName = "AddNamespaceAsync";
		return Task.Run(() => {
			Asn1Codec.MailException myEx = null;

			// A MailException is captured instead of rethrown, so the returned task completes
			// normally and the error surfaces only in the completion event's fields; other
			// exception types still fault the task after the finally block runs.
			try { obj.AddNamespaceDeclaration(prefix, namespaceURI); }
			catch(Asn1Codec.MailException myException) { myEx = myException; }
			finally {
				// Cleared before the completion event is raised, so a completion handler may start
				// the next Async call.
				asyncMethodName = "";
				if (AddNamespaceCompleted != null) {
					WebdavAsyncCompletedEventArgs e = new WebdavAsyncCompletedEventArgs();
					if (myEx != null) {
						e._ErrorCode = myEx.ErrorCode();
						e._Description = myEx.GetDescription();
					}
					AddNamespaceCompleted(this, e);
				}
			}
		});
}


		/// <summary>
		/// Four keys are answered locally before any license check: NodeID from the node identity
		/// helper, fixed BuildInfo and MajorVersion strings, and LicenseInfo from the license
		/// manager with the current rtk. Every other string is gated and then passed to the
		/// client's Config.
		/// </summary>
		public string Config(string configurationString) {
			if (configurationString == "NodeID")
				return Asn1Codec.NodeIdentity.GetNodeId();
			if (configurationString == "BuildInfo")
				return "20.0.8131";
			if (configurationString == "MajorVersion")
				return "20";
			if (configurationString == "LicenseInfo")
				return Asn1Codec.LicenseManager.GetLicenseInfo(61, typeof(Webdav), rtk, "");
			if (rtk_pass==false) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			try { return obj.Config(configurationString);  }
			catch(Asn1Codec.MailException ex) { throw new IPWorksWebdavException(ex); }
		}


		/// <summary>
		/// Forwards both URIs to the client's Copy in the order given, source first.
		/// </summary>
		public void CopyResource(string sourceResourceURI, string destinationResourceURI) {
			if (rtk_pass==false) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			try { obj.Copy(sourceResourceURI, destinationResourceURI);  }
			catch(Asn1Codec.MailException ex) { throw new IPWorksWebdavException(ex); }
		}

		/// <summary>
		/// Same pattern as AddNamespaceAsync; when no CopyResourceCompleted handler is attached, a
		/// captured MailException is not reported anywhere.
		/// </summary>
		public Task CopyResourceAsync(string sourceResourceURI, string destinationResourceURI) {
			if (rtk_pass==false) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			if (asyncMethodName.Length > 0) {
				throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			}
			asyncMethodName = "CopyResourceAsync";
		return Task.Run(() => {
			Asn1Codec.MailException myEx = null;

			try { obj.Copy(sourceResourceURI, destinationResourceURI); }
			catch(Asn1Codec.MailException myException) { myEx = myException; }
			finally {
				asyncMethodName = "";
				if (CopyResourceCompleted != null) {
					WebdavAsyncCompletedEventArgs e = new WebdavAsyncCompletedEventArgs();
					if (myEx != null) {
						e._ErrorCode = myEx.ErrorCode();
						e._Description = myEx.GetDescription();
					}
					CopyResourceCompleted(this, e);
				}
			}
		});
}


		/// <summary>
		/// Forwards to the client's Delete2 with the URI unchanged.
		/// </summary>
		public void DeleteResource(string resourceURI) {
			if (rtk_pass==false) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			try { obj.Delete2(resourceURI);  }
			catch(Asn1Codec.MailException ex) { throw new IPWorksWebdavException(ex); }
		}

		/// <summary>
		/// Guarded by the shared asyncMethodName, so it cannot overlap any other Async call on this
		/// instance.
		/// </summary>
		public Task DeleteResourceAsync(string resourceURI) {
			if (rtk_pass==false) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			if (asyncMethodName.Length > 0) {
				throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			}
			asyncMethodName = "DeleteResourceAsync";
		return Task.Run(() => {
			Asn1Codec.MailException myEx = null;

			try { obj.Delete2(resourceURI); }
			catch(Asn1Codec.MailException myException) { myEx = myException; }
			finally {
				asyncMethodName = "";
				if (DeleteResourceCompleted != null) {
					WebdavAsyncCompletedEventArgs e = new WebdavAsyncCompletedEventArgs();
					if (myEx != null) {
						e._ErrorCode = myEx.ErrorCode();
						e._Description = myEx.GetDescription();
					}
					DeleteResourceCompleted(this, e);
				}
			}
		});
}


		/// <summary>
		/// Forwards to the client's WaitBriefly; takes no arguments and returns nothing.
		/// </summary>
		public void DoEvents() {
			if (rtk_pass==false) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			try { obj.WaitBriefly();  }
			catch(Asn1Codec.MailException ex) { throw new IPWorksWebdavException(ex); }
		}


		/// <summary>
		/// Forwards to the client's FindProperties with the URI unchanged.
		/// </summary>
		public void FindProperties(string resourceURI) {
			if (rtk_pass==false) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			try { obj.FindProperties(resourceURI);  }
			catch(Asn1Codec.MailException ex) { throw new IPWorksWebdavException(ex); }
		}

		/// <summary>
		/// Results produced during the call reach subscribers through the ordinary events raised by
		/// the client, while FindPropertiesCompleted only carries the error fields.
		/// </summary>
		public Task FindPropertiesAsync(string resourceURI) {
			if (rtk_pass==false) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			if (asyncMethodName.Length > 0) {
				throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			}
			asyncMethodName = "FindPropertiesAsync";
		return Task.Run(() => {
			Asn1Codec.MailException myEx = null;

			try { obj.FindProperties(resourceURI); }
			catch(Asn1Codec.MailException myException) { myEx = myException; }
			finally {
				asyncMethodName = "";
				if (FindPropertiesCompleted != null) {
					WebdavAsyncCompletedEventArgs e = new WebdavAsyncCompletedEventArgs();
					if (myEx != null) {
						e._ErrorCode = myEx.ErrorCode();
						e._Description = myEx.GetDescription();
					}
					FindPropertiesCompleted(this, e);
				}
			}
		});
}


		/// <summary>
		/// Forwards to the client's GetPropertyNames, a different client method from the one
		/// FindProperties uses.
		/// </summary>
		public void FindPropertyNames(string resourceURI) {
			if (rtk_pass==false) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			try { obj.GetPropertyNames(resourceURI);  }
			catch(Asn1Codec.MailException ex) { throw new IPWorksWebdavException(ex); }
		}

		/// <summary>
		/// Same busy guard and error capture as the other Async methods; the task returns no value.
		/// </summary>
		public Task FindPropertyNamesAsync(string resourceURI) {
			if (rtk_pass==false) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			if (asyncMethodName.Length > 0) {
				throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			}
			asyncMethodName = "FindPropertyNamesAsync";
		return Task.Run(() => {
			Asn1Codec.MailException myEx = null;

			try { obj.GetPropertyNames(resourceURI); }
			catch(Asn1Codec.MailException myException) { myEx = myException; }
			finally {
				asyncMethodName = "";
				if (FindPropertyNamesCompleted != null) {
					WebdavAsyncCompletedEventArgs e = new WebdavAsyncCompletedEventArgs();
					if (myEx != null) {
						e._ErrorCode = myEx.ErrorCode();
						e._Description = myEx.GetDescription();
					}
					FindPropertyNamesCompleted(this, e);
				}
			}
		});
}


		/// <summary>
		/// Returns the client's value for propertyName directly, or throws IPWorksWebdavException
		/// when the client fails.
		/// </summary>
		public string GetProperty(string propertyName) {
			if (rtk_pass==false) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			try { return obj.GetPropertyValue(propertyName);  }
			catch(Asn1Codec.MailException ex) { throw new IPWorksWebdavException(ex); }
		}

		/// <summary>
		/// Unlike the other Async methods, the task carries a result: the property value on
		/// success, or null when the client throws a MailException, with the error only in
		/// GetPropertyCompleted's args.
		/// </summary>
		public Task<string> GetPropertyAsync(string propertyName) {
			if (rtk_pass==false) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			if (asyncMethodName.Length > 0) {
				throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			}
			asyncMethodName = "GetPropertyAsync";
		return Task.Run<string>(() => {
			Asn1Codec.MailException myEx = null;
			// Starts as null so the catch branch has a defined value to return; the finally block
			// still runs after either return.
			string retVal = null;

			try { return retVal=obj.GetPropertyValue(propertyName);  }
			catch(Asn1Codec.MailException myException) { myEx = myException; return retVal; }
			finally {
				asyncMethodName = "";
				if (GetPropertyCompleted != null) {
					WebdavAsyncCompletedEventArgs e = new WebdavAsyncCompletedEventArgs();
					if (myEx != null) {
						e._ErrorCode = myEx.ErrorCode();
						e._Description = myEx.GetDescription();
					}
					GetPropertyCompleted(this, e);
				}
			}
		});
}


		/// <summary>
		/// Forwards to the client's Get2 with the URI unchanged.
		/// </summary>
		public void GetResource(string resourceURI) {
			if (rtk_pass==false) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			try { obj.Get2(resourceURI);  }
			catch(Asn1Codec.MailException ex) { throw new IPWorksWebdavException(ex); }
		}

		/// <summary>
		/// Same busy guard as the other Async methods; GetResourceCompleted is raised whether or
		/// not the client call succeeded.
		/// </summary>
		public Task GetResourceAsync(string resourceURI) {
			if (rtk_pass==false) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			if (asyncMethodName.Length > 0) {
				throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			}
			asyncMethodName = "GetResourceAsync";
		return Task.Run(() => {
			Asn1Codec.MailException myEx = null;

			try { obj.Get2(resourceURI); }
			catch(Asn1Codec.MailException myException) { myEx = myException; }
			finally {
				asyncMethodName = "";
				if (GetResourceCompleted != null) {
					WebdavAsyncCompletedEventArgs e = new WebdavAsyncCompletedEventArgs();
					if (myEx != null) {
						e._ErrorCode = myEx.ErrorCode();
						e._Description = myEx.GetDescription();
					}
					GetResourceCompleted(this, e);
				}
			}
		});
}


		/// <summary>
		/// Not gated by asyncMethodName, so it can be called while an Async operation is still in
		/// flight.
		/// </summary>
		public void Interrupt() {
			if (rtk_pass==false) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			try { obj.Interrupt();  }
			catch(Asn1Codec.MailException ex) { throw new IPWorksWebdavException(ex); }
		}


		/// <summary>
		/// Forwards to the client's FindAllProperties with the URI unchanged.
		/// </summary>
		public void ListDirectory(string resourceURI) {
			if (rtk_pass==false) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			try { obj.FindAllProperties(resourceURI);  }
			catch(Asn1Codec.MailException ex) { throw new IPWorksWebdavException(ex); }
		}

		/// <summary>
		/// Its completion event, ListDirectoryCompleted, is raised after the client's
		/// FindAllProperties call returns or fails.
		/// </summary>
		public Task ListDirectoryAsync(string resourceURI) {
			if (rtk_pass==false) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			if (asyncMethodName.Length > 0) {
				throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			}
			asyncMethodName = "ListDirectoryAsync";
		return Task.Run(() => {
			Asn1Codec.MailException myEx = null;

			try { obj.FindAllProperties(resourceURI); }
			catch(Asn1Codec.MailException myException) { myEx = myException; }
			finally {
				asyncMethodName = "";
				if (ListDirectoryCompleted != null) {
					WebdavAsyncCompletedEventArgs e = new WebdavAsyncCompletedEventArgs();
					if (myEx != null) {
						e._ErrorCode = myEx.ErrorCode();
						e._Description = myEx.GetDescription();
					}
					ListDirectoryCompleted(this, e);
				}
			}
		});
}


		/// <summary>
		/// Takes only the URI; none of the LockOwner, LockScope, LockType or LockTimeout values is
		/// passed as an argument here.
		/// </summary>
		public void LockResource(string resourceURI) {
			if (rtk_pass==false) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			try { obj.Lock(resourceURI);  }
			catch(Asn1Codec.MailException ex) { throw new IPWorksWebdavException(ex); }
		}

		/// <summary>
		/// Same busy guard and error capture as the other Async methods, raising
		/// LockResourceCompleted at the end.
		/// </summary>
		public Task LockResourceAsync(string resourceURI) {
			if (rtk_pass==false) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			if (asyncMethodName.Length > 0) {
				throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			}
			asyncMethodName = "LockResourceAsync";
		return Task.Run(() => {
			Asn1Codec.MailException myEx = null;

			try { obj.Lock(resourceURI); }
			catch(Asn1Codec.MailException myException) { myEx = myException; }
			finally {
				asyncMethodName = "";
				if (LockResourceCompleted != null) {
					WebdavAsyncCompletedEventArgs e = new WebdavAsyncCompletedEventArgs();
					if (myEx != null) {
						e._ErrorCode = myEx.ErrorCode();
						e._Description = myEx.GetDescription();
					}
					LockResourceCompleted(this, e);
				}
			}
		});
}


		/// <summary>
		/// Forwards to the client's MakeCollection with the URI unchanged.
		/// </summary>
		public void MakeDirectory(string resourceURI) {
			if (rtk_pass==false) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			try { obj.MakeCollection(resourceURI);  }
			catch(Asn1Codec.MailException ex) { throw new IPWorksWebdavException(ex); }
		}

		/// <summary>
		/// Uses MakeDirectoryCompleted for its result; a success leaves the args' error fields at
		/// their defaults.
		/// </summary>
		public Task MakeDirectoryAsync(string resourceURI) {
			if (rtk_pass==false) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			if (asyncMethodName.Length > 0) {
				throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			}
			asyncMethodName = "MakeDirectoryAsync";
		return Task.Run(() => {
			Asn1Codec.MailException myEx = null;

			try { obj.MakeCollection(resourceURI); }
			catch(Asn1Codec.MailException myException) { myEx = myException; }
			finally {
				asyncMethodName = "";
				if (MakeDirectoryCompleted != null) {
					WebdavAsyncCompletedEventArgs e = new WebdavAsyncCompletedEventArgs();
					if (myEx != null) {
						e._ErrorCode = myEx.ErrorCode();
						e._Description = myEx.GetDescription();
					}
					MakeDirectoryCompleted(this, e);
				}
			}
		});
}


		/// <summary>
		/// Forwards both URIs to the client's Move in the order given, source first.
		/// </summary>
		public void MoveResource(string sourceResourceURI, string destinationResourceURI) {
			if (rtk_pass==false) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			try { obj.Move(sourceResourceURI, destinationResourceURI);  }
			catch(Asn1Codec.MailException ex) { throw new IPWorksWebdavException(ex); }
		}

		/// <summary>
		/// Both URIs are captured by the lambda and read when the task runs, not when this method
		/// is called.
		/// </summary>
		public Task MoveResourceAsync(string sourceResourceURI, string destinationResourceURI) {
			if (rtk_pass==false) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			if (asyncMethodName.Length > 0) {
				throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			}
			asyncMethodName = "MoveResourceAsync";
		return Task.Run(() => {
			Asn1Codec.MailException myEx = null;

			try { obj.Move(sourceResourceURI, destinationResourceURI); }
			catch(Asn1Codec.MailException myException) { myEx = myException; }
			finally {
				asyncMethodName = "";
				if (MoveResourceCompleted != null) {
					WebdavAsyncCompletedEventArgs e = new WebdavAsyncCompletedEventArgs();
					if (myEx != null) {
						e._ErrorCode = myEx.ErrorCode();
						e._Description = myEx.GetDescription();
					}
					MoveResourceCompleted(this, e);
				}
			}
		});
}


		/// <summary>
		/// Takes only the URI and forwards it to the client's PatchProperties.
		/// </summary>
		public void PatchProperties(string resourceURI) {
			if (rtk_pass==false) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			try { obj.PatchProperties(resourceURI);  }
			catch(Asn1Codec.MailException ex) { throw new IPWorksWebdavException(ex); }
		}

		/// <summary>
		/// Same pattern as the other Async methods, raising PatchPropertiesCompleted in the finally
		/// block.
		/// </summary>
		public Task PatchPropertiesAsync(string resourceURI) {
			if (rtk_pass==false) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			if (asyncMethodName.Length > 0) {
				throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			}
			asyncMethodName = "PatchPropertiesAsync";
		return Task.Run(() => {
			Asn1Codec.MailException myEx = null;

			try { obj.PatchProperties(resourceURI); }
			catch(Asn1Codec.MailException myException) { myEx = myException; }
			finally {
				asyncMethodName = "";
				if (PatchPropertiesCompleted != null) {
					WebdavAsyncCompletedEventArgs e = new WebdavAsyncCompletedEventArgs();
					if (myEx != null) {
						e._ErrorCode = myEx.ErrorCode();
						e._Description = myEx.GetDescription();
					}
					PatchPropertiesCompleted(this, e);
				}
			}
		});
}


		/// <summary>
		/// Passes resourceURI and the postData array to the client's Put; the array is handed over
		/// as is.
		/// </summary>
		public void PostToResource(string resourceURI, byte[] postData) {
			if (rtk_pass==false) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			try { obj.Put(resourceURI, postData);  }
			catch(Asn1Codec.MailException ex) { throw new IPWorksWebdavException(ex); }
		}

		/// <summary>
		/// postData is captured by reference in the lambda, so changes the caller makes to the
		/// array before the task runs can reach the client.
		/// </summary>
		public Task PostToResourceAsync(string resourceURI, byte[] postData) {
			if (rtk_pass==false) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			if (asyncMethodName.Length > 0) {
				throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			}
			asyncMethodName = "PostToResourceAsync";
		return Task.Run(() => {
			Asn1Codec.MailException myEx = null;

			try { obj.Put(resourceURI, postData); }
			catch(Asn1Codec.MailException myException) { myEx = myException; }
			finally {
				asyncMethodName = "";
				if (PostToResourceCompleted != null) {
					WebdavAsyncCompletedEventArgs e = new WebdavAsyncCompletedEventArgs();
					if (myEx != null) {
						e._ErrorCode = myEx.ErrorCode();
						e._Description = myEx.GetDescription();
					}
					PostToResourceCompleted(this, e);
				}
			}
		});
}


		/// <summary>
		/// Takes only the URI and forwards it to the client's PostResource.
		/// </summary>
		public void PutResource(string resourceURI) {
			if (rtk_pass==false) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			try { obj.PostResource(resourceURI);  }
			catch(Asn1Codec.MailException ex) { throw new IPWorksWebdavException(ex); }
		}

		/// <summary>
		/// Same busy guard and error capture as the other Async methods, raising
		/// PutResourceCompleted.
		/// </summary>
		public Task PutResourceAsync(string resourceURI) {
			if (rtk_pass==false) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			if (asyncMethodName.Length > 0) {
				throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			}
			asyncMethodName = "PutResourceAsync";
		return Task.Run(() => {
			Asn1Codec.MailException myEx = null;

			try { obj.PostResource(resourceURI); }
			catch(Asn1Codec.MailException myException) { myEx = myException; }
			finally {
				asyncMethodName = "";
				if (PutResourceCompleted != null) {
					WebdavAsyncCompletedEventArgs e = new WebdavAsyncCompletedEventArgs();
					if (myEx != null) {
						e._ErrorCode = myEx.ErrorCode();
						e._Description = myEx.GetDescription();
					}
					PutResourceCompleted(this, e);
				}
			}
		});
}


		/// <summary>
		/// Does not touch asyncMethodName, so a Reset during an Async operation leaves the busy
		/// guard set until that task's finally block clears it.
		/// </summary>
		public void Reset() {
			if (rtk_pass==false) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			try { obj.Reset();  }
			catch(Asn1Codec.MailException ex) { throw new IPWorksWebdavException(ex); }
		}


		/// <summary>
		/// Adapts the .NET Stream through Support.StreamAdapter.FromStream before handing it to the
		/// client.
		/// </summary>
		public void SetDownloadStream(Stream downloadStream) {
			if (rtk_pass==false) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			try { obj.SetDownloadStream(Support.StreamAdapter.FromStream(downloadStream));  }
			catch(Asn1Codec.MailException ex) { throw new IPWorksWebdavException(ex); }
		}

		/// <summary>
		/// Forwards the name and value pair to the client's SetProperty unchanged.
		/// </summary>
		public void SetProperty(string propertyName, string propertyValue) {
			if (rtk_pass==false) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			try { obj.SetProperty(propertyName, propertyValue);  }
			catch(Asn1Codec.MailException ex) { throw new IPWorksWebdavException(ex); }
		}

		/// <summary>
		/// Name and value are captured by the lambda and sent to the client when the task runs.
		/// </summary>
		public Task SetPropertyAsync(string propertyName, string propertyValue) {
			if (rtk_pass==false) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			if (asyncMethodName.Length > 0) {
				throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			}
			asyncMethodName = "SetPropertyAsync";
		return Task.Run(() => {
			Asn1Codec.MailException myEx = null;

			try { obj.SetProperty(propertyName, propertyValue); }
			catch(Asn1Codec.MailException myException) { myEx = myException; }
			finally {
				asyncMethodName = "";
				if (SetPropertyCompleted != null) {
					WebdavAsyncCompletedEventArgs e = new WebdavAsyncCompletedEventArgs();
					if (myEx != null) {
						e._ErrorCode = myEx.ErrorCode();
						e._Description = myEx.GetDescription();
					}
					SetPropertyCompleted(this, e);
				}
			}
		});
}


		/// <summary>
		/// Same adaptation as SetDownloadStream, but passed to the client's SetUploadStream2.
		/// </summary>
		public void SetUploadStream(Stream uploadStream) {
			if (rtk_pass==false) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			try { obj.SetUploadStream2(Support.StreamAdapter.FromStream(uploadStream));  }
			catch(Asn1Codec.MailException ex) { throw new IPWorksWebdavException(ex); }
		}


		/// <summary>
		/// Forwards to the client's Unlock with the URI unchanged.
		/// </summary>
		public void UnLockResource(string resourceURI) {
			if (rtk_pass==false) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			try { obj.Unlock(resourceURI);  }
			catch(Asn1Codec.MailException ex) { throw new IPWorksWebdavException(ex); }
		}

		/// <summary>
		/// Last of the Async methods; like the others it clears asyncMethodName before raising
		/// UnLockResourceCompleted.
		/// </summary>
		public Task UnLockResourceAsync(string resourceURI) {
			if (rtk_pass==false) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			if (asyncMethodName.Length > 0) {
				throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			}
			asyncMethodName = "UnLockResourceAsync";
		return Task.Run(() => {
			Asn1Codec.MailException myEx = null;

			try { obj.Unlock(resourceURI); }
			catch(Asn1Codec.MailException myException) { myEx = myException; }
			finally {
				asyncMethodName = "";
				if (UnLockResourceCompleted != null) {
					WebdavAsyncCompletedEventArgs e = new WebdavAsyncCompletedEventArgs();
					if (myEx != null) {
						e._ErrorCode = myEx.ErrorCode();
						e._Description = myEx.GetDescription();
					}
					UnLockResourceCompleted(this, e);
				}
			}
		});
}

#endregion

	}


}
