/*
 * Carries a direction value and a message string, read-only to callers and set through internal
 * fields within the assembly.
 */
namespace nsoftware.IPWorks {
using System;
using Asn1Codec;

public class FtpPITrailEventArgs : EventArgs {

  internal string Charset;

  public int Direction {
    get {
      return _Direction;
    }
  }

  public string Message {
    get {
      return _Message;
    }
  }

  internal int _Direction;

  internal string _Message;

  public FtpPITrailEventArgs() {
  }

}

}
