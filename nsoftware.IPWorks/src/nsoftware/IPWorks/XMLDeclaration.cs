/*
 * Presents an XML declaration's settings (version, encoding and standalone flag) as an
 * XMLDeclaration object over a WriterSettings instance, plus a typed list and an enumerator over
 * such objects. The properties forward to WriterSettings and turn MailException into
 * IPWorksException. XMLDeclarationList keeps WriterSettings objects in an untyped IList,
 * unwrapping on writes and lookups and building a new XMLDeclaration on each read. A readOnly flag
 * given at construction makes each mutating member throw NotSupportedException.
 */
using System;
using System.ComponentModel;

namespace nsoftware.IPWorks {

using Asn1Codec;
using Support;

// an xml declaration
public class XMLDeclaration : System.ICloneable, System.IDisposable, IDescriptiveProperties {

	/// <summary>
	/// The wrapped settings. Every property reads or writes them, and Dispose clears this
	/// reference.
	/// </summary>
	private WriterSettings obj;

  public XMLDeclaration() {
    // The starting values are whatever the parameterless WriterSettings constructor gives. The
    // DefaultValue attributes below are designer metadata and set nothing.
    obj = new WriterSettings();
  }
  public XMLDeclaration(string version, string encoding, bool standalone) {
    // The three values are passed straight to WriterSettings, with no checks here.
    obj = new WriterSettings(version, encoding, standalone);
  }
  
	/// <summary>
	/// Used by XMLDeclarationList to wrap stored settings. The wrapper shares them, so property
	/// changes reach the list item.
	/// </summary>
	internal XMLDeclaration(WriterSettings obj) {
		this.obj = obj;
	}
	internal WriterSettings Unwrap() {
		return obj;
	}


  // Encoding is the encoding for any tags that come after an xml declaration.
    [DefaultValue("utf-8")]
    public string Encoding {
      get {
        try {
          // As with every property here, a MailException from the settings is rethrown as
          // IPWorksException.
          return obj.GetEncoding();
        } catch(MailException __e) {
          throw new IPWorksException(__e);
        }
      }
      set {
        try {
          obj.SetEncoding(value);
        } catch(MailException __e) {
          throw new IPWorksException(__e);
        }
      }
    }
    
  // Standalone indicates whether any tags that come after an xml declaration are independant of the XML document.
    [DefaultValue(true)]
    public bool Standalone {
      get {
        try {
          // The flag is read through IsStandalone and written through SetStandalone.
          return obj.IsStandalone();
        } catch(MailException __e) {
          throw new IPWorksException(__e);
        }
      }
      set {
        try {
          obj.SetStandalone(value);
        } catch(MailException __e) {
          throw new IPWorksException(__e);
        }
      }
    }
    
  // Version is an xml declaration's version of XML.
    [DefaultValue("1.0")]
    public string Version {
      get {
        try {
          // The version string is passed through as is, with no checks in this class.
          return obj.GetVersion();
        } catch(MailException __e) {
          throw new IPWorksException(__e);
        }
      }
      set {
        try {
          obj.SetVersion(value);
        } catch(MailException __e) {
          throw new IPWorksException(__e);
        }
      }
    }
    


  public void Dispose()
  {
    // Disposes the settings only when they implement IDisposable, and always clears the reference.
    if (obj != null && obj is System.IDisposable)
      ((System.IDisposable) obj).Dispose();
    obj = null;
  }
  
  public object Clone()
  {
    // Wraps the result of the settings' own Clone, so the copy has a separate settings object.
    return new XMLDeclaration((WriterSettings) obj.Clone());
  }

	/// <summary>
	/// Forwards to the settings when they implement IDescriptiveProperties; otherwise it returns an
	/// empty array.
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
	public string[] GetDescriptiveProps() {
		if (obj is IDescriptiveProperties)
			return ((IDescriptiveProperties)obj).GetDescriptiveProps();
		return new string[] {};  // base class
	}

	/// <summary>
	/// Forwards to the settings in the same way, and otherwise returns false.
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
	public bool GetShouldSerialize() {
		if (obj is IDescriptiveProperties)
			return ((IDescriptiveProperties)obj).GetShouldSerialize();
		return false;  // base class
	}
}

// XMLDeclaration collection
public sealed class XMLDeclarationList : System.ICloneable, System.Collections.Generic.IList<XMLDeclaration>, System.Collections.IList {
	/// <summary>
	/// Holds unwrapped WriterSettings items. It is the list passed to the constructor, not a copy.
	/// </summary>
	private System.Collections.IList m_List;
    /// <summary>
    /// Given at construction and never changed. Each mutating member checks it first.
    /// </summary>
    private bool readOnly;

	internal XMLDeclarationList(System.Collections.IList list, bool readOnly) {
		m_List = list;
        this.readOnly = readOnly;
	}

	// IList<T>
	public void Add(XMLDeclaration value) {
        if (readOnly) {
            throw new System.NotSupportedException("Operation prohibited: list is read-only.");
        }
		// Stores the settings object the caller's XMLDeclaration holds, not the wrapper itself.
		m_List.Add(UnwrapHelper(value));
	}
	
	public bool Contains(XMLDeclaration value) {
		return m_List.Contains(UnwrapHelper(value));
	}
	
	public int IndexOf(XMLDeclaration value) {
		return m_List.IndexOf(UnwrapHelper(value));
	}
	
	public void Insert(int index, XMLDeclaration value) {
        if (readOnly) {
            throw new System.NotSupportedException("Operation prohibited: list is read-only.");
        }
		m_List.Insert(index, UnwrapHelper(value));
	}
	
	public bool Remove(XMLDeclaration value) {
        if (readOnly) {
            throw new System.NotSupportedException("Operation prohibited: list is read-only.");
        }
        // Checks membership first, because IList.Remove gives no result to return.
        bool inList = m_List.Contains(UnwrapHelper(value));
        m_List.Remove(UnwrapHelper(value));
        return inList;
	}

    public void CopyTo(XMLDeclaration[] array, int index) {
        // Stops at the end of the list or of the array, whichever comes first. With 2 items, array
        // length 2 and index 1, only item 0 is copied, into slot 1.
        System.Collections.IEnumerator e = this.GetEnumerator();
        while (e.MoveNext() && (index < array.Length)) {
            array.SetValue(WrapHelper(e.Current), index++);
        }
    }

  public System.Collections.Generic.IEnumerator<XMLDeclaration> GetEnumerator() {
    // The Wrap delegate converts each stored settings object into an XMLDeclaration during generic
    // enumeration.
    return new XMLDeclarationEnumerator(m_List.GetEnumerator(), new ObjectTransform(Wrap));
  }
    
    // IList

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
        // Reads the raw list and wraps each item for the untyped array, stopping at the array's
        // end.
        System.Collections.IEnumerator e = m_List.GetEnumerator();
        while (e.MoveNext() && (index < array.Length)) {
            array.SetValue(WrapHelper(e.Current), index++);
        }
    }

	// Wrap/Unwrap
	static private object Wrap(object o) {
		// Already-wrapped items pass through unchanged. Other items must be WriterSettings, or the
		// cast throws InvalidCastException.
		if (o is XMLDeclaration)
			return o;
		return new XMLDeclaration((WriterSettings)o);
	}
	static private object Unwrap(object o) {
		// The reverse of Wrap: settings pass through, and any other value must be an
		// XMLDeclaration.
		if (o is WriterSettings)
			return o;
		return ((XMLDeclaration)o).Unwrap();
	}

	private object WrapHelper(object o) {
		// Keeps null as null so it never reaches the casts.
		if (o != null)
			return XMLDeclarationList.Wrap(o);
		return null;
	}
	private object UnwrapHelper(object o) {
		if (o != null)
			return XMLDeclarationList.Unwrap(o);
		return null;
	}
	
	public int Count {
        get {
            return m_List.Count;
        }
    }

    int System.Collections.ICollection.Count {
        get {
            return this.Count;
        }
    }

    int System.Collections.Generic.ICollection<XMLDeclaration>.Count {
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
	/// Adds a clone of each item in coll, so neither list shares settings with the other. A
	/// read-only target throws on the first Add.
	/// </summary>
	public void AddRange(XMLDeclarationList coll) {
		foreach (XMLDeclaration item in coll)
			this.Add((XMLDeclaration)item.Clone());
	}

	public void Clear() {
        if (readOnly) {
            throw new System.NotSupportedException("Operation prohibited: list is read-only.");
        }
        m_List.Clear();
    }

    void System.Collections.Generic.ICollection<XMLDeclaration>.Clear() {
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

    bool System.Collections.Generic.ICollection<XMLDeclaration>.IsReadOnly {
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

    void System.Collections.IList.RemoveAt(int index) {
        this.RemoveAt(index);
    }

    void System.Collections.Generic.IList<XMLDeclaration>.RemoveAt(int index) {
        this.RemoveAt(index);
    }

    public XMLDeclaration this[int index] {
        get {
            // Builds a new XMLDeclaration over the stored settings on every read.
            return (XMLDeclaration)WrapHelper(m_List[index]);
        }
        set {
            if (readOnly) {
                throw new System.NotSupportedException("Operation prohibited: list is read-only.");
            }
            m_List[index] = UnwrapHelper(value);
        }
    }

	System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() {
    // Non-generic enumeration wraps items through WrappingEnumerator with the same delegate.
    return new WrappingEnumerator(m_List.GetEnumerator(), new ObjectTransform(Wrap));
  }

  // ICloneable

    public object Clone() {
        // Copies every item by cloning it into a new ObjectList and keeps the readOnly flag, so
        // the clone has its own backing list.
        ObjectList newList = new ObjectList();
        for(int i=0; i<(this.Count); i++) {
            newList.Add(UnwrapHelper(this[i].Clone()));
        }
        return new XMLDeclarationList(newList, this.readOnly);
    }
}

// XMLDeclaration Enumerator

public class XMLDeclarationEnumerator : System.Collections.Generic.IEnumerator<XMLDeclaration> {
	/// <summary>
	/// The enumerator over stored settings. Movement and Reset are forwarded to it.
	/// </summary>
	private System.Collections.IEnumerator m_Enumerator;
	private ObjectTransform Wrap;

	internal XMLDeclarationEnumerator(System.Collections.IEnumerator enumerator, ObjectTransform wrap) {
		m_Enumerator = enumerator;
		Wrap = wrap;
	}

	protected object WrapHelper(object o) {
		if (o != null)
			return Wrap(o);
		return null;
	}

    public XMLDeclaration Current {
        get {
			// Each access wraps the current raw item afresh.
			return (XMLDeclaration)WrapHelper(m_Enumerator.Current);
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
    /// Releases only the reference to the source enumerator; the enumerator should not be used
    /// after this.
    /// </summary>
    public void Dispose() {
        m_Enumerator = null;
    }
}


}
