using System;

namespace nsoftware.IPWorks
{
  /// <summary>
  /// Exception thrown specifically from the nsoftware.IPWorks.Http class.
  /// </summary>
  public class IPWorksHttpException : IPWorksException
  {
    /// <summary>
    /// Creates a new instance of the exception.
    /// </summary>
    public IPWorksHttpException() : base()
    {
    }

    /// <summary>
    /// Creates a new instance of the exception with the specified message.
    /// </summary>
    /// <param name="msg">The exception's message.</param>
    public IPWorksHttpException(String msg) : base(msg)
    {
    }

    /// <summary>
    /// Creates a new instance of the exception with an Exception associated.
    /// </summary>
    /// <param name="msg">The exception's message.</param>
    /// <param name="e">The exception that occurred.</param>
    public IPWorksHttpException(String msg, Exception e) : base(msg, e)
    {
    }

    /// <summary>
    /// Internal wrapper that carries over an Asn1Codec.MailException, so callers of the Http class
    /// see an IPWorksHttpException and can catch one type.
    /// </summary>
    internal IPWorksHttpException(Asn1Codec.MailException e) : base(e)
    {
    }
  }
}
