using System;

namespace nsoftware.IPWorks {

  /// <summary>
  ///   Fires when an email header line is returned from the mailbox.
  /// </summary>
  /// <remarks>
  ///   When any of the built-in methods (including all Download___ methods, ListMessages, RetrieveHeader, and RetrieveMessage) are used, header fields of a message will be sent one field at a time via this event.  
  /// 
  ///   If ParseMIMEMessages is set to False, this event will return all header information. If ParseMIMEMessages is set to True, this event will return sub-header information.  The top-level header will be contained in the [top level header] parameter of the MessagePart event.
  /// </remarks>
  public class ImapHeaderEventArgs : EventArgs {
    /// <summary>
    /// Text encoding supplied when the event is built; the getters here do not read it.
    /// </summary>
    internal string Charset;

    /// <summary>
    /// Each event carries one header field; with MIME parsing on, only sub-part headers arrive this
    /// way.
    /// </summary>
    internal string _Field;
    /// <summary>
    /// Paired with Field, so one name and its value arrive per event.
    /// </summary>
    internal string _Value;

    /// <summary>
    /// ! <para> This read-only parameter contains the name of the header field.</para> 
    /// <para>The header fields are returned one at a time to the component through this event.</para> 
    /// 
    /// </summary>
    public string Field {
        get {
        return _Field; }
    }
    /// <summary>
    /// ! <para> The value of the current header field.</para> 
    /// <para>The current header field's value.</para>
    /// 
    /// </summary>

    public string Value {
        get {
        return _Value; }
    }

  }
}
