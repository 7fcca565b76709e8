/*
 * Exposes an HTTP file-upload component by forwarding every property and method to one
 * HttpRequestClient, and raising that client's callbacks as public events. The constructor creates
 * the client, hands it this instance for its callbacks, and pushes default values into it.
 * Property accessors and methods turn any MailException from the client into an
 * IPWorksWebuploadException. Each Fire* method is called back by the client, builds an event-args
 * object stamped with the client's charset, and invokes subscribers, routing any exception a
 * handler throws back into the client. The Async methods run their synchronous counterparts on the
 * thread pool, allowing one pending call at a time through a shared name field, and report the
 * outcome through *Completed events rather than through the returned Task.
 */
namespace nsoftware.IPWorks {
	using System;
	using System.ComponentModel;
	using System.Reflection;
	using System.Threading.Tasks;
	
	using Support;
	using Asn1Codec;


	/// <summary>
	///   The Webupload component is used for uploading files to HTTP servers.
	/// </summary>
	public class Webupload : System.ComponentModel.Component, IUploadEvents, ISslEvents {
		/// <summary>
		/// The client that does all protocol work; every property, method and Fire* payload goes
		/// through it. It is created in the constructor with this instance as its event sink and is
		/// disposed in MyDispose.
		/// </summary>
		private HttpRequestClient obj;
		/// <summary>
		/// Lock object handed to the client at construction. SyncRoot reads and replaces the
		/// client's sync root through obj, so replacing it there does not change this field.
		/// </summary>
		private object syncObj;
		/// <summary>
		/// Runtime key, set by the string constructor or RuntimeLicense and passed to the license
		/// checks and to Config("LicenseInfo"); it may be null after RuntimeLicense is set to "-".
		/// </summary>
		private string rtk;
		/// <summary>
		/// Once true, public methods skip DoLicenseCheck. It is set after DoLicenseCheck returns,
		/// so an exception other than LicenseException leaves it false and the check runs again on
		/// the next call.
		/// </summary>
		private bool rtk_pass = false;
		private object uiContext;
		private static bool IsAndroid;
		private static Assembly UIAssembly;
	
		/// <summary>Creates an instance of Webupload.</summary>
		public Webupload() : this(""){
		}

		/// <summary>Creates an instance of Webupload.</summary>
		public Webupload(object context) : this(""){
			// Chaining to the string constructor with "" means the license check is not run here;
			// it is deferred to the first public method call.
			uiContext = context;
		}

		/// <summary>
		/// Empty when no async call is pending, otherwise the name of the running Async method. All
		/// four Async methods share it, so an AddFileVarAsync still in flight blocks UploadAsync as
		/// well.
		/// </summary>
		private string asyncMethodName = "";

		/// <summary>Creates an instance of Webupload.</summary>
		public Webupload(string rtk) {
			// Each setter seeds the client with the value that the matching property's
			// DefaultValue attribute reports, so a fresh instance and a designer reset agree. If
			// any call throws MailException, the rest of the block is skipped and the remaining
			// settings keep whatever the client started with.
			try {
				syncObj = new object();
				obj = new HttpRequestClient(this, syncObj);
				obj.SetAcceptTypes(""); /* Accept */
				obj.SetAuthorization(""); /* Authorization */
				obj.SetAuthScheme(0); /* AuthScheme */
				obj.SetFollowRedirects(0); /* FollowRedirects */
				obj.SetFilePath(""); /* LocalFile */
				obj.SetPassword(""); /* Password */
				// Sixty matches the DefaultValue(60) on Timeout.
				obj.SetTimeoutCount(60); /* Timeout */
				obj.SetTransferredDataLimit(0);  /* TransferredDataLimit */
				obj.SetUrl(""); /* URL */
				obj.SetUsername(""); /* User */
			}
			catch (MailException) {
			}
			// Only a non-empty key triggers an immediate check; null or "" leaves rtk_pass false
			// so the first public method performs the check instead.
			if (rtk != null && rtk.Length > 0) {
				this.rtk = rtk;
				DoLicenseCheck();
				rtk_pass = true;
			}
		}

		/// <summary>
		/// Releases the inner client; called only from Dispose.
		/// </summary>
		private void MyDispose() {
			obj.Dispose();
		}
	
		/// <summary>
		/// The finally block runs the base Component disposal even when obj.Dispose throws, and
		/// that exception still propagates afterwards.
		/// </summary>
		protected override void Dispose(bool disposing) {
			try {
				MyDispose();
			}
			finally {
				base.Dispose(disposing);
			}
		}

		/// <summary>
		/// Checks the key in rtk against this type. A LicenseException is caught, its message
		/// passed to ShowTrialDialog, and rtk_pass set, so the caller continues; any other
		/// exception propagates to the caller.
		/// </summary>
		private void DoLicenseCheck() {
			try {
				LicenseManager.CheckLicense(51, typeof(Webupload), this.rtk);
			}
			catch(LicenseException e) {
				string title = "IPWorks 2020 (Webupload)";
				string mainmessage = e.Message;
				ShowTrialDialog(mainmessage, title);
				rtk_pass = true;
			}
		}
	
		private void ShowTrialDialog(string error, string title) {
		}
	
		/// <summary>Runtime license key (derived automatically from the development license).</summary>
		[DefaultValue("")]
		[Category("WebUpload")]
		[Description("Runtime license key (derived automatically from the development license).")]
		public string RuntimeLicense { 
			// Returns the stored key when it is non-empty. Otherwise it asks LicenseManager for
			// one and caches the result in rtk, so later reads skip the lookup; any exception from
			// the lookup is swallowed and "" is returned when nothing was obtained. The credit
			// count filled in by the lookup is discarded.
			get {
 				if (this.rtk != null && this.rtk.Length > 0) return rtk;
				try {
					int creditsUsed = 0;
					this.rtk = LicenseManager.GetRuntimeKey(51, typeof(Webupload), ref creditsUsed);
				}
				catch(Exception) {
				}
				if (this.rtk != null) return rtk;
				return "";
			}
			// Null or "" is ignored and leaves the previous key. A value of "-" first gets stored
			// (its length is 1) and is then replaced with null, which clears the key so the getter
			// derives one again on its next read.
			set {
				if (value != null && value.Length > 0) {
					this.rtk = value;
				}
				if (value == "-") this.rtk = null;
			}
		}

		/// <summary>Information about the component.  Click to visit the product web page.</summary>
		[DefaultValue("IPWorks 2020 - www.vendor.example")]
		[Description("Information about the component. Click to visit the product web page.")]
		public string About {
			// Always returns a fixed string; the setter discards its value, so assigning About has
			// no effect.
			get {
				return "IPWorks 2020 [Build 8131]";
			}
			set {				
			}
		}


		
		/// <summary>Fired immediately after a connection completes (or fails).</summary>
		[Description("Fired immediately after a connection completes (or fails).")]
		public event OnConnectedHandler OnConnected;
		/// <summary>
		/// Called by the inner client. Without subscribers nothing is allocated. A handler
		/// exception is wrapped with error code -1, reported through OnError, then passed to
		/// HandleEventException so the client decides how the failure ends the operation instead of
		/// the raw exception unwinding through it.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireConnected(
					int statusCode,
					System.String description
		)
		{
			if(OnConnected != null)
			{
				WebuploadConnectedEventArgs e = new WebuploadConnectedEventArgs();
				e.Charset = obj.GetCharset();
				e._StatusCode = statusCode;
				e._Description = description;
				try {
					OnConnected(this, e);
				}
				catch(Exception _e) {
					MailException contextE = new MailException(_e, -1, "An unhandled error occurred in the Connected event handler: " + _e.Message);
					ReportEventError(contextE);
					obj.HandleEventException(contextE);
				}
			}
		}
		
		/// <summary>Fired to indicate changes in connection state.</summary>
		[Description("Fired to indicate changes in connection state.")]
		public event OnConnectionStatusHandler OnConnectionStatus;
		/// <summary>
		/// Same pattern as FireConnected; the three arguments are copied into the args unchanged.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireConnectionStatus(
					System.String connectionEvent,
					int statusCode,
					System.String description
		)
		{
			if(OnConnectionStatus != null)
			{
				WebuploadConnectionStatusEventArgs e = new WebuploadConnectionStatusEventArgs();
				e.Charset = obj.GetCharset();
				e._ConnectionEvent = connectionEvent;
				e._StatusCode = statusCode;
				e._Description = description;
				try {
					OnConnectionStatus(this, e);
				}
				catch(Exception _e) {
					MailException contextE = new MailException(_e, -1, "An unhandled error occurred in the ConnectionStatus event handler: " + _e.Message);
					ReportEventError(contextE);
					obj.HandleEventException(contextE);
				}
			}
		}
		
		/// <summary>Fired when a connection is closed.</summary>
		[Description("Fired when a connection is closed.")]
		public event OnDisconnectedHandler OnDisconnected;
		/// <summary>
		/// Same pattern as FireConnected, with the status code and description of the closed
		/// connection.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireDisconnected(
					int statusCode,
					System.String description
		)
		{
			if(OnDisconnected != null)
			{
				WebuploadDisconnectedEventArgs e = new WebuploadDisconnectedEventArgs();
				e.Charset = obj.GetCharset();
				e._StatusCode = statusCode;
				e._Description = description;
				try {
					OnDisconnected(this, e);
				}
				catch(Exception _e) {
					MailException contextE = new MailException(_e, -1, "An unhandled error occurred in the Disconnected event handler: " + _e.Message);
					ReportEventError(contextE);
					obj.HandleEventException(contextE);
				}
			}
		}
		
		/// <summary>Fired when a document finishes transferring.</summary>
		[Description("Fired when a document finishes transferring.")]
		public event OnEndTransferHandler OnEndTransfer;
		/// <summary>
		/// Direction is passed through as the client's integer; this method does not interpret it.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireEndTransfer(
					int direction
		)
		{
			if(OnEndTransfer != null)
			{
				WebuploadEndTransferEventArgs e = new WebuploadEndTransferEventArgs();
				e.Charset = obj.GetCharset();
				e._Direction = direction;
				try {
					OnEndTransfer(this, e);
				}
				catch(Exception _e) {
					MailException contextE = new MailException(_e, -1, "An unhandled error occurred in the EndTransfer event handler: " + _e.Message);
					ReportEventError(contextE);
					obj.HandleEventException(contextE);
				}
			}
		}
		
		/// <summary>Information about errors during data delivery.</summary>
		[Description("Information about errors during data delivery.")]
		public event OnErrorHandler OnError;
		/// <summary>
		/// Unlike the other Fire* methods, a handler exception here is not sent to
		/// ReportEventError, since that would invoke OnError again with the handler that just
		/// threw; it goes straight to HandleEventException.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireError(
					int errorCode,
					System.String description
		)
		{
			if(OnError != null)
			{
				WebuploadErrorEventArgs e = new WebuploadErrorEventArgs();
				e.Charset = obj.GetCharset();
				e._ErrorCode = errorCode;
				e._Description = description;
				try {
					OnError(this, e);
				}
				catch(Exception _e) {
					MailException contextE = new MailException(_e, -1, "An unhandled error occurred in the Error event handler: " + _e.Message);
					obj.HandleEventException(contextE);
				}
			}
		}
		
		/// <summary>Fired every time a header line comes in.</summary>
		[Description("Fired every time a header line comes in.")]
		public event OnHeaderHandler OnHeader;
		/// <summary>
		/// Raised once per header line the client parses; field and value are passed through as
		/// given.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireHeader(
					System.String field,
					System.String value
		)
		{
			if(OnHeader != null)
			{
				WebuploadHeaderEventArgs e = new WebuploadHeaderEventArgs();
				e.Charset = obj.GetCharset();
				e._Field = field;
				e._Value = value;
				try {
					OnHeader(this, e);
				}
				catch(Exception _e) {
					MailException contextE = new MailException(_e, -1, "An unhandled error occurred in the Header event handler: " + _e.Message);
					ReportEventError(contextE);
					obj.HandleEventException(contextE);
				}
			}
		}
		
		/// <summary>Fires once for each log message.</summary>
		[Description("Fires once for each log message.")]
		public event OnLogHandler OnLog;
		/// <summary>
		/// The client decides which messages reach here; this method forwards level, text and type
		/// without filtering.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireLog(
					int logLevel,
					System.String message,
					System.String logType
		)
		{
			if(OnLog != null)
			{
				WebuploadLogEventArgs e = new WebuploadLogEventArgs();
				e.Charset = obj.GetCharset();
				e._LogLevel = logLevel;
				e._Message = message;
				e._LogType = logType;
				try {
					OnLog(this, e);
				}
				catch(Exception _e) {
					MailException contextE = new MailException(_e, -1, "An unhandled error occurred in the Log event handler: " + _e.Message);
					ReportEventError(contextE);
					obj.HandleEventException(contextE);
				}
			}
		}
		
		/// <summary>Fired when a redirection is received from the server.</summary>
		[Description("Fired when a redirection is received from the server.")]
		public event OnRedirectHandler OnRedirect;
		/// <summary>
		/// The accept array serves as a one-slot in/out parameter. For example, the client passes
		/// {false}, a handler sets Accept to true, and after the call accept[0] is true, which the
		/// client reads to decide whether to follow the redirect.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireRedirect(
					System.String location,
					bool[] accept
		)
		{
			if(OnRedirect != null)
			{
				WebuploadRedirectEventArgs e = new WebuploadRedirectEventArgs();
				e.Charset = obj.GetCharset();
				e._Location = location;
				// Reading accept[0] requires the client to pass an array of at least one element;
				// an empty array throws IndexOutOfRangeException before any handler runs.
				e._Accept = accept[0];
				try {
					OnRedirect(this, e);
				}
				catch(Exception _e) {
					MailException contextE = new MailException(_e, -1, "An unhandled error occurred in the Redirect event handler: " + _e.Message);
					ReportEventError(contextE);
					obj.HandleEventException(contextE);
				}
				// The copy-back sits outside the try, so whatever Accept held when a handler threw
				// is still returned to the client.
				accept[0] = e._Accept;
			}
		}
		
		/// <summary>Fired for every cookie set by the server.</summary>
		[Description("Fired for every cookie set by the server.")]
		public event OnSetCookieHandler OnSetCookie;
		/// <summary>
		/// Raised per cookie the server sets; all six values, including the secure flag, are passed
		/// through unchanged.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireSetCookie(
					System.String name,
					System.String value,
					System.String expires,
					System.String domain,
					System.String path,
					bool secure
		)
		{
			if(OnSetCookie != null)
			{
				WebuploadSetCookieEventArgs e = new WebuploadSetCookieEventArgs();
				e.Charset = obj.GetCharset();
				e._Name = name;
				e._Value = value;
				e._Expires = expires;
				e._Domain = domain;
				e._Path = path;
				e._Secure = secure;
				try {
					OnSetCookie(this, e);
				}
				catch(Exception _e) {
					MailException contextE = new MailException(_e, -1, "An unhandled error occurred in the SetCookie event handler: " + _e.Message);
					ReportEventError(contextE);
					obj.HandleEventException(contextE);
				}
			}
		}
		
		/// <summary>Fired after the server presents its certificate to the client.</summary>
		[Description("Fired after the server presents its certificate to the client.")]
		public event OnSSLServerAuthenticationHandler OnSSLServerAuthentication;
		/// <summary>
		/// Same one-slot accept contract as FireRedirect. The certificate arrives as raw encoded
		/// bytes plus its subject, issuer and the client's status text, and the handler's Accept
		/// decides whether the client proceeds with that server.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireSSLServerAuthentication(
					byte[] certEncoded,
					System.String certSubject,
					System.String certIssuer,
					System.String status,
					bool[] accept
		)
		{
			if(OnSSLServerAuthentication != null)
			{
				WebuploadSSLServerAuthenticationEventArgs e = new WebuploadSSLServerAuthenticationEventArgs();
				e.Charset = obj.GetCharset();
				e._CertEncodedB = certEncoded;
				e._CertSubject = certSubject;
				e._CertIssuer = certIssuer;
				e._Status = status;
				e._Accept = accept[0];
				try {
					OnSSLServerAuthentication(this, e);
				}
				catch(Exception _e) {
					MailException contextE = new MailException(_e, -1, "An unhandled error occurred in the SSLServerAuthentication event handler: " + _e.Message);
					ReportEventError(contextE);
					obj.HandleEventException(contextE);
				}
				// Copied back after the handler, even a failed one, so the client sees the final
				// Accept value.
				accept[0] = e._Accept;
			}
		}
		
		/// <summary>Shows the progress of the secure connection.</summary>
		[Description("Shows the progress of the secure connection.")]
		public event OnSSLStatusHandler OnSSLStatus;
		/// <summary>
		/// Forwards each progress message of the secure handshake as text.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireSSLStatus(
					System.String message
		)
		{
			if(OnSSLStatus != null)
			{
				WebuploadSSLStatusEventArgs e = new WebuploadSSLStatusEventArgs();
				e.Charset = obj.GetCharset();
				e._Message = message;
				try {
					OnSSLStatus(this, e);
				}
				catch(Exception _e) {
					MailException contextE = new MailException(_e, -1, "An unhandled error occurred in the SSLStatus event handler: " + _e.Message);
					ReportEventError(contextE);
					obj.HandleEventException(contextE);
				}
			}
		}
		
		/// <summary>Fired when a document starts transferring (after the headers).</summary>
		[Description("Fired when a document starts transferring (after the headers).")]
		public event OnStartTransferHandler OnStartTransfer;
		/// <summary>
		/// Paired with FireEndTransfer; the client raises it once the headers are done.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireStartTransfer(
					int direction
		)
		{
			if(OnStartTransfer != null)
			{
				WebuploadStartTransferEventArgs e = new WebuploadStartTransferEventArgs();
				e.Charset = obj.GetCharset();
				e._Direction = direction;
				try {
					OnStartTransfer(this, e);
				}
				catch(Exception _e) {
					MailException contextE = new MailException(_e, -1, "An unhandled error occurred in the StartTransfer event handler: " + _e.Message);
					ReportEventError(contextE);
					obj.HandleEventException(contextE);
				}
			}
		}
		
		/// <summary>Fired when the HTTP status line is received from the server.</summary>
		[Description("Fired when the HTTP status line is received from the server.")]
		public event OnStatusHandler OnStatus;
		/// <summary>
		/// Receives the HTTP version, numeric code and reason text parsed from the status line;
		/// StatusLine holds the same line as one string.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireStatus(
					System.String HTTPVersion,
					int statusCode,
					System.String description
		)
		{
			if(OnStatus != null)
			{
				WebuploadStatusEventArgs e = new WebuploadStatusEventArgs();
				e.Charset = obj.GetCharset();
				e._HTTPVersion = HTTPVersion;
				e._StatusCode = statusCode;
				e._Description = description;
				try {
					OnStatus(this, e);
				}
				catch(Exception _e) {
					MailException contextE = new MailException(_e, -1, "An unhandled error occurred in the Status event handler: " + _e.Message);
					ReportEventError(contextE);
					obj.HandleEventException(contextE);
				}
			}
		}
		
		/// <summary>Fired while a document transfers (delivers document).</summary>
		[Description("Fired while a document transfers (delivers document).")]
		public event OnTransferHandler OnTransfer;
		/// <summary>
		/// Text is handed to subscribers as the client's byte array; the args hold the client's
		/// charset so a string form can be derived from it.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireTransfer(
					int direction,
					long bytesTransferred,
					int percentDone,
					byte[] text
		)
		{
			if(OnTransfer != null)
			{
				WebuploadTransferEventArgs e = new WebuploadTransferEventArgs();
				e.Charset = obj.GetCharset();
				e._Direction = direction;
				e._BytesTransferred = bytesTransferred;
				e._PercentDone = percentDone;
				e._TextB = text;
				try {
					OnTransfer(this, e);
				}
				catch(Exception _e) {
					MailException contextE = new MailException(_e, -1, "An unhandled error occurred in the Transfer event handler: " + _e.Message);
					ReportEventError(contextE);
					obj.HandleEventException(contextE);
				}
			}
		}
		
		/// <summary>Fired while the component is uploading files to the URL .</summary>
		[Description("Fired while the component is uploading files to the URL .")]
		public event OnUploadProgressHandler OnUploadProgress;
		/// <summary>
		/// Percent values come from the client as given; this method does not clamp or check them.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireUploadProgress(
					int percentDone
		)
		{
			if(OnUploadProgress != null)
			{
				WebuploadUploadProgressEventArgs e = new WebuploadUploadProgressEventArgs();
				e.Charset = obj.GetCharset();
				e._PercentDone = percentDone;
				try {
					OnUploadProgress(this, e);
				}
				catch(Exception _e) {
					MailException contextE = new MailException(_e, -1, "An unhandled error occurred in the UploadProgress event handler: " + _e.Message);
					ReportEventError(contextE);
					obj.HandleEventException(contextE);
				}
			}
		}
		
		/// <summary>
		/// Builds error args from the wrapped exception's code and description and invokes OnError
		/// directly. These args get no Charset, and an exception thrown by an OnError handler here
		/// is not caught, so it leaves the calling Fire* catch block before HandleEventException
		/// runs.
		/// </summary>
		private void ReportEventError(MailException ce) {
			if (OnError != null) {
				WebuploadErrorEventArgs e = new WebuploadErrorEventArgs();
				e._ErrorCode = ce.ErrorCode();
				e._Description = ce.GetDescription();
				OnError(this, e);
			}
		}


		/// <summary>Fired when [AddFileVar] completes (when called in asynchronous mode).</summary>
		public event OnAddFileVarCompletedHandler AddFileVarCompleted;
		
		/// <summary>Fired when [AddFormVar] completes (when called in asynchronous mode).</summary>
		public event OnAddFormVarCompletedHandler AddFormVarCompleted;
		
		/// <summary>Fired when [Upload] completes (when called in asynchronous mode).</summary>
		public event OnUploadCompletedHandler UploadCompleted;
		
		/// <summary>Fired when [UploadTo] completes (when called in asynchronous mode).</summary>
		public event OnUploadToCompletedHandler UploadToCompleted;
		
	
	
		/// <summary>Gets or sets an object that can be used to synchronize access to this component.</summary>
		[Description("Gets or sets an object that can be used to synchronize access to this component.")]
		public object SyncRoot {
			// Forwarded to the client; the getter returns whatever object the client currently
			// uses, not necessarily the syncObj passed at construction.
			get {
				return obj.GetSyncRoot();
			}
			set {
				obj.SetSyncRoot(value);
			}
		}
		
		/// <summary>
		///   A list of acceptable MIME types for the request.
		/// </summary>
		[Category("WebUpload")]
		[Description("A list of acceptable MIME types for the request.")]
		[DefaultValue("")]
		public string Accept {
			// Every property below follows this shape: forward to the matching client accessor and
			// rethrow a MailException as IPWorksWebuploadException wrapping the original.
			get {
				try {
					return obj.GetAcceptTypes();
				}
				catch (MailException ex) {
					throw new IPWorksWebuploadException(ex);
				}
			}
			set {
				try {
					obj.SetAcceptTypes(value);
				}
				catch (MailException ex) {
					throw new IPWorksWebuploadException(ex);
				}
			}
		}
		
		/// <summary>
		///   The Authorization string to be sent to the server.
		/// </summary>
		[Category("WebUpload")]
		[Description("The Authorization string to be sent to the server.")]
		[DefaultValue("")]
		public string Authorization {
			get {
				try {
					return obj.GetAuthorization();
				}
				catch (MailException ex) {
					throw new IPWorksWebuploadException(ex);
				}
			}
			set {
				try {
					obj.SetAuthorization(value);
				}
				catch (MailException ex) {
					throw new IPWorksWebuploadException(ex);
				}
			}
		}
		
		/// <summary>
		///   The authentication scheme to use when server authorization is required.
		/// </summary>
		[Category("WebUpload")]
		[Description("The authentication scheme to use when server authorization is required.")]
		[DefaultValue(WebuploadAuthSchemes.authBasic)]
		public WebuploadAuthSchemes AuthScheme {
			get {
				try {
					// The client stores the scheme as an int; the cast performs no range check, so
					// an unnamed numeric value passes through unchanged.
					return (WebuploadAuthSchemes)obj.GetAuthScheme();
				}
				catch (MailException ex) {
					throw new IPWorksWebuploadException(ex);
				}
			}
			set {
				try {
					obj.SetAuthScheme((int)value);
				}
				catch (MailException ex) {
					throw new IPWorksWebuploadException(ex);
				}
			}
		}
		
		/// <summary>
		///   Shows whether the component is connected.
		/// </summary>
		[Category("WebUpload")]
		[Description("Shows whether the component is connected.")]
		[DefaultValue(false)]
		public bool Connected {
			get {
				try {
					// Reads the connection state from the client; this class keeps no copy of it.
					return obj.IsConnected2();
				}
				catch (MailException ex) {
					throw new IPWorksWebuploadException(ex);
				}
			}
			set {
				try {
					// The setter passes the requested state to ConnectInternal instead of storing
					// a flag, so the next read reflects whatever the client actually reached.
					obj.ConnectInternal(value);
				}
				catch (MailException ex) {
					throw new IPWorksWebuploadException(ex);
				}
			}
		}
		
		/// <summary>
		///   Content type for posts and puts.
		/// </summary>
		[Category("WebUpload")]
		[Description("Content type for posts and puts.")]
		[DefaultValue("")]
		public string ContentType {
			get {
				try {
					return obj.GetContentType();
				}
				catch (MailException ex) {
					throw new IPWorksWebuploadException(ex);
				}
			}
			set {
				try {
					obj.SetContentType(value);
				}
				catch (MailException ex) {
					throw new IPWorksWebuploadException(ex);
				}
			}
		}
		
		/// <summary>
		///   Collection of cookies.
		/// </summary>
		[Category("WebUpload")]
		[Description("Collection of cookies.")]
		public HTTPCookieList Cookies {
			get {
				try {
					// Each read builds a new HTTPCookieList wrapper around the client's cookie
					// collection, so two reads return different wrapper objects over the same
					// data.
					return new HTTPCookieList(obj.GetCookies(),false);
				}
				catch (MailException ex) {
					throw new IPWorksWebuploadException(ex);
				}
			}
		}
		
		/// <summary>
		///   File variables for the current request.
		/// </summary>
		[Category("WebUpload")]
		[Description("File variables for the current request.")]
		public FileVarList FileVars {
			get {
				try {
					// Same wrapping as Cookies; entries added with AddFileVar appear here through
					// the client's collection.
					return new FileVarList(obj.GetFileVariables(), false);
				}
				catch (MailException ex) {
					throw new IPWorksWebuploadException(ex);
				}
			}
		}
		
		/// <summary>
		///   A set of properties related to firewall access.
		/// </summary>
		[Category("WebUpload")]
		[Description("A set of properties related to firewall access.")]
		public Firewall Firewall {
 			get { 
				try {
					// A null from the client yields null instead of an empty Firewall; the setter
					// unwraps the value, so null passes through as null.
					FirewallSettings val = obj.GetFirewall();
					return (val != null) ? new Firewall(val) : null;
				}
				catch (MailException ex) {
					throw new IPWorksWebuploadException(ex);
				}
			}
 			set {
				try {
					obj.SetFirewall((value != null) ? value.Unwrap() : null);
				}
				catch (MailException ex) {
					throw new IPWorksWebuploadException(ex);
				}
			}
		}
		/// <summary>
		/// Follows the designer's ShouldSerialize convention: the property is written only when the
		/// client reports a non-null value.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeFirewall() { return this.Firewall != null; }
		
		/// <summary>
		///   Determines what happens when the server issues a redirect.
		/// </summary>
		[Category("WebUpload")]
		[Description("Determines what happens when the server issues a redirect.")]
		[DefaultValue(WebuploadFollowRedirects.frNever)]
		public WebuploadFollowRedirects FollowRedirects {
			get {
				try {
					// Same unchecked int-to-enum cast as AuthScheme.
					return (WebuploadFollowRedirects)obj.GetFollowRedirects();
				}
				catch (MailException ex) {
					throw new IPWorksWebuploadException(ex);
				}
			}
			set {
				try {
					obj.SetFollowRedirects((int)value);
				}
				catch (MailException ex) {
					throw new IPWorksWebuploadException(ex);
				}
			}
		}
		
		/// <summary>
		///   Form variables for the current request.
		/// </summary>
		[Category("WebUpload")]
		[Description("Form variables for the current request.")]
		public FormVarList FormVars {
			get {
				try {
					// Same wrapping as FileVars; values added with AddFormVar appear here.
					return new FormVarList(obj.GetFormVariables(), false);
				}
				catch (MailException ex) {
					throw new IPWorksWebuploadException(ex);
				}
			}
		}
		
		/// <summary>
		///   The email address of the HTTP agent (optional).
		/// </summary>
		[Category("WebUpload")]
		[Description("The email address of the HTTP agent (optional).")]
		[DefaultValue("")]
		public string From {
			get {
				try {
					return obj.GetFromHeader();
				}
				catch (MailException ex) {
					throw new IPWorksWebuploadException(ex);
				}
			}
			set {
				try {
					obj.SetFromHeader(value);
				}
				catch (MailException ex) {
					throw new IPWorksWebuploadException(ex);
				}
			}
		}
		
		/// <summary>
		///   The current status of the component.
		/// </summary>
		[Category("WebUpload")]
		[Description("The current status of the component.")]
		[DefaultValue(true)]
		public bool Idle {
			get {
				try {
					// True when the client reports no operation running; read-only, so it only
					// reflects the client.
					return obj.IsIdle();
				}
				catch (MailException ex) {
					throw new IPWorksWebuploadException(ex);
				}
			}
		}
		
		/// <summary>
		///   The path to a local file for downloading.  If the file exists, it is overwritten.
		/// </summary>
		[Category("WebUpload")]
		[Description("The path to a local file for downloading.  If the file exists, it is overwritten.")]
		[DefaultValue("")]
		public string LocalFile {
			get {
				try {
					// The property is LocalFile, but it reads the client's file path.
					return obj.GetFilePath();
				}
				catch (MailException ex) {
					throw new IPWorksWebuploadException(ex);
				}
			}
			set {
				try {
					obj.SetFilePath(value);
				}
				catch (MailException ex) {
					throw new IPWorksWebuploadException(ex);
				}
			}
		}
		
		/// <summary>
		///   The name of the local host or user-assigned IP interface through which connections are initiated or accepted.
		/// </summary>
		[Category("WebUpload")]
		[Description("The name of the local host or user-assigned IP interface through which connections are initiated or accepted.")]
		[DefaultValue("")]
		public string LocalHost {
			get {
				try {
					return obj.GetLocalHost();
				}
				catch (MailException ex) {
					throw new IPWorksWebuploadException(ex);
				}
			}
			set {
				try {
					obj.SetLocalHost(value);
				}
				catch (MailException ex) {
					throw new IPWorksWebuploadException(ex);
				}
			}
		}
		
		/// <summary>
		///   Other headers as determined by the user (optional).
		/// </summary>
		[Category("WebUpload")]
		[Description("Other headers as determined by the user (optional).")]
		[DefaultValue("")]
		public string OtherHeaders {
			get {
				try {
					return obj.GetOtherHeaders();
				}
				catch (MailException ex) {
					throw new IPWorksWebuploadException(ex);
				}
			}
			set {
				try {
					obj.SetOtherHeaders(value);
				}
				catch (MailException ex) {
					throw new IPWorksWebuploadException(ex);
				}
			}
		}
		
		/// <summary>
		///   Collection of headers returned from the last request.
		/// </summary>
		[Category("WebUpload")]
		[Description("Collection of headers returned from the last request.")]
		public HeaderList ParsedHeaders {
			get {
				try {
					// Unlike the other list wrappers this one passes true as its second argument,
					// so its wrapper differs from Cookies, FileVars and FormVars in that respect.
					return new HeaderList(obj.GetResponseHeaders(), true);
				}
				catch (MailException ex) {
					throw new IPWorksWebuploadException(ex);
				}
			}
		}
		
		/// <summary>
		///   A password if authentication is to be used.
		/// </summary>
		[Category("WebUpload")]
		[Description("A password if authentication is to be used.")]
		[DefaultValue("")]
		public string Password {
			get {
				try {
					return obj.GetPassword();
				}
				catch (MailException ex) {
					throw new IPWorksWebuploadException(ex);
				}
			}
			set {
				try {
					obj.SetPassword(value);
				}
				catch (MailException ex) {
					throw new IPWorksWebuploadException(ex);
				}
			}
		}
		
		/// <summary>
		///   A set of properties related to proxy access.
		/// </summary>
		[Category("WebUpload")]
		[Description("A set of properties related to proxy access.")]
		public Proxy Proxy {
 			get { 
				try {
					// Same null handling as Firewall: no settings from the client means null, and
					// assigning null clears them in the client.
					ProxyConfiguration val = obj.GetProxySettings();
					return (val != null) ? new Proxy(val) : null;
				}
				catch (MailException ex) {
					throw new IPWorksWebuploadException(ex);
				}
			}
 			set {
				try {
					obj.SetProxySettings((value != null) ? value.Unwrap() : null);
				}
				catch (MailException ex) {
					throw new IPWorksWebuploadException(ex);
				}
			}
		}
		/// <summary>
		/// Written by the designer only when proxy settings exist.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeProxy() { return this.Proxy != null; }
		
		/// <summary>
		///   Referer URL/document (optional).
		/// </summary>
		[Category("WebUpload")]
		[Description("Referer URL/document (optional).")]
		[DefaultValue("")]
		public string Referer {
			get {
				try {
					return obj.GetReferer();
				}
				catch (MailException ex) {
					throw new IPWorksWebuploadException(ex);
				}
			}
			set {
				try {
					obj.SetReferer(value);
				}
				catch (MailException ex) {
					throw new IPWorksWebuploadException(ex);
				}
			}
		}
		
		/// <summary>
		///   Instructs the component to unconditionally accept the server certificate that matches the supplied certificate.
		/// </summary>
		[Category("WebUpload")]
		[Description("Instructs the component to unconditionally accept the server certificate that matches the supplied certificate.")]
		public Certificate SSLAcceptServerCert {
 			get { 
				try {
					// A null certificate from the client yields null; the setter unwraps the
					// Certificate or passes null.
					Certificate2 val = obj.GetSslCertificate();
					return (val != null) ? new Certificate(val) : null;
				}
				catch (MailException ex) {
					throw new IPWorksWebuploadException(ex);
				}
			}
 			set {
				try {
					obj.SetSslCertificate((value != null) ? value.Unwrap() : null);
				}
				catch (MailException ex) {
					throw new IPWorksWebuploadException(ex);
				}
			}
		}
		/// <summary>
		/// Serialized only when an accepted server certificate is set.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeSSLAcceptServerCert() { return this.SSLAcceptServerCert != null; }
		
		/// <summary>
		///   The certificate to be used during SSL negotiation.
		/// </summary>
		[Category("WebUpload")]
		[Description("The certificate to be used during SSL negotiation.")]
		public Certificate SSLCert {
 			get { 
				try {
					// The client keeps the local certificate behind GetState and SetState; this
					// property is the only place here that reaches it.
					Certificate2 val = obj.GetState();
					return (val != null) ? new Certificate(val) : null;
				}
				catch (MailException ex) {
					throw new IPWorksWebuploadException(ex);
				}
			}
 			set {
				try {
					obj.SetState((value != null) ? value.Unwrap() : null);
				}
				catch (MailException ex) {
					throw new IPWorksWebuploadException(ex);
				}
			}
		}
		/// <summary>
		/// Serialized only when a local certificate is set.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeSSLCert() { return this.SSLCert != null; }
		
		/// <summary>
		///   The server certificate for the last established connection.
		/// </summary>
		[Category("WebUpload")]
		[Description("The server certificate for the last established connection.")]
		public Certificate SSLServerCert {
 			get { 
				try {
					// Read-only: reflects the certificate the server presented on the last
					// connection, or null if none is available.
					Certificate2 val = obj.GetServerCertificate();
					return (val != null) ? new Certificate(val) : null;
				}
				catch (MailException ex) {
					throw new IPWorksWebuploadException(ex);
				}
			}
		}
		/// <summary>
		/// Always false, since a value received from a server is never design-time configuration.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeSSLServerCert() { return false; }
		
		/// <summary>
		///   The first line of the last server response.
		/// </summary>
		[Category("WebUpload")]
		[Description("The first line of the last server response.")]
		[DefaultValue("")]
		public string StatusLine {
			get {
				try {
					// Holds the whole first response line; FireStatus receives the same data split
					// into version, code and text.
					return obj.GetStatusLine();
				}
				catch (MailException ex) {
					throw new IPWorksWebuploadException(ex);
				}
			}
		}
		
		/// <summary>
		///   A timeout for the component.
		/// </summary>
		[Category("WebUpload")]
		[Description("A timeout for the component.")]
		[DefaultValue(60)]
		public int Timeout {
			get {
				try {
					return obj.GetTimeoutCount();
				}
				catch (MailException ex) {
					throw new IPWorksWebuploadException(ex);
				}
			}
			set {
				try {
					obj.SetTimeoutCount(value);
				}
				catch (MailException ex) {
					throw new IPWorksWebuploadException(ex);
				}
			}
		}
		
		/// <summary>
		///   The contents of the last response from the server.
		/// </summary>
		[Category("WebUpload")]
		[Description("The contents of the last response from the server.")]
		public byte[] TransferredDataB {
			get {
				try {
					// Returns the client's byte array directly; TransferredData is the decoded
					// form of the same bytes.
					return obj.GetTransferredData();
				}
				catch (MailException ex) {
					throw new IPWorksWebuploadException(ex);
				}
			}
		}
		
		/// <summary>
		///   The contents of the last response from the server.
		/// </summary>
		[Category("WebUpload")]
		[Description("The contents of the last response from the server.")]
		[DefaultValue("")]
		public string TransferredData {
			get {
				try {
					// Decodes the same bytes as TransferredDataB using the client's current
					// charset, so changing the charset changes this string for unchanged data.
					return TextCodec.GetString(obj.GetTransferredData(), obj.GetCharset());
				}
				catch (MailException ex) {
					throw new IPWorksWebuploadException(ex);
				}
			}
		}
		
		/// <summary>
		///   The maximum of data to be transferred.
		/// </summary>
		[Category("WebUpload")]
		[Description("The maximum of data to be transferred.")]
		[DefaultValue(0L)]
		public long TransferredDataLimit {
			get {
				try {
					// The constructor seeds this with 0, matching DefaultValue(0L).
					return obj.GetTransferredDataLimit();
				}
				catch (MailException ex) {
					throw new IPWorksWebuploadException(ex);
				}
			}
			set {
				try {
					obj.SetTransferredDataLimit(value);
				}
				catch (MailException ex) {
					throw new IPWorksWebuploadException(ex);
				}
			}
		}
		
		/// <summary>
		///   The full set of headers as received from the server.
		/// </summary>
		[Category("WebUpload")]
		[Description("The full set of headers as received from the server.")]
		[DefaultValue("")]
		public string TransferredHeaders {
			get {
				try {
					// Raw header text, in contrast with ParsedHeaders, which wraps the client's
					// parsed collection.
					return obj.GetTransferredHeaders();
				}
				catch (MailException ex) {
					throw new IPWorksWebuploadException(ex);
				}
			}
		}
		
		/// <summary>
		///   The URL to post information to.
		/// </summary>
		[Category("WebUpload")]
		[Description("The URL to post information to.")]
		[DefaultValue("")]
		public string URL {
			get {
				try {
					// The getter reads GetRequestUrl while the setter calls SetUrl; UploadTo also
					// sends to a URL without going through this setter.
					return obj.GetRequestUrl();
				}
				catch (MailException ex) {
					throw new IPWorksWebuploadException(ex);
				}
			}
			set {
				try {
					obj.SetUrl(value);
				}
				catch (MailException ex) {
					throw new IPWorksWebuploadException(ex);
				}
			}
		}
		
		/// <summary>
		///   A user name if authentication is to be used.
		/// </summary>
		[Category("WebUpload")]
		[Description("A user name if authentication is to be used.")]
		[DefaultValue("")]
		public string User {
			get {
				try {
					return obj.GetUsername();
				}
				catch (MailException ex) {
					throw new IPWorksWebuploadException(ex);
				}
			}
			set {
				try {
					obj.SetUsername(value);
				}
				catch (MailException ex) {
					throw new IPWorksWebuploadException(ex);
				}
			}
		}
		


		
		/// <summary>
		///   Adds a new outgoing cookie to the list of cookies to send.
		/// </summary>
		public void AddCookie(string cookieName, string cookieValue) {
			// Every public method opens with this gate: the first call without a passed check runs
			// DoLicenseCheck and sets rtk_pass, and later calls skip it.
			if (!this.rtk_pass) {
				DoLicenseCheck();
				this.rtk_pass = true;
			}
			try {
				obj.SetCookie(cookieName, cookieValue);
			}
			catch (MailException ex) {
				throw new IPWorksWebuploadException(ex);
			}
		}
		
		/// <summary>
		///   Adds a file variable to be posted.
		/// </summary>
		public void AddFileVar(string fileVar, string fileName) {
			// Registers a file variable in the client; Upload or UploadTo later sends it with the
			// request.
			if (!this.rtk_pass) {
				DoLicenseCheck();
				this.rtk_pass = true;
			}
			try {
				obj.AddFileVariable(fileVar, fileName);
			}
			catch (MailException ex) {
				throw new IPWorksWebuploadException(ex);
			}
		}
		
		/// <summary>
		/// The license gate runs and the pending-call guard is checked on the calling thread, so an
		/// InvalidOperationException is thrown synchronously rather than through the Task.
		/// </summary>
		public Task AddFileVarAsync(string fileVar, string fileName) {			
			if (!this.rtk_pass) {
				DoLicenseCheck();
				this.rtk_pass = true;
			}
			// Any pending Async call blocks this one, whichever of the four methods started it.
			if (this.asyncMethodName.Length > 0)
				throw new InvalidOperationException("The previous call to '" + this.asyncMethodName + "' has not yet completed.");
			
			this.asyncMethodName = "AddFileVarAsync";
			// A MailException is captured instead of thrown, so the Task completes successfully
			// and the error reaches subscribers only through AddFileVarCompleted. An exception of
			// any other type faults the Task, and the finally block still clears the guard.
			return Task.Run(() => {
				MailException _ex = null;

				try {
					obj.AddFileVariable(fileVar, fileName);
				}
				catch (MailException ex) {
					_ex = ex;
				}
				finally {
					// The guard is cleared before the Completed event fires, so a Completed
					// handler may start another Async call. On success the args carry no error
					// fields.
					this.asyncMethodName = "";
					if(this.AddFileVarCompleted != null) {
						WebuploadAsyncCompletedEventArgs args = new WebuploadAsyncCompletedEventArgs();
						if (_ex != null) {
							args._ErrorCode = _ex.ErrorCode();
							args._Description = _ex.GetDescription();
						}
						this.AddFileVarCompleted(this, args);
					}
				}
			});
		}
		
		/// <summary>
		///   Adds a variable to be posted.
		/// </summary>
		public void AddFormVar(string varName, string varValue) {
			// Registers a form variable in the client; the request carries it when Upload or
			// UploadTo runs.
			if (!this.rtk_pass) {
				DoLicenseCheck();
				this.rtk_pass = true;
			}
			try {
				obj.AddFormVariable(varName, varValue);
			}
			catch (MailException ex) {
				throw new IPWorksWebuploadException(ex);
			}
		}
		
		/// <summary>
		/// Same contract as AddFileVarAsync: the guard is checked synchronously, and a
		/// MailException is reported through AddFormVarCompleted rather than through the Task.
		/// </summary>
		public Task AddFormVarAsync(string varName, string varValue) {			
			if (!this.rtk_pass) {
				DoLicenseCheck();
				this.rtk_pass = true;
			}
			if (this.asyncMethodName.Length > 0)
				throw new InvalidOperationException("The previous call to '" + this.asyncMethodName + "' has not yet completed.");
			
			this.asyncMethodName = "AddFormVarAsync";
			return Task.Run(() => {
				MailException _ex = null;

				try {
					obj.AddFormVariable(varName, varValue);
				}
				catch (MailException ex) {
					_ex = ex;
				}
				finally {
					// Clearing the guard before raising the event lets a handler start the next
					// Async call.
					this.asyncMethodName = "";
					if(this.AddFormVarCompleted != null) {
						WebuploadAsyncCompletedEventArgs args = new WebuploadAsyncCompletedEventArgs();
						if (_ex != null) {
							args._ErrorCode = _ex.ErrorCode();
							args._Description = _ex.GetDescription();
						}
						this.AddFormVarCompleted(this, args);
					}
				}
			});
		}
		
		/// <summary>
		///   Set or retrieve a configuration setting.
		/// </summary>
		public string Config(string configurationString) {
			// These four keys are answered locally before the license gate, so they work even when
			// the check has not yet run. Every other string is forwarded to the client after the
			// gate.
			if (configurationString == "NodeID") return NodeIdentity.GetNodeId();
			if (configurationString == "BuildInfo") return "20.0.8131";
			if (configurationString == "MajorVersion") return "20";
			// Passes the current rtk, which may be null or empty; LicenseManager produces the
			// text.
			if (configurationString == "LicenseInfo") return LicenseManager.GetLicenseInfo(51, typeof(Webupload), rtk, "");
			if (!this.rtk_pass) {
				DoLicenseCheck();
				this.rtk_pass = true;
			}
			try {
				return obj.Config(configurationString);
			}
			catch (MailException ex) {
				throw new IPWorksWebuploadException(ex);
			}
		}

		static Webupload() {}
	
		
		/// <summary>
		///   Processes events from the internal message queue.
		/// </summary>
		public void DoEvents() {
			if (!this.rtk_pass) {
				DoLicenseCheck();
				this.rtk_pass = true;
			}
			try {
				// WaitBriefly lets the client process queued work for a short time and then
				// return; this method adds no loop of its own.
				obj.WaitBriefly();
			}
			catch (MailException ex) {
				throw new IPWorksWebuploadException(ex);
			}
		}
		
		/// <summary>
		///   This method interrupts the method currently executing in the component.
		/// </summary>
		public void Interrupt() {
			if (!this.rtk_pass) {
				DoLicenseCheck();
				this.rtk_pass = true;
			}
			try {
				// Forwards to the client, which stops whatever operation it is currently running.
				obj.Interrupt();
			}
			catch (MailException ex) {
				throw new IPWorksWebuploadException(ex);
			}
		}
		
		/// <summary>
		///   Resets the class.
		/// </summary>
		public void Reset() {
			if (!this.rtk_pass) {
				DoLicenseCheck();
				this.rtk_pass = true;
			}
			try {
				// Resets the client's state. Handlers on this component and asyncMethodName are
				// not touched by this call.
				obj.Reset();
			}
			catch (MailException ex) {
				throw new IPWorksWebuploadException(ex);
			}
		}
		
		/// <summary>
		///   Uploads files to the specified URL.
		/// </summary>
		public void Upload() {
			if (!this.rtk_pass) {
				DoLicenseCheck();
				this.rtk_pass = true;
			}
			try {
				// Send uses the URL property together with the file and form variables and
				// settings already stored in the client. Events fire on the calling thread while
				// it runs.
				obj.Send();
			}
			catch (MailException ex) {
				throw new IPWorksWebuploadException(ex);
			}
		}
		
		/// <summary>
		/// Same contract as AddFileVarAsync: one pending call at a time, and a MailException is
		/// reported through UploadCompleted with its code and description, not through the Task.
		/// </summary>
		public Task UploadAsync() {			
			if (!this.rtk_pass) {
				DoLicenseCheck();
				this.rtk_pass = true;
			}
			if (this.asyncMethodName.Length > 0)
				throw new InvalidOperationException("The previous call to '" + this.asyncMethodName + "' has not yet completed.");
			
			this.asyncMethodName = "UploadAsync";
			// The Task runs Send on a thread-pool thread, so the Fire* events raised during the
			// upload reach handlers on that thread rather than on the caller's thread.
			return Task.Run(() => {
				MailException _ex = null;

				try {
					obj.Send();
				}
				catch (MailException ex) {
					_ex = ex;
				}
				finally {
					// Cleared before UploadCompleted fires, so a handler can start another upload.
					this.asyncMethodName = "";
					if(this.UploadCompleted != null) {
						WebuploadAsyncCompletedEventArgs args = new WebuploadAsyncCompletedEventArgs();
						if (_ex != null) {
							args._ErrorCode = _ex.ErrorCode();
							args._Description = _ex.GetDescription();
						}
						this.UploadCompleted(this, args);
					}
				}
			});
		}
		
		/// <summary>
		///   Used to initiate a request to a specific URL. This method may be called instead of setting the URL 
		///   before requests.
		/// </summary>
		public void UploadTo(string URL) {
			if (!this.rtk_pass) {
				DoLicenseCheck();
				this.rtk_pass = true;
			}
			try {
				// The URL argument goes straight to SendUrl; whether the URL property changes as a
				// result depends on the client.
				obj.SendUrl(URL);
			}
			catch (MailException ex) {
				throw new IPWorksWebuploadException(ex);
			}
		}
		
		/// <summary>
		/// Same guard and error-capture contract as UploadAsync, with UploadToCompleted as the
		/// completion event.
		/// </summary>
		public Task UploadToAsync(string URL) {			
			if (!this.rtk_pass) {
				DoLicenseCheck();
				this.rtk_pass = true;
			}
			if (this.asyncMethodName.Length > 0)
				throw new InvalidOperationException("The previous call to '" + this.asyncMethodName + "' has not yet completed.");
			
			this.asyncMethodName = "UploadToAsync";
			// The URL is captured by the lambda, so the value passed to this call is used even if
			// the URL property changes before the task runs.
			return Task.Run(() => {
				MailException _ex = null;

				try {
					obj.SendUrl(URL);
				}
				catch (MailException ex) {
					_ex = ex;
				}
				finally {
					// Cleared before UploadToCompleted fires, as in the other Async methods.
					this.asyncMethodName = "";
					if(this.UploadToCompleted != null) {
						WebuploadAsyncCompletedEventArgs args = new WebuploadAsyncCompletedEventArgs();
						if (_ex != null) {
							args._ErrorCode = _ex.ErrorCode();
							args._Description = _ex.GetDescription();
						}
						this.UploadToCompleted(this, args);
					}
				}
			});
		}
		

	
	
		// Events delegate definitions

		public delegate void OnConnectedHandler(object sender, WebuploadConnectedEventArgs e);
		
		public delegate void OnConnectionStatusHandler(object sender, WebuploadConnectionStatusEventArgs e);
		
		public delegate void OnDisconnectedHandler(object sender, WebuploadDisconnectedEventArgs e);
		
		public delegate void OnEndTransferHandler(object sender, WebuploadEndTransferEventArgs e);
		
		public delegate void OnErrorHandler(object sender, WebuploadErrorEventArgs e);
		
		public delegate void OnHeaderHandler(object sender, WebuploadHeaderEventArgs e);
		
		public delegate void OnLogHandler(object sender, WebuploadLogEventArgs e);
		
		public delegate void OnRedirectHandler(object sender, WebuploadRedirectEventArgs e);
		
		public delegate void OnSSLServerAuthenticationHandler(object sender, WebuploadSSLServerAuthenticationEventArgs e);
		
		public delegate void OnSSLStatusHandler(object sender, WebuploadSSLStatusEventArgs e);
		
		public delegate void OnSetCookieHandler(object sender, WebuploadSetCookieEventArgs e);
		
		public delegate void OnStartTransferHandler(object sender, WebuploadStartTransferEventArgs e);
		
		public delegate void OnStatusHandler(object sender, WebuploadStatusEventArgs e);
		
		public delegate void OnTransferHandler(object sender, WebuploadTransferEventArgs e);
		
		/// <summary>
		/// The four *Completed delegates share WebuploadAsyncCompletedEventArgs, whose error fields
		/// are filled only when the underlying call threw a MailException.
		/// </summary>
		public delegate void OnUploadCompletedHandler(object sender, WebuploadAsyncCompletedEventArgs e);
		
		public delegate void OnUploadProgressHandler(object sender, WebuploadUploadProgressEventArgs e);
		
		public delegate void OnUploadToCompletedHandler(object sender, WebuploadAsyncCompletedEventArgs e);
		
		public delegate void OnAddFileVarCompletedHandler(object sender, WebuploadAsyncCompletedEventArgs e);
		
		public delegate void OnAddFormVarCompletedHandler(object sender, WebuploadAsyncCompletedEventArgs e);
		
	}
	
}
