/*
 * Wraps a TcpServer engine as a component that accepts many TCP connections, optionally over
 * SSL/TLS, and raises the engine's callbacks as .NET events. The constructor creates the engine
 * with a shared lock object and seeds its default settings. Every public property then reads or
 * writes one engine accessor and rethrows an engine MailException as the component's own exception
 * type. The engine calls back the public Fire methods, which copy arguments into event-args
 * objects, run the subscriber and copy any writable fields back. All methods except a few Config
 * keys run a one-time license check first, and each *Async method runs its synchronous work on the
 * thread pool, allowing one async call at a time and reporting the result through a matching
 * Completed event.
 */
using System;
using System.Text;
using Asn1Codec;
using Support;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.ComponentModel;
using System.Threading.Tasks;

namespace nsoftware.IPWorks {
	/// <summary>
	/// The constructor hands this instance to the TcpServer it creates, so the engine can call the
	/// public Fire methods below through the two SSL connection event interfaces.
	/// </summary>
	public class Ipdaemon: Component, Asn1Codec.ISslMultiConnectionEvents, Asn1Codec.ISslConnectionEvents {
		#region Constructors
		/// <summary>
		/// Passing an empty key skips the license check at construction. rtk_pass stays false, so
		/// the check instead runs on the first gated method call.
		/// </summary>
		public Ipdaemon(): this("") {
		}

		/// <summary>
		/// Runs the same keyless setup, then keeps the given object in uiContext.
		/// </summary>
		public Ipdaemon(object context) : this("") {
			this.uiContext = context;
		}

		/// <summary>
		/// Holds the name of the async method now running, or is empty when none is. Every *Async
		/// method refuses to start while it is non-empty, so at most one async operation of any
		/// kind runs per component at a time.
		/// </summary>
		private string asyncMethodName = "";

		public Ipdaemon(string rtk) {
			// A MailException from any setter below is swallowed, so construction still succeeds,
			// but the settings after the failing call are not applied.
			try {
				// The lock object goes to the engine when it is created. SyncRoot later reads and
				// replaces the lock through the engine, not through this field.
				this.syncObj = new object();
				this.obj = new TcpServer(this, this.syncObj);
				// These calls seed the engine's start-up values. Most of them mirror the
				// DefaultValue attributes on the wrapping properties: an empty DefaultEOL, 0 for
				// DefaultIdleTimeout, 2048 for DefaultMaxLineLength, false for KeepAlive and true
				// for Linger. A change here needs the matching attribute changed too, or designers
				// will record the wrong defaults.
				this.obj.SetCertificate(new byte[0]);
				this.obj.SetDefaultIdleTimeout(0);
				this.obj.SetMaxLineLength2(2048);
				this.obj.SetLogEnabled(false);
				this.obj.SetNoDelayValue(0);
				this.obj.SetTcpKeepAlive(false);
				this.obj.SetLinger(true);
				this.obj.SetLocalPort(0);
				this.obj.SetEnabled(false);
				this.obj.SetSslMode(3);
			} catch (MailException) {
			}
			// Only a non-empty key triggers the check here. Null and "" leave rtk unset, so
			// RuntimeLicense can fetch a key later.
			if(rtk != null && rtk.Length > 0) {
				this.rtk = rtk;
				DoLicenseCheck();
				// The flag is set even when the check failed, because DoLicenseCheck catches
				// LicenseException and does not rethrow it. Later gated calls therefore skip the
				// check.
				this.rtk_pass = true;
			}
		}
		#endregion

		#region MyDispose
		/// <summary>
		/// Releases the engine, which is the only disposable object among the fields shown here.
		/// </summary>
		private void MyDispose() {
			obj.Dispose();
		}
		#endregion MyDispose

		#region Dispose
		/// <summary>
		/// The engine is released whatever the value of disposing. The finally block makes sure
		/// Component's own cleanup still runs if the engine's Dispose throws.
		/// </summary>
		protected override void Dispose(bool disposing) {
			try {
				MyDispose();
			} finally {
				base.Dispose(disposing);
			}
		}
		#endregion Dispose

		/// <summary>
		/// True once the license check has run for this instance. Each gated method tests it, so
		/// the check happens once: at construction when a key is given, or otherwise on the first
		/// gated call.
		/// </summary>
		private bool rtk_pass;

		/// <summary>
		/// Checks the stored key through LicenseManager. A LicenseException does not propagate: its
		/// message goes to ShowTrialDialog, and the caller continues either way.
		/// </summary>
		private void DoLicenseCheck() {
			try {
				Asn1Codec.LicenseManager.CheckLicense(12, typeof(Ipdaemon),  this.rtk);
			} catch(Asn1Codec.LicenseException e){
				string errtitle = "IPWorks 2020 (Ipdaemon)";
				string errmsg = e.Message;
				ShowTrialDialog(errmsg, errtitle);
				this.rtk_pass = true;
			}
		}

		private void ShowTrialDialog(string error, string title) {
		}

		#region Properties

		#region RuntimeLicense
		/// <summary>
		/// Cached runtime key. Null or empty means no key has been supplied or fetched yet.
		/// </summary>
		private string rtk;

		[DefaultValueAttribute("")]
		[CategoryAttribute("IPDaemon")]
		[DescriptionAttribute("Runtime license key (derived automatically from the development license).")]
		public string RuntimeLicense {
			// Returns the cached key when there is one. Otherwise it asks LicenseManager for a key
			// and caches the answer, and it returns "" when that lookup throws or yields null, so
			// the getter never returns null.
			get { 
				if( this.rtk != null && this.rtk.Length > 0 ) {
					return this.rtk;
				} 
				try {
					int rtkStatus = 0;
					this.rtk = Asn1Codec.LicenseManager.GetRuntimeLicense(12, typeof(Ipdaemon), ref rtkStatus);
				} catch(System.Exception) {}
				if( this.rtk != null ) {
					return this.rtk;
				}
				return "";
			}
			// Null and empty values are ignored and the current key is kept; the special value "-"
			// clears the key. For example, setting "-" first stores "-" through the length test,
			// then the second test replaces it with null, so the next get queries LicenseManager
			// again.
			set{
				if(value != null && value.Length > 0 ) {
					this.rtk = value;
				}
				if( value == "-") { this.rtk = null; }
			}
		}
		#endregion RuntimeLicense

		#region About
		[DescriptionAttribute("Information about the component. Click to visit the product web page.")]
		[DefaultValue("IPWorks 2020 - www.componentvendor.example")]
		public string About {
			// The value is fixed. The empty setter lets designers and serializers assign the
			// property without any effect.
			get {
				return "IPWorks 2020 [Build 8131]";
			} set { }
		}
		#endregion



		#endregion

		#region Events

		/// <summary>
		/// One delegate per event. The six *Completed delegates share
		/// IpdaemonAsyncCompletedEventArgs, into which the async methods write an error code and
		/// description when the engine call failed.
		/// </summary>
		public delegate void OnConnectedHandler(object sender, IpdaemonConnectedEventArgs e);
		public delegate void OnConnectionRequestHandler(object sender, IpdaemonConnectionRequestEventArgs e);
		public delegate void OnDataInHandler(object sender, IpdaemonDataInEventArgs e);
		public delegate void OnDisconnectCompletedHandler(object sender, IpdaemonAsyncCompletedEventArgs e);
		public delegate void OnDisconnectedHandler(object sender, IpdaemonDisconnectedEventArgs e);
		public delegate void OnErrorHandler(object sender, IpdaemonErrorEventArgs e);
		public delegate void OnReadyToSendHandler(object sender, IpdaemonReadyToSendEventArgs e);
		public delegate void OnSSLClientAuthenticationHandler(object sender, IpdaemonSSLClientAuthenticationEventArgs e);
		public delegate void OnSSLConnectionRequestHandler(object sender, IpdaemonSSLConnectionRequestEventArgs e);
		public delegate void OnSSLStatusHandler(object sender, IpdaemonSSLStatusEventArgs e);
		public delegate void OnSendCompletedHandler(object sender, IpdaemonAsyncCompletedEventArgs e);
		public delegate void OnSendFileCompletedHandler(object sender, IpdaemonAsyncCompletedEventArgs e);
		public delegate void OnSendLineCompletedHandler(object sender, IpdaemonAsyncCompletedEventArgs e);
		public delegate void OnShutdownCompletedHandler(object sender, IpdaemonAsyncCompletedEventArgs e);
		public delegate void OnStartSSLCompletedHandler(object sender, IpdaemonAsyncCompletedEventArgs e);

		[DescriptionAttribute("Fired immediately after a connection completes (or fails).")]
		public event OnConnectedHandler OnConnected;

		///<exclude/>
		[EditorBrowsableAttribute(EditorBrowsableState.Never)]
		public void FireConnected(string connectionId, int statusCode, string description) {
			// Each Fire method builds its args only when someone has subscribed, so with no
			// handler the engine's values, including any out-slots, pass through untouched.
			// Charset is taken from the engine's current setting, the same one DefaultEOL uses to
			// convert text.
			if (this.OnConnected != null) {
				IpdaemonConnectedEventArgs e = new IpdaemonConnectedEventArgs();
				e.Charset = this.obj.GetCharset();
				e._ConnectionId = connectionId;
				e._StatusCode = statusCode;
				e._Description = description;
				// A handler exception never escapes back into the engine. It is wrapped in a
				// MailException with code -1, raised to OnError subscribers through
				// ReportEventError, and also handed to the engine through ReportError.
				try {
					OnConnected(this, e);
				} catch (System.Exception ex) {
					MailException ipwexc = new MailException(ex, -1, "An unhandled error occurred in the Connected event handler: " + ex.Message);
					ReportEventError(ipwexc);
					this.obj.ReportError(ipwexc);
				}
			}
		}


		[DescriptionAttribute("Fired when a request for connection comes from a remote host.")]
		public event OnConnectionRequestHandler OnConnectionRequest;

		///<exclude/>
		[EditorBrowsableAttribute(EditorBrowsableState.Never)]
		public void FireConnectionRequest(string address, int port, bool[] accept) {
			// The bool[] is a one-element in/out slot: accept[0] seeds e.Accept and is overwritten
			// afterwards with the handler's choice. For example, the engine passes {true}, the
			// handler sets Accept to false, and the engine sees false in accept[0] on return.
			if (this.OnConnectionRequest != null) {
				IpdaemonConnectionRequestEventArgs e = new IpdaemonConnectionRequestEventArgs();
				e.Charset = this.obj.GetCharset();
				e._Address = address;
				e._Port = port;
				e._Accept = accept[0];
				try {
					OnConnectionRequest(this, e);
				} catch (System.Exception ex) {
					MailException ipwexc = new MailException(ex, -1, "An unhandled error occurred in the ConnectionRequest event handler: " + ex.Message);
					ReportEventError(ipwexc);
					this.obj.ReportError(ipwexc);
				}
				// Copied back even when the handler threw, so a change made before the exception
				// still takes effect.
				accept[0] = e._Accept;
			}
		}


		[DescriptionAttribute("Fired when data comes in.")]
		public event OnDataInHandler OnDataIn;

		///<exclude/>
		[EditorBrowsableAttribute(EditorBrowsableState.Never)]
		public void FireDataIn(string connectionId, byte[] text, bool EOL) {
			if (this.OnDataIn != null) {
				IpdaemonDataInEventArgs e = new IpdaemonDataInEventArgs();
				e.Charset = this.obj.GetCharset();
				e._ConnectionId = connectionId;
				// The received bytes are handed over as they are, together with the engine's EOL
				// flag. Any string view comes from the Charset set above.
				e._TextB = text;
				e._EOL = EOL;
				try {
					OnDataIn(this, e);
				} catch (System.Exception ex) {
					MailException ipwexc = new MailException(ex, -1, "An unhandled error occurred in the DataIn event handler: " + ex.Message);
					ReportEventError(ipwexc);
					this.obj.ReportError(ipwexc);
				}
			}
		}


		[DescriptionAttribute("Fired when a connection is closed.")]
		public event OnDisconnectedHandler OnDisconnected;

		///<exclude/>
		[EditorBrowsableAttribute(EditorBrowsableState.Never)]
		public void FireDisconnected(string connectionId, int statusCode, string description) {
			if (this.OnDisconnected != null) {
				IpdaemonDisconnectedEventArgs e = new IpdaemonDisconnectedEventArgs();
				e.Charset = this.obj.GetCharset();
				e._ConnectionId = connectionId;
				e._StatusCode = statusCode;
				e._Description = description;
				try {
					OnDisconnected(this, e);
				} catch (System.Exception ex) {
					MailException ipwexc = new MailException(ex, -1, "An unhandled error occurred in the Disconnected event handler: " + ex.Message);
					ReportEventError(ipwexc);
					this.obj.ReportError(ipwexc);
				}
			}
		}


		[DescriptionAttribute("Information about errors during data delivery.")]
		public event OnErrorHandler OnError;

		///<exclude/>
		[EditorBrowsableAttribute(EditorBrowsableState.Never)]
		public void FireError(string connectionId, int errorCode, string description) {
			if (this.OnError != null) {
				IpdaemonErrorEventArgs e = new IpdaemonErrorEventArgs();
				e.Charset = this.obj.GetCharset();
				e._ConnectionId = connectionId;
				e._ErrorCode = errorCode;
				e._Description = description;
				try {
					OnError(this, e);
				} catch (System.Exception ex) {
					// Unlike the other Fire methods, this one does not send a failing OnError
					// handler back through ReportEventError, which would call the same handler
					// again. The error goes only to the engine's ReportError.
					MailException ipwexc = new MailException(ex, -1, "An unhandled error occurred in the Error event handler: " + ex.Message);
					this.obj.ReportError(ipwexc);
				}
			}
		}


		[DescriptionAttribute("Fired when the component is ready to send data.")]
		public event OnReadyToSendHandler OnReadyToSend;

		///<exclude/>
		[EditorBrowsableAttribute(EditorBrowsableState.Never)]
		public void FireReadyToSend(string connectionId) {
			if (this.OnReadyToSend != null) {
				IpdaemonReadyToSendEventArgs e = new IpdaemonReadyToSendEventArgs();
				e.Charset = this.obj.GetCharset();
				e._ConnectionId = connectionId;
				try {
					OnReadyToSend(this, e);
				} catch (System.Exception ex) {
					MailException ipwexc = new MailException(ex, -1, "An unhandled error occurred in the ReadyToSend event handler: " + ex.Message);
					ReportEventError(ipwexc);
					this.obj.ReportError(ipwexc);
				}
			}
		}


		[DescriptionAttribute("Fired when the client presents its credentials to the server.")]
		public event OnSSLClientAuthenticationHandler OnSSLClientAuthentication;

		///<exclude/>
		[EditorBrowsableAttribute(EditorBrowsableState.Never)]
		public void FireSSLClientAuthentication(string connectionId, byte[] certEncoded, string certSubject, string certIssuer, string status, bool[] accept) {
			// Gives the handler the client's encoded certificate, subject, issuer and the engine's
			// status string. As with ConnectionRequest, accept[0] is read before the handler and
			// written back after it, so the handler can replace the value the engine proposed.
			if (this.OnSSLClientAuthentication != null) {
				IpdaemonSSLClientAuthenticationEventArgs e = new IpdaemonSSLClientAuthenticationEventArgs();
				e.Charset = this.obj.GetCharset();
				e._ConnectionId = connectionId;
				e._CertEncodedB = certEncoded;
				e._CertSubject = certSubject;
				e._CertIssuer = certIssuer;
				e._Status = status;
				e._Accept = accept[0];
				try {
					OnSSLClientAuthentication(this, e);
				} catch (System.Exception ex) {
					MailException ipwexc = new MailException(ex, -1, "An unhandled error occurred in the SSLClientAuthentication event handler: " + ex.Message);
					ReportEventError(ipwexc);
					this.obj.ReportError(ipwexc);
				}
				accept[0] = e._Accept;
			}
		}


		[DescriptionAttribute("Fires when an SSL connection is requested.")]
		public event OnSSLConnectionRequestHandler OnSSLConnectionRequest;

		///<exclude/>
		[EditorBrowsableAttribute(EditorBrowsableState.Never)]
		public void FireSSLConnectionRequest(string connectionId, string supportedCipherSuites, string supportedSignatureAlgs, int[] certStoreType, string[] certStore, string[] certPassword, string[] certSubject) {
			// The four one-element arrays carry the certificate store type, store, password and
			// subject in both directions. The engine's current values seed the args, and whatever
			// the handler sets is written back into slot 0 before returning. All four slots are
			// written back even when the handler changed none of them.
			if (this.OnSSLConnectionRequest != null) {
				IpdaemonSSLConnectionRequestEventArgs e = new IpdaemonSSLConnectionRequestEventArgs();
				e.Charset = this.obj.GetCharset();
				e._ConnectionId = connectionId;
				e._SupportedCipherSuites = supportedCipherSuites;
				e._SupportedSignatureAlgs = supportedSignatureAlgs;
				e._CertStoreType = certStoreType[0];
				e._CertStore = certStore[0];
				e._CertPassword = certPassword[0];
				e._CertSubject = certSubject[0];
				try {
					OnSSLConnectionRequest(this, e);
				} catch (System.Exception ex) {
					MailException ipwexc = new MailException(ex, -1, "An unhandled error occurred in the SSLConnectionRequest event handler: " + ex.Message);
					ReportEventError(ipwexc);
					this.obj.ReportError(ipwexc);
				}
				certStoreType[0] = e._CertStoreType;
				certStore[0] = e._CertStore;
				certPassword[0] = e._CertPassword;
				certSubject[0] = e._CertSubject;
			}
		}


		[DescriptionAttribute("Shows the progress of the secure connection.")]
		public event OnSSLStatusHandler OnSSLStatus;

		///<exclude/>
		[EditorBrowsableAttribute(EditorBrowsableState.Never)]
		public void FireSSLStatus(string connectionId, string message) {
			if (this.OnSSLStatus != null) {
				IpdaemonSSLStatusEventArgs e = new IpdaemonSSLStatusEventArgs();
				e.Charset = this.obj.GetCharset();
				e._ConnectionId = connectionId;
				e._Message = message;
				try {
					OnSSLStatus(this, e);
				} catch (System.Exception ex) {
					MailException ipwexc = new MailException(ex, -1, "An unhandled error occurred in the SSLStatus event handler: " + ex.Message);
					ReportEventError(ipwexc);
					this.obj.ReportError(ipwexc);
				}
			}
		}


		/// <summary>
		/// Raises OnError directly with the wrapped exception's code (-1 when it comes from the
		/// Fire methods) and its description. This method has no handler of its own, so an OnError
		/// exception thrown here propagates to the calling Fire method.
		/// </summary>
		private void ReportEventError(MailException ex) {
			if (OnError != null) {
				IpdaemonErrorEventArgs e = new IpdaemonErrorEventArgs();
				e._ErrorCode = ex.ErrorCode();
				e._Description = ex.GetDescription();
				OnError(this, e);
			}
		}

		/// <summary>
		/// Completion events for the *Async methods. They fire on the pool thread that ran the
		/// operation, after the busy marker has been cleared.
		/// </summary>
		public event OnDisconnectCompletedHandler DisconnectCompleted;
		public event OnSendCompletedHandler SendCompleted;
		public event OnSendFileCompletedHandler SendFileCompleted;
		public event OnSendLineCompletedHandler SendLineCompleted;
		public event OnShutdownCompletedHandler ShutdownCompleted;
		public event OnStartSSLCompletedHandler StartSSLCompleted;
		#endregion

		/// <summary>
		/// The engine behind every property and method. It is created once in the constructor and
		/// released in MyDispose.
		/// </summary>
		private TcpServer obj;
		private object syncObj;

		/// <summary>The internal lock.</summary>
		[Description("Gets or sets an object that can be used to synchronize access to this component.")]
		public object SyncRoot {
			// Goes to the engine rather than to syncObj. After a set, this getter returns the new
			// object while syncObj still holds the original one.
			get { return this.obj.GetSyncRoot(); }
			set { this.obj.SetSyncRoot(value); }
		}



		#region Properties
		/// <summary>
		/// Each property from here on forwards to one engine accessor. The only added behavior is
		/// turning a MailException into the component's exception type, so callers see a single
		/// exception type.
		/// </summary>
		[CategoryAttribute("IPDaemon")]
		[DescriptionAttribute("The maximum number of pending connections maintained by the TCP/IP subsystem.")]
		[DefaultValue(5)]
		public int ConnectionBacklog {
			get {
				try {
					return this.obj.GetBacklog();
				}
				catch(MailException ex) {
					throw new IPWorksIpdaemonException(ex);
				}
			}
			set {
				try {
					this.obj.SetBacklog(value);
				}
				catch(MailException ex) {
					throw new IPWorksIpdaemonException(ex);
				}
			}
		}

		[CategoryAttribute("IPDaemon")]
		[DescriptionAttribute("A collection of currently connected clients.")]
		public ConnectionMap Connections {
			get {
				try {
					// Each read wraps the engine's current collection in a fresh ConnectionMap.
					return new ConnectionMap(obj.GetConnections());
				}
				catch(MailException ex) {
					throw new IPWorksIpdaemonException(ex);
				}
			}
		}

		/// <summary>
		/// DefaultEOLB and DefaultEOL are two views of one engine value, kept through
		/// GetCertificate and SetCertificate. The byte form reads it raw; the string form decodes
		/// it with the engine charset.
		/// </summary>
		[CategoryAttribute("IPDaemon")]
		[DescriptionAttribute("A default EOL value to be used by incoming connections.")]
		public byte[] DefaultEOLB {
			get {
				try {
					return this.obj.GetCertificate();
				}
				catch(MailException ex) {
					throw new IPWorksIpdaemonException(ex);
				}
			}
			set {
				try {
					// The incoming array is cloned, so later edits to the caller's array do not
					// change the stored EOL. Null is passed through as null.
					this.obj.SetCertificate(value != null ? (byte[])value.Clone() : null);
				}
				catch(MailException ex) {
					throw new IPWorksIpdaemonException(ex);
				}
			}
		}

		[CategoryAttribute("IPDaemon")]
		[DescriptionAttribute("A default EOL value to be used by incoming connections.")]
		[DefaultValue("")]
		public string DefaultEOL {
			get {
				try {
					// Decoded on every read with the current engine charset, so changing the
					// charset changes the string returned for the same stored bytes. Under UTF-8,
					// for example, setting "\r\n" stores the two bytes 13 and 10.
					return TextCodec.GetString(this.obj.GetCertificate(), 
					this.obj.GetCharset());
				}
				catch(MailException ex) {
					throw new IPWorksIpdaemonException(ex);
				}
			}
			set {
				try {
					this.obj.SetCertificate(TextCodec.GetBytes(value, 
					this.obj.GetCharset()));
				}
				catch(MailException ex) {
					throw new IPWorksIpdaemonException(ex);
				}
			}
		}

		/// <summary>
		/// The window given by offset and length is cut out by CodecUtilities.SliceBytes and stored
		/// as the EOL bytes, through the same SetCertificate call as the other two forms.
		/// </summary>
		public void SetDefaultEOL(byte[] value, int offset, int length) {
			try {
				this.obj.SetCertificate((Asn1Codec.CodecUtilities.SliceBytes(value,offset,length)));
			}
			catch(MailException ex) {
				throw new IPWorksIpdaemonException(ex);
			}
		}

		[CategoryAttribute("IPDaemon")]
		[DescriptionAttribute("The default idle timeout for inactive clients.")]
		[DefaultValue(0)]
		public int DefaultIdleTimeout {
			// Kept in the engine's idle-timeout accessor, which the constructor seeds with 0.
			get {
				try {
					return this.obj.GetDefaultIdleTimeout();
				}
				catch(MailException ex) {
					throw new IPWorksIpdaemonException(ex);
				}
			}
			set {
				try {
					this.obj.SetDefaultIdleTimeout(value);
				}
				catch(MailException ex) {
					throw new IPWorksIpdaemonException(ex);
				}
			}
		}

		[CategoryAttribute("IPDaemon")]
		[DescriptionAttribute("The default maximum line length value for inbound connections.")]
		[DefaultValue(2048)]
		public int DefaultMaxLineLength {
			// Backed by the engine's MaxLineLength2 value, which the constructor seeds with 2048.
			get {
				try {
					return this.obj.GetMaxLineLength2();
				}
				catch(MailException ex) {
					throw new IPWorksIpdaemonException(ex);
				}
			}
			set {
				try {
					this.obj.SetMaxLineLength2(value);
				}
				catch(MailException ex) {
					throw new IPWorksIpdaemonException(ex);
				}
			}
		}

		[CategoryAttribute("IPDaemon")]
		[DescriptionAttribute("Tells the component whether or not to treat new connections as line-oriented.")]
		[DefaultValue(false)]
		public bool DefaultSingleLineMode {
			// Stored through the engine's GetLogEnabled and SetLogEnabled. The constructor's
			// SetLogEnabled(false) gives this property its false default.
			get {
				try {
					return this.obj.GetLogEnabled();
				}
				catch(MailException ex) {
					throw new IPWorksIpdaemonException(ex);
				}
			}
			set {
				try {
					this.obj.SetLogEnabled(value);
				}
				catch(MailException ex) {
					throw new IPWorksIpdaemonException(ex);
				}
			}
		}

		[CategoryAttribute("IPDaemon")]
		[DescriptionAttribute("An initial timeout value to be used by incoming connections.")]
		[DefaultValue(0)]
		public int DefaultTimeout {
			// Held by the engine's NoDelayValue accessors. The constructor's SetNoDelayValue(0)
			// supplies the 0 default.
			get {
				try {
					return this.obj.GetNoDelayValue();
				}
				catch(MailException ex) {
					throw new IPWorksIpdaemonException(ex);
				}
			}
			set {
				try {
					this.obj.SetNoDelayValue(value);
				}
				catch(MailException ex) {
					throw new IPWorksIpdaemonException(ex);
				}
			}
		}

		[CategoryAttribute("IPDaemon")]
		[DescriptionAttribute("When True, KEEPALIVE packets are enabled (for long connections).")]
		[DefaultValue(false)]
		public bool KeepAlive {
			get {
				try {
					return this.obj.GetTcpKeepAlive();
				}
				catch(MailException ex) {
					throw new IPWorksIpdaemonException(ex);
				}
			}
			set {
				try {
					this.obj.SetTcpKeepAlive(value);
				}
				catch(MailException ex) {
					throw new IPWorksIpdaemonException(ex);
				}
			}
		}

		[CategoryAttribute("IPDaemon")]
		[DescriptionAttribute("When set to True, connections are terminated gracefully.")]
		[DefaultValue(true)]
		public bool Linger {
			// The only boolean the constructor seeds as true, which matches its
			// DefaultValue(true).
			get {
				try {
					return this.obj.GetLinger();
				}
				catch(MailException ex) {
					throw new IPWorksIpdaemonException(ex);
				}
			}
			set {
				try {
					this.obj.SetLinger(value);
				}
				catch(MailException ex) {
					throw new IPWorksIpdaemonException(ex);
				}
			}
		}

		[CategoryAttribute("IPDaemon")]
		[DescriptionAttribute("If True, the component accepts incoming connections on LocalPort.")]
		[DefaultValue(false)]
		public bool Listening {
			get {
				try {
					return this.obj.IsListening();
				}
				catch(MailException ex) {
					throw new IPWorksIpdaemonException(ex);
				}
			}
			set {
				try {
					this.obj.SetListening(value);
				}
				catch(MailException ex) {
					throw new IPWorksIpdaemonException(ex);
				}
			}
		}

		[CategoryAttribute("IPDaemon")]
		[DescriptionAttribute("The name of the local host or user-assigned IP interface through which connections are initiated or accepted.")]
		[DefaultValue("")]
		public string LocalHost {
			get {
				try {
					return this.obj.GetLocalHost();
				}
				catch(MailException ex) {
					throw new IPWorksIpdaemonException(ex);
				}
			}
			set {
				try {
					this.obj.SetLocalHost(value);
				}
				catch(MailException ex) {
					throw new IPWorksIpdaemonException(ex);
				}
			}
		}

		[CategoryAttribute("IPDaemon")]
		[DescriptionAttribute("The TCP port in the local host where the component listens.")]
		[DefaultValue(0)]
		public int LocalPort {
			get {
				try {
					return this.obj.GetLocalPort();
				}
				catch(MailException ex) {
					throw new IPWorksIpdaemonException(ex);
				}
			}
			set {
				try {
					this.obj.SetLocalPort(value);
				}
				catch(MailException ex) {
					throw new IPWorksIpdaemonException(ex);
				}
			}
		}

		[CategoryAttribute("IPDaemon")]
		[DescriptionAttribute("If true, the server asks the client(s) for a certificate.")]
		[DefaultValue(false)]
		public bool SSLAuthenticateClients {
			get {
				try {
					// Kept in the engine's IsEnabled and SetEnabled flag, which the constructor
					// seeds as false.
					return this.obj.IsEnabled();
				}
				catch(MailException ex) {
					throw new IPWorksIpdaemonException(ex);
				}
			}
			set {
				try {
					this.obj.SetEnabled(value);
				}
				catch(MailException ex) {
					throw new IPWorksIpdaemonException(ex);
				}
			}
		}

		[CategoryAttribute("IPDaemon")]
		[DescriptionAttribute("The certificate to be used during SSL negotiation.")]
		public Certificate SSLCert {
			get {
				try {
					// The engine holds a Certificate2, and each read wraps it in a new
					// Certificate. Null stays null in both directions.
					Certificate2 cert = this.obj.GetState();
					if (cert != null)
						return new Certificate(cert);
					else
						return null;
				}
				catch(MailException ex) {
					throw new IPWorksIpdaemonException(ex);
				}
			}
			set {
				try {
					// Unwrap() hands the engine the inner Certificate2 of the given certificate.
					this.obj.SetState(value != null ? value.Unwrap() : null);
				}
				catch(MailException ex) {
					throw new IPWorksIpdaemonException(ex);
				}
			}
		}

		/// <summary>
		/// The component model calls ShouldSerialize&lt;Property&gt; to decide whether a designer
		/// persists a property. SSLCert has no DefaultValue, so this keeps a null certificate out
		/// of generated code.
		/// </summary>
		[EditorBrowsableAttribute(EditorBrowsableState.Never)]
		private bool ShouldSerializeSSLCert() {
			return (this.SSLCert != null);
		}

		[CategoryAttribute("IPDaemon")]
		[DescriptionAttribute("Whether TLS/SSL is enabled.")]
		[DefaultValue(false)]
		public bool SSLEnabled {
			get {
				try {
					return this.obj.IsSslEnabled();
				}
				catch(MailException ex) {
					throw new IPWorksIpdaemonException(ex);
				}
			}
			set {
				try {
					this.obj.SetSslEnabled(value);
				}
				catch(MailException ex) {
					throw new IPWorksIpdaemonException(ex);
				}
			}
		}

		[CategoryAttribute("IPDaemon")]
		[DescriptionAttribute("Determines how the component starts the SSL negotiation.")]
		[DefaultValue(IpdaemonSSLStartModes.sslNone)]
		public IpdaemonSSLStartModes SSLStartMode {
			get {
				try {
					// The enum is cast to and from the engine's int mode with no range check. An
					// int that matches no member still comes back as an IpdaemonSSLStartModes
					// value.
					return (IpdaemonSSLStartModes)this.obj.GetSslMode();
				}
				catch(MailException ex) {
					throw new IPWorksIpdaemonException(ex);
				}
			}
			set {
				try {
					this.obj.SetSslMode((int)value);
				}
				catch(MailException ex) {
					throw new IPWorksIpdaemonException(ex);
				}
			}
		}
		#endregion

		#region Methods
		public string Config(string configurationString) {
			// The NodeID, BuildInfo, MajorVersion and LicenseInfo keys are exact, case-sensitive
			// matches answered here, without the license check or the engine. Any other string
			// goes through the check and then to the engine's Config.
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
				return Asn1Codec.LicenseManager.GetLicenseInfo(12, typeof(Ipdaemon),  this.rtk, "");
			}

			// This check-once block opens every public method below. It is what runs the license
			// check for instances built without a key.
			if(!this.rtk_pass) {
				DoLicenseCheck();
				this.rtk_pass = true;
			}
			try {
				return this.obj.Config(configurationString);
			} catch (MailException control_0_ouch) {
				throw new IPWorksIpdaemonException(control_0_ouch);
			}
		}

		public void Disconnect(string connectionId) {
			if(!this.rtk_pass) {
				DoLicenseCheck();
				this.rtk_pass = true;
			}
			try {
				// Closes the given connection through the engine's CloseConnection.
				this.obj.CloseConnection(connectionId);
			} catch (MailException control_1_ouch) {
				throw new IPWorksIpdaemonException(control_1_ouch);
			}
		}

		public System.Threading.Tasks.Task DisconnectAsync(string connectionId) {
			if(!this.rtk_pass) {
				DoLicenseCheck();
				this.rtk_pass = true;
			}
			// The busy marker is tested and set on the caller's thread before the task starts. So
			// a second *Async call made right after this one throws InvalidOperationException
			// naming DisconnectAsync. The synchronous methods never test the marker.
			if (this.asyncMethodName.Length > 0)
				throw new System.InvalidOperationException("The previous call to '" + this.asyncMethodName + "' has not yet completed.");
			this.asyncMethodName = "DisconnectAsync";
			// Engine errors are caught inside the task and reported through the
			// DisconnectCompleted args' ErrorCode and Description. The returned Task therefore
			// completes normally even when CloseConnection fails, so callers must check the event
			// args.
			return System.Threading.Tasks.Task.Run(() => {
				MailException control_ouch = null;
				try {
					this.obj.CloseConnection(connectionId);
				} catch (MailException control_2_ex) {
					control_ouch = control_2_ex;
				} finally {
					// Cleared before the event fires, so a DisconnectCompleted handler may start
					// another async call.
					this.asyncMethodName = "";
					if (this.DisconnectCompleted != null) {
						IpdaemonAsyncCompletedEventArgs e = new IpdaemonAsyncCompletedEventArgs();
						if (control_ouch != null) {
							e._ErrorCode = control_ouch.ErrorCode();
							e._Description = control_ouch.GetDescription();
						}
						this.DisconnectCompleted(this, e);
					}
				}
			});
		}

		public void DoEvents() {
			if(!this.rtk_pass) {
				DoLicenseCheck();
				this.rtk_pass = true;
			}
			try {
				// Forwards to the engine's WaitBriefly.
				this.obj.WaitBriefly();
			} catch (MailException control_3_ouch) {
				throw new IPWorksIpdaemonException(control_3_ouch);
			}
		}

		public void Interrupt(string connectionId) {
			if(!this.rtk_pass) {
				DoLicenseCheck();
				this.rtk_pass = true;
			}
			try {
				// Forwards to the engine's FlushConnection for the given connection id.
				this.obj.FlushConnection(connectionId);
			} catch (MailException control_4_ouch) {
				throw new IPWorksIpdaemonException(control_4_ouch);
			}
		}

		public void Reset() {
			if(!this.rtk_pass) {
				DoLicenseCheck();
				this.rtk_pass = true;
			}
			try {
				// Forwards to the engine's Reset.
				this.obj.Reset();
			} catch (MailException control_5_ouch) {
				throw new IPWorksIpdaemonException(control_5_ouch);
			}
		}

		public void Send(string connectionId, byte[] text) {
			if(!this.rtk_pass) {
				DoLicenseCheck();
				this.rtk_pass = true;
			}
			try {
				// Sends the raw bytes through SendBytes with no charset conversion at this level.
				this.obj.SendBytes(connectionId, text);
			} catch (MailException control_6_ouch) {
				throw new IPWorksIpdaemonException(control_6_ouch);
			}
		}

		public System.Threading.Tasks.Task SendAsync(string connectionId, byte[] text) {
			if(!this.rtk_pass) {
				DoLicenseCheck();
				this.rtk_pass = true;
			}
			// Uses the same single-slot guard and completion reporting as DisconnectAsync. The
			// lambda captures the array itself, so changing its contents before the task runs
			// changes what is sent.
			if (this.asyncMethodName.Length > 0)
				throw new System.InvalidOperationException("The previous call to '" + this.asyncMethodName + "' has not yet completed.");
			this.asyncMethodName = "SendAsync";
			return System.Threading.Tasks.Task.Run(() => {
				MailException control_ouch = null;
				try {
					this.obj.SendBytes(connectionId, text);
				} catch (MailException control_7_ex) {
					control_ouch = control_7_ex;
				} finally {
					this.asyncMethodName = "";
					if (this.SendCompleted != null) {
						IpdaemonAsyncCompletedEventArgs e = new IpdaemonAsyncCompletedEventArgs();
						if (control_ouch != null) {
							e._ErrorCode = control_ouch.ErrorCode();
							e._Description = control_ouch.GetDescription();
						}
						this.SendCompleted(this, e);
					}
				}
			});
		}

		public void SendFile(string connectionId, string fileName) {
			if(!this.rtk_pass) {
				DoLicenseCheck();
				this.rtk_pass = true;
			}
			try {
				// The file name goes to the engine's SendText.
				this.obj.SendText(connectionId, fileName);
			} catch (MailException control_8_ouch) {
				throw new IPWorksIpdaemonException(control_8_ouch);
			}
		}

		public System.Threading.Tasks.Task SendFileAsync(string connectionId, string fileName) {
			if(!this.rtk_pass) {
				DoLicenseCheck();
				this.rtk_pass = true;
			}
			if (this.asyncMethodName.Length > 0)
				throw new System.InvalidOperationException("The previous call to '" + this.asyncMethodName + "' has not yet completed.");
			this.asyncMethodName = "SendFileAsync";
			return System.Threading.Tasks.Task.Run(() => {
				MailException control_ouch = null;
				try {
					this.obj.SendText(connectionId, fileName);
				} catch (MailException control_9_ex) {
					control_ouch = control_9_ex;
				} finally {
					this.asyncMethodName = "";
					if (this.SendFileCompleted != null) {
						IpdaemonAsyncCompletedEventArgs e = new IpdaemonAsyncCompletedEventArgs();
						if (control_ouch != null) {
							e._ErrorCode = control_ouch.ErrorCode();
							e._Description = control_ouch.GetDescription();
						}
						this.SendFileCompleted(this, e);
					}
				}
			});
		}

		public void SendLine(string connectionId, string text) {
			if(!this.rtk_pass) {
				DoLicenseCheck();
				this.rtk_pass = true;
			}
			try {
				// Forwards the string to the engine's SendLine for the given connection.
				this.obj.SendLine(connectionId, text);
			} catch (MailException control_10_ouch) {
				throw new IPWorksIpdaemonException(control_10_ouch);
			}
		}

		public System.Threading.Tasks.Task SendLineAsync(string connectionId, string text) {
			if(!this.rtk_pass) {
				DoLicenseCheck();
				this.rtk_pass = true;
			}
			if (this.asyncMethodName.Length > 0)
				throw new System.InvalidOperationException("The previous call to '" + this.asyncMethodName + "' has not yet completed.");
			this.asyncMethodName = "SendLineAsync";
			return System.Threading.Tasks.Task.Run(() => {
				MailException control_ouch = null;
				try {
					this.obj.SendLine(connectionId, text);
				} catch (MailException control_11_ex) {
					control_ouch = control_11_ex;
				} finally {
					this.asyncMethodName = "";
					if (this.SendLineCompleted != null) {
						IpdaemonAsyncCompletedEventArgs e = new IpdaemonAsyncCompletedEventArgs();
						if (control_ouch != null) {
							e._ErrorCode = control_ouch.ErrorCode();
							e._Description = control_ouch.GetDescription();
						}
						this.SendLineCompleted(this, e);
					}
				}
			});
		}

		public void Shutdown() {
			if(!this.rtk_pass) {
				DoLicenseCheck();
				this.rtk_pass = true;
			}
			try {
				// Forwards to the engine's Stop.
				this.obj.Stop();
			} catch (MailException control_12_ouch) {
				throw new IPWorksIpdaemonException(control_12_ouch);
			}
		}

		public System.Threading.Tasks.Task ShutdownAsync() {
			if(!this.rtk_pass) {
				DoLicenseCheck();
				this.rtk_pass = true;
			}
			// ShutdownAsync takes no connection id but shares the same busy marker. It cannot
			// start while, for example, a SendAsync to one client is still pending.
			if (this.asyncMethodName.Length > 0)
				throw new System.InvalidOperationException("The previous call to '" + this.asyncMethodName + "' has not yet completed.");
			this.asyncMethodName = "ShutdownAsync";
			return System.Threading.Tasks.Task.Run(() => {
				MailException control_ouch = null;
				try {
					this.obj.Stop();
				} catch (MailException control_13_ex) {
					control_ouch = control_13_ex;
				} finally {
					this.asyncMethodName = "";
					if (this.ShutdownCompleted != null) {
						IpdaemonAsyncCompletedEventArgs e = new IpdaemonAsyncCompletedEventArgs();
						if (control_ouch != null) {
							e._ErrorCode = control_ouch.ErrorCode();
							e._Description = control_ouch.GetDescription();
						}
						this.ShutdownCompleted(this, e);
					}
				}
			});
		}

		public void StartSSL(string connectionId) {
			if(!this.rtk_pass) {
				DoLicenseCheck();
				this.rtk_pass = true;
			}
			try {
				// Forwards to the engine's ResetConnection for the given connection id.
				this.obj.ResetConnection(connectionId);
			} catch (MailException control_14_ouch) {
				throw new IPWorksIpdaemonException(control_14_ouch);
			}
		}

		public System.Threading.Tasks.Task StartSSLAsync(string connectionId) {
			if(!this.rtk_pass) {
				DoLicenseCheck();
				this.rtk_pass = true;
			}
			if (this.asyncMethodName.Length > 0)
				throw new System.InvalidOperationException("The previous call to '" + this.asyncMethodName + "' has not yet completed.");
			this.asyncMethodName = "StartSSLAsync";
			return System.Threading.Tasks.Task.Run(() => {
				MailException control_ouch = null;
				try {
					this.obj.ResetConnection(connectionId);
				} catch (MailException control_15_ex) {
					control_ouch = control_15_ex;
				} finally {
					// Cleared before StartSSLCompleted fires, so its handler can chain the next
					// async call.
					this.asyncMethodName = "";
					if (this.StartSSLCompleted != null) {
						IpdaemonAsyncCompletedEventArgs e = new IpdaemonAsyncCompletedEventArgs();
						if (control_ouch != null) {
							e._ErrorCode = control_ouch.ErrorCode();
							e._Description = control_ouch.GetDescription();
						}
						this.StartSSLCompleted(this, e);
					}
				}
			});
		}

		#endregion
		#region UIData
		static bool IsAndroid;
		static Assembly UIAssembly;
		#endregion
		private object uiContext;
	}
}
