/*
 * Carries one text value through a read-only property that only assembly code can set.
 */
using System;

namespace nsoftware.IPWorks
{
    public class RestCharactersEventArgs : EventArgs
    {
        internal string Charset;
		internal string _Text;
		public string Text {
			get { return _Text; }
		}

		public RestCharactersEventArgs()
		{

		}
    }
}
