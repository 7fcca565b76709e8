/*
 * Wraps a Pop3Client in a designer-friendly Component that exposes its mailbox settings, retrieved
 * message data and POP operations as properties, methods and events. Property accessors and
 * synchronous methods forward to the client and rethrow any MailException as the component's own
 * exception type. The client calls back into the public Fire* methods, which package arguments
 * into event-args objects and shield the client from exceptions thrown by handlers. Each *Async
 * method runs its synchronous counterpart on a thread-pool task, guarded by a shared
 * asyncMethodName field so that only one async call is pending at a time. A one-time license check
 * runs lazily before the first operation.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Support;
using Asn1Codec;
using System.Reflection;
using System.ComponentModel.Design;
using System.Threading.Tasks;

namespace nsoftware.IPWorks {
/// <summary>
/// Both the events interface and the SSL events interface are implemented by the public Fire*
/// methods below, so the client can raise events through this instance.
/// </summary>
public class Pop:Component, IFtpEvents, ISslEvents {

  /// <summary>
  /// The only backing store for nearly every property. The constructor creates it, Dispose releases
  /// it, and almost every member reads or writes through it.
  /// </summary>
  private Pop3Client obj;

  /// <summary>
  /// Passing an empty runtime key means the constructor skips the eager license check, leaving it
  /// to the first method call.
  /// </summary>
  public Pop():this("") {}

  /// <summary>
  /// Chains to the empty-key constructor first, so the client is fully built before the context
  /// object is stored.
  /// </summary>
  public Pop(object context):this("") {
    uiContext = context;
  }

  /// <summary>
  /// Lock object created once per instance and handed to the client at construction. SyncRoot later
  /// reads and replaces the client's value, not this field.
  /// </summary>
  private object syncObj;
  /// <summary>
  /// Name of the pending *Async call, or empty when none is running. Each async method sets it
  /// before starting its task and clears it in the task's finally block.
  /// </summary>
  private string asyncMethodName = "";

  /// <summary>
  /// Builds the client and seeds its settings, then, only when a non-empty key is given, runs the
  /// license check immediately and marks it done. With null or "" the check is deferred to the
  /// first method that tests rtk_pass.
  /// </summary>
  public Pop(string rtk) {
    try {
      syncObj = new object();
      // The client receives this component so it can call the Fire* methods, and receives the
      // shared lock object.
      obj = new Pop3Client(this, syncObj);
      // The seeded values match the DefaultValue attributes on AuthMechanism (via RetryCount),
      // IncludeHeaders, LocalFile, MailServer, MaxLines, MessageNumber, Password, Timeout and
      // User, so a fresh component starts from those values.
      obj.SetRetryCount(0);
      obj.SetIncludeHeaders(false);
      obj.SetFilePath("");
      obj.SetServer("");
      obj.SetTopLines(0);
      obj.SetMessageNumber(1);
      obj.SetPassword("");
      obj.SetSslMode(3);
      obj.SetTimeoutCount(60);
      obj.SetUserName3("");
    }
    catch(MailException) {}
    // The key is stored before DoLicenseCheck runs because the check reads this.rtk.
    if (rtk != null && rtk.Length > 0) {
      this.rtk = rtk;
      DoLicenseCheck();
      rtk_pass = true;
    }
  }

  /// <summary>
  /// Releases the client. Nothing in this class nulls obj afterwards, so members called after
  /// disposal still reach the disposed client.
  /// </summary>
  private void MyDispose() {
    obj.Dispose();
  }

  /// <summary>
  /// The finally block makes sure base disposal runs even if releasing the client throws. That
  /// exception still propagates after base.Dispose completes.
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
  /// Runtime key. It is null or empty until supplied through the constructor or RuntimeLicense, or
  /// until the RuntimeLicense getter fetches it from the license manager.
  /// </summary>
  private string rtk;
  /// <summary>
  /// Starts false. Each public method checks it and runs DoLicenseCheck at most once before setting
  /// it to true, so later calls skip the check.
  /// </summary>
  private bool rtk_pass;
  /// <summary>
  /// Context object supplied to the context-taking constructor; it is stored here only.
  /// </summary>
  private object uiContext;

  private static bool IsAndroid = false;
  private static System.Reflection.Assembly UIAssembly;


  /// <summary>
  /// Checks the key under product code 24. On LicenseException, ShowTrialDialog receives the
  /// message and rtk_pass is set to true, so the catch path also counts as done. Exceptions other
  /// than LicenseException propagate to the caller.
  /// </summary>
  private void DoLicenseCheck() {
    try {
    Asn1Codec.LicenseManager.
      CheckLicense(24, typeof(Pop), this.rtk);
      
    }
    catch (LicenseException ex) {
      string title = "IPWorks 2020 (Pop)";
      string error = ex.Message;
      ShowTrialDialog(error, title);
      rtk_pass = true;
    }
  }

  /// <summary>
  /// Receives the license error text and a title, and has an empty body.
  /// </summary>
  private void ShowTrialDialog(string error, string title) {
  }

  [DefaultValue(""), Category("POP"), Description("Runtime license key (derived automatically from the development license).")]
  public string RuntimeLicense {
    // Returns the cached key when one is set. Otherwise it asks the license manager for a runtime
    // key and caches the result in rtk. Any exception from that request is swallowed, and "" is
    // returned when no key results.
    get {
      if (rtk != null && rtk.Length > 0) {
        return rtk;
      }

      try {
        int len = 0;
        // len is passed by reference as the call requires, but its value is never read afterwards.
        rtk = Asn1Codec.LicenseManager.GetRuntimeKey(24, typeof(Pop), ref len);
      }
      catch(Exception) {}

      if (rtk != null) {
        return rtk;
      }
      return "";
    }
    // Null or empty values are ignored and leave the current key in place. For example, after
    // setting "ABC", setting "" still leaves "ABC".
    set {
      if (value != null && value.Length > 0) {
        rtk = value;
      }
      // "-" is first stored as the key by the line above, then cleared to null here, so the next
      // getter call fetches a key from the license manager again.
      if (value == "-") {
        rtk = null;
      }
    }
  }


  [DefaultValue("IPWorks 2020 - www.vendor.example"), Description("Information about the component. Click to visit the product web page.")]
  public string About {
    // The getter returns a fixed string and the setter ignores its value, so the designer can show
    // the property without persisting a change.
    get { return "IPWorks 2020 [Build 8131]"; }
    set {}
  }

  /// <summary>
  /// Called by the client to raise ConnectionStatus. Every Fire* method follows the same pattern:
  /// do nothing when no handler is attached, fill a fresh args object including the client's
  /// current charset, and invoke the handler. A handler exception is wrapped as a MailException
  /// with code -1, reported through the Error event, and stored in the client through SetEventError
  /// so the client can act on it.
  /// </summary>
  [EditorBrowsable(EditorBrowsableState.Never)]
  public void FireConnectionStatus(string connectionEvent, int statusCode, string description) {
    if (OnConnectionStatus != null)
    {
      PopConnectionStatusEventArgs e = new PopConnectionStatusEventArgs();
      // The charset is copied from the client on every event, so handlers decode any text in the
      // args with the charset in effect at that moment.
      e.Charset = obj.GetCharset();
      e._ConnectionEvent = connectionEvent;
      e._StatusCode = statusCode;
      e._Description = description;
      try {
        OnConnectionStatus(this, e);
      }
      catch (Exception __ex) {
        MailException _ex = new MailException(__ex, -1, "An unhandled error occurred in the ConnectionStatus event handler: " + __ex.Message);
        // ReportEventError invokes OnError without its own try/catch, so an exception thrown by
        // the Error handler at this point escapes this catch block to whoever called Fire*.
        ReportEventError(_ex);
        obj.SetEventError(_ex);
      }
    }
  }

  [EditorBrowsable(EditorBrowsableState.Never)]
  public void FireEndTransfer(int direction) {
    if (OnEndTransfer != null)
    {
      PopEndTransferEventArgs e = new PopEndTransferEventArgs();
      e.Charset = obj.GetCharset();
      e._Direction = direction;
      try {
        OnEndTransfer(this, e);
      }
      catch (Exception __ex) {
        MailException _ex = new MailException(__ex, -1, "An unhandled error occurred in the EndTransfer event handler: " + __ex.Message);
        ReportEventError(_ex);
        obj.SetEventError(_ex);
      }
    }
  }

  [EditorBrowsable(EditorBrowsableState.Never)]
  public void FireError(int errorCode, string description) {
    if (OnError != null)
    {
      PopErrorEventArgs e = new PopErrorEventArgs();
      e.Charset = obj.GetCharset();
      e._ErrorCode = errorCode;
      e._Description = description;
      try {
        OnError(this, e);
      }
      catch (Exception __ex) {
        MailException _ex = new MailException(__ex, -1, "An unhandled error occurred in the Error event handler: " + __ex.Message);
        obj.SetEventError(_ex);
      }
    }
  }

  [EditorBrowsable(EditorBrowsableState.Never)]
  public void FireHeader(string field, string value) {
    if (OnHeader != null)
    {
      PopHeaderEventArgs e = new PopHeaderEventArgs();
      e.Charset = obj.GetCharset();
      e._Field = field;
      e._Value = value;
      try {
        OnHeader(this, e);
      }
      catch (Exception __ex) {
        MailException _ex = new MailException(__ex, -1, "An unhandled error occurred in the Header event handler: " + __ex.Message);
        ReportEventError(_ex);
        obj.SetEventError(_ex);
      }
    }
  }

  [EditorBrowsable(EditorBrowsableState.Never)]
  public void FireMessageList(int messageNumber, string messageUID, int messageSize) {
    if (OnMessageList != null)
    {
      PopMessageListEventArgs e = new PopMessageListEventArgs();
      e.Charset = obj.GetCharset();
      e._MessageNumber = messageNumber;
      e._MessageUID = messageUID;
      e._MessageSize = messageSize;
      try {
        OnMessageList(this, e);
      }
      catch (Exception __ex) {
        MailException _ex = new MailException(__ex, -1, "An unhandled error occurred in the MessageList event handler: " + __ex.Message);
        ReportEventError(_ex);
        obj.SetEventError(_ex);
      }
    }
  }

  [EditorBrowsable(EditorBrowsableState.Never)]
  public void FirePITrail(int direction, string message) {
    if (OnPITrail != null)
    {
      PopPITrailEventArgs e = new PopPITrailEventArgs();
      e.Charset = obj.GetCharset();
      e._Direction = direction;
      e._Message = message;
      try {
        OnPITrail(this, e);
      }
      catch (Exception __ex) {
        MailException _ex = new MailException(__ex, -1, "An unhandled error occurred in the PITrail event handler: " + __ex.Message);
        ReportEventError(_ex);
        obj.SetEventError(_ex);
      }
    }
  }

  [EditorBrowsable(EditorBrowsableState.Never)]
  public void FireSSLServerAuthentication(byte[] certEncoded, string certSubject, string certIssuer, string status, bool[] accept) {
    if (OnSSLServerAuthentication != null)
    {
      PopSSLServerAuthenticationEventArgs e = new PopSSLServerAuthenticationEventArgs();
      e.Charset = obj.GetCharset();
      // The certificate bytes are assigned by reference, so the handler sees the same array the
      // client passed.
      e._CertEncodedB = certEncoded;
      e._CertSubject = certSubject;
      e._CertIssuer = certIssuer;
      e._Status = status;
      e._Accept = accept[0];
      try {
        OnSSLServerAuthentication(this, e);
      }
      catch (Exception __ex) {
        MailException _ex = new MailException(__ex, -1, "An unhandled error occurred in the SSLServerAuthentication event handler: " + __ex.Message);
        ReportEventError(_ex);
        obj.SetEventError(_ex);
      }
      // The write-back sits after the try/catch, so a value the handler set before throwing still
      // reaches the client. With no handler attached, the whole block is skipped and accept[0]
      // keeps the client's value.
      accept[0] = e._Accept;
    }
  }

  [EditorBrowsable(EditorBrowsableState.Never)]
  public void FireSSLStatus(string message) {
    if (OnSSLStatus != null)
    {
      PopSSLStatusEventArgs e = new PopSSLStatusEventArgs();
      e.Charset = obj.GetCharset();
      e._Message = message;
      try {
        OnSSLStatus(this, e);
      }
      catch (Exception __ex) {
        MailException _ex = new MailException(__ex, -1, "An unhandled error occurred in the SSLStatus event handler: " + __ex.Message);
        ReportEventError(_ex);
        obj.SetEventError(_ex);
      }
    }
  }

  [EditorBrowsable(EditorBrowsableState.Never)]
  public void FireStartTransfer(int direction) {
    if (OnStartTransfer != null)
    {
      PopStartTransferEventArgs e = new PopStartTransferEventArgs();
      e.Charset = obj.GetCharset();
      e._Direction = direction;
      try {
        OnStartTransfer(this, e);
      }
      catch (Exception __ex) {
        MailException _ex = new MailException(__ex, -1, "An unhandled error occurred in the StartTransfer event handler: " + __ex.Message);
        ReportEventError(_ex);
        obj.SetEventError(_ex);
      }
    }
  }

  [EditorBrowsable(EditorBrowsableState.Never)]
  public void FireTransfer(int direction, long bytesTransferred, int percentDone, byte[] text, bool EOL) {
    if (OnTransfer != null)
    {
      PopTransferEventArgs e = new PopTransferEventArgs();
      e.Charset = obj.GetCharset();
      e._Direction = direction;
      e._BytesTransferred = bytesTransferred;
      e._PercentDone = percentDone;
      e._TextB = text;
      e._EOL = EOL;
      try {
        OnTransfer(this, e);
      }
      catch (Exception __ex) {
        MailException _ex = new MailException(__ex, -1, "An unhandled error occurred in the Transfer event handler: " + __ex.Message);
        ReportEventError(_ex);
        obj.SetEventError(_ex);
      }
    }
  }

  #pragma warning disable
  /// <summary>
  /// Raises OnError for a failure inside another event's handler. Unlike FireError, it leaves
  /// Charset unset on the args and lets exceptions from the Error handler propagate.
  /// </summary>
  private void ReportEventError(MailException ce) {
    if (OnError != null) {
      PopErrorEventArgs e = new PopErrorEventArgs();
      e._ErrorCode = ce.ErrorCode();
      e._Description = ce.GetDescription();
      OnError(this, e);
    }
  }
  #pragma warning restore

  /// <summary>
  /// The *Completed events are raised from the thread-pool task of the matching *Async method, not
  /// from the thread that started it. Their args carry an error code and description only when a
  /// MailException occurred.
  /// </summary>
  public delegate void OnConnectCompletedHandler(object sender, PopAsyncCompletedEventArgs e);
  public event OnConnectCompletedHandler ConnectCompleted;
  public delegate void OnConnectionStatusHandler(object sender, PopConnectionStatusEventArgs e);
  [Description("Fired to indicate changes in connection state.")]
  public event OnConnectionStatusHandler OnConnectionStatus;
  public delegate void OnDeleteCompletedHandler(object sender, PopAsyncCompletedEventArgs e);
  public event OnDeleteCompletedHandler DeleteCompleted;
  public delegate void OnDisconnectCompletedHandler(object sender, PopAsyncCompletedEventArgs e);
  public event OnDisconnectCompletedHandler DisconnectCompleted;
  public delegate void OnEndTransferHandler(object sender, PopEndTransferEventArgs e);
  [Description("Fired when the message completes transferring.")]
  public event OnEndTransferHandler OnEndTransfer;
  public delegate void OnErrorHandler(object sender, PopErrorEventArgs e);
  [Description("Information about errors during data delivery.")]
  public event OnErrorHandler OnError;
  public delegate void OnHeaderHandler(object sender, PopHeaderEventArgs e);
  [Description("Fired for every message header being retrieved.")]
  public event OnHeaderHandler OnHeader;
  public delegate void OnListMessageSizesCompletedHandler(object sender, PopAsyncCompletedEventArgs e);
  public event OnListMessageSizesCompletedHandler ListMessageSizesCompleted;
  public delegate void OnListMessageUIDsCompletedHandler(object sender, PopAsyncCompletedEventArgs e);
  public event OnListMessageUIDsCompletedHandler ListMessageUIDsCompleted;
  public delegate void OnLocalizeDateCompletedHandler(object sender, PopAsyncCompletedEventArgs e);
  public event OnLocalizeDateCompletedHandler LocalizeDateCompleted;
  public delegate void OnMessageListHandler(object sender, PopMessageListEventArgs e);
  [Description("Fired for every message listed by ListMessageSizes and/or ListMessageUIDs .")]
  public event OnMessageListHandler OnMessageList;
  public delegate void OnPITrailHandler(object sender, PopPITrailEventArgs e);
  [Description("Traces the commands sent to the mail server, and the respective replies.")]
  public event OnPITrailHandler OnPITrail;
  public delegate void OnRetrieveCompletedHandler(object sender, PopAsyncCompletedEventArgs e);
  public event OnRetrieveCompletedHandler RetrieveCompleted;
  public delegate void OnRetrieveHeadersCompletedHandler(object sender, PopAsyncCompletedEventArgs e);
  public event OnRetrieveHeadersCompletedHandler RetrieveHeadersCompleted;
  public delegate void OnSSLServerAuthenticationHandler(object sender, PopSSLServerAuthenticationEventArgs e);
  [Description("Fired after the server presents its certificate to the client.")]
  public event OnSSLServerAuthenticationHandler OnSSLServerAuthentication;
  public delegate void OnSSLStatusHandler(object sender, PopSSLStatusEventArgs e);
  [Description("Shows the progress of the secure connection.")]
  public event OnSSLStatusHandler OnSSLStatus;
  public delegate void OnSetMessageStreamCompletedHandler(object sender, PopAsyncCompletedEventArgs e);
  public event OnSetMessageStreamCompletedHandler SetMessageStreamCompleted;
  public delegate void OnStartTransferHandler(object sender, PopStartTransferEventArgs e);
  [Description("Fired when the message starts transferring.")]
  public event OnStartTransferHandler OnStartTransfer;
  public delegate void OnTransferHandler(object sender, PopTransferEventArgs e);
  [Description("Fired while the message gets transferred from MailServer .")]
  public event OnTransferHandler OnTransfer;

  /// <summary>
  /// Gets or sets an object that can be used to synchronize access to this component.
  /// </summary>
  [Description("Gets or sets an object that can be used to synchronize access to this component.")]
  public object SyncRoot {
    // Reads and replaces the client's synchronization object. Initially this is the lock object
    // created in the constructor.
    get { return obj.GetSyncRoot(); }
    set { obj.SetSyncRoot(value); }
  }

  /// <summary>
  /// The authentication mechanism to be used when connecting to the mail server.
  /// </summary>
  [DefaultValue(PopAuthMechanisms.amUserPassword), Category("POP"), Description("The authentication mechanism to be used when connecting to the mail server.")]
  public PopAuthMechanisms AuthMechanism {
    get { 
      try {
        // AuthMechanism is stored in the client's RetryCount slot. The enum is cast to and from
        // int, so a value outside the enum's range round-trips as a bare number.
        return (PopAuthMechanisms)obj.GetRetryCount();
      }
      catch(MailException _e) {
        throw new IPWorksPopException(_e);
      }
    }
    set { 
      try {
        obj.SetRetryCount((int)value);
      }
      catch(MailException _e) {
        throw new IPWorksPopException(_e);
      }
    }
  }

  /// <summary>
  /// Used to send additional commands directly to the server.
  /// </summary>
  [DefaultValue(""), Category("POP"), Description("Used to send additional commands directly to the server.")]
  public string Command {
    // Write-only in effect: the getter always returns "". The try/catch here can never catch
    // anything.
    get { 
      try {
        return ""; //always write-only
      }
      catch(MailException _e) {
        throw new IPWorksPopException(_e);
      }
    }
    set { 
      try {
        // Each assignment sends the value to the server at once through SendRawCommand. The reply
        // is read from LastReply.
        obj.SendRawCommand(value);
      }
      catch(MailException _e) {
        throw new IPWorksPopException(_e);
      }
    }
  }

  /// <summary>
  /// Shows whether the component is connected.
  /// </summary>
  [DefaultValue(false), Category("POP"), Description("Shows whether the component is connected.")]
  public bool Connected {
    get { 
      try {
        // Reads IsConnected2. Assigning true or false passes that value to the client's
        // ConnectInternal.
        return obj.IsConnected2();
      }
      catch(MailException _e) {
        throw new IPWorksPopException(_e);
      }
    }
    set { 
      try {
        obj.ConnectInternal(value);
      }
      catch(MailException _e) {
        throw new IPWorksPopException(_e);
      }
    }
  }

  /// <summary>
  /// A set of properties related to firewall access.
  /// </summary>
  [Category("POP"), Description("A set of properties related to firewall access.")]
  public Firewall Firewall {
    get { 
      try {
        FirewallSettings _z = obj.GetFirewall();
        // A new Firewall wrapper is created on every get, so two reads return different objects
        // over the same settings. A null from the client stays null.
        return _z == null ? null : new Firewall(_z);
      }
      catch(MailException _e) {
        throw new IPWorksPopException(_e);
      }
    }
    set { 
      try {
        // Unwrap hands the client the inner settings object. Null passes through as null.
        obj.SetFirewall(value == null ? null : value.Unwrap());
      }
      catch(MailException _e) {
        throw new IPWorksPopException(_e);
      }
    }
  }
  /// <summary>
  /// Designer serialization hook: the Firewall property is persisted only when the getter returns a
  /// non-null object.
  /// </summary>
  [EditorBrowsable(EditorBrowsableState.Never)]
  private bool ShouldSerializeFirewall() {
    return this.Firewall != null;
  }

  /// <summary>
  /// The current status of the component.
  /// </summary>
  [DefaultValue(true), Category("POP"), Description("The current status of the component.")]
  public bool Idle {
    // Read-only; it reports the client's IsIdle state.
    get { 
      try {
        return obj.IsIdle();
      }
      catch(MailException _e) {
        throw new IPWorksPopException(_e);
      }
    }
  }

  /// <summary>
  /// Instructs the component to include the headers in the MessageText and LocalFile.
  /// </summary>
  [DefaultValue(false), Category("POP"), Description("Instructs the component to include the headers in the MessageText and LocalFile.")]
  public bool IncludeHeaders {
    get { 
      try {
        return obj.GetIncludeHeaders();
      }
      catch(MailException _e) {
        throw new IPWorksPopException(_e);
      }
    }
    set { 
      try {
        obj.SetIncludeHeaders(value);
      }
      catch(MailException _e) {
        throw new IPWorksPopException(_e);
      }
    }
  }

  /// <summary>
  /// The last reply from the server.
  /// </summary>
  [DefaultValue(""), Category("POP"), Description("The last reply from the server.")]
  public string LastReply {
    get { 
      try {
        // Holds only the most recent reply. Each command or operation overwrites it.
        return obj.GetResponse();
      }
      catch(MailException _e) {
        throw new IPWorksPopException(_e);
      }
    }
  }

  /// <summary>
  /// The path to a local file for downloading the message body.  If the file exists, it is overwritten (optional).
  /// </summary>
  [DefaultValue(""), Category("POP"), Description("The path to a local file for downloading the message body.  If the file exists, it is overwritten (optional).")]
  public string LocalFile {
    get { 
      try {
        // Empty means no local file is used. The constructor seeds it to "".
        return obj.GetFilePath();
      }
      catch(MailException _e) {
        throw new IPWorksPopException(_e);
      }
    }
    set { 
      try {
        obj.SetFilePath(value);
      }
      catch(MailException _e) {
        throw new IPWorksPopException(_e);
      }
    }
  }

  /// <summary>
  /// The name of the local host or user-assigned IP interface through which connections are initiated or accepted.
  /// </summary>
  [DefaultValue(""), Category("POP"), Description("The name of the local host or user-assigned IP interface through which connections are initiated or accepted.")]
  public string LocalHost {
    get { 
      try {
        // Passed straight to the client; this class does no validation.
        return obj.GetLocalHost();
      }
      catch(MailException _e) {
        throw new IPWorksPopException(_e);
      }
    }
    set { 
      try {
        obj.SetLocalHost(value);
      }
      catch(MailException _e) {
        throw new IPWorksPopException(_e);
      }
    }
  }

  /// <summary>
  /// The server port for POP (default 110).
  /// </summary>
  [DefaultValue(110), Category("POP"), Description("The server port for POP (default 110).")]
  public int MailPort {
    get { 
      try {
        // The getter reads GetPort5, while the setter writes through the client's ConnectOnPort.
        return obj.GetPort5();
      }
      catch(MailException _e) {
        throw new IPWorksPopException(_e);
      }
    }
    set { 
      try {
        obj.ConnectOnPort(value);
      }
      catch(MailException _e) {
        throw new IPWorksPopException(_e);
      }
    }
  }

  /// <summary>
  /// The name or address of a mail server (internet post office server).
  /// </summary>
  [DefaultValue(""), Category("POP"), Description("The name or address of a mail server (internet post office server).")]
  public string MailServer {
    get { 
      try {
        // The getter reads GetHostName while the setter writes SetServer, so the value may not
        // round-trip exactly if the client alters it.
        return obj.GetHostName();
      }
      catch(MailException _e) {
        throw new IPWorksPopException(_e);
      }
    }
    set { 
      try {
        obj.SetServer(value);
      }
      catch(MailException _e) {
        throw new IPWorksPopException(_e);
      }
    }
  }

  /// <summary>
  /// The maximum number of message lines besides headers to retrieve.
  /// </summary>
  [DefaultValue(0), Category("POP"), Description("The maximum number of message lines besides headers to retrieve.")]
  public int MaxLines {
    get { 
      try {
        // Seeded to 0 by the constructor.
        return obj.GetTopLines();
      }
      catch(MailException _e) {
        throw new IPWorksPopException(_e);
      }
    }
    set { 
      try {
        obj.SetTopLines(value);
      }
      catch(MailException _e) {
        throw new IPWorksPopException(_e);
      }
    }
  }

  /// <summary>
  /// Provides the raw message content.
  /// </summary>
  [Category("POP"), Description("Provides the raw message content.")]
  public byte[] MessageB {
    get { 
      try {
        // Returns the client's byte array for the current message, without decoding.
        return obj.GetMessageData();
      }
      catch(MailException _e) {
        throw new IPWorksPopException(_e);
      }
    }
  }

  /// <summary>
  /// Provides the raw message content.
  /// </summary>
  [DefaultValue(""), Category("POP"), Description("Provides the raw message content.")]
  public string Message {
    get { 
      try {
        // Decodes the same bytes MessageB returns, using the client's current charset. Changing
        // the charset between reads changes the resulting string.
        return TextCodec.DecodeString(obj.GetMessageData(), obj.GetCharset());
      }
      catch(MailException _e) {
        throw new IPWorksPopException(_e);
      }
    }
  }

  /// <summary>
  /// The value of the CC header of the last retrieved message.
  /// </summary>
  [DefaultValue(""), Category("POP"), Description("The value of the CC header of the last retrieved message.")]
  public string MessageCc {
    get { 
      try {
        // This and the other Message* header getters read fields of the last retrieved message
        // from the client. They perform no network call.
        return obj.GetCc();
      }
      catch(MailException _e) {
        throw new IPWorksPopException(_e);
      }
    }
  }

  /// <summary>
  /// The number of messages in the mailbox.
  /// </summary>
  [DefaultValue(0), Category("POP"), Description("The number of messages in the mailbox.")]
  public int MessageCount {
    get { 
      try {
        // Read-only; the count comes from the client's state.
        return obj.GetMessageCount();
      }
      catch(MailException _e) {
        throw new IPWorksPopException(_e);
      }
    }
  }

  /// <summary>
  /// The value of the date header of the last retrieved message.
  /// </summary>
  [DefaultValue(""), Category("POP"), Description("The value of the date header of the last retrieved message.")]
  public string MessageDate {
    get { 
      try {
        return obj.GetDate();
      }
      catch(MailException _e) {
        throw new IPWorksPopException(_e);
      }
    }
  }

  /// <summary>
  /// The value of the from header of the last retrieved message.
  /// </summary>
  [DefaultValue(""), Category("POP"), Description("The value of the from header of the last retrieved message.")]
  public string MessageFrom {
    get { 
      try {
        return obj.GetFrom();
      }
      catch(MailException _e) {
        throw new IPWorksPopException(_e);
      }
    }
  }

  /// <summary>
  /// Collection of the message headers as retrieved from the server.
  /// </summary>
  [Category("POP"), Description("Collection of the message headers as retrieved from the server.")]
  public HeaderList MessageHeaders {
    get { 
      try {
        // A new HeaderList is built on every read from the client's headers. The second argument
        // is true here and for MessageRecipients.
        return new HeaderList(obj.GetHeaders(), true);
      }
      catch(MailException _e) {
        throw new IPWorksPopException(_e);
      }
    }
  }

  /// <summary>
  /// A string representation of the full headers of the message as retrieved from the server.
  /// </summary>
  [DefaultValue(""), Category("POP"), Description("A string representation of the full headers of the message as retrieved from the server.")]
  public string MessageHeadersString {
    get { 
      try {
        // The raw text form of the same headers that MessageHeaders returns as a collection.
        return obj.GetHeadersText();
      }
      catch(MailException _e) {
        throw new IPWorksPopException(_e);
      }
    }
  }

  /// <summary>
  /// Current (selected) message.
  /// </summary>
  [DefaultValue(1), Category("POP"), Description("Current (selected) message.")]
  public int MessageNumber {
    get { 
      try {
        // Seeded to 1 by the constructor. Retrieve, RetrieveHeaders and Delete operate on the
        // message selected here.
        return obj.GetMessageNumber();
      }
      catch(MailException _e) {
        throw new IPWorksPopException(_e);
      }
    }
    set { 
      try {
        obj.SetMessageNumber(value);
      }
      catch(MailException _e) {
        throw new IPWorksPopException(_e);
      }
    }
  }

  /// <summary>
  /// A collection of recipients for the current message.
  /// </summary>
  [Category("POP"), Description("A collection of recipients for the current message.")]
  public MessageRecipientList MessageRecipients {
    get { 
      try {
        // Built fresh on each read, like MessageHeaders, so the list reflects the client's
        // recipients at the moment of the read.
        return new MessageRecipientList(obj.GetRecipients(), true);
      }
      catch(MailException _e) {
        throw new IPWorksPopException(_e);
      }
    }
  }

  /// <summary>
  /// The value of the Reply-To header of the last retrieved message.
  /// </summary>
  [DefaultValue(""), Category("POP"), Description("The value of the Reply-To header of the last retrieved message.")]
  public string MessageReplyTo {
    get { 
      try {
        return obj.GetReplyTo();
      }
      catch(MailException _e) {
        throw new IPWorksPopException(_e);
      }
    }
  }

  /// <summary>
  /// The size in bytes of the current message.
  /// </summary>
  [DefaultValue(0), Category("POP"), Description("The size in bytes of the current message.")]
  public int MessageSize {
    get { 
      try {
        // An int, unlike TotalSize, which is a long.
        return obj.GetMessageSize();
      }
      catch(MailException _e) {
        throw new IPWorksPopException(_e);
      }
    }
  }

  /// <summary>
  /// The value of the Subject header of the last retrieved message.
  /// </summary>
  [DefaultValue(""), Category("POP"), Description("The value of the Subject header of the last retrieved message.")]
  public string MessageSubject {
    get { 
      try {
        return obj.GetSubject();
      }
      catch(MailException _e) {
        throw new IPWorksPopException(_e);
      }
    }
  }

  /// <summary>
  /// The full text of the message as retrieved from the server.
  /// </summary>
  [DefaultValue(""), Category("POP"), Description("The full text of the message as retrieved from the server.")]
  public string MessageText {
    get { 
      try {
        // Text form supplied by the client's GetMessageText. It is separate from Message, which
        // this class decodes from the raw bytes.
        return obj.GetMessageText();
      }
      catch(MailException _e) {
        throw new IPWorksPopException(_e);
      }
    }
  }

  /// <summary>
  /// The value of the To header of the last retrieved message.
  /// </summary>
  [DefaultValue(""), Category("POP"), Description("The value of the To header of the last retrieved message.")]
  public string MessageTo {
    get { 
      try {
        return obj.GetTo();
      }
      catch(MailException _e) {
        throw new IPWorksPopException(_e);
      }
    }
  }

  /// <summary>
  /// The unique identifier of the message as specified by the server.
  /// </summary>
  [DefaultValue(""), Category("POP"), Description("The unique identifier of the message as specified by the server.")]
  public string MessageUID {
    get { 
      try {
        // Read from the client's GetUniqueId for the current message.
        return obj.GetUniqueId();
      }
      catch(MailException _e) {
        throw new IPWorksPopException(_e);
      }
    }
  }

  /// <summary>
  /// The password for the mailbox user.
  /// </summary>
  [DefaultValue(""), Category("POP"), Description("The password for the mailbox user.")]
  public string Password {
    get { 
      try {
        // The getter returns whatever string is stored in the client.
        return obj.GetPassword();
      }
      catch(MailException _e) {
        throw new IPWorksPopException(_e);
      }
    }
    set { 
      try {
        obj.SetPassword(value);
      }
      catch(MailException _e) {
        throw new IPWorksPopException(_e);
      }
    }
  }

  /// <summary>
  /// Instructs the component to unconditionally accept the server certificate that matches the supplied certificate.
  /// </summary>
  [Category("POP"), Description("Instructs the component to unconditionally accept the server certificate that matches the supplied certificate.")]
  public Certificate SSLAcceptServerCert {
    get { 
      try {
        // Stored in the client's SslCertificate slot. The getter wraps it in a new Certificate on
        // each read, and null maps to null.
        Certificate2 _z = obj.GetSslCertificate();
        return _z == null ? null : new Certificate(_z);
      }
      catch(MailException _e) {
        throw new IPWorksPopException(_e);
      }
    }
    set { 
      try {
        obj.SetSslCertificate(value == null ? null : value.Unwrap());
      }
      catch(MailException _e) {
        throw new IPWorksPopException(_e);
      }
    }
  }
  [EditorBrowsable(EditorBrowsableState.Never)]
  private bool ShouldSerializeSSLAcceptServerCert() {
    // Persisted by the designer only when a certificate is set.
    return SSLAcceptServerCert != null;
  }

  /// <summary>
  /// The certificate to be used during SSL negotiation.
  /// </summary>
  [Category("POP"), Description("The certificate to be used during SSL negotiation.")]
  public Certificate SSLCert {
    get { 
      try {
        // SSLCert is kept in the client's State slot through GetState and SetState. Each read
        // wraps it in a new Certificate.
        Certificate2 _z = obj.GetState();
        return _z == null ? null : new Certificate(_z);
      }
      catch(MailException _e) {
        throw new IPWorksPopException(_e);
      }
    }
    set { 
      try {
        obj.SetState(value == null ? null : value.Unwrap());
      }
      catch(MailException _e) {
        throw new IPWorksPopException(_e);
      }
    }
  }
  [EditorBrowsable(EditorBrowsableState.Never)]
  private bool ShouldSerializeSSLCert() {
    return SSLCert != null;
  }

  /// <summary>
  /// Whether TLS/SSL is enabled.
  /// </summary>
  [DefaultValue(false), Category("POP"), Description("Whether TLS/SSL is enabled.")]
  public bool SSLEnabled {
    get { 
      try {
        // Forwarded to the client's IsSslEnabled and SetSslEnabled.
        return obj.IsSslEnabled();
      }
      catch(MailException _e) {
        throw new IPWorksPopException(_e);
      }
    }
    set { 
      try {
        obj.SetSslEnabled(value);
      }
      catch(MailException _e) {
        throw new IPWorksPopException(_e);
      }
    }
  }

  /// <summary>
  /// The server certificate for the last established connection.
  /// </summary>
  [Category("POP"), Description("The server certificate for the last established connection.")]
  public Certificate SSLServerCert {
    get { 
      try {
        // Read-only; wraps the certificate the client holds from its last established connection.
        Certificate2 _z = obj.GetServerCertificate();
        return _z == null ? null : new Certificate(_z);
      }
      catch(MailException _e) {
        throw new IPWorksPopException(_e);
      }
    }
  }
  [EditorBrowsable(EditorBrowsableState.Never)]
  private bool ShouldSerializeSSLServerCert() {
    // Always false, so the designer never persists this read-only value.
    return false;
  }

  /// <summary>
  /// Determines how the component starts the SSL negotiation.
  /// </summary>
  [DefaultValue(PopSSLStartModes.sslNone), Category("POP"), Description("Determines how the component starts the SSL negotiation.")]
  public PopSSLStartModes SSLStartMode {
    get { 
      try {
        // Cast from the client's int SSL mode. The constructor seeds that mode with 3.
        return (PopSSLStartModes)obj.GetSslMode();
      }
      catch(MailException _e) {
        throw new IPWorksPopException(_e);
      }
    }
    set { 
      try {
        obj.SetSslMode((int)value);
      }
      catch(MailException _e) {
        throw new IPWorksPopException(_e);
      }
    }
  }

  /// <summary>
  /// A timeout for the component.
  /// </summary>
  [DefaultValue(60), Category("POP"), Description("A timeout for the component.")]
  public int Timeout {
    get { 
      try {
        // Seeded to 60 by the constructor through SetTimeoutCount.
        return obj.GetTimeoutCount();
      }
      catch(MailException _e) {
        throw new IPWorksPopException(_e);
      }
    }
    set { 
      try {
        obj.SetTimeoutCount(value);
      }
      catch(MailException _e) {
        throw new IPWorksPopException(_e);
      }
    }
  }

  /// <summary>
  /// Cumulative size in bytes of messages in the mailbox (including headers).
  /// </summary>
  [DefaultValue(0L), Category("POP"), Description("Cumulative size in bytes of messages in the mailbox (including headers).")]
  public long TotalSize {
    get { 
      try {
        // A long, so a mailbox total above the int range still fits.
        return obj.GetMailboxSize();
      }
      catch(MailException _e) {
        throw new IPWorksPopException(_e);
      }
    }
  }

  /// <summary>
  /// The user identifier for the mailbox.
  /// </summary>
  [DefaultValue(""), Category("POP"), Description("The user identifier for the mailbox.")]
  public string User {
    get { 
      try {
        // The getter reads GetUserName4 and the setter writes SetUserName3; the constructor seeds
        // "".
        return obj.GetUserName4();
      }
      catch(MailException _e) {
        throw new IPWorksPopException(_e);
      }
    }
    set { 
      try {
        obj.SetUserName3(value);
      }
      catch(MailException _e) {
        throw new IPWorksPopException(_e);
      }
    }
  }

  /// <summary>
  /// Sets or retrieves a configuration setting.
  /// </summary>
  public string Config(string configurationString) {
    // NodeID, BuildInfo, MajorVersion and LicenseInfo are answered here before the license check
    // and without the client. Any other string is passed to the client after the check.
    if (configurationString == "NodeID") return NodeIdentity.GetNodeId();
    if (configurationString == "BuildInfo") return "20.0.8131";
    if (configurationString == "MajorVersion") return "20";
    // Uses the current rtk, which may still be null if no key has been set or fetched.
    if (configurationString == "LicenseInfo") return Asn1Codec.LicenseManager.GetLicenseInfo(24, typeof(Pop), rtk, "");
    if (rtk_pass == false) {
      // Same lazy check as every operation below: it runs once per instance, and only if the
      // constructor did not already run it.
      DoLicenseCheck();
      rtk_pass = true;
    }
    try {
      // Unknown keys and setting syntax are interpreted by the client. Its MailException is
      // rethrown as the component's exception type.
      return obj.Config(configurationString);
    }
    catch(MailException _e) {
      throw new IPWorksPopException(_e);
    }
  }

  /// <summary>
  /// Connect to the mail server and initializes a mailbox session.
  /// </summary>
  public void Connect() {
    if (rtk_pass == false) {
      DoLicenseCheck();
      rtk_pass = true;
    }
    try {
      // Connect is carried out by the client's BeginLogin.
      obj.BeginLogin();
    }
    catch(MailException _e) {
      throw new IPWorksPopException(_e);
    }
  }


  /// <summary>
  /// Connect to the mail server and initializes a mailbox session.
  /// </summary>
  public Task ConnectAsync() {
    // The license check runs before the busy test, so a call rejected as busy may still have
    // consumed the one-time check.
    if (rtk_pass == false) {
      DoLicenseCheck();
      rtk_pass = true;
    }
    // Rejects a second async call while one is pending, naming the pending method in the message.
    // Synchronous methods do not consult this field.
    if (asyncMethodName.Length > 0)
    {
      throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
    }
    // Set before Task.Run so a call made right after this method returns already sees the
    // component as busy.
    asyncMethodName = "ConnectAsync";
    return Task.Run
      (
        () => {
          // A MailException is captured rather than rethrown, so the returned Task completes
          // normally and the failure is reported only through ConnectCompleted. Any other
          // exception type faults the Task, though the finally block still runs.
          MailException ex = null;
          try {
            obj.BeginLogin();
          }
          catch (MailException _ex) {
            ex = _ex;
          }
          finally {
            // Cleared before the completion event fires, so a ConnectCompleted handler may start
            // another async call.
            asyncMethodName = "";
            if (this.ConnectCompleted != null) {
              PopAsyncCompletedEventArgs e = new PopAsyncCompletedEventArgs();
              // With no exception, the args keep their defaults, which marks success.
              if (ex != null) {
                e._ErrorCode = ex.ErrorCode();
                e._Description = ex.GetDescription();
              }
              // Raised on the task's thread. If the handler throws, the exception faults the
              // returned Task.
              this.ConnectCompleted(this, e);
            }
          }
        }
      );
  }


  /// <summary>
  /// Delete the current message from the mailbox.
  /// </summary>
  public void Delete() {
    // Removes the message selected by MessageNumber through the client's DeleteMessage.
    if (rtk_pass == false) {
      DoLicenseCheck();
      rtk_pass = true;
    }
    try {
      obj.DeleteMessage();
    }
    catch(MailException _e) {
      throw new IPWorksPopException(_e);
    }
  }


  /// <summary>
  /// Delete the current message from the mailbox.
  /// </summary>
  public Task DeleteAsync() {
    // Same busy guard and completion pattern as ConnectAsync. It reports through DeleteCompleted,
    // and failures do not fault the Task.
    if (rtk_pass == false) {
      DoLicenseCheck();
      rtk_pass = true;
    }
    if (asyncMethodName.Length > 0)
    {
      throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
    }
    asyncMethodName = "DeleteAsync";
    return Task.Run
      (
        () => {
          MailException ex = null;
          try {
            obj.DeleteMessage();
          }
          catch (MailException _ex) {
            ex = _ex;
          }
          finally {
            // Reset in finally, so the busy flag clears on success, on MailException, and on any
            // other exception.
            asyncMethodName = "";
            if (this.DeleteCompleted != null) {
              PopAsyncCompletedEventArgs e = new PopAsyncCompletedEventArgs();
              if (ex != null) {
                e._ErrorCode = ex.ErrorCode();
                e._Description = ex.GetDescription();
              }
              this.DeleteCompleted(this, e);
            }
          }
        }
      );
  }


  /// <summary>
  /// Send a POP 'quit' command to exit gracefully and then disconnects by closing the connection to the mail server.
  /// </summary>
  public void Disconnect() {
    // Delegates to the client's Disconnect. A MailException is rethrown as the component's
    // exception type.
    if (rtk_pass == false) {
      DoLicenseCheck();
      rtk_pass = true;
    }
    try {
      obj.Disconnect();
    }
    catch(MailException _e) {
      throw new IPWorksPopException(_e);
    }
  }


  /// <summary>
  /// Send a POP 'quit' command to exit gracefully and then disconnects by closing the connection to the mail server.
  /// </summary>
  public Task DisconnectAsync() {
    // Same pattern as ConnectAsync, reporting through DisconnectCompleted.
    if (rtk_pass == false) {
      DoLicenseCheck();
      rtk_pass = true;
    }
    if (asyncMethodName.Length > 0)
    {
      throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
    }
    asyncMethodName = "DisconnectAsync";
    return Task.Run
      (
        () => {
          MailException ex = null;
          try {
            obj.Disconnect();
          }
          catch (MailException _ex) {
            ex = _ex;
          }
          finally {
            asyncMethodName = "";
            if (this.DisconnectCompleted != null) {
              PopAsyncCompletedEventArgs e = new PopAsyncCompletedEventArgs();
              if (ex != null) {
                e._ErrorCode = ex.ErrorCode();
                e._Description = ex.GetDescription();
              }
              this.DisconnectCompleted(this, e);
            }
          }
        }
      );
  }


  /// <summary>
  /// This method processes events from the internal message queue until the time specified has elapsed.
  /// </summary>
  public void DoEvents() {
    // Calls the client's WaitBriefly. It takes no duration argument here.
    if (rtk_pass == false) {
      DoLicenseCheck();
      rtk_pass = true;
    }
    try {
      obj.WaitBriefly();
    }
    catch(MailException _e) {
      throw new IPWorksPopException(_e);
    }
  }

  /// <summary>
  /// Interrupt the current method.
  /// </summary>
  public void Interrupt() {
    // Forwards to the client's Interrupt. Its effect on any operation in progress depends on the
    // client.
    if (rtk_pass == false) {
      DoLicenseCheck();
      rtk_pass = true;
    }
    try {
      obj.Interrupt();
    }
    catch(MailException _e) {
      throw new IPWorksPopException(_e);
    }
  }

  /// <summary>
  /// List messages and their sizes in bytes outside of a retrieve headers/message operation
  /// </summary>
  public void ListMessageSizes() {
    // The client's ListMessages is expected to raise MessageList once per message through
    // FireMessageList.
    if (rtk_pass == false) {
      DoLicenseCheck();
      rtk_pass = true;
    }
    try {
      obj.ListMessages();
    }
    catch(MailException _e) {
      throw new IPWorksPopException(_e);
    }
  }


  /// <summary>
  /// List messages and their sizes in bytes outside of a retrieve headers/message operation
  /// </summary>
  public Task ListMessageSizesAsync() {
    // Same pattern as ConnectAsync, reporting through ListMessageSizesCompleted. MessageList
    // events raised during the listing also arrive on the task's thread.
    if (rtk_pass == false) {
      DoLicenseCheck();
      rtk_pass = true;
    }
    if (asyncMethodName.Length > 0)
    {
      throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
    }
    asyncMethodName = "ListMessageSizesAsync";
    return Task.Run
      (
        () => {
          MailException ex = null;
          try {
            obj.ListMessages();
          }
          catch (MailException _ex) {
            ex = _ex;
          }
          finally {
            asyncMethodName = "";
            if (this.ListMessageSizesCompleted != null) {
              PopAsyncCompletedEventArgs e = new PopAsyncCompletedEventArgs();
              if (ex != null) {
                e._ErrorCode = ex.ErrorCode();
                e._Description = ex.GetDescription();
              }
              this.ListMessageSizesCompleted(this, e);
            }
          }
        }
      );
  }


  /// <summary>
  /// List message UIDs outside of a retrieve headers/message operation
  /// </summary>
  public void ListMessageUIDs() {
    // Backed by the client's ListUniqueIds. Results arrive through the MessageList event.
    if (rtk_pass == false) {
      DoLicenseCheck();
      rtk_pass = true;
    }
    try {
      obj.ListUniqueIds();
    }
    catch(MailException _e) {
      throw new IPWorksPopException(_e);
    }
  }


  /// <summary>
  /// List message UIDs outside of a retrieve headers/message operation
  /// </summary>
  public Task ListMessageUIDsAsync() {
    // Same pattern, reporting through ListMessageUIDsCompleted.
    if (rtk_pass == false) {
      DoLicenseCheck();
      rtk_pass = true;
    }
    if (asyncMethodName.Length > 0)
    {
      throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
    }
    asyncMethodName = "ListMessageUIDsAsync";
    return Task.Run
      (
        () => {
          MailException ex = null;
          try {
            obj.ListUniqueIds();
          }
          catch (MailException _ex) {
            ex = _ex;
          }
          finally {
            asyncMethodName = "";
            if (this.ListMessageUIDsCompleted != null) {
              PopAsyncCompletedEventArgs e = new PopAsyncCompletedEventArgs();
              if (ex != null) {
                e._ErrorCode = ex.ErrorCode();
                e._Description = ex.GetDescription();
              }
              this.ListMessageUIDsCompleted(this, e);
            }
          }
        }
      );
  }


  /// <summary>
  /// Convert a date string from the server to the local representation of date/time.
  /// </summary>
  public string LocalizeDate(string dateTime) {
    // The conversion is done by the client's EncodeText, whose string result is returned
    // unchanged.
    if (rtk_pass == false) {
      DoLicenseCheck();
      rtk_pass = true;
    }
    try {
      return obj.EncodeText(dateTime);
    }
    catch(MailException _e) {
      throw new IPWorksPopException(_e);
    }
  }


  /// <summary>
  /// Convert a date string from the server to the local representation of date/time.
  /// </summary>
  public Task<string> LocalizeDateAsync(string dateTime) {
    // Unlike the other async methods, this one returns Task<string> carrying the converted value.
    if (rtk_pass == false) {
      DoLicenseCheck();
      rtk_pass = true;
    }
    if (asyncMethodName.Length > 0)
    {
      throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
    }
    asyncMethodName = "LocalizeDateAsync";
    return Task.Run
      (
        () => {
          MailException ex = null;
          // Stays null when EncodeText throws a MailException, so the Task then completes with
          // null rather than faulting. The error reaches callers only through
          // LocalizeDateCompleted.
          string ret = null;
          try {
            ret = obj.EncodeText(dateTime);
          }
          catch (MailException _ex) {
            ex = _ex;
          }
          finally {
            asyncMethodName = "";
            if (this.LocalizeDateCompleted != null) {
              PopAsyncCompletedEventArgs e = new PopAsyncCompletedEventArgs();
              if (ex != null) {
                e._ErrorCode = ex.ErrorCode();
                e._Description = ex.GetDescription();
              }
              this.LocalizeDateCompleted(this, e);
            }
          }
          // Returned after the finally block has cleared the busy flag and raised the completion
          // event.
          return ret;
        }
      );
  }


  /// <summary>
  /// Reset the current connection.
  /// </summary>
  public void Reset() {
    // No async variant exists; it goes straight to the client's Reset.
    if (rtk_pass == false) {
      DoLicenseCheck();
      rtk_pass = true;
    }
    try {
      obj.Reset();
    }
    catch(MailException _e) {
      throw new IPWorksPopException(_e);
    }
  }

  /// <summary>
  /// Retrieve the next or specific message from the mailbox.
  /// </summary>
  public void Retrieve() {
    // Fetches the message selected by MessageNumber through the client's RetrieveMessage. Results
    // appear in the Message* properties, the LocalFile, or a stream set by SetMessageStream, along
    // with Header and Transfer events.
    if (rtk_pass == false) {
      DoLicenseCheck();
      rtk_pass = true;
    }
    try {
      obj.RetrieveMessage();
    }
    catch(MailException _e) {
      throw new IPWorksPopException(_e);
    }
  }


  /// <summary>
  /// Retrieve the next or specific message from the mailbox.
  /// </summary>
  public Task RetrieveAsync() {
    // Same pattern, reporting through RetrieveCompleted. Transfer and Header events fire on the
    // task's thread.
    if (rtk_pass == false) {
      DoLicenseCheck();
      rtk_pass = true;
    }
    if (asyncMethodName.Length > 0)
    {
      throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
    }
    asyncMethodName = "RetrieveAsync";
    return Task.Run
      (
        () => {
          MailException ex = null;
          try {
            obj.RetrieveMessage();
          }
          catch (MailException _ex) {
            ex = _ex;
          }
          finally {
            asyncMethodName = "";
            if (this.RetrieveCompleted != null) {
              PopAsyncCompletedEventArgs e = new PopAsyncCompletedEventArgs();
              if (ex != null) {
                e._ErrorCode = ex.ErrorCode();
                e._Description = ex.GetDescription();
              }
              this.RetrieveCompleted(this, e);
            }
          }
        }
      );
  }

  /// <summary>
  /// Retrieve the message headers from the next or a specific message.
  /// </summary>
  public void RetrieveHeaders() {
    // Delegates to the client's RetrieveMessageBody.
    if (rtk_pass == false) {
      DoLicenseCheck();
      rtk_pass = true;
    }
    try {
      obj.RetrieveMessageBody();
    }
    catch(MailException _e) {
      throw new IPWorksPopException(_e);
    }
  }


  /// <summary>
  /// Retrieve the message headers from the next or a specific message.
  /// </summary>
  public Task RetrieveHeadersAsync() {
    // Same pattern, reporting through RetrieveHeadersCompleted.
    if (rtk_pass == false) {
      DoLicenseCheck();
      rtk_pass = true;
    }
    if (asyncMethodName.Length > 0)
    {
      throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
    }
    asyncMethodName = "RetrieveHeadersAsync";
    return Task.Run
      (
        () => {
          MailException ex = null;
          try {
            obj.RetrieveMessageBody();
          }
          catch (MailException _ex) {
            ex = _ex;
          }
          finally {
            asyncMethodName = "";
            if (this.RetrieveHeadersCompleted != null) {
              PopAsyncCompletedEventArgs e = new PopAsyncCompletedEventArgs();
              if (ex != null) {
                e._ErrorCode = ex.ErrorCode();
                e._Description = ex.GetDescription();
              }
              this.RetrieveHeadersCompleted(this, e);
            }
          }
        }
      );
  }

  /// <summary>
  /// Write retrieved message body to specified stream.
  /// </summary>
  public void SetMessageStream(System.IO.Stream messageStream) {
    // Wraps the caller's stream with StreamAdapter.FromStream and hands it to the client's
    // OnMessageEvent. This method does not close or dispose the stream.
    if (rtk_pass == false) {
      DoLicenseCheck();
      rtk_pass = true;
    }
    try {
      obj.OnMessageEvent(StreamAdapter.FromStream(messageStream));
    }
    catch(MailException _e) {
      throw new IPWorksPopException(_e);
    }
  }


  /// <summary>
  /// Write retrieved message body to specified stream.
  /// </summary>
  public Task SetMessageStreamAsync(System.IO.Stream messageStream) {
    // The stream is captured by the lambda, so the caller must keep it open until
    // SetMessageStreamCompleted fires.
    if (rtk_pass == false) {
      DoLicenseCheck();
      rtk_pass = true;
    }
    if (asyncMethodName.Length > 0)
    {
      throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
    }
    asyncMethodName = "SetMessageStreamAsync";
    return Task.Run
      (
        () => {
          MailException ex = null;
          try {
            // Same MailException capture and completion reporting as the other async methods.
            obj.OnMessageEvent(StreamAdapter.FromStream(messageStream));
          }
          catch (MailException _ex) {
            ex = _ex;
          }
          finally {
            asyncMethodName = "";
            if (this.SetMessageStreamCompleted != null) {
              PopAsyncCompletedEventArgs e = new PopAsyncCompletedEventArgs();
              if (ex != null) {
                e._ErrorCode = ex.ErrorCode();
                e._Description = ex.GetDescription();
              }
              this.SetMessageStreamCompleted(this, e);
            }
          }
        }
      );
  }

}
}
