/*
 * Exposes mail-exchange (MX) lookups as a designer component by wrapping a MailExchangeQuery held
 * in obj, to which every property accessor and method forwards, turning any MailException into
 * IPWorksMxException. The component passes itself to that query as its IDnsEvents sink, and
 * FireError and FireResponse copy callback arguments into event args for the public events. The
 * rtk and rtk_pass fields make a license check run at most once before the first forwarded
 * operation. ResolveAsync runs the same query as Resolve on the thread pool, allows one pending
 * call at a time through asyncMethodName, and reports its outcome through ResolveCompleted.
 */
using System;
using Asn1Codec;
using System.ComponentModel;

namespace nsoftware.IPWorks {
  public class Mx : System.ComponentModel.Component, Asn1Codec.IDnsEvents {
    /// <summary>
    /// The wrapped query engine that backs all state and behavior; it is created in the constructor
    /// with syncObj as its lock.
    /// </summary>
    private Asn1Codec.MailExchangeQuery obj;
    /// <summary>
    /// The initial lock object handed to the query; SyncRoot can later replace it through
    /// obj.SetSyncRoot.
    /// </summary>
    private object syncObj;

    /// <summary>
    /// Runtime key used by DoLicenseCheck and Config("LicenseInfo"); null or empty means none has
    /// been supplied or derived yet.
    /// </summary>
    private string rtk;
    /// <summary>
    /// Becomes true once a license check has run, whether it passed or threw, so later calls skip
    /// the check.
    /// </summary>
    private bool rtk_pass;
    private object uiContext;

    private static bool IsAndroid;
    private static System.Reflection.Assembly UIAssembly;

    /// <summary>
    /// Chains with an empty key, so no license check runs here; it is deferred to the first
    /// forwarded method call.
    /// </summary>
    public Mx() : this("") {}

    public Mx(object context) : this("") {
      uiContext = context;
    }

    /// <summary>
    /// Name of the pending async method, or empty when none is running; it makes overlapping async
    /// calls fail.
    /// </summary>
    private string asyncMethodName = "";

    public Mx(string rtk) {
      try {
        syncObj = new object();
        obj = new Asn1Codec.MailExchangeQuery(this, syncObj);
        // Sets the timeout to 60, the same value as the Timeout property's DefaultValue.
        obj.SetTimeout(60);
      }
      catch (Asn1Codec.MailException) {
      }
      // The check runs at construction only when a non-empty key is passed; otherwise every public
      // method runs it on first use.
      if (rtk != null && rtk.Length > 0) {
        this.rtk = rtk;
        DoLicenseCheck();
        rtk_pass = true;
      }
    }

    void MyDispose() {
      obj.Dispose();
    }

    protected override void Dispose(bool disposing) {
      try {
        // MyDispose runs first, and the finally block makes sure base.Dispose still runs if
        // disposing the query throws.
        MyDispose();
      }
      finally {
        base.Dispose(disposing);
      }
    }

    void DoLicenseCheck() {
      try {
        // On a LicenseException the message goes to ShowTrialDialog, which does nothing, so the
        // failure never reaches the caller.
        LicenseManager.CheckLicense(29, typeof(Mx), rtk);
      }
      catch (Asn1Codec.LicenseException licenseEx) {
        string caption = "IPWorks 2020 (Mx)";
        string error = licenseEx.Message;
        ShowTrialDialog(error, caption);
        // Set on failure as well, so a failed check is not repeated.
        rtk_pass = true;
      }
    }

    void ShowTrialDialog(string error, string title) {
      // Default, do nothing.
    }


    [System.ComponentModel.DefaultValue("")]
    [System.ComponentModel.Category("MX")]
    [System.ComponentModel.Description("Runtime license key (derived automatically from the development license).")]
    public string RuntimeLicense {
      get {
        // A stored key wins; otherwise a runtime key is requested once and cached in rtk, any
        // exception is swallowed, and "" is returned when none results.
        if (rtk != null && rtk.Length > 0)
          return rtk;
        try {
          int outlen = 0;
          rtk = LicenseManager.GetRuntimeKey(29, typeof(Mx), ref outlen);
        }
        catch (System.Exception) {
        }
        if (rtk != null)
          return rtk;
        return "";
      }
      set {
        // Null or empty values are ignored. "-" is first stored and then cleared to null, so the
        // next get derives a key again.
        if (value != null && value.Length > 0)
          rtk = value;
        if (value == "-")
          rtk = null;
      }
    }

    
    [System.ComponentModel.Description("Information about the component. Click to visit the product web page.")]
    [System.ComponentModel.DefaultValue("IPWorks 2020 - www.vendor.example")]
    public string About {
      get {
        // Returns a fixed build string; the setter discards whatever it is given.
        return "IPWorks 2020 [Build 8131]";
      }
      set {}
    }
		
    #region Events

    /// <summary>
    /// Information about errors during data delivery.
    /// 
    /// </summary>
		[System.ComponentModel.Description("Information about errors during data delivery.")]
    public event OnErrorHandler OnError;
    public delegate void OnErrorHandler(object sender, MxErrorEventArgs e);

    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
    public void FireError(int errorCode, string description) {
			// Event args are built only when a handler is attached. An exception thrown by the
			// handler is wrapped with code -1 and passed to obj.ReportError instead of reaching
			// the code that raised the event.
			if (OnError != null) {
				MxErrorEventArgs e = new MxErrorEventArgs();
				e.Charset = obj.GetCharset();
        e._ErrorCode = errorCode;
        e._Description = description;
				try {
          OnError(this, e);
				}
				catch(Exception handlerEx)  {
          Asn1Codec.MailException ex = new Asn1Codec.MailException(handlerEx, -1, "An unhandled error occurred in the Error event handler: " + handlerEx.Message);
          obj.ReportError(ex);
				}
			}
    }

    /// <summary>
    /// Fired for each MailServer accepting email for the domain.
    /// 
    /// </summary>
		[System.ComponentModel.Description("Fired for each MailServer accepting email for the domain.")]
    public event OnResponseHandler OnResponse;
    public delegate void OnResponseHandler(object sender, MxResponseEventArgs e);

    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
    public void FireResponse(int requestId, string domain, string mailServer, int precedence, int timeToLive, int statusCode, string description, bool authoritative) {
			// Raised once per reported mail server, with its precedence, time-to-live, status and
			// authoritative flag copied into the event args.
			if (OnResponse != null) {
				MxResponseEventArgs e = new MxResponseEventArgs();
				e.Charset = obj.GetCharset();
        e._RequestId = requestId;
        e._Domain = domain;
        e._MailServer = mailServer;
        e._Precedence = precedence;
        e._TimeToLive = timeToLive;
        e._StatusCode = statusCode;
        e._Description = description;
        e._Authoritative = authoritative;
				try {
          OnResponse(this, e);
				}
				catch(Exception handlerEx)  {
          Asn1Codec.MailException ex = new Asn1Codec.MailException(handlerEx, -1, "An unhandled error occurred in the Response event handler: " + handlerEx.Message);
          // A handler exception is raised through OnError before it is passed to the query.
          // ReportEventError has no try block, so an exception from the Error handler here
          // propagates out of FireResponse.
          ReportEventError(ex);
          obj.ReportError(ex);
				}
			}
    }

    private void ReportEventError(Asn1Codec.MailException ce) {
      // Unlike FireError, this leaves Charset unset and calls the handler without catching its
      // exceptions.
      if (OnError != null) {
        MxErrorEventArgs e = new MxErrorEventArgs();
        e._ErrorCode = ce.ErrorCode();
        e._Description = ce.GetDescription();
        OnError(this, e);
      }
    }

    /// <summary>
    /// Raised only by ResolveAsync, on the thread-pool thread that ran the query.
    /// </summary>
    public event OnResolveCompletedHandler ResolveCompleted;
    public delegate void OnResolveCompletedHandler(object sender, MxAsyncCompletedEventArgs e);

    #endregion


		#region SyncRoot

    [System.ComponentModel.Description("Gets or sets an object that can be used to synchronize access to this component.")]
		public object SyncRoot {
      // Both accessors forward to the query, so the lock it uses can be swapped for an object
      // shared with caller code.
      get { return obj.GetSyncRoot(); }
			set { obj.SetSyncRoot(value); }
		}

		#endregion



		#region Properties

    /// <summary>
    /// The port where the DNS server is listening.
    /// 
    /// 
    /// </summary>
    [System.ComponentModel.Category("MX")]
    [System.ComponentModel.Description("The port where the DNS server is listening.")]
    [System.ComponentModel.DefaultValue(53)]
    public int DNSPort {
      get {
        try {
          // Like each property below, this forwards to the query and rethrows a MailException as
          // IPWorksMxException; the port defaults to 53.
          return obj.GetPort();
        }
				catch (Asn1Codec.MailException e) {
					throw new IPWorksMxException(e);
				}
      }
      set {
        try {
          obj.SetPort(value);
        }
				catch (Asn1Codec.MailException e) {
					throw new IPWorksMxException(e);
				}
      }
    }

    /// <summary>
    /// The address of the DNS server.
    /// 
    /// 
    /// </summary>
    [System.ComponentModel.Category("MX")]
    [System.ComponentModel.Description("The address of the DNS server.")]
    [System.ComponentModel.DefaultValue("")]
    public string DNSServer {
      get {
        try {
          // The DNS server address is held by the query as its host.
          return obj.GetHost();
        }
				catch (Asn1Codec.MailException e) {
					throw new IPWorksMxException(e);
				}
      }
      set {
        try {
          obj.SetHost(value);
        }
				catch (Asn1Codec.MailException e) {
					throw new IPWorksMxException(e);
				}
      }
    }

    /// <summary>
    /// The current status of the component.
    /// 
    ///               This property (read-only) returns the current status of the component.
    /// 
    /// 
    /// </summary>
    [System.ComponentModel.Category("MX")]
    [System.ComponentModel.Description("The current status of the component.")]
    [System.ComponentModel.DefaultValue(true)]
    public bool Idle {
      get {
        try {
          // Read-only; reports whether the query currently has no request in progress.
          return obj.IsIdle();
        }
				catch (Asn1Codec.MailException e) {
					throw new IPWorksMxException(e);
				}
      }
    }

    /// <summary>
    /// The name of the local host or user-assigned IP interface through which connections are initiated or accepted.
    /// 
    /// </summary>
    [System.ComponentModel.Category("MX")]
    [System.ComponentModel.Description("The name of the local host or user-assigned IP interface through which connections are initiated or accepted.")]
    [System.ComponentModel.DefaultValue("")]
    public string LocalHost {
      get {
        try {
          return obj.GetLocalHost();
        }
				catch (Asn1Codec.MailException e) {
					throw new IPWorksMxException(e);
				}
      }
      set {
        try {
          obj.SetLocalHost(value);
        }
				catch (Asn1Codec.MailException e) {
					throw new IPWorksMxException(e);
				}
      }
    }

    /// <summary>
    /// Mail server with lowest precedence value (lowest cost to reach).
    /// 
    /// </summary>
    [System.ComponentModel.Category("MX")]
    [System.ComponentModel.Description("Mail server with lowest precedence value (lowest cost to reach).")]
    [System.ComponentModel.DefaultValue("")]
    public string MailServer {
      get {
        try {
          // Read-only; the query picks the best server, described as the one with the lowest
          // precedence value.
          return obj.GetBestMailServer();
        }
				catch (Asn1Codec.MailException e) {
					throw new IPWorksMxException(e);
				}
      }
    }

    /// <summary>
    /// Identifies each request.
    /// 
    /// </summary>
    [System.ComponentModel.Category("MX")]
    [System.ComponentModel.Description("Identifies each request.")]
    [System.ComponentModel.DefaultValue(0)]
    public int RequestId {
      get {
        try {
          // Read and written directly on the query, which also reports it per response through
          // OnResponse.
          return obj.GetRequestId();
        }
				catch (Asn1Codec.MailException e) {
					throw new IPWorksMxException(e);
				}
      }
      set {
        try {
          obj.SetRequestId(value);
        }
				catch (Asn1Codec.MailException e) {
					throw new IPWorksMxException(e);
				}
      }
    }

    /// <summary>
    /// Status of the request is empty while in progress, 'OK' or error message upon completion.
    /// 
    /// 
    /// </summary>
    [System.ComponentModel.Category("MX")]
    [System.ComponentModel.Description("Status of the request is empty while in progress, 'OK' or error message upon completion.")]
    [System.ComponentModel.DefaultValue("")]
    public string Status {
      get {
        try {
          // Read-only; the status text is the query's error text.
          return obj.GetErrorText();
        }
				catch (Asn1Codec.MailException e) {
					throw new IPWorksMxException(e);
				}
      }
    }

    /// <summary>
    /// A timeout for the component.
    /// 
    /// </summary>
    [System.ComponentModel.Category("MX")]
    [System.ComponentModel.Description("A timeout for the component.")]
    [System.ComponentModel.DefaultValue(60)]
    public int Timeout {
      get {
        try {
          // Starts at 60 because the constructor sets it.
          return obj.GetTimeout();
        }
				catch (Asn1Codec.MailException e) {
					throw new IPWorksMxException(e);
				}
      }
      set {
        try {
          obj.SetTimeout(value);
        }
				catch (Asn1Codec.MailException e) {
					throw new IPWorksMxException(e);
				}
      }
    }
    #endregion

    #region Methods
    /// <summary>
    /// Sets or retrieves a configuration setting.
    /// 
    /// </summary>
    public string Config(string configurationString) {
      // NodeID, BuildInfo, MajorVersion and LicenseInfo are answered locally without the license
      // check. LicenseInfo passes rtk as it is, which may still be null. Any other string runs the
      // check and is then forwarded to the query.
      if (configurationString == "NodeID") {
        return NodeIdentity.GetNodeId();
      }
      if (configurationString == "BuildInfo") {
        return "20.0.8131";
      }
      if (configurationString == "MajorVersion") {
        return "20";
      }
      if (configurationString == "LicenseInfo") {
        return LicenseManager.GetLicenseInfo(29, typeof(Mx), rtk, ""); 
      }
      // The deferred one-time license check also guards every public method below.
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass = true;
      }
      try {
        return obj.Config(configurationString);
      }
      catch (Asn1Codec.MailException e) {
        throw new IPWorksMxException(e);
      }
    }

    /// <summary>
    /// 
    ///               Checks the underlying files for activity, and fires events for any that are ready. Use this method if your application is not using a message loop.  If your application is using a message loop, you should not call DoEvents.
    /// 
    /// </summary>
    public void DoEvents() {
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass = true;
      }
      try {
        // Lets the query process pending activity and raise events on the calling thread.
        obj.DoEvents();
      }
      catch(Asn1Codec.MailException e) {
        throw new IPWorksMxException(e);
      }
    }

    /// <summary>
    /// This method may be called to interrupt the current request.
    /// 
    ///               Calling this method allows you to interrupt the current request.  In some circumstances
    ///               this may be necessary, such as if the server is not responding.
    /// 
    /// 
    /// </summary>
    public void Interrupt() {
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass = true;
      }
      try {
        // Stops the request currently running in the query.
        obj.Interrupt();
      }
      catch(Asn1Codec.MailException e) {
        throw new IPWorksMxException(e);
      }
    }

    /// <summary>
    /// This method performs a hard reset of the class.
    /// 
    ///               This method resets all the class properties to their default values.
    /// 
    /// </summary>
    public void Reset() {
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass = true;
      }
      try {
        // Hands the reset to the query, which holds every property value.
        obj.Reset();
      }
      catch(Asn1Codec.MailException e) {
        throw new IPWorksMxException(e);
      }
    }

		/// <summary>
		/// Resolves the MX record for a domain.
		/// 
		/// </summary>
    public void Resolve(string emailAddress) {
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass = true;
      }
      try {
        // Runs the lookup synchronously; emailAddress is passed to the query unchanged, and
        // results arrive through OnResponse.
        obj.QueryMailServers(emailAddress);
      }
      catch(Asn1Codec.MailException e) {
        throw new IPWorksMxException(e);
      }
    }
    /// <summary>
		/// Resolves the MX record for a domain.
		/// 
		/// </summary>
    public System.Threading.Tasks.Task ResolveAsync(string emailAddress) {
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass = true;
      }
      // Rejects a second async call while one is pending, naming the pending method in the
      // message.
      if (asyncMethodName.Length > 0) {
        throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
      }
      // Set before Task.Run, so a second call made before the task starts is still rejected.
      asyncMethodName = "ResolveAsync";
      return System.Threading.Tasks.Task.Run(() => {
        // Only MailException is captured; any other exception faults the returned Task instead.
        Asn1Codec.MailException ex = null;
        try {
          obj.QueryMailServers(emailAddress);
        }
        catch (Asn1Codec.MailException e) {
          ex = e;
        }
        finally {
          // Cleared before the completion event fires, so a ResolveCompleted handler can start
          // another ResolveAsync.
          asyncMethodName = "";
          if (ResolveCompleted != null) {
            MxAsyncCompletedEventArgs e = new MxAsyncCompletedEventArgs();
            // On success the args keep their defaults, ErrorCode 0 and Description null. On
            // failure the Task still completes normally, and the error appears only in these args.
            if (ex != null) {
              e._ErrorCode = ex.ErrorCode();
              e._Description = ex.GetDescription();
            }
            ResolveCompleted(this, e);
          }
        }
      });
    }
    #endregion
  }
}
