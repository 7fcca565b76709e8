/*
 * Exception built from a message, an inner exception or an internal MailException, each passed
 * straight to BribeNexException.
 */
using System;

namespace nsoftware.BribeNex {
public class BribeNexMxException : BribeNexException {
  public BribeNexMxException() : base() {
  }
  public BribeNexMxException(string msg) : base(msg) {
  }
	public BribeNexMxException(string msg, Exception e) : base(msg, e) {
	}
  internal BribeNexMxException(Asn1Codec.MailException e) : base(e) {
  }
}

}
