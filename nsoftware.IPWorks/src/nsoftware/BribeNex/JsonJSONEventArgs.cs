using System;
using Asn1Codec;

namespace nsoftware.BribeNex {
public class JsonJSONEventArgs : System.EventArgs {

  internal string Charset; 

  /// <summary>
  /// Filled in by the parser; handlers can only read it through Text.
  /// </summary>
  internal string _Text;

  public string Text { get { return _Text; } }
  /// <summary>
  ///Creates a new JsonJSONEventArgs.
  /// </summary>
  public JsonJSONEventArgs()
  {
  }
}
}
