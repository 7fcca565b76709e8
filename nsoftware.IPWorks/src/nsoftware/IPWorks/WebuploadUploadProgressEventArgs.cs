/*
 * Event data carrying a single integer percent-done value that handlers can read but not change.
 */
using System;
using nsoftware.IPWorks;

namespace nsoftware.IPWorks {
  public class WebuploadUploadProgressEventArgs : EventArgs {
    internal string Charset;

    internal int _PercentDone;
    public int PercentDone {
      get {
        return _PercentDone;
      }
    }

  }
}
