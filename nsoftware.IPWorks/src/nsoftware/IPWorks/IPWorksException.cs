using System;

namespace nsoftware.IPWorks {
public class IPWorksException : Exception {
  // Unwrap internal exceptions, so that the user can process any of our
  //  direct user exceptions.
  private static Exception GetOriginalException(Exception e) {
    // Strips every nested MailException layer; the result is the first inner exception of another
    // type, or null if the chain holds only MailExceptions.
    while (e != null && e is Asn1Codec.MailException) {
      e = e.InnerException;
    }
    return e;
  }

  /// <summary>
  /// Stays -1 unless the wrapped exception is a MailException.
  /// </summary>
  private int code = -1;

  public IPWorksException() { }
  public IPWorksException(string msg) : this(msg, null) { }

  internal IPWorksException(Asn1Codec.MailException e) : this(e.GetDescription(), e) { }

  /// <summary>
  /// The code is read from e itself, while InnerException gets the unwrapped exception, so the code
  /// survives even when the MailException is dropped from the chain.
  /// </summary>
  public IPWorksException(string msg, Exception e) : base(msg, GetOriginalException(e)) {
    if (e != null && e is Asn1Codec.MailException) {
      this.code = ((Asn1Codec.MailException)e).ErrorCode();
    }
  }

  public int Code { get { return code; }  }

}
} // nsoftware.IPWorks
