using System;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;
using System.Reflection;
using Asn1Codec;

namespace nsoftware.IPWorks {
	/// <summary>
	/// The exception that is thrown when errors occur in the <see cref="Whois"/> class.
	/// </summary>
	public class IPWorksWhoisException : IPWorksException {
		public IPWorksWhoisException() : base() { }
		public IPWorksWhoisException(String msg) : base(msg) { }
		public IPWorksWhoisException(String msg, Exception e) : base(msg, e) { }
		internal IPWorksWhoisException (MailException e) : base(e) { }
	}

   /// <summary>
   ///  The Whois component provides WHOIS client functionality through the WHOIS protocol,
   /// specified in RFC 3912.
   /// </summary>
   public class Whois : System.ComponentModel.Component, IConnectionEvents {
      /// <summary>
      /// Wrapped client that does the work; every public member forwards to it and turns its
      /// MailException into IPWorksWhoisException.
      /// </summary>
      private WhoisClient obj;
      /// <summary>
      /// Lock object handed to the client at construction; SyncRoot can replace it later.
      /// </summary>
      private object syncObj;
      private string rtk;
      private bool rtk_pass = false;

      private object uiContext = null;

      static bool IsAndroid;
      static System.Reflection.Assembly UIAssembly;

      /// <summary>
      /// Creates a new instance of Whois.
      /// </summary>
      public Whois() : this("") { }
      /// <summary>
      /// Stores the caller's context after the parameterless chain has built the client, so the
      /// context never reaches the constructor body.
      /// </summary>
      public Whois(System.Object context) : this("") { uiContext = context; }

      /// <summary>
      /// Name of the Task-based call in flight; an empty string means none is running, and
      /// QueryAsync uses it to refuse overlapping calls.
      /// </summary>
      private string asyncMethodName = "";

      /// <summary>
      /// Seeds the defaults the designer attributes advertise: default server, an empty query
      /// server and a 60 second timeout.
      /// </summary>
      public Whois(string rtk) {
         try {
            syncObj = new Object();
            // The client gets this instance so it can raise the Fire* events back through it.
            obj = new WhoisClient(this, syncObj);
            obj.SetDefaultServer("whois.internic.net");
            // Server starts empty even though DefaultServer is set, so the two settings stay
            // separate.
            obj.SetServer("");
            obj.SetTimeoutCount(60);
         }
         catch (MailException) {}

         // A null or empty key skips the check here, and the first action method does it instead.
         if (rtk != null && rtk.Length > 0) {
            this.rtk = rtk;
            DoLicenseCheck();
            rtk_pass = true;
         }
      }

      static Whois() {
      }

      /// <summary>
      /// Only releases the client; Dispose(bool) calls it whatever the disposing flag is.
      /// </summary>
      private void MyDispose() {
         obj.Dispose();
      }

      /// <summary>
      /// The finally block makes the base component dispose even when the client's Dispose throws.
      /// </summary>
      protected override void Dispose (bool disposing)  {
         try {
            MyDispose();
         }
         finally {
            base.Dispose(disposing);
         }
      }

      private void DoLicenseCheck() {
         try {
            LicenseManager.Validate(53, typeof ( Whois ), rtk);
         }
         catch (LicenseException ce) {
            string t = "IPWorks 2020 (Whois)";
            string msg = ce.Message;
            ShowTrialDialog(msg, t);         
            this.rtk_pass = true;
         }
      }

      private void ShowTrialDialog(string error, string title) {
      }

      /// <summary>
      /// Runtime license key (derived automatically from the development license).
      /// </summary>
      [DefaultValue("")]
      [Category("Whois")]
      [Description("Runtime license key (derived automatically from the development license).")]
      public string RuntimeLicense {
         // A key already held is returned as is; otherwise one is fetched once and cached in rtk.
         get {
            if (rtk != null && rtk.Length > 0) return rtk;
            try {
               int loc = 0;
               // Any failure is ignored, and the getter then falls back to an empty string rather
               // than null.
               rtk = LicenseManager.GetRuntimeKey(53, typeof ( Whois), ref loc);
            }
            catch (Exception) { }

            if (rtk != null) return rtk;
            return "";
         }
         set {
            // Null or empty values are ignored, so they cannot clear the key.
            if (value != null && value.Length > 0) rtk = value;

            // "-" is the only value that clears the cached key, so the next read fetches it again.
            if (value == "-") rtk = null;
         }
      }

      /// <summary>
      /// Information about the component. Click to visit the product web page.
      /// </summary>
      [DefaultValue("IPWorks 2020 - www.vendor.example")]
      [Description("Information about the component. Click to visit the product web page.")]
      public string About {
         get {
             return "IPWorks 2020 [Build 8131]";
         }
         // Assignments are ignored so the designer can serialize the property without changing it.
         set { }
      }
      /// <summary>
      /// Fired immediately after a connection completes (or fails).
      /// </summary>
      [Description("Fired immediately after a connection completes (or fails).")]
      public event OnConnectedHandler OnConnected;
      public delegate void OnConnectedHandler(object sender, WhoisConnectedEventArgs e);
      /// <summary>
      /// Fires immediately after a connection completes (or fails).
      /// </summary>
      /// <param name="statusCode">The status code of the connection event.</param>
      /// <param name="description">Text description of the status code.</param>
      [EditorBrowsable(EditorBrowsableState.Never)]
      public void FireConnected(int statusCode, string description) {
         // No event args are built when nobody is subscribed.
         if (OnConnected != null) {
            WhoisConnectedEventArgs e = new WhoisConnectedEventArgs();
                  e.Charset = obj.GetCharset();
            e._StatusCode = statusCode;
            e._Description = description;
            try {
               OnConnected(this, e);
            }
            catch (Exception ex) {
                  // A handler exception never propagates to the caller; it becomes a MailException
                  // with code -1.
                  MailException _ce = new MailException(ex, -1, "An unhandled error occurred in the Connected event handler: " + ex.Message);
                  // The handler failure is raised as an Error event first and then passed to the
                  // client.
                  ReportEventError(_ce);

                  // Goes to the client after the Error event has fired.
                  obj.ReportError(_ce);
            }
         }
      }

      /// <summary>
      /// Fired to indicate changes in connection state.
      /// </summary>
      [Description("Fired to indicate changes in connection state.")]
      public event OnConnectionStatusHandler OnConnectionStatus;
      public delegate void OnConnectionStatusHandler(object sender, WhoisConnectionStatusEventArgs e);
      /// <summary>
      /// Fires to indicate changes in connection state.
      /// </summary>
      /// <param name="connectionEvent">The type of connection event that occurred.  Possible values are "BeforeHandshake", "SSLConnect", "AfterHandshake".</param>
      /// <param name="statusCode">The status code of the connection event.</param>
      /// <param name="description">Text description of the status code.</param>
      [EditorBrowsable(EditorBrowsableState.Never)]
      public void FireConnectionStatus(string connectionEvent, int statusCode, string description) {
         // Same pattern as FireConnected: args are built only when there is a subscriber, and
         // handler exceptions are rerouted.
         if (OnConnectionStatus != null) {
            WhoisConnectionStatusEventArgs e = new WhoisConnectionStatusEventArgs();
                  e.Charset = obj.GetCharset();
            e._ConnectionEvent = connectionEvent;
            e._StatusCode = statusCode;
            e._Description = description;
            try {
               OnConnectionStatus(this, e);
            }
            catch (Exception ex) {
                  // Code -1 marks a failure inside a handler rather than a protocol or socket
                  // error.
                  MailException _ce = new MailException(ex, -1, "An unhandled error occurred in the ConnectionStatus event handler: " + ex.Message);
                  ReportEventError(_ce);

                  obj.ReportError(_ce);
            }
         }
      }

      /// <summary>
      /// Fired when a connection is closed.
      /// </summary>
      [Description("Fired when a connection is closed.")]
      public event OnDisconnectedHandler OnDisconnected;
      public delegate void OnDisconnectedHandler(object sender, WhoisDisconnectedEventArgs e);
      /// <summary>
      /// Fires when a connection is closed.
      /// </summary>
      /// <param name="statusCode">The status code of the connection event.</param>
      /// <param name="description">Text description of the status code.</param>
      [EditorBrowsable(EditorBrowsableState.Never)]
      public void FireDisconnected(int statusCode, string description) {
         // Same guard and exception rerouting as the other Fire* methods.
         if (OnDisconnected != null) {
            WhoisDisconnectedEventArgs e = new WhoisDisconnectedEventArgs();
                  e.Charset = obj.GetCharset();
            e._StatusCode = statusCode;
            e._Description = description;
            try {
               OnDisconnected(this, e);
            }
            catch (Exception ex) {
                  MailException _ce = new MailException(ex, -1, "An unhandled error occurred in the Disconnected event handler: " + ex.Message);
                  ReportEventError(_ce);

                  obj.ReportError(_ce);
            }
         }
      }

      /// <summary>
      /// Information about errors during data delivery.
      /// </summary>
      [Description("Information about errors during data delivery.")]
      public event OnErrorHandler OnError;
      public delegate void OnErrorHandler(object sender, WhoisErrorEventArgs e);
      /// <summary>
      /// Fired when information is available about errors during data delivery.
      /// </summary>
      /// <param name="errorCode">The error code.  A positive value indicates a WHOIS protocol error code, otherwise it will indicate a socket error code.  See socket error codes on the Error Codes page for more information.  Set <code>ErrorCode</code> to 0 to ignore it.</param>
      /// <param name="description">Text description corresponding to the error code.</param>
      [EditorBrowsable(EditorBrowsableState.Never)]
      public void FireError(int errorCode, string description) {
         if (OnError != null) {
            WhoisErrorEventArgs e = new WhoisErrorEventArgs();
                  e.Charset = obj.GetCharset();
            e._ErrorCode = errorCode;
            e._Description = description;
            try {
               OnError(this, e);
            }
            catch (Exception ex) {
                  // Unlike the other events this one does not call ReportEventError, which would
                  // raise OnError again inside its own failure.
                  MailException _ce = new MailException(ex, -1, "An unhandled error occurred in the Error event handler: " + ex.Message);
                  // The client is still told about the failure, so handler errors are not silently
                  // lost.
                  obj.ReportError(_ce);
            }
         }
      }

      /// <summary>
      /// Reports a handler failure through OnError. Charset is left unset here, and an exception
      /// thrown by this OnError call is not caught.
      /// </summary>
      private void ReportEventError (MailException ce) {
         if (OnError != null)  {
            WhoisErrorEventArgs e = new WhoisErrorEventArgs();
            e._ErrorCode = ce.ErrorCode();
            e._Description = ce.GetDescription();
            this.OnError(this, e);
         }
      }
      /// <summary>
      /// Raised only by QueryAsync, on the worker thread, whether the lookup succeeded or failed.
      /// </summary>
      public event OnQueryCompletedHandler QueryCompleted;
      public delegate void OnQueryCompletedHandler(object sender, WhoisAsyncCompletedEventArgs e);

      /// <summary>
      /// Gets or sets an object that can be used to synchronize access to this component.
      /// </summary>
      [Description("Gets or sets an object that can be used to synchronize access to this component.")]
      public object SyncRoot
      {
         // Reads and writes go straight to the client, which may hold an object other than the one
         // created in the constructor.
         get { return obj.GetSyncRoot(); }
         set { obj.SetSyncRoot(value); }
      }

      /// <summary>
      /// The default server from which to retrieve registrar information.
      /// </summary>
   /// <remarks>
   /// This property holds the default server from which the Whois class will retrieve registrar   /// information.  Whois will always begin looking for DNS information from this server.
   /// </remarks>
      [DefaultValue("whois.internic.net")]
      [Category("Whois")]
      [Description("The default server from which to retrieve registrar information.")]
      public string DefaultServer {
         get {
            try {
               return obj.GetDefaultServer();
            }
            catch(MailException e) {
               throw new IPWorksWhoisException(e);
            }
         }
         // Validation of the value is left to the client; its errors come back as
         // IPWorksWhoisException.
         set {
            try {
               obj.SetDefaultServer(value);
            }
            catch(MailException e) {
               throw new IPWorksWhoisException(e);
            }
         }
      }

      /// <summary>
      /// The information that is returned by the Server .
      /// </summary>
   /// <remarks>
   /// 
   /// This property is used to store and iterate through the set of information that is returned by the Server . 
   /// When a domain name is queried, Server  will query one or more Whois servers (i.e., DefaultServer, 
   /// Server). 
   /// 
   /// Once a query has been successfully completed, DomainInfo may be parsed to find the subject lines of 
   /// interest.
   /// 
   /// </remarks>
      [DefaultValue("")]
      [Category("Whois")]
      [Description("The information that is returned by the Server .")]
      public string DomainInfo {
         // Read-only; it holds whatever the last lookup left in the client.
         get {
            try {
               return obj.GetResult();
            }
            catch(MailException e) {
               throw new IPWorksWhoisException(e);
            }
         }
      }

      /// <summary>
      /// A set of properties related to firewall access.
      /// </summary>
   /// <remarks>
   /// 
   /// If configured to do so, Whois can automatically traverse the SOCKS protocol when connecting to a host.  
   /// This is done by setting the appropriate properties of the Firewall , namely Firewall and 
   /// 
   /// Firewall to the SOCKS 4 or SOCKS 5 firewall being used.
   /// Additionally, authentication information can be set in the FirewallUser and FirewallPassword  
   /// configuration settings.  The authentication type can be set using FirewallType. 
   /// 
   /// You can also set the target port for the firewall using the FirewallPort property.  
   /// See Firewall  for more information.
   /// 
   /// </remarks>
      [Category("Whois")]
      [Description("A set of properties related to firewall access.")]
      public Firewall Firewall {
         get {
            try {
               // Each read wraps the client's settings in a new Firewall, so two reads are never
               // the same instance.
               FirewallSettings val = obj.GetFirewall();
               return (val == null) ? null : new Firewall(val);
            }
            catch(MailException e) {
               throw new IPWorksWhoisException(e);
            }
         }
         set {
            try {
               // Null is passed through to the client unchanged.
               obj.SetFirewall(value != null ? value.Unwrap() : null);
            }
            catch(MailException e) {
               throw new IPWorksWhoisException(e);
            }
         }
      }
      [EditorBrowsable(EditorBrowsableState.Never)]
      private bool ShouldSerializeFirewall() {
         // The designer persists Firewall only when the getter returns non-null; every read builds
         // a new wrapper.
         return this.Firewall == null ? false : true;
      }

      /// <summary>
      /// The current status of the component.
      /// </summary>
      [DefaultValue(true)]
      [Category("Whois")]
      [Description("The current status of the component.")]
      public Boolean Idle {
         get {
            try {
               // The designer default is true, meaning no operation is running.
               return obj.IsIdle();
            }
            catch(MailException e) {
               throw new IPWorksWhoisException(e);
            }
         }
      }

      /// <summary>
      /// The name of the local host or user-assigned IP interface through which connections are initiated or accepted.
      /// </summary>
   /// <remarks>
   /// This property can be used to specify the local host through which an IP connection will be   /// established.  This value is assigned to the component before a connection is initiated or prior to   /// accepting a connection.
   /// 
   /// <i>Warning</i>: if this value is not assigned prior to making a connection, or prior to accepting 
   /// a connection, the system will select the default IP interface, which may not be the desired interface.
   /// </remarks>
      [DefaultValue("")]
      [Category("Whois")]
      [Description("The name of the local host or user-assigned IP interface through which connections are initiated or accepted.")]
      public string LocalHost {
         get {
            try {
               return obj.GetLocalHost();
            }
            catch(MailException e) {
               throw new IPWorksWhoisException(e);
            }
         }
         set {
            try {
               obj.SetLocalHost(value);
            }
            catch(MailException e) {
               throw new IPWorksWhoisException(e);
            }
         }
      }

      /// <summary>
      /// The server to request domain information from.
      /// </summary>
   /// <remarks>
   /// 
   /// This property contains the IANA server to which the <code>Whois</code> class will connect to retrieve domain 
   /// information.
   /// 
   /// You must assign this property to perform a successful query.
   /// 
   /// See Query  and Connection Refused  for more information.
   /// 
   /// </remarks>
      [DefaultValue("")]
      [Category("Whois")]
      [Description("The server to request domain information from.")]
      public string Server {
         get {
            try {
               return obj.GetServer();
            }
            catch(MailException e) {
               throw new IPWorksWhoisException(e);
            }
         }
         set {
            try {
               obj.SetServer(value);
            }
            catch(MailException e) {
               throw new IPWorksWhoisException(e);
            }
         }
      }

      /// <summary>
      /// The server port for Whois (default 43).
      /// </summary>
      [DefaultValue(43)]
      [Category("Whois")]
      [Description("The server port for Whois (default 43).")]
      public int ServerPort {
         // The getter and setter call differently named client methods; both are used as they
         // stand.
         get {
            try {
               return obj.GetPort6();
            }
            catch(MailException e) {
               throw new IPWorksWhoisException(e);
            }
         }
         set {
            try {
               obj.SetPort5(value);
            }
            catch(MailException e) {
               throw new IPWorksWhoisException(e);
            }
         }
      }

      /// <summary>
      /// A timeout for the component.
      /// </summary>
   /// <remarks>
   /// This property is used to set a timeout for the component.  If the timeout expires and the operation   /// being executed has not completed, the component will throw an exception.
   /// 
   /// If <code>Timeout</code> is set to 0, the component will not time out.
   /// </remarks>
      [DefaultValue(60)]
      [Category("Whois")]
      [Description("A timeout for the component.")]
      public int Timeout {
         get {
            try {
               return obj.GetTimeoutCount();
            }
            catch(MailException e) {
               throw new IPWorksWhoisException(e);
            }
         }
         set {
            try {
               // The constructor seeds 60, and the remarks say 0 disables the timeout.
               obj.SetTimeoutCount(value);
            }
            catch(MailException e) {
               throw new IPWorksWhoisException(e);
            }
         }
      }


      /// <summary>
      ///  Sets or retrieves a configuration setting.
      /// </summary>
      /// <param name="configurationString" />
   /// <remarks>
   ///  Sets or retrieves a configuration setting .
   /// </remarks>
      public string Config(string configurationString) {
         // These four keys are answered locally, before the license check and without the client,
         // so they work even when the client was not created.
         if (configurationString == "NodeID") {
            return NodeIdentity.GetNodeId();
         }
         else if (configurationString == "BuildInfo") {
            return "20.0.8131";
         }
         else if (configurationString == "MajorVersion") {
            return "20";
         }
         else if (configurationString == "LicenseInfo") {
            return LicenseManager.GetLicenseInfo(53, typeof (Whois), this.rtk, "");
         }

         // The check runs once per instance; rtk_pass stays true afterwards.
         if (!rtk_pass) {
            DoLicenseCheck();
            rtk_pass = true;
         }

         try {
            // Any other key is handed to the client, and its errors are wrapped.
            return obj.Config(configurationString);
         }
         catch(MailException e) {
            throw new IPWorksWhoisException(e);
         }
      }

      /// <summary>
      ///  Processes events from the internal message queue.
      /// </summary>
   /// <remarks>
   ///  DoEvents processes events from the internal message queue. If there are no more events to be processed, DoEvents returns to the caller.
   /// </remarks>
      public void DoEvents() {
         if (!rtk_pass) {
            DoLicenseCheck();
            rtk_pass = true;
         }

         try {
            // Returns when the queue is empty, so it can be polled in a loop.
            obj.WaitBriefly();
         }
         catch(MailException e) {
            throw new IPWorksWhoisException(e);
         }
      }

      /// <summary>
      ///  Interrupt the current action.
      /// </summary>
   /// <remarks>
   ///  Interrupt will interrupt the execution of any of the action methods: Query , and Reset .
   /// </remarks>
      public void Interrupt() {
         if (!rtk_pass) {
            DoLicenseCheck();
            rtk_pass = true;
         }

         try {
            // Stops a running Query or Reset; its errors come back as IPWorksWhoisException.
            obj.Interrupt();
         }
         catch(MailException e) {
            throw new IPWorksWhoisException(e);
         }
      }

      /// <summary>
      /// Searches for the specified domain in a WHOIS database.
      /// </summary>
      /// <param name="domain">The domain to search for.</param>
   /// <remarks>This method allows to search for a specific domain in a WHOIS database. Note that the
   /// database may contain multiple matching entries. Use the <see cref="DomainInfo">DomainInfo</see> 
   /// property to obtain results.</remarks>
      public void Query(string domain) {
         if (!rtk_pass) {
            DoLicenseCheck();
            rtk_pass = true;
         }

         try {
            // Blocks the calling thread until the lookup finishes; the results are read from
            // DomainInfo afterwards.
            obj.Lookup(domain);
         }
         catch(MailException e) {
            throw new IPWorksWhoisException(e);
         }
      }

		/// <summary>
		/// Searches for the specified domain in a WHOIS database.
		/// </summary>
		/// <param name="domain">The domain to search for.</param>
		public System.Threading.Tasks.Task QueryAsync (string domain) {
         if (!rtk_pass) {
            DoLicenseCheck();
            rtk_pass = true;
         }
		   // Only one async call may be in flight per instance; a second call throws at once
		   // instead of queueing. The check-then-set is not locked, so two threads calling
		   // together can both get past it.
		   if (asyncMethodName.Length > 0)
		      throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");

			// Set before the task starts, so a call made right after this one returns sees it as
			// busy.
			asyncMethodName = "QueryAsync";

			return System.Threading.Tasks.Task.Run(() => {
				// Null means success, which leaves ErrorCode 0 in the completion args.
				MailException ex = null;

				try {
               obj.Lookup(domain);
				}
				catch(MailException e) {
					ex = e;
				}
            finally {
					// Cleared before QueryCompleted fires, so a handler may start the next
					// QueryAsync.
					asyncMethodName = "";

					if (QueryCompleted != null) {
						WhoisAsyncCompletedEventArgs args = new WhoisAsyncCompletedEventArgs();
						if (ex != null) {
							args._ErrorCode = ex.ErrorCode();
							args._Description = ex.GetDescription();
						}

						// Runs on the thread pool, not on any captured context; an exception from
						// the handler faults the returned task.
						QueryCompleted(this, args);
					}
            }
				if (ex != null) throw new IPWorksWhoisException(ex);
			});
      }

      /// <summary>
      /// Resets the class to its initial state.
      /// </summary>
   /// <remarks>This method will set the class back to its initial state and terminates any connection in
   /// a clean manner.</remarks>
      public void Reset() {
         if (!rtk_pass) {
            DoLicenseCheck();
            rtk_pass = true;
         }

         try {
            // Goes through the same one-time check as the other action methods.
            obj.Reset();
         }
         catch(MailException e) {
            throw new IPWorksWhoisException(e);
         }
      }

   }
}
