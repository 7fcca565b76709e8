/*
 * Wraps an inner Asn1Codec.MailAttachment as a FileAttachment whose properties forward to it and
 * rethrow Asn1Codec.MailException as IPWorksException. The public constructors build the inner
 * attachment from nothing, from a file argument, from a name and file, or from a name and a .NET
 * Stream adapted by Support.StreamAdapter, optionally with an encoding. Clone, Dispose and the
 * descriptive-property members delegate to the inner object in the same way as the other wrapper
 * classes.
 */
using System;
using System.ComponentModel;
using System.IO;
namespace nsoftware.IPWorks {
public class FileAttachment : ICloneable, IDisposable, Asn1Codec.IDescriptiveProperties {
 private Asn1Codec.MailAttachment obj;

 public FileAttachment() {
  obj = new Asn1Codec.MailAttachment();
 }

 public FileAttachment(string file) {
  obj = new Asn1Codec.MailAttachment(file);
 }

 public FileAttachment(string name, string file) {
  obj = new Asn1Codec.MailAttachment(name, file);
 }

 public FileAttachment(string name, Stream inputStream) {
  obj = new Asn1Codec.MailAttachment(name, Support.StreamAdapter.FromStream(inputStream));
 }

 public FileAttachment(string name, Stream inputStream, string encoding) {
  obj = new Asn1Codec.MailAttachment(name, Support.StreamAdapter.FromStream(inputStream), encoding);
 }

 internal FileAttachment(Asn1Codec.MailAttachment obj) {
  this.obj = obj;
 }

 internal Asn1Codec.MailAttachment Unwrap() {
  return obj;
 }
[DefaultValue("")]
 public string File {
  get {
   try {
    return obj.GetDisplayName();
   }
   catch (Asn1Codec.MailException ex) {
    throw new IPWorksException(ex);
   }
  }
  set {
   try {
    obj.SetDisplayName(value);
   }
   catch (Asn1Codec.MailException ex) {
    throw new IPWorksException(ex);
   }
  }
 }
 /// <summary>
 /// Converts between a .NET Stream and the inner stream type through Support.StreamAdapter, in both
 /// directions.
 /// </summary>
 public Stream InputStream {
  get {
   try {
    return Support.StreamAdapter.ToStream(obj.GetContentStream2());
   }
   catch (Asn1Codec.MailException ex) {
    throw new IPWorksException(ex);
   }
  }
  set {
   try {
    obj.SetContentStream2(Support.StreamAdapter.FromStream(value));
   }
   catch (Asn1Codec.MailException ex) {
    throw new IPWorksException(ex);
   }
  }
 }
[DefaultValue("")]
 public string Name {
  get {
   try {
    return obj.GetName();
   }
   catch (Asn1Codec.MailException ex) {
    throw new IPWorksException(ex);
   }
  }
  set {
   try {
    obj.SetName(value);
   }
   catch (Asn1Codec.MailException ex) {
    throw new IPWorksException(ex);
   }
  }
 }

 /// <summary>
 /// Disposes the inner attachment when it implements IDisposable and then clears obj, so the
 /// wrapper must not be used afterwards.
 /// </summary>
 public void Dispose() {
  if (obj != null && obj is IDisposable) {
   ((IDisposable)obj).Dispose();
  }
  obj = null;
 }

 public object Clone() {
  return new FileAttachment((Asn1Codec.MailAttachment)obj.Clone());
 }

[EditorBrowsable(EditorBrowsableState.Never)]
public string[] GetDescriptiveProps() {
 if (obj is Asn1Codec.IDescriptiveProperties) {
  return ((Asn1Codec.IDescriptiveProperties)obj).GetDescriptiveProps();
 } else {
  return new string[] {};
 }
}
[EditorBrowsable(EditorBrowsableState.Never)]
public bool GetShouldSerialize() {
 return obj is Asn1Codec.IDescriptiveProperties && ((Asn1Codec.IDescriptiveProperties)obj).GetShouldSerialize();
}
}
}
