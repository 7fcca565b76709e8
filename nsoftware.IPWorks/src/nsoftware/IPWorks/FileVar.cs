/*
 * Wraps a form-data part describing one file or block of data to post, and offers a typed list and
 * an enumerator over such parts. A FileVar can be built from a file name, from a stream adapted
 * through StreamAdapter, or from a byte array that is copied first. Its properties forward to the
 * FormDataPart and rethrow MailException as IPWorksException. FileVarList stores FormDataPart
 * objects in an untyped IList, unwraps FileVar values on the way in and wraps stored parts in new
 * FileVar objects on every read. A readOnly flag fixed at construction blocks every change.
 */
using System;
using System.ComponentModel;

namespace nsoftware.IPWorks {

using Asn1Codec;
using Support;

// file to post:
public class FileVar : System.ICloneable, System.IDisposable, IDescriptiveProperties {

	/// <summary>
	/// The wrapped part. All properties read and write it, and Dispose sets it to null.
	/// </summary>
	private FormDataPart obj;

  public FileVar() {
    obj = new FormDataPart();
  }
  public FileVar(string name, string file) {
    obj = new FormDataPart(name, file);
  }
  /// <summary>
  /// The stream is passed to the part through StreamAdapter.FromStream; this constructor does not
  /// read from it.
  /// </summary>
  public FileVar(string name, System.IO.Stream inputStream) {
    obj = new FormDataPart(name, StreamAdapter.FromStream(inputStream));
  }
  public FileVar(string name, byte[] inputData) {
    // The array is cloned, so later changes the caller makes to inputData do not reach the part.
    // Null is passed on as null.
    obj = new FormDataPart(name, inputData == null ? null : (byte[])inputData.Clone());
  }
  
  
  
	/// <summary>
	/// Used by FileVarList to wrap a part it already stores. Changes made through this FileVar show
	/// up in the list's item.
	/// </summary>
	internal FileVar(FormDataPart obj) {
		this.obj = obj;
	}
	internal FormDataPart Unwrap() {
		return obj;
	}


  // ContentType holds the Content-Type of the file to post.
    [DefaultValue("")]
    public string ContentType {
      // Both accessors rethrow the part's MailException as IPWorksException, like every property
      // here.
      get {
        try {
          return obj.GetContentType();
        } catch(MailException __e) {
          throw new IPWorksException(__e);
        }
      }
      set {
        try {
          obj.SetContentType(value);
        } catch(MailException __e) {
          throw new IPWorksException(__e);
        }
      }
    }
    
  // File holds the name of the file to post.
    [DefaultValue("")]
    public string File {
      get {
        try {
          // File is stored through GetName2 and SetFileName2, separately from Name, which goes
          // through GetName and SetName.
          return obj.GetName2();
        } catch(MailException __e) {
          throw new IPWorksException(__e);
        }
      }
      set {
        try {
          obj.SetFileName2(value);
        } catch(MailException __e) {
          throw new IPWorksException(__e);
        }
      }
    }
    
  // InputData contains the data to add to the post.
    public byte[] InputDataB {
      // Write-only. The array is cloned as in the constructor, so the caller can reuse its buffer
      // afterwards.
      set {
        try {
          obj.SetBytes (value == null ? null : (byte[])value.Clone());
        } catch(MailException __e) {
          throw new IPWorksException(__e);
        }
      }
    }
  	

    /// <summary>
    /// Write-only. TextCodec.GetBytes converts the string, taking the part's ToDisplayString() as
    /// its second argument, and the bytes replace the part's content through SetBytes.
    /// </summary>
    public string InputData {
      set {
        try {
          obj.SetBytes(TextCodec.GetBytes(value, obj.ToDisplayString()));
        } catch(MailException __e) {
          throw new IPWorksException(__e);
        }
      }
    }
    
    /// <summary>
    /// Hands the caller's buffer, offset and length to SetBytesRange without copying or checking
    /// them here. For example, offset 4 and length 10 refer to bytes 4 through 13.
    /// </summary>
    public void SetInputData(byte[] inputData, int offset, int length) {
      try {
        obj.SetBytesRange(inputData, offset, length);
      } catch(MailException __e) {
        throw new IPWorksException(__e);
      }
    }
    
  // InputStream contains the data to add to the post.
    public System.IO.Stream InputStream {
      // Each read converts the part's stream again with StreamAdapter.ToStream.
      get {
        try {
          return StreamAdapter.ToStream(obj.GetStream());
        } catch(MailException __e) {
          throw new IPWorksException(__e);
        }
      }
      set {
        try {
          // The stream is adapted through StreamAdapter.FromStream before it is given to the part.
          obj.SetStream(StreamAdapter.FromStream(value));
        } catch(MailException __e) {
          throw new IPWorksException(__e);
        }
      }
    }
    
  // Name contains the name attribute of the file to post.
    [DefaultValue("")]
    public string Name {
      get {
        try {
          return obj.GetName();
        } catch(MailException __e) {
          throw new IPWorksException(__e);
        }
      }
      set {
        try {
          obj.SetName(value);
        } catch(MailException __e) {
          throw new IPWorksException(__e);
        }
      }
    }
    


  public void Dispose()
  {
    // Disposes the part only if it implements IDisposable, then clears the reference.
    if (obj != null && obj is System.IDisposable)
      ((System.IDisposable) obj).Dispose();
    obj = null;
  }
  
  public object Clone()
  {
    // The copy wraps the part's own Clone, so it has a separate part object.
    return new FileVar((FormDataPart) obj.Clone());
  }

	/// <summary>
	/// Defers to the part when it supports IDescriptiveProperties; otherwise it returns an empty
	/// array.
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
	public string[] GetDescriptiveProps() {
		if (obj is IDescriptiveProperties)
			return ((IDescriptiveProperties)obj).GetDescriptiveProps();
		return new string[] {};  // base class
	}

	/// <summary>
	/// Defers to the part the same way, and answers false otherwise.
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
	public bool GetShouldSerialize() {
		if (obj is IDescriptiveProperties)
			return ((IDescriptiveProperties)obj).GetShouldSerialize();
		return false;  // base class
	}
}

// FileVar collection
public sealed class FileVarList : System.ICloneable, System.Collections.Generic.IList<FileVar>, System.Collections.IList {
	/// <summary>
	/// Holds unwrapped FormDataPart items. This is the caller's list itself, not a copy.
	/// </summary>
	private System.Collections.IList m_List;
    /// <summary>
    /// Fixed at construction and checked first by every mutating member.
    /// </summary>
    private bool readOnly;

	internal FileVarList(System.Collections.IList list, bool readOnly) {
		m_List = list;
        this.readOnly = readOnly;
	}

	// IList<T>
	public void Add(FileVar value) {
        if (readOnly) {
            throw new System.NotSupportedException("Operation prohibited: list is read-only.");
        }
		m_List.Add(UnwrapHelper(value));
	}
	
	public bool Contains(FileVar value) {
		return m_List.Contains(UnwrapHelper(value));
	}
	
	public int IndexOf(FileVar value) {
		return m_List.IndexOf(UnwrapHelper(value));
	}
	
	public void Insert(int index, FileVar value) {
        if (readOnly) {
            throw new System.NotSupportedException("Operation prohibited: list is read-only.");
        }
		m_List.Insert(index, UnwrapHelper(value));
	}
	
	public bool Remove(FileVar value) {
        if (readOnly) {
            throw new System.NotSupportedException("Operation prohibited: list is read-only.");
        }
        // IList.Remove returns nothing, so membership is checked beforehand to produce the bool
        // result.
        bool inList = m_List.Contains(UnwrapHelper(value));
        m_List.Remove(UnwrapHelper(value));
        return inList;
	}

    public void CopyTo(FileVar[] array, int index) {
        // Copies until either side ends, so no exception is thrown for a short array. With 3
        // items, array length 5 and index 4, only item 0 is copied, into slot 4.
        System.Collections.IEnumerator e = this.GetEnumerator();
        while (e.MoveNext() && (index < array.Length)) {
            array.SetValue(WrapHelper(e.Current), index++);
        }
    }

  public System.Collections.Generic.IEnumerator<FileVar> GetEnumerator() {
    // Each part is wrapped into a FileVar as the enumerator yields it.
    return new FileVarEnumerator(m_List.GetEnumerator(), new ObjectTransform(Wrap));
  }
    
    // IList

    public int Add(object value) {
        if (readOnly) {
            throw new System.NotSupportedException("Operation prohibited: list is read-only.");
        }
		// Returns the index that the underlying list assigns.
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
        // Enumerates the raw list and wraps each part before storing it in the untyped array.
        System.Collections.IEnumerator e = m_List.GetEnumerator();
        while (e.MoveNext() && (index < array.Length)) {
            array.SetValue(WrapHelper(e.Current), index++);
        }
    }

	// Wrap/Unwrap
	static private object Wrap(object o) {
		// A FileVar passes through unchanged. Any other item must be a FormDataPart, or the cast
		// throws InvalidCastException.
		if (o is FileVar)
			return o;
		return new FileVar((FormDataPart)o);
	}
	static private object Unwrap(object o) {
		// The reverse of Wrap: a part passes through, and any other value must be a FileVar.
		if (o is FormDataPart)
			return o;
		return ((FileVar)o).Unwrap();
	}

	private object WrapHelper(object o) {
		// Nulls bypass Wrap and Unwrap, so null slots read and write as null.
		if (o != null)
			return FileVarList.Wrap(o);
		return null;
	}
	private object UnwrapHelper(object o) {
		if (o != null)
			return FileVarList.Unwrap(o);
		return null;
	}
	
	public int Count {
        get {
            return m_List.Count;
        }
    }

    int System.Collections.Generic.ICollection<FileVar>.Count {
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
	/// Adds clones of coll's items through Add, so the two lists do not share parts. A read-only
	/// target throws on the first item.
	/// </summary>
	public void AddRange(FileVarList coll) {
		foreach (FileVar item in coll)
			this.Add((FileVar)item.Clone());
	}

	public void Clear() {
        if (readOnly) {
            throw new System.NotSupportedException("Operation prohibited: list is read-only.");
        }
        m_List.Clear();
    }

    void System.Collections.IList.Clear() {
        this.Clear();
    }

    void System.Collections.Generic.ICollection<FileVar>.Clear() {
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

    bool System.Collections.IList.IsReadOnly {
        get {
            return this.IsReadOnly;
        }
    }

    bool System.Collections.Generic.ICollection<FileVar>.IsReadOnly {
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

    void System.Collections.Generic.IList<FileVar>.RemoveAt(int index) {
        this.RemoveAt(index);
    }

    void System.Collections.IList.RemoveAt(int index) {
        this.RemoveAt(index);
    }

    public FileVar this[int index] {
        get {
            // Creates a new FileVar over the stored part on each read.
            return (FileVar)WrapHelper(m_List[index]);
        }
        set {
            if (readOnly) {
                throw new System.NotSupportedException("Operation prohibited: list is read-only.");
            }
            m_List[index] = UnwrapHelper(value);
        }
    }

	System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() {
    return new WrappingEnumerator(m_List.GetEnumerator(), new ObjectTransform(Wrap));
  }

  // ICloneable

    public object Clone() {
        // Fills a new ObjectList with cloned parts and copies the readOnly flag, so the clone has
        // its own backing list.
        ObjectList newList = new ObjectList();
        for(int i=0; i<(this.Count); i++) {
            newList.Add(UnwrapHelper(this[i].Clone()));
        }
        return new FileVarList(newList, this.readOnly);
    }
}

// FileVar Enumerator

public class FileVarEnumerator : System.Collections.Generic.IEnumerator<FileVar> {
	/// <summary>
	/// The source enumerator over raw parts. MoveNext and Reset are forwarded to it unchanged.
	/// </summary>
	private System.Collections.IEnumerator m_Enumerator;
	private ObjectTransform Wrap;

	internal FileVarEnumerator(System.Collections.IEnumerator enumerator, ObjectTransform wrap) {
		m_Enumerator = enumerator;
		Wrap = wrap;
	}

	protected object WrapHelper(object o) {
		if (o != null)
			return Wrap(o);
		return null;
	}

    public FileVar Current {
        get {
			// Wraps on every access of Current, not once per step.
			return (FileVar)WrapHelper(m_Enumerator.Current);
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
    /// Drops the source enumerator reference; this enumerator is not meant to be used afterwards.
    /// </summary>
    public void Dispose() {
        m_Enumerator = null;
    }
}


}
