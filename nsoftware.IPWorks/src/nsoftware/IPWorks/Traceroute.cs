using System;
using System.ComponentModel;
using System.Reflection;
using Asn1Codec;

namespace nsoftware.IPWorks {
  /**
    * The Traceroute component implements the Internet Control Message Protocol ( ICMP) and does tracerouting.
    * <p>Use the Traceroute component to determine the path along which a packet travels when moving from one host on the
    * Internet to another. </p>
    * <p>To determine the path traveled by a packet, the IP protocol defines a special ICMP message called Time Exceeded.</p>
    */
  public class Traceroute : Component
, Asn1Codec.ITraceRouteEvents    {
    private Asn1Codec.TraceRouteClient obj;
    private Object syncObj;
    private string rtk;
    private bool rtk_pass;

    /**
      * Fired for each hop in the trace to the RemoteHost .
      */
    [Description("Fired for each hop in the trace to the RemoteHost .")]
    public  event OnHopHandler OnHop;
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireHop(int hopNumber, string hostAddress, int duration) {
      // The args object is only built when a handler is attached, so a trace with no Hop
      // subscribers allocates nothing per hop.
      if (OnHop != null) {
        TracerouteHopEventArgs e = new TracerouteHopEventArgs();
        // Charset is copied onto the args before the handler runs so that any text the args expose
        // is decoded with the component's current setting.
        e.Charset = obj._7xB();
        e._HopNumber = hopNumber;
        e._HostAddress = hostAddress;
        e._Duration = duration;
        // An exception thrown by user code must not unwind into the trace loop, so it is caught
        // here and turned into a MailException with code -1.
        try {
          OnHop(this, e);
        }
        catch (Exception ex) {
          MailException error = new MailException(ex, -1, "An unhandled error occurred in the Hop event handler: " + ex.Message);
          // The failure is first surfaced through OnError so the application sees it, and then
          // handed to obj._5 so the trace itself learns of it.
          ReportEventError(error);
          obj._5(error);
        }
      }
    }

    /**
      * Fired when the name of a hop address is found.
      */
    [Description("Fired when the name of a hop address is found.")]
    public  event OnHopResolvedHandler OnHopResolved;
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireHopResolved(int hopNumber, int statusCode, string hopHostName) {
      // Same pattern as FireHop: nothing is allocated or raised when no handler is attached.
      if (OnHopResolved != null) {
        TracerouteHopResolvedEventArgs e = new TracerouteHopResolvedEventArgs();
        e.Charset = obj._7xB();
        e._HopNumber = hopNumber;
        e._StatusCode = statusCode;
        e._HopHostName = hopHostName;
        // Handler exceptions are wrapped with code -1 and reported both to OnError and to obj._5,
        // so a faulty HopResolved handler does not escape into the trace.
        try {
          OnHopResolved(this, e);
        }
        catch (Exception ex) {
          MailException error = new MailException(ex, -1, "An unhandled error occurred in the HopResolved event handler: " + ex.Message);
          ReportEventError(error);
          obj._5(error);
        }
      }
    }

    /**
      * A generic event handler for receiving information and error messages.
      */
    [Description("Information about errors during data delivery.")]
    public  event OnErrorHandler OnError;
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireError(int errorCode, string description) {
      // Unlike the other Fire methods, a failure here is not routed back through ReportEventError,
      // because that would raise OnError again from inside a failing OnError handler.
      if (OnError != null) {
        TracerouteErrorEventArgs e = new TracerouteErrorEventArgs();
        e.Charset = obj._7xB();
        e._ErrorCode = errorCode;
        e._Description = description;
        try {
          OnError(this, e);
        }
        catch (Exception ex) {
          // Only obj._5 receives the wrapped error, so a throwing Error handler is reported once
          // and cannot recurse.
          MailException error = new MailException(ex, -1, "An unhandled error occurred in the Error event handler: " + ex.Message);
          obj._5(error);
        }
      }
    }

    /// <summary>
    /// Raises OnError directly with the code and description of a handler failure. Charset is not
    /// set here, unlike in FireError.
    /// </summary>
    private void ReportEventError(MailException ce) {
      if (OnError != null) {
        TracerouteErrorEventArgs e = new TracerouteErrorEventArgs();
        e._ErrorCode = ce.ErrorCode();
        e._Description = ce.GetDescription();
        // This call is not wrapped in try/catch, so an exception from the Error handler propagates
        // to the Fire method that called this.
        OnError(this, e);
      }
    }

    /// <summary>
    /// Raised once per TraceToAsync call, from the worker thread, when the trace finishes or fails.
    /// </summary>
    public  event OnTraceToCompletedHandler TraceToCompleted;


    /**
      * Gets or sets an object that can be used to synchronize access to this component.An object that can be used to synchronize access to this component.
      */
    [Description("Gets or sets an object that can be used to synchronize access to this component.")]
    public Object SyncRoot {
      get {
        // The lock object lives in obj, not in the syncObj field, so setting SyncRoot replaces
        // what obj locks on.
        return obj._daC();
      }
      set {
        obj._esc(value);
      }
    }
    /**
      * The maximum number of hops to allow for a trace.
      * <p>This property can be used to limit the extent of the ICMP traceroute. This property can also be used to obtain "Destination unreachable—Network unreachable" messages (ICMP Type 3 messages, Code 0). If a router receives an Echo Request message carrying a source route option with an invalid address in the IP Options field, it will return this message.</p><p>A hop limit of 0 will do a local connection test. Minimum value is 0. Default value is 64.</p>
      */
    [DefaultValueAttribute(64)]
    [Description("The maximum number of hops to allow for a trace.")]
    [Category("TraceRoute")]
    public  int HopLimit {
      // Every accessor converts MailException into IPWorksTracerouteException, so callers only
      // ever see the component's own exception type.
      get  {
        try {
          return obj.GetMaxHopCount();
        }
        catch(MailException ex) {
          throw new IPWorksTracerouteException(ex);
        }
      } 
      set {
        try {
          obj.SetMaxHopCount(value);
        }
        catch(MailException ex) {
          throw new IPWorksTracerouteException(ex);
        }
      } // set 
    } // HopLimit 

    /**
      * A collection of hops to the RemoteHost .
      */
    [Description("A collection of hops to the RemoteHost .")]
    [Category("TraceRoute")]
    public  TraceHopList Hops {
      get  {
        try {
          // A new TraceHopList is built on every read; hold on to the result rather than reading
          // Hops repeatedly inside a loop.
          return new TraceHopList(this.obj.GetHops(), true);
        }
        catch(MailException ex) {
          throw new IPWorksTracerouteException(ex);
        }
      } 
    } // Hops 

    /**
      * Maximum amount of time to wait for an individual hop to complete.
      * <p>The maximum amount of time to wait for an individual hop to complete (in milliseconds). This defaults to 10 milliseconds. </p>
      */
    [DefaultValueAttribute(10)]
    [Description("Maximum amount of time to wait for an individual hop to complete.")]
    [Category("TraceRoute")]
    public  int HopTimeout {
      get  {
        try {
          return obj.GetHopTimeoutCount();
        }
        catch(MailException ex) {
          throw new IPWorksTracerouteException(ex);
        }
      } 
      set {
        try {
          obj.SetHopTimeoutCount(value);
        }
        catch(MailException ex) {
          throw new IPWorksTracerouteException(ex);
        }
      } // set 
    } // HopTimeout 

    /**
      * The current status of the component.
      * <p>Useful if the application is running in the background  while the component is busy contacting the host specified in the RemoteHost property.</p>
      */
    [DefaultValueAttribute(true)]
    [Description("The current status of the component.")]
    [Category("TraceRoute")]
    public  bool Idle {
      get  {
        try {
          // Idle is the inverse of the running state, so it reads true before any trace and after
          // one completes.
          return obj.IsNotRunning();
        }
        catch(MailException ex) {
          throw new IPWorksTracerouteException(ex);
        }
      } 
    } // Idle 

   

    /**
      * The name of the local host or user-assigned IP interface through which connections are initiated or accepted.
      * <p>This property allows the user to specify which IP address to bind to locally for connecting or accepting connections.  On a system with more than one IP interface, this allows the user to control which interface will be used.</p><p>If not specified, an appropriate IP address will be determined by the underlying operating system.</p>
      */
    [DefaultValueAttribute("")]
    [Description("The name of the local host or user-assigned IP interface through which connections are initiated or accepted.")]
    [Category("TraceRoute")]
    public  string LocalHost {
      get  {
        try {
          return obj._rnb();
        }
        catch(MailException ex) {
          throw new IPWorksTracerouteException(ex);
        }
      } 
      set {
        try {
          obj._eY(value);
        }
        catch(MailException ex) {
          throw new IPWorksTracerouteException(ex);
        }
      } // set 
    } // LocalHost 

    /**
      * The address of a host to trace to.
      */
    [DefaultValueAttribute("")]
    [Description("The address of a host to trace to.")]
    [Category("TraceRoute")]
    public  string RemoteHost {
      get  {
        try {
          return obj._fb();
        }
        catch(MailException ex) {
          throw new IPWorksTracerouteException(ex);
        }
      } 
      set {
        try {
          // Assigning RemoteHost calls obj.TraceRoute rather than a plain setter, so setting this
          // property does more than store the host name.
          obj.TraceRoute(value);
        }
        catch(MailException ex) {
          throw new IPWorksTracerouteException(ex);
        }
      } // set 
    } // RemoteHost 

    /**
      * Determines whether the component resolves the host name for each host during the trace.
      * <p>Specifies that the component attempt to resolve host names for each IP address encountered in the traceroute.</p>
      */
    [DefaultValueAttribute(false)]
    [Description("Determines whether the component resolves the host name for each host during the trace.")]
    [Category("TraceRoute")]
    public  bool ResolveNames {
      get  {
        try {
          return obj.IsResolvingNames();
        }
        catch(MailException ex) {
          throw new IPWorksTracerouteException(ex);
        }
      } 
      set {
        try {
          obj.SetResolveNames(value);
        }
        catch(MailException ex) {
          throw new IPWorksTracerouteException(ex);
        }
      } // set 
    } // ResolveNames 

    /**
      * A timeout for the component.
      * <p>The component will abort a blocking operation if a response is not received in the number of seconds specified by Timeout.</p>
      */
    [DefaultValueAttribute(60)]
    [Description("A timeout for the component.")]
    [Category("TraceRoute")]
    public  int Timeout {
      get  {
        try {
          return obj._bAA();
        }
        catch(MailException ex) {
          throw new IPWorksTracerouteException(ex);
        }
      } 
      set {
        try {
          obj._JOB(value);
        }
        catch(MailException ex) {
          throw new IPWorksTracerouteException(ex);
        }
      } // set 
    } // Timeout 

    /// <summary>
    /// The first four keys are answered locally without touching obj and without a licence check,
    /// so they work even before the licence has been validated.
    /// </summary>
    public string Config( string configurationString ) {
      if (configurationString == "NodeID") {
        return Asn1Codec.NodeIdentity._Oab();
      }
      if (configurationString == "BuildInfo") {
        return "20.0.8131";
      }
      if (configurationString == "MajorVersion") {
        return "20";
      }
      if (configurationString == "LicenseInfo") {
        // 48 is the product code passed to every LicenseManager call in this class and must match
        // the one used by DoLicenseCheck and RuntimeLicense.
        return Asn1Codec.LicenseManager._98b(48, typeof(Traceroute), rtk, "");
      }
      // The licence is checked lazily on the first real operation. rtk_pass then ensures it runs
      // only once per instance.
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass = true;
      }
      try {
        return obj._l0A(configurationString);
      } 
      catch( MailException ex ) {
        throw new IPWorksTracerouteException( ex );
      }
    }

    /**
      * This method processes events from the internal message queue and raises events in the client
      * if any are pending.
      */
    public void DoEvents() {
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass = true;
      }
      try {
        obj._pqc();
      } 
      catch( MailException ex ) {
        throw new IPWorksTracerouteException( ex );
      }
    }

 
    /// <summary>
    /// Interrupt also goes through the licence gate, so the first call on an unlicensed instance
    /// performs the check here.
    /// </summary>
    public void Interrupt(  ) {
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass = true;
      }
      try {
        obj._QCB();
      } 
      catch( MailException ex ) {
        throw new IPWorksTracerouteException( ex );
      }
    }

    /**
      * Resets the state of the component.
      * <p>This method resets all the properties of the component to their default values and terminates any outstanding connections.</p>
      */
    public void Reset(  ) {
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass = true;
      }
      try {
        // Reset only restores properties inside obj. The licence state in rtk and rtk_pass is
        // kept.
        obj.Reset();
      } 
      catch( MailException ex ) {
        throw new IPWorksTracerouteException( ex );
      }
    }


    /* Tries to connect to host and fire OnHopResolved and OnHop for each router along the way on a per ICMP packet basis. */
    /// <include file='Traceroute.xml' path='doc/method[@name="TraceTo(String)"]/*' />
    public void TraceTo(String host) {
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass = true;
      }
      try {
        // Blocking call: it returns when the trace ends, while Hop and HopResolved fire on the
        // calling thread.
        obj.StartTraceRoute(host);
      } 
      catch( MailException ex ) {
        throw new IPWorksTracerouteException( ex );
      }
    }

    /// <include file='Traceroute.xml' path='doc/method[@name="TraceToAsync(String)"]/*' />
    public System.Threading.Tasks.Task TraceToAsync(String host) {
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass = true;
      }
      // Only one async operation may run per instance. A second call while asyncMethodName is
      // non-empty throws instead of queuing.
      if (asyncMethodName.Length > 0) {
        throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
      }
      // The name is set before Task.Run starts, so a second call that arrives right away already
      // sees the first one as busy.
      asyncMethodName = "TraceToAsync";
      return System.Threading.Tasks.Task.Run(() =>
      {
        // A MailException is captured instead of rethrown, so the returned Task completes normally
        // and the error reaches the caller only through TraceToCompleted's ErrorCode and
        // Description.
        MailException error = null;
        try {
          obj.StartTraceRoute(host);
        } 
        catch( MailException ex ) {
          error = ex;
        }
        finally {
          // The busy marker is cleared in finally, before the completion event is raised, so a
          // TraceToCompleted handler may start another TraceToAsync.
          asyncMethodName = "";
          if (TraceToCompleted != null) {
            TracerouteAsyncCompletedEventArgs args = new TracerouteAsyncCompletedEventArgs();
            // On success ErrorCode stays 0 and Description stays null.
            if (error != null) {
              args._ErrorCode = error.ErrorCode();
              args._Description = error.GetDescription();
            }
            TraceToCompleted(this, args);
          }
        }
      }
      );
    }


    private string asyncMethodName = "";
    /// <summary>
    /// Stored by the context constructor but not read anywhere in this class.
    /// </summary>
    object uiContext;
    static bool IsAndroid = false;
    static Assembly UIAssembly = null;

    /**
      * Creates an instance of Traceroute.
      */
    public Traceroute() : this("") {
    }

    /// <summary>
    /// The context is assigned after this("") has fully built obj, so it is never visible during
    /// construction.
    /// </summary>
    public Traceroute(object context) : this("") {
      uiContext = context;
    }


    /**
      * Creates an instance of Traceroute. This overloaded constructor takes a licensekey as a parameter.
      * <p>The Traceroute component implements the Internet Control Message Protocol ( ICMP) and does tracerouting. </p>
      */
    public Traceroute(string rtk) {
      try 
      {
        syncObj = new Object();
        // obj receives this instance as its event sink, because Traceroute implements
        // ITraceRouteEvents, and shares syncObj as its lock.
        obj = new Asn1Codec.TraceRouteClient(this, syncObj);
        // These values mirror the DefaultValue attributes on HopLimit (64), HopTimeout (10),
        // ResolveNames (false) and Timeout (60). Keep the two in step, or designers will serialise
        // the wrong values.
        obj.SetMaxHopCount(64);
        obj.SetHopTimeoutCount(10);
        obj.SetResolveNames(false);
        obj._JOB(60);
      }
      catch( MailException ) { }
      // A null or empty key defers the licence check to the first method call. A non-empty key is
      // checked immediately in the constructor.
      if ((null != rtk) && (0 < rtk.Length))
      {
        this.rtk = rtk;
        DoLicenseCheck();
        rtk_pass = true;
      }
    } // Traceroute

    /**
      * Disposes of the .NET component.
      */
    private void MyDispose() { 
      // obj is disposed before base.Dispose, and the finally guarantees base disposal even if
      // obj.Dispose throws.
      obj.Dispose();
    }

    protected override void Dispose(bool disposing) { 
      try 
      {
        MyDispose();
      } 
      finally 
      {
        base.Dispose(disposing);
      }
    }

    private void DoLicenseCheck() {
      try 
      {
        // Only LicenseException is caught here. Any other exception from LicenseManager propagates
        // to the caller of the operation.
        Asn1Codec.LicenseManager._zDb( 48, typeof(Traceroute), rtk );
      } catch( LicenseException ex) 
      {
        string cap = "IPWorks 2020 (Traceroute)";
        string msg = ex.Message;
        ShowTrialDialog(msg, cap);
        rtk_pass = true;
      }
    }

    private void ShowTrialDialog(string error, string title)
{
}

    /**
      * Runtime license key (derived automatically from the development license).
      */
    [DefaultValue("")]
    [Category("TraceRoute")]
    [Description("Runtime license key (derived automatically from the development license).")]
    public string RuntimeLicense
    {
      get
      {
        // An explicitly set key wins. Otherwise one is derived on first read and cached in rtk.
        if (this.rtk != null && this.rtk.Length > 0)
          return this.rtk;

        try 
        {
          // rc is required by the ref signature, but its value is not inspected.
          int rc = 0;
          rtk = Asn1Codec.LicenseManager._10c( 48, typeof(Traceroute), ref rc );
        }
        catch( Exception ) {  }

        if (this.rtk != null)
            return this.rtk;
        return "";
      }
      set
      {
        // Null or empty assignments are ignored, so they cannot clear a stored key. Only "-"
        // clears it.
        if (null != value && 0 < value.Length)
          rtk = value;
        // "-" is first stored by the length check above and is then replaced with null here.
        if ("-" == value) 
          rtk = null;
      }
    } // RuntimeLicense

    /**
      * Information about the component. Click to visit the product web page.
      */
    [DefaultValue("IPWorks 2020 - www.nsoftware.example")]
    [Description("Information about the component. Click to visit the product web page.")]
    public String About {
      get {
        return "IPWorks 2020 [Build 8131]";
      }
      // The setter is a deliberate no-op, so designer-serialised assignments to About have no
      // effect.
      set {
      }
    }


    public delegate void OnErrorHandler(object sender, TracerouteErrorEventArgs e);
    public delegate void OnHopHandler(object sender, TracerouteHopEventArgs e);
    public delegate void OnHopResolvedHandler(object sender, TracerouteHopResolvedEventArgs e);
    public delegate void OnTraceToCompletedHandler(object sender, TracerouteAsyncCompletedEventArgs e);
  }
}
