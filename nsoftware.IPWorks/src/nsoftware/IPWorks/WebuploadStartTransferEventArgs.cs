/*
 * Event data carrying only an integer direction, which handlers can read but not set.
 */
using System;
using nsoftware.IPWorks;

namespace nsoftware.IPWorks {
  public class WebuploadStartTransferEventArgs : EventArgs {
    internal string Charset;

    internal int _Direction;
    public int Direction {
      get { return _Direction;}
    }

  }
}
