using System;
using Support;
using Asn1Codec;

namespace nsoftware.BribeNex {
  /// <summary>Fired when a document finishes transferring from the remote host.</summary>
  public class OdataEndTransferEventArgs : EventArgs {
    internal String Charset;
    /// <summary>
    /// Plain int with no enum, so handlers compare against the raw numeric value.
    /// </summary>
    internal int _Direction;
		public int Direction {
			get {
				return _Direction;
			}
		}

    //dummy constructor for delegate
    public OdataEndTransferEventArgs() {
    }
  }
}
