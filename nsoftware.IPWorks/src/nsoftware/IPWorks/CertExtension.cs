/*
 * Exposes a certificate extension as a CertExtension whose getters forward to an inner
 * Asn1Codec.BinaryAttachment and rethrow Asn1Codec.MailException as IPWorksException.
 * CertExtensionList adapts an untyped IList of those inner objects into a typed list. It wraps
 * items on each read and unwraps them on each write, and a read-only flag blocks changes.
 * CertExtensionEnumerator applies the wrapping lazily during generic enumeration.
 */
using System;
using System.ComponentModel;
using System.Collections;
using System.Collections.Generic;
namespace nsoftware.IPWorks {
public class CertExtension : ICloneable, IDisposable, Asn1Codec.IDescriptiveProperties {
 private Asn1Codec.BinaryAttachment obj;

 /// <summary>
 /// Clones the value array so that later changes the caller makes to its own array do not reach the
 /// stored extension; a null value stays null.
 /// </summary>
 public CertExtension(string oid, byte[] value, bool critical) {
  obj = new Asn1Codec.BinaryAttachment(oid, value != null ? (byte[])value.Clone() : null, critical);
 }

 /// <summary>
 /// The list uses this to wrap a stored inner object without copying it, so every wrapper built for
 /// the same list entry reads the same data.
 /// </summary>
 internal CertExtension(Asn1Codec.BinaryAttachment obj) {
  this.obj = obj;
 }

 internal Asn1Codec.BinaryAttachment Unwrap() {
  return obj;
 }

[DefaultValue(false)]
 public bool Critical {
  // Read from the inner object's IsInline result; as with the other getters, a MailException is
  // rethrown as IPWorksException.
  get {
   try {
    return obj.IsInline();
   }
   catch (Asn1Codec.MailException ex) {
    throw new IPWorksException(ex);
   }
  }
 }
[DefaultValue("")]
 public string OID {
  get {
   try {
    return obj.GetName();
   }
   catch (Asn1Codec.MailException ex) {
    throw new IPWorksException(ex);
   }
  }
 }
 public byte[] ValueB {
  get {
   try {
    return obj.GetData();
   }
   catch (Asn1Codec.MailException ex) {
    throw new IPWorksException(ex);
   }
  }
 }
 /// <summary>
 /// Decodes the same bytes that ValueB returns into text, passing obj.ToDisplayString() to
 /// Support.TextCodec.GetString as its second argument.
 /// </summary>
 public string Value {
  get {
   try {
    return Support.TextCodec.GetString(obj.GetData(), obj.ToDisplayString());
   }
   catch (Asn1Codec.MailException ex) {
    throw new IPWorksException(ex);
   }
  }
 }

 /// <summary>
 /// Disposes the inner object when it supports IDisposable, then drops it; every member
 /// dereferences obj, so the wrapper can't be used afterwards.
 /// </summary>
 public void Dispose() {
  if (obj != null && obj is IDisposable) {
   ((IDisposable)obj).Dispose();
  }
  obj = null;
 }

 /// <summary>
 /// Returns a new wrapper around the inner object's own Clone result, not around the same inner
 /// object.
 /// </summary>
 public object Clone() {
  return new CertExtension((Asn1Codec.BinaryAttachment)obj.Clone());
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
public sealed class CertExtensionList : ICloneable, IList<CertExtension>, IList {
/// <summary>
/// The caller's list is kept by reference; items added through this class are stored unwrapped as
/// BinaryAttachment or null.
/// </summary>
IList m_List;
bool readOnly;
internal CertExtensionList(IList list, bool readOnly) {
 m_List = list;
 this.readOnly = readOnly;
}
public void Add(CertExtension value) {
if (readOnly) {
 throw new System.NotSupportedException("Operation prohibited: list is read-only.");
}
 m_List.Add(UnwrapHelper(value));
}
public bool Contains(CertExtension value) {
 return m_List.Contains(UnwrapHelper(value));
}
public int IndexOf(CertExtension value) {
 return m_List.IndexOf(UnwrapHelper(value));
}
public void Insert(int index, CertExtension value) {
if (readOnly) {
 throw new System.NotSupportedException("Operation prohibited: list is read-only.");
}
 m_List.Insert(index, UnwrapHelper(value));
}
/// <summary>
/// Contains runs before Remove because IList.Remove reports nothing; the result says whether a
/// matching entry existed.
/// </summary>
public bool Remove(CertExtension value) {
if (readOnly) {
 throw new System.NotSupportedException("Operation prohibited: list is read-only.");
}
 bool found = m_List.Contains(UnwrapHelper(value));
 m_List.Remove(UnwrapHelper(value));
 return found;
}
/// <summary>
/// Items from the generic enumerator are already CertExtension, so WrapHelper passes them through.
/// Copying ends without error when the array runs out: 4 items into a length-2 array at index 0
/// copies only 2.
/// </summary>
public void CopyTo(CertExtension[] array, int index) {
 System.Collections.IEnumerator e = GetEnumerator();
 while (e.MoveNext() && index < array.Length) {
  array.SetValue((CertExtension)WrapHelper(e.Current), index++);
 }
}
public IEnumerator<CertExtension> GetEnumerator() {
 return new CertExtensionEnumerator(m_List.GetEnumerator(), new Asn1Codec.ObjectTransform(Wrap));
}
public int Add(object value) {
if (readOnly) {
 throw new System.NotSupportedException("Operation prohibited: list is read-only.");
}
 return m_List.Add(UnwrapHelper(value));
}
public bool Contains(object value) {
 return m_List.Contains(UnwrapHelper(value));
}
public int IndexOf(object value) {
 return m_List.IndexOf(UnwrapHelper(value));
}
public void Insert(int index, object value) {
if (readOnly) {
 throw new System.NotSupportedException("Operation prohibited: list is read-only.");
}
 m_List.Insert(index, UnwrapHelper(value));
    }
object IList.this[int index] {
 get {
  return WrapHelper(m_List[index]);
 }
 set {
if (readOnly) {
  throw new System.NotSupportedException("Operation prohibited: list is read-only.");
}
  m_List[index] = UnwrapHelper(value);
 }
}
public void Remove(object value) {
if (readOnly) {
 throw new System.NotSupportedException("Operation prohibited: list is read-only.");
}
 m_List.Remove(UnwrapHelper(value));
}
public void CopyTo(Array array, int index) {
 System.Collections.IEnumerator e = m_List.GetEnumerator();
 while (e.MoveNext() && index < array.Length) {
  array.SetValue(WrapHelper(e.Current), index++);
 }
}
/// <summary>
/// Each read of a raw BinaryAttachment builds a new CertExtension, so two reads of one index give
/// different objects over the same inner entry.
/// </summary>
static object Wrap(object o) {
 if (o is CertExtension) {
  return o;
 }
 return new CertExtension((Asn1Codec.BinaryAttachment) o);
}
/// <summary>
/// Accepts either form; any other type throws InvalidCastException from the cast.
/// </summary>
static object Unwrap(object o) {
 if (o is Asn1Codec.BinaryAttachment) {
  return o;
 }
 return ((CertExtension) o).Unwrap();
}
private object WrapHelper(object o) {
 if (o != null) {
  return Wrap(o);
 }
 return null;
}
private object UnwrapHelper(object o) {
 if (o != null) {
  return Unwrap(o);
 }
 return null;
}
public int Count {
 get {
  return m_List.Count;
 }
}
public bool IsSynchronized {
 get {
  return m_List.IsSynchronized;
 }
}
public object SyncRoot {
 get {
  return m_List.SyncRoot;
 }
}
/// <summary>
/// Adds the Clone() of each element of coll; a read-only target throws NotSupportedException on the
/// first element.
/// </summary>
public void AddRange(CertExtensionList coll) {
 foreach (CertExtension o in coll) {
  Add((CertExtension)o.Clone());
 }
}
public void Clear() {
if (readOnly) {
 throw new System.NotSupportedException("Operation prohibited: list is read-only.");
}
 m_List.Clear();
}
void IList.Clear() {
 Clear();
}
public bool IsFixedSize {
 get {
  return m_List.IsFixedSize;
 }
}
public bool IsReadOnly {
 get {
  return readOnly;
 }
}
bool IList.IsReadOnly {
 get {
  return IsReadOnly;
 }
}
public void RemoveAt(int index) {
if (readOnly) {
 throw new System.NotSupportedException("Operation prohibited: list is read-only.");
}
 m_List.RemoveAt(index);
}
void IList.RemoveAt(int index) {
 RemoveAt(index);
}
public CertExtension this[int index] {
 get {
  return (CertExtension)WrapHelper(m_List[index]);
 }
 set {
if (readOnly) {
  throw new System.NotSupportedException("Operation prohibited: list is read-only.");
}
  m_List[index] = UnwrapHelper(value);
 }
}
IEnumerator IEnumerable.GetEnumerator() {
 return new Asn1Codec.WrappingEnumerator(m_List.GetEnumerator(), new Asn1Codec.ObjectTransform(Wrap));
}
/// <summary>
/// Builds a new backing Support.ObjectList from unwrapped clones of each element and keeps the
/// readOnly setting.
/// </summary>
public object Clone() {
 Support.ObjectList coll = new Support.ObjectList();
 for (int i = 0; i < Count; i++) {
  coll.Add(UnwrapHelper(this[i].Clone()));
 }
 return new CertExtensionList(coll, readOnly);
}
}
public class CertExtensionEnumerator : System.Collections.Generic.IEnumerator<CertExtension>
{
 IEnumerator m_Enumerator;
Asn1Codec.ObjectTransform Wrap;
internal CertExtensionEnumerator(IEnumerator enumerator, Asn1Codec.ObjectTransform wrap) {
 m_Enumerator = enumerator;
 Wrap = wrap;
}
protected object WrapHelper(object o) {
 if (o != null) {
  return Wrap(o);
 }
 return null;
}
public CertExtension Current {
 get {
  return (CertExtension)WrapHelper(m_Enumerator.Current);
 }
}
object System.Collections.IEnumerator.Current {
 get {
  return WrapHelper(m_Enumerator.Current);
 }
}
public bool MoveNext() {
 return m_Enumerator.MoveNext();
}
public void Reset() {
 m_Enumerator.Reset();
}
public void Dispose() {
 m_Enumerator = null;
}
}
}
