/*
 * Presents a shared untyped IList of AtomLink items as a typed list of ODataEntryLink, with a
 * typed enumerator to match. Incoming values are reduced to their AtomLink by UnwrapHelper.
 * Outgoing values are given a fresh ODataEntryLink around the stored AtomLink by WrapHelper, and
 * null is left as null both ways. Every mutating member checks readOnly before touching the
 * backing list and throws NotSupportedException when it is set, while reads, Contains and IndexOf
 * are never blocked.
 */
namespace nsoftware.IPWorks {
using System;
using System.Collections;
using System.Collections.Generic;
using nsoftware.IPWorks;

using Asn1Codec;
using Support;

public sealed class ODataEntryLinkList : System.ICloneable, IList<ODataEntryLink>, ICollection<ODataEntryLink>, IEnumerable<ODataEntryLink>, IEnumerable, IList, ICollection{
  private IList m_List; 
  /// <summary>
  /// Given by the constructor and copied by Clone; when true, both indexer setters and every Add,
  /// Insert, Remove, RemoveAt and Clear call throw NotSupportedException.
  /// </summary>
  private bool readOnly; 
  
/// <summary>
/// The list is stored by reference, not copied, so edits made here or by the supplier are seen by
/// both.
/// </summary>
internal ODataEntryLinkList(IList list, bool readOnly) {
    m_List = list;
    this.readOnly = readOnly;
  }
  

    #region Implementation of IList<ODataEntryLink>
    public ODataEntryLink this[int index] {
      // Each read wraps the stored AtomLink itself, not a copy. The wrapper's properties are
      // read-only, but disposing it disposes that stored AtomLink when the AtomLink is
      // IDisposable.
      get { return (ODataEntryLink)WrapHelper(m_List[index]); }
      set {
        if (readOnly) {
          throw new NotSupportedException("Operation prohibited: list is read-only.");
        }

        m_List[index] = UnwrapHelper(value);
      }
    }
      public int Count { get { return m_List.Count; } }
      public bool IsSynchronized { get { return m_List.IsSynchronized; } }
      public object SyncRoot { get { return m_List.SyncRoot; } }


     public void Add(ODataEntryLink value) {
        if (readOnly) {
          throw new NotSupportedException("Operation prohibited: list is read-only.");
        }

        m_List.Add(UnwrapHelper(value));
      }
      public bool Contains(ODataEntryLink value) {
        // A wrapper read earlier from this list unwraps to the same AtomLink instance that is
        // stored, and that instance is what the backing list searches for.
        return m_List.Contains(UnwrapHelper(value));
      }

      public int IndexOf(ODataEntryLink value) {
        return m_List.IndexOf(UnwrapHelper(value));
      }

      public void Insert(int index, ODataEntryLink value) {
        if (readOnly) {
          throw new NotSupportedException("Operation prohibited: list is read-only.");
        }

        m_List.Insert(index, UnwrapHelper(value));
      }

      public bool Remove(ODataEntryLink value) {
        if (readOnly) {
          throw new NotSupportedException("Operation prohibited: list is read-only.");
        }

        // The bool result comes from this Contains call, made before the removal, since
        // IList.Remove returns nothing.
        bool retval = m_List.Contains(UnwrapHelper(value));
        m_List.Remove(UnwrapHelper(value));
        return retval;
      }
     /// <summary>
     /// Stops quietly when the array runs out: four items, a two-slot array and index 0 copy only
     /// the first two items.
     /// </summary>
     public void CopyTo(ODataEntryLink[] array, int index) {
        IEnumerator e = this.GetEnumerator();
        while (e.MoveNext() && index < array.Length) {
          array.SetValue(WrapHelper(e.Current), index++);
        }
      }

      public IEnumerator<ODataEntryLink> GetEnumerator() {

        // Hands the static Wrap to the enumerator, so items are converted one at a time as Current
        // is read.
        return new ODataEntryLinkEnumerator(m_List.GetEnumerator(), new ObjectTransform(Wrap));
      }
    #endregion

    #region Implementation of IList
    public int Add(object value) {
      if (readOnly) {
        throw new NotSupportedException("Operation prohibited: list is read-only.");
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
        throw new NotSupportedException("Operation prohibited: list is read-only.");
      }

      m_List.Insert(index, UnwrapHelper(value));
    }
    object IList.this[int index] {
      get { return WrapHelper(m_List[index]); }
      set {
        if (readOnly) {
          throw new NotSupportedException("Operation prohibited: list is read-only.");
        }

        // Only ODataEntryLink or AtomLink values are accepted; anything else fails the cast in
        // Unwrap with InvalidCastException.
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
      IEnumerator e = m_List.GetEnumerator();
      while (e.MoveNext() && index < array.Length) {
        array.SetValue(WrapHelper(e.Current), index++);
      }
    }

    #endregion

    #region Wrapping/Unwrapping Logic


     // Store each object in the List in wrapped form

      private static object Wrap(object o) {
        if (o is ODataEntryLink)
          return o;

        // Any non-null item that is not already an ODataEntryLink must be an AtomLink, or this
        // cast throws InvalidCastException.
        return new ODataEntryLink((AtomLink)o);
      }

      // Extract the wrapped object from each element

      private static object Unwrap(object o) {
        if (o is AtomLink)
          return o;

        return ((ODataEntryLink)o).Unwrap();
      }

      /// <summary>
      /// Keeps null out of Wrap, so a null slot reads back as null instead of as an ODataEntryLink
      /// around a null AtomLink.
      /// </summary>
      private object WrapHelper(object o) {
        if (o != null) {
          return Wrap(o);
        }

        return null;
      }

      /// <summary>
      /// Keeps null out of Unwrap, which would call Unwrap on a null ODataEntryLink, so null can be
      /// added and looked up.
      /// </summary>
      private object UnwrapHelper(object o) {
        if (o != null) {
          return Unwrap(o);
        }

        return null;
      }
    #endregion

      #region Added members to make "compatible" with List<T>

      /// <summary>
      /// Adds a clone of each source item through Add, not the item itself. An empty source changes
      /// nothing, and a read-only target throws as soon as the first item is added.
      /// </summary>
      public void AddRange(ODataEntryLinkList coll) {
        foreach (ODataEntryLink o in coll) { Add((ODataEntryLink)o.Clone()); }
      }

      public void Clear() {
        if (readOnly) {
          throw new NotSupportedException("Operation prohibited: list is read-only.");
        }

        m_List.Clear();
      }

      public bool IsFixedSize { get { return m_List.IsFixedSize; } }
      public bool IsReadOnly { get { return readOnly; } }
      public void RemoveAt(int index) {
        if (readOnly) {
          throw new NotSupportedException("Operation prohibited: list is read-only.");
        }

        m_List.RemoveAt(index);
      }

      #endregion

      #region Custom Accessors 
      ODataEntryLink IList<ODataEntryLink>.this[int index] {
        get { return
      (ODataEntryLink)WrapHelper(m_List[index]);
      }
        set {
          if (readOnly) {
            throw new NotSupportedException("Operation prohibited: list is read-only.");
          }

        m_List[index] = UnwrapHelper(value);
        }
      }

      IEnumerator System.Collections.IEnumerable.GetEnumerator() { return new WrappingEnumerator(m_List.GetEnumerator(), new ObjectTransform(Wrap)); }

      #endregion

      #region Required Implementation of System.ICloneable

      /// <summary>
      /// Each item is read as an ODataEntryLink, cloned together with its AtomLink, unwrapped, and
      /// appended to a new ObjectList in order. The clone keeps this list's readOnly value.
      /// </summary>
      public object Clone() {
        ObjectList retlist = new ObjectList();

        for (int i = 0; i < this.Count; i++) {
          retlist.Add(UnwrapHelper(this[i].Clone()));
        }

        return new ODataEntryLinkList(retlist, readOnly);
      }
      #endregion
} // ODataEntryLinkList

/// <summary>Strongly typed <see cref="ODataEntryLink">ODataEntryLink</see> enumerator.</summary>

public class ODataEntryLinkEnumerator : IEnumerator<ODataEntryLink> {
    private IEnumerator m_Enumerator;
    private ObjectTransform Wrap;

    internal ODataEntryLinkEnumerator(IEnumerator enumerator, ObjectTransform wrap) {
      m_Enumerator = enumerator;
      Wrap = wrap;
    }

  #region Implementation of IEnumerator
  protected object WrapHelper(object o) {
    if (o != null) {
      return Wrap(o);
    }

    return null;
  }


  /// <summary>
  /// Every read of Current wraps again, so reading it twice for one AtomLink item gives two
  /// distinct ODataEntryLink objects over the same link.
  /// </summary>
  public ODataEntryLink Current { get { return (ODataEntryLink)this.WrapHelper(m_Enumerator.Current); } }
  object System.Collections.IEnumerator.Current { get { return WrapHelper(m_Enumerator.Current); } }

  public bool MoveNext() {
    return m_Enumerator.MoveNext();
  }

  public void Reset() {
    m_Enumerator.Reset();
  }

  #region Implementation of IDisposable
  /// <summary>
  /// Drops the inner enumerator without disposing it; any MoveNext, Reset or Current call
  /// afterwards throws NullReferenceException.
  /// </summary>
  public void Dispose() {
    this.m_Enumerator = null;
  }
  #endregion
  #endregion
} // ODataEntryLinkEnumerator
} // namespace
