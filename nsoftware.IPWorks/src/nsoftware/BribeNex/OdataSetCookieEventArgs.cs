/*
 * Carries one cookie's name, value, expiry, domain, path and secure flag as read-only properties,
 * which assembly code fills in through the internal fields.
 */
using System;
using System.IO;
using Support;
using Asn1Codec;

namespace nsoftware.BribeNex {
  /// <summary>Fired when a new cookie is received from the server.</summary>
  public class OdataSetCookieEventArgs : EventArgs {
    internal String Charset;
    internal String _Name;
		public String Name {
			get {
				return _Name;
			}
		}
    internal String _Value;
		public String Value {
			get {
				return _Value;
			}
		}
    /// <summary>
    /// Expires is kept as a raw string, so callers must parse any date themselves.
    /// </summary>
    internal String _Expires;
		public String Expires {
			get {
				return _Expires;
			}
		}
    internal String _Domain;
		public String Domain {
			get {
				return _Domain;
			}
		}
    internal String _Path;
		public String Path {
			get {
				return _Path;
			}
		}
    /// <summary>
    /// If assembly code leaves this unset, Secure reads as false, the bool default.
    /// </summary>
    internal bool _Secure;
		public bool Secure {
			get {
				return _Secure;
			}
		}

    //dummy constructor for delegate
    public OdataSetCookieEventArgs() {
    }
  }
}
