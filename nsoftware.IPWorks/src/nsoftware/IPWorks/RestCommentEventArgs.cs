/*
 * Holds one text value behind a read-only property whose internal field only assembly code can
 * write.
 */
using System;
using Support;

namespace nsoftware.IPWorks
{
    public class RestCommentEventArgs : EventArgs
    {
        internal string Charset;			        internal string _Text;
        public string Text {
			get { return _Text; }
		}

		public RestCommentEventArgs()
		{

		}
    }
}
