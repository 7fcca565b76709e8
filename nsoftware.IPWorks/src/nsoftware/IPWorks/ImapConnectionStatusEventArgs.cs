using System;

namespace nsoftware.IPWorks {

  /// <summary>
  ///   Fired when the connecting status changes.
  /// </summary>
  /// <remarks>
  ///   The ConnectionEvent event is fired when the client connects to, disconnects from,
  ///   or is disconnected from the Host.
  /// 
  ///   The ConnectionEvent event is fired for informational purposes.
  /// </remarks>
  public class ImapConnectionStatusEventArgs : EventArgs {
    /// <summary>
    /// Text encoding the component used when building this event; it is kept with the arguments but
    /// none of the getters shown here read it.
    /// </summary>
    internal string Charset;

    /// <summary>
    /// Holds the event name as text rather than the numeric codes 0 to 3 listed in the
    /// ConnectionEvent documentation, so callers compare names, not integers.
    /// </summary>
    internal string _ConnectionEvent;
    /// <summary>
    /// Zero unless the network layer supplies a reason; for protocol connections it carries the
    /// server completion code.
    /// </summary>
    internal int _StatusCode;
    /// <summary>
    /// Text matching StatusCode, or a custom message describing the connection state.
    /// </summary>
    internal string _Description;

    /// <summary>
    /// ! <para> What event triggered the firing this event. Possible values are: </para> 
    /// <para>@u<b>ceInitiatedConnect</b>@/u (0) : A connection was initiated via Connect.</para>
    /// <para>@u<b>ceConnected</b>@/u (1) : A connection to the Host has been established.</para>
    /// <para>@u<b>ceInitiatedDisconnect</b>@/u (2) : A disconnection was initiated via Disconnect.</para>
    /// <para>@u<b>ceDisconnect</b>@/u (3) : Disconnected from the Host.</para>
    /// 
    /// </summary>
    public string ConnectionEvent {
        get {
        return _ConnectionEvent; }
    }
    /// <summary>
    /// ! <para> Indicates the status code as the event is fired.</para> 
    /// <para>The StatusCode parameter is available on some networks to provide more information about the status of the connection.</para>
    /// <para>For SOCKS and Firewall connections, if the ConnectionEvent parameter is eDisconnected, the StatusCode parameter will indicate why the server disconnected. Otherwise StatusCode will be 0.</para>
    /// <para>For HTTP, FTP, SMTP, POP, and IMAP connections, StatusCode will indicate the completion code returned by the product.</para>
    /// 
    /// </summary>
    public int StatusCode {
        get {
        return _StatusCode; }
    }
    /// <summary>
    /// ! <para> Indicates the description of the StatusCode as the event is fired.</para> 
    /// <para> StatusCode and Description indicate the status of the connection.  Description provides a textual description of the value in StatusCode.</para> 
    /// <para> Description can also return a custom message describing the condition of the connection.</para>
    /// 
    /// </summary>

    public string Description {
        get {
        return _Description; }
    }

  }
}
