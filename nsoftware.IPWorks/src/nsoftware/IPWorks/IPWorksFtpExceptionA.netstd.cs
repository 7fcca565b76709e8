/*
 * Defines an exception deriving from IPWorksException whose public constructors forward to the
 * base constructors.
 */
namespace nsoftware.IPWorks {
using System;

public class IPWorksFtpException : IPWorksException {
  public IPWorksFtpException() : base() {}
  public IPWorksFtpException(string msg) : base(msg) {}
  public IPWorksFtpException(string msg, System.Exception e) : base(msg, e) {}

  /// <summary>
  /// Passes an Asn1Codec.MailException to the matching base constructor.
  /// </summary>
  internal IPWorksFtpException(Asn1Codec.MailException e) : base(e) {

  }

}

}
