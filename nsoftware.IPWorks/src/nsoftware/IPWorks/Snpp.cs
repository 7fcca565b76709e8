namespace nsoftware.IPWorks {
using System;
using System.Text;
using System.ComponentModel;
using nsoftware.async;
using Asn1Codec;
using Support;

/// <summary>
/// Wraps MailException from the client object so callers see one exception type for this component.
/// </summary>
public class IPWorksSnppException : IPWorksException {

  public IPWorksSnppException() : base() { }

  public IPWorksSnppException(string msg) : base(msg) { }

  public IPWorksSnppException(string msg, Exception e) : base(msg, e) { }

  internal IPWorksSnppException(MailException e) : base(e) { }

}



public class SnppConnectionStatusEventArgs : EventArgs {
  // Private Fields start here
  internal string Charset;
  internal string _ConnectionEvent;
  internal int _StatusCode;
  internal string _Description;

  // Class PublicProperties start here
  
  public string ConnectionEvent {
    get { return _ConnectionEvent; }
  }
  public int StatusCode {
    get { return _StatusCode; }
  }
  public string Description {
    get { return _Description; }
  }
}

public class SnppErrorEventArgs : EventArgs {
  // Private Fields start here
  internal string Charset;
  internal int _ErrorCode;
  internal string _Description;

  // Class PublicProperties start here
  
  public int ErrorCode {
    get { return _ErrorCode; }
  }
  public string Description {
    get { return _Description; }
  }
}

public class SnppPITrailEventArgs : EventArgs {
  // Private Fields start here
  internal string Charset;
  internal int _Direction;
  internal string _Message;

  // Class PublicProperties start here
  
  public int Direction {
    get { return _Direction; }
  }
  public string Message {
    get { return _Message; }
  }
}

public class SnppSSLServerAuthenticationEventArgs : EventArgs {
  // Private Fields start here
  internal string Charset;
  internal byte[] _CertEncodedB;
  internal string _CertSubject;
  internal string _CertIssuer;
  internal string _Status;
  internal bool _Accept;

  // Class PublicProperties start here
  
  public byte[] CertEncodedB {
    get { return _CertEncodedB; }
  }
  public string CertEncoded {
    // Decodes the raw certificate bytes with the Charset captured when the event fired. A null
    // CertEncodedB or Charset is passed straight to TextCodec.
    get { return TextCodec.GetString(CertEncodedB, Charset); }
  }
  public string CertSubject {
    get { return _CertSubject; }
  }
  public string CertIssuer {
    get { return _CertIssuer; }
  }
  public string Status {
    get { return _Status; }
  }
  public bool Accept {
    get { return _Accept; }
    set {_Accept = value; }
  }
}

public class SnppSSLStatusEventArgs : EventArgs {
  // Private Fields start here
  internal string Charset;
  internal string _Message;

  // Class PublicProperties start here
  
  public string Message {
    get { return _Message; }
  }
}

/// <summary>
/// Carries the outcome of an async call: ErrorCode 0 with a null Description means success.
/// </summary>
public class SnppAsyncCompletedEventArgs : EventArgs {
  // Private Fields start here
  internal int _ErrorCode;
  internal string _Description;

  // Class PublicProperties start here
  
  public int ErrorCode {
    get { return _ErrorCode; }
  }
  public string Description {
    get { return _Description; }
  }
}
/// <summary>Used to send messages to alphanumeric pagers.</summary>
/// <remarks>
/// <para>The <b>Snpp</b> component is used to send messages to alphanumeric pagers. The SNPP (Simple Network Paging Protocol) defines a set of commands designed to provide access to one or more paging terminals (PTs) responsible for the delivery of messages to subscribers' pagers. Commands are also provided to set delivery options on a message-to-message basis. A <see cref="nsoftware.IPWorks.Snpp.PagerId">PagerId</see> is a phone number that follows the SNPP syntax.</para>
/// <para>To send a message, specify the <see cref="nsoftware.IPWorks.Snpp.ServerName">ServerName</see>, the <see cref="nsoftware.IPWorks.Snpp.CallerId">CallerId</see>, and the <see cref="nsoftware.IPWorks.Snpp.PagerId">PagerId</see>. Then set the <see cref="nsoftware.IPWorks.Snpp.Message">Message</see> parameter and call the send method.</para>
/// </remarks>
public class Snpp : System.ComponentModel.Component, Asn1Codec.IPiEvents, Asn1Codec.ISslEvents {

  private SnppClient obj;
      // Internal reference that points back to the public object
  private Object syncObj;
  private string rtk;
  private bool rtk_pass;
  private static bool IsAndroid;
  private static System.Reflection.Assembly UIAssembly;

public Snpp() : this("") {}

/// <summary>
/// Stores the context passed in; the async methods do not use it when raising completion events.
/// </summary>
public Snpp(Object context): this("") {
   uiContext = context;
}
  private Object uiContext;
  private string asyncMethodName = "";
  public Snpp  (String rtk) {
    try {
      syncObj = new Object();
      obj = new SnppClient(this, syncObj);
      obj.SetCallerId("");
      obj.SetMessageText("");
      obj.SetPagerId("");
      obj.SendRaw("");
      // Sets the initial start mode. The Timeout value of 60 below matches that property's
      // DefaultValue.
      obj.SetSslMode(3);
      obj.SetTimeoutCount(60);
 
    } catch (MailException _ex) { 
     }
    // The license check runs here only when a key is passed in. Otherwise it is deferred to the
    // first call of Config or a public method.
    if (rtk != null && rtk.Length > 0) {
      this.rtk = rtk;
      DoLicenseCheck();
      rtk_pass = true;
    }

  }

  private void MyDispose()
  {
    
    // Disposing the client object releases the connection resources held by this component.
    obj.Dispose();
  }

  /// <summary>
  /// base.Dispose runs even if disposing the client object throws.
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

   private void DoLicenseCheck()
   {
        try{
          LicenseManager.Check(32, typeof(Snpp), rtk);
        }catch (LicenseException _eX){
         string title = "IPWorks 2020 (Snpp)";
         string msg;
         msg = _eX.Message;
         ShowTrialDialog(msg, title);
         // rtk_pass is set even when the check fails, so the check and the trial dialog run at
         // most once per instance.
         rtk_pass = true;      
       }
   }

   private void ShowTrialDialog(string error, string title) {
   }

  [DefaultValue("")]
  [Category("SNPP")]
  [Description("Runtime license key (derived automatically from the development license).")]
  public string RuntimeLicense
  {
     // Returns a key already set. Otherwise it asks LicenseManager once and caches the result in
     // rtk; lookup errors are ignored and give an empty string.
     get {
          if (rtk != null && rtk.Length > 0){
             return rtk;
          }
          try {
              int val = 0;
              rtk = LicenseManager.GetRuntimeKey(32, typeof(Snpp), ref val);
          } catch (System.Exception ex) {
              ex.ToString();
          }
          if (rtk != null){
              return rtk;
          }
          return "";
          
     }
     set {
      // Null or empty values leave the current key unchanged.
      if (value != null && value.Length > 0) {
          rtk = value;
      }

      // "-" first passes the check above and is stored, then is replaced by null. This clears the
      // key, so the next get derives it again.
      if (value == "-"){
          rtk = null;
       }

     }
  }

  [DefaultValue("IPWorks 2020 - www.vendor.example")]
  [Description("Information about the component. Click to visit the product web page.")]
  public string About
  {
    get { return "IPWorks 2020 [Build 8131]"; }
    set { }
  }

  #region Events

  public delegate void OnConnectionStatusHandler(object sender, SnppConnectionStatusEventArgs e);
  public delegate void OnErrorHandler(object sender, SnppErrorEventArgs e);
  public delegate void OnPITrailHandler(object sender, SnppPITrailEventArgs e);
  public delegate void OnSSLServerAuthenticationHandler(object sender, SnppSSLServerAuthenticationEventArgs e);
  public delegate void OnSSLStatusHandler(object sender, SnppSSLStatusEventArgs e);

  /// <summary>Fired to indicate changes in connection state.</summary>
  /// <remarks>
  /// Used to show detailed information about the connection status. If this event fires with a non-zero status code, the connection is terminated, and the Error event may fire.
  /// </remarks>
  [Description("Fired to indicate changes in connection state.")]
  public event OnConnectionStatusHandler OnConnectionStatus;
  [EditorBrowsable(EditorBrowsableState.Never)]
  public void FireConnectionStatus(string connectionEvent, int statusCode, string description) {
    if (OnConnectionStatus != null) {
      SnppConnectionStatusEventArgs e = new SnppConnectionStatusEventArgs();
      // Charset is taken from the client object at fire time, so text-valued args use the encoding
      // active for that event.
      e.Charset = obj.GetCharset();
      e._ConnectionEvent = connectionEvent;
      e._StatusCode = statusCode;
      e._Description = description;
      try {
        OnConnectionStatus(this, e);
      }catch(Exception ex) {
        MailException _ex = new MailException(ex, -1, "An unhandled error occurred in the ConnectionStatus event handler: " + ex.Message);
        ReportEventError(_ex);
        obj.RaiseError(_ex);
      }
    }
  }

  /// <summary>Information about errors during data delivery.</summary>
  /// <remarks>
  /// This event is fired in case of exceptional conditions that occur during operation of the component.
  /// </remarks>
  [Description("Information about errors during data delivery.")]
  public event OnErrorHandler OnError;
  [EditorBrowsable(EditorBrowsableState.Never)]
  public void FireError(int errorCode, string description) {
    if (OnError != null) {
      SnppErrorEventArgs e = new SnppErrorEventArgs();
      e.Charset = obj.GetCharset();
      e._ErrorCode = errorCode;
      e._Description = description;
      try {
        OnError(this, e);
      }catch(Exception ex) {
        MailException _ex = new MailException(ex, -1, "An unhandled error occurred in the Error event handler: " + ex.Message);
        obj.RaiseError(_ex);
      }
    }
  }

  /// <summary>Traces the commands sent to the server, and the respective replies.</summary>
  /// <remarks>
  /// The event is fired for every command sent to the SNPP server by the component. It traces all communications occurring on the command channel.
  /// </remarks>
  [Description("Traces the commands sent to the server, and the respective replies.")]
  public event OnPITrailHandler OnPITrail;
  [EditorBrowsable(EditorBrowsableState.Never)]
  public void FirePITrail(int direction, string message) {
    if (OnPITrail != null) {
      SnppPITrailEventArgs e = new SnppPITrailEventArgs();
      e.Charset = obj.GetCharset();
      e._Direction = direction;
      e._Message = message;
      try {
        OnPITrail(this, e);
      }catch(Exception ex) {
        MailException _ex = new MailException(ex, -1, "An unhandled error occurred in the PITrail event handler: " + ex.Message);
        ReportEventError(_ex);
        obj.RaiseError(_ex);
      }
    }
  }

  /// <summary>Fired after the server presents its certificate to the client.</summary>
  /// <remarks>
  /// This event is fired multiple times if the server presents multiple certificates.
  /// </remarks>
  [Description("Fired after the server presents its certificate to the client.")]
  public event OnSSLServerAuthenticationHandler OnSSLServerAuthentication;
  [EditorBrowsable(EditorBrowsableState.Never)]
  public void FireSSLServerAuthentication(byte[] certEncoded, string certSubject, string certIssuer, string status, bool[] accept) {
    if (OnSSLServerAuthentication != null) {
      SnppSSLServerAuthenticationEventArgs e = new SnppSSLServerAuthenticationEventArgs();
      e.Charset = obj.GetCharset();
      e._CertEncodedB = certEncoded;
      e._CertSubject = certSubject;
      e._CertIssuer = certIssuer;
      e._Status = status;
      // The handler starts from the caller's current decision, so leaving Accept untouched keeps
      // that verdict rather than rejecting.
      e._Accept = accept[0];
      try {
        OnSSLServerAuthentication(this, e);
      }catch(Exception ex) {
        MailException _ex = new MailException(ex, -1, "An unhandled error occurred in the SSLServerAuthentication event handler: " + ex.Message);
        ReportEventError(_ex);
        obj.RaiseError(_ex);
      }
      // The handler's choice is copied back into the caller's one-element array, so the TLS layer
      // reads the decision from accept[0]. This runs even when the handler threw, and then keeps
      // whatever Accept held at that moment.
      accept[0] = e._Accept;
    }
  }

  /// <summary>Shows the progress of the secure connection.</summary>
  /// <remarks>
  /// This event traces the negotiation process, and may be useful for debugging purposes.
  /// </remarks>
  [Description("Shows the progress of the secure connection.")]
  public event OnSSLStatusHandler OnSSLStatus;
  [EditorBrowsable(EditorBrowsableState.Never)]
  public void FireSSLStatus(string message) {
    if (OnSSLStatus != null) {
      SnppSSLStatusEventArgs e = new SnppSSLStatusEventArgs();
      e.Charset = obj.GetCharset();
      e._Message = message;
      try {
        OnSSLStatus(this, e);
      }catch(Exception ex) {
        MailException _ex = new MailException(ex, -1, "An unhandled error occurred in the SSLStatus event handler: " + ex.Message);
        ReportEventError(_ex);
        obj.RaiseError(_ex);
      }
    }
  }




  #endregion

  /// <summary>
  /// Raises OnError directly instead of through FireError. An exception thrown by the OnError
  /// handler here is not caught, so it reaches the caller of the Fire method.
  /// </summary>
  private void ReportEventError(MailException ce) {
    if (OnError != null){
      // Charset is left unset on these args, unlike those built in FireError.
      SnppErrorEventArgs e = new SnppErrorEventArgs();
      e._ErrorCode = ce.ErrorCode();
      e._Description = ce.GetDescription();
      OnError(this, e);
    }
  }
  #region Async

  public delegate void OnConnectCompletedHandler(object sender, SnppAsyncCompletedEventArgs e);    
  public delegate void OnDisconnectCompletedHandler(object sender, SnppAsyncCompletedEventArgs e);    
  public delegate void OnSendCompletedHandler(object sender, SnppAsyncCompletedEventArgs e);    

  public event OnConnectCompletedHandler ConnectCompleted;
  public event OnDisconnectCompletedHandler DisconnectCompleted;
  public event OnSendCompletedHandler SendCompleted;
  #endregion

  [Description("Gets or sets an object that can be used to synchronize access to this component.")]
  public Object SyncRoot {
    get { return obj.GetSyncRoot(); }
    set { obj.SetSyncRoot(value); }
  }


  #region Properties

  /// <summary>The identifier of the caller.</summary>
  /// <remarks>
  /// This is the free form 0-15 character "who" that is presented to the pager when the message is delivered. This optional parameter allows the sender to identify him- or herself to the end-user.
  /// </remarks>
  [DefaultValue("")]
  [Category("SNPP")]
  [Description("The identifier of the caller.")]
  public string CallerId {
    get {
      try {
        return obj.GetCallerId();
      }
      catch(MailException _e) {
        throw new IPWorksSnppException(_e);  
      }
    }
    set {
      try {
        obj.SetCallerId(value);
      }
      catch(MailException _e) {
        throw new IPWorksSnppException(_e);
      }
    }
  }


  /// <summary>Used to send additional commands directly to the server.</summary>
  /// <remarks>
  /// Additional commands may be sent directly to the server using this parameter (without the trailing CRLF). If <b>Command</b> is set, the command will be sent and the reply will display in the <see cref="nsoftware.IPWorks.Snpp.LastReply">LastReply</see> parameter. The reply is also displayed in the <see cref="nsoftware.IPWorks.Snpp.OnPITrail">OnPITrail</see> event.
  /// </remarks>
  [DefaultValue("")]
  [Category("SNPP")]
  [Description("Used to send additional commands directly to the server.")]
  public string Command {
    // The getter always returns an empty string. Setting the value queues the command for sending,
    // so the property acts as write-only.
    get {
      try {
        return "";
      }
      catch(MailException _e) {
        throw new IPWorksSnppException(_e);  
      }
    }
    set {
      try {
        obj.QueueMessage(value);
      }
      catch(MailException _e) {
        throw new IPWorksSnppException(_e);
      }
    }
  }


  /// <summary>Shows whether the component is connected.</summary>
  [DefaultValue(false)]
  [Category("SNPP")]
  [Description("Shows whether the component is connected.")]
  public bool Connected {
    get {
      try {
        return obj.IsConnected2();
      }
      catch(MailException _e) {
        throw new IPWorksSnppException(_e);  
      }
    }
    set {
      try {
        obj.ConnectInternal(value);
      }
      catch(MailException _e) {
        throw new IPWorksSnppException(_e);
      }
    }
  }


  /// <summary>A set of properties related to firewall access.</summary>
  /// <remarks>
  /// If the <b>Firewall</b> settings are appropriately set, connections are made via the specified firewall.
  /// </remarks>
  [Category("SNPP")]
  [Description("A set of properties related to firewall access.")]
  public Firewall Firewall {
    get {
      try {
        FirewallSettings ret = obj.GetFirewall();
        // Each get wraps the client's settings in a new Firewall object, so two reads never return
        // the same instance. A null setting gives null in both directions.
        return ret != null ? new Firewall(ret) : null;
      } catch(MailException _e) {
        throw new IPWorksSnppException(_e);        
      }
    }
    set {
      try {
        obj.SetFirewall((value != null) ? value.Unwrap() : null);
      } catch(MailException _e) {
        throw new IPWorksSnppException(_e);        
      }
    }
  }
  /// <summary>Determines if the Firewall object should be serialized at design-time.</summary>
  [EditorBrowsable(EditorBrowsableState.Never)]
  bool ShouldSerializeFirewall() {
    // Lets the designer serialize Firewall only when one is present.
    return this.Firewall != null; 
  }


  /// <summary>The current status of the component.</summary>
  [DefaultValue(true)]
  [Category("SNPP")]
  [Description("The current status of the component.")]
  public bool Idle {
    get {
      try {
        // A new component reports idle until an operation starts, matching DefaultValue(true).
        return (bool)(obj.IsIdle());
      }
      catch(MailException _e) {
        throw new IPWorksSnppException(_e);  
      }
    }
  }


  /// <summary>The last reply from the server.</summary>
  /// <remarks>
  /// Contains the last line from the server response.
  /// 
  /// </remarks>
  [DefaultValue("")]
  [Category("SNPP")]
  [Description("The last reply from the server.")]
  public string LastReply {
    get {
      try {
        return obj.GetResponse();
      }
      catch(MailException _e) {
        throw new IPWorksSnppException(_e);  
      }
    }
  }


  /// <summary>The name of the local host or user-assigned IP interface through which connections are initiated or accepted.</summary>
  /// <remarks>
  /// Use this parameter to specify an IP interface to be used for connecting, in the case that there are multiple interfaces available. This is useful for multihomed hosts. Normally this is set to the empty string, which allows the operating system to select the interface.
  /// </remarks>
  [DefaultValue("")]
  [Category("SNPP")]
  [Description("The name of the local host or user-assigned IP interface through which connections are initiated or accepted.")]
  public string LocalHost {
    get {
      try {
        return obj.GetLocalHost();
      }
      catch(MailException _e) {
        throw new IPWorksSnppException(_e);  
      }
    }
    set {
      try {
        obj.SetLocalHost(value);
      }
      catch(MailException _e) {
        throw new IPWorksSnppException(_e);
      }
    }
  }


  /// <summary>The message being sent (alphanumeric).</summary>
  [DefaultValue("")]
  [Category("SNPP")]
  [Description("The message being sent (alphanumeric).")]
  public string Message {
    get {
      try {
        return obj.GetMessageText();
      }
      catch(MailException _e) {
        throw new IPWorksSnppException(_e);  
      }
    }
    set {
      try {
        obj.SetMessageText(value);
      }
      catch(MailException _e) {
        throw new IPWorksSnppException(_e);
      }
    }
  }


  /// <summary>The identifying number of the pager to send a Message to.</summary>
  /// <remarks>
  /// This is the 10-digit or less phone number assigned to the pager. If the pager number is 10 digits long, it must be unique.
  /// </remarks>
  [DefaultValue("")]
  [Category("SNPP")]
  [Description("The identifying number of the pager to send a Message to.")]
  public string PagerId {
    get {
      try {
        return obj.GetPagerId();
      }
      catch(MailException _e) {
        throw new IPWorksSnppException(_e);  
      }
    }
    set {
      try {
        obj.SetPagerId(value);
      }
      catch(MailException _e) {
        throw new IPWorksSnppException(_e);
      }
    }
  }


  /// <summary>The name or address of the SNPP server.</summary>
  /// <remarks>
  /// The <b>ServerName</b> parameter must be either a Domain Name Server (DNS) domain name (e.g. testserver.example) or the Internet Protocol (IP) address in dotted form (e.g. 203.0.113.222).
  /// </remarks>
  [DefaultValue("")]
  [Category("SNPP")]
  [Description("The name or address of the SNPP server.")]
  public string ServerName {
    get {
      try {
        return obj.ReadResponse();
      }
      catch(MailException _e) {
        throw new IPWorksSnppException(_e);  
      }
    }
    set {
      try {
        obj.SendRaw(value);
      }
      catch(MailException _e) {
        throw new IPWorksSnppException(_e);
      }
    }
  }


  /// <summary>The server port for SNPP (default 444).</summary>
  /// <remarks>
  /// Used to access servers operating at non-standard SNPP ports.
  /// </remarks>
  [DefaultValue(444)]
  [Category("SNPP")]
  [Description("The server port for SNPP (default 444).")]
  public int ServerPort {
    get {
      try {
        return obj.GetTimeout2();
      }
      catch(MailException _e) {
        throw new IPWorksSnppException(_e);  
      }
    }
    set {
      try {
        obj.SetTimeout3(value);
      }
      catch(MailException _e) {
        throw new IPWorksSnppException(_e);
      }
    }
  }


  /// <summary>Instructs the component to unconditionally accept the server certificate that matches the supplied certificate.</summary>
  [Category("SNPP")]
  [Description("Instructs the component to unconditionally accept the server certificate that matches the supplied certificate.")]
  public Certificate SSLAcceptServerCert {
    get {
      try {
        Certificate2 ret = obj.GetSslCertificate();
        // Each get builds a new Certificate wrapper; null passes through unchanged.
        return ret != null ? new Certificate(ret) : null;
      } catch(MailException _e) {
        throw new IPWorksSnppException(_e);        
      }
    }
    set {
      try {
        obj.SetSslCertificate((value != null) ? value.Unwrap() : null);
      } catch(MailException _e) {
        throw new IPWorksSnppException(_e);        
      }
    }
  }
  /// <summary>Determines if the SSLAcceptServerCert object should be serialized at design-time.</summary>
  [EditorBrowsable(EditorBrowsableState.Never)]
  bool ShouldSerializeSSLAcceptServerCert() {
    return SSLAcceptServerCert != null; 
  }


  /// <summary>The certificate to be used during SSL negotiation.</summary>
  /// <remarks>
  /// Only used if the user must present a valid client certificate to the server.  The usage of SSLCert is identical to the usage of SSLAcceptServerCert. It may contain a possibly empty list of CA certificates.
  /// </remarks>
  [Category("SNPP")]
  [Description("The certificate to be used during SSL negotiation.")]
  public Certificate SSLCert {
    get {
      try {
        Certificate2 ret = obj.GetState();
        return ret != null ? new Certificate(ret) : null;
      } catch(MailException _e) {
        throw new IPWorksSnppException(_e);        
      }
    }
    set {
      try {
        obj.SetState((value != null) ? value.Unwrap() : null);
      } catch(MailException _e) {
        throw new IPWorksSnppException(_e);        
      }
    }
  }
  /// <summary>Determines if the SSLCert object should be serialized at design-time.</summary>
  [EditorBrowsable(EditorBrowsableState.Never)]
  bool ShouldSerializeSSLCert() {
    return SSLCert != null; 
  }


  /// <summary>Whether TLS/SSL is enabled.</summary>
  /// <remarks>
  /// Controls whether the component attempts to negotiate or initiate a secure connection with the SNPP server.
  /// </remarks>
  [DefaultValue(false)]
  [Category("SNPP")]
  [Description("Whether TLS/SSL is enabled.")]
  public bool SSLEnabled {
    get {
      try {
        return obj.IsSslEnabled();
      }
      catch(MailException _e) {
        throw new IPWorksSnppException(_e);  
      }
    }
    set {
      try {
        obj.SetSslEnabled(value);
      }
      catch(MailException _e) {
        throw new IPWorksSnppException(_e);
      }
    }
  }


  /// <summary>The server certificate for the last established connection.</summary>
  [Category("SNPP")]
  [Description("The server certificate for the last established connection.")]
  public Certificate SSLServerCert {
    get {
      try {
        Certificate2 ret = obj.GetServerCertificate();
        return ret != null ? new Certificate(ret) : null;
      } catch(MailException _e) {
        throw new IPWorksSnppException(_e);        
      }
    }
  }
  /// <summary>Determines if the SSLServerCert object should be serialized at design-time.</summary>
  [EditorBrowsable(EditorBrowsableState.Never)]
  bool ShouldSerializeSSLServerCert() {
    // Always false: the server certificate is read-only and comes from the last connection, so the
    // designer never writes it.
    return false; 
  }


  /// <summary>Determines how the component starts the SSL negotiation.</summary>
  /// <remarks>
  ///  Despite its name, TLS/SSL allows the client and server to negotiate different protocols including SSL or TLS.  This setting determines how the TLS/SSL negotiation is initiated by the component.
  /// </remarks>
  [DefaultValue(SnppSSLStartModes.sslNone)]
  [Category("SNPP")]
  [Description("Determines how the component starts the SSL negotiation.")]
  public SnppSSLStartModes SSLStartMode {
    get {
      try {
        // The stored integer is cast to the enum without range checks, so an unknown value comes
        // back as an undefined enum member.
        return (SnppSSLStartModes) obj.GetSslMode();
      }
      catch(MailException _e) {
        throw new IPWorksSnppException(_e);  
      }
    }
    set {
      try {
        // The enum's underlying integer is what the client object stores.
        obj.SetSslMode((int) value);
      }
      catch(MailException _e) {
        throw new IPWorksSnppException(_e);
      }
    }
  }


  /// <summary>A timeout for the component.</summary>
  /// <remarks>
  /// The component will timeout when it performs a blocking operation.  For example waiting for a response in Connect. IP is stateless and cannot detect the state of the remote host. This means that the timeout value cannot indicate a task is 'complete'. If the Timeout period elapses and the component was simply waiting, the component will return control without reporting an error.
  /// </remarks>
  [DefaultValue(60)]
  [Category("SNPP")]
  [Description("A timeout for the component.")]
  public int Timeout {
    get {
      try {
        return (int) obj.GetTimeoutCount();
      }
      catch(MailException _e) {
        throw new IPWorksSnppException(_e);  
      }
    }
    set {
      try {
        obj.SetTimeoutCount(value);
      }
      catch(MailException _e) {
        throw new IPWorksSnppException(_e);
      }
    }
  }

  #endregion

  #region Public Other

  public string Config(string configurationString) {
    // These keys are answered before any license check and never reach the client object.
    if (configurationString == "NodeID") return NodeIdentity.GetNodeId();
    if (configurationString == "BuildInfo") return "20.0.8131";
    if (configurationString == "MajorVersion") return "20";
    if (configurationString == "LicenseInfo") return LicenseManager.GetLicenseInfo(32, typeof(Snpp), rtk, "");
    // All other keys require the one-time license check before being passed to the client object.
    if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass = true;
    }
    try {
      return obj.Config(configurationString);
    }
    catch(MailException _e) {
      throw new IPWorksSnppException(_e);  
    }
  }

  /// <summary>Connects to the server.</summary>
  /// <remarks>
  /// This method establishes a connection to the server specified by <see cref="nsoftware.IPWorks.Snpp.ServerName">ServerName</see>.
  /// </remarks>
  public void Connect() {
    if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass = true;
    }
    try {
      obj.Connect();
    }
    catch(MailException _e) {
      throw new IPWorksSnppException(_e);  
    }
  }
  public System.Threading.Tasks.Task ConnectAsync()
  {
    if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass = true;
    }
    // Only one of ConnectAsync, DisconnectAsync and SendAsync may be pending per instance. A
    // non-empty asyncMethodName means a task has not reached its finally block yet.
    if (asyncMethodName.Length > 0) throw new System.InvalidOperationException(
      "The previous call to '" + asyncMethodName + "' has not yet completed.");
    asyncMethodName = "ConnectAsync";
    // The failure is kept in this captured variable instead of being rethrown. The returned Task
    // therefore completes without a fault even when the operation failed, and the error is visible
    // only through the completion event's ErrorCode and Description.
    MailException exc = null;
    return System.Threading.Tasks.Task.Run(() =>
    {
      try    {
        obj.Connect();
      }
      catch(MailException _e) {
        exc = _e;
      }
      finally {
        // The busy marker is cleared before the completion event is raised, so a completion
        // handler can start the next async call without getting InvalidOperationException.
        asyncMethodName = "";
        if (ConnectCompleted != null)
        {
          // On success the args keep their defaults: ErrorCode 0 and Description null.
          SnppAsyncCompletedEventArgs e = new SnppAsyncCompletedEventArgs();
          if (exc != null){
            e._ErrorCode = exc.ErrorCode();
            e._Description = exc.GetDescription();
          }
          // Runs on the thread-pool thread used by Task.Run, not on the caller's thread or
          // uiContext. An exception from this handler faults the returned Task.
          ConnectCompleted(this, e);
        }
      }
    });
  }

  /// <summary>Disconnects from the server.</summary>
  /// <remarks>
  /// This method disconnects from the server and sets the component back to its default state.  It is important to call Disconnect when job is finished in order to close the connection.
  /// </remarks>
  public void Disconnect() {
    if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass = true;
    }
    try {
      obj.Disconnect();
    }
    catch(MailException _e) {
      throw new IPWorksSnppException(_e);  
    }
  }
  public System.Threading.Tasks.Task DisconnectAsync()
  {
    if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass = true;
    }
    if (asyncMethodName.Length > 0) throw new System.InvalidOperationException(
      "The previous call to '" + asyncMethodName + "' has not yet completed.");
    asyncMethodName = "DisconnectAsync";
    MailException exc = null;
    return System.Threading.Tasks.Task.Run(() =>
    {
      try    {
        obj.Disconnect();
      }
      catch(MailException _e) {
        exc = _e;
      }
      finally {
        asyncMethodName = "";
        if (DisconnectCompleted != null)
        {
          SnppAsyncCompletedEventArgs e = new SnppAsyncCompletedEventArgs();
          if (exc != null){
            e._ErrorCode = exc.ErrorCode();
            e._Description = exc.GetDescription();
          }
          DisconnectCompleted(this, e);
        }
      }
    });
  }

  /// <summary>Processes events from the internal event queue.</summary>
  /// <remarks>
  /// Some components queue events and process them when control is returned to the application. Occasionally the user may want to manually process queued events. Calling DoEvents checks the event queue and processes any events pending.
  /// </remarks>
  public void DoEvents() {
    if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass = true;
    }
    try {
      obj.WaitBriefly();
    }
    catch(MailException _e) {
      throw new IPWorksSnppException(_e);  
    }
  }

  /// <summary>Interrupt the current method.</summary>
  /// <remarks>
  /// The <b>Interrupt</b> method instructs the component to stop processing the current method as soon as possible.  The method must be waiting for data for this to work.
  /// </remarks>
  public void Interrupt() {
    if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass = true;
    }
    try {
      obj.Interrupt();
    }
    catch(MailException _e) {
      throw new IPWorksSnppException(_e);  
    }
  }

  /// <summary>Resets the <b>SNPP</b> component to its initial state.</summary>
  /// <remarks>
  /// Upon sending a Quit command, the SNPP session terminates, and the only possible course of action is to reset. 
  /// </remarks>
  public void Reset() {
    if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass = true;
    }
    try {
      obj.Reset();
    }
    catch(MailException _e) {
      throw new IPWorksSnppException(_e);  
    }
  }

  /// <summary>Sends a message to the pager specified in <see cref="nsoftware.IPWorks.Snpp.PagerId">PagerId</see>.</summary>
  /// <remarks>
  /// Use this method to send the message. If the connection to the server is not already established, this method will establish a connection.
  /// 
  /// The <see cref="nsoftware.IPWorks.Snpp.CallerId">CallerId</see> parameter, when set, will be presented to the pager when the message is displayed.
  /// </remarks>
  public void Send() {
    if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass = true;
    }
    try {
      obj.SendPage();
    }
    catch(MailException _e) {
      throw new IPWorksSnppException(_e);  
    }
  }
  public System.Threading.Tasks.Task SendAsync()
  {
    if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass = true;
    }
    if (asyncMethodName.Length > 0) throw new System.InvalidOperationException(
      "The previous call to '" + asyncMethodName + "' has not yet completed.");
    asyncMethodName = "SendAsync";
    MailException exc = null;
    // Send runs SendPage on a pool thread. Like the synchronous Send, it may first open the
    // connection.
    return System.Threading.Tasks.Task.Run(() =>
    {
      try    {
        obj.SendPage();
      }
      catch(MailException _e) {
        exc = _e;
      }
      finally {
        asyncMethodName = "";
        if (SendCompleted != null)
        {
          SnppAsyncCompletedEventArgs e = new SnppAsyncCompletedEventArgs();
          if (exc != null){
            e._ErrorCode = exc.ErrorCode();
            e._Description = exc.GetDescription();
          }
          SendCompleted(this, e);
        }
      }
    });
  }

  #endregion
  static Snpp() {
  }

  
}


}



namespace nsoftware.IPWorks {
using System;
using System.Text;
using System.ComponentModel;
using nsoftware.async;
using Asn1Codec;
using Support;

/// <summary>
/// Wraps MailException from the web-service client in the same way as IPWorksSnppException.
/// </summary>
public class IPWorksSoapException : IPWorksException {

  public IPWorksSoapException() : base() { }

  public IPWorksSoapException(string msg) : base(msg) { }

  public IPWorksSoapException(string msg, Exception e) : base(msg, e) { }

  internal IPWorksSoapException(MailException e) : base(e) { }

}



public class SoapConnectedEventArgs : EventArgs {
  // Private Fields start here
  internal string Charset;
  internal int _StatusCode;
  internal string _Description;

  // Class PublicProperties start here
  
  public int StatusCode {
    get { return _StatusCode; }
  }
  public string Description {
    get { return _Description; }
  }
}

public class SoapConnectionStatusEventArgs : EventArgs {
  // Private Fields start here
  internal string Charset;
  internal string _ConnectionEvent;
  internal int _StatusCode;
  internal string _Description;

  // Class PublicProperties start here
  
  public string ConnectionEvent {
    get { return _ConnectionEvent; }
  }
  public int StatusCode {
    get { return _StatusCode; }
  }
  public string Description {
    get { return _Description; }
  }
}

public class SoapDisconnectedEventArgs : EventArgs {
  // Private Fields start here
  internal string Charset;
  internal int _StatusCode;
  internal string _Description;

  // Class PublicProperties start here
  
  public int StatusCode {
    get { return _StatusCode; }
  }
  public string Description {
    get { return _Description; }
  }
}

public class SoapEndTransferEventArgs : EventArgs {
  // Private Fields start here
  internal string Charset;
  internal int _Direction;

  // Class PublicProperties start here
  
  public int Direction {
    get { return _Direction; }
  }
}

public class SoapErrorEventArgs : EventArgs {
  // Private Fields start here
  internal string Charset;
  internal int _ErrorCode;
  internal string _Description;

  // Class PublicProperties start here
  
  public int ErrorCode {
    get { return _ErrorCode; }
  }
  public string Description {
    get { return _Description; }
  }
}

public class SoapHeaderEventArgs : EventArgs {
  // Private Fields start here
  internal string Charset;
  internal string _Field;
  internal string _Value;

  // Class PublicProperties start here
  
  public string Field {
    get { return _Field; }
  }
  public string Value {
    get { return _Value; }
  }
}

public class SoapLogEventArgs : EventArgs {
  // Private Fields start here
  internal string Charset;
  internal int _LogLevel;
  internal string _Message;
  internal string _LogType;

  // Class PublicProperties start here
  
  public int LogLevel {
    get { return _LogLevel; }
  }
  public string Message {
    get { return _Message; }
  }
  public string LogType {
    get { return _LogType; }
  }
}

public class SoapRedirectEventArgs : EventArgs {
  // Private Fields start here
  internal string Charset;
  internal string _Location;
  internal bool _Accept;

  // Class PublicProperties start here
  
  public string Location {
    get { return _Location; }
  }
  /// <summary>
  /// The handler sets Accept to allow or refuse following the redirect to Location.
  /// </summary>
  public bool Accept {
    get { return _Accept; }
    set {_Accept = value; }
  }
}

public class SoapSetCookieEventArgs : EventArgs {
  // Private Fields start here
  internal string Charset;
  internal string _Name;
  internal string _Value;
  internal string _Expires;
  internal string _Domain;
  internal string _Path;
  internal bool _Secure;

  // Class PublicProperties start here
  
  public string Name {
    get { return _Name; }
  }
  public string Value {
    get { return _Value; }
  }
  public string Expires {
    get { return _Expires; }
  }
  public string Domain {
    get { return _Domain; }
  }
  public string Path {
    get { return _Path; }
  }
  public bool Secure {
    get { return _Secure; }
  }
}

public class SoapSSLServerAuthenticationEventArgs : EventArgs {
  // Private Fields start here
  internal string Charset;
  internal byte[] _CertEncodedB;
  internal string _CertSubject;
  internal string _CertIssuer;
  internal string _Status;
  internal bool _Accept;

  // Class PublicProperties start here
  
  public byte[] CertEncodedB {
    get { return _CertEncodedB; }
  }
  public string CertEncoded {
    get { return TextCodec.GetString(CertEncodedB, Charset); }
  }
  public string CertSubject {
    get { return _CertSubject; }
  }
  public string CertIssuer {
    get { return _CertIssuer; }
  }
  public string Status {
    get { return _Status; }
  }
  /// <summary>
  /// Same write-back contract as the SNPP certificate event: the handler's Accept value is the
  /// decision.
  /// </summary>
  public bool Accept {
    get { return _Accept; }
    set {_Accept = value; }
  }
}

public class SoapSSLStatusEventArgs : EventArgs {
  // Private Fields start here
  internal string Charset;
  internal string _Message;

  // Class PublicProperties start here
  
  public string Message {
    get { return _Message; }
  }
}

public class SoapStartTransferEventArgs : EventArgs {
  // Private Fields start here
  internal string Charset;
  internal int _Direction;

  // Class PublicProperties start here
  
  public int Direction {
    get { return _Direction; }
  }
}

public class SoapStatusEventArgs : EventArgs {
  // Private Fields start here
  internal string Charset;
  internal string _HTTPVersion;
  internal int _StatusCode;
  internal string _Description;

  // Class PublicProperties start here
  
  public string HTTPVersion {
    get { return _HTTPVersion; }
  }
  public int StatusCode {
    get { return _StatusCode; }
  }
  public string Description {
    get { return _Description; }
  }
}

public class SoapTransferEventArgs : EventArgs {
  // Private Fields start here
  internal string Charset;
  internal int _Direction;
  internal long _BytesTransferred;
  /// <summary>
  /// PercentDone is reported alongside BytesTransferred for the direction given.
  /// </summary>
  internal int _PercentDone;

  // Class PublicProperties start here
  
  public int Direction {
    get { return _Direction; }
  }
  public long BytesTransferred {
    get { return _BytesTransferred; }
  }
  public int PercentDone {
    get { return _PercentDone; }
  }
}

public class SoapAsyncCompletedEventArgs : EventArgs {
  // Private Fields start here
  internal int _ErrorCode;
  internal string _Description;

  // Class PublicProperties start here
  
  public int ErrorCode {
    get { return _ErrorCode; }
  }
  public string Description {
    get { return _Description; }
  }
}

}
