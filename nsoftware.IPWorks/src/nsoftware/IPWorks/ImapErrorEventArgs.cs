using System;

namespace nsoftware.IPWorks {

  /// <summary>
  ///   Information about errors during data delivery.
  /// </summary>
  /// <remarks>
  ///   The Error event is fired in case of exceptions during message delivery.
  /// 
  ///   The ErrorCode and Description parameters contain the code and description of the
  ///   error encountered.  Error codes are generally taken from the underlying
  ///   transport provider. A description of system-level errors can usually be obtained 
  ///   from the operating system.  If the IP*Works! component has its own error codes
  ///   to report they will be in the range of 10000 to 11000.  If there is a server-generated
  ///   numeric or textual error code it will be included in the Description.
  /// 
  ///   A ErrorCode and Description of 0 mean that there is no error. This event is included
  ///   so that developers have a mechanism for error-handling with nonblocking connections.
  ///   Note that the <b>Disconnected</b> event provides similar features.
  /// 
  ///   Note that with ImapErrorEventArgs the server may still be in a usable state despite the fact that an error occurred.
  /// </remarks>
  public class ImapErrorEventArgs : EventArgs {
    /// <summary>
    /// Text encoding supplied when the event is built; the getters here do not read it.
    /// </summary>
    internal string Charset;

    /// <summary>
    /// Zero means no error; codes the component defines itself fall between 10000 and 11000, and
    /// all other codes come from the transport.
    /// </summary>
    internal int _ErrorCode;
    /// <summary>
    /// May contain a numeric or textual error from the server; a session can remain usable after
    /// this event fires.
    /// </summary>
    internal string _Description;

    /// <summary>
    /// ! <para> Indicates the message identifier corresponding to the error code as the event is fired.</para> 
    /// <para>Error returns an integer and a message that identify the error associated with any failed method or action.  On return from a method, ErrorCode will be 0 if there was nothing wrong with the request.</para> 
    /// <para>Description is a textual description of the ErrorCode. Description contains a plain English phrase describing the error associated with a specific ErrorCode.</para> 
    /// <para>These codes and messages are intended for debugging.  However, they can be used to display an error message to the end user.  If Description is not defined by the component, we try to provide a message from Windows if one exists.</para>
    /// 
    /// </summary>
    public int ErrorCode {
        get {
        return _ErrorCode; }
    }
    /// <summary>
    /// ! <para> Indicates the message identifier corresponding to the error code as the event is fired.</para> 
    /// <para>Error returns an integer and a message that identify the error associated with any failed method or action.  On return from a method, ErrorCode will be 0 if there was nothing wrong with the request.</para> 
    /// <para>Description is a textual description of the ErrorCode. Description contains a plain English phrase describing the error associated with a specific ErrorCode.</para> 
    /// <para>These codes and messages are intended for debugging.  However, they can be used to display an error message to the end user.  If Description is not defined by the component, we try to provide a message from Windows if one exists.</para>
    /// 
    /// </summary>

    public string Description {
        get {
        return _Description; }
    }

  }
}
