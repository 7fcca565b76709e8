using System;
using System.ComponentModel;
using System.IO;
using Support;
using Asn1Codec;

namespace nsoftware.IPWorks {
  /// <summary>
  ///   The Ipport component is easy-to-use TCP client.
  /// </summary>
  public class Ipport : System.ComponentModel.Component, Asn1Codec.IClientEventSink, Asn1Codec.ISslEvents {
    /// <summary>
    /// Every public member delegates to this control, so it must exist before any property or
    /// method is used. The constructor creates it before anything else.
    /// </summary>
    private Asn1Codec.TcpClientControl obj;
    private object syncObj;
    /// <summary>
    /// Provides design-time support for the Ipport component.
    /// </summary>
    public Ipport() : this ("") {}
    /// <summary>
    /// Provides design-time support for the Ipport component.
    /// </summary>
    /// <param name="context">An object that represents the context of the Ipport component.</param>
    public Ipport(object context) : this("") {
      uiContext = context;
    }

    private string asyncMethodName = "";
    private string rtk;
    private bool rtk_pass;
    private object uiContext;

    /// <summary>
    /// A non-empty key is checked here. Otherwise rtk_pass stays false and the check runs on the
    /// first licensed method call.
    /// </summary>
    public Ipport(string rtk) {
      try {
        syncObj = new object();
        // The same lock object is passed to the control, which exposes it through SyncRoot.
        obj = new Asn1Codec.TcpClientControl(this, syncObj);
        obj.SetCustomData(new byte[0]);
        obj.SetTcpKeepAlive(false);
        obj.SetLinger(true);
        obj.SetLocalPort(0);
        obj.SetRemoteHost("");
        obj.SetRemotePort(0);
        // The SSL mode is stored as a raw int. SSLStartMode casts it to and from
        // IpportSSLStartModes, so this value must stay a valid member of that enum.
        obj.SetSslMode(3);
        obj.SetTimeoutCount(60);
      }
      catch ( Asn1Codec.MailException ) {}
      // A null or empty key skips the check. It is not an error.
      if (rtk != null && rtk.Length > 0) {
        this.rtk = rtk;
        DoLicenseCheck();
        // rtk_pass is set even when DoLicenseCheck caught a LicenseException, so the check runs at
        // most once per instance.
        rtk_pass = true;
      }
    }

    private void MyDispose() {
      obj.Dispose();
    }

    /// <summary>
    /// The finally block makes sure base disposal runs even if disposing the inner control throws.
    /// </summary>
    protected override void Dispose(bool disposing) {
      try {
        MyDispose();
      } finally {
        base.Dispose( disposing );
      }
    }
    /// <summary>
    /// A LicenseException is handled here and not rethrown, so callers carry on after a failed
    /// check.
    /// </summary>
    private void DoLicenseCheck() {
      try {
        Asn1Codec.LicenseManager.CheckLicense(11, typeof(Ipport), rtk);
      }
      catch ( Asn1Codec.LicenseException e) {
        string text = "IPWorks 2020 (Ipport)";
        string message = e.Message;
        ShowTrialDialog(message, text);
        rtk_pass = true;
      }
    }

    void ShowTrialDialog(string error, string title)
    {

    }

    /// <summary>
    /// Runtime license key (derived automatically from the development license).
    /// </summary>
    [DefaultValue("")]
    [Category("IPPort")]
    [Description("Runtime license key (derived automatically from the development license).")]
    public string RuntimeLicense {
      // The first successful lookup is cached in rtk. Later reads return it without asking the
      // license manager again.
      get {
        if (rtk != null && rtk.Length > 0) {
          return rtk;
        }
        try {
          int error = 0;
          // Any exception from the lookup is swallowed, and the getter then returns an empty
          // string.
          rtk = Asn1Codec.LicenseManager.GetRuntimeLicense(11, typeof(Ipport), ref error);
        }
        catch (Exception) {}
        if (rtk != null) {
          return rtk;
        }
        return "";
      }
      // Null and empty values are ignored and leave the current key in place. "-" is non-empty, so
      // it is first stored and then cleared to null. The next read then triggers a fresh lookup.
      set {
        if (value != null && value.Length > 0) {
          rtk = value;
        }
        if (value == "-") {
          rtk = null;
        }
      }
    }

    /// <summary>
    /// Information about the component. Click to visit the product web page.
    /// </summary>
    [DefaultValue("IPWorks 2020 - www.nsoftware.com")]
    [Description("Information about the component. Click to visit the product web page.")]
    public string About { get { return "IPWorks 2020 [Build 8131]"; }
      set {}
    }

    #region OnConnected

    /// <summary>
    ///   Fired immediately after a connection completes (or fails).
    /// </summary>
    [Description("Fired immediately after a connection completes (or fails).")]
    public event OnConnectedHandler OnConnected;
    public delegate void OnConnectedHandler(object sender, IpportConnectedEventArgs e);

    /// <summary>This event is fired immediately after a connection completes (or fails).</summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireConnected(int statusCode, string description) {
      // Every Fire method raises its event only when a handler is attached. The Charset is copied
      // into the args so they can convert their byte fields to strings.
      if (OnConnected != null) {
        IpportConnectedEventArgs e = new IpportConnectedEventArgs();
        e.Charset = obj.GetCharset();
        e._StatusCode = statusCode;
        e._Description = description;

        try {
          OnConnected(this, e);
        } catch (Exception ex) {
          // A handler exception never reaches the control's calling thread. It is wrapped with
          // code -1 and reported through OnError and the control instead.
          Asn1Codec.MailException ce = new Asn1Codec.MailException(ex, -1, "An unhandled error occurred in the Connected event handler: " + ex.Message);
          ReportEventError(ce);
          obj.ReportError(ce);
        }
      }
    }
    #endregion

    #region OnConnectionStatus

    /// <summary>
    ///   Fired to indicate changes in connection state.
    /// </summary>
    [Description("Fired to indicate changes in connection state.")]
    public event OnConnectionStatusHandler OnConnectionStatus;
    public delegate void OnConnectionStatusHandler(object sender, IpportConnectionStatusEventArgs e);

    /// <summary>This event is fired to indicate changes in the connection.</summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireConnectionStatus(string connectionEvent, int statusCode, string description) {
      if (OnConnectionStatus != null) {
        IpportConnectionStatusEventArgs e = new IpportConnectionStatusEventArgs();
        e.Charset = obj.GetCharset();
        e._ConnectionEvent = connectionEvent;
        e._StatusCode = statusCode;
        e._Description = description;

        try {
          OnConnectionStatus(this, e);
        } catch (Exception ex) {
          Asn1Codec.MailException ce = new Asn1Codec.MailException(ex, -1, "An unhandled error occurred in the ConnectionStatus event handler: " + ex.Message);
          ReportEventError(ce);
          obj.ReportError(ce);
        }
      }
    }
    #endregion

    #region OnDataIn

    /// <summary>
    ///   Fired when data (complete lines) comes in.
    /// </summary>
    [Description("Fired when data (complete lines) comes in.")]
    public event OnDataInHandler OnDataIn;
    public delegate void OnDataInHandler(object sender, IpportDataInEventArgs e);

    /// <summary>This event fires when there is data to be read.</summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireDataIn(byte[] text, bool EOL) {
      if (OnDataIn != null) {
        IpportDataInEventArgs e = new IpportDataInEventArgs();
        e.Charset = obj.GetCharset();
        e._TextB = text;
        e._EOL = EOL;

        try {
          OnDataIn(this, e);
        } catch (Exception ex) {
          Asn1Codec.MailException ce = new Asn1Codec.MailException(ex, -1, "An unhandled error occurred in the DataIn event handler: " + ex.Message);
          ReportEventError(ce);
          obj.ReportError(ce);
        }
      }
    }
    #endregion

    #region OnDisconnected

    /// <summary>
    ///   Fired when a connection is closed.
    /// </summary>
    [Description("Fired when a connection is closed.")]
    public event OnDisconnectedHandler OnDisconnected;
    public delegate void OnDisconnectedHandler(object sender, IpportDisconnectedEventArgs e);

    /// <summary>This event fires when a connection is terminated.</summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireDisconnected(int statusCode, string description) {
      if (OnDisconnected != null) {
        IpportDisconnectedEventArgs e = new IpportDisconnectedEventArgs();
        e.Charset = obj.GetCharset();
        e._StatusCode = statusCode;
        e._Description = description;

        try {
          OnDisconnected(this, e);
        } catch (Exception ex) {
          Asn1Codec.MailException ce = new Asn1Codec.MailException(ex, -1, "An unhandled error occurred in the Disconnected event handler: " + ex.Message);
          ReportEventError(ce);
          obj.ReportError(ce);
        }
      }
    }
    #endregion

    #region OnError

    /// <summary>
    ///   Information about errors during data delivery.
    /// </summary>
    [Description("Information about errors during data delivery.")]
    public event OnErrorHandler OnError;
    public delegate void OnErrorHandler(object sender, IpportErrorEventArgs e);

    /// <summary>This event is fired in case of exceptional conditions during message handling.</summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireError(int errorCode, string description) {
      if (OnError != null) {
        IpportErrorEventArgs e = new IpportErrorEventArgs();
        e.Charset = obj.GetCharset();
        e._ErrorCode = errorCode;
        e._Description = description;

        try {
          OnError(this, e);
        } catch (Exception ex) {
          // ReportEventError is not called here. That would raise OnError again, which is the
          // handler that just threw.
          Asn1Codec.MailException ce = new Asn1Codec.MailException(ex, -1, "An unhandled error occurred in the Error event handler: " + ex.Message);
          obj.ReportError(ce);
        }
      }
    }
    #endregion

    #region OnReadyToSend

    /// <summary>
    ///   Fired when the component is ready to send data.
    /// </summary>
    [Description("Fired when the component is ready to send data.")]
    public event OnReadyToSendHandler OnReadyToSend;
    public delegate void OnReadyToSendHandler(object sender, IpportReadyToSendEventArgs e);

    /// <summary>This event fires when the component is ready to send data.</summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireReadyToSend() {
      if (OnReadyToSend != null) {
        IpportReadyToSendEventArgs e = new IpportReadyToSendEventArgs();
        e.Charset = obj.GetCharset();

        try {
          OnReadyToSend(this, e);
        } catch (Exception ex) {
          Asn1Codec.MailException ce = new Asn1Codec.MailException(ex, -1, "An unhandled error occurred in the ReadyToSend event handler: " + ex.Message);
          ReportEventError(ce);
          obj.ReportError(ce);
        }
      }
    }
    #endregion

    #region OnSSLServerAuthentication

    /// <summary>
    ///   Fired after the server presents its certificate to the client.
    /// </summary>
    [Description("Fired after the server presents its certificate to the client.")]
    public event OnSSLServerAuthenticationHandler OnSSLServerAuthentication;
    public delegate void OnSSLServerAuthenticationHandler(object sender, IpportSSLServerAuthenticationEventArgs e);

    /// <summary>This event is fired when the server presents its certificates.</summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireSSLServerAuthentication(byte[] certEncoded, string certSubject, string certIssuer, string status, bool[] accept) {
      if (OnSSLServerAuthentication != null) {
        IpportSSLServerAuthenticationEventArgs e = new IpportSSLServerAuthenticationEventArgs();
        e.Charset = obj.GetCharset();
        e._CertEncodedB = certEncoded;
        e._CertSubject = certSubject;
        e._CertIssuer = certIssuer;
        e._Status = status;
        // The handler sees the control's current accept decision and may override it.
        e._Accept = accept[0];

        try {
          OnSSLServerAuthentication(this, e);
        } catch (Exception ex) {
          Asn1Codec.MailException ce = new Asn1Codec.MailException(ex, -1, "An unhandled error occurred in the SSLServerAuthentication event handler: " + ex.Message);
          ReportEventError(ce);
          obj.ReportError(ce);
        }
        // The write-back runs even when the handler threw, so any change it made before throwing
        // still counts.
        accept[0] = e._Accept;
      }
    }
    #endregion

    #region OnSSLStatus

    /// <summary>
    ///   Shows the progress of the secure connection.
    /// </summary>
    [Description("Shows the progress of the secure connection.")]
    public event OnSSLStatusHandler OnSSLStatus;
    public delegate void OnSSLStatusHandler(object sender, IpportSSLStatusEventArgs e);

    /// <summary>This event is fired to show the progress of the secure connection.</summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireSSLStatus(string message) {
      if (OnSSLStatus != null) {
        IpportSSLStatusEventArgs e = new IpportSSLStatusEventArgs();
        e.Charset = obj.GetCharset();
        e._Message = message;

        try {
          OnSSLStatus(this, e);
        } catch (Exception ex) {
          Asn1Codec.MailException ce = new Asn1Codec.MailException(ex, -1, "An unhandled error occurred in the SSLStatus event handler: " + ex.Message);
          ReportEventError(ce);
          obj.ReportError(ce);
        }
      }
    }
    #endregion

    /// <summary>
    /// OnError is raised outside a try here. An exception from that handler leaves the calling Fire
    /// method before obj.ReportError runs.
    /// </summary>
    private void ReportEventError(Asn1Codec.MailException ce) {
      if (OnError != null) {
        IpportErrorEventArgs e = new IpportErrorEventArgs();
        e._ErrorCode = ce.ErrorCode();
        e._Description = ce.GetDescription();
        OnError(this, e);
      }
    }
    #region Async Methods and Events

    /// <summary>
    /// This event is the asynchronous response for Connect.
    /// </summary>
    public event OnConnectCompletedHandler ConnectCompleted;
    /// <summary>
    /// This event delegate is the asynchronous response for Connect.
    /// </summary>
    public delegate void OnConnectCompletedHandler(object sender, IpportAsyncCompletedEventArgs e);

    /// <summary>
    /// This event is the asynchronous response for Disconnect.
    /// </summary>
    public event OnDisconnectCompletedHandler DisconnectCompleted;
    /// <summary>
    /// This event delegate is the asynchronous response for Disconnect.
    /// </summary>
    public delegate void OnDisconnectCompletedHandler(object sender, IpportAsyncCompletedEventArgs e);

    /// <summary>
    /// This event is the asynchronous response for GetLine.
    /// </summary>
    public event OnGetLineCompletedHandler GetLineCompleted;
    /// <summary>
    /// This event delegate is the asynchronous response for GetLine.
    /// </summary>
    public delegate void OnGetLineCompletedHandler(object sender, IpportAsyncCompletedEventArgs e);

    /// <summary>
    /// This event is the asynchronous response for Send.
    /// </summary>
    public event OnSendCompletedHandler SendCompleted;
    /// <summary>
    /// This event delegate is the asynchronous response for Send.
    /// </summary>
    public delegate void OnSendCompletedHandler(object sender, IpportAsyncCompletedEventArgs e);

    /// <summary>
    /// This event is the asynchronous response for SendFile.
    /// </summary>
    public event OnSendFileCompletedHandler SendFileCompleted;
    /// <summary>
    /// This event delegate is the asynchronous response for SendFile.
    /// </summary>
    public delegate void OnSendFileCompletedHandler(object sender, IpportAsyncCompletedEventArgs e);

    /// <summary>
    /// This event is the asynchronous response for SendLine.
    /// </summary>
    public event OnSendLineCompletedHandler SendLineCompleted;
    /// <summary>
    /// This event delegate is the asynchronous response for SendLine.
    /// </summary>
    public delegate void OnSendLineCompletedHandler(object sender, IpportAsyncCompletedEventArgs e);

    /// <summary>
    /// This event is the asynchronous response for SetReceiveStream.
    /// </summary>
    public event OnSetReceiveStreamCompletedHandler SetReceiveStreamCompleted;
    /// <summary>
    /// This event delegate is the asynchronous response for SetReceiveStream.
    /// </summary>
    public delegate void OnSetReceiveStreamCompletedHandler(object sender, IpportAsyncCompletedEventArgs e);

    /// <summary>
    /// This event is the asynchronous response for SetSendStream.
    /// </summary>
    public event OnSetSendStreamCompletedHandler SetSendStreamCompleted;
    /// <summary>
    /// This event delegate is the asynchronous response for SetSendStream.
    /// </summary>
    public delegate void OnSetSendStreamCompletedHandler(object sender, IpportAsyncCompletedEventArgs e);

    /// <summary>
    /// This event is the asynchronous response for StartSSL.
    /// </summary>
    public event OnStartSSLCompletedHandler StartSSLCompleted;
    /// <summary>
    /// This event delegate is the asynchronous response for StartSSL.
    /// </summary>
    public delegate void OnStartSSLCompletedHandler(object sender, IpportAsyncCompletedEventArgs e);

    #endregion

    /// <summary>
    /// Gets or sets an object that can be used to synchronize access to this component.
    /// </summary>
    [Description("Gets or sets an object that can be used to synchronize access to this component.")]
    public object SyncRoot {
      // Reads and writes go to the control, so replacing the sync root affects the control's own
      // locking.
      get {
        return obj.GetSyncRoot();
      }
      set {
        obj.SetSyncRoot(value);
      }
    }

    #region Public Methods

    #region AcceptData

    /// <summary>
    ///   Enables or disables data reception (the DataIn event).
    /// </summary>
    [Description("Enables or disables data reception (the DataIn event).")]
    [Category("IPPort")]
    [DefaultValue(true)]
    public bool AcceptData {
      get {
        try {
          return obj.IsAutoRead();
        }
        catch ( Asn1Codec.MailException e1) {
          throw new IPWorksIpportException(e1);
        }
      }
      set {
        try {
          obj.SetAutoRead((bool)value);
        }
        catch ( Asn1Codec.MailException e1) {
          throw new IPWorksIpportException(e1);
        }
      }
    }
    #endregion
    #region BytesSent

    /// <summary>
    ///   The number of bytes actually sent after an assignment to DataToSend .
    /// </summary>
    [Description("The number of bytes actually sent after an assignment to DataToSend .")]
    [Category("IPPort")]
    [DefaultValue(0)]
    public int BytesSent {
      get {
        try {
          return obj.GetBytesSent();
        }
        catch ( Asn1Codec.MailException e1) {
          throw new IPWorksIpportException(e1);
        }
      }
    }
    #endregion
    #region Connected

    /// <summary>
    ///   Triggers a connection or disconnection.
    /// </summary>
    [Description("Triggers a connection or disconnection.")]
    [Category("IPPort")]
    [DefaultValue(false)]
    public bool Connected {
      get {
        try {
          return obj.IsConnected2();
        }
        catch ( Asn1Codec.MailException e1) {
          throw new IPWorksIpportException(e1);
        }
      }
      set {
        try {
          obj.ConnectInternal((bool)value);
        }
        catch ( Asn1Codec.MailException e1) {
          throw new IPWorksIpportException(e1);
        }
      }
    }
    #endregion
    #region DataToSend, DataToSendB

    /// <summary>
    ///   A string of data to be sent to the remote host.
    /// </summary>
    [Description("A string of data to be sent to the remote host.")]
    [Category("IPPort")]
    public byte[] DataToSendB {
      // Reading always yields an empty array. The property only sends, and sending happens on
      // assignment.
      get {
        try {
          {
            return new byte[0];
          }
        }
        catch ( Asn1Codec.MailException e1) {
          throw new IPWorksIpportException(e1);
        }
      }
      set {
        try {
          // The array is cloned so later changes by the caller cannot alter the bytes handed to
          // the control.
          obj.SendBytesChecked(value != null ? (byte[])value.Clone() : null);
        }
        catch ( Asn1Codec.MailException e1) {
          throw new IPWorksIpportException(e1);
        }
      }
    }
    [Description("A string of data to be sent to the remote host.")]
    [Category("IPPort")]
    [DefaultValue("")]
    public string DataToSend {
      // Always empty on read; assigning encodes the string with the current Charset and sends it
      // at once.
      get {
        try {
          {
            return "";
          }
        }
        catch ( Asn1Codec.MailException e1) {
          throw new IPWorksIpportException(e1);
        }
      }
      set {
        try {
          obj.SendBytesChecked(Support.TextCodec.GetBytes((string)value, obj.GetCharset()));
        }
        catch ( Asn1Codec.MailException e1) {
          throw new IPWorksIpportException(e1);
        }
      }
    }
    /// <summary>
    /// A method to allow passing values with any offset.
    /// </summary>
    /// <param name="value">The buffer containing the new value (for offset).</param>
    /// <param name="offset">The index of where the data starts in 'value'.</param>
    /// <param name="length">The length of the data to use from 'value'.</param>
    public void SetDataToSend(byte[] value, int offset, int length) {
      // Only the slice from offset for length bytes is sent, which avoids copying the whole buffer
      // first.
      try {
        obj.SendBytesChecked(Asn1Codec.CodecUtilities.SliceBytes(value, offset, length));
      }
      catch ( Asn1Codec.MailException e1) {
        throw new IPWorksIpportException(e1);
      }
    }
    #endregion
    #region EOL, EOLB

    /// <summary>
    ///   Used to break the incoming data stream into chunks separated by EOL.
    /// </summary>
    [Description("Used to break the incoming data stream into chunks separated by EOL.")]
    [Category("IPPort")]
    public byte[] EOLB {
      // The returned array comes straight from the control and is not cloned.
      get {
        try {
          return obj.GetCustomData();
        }
        catch ( Asn1Codec.MailException e1) {
          throw new IPWorksIpportException(e1);
        }
      }
      set {
        try {
          // The value is cloned for the same reason as in DataToSendB. Null is passed through to
          // the control as is.
          obj.SetCustomData(value != null ? (byte[])value.Clone() : null);
        }
        catch ( Asn1Codec.MailException e1) {
          throw new IPWorksIpportException(e1);
        }
      }
    }
    [Description("Used to break the incoming data stream into chunks separated by EOL.")]
    [Category("IPPort")]
    [DefaultValue("")]
    public string EOL {
      get {
        try {
          {
            return Support.TextCodec.GetString(obj.GetCustomData(), obj.GetCharset());
          }
        }
        catch ( Asn1Codec.MailException e1) {
          throw new IPWorksIpportException(e1);
        }
      }
      set {
        try {
          // The string is encoded with the current Charset. Changing Charset afterwards does not
          // re-encode a stored EOL.
          obj.SetCustomData(Support.TextCodec.GetBytes((string)value, obj.GetCharset()));
        }
        catch ( Asn1Codec.MailException e1) {
          throw new IPWorksIpportException(e1);
        }
      }
    }
    /// <summary>
    /// A method to allow passing values with any offset.
    /// </summary>
    /// <param name="value">The buffer containing the new value (for offset).</param>
    /// <param name="offset">The index of where the data starts in 'value'.</param>
    /// <param name="length">The length of the data to use from 'value'.</param>
    public void SetEOL(byte[] value, int offset, int length) {
      try {
        obj.SetCustomData(Asn1Codec.CodecUtilities.SliceBytes(value, offset, length));
      }
      catch ( Asn1Codec.MailException e1) {
        throw new IPWorksIpportException(e1);
      }
    }
    #endregion
    #region Firewall

    /// <summary>
    ///   A set of properties related to firewall access.
    /// </summary>
    [Description("A set of properties related to firewall access.")]
    [Category("IPPort")]
    public Firewall Firewall {
      get {
        try {
          Asn1Codec.FirewallSettings info = obj.GetFirewall();
          // Each read builds a new wrapper, so two reads are not reference-equal.
          return info == null ? null : new Firewall(info);
        }
        catch ( Asn1Codec.MailException e1) {
          throw new IPWorksIpportException(e1);
        }
      }
      set {
        try {
          obj.SetFirewall(value != null ? value.Unwrap() : null);
        }
        catch ( Asn1Codec.MailException e1) {
          throw new IPWorksIpportException(e1);
        }
      }
    }
    /// <summary>
    /// The designer finds ShouldSerialize methods by naming convention. A null Firewall is left out
    /// of generated code.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    private bool ShouldSerializeFirewall() {
      return this.Firewall != null;
    }
    #endregion
    #region KeepAlive

    /// <summary>
    ///   When True, KEEPALIVE packets are enabled (for long connections).
    /// </summary>
    [Description("When True, KEEPALIVE packets are enabled (for long connections).")]
    [Category("IPPort")]
    [DefaultValue(false)]
    public bool KeepAlive {
      get {
        try {
          return obj.GetTcpKeepAlive();
        }
        catch ( Asn1Codec.MailException e1) {
          throw new IPWorksIpportException(e1);
        }
      }
      set {
        try {
          obj.SetTcpKeepAlive((bool)value);
        }
        catch ( Asn1Codec.MailException e1) {
          throw new IPWorksIpportException(e1);
        }
      }
    }
    #endregion
    #region Linger

    /// <summary>
    ///   When set to True, connections are terminated gracefully.
    /// </summary>
    [Description("When set to True, connections are terminated gracefully.")]
    [Category("IPPort")]
    [DefaultValue(true)]
    public bool Linger {
      get {
        try {
          return obj.GetLinger();
        }
        catch ( Asn1Codec.MailException e1) {
          throw new IPWorksIpportException(e1);
        }
      }
      set {
        try {
          obj.SetLinger((bool)value);
        }
        catch ( Asn1Codec.MailException e1) {
          throw new IPWorksIpportException(e1);
        }
      }
    }
    #endregion
    #region LocalHost

    /// <summary>
    ///   The name of the local host or user-assigned IP interface through which connections are initiated or accepted.
    /// </summary>
    [Description("The name of the local host or user-assigned IP interface through which connections are initiated or accepted.")]
    [Category("IPPort")]
    [DefaultValue("")]
    public string LocalHost {
      get {
        try {
          return obj.GetLocalHost();
        }
        catch ( Asn1Codec.MailException e1) {
          throw new IPWorksIpportException(e1);
        }
      }
      set {
        try {
          obj.SetLocalHost((string)value);
        }
        catch ( Asn1Codec.MailException e1) {
          throw new IPWorksIpportException(e1);
        }
      }
    }
    #endregion
    #region LocalPort

    /// <summary>
    ///   The TCP port in the local host where the component binds.
    /// </summary>
    [Description("The TCP port in the local host where the component binds.")]
    [Category("IPPort")]
    [DefaultValue(0)]
    public int LocalPort {
      get {
        try {
          return obj.GetLocalPort();
        }
        catch ( Asn1Codec.MailException e1) {
          throw new IPWorksIpportException(e1);
        }
      }
      set {
        try {
          obj.SetLocalPort((int)value);
        }
        catch ( Asn1Codec.MailException e1) {
          throw new IPWorksIpportException(e1);
        }
      }
    }
    #endregion

    #region ReadyToSend
    /// <summary>
    ///   Indicates whether the component is ready to send data.
    /// </summary>
    /// <remarks>
    ///   Indicates whether the component is ready to send data.
    /// </remarks>
    [Description("Indicates whether the component is ready to send data.")]
    [Category("IPPort")]
    [DefaultValue(false)]
    public bool ReadyToSend {
      get {
        try {
          return obj.IsReadyToSend();
        }
        catch ( Asn1Codec.MailException e1) {
          throw new IPWorksIpportException(e1);
        }
      }
    }
    #endregion
    #region RecordLength

    /// <summary>
    ///   The length of received data records.
    /// </summary>
    [Description("The length of received data records.")]
    [Category("IPPort")]
    [DefaultValue(0)]
    public int RecordLength {
      get {
        try {
          return obj.GetBlockSize();
        }
        catch ( Asn1Codec.MailException e1) {
          throw new IPWorksIpportException(e1);
        }
      }
      set {
        try {
          obj.SetBlockSize((int)value);
        }
        catch ( Asn1Codec.MailException e1) {
          throw new IPWorksIpportException(e1);
        }
      }
    }
    #endregion
    #region RemoteHost

    /// <summary>
    ///   The address of the remote host.  Domain names are resolved to IP addresses.
    /// </summary>
    [Description("The address of the remote host.  Domain names are resolved to IP addresses.")]
    [Category("IPPort")]
    [DefaultValue("")]
    public string RemoteHost {
      get {
        try {
          return obj.GetRemoteHost();
        }
        catch ( Asn1Codec.MailException e1) {
          throw new IPWorksIpportException(e1);
        }
      }
      set {
        try {
          obj.SetRemoteHost((string)value);
        }
        catch ( Asn1Codec.MailException e1) {
          throw new IPWorksIpportException(e1);
        }
      }
    }
    #endregion
    #region RemotePort

    /// <summary>
    ///   The TCP port in the remote host.
    /// </summary>
    [Description("The TCP port in the remote host.")]
    [Category("IPPort")]
    [DefaultValue(0)]
    public int RemotePort {
      get {
        try {
          return obj.GetRemotePort();
        }
        catch ( Asn1Codec.MailException e1) {
          throw new IPWorksIpportException(e1);
        }
      }
      set {
        try {
          obj.SetRemotePort((int)value);
        }
        catch ( Asn1Codec.MailException e1) {
          throw new IPWorksIpportException(e1);
        }
      }
    }
    #endregion
    #region SingleLineMode

    /// <summary>
    ///   Special mode for line-oriented protocols.
    /// </summary>
    [Description("Special mode for line-oriented protocols.")]
    [Category("IPPort")]
    [DefaultValue(false)]
    public bool SingleLineMode {
      get {
        try {
          return obj.GetSingleLineMode();
        }
        catch ( Asn1Codec.MailException e1) {
          throw new IPWorksIpportException(e1);
        }
      }
      set {
        try {
          obj.SetSingleLineMode((bool)value);
        }
        catch ( Asn1Codec.MailException e1) {
          throw new IPWorksIpportException(e1);
        }
      }
    }
    #endregion
    #region SSLAcceptServerCert

    /// <summary>
    ///   Instructs the component to unconditionally accept the server certificate that matches the supplied certificate.
    /// </summary>
    [Description("Instructs the component to unconditionally accept the server certificate that matches the supplied certificate.")]
    [Category("IPPort")]
    public Certificate SSLAcceptServerCert {
      get {
        try {
          Asn1Codec.Certificate2 info = obj.GetSslCertificate();
          return info == null ? null : new Certificate(info);
        }
        catch ( Asn1Codec.MailException e1) {
          throw new IPWorksIpportException(e1);
        }
      }
      set {
        try {
          obj.SetSslCertificate(value != null ? value.Unwrap() : null);
        }
        catch ( Asn1Codec.MailException e1) {
          throw new IPWorksIpportException(e1);
        }
      }
    }
    [EditorBrowsable(EditorBrowsableState.Never)]
    private bool ShouldSerializeSSLAcceptServerCert() {
      return SSLAcceptServerCert != null;
    }
    #endregion
    #region SSLCert

    /// <summary>
    ///   The certificate to be used during SSL negotiation.
    /// </summary>
    [Description("The certificate to be used during SSL negotiation.")]
    [Category("IPPort")]
    public Certificate SSLCert {
      get {
        try {
          Asn1Codec.Certificate2 info = obj.GetState();
          return info == null ? null : new Certificate(info);
        }
        catch ( Asn1Codec.MailException e1) {
          throw new IPWorksIpportException(e1);
        }
      }
      set {
        try {
          obj.SetState(value != null ? value.Unwrap() : null);
        }
        catch ( Asn1Codec.MailException e1) {
          throw new IPWorksIpportException(e1);
        }
      }
    }
    [EditorBrowsable(EditorBrowsableState.Never)]
    private bool ShouldSerializeSSLCert() {
      return SSLCert != null;
    }
    #endregion
    #region SSLEnabled

    /// <summary>
    ///   Whether TLS/SSL is enabled.
    /// </summary>
    [Description("Whether TLS/SSL is enabled.")]
    [Category("IPPort")]
    [DefaultValue(false)]
    public bool SSLEnabled {
      get {
        try {
          return obj.IsSslEnabled();
        }
        catch ( Asn1Codec.MailException e1) {
          throw new IPWorksIpportException(e1);
        }
      }
      set {
        try {
          obj.SetSslEnabled((bool)value);
        }
        catch ( Asn1Codec.MailException e1) {
          throw new IPWorksIpportException(e1);
        }
      }
    }
    #endregion
    #region SSLServerCert

    /// <summary>
    ///   The server certificate for the last established connection.
    /// </summary>
    /// <remarks>
    ///   The server certificate for the last established connection.
    /// </remarks>
    [Description("The server certificate for the last established connection.")]
    [Category("IPPort")]
    public Certificate SSLServerCert {
      get {
        try {
          Asn1Codec.Certificate2 info = obj.GetServerCertificate();
          return info == null ? null : new Certificate(info);
        }
        catch ( Asn1Codec.MailException e1) {
          throw new IPWorksIpportException(e1);
        }
      }
    }
    /// <summary>
    /// The server certificate is only known after a connection, so it is never persisted by the
    /// designer.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    private bool ShouldSerializeSSLServerCert() {
      return false;
    }
    #endregion
    #region SSLStartMode

    /// <summary>
    ///   Determines how the component starts the SSL negotiation.
    /// </summary>
    [Description("Determines how the component starts the SSL negotiation.")]
    [Category("IPPort")]
    [DefaultValue(IpportSSLStartModes.sslNone)]
    public IpportSSLStartModes SSLStartMode {
      get {
        try {
          return (IpportSSLStartModes)obj.GetSslMode();
        }
        catch ( Asn1Codec.MailException e1) {
          throw new IPWorksIpportException(e1);
        }
      }
      set {
        try {
          obj.SetSslMode((int)value);
        }
        catch ( Asn1Codec.MailException e1) {
          throw new IPWorksIpportException(e1);
        }
      }
    }
    #endregion
    #region Timeout

    /// <summary>
    ///   A timeout for the component.
    /// </summary>
    [Description("A timeout for the component.")]
    [Category("IPPort")]
    [DefaultValue(60)]
    public int Timeout {
      get {
        try {
          return obj.GetTimeoutCount();
        }
        catch ( Asn1Codec.MailException e1) {
          throw new IPWorksIpportException(e1);
        }
      }
      set {
        try {
          obj.SetTimeoutCount((int)value);
        }
        catch ( Asn1Codec.MailException e1) {
          throw new IPWorksIpportException(e1);
        }
      }
    }
    #endregion

    #region Config

    /// <summary>
    /// Sets or retrieves a configuration setting.
    /// </summary>
    /// <remarks>
    /// Config provides access to a variety of advanced configuration settings.
    /// </remarks>
    public string Config(string configurationString) {
      // These four keys are answered without running the license check or touching the control.
      if (configurationString == "NodeID") return Asn1Codec.NodeIdentity.GetNodeId();
      if (configurationString == "BuildInfo") return "20.0.8131";
      if (configurationString == "MajorVersion") return "20";
      if (configurationString == "LicenseInfo") return Asn1Codec.LicenseManager.GetLicenseInfo(11, typeof(Ipport), rtk, "");
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass = true;
      }
      try {
        return obj.Config(configurationString);
      }
      catch ( Asn1Codec.MailException e1) {
        throw new IPWorksIpportException(e1);
      }
    }
    #endregion
    #region Connect

    /// <summary>
    ///   Connects to a server.
    /// </summary>
    public void Connect(string host, int port) {
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass = true;
      }
      try {
        obj.Connect((string)host, (int)port);
      }
      catch ( Asn1Codec.MailException e1) {
        throw new IPWorksIpportException(e1);
      }
    }

    /// <summary>
    /// The async methods share one asyncMethodName slot. Only one async call can be outstanding at
    /// a time across all of them.
    /// </summary>
    public System.Threading.Tasks.Task ConnectAsync(string host, int port){
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass = true;
      }
      // The busy check and the claim run on the caller's thread before the task starts. A second
      // call made before then throws at once and does not return a faulted task.
      if(asyncMethodName.Length > 0){
        throw new System.InvalidOperationException("The previous call to '"+asyncMethodName+"' has not yet completed.");
      }
      asyncMethodName = "ConnectAsync";
      return System.Threading.Tasks.Task.Run(() => {
        // A MailException is given as the ErrorCode and Description in ConnectCompleted's args,
        // and then faults the returned task.
        Asn1Codec.MailException __ex = null;
        try {
          obj.Connect((string)host, (int)port);
        } catch (Asn1Codec.MailException _ex) {
        __ex = _ex;
        } finally {
          // The slot is cleared before the completion event fires, so a completion handler may
          // start the next async call.
          asyncMethodName = "";
          if (ConnectCompleted != null){
            IpportAsyncCompletedEventArgs e = new IpportAsyncCompletedEventArgs();
            // On success the args keep their defaults, so callers tell success from failure by the
            // error fields.
            if(__ex != null){
              e._ErrorCode = __ex.ErrorCode();
              e._Description = __ex.GetDescription();
            }
            // The completion event runs on a thread-pool thread, not on the caller's context.
            ConnectCompleted(this, e);
          }
        }
        if (__ex != null) throw new IPWorksIpportException(__ex);
      });
    }
    #endregion
    #region Disconnect

    /// <summary>
    ///   Closes the connection.
    /// </summary>
    public void Disconnect() {
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass = true;
      }
      try {
        obj.Disconnect();
      }
      catch ( Asn1Codec.MailException e1) {
        throw new IPWorksIpportException(e1);
      }
    }

    public System.Threading.Tasks.Task DisconnectAsync(){
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass = true;
      }
      if(asyncMethodName.Length > 0){
        throw new System.InvalidOperationException("The previous call to '"+asyncMethodName+"' has not yet completed.");
      }
      asyncMethodName = "DisconnectAsync";
      return System.Threading.Tasks.Task.Run(() => {
        Asn1Codec.MailException __ex = null;
        try {
          obj.Disconnect();
        } catch (Asn1Codec.MailException _ex) {
        __ex = _ex;
        } finally {
          asyncMethodName = "";
          if (DisconnectCompleted != null){
            IpportAsyncCompletedEventArgs e = new IpportAsyncCompletedEventArgs();
            if(__ex != null){
              e._ErrorCode = __ex.ErrorCode();
              e._Description = __ex.GetDescription();
            }
            DisconnectCompleted(this, e);
          }
        }
        if (__ex != null) throw new IPWorksIpportException(__ex);
      });
    }
    #endregion
    #region DoEvents

    /// <summary>
    ///   Processes events from the queue.
    /// </summary>
    public void DoEvents() {
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass = true;
      }
      try {
        // WaitBriefly lets the control process pending work, such as raising queued events, on the
        // calling thread.
        obj.WaitBriefly();
      }
      catch ( Asn1Codec.MailException e1) {
        throw new IPWorksIpportException(e1);
      }
    }
    #endregion
    #region GetLine

    /// <summary>
    ///   Reads the next line of data from the connection.
    /// </summary>
    public string GetLine() {
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass = true;
      }
      try {
        return obj.ReadLine();
      }
      catch ( Asn1Codec.MailException e1) {
        throw new IPWorksIpportException(e1);
      }
    }

    public System.Threading.Tasks.Task<string> GetLineAsync(){
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass = true;
      }
      if(asyncMethodName.Length > 0){
        throw new System.InvalidOperationException("The previous call to '"+asyncMethodName+"' has not yet completed.");
      }
      asyncMethodName = "GetLineAsync";
      return System.Threading.Tasks.Task.Run(() => {
        Asn1Codec.MailException __ex = null;
        // When ReadLine throws, the error is reported through GetLineCompleted and then faults
        // the task.
        string result = null;
        try {
          result = obj.ReadLine();
          return result;
        } catch (Asn1Codec.MailException _ex) { 
        __ex = _ex;
        throw new IPWorksIpportException(__ex);
        } finally {
          asyncMethodName = "";
          if (GetLineCompleted != null){
            IpportAsyncCompletedEventArgs e = new IpportAsyncCompletedEventArgs();
            if(__ex != null){
              e._ErrorCode = __ex.ErrorCode();
              e._Description = __ex.GetDescription();
            }
            GetLineCompleted(this, e);
          }
        }
      });
    }
    #endregion
    #region Interrupt

    /// <summary>
    ///   Interrupts the current method.
    /// </summary>
    public void Interrupt() {
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass = true;
      }
      try {
        obj.Interrupt();
      }
      catch ( Asn1Codec.MailException e1) {
        throw new IPWorksIpportException(e1);
      }
    }
    #endregion
    #region Reset

    /// <summary>
    ///   Reset the component.
    /// </summary>
    public void Reset() {
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass = true;
      }
      try {
        obj.Reset();
      }
      catch ( Asn1Codec.MailException e1) {
        throw new IPWorksIpportException(e1);
      }
    }
    #endregion
    #region Send

    /// <summary>
    ///   Sends the given data to the host.
    /// </summary>
    public void Send(byte[] text) {
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass = true;
      }
      try {
        // Unlike DataToSendB, the caller's array is passed without cloning. It should not be
        // changed while the send is in progress.
        obj.SendBytes((byte[])text);
      }
      catch ( Asn1Codec.MailException e1) {
        throw new IPWorksIpportException(e1);
      }
    }

    /// <summary>
    /// As with ConnectAsync, failures surface only in SendCompleted, and the array is used by the
    /// background task without being copied.
    /// </summary>
    public System.Threading.Tasks.Task SendAsync(byte[] text){
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass = true;
      }
      if(asyncMethodName.Length > 0){
        throw new System.InvalidOperationException("The previous call to '"+asyncMethodName+"' has not yet completed.");
      }
      asyncMethodName = "SendAsync";
      return System.Threading.Tasks.Task.Run(() => {
        Asn1Codec.MailException __ex = null;
        try {
          obj.SendBytes((byte[])text);
        } catch (Asn1Codec.MailException _ex) {
        __ex = _ex;
        } finally {
          asyncMethodName = "";
          if (SendCompleted != null){
            IpportAsyncCompletedEventArgs e = new IpportAsyncCompletedEventArgs();
            if(__ex != null){
              e._ErrorCode = __ex.ErrorCode();
              e._Description = __ex.GetDescription();
            }
            SendCompleted(this, e);
          }
        }
        if (__ex != null) throw new IPWorksIpportException(__ex);
      });
    }
    #endregion
    #region SendFile

    /// <summary>
    ///   Sends a file to the host.
    /// </summary>
    /// <remarks>
    ///   This method causes the component to send a file to the remote host.
    /// </remarks>
    public void SendFile(string fileName) {
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass = true;
      }
      try {
        obj.SendFile((string)fileName);
      }
      catch ( Asn1Codec.MailException e1) {
        throw new IPWorksIpportException(e1);
      }
    }

    public System.Threading.Tasks.Task SendFileAsync(string fileName){
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass = true;
      }
      if(asyncMethodName.Length > 0){
        throw new System.InvalidOperationException("The previous call to '"+asyncMethodName+"' has not yet completed.");
      }
      asyncMethodName = "SendFileAsync";
      return System.Threading.Tasks.Task.Run(() => {
        Asn1Codec.MailException __ex = null;
        try {
          obj.SendFile((string)fileName);
        } catch (Asn1Codec.MailException _ex) {
        __ex = _ex;
        } finally {
          asyncMethodName = "";
          if (SendFileCompleted != null){
            IpportAsyncCompletedEventArgs e = new IpportAsyncCompletedEventArgs();
            if(__ex != null){
              e._ErrorCode = __ex.ErrorCode();
              e._Description = __ex.GetDescription();
            }
            SendFileCompleted(this, e);
          }
        }
        if (__ex != null) throw new IPWorksIpportException(__ex);
      });
    }
    #endregion
    #region SendLine

    /// <summary>
    ///   Sends data to the host.
    /// </summary>
    public void SendLine(string text) {
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass = true;
      }
      try {
        obj.SendLine((string)text);
      }
      catch ( Asn1Codec.MailException e1) {
        throw new IPWorksIpportException(e1);
      }
    }

    public System.Threading.Tasks.Task SendLineAsync(string text){
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass = true;
      }
      if(asyncMethodName.Length > 0){
        throw new System.InvalidOperationException("The previous call to '"+asyncMethodName+"' has not yet completed.");
      }
      asyncMethodName = "SendLineAsync";
      return System.Threading.Tasks.Task.Run(() => {
        Asn1Codec.MailException __ex = null;
        try {
          obj.SendLine((string)text);
        } catch (Asn1Codec.MailException _ex) {
        __ex = _ex;
        } finally {
          asyncMethodName = "";
          if (SendLineCompleted != null){
            IpportAsyncCompletedEventArgs e = new IpportAsyncCompletedEventArgs();
            if(__ex != null){
              e._ErrorCode = __ex.ErrorCode();
              e._Description = __ex.GetDescription();
            }
            SendLineCompleted(this, e);
          }
        }
        if (__ex != null) throw new IPWorksIpportException(__ex);
      });
    }
    #endregion
    #region SetReceiveStream

    /// <summary>
    ///   Sets the stream to which incoming data is copied.
    /// </summary>
    public void SetReceiveStream(System.IO.Stream receiveStream) {
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass = true;
      }
      try {
        // The stream is wrapped by StreamAdapter before it is handed to the control.
        obj.SetSendStream(Support.StreamAdapter.FromStream((System.IO.Stream)receiveStream));
      }
      catch ( Asn1Codec.MailException e1) {
        throw new IPWorksIpportException(e1);
      }
    }

    public System.Threading.Tasks.Task SetReceiveStreamAsync(System.IO.Stream receiveStream){
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass = true;
      }
      if(asyncMethodName.Length > 0){
        throw new System.InvalidOperationException("The previous call to '"+asyncMethodName+"' has not yet completed.");
      }
      asyncMethodName = "SetReceiveStreamAsync";
      return System.Threading.Tasks.Task.Run(() => {
        Asn1Codec.MailException __ex = null;
        try {
          obj.SetSendStream(Support.StreamAdapter.FromStream((System.IO.Stream)receiveStream));
        } catch (Asn1Codec.MailException _ex) {
        __ex = _ex;
        } finally {
          asyncMethodName = "";
          if (SetReceiveStreamCompleted != null){
            IpportAsyncCompletedEventArgs e = new IpportAsyncCompletedEventArgs();
            if(__ex != null){
              e._ErrorCode = __ex.ErrorCode();
              e._Description = __ex.GetDescription();
            }
            SetReceiveStreamCompleted(this, e);
          }
        }
        if (__ex != null) throw new IPWorksIpportException(__ex);
      });
    }
    #endregion
    #region SetSendStream

    /// <summary>
    ///   Sends the entire contents of a stream.
    /// </summary>
    public void SetSendStream(System.IO.Stream sendStream) {
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass = true;
      }
      try {
        // The whole stream is sent in this call, so the stream must stay open until it returns.
        obj.SendStream(Support.StreamAdapter.FromStream((System.IO.Stream)sendStream));
      }
      catch ( Asn1Codec.MailException e1) {
        throw new IPWorksIpportException(e1);
      }
    }

    public System.Threading.Tasks.Task SetSendStreamAsync(System.IO.Stream sendStream){
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass = true;
      }
      if(asyncMethodName.Length > 0){
        throw new System.InvalidOperationException("The previous call to '"+asyncMethodName+"' has not yet completed.");
      }
      asyncMethodName = "SetSendStreamAsync";
      return System.Threading.Tasks.Task.Run(() => {
        Asn1Codec.MailException __ex = null;
        try {
          obj.SendStream(Support.StreamAdapter.FromStream((System.IO.Stream)sendStream));
        } catch (Asn1Codec.MailException _ex) {
        __ex = _ex;
        } finally {
          asyncMethodName = "";
          if (SetSendStreamCompleted != null){
            IpportAsyncCompletedEventArgs e = new IpportAsyncCompletedEventArgs();
            if(__ex != null){
              e._ErrorCode = __ex.ErrorCode();
              e._Description = __ex.GetDescription();
            }
            SetSendStreamCompleted(this, e);
          }
        }
        if (__ex != null) throw new IPWorksIpportException(__ex);
      });
    }
    #endregion
    #region StartSSL

    /// <summary>
    ///   Initiates TLS/SSL negotiation over an already connected socket.
    /// </summary>
    /// <remarks>
    ///   Initiates TLS/SSL negotiation over an already connected socket.
    /// </remarks>
    public void StartSSL() {
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass = true;
      }
      try {
        obj.StartSsl();
      }
      catch ( Asn1Codec.MailException e1) {
        throw new IPWorksIpportException(e1);
      }
    }

    public System.Threading.Tasks.Task StartSSLAsync(){
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass = true;
      }
      if(asyncMethodName.Length > 0){
        throw new System.InvalidOperationException("The previous call to '"+asyncMethodName+"' has not yet completed.");
      }
      asyncMethodName = "StartSSLAsync";
      return System.Threading.Tasks.Task.Run(() => {
        Asn1Codec.MailException __ex = null;
        try {
          // This runs on an already open connection. Completion, success or failure, is reported
          // through StartSSLCompleted.
          obj.StartSsl();
        } catch (Asn1Codec.MailException _ex) {
        __ex = _ex;
        } finally {
          asyncMethodName = "";
          if (StartSSLCompleted != null){
            IpportAsyncCompletedEventArgs e = new IpportAsyncCompletedEventArgs();
            if(__ex != null){
              e._ErrorCode = __ex.ErrorCode();
              e._Description = __ex.GetDescription();
            }
            StartSSLCompleted(this, e);
          }
        }
        if (__ex != null) throw new IPWorksIpportException(__ex);
      });
    }
    #endregion

    #endregion
  }
}
