/*
 * Carries one message string, read-only to callers and set through an internal field.
 */
namespace nsoftware.IPWorks {
using System;
using Asn1Codec;

public class FtpSSLStatusEventArgs : EventArgs {

  internal string Charset;

  public string Message {
    get {
      return _Message;
    }
  }

  internal string _Message;

  public FtpSSLStatusEventArgs() {
  }

}

}
