/*
 * Gives the Atom component its own exception type; each constructor only forwards to
 * IPWorksException, which sets the message and Code.
 */
using System;

namespace nsoftware.IPWorks {
public class IPWorksAtomException : IPWorksException {
  public IPWorksAtomException() : base() {}
  public IPWorksAtomException(string msg) : base(msg) {}
  public IPWorksAtomException(string msg, Exception e) : base(msg, e) {}

  internal IPWorksAtomException(Asn1Codec.MailException e) : base(e) {}

} // IPWorksAtomException
} // nsoftware.IPWorks
