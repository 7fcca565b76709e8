using System;
using Asn1Codec;

namespace nsoftware.BribeNex {

/// <summary>
/// Unlike the other event types, this one has no Charset field.
/// </summary>
public class JsonAsyncCompletedEventArgs : System.EventArgs {

  /// <summary>
  /// Zero until assigned, because the constructor leaves all fields at their defaults.
  /// </summary>
  internal int _ErrorCode;

  /// <summary>
  /// The integer error code.
  /// </summary>
  public int ErrorCode { get { return _ErrorCode; } }

  internal string _Description;

  /// <summary>
  /// The error description.
  /// </summary>
  public string Description { get { return _Description; } }
  /// <summary>
  ///Creates a new JsonAsyncCompletedEventArgs.
  /// </summary>
  public JsonAsyncCompletedEventArgs()
  {
  }
}
}
