/*
 * Holds an error code and a description, exposed read-only to callers and filled through internal
 * fields from within the assembly.
 */
namespace nsoftware.IPWorks {
using System;
using Asn1Codec;

public class FtpErrorEventArgs : EventArgs {

  internal string Charset;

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

  public FtpErrorEventArgs() {
  }

}

}
