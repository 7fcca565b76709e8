/*
 * Event data carrying one status message string that is read-only to handlers.
 */
using System;
using nsoftware.IPWorks;

namespace nsoftware.IPWorks {
  public class WebuploadSSLStatusEventArgs : EventArgs {
    internal string Charset;

    internal string _Message;
    public string Message {
      get {
        return _Message;
      }
    }

  }
}
