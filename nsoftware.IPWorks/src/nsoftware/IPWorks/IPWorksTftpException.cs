/*
 * Exception type that the Tftp component throws when a call into its client fails.
 */
namespace nsoftware.IPWorks {
  using System;
  using Asn1Codec;
  using Support;


  public class IPWorksTftpException : IPWorksException {
    public IPWorksTftpException() : base() { }

    public IPWorksTftpException(string msg) : base(msg) { }

    public IPWorksTftpException(string msg, Exception e) : base(msg, e) { }

    /// <summary>
    /// Lets Tftp wrap a caught MailException.
    /// </summary>
    internal IPWorksTftpException(MailException e) : base(e) { }

  }
}
