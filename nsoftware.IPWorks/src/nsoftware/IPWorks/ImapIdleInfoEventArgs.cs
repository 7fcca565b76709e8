using System;

namespace nsoftware.IPWorks {

  /// <summary>
  ///   Messages streaming from server during Idle.
  /// </summary>
  /// <remarks>
  ///   This event is fired in response to Untagged data messages received from the server, streamed to client during the Idle command execution. 
  /// 
  /// </remarks>
  public class ImapIdleInfoEventArgs : EventArgs {
    /// <summary>
    /// Text encoding supplied when the event is built; the getters here do not read it.
    /// </summary>
    internal string Charset;

    /// <summary>
    /// Raw untagged server line received while Idle is running.
    /// </summary>
    internal string _Message;
    /// <summary>
    /// The only writable member; the handler sets it to true to end the Idle command.
    /// </summary>
    internal bool _Cancel;

    /// <summary>
    /// ! <para> Indicates data message received from IMAP server while in Idle executing state.</para> 
    /// <para>Data message received from the server in response to Idle command when update is made.</para>
    /// 
    /// </summary>
    public string Message {
        get {
        return _Message; }
    }

    /// <summary>
    /// ! <para> Set to True to stop the Idle command.</para>
    /// 
    /// </summary>
    public bool Cancel {
        get {
        return _Cancel; }
      set {
        _Cancel = value; }
    }

  }
}
