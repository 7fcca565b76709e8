/*
 * Gives an exception subtype with constructors for no message, a message, or a message plus an
 * inner exception.
 */
using System;
using Asn1Codec;

namespace nsoftware.IPWorks
{
	public class IPWorksRestException : IPWorksException
	{
		public IPWorksRestException() { }
		public IPWorksRestException(string msg) : base(msg) { }
		public IPWorksRestException(string msg, Exception e) : base(msg, e) { }
		internal IPWorksRestException(MailException e) : base(e) { }
	}
}
