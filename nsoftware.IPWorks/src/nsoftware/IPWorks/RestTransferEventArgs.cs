/*
 * Reports a direction, a running byte count as a long, a percent done and a byte payload, all
 * read-only. Text is not stored, so each read decodes TextB with the Charset field through
 * TextCodec.GetString, and repeated reads decode again.
 */
using System;
using Support;

namespace nsoftware.IPWorks
{
    public class RestTransferEventArgs : EventArgs
    {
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
				public string Text {
			get { return TextCodec.GetString(TextB, Charset); }
		}

		public RestTransferEventArgs()
		{

		}
    }
}
