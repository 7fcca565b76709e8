/*
 * Exception Mime throws to wrap MailException failures raised by its message object.
 */
using System;

namespace nsoftware.BribeNex {
public class BribeNexMimeException : BribeNexException {
  public BribeNexMimeException() : base() {
  }
  public BribeNexMimeException(string msg) : base(msg) {
  }
	public BribeNexMimeException(string msg, Exception e) : base(msg, e) {
	}
  /// <summary>
  /// Internal, so only code in this assembly can wrap a MailException.
  /// </summary>
  internal BribeNexMimeException(Asn1Codec.MailException e) : base(e) {
  }
}

}
