/*
 * Presents an internal untyped IList of Asn1Codec.TimeZoneComponent objects as a typed list of
 * CalTimezone wrappers. Writes pass through UnwrapHelper, so items added through this class are
 * stored as the inner component or null. Reads pass through WrapHelper, which builds a new
 * CalTimezone around the stored component. The readOnly flag is fixed at construction, and every
 * mutating member checks it and throws NotSupportedException. CalTimezoneEnumerator applies the
 * same wrapping lazily as the generic enumeration advances.
 */
using System;
using System.Collections.Generic;
using System.Collections;
namespace nsoftware.IPWorks {
public sealed class CalTimezoneList : ICloneable, IList<CalTimezone>, IList {
/// <summary>
/// The internal constructor hands this list in and it is kept by reference, not copied, so changes
/// made here are visible to anything else holding it.
/// </summary>
IList m_List;
/// <summary>
/// Set once at construction; only the mutating members check it, so reads and lookups still work on
/// a read-only list.
/// </summary>
bool readOnly;
internal CalTimezoneList(IList list, bool readOnly) {
 m_List = list;
 this.readOnly = readOnly;
}
public void Add(CalTimezone value) {
if (readOnly) {
 throw new System.NotSupportedException("Operation prohibited: list is read-only.");
}
 m_List.Add(UnwrapHelper(value));
}
/// <summary>
/// Lookups compare the unwrapped inner component, so two different CalTimezone wrappers around the
/// same component find the same entry.
/// </summary>
public bool Contains(CalTimezone value) {
 return m_List.Contains(UnwrapHelper(value));
}
public int IndexOf(CalTimezone value) {
 return m_List.IndexOf(UnwrapHelper(value));
}
public void Insert(int index, CalTimezone value) {
if (readOnly) {
 throw new System.NotSupportedException("Operation prohibited: list is read-only.");
}
 m_List.Insert(index, UnwrapHelper(value));
}
public bool Remove(CalTimezone value) {
if (readOnly) {
 throw new System.NotSupportedException("Operation prohibited: list is read-only.");
}
 // IList.Remove returns nothing, so membership is tested first to report whether an entry existed;
 // Remove then takes out only the first match.
 bool found = m_List.Contains(UnwrapHelper(value));
 m_List.Remove(UnwrapHelper(value));
 return found;
}
/// <summary>
/// The enumerator already yields CalTimezone objects, so WrapHelper returns each one unchanged
/// here. Copying stops silently once the array is full: a 5-item list copied into a length-3 array
/// at index 1 fills slots 1 and 2 only.
/// </summary>
public void CopyTo(CalTimezone[] array, int index) {
 System.Collections.IEnumerator e = GetEnumerator();
 while (e.MoveNext() && index < array.Length) {
  array.SetValue((CalTimezone)WrapHelper(e.Current), index++);
 }
}
public IEnumerator<CalTimezone> GetEnumerator() {
 return new CalTimezoneEnumerator(m_List.GetEnumerator(), new Asn1Codec.ObjectTransform(Wrap));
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
/// Passes a CalTimezone through as is and wraps anything else; an item that is neither type fails
/// the cast with InvalidCastException.
/// </summary>
static object Wrap(object o) {
 if (o is CalTimezone) {
  return o;
 }
 return new CalTimezone((Asn1Codec.TimeZoneComponent) o);
}
static object Unwrap(object o) {
 if (o is Asn1Codec.TimeZoneComponent) {
  return o;
 }
 return ((CalTimezone) o).Unwrap();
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
/// Adds each element's Clone() result rather than the element itself; on a read-only target the
/// first Add throws.
/// </summary>
public void AddRange(CalTimezoneList coll) {
 foreach (CalTimezone o in coll) {
  Add((CalTimezone)o.Clone());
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
public CalTimezone this[int index] {
 get {
  return (CalTimezone)WrapHelper(m_List[index]);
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
/// Copies element by element through each wrapper's Clone and stores the unwrapped copies in a new
/// Support.ObjectList; the copy keeps this list's readOnly flag.
/// </summary>
public object Clone() {
 Support.ObjectList coll = new Support.ObjectList();
 for (int i = 0; i < Count; i++) {
  coll.Add(UnwrapHelper(this[i].Clone()));
 }
 return new CalTimezoneList(coll, readOnly);
}
}
/// <summary>
/// Wraps each raw item only when Current is read, using the transform the list passes in.
/// </summary>
public class CalTimezoneEnumerator : System.Collections.Generic.IEnumerator<CalTimezone>
{
 IEnumerator m_Enumerator;
Asn1Codec.ObjectTransform Wrap;
internal CalTimezoneEnumerator(IEnumerator enumerator, Asn1Codec.ObjectTransform wrap) {
 m_Enumerator = enumerator;
 Wrap = wrap;
}
protected object WrapHelper(object o) {
 if (o != null) {
  return Wrap(o);
 }
 return null;
}
public CalTimezone Current {
 get {
  return (CalTimezone)WrapHelper(m_Enumerator.Current);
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
/// Drops only the reference to the inner enumerator; MoveNext, Reset or Current after this throw
/// NullReferenceException.
/// </summary>
public void Dispose() {
 m_Enumerator = null;
}
}
}
