/*
 * Exposes a connection handle, and collections of such handles, through thin wrapper types.
 * Connection keeps a ClientConnection in obj and forwards each property and Set method to it. Any
 * MailException becomes an IPWorksException, and other exceptions pass through unchanged.
 * ConnectionMap and ConnectionList unwrap a Connection to its ClientConnection when it is stored,
 * and wrap stored values back into a Connection when they are read. As a result, each read of a
 * ClientConnection entry builds a new wrapper around the same inner object. The two enumerator
 * classes do this wrapping lazily on each read of Current, through the ObjectTransform delegate
 * the collection passes in.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.Remoting;
using System.Diagnostics.CodeAnalysis;
using System.ComponentModel;
using Asn1Codec;
using Support;

namespace nsoftware.IPWorks {
  /// <summary>
  /// The Connection type is used to track individual connections.
  /// </summary>
  public class Connection:ICloneable,IDisposable,IDescriptiveProperties {
    /// <summary>
    /// The single inner object every member reads or writes through; Dispose sets it to null.
    /// </summary>
    private ClientConnection obj;

    /// <summary>
    /// Keeps the given reference rather than copying it; instances are built here by Clone and by
    /// the Wrap helpers of the collection classes.
    /// </summary>
    internal  Connection(ClientConnection obj) {
      this.obj = obj;
    }

     /// <summary>
     /// Hands back the very object this wrapper holds, which is how the collections store the inner
     /// ClientConnection instead of the wrapper.
     /// </summary>
     internal ClientConnection Unwrap() {
      return obj;
    }

    /// <summary>
    /// Controls whether new data will be accepted.
    /// </summary>
    [DefaultValue(true)]
    public bool AcceptData {
      get {
        // Pattern used by every property and Set method below: only MailException is caught, and
        // it is passed to the IPWorksException constructor; any other exception type reaches the
        // caller as is.
        try {
          return obj.IsAutoRead();
        }catch(MailException ex) {
          throw new IPWorksException(ex);
        }
      }
      set {
        try {
          obj.SetAutoRead(value);
        }catch(MailException ex) {
          throw new IPWorksException(ex);
        }
      }
    }
    /// <summary>
    /// The number of bytes sent.
    /// </summary>
    [DefaultValue(0)]
    public int BytesSent {
      get {
        try {
          return obj.GetBytesSent();
        }catch(MailException ex) {
          throw new IPWorksException(ex);
        }
      }
    }
    /// <summary>
    /// The cast has no type check, so the inner object must implement IDisposable; clearing obj
    /// afterwards makes a second Dispose call do nothing.
    /// </summary>
    public void Dispose() {
     if (obj  != null)
       ((IDisposable)obj).Dispose();
      obj = null;
    }
    /// <summary>
    /// Determines if the connection is established.
    /// </summary>
    [DefaultValue(false)]
    public bool Connected {
      get {
        try {
          // Reading and writing go to different calls on obj: the getter asks IsConnected2, while
          // the setter passes the requested state to ConnectInternal, so assigning true or false
          // acts on the inner object rather than storing a flag here.
          return obj.IsConnected2();
        }catch(MailException ex) {
          throw new IPWorksException(ex);
        }
      }
        set {
        try {
          obj.ConnectInternal(value);
        }catch(MailException ex) {
          throw new IPWorksException(ex);
        }
      }
    }
    /// <summary>
    /// The unique Id of this connection.
    /// </summary>
    [DefaultValue("")]
    public string ConnectionId {
      get {
        try {
          return obj.GetConnectionId();
        }catch(MailException ex) {
          throw new IPWorksException(ex);
        }
      }
    }
    /// <summary>
    /// The data to send.
    /// </summary>
    public byte[] DataToSendB {
     // The array is cloned before it is passed on, so later edits by the caller to the same array
     // do not change the bytes handed over; null is passed on as null. There is no getter, and
     // each assignment calls SendBytesChecked.
     set {try { obj.SendBytesChecked(value==null?(byte[])null:(byte[])value.Clone());} 
         catch(MailException ex) {throw new IPWorksException(ex);}
      }
    }
    /// <summary>
    /// The data to send.
    /// </summary>
    public string DataToSend {
     // The text is turned into bytes with obj's own encoding, so the same string can produce
     // different bytes depending on that setting.
     set {try { obj.SendBytesChecked(TextCodec.GetBytes(value, obj.GetEncoding()));} 
         catch(MailException ex) {throw new IPWorksException(ex);}
      }
    }

    /// <summary>
    /// Passes the caller's array, offset and length straight to WriteBytes, with no clone and no
    /// range check at this layer, unlike DataToSendB.
    /// </summary>
    public void SetDataToSend(byte[] dataToSend,int offset,int length) {
      try {
        obj.WriteBytes(dataToSend,offset,length);
      }catch(MailException ex) {
        throw new IPWorksException(ex);
      }
    }

    /// <summary>
    /// A string of characters to terminate a line (e.g. CRLF).
    /// </summary>
    public byte[] EOLB {
      get {
        try {
          // Returns the array obj gives back, without cloning it here.
          return obj.GetCustomData();
        }catch(MailException ex) {
          throw new IPWorksException(ex);
        }
      }
      set {
        try {
          obj.SetCustomData(value==null?(byte[])null:(byte[])value.Clone());
        }catch(MailException ex) {
          throw new IPWorksException(ex);
        }
      }
    }
    /// <summary>
    /// A string of characters to terminate a line (e.g. CRLF).
    /// </summary>
    public string EOL {
      get {
        try {
          // EOL and EOLB both go through GetCustomData and SetCustomData, so they are two views of
          // one stored value: setting either one changes what the other returns, and the text form
          // is decoded with obj's encoding.
          return TextCodec.GetString(obj.GetCustomData(), obj.GetEncoding());
        }catch(MailException ex) {
          throw new IPWorksException(ex);
        }
      }
      set {
        try {
          obj.SetCustomData(TextCodec.GetBytes(value, obj.GetEncoding()));
        }catch(MailException ex) {
          throw new IPWorksException(ex);
        }
      }
    }

    public void SetEOL(byte[] EOL,int offset,int length) {
      try {
        // Stores only the given slice as the line terminator through SetCustomDataRange, with no
        // clone here.
        obj.SetCustomDataRange(EOL,offset,length);
      }catch(MailException ex) {
        throw new IPWorksException(ex);
      }
    }

    /// <summary>
    /// Gets/sets Timeout in seconds.
    /// </summary>
    [DefaultValue(0)]
    public int IdleTimeout {
      get {
        try {
          // IdleTimeout and Timeout are read from and written to different members of obj (the
          // interval and the timeout count).
          return obj.GetInterval();
        }catch(MailException ex) {
          throw new IPWorksException(ex);
        }
      }
        set {
        try {
          obj.SetInterval(value);
        }catch(MailException ex) {
          throw new IPWorksException(ex);
        }
      }
    }
    /// <summary>
    /// Determines the local address that is bound to the connection.
    /// </summary>
    [DefaultValue("")]
    public string LocalAddress {
      get {
        try {
          // The value comes from GetDisplayName; there is no setter, so it can only change inside
          // obj.
          return obj.GetDisplayName();
        }catch(MailException ex) {
          throw new IPWorksException(ex);
        }
      }
    }
    /// <summary>
    /// The maximum size of the read buffer.
    /// </summary>
    [DefaultValue(2048)]
    public int MaxLineLength {
      get {
        try {
          return obj.GetMaxLineLength();
        }catch(MailException ex) {
          throw new IPWorksException(ex);
        }
      }
        set {
        try {
          obj.SetMaxLineLength(value);
        }catch(MailException ex) {
          throw new IPWorksException(ex);
        }
      }
    }
    /// <summary>
    /// True if the connection is available for sending.
    /// </summary>
    [DefaultValue(false)]
    public bool ReadyToSend {
      get {
        try {
          return obj.IsReadyToSend();
        }catch(MailException ex) {
          throw new IPWorksException(ex);
        }
      }
    }
    /// <summary>
    /// The length of each firing ofData event.
    /// </summary>
    [DefaultValue(0)]
    public int RecordLength {
      get {
        try {
          return obj.GetBlockSize();
        }catch(MailException ex) {
          throw new IPWorksException(ex);
        }
      }
        set {
        try {
          obj.SetBlockSize(value);
        }catch(MailException ex) {
          throw new IPWorksException(ex);
        }
      }
    }
    /// <summary>
    /// The IP address of the remote host.
    /// </summary>
    [DefaultValue("")]
    public string RemoteHost {
      get {
        try {
          return obj.GetRemoteHost();
        }catch(MailException ex) {
          throw new IPWorksException(ex);
        }
      }
    }
    /// <summary>
    /// The port for newly accepted remote connections.
    /// </summary>
    [DefaultValue(0)]
    public int RemotePort {
      get {
        try {
          return obj.GetRemotePort();
        }catch(MailException ex) {
          throw new IPWorksException(ex);
        }
      }
    }
    /// <summary>
    /// When set to true, implements single-line text operation.
    /// </summary>
    [DefaultValue(false)]
    public bool SingleLineMode {
      get {
        try {
          return obj.GetSingleLineMode();
        }catch(MailException ex) {
          throw new IPWorksException(ex);
        }
      }
        set {
        try {
          obj.SetSingleLineMode(value);
        }catch(MailException ex) {
          throw new IPWorksException(ex);
        }
      }
    }
    /// <summary>
    /// A timeout for the component.
    /// </summary>
    [DefaultValue(0)]
    public int Timeout {
      get {
        try {
          return obj.GetTimeoutCount();
        }catch(MailException ex) {
          throw new IPWorksException(ex);
        }
      }
        set {
        try {
          obj.SetTimeoutCount(value);
        }catch(MailException ex) {
          throw new IPWorksException(ex);
        }
      }
    }
    /// <summary>
    /// The stream for uploading data.
    /// </summary>
    public System.IO.Stream UploadStream {
      set {
        try {
          // The stream is adapted with StreamAdapter.FromStream and handed to ProcessPacket at the
          // moment of assignment; this wrapper keeps no reference to it, and there is no getter.
          obj.ProcessPacket(StreamAdapter.FromStream(value));
        }catch(MailException ex) {
          throw new IPWorksException(ex);
        } 
      }
    }
    /// <summary>
    /// This field is reserved for future use.
    /// </summary>
    public byte[] UserDataB {
      get {
        try {
          // UserDataB and UserData follow the same pattern as EOLB and EOL, sharing obj's payload:
          // the byte setter clones its input, and the string forms use obj's encoding.
          return obj.GetPayload();
        }catch(MailException ex) {
          throw new IPWorksException(ex);
        }
      }
      set {
        try {
          obj.SetPayload(value==null?(byte[])null:(byte[])value.Clone());
        }catch(MailException ex) {
          throw new IPWorksException(ex);
        }
      }
    }
    /// <summary>
    /// This field is reserved for future use.
    /// </summary>
    public string UserData {
      get {
        try {
          return TextCodec.GetString(obj.GetPayload(), obj.GetEncoding());
        }catch(MailException ex) {
          throw new IPWorksException(ex);
        }
      }
      set {
        try {
          obj.SetPayload(TextCodec.GetBytes(value, obj.GetEncoding()));
        }catch(MailException ex) {
          throw new IPWorksException(ex);
        }
      }
    }

    public void SetUserData(byte[] userData,int offset,int length) {
      try {
        // Passes a slice of the caller's array through SetPayloadSegment without cloning it here.
        obj.SetPayloadSegment(userData,offset,length);
      }catch(MailException ex) {
        throw new IPWorksException(ex);
      }
    }

    public object Clone() {
      // Wraps the result of obj.Clone() rather than obj itself, so the new Connection does not
      // hold this wrapper's reference; it throws NullReferenceException once Dispose has cleared
      // obj.
      return new Connection((ClientConnection)obj.Clone());
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    public string[] GetDescriptiveProps() {
      // Delegates only when obj implements IDescriptiveProperties; otherwise, including after
      // Dispose when obj is null, an empty array comes back.
      if (obj is IDescriptiveProperties)
        return ((IDescriptiveProperties)obj).GetDescriptiveProps();
      else
        return new string[0];
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    public bool GetShouldSerialize() {
      // Same type test as above; a null or non-implementing obj gives false.
      if (obj is IDescriptiveProperties)
        return ((IDescriptiveProperties)obj).GetShouldSerialize();
      else
        return false;
    }

  }

  /// <summary>
  /// Generic dictionary view over the non-generic IDictionary given to the constructor. That
  /// dictionary is used directly, not copied, so changes made through this view and changes made to
  /// the underlying dictionary are seen by both.
  /// </summary>
  public sealed class ConnectionMap:ICloneable, IDictionary<object,Connection>
  {
    private IDictionary map;

    // IDictionary<object,Connection>
    public void Add(object key,Connection value) {
      // Stores the inner ClientConnection rather than the wrapper, or null for a null value; how
      // duplicate keys are handled is up to the underlying dictionary.
      map.Add(key, UnwrapHelper(value));
    }
    public void Add(KeyValuePair<object, Connection> item) {
      Add(item.Key, item.Value);
    }
    public bool ContainsKey(object key) {
      return map.Contains(key);
    }
    public bool Contains(KeyValuePair<object, Connection> item) {
      return map.Contains(item.Key);
    }
    public ICollection<object> Keys {
      get {
        return new NativeKeyCollection(map.Keys, true);//readonly
      }
    }
    public bool Remove(object key) {
      // IDictionary.Remove returns nothing, so the key's presence is tested first to produce the
      // result; removing an absent key still calls map.Remove and returns false.
      bool exists = ContainsKey(key);
      map.Remove(key);
      return exists;
    }
    public bool TryGetValue(object key, out Connection value) {
      bool exists = ContainsKey(key);
      // The value is read through the indexer even when the key is absent, so out receives
      // whatever map returns for a missing key, wrapped if not null; with a Hashtable that is
      // null, giving value null and a false result.
      value = (Connection)this[key];
      return exists;
    }

    public void CopyTo(KeyValuePair<object,Connection>[] array,int index) {
      // Walks the generic enumerator so each pair carries a wrapped Connection, writing at index,
      // index+1 and onward; there is no bounds check here, so an array that is too short makes
      // SetValue throw.
      foreach(KeyValuePair<object, Connection> item in (IEnumerable<KeyValuePair<object, Connection>>) this) {
        array.SetValue(item, index++);
      }
    }

    public bool Remove(KeyValuePair<object, Connection> item) {
      bool exists = ContainsKey(item.Key);
      map.Remove(item.Key);
      return exists;
    }

    IEnumerator<KeyValuePair<object, Connection>> IEnumerable<KeyValuePair<object, Connection>>.GetEnumerator() {
      return new ConnectionMapEnumerator(map.GetEnumerator(),new ObjectTransform(Wrap));
    }

    public ICollection<Connection> Values {
      get {
        // ConnectionList copies map.Values into its own ArrayList, so the result is a snapshot:
        // later changes to the map do not appear in a collection already returned, and the true
        // flag makes its mutators throw.
        return new ConnectionList(map.Values,true);//readonly
      }
    }

    //IEnumerable
    public IEnumerator GetEnumerator() {
      // The non-generic enumerator is a different type from the generic one, but both receive the
      // same Wrap transform.
      return new NativeMapEnumerator(map.GetEnumerator(), new ObjectTransform(Wrap));
    }

    internal ConnectionMap(IDictionary map) {
      this.map = map;
    }

   /// <summary>
   /// Returns a Connection unchanged and wraps any other value as a ClientConnection. The map can
   /// therefore hold either form; Clone below fills its Hashtable with Connection objects, and a
   /// value of any other type makes the cast throw InvalidCastException.
   /// </summary>
   private static object Wrap(object o) {
      if (o is Connection)
        return o;
      else
        return new Connection((ClientConnection)o);
    }

    /// <summary>
    /// The inverse of Wrap; a Connection whose obj was cleared by Dispose unwraps to null.
    /// </summary>
    private static object Unwrap(object o) {
      if (o is ClientConnection)
        return o;
      else
        return ((Connection)o).Unwrap();
    }

    /// <summary>
    /// The null-guarded forms let a null value be stored and read back as null instead of being
    /// passed to Wrap or Unwrap.
    /// </summary>
    private object WrapHelper(object o) {
      if (o != null)
        return Wrap(o);
      else
        return null;
    }

    private object UnwrapHelper(object o) {
      if (o != null)
        return Unwrap(o);
      else
        return null;
    }
    //ICollection<KeyValuePair<object,Connection>>
    public void Clear() {
      map.Clear();
    }

    public bool IsReadOnly {
      get { return map.IsReadOnly; }
    }

    //IDictionary<object,Connection>
    public Connection this[object key] {
      // A new Connection is built on each read of a ClientConnection value, so two reads of the
      // same key compare unequal by reference.
      get { return (Connection)WrapHelper(map[key]); }

      set {
        map[key] = UnwrapHelper(value); 
      }
    }

    //IDictionary
    //ICollection
    public int Count {[MethodImpl(MethodImplOptions.Synchronized)] get {return map.Count;} }

    //ICloneable
    public object Clone() {
      // Keys are shared with this map, while each value is a new Connection from Connection.Clone.
      // These are stored in the Hashtable as is, without unwrapping, and Wrap later returns them
      // unchanged. A null value makes the Clone call throw.
      Hashtable l = new Hashtable();
      IEnumerator enumerator = Keys.GetEnumerator();
      while(enumerator.MoveNext()) {
        object key = enumerator.Current;
        l.Add(key,((Connection)this[key]).Clone());
    }
      return new ConnectionMap(l);
    }
  }

  /// <summary>
  /// A collection of Connection.
  /// </summary>
  public sealed class ConnectionList:ICollection<Connection>
  {
    private IList m_List;
    private bool readOnly;

    /// <summary>
    /// Copies the source into a new ArrayList, so this list does not follow later changes to the
    /// collection it came from; readOnly is fixed for the life of the instance.
    /// </summary>
    internal ConnectionList(ICollection list,bool readOnly)
    {
      m_List = new ArrayList(list);
      this.readOnly = readOnly;
    }

    //IList<Connection>
    public void Add(Connection value) {
      if (readOnly) {
        throw new NotSupportedException("Operation prohibited: list is read-only.");
      }
      m_List.Add(UnwrapHelper(value));
    }

    public bool Contains(Connection value) {
      // The comparison uses the inner ClientConnection, and ArrayList.Contains uses Equals, so a
      // different Connection wrapper around the same object is still found.
      return m_List.Contains(UnwrapHelper(value));
    }

    public bool Remove(Connection value) {
      if (readOnly) {
        throw new NotSupportedException("Operation prohibited: list is read-only.");
      }
      // IList.Remove returns nothing, so presence is checked first; ArrayList removes only the
      // first matching element.
      bool exists = m_List.Contains(UnwrapHelper(value));
      m_List.Remove(UnwrapHelper(value));
      return exists;
    }

    public void CopyTo(Connection[] array, int index) {
      IEnumerator enumerator = GetEnumerator();
      // Stops when the array is full, so surplus items are left out without an error; the
      // enumerator already yields Connection objects, which pass through WrapHelper unchanged.
      while (enumerator.MoveNext() && index < array.Length) {
        array.SetValue(WrapHelper(enumerator.Current), index++);
      }
    }

    public IEnumerator<Connection> GetEnumerator() {
      return new ConnectionEnumerator(m_List.GetEnumerator(), new ObjectTransform(Wrap));
    }

    private static object Wrap(object o) {
      if (o is Connection) {
        return o;
      } else {
        return new Connection((ClientConnection)o);
      }
    }

    private static object Unwrap(object o) {
      if (o is ClientConnection) {
        return o;
      } else {
        return ((Connection)o).Unwrap();
      }
    }

    private object WrapHelper(object o) {
      if (o != null) {
        return Wrap(o);
      } else {
        return null;
      }
    }

    private object UnwrapHelper(object o) {
      if (o != null) {
        return Unwrap(o);
      } else {
        return null;
      }
    }

    //ICollection<Connection>
    public int Count {[MethodImpl(MethodImplOptions.Synchronized)] get {return m_List.Count;} }

    public void Clear() {
      if (readOnly)
      {
        throw new NotSupportedException("Operation prohibited: list is read-only.");
      }
      m_List.Clear();
    }

    public bool IsReadOnly {[MethodImpl(MethodImplOptions.Synchronized)] get {return readOnly;} }

    //IEnumerable
    IEnumerator IEnumerable.GetEnumerator() {
      // The non-generic path uses WrappingEnumerator, while the generic one uses
      // ConnectionEnumerator; both wrap with the same static Wrap.
      return new WrappingEnumerator(m_List.GetEnumerator(), new ObjectTransform(Wrap));
    }
  }

  /// <summary>
  /// A collection of Connection.
  /// </summary>
  public class ConnectionEnumerator:IEnumerator<Connection>
  {
    /// <summary>
    /// The source enumerator, plus the transform that turns each raw item into a Connection when
    /// Current is read.
    /// </summary>
    private IEnumerator m_Enumerator;
    private ObjectTransform Wrap;

    internal ConnectionEnumerator(IEnumerator enumerator,ObjectTransform wrap)
    {
      m_Enumerator = enumerator;
      Wrap = wrap;
    }

  protected object WrapHelper(object o) {
      if (o != null) {
        return Wrap(o);
      } else {
        return null;
      }
    }

    public Connection Current {
        // The Synchronized attribute locks on this enumerator instance; each read wraps the raw
        // item again, giving a new Connection for a ClientConnection item.
        [MethodImpl(MethodImplOptions.Synchronized)]
          get { return (Connection)WrapHelper(m_Enumerator.Current);}
    }

    object IEnumerator.Current {
        get { return WrapHelper(m_Enumerator.Current);}
    }

    public bool MoveNext()
    {
      return m_Enumerator.MoveNext();
    }

    public void Reset()
    {
      m_Enumerator.Reset();
    }

    public void Dispose() {
      // Only drops the reference; the source enumerator is not disposed.
      m_Enumerator = null;
    }
}

  /// <summary>
  /// A collection of Connection.
  /// </summary>
  public class ConnectionMapEnumerator:IEnumerator<KeyValuePair<object,Connection>>
  {
    private IEnumerator m_Enumerator;
    private ObjectTransform Wrap;

    internal ConnectionMapEnumerator(IEnumerator enumerator,ObjectTransform wrap)
    {
      m_Enumerator = enumerator;
      Wrap = wrap;
    }

  protected object WrapHelper(object o) {
      if (o != null) {
        return Wrap(o);
      } else {
        return null;
      }
    }

    /// <summary>
    /// The source enumerator must yield DictionaryEntry items, as IDictionary enumerators do, or
    /// the cast throws. The key passes through unchanged and only the value is wrapped.
    /// </summary>
    public KeyValuePair<object, Connection> Current {
        [MethodImpl(MethodImplOptions.Synchronized)]
          get { DictionaryEntry entry =  (DictionaryEntry)m_Enumerator.Current;
                    return new KeyValuePair<object,Connection>(entry.Key, (Connection)WrapHelper(entry.Value));}
    }

    object IEnumerator.Current {
        // The non-generic Current returns just the wrapped value, not a pair, so callers using
        // this path do not see the key.
        get { DictionaryEntry entry =  (DictionaryEntry)m_Enumerator.Current;
                  return WrapHelper(entry.Value);
        }
    }

    public bool MoveNext()
    {
      return m_Enumerator.MoveNext();
    }

    public void Reset()
    {
      m_Enumerator.Reset();
    }

    public void Dispose() {
      m_Enumerator = null;
    }
}
}
