using System;
using Support;
using Asn1Codec;

namespace nsoftware.BribeNex {
  /// <summary>Shows the progress of the secure connection.</summary>
  public class OdataSSLStatusEventArgs : EventArgs {
    /// <summary>
    /// Not read by any member of this class.
    /// </summary>
    internal String Charset;
    internal String _Message;
		public String Message {
			get {
				return _Message;
			}
		}

    //dummy constructor for delegate
    public OdataSSLStatusEventArgs() {
    }
  }
}
