/*
 * Shows an untyped inner list as a typed list of Mailbox objects. Incoming values are unwrapped to
 * their raw StringTriple form and outgoing ones are wrapped again, so each read builds a new
 * Mailbox over the stored item. Every mutating member checks the read-only flag from the
 * constructor and throws NotSupportedException when it is set. Count, SyncRoot, IsSynchronized and
 * IsFixedSize come from the inner list.
 */
using System;
using Support;
using Asn1Codec;

namespace nsoftware.IPWorks {
public sealed class MailboxList
  : System.ICloneable, System.Collections.Generic.IList<Mailbox>, System.Collections.IList
{
  private System.Collections.IList m_List;
  /// <summary>
  /// Fixed by the constructor and checked by every add, insert, remove, clear and indexer set.
  /// </summary>
  private bool readOnly;

  internal MailboxList(System.Collections.IList list, bool readOnly) {
    m_List = list;
    this.readOnly = readOnly;
  }

  public void Add(Mailbox value) {
    if (readOnly) throw new System.NotSupportedException("Operation prohibited: list is read-only.");
    m_List.Add(UnwrapHelper(value));
  }

  public bool Contains(Mailbox value) {
    return m_List.Contains(UnwrapHelper(value));
  }

  public int IndexOf(Mailbox value) {
    return m_List.IndexOf(UnwrapHelper(value));
  }

  public void Insert(int index, Mailbox value) {
    if (readOnly) throw new System.NotSupportedException("Operation prohibited: list is read-only.");
    m_List.Insert(index, UnwrapHelper(value));
  }

  /// <summary>
  /// The inner IList.Remove gives no result, so the return value comes from a Contains check made
  /// before removing.
  /// </summary>
  public bool Remove(Mailbox value) {
    if (readOnly) throw new System.NotSupportedException("Operation prohibited: list is read-only.");
    bool r = m_List.Contains(UnwrapHelper(value));
    m_List.Remove(UnwrapHelper(value));
    return r;
  }

  /// <summary>
  /// The typed enumerator already wraps each item, so WrapHelper returns it as is. The loop also
  /// ends at the array's end, which drops surplus items silently.
  /// </summary>
  public void CopyTo(Mailbox[] array, int index) {
    System.Collections.IEnumerator enumerator = GetEnumerator();
    while (enumerator.MoveNext() && index < array.Length) array.SetValue(WrapHelper(enumerator.Current), index++);
  }

  public System.Collections.Generic.IEnumerator<Mailbox> GetEnumerator() {
    return new MailboxEnumerator(m_List.GetEnumerator(), new ObjectTransform(Wrap));
  }

  /// <summary>
  /// The index comes from the inner list's Add.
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
  /// A Mailbox is returned as is. Anything else is cast to StringTriple, and a value of another
  /// type throws InvalidCastException.
  /// </summary>
  private static object Wrap(object o) {
    if (o is Mailbox) return o;
    else return new Mailbox((StringTriple)o);
  }

  /// <summary>
  /// Turns a Mailbox back into its StringTriple, so lookups and removals match on the stored raw
  /// item rather than on the wrapper.
  /// </summary>
  private static object Unwrap(object o) {
    if (o is StringTriple) return o;
    else return ((Mailbox)o).Unwrap();
  }

  private object WrapHelper(object o) {
    if (o != null) return Wrap(o);
    else return null;
  }

  /// <summary>
  /// Null passes through, so a null entry can be added, found and removed.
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
  /// Adds a clone of each item through Add, so a read-only target fails on the first item.
  /// </summary>
  public void AddRange(MailboxList coll) {
    foreach (Mailbox item in coll) this.Add((Mailbox)item.Clone());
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
  /// Each get wraps anew, so two reads of one index are different Mailbox objects over the same
  /// StringTriple.
  /// </summary>
  public Mailbox this[int index] {
    get { return (Mailbox)WrapHelper(m_List[index]); }
    set { 
     if (readOnly) throw new System.NotSupportedException("Operation prohibited: list is read-only.");
     m_List[index] = UnwrapHelper(value); 
    }
  }

  /// <summary>
  /// The non-generic enumeration uses WrappingEnumerator with the same Wrap, so callers still
  /// receive Mailbox objects.
  /// </summary>
  System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() {
    return new WrappingEnumerator(m_List.GetEnumerator(), new ObjectTransform(Wrap));
  }

  /// <summary>
  /// Clones each item, unwraps the clone into a new ObjectList and carries over the read-only flag.
  /// Example: a writable list of three gives a writable list of three cloned triples.
  /// </summary>
  public object Clone() {
    ObjectList clone = new ObjectList();
    for (int i = 0; i < this.Count; i++) clone.Add(UnwrapHelper(this[i].Clone()));
    return new MailboxList(clone, readOnly);
  }
}

}
