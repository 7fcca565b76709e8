using System;
using Asn1Codec;

namespace nsoftware.BribeNex {
public class JsonErrorEventArgs : System.EventArgs {

  internal string Charset; 

  /// <summary>
  /// Zero until assigned, because the constructor leaves all fields at their defaults.
  /// </summary>
  internal int _ErrorCode;

  /// <summary>
  /// The integer error code.
  /// </summary>
  public int ErrorCode { get { return _ErrorCode; } }

  /// <summary>
  /// Fixed by the parser; handlers can read it through Description but cannot change it.
  /// </summary>
  internal string _Description;

  /// <summary>
  /// The error description.
  /// </summary>
  public string Description { get { return _Description; } }
  /// <summary>
  ///Creates a new JsonErrorEventArgs.
  /// </summary>
  public JsonErrorEventArgs()
  {
  }
}
}
