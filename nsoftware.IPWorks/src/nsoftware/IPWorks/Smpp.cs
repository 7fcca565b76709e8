/*
 * Wraps one Asn1Codec.SmppSession in a designer-visible component that exposes SMPP client
 * settings, events and operations. The constructor creates the session with a private lock object
 * and pushes a default into each backing setting. Every property then forwards to a session getter
 * or setter and rethrows Asn1Codec.MailException as IPWorksSmppException. The session reports
 * activity through the public Fire* methods, which copy values into event-args objects, run user
 * handlers and write any values a handler changed back into one-element arrays. Operations run a
 * license check on first use, then either call the session directly or, in the Async variants, run
 * it on a thread-pool task that reports through a matching Completed event.
 */
using System;
using System.Collections;
using System.ComponentModel;

namespace nsoftware.IPWorks {
/// <summary>
/// This instance is passed to the session's constructor, which ties it to the two Asn1Codec event
/// interfaces it implements. The editor-hidden Fire* methods below are what turn session activity
/// into the public On* events.
/// </summary>
public class Smpp : System.ComponentModel.Component, Asn1Codec.ISmsEvents, Asn1Codec.ISslEvents {

	/// <summary>
	/// The one session that every property and operation forwards to. MyDispose disposes it, and
	/// each Async method copies it into a local before starting its task.
	/// </summary>
	private Asn1Codec.SmppSession obj;

  /// <summary>
  /// Lock object created in the constructor and handed to the session. The SyncRoot property reads
  /// and replaces the session's sync root, not this field.
  /// </summary>
  private object syncObj;

  /// <summary>
  /// Runtime license key. It is set by the string constructor or the RuntimeLicense setter, fetched
  /// lazily by the RuntimeLicense getter, and passed to CheckLicense and GetLicenseInfo.
  /// </summary>
  private string rtk;
  /// <summary>
  /// Set to true once DoLicenseCheck returns. Every operation tests it first, so the check runs
  /// once per instance and is skipped after that.
  /// </summary>
  private bool rtk_pass;
  /// <summary>
  /// Holds the context given to Smpp(object). Instances built through the other constructors leave
  /// it null.
  /// </summary>
  private object uiContext;

  /// <summary>
  /// Chains to the string constructor with an empty key, so no license check runs here. The first
  /// operation called triggers it instead.
  /// </summary>
  public Smpp() : this ("") {}
  /// <summary>
  /// The string constructor runs first with an empty key, and the context is stored only after the
  /// session has been set up.
  /// </summary>
  public Smpp(object context) : this ("") { uiContext = context; }
    private static bool IsAndroid;

    static Smpp()
    {
    }

    private static System.Reflection.Assembly UIAssembly;
    /// <summary>
    /// Name of the Async method whose task is still running, or empty when none is. Every Async
    /// method tests it on entry, and each task clears it in its finally block.
    /// </summary>
    private string asyncMethodName = "";

  /// <summary>
  /// Builds the session and applies defaults. A non-empty key is stored and checked at once, which
  /// sets rtk_pass so operations skip the check later.
  /// </summary>
  public Smpp(string rtk) {

    try {
      syncObj = new object();
      // Gives the session this component as its event target and the shared lock object.
      obj = new Asn1Codec.SmppSession(this, syncObj);
	  		// Each call seeds the session value behind the public property named in its inline
	  		// comment. For example, MessageExpiration reads and writes through
	  		// GetCallbackNumber/SetCallbackNumber, so the empty string set here is that property's
	  		// starting value.
	  		obj.SetCallbackNumber("" /*MessageExpiration*/);
						obj.SetMessagePriority(1 /*MessagePriority*/);
						obj.SetPassword("" /*Password*/);
						obj.SetProtocol(0 /*Protocol*/);
						obj.SetBillingIdentity("" /*ScheduledDelivery*/);
						obj.SetSourceAddress("" /*SenderAddress*/);
						obj.SetServiceType(0 /*ServiceType*/);
						// SetPort7 is also the SMPPPort setter, so 2775 here matches that
						// property's DefaultValue.
						obj.SetPort7(2775 /*SMPPPort*/);
						obj.SetHost("" /*SMPPServer*/);
						obj.SetSmppVersion(1 /*SMPPVersion*/);
						// Raw integers are stored here; the SMPPVersion and SSLStartMode getters
						// cast them back to their enum types.
						obj.SetSslMode(3 /*SSLStartMode*/);
						obj.SetSystemType("" /*SystemType*/);
						// Matches the DefaultValue(60) on Timeout, which reads GetTimeoutCount.
						obj.SetTimeoutCount(60 /*Timeout*/);
						obj.SetUserId("" /*UserId*/);

    } catch (Asn1Codec.MailException) {}

    // With a null or empty key, rtk stays unset and rtk_pass stays false, so the license check is
    // deferred to the first operation.
    if (rtk != null && rtk.Length > 0) {
      this.rtk = rtk;
      DoLicenseCheck();
      rtk_pass = true;
    }
  }

  /// <summary>
  /// Releases the session. After this, any property or method that touches obj works against a
  /// disposed session.
  /// </summary>
  private void MyDispose() {

		this.obj.Dispose();

  }

  /// <summary>
  /// The finally block makes sure Component.Dispose(bool) still runs when disposing the session
  /// throws.
  /// </summary>
  protected override void Dispose(bool disposing) {

    try {
      MyDispose();
	} finally {
	  base.Dispose(disposing);
	}
  }

  /// <summary>
  /// Calls LicenseManager.CheckLicense with this type and the current key. Only a LicenseException
  /// is handled here: its message and a fixed title go to ShowTrialDialog, and rtk_pass is set. Any
  /// other exception propagates, and the caller then does not set rtk_pass, so the check is tried
  /// again next time.
  /// </summary>
  private void DoLicenseCheck() {
    try {
      Asn1Codec.LicenseManager.CheckLicense(71, typeof(Smpp), rtk);
    } catch (Asn1Codec.LicenseException tex) {

      string title = "IPWorks 2020 (Smpp)";
      string msg = tex.Message;

      ShowTrialDialog(msg, title);
      rtk_pass = true;
    }
  }

  private void ShowTrialDialog(string error, string title) 
  {
  }


  
  /*
   * Runtime License
   */
  [DefaultValue("")]
  [Category("SMPP")]
  [Description("Runtime license key (derived automatically from the development license).")]
  public string RuntimeLicense {
    // Returns the stored key when it is non-empty. Otherwise it asks LicenseManager.GetRuntimeKey
    // and caches the result in rtk, ignoring any exception and the err output.
    get {
      if (rtk != null && rtk.Length > 0) {
        return rtk;
      }
      try {
        int err = 0;
        rtk = Asn1Codec.LicenseManager.GetRuntimeKey(71, typeof(Smpp), ref err); 
      } catch (System.Exception) {
        
      }
      
      // For example, if GetRuntimeKey throws or returns null, rtk stays null and the getter
      // returns "" rather than null.
      if (rtk != null) return rtk;
      return "";
    }
    // Null or empty values leave the key unchanged. For "-", the first test stores "-" because it
    // is non-empty, then the second test replaces it with null, so the next get asks
    // LicenseManager again.
    set {
      //leave this to empty string for non-royalty licenses,
      //they are derived automatically from the development license
      if (value != null && value.Length > 0) {
        rtk = value;
      }
      if (value == "-") {
        rtk = null;
      }
    }
  }
  
  /*
   * Information about the component.
   */
	[DefaultValue("IPWorks 2020 - www.nsoftware.example")]
  [Description("Information about the component. Click to visit the product web page.")]
  public string About {
    // Always returns the same build string; the setter discards whatever is assigned.
    get { return "IPWorks 2020 [Build 8131]"; }
    set { }
  }


/* Events */

/* 
 * Fires after a successful bind operation.
*/
  public delegate void OnConnectedHandler(object sender, SmppConnectedEventArgs e);
  [Description("This event is fired after a successful bind operation.")]
  public event OnConnectedHandler OnConnected;
  [EditorBrowsable(EditorBrowsableState.Never)]
  public void FireConnected(int statusCode, string description) {
    if (OnConnected != null) {
      SmppConnectedEventArgs e = new SmppConnectedEventArgs();
      // Every Fire* method copies the session's current charset into its args before filling the
      // event-specific fields.
      e.Charset = obj.GetCharset();
      e._StatusCode = statusCode;
      e._Description = description;
      try {
        OnConnected(this, e);
      }
      catch (System.Exception exception) {
		Asn1Codec.MailException  wrapped = new Asn1Codec.MailException (exception, -1, "An unhandled error occurred in the Connected event handler: " + exception.Message);
        ReportEventError(wrapped);
        this.obj.RaiseEventError(wrapped);
      }
    }
  }

/* 
 * Fired to indicate changes in connection state.
*/
  public delegate void OnConnectionStatusHandler(object sender, SmppConnectionStatusEventArgs e);
  [Description("Fired to indicate changes in connection state.")]
  public event OnConnectionStatusHandler OnConnectionStatus;
  [EditorBrowsable(EditorBrowsableState.Never)]
  public void FireConnectionStatus(string connectionEvent, int statusCode, string description) {
    if (OnConnectionStatus != null) {
      SmppConnectionStatusEventArgs e = new SmppConnectionStatusEventArgs();
      e.Charset = obj.GetCharset();
      e._ConnectionEvent = connectionEvent;
      e._StatusCode = statusCode;
      e._Description = description;
      try {
        OnConnectionStatus(this, e);
      }
      catch (System.Exception exception) {
		Asn1Codec.MailException  wrapped = new Asn1Codec.MailException (exception, -1, "An unhandled error occurred in the ConnectionStatus event handler: " + exception.Message);
        ReportEventError(wrapped);
        this.obj.RaiseEventError(wrapped);
      }
    }
  }

/* 
 * This event is fired when connection to the SMS service is lost.
*/
  public delegate void OnDisconnectedHandler(object sender, SmppDisconnectedEventArgs e);
  [Description("This event is fired when connection to the SMS service is lost.")]
  public event OnDisconnectedHandler OnDisconnected;
  [EditorBrowsable(EditorBrowsableState.Never)]
  public void FireDisconnected(int statusCode, string description) {
    if (OnDisconnected != null) {
      SmppDisconnectedEventArgs e = new SmppDisconnectedEventArgs();
      e.Charset = obj.GetCharset();
      e._StatusCode = statusCode;
      e._Description = description;
      try {
        OnDisconnected(this, e);
      }
      catch (System.Exception exception) {
		Asn1Codec.MailException  wrapped = new Asn1Codec.MailException (exception, -1, "An unhandled error occurred in the Disconnected event handler: " + exception.Message);
        ReportEventError(wrapped);
        this.obj.RaiseEventError(wrapped);
      }
    }
  }

/* 
 * This event is fired when the server detects an error.
*/
  public delegate void OnErrorHandler(object sender, SmppErrorEventArgs e);
  [Description("This event is fired when the server detects an error.")]
  public event OnErrorHandler OnError;
  [EditorBrowsable(EditorBrowsableState.Never)]
  public void FireError(int errorCode, string description) {
    if (OnError != null) {
      SmppErrorEventArgs e = new SmppErrorEventArgs();
      e.Charset = obj.GetCharset();
      e._ErrorCode = errorCode;
      e._Description = description;
      try {
        OnError(this, e);
      }
      catch (System.Exception exception) {
		Asn1Codec.MailException  wrapped = new Asn1Codec.MailException (exception, -1, "An unhandled error occurred in the Error event handler: " + exception.Message);
        this.obj.RaiseEventError(wrapped);
      }
    }
  }

/* 
 * This event is fired upon receipt of a message.
*/
  public delegate void OnMessageInHandler(object sender, SmppMessageInEventArgs e);
  [Description("This event is fired upon receipt of a message.")]
  public event OnMessageInHandler OnMessageIn;
  [EditorBrowsable(EditorBrowsableState.Never)]
  public void FireMessageIn(string sourceAddress, string scheduleDeliveryTime, string validityPeriod, string message, int messagePart, int messagePartCount, int messagePartReference, string destinationAddress, int[] responseErrorCode) {
    if (OnMessageIn != null) {
      SmppMessageInEventArgs e = new SmppMessageInEventArgs();
      e.Charset = obj.GetCharset();
      e._SourceAddress = sourceAddress;
      e._ScheduleDeliveryTime = scheduleDeliveryTime;
      e._ValidityPeriod = validityPeriod;
      e._Message = message;
      e._MessagePart = messagePart;
      e._MessagePartCount = messagePartCount;
      e._MessagePartReference = messagePartReference;
      e._DestinationAddress = destinationAddress;
      // Indexing element 0 throws before any handler runs if the array is null or empty.
      e._ResponseErrorCode = responseErrorCode[0];
      try {
        OnMessageIn(this, e);
      }
      catch (System.Exception exception) {
		Asn1Codec.MailException  wrapped = new Asn1Codec.MailException (exception, -1, "An unhandled error occurred in the MessageIn event handler: " + exception.Message);
        ReportEventError(wrapped);
        this.obj.RaiseEventError(wrapped);
      }
      // This write-back runs after the catch block, so a value set by a handler that later threw
      // is still returned. For example, if the session passes {0} and the handler sets 5 and then
      // throws, the array ends up holding 5.
      responseErrorCode[0] = e._ResponseErrorCode;
    }
  }

/* 
 * This event is fired upon receipt of a message.
*/
  public delegate void OnMessageStatusHandler(object sender, SmppMessageStatusEventArgs e);
  [Description("This event is fired upon receipt of a message.")]
  public event OnMessageStatusHandler OnMessageStatus;
  [EditorBrowsable(EditorBrowsableState.Never)]
  public void FireMessageStatus(string messageId, int messageState, int messageError, string finalDate) {
    if (OnMessageStatus != null) {
      SmppMessageStatusEventArgs e = new SmppMessageStatusEventArgs();
      e.Charset = obj.GetCharset();
      e._MessageId = messageId;
      e._MessageState = messageState;
      e._MessageError = messageError;
      e._FinalDate = finalDate;
      try {
        OnMessageStatus(this, e);
      }
      catch (System.Exception exception) {
		Asn1Codec.MailException  wrapped = new Asn1Codec.MailException (exception, -1, "An unhandled error occurred in the MessageStatus event handler: " + exception.Message);
        ReportEventError(wrapped);
        this.obj.RaiseEventError(wrapped);
      }
    }
  }

/* 
 * This event is fired for each PDU sent between the client and server.
*/
  public delegate void OnPITrailHandler(object sender, SmppPITrailEventArgs e);
  [Description("This event is fired once for each PDU sent between the client and server.")]
  public event OnPITrailHandler OnPITrail;
  [EditorBrowsable(EditorBrowsableState.Never)]
  public void FirePITrail(int direction, byte[] PDU, int commandLength, int commandId, string commandDescription, string commandStatus, int sequenceNumber) {
    if (OnPITrail != null) {
      SmppPITrailEventArgs e = new SmppPITrailEventArgs();
      e.Charset = obj.GetCharset();
      e._Direction = direction;
      e._PDUB = PDU;
      e._CommandLength = commandLength;
      e._CommandId = commandId;
      e._CommandDescription = commandDescription;
      e._CommandStatus = commandStatus;
      e._SequenceNumber = sequenceNumber;
      try {
        OnPITrail(this, e);
      }
      catch (System.Exception exception) {
		Asn1Codec.MailException  wrapped = new Asn1Codec.MailException (exception, -1, "An unhandled error occurred in the PITrail event handler: " + exception.Message);
        ReportEventError(wrapped);
        this.obj.RaiseEventError(wrapped);
      }
    }
  }

/* 
 * Fired when the component is ready to send data.
*/
  public delegate void OnReadyToSendHandler(object sender, SmppReadyToSendEventArgs e);
  [Description("Fired when the component is ready to send data.")]
  public event OnReadyToSendHandler OnReadyToSend;
  [EditorBrowsable(EditorBrowsableState.Never)]
  public void FireReadyToSend() {
    if (OnReadyToSend != null) {
      SmppReadyToSendEventArgs e = new SmppReadyToSendEventArgs();
      e.Charset = obj.GetCharset();
      try {
        OnReadyToSend(this, e);
      }
      catch (System.Exception exception) {
		Asn1Codec.MailException  wrapped = new Asn1Codec.MailException (exception, -1, "An unhandled error occurred in the ReadyToSend event handler: " + exception.Message);
        ReportEventError(wrapped);
        this.obj.RaiseEventError(wrapped);
      }
    }
  }

/* 
 * Fired after the server presents its certificate to the client.
*/
  public delegate void OnSSLServerAuthenticationHandler(object sender, SmppSSLServerAuthenticationEventArgs e);
  [Description("Fired after the server presents its certificate to the client.")]
  public event OnSSLServerAuthenticationHandler OnSSLServerAuthentication;
  [EditorBrowsable(EditorBrowsableState.Never)]
  public void FireSSLServerAuthentication(byte[] certEncoded, string certSubject, string certIssuer, string status, bool[] accept) {
    if (OnSSLServerAuthentication != null) {
      SmppSSLServerAuthenticationEventArgs e = new SmppSSLServerAuthenticationEventArgs();
      e.Charset = obj.GetCharset();
      e._CertEncodedB = certEncoded;
      e._CertSubject = certSubject;
      e._CertIssuer = certIssuer;
      e._Status = status;
      e._Accept = accept[0];
      try {
        OnSSLServerAuthentication(this, e);
      }
      catch (System.Exception exception) {
		Asn1Codec.MailException  wrapped = new Asn1Codec.MailException (exception, -1, "An unhandled error occurred in the SSLServerAuthentication event handler: " + exception.Message);
        ReportEventError(wrapped);
        this.obj.RaiseEventError(wrapped);
      }
      accept[0] = e._Accept;
    }
  }

/* 
 * Shows the progress of the secure connection.
*/
  public delegate void OnSSLStatusHandler(object sender, SmppSSLStatusEventArgs e);
  [Description("Shows the progress of the secure connection.")]
  public event OnSSLStatusHandler OnSSLStatus;
  [EditorBrowsable(EditorBrowsableState.Never)]
  public void FireSSLStatus(string message) {
    if (OnSSLStatus != null) {
      SmppSSLStatusEventArgs e = new SmppSSLStatusEventArgs();
      e.Charset = obj.GetCharset();
      e._Message = message;
      try {
        OnSSLStatus(this, e);
      }
      catch (System.Exception exception) {
		Asn1Codec.MailException  wrapped = new Asn1Codec.MailException (exception, -1, "An unhandled error occurred in the SSLStatus event handler: " + exception.Message);
        ReportEventError(wrapped);
        this.obj.RaiseEventError(wrapped);
      }
    }
  }

  /// <summary>
  /// Turns a wrapped handler exception into an OnError call using the exception's code and
  /// description. No charset is set and there is no try/catch, so an exception from an OnError
  /// handler here escapes the calling Fire* method's catch block and skips the RaiseEventError that
  /// follows.
  /// </summary>
  private void ReportEventError(Asn1Codec.MailException ee) {
    if (OnError != null) {
      SmppErrorEventArgs e = new SmppErrorEventArgs();
      e._ErrorCode = ee.ErrorCode();
      e._Description = ee.GetDescription();
      OnError(this, e);
    }
  }
  /// <summary>
  /// Each Completed event is raised by its matching Async method from the task's thread. The error
  /// code and description in the args are filled only when the session threw a MailException.
  /// </summary>
  public event OnAddRecipientCompletedHandler AddRecipientCompleted;
  public delegate void OnAddRecipientCompletedHandler(object sender, SmppAsyncCompletedEventArgs e);
  public event OnCancelMessageCompletedHandler CancelMessageCompleted;
  public delegate void OnCancelMessageCompletedHandler(object sender, SmppAsyncCompletedEventArgs e);
  public event OnCheckLinkCompletedHandler CheckLinkCompleted;
  public delegate void OnCheckLinkCompletedHandler(object sender, SmppAsyncCompletedEventArgs e);
  public event OnCheckMessageStatusCompletedHandler CheckMessageStatusCompleted;
  public delegate void OnCheckMessageStatusCompletedHandler(object sender, SmppAsyncCompletedEventArgs e);
  public event OnConnectCompletedHandler ConnectCompleted;
  public delegate void OnConnectCompletedHandler(object sender, SmppAsyncCompletedEventArgs e);
  public event OnDisconnectCompletedHandler DisconnectCompleted;
  public delegate void OnDisconnectCompletedHandler(object sender, SmppAsyncCompletedEventArgs e);
  public event OnReplaceMessageCompletedHandler ReplaceMessageCompleted;
  public delegate void OnReplaceMessageCompletedHandler(object sender, SmppAsyncCompletedEventArgs e);
  public event OnSendCommandCompletedHandler SendCommandCompleted;
  public delegate void OnSendCommandCompletedHandler(object sender, SmppAsyncCompletedEventArgs e);
  public event OnSendDataCompletedHandler SendDataCompleted;
  public delegate void OnSendDataCompletedHandler(object sender, SmppAsyncCompletedEventArgs e);
  public event OnSendMessageCompletedHandler SendMessageCompleted;
  public delegate void OnSendMessageCompletedHandler(object sender, SmppAsyncCompletedEventArgs e);

  /* Properties */
  /*
   * An object that can be used to synchronize access to the component.
   */
	[Description("Gets or sets an object that can be used to synchronize access to this component.")]
    public object SyncRoot {

     // Forwards to the session's sync root. Assigning a new object changes what the session uses,
     // while the syncObj field keeps its original object.
     get { return this.obj.GetSyncRoot(); }

     set { this.obj.SetSyncRoot(value); }

	}
    

  /*
   * Indicates whether or not the component is bound.
   */
	[DefaultValue(false)]
	[Category("SMPP")]
	[Description("Indicates whether or not the component is bound.")]
	public bool Connected {
	  get {
	  	try {
		  // Read-only view of the session's bound state. Like every property here, a MailException
		  // is converted to IPWorksSmppException.
		  return obj.IsConnected2();;
	  	} catch(Asn1Codec.MailException _Ex) { 
	  	  throw new IPWorksSmppException(_Ex);
	  	}
	  }
	}

	/*
	 * A set of properties related to firewall access.
	 */
	[Category("SMPP")]
	[Description("A set of properties related to firewall access.")]
	public Firewall Firewall {
		get {
			try {
				// Each read creates a new Firewall around the session's FirewallSettings, or
				// returns null when there are none. The setter unwraps its value and passes null
				// through unchanged.
				Asn1Codec.FirewallSettings inner = (Asn1Codec.FirewallSettings)(obj.GetFirewall());
				return inner != null ? new Firewall(inner) : null;
			}
			catch (Asn1Codec.MailException _Ex) {
				throw new IPWorksSmppException(_Ex);
			}
		}
		set {
			try {
				obj.SetFirewall(value != null ? value.Unwrap() : null);
			} catch(Asn1Codec.MailException _Ex) {
				throw new IPWorksSmppException(_Ex);
			}
		}
	}
	/// <summary>
	/// Follows the ComponentModel ShouldSerialize convention, so the designer writes Firewall out
	/// only when it is non-null.
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
	private bool ShouldSerializeFirewall() { return this.Firewall != null; }
  /*
   * The current status of the component.
   */
	[DefaultValue(true)]
	[Category("SMPP")]
	[Description("The current status of the component.")]
	public bool Idle {
	  get {
	  	try {
		  // Read-only; it reports whatever the session's IsIdle returns at the moment of reading.
		  return obj.IsIdle();;
	  	} catch(Asn1Codec.MailException _Ex) { 
	  	  throw new IPWorksSmppException(_Ex);
	  	}
	  }
	}

  /*
   * The name of the local host or user-assigned IP interface through which connections are initiated or accepted.
   */
	[DefaultValue("")]
	[Category("SMPP")]
	[Description("The name of the local host or user-assigned IP interface through which connections are initiated or accepted.")]
	public string LocalHost {
	  get {
	  	try {
		  // Passes straight through to the session's local host value.
		  return obj.GetLocalHost();;
	  	} catch(Asn1Codec.MailException _Ex) { 
	  	  throw new IPWorksSmppException(_Ex);
	  	}
	  }
	  set {
	  	try {
		  obj.SetLocalHost(value);
	  	} catch(Asn1Codec.MailException _Ex) { 
	  	  throw new IPWorksSmppException(_Ex);
	  	}
	  }
	}

  /*
   * Denotes the validity period of the current message.
   */
	[DefaultValue("")]
	[Category("SMPP")]
	[Description("Denotes the validity period of the current message.")]
	public string MessageExpiration {
	  get {
	  	try {
		  // Backed by the session's callback-number accessors, the same value the constructor
		  // seeded with "".
		  return obj.GetCallbackNumber();;
	  	} catch(Asn1Codec.MailException _Ex) { 
	  	  throw new IPWorksSmppException(_Ex);
	  	}
	  }
	  set {
	  	try {
		  obj.SetCallbackNumber(value);
	  	} catch(Asn1Codec.MailException _Ex) { 
	  	  throw new IPWorksSmppException(_Ex);
	  	}
	  }
	}

  /*
   * The identifier of the most recently sent message.
   */
	[DefaultValue("")]
	[Category("SMPP")]
	[Description("The identifier of the most recently sent message.")]
	public string MessageId {
	  get {
	  	try {
		  // Read-only. It returns the session's last message id, which the send operations set
		  // through the session.
		  return obj.GetLastMessageId();;
	  	} catch(Asn1Codec.MailException _Ex) { 
	  	  throw new IPWorksSmppException(_Ex);
	  	}
	  }
	}

  /*
   * The priority level of the current message.
   */
	[DefaultValue(SmppMessagePriorities.smppMessagePriorityNormal)]
	[Category("SMPP")]
	[Description("The priority level of the current message.")]
	public SmppMessagePriorities MessagePriority {
	  get {
	  	try {
		  // The integer is cast to the enum without a range check, so a value with no matching
		  // member is returned as an undefined enum value. The setter casts the enum back to int.
		  return (SmppMessagePriorities)obj.GetMessagePriority();;
	  	} catch(Asn1Codec.MailException _Ex) { 
	  	  throw new IPWorksSmppException(_Ex);
	  	}
	  }
	  set {
	  	try {
		  obj.SetMessagePriority((int) value);
	  	} catch(Asn1Codec.MailException _Ex) { 
	  	  throw new IPWorksSmppException(_Ex);
	  	}
	  }
	}

  /*
   * Contains the user's password.
   */
	[DefaultValue("")]
	[Category("SMPP")]
	[Description("Contains the user's password.")]
	public string Password {
	  get {
	  	try {
		  // Passes straight through to the session's password; the constructor seeds it with "".
		  return obj.GetPassword();;
	  	} catch(Asn1Codec.MailException _Ex) { 
	  	  throw new IPWorksSmppException(_Ex);
	  	}
	  }
	  set {
	  	try {
		  obj.SetPassword(value);
	  	} catch(Asn1Codec.MailException _Ex) { 
	  	  throw new IPWorksSmppException(_Ex);
	  	}
	  }
	}

  /*
   * The SMPP protocol to be used.
   */
	[DefaultValue(SmppProtocols.smppSMPP)]
	[Category("SMPP")]
	[Description("The SMPP protocol to be used.")]
	public SmppProtocols Protocol {
	  get {
	  	try {
		  // Same int-to-enum cast as MessagePriority, with no range check.
		  return (SmppProtocols)obj.GetProtocol();;
	  	} catch(Asn1Codec.MailException _Ex) { 
	  	  throw new IPWorksSmppException(_Ex);
	  	}
	  }
	  set {
	  	try {
		  obj.SetProtocol((int) value);
	  	} catch(Asn1Codec.MailException _Ex) { 
	  	  throw new IPWorksSmppException(_Ex);
	  	}
	  }
	}

  /*
   * A list of message recipients.
   */
                    [Category("SMPP")]
	[Description("A list of message recipients.")]
	public SMPPRecipientList Recipients {
	
	  get {
	  	try {
		  // Each read builds a new SMPPRecipientList over the session's recipient collection, so
		  // two reads give two different wrapper objects.
		  return new SMPPRecipientList(obj.GetRecipients(), false);;
	  	} catch(Asn1Codec.MailException _Ex) { 
	  	  throw new IPWorksSmppException(_Ex);
	  	}
	  }
	}

  /*
   * Tells the server when to deliver the current message.
   */
	[DefaultValue("")]
	[Category("SMPP")]
	[Description("Tells the server when to deliver the current message.")]
	public string ScheduledDelivery {
	  get {
	  	try {
		  // Backed by the session's billing-identity accessors, which the constructor seeded with
		  // "".
		  return obj.GetBillingIdentity();;
	  	} catch(Asn1Codec.MailException _Ex) { 
	  	  throw new IPWorksSmppException(_Ex);
	  	}
	  }
	  set {
	  	try {
		  obj.SetBillingIdentity(value);
	  	} catch(Asn1Codec.MailException _Ex) { 
	  	  throw new IPWorksSmppException(_Ex);
	  	}
	  }
	}

  /*
   * The address of the ESME.
   */
	[DefaultValue("")]
	[Category("SMPP")]
	[Description("The address of the ESME.")]
	public string SenderAddress {
	  get {
	  	try {
		  // Backed by the session's source-address accessors.
		  return obj.GetSourceAddress();;
	  	} catch(Asn1Codec.MailException _Ex) { 
	  	  throw new IPWorksSmppException(_Ex);
	  	}
	  }
	  set {
	  	try {
		  obj.SetSourceAddress(value);
	  	} catch(Asn1Codec.MailException _Ex) { 
	  	  throw new IPWorksSmppException(_Ex);
	  	}
	  }
	}

  /*
   * Indicates the type of service for the current message.
   */
	[DefaultValue(SmppServiceTypes.smppServiceDefault)]
	[Category("SMPP")]
	[Description("Indicates the type of service for the current message.")]
	public SmppServiceTypes ServiceType {
	  get {
	  	try {
		  // Same int-to-enum cast as MessagePriority, with no range check.
		  return (SmppServiceTypes)obj.GetServiceType();;
	  	} catch(Asn1Codec.MailException _Ex) { 
	  	  throw new IPWorksSmppException(_Ex);
	  	}
	  }
	  set {
	  	try {
		  obj.SetServiceType((int) value);
	  	} catch(Asn1Codec.MailException _Ex) { 
	  	  throw new IPWorksSmppException(_Ex);
	  	}
	  }
	}

  /*
   * This property contains the server port for secure SMPP (default 2775).
   */
	[DefaultValue(2775)]
	[Category("SMPP")]
	[Description("This property contains the server port for secure SMPP (default 2775).")]
	public int SMPPPort {
	  get {
	  	try {
		  // Reads through GetPort8 but writes through SetPort7, the setter the constructor used to
		  // store 2775.
		  return obj.GetPort8();;
	  	} catch(Asn1Codec.MailException _Ex) { 
	  	  throw new IPWorksSmppException(_Ex);
	  	}
	  }
	  set {
	  	try {
		  obj.SetPort7(value);
	  	} catch(Asn1Codec.MailException _Ex) { 
	  	  throw new IPWorksSmppException(_Ex);
	  	}
	  }
	}

  /*
   * The SMPP entity to which the component will connect.
   */
	[DefaultValue("")]
	[Category("SMPP")]
	[Description("The SMPP entity to which the component will connect.")]
	public string SMPPServer {
	  get {
	  	try {
		  // Backed by the session's host accessors; the constructor seeds the host with "".
		  return obj.GetHost();;
	  	} catch(Asn1Codec.MailException _Ex) { 
	  	  throw new IPWorksSmppException(_Ex);
	  	}
	  }
	  set {
	  	try {
		  obj.SetHost(value);
	  	} catch(Asn1Codec.MailException _Ex) { 
	  	  throw new IPWorksSmppException(_Ex);
	  	}
	  }
	}

  /*
   * The SMPP version to be used throughout the connection.
   */
	[DefaultValue(SmppSMPPVersions.smppVersion34)]
	[Category("SMPP")]
	[Description("The SMPP version to be used throughout the connection.")]
	public SmppSMPPVersions SMPPVersion {
	  get {
	  	try {
		  // Casts the session's integer version, which the constructor set to 1, to
		  // SmppSMPPVersions.
		  return (SmppSMPPVersions)obj.GetSmppVersion();;
	  	} catch(Asn1Codec.MailException _Ex) { 
	  	  throw new IPWorksSmppException(_Ex);
	  	}
	  }
	  set {
	  	try {
		  obj.SetSmppVersion((int) value);
	  	} catch(Asn1Codec.MailException _Ex) { 
	  	  throw new IPWorksSmppException(_Ex);
	  	}
	  }
	}

	/*
	 * Instructs the component to unconditionally accept the server certificate that matches the supplied certificate.
	 */
	[Category("SMPP")]
	[Description("Instructs the component to unconditionally accept the server certificate that matches the supplied certificate.")]
	public Certificate SSLAcceptServerCert {
		get {
			try {
				// Backed by the session's SSL certificate accessors, wrapped and unwrapped with
				// the same null handling as Firewall.
				Asn1Codec.Certificate2 inner = (Asn1Codec.Certificate2)(obj.GetSslCertificate());
				return inner != null ? new Certificate(inner) : null;
			}
			catch (Asn1Codec.MailException _Ex) {
				throw new IPWorksSmppException(_Ex);
			}
		}
		set {
			try {
				obj.SetSslCertificate(value != null ? value.Unwrap() : null);
			} catch(Asn1Codec.MailException _Ex) {
				throw new IPWorksSmppException(_Ex);
			}
		}
	}
	/// <summary>
	/// The designer serializes this certificate only when one is set.
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
	private bool ShouldSerializeSSLAcceptServerCert() { return SSLAcceptServerCert != null; }

	/*
	 * The certificate to be used during SSL negotiation.
	 */
	[Category("SMPP")]
	[Description("The certificate to be used during SSL negotiation.")]
	public Certificate SSLCert {
		get {
			try {
				// Backed by the session's GetState/SetState, wrapping the result as a Certificate.
				Asn1Codec.Certificate2 inner = (Asn1Codec.Certificate2)(obj.GetState());
				return inner != null ? new Certificate(inner) : null;
			}
			catch (Asn1Codec.MailException _Ex) {
				throw new IPWorksSmppException(_Ex);
			}
		}
		set {
			try {
				obj.SetState(value != null ? value.Unwrap() : null);
			} catch(Asn1Codec.MailException _Ex) {
				throw new IPWorksSmppException(_Ex);
			}
		}
	}
	/// <summary>
	/// The designer serializes the client certificate only when one is set.
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
	private bool ShouldSerializeSSLCert() { return SSLCert != null; }

  /*
   * Whether TLS/SSL is enabled.
   */
	[DefaultValue(false)]
	[Category("SMPP")]
	[Description("Whether TLS/SSL is enabled.")]
	public bool SSLEnabled {
	  get {
	  	try {
		  // Passes straight through to the session's SSL flag.
		  return obj.IsSslEnabled();;
	  	} catch(Asn1Codec.MailException _Ex) { 
	  	  throw new IPWorksSmppException(_Ex);
	  	}
	  }
	  set {
	  	try {
		  obj.SetSslEnabled(value);
	  	} catch(Asn1Codec.MailException _Ex) { 
	  	  throw new IPWorksSmppException(_Ex);
	  	}
	  }
	}

	/*
	 * The server certificate for the last established connection.
	 */
	[Category("SMPP")]
	[Description("The server certificate for the last established connection.")]
	public Certificate SSLServerCert {
		get {
			try {
				// Read-only. It returns null until the session holds a server certificate.
				Asn1Codec.Certificate2 inner = (Asn1Codec.Certificate2)(obj.GetServerCertificate());
				return inner != null ? new Certificate(inner) : null;
			}
			catch (Asn1Codec.MailException _Ex) {
				throw new IPWorksSmppException(_Ex);
			}
		}
	}
	/// <summary>
	/// Always returns false, so the designer never writes out this read-only value.
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
	private bool ShouldSerializeSSLServerCert() { return false; }

  /*
   * Determines how the component starts the SSL negotiation.
   */
	[DefaultValue(SmppSSLStartModes.sslNone)]
	[Category("SMPP")]
	[Description("Determines how the component starts the SSL negotiation.")]
	public SmppSSLStartModes SSLStartMode {
	  get {
	  	try {
		  // Casts the session's integer mode, which the constructor set to 3, to
		  // SmppSSLStartModes.
		  return (SmppSSLStartModes)obj.GetSslMode();;
	  	} catch(Asn1Codec.MailException _Ex) { 
	  	  throw new IPWorksSmppException(_Ex);
	  	}
	  }
	  set {
	  	try {
		  obj.SetSslMode((int) value);
	  	} catch(Asn1Codec.MailException _Ex) { 
	  	  throw new IPWorksSmppException(_Ex);
	  	}
	  }
	}

  /*
   * A string representing the type of system during a connection.
   */
	[DefaultValue("")]
	[Category("SMPP")]
	[Description("A string representing the type of system during a connection.")]
	public string SystemType {
	  get {
	  	try {
		  // Passes straight through to the session's system type.
		  return obj.GetSystemType();;
	  	} catch(Asn1Codec.MailException _Ex) { 
	  	  throw new IPWorksSmppException(_Ex);
	  	}
	  }
	  set {
	  	try {
		  obj.SetSystemType(value);
	  	} catch(Asn1Codec.MailException _Ex) { 
	  	  throw new IPWorksSmppException(_Ex);
	  	}
	  }
	}

  /*
   * A timeout for the component.
   */
	[DefaultValue(60)]
	[Category("SMPP")]
	[Description("A timeout for the component.")]
	public int Timeout {
	  get {
	  	try {
		  // Backed by the session's timeout count, seeded with 60 by the constructor.
		  return obj.GetTimeoutCount();;
	  	} catch(Asn1Codec.MailException _Ex) { 
	  	  throw new IPWorksSmppException(_Ex);
	  	}
	  }
	  set {
	  	try {
		  obj.SetTimeoutCount(value);
	  	} catch(Asn1Codec.MailException _Ex) { 
	  	  throw new IPWorksSmppException(_Ex);
	  	}
	  }
	}

  /*
   * Used for identification with the SMPP service.
   */
	[DefaultValue("")]
	[Category("SMPP")]
	[Description("Used for identification with the SMPP service.")]
	public string UserId {
	  get {
	  	try {
		  // Passes straight through to the session's user id.
		  return obj.GetUserId();;
	  	} catch(Asn1Codec.MailException _Ex) { 
	  	  throw new IPWorksSmppException(_Ex);
	  	}
	  }
	  set {
	  	try {
		  obj.SetUserId(value);
	  	} catch(Asn1Codec.MailException _Ex) { 
	  	  throw new IPWorksSmppException(_Ex);
	  	}
	  }
	}




/* Methods */
  /*
   * Adds a message recipient to the accompanying message.
   */
  public void AddRecipient(int recipientType, string recipientAddress) {
    // License gate shared by every operation: the check runs once, then rtk_pass skips it. The
    // recipient type is passed to the session as a raw int.
    if (!rtk_pass) { DoLicenseCheck(); rtk_pass = true; }
  try {
     obj.AddRecipientEntry(recipientType, recipientAddress);

  } catch(Asn1Codec.MailException _Ex) {
    throw new IPWorksSmppException(_Ex);
  }
}

  /*
   * Adds a message recipient to the accompanying message.
   */
  public System.Threading.Tasks.Task AddRecipientAsync(int recipientType, string recipientAddress) {
		// The license check runs on the calling thread, before any task starts, so a failure there
		// surfaces directly to the caller.
		if (!rtk_pass) { DoLicenseCheck(); rtk_pass = true; }
    
    // Only one Async call may run per instance. For example, while ConnectAsync is running, this
    // throws InvalidOperationException naming 'ConnectAsync'. Synchronous methods do not consult
    // this flag.
    if (asyncMethodName.Length > 0) throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
    
    // The name is recorded before Task.Run, so a second Async call made right away already sees
    // the first as running.
    asyncMethodName = "AddRecipientAsync";
    // The lambda captures this local, so the task uses the session that was current when the call
    // was made.
    var obj = this.obj;
    return System.Threading.Tasks.Task.Run( () => {
      Asn1Codec.MailException _ex = null;
      try {
        obj.AddRecipientEntry(recipientType, recipientAddress);
      } catch(Asn1Codec.MailException _Ex) {
        // A MailException is stored, not rethrown, so the task completes normally and the error
        // appears only in the Completed args. Any other exception type faults the task once the
        // finally block has run.
        _ex = _Ex;
      } finally {
        // The name is cleared before the Completed handler runs, so that handler can start the
        // next Async call.
        asyncMethodName = "";
        if (AddRecipientCompleted != null) {
          SmppAsyncCompletedEventArgs ea = new SmppAsyncCompletedEventArgs();
          if (_ex != null) {
            ea._ErrorCode = _ex.ErrorCode();
            ea._Description = _ex.GetDescription();
          }
          // The handler runs on the thread-pool thread; an exception it throws faults the returned
          // task.
          AddRecipientCompleted(this, ea);
        }
      }
    });
  }

  /*
   * Cancels the most recently sent message.
   */
  public void CancelMessage(string messageId) {
    if (!rtk_pass) { DoLicenseCheck(); rtk_pass = true; }
  try {
     // Passes the given id to the session's CancelMessage; the MessageId property is not read
     // here.
     obj.CancelMessage(messageId);

  } catch(Asn1Codec.MailException _Ex) {
    throw new IPWorksSmppException(_Ex);
  }
}

  /*
   * Cancels the most recently sent message.
   */
  public System.Threading.Tasks.Task CancelMessageAsync(string messageId) {
		if (!rtk_pass) { DoLicenseCheck(); rtk_pass = true; }
    
    // Uses the same single-flight guard, capture and completion reporting as AddRecipientAsync.
    if (asyncMethodName.Length > 0) throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
    
    asyncMethodName = "CancelMessageAsync";
    var obj = this.obj;
    return System.Threading.Tasks.Task.Run( () => {
      Asn1Codec.MailException _ex = null;
      try {
        obj.CancelMessage(messageId);
      } catch(Asn1Codec.MailException _Ex) {
        _ex = _Ex;
      } finally {
        asyncMethodName = "";
        if (CancelMessageCompleted != null) {
          SmppAsyncCompletedEventArgs ea = new SmppAsyncCompletedEventArgs();
          if (_ex != null) {
            ea._ErrorCode = _ex.ErrorCode();
            ea._Description = _ex.GetDescription();
          }
          CancelMessageCompleted(this, ea);
        }
      }
    });
  }

  /*
   * Checks the link between ESME and SMSC.
   */
  public void CheckLink() {
    if (!rtk_pass) { DoLicenseCheck(); rtk_pass = true; }
  try {
     // Sends a link enquiry through the session; failures come back as IPWorksSmppException.
     obj.SendEnquireLink();

  } catch(Asn1Codec.MailException _Ex) {
    throw new IPWorksSmppException(_Ex);
  }
}

  /*
   * Checks the link between ESME and SMSC.
   */
  public System.Threading.Tasks.Task CheckLinkAsync() {
		if (!rtk_pass) { DoLicenseCheck(); rtk_pass = true; }
    
    if (asyncMethodName.Length > 0) throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
    
    asyncMethodName = "CheckLinkAsync";
    var obj = this.obj;
    // Runs the link enquiry on the thread pool and reports the result through CheckLinkCompleted.
    return System.Threading.Tasks.Task.Run( () => {
      Asn1Codec.MailException _ex = null;
      try {
        obj.SendEnquireLink();
      } catch(Asn1Codec.MailException _Ex) {
        _ex = _Ex;
      } finally {
        asyncMethodName = "";
        if (CheckLinkCompleted != null) {
          SmppAsyncCompletedEventArgs ea = new SmppAsyncCompletedEventArgs();
          if (_ex != null) {
            ea._ErrorCode = _ex.ErrorCode();
            ea._Description = _ex.GetDescription();
          }
          CheckLinkCompleted(this, ea);
        }
      }
    });
  }

  /*
   * Checks the status of the supplied message.
   */
  public void CheckMessageStatus(string messageId) {
    if (!rtk_pass) { DoLicenseCheck(); rtk_pass = true; }
  try {
     // Queries the status of the given message id through the session's QueryMessage.
     obj.QueryMessage(messageId);

  } catch(Asn1Codec.MailException _Ex) {
    throw new IPWorksSmppException(_Ex);
  }
}

  /*
   * Checks the status of the supplied message.
   */
  public System.Threading.Tasks.Task CheckMessageStatusAsync(string messageId) {
		if (!rtk_pass) { DoLicenseCheck(); rtk_pass = true; }
    
    if (asyncMethodName.Length > 0) throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
    
    asyncMethodName = "CheckMessageStatusAsync";
    var obj = this.obj;
    // Runs QueryMessage on the thread pool and reports through CheckMessageStatusCompleted.
    return System.Threading.Tasks.Task.Run( () => {
      Asn1Codec.MailException _ex = null;
      try {
        obj.QueryMessage(messageId);
      } catch(Asn1Codec.MailException _Ex) {
        _ex = _Ex;
      } finally {
        asyncMethodName = "";
        if (CheckMessageStatusCompleted != null) {
          SmppAsyncCompletedEventArgs ea = new SmppAsyncCompletedEventArgs();
          if (_ex != null) {
            ea._ErrorCode = _ex.ErrorCode();
            ea._Description = _ex.GetDescription();
          }
          CheckMessageStatusCompleted(this, ea);
        }
      }
    });
  }

  /*
   * Set or retrieve a configuration setting.
   */
  public string Config(string configurationString) {
    // Four keys are answered here without a license check or a session call. The comparisons are
    // exact and case-sensitive, so "buildinfo" falls through to the session.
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
      // Passes the current key, which may be null if RuntimeLicense was never read or set.
      return Asn1Codec.LicenseManager.GetLicenseInfo(71, typeof(Smpp), rtk , "");
    }


    // Every other setting goes through the license gate and then to the session's Config, which
    // both reads and writes settings.
    if (!rtk_pass) { DoLicenseCheck(); rtk_pass = true; }

    try {
       return obj.Config(configurationString);;
    } catch(Asn1Codec.MailException _Ex) {
      throw new IPWorksSmppException(_Ex);
    }
  }

  /*
   * Connects to the specified SMS service.
   */
  public void Connect(string userId, string password) {
    if (!rtk_pass) { DoLicenseCheck(); rtk_pass = true; }
  try {
     // Binds with the credentials given as arguments.
     obj.Bind(userId, password);

  } catch(Asn1Codec.MailException _Ex) {
    throw new IPWorksSmppException(_Ex);
  }
}

  /*
   * Connects to the specified SMS service.
   */
  public System.Threading.Tasks.Task ConnectAsync(string userId, string password) {
		if (!rtk_pass) { DoLicenseCheck(); rtk_pass = true; }
    
    if (asyncMethodName.Length > 0) throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
    
    asyncMethodName = "ConnectAsync";
    var obj = this.obj;
    // Runs Bind on the thread pool, so the caller is not blocked during the bind. The result is
    // reported through ConnectCompleted.
    return System.Threading.Tasks.Task.Run( () => {
      Asn1Codec.MailException _ex = null;
      try {
        obj.Bind(userId, password);
      } catch(Asn1Codec.MailException _Ex) {
        _ex = _Ex;
      } finally {
        asyncMethodName = "";
        if (ConnectCompleted != null) {
          SmppAsyncCompletedEventArgs ea = new SmppAsyncCompletedEventArgs();
          if (_ex != null) {
            ea._ErrorCode = _ex.ErrorCode();
            ea._Description = _ex.GetDescription();
          }
          ConnectCompleted(this, ea);
        }
      }
    });
  }

  /*
   * Disconnects from the specified SMS service.
   */
  public void Disconnect() {
    if (!rtk_pass) { DoLicenseCheck(); rtk_pass = true; }
  try {
     // Passes through to the session's Disconnect.
     obj.Disconnect();

  } catch(Asn1Codec.MailException _Ex) {
    throw new IPWorksSmppException(_Ex);
  }
}

  /*
   * Disconnects from the specified SMS service.
   */
  public System.Threading.Tasks.Task DisconnectAsync() {
		if (!rtk_pass) { DoLicenseCheck(); rtk_pass = true; }
    
    if (asyncMethodName.Length > 0) throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
    
    asyncMethodName = "DisconnectAsync";
    var obj = this.obj;
    // Runs Disconnect on the thread pool and reports through DisconnectCompleted.
    return System.Threading.Tasks.Task.Run( () => {
      Asn1Codec.MailException _ex = null;
      try {
        obj.Disconnect();
      } catch(Asn1Codec.MailException _Ex) {
        _ex = _Ex;
      } finally {
        asyncMethodName = "";
        if (DisconnectCompleted != null) {
          SmppAsyncCompletedEventArgs ea = new SmppAsyncCompletedEventArgs();
          if (_ex != null) {
            ea._ErrorCode = _ex.ErrorCode();
            ea._Description = _ex.GetDescription();
          }
          DisconnectCompleted(this, ea);
        }
      }
    });
  }

  /*
   * Processes events from the internal message queue.
   */
  public void DoEvents() {
    if (!rtk_pass) { DoLicenseCheck(); rtk_pass = true; }
  try {
     // Calls the session's WaitBriefly, which lets the session process pending events on the
     // calling thread.
     obj.WaitBriefly();

  } catch(Asn1Codec.MailException _Ex) {
    throw new IPWorksSmppException(_Ex);
  }
}

  /*
   * Interrupts the current operation.
   */
  public void Interrupt() {
    if (!rtk_pass) { DoLicenseCheck(); rtk_pass = true; }
  try {
     // Passes through to the session's Interrupt. It has no Async form and ignores
     // asyncMethodName.
     obj.Interrupt();

  } catch(Asn1Codec.MailException _Ex) {
    throw new IPWorksSmppException(_Ex);
  }
}

  /*
   * Replaces the body of a message that has not yet been delivered.
   */
  public void ReplaceMessage(string messageId, string newMessage) {
    if (!rtk_pass) { DoLicenseCheck(); rtk_pass = true; }
  try {
     // Sends the replacement text for the given id through SubmitSimpleMessage.
     obj.SubmitSimpleMessage(messageId, newMessage);

  } catch(Asn1Codec.MailException _Ex) {
    throw new IPWorksSmppException(_Ex);
  }
}

  /*
   * Replaces the body of a message that has not yet been delivered.
   */
  public System.Threading.Tasks.Task ReplaceMessageAsync(string messageId, string newMessage) {
		if (!rtk_pass) { DoLicenseCheck(); rtk_pass = true; }
    
    if (asyncMethodName.Length > 0) throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
    
    asyncMethodName = "ReplaceMessageAsync";
    var obj = this.obj;
    // Runs SubmitSimpleMessage on the thread pool and reports through ReplaceMessageCompleted.
    return System.Threading.Tasks.Task.Run( () => {
      Asn1Codec.MailException _ex = null;
      try {
        obj.SubmitSimpleMessage(messageId, newMessage);
      } catch(Asn1Codec.MailException _Ex) {
        _ex = _Ex;
      } finally {
        asyncMethodName = "";
        if (ReplaceMessageCompleted != null) {
          SmppAsyncCompletedEventArgs ea = new SmppAsyncCompletedEventArgs();
          if (_ex != null) {
            ea._ErrorCode = _ex.ErrorCode();
            ea._Description = _ex.GetDescription();
          }
          ReplaceMessageCompleted(this, ea);
        }
      }
    });
  }

  /*
   * Resets the properties of the class.
   */
  public void Reset() {
    if (!rtk_pass) { DoLicenseCheck(); rtk_pass = true; }
  try {
     // Delegates to the session's Reset; the defaults written by the constructor are not reapplied
     // here.
     obj.Reset();

  } catch(Asn1Codec.MailException _Ex) {
    throw new IPWorksSmppException(_Ex);
  }
}

  /*
   * Sends a command to the SMSC server.
   */
  public byte[] SendCommand(int commandId, byte[] payload) {
    if (!rtk_pass) { DoLicenseCheck(); rtk_pass = true; }
  try {
     // Sends the command id and payload as a raw PDU and returns the bytes the session gives back.
     return obj.SendRawPdu(commandId, payload);;
  } catch(Asn1Codec.MailException _Ex) {
    throw new IPWorksSmppException(_Ex);
  }
}

  /*
   * Sends a command to the SMSC server.
   */
  public System.Threading.Tasks.Task<System.Collections.Generic.IList<byte>> SendCommandAsync(int commandId, byte[] payload) {
		if (!rtk_pass) { DoLicenseCheck(); rtk_pass = true; }
    
    if (asyncMethodName.Length > 0) throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
    
    asyncMethodName = "SendCommandAsync";
    var obj = this.obj;
    return System.Threading.Tasks.Task.Run( () => {
      Asn1Codec.MailException _ex = null;
      // Stays null when the session throws a MailException, so the awaited result is null rather
      // than an exception.
      System.Collections.Generic.IList<byte> resultB = null;
      try {
         resultB = obj.SendRawPdu(commandId, payload);
      } catch(Asn1Codec.MailException _Ex) {
        _ex = _Ex;
      } finally {
        asyncMethodName = "";
        if (SendCommandCompleted != null) {
          SmppAsyncCompletedEventArgs ea = new SmppAsyncCompletedEventArgs();
          if (_ex != null) {
            ea._ErrorCode = _ex.ErrorCode();
            ea._Description = _ex.GetDescription();
          }
          SendCommandCompleted(this, ea);
        }
      }
      // Returned after the finally block, so SendCommandCompleted has already fired before an
      // awaiting caller receives the bytes.
      return resultB;
    });
  }

  /*
   * Sends a byte array across the connection.
   */
  public string SendData(byte[] data) {
    if (!rtk_pass) { DoLicenseCheck(); rtk_pass = true; }
  try {
     // Returns the string that SendBinaryData produces for the sent bytes.
     return obj.SendBinaryData(data);;
  } catch(Asn1Codec.MailException _Ex) {
    throw new IPWorksSmppException(_Ex);
  }
}

  /*
   * Sends a byte array across the connection.
   */
  public System.Threading.Tasks.Task<string> SendDataAsync(byte[] data) {
		if (!rtk_pass) { DoLicenseCheck(); rtk_pass = true; }
    
    if (asyncMethodName.Length > 0) throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
    
    asyncMethodName = "SendDataAsync";
    var obj = this.obj;
    return System.Threading.Tasks.Task.Run( () => {
      Asn1Codec.MailException _ex = null;
      // As in SendCommandAsync, this stays null when a MailException is caught.
      string resultB = null;
      try {
         resultB = obj.SendBinaryData(data);
      } catch(Asn1Codec.MailException _Ex) {
        _ex = _Ex;
      } finally {
        asyncMethodName = "";
        if (SendDataCompleted != null) {
          SmppAsyncCompletedEventArgs ea = new SmppAsyncCompletedEventArgs();
          if (_ex != null) {
            ea._ErrorCode = _ex.ErrorCode();
            ea._Description = _ex.GetDescription();
          }
          SendDataCompleted(this, ea);
        }
      }
      // Returned only after SendDataCompleted has been raised.
      return resultB;
    });
  }

  /*
   * Sends a simple message to an SMPP entity.
   */
  public string SendMessage(string message) {
    if (!rtk_pass) { DoLicenseCheck(); rtk_pass = true; }
  try {
     // Returns the string that EncodeSmsText produces for the message.
     return obj.EncodeSmsText(message);;
  } catch(Asn1Codec.MailException _Ex) {
    throw new IPWorksSmppException(_Ex);
  }
}

  /*
   * Sends a simple message to an SMPP entity.
   */
  public System.Threading.Tasks.Task<string> SendMessageAsync(string message) {
		if (!rtk_pass) { DoLicenseCheck(); rtk_pass = true; }
    
    if (asyncMethodName.Length > 0) throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
    
    asyncMethodName = "SendMessageAsync";
    var obj = this.obj;
    return System.Threading.Tasks.Task.Run( () => {
      Asn1Codec.MailException _ex = null;
      // As in SendCommandAsync, this stays null when a MailException is caught.
      string resultB = null;
      try {
         resultB = obj.EncodeSmsText(message);
      } catch(Asn1Codec.MailException _Ex) {
        _ex = _Ex;
      } finally {
        asyncMethodName = "";
        if (SendMessageCompleted != null) {
          SmppAsyncCompletedEventArgs ea = new SmppAsyncCompletedEventArgs();
          if (_ex != null) {
            ea._ErrorCode = _ex.ErrorCode();
            ea._Description = _ex.GetDescription();
          }
          SendMessageCompleted(this, ea);
        }
      }
      // Returned only after SendMessageCompleted has been raised, so a handler sees completion
      // before the awaiting caller does.
      return resultB;
    });
  }



}

}
