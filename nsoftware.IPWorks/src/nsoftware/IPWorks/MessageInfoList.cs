/*
 * Maps an untyped inner list onto a typed list of MessageInfo objects. Values are stored unwrapped
 * as EntryRecord2 items and wrapped again whenever they are read or enumerated, so wrapper
 * identity is not kept between reads. Each mutating member checks the read-only flag given to the
 * constructor and throws NotSupportedException when it is set. Size and synchronization queries
 * are passed to the inner list.
 */
using System;
using Support;
using Asn1Codec;

namespace nsoftware.IPWorks {
public sealed class MessageInfoList
  : System.ICloneable, System.Collections.Generic.IList<MessageInfo>, System.Collections.IList
{
  private System.Collections.IList m_List;
  /// <summary>
  /// Set once; every add, insert, remove, clear and indexer set checks it before touching the inner
  /// list.
  /// </summary>
  private bool readOnly;

  internal MessageInfoList(System.Collections.IList list, bool readOnly) {
    m_List = list;
    this.readOnly = readOnly;
  }

  public void Add(MessageInfo value) {
    if (readOnly) throw new System.NotSupportedException("Operation prohibited: list is read-only.");
    m_List.Add(UnwrapHelper(value));
  }

  public bool Contains(MessageInfo value) {
    return m_List.Contains(UnwrapHelper(value));
  }

  public int IndexOf(MessageInfo value) {
    return m_List.IndexOf(UnwrapHelper(value));
  }

  public void Insert(int index, MessageInfo value) {
    if (readOnly) throw new System.NotSupportedException("Operation prohibited: list is read-only.");
    m_List.Insert(index, UnwrapHelper(value));
  }

  /// <summary>
  /// Presence is checked before removing because the inner Remove returns nothing, so true means
  /// the raw record was there.
  /// </summary>
  public bool Remove(MessageInfo value) {
    if (readOnly) throw new System.NotSupportedException("Operation prohibited: list is read-only.");
    bool r = m_List.Contains(UnwrapHelper(value));
    m_List.Remove(UnwrapHelper(value));
    return r;
  }

  /// <summary>
  /// Items from the typed enumerator are already wrapped, and WrapHelper leaves them as they are.
  /// When index reaches the array length, copying stops and the rest are left out without an error.
  /// </summary>
  public void CopyTo(MessageInfo[] array, int index) {
    System.Collections.IEnumerator enumerator = GetEnumerator();
    while (enumerator.MoveNext() && index < array.Length) array.SetValue(WrapHelper(enumerator.Current), index++);
  }

  public System.Collections.Generic.IEnumerator<MessageInfo> GetEnumerator() {
    return new MessageInfoEnumerator(m_List.GetEnumerator(), new ObjectTransform(Wrap));
  }

  /// <summary>
  /// Gives back the index returned by the inner list's Add.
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
  /// A MessageInfo is returned unchanged, and anything else is cast to EntryRecord2, which throws
  /// InvalidCastException for another type.
  /// </summary>
  private static object Wrap(object o) {
    if (o is MessageInfo) return o;
    else return new MessageInfo((EntryRecord2)o);
  }

  /// <summary>
  /// Reverses Wrap, so Contains, IndexOf and Remove match the stored record rather than a
  /// particular wrapper.
  /// </summary>
  private static object Unwrap(object o) {
    if (o is EntryRecord2) return o;
    else return ((MessageInfo)o).Unwrap();
  }

  private object WrapHelper(object o) {
    if (o != null) return Wrap(o);
    else return null;
  }

  /// <summary>
  /// Null is left as null, so a null entry can be stored and looked up like any other.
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
  /// Stores a clone of each source item, added one by one through Add so that the read-only check
  /// applies.
  /// </summary>
  public void AddRange(MessageInfoList coll) {
    foreach (MessageInfo item in coll) this.Add((MessageInfo)item.Clone());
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
  /// A get builds a new MessageInfo each time; two reads of one index wrap the same record.
  /// </summary>
  public MessageInfo this[int index] {
    get { return (MessageInfo)WrapHelper(m_List[index]); }
    set { 
     if (readOnly) throw new System.NotSupportedException("Operation prohibited: list is read-only.");
     m_List[index] = UnwrapHelper(value); 
    }
  }

  /// <summary>
  /// The non-generic enumerator is a WrappingEnumerator with the same Wrap, so it also yields
  /// MessageInfo objects.
  /// </summary>
  System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() {
    return new WrappingEnumerator(m_List.GetEnumerator(), new ObjectTransform(Wrap));
  }

  /// <summary>
  /// Creates an ObjectList of unwrapped clones, one per item, and passes on the read-only flag.
  /// Example: a read-only list with one entry gives a read-only list holding one cloned record.
  /// </summary>
  public object Clone() {
    ObjectList clone = new ObjectList();
    for (int i = 0; i < this.Count; i++) clone.Add(UnwrapHelper(this[i].Clone()));
    return new MessageInfoList(clone, readOnly);
  }
}

}
