/*
 * Event data holding a direction, a byte count stored as a long, a percent-done value and a byte
 * array. Text returns those bytes decoded through Charset.
 */
using System;
using nsoftware.IPWorks;

namespace nsoftware.IPWorks {
  public class WebuploadTransferEventArgs : EventArgs {
    internal string Charset;

    internal int _Direction;
    public int Direction {
      get { return _Direction;}
    }

    internal long _BytesTransferred;
    public long BytesTransferred {
      get {
        return _BytesTransferred;
      }
    }

    internal int _PercentDone;
    public int PercentDone {
      get {
        return _PercentDone;
      }
    }

    internal byte[] _TextB;
    public byte[] TextB {
      get {
        return _TextB;
      }
    }
    /// <summary>
    /// Decodes TextB with Charset on each read, so the raw bytes remain the only stored copy of the
    /// data.
    /// </summary>
    public string Text {
      get {
        return Support.TextCodec.GetString(TextB, Charset);}
      }

  }
}
