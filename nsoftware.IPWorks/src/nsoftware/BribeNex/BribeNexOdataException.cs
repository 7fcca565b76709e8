/*
 * OData-specific exception whose constructors each pass their arguments unchanged to the matching
 * BribeNexException constructor.
 */
using Support;
using Asn1Codec;


namespace nsoftware.BribeNex {
  public class BribeNexOdataException : BribeNexException {
    public BribeNexOdataException() : base() {}
    public BribeNexOdataException(string msg) : base(msg) {}

    public BribeNexOdataException(string msg, System.Exception e): base(msg, e) {}

    /// <summary>
    /// Only code in this assembly can wrap a MailException this way.
    /// </summary>
    internal BribeNexOdataException(MailException e) : base(e) {}
  }
}
