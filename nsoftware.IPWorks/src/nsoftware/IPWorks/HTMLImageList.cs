/*
 * Presents an untyped inner list as a typed list of HTMLImage objects. Values are unwrapped to raw
 * form on the way in and wrapped again on the way out, so items added here are stored raw and each
 * read creates a fresh wrapper. Every mutating member first checks the read-only flag given at
 * construction and throws NotSupportedException when it is set. Counts, synchronization and
 * fixed-size queries are read straight from the inner list.
 */
using System;
using Support;
using Asn1Codec;

namespace nsoftware.IPWorks {
public sealed class HTMLImageList
  : System.ICloneable, System.Collections.Generic.IList<HTMLImage>, System.Collections.IList
{
  private System.Collections.IList m_List;
  /// <summary>
  /// Set once in the constructor; Add, Insert, Remove, RemoveAt, Clear, AddRange and both indexer
  /// setters check it.
  /// </summary>
  private bool readOnly;

  internal HTMLImageList(System.Collections.IList list, bool readOnly) {
    m_List = list;
    this.readOnly = readOnly;
  }

  public void Add(HTMLImage value) {
    if (readOnly) throw new System.NotSupportedException("Operation prohibited: list is read-only.");
    m_List.Add(UnwrapHelper(value));
  }

  public bool Contains(HTMLImage value) {
    return m_List.Contains(UnwrapHelper(value));
  }

  public int IndexOf(HTMLImage value) {
    return m_List.IndexOf(UnwrapHelper(value));
  }

  public void Insert(int index, HTMLImage value) {
    if (readOnly) throw new System.NotSupportedException("Operation prohibited: list is read-only.");
    m_List.Insert(index, UnwrapHelper(value));
  }

  /// <summary>
  /// IList.Remove returns nothing, so presence is checked first; the result is true only when the
  /// raw item was in the list before removal.
  /// </summary>
  public bool Remove(HTMLImage value) {
    if (readOnly) throw new System.NotSupportedException("Operation prohibited: list is read-only.");
    bool r = m_List.Contains(UnwrapHelper(value));
    m_List.Remove(UnwrapHelper(value));
    return r;
  }

  /// <summary>
  /// The typed enumerator already yields wrappers, which WrapHelper hands back unchanged. Copying
  /// stops when the array is full, and any remaining items are skipped without an error.
  /// </summary>
  public void CopyTo(HTMLImage[] array, int index) {
    System.Collections.IEnumerator enumerator = GetEnumerator();
    while (enumerator.MoveNext() && index < array.Length) array.SetValue(WrapHelper(enumerator.Current), index++);
  }

  public System.Collections.Generic.IEnumerator<HTMLImage> GetEnumerator() {
    return new HTMLImageEnumerator(m_List.GetEnumerator(), new ObjectTransform(Wrap));
  }

  /// <summary>
  /// Returns the position that the inner list's Add reports.
  /// </summary>
  public int Add(object value) {
    if (readOnly) throw new System.NotSupportedException("Operation prohibited: list is read-only.");
    return m_List.Add(UnwrapHelper(value));
  }

  public bool Contains(object value) {
    return m_List.Contains(UnwrapHelper(value));
  }

  public int IndexOf(object value) {
    return m_List.IndexOf(UnwrapHelper(value));
  }

  public void Insert(int index, object value) {
    if (readOnly) throw new System.NotSupportedException("Operation prohibited: list is read-only.");
    m_List.Insert(index, UnwrapHelper(value));
  }

  object System.Collections.IList.this[int index] {
    get {return WrapHelper(m_List[index]); }
    set {
      if (readOnly) throw new System.NotSupportedException("Operation prohibited: list is read-only.");
      m_List[index] = UnwrapHelper(value); 
    }
  }

  public void Remove(object value) {
    if (readOnly) throw new System.NotSupportedException("Operation prohibited: list is read-only.");
    m_List.Remove(UnwrapHelper(value));
  }

  public void CopyTo(System.Array array, int index) {
    System.Collections.IEnumerator enumerator = m_List.GetEnumerator();
    while (enumerator.MoveNext() && index < array.Length) array.SetValue(WrapHelper(enumerator.Current), index++);
  }

  /// <summary>
  /// An HTMLImage passes through unchanged. Any other value is wrapped as a DataBlob, and the cast
  /// throws InvalidCastException if it is not one.
  /// </summary>
  private static object Wrap(object o) {
    if (o is HTMLImage) return o;
    else return new HTMLImage((DataBlob)o);
  }

  /// <summary>
  /// The reverse of Wrap: a DataBlob passes through and an HTMLImage yields the object it wraps.
  /// Contains, IndexOf and Remove therefore compare raw items, not wrapper instances.
  /// </summary>
  private static object Unwrap(object o) {
    if (o is DataBlob) return o;
    else return ((HTMLImage)o).Unwrap();
  }

  private object WrapHelper(object o) {
    if (o != null) return Wrap(o);
    else return null;
  }

  /// <summary>
  /// Null is kept as null, so null can be stored, searched for and removed.
  /// </summary>
  private object UnwrapHelper(object o) {
    if (o != null) return Unwrap(o);
    else return null;
  }

  public int Count {
    get { return m_List.Count; }
  }

  public bool IsSynchronized {
    get { return m_List.IsSynchronized; }
  }

  public object SyncRoot {
    get { return m_List.SyncRoot; }
  }

  /// <summary>
  /// Each item is cloned and added through Add, so the read-only check runs for every item and the
  /// clones are stored, not the originals.
  /// </summary>
  public void AddRange(HTMLImageList coll) {
    foreach (HTMLImage item in coll) this.Add((HTMLImage)item.Clone());
  }

  public void Clear() {
    if (readOnly) throw new System.NotSupportedException("Operation prohibited: list is read-only.");
    m_List.Clear();
  }

  public bool IsFixedSize {
    get { return m_List.IsFixedSize; }
  }

  public bool IsReadOnly {
    get { return readOnly; }
  }

  public void RemoveAt(int index) {
    if (readOnly) throw new System.NotSupportedException("Operation prohibited: list is read-only.");
    m_List.RemoveAt(index);
  }

  /// <summary>
  /// Reading the same index twice gives two distinct HTMLImage objects over one raw item.
  /// </summary>
  public HTMLImage this[int index] {
    get { return (HTMLImage)WrapHelper(m_List[index]); }
    set { 
     if (readOnly) throw new System.NotSupportedException("Operation prohibited: list is read-only.");
     m_List[index] = UnwrapHelper(value); 
    }
  }

  /// <summary>
  /// The non-generic path uses WrappingEnumerator with the same Wrap delegate, so it also yields
  /// HTMLImage objects.
  /// </summary>
  System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() {
    return new WrappingEnumerator(m_List.GetEnumerator(), new ObjectTransform(Wrap));
  }

  /// <summary>
  /// Fills a new ObjectList with an unwrapped clone of each item and keeps the read-only flag.
  /// Example: a read-only list of two images gives a new read-only list of two cloned raw items.
  /// </summary>
  public object Clone() {
    ObjectList clone = new ObjectList();
    for (int i = 0; i < this.Count; i++) clone.Add(UnwrapHelper(this[i].Clone()));
    return new HTMLImageList(clone, readOnly);
  }
}

}
