using System;

namespace nsoftware.IPWorks {

  /// <summary>
  ///   Shows the progress of the secure connection.
  /// </summary>
  /// <remarks>
  ///   This event shows the progress of the SSL handshake.
  /// </remarks>
  public class ImapSSLStatusEventArgs : EventArgs {
    /// <summary>
    /// Text encoding supplied when the event is built; the getters here do not read it.
    /// </summary>
    internal string Charset;

    /// <summary>
    /// Copy of a handshake message that has been processed, intended for logging.
    /// </summary>
    internal string _Message;

    /// <summary>
    /// ! <para>Information about the SSL handshake.</para> 
    /// <para>Carries the copy of the processed handshake messages.  Can be used for debugging or logging at the programmer's discretion.</para>
    /// 
    /// </summary>
    public string Message {
        get {
        return _Message; }
    }

  }
}
