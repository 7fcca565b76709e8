/*
 * Wraps an XMPP chat agent as a designer component: the constructor builds one XmppAgent, and
 * nearly every property, method and event here forwards to it. Method calls pass a one-time
 * licence gate, go to the agent, and have any agent MailException turned into the component's own
 * exception type. Callbacks come back through the public Fire methods, which fill event-argument
 * objects, run user handlers and copy in-out flags back through one-element arrays. The Async
 * methods share one name slot, asyncMethodName, so only one can run per instance, and each one
 * reports through its own Completed event.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using Support;
using Asn1Codec;

namespace nsoftware.IPWorks
{
	/// <summary>
	/// Component wrapper that forwards every property and method to an XmppAgent and receives its
	/// callbacks through IChatEvents and ISslEvents. Agent failures surface as MailException and
	/// are rethrown to callers as IPWorksXmppException.
	/// </summary>
	public class Xmpp : Component, IChatEvents, ISslEvents
	{
		/// <summary>
		/// The one agent behind this component. It is created in the constructor, never replaced,
		/// and disposed in MyDispose. The field still holds it afterwards, so a member called after
		/// Dispose still reaches that disposed agent.
		/// </summary>
		private XmppAgent obj;

		/// <summary>
		/// Holds only the first lock object. If SyncRoot is set later, the agent uses the new
		/// object while this field keeps the old one, so code outside the agent should read
		/// SyncRoot instead.
		/// </summary>
		private object syncObj;
		/// <summary>
		/// Runtime key string. The string constructor or the RuntimeLicense setter sets it, the
		/// RuntimeLicense getter fills it on demand, and DoLicenseCheck and Config read it for the
		/// LicenseInfo key.
		/// </summary>
		private String rtk; 
		/// <summary>
		/// Once this is true, no later public call runs the licence check again for this instance.
		/// </summary>
		private bool rtk_pass;		//to do licensecheck only once per instance (instead of each method call)
		
		private static bool IsAndroid;
     	private static Assembly UIAssembly;
     	private Object uiContext;
		
	  /// <summary>
	  /// Both of these constructors pass an empty key, so the licence check is put off until the
	  /// first public method call.
	  /// </summary>
	  public Xmpp() : this("") { }

      /// <summary>
      /// The chained empty-key constructor runs first, so the agent already exists with its start
      /// values before uiContext is stored.
      /// </summary>
      public Xmpp(Object context): this("")
      {
      	this.uiContext = context;
      }

      /// <summary>
      /// Empty means no Async call is running. Each of the twenty Async methods tests only the
      /// length, so any running call blocks all of them, not only another call with the same name.
      /// </summary>
      private string asyncMethodName = "";
		/// <summary>
		/// A non-empty key is checked right away. With a null or empty key, the check runs on the
		/// first public method instead.
		/// </summary>
		public Xmpp(String rtk)
		{

			// If a setter throws a MailException, the catch below ignores it. The setters after
			// the failing one are then skipped, and those agent values stay at whatever the agent
			// started with.
			try {
				// The same lock object is handed to the agent, so that SyncRoot and the agent's
				// own locking refer to one object.
				syncObj = new object();
				obj = new XmppAgent((IChatEvents)this, syncObj);
				// These start values match the DefaultValue attributes on the matching properties,
				// so designer serialization leaves them out.
				obj.SetResourceOwner("");
				obj.SetAuthMethods("*");
				obj.SetPort4(5222);
				obj.SetServer("");
				obj.SetAppId("");
				obj.SetFilePath("");
				obj.SetMessageBody("");
				obj.SetPassword("");
				obj.SetResource("IPWorks XMPP Agent");
				obj.SetServerName("");
				obj.SetSslMode(3);
				obj.SetTimeoutCount(60);
				obj.SetUser("");
				obj.SetDomain("");

			
			}
			catch (MailException) {
				;
			}
			// When a key is given, rtk_pass becomes true right after the check, even if
			// DoLicenseCheck caught a failure, so no later method on this instance checks again.
			if (rtk != null && rtk.Length > 0)
			{
				this.rtk = rtk;
				DoLicenseCheck();
				rtk_pass = true;
			}
		}

		/// <summary>
		/// Disposes the agent whatever the disposing flag is, because Dispose(bool) calls it on
		/// every path.
		/// </summary>
		private void MyDispose()
		{
			obj.Dispose();
		}

		/// <summary>
		/// base.Dispose runs in the finally block, so the component is still released if disposing
		/// the agent throws.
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

		/// <summary>
		/// Checks the current rtk for this type. The caller sets rtk_pass afterwards. On a caught
		/// failure this method also sets it, after passing the message and product name to
		/// ShowTrialDialog.
		/// </summary>
		private void DoLicenseCheck()
		{
			try{
				// A LicenseException is caught here and does not reach the caller.
				LicenseManager.Check(0x46, typeof(Xmpp), rtk);
			}
			catch(LicenseException ne) {
				String productName = "IPWorks 2020 (Xmpp)";
                String errorDescription = ne.Message;
                ShowTrialDialog(errorDescription, productName);
                // Setting the flag inside the catch makes a failed check count as done, so the
                // next public call does not repeat it.
                rtk_pass = true;
			}
		}
		
		private void ShowTrialDialog(String error, String title)
		{
		}

		[DefaultValue(""), Category("XMPP")]
		[Description("Runtime license key (derived automatically from the development license).")]
		public string RuntimeLicense
		{
			// A non-empty key is returned as is. Otherwise a key is requested once and cached in
			// rtk. Any failure yields an empty string, never null.
			get
			{
				// A cached key skips the request, whether it came from a constructor, the setter
				// or an earlier get. An empty string counts as no key and triggers a request.
				if(rtk != null && rtk.Length > 0)
					return rtk;
				try {
					int ret_code = 0;
					rtk = LicenseManager.GetRuntimeKey(0x46, typeof(Xmpp), ref ret_code);
				}
				catch (Exception) {;}
				// Example: if GetRuntimeKey throws while rtk is null, rtk stays null and this
				// falls through to the empty string. If rtk was empty, the empty string is
				// returned here.
				if (rtk != null)
					return rtk;
				return "";
			}
			// A null or empty value leaves the key unchanged. The value "-" clears the key, so the
			// next get asks the licence manager again.
			set
			{
				if (value != null && value.Length > 0)
				{
					rtk = value;
				}
				// Example: for "-" the first branch stores "-", and this branch then replaces it
				// with null, so the net effect is a cleared key.
				if (value == "-")
				{
					rtk = null;
				}
			}
		}

		[Description("Information about the component. Click to visit the product web page.")]
		[DefaultValue("IPWorks 2020 - www.components.example")]
		public string About
		{
			// The text is fixed in code and does not come from the agent.
			get
			{
				return "IPWorks 2020 [Build 8131]";
			}
			// Read-only in practice. The setter exists only so that designers can show the
			// property, and it ignores the value.
			set
			{
			}
		}

		[Description("This event is fired whenever a roster entry is updated.")]
		public event OnBuddyUpdateHandler OnBuddyUpdate;
		/// <summary>
		/// Every Fire method follows the same pattern. Nothing is built when no handler is
		/// attached. A handler exception is wrapped with code -1, reported through OnError, and
		/// then passed to the agent through RaiseError instead of propagating to the caller.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireBuddyUpdate(int buddyIdx)
		{
			// With no handler attached, the method returns without reading Charset or building
			// event arguments.
			if (OnBuddyUpdate != null) {
			XmppBuddyUpdateEventArgs e = new XmppBuddyUpdateEventArgs();
				// Charset is read from the agent on each firing, so handlers see the agent's
				// setting at that moment, not one cached when the handler was attached.
				e.Charset = obj.GetCharset();
			e._BuddyIdx = buddyIdx;
			try
			{
				OnBuddyUpdate(this, e);
				}
			catch(Exception ex) {
				// The original exception is kept inside the new MailException and its message is
				// added to the text, so the handler's own message reaches OnError and RaiseError.
				MailException _ne = new MailException(ex, -1, "An unhandled error occurred in the BuddyUpdate event handler: " + ex.Message);
			ReportEventError(_ne);
			obj.RaiseError(_ne);
				}
			}
		}

		[Description("This event is fired when a connection to the IM Server is completed.")]
		public event OnConnectedHandler OnConnected;
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireConnected(int statusCode, string description)
		{
			// statusCode and description go to the handler as the agent supplied them; this
			// wrapper does not inspect them.
			if (OnConnected != null) {
			XmppConnectedEventArgs e = new XmppConnectedEventArgs();
				e.Charset = obj.GetCharset();
			e._StatusCode = statusCode;
			e._Description = description;
			try
			{
				OnConnected(this, e);
				}
			catch(Exception ex) {
				MailException _ne = new MailException(ex, -1, "An unhandled error occurred in the Connected event handler: " + ex.Message);
			ReportEventError(_ne);
			obj.RaiseError(_ne);
				}
			}
		}

		[Description("Fired to indicate changes in connection state.")]
		public event OnConnectionStatusHandler OnConnectionStatus;
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireConnectionStatus(string connectionEvent, int statusCode, string description)
		{
			// Carries three values from the agent, the connection event text plus a code and a
			// description, without translating any of them.
			if (OnConnectionStatus != null) {
			XmppConnectionStatusEventArgs e = new XmppConnectionStatusEventArgs();
				e.Charset = obj.GetCharset();
			e._ConnectionEvent = connectionEvent;
			e._StatusCode = statusCode;
			e._Description = description;
			try
			{
				OnConnectionStatus(this, e);
				}
			catch(Exception ex) {
				MailException _ne = new MailException(ex, -1, "An unhandled error occurred in the ConnectionStatus event handler: " + ex.Message);
			ReportEventError(_ne);
			obj.RaiseError(_ne);
				}
			}
		}

		[Description("This event is fired when the chat service connection is lost.")]
		public event OnDisconnectedHandler OnDisconnected;
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireDisconnected(int statusCode, string description)
		{
			// Same shape as FireConnected. A handler failure here is reported like any other,
			// through OnError and then RaiseError.
			if (OnDisconnected != null) {
			XmppDisconnectedEventArgs e = new XmppDisconnectedEventArgs();
				e.Charset = obj.GetCharset();
			e._StatusCode = statusCode;
			e._Description = description;
			try
			{
				OnDisconnected(this, e);
				}
			catch(Exception ex) {
				MailException _ne = new MailException(ex, -1, "An unhandled error occurred in the Disconnected event handler: " + ex.Message);
			ReportEventError(_ne);
			obj.RaiseError(_ne);
				}
			}
		}

		[Description("Fired when a file transfer completes.")]
		public event OnEndTransferHandler OnEndTransfer;
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireEndTransfer(int direction, string fileId, string filename, bool success)
		{
			// success and the other values are read-only for the handler. Unlike StartTransfer,
			// nothing is copied back to the agent.
			if (OnEndTransfer != null) {
			XmppEndTransferEventArgs e = new XmppEndTransferEventArgs();
				e.Charset = obj.GetCharset();
			e._Direction = direction;
			e._FileId = fileId;
			e._Filename = filename;
			e._Success = success;
			try
			{
				OnEndTransfer(this, e);
				}
			catch(Exception ex) {
				MailException _ne = new MailException(ex, -1, "An unhandled error occurred in the EndTransfer event handler: " + ex.Message);
			ReportEventError(_ne);
			obj.RaiseError(_ne);
				}
			}
		}

		[Description("This event is fired when the server sends a protocol error message.")]
		public event OnErrorHandler OnError;
		/// <summary>
		/// Unlike the other Fire methods, a failing Error handler is not sent to ReportEventError.
		/// That would call the same handler again with the new error.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireError(int errorCode, string description)
		{
			if (OnError != null) {
			XmppErrorEventArgs e = new XmppErrorEventArgs();
				e.Charset = obj.GetCharset();
			e._ErrorCode = errorCode;
			e._Description = description;
			try
			{
				OnError(this, e);
				}
			catch(Exception ex) {
				MailException _ne = new MailException(ex, -1, "An unhandled error occurred in the Error event handler: " + ex.Message);
			// The failure still reaches the agent through RaiseError. It only skips the extra trip
			// through OnError that the other Fire methods make.
			obj.RaiseError(_ne);
				}
			}
		}

		[Description("This event is fired for IQ messages not normally supported by the component.")]
		public event OnIQHandler OnIQ;
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireIQ(string iq, string id, string from, string iqType, bool[] ignore)
		{
			// With no handler attached, ignore[0] is never read or written, so the agent keeps the
			// value it passed in.
			if (OnIQ != null) {
			XmppIQEventArgs e = new XmppIQEventArgs();
				e.Charset = obj.GetCharset();
			e._Iq = iq;
			e._Id = id;
			e._From = from;
			e._IqType = iqType;
			// The one-element array works as an in-out argument: its first item seeds Ignore, and
			// the handler's choice is written back after the call.
			e._Ignore = ignore[0];
			try
			{
				OnIQ(this, e);
				}
			catch(Exception ex) {
				MailException _ne = new MailException(ex, -1, "An unhandled error occurred in the IQ event handler: " + ex.Message);
			ReportEventError(_ne);
			obj.RaiseError(_ne);
				}
			// This copy-back also runs when the handler threw, so a value set before the exception
			// is kept.
			ignore[0] = e._Ignore;
			}
		}

		[Description("This event is fired upon receipt of a message.")]
		public event OnMessageInHandler OnMessageIn;
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireMessageIn(string messageId, string from, string domain, string resource, int messageType, string subject, string messageThread, string messageText, string messageHTML, string other)
		{
			if (OnMessageIn != null) {
			XmppMessageInEventArgs e = new XmppMessageInEventArgs();
				e.Charset = obj.GetCharset();
			// The ten values are copied into the event arguments as given, with no parsing or
			// checks.
			e._MessageId = messageId;
			e._From = from;
			e._Domain = domain;
			e._Resource = resource;
			e._MessageType = messageType;
			e._Subject = subject;
			e._MessageThread = messageThread;
			e._MessageText = messageText;
			e._MessageHTML = messageHTML;
			e._Other = other;
			try
			{
				OnMessageIn(this, e);
				}
			catch(Exception ex) {
				MailException _ne = new MailException(ex, -1, "An unhandled error occurred in the MessageIn event handler: " + ex.Message);
			ReportEventError(_ne);
			obj.RaiseError(_ne);
				}
			}
		}

		[Description("This event is fired for all protocol messages.")]
		public event OnPITrailHandler OnPITrail;
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FirePITrail(int direction, string pi)
		{
			if (OnPITrail != null) {
			XmppPITrailEventArgs e = new XmppPITrailEventArgs();
				e.Charset = obj.GetCharset();
			// direction and pi are passed through exactly as the agent supplied them.
			e._Direction = direction;
			e._Pi = pi;
			try
			{
				OnPITrail(this, e);
				}
			catch(Exception ex) {
				MailException _ne = new MailException(ex, -1, "An unhandled error occurred in the PITrail event handler: " + ex.Message);
			ReportEventError(_ne);
			obj.RaiseError(_ne);
				}
			}
		}

		[Description("This event is fired when the presence of a subscribed entity changes.")]
		public event OnPresenceHandler OnPresence;
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FirePresence(string user, string domain, string resource, int availability, string status)
		{
			if (OnPresence != null) {
			XmppPresenceEventArgs e = new XmppPresenceEventArgs();
				e.Charset = obj.GetCharset();
			// The user, domain and resource parts arrive separately and are stored separately;
			// this method does not join them into one id.
			e._User = user;
			e._Domain = domain;
			e._Resource = resource;
			e._Availability = availability;
			e._Status = status;
			try
			{
				OnPresence(this, e);
				}
			catch(Exception ex) {
				MailException _ne = new MailException(ex, -1, "An unhandled error occurred in the Presence event handler: " + ex.Message);
			ReportEventError(_ne);
			obj.RaiseError(_ne);
				}
			}
		}

		[Description("Fired when the component is ready to send data.")]
		public event OnReadyToSendHandler OnReadyToSend;
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireReadyToSend()
		{
			if (OnReadyToSend != null) {
			// No values come from the agent, so these event arguments carry only Charset.
			XmppReadyToSendEventArgs e = new XmppReadyToSendEventArgs();
				e.Charset = obj.GetCharset();
			try
			{
				OnReadyToSend(this, e);
				}
			catch(Exception ex) {
				MailException _ne = new MailException(ex, -1, "An unhandled error occurred in the ReadyToSend event handler: " + ex.Message);
			ReportEventError(_ne);
			obj.RaiseError(_ne);
				}
			}
		}

		[Description("Fired after the server presents its certificate to the client.")]
		public event OnSSLServerAuthenticationHandler OnSSLServerAuthentication;
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireSSLServerAuthentication(byte[] certEncoded, string certSubject, string certIssuer, string status, bool[] accept)
		{
			// With no handler, accept[0] is left as the agent passed it, so the agent's own choice
			// stands.
			if (OnSSLServerAuthentication != null) {
			XmppSSLServerAuthenticationEventArgs e = new XmppSSLServerAuthenticationEventArgs();
				e.Charset = obj.GetCharset();
			e._CertEncodedB = certEncoded;
			e._CertSubject = certSubject;
			e._CertIssuer = certIssuer;
			e._Status = status;
			e._Accept = accept[0];
			try
			{
				OnSSLServerAuthentication(this, e);
				}
			catch(Exception ex) {
				MailException _ne = new MailException(ex, -1, "An unhandled error occurred in the SSLServerAuthentication event handler: " + ex.Message);
			ReportEventError(_ne);
			obj.RaiseError(_ne);
				}
			// Copied back after the catch, so a handler that sets Accept and then throws still
			// hands that choice to the agent.
			accept[0] = e._Accept;
			}
		}

		[Description("Shows the progress of the secure connection.")]
		public event OnSSLStatusHandler OnSSLStatus;
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireSSLStatus(string message)
		{
			if (OnSSLStatus != null) {
			XmppSSLStatusEventArgs e = new XmppSSLStatusEventArgs();
				e.Charset = obj.GetCharset();
			// Only the message text is carried. A handler failure takes the same OnError and
			// RaiseError path as the other events.
			e._Message = message;
			try
			{
				OnSSLStatus(this, e);
				}
			catch(Exception ex) {
				MailException _ne = new MailException(ex, -1, "An unhandled error occurred in the SSLStatus event handler: " + ex.Message);
			ReportEventError(_ne);
			obj.RaiseError(_ne);
				}
			}
		}

		[Description("Fired when a file transfer begins.")]
		public event OnStartTransferHandler OnStartTransfer;
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireStartTransfer(int direction, string fileId, string user, string domain, string resource, string[] filename, string datetime, long size, bool[] accept)
		{
			// Two one-element arrays make filename and accept in-out. Both are read before the
			// handler runs and written back after it, whether or not it threw.
			if (OnStartTransfer != null) {
			XmppStartTransferEventArgs e = new XmppStartTransferEventArgs();
				e.Charset = obj.GetCharset();
			e._Direction = direction;
			e._FileId = fileId;
			e._User = user;
			e._Domain = domain;
			e._Resource = resource;
			e._Filename = filename[0];
			e._Datetime = datetime;
			e._Size = size;
			e._Accept = accept[0];
			try
			{
				OnStartTransfer(this, e);
				}
			catch(Exception ex) {
				MailException _ne = new MailException(ex, -1, "An unhandled error occurred in the StartTransfer event handler: " + ex.Message);
			ReportEventError(_ne);
			obj.RaiseError(_ne);
				}
			// With a handler attached, both slots are always overwritten. A handler that leaves
			// the values alone simply writes back the values it was given.
			filename[0] = e._Filename;
			accept[0] = e._Accept;
			}
		}

		[Description("This event fires when a subscription request is received.")]
		public event OnSubscriptionRequestHandler OnSubscriptionRequest;
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireSubscriptionRequest(string from, string domain, bool[] accept)
		{
			if (OnSubscriptionRequest != null) {
			XmppSubscriptionRequestEventArgs e = new XmppSubscriptionRequestEventArgs();
				e.Charset = obj.GetCharset();
			e._From = from;
			e._Domain = domain;
			// from and domain are read-only for the handler; only accept goes back to the agent.
			e._Accept = accept[0];
			try
			{
				OnSubscriptionRequest(this, e);
				}
			catch(Exception ex) {
				MailException _ne = new MailException(ex, -1, "An unhandled error occurred in the SubscriptionRequest event handler: " + ex.Message);
			ReportEventError(_ne);
			obj.RaiseError(_ne);
				}
			accept[0] = e._Accept;
			}
		}

		[Description("This event fires upon a complete information synchronization with the server.")]
		public event OnSyncHandler OnSync;
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireSync()
		{
			if (OnSync != null) {
			// Like ReadyToSend, this carries no values besides Charset.
			XmppSyncEventArgs e = new XmppSyncEventArgs();
				e.Charset = obj.GetCharset();
			try
			{
				OnSync(this, e);
				}
			catch(Exception ex) {
				MailException _ne = new MailException(ex, -1, "An unhandled error occurred in the Sync event handler: " + ex.Message);
			ReportEventError(_ne);
			obj.RaiseError(_ne);
				}
			}
		}

		[Description("Fired during file transfer.")]
		public event OnTransferHandler OnTransfer;
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireTransfer(int direction, string fileId, string filename, long bytesTransferred, int percentDone, byte[] text, bool[] cancel)
		{
			if (OnTransfer != null) {
			XmppTransferEventArgs e = new XmppTransferEventArgs();
				e.Charset = obj.GetCharset();
			e._Direction = direction;
			e._FileId = fileId;
			e._Filename = filename;
			// bytesTransferred is a long and percentDone an int, both copied as given. cancel is
			// the only value that goes back to the agent.
			e._BytesTransferred = bytesTransferred;
			e._PercentDone = percentDone;
			e._TextB = text;
			e._Cancel = cancel[0];
			try
			{
				OnTransfer(this, e);
				}
			catch(Exception ex) {
				MailException _ne = new MailException(ex, -1, "An unhandled error occurred in the Transfer event handler: " + ex.Message);
			ReportEventError(_ne);
			obj.RaiseError(_ne);
				}
			// With no handler, cancel[0] stays untouched, so only a handler can change it.
			cancel[0] = e._Cancel;
			}
		}


		/// <summary>
		/// Sends an event handler failure to the user's Error handler as an ordinary error with
		/// code -1. Charset is not set on these arguments, unlike in FireError.
		/// </summary>
		private void ReportEventError(MailException ce)
		{
			if (OnError != null)
			{
				XmppErrorEventArgs e = new XmppErrorEventArgs();
				// The Fire methods build these exceptions with code -1, so that is the code a
				// handler receives on this path.
				e._ErrorCode = ce.ErrorCode();
				e._Description = ce.GetDescription();
				// An exception thrown here is not caught. It leaves the Fire method's catch block
				// before RaiseError is reached.
				OnError(this, e);
			}
		}

		#region Async methods

		/// <summary>
		/// Each Async method raises its matching Completed event from the worker thread, not the
		/// caller's thread. ErrorCode and Description are set only when the agent threw.
		/// </summary>
		public event OnAddCompletedHandler AddCompleted;
		public event OnCancelCompletedHandler CancelCompleted;
		public event OnChangePasswordCompletedHandler ChangePasswordCompleted;
		public event OnChangePresenceCompletedHandler ChangePresenceCompleted;
		public event OnConnectCompletedHandler ConnectCompleted;
		public event OnDisconnectCompletedHandler DisconnectCompleted;
		public event OnProbePresenceCompletedHandler ProbePresenceCompleted;
		public event OnQueryRegisterCompletedHandler QueryRegisterCompleted;
		public event OnRegisterCompletedHandler RegisterCompleted;
		public event OnRemoveCompletedHandler RemoveCompleted;
		public event OnRetrieveRosterCompletedHandler RetrieveRosterCompleted;
		public event OnSendCommandCompletedHandler SendCommandCompleted;
		public event OnSendFileCompletedHandler SendFileCompleted;
		public event OnSendMessageCompletedHandler SendMessageCompleted;
		public event OnSetReceiveStreamCompletedHandler SetReceiveStreamCompleted;
		public event OnSetSendStreamCompletedHandler SetSendStreamCompleted;
		public event OnSetUserInfoFieldCompletedHandler SetUserInfoFieldCompleted;
		public event OnSubscribeToCompletedHandler SubscribeToCompleted;
		public event OnUnregisterCompletedHandler UnregisterCompleted;
		public event OnUnsubscribeToCompletedHandler UnsubscribeToCompleted;
		/// <summary>
		/// All twenty Completed delegates take XmppAsyncCompletedEventArgs. Each other delegate
		/// takes the argument type that its Fire method builds.
		/// </summary>
		public delegate void OnAddCompletedHandler(object sender, XmppAsyncCompletedEventArgs e);
		public delegate void OnBuddyUpdateHandler(object sender, XmppBuddyUpdateEventArgs e);
		public delegate void OnCancelCompletedHandler(object sender, XmppAsyncCompletedEventArgs e);
		public delegate void OnChangePasswordCompletedHandler(object sender, XmppAsyncCompletedEventArgs e);
		public delegate void OnChangePresenceCompletedHandler(object sender, XmppAsyncCompletedEventArgs e);
		public delegate void OnConnectCompletedHandler(object sender, XmppAsyncCompletedEventArgs e);
		public delegate void OnConnectedHandler(object sender, XmppConnectedEventArgs e);
		public delegate void OnConnectionStatusHandler(object sender, XmppConnectionStatusEventArgs e);
		public delegate void OnDisconnectCompletedHandler(object sender, XmppAsyncCompletedEventArgs e);
		public delegate void OnDisconnectedHandler(object sender, XmppDisconnectedEventArgs e);
		public delegate void OnEndTransferHandler(object sender, XmppEndTransferEventArgs e);
		public delegate void OnErrorHandler(object sender, XmppErrorEventArgs e);
		public delegate void OnIQHandler(object sender, XmppIQEventArgs e);
		public delegate void OnMessageInHandler(object sender, XmppMessageInEventArgs e);
		public delegate void OnPITrailHandler(object sender, XmppPITrailEventArgs e);
		public delegate void OnPresenceHandler(object sender, XmppPresenceEventArgs e);
		public delegate void OnProbePresenceCompletedHandler(object sender, XmppAsyncCompletedEventArgs e);
		public delegate void OnQueryRegisterCompletedHandler(object sender, XmppAsyncCompletedEventArgs e);
		public delegate void OnReadyToSendHandler(object sender, XmppReadyToSendEventArgs e);
		public delegate void OnRegisterCompletedHandler(object sender, XmppAsyncCompletedEventArgs e);
		public delegate void OnRemoveCompletedHandler(object sender, XmppAsyncCompletedEventArgs e);
		public delegate void OnRetrieveRosterCompletedHandler(object sender, XmppAsyncCompletedEventArgs e);
		public delegate void OnSSLServerAuthenticationHandler(object sender, XmppSSLServerAuthenticationEventArgs e);
		public delegate void OnSSLStatusHandler(object sender, XmppSSLStatusEventArgs e);
		public delegate void OnSendCommandCompletedHandler(object sender, XmppAsyncCompletedEventArgs e);
		public delegate void OnSendFileCompletedHandler(object sender, XmppAsyncCompletedEventArgs e);
		public delegate void OnSendMessageCompletedHandler(object sender, XmppAsyncCompletedEventArgs e);
		public delegate void OnSetReceiveStreamCompletedHandler(object sender, XmppAsyncCompletedEventArgs e);
		public delegate void OnSetSendStreamCompletedHandler(object sender, XmppAsyncCompletedEventArgs e);
		public delegate void OnSetUserInfoFieldCompletedHandler(object sender, XmppAsyncCompletedEventArgs e);
		public delegate void OnStartTransferHandler(object sender, XmppStartTransferEventArgs e);
		public delegate void OnSubscribeToCompletedHandler(object sender, XmppAsyncCompletedEventArgs e);
		public delegate void OnSubscriptionRequestHandler(object sender, XmppSubscriptionRequestEventArgs e);
		public delegate void OnSyncHandler(object sender, XmppSyncEventArgs e);
		public delegate void OnTransferHandler(object sender, XmppTransferEventArgs e);
		public delegate void OnUnregisterCompletedHandler(object sender, XmppAsyncCompletedEventArgs e);
		public delegate void OnUnsubscribeToCompletedHandler(object sender, XmppAsyncCompletedEventArgs e);
		#endregion

		#region Public Properties
		
		/// <summary>
		/// The getter and setter both go to the agent, so replacing the object changes which lock
		/// the agent uses from then on.
		/// </summary>
		[Description("Gets or sets an object that can be used to synchronize access to this component.")]
		public object SyncRoot { get { return obj.GetSyncRoot(); } set { obj.SetSyncRoot(value); } }
		






		/// <summary>
		/// Each property below has the same shape: get and set forward to the agent, and only
		/// MailException is translated, so any other exception from the agent passes through
		/// unchanged.
		/// </summary>
		[DefaultValue("")]
		[Category("XMPP")]
		[Description("The domain under which the user will be authenticated.")]
		public String AuthDomain
		{
    		get
    		{
				try {
    		      // Backed by the agent's resource-owner value, which the constructor starts as an
    		      // empty string to match the DefaultValue.
    		      return obj.GetResourceOwner();
    			} catch (MailException _e) { throw new IPWorksXmppException(_e); }
    		}
			
			set
    		{
    			try {
    		      obj.SetResourceOwner( value);
    			} catch (MailException _e) { throw new IPWorksXmppException(_e); }
    		}
		}



		[DefaultValue("*")]
		[Category("XMPP")]
		[Description("Controls how the component authenticates itself with the XMPP server.")]
		public String AuthMethods
		{
    		get
    		{
				try {
    		      // The constructor starts this at "*" through SetAuthMethods. The value goes to
    		      // the agent as a plain string, with no parsing here.
    		      return obj.GetAuthMethods();
    			} catch (MailException _e) { throw new IPWorksXmppException(_e); }
    		}
			
			set
    		{
    			try {
    		      obj.SetAuthMethods( value);
    			} catch (MailException _e) { throw new IPWorksXmppException(_e); }
    		}
		}



		[Category("XMPP")]
		[Description("Collection of buddies in the buddy list.")]
		public XMPPBuddyList Buddies
		{
    		get
    		{
				try {
    		        // A new wrapper is built on every read, so callers should keep the returned
    		        // list rather than reading the property in a loop.
    		        return new XMPPBuddyList(obj.GetBuddies(), true);
    			} catch (MailException _e) { throw new IPWorksXmppException(_e); }
    		}
			
		}



		[DefaultValue(false)]
		[Category("XMPP")]
		[Description("This indicates the component's login status.")]
		public Boolean Connected
		{
    		get
    		{
				try {
    		      // Asks the agent on every read, so the value shows the agent's current state
    		      // rather than a field held here.
    		      return obj.IsConnected2();
    			} catch (MailException _e) { throw new IPWorksXmppException(_e); }
    		}
			
			// Both true and false are passed to ConnectInternal. The agent, not this wrapper,
			// decides whether to connect or disconnect.
			set
    		{
    			try {
    		      obj.ConnectInternal( value);
    			} catch (MailException _e) { throw new IPWorksXmppException(_e); }
    		}
		}



		[Category("XMPP")]
		[Description("A set of properties related to firewall access.")]
		public Firewall Firewall
		{
    		get
    		{
				try {
    		        FirewallSettings _r = obj.GetFirewall();
    		        // A null from the agent is passed on as null, and a null value clears the
    		        // agent's setting.
    		        return (_r != null ? new Firewall(_r) : null);
    			} catch (MailException _e) { throw new IPWorksXmppException(_e); }
    		}
			
			set
    		{
    			try {
    		      obj.SetFirewall(value != null ? value.Unwrap() : null);
    			} catch (MailException _e) { throw new IPWorksXmppException(_e); }
    		}
		}



		/// <summary>
		/// Designer hook: the property is serialized only when a value is present.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		private Boolean ShouldSerializeFirewall()
		{
			// Reading the property queries the agent and builds a new Firewall wrapper each time
			// the designer checks.
			return (this.Firewall != null);
		}

		[DefaultValue(5222)]
		[Category("XMPP")]
		[Description("The server port for XMPP (default 5222).")]
		public int IMPort
		{
    		get
    		{
				try {
    		      // Backed by the agent's GetPort4 and SetPort4, the same pair the constructor
    		      // uses to start the port at 5222.
    		      return obj.GetPort4();
    			} catch (MailException _e) { throw new IPWorksXmppException(_e); }
    		}
			
			set
    		{
    			try {
    		      obj.SetPort4( value);
    			} catch (MailException _e) { throw new IPWorksXmppException(_e); }
    		}
		}



		[DefaultValue("")]
		[Category("XMPP")]
		[Description("This is the instant messaging server.")]
		public String IMServer
		{
    		get
    		{
				try {
    		      // The getter reads GetDefaultServerName while the setter calls SetServer; the
    		      // agent decides how the two relate.
    		      return obj.GetDefaultServerName();
    			} catch (MailException _e) { throw new IPWorksXmppException(_e); }
    		}
			
			set
    		{
    			try {
    		      obj.SetServer( value);
    			} catch (MailException _e) { throw new IPWorksXmppException(_e); }
    		}
		}



		[DefaultValue("")]
		[Category("XMPP")]
		[Description("The directory to which received files are saved.")]
		public String LocalDirectory
		{
    		get
    		{
				try {
    		      // Backed by the agent's AppId accessors, which the constructor starts as an
    		      // empty string.
    		      return obj.GetAppId();
    			} catch (MailException _e) { throw new IPWorksXmppException(_e); }
    		}
			
			set
    		{
    			try {
    		      obj.SetAppId( value);
    			} catch (MailException _e) { throw new IPWorksXmppException(_e); }
    		}
		}



		[DefaultValue("")]
		[Category("XMPP")]
		[Description("The path to the file that will be sent.")]
		public String LocalFile
		{
    		get
    		{
				try {
    		      // Backed by the agent's FilePath accessors; the constructor starts this as an
    		      // empty string.
    		      return obj.GetFilePath();
    			} catch (MailException _e) { throw new IPWorksXmppException(_e); }
    		}
			
			set
    		{
    			try {
    		      obj.SetFilePath( value);
    			} catch (MailException _e) { throw new IPWorksXmppException(_e); }
    		}
		}



		[DefaultValue("")]
		[Category("XMPP")]
		[Description("The name of the local host or user-assigned IP interface through which connections are initiated or accepted.")]
		public String LocalHost
		{
    		get
    		{
				try {
    		      // The constructor does not set this one, so its first value is whatever the
    		      // agent holds.
    		      return obj.GetLocalHost();
    			} catch (MailException _e) { throw new IPWorksXmppException(_e); }
    		}
			
			set
    		{
    			try {
    		      obj.SetLocalHost( value);
    			} catch (MailException _e) { throw new IPWorksXmppException(_e); }
    		}
		}



		[DefaultValue("")]
		[Category("XMPP")]
		[Description("This is the HTML version of the current message.")]
		public String MessageHTML
		{
    		get
    		{
				try {
    		      // Backed by the agent's MessageText accessors, while the MessageText property
    		      // below uses the agent's MessageHtml accessors.
    		      return obj.GetMessageText();
    			} catch (MailException _e) { throw new IPWorksXmppException(_e); }
    		}
			
			set
    		{
    			try {
    		      obj.SetMessageText( value);
    			} catch (MailException _e) { throw new IPWorksXmppException(_e); }
    		}
		}



		[DefaultValue("")]
		[Category("XMPP")]
		[Description("This property contains extra data elements for the current message.")]
		public String MessageOtherData
		{
    		get
    		{
				try {
    		      // Backed by the agent's MessageBody accessors, which the constructor starts as
    		      // an empty string.
    		      return obj.GetMessageBody();
    			} catch (MailException _e) { throw new IPWorksXmppException(_e); }
    		}
			
			set
    		{
    			try {
    		      obj.SetMessageBody( value);
    			} catch (MailException _e) { throw new IPWorksXmppException(_e); }
    		}
		}



		[DefaultValue("")]
		[Category("XMPP")]
		[Description("This is the subject of the current message.")]
		public String MessageSubject
		{
    		get
    		{
				try {
    		      // The constructor does not set this, so the first read returns the agent's own
    		      // starting value.
    		      return obj.GetMessageSubject();
    			} catch (MailException _e) { throw new IPWorksXmppException(_e); }
    		}
			
			set
    		{
    			try {
    		      obj.SetMessageSubject( value);
    			} catch (MailException _e) { throw new IPWorksXmppException(_e); }
    		}
		}



		[DefaultValue("")]
		[Category("XMPP")]
		[Description("This is the plain text of the current message.")]
		public String MessageText
		{
    		get
    		{
				try {
    		      return obj.GetMessageHtml();
    			} catch (MailException _e) { throw new IPWorksXmppException(_e); }
    		}
			
			set
    		{
    			try {
    		      obj.SetMessageHtml( value);
    			} catch (MailException _e) { throw new IPWorksXmppException(_e); }
    		}
		}



		[DefaultValue("")]
		[Category("XMPP")]
		[Description("This is the thread name of the current message.")]
		public String MessageThread
		{
    		get
    		{
				try {
    		      return obj.GetMessageThread();
    			} catch (MailException _e) { throw new IPWorksXmppException(_e); }
    		}
			
			set
    		{
    			try {
    		      obj.SetMessageThread( value);
    			} catch (MailException _e) { throw new IPWorksXmppException(_e); }
    		}
		}



		[DefaultValue(XmppMessageTypes.mtNormal)]
		[Category("XMPP")]
		[Description("This is the type of the current message.")]
		public XmppMessageTypes MessageType
		{
    		get
    		{
				try {
    		      // The cast does not check that the int is a defined XmppMessageTypes member, so
    		      // an unknown code comes back as a numeric enum value rather than as an error.
    		      return (XmppMessageTypes) obj.GetMessageType();
    			} catch (MailException _e) { throw new IPWorksXmppException(_e); }
    		}
			
			set
    		{
    			try {
    		      obj.SetMessageType( (int) value);
    			} catch (MailException _e) { throw new IPWorksXmppException(_e); }
    		}
		}



		[DefaultValue("")]
		[Category("XMPP")]
		[Description("This is the user's password.")]
		public String Password
		{
    		get
    		{
				try {
    		      // The constructor starts this as an empty string. The value is held by the
    		      // agent, not by this wrapper.
    		      return obj.GetPassword();
    			} catch (MailException _e) { throw new IPWorksXmppException(_e); }
    		}
			
			set
    		{
    			try {
    		      obj.SetPassword( value);
    			} catch (MailException _e) { throw new IPWorksXmppException(_e); }
    		}
		}



		[DefaultValue(XmppPresences.pcChat)]
		[Category("XMPP")]
		[Description("This is the availability of the entity.")]
		public XmppPresences Presence
		{
    		get
    		{
				try {
    		      // Same unchecked int-to-enum cast as MessageType. The setter sends the enum's
    		      // underlying int to the agent.
    		      return (XmppPresences) obj.GetPresenceShow();
    			} catch (MailException _e) { throw new IPWorksXmppException(_e); }
    		}
			
			set
    		{
    			try {
    		      obj.SetPresenceShow( (int) value);
    			} catch (MailException _e) { throw new IPWorksXmppException(_e); }
    		}
		}



		[DefaultValue("IPWorks XMPP Agent")]
		[Category("XMPP")]
		[Description("This is the resource for the current session.")]
		public String Resource
		{
    		get
    		{
				try {
    		      return obj.GetResource();
    			} catch (MailException _e) { throw new IPWorksXmppException(_e); }
    		}
			
			set
    		{
    			try {
    		      obj.SetResource( value);
    			} catch (MailException _e) { throw new IPWorksXmppException(_e); }
    		}
		}



		[DefaultValue("")]
		[Category("XMPP")]
		[Description("The XMPP server's domain.")]
		public String ServerDomain
		{
    		get
    		{
				try {
    		      // Backed by the agent's ServerName accessors, which are separate from the pair
    		      // behind IMServer.
    		      return obj.GetServerName();
    			} catch (MailException _e) { throw new IPWorksXmppException(_e); }
    		}
			
			set
    		{
    			try {
    		      obj.SetServerName( value);
    			} catch (MailException _e) { throw new IPWorksXmppException(_e); }
    		}
		}






		[Category("XMPP")]
		[Description("Instructs the component to unconditionally accept the server certificate that matches the supplied certificate.")]
		public Certificate SSLAcceptServerCert
		{
    		get
    		{
				try {
    		        // The agent's certificate object is wrapped in a new Certificate on each read,
    		        // and null from the agent stays null.
    		        Certificate2 _r = obj.GetSslCertificate();
    		        return (_r != null ? new Certificate(_r) : null);
    			} catch (MailException _e) { throw new IPWorksXmppException(_e); }
    		}
			
			set
    		{
    			try {
    		      // A null value passes null to the agent; otherwise Unwrap supplies the
    		      // agent-side certificate object.
    		      obj.SetSslCertificate(value != null ? value.Unwrap() : null);
    			} catch (MailException _e) { throw new IPWorksXmppException(_e); }
    		}
		}



		[EditorBrowsable(EditorBrowsableState.Never)]
		private Boolean ShouldSerializeSSLAcceptServerCert()
		{
			return (SSLAcceptServerCert != null);
		}

		[Category("XMPP")]
		[Description("The certificate to be used during SSL negotiation.")]
		public Certificate SSLCert
		{
    		get
    		{
				try {
    		        // Backed by the agent's GetState and SetState pair. Null is handled the same
    		        // way as in SSLAcceptServerCert.
    		        Certificate2 _r = obj.GetState();
    		        return (_r != null ? new Certificate(_r) : null);
    			} catch (MailException _e) { throw new IPWorksXmppException(_e); }
    		}
			
			set
    		{
    			try {
    		      obj.SetState(value != null ? value.Unwrap() : null);
    			} catch (MailException _e) { throw new IPWorksXmppException(_e); }
    		}
		}



		[EditorBrowsable(EditorBrowsableState.Never)]
		private Boolean ShouldSerializeSSLCert()
		{
			return (SSLCert != null);
		}

		[DefaultValue(false)]
		[Category("XMPP")]
		[Description("Whether TLS/SSL is enabled.")]
		public Boolean SSLEnabled
		{
    		get
    		{
				try {
    		      // Forwards straight to the agent's flag; this wrapper does not change
    		      // SSLStartMode when it is set.
    		      return obj.IsSslEnabled();
    			} catch (MailException _e) { throw new IPWorksXmppException(_e); }
    		}
			
			set
    		{
    			try {
    		      obj.SetSslEnabled( value);
    			} catch (MailException _e) { throw new IPWorksXmppException(_e); }
    		}
		}



		[Category("XMPP")]
		[Description("The server certificate for the last established connection.")]
		public Certificate SSLServerCert
		{
    		get
    		{
				try {
    		        // Getter only, so it cannot be set here. Null from the agent stays null.
    		        Certificate2 _r = obj.GetServerCertificate();
    		        return (_r != null ? new Certificate(_r) : null);
    			} catch (MailException _e) { throw new IPWorksXmppException(_e); }
    		}
			
		}



		/// <summary>
		/// Always false, because this certificate is read-only and comes from the last connection.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		private Boolean ShouldSerializeSSLServerCert()
		{
			return false;
		}

		[DefaultValue(XmppSSLStartModes.sslNone)]
		[Category("XMPP")]
		[Description("Determines how the component starts the SSL negotiation.")]
		public XmppSSLStartModes SSLStartMode
		{
    		get
    		{
				try {
    		      // Same unchecked int-to-enum cast as MessageType. The constructor starts the
    		      // agent's mode at 3 through SetSslMode.
    		      return (XmppSSLStartModes) obj.GetSslMode();
    			} catch (MailException _e) { throw new IPWorksXmppException(_e); }
    		}
			
			set
    		{
    			try {
    		      obj.SetSslMode( (int) value);
    			} catch (MailException _e) { throw new IPWorksXmppException(_e); }
    		}
		}



		[DefaultValue("Available for Chat.")]
		[Category("XMPP")]
		[Description("Description of the availability of this entity.")]
		public String Status
		{
    		get
    		{
				try {
    		      // Backed by the agent's presence status text. The availability code is held
    		      // separately in the Presence property.
    		      return obj.GetPresenceStatus();
    			} catch (MailException _e) { throw new IPWorksXmppException(_e); }
    		}
			
			set
    		{
    			try {
    		      obj.SetPresenceStatus( value);
    			} catch (MailException _e) { throw new IPWorksXmppException(_e); }
    		}
		}



		[DefaultValue(60)]
		[Category("XMPP")]
		[Description("A timeout for the component.")]
		public int Timeout
		{
    		get
    		{
				try {
    		      // The constructor starts this at 60 through SetTimeoutCount. There is no range
    		      // check here, so zero or a negative value goes to the agent as is.
    		      return obj.GetTimeoutCount();
    			} catch (MailException _e) { throw new IPWorksXmppException(_e); }
    		}
			
			set
    		{
    			try {
    		      obj.SetTimeoutCount( value);
    			} catch (MailException _e) { throw new IPWorksXmppException(_e); }
    		}
		}



		[DefaultValue("")]
		[Category("XMPP")]
		[Description("The user portion of this entity's Jabber ID.")]
		public String User
		{
    		get
    		{
				try {
    		      // Read through GetUserName3 and written through SetUser; the constructor starts
    		      // it as an empty string.
    		      return obj.GetUserName3();
    			} catch (MailException _e) { throw new IPWorksXmppException(_e); }
    		}
			
			set
    		{
    			try {
    		      obj.SetUser( value);
    			} catch (MailException _e) { throw new IPWorksXmppException(_e); }
    		}
		}



		[DefaultValue("")]
		[Category("XMPP")]
		[Description("Gets or sets the domain value used for Jabber IDs.")]
		public String UserDomain
		{
    		get
    		{
				try {
    		      // Backed by the agent's Domain accessors, which the constructor starts as an
    		      // empty string.
    		      return obj.GetDomain();
    			} catch (MailException _e) { throw new IPWorksXmppException(_e); }
    		}
			
			set
    		{
    			try {
    		      obj.SetDomain( value);
    			} catch (MailException _e) { throw new IPWorksXmppException(_e); }
    		}
		}



		[Category("XMPP")]
		[Description("Collection of named registration fields.")]
		public XMPPUserInfoMap UserInfo
		{
    		get
    		{
				try {
    		        // A new map is created on every read, like Buddies.
    		        return new XMPPUserInfoMap(obj.GetRoster());
    			} catch (MailException _e) { throw new IPWorksXmppException(_e); }
    		}
			
		}



		#endregion

		#region Public Methods
		

		public void Add(string jabberId, string name, string groups)
		{
            // Every public method uses this gate. While rtk_pass is false the check runs, and
            // rtk_pass is then set true whatever the outcome, so later calls skip it.
            if (!rtk_pass) {
      			DoLicenseCheck();
      			rtk_pass = true;
      		}
			try {
    		  // The three strings go to the agent's AddBuddyGroups unchecked; any validation
    		  // happens there.
    		  obj.AddBuddyGroups(jabberId, name, groups);
   			} catch (MailException _e) { throw new IPWorksXmppException(_e); }
		}
		/// <summary>
		/// Runs the call on the thread pool. Only one Async call per instance may be in progress:
		/// asyncMethodName holds the name of the running call, and a second call throws
		/// InvalidOperationException until it clears.
		/// </summary>
		public System.Threading.Tasks.Task AddAsync(string jabberId, string name, string groups)
		{
		    if (!rtk_pass) {
		        DoLicenseCheck();
		        rtk_pass = true;
		    }
		    // The check and the assignment below are not done under a lock.
		    if (asyncMethodName.Length > 0) {
		        // The message names the running method. For example, calling CancelAsync during
		        // AddAsync reports that 'AddAsync' has not yet completed.
		        throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
		    }
		    // Set before the task starts so that a second call made right away sees the slot as
		    // busy.
		    asyncMethodName = "AddAsync";
			return System.Threading.Tasks.Task.Run(() => {
		        // ex carries a MailException out of the try, so the Completed handler can see its
		        // code and description before the Task is faulted.
		        MailException ex = null;
				try {
    				obj.AddBuddyGroups(jabberId, name, groups);
				} catch (MailException _e) { ex = _e; } finally {
		            // The slot is cleared before the Completed event fires, so a handler can start
		            // another Async call from inside the event.
		            asyncMethodName = "";
		            if (AddCompleted != null) {
		                // If the agent throws another exception type, finally still clears the
		                // slot and fires AddCompleted with ErrorCode and Description unset, and
		                // that exception then faults the Task. An exception from the AddCompleted
		                // handler also faults the Task.
		                XmppAsyncCompletedEventArgs e = new XmppAsyncCompletedEventArgs();
						if (ex != null) {
							e._ErrorCode = ex.ErrorCode();
							e._Description = ex.GetDescription();
						}
						AddCompleted(this, e);
		            }
		        }
		        // Rethrowing inside the lambda faults the returned Task. Awaiting it throws the
		        // component's exception after AddCompleted has already reported the same error.
		        if (ex != null) throw new IPWorksXmppException(ex);
			});
		}



		public void Cancel(string jabberId)
		{
            if (!rtk_pass) {
      			DoLicenseCheck();
      			rtk_pass = true;
      		}
			try {
    		  // Forwards the Jabber id, as given, to the agent's DenySubscription.
    		  obj.DenySubscription(jabberId);
   			} catch (MailException _e) { throw new IPWorksXmppException(_e); }
		}
		public System.Threading.Tasks.Task CancelAsync(string jabberId)
		{
		    if (!rtk_pass) {
		        DoLicenseCheck();
		        rtk_pass = true;
		    }
		    if (asyncMethodName.Length > 0) {
		        throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
		    }
		    // The slot holds the method name so that the InvalidOperationException from a second
		    // call can say which call is still running.
		    asyncMethodName = "CancelAsync";
			return System.Threading.Tasks.Task.Run(() => {
		        MailException ex = null;
				try {
    				obj.DenySubscription(jabberId);
				} catch (MailException _e) { ex = _e; } finally {
		            asyncMethodName = "";
		            if (CancelCompleted != null) {
		                XmppAsyncCompletedEventArgs e = new XmppAsyncCompletedEventArgs();
						if (ex != null) {
							e._ErrorCode = ex.ErrorCode();
							e._Description = ex.GetDescription();
						}
						CancelCompleted(this, e);
		            }
		        }
		        if (ex != null) throw new IPWorksXmppException(ex);
			});
		}



		public void ChangePassword(string password)
		{
            if (!rtk_pass) {
      			DoLicenseCheck();
      			rtk_pass = true;
      		}
			try {
    		  // The new password goes to the agent's SetRegistration. This wrapper does not change
    		  // the Password property here.
    		  obj.SetRegistration(password);
   			} catch (MailException _e) { throw new IPWorksXmppException(_e); }
		}
		public System.Threading.Tasks.Task ChangePasswordAsync(string password)
		{
		    if (!rtk_pass) {
		        DoLicenseCheck();
		        rtk_pass = true;
		    }
		    if (asyncMethodName.Length > 0) {
		        throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
		    }
		    // password is captured by the lambda, so the worker uses the value passed to this call
		    // and not the Password property.
		    asyncMethodName = "ChangePasswordAsync";
			return System.Threading.Tasks.Task.Run(() => {
		        MailException ex = null;
				try {
    				obj.SetRegistration(password);
				} catch (MailException _e) { ex = _e; } finally {
		            asyncMethodName = "";
		            if (ChangePasswordCompleted != null) {
		                XmppAsyncCompletedEventArgs e = new XmppAsyncCompletedEventArgs();
						if (ex != null) {
							e._ErrorCode = ex.ErrorCode();
							e._Description = ex.GetDescription();
						}
						ChangePasswordCompleted(this, e);
		            }
		        }
		        if (ex != null) throw new IPWorksXmppException(ex);
			});
		}



		public void ChangePresence(int presenceCode, string status)
		{
            if (!rtk_pass) {
      			DoLicenseCheck();
      			rtk_pass = true;
      		}
			try {
    		  // presenceCode goes to the agent as a raw int, unlike the Presence property, which
    		  // takes an XmppPresences value.
    		  obj.SetPresence(presenceCode, status);
   			} catch (MailException _e) { throw new IPWorksXmppException(_e); }
		}
		public System.Threading.Tasks.Task ChangePresenceAsync(int presenceCode, string status)
		{
		    if (!rtk_pass) {
		        DoLicenseCheck();
		        rtk_pass = true;
		    }
		    if (asyncMethodName.Length > 0) {
		        throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
		    }
		    // Both arguments are captured when this method is called, so later changes to the
		    // caller's variables do not reach the worker.
		    asyncMethodName = "ChangePresenceAsync";
			return System.Threading.Tasks.Task.Run(() => {
		        MailException ex = null;
				try {
    				obj.SetPresence(presenceCode, status);
				} catch (MailException _e) { ex = _e; } finally {
		            asyncMethodName = "";
		            if (ChangePresenceCompleted != null) {
		                XmppAsyncCompletedEventArgs e = new XmppAsyncCompletedEventArgs();
						if (ex != null) {
							e._ErrorCode = ex.ErrorCode();
							e._Description = ex.GetDescription();
						}
						ChangePresenceCompleted(this, e);
		            }
		        }
		        if (ex != null) throw new IPWorksXmppException(ex);
			});
		}



		/// <summary>
		/// Four keys are answered here without the licence check or the agent. Every other string
		/// goes to the agent after the check.
		/// </summary>
		public String Config(String configurationString)
		{
            // Keys are compared with ==, so matching is exact and case-sensitive: "nodeid" is not
            // answered here and goes to the agent instead.
            if (configurationString == "NodeID")
            {
                return NodeIdentity.GetNodeId();
            }
            else if (configurationString == "BuildInfo")
            {
                return "20.0.8131";
            }
            else if (configurationString == "MajorVersion")
            {
                return "20";
            }
            else if (configurationString == "LicenseInfo")
            {
                // This key is answered before the licence check runs, so it works on an instance
                // that has not yet passed.
                return LicenseManager.GetLicenseInfo(0x46, typeof(Xmpp), rtk, "");
            }
			// The gate runs only for keys not answered above, so the four built-in keys never set
			// rtk_pass.
			if (!rtk_pass) {
      			DoLicenseCheck();
      			rtk_pass = true;
      		}
			try {
    		  // Every other key reaches the agent only after the gate. Null matches none of the
    		  // four keys above, so it reaches the agent too.
    		  return obj.Config(configurationString);
   			} catch (MailException _e) { throw new IPWorksXmppException(_e); }
		}



		/// <summary>
		/// This is a blocking call. ConnectAsync runs the same login on the thread pool and reports
		/// the result through ConnectCompleted.
		/// </summary>
		public void Connect(string user, string password)
		{
            if (!rtk_pass) {
      			DoLicenseCheck();
      			rtk_pass = true;
      		}
			try {
    		  // user and password go to the agent's Login directly; this wrapper does not copy
    		  // them into the User or Password properties.
    		  obj.Login(user, password);
   			} catch (MailException _e) { throw new IPWorksXmppException(_e); }
		}
		public System.Threading.Tasks.Task ConnectAsync(string user, string password)
		{
		    if (!rtk_pass) {
		        DoLicenseCheck();
		        rtk_pass = true;
		    }
		    if (asyncMethodName.Length > 0) {
		        throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
		    }
		    // The slot stays taken for as long as Login runs on the worker, and every other Async
		    // call is refused for that whole time.
		    asyncMethodName = "ConnectAsync";
			return System.Threading.Tasks.Task.Run(() => {
		        MailException ex = null;
				try {
    				obj.Login(user, password);
				} catch (MailException _e) { ex = _e; } finally {
		            asyncMethodName = "";
		            if (ConnectCompleted != null) {
		                XmppAsyncCompletedEventArgs e = new XmppAsyncCompletedEventArgs();
						if (ex != null) {
							e._ErrorCode = ex.ErrorCode();
							e._Description = ex.GetDescription();
						}
						ConnectCompleted(this, e);
		            }
		        }
		        if (ex != null) throw new IPWorksXmppException(ex);
			});
		}



		public void Disconnect()
		{
            if (!rtk_pass) {
      			DoLicenseCheck();
      			rtk_pass = true;
      		}
			try {
    		  // Synchronous and not tied to asyncMethodName, so it can be called while an Async
    		  // call is still running.
    		  obj.Disconnect();
   			} catch (MailException _e) { throw new IPWorksXmppException(_e); }
		}
		public System.Threading.Tasks.Task DisconnectAsync()
		{
		    if (!rtk_pass) {
		        DoLicenseCheck();
		        rtk_pass = true;
		    }
		    if (asyncMethodName.Length > 0) {
		        throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
		    }
		    // DisconnectAsync cannot start while ConnectAsync holds the slot; the synchronous
		    // Disconnect or Interrupt can still be called then.
		    asyncMethodName = "DisconnectAsync";
			return System.Threading.Tasks.Task.Run(() => {
		        MailException ex = null;
				try {
    				obj.Disconnect();
				} catch (MailException _e) { ex = _e; } finally {
		            asyncMethodName = "";
		            if (DisconnectCompleted != null) {
		                XmppAsyncCompletedEventArgs e = new XmppAsyncCompletedEventArgs();
						if (ex != null) {
							e._ErrorCode = ex.ErrorCode();
							e._Description = ex.GetDescription();
						}
						DisconnectCompleted(this, e);
		            }
		        }
		        if (ex != null) throw new IPWorksXmppException(ex);
			});
		}



		/// <summary>
		/// Synchronous only, with no Async form. It gives the agent a short wait in which pending
		/// events can be raised.
		/// </summary>
		public void DoEvents()
		{
            if (!rtk_pass) {
      			DoLicenseCheck();
      			rtk_pass = true;
      		}
			try {
    		  obj.WaitBriefly();
   			} catch (MailException _e) { throw new IPWorksXmppException(_e); }
		}



		/// <summary>
		/// No Async form, so it can be called while an Async operation holds the slot.
		/// </summary>
		public void Interrupt()
		{
            if (!rtk_pass) {
      			DoLicenseCheck();
      			rtk_pass = true;
      		}
			try {
    		  obj.Interrupt();
   			} catch (MailException _e) { throw new IPWorksXmppException(_e); }
		}



		public void ProbePresence(string jabberId)
		{
            if (!rtk_pass) {
      			DoLicenseCheck();
      			rtk_pass = true;
      		}
			try {
    		  // Forwards the Jabber id to the agent's ProbePresence unchanged.
    		  obj.ProbePresence(jabberId);
   			} catch (MailException _e) { throw new IPWorksXmppException(_e); }
		}
		public System.Threading.Tasks.Task ProbePresenceAsync(string jabberId)
		{
		    if (!rtk_pass) {
		        DoLicenseCheck();
		        rtk_pass = true;
		    }
		    if (asyncMethodName.Length > 0) {
		        throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
		    }
		    asyncMethodName = "ProbePresenceAsync";
			return System.Threading.Tasks.Task.Run(() => {
		        MailException ex = null;
				try {
    				obj.ProbePresence(jabberId);
				} catch (MailException _e) { ex = _e; } finally {
		            asyncMethodName = "";
		            if (ProbePresenceCompleted != null) {
		                XmppAsyncCompletedEventArgs e = new XmppAsyncCompletedEventArgs();
						if (ex != null) {
							e._ErrorCode = ex.ErrorCode();
							e._Description = ex.GetDescription();
						}
						ProbePresenceCompleted(this, e);
		            }
		        }
		        if (ex != null) throw new IPWorksXmppException(ex);
			});
		}



		public void QueryRegister(string XMPPServer)
		{
            if (!rtk_pass) {
      			DoLicenseCheck();
      			rtk_pass = true;
      		}
			try {
    		  // QueryRegister forwards to the agent's Register, while the Register method below
    		  // forwards to the agent's ChangeRegistration.
    		  obj.Register(XMPPServer);
   			} catch (MailException _e) { throw new IPWorksXmppException(_e); }
		}
		public System.Threading.Tasks.Task QueryRegisterAsync(string XMPPServer)
		{
		    if (!rtk_pass) {
		        DoLicenseCheck();
		        rtk_pass = true;
		    }
		    if (asyncMethodName.Length > 0) {
		        throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
		    }
		    // Exceptions from the gate or from the slot check are thrown straight to the caller
		    // before any Task exists, not through a faulted Task.
		    asyncMethodName = "QueryRegisterAsync";
			return System.Threading.Tasks.Task.Run(() => {
		        MailException ex = null;
				try {
    				obj.Register(XMPPServer);
				} catch (MailException _e) { ex = _e; } finally {
		            asyncMethodName = "";
		            if (QueryRegisterCompleted != null) {
		                XmppAsyncCompletedEventArgs e = new XmppAsyncCompletedEventArgs();
						if (ex != null) {
							e._ErrorCode = ex.ErrorCode();
							e._Description = ex.GetDescription();
						}
						QueryRegisterCompleted(this, e);
		            }
		        }
		        if (ex != null) throw new IPWorksXmppException(ex);
			});
		}



		public void Register(string XMPPServer)
		{
            if (!rtk_pass) {
      			DoLicenseCheck();
      			rtk_pass = true;
      		}
			try {
    		  obj.ChangeRegistration(XMPPServer);
   			} catch (MailException _e) { throw new IPWorksXmppException(_e); }
		}
		public System.Threading.Tasks.Task RegisterAsync(string XMPPServer)
		{
		    if (!rtk_pass) {
		        DoLicenseCheck();
		        rtk_pass = true;
		    }
		    if (asyncMethodName.Length > 0) {
		        throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
		    }
		    asyncMethodName = "RegisterAsync";
			return System.Threading.Tasks.Task.Run(() => {
		        MailException ex = null;
				try {
    				obj.ChangeRegistration(XMPPServer);
				} catch (MailException _e) { ex = _e; } finally {
		            asyncMethodName = "";
		            if (RegisterCompleted != null) {
		                XmppAsyncCompletedEventArgs e = new XmppAsyncCompletedEventArgs();
						if (ex != null) {
							e._ErrorCode = ex.ErrorCode();
							e._Description = ex.GetDescription();
						}
						RegisterCompleted(this, e);
		            }
		        }
		        if (ex != null) throw new IPWorksXmppException(ex);
			});
		}



		public void Remove(string jabberId, string name, string group)
		{
            if (!rtk_pass) {
      			DoLicenseCheck();
      			rtk_pass = true;
      		}
			try {
    		  // This method takes a single group string, while Add takes groups; both go to the
    		  // agent as given.
    		  obj.RemoveBuddyGroups(jabberId, name, group);
   			} catch (MailException _e) { throw new IPWorksXmppException(_e); }
		}
		public System.Threading.Tasks.Task RemoveAsync(string jabberId, string name, string group)
		{
		    if (!rtk_pass) {
		        DoLicenseCheck();
		        rtk_pass = true;
		    }
		    if (asyncMethodName.Length > 0) {
		        throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
		    }
		    asyncMethodName = "RemoveAsync";
			return System.Threading.Tasks.Task.Run(() => {
		        MailException ex = null;
				try {
    				obj.RemoveBuddyGroups(jabberId, name, group);
				} catch (MailException _e) { ex = _e; } finally {
		            asyncMethodName = "";
		            if (RemoveCompleted != null) {
		                XmppAsyncCompletedEventArgs e = new XmppAsyncCompletedEventArgs();
						if (ex != null) {
							e._ErrorCode = ex.ErrorCode();
							e._Description = ex.GetDescription();
						}
						RemoveCompleted(this, e);
		            }
		        }
		        if (ex != null) throw new IPWorksXmppException(ex);
			});
		}



		/// <summary>
		/// Synchronous only. It does not clear asyncMethodName, so an Async call still running
		/// keeps the slot.
		/// </summary>
		public void Reset()
		{
            if (!rtk_pass) {
      			DoLicenseCheck();
      			rtk_pass = true;
      		}
			try {
    		  obj.Reset();
   			} catch (MailException _e) { throw new IPWorksXmppException(_e); }
		}



		public void RetrieveRoster()
		{
            if (!rtk_pass) {
      			DoLicenseCheck();
      			rtk_pass = true;
      		}
			try {
    		  // Forwards to the agent's RequestRoster. Nothing is returned to the caller.
    		  obj.RequestRoster();
   			} catch (MailException _e) { throw new IPWorksXmppException(_e); }
		}
		public System.Threading.Tasks.Task RetrieveRosterAsync()
		{
		    if (!rtk_pass) {
		        DoLicenseCheck();
		        rtk_pass = true;
		    }
		    if (asyncMethodName.Length > 0) {
		        throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
		    }
		    // RetrieveRosterCompleted fires only after RequestRoster returns, so any callback the
		    // agent makes during that call runs before it.
		    asyncMethodName = "RetrieveRosterAsync";
			return System.Threading.Tasks.Task.Run(() => {
		        MailException ex = null;
				try {
    				obj.RequestRoster();
				} catch (MailException _e) { ex = _e; } finally {
		            asyncMethodName = "";
		            if (RetrieveRosterCompleted != null) {
		                XmppAsyncCompletedEventArgs e = new XmppAsyncCompletedEventArgs();
						if (ex != null) {
							e._ErrorCode = ex.ErrorCode();
							e._Description = ex.GetDescription();
						}
						RetrieveRosterCompleted(this, e);
		            }
		        }
		        if (ex != null) throw new IPWorksXmppException(ex);
			});
		}



		public void SendCommand(string command)
		{
            if (!rtk_pass) {
      			DoLicenseCheck();
      			rtk_pass = true;
      		}
			try {
    		  // The command string goes to the agent's SendPresenceXml unchanged; nothing here
    		  // escapes or checks it.
    		  obj.SendPresenceXml(command);
   			} catch (MailException _e) { throw new IPWorksXmppException(_e); }
		}
		public System.Threading.Tasks.Task SendCommandAsync(string command)
		{
		    if (!rtk_pass) {
		        DoLicenseCheck();
		        rtk_pass = true;
		    }
		    if (asyncMethodName.Length > 0) {
		        throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
		    }
		    asyncMethodName = "SendCommandAsync";
			return System.Threading.Tasks.Task.Run(() => {
		        MailException ex = null;
				try {
    				obj.SendPresenceXml(command);
				} catch (MailException _e) { ex = _e; } finally {
		            asyncMethodName = "";
		            if (SendCommandCompleted != null) {
		                XmppAsyncCompletedEventArgs e = new XmppAsyncCompletedEventArgs();
						if (ex != null) {
							e._ErrorCode = ex.ErrorCode();
							e._Description = ex.GetDescription();
						}
						SendCommandCompleted(this, e);
		            }
		        }
		        if (ex != null) throw new IPWorksXmppException(ex);
			});
		}



		public void SendFile(string jabberId)
		{
            if (!rtk_pass) {
      			DoLicenseCheck();
      			rtk_pass = true;
      		}
			try {
    		  // Only the Jabber id is passed. The call returns when the agent's SendFile returns,
    		  // so it blocks the caller for that long.
    		  obj.SendFile(jabberId);
   			} catch (MailException _e) { throw new IPWorksXmppException(_e); }
		}
		public System.Threading.Tasks.Task SendFileAsync(string jabberId)
		{
		    if (!rtk_pass) {
		        DoLicenseCheck();
		        rtk_pass = true;
		    }
		    if (asyncMethodName.Length > 0) {
		        throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
		    }
		    // The Task carries no result. Success shows only as the Task finishing without a fault
		    // and SendFileCompleted arriving with ErrorCode and Description unset.
		    asyncMethodName = "SendFileAsync";
			return System.Threading.Tasks.Task.Run(() => {
		        MailException ex = null;
				try {
    				obj.SendFile(jabberId);
				} catch (MailException _e) { ex = _e; } finally {
		            asyncMethodName = "";
		            if (SendFileCompleted != null) {
		                XmppAsyncCompletedEventArgs e = new XmppAsyncCompletedEventArgs();
						if (ex != null) {
							e._ErrorCode = ex.ErrorCode();
							e._Description = ex.GetDescription();
						}
						SendFileCompleted(this, e);
		            }
		        }
		        if (ex != null) throw new IPWorksXmppException(ex);
			});
		}



		public string SendMessage(string jabberId)
		{
            if (!rtk_pass) {
      			DoLicenseCheck();
      			rtk_pass = true;
      		}
			try {
    		  // The agent's return value is passed back unchanged, null included.
    		  return obj.SendMessage(jabberId);
   			} catch (MailException _e) { throw new IPWorksXmppException(_e); }
		}
		/// <summary>
		/// The Task result is the message id. When the agent threw, the failure is reported through
		/// SendMessageCompleted and then faults the Task.
		/// </summary>
		public System.Threading.Tasks.Task<string> SendMessageAsync(string jabberId)
		{
		    if (!rtk_pass) {
		        DoLicenseCheck();
		        rtk_pass = true;
		    }
		    if (asyncMethodName.Length > 0) {
		        throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
		    }
		    asyncMethodName = "SendMessageAsync";
			return System.Threading.Tasks.Task.Run(() => {
		        MailException ex = null;
		        // Stays null if the agent throws, but that path rethrows before this value could
		        // be returned.
		        string messageId = null;
				try {
    				messageId = obj.SendMessage(jabberId);
				} catch (MailException _e) { ex = _e; } finally {
		            asyncMethodName = "";
		            if (SendMessageCompleted != null) {
		                XmppAsyncCompletedEventArgs e = new XmppAsyncCompletedEventArgs();
						if (ex != null) {
							e._ErrorCode = ex.ErrorCode();
							e._Description = ex.GetDescription();
						}
						SendMessageCompleted(this, e);
		            }
		        }
		        if (ex != null) throw new IPWorksXmppException(ex);
				// Returned after the finally block, so the Completed event has already fired by
				// the time the Task finishes with this id.
				return messageId;
			});
		}



		/// <summary>
		/// Hands the wrapped stream to the agent's SetSendStream, while SetSendStream below uses
		/// the agent's SetFileSource.
		/// </summary>
		public void SetReceiveStream(Stream receiveStream)
		{
            if (!rtk_pass) {
      			DoLicenseCheck();
      			rtk_pass = true;
      		}
			try {
    		  // The stream is wrapped on every call. Ownership of the stream stays with the
    		  // caller, and this wrapper never closes it.
    		  obj.SetSendStream(StreamAdapter.FromStream(receiveStream));
   			} catch (MailException _e) { throw new IPWorksXmppException(_e); }
		}
		public System.Threading.Tasks.Task SetReceiveStreamAsync(Stream receiveStream)
		{
		    if (!rtk_pass) {
		        DoLicenseCheck();
		        rtk_pass = true;
		    }
		    if (asyncMethodName.Length > 0) {
		        throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
		    }
		    asyncMethodName = "SetReceiveStreamAsync";
			return System.Threading.Tasks.Task.Run(() => {
		        MailException ex = null;
				try {
    				// receiveStream is captured by the lambda and wrapped only when the worker
    				// runs, so it must stay open at least until the Task completes.
    				obj.SetSendStream(StreamAdapter.FromStream(receiveStream));
				} catch (MailException _e) { ex = _e; } finally {
		            asyncMethodName = "";
		            if (SetReceiveStreamCompleted != null) {
		                XmppAsyncCompletedEventArgs e = new XmppAsyncCompletedEventArgs();
						if (ex != null) {
							e._ErrorCode = ex.ErrorCode();
							e._Description = ex.GetDescription();
						}
						SetReceiveStreamCompleted(this, e);
		            }
		        }
		        if (ex != null) throw new IPWorksXmppException(ex);
			});
		}



		public void SetSendStream(Stream sendStream, string filename)
		{
            if (!rtk_pass) {
      			DoLicenseCheck();
      			rtk_pass = true;
      		}
			try {
    		  // filename is passed with the wrapped stream. The Async form wraps the stream on the
    		  // worker thread, so the stream must stay open until the Task completes.
    		  obj.SetFileSource(StreamAdapter.FromStream(sendStream), filename);
   			} catch (MailException _e) { throw new IPWorksXmppException(_e); }
		}
		public System.Threading.Tasks.Task SetSendStreamAsync(Stream sendStream, string filename)
		{
		    if (!rtk_pass) {
		        DoLicenseCheck();
		        rtk_pass = true;
		    }
		    if (asyncMethodName.Length > 0) {
		        throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
		    }
		    asyncMethodName = "SetSendStreamAsync";
			return System.Threading.Tasks.Task.Run(() => {
		        MailException ex = null;
				try {
    				// filename is captured together with sendStream and reaches SetFileSource on
    				// the worker thread unchanged.
    				obj.SetFileSource(StreamAdapter.FromStream(sendStream), filename);
				} catch (MailException _e) { ex = _e; } finally {
		            asyncMethodName = "";
		            if (SetSendStreamCompleted != null) {
		                XmppAsyncCompletedEventArgs e = new XmppAsyncCompletedEventArgs();
						if (ex != null) {
							e._ErrorCode = ex.ErrorCode();
							e._Description = ex.GetDescription();
						}
						SetSendStreamCompleted(this, e);
		            }
		        }
		        if (ex != null) throw new IPWorksXmppException(ex);
			});
		}



		public void SetUserInfoField(string field, string value)
		{
            if (!rtk_pass) {
      			DoLicenseCheck();
      			rtk_pass = true;
      		}
			try {
    		  // field and value go to the agent unchecked. A null or empty argument is left for
    		  // the agent to handle.
    		  obj.AddRosterEntry(field, value);
   			} catch (MailException _e) { throw new IPWorksXmppException(_e); }
		}
		public System.Threading.Tasks.Task SetUserInfoFieldAsync(string field, string value)
		{
		    if (!rtk_pass) {
		        DoLicenseCheck();
		        rtk_pass = true;
		    }
		    if (asyncMethodName.Length > 0) {
		        throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
		    }
		    asyncMethodName = "SetUserInfoFieldAsync";
			return System.Threading.Tasks.Task.Run(() => {
		        MailException ex = null;
				try {
    				// Both strings are captured by the lambda and reach AddRosterEntry on the
    				// worker thread exactly as passed.
    				obj.AddRosterEntry(field, value);
				} catch (MailException _e) { ex = _e; } finally {
		            asyncMethodName = "";
		            if (SetUserInfoFieldCompleted != null) {
		                XmppAsyncCompletedEventArgs e = new XmppAsyncCompletedEventArgs();
						if (ex != null) {
							e._ErrorCode = ex.ErrorCode();
							e._Description = ex.GetDescription();
						}
						SetUserInfoFieldCompleted(this, e);
		            }
		        }
		        if (ex != null) throw new IPWorksXmppException(ex);
			});
		}



		public void SubscribeTo(string jabberId)
		{
            if (!rtk_pass) {
      			DoLicenseCheck();
      			rtk_pass = true;
      		}
			try {
    		  // Forwards the Jabber id to the agent's Subscribe unchanged.
    		  obj.Subscribe(jabberId);
   			} catch (MailException _e) { throw new IPWorksXmppException(_e); }
		}
		public System.Threading.Tasks.Task SubscribeToAsync(string jabberId)
		{
		    if (!rtk_pass) {
		        DoLicenseCheck();
		        rtk_pass = true;
		    }
		    if (asyncMethodName.Length > 0) {
		        throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
		    }
		    asyncMethodName = "SubscribeToAsync";
			return System.Threading.Tasks.Task.Run(() => {
		        MailException ex = null;
				try {
    				obj.Subscribe(jabberId);
				} catch (MailException _e) { ex = _e; } finally {
		            asyncMethodName = "";
		            if (SubscribeToCompleted != null) {
		                XmppAsyncCompletedEventArgs e = new XmppAsyncCompletedEventArgs();
						if (ex != null) {
							e._ErrorCode = ex.ErrorCode();
							e._Description = ex.GetDescription();
						}
						SubscribeToCompleted(this, e);
		            }
		        }
		        if (ex != null) throw new IPWorksXmppException(ex);
			});
		}



		public void Unregister()
		{
            if (!rtk_pass) {
      			DoLicenseCheck();
      			rtk_pass = true;
      		}
			try {
    		  // Takes no server argument, unlike QueryRegister and Register.
    		  obj.Unregister();
   			} catch (MailException _e) { throw new IPWorksXmppException(_e); }
		}
		public System.Threading.Tasks.Task UnregisterAsync()
		{
		    if (!rtk_pass) {
		        DoLicenseCheck();
		        rtk_pass = true;
		    }
		    if (asyncMethodName.Length > 0) {
		        throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
		    }
		    // UnregisterAsync takes no arguments, so the lambda captures nothing besides this
		    // instance.
		    asyncMethodName = "UnregisterAsync";
			return System.Threading.Tasks.Task.Run(() => {
		        MailException ex = null;
				try {
    				obj.Unregister();
				} catch (MailException _e) { ex = _e; } finally {
		            asyncMethodName = "";
		            if (UnregisterCompleted != null) {
		                XmppAsyncCompletedEventArgs e = new XmppAsyncCompletedEventArgs();
						if (ex != null) {
							e._ErrorCode = ex.ErrorCode();
							e._Description = ex.GetDescription();
						}
						UnregisterCompleted(this, e);
		            }
		        }
		        if (ex != null) throw new IPWorksXmppException(ex);
			});
		}



		public void UnsubscribeTo(string jabberId)
		{
            if (!rtk_pass) {
      			DoLicenseCheck();
      			rtk_pass = true;
      		}
			try {
    		  // Forwards to the agent's Unsubscribe, while the Cancel method uses
    		  // DenySubscription.
    		  obj.Unsubscribe(jabberId);
   			} catch (MailException _e) { throw new IPWorksXmppException(_e); }
		}
		public System.Threading.Tasks.Task UnsubscribeToAsync(string jabberId)
		{
		    if (!rtk_pass) {
		        DoLicenseCheck();
		        rtk_pass = true;
		    }
		    if (asyncMethodName.Length > 0) {
		        throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
		    }
		    // Example: a handler on UnsubscribeToCompleted that calls ConnectAsync succeeds,
		    // because the slot is already empty when the event fires.
		    asyncMethodName = "UnsubscribeToAsync";
			return System.Threading.Tasks.Task.Run(() => {
		        MailException ex = null;
				try {
    				obj.Unsubscribe(jabberId);
				} catch (MailException _e) { ex = _e; } finally {
		            asyncMethodName = "";
		            if (UnsubscribeToCompleted != null) {
		                XmppAsyncCompletedEventArgs e = new XmppAsyncCompletedEventArgs();
						if (ex != null) {
							e._ErrorCode = ex.ErrorCode();
							e._Description = ex.GetDescription();
						}
						UnsubscribeToCompleted(this, e);
		            }
		        }
		        if (ex != null) throw new IPWorksXmppException(ex);
			});
		}



		#endregion



		/// <summary>
		/// The static constructor is empty, so IsAndroid and UIAssembly keep their default values
		/// unless they are assigned elsewhere in the class.
		/// </summary>
		static Xmpp() {
		  }

	}

}
