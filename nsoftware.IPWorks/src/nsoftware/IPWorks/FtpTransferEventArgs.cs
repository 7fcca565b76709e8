/*
 * Carries a direction, a byte count, a percentage and a chunk of raw bytes, with Text offering
 * those bytes as a string.
 */
namespace nsoftware.IPWorks {
using System;
using Support;
using Asn1Codec;

public class FtpTransferEventArgs : EventArgs {

  internal string Charset;

  public int Direction {
    get {
      return _Direction;
    }
  }

  public long BytesTransferred {
    get {
      return _BytesTransferred;
    }
  }

  public int PercentDone {
    get {
      return _PercentDone;
    }
  }

  public byte[] TextB {
    get {
      return _TextB;
    }
  }

  /// <summary>
  /// Decoded anew on each read from TextB using the Charset field, so Charset must be set before
  /// handlers read this.
  /// </summary>
  public string Text {
    get {
      return TextCodec.GetString(TextB, Charset);
    }
  }

  internal int _Direction;

  internal long _BytesTransferred;

  internal int _PercentDone;

  internal byte[] _TextB;

  public FtpTransferEventArgs() {
  }

}

}
