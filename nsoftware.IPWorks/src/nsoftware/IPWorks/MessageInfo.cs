/*
 * Gives a read-only view of an EntryRecord2 as message details. Date, Flags, From, MessageId and
 * Subject each read one string getter of the wrapped record, and Size reads its long size. Each
 * getter rethrows a MailException as an IPWorksException. Clone wraps a clone of the record, and
 * Dispose releases the record and clears the reference.
 */
using System;
using System.ComponentModel;
using Asn1Codec;

namespace nsoftware.IPWorks {
public class MessageInfo
  : System.ICloneable, System.IDisposable, IDescriptiveProperties
{
  private EntryRecord2 obj;

  public MessageInfo() {
    obj = new EntryRecord2();
  }


  /// <summary>
  /// Keeps the given record itself rather than a copy, so a MessageInfo taken from a list reads the
  /// list's stored record.
  /// </summary>
  internal MessageInfo(EntryRecord2 obj) {
    this.obj = obj;
  }

  internal EntryRecord2 Unwrap() {
    return obj;
  }

  [DefaultValue("")]
  public string Date {
    get {
  try {
      return obj.GetType();
  }
  catch(MailException e) { throw new IPWorksException(e); }
    }

  }

  [DefaultValue("")]
  public string Flags {
    get {
  try {
      return obj.GetHash();
  }
  catch(MailException e) { throw new IPWorksException(e); }
    }

  }

  [DefaultValue("")]
  public string From {
    get {
  try {
      return obj.GetOwner();
  }
  catch(MailException e) { throw new IPWorksException(e); }
    }

  }

  [DefaultValue("")]
  public string MessageId {
    get {
  try {
      return obj.GetName();
  }
  catch(MailException e) { throw new IPWorksException(e); }
    }

  }

  /// <summary>
  /// Unlike the string properties, whose designer default is empty, Size is a long and defaults to
  /// 0.
  /// </summary>
  [DefaultValue(0)]
  public long Size {
    get {
  try {
      return obj.GetSize();
  }
  catch(MailException e) { throw new IPWorksException(e); }
    }

  }

  [DefaultValue("")]
  public string Subject {
    get {
  try {
      return obj.GetPath();
  }
  catch(MailException e) { throw new IPWorksException(e); }
    }

  }

  /// <summary>
  /// Once obj is null, the getters and Clone can no longer be used.
  /// </summary>
  public void Dispose() {
    if (obj != null && (object)obj is System.IDisposable) ((System.IDisposable)(object)obj).Dispose();
    obj = null;
  }


  /// <summary>
  /// Wraps the result of the record's own Clone rather than the record itself.
  /// </summary>
  public object Clone() {
    return new MessageInfo((EntryRecord2)obj.Clone());
  }


  [EditorBrowsable(EditorBrowsableState.Never)]
  public string[] GetDescriptiveProps() {
    // Returns an empty array when the record has no descriptive properties.
    if ((object)obj is IDescriptiveProperties) return ((IDescriptiveProperties)(object)obj).GetDescriptiveProps();
    else return new string[0];
  }

  [EditorBrowsable(EditorBrowsableState.Never)]
  public bool GetShouldSerialize() {
    return ((object)obj is IDescriptiveProperties && ((IDescriptiveProperties)(object)obj).GetShouldSerialize());
  }

}
}
