/*
 * Wraps a DataServiceClient in a .NET Component that queries and edits OData feeds and schemas.
 * The string constructor builds the client around this instance and a private lock object. Almost
 * every property and method then forwards straight to that client and rethrows its MailException
 * as IPWorksOdataException. The public Fire methods, hidden from editors, pack callback values
 * into event-args objects, raise the matching events and send handler failures back to the client.
 * Each public operation first runs a one-time license check guarded by rtk_pass, and each Async
 * variant runs the same client call through Task.Run under one shared busy marker, reporting
 * failures through a Completed event instead of an exception.
 */
using System;
using System.Reflection;
using System.IO;
using System.ComponentModel;
using System.Threading.Tasks;
using Support;
using Asn1Codec;
using nsoftware.IPWorks;

namespace nsoftware.IPWorks {
  /// <summary>
  /// Deriving from Component lets a designer container host and dispose this object, and disposal
  /// reaches the client through the Dispose override below. The Fire methods are public so code
  /// outside this class can raise the events, while EditorBrowsable(Never) keeps them out of editor
  /// completion lists.
  /// </summary>
  public class Odata : Component, IFeedEntryEvents, ISslEvents {
    #region Public Methods

    /// <summary>
    /// Chains to the string constructor with a null key, so no license check runs during
    /// construction; rtk_pass stays false and the first public operation performs the check
    /// instead.
    /// </summary>
    public Odata() : this ((string) null) {}

    /// <summary>
    /// Also chains with a null key, then stores the caller's context in uiContext; the assignment
    /// runs only after the chained constructor has already built and configured the client.
    /// </summary>
    public Odata(object context) : this ((string) null) { uiContext = context; }

    /// <summary>
    /// Name of the Async operation now in progress, or empty when none is pending. All Async
    /// methods share this one slot, so at most one of them can be pending per instance: the name is
    /// set on the calling thread just before Task.Run and cleared in that task's finally block.
    /// </summary>
    string asyncMethodName = "";

    /// <summary>
    /// Does all real construction for the three constructors. The asyncMethodName field initializer
    /// has already run by this point, so the busy marker starts empty.
    /// </summary>
    public Odata(string rtk) {
      try {
        // The lock object is created first because the client constructor takes it. The same
        // reference stays in syncObj even if SyncRoot is later assigned, since that setter changes
        // only the client's value.
        syncObj = new object();
        obj = new DataServiceClient(this, syncObj);
        // Seeds the client with explicit starting values: empty authorization, user name and
        // password, scheme value 0 and a timeout of 60, which matches the DefaultValue declared on
        // the Timeout property.
        obj.SetAuthorization("");
        obj.SetAuthScheme(0);
        obj.SetPassword("");
        obj.SetTimeoutCount(60);
        obj.SetUsername("");
      } catch (MailException e) {
      }
      // A null or empty key skips the eager check. With a key, the check runs once here and
      // rtk_pass is set, so no later operation on this instance repeats it.
      if (rtk != null && rtk.Length > 0) {
        this.rtk = rtk;
        DoLicenseCheck();
        rtk_pass = true;
      }
    }

    /// <summary>
    /// Declaring a static constructor, even an empty one, stops the compiler from marking the type
    /// beforefieldinit, so type initialization happens exactly at first use. The static fields
    /// UIAssembly and IsAndroid keep their default null and false.
    /// </summary>
    static Odata() { }

    /// <summary>
    /// Releases the client. It is kept apart from Dispose so that Dispose can wrap this call in
    /// try/finally.
    /// </summary>
    private void MyDispose() {
      obj.Dispose();
    }

    /// <summary>
    /// The disposing flag is not tested, so the client is released both on an explicit Dispose and
    /// on Component's finalizer path. The finally block makes sure Component's own cleanup still
    /// runs when obj.Dispose throws.
    /// </summary>
    protected override void Dispose(Boolean disposing) {
        try {
            MyDispose();
        } finally {
            base.Dispose(disposing);
        }
    }

    /// <summary>
    /// Validates rtk against this type using the numeric code 81, the same code every license call
    /// in this class passes. When LicenseManager throws LicenseException, its message and a caption
    /// go to ShowTrialDialog and rtk_pass is still set, so the check is not repeated and the
    /// operation that triggered it goes on.
    /// </summary>
    private void DoLicenseCheck() {
      try {
        LicenseManager.CheckLicense(81, typeof(Odata), rtk);
      } catch (LicenseException e) {
        String caption = "IPWorks 2020 (Odata)";
        String msg = e.Message;
        ShowTrialDialog(msg, caption);
        rtk_pass = true;
      }
    }

    void ShowTrialDialog(String error, String title) { }

    [Category("OData"), DefaultValue("")]
    [Description("Runtime license key (derived automatically from the development license).")]
    public String RuntimeLicense {
      // Returns the cached key when one is set. Otherwise it asks LicenseManager for one and
      // caches whatever comes back in rtk, ignoring any exception from the lookup. A null result
      // maps to an empty string, so this getter never returns null.
      get {
        if (rtk != null && rtk.Length > 0)
          return rtk;
        try {
          int siErr = 0;
          // A successful lookup fills rtk, so later reads return it from the fast path above
          // without asking LicenseManager again.
          rtk = LicenseManager.GetRuntimeLicense(81, typeof(Odata), ref siErr);
        } catch (Exception) { }
        if (rtk != null)
          return rtk;
        return "";
      }
      // A null or empty value leaves the key unchanged. The special value "-" clears it: "-" first
      // passes the non-empty test and is stored, then the second test resets rtk to null, so the
      // next read of the getter looks the key up again. Setting a key does not clear rtk_pass, so
      // once the check has run on an instance, a newly assigned key is not checked again.
      set {
        if (value != null && value.Length > 0)
          rtk = value;
        if (value == "-")
          rtk = null;
      }
    }


    /// <summary>
    /// The getter always returns a fixed build string, and the empty setter accepts any assignment,
    /// such as one made by a designer, without effect.
    /// </summary>
    [DefaultValue("IPWorks 2020 - www.component-vendor.example")]
    [Description("Information about the component. Click to visit the product web page.")]
    public String About {
      get {
        return "IPWorks 2020 [Build 8131]";
      }
      set {
      }
    }

    /// <summary>
    /// Every Fire method has this shape. Nothing is allocated when no handler is attached. Charset
    /// is copied from the client before the other fields so the args can decode text. An exception
    /// from a handler is wrapped in a MailException with code -1 and a message naming the event,
    /// raised again as OnError through ReportEventError, and finally handed to the client through
    /// HandleEventError.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireConnected(int statusCode, String description) {
      if (OnConnected != null) {
        OdataConnectedEventArgs e = new OdataConnectedEventArgs();
        e.Charset = obj.GetCharset();
        e._StatusCode = statusCode;
        e._Description = description;
        try {
          OnConnected(this, e);
        } catch (System.Exception eOnConnected) {
          MailException ce = new MailException(eOnConnected, -1, "An unhandled error occurred in the Connected event handler: " + eOnConnected.Message);
          ReportEventError(ce);
          obj.HandleEventError(ce);
        }
      }
    }

    /// <summary>
    /// Same shape as FireConnected; the status code and description pass through unchanged.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireDisconnected(int statusCode, String description) {
      if (OnDisconnected != null) {
        OdataDisconnectedEventArgs e = new OdataDisconnectedEventArgs();
        e.Charset = obj.GetCharset();
        e._StatusCode = statusCode;
        e._Description = description;
        try {
          OnDisconnected(this, e);
        } catch (System.Exception eOnDisconnected) {
          MailException ce = new MailException(eOnDisconnected, -1, "An unhandled error occurred in the Disconnected event handler: " + eOnDisconnected.Message);
          ReportEventError(ce);
          obj.HandleEventError(ce);
        }
      }
    }

    /// <summary>
    /// direction is passed on as a raw int; its values are defined outside this class, not checked
    /// here.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireEndTransfer(int direction) {
      if (OnEndTransfer != null) {
        OdataEndTransferEventArgs e = new OdataEndTransferEventArgs();
        e.Charset = obj.GetCharset();
        e._Direction = direction;
        try {
          OnEndTransfer(this, e);
        } catch (System.Exception eOnEndTransfer) {
          MailException ce = new MailException(eOnEndTransfer, -1, "An unhandled error occurred in the EndTransfer event handler: " + eOnEndTransfer.Message);
          ReportEventError(ce);
          obj.HandleEventError(ce);
        }
      }
    }

    /// <summary>
    /// Raised once per entity name; only the name travels in the args.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireEntity(String name) {
      if (OnEntity != null) {
        OdataEntityEventArgs e = new OdataEntityEventArgs();
        e.Charset = obj.GetCharset();
        e._Name = name;
        try {
          OnEntity(this, e);
        } catch (System.Exception eOnEntity) {
          MailException ce = new MailException(eOnEntity, -1, "An unhandled error occurred in the Entity event handler: " + eOnEntity.Message);
          ReportEventError(ce);
          obj.HandleEventError(ce);
        }
      }
    }

    /// <summary>
    /// Copies the four entry fields into the args as given. None of them are validated or
    /// defaulted, so a null argument reaches the handler as null.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireEntry(String id, String title, String summary, String ETag) {
      if (OnEntry != null) {
        OdataEntryEventArgs e = new OdataEntryEventArgs();
        e.Charset = obj.GetCharset();
        e._Id = id;
        e._Title = title;
        e._Summary = summary;
        e._ETag = ETag;
        try {
          OnEntry(this, e);
        } catch (System.Exception eOnEntry) {
          MailException ce = new MailException(eOnEntry, -1, "An unhandled error occurred in the Entry event handler: " + eOnEntry.Message);
          ReportEventError(ce);
          obj.HandleEventError(ce);
        }
      }
    }

    /// <summary>
    /// Differs from the other Fire methods: a failure in the OnError handler is not passed to
    /// ReportEventError, which would invoke that same failing handler a second time. The wrapped
    /// exception goes straight to obj.HandleEventError instead.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireError(int errorCode, String description) {
      if (OnError != null) {
        OdataErrorEventArgs e = new OdataErrorEventArgs();
        e.Charset = obj.GetCharset();
        e._ErrorCode = errorCode;
        e._Description = description;
        try {
          OnError(this, e);
        } catch (System.Exception eOnError) {
          MailException ce = new MailException(eOnError, -1, "An unhandled error occurred in the Error event handler: " + eOnError.Message);
          obj.HandleEventError(ce);
        }
      }
    }

    /// <summary>
    /// One call per header line, with the field name and value already supplied as separate
    /// strings.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireHeader(String field, String value) {
      if (OnHeader != null) {
        OdataHeaderEventArgs e = new OdataHeaderEventArgs();
        e.Charset = obj.GetCharset();
        e._Field = field;
        e._Value = value;
        try {
          OnHeader(this, e);
        } catch (System.Exception eOnHeader) {
          MailException ce = new MailException(eOnHeader, -1, "An unhandled error occurred in the Header event handler: " + eOnHeader.Message);
          ReportEventError(ce);
          obj.HandleEventError(ce);
        }
      }
    }

    /// <summary>
    /// No level filtering happens here: every call made while a handler is attached reaches the
    /// handler with the level, message and type unchanged.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireLog(int logLevel, String message, String logType) {
      if (OnLog != null) {
        OdataLogEventArgs e = new OdataLogEventArgs();
        e.Charset = obj.GetCharset();
        e._LogLevel = logLevel;
        e._Message = message;
        e._LogType = logType;
        try {
          OnLog(this, e);
        } catch (System.Exception eOnLog) {
          MailException ce = new MailException(eOnLog, -1, "An unhandled error occurred in the Log event handler: " + eOnLog.Message);
          ReportEventError(ce);
          obj.HandleEventError(ce);
        }
      }
    }

    /// <summary>
    /// Carries one schema property per call: its name, type name and nullability, the last as a
    /// plain bool.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireProperty(String name, String typeName, bool nullable) {
      if (OnProperty != null) {
        OdataPropertyEventArgs e = new OdataPropertyEventArgs();
        e.Charset = obj.GetCharset();
        e._Name = name;
        e._TypeName = typeName;
        e._Nullable = nullable;
        try {
          OnProperty(this, e);
        } catch (System.Exception eOnProperty) {
          MailException ce = new MailException(eOnProperty, -1, "An unhandled error occurred in the Property event handler: " + eOnProperty.Message);
          ReportEventError(ce);
          obj.HandleEventError(ce);
        }
      }
    }

    /// <summary>
    /// All six cookie fields, including the secure flag, are handed over unchanged. expires stays a
    /// string, so any date parsing is left to the handler.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireSetCookie(String name, String value, String expires, String domain, String path, bool secure) {
      if (OnSetCookie != null) {
        OdataSetCookieEventArgs e = new OdataSetCookieEventArgs();
        e.Charset = obj.GetCharset();
        e._Name = name;
        e._Value = value;
        e._Expires = expires;
        e._Domain = domain;
        e._Path = path;
        e._Secure = secure;
        try {
          OnSetCookie(this, e);
        } catch (System.Exception eOnSetCookie) {
          MailException ce = new MailException(eOnSetCookie, -1, "An unhandled error occurred in the SetCookie event handler: " + eOnSetCookie.Message);
          ReportEventError(ce);
          obj.HandleEventError(ce);
        }
      }
    }

    /// <summary>
    /// accept is a one-element array used as an in/out slot. accept[0] seeds the args, and after
    /// the handler returns, or throws, the args' value is written back so the caller sees the
    /// decision. Example: the caller passes {false}, a handler that accepts the certificate leaves
    /// {true}. With no handler attached the array is left untouched. With one attached, accept must
    /// hold at least one element, because accept[0] is read unconditionally.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireSSLServerAuthentication(byte[] certEncoded, String certSubject, String certIssuer, String status, bool[] accept) {
      if (OnSSLServerAuthentication != null) {
        OdataSSLServerAuthenticationEventArgs e = new OdataSSLServerAuthenticationEventArgs();
        e.Charset = obj.GetCharset();
        // The encoded certificate is stored as the same array reference the caller passed, not
        // copied here.
        e._CertEncodedB = certEncoded;
        e._CertSubject = certSubject;
        e._CertIssuer = certIssuer;
        e._Status = status;
        e._Accept = accept[0];
        try {
          OnSSLServerAuthentication(this, e);
        } catch (System.Exception eOnSSLServerAuthentication) {
          MailException ce = new MailException(eOnSSLServerAuthentication, -1, "An unhandled error occurred in the SSLServerAuthentication event handler: " + eOnSSLServerAuthentication.Message);
          ReportEventError(ce);
          obj.HandleEventError(ce);
        }
        // Placed after the try/catch so that a handler that sets the decision and then throws
        // still has that decision returned to the caller.
        accept[0] = e._Accept;
      }
    }

    /// <summary>
    /// Reports progress text for the secure connection, one message per call.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireSSLStatus(String message) {
      if (OnSSLStatus != null) {
        OdataSSLStatusEventArgs e = new OdataSSLStatusEventArgs();
        e.Charset = obj.GetCharset();
        e._Message = message;
        try {
          OnSSLStatus(this, e);
        } catch (System.Exception eOnSSLStatus) {
          MailException ce = new MailException(eOnSSLStatus, -1, "An unhandled error occurred in the SSLStatus event handler: " + eOnSSLStatus.Message);
          ReportEventError(ce);
          obj.HandleEventError(ce);
        }
      }
    }

    /// <summary>
    /// Counterpart of FireEndTransfer, carrying the same kind of raw direction value.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireStartTransfer(int direction) {
      if (OnStartTransfer != null) {
        OdataStartTransferEventArgs e = new OdataStartTransferEventArgs();
        e.Charset = obj.GetCharset();
        e._Direction = direction;
        try {
          OnStartTransfer(this, e);
        } catch (System.Exception eOnStartTransfer) {
          MailException ce = new MailException(eOnStartTransfer, -1, "An unhandled error occurred in the StartTransfer event handler: " + eOnStartTransfer.Message);
          ReportEventError(ce);
          obj.HandleEventError(ce);
        }
      }
    }

    /// <summary>
    /// Carries the response status line split into protocol version, numeric code and description.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireStatus(String HTTPVersion, int statusCode, String description) {
      if (OnStatus != null) {
        OdataStatusEventArgs e = new OdataStatusEventArgs();
        e.Charset = obj.GetCharset();
        e._HTTPVersion = HTTPVersion;
        e._StatusCode = statusCode;
        e._Description = description;
        try {
          OnStatus(this, e);
        } catch (System.Exception eOnStatus) {
          MailException ce = new MailException(eOnStatus, -1, "An unhandled error occurred in the Status event handler: " + eOnStatus.Message);
          ReportEventError(ce);
          obj.HandleEventError(ce);
        }
      }
    }

    /// <summary>
    /// bytesTransferred is a long, so counts beyond the int range pass through intact. percentDone
    /// and the text chunk go in unchanged, the chunk as the same byte array the caller passed.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireTransfer(int direction, long bytesTransferred, int percentDone, byte[] text) {
      if (OnTransfer != null) {
        OdataTransferEventArgs e = new OdataTransferEventArgs();
        e.Charset = obj.GetCharset();
        e._Direction = direction;
        e._BytesTransferred = bytesTransferred;
        e._PercentDone = percentDone;
        e._TextB = text;
        try {
          OnTransfer(this, e);
        } catch (System.Exception eOnTransfer) {
          MailException ce = new MailException(eOnTransfer, -1, "An unhandled error occurred in the Transfer event handler: " + eOnTransfer.Message);
          ReportEventError(ce);
          obj.HandleEventError(ce);
        }
      }
    }

    #endregion

    #region Public Events

    /// <summary>
    /// Each event below is paired with its own delegate type, which takes the component as sender
    /// and an event-specific args class. The Fire methods above raise them.
    /// </summary>
    [Description("Fired immediately after a connection completes (or fails).")]
    public event OnConnectedHandler OnConnected;
    public delegate void OnConnectedHandler(object sender, OdataConnectedEventArgs e);

    [Description("Fired when a connection is closed.")]
    public event OnDisconnectedHandler OnDisconnected;
    public delegate void OnDisconnectedHandler(object sender, OdataDisconnectedEventArgs e);

    [Description("Fired when a document finishes transferring.")]
    public event OnEndTransferHandler OnEndTransfer;
    public delegate void OnEndTransferHandler(object sender, OdataEndTransferEventArgs e);

    [Description("Fired once for each entity retrieved.")]
    public event OnEntityHandler OnEntity;
    public delegate void OnEntityHandler(object sender, OdataEntityEventArgs e);

    [Description("Fired once for each entry retrieved.")]
    public event OnEntryHandler OnEntry;
    public delegate void OnEntryHandler(object sender, OdataEntryEventArgs e);

    [Description("Information about errors during data delivery.")]
    public event OnErrorHandler OnError;
    public delegate void OnErrorHandler(object sender, OdataErrorEventArgs e);

    [Description("Fired every time a header line comes in.")]
    public event OnHeaderHandler OnHeader;
    public delegate void OnHeaderHandler(object sender, OdataHeaderEventArgs e);

    [Description("Fires once for each log message.")]
    public event OnLogHandler OnLog;
    public delegate void OnLogHandler(object sender, OdataLogEventArgs e);

    [Description("Fired once for each property found within an entity.")]
    public event OnPropertyHandler OnProperty;
    public delegate void OnPropertyHandler(object sender, OdataPropertyEventArgs e);

    [Description("Fired for every cookie set by the server.")]
    public event OnSetCookieHandler OnSetCookie;
    public delegate void OnSetCookieHandler(object sender, OdataSetCookieEventArgs e);

    [Description("Fired after the server presents its certificate to the client.")]
    public event OnSSLServerAuthenticationHandler OnSSLServerAuthentication;
    public delegate void OnSSLServerAuthenticationHandler(object sender, OdataSSLServerAuthenticationEventArgs e);

    [Description("Shows the progress of the secure connection.")]
    public event OnSSLStatusHandler OnSSLStatus;
    public delegate void OnSSLStatusHandler(object sender, OdataSSLStatusEventArgs e);

    [Description("Fired when a document starts transferring (after the headers).")]
    public event OnStartTransferHandler OnStartTransfer;
    public delegate void OnStartTransferHandler(object sender, OdataStartTransferEventArgs e);

    [Description("Fired when the HTTP status line is received from the server.")]
    public event OnStatusHandler OnStatus;
    public delegate void OnStatusHandler(object sender, OdataStatusEventArgs e);

    [Description("Fired while a document transfers (delivers document).")]
    public event OnTransferHandler OnTransfer;
    public delegate void OnTransferHandler(object sender, OdataTransferEventArgs e);

    /// <summary>
    /// The Completed events belong to the Async methods and all share OdataAsyncCompletedEventArgs.
    /// They are raised on the Task.Run thread that did the work, after the busy marker has been
    /// cleared. On success the args keep their default error fields.
    /// </summary>
    public event OnCreateEntryCompletedHandler CreateEntryCompleted;
    public delegate void OnCreateEntryCompletedHandler(object sender, OdataAsyncCompletedEventArgs e);

    public event OnCustomRequestCompletedHandler CustomRequestCompleted;
    public delegate void OnCustomRequestCompletedHandler(object sender, OdataAsyncCompletedEventArgs e);

    public event OnDeleteEntryCompletedHandler DeleteEntryCompleted;
    public delegate void OnDeleteEntryCompletedHandler(object sender, OdataAsyncCompletedEventArgs e);

    public event OnGetEntryPropertyCompletedHandler GetEntryPropertyCompleted;
    public delegate void OnGetEntryPropertyCompletedHandler(object sender, OdataAsyncCompletedEventArgs e);

    public event OnGetSchemaCompletedHandler GetSchemaCompleted;
    public delegate void OnGetSchemaCompletedHandler(object sender, OdataAsyncCompletedEventArgs e);

    public event OnHasXPathCompletedHandler HasXPathCompleted;
    public delegate void OnHasXPathCompletedHandler(object sender, OdataAsyncCompletedEventArgs e);

    public event OnQueryServiceCompletedHandler QueryServiceCompleted;
    public delegate void OnQueryServiceCompletedHandler(object sender, OdataAsyncCompletedEventArgs e);

    public event OnSetEntryPropertyCompletedHandler SetEntryPropertyCompleted;
    public delegate void OnSetEntryPropertyCompletedHandler(object sender, OdataAsyncCompletedEventArgs e);

    public event OnSetSchemaEntityCompletedHandler SetSchemaEntityCompleted;
    public delegate void OnSetSchemaEntityCompletedHandler(object sender, OdataAsyncCompletedEventArgs e);

    public event OnSetSchemaPropertyCompletedHandler SetSchemaPropertyCompleted;
    public delegate void OnSetSchemaPropertyCompletedHandler(object sender, OdataAsyncCompletedEventArgs e);

    public event OnSetSchemaTypeCompletedHandler SetSchemaTypeCompleted;
    public delegate void OnSetSchemaTypeCompletedHandler(object sender, OdataAsyncCompletedEventArgs e);

    public event OnUpdateEntryCompletedHandler UpdateEntryCompleted;
    public delegate void OnUpdateEntryCompletedHandler(object sender, OdataAsyncCompletedEventArgs e);

    public event OnUpdatePropertyCompletedHandler UpdatePropertyCompleted;
    public delegate void OnUpdatePropertyCompletedHandler(object sender, OdataAsyncCompletedEventArgs e);

    #endregion

    #region Private Methods

    /// <summary>
    /// Turns a wrapped handler failure into an OnError event that carries the exception's code and
    /// description. It does not catch exceptions itself, so an OnError handler that throws here
    /// propagates out of the calling Fire method's catch block before obj.HandleEventError is
    /// reached.
    /// </summary>
    private void ReportEventError (MailException ce) {
      if (OnError != null) {
        OdataErrorEventArgs e = new OdataErrorEventArgs();
        e._ErrorCode = ce.ErrorCode();
        e._Description = ce.GetDescription();
        OnError(this, e);
      }
    }
    #endregion

    #region Internal Implementation

    /// <summary>
    /// The underlying client. Every property, method and Fire method goes through it, and Dispose
    /// releases it. It is assigned only in the string constructor.
    /// </summary>
    private DataServiceClient obj;
    /// <summary>
    /// Lock object created in the string constructor and passed to the client at construction.
    /// </summary>
    private object syncObj;

    /// <summary>
    /// Runtime key. It is null when none has been set or looked up, and after RuntimeLicense has
    /// been assigned "-".
    /// </summary>
    private String rtk;
    /// <summary>
    /// Set to true after the first license check, whatever its outcome, and never set back to
    /// false. That is why each instance runs DoLicenseCheck at most once on a single thread.
    /// </summary>
    private bool rtk_pass;

    /// <summary>
    /// Reads and replaces the client's synchronization object. Assigning it does not update the
    /// syncObj field.
    /// </summary>
    [Description("Gets or sets an object that can be used to synchronize access to this component.")]
    public Object SyncRoot {
      get { return obj.GetSyncRoot(); }
      set { obj.SetSyncRoot(value); }
    }

    object uiContext;
    static System.Reflection.Assembly UIAssembly;
    static bool IsAndroid;
    #endregion // Internal Implementation


      #region Properties

      /// <summary>
      /// Every property follows this shape: a direct call into the client, with any MailException
      /// rethrown as IPWorksOdataException so callers see only the component's exception type.
      /// Nothing is cached in this class, so each read reflects the client's state at that moment.
      /// </summary>
      [Category("OData")]
      [Description("The Authorization string to be sent to the server.")]
      [DefaultValue(@"")]
      public String Authorization {
        get {
          try {
            return obj.GetAuthorization();
          } catch(MailException e) {
            throw new IPWorksOdataException(e);
          }
        }
        set {
          try {
            obj.SetAuthorization(value);
          } catch(MailException e) {
            throw new IPWorksOdataException(e);
          }
        }
      }

      /// <summary>
      /// The client stores the scheme as an int, and the value is cast in both directions without
      /// any range check here. An int that matches no enum name still round-trips, as an undefined
      /// OdataAuthSchemes value.
      /// </summary>
      [Category("OData")]
      [Description("The authentication scheme to use when server authorization is required.")]
      [DefaultValue(OdataAuthSchemes.authBasic)]
      public OdataAuthSchemes AuthScheme {
        get {
          try {
            return (OdataAuthSchemes) obj.GetAuthScheme();
          } catch(MailException e) {
            throw new IPWorksOdataException(e);
          }
        }
        set {
          try {
            obj.SetAuthScheme((int) value);
          } catch(MailException e) {
            throw new IPWorksOdataException(e);
          }
        }
      }

      /// <summary>
      /// Each read wraps the client's AtomFeed in a new AtomChannel, so two reads return distinct
      /// wrapper objects. A null from the client stays null. Setting passes the unwrapped feed, or
      /// null, to SetQueryState.
      /// </summary>
      [Category("OData")]
      [Description("The feed elements of a feed.")]
      public AtomChannel Channel {
        get {
          try {
            AtomFeed retval = obj.GetQueryState();
            return retval == null ? null : new AtomChannel(retval);
          } catch(MailException e) {
            throw new IPWorksOdataException(e);
          }
        }
        set {
          try {
            obj.SetQueryState(value != null ? value.Unwrap() : null);
          } catch(MailException e) {
            throw new IPWorksOdataException(e);
          }
        }
      }
      /// <summary>
      /// Designer hook found by the ShouldSerialize naming convention: Channel is written out only
      /// when it is non-null. The hook calls the getter, so a client error surfaces as
      /// IPWorksOdataException during serialization.
      /// </summary>
      [EditorBrowsable(EditorBrowsableState.Never)]
      private bool ShouldSerializeChannel() { return Channel != null; }

      /// <summary>
      /// Builds a new HTTPCookieList around the client's cookie collection on every read. The false
      /// argument is the same one EntryLinks and EntryProperties pass, while ParsedHeaders passes
      /// true.
      /// </summary>
      [Category("OData")]
      [Description("Collection of cookies.")]
      public HTTPCookieList Cookies {
        get {
          try {
            return new HTTPCookieList(obj.GetCookies(), false);
          } catch(MailException e) {
            throw new IPWorksOdataException(e);
          }
        }
      }

      [Category("OData")]
      [Description("The Author of the current entry in an OData feed.")]
      [DefaultValue(@"")]
      public String EntryAuthor {
        get {
          try {
            return obj.GetCurrentEntryName();
          } catch(MailException e) {
            throw new IPWorksOdataException(e);
          }
        }
        set {
          try {
            obj.SetCurrentEntryName(value);
          } catch(MailException e) {
            throw new IPWorksOdataException(e);
          }
        }
      }

      /// <summary>
      /// Read-only: there is no setter, so the count comes only from the client.
      /// </summary>
      [Category("OData")]
      [Description("The number of entries contained within an OData feed.")]
      [DefaultValue(0)]
      public int EntryCount {
        get {
          try {
            return obj.GetEntryCount();
          } catch(MailException e) {
            throw new IPWorksOdataException(e);
          }
        }
      }

      /// <summary>
      /// The value goes to SetCurrentEntryEtag as given, with no quoting or validation in this
      /// class.
      /// </summary>
      [Category("OData")]
      [Description("The ETag of the current entry in an OData feed.")]
      [DefaultValue(@"")]
      public String EntryETag {
        get {
          try {
            return obj.GetCurrentEntryEtag();
          } catch(MailException e) {
            throw new IPWorksOdataException(e);
          }
        }
        set {
          try {
            obj.SetCurrentEntryEtag(value);
          } catch(MailException e) {
            throw new IPWorksOdataException(e);
          }
        }
      }

      [Category("OData")]
      [Description("The ID of the current entry in an OData feed.")]
      [DefaultValue(@"")]
      public String EntryId {
        get {
          try {
            return obj.GetCurrentEntryId();
          } catch(MailException e) {
            throw new IPWorksOdataException(e);
          }
        }
        set {
          try {
            obj.SetCurrentEntryId(value);
          } catch(MailException e) {
            throw new IPWorksOdataException(e);
          }
        }
      }

      /// <summary>
      /// Its DefaultValue is -1, while the schema index properties declare 0. Setting goes straight
      /// to SetEntryIndex, so any range check is made by the client and reaches callers as
      /// IPWorksOdataException.
      /// </summary>
      [Category("OData")]
      [Description("The index of the current entry in an OData feed.")]
      [DefaultValue(-1)]
      public int EntryIndex {
        get {
          try {
            return obj.GetEntryIndex();
          } catch(MailException e) {
            throw new IPWorksOdataException(e);
          }
        }
        set {
          try {
            obj.SetEntryIndex(value);
          } catch(MailException e) {
            throw new IPWorksOdataException(e);
          }
        }
      }

      /// <summary>
      /// Built fresh from GetCurrentEntryLinks on every read; the property itself has no setter.
      /// </summary>
      [Category("OData")]
      [Description("A collection of links in the current OData entry.")]
      public ODataEntryLinkList EntryLinks {
        get {
          try {
            return new ODataEntryLinkList(obj.GetCurrentEntryLinks(), false);
          } catch(MailException e) {
            throw new IPWorksOdataException(e);
          }
        }
      }

      /// <summary>
      /// Same construction as EntryLinks, over GetCurrentEntryProperties, with the same false
      /// argument.
      /// </summary>
      [Category("OData")]
      [Description("A collection of elements in the current OData entry.")]
      public ODataEntryPropertyList EntryProperties {
        get {
          try {
            return new ODataEntryPropertyList(obj.GetCurrentEntryProperties(), false);
          } catch(MailException e) {
            throw new IPWorksOdataException(e);
          }
        }
      }

      [Category("OData")]
      [Description("The Summary of the current entry in an OData feed.")]
      [DefaultValue(@"")]
      public String EntrySummary {
        get {
          try {
            return obj.GetCurrentEntryType();
          } catch(MailException e) {
            throw new IPWorksOdataException(e);
          }
        }
        set {
          try {
            obj.SetCurrentEntryType(value);
          } catch(MailException e) {
            throw new IPWorksOdataException(e);
          }
        }
      }

      [Category("OData")]
      [Description("The Title of the current entry in an OData feed.")]
      [DefaultValue(@"")]
      public String EntryTitle {
        get {
          try {
            return obj.GetCurrentEntryEditLink();
          } catch(MailException e) {
            throw new IPWorksOdataException(e);
          }
        }
        set {
          try {
            obj.SetCurrentEntryEditLink(value);
          } catch(MailException e) {
            throw new IPWorksOdataException(e);
          }
        }
      }

      /// <summary>
      /// Read and written through the client's current-entry type-name accessors, with the value
      /// unchanged.
      /// </summary>
      [Category("OData")]
      [Description("The entry category or type.")]
      [DefaultValue(@"")]
      public String EntryType {
        get {
          try {
            return obj.GetCurrentEntryTypeName();
          } catch(MailException e) {
            throw new IPWorksOdataException(e);
          }
        }
        set {
          try {
            obj.SetCurrentEntryTypeName(value);
          } catch(MailException e) {
            throw new IPWorksOdataException(e);
          }
        }
      }

      /// <summary>
      /// Read-only, unlike the neighbouring Entry properties, which all have setters.
      /// </summary>
      [Category("OData")]
      [Description("The Date-Time when current entry in an OData feed was updated.")]
      [DefaultValue(@"")]
      public String EntryUpdated {
        get {
          try {
            return obj.GetCurrentEntryMediaResource();
          } catch(MailException e) {
            throw new IPWorksOdataException(e);
          }
        }
      }

      /// <summary>
      /// Writes the raw XML straight into the client through SetCurrentEntryContentSource. No
      /// parsing or validation happens in this class.
      /// </summary>
      [Category("OData")]
      [Description("The raw XML of the current entry in an OData feed.")]
      [DefaultValue(@"")]
      public String EntryXML {
        get {
          try {
            return obj.GetCurrentEntryContentSource();
          } catch(MailException e) {
            throw new IPWorksOdataException(e);
          }
        }
        set {
          try {
            obj.SetCurrentEntryContentSource(value);
          } catch(MailException e) {
            throw new IPWorksOdataException(e);
          }
        }
      }

      /// <summary>
      /// Same wrap and unwrap pattern as Channel: a new Firewall around the client's
      /// FirewallSettings on each read, and the unwrapped settings, or null, on write.
      /// </summary>
      [Category("OData")]
      [Description("A set of properties related to firewall access.")]
      public Firewall Firewall {
        get {
          try {
            FirewallSettings retval = obj.GetFirewall();
            return retval == null ? null : new Firewall(retval);
          } catch(MailException e) {
            throw new IPWorksOdataException(e);
          }
        }
        set {
          try {
            obj.SetFirewall(value != null ? value.Unwrap() : null);
          } catch(MailException e) {
            throw new IPWorksOdataException(e);
          }
        }
      }
      /// <summary>
      /// Firewall is serialized only when its getter returns a non-null value.
      /// </summary>
      [EditorBrowsable(EditorBrowsableState.Never)]
      private bool ShouldSerializeFirewall() { return Firewall != null; }

      /// <summary>
      /// Read-only client state. The Async methods do not consult it; their busy marker is
      /// asyncMethodName.
      /// </summary>
      [Category("OData")]
      [Description("The current status of the component.")]
      [DefaultValue(true)]
      public bool Idle {
        get {
          try {
            return obj.IsIdle();
          } catch(MailException e) {
            throw new IPWorksOdataException(e);
          }
        }
      }

      [Category("OData")]
      [Description("The name of the local host or user-assigned IP interface through which connections are initiated or accepted.")]
      [DefaultValue(@"")]
      public String LocalHost {
        get {
          try {
            return obj.GetLocalHost();
          } catch(MailException e) {
            throw new IPWorksOdataException(e);
          }
        }
        set {
          try {
            obj.SetLocalHost(value);
          } catch(MailException e) {
            throw new IPWorksOdataException(e);
          }
        }
      }

      /// <summary>
      /// Cast to and from int just as AuthScheme is. The odAuto default shown in DefaultValue comes
      /// from the enum.
      /// </summary>
      [Category("OData")]
      [Description("The OData Version.")]
      [DefaultValue(OdataODataVersions.odAuto)]
      public OdataODataVersions ODataVersion {
        get {
          try {
            return (OdataODataVersions) obj.GetConfiguredVersion();
          } catch(MailException e) {
            throw new IPWorksOdataException(e);
          }
        }
        set {
          try {
            obj.SetConfiguredVersion((int) value);
          } catch(MailException e) {
            throw new IPWorksOdataException(e);
          }
        }
      }

      /// <summary>
      /// Passed to the client as one string. No splitting or line formatting happens here.
      /// </summary>
      [Category("OData")]
      [Description("Other headers as determined by the user (optional).")]
      [DefaultValue(@"")]
      public String OtherHeaders {
        get {
          try {
            return obj.GetOtherHeaders();
          } catch(MailException e) {
            throw new IPWorksOdataException(e);
          }
        }
        set {
          try {
            obj.SetOtherHeaders(value);
          } catch(MailException e) {
            throw new IPWorksOdataException(e);
          }
        }
      }

      /// <summary>
      /// Stored in the client through SetCustomQueryString exactly as given.
      /// </summary>
      [Category("OData")]
      [Description("Additional Query Options to be used when querying a service.")]
      [DefaultValue(@"")]
      public String OtherQueryOptions {
        get {
          try {
            return obj.GetCustomQueryString();
          } catch(MailException e) {
            throw new IPWorksOdataException(e);
          }
        }
        set {
          try {
            obj.SetCustomQueryString(value);
          } catch(MailException e) {
            throw new IPWorksOdataException(e);
          }
        }
      }

      /// <summary>
      /// Rebuilt from GetResponseHeaders on every read, so it shows whatever response headers the
      /// client holds at that moment. It passes true where Cookies passes false.
      /// </summary>
      [Category("OData")]
      [Description("Collection of headers returned from the last request.")]
      public HeaderList ParsedHeaders {
        get {
          try {
            return new HeaderList(obj.GetResponseHeaders(), true);
          } catch(MailException e) {
            throw new IPWorksOdataException(e);
          }
        }
      }

      [Category("OData")]
      [Description("A password if authentication is to be used.")]
      [DefaultValue(@"")]
      public String Password {
        get {
          try {
            return obj.GetPassword();
          } catch(MailException e) {
            throw new IPWorksOdataException(e);
          }
        }
        set {
          try {
            obj.SetPassword(value);
          } catch(MailException e) {
            throw new IPWorksOdataException(e);
          }
        }
      }

      /// <summary>
      /// Same wrap and unwrap pattern as Firewall, over the client's ProxyConfiguration.
      /// </summary>
      [Category("OData")]
      [Description("A set of properties related to proxy access.")]
      public Proxy Proxy {
        get {
          try {
            ProxyConfiguration retval = obj.GetProxySettings();
            return retval == null ? null : new Proxy(retval);
          } catch(MailException e) {
            throw new IPWorksOdataException(e);
          }
        }
        set {
          try {
            obj.SetProxySettings(value != null ? value.Unwrap() : null);
          } catch(MailException e) {
            throw new IPWorksOdataException(e);
          }
        }
      }
      /// <summary>
      /// Proxy is serialized only when its getter returns a non-null value.
      /// </summary>
      [EditorBrowsable(EditorBrowsableState.Never)]
      private bool ShouldSerializeProxy() { return Proxy != null; }

      /// <summary>
      /// The filter expression is handed to the client verbatim; this class does no escaping or
      /// syntax check.
      /// </summary>
      [Category("OData")]
      [Description("Selects only the entries that satisfy the specified filter (expression).")]
      [DefaultValue(@"")]
      public String QueryFilter {
        get {
          try {
            return obj.GetFilterExpression();
          } catch(MailException e) {
            throw new IPWorksOdataException(e);
          }
        }
        set {
          try {
            obj.SetFilterExpression(value);
          } catch(MailException e) {
            throw new IPWorksOdataException(e);
          }
        }
      }

      /// <summary>
      /// Handed to the client verbatim, like QueryFilter.
      /// </summary>
      [Category("OData")]
      [Description("The value used to order entries when querying a service.")]
      [DefaultValue(@"")]
      public String QueryOrderBy {
        get {
          try {
            return obj.GetOrderByExpression();
          } catch(MailException e) {
            throw new IPWorksOdataException(e);
          }
        }
        set {
          try {
            obj.SetOrderByExpression(value);
          } catch(MailException e) {
            throw new IPWorksOdataException(e);
          }
        }
      }

      /// <summary>
      /// Handed to the client verbatim, like QueryFilter.
      /// </summary>
      [Category("OData")]
      [Description("Selects only the specified properties to be returned in an entry when querying a service.")]
      [DefaultValue(@"")]
      public String QuerySelect {
        get {
          try {
            return obj.GetSelectExpression();
          } catch(MailException e) {
            throw new IPWorksOdataException(e);
          }
        }
        set {
          try {
            obj.SetSelectExpression(value);
          } catch(MailException e) {
            throw new IPWorksOdataException(e);
          }
        }
      }

      /// <summary>
      /// Typed as a string rather than an int, with an empty default. Both "" and "10" pass through
      /// as text, because this class does no numeric parsing.
      /// </summary>
      [Category("OData")]
      [Description("The number of entries to skip when querying a service.")]
      [DefaultValue(@"")]
      public String QuerySkip {
        get {
          try {
            return obj.GetSkipCount();
          } catch(MailException e) {
            throw new IPWorksOdataException(e);
          }
        }
        set {
          try {
            obj.SetSkipCount(value);
          } catch(MailException e) {
            throw new IPWorksOdataException(e);
          }
        }
      }

      /// <summary>
      /// Readable and writable, and both directions go straight to the client's skip-token
      /// accessors.
      /// </summary>
      [Category("OData")]
      [Description("Token given by an OData server when the last query result collection is too large.")]
      [DefaultValue(@"")]
      public String QuerySkipToken {
        get {
          try {
            return obj.GetSkipToken();
          } catch(MailException e) {
            throw new IPWorksOdataException(e);
          }
        }
        set {
          try {
            obj.SetSkipToken(value);
          } catch(MailException e) {
            throw new IPWorksOdataException(e);
          }
        }
      }

      /// <summary>
      /// String-typed like QuerySkip, so a value such as "5" is passed on as text, not as a number.
      /// </summary>
      [Category("OData")]
      [Description("Selects the first N entries when querying a service.")]
      [DefaultValue(@"")]
      public String QueryTop {
        get {
          try {
            return obj.GetTopCount();
          } catch(MailException e) {
            throw new IPWorksOdataException(e);
          }
        }
        set {
          try {
            obj.SetTopCount(value);
          } catch(MailException e) {
            throw new IPWorksOdataException(e);
          }
        }
      }

      [Category("OData")]
      [Description("The Resource Path of an OData service.")]
      [DefaultValue(@"")]
      public String ResourcePath {
        get {
          try {
            return obj.GetResourcePath();
          } catch(MailException e) {
            throw new IPWorksOdataException(e);
          }
        }
        set {
          try {
            obj.SetResourcePath(value);
          } catch(MailException e) {
            throw new IPWorksOdataException(e);
          }
        }
      }

      /// <summary>
      /// Wraps GetCurrentNavigationProperty in a new ODataSchemaAssociation on each read, or
      /// returns null. There is no setter, so this property only views client state.
      /// </summary>
      [Category("OData")]
      [Description("The navigation properties and their corresponding associations contained within an entity of a service schema.")]
      public ODataSchemaAssociation SchemaAssociation {
        get {
          try {
            Association2 retval = obj.GetCurrentNavigationProperty();
            return retval == null ? null : new ODataSchemaAssociation(retval);
          } catch(MailException e) {
            throw new IPWorksOdataException(e);
          }
        }
      }
      /// <summary>
      /// Returns a constant false, so designers do not persist this read-only schema view.
      /// </summary>
      [EditorBrowsable(EditorBrowsableState.Never)]
      private bool ShouldSerializeSchemaAssociation() { return false; }

      [Category("OData")]
      [Description("The number of navigation properties contained within an OData schema entity.")]
      [DefaultValue(0)]
      public int SchemaAssociationCount {
        get {
          try {
            return obj.GetNavigationPropertyCount();
          } catch(MailException e) {
            throw new IPWorksOdataException(e);
          }
        }
      }

      /// <summary>
      /// Setting goes straight to SetNavigationPropertyIndex; this class checks no range against
      /// SchemaAssociationCount.
      /// </summary>
      [Category("OData")]
      [Description("The index of the current navigation property in an OData schema entity.")]
      [DefaultValue(0)]
      public int SchemaAssociationIndex {
        get {
          try {
            return obj.GetNavigationPropertyIndex();
          } catch(MailException e) {
            throw new IPWorksOdataException(e);
          }
        }
        set {
          try {
            obj.SetNavigationPropertyIndex(value);
          } catch(MailException e) {
            throw new IPWorksOdataException(e);
          }
        }
      }

      /// <summary>
      /// Wraps the client's current EntitySet in a new ODataSchemaEntity, or returns null.
      /// </summary>
      [Category("OData")]
      [Description("The entities contained within a service schema.")]
      public ODataSchemaEntity SchemaEntity {
        get {
          try {
            EntitySet retval = obj.GetCurrentEntitySet();
            return retval == null ? null : new ODataSchemaEntity(retval);
          } catch(MailException e) {
            throw new IPWorksOdataException(e);
          }
        }
      }
      [EditorBrowsable(EditorBrowsableState.Never)]
      private bool ShouldSerializeSchemaEntity() { return false; }

      [Category("OData")]
      [Description("The number of entities contained within an OData schema.")]
      [DefaultValue(0)]
      public int SchemaEntityCount {
        get {
          try {
            return obj.GetEntitySetCount();
          } catch(MailException e) {
            throw new IPWorksOdataException(e);
          }
        }
      }

      /// <summary>
      /// Setting goes straight to SetEntitySetIndex; this class checks no range against
      /// SchemaEntityCount.
      /// </summary>
      [Category("OData")]
      [Description("The index of the current entity in an OData schema.")]
      [DefaultValue(0)]
      public int SchemaEntityIndex {
        get {
          try {
            return obj.GetEntitySetIndex();
          } catch(MailException e) {
            throw new IPWorksOdataException(e);
          }
        }
        set {
          try {
            obj.SetEntitySetIndex(value);
          } catch(MailException e) {
            throw new IPWorksOdataException(e);
          }
        }
      }

      /// <summary>
      /// Returns the array the client provides. DefaultValue(null) marks null as the designer
      /// default.
      /// </summary>
      [Category("OData")]
      [Description("The keys of a schema entity.")]
      [DefaultValue(null)]
      public string[] SchemaKeys {
        get {
          try {
            return obj.GetCurrentEntityKeys();
          } catch(MailException e) {
            throw new IPWorksOdataException(e);
          }
        }
      }

      /// <summary>
      /// Wraps GetCurrentEntityProperty in a new ODataSchemaProperty, or returns null.
      /// </summary>
      [Category("OData")]
      [Description("The properties contained within an entity of a service schema.")]
      public ODataSchemaProperty SchemaProperty {
        get {
          try {
            // The namespace qualification is required: inside this class the simple name
            // SchemaProperty resolves to the property being declared, not to the client's type.
            Asn1Codec.SchemaProperty retval = obj.GetCurrentEntityProperty();
            return retval == null ? null : new ODataSchemaProperty(retval);
          } catch(MailException e) {
            throw new IPWorksOdataException(e);
          }
        }
      }
      [EditorBrowsable(EditorBrowsableState.Never)]
      private bool ShouldSerializeSchemaProperty() { return false; }

      [Category("OData")]
      [Description("The number of properties contained within an OData schema entity.")]
      [DefaultValue(0)]
      public int SchemaPropertyCount {
        get {
          try {
            return obj.GetEntityPropertyCount();
          } catch(MailException e) {
            throw new IPWorksOdataException(e);
          }
        }
      }

      /// <summary>
      /// Setting goes straight to SetEntityPropertyIndex; this class checks no range against
      /// SchemaPropertyCount.
      /// </summary>
      [Category("OData")]
      [Description("The index of the current property in an OData schema entity.")]
      [DefaultValue(0)]
      public int SchemaPropertyIndex {
        get {
          try {
            return obj.GetEntityPropertyIndex();
          } catch(MailException e) {
            throw new IPWorksOdataException(e);
          }
        }
        set {
          try {
            obj.SetEntityPropertyIndex(value);
          } catch(MailException e) {
            throw new IPWorksOdataException(e);
          }
        }
      }

      /// <summary>
      /// Reuses ODataSchemaProperty as its wrapper type, but reads GetCurrentComplexProperty
      /// instead of GetCurrentEntityProperty.
      /// </summary>
      [Category("OData")]
      [Description("The fields (properties) contained within a complex type.")]
      public ODataSchemaProperty SchemaTypeField {
        get {
          try {
            Asn1Codec.SchemaProperty retval = obj.GetCurrentComplexProperty();
            return retval == null ? null : new ODataSchemaProperty(retval);
          } catch(MailException e) {
            throw new IPWorksOdataException(e);
          }
        }
      }
      [EditorBrowsable(EditorBrowsableState.Never)]
      private bool ShouldSerializeSchemaTypeField() { return false; }

      [Category("OData")]
      [Description("The number of properties contained within an OData schema complex type.")]
      [DefaultValue(0)]
      public int SchemaTypeFieldCount {
        get {
          try {
            return obj.GetComplexPropertyCount();
          } catch(MailException e) {
            throw new IPWorksOdataException(e);
          }
        }
      }

      /// <summary>
      /// Setting goes straight to SetComplexPropertyIndex; this class checks no range against
      /// SchemaTypeFieldCount.
      /// </summary>
      [Category("OData")]
      [Description("The index of the current field (property) in an OData schema complex type.")]
      [DefaultValue(0)]
      public int SchemaTypeFieldIndex {
        get {
          try {
            return obj.GetComplexPropertyIndex();
          } catch(MailException e) {
            throw new IPWorksOdataException(e);
          }
        }
        set {
          try {
            obj.SetComplexPropertyIndex(value);
          } catch(MailException e) {
            throw new IPWorksOdataException(e);
          }
        }
      }

      [Category("OData")]
      [Description("The root URI of an OData service.")]
      [DefaultValue(@"")]
      public String ServiceRootURI {
        get {
          try {
            return obj.GetServiceRootUri();
          } catch(MailException e) {
            throw new IPWorksOdataException(e);
          }
        }
        set {
          try {
            obj.SetServiceRootUri(value);
          } catch(MailException e) {
            throw new IPWorksOdataException(e);
          }
        }
      }

      /// <summary>
      /// Wrap pattern over the client's Certificate2 through the GetSslCertificate and
      /// SetSslCertificate pair. Setting null passes null.
      /// </summary>
      [Category("OData")]
      [Description("Instructs the component to unconditionally accept the server certificate that matches the supplied certificate.")]
      public Certificate SSLAcceptServerCert {
        get {
          try {
            Certificate2 retval = obj.GetSslCertificate();
            return retval == null ? null : new Certificate(retval);
          } catch(MailException e) {
            throw new IPWorksOdataException(e);
          }
        }
        set {
          try {
            obj.SetSslCertificate(value != null ? value.Unwrap() : null);
          } catch(MailException e) {
            throw new IPWorksOdataException(e);
          }
        }
      }
      [EditorBrowsable(EditorBrowsableState.Never)]
      private bool ShouldSerializeSSLAcceptServerCert() { return SSLAcceptServerCert != null; }

      /// <summary>
      /// Backed by the client's GetState and SetState pair, with the same Certificate wrapping as
      /// SSLAcceptServerCert.
      /// </summary>
      [Category("OData")]
      [Description("The certificate to be used during SSL negotiation.")]
      public Certificate SSLCert {
        get {
          try {
            Certificate2 retval = obj.GetState();
            return retval == null ? null : new Certificate(retval);
          } catch(MailException e) {
            throw new IPWorksOdataException(e);
          }
        }
        set {
          try {
            obj.SetState(value != null ? value.Unwrap() : null);
          } catch(MailException e) {
            throw new IPWorksOdataException(e);
          }
        }
      }
      [EditorBrowsable(EditorBrowsableState.Never)]
      private bool ShouldSerializeSSLCert() { return SSLCert != null; }

      /// <summary>
      /// Read-only, and its ShouldSerialize hook returns false, so designers do not persist it.
      /// </summary>
      [Category("OData")]
      [Description("The server certificate for the last established connection.")]
      public Certificate SSLServerCert {
        get {
          try {
            Certificate2 retval = obj.GetServerCertificate();
            return retval == null ? null : new Certificate(retval);
          } catch(MailException e) {
            throw new IPWorksOdataException(e);
          }
        }
      }
      [EditorBrowsable(EditorBrowsableState.Never)]
      private bool ShouldSerializeSSLServerCert() { return false; }

      /// <summary>
      /// The DefaultValue of 60 matches the value the constructor sets in the client.
      /// </summary>
      [Category("OData")]
      [Description("A timeout for the component.")]
      [DefaultValue(60)]
      public int Timeout {
        get {
          try {
            return obj.GetTimeoutCount();
          } catch(MailException e) {
            throw new IPWorksOdataException(e);
          }
        }
        set {
          try {
            obj.SetTimeoutCount(value);
          } catch(MailException e) {
            throw new IPWorksOdataException(e);
          }
        }
      }

      /// <summary>
      /// Raw response bytes, as the client returns them.
      /// </summary>
      [Category("OData")]
      [Description("The contents of the last response from the server.")]
      public byte[] TransferredDataB {
        get {
          try {
            return obj.GetTransferredData();
          } catch(MailException e) {
            throw new IPWorksOdataException(e);
          }
        }
      }

      /// <summary>
      /// Decodes the same bytes with the client's current charset on every read, so a charset
      /// change between two reads can change the resulting text.
      /// </summary>
      [Category("OData")]
      [Description("The contents of the last response from the server.")]
      [DefaultValue(@"")]
      public String TransferredData {
        get {
          try {
            return TextCodec.GetString(obj.GetTransferredData(), obj.GetCharset());
          } catch(MailException e) {
            throw new IPWorksOdataException(e);
          }
        }
      }

      [Category("OData")]
      [Description("A user name if authentication is to be used.")]
      [DefaultValue(@"")]
      public String User {
        get {
          try {
            return obj.GetUsername();
          } catch(MailException e) {
            throw new IPWorksOdataException(e);
          }
        }
        set {
          try {
            obj.SetUsername(value);
          } catch(MailException e) {
            throw new IPWorksOdataException(e);
          }
        }
      }
      #endregion

      #region Methods

      /// <summary>
      /// Four keys are answered locally, before any license check or client call: NodeID,
      /// BuildInfo, MajorVersion and LicenseInfo. The comparison is exact and case-sensitive, so
      /// "buildinfo" falls through to obj.Config. Every other string first triggers the one-time
      /// license check and then goes to the client, whose errors are rethrown as
      /// IPWorksOdataException.
      /// </summary>
      public String Config(string configurationString) {
        if (configurationString == "NodeID")
          return NodeIdentity.GetNodeId();
        else if (configurationString == "BuildInfo")
          return "20.0.8131";
        else if (configurationString == "MajorVersion")
          return "20";
        else if (configurationString == "LicenseInfo")
          return LicenseManager.GetLicenseInfo(81, typeof(Odata), rtk, "");

        // Lazy license check shared by every operation: the first call made while rtk_pass is
        // false runs it, and setting the flag here keeps later calls from repeating it.
        if (!rtk_pass) {
          DoLicenseCheck();
          rtk_pass = true;
        }
        try {
          return obj.Config(configurationString);
        } catch(MailException e) {
          throw new IPWorksOdataException(e);
        }
      }

      /// <summary>
      /// Synchronous methods do not consult asyncMethodName, so one of them can be called while an
      /// Async operation is still pending.
      /// </summary>
      public void CreateEntry() {
        if (!rtk_pass) {
            DoLicenseCheck();
            rtk_pass = true;
        }
        try {
          obj.AddEntry();
        } catch(MailException e) {
          throw new IPWorksOdataException(e);
        }
      }

      /// <summary>
      /// Every Async method follows this pattern. The license check and the busy test run on the
      /// caller's thread. While QueryServiceAsync is pending, for example, this call throws
      /// InvalidOperationException with "The previous call to 'QueryServiceAsync' has not yet
      /// completed." The work then runs through Task.Run. A MailException is captured rather than
      /// rethrown, so the Task completes normally and the error shows only in the Completed event's
      /// code and description.
      /// </summary>
      public Task CreateEntryAsync() {
        if (!rtk_pass) { DoLicenseCheck(); rtk_pass = true; }
        if (asyncMethodName.Length > 0) {
          throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
        }
        // Claimed before Task.Run, so the slot is already taken when this method returns the Task.
        this.asyncMethodName = "CreateEntryAsync";
        return Task.Run(() => {
          MailException exc = null;
          try {
            obj.AddEntry();
            // Returning inside try still runs the finally block, which clears the marker and
            // raises the Completed event.
            return;
          } catch(MailException e) {
            exc = e;
            return;
          } finally {
            // Cleared before the Completed handler runs, so that handler may start another Async
            // call. An exception thrown by the handler escapes the finally block and faults the
            // returned Task.
            this.asyncMethodName = "";
            // Raised after both success and failure. The error fields are filled only when a
            // MailException was captured.
            if (CreateEntryCompleted != null) {
              var args = new OdataAsyncCompletedEventArgs();
              if (exc != null) {
                args._ErrorCode = exc.ErrorCode();
                args._Description = exc.GetDescription();
              }
              CreateEntryCompleted(this, args);
            }
          }
        }
        );
      }

      /// <summary>
      /// The method, URL and body go to ExecuteRequest as given; this class validates neither the
      /// HTTP verb nor the URL.
      /// </summary>
      public void CustomRequest(String HTTPMethod, String URL, String postData) {
        if (!rtk_pass) {
            DoLicenseCheck();
            rtk_pass = true;
        }
        try {
          obj.ExecuteRequest(HTTPMethod, URL, postData);
        } catch(MailException e) {
          throw new IPWorksOdataException(e);
        }
      }

      /// <summary>
      /// The lambda captures the three arguments, so the worker thread uses the values passed at
      /// call time.
      /// </summary>
      public Task CustomRequestAsync(String HTTPMethod, String URL, String postData) {
        if (!rtk_pass) { DoLicenseCheck(); rtk_pass = true; }
        if (asyncMethodName.Length > 0) {
          throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
        }
        this.asyncMethodName = "CustomRequestAsync";
        return Task.Run(() => {
          MailException exc = null;
          try {
            obj.ExecuteRequest(HTTPMethod, URL, postData);
            return;
          } catch(MailException e) {
            exc = e;
            return;
          } finally {
            this.asyncMethodName = "";
            if (CustomRequestCompleted != null) {
              var args = new OdataAsyncCompletedEventArgs();
              if (exc != null) {
                args._ErrorCode = exc.ErrorCode();
                args._Description = exc.GetDescription();
              }
              CustomRequestCompleted(this, args);
            }
          }
        }
        );
      }

      /// <summary>
      /// Delegates to the client's DeleteEntry after the one-time license check.
      /// </summary>
      public void DeleteEntry() {
        if (!rtk_pass) {
            DoLicenseCheck();
            rtk_pass = true;
        }
        try {
          obj.DeleteEntry();
        } catch(MailException e) {
          throw new IPWorksOdataException(e);
        }
      }

      /// <summary>
      /// Same pattern as CreateEntryAsync, around DeleteEntry.
      /// </summary>
      public Task DeleteEntryAsync() {
        if (!rtk_pass) { DoLicenseCheck(); rtk_pass = true; }
        if (asyncMethodName.Length > 0) {
          throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
        }
        this.asyncMethodName = "DeleteEntryAsync";
        return Task.Run(() => {
          MailException exc = null;
          try {
            obj.DeleteEntry();
            return;
          } catch(MailException e) {
            exc = e;
            return;
          } finally {
            this.asyncMethodName = "";
            if (DeleteEntryCompleted != null) {
              var args = new OdataAsyncCompletedEventArgs();
              if (exc != null) {
                args._ErrorCode = exc.ErrorCode();
                args._Description = exc.GetDescription();
              }
              DeleteEntryCompleted(this, args);
            }
          }
        }
        );
      }

      /// <summary>
      /// Resolves XPath through GetValueByPath and returns the client's string unchanged.
      /// </summary>
      public string GetEntryProperty(String XPath) {
        if (!rtk_pass) {
            DoLicenseCheck();
            rtk_pass = true;
        }
        try {
          return obj.GetValueByPath(XPath);
        } catch(MailException e) {
          throw new IPWorksOdataException(e);
        }
      }

      /// <summary>
      /// Unlike the void Async methods, this one produces a value. retval stays null when the
      /// client throws, so check a null result against the GetEntryPropertyCompleted args.
      /// </summary>
      public Task<string> GetEntryPropertyAsync(String XPath) {
        if (!rtk_pass) { DoLicenseCheck(); rtk_pass = true; }
        if (asyncMethodName.Length > 0) {
          throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
        }
        this.asyncMethodName = "GetEntryPropertyAsync";
        return Task.Run(() => {
          MailException exc = null;
          String retval = null;
          try {
            retval = obj.GetValueByPath(XPath);
          } catch(MailException e) {
            exc = e;
          } finally {
            this.asyncMethodName = "";
            if (GetEntryPropertyCompleted != null) {
              var args = new OdataAsyncCompletedEventArgs();
              if (exc != null) {
                args._ErrorCode = exc.ErrorCode();
                args._Description = exc.GetDescription();
              }
              GetEntryPropertyCompleted(this, args);
            }
          }
          // Runs after the finally block, so GetEntryPropertyCompleted has already been raised by
          // the time the Task's result is available.
          return retval;
        }
        );
      }

      /// <summary>
      /// Delegates to FetchMetadata after the one-time license check.
      /// </summary>
      public void GetSchema() {
        if (!rtk_pass) {
            DoLicenseCheck();
            rtk_pass = true;
        }
        try {
          obj.FetchMetadata();
        } catch(MailException e) {
          throw new IPWorksOdataException(e);
        }
      }

      public Task GetSchemaAsync() {
        if (!rtk_pass) { DoLicenseCheck(); rtk_pass = true; }
        if (asyncMethodName.Length > 0) {
          throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
        }
        this.asyncMethodName = "GetSchemaAsync";
        return Task.Run(() => {
          MailException exc = null;
          try {
            obj.FetchMetadata();
            return;
          } catch(MailException e) {
            exc = e;
            return;
          } finally {
            this.asyncMethodName = "";
            if (GetSchemaCompleted != null) {
              var args = new OdataAsyncCompletedEventArgs();
              if (exc != null) {
                args._ErrorCode = exc.ErrorCode();
                args._Description = exc.GetDescription();
              }
              GetSchemaCompleted(this, args);
            }
          }
        }
        );
      }

      /// <summary>
      /// Returns the client's answer from HasXmlPath for the given XPath.
      /// </summary>
      public bool HasXPath(String XPath) {
        if (!rtk_pass) {
            DoLicenseCheck();
            rtk_pass = true;
        }
        try {
          return obj.HasXmlPath(XPath);
        } catch(MailException e) {
          throw new IPWorksOdataException(e);
        }
      }

      /// <summary>
      /// A failure yields false, the same result as a path that is absent; only the
      /// HasXPathCompleted args tell the two apart.
      /// </summary>
      public Task<bool> HasXPathAsync(String XPath) {
        if (!rtk_pass) { DoLicenseCheck(); rtk_pass = true; }
        if (asyncMethodName.Length > 0) {
          throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
        }
        this.asyncMethodName = "HasXPathAsync";
        return Task.Run(() => {
          MailException exc = null;
          bool retval = false;
          try {
            retval = obj.HasXmlPath(XPath);
          } catch(MailException e) {
            exc = e;
          } finally {
            this.asyncMethodName = "";
            if (HasXPathCompleted != null) {
              var args = new OdataAsyncCompletedEventArgs();
              if (exc != null) {
                args._ErrorCode = exc.ErrorCode();
                args._Description = exc.GetDescription();
              }
              HasXPathCompleted(this, args);
            }
          }
          return retval;
        }
        );
      }

      /// <summary>
      /// Runs ExecuteQuery against the client's state as it stands at the moment of the call.
      /// </summary>
      public void QueryService() {
        if (!rtk_pass) {
            DoLicenseCheck();
            rtk_pass = true;
        }
        try {
          obj.ExecuteQuery();
        } catch(MailException e) {
          throw new IPWorksOdataException(e);
        }
      }

      /// <summary>
      /// Same pattern as CreateEntryAsync, around ExecuteQuery.
      /// </summary>
      public Task QueryServiceAsync() {
        if (!rtk_pass) { DoLicenseCheck(); rtk_pass = true; }
        if (asyncMethodName.Length > 0) {
          throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
        }
        this.asyncMethodName = "QueryServiceAsync";
        return Task.Run(() => {
          MailException exc = null;
          try {
            obj.ExecuteQuery();
            return;
          } catch(MailException e) {
            exc = e;
            return;
          } finally {
            this.asyncMethodName = "";
            if (QueryServiceCompleted != null) {
              var args = new OdataAsyncCompletedEventArgs();
              if (exc != null) {
                args._ErrorCode = exc.ErrorCode();
                args._Description = exc.GetDescription();
              }
              QueryServiceCompleted(this, args);
            }
          }
        }
        );
      }

      /// <summary>
      /// Has no Async counterpart and does not touch asyncMethodName, so calling it while an Async
      /// operation is pending leaves that operation's busy marker in place.
      /// </summary>
      public void Reset() {
        if (!rtk_pass) {
            DoLicenseCheck();
            rtk_pass = true;
        }
        try {
          obj.Reset();
        } catch(MailException e) {
          throw new IPWorksOdataException(e);
        }
      }

      /// <summary>
      /// Writes through SetValueByPath with the XPath and value exactly as given.
      /// </summary>
      public void SetEntryProperty(String XPath, String value) {
        if (!rtk_pass) {
            DoLicenseCheck();
            rtk_pass = true;
        }
        try {
          obj.SetValueByPath(XPath, value);
        } catch(MailException e) {
          throw new IPWorksOdataException(e);
        }
      }

      /// <summary>
      /// Same pattern as CreateEntryAsync; XPath and value are captured at call time.
      /// </summary>
      public Task SetEntryPropertyAsync(String XPath, String value) {
        if (!rtk_pass) { DoLicenseCheck(); rtk_pass = true; }
        if (asyncMethodName.Length > 0) {
          throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
        }
        this.asyncMethodName = "SetEntryPropertyAsync";
        return Task.Run(() => {
          MailException exc = null;
          try {
            obj.SetValueByPath(XPath, value);
            return;
          } catch(MailException e) {
            exc = e;
            return;
          } finally {
            this.asyncMethodName = "";
            if (SetEntryPropertyCompleted != null) {
              var args = new OdataAsyncCompletedEventArgs();
              if (exc != null) {
                args._ErrorCode = exc.ErrorCode();
                args._Description = exc.GetDescription();
              }
              SetEntryPropertyCompleted(this, args);
            }
          }
        }
        );
      }

      /// <summary>
      /// Selects by name through SetEntitySetByName. Any failure there reaches callers as
      /// IPWorksOdataException.
      /// </summary>
      public void SetSchemaEntity(String name) {
        if (!rtk_pass) {
            DoLicenseCheck();
            rtk_pass = true;
        }
        try {
          obj.SetEntitySetByName(name);
        } catch(MailException e) {
          throw new IPWorksOdataException(e);
        }
      }

      /// <summary>
      /// Same pattern as CreateEntryAsync, around SetEntitySetByName.
      /// </summary>
      public Task SetSchemaEntityAsync(String name) {
        if (!rtk_pass) { DoLicenseCheck(); rtk_pass = true; }
        if (asyncMethodName.Length > 0) {
          throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
        }
        this.asyncMethodName = "SetSchemaEntityAsync";
        return Task.Run(() => {
          MailException exc = null;
          try {
            obj.SetEntitySetByName(name);
            return;
          } catch(MailException e) {
            exc = e;
            return;
          } finally {
            this.asyncMethodName = "";
            if (SetSchemaEntityCompleted != null) {
              var args = new OdataAsyncCompletedEventArgs();
              if (exc != null) {
                args._ErrorCode = exc.ErrorCode();
                args._Description = exc.GetDescription();
              }
              SetSchemaEntityCompleted(this, args);
            }
          }
        }
        );
      }

      /// <summary>
      /// Selects by name through SetEntityPropertyByName, with the usual exception wrapping.
      /// </summary>
      public void SetSchemaProperty(String name) {
        if (!rtk_pass) {
            DoLicenseCheck();
            rtk_pass = true;
        }
        try {
          obj.SetEntityPropertyByName(name);
        } catch(MailException e) {
          throw new IPWorksOdataException(e);
        }
      }

      /// <summary>
      /// Same pattern as CreateEntryAsync, around SetEntityPropertyByName.
      /// </summary>
      public Task SetSchemaPropertyAsync(String name) {
        if (!rtk_pass) { DoLicenseCheck(); rtk_pass = true; }
        if (asyncMethodName.Length > 0) {
          throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
        }
        this.asyncMethodName = "SetSchemaPropertyAsync";
        return Task.Run(() => {
          MailException exc = null;
          try {
            obj.SetEntityPropertyByName(name);
            return;
          } catch(MailException e) {
            exc = e;
            return;
          } finally {
            this.asyncMethodName = "";
            if (SetSchemaPropertyCompleted != null) {
              var args = new OdataAsyncCompletedEventArgs();
              if (exc != null) {
                args._ErrorCode = exc.ErrorCode();
                args._Description = exc.GetDescription();
              }
              SetSchemaPropertyCompleted(this, args);
            }
          }
        }
        );
      }

      /// <summary>
      /// Selects by name through SetComplexTypeByName, with the usual exception wrapping.
      /// </summary>
      public void SetSchemaType(String name) {
        if (!rtk_pass) {
            DoLicenseCheck();
            rtk_pass = true;
        }
        try {
          obj.SetComplexTypeByName(name);
        } catch(MailException e) {
          throw new IPWorksOdataException(e);
        }
      }

      /// <summary>
      /// Same pattern as CreateEntryAsync, around SetComplexTypeByName.
      /// </summary>
      public Task SetSchemaTypeAsync(String name) {
        if (!rtk_pass) { DoLicenseCheck(); rtk_pass = true; }
        if (asyncMethodName.Length > 0) {
          throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
        }
        this.asyncMethodName = "SetSchemaTypeAsync";
        return Task.Run(() => {
          MailException exc = null;
          try {
            obj.SetComplexTypeByName(name);
            return;
          } catch(MailException e) {
            exc = e;
            return;
          } finally {
            this.asyncMethodName = "";
            if (SetSchemaTypeCompleted != null) {
              var args = new OdataAsyncCompletedEventArgs();
              if (exc != null) {
                args._ErrorCode = exc.ErrorCode();
                args._Description = exc.GetDescription();
              }
              SetSchemaTypeCompleted(this, args);
            }
          }
        }
        );
      }

      /// <summary>
      /// Delegates to the client's UpdateEntry after the one-time license check.
      /// </summary>
      public void UpdateEntry() {
        if (!rtk_pass) {
            DoLicenseCheck();
            rtk_pass = true;
        }
        try {
          obj.UpdateEntry();
        } catch(MailException e) {
          throw new IPWorksOdataException(e);
        }
      }

      /// <summary>
      /// Same pattern as CreateEntryAsync, around UpdateEntry.
      /// </summary>
      public Task UpdateEntryAsync() {
        if (!rtk_pass) { DoLicenseCheck(); rtk_pass = true; }
        if (asyncMethodName.Length > 0) {
          throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
        }
        this.asyncMethodName = "UpdateEntryAsync";
        return Task.Run(() => {
          MailException exc = null;
          try {
            obj.UpdateEntry();
            return;
          } catch(MailException e) {
            exc = e;
            return;
          } finally {
            this.asyncMethodName = "";
            if (UpdateEntryCompleted != null) {
              var args = new OdataAsyncCompletedEventArgs();
              if (exc != null) {
                args._ErrorCode = exc.ErrorCode();
                args._Description = exc.GetDescription();
              }
              UpdateEntryCompleted(this, args);
            }
          }
        }
        );
      }

      /// <summary>
      /// Takes the same XPath-and-value pair as SetEntryProperty, but calls the client's
      /// UpdateProperty instead of SetValueByPath.
      /// </summary>
      public void UpdateProperty(String XPath, String value) {
        if (!rtk_pass) {
            DoLicenseCheck();
            rtk_pass = true;
        }
        try {
          obj.UpdateProperty(XPath, value);
        } catch(MailException e) {
          throw new IPWorksOdataException(e);
        }
      }

      /// <summary>
      /// Same pattern as CreateEntryAsync, around UpdateProperty; XPath and value are captured at
      /// call time.
      /// </summary>
      public Task UpdatePropertyAsync(String XPath, String value) {
        if (!rtk_pass) { DoLicenseCheck(); rtk_pass = true; }
        if (asyncMethodName.Length > 0) {
          throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
        }
        this.asyncMethodName = "UpdatePropertyAsync";
        return Task.Run(() => {
          MailException exc = null;
          try {
            obj.UpdateProperty(XPath, value);
            return;
          } catch(MailException e) {
            exc = e;
            return;
          } finally {
            this.asyncMethodName = "";
            if (UpdatePropertyCompleted != null) {
              var args = new OdataAsyncCompletedEventArgs();
              if (exc != null) {
                args._ErrorCode = exc.ErrorCode();
                args._Description = exc.GetDescription();
              }
              UpdatePropertyCompleted(this, args);
            }
          }
        }
        );
      }

      #endregion
    }

}
