/*
 * Presents a non-generic IList of DocumentRecord values as both IList<MessagePart> and IList. The
 * list given to the constructor is used directly, so changes made through this view and changes
 * made to the source list are seen by both, unlike ConnectionList, which copies. Values are
 * unwrapped to DocumentRecord on the way in and wrapped into a new MessagePart on the way out,
 * with null passed through. Every mutator checks readOnly first and throws NotSupportedException
 * when it is set. MessagePartEnumerator wraps lazily, one item per read of Current.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Diagnostics.CodeAnalysis;
using Asn1Codec;
using Support;

namespace nsoftware.IPWorks {
  /// <summary>
  /// A processed MIME part.
  /// </summary>
  public sealed class MessagePartList:ICloneable, IList<MessagePart>, IList
  {
    private IList m_List;
    private bool readOnly;

    /// <summary>
    /// Keeps the given list reference rather than copying it; readOnly only guards this wrapper,
    /// and whoever holds the source list can still change it.
    /// </summary>
    internal MessagePartList(IList list,bool readOnly)
    {
      m_List = list;
      this.readOnly = readOnly;
    }

    //IList<MessagePart>
    public void Add(MessagePart value) {
      if (readOnly) {
        throw new NotSupportedException("Operation prohibited: list is read-only.");
      }
      m_List.Add(UnwrapHelper(value));
    }

    public bool Contains(MessagePart value) {
      return m_List.Contains(UnwrapHelper(value));
    }

    public int IndexOf(MessagePart value) {
      return m_List.IndexOf(UnwrapHelper(value));
    }

    public void Insert(int index, MessagePart value) {
      if (readOnly) {
        throw new NotSupportedException("Operation prohibited: list is read-only.");
      }
      m_List.Insert(index, UnwrapHelper(value));
    }

    public bool Remove(MessagePart value) {
      if (readOnly) {
        throw new NotSupportedException("Operation prohibited: list is read-only.");
      }
      // IList.Remove returns nothing, so presence is checked first to produce the bool result;
      // both UnwrapHelper calls yield the same inner DocumentRecord.
      bool exists = m_List.Contains(UnwrapHelper(value));
      m_List.Remove(UnwrapHelper(value));
      return exists;
    }

    public void CopyTo(MessagePart[] array, int index) {
      IEnumerator enumerator = GetEnumerator();
      while (enumerator.MoveNext() && index < array.Length) {
        array.SetValue(WrapHelper(enumerator.Current), index++);
      }
    }

    public IEnumerator<MessagePart> GetEnumerator() {
      return new MessagePartEnumerator(m_List.GetEnumerator(), new ObjectTransform(Wrap));
    }

    //IList
    public int Add(object value) {
      if (readOnly) {
        throw new NotSupportedException("Operation prohibited: list is read-only.");
      }
      // Returns the index reported by the underlying list; the value must be a MessagePart or a
      // DocumentRecord, since Unwrap casts anything else and throws InvalidCastException.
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
        throw new NotSupportedException("Operation prohibited: list is read-only.");
      }
      m_List.Insert(index, UnwrapHelper(value));
    }

    object IList.this[int index] {
      // Each read wraps the stored DocumentRecord anew, so repeated reads of one index give
      // distinct MessagePart objects.
      get { return WrapHelper(m_List[index]); }
      set {
        if (readOnly) {
          throw new NotSupportedException("Operation prohibited: list is read-only.");        
        }
        m_List[index] = UnwrapHelper(value); 
      }
    }

    public void Remove(object value) {
      if (readOnly) {
        throw new NotSupportedException("Operation prohibited: list is read-only.");
      }
      m_List.Remove(UnwrapHelper(value));
    }

    public void CopyTo(Array array, int index) {
      // Enumerates m_List directly and wraps each item; writing stops silently once the array is
      // full.
      IEnumerator enumerator = m_List.GetEnumerator();
      while (enumerator.MoveNext() && index < array.Length) {
        array.SetValue(WrapHelper(enumerator.Current), index++);
      }
    }

    /// <summary>
    /// Returns a MessagePart unchanged, so the list may hold either form; everything stored through
    /// this class is unwrapped first.
    /// </summary>
    private static object Wrap(object o) {
      if (o is MessagePart) {
        return o;
      } else {
        return new MessagePart((DocumentRecord)o);
      }
    }

    private static object Unwrap(object o) {
      if (o is DocumentRecord) {
        return o;
      } else {
        return ((MessagePart)o).Unwrap();
      }
    }

    private object WrapHelper(object o) {
      if (o != null) {
        return Wrap(o);
      } else {
        return null;
      }
    }

    private object UnwrapHelper(object o) {
      if (o != null) {
        return Unwrap(o);
      } else {
        return null;
      }
    }

    //ICollection<MessagePart>
    public int Count {[MethodImpl(MethodImplOptions.Synchronized)] get {return m_List.Count;} }
    /// <summary>
    /// Both report the source list's own state; the Synchronized attribute locks only on this
    /// wrapper, not on SyncRoot.
    /// </summary>
    public bool IsSynchronized {[MethodImpl(MethodImplOptions.Synchronized)] get {return m_List.IsSynchronized;} }
    public object SyncRoot {[MethodImpl(MethodImplOptions.Synchronized)] get {return m_List.SyncRoot;} }

    public void AddRange(MessagePartList coll) {
      // Adds a clone of each part rather than the part itself; a read-only target throws on the
      // first element, before anything is added.
      foreach (MessagePart el in coll) {
        Add((MessagePart)el.Clone());
      }
    }

    public void Clear() {
      if (readOnly)
      {
        throw new NotSupportedException("Operation prohibited: list is read-only.");
      }
      m_List.Clear();
    }

    void ICollection<MessagePart>.Clear() {
      Clear();
    }

    void IList.Clear() {
      Clear();
    }

    //IList<MessagePart>, IList<MessagePart>
    public bool IsFixedSize {[MethodImpl(MethodImplOptions.Synchronized)] get {return m_List.IsFixedSize;} }
    public bool IsReadOnly {[MethodImpl(MethodImplOptions.Synchronized)] get {return readOnly;} }

    bool ICollection<MessagePart>.IsReadOnly {
      get { return IsReadOnly; }
    }

    bool IList.IsReadOnly {
      get { return IsReadOnly; }
    }

    public void RemoveAt(int index) {
      if (readOnly) {
        throw new NotSupportedException("Operation prohibited: list is read-only.");
      }
      m_List.RemoveAt(index);
    }

    void IList<MessagePart>.RemoveAt(int index) {
      RemoveAt(index);
    }

    void IList.RemoveAt(int index) {
      RemoveAt(index);
    }

    //IList<MessagePart>
    public MessagePart this[int index] {
      // The getter locks on this wrapper and wraps on every read; the setter stores the unwrapped
      // DocumentRecord.
      [MethodImpl(MethodImplOptions.Synchronized)] get {return (MessagePart)WrapHelper(m_List[index]);}
      set {
        if (readOnly) {
          throw new NotSupportedException("Operation prohibited: list is read-only.");
        }
        m_List[index] = UnwrapHelper(value);
      }
    }

    //IEnumerable
    IEnumerator IEnumerable.GetEnumerator() {
      return new WrappingEnumerator(m_List.GetEnumerator(), new ObjectTransform(Wrap));
    }

    //ICloneable
    public object Clone() {
      // Each element is cloned through its MessagePart wrapper and then unwrapped, so the new
      // ObjectList holds DocumentRecord values like any other list of this class; the copy keeps
      // the same readOnly flag.
      ObjectList l = new ObjectList();
      for (int i = 0;i < Count;i++) {
        l.Add(UnwrapHelper(this[i].Clone()));
      }
      return new MessagePartList(l, readOnly);
    }

  }

  /// <summary>
  /// A processed MIME part.
  /// </summary>
  public class MessagePartEnumerator:IEnumerator<MessagePart>
  {
    private IEnumerator m_Enumerator;
    private ObjectTransform Wrap;

    internal MessagePartEnumerator(IEnumerator enumerator,ObjectTransform wrap)
    {
      m_Enumerator = enumerator;
      Wrap = wrap;
    }

  protected object WrapHelper(object o) {
      if (o != null) {
        return Wrap(o);
      } else {
        return null;
      }
    }

    /// <summary>
    /// Wraps on every read of Current, locking on this enumerator for the generic form.
    /// </summary>
    public MessagePart Current { [MethodImpl(MethodImplOptions.Synchronized)] get { return (MessagePart)WrapHelper(m_Enumerator.Current) ;} }
    object IEnumerator.Current { get { return WrapHelper(m_Enumerator.Current);} }

    public bool MoveNext()
    {
      return m_Enumerator.MoveNext();
    }

    public void Reset()
    {
      m_Enumerator.Reset();
    }

    public void Dispose() {
      // Only drops the reference; the source enumerator is not disposed.
      m_Enumerator = null;
    }
}
}
