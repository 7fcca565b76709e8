using System;
using System.ComponentModel;
using Support;
using Asn1Codec;

namespace nsoftware.BribeNex {
  /// <summary>Information about the response from the HTTP service.</summary>
  public class OdataStatusEventArgs : EventArgs {
    /// <summary>
    /// Not read by any member of this class.
    /// </summary>
    internal String Charset;
    internal String _HTTPVersion;
		public String HTTPVersion {
			get {
				return _HTTPVersion;
			}
		}
    internal int _StatusCode;
		/// <summary>
		/// Read-only to handlers; set internally from the response status line.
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
    public OdataStatusEventArgs() {
    }
  }
}
