/*
 * Carries a single integer Direction value, read-only to callers and set through an internal
 * field.
 */
namespace nsoftware.IPWorks {
using System;
using Asn1Codec;

public class FtpEndTransferEventArgs : EventArgs {

  internal string Charset;

  public int Direction {
    get {
      return _Direction;
    }
  }

  internal int _Direction;

  public FtpEndTransferEventArgs() {
  }

}

}
