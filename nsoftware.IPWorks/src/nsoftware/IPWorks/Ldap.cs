/*
 * Wraps one Asn1Codec.LdapSession, held in obj, as a .NET Component that exposes an LDAP client.
 * Properties read and write the session's fields, operations call the matching session methods,
 * and each MailException the session throws is rethrown as IPWorksLdapException. The public Fire
 * methods turn raw values into event-args objects and raise the On events; a handler's exception
 * becomes an error report instead of escaping. The first operation on an instance runs a license
 * check, and rtk_pass makes sure it runs only once. Most operations also have an Async variant
 * that runs the same session call through Task.Run, lets only one Async call be pending per
 * instance (tracked by asyncMethodName), and raises a Completed event before the task finishes or
 * faults.
 */
namespace nsoftware.IPWorks {
	using Asn1Codec;
	using System;
	using System.ComponentModel;
	using System.Linq;
	using System.Reflection;
	using System.Threading.Tasks;

	/// <summary>
	/// All LDAP state lives in the session object. This class keeps only the license key and flag,
	/// an optional context object, and the name of the Async call that is pending.
	/// </summary>
	public class Ldap : System.ComponentModel.Component, IIPWorksComponent, ISslEvents {

        /// <summary>
        /// The one session that every property, operation and Fire method goes through. It is
        /// created in the string constructor, disposed by MyDispose and never replaced, so nothing
        /// in this class recreates it after Dispose.
        /// </summary>
        private Asn1Codec.LdapSession obj;
		/// <summary>
		/// Lock object handed to the session at construction. SyncRoot reads and replaces the
		/// session's own sync root through GetSyncRoot and SetSyncRoot and never updates this
		/// field, so after SyncRoot is assigned the two may no longer be the same object.
		/// </summary>
		private object syncObj;

		/// <summary>
		/// Runtime license key; null or empty means no key has been given. It is set by the string
		/// constructor, by the RuntimeLicense setter, or lazily by the RuntimeLicense getter. It is
		/// passed to every license check and to the LicenseInfo query in Config.
		/// </summary>
		private String rtk;
		/// <summary>
		/// Becomes true once a license check has run for this instance. Config and every operation
		/// test it first, so DoLicenseCheck runs at most once per instance unless it throws
		/// something other than a LicenseException, which leaves the flag false.
		/// </summary>
		private bool rtk_pass = false;

		/// <summary>
		/// Holds the context passed to Ldap(Object); nothing else in this class assigns it.
		/// </summary>
		private Object uiContext = null;

		private static bool IsAndroid = false;
		private static Assembly UIAssembly;



		/// <summary>
		/// Passes an empty key to the string constructor, which leaves rtk_pass false. The license
		/// check therefore waits until the first operation or Config call.
		/// </summary>
		public Ldap() : this("") { }

		/// <summary>
		/// The string constructor runs first, so the session and its defaults are fully set up
		/// before the context is stored.
		/// </summary>
		public Ldap(Object context) : this("") {
			this.uiContext = context;
		}

		// async method support
		private string asyncMethodName = "";
		
		/// <summary>
		/// Creates the session and writes its starting values in a fixed order. Several of these
		/// match DefaultValue attributes on the public properties: empty DN, host and sort keys,
		/// zero page size and limits, SearchReturnValues true, Timeout 60. Changing one side
		/// without the other makes a property's declared default differ from its real starting
		/// value. LDAPVersion, ServerPort and DeleteOldRDN are not written here, so they keep
		/// whatever the session starts with.
		/// </summary>
		public Ldap(string rtk) : base () {
			// A MailException from the session constructor or from any setter is swallowed.
			// Construction then continues, but the setters after the one that threw are not run.
			try {
				this.syncObj = new object();
				// The session gets a reference back to this component along with the lock object
				// created just above.
				obj = new Asn1Codec.LdapSession(this, syncObj);
				// AuthMechanism is read and written through the session's RetryCount accessors, so
				// this call sets the starting AuthMechanism.
				obj.SetRetryCount(0);
				obj.SetBaseDn("");
				obj.SetPageSize(0);
				obj.SetDerefAliases(0);
				obj.SetTypesOnly(true);
				obj.SetSearchScope(2);
				obj.SetSizeLimit(0);
				obj.SetTimeLimit(0);
				obj.SetHost("");
				obj.SetSortKeys("");
				obj.SetSslMode(3);
				obj.SetTimeoutCount(60);
			}
			catch(Asn1Codec.MailException ce){ }

			// A non-empty key is checked at once and marks the instance as licensed. A null or
			// empty key leaves the check to the first operation. DoLicenseCheck absorbs a
			// LicenseException, but any other exception from the check leaves this constructor.
			if (rtk != null && rtk.Length > 0) {
				this.rtk = rtk;
				DoLicenseCheck();
				this.rtk_pass = true;
			}



		}

		/// <summary>
		/// Disposes the session this component owns.
		/// </summary>
		private void MyDispose() {
			obj.Dispose();
		}

		/// <summary>
		/// Disposes the session whatever the disposing flag says. The finally makes the base
		/// Component disposal run even if the session's Dispose throws; that exception still
		/// propagates afterwards.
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
		/// Calls the license manager's CheckLicense for this type with the current key. A
		/// LicenseException is handed to ShowTrialDialog and then counted as a pass by setting
		/// rtk_pass. Any other exception type escapes, rtk_pass stays false, and the next operation
		/// checks again.
		/// </summary>
		private void DoLicenseCheck() {
			try {
				Asn1Codec.LicenseManager.CheckLicense(33, typeof(Ldap), rtk);
			}
			catch (Asn1Codec.LicenseException ge){
				string title = "IPWorks 2020 (Ldap)";
				string message = ge.Message;
				ShowTrialDialog(message, title);
				rtk_pass = true;
			}
		}

		/// <summary>
		/// The body is empty, so the message and title built by DoLicenseCheck go nowhere.
		/// </summary>
		private void ShowTrialDialog(String error, String title) {
		}

		[Category("LDAP"),    DefaultValue("")]
		[Description ("Runtime license key (derived automatically from the development license).")]
		public string RuntimeLicense {
			// A cached non-empty key is returned first without asking the license manager.
			get {
				if (this.rtk != null && this.rtk.Length > 0) return this.rtk;

				// Otherwise the license manager is asked and its answer is stored in rtk. Any
				// exception is swallowed, and the status written back through the ref argument is
				// never read.
				try {
					int status = 0;
					this.rtk = Asn1Codec.LicenseManager.GetRuntimeLicense(33, typeof(Ldap), ref status);
				}
				catch (Exception ex) { }

				// A non-null empty result is returned as is but does not count as cached. For
				// example, if the manager returns "", this read returns "" and the next read asks
				// the manager again.
				if (this.rtk != null) return this.rtk;

				return "";
			}
			// Null and empty assignments are ignored and keep the current key. The value "-" is
			// first stored like any key and then set to null, so the next read asks the license
			// manager again. Changing the key never resets rtk_pass, so an instance that already
			// passed its check is not checked again.
			set {
				if (value != null && value.Length > 0) { this.rtk = value; }
				if (value == "-") { this.rtk = null; }
			}
		}

		[DefaultValue("IPWorks 2020 - www.nsoftware.example")]
		[Description ("Information about the component. Click to visit the product web page.")]
		public  string About {
			// Always returns the same fixed string, and the empty setter throws assignments away,
			// so the property reads the same whatever is set.
			get { return "IPWorks 2020 [Build 8131]"; }
			set { }
		}

		/** 
		  *Fired for each computer entry returned. 
		*/
		[Description ("Fired for each computer entry returned.")]
		public event OnComputerListHandler OnComputerList;
		public delegate void OnComputerListHandler(object sender, LdapComputerListEventArgs e);

		/// <summary>
		/// EditorBrowsable(Never) only hides this method from editor member lists. It stays public
		/// and can be called by any code holding the component.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireComputerList(string name, string operatingSystem, string lastLogon, int logonCount, string dn) {
			// Every Fire method has this shape. Event args are built only when a handler is
			// attached, and Charset is taken from the session's encoding. If the handler throws,
			// the exception is wrapped in a MailException with code -1 and a message naming the
			// event, raised again through OnError via ReportEventError, and then passed to the
			// session's ReportError. Nothing is rethrown, so the code calling a Fire method sees
			// no handler exception unless the OnError handler itself throws.
			if (OnComputerList != null) {
				LdapComputerListEventArgs e = new LdapComputerListEventArgs();
				e.Charset = obj.GetEncoding();
				e._name = name;
				e._operatingSystem = operatingSystem;
				e._lastLogon = lastLogon;
				e._logonCount = logonCount;
				e._dn = dn;
				try {
					this.OnComputerList(this, e);
				}
				catch (Exception ex) {
					// Every handler failure reported from these Fire methods carries the same
					// fixed code, -1, and the handler's own exception is kept as the inner
					// exception.
					Asn1Codec.MailException ce = new Asn1Codec.MailException(ex, -1, "An unhandled error occurred in the ComputerList event handler: " + ex.Message);
					ReportEventError(ce);
					obj.ReportError(ce);
				}
			}
		}

		/** 
		  *Fired immediately after a connection completes (or fails). 
		*/
		[Description ("Fired immediately after a connection completes (or fails).")]
		public event OnConnectedHandler OnConnected;
		public delegate void OnConnectedHandler(object sender, LdapConnectedEventArgs e);

		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireConnected(int statusCode, string description) {
			// Same shape as FireComputerList. The status code and description are copied into the
			// args without being checked or changed.
			if (OnConnected != null) {
				LdapConnectedEventArgs e = new LdapConnectedEventArgs();
				e.Charset = obj.GetEncoding();
				e._StatusCode = statusCode;
				e._Description = description;
				try {
					this.OnConnected(this, e);
				}
				catch (Exception ex) {
					Asn1Codec.MailException ce = new Asn1Codec.MailException(ex, -1, "An unhandled error occurred in the Connected event handler: " + ex.Message);
					ReportEventError(ce);
					obj.ReportError(ce);
				}
			}
		}

		/** 
		  *Fired to indicate changes in connection state. 
		*/
		[Description ("Fired to indicate changes in connection state.")]
		public event OnConnectionStatusHandler OnConnectionStatus;
		public delegate void OnConnectionStatusHandler(object sender, LdapConnectionStatusEventArgs e);

		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireConnectionStatus(string connectionEvent, int statusCode, string description) {
			// Carries the connection event name together with the status fields; this method does
			// not interpret any of them.
			if (OnConnectionStatus != null) {
				LdapConnectionStatusEventArgs e = new LdapConnectionStatusEventArgs();
				e.Charset = obj.GetEncoding();
				e._ConnectionEvent = connectionEvent;
				e._StatusCode = statusCode;
				e._Description = description;
				try {
					this.OnConnectionStatus(this, e);
				}
				catch (Exception ex) {
					Asn1Codec.MailException ce = new Asn1Codec.MailException(ex, -1, "An unhandled error occurred in the ConnectionStatus event handler: " + ex.Message);
					ReportEventError(ce);
					obj.ReportError(ce);
				}
			}
		}

		/** 
		  *Fired when a connection is closed. 
		*/
		[Description ("Fired when a connection is closed.")]
		public event OnDisconnectedHandler OnDisconnected;
		public delegate void OnDisconnectedHandler(object sender, LdapDisconnectedEventArgs e);

		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireDisconnected(int statusCode, string description) {
			// Same shape as FireConnected, with the same two values copied through.
			if (OnDisconnected != null) {
				LdapDisconnectedEventArgs e = new LdapDisconnectedEventArgs();
				e.Charset = obj.GetEncoding();
				e._StatusCode = statusCode;
				e._Description = description;
				try {
					this.OnDisconnected(this, e);
				}
				catch (Exception ex) {
					Asn1Codec.MailException ce = new Asn1Codec.MailException(ex, -1, "An unhandled error occurred in the Disconnected event handler: " + ex.Message);
					ReportEventError(ce);
					obj.ReportError(ce);
				}
			}
		}

		/** 
		  *Information about errors during data delivery. 
		*/
		[Description ("Information about errors during data delivery.")]
		public event OnErrorHandler OnError;
		public delegate void OnErrorHandler(object sender, LdapErrorEventArgs e);

		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireError(int errorCode, string description) {
			// Unlike the other Fire methods, a failing OnError handler is reported only to the
			// session and not through ReportEventError. ReportEventError would call this same
			// OnError handler again while it is still failing.
			if (OnError != null) {
				LdapErrorEventArgs e = new LdapErrorEventArgs();
				e.Charset = obj.GetEncoding();
				e._ErrorCode = errorCode;
				e._Description = description;
				try {
					this.OnError(this, e);
				}
				catch (Exception ex) {
					Asn1Codec.MailException ce = new Asn1Codec.MailException(ex, -1, "An unhandled error occurred in the Error event handler: " + ex.Message);
					obj.ReportError(ce);
				}
			}
		}

		/** 
		  *Fired for LDAP V3 Extended Responses. 
		*/
		[Description ("Fired for LDAP V3 Extended Responses.")]
		public event OnExtendedResponseHandler OnExtendedResponse;
		public delegate void OnExtendedResponseHandler(object sender, LdapExtendedResponseEventArgs e);

		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireExtendedResponse(int messageId, string DN, int resultCode, string resultDescription, string responseName, byte[] responseValue) {
			// Passes six values through unchanged; the response value array is stored by
			// reference, so the handler sees the caller's buffer and not a copy.
			if (OnExtendedResponse != null) {
				LdapExtendedResponseEventArgs e = new LdapExtendedResponseEventArgs();
				e.Charset = obj.GetEncoding();
				e._MessageId = messageId;
				e._DN = DN;
				e._ResultCode = resultCode;
				e._ResultDescription = resultDescription;
				e._ResponseName = responseName;
				e._ResponseValueB = responseValue;
				try {
					this.OnExtendedResponse(this, e);
				}
				catch (Exception ex) {
					Asn1Codec.MailException ce = new Asn1Codec.MailException(ex, -1, "An unhandled error occurred in the ExtendedResponse event handler: " + ex.Message);
					ReportEventError(ce);
					obj.ReportError(ce);
				}
			}
		}

		/** 
		  *Fired for each group entry returned. 
		*/
		[Description ("Fired for each group entry returned.")]
		public event OnGroupListHandler OnGroupList;
		public delegate void OnGroupListHandler(object sender, LdapGroupListEventArgs e);

		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireGroupList(string name, string description, string dn) {
			// Same shape as FireComputerList, with a group's name, description and DN.
			if (OnGroupList != null) {
				LdapGroupListEventArgs e = new LdapGroupListEventArgs();
				e.Charset = obj.GetEncoding();
				e._name = name;
				e._description = description;
				e._dn = dn;
				try {
					this.OnGroupList(this, e);
				}
				catch (Exception ex) {
					Asn1Codec.MailException ce = new Asn1Codec.MailException(ex, -1, "An unhandled error occurred in the GroupList event handler: " + ex.Message);
					ReportEventError(ce);
					obj.ReportError(ce);
				}
			}
		}

		/** 
		  *Provides detailed information about the interaction with the server. 
		*/
		[Description ("Provides detailed information about the interaction with the server.")]
		public event OnPITrailHandler OnPITrail;
		public delegate void OnPITrailHandler(object sender, LdapPITrailEventArgs e);

		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FirePITrail(int direction, string description, string message) {
			// Direction, description and message are copied into the args as given; this method
			// neither filters nor formats them.
			if (OnPITrail != null) {
				LdapPITrailEventArgs e = new LdapPITrailEventArgs();
				e.Charset = obj.GetEncoding();
				e._Direction = direction;
				e._Description = description;
				e._Message = message;
				try {
					this.OnPITrail(this, e);
				}
				catch (Exception ex) {
					Asn1Codec.MailException ce = new Asn1Codec.MailException(ex, -1, "An unhandled error occurred in the PITrail event handler: " + ex.Message);
					ReportEventError(ce);
					obj.ReportError(ce);
				}
			}
		}

		/** 
		  *Fired for every server response, except search responses. 
		*/
		[Description ("Fired for every server response, except search responses.")]
		public event OnResultHandler OnResult;
		public delegate void OnResultHandler(object sender, LdapResultEventArgs e);

		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireResult(int messageId, string DN, int resultCode, string resultDescription) {
			// Same shape as FireSearchComplete, with the message id, DN, result code and
			// description taken as given.
			if (OnResult != null) {
				LdapResultEventArgs e = new LdapResultEventArgs();
				e.Charset = obj.GetEncoding();
				e._MessageId = messageId;
				e._DN = DN;
				e._ResultCode = resultCode;
				e._ResultDescription = resultDescription;
				try {
					this.OnResult(this, e);
				}
				catch (Exception ex) {
					Asn1Codec.MailException ce = new Asn1Codec.MailException(ex, -1, "An unhandled error occurred in the Result event handler: " + ex.Message);
					ReportEventError(ce);
					obj.ReportError(ce);
				}
			}
		}

		/** 
		  *Fired upon completion of a search operation. 
		*/
		[Description ("Fired upon completion of a search operation.")]
		public event OnSearchCompleteHandler OnSearchComplete;
		public delegate void OnSearchCompleteHandler(object sender, LdapSearchCompleteEventArgs e);

		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireSearchComplete(int messageId, string DN, int resultCode, string resultDescription) {
			// Carries the same four fields as FireResult but raises OnSearchComplete instead of
			// OnResult.
			if (OnSearchComplete != null) {
				LdapSearchCompleteEventArgs e = new LdapSearchCompleteEventArgs();
				e.Charset = obj.GetEncoding();
				e._MessageId = messageId;
				e._DN = DN;
				e._ResultCode = resultCode;
				e._ResultDescription = resultDescription;
				try {
					this.OnSearchComplete(this, e);
				}
				catch (Exception ex) {
					Asn1Codec.MailException ce = new Asn1Codec.MailException(ex, -1, "An unhandled error occurred in the SearchComplete event handler: " + ex.Message);
					ReportEventError(ce);
					obj.ReportError(ce);
				}
			}
		}

		/** 
		  *Fired for every page returned from a search operation. 
		*/
		[Description ("Fired for every page returned from a search operation.")]
		public event OnSearchPageHandler OnSearchPage;
		public delegate void OnSearchPageHandler(object sender, LdapSearchPageEventArgs e);

		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireSearchPage(int messageId, string DN, int resultCode, string resultDescription, bool[] cancelSearch) {
			if (OnSearchPage != null) {
				LdapSearchPageEventArgs e = new LdapSearchPageEventArgs();
				e.Charset = obj.GetEncoding();
				e._MessageId = messageId;
				e._DN = DN;
				e._ResultCode = resultCode;
				e._ResultDescription = resultDescription;
				e._CancelSearch = cancelSearch[0];
				try {
					this.OnSearchPage(this, e);
				}
				catch (Exception ex) {
					Asn1Codec.MailException ce = new Asn1Codec.MailException(ex, -1, "An unhandled error occurred in the SearchPage event handler: " + ex.Message);
					ReportEventError(ce);
					obj.ReportError(ce);
				}
				// The write-back comes after the catch, so a value the handler set before throwing
				// is still returned to the caller.
				cancelSearch[0] = e._CancelSearch;
			}
		}

		/** 
		  *Fired for every entry returned from a search operation. 
		*/
		[Description ("Fired for every entry returned from a search operation.")]
		public event OnSearchResultHandler OnSearchResult;
		public delegate void OnSearchResultHandler(object sender, LdapSearchResultEventArgs e);

		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireSearchResult(int messageId, string DN) {
			// Only the message id and DN travel with this event. The entry's attributes are not
			// copied into these args.
			if (OnSearchResult != null) {
				LdapSearchResultEventArgs e = new LdapSearchResultEventArgs();
				e.Charset = obj.GetEncoding();
				e._MessageId = messageId;
				e._DN = DN;
				try {
					this.OnSearchResult(this, e);
				}
				catch (Exception ex) {
					Asn1Codec.MailException ce = new Asn1Codec.MailException(ex, -1, "An unhandled error occurred in the SearchResult event handler: " + ex.Message);
					ReportEventError(ce);
					obj.ReportError(ce);
				}
			}
		}

		/** 
		  *Fired for every result reference returned from a search operation. 
		*/
		[Description ("Fired for every result reference returned from a search operation.")]
		public event OnSearchResultReferenceHandler OnSearchResultReference;
		public delegate void OnSearchResultReferenceHandler(object sender, LdapSearchResultReferenceEventArgs e);

		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireSearchResultReference(int messageId, string ldapUrl) {
			// The reference URL is passed through as a plain string; this method does not parse or
			// check it.
			if (OnSearchResultReference != null) {
				LdapSearchResultReferenceEventArgs e = new LdapSearchResultReferenceEventArgs();
				e.Charset = obj.GetEncoding();
				e._MessageId = messageId;
				e._LdapUrl = ldapUrl;
				try {
					this.OnSearchResultReference(this, e);
				}
				catch (Exception ex) {
					Asn1Codec.MailException ce = new Asn1Codec.MailException(ex, -1, "An unhandled error occurred in the SearchResultReference event handler: " + ex.Message);
					ReportEventError(ce);
					obj.ReportError(ce);
				}
			}
		}

		/** 
		  *Fired after the server presents its certificate to the client. 
		*/
		[Description ("Fired after the server presents its certificate to the client.")]
		public event OnSSLServerAuthenticationHandler OnSSLServerAuthentication;
		public delegate void OnSSLServerAuthenticationHandler(object sender, LdapSSLServerAuthenticationEventArgs e);

		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireSSLServerAuthentication(byte[] certEncoded, string certSubject, string certIssuer, string status, bool[] accept) {
			if (OnSSLServerAuthentication != null) {
				LdapSSLServerAuthenticationEventArgs e = new LdapSSLServerAuthenticationEventArgs();
				e.Charset = obj.GetEncoding();
				e._CertEncodedB = certEncoded;
				e._CertSubject = certSubject;
				e._CertIssuer = certIssuer;
				e._Status = status;
				e._Accept = accept[0];
				try {
					this.OnSSLServerAuthentication(this, e);
				}
				catch (Exception ex) {
					Asn1Codec.MailException ce = new Asn1Codec.MailException(ex, -1, "An unhandled error occurred in the SSLServerAuthentication event handler: " + ex.Message);
					ReportEventError(ce);
					obj.ReportError(ce);
				}
				accept[0] = e._Accept;
			}
		}

		/** 
		  *Shows the progress of the secure connection. 
		*/
		[Description ("Shows the progress of the secure connection.")]
		public event OnSSLStatusHandler OnSSLStatus;
		public delegate void OnSSLStatusHandler(object sender, LdapSSLStatusEventArgs e);

		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireSSLStatus(string message) {
			// Carries only a status message string, copied into the args unchanged.
			if (OnSSLStatus != null) {
				LdapSSLStatusEventArgs e = new LdapSSLStatusEventArgs();
				e.Charset = obj.GetEncoding();
				e._Message = message;
				try {
					this.OnSSLStatus(this, e);
				}
				catch (Exception ex) {
					Asn1Codec.MailException ce = new Asn1Codec.MailException(ex, -1, "An unhandled error occurred in the SSLStatus event handler: " + ex.Message);
					ReportEventError(ce);
					obj.ReportError(ce);
				}
			}
		}

		/** 
		  *Fired once for each user entry returned. 
		*/
		[Description ("Fired once for each user entry returned.")]
		public event OnUserListHandler OnUserList;
		public delegate void OnUserListHandler(object sender, LdapUserListEventArgs e);

		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireUserList(string name, string description, string lastLogon, string memberOf, string dn) {
			// Same shape as FireComputerList, with five user fields copied as given.
			if (OnUserList != null) {
				LdapUserListEventArgs e = new LdapUserListEventArgs();
				e.Charset = obj.GetEncoding();
				e._name = name;
				e._description = description;
				e._lastLogon = lastLogon;
				e._memberOf = memberOf;
				e._dn = dn;
				try {
					this.OnUserList(this, e);
				}
				catch (Exception ex) {
					Asn1Codec.MailException ce = new Asn1Codec.MailException(ex, -1, "An unhandled error occurred in the UserList event handler: " + ex.Message);
					ReportEventError(ce);
					obj.ReportError(ce);
				}
			}
		}

		
		/// <summary>
		/// Raises OnError for a wrapped handler failure. Unlike FireError, it leaves Charset unset
		/// on these args. It has no try/catch, so an exception from the OnError handler leaves the
		/// calling Fire method before the session's ReportError runs.
		/// </summary>
		private void ReportEventError(Asn1Codec.MailException ce) {
			if (OnError != null) {
				LdapErrorEventArgs e = new LdapErrorEventArgs();
				e._ErrorCode = ce.ErrorCode();
				e._Description = ce.GetDescription();
				this.OnError(this, e);
			}
		}
		/// <summary>
		/// Completed events for the Async methods, one per operation. Each receives
		/// LdapAsyncCompletedEventArgs whose error code and description are filled only when the
		/// session call threw a MailException. They are raised on the thread that Task.Run uses,
		/// not on the caller's thread.
		/// </summary>
		public event OnAbandonCompletedHandler AbandonCompleted;
		public delegate void OnAbandonCompletedHandler(object sender, LdapAsyncCompletedEventArgs e);
		public event OnAddCompletedHandler AddCompleted;
		public delegate void OnAddCompletedHandler(object sender, LdapAsyncCompletedEventArgs e);
		public event OnAttrCompletedHandler AttrCompleted;
		public delegate void OnAttrCompletedHandler(object sender, LdapAsyncCompletedEventArgs e);
		public event OnBindCompletedHandler BindCompleted;
		public delegate void OnBindCompletedHandler(object sender, LdapAsyncCompletedEventArgs e);
		public event OnChangePasswordCompletedHandler ChangePasswordCompleted;
		public delegate void OnChangePasswordCompletedHandler(object sender, LdapAsyncCompletedEventArgs e);
		public event OnCompareCompletedHandler CompareCompleted;
		public delegate void OnCompareCompletedHandler(object sender, LdapAsyncCompletedEventArgs e);
		public event OnDeleteCompletedHandler DeleteCompleted;
		public delegate void OnDeleteCompletedHandler(object sender, LdapAsyncCompletedEventArgs e);
		public event OnExtendedRequestCompletedHandler ExtendedRequestCompleted;
		public delegate void OnExtendedRequestCompletedHandler(object sender, LdapAsyncCompletedEventArgs e);
		public event OnListComputersCompletedHandler ListComputersCompleted;
		public delegate void OnListComputersCompletedHandler(object sender, LdapAsyncCompletedEventArgs e);
		public event OnListGroupMembersCompletedHandler ListGroupMembersCompleted;
		public delegate void OnListGroupMembersCompletedHandler(object sender, LdapAsyncCompletedEventArgs e);
		public event OnListGroupsCompletedHandler ListGroupsCompleted;
		public delegate void OnListGroupsCompletedHandler(object sender, LdapAsyncCompletedEventArgs e);
		public event OnListUserGroupsCompletedHandler ListUserGroupsCompleted;
		public delegate void OnListUserGroupsCompletedHandler(object sender, LdapAsyncCompletedEventArgs e);
		public event OnModifyCompletedHandler ModifyCompleted;
		public delegate void OnModifyCompletedHandler(object sender, LdapAsyncCompletedEventArgs e);
		public event OnModifyRDNCompletedHandler ModifyRDNCompleted;
		public delegate void OnModifyRDNCompletedHandler(object sender, LdapAsyncCompletedEventArgs e);
		public event OnMoveToDNCompletedHandler MoveToDNCompleted;
		public delegate void OnMoveToDNCompletedHandler(object sender, LdapAsyncCompletedEventArgs e);
		public event OnSearchCompletedHandler SearchCompleted;
		public delegate void OnSearchCompletedHandler(object sender, LdapAsyncCompletedEventArgs e);
		public event OnUnbindCompletedHandler UnbindCompleted;
		public delegate void OnUnbindCompletedHandler(object sender, LdapAsyncCompletedEventArgs e);
		/** 
		  *An object that can be used to synchronize access to this component. 
		*/
		[Description ("Gets or sets an object that can be used to synchronize access to this component.")]
		public object SyncRoot { get { return obj.GetSyncRoot(); } set { obj.SetSyncRoot(value); } }


		/** 
		  *Enables or disables data reception from the server. 
		*/
		[Category("LDAP"), DefaultValue(true)]
		[Description ("Enables or disables data reception from the server.")]
		public bool AcceptData { 
			// Uses the session's AutoRead flag. Like every property below, a MailException from
			// the session reaches callers as an IPWorksLdapException that wraps it.
			get { 
				try {
					return obj.IsAutoRead(); 
				}
				catch(Asn1Codec.MailException ce){
					throw new IPWorksLdapException(ce);
				}
			} 
			set { 
				try {
					obj.SetAutoRead((bool)value);
				}
				catch(Asn1Codec.MailException ce){
					throw new IPWorksLdapException(ce);
				}
			} 
		}

		/** 
		  *Attributes for the current entry. 
		*/
		[Category("LDAP"),    ]
		[Description ("Attributes for the current entry.")]
		public LDAPAttributeList Attributes { 
			// Each read builds a new list wrapper around the session's attribute collection, so
			// two reads return different wrapper objects. The second argument here is false, while
			// References passes true.
			get { 
				try {
					return new LDAPAttributeList(obj.GetAttributes(), false); 
				}
				catch(Asn1Codec.MailException ce){
					throw new IPWorksLdapException(ce);
				}
			} 
		}

		/** 
		  *The authentication mechanism to be used when connecting to the LDAP server. 
		*/
		[Category("LDAP"), DefaultValue(LdapAuthMechanisms.lamSimple)]
		[Description ("The authentication mechanism to be used when connecting to the LDAP server.")]
		public LdapAuthMechanisms AuthMechanism { 
			// Stored through the session's RetryCount accessors. The getter casts the stored int
			// to the enum without a range check, so a number outside the enum's members reads back
			// as an undefined enum value.
			get { 
				try {
					return (LdapAuthMechanisms)obj.GetRetryCount(); 
				}
				catch(Asn1Codec.MailException ce){
					throw new IPWorksLdapException(ce);
				}
			} 
			set { 
				try {
					obj.SetRetryCount((int)value);
				}
				catch(Asn1Codec.MailException ce){
					throw new IPWorksLdapException(ce);
				}
			} 
		}

		/** 
		  *Shows whether the component is connected. 
		*/
		[Category("LDAP"), DefaultValue(false)]
		[Description ("Shows whether the component is connected.")]
		public bool Connected { 
			// A read asks the session's IsConnected2. An assignment is handed to ConnectInternal
			// instead of being stored, so what a later read returns depends on the outcome of that
			// call.
			get { 
				try {
					return obj.IsConnected2(); 
				}
				catch(Asn1Codec.MailException ce){
					throw new IPWorksLdapException(ce);
				}
			} 
			set { 
				try {
					obj.ConnectInternal((bool)value);
				}
				catch(Asn1Codec.MailException ce){
					throw new IPWorksLdapException(ce);
				}
			} 
		}

		/** 
		  *Controls whether the old RDN (Relative Distinguished Name) should be deleted. 
		*/
		[Category("LDAP"), DefaultValue(true)]
		[Description ("Controls whether the old RDN (Relative Distinguished Name) should be deleted.")]
		public bool DeleteOldRDN { 
			// Stored through the session's DeleteOldRdn accessors. The constructor does not write
			// it, so its starting value comes from the session and not from the DefaultValue
			// attribute.
			get { 
				try {
					return obj.GetDeleteOldRdn(); 
				}
				catch(Asn1Codec.MailException ce){
					throw new IPWorksLdapException(ce);
				}
			} 
			set { 
				try {
					obj.SetDeleteOldRdn((bool)value);
				}
				catch(Asn1Codec.MailException ce){
					throw new IPWorksLdapException(ce);
				}
			} 
		}

		/** 
		  *The Distinguished Name used as the base for LDAP operations. 
		*/
		[Category("LDAP"), DefaultValue("")]
		[Description ("The Distinguished Name used as the base for LDAP operations.")]
		public string DN { 
			// Uses the session's BaseDn, which the constructor sets to empty. Add, Delete, Modify
			// and ModifyRDN take no DN argument, so whatever is here when they run is what the
			// session holds.
			get { 
				try {
					return obj.GetBaseDn(); 
				}
				catch(Asn1Codec.MailException ce){
					throw new IPWorksLdapException(ce);
				}
			} 
			set { 
				try {
					obj.SetBaseDn((string)value);
				}
				catch(Asn1Codec.MailException ce){
					throw new IPWorksLdapException(ce);
				}
			} 
		}

		/** 
		  *A set of properties related to firewall access. 
		*/
		[Category("LDAP"),    ]
		[Description ("A set of properties related to firewall access.")]
		public  Firewall Firewall { 
			// Each read wraps the session's settings in a new Firewall object; null passes through
			// unchanged in both directions. The setter gives the session the unwrapped settings
			// object.
			get { 
				try {
					FirewallSettings val = obj.GetFirewall(); 
					return (val != null) ? new Firewall(val) : null;
				}
				catch(Asn1Codec.MailException ce){
					throw new IPWorksLdapException(ce);
				}
			} 
			set { 
				try {
					obj.SetFirewall(value != null ? value.Unwrap() : null);
				}
				catch(Asn1Codec.MailException ce){
					throw new IPWorksLdapException(ce);
				}
			} 
		}

		/// <summary>
		/// This follows the ShouldSerialize naming convention of System.ComponentModel: designer
		/// serialization writes Firewall out only when the session holds settings.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeFirewall() { return this.Firewall != null; }

		/** 
		  *The current status of the component. 
		*/
		[Category("LDAP"), DefaultValue(true)]
		[Description ("The current status of the component.")]
		public bool Idle { 
			// Read-only; the value comes straight from the session's IsIdle on every read.
			get { 
				try {
					return obj.IsIdle(); 
				}
				catch(Asn1Codec.MailException ce){
					throw new IPWorksLdapException(ce);
				}
			} 
		}

		/** 
		  *The version of LDAP used. 
		*/
		[Category("LDAP"), DefaultValue(3)]
		[Description ("The version of LDAP used.")]
		public int LDAPVersion { 
			// Uses the session's protocol version. The constructor never writes it, so its
			// starting value comes from the session.
			get { 
				try {
					return obj.GetProtocolVersion(); 
				}
				catch(Asn1Codec.MailException ce){
					throw new IPWorksLdapException(ce);
				}
			} 
			set { 
				try {
					obj.SetProtocolVersion((int)value);
				}
				catch(Asn1Codec.MailException ce){
					throw new IPWorksLdapException(ce);
				}
			} 
		}

		/** 
		  *The name of the local host or user-assigned IP interface through which connections are initiated or accepted. 
		*/
		[Category("LDAP"), DefaultValue("")]
		[Description ("The name of the local host or user-assigned IP interface through which connections are initiated or accepted.")]
		public string LocalHost { 
			// The string is passed to and from the session unchanged; no address parsing or
			// checking happens here.
			get { 
				try {
					return obj.GetLocalHost(); 
				}
				catch(Asn1Codec.MailException ce){
					throw new IPWorksLdapException(ce);
				}
			} 
			set { 
				try {
					obj.SetLocalHost((string)value);
				}
				catch(Asn1Codec.MailException ce){
					throw new IPWorksLdapException(ce);
				}
			} 
		}

		/** 
		  *The message identifier for the next LDAP request. 
		*/
		[Category("LDAP"), DefaultValue(1)]
		[Description ("The message identifier for the next LDAP request.")]
		public int MessageId { 
			// The setter passes any int to the session without a check, zero and negative values
			// included.
			get { 
				try {
					return obj.GetMessageId(); 
				}
				catch(Asn1Codec.MailException ce){
					throw new IPWorksLdapException(ce);
				}
			} 
			set { 
				try {
					obj.SetMessageId((int)value);
				}
				catch(Asn1Codec.MailException ce){
					throw new IPWorksLdapException(ce);
				}
			} 
		}

		/** 
		  *The maximum number of results per page for the Search method. 
		*/
		[Category("LDAP"), DefaultValue(0)]
		[Description ("The maximum number of results per page for the Search method.")]
		public int PageSize { 
			// The constructor's zero is passed on as is. No range check happens here, so negative
			// values go to the session too.
			get { 
				try {
					return obj.GetPageSize(); 
				}
				catch(Asn1Codec.MailException ce){
					throw new IPWorksLdapException(ce);
				}
			} 
			set { 
				try {
					obj.SetPageSize((int)value);
				}
				catch(Asn1Codec.MailException ce){
					throw new IPWorksLdapException(ce);
				}
			} 
		}

		/** 
		  *The password used to authenticate to the LDAP server. 
		*/
		[Category("LDAP"), DefaultValue("")]
		[Description ("The password used to authenticate to the LDAP server.")]
		public string Password { 
			// The getter returns the session's stored value, so the password can be read back from
			// the component.
			get { 
				try {
					return obj.GetPassword(); 
				}
				catch(Asn1Codec.MailException ce){
					throw new IPWorksLdapException(ce);
				}
			} 
			set { 
				try {
					obj.SetPassword((string)value);
				}
				catch(Asn1Codec.MailException ce){
					throw new IPWorksLdapException(ce);
				}
			} 
		}

		/** 
		  *Collection of references returned from the server. 
		*/
		[Category("LDAP"),    ]
		[Description ("Collection of references returned from the server.")]
		public LDAPReferenceList References { 
			// Each read builds a new wrapper around the session's reference collection, passing
			// true as the second argument.
			get { 
				try {
					return new LDAPReferenceList(obj.GetReferences(), true); 
				}
				catch(Asn1Codec.MailException ce){
					throw new IPWorksLdapException(ce);
				}
			} 
		}

		/** 
		  *The result code returned in the last server response. 
		*/
		[Category("LDAP"), DefaultValue(0)]
		[Description ("The result code returned in the last server response.")]
		public int ResultCode { 
			// Read-only view of the session's result code. Like ResultDescription and ResultDN, it
			// changes only as the session updates it.
			get { 
				try {
					return obj.GetResultCode(); 
				}
				catch(Asn1Codec.MailException ce){
					throw new IPWorksLdapException(ce);
				}
			} 
		}

		/** 
		  *The descriptive text returned in the last server response (if any). 
		*/
		[Category("LDAP"), DefaultValue("")]
		[Description ("The descriptive text returned in the last server response (if any).")]
		public string ResultDescription { 
			// Read-only; comes from the session's GetResultDiagnostic.
			get { 
				try {
					return obj.GetResultDiagnostic(); 
				}
				catch(Asn1Codec.MailException ce){
					throw new IPWorksLdapException(ce);
				}
			} 
		}

		/** 
		  *The Distinguished Name returned in the last server response (if any). 
		*/
		[Category("LDAP"), DefaultValue("")]
		[Description ("The Distinguished Name returned in the last server response (if any).")]
		public string ResultDN { 
			// Read-only; comes from the session's GetMatchedDn.
			get { 
				try {
					return obj.GetMatchedDn(); 
				}
				catch(Asn1Codec.MailException ce){
					throw new IPWorksLdapException(ce);
				}
			} 
		}

		/** 
		  *Controls alias dereferencing during searching. 
		*/
		[Category("Search"), DefaultValue(LdapSearchDerefAliases.sdaNever)]
		[Description ("Controls alias dereferencing during searching.")]
		public LdapSearchDerefAliases SearchDerefAliases { 
			// Stored through the session's DerefAliases accessors. As with AuthMechanism, the cast
			// to the enum has no range check.
			get { 
				try {
					return (LdapSearchDerefAliases)obj.GetDerefAliases(); 
				}
				catch(Asn1Codec.MailException ce){
					throw new IPWorksLdapException(ce);
				}
			} 
			set { 
				try {
					obj.SetDerefAliases((int)value);
				}
				catch(Asn1Codec.MailException ce){
					throw new IPWorksLdapException(ce);
				}
			} 
		}

		/** 
		  *Controls whether the search operation returns values of  attributes, or only types.
		*/
		[Category("Search"), DefaultValue(true)]
		[Description ("Controls whether the search operation returns values of  attributes, or only types.")]
		public bool SearchReturnValues { 
			// Stored through the session's TypesOnly accessors. The constructor's
			// SetTypesOnly(true) is what makes the starting value match DefaultValue(true).
			get { 
				try {
					return obj.GetTypesOnly(); 
				}
				catch(Asn1Codec.MailException ce){
					throw new IPWorksLdapException(ce);
				}
			} 
			set { 
				try {
					obj.SetTypesOnly((bool)value);
				}
				catch(Asn1Codec.MailException ce){
					throw new IPWorksLdapException(ce);
				}
			} 
		}

		/** 
		  *Controls the scope of LDAP search operations. 
		*/
		[Category("Search"), DefaultValue(LdapSearchScopes.ssWholeSubtree)]
		[Description ("Controls the scope of LDAP search operations.")]
		public LdapSearchScopes SearchScope { 
			// Stored through the session's SearchScope accessors, with the same unchecked enum
			// cast as the other enum properties.
			get { 
				try {
					return (LdapSearchScopes)obj.GetSearchScope(); 
				}
				catch(Asn1Codec.MailException ce){
					throw new IPWorksLdapException(ce);
				}
			} 
			set { 
				try {
					obj.SetSearchScope((int)value);
				}
				catch(Asn1Codec.MailException ce){
					throw new IPWorksLdapException(ce);
				}
			} 
		}

		/** 
		  *Maximum number of entries that can be returned by the next search  operation.
		*/
		[Category("Search"), DefaultValue(0)]
		[Description ("Maximum number of entries that can be returned by the next search  operation.")]
		public int SearchSizeLimit { 
			// The constructor sets zero. Any int, negative values included, goes to the session
			// unchecked.
			get { 
				try {
					return obj.GetSizeLimit(); 
				}
				catch(Asn1Codec.MailException ce){
					throw new IPWorksLdapException(ce);
				}
			} 
			set { 
				try {
					obj.SetSizeLimit((int)value);
				}
				catch(Asn1Codec.MailException ce){
					throw new IPWorksLdapException(ce);
				}
			} 
		}

		/** 
		  *A time limit for the next search operation (in seconds). 
		*/
		[Category("Search"), DefaultValue(0)]
		[Description ("A time limit for the next search operation (in seconds).")]
		public int SearchTimeLimit { 
			// The constructor sets zero. Like the size limit, the value is not range-checked here.
			get { 
				try {
					return obj.GetTimeLimit(); 
				}
				catch(Asn1Codec.MailException ce){
					throw new IPWorksLdapException(ce);
				}
			} 
			set { 
				try {
					obj.SetTimeLimit((int)value);
				}
				catch(Asn1Codec.MailException ce){
					throw new IPWorksLdapException(ce);
				}
			} 
		}

		/** 
		  *The name or address of the LDAP server. 
		*/
		[Category("LDAP"), DefaultValue("")]
		[Description ("The name or address of the LDAP server.")]
		public string ServerName { 
			// Uses the session's Host, which the constructor sets to empty.
			get { 
				try {
					return obj.GetHost(); 
				}
				catch(Asn1Codec.MailException ce){
					throw new IPWorksLdapException(ce);
				}
			} 
			set { 
				try {
					obj.SetHost((string)value);
				}
				catch(Asn1Codec.MailException ce){
					throw new IPWorksLdapException(ce);
				}
			} 
		}

		/** 
		  *The server port for the LDAP connection (default is 389). 
		*/
		[Category("LDAP"), DefaultValue(389)]
		[Description ("The server port for the LDAP connection (default is 389).")]
		public int ServerPort { 
			// Uses the session's GetPort2 and SetPort2. The constructor does not set the port, so
			// 389 in DefaultValue describes the intended default but is not written here.
			get { 
				try {
					return obj.GetPort2(); 
				}
				catch(Asn1Codec.MailException ce){
					throw new IPWorksLdapException(ce);
				}
			} 
			set { 
				try {
					obj.SetPort2((int)value);
				}
				catch(Asn1Codec.MailException ce){
					throw new IPWorksLdapException(ce);
				}
			} 
		}

		/** 
		  *A string of attribute names to sort on with optional relative matching rules. 
		*/
		[Category("LDAP"), DefaultValue("")]
		[Description ("A string of attribute names to sort on with optional relative matching rules.")]
		public string SortAttributes { 
			// Stored through the session's SortKeys accessors as a single string; this class does
			// not parse it.
			get { 
				try {
					return obj.GetSortKeys(); 
				}
				catch(Asn1Codec.MailException ce){
					throw new IPWorksLdapException(ce);
				}
			} 
			set { 
				try {
					obj.SetSortKeys((string)value);
				}
				catch(Asn1Codec.MailException ce){
					throw new IPWorksLdapException(ce);
				}
			} 
		}

		/** 
		  *Instructs the component to unconditionally accept the server certificate that matches the supplied certificate. 
		*/
		[Category("LDAP"),    ]
		[Description ("Instructs the component to unconditionally accept the server certificate that matches the supplied certificate.")]
		public  Certificate SSLAcceptServerCert { 
			// Each read wraps the session's certificate in a new Certificate object, and null
			// passes through in both directions.
			get { 
				try {
					Certificate2 val = obj.GetSslCertificate(); 
					return (val != null) ? new Certificate(val) : null;
				}
				catch(Asn1Codec.MailException ce){
					throw new IPWorksLdapException(ce);
				}
			} 
			set { 
				try {
					obj.SetSslCertificate(value != null ? value.Unwrap() : null);
				}
				catch(Asn1Codec.MailException ce){
					throw new IPWorksLdapException(ce);
				}
			} 
		}

		/// <summary>
		/// Written out by designer serialization only when a certificate is set.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeSSLAcceptServerCert() { return this.SSLAcceptServerCert != null; }

		/** 
		  *The certificate to be used during SSL negotiation. 
		*/
		[Category("LDAP"),    ]
		[Description ("The certificate to be used during SSL negotiation.")]
		public  Certificate SSLCert { 
			// Stored through the session's GetState and SetState, with the same null handling and
			// fresh wrapper on each read as SSLAcceptServerCert.
			get { 
				try {
					Certificate2 val = obj.GetState(); 
					return (val != null) ? new Certificate(val) : null;
				}
				catch(Asn1Codec.MailException ce){
					throw new IPWorksLdapException(ce);
				}
			} 
			set { 
				try {
					obj.SetState(value != null ? value.Unwrap() : null);
				}
				catch(Asn1Codec.MailException ce){
					throw new IPWorksLdapException(ce);
				}
			} 
		}

		/// <summary>
		/// Written out by designer serialization only when a certificate is set.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeSSLCert() { return this.SSLCert != null; }

		/** 
		  *Whether TLS/SSL is enabled. 
		*/
		[Category("LDAP"), DefaultValue(false)]
		[Description ("Whether TLS/SSL is enabled.")]
		public bool SSLEnabled { 
			// Stored through the session's SslEnabled accessors; the constructor does not write
			// it.
			get { 
				try {
					return obj.IsSslEnabled(); 
				}
				catch(Asn1Codec.MailException ce){
					throw new IPWorksLdapException(ce);
				}
			} 
			set { 
				try {
					obj.SetSslEnabled((bool)value);
				}
				catch(Asn1Codec.MailException ce){
					throw new IPWorksLdapException(ce);
				}
			} 
		}

		/** 
		  *The server certificate for the last established connection. 
		*/
		[Category("LDAP"),    ]
		[Description ("The server certificate for the last established connection.")]
		public  Certificate SSLServerCert { 
			// Read-only; each read wraps the session's server certificate in a new Certificate
			// object, or returns null if the session has none.
			get { 
				try {
					Certificate2 val = obj.GetServerCertificate(); 
					return (val != null) ? new Certificate(val) : null;
				}
				catch(Asn1Codec.MailException ce){
					throw new IPWorksLdapException(ce);
				}
			} 
		}

		/// <summary>
		/// Always false, so designer serialization never writes out this read-only certificate.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeSSLServerCert() { return false; }

		/** 
		  *Determines how the component starts the SSL negotiation. 
		*/
		[Category("LDAP"), DefaultValue(LdapSSLStartModes.sslNone)]
		[Description ("Determines how the component starts the SSL negotiation.")]
		public LdapSSLStartModes SSLStartMode { 
			// Stored through the session's SslMode accessors. The enum is cast to and from int
			// without checking.
			get { 
				try {
					return (LdapSSLStartModes)obj.GetSslMode(); 
				}
				catch(Asn1Codec.MailException ce){
					throw new IPWorksLdapException(ce);
				}
			} 
			set { 
				try {
					obj.SetSslMode((int)value);
				}
				catch(Asn1Codec.MailException ce){
					throw new IPWorksLdapException(ce);
				}
			} 
		}

		/** 
		  *A timeout for the component. 
		*/
		[Category("LDAP"), DefaultValue(60)]
		[Description ("A timeout for the component.")]
		public int Timeout { 
			// Uses the session's TimeoutCount. The constructor's 60 matches DefaultValue(60).
			get { 
				try {
					return obj.GetTimeoutCount(); 
				}
				catch(Asn1Codec.MailException ce){
					throw new IPWorksLdapException(ce);
				}
			} 
			set { 
				try {
					obj.SetTimeoutCount((int)value);
				}
				catch(Asn1Codec.MailException ce){
					throw new IPWorksLdapException(ce);
				}
			} 
		}

		/** 
		  *Terminates a previous operation. 
		   <p>An operation can be abandoned by specifying a message ID.</p>
		*/
		public void Abandon(int messageId) {
			// Every operation starts with this gate. If no key was checked in the constructor, the
			// first call runs DoLicenseCheck and marks the instance; later calls skip it. The
			// session call then runs on the caller's thread, and a MailException comes back as
			// IPWorksLdapException.
			if (! this.rtk_pass) { DoLicenseCheck(); this.rtk_pass = true; }
			try {
			obj.Abandon((int)(messageId));
			}
			catch (Asn1Codec.MailException ce) {
				throw new IPWorksLdapException(ce);
			}
		}





		public Task AbandonAsync(int messageId) {
			if (! this.rtk_pass) { DoLicenseCheck(); this.rtk_pass = true; }
			// asyncMethodName is one slot shared by every Async method. While any Async call is
			// pending, every other Async call throws InvalidOperationException naming the pending
			// one, not only calls to the same method. The synchronous methods never look at the
			// slot.
			if (asyncMethodName.Length > 0) throw new InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			
			// The name is set on the calling thread before Task.Run, so an Async call made right
			// after this one returns is already refused.
			asyncMethodName = "AbandonAsync";

			// Runs the same session call as Abandon, on a thread-pool thread.
			Action asyncAction = new Action(() => { 
				MailException exc = null;
				try {
						obj.Abandon( (int) (messageId) );
				}
				catch(MailException e) { exc = e; }
				finally {
					// The slot is cleared in the finally before the Completed event is raised, so
					// a Completed handler may start the next Async call. It is also cleared when
					// the session throws something other than a MailException. That exception is
					// not captured in exc, so the Completed args carry no error, and the exception
					// itself faults the task.
					asyncMethodName = "";
					if (this.AbandonCompleted != null) {
						LdapAsyncCompletedEventArgs e = new LdapAsyncCompletedEventArgs();
						// Error fields are filled only for a MailException; on success the args
						// keep their default values.
						if (exc != null) {
							e._ErrorCode = exc.ErrorCode();
							e._Description = exc.GetDescription();
						}

						this.AbandonCompleted(this, e);
					}
				}
				// An exception from the Completed handler escapes the finally first, so this line
				// is skipped and the task faults with the handler's exception instead.
				if (exc != null) throw new IPWorksLdapException(exc);
			} );

			// When the session failed, the failure is given in the Completed event args and then
			// faults the Task.
			return Task.Run( asyncAction );
		
		}
		/** 
		  *Adds a new entry to the LDAP server. 
		   <p>This method is used to add entries to the server. The DN property  should contain the DN of the entry to add. The values for object class and any  additional attributes should be entered using the Attributes property as with other methods.</p>
		*/
		public void Add() {
			// Takes no arguments, so obj.Add works only from state already held in the session.
			if (! this.rtk_pass) { DoLicenseCheck(); this.rtk_pass = true; }
			try {
			obj.Add();
			}
			catch (Asn1Codec.MailException ce) {
				throw new IPWorksLdapException(ce);
			}
		}





		public Task AddAsync() {
			if (! this.rtk_pass) { DoLicenseCheck(); this.rtk_pass = true; }
			// Same single-slot check as AbandonAsync. Another Async call made while this one is
			// pending reports AddAsync as the pending call.
			if (asyncMethodName.Length > 0) throw new InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			
			asyncMethodName = "AddAsync";

			// Runs obj.Add on a thread-pool thread, then raises AddCompleted from the finally as
			// AbandonAsync does.
			Action asyncAction = new Action(() => { 
				MailException exc = null;
				try {
						obj.Add();
				}
				catch(MailException e) { exc = e; }
				finally {
					asyncMethodName = "";
					if (this.AddCompleted != null) {
						LdapAsyncCompletedEventArgs e = new LdapAsyncCompletedEventArgs();
						if (exc != null) {
							e._ErrorCode = exc.ErrorCode();
							e._Description = exc.GetDescription();
						}

						this.AddCompleted(this, e);
					}
				}
				if (exc != null) throw new IPWorksLdapException(exc);
			} );

			return Task.Run( asyncAction );
		
		}
		/** 
		  *Returns the string value of the specified attribute in the current entry. 
		*/
		public string Attr(string attrType) {
			// Returns the session's GetAttributeValue result for the given name unchanged. This
			// method does not check the name for null or empty.
			if (! this.rtk_pass) { DoLicenseCheck(); this.rtk_pass = true; }
			try {
			return obj.GetAttributeValue((string) (attrType));
			}
			catch (Asn1Codec.MailException ce) {
				throw new IPWorksLdapException(ce);
			}
		}





		public Task<string> AttrAsync(string attrType) {
			if (! this.rtk_pass) { DoLicenseCheck(); this.rtk_pass = true; }
			if (asyncMethodName.Length > 0) throw new InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			
			asyncMethodName = "AttrAsync";

			// Same pattern, but it returns a value. On a MailException, the error is reported
			// through AttrCompleted and then faults the task.
			Func<string> asyncAction = new Func<string>(() => { 
				MailException exc = null;
				// result stays null when the lookup throws, but that path always throws
				// afterwards. Null therefore reaches the task's result only when the session
				// itself returned null.
				string result = null;
				try {
						result = obj.GetAttributeValue((string)attrType);
				}catch (MailException e) { exc = e; }
				finally {
					asyncMethodName = "";
					if (this.AttrCompleted != null) {
						LdapAsyncCompletedEventArgs e = new LdapAsyncCompletedEventArgs();
						if (exc != null) {
							e._ErrorCode = exc.ErrorCode();
							e._Description = exc.GetDescription();
						}

						this.AttrCompleted(this, e);
					}
				}
				if (exc != null) throw new IPWorksLdapException(exc);

				return result;
			} );

			return Task.Run<string>( asyncAction );
		
		}
		/** 
		  *Sends the Bind Request. 
		*/
		public void Bind() {
			// Takes no arguments; obj.Bind works from the state already set in the session.
			if (! this.rtk_pass) { DoLicenseCheck(); this.rtk_pass = true; }
			try {
			obj.Bind();
			}
			catch (Asn1Codec.MailException ce) {
				throw new IPWorksLdapException(ce);
			}
		}





		public Task BindAsync() {
			if (! this.rtk_pass) { DoLicenseCheck(); this.rtk_pass = true; }
			// Same single-slot check; while this call is pending, other Async calls report
			// BindAsync.
			if (asyncMethodName.Length > 0) throw new InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			
			asyncMethodName = "BindAsync";

			Action asyncAction = new Action(() => { 
				MailException exc = null;
				try {
						obj.Bind();
				}
				catch(MailException e) { exc = e; }
				finally {
					asyncMethodName = "";
					if (this.BindCompleted != null) {
						LdapAsyncCompletedEventArgs e = new LdapAsyncCompletedEventArgs();
						if (exc != null) {
							e._ErrorCode = exc.ErrorCode();
							e._Description = exc.GetDescription();
						}

						this.BindCompleted(this, e);
					}
				}
				if (exc != null) throw new IPWorksLdapException(exc);
			} );

			return Task.Run( asyncAction );
		
		}
		/** 
		  *Changes a user's password. 
		*/
		public void ChangePassword(string user, string oldPassword, string newPassword) {
			// All three strings go to the session unchanged, with no null check in this method.
			if (! this.rtk_pass) { DoLicenseCheck(); this.rtk_pass = true; }
			try {
			obj.ChangePassword((string)(user), (string)(oldPassword), (string)(newPassword));
			}
			catch (Asn1Codec.MailException ce) {
				throw new IPWorksLdapException(ce);
			}
		}





		public Task ChangePasswordAsync(string user, string oldPassword, string newPassword) {
			if (! this.rtk_pass) { DoLicenseCheck(); this.rtk_pass = true; }
			// Same single-slot check. The three strings are captured by the lambda and reach the
			// session as they were when this method was called.
			if (asyncMethodName.Length > 0) throw new InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			
			asyncMethodName = "ChangePasswordAsync";

			Action asyncAction = new Action(() => { 
				MailException exc = null;
				try {
						obj.ChangePassword( (string)user, (string)oldPassword, (string)newPassword );
				}
				catch(MailException e) { exc = e; }
				finally {
					asyncMethodName = "";
					if (this.ChangePasswordCompleted != null) {
						LdapAsyncCompletedEventArgs e = new LdapAsyncCompletedEventArgs();
						if (exc != null) {
							e._ErrorCode = exc.ErrorCode();
							e._Description = exc.GetDescription();
						}

						this.ChangePasswordCompleted(this, e);
					}
				}
				if (exc != null) throw new IPWorksLdapException(exc);
			} );

			return Task.Run( asyncAction );
		
		}
		/** 
		  *Sends a Compare Request. 
		*/
		public void Compare() {
			if (! this.rtk_pass) { DoLicenseCheck(); this.rtk_pass = true; }
			try {
			// Takes no arguments; obj.Compare works from session state.
			obj.Compare();
			}
			catch (Asn1Codec.MailException ce) {
				throw new IPWorksLdapException(ce);
			}
		}





		public Task CompareAsync() {
			if (! this.rtk_pass) { DoLicenseCheck(); this.rtk_pass = true; }
			// Same single-slot check; CompareCompleted is raised from the finally before the task
			// ends.
			if (asyncMethodName.Length > 0) throw new InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			
			asyncMethodName = "CompareAsync";

			Action asyncAction = new Action(() => { 
				MailException exc = null;
				try {
						obj.Compare();
				}
				catch(MailException e) { exc = e; }
				finally {
					asyncMethodName = "";
					if (this.CompareCompleted != null) {
						LdapAsyncCompletedEventArgs e = new LdapAsyncCompletedEventArgs();
						if (exc != null) {
							e._ErrorCode = exc.ErrorCode();
							e._Description = exc.GetDescription();
						}

						this.CompareCompleted(this, e);
					}
				}
				if (exc != null) throw new IPWorksLdapException(exc);
			} );

			return Task.Run( asyncAction );
		
		}
		/** 
		  *Use this method to set or retrieve a configuration setting. 
		*/
		public string Config(string configurationString) {
			// Four keys are answered here without the session and before the license gate, so they
			// work on an instance that is not yet checked. Matching uses exact, case-sensitive
			// string equality, so "nodeid" falls through to the session.
			if (configurationString == "NodeID") return Asn1Codec.NodeIdentity.GetNodeId();
			if (configurationString == "BuildInfo") return "20.0.8131";
			if (configurationString == "MajorVersion") return "20";
			// Passes the current rtk, which is still null if no key was given and RuntimeLicense
			// has not been read.
			if (configurationString == "LicenseInfo") return Asn1Codec.LicenseManager.GetLicenseInfo(33, typeof(Ldap), rtk, "");
			if (! this.rtk_pass) { DoLicenseCheck(); this.rtk_pass = true; }
			try {
			// Every other string goes, after the license gate, to the session's Config, and its
			// return value is passed back unchanged.
			return obj.Config((string) (configurationString));
			}
			catch (Asn1Codec.MailException ce) {
				throw new IPWorksLdapException(ce);
			}
		}
		/** 
		  *Delete an LDAP Entry. 
		   <p>This method is used to delete entries from an LDAP server. Set the DN property to the Distinguished Name of the entry to delete, then call Delete() to perform the delete operation.</p>
		*/
		public void Delete() {
			// Takes no arguments; obj.Delete works from session state.
			if (! this.rtk_pass) { DoLicenseCheck(); this.rtk_pass = true; }
			try {
			obj.Delete();
			}
			catch (Asn1Codec.MailException ce) {
				throw new IPWorksLdapException(ce);
			}
		}





		public Task DeleteAsync() {
			if (! this.rtk_pass) { DoLicenseCheck(); this.rtk_pass = true; }
			// Same single-slot check; DeleteCompleted is raised from the finally.
			if (asyncMethodName.Length > 0) throw new InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			
			asyncMethodName = "DeleteAsync";

			Action asyncAction = new Action(() => { 
				MailException exc = null;
				try {
						obj.Delete();
				}
				catch(MailException e) { exc = e; }
				finally {
					asyncMethodName = "";
					if (this.DeleteCompleted != null) {
						LdapAsyncCompletedEventArgs e = new LdapAsyncCompletedEventArgs();
						if (exc != null) {
							e._ErrorCode = exc.ErrorCode();
							e._Description = exc.GetDescription();
						}

						this.DeleteCompleted(this, e);
					}
				}
				if (exc != null) throw new IPWorksLdapException(exc);
			} );

			return Task.Run( asyncAction );
		
		}
		/** 
		  *Process events in the message queue. 
		*/
		public void DoEvents() {
			if (! this.rtk_pass) { DoLicenseCheck(); this.rtk_pass = true; }
			try {
			// Calls the session's WaitBriefly. There is no Async variant, and it does not touch
			// asyncMethodName.
			obj.WaitBriefly();
			}
			catch (Asn1Codec.MailException ce) {
				throw new IPWorksLdapException(ce);
			}
		}
		/** 
		  *Sends an LDAP V3 Extended Request. 
		*/
		public void ExtendedRequest(string requestName, byte[] requestValue) {
			if (! this.rtk_pass) { DoLicenseCheck(); this.rtk_pass = true; }
			try {
			// The byte array is handed to the session by reference, not copied in this method.
			obj.ExtendedRequest((string)(requestName), (byte[])(requestValue));
			}
			catch (Asn1Codec.MailException ce) {
				throw new IPWorksLdapException(ce);
			}
		}





		public Task ExtendedRequestAsync(string requestName, byte[] requestValue) {
			if (! this.rtk_pass) { DoLicenseCheck(); this.rtk_pass = true; }
			// Same single-slot check. The lambda captures the caller's array, so changes made to
			// it before the task runs reach the session.
			if (asyncMethodName.Length > 0) throw new InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			
			asyncMethodName = "ExtendedRequestAsync";

			Action asyncAction = new Action(() => { 
				MailException exc = null;
				try {
						obj.ExtendedRequest( (string)requestName, (byte[])requestValue );
				}
				catch(MailException e) { exc = e; }
				finally {
					asyncMethodName = "";
					if (this.ExtendedRequestCompleted != null) {
						LdapAsyncCompletedEventArgs e = new LdapAsyncCompletedEventArgs();
						if (exc != null) {
							e._ErrorCode = exc.ErrorCode();
							e._Description = exc.GetDescription();
						}

						this.ExtendedRequestCompleted(this, e);
					}
				}
				if (exc != null) throw new IPWorksLdapException(exc);
			} );

			return Task.Run( asyncAction );
		
		}
		/** 
		  *Interrupts the current method. 
		*/
		public void Interrupt() {
			if (! this.rtk_pass) { DoLicenseCheck(); this.rtk_pass = true; }
			try {
			// Has no Async variant and does not check asyncMethodName, so it can be called while
			// an Async operation is pending.
			obj.Interrupt();
			}
			catch (Asn1Codec.MailException ce) {
				throw new IPWorksLdapException(ce);
			}
		}
		/** 
		  *Initiates a search for computer entries. 
		*/
		public void ListComputers() {
			if (! this.rtk_pass) { DoLicenseCheck(); this.rtk_pass = true; }
			try {
			// Takes no arguments; results come back through the OnComputerList event if the
			// session raises it.
			obj.ListComputers();
			}
			catch (Asn1Codec.MailException ce) {
				throw new IPWorksLdapException(ce);
			}
		}





		public Task ListComputersAsync() {
			if (! this.rtk_pass) { DoLicenseCheck(); this.rtk_pass = true; }
			// Same single-slot check; ListComputersCompleted is raised from the finally.
			if (asyncMethodName.Length > 0) throw new InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			
			asyncMethodName = "ListComputersAsync";

			Action asyncAction = new Action(() => { 
				MailException exc = null;
				try {
						obj.ListComputers();
				}
				catch(MailException e) { exc = e; }
				finally {
					asyncMethodName = "";
					if (this.ListComputersCompleted != null) {
						LdapAsyncCompletedEventArgs e = new LdapAsyncCompletedEventArgs();
						if (exc != null) {
							e._ErrorCode = exc.ErrorCode();
							e._Description = exc.GetDescription();
						}

						this.ListComputersCompleted(this, e);
					}
				}
				if (exc != null) throw new IPWorksLdapException(exc);
			} );

			return Task.Run( asyncAction );
		
		}
		/** 
		  *Lists all members of a group. 
		*/
		public void ListGroupMembers(string group) {
			if (! this.rtk_pass) { DoLicenseCheck(); this.rtk_pass = true; }
			try {
			// The group string goes to the session unchanged.
			obj.ListGroupMembers((string)(group));
			}
			catch (Asn1Codec.MailException ce) {
				throw new IPWorksLdapException(ce);
			}
		}





		public Task ListGroupMembersAsync(string group) {
			if (! this.rtk_pass) { DoLicenseCheck(); this.rtk_pass = true; }
			// Same single-slot check; ListGroupMembersCompleted is raised from the finally.
			if (asyncMethodName.Length > 0) throw new InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			
			asyncMethodName = "ListGroupMembersAsync";

			Action asyncAction = new Action(() => { 
				MailException exc = null;
				try {
						obj.ListGroupMembers( (string)group );
				}
				catch(MailException e) { exc = e; }
				finally {
					asyncMethodName = "";
					if (this.ListGroupMembersCompleted != null) {
						LdapAsyncCompletedEventArgs e = new LdapAsyncCompletedEventArgs();
						if (exc != null) {
							e._ErrorCode = exc.ErrorCode();
							e._Description = exc.GetDescription();
						}

						this.ListGroupMembersCompleted(this, e);
					}
				}
				if (exc != null) throw new IPWorksLdapException(exc);
			} );

			return Task.Run( asyncAction );
		
		}
		/** 
		  *Initiates a search for group entries. 
		*/
		public void ListGroups() {
			if (! this.rtk_pass) { DoLicenseCheck(); this.rtk_pass = true; }
			try {
			// Takes no arguments; obj.ListGroups works from session state.
			obj.ListGroups();
			}
			catch (Asn1Codec.MailException ce) {
				throw new IPWorksLdapException(ce);
			}
		}





		public Task ListGroupsAsync() {
			if (! this.rtk_pass) { DoLicenseCheck(); this.rtk_pass = true; }
			// Same single-slot check; ListGroupsCompleted is raised from the finally.
			if (asyncMethodName.Length > 0) throw new InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			
			asyncMethodName = "ListGroupsAsync";

			Action asyncAction = new Action(() => { 
				MailException exc = null;
				try {
						obj.ListGroups();
				}
				catch(MailException e) { exc = e; }
				finally {
					asyncMethodName = "";
					if (this.ListGroupsCompleted != null) {
						LdapAsyncCompletedEventArgs e = new LdapAsyncCompletedEventArgs();
						if (exc != null) {
							e._ErrorCode = exc.ErrorCode();
							e._Description = exc.GetDescription();
						}

						this.ListGroupsCompleted(this, e);
					}
				}
				if (exc != null) throw new IPWorksLdapException(exc);
			} );

			return Task.Run( asyncAction );
		
		}
		/** 
		  *Lists all groups that a user is a member of. 
		*/
		public void ListUserGroups(string user) {
			if (! this.rtk_pass) { DoLicenseCheck(); this.rtk_pass = true; }
			try {
			// Forwards to the session's GetUserGroups and ignores any return value, so this method
			// returns nothing.
			obj.GetUserGroups((string)(user));
			}
			catch (Asn1Codec.MailException ce) {
				throw new IPWorksLdapException(ce);
			}
		}





		public Task ListUserGroupsAsync(string user) {
			if (! this.rtk_pass) { DoLicenseCheck(); this.rtk_pass = true; }
			// Same single-slot check; ListUserGroupsCompleted is raised from the finally.
			if (asyncMethodName.Length > 0) throw new InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			
			asyncMethodName = "ListUserGroupsAsync";

			Action asyncAction = new Action(() => { 
				MailException exc = null;
				try {
						obj.GetUserGroups( (string)user );
				}
				catch(MailException e) { exc = e; }
				finally {
					asyncMethodName = "";
					if (this.ListUserGroupsCompleted != null) {
						LdapAsyncCompletedEventArgs e = new LdapAsyncCompletedEventArgs();
						if (exc != null) {
							e._ErrorCode = exc.ErrorCode();
							e._Description = exc.GetDescription();
						}

						this.ListUserGroupsCompleted(this, e);
					}
				}
				if (exc != null) throw new IPWorksLdapException(exc);
			} );

			return Task.Run( asyncAction );
		
		}
		/** 
		  *Modify an existing entry on an LDAP server. 
		   <p>This method is used to make modifications to  existing LDAP entries on the server. The entry to be modified should be set in the  DN property. Then, the values for object class and all attributes that should  be present after the modification should be entered using the  Attributes property as with other methods.</p>
		*/
		public void Modify() {
			if (! this.rtk_pass) { DoLicenseCheck(); this.rtk_pass = true; }
			try {
			// Takes no arguments; obj.Modify works from session state.
			obj.Modify();
			}
			catch (Asn1Codec.MailException ce) {
				throw new IPWorksLdapException(ce);
			}
		}





		public Task ModifyAsync() {
			if (! this.rtk_pass) { DoLicenseCheck(); this.rtk_pass = true; }
			// Same single-slot check; ModifyCompleted is raised from the finally.
			if (asyncMethodName.Length > 0) throw new InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			
			asyncMethodName = "ModifyAsync";

			Action asyncAction = new Action(() => { 
				MailException exc = null;
				try {
						obj.Modify();
				}
				catch(MailException e) { exc = e; }
				finally {
					asyncMethodName = "";
					if (this.ModifyCompleted != null) {
						LdapAsyncCompletedEventArgs e = new LdapAsyncCompletedEventArgs();
						if (exc != null) {
							e._ErrorCode = exc.ErrorCode();
							e._Description = exc.GetDescription();
						}

						this.ModifyCompleted(this, e);
					}
				}
				if (exc != null) throw new IPWorksLdapException(exc);
			} );

			return Task.Run( asyncAction );
		
		}
		/** 
		  *Modify the Relative Distinguished Name of an entry. 
		   <p>The DN property must also be set with the DN of the object to be modified. Set the DeleteOldRDN property to tell the server whether the old naming attribute should be deleted.</p>
		*/
		public void ModifyRDN(string newRDN) {
			if (! this.rtk_pass) { DoLicenseCheck(); this.rtk_pass = true; }
			try {
			// Forwards newRDN to the session's ModifyRdn unchanged.
			obj.ModifyRdn((string)(newRDN));
			}
			catch (Asn1Codec.MailException ce) {
				throw new IPWorksLdapException(ce);
			}
		}





		public Task ModifyRDNAsync(string newRDN) {
			if (! this.rtk_pass) { DoLicenseCheck(); this.rtk_pass = true; }
			// Same single-slot check; ModifyRDNCompleted is raised from the finally.
			if (asyncMethodName.Length > 0) throw new InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			
			asyncMethodName = "ModifyRDNAsync";

			Action asyncAction = new Action(() => { 
				MailException exc = null;
				try {
						obj.ModifyRdn( (string)newRDN );
				}
				catch(MailException e) { exc = e; }
				finally {
					asyncMethodName = "";
					if (this.ModifyRDNCompleted != null) {
						LdapAsyncCompletedEventArgs e = new LdapAsyncCompletedEventArgs();
						if (exc != null) {
							e._ErrorCode = exc.ErrorCode();
							e._Description = exc.GetDescription();
						}

						this.ModifyRDNCompleted(this, e);
					}
				}
				if (exc != null) throw new IPWorksLdapException(exc);
			} );

			return Task.Run( asyncAction );
		
		}
		/** 
		  *Moves an LDAP entry to a new parent. 
		   <p>This (optional) method is used to move (or rename) an entry on the server.</p> <p>This method may or may not be available for your server.</p>
		*/
		public void MoveToDN(string newSuperior) {
			if (! this.rtk_pass) { DoLicenseCheck(); this.rtk_pass = true; }
			try {
			// Forwards newSuperior to the session's ModifyRdnKeepingOld unchanged.
			obj.ModifyRdnKeepingOld((string)(newSuperior));
			}
			catch (Asn1Codec.MailException ce) {
				throw new IPWorksLdapException(ce);
			}
		}





		public Task MoveToDNAsync(string newSuperior) {
			if (! this.rtk_pass) { DoLicenseCheck(); this.rtk_pass = true; }
			// Same single-slot check; MoveToDNCompleted is raised from the finally.
			if (asyncMethodName.Length > 0) throw new InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			
			asyncMethodName = "MoveToDNAsync";

			Action asyncAction = new Action(() => { 
				MailException exc = null;
				try {
						obj.ModifyRdnKeepingOld( (string)newSuperior );
				}
				catch(MailException e) { exc = e; }
				finally {
					asyncMethodName = "";
					if (this.MoveToDNCompleted != null) {
						LdapAsyncCompletedEventArgs e = new LdapAsyncCompletedEventArgs();
						if (exc != null) {
							e._ErrorCode = exc.ErrorCode();
							e._Description = exc.GetDescription();
						}

						this.MoveToDNCompleted(this, e);
					}
				}
				if (exc != null) throw new IPWorksLdapException(exc);
			} );

			return Task.Run( asyncAction );
		
		}
		/** 
		  *Reset LDAP entry. 
		*/
		public void Reset() {
			if (! this.rtk_pass) { DoLicenseCheck(); this.rtk_pass = true; }
			try {
			// Calls the session's Reset. There is no Async variant and no asyncMethodName check,
			// and the wrapper objects already returned by property reads are not touched here.
			obj.Reset();
			}
			catch (Asn1Codec.MailException ce) {
				throw new IPWorksLdapException(ce);
			}
		}
		/** 
		  *Sends a Search Request. 
		*/
		public void Search(string searchFilter) {
			if (! this.rtk_pass) { DoLicenseCheck(); this.rtk_pass = true; }
			try {
			// The filter string goes to the session unchanged; this method neither parses nor
			// checks it.
			obj.Search((string)(searchFilter));
			}
			catch (Asn1Codec.MailException ce) {
				throw new IPWorksLdapException(ce);
			}
		}





		public Task SearchAsync(string searchFilter) {
			if (! this.rtk_pass) { DoLicenseCheck(); this.rtk_pass = true; }
			// SearchCompleted, raised below, is a different event from OnSearchComplete. This one
			// fires when the session's Search call returns or throws on the task thread.
			if (asyncMethodName.Length > 0) throw new InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			
			asyncMethodName = "SearchAsync";

			Action asyncAction = new Action(() => { 
				MailException exc = null;
				try {
						obj.Search( (string)searchFilter );
				}
				catch(MailException e) { exc = e; }
				finally {
					asyncMethodName = "";
					if (this.SearchCompleted != null) {
						LdapAsyncCompletedEventArgs e = new LdapAsyncCompletedEventArgs();
						if (exc != null) {
							e._ErrorCode = exc.ErrorCode();
							e._Description = exc.GetDescription();
						}

						this.SearchCompleted(this, e);
					}
				}
				if (exc != null) throw new IPWorksLdapException(exc);
			} );

			return Task.Run( asyncAction );
		
		}
		/** 
		  *Sends an LDAP Unbind request to the server. 
		*/
		public void Unbind() {
			if (! this.rtk_pass) { DoLicenseCheck(); this.rtk_pass = true; }
			try {
			// Takes no arguments; obj.Unbind works from session state.
			obj.Unbind();
			}
			catch (Asn1Codec.MailException ce) {
				throw new IPWorksLdapException(ce);
			}
		}





		public Task UnbindAsync() {
			if (! this.rtk_pass) { DoLicenseCheck(); this.rtk_pass = true; }
			// Same single-slot check; UnbindCompleted is raised from the finally.
			if (asyncMethodName.Length > 0) throw new InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			
			asyncMethodName = "UnbindAsync";

			Action asyncAction = new Action(() => { 
				MailException exc = null;
				try {
						obj.Unbind();
				}
				catch(MailException e) { exc = e; }
				finally {
					asyncMethodName = "";
					if (this.UnbindCompleted != null) {
						LdapAsyncCompletedEventArgs e = new LdapAsyncCompletedEventArgs();
						if (exc != null) {
							e._ErrorCode = exc.ErrorCode();
							e._Description = exc.GetDescription();
						}

						this.UnbindCompleted(this, e);
					}
				}
				if (exc != null) throw new IPWorksLdapException(exc);
			} );

			return Task.Run( asyncAction );
		
		}
		/// <summary>
		/// The static constructor is empty, so the static fields IsAndroid and UIAssembly keep
		/// their initial values, false and null.
		/// </summary>
		static Ldap() {
		}
	}
}
