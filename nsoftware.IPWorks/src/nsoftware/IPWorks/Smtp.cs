/*
 * Wraps an SMTP client session object in a designer-friendly component. Each property reads or
 * writes one value on the session held in obj, and turns the session's MailException into the
 * component's own exception type. The session calls back into the public Fire methods, which raise
 * the matching events and hand any exception from a handler back to the session as a pending
 * error. Every method runs a one-time license check before it does anything else. The Async
 * variants run the same session call on the thread pool, allow only one of them at a time, and
 * report the outcome through a Completed event instead of throwing.
 */
using System;
using System.Threading.Tasks;
using System.Collections;
using System.ComponentModel;
using System.IO;
using Asn1Codec;
using Support;
namespace nsoftware.IPWorks {
/// <summary>
/// The constructor passes this instance to the session as its callback target for both event
/// interfaces, so session work can re-enter this class through the Fire methods on whatever thread
/// that work runs on.
/// </summary>
public class Smtp : System.ComponentModel.Component, Asn1Codec.IExpandEvents, Asn1Codec.ISslEvents
        {
        /// <summary>
        /// Holds the single session that keeps all message, connection and security state. Every
        /// property and method forwards to it, and MyDispose releases it, so the component must not
        /// be used after disposal.
        /// </summary>
        private Asn1Codec.SmtpSession obj;
        /// <summary>
        /// Created once in the constructor and handed to the session. The SyncRoot property reads
        /// and writes the session's copy, so assigning SyncRoot later does not change this field.
        /// </summary>
        private object syncRoot;
            /// <summary>
            /// Runtime license key. Null or empty means none was supplied; the RuntimeLicense
            /// getter fills it in lazily, and its setter can clear it with "-".
            /// </summary>
            private string rtk;
      /// <summary>
      /// Set to true after the first license check, whether or not that check raised a
      /// LicenseException, so later method calls skip DoLicenseCheck.
      /// </summary>
      private bool rtk_pass;
object uiContext;
      
      
      static bool IsAndroid;
      static System.Reflection.Assembly UIAssembly;
      

        /// <summary>
            /// Creates an instance of Smtp.
        /// </summary>
        public Smtp() : this(""){}
            
            /// <summary>
            /// Chains to the string constructor with an empty key, so no license check happens
            /// here; the context object is only stored in uiContext.
            /// </summary>
            public Smtp(object context) : this(""){
                  uiContext = context;
            }
/// <summary>
/// Creates an instance of Smtp with the given runtime license.
/// </summary>
public Smtp(string rtk) {
        // The try covers only the default setup. A MailException from any setter silently skips
        // the setters after it, and the object is still constructed with whatever state the
        // session had reached.
        try{
                  syncRoot = new object();

                    // The session must exist before any default can be applied. It receives this
                    // instance for callbacks and the lock object for synchronisation.
                    obj = new Asn1Codec.SmtpSession(this, syncRoot);
        // AuthMechanism is read and written through the session's RetryCount pair, so this call
        // sets the initial AuthMechanism to 0.
        obj.SetRetryCount(0);
        obj.SetBccAddresses("");
        obj.SetCcAddresses("");
        obj.SetReturnReceiptTo("");
        obj.SetFromAddress("");
        obj.SetImportance(0);
        // MailServer is written through ConnectTo, so this is where the initial server name is set
        // to empty, the same path the MailServer setter uses.
        obj.ConnectTo("");
        obj.SetMessageText("");
        obj.SetPriority(0);
        obj.SetDispositionNotificationTo("");
        obj.SetReplyTo("");
        obj.SetReturnPath("");
        obj.SetToAddresses("");
        obj.SetSensitivity(0);
        // SSLStartMode is backed by the session's SslMode value; its initial value of 3 is passed
        // through without interpretation.
        obj.SetSslMode(3);
        obj.SetSubject("");
        // Timeout starts at 60, the same value declared in its DefaultValue attribute.
        obj.SetTimeoutCount(60);
        }catch(Asn1Codec.MailException){}
// The license is checked here only when a non-empty key is passed. The parameterless and context
// constructors pass "", which defers the check to the first method or Config call.
if (rtk != null && rtk.Length > 0)
        {
          this.rtk = rtk;
          // If this check raises a LicenseException, DoLicenseCheck absorbs it, so construction
          // still completes. Any other exception type escapes the constructor.
          DoLicenseCheck();
          rtk_pass = true;
        }
      
        }
/// <summary>
/// Releases the session. The constructor always assigns obj unless the session constructor itself
/// throws, so obj is non-null here.
/// </summary>
private void MyDispose()
      {
        this.obj.Dispose();
      }

      protected override void Dispose(bool disposing)
      {
        // The finally makes sure base.Dispose still runs when disposing the session throws. The
        // session is disposed whatever the value of the disposing flag.
        try { this.MyDispose(); } finally { base.Dispose(disposing);}
      }
      /// <summary>
      /// Calls CheckLicense with the fixed id 23, this type and the stored key. A LicenseException
      /// is caught, its message goes to ShowTrialDialog, and rtk_pass is set, so a failed check
      /// does not stop the call that triggered it. Other exception types reach the caller.
      /// </summary>
      void DoLicenseCheck()
      {
        try
        {
          Asn1Codec.LicenseManager.
CheckLicense(23, typeof(Smtp), this.rtk);
        }
        catch (Asn1Codec.LicenseException q)
        {
          string title = "IPWorks 2020 (Smtp)";
          string msg = q.Message;
          ShowTrialDialog(msg, title);
          rtk_pass = true;
        }
      }

      void ShowTrialDialog(string error, string title)
      {
return;
      }
      
      
      
      
        /// <summary>
        /// Runtime license key (derived automatically from the development license).
        /// </summary>
        [Browsable(true)]
        [DefaultValue("")]
        [Category("SMTP")]
        [Description("Runtime license key (derived automatically from the development license).")]
        public string RuntimeLicense {
          // Returns the stored key when one is present. Otherwise it asks the license manager for
          // one, caches the result in rtk and returns it, or returns "" when none is available.
          get {

            if (rtk != null && rtk.Length>0)
              return rtk;
            try
            {
              int lp = 0;
              // lp is passed by reference as the call requires; its value is not used after the
              // call.
              rtk = Asn1Codec.LicenseManager.
GetRuntimeLicense(23, typeof(Smtp), ref lp);
            }
            catch (System.Exception)
            {
            }
            // Any exception from GetRuntimeLicense is swallowed above, so rtk may still be null at
            // this point; the getter then falls back to an empty string.
            if (rtk != null)
              return rtk;
            return "";
          }
          set {
            // A null or empty value leaves the stored key unchanged, so assigning "" does not
            // clear a key.
            if (value != null && value.Length>0)
              rtk = value;
            // "-" works as a clear command. It first passes the non-empty check above and is
            // stored, then is replaced with null, so the next get queries the license manager
            // again.
            if (value=="-")
              rtk = null;
          }
        }
            
            
            
            /// <summary>
            /// Information about the component. Click to visit the product web page.
            /// </summary>
            [Browsable(true)]
            [DefaultValue("IPWorks 2020 - www.nsoftware.com")]
            [Description("Information about the component. Click to visit the product web page.")]
            public string About{
              // Always returns the same fixed text, whatever was assigned to the property.
              get {
                return "IPWorks 2020 [Build 8131]";
              }
              // Assignments are ignored, so a designer can write the property back without effect.
              set { }
            }
            
            
        #region Events
        
        /// <summary>
        /// Signature shared by ConnectCompleted and the other Completed events; ConnectAsync builds
        /// the SmtpAsyncCompletedEventArgs from its result.
        /// </summary>
        public delegate void OnConnectCompletedHandler(object sender, SmtpAsyncCompletedEventArgs e);
/// <summary>
/// This event is fired to indicate changes in the connection state.
/// </summary>
        [Description("Fired to indicate changes in connection state.")]
        public event Smtp.OnConnectionStatusHandler OnConnectionStatus;
        /// <summary>
        /// Delegate type for OnConnectionStatus; FireConnectionStatus invokes it with this instance
        /// as sender.
        /// </summary>
        public delegate void OnConnectionStatusHandler(object sender, SmtpConnectionStatusEventArgs e);
/// <param name="connectionEvent">Description of the event.</param>
/// <param name="statusCode">A numeric code identifying the status of the connection.</param>
/// <param name="description">Textual description of the status reported by the host.</param>
		[EditorBrowsable(EditorBrowsableState.Never)]
        public void FireConnectionStatus(string connectionEvent, int statusCode, string description)
        {
          // With no subscribers nothing is allocated and the session's charset is not read.
          if(this.OnConnectionStatus != null){
            SmtpConnectionStatusEventArgs e = new SmtpConnectionStatusEventArgs();
            // Every Fire method copies the session's current charset onto the args it builds, next
            // to the event-specific fields.
            e.Charset = this.obj.GetCharset();
e._ConnectionEvent = connectionEvent;
            e._StatusCode = statusCode;
            e._Description = description;

              try {
                this.OnConnectionStatus(this, e);
              }
              catch (System.Exception ex) {
                // Any exception from a handler, not only a MailException, is wrapped with code -1
                // and a message naming the event, so the session never sees the handler's own
                // exception.
                Asn1Codec.MailException cex = new Asn1Codec.MailException(ex, -1, "An unhandled error occurred in the ConnectionStatus event handler: " + ex.Message);
                // OnError is raised first so subscribers learn of the failure right away; the
                // pending error is then stored on the session by the next line.
                ReportEventError(cex);
                // Storing the error on the session rather than rethrowing means the handler's
                // failure surfaces through the session's own error handling, not through the
                // session code that called this method.
                obj.SetPendingError(cex);
              }
          }
        }
/// <summary>
/// Delegate type for DisconnectCompleted, raised by DisconnectAsync.
/// </summary>
public delegate void OnDisconnectCompletedHandler(object sender, SmtpAsyncCompletedEventArgs e);
        /// <summary>
        /// Delegate type for ExpandCompleted, raised by ExpandAsync.
        /// </summary>
        public delegate void OnExpandCompletedHandler(object sender, SmtpAsyncCompletedEventArgs e);
/// <summary>
/// This event is fired when the message text completes transferring.
/// </summary>
        [Description("Fired when the message text completes transferring.")]
        public event Smtp.OnEndTransferHandler OnEndTransfer;
        /// <summary>
        /// Delegate type for OnEndTransfer; the direction value is passed through from the session
        /// unchanged.
        /// </summary>
        public delegate void OnEndTransferHandler(object sender, SmtpEndTransferEventArgs e);
/// <param name="direction">The direction of the transfer.</param>
		[EditorBrowsable(EditorBrowsableState.Never)]
        public void FireEndTransfer(int direction)
        {
          // Runs only when a handler is attached; otherwise the end of the transfer goes
          // unreported.
          if(this.OnEndTransfer != null){
            SmtpEndTransferEventArgs e = new SmtpEndTransferEventArgs();
            e.Charset = this.obj.GetCharset();
e._Direction = direction;

              try {
                // Handler exceptions are caught below and reported as EndTransfer failures in the
                // same way as the other events.
                this.OnEndTransfer(this, e);
              }
              catch (System.Exception ex) {
                Asn1Codec.MailException cex = new Asn1Codec.MailException(ex, -1, "An unhandled error occurred in the EndTransfer event handler: " + ex.Message);
                ReportEventError(cex);
                obj.SetPendingError(cex);
              }
          }
        }
/// <summary>
/// Information about errors during data delivery.
/// </summary>
        [Description("Information about errors during data delivery.")]
        public event Smtp.OnErrorHandler OnError;
        /// <summary>
        /// Delegate type for OnError, which is raised both by the session through FireError and by
        /// ReportEventError when another event handler fails.
        /// </summary>
        public delegate void OnErrorHandler(object sender, SmtpErrorEventArgs e);
/// <param name="errorCode">An error code.</param>
/// <param name="description">A textual error description sent by the server.</param>
		[EditorBrowsable(EditorBrowsableState.Never)]
        public void FireError(int errorCode, string description)
        {
          // Unlike the other Fire methods, the catch block below does not call ReportEventError,
          // which would raise OnError again for a failure that came from OnError itself.
          if(this.OnError != null){
            SmtpErrorEventArgs e = new SmtpErrorEventArgs();
            e.Charset = this.obj.GetCharset();
e._ErrorCode = errorCode;
            e._Description = description;

              try {
                this.OnError(this, e);
              }
              catch (System.Exception ex) {
                Asn1Codec.MailException cex = new Asn1Codec.MailException(ex, -1, "An unhandled error occurred in the Error event handler: " + ex.Message);
                // A failing OnError handler is recorded only as a pending error on the session.
                obj.SetPendingError(cex);
              }
          }
        }
/// <summary>
/// Fired for every email address returned by the server when the Expand method is called.
/// </summary>
        [Description("Fired for every email address returned by the server when the Expand method is called.")]
        public event Smtp.OnExpandHandler OnExpand;
        /// <summary>
        /// Delegate type for OnExpand; each call carries one address.
        /// </summary>
        public delegate void OnExpandHandler(object sender, SmtpExpandEventArgs e);
/// <param name="address">An email address.</param>
		[EditorBrowsable(EditorBrowsableState.Never)]
        public void FireExpand(string address)
        {
          // With no handler attached, the address passed in is dropped.
          if(this.OnExpand != null){
            SmtpExpandEventArgs e = new SmtpExpandEventArgs();
            e.Charset = this.obj.GetCharset();
e._Address = address;

              try {
                this.OnExpand(this, e);
              }
              catch (System.Exception ex) {
                Asn1Codec.MailException cex = new Asn1Codec.MailException(ex, -1, "An unhandled error occurred in the Expand event handler: " + ex.Message);
                ReportEventError(cex);
                obj.SetPendingError(cex);
              }
          }
        }
/// <summary>
/// Traces the communication between component and the Mail Server.
/// </summary>
        [Description("Traces the commands sent to the mail server, and the respective replies.")]
        public event Smtp.OnPITrailHandler OnPITrail;
        /// <summary>
        /// Delegate type for OnPITrail, which receives each traced protocol message together with
        /// its direction.
        /// </summary>
        public delegate void OnPITrailHandler(object sender, SmtpPITrailEventArgs e);
/// <param name="direction">The direction of the message.</param>
/// <param name="message">Holds the message information contained within the event.</param>
		[EditorBrowsable(EditorBrowsableState.Never)]
        public void FirePITrail(int direction, string message)
        {
          // Handlers run on the thread that calls FirePITrail, so a slow handler holds up that
          // caller until it returns.
          if(this.OnPITrail != null){
            SmtpPITrailEventArgs e = new SmtpPITrailEventArgs();
            e.Charset = this.obj.GetCharset();
e._Direction = direction;
            e._Message = message;

              try {
                this.OnPITrail(this, e);
              }
              catch (System.Exception ex) {
                Asn1Codec.MailException cex = new Asn1Codec.MailException(ex, -1, "An unhandled error occurred in the PITrail event handler: " + ex.Message);
                ReportEventError(cex);
                obj.SetPendingError(cex);
              }
          }
        }
/// <summary>
/// Fired after the server presents its certificate to the client.
/// </summary>
        [Description("Fired after the server presents its certificate to the client.")]
        public event Smtp.OnSSLServerAuthenticationHandler OnSSLServerAuthentication;
        /// <summary>
        /// Delegate type for OnSSLServerAuthentication. The handler can change Accept on the args,
        /// and that value is copied back to the caller.
        /// </summary>
        public delegate void OnSSLServerAuthenticationHandler(object sender, SmtpSSLServerAuthenticationEventArgs e);
/// <param name="certEncoded">The Base64 representation of the server certificate.</param>
/// <param name="certSubject">The subject of the server certificate.</param>
/// <param name="certIssuer">The issuer of the server certificate.</param>
/// <param name="status">The validation result of the server certificate.</param>
/// <param name="accept">Indicates if the certificate can be trusted.</param>
		[EditorBrowsable(EditorBrowsableState.Never)]
        public void FireSSLServerAuthentication(byte[] certEncoded, string certSubject, string certIssuer, string status, bool[] accept)
        {
          // When no handler is attached, accept[0] is left exactly as the caller passed it.
          if(this.OnSSLServerAuthentication != null){
            SmtpSSLServerAuthenticationEventArgs e = new SmtpSSLServerAuthenticationEventArgs();
            e.Charset = this.obj.GetCharset();
e._CertEncodedB = certEncoded;
            e._CertSubject = certSubject;
            e._CertIssuer = certIssuer;
            e._Status = status;
            // accept is a one-element array that works as an in/out slot: the caller's current
            // decision is loaded into the args so the handler sees it.
            e._Accept = accept[0];

              try {
                this.OnSSLServerAuthentication(this, e);
              }
              catch (System.Exception ex) {
                Asn1Codec.MailException cex = new Asn1Codec.MailException(ex, -1, "An unhandled error occurred in the SSLServerAuthentication event handler: " + ex.Message);
                ReportEventError(cex);
                obj.SetPendingError(cex);
              }
              // This runs after the try/catch, so the handler's Accept value is written back even
              // when the handler threw after changing it. For example, a handler that sets Accept
              // to true and then throws still leaves accept[0] true.
              accept[0] = e._Accept;
          }
        }
/// <summary>
/// Shows the progress of the secure connection.
/// </summary>
        [Description("Shows the progress of the secure connection.")]
        public event Smtp.OnSSLStatusHandler OnSSLStatus;
        /// <summary>
        /// Delegate type for OnSSLStatus, which carries informational messages about the secure
        /// connection.
        /// </summary>
        public delegate void OnSSLStatusHandler(object sender, SmtpSSLStatusEventArgs e);
/// <param name="message">The traced SSL informational messages.</param>
		[EditorBrowsable(EditorBrowsableState.Never)]
        public void FireSSLStatus(string message)
        {
          // With no subscribers the message is dropped.
          if(this.OnSSLStatus != null){
            SmtpSSLStatusEventArgs e = new SmtpSSLStatusEventArgs();
            e.Charset = this.obj.GetCharset();
e._Message = message;

              try {
                this.OnSSLStatus(this, e);
              }
              catch (System.Exception ex) {
                Asn1Codec.MailException cex = new Asn1Codec.MailException(ex, -1, "An unhandled error occurred in the SSLStatus event handler: " + ex.Message);
                ReportEventError(cex);
                obj.SetPendingError(cex);
              }
          }
        }
/// <summary>
/// This event is fired when the message text starts transferring.
/// </summary>
        [Description("Fired when the message text starts transferring.")]
        public event Smtp.OnStartTransferHandler OnStartTransfer;
        /// <summary>
        /// Delegate type for OnStartTransfer; the direction value is passed through from the
        /// session unchanged.
        /// </summary>
        public delegate void OnStartTransferHandler(object sender, SmtpStartTransferEventArgs e);
/// <param name="direction">The direction of the transfer.</param>
		[EditorBrowsable(EditorBrowsableState.Never)]
        public void FireStartTransfer(int direction)
        {
          // Paired with FireEndTransfer around a transfer; each event is raised only if it has its
          // own subscribers.
          if(this.OnStartTransfer != null){
            SmtpStartTransferEventArgs e = new SmtpStartTransferEventArgs();
            e.Charset = this.obj.GetCharset();
e._Direction = direction;

              try {
                this.OnStartTransfer(this, e);
              }
              catch (System.Exception ex) {
                Asn1Codec.MailException cex = new Asn1Codec.MailException(ex, -1, "An unhandled error occurred in the StartTransfer event handler: " + ex.Message);
                ReportEventError(cex);
                obj.SetPendingError(cex);
              }
          }
        }
/// <summary>
/// This event is fired while the message text gets transferred.
/// </summary>
        [Description("Fired while the message text gets transferred to MailServer .")]
        public event Smtp.OnTransferHandler OnTransfer;
        /// <summary>
        /// Delegate type for OnTransfer, which carries a running byte count and a percentage for
        /// progress reporting.
        /// </summary>
        public delegate void OnTransferHandler(object sender, SmtpTransferEventArgs e);
/// <param name="direction">The direction of the transfer.</param>
/// <param name="bytesTransferred">The number of bytes transferred so far.</param>
/// <param name="percentDone">The percentage of the data that has been transferred.</param>
		[EditorBrowsable(EditorBrowsableState.Never)]
        public void FireTransfer(int direction, long bytesTransferred, int percentDone)
        {
          // Both bytesTransferred and percentDone are copied as given; no check is made that
          // percentDone stays within 0 to 100.
          if(this.OnTransfer != null){
            SmtpTransferEventArgs e = new SmtpTransferEventArgs();
            e.Charset = this.obj.GetCharset();
e._Direction = direction;
            e._BytesTransferred = bytesTransferred;
            e._PercentDone = percentDone;

              try {
                this.OnTransfer(this, e);
              }
              catch (System.Exception ex) {
                Asn1Codec.MailException cex = new Asn1Codec.MailException(ex, -1, "An unhandled error occurred in the Transfer event handler: " + ex.Message);
                ReportEventError(cex);
                obj.SetPendingError(cex);
              }
          }
        }
/// <summary>
/// Converts a wrapped handler failure into OnError args, using the exception's error code and
/// description, and raises OnError only when it has subscribers. The Fire methods call it from
/// their catch blocks before storing the pending error.
/// </summary>
void ReportEventError(Asn1Codec.MailException ce) {
if (OnError != null) {
SmtpErrorEventArgs e = new SmtpErrorEventArgs();
e._ErrorCode = ce.ErrorCode();
e._Description = ce.GetDescription();
OnError(this, e);
} }
/// <summary>
/// The Completed events are raised only by the matching Async methods, from a thread-pool thread,
/// after the asynchronous call's name has been cleared.
/// </summary>
public event Smtp.OnConnectCompletedHandler ConnectCompleted;
public event Smtp.OnDisconnectCompletedHandler DisconnectCompleted;
public event Smtp.OnExpandCompletedHandler ExpandCompleted;
        public event Smtp.OnProcessQueueCompletedHandler ProcessQueueCompleted;
        /// <summary>
        /// Raised by ProcessQueueAsync when its call ends; the args carry an error only if a
        /// MailException occurred.
        /// </summary>
        public delegate void OnProcessQueueCompletedHandler(object sender, SmtpAsyncCompletedEventArgs e);
public event Smtp.OnQueueCompletedHandler QueueCompleted;
        /// <summary>
        /// Raised by QueueAsync. The queued result is not in the args; it is the result of the
        /// returned task.
        /// </summary>
        public delegate void OnQueueCompletedHandler(object sender, SmtpAsyncCompletedEventArgs e);
public event Smtp.OnSendCompletedHandler SendCompleted;
        public delegate void OnSendCompletedHandler(object sender, SmtpAsyncCompletedEventArgs e);
public event Smtp.OnSendToTerminalAndEmailCompletedHandler SendToTerminalAndEmailCompleted;
        public delegate void OnSendToTerminalAndEmailCompletedHandler(object sender, SmtpAsyncCompletedEventArgs e);
public event Smtp.OnSendToTerminalOnlyCompletedHandler SendToTerminalOnlyCompleted;
        public delegate void OnSendToTerminalOnlyCompletedHandler(object sender, SmtpAsyncCompletedEventArgs e);
public event Smtp.OnSendToTerminalOrEmailCompletedHandler SendToTerminalOrEmailCompleted;
        public delegate void OnSendToTerminalOrEmailCompletedHandler(object sender, SmtpAsyncCompletedEventArgs e);
public event Smtp.OnSetMessageStreamCompletedHandler SetMessageStreamCompleted;
        public delegate void OnSetMessageStreamCompletedHandler(object sender, SmtpAsyncCompletedEventArgs e);
public event Smtp.OnVerifyCompletedHandler VerifyCompleted;
        public delegate void OnVerifyCompletedHandler(object sender, SmtpAsyncCompletedEventArgs e);
        #endregion


		/// <summary>
/// Gets or sets an object that can be used to synchronize access to this component.
        /// </summary>
		[Description("Gets or sets an object that can be used to synchronize access to this component.")]
		public object SyncRoot {
                  // Reads the session's lock object, which starts as the syncRoot field created in
                  // the constructor.
                  get {
                    return this.obj.GetSyncRoot();
                  }
                  // Replaces the lock object on the session only; the syncRoot field keeps the
                  // original object.
                  set {
                    this.obj.SetSyncRoot(value);
                  }
        }
		/// <summary>
/// A switch allowing the component to use ESMTP features (SMTP extensions).
        /// </summary>
		[Browsable(true)]
		[DefaultValue(true)]
		[Category("SMTP")]
		[Description("A switch allowing the component to use ESMTP features (SMTP extensions).")]
		public bool AllowExtensions {
                  get {
                    try
                    {
                      // AllowExtensions is stored in the session's UseEhlo flag.
                      return this.obj.GetUseEhlo();
                    }
                    catch(Asn1Codec.MailException e)
                    {
                      throw new IPWorksSmtpException(e);
                    }
                  }
                  set {
                    try
                    {
                      this.obj.SetUseEhlo(value);
                    }
                    catch(Asn1Codec.MailException e)
                    {
                      throw new IPWorksSmtpException(e);
                    }
                  }
        }
		/// <summary>
/// Used when connecting to the mail server.
        /// </summary>
		[Browsable(true)]
		[DefaultValue(SmtpAuthMechanisms.amUserPassword)]
		[Category("SMTP")]
		[Description("Used when connecting to the mail server.")]
		public SmtpAuthMechanisms AuthMechanism {
                  get {
                    try
                    {
                      // The stored integer is cast to the enum unchecked, so a number with no
                      // named member still comes back as an enum value.
                      return  (SmtpAuthMechanisms)(this.obj.GetRetryCount());
                    }
                    catch(Asn1Codec.MailException e)
                    {
                      throw new IPWorksSmtpException(e);
                    }
                  }
                  set {
                    try
                    {
                      // The enum's integer value is stored through the RetryCount setter, the same
                      // slot the constructor sets to 0.
                      this.obj.SetRetryCount((int) value);
                    }
                    catch(Asn1Codec.MailException e)
                    {
                      throw new IPWorksSmtpException(e);
                    }
                  }
        }
		/// <summary>
/// A comma separated list of addresses for blind carbon copies (optional).
        /// </summary>
		[Browsable(true)]
		[DefaultValue("")]
		[Category("SMTP")]
		[Description("A comma separated list of addresses for blind carbon copies (optional).")]
		public string BCc {
                  get {
                    try
                    {
                      // Forwards to the session's BccAddresses value; the comma-separated text is
                      // passed through as written.
                      return this.obj.GetBccAddresses();
                    }
                    catch(Asn1Codec.MailException e)
                    {
                      throw new IPWorksSmtpException(e);
                    }
                  }
                  set {
                    try
                    {
                      // The constructor sets this value to empty.
                      this.obj.SetBccAddresses(value);
                    }
                    catch(Asn1Codec.MailException e)
                    {
                      throw new IPWorksSmtpException(e);
                    }
                  }
        }
		/// <summary>
/// A comma separated list of addresses for carbon copies (optional).
        /// </summary>
		[Browsable(true)]
		[DefaultValue("")]
		[Category("SMTP")]
		[Description("A comma separated list of addresses for carbon copies (optional).")]
		public string Cc {
                  get {
                    try
                    {
                      // Forwards to the session's CcAddresses value.
                      return this.obj.GetCcAddresses();
                    }
                    catch(Asn1Codec.MailException e)
                    {
                      throw new IPWorksSmtpException(e);
                    }
                  }
                  set {
                    try
                    {
                      this.obj.SetCcAddresses(value);
                    }
                    catch(Asn1Codec.MailException e)
                    {
                      throw new IPWorksSmtpException(e);
                    }
                  }
        }
		/// <summary>
/// Used to send additional commands directly to the server.
        /// </summary>
		[Browsable(true)]
		[DefaultValue("")]
		[Category("SMTP")]
		[Description("Used to send additional commands directly to the server.")]
		public string Command {
                  get {
                    try
                    {
                      // The getter always returns an empty string; a command sent through the
                      // setter is not stored for reading back.
                      return "";
                    }
                    catch(Asn1Codec.MailException e)
                    {
                      throw new IPWorksSmtpException(e);
                    }
                  }
                  set {
                    try
                    {
                      // Assigning sends the text to the server through SendRawCommand at once. The
                      // reply can then be read from LastReply, which reads the session's last
                      // response.
                      this.obj.SendRawCommand(value);
                    }
                    catch(Asn1Codec.MailException e)
                    {
                      throw new IPWorksSmtpException(e);
                    }
                  }
        }
		/// <summary>
/// Shows whether the component is connected.
        /// </summary>
		[Browsable(true)]
		[DefaultValue(false)]
		[Category("SMTP")]
		[Description("Shows whether the component is connected.")]
		public bool Connected {
                  get {
                    try
                    {
                      // Reads the session's connection state through IsConnected2.
                      return this.obj.IsConnected2();
                    }
                    catch(Asn1Codec.MailException e)
                    {
                      throw new IPWorksSmtpException(e);
                    }
                  }
                  set {
                    try
                    {
                      // Passes the requested state straight to ConnectInternal. Unlike Connect and
                      // Disconnect, this path does not run the license check.
                      this.obj.ConnectInternal(value);
                    }
                    catch(Asn1Codec.MailException e)
                    {
                      throw new IPWorksSmtpException(e);
                    }
                  }
        }
		/// <summary>
/// Email address to which to send a delivery notification.
        /// </summary>
		[Browsable(true)]
		[DefaultValue("")]
		[Category("SMTP")]
		[Description("Email address to which to send a delivery notification.")]
		public string DeliveryNotificationTo {
                  get {
                    try
                    {
                      // DeliveryNotificationTo is stored in the session's ReturnReceiptTo value.
                      return this.obj.GetReturnReceiptTo();
                    }
                    catch(Asn1Codec.MailException e)
                    {
                      throw new IPWorksSmtpException(e);
                    }
                  }
                  set {
                    try
                    {
                      this.obj.SetReturnReceiptTo(value);
                    }
                    catch(Asn1Codec.MailException e)
                    {
                      throw new IPWorksSmtpException(e);
                    }
                  }
        }
		/// <summary>
/// A set of properties related to firewall access.
        /// </summary>
		[Category("SMTP")]
		[Description("A set of properties related to firewall access.")]
		public Firewall Firewall {
                  get {
                    try
                    {
                      // Each get builds a new Firewall wrapper around the session's settings, and
                      // a null from the session stays null.
                      Asn1Codec.FirewallSettings q = this.obj.GetFirewall();
                      return q != null ? new Firewall(q) : null;
                    }
                    catch(Asn1Codec.MailException e) { throw new IPWorksSmtpException(e); }
                  }
                  set {
                    try
                    {
                      // Unwrap hands the session the inner settings object; assigning null passes
                      // null through.
                      this.obj.SetFirewall(value != null ? value.Unwrap() : null);
                    }
                    catch(Asn1Codec.MailException e) { throw new IPWorksSmtpException(e); }
                  }
        }
        /// <summary>
        /// Follows the designer's ShouldSerialize naming convention: Firewall is written to
        /// designer code only when the getter returns a non-null wrapper.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        bool ShouldSerializeFirewall(){ return this.Firewall!=null; }
		/// <summary>
/// The email address of the sender (required).
        /// </summary>
		[Browsable(true)]
		[DefaultValue("")]
		[Category("SMTP")]
		[Description("The email address of the sender (required).")]
		public string From {
                  get {
                    try
                    {
                      // From is stored in the session's FromAddress value, which the constructor
                      // sets to empty.
                      return this.obj.GetFromAddress();
                    }
                    catch(Asn1Codec.MailException e)
                    {
                      throw new IPWorksSmtpException(e);
                    }
                  }
                  set {
                    try
                    {
                      this.obj.SetFromAddress(value);
                    }
                    catch(Asn1Codec.MailException e)
                    {
                      throw new IPWorksSmtpException(e);
                    }
                  }
        }
		/// <summary>
/// The current status of the component.
        /// </summary>
		[Browsable(true)]
		[DefaultValue(true)]
		[Category("SMTP")]
		[Description("The current status of the component.")]
		public bool Idle {
                  get {
                    try
                    {
                      // Read-only view of the session's IsIdle state; there is no setter.
                      return this.obj.IsIdle();
                    }
                    catch(Asn1Codec.MailException e)
                    {
                      throw new IPWorksSmtpException(e);
                    }
                  }
        }
		/// <summary>
/// Importance of the mail message (optional).
        /// </summary>
		[Browsable(true)]
		[DefaultValue(SmtpImportances.miUnspecified)]
		[Category("SMTP")]
		[Description("Importance of the mail message (optional).")]
		public SmtpImportances Importance {
                  get {
                    try
                    {
                      // Same unchecked enum cast as AuthMechanism, over the session's Importance
                      // value.
                      return  (SmtpImportances)(this.obj.GetImportance());
                    }
                    catch(Asn1Codec.MailException e)
                    {
                      throw new IPWorksSmtpException(e);
                    }
                  }
                  set {
                    try
                    {
                      // The constructor writes 0 here as the starting importance.
                      this.obj.SetImportance((int) value);
                    }
                    catch(Asn1Codec.MailException e)
                    {
                      throw new IPWorksSmtpException(e);
                    }
                  }
        }
		/// <summary>
/// The last reply from the server.
        /// </summary>
		[Browsable(true)]
		[DefaultValue("")]
		[Category("SMTP")]
		[Description("The last reply from the server.")]
		public string LastReply {
                  get {
                    try
                    {
                      // Returns the session's last response; Command and the other server calls
                      // update it.
                      return this.obj.GetResponse();
                    }
                    catch(Asn1Codec.MailException e)
                    {
                      throw new IPWorksSmtpException(e);
                    }
                  }
        }
		/// <summary>
/// The local host name or IP address through which to initiate connections use. 
        /// </summary>
		[Browsable(true)]
		[DefaultValue("")]
		[Category("SMTP")]
		[Description("The name of the local host or user-assigned IP interface through which connections are initiated or accepted.")]
		public string LocalHost {
                  get {
                    try
                    {
                      // Forwards to the session's LocalHost value without any checks.
                      return this.obj.GetLocalHost();
                    }
                    catch(Asn1Codec.MailException e)
                    {
                      throw new IPWorksSmtpException(e);
                    }
                  }
                  set {
                    try
                    {
                      this.obj.SetLocalHost(value);
                    }
                    catch(Asn1Codec.MailException e)
                    {
                      throw new IPWorksSmtpException(e);
                    }
                  }
        }
		/// <summary>
/// The mail server port (default 25).
        /// </summary>
		[Browsable(true)]
		[DefaultValue(25)]
		[Category("SMTP")]
		[Description("The server port for SMTP (default 25).")]
		public int MailPort {
                  get {
                    try
                    {
                      // The port is read through GetPort7 and written through SetPort6; both refer
                      // to the same port setting.
                      return this.obj.GetPort7();
                    }
                    catch(Asn1Codec.MailException e)
                    {
                      throw new IPWorksSmtpException(e);
                    }
                  }
                  set {
                    try
                    {
                      // No range check is made here; any int goes to the session.
                      this.obj.SetPort6(value);
                    }
                    catch(Asn1Codec.MailException e)
                    {
                      throw new IPWorksSmtpException(e);
                    }
                  }
        }
		/// <summary>
/// Name or address of a mail server (mail relay).
        /// </summary>
		[Browsable(true)]
		[DefaultValue("")]
		[Category("SMTP")]
		[Description("The name or address of a mail server (mail relay).")]
		public string MailServer {
                  get {
                    try
                    {
                      // Reads the server name from the session's HostName value.
                      return this.obj.GetHostName();
                    }
                    catch(Asn1Codec.MailException e)
                    {
                      throw new IPWorksSmtpException(e);
                    }
                  }
                  set {
                    try
                    {
                      // Writing the server name goes through the session's ConnectTo, the same
                      // call the constructor uses to set it to empty.
                      this.obj.ConnectTo(value);
                    }
                    catch(Asn1Codec.MailException e)
                    {
                      throw new IPWorksSmtpException(e);
                    }
                  }
        }
		/// <summary>
/// Provides a way to set the raw message content.
        /// </summary>
		[Category("SMTP")]
		[Description("Provides a way to set the raw message content.")]
		public byte[] MessageB {
                  get {
                    try
                    {
                      // Returns the session's byte array directly. Message and MessageB share this
                      // storage, so each reflects the other.
                      return this.obj.GetMessageBytes();
                    }
                    catch(Asn1Codec.MailException e)
                    {
                      throw new IPWorksSmtpException(e);
                    }
                  }
                  set {
                    try
                    {
                      // The caller's array is cloned before it is stored, so later changes to that
                      // array do not reach the session. Null is passed through as null.
                      this.obj.SetMessageBytes(value != null ? (byte[]) value.Clone() : null);
                    }
                    catch(Asn1Codec.MailException e) { throw new IPWorksSmtpException(e); }
                  }
        }
		/// <summary>
/// Provides a way to set the raw message content.
        /// </summary>
		[Browsable(true)]
		[DefaultValue("")]
		[Category("SMTP")]
		[Description("Provides a way to set the raw message content.")]
		public string Message {
                  get {
                    try
                    {
                      // Decodes the same bytes MessageB exposes, using the session's current
                      // charset. Changing the charset changes what this returns for unchanged
                      // bytes.
                      return TextCodec.GetString(this.obj.GetMessageBytes(), this.obj.GetCharset());
                    }
                    catch(Asn1Codec.MailException e)
                    {
                      throw new IPWorksSmtpException(e);
                    }
                  }
                  set {
                    try
                    {
                      // Encodes the text with the session's charset and replaces the shared bytes,
                      // so this overwrites any content set through MessageB or SetMessage.
                      this.obj.SetMessageBytes(TextCodec.GetBytes(value, this.obj.GetCharset()));
                    }
                    catch(Asn1Codec.MailException e)
                    {
                      throw new IPWorksSmtpException(e);
                    }
                  }
        }
		/// <summary>
/// Sets the raw message content from a part of a byte array.
        /// </summary>
		public void SetMessage(byte[] value, int offset, int length)
		{
                  // Copies only a window of the array into the session's message bytes. For
                  // example, offset 2 and length 3 on a 10-byte array stores the bytes at indexes
                  // 2, 3 and 4. Bounds handling is left to SliceBytes.
                  try
                  {
                    this.obj.SetMessageBytes(CodecUtilities.SliceBytes(value, offset, length));
                  }
                  catch(Asn1Codec.MailException e)
                  {
                    throw new IPWorksSmtpException(e);
                  }
        }
		/// <summary>
/// Date of the mail message (optional).
        /// </summary>
		[Browsable(true)]
		[DefaultValue("*")]
		[Category("SMTP")]
		[Description("Date of the mail message (optional).")]
		public string MessageDate {
                  get {
                    try
                    {
                      // Forwards to the session's Date header value; the DefaultValue of "*" is
                      // only the designer hint declared on this property.
                      return this.obj.GetDateHeader();
                    }
                    catch(Asn1Codec.MailException e)
                    {
                      throw new IPWorksSmtpException(e);
                    }
                  }
                  set {
                    try
                    {
                      this.obj.SetDateHeader(value);
                    }
                    catch(Asn1Codec.MailException e)
                    {
                      throw new IPWorksSmtpException(e);
                    }
                  }
        }
		/// <summary>
/// Collection of RFC822-encoded headers of the message.
        /// </summary>
		[Category("SMTP")]
		[Description("Collection of RFC822-encoded headers of the message.")]
		public HeaderList MessageHeaders {
                  get {
                    try
                    {
                      // Each get builds a new HeaderList over the session's header collection,
                      // with its constructor flag set to true; MessageRecipients passes false.
                      return new HeaderList(this.obj.GetHeaders(), true);
                    }
                    catch(Asn1Codec.MailException e)
                    {
                      throw new IPWorksSmtpException(e);
                    }
                  }
        }
		/// <summary>
/// String representation of RFC822-encoded headers of the message.
        /// </summary>
		[Browsable(true)]
		[DefaultValue("")]
		[Category("SMTP")]
		[Description("String representation of RFC822-encoded headers of the message.")]
		public string MessageHeadersString {
                  get {
                    try
                    {
                      // Read-only text form of the headers, taken from the session.
                      return this.obj.GetHeadersString();
                    }
                    catch(Asn1Codec.MailException e)
                    {
                      throw new IPWorksSmtpException(e);
                    }
                  }
        }
		/// <summary>
/// The Message Identifier for the message.
        /// </summary>
		[Browsable(true)]
		[DefaultValue("*")]
		[Category("SMTP")]
		[Description("The Message Identifier for the message.")]
		public string MessageId {
                  get {
                    try
                    {
                      // Forwards to the session's message identifier without any checks.
                      return this.obj.GetMessageId();
                    }
                    catch(Asn1Codec.MailException e)
                    {
                      throw new IPWorksSmtpException(e);
                    }
                  }
                  set {
                    try
                    {
                      this.obj.SetMessageId(value);
                    }
                    catch(Asn1Codec.MailException e)
                    {
                      throw new IPWorksSmtpException(e);
                    }
                  }
        }
		/// <summary>
/// The collection of recipients of the message.
        /// </summary>
		[Category("SMTP")]
		[Description("The collection of recipients of the message.")]
		public MessageRecipientList MessageRecipients {
                  get {
                    try
                    {
                      // Each get builds a new MessageRecipientList wrapper with its flag set to
                      // false.
                      return new MessageRecipientList(this.obj.GetRecipients(), false);
                    }
                    catch(Asn1Codec.MailException e)
                    {
                      throw new IPWorksSmtpException(e);
                    }
                  }
        }
		/// <summary>
/// The full text of the message to send (without headers).
        /// </summary>
		[Browsable(true)]
		[DefaultValue("")]
		[Category("SMTP")]
		[Description("The full text of the message to send (without headers).")]
		public string MessageText {
                  get {
                    try
                    {
                      // MessageText is a separate session value from Message and MessageB.
                      return this.obj.GetMessageText();
                    }
                    catch(Asn1Codec.MailException e)
                    {
                      throw new IPWorksSmtpException(e);
                    }
                  }
                  set {
                    try
                    {
                      // The constructor sets this to empty.
                      this.obj.SetMessageText(value);
                    }
                    catch(Asn1Codec.MailException e)
                    {
                      throw new IPWorksSmtpException(e);
                    }
                  }
        }
		/// <summary>
/// An RFC 822 compliant string consisting of extra headers.
        /// </summary>
		[Browsable(true)]
		[DefaultValue("")]
		[Category("SMTP")]
		[Description("An RFC 822 compliant string consisting of extra headers.")]
		public string OtherHeaders {
                  get {
                    try
                    {
                      // The header text is passed through unchanged; this wrapper does not check
                      // its format.
                      return this.obj.GetOtherHeaders();
                    }
                    catch(Asn1Codec.MailException e)
                    {
                      throw new IPWorksSmtpException(e);
                    }
                  }
                  set {
                    try
                    {
                      this.obj.SetOtherHeaders(value);
                    }
                    catch(Asn1Codec.MailException e)
                    {
                      throw new IPWorksSmtpException(e);
                    }
                  }
        }
		/// <summary>
/// A password for logon to the mail server.
        /// </summary>
		[Browsable(true)]
		[DefaultValue("")]
		[Category("SMTP")]
		[Description("A password for logon to the MailServer .")]
		public string Password {
                  get {
                    try
                    {
                      // The password is returned as plain text exactly as the session stores it.
                      return this.obj.GetPassword();
                    }
                    catch(Asn1Codec.MailException e)
                    {
                      throw new IPWorksSmtpException(e);
                    }
                  }
                  set {
                    try
                    {
                      this.obj.SetPassword(value);
                    }
                    catch(Asn1Codec.MailException e)
                    {
                      throw new IPWorksSmtpException(e);
                    }
                  }
        }
		/// <summary>
/// Priority of the mail message (optional).
        /// </summary>
		[Browsable(true)]
		[DefaultValue(SmtpPriorities.epUnspecified)]
		[Category("SMTP")]
		[Description("Priority of the mail message (optional).")]
		public SmtpPriorities Priority {
                  get {
                    try
                    {
                      // Same unchecked enum cast over the session's Priority value, which the
                      // constructor sets to 0.
                      return  (SmtpPriorities)(this.obj.GetPriority());
                    }
                    catch(Asn1Codec.MailException e)
                    {
                      throw new IPWorksSmtpException(e);
                    }
                  }
                  set {
                    try
                    {
                      this.obj.SetPriority((int) value);
                    }
                    catch(Asn1Codec.MailException e)
                    {
                      throw new IPWorksSmtpException(e);
                    }
                  }
        }
		/// <summary>
/// Email address to send a read receipt to.
        /// </summary>
		[Browsable(true)]
		[DefaultValue("")]
		[Category("SMTP")]
		[Description("Email address to send a read receipt to.")]
		public string ReadReceiptTo {
                  get {
                    try
                    {
                      // ReadReceiptTo is stored in the session's DispositionNotificationTo value,
                      // separate from DeliveryNotificationTo.
                      return this.obj.GetDispositionNotificationTo();
                    }
                    catch(Asn1Codec.MailException e)
                    {
                      throw new IPWorksSmtpException(e);
                    }
                  }
                  set {
                    try
                    {
                      this.obj.SetDispositionNotificationTo(value);
                    }
                    catch(Asn1Codec.MailException e)
                    {
                      throw new IPWorksSmtpException(e);
                    }
                  }
        }
		/// <summary>
/// A mail address to which to reply (optional).
        /// </summary>
		[Browsable(true)]
		[DefaultValue("")]
		[Category("SMTP")]
		[Description("A mail address to which to reply (optional).")]
		public string ReplyTo {
                  get {
                    try
                    {
                      // Forwards to the session's ReplyTo value.
                      return this.obj.GetReplyTo();
                    }
                    catch(Asn1Codec.MailException e)
                    {
                      throw new IPWorksSmtpException(e);
                    }
                  }
                  set {
                    try
                    {
                      this.obj.SetReplyTo(value);
                    }
                    catch(Asn1Codec.MailException e)
                    {
                      throw new IPWorksSmtpException(e);
                    }
                  }
        }
		/// <summary>
/// Return-Path address to be used for sending email.
        /// </summary>
		[Browsable(true)]
		[DefaultValue("")]
		[Category("SMTP")]
		[Description("Sets the Return-Path to be used for sending email.")]
		public string ReturnPath {
                  get {
                    try
                    {
                      // Forwards to the session's ReturnPath value, which the constructor sets to
                      // empty.
                      return this.obj.GetReturnPath();
                    }
                    catch(Asn1Codec.MailException e)
                    {
                      throw new IPWorksSmtpException(e);
                    }
                  }
                  set {
                    try
                    {
                      this.obj.SetReturnPath(value);
                    }
                    catch(Asn1Codec.MailException e)
                    {
                      throw new IPWorksSmtpException(e);
                    }
                  }
        }
		/// <summary>
/// A comma separated list of addresses for destinations (required).
        /// </summary>
		[Browsable(true)]
		[DefaultValue("")]
		[Category("SMTP")]
		[Description("A comma separated list of addresses for destinations (required).")]
		public string SendTo {
                  get {
                    try
                    {
                      // SendTo is stored in the session's ToAddresses value.
                      return this.obj.GetToAddresses();
                    }
                    catch(Asn1Codec.MailException e)
                    {
                      throw new IPWorksSmtpException(e);
                    }
                  }
                  set {
                    try
                    {
                      this.obj.SetToAddresses(value);
                    }
                    catch(Asn1Codec.MailException e)
                    {
                      throw new IPWorksSmtpException(e);
                    }
                  }
        }
		/// <summary>
/// Sensitivity of the mail message (optional).
        /// </summary>
		[Browsable(true)]
		[DefaultValue(SmtpSensitivities.esUnspecified)]
		[Category("SMTP")]
		[Description("Sensitivity of the mail message (optional).")]
		public SmtpSensitivities Sensitivity {
                  get {
                    try
                    {
                      // Same unchecked enum cast over the session's Sensitivity value.
                      return  (SmtpSensitivities)(this.obj.GetSensitivity());
                    }
                    catch(Asn1Codec.MailException e)
                    {
                      throw new IPWorksSmtpException(e);
                    }
                  }
                  set {
                    try
                    {
                      this.obj.SetSensitivity((int) value);
                    }
                    catch(Asn1Codec.MailException e)
                    {
                      throw new IPWorksSmtpException(e);
                    }
                  }
        }
		/// <summary>
/// Server certificate that is accepted unconditionally when it matches.
        /// </summary>
		[Category("SMTP")]
		[Description("Instructs the component to unconditionally accept the server certificate that matches the supplied certificate.")]
		public Certificate SSLAcceptServerCert {
                  get {
                    try
                    {
                      // Each get wraps the session's SslCertificate in a new Certificate, and a
                      // null from the session stays null.
                      Asn1Codec.Certificate2 q = this.obj.GetSslCertificate();
                      return q != null ? new Certificate(q) : null;
                    }
                    catch(Asn1Codec.MailException e) { throw new IPWorksSmtpException(e); }
                  }
                  set {
                    try
                    {
                      // The certificate to accept is stored through SetSslCertificate; null clears
                      // it.
                      this.obj.SetSslCertificate(value != null ? value.Unwrap() : null);
                    }
                    catch(Asn1Codec.MailException e) { throw new IPWorksSmtpException(e); }
                  }
        }
        /// <summary>
        /// Lets the designer write SSLAcceptServerCert only when a certificate is set.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        bool ShouldSerializeSSLAcceptServerCert(){ return this.SSLAcceptServerCert!=null; }
		/// <summary>
/// Certificate the client uses during secure sessions.
        /// </summary>
		[Category("SMTP")]
		[Description("The certificate to be used during SSL negotiation.")]
		public Certificate SSLCert {
                  get {
                    try
                    {
                      // The client certificate is read through the session's GetState and wrapped
                      // in a new Certificate on each get.
                      Asn1Codec.Certificate2 q = this.obj.GetState();
                      return q != null ? new Certificate(q) : null;
                    }
                    catch(Asn1Codec.MailException e) { throw new IPWorksSmtpException(e); }
                  }
                  set {
                    try
                    {
                      // SetState on the session receives the unwrapped certificate, or null to
                      // clear it.
                      this.obj.SetState(value != null ? value.Unwrap() : null);
                    }
                    catch(Asn1Codec.MailException e) { throw new IPWorksSmtpException(e); }
                  }
        }
        /// <summary>
        /// Lets the designer write SSLCert only when a certificate is set.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        bool ShouldSerializeSSLCert(){ return this.SSLCert!=null; }
		/// <summary>
/// A switch for secure communication (TLS/SSL).
        /// </summary>
		[Browsable(true)]
		[DefaultValue(false)]
		[Category("SMTP")]
		[Description("Whether TLS/SSL is enabled.")]
		public bool SSLEnabled {
                  get {
                    try
                    {
                      // Reports the session's TLS/SSL flag.
                      return this.obj.IsSslEnabled();
                    }
                    catch(Asn1Codec.MailException e)
                    {
                      throw new IPWorksSmtpException(e);
                    }
                  }
                  set {
                    try
                    {
                      // Changes the TLS/SSL flag on the session; SSLStartMode is a separate value
                      // and this setter does not change it.
                      this.obj.SetSslEnabled(value);
                    }
                    catch(Asn1Codec.MailException e)
                    {
                      throw new IPWorksSmtpException(e);
                    }
                  }
        }
		/// <summary>
/// The server certificate for the last established connection.
        /// </summary>
		[Category("SMTP")]
		[Description("The server certificate for the last established connection.")]
		public Certificate SSLServerCert {
                  get {
                    try
                    {
                      // Read-only: this is the certificate the server presented on the last
                      // connection, as kept by the session.
                      Asn1Codec.Certificate2 q = this.obj.GetServerCertificate();
                      return q != null ? new Certificate(q) : null;
                    }
                    catch(Asn1Codec.MailException e) { throw new IPWorksSmtpException(e); }
                  }
        }
        /// <summary>
        /// Always false, so the designer never writes this read-only value.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        bool ShouldSerializeSSLServerCert(){ return false; }
		/// <summary>
/// This determines how the component starts the SSL negotiation.
        /// </summary>
		[Browsable(true)]
		[DefaultValue(SmtpSSLStartModes.sslNone)]
		[Category("SMTP")]
		[Description("Determines how the component starts the SSL negotiation.")]
		public SmtpSSLStartModes SSLStartMode {
                  get {
                    try
                    {
                      // Same unchecked enum cast over the session's SslMode value.
                      return  (SmtpSSLStartModes)(this.obj.GetSslMode());
                    }
                    catch(Asn1Codec.MailException e)
                    {
                      throw new IPWorksSmtpException(e);
                    }
                  }
                  set {
                    try
                    {
                      // The enum's integer value goes to SetSslMode, the same call the constructor
                      // uses to set the starting mode.
                      this.obj.SetSslMode((int) value);
                    }
                    catch(Asn1Codec.MailException e)
                    {
                      throw new IPWorksSmtpException(e);
                    }
                  }
        }
		/// <summary>
/// The subject of the mail message (optional).
        /// </summary>
		[Browsable(true)]
		[DefaultValue("")]
		[Category("SMTP")]
		[Description("The subject of the mail message (optional).")]
		public string Subject {
                  get {
                    try
                    {
                      // Forwards to the session's Subject value, which the constructor sets to
                      // empty.
                      return this.obj.GetSubject();
                    }
                    catch(Asn1Codec.MailException e)
                    {
                      throw new IPWorksSmtpException(e);
                    }
                  }
                  set {
                    try
                    {
                      this.obj.SetSubject(value);
                    }
                    catch(Asn1Codec.MailException e)
                    {
                      throw new IPWorksSmtpException(e);
                    }
                  }
        }
		/// <summary>
/// Timeout for the component.
        /// </summary>
		[Browsable(true)]
		[DefaultValue(60)]
		[Category("SMTP")]
		[Description("A timeout for the component.")]
		public int Timeout {
                  get {
                    try
                    {
                      // Timeout is stored in the session's TimeoutCount value; 60 is set in the
                      // constructor.
                      return this.obj.GetTimeoutCount();
                    }
                    catch(Asn1Codec.MailException e)
                    {
                      throw new IPWorksSmtpException(e);
                    }
                  }
                  set {
                    try
                    {
                      this.obj.SetTimeoutCount(value);
                    }
                    catch(Asn1Codec.MailException e)
                    {
                      throw new IPWorksSmtpException(e);
                    }
                  }
        }
		/// <summary>
/// A user identifier to login as in the mail server.
        /// </summary>
		[Browsable(true)]
		[DefaultValue("")]
		[Category("SMTP")]
		[Description("A user identifier to login as in the MailServer .")]
		public string User {
                  get {
                    try
                    {
                      // The user name is read through GetUserName8 and written through
                      // SetUserName7 on the session.
                      return this.obj.GetUserName8();
                    }
                    catch(Asn1Codec.MailException e)
                    {
                      throw new IPWorksSmtpException(e);
                    }
                  }
                  set {
                    try
                    {
                      this.obj.SetUserName7(value);
                    }
                    catch(Asn1Codec.MailException e)
                    {
                      throw new IPWorksSmtpException(e);
                    }
                  }
        }
    
        /// <summary>
        /// Sets or returns the current configuration settings.
        /// </summary>
        public string Config(string configurationString)
        {
            // These exact, case-sensitive keys are answered here without touching the session or
            // the license state; all other strings go to ApplyConfig below.
            if (configurationString == "NodeID")
            {
		return Asn1Codec.NodeIdentity.
GetNodeId();
            }
            if (configurationString == "BuildInfo")
            {
				return "20.0.8131";
			}
			if (configurationString == "MajorVersion")
			{
				return "20";
			} if (configurationString == "LicenseInfo")
{
  // LicenseInfo uses the stored key as it is, and is answered before the license check below.
  return Asn1Codec.LicenseManager.
GetLicenseInfo(23, typeof(Smtp), this.rtk, "");
}
      // Any other configuration call triggers the one-time license check first, the same way the
      // methods do.
      if (!this.rtk_pass)
      {
        DoLicenseCheck();
        this.rtk_pass = true;
      }
            try
            {
                // Both setting and reading go through ApplyConfig, which returns the session's
                // answer as a string.
                return obj.ApplyConfig(configurationString);
            }
            catch(Asn1Codec.MailException e)
            {
                throw new IPWorksSmtpException(e);
            }
        }
//Methods
//These are provided to wrap common functionality and provide
//access to standard methods.
public void Connect() {
      // Each synchronous method starts with this one-time check; after it runs, rtk_pass keeps
      // later calls from repeating it.
      if (!rtk_pass)
      {
        DoLicenseCheck();
        rtk_pass = true;
      }
  try
  {
    // Runs on the caller's thread. A MailException is rethrown as the component's exception type,
    // while event handlers may run during the call through the Fire methods.
    obj.Connect();
  }
  catch(Asn1Codec.MailException e)
  {
    throw new IPWorksSmtpException(e);
  }
}

/// <summary>
/// Name of the Async call that is still running, or empty when none is. Only the Async methods read
/// or set it, so it allows at most one of them at a time and does not block the synchronous
/// methods.
/// </summary>
private string asyncMethodName = "";
/// <summary>
/// Returns a thread-pool task that does not fault on a MailException. The error reaches callers
/// only through ConnectCompleted, so awaiting the task alone does not show a failure.
/// </summary>
public Task ConnectAsync() {
      if (!rtk_pass)
      {
        DoLicenseCheck();
        rtk_pass = true;
      }
      // The check happens on the calling thread before any task starts. A second Async call, of
      // any kind, throws InvalidOperationException until the running one has reached its finally
      // block.
      if (asyncMethodName.Length > 0)
        throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
      // Set before Task.Run so that a second call made straight after this one already sees the
      // guard.
      asyncMethodName = "ConnectAsync";
  return Task.Run(() => {
    // Holds a MailException caught inside the task; it stays null on success, so the Completed
    // args carry no error.
    MailException e = null;
    try
    {
      obj.Connect();
    }
    catch(MailException ex)
    {
      e = ex;
    }
    finally
    {
      // Cleared before the Completed event is raised, so a handler can start another Async call
      // right away. The finally also runs when a non-MailException escapes, which clears the guard
      // and lets the task fault.
      asyncMethodName = "";
      // With no subscriber, a caught MailException is dropped and the task still completes
      // successfully.
      if (ConnectCompleted!=null){
        SmtpAsyncCompletedEventArgs e2 = new SmtpAsyncCompletedEventArgs();
        if (e!=null)
        {
        e2._ErrorCode = e.ErrorCode();
        e2._Description = e.GetDescription();
        }
        // Raised on the thread-pool thread that ran the call, not on the thread that started it.
        ConnectCompleted(this, e2);
      } }
  });
}
/// <summary>
/// Synchronous counterpart of DisconnectAsync; a MailException is rethrown as the component's
/// exception type.
/// </summary>
public void Disconnect() {
      if (!rtk_pass)
      {
        DoLicenseCheck();
        rtk_pass = true;
      }
  try
  {
    obj.Disconnect();
  }
  catch(Asn1Codec.MailException e)
  {
    throw new IPWorksSmtpException(e);
  }
}

/// <summary>
/// Same single-call guard and error reporting as ConnectAsync, with errors reported through
/// DisconnectCompleted.
/// </summary>
public Task DisconnectAsync() {
      if (!rtk_pass)
      {
        DoLicenseCheck();
        rtk_pass = true;
      }
      if (asyncMethodName.Length > 0)
        throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
      asyncMethodName = "DisconnectAsync";
  return Task.Run(() => {
    MailException e = null;
    try
    {
      obj.Disconnect();
    }
    catch(MailException ex)
    {
      e = ex;
    }
    finally
    {
      asyncMethodName = "";
      if (DisconnectCompleted!=null){
        SmtpAsyncCompletedEventArgs e2 = new SmtpAsyncCompletedEventArgs();
        if (e!=null)
        {
        e2._ErrorCode = e.ErrorCode();
        e2._Description = e.GetDescription();
        }
        DisconnectCompleted(this, e2);
      } }
  });
}
/// <summary>
/// Calls the session's WaitBriefly on the caller's thread.
/// </summary>
public void DoEvents() {
      if (!rtk_pass)
      {
        DoLicenseCheck();
        rtk_pass = true;
      }
  try
  {
    obj.WaitBriefly();
  }
  catch(Asn1Codec.MailException e)
  {
    throw new IPWorksSmtpException(e);
  }
}
/// <summary>
/// Sends the address to the session's ExpandAddress; the method itself returns nothing.
/// </summary>
public void Expand(string emailAddress) {
      if (!rtk_pass)
      {
        DoLicenseCheck();
        rtk_pass = true;
      }
  try
  {
    obj.ExpandAddress(emailAddress);
  }
  catch(Asn1Codec.MailException e)
  {
    throw new IPWorksSmtpException(e);
  }
}

/// <summary>
/// emailAddress is captured by the lambda and used when the task runs; errors reach callers only
/// through ExpandCompleted.
/// </summary>
public Task ExpandAsync(string emailAddress) {
      if (!rtk_pass)
      {
        DoLicenseCheck();
        rtk_pass = true;
      }
      if (asyncMethodName.Length > 0)
        throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
      asyncMethodName = "ExpandAsync";
  return Task.Run(() => {
    MailException e = null;
    try
    {
      obj.ExpandAddress(emailAddress);
    }
    catch(MailException ex)
    {
      e = ex;
    }
    finally
    {
      asyncMethodName = "";
      if (ExpandCompleted!=null){
        SmtpAsyncCompletedEventArgs e2 = new SmtpAsyncCompletedEventArgs();
        if (e!=null)
        {
        e2._ErrorCode = e.ErrorCode();
        e2._Description = e.GetDescription();
        }
        ExpandCompleted(this, e2);
      } }
  });
}
/// <summary>
/// Not guarded by asyncMethodName, so it can be called while an Async call is running.
/// </summary>
public void Interrupt() {
      if (!rtk_pass)
      {
        DoLicenseCheck();
        rtk_pass = true;
      }
  try
  {
    obj.Interrupt();
  }
  catch(Asn1Codec.MailException e)
  {
    throw new IPWorksSmtpException(e);
  }
}
/// <summary>
/// Passes the directory straight to SendQueuedFiles; this wrapper does not check the path.
/// </summary>
public void ProcessQueue(string queueDir) {
      if (!rtk_pass)
      {
        DoLicenseCheck();
        rtk_pass = true;
      }
  try
  {
    obj.SendQueuedFiles(queueDir);
  }
  catch(Asn1Codec.MailException e)
  {
    throw new IPWorksSmtpException(e);
  }
}

/// <summary>
/// Same single-call guard as the other Async methods, with errors reported through
/// ProcessQueueCompleted.
/// </summary>
public Task ProcessQueueAsync(string queueDir) {
      if (!rtk_pass)
      {
        DoLicenseCheck();
        rtk_pass = true;
      }
      if (asyncMethodName.Length > 0)
        throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
      asyncMethodName = "ProcessQueueAsync";
  return Task.Run(() => {
    MailException e = null;
    try
    {
      obj.SendQueuedFiles(queueDir);
    }
    catch(MailException ex)
    {
      e = ex;
    }
    finally
    {
      asyncMethodName = "";
      if (ProcessQueueCompleted!=null){
        SmtpAsyncCompletedEventArgs e2 = new SmtpAsyncCompletedEventArgs();
        if (e!=null)
        {
        e2._ErrorCode = e.ErrorCode();
        e2._Description = e.GetDescription();
        }
        ProcessQueueCompleted(this, e2);
      } }
  });
}
/// <summary>
/// Returns the string that EnqueueMessage produces for the given queue directory.
/// </summary>
public string Queue(string queueDir) {
      if (!rtk_pass)
      {
        DoLicenseCheck();
        rtk_pass = true;
      }
  try
  {
    return obj.EnqueueMessage(queueDir);
  }
  catch(Asn1Codec.MailException e)
  {
    throw new IPWorksSmtpException(e);
  }
}

/// <summary>
/// Unlike the other Async methods this one returns a value, and a failure shows up as a null result
/// instead of a faulted task.
/// </summary>
public Task<string> QueueAsync(string queueDir) {
      if (!rtk_pass)
      {
        DoLicenseCheck();
        rtk_pass = true;
      }
      if (asyncMethodName.Length > 0)
        throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
      asyncMethodName = "QueueAsync";
  return Task.Run(() => {
    MailException e = null;
    // Starts as null and stays null when EnqueueMessage throws a MailException.
    string retval = null;
    try
    {
      retval = obj.EnqueueMessage(queueDir);
      // On success the task returns from here; the finally below still runs first, clearing the
      // guard and raising QueueCompleted before the result is seen by the caller.
      return retval;
    }
    catch(MailException ex)
    {
      e = ex;
    }
    finally
    {
      asyncMethodName = "";
      if (QueueCompleted!=null){
        SmtpAsyncCompletedEventArgs e2 = new SmtpAsyncCompletedEventArgs();
        if (e!=null)
        {
        e2._ErrorCode = e.ErrorCode();
        e2._Description = e.GetDescription();
        }
        QueueCompleted(this, e2);
      } }
      // Reached only after a caught MailException, so the task completes with null; QueueCompleted
      // is the only place the error code and description appear.
      return retval;
  });
}
/// <summary>
/// Calls the session's Reset.
/// </summary>
public void Reset() {
      if (!rtk_pass)
      {
        DoLicenseCheck();
        rtk_pass = true;
      }
  try
  {
    obj.Reset();
  }
  catch(Asn1Codec.MailException e)
  {
    throw new IPWorksSmtpException(e);
  }
}
/// <summary>
/// Calls the session's ResetSession5.
/// </summary>
public void ResetHeaders() {
      if (!rtk_pass)
      {
        DoLicenseCheck();
        rtk_pass = true;
      }
  try
  {
    obj.ResetSession5();
  }
  catch(Asn1Codec.MailException e)
  {
    throw new IPWorksSmtpException(e);
  }
}
/// <summary>
/// Calls the session's Send on the caller's thread; transfer and status events may fire during the
/// call.
/// </summary>
public void Send() {
      if (!rtk_pass)
      {
        DoLicenseCheck();
        rtk_pass = true;
      }
  try
  {
    obj.Send();
  }
  catch(Asn1Codec.MailException e)
  {
    throw new IPWorksSmtpException(e);
  }
}

/// <summary>
/// Thread-pool version of Send; errors reach callers only through SendCompleted.
/// </summary>
public Task SendAsync() {
      if (!rtk_pass)
      {
        DoLicenseCheck();
        rtk_pass = true;
      }
      if (asyncMethodName.Length > 0)
        throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
      asyncMethodName = "SendAsync";
  return Task.Run(() => {
    MailException e = null;
    try
    {
      obj.Send();
    }
    catch(MailException ex)
    {
      e = ex;
    }
    finally
    {
      asyncMethodName = "";
      if (SendCompleted!=null){
        SmtpAsyncCompletedEventArgs e2 = new SmtpAsyncCompletedEventArgs();
        if (e!=null)
        {
        e2._ErrorCode = e.ErrorCode();
        e2._Description = e.GetDescription();
        }
        SendCompleted(this, e2);
      } }
  });
}
/// <summary>
/// Calls the session's SendAndMail.
/// </summary>
public void SendToTerminalAndEmail() {
      if (!rtk_pass)
      {
        DoLicenseCheck();
        rtk_pass = true;
      }
  try
  {
    obj.SendAndMail();
  }
  catch(Asn1Codec.MailException e)
  {
    throw new IPWorksSmtpException(e);
  }
}

/// <summary>
/// Same guard and reporting pattern, with errors reported through SendToTerminalAndEmailCompleted.
/// </summary>
public Task SendToTerminalAndEmailAsync() {
      if (!rtk_pass)
      {
        DoLicenseCheck();
        rtk_pass = true;
      }
      if (asyncMethodName.Length > 0)
        throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
      asyncMethodName = "SendToTerminalAndEmailAsync";
  return Task.Run(() => {
    MailException e = null;
    try
    {
      obj.SendAndMail();
    }
    catch(MailException ex)
    {
      e = ex;
    }
    finally
    {
      asyncMethodName = "";
      if (SendToTerminalAndEmailCompleted!=null){
        SmtpAsyncCompletedEventArgs e2 = new SmtpAsyncCompletedEventArgs();
        if (e!=null)
        {
        e2._ErrorCode = e.ErrorCode();
        e2._Description = e.GetDescription();
        }
        SendToTerminalAndEmailCompleted(this, e2);
      } }
  });
}
/// <summary>
/// Calls the session's SendToTerminals.
/// </summary>
public void SendToTerminalOnly() {
      if (!rtk_pass)
      {
        DoLicenseCheck();
        rtk_pass = true;
      }
  try
  {
    obj.SendToTerminals();
  }
  catch(Asn1Codec.MailException e)
  {
    throw new IPWorksSmtpException(e);
  }
}

/// <summary>
/// Same guard and reporting pattern, with errors reported through SendToTerminalOnlyCompleted.
/// </summary>
public Task SendToTerminalOnlyAsync() {
      if (!rtk_pass)
      {
        DoLicenseCheck();
        rtk_pass = true;
      }
      if (asyncMethodName.Length > 0)
        throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
      asyncMethodName = "SendToTerminalOnlyAsync";
  return Task.Run(() => {
    MailException e = null;
    try
    {
      obj.SendToTerminals();
    }
    catch(MailException ex)
    {
      e = ex;
    }
    finally
    {
      asyncMethodName = "";
      if (SendToTerminalOnlyCompleted!=null){
        SmtpAsyncCompletedEventArgs e2 = new SmtpAsyncCompletedEventArgs();
        if (e!=null)
        {
        e2._ErrorCode = e.ErrorCode();
        e2._Description = e.GetDescription();
        }
        SendToTerminalOnlyCompleted(this, e2);
      } }
  });
}
/// <summary>
/// Calls the session's SendOrMail.
/// </summary>
public void SendToTerminalOrEmail() {
      if (!rtk_pass)
      {
        DoLicenseCheck();
        rtk_pass = true;
      }
  try
  {
    obj.SendOrMail();
  }
  catch(Asn1Codec.MailException e)
  {
    throw new IPWorksSmtpException(e);
  }
}

/// <summary>
/// Same guard and reporting pattern, with errors reported through SendToTerminalOrEmailCompleted.
/// </summary>
public Task SendToTerminalOrEmailAsync() {
      if (!rtk_pass)
      {
        DoLicenseCheck();
        rtk_pass = true;
      }
      if (asyncMethodName.Length > 0)
        throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
      asyncMethodName = "SendToTerminalOrEmailAsync";
  return Task.Run(() => {
    MailException e = null;
    try
    {
      obj.SendOrMail();
    }
    catch(MailException ex)
    {
      e = ex;
    }
    finally
    {
      asyncMethodName = "";
      if (SendToTerminalOrEmailCompleted!=null){
        SmtpAsyncCompletedEventArgs e2 = new SmtpAsyncCompletedEventArgs();
        if (e!=null)
        {
        e2._ErrorCode = e.ErrorCode();
        e2._Description = e.GetDescription();
        }
        SendToTerminalOrEmailCompleted(this, e2);
      } }
  });
}
/// <summary>
/// Wraps the Stream with StreamAdapter.FromStream and attaches it to the session.
/// </summary>
public void SetMessageStream(Stream messageStream) {
      if (!rtk_pass)
      {
        DoLicenseCheck();
        rtk_pass = true;
      }
  try
  {
    obj.AttachStream(StreamAdapter.FromStream(messageStream));
  }
  catch(Asn1Codec.MailException e)
  {
    throw new IPWorksSmtpException(e);
  }
}

/// <summary>
/// The stream is captured by the lambda and wrapped only when the task runs, so it has to be open
/// and usable until the task has started.
/// </summary>
public Task SetMessageStreamAsync(Stream messageStream) {
      if (!rtk_pass)
      {
        DoLicenseCheck();
        rtk_pass = true;
      }
      if (asyncMethodName.Length > 0)
        throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
      asyncMethodName = "SetMessageStreamAsync";
  return Task.Run(() => {
    MailException e = null;
    try
    {
      obj.AttachStream(StreamAdapter.FromStream(messageStream));
    }
    catch(MailException ex)
    {
      e = ex;
    }
    finally
    {
      asyncMethodName = "";
      if (SetMessageStreamCompleted!=null){
        SmtpAsyncCompletedEventArgs e2 = new SmtpAsyncCompletedEventArgs();
        if (e!=null)
        {
        e2._ErrorCode = e.ErrorCode();
        e2._Description = e.GetDescription();
        }
        SetMessageStreamCompleted(this, e2);
      } }
  });
}
/// <summary>
/// Calls the session's VerifyAddress with the given address, which it passes unchanged.
/// </summary>
public void Verify(string emailAddress) {
      if (!rtk_pass)
      {
        DoLicenseCheck();
        rtk_pass = true;
      }
  try
  {
    obj.VerifyAddress(emailAddress);
  }
  catch(Asn1Codec.MailException e)
  {
    throw new IPWorksSmtpException(e);
  }
}

/// <summary>
/// Same guard and reporting pattern, with errors reported through VerifyCompleted.
/// </summary>
public Task VerifyAsync(string emailAddress) {
      if (!rtk_pass)
      {
        DoLicenseCheck();
        rtk_pass = true;
      }
      if (asyncMethodName.Length > 0)
        throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
      asyncMethodName = "VerifyAsync";
  return Task.Run(() => {
    MailException e = null;
    try
    {
      obj.VerifyAddress(emailAddress);
    }
    catch(MailException ex)
    {
      e = ex;
    }
    finally
    {
      asyncMethodName = "";
      if (VerifyCompleted!=null){
        SmtpAsyncCompletedEventArgs e2 = new SmtpAsyncCompletedEventArgs();
        if (e!=null)
        {
        e2._ErrorCode = e.ErrorCode();
        e2._Description = e.GetDescription();
        }
        VerifyCompleted(this, e2);
      } }
  });
}


/// <summary>
/// An explicit static constructor, even an empty one, makes the runtime run type initialisation at
/// first use instead of earlier; IsAndroid and UIAssembly keep their defaults of false and null.
/// </summary>
static Smtp(){ 
}
    }
}
