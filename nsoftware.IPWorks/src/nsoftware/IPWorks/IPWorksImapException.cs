using System;

namespace nsoftware.IPWorks {
/// <summary>
/// IPWorksImapException thrown by the IP*Works! .NET components.
        /// </summary>
    public class IPWorksImapException : IPWorksException {
    /// <summary>
    /// Constructs an exception with an empty message and a code of 0.
    /// </summary>
    public IPWorksImapException() : base() { }

    /// <summary>
    /// Constructs an exception with the specified error message.  The error code will be 0.
    /// </summary>
    /// <param name="msg">An explanation of the error that occurred.</param>
    public IPWorksImapException(String msg) : base(msg) { }

    /// <summary>
    /// Constructs an exception with the specified error message and inner exception.
    /// </summary>
    /// <param name="msg">An explanation of the error that occurred.</param>
    /// <param name="e">The exception that was the underlying cause for the error.</param>
    public IPWorksImapException(String msg, Exception e) : base(msg, e) { }

    /// <summary>
    /// Constructs an exception from an internal mail error.
    /// </summary>
    internal IPWorksImapException(Asn1Codec.MailException e) : base(e) {}
  }
}
