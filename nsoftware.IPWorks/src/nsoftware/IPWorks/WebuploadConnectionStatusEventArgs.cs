/*
 * Event data with a connection event name, a status code and a description. Each is a get-only
 * property over an internal field that is filled in within this assembly.
 */
using System;
using nsoftware.IPWorks;

namespace nsoftware.IPWorks {
  public class WebuploadConnectionStatusEventArgs : EventArgs {
    internal string Charset;

    internal string _ConnectionEvent;
    public string ConnectionEvent {
      get { return _ConnectionEvent;}
    }

    internal int _StatusCode;
    public int StatusCode {
      get {
        return _StatusCode;
      }
    }

    internal string _Description;
    public string Description {
      get {
        return _Description;
      }
    }

  }
}
