using System;
using Asn1Codec;

namespace nsoftware.BribeNex {
public class JsonCharactersEventArgs : System.EventArgs {

  /// <summary>
  /// Internal and never set here; the parser fills it in before raising the event.
  /// </summary>
  internal string Charset; 

  /// <summary>
  /// Stays null until the parser assigns it, since the public Text property has no setter.
  /// </summary>
  internal string _Text;

  /// <summary>
  ///A chunk of text from the element.
  /// </summary>
  public string Text { get { return _Text; } }
  /// <summary>
  ///Creates a new JsonCharactersEventArgs.
  /// </summary>
  public JsonCharactersEventArgs()
  {
  }
}
}
