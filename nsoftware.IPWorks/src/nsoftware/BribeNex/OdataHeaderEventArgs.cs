using System;
using Support;
using Asn1Codec;

namespace nsoftware.BribeNex {
  /// <summary>Fired every time a header line comes in.</summary>
  public class OdataHeaderEventArgs : EventArgs {
    /// <summary>
    /// Not read by any member of this class.
    /// </summary>
    internal String Charset;
    internal String _Field;
		/// <summary>
		/// Holds one header line split into field and value; the event fires once per line.
		/// </summary>
		public String Field {
			get {
				return _Field;
			}
		}
    internal String _Value;
		public String Value {
			get {
				return _Value;
			}
		}

    //dummy constructor for delegate
    public OdataHeaderEventArgs() {
    }
  }
}
