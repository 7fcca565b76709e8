using System;

namespace nsoftware.IPWorks {

  /// <summary>
  ///   Fires when a file is transfered.
  /// </summary>
  /// <remarks>
  ///   The Transfer event is fired when Imap makes progress transferring a file.
  /// 
  ///   When these events fire they indicate the progress of the file transfer request.
  /// </remarks>
  public class ImapTransferEventArgs : EventArgs {
    /// <summary>
    /// Text encoding supplied when the event is built; the getters here do not read it.
    /// </summary>
    internal string Charset;

    internal int _Direction;
    /// <summary>
    /// Running total of bytes transferred so far, kept as a long for large transfers.
    /// </summary>
    internal long _BytesTransferred;
    /// <summary>
    /// A percentage from 0 to 100; after a failure, the last value shows where the transfer
    /// stopped.
    /// </summary>
    internal int _PercentDone;
    /// <summary>
    /// Content type and file name of the file being transferred.
    /// </summary>
    internal string _Text;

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
    /// <summary>
    /// ! <para>While the transfer is taking place this parameter shows the number of bytes transferred thus far.</para>
    /// 
    /// </summary>
    public long BytesTransferred {
        get {
        return _BytesTransferred; }
    }
    /// <summary>
    /// ! <para>The percent of the file that has transferred successfully so far.</para> 
    /// <para>The PercentDone will record the percentage of a file that has been transferred to or from the Host. If a transfer fails the last PercentDone parameter will show the point at which the transfer was halted.</para>
    /// 
    /// </summary>
    public int PercentDone {
        get {
        return _PercentDone; }
    }
    /// <summary>
    /// ! <para> Contains content type and filename information for the file being transferred.</para>
    /// 
    /// </summary>

    public string Text {
        get {
        return _Text; }
    }

  }
}
