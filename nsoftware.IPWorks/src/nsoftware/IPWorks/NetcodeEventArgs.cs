using System;
using Asn1Codec;

namespace nsoftware.IPWorks {
  /// <summary>
  /// Public wrapper for Netcode errors. The internal constructor converts a MailException without
  /// exposing that type.
  /// </summary>
  public class IPWorksNetcodeException : IPWorksException {
    public IPWorksNetcodeException() : base() {}
    public IPWorksNetcodeException(string msg) : base(msg) {}
    public IPWorksNetcodeException(string msg, Exception e) : base(msg, e) {}

    internal IPWorksNetcodeException(Asn1Codec.MailException e) : base(e) {}
  }

  /// <summary>
  /// Charset is internal and is not visible to handlers.
  /// </summary>
  public class NetcodeErrorEventArgs : EventArgs {
    internal string Charset;

    internal int _ErrorCode;
    internal string _Description;
    /// <summary>
    /// Error code.
    /// 
    ///               Returns the error code that occurred.
    /// 
    /// </summary>
    public int ErrorCode {
      get {
        return _ErrorCode;
      }
    }

    /// <summary>
    /// Error message.
    /// 
    ///               Returns the description of the error that occurred.
    /// 
    /// </summary>
    public string Description {
      get {
        return _Description;
      }
    }

  }

  /// <summary>
  /// PercentDone is stored as passed in. Nothing here clamps it to 0-100.
  /// </summary>
  public class NetcodeProgressEventArgs : EventArgs {
    internal string Charset;

    internal int _PercentDone;
    /// <summary>
    /// Percent done, given as 0-100.
    /// 
    /// </summary>
    public int PercentDone {
      get {
        return _PercentDone;
      }
    }

  }

  /// <summary>
  /// On success neither field is set, so ErrorCode is 0 and Description is null.
  /// </summary>
  public class NetcodeAsyncCompletedEventArgs : EventArgs {
    internal int _ErrorCode;
    internal string _Description;
    /// <summary>
    /// If there is an error, the ErrorCode property will be non-zero. Otherwise, this parameter will be zero.
    /// 
    /// </summary>
    public int ErrorCode {
      get {
        return _ErrorCode;
      }
    }
    /// <summary>
    /// A text description of the error that occurred.
    /// 
    /// </summary>
    public string Description {
      get {
        return _Description;
      }
    }
  }
}
