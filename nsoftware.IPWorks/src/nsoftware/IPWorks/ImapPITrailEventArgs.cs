using System;

namespace nsoftware.IPWorks {

  /// <summary>
  ///   Fires after each message is sent to or received from the server.
  /// </summary>
  /// <remarks>
  ///   Fires after each message is sent to or received from the server.
  /// </remarks>
  public class ImapPITrailEventArgs : EventArgs {
    /// <summary>
    /// Text encoding supplied when the event is built; the getters here do not read it.
    /// </summary>
    internal string Charset;

    /// <summary>
    /// An integer that tells whether the line was sent or received.
    /// </summary>
    internal int _Direction;
    /// <summary>
    /// Holds the most recent line or block of bytes exchanged with the server.
    /// </summary>
    internal string _Message;

    /// <summary>
    /// ! <para> Whether the message was " Sent" or " Received" by the client</para>
    /// 
    /// </summary>
    public int Direction {
        get {
        return _Direction; }
    }
    /// <summary>
    /// ! <para> Contains either the line or sequence of bytes recently sent or received by the client.</para>
    /// 
    /// </summary>

    public string Message {
        get {
        return _Message; }
    }

  }
}
