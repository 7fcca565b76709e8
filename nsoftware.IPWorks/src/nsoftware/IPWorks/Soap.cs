using System;
using System.Reflection;
using System.ComponentModel;
using System.Threading.Tasks;
using Asn1Codec;
using Support;
namespace nsoftware.IPWorks {
public class Soap : System.ComponentModel.Component, IHttpDownloadEvents, ISslEvents {
  private Asn1Codec.SoapClient obj;
  private object syncObj;
  private string rtk;
  private bool rtk_pass;
  private object uiContext;
  private static bool IsAndroid;
  private static System.Reflection.Assembly UIAssembly;
  /// <summary>
  /// Both short constructors chain to the string constructor with an empty key. No license check
  /// runs at construction then; it is deferred to the first method call.
  /// </summary>
  public Soap() : this("") {}
  /// <summary>
  /// context is stored only after the full constructor has run.
  /// </summary>
  public Soap(object context) : this("") {
    uiContext = context;
  }
  private string asyncMethodName = "";
  public Soap(string rtk) {
    try {
      // syncObj must exist before SoapClient is created, because the client is handed this same
      // lock object.
      syncObj = new object();
      obj = new SoapClient(this, syncObj);
      // These explicit settings match the DefaultValue attributes on the properties, such as
      // Timeout 60, TransferredDataLimit 0 and the SOAP encoding URI, so designer defaults and
      // runtime state agree.
      obj.SetAcceptTypes("");
      obj.SetSoapAction("");
      obj.SetAuthorization("");
      obj.SetAuthScheme(0);
      obj.SetFollowRedirects(0);
      obj.SetFilePath("");
      obj.SetMethodName("");
      obj.SetMethodUri("");
      obj.SetPassword("");
      obj.SetEncodingStyle("http://schemas.xmlsoap.org/soap/encoding/");
      obj.SetTimeoutCount(60);
      obj.SetTransferredDataLimit(0L);
      obj.SetUrl("");
      obj.SetUsername("");
      // The XPath selection is reset to an empty path, so that XPath reads start from a known
      // state.
      obj.SelectPath("");
    }
    catch(MailException e) {
    }
    // A key is checked at once only when one was supplied. Otherwise rtk_pass stays false and each
    // public method checks on first use.
    if(rtk != null && rtk.Length > 0) {
      this.rtk = rtk;
      DoLicenseCheck();     rtk_pass = true;
    }
  }
  private void MyDispose() {
    obj.Dispose();
  }
  /// <summary>
  /// finally makes sure base.Dispose still runs even if disposing obj throws.
  /// </summary>
  protected override void Dispose(bool disposing) {
    try {
      MyDispose();
    }
    finally {
      base.Dispose(disposing);
    }
  }
	
  private void DoLicenseCheck() {
    try {
      LicenseManager.CheckLicense(55, typeof(Soap), rtk);
    }
    catch(LicenseException ex) {
      string title = "IPWorks 2020 (Soap)";
      string message = ex.Message;
      ShowTrialDialog(message, title);
      rtk_pass = true;
    }
  }
  private void ShowTrialDialog(string error, string title) {
  }

  [DefaultValue("")]
  [Category("SOAP")]
  [Description("Runtime license key (derived automatically from the development license).")]
  public string RuntimeLicense {
    // A key set explicitly is returned as is. Otherwise one is looked up and cached in rtk.
    get {
      if(rtk != null && rtk.Length > 0) {
        return rtk;
      }
      // Any failure of the lookup is swallowed. The getter then returns whatever rtk holds, or an
      // empty string if that is null.
      try {
        int i = 0;
        rtk = LicenseManager.GetRuntimeLicense(55, typeof(Soap), ref i);
      }
      catch(Exception e) {
      }
      if(rtk != null) {
        return rtk;
      }
      return "";
    }
    // A null or empty value leaves the stored key unchanged.
    set {
      if(value != null && value.Length > 0) {
        rtk = value;
      }
      // "-" clears the key. The check above has already stored "-", so this second step must come
      // after it to end with null.
      if(value == "-") {
        rtk = null;
      }
    }
  }
	
  #region "Events"
  [Description("Information about the component. Click to visit the product web page.")]
  [DefaultValue("IPWorks 2020 - www.nsoftware.com")]
  public string About {
    get {
      return "IPWorks 2020 [Build 8131]";
    }
    set {
    }
  }
  #region "OnConnected"

		
  public delegate void OnConnectedHandler(object sender, SoapConnectedEventArgs e);
  [Description("Fired immediately after a connection completes (or fails).")]
  public event OnConnectedHandler OnConnected;
  [EditorBrowsable(EditorBrowsableState.Never)]

  public void FireConnected(int statusCode, string description) {
    if(OnConnected != null) {
      // Charset is read from obj on every firing, so it reflects the connection's current setting
      // rather than a value cached at construction.
      SoapConnectedEventArgs e = new SoapConnectedEventArgs();e.Charset = obj.GetCharset();e._StatusCode = statusCode;e._Description = description;
      try {
        OnConnected(this, e);
      }
      catch(Exception _e) {
        // A handler exception is never let out into the transfer code. It is wrapped with code -1,
        // surfaced through OnError, and then stored on obj via SetEventError.
        MailException error = new MailException(_e, -1, "An unhandled error occurred in the Connected event handler: " + _e.Message) ; ReportEventError(error) ; obj.SetEventError(error);
      }
    }
  }
  #endregion
  
  #region "OnConnectionStatus"

		
  public delegate void OnConnectionStatusHandler(object sender, SoapConnectionStatusEventArgs e);
  [Description("Fired to indicate changes in connection state.")]
  public event OnConnectionStatusHandler OnConnectionStatus;
  [EditorBrowsable(EditorBrowsableState.Never)]

  public void FireConnectionStatus(string connectionEvent, int statusCode, string description) {
    if(OnConnectionStatus != null) {
      SoapConnectionStatusEventArgs e = new SoapConnectionStatusEventArgs();e.Charset = obj.GetCharset();e._ConnectionEvent = connectionEvent;e._StatusCode = statusCode;e._Description = description;
      try {
        OnConnectionStatus(this, e);
      }
      catch(Exception _e) {
        MailException error = new MailException(_e, -1, "An unhandled error occurred in the ConnectionStatus event handler: " + _e.Message) ; ReportEventError(error) ; obj.SetEventError(error);
      }
    }
  }
  #endregion
  
  #region "OnDisconnected"

		
  public delegate void OnDisconnectedHandler(object sender, SoapDisconnectedEventArgs e);
  [Description("Fired when a connection is closed.")]
  public event OnDisconnectedHandler OnDisconnected;
  [EditorBrowsable(EditorBrowsableState.Never)]

  public void FireDisconnected(int statusCode, string description) {
    if(OnDisconnected != null) {
      SoapDisconnectedEventArgs e = new SoapDisconnectedEventArgs();e.Charset = obj.GetCharset();e._StatusCode = statusCode;e._Description = description;
      try {
        OnDisconnected(this, e);
      }
      catch(Exception _e) {
        MailException error = new MailException(_e, -1, "An unhandled error occurred in the Disconnected event handler: " + _e.Message) ; ReportEventError(error) ; obj.SetEventError(error);
      }
    }
  }
  #endregion
  
  #region "OnEndTransfer"

		
  public delegate void OnEndTransferHandler(object sender, SoapEndTransferEventArgs e);
  [Description("Fired when a document finishes transferring.")]
  public event OnEndTransferHandler OnEndTransfer;
  [EditorBrowsable(EditorBrowsableState.Never)]

  public void FireEndTransfer(int direction) {
    if(OnEndTransfer != null) {
      SoapEndTransferEventArgs e = new SoapEndTransferEventArgs();e.Charset = obj.GetCharset();e._Direction = direction;
      try {
        OnEndTransfer(this, e);
      }
      catch(Exception _e) {
        MailException error = new MailException(_e, -1, "An unhandled error occurred in the EndTransfer event handler: " + _e.Message) ; ReportEventError(error) ; obj.SetEventError(error);
      }
    }
  }
  #endregion
  
  #region "OnError"

		
  public delegate void OnErrorHandler(object sender, SoapErrorEventArgs e);
  [Description("Information about errors during data delivery.")]
  public event OnErrorHandler OnError;
  [EditorBrowsable(EditorBrowsableState.Never)]

  public void FireError(int errorCode, string description) {
    if(OnError != null) {
      SoapErrorEventArgs e = new SoapErrorEventArgs();e.Charset = obj.GetCharset();e._ErrorCode = errorCode;e._Description = description;
      try {
        OnError(this, e);
      }
      catch(Exception _e) {
        // Unlike the other Fire methods, this one does not call ReportEventError. That method
        // raises OnError again, so a throwing Error handler would recurse. The error is only
        // recorded on obj.
        MailException error = new MailException(_e, -1, "An unhandled error occurred in the Error event handler: " + _e.Message) ; obj.SetEventError(error);
      }
    }
  }
  #endregion
  
  #region "OnHeader"

		
  public delegate void OnHeaderHandler(object sender, SoapHeaderEventArgs e);
  [Description("Fired every time a header line comes in.")]
  public event OnHeaderHandler OnHeader;
  [EditorBrowsable(EditorBrowsableState.Never)]

  public void FireHeader(string field, string value) {
    if(OnHeader != null) {
      SoapHeaderEventArgs e = new SoapHeaderEventArgs();e.Charset = obj.GetCharset();e._Field = field;e._Value = value;
      try {
        OnHeader(this, e);
      }
      catch(Exception _e) {
        MailException error = new MailException(_e, -1, "An unhandled error occurred in the Header event handler: " + _e.Message) ; ReportEventError(error) ; obj.SetEventError(error);
      }
    }
  }
  #endregion
  
  #region "OnLog"

		
  public delegate void OnLogHandler(object sender, SoapLogEventArgs e);
  [Description("Fires once for each log message.")]
  public event OnLogHandler OnLog;
  [EditorBrowsable(EditorBrowsableState.Never)]

  public void FireLog(int logLevel, string message, string logType) {
    if(OnLog != null) {
      SoapLogEventArgs e = new SoapLogEventArgs();e.Charset = obj.GetCharset();e._LogLevel = logLevel;e._Message = message;e._LogType = logType;
      try {
        OnLog(this, e);
      }
      catch(Exception _e) {
        MailException error = new MailException(_e, -1, "An unhandled error occurred in the Log event handler: " + _e.Message) ; ReportEventError(error) ; obj.SetEventError(error);
      }
    }
  }
  #endregion
  
  #region "OnRedirect"

		
  public delegate void OnRedirectHandler(object sender, SoapRedirectEventArgs e);
  [Description("Fired when a redirection is received from the server.")]
  public event OnRedirectHandler OnRedirect;
  [EditorBrowsable(EditorBrowsableState.Never)]

  public void FireRedirect(string location, bool[] accept) {
    if(OnRedirect != null) {
      // accept is a one-element array used as an in/out parameter. The caller's current decision
      // goes in, and the handler may change it.
      SoapRedirectEventArgs e = new SoapRedirectEventArgs();e.Charset = obj.GetCharset();e._Location = location;e._Accept = accept[0];
      try {
        OnRedirect(this, e);
      }
      catch(Exception _e) {
        MailException error = new MailException(_e, -1, "An unhandled error occurred in the Redirect event handler: " + _e.Message) ; ReportEventError(error) ; obj.SetEventError(error);
      }
      // This is copied back even when the handler threw, so any change made before the throw still
      // takes effect.
      accept[0] = e._Accept;
    }
  }
  #endregion
  
  #region "OnSetCookie"

		
  public delegate void OnSetCookieHandler(object sender, SoapSetCookieEventArgs e);
  [Description("Fired for every cookie set by the server.")]
  public event OnSetCookieHandler OnSetCookie;
  [EditorBrowsable(EditorBrowsableState.Never)]

  public void FireSetCookie(string name, string value, string expires, string domain, string path, bool secure) {
    if(OnSetCookie != null) {
      SoapSetCookieEventArgs e = new SoapSetCookieEventArgs();e.Charset = obj.GetCharset();e._Name = name;e._Value = value;e._Expires = expires;e._Domain = domain;e._Path = path;e._Secure = secure;
      try {
        OnSetCookie(this, e);
      }
      catch(Exception _e) {
        MailException error = new MailException(_e, -1, "An unhandled error occurred in the SetCookie event handler: " + _e.Message) ; ReportEventError(error) ; obj.SetEventError(error);
      }
    }
  }
  #endregion
  
  #region "OnSSLServerAuthentication"

		
  public delegate void OnSSLServerAuthenticationHandler(object sender, SoapSSLServerAuthenticationEventArgs e);
  [Description("Fired after the server presents its certificate to the client.")]
  public event OnSSLServerAuthenticationHandler OnSSLServerAuthentication;
  [EditorBrowsable(EditorBrowsableState.Never)]

  public void FireSSLServerAuthentication(byte[] certEncoded, string certSubject, string certIssuer, string status, bool[] accept) {
    if(OnSSLServerAuthentication != null) {
      // Same in/out rule as Redirect: accept[0] carries the caller's current verdict on the
      // certificate into the handler.
      SoapSSLServerAuthenticationEventArgs e = new SoapSSLServerAuthenticationEventArgs();e.Charset = obj.GetCharset();e._CertEncodedB = certEncoded;e._CertSubject = certSubject;e._CertIssuer = certIssuer;e._Status = status;e._Accept = accept[0];
      try {
        OnSSLServerAuthentication(this, e);
      }
      catch(Exception _e) {
        MailException error = new MailException(_e, -1, "An unhandled error occurred in the SSLServerAuthentication event handler: " + _e.Message) ; ReportEventError(error) ; obj.SetEventError(error);
      }
      // This is written back after the handler runs, including when it threw. Whatever e.Accept
      // holds at that point decides whether the certificate is taken.
      accept[0] = e._Accept;
    }
  }
  #endregion
  
  #region "OnSSLStatus"

		
  public delegate void OnSSLStatusHandler(object sender, SoapSSLStatusEventArgs e);
  [Description("Shows the progress of the secure connection.")]
  public event OnSSLStatusHandler OnSSLStatus;
  [EditorBrowsable(EditorBrowsableState.Never)]

  public void FireSSLStatus(string message) {
    if(OnSSLStatus != null) {
      SoapSSLStatusEventArgs e = new SoapSSLStatusEventArgs();e.Charset = obj.GetCharset();e._Message = message;
      try {
        OnSSLStatus(this, e);
      }
      catch(Exception _e) {
        MailException error = new MailException(_e, -1, "An unhandled error occurred in the SSLStatus event handler: " + _e.Message) ; ReportEventError(error) ; obj.SetEventError(error);
      }
    }
  }
  #endregion
  
  #region "OnStartTransfer"

		
  public delegate void OnStartTransferHandler(object sender, SoapStartTransferEventArgs e);
  [Description("Fired when a document starts transferring (after the headers).")]
  public event OnStartTransferHandler OnStartTransfer;
  [EditorBrowsable(EditorBrowsableState.Never)]

  public void FireStartTransfer(int direction) {
    if(OnStartTransfer != null) {
      SoapStartTransferEventArgs e = new SoapStartTransferEventArgs();e.Charset = obj.GetCharset();e._Direction = direction;
      try {
        OnStartTransfer(this, e);
      }
      catch(Exception _e) {
        MailException error = new MailException(_e, -1, "An unhandled error occurred in the StartTransfer event handler: " + _e.Message) ; ReportEventError(error) ; obj.SetEventError(error);
      }
    }
  }
  #endregion
  
  #region "OnStatus"

		
  public delegate void OnStatusHandler(object sender, SoapStatusEventArgs e);
  [Description("Fired when the HTTP status line is received from the server.")]
  public event OnStatusHandler OnStatus;
  [EditorBrowsable(EditorBrowsableState.Never)]

  public void FireStatus(string HTTPVersion, int statusCode, string description) {
    if(OnStatus != null) {
      SoapStatusEventArgs e = new SoapStatusEventArgs();e.Charset = obj.GetCharset();e._HTTPVersion = HTTPVersion;e._StatusCode = statusCode;e._Description = description;
      try {
        OnStatus(this, e);
      }
      catch(Exception _e) {
        MailException error = new MailException(_e, -1, "An unhandled error occurred in the Status event handler: " + _e.Message) ; ReportEventError(error) ; obj.SetEventError(error);
      }
    }
  }
  #endregion
  
  #region "OnTransfer"

		
  public delegate void OnTransferHandler(object sender, SoapTransferEventArgs e);
  [Description("Fired while the response transfers.")]
  public event OnTransferHandler OnTransfer;
  [EditorBrowsable(EditorBrowsableState.Never)]

  public void FireTransfer(int direction, long bytesTransferred, int percentDone) {
    if(OnTransfer != null) {
      SoapTransferEventArgs e = new SoapTransferEventArgs();e.Charset = obj.GetCharset();e._Direction = direction;e._BytesTransferred = bytesTransferred;e._PercentDone = percentDone;
      try {
        OnTransfer(this, e);
      }
      catch(Exception _e) {
        MailException error = new MailException(_e, -1, "An unhandled error occurred in the Transfer event handler: " + _e.Message) ; ReportEventError(error) ; obj.SetEventError(error);
      }
    }
  }
  #endregion
	
  /// <summary>
  /// This raises OnError for an exception thrown by another event handler. It has no try block of
  /// its own, so an exception from the Error handler here propagates out of the calling catch
  /// block. Charset is not set on these args.
  /// </summary>
  private void ReportEventError(MailException ce) {
    if(OnError != null) {
	  SoapErrorEventArgs e = new SoapErrorEventArgs();
	  e._ErrorCode = ce.ErrorCode();
	  e._Description = ce.GetDescription();
	  OnError(this, e);
    }
  }

  #endregion
  
  #region "Async Events"

		
  public delegate void OnAddNamespaceCompletedHandler(object sender, SoapAsyncCompletedEventArgs e);
  public event OnAddNamespaceCompletedHandler AddNamespaceCompleted;
  
  public delegate void OnAddParamCompletedHandler(object sender, SoapAsyncCompletedEventArgs e);
  public event OnAddParamCompletedHandler AddParamCompleted;
  
  public delegate void OnAttrCompletedHandler(object sender, SoapAsyncCompletedEventArgs e);
  public event OnAttrCompletedHandler AttrCompleted;
  
  public delegate void OnBuildPacketCompletedHandler(object sender, SoapAsyncCompletedEventArgs e);
  public event OnBuildPacketCompletedHandler BuildPacketCompleted;
  
  public delegate void OnEvalPacketCompletedHandler(object sender, SoapAsyncCompletedEventArgs e);
  public event OnEvalPacketCompletedHandler EvalPacketCompleted;
  
  public delegate void OnHasXPathCompletedHandler(object sender, SoapAsyncCompletedEventArgs e);
  public event OnHasXPathCompletedHandler HasXPathCompleted;
  
  public delegate void OnSendPacketCompletedHandler(object sender, SoapAsyncCompletedEventArgs e);
  public event OnSendPacketCompletedHandler SendPacketCompleted;
  
  public delegate void OnSendRequestCompletedHandler(object sender, SoapAsyncCompletedEventArgs e);
  public event OnSendRequestCompletedHandler SendRequestCompleted;
  
  public delegate void OnTryXPathCompletedHandler(object sender, SoapAsyncCompletedEventArgs e);
  public event OnTryXPathCompletedHandler TryXPathCompleted;
  
  public delegate void OnValueCompletedHandler(object sender, SoapAsyncCompletedEventArgs e);
  public event OnValueCompletedHandler ValueCompleted;
  #endregion
	
  #region "Properties"
  [Description("Gets or sets an object that can be used to synchronize access to this component.")]
  public object SyncRoot {
    get{
      return obj.GetSyncRoot();
    }
    set{
      obj.SetSyncRoot( value);
    }
  }
  [Category("SOAP")]
  [Description("A list of acceptable MIME types for the request.")]
  [DefaultValue("")]
  public string Accept {
    get {
      try {
        return obj.GetAcceptTypes();
      }
      catch(MailException _e) {
        throw new IPWorksSoapException(_e);
      }
    }
    set {
      try {
        obj.SetAcceptTypes( value);
      }
      catch(MailException _e) {
        throw new IPWorksSoapException(_e);
      }
    }
  }

  [Category("SOAP")]
  [Description("The value of the SOAP-Action header.")]
  [DefaultValue("")]
  public string ActionURI {
    get {
      try {
        return obj.GetSoapAction();
      }
      catch(MailException _e) {
        throw new IPWorksSoapException(_e);
      }
    }
    set {
      try {
        obj.SetSoapAction( value);
      }
      catch(MailException _e) {
        throw new IPWorksSoapException(_e);
      }
    }
  }

  [Category("SOAP")]
  [Description("The Authorization string to be sent to the server.")]
  [DefaultValue("")]
  public string Authorization {
    get {
      try {
        return obj.GetAuthorization();
      }
      catch(MailException _e) {
        throw new IPWorksSoapException(_e);
      }
    }
    set {
      try {
        obj.SetAuthorization( value);
      }
      catch(MailException _e) {
        throw new IPWorksSoapException(_e);
      }
    }
  }

  [Category("SOAP")]
  [Description("The authentication scheme to use when server authorization is required.")]
  [DefaultValue(SoapAuthSchemes.authBasic)]
  public SoapAuthSchemes AuthScheme {
    get {
      try {
        return (SoapAuthSchemes)obj.GetAuthScheme();
      }
      catch(MailException _e) {
        throw new IPWorksSoapException(_e);
      }
    }
    set {
      try {
        obj.SetAuthScheme((int)value);
      }
      catch(MailException _e) {
        throw new IPWorksSoapException(_e);
      }
    }
  }

  [Category("SOAP")]
  [Description("Shows whether the component is connected.")]
  [DefaultValue(false)]
  public bool Connected {
    get {
      try {
        return obj.IsConnected2();
      }
      catch(MailException _e) {
        throw new IPWorksSoapException(_e);
      }
    }
    // Writing this property opens or closes the connection through obj. It is not only a stored
    // flag.
    set {
      try {
        obj.ConnectInternal( value);
      }
      catch(MailException _e) {
        throw new IPWorksSoapException(_e);
      }
    }
  }

  [Category("SOAP")]
  [Description("Content type for SOAP request data.")]
  [DefaultValue("text/xml")]
  public string ContentType {
    get {
      try {
        return obj.GetContentType();
      }
      catch(MailException _e) {
        throw new IPWorksSoapException(_e);
      }
    }
    set {
      try {
        obj.SetContentType( value);
      }
      catch(MailException _e) {
        throw new IPWorksSoapException(_e);
      }
    }
  }

  [Category("SOAP")]
  [Description("Collection of cookies.")]
  public HTTPCookieList Cookies {
    get {
      try {
        // A new wrapper is created on each get, so callers should hold the returned list rather
        // than reread the property inside a loop.
        return new HTTPCookieList(obj.GetCookies(), false);
      }
      catch(MailException _e) {
        throw new IPWorksSoapException(_e);
      }
    }
  }

  [Category("SOAP")]
  [Description("Actor of any faults returned by the SOAP server.")]
  [DefaultValue("")]
  public string FaultActor {
    get {
      try {
        return obj.GetFaultActor();
      }
      catch(MailException _e) {
        throw new IPWorksSoapException(_e);
      }
    }
  }

  [Category("SOAP")]
  [Description("Code of any faults returned by the SOAP server.")]
  [DefaultValue("")]
  public string FaultCode {
    get {
      try {
        return obj.GetFaultCode();
      }
      catch(MailException _e) {
        throw new IPWorksSoapException(_e);
      }
    }
  }

  [Category("SOAP")]
  [Description("Textual description of any faults returned by the SOAP server.")]
  [DefaultValue("")]
  public string FaultString {
    get {
      try {
        return obj.GetFaultString();
      }
      catch(MailException _e) {
        throw new IPWorksSoapException(_e);
      }
    }
  }

  [Category("SOAP")]
  [Description("A set of properties related to firewall access.")]
  public Firewall Firewall {
    get {
      try {
        FirewallSettings o = obj.GetFirewallSettings();
        return o != null ? new Firewall(o) : null;
      }
      catch(MailException _e) {
        throw new IPWorksSoapException(_e);
      }
    }
    set {
      try {
        // A null value is passed through as null and is not wrapped, so clearing the setting is
        // allowed.
        obj.SetFirewallSettings( value != null ? value.Unwrap() : null);
      }
      catch(MailException _e) {
        throw new IPWorksSoapException(_e);
      }
    }
  }

  [EditorBrowsable(EditorBrowsableState.Never)]
  private bool ShouldSerializeFirewall() {
	// This follows the designer's ShouldSerialize convention: Firewall is emitted only when obj
	// returns settings.
	return this.Firewall != null;
  }
  [Category("SOAP")]
  [Description("Determines what happens when the server issues a redirect.")]
  [DefaultValue(SoapFollowRedirects.frNever)]
  public SoapFollowRedirects FollowRedirects {
    get {
      try {
        return (SoapFollowRedirects)obj.GetFollowRedirects();
      }
      catch(MailException _e) {
        throw new IPWorksSoapException(_e);
      }
    }
    set {
      try {
        obj.SetFollowRedirects((int)value);
      }
      catch(MailException _e) {
        throw new IPWorksSoapException(_e);
      }
    }
  }

  [Category("SOAP")]
  [Description("The current status of the component.")]
  [DefaultValue(true)]
  public bool Idle {
    get {
      try {
        return obj.IsIdle();
      }
      catch(MailException _e) {
        throw new IPWorksSoapException(_e);
      }
    }
  }

  [Category("SOAP")]
  [Description("A date determining the maximum age of the desired document.")]
  [DefaultValue("")]
  public string IfModifiedSince {
    get {
      try {
        return obj.GetIfModifiedSince();
      }
      catch(MailException _e) {
        throw new IPWorksSoapException(_e);
      }
    }
    set {
      try {
        obj.SetIfModifiedSince( value);
      }
      catch(MailException _e) {
        throw new IPWorksSoapException(_e);
      }
    }
  }

  [Category("SOAP")]
  [Description("The path to a local file for downloading.  If the file exists, it is overwritten.")]
  [DefaultValue("")]
  public string LocalFile {
    get {
      try {
        return obj.GetFilePath();
      }
      catch(MailException _e) {
        throw new IPWorksSoapException(_e);
      }
    }
    set {
      try {
        obj.SetFilePath( value);
      }
      catch(MailException _e) {
        throw new IPWorksSoapException(_e);
      }
    }
  }

  [Category("SOAP")]
  [Description("The name of the local host or user-assigned IP interface through which connections are initiated or accepted.")]
  [DefaultValue("")]
  public string LocalHost {
    get {
      try {
        return obj.GetLocalHost();
      }
      catch(MailException _e) {
        throw new IPWorksSoapException(_e);
      }
    }
    set {
      try {
        obj.SetLocalHost( value);
      }
      catch(MailException _e) {
        throw new IPWorksSoapException(_e);
      }
    }
  }

  [Category("SOAP")]
  [Description("The remote Method .")]
  [DefaultValue("")]
  public string Method {
    get {
      try {
        return obj.GetMethodName();
      }
      catch(MailException _e) {
        throw new IPWorksSoapException(_e);
      }
    }
    set {
      try {
        obj.SetMethodName( value);
      }
      catch(MailException _e) {
        throw new IPWorksSoapException(_e);
      }
    }
  }

  [Category("SOAP")]
  [Description("The URI corresponding to the SOAP Method .")]
  [DefaultValue("")]
  public string MethodURI {
    get {
      try {
        return obj.GetMethodUri();
      }
      catch(MailException _e) {
        throw new IPWorksSoapException(_e);
      }
    }
    set {
      try {
        obj.SetMethodUri( value);
      }
      catch(MailException _e) {
        throw new IPWorksSoapException(_e);
      }
    }
  }

  [Category("SOAP")]
  [Description("A collection of namespaces in the current stack.")]
  public XMLNamespaceList Namespaces {
    get {
      try {
        return new XMLNamespaceList(obj.GetNamespaces(), false);
      }
      catch(MailException _e) {
        throw new IPWorksSoapException(_e);
      }
    }
  }

  [Category("SOAP")]
  [Description("Other headers as determined by the user (optional).")]
  [DefaultValue("")]
  public string OtherHeaders {
    get {
      try {
        return obj.GetOtherHeaders();
      }
      catch(MailException _e) {
        throw new IPWorksSoapException(_e);
      }
    }
    set {
      try {
        obj.SetOtherHeaders( value);
      }
      catch(MailException _e) {
        throw new IPWorksSoapException(_e);
      }
    }
  }

  [Category("SOAP")]
  [Description("A collection of parameters for the SOAP Method .")]
  public SOAPParamList Params {
    get {
      try {
        return new SOAPParamList(obj.GetParameters(), false);
      }
      catch(MailException _e) {
        throw new IPWorksSoapException(_e);
      }
    }
  }

  [Category("SOAP")]
  [Description("Collection of headers returned from the last request.")]
  public HeaderList ParsedHeaders {
    get {
      try {
        // The headers reflect the last request only and are rebuilt from obj each time the
        // property is read.
        return new HeaderList(obj.GetResponseHeaders(), true);
      }
      catch(MailException _e) {
        throw new IPWorksSoapException(_e);
      }
    }
  }

  [Category("SOAP")]
  [Description("A password if authentication is to be used.")]
  [DefaultValue("")]
  public string Password {
    get {
      try {
        return obj.GetPassword();
      }
      catch(MailException _e) {
        throw new IPWorksSoapException(_e);
      }
    }
    set {
      try {
        obj.SetPassword( value);
      }
      catch(MailException _e) {
        throw new IPWorksSoapException(_e);
      }
    }
  }

  [Category("SOAP")]
  [Description("A browser/server specific header line (optional).")]
  [DefaultValue("")]
  public string Pragma {
    get {
      try {
        return obj.GetPragma();
      }
      catch(MailException _e) {
        throw new IPWorksSoapException(_e);
      }
    }
    set {
      try {
        obj.SetPragma( value);
      }
      catch(MailException _e) {
        throw new IPWorksSoapException(_e);
      }
    }
  }

  [Category("SOAP")]
  [Description("A set of properties related to proxy access.")]
  public Proxy Proxy {
    get {
      try {
        ProxyConfiguration o = obj.GetProxySettings();
        return o != null ? new Proxy(o) : null;
      }
      catch(MailException _e) {
        throw new IPWorksSoapException(_e);
      }
    }
    set {
      try {
        // A null Proxy clears the settings on obj.
        obj.SetProxySettings( value != null ? value.Unwrap() : null);
      }
      catch(MailException _e) {
        throw new IPWorksSoapException(_e);
      }
    }
  }

  [EditorBrowsable(EditorBrowsableState.Never)]
  private bool ShouldSerializeProxy() {
	// Proxy is serialized only when obj returns settings. A null proxy is left out of generated
	// code.
	return this.Proxy != null;
  }
  [Category("SOAP")]
  [Description("Referer URL/document (optional).")]
  [DefaultValue("")]
  public string Referer {
    get {
      try {
        return obj.GetReferer();
      }
      catch(MailException _e) {
        throw new IPWorksSoapException(_e);
      }
    }
    set {
      try {
        obj.SetReferer( value);
      }
      catch(MailException _e) {
        throw new IPWorksSoapException(_e);
      }
    }
  }

  [Category("SOAP")]
  [Description("Value returned by the SOAP Method .")]
  [DefaultValue("")]
  public string ReturnValue {
    // This is the value of the first parameter in the parsed response. It is empty until a
    // response has been evaluated.
    get {
      try {
        return obj.GetFirstParameterValue();
      }
      catch(MailException _e) {
        throw new IPWorksSoapException(_e);
      }
    }
  }

  [Category("SOAP")]
  [Description("The type of SOAP Encoding used for SOAP requests.")]
  [DefaultValue("http://schemas.xmlsoap.org/soap/encoding/")]
  public string SOAPEncoding {
    get {
      try {
        return obj.GetEncodingStyle();
      }
      catch(MailException _e) {
        throw new IPWorksSoapException(_e);
      }
    }
    set {
      try {
        obj.SetEncodingStyle( value);
      }
      catch(MailException _e) {
        throw new IPWorksSoapException(_e);
      }
    }
  }

  [Category("SOAP")]
  [Description("Contents of the optional SOAP header sent to the server.")]
  [DefaultValue("")]
  public string SOAPHeader {
    get {
      try {
        return obj.GetHeaderXml();
      }
      catch(MailException _e) {
        throw new IPWorksSoapException(_e);
      }
    }
    set {
      try {
        obj.SetHeaderXml( value);
      }
      catch(MailException _e) {
        throw new IPWorksSoapException(_e);
      }
    }
  }

  [Category("SOAP")]
  [Description("Full contents of the SOAP packet.")]
  [DefaultValue("")]
  public string SOAPPacket {
    get {
      try {
        return obj.GetResponseXml();
      }
      catch(MailException _e) {
        throw new IPWorksSoapException(_e);
      }
    }
    // This setter stores a raw request, while the getter returns the last response XML. A value
    // written here is not what a later read returns.
    set {
      try {
        obj.SetRawRequest( value);
      }
      catch(MailException _e) {
        throw new IPWorksSoapException(_e);
      }
    }
  }

  [Category("SOAP")]
  [Description("Instructs the component to unconditionally accept the server certificate that matches the supplied certificate.")]
  public Certificate SSLAcceptServerCert {
    get {
      try {
        Certificate2 o = obj.GetSslCertificate();
        return o != null ? new Certificate(o) : null;
      }
      catch(MailException _e) {
        throw new IPWorksSoapException(_e);
      }
    }
    set {
      try {
        // Assigning null removes the pinned certificate instead of unwrapping it.
        obj.SetSslCertificate( value != null ? value.Unwrap() : null);
      }
      catch(MailException _e) {
        throw new IPWorksSoapException(_e);
      }
    }
  }

  [EditorBrowsable(EditorBrowsableState.Never)]
  private bool ShouldSerializeSSLAcceptServerCert() {
	// The certificate is serialized only when one has been set.
	return SSLAcceptServerCert != null;
  }
  [Category("SOAP")]
  [Description("The certificate to be used during SSL negotiation.")]
  public Certificate SSLCert {
    get {
      try {
        Certificate2 o = obj.GetState();
        return o != null ? new Certificate(o) : null;
      }
      catch(MailException _e) {
        throw new IPWorksSoapException(_e);
      }
    }
    set {
      try {
        obj.SetState( value != null ? value.Unwrap() : null);
      }
      catch(MailException _e) {
        throw new IPWorksSoapException(_e);
      }
    }
  }

  [EditorBrowsable(EditorBrowsableState.Never)]
  private bool ShouldSerializeSSLCert() {
	return SSLCert != null;
  }
  [Category("SOAP")]
  [Description("The server certificate for the last established connection.")]
  public Certificate SSLServerCert {
    get {
      try {
        Certificate2 o = obj.GetServerCertificate();
        return o != null ? new Certificate(o) : null;
      }
      catch(MailException _e) {
        throw new IPWorksSoapException(_e);
      }
    }
  }

  [EditorBrowsable(EditorBrowsableState.Never)]
  private bool ShouldSerializeSSLServerCert() {
	// The server certificate is runtime-only and read-only, so it is never written into designer
	// code.
	return false;
  }
  [Category("SOAP")]
  [Description("The first line of the last server response.")]
  [DefaultValue("")]
  public string StatusLine {
    get {
      try {
        return obj.GetStatusLine();
      }
      catch(MailException _e) {
        throw new IPWorksSoapException(_e);
      }
    }
  }

  [Category("SOAP")]
  [Description("A timeout for the component.")]
  [DefaultValue(60)]
  public int Timeout {
    get {
      try {
        return obj.GetTimeoutCount();
      }
      catch(MailException _e) {
        throw new IPWorksSoapException(_e);
      }
    }
    set {
      // Default 60, as set in the constructor.
      try {
        obj.SetTimeoutCount( value);
      }
      catch(MailException _e) {
        throw new IPWorksSoapException(_e);
      }
    }
  }

  [Category("SOAP")]
  [Description("The contents of the last response from the server.")]
  public byte[] TransferredDataB {
    get {
      try {
        return obj.GetTransferredData();
      }
      catch(MailException _e) {
        throw new IPWorksSoapException(_e);
      }
    }
  }

  [Description("The contents of the last response from the server.")]
  [Category("SOAP")]
  [DefaultValue("")]
  public string TransferredData {
    get {
      try {
        // This decodes the same bytes as TransferredDataB using the charset of the current
        // connection. Binary content should be read through TransferredDataB to avoid lossy
        // decoding.
        return TextCodec.GetString( obj.GetTransferredData(), obj.GetCharset());
      }
      catch(MailException _e) {
        throw new IPWorksSoapException(_e);
      }
    }
  }

  [Category("SOAP")]
  [Description("The maximum of data to be transferred.")]
  [DefaultValue(0L)]
  public long TransferredDataLimit {
    get {
      try {
        return obj.GetTransferredDataLimit();
      }
      catch(MailException _e) {
        throw new IPWorksSoapException(_e);
      }
    }
    set {
      try {
        // Default 0, as set in the constructor.
        obj.SetTransferredDataLimit( value);
      }
      catch(MailException _e) {
        throw new IPWorksSoapException(_e);
      }
    }
  }

  [Category("SOAP")]
  [Description("The full set of headers as received from the server.")]
  [DefaultValue("")]
  public string TransferredHeaders {
    get {
      try {
        return obj.GetTransferredHeaders();
      }
      catch(MailException _e) {
        throw new IPWorksSoapException(_e);
      }
    }
  }

  [Category("SOAP")]
  [Description("The URL to fetch.")]
  [DefaultValue("")]
  public string URL {
    get {
      try {
        return obj.GetRequestUrl();
      }
      catch(MailException _e) {
        throw new IPWorksSoapException(_e);
      }
    }
    set {
      try {
        obj.SetUrl( value);
      }
      catch(MailException _e) {
        throw new IPWorksSoapException(_e);
      }
    }
  }

  [Category("SOAP")]
  [Description("A user name if authentication is to be used.")]
  [DefaultValue("")]
  public string User {
    get {
      try {
        return obj.GetUsername();
      }
      catch(MailException _e) {
        throw new IPWorksSoapException(_e);
      }
    }
    set {
      try {
        obj.SetUsername( value);
      }
      catch(MailException _e) {
        throw new IPWorksSoapException(_e);
      }
    }
  }

  [Category("SOAP")]
  [Description("Format of data returned or set.")]
  [DefaultValue(SoapValueFormats.vfXML)]
  public SoapValueFormats ValueFormat {
    get {
      try {
        return (SoapValueFormats)obj.GetParameterEncoding();
      }
      catch(MailException _e) {
        throw new IPWorksSoapException(_e);
      }
    }
    set {
      try {
        obj.SetParameterEncoding((int)value);
      }
      catch(MailException _e) {
        throw new IPWorksSoapException(_e);
      }
    }
  }

  [Category("SOAP")]
  [Description("A collection of attributes of the current element.")]
  public XMLAttributeList XAttributes {
    get {
      try {
        return new XMLAttributeList(obj.GetChildNodes(), true);
      }
      catch(MailException _e) {
        throw new IPWorksSoapException(_e);
      }
    }
  }

  [Category("SOAP")]
  [Description("Collection of child elements of the current element.")]
  public XMLElementList XChildren {
    get {
      try {
        // A fresh wrapper is built on each read, and it follows the current XPath selection.
        return new XMLElementList(obj.GetBodyElements(), true);
      }
      catch(MailException _e) {
        throw new IPWorksSoapException(_e);
      }
    }
  }

  [Category("XPath")]
  [Description("The name of the element pointed to by XPath .")]
  [DefaultValue("")]
  public string XElement {
    get {
      try {
        return obj.GetElementName();
      }
      catch(MailException _e) {
        throw new IPWorksSoapException(_e);
      }
    }
  }

  [Category("XPath")]
  [Description("The namespace of the element pointed to by XPath .")]
  [DefaultValue("")]
  public string XNamespace {
    get {
      try {
        return obj.GetText();
      }
      catch(MailException _e) {
        throw new IPWorksSoapException(_e);
      }
    }
  }

  [Category("XPath")]
  [Description("The parent of the element pointed to by XPath .")]
  [DefaultValue("")]
  public string XParent {
    get {
      try {
        return obj.GetNodeText();
      }
      catch(MailException _e) {
        throw new IPWorksSoapException(_e);
      }
    }
  }

  [Category("XPath")]
  [Description("A path into the SOAPPacket received by the server.")]
  [DefaultValue("")]
  public string XPath {
    get {
      try {
        return obj.GetNamespaceUri();
      }
      catch(MailException _e) {
        throw new IPWorksSoapException(_e);
      }
    }
    // Setting the path moves the selection that XElement, XText, XPrefix, XParent and XAttributes
    // report.
    set {
      try {
        obj.SelectPath( value);
      }
      catch(MailException _e) {
        throw new IPWorksSoapException(_e);
      }
    }
  }

  [Category("XPath")]
  [Description("The prefix of the element pointed to by XPath .")]
  [DefaultValue("")]
  public string XPrefix {
    get {
      try {
        return obj.GetSelectionName();
      }
      catch(MailException _e) {
        throw new IPWorksSoapException(_e);
      }
    }
  }

  [Category("XPath")]
  [Description("The text of the element pointed to by XPath .")]
  [DefaultValue("")]
  public string XText {
    get {
      try {
        return obj.GetResultValue();
      }
      catch(MailException _e) {
        throw new IPWorksSoapException(_e);
      }
    }
  }

  #endregion
	
  #region "Methods"
  public void AddCookie(string cookieName, string cookieValue) {
    // Every public method repeats this guard. The check runs at most once per instance, because
    // rtk_pass is then set to true.
    if(!rtk_pass) {
      DoLicenseCheck();     rtk_pass = true;
    }
    try {
      obj.SetCookie( cookieName, cookieValue);
    }
    catch(MailException _e) {
      throw new IPWorksSoapException(_e);
    }
  }

  public void AddNamespace(string prefix, string namespaceURI) {
    if(!rtk_pass) {
      DoLicenseCheck();     rtk_pass = true;
    }
    try {
      obj.AddNamespace( prefix, namespaceURI);
    }
    catch(MailException _e) {
      throw new IPWorksSoapException(_e);
    }
  }

  public Task AddNamespaceAsync(string prefix, string namespaceURI) {
    if(!rtk_pass) {
      DoLicenseCheck();     rtk_pass = true;
    }
    // Only one async call may be pending at a time. asyncMethodName is the marker: it is set just
    // below and cleared when the task finishes. The check and the set are two separate steps with
    // no lock, so two threads starting calls at the same moment can both pass.
    if(asyncMethodName.Length > 0) {
      throw new InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
    }
    asyncMethodName = "AddNamespaceAsync";
    return Task.Run(() => {
      MailException ce = null;
	  try {
        obj.AddNamespace( prefix, namespaceURI);
	    return;
      }
      catch(MailException _e) {
      	// A MailException is caught here and never rethrown, so the returned Task completes
      	// normally even when the call failed. The failure is reported only through the ErrorCode
      	// and Description of the completed-event args. With no handler attached, the failure is
      	// not reported at all.
      	ce = _e;
	    return;
      }
      finally { 
        // The marker is cleared before AddNamespaceCompleted is raised, so a handler may start the
        // next async call from inside the event without hitting the "has not yet completed" error.
        asyncMethodName = "";
	    if(AddNamespaceCompleted != null) {
	      SoapAsyncCompletedEventArgs ce1 = new SoapAsyncCompletedEventArgs();
	      // The args are built even on success. In that case ErrorCode and Description keep their
	      // defaults, and handlers tell success from failure by those fields alone.
	      if(ce != null) {
	        ce1._ErrorCode = ce.ErrorCode();
	        ce1._Description = ce.GetDescription();
	      }
	      AddNamespaceCompleted(this, ce1);
	    }
      }	  
    });
  }

	
  public void AddParam(string paramName, string paramValue) {
    if(!rtk_pass) {
      DoLicenseCheck();     rtk_pass = true;
    }
    try {
      obj.AddParameter( paramName, paramValue);
    }
    catch(MailException _e) {
      throw new IPWorksSoapException(_e);
    }
  }

  public Task AddParamAsync(string paramName, string paramValue) {
    if(!rtk_pass) {
      DoLicenseCheck();     rtk_pass = true;
    }
    if(asyncMethodName.Length > 0) {
      throw new InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
    }
    asyncMethodName = "AddParamAsync";
    return Task.Run(() => {
      MailException ce = null;
	  try {
        obj.AddParameter( paramName, paramValue);
	    return;
      }
      catch(MailException _e) {
      	ce = _e;
	    return;
      }
      finally { 
        asyncMethodName = "";
	    if(AddParamCompleted != null) {
	      SoapAsyncCompletedEventArgs ce1 = new SoapAsyncCompletedEventArgs();
	      if(ce != null) {
	        ce1._ErrorCode = ce.ErrorCode();
	        ce1._Description = ce.GetDescription();
	      }
	      AddParamCompleted(this, ce1);
	    }
      }	  
    });
  }

	
  public string Attr(string attrName) {
    if(!rtk_pass) {
      DoLicenseCheck();     rtk_pass = true;
    }
    try {
      return obj.GetXmlValue( attrName);
    }
    catch(MailException _e) {
      throw new IPWorksSoapException(_e);
    }
  }

  public Task<string> AttrAsync(string attrName) {
    if(!rtk_pass) {
      DoLicenseCheck();     rtk_pass = true;
    }
    if(asyncMethodName.Length > 0) {
      throw new InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
    }
    asyncMethodName = "AttrAsync";
    return Task.Run(() => {
      MailException ce = null;
      // r starts as null and stays null if GetXmlValue throws. A failed AttrAsync therefore yields
      // a completed Task whose result is null, not a faulted Task.
      string r = null;
	  try {
        r = obj.GetXmlValue( attrName);
      }
      catch(MailException _e) {
      	ce = _e;
      }
      finally { 
        // Cleared before the event so that the handler can chain another async call.
        asyncMethodName = "";
	    if(AttrCompleted != null) {
	      SoapAsyncCompletedEventArgs ce1 = new SoapAsyncCompletedEventArgs();
	      if(ce != null) {
	        ce1._ErrorCode = ce.ErrorCode();
	        ce1._Description = ce.GetDescription();
	      }
	      AttrCompleted(this, ce1);
	    }
      }	  
	  // This runs after the finally block, so the completed event has already fired before the
	  // Task result becomes available to awaiting code.
	  return r;
    });
  }

	
  /// <summary>
  /// BuildPacket only builds the request envelope from Method, MethodURI and Params. SendPacket
  /// sends it, and EvalPacket parses the reply. SendRequest runs the whole exchange through
  /// obj.Invoke.
  /// </summary>
  public void BuildPacket() {
    if(!rtk_pass) {
      DoLicenseCheck();     rtk_pass = true;
    }
    try {
      obj.BuildRequest();
    }
    catch(MailException _e) {
      throw new IPWorksSoapException(_e);
    }
  }

  public Task BuildPacketAsync() {
    if(!rtk_pass) {
      DoLicenseCheck();     rtk_pass = true;
    }
    if(asyncMethodName.Length > 0) {
      throw new InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
    }
    asyncMethodName = "BuildPacketAsync";
    return Task.Run(() => {
      MailException ce = null;
	  try {
        obj.BuildRequest();
	    return;
      }
      catch(MailException _e) {
      	ce = _e;
	    return;
      }
      finally { 
        asyncMethodName = "";
	    if(BuildPacketCompleted != null) {
	      SoapAsyncCompletedEventArgs ce1 = new SoapAsyncCompletedEventArgs();
	      if(ce != null) {
	        ce1._ErrorCode = ce.ErrorCode();
	        ce1._Description = ce.GetDescription();
	      }
	      BuildPacketCompleted(this, ce1);
	    }
      }	  
    });
  }

	
  /// <summary>
  /// These four keys are answered locally, before the license check and without touching obj. Every
  /// other string is passed to obj.Configure.
  /// </summary>
  public string Config(string configurationString) {
    if(configurationString == "NodeID") {
      return NodeIdentity.GetNodeId();
    }
    if(configurationString == "BuildInfo") {
      return "20.0.8131";
    }
    if(configurationString == "MajorVersion") {
      return "20";
    }
    if(configurationString == "LicenseInfo") {
      // An empty rtk is passed through as is; LicenseInfo does not call the RuntimeLicense getter
      // first.
      return LicenseManager.GetLicenseInfo(55, typeof(Soap), rtk, "");
    }
    if(!rtk_pass) {
      DoLicenseCheck();     rtk_pass = true;
    }
    try {
      return obj.Configure( configurationString);
    }
    catch(MailException _e) {
      throw new IPWorksSoapException(_e);
    }
  }

	
  /// <summary>
  /// This gives obj a brief wait so that pending events can be processed during long operations.
  /// </summary>
  public void DoEvents() {
    if(!rtk_pass) {
      DoLicenseCheck();     rtk_pass = true;
    }
    try {
      obj.WaitBriefly();
    }
    catch(MailException _e) {
      throw new IPWorksSoapException(_e);
    }
  }

	
  /// <summary>
  /// This parses the last response already held by obj, so fault and return-value properties are
  /// refreshed only after this runs or after SendRequest.
  /// </summary>
  public void EvalPacket() {
    if(!rtk_pass) {
      DoLicenseCheck();     rtk_pass = true;
    }
    try {
      obj.ParseLastResponse();
    }
    catch(MailException _e) {
      throw new IPWorksSoapException(_e);
    }
  }

  public Task EvalPacketAsync() {
    if(!rtk_pass) {
      DoLicenseCheck();     rtk_pass = true;
    }
    if(asyncMethodName.Length > 0) {
      throw new InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
    }
    asyncMethodName = "EvalPacketAsync";
    return Task.Run(() => {
      MailException ce = null;
	  try {
        obj.ParseLastResponse();
	    return;
      }
      catch(MailException _e) {
      	ce = _e;
	    return;
      }
      finally { 
        asyncMethodName = "";
	    if(EvalPacketCompleted != null) {
	      SoapAsyncCompletedEventArgs ce1 = new SoapAsyncCompletedEventArgs();
	      if(ce != null) {
	        ce1._ErrorCode = ce.ErrorCode();
	        ce1._Description = ce.GetDescription();
	      }
	      EvalPacketCompleted(this, ce1);
	    }
      }	  
    });
  }

	
  /// <summary>
  /// The XPath parameter shadows the XPath property inside this method.
  /// </summary>
  public bool HasXPath(string XPath) {
    if(!rtk_pass) {
      DoLicenseCheck();     rtk_pass = true;
    }
    try {
      return obj.HasNamespace( XPath);
    }
    catch(MailException _e) {
      throw new IPWorksSoapException(_e);
    }
  }

  public Task<bool> HasXPathAsync(string XPath) {
    if(!rtk_pass) {
      DoLicenseCheck();     rtk_pass = true;
    }
    if(asyncMethodName.Length > 0) {
      throw new InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
    }
    asyncMethodName = "HasXPathAsync";
    return Task.Run(() => {
      MailException ce = null;
      // On failure the Task result is false, which cannot be told apart from a real "not found"
      // unless the HasXPathCompleted args are checked.
      bool r = false;
	  try {
        r = obj.HasNamespace( XPath);
      }
      catch(MailException _e) {
      	ce = _e;
      }
      finally { 
        asyncMethodName = "";
	    if(HasXPathCompleted != null) {
	      SoapAsyncCompletedEventArgs ce1 = new SoapAsyncCompletedEventArgs();
	      if(ce != null) {
	        ce1._ErrorCode = ce.ErrorCode();
	        ce1._Description = ce.GetDescription();
	      }
	      HasXPathCompleted(this, ce1);
	    }
      }	  
	  return r;
    });
  }

	
  /// <summary>
  /// This asks obj to stop the current operation. It is meant to be called from another thread or
  /// from an event handler while a call is running.
  /// </summary>
  public void Interrupt() {
    if(!rtk_pass) {
      DoLicenseCheck();     rtk_pass = true;
    }
    try {
      obj.Interrupt();
    }
    catch(MailException _e) {
      throw new IPWorksSoapException(_e);
    }
  }

	
  public void Reset() {
    if(!rtk_pass) {
      DoLicenseCheck();     rtk_pass = true;
    }
    try {
      obj.Reset();
    }
    catch(MailException _e) {
      throw new IPWorksSoapException(_e);
    }
  }

	
  public void SendPacket() {
    if(!rtk_pass) {
      DoLicenseCheck();     rtk_pass = true;
    }
    try {
      obj.SendRequest();
    }
    catch(MailException _e) {
      throw new IPWorksSoapException(_e);
    }
  }

  public Task SendPacketAsync() {
    if(!rtk_pass) {
      DoLicenseCheck();     rtk_pass = true;
    }
    if(asyncMethodName.Length > 0) {
      throw new InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
    }
    asyncMethodName = "SendPacketAsync";
    return Task.Run(() => {
      MailException ce = null;
	  try {
        obj.SendRequest();
	    return;
      }
      catch(MailException _e) {
      	ce = _e;
	    return;
      }
      finally { 
        asyncMethodName = "";
	    if(SendPacketCompleted != null) {
	      SoapAsyncCompletedEventArgs ce1 = new SoapAsyncCompletedEventArgs();
	      if(ce != null) {
	        ce1._ErrorCode = ce.ErrorCode();
	        ce1._Description = ce.GetDescription();
	      }
	      SendPacketCompleted(this, ce1);
	    }
      }	  
    });
  }

  /// <summary>
  /// This single call stands in for the three-step build, send and evaluate sequence. Use the
  /// separate calls when SOAPPacket must be inspected or edited in between.
  /// </summary>
  public void SendRequest() {
    if(!rtk_pass) {
      DoLicenseCheck();     rtk_pass = true;
    }
    try {
      obj.Invoke();
    }
    catch(MailException _e) {
      throw new IPWorksSoapException(_e);
    }
  }

  public Task SendRequestAsync() {
    if(!rtk_pass) {
      DoLicenseCheck();     rtk_pass = true;
    }
    if(asyncMethodName.Length > 0) {
      throw new InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
    }
    asyncMethodName = "SendRequestAsync";
    return Task.Run(() => {
      MailException ce = null;
	  try {
        obj.Invoke();
	    return;
      }
      catch(MailException _e) {
      	ce = _e;
	    return;
      }
      finally { 
        asyncMethodName = "";
	    if(SendRequestCompleted != null) {
	      SoapAsyncCompletedEventArgs ce1 = new SoapAsyncCompletedEventArgs();
	      if(ce != null) {
	        ce1._ErrorCode = ce.ErrorCode();
	        ce1._Description = ce.GetDescription();
	      }
	      SendRequestCompleted(this, ce1);
	    }
      }	  
    });
  }

	
  public bool TryXPath(string xpath) {
    if(!rtk_pass) {
      DoLicenseCheck();     rtk_pass = true;
    }
    try {
      return obj.HasNodePath(xpath);
    }
    catch(MailException _e) {
      throw new IPWorksSoapException(_e);
    }
  }

  public Task<bool> TryXPathAsync(string xpath) {
    if(!rtk_pass) {
      DoLicenseCheck();     rtk_pass = true;
    }
    if(asyncMethodName.Length > 0) {
      throw new InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
    }
    asyncMethodName = "TryXPathAsync";
    return Task.Run(() => {
      MailException ce = null;
      // Same rule as HasXPathAsync: false is returned both when the path does not match and when
      // the call failed.
      bool r = false;
	  try {
        r = obj.HasNodePath(xpath);
      }
      catch(MailException _e) {
      	ce = _e;
      }
      finally { 
        asyncMethodName = "";
	    if(TryXPathCompleted != null) {
	      SoapAsyncCompletedEventArgs ce1 = new SoapAsyncCompletedEventArgs();
	      if(ce != null) {
	        ce1._ErrorCode = ce.ErrorCode();
	        ce1._Description = ce.GetDescription();
	      }
	      TryXPathCompleted(this, ce1);
	    }
      }	  
	  return r;
    });
  }

	
  public string Value(string paramName) {
    if(!rtk_pass) {
      DoLicenseCheck();     rtk_pass = true;
    }
    try {
      return obj.GetParameterValue( paramName);
    }
    catch(MailException _e) {
      throw new IPWorksSoapException(_e);
    }
  }

  public Task<string> ValueAsync(string paramName) {
    if(!rtk_pass) {
      DoLicenseCheck();     rtk_pass = true;
    }
    if(asyncMethodName.Length > 0) {
      throw new InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
    }
    asyncMethodName = "ValueAsync";
    return Task.Run(() => {
      MailException ce = null;
      // A failed lookup gives a null result. The error details travel only in ValueCompleted.
      string r = null;
	  try {
        r = obj.GetParameterValue( paramName);
      }
      catch(MailException _e) {
      	ce = _e;
      }
      finally { 
        asyncMethodName = "";
	    if(ValueCompleted != null) {
	      SoapAsyncCompletedEventArgs ce1 = new SoapAsyncCompletedEventArgs();
	      if(ce != null) {
	        ce1._ErrorCode = ce.ErrorCode();
	        ce1._Description = ce.GetDescription();
	      }
	      ValueCompleted(this, ce1);
	    }
      }	  
	  return r;
    });
  }

  #endregion

}
}
