/*
 * Exception type for the Traceroute component, with the usual message and inner-exception
 * constructors.
 */
namespace nsoftware.IPWorks {
  using System;
  using Asn1Codec;
  using Support;


  public class IPWorksTracerouteException : IPWorksException {
    public IPWorksTracerouteException() : base() { }

    public IPWorksTracerouteException(string msg) : base(msg) { }

    public IPWorksTracerouteException(string msg, Exception e) : base(msg, e) { }

    /// <summary>
    /// Being internal, only code in this assembly can wrap a MailException this way.
    /// </summary>
    internal IPWorksTracerouteException(MailException e) : base(e) { }

  }
}
