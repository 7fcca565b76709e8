/*
 * Event data holding one header field name and its value as strings. They are set internally and
 * exposed read-only.
 */
using System;
using nsoftware.IPWorks;

namespace nsoftware.IPWorks {
  public class WebuploadHeaderEventArgs : EventArgs {
    internal string Charset;

    internal string _Field;
    public string Field {
      get {
        return _Field;
      }
    }

    internal string _Value;
    public string Value {
      get {
        return _Value;
      }
    }

  }
}
