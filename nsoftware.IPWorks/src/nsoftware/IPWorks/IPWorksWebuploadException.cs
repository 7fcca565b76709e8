using System;
using Asn1Codec;

namespace nsoftware.IPWorks {
  /// <summary>
  /// The exception that is thrown when a IPWorks Webupload component error occurs.
  /// The Webupload component throws a IPWorksWebuploadException when a component specific error occurs.
  /// </summary>
  ///
  public class IPWorksWebuploadException : nsoftware.IPWorks.IPWorksException {

      public IPWorksWebuploadException()
      {
      }

      public IPWorksWebuploadException(string msg) : base(msg)
      {
      }

      public IPWorksWebuploadException(string msg, Exception e) : base(msg, e)
      {
      }

      /// <summary>
      /// Internal so that only this library can wrap its own MailException; application code builds
      /// these from a message and an optional inner exception.
      /// </summary>
      internal IPWorksWebuploadException(MailException e) : base(e)
      {
      }
  }
}
