/*
 * Presents a DocumentRecord as one part of a message through eight read-only string properties and
 * a long Size. Each property reads one getter of the wrapped record, and the pairing is fixed in
 * each property. Any MailException from a getter is rethrown as an IPWorksException. The public
 * constructor starts from a new, empty record, while the internal one wraps a record it is given.
 * Clone wraps a clone of the record, and Dispose releases the record and clears the reference.
 */
using System;
using System.ComponentModel;
using Asn1Codec;

namespace nsoftware.IPWorks {
public class MessagePart
  : System.ICloneable, System.IDisposable, IDescriptiveProperties
{
  private DocumentRecord obj;

  public MessagePart() {
    obj = new DocumentRecord();
  }


  /// <summary>
  /// Wraps the caller's record as it is, without copying, so reads through this part reflect that
  /// record.
  /// </summary>
  internal MessagePart(DocumentRecord obj) {
    this.obj = obj;
  }

  internal DocumentRecord Unwrap() {
    return obj;
  }

  [DefaultValue("")]
  public string ContentDisposition {
    get {
  try {
      return obj.GetNote();
  }
  catch(MailException e) { throw new IPWorksException(e); }
    }

  }

  [DefaultValue("")]
  public string ContentEncoding {
    get {
  try {
      return obj.GetUrl();
  }
  catch(MailException e) { throw new IPWorksException(e); }
    }

  }

  [DefaultValue("")]
  public string ContentId {
    get {
  try {
      return obj.GetVersion();
  }
  catch(MailException e) { throw new IPWorksException(e); }
    }

  }

  [DefaultValue("")]
  public string ContentType {
    get {
  try {
      return obj.GetSummary();
  }
  catch(MailException e) { throw new IPWorksException(e); }
    }

  }

  [DefaultValue("")]
  public string Filename {
    get {
  try {
      return obj.GetAuthor();
  }
  catch(MailException e) { throw new IPWorksException(e); }
    }

  }

  [DefaultValue("")]
  public string Id {
    get {
  try {
      return obj.GetTitle();
  }
  catch(MailException e) { throw new IPWorksException(e); }
    }

  }

  [DefaultValue("")]
  public string MultipartMode {
    get {
  try {
      return obj.GetRegion();
  }
  catch(MailException e) { throw new IPWorksException(e); }
    }

  }

  [DefaultValue("")]
  public string Parameters {
    get {
  try {
      return obj.GetSource();
  }
  catch(MailException e) { throw new IPWorksException(e); }
    }

  }

  /// <summary>
  /// Reads the record's length. Its designer default is 0, while the string properties default to
  /// empty.
  /// </summary>
  [DefaultValue(0)]
  public long Size {
    get {
  try {
      return obj.GetLength();
  }
  catch(MailException e) { throw new IPWorksException(e); }
    }

  }

  /// <summary>
  /// Disposes the record only if it implements IDisposable. The reference is cleared either way, so
  /// later property reads and Clone can no longer be used.
  /// </summary>
  public void Dispose() {
    if (obj != null && (object)obj is System.IDisposable) ((System.IDisposable)(object)obj).Dispose();
    obj = null;
  }


  /// <summary>
  /// Wraps the result of the record's own Clone, not the record itself.
  /// </summary>
  public object Clone() {
    return new MessagePart((DocumentRecord)obj.Clone());
  }


  [EditorBrowsable(EditorBrowsableState.Never)]
  public string[] GetDescriptiveProps() {
    // Returns an empty array when the record does not implement IDescriptiveProperties.
    if ((object)obj is IDescriptiveProperties) return ((IDescriptiveProperties)(object)obj).GetDescriptiveProps();
    else return new string[0];
  }

  [EditorBrowsable(EditorBrowsableState.Never)]
  public bool GetShouldSerialize() {
    // Returns false when the record does not implement IDescriptiveProperties; otherwise it
    // returns the record's own answer.
    return ((object)obj is IDescriptiveProperties && ((IDescriptiveProperties)(object)obj).GetShouldSerialize());
  }

}
}
