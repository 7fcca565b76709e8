using System;
using System.ComponentModel;
using Support;
using Asn1Codec;

namespace nsoftware.BribeNex {
  /// <summary>Fired when a connection to a remote host is closed.</summary>
  public class OdataDisconnectedEventArgs : EventArgs {
    /// <summary>
    /// Set alongside the other fields but not read by any member of this class.
    /// </summary>
    internal String Charset;
    internal int _StatusCode;
		/// <summary>
		/// Read-only to handlers; the component fills the underscored fields directly.
		/// </summary>
		public int StatusCode {
			get {
				return _StatusCode;
			}
		}
    internal String _Description;
		public String Description {
			get {
				return _Description;
			}
		}

    //dummy constructor for delegate
    public OdataDisconnectedEventArgs() {
    }
  }
}
