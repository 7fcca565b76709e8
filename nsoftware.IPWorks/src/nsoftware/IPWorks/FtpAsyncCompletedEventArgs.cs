/*
 * Holds an error code and a description, exposed read-only to callers and set through internal
 * fields from within the assembly.
 */
namespace nsoftware.IPWorks {
using System;
using Asn1Codec;

public class FtpAsyncCompletedEventArgs : EventArgs {

  public int ErrorCode {
    get {
      return _ErrorCode;
    }
  }

  public string Description {
    get {
      return _Description;
    }
  }

  internal int _ErrorCode;

  internal string _Description;

  public FtpAsyncCompletedEventArgs() {
  }

}

}
