using System;
using Support;
using Asn1Codec;

namespace nsoftware.BribeNex {
  /// <summary>Fired when a property (field) of an OData entity is encountered in the feed.</summary>
  public class OdataPropertyEventArgs : EventArgs {
    /// <summary>
    /// Not read by any member of this class.
    /// </summary>
    internal String Charset;
    internal String _Name;
		public String Name {
			get {
				return _Name;
			}
		}
    internal String _TypeName;
		public String TypeName {
			get {
				return _TypeName;
			}
		}
    /// <summary>
    /// Left unset it stays false, since bool fields default to false.
    /// </summary>
    internal bool _Nullable;
		public bool Nullable {
			get {
				return _Nullable;
			}
		}

    //dummy constructor for delegate
    public OdataPropertyEventArgs() {
    }
  }
}
