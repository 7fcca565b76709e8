using System;
using System.Runtime.InteropServices;
using System.ComponentModel;
using System.Reflection;
using Asn1Codec;

namespace nsoftware.IPWorks {
  /// <summary>
  /// Thrown by every Udpport member in place of the internal MailException, so callers catch a
  /// single type.
  /// </summary>
  public class IPWorksUdpportException : IPWorksException {
    public IPWorksUdpportException() {
    }

    public IPWorksUdpportException(string msg) : base(msg) {
    }

    public IPWorksUdpportException(string msg, Exception e) : base(msg, e) {
    }

    /// <summary>
    /// Internal so that only the component can wrap an internal error. The public constructors
    /// serve application code.
    /// </summary>
    internal IPWorksUdpportException(MailException e) : base(e) {
    }
  }

  public class UdpportDataInEventArgs : EventArgs {

    /// <summary>
    /// Holds the caller's array as is. FireDataIn stores the received array without copying it.
    /// </summary>
    internal byte[] _DatagramB;
    public byte[] DatagramB {
      get { return _DatagramB; }
    }
    public string Datagram {
      // Decoded on every read with the component charset captured when the event fired. Read
      // DatagramB when the raw bytes are needed.
      get { return Support.TextCodec._GYb(DatagramB, Charset); }
    }

    internal string _SourceAddress;
    public string SourceAddress {
      get { return _SourceAddress; }
    }

    internal int _SourcePort;
    public int SourcePort {
      get { return _SourcePort; }
    }

    /// <summary>
    /// Filled by FireDataIn from obj._7xB(), so Datagram decodes with the setting that was active
    /// when the data arrived.
    /// </summary>
    internal string Charset;

    public UdpportDataInEventArgs() {
    }

  }

  public class UdpportErrorEventArgs : EventArgs {
    internal int _ErrorCode;
    public int ErrorCode {
      get { return _ErrorCode; }
    }

    internal string _Description;
    public string Description {
      get { return _Description; }
    }

    internal string Charset;

    public UdpportErrorEventArgs() {
    }
  }

  /// <summary>
  /// Carries no data. The event only signals that sending may resume.
  /// </summary>
  public class UdpportReadyToSendEventArgs : EventArgs {

    internal string Charset;

    public UdpportReadyToSendEventArgs() {
    }

  }


  /// <summary>
  /// ErrorCode 0 and a null Description mean the send succeeded.
  /// </summary>
  public class UdpportAsyncCompletedEventArgs : EventArgs {
    internal int _ErrorCode;
    public int ErrorCode {
      get { return _ErrorCode; }
    }

    internal string _Description;
    public string Description {
      get { return _Description; }
    }

    public UdpportAsyncCompletedEventArgs() {
    }
  }



  /**
    * The UDPPort component is used to send and receive UDP packets (datagrams).
    * <p>The
    * UDPPort component sends and receives data to and from
    * one UDP remote port, set in the RemoteHost and RemotePort properties.</p>
    * <p>To intiate communications, first set
    * the RemoteHost and RemotePort properties and then set the
    * Active property to True.</p>
    * <p>Once communications are initiated, data to be
    * sent must be formatted in the DataToSend property.</p>
    * <p>To send the data enclosed in the DataToSend property, the Send method must be used.
    * This process clears the DataToSend property, so the property must be formatted again before the next send operation.</p>
    * <p>To receive the data, you must handle the DataIn event. Valid data may be read from the DataInB property within the event handler.
    * Note that this property devalidates when the event handler exits.</p>
    * <p>If the Send method is used and the component has not been bound to a local port,
    * the underlying operating system will choose a locally<br/> unused port between 1024 and 5000, inclusive. The LocalPort property
    * can be detrimined after the Active property has been set to true.</p>
    * <p>Not all Internet Protocol (IP) hosts support the relatively new UDP diagnostic services.
    * If the remote side of a UDP connection does not support UDP diagnostic services, an "ICMP Destination Unreachable - Port Unreachable"
    * is generated and forwarded back to the client IP address (host address). In this case, the remote host will return an error.
    * Since this error is generated after the data is sent, it cannot be processed until Send is called again or the close method is called.</p>
    * <p>To obtain more information concerning data sent from the local port refer to packets 17, "Source UDP Port" field,
    * and 18, "Destination UDP Port" field of the IP Packet Format. The error information also contains the port the UDP packet (datagram) was sent to.
    * Refer to packets 26-53 of the IP Packet Format for more information.</p>
    * <p>For more information about UDP, refer to RFC 768 where the UDP protocol was defined:
    * <pre>  ftp://ds.internic.net/rfc/rfc768.txt</pre></p>
    */
  public class Udpport : Component
, Asn1Codec.IUdpEvents    {
    /// <summary>
    /// All socket state lives in obj. This class only forwards to it and translates exceptions and
    /// events.
    /// </summary>
    private Asn1Codec.RawDataChannel obj;
    private Object syncObj;
    private string rtk;
    private bool rtk_pass;

    /**
      * Fired when data is received.
      */
    [Description("Fired when data is received.")]
    public  event OnDataInHandler OnDataIn;
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireDataIn(byte[] datagram, string sourceAddress, int sourcePort) {
      // Args are built only when a handler is attached, so unobserved datagrams cost no allocation
      // here.
      if (OnDataIn != null) {
        UdpportDataInEventArgs e = new UdpportDataInEventArgs();
        e.Charset = obj._7xB();
        // The datagram array is passed to the handler without a copy.
        e._DatagramB = datagram;
        e._SourceAddress = sourceAddress;
        e._SourcePort = sourcePort;
        try {
          OnDataIn(this, e);
        }
        catch (Exception ex) {
          // A throwing DataIn handler is wrapped with code -1, reported through OnError, and
          // passed to obj._5 instead of unwinding into the receive path.
          MailException error = new MailException(ex, -1, "An unhandled error occurred in the DataIn event handler: " + ex.Message);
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
      // A throwing Error handler is passed only to obj._5, not back through ReportEventError, so
      // OnError cannot recurse into itself.
      if (OnError != null) {
        UdpportErrorEventArgs e = new UdpportErrorEventArgs();
        e.Charset = obj._7xB();
        e._ErrorCode = errorCode;
        e._Description = description;
        try {
          OnError(this, e);
        }
        catch (Exception ex) {
          MailException error = new MailException(ex, -1, "An unhandled error occurred in the Error event handler: " + ex.Message);
          obj._5(error);
        }
      }
    }
    /**
      * Fired when the component is ready to send data.
      */
    [Description("Fired when the component is ready to send data.")]
    public  event OnReadyToSendHandler OnReadyToSend;
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireReadyToSend() {
      // Same guard and wrapping as DataIn, so a faulty ReadyToSend handler is reported rather than
      // propagated.
      if (OnReadyToSend != null) {
        UdpportReadyToSendEventArgs e = new UdpportReadyToSendEventArgs();
        e.Charset = obj._7xB();
        try {
          OnReadyToSend(this, e);
        }
        catch (Exception ex) {
          MailException error = new MailException(ex, -1, "An unhandled error occurred in the ReadyToSend event handler: " + ex.Message);
          ReportEventError(error);
          obj._5(error);
        }
      }
    }

    /// <summary>
    /// Charset is not set on these args, unlike in FireError.
    /// </summary>
    private void ReportEventError(MailException ce) {
      if (OnError != null) {
        UdpportErrorEventArgs e = new UdpportErrorEventArgs();
        e._ErrorCode = ce.ErrorCode();
        e._Description = ce.GetDescription();
        // Not guarded, so an exception from the Error handler escapes to the Fire method that
        // called this.
        OnError(this, e);
      }
    }

    /// <summary>
    /// Raised on the worker thread when a SendAsync call finishes, whether it succeeded or failed.
    /// </summary>
    public  event OnSendCompletedHandler SendCompleted;


    /**
      * Gets or sets an object that can be used to synchronize access to this component.An object that can be used to synchronize access to this component.
      */
    [Description("Gets or sets an object that can be used to synchronize access to this component.")]
    public Object SyncRoot {
      get {
        // SyncRoot reads and writes the lock held by obj, not the local syncObj field.
        return obj._daC();
      }
      set {
        obj._esc(value);
      }
    }
    /**
      * Enables or disables data reception (the DataIn event).
      * <p>By default, the component accepts data only when communications are active (Active property is set to True).  When AcceptData is set to False, the component will reject any data that arrives while communications are active.  The data will not cause the DataIn event to fire.</p>
      */
    [DefaultValueAttribute(true)]
    [Description("Enables or disables data reception (the DataIn event).")]
    [Category("UDPPort")]
    public  bool AcceptData {
      get  {
        try {
          // When this is false, arriving data is rejected and DataIn does not fire for it.
          return obj._2bc();
        }
        catch(MailException ex) {
          throw new IPWorksUdpportException(ex);
        }
      } 
      set {
        try {
          obj._mNc(value);
        }
        catch(MailException ex) {
          throw new IPWorksUdpportException(ex);
        }
      } // set 
    } // AcceptData 

    /**
      * Enables or disables sending and receiving of data.
      * <p>By default, the component is not communicating and all related properties and events are dormant.  Setting Active to True
      * initializes the component, sets the local port and allows communication.  Setting it to False
      * breaks the connection and reinitializes the component.</p>
      */
    [DefaultValueAttribute(false)]
    [Description("Enables or disables sending and receiving of data.")]
    [Category("UDPPort")]
    public  bool Active {
      get  {
        try {
          return obj._PeA();
        }
        catch(MailException ex) {
          throw new IPWorksUdpportException(ex);
        }
      } 
      set {
        try {
          // Assigning Active drives the socket inside obj. Failures surface as
          // IPWorksUdpportException.
          obj._YFb(value);
        }
        catch(MailException ex) {
          throw new IPWorksUdpportException(ex);
        }
      } // set 
    } // Active 

    /**
      * A string of data to be sent to the remote host.  Write-only property. Byte[] version.
      * <p>The data to be sent is entered in the DataToSend property.  This property is write-only.  Setting its value will cause the component to attempt to send the data. If the component is not already initialized, it sets UDPPorts local port, initializes and then attempts to send the data.</p>
      */
    /// <include file='UDPPort.xml' path='doc/property[@name="DataToSend_ByteA"]/*' />
    [Description("A string of data to be sent to the remote host.  Write-only property.")]
    [Category("UDPPort")]
    public  byte[] DataToSendB {
      get  {
        try {
          // Write-only in practice: the getter always returns a new empty array and never the last
          // value sent.
          return new byte[]{};
        }
        catch(MailException ex) {
          throw new IPWorksUdpportException(ex);
        }
      } 
      set {
        try {
          // The array is cloned before it is handed on, so later changes to the caller's buffer
          // cannot alter what is sent. Null is forwarded as null.
          obj._MNb((null!=value? ((byte[])value.Clone() ) : null));
        }
        catch(MailException ex) {
          throw new IPWorksUdpportException(ex);
        }
      } // set 
    } // DataToSend_ByteA 

    /**
      * A string of data to be sent to the remote host.  Write-only property.
      * <p>The data to be sent is entered in the DataToSend property. This property is write-only. Setting its value will cause the component to attempt to send the data. If the component is not already initialized, it sets UDPPorts local port, initializes and then attempts to send the data.</p>
      */
    [DefaultValueAttribute("")]
    [Description("A string of data to be sent to the remote host.  Write-only property.")]
    [Category("UDPPort")]
    public  string DataToSend {
      get  {
        try {
          // Always returns "". Use Send, or keep a local copy, if the last payload is needed.
          return "";
        }
        catch(MailException ex) {
          throw new IPWorksUdpportException(ex);
        }
      } 
      set {
        try {
          // The string is encoded to bytes with the component's current charset before sending, so
          // changing the charset changes the bytes that go out.
          obj._MNb(Support.TextCodec._Iu(value, this.obj._7xB()));
        }
        catch(MailException ex) {
          throw new IPWorksUdpportException(ex);
        }
      } // set 
    } // DataToSend 

    /// <include file='UDPPort.xml' path='doc/method[@name="SetDataToSend()"]/*' />
    public void SetDataToSend(byte[] value, int offset, int length) {
      try {
        // Only the bytes from offset to offset+length are sent. Range checking is left to
        // SliceBytes.
        obj._MNb(Asn1Codec.CodecUtilities.SliceBytes(value, offset, length));
      } 
      catch( MailException ex ) {
        throw new IPWorksUdpportException( ex );
      }
    }


    /**
      * If set to True, it forces the socket to send data directly to interface (no routing).
      * <p>Setting this property prevents packets that leave the socket from being routed according to their TTL (Time To Live) IP packet fields. This may be useful for tracerouting or to simulate a mobile host without going through a router.</p>
      */
    [DefaultValueAttribute(false)]
    [Description("If set to True, it forces the socket to send data directly to interface (no routing).")]
    [Category("UDPPort")]
    public  bool DontRoute {
      get  {
        try {
          return obj._fQA();
        }
        catch(MailException ex) {
          throw new IPWorksUdpportException(ex);
        }
      } 
      set {
        try {
          obj._ezb(value);
        }
        catch(MailException ex) {
          throw new IPWorksUdpportException(ex);
        }
      } // set 
    } // DontRoute 

    /**
      * The name of the local host or user-assigned IP interface through which connections are initiated or accepted.
      * <p>This property allows the user to specify which IP address to bind to locally for connecting or accepting connections.  On a system with more than one IP interface, this allows the user to control which interface will be used.</p><p>If not specified, an appropriate IP address will be determined by the underlying operating system.  This could vary from connection to connection if there is more than one IP interface on the host.</p> <p>For example, to listen only on the local loopback IP interface, the value of this property should be "localhost".</p>
      */
    [DefaultValueAttribute("")]
    [Description("The name of the local host or user-assigned IP interface through which connections are initiated or accepted.")]
    [Category("UDPPort")]
    public  string LocalHost {
      get  {
        try {
          return obj._rnb();
        }
        catch(MailException ex) {
          throw new IPWorksUdpportException(ex);
        }
      } 
      set {
        try {
          obj._eY(value);
        }
        catch(MailException ex) {
          throw new IPWorksUdpportException(ex);
        }
      } // set 
    } // LocalHost 

    /**
      * The UDP port in the local host where UDPPort binds.
      */
    [DefaultValueAttribute(0)]
    [Description("The UDP port in the local host where UDPPort binds.")]
    [Category("UDPPort")]
    public  int LocalPort {
      get  {
        try {
          return obj._jqA();
        }
        catch(MailException ex) {
          throw new IPWorksUdpportException(ex);
        }
      } 
      set {
        try {
          // 0 is the default and lets the system choose the port. The chosen port can be read back
          // once Active is true.
          obj._sob(value);
        }
        catch(MailException ex) {
          throw new IPWorksUdpportException(ex);
        }
      } // set 
    } // LocalPort 

    /**
      * The address of the remote host.  Domain names are resolved to IP addresses.
      * <p>This property can be set to either an IP address or the host name.  When this property is set to a host name, the component will do a DNS lookup to determine the IP address.</p><p>This property is required.</p>
      */
    [DefaultValueAttribute("")]
    [Description("The address of the remote host.  Domain names are resolved to IP addresses.")]
    [Category("UDPPort")]
    public  string RemoteHost {
      get  {
        try {
          return obj._fb();
        }
        catch(MailException ex) {
          throw new IPWorksUdpportException(ex);
        }
      } 
      set {
        try {
          obj._Hvb(value);
        }
        catch(MailException ex) {
          throw new IPWorksUdpportException(ex);
        }
      } // set 
    } // RemoteHost 

    /**
      * The UDP port in the remote host.
      * <p>This property identifies the remote communications endpoint of the component. The communication will be established between the port specified by this property and the local port, defined by LocalPort.</p><p>For a list of pre-defined ports, ftp to ds.internic.net.  Refer to file rfc/iana/assignments/port-numbers. </p>
      */
    [DefaultValueAttribute(0)]
    [Description("The UDP port in the remote host.")]
    [Category("UDPPort")]
    public  int RemotePort {
      get  {
        try {
          return obj._6J();
        }
        catch(MailException ex) {
          throw new IPWorksUdpportException(ex);
        }
      } 
      set {
        try {
          obj._62(value);
        }
        catch(MailException ex) {
          throw new IPWorksUdpportException(ex);
        }
      } // set 
    } // RemotePort 

    /**
      * The maximum number of subnets that a datagram can traverse.
      * <p>Setting this property controls how far out the component will be able to send UDP packets (specifically, through how many subnets).</p>
      */
    [DefaultValueAttribute(0)]
    [Description("The maximum number of subnets that a datagram can traverse.")]
    [Category("UDPPort")]
    public  int TimeToLive {
      get  {
        try {
          // The constructor sets 0, which matches the DefaultValue attribute.
          return obj.GetTimeToLive();
        }
        catch(MailException ex) {
          throw new IPWorksUdpportException(ex);
        }
      } 
      set {
        try {
          obj.SetTimeToLive(value);
        }
        catch(MailException ex) {
          throw new IPWorksUdpportException(ex);
        }
      } // set 
    } // TimeToLive 

    /// <summary>
    /// These four keys bypass obj and the licence check, exactly as in Traceroute.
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
        // 13 is this component's product code, used consistently in DoLicenseCheck and
        // RuntimeLicense.
        return Asn1Codec.LicenseManager._98b(13, typeof(Udpport), rtk, "");
      }
      // The licence is checked once, on the first operation other than those keys. rtk_pass
      // prevents repeated checks.
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass = true;
      }
      try {
        return obj._l0A(configurationString);
      } 
      catch( MailException ex ) {
        throw new IPWorksUdpportException( ex );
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
        throw new IPWorksUdpportException( ex );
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
        obj.Reset();
      } 
      catch( MailException ex ) {
        throw new IPWorksUdpportException( ex );
      }
    }

    /// <include file='UDPPort.xml' path='doc/method[@name="Send()"]/*' />
    public void Send(byte[] text) {
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass = true;
      }
      try {
        // Sends the given bytes through obj. This path does not copy the array the way DataToSendB
        // does.
        obj._vrC(text);
      } 
      catch( MailException ex ) {
        throw new IPWorksUdpportException( ex );
      }
    }

    /// <include file='UDPPort.xml' path='doc/method[@name="SendAsync(byte[])"]/*' />
    public System.Threading.Tasks.Task SendAsync(byte[] text) {
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass = true;
      }
      // One async send per instance at a time. A second call throws immediately rather than
      // waiting.
      if (asyncMethodName.Length > 0) {
        throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
      }
      asyncMethodName = "SendAsync";
      // The caller must not modify text until the task completes, because the worker reads the
      // same array.
      return System.Threading.Tasks.Task.Run(() =>
      {
        MailException error = null;
        try {
          obj._vrC(text);
        } 
        catch( MailException ex ) {
          // The error is delivered through SendCompleted instead of faulting the returned Task.
          error = ex;
        }
        finally {
          // Cleared before SendCompleted fires, so a handler may start the next SendAsync.
          asyncMethodName = "";
          if (SendCompleted != null) {
            UdpportAsyncCompletedEventArgs args = new UdpportAsyncCompletedEventArgs();
            if (error != null) {
              args._ErrorCode = error.ErrorCode();
              args._Description = error.GetDescription();
            }
            SendCompleted(this, args);
          }
        }
      }
      );
    }
    



    /**
      * Creates an instance of Udpport.
      */
    public Udpport() : this("") {
    }

 
    private string asyncMethodName = "";
    object uiContext;
    static bool IsAndroid = false;
    static Assembly UIAssembly = null;

    public Udpport(object context) : this("") {
      uiContext= context;
    }


    /**
      * Creates an instance of Udpport. This overloaded constructor takes a licensekey as a parameter.
      * <p>The UDPPort component is used to send and receive UDP packets (datagrams). The UDPPort component sends and receives data to and from
      * one UDP remote port, set in the RemoteHost and RemotePort properties.</p>
      */
    public Udpport(string rtk) {
      try 
      {
        syncObj = new Object();
        // this is registered as the IUdpEvents sink, so obj calls back into FireDataIn, FireError
        // and FireReadyToSend.
        obj = new Asn1Codec.RawDataChannel(this, syncObj);
        // These explicit values match the DefaultValue attributes: LocalPort 0, RemoteHost "",
        // RemotePort 0 and TimeToLive 0.
        obj._sob(0);
        obj._Hvb("");
        obj._62(0);
        obj.SetTimeToLive(0);
      }
      catch( MailException ) { }
      // Only a non-empty key triggers an eager check. Otherwise the first operation performs it.
      if ((null != rtk) && (0 < rtk.Length))
      {
        this.rtk = rtk;
        DoLicenseCheck();
        rtk_pass = true;
      }
    } // Udpport

    /**
      * Disposes of the .NET component.
      */
    private void MyDispose() { 
      obj.Dispose();
    }

    /// <summary>
    /// obj is disposed first, and base.Dispose still runs if that throws.
    /// </summary>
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
        // Only LicenseException is handled here. Other exceptions propagate to the calling
        // operation.
        Asn1Codec.LicenseManager._zDb( 13, typeof(Udpport), rtk );
      } catch( LicenseException ex) 
      {
        string cap = "IPWorks 2020 (Udpport)";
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
    [Category("UDPPort")]
    [Description("Runtime license key (derived automatically from the development license).")]
    public string RuntimeLicense
    {
      get
      {
        // A stored non-empty key is returned as is. Otherwise one is derived once and cached.
        if (this.rtk != null && this.rtk.Length > 0)
          return this.rtk;

        try 
        {
          int rc = 0;
          rtk = Asn1Codec.LicenseManager._10c( 13, typeof(Udpport), ref rc );
        }
        catch( Exception ) {  }

        if (this.rtk != null)
            return this.rtk;
        return "";
      }
      set
      {
        // Null and empty values are ignored. "-" is the only way to clear the key.
        if (null != value && 0 < value.Length)
          rtk = value;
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
      set {
      }
    }


    public delegate void OnDataInHandler(object sender, UdpportDataInEventArgs e);
    public delegate void OnErrorHandler(object sender, UdpportErrorEventArgs e);
    public delegate void OnReadyToSendHandler(object sender, UdpportReadyToSendEventArgs e);
    public delegate void OnSendCompletedHandler(object sender, UdpportAsyncCompletedEventArgs e);
  }

}
