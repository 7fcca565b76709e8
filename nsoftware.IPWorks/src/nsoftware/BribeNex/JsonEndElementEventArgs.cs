using System;
using Asn1Codec;

namespace nsoftware.BribeNex {
public class JsonEndElementEventArgs : System.EventArgs {

  /// <summary>
  /// Internal; the parser sets it before the handler sees this object.
  /// </summary>
  internal string Charset; 

  /// <summary>
  /// Read-only to handlers; it stays null unless the parser fills it in.
  /// </summary>
  internal string _Element;

  /// <summary>
  ///The end element tag of the element.
  /// </summary>
  public string Element { get { return _Element; } }
  /// <summary>
  ///Creates a new JsonEndElementEventArgs.
  /// </summary>
  public JsonEndElementEventArgs()
  {
  }
}
}
