/*
 * HTTPCookie exposes a cookie held in an Asn1Codec.NativeHttpCookie, forwarding every property
 * read, and the Name and Value writes, straight to that object. HTTPCookieList presents an IList
 * of NativeHttpCookie objects as a typed list. It unwraps values on the way in and builds a new
 * HTTPCookie for each item read out, and HTTPCookieEnumerator applies the same wrapping during
 * iteration. A read-only flag fixed at construction makes every mutating list call throw
 * NotSupportedException.
 */
namespace nsoftware.BribeNex {
	using System;
	using System.ComponentModel;
	using System.Collections;

	/// <summary>
	/// HTTP Cookie Information.
	/// </summary>
	public class HTTPCookie : System.ICloneable, System.IDisposable, Asn1Codec.IDescriptiveProperties {
		/// <summary>
		/// The wrapped cookie, which every property uses directly. It is shared with any list that
		/// stores it and is set to null by Dispose.
		/// </summary>
		private Asn1Codec.NativeHttpCookie obj;

		public HTTPCookie() {
			obj = new Asn1Codec.NativeHttpCookie();
		}

		/// <summary>
		/// Passes name and value to the wrapped cookie's constructor; the remaining fields are left
		/// as that constructor sets them.
		/// </summary>
		public HTTPCookie(string name, string value) {
			obj = new Asn1Codec.NativeHttpCookie(name, value);
		}

		/// <summary>
		/// Wraps an existing cookie without copying it. HTTPCookieList.Wrap uses this, so list
		/// items act as live views of stored cookies.
		/// </summary>
		internal HTTPCookie(Asn1Codec.NativeHttpCookie obj) {
			this.obj = obj;
		}

		/// <summary>
		/// Returns the wrapped object itself, which is what HTTPCookieList stores.
		/// </summary>
		internal Asn1Codec.NativeHttpCookie Unwrap() {
		  return obj;
		}

		/// <summary>
		///   Cookie Domain.
		/// </summary>
		
		[DefaultValue("")]
		public string Domain {
			// Domain, Expiration, Path and Secure have no setter on this wrapper; only Name and
			// Value can be changed here. Only Asn1Codec.MailException is converted to
			// BribeNexException; other exceptions pass through.
			get {
				try {
					return obj.GetDomain();
				}
				catch (Asn1Codec.MailException e) { throw new BribeNexException(e); }
			}
		}

		/// <summary>
		///   Cookie expiration.
		/// </summary>
		
		[DefaultValue("")]
		public string Expiration {
			get {
				try {
					return obj.GetExpiration();
				}
				catch (Asn1Codec.MailException e) { throw new BribeNexException(e); }
			}
		}

		/// <summary>
		///   Cookie name.
		/// </summary>
		
		[DefaultValue("")]
		public string Name {
			get {
				try {
					return obj.GetName();
				}
				catch (Asn1Codec.MailException e) { throw new BribeNexException(e); }
			}
			set {
				try {
					obj.SetName(value);
				}
				catch (Asn1Codec.MailException e) { throw new BribeNexException(e); }
			}
		}

		/// <summary>
		///   Cookie path
		/// </summary>
		
		[DefaultValue("")]
		public string Path {
			get {
				try {
					return obj.GetPath();
				}
				catch (Asn1Codec.MailException e) { throw new BribeNexException(e); }
			}
		}

		/// <summary>
		///   Whether or not the cookie is marked with the Secure flag.
		/// </summary>
		
		[DefaultValue(false)]
		public bool Secure {
			get {
				try {
					return obj.GetSecure();
				}
				catch (Asn1Codec.MailException e) { throw new BribeNexException(e); }
			}
		}

		/// <summary>
		///   Cookie value.
		/// </summary>
		
		[DefaultValue("")]
		public string Value {
			get {
				try {
					return obj.GetValue();
				}
				catch (Asn1Codec.MailException e) { throw new BribeNexException(e); }
			}
			set {
				try {
					obj.SetValue(value);
				}
				catch (Asn1Codec.MailException e) { throw new BribeNexException(e); }
			}
		}


		/// <summary>
		/// This method is called when the instance is disposed.
		/// </summary>
		
		public void Dispose() {
			// Disposes the wrapped cookie only when it implements IDisposable. After obj is null,
			// the descriptive-property methods fall back to an empty array and false.
			if (obj != null && obj is System.IDisposable)
				((System.IDisposable) obj).Dispose();
			obj = null;
		}

		/// <summary>
		/// This method creates a copy of the instance.
		/// </summary>
		
		public object Clone() {
			// The copy wraps the result of the cookie's own Clone, so NativeHttpCookie.Clone
			// decides how deep the copy goes.
			return new HTTPCookie((Asn1Codec.NativeHttpCookie) obj.Clone());
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public string[] GetDescriptiveProps() {
			// Returns a new empty array, never null, when the wrapped object lacks the interface.
			if (obj is Asn1Codec.IDescriptiveProperties)
				return ((Asn1Codec.IDescriptiveProperties) obj).GetDescriptiveProps();
			return new string[0];
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public bool GetShouldSerialize() {
			return (obj is Asn1Codec.IDescriptiveProperties) && ((Asn1Codec.IDescriptiveProperties) obj).GetShouldSerialize();
		}
	}
	
	
	/// <summary>
	///   A (packed) collection of HTTPCookie.
	/// </summary>
	public sealed class HTTPCookieList : System.ICloneable, System.Collections.Generic.IList<HTTPCookie>, System.Collections.Generic.ICollection<HTTPCookie>, System.Collections.Generic.IEnumerable<HTTPCookie>, System.Collections.IEnumerable, System.Collections.IList, System.Collections.ICollection {
		/// <summary>
		/// Through this class the backing list only ever receives NativeHttpCookie objects or
		/// nulls, because every write passes through UnwrapHelper. It is kept by reference, not
		/// copied.
		/// </summary>
		private System.Collections.IList m_List;
		/// <summary>
		/// Checked only by this wrapper; code that holds m_List directly can still change it.
		/// </summary>
		private bool readOnly;

		internal HTTPCookieList(System.Collections.IList list, bool readOnly) {
			m_List = list;
			this.readOnly = readOnly;
		}
		
		public void Add(HTTPCookie value) {
			if (readOnly) {
				throw new System.NotSupportedException("Operation prohibited: list is read-only.");
			}
			m_List.Add(this.UnwrapHelper(value));
		}
		

		public bool Contains(HTTPCookie value) {
			return m_List.Contains(this.UnwrapHelper(value));
		}
		

		public int IndexOf(HTTPCookie value) {
			return m_List.IndexOf(this.UnwrapHelper(value));
		}
		

		public void Insert(int index, HTTPCookie value) {
			if (readOnly) {
				throw new System.NotSupportedException("Operation prohibited: list is read-only.");
			}
			m_List.Insert(index, this.UnwrapHelper(value));
		}
		

		/// <summary>
		/// Looks for the cookie before removing it, so the result is true only when it was present
		/// before the call.
		/// </summary>
		public bool Remove(HTTPCookie value) {
			if (readOnly) {
				throw new System.NotSupportedException("Operation prohibited: list is read-only.");
			}
			bool r = m_List.Contains(this.UnwrapHelper(value));
			m_List.Remove(this.UnwrapHelper(value));
			return r;
		}
		
		
		/// <summary>
		/// Stops at the end of the list or of the array, whichever comes first. Example: 3 items,
		/// array length 2, index 1 copies only item 0, into slot 1.
		/// </summary>
		public void CopyTo(HTTPCookie[] array, int index) {
			System.Collections.IEnumerator e = this.GetEnumerator();
			while (e.MoveNext() && index < array.Length) {
				array.SetValue(this.WrapHelper(e.Current), index++);
			}
		}
		
		
		public System.Collections.Generic.IEnumerator<HTTPCookie> GetEnumerator() 		{
			return new HTTPCookieEnumerator(m_List.GetEnumerator(), new Asn1Codec.ObjectTransform(HTTPCookieList.Wrap));
		}
		
		
		public int Add(object value) {
			if (readOnly) {
				throw new System.NotSupportedException("Operation prohibited: list is read-only.");
			}
			return m_List.Add(this.UnwrapHelper(value));
		}
		
		public bool Contains(object value) {
			return m_List.Contains(this.UnwrapHelper(value));
		}
		
		
		public int IndexOf(object value) {
			return m_List.IndexOf(this.UnwrapHelper(value));
		}
		
		
		public void Insert(int index, object value) {
			if (readOnly) {
				throw new System.NotSupportedException("Operation prohibited: list is read-only.");
			}
			m_List.Insert(index, this.UnwrapHelper(value));
		}
		
		object System.Collections.IList.this[int index] {
			get {
				return this.WrapHelper(m_List[index]);
			}
			set {
				if (readOnly) {
					throw new System.NotSupportedException("Operation prohibited: list is read-only.");
				}
				m_List[index] = this.UnwrapHelper(value);
			}
		}
		
	    
	    public void Remove(object value) {
			if (readOnly) {
				throw new System.NotSupportedException("Operation prohibited: list is read-only.");
			}
			m_List.Remove(this.UnwrapHelper(value));
		}
	    
	    
	    public void CopyTo(System.Array array, int index) {
			System.Collections.IEnumerator e = m_List.GetEnumerator();
			while (e.MoveNext() && index < array.Length) {
				array.SetValue(this.WrapHelper(e.Current), index++);
			}
	    }
	    
	    
	    /// <summary>
	    /// Returns an HTTPCookie unchanged and wraps a NativeHttpCookie in a new HTTPCookie, so
	    /// repeated reads of one index give distinct wrappers over the same cookie.
	    /// </summary>
	    private static object Wrap(object o) {
			if (o is HTTPCookie) {
				return o;
			}
			return new HTTPCookie((Asn1Codec.NativeHttpCookie) o);
		}
	    
	    /// <summary>
	    /// A NativeHttpCookie passes through, and anything else is cast to HTTPCookie; a wrong type
	    /// throws InvalidCastException.
	    /// </summary>
	    private static object Unwrap(object o) {
			if (o is Asn1Codec.NativeHttpCookie) {
				return o;
			}
			return ((HTTPCookie) o).Unwrap();
	    }
	    
	    private object WrapHelper(object o) {
			if (o != null) {
				return Wrap(o);
			}
	    	return null;
	    }
	    
	    private object UnwrapHelper(object o) {
			if (o != null) {
				return Unwrap(o);
			}
	    	return null;
	    }

		public int Count {
			get {
				return m_List.Count;
			}
		}
		
		int System.Collections.Generic.ICollection<HTTPCookie>.Count {
			get {
				return Count;
			}
		}
		
		int System.Collections.ICollection.Count {
			get {
				return Count;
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
		/// Adds clones so this list shares no cookies with coll. On a read-only list the first Add
		/// throws unless coll is empty.
		/// </summary>
		public void AddRange(HTTPCookieList coll) {
			foreach (HTTPCookie val in coll) {
				Add((HTTPCookie) val.Clone());
			}
		}
		
		
		/// <summary>
		/// The explicit IList and ICollection Clear members route here, so the read-only check
		/// applies through every interface.
		/// </summary>
		public void Clear() {
			if (readOnly) {
				throw new System.NotSupportedException("Operation prohibited: list is read-only.");
			}
			m_List.Clear();
		}
		
		void System.Collections.IList.Clear() {
			Clear();
		}
		
		void System.Collections.Generic.ICollection<HTTPCookie>.Clear() {
			Clear();
		}
		
				
		public bool IsFixedSize {
			get {
				return m_List.IsFixedSize;
			}
		}
		
		/// <summary>
		/// Reports the wrapper's flag rather than m_List.IsReadOnly.
		/// </summary>
		public bool IsReadOnly {
			get {
				return readOnly;
			}
		}
		
		bool System.Collections.Generic.ICollection<HTTPCookie>.IsReadOnly {
			get {
				return IsReadOnly;
			}
		}
		
		bool System.Collections.IList.IsReadOnly {
			get {
				return IsReadOnly;
			}
		}
		
		
		public void RemoveAt(int index) {
			if (readOnly) {
				throw new System.NotSupportedException("Operation prohibited: list is read-only.");
			}
			m_List.RemoveAt(index);
		}
		
		void System.Collections.Generic.IList<HTTPCookie>.RemoveAt(int index) {
			RemoveAt(index);
		}
		
		void System.Collections.IList.RemoveAt(int index) {
			RemoveAt(index);
		}
		
		
		public HTTPCookie this[int index] {
			get {
				return (HTTPCookie) this.WrapHelper(m_List[index]);
			}
			set {
				if (readOnly) {
					throw new System.NotSupportedException("Operation prohibited: list is read-only.");
				}
				m_List[index] = this.UnwrapHelper(value);
			}
		}
		
		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() {
			return new Asn1Codec.WrappingEnumerator(m_List.GetEnumerator(), new Asn1Codec.ObjectTransform(HTTPCookieList.Wrap));
		}

		/// <summary>
		/// Each item is cloned and unwrapped before it is stored in a fresh Support.ObjectList, so
		/// the copy shares no cookies with this list. The read-only flag carries over.
		/// </summary>
		public object Clone() {
			Support.ObjectList vals = new Support.ObjectList();
			for(int i = 0; i < this.Count; i++) {
				vals.Add(this.UnwrapHelper(this[i].Clone()));
			}
			return new HTTPCookieList(vals, readOnly);
		}
	}
	/// <summary>
	/// Applies the given wrap delegate to each non-null Current of the inner enumerator, so each
	/// read builds a new HTTPCookie when used with HTTPCookieList.Wrap.
	/// </summary>
	public class HTTPCookieEnumerator : System.Collections.Generic.IEnumerator<HTTPCookie>, System.Collections.IEnumerator, System.IDisposable {
		private System.Collections.IEnumerator m_Enumerator;
		private Asn1Codec.ObjectTransform Wrap;

		internal HTTPCookieEnumerator(System.Collections.IEnumerator enumerator, Asn1Codec.ObjectTransform wrap) {
			m_Enumerator = enumerator;
			this.Wrap = wrap;
		}
		
		protected object WrapHelper(object o) {
			if (o != null) {
				return Wrap(o);
			}
			return null;
		}
		
		public HTTPCookie Current {
			get {
				return (HTTPCookie) this.WrapHelper(m_Enumerator.Current);
			}
		}
		
		object System.Collections.IEnumerator.Current {
			get {
				return this.WrapHelper(m_Enumerator.Current);
			}
		}
		
		public bool MoveNext() {
			return m_Enumerator.MoveNext();
		}
		
		public void Reset() {
			m_Enumerator.Reset();
		}
		
		/// <summary>
		/// Only drops the reference to the inner enumerator without disposing it.
		/// </summary>
		public void Dispose() {
			m_Enumerator = null;
		}
	}
}
