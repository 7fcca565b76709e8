using Asn1Codec;
using Support;
using System;

namespace nsoftware.BribeNex {
  using System;
  using System.ComponentModel;
  using System.Reflection;
  using System.IO;
  using System.Threading.Tasks;
  
  /// <summary>
  ///   The Websocket component is used to send and receive data between hosts via Websockets.
  /// </summary>
  public class Websocket : Component, IDataReceiveEvents, ISslEvents {
    
    public delegate void OnConnectedHandler(object sender, WebsocketConnectedEventArgs e);
    public delegate void OnConnectionStatusHandler(object sender, WebsocketConnectionStatusEventArgs e);
    public delegate void OnDataInHandler(object sender, WebsocketDataInEventArgs e);
    public delegate void OnDisconnectedHandler(object sender, WebsocketDisconnectedEventArgs e);
    public delegate void OnErrorHandler(object sender, WebsocketErrorEventArgs e);
    public delegate void OnHeaderHandler(object sender, WebsocketHeaderEventArgs e);
    public delegate void OnLogHandler(object sender, WebsocketLogEventArgs e);
    public delegate void OnReadyToSendHandler(object sender, WebsocketReadyToSendEventArgs e);
    public delegate void OnRedirectHandler(object sender, WebsocketRedirectEventArgs e);
    public delegate void OnSetCookieHandler(object sender, WebsocketSetCookieEventArgs e);
    public delegate void OnSSLServerAuthenticationHandler(object sender, WebsocketSSLServerAuthenticationEventArgs e);
    public delegate void OnSSLStatusHandler(object sender, WebsocketSSLStatusEventArgs e);
    public delegate void OnConnectCompletedHandler(object sender, WebsocketAsyncCompletedEventArgs e);
    public delegate void OnDisconnectCompletedHandler(object sender, WebsocketAsyncCompletedEventArgs e);
    public delegate void OnPingCompletedHandler(object sender, WebsocketAsyncCompletedEventArgs e);
    public delegate void OnSendCompletedHandler(object sender, WebsocketAsyncCompletedEventArgs e);
    public delegate void OnSendFileCompletedHandler(object sender, WebsocketAsyncCompletedEventArgs e);
    public delegate void OnSendTextCompletedHandler(object sender, WebsocketAsyncCompletedEventArgs e);
    public delegate void OnSetReceiveStreamCompletedHandler(object sender, WebsocketAsyncCompletedEventArgs e);
    public delegate void OnSetSendStreamCompletedHandler(object sender, WebsocketAsyncCompletedEventArgs e);
    
    private WebSocketConnection obj = null;
    private Object syncObj = null;
    private string rtk = "";
    private bool rtk_pass = false;
    
    #pragma warning disable
    private Object uiContext = null;
    private static bool IsAndroid;
    private static Assembly UIAssembly;
    #pragma warning restore
    
    /// <summary> 
    ///   Creates a new Websocket instance.
    /// </summary>
    public Websocket() : this("") {
    }
    
    /// <summary> 
    ///   Creates a new Websocket instance using the specified SynchronizationContext for
    ///   UI marshaling.
    /// </summary>
    /// <param name="context">A SynchronizationContext (e.g. DispatcherSynchronizationContext).</param>
    #pragma warning disable
    public Websocket(object context) : this("") {
      uiContext = context;
    }
    #pragma warning restore
    
    #pragma warning disable
    private string asyncMethodName = "";
#pragma warning restore
    /// @cond INTERNAL
    /// <summary> 
    ///   Creates a new Websocket instance.
    /// </summary>
    public Websocket(string rtk) {
      // Defaults are pushed into the connection right away, for example a timeout of 60 seconds. A
      // MailException from any setter is swallowed, so the settings after the failing one are
      // skipped without any notice.
      try {
        syncObj = new Object(); 
        obj = new WebSocketConnection(this, syncObj);
        obj.SetAuthorization("");
        obj.SetAuthScheme(0);
        obj.SetMessageType(0);
        obj.SetFollowRedirects(0);
        obj.SetLocalPort(0);
        obj.SetPassword("");
        obj.SetTimeoutCount(60);
        obj.SetUsername("");
      }
      catch (MailException) {
      }
      
      // The licence is checked only when a non-empty key is passed in. An empty or null key leaves
      // rtk_pass false, so the check is put off until the first public method runs.
      if (rtk != null && rtk.Length > 0) {
        this.rtk = rtk;
        DoLicenseCheck();
        // rtk_pass is set whether or not the check threw, because DoLicenseCheck catches the
        // LicenseException itself. After this the instance never checks again.
        rtk_pass = true;
      }
    }
    
    
    private void MyDispose() {
      obj.Dispose();
    }
    
    
    /// <summary>
    /// MyDispose runs before base disposal, and the finally block makes sure base.Dispose still
    /// runs if disposing the connection throws.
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
    /// Product code 20 goes with the runtime key. A failed check is reported through
    /// ShowTrialDialog and then marked as passed, so it never stops later calls.
    /// </summary>
    private void DoLicenseCheck() {
      try {
        LicenseManager.CheckLicense(20, typeof(Websocket), rtk);
      }
      catch (LicenseException ex) {
        string appName = "BribeNex 2020 (Websocket)";
        string errMsg = ex.Message;
        ShowTrialDialog(errMsg, appName);
        // Because of this line, every caller's own "rtk_pass = true" is redundant when the check
        // fails. Callers still set it so it also holds when the check succeeds.
        rtk_pass = true;
      }
    }
    
    private void ShowTrialDialog(string error, string title) {
    }
    
    /// @endcond
    /// <summary>
    ///   Runtime license key (derived automatically from the development license).
    /// </summary>
    [DefaultValue("")]
    [Category("WebSocket")]
    [Description("Runtime license key (derived automatically from the development license).")]
    public string RuntimeLicense {
      // When no key is set, the getter asks the licence manager for one and caches it in rtk. Any
      // failure there is ignored, and the getter returns "" when no key comes back.
      get
      {
        if (rtk != null && rtk.Length > 0) {
          return rtk;
        }
        else {
          try {
            int retCode = 0;
            rtk = LicenseManager.GetLicenseKey(20, typeof(Websocket), ref retCode);
          }
          catch (Exception) {
          }
          
          if (rtk != null) {
            return rtk;
          }
        }
        return "";
      }
      set
      {
        // Null or empty assignments are ignored, so an existing key cannot be cleared with "".
        // Only the value "-" sets rtk to null, which makes the next get look the key up again.
        if (value != null && value.Length > 0) {
          rtk = value;
        }
        
        if (value == "-") {
          rtk = null;
        }
      }
    }
    
    /// <summary>
    ///   Information about the component. Click to visit the product web page.
    /// </summary>
    [Description("Information about the component. Click to visit the product web page.")]
    [DefaultValue("BribeNex 2020 - www.nsoftware.com")]
    public string About {
      get { return "BribeNex 2020 [Build 8131]"; }
      set { }
    }
    
    /// <summary>
    ///   Fired immediately after a connection completes (or fails).
    /// </summary>
    [Description("Fired immediately after a connection completes (or fails).")]
    public event OnConnectedHandler OnConnected;
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireConnected(int statusCode, string description) {
      // The event arguments are built only when someone has subscribed. The charset is copied in
      // so that handlers decode text the same way outgoing DataToSend encodes it.
      if (OnConnected != null) {
        WebsocketConnectedEventArgs e = new WebsocketConnectedEventArgs();
        e.Charset = obj.GetCharset();
        e._StatusCode = statusCode;
        e._Description = description;
        // An exception thrown by a handler is not allowed to escape into the connection's event
        // loop. It is wrapped with code -1, reported through OnError, and kept as the connection's
        // last error.
        try {
          OnConnected(this, e);
        } catch (Exception ce) {
          MailException exception = new MailException(ce, -1, "An unhandled error occurred in the Connected event handler: " + ce.Message);
          ReportEventError(exception);
          obj.SetLastError(exception);
        }
      }
    }
    
    /// <summary>
    ///   Fired to indicate changes in connection state.
    /// </summary>
    [Description("Fired to indicate changes in connection state.")]
    public event OnConnectionStatusHandler OnConnectionStatus;
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireConnectionStatus(string connectionEvent, int statusCode, string description) {
      if (OnConnectionStatus != null) {
        WebsocketConnectionStatusEventArgs e = new WebsocketConnectionStatusEventArgs();
        e.Charset = obj.GetCharset();
        e._ConnectionEvent = connectionEvent;
        e._StatusCode = statusCode;
        e._Description = description;
        try {
          OnConnectionStatus(this, e);
        } catch (Exception ce) {
          MailException exception = new MailException(ce, -1, "An unhandled error occurred in the ConnectionStatus event handler: " + ce.Message);
          ReportEventError(exception);
          obj.SetLastError(exception);
        }
      }
    }
    
    /// <summary>
    ///   Fired when data is received.
    /// </summary>
    [Description("Fired when data is received.")]
    public event OnDataInHandler OnDataIn;
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireDataIn(int dataFormat, byte[] text, bool EOM) {
      if (OnDataIn != null) {
        WebsocketDataInEventArgs e = new WebsocketDataInEventArgs();
        e.Charset = obj.GetCharset();
        e._DataFormat = dataFormat;
        e._TextB = text;
        e._EOM = EOM;
        try {
          OnDataIn(this, e);
        } catch (Exception ce) {
          MailException exception = new MailException(ce, -1, "An unhandled error occurred in the DataIn event handler: " + ce.Message);
          ReportEventError(exception);
          obj.SetLastError(exception);
        }
      }
    }
    
    /// <summary>
    ///   Fired when a connection is closed.
    /// </summary>
    [Description("Fired when a connection is closed.")]
    public event OnDisconnectedHandler OnDisconnected;
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireDisconnected(int statusCode, string description) {
      if (OnDisconnected != null) {
        WebsocketDisconnectedEventArgs e = new WebsocketDisconnectedEventArgs();
        e.Charset = obj.GetCharset();
        e._StatusCode = statusCode;
        e._Description = description;
        try {
          OnDisconnected(this, e);
        } catch (Exception ce) {
          MailException exception = new MailException(ce, -1, "An unhandled error occurred in the Disconnected event handler: " + ce.Message);
          ReportEventError(exception);
          obj.SetLastError(exception);
        }
      }
    }
    
    /// <summary>
    ///   Information about errors during data delivery.
    /// </summary>
    [Description("Information about errors during data delivery.")]
    public event OnErrorHandler OnError;
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireError(int errorCode, string description) {
      if (OnError != null) {
        WebsocketErrorEventArgs e = new WebsocketErrorEventArgs();
        e.Charset = obj.GetCharset();
        e._ErrorCode = errorCode;
        e._Description = description;
        try {
          OnError(this, e);
        } catch (Exception ce) {
          MailException exception = new MailException(ce, -1, "An unhandled error occurred in the Error event handler: " + ce.Message);
          obj.SetLastError(exception);
        }
      }
    }
    
    /// <summary>
    ///   Fired every time a header line comes in.
    /// </summary>
    [Description("Fired every time a header line comes in.")]
    public event OnHeaderHandler OnHeader;
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireHeader(string field, string value) {
      if (OnHeader != null) {
        WebsocketHeaderEventArgs e = new WebsocketHeaderEventArgs();
        e.Charset = obj.GetCharset();
        e._Field = field;
        e._Value = value;
        try {
          OnHeader(this, e);
        } catch (Exception ce) {
          MailException exception = new MailException(ce, -1, "An unhandled error occurred in the Header event handler: " + ce.Message);
          ReportEventError(exception);
          obj.SetLastError(exception);
        }
      }
    }
    
    /// <summary>
    ///   Fires once for each log message.
    /// </summary>
    [Description("Fires once for each log message.")]
    public event OnLogHandler OnLog;
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireLog(int logLevel, string message, string logType) {
      if (OnLog != null) {
        WebsocketLogEventArgs e = new WebsocketLogEventArgs();
        e.Charset = obj.GetCharset();
        e._LogLevel = logLevel;
        e._Message = message;
        e._LogType = logType;
        try {
          OnLog(this, e);
        } catch (Exception ce) {
          MailException exception = new MailException(ce, -1, "An unhandled error occurred in the Log event handler: " + ce.Message);
          ReportEventError(exception);
          obj.SetLastError(exception);
        }
      }
    }
    
    /// <summary>
    ///   Fired when the component is ready to send data.
    /// </summary>
    [Description("Fired when the component is ready to send data.")]
    public event OnReadyToSendHandler OnReadyToSend;
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireReadyToSend() {
      if (OnReadyToSend != null) {
        WebsocketReadyToSendEventArgs e = new WebsocketReadyToSendEventArgs();
        e.Charset = obj.GetCharset();
        try {
          OnReadyToSend(this, e);
        } catch (Exception ce) {
          MailException exception = new MailException(ce, -1, "An unhandled error occurred in the ReadyToSend event handler: " + ce.Message);
          ReportEventError(exception);
          obj.SetLastError(exception);
        }
      }
    }
    
    /// <summary>
    ///   Fired when a redirection is received from the server.
    /// </summary>
    [Description("Fired when a redirection is received from the server.")]
    public event OnRedirectHandler OnRedirect;
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireRedirect(string location, bool[] accept) {
      if (OnRedirect != null) {
        WebsocketRedirectEventArgs e = new WebsocketRedirectEventArgs();
        e.Charset = obj.GetCharset();
        e._Location = location;
        // accept is a one-element array used as an in/out parameter. The handler's choice is
        // copied back into element 0 even if the handler threw, in which case the value it had set
        // so far is kept. An empty array throws IndexOutOfRangeException here.
        e._Accept = accept[0];
        try {
          OnRedirect(this, e);
        } catch (Exception ce) {
          MailException exception = new MailException(ce, -1, "An unhandled error occurred in the Redirect event handler: " + ce.Message);
          ReportEventError(exception);
          obj.SetLastError(exception);
        }
        
        // When nobody subscribes, accept[0] is left as the caller set it.
        accept[0] = e._Accept;
      }
    }
    
    /// <summary>
    ///   Fired for every cookie set by the server.
    /// </summary>
    [Description("Fired for every cookie set by the server.")]
    public event OnSetCookieHandler OnSetCookie;
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireSetCookie(string name, string value, string expires, string domain, string path, bool secure) {
      if (OnSetCookie != null) {
        WebsocketSetCookieEventArgs e = new WebsocketSetCookieEventArgs();
        e.Charset = obj.GetCharset();
        e._Name = name;
        e._Value = value;
        e._Expires = expires;
        e._Domain = domain;
        e._Path = path;
        e._Secure = secure;
        try {
          OnSetCookie(this, e);
        } catch (Exception ce) {
          MailException exception = new MailException(ce, -1, "An unhandled error occurred in the SetCookie event handler: " + ce.Message);
          ReportEventError(exception);
          obj.SetLastError(exception);
        }
      }
    }
    
    /// <summary>
    ///   Fired after the server presents its certificate to the client.
    /// </summary>
    [Description("Fired after the server presents its certificate to the client.")]
    public event OnSSLServerAuthenticationHandler OnSSLServerAuthentication;
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireSSLServerAuthentication(byte[] certEncoded, string certSubject, string certIssuer, string status, bool[] accept) {
      if (OnSSLServerAuthentication != null) {
        WebsocketSSLServerAuthenticationEventArgs e = new WebsocketSSLServerAuthenticationEventArgs();
        e.Charset = obj.GetCharset();
        e._CertEncodedB = certEncoded;
        e._CertSubject = certSubject;
        e._CertIssuer = certIssuer;
        e._Status = status;
        // This uses the same one-element in/out convention as Redirect. The certificate is
        // accepted only if accept[0] is true after the handler returns.
        e._Accept = accept[0];
        try {
          OnSSLServerAuthentication(this, e);
        } catch (Exception ce) {
          MailException exception = new MailException(ce, -1, "An unhandled error occurred in the SSLServerAuthentication event handler: " + ce.Message);
          ReportEventError(exception);
          obj.SetLastError(exception);
        }
        
        accept[0] = e._Accept;
      }
    }
    
    /// <summary>
    ///   Shows the progress of the secure connection.
    /// </summary>
    [Description("Shows the progress of the secure connection.")]
    public event OnSSLStatusHandler OnSSLStatus;
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireSSLStatus(string message) {
      if (OnSSLStatus != null) {
        WebsocketSSLStatusEventArgs e = new WebsocketSSLStatusEventArgs();
        e.Charset = obj.GetCharset();
        e._Message = message;
        try {
          OnSSLStatus(this, e);
        } catch (Exception ce) {
          MailException exception = new MailException(ce, -1, "An unhandled error occurred in the SSLStatus event handler: " + ce.Message);
          ReportEventError(exception);
          obj.SetLastError(exception);
        }
      }
    }
    
    /// <summary>
    /// The event arguments here get no Charset. An exception from the OnError handler is not caught
    /// here, so it reaches the catch block of the event that failed and escapes from it.
    /// </summary>
    private void ReportEventError(MailException ce) {
      if (OnError != null) {
        WebsocketErrorEventArgs e = new WebsocketErrorEventArgs();
        e._ErrorCode = ce.ErrorCode();
        e._Description = ce.GetDescription();
        OnError(this, e);
      }
    }
    
    /// <summary>
    ///   Fires when an asynchronous method completes successfully.
    /// </summary>
    public event OnConnectCompletedHandler ConnectCompleted;
    
    /// <summary>
    ///   Fires when an asynchronous method completes successfully.
    /// </summary>
    public event OnDisconnectCompletedHandler DisconnectCompleted;
    
    /// <summary>
    ///   Fires when an asynchronous method completes successfully.
    /// </summary>
    public event OnPingCompletedHandler PingCompleted;
    
    /// <summary>
    ///   Fires when an asynchronous method completes successfully.
    /// </summary>
    public event OnSendCompletedHandler SendCompleted;
    
    /// <summary>
    ///   Fires when an asynchronous method completes successfully.
    /// </summary>
    public event OnSendFileCompletedHandler SendFileCompleted;
    
    /// <summary>
    ///   Fires when an asynchronous method completes successfully.
    /// </summary>
    public event OnSendTextCompletedHandler SendTextCompleted;
    
    /// <summary>
    ///   Fires when an asynchronous method completes successfully.
    /// </summary>
    public event OnSetReceiveStreamCompletedHandler SetReceiveStreamCompleted;
    
    /// <summary>
    ///   Fires when an asynchronous method completes successfully.
    /// </summary>
    public event OnSetSendStreamCompletedHandler SetSendStreamCompleted;
    
    /// <summary> 
    ///   Gets or sets an object that can be used to synchronize access to this component.
    /// </summary>
    [Description("Gets or sets an object that can be used to synchronize access to this component.")]
    public object SyncRoot {
      get { return obj.GetSynchronizer(); }
      set { obj.SetSynchronizer(value); }
    }
    
    /// <summary>
    ///   Enables or disables data reception (the DataIn event).
    /// </summary>
    /// <remarks>
    ///   When set to False, the DataIn event will no longer fire as data is received.
    /// </remarks>
    [DefaultValue(true)]
    [Category("WebSocket")]
    [Description("Enables or disables data reception (the DataIn event).")]
    public bool AcceptData {
      get {
        try {
          return obj.IsAutoRead();
        }
        catch(MailException e) { throw new BribeNexWebsocketException(e); }
      }
      set {
        try {
          obj.SetAutoRead(value);
        }
        catch(MailException e) { throw new BribeNexWebsocketException(e); }
      }
    }
    
    /// <summary>
    ///   The Authorization string to be sent to the server.
    /// </summary>
    /// <remarks>
    ///   Some server requests require the authorization header be set to specific value. When needed, set this property to the specified value.
    /// </remarks>
    [DefaultValue("")]
    [Category("WebSocket")]
    [Description("The Authorization string to be sent to the server.")]
    public string Authorization {
      get {
        try {
          return obj.GetAuthorization();
        }
        catch(MailException e) { throw new BribeNexWebsocketException(e); }
      }
      set {
        try {
          obj.SetAuthorization(value);
        }
        catch(MailException e) { throw new BribeNexWebsocketException(e); }
      }
    }
    
    /// <summary>
    ///   The authentication scheme to use when server authorization is required.
    /// </summary>
    /// <remarks>
    ///   This property specifies the authentication scheme to use when the server initiates HTTP authentication (via a 401 response). The default value is authBasic.
    ///   The User and Password properties must be set prior to requesting protected resources.
    /// </remarks>
    [DefaultValue(WebsocketAuthSchemes.authBasic)]
    [Category("WebSocket")]
    [Description("The authentication scheme to use when server authorization is required.")]
    public WebsocketAuthSchemes AuthScheme {
      get {
        try {
          return (WebsocketAuthSchemes) obj.GetAuthScheme();
        }
        catch(MailException e) { throw new BribeNexWebsocketException(e); }
      }
      set {
        try {
          obj.SetAuthScheme((int) value);
        }
        catch(MailException e) { throw new BribeNexWebsocketException(e); }
      }
    }
    
    /// <summary>
    ///   The number of bytes actually sent after an assignment to DataToSend.
    /// </summary>
    /// <remarks>
    ///   After setting the DataToSend property, the BytesSent property can be used to determine the number of bytes actually written to the socket.
    /// </remarks>
    [DefaultValue(0)]
    [Category("WebSocket")]
    [Description("The number of bytes actually sent after an assignment to DataToSend .")]
    public int BytesSent {
      get {
        try {
          return obj.GetBytesSent();
        }
        catch(MailException e) { throw new BribeNexWebsocketException(e); }
      }
    }
    
    /// <summary>
    ///   Shows whether the component is connected.
    /// </summary>
    /// <remarks>
    ///   This property shows whether the component is connected.
    ///   <para>Setting Connected True is equivalent to calling Connect, and setting Connected False is the same as calling Disconnect.</para>
    /// </remarks>
    [DefaultValue(false)]
    [Category("WebSocket")]
    [Description("Shows whether the component is connected.")]
    public bool Connected {
      get {
        try {
          return obj.IsConnected2();
        }
        catch(MailException e) { throw new BribeNexWebsocketException(e); }
      }
      set {
        try {
          // Assigning true connects and assigning false disconnects. In both cases the work goes
          // through ConnectInternal, not through the licence-checked Connect and Disconnect
          // methods.
          obj.ConnectInternal(value);
        }
        catch(MailException e) { throw new BribeNexWebsocketException(e); }
      }
    }
    
    /// <summary>
    ///   Collection of cookies.
    /// </summary>
    /// <remarks>
    ///   Contains the list of HTTP cookies established for the current connection.
    /// </remarks>
    [Category("WebSocket")]
    [Description("Collection of cookies.")]
    public HTTPCookieList Cookies {
      get {
        try {
          // A new wrapper is built on every read, so changes to the returned list are not
          // guaranteed to reach the connection. The false flag is passed through as given.
          return new HTTPCookieList(obj.GetCookies(), false); 
        }
        catch(MailException e) { throw new BribeNexWebsocketException(e); }
      }
    }
    
    /// <summary>
    ///   The format of the data being sent.
    /// </summary>
    /// <remarks>
    ///   This property specifies the format of the data being sent. The default is dfAutomatic.
    ///   In all cases, the DataIn event reports whether the incoming data was text or binary.
    /// </remarks>
    [DefaultValue(WebsocketDataFormats.dfAutomatic)]
    [Category("WebSocket")]
    [Description("The format of the data being sent.")]
    public WebsocketDataFormats DataFormat {
      get {
        try {
          return (WebsocketDataFormats) obj.GetMessageType();
        }
        catch(MailException e) { throw new BribeNexWebsocketException(e); }
      }
      set {
        try {
          obj.SetMessageType((int) value);
        }
        catch(MailException e) { throw new BribeNexWebsocketException(e); }
      }
    }
    
    /// <summary>
    ///   A string of data to be sent to the remote host.
    /// </summary>
    /// <remarks>
    ///   Assigning a value to this property sends it to the remote host. Reading it always returns an empty array.
    /// </remarks>
    [Category("WebSocket")]
    [Description("A string of data to be sent to the remote host.")]
    public byte[] DataToSendB {
      get {
        try {
          // The getter always returns a new empty array. Data assigned here is sent right away and
          // is not stored.
          return new byte[0];
        }
        catch(MailException e) { throw new BribeNexWebsocketException(e); }
      }
      set {
        try {
          // The array is cloned before sending, so changes the caller makes after the assignment
          // cannot affect the outgoing bytes. Null is passed through as is.
          obj.SendBytesChecked((value != null) ? (byte[]) value.Clone() : null);
        }
        catch(MailException e) { throw new BribeNexWebsocketException(e); }
      }
    }
    
    /// <summary>
    ///   A string of data to be sent to the remote host.
    /// </summary>
    /// <remarks>
    ///   Assigning a value to this property sends it to the remote host. Reading it always returns an empty string.
    /// </remarks>
    [Description("A string of data to be sent to the remote host.")]
    [Category("WebSocket")]
    [DefaultValue("")]
    public string DataToSend {
      get {
        try {
          return "";
        }
        catch(MailException e) { throw new BribeNexWebsocketException(e); }
      }
      set {
        try {
          // The text is encoded with the connection's current charset. Changing the charset
          // between assignments changes the bytes sent for the same string.
          obj.SendBytesChecked(TextCodec.GetBytes(value, obj.GetCharset()));
        }
        catch(MailException e) { throw new BribeNexWebsocketException(e); }
      }
    }
    
    /// <summary>
    /// Sends only value[offset .. offset+length). For example, offset 2 and length 3 on a 10-byte
    /// array sends bytes 2, 3 and 4.
    /// </summary>
    public void SetDataToSend(byte[] value, int offset, int length) {
      try {
        obj.SendBytesChecked(CodecUtilities.SliceBytes(value, offset, length));
      }
      catch(MailException e) { throw new BribeNexWebsocketException(e); }
    }
    
    
    /// <summary>
    ///   A set of properties related to firewall access.
    /// </summary>
    /// <remarks>
    ///   This property includes several fields which define the firewall that will be used when making connections.
    /// </remarks>
    [Category("WebSocket")]
    [Description("A set of properties related to firewall access.")]
    public Firewall Firewall {
      get {
        try {
          FirewallSettings imports = obj.GetFirewall();
          // A null from the connection stays null. Otherwise each read returns a new wrapper, so
          // settings must be changed by assigning a Firewall back, not by changing the returned
          // object.
          return imports != null ? new Firewall(imports) : null;
        }
        catch(MailException e) { throw new BribeNexWebsocketException(e); }
      }
      set {
        try {
          obj.SetFirewall(value != null ? value.Unwrap() : null);
        }
        catch(MailException e) { throw new BribeNexWebsocketException(e); }
      }
    }
    
    [EditorBrowsable(EditorBrowsableState.Never)]
    private bool ShouldSerializeFirewall() {
      // The designer serializes Firewall only when the connection has one.
      return this.Firewall != null;
    }    
    
    /// <summary>
    ///   Determines what happens when the server issues a redirect.
    /// </summary>
    /// <remarks>
    ///   This property determines the component's behavior when a server issues a redirect. The default is frNever.
    /// </remarks>
    [DefaultValue(WebsocketFollowRedirects.frNever)]
    [Category("WebSocket")]
    [Description("Determines what happens when the server issues a redirect.")]
    public WebsocketFollowRedirects FollowRedirects {
      get {
        try {
          return (WebsocketFollowRedirects) obj.GetFollowRedirects();
        }
        catch(MailException e) { throw new BribeNexWebsocketException(e); }
      }
      set {
        try {
          obj.SetFollowRedirects((int) value);
        }
        catch(MailException e) { throw new BribeNexWebsocketException(e); }
      }
    }
    
    /// <summary>
    ///   The name of the local host or user-assigned IP interface through which connections are initiated or accepted.
    /// </summary>
    /// <remarks>
    ///   This property contains the name of the local host, or the user-assigned IP interface, through which connections are initiated or accepted. By default this value is empty (""), and an appropriate local address and port are automatically selected. This is suitable for most applications.
    /// </remarks>
    [DefaultValue("")]
    [Category("WebSocket")]
    [Description("The name of the local host or user-assigned IP interface through which connections are initiated or accepted.")]
    public string LocalHost {
      get {
        try {
          return obj.GetLocalHost();
        }
        catch(MailException e) { throw new BribeNexWebsocketException(e); }
      }
      set {
        try {
          obj.SetLocalHost(value);
        }
        catch(MailException e) { throw new BribeNexWebsocketException(e); }
      }
    }
    
    /// <summary>
    ///   The TCP port in the local host where the component binds.
    /// </summary>
    /// <remarks>
    ///   The TCP port for the component as seen by the remote host.
    /// </remarks>
    [DefaultValue(0)]
    [Category("WebSocket")]
    [Description("The TCP port in the local host where the component binds.")]
    public int LocalPort {
      get {
        try {
          return obj.GetLocalPort();
        }
        catch(MailException e) { throw new BribeNexWebsocketException(e); }
      }
      set {
        try {
          obj.SetLocalPort(value);
        }
        catch(MailException e) { throw new BribeNexWebsocketException(e); }
      }
    }
    
    /// <summary>
    ///   The Origin header field value.
    /// </summary>
    /// <remarks>
    ///   Specify the HTTP Origin if it is absolutely necessary.
    /// </remarks>
    [DefaultValue("")]
    [Category("WebSocket")]
    [Description("The Origin header field value.")]
    public string Origin {
      get {
        try {
          return obj.GetOrigin();
        }
        catch(MailException e) { throw new BribeNexWebsocketException(e); }
      }
      set {
        try {
          obj.SetOrigin(value);
        }
        catch(MailException e) { throw new BribeNexWebsocketException(e); }
      }
    }
    
    /// <summary>
    ///   Other headers as determined by the user (optional).
    /// </summary>
    /// <remarks>
    ///   This property value will be emitted in all request headers.
    /// </remarks>
    [DefaultValue("")]
    [Category("WebSocket")]
    [Description("Other headers as determined by the user (optional).")]
    public string OtherHeaders {
      get {
        try {
          return obj.GetOtherHeaders();
        }
        catch(MailException e) { throw new BribeNexWebsocketException(e); }
      }
      set {
        try {
          obj.SetOtherHeaders(value);
        }
        catch(MailException e) { throw new BribeNexWebsocketException(e); }
      }
    }
    
    /// <summary>
    ///   Collection of headers returned from the last request.
    /// </summary>
    /// <remarks>
    ///   This property contains the Collection of headers returned by the server as a result of the last request.
    /// </remarks>
    [Category("WebSocket")]
    [Description("Collection of headers returned from the last request.")]
    public HeaderList ParsedHeaders {
      get {
        try {
          // Like Cookies, each read wraps the current response headers in a new HeaderList, this
          // time with true as the flag.
          return new HeaderList(obj.GetResponseHeaders(), true); 
        }
        catch(MailException e) { throw new BribeNexWebsocketException(e); }
      }
    }
    
    /// <summary>
    ///   A password if authentication is to be used.
    /// </summary>
    /// <remarks>
    ///   If a user name is specified using User then a password must also be specified using Password.
    /// </remarks>
    [DefaultValue("")]
    [Category("WebSocket")]
    [Description("A password if authentication is to be used.")]
    public string Password {
      get {
        try {
          return obj.GetPassword();
        }
        catch(MailException e) { throw new BribeNexWebsocketException(e); }
      }
      set {
        try {
          obj.SetPassword(value);
        }
        catch(MailException e) { throw new BribeNexWebsocketException(e); }
      }
    }
    
    /// <summary>
    ///   A set of properties related to proxy access.
    /// </summary>
    /// <remarks>
    ///   This property includes several fields which define the proxy that will be used when making connections.
    /// </remarks>
    [Category("WebSocket")]
    [Description("A set of properties related to proxy access.")]
    public Proxy Proxy {
      get {
        try {
          ProxyConfiguration imports = obj.GetProxySettings();
          return imports != null ? new Proxy(imports) : null;
        }
        catch(MailException e) { throw new BribeNexWebsocketException(e); }
      }
      set {
        try {
          obj.SetProxySettings(value != null ? value.Unwrap() : null);
        }
        catch(MailException e) { throw new BribeNexWebsocketException(e); }
      }
    }
    
    [EditorBrowsable(EditorBrowsableState.Never)]
    private bool ShouldSerializeProxy() {
      return this.Proxy != null;
    }    
    
    /// <summary>
    ///   Indicates whether the component is ready to send data.
    /// </summary>
    /// <remarks>
    ///   After a send that has not been completed, the ReadyToSend property will be set to False. When the component is ready to take more to be sent, the ReadyToSend event fires and the property is set to True.
    /// </remarks>
    [DefaultValue(false)]
    [Category("WebSocket")]
    [Description("Indicates whether the component is ready to send data.")]
    public bool ReadyToSend {
      get {
        try {
          return obj.GetReadyToSend();
        }
        catch(MailException e) { throw new BribeNexWebsocketException(e); }
      }
    }
    
    /// <summary>
    ///   Instructs the component to unconditionally accept the server certificate that matches the supplied certificate.
    /// </summary>
    /// <remarks>
    ///   If this property is not null, the component will unconditionally accept the server certificate that matches the one supplied in this property.
    /// </remarks>
    [Category("WebSocket")]
    [Description("Instructs the component to unconditionally accept the server certificate that matches the supplied certificate.")]
    public Certificate SSLAcceptServerCert {
      get {
        try {
          Certificate2 imports = obj.GetSslCertificate();
          return imports != null ? new Certificate(imports) : null;
        }
        catch(MailException e) { throw new BribeNexWebsocketException(e); }
      }
      set {
        try {
          obj.SetSslCertificate(value != null ? value.Unwrap() : null);
        }
        catch(MailException e) { throw new BribeNexWebsocketException(e); }
      }
    }
    
    [EditorBrowsable(EditorBrowsableState.Never)]
    private bool ShouldSerializeSSLAcceptServerCert() {
      return this.SSLAcceptServerCert != null;
    }    
    
    /// <summary>
    ///   The certificate to be used during SSL negotiation.
    /// </summary>
    /// <remarks>
    ///   This property is used to supply a certificate during SSL negotiation. This may be required by the server if the server expects the client to authenticate itself.
    /// </remarks>
    [Category("WebSocket")]
    [Description("The certificate to be used during SSL negotiation.")]
    public Certificate SSLCert {
      get {
        try {
          // The client certificate is kept in the connection's state under the GetState and
          // SetState names.
          Certificate2 imports = obj.GetState();
          return imports != null ? new Certificate(imports) : null;
        }
        catch(MailException e) { throw new BribeNexWebsocketException(e); }
      }
      set {
        try {
          obj.SetState(value != null ? value.Unwrap() : null);
        }
        catch(MailException e) { throw new BribeNexWebsocketException(e); }
      }
    }
    
    [EditorBrowsable(EditorBrowsableState.Never)]
    private bool ShouldSerializeSSLCert() {
      return this.SSLCert != null;
    }    
    
    /// <summary>
    ///   The server certificate for the last established connection.
    /// </summary>
    [Category("WebSocket")]
    [Description("The server certificate for the last established connection.")]
    public Certificate SSLServerCert {
      get {
        try {
          Certificate2 imports = obj.GetServerCertificate();
          return imports != null ? new Certificate(imports) : null;
        }
        catch(MailException e) { throw new BribeNexWebsocketException(e); }
      }
    }
    
    [EditorBrowsable(EditorBrowsableState.Never)]
    private bool ShouldSerializeSSLServerCert() {
      // The server certificate comes from the last handshake and is read-only, so it is never
      // serialized.
      return false;
    }    
    
    /// <summary>
    ///   Optional subprotocols supported by the client.
    /// </summary>
    /// <remarks>
    ///   The subprotocols, if any, that are supported by the client.
    /// </remarks>
    [DefaultValue("")]
    [Category("WebSocket")]
    [Description("Optional subprotocols supported by the client.")]
    public string SubProtocols {
      get {
        try {
          return obj.GetSubProtocol();
        }
        catch(MailException e) { throw new BribeNexWebsocketException(e); }
      }
      set {
        try {
          obj.SetSubProtocol(value);
        }
        catch(MailException e) { throw new BribeNexWebsocketException(e); }
      }
    }
    
    /// <summary>
    ///   A timeout for the component.
    /// </summary>
    /// <remarks>
    ///   This property contains a timeout (in seconds) for the component.
    /// </remarks>
    [DefaultValue(60)]
    [Category("WebSocket")]
    [Description("A timeout for the component.")]
    public int Timeout {
      get {
        try {
          return obj.GetTimeoutCount();
        }
        catch(MailException e) { throw new BribeNexWebsocketException(e); }
      }
      set {
        try {
          obj.SetTimeoutCount(value);
        }
        catch(MailException e) { throw new BribeNexWebsocketException(e); }
      }
    }
    
    /// <summary>
    ///   The full set of headers as received from the server.
    /// </summary>
    /// <remarks>
    ///   Contains the full set of headers from the last transfer as returned by the server.
    /// </remarks>
    [DefaultValue("")]
    [Category("WebSocket")]
    [Description("The full set of headers as received from the server.")]
    public string TransferredHeaders {
      get {
        try {
          return obj.GetTransferredHeaders();
        }
        catch(MailException e) { throw new BribeNexWebsocketException(e); }
      }
    }
    
    /// <summary>
    ///   A user name if authentication is to be used.
    /// </summary>
    /// <remarks>
    ///   If a user name is specified then a password must also be specified using Password.
    /// </remarks>
    [DefaultValue("")]
    [Category("WebSocket")]
    [Description("A user name if authentication is to be used.")]
    public string User {
      get {
        try {
          return obj.GetUsername();
        }
        catch(MailException e) { throw new BribeNexWebsocketException(e); }
      }
      set {
        try {
          obj.SetUsername(value);
        }
        catch(MailException e) { throw new BribeNexWebsocketException(e); }
      }
    }
    
    /// <summary>
    ///   Adds a cookie to the request.
    /// </summary>
    /// <param name="cookieName">A cookie name.</param>
    /// <param name="cookieValue">The cookie value.</param>
    /// <remarks>
    ///   This method adds the specified cookie to the cookies sent with each HTTP request.
    /// </remarks>
    public void AddCookie(string cookieName, string cookieValue) {
      // Every public method runs the licence check once if the constructor did not, then marks it
      // as done.
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass = true;
      }
      
      try {
        obj.SetCookie(cookieName, cookieValue);
      }
      catch(MailException e) { throw new BribeNexWebsocketException(e); }
    }
    
    /// <summary>
    ///   Connects to a remote host.
    /// </summary>
    /// <param name="URL">The URL of the remote host to connect to.</param>
    /// <remarks>
    ///   This method connects to a websocket server as specified by the remote URL. A connection should be closed via a call to Disconnect when data transfer is no longer needed.
    /// </remarks>
    public void Connect(string URL) {
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass = true;
      }
      
      try {
        obj.Connect(URL);
      }
      catch(MailException e) { throw new BribeNexWebsocketException(e); }
    }
    
    /// <summary>
    ///   This async method is the same as Connect, except that the operation proceeds asynchronously.
    /// </summary>
    public Task ConnectAsync(string URL) {
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass = true;
      }
       
      // Only one async operation may be pending per instance, across all async methods. The name
      // is a plain string field with no lock, so two threads calling at once can both pass this
      // check.
      if (asyncMethodName.Length > 0) {
        throw new InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
      }
      // This is set before the task starts, so a second async call made right after this one
      // returns throws, even if the work has not begun.
      asyncMethodName = "ConnectAsync";

      // Runs the connect on a pool thread. A MailException is captured rather than rethrown, so
      // the returned task completes normally even when the connect fails; the error shows up only
      // in the ConnectCompleted arguments. Any other exception type faults the task.
      return Task.Run(delegate() {
        MailException ex = null;
        try {
          obj.Connect(URL);
        } catch (MailException e) {
          ex = e;
        } finally {
          // Clearing the guard before raising the completion event lets a handler start the next
          // async call from inside ConnectCompleted without hitting the "not yet completed" check.
          asyncMethodName = "";
          if (ConnectCompleted != null) {
            WebsocketAsyncCompletedEventArgs args = new WebsocketAsyncCompletedEventArgs();
            // On success the error code and description keep their default values. Handlers tell
            // success from failure only by whether these fields were filled in.
            if (ex != null) {
              args._ErrorCode = ex.ErrorCode();
              args._Description = ex.GetDescription();
            }
            ConnectCompleted(this, args);
          }
        }
      });
    }
    
    /// <summary>
    ///   Disconnect from the remote host.
    /// </summary>
    /// <remarks>
    ///   This method disconnects an existing connection to a remote host.
    /// </remarks>
    public void Disconnect() {
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass = true;
      }
      
      try {
        obj.Disconnect();
      }
      catch(MailException e) { throw new BribeNexWebsocketException(e); }
    }
    
    /// <summary>
    ///   This async method is the same as Disconnect, except that the operation proceeds asynchronously.
    /// </summary>
    public Task DisconnectAsync() {
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass = true;
      }
       
      if (asyncMethodName.Length > 0) {
        throw new InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
      }
      asyncMethodName = "DisconnectAsync";

      return Task.Run(delegate() {
        MailException ex = null;
        try {
          obj.Disconnect();
        } catch (MailException e) {
          ex = e;
        } finally {
          asyncMethodName = "";
          if (DisconnectCompleted != null) {
            WebsocketAsyncCompletedEventArgs args = new WebsocketAsyncCompletedEventArgs();
            if (ex != null) {
              args._ErrorCode = ex.ErrorCode();
              args._Description = ex.GetDescription();
            }
            DisconnectCompleted(this, args);
          }
        }
      });
    }
    
    /// <summary>
    /// DoEvents gives the connection a short wait so that pending events can fire when the caller
    /// is not running a message loop.
    /// </summary>
    public void DoEvents() {
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass = true;
      }
      
      try {
        obj.WaitBriefly();
      }
      catch(MailException e) { throw new BribeNexWebsocketException(e); }
    }
    
    
    /// <remarks>
    ///   This method is used to interrupt the component currently waiting for the remote host.
    /// </remarks>
    public void Interrupt() {
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass = true;
      }
      
      try {
        obj.Interrupt();
      }
      catch(MailException e) { throw new BribeNexWebsocketException(e); }
    }
    
    /// <summary>
    ///   Sends a ping request to the server.
    /// </summary>
    public void Ping() {
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass = true;
      }
      
      try {
        obj.Ping();
      }
      catch(MailException e) { throw new BribeNexWebsocketException(e); }
    }
    
    /// <summary>
    ///   This async method is the same as Ping, except that the operation proceeds asynchronously.
    /// </summary>
    public Task PingAsync() {
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass = true;
      }
       
      if (asyncMethodName.Length > 0) {
        throw new InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
      }
      asyncMethodName = "PingAsync";

      // Ping follows the same pattern as ConnectAsync. The error is reported only through
      // PingCompleted, and the guard is cleared before that event fires.
      return Task.Run(delegate() {
        MailException ex = null;
        try {
          obj.Ping();
        } catch (MailException e) {
          ex = e;
        } finally {
          asyncMethodName = "";
          if (PingCompleted != null) {
            WebsocketAsyncCompletedEventArgs args = new WebsocketAsyncCompletedEventArgs();
            if (ex != null) {
              args._ErrorCode = ex.ErrorCode();
              args._Description = ex.GetDescription();
            }
            PingCompleted(this, args);
          }
        }
      });
    }
    
    /// <summary>
    ///   Resets the component to its initial state.
    /// </summary>
    public void Reset() {
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass = true;
      }
      
      try {
        obj.Reset();
      }
      catch(MailException e) { throw new BribeNexWebsocketException(e); }
    }
    
    /// <summary>
    ///   Resets the headers associated with a request.
    /// </summary>
    public void ResetHeaders() {
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass = true;
      }
      
      try {
        // ResetHeaders is carried out by the connection's Cancel method. Nothing else in this
        // class calls Cancel.
        obj.Cancel();
      }
      catch(MailException e) { throw new BribeNexWebsocketException(e); }
    }
    
    /// <summary>
    ///   Sends data to the remote host.
    /// </summary>
    /// <param name="data">The data to send.</param>
    /// <remarks>
    ///   This method sends data to the remote web socket.
    /// </remarks>
    public void Send(byte[] data) {
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass = true;
      }
      
      try {
        obj.SendBytes(data);
      }
      catch(MailException e) { throw new BribeNexWebsocketException(e); }
    }
    
    /// <summary>
    ///   This async method is the same as Send, except that the operation proceeds asynchronously.
    /// </summary>
    public Task SendAsync(byte[] data) {
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass = true;
      }
       
      if (asyncMethodName.Length > 0) {
        throw new InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
      }
      asyncMethodName = "SendAsync";

      // data is captured by reference, and unlike DataToSendB it is not cloned. Changing the array
      // before the task runs changes what gets sent.
      return Task.Run(delegate() {
        MailException ex = null;
        try {
          obj.SendBytes(data);
        } catch (MailException e) {
          ex = e;
        } finally {
          asyncMethodName = "";
          if (SendCompleted != null) {
            WebsocketAsyncCompletedEventArgs args = new WebsocketAsyncCompletedEventArgs();
            if (ex != null) {
              args._ErrorCode = ex.ErrorCode();
              args._Description = ex.GetDescription();
            }
            SendCompleted(this, args);
          }
        }
      });
    }
    
    /// <summary>
    ///   Sends a file specified by FileName to the remote host.
    /// </summary>
    /// <param name="fileName">The file to send.</param>
    /// <remarks>
    ///   This method sends a file specified by FileName to the remote web socket.
    /// </remarks>
    public void SendFile(string fileName) {
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass = true;
      }
      
      try {
        obj.SendFile(fileName);
      }
      catch(MailException e) { throw new BribeNexWebsocketException(e); }
    }
    
    /// <summary>
    ///   This async method is the same as SendFile, except that the operation proceeds asynchronously.
    /// </summary>
    public Task SendFileAsync(string fileName) {
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass = true;
      }
       
      if (asyncMethodName.Length > 0) {
        throw new InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
      }
      asyncMethodName = "SendFileAsync";

      return Task.Run(delegate() {
        MailException ex = null;
        try {
          obj.SendFile(fileName);
        } catch (MailException e) {
          ex = e;
        } finally {
          asyncMethodName = "";
          if (SendFileCompleted != null) {
            WebsocketAsyncCompletedEventArgs args = new WebsocketAsyncCompletedEventArgs();
            if (ex != null) {
              args._ErrorCode = ex.ErrorCode();
              args._Description = ex.GetDescription();
            }
            SendFileCompleted(this, args);
          }
        }
      });
    }
    
    /// <summary>
    ///   Sends a string to the remote host.
    /// </summary>
    /// <param name="text">The text to send.</param>
    /// <remarks>
    ///   This method sends the given string to the remote web socket.
    /// </remarks>
    public void SendText(string text) {
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass = true;
      }
      
      try {
        obj.SendText(text);
      }
      catch(MailException e) { throw new BribeNexWebsocketException(e); }
    }
    
    /// <summary>
    ///   This async method is the same as SendText, except that the operation proceeds asynchronously.
    /// </summary>
    public Task SendTextAsync(string text) {
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass = true;
      }
       
      if (asyncMethodName.Length > 0) {
        throw new InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
      }
      asyncMethodName = "SendTextAsync";

      // The text is sent on a pool thread. A MailException shows up only in the SendTextCompleted
      // arguments, not in the returned task.
      return Task.Run(delegate() {
        MailException ex = null;
        try {
          obj.SendText(text);
        } catch (MailException e) {
          ex = e;
        } finally {
          asyncMethodName = "";
          if (SendTextCompleted != null) {
            WebsocketAsyncCompletedEventArgs args = new WebsocketAsyncCompletedEventArgs();
            if (ex != null) {
              args._ErrorCode = ex.ErrorCode();
              args._Description = ex.GetDescription();
            }
            SendTextCompleted(this, args);
          }
        }
      });
    }
    
    /// <summary>
    ///   Assigns a stream to be used to store incoming data.
    /// </summary>
    /// <param name="receiveStream">The assigned stream.</param>
    /// <remarks>
    ///   This method can be used in order to assign a stream to be filled with incoming data.
    /// </remarks>
    public void SetReceiveStream(Stream receiveStream) {
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass = true;
      }
      
      try {
        // The receive stream is handed to the connection's SetSendStream method. Callers of
        // SetReceiveStream depend on exactly this pairing, so it must not be swapped with the one
        // in SetSendStream.
        obj.SetSendStream(StreamAdapter.FromStream(receiveStream));
      }
      catch(MailException e) { throw new BribeNexWebsocketException(e); }
    }
    
    /// <summary>
    ///   This async method is the same as SetReceiveStream, except that the operation proceeds asynchronously.
    /// </summary>
    public Task SetReceiveStreamAsync(Stream receiveStream) {
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass = true;
      }
       
      if (asyncMethodName.Length > 0) {
        throw new InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
      }
      asyncMethodName = "SetReceiveStreamAsync";

      return Task.Run(delegate() {
        MailException ex = null;
        try {
          // This does the same wrapping as SetReceiveStream, but on a pool thread. The stream is
          // taken from the closure when the task runs, not when the method is called.
          obj.SetSendStream(StreamAdapter.FromStream(receiveStream));
        } catch (MailException e) {
          ex = e;
        } finally {
          asyncMethodName = "";
          if (SetReceiveStreamCompleted != null) {
            WebsocketAsyncCompletedEventArgs args = new WebsocketAsyncCompletedEventArgs();
            if (ex != null) {
              args._ErrorCode = ex.ErrorCode();
              args._Description = ex.GetDescription();
            }
            SetReceiveStreamCompleted(this, args);
          }
        }
      });
    }
    
    /// <summary>
    ///   Assigns a stream to be used to send outgoing data.
    /// </summary>
    /// <param name="sendStream">The assigned stream.</param>
    /// <remarks>
    ///   This method can be used in order to assign a stream to be sent to the remote host.
    /// </remarks>
    public void SetSendStream(Stream sendStream) {
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass = true;
      }
      
      try {
        // SetSendStream calls SendStream, which pushes the wrapped stream to the remote host. It
        // does not just store the stream for later use.
        obj.SendStream(StreamAdapter.FromStream(sendStream));
      }
      catch(MailException e) { throw new BribeNexWebsocketException(e); }
    }
    
    /// <summary>
    ///   This async method is the same as SetSendStream, except that the operation proceeds asynchronously.
    /// </summary>
    public Task SetSendStreamAsync(Stream sendStream) {
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass = true;
      }
       
      if (asyncMethodName.Length > 0) {
        throw new InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
      }
      asyncMethodName = "SetSendStreamAsync";

      return Task.Run(delegate() {
        MailException ex = null;
        try {
          obj.SendStream(StreamAdapter.FromStream(sendStream));
        } catch (MailException e) {
          ex = e;
        } finally {
          asyncMethodName = "";
          if (SetSendStreamCompleted != null) {
            WebsocketAsyncCompletedEventArgs args = new WebsocketAsyncCompletedEventArgs();
            if (ex != null) {
              args._ErrorCode = ex.ErrorCode();
              args._Description = ex.GetDescription();
            }
            SetSendStreamCompleted(this, args);
          }
        }
      });
    }
    
    
    /// @cond INTERNAL
    /// <summary>
    ///   Override configuration settings.
    /// </summary>
    /// <param name="configurationString">The configuration setting to override. For example CodePage=65001.</param>
    /// @endcond
    public string Config(string configurationString) {
      // These keys are answered before the licence check, so they work even on an instance that
      // has never passed it. Any other setting goes to the connection.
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
        // This passes the current rtk, which may be "" or null when no runtime key was set.
        return LicenseManager.GetLicenseInfo(20, typeof(Websocket), rtk, "");
      }
      
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass = true;
      }
      
      try {
        return obj.Config(configurationString);
      }
      catch(MailException e) { throw new BribeNexWebsocketException(e); }
    }
    
  }
}
