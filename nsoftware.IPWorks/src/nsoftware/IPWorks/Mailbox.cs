/*
 * Exposes the three text values of a StringTriple as read-only properties: Name comes from the
 * first value, Separator from the second and Flags from the third. Each getter rethrows a
 * MailException as an IPWorksException.
 */
using System;
using System.ComponentModel;
using Asn1Codec;

namespace nsoftware.IPWorks {
public class Mailbox
  : System.ICloneable, System.IDisposable, IDescriptiveProperties
{
  private StringTriple obj;

  public Mailbox() {
    obj = new StringTriple();
  }


  /// <summary>
  /// Keeps the given object without copying it, so a Mailbox taken from a list reads that list's
  /// item directly.
  /// </summary>
  internal Mailbox(StringTriple obj) {
    this.obj = obj;
  }

  internal StringTriple Unwrap() {
    return obj;
  }

  [DefaultValue("")]
  public string Flags {
    get {
  try {
      return obj.GetThird();
  }
  catch(MailException e) { throw new IPWorksException(e); }
    }

  }

  [DefaultValue("")]
  public string Name {
    get {
  try {
      return obj.GetFirst();
  }
  catch(MailException e) { throw new IPWorksException(e); }
    }

  }

  [DefaultValue("")]
  public string Separator {
    get {
  try {
      return obj.GetSecond();
  }
  catch(MailException e) { throw new IPWorksException(e); }
    }

  }

  /// <summary>
  /// After this, obj is null, so the properties and Clone can no longer be used.
  /// </summary>
  public void Dispose() {
    if (obj != null && (object)obj is System.IDisposable) ((System.IDisposable)(object)obj).Dispose();
    obj = null;
  }


  public object Clone() {
    return new Mailbox((StringTriple)obj.Clone());
  }


  [EditorBrowsable(EditorBrowsableState.Never)]
  public string[] GetDescriptiveProps() {
    // Returns an empty array when the wrapped object offers no descriptive properties.
    if ((object)obj is IDescriptiveProperties) return ((IDescriptiveProperties)(object)obj).GetDescriptiveProps();
    else return new string[0];
  }

  [EditorBrowsable(EditorBrowsableState.Never)]
  public bool GetShouldSerialize() {
    return ((object)obj is IDescriptiveProperties && ((IDescriptiveProperties)(object)obj).GetShouldSerialize());
  }

}
}
