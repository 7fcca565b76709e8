/*
 * Event data with a read-only location and an Accept flag that handlers may change. Accept is the
 * one value that can flow back out of a handler.
 */
using System;
using nsoftware.IPWorks;

namespace nsoftware.IPWorks {
  public class WebuploadRedirectEventArgs : EventArgs {
    internal string Charset;

    internal string _Location;
    public string Location {
      get {
        return _Location;
      }
    }

    internal bool _Accept;
    public bool Accept {
      get {
        return _Accept;
      }
      set {
        _Accept = value;
      }
    }

  }
}
