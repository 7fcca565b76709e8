/*
 * Event data for transfer progress that holds the direction, the byte count, the percent done and
 * the raw bytes, and Text decodes those bytes with Charset.
 */
using System;
using Support;
using Asn1Codec;

namespace nsoftware.BribeNex {
  /// <summary>Traces the HTTP transfer.</summary>
  public class OdataTransferEventArgs : EventArgs {
    internal String Charset;
    internal int _Direction;
		public int Direction {
			get {
				return _Direction;
			}
		}
    internal long _BytesTransferred;
		public long BytesTransferred {
			get {
				return _BytesTransferred;
			}
		}
    internal int _PercentDone;
		public int PercentDone {
			get {
				return _PercentDone;
			}
		}
    internal byte[] _TextB;
		public byte[] TextB {
			get {
				return _TextB;
			}
		}
		/// <summary>
		/// Text decodes TextB with TextCodec on every read, so it keeps no decoded copy.
		/// </summary>
		public String Text {
			get {
				return TextCodec.GetString(TextB, Charset);
			}
		}

    //dummy constructor for delegate
    public OdataTransferEventArgs() {
    }
  }
}
