/*
 * Exception type derived from IPWorksException whose constructors each forward their arguments
 * unchanged to a matching base constructor.
 */
using System;
using Asn1Codec;

namespace nsoftware.IPWorks {
public class IPWorksIpportException : IPWorksException {
   public IPWorksIpportException() : base() { }
   public IPWorksIpportException(string msg) : base(msg) { }
   public IPWorksIpportException(string msg,Exception e) : base(msg, e) { ; }

   internal IPWorksIpportException(MailException e) : base(e) {
   }
}
}
