/*
 * Holds a section identifier and its text, both read-only and filled through internal fields by
 * assembly code.
 */
using System;
using Support;

namespace nsoftware.IPWorks
{
    public class RestSpecialSectionEventArgs : EventArgs
    {
        internal string Charset;
		internal string _SectionId;
		public string SectionId {
			get { return _SectionId; }
		}
		internal string _Text;
		public string Text {
			get { return _Text; }
		}

		public RestSpecialSectionEventArgs()
		{

		}
    }
}
