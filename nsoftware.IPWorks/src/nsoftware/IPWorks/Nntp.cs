/*
 * Exposes an NNTP news client as a designer-friendly System.ComponentModel.Component by wrapping
 * one Asn1Codec.NntpClient that does the protocol work. Property getters and setters forward
 * single calls to that client and rethrow its MailException as IPWorksNntpException. The client
 * calls back into the public Fire methods through the INewsEvents and ISslEvents interfaces; those
 * methods raise the public events, and any handler exception is turned into a MailException that
 * goes to the Error event and back to the client. Public methods run the license check on their
 * first call, guarded by rtk_pass. Each has a synchronous form and, for most, an Async form that
 * runs on the thread pool, allows one pending Async call at a time through asyncMethodName, and
 * reports its outcome through a matching Completed event.
 */
using System;
using System.ComponentModel;
using System.IO;
using Support;
using Asn1Codec;
namespace nsoftware.IPWorks {
	/// <summary>
	/// Implementing INewsEvents and ISslEvents is what lets the NntpClient built in the constructor
	/// call back into the public Fire methods below. It receives `this` as its event sink.
	/// </summary>
	public class Nntp : System.ComponentModel.Component, Asn1Codec.INewsEvents, Asn1Codec.ISslEvents {
		 /// <summary>
		 /// This is the only client that every property and method forwards to. It is created once
		 /// in the string constructor, never reassigned, and released in MyDispose, so the members
		 /// below assume it is non-null.
		 /// </summary>
		 private Asn1Codec.NntpClient obj;
		 /// <summary>
		 /// This lock object is created in the constructor and handed to the client. After that,
		 /// SyncRoot reads and writes go to the client and never consult this field again.
		 /// </summary>
		 private Object syncObj;
		 /// <summary>
		 /// rtk holds the runtime license key, and rtk_pass records whether the license check has
		 /// already run. Every public method tests rtk_pass first. The parameterless constructor
		 /// chains with an empty key, so no check happens at construction and rtk_pass stays false
		 /// until the first method call.
		 /// </summary>
		 string rtk;  private bool rtk_pass; private Object uiContext; private static Boolean IsAndroid; private static System.Reflection.Assembly UIAssembly;public Nntp() : this("") {

		}public Nntp(object context) : this("") {

			// The context constructor also chains with an empty key. The context is therefore
			// stored only after the client exists and its defaults are set, and the license check
			// is still deferred.
			uiContext = context;

		}

		 /// <summary>
		 /// asyncMethodName names the Async method whose task is still running, or is empty when
		 /// none is. It is set before Task.Run and cleared in each task's finally block, and while
		 /// it is non-empty any other Async call throws InvalidOperationException. The constructor
		 /// on this line is the one the other two chain into; it builds the client, sets defaults,
		 /// then handles the key.
		 /// </summary>
		 string asyncMethodName = "";public Nntp(string rtk) {

			// The try covers only client creation and default settings. A MailException there is
			// swallowed so that the object is still constructed and the key handling below still
			// runs.
			try {

				// The lock object must exist before the client because the client takes it as a
				// constructor argument.
				syncObj = new Object();
				obj = new Asn1Codec.NntpClient(this, syncObj);

				// These calls give the client empty defaults for article, group, local file,
				// server, password and user. The timeout of 60 matches the DefaultValue(60)
				// declared on the Timeout property.
				obj.SetCurrentArticle("");
				obj.SetCurrentGroup("");
				obj.SetFilePath("");
				obj.SetServerHost("");
				obj.SetPassword("");
				obj.SetSslMode(3);
				obj.SetTimeoutCount(60);
				obj.SetUserName5("");

			}
			catch (Asn1Codec.MailException ) { }

			// A non-empty key triggers the license check immediately and marks rtk_pass, so later
			// methods skip it. A null or empty key leaves rtk_pass false. For example, new
			// Nntp("") defers the check to the first call of Config, Connect or any other method.
			if (rtk != null && rtk.Length > 0) {
this.rtk = rtk; DoLicenseCheck(); rtk_pass = true;

			}

		}

		/// <summary>
		/// This releases the wrapped client. Every member that touches obj afterwards reaches a
		/// disposed client.
		/// </summary>
		private void MyDispose() {

			obj.Dispose();

		}
		
	/// <summary>
	/// MyDispose runs whether disposing is true or false. The finally block makes base.Dispose run
	/// even if the client's Dispose throws.
	/// </summary>
	protected override void Dispose(bool disposing) {

		 try {

		     MyDispose();

		  } finally { base.Dispose(disposing); }

	}
	
		/// <summary>
		/// The check passes the current rtk, which may be null, together with this type. On a
		/// LicenseException it builds a title and the exception message for ShowTrialDialog and
		/// sets rtk_pass, so the exception never reaches the caller. Every caller sets rtk_pass
		/// after it returns as well.
		/// </summary>
		void DoLicenseCheck() { try {

				Asn1Codec.LicenseManager.CheckLicense(25, typeof(nsoftware.IPWorks.Nntp), rtk);

	} catch (Asn1Codec.LicenseException ch) { String ctl = "IPWorks 2020 (Nntp)"; String msg = ch.Message; ShowTrialDialog(msg, ctl); rtk_pass = true; } }


	   private void ShowTrialDialog(string error, string title) {

	   }
		[ System.ComponentModel.DefaultValue("") ]
		[System.ComponentModel.Category("NNTP")]
		[System.ComponentModel.Description("Runtime license key (derived automatically from the development license).")]
		public string RuntimeLicense {
			// The getter returns a non-empty cached key as is. Otherwise it asks LicenseManager
			// for a key for this type, stores the answer in rtk so that later reads and license
			// checks use it, and swallows any exception, which leaves rtk unchanged. A null result
			// is reported as "".
			get {

				if(rtk != null && rtk.Length > 0)return rtk;
				try {
					// zd is passed by reference only to satisfy the call; its value afterwards is
					// ignored.
					int zd = 0;
					rtk = Asn1Codec.LicenseManager.GetRuntimeKey(25, typeof(nsoftware.IPWorks.Nntp), ref zd);
} catch (Exception) { 
					}

				if (rtk != null) {

					return rtk;
				}

				return "";
			}
			set {

				// A non-empty value is stored, while null or "" leaves the previous key in place.
				// The value "-" is first stored (it is non-empty) and then cleared to null by the
				// next test, so the following read asks LicenseManager again. Setting a key
				// neither reruns the check nor resets rtk_pass.
				if (value != null && value.Length > 0)
				{
					rtk = value;
}

				if (value == "-")
				{
					rtk = null;
				}
			}
		}
		



		[ System.ComponentModel.DefaultValue("IPWorks 2020 - www.nsoftware.example") ]
		[System.ComponentModel.Description("Information about the component. Click to visit the product web page.")]
		public string About {
			// The getter always returns the same fixed text and the setter discards its value, so
			// this property can be shown in a designer but never changed.
			get {

				return "IPWorks 2020 [Build 8131]";
			}
			set { }
		}




	[System.ComponentModel.Description("Fired to indicate changes in connection state.")]
	public event nsoftware.IPWorks.Nntp.OnConnectionStatusHandler OnConnectionStatus;
		/// <summary>
		/// The client calls this when the connection state changes. Like every Fire method here, it
		/// builds event arguments only when someone has subscribed, and it fills Charset from the
		/// client at raise time. A handler exception is wrapped with error code -1 and a message
		/// naming the event, then reported to the Error event and to the client; it is never
		/// rethrown to the caller.
		/// </summary>
		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
		public void FireConnectionStatus(string connectionEvent, int statusCode, string description) {
		if (OnConnectionStatus != null) {
			NntpConnectionStatusEventArgs e = new NntpConnectionStatusEventArgs();
e.Charset = obj.GetCharset();
			e._ConnectionEvent = connectionEvent;
			e._StatusCode = statusCode;
			e._Description = description;
			try {
				this.OnConnectionStatus(this, e);
			}
			catch (Exception _ex219) {
				// The original exception is kept as the inner cause. The -1 code is the same for
				// every handler failure in this class.
				Asn1Codec.MailException _ce = new Asn1Codec.MailException(_ex219, -1, "An unhandled error occurred in the ConnectionStatus event handler: " + _ex219.Message);
				ReportEventError(_ce);
				// The Error event sees the failure first, and the client is told second. If the
				// Error handler itself throws inside ReportEventError, this line is not reached.
				obj.ReportError(_ce);
			}
		}
	}


	[System.ComponentModel.Description("Fired when the article text completes transferring.")]
	public event nsoftware.IPWorks.Nntp.OnEndTransferHandler OnEndTransfer;
		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
		public void FireEndTransfer(int direction) {
		if (OnEndTransfer != null) {
			NntpEndTransferEventArgs e = new NntpEndTransferEventArgs();
e.Charset = obj.GetCharset();
			e._Direction = direction;
			try {
				this.OnEndTransfer(this, e);
			}
			catch (Exception _ex219) {
				Asn1Codec.MailException _ce = new Asn1Codec.MailException(_ex219, -1, "An unhandled error occurred in the EndTransfer event handler: " + _ex219.Message);
				ReportEventError(_ce);
				obj.ReportError(_ce);
			}
		}
	}


	[System.ComponentModel.Description("Information about errors during data delivery.")]
	public event nsoftware.IPWorks.Nntp.OnErrorHandler OnError;
		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
		public void FireError(int errorCode, string description) {
		if (OnError != null) {
			NntpErrorEventArgs e = new NntpErrorEventArgs();
e.Charset = obj.GetCharset();
			e._ErrorCode = errorCode;
			e._Description = description;
			try {
				this.OnError(this, e);
			}
			catch (Exception _ex219) {
				Asn1Codec.MailException _ce = new Asn1Codec.MailException(_ex219, -1, "An unhandled error occurred in the Error event handler: " + _ex219.Message);
				obj.ReportError(_ce);
			}
		}
	}


	[System.ComponentModel.Description("Fired while group data transfers (during group listings).")]
	public event nsoftware.IPWorks.Nntp.OnGroupListHandler OnGroupList;
		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
		public void FireGroupList(string group, long firstArticle, long lastArticle, bool canPost) {
		if (OnGroupList != null) {
			NntpGroupListEventArgs e = new NntpGroupListEventArgs();
e.Charset = obj.GetCharset();
			e._Group = group;
			e._FirstArticle = firstArticle;
			e._LastArticle = lastArticle;
			e._CanPost = canPost;
			try {
				this.OnGroupList(this, e);
			}
			catch (Exception _ex219) {
				Asn1Codec.MailException _ce = new Asn1Codec.MailException(_ex219, -1, "An unhandled error occurred in the GroupList event handler: " + _ex219.Message);
				ReportEventError(_ce);
				obj.ReportError(_ce);
			}
		}
	}


	[System.ComponentModel.Description("Fired for each line of article overview data (during group overviews).")]
	public event nsoftware.IPWorks.Nntp.OnGroupOverviewHandler OnGroupOverview;
		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
		public void FireGroupOverview(long articleNumber, string subject, string from, string articleDate, string messageId, string references, long articleSize, long articleLines, string otherHeaders) {
		if (OnGroupOverview != null) {
			NntpGroupOverviewEventArgs e = new NntpGroupOverviewEventArgs();
e.Charset = obj.GetCharset();
			e._ArticleNumber = articleNumber;
			e._Subject = subject;
			e._From = from;
			e._ArticleDate = articleDate;
			e._MessageId = messageId;
			e._References = references;
			e._ArticleSize = articleSize;
			e._ArticleLines = articleLines;
			e._OtherHeaders = otherHeaders;
			try {
				this.OnGroupOverview(this, e);
			}
			catch (Exception _ex219) {
				Asn1Codec.MailException _ce = new Asn1Codec.MailException(_ex219, -1, "An unhandled error occurred in the GroupOverview event handler: " + _ex219.Message);
				ReportEventError(_ce);
				obj.ReportError(_ce);
			}
		}
	}


	[System.ComponentModel.Description("Fired for each line of group search data (during group searches).")]
	public event nsoftware.IPWorks.Nntp.OnGroupSearchHandler OnGroupSearch;
		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
		public void FireGroupSearch(long articleNumber, string header) {
		if (OnGroupSearch != null) {
			NntpGroupSearchEventArgs e = new NntpGroupSearchEventArgs();
e.Charset = obj.GetCharset();
			e._ArticleNumber = articleNumber;
			e._Header = header;
			try {
				this.OnGroupSearch(this, e);
			}
			catch (Exception _ex219) {
				Asn1Codec.MailException _ce = new Asn1Codec.MailException(_ex219, -1, "An unhandled error occurred in the GroupSearch event handler: " + _ex219.Message);
				ReportEventError(_ce);
				obj.ReportError(_ce);
			}
		}
	}


	[System.ComponentModel.Description("Fired for every article header being retrieved during article retrieval.")]
	public event nsoftware.IPWorks.Nntp.OnHeaderHandler OnHeader;
		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
		public void FireHeader(string field, string value) {
		if (OnHeader != null) {
			NntpHeaderEventArgs e = new NntpHeaderEventArgs();
e.Charset = obj.GetCharset();
			e._Field = field;
			e._Value = value;
			try {
				this.OnHeader(this, e);
			}
			catch (Exception _ex219) {
				Asn1Codec.MailException _ce = new Asn1Codec.MailException(_ex219, -1, "An unhandled error occurred in the Header event handler: " + _ex219.Message);
				ReportEventError(_ce);
				obj.ReportError(_ce);
			}
		}
	}


	[System.ComponentModel.Description("Traces the commands sent to the news server, and the respective replies.")]
	public event nsoftware.IPWorks.Nntp.OnPITrailHandler OnPITrail;
		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
		public void FirePITrail(int direction, string message) {
		if (OnPITrail != null) {
			NntpPITrailEventArgs e = new NntpPITrailEventArgs();
e.Charset = obj.GetCharset();
			e._Direction = direction;
			e._Message = message;
			try {
				this.OnPITrail(this, e);
			}
			catch (Exception _ex219) {
				Asn1Codec.MailException _ce = new Asn1Codec.MailException(_ex219, -1, "An unhandled error occurred in the PITrail event handler: " + _ex219.Message);
				ReportEventError(_ce);
				obj.ReportError(_ce);
			}
		}
	}


	[System.ComponentModel.Description("Fired after the server presents its certificate to the client.")]
	public event nsoftware.IPWorks.Nntp.OnSSLServerAuthenticationHandler OnSSLServerAuthentication;
		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
		public void FireSSLServerAuthentication(byte[] certEncoded, string certSubject, string certIssuer, string status, bool[] accept) {
		if (OnSSLServerAuthentication != null) {
			NntpSSLServerAuthenticationEventArgs e = new NntpSSLServerAuthenticationEventArgs();
e.Charset = obj.GetCharset();
			e._CertEncodedB = certEncoded;
			e._CertSubject = certSubject;
			e._CertIssuer = certIssuer;
			e._Status = status;
			// The handler starts from whatever acceptance value the client proposed, and may
			// change it through the event arguments.
			e._Accept = accept[0];
			try {
				this.OnSSLServerAuthentication(this, e);
			}
			catch (Exception _ex219) {
				Asn1Codec.MailException _ce = new Asn1Codec.MailException(_ex219, -1, "An unhandled error occurred in the SSLServerAuthentication event handler: " + _ex219.Message);
				ReportEventError(_ce);
				obj.ReportError(_ce);
			}
			// The write-back runs after the try/catch. If a handler throws after changing the
			// acceptance value, that changed value is still returned. With no subscriber this line
			// is skipped and the client's value stays in place.
			accept[0] = e._Accept;
		}
	}


	[System.ComponentModel.Description("Shows the progress of the secure connection.")]
	public event nsoftware.IPWorks.Nntp.OnSSLStatusHandler OnSSLStatus;
		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
		public void FireSSLStatus(string message) {
		if (OnSSLStatus != null) {
			NntpSSLStatusEventArgs e = new NntpSSLStatusEventArgs();
e.Charset = obj.GetCharset();
			e._Message = message;
			try {
				this.OnSSLStatus(this, e);
			}
			catch (Exception _ex219) {
				Asn1Codec.MailException _ce = new Asn1Codec.MailException(_ex219, -1, "An unhandled error occurred in the SSLStatus event handler: " + _ex219.Message);
				ReportEventError(_ce);
				obj.ReportError(_ce);
			}
		}
	}


	[System.ComponentModel.Description("Fired when the article text starts transferring.")]
	public event nsoftware.IPWorks.Nntp.OnStartTransferHandler OnStartTransfer;
		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
		public void FireStartTransfer(int direction) {
		if (OnStartTransfer != null) {
			NntpStartTransferEventArgs e = new NntpStartTransferEventArgs();
e.Charset = obj.GetCharset();
			e._Direction = direction;
			try {
				this.OnStartTransfer(this, e);
			}
			catch (Exception _ex219) {
				Asn1Codec.MailException _ce = new Asn1Codec.MailException(_ex219, -1, "An unhandled error occurred in the StartTransfer event handler: " + _ex219.Message);
				ReportEventError(_ce);
				obj.ReportError(_ce);
			}
		}
	}


	[System.ComponentModel.Description("Fired while the article text gets transferred (to or from the NewsServer ).")]
	public event nsoftware.IPWorks.Nntp.OnTransferHandler OnTransfer;
		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
		public void FireTransfer(int direction, long bytesTransferred, int percentDone, byte[] text, bool EOL) {
		if (OnTransfer != null) {
			NntpTransferEventArgs e = new NntpTransferEventArgs();
e.Charset = obj.GetCharset();
			e._Direction = direction;
			e._BytesTransferred = bytesTransferred;
			e._PercentDone = percentDone;
			e._TextB = text;
			e._EOL = EOL;
			try {
				this.OnTransfer(this, e);
			}
			catch (Exception _ex219) {
				Asn1Codec.MailException _ce = new Asn1Codec.MailException(_ex219, -1, "An unhandled error occurred in the Transfer event handler: " + _ex219.Message);
				ReportEventError(_ce);
				obj.ReportError(_ce);
			}
		}
	}

	/// <summary>
	/// This converts a wrapped handler failure into Error event arguments using the exception's
	/// code and description. Unlike the Fire methods, it leaves Charset unset. It calls OnError
	/// without a try block, so an exception from the Error handler escapes the Fire method's catch
	/// block and propagates to the client.
	/// </summary>
	private void ReportEventError(Asn1Codec.MailException ce) {
		if (OnError != null) {
			NntpErrorEventArgs e = new NntpErrorEventArgs();
			e._ErrorCode = ce.ErrorCode();
			e._Description = ce.GetDescription();
			OnError(this, e);
		}
	}
	/// <summary>
	/// Each Completed event is raised from the finally block of its Async method's task, on a
	/// thread-pool thread. It fires once per Async call, whether the call succeeded or failed with
	/// a MailException.
	/// </summary>
	public event OnConnectCompletedHandler ConnectCompleted;
	public event OnDisconnectCompletedHandler DisconnectCompleted;
	public event OnFetchArticleCompletedHandler FetchArticleCompleted;
	public event OnFetchArticleBodyCompletedHandler FetchArticleBodyCompleted;
	public event OnFetchArticleHeadersCompletedHandler FetchArticleHeadersCompleted;
	public event OnGroupOverviewCompletedHandler GroupOverviewCompleted;
	public event OnGroupSearchCompletedHandler GroupSearchCompleted;
	public event OnListGroupsCompletedHandler ListGroupsCompleted;
	public event OnListNewGroupsCompletedHandler ListNewGroupsCompleted;
	public event OnLocalizeDateCompletedHandler LocalizeDateCompleted;
	public event OnPostArticleCompletedHandler PostArticleCompleted;
	public event OnSetArticleStreamCompletedHandler SetArticleStreamCompleted;
	[System.ComponentModel.Description("Gets or sets an object that can be used to synchronize access to this component.")]
	public Object SyncRoot {
		get {
			return obj.GetSyncRoot();
		}
		set {
			obj.SetSyncRoot(value);
		}
	}
	[System.ComponentModel.Category("NNTP")]
			[System.ComponentModel.Description("The estimated number of articles in CurrentGroup .")]
			[System.ComponentModel.DefaultValue(0L)]
			public long ArticleCount {
				get {
						try {
							return obj.GetArticleCount();
						}
						catch(Asn1Codec.MailException e) {
							throw new IPWorksNntpException(e);
						}
				}
}
	[System.ComponentModel.Category("NNTP")]
			[System.ComponentModel.Description("The date of the current article.")]
			[System.ComponentModel.DefaultValue("")]
			public string ArticleDate {
				get {
						try {
							return obj.GetDateHeader();
						}
						catch(Asn1Codec.MailException e) {
							throw new IPWorksNntpException(e);
						}
				}
}
	[System.ComponentModel.Category("NNTP")]
			[System.ComponentModel.Description("The email address of the author (for posting articles).")]
			[System.ComponentModel.DefaultValue("")]
			public string ArticleFrom {
				get {
						try {
							return obj.GetFromAddress();
						}
						catch(Asn1Codec.MailException e) {
							throw new IPWorksNntpException(e);
						}
				}
				set {

						try {
							obj.SetFromAddress(value);
						}
						catch(Asn1Codec.MailException e) {
							throw new IPWorksNntpException(e);
						}
				}
}
	[System.ComponentModel.Category("NNTP")]
			[System.ComponentModel.Description("The full headers of the article as retrieved from the server.")]
			[System.ComponentModel.DefaultValue("")]
			public string ArticleHeaders {
				get {
						try {
							return obj.GetPostHeaders();
						}
						catch(Asn1Codec.MailException e) {
							throw new IPWorksNntpException(e);
						}
				}
}
	[System.ComponentModel.Category("NNTP")]
			[System.ComponentModel.Description("The message identifier of the current article.")]
			[System.ComponentModel.DefaultValue("")]
			public string ArticleId {
				get {
						try {
							return obj.GetMessageId();
						}
						catch(Asn1Codec.MailException e) {
							throw new IPWorksNntpException(e);
						}
				}
}
	[System.ComponentModel.Category("NNTP")]
		[System.ComponentModel.Description("Collection of articles collected through GroupOverview or GroupSearch .")]
		public ArticleInfoList ArticleList {
			get {
					try {
						return new ArticleInfoList(obj.GetArticleInfos(), true);
					}
					catch(Asn1Codec.MailException e) {
						throw new IPWorksNntpException(e);
					}
			}
		}
	[System.ComponentModel.Category("NNTP")]
			[System.ComponentModel.Description("Articles to which the posted article follows up.")]
			[System.ComponentModel.DefaultValue("")]
			public string ArticleReferences {
				get {
						try {
							return obj.GetReferences();
						}
						catch(Asn1Codec.MailException e) {
							throw new IPWorksNntpException(e);
						}
				}
				set {

						try {
							obj.SetReferences(value);
						}
						catch(Asn1Codec.MailException e) {
							throw new IPWorksNntpException(e);
						}
				}
}
	[System.ComponentModel.Category("NNTP")]
			[System.ComponentModel.Description("The address to reply to (for posting articles).")]
			[System.ComponentModel.DefaultValue("")]
			public string ArticleReplyTo {
				get {
						try {
							return obj.GetReplyTo();
						}
						catch(Asn1Codec.MailException e) {
							throw new IPWorksNntpException(e);
						}
				}
				set {

						try {
							obj.SetReplyTo(value);
						}
						catch(Asn1Codec.MailException e) {
							throw new IPWorksNntpException(e);
						}
				}
}
	[System.ComponentModel.Category("NNTP")]
			[System.ComponentModel.Description("The article subject (for posted articles).")]
			[System.ComponentModel.DefaultValue("")]
			public string ArticleSubject {
				get {
						try {
							return obj.GetSubject();
						}
						catch(Asn1Codec.MailException e) {
							throw new IPWorksNntpException(e);
						}
				}
				set {

						try {
							obj.SetSubject(value);
						}
						catch(Asn1Codec.MailException e) {
							throw new IPWorksNntpException(e);
						}
				}
}
	[System.ComponentModel.Category("NNTP")]
			[System.ComponentModel.Description("The full text of the article (without the headers).")]
			[System.ComponentModel.DefaultValue("")]
			public string ArticleText {
				get {
						try {
							return obj.GetPostBody();
						}
						catch(Asn1Codec.MailException e) {
							throw new IPWorksNntpException(e);
						}
				}
				set {

						try {
							obj.SetPostBodyText(value);
						}
						catch(Asn1Codec.MailException e) {
							throw new IPWorksNntpException(e);
						}
				}
}
	[System.ComponentModel.Category("NNTP")]
			[System.ComponentModel.Description("A file name which the contents of will be appended to the ArticleText when posting articles.")]
			[System.ComponentModel.DefaultValue("")]
			public string AttachedFile {
				get {
						try {
							return obj.GetFileName();
						}
						catch(Asn1Codec.MailException e) {
							throw new IPWorksNntpException(e);
						}
				}
				set {

						try {
							obj.SetFileName(value);
						}
						catch(Asn1Codec.MailException e) {
							throw new IPWorksNntpException(e);
						}
				}
}
	[System.ComponentModel.Category("NNTP")]
			[System.ComponentModel.Description("The date (format YYMMDD HHMMSS) to check for creation of new groups. If the group was created after the date specified, it is considered new.")]
			[System.ComponentModel.DefaultValue("000101 000000")]
			public string CheckDate {
				get {
						try {
							return obj.GetNewGroupsDate();
						}
						catch(Asn1Codec.MailException e) {
							throw new IPWorksNntpException(e);
						}
				}
				set {

						try {
							obj.SetNewGroupsDate(value);
						}
						catch(Asn1Codec.MailException e) {
							throw new IPWorksNntpException(e);
						}
				}
}
	[System.ComponentModel.Category("NNTP")]
			[System.ComponentModel.Description("Used to send additional commands directly to the server.")]
			[System.ComponentModel.DefaultValue("")]
			public string Command {
				get {
						try {
							return "";
						}
						catch(Asn1Codec.MailException e) {
							throw new IPWorksNntpException(e);
						}
				}
				set {

						try {
							obj.SendRawCommand(value);
						}
						catch(Asn1Codec.MailException e) {
							throw new IPWorksNntpException(e);
						}
				}
}
	[System.ComponentModel.Category("NNTP")]
			[System.ComponentModel.Description("Shows whether the component is connected.")]
			[System.ComponentModel.DefaultValue(false)]
			public bool Connected {
				// Reads ask the client whether a connection is open. Writes pass the flag to
				// ConnectInternal, bypassing the license check that the Connect and Disconnect
				// methods run.
				get {
						try {
							return obj.IsConnected2();
						}
						catch(Asn1Codec.MailException e) {
							throw new IPWorksNntpException(e);
						}
				}
				set {

						try {
							obj.ConnectInternal(value);
						}
						catch(Asn1Codec.MailException e) {
							throw new IPWorksNntpException(e);
						}
				}
}
	[System.ComponentModel.Category("NNTP")]
			[System.ComponentModel.Description("The number or message identifier of the current article.")]
			[System.ComponentModel.DefaultValue("")]
			public string CurrentArticle {
				get {
						try {
							return obj.GetCurrentArticle();
						}
						catch(Asn1Codec.MailException e) {
							throw new IPWorksNntpException(e);
						}
				}
				set {

						try {
							obj.SetCurrentArticle(value);
						}
						catch(Asn1Codec.MailException e) {
							throw new IPWorksNntpException(e);
						}
				}
}
	[System.ComponentModel.Category("NNTP")]
			[System.ComponentModel.Description("The name of the current group.")]
			[System.ComponentModel.DefaultValue("")]
			public string CurrentGroup {
				get {
						try {
							return obj.GetCurrentGroup();
						}
						catch(Asn1Codec.MailException e) {
							throw new IPWorksNntpException(e);
						}
				}
				set {

						try {
							obj.SetCurrentGroup(value);
						}
						catch(Asn1Codec.MailException e) {
							throw new IPWorksNntpException(e);
						}
				}
}
	[System.ComponentModel.Category("NNTP")]
		[System.ComponentModel.Description("A set of properties related to firewall access.")]
			public Firewall Firewall {
				get {
						try {
							Asn1Codec.FirewallSettings val = obj.GetFirewall();
							return(val!=null) ? new Firewall(val) : null;
						}
						catch(Asn1Codec.MailException e) {
							throw new IPWorksNntpException(e);
						}
				}
				set {

					try {
						obj.SetFirewall(((value != null)?value.Unwrap():null));
					}
					catch(Asn1Codec.MailException e) {
						throw new IPWorksNntpException(e);
					}
				}
			}

		[System.ComponentModel.EditorBrowsableAttribute(EditorBrowsableState.Never)]
		private bool ShouldSerializeFirewall() {
			return (this.Firewall != null);
		}

	[System.ComponentModel.Category("NNTP")]
			[System.ComponentModel.Description("The number of the first article in CurrentGroup .")]
			[System.ComponentModel.DefaultValue(0L)]
			public long FirstArticle {
				get {
						try {
							return obj.GetFirstArticle();
						}
						catch(Asn1Codec.MailException e) {
							throw new IPWorksNntpException(e);
						}
				}
}
	[System.ComponentModel.Category("NNTP")]
		[System.ComponentModel.Description("Collection of newsgroups listed by ListGroups or ListNewGroups .")]
		public GroupInfoList GroupList {
			get {
					try {
						return new GroupInfoList(obj.GetGroupInfos(), true);
					}
					catch(Asn1Codec.MailException e) {
						throw new IPWorksNntpException(e);
					}
			}
		}
	[System.ComponentModel.Category("NNTP")]
			[System.ComponentModel.Description("The current status of the component.")]
			[System.ComponentModel.DefaultValue(true)]
			public bool Idle {
				get {
						try {
							return obj.IsIdle();
						}
						catch(Asn1Codec.MailException e) {
							throw new IPWorksNntpException(e);
						}
				}
}
	[System.ComponentModel.Category("NNTP")]
			[System.ComponentModel.Description("The number of the last article in CurrentGroup .")]
			[System.ComponentModel.DefaultValue(0L)]
			public long LastArticle {
				get {
						try {
							return obj.GetLastArticle();
						}
						catch(Asn1Codec.MailException e) {
							throw new IPWorksNntpException(e);
						}
				}
}
	[System.ComponentModel.Category("NNTP")]
			[System.ComponentModel.Description("The last reply from the server.")]
			[System.ComponentModel.DefaultValue("")]
			public string LastReply {
				get {
						try {
							return obj.GetResponse();
						}
						catch(Asn1Codec.MailException e) {
							throw new IPWorksNntpException(e);
						}
				}
}
	[System.ComponentModel.Category("NNTP")]
			[System.ComponentModel.Description("The path to a local file for downloading the article body.  If the file exists, it is overwritten (optional).")]
			[System.ComponentModel.DefaultValue("")]
			public string LocalFile {
				get {
						try {
							return obj.GetFilePath();
						}
						catch(Asn1Codec.MailException e) {
							throw new IPWorksNntpException(e);
						}
				}
				set {

						try {
							obj.SetFilePath(value);
						}
						catch(Asn1Codec.MailException e) {
							throw new IPWorksNntpException(e);
						}
				}
}
	[System.ComponentModel.Category("NNTP")]
			[System.ComponentModel.Description("The name of the local host or user-assigned IP interface through which connections are initiated or accepted.")]
			[System.ComponentModel.DefaultValue("")]
			public string LocalHost {
				get {
						try {
							return obj.GetLocalHost();
						}
						catch(Asn1Codec.MailException e) {
							throw new IPWorksNntpException(e);
						}
				}
				set {

						try {
							obj.SetLocalHost(value);
						}
						catch(Asn1Codec.MailException e) {
							throw new IPWorksNntpException(e);
						}
				}
}
	[System.ComponentModel.Category("NNTP")]
			[System.ComponentModel.Description("The maximum number of message lines aside from headers to retrieve.")]
			[System.ComponentModel.DefaultValue(0L)]
			public long MaxLines {
				get {
						try {
							return obj.GetBodyLineLimit();
						}
						catch(Asn1Codec.MailException e) {
							throw new IPWorksNntpException(e);
						}
				}
				set {

						try {
							obj.SetBodyLineLimit(value);
						}
						catch(Asn1Codec.MailException e) {
							throw new IPWorksNntpException(e);
						}
				}
}
	[System.ComponentModel.Category("NNTP")]
			[System.ComponentModel.Description("A comma separated list of newsgroups in which to post the article.")]
			[System.ComponentModel.DefaultValue("")]
			public string Newsgroups {
				get {
						try {
							return obj.GetNewsgroups();
						}
						catch(Asn1Codec.MailException e) {
							throw new IPWorksNntpException(e);
						}
				}
				set {

						try {
							obj.SetNewsgroups(value);
						}
						catch(Asn1Codec.MailException e) {
							throw new IPWorksNntpException(e);
						}
				}
}
	[System.ComponentModel.Category("NNTP")]
			[System.ComponentModel.Description("The server port for secure NNTP (default 119).")]
			[System.ComponentModel.DefaultValue(119)]
			public int NewsPort {
				get {
						try {
							return obj.GetServerPort();
						}
						catch(Asn1Codec.MailException e) {
							throw new IPWorksNntpException(e);
						}
				}
				set {

						try {
							obj.SetTimeout4(value);
						}
						catch(Asn1Codec.MailException e) {
							throw new IPWorksNntpException(e);
						}
				}
}
	[System.ComponentModel.Category("NNTP")]
			[System.ComponentModel.Description("The name or address of a news server.")]
			[System.ComponentModel.DefaultValue("")]
			public string NewsServer {
				get {
						try {
							return obj.GetServerBanner();
						}
						catch(Asn1Codec.MailException e) {
							throw new IPWorksNntpException(e);
						}
				}
				set {

						try {
							obj.SetServerHost(value);
						}
						catch(Asn1Codec.MailException e) {
							throw new IPWorksNntpException(e);
						}
				}
}
	[System.ComponentModel.Category("NNTP")]
			[System.ComponentModel.Description("The organization of the author (for posting articles).")]
			[System.ComponentModel.DefaultValue("")]
			public string Organization {
				get {
						try {
							return obj.GetOrganization();
						}
						catch(Asn1Codec.MailException e) {
							throw new IPWorksNntpException(e);
						}
				}
				set {

						try {
							obj.SetOrganization(value);
						}
						catch(Asn1Codec.MailException e) {
							throw new IPWorksNntpException(e);
						}
				}
}
	[System.ComponentModel.Category("NNTP")]
			[System.ComponentModel.Description("An RFC850 compliant string consisting of extra headers (for posting articles).")]
			[System.ComponentModel.DefaultValue("")]
			public string OtherHeaders {
				get {
						try {
							return obj.GetExtraHeaders();
						}
						catch(Asn1Codec.MailException e) {
							throw new IPWorksNntpException(e);
						}
				}
				set {

						try {
							obj.SetExtraHeaders(value);
						}
						catch(Asn1Codec.MailException e) {
							throw new IPWorksNntpException(e);
						}
				}
}
	[System.ComponentModel.Category("NNTP")]
			[System.ComponentModel.Description("A range for the GroupOverview method (first-last).")]
			[System.ComponentModel.DefaultValue("-")]
			public string OverviewRange {
				get {
						try {
							return obj.GetOverviewRange();
						}
						catch(Asn1Codec.MailException e) {
							throw new IPWorksNntpException(e);
						}
				}
				set {

						try {
							obj.SetOverviewRange(value);
						}
						catch(Asn1Codec.MailException e) {
							throw new IPWorksNntpException(e);
						}
				}
}
	[System.ComponentModel.Category("NNTP")]
		[System.ComponentModel.Description("A collection of headers returned from the last article retrieval.")]
		public HeaderList ParsedHeaders {
			get {
					try {
						return new HeaderList(obj.GetHeaders(), true);
					}
					catch(Asn1Codec.MailException e) {
						throw new IPWorksNntpException(e);
					}
			}
		}
	[System.ComponentModel.Category("NNTP")]
			[System.ComponentModel.Description("A logon password for the NewsServer .")]
			[System.ComponentModel.DefaultValue("")]
			public string Password {
				get {
						try {
							return obj.GetPassword();
						}
						catch(Asn1Codec.MailException e) {
							throw new IPWorksNntpException(e);
						}
				}
				set {

						try {
							obj.SetPassword(value);
						}
						catch(Asn1Codec.MailException e) {
							throw new IPWorksNntpException(e);
						}
				}
}
	[System.ComponentModel.Category("NNTP")]
			[System.ComponentModel.Description("A header for the GroupSearch method.")]
			[System.ComponentModel.DefaultValue("")]
			public string SearchHeader {
				get {
						try {
							return obj.GetXPatHeader();
						}
						catch(Asn1Codec.MailException e) {
							throw new IPWorksNntpException(e);
						}
				}
				set {

						try {
							obj.SetXPatHeader(value);
						}
						catch(Asn1Codec.MailException e) {
							throw new IPWorksNntpException(e);
						}
				}
}
	[System.ComponentModel.Category("NNTP")]
			[System.ComponentModel.Description("A search pattern for the GroupSearch method.")]
			[System.ComponentModel.DefaultValue("")]
			public string SearchPattern {
				get {
						try {
							return obj.GetXPatPattern();
						}
						catch(Asn1Codec.MailException e) {
							throw new IPWorksNntpException(e);
						}
				}
				set {

						try {
							obj.SetXPatPattern(value);
						}
						catch(Asn1Codec.MailException e) {
							throw new IPWorksNntpException(e);
						}
				}
}
	[System.ComponentModel.Category("NNTP")]
			[System.ComponentModel.Description("A range for the GroupSearch method (first-last).")]
			[System.ComponentModel.DefaultValue("-")]
			public string SearchRange {
				get {
						try {
							return obj.GetXPatRange();
						}
						catch(Asn1Codec.MailException e) {
							throw new IPWorksNntpException(e);
						}
				}
				set {

						try {
							obj.SetXPatRange(value);
						}
						catch(Asn1Codec.MailException e) {
							throw new IPWorksNntpException(e);
						}
				}
}
	[System.ComponentModel.Category("NNTP")]
		[System.ComponentModel.Description("Instructs the component to unconditionally accept the server certificate that matches the supplied certificate.")]
			public Certificate SSLAcceptServerCert {
				get {
						try {
							Asn1Codec.Certificate2 val = obj.GetSslCertificate();
							return(val!=null) ? new Certificate(val) : null;
						}
						catch(Asn1Codec.MailException e) {
							throw new IPWorksNntpException(e);
						}
				}
				set {

					try {
						obj.SetSslCertificate(((value != null)?value.Unwrap():null));
					}
					catch(Asn1Codec.MailException e) {
						throw new IPWorksNntpException(e);
					}
				}
			}

		[System.ComponentModel.EditorBrowsableAttribute(EditorBrowsableState.Never)]
		private bool ShouldSerializeSSLAcceptServerCert() {
			return (SSLAcceptServerCert != null);
		}

	[System.ComponentModel.Category("NNTP")]
		[System.ComponentModel.Description("The certificate to be used during SSL negotiation.")]
			public Certificate SSLCert {
				get {
						try {
							Asn1Codec.Certificate2 val = obj.GetState();
							return(val!=null) ? new Certificate(val) : null;
						}
						catch(Asn1Codec.MailException e) {
							throw new IPWorksNntpException(e);
						}
				}
				set {

					try {
						obj.SetState(((value != null)?value.Unwrap():null));
					}
					catch(Asn1Codec.MailException e) {
						throw new IPWorksNntpException(e);
					}
				}
			}

		[System.ComponentModel.EditorBrowsableAttribute(EditorBrowsableState.Never)]
		private bool ShouldSerializeSSLCert() {
			return (SSLCert != null);
		}

	[System.ComponentModel.Category("NNTP")]
			[System.ComponentModel.Description("Whether TLS/SSL is enabled.")]
			[System.ComponentModel.DefaultValue(false)]
			public bool SSLEnabled {
				get {
						try {
							return obj.IsSslEnabled();
						}
						catch(Asn1Codec.MailException e) {
							throw new IPWorksNntpException(e);
						}
				}
				set {

						try {
							obj.SetSslEnabled(value);
						}
						catch(Asn1Codec.MailException e) {
							throw new IPWorksNntpException(e);
						}
				}
}
	[System.ComponentModel.Category("NNTP")]
		[System.ComponentModel.Description("The server certificate for the last established connection.")]
			public Certificate SSLServerCert {
				get {
						try {
							Asn1Codec.Certificate2 val = obj.GetServerCertificate();
							return(val!=null) ? new Certificate(val) : null;
						}
						catch(Asn1Codec.MailException e) {
							throw new IPWorksNntpException(e);
						}
				}
			}

		[System.ComponentModel.EditorBrowsableAttribute(EditorBrowsableState.Never)]
		private bool ShouldSerializeSSLServerCert() {
			return false;
		}

	[System.ComponentModel.Category("NNTP")]
			[System.ComponentModel.Description("Determines how the component starts the SSL negotiation.")]
			[System.ComponentModel.DefaultValue(NntpSSLStartModes.sslNone)]
			public NntpSSLStartModes SSLStartMode {
				get {
						try {
							return (NntpSSLStartModes) obj.GetSslMode();
						}
						catch(Asn1Codec.MailException e) {
							throw new IPWorksNntpException(e);
						}
				}
				set {

						try {
							obj.SetSslMode((int) value);
						}
						catch(Asn1Codec.MailException e) {
							throw new IPWorksNntpException(e);
						}
				}
}
	[System.ComponentModel.Category("NNTP")]
			[System.ComponentModel.Description("A timeout for the component.")]
			[System.ComponentModel.DefaultValue(60)]
			public int Timeout {
				get {
						try {
							return obj.GetTimeoutCount();
						}
						catch(Asn1Codec.MailException e) {
							throw new IPWorksNntpException(e);
						}
				}
				set {

						try {
							obj.SetTimeoutCount(value);
						}
						catch(Asn1Codec.MailException e) {
							throw new IPWorksNntpException(e);
						}
				}
}
	[System.ComponentModel.Category("NNTP")]
			[System.ComponentModel.Description("A user identifier to login as in the NewsServer .")]
			[System.ComponentModel.DefaultValue("")]
			public string User {
				get {
						try {
							return obj.GetUserName6();
						}
						catch(Asn1Codec.MailException e) {
							throw new IPWorksNntpException(e);
						}
				}
				set {

						try {
							obj.SetUserName5(value);
						}
						catch(Asn1Codec.MailException e) {
							throw new IPWorksNntpException(e);
						}
				}
}
		
		/// <summary>
		/// The order of checks matters. NodeID, BuildInfo, MajorVersion and LicenseInfo are
		/// answered here without the license check or the client. Any other string first triggers
		/// the deferred license check and is then passed to the client.
		/// </summary>
		public string Config (string configurationString) {
			if (configurationString == "NodeID") {
				return Asn1Codec.NodeIdentity.GetNodeId();
			}
			if (configurationString == "BuildInfo") {
				return "20.0.8131";
			}
			if (configurationString == "MajorVersion") {
				return "20";
			}
		// LicenseInfo is answered before the deferred check, using rtk as it stands, which may
		// still be null.
		if (configurationString == "LicenseInfo") return Asn1Codec.LicenseManager.GetLicenseInfo(25, typeof(nsoftware.IPWorks.Nntp), rtk, "");
		// This is the lazy license check shared by every public method. It runs once when the
		// constructor got no key; after it, rtk_pass is true and the check is skipped.
		if (!rtk_pass) {DoLicenseCheck(); rtk_pass = true;}
			try {
				// Keys not handled above are interpreted entirely by the client. A MailException
				// is rethrown as IPWorksNntpException.
				return obj.Config(configurationString);
			}
			catch(Asn1Codec.MailException e) {
				throw new IPWorksNntpException(e);
			}
		}
		/// <summary>
		/// This blocks the caller until the client's Connect returns. It does not look at
		/// asyncMethodName, so it can overlap a pending Async call.
		/// </summary>
		public void Connect()
				{
			if (!rtk_pass) {DoLicenseCheck(); rtk_pass = true;}
			try {
				obj.Connect();
			}
			catch(Asn1Codec.MailException e) {
				throw new IPWorksNntpException(e);
			}
		}
		/// <summary>
		/// This runs Connect on the thread pool. Like every Async method here, it checks the
		/// license, refuses to start while another Async call is pending, and reports the outcome
		/// through its Completed event rather than through the Task.
		/// </summary>
		public System.Threading.Tasks.Task ConnectAsync()
		{
			if (!rtk_pass) {DoLicenseCheck(); rtk_pass = true;}
			// Any non-empty name means an earlier Async task has not reached its finally block.
			// The check covers all Async methods, so a pending FetchArticleAsync also blocks
			// ConnectAsync.
			if (asyncMethodName.Length > 0) throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			asyncMethodName = "ConnectAsync";
			// The name is recorded before the task starts, so a second Async call made immediately
			// after this one returns is already refused.
			return System.Threading.Tasks.Task.Run(() => {
				Asn1Codec.MailException ex = null;
				try {
					obj.Connect();
					return;
				}
				catch(Asn1Codec.MailException exCore) {
					// The MailException is kept for the Completed event and not rethrown, so the
					// returned Task completes normally even on failure. Exceptions of other types
					// are not caught; they fault the Task, but the finally block still runs.
					ex = exCore;
					return;
				} finally {
					// The name is cleared before the Completed event is raised, so a Completed
					// handler can start another Async call.
					asyncMethodName = "";
					// On success the arguments keep their defaults, because error code and
					// description are filled only when a MailException was caught.
					if (ConnectCompleted != null) {
						NntpAsyncCompletedEventArgs e = new NntpAsyncCompletedEventArgs();
						if (ex != null) {
							e._ErrorCode = ex.ErrorCode();
							e._Description = ex.GetDescription();
						}
						ConnectCompleted(this, e);
					}
				}
			});
		}
		/// <summary>
		/// This blocks until the client's Disconnect returns, and rethrows MailException as
		/// IPWorksNntpException.
		/// </summary>
		public void Disconnect()
				{
			if (!rtk_pass) {DoLicenseCheck(); rtk_pass = true;}
			try {
				obj.Disconnect();
			}
			catch(Asn1Codec.MailException e) {
				throw new IPWorksNntpException(e);
			}
		}
		/// <summary>
		/// This is the thread-pool form of Disconnect. It follows the same guard, capture and
		/// Completed-event sequence as ConnectAsync.
		/// </summary>
		public System.Threading.Tasks.Task DisconnectAsync()
		{
			if (!rtk_pass) {DoLicenseCheck(); rtk_pass = true;}
			if (asyncMethodName.Length > 0) throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			asyncMethodName = "DisconnectAsync";
			return System.Threading.Tasks.Task.Run(() => {
				Asn1Codec.MailException ex = null;
				try {
					obj.Disconnect();
					return;
				}
				catch(Asn1Codec.MailException exCore) {
					ex = exCore;
					return;
				} finally {
					asyncMethodName = "";
					if (DisconnectCompleted != null) {
						NntpAsyncCompletedEventArgs e = new NntpAsyncCompletedEventArgs();
						if (ex != null) {
							e._ErrorCode = ex.ErrorCode();
							e._Description = ex.GetDescription();
						}
						DisconnectCompleted(this, e);
					}
				}
			});
		}
		/// <summary>
		/// This forwards to the client's WaitBriefly after the license check. It has no Async form
		/// and does not touch asyncMethodName.
		/// </summary>
		public void DoEvents()
				{
			if (!rtk_pass) {DoLicenseCheck(); rtk_pass = true;}
			try {
				obj.WaitBriefly();
			}
			catch(Asn1Codec.MailException e) {
				throw new IPWorksNntpException(e);
			}
		}
		/// <summary>
		/// This asks the client for the whole article through RequestArticle. The article's headers
		/// and text come back through the Header and Transfer events and the article properties.
		/// </summary>
		public void FetchArticle()
				{
			if (!rtk_pass) {DoLicenseCheck(); rtk_pass = true;}
			try {
				obj.RequestArticle();
			}
			catch(Asn1Codec.MailException e) {
				throw new IPWorksNntpException(e);
			}
		}
		/// <summary>
		/// This is the thread-pool form of FetchArticle, reporting through FetchArticleCompleted
		/// with the same guard and capture as ConnectAsync.
		/// </summary>
		public System.Threading.Tasks.Task FetchArticleAsync()
		{
			if (!rtk_pass) {DoLicenseCheck(); rtk_pass = true;}
			if (asyncMethodName.Length > 0) throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			asyncMethodName = "FetchArticleAsync";
			return System.Threading.Tasks.Task.Run(() => {
				Asn1Codec.MailException ex = null;
				try {
					obj.RequestArticle();
					return;
				}
				catch(Asn1Codec.MailException exCore) {
					ex = exCore;
					return;
				} finally {
					asyncMethodName = "";
					if (FetchArticleCompleted != null) {
						NntpAsyncCompletedEventArgs e = new NntpAsyncCompletedEventArgs();
						if (ex != null) {
							e._ErrorCode = ex.ErrorCode();
							e._Description = ex.GetDescription();
						}
						FetchArticleCompleted(this, e);
					}
				}
			});
		}
		/// <summary>
		/// This asks the client for the body only, through RequestBody.
		/// </summary>
		public void FetchArticleBody()
				{
			if (!rtk_pass) {DoLicenseCheck(); rtk_pass = true;}
			try {
				obj.RequestBody();
			}
			catch(Asn1Codec.MailException e) {
				throw new IPWorksNntpException(e);
			}
		}
		/// <summary>
		/// This is the thread-pool form of FetchArticleBody, reporting through
		/// FetchArticleBodyCompleted.
		/// </summary>
		public System.Threading.Tasks.Task FetchArticleBodyAsync()
		{
			if (!rtk_pass) {DoLicenseCheck(); rtk_pass = true;}
			if (asyncMethodName.Length > 0) throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			asyncMethodName = "FetchArticleBodyAsync";
			return System.Threading.Tasks.Task.Run(() => {
				Asn1Codec.MailException ex = null;
				try {
					obj.RequestBody();
					return;
				}
				catch(Asn1Codec.MailException exCore) {
					ex = exCore;
					return;
				} finally {
					asyncMethodName = "";
					if (FetchArticleBodyCompleted != null) {
						NntpAsyncCompletedEventArgs e = new NntpAsyncCompletedEventArgs();
						if (ex != null) {
							e._ErrorCode = ex.ErrorCode();
							e._Description = ex.GetDescription();
						}
						FetchArticleBodyCompleted(this, e);
					}
				}
			});
		}
		/// <summary>
		/// This asks the client for the headers only, through RequestHead.
		/// </summary>
		public void FetchArticleHeaders()
				{
			if (!rtk_pass) {DoLicenseCheck(); rtk_pass = true;}
			try {
				obj.RequestHead();
			}
			catch(Asn1Codec.MailException e) {
				throw new IPWorksNntpException(e);
			}
		}
		/// <summary>
		/// This is the thread-pool form of FetchArticleHeaders, reporting through
		/// FetchArticleHeadersCompleted.
		/// </summary>
		public System.Threading.Tasks.Task FetchArticleHeadersAsync()
		{
			if (!rtk_pass) {DoLicenseCheck(); rtk_pass = true;}
			if (asyncMethodName.Length > 0) throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			asyncMethodName = "FetchArticleHeadersAsync";
			return System.Threading.Tasks.Task.Run(() => {
				Asn1Codec.MailException ex = null;
				try {
					obj.RequestHead();
					return;
				}
				catch(Asn1Codec.MailException exCore) {
					ex = exCore;
					return;
				} finally {
					asyncMethodName = "";
					if (FetchArticleHeadersCompleted != null) {
						NntpAsyncCompletedEventArgs e = new NntpAsyncCompletedEventArgs();
						if (ex != null) {
							e._ErrorCode = ex.ErrorCode();
							e._Description = ex.GetDescription();
						}
						FetchArticleHeadersCompleted(this, e);
					}
				}
			});
		}
		/// <summary>
		/// This sends the overview request through RequestOverview. Results arrive as GroupOverview
		/// events and in ArticleList.
		/// </summary>
		public void GroupOverview()
				{
			if (!rtk_pass) {DoLicenseCheck(); rtk_pass = true;}
			try {
				obj.RequestOverview();
			}
			catch(Asn1Codec.MailException e) {
				throw new IPWorksNntpException(e);
			}
		}
		/// <summary>
		/// This is the thread-pool form of GroupOverview, reporting through GroupOverviewCompleted.
		/// </summary>
		public System.Threading.Tasks.Task GroupOverviewAsync()
		{
			if (!rtk_pass) {DoLicenseCheck(); rtk_pass = true;}
			if (asyncMethodName.Length > 0) throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			asyncMethodName = "GroupOverviewAsync";
			return System.Threading.Tasks.Task.Run(() => {
				Asn1Codec.MailException ex = null;
				try {
					obj.RequestOverview();
					return;
				}
				catch(Asn1Codec.MailException exCore) {
					ex = exCore;
					return;
				} finally {
					asyncMethodName = "";
					if (GroupOverviewCompleted != null) {
						NntpAsyncCompletedEventArgs e = new NntpAsyncCompletedEventArgs();
						if (ex != null) {
							e._ErrorCode = ex.ErrorCode();
							e._Description = ex.GetDescription();
						}
						GroupOverviewCompleted(this, e);
					}
				}
			});
		}
		/// <summary>
		/// This sends the search built from SearchHeader, SearchPattern and SearchRange through
		/// RequestXPat. Matches arrive as GroupSearch events.
		/// </summary>
		public void GroupSearch()
				{
			if (!rtk_pass) {DoLicenseCheck(); rtk_pass = true;}
			try {
				obj.RequestXPat();
			}
			catch(Asn1Codec.MailException e) {
				throw new IPWorksNntpException(e);
			}
		}
		/// <summary>
		/// This is the thread-pool form of GroupSearch, reporting through GroupSearchCompleted.
		/// </summary>
		public System.Threading.Tasks.Task GroupSearchAsync()
		{
			if (!rtk_pass) {DoLicenseCheck(); rtk_pass = true;}
			if (asyncMethodName.Length > 0) throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			asyncMethodName = "GroupSearchAsync";
			return System.Threading.Tasks.Task.Run(() => {
				Asn1Codec.MailException ex = null;
				try {
					obj.RequestXPat();
					return;
				}
				catch(Asn1Codec.MailException exCore) {
					ex = exCore;
					return;
				} finally {
					asyncMethodName = "";
					if (GroupSearchCompleted != null) {
						NntpAsyncCompletedEventArgs e = new NntpAsyncCompletedEventArgs();
						if (ex != null) {
							e._ErrorCode = ex.ErrorCode();
							e._Description = ex.GetDescription();
						}
						GroupSearchCompleted(this, e);
					}
				}
			});
		}
		/// <summary>
		/// This is synchronous and ignores asyncMethodName, so it can be called while an Async task
		/// runs. It does not clear the pending name; that happens only when the task's own finally
		/// block runs.
		/// </summary>
		public void Interrupt()
				{
			if (!rtk_pass) {DoLicenseCheck(); rtk_pass = true;}
			try {
				obj.Interrupt();
			}
			catch(Asn1Codec.MailException e) {
				throw new IPWorksNntpException(e);
			}
		}
		/// <summary>
		/// This requests the group listing through RequestList. Each group arrives as a GroupList
		/// event and is collected in GroupList.
		/// </summary>
		public void ListGroups()
				{
			if (!rtk_pass) {DoLicenseCheck(); rtk_pass = true;}
			try {
				obj.RequestList();
			}
			catch(Asn1Codec.MailException e) {
				throw new IPWorksNntpException(e);
			}
		}
		/// <summary>
		/// This is the thread-pool form of ListGroups, reporting through ListGroupsCompleted.
		/// </summary>
		public System.Threading.Tasks.Task ListGroupsAsync()
		{
			if (!rtk_pass) {DoLicenseCheck(); rtk_pass = true;}
			if (asyncMethodName.Length > 0) throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			asyncMethodName = "ListGroupsAsync";
			return System.Threading.Tasks.Task.Run(() => {
				Asn1Codec.MailException ex = null;
				try {
					obj.RequestList();
					return;
				}
				catch(Asn1Codec.MailException exCore) {
					ex = exCore;
					return;
				} finally {
					asyncMethodName = "";
					if (ListGroupsCompleted != null) {
						NntpAsyncCompletedEventArgs e = new NntpAsyncCompletedEventArgs();
						if (ex != null) {
							e._ErrorCode = ex.ErrorCode();
							e._Description = ex.GetDescription();
						}
						ListGroupsCompleted(this, e);
					}
				}
			});
		}
		/// <summary>
		/// This requests groups created after CheckDate through RequestNewGroups. Results arrive
		/// through the same GroupList event and collection.
		/// </summary>
		public void ListNewGroups()
				{
			if (!rtk_pass) {DoLicenseCheck(); rtk_pass = true;}
			try {
				obj.RequestNewGroups();
			}
			catch(Asn1Codec.MailException e) {
				throw new IPWorksNntpException(e);
			}
		}
		/// <summary>
		/// This is the thread-pool form of ListNewGroups, reporting through ListNewGroupsCompleted.
		/// </summary>
		public System.Threading.Tasks.Task ListNewGroupsAsync()
		{
			if (!rtk_pass) {DoLicenseCheck(); rtk_pass = true;}
			if (asyncMethodName.Length > 0) throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			asyncMethodName = "ListNewGroupsAsync";
			return System.Threading.Tasks.Task.Run(() => {
				Asn1Codec.MailException ex = null;
				try {
					obj.RequestNewGroups();
					return;
				}
				catch(Asn1Codec.MailException exCore) {
					ex = exCore;
					return;
				} finally {
					asyncMethodName = "";
					if (ListNewGroupsCompleted != null) {
						NntpAsyncCompletedEventArgs e = new NntpAsyncCompletedEventArgs();
						if (ex != null) {
							e._ErrorCode = ex.ErrorCode();
							e._Description = ex.GetDescription();
						}
						ListNewGroupsCompleted(this, e);
					}
				}
			});
		}
		/// <summary>
		/// The conversion is delegated entirely to the client's DecodeHeaderText, and its string is
		/// returned as is.
		/// </summary>
		public string LocalizeDate(string dateTime)
				{
			if (!rtk_pass) {DoLicenseCheck(); rtk_pass = true;}
			try {
				return obj.DecodeHeaderText(dateTime);
			}
			catch(Asn1Codec.MailException e) {
				throw new IPWorksNntpException(e);
			}
		}
		/// <summary>
		/// dateTime is captured by the lambda and used when the task runs. The Task's result is the
		/// converted string, or null when a MailException was caught, and the error details go only
		/// to LocalizeDateCompleted.
		/// </summary>
		public System.Threading.Tasks.Task<string> LocalizeDateAsync(string dateTime)
		{
			if (!rtk_pass) {DoLicenseCheck(); rtk_pass = true;}
			if (asyncMethodName.Length > 0) throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			asyncMethodName = "LocalizeDateAsync";
			return System.Threading.Tasks.Task.Run<string>(() => {
				Asn1Codec.MailException ex = null;
				// The result starts as null, so a failed conversion yields null rather than an
				// exception.
				string result = null;
				try {
					result = obj.DecodeHeaderText(dateTime);
				}
				catch(Asn1Codec.MailException exCore) {
					ex = exCore;
				} finally {
					asyncMethodName = "";
					if (LocalizeDateCompleted != null) {
						NntpAsyncCompletedEventArgs e = new NntpAsyncCompletedEventArgs();
						if (ex != null) {
							e._ErrorCode = ex.ErrorCode();
							e._Description = ex.GetDescription();
						}
						LocalizeDateCompleted(this, e);
					}
				}
				// The return comes after the finally block, so LocalizeDateCompleted has already
				// been raised when the Task's result becomes available.
				return result;
			});
		}
		/// <summary>
		/// This posts through the client's Post, which works from the article properties set
		/// earlier, such as ArticleSubject, Newsgroups and ArticleText.
		/// </summary>
		public void PostArticle()
				{
			if (!rtk_pass) {DoLicenseCheck(); rtk_pass = true;}
			try {
				obj.Post();
			}
			catch(Asn1Codec.MailException e) {
				throw new IPWorksNntpException(e);
			}
		}
		/// <summary>
		/// This is the thread-pool form of PostArticle, reporting through PostArticleCompleted.
		/// </summary>
		public System.Threading.Tasks.Task PostArticleAsync()
		{
			if (!rtk_pass) {DoLicenseCheck(); rtk_pass = true;}
			if (asyncMethodName.Length > 0) throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			asyncMethodName = "PostArticleAsync";
			return System.Threading.Tasks.Task.Run(() => {
				Asn1Codec.MailException ex = null;
				try {
					obj.Post();
					return;
				}
				catch(Asn1Codec.MailException exCore) {
					ex = exCore;
					return;
				} finally {
					asyncMethodName = "";
					if (PostArticleCompleted != null) {
						NntpAsyncCompletedEventArgs e = new NntpAsyncCompletedEventArgs();
						if (ex != null) {
							e._ErrorCode = ex.ErrorCode();
							e._Description = ex.GetDescription();
						}
						PostArticleCompleted(this, e);
					}
				}
			});
		}
		/// <summary>
		/// This forwards to the client's Reset after the license check. It does not touch
		/// asyncMethodName, so a pending Async name survives it.
		/// </summary>
		public void Reset()
				{
			if (!rtk_pass) {DoLicenseCheck(); rtk_pass = true;}
			try {
				obj.Reset();
			}
			catch(Asn1Codec.MailException e) {
				throw new IPWorksNntpException(e);
			}
		}
		/// <summary>
		/// This forwards to the client's ResetState9, which is separate from the full Reset above.
		/// </summary>
		public void ResetHeaders()
				{
			if (!rtk_pass) {DoLicenseCheck(); rtk_pass = true;}
			try {
				obj.ResetState9();
			}
			catch(Asn1Codec.MailException e) {
				throw new IPWorksNntpException(e);
			}
		}
		/// <summary>
		/// The caller's stream is adapted through StreamAdapter.FromStream and handed to the client
		/// as its transfer source.
		/// </summary>
		public void SetArticleStream(System.IO.Stream articleStream)
				{
			if (!rtk_pass) {DoLicenseCheck(); rtk_pass = true;}
			try {
				obj.SetTransferSource(Support.StreamAdapter.FromStream(articleStream));
			}
			catch(Asn1Codec.MailException e) {
				throw new IPWorksNntpException(e);
			}
		}
		/// <summary>
		/// Here the stream is adapted inside the task, not before it. The caller's stream must stay
		/// usable until the task runs, and the outcome goes to SetArticleStreamCompleted.
		/// </summary>
		public System.Threading.Tasks.Task SetArticleStreamAsync(System.IO.Stream articleStream)
		{
			if (!rtk_pass) {DoLicenseCheck(); rtk_pass = true;}
			if (asyncMethodName.Length > 0) throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			asyncMethodName = "SetArticleStreamAsync";
			return System.Threading.Tasks.Task.Run(() => {
				Asn1Codec.MailException ex = null;
				try {
					obj.SetTransferSource(Support.StreamAdapter.FromStream(articleStream));
					return;
				}
				catch(Asn1Codec.MailException exCore) {
					ex = exCore;
					return;
				} finally {
					asyncMethodName = "";
					if (SetArticleStreamCompleted != null) {
						NntpAsyncCompletedEventArgs e = new NntpAsyncCompletedEventArgs();
						if (ex != null) {
							e._ErrorCode = ex.ErrorCode();
							e._Description = ex.GetDescription();
						}
						SetArticleStreamCompleted(this, e);
					}
				}
			});
		}
		/// <summary>
		/// Every Completed delegate shares NntpAsyncCompletedEventArgs, while each progress event
		/// delegate has its own argument type filled by the matching Fire method.
		/// </summary>
		public delegate void OnConnectCompletedHandler(object sender, NntpAsyncCompletedEventArgs e);
		public delegate void OnConnectionStatusHandler(object sender, NntpConnectionStatusEventArgs e);
		public delegate void OnDisconnectCompletedHandler(object sender, NntpAsyncCompletedEventArgs e);
		public delegate void OnEndTransferHandler(object sender, NntpEndTransferEventArgs e);
		public delegate void OnErrorHandler(object sender, NntpErrorEventArgs e);
		public delegate void OnFetchArticleBodyCompletedHandler(object sender, NntpAsyncCompletedEventArgs e);
		public delegate void OnFetchArticleCompletedHandler(object sender, NntpAsyncCompletedEventArgs e);
		public delegate void OnFetchArticleHeadersCompletedHandler(object sender, NntpAsyncCompletedEventArgs e);
		public delegate void OnGroupListHandler(object sender, NntpGroupListEventArgs e);
		public delegate void OnGroupOverviewCompletedHandler(object sender, NntpAsyncCompletedEventArgs e);
		public delegate void OnGroupOverviewHandler(object sender, NntpGroupOverviewEventArgs e);
		public delegate void OnGroupSearchCompletedHandler(object sender, NntpAsyncCompletedEventArgs e);
		public delegate void OnGroupSearchHandler(object sender, NntpGroupSearchEventArgs e);
		public delegate void OnHeaderHandler(object sender, NntpHeaderEventArgs e);
		public delegate void OnListGroupsCompletedHandler(object sender, NntpAsyncCompletedEventArgs e);
		public delegate void OnListNewGroupsCompletedHandler(object sender, NntpAsyncCompletedEventArgs e);
		public delegate void OnLocalizeDateCompletedHandler(object sender, NntpAsyncCompletedEventArgs e);
		public delegate void OnPITrailHandler(object sender, NntpPITrailEventArgs e);
		public delegate void OnPostArticleCompletedHandler(object sender, NntpAsyncCompletedEventArgs e);
		public delegate void OnSSLServerAuthenticationHandler(object sender, NntpSSLServerAuthenticationEventArgs e);
		public delegate void OnSSLStatusHandler(object sender, NntpSSLStatusEventArgs e);
		public delegate void OnSetArticleStreamCompletedHandler(object sender, NntpAsyncCompletedEventArgs e);
		public delegate void OnStartTransferHandler(object sender, NntpStartTransferEventArgs e);
		public delegate void OnTransferHandler(object sender, NntpTransferEventArgs e);
	}
}
