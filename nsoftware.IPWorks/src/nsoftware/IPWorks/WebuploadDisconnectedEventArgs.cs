/*
 * Event data holding a status code and description. Both properties are get-only, so only code
 * inside this assembly can set them.
 */
using System;
using nsoftware.IPWorks;

namespace nsoftware.IPWorks {
  public class WebuploadDisconnectedEventArgs : EventArgs {
    internal string Charset;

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
