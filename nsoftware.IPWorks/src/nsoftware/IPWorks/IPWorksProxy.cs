/*
 * Exposes proxy settings as a Proxy object over an Asn1Codec.ProxyConfiguration, with a typed list
 * and enumerator for collections of those configurations. Each Proxy property reads or writes the
 * held configuration and rethrows its Asn1Codec.MailException as IPWorksException. ProxyList
 * stores raw configurations in the IList it is given. It unwraps Proxy arguments on the way in and
 * builds a fresh Proxy wrapper on every read, so two reads of one slot give distinct Proxy objects
 * over the same configuration. ProxyEnumerator and the non-generic enumerator apply the same Wrap
 * step during iteration.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;

namespace nsoftware.IPWorks {
  public class Proxy: ICloneable, IDisposable, Asn1Codec.IDescriptiveProperties {
    /// <summary>
    /// Every property forwards to this configuration. Dispose resets it to null, after which
    /// property access and Clone throw NullReferenceException, because only MailException is
    /// caught.
    /// </summary>
    private Asn1Codec.ProxyConfiguration obj;
    public Proxy() {
      this.obj = new Asn1Codec.ProxyConfiguration();
    }
    public Proxy(string server, int port) {
      this.obj = new Asn1Codec.ProxyConfiguration(server, port);
    }
    public Proxy(string server, int port, string user, string password) {
      this.obj = new Asn1Codec.ProxyConfiguration(server, port, user, password);
    }
    /// <summary>
    /// Wraps an existing configuration by reference, so changes made through this Proxy reach
    /// whoever else holds that configuration, such as the list it was read from.
    /// </summary>
    internal Proxy(Asn1Codec.ProxyConfiguration obj) {
      this.obj = obj;
    }
    /// <summary>
    /// Hands back the held configuration itself; ProxyList uses it to store and compare the
    /// underlying objects rather than the wrappers.
    /// </summary>
    internal Asn1Codec.ProxyConfiguration Unwrap() {
      return this.obj;
    }
    /// <summary> The procedure to use when authenticating to the proxy server. </summary>
    [DefaultValue(ProxyAuthSchemes.authBasic)]
    public ProxyAuthSchemes AuthScheme {
      // The stored integer is cast to the enum without a range check, so an unknown code yields an
      // unnamed ProxyAuthSchemes value instead of an exception. DefaultValue only informs
      // designers and does not initialize the setting.
      get {
        try {
          return (ProxyAuthSchemes)obj.GetAuthScheme();
        } catch(Asn1Codec.MailException e) {
          throw new IPWorksException(e);
        }
      }
      set {
        try {
          obj.SetAuthScheme((int)value);
        } catch(Asn1Codec.MailException e) {
          throw new IPWorksException(e);
        }
      }
    }
    /// <summary> Determines whether to detect the proxy (on a per-URL basis) from the operating system, or not. </summary>
    [DefaultValue(false)]
    public bool AutoDetect {
      get {
        try {
          return obj.GetAutomaticDetection();
        } catch(Asn1Codec.MailException e) {
          throw new IPWorksException(e);
        }
      }
      set {
        try {
          obj.SetAutomaticDetection(value);
        } catch(Asn1Codec.MailException e) {
          throw new IPWorksException(e);
        }
      }
    }
    /// <summary> This property contains the proxy authentication password. </summary>
    [DefaultValue("")]
    public string Password {
      get {
        try {
          return obj.GetPassword();
        } catch(Asn1Codec.MailException e) {
          throw new IPWorksException(e);
        }
      }
      set {
        try {
          obj.SetPassword(value);
        } catch(Asn1Codec.MailException e) {
          throw new IPWorksException(e);
        }
      }
    }
    /// <summary> This property is used to indicate the port of the proxy server. </summary>
    [DefaultValue(80)]
    public int Port {
      get {
        try {
          return obj.GetPort();
        } catch(Asn1Codec.MailException e) {
          throw new IPWorksException(e);
        }
      }
      set {
        try {
          obj.SetPort(value);
        } catch(Asn1Codec.MailException e) {
          throw new IPWorksException(e);
        }
      }
    }
    /// <summary> This property contains the IP address or the DNS name of the proxy server. </summary>
    [DefaultValue("")]
    public string Server {
      get {
        try {
          // Server maps onto the configuration's host accessors.
          return obj.GetHost();
        } catch(Asn1Codec.MailException e) {
          throw new IPWorksException(e);
        }
      }
      set {
        try {
          obj.SetHost(value);
        } catch(Asn1Codec.MailException e) {
          throw new IPWorksException(e);
        }
      }
    }
    /// <summary> This property contains the SSL mode to use when communicating with the proxy. </summary>
    [DefaultValue(ProxySSLTypes.psAutomatic)]
    public ProxySSLTypes SSL {
      get {
        try {
          // SSL is kept in the configuration's auth-level slot as a plain integer, cast in both
          // directions.
          return (ProxySSLTypes)obj.GetAuthLevel();
        } catch(Asn1Codec.MailException e) {
          throw new IPWorksException(e);
        }
      }
      set {
        try {
          obj.SetAuthLevel((int)value);
        } catch(Asn1Codec.MailException e) {
          throw new IPWorksException(e);
        }
      }
    }
    /// <summary> This property is used to specify the proxy authentication user name. </summary>
    [DefaultValue("")]
    public string User {
      get {
        try {
          return obj.GetUserName();
        } catch(Asn1Codec.MailException e) {
          throw new IPWorksException(e);
        }
      }
      set {
        try {
          obj.SetUserName(value);
        } catch(Asn1Codec.MailException e) {
          throw new IPWorksException(e);
        }
      }
    }
    /// <summary>
    /// Disposes the configuration only when it implements IDisposable. For a Proxy read from a
    /// ProxyList, that configuration is the list's own element, shared with every other wrapper
    /// over it.
    /// </summary>
    public void Dispose() {
      if (obj != null && obj is System.IDisposable)
        ((System.IDisposable)obj).Dispose();
      obj = null;
    }
    /// <summary>
    /// Wraps the configuration's own Clone result, so how much gets duplicated depends on
    /// ProxyConfiguration.Clone.
    /// </summary>
    public object Clone() {
      return new Proxy((Asn1Codec.ProxyConfiguration)obj.Clone());
    }
    [EditorBrowsable(EditorBrowsableState.Never)]
    public string[] GetDescriptiveProps() {
      // Forwards to the configuration when it supports descriptive properties; otherwise it
      // reports none by returning an empty array.
      if (obj is Asn1Codec.IDescriptiveProperties)
        return ((Asn1Codec.IDescriptiveProperties)obj).GetDescriptiveProps();
      else
        return new string[0];
    }
    [EditorBrowsable(EditorBrowsableState.Never)]
    public bool GetShouldSerialize() {
      // False unless the configuration supports descriptive properties and itself asks to be
      // serialized.
      return obj is Asn1Codec.IDescriptiveProperties && ((Asn1Codec.IDescriptiveProperties)obj).GetShouldSerialize();
    }
  }
  /// <summary>
  /// The readOnly flag guards only the mutating members. Indexing, Contains and IndexOf are allowed
  /// either way, and changes made to the backing list elsewhere still show through.
  /// </summary>
  public sealed class ProxyList : ICloneable, IList<Proxy>, ICollection<Proxy>, IEnumerable<Proxy>, IEnumerable, IList, ICollection {
    /// <summary>
    /// Holds raw configurations, not Proxy wrappers. This is the caller's list, kept by reference
    /// rather than copied.
    /// </summary>
    private IList m_List;
    private bool readOnly;
    internal ProxyList(IList list, bool readOnly) {
      this.m_List = list;
      this.readOnly = readOnly;
    }
    public void Add(Proxy value) {
      if (readOnly)
        throw new NotSupportedException("Operation prohibited: list is read-only.");
      this.m_List.Add(this.UnwrapHelper(value));
    }
    public bool Contains(Proxy value) {
      return this.m_List.Contains(this.UnwrapHelper(value));
    }
    public int IndexOf(Proxy value) {
      return this.m_List.IndexOf(this.UnwrapHelper(value));
    }
    public void Insert(int index, Proxy value) {
      if (readOnly)
        throw new NotSupportedException("Operation prohibited: list is read-only.");
      this.m_List.Insert(index, this.UnwrapHelper(value));
    }
    public bool Remove(Proxy value) {
      if (readOnly)
        throw new NotSupportedException("Operation prohibited: list is read-only.");
      // Checks membership first so that the result reports whether anything was removed. With [A,
      // B], Remove(B) returns true and leaves [A], while Remove(C) returns false and changes
      // nothing.
      bool hasValue = m_List.Contains(this.UnwrapHelper(value));
      this.m_List.Remove(this.UnwrapHelper(value));
      return hasValue;
    }
    /// <summary>
    /// Uses the typed enumerator, whose items are already Proxy wrappers, so WrapHelper returns
    /// them unchanged. Copying stops silently at the end of the array: five items copied from index
    /// 1 into a length-3 array fill slots 1 and 2 with items 0 and 1.
    /// </summary>
    public void CopyTo(Proxy[] array, int index) {
      IEnumerator enumerator = this.GetEnumerator();
      while (enumerator.MoveNext() && index < array.Length)
        array.SetValue(this.WrapHelper(enumerator.Current), index++);
    }
    public IEnumerator<Proxy> GetEnumerator() {
      return new ProxyEnumerator(this.m_List.GetEnumerator(), new Asn1Codec.ObjectTransform(Wrap));
    }
    /// <summary>
    /// Returns the position reported by the backing list's Add.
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
        // A null slot comes back as null. Any non-null element must be a configuration or a Proxy,
        // or the cast in Wrap throws InvalidCastException.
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
    /// Enumerates the backing list directly and wraps each raw configuration, with the same
    /// stop-at-array-end rule as the typed overload.
    /// </summary>
    public void CopyTo(Array array, int index) {
      IEnumerator enumerator = this.m_List.GetEnumerator();
      while (enumerator.MoveNext() && index < array.Length)
        array.SetValue(this.WrapHelper(enumerator.Current), index++);
    }
    /// <summary>
    /// Passes an existing Proxy through and wraps anything else as a new Proxy, so every read of a
    /// configuration produces a fresh wrapper.
    /// </summary>
    private static object Wrap(object o) {
      return o is Proxy ? o : new Proxy((Asn1Codec.ProxyConfiguration)o);
    }
    /// <summary>
    /// Accepts either a raw configuration or a Proxy; any other type fails the cast with
    /// InvalidCastException.
    /// </summary>
    private static object Unwrap(object o) {
      return o is Asn1Codec.ProxyConfiguration ? o : ((Proxy)o).Unwrap();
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
    /// Adds a clone of each element rather than the element itself. Each Add still enforces this
    /// list's read-only flag, so a read-only list throws on the first item, while an empty source
    /// adds nothing and does not throw.
    /// </summary>
    public void AddRange(ProxyList coll) {
      foreach (Proxy x in coll)
        this.Add((Proxy)x.Clone());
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
    public Proxy this[int index] {
      get {
        return (Proxy)this.WrapHelper(this.m_List[index]);
      }
      set {
        if (readOnly)
          throw new NotSupportedException("Operation prohibited: list is read-only.");
        // Stores the unwrapped configuration, so the Proxy passed in keeps pointing at the same
        // object the list now holds.
        this.m_List[index] = this.UnwrapHelper(value);
      }
    }
    IEnumerator IEnumerable.GetEnumerator() {
      // The non-generic path builds Asn1Codec.WrappingEnumerator instead of ProxyEnumerator, but
      // supplies the same Wrap transform.
      return new Asn1Codec.WrappingEnumerator(this.m_List.GetEnumerator(), new Asn1Codec.ObjectTransform(Wrap));
    }
    /// <summary>
    /// Builds a new backing list from each element's cloned configuration and keeps the read-only
    /// flag, so a clone of a read-only list is read-only too.
    /// </summary>
    public object Clone() {
      Support.ObjectList cloned = new Support.ObjectList();
      for (int i = 0; i < this.Count; i++)
        cloned.Add(UnwrapHelper(this[i].Clone()));
      return new ProxyList(cloned, this.readOnly);
    }
  }
  /// <summary>
  /// The same pass-through adapter the list uses. Current wraps each raw element on every read, and
  /// Dispose only releases the reference, so later calls throw NullReferenceException.
  /// </summary>
  public class ProxyEnumerator : System.Collections.Generic.IEnumerator<Proxy>, System.Collections.IEnumerator, System.IDisposable {
    private System.Collections.IEnumerator m_Enumerator;
    private Asn1Codec.ObjectTransform Wrap;
    internal ProxyEnumerator(System.Collections.IEnumerator enumerator, Asn1Codec.ObjectTransform wrap) {
      this.m_Enumerator = enumerator;
      this.Wrap = wrap;
    }
    protected object WrapHelper(object o) {
      if (o != null)
        return this.Wrap(o);
      return null;
    }
    public Proxy Current {
      get {
        return (Proxy)this.WrapHelper(this.m_Enumerator.Current);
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
