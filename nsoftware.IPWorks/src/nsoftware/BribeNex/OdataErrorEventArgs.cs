using System;
using System.ComponentModel;
using Support;
using Asn1Codec;

namespace nsoftware.BribeNex {
  /// <summary>Information about errors during odata processing.</summary>
  public class OdataErrorEventArgs : EventArgs {
    /// <summary>
    /// Not read by any member of this class.
    /// </summary>
    internal String Charset;
    internal int _ErrorCode;
		/// <summary>
		/// Read-only to handlers; set internally before the event is raised.
		/// </summary>
		public int ErrorCode {
			get {
				return _ErrorCode;
			}
		}
    internal String _Description;
		public String Description {
			get {
				return _Description;
			}
		}

    //dummy constructor for delegate
    public OdataErrorEventArgs() {
    }
  }
}
