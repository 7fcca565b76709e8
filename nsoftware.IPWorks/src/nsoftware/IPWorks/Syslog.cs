using System;
using System.ComponentModel;
using System.Security;
using System.Security.Cryptography;
using System.Reflection;
using System.Threading.Tasks;
using Asn1Codec;

namespace nsoftware.IPWorks {
/// <summary>
/// Thin wrapper over Asn1Codec.Syslog2: every property and method forwards to obj, and each
/// Asn1Codec.MailException coming out of it is rethrown as IPWorksSyslogException.
/// </summary>
public class Syslog : System.ComponentModel.Component, Asn1Codec.ISyslogEvents {

	// EventHandler Delegates

	/// <summary>The ConnectionStatus event is fired when the status of the connection changes.</summary>
	public delegate void OnConnectionStatusHandler(object sender, SyslogConnectionStatusEventArgs e);
	/// <summary>Fired immediately after a connection completes (or fails).</summary>
	/// <remarks>
	/// This event is fired when TCP is used. A client can use this event to determine if a connection has been established successfully, or if an error occurred. A server will fire this event whenever a client connects and will contain information about the connection.
	/// </remarks>
	public delegate void OnConnectedHandler(object sender, SyslogConnectedEventArgs e);
	/// <summary>Fired when a connection is closed.</summary>
	/// <remarks>
	/// This event is fired when a connection to the client or server is closed. In the server case a client has disconnected.
	/// This event is only applicable when TCP is used.
	/// </remarks>
	public delegate void OnDisconnectedHandler(object sender, SyslogDisconnectedEventArgs e);
	/// <summary>Information about errors during data delivery.</summary>
	public delegate void OnErrorHandler(object sender, SyslogErrorEventArgs e);
	/// <summary>Fires whenever a system log packet is received.</summary>
	public delegate void OnPacketInHandler(object sender, SyslogPacketInEventArgs e);
	/// <summary>Fired when the client presents its credentials to the server.</summary>
	public delegate void OnSSLClientAuthenticationHandler(object sender, SyslogSSLClientAuthenticationEventArgs e);
	/// <summary>Fires when connecting to the server.</summary>
	public delegate void OnSSLServerAuthenticationHandler(object sender, SyslogSSLServerAuthenticationEventArgs e);
	/// <summary>Shows the progress of the secure connection.</summary>
	public delegate void OnSSLStatusHandler(object sender, SyslogSSLStatusEventArgs e);
	public delegate void OnSendPacketCompletedHandler(object sender, SyslogAsyncCompletedEventArgs e);
	// Other Declarations

	private Asn1Codec.Syslog2 obj;
	/// <summary>
	/// Lock object handed to Syslog2 at construction; SyncRoot reads and replaces the object that
	/// Syslog2 holds, not this field.
	/// </summary>
	private object syncObj;
	private string rtk;
	/// <summary>
	/// Once true, the public methods skip the license check; it is set after the first check
	/// whether that check passed or not.
	/// </summary>
	private bool rtk_pass;
	private object uiContext;

	private static bool IsAndroid;
	private static System.Reflection.Assembly UIAssembly;

 
	/// <summary>Creates a new Syslog instance using the default runtime license key.</summary>
	public Syslog() : this("") {}
	
	/// <summary>Creates a new Syslog instance using the default runtime license key and the specified UI context object.</summary>
	public Syslog(object context) : this("") {
		// Stored only; nothing in this class reads uiContext.
		this.uiContext = context;
	}

	/// <summary>
	/// A non-empty value means an async call is still running; SendPacketAsync refuses to start
	/// another until the name is cleared.
	/// </summary>
	private string asyncMethodName = "";

	/// <summary>Creates a new Syslog instance using the specified runtime license key.</summary>
	public Syslog(string rtk) {
		// Default values are pushed into Syslog2 here so they match the DefaultValue attributes on
		// LocalPort, RemoteHost, RemotePort and SSLAuthenticateClients.
		try {
			syncObj = new object();
			obj = new Asn1Codec.Syslog2(this, syncObj);
			// 514 is the syslog port; the same value is used for RemotePort below.
			obj.SetLocalPort(514);
			// Sending goes to the broadcast address until RemoteHost is set.
			obj.SetRemoteHost("255.255.255.255");
			obj.SetRemotePort(514);
			obj.SetSslAuthenticateClients(false);
		} catch (Asn1Codec.MailException) {
		}
		// With no key (null or empty), the license check is put off until the first call to
		// Config, DoEvents, Reset, SendPacket or SendPacketAsync.
		if ((rtk != null) && (rtk.Length > 0)) {
			this.rtk = rtk;
			DoLicenseCheck();
			rtk_pass = true;
		}
	}

	
	private void MyDispose() {
		obj.Dispose();
	}
	
	/// <summary>
	/// MyDispose runs inside try so that base.Dispose still runs when disposing obj throws.
	/// </summary>
	protected override void Dispose(bool disposing) {
		try {
			MyDispose();
		} finally {
			base.Dispose(disposing);
		}
	}

	/// <summary>
	/// A LicenseException does not propagate; it only reaches ShowTrialDialog, which is empty, so a
	/// failed check lets execution continue.
	/// </summary>
	private void DoLicenseCheck() {
		try {
			Asn1Codec.LicenseManager.CheckLicense(62, typeof(Syslog), rtk);
		} catch (Asn1Codec.LicenseException e) {
			string title = "IPWorks 2020 (Syslog)";
			string error = e.Message;
			ShowTrialDialog(error, title);
			rtk_pass = true;
		}
	}

	private void ShowTrialDialog(string error, string title) {
	}

	/// <summary>Runtime license key for the component.</summary>
	/// <remarks>
	/// This is the developer license key.  Set this property only if you need to access the component at design time without adding the component to the form, for example in a background thread.
	/// </remarks>
	[DefaultValue("")]
	[CategoryAttribute("SysLog")]
	[DescriptionAttribute("Runtime license key (derived automatically from the development license).")]
	public string RuntimeLicense {
		// Returns the cached key when one is set; otherwise it asks LicenseManager and caches the
		// result, so the lookup runs at most until it yields a non-null key.
		get {
			if ((rtk != null) && (rtk.Length > 0)) {
				return rtk;
			}
			// A failure during lookup is swallowed, and the getter then returns "" instead of
			// throwing.
			try {
				int il = 0;
				rtk = Asn1Codec.LicenseManager.GetRuntimeLicense(62, typeof(Syslog), ref il);
			} catch (Exception) {
			}
			if (rtk != null) {
				return rtk;
			}
			return "";
		}
		set {
			// A null or empty value leaves the current key in place.
			if ((value != null) && (value.Length > 0)) {
				rtk = value;
			}
			// "-" is the only way to clear the key. It is non-empty, so the line above first
			// stores it and this line then overwrites it with null.
			if (value == "-") {
				rtk = null;
			}
		}
	}

	/// <summary>Shows the About box.</summary>
	/// <remarks>
	/// This is available as a runtime and design-time property.</remarks>
	[DefaultValue("IPWorks 2020 - www.nsoftware.com")]
	[DescriptionAttribute("Information about the component. Click to visit the product web page.")]
	public string About {
		get {
			return "IPWorks 2020 [Build 8131]";
		}
		// The setter ignores its value so the designer can assign About without error.
		set {}
	}
	
	// EventHandler Definitions

	/// <summary>Fired immediately after a connection completes (or fails).</summary>
	/// <remarks>
	/// This event is fired when TCP is used. A client can use this event to determine if a connection has been established successfully, or if an error occurred. A server will fire this event whenever a client connects and will contain information about the connection.
	/// </remarks>
	[DescriptionAttribute("Fired immediately after a connection completes (or fails).")]
	public event OnConnectedHandler OnConnected;

	/// <summary>Fires immediately after a connection is made or fails.</summary>
	[EditorBrowsableAttribute(EditorBrowsableState.Never)]
	public void FireConnected(string remoteAddress, int remotePort, int statusCode, string description) {
		// Every Fire method builds its event args only when a handler is attached.
		if (OnConnected != null) {
			SyslogConnectedEventArgs e = new SyslogConnectedEventArgs();
			e.Charset = obj.GetCharset();
			e._RemoteAddress = remoteAddress;
			e._RemotePort = remotePort;
			e._StatusCode = statusCode;
			e._Description = description;
			// An exception from a handler is turned into a MailException with code -1 and reported
			// both to OnError and to Syslog2, so it never escapes into Syslog2's event thread.
			try {
				OnConnected(this, e);
			} catch (Exception _e) {
				Asn1Codec.MailException _ce = new Asn1Codec.MailException(_e, -1, "An unhandled error occurred in the Connected event handler: " + _e.Message);
				ReportEventError(_ce);
				obj.ReportError(_ce);
			}
		}
	}

	[DescriptionAttribute("TBD.")]
	public event OnConnectionStatusHandler OnConnectionStatus;

	/// <summary>Fires when the status of the connection changes.</summary>
	[EditorBrowsableAttribute(EditorBrowsableState.Never)]
	public void FireConnectionStatus(string connectionEvent, int statusCode, string description) {
		if (OnConnectionStatus != null) {
			SyslogConnectionStatusEventArgs e = new SyslogConnectionStatusEventArgs();
			e.Charset = obj.GetCharset();
			e._ConnectionEvent = connectionEvent;
			e._StatusCode = statusCode;
			e._Description = description;
			try {
				OnConnectionStatus(this, e);
			} catch (Exception _e) {
				Asn1Codec.MailException _ce = new Asn1Codec.MailException(_e, -1, "An unhandled error occurred in the ConnectionStatus event handler: " + _e.Message);
				ReportEventError(_ce);
				obj.ReportError(_ce);
			}
		}
	}

	[DescriptionAttribute("TBD.")]
	public event OnDisconnectedHandler OnDisconnected;

	/// <summary>Fires immediately after a connection is closed.</summary>
	[EditorBrowsableAttribute(EditorBrowsableState.Never)]
	public void FireDisconnected(string remoteAddress, int remotePort, int statusCode, string description) {
		if (OnDisconnected != null) {
			SyslogDisconnectedEventArgs e = new SyslogDisconnectedEventArgs();
			e.Charset = obj.GetCharset();
			e._RemoteAddress = remoteAddress;
			e._RemotePort = remotePort;
			e._StatusCode = statusCode;
			e._Description = description;
			try {
				OnDisconnected(this, e);
			} catch (Exception _e) {
				Asn1Codec.MailException _ce = new Asn1Codec.MailException(_e, -1, "An unhandled error occurred in the Disconnected event handler: " + _e.Message);
				ReportEventError(_ce);
				obj.ReportError(_ce);
			}
		}
	}

	/// <summary>Information about errors during data delivery.</summary>
	/// <remarks>
	/// The Error event is fired in case of exceptions at the UDP layer.
	/// Note that errors encountered while firing events are fired through this event as well.
	/// </remarks>
	[DescriptionAttribute("Information about errors during data delivery.")]
	public event OnErrorHandler OnError;

	/// <summary>Fires when errors occur during data delivery.</summary>
	[EditorBrowsableAttribute(EditorBrowsableState.Never)]
	public void FireError(int errorCode, string description) {
		if (OnError != null) {
			SyslogErrorEventArgs e = new SyslogErrorEventArgs();
			e.Charset = obj.GetCharset();
			e._ErrorCode = errorCode;
			e._Description = description;
			try {
				OnError(this, e);
			} catch (Exception _e) {
				Asn1Codec.MailException _ce = new Asn1Codec.MailException(_e, -1, "An unhandled error occurred in the Error event handler: " + _e.Message);
				obj.ReportError(_ce);
			}
		}
	}

	/// <summary>Fires whenever a system log packet is received.</summary>
	[DescriptionAttribute("Fires whenever a system log packet is received.")]
	public event OnPacketInHandler OnPacketIn;

	/// <summary>Fires whenever a system log packet is received.</summary>
	[EditorBrowsableAttribute(EditorBrowsableState.Never)]
	public void FirePacketIn(int facilityCode, string facility, int severityCode, string severity, string timestamp, string hostname, string message, bool conforms, byte[] packet, string sourceAddress, int sourcePort) {
		if (OnPacketIn != null) {
			SyslogPacketInEventArgs e = new SyslogPacketInEventArgs();
			e.Charset = obj.GetCharset();
			e._FacilityCode = facilityCode;
			e._Facility = facility;
			e._SeverityCode = severityCode;
			e._Severity = severity;
			e._Timestamp = timestamp;
			e._Hostname = hostname;
			e._Message = message;
			e._Conforms = conforms;
			e._PacketB = packet;
			e._SourceAddress = sourceAddress;
			e._SourcePort = sourcePort;
			try {
				OnPacketIn(this, e);
			} catch (Exception _e) {
				Asn1Codec.MailException _ce = new Asn1Codec.MailException(_e, -1, "An unhandled error occurred in the PacketIn event handler: " + _e.Message);
				ReportEventError(_ce);
				obj.ReportError(_ce);
			}
		}
	}

	/// <summary>Fired when the client presents its credentials to the server.</summary>
	[DescriptionAttribute("Fired when the client presents its credentials to the server.")]
	public event OnSSLClientAuthenticationHandler OnSSLClientAuthentication;

	/// <summary>Fires before the connection becomes secure.</summary>
	[EditorBrowsableAttribute(EditorBrowsableState.Never)]
	public void FireSSLClientAuthentication(string remoteAddress, int remotePort, byte[] certEncoded, string certSubject, string certIssuer, string status, bool[] accept) {
		// accept is a one-element array used as an in/out flag. The value comes in from Syslog2,
		// the handler may change e.Accept, and the result is written back after the handler runs,
		// even if the handler threw.
		if (OnSSLClientAuthentication != null) {
			SyslogSSLClientAuthenticationEventArgs e = new SyslogSSLClientAuthenticationEventArgs();
			e.Charset = obj.GetCharset();
			e._RemoteAddress = remoteAddress;
			e._RemotePort = remotePort;
			e._CertEncodedB = certEncoded;
			e._CertSubject = certSubject;
			e._CertIssuer = certIssuer;
			e._Status = status;
			// accept must hold at least one element, or this index throws before the handler is
			// called.
			e._Accept = accept[0];
			try {
				OnSSLClientAuthentication(this, e);
			} catch (Exception _e) {
				Asn1Codec.MailException _ce = new Asn1Codec.MailException(_e, -1, "An unhandled error occurred in the SSLClientAuthentication event handler: " + _e.Message);
				ReportEventError(_ce);
				obj.ReportError(_ce);
			}
			// The write-back is outside the try, so a value the handler set before it threw is
			// still returned.
			accept[0] = e._Accept;
		}
	}

	/// <summary>Fires when connecting to the server.</summary>
	/// <remarks>
	/// The event is fired when the SSL Subsystem needs to validate the server's authentication settings, and informing you to accept or reject the
	/// connection.
	/// </remarks>
	[DescriptionAttribute("Fires when connecting to the server.")]
	public event OnSSLServerAuthenticationHandler OnSSLServerAuthentication;

	/// <summary>Fires before the connection becomes secure.</summary>
	[EditorBrowsableAttribute(EditorBrowsableState.Never)]
	public void FireSSLServerAuthentication(string remoteAddress, int remotePort, byte[] certEncoded, string certSubject, string certIssuer, string status, bool[] accept) {
		if (OnSSLServerAuthentication != null) {
			SyslogSSLServerAuthenticationEventArgs e = new SyslogSSLServerAuthenticationEventArgs();
			e.Charset = obj.GetCharset();
			e._RemoteAddress = remoteAddress;
			e._RemotePort = remotePort;
			e._CertEncodedB = certEncoded;
			e._CertSubject = certSubject;
			e._CertIssuer = certIssuer;
			e._Status = status;
			// The accept array works the same way as in FireSSLClientAuthentication.
			e._Accept = accept[0];
			try {
				OnSSLServerAuthentication(this, e);
			} catch (Exception _e) {
				Asn1Codec.MailException _ce = new Asn1Codec.MailException(_e, -1, "An unhandled error occurred in the SSLServerAuthentication event handler: " + _e.Message);
				ReportEventError(_ce);
				obj.ReportError(_ce);
			}
			accept[0] = e._Accept;
		}
	}

	/// <summary>Shows the progress of the secure connection.</summary>
	/// <remarks>
	/// The event is fired to indicate changes in the secure connection.
	/// </remarks>
	[DescriptionAttribute("Shows the progress of the secure connection.")]
	public event OnSSLStatusHandler OnSSLStatus;

	
	/// <summary>Fires when secure call status is received.</summary>
	[EditorBrowsableAttribute(EditorBrowsableState.Never)]
	public void FireSSLStatus(string remoteAddress, int remotePort, string message) {
		if (OnSSLStatus != null) {
			SyslogSSLStatusEventArgs e = new SyslogSSLStatusEventArgs();
			e.Charset = obj.GetCharset();
			e._RemoteAddress = remoteAddress;
			e._RemotePort = remotePort;
			e._Message = message;
			try {
				OnSSLStatus(this, e);
			} catch (Exception _e) {
				Asn1Codec.MailException _ce = new Asn1Codec.MailException(_e, -1, "An unhandled error occurred in the SSLStatus event handler: " + _e.Message);
				ReportEventError(_ce);
				obj.ReportError(_ce);
			}
		}
	}

	/// <summary>
	/// Raises OnError with no try around it, so an exception from an Error handler here propagates
	/// out of the Fire method that caught the first error. Charset is left unset on these args.
	/// </summary>
	private void ReportEventError(Asn1Codec.MailException ce) {
		if (OnError != null) {
			SyslogErrorEventArgs e = new SyslogErrorEventArgs();
			e._ErrorCode = ce.ErrorCode();
			e._Description = ce.GetDescription();
			OnError(this, e);
		}
	}

	/// <summary>
	/// Raised from the thread-pool task in SendPacketAsync, not on the caller's thread.
	/// </summary>
	public event OnSendPacketCompletedHandler SendPacketCompleted;

	/// <summary>Gets or sets an object that can be used to synchronize access to this component.</summary>
	[DescriptionAttribute("Gets or sets an object that can be used to synchronize access to this component.")]
	public object SyncRoot {
		get {
			return obj.GetSyncRoot();
		}
		set {
			obj.SetSyncRoot(value);
		}
	}
	
	// Properties

	/// <summary>Enables or disables sending and receiving of data.</summary>
	/// <remarks>
	/// If the component is inactive, setting this property to True will either initiate a listening (if the LocalPort property is set) or a connect to the remote host (if the RemoteHost and RemotePort properties are set--and TCP is being used).
	/// Setting this property to False will either shut down the listening or close any open connections.
	/// </remarks>
	[CategoryAttribute("SysLog")]
	[DescriptionAttribute("Enables or disables sending and receiving of data.")]
	[DefaultValue(false)]
	public bool Active {
		get {
			try {
				return obj.IsActive();
			} catch (Asn1Codec.MailException e) {
				throw new IPWorksSyslogException(e);
			}
		}
		set {
			try {
				obj.SetActive(value);
			} catch (Asn1Codec.MailException e) {
				throw new IPWorksSyslogException(e);
			}
		}
	}

	/// <summary>The name of the local host or user-assigned IP interface through which connections are initiated or accepted.</summary>
	/// <remarks>
	/// This property can be used to specify the local IP address through which connections are initiated or accepted.
	/// If it is not set, the TCP/IP stack will select a default interface.
	/// </remarks>
	[CategoryAttribute("SysLog")]
	[DescriptionAttribute("The name of the local host or user-assigned IP interface through which connections are initiated or accepted.")]
	[DefaultValue("")]
	public string LocalHost {
		get {
			try {
				return obj.GetLocalHost();
			} catch (Asn1Codec.MailException e) {
				throw new IPWorksSyslogException(e);
			}
		}
		set {
			try {
				obj.SetLocalHost(value);
			} catch (Asn1Codec.MailException e) {
				throw new IPWorksSyslogException(e);
			}
		}
	}

	/// <summary>The port in the local host where Syslog binds.</summary>
	/// <remarks>
	/// This property defines the local port where Syslog binds. The bind is setup when
	/// the Active property is set true. <P>
	/// If set to zero, any available port will be used when trying to initiate a connection
	/// or listen. The actual port being used is returned in this property after the connection
	/// is initiated or the component starts listening.
	/// </remarks>
	[CategoryAttribute("SysLog")]
	[DescriptionAttribute("The port in the local host where Syslog binds.")]
	[DefaultValue(514)]
	public int LocalPort {
		get {
			try {
				return obj.GetLocalPort();
			} catch (Asn1Codec.MailException e) {
				throw new IPWorksSyslogException(e);
			}
		}
		set {
			try {
				obj.SetLocalPort(value);
			} catch (Asn1Codec.MailException e) {
				throw new IPWorksSyslogException(e);
			}
		}
	}

	/// <summary>Sets a specific host for outgoing log packets.</summary>
	/// <remarks>
	/// The default value is 255.255.255.255 and packets are being sent to everyone in the network. You can set it to specific IP address if you need to.
	/// </remarks>
	[CategoryAttribute("SysLog")]
	[DescriptionAttribute("Sets a specific host for outgoing log packets.")]
	[DefaultValue("255.255.255.255")]
	public string RemoteHost {
		get {
			try {
				return obj.GetRemoteHost();
			} catch (Asn1Codec.MailException e) {
				throw new IPWorksSyslogException(e);
			}
		}
		set {
			try {
				obj.SetRemoteHost(value);
			} catch (Asn1Codec.MailException e) {
				throw new IPWorksSyslogException(e);
			}
		}
	}

	/// <summary>Sets a specific port for outgoing log packets.</summary>
	/// <remarks>
	/// The default value is 514. You can change it to any unreserved port.
	/// </remarks>
	[CategoryAttribute("SysLog")]
	[DescriptionAttribute("Sets a specific port for outgoing log packets.")]
	[DefaultValue(514)]
	public int RemotePort {
		get {
			try {
				return obj.GetRemotePort();
			} catch (Asn1Codec.MailException e) {
				throw new IPWorksSyslogException(e);
			}
		}
		set {
			try {
				obj.SetRemotePort(value);
			} catch (Asn1Codec.MailException e) {
				throw new IPWorksSyslogException(e);
			}
		}
	}

	/// <summary>Instructs the component to unconditionally accept the server certificate that matches the supplied certificate.</summary>
	/// <remarks>
	/// This property instructs the component to unconditionally accept any server certificate that matches the supplied certificate. The
	/// certificate is supplied as a Certificate type.
	/// If this property is set to Nothing, the server certificate will be verified normally.
	/// </remarks>
	[CategoryAttribute("SysLog")]
	[DescriptionAttribute("Instructs the component to unconditionally accept the server certificate that matches the supplied certificate.")]
	public Certificate SSLAcceptServerCert {
		get {
			try {
				Asn1Codec.Certificate2 cert = obj.GetSslAcceptServerCert();
				return cert != null ? new Certificate(cert) : null;
			} catch (Asn1Codec.MailException e) {
				throw new IPWorksSyslogException(e);
			}
		}
		set {
			try {
				obj.SetSslAcceptServerCert(value != null ? value.Unwrap() : null);
			} catch (Asn1Codec.MailException e) {
				throw new IPWorksSyslogException(e);
			}
		}
	}

	/// <summary>
	/// Design-time serialization hook found by name; a certificate is written only when one is set.
	/// </summary>
	[EditorBrowsableAttribute(EditorBrowsableState.Never)]
	private bool ShouldSerializeSSLAcceptServerCert() {
		return SSLAcceptServerCert != null;
	}

	/// <summary>If true, the server asks the client(s) for a certificate.</summary>
	[CategoryAttribute("SysLog")]
	[DescriptionAttribute("If true, the server asks the client(s) for a certificate.")]
	[DefaultValue(false)]
	public bool SSLAuthenticateClients {
		get {
			try {
				return obj.IsSslAuthenticateClients();
			} catch (Asn1Codec.MailException e) {
				throw new IPWorksSyslogException(e);
			}
		}
		set {
			try {
				obj.SetSslAuthenticateClients(value);
			} catch (Asn1Codec.MailException e) {
				throw new IPWorksSyslogException(e);
			}
		}
	}

	/// <summary>The certificate to be used during SSL negotiation.</summary>
	[CategoryAttribute("SysLog")]
	[DescriptionAttribute("The certificate to be used during SSL negotiation.")]
	public Certificate SSLCert {
		get {
			try {
				Asn1Codec.Certificate2 cert = obj.GetSslCert();
				return cert != null ? new Certificate(cert) : null;
			} catch (Asn1Codec.MailException e) {
				throw new IPWorksSyslogException(e);
			}
		}
		set {
			try {
				obj.SetSslCert(value != null ? value.Unwrap() : null);
			} catch (Asn1Codec.MailException e) {
				throw new IPWorksSyslogException(e);
			}
		}
	}

	[EditorBrowsableAttribute(EditorBrowsableState.Never)]
	private bool ShouldSerializeSSLCert() {
		return SSLCert != null;
	}

	/// <summary>Whether TLS/SSL is enabled.</summary>
	/// <remarks>
	/// This property dictates whether SSL (AKA TLS) is enabled. That is, whether the communication between the client and the server takes
	/// place over a secure channel.
	/// If set to True, SSL will be initiated.  The result of the negotiation is available in the SSLServerCert property.
	/// Be sure to set the Syslog's SSLCert property before initiation.
	/// </remarks>
	[CategoryAttribute("SysLog")]
	[DescriptionAttribute("Whether TLS/SSL is enabled.")]
	[DefaultValue(false)]
	public bool SSLEnabled {
		get {
			try {
				// The getter reads IsTcpActive, while the setter calls SetSslEnabled.
				return obj.IsTcpActive();
			} catch (Asn1Codec.MailException e) {
				throw new IPWorksSyslogException(e);
			}
		}
		set {
			try {
				obj.SetSslEnabled(value);
			} catch (Asn1Codec.MailException e) {
				throw new IPWorksSyslogException(e);
			}
		}
	}

	/// <summary>The server certificate for the last established connection.</summary>
	/// <remarks>
	/// After a connection is established, this property contains the certificate for the server. In addition, this
	/// property can be queried by the end user to determine other information about the established connection.
	/// </remarks>
	[CategoryAttribute("SysLog")]
	[DescriptionAttribute("The server certificate for the last established connection.")]
	public Certificate SSLServerCert {
		get {
			try {
				Asn1Codec.Certificate2 cert = obj.GetSslLocalCert();
				return cert != null ? new Certificate(cert) : null;
			}catch (Asn1Codec.MailException e) {
				throw new IPWorksSyslogException(e);
			}
		}
	}

	/// <summary>
	/// Always false, so the read-only server certificate is never written by the designer.
	/// </summary>
	[EditorBrowsableAttribute(EditorBrowsableState.Never)]
	private bool ShouldSerializeSSLServerCert() {
		return false;
	}

	/// <summary>Whether to use TCP.</summary>
	[CategoryAttribute("SysLog")]
	[DescriptionAttribute("Whether to use TCP.")]
	[DefaultValue(false)]
	public bool UseTCP {
		get {
			try {
				return obj.IsTcpEnabled();
			} catch (Asn1Codec.MailException e) {
				throw new IPWorksSyslogException(e);
			}
		}
		set {
			try {
				obj.SetUseTcp(value);
			} catch (Asn1Codec.MailException e) {
				throw new IPWorksSyslogException(e);
			}
		}
	}
	

	
	// Methods

	/// <summary>Sets or queries a configuration setting.</summary>
	public string Config(string configurationString) {
		// These keys are answered locally and return before the license check; every other key is
		// passed to Syslog2.
		if (configurationString == "NodeID") {
			return Asn1Codec.NodeIdentity.GetNodeId();
		}
		else if (configurationString == "BuildInfo") {
			return "20.0.8131";
		}
		else if (configurationString == "MajorVersion") {
			return "20";
		}
		else if (configurationString == "LicenseInfo") {
			return Asn1Codec.LicenseManager.GetLicenseInfo(62, typeof(Syslog), rtk, "");
		}
		if (!rtk_pass) {
			DoLicenseCheck();
			rtk_pass = true;
		}
		try {
			return obj.Config(configurationString);
		} catch (Asn1Codec.MailException e) {
			throw new IPWorksSyslogException(e);
		}
	}
	
	/// <summary>This method processes events from the internal message queue.</summary>
	public void DoEvents() {
		if (!rtk_pass) {
			DoLicenseCheck();
			rtk_pass = true;
		}
		try {
			obj.DoEvents();
		} catch (Asn1Codec.MailException e) {
			throw new IPWorksSyslogException(e);
		}
	}
	
	/// <summary>Resets the component.</summary>
	public void Reset() {
		if (!rtk_pass) {
			DoLicenseCheck();
			rtk_pass = true;
		}
		try {
			obj.Reset();
		} catch (Asn1Codec.MailException e) {
			throw new IPWorksSyslogException(e);
		}
	}
	
	/// <summary>Sends a log packet with the specified information to the destination host and port.</summary>
	/// <remarks>
	/// Use the sendPacket method to send a log packet to any host that is set on the RemoteHost property, and port that is set on the RemotePort property.
	/// </remarks>
	public void SendPacket(int facility, int severity, string message) {
		if (!rtk_pass) {
			DoLicenseCheck();
			rtk_pass = true;
		}
		try {
			obj.SendMessage(facility, severity, message);
		} catch (Asn1Codec.MailException e) {
			throw new IPWorksSyslogException(e);
		}
	}
 
	/// <summary>
	/// Only one call may run at a time. A second call before the first finishes throws
	/// InvalidOperationException on the caller's thread. Errors do not fault the returned Task;
	/// they are delivered through SendPacketCompleted.
	/// </summary>
	public Task SendPacketAsync(int facility, int severity, string message) {
		if (!rtk_pass) {
			DoLicenseCheck();
			rtk_pass = true;
		}
		// The check and the assignment below are not atomic, so two threads calling at once could
		// both get past this check.
		if (asyncMethodName.Length > 0)
			throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
		asyncMethodName = "SendPacketAsync";
		return Task.Run(() => {
			Asn1Codec.MailException ipwex = null;
			try {
				obj.SendMessage(facility, severity, message);
			} catch (Asn1Codec.MailException e) {
				ipwex = e;
			} finally {
				// The name is cleared before SendPacketCompleted is raised, so a handler can start
				// the next async send.
				asyncMethodName = "";
				if (SendPacketCompleted != null) {
					SyslogAsyncCompletedEventArgs ea = new SyslogAsyncCompletedEventArgs();
					// ErrorCode 0 and a null Description mean the send succeeded.
					if (ipwex != null){
						ea._ErrorCode = ipwex.ErrorCode();
						ea._Description = ipwex.GetDescription();
					}
					// The handler is checked again because handlers may be removed from another
					// thread after the first check.
					if (SendPacketCompleted != null)
						SendPacketCompleted(this, ea);
				}
			}
		});
	}
}

#region DataTypes

#region EventArgs Classes

/// <summary>The ConnectionStatus event is fired when the status of the connection changes.</summary>
public class SyslogConnectionStatusEventArgs : EventArgs {
	/// <summary>
	/// Charset is set only by the Fire methods in Syslog and is read by the string forms of byte
	/// properties.
	/// </summary>
	internal string Charset;
	internal string _ConnectionEvent;
	internal int _StatusCode;
	internal string _Description;

	/// <summary>A description of the event.</summary>
	public string ConnectionEvent { get {return _ConnectionEvent; } }

	/// <summary>A value indicating the status of the connection.</summary>
	public int StatusCode { get {return _StatusCode; } }

	/// <summary>A text description of StatusCode.</summary>
	public string Description { get {return _Description; } }
}

/// <summary>Fired immediately after a connection completes (or fails).</summary>
public class SyslogConnectedEventArgs : EventArgs {
	internal string Charset;
	internal string _RemoteAddress;
	internal int _RemotePort;
	internal int _StatusCode;
	internal string _Description;

	public string RemoteAddress { get {return _RemoteAddress; } }

	public int RemotePort { get {return _RemotePort; } }

	/// <summary>Status Code of the operation.</summary>
	/// <remarks>
	/// On return, this parameter is the numeric code from the server indicating the status
	/// of the operation.
	/// </remarks>
	public int StatusCode { get {return _StatusCode; } }

	/// <summary>Description of the operation.</summary>
	/// <remarks>
	/// On return, this parameter contains the text sent by the server in response to the
	/// most recent operation.
	/// </remarks>
	public string Description { get {return _Description; } }
}

/// <summary>Fired when a connection is closed.</summary>
public class SyslogDisconnectedEventArgs : EventArgs {
	internal string Charset;
	internal string _RemoteAddress;
	internal int _RemotePort;
	internal int _StatusCode;
	internal string _Description;

	/// <summary>The address of the remote host.</summary>
	/// <remarks>
	/// <i>RemoteAddress</i> is the address of the host to which the SysLog component is connected.
	/// </remarks>
	public string RemoteAddress { get {return _RemoteAddress; } }

	/// <summary>The port on the remote host.</summary>
	/// <remarks>
	/// <i>RemotePort</i> is the port on the remote host to which the component is connected.
	/// </remarks>
	public int RemotePort { get {return _RemotePort; } }

	/// <summary>Status Code of the operation.</summary>
	/// <remarks>
	/// On return, this parameter is the numeric code from the server indicating the status
	/// of the operation.
	/// </remarks>
	public int StatusCode { get {return _StatusCode; } }

	/// <summary>Description of the operation.</summary>
	/// <remarks>
	/// On return, this parameter contains the text sent by the server in response to the
	/// most recent operation.
	/// </remarks>
	public string Description { get {return _Description; } }
}

/// <summary>Information about errors during data delivery.</summary>
public class SyslogErrorEventArgs : EventArgs {
	internal string Charset;
	internal int _ErrorCode;
	internal string _Description;

	/// <summary>Error Code.</summary>
	public int ErrorCode { get {return _ErrorCode; } }

	/// <summary>Error Description.</summary>
	public string Description { get {return _Description; } }
}

/// <summary>Fires whenever a system log packet is received.</summary>
public class SyslogPacketInEventArgs : EventArgs {
	internal string Charset;
	internal int _FacilityCode;
	internal string _Facility;
	internal int _SeverityCode;
	internal string _Severity;
	internal string _Timestamp;
	internal string _Hostname;
	internal string _Message;
	internal bool _Conforms;
	internal byte[] _PacketB;
	internal string _SourceAddress;
	internal int _SourcePort;

	/// <summary>Facility code of the log entry.</summary>
	/// <remarks>
	/// Possible values are:
	/// <UL><LI value="0">kern</LI>
	/// <LI value="1">user</LI>
	/// <LI value="2">mail</LI>
	/// <LI value="3">daemon</LI>
	/// <LI value="4">auth</LI>
	/// <LI value="5">syslog</LI>
	/// <LI value="6">lpr</LI>
	/// <LI value="7">news</LI>
	/// <LI value="8">uucp</LI>
	/// <LI value="9">cron</LI>
	/// <LI value="10">authpriv</LI>
	/// <LI value="11">ftp</LI>
	/// <LI value="12">ntp</LI>
	/// <LI value="13">log audit</LI>
	/// <LI value="14">log alert</LI>
	/// <LI value="15">clock</LI>
	/// <LI value="16">local0</LI>
	/// <LI value="17">local1</LI>
	/// <LI value="18">local2</LI>
	/// <LI value="19">local3</LI>
	/// <LI value="20">local4</LI>
	/// <LI value="21">local5</LI>
	/// <LI value="22">local6</LI>
	/// <LI value="23">local7</LI>
	/// </UL>
	/// </remarks>
	public int FacilityCode { get {return _FacilityCode; } }

	/// <summary>Facility of the log entry.</summary>
	/// <remarks>
	/// Human readable form of FacilityCode.
	/// </remarks>
	public string Facility { get {return _Facility; } }

	/// <summary>Severity code of the log entry.</summary>
	/// <remarks>
	/// Possible values are:
	/// <UL><LI value="0">emergency</LI>
	/// <LI value="1">alert</LI>
	/// <LI value="2">critical</LI>
	/// <LI value="3">error</LI>
	/// <LI value="4">warning</LI>
	/// <LI value="5">notice</LI>
	/// <LI value="6">informational</LI>
	/// <LI value="7">debug</LI>
	/// </UL>
	/// </remarks>
	public int SeverityCode { get {return _SeverityCode; } }

	/// <summary>Severity of the log entry.</summary>
	/// <remarks>
	/// Human readable form of SeverityCode.
	/// </remarks>
	public string Severity { get {return _Severity; } }

	/// <summary>Timestamp of the log entry.</summary>
	public string Timestamp { get {return _Timestamp; } }

	/// <summary>Host of the log entry.</summary>
	public string Hostname { get {return _Hostname; } }

	/// <summary>Message of the log entry.</summary>
	public string Message { get {return _Message; } }

	/// <summary>Returns whether the log conforms to the expected format.</summary>
	public bool Conforms { get {return _Conforms; } }

	public byte[] PacketB { get {return _PacketB; } }

	/// <summary>
	/// The raw bytes are decoded with the component charset on every read; a null charset depends
	/// on how TextCodec handles it.
	/// </summary>
	public string Packet { get { return Support.TextCodec.GetString(PacketB, Charset); } }

	/// <summary>Returns the remote host address of the log entry sender.</summary>
	public string SourceAddress { get {return _SourceAddress; } }

	/// <summary>Returns the remote port of log entry sender.</summary>
	public int SourcePort { get {return _SourcePort; } }
}

/// <summary>Fired when the client presents its credentials to the server.</summary>
public class SyslogSSLClientAuthenticationEventArgs : EventArgs {
	internal string Charset;
	internal string _RemoteAddress;
	internal int _RemotePort;
	internal byte[] _CertEncodedB;
	internal string _CertSubject;
	internal string _CertIssuer;
	internal string _Status;
	internal bool _Accept;

	/// <summary>The address of the remote host.</summary>
	public string RemoteAddress { get {return _RemoteAddress; } }

	/// <summary>The port of the remote host.</summary>
	public int RemotePort { get {return _RemotePort; } }
	public byte[] CertEncodedB { get {return _CertEncodedB;} }
	/// <summary>
	/// Decodes the certificate bytes as text using the component charset; CertEncodedB keeps the
	/// raw bytes.
	/// </summary>
	public string CertEncoded { get { return Support.TextCodec.GetString(CertEncodedB, Charset); } }

	/// <summary>The subject of the certificate.</summary>
	public string CertSubject { get {return _CertSubject; } }

	/// <summary>The issuer of the certificate.</summary>
	public string CertIssuer { get {return _CertIssuer; } }

	/// <summary>The status of the secure connection. (A textual description.)</summary>
	public string Status { get {return _Status; } }

	/// <summary>Accepts or rejects the certificate.</summary>
	/// <remarks>
	/// A value of True indicates that the certificate is acceptable and a value of False indicates that it's not.
	/// </remarks>
	public bool Accept { get {return _Accept; }set {_Accept = value;} }
}

/// <summary>Fires when connecting to the server.</summary>
public class SyslogSSLServerAuthenticationEventArgs : EventArgs {
	internal string Charset;
	internal string _RemoteAddress;
	internal int _RemotePort;
	internal byte[] _CertEncodedB;
	internal string _CertSubject;
	internal string _CertIssuer;
	internal string _Status;
	internal bool _Accept;

	/// <summary>The address of the remote host.</summary>
	public string RemoteAddress { get {return _RemoteAddress; } }

	/// <summary>The port of the remote host.</summary>
	public int RemotePort { get {return _RemotePort; } }
	public byte[] CertEncodedB { get {return _CertEncodedB;} }
	/// <summary>
	/// Same decoding as the client-authentication args: the bytes are turned into a string with
	/// Charset.
	/// </summary>
	public string CertEncoded { get { return Support.TextCodec.GetString(CertEncodedB, Charset); } }

	/// <summary>The subject of the certificate.</summary>
	public string CertSubject { get {return _CertSubject; } }

	/// <summary>The issuer of the certificate.</summary>
	public string CertIssuer { get {return _CertIssuer; } }

	/// <summary>The status of the secure connection. (A textual description.)</summary>
	public string Status { get {return _Status; } }

	/// <summary>Accepts or rejects the certificate.</summary>
	/// <remarks>
	/// This property determines if the server certificate should be accepted or rejected. A value of True indicates that the certificate is acceptable and a value of False indicates that it's not.
	/// A value of True has no effect if the server certificate is determined to be invalid.  A value of False causes the connection to be aborted with an "Unable to authenticate server" error.
	/// </remarks>
	public bool Accept { get {return _Accept; }set {_Accept = value;} }
}

/// <summary>Shows the progress of the secure connection.</summary>
public class SyslogSSLStatusEventArgs : EventArgs {
	internal string Charset;
	internal string _RemoteAddress;
	internal int _RemotePort;
	internal string _Message;

	/// <summary>The address of the remote host.</summary>
	public string RemoteAddress { get {return _RemoteAddress; } }

	/// <summary>The port of the remote host.</summary>
	public int RemotePort { get {return _RemotePort; } }

	/// <summary>The textual message the component is providing.</summary>
	public string Message { get {return _Message; } }
}

/// <summary>
/// Both fields stay at their defaults (0 and null) when the async send succeeds.
/// </summary>
public class SyslogAsyncCompletedEventArgs : EventArgs {
	internal int _ErrorCode;
	internal string _Description;

	public int ErrorCode { get {return _ErrorCode; } }
	public string Description { get {return _Description; } }
}

#endregion // EventArgs Classes

#endregion // DataTypes
}
