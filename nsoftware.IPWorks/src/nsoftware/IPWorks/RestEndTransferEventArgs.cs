/*
 * Carries one integer direction value through a read-only property that only assembly code can
 * set.
 */
using System;

namespace nsoftware.IPWorks
{
    public class RestEndTransferEventArgs : EventArgs
    {
        internal string Charset;
		internal int _Direction;
		public int Direction {
			get { return _Direction; }
		}

		public RestEndTransferEventArgs()
		{

		}
    }
}
