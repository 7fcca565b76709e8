/*
 * Presents a shared untyped IList of FileSnapshot items as a typed list of GroupInfo, with a
 * matching typed enumerator. Values going in pass through UnwrapHelper, which reduces a GroupInfo
 * to its Unwrap result. Values coming out pass through WrapHelper, which builds a GroupInfo around
 * each stored FileSnapshot, and null passes through both unchanged. Every mutating member checks
 * the readOnly flag first and throws NotSupportedException, while reads and lookups are never
 * blocked.
 */
namespace nsoftware.IPWorks {
using System;
using System.Collections;
using System.Collections.Generic;
using nsoftware.IPWorks;

using Asn1Codec;
using Support;

public sealed class GroupInfoList : System.ICloneable, IList<GroupInfo>, ICollection<GroupInfo>, IEnumerable<GroupInfo>, IEnumerable, IList, ICollection{
  private IList m_List; 
  /// <summary>
  /// Set once by the constructor and copied by Clone; when true, both indexer setters and every
  /// Add, Insert, Remove, RemoveAt and Clear call throw.
  /// </summary>
  private bool readOnly; 
  
/// <summary>
/// The given list is kept by reference, not copied, so changes made through either side show up on
/// the other.
/// </summary>
internal GroupInfoList(IList list, bool readOnly) {
    m_List = list;
    this.readOnly = readOnly;
  }
  

    #region Implementation of IList<GroupInfo>
    /// <summary>
    /// When the slot holds a FileSnapshot, each get builds a new GroupInfo, so two reads of one
    /// index return different wrapper objects.
    /// </summary>
    public GroupInfo this[int index] {
      get { return (GroupInfo)WrapHelper(m_List[index]); }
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


     public void Add(GroupInfo value) {
        if (readOnly) {
          throw new NotSupportedException("Operation prohibited: list is read-only.");
        }

        m_List.Add(UnwrapHelper(value));
      }
      /// <summary>
      /// The lookup runs on the unwrapped value, not on the GroupInfo wrapper itself.
      /// </summary>
      public bool Contains(GroupInfo value) {
        return m_List.Contains(UnwrapHelper(value));
      }

      public int IndexOf(GroupInfo value) {
        return m_List.IndexOf(UnwrapHelper(value));
      }

      public void Insert(int index, GroupInfo value) {
        if (readOnly) {
          throw new NotSupportedException("Operation prohibited: list is read-only.");
        }

        m_List.Insert(index, UnwrapHelper(value));
      }

      public bool Remove(GroupInfo value) {
        if (readOnly) {
          throw new NotSupportedException("Operation prohibited: list is read-only.");
        }

        // Contains runs before the removal because IList.Remove returns nothing; its result
        // reports whether a match was present.
        bool retval = m_List.Contains(UnwrapHelper(value));
        m_List.Remove(UnwrapHelper(value));
        return retval;
      }
     /// <summary>
     /// Stops when the array is full instead of throwing: five items, a three-slot array and index
     /// 1 copy only the first two items, into slots 1 and 2.
     /// </summary>
     public void CopyTo(GroupInfo[] array, int index) {
        IEnumerator e = this.GetEnumerator();
        while (e.MoveNext() && index < array.Length) {
          array.SetValue(WrapHelper(e.Current), index++);
        }
      }

      public IEnumerator<GroupInfo> GetEnumerator() {

        return new GroupInfoEnumerator(m_List.GetEnumerator(), new ObjectTransform(Wrap));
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
    /// A value that is neither GroupInfo nor FileSnapshot fails the cast in Unwrap with
    /// InvalidCastException.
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
        if (o is GroupInfo)
          return o;

        // Any other non-null item is cast to FileSnapshot, so an item of some third type throws
        // InvalidCastException here.
        return new GroupInfo((FileSnapshot)o);
      }

      // Extract the wrapped object from each element

      private static object Unwrap(object o) {
        if (o is FileSnapshot)
          return o;

        return ((GroupInfo)o).Unwrap();
      }

      /// <summary>
      /// Without this check Wrap would turn a null slot into a GroupInfo around a null
      /// FileSnapshot; with it, null reads back as null.
      /// </summary>
      private object WrapHelper(object o) {
        if (o != null) {
          return Wrap(o);
        }

        return null;
      }

      /// <summary>
      /// Unwrap would call a method on a null GroupInfo, so null is instead stored and looked up as
      /// null.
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
      /// Adds a Clone of each source item rather than the item itself, through Add, so a read-only
      /// target throws at the first item while an empty source changes nothing.
      /// </summary>
      public void AddRange(GroupInfoList coll) {
        foreach (GroupInfo o in coll) { Add((GroupInfo)o.Clone()); }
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
      GroupInfo IList<GroupInfo>.this[int index] {
        get { return
      (GroupInfo)WrapHelper(m_List[index]);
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
      /// Reads each item as a GroupInfo, clones it and stores the unwrapped clone in a new
      /// ObjectList in the same order; the copy inherits this list's read-only setting.
      /// </summary>
      public object Clone() {
        ObjectList retlist = new ObjectList();

        for (int i = 0; i < this.Count; i++) {
          retlist.Add(UnwrapHelper(this[i].Clone()));
        }

        return new GroupInfoList(retlist, readOnly);
      }
      #endregion
} // GroupInfoList

/// <summary>Strongly typed <see cref="GroupInfo">GroupInfo</see> enumerator.</summary>

public class GroupInfoEnumerator : IEnumerator<GroupInfo> {
    private IEnumerator m_Enumerator;
    private ObjectTransform Wrap;

    internal GroupInfoEnumerator(IEnumerator enumerator, ObjectTransform wrap) {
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
  /// Conversion happens on every read of Current, so reading it twice for one FileSnapshot item
  /// yields two separate wrappers.
  /// </summary>
  public GroupInfo Current { get { return (GroupInfo)this.WrapHelper(m_Enumerator.Current); } }
  object System.Collections.IEnumerator.Current { get { return WrapHelper(m_Enumerator.Current); } }

  public bool MoveNext() {
    return m_Enumerator.MoveNext();
  }

  public void Reset() {
    m_Enumerator.Reset();
  }

  #region Implementation of IDisposable
  /// <summary>
  /// Only clears the reference; the inner enumerator is not disposed, and later MoveNext, Reset or
  /// Current calls hit a null reference.
  /// </summary>
  public void Dispose() {
    this.m_Enumerator = null;
  }
  #endregion
  #endregion
} // GroupInfoEnumerator
} // namespace
