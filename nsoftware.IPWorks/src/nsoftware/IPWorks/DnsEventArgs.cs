/*
 * Defines the DNS component, the event-argument classes it raises, and its exception type,
 * wrapping an internal DnsClient held in obj. Property getters and setters and the public methods
 * forward to obj and rethrow each MailException as IPWorksDnsException. obj calls back into the
 * public Fire* methods, which copy raw values into an EventArgs object before invoking
 * subscribers. The first method call on an instance built without a runtime key runs the license
 * check once, tracked by rtk_pass. The async methods run the same client calls on a thread-pool
 * task, and only one may be pending at a time.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using Asn1Codec;
using System.Reflection;
using Support;
using System.Threading.Tasks;

#pragma warning disable 1591

namespace nsoftware.IPWorks {
	/// <summary>
	/// Exception surfaced by the DNS component; the internal constructor wraps a MailException from
	/// the client layer so callers see one exception type.
	/// </summary>
	public class IPWorksDnsException : IPWorksException {
		public IPWorksDnsException() : base() { }
		public IPWorksDnsException(string msg) : base(msg) { }
		public IPWorksDnsException(string msg, Exception e) : base(msg, e) {}
		internal IPWorksDnsException(MailException e) : base(e) { }
	}

	public class DnsErrorEventArgs : EventArgs{
		/// <summary>
		/// Set by the firing code from obj.GetCharset(); it is not set when ReportEventError builds
		/// these arguments.
		/// </summary>
		internal string Charset;
		internal int _ErrorCode;
		public int ErrorCode { get { return _ErrorCode; } }
		internal string _Description;
		public string Description { get { return _Description; } }
	}

	public class DnsResponseEventArgs : EventArgs{
		internal string Charset;
		internal int _RequestId;
		public int RequestId { get { return _RequestId; } }
		internal string _Domain;
		public string Domain { get { return _Domain; } }
		internal int _StatusCode;
		public int StatusCode { get { return _StatusCode; } }
		internal string _Description;
		public string Description { get { return _Description; } }
		internal bool _Authoritative;
		public bool Authoritative { get { return _Authoritative; } }
	}

	/// <summary>
	/// Raised during a secure connection so a handler can inspect the server certificate and
	/// decide, through Accept, whether to proceed.
	/// </summary>
	public class DnsSSLServerAuthenticationEventArgs : EventArgs{
		internal string Charset;
		internal string _RemoteAddress;
		public string RemoteAddress { get { return _RemoteAddress; } }
		internal int _RemotePort;
		public int RemotePort { get { return _RemotePort; } }
		internal byte[] _CertEncodedB;
		public byte[] CertEncodedB { get { return _CertEncodedB; } }
		/// <summary>
		/// Derived on each read from the raw bytes, using Charset from the firing component, so it
		/// reflects CertEncodedB rather than a stored string.
		/// </summary>
		public string CertEncoded { get { return TextCodec.Base64Encode(CertEncodedB, Charset); } }
		internal string _CertSubject;
		public string CertSubject { get { return _CertSubject; } }
		internal string _CertIssuer;
		public string CertIssuer { get { return _CertIssuer; } }
		internal string _Status;
		public string Status { get { return _Status; } }
		internal bool _Accept;
		/// <summary>
		/// The only writable member; FireSSLServerAuthentication copies its final value back to the
		/// caller after the handlers return.
		/// </summary>
		public bool Accept {
			get { return _Accept; }
			set{ _Accept = value; }
		}
	}

	public class DnsSSLStatusEventArgs : EventArgs{
		internal string Charset;
		internal string _RemoteAddress;
		public string RemoteAddress { get { return _RemoteAddress; } }
		internal int _RemotePort;
		public int RemotePort { get { return _RemotePort; } }
		internal string _Message;
		public string Message { get { return _Message; } }
	}

  /// <summary>
  /// Passed to the *Completed events of the async methods; ErrorCode and Description stay at their
  /// defaults (0 and null) when the call succeeded.
  /// </summary>
  public class DnsAsyncCompletedEventArgs : EventArgs {
    internal int _ErrorCode;
    public int ErrorCode { get { return _ErrorCode; } }
    internal string _Description;
    public string Description { get { return _Description; } }
  }

	public class Dns : System.ComponentModel.Component, IResponseSslEvents {
		/// <summary>
		/// Client that does the actual work; every property, method and Fire* helper goes through
		/// it.
		/// </summary>
		private DnsClient obj;
    /// <summary>
    /// Created once per instance and handed to DnsClient at construction; SyncRoot later reads or
    /// replaces the client's sync root.
    /// </summary>
    private object syncObj;
		private string rtk;
    /// <summary>
    /// False until a license check has run for this instance; each public method tests it before
    /// touching obj.
    /// </summary>
    private bool rtk_pass;
    private object uiContext;

    /// <summary>
    /// Passes an empty key, so no license check happens here and the first method call performs it
    /// instead.
    /// </summary>
    public Dns() : this("") { }
    /// <summary>
    /// Chains to the key constructor first, so uiContext is stored only after obj exists.
    /// </summary>
    public Dns(object context) : this("") { uiContext = context; }

		/// <summary>
		/// Name of the pending async method, or empty when none is running; used as a single-slot
		/// guard shared by GetFieldValueAsync and QueryAsync.
		/// </summary>
		private string asyncMethodName = "";
		#region "Component unmanaged code and support"
		public Dns(string rtk) {
			try {
        syncObj = new object();
        // A MailException from creating the client or applying defaults is caught below, so
        // construction still completes and the license step still runs.
        obj = new DnsClient(this, syncObj);
				// default values
				obj.SetTransportType(0);
				obj.SetTimeout(60);
			} catch(MailException) {}
			// Only a non-empty key triggers the check here; null or "" defers it to the first
			// method call.
			if (rtk != null && rtk.Length > 0) {
				this.rtk = rtk;
        DoLicenseCheck();
        rtk_pass = true;
      }
		}
    private void MyDispose() {
      obj.Dispose();
    }
		/// <summary>
		/// The finally block ensures the base Component disposal runs even if disposing the client
		/// throws.
		/// </summary>
		protected override void Dispose(bool disposing) {
      try {
        MyDispose();
      } finally {
        base.Dispose( disposing );
      }
		}

    private static bool IsAndroid = false;
    private static Assembly UIAssembly = null;

    /// <summary>
    /// Asks LicenseManager to validate the stored key; on LicenseException the message goes to
    /// ShowTrialDialog and the instance is still marked as passed.
    /// </summary>
    private void DoLicenseCheck() {
      try {
        LicenseManager.CheckLicense(58, typeof(Dns), rtk);
      } catch (LicenseException e) {
        string t = "IPWorks 2020 (Dns)";
        string m = e.Message;
        ShowTrialDialog(m, t);
				rtk_pass = true;
      }
    }

    private void ShowTrialDialog(string error, string title) {
    }

    [DefaultValue("")]
    [Category("DNS")]
    [Description("Runtime license key (derived automatically from the development license).")]
        public string RuntimeLicense {
      get {
        // A key supplied earlier wins; otherwise one is requested from LicenseManager and cached
        // in rtk.
        if (rtk != null && rtk.Length > 0) {
          return rtk;
        }
        try {
          int ccor = 0;
          rtk = LicenseManager.GetRuntimeKey(58, typeof(Dns), ref ccor);
        } catch (Exception) { }
        if (rtk != null) {
          return rtk;
        }
        return "";
      }
      set {
        // Null or empty input leaves the current key unchanged; "-" first sets rtk to "-" and the
        // next line clears it to null, so the getter will fetch a key again.
        if (value != null && value.Length > 0) rtk = value;
        if (value == "-") rtk = null;
      }
    }
    [Description("Information about the component. Click to visit the product web page.")]
    [DefaultValue("IPWorks 2020 - www.component-vendor.example")]
    public string About {
      get {
        return "IPWorks 2020 [Build 8131]";
      }
      set {

      }
    }
		#endregion

    public delegate void OnErrorHandler(object sender, DnsErrorEventArgs e);
    [Description("Information about errors during data delivery.")]
    public event OnErrorHandler OnError;
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireError(int errorCode, string description) {
      if (OnError == null) return;
      DnsErrorEventArgs e = new DnsErrorEventArgs();
      e.Charset = obj.GetCharset();
			e._ErrorCode = errorCode;e._Description = description;
      try {
        OnError.Invoke(this, e);
      } catch (Exception runtimeException) {
        MailException ex = new MailException(runtimeException, -1, "An unhandled error occurred in the Error event handler: " + runtimeException.Message);
        obj.ReportError(ex);
      }
    }
    public delegate void OnResponseHandler(object sender, DnsResponseEventArgs e);
    [Description("Fires after a DNS query.")]
    public event OnResponseHandler OnResponse;
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireResponse(int requestId, string domain, int statusCode, string description, bool authoritative) {
      if (OnResponse == null) return;
      DnsResponseEventArgs e = new DnsResponseEventArgs();
      e.Charset = obj.GetCharset();
			e._RequestId = requestId;e._Domain = domain;e._StatusCode = statusCode;e._Description = description;e._Authoritative = authoritative;
      try {
        OnResponse.Invoke(this, e);
      } catch (Exception runtimeException) {
        MailException ex = new MailException(runtimeException, -1, "An unhandled error occurred in the Response event handler: " + runtimeException.Message);
        // A failing Response handler is reported twice: first to OnError subscribers, then to the
        // client.
        ReportEventError(ex);
        obj.ReportError(ex);
      }
    }
    public delegate void OnSSLServerAuthenticationHandler(object sender, DnsSSLServerAuthenticationEventArgs e);
    [Description("Fires when connecting to the server.")]
    public event OnSSLServerAuthenticationHandler OnSSLServerAuthentication;
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireSSLServerAuthentication(string remoteAddress, int remotePort, byte[] certEncoded, string certSubject, string certIssuer, string status, bool[] accept) {
      if (OnSSLServerAuthentication == null) return;
      DnsSSLServerAuthenticationEventArgs e = new DnsSSLServerAuthenticationEventArgs();
      e.Charset = obj.GetCharset();
			e._RemoteAddress = remoteAddress;e._RemotePort = remotePort;e._CertEncodedB = certEncoded;e._CertSubject = certSubject;e._CertIssuer = certIssuer;e._Status = status;e._Accept = accept[0];
      try {
        OnSSLServerAuthentication.Invoke(this, e);
      } catch (Exception runtimeException) {
        MailException ex = new MailException(runtimeException, -1, "An unhandled error occurred in the SSLServerAuthentication event handler: " + runtimeException.Message);
        ReportEventError(ex);
        obj.ReportError(ex);
      }
      // Runs even when a handler threw, so the client gets whatever Accept held at that point;
      // with no subscribers the early return leaves accept[0] untouched.
      accept[0] = e._Accept;
    }
    public delegate void OnSSLStatusHandler(object sender, DnsSSLStatusEventArgs e);
    [Description("Shows the progress of the secure connection.")]
    public event OnSSLStatusHandler OnSSLStatus;
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireSSLStatus(string remoteAddress, int remotePort, string message) {
      if (OnSSLStatus == null) return;
      DnsSSLStatusEventArgs e = new DnsSSLStatusEventArgs();
      e.Charset = obj.GetCharset();
			e._RemoteAddress = remoteAddress;e._RemotePort = remotePort;e._Message = message;
      try {
        OnSSLStatus.Invoke(this, e);
      } catch (Exception runtimeException) {
        MailException ex = new MailException(runtimeException, -1, "An unhandled error occurred in the SSLStatus event handler: " + runtimeException.Message);
        ReportEventError(ex);
        obj.ReportError(ex);
      }
    }
    /// <summary>
    /// Turns a handler failure into an OnError call with the exception's code and description;
    /// nothing happens when OnError has no subscribers.
    /// </summary>
    private void ReportEventError(MailException ce) {
      if (OnError != null) {
        DnsErrorEventArgs e = new DnsErrorEventArgs();
        e._ErrorCode = ce.ErrorCode();
        e._Description = ce.GetDescription();
        OnError.Invoke(this, e);
      }
    }
    public delegate void OnGetFieldValueCompletedHandler(object sender, DnsAsyncCompletedEventArgs e);
    public event OnGetFieldValueCompletedHandler GetFieldValueCompleted;

    public delegate void OnQueryCompletedHandler(object sender, DnsAsyncCompletedEventArgs e);
    public event OnQueryCompletedHandler QueryCompleted;

    [Description("Gets or sets an object that can be used to synchronize access to this component.")]
    public object SyncRoot {
			// Delegates to the client, so reads and writes use the client's sync object rather
			// than the syncObj field directly.
			get { return obj.GetSyncRoot(); }
			set{ obj.SetSyncRoot(value); }
		}

    #region Properties
    #region DNSPort

    ///<summary>The port to connect to on the DNS Server.</summary>
    [DefaultValue(53)]
    [Category("DNS")]
    [Description("The port to connect to on the DNS Server.")]
    public int DNSPort {
      // Like every property below, forwards to obj and converts MailException into
      // IPWorksDnsException so callers catch a single type.
      get {
        try {
          return obj.GetPort();
        } catch (MailException e) {
          throw new IPWorksDnsException(e);
        }
      }
      set {
        try {
          obj.SetPort(value);
        } catch (MailException e) {
          throw new IPWorksDnsException(e);
        }
      }
    }
    #endregion

    #region DNSServer

    ///<summary>The address of the DNS server.</summary>
    [DefaultValue("")]
    [Category("DNS")]
    [Description("The address of the DNS server.")]
    public string DNSServer {
      get {
        try {
          return obj.GetHost();
        } catch (MailException e) {
          throw new IPWorksDnsException(e);
        }
      }
      set {
        try {
          obj.SetHost(value);
        } catch (MailException e) {
          throw new IPWorksDnsException(e);
        }
      }
    }
    #endregion

    #region Idle

    ///<summary>The current status of the component.</summary>
    [DefaultValue(true)]
    [Category("DNS")]
    [Description("The current status of the component.")]
    public bool Idle {
      get {
        try {
          return obj.IsIdle();
        } catch (MailException e) {
          throw new IPWorksDnsException(e);
        }
      }
    }
    #endregion

    #region LocalHost

    ///<summary>The name of the local host or user-assigned IP interface through which connections are initiated or accepted.</summary>
    [DefaultValue("")]
    [Category("DNS")]
    [Description("The name of the local host or user-assigned IP interface through which connections are initiated or accepted.")]
    public string LocalHost {
      get {
        try {
          return obj.GetLocalHost();
        } catch (MailException e) {
          throw new IPWorksDnsException(e);
        }
      }
      set {
        try {
          obj.SetLocalHost(value);
        } catch (MailException e) {
          throw new IPWorksDnsException(e);
        }
      }
    }
    #endregion

    #region Protocol

    ///<summary>The protocol used for the DNS request.</summary>
    [DefaultValue(DnsProtocols.ptUDP)]
    [Category("DNS")]
    [Description("The protocol used for the DNS request.")]
    public DnsProtocols Protocol {
      get {
        try {
          // The client keeps the protocol as an int; the enum is cast both ways without range
          // checking here.
          return (DnsProtocols)obj.GetTransportType();
        } catch (MailException e) {
          throw new IPWorksDnsException(e);
        }
      }
      set {
        try {
          obj.SetTransportType((int)value);
        } catch (MailException e) {
          throw new IPWorksDnsException(e);
        }
      }
    }
    #endregion

    #region QueryType

    ///<summary>The record type to query.</summary>
    [DefaultValue(DnsQueryTypes.qtAddress)]
    [Category("DNS")]
    [Description("The record type to query.")]
    public DnsQueryTypes QueryType {
      get {
        try {
          return (DnsQueryTypes)obj.GetQueryType();
        } catch (MailException e) {
          throw new IPWorksDnsException(e);
        }
      }
      set {
        try {
          obj.SetQueryType((int)value);
        } catch (MailException e) {
          throw new IPWorksDnsException(e);
        }
      }
    }
    #endregion

    #region Records

    ///<summary>Collection of records in the last response.</summary>
    [Category("DNS")]
    [Description("Collection of records in the last response.")]
    public DNSRecordList Records {
      get {
        try {
          // Builds a new list object on every read, wrapping the client's current record set, so a
          // reference taken before the next query keeps the set that was current when it was read.
          return new DNSRecordList(obj.CurrentRecordSet(), true);
				} catch (MailException e) {
          throw new IPWorksDnsException(e);
        }
      }
    }
    #endregion

    #region RecordSource

    ///<summary>The source of records provided in the Records properties.</summary>
    [DefaultValue(DnsRecordSources.rsAnswerSection)]
    [Category("DNS")]
    [Description("The source of records provided in the Records properties.")]
    public DnsRecordSources RecordSource {
      get {
        try {
          // Selects which part of the response fills Records; stored in the client as an int.
          return (DnsRecordSources)obj.GetRecordSource();
        } catch (MailException e) {
          throw new IPWorksDnsException(e);
        }
      }
      set {
        try {
          obj.SetRecordSource((int)value);
        } catch (MailException e) {
          throw new IPWorksDnsException(e);
        }
      }
    }
    #endregion

    #region Recursive

    ///<summary>Determines whether to ask the DNSServer to recursively query other servers.</summary>
    [DefaultValue(true)]
    [Category("DNS")]
    [Description("Determines whether to ask the DNSServer to recursively query other servers.")]
    public bool Recursive {
      get {
        try {
          return obj.IsRecursionDesired();
        } catch (MailException e) {
          throw new IPWorksDnsException(e);
        }
      }
      set {
        try {
          obj.SetRecursionDesired(value);
        } catch (MailException e) {
          throw new IPWorksDnsException(e);
        }
      }
    }
    #endregion

    #region RequestId

    ///<summary>The ID of the current DNS request.</summary>
    [DefaultValue(1)]
    [Category("DNS")]
    [Description("The ID of the current DNS request.")]
    public int RequestId {
      get {
        try {
          return obj.GetRequestId();
        } catch (MailException e) {
          throw new IPWorksDnsException(e);
        }
      }
      set {
        try {
          obj.SetRequestId(value);
        } catch (MailException e) {
          throw new IPWorksDnsException(e);
        }
      }
    }
    #endregion

    #region Status

    ///<summary>A standard string interpretation of StatusCode .</summary>
    [DefaultValue("")]
    [Category("DNS")]
    [Description("A standard string interpretation of StatusCode .")]
    public string Status {
      get {
        try {
          return obj.GetErrorText();
        } catch (MailException e) {
          throw new IPWorksDnsException(e);
        }
      }
    }
    #endregion

    #region StatusCode

    ///<summary>The success or error code for the DNS query.</summary>
    [DefaultValue(0)]
    [Category("DNS")]
    [Description("The success or error code for the DNS query.")]
    public int StatusCode {
      get {
        try {
          return obj.GetRetryDelay();
        } catch (MailException e) {
          throw new IPWorksDnsException(e);
        }
      }
    }
    #endregion

    #region Timeout

    ///<summary>A timeout for the component.</summary>
    [DefaultValue(60)]
    [Category("DNS")]
    [Description("A timeout for the component.")]
    public int Timeout {
      get {
        try {
          return obj.GetTimeout();
        } catch (MailException e) {
          throw new IPWorksDnsException(e);
        }
      }
      set {
        try {
          obj.SetTimeout(value);
        } catch (MailException e) {
          throw new IPWorksDnsException(e);
        }
      }
    }
    #endregion
    #endregion

		#region Methods


    ///<summary>Return the current value of the configuration property specified in PropertyName.</summary>
    ///<param name="configurationString">The configuration property to query.</param>
    ///<returns>The requested key setting.</returns>
    public string Config(string configurationString) {
      // NodeID, BuildInfo, MajorVersion and LicenseInfo are answered locally and skip the license
      // check; any other name is checked, then passed to the client.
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
        return LicenseManager.GetLicenseInfo(58, typeof(Dns), rtk, "");
      }
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass = true;
      }
      try {
        return obj.Config(configurationString);
      } catch (MailException e) {
        throw new IPWorksDnsException(e);
      }
  }

    ///<summary>Processes events from the internal message queue.</summary>
    public void DoEvents() {
      // Same gate as every method: the license check runs at most once per instance, then rtk_pass
      // stays true.
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass = true;
      }
      try {
        obj.ProcessEvents();
      } catch (MailException e) {
        throw new IPWorksDnsException(e);
      }
  }

    ///<summary>Returns the value of the requested field.</summary>
    ///<param name="recordIndex">Index of the record.</param>
    ///<param name="fieldName">Name of the requested field.</param>
    ///<returns>The requested field value.</returns>
    public string GetFieldValue(int recordIndex, string fieldName) {
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass = true;
      }
      try {
        // recordIndex and fieldName go straight to the client; range and name validation happen
        // there.
        return obj.GetRecordData(recordIndex, fieldName);
      } catch (MailException e) {
        throw new IPWorksDnsException(e);
      }
    }

    ///<summary>Returns the value of the requested field.</summary>
    ///<param name="recordIndex">Index of the record.</param>
    ///<param name="fieldName">Name of the requested field.</param>
    ///<returns>The requested field value.</returns>
    public Task<string> GetFieldValueAsync(int recordIndex, string fieldName) {
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass = true;
      }
      // Throws if either async method is still running, because both share asyncMethodName.
      if (asyncMethodName.Length > 0) {
        throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
      }
      asyncMethodName = "GetFieldValueAsync";

      // Runs the lookup on the thread pool; a MailException is caught so the completed event can
      // report it, and the task then returns null instead of faulting.
      return Task.Run(() => {
        MailException ex = null;
        string ret = null;
        try {
          ret = obj.GetRecordData(recordIndex, fieldName);
        } catch (MailException e) {
          ex = e;
        } finally {
          // Cleared before the completed event fires, so a handler may start another async call.
          asyncMethodName = "";
          if (GetFieldValueCompleted != null) {
            DnsAsyncCompletedEventArgs ee = new DnsAsyncCompletedEventArgs();
            if (ex != null) {
              ee._ErrorCode = ex.ErrorCode();
              ee._Description = ex.GetDescription();
            }
            GetFieldValueCompleted(this, ee);
          }
        }
        return ret;
      });
    }

    ///<summary>Interrupt the current method.</summary>
    public void Interrupt() {
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass = true;
      }
      try {
        // Interrupt works by flushing the client; whether a blocked Query returns early depends on
        // the client.
        obj.Flush();
      } catch (MailException e) {
        throw new IPWorksDnsException(e);
      }
  }

    ///<summary>Submits the specified DNS query. This method will block until a response is received.</summary>
    ///<param name="domain">Domain name to submit.</param>
    public void Query(string domain) {
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass = true;
      }
      try {
        // Blocks until the client's Lookup returns; results are then read through Records, Status
        // and the Response event.
        obj.Lookup(domain);
      } catch (MailException e) {
        throw new IPWorksDnsException(e);
      }
    }

    ///<summary>Submits the specified DNS query. This method will block until a response is received.</summary>
    ///<param name="domain">Domain name to submit.</param>
    public Task QueryAsync(string domain) {
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass = true;
      }
      if (asyncMethodName.Length > 0) {
        throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
      }
      asyncMethodName = "QueryAsync";

      // Unlike Query, errors do not reach the caller as exceptions; they appear only in
      // QueryCompleted's ErrorCode and Description, and the task completes normally.
      return Task.Run(() => {
        MailException ex = null;
        try {
          obj.Lookup(domain);
        } catch (MailException e) {
          ex = e;
        } finally {
          asyncMethodName = "";
          if (QueryCompleted != null) {
            DnsAsyncCompletedEventArgs ee = new DnsAsyncCompletedEventArgs();
            if (ex != null) {
              ee._ErrorCode = ex.ErrorCode();
              ee._Description = ex.GetDescription();
            }
            QueryCompleted(this, ee);
          }
        }
      });
    }

    ///<summary>Resets the state of the component.</summary>
    public void Reset() {
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass = true;
      }
      try {
        // Delegates to the client's Reset.
        obj.Reset();
      } catch (MailException e) {
        throw new IPWorksDnsException(e);
      }
    }

		#endregion

	}
}
