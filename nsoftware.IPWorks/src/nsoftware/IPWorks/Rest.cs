/*
 * Wraps one MarkupParser in a component that sends HTTP requests and exposes the parsed response
 * through properties, events and XPath-style queries. Nearly every public property and method
 * forwards to the single obj field and rethrows the parser's MailException as
 * IPWorksRestException, so the parser holds all request and document state. The constructor hands
 * this object to the parser, and the Fire methods turn raw callback values into event-args objects
 * and raise the matching public events, sending handler exceptions to OnError and to the parser's
 * ReportError. Public methods run a one-time license check, tracked by rtk_pass, before touching
 * the parser. The Async methods make the same parser calls on a thread-pool task, allow one
 * outstanding call at a time through asyncMethodName, and report the outcome through per-method
 * Completed events.
 */
using System;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;
using Asn1Codec;
using Support;
namespace nsoftware.IPWorks {

  /// <summary>
  /// Component facade over MarkupParser that also implements the XML/HTTP and SSL event interfaces,
  /// so the parser it creates can call back into this object.
  /// </summary>
  public class Rest : System.ComponentModel.Component, Asn1Codec.IXmlHttpEvents, Asn1Codec.ISslEvents {
    #region Event Handler Delegates

    /// <summary>
    /// Each delegate has the standard sender/args event shape; the seven Completed delegates share
    /// RestAsyncCompletedEventArgs, whose error code and description the Async methods fill only
    /// when the parser call failed.
    /// </summary>
    public delegate void OnAttrCompletedHandler(object sender, RestAsyncCompletedEventArgs e);
    public delegate void OnCharactersHandler(object sender, RestCharactersEventArgs e);
    public delegate void OnCommentHandler(object sender, RestCommentEventArgs e);
    public delegate void OnConnectedHandler(object sender, RestConnectedEventArgs e);
    public delegate void OnConnectionStatusHandler(object sender, RestConnectionStatusEventArgs e);
    public delegate void OnDeleteCompletedHandler(object sender, RestAsyncCompletedEventArgs e);
    public delegate void OnDisconnectedHandler(object sender, RestDisconnectedEventArgs e);
    public delegate void OnEndElementHandler(object sender, RestEndElementEventArgs e);
    public delegate void OnEndPrefixMappingHandler(object sender, RestEndPrefixMappingEventArgs e);
    public delegate void OnEndTransferHandler(object sender, RestEndTransferEventArgs e);
    public delegate void OnErrorHandler(object sender, RestErrorEventArgs e);
    public delegate void OnEvalEntityHandler(object sender, RestEvalEntityEventArgs e);
    public delegate void OnGetCompletedHandler(object sender, RestAsyncCompletedEventArgs e);
    public delegate void OnHasXPathCompletedHandler(object sender, RestAsyncCompletedEventArgs e);
    public delegate void OnHeaderHandler(object sender, RestHeaderEventArgs e);
    public delegate void OnIgnorableWhitespaceHandler(object sender, RestIgnorableWhitespaceEventArgs e);
    public delegate void OnLogHandler(object sender, RestLogEventArgs e);
    public delegate void OnMetaHandler(object sender, RestMetaEventArgs e);
    public delegate void OnPIHandler(object sender, RestPIEventArgs e);
    public delegate void OnPostCompletedHandler(object sender, RestAsyncCompletedEventArgs e);
    public delegate void OnPutCompletedHandler(object sender, RestAsyncCompletedEventArgs e);
    public delegate void OnRedirectHandler(object sender, RestRedirectEventArgs e);
    public delegate void OnSSLServerAuthenticationHandler(object sender, RestSSLServerAuthenticationEventArgs e);
    public delegate void OnSSLStatusHandler(object sender, RestSSLStatusEventArgs e);
    public delegate void OnSetCookieHandler(object sender, RestSetCookieEventArgs e);
    public delegate void OnSpecialSectionHandler(object sender, RestSpecialSectionEventArgs e);
    public delegate void OnStartElementHandler(object sender, RestStartElementEventArgs e);
    public delegate void OnStartPrefixMappingHandler(object sender, RestStartPrefixMappingEventArgs e);
    public delegate void OnStartTransferHandler(object sender, RestStartTransferEventArgs e);
    public delegate void OnStatusHandler(object sender, RestStatusEventArgs e);
    public delegate void OnTransferHandler(object sender, RestTransferEventArgs e);
    public delegate void OnTryXPathCompletedHandler(object sender, RestAsyncCompletedEventArgs e);

    #endregion

    #region Runtime Licensing

    /// <summary>
    /// The parser that holds every setting, the connection and the parsed document; properties and
    /// methods read and write through it, and MyDispose disposes it.
    /// </summary>
    private MarkupParser obj;
    /// <summary>
    /// Created before the parser and handed to it at construction; the SyncRoot property reads and
    /// replaces the parser's copy, not this field.
    /// </summary>
    private object syncObj;
    /// <summary>
    /// Runtime license key, set by the string constructor or the RuntimeLicense setter, filled
    /// lazily by the RuntimeLicense getter, and passed to every license check.
    /// </summary>
    private string rtk;
    private bool rtk_pass; // whether we've already done the license check this run
    private object uiContext;
    private static bool IsAndroid;
    private static System.Reflection.Assembly UIAssembly;
    /// <summary>
    /// Chains with an empty key, which fails the length test in the main constructor, so the
    /// license check is deferred until the first method call.
    /// </summary>
    public Rest() : this("") {
      
      
    }

    public Rest(object context) : this("") {
      uiContext = context;
    }

    /// <summary>
    /// Creates the sync object and parser, then pushes defaults that line up with the DefaultValue
    /// attributes below: Timeout 60, TransferredDataLimit 0, BuildDOM and Validate true (through
    /// SetIgnoreWhitespace and SetStrict), and empty XErrorPath and XPath (through SetSchemaUrl and
    /// SetValue).
    /// </summary>
    public Rest(string rtk) {
      try {
        // Must exist before the parser is built, because the parser takes it as a constructor
        // argument.
        syncObj = new object();
        this.obj = new MarkupParser(this, this.syncObj);
        obj.SetAcceptTypes("");
        obj.SetAuthorization("");
        obj.SetAuthScheme(0);
        obj.SetIgnoreWhitespace(true);
        obj.SetFollowRedirects(0);
        obj.SetFilePath("");
        obj.SetPassword("");
        obj.SetTimeoutCount(60);
        obj.SetTransferredDataLimit(0L);
        obj.SetUrl("");
        obj.SetUsername("");
        obj.SetStrict(true);
        obj.SetSchemaUrl("");
        obj.SetValue("");
        
      }
      catch(MailException e) {
        
      }
      
      // Only a non-empty key triggers the check here; for null or "" the rtk field stays null and
      // the check happens on the first method call instead, e.g. new Rest("") then Get(url) runs
      // DoLicenseCheck inside Get.
      if(rtk != null && rtk.Length > 0) {
        this.rtk = rtk;
        DoLicenseCheck();
        rtk_pass = true;
      }
    }

    #endregion

    /// <summary>
    /// Empty means no Async call is outstanding; otherwise it holds the running method's name for
    /// the error message. Only the Async methods read or write it; synchronous methods do not
    /// consult it.
    /// </summary>
    private string asyncMethodName = "";
#region AttrAsync
/// <summary>
/// Runs the same obj.GetPathValue call as Attr on a thread-pool task and yields the attribute value
/// as the task result.
/// </summary>
public Task<string> AttrAsync(string attrName) {
  if (!rtk_pass) {
    DoLicenseCheck();
    rtk_pass = true;
  }
  // The guard throws synchronously, before any task is created, so the caller sees the exception
  // at the call site; e.g. calling AttrAsync while GetAsync is still running reports 'GetAsync' as
  // the call that has not completed.
  if (asyncMethodName.Length > 0) {
    throw new InvalidOperationException("The previous call to '"+asyncMethodName+"' has not yet completed.");
  }
  // Set before Task.Run so that a second call made before the worker starts is already rejected.
  asyncMethodName = "AttrAsync";
  return Task.Run<string>(() => {
    MailException cve = null;
    string retVal = null;
    try {
      
    retVal = obj.GetPathValue(attrName);
    } catch (MailException e) {
      cve = e;
    } finally {
      // Cleared before the Completed handler runs, so a handler may start the next Async call from
      // inside the event without tripping the guard.
      asyncMethodName = "";
      if (AttrCompleted != null) {
        RestAsyncCompletedEventArgs ce = new RestAsyncCompletedEventArgs();
        // Error fields are filled only on failure; on success the handler receives args with their
        // default code and description.
        if (cve != null) {
          ce._ErrorCode = cve.ErrorCode();
          ce._Description = cve.GetDescription();
        }
        AttrCompleted(this, ce);
      } else if (cve != null) {
        // Thrown from the finally block on the worker thread, so it surfaces through the returned
        // task when awaited, wrapped the same way the synchronous Attr wraps it.
        throw new IPWorksRestException(cve);
      }
    }
    // With an AttrCompleted handler subscribed, a failure completes the task normally with null
    // rather than faulting, and callers must check the AttrCompleted error fields to tell a failed
    // lookup from a null result. Without a handler the task faults.
    return retVal;
  }
  );
}
#endregion

    #region DeleteAsync
/// <summary>
/// Runs obj.Delete, the same call as the synchronous Delete, on a thread-pool task; a failure's
/// error code and description are placed on the DeleteCompleted args.
/// </summary>
public Task DeleteAsync(string URL) {
  if (!rtk_pass) {
    DoLicenseCheck();
    rtk_pass = true;
  }
  if (asyncMethodName.Length > 0) {
    throw new InvalidOperationException("The previous call to '"+asyncMethodName+"' has not yet completed.");
  }
  asyncMethodName = "DeleteAsync";
  return Task.Run(() => {
    MailException cve = null;
    try {
      // Same parser call as Delete; the parser's response state after it is the same whichever
      // entry point was used.
      obj.Delete(URL);
    } catch (MailException e) {
      cve = e;
    } finally {
      asyncMethodName = "";
      if (DeleteCompleted != null) {
        RestAsyncCompletedEventArgs ce = new RestAsyncCompletedEventArgs();
        if (cve != null) {
          ce._ErrorCode = cve.ErrorCode();
          ce._Description = cve.GetDescription();
        }
        DeleteCompleted(this, ce);
      }
    }
  }
  );
}
#endregion

#region GetAsync
/// <summary>
/// Runs obj.Get, the call the synchronous Get makes, so afterwards the response-related properties
/// are read the same way as after Get.
/// </summary>
public Task GetAsync(string URL) {
  if (!rtk_pass) {
    DoLicenseCheck();
    rtk_pass = true;
  }
  if (asyncMethodName.Length > 0) {
    throw new InvalidOperationException("The previous call to '"+asyncMethodName+"' has not yet completed.");
  }
  asyncMethodName = "GetAsync";
  // Same pattern as DeleteAsync, except that on failure the task does not fault only when a
  // GetCompleted handler is subscribed, and the error then appears only in GetCompleted.
  return Task.Run(() => {
    MailException cve = null;
    try {
      obj.Get(URL);
    } catch (MailException e) {
      cve = e;
    } finally {
      asyncMethodName = "";
      if (GetCompleted != null) {
        RestAsyncCompletedEventArgs ce = new RestAsyncCompletedEventArgs();
        if (cve != null) {
          ce._ErrorCode = cve.ErrorCode();
          ce._Description = cve.GetDescription();
        }
        GetCompleted(this, ce);
      } else if (cve != null) {
        // Wraps the parser error the same way the synchronous Get does, so awaiting code can catch
        // one exception type for both entry points.
        throw new IPWorksRestException(cve);
      }
    }
  }
  );
}
#endregion

#region HasXPathAsync
/// <summary>
/// Runs obj.HasNode, the same call as HasXPath, on a thread-pool task and returns its bool.
/// </summary>
public Task<bool> HasXPathAsync(string XPath) {
  if (!rtk_pass) {
    DoLicenseCheck();
    rtk_pass = true;
  }
  if (asyncMethodName.Length > 0) {
    throw new InvalidOperationException("The previous call to '"+asyncMethodName+"' has not yet completed.");
  }
  asyncMethodName = "HasXPathAsync";
  return Task.Run<bool>(() => {
    MailException cve = null;
    // Starts as false, so a failed lookup also yields false; a HasXPathCompleted handler must
    // check the args' error code to tell a failure from a path that is absent.
    bool retVal = default(bool);
    try {
      
    retVal = obj.HasNode(XPath);
    } catch (MailException e) {
      cve = e;
    } finally {
      asyncMethodName = "";
      if (HasXPathCompleted != null) {
        RestAsyncCompletedEventArgs ce = new RestAsyncCompletedEventArgs();
        if (cve != null) {
          ce._ErrorCode = cve.ErrorCode();
          ce._Description = cve.GetDescription();
        }
        HasXPathCompleted(this, ce);
      }
    }
    return retVal;
  }
  );
}
#endregion

#region PostAsync
/// <summary>
/// Only the URL is passed to obj.Post, so any request body must already be on the parser, for
/// example through PostData or PostDataB, before this is called.
/// </summary>
public Task PostAsync(string URL) {
  if (!rtk_pass) {
    DoLicenseCheck();
    rtk_pass = true;
  }
  if (asyncMethodName.Length > 0) {
    throw new InvalidOperationException("The previous call to '"+asyncMethodName+"' has not yet completed.");
  }
  asyncMethodName = "PostAsync";
  return Task.Run(() => {
    MailException cve = null;
    try {
      // Same parser call as the synchronous Post; the error, if any, is caught here and carried to
      // PostCompleted below.
      obj.Post(URL);
    } catch (MailException e) {
      cve = e;
    } finally {
      asyncMethodName = "";
      if (PostCompleted != null) {
        RestAsyncCompletedEventArgs ce = new RestAsyncCompletedEventArgs();
        if (cve != null) {
          ce._ErrorCode = cve.ErrorCode();
          ce._Description = cve.GetDescription();
        }
        PostCompleted(this, ce);
      }
    }
  }
  );
}
#endregion

#region PutAsync
/// <summary>
/// Runs obj.Put on a thread-pool task with the same guard, cleanup and PutCompleted reporting as
/// PostAsync; as with Post, only the URL is passed.
/// </summary>
public Task PutAsync(string URL) {
  if (!rtk_pass) {
    DoLicenseCheck();
    rtk_pass = true;
  }
  if (asyncMethodName.Length > 0) {
    throw new InvalidOperationException("The previous call to '"+asyncMethodName+"' has not yet completed.");
  }
  asyncMethodName = "PutAsync";
  return Task.Run(() => {
    MailException cve = null;
    try {
      obj.Put(URL);
    } catch (MailException e) {
      cve = e;
    } finally {
      asyncMethodName = "";
      if (PutCompleted != null) {
        RestAsyncCompletedEventArgs ce = new RestAsyncCompletedEventArgs();
        if (cve != null) {
          ce._ErrorCode = cve.ErrorCode();
          ce._Description = cve.GetDescription();
        }
        PutCompleted(this, ce);
      }
    }
  }
  );
}
#endregion

#region TryXPathAsync
/// <summary>
/// Runs obj.HasNodeValue, the same call as TryXPath, on a worker; like HasXPathAsync, a failure
/// leaves the result at its default false.
/// </summary>
public Task<bool> TryXPathAsync(string xpath) {
  if (!rtk_pass) {
    DoLicenseCheck();
    rtk_pass = true;
  }
  if (asyncMethodName.Length > 0) {
    throw new InvalidOperationException("The previous call to '"+asyncMethodName+"' has not yet completed.");
  }
  asyncMethodName = "TryXPathAsync";
  return Task.Run<bool>(() => {
    MailException cve = null;
    bool retVal = default(bool);
    try {
      
    retVal = obj.HasNodeValue(xpath);
    } catch (MailException e) {
      cve = e;
    } finally {
      asyncMethodName = "";
      if (TryXPathCompleted != null) {
        RestAsyncCompletedEventArgs ce = new RestAsyncCompletedEventArgs();
        if (cve != null) {
          ce._ErrorCode = cve.ErrorCode();
          ce._Description = cve.GetDescription();
        }
        TryXPathCompleted(this, ce);
      }
    }
    return retVal;
  }
  );
}
#endregion

/// <summary>
/// Each Completed event is raised from the worker task's finally block, on a thread-pool thread
/// rather than the caller's thread, so handlers that touch UI must marshal back themselves.
/// </summary>
public event OnAttrCompletedHandler AttrCompleted;
    public event OnDeleteCompletedHandler DeleteCompleted;
    public event OnGetCompletedHandler GetCompleted;
    public event OnHasXPathCompletedHandler HasXPathCompleted;
    public event OnPostCompletedHandler PostCompleted;
    public event OnPutCompletedHandler PutCompleted;
    public event OnTryXPathCompletedHandler TryXPathCompleted;
    

   static Rest() {
     
   }
    /// <summary>
    /// Disposes the parser, which owns the connection and parsed document.
    /// </summary>
    private void MyDispose() {
      obj.Dispose();
    }
    
    /// <summary>
    /// The finally block makes base.Dispose run even when disposing the parser throws; the parser
    /// is disposed whether or not disposing is true.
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
    /// Checks the license with a fixed constant, this type and the current rtk value; a
    /// LicenseException is caught here, and its message and a title are passed to ShowTrialDialog,
    /// so it never leaves this method.
    /// </summary>
    private void DoLicenseCheck() {
      try {
        LicenseManager.CheckLicense(34, typeof(Rest), rtk);
      }
      catch(LicenseException re) {
        string title = "IPWorks 2020 (Rest)";
        string message = re.Message;
        ShowTrialDialog(message, title);
        rtk_pass = true;
      }
    }

    private void ShowTrialDialog(string error, string title) {
    
     }

    [DefaultValue("")]
    [Category("REST")]
    [Description("Runtime license key (derived automatically from the development license).")]
    public string RuntimeLicense {
      // Returns the stored key when it is non-empty; otherwise asks LicenseManager once and stores
      // the result in rtk, so later reads return the stored value. Any exception from the lookup
      // is swallowed, and a null key is returned as "".
      get {
        if(rtk != null && rtk.Length > 0) {
          return rtk;
        }
        
        
        try {
          int pass = 0;
          rtk = LicenseManager.GetRuntimeLicense(34, typeof(Rest), ref pass);
          
          
        }
        catch(Exception ex) {
          
          
        }
        if(rtk != null) return rtk;
        else return "";
      }
      // Null or "" leaves the key unchanged. The value "-" clears it: it first passes the length
      // test and is stored, then the second test replaces it with null, so the next getter read
      // queries LicenseManager again.
      set {
        if(value != null && value.Length > 0) {
          rtk = value;
          
        }
        if(value == "-") {
          rtk = null;
          
        }
      }
    }

    /// <summary>
    /// The getter always returns the same fixed string, and assignments are ignored.
    /// </summary>
    [Description("Information about the component. Click to visit the product web page.")]
    [DefaultValue("IPWorks 2020 - www.vendor.example")]
    public string About {
      get{ return "IPWorks 2020 [Build 8131]"; }
      set{}
    }

    /// <summary>
    /// Builds args only when a handler is subscribed. A handler exception is wrapped with code -1
    /// and a message naming the event, reported to OnError and then to the parser, and never
    /// rethrown to the parser's calling code. The other Fire methods follow this shape.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireCharacters(string text) {
      if (OnCharacters != null) {
        RestCharactersEventArgs e = new RestCharactersEventArgs();
        // Each event's args carry the parser's current charset, taken at the moment the event
        // fires rather than when the request started.
        e.Charset = obj.GetCharset();
        e._Text = text;
        try {
          OnCharacters(this, e);
        }
        catch (Exception e2) {
          MailException ce = new MailException(e2, -1, "An unhandled error occurred in the Characters event handler: " + e2.Message);
          // OnError handlers see the failure first, then the parser is told through ReportError;
          // if an OnError handler itself throws, ReportError below is not reached.
          ReportEventError(ce);
          obj.ReportError(ce);
        }
      } 
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireComment(string text) {
      if (OnComment != null) {
        RestCommentEventArgs e = new RestCommentEventArgs();
        e.Charset = obj.GetCharset();
        e._Text = text;
        try {
          OnComment(this, e);
        }
        catch (Exception e2) {
          MailException ce = new MailException(e2, -1, "An unhandled error occurred in the Comment event handler: " + e2.Message);
          ReportEventError(ce);
          obj.ReportError(ce);
        }
      } 
    }

    /// <summary>
    /// Passes the connection status code and description from the parser to OnConnected unchanged.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireConnected(int statusCode, string description) {
      if (OnConnected != null) {
        RestConnectedEventArgs e = new RestConnectedEventArgs();
        e.Charset = obj.GetCharset();
        e._StatusCode = statusCode;
        e._Description = description;
        try {
          OnConnected(this, e);
        }
        catch (Exception e2) {
          MailException ce = new MailException(e2, -1, "An unhandled error occurred in the Connected event handler: " + e2.Message);
          ReportEventError(ce);
          obj.ReportError(ce);
        }
      } 
    }

    /// <summary>
    /// Adds a connection-event string to the status code and description; all three come from the
    /// parser as given.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireConnectionStatus(string connectionEvent, int statusCode, string description) {
      if (OnConnectionStatus != null) {
        RestConnectionStatusEventArgs e = new RestConnectionStatusEventArgs();
        e.Charset = obj.GetCharset();
        e._ConnectionEvent = connectionEvent;
        e._StatusCode = statusCode;
        e._Description = description;
        try {
          OnConnectionStatus(this, e);
        }
        catch (Exception e2) {
          MailException ce = new MailException(e2, -1, "An unhandled error occurred in the ConnectionStatus event handler: " + e2.Message);
          ReportEventError(ce);
          obj.ReportError(ce);
        }
      } 
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireDisconnected(int statusCode, string description) {
      if (OnDisconnected != null) {
        RestDisconnectedEventArgs e = new RestDisconnectedEventArgs();
        e.Charset = obj.GetCharset();
        e._StatusCode = statusCode;
        e._Description = description;
        try {
          OnDisconnected(this, e);
        }
        catch (Exception e2) {
          MailException ce = new MailException(e2, -1, "An unhandled error occurred in the Disconnected event handler: " + e2.Message);
          ReportEventError(ce);
          obj.ReportError(ce);
        }
      } 
    }

    /// <summary>
    /// The isEmpty flag is passed through unchanged; FireStartElement below builds its args from
    /// the same four fields.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireEndElement(string nameSpace, string element, string QName, bool isEmpty) {
      if (OnEndElement != null) {
        RestEndElementEventArgs e = new RestEndElementEventArgs();
        e.Charset = obj.GetCharset();
        e._Namespace = nameSpace;
        e._Element = element;
        e._QName = QName;
        e._IsEmpty = isEmpty;
        try {
          OnEndElement(this, e);
        }
        catch (Exception e2) {
          MailException ce = new MailException(e2, -1, "An unhandled error occurred in the EndElement event handler: " + e2.Message);
          ReportEventError(ce);
          obj.ReportError(ce);
        }
      } 
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireEndPrefixMapping(string prefix) {
      if (OnEndPrefixMapping != null) {
        RestEndPrefixMappingEventArgs e = new RestEndPrefixMappingEventArgs();
        e.Charset = obj.GetCharset();
        e._Prefix = prefix;
        try {
          OnEndPrefixMapping(this, e);
        }
        catch (Exception e2) {
          MailException ce = new MailException(e2, -1, "An unhandled error occurred in the EndPrefixMapping event handler: " + e2.Message);
          ReportEventError(ce);
          obj.ReportError(ce);
        }
      } 
    }

    /// <summary>
    /// Direction is an int passed through as received; FireStartTransfer and FireTransfer carry it
    /// the same way.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireEndTransfer(int direction) {
      if (OnEndTransfer != null) {
        RestEndTransferEventArgs e = new RestEndTransferEventArgs();
        e.Charset = obj.GetCharset();
        e._Direction = direction;
        try {
          OnEndTransfer(this, e);
        }
        catch (Exception e2) {
          MailException ce = new MailException(e2, -1, "An unhandled error occurred in the EndTransfer event handler: " + e2.Message);
          ReportEventError(ce);
          obj.ReportError(ce);
        }
      } 
    }

    /// <summary>
    /// Unlike the other Fire methods, this one does not call ReportEventError, because that would
    /// raise OnError again from inside a failing OnError handler; a handler exception goes only to
    /// the parser.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireError(int errorCode, string description) {
      if (OnError != null) {
        RestErrorEventArgs e = new RestErrorEventArgs();
        e.Charset = obj.GetCharset();
        e._ErrorCode = errorCode;
        e._Description = description;
        try {
          OnError(this, e);
        }
        catch (Exception e2) {
          MailException ce = new MailException(e2, -1, "An unhandled error occurred in the Error event handler: " + e2.Message);
          obj.ReportError(ce);
        }
      } 
    }

    /// <summary>
    /// Value is a one-element array used as an in/out slot: the handler sees value[0] and can
    /// change it, and the result is written back. E.g. value holds "a", the handler sets Value to
    /// "b", and the parser then reads "b".
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireEvalEntity(string entity, string[] value) {
      if (OnEvalEntity != null) {
        RestEvalEntityEventArgs e = new RestEvalEntityEventArgs();
        e.Charset = obj.GetCharset();
        e._Entity = entity;
        // Indexing value[0] requires a non-null array with at least one element; this is only
        // evaluated when a handler is subscribed.
        e._Value = value[0];
        try {
          OnEvalEntity(this, e);
        }
        catch (Exception e2) {
          MailException ce = new MailException(e2, -1, "An unhandled error occurred in the EvalEntity event handler: " + e2.Message);
          ReportEventError(ce);
          obj.ReportError(ce);
        }
        // Copied back after the catch, so a change the handler made before throwing still reaches
        // the caller.
        value[0] = e._Value;
      } 
    }

    /// <summary>
    /// Raised once per header line with the field name and value as received; ParsedHeaders exposes
    /// the parsed result afterwards.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireHeader(string field, string value) {
      if (OnHeader != null) {
        RestHeaderEventArgs e = new RestHeaderEventArgs();
        e.Charset = obj.GetCharset();
        e._Field = field;
        e._Value = value;
        try {
          OnHeader(this, e);
        }
        catch (Exception e2) {
          MailException ce = new MailException(e2, -1, "An unhandled error occurred in the Header event handler: " + e2.Message);
          ReportEventError(ce);
          obj.ReportError(ce);
        }
      } 
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireIgnorableWhitespace(string text) {
      if (OnIgnorableWhitespace != null) {
        RestIgnorableWhitespaceEventArgs e = new RestIgnorableWhitespaceEventArgs();
        e.Charset = obj.GetCharset();
        e._Text = text;
        try {
          OnIgnorableWhitespace(this, e);
        }
        catch (Exception e2) {
          MailException ce = new MailException(e2, -1, "An unhandled error occurred in the IgnorableWhitespace event handler: " + e2.Message);
          ReportEventError(ce);
          obj.ReportError(ce);
        }
      } 
    }

    /// <summary>
    /// Carries level, message and type from the parser unchanged; an exception in a Log handler is
    /// reported like any other handler failure.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireLog(int logLevel, string message, string logType) {
      if (OnLog != null) {
        RestLogEventArgs e = new RestLogEventArgs();
        e.Charset = obj.GetCharset();
        e._LogLevel = logLevel;
        e._Message = message;
        e._LogType = logType;
        try {
          OnLog(this, e);
        }
        catch (Exception e2) {
          MailException ce = new MailException(e2, -1, "An unhandled error occurred in the Log event handler: " + e2.Message);
          ReportEventError(ce);
          obj.ReportError(ce);
        }
      } 
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireMeta(string text) {
      if (OnMeta != null) {
        RestMetaEventArgs e = new RestMetaEventArgs();
        e.Charset = obj.GetCharset();
        e._Text = text;
        try {
          OnMeta(this, e);
        }
        catch (Exception e2) {
          MailException ce = new MailException(e2, -1, "An unhandled error occurred in the Meta event handler: " + e2.Message);
          ReportEventError(ce);
          obj.ReportError(ce);
        }
      } 
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FirePI(string text) {
      if (OnPI != null) {
        RestPIEventArgs e = new RestPIEventArgs();
        e.Charset = obj.GetCharset();
        e._Text = text;
        try {
          OnPI(this, e);
        }
        catch (Exception e2) {
          MailException ce = new MailException(e2, -1, "An unhandled error occurred in the PI event handler: " + e2.Message);
          ReportEventError(ce);
          obj.ReportError(ce);
        }
      } 
    }

    /// <summary>
    /// Accept uses the same one-element in/out array as FireEvalEntity; with no handler subscribed,
    /// accept[0] is left exactly as the parser set it.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireRedirect(string location, bool[] accept) {
      if (OnRedirect != null) {
        RestRedirectEventArgs e = new RestRedirectEventArgs();
        e.Charset = obj.GetCharset();
        e._Location = location;
        e._Accept = accept[0];
        try {
          OnRedirect(this, e);
        }
        catch (Exception e2) {
          MailException ce = new MailException(e2, -1, "An unhandled error occurred in the Redirect event handler: " + e2.Message);
          ReportEventError(ce);
          obj.ReportError(ce);
        }
        // Written back even when the handler threw, so whatever the handler set before failing is
        // what the parser sees.
        accept[0] = e._Accept;
      } 
    }

    /// <summary>
    /// Each cookie attribute is passed separately and unparsed; the Cookies property is the
    /// collection view.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireSetCookie(string name, string value, string expires, string domain, string path, bool secure) {
      if (OnSetCookie != null) {
        RestSetCookieEventArgs e = new RestSetCookieEventArgs();
        e.Charset = obj.GetCharset();
        e._Name = name;
        e._Value = value;
        e._Expires = expires;
        e._Domain = domain;
        e._Path = path;
        e._Secure = secure;
        try {
          OnSetCookie(this, e);
        }
        catch (Exception e2) {
          MailException ce = new MailException(e2, -1, "An unhandled error occurred in the SetCookie event handler: " + e2.Message);
          ReportEventError(ce);
          obj.ReportError(ce);
        }
      } 
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireSpecialSection(string sectionId, string text) {
      if (OnSpecialSection != null) {
        RestSpecialSectionEventArgs e = new RestSpecialSectionEventArgs();
        e.Charset = obj.GetCharset();
        e._SectionId = sectionId;
        e._Text = text;
        try {
          OnSpecialSection(this, e);
        }
        catch (Exception e2) {
          MailException ce = new MailException(e2, -1, "An unhandled error occurred in the SpecialSection event handler: " + e2.Message);
          ReportEventError(ce);
          obj.ReportError(ce);
        }
      } 
    }

    /// <summary>
    /// Certificate bytes are handed to the args as given; accept[0] is an in/out decision slot,
    /// copied back after the handler exactly as in FireRedirect.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireSSLServerAuthentication(byte[] certEncoded, string certSubject, string certIssuer, string status, bool[] accept) {
      if (OnSSLServerAuthentication != null) {
        RestSSLServerAuthenticationEventArgs e = new RestSSLServerAuthenticationEventArgs();
        e.Charset = obj.GetCharset();
        e._CertEncodedB = certEncoded;
        e._CertSubject = certSubject;
        e._CertIssuer = certIssuer;
        e._Status = status;
        e._Accept = accept[0];
        try {
          OnSSLServerAuthentication(this, e);
        }
        catch (Exception e2) {
          MailException ce = new MailException(e2, -1, "An unhandled error occurred in the SSLServerAuthentication event handler: " + e2.Message);
          ReportEventError(ce);
          obj.ReportError(ce);
        }
        accept[0] = e._Accept;
      } 
    }

    /// <summary>
    /// Progress messages about the secure connection are forwarded as plain text.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireSSLStatus(string message) {
      if (OnSSLStatus != null) {
        RestSSLStatusEventArgs e = new RestSSLStatusEventArgs();
        e.Charset = obj.GetCharset();
        e._Message = message;
        try {
          OnSSLStatus(this, e);
        }
        catch (Exception e2) {
          MailException ce = new MailException(e2, -1, "An unhandled error occurred in the SSLStatus event handler: " + e2.Message);
          ReportEventError(ce);
          obj.ReportError(ce);
        }
      } 
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireStartElement(string nameSpace, string element, string QName, bool isEmpty) {
      if (OnStartElement != null) {
        RestStartElementEventArgs e = new RestStartElementEventArgs();
        e.Charset = obj.GetCharset();
        e._Namespace = nameSpace;
        e._Element = element;
        e._QName = QName;
        e._IsEmpty = isEmpty;
        try {
          OnStartElement(this, e);
        }
        catch (Exception e2) {
          MailException ce = new MailException(e2, -1, "An unhandled error occurred in the StartElement event handler: " + e2.Message);
          ReportEventError(ce);
          obj.ReportError(ce);
        }
      } 
    }

    /// <summary>
    /// Receives a prefix and URI when a namespace scope begins; FireEndPrefixMapping receives only
    /// the prefix.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireStartPrefixMapping(string prefix, string URI) {
      if (OnStartPrefixMapping != null) {
        RestStartPrefixMappingEventArgs e = new RestStartPrefixMappingEventArgs();
        e.Charset = obj.GetCharset();
        e._Prefix = prefix;
        e._URI = URI;
        try {
          OnStartPrefixMapping(this, e);
        }
        catch (Exception e2) {
          MailException ce = new MailException(e2, -1, "An unhandled error occurred in the StartPrefixMapping event handler: " + e2.Message);
          ReportEventError(ce);
          obj.ReportError(ce);
        }
      } 
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireStartTransfer(int direction) {
      if (OnStartTransfer != null) {
        RestStartTransferEventArgs e = new RestStartTransferEventArgs();
        e.Charset = obj.GetCharset();
        e._Direction = direction;
        try {
          OnStartTransfer(this, e);
        }
        catch (Exception e2) {
          MailException ce = new MailException(e2, -1, "An unhandled error occurred in the StartTransfer event handler: " + e2.Message);
          ReportEventError(ce);
          obj.ReportError(ce);
        }
      } 
    }

    /// <summary>
    /// Status line parts arrive already split into version, numeric code and description.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireStatus(string HTTPVersion, int statusCode, string description) {
      if (OnStatus != null) {
        RestStatusEventArgs e = new RestStatusEventArgs();
        e.Charset = obj.GetCharset();
        e._HTTPVersion = HTTPVersion;
        e._StatusCode = statusCode;
        e._Description = description;
        try {
          OnStatus(this, e);
        }
        catch (Exception e2) {
          MailException ce = new MailException(e2, -1, "An unhandled error occurred in the Status event handler: " + e2.Message);
          ReportEventError(ce);
          obj.ReportError(ce);
        }
      } 
    }

    /// <summary>
    /// Text is the raw byte chunk for this step of the transfer, with the running byte count and
    /// percentage; no charset conversion is applied to the chunk.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireTransfer(int direction, long bytesTransferred, int percentDone, byte[] text) {
      if (OnTransfer != null) {
        RestTransferEventArgs e = new RestTransferEventArgs();
        e.Charset = obj.GetCharset();
        e._Direction = direction;
        e._BytesTransferred = bytesTransferred;
        e._PercentDone = percentDone;
        e._TextB = text;
        try {
          OnTransfer(this, e);
        }
        catch (Exception e2) {
          MailException ce = new MailException(e2, -1, "An unhandled error occurred in the Transfer event handler: " + e2.Message);
          ReportEventError(ce);
          obj.ReportError(ce);
        }
      } 
    }

    #region Events

    /// <summary>
    /// Each event below is raised only by its Fire method above and only when at least one handler
    /// is subscribed.
    /// </summary>
    [Description("Fired for plain text segments of the input stream.")]
    public event OnCharactersHandler OnCharacters;

    [Description("Fired when a comment section is encountered.")]
    public event OnCommentHandler OnComment;

    [Description("Fired immediately after a connection completes (or fails).")]
    public event OnConnectedHandler OnConnected;

    [Description("Fired to indicate changes in connection state.")]
    public event OnConnectionStatusHandler OnConnectionStatus;

    [Description("Fired when a connection is closed.")]
    public event OnDisconnectedHandler OnDisconnected;

    [Description("Fired when an end-element tag is encountered.")]
    public event OnEndElementHandler OnEndElement;

    [Description("Fired when leaving the scope of a namespace declaration.")]
    public event OnEndPrefixMappingHandler OnEndPrefixMapping;

    [Description("Fired when a document finishes transferring.")]
    public event OnEndTransferHandler OnEndTransfer;

    [Description("Information about errors during data delivery.")]
    public event OnErrorHandler OnError;

    [Description("Fired every time an entity needs to be evaluated.")]
    public event OnEvalEntityHandler OnEvalEntity;

    [Description("Fired every time a header line comes in.")]
    public event OnHeaderHandler OnHeader;

    [Description("Fired when a section of ignorable whitespace is encountered.")]
    public event OnIgnorableWhitespaceHandler OnIgnorableWhitespace;

    [Description("Fires once for each log message.")]
    public event OnLogHandler OnLog;

    [Description("Fired when a meta section is encountered.")]
    public event OnMetaHandler OnMeta;

    [Description("Fired when a processing instruction section is encountered.")]
    public event OnPIHandler OnPI;

    [Description("Fired when a redirection is received from the server.")]
    public event OnRedirectHandler OnRedirect;

    [Description("Fired for every cookie set by the server.")]
    public event OnSetCookieHandler OnSetCookie;

    [Description("Fired when a special section is encountered.")]
    public event OnSpecialSectionHandler OnSpecialSection;

    [Description("Fired after the server presents its certificate to the client.")]
    public event OnSSLServerAuthenticationHandler OnSSLServerAuthentication;

    [Description("Shows the progress of the secure connection.")]
    public event OnSSLStatusHandler OnSSLStatus;

    [Description("Fired when a begin-element tag is encountered in the document.")]
    public event OnStartElementHandler OnStartElement;

    [Description("Fired when entering the scope of a namespace declaration.")]
    public event OnStartPrefixMappingHandler OnStartPrefixMapping;

    [Description("Fired when a document starts transferring (after the headers).")]
    public event OnStartTransferHandler OnStartTransfer;

    [Description("Fired when the HTTP status line is received from the server.")]
    public event OnStatusHandler OnStatus;

    [Description("Fired while a document transfers (delivers document).")]
    public event OnTransferHandler OnTransfer;

    #endregion

    /// <summary>
    /// Converts a handler failure into an OnError notification; with no OnError subscriber it does
    /// nothing. Unlike FireError, it does not set Charset on the args.
    /// </summary>
    private void ReportEventError(MailException ce) {
      if (OnError != null) {
        RestErrorEventArgs e = new RestErrorEventArgs();
        e._ErrorCode = ce.ErrorCode();
        e._Description = ce.GetDescription();
        OnError(this, e);
      } }

    

    
    /// <summary>
    /// Unlike the other properties, neither accessor converts MailException, and both act on the
    /// parser's sync root, not the syncObj field.
    /// </summary>
    [Description("Gets or sets an object that can be used to synchronize access to this component.")]
    public object SyncRoot {
      get { return obj.GetSyncRoot();}
      set { obj.SetSyncRoot(value);}
    }
    


    /// <summary>
    /// The scalar properties that follow each forward one parser getter and one setter, converting
    /// MailException into IPWorksRestException so callers see only the component's exception type;
    /// none of them run the license check.
    /// </summary>
    [Category("REST")]
    [Description("A list of acceptable MIME types for the request.")]
    [DefaultValue("")]
    public string Accept {
      get {
        try {
          return obj.GetAcceptTypes();
        }
        catch(MailException e) {
          throw new IPWorksRestException(e);
        }
        
      } 
      set { 
        try {
          obj.SetAcceptTypes(value); 
          
        }
        catch(MailException e) {
          throw new IPWorksRestException(e);
        }
        
      }
    }


    [Category("REST")]
    [Description("The Authorization string to be sent to the server.")]
    [DefaultValue("")]
    public string Authorization {
      get {
        try {
          return obj.GetAuthorization();
        }
        catch(MailException e) {
          throw new IPWorksRestException(e);
        }
        
      } 
      set { 
        try {
          obj.SetAuthorization(value); 
          
        }
        catch(MailException e) {
          throw new IPWorksRestException(e);
        }
        
      }
    }


    /// <summary>
    /// Converted to and from the parser's int by cast, so the enum's numeric values must match what
    /// the parser uses; an int with no named member still casts without error.
    /// </summary>
    [Category("REST")]
    [Description("The authentication scheme to use when server authorization is required.")]
    [DefaultValue(RestAuthSchemes.authBasic)]
    public RestAuthSchemes AuthScheme {
      get {
        try {
          return (RestAuthSchemes) obj.GetAuthScheme();
        }
        catch(MailException e) {
          throw new IPWorksRestException(e);
        }
        
      } 
      set { 
        try {
          obj.SetAuthScheme((int) value); 
          
        }
        catch(MailException e) {
          throw new IPWorksRestException(e);
        }
        
      }
    }


    [Category("REST")]
    [Description("When True, an internal object model of the XML document is created.")]
    [DefaultValue(true)]
    public bool BuildDOM {
      get {
        try {
          return obj.HasMoreNodes();
        }
        catch(MailException e) {
          throw new IPWorksRestException(e);
        }
        
      } 
      set { 
        try {
          obj.SetIgnoreWhitespace(value); 
          
        }
        catch(MailException e) {
          throw new IPWorksRestException(e);
        }
        
      }
    }


    [Category("REST")]
    [Description("Shows whether the component is connected.")]
    [DefaultValue(false)]
    public bool Connected {
      get {
        try {
          return obj.IsConnected2();
        }
        catch(MailException e) {
          throw new IPWorksRestException(e);
        }
        
      } 
      set { 
        try {
          obj.ConnectInternal(value); 
          
        }
        catch(MailException e) {
          throw new IPWorksRestException(e);
        }
        
      }
    }


    [Category("REST")]
    [Description("Content type for posts and puts.")]
    [DefaultValue("")]
    public string ContentType {
      get {
        try {
          return obj.GetContentType();
        }
        catch(MailException e) {
          throw new IPWorksRestException(e);
        }
        
      } 
      set { 
        try {
          obj.SetContentType(value); 
          
        }
        catch(MailException e) {
          throw new IPWorksRestException(e);
        }
        
      }
    }


    /// <summary>
    /// Read-only; each read builds a new HTTPCookieList over the parser's cookies, so two reads are
    /// never the same object.
    /// </summary>
    [Category("REST")]
    [Description("Collection of cookies.")]
    public HTTPCookieList Cookies {
      get {
        try {
          return new HTTPCookieList(obj.GetCookies(), false);
        }
        catch(MailException e) {
          throw new IPWorksRestException(e);
        }
        
      }
    }


    /// <summary>
    /// Null maps to null in both directions; otherwise the getter wraps the parser's settings in a
    /// new Firewall and the setter passes the unwrapped settings down.
    /// </summary>
    [Category("REST")]
    [Description("A set of properties related to firewall access.")]
    public Firewall Firewall {
      get {
        try {
          FirewallSettings value = obj.GetFirewall();
          return (value != null) ? new Firewall(value) : null;
        }
        catch(MailException e) {
          throw new IPWorksRestException(e);
        }
        
      } 
      set { 
        try {
          obj.SetFirewall(value != null ? value.Unwrap() : null); 
          
        }
        catch(MailException e) {
          throw new IPWorksRestException(e);
        }
        
      }
    }
    
    /// <summary>
    /// Called by the designer's ShouldSerialize naming convention; it calls the getter, so a parser
    /// error here surfaces as IPWorksRestException during serialization.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    private bool ShouldSerializeFirewall() { return (this.Firewall != null); } 

    /// <summary>
    /// Same enum-to-int casting rule as AuthScheme.
    /// </summary>
    [Category("REST")]
    [Description("Determines what happens when the server issues a redirect.")]
    [DefaultValue(RestFollowRedirects.frNever)]
    public RestFollowRedirects FollowRedirects {
      get {
        try {
          return (RestFollowRedirects) obj.GetFollowRedirects();
        }
        catch(MailException e) {
          throw new IPWorksRestException(e);
        }
        
      } 
      set { 
        try {
          obj.SetFollowRedirects((int) value); 
          
        }
        catch(MailException e) {
          throw new IPWorksRestException(e);
        }
        
      }
    }


    [Category("REST")]
    [Description("The email address of the HTTP agent (optional).")]
    [DefaultValue("")]
    public string From {
      get {
        try {
          return obj.GetFromHeader();
        }
        catch(MailException e) {
          throw new IPWorksRestException(e);
        }
        
      } 
      set { 
        try {
          obj.SetFromHeader(value); 
          
        }
        catch(MailException e) {
          throw new IPWorksRestException(e);
        }
        
      }
    }


    [Category("REST")]
    [Description("The HTTP method used for the request.")]
    [DefaultValue("")]
    public string HTTPMethod {
      get {
        try {
          return obj.GetHttpMethod();
        }
        catch(MailException e) {
          throw new IPWorksRestException(e);
        }
        
      } 
      set { 
        try {
          obj.SetHttpMethod(value); 
          
        }
        catch(MailException e) {
          throw new IPWorksRestException(e);
        }
        
      }
    }


    /// <summary>
    /// Read-only view of the parser's idle state.
    /// </summary>
    [Category("REST")]
    [Description("The current status of the component.")]
    [DefaultValue(true)]
    public bool Idle {
      get {
        try {
          return obj.IsIdle();
        }
        catch(MailException e) {
          throw new IPWorksRestException(e);
        }
        
      }
    }


    [Category("REST")]
    [Description("A date determining the maximum age of the desired document.")]
    [DefaultValue("")]
    public string IfModifiedSince {
      get {
        try {
          return obj.GetIfModifiedSince();
        }
        catch(MailException e) {
          throw new IPWorksRestException(e);
        }
        
      } 
      set { 
        try {
          obj.SetIfModifiedSince(value); 
          
        }
        catch(MailException e) {
          throw new IPWorksRestException(e);
        }
        
      }
    }


    [Category("REST")]
    [Description("The path to a local file for downloading.  If the file exists, it is overwritten.")]
    [DefaultValue("")]
    public string LocalFile {
      get {
        try {
          return obj.GetFilePath();
        }
        catch(MailException e) {
          throw new IPWorksRestException(e);
        }
        
      } 
      set { 
        try {
          obj.SetFilePath(value); 
          
        }
        catch(MailException e) {
          throw new IPWorksRestException(e);
        }
        
      }
    }


    [Category("REST")]
    [Description("The name of the local host or user-assigned IP interface through which connections are initiated or accepted.")]
    [DefaultValue("")]
    public string LocalHost {
      get {
        try {
          return obj.GetLocalHost();
        }
        catch(MailException e) {
          throw new IPWorksRestException(e);
        }
        
      } 
      set { 
        try {
          obj.SetLocalHost(value); 
          
        }
        catch(MailException e) {
          throw new IPWorksRestException(e);
        }
        
      }
    }


    /// <summary>
    /// Read-only; a new XMLNamespaceList is built on every read.
    /// </summary>
    [Category("REST")]
    [Description("A collection of namespaces in the current stack.")]
    public XMLNamespaceList Namespaces {
      get {
        try {
          return new XMLNamespaceList(obj.GetNodes(), true);
        }
        catch(MailException e) {
          throw new IPWorksRestException(e);
        }
        
      }
    }


    [Category("REST")]
    [Description("Other headers as determined by the user (optional).")]
    [DefaultValue("")]
    public string OtherHeaders {
      get {
        try {
          return obj.GetOtherHeaders();
        }
        catch(MailException e) {
          throw new IPWorksRestException(e);
        }
        
      } 
      set { 
        try {
          obj.SetOtherHeaders(value); 
          
        }
        catch(MailException e) {
          throw new IPWorksRestException(e);
        }
        
      }
    }


    /// <summary>
    /// Read-only; a new HeaderList is built on every read from the parser's response headers.
    /// </summary>
    [Category("REST")]
    [Description("Collection of headers returned from the last request.")]
    public HeaderList ParsedHeaders {
      get {
        try {
          return new HeaderList(obj.GetResponseHeaders(), true);
        }
        catch(MailException e) {
          throw new IPWorksRestException(e);
        }
        
      }
    }


    [Category("REST")]
    [Description("A password if authentication is to be used.")]
    [DefaultValue("")]
    public string Password {
      get {
        try {
          return obj.GetPassword();
        }
        catch(MailException e) {
          throw new IPWorksRestException(e);
        }
        
      } 
      set { 
        try {
          obj.SetPassword(value); 
          
        }
        catch(MailException e) {
          throw new IPWorksRestException(e);
        }
        
      }
    }


    /// <summary>
    /// Raw-bytes view of the same post data the string PostData property encodes and decodes.
    /// </summary>
    [Category("REST")]
    [Description("The data to post with the URL if the POST method is used.")]
    public byte[] PostDataB {
      get {
        try {
          return obj.GetPostData();
        }
        catch(MailException e) {
          throw new IPWorksRestException(e);
        }
        
      } 
      set { 
        try {
          // The setter stores a clone, so later changes to the caller's array do not alter the
          // stored post data; null is passed through as null.
          obj.SetPostData(value != null ? (byte[]) value.Clone() : null); 
          
        }
        catch(MailException e) {
          throw new IPWorksRestException(e);
        }
        
      }
    }


    /// <summary>
    /// Encoded and decoded with the charset the parser reports at the time of each call, so a set
    /// followed by a get gives back the same text only while that charset is unchanged.
    /// </summary>
    [Category("REST")]
    [Description("The data to post with the URL if the POST method is used.")]
    [DefaultValue("")]
    public string PostData {
      get {
        try {
          return TextCodec.GetString(obj.GetPostData(), obj.GetCharset());
        }
        catch(MailException e) {
          throw new IPWorksRestException(e);
        }
        
      } 
      set { 
        try {
          obj.SetPostData(TextCodec.GetBytes(value, obj.GetCharset())); 
          
        }
        catch(MailException e) {
          throw new IPWorksRestException(e);
        }
        
      }
    }


    /// <summary>
    /// Stores the result of CodecUtilities.SliceBytes for the given offset and length as the post
    /// data; like the properties, it runs no license check.
    /// </summary>
    public void SetPostData(byte[] value, int offset, int length) {
      try {
        obj.SetPostData(CodecUtilities.SliceBytes(value, offset, length));
      }
      catch(MailException e) {
        throw new IPWorksRestException(e);
      }
      
    }


    /// <summary>
    /// Same null mapping and wrapping rules as Firewall, using ProxyConfiguration.
    /// </summary>
    [Category("REST")]
    [Description("A set of properties related to proxy access.")]
    public Proxy Proxy {
      get {
        try {
          ProxyConfiguration value = obj.GetProxySettings();
          return (value != null) ? new Proxy(value) : null;
        }
        catch(MailException e) {
          throw new IPWorksRestException(e);
        }
        
      } 
      set { 
        try {
          obj.SetProxySettings(value != null ? value.Unwrap() : null); 
          
        }
        catch(MailException e) {
          throw new IPWorksRestException(e);
        }
        
      }
    }
    
    [EditorBrowsable(EditorBrowsableState.Never)]
    private bool ShouldSerializeProxy() { return (this.Proxy != null); } 

    [Category("REST")]
    [Description("Referer URL/document (optional).")]
    [DefaultValue("")]
    public string Referer {
      get {
        try {
          return obj.GetReferer();
        }
        catch(MailException e) {
          throw new IPWorksRestException(e);
        }
        
      } 
      set { 
        try {
          obj.SetReferer(value); 
          
        }
        catch(MailException e) {
          throw new IPWorksRestException(e);
        }
        
      }
    }


    /// <summary>
    /// Null clears the setting; otherwise the wrapped certificate is unwrapped and passed to the
    /// parser.
    /// </summary>
    [Category("REST")]
    [Description("Instructs the component to unconditionally accept the server certificate that matches the supplied certificate.")]
    public Certificate SSLAcceptServerCert {
      get {
        try {
          Certificate2 value = obj.GetSslCertificate();
          return (value != null) ? new Certificate(value) : null;
        }
        catch(MailException e) {
          throw new IPWorksRestException(e);
        }
        
      } 
      set { 
        try {
          obj.SetSslCertificate(value != null ? value.Unwrap() : null); 
          
        }
        catch(MailException e) {
          throw new IPWorksRestException(e);
        }
        
      }
    }
    
    [EditorBrowsable(EditorBrowsableState.Never)]
    private bool ShouldSerializeSSLAcceptServerCert() { return (SSLAcceptServerCert != null); } 

    /// <summary>
    /// Backed by the parser's GetState and SetState; null maps to null in both directions.
    /// </summary>
    [Category("REST")]
    [Description("The certificate to be used during SSL negotiation.")]
    public Certificate SSLCert {
      get {
        try {
          Certificate2 value = obj.GetState();
          return (value != null) ? new Certificate(value) : null;
        }
        catch(MailException e) {
          throw new IPWorksRestException(e);
        }
        
      } 
      set { 
        try {
          obj.SetState(value != null ? value.Unwrap() : null); 
          
        }
        catch(MailException e) {
          throw new IPWorksRestException(e);
        }
        
      }
    }
    
    [EditorBrowsable(EditorBrowsableState.Never)]
    private bool ShouldSerializeSSLCert() { return (SSLCert != null); } 

    /// <summary>
    /// Read-only and rebuilt on each read from the parser's server certificate, or null when the
    /// parser has none.
    /// </summary>
    [Category("REST")]
    [Description("The server certificate for the last established connection.")]
    public Certificate SSLServerCert {
      get {
        try {
          Certificate2 value = obj.GetServerCertificate();
          return (value != null) ? new Certificate(value) : null;
        }
        catch(MailException e) {
          throw new IPWorksRestException(e);
        }
        
      }
    }
    
    /// <summary>
    /// Always false, so the designer never writes this read-only runtime value.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    private bool ShouldSerializeSSLServerCert() { return false; } 

    [Category("REST")]
    [Description("The first line of the last server response.")]
    [DefaultValue("")]
    public string StatusLine {
      get {
        try {
          return obj.GetStatusLine();
        }
        catch(MailException e) {
          throw new IPWorksRestException(e);
        }
        
      }
    }


    /// <summary>
    /// The constructor sets 60, matching the DefaultValue attribute.
    /// </summary>
    [Category("REST")]
    [Description("A timeout for the component.")]
    [DefaultValue(60)]
    public int Timeout {
      get {
        try {
          return obj.GetTimeoutCount();
        }
        catch(MailException e) {
          throw new IPWorksRestException(e);
        }
        
      } 
      set { 
        try {
          obj.SetTimeoutCount(value); 
          
        }
        catch(MailException e) {
          throw new IPWorksRestException(e);
        }
        
      }
    }


    /// <summary>
    /// Raw bytes of the last response as the parser holds them.
    /// </summary>
    [Category("REST")]
    [Description("The contents of the last response from the server.")]
    public byte[] TransferredDataB {
      get {
        try {
          return obj.GetTransferredData();
        }
        catch(MailException e) {
          throw new IPWorksRestException(e);
        }
        
      }
    }


    /// <summary>
    /// Same data as TransferredDataB, decoded with the parser's current charset.
    /// </summary>
    [Category("REST")]
    [Description("The contents of the last response from the server.")]
    [DefaultValue("")]
    public string TransferredData {
      get {
        try {
          return TextCodec.GetString(obj.GetTransferredData(), obj.GetCharset());
        }
        catch(MailException e) {
          throw new IPWorksRestException(e);
        }
        
      }
    }


    /// <summary>
    /// The constructor sets 0, matching the DefaultValue attribute.
    /// </summary>
    [Category("REST")]
    [Description("The maximum of bytes of data to be transferred.")]
    [DefaultValue(0L)]
    public long TransferredDataLimit {
      get {
        try {
          return obj.GetTransferredDataLimit();
        }
        catch(MailException e) {
          throw new IPWorksRestException(e);
        }
        
      } 
      set { 
        try {
          obj.SetTransferredDataLimit(value); 
          
        }
        catch(MailException e) {
          throw new IPWorksRestException(e);
        }
        
      }
    }


    [Category("REST")]
    [Description("The full set of headers as received from the server.")]
    [DefaultValue("")]
    public string TransferredHeaders {
      get {
        try {
          return obj.GetTransferredHeaders();
        }
        catch(MailException e) {
          throw new IPWorksRestException(e);
        }
        
      }
    }


    [Category("REST")]
    [Description("The URL to which information is posted.")]
    [DefaultValue("")]
    public string URL {
      get {
        try {
          return obj.GetRequestUrl();
        }
        catch(MailException e) {
          throw new IPWorksRestException(e);
        }
        
      } 
      set { 
        try {
          obj.SetUrl(value); 
          
        }
        catch(MailException e) {
          throw new IPWorksRestException(e);
        }
        
      }
    }


    [Category("REST")]
    [Description("A user name if authentication is to be used.")]
    [DefaultValue("")]
    public string User {
      get {
        try {
          return obj.GetUsername();
        }
        catch(MailException e) {
          throw new IPWorksRestException(e);
        }
        
      } 
      set { 
        try {
          obj.SetUsername(value); 
          
        }
        catch(MailException e) {
          throw new IPWorksRestException(e);
        }
        
      }
    }


    /// <summary>
    /// The setter forwards to SetStrict, which the constructor sets to true.
    /// </summary>
    [Category("REST")]
    [Description("When True, the parser checks that the document consists of well-formed XML.")]
    [DefaultValue(true)]
    public bool Validate {
      get {
        try {
          return obj.HasContent();
        }
        catch(MailException e) {
          throw new IPWorksRestException(e);
        }
        
      } 
      set { 
        try {
          obj.SetStrict(value); 
          
        }
        catch(MailException e) {
          throw new IPWorksRestException(e);
        }
        
      }
    }


    /// <summary>
    /// Read-only; each read builds a new XMLAttributeList, and XChildren below builds a new
    /// XMLElementList the same way.
    /// </summary>
    [Category("REST")]
    [Description("A collection of attributes of the current element.")]
    public XMLAttributeList XAttributes {
      get {
        try {
          return new XMLAttributeList(obj.GetAttributes(), true);
        }
        catch(MailException e) {
          throw new IPWorksRestException(e);
        }
        
      }
    }


    [Category("REST")]
    [Description("Collection of child elements of the current element.")]
    public XMLElementList XChildren {
      get {
        try {
          return new XMLElementList(obj.GetEntries(), true);
        }
        catch(MailException e) {
          throw new IPWorksRestException(e);
        }
        
      }
    }


    [Category("XPath")]
    [Description("The name of the current element.")]
    [DefaultValue("")]
    public string XElement {
      get {
        try {
          return obj.GetNodeName();
        }
        catch(MailException e) {
          throw new IPWorksRestException(e);
        }
        
      }
    }


    /// <summary>
    /// Stored through SetSchemaUrl; the constructor sets it to "".
    /// </summary>
    [Category("REST")]
    [Description("An XPath to check the server response for errors.")]
    [DefaultValue("")]
    public string XErrorPath {
      get {
        try {
          return obj.GetSchemaUrl();
        }
        catch(MailException e) {
          throw new IPWorksRestException(e);
        }
        
      } 
      set { 
        try {
          obj.SetSchemaUrl(value); 
          
        }
        catch(MailException e) {
          throw new IPWorksRestException(e);
        }
        
      }
    }


    [Category("XPath")]
    [Description("The namespace of the current element.")]
    [DefaultValue("")]
    public string XNamespace {
      get {
        try {
          return obj.GetCurrentText();
        }
        catch(MailException e) {
          throw new IPWorksRestException(e);
        }
        
      }
    }


    [Category("XPath")]
    [Description("The parent of the current element.")]
    [DefaultValue("")]
    public string XParent {
      get {
        try {
          return obj.GetTagName();
        }
        catch(MailException e) {
          throw new IPWorksRestException(e);
        }
        
      }
    }


    /// <summary>
    /// The constructor sets this to "" through SetValue.
    /// </summary>
    [Category("XPath")]
    [Description("Provides a way to point to a specific element in the response.")]
    [DefaultValue("")]
    public string XPath {
      get {
        try {
          return obj.GetElementText();
        }
        catch(MailException e) {
          throw new IPWorksRestException(e);
        }
        
      } 
      set { 
        try {
          obj.SetValue(value); 
          
        }
        catch(MailException e) {
          throw new IPWorksRestException(e);
        }
        
      }
    }


    [Category("XPath")]
    [Description("The prefix of the current element.")]
    [DefaultValue("")]
    public string XPrefix {
      get {
        try {
          return obj.GetTagValue();
        }
        catch(MailException e) {
          throw new IPWorksRestException(e);
        }
        
      }
    }


    [Category("XPath")]
    [Description("A snapshot of the current element in the document.")]
    [DefaultValue("")]
    public string XSubTree {
      get {
        try {
          return obj.GetDocumentUri();
        }
        catch(MailException e) {
          throw new IPWorksRestException(e);
        }
        
      }
    }


    [Category("XPath")]
    [Description("The text of the current element.")]
    [DefaultValue("")]
    public string XText {
      get {
        try {
          return obj.GetErrorMessage();
        }
        catch(MailException e) {
          throw new IPWorksRestException(e);
        }
        
      }
    }


    
    /// <summary>
    /// Public methods from here on all begin with the lazy license check, then forward to the
    /// parser and convert MailException into IPWorksRestException.
    /// </summary>
    public void AddCookie(string cookieName, string cookieValue) {
      if (!rtk_pass) { DoLicenseCheck(); rtk_pass = true; }
      try {
        obj.SetCookie(cookieName, cookieValue);
      }
      catch(MailException e) {
        throw new IPWorksRestException(e);
      }
      
    }

    /// <summary>
    /// Synchronous form of AttrAsync; it runs on the calling thread and throws the wrapped error
    /// directly.
    /// </summary>
    public string Attr(string attrName) {
      if (!rtk_pass) { DoLicenseCheck(); rtk_pass = true; }
      try {
        return obj.GetPathValue(attrName);
      }
      catch(MailException e) {
        throw new IPWorksRestException(e);
      }
      
    }


    /// <summary>
    /// The four keys below are answered here, before the license check, so they work even when no
    /// license has been verified; LicenseInfo uses the current rtk field, which may still be null.
    /// </summary>
    public string Config(string configurationString) {
      if(configurationString == "NodeID") {
        return NodeIdentity.GetNodeId();
      }
      if(configurationString == "BuildInfo") {
        return "20.0.8131"; 
      }
      if(configurationString == "MajorVersion") {
        return "20"; 
      }
      if(configurationString == "LicenseInfo") {
        return LicenseManager.GetLicenseInfo(34, typeof(Rest), rtk, "");
      }
      // Every other string goes to the parser's Config, and only after the license check.
      if (!rtk_pass) { DoLicenseCheck(); rtk_pass = true; }
      try {
        return obj.Config(configurationString);
      }
      catch(MailException e) {
        throw new IPWorksRestException(e);
      }
      
    }

    /// <summary>
    /// Runs on the calling thread; DeleteAsync makes the same parser call on a worker.
    /// </summary>
    public void Delete(string URL) {
      if (!rtk_pass) { DoLicenseCheck(); rtk_pass = true; }
      try {
        obj.Delete(URL);
      }
      catch(MailException e) {
        throw new IPWorksRestException(e);
      }
      
    }

    /// <summary>
    /// Forwards to obj.WaitBriefly after the license check.
    /// </summary>
    public void DoEvents() {
      if (!rtk_pass) { DoLicenseCheck(); rtk_pass = true; }
      try {
        obj.WaitBriefly();
      }
      catch(MailException e) {
        throw new IPWorksRestException(e);
      }
      
    }

    /// <summary>
    /// Runs on the calling thread; GetAsync makes the same parser call on a worker.
    /// </summary>
    public void Get(string URL) {
      if (!rtk_pass) { DoLicenseCheck(); rtk_pass = true; }
      try {
        obj.Get(URL);
      }
      catch(MailException e) {
        throw new IPWorksRestException(e);
      }
      
    }

    /// <summary>
    /// Synchronous form of HasXPathAsync; unlike the async form, a failure throws instead of
    /// returning false.
    /// </summary>
    public bool HasXPath(string XPath) {
      if (!rtk_pass) { DoLicenseCheck(); rtk_pass = true; }
      try {
        return obj.HasNode(XPath);
      }
      catch(MailException e) {
        throw new IPWorksRestException(e);
      }
      
    }

    /// <summary>
    /// Forwards to obj.Interrupt; it does not touch asyncMethodName, which is cleared only when the
    /// running task's finally block executes.
    /// </summary>
    public void Interrupt() {
      if (!rtk_pass) { DoLicenseCheck(); rtk_pass = true; }
      try {
        obj.Interrupt();
      }
      catch(MailException e) {
        throw new IPWorksRestException(e);
      }
      
    }

    /// <summary>
    /// Only the URL is passed, so any body must already be set, e.g. through PostData.
    /// </summary>
    public void Post(string URL) {
      if (!rtk_pass) { DoLicenseCheck(); rtk_pass = true; }
      try {
        obj.Post(URL);
      }
      catch(MailException e) {
        throw new IPWorksRestException(e);
      }
      
    }

    /// <summary>
    /// Same rules as Post.
    /// </summary>
    public void Put(string URL) {
      if (!rtk_pass) { DoLicenseCheck(); rtk_pass = true; }
      try {
        obj.Put(URL);
      }
      catch(MailException e) {
        throw new IPWorksRestException(e);
      }
      
    }

    /// <summary>
    /// Forwards to obj.Reset; it does not reset asyncMethodName or this object's license fields.
    /// </summary>
    public void Reset() {
      if (!rtk_pass) { DoLicenseCheck(); rtk_pass = true; }
      try {
        obj.Reset();
      }
      catch(MailException e) {
        throw new IPWorksRestException(e);
      }
      
    }

    /// <summary>
    /// Synchronous form of TryXPathAsync; a failure throws rather than yielding false.
    /// </summary>
    public bool TryXPath(string xpath) {
      if (!rtk_pass) { DoLicenseCheck(); rtk_pass = true; }
      try {
        return obj.HasNodeValue(xpath);
      }
      catch(MailException e) {
        throw new IPWorksRestException(e);
      }
      
    }


  }


}
