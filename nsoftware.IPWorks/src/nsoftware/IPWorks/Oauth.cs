/*
 * Exposes an OAuth client as a designer-friendly Component by wrapping one Asn1Codec.OAuthClient
 * instance that holds all of the real state. Each public property is a direct getter or setter on
 * that client. Each public method runs a one-time license check and then forwards the call. Any
 * Asn1Codec.MailException the client raises is rethrown as IPWorksOauthException. The client
 * reports progress back through the Fire methods, which build event-argument objects, raise the
 * public events, and copy editable values back through single-element arrays. Each Async method
 * runs the same client call on a thread-pool task. Only one Async call may be pending at a time,
 * and it reports completion through a matching Completed event.
 */
using System;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;



namespace nsoftware.IPWorks {
	/// <summary>
	/// The instance passes itself to the client as the event sink. Client callbacks therefore
	/// arrive on the public Fire methods below, on whatever thread the client uses when it raises
	/// them.
	/// </summary>
	public class Oauth : Component, Asn1Codec.IOAuthEvents, Asn1Codec.ISslEvents {
		/// <summary>
		/// This is the wrapped client that every property and method reads or writes. The
		/// constructor creates it before any property can be touched, and MyDispose releases it.
		/// Nothing here recreates it after disposal.
		/// </summary>
		private Asn1Codec.OAuthClient obj;
		/// <summary>
		/// This object is created first in the constructor and handed to the client at creation.
		/// SyncRoot reads and writes the client's sync root rather than this field.
		/// </summary>
		private object syncObj;

		/// <summary>
		/// Holds the runtime key. It is filled from the constructor argument, from the
		/// RuntimeLicense setter, or lazily by the RuntimeLicense getter. DoLicenseCheck passes it
		/// to the license manager.
		/// </summary>
		private string rtk;
		/// <summary>
		/// Once this is true, every public method skips DoLicenseCheck. It becomes true when the
		/// constructor is given a non-empty key, or after the first successful return from
		/// DoLicenseCheck in any method.
		/// </summary>
		private bool rtk_pass;

		/// <summary>
		/// Releases the wrapped client. Dispose calls this inside a try block so that base.Dispose
		/// still runs if releasing the client throws.
		/// </summary>
		private void MyDispose() {
			obj.Dispose();
		}

		protected override void Dispose(bool disposing) {
			try {
				this.MyDispose();
			} finally {
				base.Dispose(disposing);
			}
		}

		/// <summary>
		/// Only LicenseException is caught here. It becomes a title and message for
		/// ShowTrialDialog, and rtk_pass is then set. Any other exception type escapes to the
		/// caller before the caller sets rtk_pass. In that case the flag stays false, and the next
		/// method call repeats the check.
		/// </summary>
		private void DoLicenseCheck() {
			try {
				Asn1Codec.LicenseManager.CheckLicense(75, typeof(Oauth), rtk);
			} catch(Asn1Codec.LicenseException ce) {
				string title = "IPWorks 2020 (" + "Oauth" + ")";
				string error = ce.Message;
				ShowTrialDialog(error, title);
				rtk_pass = true;
			}
		}

		#nullable enable
		private void ShowTrialDialog(string error, String title) {
		}
		#nullable disable

		/// <summary>
		/// Passes an empty key to the main constructor. With no key, nothing is checked at
		/// construction, and the license check is deferred to the first method call.
		/// </summary>
		public Oauth() : this("") {}

		/// <summary>
		/// Stored only by the constructor that takes a context object.
		/// </summary>
		private object? uiContext;
		private static bool IsAndroid;
		private static System.Reflection.Assembly UIAssembly;

		/// <summary>
		/// Runs the full default initialisation through this("") first, then records the context.
		/// The context is therefore set after the client already exists.
		/// </summary>
		public Oauth(object context) : this("") {
			this.uiContext = context;
		}

		#nullable enable
		/// <summary>
		/// Names the Async method whose task is still running. An empty string means none is
		/// pending. Each Async method fills this in before starting its task, and the task's
		/// finally block clears it. A second Async call made while this is non-empty throws
		/// immediately.
		/// </summary>
		private string asyncMethodName = "";

		/// <summary>
		/// Builds the client and then resets its settings to values that match the DefaultValue
		/// attributes on the properties below: empty strings, the application profile, no
		/// redirects, the authorization-code grant, a Timeout of 60 and a WebServerPort of 0. A
		/// property holding one of these values is treated as unchanged by designer serialisation.
		/// </summary>
		public Oauth(string? rtk) {
			try {
				syncObj = new object();
				// The cast selects the IOAuthEvents interface, so the client's OAuth callbacks are
				// routed to this instance. syncObj must already exist at this point, because it is
				// passed along with the sink.
				this.obj = new Asn1Codec.OAuthClient((Asn1Codec.IOAuthEvents) this, syncObj);
				obj.SetAccessToken(""); //AccessToken
				obj.SetScope(""); //AuthorizationScope
				obj.SetClientId(""); //ClientId
				obj.SetClientProfile((int) OauthClientProfiles.cfApplication); //ClientProfile
				obj.SetClientSecret(""); //ClientSecret
				obj.SetFollowRedirects((int) OauthFollowRedirects.frNever); //FollowRedirects
				obj.SetGrantType((int) OauthGrantTypes.ogtAuthorizationCode); //GrantType
				obj.SetRefreshToken(""); //RefreshToken
				obj.SetRedirectUri(""); //ReturnURL
				obj.SetServerAuthUrl(""); //ServerAuthURL
				obj.SetServerTokenUrl(""); //ServerTokenURL
				obj.SetTimeoutCount(60); //Timeout
				obj.SetListenPort(0); //WebServerPort
				obj.SetHttps(false); //WebServerSSLEnabled
			}
			catch(Asn1Codec.MailException ex) { 
			}
			// A non-empty key is stored and checked right away, and rtk_pass is then set so that
			// later method calls skip the check. A null or empty key leaves rtk_pass false, so the
			// first method call performs the check instead.
			if (rtk != null && rtk.Length > 0) {
				this.rtk = rtk;
				DoLicenseCheck();
				rtk_pass = true;
			}
		}
		#nullable disable
		[global::System.ComponentModel.DefaultValue("")]
		[global::System.ComponentModel.Category("OAuth")]
		[global::System.ComponentModel.Description("Runtime license key (derived automatically from the development license).")]
		public string RuntimeLicense {
			// Returns a stored non-empty key as is. Otherwise it asks the license manager for one
			// and stores the result in rtk, so later reads and DoLicenseCheck use the fetched key.
			// The size value passed by reference is not read afterwards. Any exception during the
			// lookup is swallowed, and a null result becomes "".
			get {
				if (rtk != null && rtk.Length > 0)  {
					return rtk;
				}
				try {
					int size = 0;
					rtk = Asn1Codec.LicenseManager.GetRuntimeLicense(75, typeof(Oauth), ref size);
				} catch (System.Exception) { }
				if (rtk != null) {
					return rtk;
				}
				return "";
			}
			// A null or empty value is ignored and the previous key stays in place. The value "-"
			// clears the key: it is non-empty, so the first branch stores "-", and the second
			// branch then replaces it with null. After that, the getter fetches a key from the
			// license manager again.
			set {
				if (value != null && value.Length > 0) {
					rtk = value; 
				}
				if (value == "-") {
					rtk = null;
				}
			}
		}

		[global::System.ComponentModel.Description("Information about the component. Click to visit the product web page.")]
		[global::System.ComponentModel.DefaultValue("IPWorks 2020 - www.vendor.example")]
		public string About {
			// Returns a fixed build string. The setter discards its value, so assigning About, for
			// example from serialised designer state, changes nothing.
			get {
				return "IPWorks 2020 [Build 8131]";
			}
			set {}
		}

		/// <summary>Fired immediately after a connection completes (or fails).</summary>
		public delegate void OnConnectedHandler(object sender, OauthConnectedEventArgs e);
		[global::System.ComponentModel.Description("Fired immediately after a connection completes (or fails).")]
		public event OnConnectedHandler OnConnected;

		/// <summary>
		/// The pattern shared by most Fire methods works like this. With no subscriber it returns
		/// before building any arguments. The client's charset is copied in so the arguments can
		/// decode text. An exception thrown by a handler is wrapped with code -1, reported to the
		/// Error event through ReportEventError, and then passed to the client's ReportError
		/// instead of escaping to the client's caller.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireConnected(int statusCode, string description) {
			if (OnConnected == null) return;
			OauthConnectedEventArgs e = new OauthConnectedEventArgs();
			e.Charset = obj.GetCharset();
			e._StatusCode = statusCode;
			e._Description = description;
			try {
				OnConnected(this, e);
			} catch (System.Exception ex) {
				Asn1Codec.MailException err = new Asn1Codec.MailException(ex, -1, "An unhandled error occurred in the Connected event handler: " + ex.Message);
				ReportEventError(err);
				obj.ReportError(err);
			}
		}

		/// <summary>Fired to indicate changes in connection state.</summary>
		public delegate void OnConnectionStatusHandler(object sender, OauthConnectionStatusEventArgs e);
		[global::System.ComponentModel.Description("Fired to indicate changes in connection state.")]
		public event OnConnectionStatusHandler OnConnectionStatus;

		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireConnectionStatus(string connectionEvent, int statusCode, string description) {
			if (OnConnectionStatus == null) return;
			OauthConnectionStatusEventArgs e = new OauthConnectionStatusEventArgs();
			e.Charset = obj.GetCharset();
			e._ConnectionEvent = connectionEvent;
			e._StatusCode = statusCode;
			e._Description = description;
			try {
				OnConnectionStatus(this, e);
			} catch (System.Exception ex) {
				Asn1Codec.MailException err = new Asn1Codec.MailException(ex, -1, "An unhandled error occurred in the ConnectionStatus event handler: " + ex.Message);
				ReportEventError(err);
				obj.ReportError(err);
			}
		}

		/// <summary>Fired when a connection is closed.</summary>
		public delegate void OnDisconnectedHandler(object sender, OauthDisconnectedEventArgs e);
		[global::System.ComponentModel.Description("Fired when a connection is closed.")]
		public event OnDisconnectedHandler OnDisconnected;

		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireDisconnected(int statusCode, string description) {
			if (OnDisconnected == null) return;
			OauthDisconnectedEventArgs e = new OauthDisconnectedEventArgs();
			e.Charset = obj.GetCharset();
			e._StatusCode = statusCode;
			e._Description = description;
			try {
				OnDisconnected(this, e);
			} catch (System.Exception ex) {
				Asn1Codec.MailException err = new Asn1Codec.MailException(ex, -1, "An unhandled error occurred in the Disconnected event handler: " + ex.Message);
				ReportEventError(err);
				obj.ReportError(err);
			}
		}

		/// <summary>Fired when a document finishes transferring.</summary>
		public delegate void OnEndTransferHandler(object sender, OauthEndTransferEventArgs e);
		[global::System.ComponentModel.Description("Fired when a document finishes transferring.")]
		public event OnEndTransferHandler OnEndTransfer;

		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireEndTransfer(int direction) {
			if (OnEndTransfer == null) return;
			OauthEndTransferEventArgs e = new OauthEndTransferEventArgs();
			e.Charset = obj.GetCharset();
			e._Direction = direction;
			try {
				OnEndTransfer(this, e);
			} catch (System.Exception ex) {
				Asn1Codec.MailException err = new Asn1Codec.MailException(ex, -1, "An unhandled error occurred in the EndTransfer event handler: " + ex.Message);
				ReportEventError(err);
				obj.ReportError(err);
			}
		}

		/// <summary>Information about errors during data delivery.</summary>
		public delegate void OnErrorHandler(object sender, OauthErrorEventArgs e);
		[global::System.ComponentModel.Description("Information about errors during data delivery.")]
		public event OnErrorHandler OnError;

		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireError(int errorCode, string description) {
			if (OnError == null) return;
			OauthErrorEventArgs e = new OauthErrorEventArgs();
			e.Charset = obj.GetCharset();
			e._ErrorCode = errorCode;
			e._Description = description;
			try {
				OnError(this, e);
			} catch (System.Exception ex) {
				Asn1Codec.MailException err = new Asn1Codec.MailException(ex, -1, "An unhandled error occurred in the Error event handler: " + ex.Message);
				obj.ReportError(err);
			}
		}

		/// <summary>Fired every time a header line comes in.</summary>
		public delegate void OnHeaderHandler(object sender, OauthHeaderEventArgs e);
		[global::System.ComponentModel.Description("Fired every time a header line comes in.")]
		public event OnHeaderHandler OnHeader;

		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireHeader(string field, string value) {
			if (OnHeader == null) return;
			OauthHeaderEventArgs e = new OauthHeaderEventArgs();
			e.Charset = obj.GetCharset();
			e._Field = field;
			e._Value = value;
			try {
				OnHeader(this, e);
			} catch (System.Exception ex) {
				Asn1Codec.MailException err = new Asn1Codec.MailException(ex, -1, "An unhandled error occurred in the Header event handler: " + ex.Message);
				ReportEventError(err);
				obj.ReportError(err);
			}
		}

		/// <summary>Fires before launching a browser with the authorization URL.</summary>
		public delegate void OnLaunchBrowserHandler(object sender, OauthLaunchBrowserEventArgs e);
		[global::System.ComponentModel.Description("Fires before launching a browser with the authorization URL.")]
		public event OnLaunchBrowserHandler OnLaunchBrowser;

		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireLaunchBrowser(string[] URL, string[] command) {
			if (OnLaunchBrowser == null) return;
			OauthLaunchBrowserEventArgs e = new OauthLaunchBrowserEventArgs();
			e.Charset = obj.GetCharset();
			e._URL = URL[0];
			e._Command = command[0];
			try {
				OnLaunchBrowser(this, e);
			} catch (System.Exception ex) {
				Asn1Codec.MailException err = new Asn1Codec.MailException(ex, -1, "An unhandled error occurred in the LaunchBrowser event handler: " + ex.Message);
				ReportEventError(err);
				obj.ReportError(err);
			}
			URL[0] = e._URL;
			command[0] = e._Command;
		}

		/// <summary>Fires once for each log message.</summary>
		public delegate void OnLogHandler(object sender, OauthLogEventArgs e);
		[global::System.ComponentModel.Description("Fires once for each log message.")]
		public event OnLogHandler OnLog;

		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireLog(int logLevel, string message, string logType) {
			if (OnLog == null) return;
			OauthLogEventArgs e = new OauthLogEventArgs();
			e.Charset = obj.GetCharset();
			e._LogLevel = logLevel;
			e._Message = message;
			e._LogType = logType;
			try {
				OnLog(this, e);
			} catch (System.Exception ex) {
				Asn1Codec.MailException err = new Asn1Codec.MailException(ex, -1, "An unhandled error occurred in the Log event handler: " + ex.Message);
				ReportEventError(err);
				obj.ReportError(err);
			}
		}

		/// <summary>Fired when a redirection is received from the server.</summary>
		public delegate void OnRedirectHandler(object sender, OauthRedirectEventArgs e);
		[global::System.ComponentModel.Description("Fired when a redirection is received from the server.")]
		public event OnRedirectHandler OnRedirect;

		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireRedirect(string location, bool[] accept) {
			if (OnRedirect == null) return;
			OauthRedirectEventArgs e = new OauthRedirectEventArgs();
			e.Charset = obj.GetCharset();
			e._Location = location;
			e._Accept = accept[0];
			try {
				OnRedirect(this, e);
			} catch (System.Exception ex) {
				Asn1Codec.MailException err = new Asn1Codec.MailException(ex, -1, "An unhandled error occurred in the Redirect event handler: " + ex.Message);
				ReportEventError(err);
				obj.ReportError(err);
			}
			accept[0] = e._Accept;
		}

		/// <summary>Fires when the user is redirected to the embedded web server.</summary>
		public delegate void OnReturnURLHandler(object sender, OauthReturnURLEventArgs e);
		[global::System.ComponentModel.Description("Fires when the user is redirected to the embedded web server.")]
		public event OnReturnURLHandler OnReturnURL;

		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireReturnURL(string URLPath, string queryString, string[] responseHeaders, string[] responseBody) {
			if (OnReturnURL == null) return;
			OauthReturnURLEventArgs e = new OauthReturnURLEventArgs();
			e.Charset = obj.GetCharset();
			e._URLPath = URLPath;
			e._QueryString = queryString;
			e._ResponseHeaders = responseHeaders[0];
			e._ResponseBody = responseBody[0];
			try {
				OnReturnURL(this, e);
			} catch (System.Exception ex) {
				Asn1Codec.MailException err = new Asn1Codec.MailException(ex, -1, "An unhandled error occurred in the ReturnURL event handler: " + ex.Message);
				ReportEventError(err);
				obj.ReportError(err);
			}
			responseHeaders[0] = e._ResponseHeaders;
			responseBody[0] = e._ResponseBody;
		}

		/// <summary>Fired for every cookie set by the server.</summary>
		public delegate void OnSetCookieHandler(object sender, OauthSetCookieEventArgs e);
		[global::System.ComponentModel.Description("Fired for every cookie set by the server.")]
		public event OnSetCookieHandler OnSetCookie;

		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireSetCookie(string name, string value, string expires, string domain, string path, bool secure) {
			if (OnSetCookie == null) return;
			OauthSetCookieEventArgs e = new OauthSetCookieEventArgs();
			e.Charset = obj.GetCharset();
			e._Name = name;
			e._Value = value;
			e._Expires = expires;
			e._Domain = domain;
			e._Path = path;
			e._Secure = secure;
			try {
				OnSetCookie(this, e);
			} catch (System.Exception ex) {
				Asn1Codec.MailException err = new Asn1Codec.MailException(ex, -1, "An unhandled error occurred in the SetCookie event handler: " + ex.Message);
				ReportEventError(err);
				obj.ReportError(err);
			}
		}

		/// <summary>Fired after the server presents its certificate to the client.</summary>
		public delegate void OnSSLServerAuthenticationHandler(object sender, OauthSSLServerAuthenticationEventArgs e);
		[global::System.ComponentModel.Description("Fired after the server presents its certificate to the client.")]
		public event OnSSLServerAuthenticationHandler OnSSLServerAuthentication;

		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireSSLServerAuthentication(byte[] certEncoded, string certSubject, string certIssuer, string status, bool[] accept) {
			if (OnSSLServerAuthentication == null) return;
			OauthSSLServerAuthenticationEventArgs e = new OauthSSLServerAuthenticationEventArgs();
			e.Charset = obj.GetCharset();
			e._CertEncodedB = (byte[]) certEncoded;
			e._CertSubject = certSubject;
			e._CertIssuer = certIssuer;
			e._Status = status;
			e._Accept = accept[0];
			try {
				OnSSLServerAuthentication(this, e);
			} catch (System.Exception ex) {
				Asn1Codec.MailException err = new Asn1Codec.MailException(ex, -1, "An unhandled error occurred in the SSLServerAuthentication event handler: " + ex.Message);
				ReportEventError(err);
				obj.ReportError(err);
			}
			accept[0] = e._Accept;
		}

		/// <summary>Shows the progress of the secure connection.</summary>
		public delegate void OnSSLStatusHandler(object sender, OauthSSLStatusEventArgs e);
		[global::System.ComponentModel.Description("Shows the progress of the secure connection.")]
		public event OnSSLStatusHandler OnSSLStatus;

		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireSSLStatus(string message) {
			if (OnSSLStatus == null) return;
			OauthSSLStatusEventArgs e = new OauthSSLStatusEventArgs();
			e.Charset = obj.GetCharset();
			e._Message = message;
			try {
				OnSSLStatus(this, e);
			} catch (System.Exception ex) {
				Asn1Codec.MailException err = new Asn1Codec.MailException(ex, -1, "An unhandled error occurred in the SSLStatus event handler: " + ex.Message);
				ReportEventError(err);
				obj.ReportError(err);
			}
		}

		/// <summary>Fired when a document starts transferring (after the headers).</summary>
		public delegate void OnStartTransferHandler(object sender, OauthStartTransferEventArgs e);
		[global::System.ComponentModel.Description("Fired when a document starts transferring (after the headers).")]
		public event OnStartTransferHandler OnStartTransfer;

		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireStartTransfer(int direction) {
			if (OnStartTransfer == null) return;
			OauthStartTransferEventArgs e = new OauthStartTransferEventArgs();
			e.Charset = obj.GetCharset();
			e._Direction = direction;
			try {
				OnStartTransfer(this, e);
			} catch (System.Exception ex) {
				Asn1Codec.MailException err = new Asn1Codec.MailException(ex, -1, "An unhandled error occurred in the StartTransfer event handler: " + ex.Message);
				ReportEventError(err);
				obj.ReportError(err);
			}
		}

		/// <summary>Fired when the HTTP status line is received from the server.</summary>
		public delegate void OnStatusHandler(object sender, OauthStatusEventArgs e);
		[global::System.ComponentModel.Description("Fired when the HTTP status line is received from the server.")]
		public event OnStatusHandler OnStatus;

		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireStatus(string HTTPVersion, int statusCode, string description) {
			if (OnStatus == null) return;
			OauthStatusEventArgs e = new OauthStatusEventArgs();
			e.Charset = obj.GetCharset();
			e._HTTPVersion = HTTPVersion;
			e._StatusCode = statusCode;
			e._Description = description;
			try {
				OnStatus(this, e);
			} catch (System.Exception ex) {
				Asn1Codec.MailException err = new Asn1Codec.MailException(ex, -1, "An unhandled error occurred in the Status event handler: " + ex.Message);
				ReportEventError(err);
				obj.ReportError(err);
			}
		}

		/// <summary>Fired while a document transfers (delivers document).</summary>
		public delegate void OnTransferHandler(object sender, OauthTransferEventArgs e);
		[global::System.ComponentModel.Description("Fired while a document transfers (delivers document).")]
		public event OnTransferHandler OnTransfer;

		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireTransfer(int direction, long bytesTransferred, int percentDone, byte[] text) {
			if (OnTransfer == null) return;
			OauthTransferEventArgs e = new OauthTransferEventArgs();
			e.Charset = obj.GetCharset();
			e._Direction = direction;
			e._BytesTransferred = bytesTransferred;
			e._PercentDone = percentDone;
			e._TextB = (byte[]) text;
			try {
				OnTransfer(this, e);
			} catch (System.Exception ex) {
				Asn1Codec.MailException err = new Asn1Codec.MailException(ex, -1, "An unhandled error occurred in the Transfer event handler: " + ex.Message);
				ReportEventError(err);
				obj.ReportError(err);
			}
		}

		/// <summary>
		/// Raises the Error event directly from an exception that has already been wrapped, using
		/// its error code and description. It is skipped when no Error handler is attached, in
		/// which case only the client's ReportError sees the failure.
		/// </summary>
		private void ReportEventError(Asn1Codec.MailException ce) {
			if (OnError != null) {
				OauthErrorEventArgs args = new OauthErrorEventArgs();
				args._ErrorCode = ce.ErrorCode();
				args._Description = ce.GetDescription();
				this.OnError(this, args);
			}
		}

		/// <summary>Fired when AddParam has completed.</summary>
		public delegate void OnAddParamCompletedHandler(object sender, OauthAsyncCompletedEventArgs e);
		/// <summary>Fired when AddParam has completed.</summary>
		public event OnAddParamCompletedHandler AddParamCompleted;
		/// <summary>Fired when GetAuthorization has completed.</summary>
		public delegate void OnGetAuthorizationCompletedHandler(object sender, OauthAsyncCompletedEventArgs e);
		/// <summary>Fired when GetAuthorization has completed.</summary>
		public event OnGetAuthorizationCompletedHandler GetAuthorizationCompleted;
		/// <summary>Fired when GetAuthorizationURL has completed.</summary>
		public delegate void OnGetAuthorizationURLCompletedHandler(object sender, OauthAsyncCompletedEventArgs e);
		/// <summary>Fired when GetAuthorizationURL has completed.</summary>
		public event OnGetAuthorizationURLCompletedHandler GetAuthorizationURLCompleted;
		/// <summary>Fired when StartWebServer has completed.</summary>
		public delegate void OnStartWebServerCompletedHandler(object sender, OauthAsyncCompletedEventArgs e);
		/// <summary>Fired when StartWebServer has completed.</summary>
		public event OnStartWebServerCompletedHandler StartWebServerCompleted;
		/// <summary>Fired when StopWebServer has completed.</summary>
		public delegate void OnStopWebServerCompletedHandler(object sender, OauthAsyncCompletedEventArgs e);
		/// <summary>Fired when StopWebServer has completed.</summary>
		public event OnStopWebServerCompletedHandler StopWebServerCompleted;

		[Description("Gets or sets an object that can be used to synchronize access to this component.")]
		public object SyncRoot {
			// Both accessors go straight to the client. The object the client was given at
			// construction is syncObj, and the setter replaces whatever the client holds.
			get  { return this.obj.GetSyncRoot(); }
			set  { this.obj.SetSyncRoot(value); }
		}

		
		[Category("OAuth")]
		[Description("The access token returned by the authorization server.")]
		[DefaultValue("")]
		public string AccessToken
		{
			// This is the shape shared by every property: the client's value is returned or set
			// directly. Only Asn1Codec.MailException is translated to IPWorksOauthException, and
			// any other exception propagates unchanged.
			get {
				try {
					return(string) (obj.GetAccessToken());
				}
				catch(Asn1Codec.MailException ex) { 
					throw new IPWorksOauthException(ex); 
				}
			}
			set {
				try {
					obj.SetAccessToken(value);
				}
				catch(Asn1Codec.MailException ex) { 
					throw new IPWorksOauthException(ex); 
				}
			}
		}
			
		[Category("OAuth")]
		[Description("The authorization code that is exchanged for an access token.")]
		[DefaultValue("")]
		public string AuthorizationCode
		{
			// Stored on the client alongside the tokens. Nothing in this class reads it between
			// calls.
			get {
				try {
					return(string) (obj.GetAuthorizationCode());
				}
				catch(Asn1Codec.MailException ex) { 
					throw new IPWorksOauthException(ex); 
				}
			}
			set {
				try {
					obj.SetAuthorizationCode(value);
				}
				catch(Asn1Codec.MailException ex) { 
					throw new IPWorksOauthException(ex); 
				}
			}
		}
			
		[Category("OAuth")]
		[Description("The scope request or response parameter used during authorization.")]
		[DefaultValue("")]
		public string AuthorizationScope
		{
			// The public name differs from the client's accessor. This property reads and writes
			// the client's Scope, which the constructor initialises to "".
			get {
				try {
					return(string) (obj.GetScope());
				}
				catch(Asn1Codec.MailException ex) { 
					throw new IPWorksOauthException(ex); 
				}
			}
			set {
				try {
					obj.SetScope(value);
				}
				catch(Asn1Codec.MailException ex) { 
					throw new IPWorksOauthException(ex); 
				}
			}
		}
			
		[Category("OAuth")]
		[Description("The id of the client assigned when registering the application.")]
		[DefaultValue("")]
		public string ClientId
		{
			get {
				try {
					return(string) (obj.GetClientId());
				}
				catch(Asn1Codec.MailException ex) { 
					throw new IPWorksOauthException(ex); 
				}
			}
			set {
				try {
					obj.SetClientId(value);
				}
				catch(Asn1Codec.MailException ex) { 
					throw new IPWorksOauthException(ex); 
				}
			}
		}
			
		[Category("OAuth")]
		[Description("The type of client that is requesting authorization.")]
		[DefaultValue(OauthClientProfiles.cfApplication)]
		public OauthClientProfiles ClientProfile
		{
			// The value is stored on the client as an int and cast back to the enum on read. An
			// int that matches no defined member still casts without error.
			get {
				try {
					return(OauthClientProfiles) (obj.GetClientProfile());
				}
				catch(Asn1Codec.MailException ex) { 
					throw new IPWorksOauthException(ex); 
				}
			}
			set {
				try {
					obj.SetClientProfile((int) value);
				}
				catch(Asn1Codec.MailException ex) { 
					throw new IPWorksOauthException(ex); 
				}
			}
		}
			
		[Category("OAuth")]
		[Description("The secret value for the client assigned when registering the application.")]
		[DefaultValue("")]
		public string ClientSecret
		{
			get {
				try {
					return(string) (obj.GetClientSecret());
				}
				catch(Asn1Codec.MailException ex) { 
					throw new IPWorksOauthException(ex); 
				}
			}
			set {
				try {
					obj.SetClientSecret(value);
				}
				catch(Asn1Codec.MailException ex) { 
					throw new IPWorksOauthException(ex); 
				}
			}
		}
			
		[Category("OAuth")]
		[Description("Shows whether the component is connected.")]
		[DefaultValue(false)]
		public bool Connected
		{
			// Reading asks the client's IsConnected2. Writing passes the bool straight to
			// ConnectInternal, so assigning true or false both go to the same client call.
			get {
				try {
					return(bool) (obj.IsConnected2());
				}
				catch(Asn1Codec.MailException ex) { 
					throw new IPWorksOauthException(ex); 
				}
			}
			set {
				try {
					obj.ConnectInternal(value);
				}
				catch(Asn1Codec.MailException ex) { 
					throw new IPWorksOauthException(ex); 
				}
			}
		}
			
		[Category("OAuth")]
		[Description("Collection of cookies.")]
		public HTTPCookieList Cookies
		{
			// Each read builds a new HTTPCookieList around the client's cookie collection. Two
			// reads therefore return different wrapper objects over the same data.
			get {
				try {
					HTTPCookieList ret = new HTTPCookieList(obj.GetCookies(), false);
					return ret;
				}
				catch(Asn1Codec.MailException ex) { 
					throw new IPWorksOauthException(ex); 
				}
			}
		}
			
		[Category("OAuth")]
		[Description("A set of properties related to firewall access.")]
		public Firewall Firewall
		{
			// A null from the client becomes null, and anything else is wrapped anew on each read.
			// The setter unwraps the settings object, and assigning null passes null to the
			// client.
			get {
				try {
					Asn1Codec.FirewallSettings _val = (Asn1Codec.FirewallSettings) (obj.GetFirewall());
					return _val == null ? null : new Firewall(_val);
				}
				catch(Asn1Codec.MailException ex) { 
					throw new IPWorksOauthException(ex); 
				}
			}
			#nullable enable
			set {
				try {
					obj.SetFirewall(value == null ? null : (Asn1Codec.FirewallSettings) value.Unwrap());
				}
				catch(Asn1Codec.MailException ex) { 
					throw new IPWorksOauthException(ex); 
				}
			}
			#nullable disable
		}
		/// <summary>
		/// Follows the ComponentModel ShouldSerialize naming convention. The designer persists
		/// Firewall whenever the getter returns non-null, which builds a new wrapper for each
		/// check.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeFirewall() { return this.Firewall != null; }
			
		[Category("OAuth")]
		[Description("Determines what happens when the server issues a redirect.")]
		[DefaultValue(OauthFollowRedirects.frNever)]
		public OauthFollowRedirects FollowRedirects
		{
			// The enum and int conversion works as for ClientProfile. The constructor starts this
			// at frNever.
			get {
				try {
					return(OauthFollowRedirects) (obj.GetFollowRedirects());
				}
				catch(Asn1Codec.MailException ex) { 
					throw new IPWorksOauthException(ex); 
				}
			}
			set {
				try {
					obj.SetFollowRedirects((int) value);
				}
				catch(Asn1Codec.MailException ex) { 
					throw new IPWorksOauthException(ex); 
				}
			}
		}
			
		[Category("OAuth")]
		[Description("The OAuth grant type used to acquire an OAuth access token.")]
		[DefaultValue(OauthGrantTypes.ogtAuthorizationCode)]
		public OauthGrantTypes GrantType
		{
			// The constructor initialises this to ogtAuthorizationCode. It is converted through
			// int in both directions.
			get {
				try {
					return(OauthGrantTypes) (obj.GetGrantType());
				}
				catch(Asn1Codec.MailException ex) { 
					throw new IPWorksOauthException(ex); 
				}
			}
			set {
				try {
					obj.SetGrantType((int) value);
				}
				catch(Asn1Codec.MailException ex) { 
					throw new IPWorksOauthException(ex); 
				}
			}
		}
			
		[Category("OAuth")]
		[Description("The current status of the component.")]
		[DefaultValue(true)]
		public bool Idle
		{
			// Read-only. It reports the client's IsIdle state, and its DefaultValue is true.
			get {
				try {
					return(bool) (obj.IsIdle());
				}
				catch(Asn1Codec.MailException ex) { 
					throw new IPWorksOauthException(ex); 
				}
			}
		}
			
		[Category("OAuth")]
		[Description("The name of the local host or user-assigned IP interface through which connections are initiated or accepted.")]
		[DefaultValue("")]
		public string LocalHost
		{
			// Passed through to the client. Reset exists for recovering from failures caused by
			// this binding.
			get {
				try {
					return(string) (obj.GetLocalHost());
				}
				catch(Asn1Codec.MailException ex) { 
					throw new IPWorksOauthException(ex); 
				}
			}
			set {
				try {
					obj.SetLocalHost(value);
				}
				catch(Asn1Codec.MailException ex) { 
					throw new IPWorksOauthException(ex); 
				}
			}
		}
			
		[Category("OAuth")]
		[Description("Other headers as determined by the user (optional).")]
		[DefaultValue("")]
		public string OtherHeaders
		{
			// A plain string passed through to the client.
			get {
				try {
					return(string) (obj.GetOtherHeaders());
				}
				catch(Asn1Codec.MailException ex) { 
					throw new IPWorksOauthException(ex); 
				}
			}
			set {
				try {
					obj.SetOtherHeaders(value);
				}
				catch(Asn1Codec.MailException ex) { 
					throw new IPWorksOauthException(ex); 
				}
			}
		}
			
		[Category("OAuth")]
		[Description("The parameters to be included in the request to the authorization server, or received in the response.")]
		public OAuthParamList Params
		{
			// Each read wraps the client's response-field collection in a new OAuthParamList.
			// AddParam and AddParamAsync write into that same collection through SetResponseField.
			get {
				try {
					OAuthParamList ret = new OAuthParamList(obj.GetResponseFields(), false);
					return ret;
				}
				catch(Asn1Codec.MailException ex) { 
					throw new IPWorksOauthException(ex); 
				}
			}
		}
			
		[Category("OAuth")]
		[Description("A set of properties related to proxy access.")]
		public Proxy Proxy
		{
			// Works the same way as Firewall: a new wrapper on each non-null read, and null in
			// both directions.
			get {
				try {
					Asn1Codec.ProxyConfiguration _val = (Asn1Codec.ProxyConfiguration) (obj.GetProxySettings());
					return _val == null ? null : new Proxy(_val);
				}
				catch(Asn1Codec.MailException ex) { 
					throw new IPWorksOauthException(ex); 
				}
			}
			#nullable enable
			set {
				try {
					obj.SetProxySettings(value == null ? null : (Asn1Codec.ProxyConfiguration) value.Unwrap());
				}
				catch(Asn1Codec.MailException ex) { 
					throw new IPWorksOauthException(ex); 
				}
			}
			#nullable disable
		}
		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeProxy() { return this.Proxy != null; }
			
		[Category("OAuth")]
		[Description("Specifies the refresh token received from or sent to the authorization server.")]
		[DefaultValue("")]
		public string RefreshToken
		{
			// A plain pass-through to the client's refresh token. The constructor starts it as "".
			get {
				try {
					return(string) (obj.GetRefreshToken());
				}
				catch(Asn1Codec.MailException ex) { 
					throw new IPWorksOauthException(ex); 
				}
			}
			set {
				try {
					obj.SetRefreshToken(value);
				}
				catch(Asn1Codec.MailException ex) { 
					throw new IPWorksOauthException(ex); 
				}
			}
		}
			
		[Category("OAuth")]
		[Description("The URL where the user (browser) returns after authenticating.")]
		[DefaultValue("")]
		public string ReturnURL
		{
			// Maps to the client's RedirectUri accessors under a different public name.
			get {
				try {
					return(string) (obj.GetRedirectUri());
				}
				catch(Asn1Codec.MailException ex) { 
					throw new IPWorksOauthException(ex); 
				}
			}
			set {
				try {
					obj.SetRedirectUri(value);
				}
				catch(Asn1Codec.MailException ex) { 
					throw new IPWorksOauthException(ex); 
				}
			}
		}
			
		[Category("OAuth")]
		[Description("The URL of the authorization server.")]
		[DefaultValue("")]
		public string ServerAuthURL
		{
			// A pass-through to the client's ServerAuthUrl. GetAuthorizationURL calls
			// BuildAuthorizationUrl on the client.
			get {
				try {
					return(string) (obj.GetServerAuthUrl());
				}
				catch(Asn1Codec.MailException ex) { 
					throw new IPWorksOauthException(ex); 
				}
			}
			set {
				try {
					obj.SetServerAuthUrl(value);
				}
				catch(Asn1Codec.MailException ex) { 
					throw new IPWorksOauthException(ex); 
				}
			}
		}
			
		[Category("OAuth")]
		[Description("The URL used to obtain the access token.")]
		[DefaultValue("")]
		public string ServerTokenURL
		{
			// A pass-through to the client's ServerTokenUrl.
			get {
				try {
					return(string) (obj.GetServerTokenUrl());
				}
				catch(Asn1Codec.MailException ex) { 
					throw new IPWorksOauthException(ex); 
				}
			}
			set {
				try {
					obj.SetServerTokenUrl(value);
				}
				catch(Asn1Codec.MailException ex) { 
					throw new IPWorksOauthException(ex); 
				}
			}
		}
			
		[Category("OAuth")]
		[Description("Instructs the component to unconditionally accept the server certificate that matches the supplied certificate.")]
		public Certificate SSLAcceptServerCert
		{
			// Maps to the client's GetSslCertificate and SetSslCertificate. It follows the same
			// null and wrapping rules as Firewall.
			get {
				try {
					Asn1Codec.Certificate2 _val = (Asn1Codec.Certificate2) (obj.GetSslCertificate());
					return _val == null ? null : new Certificate(_val);
				}
				catch(Asn1Codec.MailException ex) { 
					throw new IPWorksOauthException(ex); 
				}
			}
			#nullable enable
			set {
				try {
					obj.SetSslCertificate(value == null ? null : (Asn1Codec.Certificate2) value.Unwrap());
				}
				catch(Asn1Codec.MailException ex) { 
					throw new IPWorksOauthException(ex); 
				}
			}
			#nullable disable
		}
		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeSSLAcceptServerCert() { return this.SSLAcceptServerCert != null;}
			
		[Category("OAuth")]
		[Description("The certificate to be used during SSL negotiation.")]
		public Certificate SSLCert
		{
			// The client accessors used here are GetState and SetState. The certificate is wrapped
			// on read and unwrapped on write, with null kept as null.
			get {
				try {
					Asn1Codec.Certificate2 _val = (Asn1Codec.Certificate2) (obj.GetState());
					return _val == null ? null : new Certificate(_val);
				}
				catch(Asn1Codec.MailException ex) { 
					throw new IPWorksOauthException(ex); 
				}
			}
			#nullable enable
			set {
				try {
					obj.SetState(value == null ? null : (Asn1Codec.Certificate2) value.Unwrap());
				}
				catch(Asn1Codec.MailException ex) { 
					throw new IPWorksOauthException(ex); 
				}
			}
			#nullable disable
		}
		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeSSLCert() { return this.SSLCert != null;}
			
		[Category("OAuth")]
		[Description("The server certificate for the last established connection.")]
		public Certificate SSLServerCert
		{
			// Read-only. A null from the client yields null, and any other value is wrapped anew
			// on each read.
			get {
				try {
					Asn1Codec.Certificate2 _val = (Asn1Codec.Certificate2) (obj.GetServerCertificate());
					return _val == null ? null : new Certificate(_val);
				}
				catch(Asn1Codec.MailException ex) { 
					throw new IPWorksOauthException(ex); 
				}
			}
		}
		/// <summary>
		/// Always returns false, so this read-only value is never written into designer state.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeSSLServerCert() { return false; }
			
		[Category("OAuth")]
		[Description("A timeout for the component.")]
		[DefaultValue(60)]
		public int Timeout
		{
			// Stored on the client as a count. The constructor sets it to 60, which matches
			// DefaultValue.
			get {
				try {
					return(int) (obj.GetTimeoutCount());
				}
				catch(Asn1Codec.MailException ex) { 
					throw new IPWorksOauthException(ex); 
				}
			}
			set {
				try {
					obj.SetTimeoutCount(value);
				}
				catch(Asn1Codec.MailException ex) { 
					throw new IPWorksOauthException(ex); 
				}
			}
		}
			
		[Category("OAuth")]
		[Description("The contents of the last response from the server.")]
		public byte[] TransferredDataB
		{
			// Returns the client's raw byte array without conversion.
			get {
				try {
					return(byte[]) (obj.GetTransferredData());
				}
				catch(Asn1Codec.MailException ex) { 
					throw new IPWorksOauthException(ex); 
				}
			}
		}

		[Category("OAuth")]
		[Description("The contents of the last response from the server.")]
		[DefaultValue("")]
		public string TransferredData
		{
			// Decodes the same bytes that TransferredDataB returns, using the client's current
			// charset through Support.TextCodec. Changing the charset therefore changes what this
			// property returns for the same data.
			get {
				try {
					return(string) (Support.TextCodec.GetString((byte[]) (obj.GetTransferredData()), (string) (obj.GetCharset())));
				}
				catch(Asn1Codec.MailException ex) { 
					throw new IPWorksOauthException(ex); 
				}
			}
		}
			
		[Category("OAuth")]
		[Description("The full set of headers as received from the server.")]
		[DefaultValue("")]
		public string TransferredHeaders
		{
			// Returns the client's header text as a single string.
			get {
				try {
					return(string) (obj.GetTransferredHeaders());
				}
				catch(Asn1Codec.MailException ex) { 
					throw new IPWorksOauthException(ex); 
				}
			}
		}
			
		[Category("OAuth")]
		[Description("The local port on which the embedded web server listens.")]
		[DefaultValue(0)]
		public int WebServerPort
		{
			// The constructor sets this to 0, which matches DefaultValue.
			get {
				try {
					return(int) (obj.GetListenPort());
				}
				catch(Asn1Codec.MailException ex) { 
					throw new IPWorksOauthException(ex); 
				}
			}
			set {
				try {
					obj.SetListenPort(value);
				}
				catch(Asn1Codec.MailException ex) { 
					throw new IPWorksOauthException(ex); 
				}
			}
		}
			
		[Category("OAuth")]
		[Description("The certificate with private key to use when SSL is enabled.")]
		public Certificate WebServerSSLCert
		{
			// Maps to the client's second certificate slot, GetSslCertificate2 and
			// SetSslCertificate2, which is separate from SSLAcceptServerCert. The wrapping and
			// null rules are the same.
			get {
				try {
					Asn1Codec.Certificate2 _val = (Asn1Codec.Certificate2) (obj.GetSslCertificate2());
					return _val == null ? null : new Certificate(_val);
				}
				catch(Asn1Codec.MailException ex) { 
					throw new IPWorksOauthException(ex); 
				}
			}
			#nullable enable
			set {
				try {
					obj.SetSslCertificate2(value == null ? null : (Asn1Codec.Certificate2) value.Unwrap());
				}
				catch(Asn1Codec.MailException ex) { 
					throw new IPWorksOauthException(ex); 
				}
			}
			#nullable disable
		}
		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeWebServerSSLCert() { return this.WebServerSSLCert != null;}
			
		[Category("OAuth")]
		[Description("Whether the web server requires SSL connections.")]
		[DefaultValue(false)]
		public bool WebServerSSLEnabled
		{
			// Maps to the client's Https flag. The constructor sets it to false.
			get {
				try {
					return(bool) (obj.IsHttps());
				}
				catch(Asn1Codec.MailException ex) { 
					throw new IPWorksOauthException(ex); 
				}
			}
			set {
				try {
					obj.SetHttps(value);
				}
				catch(Asn1Codec.MailException ex) { 
					throw new IPWorksOauthException(ex); 
				}
			}
		}	
		
		/// <summary>Sets a cookie to be sent with the request.</summary>
		public void AddCookie(string cookieName, string cookieValue) {
			// Every public method starts with this gate. The first call on an instance runs
			// DoLicenseCheck, and later calls skip it. The cookie is then handed to the client's
			// SetCookie.
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			try {
				obj.SetCookie(cookieName, cookieValue);
			}
			catch(Asn1Codec.MailException ex) {
				throw new IPWorksOauthException(ex);
			}
		}

		/// <summary>Adds a request or response parameter for authorization.</summary>
		public void AddParam(string paramName, string paramValue) {
			// Writes through the client's SetResponseField. The value appears in the collection
			// that Params wraps.
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			try {
				obj.SetResponseField(paramName, paramValue);
			}
			catch(Asn1Codec.MailException ex) {
				throw new IPWorksOauthException(ex);
			}
		}

		/// <summary>Adds a request or response parameter for authorization.</summary>
		#nullable enable
		public Task AddParamAsync(string paramName, string paramValue) {
			// The license gate runs before the pending-call guard. The guard throws
			// InvalidOperationException on the calling thread, not inside the returned task. For
			// example, calling this while StartWebServerAsync is still running fails with a
			// message naming StartWebServerAsync.
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			if (asyncMethodName.Length > 0)
				throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			asyncMethodName = "AddParamAsync";
			// A MailException is captured rather than thrown, so the returned task still completes
			// normally. The failure is visible only through the Completed event's error code and
			// description. The finally block clears the pending name first, so a Completed handler
			// may start another Async call.
			return System.Threading.Tasks.Task.Run(() => {
				Asn1Codec.MailException? ex = null;
				try {
					obj.SetResponseField(paramName, paramValue);
				}
				catch(Asn1Codec.MailException e){
					ex = e;
				}
				finally	{
					this.asyncMethodName = "";
					if (AddParamCompleted != null) {
						OauthAsyncCompletedEventArgs e = new OauthAsyncCompletedEventArgs();
						if (ex != null) {
							e._ErrorCode = ex.ErrorCode(); e._Description = ex.GetDescription();
						}
						this.AddParamCompleted(this, e);
					}
				}
			});
		}
		#nullable disable

		/// <summary>Sets a provider-specific configuration setting,</summary>
		public string Config(string configurationString) {
			// These four keys are answered without the license check and without asking the
			// client. LicenseInfo reads the currently stored rtk. Every other string goes through
			// the license gate and then to the client's Config.
			if (configurationString == "NodeID") return Asn1Codec.NodeIdentity.GetNodeId();
			if (configurationString == "BuildInfo") return "20.0.8131";
			if (configurationString == "MajorVersion") return "20";
			if (configurationString == "LicenseInfo") return Asn1Codec.LicenseManager.GetLicenseInfo(75, typeof(Oauth), rtk, "");
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			try {
				return obj.Config(configurationString);
			}
			catch(Asn1Codec.MailException ex) {
				throw new IPWorksOauthException(ex);
			}
		}

		/// <summary>Processes events from the internal message queue.</summary>
		public void DoEvents() {
			// Forwards to the client's WaitBriefly. Errors are translated the same way as for the
			// other methods.
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			try {
				obj.WaitBriefly();
			}
			catch(Asn1Codec.MailException ex) {
				throw new IPWorksOauthException(ex);
			}
		}

		/// <summary>Opens a web browser to prompt for client authorization.</summary>
		public string GetAuthorization() {
			// Returns the client's GetAuthorizationHeader result directly.
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			try {
				return obj.GetAuthorizationHeader();
			}
			catch(Asn1Codec.MailException ex) {
				throw new IPWorksOauthException(ex);
			}
		}

		/// <summary>Opens a web browser to prompt for client authorization.</summary>
		#nullable enable
		public Task<string> GetAuthorizationAsync() {
			// Same guard and task shape as AddParamAsync, but a result is returned. When the
			// client throws MailException, asyncRetVal stays null, and the task completes with a
			// null result. The error details go only to GetAuthorizationCompleted.
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			if (asyncMethodName.Length > 0)
				throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			asyncMethodName = "GetAuthorizationAsync";
			return System.Threading.Tasks.Task.Run(() => {
				Asn1Codec.MailException? ex = null;
				String? asyncRetVal = null;
				try {
					asyncRetVal = obj.GetAuthorizationHeader();
				}
				catch (Asn1Codec.MailException e) {
					ex = e;
				}
				finally	{
					this.asyncMethodName = "";
					if (GetAuthorizationCompleted != null) {
						OauthAsyncCompletedEventArgs e = new OauthAsyncCompletedEventArgs();
						if (ex != null) {
							e._ErrorCode = ex.ErrorCode(); e._Description = ex.GetDescription();
						}
						this.GetAuthorizationCompleted(this, e);
					}
				}
				return asyncRetVal!;
			});
		}
		#nullable disable

		/// <summary>Gets the URL to use for authorization.</summary>
		public string GetAuthorizationURL() {
			// Returns the URL produced by the client's BuildAuthorizationUrl.
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			try {
				return obj.BuildAuthorizationUrl();
			}
			catch(Asn1Codec.MailException ex) {
				throw new IPWorksOauthException(ex);
			}
		}

		/// <summary>Gets the URL to use for authorization.</summary>
		#nullable enable
		public Task<string> GetAuthorizationURLAsync() {
			// Mirrors GetAuthorizationAsync around BuildAuthorizationUrl. On failure the task's
			// result is null, and the error code is reported through GetAuthorizationURLCompleted.
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			if (asyncMethodName.Length > 0)
				throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			asyncMethodName = "GetAuthorizationURLAsync";
			return System.Threading.Tasks.Task.Run(() => {
				Asn1Codec.MailException? ex = null;
				String? asyncRetVal = null;
				try {
					asyncRetVal = obj.BuildAuthorizationUrl();
				}
				catch (Asn1Codec.MailException e) {
					ex = e;
				}
				finally	{
					this.asyncMethodName = "";
					if (GetAuthorizationURLCompleted != null) {
						OauthAsyncCompletedEventArgs e = new OauthAsyncCompletedEventArgs();
						if (ex != null) {
							e._ErrorCode = ex.ErrorCode(); e._Description = ex.GetDescription();
						}
						this.GetAuthorizationURLCompleted(this, e);
					}
				}
				return asyncRetVal!;
			});
		}
		#nullable disable

		/// <summary>Interrupts the current method.</summary>
		public void Interrupt() {
			// Forwards to the client's Interrupt. Like the other methods, it is subject to the
			// one-time license gate.
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			try {
				obj.Interrupt();
			}
			catch(Asn1Codec.MailException ex) {
				throw new IPWorksOauthException(ex);
			}
		}

		/// <summary>Reset component after errors from LocalHost binding.</summary>
		public void Reset() {
			// Forwards to the client's Reset.
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			try {
				obj.Reset();
			}
			catch(Asn1Codec.MailException ex) {
				throw new IPWorksOauthException(ex);
			}
		}

		/// <summary>Starts the embedded web server.</summary>
		public void StartWebServer() {
			// Forwards to the client's StartWebServer. Failures surface as IPWorksOauthException.
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			try {
				obj.StartWebServer();
			}
			catch(Asn1Codec.MailException ex) {
				throw new IPWorksOauthException(ex);
			}
		}

		/// <summary>Starts the embedded web server.</summary>
		#nullable enable
		public Task StartWebServerAsync() {
			// Runs StartWebServer on a task under the same single-pending-call rule. A
			// MailException appears only in StartWebServerCompleted.
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			if (asyncMethodName.Length > 0)
				throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			asyncMethodName = "StartWebServerAsync";
			return System.Threading.Tasks.Task.Run(() => {
				Asn1Codec.MailException? ex = null;
				try {
					obj.StartWebServer();
				}
				catch(Asn1Codec.MailException e){
					ex = e;
				}
				finally	{
					this.asyncMethodName = "";
					if (StartWebServerCompleted != null) {
						OauthAsyncCompletedEventArgs e = new OauthAsyncCompletedEventArgs();
						if (ex != null) {
							e._ErrorCode = ex.ErrorCode(); e._Description = ex.GetDescription();
						}
						this.StartWebServerCompleted(this, e);
					}
				}
			});
		}
		#nullable disable

		/// <summary>Stops the embedded web server.</summary>
		public void StopWebServer() {
			// Forwards to the client's StopWebServer.
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			try {
				obj.StopWebServer();
			}
			catch(Asn1Codec.MailException ex) {
				throw new IPWorksOauthException(ex);
			}
		}

		/// <summary>Stops the embedded web server.</summary>
		#nullable enable
		public Task StopWebServerAsync() {
			// Same shape as StartWebServerAsync. It reports through StopWebServerCompleted, and it
			// cannot start while any other Async call is pending.
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			if (asyncMethodName.Length > 0)
				throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			asyncMethodName = "StopWebServerAsync";
			return System.Threading.Tasks.Task.Run(() => {
				Asn1Codec.MailException? ex = null;
				try {
					obj.StopWebServer();
				}
				catch(Asn1Codec.MailException e){
					ex = e;
				}
				finally	{
					this.asyncMethodName = "";
					if (StopWebServerCompleted != null) {
						OauthAsyncCompletedEventArgs e = new OauthAsyncCompletedEventArgs();
						if (ex != null) {
							e._ErrorCode = ex.ErrorCode(); e._Description = ex.GetDescription();
						}
						this.StopWebServerCompleted(this, e);
					}
				}
			});
		}
		#nullable disable
	}
}
