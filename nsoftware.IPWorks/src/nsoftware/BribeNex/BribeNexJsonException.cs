using System;
using Asn1Codec;

namespace nsoftware.BribeNex {
/// <summary>
/// Exception type for JSON parsing failures; every constructor passes its arguments straight to the
/// BribeNexException base.
/// </summary>
public class BribeNexJsonException : BribeNexException {
  public BribeNexJsonException() : base() { }
  public BribeNexJsonException(string msg) : base(msg) { }
  public BribeNexJsonException(string msg, Exception e) : base(msg, e) { }
  /// <summary>
  /// Internal only, so callers cannot build this exception from a MailException themselves.
  /// </summary>
  internal BribeNexJsonException(MailException e) : base(e) { }
}

}
