/*
 * Holds a connection event name, a status code and a description, read-only to callers and filled
 * through internal fields; the internal Charset field is null until assigned.
 */
namespace nsoftware.IPWorks {
using System;
using Asn1Codec;

public class FtpConnectionStatusEventArgs : EventArgs {

  internal string Charset;

  public string ConnectionEvent {
    get {
      return _ConnectionEvent;
    }
  }

  public int StatusCode {
    get {
      return _StatusCode;
    }
  }

  public string Description {
    get {
      return _Description;
    }
  }

  internal string _ConnectionEvent;

  internal int _StatusCode;

  internal string _Description;

  public FtpConnectionStatusEventArgs() {
  }

}

}
