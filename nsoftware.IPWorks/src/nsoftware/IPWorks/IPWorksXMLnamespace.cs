/*
 * Models a namespace declaration, a prefix paired with a URI, as an XMLNamespace over an
 * Asn1Codec.NamespaceNode, with a typed list and enumerator. Prefix and URI forward to the node's
 * prefix and namespace-URI accessors, converting Asn1Codec.MailException into IPWorksException.
 * XMLNamespaceList stores raw nodes in the IList it is given. It converts XMLNamespace arguments
 * to nodes before every Add, Insert, Remove, Contains and IndexOf, and wraps nodes in new
 * XMLNamespace objects whenever an element is read or enumerated.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;

namespace nsoftware.IPWorks {
  public class XMLNamespace : ICloneable, IDisposable, Asn1Codec.IDescriptiveProperties {
    /// <summary>
    /// Every property acts on this node. Dispose sets it to null, after which any property access
    /// or Clone throws NullReferenceException.
    /// </summary>
    private Asn1Codec.NamespaceNode obj;
    public XMLNamespace() {
      this.obj = new Asn1Codec.NamespaceNode();
    }
    public XMLNamespace(string name, string prefix) {
      this.obj = new Asn1Codec.NamespaceNode(name, prefix);
    }
    /// <summary>
    /// Wraps an existing node by reference. List reads produce this form, so setting Prefix or URI
    /// on the result edits the list's stored node.
    /// </summary>
    internal XMLNamespace(Asn1Codec.NamespaceNode obj) {
      this.obj = obj;
    }
    internal Asn1Codec.NamespaceNode Unwrap() {
      return this.obj;
    }
    /// <summary> A prefix or an empty string </summary>
    [DefaultValue("")]
    public string Prefix {
      // Only Asn1Codec.MailException is translated; any other exception from the node propagates
      // unchanged.
      get {
        try {
          return obj.GetPrefix();
        } catch(Asn1Codec.MailException e) {
          throw new IPWorksException(e);
        }
      }
      set {
        try {
          obj.SetPrefix(value);
        } catch(Asn1Codec.MailException e) {
          throw new IPWorksException(e);
        }
      }
    }
    /// <summary> A URI to a schema or document or an empty string </summary>
    [DefaultValue("")]
    public string URI {
      get {
        try {
          // URI corresponds to the node's namespace-URI accessor pair.
          return obj.GetNamespaceUri();
        } catch(Asn1Codec.MailException e) {
          throw new IPWorksException(e);
        }
      }
      set {
        try {
          obj.SetNamespaceUri(value);
        } catch(Asn1Codec.MailException e) {
          throw new IPWorksException(e);
        }
      }
    }
    /// <summary>
    /// Disposes the node only when it implements IDisposable; a wrapper taken from a list shares
    /// that node with the list.
    /// </summary>
    public void Dispose() {
      if (obj != null && obj is System.IDisposable)
        ((System.IDisposable)obj).Dispose();
      obj = null;
    }
    /// <summary>
    /// Relies on NamespaceNode.Clone for the copy and wraps the result.
    /// </summary>
    public object Clone() {
      return new XMLNamespace((Asn1Codec.NamespaceNode)obj.Clone());
    }
    [EditorBrowsable(EditorBrowsableState.Never)]
    public string[] GetDescriptiveProps() {
      // Returns an empty array when the node lacks descriptive properties.
      if (obj is Asn1Codec.IDescriptiveProperties)
        return ((Asn1Codec.IDescriptiveProperties)obj).GetDescriptiveProps();
      else
        return new string[0];
    }
    [EditorBrowsable(EditorBrowsableState.Never)]
    public bool GetShouldSerialize() {
      // Short-circuits to false for a node without descriptive properties.
      return obj is Asn1Codec.IDescriptiveProperties && ((Asn1Codec.IDescriptiveProperties)obj).GetShouldSerialize();
    }
  }
  /// <summary>
  /// Elements are stored unwrapped. Wrap and Unwrap below convert at each boundary and let null
  /// through untouched.
  /// </summary>
  public sealed class XMLNamespaceList : ICloneable, IList<XMLNamespace>, ICollection<XMLNamespace>, IEnumerable<XMLNamespace>, IEnumerable, IList, ICollection {
    private IList m_List;
    private bool readOnly;
    /// <summary>
    /// The readOnly flag is fixed here for the list's lifetime, and the passed list is kept by
    /// reference rather than copied.
    /// </summary>
    internal XMLNamespaceList(IList list, bool readOnly) {
      this.m_List = list;
      this.readOnly = readOnly;
    }
    public void Add(XMLNamespace value) {
      if (readOnly)
        throw new NotSupportedException("Operation prohibited: list is read-only.");
      this.m_List.Add(this.UnwrapHelper(value));
    }
    public bool Contains(XMLNamespace value) {
      return this.m_List.Contains(this.UnwrapHelper(value));
    }
    public int IndexOf(XMLNamespace value) {
      return this.m_List.IndexOf(this.UnwrapHelper(value));
    }
    public void Insert(int index, XMLNamespace value) {
      if (readOnly)
        throw new NotSupportedException("Operation prohibited: list is read-only.");
      this.m_List.Insert(index, this.UnwrapHelper(value));
    }
    public bool Remove(XMLNamespace value) {
      if (readOnly)
        throw new NotSupportedException("Operation prohibited: list is read-only.");
      // Computes the return value before removing. For [n1, n2], Remove(n2) gives true and leaves
      // [n1]; removing a namespace that is not present gives false.
      bool hasValue = m_List.Contains(this.UnwrapHelper(value));
      this.m_List.Remove(this.UnwrapHelper(value));
      return hasValue;
    }
    /// <summary>
    /// Items from the typed enumerator are already wrapped, so WrapHelper returns them as they are.
    /// Copying ends quietly once index reaches the array length.
    /// </summary>
    public void CopyTo(XMLNamespace[] array, int index) {
      IEnumerator enumerator = this.GetEnumerator();
      while (enumerator.MoveNext() && index < array.Length)
        array.SetValue(this.WrapHelper(enumerator.Current), index++);
    }
    public IEnumerator<XMLNamespace> GetEnumerator() {
      return new XMLNamespaceEnumerator(this.m_List.GetEnumerator(), new Asn1Codec.ObjectTransform(Wrap));
    }
    /// <summary>
    /// Any argument that is neither a NamespaceNode nor an XMLNamespace fails in Unwrap with
    /// InvalidCastException before the list sees it.
    /// </summary>
    public int Add(object value) {
      if (readOnly)
        throw new NotSupportedException("Operation prohibited: list is read-only.");
      return this.m_List.Add(this.UnwrapHelper(value));
    }
    public bool Contains(object value) {
      return this.m_List.Contains(this.UnwrapHelper(value));
    }
    public int IndexOf(object value) {
      return this.m_List.IndexOf(this.UnwrapHelper(value));
    }
    public void Insert(int index, object value) {
      if (readOnly)
        throw new NotSupportedException("Operation prohibited: list is read-only.");
      this.m_List.Insert(index, this.UnwrapHelper(value));
    }
    object IList.this[int index] {
      get {
        return this.WrapHelper(this.m_List[index]);
      }
      set {
        if (readOnly)
          throw new NotSupportedException("Operation prohibited: list is read-only.");
        this.m_List[index] = this.UnwrapHelper(value);
      }
    }
    public void Remove(object value) {
      if (readOnly)
        throw new NotSupportedException("Operation prohibited: list is read-only.");
      this.m_List.Remove(this.UnwrapHelper(value));
    }
    /// <summary>
    /// Reads the backing list directly and wraps each node, stopping at the array end like the
    /// typed overload.
    /// </summary>
    public void CopyTo(Array array, int index) {
      IEnumerator enumerator = this.m_List.GetEnumerator();
      while (enumerator.MoveNext() && index < array.Length)
        array.SetValue(this.WrapHelper(enumerator.Current), index++);
    }
    /// <summary>
    /// Each call on a raw node allocates a new XMLNamespace, so references from separate reads
    /// never compare equal with ==.
    /// </summary>
    private static object Wrap(object o) {
      return o is XMLNamespace ? o : new XMLNamespace((Asn1Codec.NamespaceNode)o);
    }
    private static object Unwrap(object o) {
      return o is Asn1Codec.NamespaceNode ? o : ((XMLNamespace)o).Unwrap();
    }
    private object WrapHelper(object o) {
      if (o != null)
        return Wrap(o);
      return null;
    }
    private object UnwrapHelper(object o) {
      if (o != null)
        return Unwrap(o);
      return null;
    }
    public int Count {
      get {
        return this.m_List.Count;
      }
    }
    public bool IsSynchronized {
      get {
        return this.m_List.IsSynchronized;
      }
    }
    public object SyncRoot {
      get {
        return this.m_List.SyncRoot;
      }
    }
    /// <summary>
    /// Appends a clone of each source element through Add, which throws on a read-only list as soon
    /// as the source has an item.
    /// </summary>
    public void AddRange(XMLNamespaceList coll) {
      foreach (XMLNamespace x in coll)
        this.Add((XMLNamespace)x.Clone());
    }
    public void Clear() {
      if (readOnly)
        throw new NotSupportedException("Operation prohibited: list is read-only.");
      this.m_List.Clear();
    }
    public bool IsFixedSize {
      get {
        return this.m_List.IsFixedSize;
      }
    }
    public bool IsReadOnly {
      get {
        return this.readOnly;
      }
    }
    public void RemoveAt(int index) {
      if (readOnly)
        throw new NotSupportedException("Operation prohibited: list is read-only.");
      this.m_List.RemoveAt(index);
    }
    public XMLNamespace this[int index] {
      get {
        // Bounds checking is left to the backing list's indexer.
        return (XMLNamespace)this.WrapHelper(this.m_List[index]);
      }
      set {
        if (readOnly)
          throw new NotSupportedException("Operation prohibited: list is read-only.");
        this.m_List[index] = this.UnwrapHelper(value);
      }
    }
    /// <summary>
    /// The non-generic enumerator is Asn1Codec.WrappingEnumerator, built with the same Wrap
    /// transform as the typed one.
    /// </summary>
    IEnumerator IEnumerable.GetEnumerator() {
      return new Asn1Codec.WrappingEnumerator(this.m_List.GetEnumerator(), new Asn1Codec.ObjectTransform(Wrap));
    }
    /// <summary>
    /// Clones element by element through XMLNamespace.Clone into a new Support.ObjectList and keeps
    /// the read-only setting.
    /// </summary>
    public object Clone() {
      Support.ObjectList cloned = new Support.ObjectList();
      for (int i = 0; i < this.Count; i++)
        cloned.Add(UnwrapHelper(this[i].Clone()));
      return new XMLNamespaceList(cloned, this.readOnly);
    }
  }
  /// <summary>
  /// Typed adapter over the backing list's enumerator. Current wraps on every read, and Dispose
  /// releases the inner enumerator without disposing it.
  /// </summary>
  public class XMLNamespaceEnumerator : System.Collections.Generic.IEnumerator<XMLNamespace>, System.Collections.IEnumerator, System.IDisposable {
    private System.Collections.IEnumerator m_Enumerator;
    private Asn1Codec.ObjectTransform Wrap;
    internal XMLNamespaceEnumerator(System.Collections.IEnumerator enumerator, Asn1Codec.ObjectTransform wrap) {
      this.m_Enumerator = enumerator;
      this.Wrap = wrap;
    }
    protected object WrapHelper(object o) {
      if (o != null)
        return this.Wrap(o);
      return null;
    }
    public XMLNamespace Current {
      get {
        return (XMLNamespace)this.WrapHelper(this.m_Enumerator.Current);
      }
    }
    object IEnumerator.Current {
      get {
        return this.WrapHelper(this.m_Enumerator.Current);
      }
    }
    public bool MoveNext() {
      return this.m_Enumerator.MoveNext();
    }
    public void Reset() {
      this.m_Enumerator.Reset();
    }
    public void Dispose() {
      this.m_Enumerator = null;
    }
  }
}
