/*
 * Exposes a DNS record held in an inner Asn1Codec.DnsRecord as a DNSRecord whose getters forward
 * to it and convert Asn1Codec.MailException into IPWorksException. Fields are read through a
 * cursor: FieldIndex selects a field inside the inner object, and FieldName, FieldValue and
 * FieldValueB then report that selected field. DNSRecordList presents an untyped IList of inner
 * records as a typed list. It wraps on read, unwraps on write and refuses changes when read-only.
 * DNSRecordEnumerator wraps items lazily while iterating.
 */
using System;
using System.ComponentModel;
using System.Collections;
using System.Collections.Generic;
namespace nsoftware.IPWorks {
public class DNSRecord : ICloneable, IDisposable, Asn1Codec.IDescriptiveProperties {
 private Asn1Codec.DnsRecord obj;

 /// <summary>
 /// Starts from an empty inner record; FieldIndex is the only property with a setter, so this class
 /// offers no way to fill in the other values.
 /// </summary>
 public DNSRecord() {
  obj = new Asn1Codec.DnsRecord();
 }

 internal DNSRecord(Asn1Codec.DnsRecord obj) {
  this.obj = obj;
 }

 internal Asn1Codec.DnsRecord Unwrap() {
  return obj;
 }
[DefaultValue("")]
 public string Domain {
  get {
   try {
    return obj.GetName();
   }
   catch (Asn1Codec.MailException ex) {
    throw new IPWorksException(ex);
   }
  }
 }
[DefaultValue(0)]
 public int FieldCount {
  get {
   try {
    return obj.GetFieldCount();
   }
   catch (Asn1Codec.MailException ex) {
    throw new IPWorksException(ex);
   }
  }
 }
[DefaultValue(1)]
 public int FieldIndex {
  get {
   try {
    return obj.GetFieldIndex();
   }
   catch (Asn1Codec.MailException ex) {
    throw new IPWorksException(ex);
   }
  }
  // Changes which field the inner object has selected; the field getters take no argument and read
  // whatever field this last chose. Any MailException the inner object raises for a bad value
  // surfaces as IPWorksException.
  set {
   try {
    obj.SetFieldIndex(value);
   }
   catch (Asn1Codec.MailException ex) {
    throw new IPWorksException(ex);
   }
  }
 }
[DefaultValue("0")]
 public string FieldName {
  get {
   try {
    return obj.GetFieldName();
   }
   catch (Asn1Codec.MailException ex) {
    throw new IPWorksException(ex);
   }
  }
 }
 public byte[] FieldValueB {
  get {
   try {
    return obj.GetCurrentFieldBytes();
   }
   catch (Asn1Codec.MailException ex) {
    throw new IPWorksException(ex);
   }
  }
 }
 /// <summary>
 /// Text form of FieldValueB, decoded by Support.TextCodec.BytesToString with obj.ToDisplayString()
 /// as the second argument.
 /// </summary>
 public string FieldValue {
  get {
   try {
    return Support.TextCodec.BytesToString(obj.GetCurrentFieldBytes(), obj.ToDisplayString());
   }
   catch (Asn1Codec.MailException ex) {
    throw new IPWorksException(ex);
   }
  }
 }
 public byte[] RecordDataB {
  get {
   try {
    return obj.GetDataBytes();
   }
   catch (Asn1Codec.MailException ex) {
    throw new IPWorksException(ex);
   }
  }
 }
 /// <summary>
 /// Same decoding as FieldValue, applied to the whole record's data bytes instead of the selected
 /// field.
 /// </summary>
 public string RecordData {
  get {
   try {
    return Support.TextCodec.BytesToString(obj.GetDataBytes(), obj.ToDisplayString());
   }
   catch (Asn1Codec.MailException ex) {
    throw new IPWorksException(ex);
   }
  }
 }
[DefaultValue(DNSRecordTypes.rtAddress)]
 public DNSRecordTypes RecordType {
  // The inner integer is cast straight to DNSRecordTypes, so a value with no matching member still
  // converts, without an exception, to an unnamed enum value.
  get {
   try {
    return (DNSRecordTypes)obj.GetRecordType();
   }
   catch (Asn1Codec.MailException ex) {
    throw new IPWorksException(ex);
   }
  }
 }
[DefaultValue("")]
 public string RecordTypeName {
  get {
   try {
    return obj.GetTypeName();
   }
   catch (Asn1Codec.MailException ex) {
    throw new IPWorksException(ex);
   }
  }
 }
[DefaultValue(0)]
 public int TTL {
  get {
   try {
    return obj.GetClass();
   }
   catch (Asn1Codec.MailException ex) {
    throw new IPWorksException(ex);
   }
  }
 }

 /// <summary>
 /// Releases the inner record if it is IDisposable and clears obj, after which any property access
 /// throws NullReferenceException.
 /// </summary>
 public void Dispose() {
  if (obj != null && obj is IDisposable) {
   ((IDisposable)obj).Dispose();
  }
  obj = null;
 }

 /// <summary>
 /// Wraps whatever the inner record's Clone returns in a new DNSRecord.
 /// </summary>
 public object Clone() {
  return new DNSRecord((Asn1Codec.DnsRecord)obj.Clone());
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
public sealed class DNSRecordList : ICloneable, IList<DNSRecord>, IList {
/// <summary>
/// Held by reference from the internal constructor; entries written through this class are stored
/// as Asn1Codec.DnsRecord or null.
/// </summary>
IList m_List;
bool readOnly;
internal DNSRecordList(IList list, bool readOnly) {
 m_List = list;
 this.readOnly = readOnly;
}
public void Add(DNSRecord value) {
if (readOnly) {
 throw new System.NotSupportedException("Operation prohibited: list is read-only.");
}
 m_List.Add(UnwrapHelper(value));
}
/// <summary>
/// Unwraps before comparing, so a DNSRecord obtained by a different read of the same entry still
/// matches it.
/// </summary>
public bool Contains(DNSRecord value) {
 return m_List.Contains(UnwrapHelper(value));
}
public int IndexOf(DNSRecord value) {
 return m_List.IndexOf(UnwrapHelper(value));
}
public void Insert(int index, DNSRecord value) {
if (readOnly) {
 throw new System.NotSupportedException("Operation prohibited: list is read-only.");
}
 m_List.Insert(index, UnwrapHelper(value));
}
/// <summary>
/// Returns the Contains result taken before removal, since IList.Remove has no return value.
/// </summary>
public bool Remove(DNSRecord value) {
if (readOnly) {
 throw new System.NotSupportedException("Operation prohibited: list is read-only.");
}
 bool found = m_List.Contains(UnwrapHelper(value));
 m_List.Remove(UnwrapHelper(value));
 return found;
}
/// <summary>
/// Iterates the typed enumerator, whose items WrapHelper returns unchanged, and stops at the
/// array's end without throwing. For example, 3 items copied from index 2 into a length-4 array
/// copy only 2.
/// </summary>
public void CopyTo(DNSRecord[] array, int index) {
 System.Collections.IEnumerator e = GetEnumerator();
 while (e.MoveNext() && index < array.Length) {
  array.SetValue((DNSRecord)WrapHelper(e.Current), index++);
 }
}
public IEnumerator<DNSRecord> GetEnumerator() {
 return new DNSRecordEnumerator(m_List.GetEnumerator(), new Asn1Codec.ObjectTransform(Wrap));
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
/// <summary>
/// Walks the raw backing list and wraps each item itself; nulls are copied as null.
/// </summary>
public void CopyTo(Array array, int index) {
 System.Collections.IEnumerator e = m_List.GetEnumerator();
 while (e.MoveNext() && index < array.Length) {
  array.SetValue(WrapHelper(e.Current), index++);
 }
}
/// <summary>
/// A DNSRecord passes through; a raw entry gets a new wrapper on every call.
/// </summary>
static object Wrap(object o) {
 if (o is DNSRecord) {
  return o;
 }
 return new DNSRecord((Asn1Codec.DnsRecord) o);
}
static object Unwrap(object o) {
 if (o is Asn1Codec.DnsRecord) {
  return o;
 }
 return ((DNSRecord) o).Unwrap();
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
/// Appends a Clone() of each source element; the read-only check in Add applies to each one.
/// </summary>
public void AddRange(DNSRecordList coll) {
 foreach (DNSRecord o in coll) {
  Add((DNSRecord)o.Clone());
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
/// <summary>
/// Guarded like every other mutator; index checking is left to the backing list.
/// </summary>
public void RemoveAt(int index) {
if (readOnly) {
 throw new System.NotSupportedException("Operation prohibited: list is read-only.");
}
 m_List.RemoveAt(index);
}
void IList.RemoveAt(int index) {
 RemoveAt(index);
}
public DNSRecord this[int index] {
 get {
  return (DNSRecord)WrapHelper(m_List[index]);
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
/// Fills a new Support.ObjectList with unwrapped clones of each element, in order, and keeps the
/// same readOnly flag.
/// </summary>
public object Clone() {
 Support.ObjectList coll = new Support.ObjectList();
 for (int i = 0; i < Count; i++) {
  coll.Add(UnwrapHelper(this[i].Clone()));
 }
 return new DNSRecordList(coll, readOnly);
}
}
public class DNSRecordEnumerator : System.Collections.Generic.IEnumerator<DNSRecord>
{
 IEnumerator m_Enumerator;
Asn1Codec.ObjectTransform Wrap;
internal DNSRecordEnumerator(IEnumerator enumerator, Asn1Codec.ObjectTransform wrap) {
 m_Enumerator = enumerator;
 Wrap = wrap;
}
protected object WrapHelper(object o) {
 if (o != null) {
  return Wrap(o);
 }
 return null;
}
public DNSRecord Current {
 get {
  return (DNSRecord)WrapHelper(m_Enumerator.Current);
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
/// <summary>
/// Clears the inner enumerator reference only; any later MoveNext or Current call throws
/// NullReferenceException.
/// </summary>
public void Dispose() {
 m_Enumerator = null;
}
}
}
