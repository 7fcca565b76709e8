using System;

namespace nsoftware.IPWorks {

  /// <summary>
  ///   Data contains one authorization for a mailbox.
  /// </summary>
  /// <remarks>
  ///   During the GetMailboxACL method call this event will be fired to display all
  ///   authorizations for a single mailbox.  The Mailbox parameter will indicate which mailbox this
  ///   authorization applies to.  The User parameter is the name of the user who is authorized.  The
  ///   Rights parameter is a string combining all rights.  Rights are case insensitive and order (if any) is not significant.
  ///   The Mailbox parameter may be a '* to indicate that this authorization applies to all mailboxes.
  /// 
  ///   The common interpretations of the rights are as follows:
  ///   r: This authorizes the user to read messages in the mailbox.
  ///   w: This authorizes the user to make changes to the mailbox. This includes storing and changing flags and deleting (expunging) messages.
  ///   s: This authorizes users to add "Seen" flags which is how clients like Outlook mark messages as read.
  ///      If this right is not granted to the owner or other privileged users, Outlook will re-download messages each time they are displayed.
  ///   p: This authorizes the user to post to a mailbox.
  ///   c: This authorizes the user to create new mailboxes.
  ///   d: This authorizes the user to delete mailboxes.
  ///   a: This authorizes the user to administer the mailbox.
  ///      This includes setting the access rights.
  /// 
  ///   Other rights are defined in RFC 2086.
  /// </remarks>
  public class ImapMailboxACLEventArgs : EventArgs {
    /// <summary>
    /// Text encoding supplied when the event is built; the getters here do not read it.
    /// </summary>
    internal string Charset;

    /// <summary>
    /// A value of '*' means the entry applies to every mailbox.
    /// </summary>
    internal string _Mailbox;
    /// <summary>
    /// Can name a single user or a user group.
    /// </summary>
    internal string _User;
    /// <summary>
    /// Holds one character per right; letter case and order carry no meaning, so compare rights as
    /// a set.
    /// </summary>
    internal string _Rights;

    /// <summary>
    /// ! <para> Returned in the ImapMailboxACL event for the ImapGetMailboxACL method.</para> 
    /// <para>Identifies the mailbox to which the ACLs apply.</para>
    /// 
    /// </summary>
    public string Mailbox {
        get {
        return _Mailbox; }
    }
    /// <summary>
    /// ! <para>The user identifier.</para> 
    /// <para>Returned in the ImapMailboxACL event for the ImapGetMailboxACL method.</para> 
    /// <para>The value may be an individual user or a user group.</para>
    /// 
    /// </summary>
    public string User {
        get {
        return _User; }
    }
    /// <summary>
    /// ! <para>The access rights for the mailbox.</para> 
    /// <para>Returned in the ImapMailboxACL event for the ImapGetMailboxACL method.</para> 
    /// <para>Each character represents a different right.</para>
    /// 
    /// </summary>

    public string Rights {
        get {
        return _Rights; }
    }

  }
}
