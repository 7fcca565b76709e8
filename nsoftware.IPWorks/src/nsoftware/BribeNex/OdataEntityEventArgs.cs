using System;
using Support;
using Asn1Codec;

namespace nsoftware.BribeNex {
  /// <summary>Fired when an entity body is encountered in the feed.</summary>
  public class OdataEntityEventArgs : EventArgs {
    /// <summary>
    /// Not read by any member of this class.
    /// </summary>
    internal String Charset;
    internal String _Name;
		/// <summary>
		/// Read-only to handlers; set internally before the event is raised.
		/// </summary>
		public String Name {
			get {
				return _Name;
			}
		}

    //dummy constructor for delegate
    public OdataEntityEventArgs() {
    }
  }
}
