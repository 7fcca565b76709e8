using System;

namespace nsoftware.IPWorks {
  /// <summary>
  /// This event is fired when the async operation has completed.
  /// </summary>
  /// 
  public class WebuploadAsyncCompletedEventArgs : EventArgs {
    /// <summary>
    /// The error code of the async operation.
    /// </summary>
    /// 
    internal int _ErrorCode;
    /// <summary>
    /// Lets a handler check how the operation ended without a thrown exception; read it together
    /// with Description.
    /// </summary>
    public int ErrorCode {
      get { return _ErrorCode;}
    }

    /// <summary>
    /// The error description of the async operation.
    /// </summary>
    /// 
    internal string _Description;
    public string Description {
      get {
        return _Description;
      }
    }

  }
}
