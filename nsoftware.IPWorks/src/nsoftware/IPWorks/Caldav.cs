/*
 * Wraps an inner client object, obj, as a .NET Component that exposes calendar fields as
 * properties, calendar operations as synchronous and Task-returning methods, and obj's callbacks
 * as events. Each public method first runs a one-time license check guarded by rtk_pass, then
 * forwards to an obj call and rethrows that call's MailException as IPWorksCaldavException. The
 * public Fire methods build event-args, invoke any attached handler, and send a handler's
 * exception to the Error event and to obj through SetEventError. The Async methods share
 * asyncMethodName, so only one of them runs at a time, and they report failure through their
 * Completed events instead of faulting the Task. Property accessors forward to obj getters and
 * setters and wrap object-valued settings in wrapper types.
 */
using System;
using nsoftware.IPWorks;
using System.Reflection;
using System.ComponentModel;

namespace nsoftware.IPWorks {
	/// <summary>
	/// Passes itself to obj at construction and implements the two callback interfaces obj is built
	/// against. Deriving from Component lets it sit in a designer container and be disposed with
	/// that container. The Fire methods are public but marked EditorBrowsable(Never), which hides
	/// them from code completion.
	/// </summary>
	public class Caldav : System.ComponentModel.Component, Asn1Codec.ICalendarEvents, Asn1Codec.ISslEvents {
		/// <summary>
		/// Inner client that holds all protocol and event state. It is created once in the string
		/// constructor, read by every accessor and method below, and disposed in MyDispose.
		/// </summary>
		private Asn1Codec.CalDavClient obj;
		/// <summary>
		/// Lock object created before obj and handed to obj's constructor. SyncRoot later reads and
		/// replaces the value held inside obj, not this field.
		/// </summary>
		private object syncObj;

		/// <summary>
		/// Value returned by RuntimeLicense and passed to the license manager. It is null or empty
		/// until the constructor or the setter assigns it, or until the getter fetches and caches
		/// it.
		/// </summary>
		private string rtk;
		/// <summary>
		/// Set once a license check has run, so each public method runs DoLicenseCheck only while
		/// this is false. It stays false after a parameterless or empty-string construction until
		/// the first method call.
		/// </summary>
		private bool rtk_pass;

		private object uiContext;

		private static bool IsAndroid;
		private static Assembly UIAssembly;

		/// <summary>
		/// Chains to the string constructor with an empty value, so no license check runs here. The
		/// check is deferred to the first method call through rtk_pass.
		/// </summary>
		public Caldav() : this("") { }

		/// <summary>
		/// Runs the full parameterless setup first and then stores the caller's context object.
		/// </summary>
		public Caldav(object context) : this() {
			this.uiContext = context;
		}

		static Caldav() {
		}

		/// <summary>
		/// Name of the Async method currently running, or empty when none is. Each Async method
		/// refuses to start while this is non-empty and clears it in its finally block. Example:
		/// while CreateCalendarAsync is running, a call to GetCalendarReportAsync throws
		/// InvalidOperationException naming CreateCalendarAsync. The synchronous methods never
		/// consult it.
		/// </summary>
		private String asyncMethodName = "";
		
		/// <summary>
		/// Builds obj, resets the event fields to empty strings or zero and the timeout to 60, and
		/// then runs the license check only when a non-empty key is given.
		/// </summary>
		public Caldav(string rtk) {
			// A MailException from any setter is swallowed. The setters after the failing one do
			// not run, but the object is still constructed.
			try {
				// Must exist before obj because obj receives it as its lock.
				syncObj = new object();

				obj = new Asn1Codec.CalDavClient(this, syncObj);

				// The empty strings match DefaultValue("") on the string properties, and the 60
				// below matches DefaultValue(60) on Timeout. This agreement is what lets a
				// designer treat these values as unchanged.
				obj.SetAttendees("");
				obj.SetAuthorization("");
				obj.SetAuthScheme(0);
				obj.SetCategories("");
				obj.SetClassification("");
				obj.SetCompleted("");
				obj.SetCreated("");
				obj.SetDepth(0);
				obj.SetDescription("");
				obj.SetDisplayName("");
				obj.SetDue("");
				obj.SetDuration("");
				obj.SetDtEnd("");
				obj.SetEtag("");
				obj.SetEventType(0);
				obj.SetFollowRedirects(0);
				obj.SetLastModified("");
				obj.SetLocation("");
				obj.SetOrganizer("");
				obj.SetPassword("");
				obj.SetPriority(0);
				obj.SetSequence(0);
				obj.SetDtStart("");
				obj.SetEventStatus("");
				obj.SetSummary("");
				obj.SetTimeoutCount(60);
				obj.SetDtStamp("");
				obj.SetTransparency("");
				obj.SetUid("");
				obj.SetUsername("");
			} catch(Asn1Codec.MailException) {
			}

			// Null and empty both skip the check here. A non-empty value is checked immediately
			// and sets rtk_pass, so methods do not check again.
			if (rtk != null && rtk.Length > 0) {
				this.rtk = rtk;
				this.DoLicenseCheck();
				this.rtk_pass = true;
			}
		}		  
		
		/// <summary>
		/// Kept separate so that Dispose can run the base cleanup in a finally block even when
		/// obj.Dispose throws.
		/// </summary>
		private void MyDispose() {
			this.obj.Dispose();
		}

		/// <summary>
		/// Disposes obj whatever the disposing flag is. The base Component cleanup still runs if
		/// disposing obj throws.
		/// </summary>
		protected override void Dispose(bool disposing) {
			try {
				MyDispose();
			} finally {
				base.Dispose(disposing);
			}
		}

		/// <summary>
		/// Asks the license manager to validate rtk for this type, using the constant 98 that
		/// RuntimeLicense and Config also pass. A LicenseException goes to ShowTrialDialog with the
		/// exception message and a fixed title.
		/// </summary>
		private void DoLicenseCheck() {
			try {
				Asn1Codec.LicenseManager.CheckLicense(98, typeof(Caldav), this.rtk);
			} catch (Asn1Codec.LicenseException e) {
				String title = "IPWorks 2020 (Caldav)";
				String error = e.Message;
				ShowTrialDialog(error, title);
				this.rtk_pass = true;
			}
		}

		private void ShowTrialDialog(String error, String title) {
}		

		/// <summary>
		/// The getter returns rtk when it is non-empty. Otherwise it asks the license manager for a
		/// value, caches the result in rtk, and returns an empty string when nothing comes back.
		/// Any exception from that lookup is swallowed, so reading this property does not throw.
		/// </summary>
		[DefaultValue(""), Category("CalDAV"), Description("Runtime license key (derived automatically from the development license).")]
		public String RuntimeLicense {
			get {
				if (this.rtk != null && this.rtk.Length > 0) {
					return this.rtk;
				}

				try {
					int ret_code = 0;
					this.rtk = Asn1Codec.LicenseManager.GetRuntimeLicense(98, typeof(Caldav), ref ret_code);
				} catch (System.Exception) {
				}

				if (this.rtk != null) {
					return this.rtk;
				}

				return "";
			}
			// Null and empty assignments are ignored and keep the current rtk. Assigning "-" first
			// stores "-" through the first test, and the second test then replaces it with null.
			// The next read therefore performs a fresh lookup.
			set {
				if (value != null && value.Length > 0) {
					this.rtk = value;
				}
				if (value == "-") {
					this.rtk = null;
				}
			}
		}

		

		/// <summary>
		/// The getter returns a fixed string and the setter discards every assignment.
		/// </summary>
		[Description("Information about the component. Click to visit the product web page."), DefaultValue("IPWorks 2020 - www.nsoftware.example")]
		public string About {
			get { return "IPWorks 2020 [Build 8131]"; }
			set {}
		}	

		/// <summary>
		/// Both accessors delegate to obj, so replacing SyncRoot changes the object obj locks on,
		/// not the syncObj field.
		/// </summary>
		[Description("Gets or sets an object that can be used to synchronize access to this component.")]
		public object SyncRoot {
			get { return obj.GetSyncRoot(); }
			set { obj.SetSyncRoot(value); }
		}

		/************************************/
		/* Generated Events and Definitions */
		/************************************/
		
		public delegate void OnAddCustomPropertyCompletedHandler(object sender, CaldavAsyncCompletedEventArgs e);
		/// <summary>
		/// Raised on the thread-pool thread that ran AddCustomPropertyAsync, after asyncMethodName
		/// has been cleared. ErrorCode and Description keep their defaults on success and carry the
		/// MailException's values on failure.
		/// </summary>
		public event OnAddCustomPropertyCompletedHandler AddCustomPropertyCompleted;
		
		[Description("Fired immediately after a connection completes (or fails).")]
		public event OnConnectedHandler OnConnected;
		public delegate void OnConnectedHandler(object sender, CaldavConnectedEventArgs e);
	
		
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireConnected(int statusCode, string description) {
			if (OnConnected != null) {
				CaldavConnectedEventArgs e = new CaldavConnectedEventArgs();
				// Charset is read from obj on every raise rather than cached, so a change made on
				// obj between events shows up in the next args.
				e.Charset = obj.GetCharset();
				e._StatusCode = statusCode;
				e._Description = description;
				try {
					OnConnected(this, e);
				} catch (Exception ex) {
					// Every handler failure wrapped in this class uses the error code -1, and the
					// message names the event whose handler failed.
					Asn1Codec.MailException _e = new Asn1Codec.MailException(ex, -1, "An unhandled error occurred in the Connected event handler: " + ex.Message);
					this.ReportEventError(_e);
					// Runs after the Error event has seen the failure, so obj receives it last.
					obj.SetEventError(_e);
				}
			}
		}
		
		[Description("Fired to indicate changes in connection state.")]
		public event OnConnectionStatusHandler OnConnectionStatus;
		public delegate void OnConnectionStatusHandler(object sender, CaldavConnectionStatusEventArgs e);
	
		
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireConnectionStatus(string connectionEvent, int statusCode, string description) {
			if (OnConnectionStatus != null) {
				CaldavConnectionStatusEventArgs e = new CaldavConnectionStatusEventArgs();
				e.Charset = obj.GetCharset();
				e._ConnectionEvent = connectionEvent;
				e._StatusCode = statusCode;
				e._Description = description;
				try {
					OnConnectionStatus(this, e);
				} catch (Exception ex) {
					Asn1Codec.MailException _e = new Asn1Codec.MailException(ex, -1, "An unhandled error occurred in the ConnectionStatus event handler: " + ex.Message);
					this.ReportEventError(_e);
					obj.SetEventError(_e);
				}
			}
		}
		
		/// <summary>
		/// Raised by CopyCalendarEventAsync from its finally block, on the task's thread, with
		/// error fields filled only on failure.
		/// </summary>
		public event OnCopyCalendarEventCompletedHandler CopyCalendarEventCompleted;
		public delegate void OnCopyCalendarEventCompletedHandler(object sender, CaldavAsyncCompletedEventArgs e);
		
		
		/// <summary>
		/// Raised by CreateCalendarAsync in the same way as the other Completed events.
		/// </summary>
		public event OnCreateCalendarCompletedHandler CreateCalendarCompleted;
		public delegate void OnCreateCalendarCompletedHandler(object sender, CaldavAsyncCompletedEventArgs e);
		
		
		/// <summary>
		/// Raised by DeleteCalendarEventAsync after asyncMethodName is cleared.
		/// </summary>
		public event OnDeleteCalendarEventCompletedHandler DeleteCalendarEventCompleted;
		public delegate void OnDeleteCalendarEventCompletedHandler(object sender, CaldavAsyncCompletedEventArgs e);
		
		[Description("Fired when a connection is closed.")]
		public event OnDisconnectedHandler OnDisconnected;
		public delegate void OnDisconnectedHandler(object sender, CaldavDisconnectedEventArgs e);
	
		
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireDisconnected(int statusCode, string description) {
			if (OnDisconnected != null) {
				CaldavDisconnectedEventArgs e = new CaldavDisconnectedEventArgs();
				e.Charset = obj.GetCharset();
				e._StatusCode = statusCode;
				e._Description = description;
				try {
					OnDisconnected(this, e);
				} catch (Exception ex) {
					Asn1Codec.MailException _e = new Asn1Codec.MailException(ex, -1, "An unhandled error occurred in the Disconnected event handler: " + ex.Message);
					this.ReportEventError(_e);
					obj.SetEventError(_e);
				}
			}
		}
		
		[Description("Fired when a document finishes transferring.")]
		public event OnEndTransferHandler OnEndTransfer;
		public delegate void OnEndTransferHandler(object sender, CaldavEndTransferEventArgs e);
	
		
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireEndTransfer(int direction) {
			if (OnEndTransfer != null) {
				CaldavEndTransferEventArgs e = new CaldavEndTransferEventArgs();
				e.Charset = obj.GetCharset();
				e._Direction = direction;
				try {
					OnEndTransfer(this, e);
				} catch (Exception ex) {
					Asn1Codec.MailException _e = new Asn1Codec.MailException(ex, -1, "An unhandled error occurred in the EndTransfer event handler: " + ex.Message);
					this.ReportEventError(_e);
					obj.SetEventError(_e);
				}
			}
		}
		
		[Description("Information about errors during data delivery.")]
		public event OnErrorHandler OnError;
		public delegate void OnErrorHandler(object sender, CaldavErrorEventArgs e);
	
		
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireError(int errorCode, string description) {
			if (OnError != null) {
				CaldavErrorEventArgs e = new CaldavErrorEventArgs();
				e.Charset = obj.GetCharset();
				e._ErrorCode = errorCode;
				e._Description = description;
				try {
					OnError(this, e);
				} catch (Exception ex) {
					Asn1Codec.MailException _e = new Asn1Codec.MailException(ex, -1, "An unhandled error occurred in the Error event handler: " + ex.Message);
					obj.SetEventError(_e);
				}
			}
		}
		
		[Description("Fires for each calendar event received.")]
		public event OnEventDetailsHandler OnEventDetails;
		public delegate void OnEventDetailsHandler(object sender, CaldavEventDetailsEventArgs e);
	
		
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireEventDetails(string resourceURI, string responseStatus, string ETag, string calendarData) {
			if (OnEventDetails != null) {
				CaldavEventDetailsEventArgs e = new CaldavEventDetailsEventArgs();
				e.Charset = obj.GetCharset();
				e._ResourceURI = resourceURI;
				e._ResponseStatus = responseStatus;
				e._ETag = ETag;
				e._CalendarData = calendarData;
				try {
					OnEventDetails(this, e);
				} catch (Exception ex) {
					Asn1Codec.MailException _e = new Asn1Codec.MailException(ex, -1, "An unhandled error occurred in the EventDetails event handler: " + ex.Message);
					this.ReportEventError(_e);
					obj.SetEventError(_e);
				}
			}
		}
		
		/// <summary>
		/// Raised by ExportICSAsync before its Task returns the string, so a handler runs before
		/// any continuation on that Task.
		/// </summary>
		public event OnExportICSCompletedHandler ExportICSCompleted;
		public delegate void OnExportICSCompletedHandler(object sender, CaldavAsyncCompletedEventArgs e);
		
		
		/// <summary>
		/// Raised by GetCalendarEventAsync from its finally block.
		/// </summary>
		public event OnGetCalendarEventCompletedHandler GetCalendarEventCompleted;
		public delegate void OnGetCalendarEventCompletedHandler(object sender, CaldavAsyncCompletedEventArgs e);
		
		
		/// <summary>
		/// Raised by GetCalendarOptionsAsync from its finally block.
		/// </summary>
		public event OnGetCalendarOptionsCompletedHandler GetCalendarOptionsCompleted;
		public delegate void OnGetCalendarOptionsCompletedHandler(object sender, CaldavAsyncCompletedEventArgs e);
		
		
		/// <summary>
		/// Raised by GetCalendarReportAsync from its finally block.
		/// </summary>
		public event OnGetCalendarReportCompletedHandler GetCalendarReportCompleted;
		public delegate void OnGetCalendarReportCompletedHandler(object sender, CaldavAsyncCompletedEventArgs e);
		
		[Description("Fires for each Free/Busy element received in the response.")]
		public event OnFreeBusyHandler OnFreeBusy;
		public delegate void OnFreeBusyHandler(object sender, CaldavFreeBusyEventArgs e);
	
		
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireFreeBusy(string busyType, string busyRange) {
			if (OnFreeBusy != null) {
				CaldavFreeBusyEventArgs e = new CaldavFreeBusyEventArgs();
				e.Charset = obj.GetCharset();
				e._BusyType = busyType;
				e._BusyRange = busyRange;
				try {
					OnFreeBusy(this, e);
				} catch (Exception ex) {
					Asn1Codec.MailException _e = new Asn1Codec.MailException(ex, -1, "An unhandled error occurred in the FreeBusy event handler: " + ex.Message);
					this.ReportEventError(_e);
					obj.SetEventError(_e);
				}
			}
		}
		
		/// <summary>
		/// Raised by GetFreeBusyReportAsync from its finally block.
		/// </summary>
		public event OnGetFreeBusyReportCompletedHandler GetFreeBusyReportCompleted;
		public delegate void OnGetFreeBusyReportCompletedHandler(object sender, CaldavAsyncCompletedEventArgs e);
		
		
		/// <summary>
		/// Raised by ImportICSAsync from its finally block.
		/// </summary>
		public event OnImportICSCompletedHandler ImportICSCompleted;
		public delegate void OnImportICSCompletedHandler(object sender, CaldavAsyncCompletedEventArgs e);
		
		[Description("Fired every time a header line comes in.")]
		public event OnHeaderHandler OnHeader;
		public delegate void OnHeaderHandler(object sender, CaldavHeaderEventArgs e);
	
		
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireHeader(string field, string value) {
			if (OnHeader != null) {
				CaldavHeaderEventArgs e = new CaldavHeaderEventArgs();
				e.Charset = obj.GetCharset();
				e._Field = field;
				e._Value = value;
				try {
					OnHeader(this, e);
				} catch (Exception ex) {
					Asn1Codec.MailException _e = new Asn1Codec.MailException(ex, -1, "An unhandled error occurred in the Header event handler: " + ex.Message);
					this.ReportEventError(_e);
					obj.SetEventError(_e);
				}
			}
		}
		
		/// <summary>
		/// Raised by LockCalendarAsync from its finally block.
		/// </summary>
		public event OnLockCalendarCompletedHandler LockCalendarCompleted;
		public delegate void OnLockCalendarCompletedHandler(object sender, CaldavAsyncCompletedEventArgs e);
		
		[Description("Fires once for each log message.")]
		public event OnLogHandler OnLog;
		public delegate void OnLogHandler(object sender, CaldavLogEventArgs e);
	
		
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireLog(int logLevel, string message, string logType) {
			if (OnLog != null) {
				CaldavLogEventArgs e = new CaldavLogEventArgs();
				e.Charset = obj.GetCharset();
				e._LogLevel = logLevel;
				e._Message = message;
				e._LogType = logType;
				try {
					OnLog(this, e);
				} catch (Exception ex) {
					Asn1Codec.MailException _e = new Asn1Codec.MailException(ex, -1, "An unhandled error occurred in the Log event handler: " + ex.Message);
					this.ReportEventError(_e);
					obj.SetEventError(_e);
				}
			}
		}
		
		/// <summary>
		/// Raised by MoveCalendarEventAsync from its finally block.
		/// </summary>
		public event OnMoveCalendarEventCompletedHandler MoveCalendarEventCompleted;
		public delegate void OnMoveCalendarEventCompletedHandler(object sender, CaldavAsyncCompletedEventArgs e);
		
		
		/// <summary>
		/// Raised by PutCalendarEventAsync from its finally block.
		/// </summary>
		public event OnPutCalendarEventCompletedHandler PutCalendarEventCompleted;
		public delegate void OnPutCalendarEventCompletedHandler(object sender, CaldavAsyncCompletedEventArgs e);
		
		[Description("Fired when a redirection is received from the server.")]
		public event OnRedirectHandler OnRedirect;
		public delegate void OnRedirectHandler(object sender, CaldavRedirectEventArgs e);
	
		
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireRedirect(string location, bool[] accept) {
			if (OnRedirect != null) {
				CaldavRedirectEventArgs e = new CaldavRedirectEventArgs();
				e.Charset = obj.GetCharset();
				e._Location = location;
				e._Accept = accept[0];
				try {
					OnRedirect(this, e);
				} catch (Exception ex) {
					Asn1Codec.MailException _e = new Asn1Codec.MailException(ex, -1, "An unhandled error occurred in the Redirect event handler: " + ex.Message);
					this.ReportEventError(_e);
					obj.SetEventError(_e);
				}
				// Runs after the catch, so a value the handler set before throwing still reaches
				// obj.
				accept[0] = e._Accept;
			}
		}
		
		[Description("Fired after the server presents its certificate to the client.")]
		public event OnSSLServerAuthenticationHandler OnSSLServerAuthentication;
		public delegate void OnSSLServerAuthenticationHandler(object sender, CaldavSSLServerAuthenticationEventArgs e);
	
		
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireSSLServerAuthentication(byte[] certEncoded, string certSubject, string certIssuer, string status, bool[] accept) {
			if (OnSSLServerAuthentication != null) {
				CaldavSSLServerAuthenticationEventArgs e = new CaldavSSLServerAuthenticationEventArgs();
				e.Charset = obj.GetCharset();
				e._CertEncodedB = certEncoded;
				e._CertSubject = certSubject;
				e._CertIssuer = certIssuer;
				e._Status = status;
				e._Accept = accept[0];
				try {
					OnSSLServerAuthentication(this, e);
				} catch (Exception ex) {
					Asn1Codec.MailException _e = new Asn1Codec.MailException(ex, -1, "An unhandled error occurred in the SSLServerAuthentication event handler: " + ex.Message);
					this.ReportEventError(_e);
					obj.SetEventError(_e);
				}
				// Copied back even when the handler threw, as in FireRedirect.
				accept[0] = e._Accept;
			}
		}
		
		[Description("Shows the progress of the secure connection.")]
		public event OnSSLStatusHandler OnSSLStatus;
		public delegate void OnSSLStatusHandler(object sender, CaldavSSLStatusEventArgs e);
	
		
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireSSLStatus(string message) {
			if (OnSSLStatus != null) {
				CaldavSSLStatusEventArgs e = new CaldavSSLStatusEventArgs();
				e.Charset = obj.GetCharset();
				e._Message = message;
				try {
					OnSSLStatus(this, e);
				} catch (Exception ex) {
					Asn1Codec.MailException _e = new Asn1Codec.MailException(ex, -1, "An unhandled error occurred in the SSLStatus event handler: " + ex.Message);
					this.ReportEventError(_e);
					obj.SetEventError(_e);
				}
			}
		}
		
		[Description("Fired for every cookie set by the server.")]
		public event OnSetCookieHandler OnSetCookie;
		public delegate void OnSetCookieHandler(object sender, CaldavSetCookieEventArgs e);
	
		
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireSetCookie(string name, string value, string expires, string domain, string path, bool secure) {
			if (OnSetCookie != null) {
				CaldavSetCookieEventArgs e = new CaldavSetCookieEventArgs();
				e.Charset = obj.GetCharset();
				e._Name = name;
				e._Value = value;
				e._Expires = expires;
				e._Domain = domain;
				e._Path = path;
				e._Secure = secure;
				try {
					OnSetCookie(this, e);
				} catch (Exception ex) {
					Asn1Codec.MailException _e = new Asn1Codec.MailException(ex, -1, "An unhandled error occurred in the SetCookie event handler: " + ex.Message);
					this.ReportEventError(_e);
					obj.SetEventError(_e);
				}
			}
		}
		
		[Description("Fired when a document starts transferring (after the headers).")]
		public event OnStartTransferHandler OnStartTransfer;
		public delegate void OnStartTransferHandler(object sender, CaldavStartTransferEventArgs e);
	
		
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireStartTransfer(int direction) {
			if (OnStartTransfer != null) {
				CaldavStartTransferEventArgs e = new CaldavStartTransferEventArgs();
				e.Charset = obj.GetCharset();
				e._Direction = direction;
				try {
					OnStartTransfer(this, e);
				} catch (Exception ex) {
					Asn1Codec.MailException _e = new Asn1Codec.MailException(ex, -1, "An unhandled error occurred in the StartTransfer event handler: " + ex.Message);
					this.ReportEventError(_e);
					obj.SetEventError(_e);
				}
			}
		}
		
		[Description("Fired when the HTTP status line is received from the server.")]
		public event OnStatusHandler OnStatus;
		public delegate void OnStatusHandler(object sender, CaldavStatusEventArgs e);
	
		
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireStatus(string HTTPVersion, int statusCode, string description) {
			if (OnStatus != null) {
				CaldavStatusEventArgs e = new CaldavStatusEventArgs();
				e.Charset = obj.GetCharset();
				e._HTTPVersion = HTTPVersion;
				e._StatusCode = statusCode;
				e._Description = description;
				try {
					OnStatus(this, e);
				} catch (Exception ex) {
					Asn1Codec.MailException _e = new Asn1Codec.MailException(ex, -1, "An unhandled error occurred in the Status event handler: " + ex.Message);
					this.ReportEventError(_e);
					obj.SetEventError(_e);
				}
			}
		}
		
		[Description("Fired while a document transfers (delivers document).")]
		public event OnTransferHandler OnTransfer;
		public delegate void OnTransferHandler(object sender, CaldavTransferEventArgs e);
	
		
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireTransfer(int direction, long bytesTransferred, int percentDone, byte[] text) {
			if (OnTransfer != null) {
				CaldavTransferEventArgs e = new CaldavTransferEventArgs();
				e.Charset = obj.GetCharset();
				e._Direction = direction;
				e._BytesTransferred = bytesTransferred;
				e._PercentDone = percentDone;
				e._TextB = text;
				try {
					OnTransfer(this, e);
				} catch (Exception ex) {
					Asn1Codec.MailException _e = new Asn1Codec.MailException(ex, -1, "An unhandled error occurred in the Transfer event handler: " + ex.Message);
					this.ReportEventError(_e);
					obj.SetEventError(_e);
				}
			}
		}
		
		/// <summary>
		/// Raised by UnLockCalendarAsync from its finally block.
		/// </summary>
		public event OnUnLockCalendarCompletedHandler UnLockCalendarCompleted;
		public delegate void OnUnLockCalendarCompletedHandler(object sender, CaldavAsyncCompletedEventArgs e);

		/***********************************/
		/* @Action Event Helper Definition */
		/***********************************/
		
		private void ReportEventError(Asn1Codec.MailException ce) {
			// Turns a wrapped handler failure into an Error event, using the exception's code and
			// description. Charset is not set on these args. An exception thrown by the Error
			// handler here is not caught, so it leaves the calling Fire method before
			// obj.SetEventError runs.
			if (this.OnError != null) {
				CaldavErrorEventArgs e = new CaldavErrorEventArgs();
				e._ErrorCode = ce.ErrorCode();
				e._Description = ce.GetDescription();
				this.OnError(this, e);
			}
		}
		
		/*****************************/
		/* @Action Method Definition */
		/*****************************/
		
		public void AddCookie(string cookieName, string cookieValue) {
			// The first call on an instance runs the license check if the constructor did not.
			// After that, rtk_pass skips the check for every later call to any method. This guard
			// opens every public method below.
			if (!rtk_pass) {
				this.DoLicenseCheck();
				rtk_pass = true;
			}
			// A MailException from obj is rethrown as an IPWorksCaldavException that wraps it.
			// Exceptions of other types pass through unchanged.
			try {
				obj.SetCookie(cookieName , cookieValue );
			} catch(Asn1Codec.MailException e) {
				throw new IPWorksCaldavException(e);
			}
		}
		
		/// <summary>
		/// Forwards the name and value pair to obj.AddCustomProperty.
		/// </summary>
		public void AddCustomProperty(string varName, string varValue) {
			if (!rtk_pass) {
				this.DoLicenseCheck();
				rtk_pass = true;
			}
			try {
				obj.AddCustomProperty(varName , varValue );
			} catch(Asn1Codec.MailException e) {
				throw new IPWorksCaldavException(e);
			}
		}
		
		/// <summary>
		/// Runs AddCustomProperty on the thread pool. The license check and the one-at-a-time guard
		/// run on the caller's thread before the task starts, so InvalidOperationException is
		/// thrown directly rather than through the Task. A MailException inside the task is caught
		/// and not rethrown: the Task completes normally, and the failure shows only in the
		/// AddCustomPropertyCompleted args.
		/// </summary>
		public System.Threading.Tasks.Task AddCustomPropertyAsync(string varName, string varValue)  {
			if (!rtk_pass) {
				this.DoLicenseCheck();
				rtk_pass = true;
			}
			if (asyncMethodName.Length > 0) {
				throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			}
			// Claimed before Task.Run, so a second call made right after this one already sees the
			// component as busy.
			asyncMethodName = "AddCustomPropertyAsync";
			
			return System.Threading.Tasks.Task.Run(() => {
				Asn1Codec.MailException ex = null;
				try {
					obj.AddCustomProperty(varName , varValue );
				} catch(Asn1Codec.MailException e) {
					ex = e;
				} finally {
						// Cleared before the Completed handler runs, so that handler can start
						// another Async call.
						asyncMethodName = "";
						// With no handler attached, a caught failure is not visible anywhere. If
						// the handler throws, the exception leaves the finally block and faults
						// the returned Task.
						if (AddCustomPropertyCompleted != null){
							CaldavAsyncCompletedEventArgs e = new CaldavAsyncCompletedEventArgs();
							if (ex != null) {
								e._ErrorCode = ex.ErrorCode();
								e._Description = ex.GetDescription();
							}
							AddCustomPropertyCompleted(this, e);
						}
					}
			});
		}
		
		/// <summary>
		/// The four fixed keys are answered locally and before the license check, so they work on
		/// an instance that has never been checked. The comparisons are exact and case-sensitive:
		/// "nodeid" falls through to the check and then to obj.Config.
		/// </summary>
		public string Config(string configurationString) {
			if (configurationString == "NodeID") {
				return Asn1Codec.NodeIdentity.GetNodeId();
			}
			if (configurationString == "BuildInfo") {
				return "20.0.8131";
			}
			if (configurationString == "MajorVersion") {
				return "20";
			}
			if (configurationString == "LicenseInfo") {
				// Uses rtk as it stands, which is null if RuntimeLicense was never read or set and
				// no key was given.
				return Asn1Codec.LicenseManager.GetLicenseInfo(98, typeof(Caldav), this.rtk, "");
			}
			if (!rtk_pass) {
				this.DoLicenseCheck();
				rtk_pass = true;
			}
			try {
				return obj.Config(configurationString );
			} catch(Asn1Codec.MailException e) {
				throw new IPWorksCaldavException(e);
			}
		}
		
		public void CopyCalendarEvent(string sourceResourceURI, string destinationResourceURI) {
			// Forwards both URIs, in order, to obj.ProcessInvitation.
			if (!rtk_pass) {
				this.DoLicenseCheck();
				rtk_pass = true;
			}
			try {
				obj.ProcessInvitation(sourceResourceURI , destinationResourceURI );
			} catch(Asn1Codec.MailException e) {
				throw new IPWorksCaldavException(e);
			}
		}
		
		/// <summary>
		/// Follows the same single-run, non-faulting pattern as AddCustomPropertyAsync and reports
		/// through CopyCalendarEventCompleted.
		/// </summary>
		public System.Threading.Tasks.Task CopyCalendarEventAsync(string sourceResourceURI, string destinationResourceURI)  {
			if (!rtk_pass) {
				this.DoLicenseCheck();
				rtk_pass = true;
			}
			if (asyncMethodName.Length > 0) {
				throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			}
			asyncMethodName = "CopyCalendarEventAsync";
			
			return System.Threading.Tasks.Task.Run(() => {
				Asn1Codec.MailException ex = null;
				try {
					obj.ProcessInvitation(sourceResourceURI , destinationResourceURI );
				} catch(Asn1Codec.MailException e) {
					ex = e;
				} finally {
						asyncMethodName = "";
						if (CopyCalendarEventCompleted != null){
							CaldavAsyncCompletedEventArgs e = new CaldavAsyncCompletedEventArgs();
							if (ex != null) {
								e._ErrorCode = ex.ErrorCode();
								e._Description = ex.GetDescription();
							}
							CopyCalendarEventCompleted(this, e);
						}
					}
			});
		}
		
		/// <summary>
		/// Forwards resourceURI to obj.CreateCalendar. The settings used by the call are whatever
		/// the properties hold at the time of the call.
		/// </summary>
		public void CreateCalendar(string resourceURI) {
			if (!rtk_pass) {
				this.DoLicenseCheck();
				rtk_pass = true;
			}
			try {
				obj.CreateCalendar(resourceURI );
			} catch(Asn1Codec.MailException e) {
				throw new IPWorksCaldavException(e);
			}
		}
		
		/// <summary>
		/// Same Async pattern, reporting through CreateCalendarCompleted.
		/// </summary>
		public System.Threading.Tasks.Task CreateCalendarAsync(string resourceURI)  {
			if (!rtk_pass) {
				this.DoLicenseCheck();
				rtk_pass = true;
			}
			if (asyncMethodName.Length > 0) {
				throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			}
			asyncMethodName = "CreateCalendarAsync";
			
			return System.Threading.Tasks.Task.Run(() => {
				Asn1Codec.MailException ex = null;
				try {
					obj.CreateCalendar(resourceURI );
				} catch(Asn1Codec.MailException e) {
					ex = e;
				} finally {
						asyncMethodName = "";
						if (CreateCalendarCompleted != null){
							CaldavAsyncCompletedEventArgs e = new CaldavAsyncCompletedEventArgs();
							if (ex != null) {
								e._ErrorCode = ex.ErrorCode();
								e._Description = ex.GetDescription();
							}
							CreateCalendarCompleted(this, e);
						}
					}
			});
		}
		
		/// <summary>
		/// Forwards resourceURI to obj.SendCalendarItem.
		/// </summary>
		public void DeleteCalendarEvent(string resourceURI) {
			if (!rtk_pass) {
				this.DoLicenseCheck();
				rtk_pass = true;
			}
			try {
				obj.SendCalendarItem(resourceURI );
			} catch(Asn1Codec.MailException e) {
				throw new IPWorksCaldavException(e);
			}
		}
		
		/// <summary>
		/// Same Async pattern, reporting through DeleteCalendarEventCompleted.
		/// </summary>
		public System.Threading.Tasks.Task DeleteCalendarEventAsync(string resourceURI)  {
			if (!rtk_pass) {
				this.DoLicenseCheck();
				rtk_pass = true;
			}
			if (asyncMethodName.Length > 0) {
				throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			}
			asyncMethodName = "DeleteCalendarEventAsync";
			
			return System.Threading.Tasks.Task.Run(() => {
				Asn1Codec.MailException ex = null;
				try {
					obj.SendCalendarItem(resourceURI );
				} catch(Asn1Codec.MailException e) {
					ex = e;
				} finally {
						asyncMethodName = "";
						if (DeleteCalendarEventCompleted != null){
							CaldavAsyncCompletedEventArgs e = new CaldavAsyncCompletedEventArgs();
							if (ex != null) {
								e._ErrorCode = ex.ErrorCode();
								e._Description = ex.GetDescription();
							}
							DeleteCalendarEventCompleted(this, e);
						}
					}
			});
		}
		
		/// <summary>
		/// Delegates to obj.WaitBriefly, with the usual license guard and exception translation. It
		/// has no Async twin.
		/// </summary>
		public void DoEvents() {
			if (!rtk_pass) {
				this.DoLicenseCheck();
				rtk_pass = true;
			}
			try {
				obj.WaitBriefly();
			} catch(Asn1Codec.MailException e) {
				throw new IPWorksCaldavException(e);
			}
		}
		
		/// <summary>
		/// Returns obj.GetCalendarData as a string. It does not accept a URI, so the result is
		/// built from the state already held by obj.
		/// </summary>
		public String ExportICS() {
			if (!rtk_pass) {
				this.DoLicenseCheck();
				rtk_pass = true;
			}
			try {
				return (String) (obj.GetCalendarData () );
			} catch(Asn1Codec.MailException e) {
				throw new IPWorksCaldavException(e);
			}
		}
		
		/// <summary>
		/// On success, the return inside the try still lets the finally block run first. That block
		/// clears asyncMethodName and raises ExportICSCompleted before the Task receives the
		/// string. On a MailException, ret stays null, so the Task completes with null instead of
		/// faulting.
		/// </summary>
		public System.Threading.Tasks.Task<string> ExportICSAsync()  {
			if (!rtk_pass) {
				this.DoLicenseCheck();
				rtk_pass = true;
			}
			if (asyncMethodName.Length > 0) {
				throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			}
			asyncMethodName = "ExportICSAsync";
			
			return System.Threading.Tasks.Task.Run(() => {
				Asn1Codec.MailException ex = null;
				string ret = null;
				try {
					ret = (String) (obj.GetCalendarData () );
					return ret;
				} catch(Asn1Codec.MailException e) {
					ex = e;
				} finally {
						asyncMethodName = "";
						if (ExportICSCompleted != null){
							CaldavAsyncCompletedEventArgs e = new CaldavAsyncCompletedEventArgs();
							if (ex != null) {
								e._ErrorCode = ex.ErrorCode();
								e._Description = ex.GetDescription();
							}
							ExportICSCompleted(this, e);
						}
					}
				// Reached only after a caught MailException, when ret is still null.
				return ret;
			});
		}
		
		/// <summary>
		/// Forwards resourceURI to obj.PutCalendar.
		/// </summary>
		public void GetCalendarEvent(string resourceURI) {
			if (!rtk_pass) {
				this.DoLicenseCheck();
				rtk_pass = true;
			}
			try {
				obj.PutCalendar(resourceURI );
			} catch(Asn1Codec.MailException e) {
				throw new IPWorksCaldavException(e);
			}
		}
		
		/// <summary>
		/// Same Async pattern, reporting through GetCalendarEventCompleted.
		/// </summary>
		public System.Threading.Tasks.Task GetCalendarEventAsync(string resourceURI)  {
			if (!rtk_pass) {
				this.DoLicenseCheck();
				rtk_pass = true;
			}
			if (asyncMethodName.Length > 0) {
				throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			}
			asyncMethodName = "GetCalendarEventAsync";
			
			return System.Threading.Tasks.Task.Run(() => {
				Asn1Codec.MailException ex = null;
				try {
					obj.PutCalendar(resourceURI );
				} catch(Asn1Codec.MailException e) {
					ex = e;
				} finally {
						asyncMethodName = "";
						if (GetCalendarEventCompleted != null){
							CaldavAsyncCompletedEventArgs e = new CaldavAsyncCompletedEventArgs();
							if (ex != null) {
								e._ErrorCode = ex.ErrorCode();
								e._Description = ex.GetDescription();
							}
							GetCalendarEventCompleted(this, e);
						}
					}
			});
		}
		
		/// <summary>
		/// Forwards resourceURI to obj.SendOptions.
		/// </summary>
		public void GetCalendarOptions(string resourceURI) {
			if (!rtk_pass) {
				this.DoLicenseCheck();
				rtk_pass = true;
			}
			try {
				obj.SendOptions(resourceURI );
			} catch(Asn1Codec.MailException e) {
				throw new IPWorksCaldavException(e);
			}
		}
		
		/// <summary>
		/// Same Async pattern, reporting through GetCalendarOptionsCompleted.
		/// </summary>
		public System.Threading.Tasks.Task GetCalendarOptionsAsync(string resourceURI)  {
			if (!rtk_pass) {
				this.DoLicenseCheck();
				rtk_pass = true;
			}
			if (asyncMethodName.Length > 0) {
				throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			}
			asyncMethodName = "GetCalendarOptionsAsync";
			
			return System.Threading.Tasks.Task.Run(() => {
				Asn1Codec.MailException ex = null;
				try {
					obj.SendOptions(resourceURI );
				} catch(Asn1Codec.MailException e) {
					ex = e;
				} finally {
						asyncMethodName = "";
						if (GetCalendarOptionsCompleted != null){
							CaldavAsyncCompletedEventArgs e = new CaldavAsyncCompletedEventArgs();
							if (ex != null) {
								e._ErrorCode = ex.ErrorCode();
								e._Description = ex.GetDescription();
							}
							GetCalendarOptionsCompleted(this, e);
						}
					}
			});
		}
		
		/// <summary>
		/// Forwards resourceURI to obj.QueryCalendar. The ReportFilter and Depth settings are held
		/// by obj.
		/// </summary>
		public void GetCalendarReport(string resourceURI) {
			if (!rtk_pass) {
				this.DoLicenseCheck();
				rtk_pass = true;
			}
			try {
				obj.QueryCalendar(resourceURI );
			} catch(Asn1Codec.MailException e) {
				throw new IPWorksCaldavException(e);
			}
		}
		
		/// <summary>
		/// Same Async pattern, reporting through GetCalendarReportCompleted.
		/// </summary>
		public System.Threading.Tasks.Task GetCalendarReportAsync(string resourceURI)  {
			if (!rtk_pass) {
				this.DoLicenseCheck();
				rtk_pass = true;
			}
			if (asyncMethodName.Length > 0) {
				throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			}
			asyncMethodName = "GetCalendarReportAsync";
			
			return System.Threading.Tasks.Task.Run(() => {
				Asn1Codec.MailException ex = null;
				try {
					obj.QueryCalendar(resourceURI );
				} catch(Asn1Codec.MailException e) {
					ex = e;
				} finally {
						asyncMethodName = "";
						if (GetCalendarReportCompleted != null){
							CaldavAsyncCompletedEventArgs e = new CaldavAsyncCompletedEventArgs();
							if (ex != null) {
								e._ErrorCode = ex.ErrorCode();
								e._Description = ex.GetDescription();
							}
							GetCalendarReportCompleted(this, e);
						}
					}
			});
		}
		
		/// <summary>
		/// Forwards resourceURI to obj.FreeBusyQuery.
		/// </summary>
		public void GetFreeBusyReport(string resourceURI) {
			if (!rtk_pass) {
				this.DoLicenseCheck();
				rtk_pass = true;
			}
			try {
				obj.FreeBusyQuery(resourceURI );
			} catch(Asn1Codec.MailException e) {
				throw new IPWorksCaldavException(e);
			}
		}
		
		/// <summary>
		/// Same Async pattern, reporting through GetFreeBusyReportCompleted.
		/// </summary>
		public System.Threading.Tasks.Task GetFreeBusyReportAsync(string resourceURI)  {
			if (!rtk_pass) {
				this.DoLicenseCheck();
				rtk_pass = true;
			}
			if (asyncMethodName.Length > 0) {
				throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			}
			asyncMethodName = "GetFreeBusyReportAsync";
			
			return System.Threading.Tasks.Task.Run(() => {
				Asn1Codec.MailException ex = null;
				try {
					obj.FreeBusyQuery(resourceURI );
				} catch(Asn1Codec.MailException e) {
					ex = e;
				} finally {
						asyncMethodName = "";
						if (GetFreeBusyReportCompleted != null){
							CaldavAsyncCompletedEventArgs e = new CaldavAsyncCompletedEventArgs();
							if (ex != null) {
								e._ErrorCode = ex.ErrorCode();
								e._Description = ex.GetDescription();
							}
							GetFreeBusyReportCompleted(this, e);
						}
					}
			});
		}
		
		/// <summary>
		/// Hands calendarData to obj.SetCalendarData without validating it here. An empty or null
		/// string goes to obj as given.
		/// </summary>
		public void ImportICS(string calendarData) {
			if (!rtk_pass) {
				this.DoLicenseCheck();
				rtk_pass = true;
			}
			try {
				obj.SetCalendarData(calendarData );
			} catch(Asn1Codec.MailException e) {
				throw new IPWorksCaldavException(e);
			}
		}
		
		/// <summary>
		/// Same Async pattern, reporting through ImportICSCompleted.
		/// </summary>
		public System.Threading.Tasks.Task ImportICSAsync(string calendarData)  {
			if (!rtk_pass) {
				this.DoLicenseCheck();
				rtk_pass = true;
			}
			if (asyncMethodName.Length > 0) {
				throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			}
			asyncMethodName = "ImportICSAsync";
			
			return System.Threading.Tasks.Task.Run(() => {
				Asn1Codec.MailException ex = null;
				try {
					obj.SetCalendarData(calendarData );
				} catch(Asn1Codec.MailException e) {
					ex = e;
				} finally {
						asyncMethodName = "";
						if (ImportICSCompleted != null){
							CaldavAsyncCompletedEventArgs e = new CaldavAsyncCompletedEventArgs();
							if (ex != null) {
								e._ErrorCode = ex.ErrorCode();
								e._Description = ex.GetDescription();
							}
							ImportICSCompleted(this, e);
						}
					}
			});
		}
		
		/// <summary>
		/// Does not check asyncMethodName, so it can be called from another thread while an Async
		/// method is running. What it stops is decided by obj.
		/// </summary>
		public void Interrupt() {
			if (!rtk_pass) {
				this.DoLicenseCheck();
				rtk_pass = true;
			}
			try {
				obj.Interrupt();
			} catch(Asn1Codec.MailException e) {
				throw new IPWorksCaldavException(e);
			}
		}
		
		/// <summary>
		/// Forwards resourceURI to obj.SendXmlBody. The LockProperties settings are held by obj.
		/// </summary>
		public void LockCalendar(string resourceURI) {
			if (!rtk_pass) {
				this.DoLicenseCheck();
				rtk_pass = true;
			}
			try {
				obj.SendXmlBody(resourceURI );
			} catch(Asn1Codec.MailException e) {
				throw new IPWorksCaldavException(e);
			}
		}
		
		/// <summary>
		/// Same Async pattern, reporting through LockCalendarCompleted.
		/// </summary>
		public System.Threading.Tasks.Task LockCalendarAsync(string resourceURI)  {
			if (!rtk_pass) {
				this.DoLicenseCheck();
				rtk_pass = true;
			}
			if (asyncMethodName.Length > 0) {
				throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			}
			asyncMethodName = "LockCalendarAsync";
			
			return System.Threading.Tasks.Task.Run(() => {
				Asn1Codec.MailException ex = null;
				try {
					obj.SendXmlBody(resourceURI );
				} catch(Asn1Codec.MailException e) {
					ex = e;
				} finally {
						asyncMethodName = "";
						if (LockCalendarCompleted != null){
							CaldavAsyncCompletedEventArgs e = new CaldavAsyncCompletedEventArgs();
							if (ex != null) {
								e._ErrorCode = ex.ErrorCode();
								e._Description = ex.GetDescription();
							}
							LockCalendarCompleted(this, e);
						}
					}
			});
		}
		
		/// <summary>
		/// Forwards both URIs, source first, to obj.ProcessReply.
		/// </summary>
		public void MoveCalendarEvent(string sourceResourceURI, string destinationResourceURI) {
			if (!rtk_pass) {
				this.DoLicenseCheck();
				rtk_pass = true;
			}
			try {
				obj.ProcessReply(sourceResourceURI , destinationResourceURI );
			} catch(Asn1Codec.MailException e) {
				throw new IPWorksCaldavException(e);
			}
		}
		
		/// <summary>
		/// Same Async pattern, reporting through MoveCalendarEventCompleted.
		/// </summary>
		public System.Threading.Tasks.Task MoveCalendarEventAsync(string sourceResourceURI, string destinationResourceURI)  {
			if (!rtk_pass) {
				this.DoLicenseCheck();
				rtk_pass = true;
			}
			if (asyncMethodName.Length > 0) {
				throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			}
			asyncMethodName = "MoveCalendarEventAsync";
			
			return System.Threading.Tasks.Task.Run(() => {
				Asn1Codec.MailException ex = null;
				try {
					obj.ProcessReply(sourceResourceURI , destinationResourceURI );
				} catch(Asn1Codec.MailException e) {
					ex = e;
				} finally {
						asyncMethodName = "";
						if (MoveCalendarEventCompleted != null){
							CaldavAsyncCompletedEventArgs e = new CaldavAsyncCompletedEventArgs();
							if (ex != null) {
								e._ErrorCode = ex.ErrorCode();
								e._Description = ex.GetDescription();
							}
							MoveCalendarEventCompleted(this, e);
						}
					}
			});
		}
		
		/// <summary>
		/// Forwards resourceURI to obj.PostEvent, which uses the event fields currently set on this
		/// component.
		/// </summary>
		public void PutCalendarEvent(string resourceURI) {
			if (!rtk_pass) {
				this.DoLicenseCheck();
				rtk_pass = true;
			}
			try {
				obj.PostEvent(resourceURI );
			} catch(Asn1Codec.MailException e) {
				throw new IPWorksCaldavException(e);
			}
		}
		
		/// <summary>
		/// Same Async pattern, reporting through PutCalendarEventCompleted.
		/// </summary>
		public System.Threading.Tasks.Task PutCalendarEventAsync(string resourceURI)  {
			if (!rtk_pass) {
				this.DoLicenseCheck();
				rtk_pass = true;
			}
			if (asyncMethodName.Length > 0) {
				throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			}
			asyncMethodName = "PutCalendarEventAsync";
			
			return System.Threading.Tasks.Task.Run(() => {
				Asn1Codec.MailException ex = null;
				try {
					obj.PostEvent(resourceURI );
				} catch(Asn1Codec.MailException e) {
					ex = e;
				} finally {
						asyncMethodName = "";
						if (PutCalendarEventCompleted != null){
							CaldavAsyncCompletedEventArgs e = new CaldavAsyncCompletedEventArgs();
							if (ex != null) {
								e._ErrorCode = ex.ErrorCode();
								e._Description = ex.GetDescription();
							}
							PutCalendarEventCompleted(this, e);
						}
					}
			});
		}
		
		/// <summary>
		/// Delegates to obj.Reset. It does not clear asyncMethodName, so an Async call that is
		/// still running continues to block new ones.
		/// </summary>
		public void Reset() {
			if (!rtk_pass) {
				this.DoLicenseCheck();
				rtk_pass = true;
			}
			try {
				obj.Reset();
			} catch(Asn1Codec.MailException e) {
				throw new IPWorksCaldavException(e);
			}
		}
		
		/// <summary>
		/// Forwards resourceURI to obj.SendXmlQuery.
		/// </summary>
		public void UnLockCalendar(string resourceURI) {
			if (!rtk_pass) {
				this.DoLicenseCheck();
				rtk_pass = true;
			}
			try {
				obj.SendXmlQuery(resourceURI );
			} catch(Asn1Codec.MailException e) {
				throw new IPWorksCaldavException(e);
			}
		}
		
		/// <summary>
		/// Same Async pattern, reporting through UnLockCalendarCompleted.
		/// </summary>
		public System.Threading.Tasks.Task UnLockCalendarAsync(string resourceURI)  {
			if (!rtk_pass) {
				this.DoLicenseCheck();
				rtk_pass = true;
			}
			if (asyncMethodName.Length > 0) {
				throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			}
			asyncMethodName = "UnLockCalendarAsync";
			
			return System.Threading.Tasks.Task.Run(() => {
				Asn1Codec.MailException ex = null;
				try {
					obj.SendXmlQuery(resourceURI );
				} catch(Asn1Codec.MailException e) {
					ex = e;
				} finally {
						asyncMethodName = "";
						if (UnLockCalendarCompleted != null){
							CaldavAsyncCompletedEventArgs e = new CaldavAsyncCompletedEventArgs();
							if (ex != null) {
								e._ErrorCode = ex.ErrorCode();
								e._Description = ex.GetDescription();
							}
							UnLockCalendarCompleted(this, e);
						}
					}
			});
		}		/********************************/
		/* Generated Property Accessors */
		/********************************/

		[Category("CalDAV"), Description("An alarm related to the event.")]
		public CalAlarmList Alarms {
			// The property accessors skip the license guard and only translate MailException. Each
			// read of a list property wraps the collection obj returns in a new wrapper object, so
			// two reads return different wrapper instances.
			get {
				try {
					return new CalAlarmList(obj.GetAlarms(), false);
				} catch(Asn1Codec.MailException e) {
					throw new IPWorksCaldavException(e);
				}
			}
		}

		[DefaultValue(""), Category("CalDAV"), Description("Defines one or more participants that have been invited to the event.")]
		public string Attendees {
			get {
				try {
					return obj.GetAttendees();
				} catch(Asn1Codec.MailException e) {
					throw new IPWorksCaldavException(e);
				}
			}
			set {
				try {
					// The String cast does not change the value, so null passes through to obj
					// unchanged.
					obj.SetAttendees((String) (value));
				} catch(Asn1Codec.MailException e) {
					throw new IPWorksCaldavException(e);
				}
			}
		}

		[DefaultValue(""), Category("CalDAV"), Description("The Authorization string to be sent to the server.")]
		public string Authorization {
			get {
				try {
					return obj.GetAuthorization();
				} catch(Asn1Codec.MailException e) {
					throw new IPWorksCaldavException(e);
				}
			}
			set {
				try {
					obj.SetAuthorization((String) (value));
				} catch(Asn1Codec.MailException e) {
					throw new IPWorksCaldavException(e);
				}
			}
		}

		[DefaultValue(CaldavAuthSchemes.authBasic), Category("CalDAV"), Description("The authentication scheme to use when server authorization is required.")]
		public CaldavAuthSchemes AuthScheme {
			get {
				try {
					// The int from obj is cast to the enum without a range check. An unknown
					// number becomes an undefined enum value rather than an exception.
					return (CaldavAuthSchemes) obj.GetAuthScheme();
				} catch(Asn1Codec.MailException e) {
					throw new IPWorksCaldavException(e);
				}
			}
			set {
				try {
					// The cast sends the enum's underlying number. Any range check is left to obj.
					obj.SetAuthScheme((Int32) (value));
				} catch(Asn1Codec.MailException e) {
					throw new IPWorksCaldavException(e);
				}
			}
		}

		[DefaultValue(""), Category("CalDAV"), Description("Used to specify categories or subtypes of the calendar event.")]
		public string Categories {
			get {
				try {
					return obj.GetCategories();
				} catch(Asn1Codec.MailException e) {
					throw new IPWorksCaldavException(e);
				}
			}
			set {
				try {
					obj.SetCategories((String) (value));
				} catch(Asn1Codec.MailException e) {
					throw new IPWorksCaldavException(e);
				}
			}
		}

		[DefaultValue(""), Category("CalDAV"), Description("Defines the access classification for a calendar component.")]
		public string Classification {
			get {
				try {
					return obj.GetClassification();
				} catch(Asn1Codec.MailException e) {
					throw new IPWorksCaldavException(e);
				}
			}
			set {
				try {
					obj.SetClassification((String) (value));
				} catch(Asn1Codec.MailException e) {
					throw new IPWorksCaldavException(e);
				}
			}
		}

		[DefaultValue(""), Category("CalDAV"), Description("Date and time that a to-do was actually completed.")]
		public string Completed {
			get {
				try {
					return obj.GetCompleted();
				} catch(Asn1Codec.MailException e) {
					throw new IPWorksCaldavException(e);
				}
			}
			set {
				try {
					obj.SetCompleted((String) (value));
				} catch(Asn1Codec.MailException e) {
					throw new IPWorksCaldavException(e);
				}
			}
		}

		[DefaultValue(false), Category("CalDAV"), Description("Shows whether the component is connected.")]
		public bool Connected {
			get {
				try {
					// Reads obj.IsConnected2, so a read after an assignment reports obj's actual
					// state, not the value assigned.
					return obj.IsConnected2();
				} catch(Asn1Codec.MailException e) {
					throw new IPWorksCaldavException(e);
				}
			}
			set {
				try {
					// Assigning either true or false calls obj.ConnectInternal with that flag.
					obj.ConnectInternal((Boolean) (value));
				} catch(Asn1Codec.MailException e) {
					throw new IPWorksCaldavException(e);
				}
			}
		}

		[Category("CalDAV"), Description("Collection of cookies.")]
		public HTTPCookieList Cookies {
			get {
				try {
					// Read-only here. Cookies are added through AddCookie, not through this
					// property.
					return new HTTPCookieList(obj.GetCookies(), false);
				} catch(Asn1Codec.MailException e) {
					throw new IPWorksCaldavException(e);
				}
			}
		}

		[DefaultValue(""), Category("CalDAV"), Description("Date and time calendar information created.")]
		public string Created {
			get {
				try {
					return obj.GetCreated();
				} catch(Asn1Codec.MailException e) {
					throw new IPWorksCaldavException(e);
				}
			}
			set {
				try {
					obj.SetCreated((String) (value));
				} catch(Asn1Codec.MailException e) {
					throw new IPWorksCaldavException(e);
				}
			}
		}

		[Category("CalDAV"), Description("List of extra properties that may be used to extend the functionality of this component.")]
		public CalCustomPropList CustomProperties {
			get {
				try {
					// Read-only here. AddCustomProperty adds entries on obj, and a later read
					// shows them.
					return new CalCustomPropList(obj.GetCustomProperties(), false);
				} catch(Asn1Codec.MailException e) {
					throw new IPWorksCaldavException(e);
				}
			}
		}

		[DefaultValue(CaldavDepths.dpUnspecified), Category("CalDAV"), Description("The depth associated with the current operation.")]
		public CaldavDepths Depth {
			get {
				try {
					// Cast from obj's int without a range check, as with AuthScheme.
					return (CaldavDepths) obj.GetDepth();
				} catch(Asn1Codec.MailException e) {
					throw new IPWorksCaldavException(e);
				}
			}
			set {
				try {
					obj.SetDepth((Int32) (value));
				} catch(Asn1Codec.MailException e) {
					throw new IPWorksCaldavException(e);
				}
			}
		}

		[DefaultValue(""), Category("CalDAV"), Description("Provides a complete description of the calendar event.")]
		public string Description {
			get {
				try {
					return obj.GetDescription();
				} catch(Asn1Codec.MailException e) {
					throw new IPWorksCaldavException(e);
				}
			}
			set {
				try {
					obj.SetDescription((String) (value));
				} catch(Asn1Codec.MailException e) {
					throw new IPWorksCaldavException(e);
				}
			}
		}

		[DefaultValue(""), Category("CalDAV"), Description("Provides the display name of the calendar being created.")]
		public string DisplayName {
			get {
				try {
					return obj.GetDisplayName();
				} catch(Asn1Codec.MailException e) {
					throw new IPWorksCaldavException(e);
				}
			}
			set {
				try {
					obj.SetDisplayName((String) (value));
				} catch(Asn1Codec.MailException e) {
					throw new IPWorksCaldavException(e);
				}
			}
		}

		[DefaultValue(""), Category("CalDAV"), Description("Specifies the due date for a calendar event.")]
		public string DueDate {
			get {
				try {
					return obj.GetDue();
				} catch(Asn1Codec.MailException e) {
					throw new IPWorksCaldavException(e);
				}
			}
			set {
				try {
					obj.SetDue((String) (value));
				} catch(Asn1Codec.MailException e) {
					throw new IPWorksCaldavException(e);
				}
			}
		}

		[DefaultValue(""), Category("CalDAV"), Description("Duration of the calendar event.")]
		public string Duration {
			get {
				try {
					return obj.GetDuration();
				} catch(Asn1Codec.MailException e) {
					throw new IPWorksCaldavException(e);
				}
			}
			set {
				try {
					obj.SetDuration((String) (value));
				} catch(Asn1Codec.MailException e) {
					throw new IPWorksCaldavException(e);
				}
			}
		}

		[DefaultValue(""), Category("CalDAV"), Description("Specifies the date and time that a calendar event ends.")]
		public string EndDate {
			get {
				try {
					return obj.GetDtEnd();
				} catch(Asn1Codec.MailException e) {
					throw new IPWorksCaldavException(e);
				}
			}
			set {
				try {
					obj.SetDtEnd((String) (value));
				} catch(Asn1Codec.MailException e) {
					throw new IPWorksCaldavException(e);
				}
			}
		}

		[DefaultValue(""), Category("CalDAV"), Description("Identifier returned by the CalDAV server which is used to synchronize edits.")]
		public string ETag {
			get {
				try {
					return obj.GetEtag();
				} catch(Asn1Codec.MailException e) {
					throw new IPWorksCaldavException(e);
				}
			}
			set {
				try {
					obj.SetEtag((String) (value));
				} catch(Asn1Codec.MailException e) {
					throw new IPWorksCaldavException(e);
				}
			}
		}

		[DefaultValue(CaldavEventTypes.vEvent), Category("CalDAV"), Description("Indicates the type of calendar object resource.")]
		public CaldavEventTypes EventType {
			get {
				try {
					// Converted between the enum and an int in both directions without validation
					// here.
					return (CaldavEventTypes) obj.GetEventType();
				} catch(Asn1Codec.MailException e) {
					throw new IPWorksCaldavException(e);
				}
			}
			set {
				try {
					obj.SetEventType((Int32) (value));
				} catch(Asn1Codec.MailException e) {
					throw new IPWorksCaldavException(e);
				}
			}
		}

		[Category("CalDAV"), Description("A set of properties related to firewall access.")]
		public Firewall Firewall {
			get {
				try {
					// A null from obj becomes null here, and assigning null passes null to obj.
					// Otherwise each read returns a new Firewall wrapping obj's settings, and each
					// write unwraps the object given.
					Asn1Codec.FirewallSettings val = obj.GetFirewall();
					return val == null ? null : new Firewall(val);
				} catch(Asn1Codec.MailException e) {
					throw new IPWorksCaldavException(e);
				}
			}
			set {
				try {
					obj.SetFirewall(value == null ? null : value.Unwrap());
				} catch(Asn1Codec.MailException e) {
					throw new IPWorksCaldavException(e);
				}
			}
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeFirewall() {
			return this.Firewall != null;
		}

		[DefaultValue(CaldavFollowRedirects.frNever), Category("CalDAV"), Description("Determines what happens when the server issues a redirect.")]
		public CaldavFollowRedirects FollowRedirects {
			get {
				try {
					// Cast from obj's int without a range check.
					return (CaldavFollowRedirects) obj.GetFollowRedirects();
				} catch(Asn1Codec.MailException e) {
					throw new IPWorksCaldavException(e);
				}
			}
			set {
				try {
					obj.SetFollowRedirects((Int32) (value));
				} catch(Asn1Codec.MailException e) {
					throw new IPWorksCaldavException(e);
				}
			}
		}

		[Category("CalDAV"), Description("Specifies the times when the calendar owner is free or busy.")]
		public CalFreeBusyList FreeBusy {
			get {
				try {
					// Read-only. A new CalFreeBusyList wraps obj's entries on each access.
					return new CalFreeBusyList(obj.GetFreeBusyEntries(), true);
				} catch(Asn1Codec.MailException e) {
					throw new IPWorksCaldavException(e);
				}
			}
		}

		[DefaultValue(true), Category("CalDAV"), Description("The current status of the component.")]
		public bool Idle {
			get {
				try {
					// Reflects only obj.IsIdle. It is not tied to asyncMethodName.
					return obj.IsIdle();
				} catch(Asn1Codec.MailException e) {
					throw new IPWorksCaldavException(e);
				}
			}
		}

		[DefaultValue(""), Category("CalDAV"), Description("The date and time that the information associated with the calendar event was last revised in the calendar store.")]
		public string LastModified {
			get {
				try {
					return obj.GetLastModified();
				} catch(Asn1Codec.MailException e) {
					throw new IPWorksCaldavException(e);
				}
			}
			set {
				try {
					obj.SetLastModified((String) (value));
				} catch(Asn1Codec.MailException e) {
					throw new IPWorksCaldavException(e);
				}
			}
		}

		[DefaultValue(""), Category("CalDAV"), Description("The name of the local host or user-assigned IP interface through which connections are initiated or accepted.")]
		public string LocalHost {
			get {
				try {
					return obj.GetLocalHost();
				} catch(Asn1Codec.MailException e) {
					throw new IPWorksCaldavException(e);
				}
			}
			set {
				try {
					obj.SetLocalHost((String) (value));
				} catch(Asn1Codec.MailException e) {
					throw new IPWorksCaldavException(e);
				}
			}
		}

		[DefaultValue(""), Category("CalDAV"), Description("Defines the intended venue for the activity defined by a calendar component.")]
		public string Location {
			get {
				try {
					return obj.GetLocation();
				} catch(Asn1Codec.MailException e) {
					throw new IPWorksCaldavException(e);
				}
			}
			set {
				try {
					obj.SetLocation((String) (value));
				} catch(Asn1Codec.MailException e) {
					throw new IPWorksCaldavException(e);
				}
			}
		}

		[Category("CalDAV"), Description("Fields used when locking and unlocking a calendar resource.")]
		public CalLock LockProperties {
			get {
				try {
					// Backed by obj's GetClientBinding and SetClientBinding pair, with the same
					// null handling as Firewall.
					Asn1Codec.CalendarComponentBinding val = obj.GetClientBinding();
					return val == null ? null : new CalLock(val);
				} catch(Asn1Codec.MailException e) {
					throw new IPWorksCaldavException(e);
				}
			}
			set {
				try {
					obj.SetClientBinding(value == null ? null : value.Unwrap());
				} catch(Asn1Codec.MailException e) {
					throw new IPWorksCaldavException(e);
				}
			}
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeLockProperties() {
			// Reads the getter, so it may build a wrapper or throw.
			return this.LockProperties != null;
		}

		[DefaultValue(""), Category("CalDAV"), Description("Defines the organizer of a calendar event.")]
		public string Organizer {
			get {
				try {
					return obj.GetOrganizer();
				} catch(Asn1Codec.MailException e) {
					throw new IPWorksCaldavException(e);
				}
			}
			set {
				try {
					obj.SetOrganizer((String) (value));
				} catch(Asn1Codec.MailException e) {
					throw new IPWorksCaldavException(e);
				}
			}
		}

		[DefaultValue(""), Category("CalDAV"), Description("Other headers as determined by the user (optional).")]
		public string OtherHeaders {
			get {
				try {
					return obj.GetOtherHeaders();
				} catch(Asn1Codec.MailException e) {
					throw new IPWorksCaldavException(e);
				}
			}
			set {
				try {
					obj.SetOtherHeaders((String) (value));
				} catch(Asn1Codec.MailException e) {
					throw new IPWorksCaldavException(e);
				}
			}
		}

		[Category("CalDAV"), Description("Collection of headers returned from the last request.")]
		public HeaderList ParsedHeaders {
			get {
				try {
					// Read-only. Each access wraps obj.GetResponseHeaders in a new HeaderList.
					return new HeaderList(obj.GetResponseHeaders(), true);
				} catch(Asn1Codec.MailException e) {
					throw new IPWorksCaldavException(e);
				}
			}
		}

		[DefaultValue(""), Category("CalDAV"), Description("A password if authentication is to be used.")]
		public string Password {
			get {
				try {
					return obj.GetPassword();
				} catch(Asn1Codec.MailException e) {
					throw new IPWorksCaldavException(e);
				}
			}
			set {
				try {
					obj.SetPassword((String) (value));
				} catch(Asn1Codec.MailException e) {
					throw new IPWorksCaldavException(e);
				}
			}
		}

		[DefaultValue(0), Category("CalDAV"), Description("Defines the relative priority for a calendar event.")]
		public int Priority {
			get {
				try {
					// No range check here, so any int reaches obj.
					return obj.GetPriority();
				} catch(Asn1Codec.MailException e) {
					throw new IPWorksCaldavException(e);
				}
			}
			set {
				try {
					obj.SetPriority((Int32) (value));
				} catch(Asn1Codec.MailException e) {
					throw new IPWorksCaldavException(e);
				}
			}
		}

		[Category("CalDAV"), Description("A set of properties related to proxy access.")]
		public Proxy Proxy {
			get {
				try {
					// Same null-in, null-out wrapping as Firewall.
					Asn1Codec.ProxyConfiguration val = obj.GetProxySettings();
					return val == null ? null : new Proxy(val);
				} catch(Asn1Codec.MailException e) {
					throw new IPWorksCaldavException(e);
				}
			}
			set {
				try {
					obj.SetProxySettings(value == null ? null : value.Unwrap());
				} catch(Asn1Codec.MailException e) {
					throw new IPWorksCaldavException(e);
				}
			}
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeProxy() {
			// Reads the getter, so it may build a wrapper or throw.
			return this.Proxy != null;
		}

		[Category("CalDAV"), Description("Defines the recurrence set for the event.")]
		public CalRecurrence Recurrence {
			get {
				try {
					// Same null-in, null-out wrapping as Firewall, around obj's EventFields value.
					Asn1Codec.EventFields val = obj.GetRecurrence();
					return val == null ? null : new CalRecurrence(val);
				} catch(Asn1Codec.MailException e) {
					throw new IPWorksCaldavException(e);
				}
			}
			set {
				try {
					obj.SetRecurrence(value == null ? null : value.Unwrap());
				} catch(Asn1Codec.MailException e) {
					throw new IPWorksCaldavException(e);
				}
			}
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeRecurrence() {
			return Recurrence != null;
		}

		[Category("CalDAV"), Description("Criteria used to filter reports.")]
		public CalReportFilter ReportFilter {
			get {
				try {
					// Same null-in, null-out wrapping as Firewall.
					Asn1Codec.ExtendedProperty val = obj.GetCalendarFilter();
					return val == null ? null : new CalReportFilter(val);
				} catch(Asn1Codec.MailException e) {
					throw new IPWorksCaldavException(e);
				}
			}
			set {
				try {
					obj.SetCalendarFilter(value == null ? null : value.Unwrap());
				} catch(Asn1Codec.MailException e) {
					throw new IPWorksCaldavException(e);
				}
			}
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeReportFilter() {
			// Reads the getter, so it may build a wrapper or throw.
			return ReportFilter != null;
		}

		[DefaultValue(0), Category("CalDAV"), Description("Defines the revision sequence number of the event within a sequence of revisions.")]
		public int Sequence {
			get {
				try {
					// Passed through as an int with no range check here.
					return obj.GetSequence();
				} catch(Asn1Codec.MailException e) {
					throw new IPWorksCaldavException(e);
				}
			}
			set {
				try {
					obj.SetSequence((Int32) (value));
				} catch(Asn1Codec.MailException e) {
					throw new IPWorksCaldavException(e);
				}
			}
		}

		[Category("CalDAV"), Description("Instructs the component to unconditionally accept the server certificate that matches the supplied certificate.")]
		public Certificate SSLAcceptServerCert {
			get {
				try {
					// Same null-in, null-out wrapping as Firewall, around obj's certificate value.
					Asn1Codec.Certificate2 val = obj.GetSslCertificate();
					return val == null ? null : new Certificate(val);
				} catch(Asn1Codec.MailException e) {
					throw new IPWorksCaldavException(e);
				}
			}
			set {
				try {
					obj.SetSslCertificate(value == null ? null : value.Unwrap());
				} catch(Asn1Codec.MailException e) {
					throw new IPWorksCaldavException(e);
				}
			}
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeSSLAcceptServerCert() {
			return SSLAcceptServerCert != null;
		}

		[Category("CalDAV"), Description("The certificate to be used during SSL negotiation.")]
		public Certificate SSLCert {
			get {
				try {
					// Backed by obj's GetState and SetState pair, with null passed through in both
					// directions.
					Asn1Codec.Certificate2 val = obj.GetState();
					return val == null ? null : new Certificate(val);
				} catch(Asn1Codec.MailException e) {
					throw new IPWorksCaldavException(e);
				}
			}
			set {
				try {
					obj.SetState(value == null ? null : value.Unwrap());
				} catch(Asn1Codec.MailException e) {
					throw new IPWorksCaldavException(e);
				}
			}
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeSSLCert() {
			return SSLCert != null;
		}

		[Category("CalDAV"), Description("The server certificate for the last established connection.")]
		public Certificate SSLServerCert {
			get {
				try {
					// Read-only. A null from obj is returned as null.
					Asn1Codec.Certificate2 val = obj.GetServerCertificate();
					return val == null ? null : new Certificate(val);
				} catch(Asn1Codec.MailException e) {
					throw new IPWorksCaldavException(e);
				}
			}
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeSSLServerCert() {
			// Always false, because the property is read-only and so is never written by the
			// designer.
			return false;
		}

		[DefaultValue(""), Category("CalDAV"), Description("Specifies the date and time that an event begins.")]
		public string StartDate {
			get {
				try {
					return obj.GetDtStart();
				} catch(Asn1Codec.MailException e) {
					throw new IPWorksCaldavException(e);
				}
			}
			set {
				try {
					obj.SetDtStart((String) (value));
				} catch(Asn1Codec.MailException e) {
					throw new IPWorksCaldavException(e);
				}
			}
		}

		[DefaultValue(""), Category("CalDAV"), Description("Defines the overall status or confirmation for the calendar event.")]
		public string Status {
			get {
				try {
					return obj.GetEventStatus();
				} catch(Asn1Codec.MailException e) {
					throw new IPWorksCaldavException(e);
				}
			}
			set {
				try {
					obj.SetEventStatus((String) (value));
				} catch(Asn1Codec.MailException e) {
					throw new IPWorksCaldavException(e);
				}
			}
		}

		[DefaultValue(""), Category("CalDAV"), Description("The first line of the last server response.")]
		public string StatusLine {
			get {
				try {
					return obj.GetStatusLine();
				} catch(Asn1Codec.MailException e) {
					throw new IPWorksCaldavException(e);
				}
			}
		}

		[DefaultValue(""), Category("CalDAV"), Description("Defines a short summary or subject for the calendar event.")]
		public string Summary {
			get {
				try {
					return obj.GetSummary();
				} catch(Asn1Codec.MailException e) {
					throw new IPWorksCaldavException(e);
				}
			}
			set {
				try {
					obj.SetSummary((String) (value));
				} catch(Asn1Codec.MailException e) {
					throw new IPWorksCaldavException(e);
				}
			}
		}

		[DefaultValue(60), Category("CalDAV"), Description("A timeout for the component.")]
		public int Timeout {
			get {
				try {
					// The default of 60 set in the constructor matches DefaultValue(60) here. No
					// range check is applied on either side.
					return obj.GetTimeoutCount();
				} catch(Asn1Codec.MailException e) {
					throw new IPWorksCaldavException(e);
				}
			}
			set {
				try {
					obj.SetTimeoutCount((Int32) (value));
				} catch(Asn1Codec.MailException e) {
					throw new IPWorksCaldavException(e);
				}
			}
		}

		[DefaultValue(""), Category("CalDAV"), Description("Specifies the date and time that the instance of the event was created.")]
		public string Timestamp {
			get {
				try {
					return obj.GetDtStamp();
				} catch(Asn1Codec.MailException e) {
					throw new IPWorksCaldavException(e);
				}
			}
			set {
				try {
					obj.SetDtStamp((String) (value));
				} catch(Asn1Codec.MailException e) {
					throw new IPWorksCaldavException(e);
				}
			}
		}

		[Category("CalDAV"), Description("Specifies a time zone on a calendar collection.")]
		public CalTimezone Timezone {
			get {
				try {
					// Same null-in, null-out wrapping as Firewall.
					Asn1Codec.TimeZoneComponent val = obj.GetTimeZone();
					return val == null ? null : new CalTimezone(val);
				} catch(Asn1Codec.MailException e) {
					throw new IPWorksCaldavException(e);
				}
			}
			set {
				try {
					obj.SetTimeZone(value == null ? null : value.Unwrap());
				} catch(Asn1Codec.MailException e) {
					throw new IPWorksCaldavException(e);
				}
			}
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeTimezone() {
			// Reads the getter, so it may build a wrapper or throw.
			return Timezone != null;
		}

		[DefaultValue(""), Category("CalDAV"), Description("Defines whether or not an event is transparent to busy time searches.")]
		public string Transparency {
			get {
				try {
					return obj.GetTransparency();
				} catch(Asn1Codec.MailException e) {
					throw new IPWorksCaldavException(e);
				}
			}
			set {
				try {
					obj.SetTransparency((String) (value));
				} catch(Asn1Codec.MailException e) {
					throw new IPWorksCaldavException(e);
				}
			}
		}

		[DefaultValue(""), Category("CalDAV"), Description("A persistent, globally unique  identifier for the calendar event.")]
		public string UID {
			get {
				try {
					return obj.GetUid();
				} catch(Asn1Codec.MailException e) {
					throw new IPWorksCaldavException(e);
				}
			}
			set {
				try {
					obj.SetUid((String) (value));
				} catch(Asn1Codec.MailException e) {
					throw new IPWorksCaldavException(e);
				}
			}
		}

		[DefaultValue(""), Category("CalDAV"), Description("Location of the event resource on the CalDAV server.")]
		public string URL {
			get {
				// Read-only here, backed by obj.GetRequestUrl.
				try {
					return obj.GetRequestUrl();
				} catch(Asn1Codec.MailException e) {
					throw new IPWorksCaldavException(e);
				}
			}
		}

		[DefaultValue(""), Category("CalDAV"), Description("A user name if authentication is to be used.")]
		public string User {
			get {
				try {
					// Backed by obj's GetUsername and SetUsername pair. The constructor starts it
					// as an empty string.
					return obj.GetUsername();
				} catch(Asn1Codec.MailException e) {
					throw new IPWorksCaldavException(e);
				}
			}
			set {
				try {
					obj.SetUsername((String) (value));
				} catch(Asn1Codec.MailException e) {
					throw new IPWorksCaldavException(e);
				}
			}
		}
	}
}
