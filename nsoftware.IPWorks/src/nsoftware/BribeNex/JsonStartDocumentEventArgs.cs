using System;
using Asn1Codec;

namespace nsoftware.BribeNex {
public class JsonStartDocumentEventArgs : System.EventArgs {

  /// <summary>
  /// Internal and never set here; this event carries no public data.
  /// </summary>
  internal string Charset; 

  /// <summary>
  ///Creates a new JsonStartDocumentEventArgs.
  /// </summary>
  public JsonStartDocumentEventArgs()
  {
  }
}
}
