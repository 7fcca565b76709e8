using System;
using Asn1Codec;
using System.ComponentModel;

namespace nsoftware.IPWorks {
  /// <summary>
  /// Public wrapper for errors raised by Netclock. The internal constructor keeps the MailException
  /// type out of the public API.
  /// </summary>
  public class IPWorksNetclockException : IPWorksException {
    public IPWorksNetclockException() : base() {}
    public IPWorksNetclockException(string msg) : base(msg) {}
    public IPWorksNetclockException(string msg, Exception e) : base(msg, e) {}

    internal IPWorksNetclockException(Asn1Codec.MailException e) : base(e) {}
  }

  /// <summary>
  /// Charset is internal and is filled in only by FireError.
  /// </summary>
  public class NetclockErrorEventArgs : EventArgs {
    internal string Charset;

    internal int _ErrorCode;
    internal string _Description;
    /// <summary>
    /// Error code.
    /// 
    ///               Returns the error code that occurred.
    /// 
    /// </summary>
    public int ErrorCode {
      get {
        return _ErrorCode;
      }
    }

    /// <summary>
    /// Error message.
    /// 
    ///               Returns the description of the error that occurred.
    /// 
    /// </summary>
    public string Description {
      get {
        return _Description;
      }
    }

  }

  /// <summary>
  /// ErrorCode is 0 and Description is null when the operation succeeded, because neither field is
  /// written on success.
  /// </summary>
  public class NetclockAsyncCompletedEventArgs : EventArgs {
    internal int _ErrorCode;
    internal string _Description;
    /// <summary>
    /// If there is an error, the ErrorCode property will be non-zero. Otherwise, this parameter will be zero.
    /// 
    /// </summary>
    public int ErrorCode {
      get {
        return _ErrorCode;
      }
    }
    /// <summary>
    /// A text description of the error that occurred.
    /// 
    /// </summary>
    public string Description {
      get {
        return _Description;
      }
    }
  }

  /// <summary>
  /// Wraps a TimeSyncClient and receives its error callbacks through IErrorEvents. As in Mx, every
  /// MailException is rethrown as IPWorksNetclockException.
  /// </summary>
  public class Netclock : System.ComponentModel.Component, Asn1Codec.IErrorEvents {
    private Asn1Codec.TimeSyncClient obj;
    private object syncObj;

    private string rtk;
    private bool rtk_pass;
    private object uiContext;

    private static bool IsAndroid;
    private static System.Reflection.Assembly UIAssembly;

    public Netclock() : this("") {}

    public Netclock(object context) : this("") {
      uiContext = context;
    }

    private string asyncMethodName = "";

    /// <summary>
    /// Construction errors from the client are swallowed, so the component is still created. The
    /// license handling that follows matches Mx: an empty key defers the check until first use.
    /// </summary>
    public Netclock(string rtk) {
      try {
        syncObj = new object();
        obj = new Asn1Codec.TimeSyncClient(this, syncObj);
        // The protocol, timeout and server set here must agree with the DefaultValue attributes on
        // Protocol, Timeout and TimeServer.
        obj.SetProtocol(1);
        obj.SetTimeout(60);
        obj.SetServer("pool.ntp.org");
      }
      catch (Asn1Codec.MailException) {
      }
      if (rtk != null && rtk.Length > 0) {
        this.rtk = rtk;
        DoLicenseCheck();
        rtk_pass = true;
      }
    }

    void MyDispose() {
      obj.Dispose();
    }

    /// <summary>
    /// base.Dispose runs in finally even when disposing the client throws.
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
    /// Only LicenseException is caught and turned into a no-op dialog call. Any other exception
    /// reaches the calling member.
    /// </summary>
    void DoLicenseCheck() {
      try {
        LicenseManager.CheckLicense(43, typeof(Netclock), rtk);
      }
      catch (Asn1Codec.LicenseException licenseEx) {
        string caption = "IPWorks 2020 (Netclock)";
        string error = licenseEx.Message;
        ShowTrialDialog(error, caption);
        rtk_pass = true;
      }
    }

    void ShowTrialDialog(string error, string title) {
      // Default, do nothing.
    }


    [System.ComponentModel.DefaultValue("")]
    [System.ComponentModel.Category("NetClock")]
    [System.ComponentModel.Description("Runtime license key (derived automatically from the development license).")]
    public string RuntimeLicense {
      // Caches the first key fetched, and never returns null.
      get {
        if (rtk != null && rtk.Length > 0)
          return rtk;
        try {
          int outlen = 0;
          rtk = LicenseManager.GetRuntimeKey(43, typeof(Netclock), ref outlen);
        }
        catch (System.Exception) {
        }
        if (rtk != null)
          return rtk;
        return "";
      }
      // Null or empty values keep the current key. "-" clears it so the next read fetches again.
      set {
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
    public delegate void OnErrorHandler(object sender, NetclockErrorEventArgs e);

    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
    public void FireError(int errorCode, string description) {
			if (OnError != null) {
				NetclockErrorEventArgs e = new NetclockErrorEventArgs();
				e.Charset = obj.GetCharset();
        e._ErrorCode = errorCode;
        e._Description = description;
				// A handler exception is wrapped with code -1 and given to the client rather than
				// thrown to the raiser, and it is not fed back into OnError.
				try {
          OnError(this, e);
				}
				catch(Exception handlerEx)  {
          Asn1Codec.MailException ex = new Asn1Codec.MailException(handlerEx, -1, "An unhandled error occurred in the Error event handler: " + handlerEx.Message);
          obj.ReportError(ex);
				}
			}
    }

    private void ReportEventError(Asn1Codec.MailException ce) {
      if (OnError != null) {
        NetclockErrorEventArgs e = new NetclockErrorEventArgs();
        e._ErrorCode = ce.ErrorCode();
        e._Description = ce.GetDescription();
        OnError(this, e);
      }
    }

    /// <summary>
    /// Raised once per GetAndSetTimeAsync call, after success or failure.
    /// </summary>
    public event OnGetAndSetTimeCompletedHandler GetAndSetTimeCompleted;
    public delegate void OnGetAndSetTimeCompletedHandler(object sender, NetclockAsyncCompletedEventArgs e);

    /// <summary>
    /// Raised once per GetTimeAsync call, after success or failure.
    /// </summary>
    public event OnGetTimeCompletedHandler GetTimeCompleted;
    public delegate void OnGetTimeCompletedHandler(object sender, NetclockAsyncCompletedEventArgs e);

    #endregion


		#region SyncRoot

    [System.ComponentModel.Description("Gets or sets an object that can be used to synchronize access to this component.")]
		public object SyncRoot {
      // Replacing this object changes what the client locks on. The initial value is the syncObj
      // created in the constructor.
      get { return obj.GetSyncRoot(); }
			set { obj.SetSyncRoot(value); }
		}

		#endregion



		#region Properties

    /// <summary>
    /// The current status of the component.
    /// 
    ///               This property (read-only) returns the current status of the component.
    /// 
    /// 
    /// </summary>
    [System.ComponentModel.Category("NetClock")]
    [System.ComponentModel.Description("The current status of the component.")]
    [System.ComponentModel.DefaultValue(true)]
    public bool Idle {
      get {
        try {
          return obj.IsIdle();
        }
				catch (Asn1Codec.MailException e) {
					throw new IPWorksNetclockException(e);
				}
      }
    }

    /// <summary>
    /// The name of the local host or user-assigned IP interface through which connections are initiated or accepted.
    /// 
    /// </summary>
    [System.ComponentModel.Category("NetClock")]
    [System.ComponentModel.Description("The name of the local host or user-assigned IP interface through which connections are initiated or accepted.")]
    [System.ComponentModel.DefaultValue("")]
    public string LocalHost {
      get {
        try {
          return obj.GetLocalHost();
        }
				catch (Asn1Codec.MailException e) {
					throw new IPWorksNetclockException(e);
				}
      }
      set {
        try {
          obj.SetLocalHost(value);
        }
				catch (Asn1Codec.MailException e) {
					throw new IPWorksNetclockException(e);
				}
      }
    }

    /// <summary>
    /// The time returned by the TimeServer converted to local time.
    /// 
    /// </summary>
    [System.ComponentModel.Category("NetClock")]
    [System.ComponentModel.Description("The time returned by the TimeServer converted to local time.")]
    [System.ComponentModel.DefaultValue("")]
    public string LocalTime {
      // Read-only, and filled in by the client after a request.
      get {
        try {
          return obj.GetLocalTime();
        }
				catch (Asn1Codec.MailException e) {
					throw new IPWorksNetclockException(e);
				}
      }
    }

    /// <summary>
    /// The protocol used by the component.
    /// 
    /// </summary>
    [System.ComponentModel.Category("NetClock")]
    [System.ComponentModel.Description("The protocol used by the component.")]
    [System.ComponentModel.DefaultValue(NetclockProtocols.tpSNTP)]
    public NetclockProtocols Protocol {
      get {
        try {
          // The cast is not checked, so an integer with no named NetclockProtocols member is still
          // returned as is.
          return (NetclockProtocols) obj.GetProtocol();
        }
				catch (Asn1Codec.MailException e) {
					throw new IPWorksNetclockException(e);
				}
      }
      set {
        try {
          // The enum is passed on as its integer value, so reordering or renumbering
          // NetclockProtocols changes what the client receives.
          obj.SetProtocol((int) value);
        }
				catch (Asn1Codec.MailException e) {
					throw new IPWorksNetclockException(e);
				}
      }
    }

    /// <summary>
    /// The time returned by the TimeServer .
    /// 
    /// </summary>
    [System.ComponentModel.Category("NetClock")]
    [System.ComponentModel.Description("The time returned by the TimeServer .")]
    [System.ComponentModel.DefaultValue("")]
    public string ServerTime {
      get {
        try {
          return obj.GetTime();
        }
				catch (Asn1Codec.MailException e) {
					throw new IPWorksNetclockException(e);
				}
      }
    }

    /// <summary>
    /// A timeout for the component.
    /// 
    /// </summary>
    [System.ComponentModel.Category("NetClock")]
    [System.ComponentModel.Description("A timeout for the component.")]
    [System.ComponentModel.DefaultValue(60)]
    public int Timeout {
      get {
        try {
          return obj.GetTimeout();
        }
				catch (Asn1Codec.MailException e) {
					throw new IPWorksNetclockException(e);
				}
      }
      set {
        try {
          obj.SetTimeout(value);
        }
				catch (Asn1Codec.MailException e) {
					throw new IPWorksNetclockException(e);
				}
      }
    }

    /// <summary>
    /// The UDP port where the remote Time server is listening.
    /// 
    /// 
    /// </summary>
    [System.ComponentModel.Category("NetClock")]
    [System.ComponentModel.Description("The UDP port where the remote Time server is listening.")]
    [System.ComponentModel.DefaultValue(123)]
    public int TimePort {
      get {
        try {
          // TimePort and TimeServer map onto the client's generic port and server settings. There
          // is no separate setting for them.
          return obj.GetPort();
        }
				catch (Asn1Codec.MailException e) {
					throw new IPWorksNetclockException(e);
				}
      }
      set {
        try {
          obj.SetPort(value);
        }
				catch (Asn1Codec.MailException e) {
					throw new IPWorksNetclockException(e);
				}
      }
    }

    /// <summary>
    /// The time server from which to request the time.
    /// 
    /// </summary>
    [System.ComponentModel.Category("NetClock")]
    [System.ComponentModel.Description("The time server from which to request the time.")]
    [System.ComponentModel.DefaultValue("pool.ntp.org")]
    public string TimeServer {
      get {
        try {
          return obj.GetServer();
        }
				catch (Asn1Codec.MailException e) {
					throw new IPWorksNetclockException(e);
				}
      }
      set {
        try {
          obj.SetServer(value);
        }
				catch (Asn1Codec.MailException e) {
					throw new IPWorksNetclockException(e);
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
      // These four keys are answered without a license check and never reach the client.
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
        return LicenseManager.GetLicenseInfo(43, typeof(Netclock), rtk, ""); 
      }
      // Every other key triggers the one-time license check first.
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass = true;
      }
      try {
        return obj.Config(configurationString);
      }
      catch (Asn1Codec.MailException e) {
        throw new IPWorksNetclockException(e);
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
        obj.DoEvents();
      }
      catch(Asn1Codec.MailException e) {
        throw new IPWorksNetclockException(e);
      }
    }

    /// <summary>
    /// Sets the host's date and time synchronously.
    /// 
    ///               This method will request the time from the time server specified in TimeServer and
    ///               synchronize the local host's time with it.
    ///               
    /// </summary>
    public void GetAndSetTime() {
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass = true;
      }
      try {
        obj.SetSystemTime();
      }
      catch(Asn1Codec.MailException e) {
        throw new IPWorksNetclockException(e);
      }
    }
    /// <summary>
    /// Sets the host's date and time asynchronously.
    /// 
    ///               This method will request the time from the time server specified in TimeServer and
    ///               synchronize the local host's time with it.
    ///               
    /// </summary>
    public System.Threading.Tasks.Task GetAndSetTimeAsync() {
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass = true;
      }
      // A single name is shared by both async methods, so GetTimeAsync and GetAndSetTimeAsync also
      // exclude each other while one is outstanding.
      if (asyncMethodName.Length > 0) {
        throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
      }
      asyncMethodName = "GetAndSetTimeAsync";
      // Runs on a thread-pool thread. GetAndSetTimeCompleted is raised on that thread.
      return System.Threading.Tasks.Task.Run(() => {
        Asn1Codec.MailException ex = null;
        try {
          obj.SetSystemTime();
        }
        catch (Asn1Codec.MailException e) {
          ex = e;
        }
        finally {
          // Cleared before the event is raised, so a handler may start the next async call.
          asyncMethodName = "";
          if (GetAndSetTimeCompleted != null) {
            NetclockAsyncCompletedEventArgs e = new NetclockAsyncCompletedEventArgs();
            if (ex != null) {
              e._ErrorCode = ex.ErrorCode();
              e._Description = ex.GetDescription();
            }
            GetAndSetTimeCompleted(this, e);
          }
        }
      });
    }

		/// <summary>
		/// Gets the remote host's time synchronously.
		/// 
		///               This method gets the time from the time server specified in TimeServer .
		/// 
		/// </summary>
    public void GetTime() {
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass = true;
      }
      try {
        obj.Query();
      }
      catch(Asn1Codec.MailException e) {
        throw new IPWorksNetclockException(e);
      }
    }
    /// <summary>
		/// Gets the remote host's time asynchronously.
		/// 
		///               This method gets the time from the time server specified in TimeServer .
		/// 
		/// </summary>
    public System.Threading.Tasks.Task GetTimeAsync() {
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass = true;
      }
      if (asyncMethodName.Length > 0) {
        throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
      }
      asyncMethodName = "GetTimeAsync";
      // Runs on a thread-pool thread. GetTimeCompleted is raised on that thread, and the Task
      // completes normally even when a MailException occurred.
      return System.Threading.Tasks.Task.Run(() => {
        Asn1Codec.MailException ex = null;
        try {
          obj.Query();
        }
        catch (Asn1Codec.MailException e) {
          ex = e;
        }
        finally {
          // Cleared before the event so a handler can start another async call.
          asyncMethodName = "";
          if (GetTimeCompleted != null) {
            NetclockAsyncCompletedEventArgs e = new NetclockAsyncCompletedEventArgs();
            if (ex != null) {
              e._ErrorCode = ex.ErrorCode();
              e._Description = ex.GetDescription();
            }
            GetTimeCompleted(this, e);
          }
        }
      });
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
        obj.Interrupt();
      }
      catch(Asn1Codec.MailException e) {
        throw new IPWorksNetclockException(e);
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
        obj.Reset();
      }
      catch(Asn1Codec.MailException e) {
        throw new IPWorksNetclockException(e);
      }
    }
    #endregion
  }
}
