namespace nsoftware.IPWorks {
  using System; 
  using System.Collections;
  using Asn1Codec;
  using Support;



  /// <summary>
  /// A list of objects that is exposed as a property by a component.
  /// </summary>
  public sealed class ArticleInfoList : System.ICloneable, System.Collections.Generic.IList<ArticleInfo>, System.Collections.Generic.ICollection<ArticleInfo>, System.Collections.Generic.IEnumerable<ArticleInfo>, System.Collections.IEnumerable, System.Collections.IList, System.Collections.ICollection {
    /// <summary>
    /// Holds raw EntryRecord objects, wrapped on each read and unwrapped on each write. Wrappers
    /// read out are therefore new objects each time, not the ones that were added.
    /// </summary>
    private IList m_List;
    /// <summary>
    /// This flag is the only write guard. The wrapped list itself is not protected.
    /// </summary>
    private bool readOnly;

    internal ArticleInfoList(IList list, bool readOnly) {
      this.m_List = list;
      this.readOnly = readOnly;
    }

    //Typed methods
    /// <summary>
    /// Adds an element of type <see cref="ArticleInfo"/> to the end of this <see cref="ArticleInfoList"/>.
    /// </summary>
    /// <param name="value">
    /// An element of type <see cref="ArticleInfo"/> to be added to the end of this <see cref="ArticleInfoList"/>.
    /// </param>
    /// <remarks>If the <see cref="ArticleInfoList">list</see> is read-only,
    /// invoking this method will throw an exception of type <see cref="System.NotSupportedException"/>. 
    /// Using <b>Add</b> on a full list (<see cref="IList.IsFixedSize"/> is <b>true</b>) will throw an exception.
    /// </remarks>
    public void Add(ArticleInfo value) {
      if (this.readOnly)
        throw new System.NotSupportedException("Operation prohibited: list is read-only.");
      this.m_List.Add(UnwrapHelper(value));
    }

    /// <summary>
    /// Determines if a specified <see cref="ArticleInfo"/> is contained within the list.
    /// </summary>
    /// <param name="value">
    /// A specified <see cref="ArticleInfo"/> to be searched for the list.
    /// </param>
    /// <returns>
    /// <b>true</b> if the specified <b>ArticleInfo</b> is found in the list, <b>false</b> otherwise.
    /// </returns>
    public bool Contains(ArticleInfo value) {
      return this.m_List.Contains(UnwrapHelper(value));
    }

    /// <summary>
    /// Retrieves the index of a specified <see cref="ArticleInfo"/> within the list.
    /// </summary>
    /// <param name="value">
    /// A specified <see cref="ArticleInfo"/>.
    /// </param>
    /// <returns>
    /// The zero based index of the first occurrence of the specified <b>ArticleInfo</b> in the list.
    /// </returns>
    public int IndexOf(ArticleInfo value) {
      return this.m_List.IndexOf(UnwrapHelper(value));
    }

    /// <summary>
    /// Inserts a specified <see cref="ArticleInfo"/> in the list at the specified index.
    /// </summary>
    /// <param name="index">
    /// An integer that represents the index at which the specified <b>ArticleInfo</b> will be inserted.  This is a zero based index.
    /// </param>
    /// <param name="value">
    /// A specified <b>ArticleInfo</b> to be inserted.
    /// </param>
    /// <remarks>If the <see cref="ArticleInfoList">list</see> is read-only,
    /// invoking this method will throw an exception of type <see cref="System.NotSupportedException"/>. 
    /// </remarks>
    public void Insert(int index, ArticleInfo value) {
      if (this.readOnly)
        throw new System.NotSupportedException("Operation prohibited: list is read-only.");
      this.m_List.Insert(index, UnwrapHelper(value));
    }

    /// <summary>
    /// Removes a specified <see cref="ArticleInfo"/> from the list.
    /// </summary>
    /// <param name="value">
    /// A specified <see cref="ArticleInfo"/> to be removed frm the list.
    /// </param>
    /// <returns>
    /// <b>true</b> if the referenced <b>ArticleInfo</b> was found and removed.
    /// <b>false</b> if the referenced <b>ArticleInfo</b> was not found and therefore not removed.
    /// If Remove returns <b>true</b>, the number of <b>ArticleInfo</b>s in the list will have been decremented by one.
    /// </returns>
    /// <remarks>If the <see cref="ArticleInfoList">list</see> is read-only,
    /// invoking this method will throw an exception of type <see cref="System.NotSupportedException"/>. 
    /// </remarks>
    public bool Remove(ArticleInfo value) {
      if (this.readOnly)
        throw new System.NotSupportedException("Operation prohibited: list is read-only.");
      // Contains is checked first because IList.Remove gives no sign of whether it removed
      // anything.
      bool contained = this.m_List.Contains(UnwrapHelper(value));
      this.m_List.Remove(UnwrapHelper(value));
      return contained;
    }

    /// <summary>
    /// Copies the items of this <see cref="ArticleInfoList"/> to an Array, starting at a particular Array index.
    /// </summary>
    /// <param name="array">An Array of type <see cref="ArticleInfo"/> that receives the items from the <see cref="ArticleInfoList"/>.</param>
    /// <param name="index">The zero based index position in the Array where the copying begins.</param>
    /// <remarks>
    /// <para >
    /// Copying stops when the end of the Array is reached.
    /// </para>
    /// </remarks>
    public void CopyTo(ArticleInfo[] array, int index) {
      IEnumerator e = this.GetEnumerator();
      // Copying stops at the end of the array without an error, so items that do not fit are
      // dropped.
      while(e.MoveNext() && (index < array.Length)) {
        array.SetValue(WrapHelper(e.Current), index++);
      }
    }

    /// <summary>
    /// Retrieves a strongly typed IEnumerator (<see cref="ArticleInfoEnumerator"/>) of  <see cref="ArticleInfo"/>'s.
    /// </summary>
    /// <returns>A strongly typed <see cref="ArticleInfoEnumerator"/> of <see cref="ArticleInfo"/>'s.</returns>
    public System.Collections.Generic.IEnumerator<ArticleInfo> GetEnumerator() {
      return new ArticleInfoEnumerator(m_List.GetEnumerator(), new ObjectTransform(Wrap));
    }

    //Untyped handlers
    /// <summary>
    /// Adds an item to the <see cref="IList.Add">IList</see>.  This properties is strictly for use by <b>IList</b> interface. Items added this way are not type checked.
    /// </summary>
    /// <param name="value">
    /// The <see cref="System.Object"/> to add to the list. 
    /// that should be added to the list.
    /// </param>
    /// <returns>The position into which the new element was inserted.</returns>
    /// <remarks>If the <see cref="ArticleInfoList">list</see> is read-only,
    /// invoking this method will throw an exception of type <see cref="System.NotSupportedException"/>. 
    /// Using <b>Add</b> on a full list (<see cref="IList.IsFixedSize"/> is <b>true</b>) will throw an exception.
    /// </remarks>
    public int Add(object value) {
      if (this.readOnly)
        throw new System.NotSupportedException("Operation prohibited: list is read-only.");
      return this.m_List.Add(UnwrapHelper(value));
    }
  
    /// <summary>
    /// Determines if the an object is contained within the list.
    /// </summary>
    /// <param name="value">
    /// The <see cref="System.Object"/> to search for.  The object must be of type <see cref="ArticleInfo">ArticleInfo</see>.
    /// </param>
    /// <returns>
    /// <b>true</b> if the specified <b>object</b> is found in the list, <b>false</b> otherwise.
    /// </returns>
    public bool Contains(object value) {
      return this.m_List.Contains(UnwrapHelper(value));
    }

    /// <summary>
    /// Retrieves the index of a specified <see cref="System.Object">object</see> within the list.
    /// </summary>
    /// <param name="value">
    /// The <see cref="System.Object">object</see> to search for within the list.
    /// </param>
    /// <returns>
    /// The zero-based index of the first occurrence of the <b>object</b> within the list of <see cref="ArticleInfo">ArticleInfos</see>.
    /// </returns>
    public int IndexOf(object value) {
      return this.m_List.IndexOf(UnwrapHelper(value));
    }

    /// <summary>
    /// Inserts a specified <see cref="System.Object">object</see> into the list.
    /// </summary>
    /// <param name="index">
    /// The index at which to insert the object. This is a zero based index, where zero is the first index.
    /// </param>
    /// <param name="value">
    /// The <see cref="System.Object">object</see> to insert.
    /// </param>
    /// <remarks>If the <see cref="ArticleInfoList">list</see> is read-only,
    /// invoking this method will throw an exception of type <see cref="System.NotSupportedException"/>. 
    /// </remarks>
    public void Insert(int index, object value) {
      if (this.readOnly)
        throw new System.NotSupportedException("Operation prohibited: list is read-only.");
      this.m_List.Insert(index, UnwrapHelper(value));
    }

    object System.Collections.IList.this[int index] {
      get{ return WrapHelper(this.m_List[index]); }
      set { 
        if (this.readOnly)
          throw new System.NotSupportedException("Operation prohibited: list is read-only.");
        this.m_List[index] = UnwrapHelper(value); 
      }
    }

    /// <summary>
    /// Removes a specified object from the list.
    /// </summary>
    /// <param name="value">
    /// The object to remove.
    /// </param>
    /// <remarks>If the <see cref="ArticleInfoList">list</see> is read-only,
    /// invoking this method will throw an exception of type <see cref="System.NotSupportedException"/>. 
    /// </remarks>
    public void Remove(object value) {
      if (this.readOnly)
        throw new System.NotSupportedException("Operation prohibited: list is read-only.");
      this.m_List.Remove(UnwrapHelper(value));
    }

    /// <summary>
    /// Copies the items of this <see cref="ArticleInfoList"/> to an Array, starting at a particular Array index.
    /// </summary>
    /// <param name="array">An Array of type <see cref="ArticleInfo"/> that receives the items from the ArticleInfoList.</param>
    /// <param name="index">The zero based index position in the Array where the copying begins.</param>
    /// <remarks>
    /// <para >
    /// Copying stops when the end of the Array is reached.
    /// </para>
    /// </remarks>
    public void CopyTo(System.Array array, int index) {
      IEnumerator e = this.m_List.GetEnumerator();
      while(e.MoveNext() && (index < array.Length)) {
        array.SetValue(WrapHelper(e.Current), index++);
      }
    }

    //Helpers
    private static object Wrap(object o) {
      // Both wrapped and raw objects are accepted. Any other type throws InvalidCastException.
      return (o is ArticleInfo) ? o : new ArticleInfo((EntryRecord) o);
    }

    private static object Unwrap(object o) {
      // A value of a foreign type fails this cast. That is the only type check for untyped Add and
      // Insert.
      return (o is EntryRecord) ? o : ((ArticleInfo) o).Unwrap(); 
    }

    private object WrapHelper(object o) {
      // Null entries stay null.
      return (o == null) ? null : ArticleInfoList.Wrap(o);
    }

    private object UnwrapHelper(object o) {
      return (o == null) ? null : ArticleInfoList.Unwrap(o);
    }

    //normal Prop handlers.
    int System.Collections.ICollection.Count { get{ return this.Count; } }
    /// <summary>
    /// The number of <see cref="ArticleInfo">ArticleInfos</see> contained in the list.
    /// </summary>
    public int Count {
      get{ return m_List.Count; }
    }
    
    int System.Collections.Generic.ICollection<ArticleInfo>.Count { get{ return this.Count; } }

    /// <summary>
    /// Indicates if access to the original list is synchronized (thread-safe).
    /// </summary>
    /// <remarks>Since this list is simply a wrapper for another list, the value returned will depend
    /// on the list being wrapped</remarks>
    public bool IsSynchronized {
      get{ return m_List.IsSynchronized; }
    }

    /// <summary>
    /// Gets the synchronization root of the original list.
    /// </summary>
    public Object SyncRoot { 
      get{ return m_List.SyncRoot; }
    }
	
    /// <summary>
    /// Copy all elements of the supplied <see cref="ArticleInfoList">ArticleInfoList</see> to this one.
    /// </summary>
    /// <param name="coll">A <see cref="ArticleInfoList">ArticleInfoList</see> whose items will be copied.</param>
    /// <remarks>
    /// <para>
    /// Use AddRange to concatenate two  <see cref="ArticleInfoList">lists</see>. AddRange acts as if each element in
    /// the supplied list is iterated, and a copy of each element is added to this one.
    /// </para>
    /// 
    /// <para>
    /// If the <see cref="ArticleInfoList">list</see> is read-only,
    /// invoking this method will throw an exception of type <see cref="System.NotSupportedException"/>. 
    /// </para>
    /// </remarks>
    public void AddRange(ArticleInfoList coll) {
      // Items are cloned so the two lists do not share records. Add performs the read-only check
      // for each item.
      foreach(ArticleInfo p in coll)
        this.Add((ArticleInfo)p.Clone());
    }

    /// <summary>
    /// Removes all elements from the list.  
    /// </summary>
    /// <remarks>
    ///If the <see cref="ArticleInfoList">list</see> is read-only,
    /// invoking this method will throw an exception of type <see cref="System.NotSupportedException"/>. 
    /// </remarks>
    public void Clear() {
      if (this.readOnly)
        throw new System.NotSupportedException("Operation prohibited: list is read-only.");
      this.m_List.Clear();
    }

    void System.Collections.Generic.ICollection<ArticleInfo>.Clear() { this.Clear(); }

    void System.Collections.IList.Clear() { this.Clear(); }

    /// <summary>
    /// Determines if the list has a fixed size.
    /// </summary>
    /// <remarks>The value returned depends on the list being wrapped.</remarks>
    public bool IsFixedSize {
      get{ return this.m_List.IsFixedSize; }
    }

    /// <summary>
    /// If <b>true</b>, no change to the list are permissible.
    /// </summary>
    public bool IsReadOnly {
      // This returns the wrapper's flag, not the wrapped list's own state.
      get{ return this.readOnly; }
    }

    bool System.Collections.Generic.ICollection<ArticleInfo>.IsReadOnly { get{ return this.IsReadOnly; } }

    bool System.Collections.IList.IsReadOnly { get{ return this.IsReadOnly; } }

    /// <summary>
    /// Removes the <see cref="ArticleInfo"/> from the list
    /// at the specified index.
    /// </summary>
    /// <param name="index">An integer that represents the index of of the <b>ArticleInfo</b> that should be removed
    /// from the list.  This is a zero based index.
    /// </param>
    /// <remarks>
    /// If the <see cref="ArticleInfoList">list</see> is read-only,
    /// invoking this method will throw an exception of type <see cref="System.NotSupportedException"/>. 
    /// </remarks>
    public void RemoveAt(int index) {
      if (this.readOnly)
        throw new System.NotSupportedException("Operation prohibited: list is read-only.");
      this.m_List.RemoveAt(index);
    }

    void System.Collections.IList.RemoveAt(int index) { this.RemoveAt(index); }
    void System.Collections.Generic.IList<ArticleInfo>.RemoveAt(int index) { this.RemoveAt(index); }

    /// <summary>
    /// Gets or sets the property value specified by the position <i>index</i>.
    /// </summary>
    /// <param name="index">An integer that represents the of index of length to retrieve or set.</param>
    /// <remarks>
    /// <para>
    /// The Item property of the <b>ArticleInfoList</b> class allows an application to access either one of the elements
    /// of the referenced list in a strongly typed fashion.
    /// </para>
    ///
    /// <para >
    /// If the <see cref="ArticleInfoList">list</see> is read-only,
    /// setting an element will throw an exception of type <see cref="System.NotSupportedException"/>. 
    /// </para>
    /// </remarks>
    public ArticleInfo this[int index] {
      get{ return (ArticleInfo)WrapHelper(m_List[index]);}
      set {  
        if (this.readOnly)
          throw new System.NotSupportedException("Operation prohibited: list is read-only.");
        m_List[index] = UnwrapHelper(value); 
      }
    }
    /// <summary>
    /// The untyped enumerator yields wrapped ArticleInfo objects too.
    /// </summary>
    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() { return new WrappingEnumerator(m_List.GetEnumerator(), new ObjectTransform(Wrap)); }

    /// <summary>
    /// Creates a deep copy of this <see cref="ArticleInfoList">list</see>.  
    /// </summary>
    /// <remarks>
    /// Unlike structures, copies of references (shallow copies) are not created by a simple assignment. 
    /// Simple assignment only copies the reference to an object, not the object itself. 
    /// Therefore, the <b>Clone</b> method creates an exact copy of this instance, but does not merely copy the reference to it.
    /// </remarks>
    public object Clone() {
      // The copy always has an ArrayList backing store.
      ArrayList newList = new ArrayList();

      for (int i = 0; i < this.Count; i++) 
        newList.Add(UnwrapHelper(this[i].Clone()));

      // The copy keeps the read-only flag of the original.
      return new ArticleInfoList(newList, this.readOnly);
    }//Clone

  }//class

}//namespace
