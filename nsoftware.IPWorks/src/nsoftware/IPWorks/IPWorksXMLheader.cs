/*
 * Represents a named header field and its value as a Header over an Asn1Codec.FtpCommand, with a
 * typed list and enumerator for collections of them. Field reads and writes the command's command
 * accessors and Value its argument accessors, each turning Asn1Codec.MailException into
 * IPWorksException. HeaderList keeps raw FtpCommand objects in the IList it is given. It unwraps
 * on writes and creates a new Header on each read, so two reads of one slot return different
 * Header objects over the same command.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;

namespace nsoftware.IPWorks {
  public class Header : ICloneable, IDisposable, Asn1Codec.IDescriptiveProperties {
    /// <summary>
    /// Shared with any list the Header came from. Dispose sets it to null, after which Field, Value
    /// and Clone throw NullReferenceException.
    /// </summary>
    private Asn1Codec.FtpCommand obj;
    public Header() {
      this.obj = new Asn1Codec.FtpCommand();
    }
    public Header(string field, string value) {
      this.obj = new Asn1Codec.FtpCommand(field, value);
    }
    /// <summary>
    /// Wraps the given command by reference, so edits to Field or Value change that command
    /// wherever else it is held.
    /// </summary>
    internal Header(Asn1Codec.FtpCommand obj) {
      this.obj = obj;
    }
    internal Asn1Codec.FtpCommand Unwrap() {
      return this.obj;
    }
    /// <summary> The name of the header field. </summary>
    [DefaultValue("")]
    public string Field {
      get {
        try {
          // Field maps to the command's GetCommand/SetCommand pair, and Value below to its
          // argument pair.
          return obj.GetCommand();
        } catch(Asn1Codec.MailException e) {
          throw new IPWorksException(e);
        }
      }
      set {
        try {
          obj.SetCommand(value);
        } catch(Asn1Codec.MailException e) {
          throw new IPWorksException(e);
        }
      }
    }
    /// <summary> The value of the header field. </summary>
    [DefaultValue("")]
    public string Value {
      get {
        try {
          return obj.GetArgument();
        } catch(Asn1Codec.MailException e) {
          throw new IPWorksException(e);
        }
      }
      set {
        try {
          obj.SetArgument(value);
        } catch(Asn1Codec.MailException e) {
          throw new IPWorksException(e);
        }
      }
    }
    /// <summary>
    /// Disposes the command only if it implements IDisposable, which also affects the list slot the
    /// Header was read from.
    /// </summary>
    public void Dispose() {
      if (obj != null && obj is System.IDisposable)
        ((System.IDisposable)obj).Dispose();
      obj = null;
    }
    /// <summary>
    /// How deep the duplication goes follows FtpCommand.Clone.
    /// </summary>
    public object Clone() {
      return new Header((Asn1Codec.FtpCommand)obj.Clone());
    }
    [EditorBrowsable(EditorBrowsableState.Never)]
    public string[] GetDescriptiveProps() {
      // Reports no descriptive properties when the command does not support them.
      if (obj is Asn1Codec.IDescriptiveProperties)
        return ((Asn1Codec.IDescriptiveProperties)obj).GetDescriptiveProps();
      else
        return new string[0];
    }
    [EditorBrowsable(EditorBrowsableState.Never)]
    public bool GetShouldSerialize() {
      return obj is Asn1Codec.IDescriptiveProperties && ((Asn1Codec.IDescriptiveProperties)obj).GetShouldSerialize();
    }
  }
  /// <summary>
  /// A read-only list rejects every mutator with NotSupportedException but still allows indexing,
  /// Contains, IndexOf, Count and enumeration.
  /// </summary>
  public sealed class HeaderList : ICloneable, IList<Header>, ICollection<Header>, IEnumerable<Header>, IEnumerable, IList, ICollection {
    private IList m_List;
    private bool readOnly;
    /// <summary>
    /// Keeps the caller's list by reference, so edits made through either side are visible to both.
    /// </summary>
    internal HeaderList(IList list, bool readOnly) {
      this.m_List = list;
      this.readOnly = readOnly;
    }
    public void Add(Header value) {
      if (readOnly)
        throw new NotSupportedException("Operation prohibited: list is read-only.");
      this.m_List.Add(this.UnwrapHelper(value));
    }
    public bool Contains(Header value) {
      return this.m_List.Contains(this.UnwrapHelper(value));
    }
    public int IndexOf(Header value) {
      return this.m_List.IndexOf(this.UnwrapHelper(value));
    }
    public void Insert(int index, Header value) {
      if (readOnly)
        throw new NotSupportedException("Operation prohibited: list is read-only.");
      this.m_List.Insert(index, this.UnwrapHelper(value));
    }
    public bool Remove(Header value) {
      if (readOnly)
        throw new NotSupportedException("Operation prohibited: list is read-only.");
      // The return value reflects presence before removal; a Header that is not in the list
      // returns false and changes nothing.
      bool hasValue = m_List.Contains(this.UnwrapHelper(value));
      this.m_List.Remove(this.UnwrapHelper(value));
      return hasValue;
    }
    /// <summary>
    /// Stops when the array is full instead of throwing: three headers copied into a length-2 array
    /// at index 0 fill both slots with the first two.
    /// </summary>
    public void CopyTo(Header[] array, int index) {
      IEnumerator enumerator = this.GetEnumerator();
      while (enumerator.MoveNext() && index < array.Length)
        array.SetValue(this.WrapHelper(enumerator.Current), index++);
    }
    public IEnumerator<Header> GetEnumerator() {
      return new HeaderEnumerator(this.m_List.GetEnumerator(), new Asn1Codec.ObjectTransform(Wrap));
    }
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
    public void CopyTo(Array array, int index) {
      IEnumerator enumerator = this.m_List.GetEnumerator();
      while (enumerator.MoveNext() && index < array.Length)
        array.SetValue(this.WrapHelper(enumerator.Current), index++);
    }
    /// <summary>
    /// Leaves a Header as it is and wraps a raw command in a new Header; null never reaches here
    /// because WrapHelper filters it out.
    /// </summary>
    private static object Wrap(object o) {
      return o is Header ? o : new Header((Asn1Codec.FtpCommand)o);
    }
    /// <summary>
    /// A value that is neither an FtpCommand nor a Header throws InvalidCastException here.
    /// </summary>
    private static object Unwrap(object o) {
      return o is Asn1Codec.FtpCommand ? o : ((Header)o).Unwrap();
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
    /// Appends clones, not the given Headers; an empty source adds nothing, even when this list is
    /// read-only.
    /// </summary>
    public void AddRange(HeaderList coll) {
      foreach (Header x in coll)
        this.Add((Header)x.Clone());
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
    public Header this[int index] {
      get {
        // Index checks come from the backing list, and a null slot yields null.
        return (Header)this.WrapHelper(this.m_List[index]);
      }
      set {
        if (readOnly)
          throw new NotSupportedException("Operation prohibited: list is read-only.");
        this.m_List[index] = this.UnwrapHelper(value);
      }
    }
    /// <summary>
    /// Non-generic enumeration uses Asn1Codec.WrappingEnumerator with the same Wrap transform.
    /// </summary>
    IEnumerator IEnumerable.GetEnumerator() {
      return new Asn1Codec.WrappingEnumerator(this.m_List.GetEnumerator(), new Asn1Codec.ObjectTransform(Wrap));
    }
    /// <summary>
    /// Each element's Header.Clone result is unwrapped into a new Support.ObjectList, and the
    /// read-only flag carries over.
    /// </summary>
    public object Clone() {
      Support.ObjectList cloned = new Support.ObjectList();
      for (int i = 0; i < this.Count; i++)
        cloned.Add(UnwrapHelper(this[i].Clone()));
      return new HeaderList(cloned, this.readOnly);
    }
  }
  /// <summary>
  /// Wraps each raw element as it is read. MoveNext and Reset pass through, and Dispose only clears
  /// the reference.
  /// </summary>
  public class HeaderEnumerator : System.Collections.Generic.IEnumerator<Header>, System.Collections.IEnumerator, System.IDisposable {
    private System.Collections.IEnumerator m_Enumerator;
    private Asn1Codec.ObjectTransform Wrap;
    internal HeaderEnumerator(System.Collections.IEnumerator enumerator, Asn1Codec.ObjectTransform wrap) {
      this.m_Enumerator = enumerator;
      this.Wrap = wrap;
    }
    protected object WrapHelper(object o) {
      if (o != null)
        return this.Wrap(o);
      return null;
    }
    public Header Current {
      get {
        return (Header)this.WrapHelper(this.m_Enumerator.Current);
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
