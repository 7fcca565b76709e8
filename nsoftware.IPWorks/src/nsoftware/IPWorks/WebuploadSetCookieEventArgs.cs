/*
 * Event data describing one cookie: its name, value, expiry, domain and path as strings, plus a
 * secure flag. All six are get-only properties over internal fields, so handlers can inspect the
 * cookie but not change it.
 */
using System;
using nsoftware.IPWorks;

namespace nsoftware.IPWorks {
  public class WebuploadSetCookieEventArgs : EventArgs {
    internal string Charset;

    internal string _Name;
    public string Name {
      get {
        return _Name;
      }
    }

    internal string _Value;
    public string Value {
      get {
        return _Value;
      }
    }

    /// <summary>
    /// The expiry is kept as a string and is not parsed into a date.
    /// </summary>
    internal string _Expires;
    public string Expires {
      get {
        return _Expires;
      }
    }

    internal string _Domain;
    public string Domain {
      get {
        return _Domain;
      }
    }

    internal string _Path;
    public string Path {
      get {
        return _Path;
      }
    }

    internal bool _Secure;
    public bool Secure {
      get {
        return _Secure;
      }
    }

  }
}
