using System;

namespace nsoftware.IPWorks {

  /// <summary>
  ///   Includes information about the message.
  /// </summary>
  /// <remarks>
  ///   This event returns a single line from a list of messages.  This list
  ///   includes all of the messages returned by the ListMessages method.
  /// 
  ///   All parameters are read-only.
  /// </remarks>
  public class ImapMessageInfoEventArgs : EventArgs {
    /// <summary>
    /// Text encoding supplied when the event is built; the getters here do not read it.
    /// </summary>
    internal string Charset;

    /// <summary>
    /// Holds the message index within the mailbox, kept as text, and used as the message argument
    /// for later calls.
    /// </summary>
    internal string _MessageId;
    internal string _Subject;
    internal string _MessageDate;
    internal string _From;
    /// <summary>
    /// Each flag begins with a backslash character.
    /// </summary>
    internal string _Flags;
    /// <summary>
    /// Size in bytes, kept as a long so large messages do not overflow.
    /// </summary>
    internal long _Size;

    /// <summary>
    /// ! <para>Indicates the message identifier.</para> 
    /// <para>Returned in the ImapMessageInfo event for the ImapListMessages method.</para> 
    /// <para>In the IMAP protocol, messages are identified by their index in the mailbox. This value will be used in methods such as ImapGetMessage and ImapSelectMessage.</para>
    /// 
    /// </summary>
    public string MessageId {
        get {
        return _MessageId; }
    }
    /// <summary>
    /// ! <para>The message header subject field.</para> 
    /// <para>Returned in the ImapMessageInfo event for the ImapListMessages method.</para>
    /// 
    /// </summary>
    public string Subject {
        get {
        return _Subject; }
    }
    /// <summary>
    /// ! <para>The message header date.</para> 
    /// <para>Returned in the ImapMessageInfo event for the ImapListMessages method.</para>
    /// 
    /// </summary>
    public string MessageDate {
        get {
        return _MessageDate; }
    }
    /// <summary>
    /// ! <para>The message header from.</para> 
    /// <para>Returned in the ImapMessageInfo event for the ImapListMessages method.</para>
    /// 
    /// </summary>
    public string From {
        get {
        return _From; }
    }
    /// <summary>
    /// ! <para>Indicates the message flags for the respective message.</para> 
    /// <para>Returned in the ImapMessageInfo event for the ImapListMessages method.</para> 
    /// <para>Flags are string that start with the @@\@@ character. They provide extra information about the message.</para>
    /// 
    /// </summary>
    public string Flags {
        get {
        return _Flags; }
    }
    /// <summary>
    /// ! <para>Indicates the size (in bytes) of the message.</para> 
    /// <para>Returned in the ImapMessageInfo event for the ImapListMessages method.</para>
    /// 
    /// </summary>

    public long Size {
        get {
        return _Size; }
    }

  }
}
