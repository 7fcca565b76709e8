using System;

namespace nsoftware.IPWorks {

  /// <summary>
  ///   Fires during ListMailboxes as method results are returned.
  /// </summary>
  public class ImapMailboxListEventArgs : EventArgs {
    /// <summary>
    /// Text encoding supplied when the event is built; the getters here do not read it.
    /// </summary>
    internal string Charset;

    /// <summary>
    /// One event is raised for each mailbox returned by ListMailboxes.
    /// </summary>
    internal string _Mailbox;
    /// <summary>
    /// Kept as a string, but it holds the separator character used between parent and child mailbox
    /// names.
    /// </summary>
    internal string _Separator;
    /// <summary>
    /// A value that includes /Noselect marks a mailbox that cannot be selected.
    /// </summary>
    internal string _Flags;

    /// <summary>
    /// ! <para>Returned in the MailboxList event for the ImapListMailboxes method.</para> 
    /// <para> Contains one of the mailboxes in the user's mailbox name space.</para>
    /// 
    /// </summary>
    public string Mailbox {
        get {
        return _Mailbox; }
    }
    /// <summary>
    /// ! <para>The hierarchy separator for a mailbox.</para> 
    /// <para>Returned in the ImapMailboxList event for the ImapListMailboxes method.</para> 
    /// <para>The character to use to separate the parent and child mailboxes.</para>
    /// 
    /// </summary>
    public string Separator {
        get {
        return _Separator; }
    }
    /// <summary>
    /// ! <para> One or more attributes associated with the mailbox.</para> 
    /// <para> Returned in the ImapMailboxList event for the ImapListMailboxes method.</para> 
    /// <para> If the mailbox cannot be selected, this attribute will be /Noselect.</para>
    /// 
    /// </summary>

    public string Flags {
        get {
        return _Flags; }
    }

  }
}
