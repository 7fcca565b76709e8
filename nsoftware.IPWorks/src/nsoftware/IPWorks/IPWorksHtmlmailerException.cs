namespace nsoftware.IPWorks {
using System;
	/// <summary>This is the exception that is thrown if any errors occur.</summary>
	public class IPWorksHtmlmailerException : IPWorksException {
		public IPWorksHtmlmailerException() {
		}

		public IPWorksHtmlmailerException(string msg) : base(msg) {
		}

		public IPWorksHtmlmailerException(string msg, System.Exception e): base(msg, e) {
		}

		/// <summary>
		/// Internal so that callers never build one from the codec's exception type; only the
		/// component wraps its own failures this way.
		/// </summary>
		internal IPWorksHtmlmailerException(Asn1Codec.MailException e) : base(e) {
		}
	}
}
