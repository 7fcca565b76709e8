using System;

namespace nsoftware.IPWorks {

/// <summary>Thrown by the Caldav component when an error occurs.</summary>
public class IPWorksCaldavException : IPWorksException {
    public IPWorksCaldavException() {}
    public IPWorksCaldavException(String msg) : base(msg) {}
    public IPWorksCaldavException(String msg, Exception e) : base(msg, e) {}
    /// <summary>
    /// Wraps an internal codec exception as the inner cause, so callers only ever catch the Caldav
    /// exception type.
    /// </summary>
    internal IPWorksCaldavException(Asn1Codec.MailException e) : base(e) {}
}

}
