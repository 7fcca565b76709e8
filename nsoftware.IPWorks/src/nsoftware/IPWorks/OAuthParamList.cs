/*
 * Presents a shared untyped IList of HeaderEntry items as a typed list of OAuthParam, with a typed
 * enumerator to match. Writes go through UnwrapHelper, which takes the HeaderEntry out of an
 * OAuthParam. Reads go through WrapHelper, which puts a new OAuthParam around the stored
 * HeaderEntry without copying it, and null passes through both. Each mutating member checks
 * readOnly first and throws NotSupportedException; lookups never do.
 */
namespace nsoftware.IPWorks {
using System;
using System.Collections;
using System.Collections.Generic;
using nsoftware.IPWorks;

using Asn1Codec;
using Support;

public sealed class OAuthParamList : System.ICloneable, IList<OAuthParam>, ICollection<OAuthParam>, IEnumerable<OAuthParam>, IEnumerable, IList, ICollection{
  private IList m_List; 
  /// <summary>
  /// Fixed by the constructor and passed on by Clone; when true, the two indexer setters and all
  /// Add, Insert, Remove, RemoveAt and Clear calls throw.
  /// </summary>
  private bool readOnly; 
  
/// <summary>
/// Keeps the given list by reference, so the supplier and this wrapper see the same items.
/// </summary>
internal OAuthParamList(IList list, bool readOnly) {
    m_List = list;
    this.readOnly = readOnly;
  }
  

    #region Implementation of IList<OAuthParam>
    public OAuthParam this[int index] {
      // The new OAuthParam holds the stored HeaderEntry itself, so setting its Name or Value edits
      // the list's entry. Disposing it disposes that entry when the entry is IDisposable.
      get { return (OAuthParam)WrapHelper(m_List[index]); }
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


     public void Add(OAuthParam value) {
        if (readOnly) {
          throw new NotSupportedException("Operation prohibited: list is read-only.");
        }

        m_List.Add(UnwrapHelper(value));
      }
      /// <summary>
      /// A wrapper read from this list unwraps to the very HeaderEntry stored, so the search uses
      /// that instance rather than the new wrapper.
      /// </summary>
      public bool Contains(OAuthParam value) {
        return m_List.Contains(UnwrapHelper(value));
      }

      public int IndexOf(OAuthParam value) {
        return m_List.IndexOf(UnwrapHelper(value));
      }

      public void Insert(int index, OAuthParam value) {
        if (readOnly) {
          throw new NotSupportedException("Operation prohibited: list is read-only.");
        }

        m_List.Insert(index, UnwrapHelper(value));
      }

      public bool Remove(OAuthParam value) {
        if (readOnly) {
          throw new NotSupportedException("Operation prohibited: list is read-only.");
        }

        // IList.Remove returns void, so presence is tested first to produce the bool result.
        bool retval = m_List.Contains(UnwrapHelper(value));
        m_List.Remove(UnwrapHelper(value));
        return retval;
      }
     /// <summary>
     /// Copying ends at the array's end without an error: seven items, a four-slot array and index
     /// 2 fill slots 2 and 3 only.
     /// </summary>
     public void CopyTo(OAuthParam[] array, int index) {
        IEnumerator e = this.GetEnumerator();
        while (e.MoveNext() && index < array.Length) {
          array.SetValue(WrapHelper(e.Current), index++);
        }
      }

      public IEnumerator<OAuthParam> GetEnumerator() {

        return new OAuthParamEnumerator(m_List.GetEnumerator(), new ObjectTransform(Wrap));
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
    /// <summary>
    /// Setting a value of any type other than OAuthParam or HeaderEntry throws InvalidCastException
    /// inside Unwrap.
    /// </summary>
    object IList.this[int index] {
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
      IEnumerator e = m_List.GetEnumerator();
      while (e.MoveNext() && index < array.Length) {
        array.SetValue(WrapHelper(e.Current), index++);
      }
    }

    #endregion

    #region Wrapping/Unwrapping Logic


     // Store each object in the List in wrapped form

      private static object Wrap(object o) {
        if (o is OAuthParam)
          return o;

        // Non-null items that are not already OAuthParam must be HeaderEntry, or this cast throws
        // InvalidCastException.
        return new OAuthParam((HeaderEntry)o);
      }

      // Extract the wrapped object from each element

      private static object Unwrap(object o) {
        if (o is HeaderEntry)
          return o;

        return ((OAuthParam)o).Unwrap();
      }

      /// <summary>
      /// Guards Wrap so a null slot reads back as null rather than as an OAuthParam around a null
      /// HeaderEntry.
      /// </summary>
      private object WrapHelper(object o) {
        if (o != null) {
          return Wrap(o);
        }

        return null;
      }

      /// <summary>
      /// Guards Unwrap, which would call Unwrap on a null OAuthParam, so null can be stored and
      /// searched for.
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
      /// Each source item is cloned and then added through Add, so this list receives clones rather
      /// than the source's own entries. A read-only target throws at the first item, and an empty
      /// source adds nothing.
      /// </summary>
      public void AddRange(OAuthParamList coll) {
        foreach (OAuthParam o in coll) { Add((OAuthParam)o.Clone()); }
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
      OAuthParam IList<OAuthParam>.this[int index] {
        get { return
      (OAuthParam)WrapHelper(m_List[index]);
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
      /// Each item is cloned as an OAuthParam, which clones its HeaderEntry, and the unwrapped
      /// clone goes into a new ObjectList in the same order; the result keeps this list's readOnly
      /// value.
      /// </summary>
      public object Clone() {
        ObjectList retlist = new ObjectList();

        for (int i = 0; i < this.Count; i++) {
          retlist.Add(UnwrapHelper(this[i].Clone()));
        }

        return new OAuthParamList(retlist, readOnly);
      }
      #endregion
} // OAuthParamList

/// <summary>Strongly typed <see cref="OAuthParam">OAuthParam</see> enumerator.</summary>

public class OAuthParamEnumerator : IEnumerator<OAuthParam> {
    private IEnumerator m_Enumerator;
    private ObjectTransform Wrap;

    internal OAuthParamEnumerator(IEnumerator enumerator, ObjectTransform wrap) {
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
  /// Wraps on every read, so each access to Current for a HeaderEntry item yields a distinct
  /// OAuthParam over the same entry.
  /// </summary>
  public OAuthParam Current { get { return (OAuthParam)this.WrapHelper(m_Enumerator.Current); } }
  object System.Collections.IEnumerator.Current { get { return WrapHelper(m_Enumerator.Current); } }

  public bool MoveNext() {
    return m_Enumerator.MoveNext();
  }

  public void Reset() {
    m_Enumerator.Reset();
  }

  #region Implementation of IDisposable
  /// <summary>
  /// Nulls the reference without disposing the inner enumerator; further MoveNext, Reset or Current
  /// calls then throw NullReferenceException.
  /// </summary>
  public void Dispose() {
    this.m_Enumerator = null;
  }
  #endregion
  #endregion
} // OAuthParamEnumerator
} // namespace
