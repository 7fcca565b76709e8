/*
 * Presents a comment node to callers as a Comment object, and offers a typed list and an
 * enumerator over a collection of such nodes. Each Comment holds one CommentNode and forwards Text
 * to it, rethrowing MailException as IPWorksException. CommentList keeps raw nodes in an untyped
 * IList: values are unwrapped on the way in (Add, Insert, indexer set, Contains, IndexOf, Remove)
 * and wrapped in a new Comment on the way out (indexer get, enumeration, CopyTo). A readOnly flag
 * fixed at construction makes every mutating member throw NotSupportedException.
 */
using System;
using System.ComponentModel;

namespace nsoftware.IPWorks {

using Asn1Codec;
using Support;

// a comment
public class Comment : System.ICloneable, System.IDisposable, IDescriptiveProperties {

	/// <summary>
	/// The wrapped node. Every member of this class reaches the comment through it, and Dispose
	/// sets it to null.
	/// </summary>
	private CommentNode obj;

  public Comment() {
    obj = new CommentNode();
  }
  public Comment(string text) {
    obj = new CommentNode(text);
  }
  
	/// <summary>
	/// Used by CommentList to wrap a node it already stores. The new Comment shares that node, so
	/// setting Text through it changes the item in the list.
	/// </summary>
	internal Comment(CommentNode obj) {
		this.obj = obj;
	}
	/// <summary>
	/// Gives CommentList the node to store, which is why the list holds nodes rather than Comment
	/// objects.
	/// </summary>
	internal CommentNode Unwrap() {
		return obj;
	}


  // Text holds the text of the comment.
    [DefaultValue("")]
    public string Text {
      get {
        // The node reports failures as MailException. The getter and setter both rethrow it
        // wrapped in IPWorksException, so callers see only that type.
        try {
          return obj.GetText();
        } catch(MailException __e) {
          throw new IPWorksException(__e);
        }
      }
      set {
        try {
          obj.SetText(value);
        } catch(MailException __e) {
          throw new IPWorksException(__e);
        }
      }
    }
    


  public void Dispose()
  {
    // The node is disposed only if it implements IDisposable. The reference is cleared either way.
    if (obj != null && obj is System.IDisposable)
      ((System.IDisposable) obj).Dispose();
    obj = null;
  }
  
  public object Clone()
  {
    // Wraps whatever the node's own Clone returns, so the copy gets a separate node object rather
    // than this one.
    return new Comment((CommentNode) obj.Clone());
  }

	/// <summary>
	/// Delegates to the node when it supports IDescriptiveProperties. Otherwise it returns an empty
	/// array.
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
	public string[] GetDescriptiveProps() {
		if (obj is IDescriptiveProperties)
			return ((IDescriptiveProperties)obj).GetDescriptiveProps();
		return new string[] {};  // base class
	}

	/// <summary>
	/// Delegates to the node in the same way, and otherwise answers false.
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
	public bool GetShouldSerialize() {
		if (obj is IDescriptiveProperties)
			return ((IDescriptiveProperties)obj).GetShouldSerialize();
		return false;  // base class
	}
}

// Comment collection
public sealed class CommentList : System.ICloneable, System.Collections.Generic.IList<Comment>, System.Collections.IList {
	/// <summary>
	/// Holds unwrapped CommentNode items. This is the list handed to the constructor, not a copy,
	/// so changes made here and by its creator are seen by both.
	/// </summary>
	private System.Collections.IList m_List;
    /// <summary>
    /// Set once in the constructor. Each mutating member checks it before touching m_List.
    /// </summary>
    private bool readOnly;

	internal CommentList(System.Collections.IList list, bool readOnly) {
		m_List = list;
        this.readOnly = readOnly;
	}

	// IList<T>
	public void Add(Comment value) {
        // The Comment is unwrapped, so the list stores the same node the caller's Comment holds.
        if (readOnly) {
            throw new System.NotSupportedException("Operation prohibited: list is read-only.");
        }
		m_List.Add(UnwrapHelper(value));
	}
	
	public bool Contains(Comment value) {
		return m_List.Contains(UnwrapHelper(value));
	}
	
	public int IndexOf(Comment value) {
		return m_List.IndexOf(UnwrapHelper(value));
	}
	
	public void Insert(int index, Comment value) {
        if (readOnly) {
            throw new System.NotSupportedException("Operation prohibited: list is read-only.");
        }
		m_List.Insert(index, UnwrapHelper(value));
	}
	
	public bool Remove(Comment value) {
        if (readOnly) {
            throw new System.NotSupportedException("Operation prohibited: list is read-only.");
        }
        // IList.Remove returns nothing, so Contains is asked first to learn whether a matching
        // node was present before removal.
        bool inList = m_List.Contains(UnwrapHelper(value));
        m_List.Remove(UnwrapHelper(value));
        return inList;
	}

    public void CopyTo(Comment[] array, int index) {
        // Copying stops when either the list or the array runs out, so a short array is filled
        // only partly. For example, with 5 items, array length 4 and index 2, items 0 and 1 land
        // in slots 2 and 3.
        System.Collections.IEnumerator e = this.GetEnumerator();
        while (e.MoveNext() && (index < array.Length)) {
            array.SetValue(WrapHelper(e.Current), index++);
        }
    }

  public System.Collections.Generic.IEnumerator<Comment> GetEnumerator() {
    // The Wrap delegate lets the enumerator turn each stored node into a Comment as it is read.
    return new CommentEnumerator(m_List.GetEnumerator(), new ObjectTransform(Wrap));
  }
    
    // IList

    public int Add(object value) {
        if (readOnly) {
            throw new System.NotSupportedException("Operation prohibited: list is read-only.");
        }
		// Returns the position that the underlying list reports for the new item.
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
	
	object System.Collections.IList.this[int index] {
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

    public void CopyTo(System.Array array, int index) {
        // Walks the raw list directly and wraps each item before storing it. As in the typed
        // overload, it stops at the end of the array.
        System.Collections.IEnumerator e = m_List.GetEnumerator();
        while (e.MoveNext() && (index < array.Length)) {
            array.SetValue(WrapHelper(e.Current), index++);
        }
    }

	// Wrap/Unwrap
	static private object Wrap(object o) {
		// An item that is already a Comment passes through unchanged. Anything else must be a
		// CommentNode, or the cast throws InvalidCastException.
		if (o is Comment)
			return o;
		return new Comment((CommentNode)o);
	}
	static private object Unwrap(object o) {
		// This mirrors Wrap: a node passes through, and any other value must be a Comment.
		if (o is CommentNode)
			return o;
		return ((Comment)o).Unwrap();
	}

	private object WrapHelper(object o) {
		// A null item stays null instead of reaching the casts in Wrap.
		if (o != null)
			return CommentList.Wrap(o);
		return null;
	}
	private object UnwrapHelper(object o) {
		if (o != null)
			return CommentList.Unwrap(o);
		return null;
	}
	
	public int Count {
        get {
            return m_List.Count;
        }
    }

    int System.Collections.Generic.ICollection<Comment>.Count {
        get {
            return this.Count;
        }
    }

    int System.Collections.ICollection.Count {
        get {
            return this.Count;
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
	/// Each item is cloned before it is added, so this list does not share nodes with coll. It adds
	/// through Add, so a read-only target throws on the first item.
	/// </summary>
	public void AddRange(CommentList coll) {
		foreach (Comment item in coll)
			this.Add((Comment)item.Clone());
	}

	public void Clear() {
        if (readOnly) {
            throw new System.NotSupportedException("Operation prohibited: list is read-only.");
        }
        m_List.Clear();
    }

    void System.Collections.Generic.ICollection<Comment>.Clear() {
        this.Clear();
    }

    void System.Collections.IList.Clear() {
        this.Clear();
    }

    public bool IsFixedSize {
        get {
            return m_List.IsFixedSize;
        }
    }

    public bool IsReadOnly {
        get {
            return this.readOnly;
        }
    }

    bool System.Collections.Generic.ICollection<Comment>.IsReadOnly {
        get {
            return this.IsReadOnly;
        }
    }

    bool System.Collections.IList.IsReadOnly {
        get {
            return this.IsReadOnly;
        }
    }

    public void RemoveAt(int index) {
        if (readOnly) {
            throw new System.NotSupportedException("Operation prohibited: list is read-only.");
        }
        m_List.RemoveAt(index);
	}

    void System.Collections.Generic.IList<Comment>.RemoveAt(int index) {
        this.RemoveAt(index);
    }

    void System.Collections.IList.RemoveAt(int index) {
        this.RemoveAt(index);
    }

    public Comment this[int index] {
        get {
            // Builds a Comment over the stored node on each read, so two reads of one slot give
            // two wrappers over the same node.
            return (Comment)WrapHelper(m_List[index]);
        }
        set {
            if (readOnly) {
                throw new System.NotSupportedException("Operation prohibited: list is read-only.");
            }
            m_List[index] = UnwrapHelper(value);
        }
    }

	System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() {
    // Non-generic enumeration uses WrappingEnumerator with the same Wrap delegate.
    return new WrappingEnumerator(m_List.GetEnumerator(), new ObjectTransform(Wrap));
  }

  // ICloneable

    public object Clone() {
        // Builds a new ObjectList of cloned nodes and keeps the readOnly flag. The clone does not
        // share m_List with this list.
        ObjectList newList = new ObjectList();
        for(int i=0; i<(this.Count); i++) {
            newList.Add(UnwrapHelper(this[i].Clone()));
        }
        return new CommentList(newList, this.readOnly);
    }
}

// Comment Enumerator

public class CommentEnumerator : System.Collections.Generic.IEnumerator<Comment> {
	/// <summary>
	/// The enumerator over the raw stored items. It supplies all the movement; this class only
	/// wraps values.
	/// </summary>
	private System.Collections.IEnumerator m_Enumerator;
	private ObjectTransform Wrap;

	internal CommentEnumerator(System.Collections.IEnumerator enumerator, ObjectTransform wrap) {
		m_Enumerator = enumerator;
		Wrap = wrap;
	}

	protected object WrapHelper(object o) {
		if (o != null)
			return Wrap(o);
		return null;
	}

    public Comment Current {
        get {
			// The raw item is wrapped on each access, so reading Current twice yields two Comment
			// objects over one node.
			return (Comment)WrapHelper(m_Enumerator.Current);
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
    /// Only clears the reference to the source enumerator. The object is not meant to be used after
    /// this.
    /// </summary>
    public void Dispose() {
        m_Enumerator = null;
    }
}


}
