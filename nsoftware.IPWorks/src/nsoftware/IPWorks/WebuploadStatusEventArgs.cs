/*
 * Event data with the HTTP version string, an integer status code and its description. All are
 * read-only properties over internal fields set within this assembly.
 */
using System;
using nsoftware.IPWorks;

namespace nsoftware.IPWorks {
  public class WebuploadStatusEventArgs : EventArgs {
    internal string Charset;

    internal string _HTTPVersion;
    public string HTTPVersion {
      get {
        return _HTTPVersion;
      }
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
