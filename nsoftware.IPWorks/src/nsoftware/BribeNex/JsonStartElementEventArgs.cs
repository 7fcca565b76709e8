using System;
using Asn1Codec;

namespace nsoftware.BribeNex {
public class JsonStartElementEventArgs : System.EventArgs {

  internal string Charset; 

  /// <summary>
  /// Read-only to handlers; it stays null unless the parser fills it in.
  /// </summary>
  internal string _Element;

  /// <summary>
  ///The element tag of the element.
  /// </summary>
  public string Element { get { return _Element; } }
  /// <summary>
  ///Creates a new JsonStartElementEventArgs.
  /// </summary>
  public JsonStartElementEventArgs()
  {
  }
}
}
