/*
 * Event data for transfer progress: direction, byte count and percent done, plus the transferred
 * data as raw bytes.
 */
using System;

namespace nsoftware.IPWorks {
	public class OauthTransferEventArgs : EventArgs {
		
		internal string Charset;

		internal int _Direction;
		public int Direction {
			get { return _Direction; }
		}

		internal long _BytesTransferred;
		public long BytesTransferred {
			get { return _BytesTransferred; }
		}

		internal int _PercentDone;
		public int PercentDone {
			get { return _PercentDone; }
		}

		internal byte[] _TextB;
		public byte[] TextB {
			get { return _TextB; }
		}
		/// <summary>
		/// Decodes TextB with Charset on each access; TextB itself hands out the stored array
		/// directly, not a copy.
		/// </summary>
		public string Text {
			get { return Support.TextCodec.GetString(TextB, Charset); }
		}
	}
}
