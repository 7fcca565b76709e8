/*
 * Exposes an HTTP form-posting client as a designer-friendly component with properties, methods
 * and events. Each property and method passes through to one FormPostClient held in obj, and any
 * MailException it throws is rethrown as IPWorksWebformException. The client is given this
 * instance at construction and calls back into the Fire methods, which build event-argument
 * objects carrying the client's current charset and raise the public events. Public methods run a
 * one-time license check, tracked by rtk_pass, before their work. The three Async methods run on
 * the thread pool one at a time, guarded by asyncMethodName, and report results through their
 * Completed events.
 */
using System;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.ComponentModel;
using Asn1Codec;
using Support;

namespace nsoftware.IPWorks
{
  /// <summary>
  /// Implements ISslEvents and IHttpEvents; the string constructor passes this instance to
  /// FormPostClient, which is how the Fire methods below get invoked.
  /// </summary>
  public class Webform : System.ComponentModel.Component, Asn1Codec.ISslEvents, Asn1Codec.IHttpEvents
  {
    /// <summary>
    /// The wrapped client that does all the work; created in the string constructor and disposed by
    /// MyDispose.
    /// </summary>
    private FormPostClient obj;
	/// <summary>
	/// Name of the async call now running, or empty when none is. It is set on the caller's thread
	/// before Task.Run and cleared in the task's finally block, so it guards all three Async
	/// methods together.
	/// </summary>
	private string asyncMethodName = "";
    /// <summary>
    /// Lock object created per instance and handed to the client at construction; the SyncRoot
    /// property reads and writes the client's root rather than this field.
    /// </summary>
    private object syncObj;
    /// <summary>
    /// Runtime license key, set by the string constructor or the RuntimeLicense setter, or filled
    /// in lazily by the RuntimeLicense getter.
    /// </summary>
    private string rtk;
    /// <summary>
    /// True once a license check has run for this instance. Every public method tests it, so the
    /// check runs at most once unless the constructor already ran it.
    /// </summary>
    private bool rtk_pass;

    /// <summary>
    /// Holds the context given to the object-typed constructor; stays null for the other
    /// constructors.
    /// </summary>
    private object uiContext = null;
    private static bool IsAndroid = false;

    private static System.Reflection.Assembly UIAssembly = null;

    /// <summary>
    /// Chains with an empty key, so no license check happens here; the first public method call
    /// performs it instead.
    /// </summary>
    public Webform() : this("")
    {
    }

    /// <summary>
    /// A string argument binds to the String overload, since it is more specific than object, so
    /// only non-string values arrive here. An empty key is passed along, then the context is
    /// stored.
    /// </summary>
    public Webform(object context) : this("")
    {
      uiContext = context;
    }

    // <summary>
    // One argument constructor that loads the runtime license.
    // When using the runtime version of the component, the license required to use the component
    // must be loaded using this constructor.
    // </summary>
    public Webform(String rtk)
    {
      // Applies defaults that match the DefaultValue attributes on the properties below: basic
      // auth, URL encoding, no redirect following, a timeout of 60 and a transfer limit of 0. A
      // MailException from any setter is caught here, and the setters after it are then skipped.
      try
      {
        this.syncObj = new Object();
        this.obj = new FormPostClient(this, syncObj);
        obj.SetAcceptTypes("");
        obj.SetAuthorization("");
        // The inner cast names the enum member and the outer cast converts it to the int the
        // client setter takes.
        obj.SetAuthScheme((int)(WebformAuthSchemes)WebformAuthSchemes.authBasic);
        obj.SetEncodingType((int)(WebformEncodings)WebformEncodings.encURLEncoding);
        obj.SetFollowRedirects((int)(WebformFollowRedirects)WebformFollowRedirects.frNever);
        obj.SetFilePath("");
        obj.SetPassword("");
        obj.SetTimeoutCount(60);
        obj.SetTransferredDataLimit(0);
        obj.SetUrl("");
        obj.SetUsername("");
      }
      catch (MailException e)
      {
      }
      // Only a non-empty key triggers an immediate check. A null or "" key leaves rtk_pass false,
      // which defers the check to the first method call.
      if (rtk != null && rtk.Length > 0)
      {
        this.rtk = rtk;
        DoLicenseCheck();
        // Set even when DoLicenseCheck handled a LicenseException, so later calls do not repeat
        // the check.
        this.rtk_pass = true;
      }
    }

    // <summary>
    // This method and its superpostion are called by the framework when .Dispose is called.
    // </summary>
    private void MyDispose() {
      // Disposes the wrapped client; reached through Dispose(bool).
      this.obj.Dispose();
    }

    /// <summary>
    /// The try/finally makes base.Dispose run even when the client's disposal throws; that
    /// exception still propagates afterward.
    /// </summary>
    protected override void Dispose(bool disposing)  {
      try {
        MyDispose();
      }
      finally {
        base.Dispose(disposing);
      }
    }

    /// <summary>
    /// Only LicenseException is caught. Its message goes to ShowTrialDialog and rtk_pass is set, so
    /// a failed check returns normally to the calling method. Any other exception type propagates
    /// to the caller.
    /// </summary>
    private void DoLicenseCheck() {
      try {
        LicenseManager.CheckLicense(49,  typeof(Webform), this.rtk);
      }
      catch (LicenseException e) {
        string x = "IPWorks 2020 (Webform)";
        string y = e.Message;
        ShowTrialDialog(y, x);
        this.rtk_pass = true;
      }
    }

    private void ShowTrialDialog(String error, String title) { }

    #region Public Properties

    /// <summary>
    /// The getter returns a stored non-empty key. Otherwise it asks LicenseManager, caches the
    /// result in rtk, ignores any exception from that call, and returns "" if nothing was obtained.
    /// </summary>
    [Category("WebForm")]
    [DefaultValue("")]
    [Description("Runtime license key (derived automatically from the development license).")]
    public String RuntimeLicense
    {
      get {
        if (this.rtk != null && this.rtk.Length > 0) {
          return this.rtk;
        }
        try {
          int pError = 0;
          this.rtk = LicenseManager.GetRuntimeLicense(49, typeof(Webform), ref pError);
        }
        catch (System.Exception) { }
        if (this.rtk != null) {
          return this.rtk;
        }
        return "";
      }
      set {
        if (value != null && value.Length > 0) {
          this.rtk = value;
        }
        // Example: setting "-" first stores "-" because its length is 1, then this branch resets
        // rtk to null, so the next get derives the key again. Setting null or "" leaves the stored
        // key unchanged.
        if (value == "-") {
          this.rtk = null;
        }
      }
    }

    /// <summary>
    /// The setter discards its value, so reads always return the same fixed text.
    /// </summary>
    [DefaultValue("IPWorks 2020 - www.vendor.example")]
    [Description("Information about the component. Click to visit the product web page.")]
    public String About
    {
      get { return "IPWorks 2020 [Build 8131]"; }
      set { }
    }

    /// <summary>
    /// Both accessors go straight to the client, and a value set here is not written to syncObj.
    /// </summary>
    [Description("Gets or sets an object that can be used to synchronize access to this component.")]
    public Object SyncRoot {
      get {
        return this.obj.GetSyncRoot();
      }
      set {
        this.obj.SetSyncRoot(value);
      }
    }
    #endregion

    #region Events


    // <summary>
    // Fired immediately after a connection completes (or fails).
    // </summary>
    [Description("Fired immediately after a connection completes (or fails).")]
    public event OnConnectedHandler OnConnected;
    public delegate void OnConnectedHandler(object sender, WebformConnectedEventArgs e);

    /// <summary>
    /// Called by the client when a connection attempt finishes. A handler exception is wrapped in a
    /// MailException with code -1, reported through OnError, and stored in the client with
    /// SetEventError instead of being rethrown here.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireConnected(int statusCode, string description)
    {
      // With no subscribers, no arguments are built and the call is a no-op.
      if (OnConnected != null) {
        WebformConnectedEventArgs e = new WebformConnectedEventArgs();
        // The charset is copied at fire time so the event arguments decode text with whatever the
        // client is using at that moment.
        e.Charset = obj.GetCharset();
        e._StatusCode = statusCode;
        e._Description = description;
        try {
          OnConnected(this, e);
        }
        catch(Exception ex) {
          MailException mailEx = new MailException(ex, -1, "An unhandled error occurred in the Connected event handler: " + ex.Message);
          ReportEventError(mailEx);
          this.obj.SetEventError(mailEx);
        }
      }
    }

    // <summary>
    // Fired to indicate changes in connection state.
    // </summary>
    [Description("Fired to indicate changes in connection state.")]
    public event OnConnectionStatusHandler OnConnectionStatus;
    public delegate void OnConnectionStatusHandler(object sender, WebformConnectionStatusEventArgs e);

    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireConnectionStatus(string connectionEvent, int statusCode, string description)
    {
      if (OnConnectionStatus != null) {
        WebformConnectionStatusEventArgs e = new WebformConnectionStatusEventArgs();
        e.Charset = obj.GetCharset();
        e._ConnectionEvent = connectionEvent;
        e._StatusCode = statusCode;
        e._Description = description;
        try {
          OnConnectionStatus(this, e);
        }
        catch(Exception ex) {
          MailException mailEx = new MailException(ex, -1, "An unhandled error occurred in the ConnectionStatus event handler: " + ex.Message);
          ReportEventError(mailEx);
          this.obj.SetEventError(mailEx);
        }
      }
    }

    // <summary>
    // Fired when a connection is closed.
    // </summary>
    [Description("Fired when a connection is closed.")]
    public event OnDisconnectedHandler OnDisconnected;
    public delegate void OnDisconnectedHandler(object sender, WebformDisconnectedEventArgs e);

    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireDisconnected(int statusCode, string description)
    {
      if (OnDisconnected != null) {
        WebformDisconnectedEventArgs e = new WebformDisconnectedEventArgs();
        e.Charset = obj.GetCharset();
        e._StatusCode = statusCode;
        e._Description = description;
        try {
          OnDisconnected(this, e);
        }
        catch(Exception ex) {
          MailException mailEx = new MailException(ex, -1, "An unhandled error occurred in the Disconnected event handler: " + ex.Message);
          ReportEventError(mailEx);
          this.obj.SetEventError(mailEx);
        }
      }
    }

    // <summary>
    // Fired when a document finishes transferring.
    // </summary>
    [Description("Fired when a document finishes transferring.")]
    public event OnEndTransferHandler OnEndTransfer;
    public delegate void OnEndTransferHandler(object sender, WebformEndTransferEventArgs e);

    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireEndTransfer(int direction)
    {
      if (OnEndTransfer != null) {
        WebformEndTransferEventArgs e = new WebformEndTransferEventArgs();
        e.Charset = obj.GetCharset();
        e._Direction = direction;
        try {
          OnEndTransfer(this, e);
        }
        catch(Exception ex) {
          MailException mailEx = new MailException(ex, -1, "An unhandled error occurred in the EndTransfer event handler: " + ex.Message);
          ReportEventError(mailEx);
          this.obj.SetEventError(mailEx);
        }
      }
    }

    /// <summary>
    /// Follows the ComponentModel ShouldSerialize naming pattern. It returns true whenever the
    /// Firewall getter yields a non-null wrapper, and it can throw if that getter does.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    private bool ShouldSerializeFirewall()
    {
      if (this.Firewall != null)
        return true;
      return false;
    }

    // <summary>
    // Information about errors during data delivery.
    // </summary>
    [Description("Information about errors during data delivery.")]
    public event OnErrorHandler OnError;
    public delegate void OnErrorHandler(object sender, WebformErrorEventArgs e);

    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireError(int errorCode, string description)
    {
      if (OnError != null) {
        WebformErrorEventArgs e = new WebformErrorEventArgs();
        e.Charset = obj.GetCharset();
        e._ErrorCode = errorCode;
        e._Description = description;
        try {
          OnError(this, e);
        }
        catch(Exception ex) {
          MailException mailEx = new MailException(ex, -1, "An unhandled error occurred in the Error event handler: " + ex.Message);
          this.obj.SetEventError(mailEx);
        }
      }
    }

    // <summary>
    // Fired every time a header line comes in.
    // </summary>
    [Description("Fired every time a header line comes in.")]
    public event OnHeaderHandler OnHeader;
    public delegate void OnHeaderHandler(object sender, WebformHeaderEventArgs e);

    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireHeader(string field, string value)
    {
      if (OnHeader != null) {
        WebformHeaderEventArgs e = new WebformHeaderEventArgs();
        e.Charset = obj.GetCharset();
        e._Field = field;
        e._Value = value;
        try {
          OnHeader(this, e);
        }
        catch(Exception ex) {
          MailException mailEx = new MailException(ex, -1, "An unhandled error occurred in the Header event handler: " + ex.Message);
          ReportEventError(mailEx);
          this.obj.SetEventError(mailEx);
        }
      }
    }

    /// <summary>
    /// Runs the license check if it is pending, then lets the client do a short wait; failures are
    /// rethrown as IPWorksWebformException.
    /// </summary>
    public void DoEvents()
    {
      if (! this.rtk_pass) {
        DoLicenseCheck();
        this.rtk_pass = true;
      }
      try
      {
        obj.WaitBriefly();
      }
      catch(MailException e)
      {
        throw new IPWorksWebformException(e);
      }
    }

    // <summary>
    // Fires once for each log message.
    // </summary>
    [Description("Fires once for each log message.")]
    public event OnLogHandler OnLog;
    public delegate void OnLogHandler(object sender, WebformLogEventArgs e);

    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireLog(int logLevel, string message, string logType)
    {
      if (OnLog != null) {
        WebformLogEventArgs e = new WebformLogEventArgs();
        e.Charset = obj.GetCharset();
        e._LogLevel = logLevel;
        e._Message = message;
        e._LogType = logType;
        try {
          OnLog(this, e);
        }
        catch(Exception ex) {
          MailException mailEx = new MailException(ex, -1, "An unhandled error occurred in the Log event handler: " + ex.Message);
          ReportEventError(mailEx);
          this.obj.SetEventError(mailEx);
        }
      }
    }

    /// <summary>
    /// Raised from the finally block of AddFormVarAsync on a thread-pool thread. Error fields are
    /// filled only when the client threw a MailException.
    /// </summary>
    public event OnAddFormVarCompletedHandler AddFormVarCompleted;	
    public delegate void OnAddFormVarCompletedHandler(object sender, WebformAsyncCompletedEventArgs e);

    /// <summary>
    /// Raised on a thread-pool thread when the task started by SubmitAsync finishes, whether or not
    /// it failed.
    /// </summary>
    public event OnSubmitCompletedHandler SubmitCompleted;	
    public delegate void OnSubmitCompletedHandler(object sender, WebformAsyncCompletedEventArgs e);

    /// <summary>
    /// Raised on a thread-pool thread when the task started by SubmitToAsync finishes, with the
    /// same error reporting as the other Completed events.
    /// </summary>
    public event OnSubmitToCompletedHandler SubmitToCompleted;	
    public delegate void OnSubmitToCompletedHandler(object sender, WebformAsyncCompletedEventArgs e);

    // <summary>
    // Fired when a redirection is received from the server.
    // </summary>
    [Description("Fired when a redirection is received from the server.")]
    public event OnRedirectHandler OnRedirect;
    public delegate void OnRedirectHandler(object sender, WebformRedirectEventArgs e);

    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireRedirect(string location, bool[] accept)
    {
      if (OnRedirect != null) {
        WebformRedirectEventArgs e = new WebformRedirectEventArgs();
        e.Charset = obj.GetCharset();
        e._Location = location;
        e._Accept = accept[0];
        try {
          OnRedirect(this, e);
        }
        catch(Exception ex) {
          MailException mailEx = new MailException(ex, -1, "An unhandled error occurred in the Redirect event handler: " + ex.Message);
          ReportEventError(mailEx);
          this.obj.SetEventError(mailEx);
        }
        // This sits outside the try/catch, so a value a handler set before throwing is still
        // written back.
        accept[0] = e._Accept;
      }
    }

    // <summary>
    // Fired for every cookie set by the server.
    // </summary>
    [Description("Fired for every cookie set by the server.")]
    public event OnSetCookieHandler OnSetCookie;
    public delegate void OnSetCookieHandler(object sender, WebformSetCookieEventArgs e);

    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireSetCookie(string name, string value, string expires, string domain, string path, bool secure)
    {
      if (OnSetCookie != null) {
        WebformSetCookieEventArgs e = new WebformSetCookieEventArgs();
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
        catch(Exception ex) {
          MailException mailEx = new MailException(ex, -1, "An unhandled error occurred in the SetCookie event handler: " + ex.Message);
          ReportEventError(mailEx);
          this.obj.SetEventError(mailEx);
        }
      }
    }

    /// <summary>
    /// Synchronous submit to the given URL. It blocks until the client's ExecuteAt returns, and a
    /// MailException surfaces as IPWorksWebformException.
    /// </summary>
    public void SubmitTo(string URL)
    {
      if (! this.rtk_pass) {
        DoLicenseCheck();
        this.rtk_pass = true;
      }
      try
      {
        obj.ExecuteAt(URL);
      }
      catch(MailException e)
      {
        throw new IPWorksWebformException(e);
      }
    }

    // <summary>
    // Fired after the server presents its certificate to the client.
    // </summary>
    [Description("Fired after the server presents its certificate to the client.")]
    public event OnSSLServerAuthenticationHandler OnSSLServerAuthentication;
    public delegate void OnSSLServerAuthenticationHandler(object sender, WebformSSLServerAuthenticationEventArgs e);

    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireSSLServerAuthentication(byte[] certEncoded, string certSubject, string certIssuer, string status, bool[] accept)
    {
      if (OnSSLServerAuthentication != null) {
        WebformSSLServerAuthenticationEventArgs e = new WebformSSLServerAuthenticationEventArgs();
        e.Charset = obj.GetCharset();
        e._CertEncodedB = certEncoded;
        e._CertSubject = certSubject;
        e._CertIssuer = certIssuer;
        e._Status = status;
        e._Accept = accept[0];
        try {
          OnSSLServerAuthentication(this, e);
        }
        catch(Exception ex) {
          MailException mailEx = new MailException(ex, -1, "An unhandled error occurred in the SSLServerAuthentication event handler: " + ex.Message);
          ReportEventError(mailEx);
          this.obj.SetEventError(mailEx);
        }
        accept[0] = e._Accept;
      }
    }

    // <summary>
    // Shows the progress of the secure connection.
    // </summary>
    [Description("Shows the progress of the secure connection.")]
    public event OnSSLStatusHandler OnSSLStatus;
    public delegate void OnSSLStatusHandler(object sender, WebformSSLStatusEventArgs e);

    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireSSLStatus(string message)
    {
      if (OnSSLStatus != null) {
        WebformSSLStatusEventArgs e = new WebformSSLStatusEventArgs();
        e.Charset = obj.GetCharset();
        e._Message = message;
        try {
          OnSSLStatus(this, e);
        }
        catch(Exception ex) {
          MailException mailEx = new MailException(ex, -1, "An unhandled error occurred in the SSLStatus event handler: " + ex.Message);
          ReportEventError(mailEx);
          this.obj.SetEventError(mailEx);
        }
      }
    }

    // <summary>
    // Fired when a document starts transferring (after the headers).
    // </summary>
    [Description("Fired when a document starts transferring (after the headers).")]
    public event OnStartTransferHandler OnStartTransfer;
    public delegate void OnStartTransferHandler(object sender, WebformStartTransferEventArgs e);

    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireStartTransfer(int direction)
    {
      if (OnStartTransfer != null) {
        WebformStartTransferEventArgs e = new WebformStartTransferEventArgs();
        e.Charset = obj.GetCharset();
        e._Direction = direction;
        try {
          OnStartTransfer(this, e);
        }
        catch(Exception ex) {
          MailException mailEx = new MailException(ex, -1, "An unhandled error occurred in the StartTransfer event handler: " + ex.Message);
          ReportEventError(mailEx);
          this.obj.SetEventError(mailEx);
        }
      }
    }

    // <summary>
    // Fired when the HTTP status line is received from the server.
    // </summary>
    [Description("Fired when the HTTP status line is received from the server.")]
    public event OnStatusHandler OnStatus;
    public delegate void OnStatusHandler(object sender, WebformStatusEventArgs e);

    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireStatus(string HTTPVersion, int statusCode, string description)
    {
      if (OnStatus != null) {
        WebformStatusEventArgs e = new WebformStatusEventArgs();
        e.Charset = obj.GetCharset();
        e._HTTPVersion = HTTPVersion;
        e._StatusCode = statusCode;
        e._Description = description;
        try {
          OnStatus(this, e);
        }
        catch(Exception ex) {
          MailException mailEx = new MailException(ex, -1, "An unhandled error occurred in the Status event handler: " + ex.Message);
          ReportEventError(mailEx);
          this.obj.SetEventError(mailEx);
        }
      }
    }

    /// <summary>
    /// The no-URL counterpart of SubmitTo. It blocks until the client's Execute returns.
    /// </summary>
    public void Submit()
    {
      if (! this.rtk_pass) {
        DoLicenseCheck();
        this.rtk_pass = true;
      }
      try
      {
        obj.Execute();
      }
      catch(MailException e)
      {
        throw new IPWorksWebformException(e);
      }
    }

    // <summary>
    // Fired while a document transfers (delivers document).
    // </summary>
    [Description("Fired while a document transfers (delivers document).")]
    public event OnTransferHandler OnTransfer;
    public delegate void OnTransferHandler(object sender, WebformTransferEventArgs e);

    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireTransfer(int direction, long bytesTransferred, int percentDone, byte[] text)
    {
      if (OnTransfer != null) {
        WebformTransferEventArgs e = new WebformTransferEventArgs();
        e.Charset = obj.GetCharset();
        e._Direction = direction;
        e._BytesTransferred = bytesTransferred;
        e._PercentDone = percentDone;
        e._TextB = text;
        try {
          OnTransfer(this, e);
        }
        catch(Exception ex) {
          MailException mailEx = new MailException(ex, -1, "An unhandled error occurred in the Transfer event handler: " + ex.Message);
          ReportEventError(mailEx);
          this.obj.SetEventError(mailEx);
        }
      }
    }

    /// <summary>
    /// Used by the Fire methods' catch blocks, except FireError's, to surface a handler failure
    /// through OnError. It sets no charset and has no try/catch of its own, so an exception from an
    /// Error handler here leaves the calling catch block before SetEventError runs.
    /// </summary>
    private void ReportEventError(MailException ce)
    {
      if (OnError != null) {
        WebformErrorEventArgs e = new WebformErrorEventArgs();
        e._ErrorCode = ce.ErrorCode();
        e._Description = ce.GetDescription();
        OnError(this, e);
      }
    }

    #endregion
    #region Public Methods

    // <summary>
    // Adds a cookie to the Cookies collection.
    // </summary>
    public void AddCookie(string cookieName, string cookieValue)
    {
      if (! this.rtk_pass) {
        DoLicenseCheck();
        this.rtk_pass = true;
      }
      try
      {
        obj.SetCookie(cookieName, cookieValue);
      }
      catch(MailException e)
      {
        throw new IPWorksWebformException(e);
      }
    }

    // <summary>
    // Add a form variable to the collection.
    // </summary>
    public void AddFormVar(string varName, string varValue)
    {
      if (! this.rtk_pass) {
        DoLicenseCheck();
        this.rtk_pass = true;
      }
      try
      {
        obj.AddFormVariable(varName, varValue);
      }
      catch(MailException e)
      {
        throw new IPWorksWebformException(e);
      }
    }

		/// <summary>
		/// The license check and busy guard run on the caller's thread, so
		/// InvalidOperationException is thrown directly rather than through the task. A
		/// MailException inside the task is captured and reported only via AddFormVarCompleted, and
		/// the task still completes normally. Any other exception faults the task after the finally
		/// block runs.
		/// </summary>
		public Task AddFormVarAsync(string varName, string varValue)
		{
      if (! this.rtk_pass) {
        DoLicenseCheck();
        this.rtk_pass = true;
      }
			// Example: while SubmitAsync is still running, asyncMethodName holds "SubmitAsync", so
			// this call throws with a message naming that method.
			if (asyncMethodName.Length > 0)
				throw new InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			asyncMethodName = "AddFormVarAsync";
			return Task.Run(() =>
			{
				MailException ex = null;
				try
				{
					obj.AddFormVariable(varName, varValue);
				}
				catch(MailException e)
				{
					ex = e;
				}
				finally
				{
					// Cleared before the Completed event is raised, so a handler may start another
					// async call right away.
					asyncMethodName = "";
					if (AddFormVarCompleted != null)
					{
						WebformAsyncCompletedEventArgs args = new WebformAsyncCompletedEventArgs();
						if (ex != null)
						{
							args._ErrorCode = ex.ErrorCode();
							args._Description = ex.GetDescription();
						}
						AddFormVarCompleted(this, args);
					}
				}
			});
		}
    // <summary>
    // Performs configuration directly on the IPWorks object.  Should only be used when advised.
    // </summary>
    public string Config(string configurationString)
    {
      if (configurationString == "NodeID") return NodeIdentity.GetNodeId();
      if (configurationString == "BuildInfo") return "20.0.8131";
      if (configurationString == "MajorVersion") return "20";
      if (configurationString == "LicenseInfo") return LicenseManager.GetLicenseInfo(49, typeof(Webform), this.rtk, "");
      if (! this.rtk_pass) {
        DoLicenseCheck();
        this.rtk_pass = true;
      }
      try
      {
        return obj.ApplyConfig(configurationString);
      }
      catch(MailException e)
      {
        throw new IPWorksWebformException(e);
      }
    }

    // <summary>
    // Interrupts the current action.
    // </summary>
    public void Interrupt()
    {
      if (! this.rtk_pass) {
        DoLicenseCheck();
        this.rtk_pass = true;
      }
      try
      {
        obj.Interrupt();
      }
      catch(MailException e)
      {
        throw new IPWorksWebformException(e);
      }
    }

    // <summary>
    // Clears all received headers and buffered data.
    // </summary>
    public void Reset()
    {
      if (! this.rtk_pass) {
        DoLicenseCheck();
        this.rtk_pass = true;
      }
      try
      {
        obj.Reset();
      }
      catch(MailException e)
      {
        throw new IPWorksWebformException(e);
      }
    }

    // <summary>
    // Performs an asynchronous submit of the FormVars collection to the URL.
    // </summary>
		public Task SubmitAsync()
		{
      if (! this.rtk_pass) {
        DoLicenseCheck();
        this.rtk_pass = true;
      }
			if (asyncMethodName.Length > 0)
				throw new InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			asyncMethodName = "SubmitAsync";
			return Task.Run(() =>
			{
				MailException ex = null;
				try
				{
					obj.Execute();
				}
				catch(MailException e)
				{
					ex = e;
				}
				finally
				{
					asyncMethodName = "";
					if (SubmitCompleted != null)
					{
						WebformAsyncCompletedEventArgs args = new WebformAsyncCompletedEventArgs();
						if (ex != null)
						{
							args._ErrorCode = ex.ErrorCode();
							args._Description = ex.GetDescription();
						}
						SubmitCompleted(this, args);
					}
				}
			});
		}
    // <summary>
    // Performs an asynchronous submit of the FormVars collection to the URL.
    // </summary>
		public Task SubmitToAsync(string URL)
		{
      if (! this.rtk_pass) {
        DoLicenseCheck();
        this.rtk_pass = true;
      }
			if (asyncMethodName.Length > 0)
				throw new InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			asyncMethodName = "SubmitToAsync";
			return Task.Run(() =>
			{
				MailException ex = null;
				try
				{
					obj.ExecuteAt(URL);
				}
				catch(MailException e)
				{
					ex = e;
				}
				finally
				{
					asyncMethodName = "";
					if (SubmitToCompleted != null)
					{
						WebformAsyncCompletedEventArgs args = new WebformAsyncCompletedEventArgs();
						if (ex != null)
						{
							args._ErrorCode = ex.ErrorCode();
							args._Description = ex.GetDescription();
						}
						SubmitToCompleted(this, args);
					}
				}
			});
		}
    #endregion

    #region Configuration

    /// <summary>
    /// Property accessors skip the license check that the methods perform. They only pass values
    /// through and rewrap MailException.
    /// </summary>
    [Category("WebForm")]
    [DefaultValue("")]
    [Description("A list of acceptable MIME types for the request.")]
    public String Accept
    {
      get
      {
        try
        {
          return this.obj.GetAcceptTypes();
        }
        catch(MailException e)
        {
          throw new IPWorksWebformException(e);
        }
      }
      set
      {
        try
        {
          this.obj.SetAcceptTypes(value);
        }
        catch(MailException e)
        {
          throw new IPWorksWebformException(e);
        }
      }
    }
    [Category("WebForm")]
    [DefaultValue("")]
    [Description("The Authorization string to be sent to the server.")]
    public String Authorization
    {
      get
      {
        try
        {
          return this.obj.GetAuthorization();
        }
        catch(MailException e)
        {
          throw new IPWorksWebformException(e);
        }
      }
      set
      {
        try
        {
          this.obj.SetAuthorization(value);
        }
        catch(MailException e)
        {
          throw new IPWorksWebformException(e);
        }
      }
    }
    /// <summary>
    /// The enum and int are cast directly both ways, so an int outside the declared members passes
    /// through unchanged.
    /// </summary>
    [Category("WebForm")]
    [DefaultValue(WebformAuthSchemes.authBasic)]
    [Description("The authentication scheme to use when server authorization is required.")]
    public WebformAuthSchemes AuthScheme
    {
      get
      {
        try
        {
          return (WebformAuthSchemes)this.obj.GetAuthScheme();
        }
        catch(MailException e)
        {
          throw new IPWorksWebformException(e);
        }
      }
      set
      {
        try
        {
          this.obj.SetAuthScheme((int)value);
        }
        catch(MailException e)
        {
          throw new IPWorksWebformException(e);
        }
      }
    }
    /// <summary>
    /// The getter asks IsConnected2, and the setter hands the bool to ConnectInternal, so assigning
    /// this property asks the client to change the connection.
    /// </summary>
    [Category("WebForm")]
    [DefaultValue(false)]
    [Description("Shows whether the component is connected.")]
    public bool Connected
    {
      get
      {
        try
        {
          return this.obj.IsConnected2();
        }
        catch(MailException e)
        {
          throw new IPWorksWebformException(e);
        }
      }
      set
      {
        try
        {
          this.obj.ConnectInternal(value);
        }
        catch(MailException e)
        {
          throw new IPWorksWebformException(e);
        }
      }
    }
    [Category("WebForm")]
    [DefaultValue("")]
    [Description("Content type for posts and puts.")]
    public String ContentType
    {
      get
      {
        try
        {
          return this.obj.GetContentType();
        }
        catch(MailException e)
        {
          throw new IPWorksWebformException(e);
        }
      }
      set
      {
        try
        {
          this.obj.SetContentType(value);
        }
        catch(MailException e)
        {
          throw new IPWorksWebformException(e);
        }
      }
    }
    /// <summary>
    /// Each read builds a new HTTPCookieList around the client's cookie data.
    /// </summary>
    [Category("WebForm")]
    [Description("Collection of cookies.")]
    public HTTPCookieList Cookies
    {
      get
      {
        try
        {
          return new HTTPCookieList(this.obj.GetCookies(), false);
        }
        catch(MailException e)
        {
          throw new IPWorksWebformException(e);
        }
      }
    }
    /// <summary>
    /// Stored in the client as an int through casts in both directions, like AuthScheme.
    /// </summary>
    [Category("WebForm")]
    [DefaultValue(WebformEncodings.encURLEncoding)]
    [Description("The encoding type for the form data.")]
    public WebformEncodings Encoding
    {
      get
      {
        try
        {
          return (WebformEncodings)this.obj.GetEncodingType();
        }
        catch(MailException e)
        {
          throw new IPWorksWebformException(e);
        }
      }
      set
      {
        try
        {
          this.obj.SetEncodingType((int)value);
        }
        catch(MailException e)
        {
          throw new IPWorksWebformException(e);
        }
      }
    }
    /// <summary>
    /// Returns null when the client has no settings; otherwise each read builds a new wrapper.
    /// Assigning null passes null to the client; otherwise the wrapper's Unwrap result is stored.
    /// </summary>
    [Category("WebForm")]
    [Description("A set of properties related to firewall access.")]
    public Firewall Firewall
    {
      get
      {
        try
        {
          FirewallSettings aobj = this.obj.GetFirewall();
          if (aobj != null) return new Firewall(aobj);
        }
        catch(MailException e)
        {
          throw new IPWorksWebformException(e);
        }
        return null;
      }
      set
      {
        try
        {
          this.obj.SetFirewall(value==null?null:value.Unwrap());
        }
        catch(MailException e)
        {
          throw new IPWorksWebformException(e);
        }
      }
    }
    [Category("WebForm")]
    [DefaultValue(WebformFollowRedirects.frNever)]
    [Description("Determines what happens when the server issues a redirect.")]
    public WebformFollowRedirects FollowRedirects
    {
      get
      {
        try
        {
          return (WebformFollowRedirects)this.obj.GetFollowRedirects();
        }
        catch(MailException e)
        {
          throw new IPWorksWebformException(e);
        }
      }
      set
      {
        try
        {
          this.obj.SetFollowRedirects((int)value);
        }
        catch(MailException e)
        {
          throw new IPWorksWebformException(e);
        }
      }
    }
    /// <summary>
    /// A new FormVarList wrapper is built on every read; AddFormVar and AddFormVarAsync also feed
    /// the client's form variables.
    /// </summary>
    [Category("WebForm")]
    [Description("Form variables for the current request.")]
    public FormVarList FormVars
    {
      get
      {
        try
        {
          return new FormVarList(this.obj.GetFormVariables(), false);
        }
        catch(MailException e)
        {
          throw new IPWorksWebformException(e);
        }
      }
    }
    [Category("WebForm")]
    [DefaultValue("")]
    [Description("The email address of the HTTP agent (optional).")]
    public String From
    {
      get
      {
        try
        {
          return this.obj.GetFromHeader();
        }
        catch(MailException e)
        {
          throw new IPWorksWebformException(e);
        }
      }
      set
      {
        try
        {
          this.obj.SetFromHeader(value);
        }
        catch(MailException e)
        {
          throw new IPWorksWebformException(e);
        }
      }
    }
    /// <summary>
    /// Read-only; reports the client's IsIdle result.
    /// </summary>
    [Category("WebForm")]
    [DefaultValue(true)]
    [Description("The current status of the component.")]
    public bool Idle
    {
      get
      {
        try
        {
          return this.obj.IsIdle();
        }
        catch(MailException e)
        {
          throw new IPWorksWebformException(e);
        }
      }
    }
    [Category("WebForm")]
    [DefaultValue("")]
    [Description("The path to a local file for downloading.  If the file exists, it is overwritten.")]
    public String LocalFile
    {
      get
      {
        try
        {
          return this.obj.GetFilePath();
        }
        catch(MailException e)
        {
          throw new IPWorksWebformException(e);
        }
      }
      set
      {
        try
        {
          this.obj.SetFilePath(value);
        }
        catch(MailException e)
        {
          throw new IPWorksWebformException(e);
        }
      }
    }
    [Category("WebForm")]
    [DefaultValue("")]
    [Description("The name of the local host or user-assigned IP interface through which connections are initiated or accepted.")]
    public String LocalHost
    {
      get
      {
        try
        {
          return this.obj.GetLocalHost();
        }
        catch(MailException e)
        {
          throw new IPWorksWebformException(e);
        }
      }
      set
      {
        try
        {
          this.obj.SetLocalHost(value);
        }
        catch(MailException e)
        {
          throw new IPWorksWebformException(e);
        }
      }
    }
    [Category("WebForm")]
    [DefaultValue("")]
    [Description("Other headers as determined by the user (optional).")]
    public String OtherHeaders
    {
      get
      {
        try
        {
          return this.obj.GetOtherHeaders();
        }
        catch(MailException e)
        {
          throw new IPWorksWebformException(e);
        }
      }
      set
      {
        try
        {
          this.obj.SetOtherHeaders(value);
        }
        catch(MailException e)
        {
          throw new IPWorksWebformException(e);
        }
      }
    }
    /// <summary>
    /// Each read builds a new HeaderList over the client's response headers, passing true where the
    /// Cookies and FormVars wrappers pass false.
    /// </summary>
    [Category("WebForm")]
    [Description("Collection of headers returned from the last request.")]
    public HeaderList ParsedHeaders
    {
      get
      {
        try
        {
          return new HeaderList(this.obj.GetResponseHeaders(), true);
        }
        catch(MailException e)
        {
          throw new IPWorksWebformException(e);
        }
      }
    }
    [Category("WebForm")]
    [DefaultValue("")]
    [Description("A password if authentication is to be used.")]
    public String Password
    {
      get
      {
        try
        {
          return this.obj.GetPassword();
        }
        catch(MailException e)
        {
          throw new IPWorksWebformException(e);
        }
      }
      set
      {
        try
        {
          this.obj.SetPassword(value);
        }
        catch(MailException e)
        {
          throw new IPWorksWebformException(e);
        }
      }
    }
    /// <summary>
    /// Follows the same null and Unwrap rules as Firewall, backed by the client's proxy settings.
    /// </summary>
    [Category("WebForm")]
    [Description("A set of properties related to proxy access.")]
    public Proxy Proxy
    {
      get
      {
        try
        {
          ProxyConfiguration aobj = this.obj.GetProxySettings();
          if (aobj != null) return new Proxy(aobj);
        }
        catch(MailException e)
        {
          throw new IPWorksWebformException(e);
        }
        return null;
      }
      set
      {
        try
        {
          this.obj.SetProxySettings(value==null?null:value.Unwrap());
        }
        catch(MailException e)
        {
          throw new IPWorksWebformException(e);
        }
      }
    }
    /// <summary>
    /// Returns true whenever the Proxy getter yields a wrapper, so designer serialization follows
    /// the client's proxy settings.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    private bool ShouldSerializeProxy()
    {
      if (this.Proxy != null)
        return true;
      return false;
    }

    [Category("WebForm")]
    [DefaultValue("")]
    [Description("Referer URL/document (optional).")]
    public String Referer
    {
      get
      {
        try
        {
          return this.obj.GetReferer();
        }
        catch(MailException e)
        {
          throw new IPWorksWebformException(e);
        }
      }
      set
      {
        try
        {
          this.obj.SetReferer(value);
        }
        catch(MailException e)
        {
          throw new IPWorksWebformException(e);
        }
      }
    }
    /// <summary>
    /// Wraps the client's GetSslCertificate and SetSslCertificate with the same null handling as
    /// Firewall.
    /// </summary>
    [Category("WebForm")]
    [Description("Instructs the component to unconditionally accept the server certificate that matches the supplied certificate.")]
    public Certificate SSLAcceptServerCert
    {
      get
      {
        try
        {
          Certificate2 aobj = this.obj.GetSslCertificate();
          if (aobj != null) return new Certificate(aobj);
        }
        catch(MailException e)
        {
          throw new IPWorksWebformException(e);
        }
        return null;
      }
      set
      {
        try
        {
          this.obj.SetSslCertificate(value==null?null:value.Unwrap());
        }
        catch(MailException e)
        {
          throw new IPWorksWebformException(e);
        }
      }
    }
    /// <summary>
    /// Reads the property itself, so a getter exception propagates out of this check.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    private bool ShouldSerializeSSLAcceptServerCert()
    {
      if (SSLAcceptServerCert != null)
        return true;
      return false;
    }

    /// <summary>
    /// Backed by the client's GetState and SetState; null passes through in both directions.
    /// </summary>
    [Category("WebForm")]
    [Description("The certificate to be used during SSL negotiation.")]
    public Certificate SSLCert
    {
      get
      {
        try
        {
          Certificate2 aobj = this.obj.GetState();
          if (aobj != null) return new Certificate(aobj);
        }
        catch(MailException e)
        {
          throw new IPWorksWebformException(e);
        }
        return null;
      }
      set
      {
        try
        {
          this.obj.SetState(value==null?null:value.Unwrap());
        }
        catch(MailException e)
        {
          throw new IPWorksWebformException(e);
        }
      }
    }
    [EditorBrowsable(EditorBrowsableState.Never)]
    private bool ShouldSerializeSSLCert()
    {
      if (SSLCert != null)
        return true;
      return false;
    }

    /// <summary>
    /// Read-only; returns null when the client reports no server certificate.
    /// </summary>
    [Category("WebForm")]
    [Description("The server certificate for the last established connection.")]
    public Certificate SSLServerCert
    {
      get
      {
        try
        {
          Certificate2 aobj = this.obj.GetServerCertificate();
          if (aobj != null) return new Certificate(aobj);
        }
        catch(MailException e)
        {
          throw new IPWorksWebformException(e);
        }
        return null;
      }
    }
    /// <summary>
    /// Always false, since this read-only value is never written back by designer serialization.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    private bool ShouldSerializeSSLServerCert()
    {
      return false;
    }
    [Category("WebForm")]
    [DefaultValue("")]
    [Description("The first line of the last server response.")]
    public String StatusLine
    {
      get
      {
        try
        {
          return this.obj.GetStatusLine();
        }
        catch(MailException e)
        {
          throw new IPWorksWebformException(e);
        }
      }
    }
    [Category("WebForm")]
    [DefaultValue(60)]
    [Description("A timeout for the component.")]
    public int Timeout
    {
      get
      {
        try
        {
          return this.obj.GetTimeoutCount();
        }
        catch(MailException e)
        {
          throw new IPWorksWebformException(e);
        }
      }
      set
      {
        try
        {
          this.obj.SetTimeoutCount(value);
        }
        catch(MailException e)
        {
          throw new IPWorksWebformException(e);
        }
      }
    }
    /// <summary>
    /// Returns the client's response bytes directly, without charset decoding.
    /// </summary>
    [Category("WebForm")]
    [Description("The contents of the last response from the server.")]
    public byte[] TransferredDataB
    {
      get
      {
        try
        {
          return this.obj.GetTransferredData();
        }
        catch(MailException e)
        {
          throw new IPWorksWebformException(e);
        }
      }
    }
    /// <summary>
    /// Decodes the same bytes as TransferredDataB using the client's current charset, so a charset
    /// change between reads can change the text returned.
    /// </summary>
    [Category("WebForm")]
    [DefaultValue("")]
    [Description("The contents of the last response from the server.")]
    public string TransferredData
    {
      get
      {
        try
        {
          return TextCodec.GetString(this.obj.GetTransferredData(), obj.GetCharset());
        }
        catch(MailException e)
        {
          throw new IPWorksWebformException(e);
        }
      }
    }
    /// <summary>
    /// The constructor sets 0 to match the DefaultValue attribute here.
    /// </summary>
    [Category("WebForm")]
    [DefaultValue(0L)]
    [Description("The maximum of data to be transferred.")]
    public long TransferredDataLimit
    {
      get
      {
        try
        {
          return this.obj.GetTransferredDataLimit();
        }
        catch(MailException e)
        {
          throw new IPWorksWebformException(e);
        }
      }
      set
      {
        try
        {
          this.obj.SetTransferredDataLimit(value);
        }
        catch(MailException e)
        {
          throw new IPWorksWebformException(e);
        }
      }
    }
    [Category("WebForm")]
    [DefaultValue("")]
    [Description("The full set of headers as received from the server.")]
    public String TransferredHeaders
    {
      get
      {
        try
        {
          return this.obj.GetTransferredHeaders();
        }
        catch(MailException e)
        {
          throw new IPWorksWebformException(e);
        }
      }
    }
    /// <summary>
    /// The constructor sets "" to match the DefaultValue attribute here; the getter reads the
    /// client's request URL.
    /// </summary>
    [Category("WebForm")]
    [DefaultValue("")]
    [Description("The URL to post information to.")]
    public String URL
    {
      get
      {
        try
        {
          return this.obj.GetRequestUrl();
        }
        catch(MailException e)
        {
          throw new IPWorksWebformException(e);
        }
      }
      set
      {
        try
        {
          this.obj.SetUrl(value);
        }
        catch(MailException e)
        {
          throw new IPWorksWebformException(e);
        }
      }
    }
    [Category("WebForm")]
    [DefaultValue("")]
    [Description("A user name if authentication is to be used.")]
    public String User
    {
      get
      {
        try
        {
          return this.obj.GetUsername();
        }
        catch(MailException e)
        {
          throw new IPWorksWebformException(e);
        }
      }
      set
      {
        try
        {
          this.obj.SetUsername(value);
        }
        catch(MailException e)
        {
          throw new IPWorksWebformException(e);
        }
      }
    }
		static Webform()
		{
		}
		#endregion
	}
}
