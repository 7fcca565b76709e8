using System;
using Support;
using Asn1Codec;

namespace nsoftware.BribeNex {
  /// <summary>Fired once per new entry (entity-type) while parsing a document.</summary>
  public class OdataEntryEventArgs : EventArgs {
    /// <summary>
    /// Not read by any member of this class.
    /// </summary>
    internal String Charset;
    internal String _Id;
		/// <summary>
		/// All four values are read-only strings and may be null if the component never assigned
		/// them.
		/// </summary>
		public String Id {
			get {
				return _Id;
			}
		}
    internal String _Title;
		public String Title {
			get {
				return _Title;
			}
		}
    internal String _Summary;
		public String Summary {
			get {
				return _Summary;
			}
		}
    internal String _ETag;
		public String ETag {
			get {
				return _ETag;
			}
		}

    //dummy constructor for delegate
    public OdataEntryEventArgs() {
    }
  }
}
