/*
 * Exception for OAuth failures; every constructor passes its arguments straight to the matching
 * IPWorksException base constructor.
 */
using System;

namespace nsoftware.IPWorks {
	public class IPWorksOauthException : IPWorksException {
		public IPWorksOauthException() : base() {}
		public IPWorksOauthException(string msg) : base(msg)	{}
		public IPWorksOauthException(string msg, Exception e) : base(msg, e) {}
		internal IPWorksOauthException(Asn1Codec.MailException e) : base(e) {}
	}
}
