/*
 * Event data holding a status code and description; code in this assembly sets the internal
 * fields, and handlers can only read them.
 */
using System;
using nsoftware.IPWorks;

namespace nsoftware.IPWorks {
  public class WebuploadConnectedEventArgs : EventArgs {
    internal string Charset;

    internal int _StatusCode;
    public int StatusCode {
      get { return _StatusCode;}
    }

    internal string _Description;
    public string Description {
      get {
        return _Description;
      }
    }

  }
}
