namespace nsoftware.IPWorks {

  using Asn1Codec;
  using Support;

  /// <summary>
  /// Strongly typed version of <see cref="System.Collections.IEnumerator"/> to iterate through a list of MIMEPart s.
  /// </summary>
  /// <remarks>
  /// Clients should obtain a MIMEPartEnumerator through the MIMEPartList object using the GetEnumerator method.
  /// MIMEPartEnumerator assumes that it's being constructed with a valid IEnumerator object.
  /// Calling any of its methods or properties without an IEnumerator object will cause a runtime error.
  /// </remarks>
  public class MIMEPartEnumerator: System.Collections.Generic.IEnumerator<MIMEPart> {
    /// <summary>
    /// Set to null by Dispose, so any call after disposal throws NullReferenceException.
    /// </summary>
    private System.Collections.IEnumerator m_Enumerator;
    /// <summary>
    /// Turns each raw item into its public wrapper. Because a fresh wrapper is built on every read,
    /// Current returns a new object on each access.
    /// </summary>
    private ObjectTransform Wrap;

    /// <summary>
    /// Default constructor.  
    /// </summary>
    /// <remarks>This constructor never throws an exception.</remarks>
    internal MIMEPartEnumerator(System.Collections.IEnumerator enumerator, ObjectTransform wrap) {
      this.m_Enumerator = enumerator;
      this.Wrap = wrap;
    }

    //helpers
    /// <summary>
    /// Returns null if the supplied object is null, otherwise 
    /// calls the Wrap function which returns the public object that wraps the supplied internal object.
    /// </summary>
    /// <remarks>
    /// This method is used to test for a null value before wrapping an object.  (Generally in the Current property.)
    /// </remarks>
    protected object WrapHelper(object o) {
      return (o == null) ? null : Wrap(o);
    }

    /// <summary>
    /// Retrieves the strongly typed item of this enumerator.
    /// </summary>
    /// <remarks>
    /// Gets the current element in the collection.
    /// 
    /// Current is the strongly typed version of the untyped <see cref="System.Collections.IEnumerator.Current">IEnumerator.Current</see> method.
    /// Clients should use Current.  If for some reason a client must use <see cref="System.Collections.IEnumerator.Current">IEnumerator.Current</see> directly, 
    /// it returns the same wrapped element typed as an object.
    /// 
    /// Current raises an exception if the Enumerator is positioned before the first element of the list
    /// or after the last element of the list.
    /// </remarks>
    public MIMEPart Current {
      // The cast succeeds only if Wrap yields MIMEPart objects, as the MIMEPartList transform
      // does. Null items come back as null.
      get { return (MIMEPart) WrapHelper(m_Enumerator.Current); }
    }
    object System.Collections.IEnumerator.Current {
      get { return WrapHelper(m_Enumerator.Current); }
    }

    /// <summary>
    /// Advances the current element of an enumeration.
    /// </summary>
    /// <returns>A bool indicating whether the new element is valid.</returns>
    /// <remarks>
    /// MoveNext advances the enumeration by one element. When initially enumerating through a collection, the enumerator
    /// is positioned just before the first element. Once the enumerator has passed the end of the collection, it no longer
    /// advances, and MoveNext continues to return <b>false</b>. MoveNext returns a bool saying whether the new element is valid.
    /// </remarks>
    public bool MoveNext() {
      return this.m_Enumerator.MoveNext();
    }
    
    /// <summary>
    /// Sets the enumerator to its initial position, which is before the first element in the collection.
    /// </summary>
    public void Reset() {
      this.m_Enumerator.Reset();
    }

    /// <summary>
    /// Releases the underlying enumerator.
    /// </summary>
    public void Dispose() {
      // Dispose only drops the reference. The inner enumerator is not disposed.
      this.m_Enumerator = null;
    }

  }

}
