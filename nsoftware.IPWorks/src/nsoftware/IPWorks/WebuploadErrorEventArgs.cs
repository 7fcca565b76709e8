/*
 * Event data carrying an integer error code and its text description. Both are read-only to
 * handlers and are set through internal fields.
 */
using System;
using nsoftware.IPWorks;

namespace nsoftware.IPWorks {
  public class WebuploadErrorEventArgs : EventArgs {
    internal string Charset;

    internal int _ErrorCode;
    public int ErrorCode {
      get {
        return _ErrorCode;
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
