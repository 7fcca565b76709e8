using System;

namespace nsoftware.IPWorks {

  /// <summary>
  ///   Information about the completion of an asynchronous operation.
  /// </summary>
  /// <remarks>
  ///   This event is fired when an asynchronous operation is completed.
  /// </remarks>
  public class ImapAsyncCompletedEventArgs : EventArgs {

    /// <summary>
    /// Zero means the asynchronous operation succeeded; any other value is an error code.
    /// </summary>
    internal int _ErrorCode;
    /// <summary>
    /// Text explaining the result shown in ErrorCode.
    /// </summary>
    internal string _Description;

    /// <summary>
    /// ! <para> Indicates whether the Async operation completed successfully.</para>
    /// 
    /// </summary>
    public int ErrorCode {
        get {
        return _ErrorCode; }
    }
    /// <summary>
    /// ! <para> Describes the result of the Async operation.</para>
    /// 
    /// </summary>

    public string Description {
        get {
        return _Description; }
    }

  }
}
