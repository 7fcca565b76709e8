using System;

namespace nsoftware.IPWorks {

  /// <summary>
  ///   Fires when the Imap component is done transferring the file requested.
  /// </summary>
  /// <remarks>
  ///   EndTransfer is fired when IPWorks! has finished transferring data. For example, if
  ///   the Imap component sends message data to the Host, EndTransfer
  ///   will be fired after all data has been sent to the Host, as specified in
  ///   a SetFile call or file selection at design time.
  /// </remarks>
  public class ImapEndTransferEventArgs : EventArgs {
    /// <summary>
    /// Text encoding supplied when the event is built; the Direction value does not use it.
    /// </summary>
    internal string Charset;

    /// <summary>
    /// Uses 0 for download and 1 for upload, the same values as the start and progress transfer
    /// events.
    /// </summary>
    internal int _Direction;

    /// <summary>
    /// ! <para> Indicates if this is an upload or a download transfer for files. Possible values are: </para> 
    /// <para>@u<b>cdDownload</b>@/u (0) : Download.</para>
    /// <para>@u<b>cdUpload</b>@/u (1) : Upload.</para>
    /// 
    /// </summary>
    public int Direction {
        get {
        return _Direction; }
    }

  }
}
