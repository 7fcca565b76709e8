/*
 * Holds an element's namespace, name, qualified name and an empty flag, all read-only to handlers,
 * backed by internal fields that only assembly code can write.
 */
using System;

namespace nsoftware.IPWorks
{
    public class RestStartElementEventArgs : EventArgs
    {
        internal string Charset;
		internal string _Namespace;
		public string Namespace {
			get { return _Namespace; }
		}
		internal string _Element;
		public string Element {
			get { return _Element; }
		}
		internal string _QName;
		public string QName {
			get { return _QName; }
		}
		internal bool _IsEmpty;
		public bool IsEmpty {
			get { return _IsEmpty; }
		}

		public RestStartElementEventArgs()
		{

		}
    }
}
