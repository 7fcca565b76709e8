/*
 * Event data exposing one integer direction value that is read-only outside this assembly.
 */
using System;
using nsoftware.IPWorks;

namespace nsoftware.IPWorks {
  public class WebuploadEndTransferEventArgs : EventArgs {
    internal string Charset;

    internal int _Direction;
    public int Direction {
      get { return _Direction;}
    }

  }
}
