using System;

namespace nsoftware.IPWorks {

  /// <summary>
  ///   Fires when the Imap component is about to transfer a file.
  /// </summary>
  /// <remarks>
  ///   Fires when the Imap component is about to transfer a file. Note that a file
  ///   download will only occur if the LocalFile property is set.
  /// </remarks>
  public class ImapStartTransferEventArgs : EventArgs {
    /// <summary>
    /// Text encoding supplied when the event is built; the Direction value does not use it.
    /// </summary>
    internal string Charset;

    /// <summary>
    /// Uses 0 for download and 1 for upload; a download only happens when LocalFile is set.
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
