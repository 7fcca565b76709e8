using System;
using System.ComponentModel;

using Asn1Codec;
using Support;

namespace nsoftware.IPWorks {
  public class Telnet : System.ComponentModel.Component, Asn1Codec.ITelnetEvents, Asn1Codec.ISslEvents {

    #region Target
    private const int TelnetProductId = 19;

    private TelnetClient obj;
    private object syncObj;

    private string rtk;
    private bool rtk_pass = false;

    private object uiContext;
    private static bool IsAndroid;
    private static System.Reflection.Assembly UIAssembly;

    /// <summary>
    /// Creates an instance of Telnet.
    /// </summary>
    public Telnet() : this("") { }

    /// <summary>
    /// Creates an instance of Telnet with the given UI thread context.
    /// </summary>
    public Telnet(object context) : this("") { 
      // The chained constructor has already built the client, so the context is stored last.
      uiContext = context;
    }

    /// <summary>
    /// Creates an instance of Telnet with the given runtime license.
    /// </summary>
    public Telnet(string rtk) {
      // These values match the DefaultValue attributes on the matching properties: KeepAlive
      // false, Linger true, LocalPort 0, SSLStartMode sslNone, Timeout 0 and Transparent false. A
      // MailException raised during this setup is swallowed.
      try {
        syncObj = new object();
        // The inner client receives this component as its event sink and shares syncObj as its
        // lock.
        obj = new TelnetClient(this, syncObj);
        obj.SetTcpKeepAlive(false);
        obj.SetLinger(true);
        obj.SetLocalPort(0);
        obj.SetRemoteHost("");
        obj.SetSslMode((int)TelnetSSLStartModes.sslNone);
        obj.SetTimeoutCount(0);
        obj.SetPaused(false);
      }
      catch (MailException e){}
      // A runtime key given to the constructor is checked at once. Without one, the check is
      // deferred to the first method call that tests rtk_pass.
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
    /// base.Dispose sits in finally so the component is still disposed when disposing the inner
    /// client throws.
    /// </summary>
    protected override void Dispose(bool disposing) {
      try { MyDispose(); }
      finally { base.Dispose(disposing); }
    }

    /// <summary>
    /// A LicenseException is caught here rather than passed to the caller. The trial dialog is
    /// shown, and rtk_pass is marked so the check does not repeat.
    /// </summary>
    private void DoLicenseCheck() {
      try {
        LicenseManager.CheckLicense(TelnetProductId, typeof(Telnet), rtk);
      }
      catch (LicenseException e) {
        string program = "IPWorks 2020 (Telnet)";
        string message = e.Message;
        ShowTrialDialog(message, program);
        rtk_pass = true;
      }
    }

    private void ShowTrialDialog(string error, string title) {
    }
    #endregion

    #region Properties

    #region RuntimeLicense

    /// <summary>
    ///  Runtime license key (derived automatically from the development license).
    /// </summary>
    [Category("Telnet")]
    [Description("Runtime license key (derived automatically from the development license).")]
    [DefaultValue("")]
    public string RuntimeLicense {
      // A key already set or derived is returned without another lookup. On the first read the key
      // is derived once and cached in rtk.
      get {
        if (rtk != null && rtk.Length > 0) {
          return rtk;
        }
        // Lookup failures are swallowed, and the getter then returns an empty string rather than
        // null.
        try {
          int code = 0;
          rtk = LicenseManager.GetRuntimeLicense(TelnetProductId, typeof(Telnet), ref code);
        }
        catch (Exception) {
        }
        if (rtk != null) {
          return rtk;
        }
        return "";
      }
      // Null or empty values are ignored, so they cannot clear a stored key. Only "-" clears it:
      // it is first stored, since its length is above zero, and then reset to null.
      set {
        if (value != null && value.Length > 0) {
          rtk = value;
        }
        if (value == "-") {
          rtk = null;
        }
      }
    }
    #endregion

    #region About

    /// <summary>
    ///  Information about the component.
    /// </summary>
    [Description("Information about the component. Click to visit the product web page.")]
    [DefaultValue("IPWorks 2020 - www.nsoftware.com")]
    public string About {
      get {
        return "IPWorks 2020 [Build 8131]";
      }
      // Assignments are ignored. The setter exists only so designers treat the property as
      // read/write.
      set {
      }
    }
    #endregion

    #region AcceptData



    /// <summary>
    ///  Enables or disables data reception (the <em>DataIn</em> event).
    /// </summary>
    [Category("Telnet")]
    [Description("Enables or disables data reception (the DataIn event).")]
    [DefaultValue(true)]
    public bool AcceptData {
      get {
        try {
          return obj.IsAutoRead();
        }
        catch (MailException e){
          throw new IPWorksTelnetException(e);
        }
      }
      set {
        try {
          obj.SetAutoRead((bool)value);
        }
        catch (MailException e){
          throw new IPWorksTelnetException(e);
        }
      }
    }
    #endregion
    #region BytesSent



    /// <summary>
    ///  The number of bytes actually sent after an assignment to <em>DataToSend</em> .
    /// </summary>
    [Category("Telnet")]
    [Description("The number of bytes actually sent after an assignment to DataToSend .")]
    [DefaultValue(0)]
    public int BytesSent {
      get {
        try {
          return obj.GetBytesSent();
        }
        catch (MailException e){
          throw new IPWorksTelnetException(e);
        }
      }
    }
    #endregion
    #region Command



    /// <summary>
    ///  A single character Telnet command code to be sent to the server.
    /// </summary>
    [Category("Telnet")]
    [Description("A single character Telnet command code to be sent to the server.")]
    [DefaultValue(0)]
    public int Command {
      // Command is write-only in effect. Setting it sends the code at once, and the getter always
      // returns 0.
      get {
        try {
          return 0;
        }
        catch (MailException e){
          throw new IPWorksTelnetException(e);
        }
      }
      set {
        try {
          obj.SendCommand((int)value);
        }
        catch (MailException e){
          throw new IPWorksTelnetException(e);
        }
      }
    }
    #endregion
    #region Connected



    /// <summary>
    ///  Triggers a connection or disconnection.
    /// </summary>
    [Category("Telnet")]
    [Description("Triggers a connection or disconnection.")]
    [DefaultValue(false)]
    public bool Connected {
      get {
        try {
          return obj.IsConnected2();
        }
        catch (MailException e){
          throw new IPWorksTelnetException(e);
        }
      }
      set {
        try {
          obj.ConnectInternal((bool)value);
        }
        catch (MailException e){
          throw new IPWorksTelnetException(e);
        }
      }
    }
    #endregion
    #region DataToSend



    /// <summary>
    ///  A string of data to be sent to the remote host.
    /// </summary>
    [Category("Telnet")]
    [Description("A string of data to be sent to the remote host.")]
    public byte[] DataToSendB {
      get {
        try {
          // Reading always gives an empty array, because assigning sends the data immediately.
          return new byte[0];
        }
        catch (MailException e){
          throw new IPWorksTelnetException(e);
        }
      }
      set {
        try {
          // The array is cloned so changes the caller makes after assigning do not alter what is
          // sent. Null is passed on as null.
          obj.SendBytesChecked((byte[])((value != null) ? value.Clone() : null));
        }
        catch (MailException e){
          throw new IPWorksTelnetException(e);
        }
      }
    }

    /// <summary>
    ///  A string of data to be sent to the remote host.
    /// </summary>
    [Category("Telnet")]
    [Description("A string of data to be sent to the remote host.")]
    [DefaultValue("")]
    public string DataToSend {
      get {
        try {
          return "";
        }
        catch (MailException e){
          throw new IPWorksTelnetException(e);
        }
      }
      set {
        try {
          // The text is encoded with the client's current charset, so changing the charset changes
          // the bytes sent.
          obj.SendBytesChecked(TextCodec.GetBytes(value, obj.GetCharset()));
        }
        catch (MailException e){
          throw new IPWorksTelnetException(e);
        }
      }
    }
    
    /// <summary>
    /// Only the bytes from offset up to offset + length are sent. For example, offset 2 and length
    /// 3 on a 10-byte array sends bytes 2 to 4.
    /// </summary>
    public void SetDataToSend(byte[] value, int offset, int length) {
      try {
        obj.SendBytesChecked(CodecUtilities.SliceBytes(value, offset, length));
      }
      catch (MailException e){
        throw new IPWorksTelnetException(e);
      }
    }
    #endregion
    #region DontOption



    /// <summary>
    ///  A single character Telnet option code to be sent to the server with the Telnet DONT command.
    /// </summary>
    [Category("Telnet")]
    [Description("A single character Telnet option code to be sent to the server with the Telnet DONT command.")]
    [DefaultValue(0)]
    public int DontOption {
      get {
        try {
          // Setting DontOption sends DONT with this option code at once. The getter always returns
          // 0.
          return 0;
        }
        catch (MailException e){
          throw new IPWorksTelnetException(e);
        }
      }
      set {
        try {
          obj.SendDont((int)value);
        }
        catch (MailException e){
          throw new IPWorksTelnetException(e);
        }
      }
    }
    #endregion
    #region DoOption



    /// <summary>
    ///  A single character Telnet option code to be sent to the server with the Telnet DO command.
    /// </summary>
    [Category("Telnet")]
    [Description("A single character Telnet option code to be sent to the server with the Telnet DO command.")]
    [DefaultValue(0)]
    public int DoOption {
      get {
        try {
          // Setting DoOption sends DO with this option code at once. The getter always returns 0.
          return 0;
        }
        catch (MailException e){
          throw new IPWorksTelnetException(e);
        }
      }
      set {
        try {
          obj.SendDo((int)value);
        }
        catch (MailException e){
          throw new IPWorksTelnetException(e);
        }
      }
    }
    #endregion
    #region DoSubOption



    /// <summary>
    ///  A Telnet SubOption to send to the server with the SubOption command.
    /// </summary>
    [Category("Telnet")]
    [Description("A Telnet SubOption to send to the server with the SubOption command.")]
    public byte[] DoSubOptionB {
      get {
        try {
          return new byte[0];
        }
        catch (MailException e){
          throw new IPWorksTelnetException(e);
        }
      }
      set {
        try {
          // The suboption bytes are cloned before sending, so later edits by the caller do not
          // affect them.
          obj.SendSubnegotiation((byte[])((value != null) ? value.Clone() : null));
        }
        catch (MailException e){
          throw new IPWorksTelnetException(e);
        }
      }
    }

    /// <summary>
    ///  A Telnet SubOption to send to the server with the SubOption command.
    /// </summary>
    [Category("Telnet")]
    [Description("A Telnet SubOption to send to the server with the SubOption command.")]
    [DefaultValue("")]
    public string DoSubOption {
      get {
        try {
          return "";
        }
        catch (MailException e){
          throw new IPWorksTelnetException(e);
        }
      }
      set {
        try {
          obj.SendSubnegotiation(TextCodec.GetBytes(value, obj.GetCharset()));
        }
        catch (MailException e){
          throw new IPWorksTelnetException(e);
        }
      }
    }
    
    public void SetDoSubOption(byte[] value, int offset, int length) {
      try {
        obj.SendSubnegotiation(CodecUtilities.SliceBytes(value, offset, length));
      }
      catch (MailException e){
        throw new IPWorksTelnetException(e);
      }
    }
    #endregion
    #region Firewall



    /// <summary>
    ///  A set of properties related to firewall access.
    /// </summary>
    /// <remarks>
    ///  This property includes subproperties which describe the firewall that the component should connect through, if any.
    /// </remarks>
    [Category("Telnet")]
    [Description("A set of properties related to firewall access.")]
    public Firewall Firewall {
      get {
        try {
          FirewallSettings inst = obj.GetFirewall();
          // A new wrapper is made on each read, so changes made to a returned Firewall apply only
          // after it is assigned back.
          return ( inst != null) ? new Firewall(inst) : null;
        }
        catch (MailException e){
          throw new IPWorksTelnetException(e);
        }
      }
      set {
        try {
          obj.SetFirewall((value != null) ? value.Unwrap() : null);
        }
        catch (MailException e){
          throw new IPWorksTelnetException(e);
        }
      }
    }
    /// <summary>
    /// This is the designer serialization hook. The setting is serialized only when a firewall
    /// object exists.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    private bool ShouldSerializeFirewall() {
      return (Firewall != null);
    }
    #endregion
    #region KeepAlive



    /// <summary>
    ///  When True, KEEPALIVE packets are enabled (for long connections).
    /// </summary>
    [Category("Telnet")]
    [Description("When True, KEEPALIVE packets are enabled (for long connections).")]
    [DefaultValue(false)]
    public bool KeepAlive {
      get {
        try {
          return obj.GetTcpKeepAlive();
        }
        catch (MailException e){
          throw new IPWorksTelnetException(e);
        }
      }
      set {
        try {
          obj.SetTcpKeepAlive((bool)value);
        }
        catch (MailException e){
          throw new IPWorksTelnetException(e);
        }
      }
    }
    #endregion
    #region Linger



    /// <summary>
    ///  When set to True, connections are terminated gracefully.
    /// </summary>
    [Category("Telnet")]
    [Description("When set to True, connections are terminated gracefully.")]
    [DefaultValue(true)]
    public bool Linger {
      get {
        try {
          return obj.GetLinger();
        }
        catch (MailException e){
          throw new IPWorksTelnetException(e);
        }
      }
      set {
        try {
          obj.SetLinger((bool)value);
        }
        catch (MailException e){
          throw new IPWorksTelnetException(e);
        }
      }
    }
    #endregion
    #region LocalHost



    /// <summary>
    ///  The name of the local host or user-assigned IP interface through which connections are initiated or accepted.
    /// </summary>
    [Category("Telnet")]
    [Description("The name of the local host or user-assigned IP interface through which connections are initiated or accepted.")]
    [DefaultValue("")]
    public string LocalHost {
      get {
        try {
          return obj.GetLocalHost();
        }
        catch (MailException e){
          throw new IPWorksTelnetException(e);
        }
      }
      set {
        try {
          obj.SetLocalHost((string)value);
        }
        catch (MailException e){
          throw new IPWorksTelnetException(e);
        }
      }
    }
    #endregion
    #region LocalPort



    /// <summary>
    ///  The TCP port in the local host where <em>IPPort</em> binds.
    /// </summary>
    /// <remarks>
    /// The default of 0 requests any available port for outgoing connections.
    /// </remarks>
    [Category("Telnet")]
    [Description("The TCP port in the local host where IPPort binds.")]
    [DefaultValue(0)]
    public int LocalPort {
      get {
        try {
          return obj.GetLocalPort();
        }
        catch (MailException e){
          throw new IPWorksTelnetException(e);
        }
      }
      set {
        try {
          obj.SetLocalPort((int)value);
        }
        catch (MailException e){
          throw new IPWorksTelnetException(e);
        }
      }
    }
    #endregion
    #region RemoteHost



    /// <summary>
    ///  The address of the remote host.  Domain names are resolved to IP addresses.
    /// </summary>
    [Category("Telnet")]
    [Description("The address of the remote host.  Domain names are resolved to IP addresses.")]
    [DefaultValue("")]
    public string RemoteHost {
      get {
        try {
          return obj.GetRemoteHost();
        }
        catch (MailException e){
          throw new IPWorksTelnetException(e);
        }
      }
      set {
        try {
          obj.SetRemoteHost((string)value);
        }
        catch (MailException e){
          throw new IPWorksTelnetException(e);
        }
      }
    }
    #endregion
    #region RemotePort



    /// <summary>
    ///  The secure Telnet port in the remote host (default is 23).
    /// </summary>
    [Category("Telnet")]
    [Description("The secure Telnet port in the remote host (default is 23).")]
    [DefaultValue(23)]
    public int RemotePort {
      get {
        try {
          return obj.GetRemotePort();
        }
        catch (MailException e){
          throw new IPWorksTelnetException(e);
        }
      }
      set {
        try {
          obj.SetRemotePort((int)value);
        }
        catch (MailException e){
          throw new IPWorksTelnetException(e);
        }
      }
    }
    #endregion
    #region SSLAcceptServerCert



    /// <summary>
    ///  Instructs the component to unconditionally accept the server certificate that matches the supplied certificate.
    /// </summary>
    /// <remarks>
    ///  If this property is set to a valid Certificate object, the component will unconditionally accept this
    /// certificate as valid when given by the server, regardless of the contents of the server certificate.
    /// This property should only be set when necessary. This property overrides the functionality of the
    /// <em>SSLServerAuthentication</em> event, so your code will not receive the event if this property is set.
    /// 
    /// This property is left blank by default, which causes all server certificates to be passed to your
    /// application via the <em>SSLServerAuthentication</em> event.
    /// </remarks>
    [Category("Telnet")]
    [Description("Instructs the component to unconditionally accept the server certificate that matches the supplied certificate.")]
    public Certificate SSLAcceptServerCert {
      get {
        try {
          Certificate2 inst = obj.GetSslCertificate();
          // Each read wraps the stored certificate in a new object. Null means no certificate is
          // forced, and the SSLServerAuthentication event decides instead.
          return ( inst != null) ? new Certificate(inst) : null;
        }
        catch (MailException e){
          throw new IPWorksTelnetException(e);
        }
      }
      set {
        try {
          obj.SetSslCertificate((value != null) ? value.Unwrap() : null);
        }
        catch (MailException e){
          throw new IPWorksTelnetException(e);
        }
      }
    }
    [EditorBrowsable(EditorBrowsableState.Never)]
    private bool ShouldSerializeSSLAcceptServerCert() {
      return (SSLAcceptServerCert != null);
    }
    #endregion
    #region SSLCert



    /// <summary>
    ///  The certificate to be used during SSL negotiation.
    /// </summary>
    [Category("Telnet")]
    [Description("The certificate to be used during SSL negotiation.")]
    public Certificate SSLCert {
      get {
        try {
          // Each read wraps the stored client certificate in a new object, and null means none is
          // set.
          Certificate2 inst = obj.GetState();
          return ( inst != null) ? new Certificate(inst) : null;
        }
        catch (MailException e){
          throw new IPWorksTelnetException(e);
        }
      }
      set {
        try {
          obj.SetState((value != null) ? value.Unwrap() : null);
        }
        catch (MailException e){
          throw new IPWorksTelnetException(e);
        }
      }
    }
    [EditorBrowsable(EditorBrowsableState.Never)]
    private bool ShouldSerializeSSLCert() {
      return (SSLCert != null);
    }
    #endregion
    #region SSLEnabled



    /// <summary>
    ///  Whether TLS/SSL is enabled.
    /// </summary>
    /// <remarks>
    /// To establish a secure connection, set <em>SSLEnabled</em> to True prior to connecting. When this property
    /// is set to True, the component will attempt to negotiate a secure connection upon establishing a
    /// connection with the remote host.
    /// 
    /// <b>SSLStartMode</b> configures the time at which TLS/SSL will be activated.
    /// </remarks>
    [Category("Telnet")]
    [Description("Whether TLS/SSL is enabled.")]
    [DefaultValue(false)]
    public bool SSLEnabled {
      get {
        try {
          return obj.IsSslEnabled();
        }
        catch (MailException e){
          throw new IPWorksTelnetException(e);
        }
      }
      set {
        try {
          obj.SetSslEnabled((bool)value);
        }
        catch (MailException e){
          throw new IPWorksTelnetException(e);
        }
      }
    }
    #endregion
    #region SSLServerCert



    /// <summary>
    ///  The server certificate for the last established connection.
    /// </summary>
    [Category("Telnet")]
    [Description("The server certificate for the last established connection.")]
    public Certificate SSLServerCert {
      get {
        try {
          Certificate2 inst = obj.GetServerCertificate();
          return ( inst != null) ? new Certificate(inst) : null;
        }
        catch (MailException e){
          throw new IPWorksTelnetException(e);
        }
      }
    }
    [EditorBrowsable(EditorBrowsableState.Never)]
    private bool ShouldSerializeSSLServerCert() {
      // This is never serialized, because the value is read-only and comes from the last
      // connection.
      return false;
    }
    #endregion
    #region SSLStartMode



    /// <summary>
    ///  Determines how the component starts the SSL negotiation.
    /// </summary>
    [Category("Telnet")]
    [Description("Determines how the component starts the SSL negotiation.")]
    [DefaultValue(TelnetSSLStartModes.sslNone)]
    public TelnetSSLStartModes SSLStartMode {
      get {
        try {
          return (TelnetSSLStartModes)(obj.GetSslMode());
        }
        catch (MailException e){
          throw new IPWorksTelnetException(e);
        }
      }
      set {
        try {
          obj.SetSslMode((int)value);
        }
        catch (MailException e){
          throw new IPWorksTelnetException(e);
        }
      }
    }
    #endregion
    #region Timeout



    /// <summary>
    ///  A timeout for the component.
    /// </summary>
    /// <remarks>
    /// This property is used to specify a timeout for the component. If the Timeout property is set to 0 (the
    /// default), the component will not time out.
    /// </remarks>
    [Category("Telnet")]
    [Description("A timeout for the component.")]
    [DefaultValue(0)]
    public int Timeout {
      get {
        try {
          return obj.GetTimeoutCount();
        }
        catch (MailException e){
          throw new IPWorksTelnetException(e);
        }
      }
      set {
        try {
          obj.SetTimeoutCount((int)value);
        }
        catch (MailException e){
          throw new IPWorksTelnetException(e);
        }
      }
    }
    #endregion
    #region Transparent



    /// <summary>
    ///  When True, Telnet command processing is disabled.
    /// </summary>
    [Category("Telnet")]
    [Description("When True, Telnet command processing is disabled.")]
    [DefaultValue(false)]
    public bool Transparent {
      get {
        try {
          return obj.IsPaused();
        }
        catch (MailException e){
          throw new IPWorksTelnetException(e);
        }
      }
      set {
        try {
          obj.SetPaused((bool)value);
        }
        catch (MailException e){
          throw new IPWorksTelnetException(e);
        }
      }
    }
    #endregion
    #region UrgentData



    /// <summary>
    ///  A string of data to be sent urgently (out-of-band) to the remote host.
    /// </summary>
    [Category("Telnet")]
    [Description("A string of data to be sent urgently (out-of-band) to the remote host.")]
    public byte[] UrgentDataB {
      get {
        try {
          return new byte[0];
        }
        catch (MailException e){
          throw new IPWorksTelnetException(e);
        }
      }
      set {
        try {
          // The urgent bytes are cloned so the caller may reuse the array, and null is passed on
          // unchanged.
          obj.SendBytes2((byte[])((value != null) ? value.Clone() : null));
        }
        catch (MailException e){
          throw new IPWorksTelnetException(e);
        }
      }
    }

    /// <summary>
    ///  A string of data to be sent urgently (out-of-band) to the remote host.
    /// </summary>
    [Category("Telnet")]
    [Description("A string of data to be sent urgently (out-of-band) to the remote host.")]
    [DefaultValue("")]
    public string UrgentData {
      get {
        try {
          return "";
        }
        catch (MailException e){
          throw new IPWorksTelnetException(e);
        }
      }
      set {
        try {
          // The text is encoded with the current charset before being sent out-of-band.
          obj.SendBytes2(TextCodec.GetBytes(value, obj.GetCharset()));
        }
        catch (MailException e){
          throw new IPWorksTelnetException(e);
        }
      }
    }
    
    /// <summary>
    /// Sends length bytes from offset as urgent data. For example, offset 0 and length 1 sends only
    /// the first byte.
    /// </summary>
    public void SetUrgentData(byte[] value, int offset, int length) {
      try {
        obj.SendBytes2(CodecUtilities.SliceBytes(value, offset, length));
      }
      catch (MailException e){
        throw new IPWorksTelnetException(e);
      }
    }
    #endregion
    #region WillOption



    /// <summary>
    ///  A single character Telnet option code to be sent to the server with the Telnet WILL command.
    /// </summary>
    [Category("Telnet")]
    [Description("A single character Telnet option code to be sent to the server with the Telnet WILL command.")]
    [DefaultValue(0)]
    public int WillOption {
      get {
        try {
          // Setting WillOption sends WILL at once, and the getter always returns 0.
          return 0;
        }
        catch (MailException e){
          throw new IPWorksTelnetException(e);
        }
      }
      set {
        try {
          obj.SendWill((int)value);
        }
        catch (MailException e){
          throw new IPWorksTelnetException(e);
        }
      }
    }
    #endregion
    #region WontOption



    /// <summary>
    ///  A single character Telnet option code to be sent to the server with the Telnet WONT command.
    /// </summary>
    [Category("Telnet")]
    [Description("A single character Telnet option code to be sent to the server with the Telnet WONT command.")]
    [DefaultValue(0)]
    public int WontOption {
      get {
        try {
          // Setting WontOption sends WONT at once, and the getter always returns 0.
          return 0;
        }
        catch (MailException e){
          throw new IPWorksTelnetException(e);
        }
      }
      set {
        try {
          obj.SendWont((int)value);
        }
        catch (MailException e){
          throw new IPWorksTelnetException(e);
        }
      }
    }
    #endregion
    #endregion // Properties


    #region Events

    public delegate void OnCommandHandler(object sender, TelnetCommandEventArgs e);
    /// <summary>
    ///  Fired when a Telnet command comes from the Telnet server.
    /// </summary>
    /// <remarks>
    /// Reports the receipt of a respective Telnet command sent from the server.
    /// 
    /// <em>CommandCode</em> is the code for the command sent from the server.
    /// </remarks>
    [Description("Fired when a Telnet command comes from the Telnet server.")]
    public event OnCommandHandler OnCommand;
    #region FireCommand
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireCommand(int commandCode) {
      // Args are built only when a handler is subscribed. Every Fire method follows this same
      // pattern.
      if (OnCommand != null) {
        TelnetCommandEventArgs e = new TelnetCommandEventArgs();
        e.Charset = obj.GetCharset();

        e._CommandCode = commandCode;
        try {
          OnCommand(this, e);
        }
        catch (Exception ex_) {
          // Handler exceptions of any type are wrapped with error code -1. The handler's message
          // is appended to a fixed prefix, for example "An unhandled error occurred in the Command
          // event handler: boom".
          MailException ce = new MailException(ex_, -1, "An unhandled error occurred in the Command event handler: " +ex_.Message);
          ReportEventError(ce);
          obj.RaiseError(ce);
        }
      }
    }
    #endregion

    public delegate void OnConnectedHandler(object sender, TelnetConnectedEventArgs e);
    /// <summary>
    ///  Fired immediately after a connection completes (or fails).
    /// </summary>
    /// <remarks>
    /// <em>StatusCode</em> is used to indicate error conditions.
    /// </remarks>
    [Description("Fired immediately after a connection completes (or fails).")]
    public event OnConnectedHandler OnConnected;
    #region FireConnected
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireConnected(int statusCode, string description) {
      if (OnConnected != null) {
        TelnetConnectedEventArgs e = new TelnetConnectedEventArgs();
        e.Charset = obj.GetCharset();

        e._StatusCode = statusCode;
        e._Description = description;
        try {
          OnConnected(this, e);
        }
        catch (Exception ex_) {
          MailException ce = new MailException(ex_, -1, "An unhandled error occurred in the Connected event handler: " +ex_.Message);
          ReportEventError(ce);
          obj.RaiseError(ce);
        }
      }
    }
    #endregion

    public delegate void OnConnectionStatusHandler(object sender, TelnetConnectionStatusEventArgs e);
    /// <summary>
    ///  Fired to indicate changes in connection state.
    /// </summary>
    [Description("Fired to indicate changes in connection state.")]
    public event OnConnectionStatusHandler OnConnectionStatus;
    #region FireConnectionStatus
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireConnectionStatus(string connectionEvent, int statusCode, string description) {
      if (OnConnectionStatus != null) {
        TelnetConnectionStatusEventArgs e = new TelnetConnectionStatusEventArgs();
        e.Charset = obj.GetCharset();

        e._ConnectionEvent = connectionEvent;
        e._StatusCode = statusCode;
        e._Description = description;
        try {
          OnConnectionStatus(this, e);
        }
        catch (Exception ex_) {
          MailException ce = new MailException(ex_, -1, "An unhandled error occurred in the ConnectionStatus event handler: " +ex_.Message);
          ReportEventError(ce);
          obj.RaiseError(ce);
        }
      }
    }
    #endregion

    public delegate void OnDataInHandler(object sender, TelnetDataInEventArgs e);
    /// <summary>
    ///  Fired when data is received from the remote host.
    /// </summary>
    /// <remarks>
    /// A chunk of data received from the remote host is delivered via this event.
    /// </remarks>
    [Description("Fired when data is received from the remote host.")]
    public event OnDataInHandler OnDataIn;
    #region FireDataIn
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireDataIn(byte[] text) {
      if (OnDataIn != null) {
        TelnetDataInEventArgs e = new TelnetDataInEventArgs();
        e.Charset = obj.GetCharset();

        e._TextB = text;
        try {
          OnDataIn(this, e);
        }
        catch (Exception ex_) {
          MailException ce = new MailException(ex_, -1, "An unhandled error occurred in the DataIn event handler: " +ex_.Message);
          ReportEventError(ce);
          obj.RaiseError(ce);
        }
      }
    }
    #endregion

    public delegate void OnDisconnectedHandler(object sender, TelnetDisconnectedEventArgs e);
    /// <summary>
    ///  Fired when a connection is closed.
    /// </summary>
    /// <remarks>
    /// When the connection is closed normally, <em>StatusCode</em> will be 0.  Otherwise, <em>StatusCode</em> will
    /// indicate a code describing the error.
    /// </remarks>
    [Description("Fired when a connection is closed.")]
    public event OnDisconnectedHandler OnDisconnected;
    #region FireDisconnected
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireDisconnected(int statusCode, string description) {
      if (OnDisconnected != null) {
        TelnetDisconnectedEventArgs e = new TelnetDisconnectedEventArgs();
        e.Charset = obj.GetCharset();

        e._StatusCode = statusCode;
        e._Description = description;
        try {
          OnDisconnected(this, e);
        }
        catch (Exception ex_) {
          MailException ce = new MailException(ex_, -1, "An unhandled error occurred in the Disconnected event handler: " +ex_.Message);
          ReportEventError(ce);
          obj.RaiseError(ce);
        }
      }
    }
    #endregion

    public delegate void OnDoHandler(object sender, TelnetDoEventArgs e);
    /// <summary>
    ///  Fired when a Telnet DO OPTION command comes from the Telnet server.
    /// </summary>
    [Description("Fired when a Telnet DO OPTION command comes from the Telnet server.")]
    public event OnDoHandler OnDo;
    #region FireDo
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireDo(int optionCode) {
      if (OnDo != null) {
        TelnetDoEventArgs e = new TelnetDoEventArgs();
        e.Charset = obj.GetCharset();

        e._OptionCode = optionCode;
        try {
          OnDo(this, e);
        }
        catch (Exception ex_) {
          MailException ce = new MailException(ex_, -1, "An unhandled error occurred in the Do event handler: " +ex_.Message);
          ReportEventError(ce);
          obj.RaiseError(ce);
        }
      }
    }
    #endregion

    public delegate void OnDontHandler(object sender, TelnetDontEventArgs e);
    /// <summary>
    ///  Fired when a Telnet DONT OPTION command comes from the Telnet server.
    /// </summary>
    /// <remarks>
    /// <em>OptionCode</em> is the code of the Telnet DONT option from the server, and represents
    /// which Telnet option is referenced.
    /// </remarks>
    [Description("Fired when a Telnet DONT OPTION command comes from the Telnet server.")]
    public event OnDontHandler OnDont;
    #region FireDont
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireDont(int optionCode) {
      if (OnDont != null) {
        TelnetDontEventArgs e = new TelnetDontEventArgs();
        e.Charset = obj.GetCharset();

        e._OptionCode = optionCode;
        try {
          OnDont(this, e);
        }
        catch (Exception ex_) {
          MailException ce = new MailException(ex_, -1, "An unhandled error occurred in the Dont event handler: " +ex_.Message);
          ReportEventError(ce);
          obj.RaiseError(ce);
        }
      }
    }
    #endregion

    public delegate void OnErrorHandler(object sender, TelnetErrorEventArgs e);
    /// <summary>
    ///  Information about errors during data delivery.
    /// </summary>
    /// <remarks>
    /// <b>ErrorCode</b> will contain the error status code, while <b>Description</b> will contain any textual
    /// information available pertaining to the exception.
    /// </remarks>
    [Description("Information about errors during data delivery.")]
    public event OnErrorHandler OnError;
    #region FireError
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireError(int errorCode, string description) {
      if (OnError != null) {
        TelnetErrorEventArgs e = new TelnetErrorEventArgs();
        e.Charset = obj.GetCharset();

        e._ErrorCode = errorCode;
        e._Description = description;
        try {
          OnError(this, e);
        }
        catch (Exception ex_) {
          MailException ce = new MailException(ex_, -1, "An unhandled error occurred in the Error event handler: " +ex_.Message);
          // Unlike the other Fire methods, this one does not pass the failure to ReportEventError.
          // Doing so would call the OnError handler that just threw and could repeat without end,
          // so the error goes only to RaiseError.
          obj.RaiseError(ce);
        }
      }
    }
    #endregion

    public delegate void OnReadyToSendHandler(object sender, TelnetReadyToSendEventArgs e);
    /// <summary>
    ///  Fired when the component is ready to send data.
    /// </summary>
    [Description("Fired when the component is ready to send data.")]
    public event OnReadyToSendHandler OnReadyToSend;
    #region FireReadyToSend
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireReadyToSend() {
      if (OnReadyToSend != null) {
        TelnetReadyToSendEventArgs e = new TelnetReadyToSendEventArgs();
        e.Charset = obj.GetCharset();

        try {
          OnReadyToSend(this, e);
        }
        catch (Exception ex_) {
          MailException ce = new MailException(ex_, -1, "An unhandled error occurred in the ReadyToSend event handler: " +ex_.Message);
          ReportEventError(ce);
          obj.RaiseError(ce);
        }
      }
    }
    #endregion

    public delegate void OnSSLServerAuthenticationHandler(object sender, TelnetSSLServerAuthenticationEventArgs e);
    /// <summary>
    ///  Fired after the server presents its certificate to the client.
    /// </summary>
    /// <remarks>
    /// Parameter <em>CertEncoded</em> will contain the entire certificate being passed from the server.
    /// <em>CertSubject</em> will contain an identifying string for the certificate - an example
    /// of this string might be "<tt>www.example.com</tt>."
    /// 
    /// <em>Accept</em> should be set within the event handler based on the certificate details. If <em>Accept</em>
    /// is False when the event returns, the component terminates the connection.
    /// </remarks>
    [Description("Fired after the server presents its certificate to the client.")]
    public event OnSSLServerAuthenticationHandler OnSSLServerAuthentication;
    #region FireSSLServerAuthentication
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireSSLServerAuthentication(byte[] certEncoded, String certSubject, String certIssuer, string status, bool[] accept) {
      if (OnSSLServerAuthentication != null) {
        TelnetSSLServerAuthenticationEventArgs e = new TelnetSSLServerAuthenticationEventArgs();
        e.Charset = obj.GetCharset();

        e._CertEncodedB = certEncoded;
        e._CertSubject = certSubject;
        e._CertIssuer = certIssuer;
        e._Status = status;

        // The decision travels in a one-element array so the value the handler sets can reach the
        // caller. It is seeded from accept[0], so with no change from the handler the caller's
        // default stands.
        e._Accept = accept[0];
                
        try {
          OnSSLServerAuthentication(this, e);
        }
        catch (Exception ex_) {
          MailException ce = new MailException(ex_, -1, "An unhandled error occurred in the SSLServerAuthentication event handler: " +ex_.Message);
          ReportEventError(ce);
          obj.RaiseError(ce);
        }
        // This is copied back after the try/catch, so it runs even when the handler threw. A
        // handler that set Accept before failing still has that choice applied. With no
        // subscriber, accept[0] is never touched.
        accept[0] = e._Accept;
      }
    }
    #endregion

    public delegate void OnSSLStatusHandler(object sender, TelnetSSLStatusEventArgs e);
    /// <summary>
    ///  Shows the progress of the secure connection.
    /// </summary>
    /// <remarks>
    /// <em>Message</em> contains information on the phase currently in progress.
    /// </remarks>
    [Description("Shows the progress of the secure connection.")]
    public event OnSSLStatusHandler OnSSLStatus;
    #region FireSSLStatus
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireSSLStatus(string message) {
      if (OnSSLStatus != null) {
        TelnetSSLStatusEventArgs e = new TelnetSSLStatusEventArgs();
        e.Charset = obj.GetCharset();

        e._Message = message;
        try {
          OnSSLStatus(this, e);
        }
        catch (Exception ex_) {
          MailException ce = new MailException(ex_, -1, "An unhandled error occurred in the SSLStatus event handler: " +ex_.Message);
          ReportEventError(ce);
          obj.RaiseError(ce);
        }
      }
    }
    #endregion

    public delegate void OnSubOptionHandler(object sender, TelnetSubOptionEventArgs e);
    /// <summary>
    ///  Fired when a Telnet SubOption command comes from the Telnet server.
    /// </summary>
    [Description("Fired when a Telnet SubOption command comes from the Telnet server.")]
    public event OnSubOptionHandler OnSubOption;
    #region FireSubOption
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireSubOption(byte[] subOption) {
      if (OnSubOption != null) {
        TelnetSubOptionEventArgs e = new TelnetSubOptionEventArgs();
        e.Charset = obj.GetCharset();

        e._SubOptionB = subOption;
        try {
          OnSubOption(this, e);
        }
        catch (Exception ex_) {
          MailException ce = new MailException(ex_, -1, "An unhandled error occurred in the SubOption event handler: " +ex_.Message);
          ReportEventError(ce);
          obj.RaiseError(ce);
        }
      }
    }
    #endregion

    public delegate void OnWillHandler(object sender, TelnetWillEventArgs e);
    /// <summary>
    ///  Fired when a Telnet WILL OPTION command comes from the Telnet server.
    /// </summary>
    /// <remarks>
    /// <em>OptionCode</em> is the code of the Telnet option from the server, and represents
    /// which Telnet option is referenced.
    /// </remarks>
    [Description("Fired when a Telnet WILL OPTION command comes from the Telnet server.")]
    public event OnWillHandler OnWill;
    #region FireWill
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireWill(int optionCode) {
      if (OnWill != null) {
        TelnetWillEventArgs e = new TelnetWillEventArgs();
        e.Charset = obj.GetCharset();

        e._OptionCode = optionCode;
        try {
          OnWill(this, e);
        }
        catch (Exception ex_) {
          MailException ce = new MailException(ex_, -1, "An unhandled error occurred in the Will event handler: " +ex_.Message);
          ReportEventError(ce);
          obj.RaiseError(ce);
        }
      }
    }
    #endregion

    public delegate void OnWontHandler(object sender, TelnetWontEventArgs e);
    /// <summary>
    ///  Fired when a Telnet WONT OPTION command comes from the Telnet server.
    /// </summary>
    /// <remarks>
    /// <em>OptionCode</em> is the code of the Telnet WONT option from the server, and represents
    /// which Telnet option is referenced.
    /// </remarks>
    [Description("Fired when a Telnet WONT OPTION command comes from the Telnet server.")]
    public event OnWontHandler OnWont;
    #region FireWont
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireWont(int optionCode) {
      if (OnWont != null) {
        TelnetWontEventArgs e = new TelnetWontEventArgs();
        e.Charset = obj.GetCharset();

        e._OptionCode = optionCode;
        try {
          OnWont(this, e);
        }
        catch (Exception ex_) {
          MailException ce = new MailException(ex_, -1, "An unhandled error occurred in the Wont event handler: " +ex_.Message);
          ReportEventError(ce);
          obj.RaiseError(ce);
        }
      }
    }
    #endregion


    /// <summary>
    /// This sends a handler failure to OnError before RaiseError sees it. The args carry no Charset
    /// here, unlike those built in the Fire methods. The call is not wrapped, so an exception from
    /// the Error handler passes out of the calling catch block.
    /// </summary>
    private void ReportEventError(MailException ce) {
      if (OnError != null) {
        TelnetErrorEventArgs e = new TelnetErrorEventArgs();
        e._ErrorCode = ce.ErrorCode();
        e._Description = ce.GetDescription();
        OnError(this, e);
      }
    }
    #endregion // Events

    #region AsyncEvents

    #region ConnectCompleted

    /// <summary>
    ///  A delegate for the ConnectCompleted event.
    /// </summary>
    public delegate void OnConnectCompletedHandler(object sender, TelnetAsyncCompletedEventArgs e);
    /// <summary>
    ///  Fires when async <em>Connect</em> operation has finished.
    /// </summary>
    /// <remarks>
    /// Notifies the application with the final status code/error upon completion of the <em>Connect</em> method call.
    /// </remarks>
    public event OnConnectCompletedHandler ConnectCompleted;

    #endregion

    #region DisconnectCompleted

    /// <summary>
    ///  A delegate for the DisconnectCompleted event.
    /// </summary>
    public delegate void OnDisconnectCompletedHandler(object sender, TelnetAsyncCompletedEventArgs e);
    /// <summary>
    ///  Fires when async <em>Disconnect</em> operation has finished.
    /// </summary>
    /// <remarks>
    /// Notifies the application with the final status code/error upon completion of the <em>Disconnect</em> method call.
    /// </remarks>
    public event OnDisconnectCompletedHandler DisconnectCompleted;

    #endregion

    #region SendCompleted

    /// <summary>
    ///  A delegate for the SendCompleted event.
    /// </summary>
    public delegate void OnSendCompletedHandler(object sender, TelnetAsyncCompletedEventArgs e);
    /// <summary>
    ///  Fires when async <em>Send</em> operation has finished.
    /// </summary>
    /// <remarks>
    /// Notifies the application with the final status code/error upon completion of the <em>Send</em> method call.
    /// </remarks>
    public event OnSendCompletedHandler SendCompleted;

    #endregion

    #endregion // AsyncEvents

    #region Public Methods

    #region SyncRoot


    /// <summary>
    ///  Gets or sets an object that can be used to synchronize access to this component.
    /// </summary>
    [Description("Gets or sets an object that can be used to synchronize access to this component.")]
    public object SyncRoot {
      // This returns the lock object held by the inner client. Replacing it changes which object
      // callers should lock on.
      get { return obj.GetSyncRoot(); }
      set { obj.SetSyncRoot(value); }
    }
    #endregion

    #region Config
    string _asyncMethod = "";
    /// <summary>
    ///  Sets or retrieves a configuration setting.
    /// </summary>
    public string Config(string configurationString) {
      // These keys are answered here before any licence check and never reach the inner client.
      // The values for BuildInfo and MajorVersion are fixed strings.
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
        return LicenseManager.GetLicenseInfo(TelnetProductId, typeof(Telnet), rtk, "");
      }
      // The licence check runs at most once per instance. DoLicenseCheck also sets rtk_pass when
      // the check throws, so later calls skip it whatever the outcome.
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass = true;
      }
      {
        try {
          // Any other key goes to the inner client, which decides whether it is read or set.
          return obj.Config(configurationString);
        }
        catch (MailException e){
          throw new IPWorksTelnetException(e);
        }
      }
    }
    #endregion
    #region Connect

    /// <summary>
    ///  Connects to a remote host.
    /// </summary>
    public void Connect(string host) {
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass = true;
      }
      try {
        obj.SendText((string)host);
      }
      catch (MailException e){
        throw new IPWorksTelnetException(e);
      }
    }
    
    /// <summary>
    ///  Async version of <b>Connect</b>.
    /// </summary>
    public System.Threading.Tasks.Task ConnectAsync(string host) {
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass = true;
      }
      // Only one of ConnectAsync, DisconnectAsync and SendAsync may be pending at a time. A second
      // call while one runs throws, and the message names the pending method. The check and the
      // assignment below are not locked, so two threads calling at once can both pass.
      if (_asyncMethod.Length > 0) {
        throw new System.InvalidOperationException("The previous call to '" + _asyncMethod + "' has not yet completed.");
      }
      _asyncMethod = "ConnectAsync";
      // A MailException appears as ErrorCode and Description in ConnectCompleted, and is then
      // rethrown as IPWorksTelnetException, so the returned Task faults.
      return System.Threading.Tasks.Task.Run(() => {
        MailException sException = null;
        try {
          obj.SendText((string)host);
        }
        catch (MailException e) {
          sException = e;
        }
        finally {
          // This is cleared before the completed event fires, so a ConnectCompleted handler may
          // start another async call without hitting the "not yet completed" check.
          _asyncMethod = "";
          if (ConnectCompleted != null) {
            TelnetAsyncCompletedEventArgs ce = new TelnetAsyncCompletedEventArgs();
            if (sException != null) {
              ce._ErrorCode = sException.ErrorCode();
              ce._Description = sException.GetDescription();
            }
            ConnectCompleted(this, ce);
          }
        }
        if (sException != null) throw new IPWorksTelnetException(sException);
      });
    }
    #endregion
    #region Disconnect

    /// <summary>
    ///  Disconnects from the remote host.
    /// </summary>
    public void Disconnect() {
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass = true;
      }
      try {
        obj.Disconnect();
      }
      catch (MailException e){
        throw new IPWorksTelnetException(e);
      }
    }
    
    /// <summary>
    ///  Async version of <b>Disconnect</b>.
    /// </summary>
    public System.Threading.Tasks.Task DisconnectAsync() {
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass = true;
      }
      if (_asyncMethod.Length > 0) {
        throw new System.InvalidOperationException("The previous call to '" + _asyncMethod + "' has not yet completed.");
      }
      _asyncMethod = "DisconnectAsync";
      // As with ConnectAsync, a MailException is reported through DisconnectCompleted and then
      // faults the Task.
      return System.Threading.Tasks.Task.Run(() => {
        MailException sException = null;
        try {
          obj.Disconnect();
        }
        catch (MailException e) {
          sException = e;
        }
        finally {
          // This is cleared before DisconnectCompleted fires, so its handler can start the next
          // async call.
          _asyncMethod = "";
          if (DisconnectCompleted != null) {
            TelnetAsyncCompletedEventArgs ce = new TelnetAsyncCompletedEventArgs();
            if (sException != null) {
              ce._ErrorCode = sException.ErrorCode();
              ce._Description = sException.GetDescription();
            }
            DisconnectCompleted(this, ce);
          }
        }
        if (sException != null) throw new IPWorksTelnetException(sException);
      });
    }
    #endregion
    #region DoEvents

    /// <summary>
    ///  Processes events from the internal message queue.
    /// </summary>
    public void DoEvents() {
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass = true;
      }
      {
        try {
          // This processes pending events for a short time on the calling thread.
          obj.WaitBriefly();
        }
        catch (MailException e){
          throw new IPWorksTelnetException(e);
        }
      }
    }
    #endregion
    #region Reset

    /// <summary>
    ///  Resets the state of the class.
    /// </summary>
    public void Reset() {
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass = true;
      }
      try {
        obj.Reset();
      }
      catch (MailException e){
        throw new IPWorksTelnetException(e);
      }
    }
    #endregion
    #region Send

    /// <summary>
    ///  Sends the given data to the remote host.
    /// </summary>
    public void Send(byte[] text) {
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass = true;
      }
      try {
        obj.SendBytes((byte[])text);
      }
      catch (MailException e){
        throw new IPWorksTelnetException(e);
      }
    }
    
    /// <summary>
    ///  Async version of <b>Send</b>.
    /// </summary>
    public System.Threading.Tasks.Task SendAsync(byte[] text) {
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass = true;
      }
      if (_asyncMethod.Length > 0) {
        throw new System.InvalidOperationException("The previous call to '" + _asyncMethod + "' has not yet completed.");
      }
      _asyncMethod = "SendAsync";
      // A MailException is reported through SendCompleted and then faults the Task. The array is
      // not cloned, so changes the caller makes before the task runs are what get sent.
      return System.Threading.Tasks.Task.Run(() => {
        MailException sException = null;
        try {
          obj.SendBytes((byte[])text);
        }
        catch (MailException e) {
          sException = e;
        }
        finally {
          // This is cleared before SendCompleted fires, so its handler can start the next async
          // call.
          _asyncMethod = "";
          if (SendCompleted != null) {
            TelnetAsyncCompletedEventArgs ce = new TelnetAsyncCompletedEventArgs();
            if (sException != null) {
              ce._ErrorCode = sException.ErrorCode();
              ce._Description = sException.GetDescription();
            }
            SendCompleted(this, ce);
          }
        }
        if (sException != null) throw new IPWorksTelnetException(sException);
      });
    }
    #endregion
    #endregion // Public Methods
  }
}
