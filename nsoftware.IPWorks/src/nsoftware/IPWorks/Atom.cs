/*
 * Wraps an AtomFeedClient engine held in obj inside a designer-visible Component that exposes Atom
 * feed reading, publishing and file operations over HTTP. The constructor creates the engine,
 * hands it this component and a shared sync object, and seeds its defaults. Every property getter
 * and setter then forwards to one engine call and rethrows any engine MailException as the Atom
 * exception type. Public methods do the same after a license check that runs only until rtk_pass
 * is set. Each Async variant runs the same engine call on the thread pool, allows one pending
 * async call at a time through asyncMethodName, and reports its outcome through a Completed event
 * rather than through the returned task. The public Fire methods turn callback arguments into
 * event args and keep handler exceptions from escaping.
 */
using Asn1Codec;
using Support;
using System;
using System.ComponentModel;
using System.Reflection;
using System.Resources;
using System.Threading;
using System.Threading.Tasks;
namespace nsoftware.IPWorks
{
    /// <summary>
    /// Implements IHttpRequestEvents and ISslEvents so the engine, which receives this instance at
    /// construction, has a target for its callbacks. Deriving from Component gives designer support
    /// and the Dispose(bool) hook overridden below.
    /// </summary>
    public class Atom: System.ComponentModel.Component, IHttpRequestEvents, ISslEvents
	{
		#region Event Declarations
        /// <summary>
        /// The Completed delegates for the async methods all share AtomAsyncCompletedEventArgs,
        /// which is given only an error code and a description. On success neither is set, so both
        /// keep their defaults.
        /// </summary>
        public delegate void OnAddNamespaceCompletedHandler(object sender, AtomAsyncCompletedEventArgs e);

        /// <summary>
        /// Each remaining delegate pairs with one On event and its own args type, and each args
        /// object is filled in by the matching Fire method further down.
        /// </summary>
        public delegate void OnConnectedHandler(object sender, AtomConnectedEventArgs e);

		public delegate void OnConnectionStatusHandler(object sender, AtomConnectionStatusEventArgs e);

        public delegate void OnDeleteResourceCompletedHandler(object sender, AtomAsyncCompletedEventArgs e);

        public delegate void OnDisconnectedHandler(object sender, AtomDisconnectedEventArgs e);

		public delegate void OnEndTransferHandler(object sender, AtomEndTransferEventArgs e);

		public delegate void OnErrorHandler(object sender, AtomErrorEventArgs e);

        public delegate void OnGetFeedCompletedHandler(object sender, AtomAsyncCompletedEventArgs e);

		public delegate void OnGetPropertyCompletedHandler(object sender, AtomAsyncCompletedEventArgs e);

        public delegate void OnGetResourceCompletedHandler(object sender, AtomAsyncCompletedEventArgs e);

        public delegate void OnHeaderHandler(object sender, AtomHeaderEventArgs e);

		public delegate void OnLogHandler(object sender, AtomLogEventArgs e);

        public delegate void OnPostResourceCompletedHandler(object sender, AtomAsyncCompletedEventArgs e);

        public delegate void OnPutCompletedHandler(object sender, AtomAsyncCompletedEventArgs e);

        public delegate void OnPutResourceCompletedHandler(object sender, AtomAsyncCompletedEventArgs e);

        public delegate void OnReadFileCompletedHandler(object sender, AtomAsyncCompletedEventArgs e);

        public delegate void OnRedirectHandler(object sender, AtomRedirectEventArgs e);

        public delegate void OnSSLServerAuthenticationHandler(object sender, AtomSSLServerAuthenticationEventArgs e);

		public delegate void OnSSLStatusHandler(object sender, AtomSSLStatusEventArgs e);

        public delegate void OnSetCookieHandler(object sender, AtomSetCookieEventArgs e);
		public delegate void OnSetPropertyCompletedHandler(object sender, AtomAsyncCompletedEventArgs e);

        public delegate void OnStartTransferHandler(object sender, AtomStartTransferEventArgs e);

        public delegate void OnStatusHandler(object sender, AtomStatusEventArgs e);

		public delegate void OnTransferHandler(object sender, AtomTransferEventArgs e);

        public delegate void OnWriteFileCompletedHandler(object sender, AtomAsyncCompletedEventArgs e);
		#endregion

		#region Private Fields And Constructors
		/// <summary>
		/// The engine that holds all request, feed and connection state. This class keeps no copies
		/// of that state; each property read goes back to the engine, so values reflect the
		/// engine's current state at the time of the call.
		/// </summary>
		private AtomFeedClient obj;
		/// <summary>
		/// Created once per component and passed to the engine's constructor. This class never
		/// locks on it itself; the SyncRoot property reads and replaces the engine's sync root
		/// through the engine.
		/// </summary>
		private object syncObj;
        
		/// <summary>
		/// Chains with an empty key, so no license check runs during construction and rtk_pass
		/// stays false until the first public method call triggers DoLicenseCheck.
		/// </summary>
		public Atom() : this("")
		{
		}

		/// <summary>
		/// Chains to the key constructor with an empty key first, so the engine and its defaults
		/// already exist when the caller's context object is stored.
		/// </summary>
		public Atom(object context) : this("")
		{
			uiContext = context;
		}

		/// <summary>
		/// Empty while no async call is pending. Each Async method sets it to its own name before
		/// starting the task and clears it in the task's finally block. Any other Async method
		/// started in between sees a non-empty value and throws InvalidOperationException, whose
		/// message uses this name. Synchronous methods never read it.
		/// </summary>
		private string asyncMethodName = "";
		public Atom(string rtk)
		{
			try
			{
				// syncObj has to exist before the engine is built, because the engine constructor
				// takes it together with this component.
				syncObj = new object();
				obj = new AtomFeedClient(this, syncObj);
                
				// Seeds the engine with the starting values that the DefaultValue attributes on
				// the matching properties describe, for example Timeout's 60. AuthScheme and
				// FollowRedirects get raw 0 casts rather than enum members.
				obj.SetAcceptTypes("");
				obj.SetAuthorization("");
				obj.SetAuthScheme((int) 0);
				obj.SetFollowRedirects((int) 0);
				obj.SetFilePath("");
				obj.SetPassword("");
				obj.SetSlug("");
				obj.SetTimeoutCount(60);
				obj.SetTransferredDataLimit((long) 0L);
				obj.SetFilePath2("");
				obj.SetUsername("");
			}
			catch(MailException) {}

			// A null or empty key skips validation entirely. A non-empty key is stored, checked at
			// once, and rtk_pass is set, so later public method calls skip the check.
			if (rtk != null && rtk.Length > 0)
			{
				this.rtk = rtk;
				this.DoLicenseCheck();
				rtk_pass = true;
			}
		}
		/// <summary>
		/// The runtime key. It is set by the key constructor, by the RuntimeLicense setter, or
		/// filled lazily by the RuntimeLicense getter. It may be null, and the getters treat null
		/// and empty alike.
		/// </summary>
		private string rtk;
		/// <summary>
		/// Set to true after the first check, whether that check ran in the constructor or on the
		/// first public method call. Properties never consult it; only methods do.
		/// </summary>
		private bool rtk_pass;
		private object uiContext;

		private void MyDispose()
		{
			obj.Dispose();
		}

		/// <summary>
		/// Disposes the engine in a try so that base.Dispose still runs in the finally if the
		/// engine's Dispose throws. The engine is disposed whether disposing is true or false.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			try
			{
				MyDispose();
			}
			finally
			{
				base.Dispose(disposing);
			}
		}

		/// <summary>
		/// Validates the stored key against this type. A LicenseException is caught here: its
		/// message is passed to ShowTrialDialog together with a fixed title, and rtk_pass is set,
		/// so that exception type never reaches the caller. Any other exception type from Validate
		/// propagates out of the calling method.
		/// </summary>
		private void DoLicenseCheck()
		{
			try
			{
				Asn1Codec.LicenseManager.Validate(69, typeof(Atom), rtk);
			}
			catch(Asn1Codec.LicenseException _e)
			{
				string title = "IPWorks 2020 (Atom)";
				string error = _e.Message;
				ShowTrialDialog(error, title);
				rtk_pass = true;
			}
		}

		private void ShowTrialDialog(string error, string title)
		{
		}

		[DefaultValue("")]
        [Category("Atom")]
        [Description("Runtime license key (derived automatically from the development license).")]
        public string RuntimeLicense
		{
			// Returns the stored key when it is non-empty. Otherwise it asks LicenseManager for a
			// runtime key, stores whatever comes back, and ignores any exception from that call. A
			// null result yields "", so the getter never returns null.
			get
			{
				if (rtk != null && rtk.Length > 0)
					return rtk;
				try
				{
					int state = 0;
					rtk = Asn1Codec.LicenseManager.GetRuntimeKey(69, typeof(Atom), ref state);
				}
				catch(Exception) {}

				if (rtk != null)
					return rtk;
				return "";
			}
			// A null or empty value is ignored and the current key stays. A non-empty value
			// replaces the key. The exact value "-" is first stored and then cleared to null,
			// which makes the next get try LicenseManager again.
			set
			{
				if (value != null && value.Length > 0)
					rtk = value;
				if (value == "-")
					rtk = null;
			}
		}

        [Description("Information about the component. Click to visit the product web page.")]
        [DefaultValue("IPWorks 2020 - www.nsoftware.com")]
		public string About
		{
			// Always returns the same fixed text. The setter discards whatever value it is given,
			// so assignments from a designer have no effect.
			get
			{
				return "IPWorks 2020 [Build 8131]";
			}
			set { }
		}

        #region AddNamespace Async
		/// <summary>
		/// Like the other Completed events in this region, it is raised from the thread-pool task,
		/// on that pool thread rather than the caller's, after the engine call finishes or fails.
		/// </summary>
		public event OnAddNamespaceCompletedHandler AddNamespaceCompleted;

		#endregion

        #region DeleteResource Async
		public event OnDeleteResourceCompletedHandler DeleteResourceCompleted;

		#endregion

        #region GetFeed Async
		public event OnGetFeedCompletedHandler GetFeedCompleted;

		#endregion

        #region GetProperty Async
		public event OnGetPropertyCompletedHandler GetPropertyCompleted;

		#endregion

        #region GetResource Async
		public event OnGetResourceCompletedHandler GetResourceCompleted;

		#endregion

        #region PostResource Async
		public event OnPostResourceCompletedHandler PostResourceCompleted;

		#endregion

        #region Put Async
		public event OnPutCompletedHandler PutCompleted;

		#endregion

        #region PutResource Async
		public event OnPutResourceCompletedHandler PutResourceCompleted;

		#endregion

        #region ReadFile Async
		public event OnReadFileCompletedHandler ReadFileCompleted;

		#endregion

        #region SetProperty Async
		public event OnSetPropertyCompletedHandler SetPropertyCompleted;

		#endregion

        #region WriteFile Async
		public event OnWriteFileCompletedHandler WriteFileCompleted;

		#endregion
		#endregion

		#region Event Handlers
		/// <summary>
		/// The Fire methods from here down share one shape. They do nothing without subscribers.
		/// They copy the engine's charset into the args, invoke the handlers, and catch anything a
		/// handler throws.
		/// </summary>
		[Description("Fired immediately after a connection completes (or fails).")]
		public event OnConnectedHandler OnConnected;
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireConnected(int statusCode, string description)
		{
			if (OnConnected != null)
			{
				AtomConnectedEventArgs e = new AtomConnectedEventArgs();
				// The charset comes from the engine at the moment of the event. Args created here
				// therefore match the engine's current charset, not the one in force when the
				// request started.
				e.Charset = obj.GetCharset();
				e._StatusCode = statusCode;
				e._Description = description;

				try {
					OnConnected(this, e);
				}
				catch (Exception _e) {
                            // A handler exception is wrapped with error code -1 and the handler's
                            // message. It is raised through OnError via ReportEventError and then
                            // passed to the engine's ReportError. It is never rethrown to the
                            // caller of FireConnected.
                            MailException _ex = new MailException(_e, -1, "An unhandled error occurred in the Connected event handler: " + _e.Message);
                            ReportEventError(_ex);
                            obj.ReportError(_ex);
				}
			}
		} //public void FireConnected

		[Description("Fired to indicate changes in connection state.")]
		public event OnConnectionStatusHandler OnConnectionStatus;
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireConnectionStatus(string connectionEvent, int statusCode, string description)
		{
			if (OnConnectionStatus != null)
			{
				AtomConnectionStatusEventArgs e = new AtomConnectionStatusEventArgs();
				e.Charset = obj.GetCharset();
				e._ConnectionEvent = connectionEvent;
				e._StatusCode = statusCode;
				e._Description = description;

				try {
					OnConnectionStatus(this, e);
				}
				catch (Exception _e) {
                            MailException _ex = new MailException(_e, -1, "An unhandled error occurred in the ConnectionStatus event handler: " + _e.Message);
                            ReportEventError(_ex);
                            obj.ReportError(_ex);
				}
			}
		} //public void FireConnectionStatus

		[Description("Fired when a connection is closed.")]
		public event OnDisconnectedHandler OnDisconnected;
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireDisconnected(int statusCode, string description)
		{
			if (OnDisconnected != null)
			{
				AtomDisconnectedEventArgs e = new AtomDisconnectedEventArgs();
				e.Charset = obj.GetCharset();
				e._StatusCode = statusCode;
				e._Description = description;

				try {
					OnDisconnected(this, e);
				}
				catch (Exception _e) {
                            MailException _ex = new MailException(_e, -1, "An unhandled error occurred in the Disconnected event handler: " + _e.Message);
                            ReportEventError(_ex);
                            obj.ReportError(_ex);
				}
			}
		} //public void FireDisconnected

		[Description("Fired when a document finishes transferring.")]
		public event OnEndTransferHandler OnEndTransfer;
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireEndTransfer(int direction)
		{
			if (OnEndTransfer != null)
			{
				AtomEndTransferEventArgs e = new AtomEndTransferEventArgs();
				e.Charset = obj.GetCharset();
				e._Direction = direction;

				try {
					OnEndTransfer(this, e);
				}
				catch (Exception _e) {
                            MailException _ex = new MailException(_e, -1, "An unhandled error occurred in the EndTransfer event handler: " + _e.Message);
                            ReportEventError(_ex);
                            obj.ReportError(_ex);
				}
			}
		} //public void FireEndTransfer

		[Description("Information about errors during data delivery.")]
		public event OnErrorHandler OnError;
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireError(int errorCode, string description)
		{
			if (OnError != null)
			{
				AtomErrorEventArgs e = new AtomErrorEventArgs();
				e.Charset = obj.GetCharset();
				e._ErrorCode = errorCode;
				e._Description = description;

				try {
					OnError(this, e);
				}
				catch (Exception _e) {
                            MailException _ex = new MailException(_e, -1, "An unhandled error occurred in the Error event handler: " + _e.Message);
                            obj.ReportError(_ex);
				}
			}
		} //public void FireError

		[Description("Fired every time a header line comes in.")]
		public event OnHeaderHandler OnHeader;
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireHeader(string field, string value)
		{
			if (OnHeader != null)
			{
				AtomHeaderEventArgs e = new AtomHeaderEventArgs();
				e.Charset = obj.GetCharset();
				e._Field = field;
				e._Value = value;

				try {
					OnHeader(this, e);
				}
				catch (Exception _e) {
                            MailException _ex = new MailException(_e, -1, "An unhandled error occurred in the Header event handler: " + _e.Message);
                            ReportEventError(_ex);
                            obj.ReportError(_ex);
				}
			}
		} //public void FireHeader

		[Description("Fires once for each log message.")]
		public event OnLogHandler OnLog;
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireLog(int logLevel, string message, string logType)
		{
			if (OnLog != null)
			{
				AtomLogEventArgs e = new AtomLogEventArgs();
				e.Charset = obj.GetCharset();
				e._LogLevel = logLevel;
				e._Message = message;
				e._LogType = logType;

				try {
					OnLog(this, e);
				}
				catch (Exception _e) {
                            MailException _ex = new MailException(_e, -1, "An unhandled error occurred in the Log event handler: " + _e.Message);
                            ReportEventError(_ex);
                            obj.ReportError(_ex);
				}
			}
		} //public void FireLog

		[Description("Fired when a redirection is received from the server.")]
		public event OnRedirectHandler OnRedirect;
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireRedirect(string location, bool[] accept)
		{
			if (OnRedirect != null)
			{
				AtomRedirectEventArgs e = new AtomRedirectEventArgs();
				e.Charset = obj.GetCharset();
				e._Location = location;
				e._Accept = accept[0];

				try {
					OnRedirect(this, e);
				}
				catch (Exception _e) {
                            MailException _ex = new MailException(_e, -1, "An unhandled error occurred in the Redirect event handler: " + _e.Message);
                            ReportEventError(_ex);
                            obj.ReportError(_ex);
				}

				accept[0] = e._Accept;
			}
		} //public void FireRedirect

		[Description("Fired for every cookie set by the server.")]
		public event OnSetCookieHandler OnSetCookie;
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireSetCookie(string name, string value, string expires, string domain, string path, bool secure)
		{
			if (OnSetCookie != null)
			{
				AtomSetCookieEventArgs e = new AtomSetCookieEventArgs();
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
				catch (Exception _e) {
                            MailException _ex = new MailException(_e, -1, "An unhandled error occurred in the SetCookie event handler: " + _e.Message);
                            ReportEventError(_ex);
                            obj.ReportError(_ex);
				}
			}
		} //public void FireSetCookie

		[Description("Fired after the server presents its certificate to the client.")]
		public event OnSSLServerAuthenticationHandler OnSSLServerAuthentication;
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireSSLServerAuthentication(byte[] certEncoded, string certSubject, string certIssuer, string status, bool[] accept)
		{
			if (OnSSLServerAuthentication != null)
			{
				AtomSSLServerAuthenticationEventArgs e = new AtomSSLServerAuthenticationEventArgs();
				e.Charset = obj.GetCharset();
				e._CertEncodedB = certEncoded;
				e._CertSubject = certSubject;
				e._CertIssuer = certIssuer;
				e._Status = status;
				e._Accept = accept[0];

				try {
					OnSSLServerAuthentication(this, e);
				}
				catch (Exception _e) {
                            MailException _ex = new MailException(_e, -1, "An unhandled error occurred in the SSLServerAuthentication event handler: " + _e.Message);
                            ReportEventError(_ex);
                            obj.ReportError(_ex);
				}

				accept[0] = e._Accept;
			}
		} //public void FireSSLServerAuthentication

		[Description("Shows the progress of the secure connection.")]
		public event OnSSLStatusHandler OnSSLStatus;
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireSSLStatus(string message)
		{
			if (OnSSLStatus != null)
			{
				AtomSSLStatusEventArgs e = new AtomSSLStatusEventArgs();
				e.Charset = obj.GetCharset();
				e._Message = message;

				try {
					OnSSLStatus(this, e);
				}
				catch (Exception _e) {
                            MailException _ex = new MailException(_e, -1, "An unhandled error occurred in the SSLStatus event handler: " + _e.Message);
                            ReportEventError(_ex);
                            obj.ReportError(_ex);
				}
			}
		} //public void FireSSLStatus

		[Description("Fired when a document starts transferring (after the headers).")]
		public event OnStartTransferHandler OnStartTransfer;
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireStartTransfer(int direction)
		{
			if (OnStartTransfer != null)
			{
				AtomStartTransferEventArgs e = new AtomStartTransferEventArgs();
				e.Charset = obj.GetCharset();
				e._Direction = direction;

				try {
					OnStartTransfer(this, e);
				}
				catch (Exception _e) {
                            MailException _ex = new MailException(_e, -1, "An unhandled error occurred in the StartTransfer event handler: " + _e.Message);
                            ReportEventError(_ex);
                            obj.ReportError(_ex);
				}
			}
		} //public void FireStartTransfer

		[Description("Fired when the HTTP status line is received from the server.")]
		public event OnStatusHandler OnStatus;
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireStatus(string HTTPVersion, int statusCode, string description)
		{
			if (OnStatus != null)
			{
				AtomStatusEventArgs e = new AtomStatusEventArgs();
				e.Charset = obj.GetCharset();
				e._HTTPVersion = HTTPVersion;
				e._StatusCode = statusCode;
				e._Description = description;

				try {
					OnStatus(this, e);
				}
				catch (Exception _e) {
                            MailException _ex = new MailException(_e, -1, "An unhandled error occurred in the Status event handler: " + _e.Message);
                            ReportEventError(_ex);
                            obj.ReportError(_ex);
				}
			}
		} //public void FireStatus

		[Description("Fired while a document transfers (delivers document).")]
		public event OnTransferHandler OnTransfer;
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireTransfer(int direction, long bytesTransferred, int percentDone, byte[] text)
		{
			if (OnTransfer != null)
			{
				AtomTransferEventArgs e = new AtomTransferEventArgs();
				e.Charset = obj.GetCharset();
				e._Direction = direction;
				e._BytesTransferred = bytesTransferred;
				e._PercentDone = percentDone;
				e._TextB = text;

				try {
					OnTransfer(this, e);
				}
				catch (Exception _e) {
                            MailException _ex = new MailException(_e, -1, "An unhandled error occurred in the Transfer event handler: " + _e.Message);
                            ReportEventError(_ex);
                            obj.ReportError(_ex);
				}
			}
		} //public void FireTransfer

		/// <summary>
		/// Raises OnError with the code and description taken from the wrapped exception. Charset
		/// is not set on these args. This invocation has no try block, so an exception from an
		/// Error handler here leaves the calling Fire method's catch block and reaches its caller.
		/// </summary>
		private void ReportEventError(MailException ce)
		{
			if (OnError != null)
			{
				AtomErrorEventArgs e = new AtomErrorEventArgs();
				e._ErrorCode = ce.ErrorCode();
				e._Description = ce.GetDescription();
				OnError(this, e);
			}
		}

		#endregion // Event Handlers

		#region Properties

        [Description("Gets or sets an object that can be used to synchronize access to this component.")]
        public object SyncRoot
        {
			get
			{
				// Each get and set goes through the engine. Whether the object returned is syncObj
				// depends on the engine and any earlier set.
				return obj.GetSyncRoot();
			}

			set
			{
				obj.SetSyncRoot(value);
			}
		}

		[Category("Atom")]
        [Description("A list of acceptable MIME types for the request.")]
        [DefaultValue("")]
		public string Accept
		{
			// Like every property below, it performs a single engine call and converts an engine
			// MailException into the Atom exception type, while other exception types pass through
			// unchanged.
			get
			{
				try
				{
					return obj.GetAcceptTypes();
				}
				catch(MailException _e)
				{
					throw new IPWorksAtomException(_e);
				}
			}
			set
			{
				try 
				{
					obj.SetAcceptTypes(value);
				}
				catch(MailException _e)
				{
					throw new IPWorksAtomException(_e);
				}
			}

		}
		[Category("Atom")]
        [Description("The complete content of the Atom resource.")]
		public byte[] AtomDataB
		{
			get
			{
				try
				{
					// Returns the engine's output bytes as given by GetOutput, with no copying
					// done at this level.
					return obj.GetOutput();
				}
				catch(MailException _e)
				{
					throw new IPWorksAtomException(_e);
				}
			}
			set
			{
				try 
				{
					// Clones a non-null array before loading it, so later changes the caller makes
					// to its own array do not reach the engine. Null is passed to LoadBytes as
					// null.
					obj.LoadBytes(value != null ? (byte[]) value.Clone() : null);
				}
				catch(MailException _e)
				{
					throw new IPWorksAtomException(_e);
				}
			}

		}
		[Category("Atom")]
        [Description("The complete content of the Atom resource.")]
        [DefaultValue("")]
		public string AtomData
		{
			get
			{
				try
				{
					// Decodes the same bytes as AtomDataB with the engine's current charset.
					// Changing the charset between a set and a get can therefore return different
					// text for the same bytes.
					return TextCodec.GetString(obj.GetOutput(), obj.GetCharset());
				}
				catch(MailException _e)
				{
					throw new IPWorksAtomException(_e);
				}
			}
			set
			{
				try 
				{
					// Encodes with the engine's charset at the time of the set, then loads the
					// bytes the same way AtomDataB's setter does, but without the clone step,
					// since the encoder's result is passed directly.
					obj.LoadBytes(TextCodec.GetBytes(value, obj.GetCharset()));
				}
				catch(MailException _e)
				{
					throw new IPWorksAtomException(_e);
				}
			}

		}

		/// <summary>
		/// Loads only the range of value chosen by offset and length, cut out by
		/// CodecUtilities.SliceBytes. It is the only way to load part of a buffer without slicing
		/// it first.
		/// </summary>
		public void SetAtomData(byte[] value, int offset, int length)
		{
			try
			{
				obj.LoadBytes(Asn1Codec.CodecUtilities.SliceBytes(value, offset, length));
			}
			catch(MailException _e)
			{
				throw new IPWorksAtomException(_e);
			}
		}
		[Category("Atom")]
        [Description("The Authorization string to be sent to the server.")]
        [DefaultValue("")]
		public string Authorization
		{
			get
			{
				try
				{
					return obj.GetAuthorization();
				}
				catch(MailException _e)
				{
					throw new IPWorksAtomException(_e);
				}
			}
			set
			{
				try 
				{
					obj.SetAuthorization(value);
				}
				catch(MailException _e)
				{
					throw new IPWorksAtomException(_e);
				}
			}

		}
		[Category("Atom")]
        [Description("The authentication scheme to use when server authorization is required.")]
        [DefaultValue(AtomAuthSchemes.authBasic)]
		public AtomAuthSchemes AuthScheme
		{
			get
			{
				try
				{
					// A C# cast from int to an enum does no range check, so an engine value
					// outside AtomAuthSchemes is returned as an unnamed enum value rather than
					// failing.
					return (AtomAuthSchemes) obj.GetAuthScheme();
				}
				catch(MailException _e)
				{
					throw new IPWorksAtomException(_e);
				}
			}
			set
			{
				try 
				{
					obj.SetAuthScheme((int) value);
				}
				catch(MailException _e)
				{
					throw new IPWorksAtomException(_e);
				}
			}

		}
        /// <summary>
        /// Designers call ShouldSerializeChannel to decide whether Channel is written out. It reads
        /// the property, so it builds a wrapper just to test it for null.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        private bool ShouldSerializeChannel()
        {
            return (this.Channel != null);
        }

		[Category("Atom")]
        [Description("The feed elements of a feed.")]
		public AtomChannel Channel
		{
			get
			{
				try
				{
					// Each read builds a new AtomChannel around the engine's feed object. Two
					// reads therefore give two different wrapper instances, and a null engine feed
					// gives null.
					AtomFeed __ret = obj.GetDocument();
					return (__ret == null) ? null : new AtomChannel(__ret);
				}
				catch(MailException _e)
				{
					throw new IPWorksAtomException(_e);
				}
			}
			set
			{
				try 
				{
					// Stores the unwrapped inner object in the engine. Null clears the engine's
					// document.
					obj.SetDocument(value == null ? null : value.Unwrap());
				}
				catch(MailException _e)
				{
					throw new IPWorksAtomException(_e);
				}
			}

		}
		[Category("Atom")]
        [Description("Shows whether the component is connected.")]
        [DefaultValue(false)]
		public bool Connected
		{
			get
			{
				try
				{
					// Reads the engine's IsConnected2 state. The setter passes the requested value
					// to ConnectInternal, so assigning true or false asks the engine to change the
					// connection rather than just recording a flag.
					return obj.IsConnected2();
				}
				catch(MailException _e)
				{
					throw new IPWorksAtomException(_e);
				}
			}
			set
			{
				try 
				{
					obj.ConnectInternal(value);
				}
				catch(MailException _e)
				{
					throw new IPWorksAtomException(_e);
				}
			}

		}
		[Category("Atom")]
        [Description("Content type for posts and puts.")]
        [DefaultValue("application/atom+xml")]
		public string ContentType
		{
			get
			{
				try
				{
					return obj.GetContentType();
				}
				catch(MailException _e)
				{
					throw new IPWorksAtomException(_e);
				}
			}
			set
			{
				try 
				{
					obj.SetContentType(value);
				}
				catch(MailException _e)
				{
					throw new IPWorksAtomException(_e);
				}
			}

		}
		[Category("Atom")]
        [Description("Collection of cookies.")]
		public HTTPCookieList Cookies
		{
			get
			{
				try
				{
					// A new HTTPCookieList wraps the engine's cookie collection on every read, so
					// holding one list instance does not pin a snapshot at this level.
					return new HTTPCookieList(obj.GetCookies(), false);
				}
				catch(MailException _e)
				{
					throw new IPWorksAtomException(_e);
				}
			}
		}
		[Category("Atom")]
        [Description("A collection of entries in the current Atom feed.")]
		public AtomEntryList Entries
		{
			get
			{
				try
				{
					// Builds a fresh AtomEntryList over the engine's entries on each read, passing
					// false as the second constructor argument.
					return new AtomEntryList(obj.GetEntries(), false);
				}
				catch(MailException _e)
				{
					throw new IPWorksAtomException(_e);
				}
			}
		}
        [EditorBrowsable(EditorBrowsableState.Never)]
        private bool ShouldSerializeFirewall()
        {
            return (this.Firewall != null);
        }

		[Category("Atom")]
        [Description("A set of properties related to firewall access.")]
		public Firewall Firewall
		{
			get
			{
				try
				{
					// Same wrap-on-read and unwrap-on-write pattern as Channel. The designer check
					// above reads this property to test it for null.
					FirewallSettings __ret = obj.GetFirewall();
					return (__ret == null) ? null : new Firewall(__ret);
				}
				catch(MailException _e)
				{
					throw new IPWorksAtomException(_e);
				}
			}
			set
			{
				try 
				{
					obj.SetFirewall(value == null ? null : value.Unwrap());
				}
				catch(MailException _e)
				{
					throw new IPWorksAtomException(_e);
				}
			}

		}
		[Category("Atom")]
        [Description("Determines what happens when the server issues a redirect.")]
        [DefaultValue(AtomFollowRedirects.frNever)]
		public AtomFollowRedirects FollowRedirects
		{
			get
			{
				try
				{
					return (AtomFollowRedirects) obj.GetFollowRedirects();
				}
				catch(MailException _e)
				{
					throw new IPWorksAtomException(_e);
				}
			}
			set
			{
				try 
				{
					obj.SetFollowRedirects((int) value);
				}
				catch(MailException _e)
				{
					throw new IPWorksAtomException(_e);
				}
			}

		}
		[Category("Atom")]
        [Description("The current status of the component.")]
        [DefaultValue(true)]
		public bool Idle
		{
			get
			{
				try
				{
					return obj.IsIdle();
				}
				catch(MailException _e)
				{
					throw new IPWorksAtomException(_e);
				}
			}
		}
		[Category("Atom")]
        [Description("A date determining the maximum age of the desired document.")]
        [DefaultValue("")]
		public string IfModifiedSince
		{
			get
			{
				try
				{
					return obj.GetIfModifiedSince();
				}
				catch(MailException _e)
				{
					throw new IPWorksAtomException(_e);
				}
			}
			set
			{
				try 
				{
					obj.SetIfModifiedSince(value);
				}
				catch(MailException _e)
				{
					throw new IPWorksAtomException(_e);
				}
			}

		}
		[Category("Atom")]
        [Description("The path to a local file for downloading.  If the file exists, it is overwritten.")]
        [DefaultValue("")]
		public string LocalFile
		{
			get
			{
				try
				{
					return obj.GetFilePath();
				}
				catch(MailException _e)
				{
					throw new IPWorksAtomException(_e);
				}
			}
			set
			{
				try 
				{
					obj.SetFilePath(value);
				}
				catch(MailException _e)
				{
					throw new IPWorksAtomException(_e);
				}
			}

		}
		[Category("Atom")]
        [Description("The name of the local host or user-assigned IP interface through which connections are initiated or accepted.")]
        [DefaultValue("")]
		public string LocalHost
		{
			get
			{
				try
				{
					return obj.GetLocalHost();
				}
				catch(MailException _e)
				{
					throw new IPWorksAtomException(_e);
				}
			}
			set
			{
				try 
				{
					obj.SetLocalHost(value);
				}
				catch(MailException _e)
				{
					throw new IPWorksAtomException(_e);
				}
			}

		}
		[Category("Atom")]
        [Description("A collection of namespaces in the current namespace stack.")]
		public XMLNamespaceList Namespaces
		{
			get
			{
				try
				{
					// A new XMLNamespaceList wraps the engine's namespaces on each read.
					// AddNamespace and AddNamespaceAsync change that same engine state.
					return new XMLNamespaceList(obj.GetNamespaces(), false);
				}
				catch(MailException _e)
				{
					throw new IPWorksAtomException(_e);
				}
			}
		}
		[Category("Atom")]
        [Description("Other headers as determined by the user (optional).")]
        [DefaultValue("")]
		public string OtherHeaders
		{
			get
			{
				try
				{
					return obj.GetOtherHeaders();
				}
				catch(MailException _e)
				{
					throw new IPWorksAtomException(_e);
				}
			}
			set
			{
				try 
				{
					obj.SetOtherHeaders(value);
				}
				catch(MailException _e)
				{
					throw new IPWorksAtomException(_e);
				}
			}

		}
		[Category("Atom")]
        [Description("Collection of headers returned from the last request.")]
		public HeaderList ParsedHeaders
		{
			get
			{
				try
				{
					// Wraps the engine's response headers from the last request, passing true as
					// the second argument where the other list properties pass false.
					return new HeaderList(obj.GetResponseHeaders(), true);
				}
				catch(MailException _e)
				{
					throw new IPWorksAtomException(_e);
				}
			}
		}
		[Category("Atom")]
        [Description("A password if authentication is to be used.")]
        [DefaultValue("")]
		public string Password
		{
			get
			{
				try
				{
					return obj.GetPassword();
				}
				catch(MailException _e)
				{
					throw new IPWorksAtomException(_e);
				}
			}
			set
			{
				try 
				{
					obj.SetPassword(value);
				}
				catch(MailException _e)
				{
					throw new IPWorksAtomException(_e);
				}
			}

		}
        [EditorBrowsable(EditorBrowsableState.Never)]
        private bool ShouldSerializeProxy()
        {
            return (this.Proxy != null);
        }

		[Category("Atom")]
        [Description("A set of properties related to proxy access.")]
		public Proxy Proxy
		{
			get
			{
				try
				{
					// Same wrap-on-read and unwrap-on-write pattern as Channel and Firewall,
					// applied to the engine's proxy settings.
					ProxyConfiguration __ret = obj.GetProxySettings();
					return (__ret == null) ? null : new Proxy(__ret);
				}
				catch(MailException _e)
				{
					throw new IPWorksAtomException(_e);
				}
			}
			set
			{
				try 
				{
					obj.SetProxySettings(value == null ? null : value.Unwrap());
				}
				catch(MailException _e)
				{
					throw new IPWorksAtomException(_e);
				}
			}

		}
		[Category("Atom")]
        [Description("Referer URL/document (optional).")]
        [DefaultValue("")]
		public string Referer
		{
			get
			{
				try
				{
					return obj.GetReferer();
				}
				catch(MailException _e)
				{
					throw new IPWorksAtomException(_e);
				}
			}
			set
			{
				try 
				{
					obj.SetReferer(value);
				}
				catch(MailException _e)
				{
					throw new IPWorksAtomException(_e);
				}
			}

		}
		[Category("Atom")]
        [Description("A header added to the HTTP request.")]
        [DefaultValue("")]
		public string Slug
		{
			get
			{
				try
				{
					return obj.GetSlug();
				}
				catch(MailException _e)
				{
					throw new IPWorksAtomException(_e);
				}
			}
			set
			{
				try 
				{
					obj.SetSlug(value);
				}
				catch(MailException _e)
				{
					throw new IPWorksAtomException(_e);
				}
			}

		}
        [EditorBrowsable(EditorBrowsableState.Never)]
        private bool ShouldSerializeSSLAcceptServerCert()
        {
            return (SSLAcceptServerCert != null);
        }

		[Category("Atom")]
        [Description("Instructs the component to unconditionally accept the server certificate that matches the supplied certificate.")]
		public Certificate SSLAcceptServerCert
		{
			get
			{
				try
				{
					// Reads and writes go through the engine's GetSslCertificate and
					// SetSslCertificate. The getter wraps the result in a new Certificate each
					// time, and null passes through in both directions.
					Certificate2 __ret = obj.GetSslCertificate();
					return (__ret == null) ? null : new Certificate(__ret);
				}
				catch(MailException _e)
				{
					throw new IPWorksAtomException(_e);
				}
			}
			set
			{
				try 
				{
					obj.SetSslCertificate(value == null ? null : value.Unwrap());
				}
				catch(MailException _e)
				{
					throw new IPWorksAtomException(_e);
				}
			}

		}
        [EditorBrowsable(EditorBrowsableState.Never)]
        private bool ShouldSerializeSSLCert()
        {
            return (SSLCert != null);
        }

		[Category("Atom")]
        [Description("The certificate to be used during SSL negotiation.")]
		public Certificate SSLCert
		{
			get
			{
				try
				{
					// Backed by the engine's GetState and SetState, using the same null-passing
					// Certificate wrapping as SSLAcceptServerCert.
					Certificate2 __ret = obj.GetState();
					return (__ret == null) ? null : new Certificate(__ret);
				}
				catch(MailException _e)
				{
					throw new IPWorksAtomException(_e);
				}
			}
			set
			{
				try 
				{
					obj.SetState(value == null ? null : value.Unwrap());
				}
				catch(MailException _e)
				{
					throw new IPWorksAtomException(_e);
				}
			}

		}
        [EditorBrowsable(EditorBrowsableState.Never)]
        private bool ShouldSerializeSSLServerCert()
        {
            // Always false, so this read-only certificate is never written out by a designer.
            return false;
        }

		[Category("Atom")]
        [Description("The server certificate for the last established connection.")]
		public Certificate SSLServerCert
		{
			get
			{
				try
				{
					// Read-only. A new wrapper is built around the engine's server certificate on
					// each read, or null when the engine has none.
					Certificate2 __ret = obj.GetServerCertificate();
					return (__ret == null) ? null : new Certificate(__ret);
				}
				catch(MailException _e)
				{
					throw new IPWorksAtomException(_e);
				}
			}
		}
		[Category("Atom")]
        [Description("A timeout for the component.")]
        [DefaultValue(60)]
		public int Timeout
		{
			get
			{
				try
				{
					return obj.GetTimeoutCount();
				}
				catch(MailException _e)
				{
					throw new IPWorksAtomException(_e);
				}
			}
			set
			{
				try 
				{
					obj.SetTimeoutCount(value);
				}
				catch(MailException _e)
				{
					throw new IPWorksAtomException(_e);
				}
			}

		}
		[Category("Atom")]
        [Description("The contents of the last response from the server.")]
		public byte[] TransferredDataB
		{
			get
			{
				try
				{
					// Returns the engine's bytes as GetTransferredData gives them. The string form
					// below decodes these same bytes.
					return obj.GetTransferredData();
				}
				catch(MailException _e)
				{
					throw new IPWorksAtomException(_e);
				}
			}
		}
		[Category("Atom")]
        [Description("The contents of the last response from the server.")]
        [DefaultValue("")]
		public string TransferredData
		{
			get
			{
				try
				{
					// Decodes the last response bytes with the engine's charset at the moment of
					// the read.
					return TextCodec.GetString(obj.GetTransferredData(), obj.GetCharset());
				}
				catch(MailException _e)
				{
					throw new IPWorksAtomException(_e);
				}
			}
		}
		[Category("Atom")]
        [Description("The maximum of bytes of data to be transferred.")]
        [DefaultValue(0L)]
		public long TransferredDataLimit
		{
			get
			{
				try
				{
					return obj.GetTransferredDataLimit();
				}
				catch(MailException _e)
				{
					throw new IPWorksAtomException(_e);
				}
			}
			set
			{
				try 
				{
					// Passed straight to the engine. The constructor seeds it with 0L, which
					// matches the DefaultValue attribute above.
					obj.SetTransferredDataLimit(value);
				}
				catch(MailException _e)
				{
					throw new IPWorksAtomException(_e);
				}
			}

		}
		[Category("Atom")]
        [Description("The full set of headers as received from the server.")]
        [DefaultValue("")]
		public string TransferredHeaders
		{
			get
			{
				try
				{
					return obj.GetTransferredHeaders();
				}
				catch(MailException _e)
				{
					throw new IPWorksAtomException(_e);
				}
			}
		}
        [EditorBrowsable(EditorBrowsableState.Never)]
        private bool ShouldSerializeUpdateEntry()
        {
            return (this.UpdateEntry != null);
        }

		[Category("Atom")]
        [Description("An Atom entry to be updated, deleted or created.")]
		public AtomEntry UpdateEntry
		{
			get
			{
				try
				{
					// Same wrap-on-read and unwrap-on-write pattern as the other object
					// properties, applied to the engine's current entry.
					AtomEntry3 __ret = obj.GetCurrentEntry();
					return (__ret == null) ? null : new AtomEntry(__ret);
				}
				catch(MailException _e)
				{
					throw new IPWorksAtomException(_e);
				}
			}
			set
			{
				try 
				{
					obj.SetCurrentEntry(value == null ? null : value.Unwrap());
				}
				catch(MailException _e)
				{
					throw new IPWorksAtomException(_e);
				}
			}

		}
		[Category("Atom")]
        [Description("A resource to be updated, deleted or created.")]
        [DefaultValue("")]
		public string UpdateFile
		{
			get
			{
				try
				{
					return obj.GetFilePath2();
				}
				catch(MailException _e)
				{
					throw new IPWorksAtomException(_e);
				}
			}
			set
			{
				try 
				{
					obj.SetFilePath2(value);
				}
				catch(MailException _e)
				{
					throw new IPWorksAtomException(_e);
				}
			}

		}
		[Category("Atom")]
        [Description("A user name if authentication is to be used.")]
        [DefaultValue("")]
		public string User
		{
			get
			{
				try
				{
					return obj.GetUsername();
				}
				catch(MailException _e)
				{
					throw new IPWorksAtomException(_e);
				}
			}
			set
			{
				try 
				{
					obj.SetUsername(value);
				}
				catch(MailException _e)
				{
					throw new IPWorksAtomException(_e);
				}
			}

		}
		#endregion //Properties

		#region Methods
        
		
		public void AddCookie(string cookieName, string cookieValue)
		{
			// Like every public method below, it runs the license check only while rtk_pass is
			// false and then sets it, so later calls skip the check. It then forwards the name and
			// value to the engine's SetCookie.
			if (!rtk_pass) { this.DoLicenseCheck(); rtk_pass = true; }
			try 
			{
				obj.SetCookie(cookieName, cookieValue);
			}
			catch(MailException _e)
			{
				throw new IPWorksAtomException(_e);
			}
		}

		public void AddNamespace(string prefix, string namespaceURI)
		{
			if (!rtk_pass) { this.DoLicenseCheck(); rtk_pass = true; }
			try 
			{
				// Forwards the prefix and namespace URI to the engine. The change is visible
				// afterwards through Namespaces.
				obj.AddNamespace(prefix, namespaceURI);
			}
			catch(MailException _e)
			{
				throw new IPWorksAtomException(_e);
			}
		}

        #region AddNamespace Async
		/// <summary>
		/// The pattern shared by every Async method: license check, pending-call guard, then
		/// Task.Run around the same engine call the sync version makes. The returned task completes
		/// normally even when the engine throws MailException; that failure is reported only
		/// through AddNamespaceCompleted.
		/// </summary>
		public Task AddNamespaceAsync(string prefix, string namespaceURI)
		{
			if (!rtk_pass) { this.DoLicenseCheck(); rtk_pass = true; }
			// The check and the following assignment are two separate steps. The guard covers only
			// Async methods, so a synchronous method can still run on the engine while an async
			// call is pending.
			if (asyncMethodName.Length > 0)
					throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			asyncMethodName = "AddNamespaceAsync";

            return (Task.Run(() => {
				MailException _ex = null;
				try 
				{
					obj.AddNamespace(prefix, namespaceURI);
				}
				catch(MailException ex) {
					_ex = ex;
				}
				finally
				{
					// Cleared before the Completed event is raised, so a Completed handler may
					// start another Async call without hitting the pending-call guard.
					asyncMethodName = "";
					if (AddNamespaceCompleted != null)
					{
						AtomAsyncCompletedEventArgs e = new AtomAsyncCompletedEventArgs();
						if (_ex != null)
						{
							e._ErrorCode = _ex.ErrorCode();
							e._Description = _ex.GetDescription();
						}
						// Raised on the pool thread running the task. Handlers that touch UI
						// objects must switch threads themselves, because nothing here marshals
						// the call.
						this.AddNamespaceCompleted(this, e);
					}
				}
			}));
		}
		#endregion

		public string Config(string configurationString)
		{
			// These four keys are answered locally before the license check and without touching
			// the engine. Any other string, including an empty one, goes to the engine's Config
			// after the check.
			if (configurationString == "NodeID") {
				return NodeIdentity.GetNodeId();
			}
			else if (configurationString == "BuildInfo") {
				return "20.0.8131";
			}
			else if (configurationString == "MajorVersion") {
				return "20";
			}
			else if (configurationString == "LicenseInfo") {
				return Asn1Codec.LicenseManager.GetLicenseInfo(69, typeof(Atom), rtk, "");
			}

			if (!rtk_pass) { this.DoLicenseCheck(); rtk_pass = true; }
			try 
			{
				return obj.Config(configurationString);
			}
			catch(MailException _e)
			{
				throw new IPWorksAtomException(_e);
			}
		}
        
		
		public void DeleteResource(string URL)
		{
			if (!rtk_pass) { this.DoLicenseCheck(); rtk_pass = true; }
			try 
			{
				// Forwards the URL to the engine's SetTextContent, and DeleteResourceAsync calls
				// the same method. The result, if any, is left in engine state rather than
				// returned.
				obj.SetTextContent(URL);
			}
			catch(MailException _e)
			{
				throw new IPWorksAtomException(_e);
			}
		}

        #region DeleteResource Async
		public Task DeleteResourceAsync(string URL)
		{
			if (!rtk_pass) { this.DoLicenseCheck(); rtk_pass = true; }
			if (asyncMethodName.Length > 0)
					throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			asyncMethodName = "DeleteResourceAsync";

            return (Task.Run(() => {
				MailException _ex = null;
				try 
				{
					obj.SetTextContent(URL);
				}
				catch(MailException ex) {
					_ex = ex;
				}
				finally
				{
					asyncMethodName = "";
					if (DeleteResourceCompleted != null)
					{
						AtomAsyncCompletedEventArgs e = new AtomAsyncCompletedEventArgs();
						if (_ex != null)
						{
							e._ErrorCode = _ex.ErrorCode();
							e._Description = _ex.GetDescription();
						}
						this.DeleteResourceCompleted(this, e);
					}
				}
			}));
		}
		#endregion

		public void DoEvents()
		{
			if (!rtk_pass) { this.DoLicenseCheck(); rtk_pass = true; }
			try 
			{
				// Forwards to the engine's WaitBriefly. No engine state is read or returned here.
				obj.WaitBriefly();
			}
			catch(MailException _e)
			{
				throw new IPWorksAtomException(_e);
			}
		}
        
		
		public void GetFeed(string URL)
		{
			if (!rtk_pass) { this.DoLicenseCheck(); rtk_pass = true; }
			try 
			{
				// Forwards the URL to the engine's PostEntry. Its results are read afterwards
				// through properties such as Channel, Entries and TransferredData.
				obj.PostEntry(URL);
			}
			catch(MailException _e)
			{
				throw new IPWorksAtomException(_e);
			}
		}

        #region GetFeed Async
		public Task GetFeedAsync(string URL)
		{
			if (!rtk_pass) { this.DoLicenseCheck(); rtk_pass = true; }
			if (asyncMethodName.Length > 0)
					throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			asyncMethodName = "GetFeedAsync";

            return (Task.Run(() => {
				MailException _ex = null;
				try 
				{
					obj.PostEntry(URL);
				}
				catch(MailException ex) {
					_ex = ex;
				}
				finally
				{
					asyncMethodName = "";
					if (GetFeedCompleted != null)
					{
						AtomAsyncCompletedEventArgs e = new AtomAsyncCompletedEventArgs();
						if (_ex != null)
						{
							e._ErrorCode = _ex.ErrorCode();
							e._Description = _ex.GetDescription();
						}
						this.GetFeedCompleted(this, e);
					}
				}
			}));
		}
		#endregion

		public string GetProperty(string propertyName)
		{
			if (!rtk_pass) { this.DoLicenseCheck(); rtk_pass = true; }
			try 
			{
				// Returns the engine's value for the named property. Unlike the other methods
				// here, this one returns a result directly.
				return obj.GetPropertyValue(propertyName);
			}
			catch(MailException _e)
			{
				throw new IPWorksAtomException(_e);
			}
		}

        #region GetProperty Async
		public Task<string> GetPropertyAsync(string propertyName)
		{
			if (!rtk_pass) { this.DoLicenseCheck(); rtk_pass = true; }
			if (asyncMethodName.Length > 0)
					throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			asyncMethodName = "GetPropertyAsync";

			return (Task.Run(() => {
				MailException _ex = null;
                // Stays null if the engine throws MailException, so the task then completes with a
                // null result and the error appears only in GetPropertyCompleted's args.
                string result = null;
				try 
				{
					result = obj.GetPropertyValue(propertyName);
				}
				catch(MailException ex) {
					_ex = ex;
				}
				finally
				{
					asyncMethodName = "";
					if (GetPropertyCompleted != null)
					{
						AtomAsyncCompletedEventArgs e = new AtomAsyncCompletedEventArgs();
						if (_ex != null)
						{
							e._ErrorCode = _ex.ErrorCode();
							e._Description = _ex.GetDescription();
						}
						this.GetPropertyCompleted(this, e);
					}
				}
                // Returned after the finally block has run, so GetPropertyCompleted has already
                // been raised by the time the task's result is available.
                return result;
			}));
		}
		#endregion
        
		
		public void GetResource(string URL)
		{
			if (!rtk_pass) { this.DoLicenseCheck(); rtk_pass = true; }
			try 
			{
				// Forwards the URL to the engine's SetEntryContent, and GetResourceAsync makes the
				// same call. Any downloaded data is read afterwards from engine-backed properties.
				obj.SetEntryContent(URL);
			}
			catch(MailException _e)
			{
				throw new IPWorksAtomException(_e);
			}
		}

        #region GetResource Async
		public Task GetResourceAsync(string URL)
		{
			if (!rtk_pass) { this.DoLicenseCheck(); rtk_pass = true; }
			if (asyncMethodName.Length > 0)
					throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			asyncMethodName = "GetResourceAsync";

            return (Task.Run(() => {
				MailException _ex = null;
				try 
				{
					obj.SetEntryContent(URL);
				}
				catch(MailException ex) {
					_ex = ex;
				}
				finally
				{
					asyncMethodName = "";
					if (GetResourceCompleted != null)
					{
						AtomAsyncCompletedEventArgs e = new AtomAsyncCompletedEventArgs();
						if (_ex != null)
						{
							e._ErrorCode = _ex.ErrorCode();
							e._Description = _ex.GetDescription();
						}
						this.GetResourceCompleted(this, e);
					}
				}
			}));
		}
		#endregion

		public void Interrupt()
		{
			if (!rtk_pass) { this.DoLicenseCheck(); rtk_pass = true; }
			try 
			{
				// Forwards to the engine's Interrupt. It does not clear asyncMethodName itself; a
				// pending async call clears it only when its task finishes.
				obj.Interrupt();
			}
			catch(MailException _e)
			{
				throw new IPWorksAtomException(_e);
			}
		}
        
		
		public void PostResource(string URL)
		{
			if (!rtk_pass) { this.DoLicenseCheck(); rtk_pass = true; }
			try 
			{
				// Forwards the URL to the engine's PublishEntry, and PostResourceAsync calls the
				// same method on a pool thread.
				obj.PublishEntry(URL);
			}
			catch(MailException _e)
			{
				throw new IPWorksAtomException(_e);
			}
		}

        #region PostResource Async
		public Task PostResourceAsync(string URL)
		{
			if (!rtk_pass) { this.DoLicenseCheck(); rtk_pass = true; }
			if (asyncMethodName.Length > 0)
					throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			asyncMethodName = "PostResourceAsync";

            return (Task.Run(() => {
				MailException _ex = null;
				try 
				{
					obj.PublishEntry(URL);
				}
				catch(MailException ex) {
					_ex = ex;
				}
				finally
				{
					asyncMethodName = "";
					if (PostResourceCompleted != null)
					{
						AtomAsyncCompletedEventArgs e = new AtomAsyncCompletedEventArgs();
						if (_ex != null)
						{
							e._ErrorCode = _ex.ErrorCode();
							e._Description = _ex.GetDescription();
						}
						this.PostResourceCompleted(this, e);
					}
				}
			}));
		}
		#endregion
        
		
		public void Put(string URL)
		{
			if (!rtk_pass) { this.DoLicenseCheck(); rtk_pass = true; }
			try 
			{
				// Forwards the URL to the engine's Put. PutAsync wraps the same call in the shared
				// Async pattern.
				obj.Put(URL);
			}
			catch(MailException _e)
			{
				throw new IPWorksAtomException(_e);
			}
		}

        #region Put Async
		public Task PutAsync(string URL)
		{
			if (!rtk_pass) { this.DoLicenseCheck(); rtk_pass = true; }
			if (asyncMethodName.Length > 0)
					throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			asyncMethodName = "PutAsync";

            return (Task.Run(() => {
				MailException _ex = null;
				try 
				{
					obj.Put(URL);
				}
				catch(MailException ex) {
					_ex = ex;
				}
				finally
				{
					asyncMethodName = "";
					if (PutCompleted != null)
					{
						AtomAsyncCompletedEventArgs e = new AtomAsyncCompletedEventArgs();
						if (_ex != null)
						{
							e._ErrorCode = _ex.ErrorCode();
							e._Description = _ex.GetDescription();
						}
						this.PutCompleted(this, e);
					}
				}
			}));
		}
		#endregion
        
		
		public void PutResource(string URL)
		{
			if (!rtk_pass) { this.DoLicenseCheck(); rtk_pass = true; }
			try 
			{
				// Forwards the URL to the engine's PublishMedia, and PutResourceAsync calls the
				// same method.
				obj.PublishMedia(URL);
			}
			catch(MailException _e)
			{
				throw new IPWorksAtomException(_e);
			}
		}

        #region PutResource Async
		public Task PutResourceAsync(string URL)
		{
			if (!rtk_pass) { this.DoLicenseCheck(); rtk_pass = true; }
			if (asyncMethodName.Length > 0)
					throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			asyncMethodName = "PutResourceAsync";

            return (Task.Run(() => {
				MailException _ex = null;
				try 
				{
					obj.PublishMedia(URL);
				}
				catch(MailException ex) {
					_ex = ex;
				}
				finally
				{
					asyncMethodName = "";
					if (PutResourceCompleted != null)
					{
						AtomAsyncCompletedEventArgs e = new AtomAsyncCompletedEventArgs();
						if (_ex != null)
						{
							e._ErrorCode = _ex.ErrorCode();
							e._Description = _ex.GetDescription();
						}
						this.PutResourceCompleted(this, e);
					}
				}
			}));
		}
		#endregion

		public void ReadFile(string fileName)
		{
			if (!rtk_pass) { this.DoLicenseCheck(); rtk_pass = true; }
			try 
			{
				// Forwards the file name to the engine's LoadFeed. The loaded data is then read
				// through the engine-backed feed properties.
				obj.LoadFeed(fileName);
			}
			catch(MailException _e)
			{
				throw new IPWorksAtomException(_e);
			}
		}

        #region ReadFile Async
		public Task ReadFileAsync(string fileName)
		{
			if (!rtk_pass) { this.DoLicenseCheck(); rtk_pass = true; }
			if (asyncMethodName.Length > 0)
					throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			asyncMethodName = "ReadFileAsync";

            return (Task.Run(() => {
				MailException _ex = null;
				try 
				{
					obj.LoadFeed(fileName);
				}
				catch(MailException ex) {
					_ex = ex;
				}
				finally
				{
					asyncMethodName = "";
					if (ReadFileCompleted != null)
					{
						AtomAsyncCompletedEventArgs e = new AtomAsyncCompletedEventArgs();
						if (_ex != null)
						{
							e._ErrorCode = _ex.ErrorCode();
							e._Description = _ex.GetDescription();
						}
						this.ReadFileCompleted(this, e);
					}
				}
			}));
		}
		#endregion

		public void Reset()
		{
			if (!rtk_pass) { this.DoLicenseCheck(); rtk_pass = true; }
			try 
			{
				// Forwards to the engine's Reset. It does not touch rtk, rtk_pass or
				// asyncMethodName, so the license state and any pending async guard survive a
				// reset.
				obj.Reset();
			}
			catch(MailException _e)
			{
				throw new IPWorksAtomException(_e);
			}
		}
        
		
		public void SetProperty(string propertyName, string propertyValue)
		{
			if (!rtk_pass) { this.DoLicenseCheck(); rtk_pass = true; }
			try 
			{
				// Forwards the name and value to the engine. It is the counterpart of GetProperty
				// and is subject to the same MailException conversion.
				obj.SetProperty(propertyName, propertyValue);
			}
			catch(MailException _e)
			{
				throw new IPWorksAtomException(_e);
			}
		}

        #region SetProperty Async
		public Task SetPropertyAsync(string propertyName, string propertyValue)
		{
			if (!rtk_pass) { this.DoLicenseCheck(); rtk_pass = true; }
			if (asyncMethodName.Length > 0)
					throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			asyncMethodName = "SetPropertyAsync";

            return (Task.Run(() => {
				MailException _ex = null;
				try 
				{
					obj.SetProperty(propertyName, propertyValue);
				}
				catch(MailException ex) {
					_ex = ex;
				}
				finally
				{
					asyncMethodName = "";
					if (SetPropertyCompleted != null)
					{
						AtomAsyncCompletedEventArgs e = new AtomAsyncCompletedEventArgs();
						if (_ex != null)
						{
							e._ErrorCode = _ex.ErrorCode();
							e._Description = _ex.GetDescription();
						}
						this.SetPropertyCompleted(this, e);
					}
				}
			}));
		}
		#endregion

		public void WriteFile(string filename)
		{
			if (!rtk_pass) { this.DoLicenseCheck(); rtk_pass = true; }
			try 
			{
				// Forwards the file name to the engine's SaveToFile. WriteFileAsync runs the same
				// call on the thread pool.
				obj.SaveToFile(filename);
			}
			catch(MailException _e)
			{
				throw new IPWorksAtomException(_e);
			}
		}

        #region WriteFile Async
		public Task WriteFileAsync(string filename)
		{
			if (!rtk_pass) { this.DoLicenseCheck(); rtk_pass = true; }
			if (asyncMethodName.Length > 0)
					throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			asyncMethodName = "WriteFileAsync";

            return (Task.Run(() => {
				MailException _ex = null;
				try 
				{
					obj.SaveToFile(filename);
				}
				catch(MailException ex) {
					_ex = ex;
				}
				finally
				{
					asyncMethodName = "";
					if (WriteFileCompleted != null)
					{
						AtomAsyncCompletedEventArgs e = new AtomAsyncCompletedEventArgs();
						if (_ex != null)
						{
							e._ErrorCode = _ex.ErrorCode();
							e._Description = _ex.GetDescription();
						}
						this.WriteFileCompleted(this, e);
					}
				}
			}));
		}
		#endregion
		#endregion // Methods

		private static bool IsAndroid;
		private static Assembly UIAssembly;
	}
}
