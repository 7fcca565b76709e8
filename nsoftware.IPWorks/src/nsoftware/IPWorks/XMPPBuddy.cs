/*
 * Wraps Asn1Codec.DirectoryItem and Asn1Codec.NameValuePair2 records in the public XMPPBuddy and
 * XMPPUserInfo classes, and exposes lists and a dictionary of those records as typed collections.
 * Each wrapper holds one underlying item, forwards property reads and writes to it, and turns
 * Asn1Codec.MailException into IPWorksException. The collections store unwrapped items. Unwrap
 * strips the wrapper on the way in, and Wrap builds a fresh wrapper on each read or enumeration
 * step, so one element yields a new wrapper object each time, all sharing the stored item.
 * Read-only lists reject edits with NotSupportedException, while the map has no such check of its
 * own.
 */
using System;
namespace nsoftware.IPWorks {
	using System.ComponentModel;
	/// <summary>
	/// Maps each property onto one accessor of a single DirectoryItem; Id, RealName and
	/// Subscription have getters only.
	/// </summary>
	public class XMPPBuddy : System.ICloneable, System.IDisposable, Asn1Codec.IDescriptiveProperties {
		/// <summary>
		/// Wrappers handed out by XMPPBuddyList share this item with the list, so setting Group or
		/// NickName on one changes the stored element.
		/// </summary>
		private Asn1Codec.DirectoryItem obj;
		public XMPPBuddy() {
			obj = new Asn1Codec.DirectoryItem();
		}

		/// <summary>
		/// Wraps the given item without cloning it; the collections' Wrap and Clone build wrappers
		/// this way.
		/// </summary>
		internal XMPPBuddy(Asn1Codec.DirectoryItem obj) {
			this.obj = obj;
		}

		internal Asn1Codec.DirectoryItem Unwrap() {
			return obj;
		}

		[DefaultValue("")]
		public string Group {
			// Group reads the item's name, and the setter goes through Rename.
			get {
				try { return obj.GetName(); }
				catch(Asn1Codec.MailException e) { throw new IPWorksException(e); }
			}

			set {
				try { obj.Rename(value); }
				catch(Asn1Codec.MailException e) { throw new IPWorksException(e); }
			}
		}

		[DefaultValue("")]
		public string Id {
			get {
				// Id comes from GetFullAddress and cannot be set through this wrapper.
				try { return obj.GetFullAddress(); }
				catch(Asn1Codec.MailException e) { throw new IPWorksException(e); }
			}
		}

		[DefaultValue("")]
		public string NickName {
			get {
				// NickName maps to the item's description, in both directions.
				try { return obj.GetDescription(); }
				catch(Asn1Codec.MailException e) { throw new IPWorksException(e); }
			}

			set {
				try { obj.SetDescription(value); }
				catch(Asn1Codec.MailException e) { throw new IPWorksException(e); }
			}
		}

		[DefaultValue("")]
		public string RealName {
			get {
				// RealName comes from GetCategoryLabel and is read-only here.
				try { return obj.GetCategoryLabel(); }
				catch(Asn1Codec.MailException e) { throw new IPWorksException(e); }
			}
		}

		[DefaultValue(XMPPBuddySubscriptions.stNone)]
		public XMPPBuddySubscriptions Subscription {
			get {
				// The integer from GetPriority is cast straight to the enum with no range check,
				// so a value with no named member still comes back as an XMPPBuddySubscriptions
				// value.
				try { return (XMPPBuddySubscriptions) obj.GetPriority(); }
				catch(Asn1Codec.MailException e) { throw new IPWorksException(e); }
			}
		}

		public void Dispose() {
			// Disposes the item only if it implements IDisposable; since list wrappers share their
			// item, this reaches the object the list still holds.
			if(obj != null && obj is System.IDisposable) {
				((System.IDisposable) obj).Dispose();
			}

			// After this, property calls find obj null and throw NullReferenceException, which the
			// MailException handlers do not catch.
			obj = null;
		}

		public object Clone() {
			// The copy wraps obj.Clone(), not obj itself, unlike the wrappers the list indexer
			// returns.
			return new XMPPBuddy((Asn1Codec.DirectoryItem) obj.Clone());
		}

		/// <summary>Returns an array of property names that may be of interest when debugging.</summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public string[] GetDescriptiveProps() {
			// Delegates when the item supports IDescriptiveProperties; otherwise returns an empty
			// array.
			if(obj is Asn1Codec.IDescriptiveProperties) {
				return ((Asn1Codec.IDescriptiveProperties) obj).GetDescriptiveProps();
			}

			return new string[0];
		}

		/// <summary> Returns true if the component has been modified.</summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public bool GetShouldSerialize() {
			// Short-circuit evaluation means the cast runs only when the item has the interface;
			// otherwise the result is false.
			return obj is Asn1Codec.IDescriptiveProperties && ((Asn1Codec.IDescriptiveProperties) obj).GetShouldSerialize();
		}
	}

	/// <summary>
	/// The constructor keeps the given list itself, not a copy, so edits made here show up to the
	/// list's owner and the owner's edits show up here.
	/// </summary>
	public sealed class XMPPBuddyList : System.ICloneable, System.Collections.Generic.IList<XMPPBuddy>, System.Collections.Generic.ICollection<XMPPBuddy>, System.Collections.Generic.IEnumerable<XMPPBuddy>, System.Collections.IEnumerable, System.Collections.IList, System.Collections.ICollection {
		private System.Collections.IList m_List;
		/// <summary>
		/// Every mutating member checks this before touching m_List; it does not make the
		/// underlying list read-only for its other users.
		/// </summary>
		private bool readOnly;
		internal XMPPBuddyList(System.Collections.IList list, bool readOnly) {
			this.m_List = list;
			this.readOnly = readOnly;
		}

		public void Add(XMPPBuddy value) {
			if(readOnly) {
				throw new System.NotSupportedException("Operation prohibited: list is read-only.");
			}

			// Stores the unwrapped item, so wrappers never pile up inside the list; a null value
			// is stored as null.
			m_List.Add(UnwrapHelper(value));
		}

		public bool Contains(XMPPBuddy value) {
			// Membership is tested on the unwrapped item, so a wrapper read earlier from this list
			// is still found even though each read builds a new wrapper.
			return m_List.Contains(UnwrapHelper(value));
		}

		public int IndexOf(XMPPBuddy value) {
			return m_List.IndexOf(UnwrapHelper(value));
		}

		public void Insert(int index, XMPPBuddy value) {
			if(readOnly) {
				throw new System.NotSupportedException("Operation prohibited: list is read-only.");
			}

			m_List.Insert(index, UnwrapHelper(value));
		}

		public bool Remove(XMPPBuddy value) {
			if(readOnly) {
				throw new System.NotSupportedException("Operation prohibited: list is read-only.");
			}

			// Contains runs first so the method can report whether anything was removed, since
			// IList.Remove returns nothing.
			bool was_there = m_List.Contains(UnwrapHelper(value));
			m_List.Remove(UnwrapHelper(value));
			return was_there;
		}

		public void CopyTo(XMPPBuddy[] array, int index) {
			System.Collections.IEnumerator e = this.GetEnumerator();
			// Copying stops quietly at the end of the array, so items past array.Length are
			// skipped, and a start index at or beyond the length copies nothing.
			while(e.MoveNext() && index < array.Length) {
				// Items from the typed enumerator are already XMPPBuddy objects, so WrapHelper
				// returns them unchanged.
				array.SetValue(WrapHelper(e.Current), index++);
			}
		}

		public System.Collections.Generic.IEnumerator<XMPPBuddy> GetEnumerator() {
			// Passes the static Wrap as the transform, so each Current read builds a wrapper
			// around the stored item.
			return new XMPPBuddyEnumerator(m_List.GetEnumerator(), Wrap);
		}

		// non-generic overloads:
		public int Add(object value) {
			if(readOnly) {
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
			if(readOnly) {
				throw new System.NotSupportedException("Operation prohibited: list is read-only.");
			}

			m_List.Insert(index, UnwrapHelper(value));
		}

		object System.Collections.IList.this[int index] {
			get {
				return WrapHelper(m_List[index]);
			}

			set {
				if(readOnly) {
					throw new System.NotSupportedException("Operation prohibited: list is read-only.");
				}

				m_List[index] = UnwrapHelper(value);
			}
		}

		public void Remove(object value) {
			if(readOnly) {
				throw new System.NotSupportedException("Operation prohibited: list is read-only.");
			}

			m_List.Remove(UnwrapHelper(value));
		}

		public void CopyTo(System.Array array, int index) {
			// Walks the raw list and wraps each element itself, rather than going through the
			// typed enumerator as the typed overload does.
			System.Collections.IEnumerator e = m_List.GetEnumerator();
			while(e.MoveNext() && index < array.Length) {
				array.SetValue(WrapHelper(e.Current), index++);
			}
		}

		// wrapper/unwrapper:
		private static object Wrap(object o) {
			// An element that is already a wrapper is returned as is; anything else must be a
			// DirectoryItem, or the cast throws InvalidCastException.
			if(o is XMPPBuddy) {
				return o;
			}

			return new XMPPBuddy((Asn1Codec.DirectoryItem) o);
		}

		private static object Unwrap(object o) {
			// Accepts a raw DirectoryItem or an XMPPBuddy; any other object makes the cast throw,
			// which is how the non-generic Add, Insert and indexer reject foreign types.
			if(o is Asn1Codec.DirectoryItem) {
				return o;
			}

			return ((XMPPBuddy) o).Unwrap();
		}

		private object WrapHelper(object o) {
			// Null passes through in both directions, so null elements can be stored and read back
			// as null.
			if(o != null) {
				return Wrap(o);
			}

			return null;
		}

		private object UnwrapHelper(object o) {
			if(o != null) {
				return Unwrap(o);
			}

			return null;
		}

		int System.Collections.Generic.ICollection<XMPPBuddy>.Count {
			get {
				return this.Count;
			}
		}

		int System.Collections.ICollection.Count {
			get {
				return this.Count;
			}
		}

		bool System.Collections.ICollection.IsSynchronized {
			get {
				return this.IsSynchronized;
			}
		}

		object System.Collections.ICollection.SyncRoot {
			get {
				return this.SyncRoot;
			}
		}

		public void AddRange(XMPPBuddyList coll) {
			// Adds clones, not the passed wrappers, so the two lists share no items; a read-only
			// target throws on the first Add, before anything is added.
			foreach(XMPPBuddy o in coll) {
				Add((XMPPBuddy) o.Clone());
			}
		}

		public void Clear() {
			if(readOnly) {
				throw new System.NotSupportedException("Operation prohibited: list is read-only.");
			}

			m_List.Clear();
		}

		void System.Collections.Generic.ICollection<XMPPBuddy>.Clear() {
			this.Clear();
		}

		void System.Collections.IList.Clear() {
			this.Clear();
		}

		public bool IsFixedSize {
			get {
				// Reports the underlying list's setting, while IsReadOnly reports this wrapper's
				// flag; the two can differ.
				return m_List.IsFixedSize;
			}
		}

		public bool IsReadOnly {
			get {
				return readOnly;
			}
		}

		bool System.Collections.IList.IsReadOnly {
			get {
				return this.IsReadOnly;
			}
		}

		bool System.Collections.Generic.ICollection<XMPPBuddy>.IsReadOnly {
			get {
				return this.IsReadOnly;
			}
		}

		public void RemoveAt(int index) {
			if(readOnly) {
				throw new System.NotSupportedException("Operation prohibited: list is read-only.");
			}

			m_List.RemoveAt(index);
		}

		void System.Collections.Generic.IList<XMPPBuddy>.RemoveAt(int index) {
			this.RemoveAt(index);
		}

		void System.Collections.IList.RemoveAt(int index) {
			this.RemoveAt(index);
		}

		public XMPPBuddy this[int index] {
			get {
				// Each read builds a new XMPPBuddy around the stored item, so list[0] == list[0]
				// compares two different wrapper references.
				return (XMPPBuddy) WrapHelper(m_List[index]);
			}

			set {
				if(readOnly) {
					throw new System.NotSupportedException("Operation prohibited: list is read-only.");
				}

				m_List[index] = UnwrapHelper(value);
			}
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() {
			// Non-generic enumeration uses Asn1Codec.WrappingEnumerator with the same Wrap
			// transform as the typed enumerator.
			return new Asn1Codec.WrappingEnumerator(m_List.GetEnumerator(), Wrap);
		}

		/// <summary> Returns a copy of this list.</summary>
		public object Clone() {
			// Each element is wrapped, cloned and added as an XMPPBuddy to a new
			// Support.ObjectList, and the copy keeps this list's read-only flag; Wrap and Unwrap
			// accept those stored wrappers as well as raw items.
			Support.ObjectList coll = new Support.ObjectList();
			for(int j = 0; j < this.Count; j++) {
				coll.Add(this[j].Clone());
			}

			return new XMPPBuddyList(coll, this.readOnly);
		}

		// properties:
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

		/// <summary> The number of items in the list.</summary>
		public int Count {
			get {
				return m_List.Count;
			}
		}
	}

	/// <summary>
	/// Adapts a non-generic enumerator to IEnumerator&lt;XMPPBuddy&gt; by applying the given
	/// transform to each Current value.
	/// </summary>
	public class XMPPBuddyEnumerator : System.Collections.Generic.IEnumerator<XMPPBuddy> {
		private System.Collections.IEnumerator m_Enumerator;
		/// <summary>
		/// Applied on every Current read rather than once per MoveNext, so reading Current twice
		/// yields two separate wrappers.
		/// </summary>
		private Asn1Codec.ObjectTransform Wrap;

		internal XMPPBuddyEnumerator(System.Collections.IEnumerator enumerator, Asn1Codec.ObjectTransform wrap) {
			m_Enumerator = enumerator;
			Wrap = wrap;
		}

		// helper:
		protected object WrapHelper(object o) {
			if(o != null) {
				return Wrap(o);
			}

			return null;
		}

		// properties:
		public XMPPBuddy Current {
			get {
				return (XMPPBuddy) WrapHelper(m_Enumerator.Current);
			}
		}

		// non-generic overloads:
		object System.Collections.IEnumerator.Current {
			get {
				return WrapHelper(m_Enumerator.Current);
			}
		}

		// methods:
		public bool MoveNext() {
			return m_Enumerator.MoveNext();
		}

		public void Reset() {
			m_Enumerator.Reset();
		}

		public void Dispose() {
			// Only drops the reference to the inner enumerator, and later calls on this enumerator
			// then dereference null.
			m_Enumerator = null;
		}
	}

	// XMPPUserInfo
	public class XMPPUserInfo : System.ICloneable, System.IDisposable, Asn1Codec.IDescriptiveProperties {
		/// <summary>
		/// Field maps to this pair's name and Value to its value.
		/// </summary>
		private Asn1Codec.NameValuePair2 obj;
		public XMPPUserInfo() {
			obj = new Asn1Codec.NameValuePair2();
		}
		public XMPPUserInfo(string field, string value) {
			// Builds a new pair from the given field and value rather than sharing an existing
			// item.
			obj = new Asn1Codec.NameValuePair2(field, value);
		}

		internal XMPPUserInfo(Asn1Codec.NameValuePair2 obj) {
			this.obj = obj;
		}

		internal Asn1Codec.NameValuePair2 Unwrap() {
			return obj;
		}

		[DefaultValue("")]
		public string Field {
			get {
				try { return obj.GetName(); }
				catch(Asn1Codec.MailException e) { throw new IPWorksException(e); }
			}

			set {
				try { obj.SetName(value); }
				catch(Asn1Codec.MailException e) { throw new IPWorksException(e); }
			}
		}

		[DefaultValue("")]
		public string Value {
			get {
				try { return obj.GetValue(); }
				catch(Asn1Codec.MailException e) { throw new IPWorksException(e); }
			}

			set {
				try { obj.SetValue(value); }
				catch(Asn1Codec.MailException e) { throw new IPWorksException(e); }
			}
		}

		public void Dispose() {
			// Follows the same rule as XMPPBuddy.Dispose: the item is disposed only if it is
			// IDisposable, and a map or list sharing it is affected.
			if(obj != null && obj is System.IDisposable) {
				((System.IDisposable) obj).Dispose();
			}

			obj = null;
		}

		public object Clone() {
			// The copy wraps obj.Clone(), not obj itself.
			return new XMPPUserInfo((Asn1Codec.NameValuePair2) obj.Clone());
		}

		/// <summary>Returns an array of property names that may be of interest when debugging.</summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public string[] GetDescriptiveProps() {
			if(obj is Asn1Codec.IDescriptiveProperties) {
				return ((Asn1Codec.IDescriptiveProperties) obj).GetDescriptiveProps();
			}

			return new string[0];
		}

		/// <summary> Returns true if the component has been modified.</summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public bool GetShouldSerialize() {
			return obj is Asn1Codec.IDescriptiveProperties && ((Asn1Codec.IDescriptiveProperties) obj).GetShouldSerialize();
		}
	}

	/// <summary>
	/// Values are stored unwrapped in the given IDictionary, with object keys passed through
	/// unchanged. Unlike the lists, this class has no read-only flag: edits go straight to map, and
	/// IsReadOnly only reports the map's own setting.
	/// </summary>
	public sealed class XMPPUserInfoMap : System.ICloneable, System.Collections.Generic.IDictionary<object, XMPPUserInfo>, System.Collections.Generic.ICollection<System.Collections.Generic.KeyValuePair<object, XMPPUserInfo>>, System.Collections.Generic.IEnumerable<System.Collections.Generic.KeyValuePair<object, XMPPUserInfo>>, System.Collections.IEnumerable {
		private System.Collections.IDictionary map;
		public void Add(object key, XMPPUserInfo value) {
			// A duplicate key is handled by map.Add; for a Hashtable, such as the one Clone
			// builds, that throws ArgumentException.
			map.Add(key, UnwrapHelper(value));
		}

		public void Add(System.Collections.Generic.KeyValuePair<object, XMPPUserInfo> item) {
			Add(item.Key, item.Value);
		}

		public bool ContainsKey(object key) {
			return map.Contains(key);
		}

		public bool Contains(System.Collections.Generic.KeyValuePair<object, XMPPUserInfo> item) {
			// Only the key is tested, so a pair with a matching key and any value counts as
			// contained.
			return map.Contains(item.Key);
		}

		public System.Collections.Generic.ICollection<object> Keys {
			get {
				return new Asn1Codec.NativeKeyCollection(map.Keys, true);
			}
		}

		public bool Remove(object key) {
			// Checks for the key first so the result can say whether anything was removed.
			bool was_there = ContainsKey(key);
			map.Remove(key);
			return was_there;
		}

		public bool TryGetValue(object key, out XMPPUserInfo value) {
			bool was_there = ContainsKey(key);
			// The indexer is read even when the key is absent, so a missing key yields whatever
			// map[key] returns, passed through WrapHelper; a null there gives a null value.
			value = this[key];
			return was_there;
		}

		public void CopyTo(System.Collections.Generic.KeyValuePair<object, XMPPUserInfo>[] array, int index) {
			// There is no bounds check here, so an array too short for all entries makes SetValue
			// throw partway through.
			foreach(System.Collections.Generic.KeyValuePair<object, XMPPUserInfo> o in (System.Collections.Generic.IEnumerable<System.Collections.Generic.KeyValuePair<object, XMPPUserInfo>>) this) {
				array.SetValue(o, index++);
			}
		}

		public bool Remove(System.Collections.Generic.KeyValuePair<object, XMPPUserInfo> item) {
			bool was_there = ContainsKey(item.Key);
			map.Remove(item.Key);
			return was_there;
		}

		// enumerators:
		System.Collections.Generic.IEnumerator<System.Collections.Generic.KeyValuePair<object, XMPPUserInfo>> System.Collections.Generic.IEnumerable<System.Collections.Generic.KeyValuePair<object, XMPPUserInfo>>.GetEnumerator() {
			return new XMPPUserInfoMapEnumerator(map.GetEnumerator(), Wrap);
		}

		public System.Collections.Generic.ICollection<XMPPUserInfo> Values {
			get {
				// The values are copied into a new read-only XMPPUserInfoList, so the result is a
				// snapshot that later map edits do not change.
				return new XMPPUserInfoList(map.Values, true);
			}
		}

		public System.Collections.IEnumerator GetEnumerator() {
			// The public non-generic enumerator uses Asn1Codec.NativeMapEnumerator, while the
			// explicit generic one yields KeyValuePair items.
			return new Asn1Codec.NativeMapEnumerator(map.GetEnumerator(), Wrap);
		}

		// constructors:
		internal XMPPUserInfoMap(System.Collections.IDictionary map) {
			this.map = map;
		}

		// wrapper/unwrapper:
		private static object Wrap(object o) {
			if(o is XMPPUserInfo) {
				return o;
			}

			return new XMPPUserInfo((Asn1Codec.NameValuePair2) o);
		}

		private static object Unwrap(object o) {
			if(o is Asn1Codec.NameValuePair2) {
				return o;
			}

			return ((XMPPUserInfo) o).Unwrap();
		}

		private object WrapHelper(object o) {
			if(o != null) {
				return Wrap(o);
			}

			return null;
		}

		private object UnwrapHelper(object o) {
			if(o != null) {
				return Unwrap(o);
			}

			return null;
		}

		public void Clear() {
			map.Clear();
		}

		public bool IsReadOnly {
			get {
				return map.IsReadOnly;
			}
		}

		public XMPPUserInfo this[object key] {
			get {
				return (XMPPUserInfo) WrapHelper(map[key]);
			}

			set {
				// A null value is stored as null, and a wrapper is stored as its underlying pair.
				map[key] = UnwrapHelper(value);
			}
		}

		public int Count {
			get {
				return map.Count;
			}
		}

		/// <summary> Returns a copy of this list.</summary>
		public object Clone() {
			// The copy is backed by a new Hashtable. Keys are shared, and each value is wrapped
			// and then cloned.
			System.Collections.Hashtable coll = new System.Collections.Hashtable();
			System.Collections.IEnumerator e = Keys.GetEnumerator();
			while(e.MoveNext()) {
				object key = e.Current;
				coll.Add(key, this[key].Clone());
			}

			return new XMPPUserInfoMap(coll);
		}
	}

	/// <summary>
	/// A typed ICollection with the same wrap, unwrap and read-only rules as XMPPBuddyList, but
	/// with no indexer.
	/// </summary>
	public sealed class XMPPUserInfoList : System.Collections.Generic.ICollection<XMPPUserInfo> {
		private System.Collections.IList m_List;
		private bool readOnly;
		internal XMPPUserInfoList(System.Collections.ICollection list, bool readOnly) {
			// Copies the given items into a new ArrayList, so edits here never reach the source
			// collection, and later changes to the source do not appear here.
			this.m_List = new System.Collections.ArrayList(list);
			this.readOnly = readOnly;
		}

		public void Add(XMPPUserInfo value) {
			if(readOnly) {
				throw new System.NotSupportedException("Operation prohibited: list is read-only.");
			}

			m_List.Add(UnwrapHelper(value));
		}

		public bool Contains(XMPPUserInfo value) {
			return m_List.Contains(UnwrapHelper(value));
		}

		public bool Remove(XMPPUserInfo value) {
			if(readOnly) {
				throw new System.NotSupportedException("Operation prohibited: list is read-only.");
			}

			bool was_there = m_List.Contains(UnwrapHelper(value));
			m_List.Remove(UnwrapHelper(value));
			return was_there;
		}

		public void CopyTo(XMPPUserInfo[] array, int index) {
			System.Collections.IEnumerator e = this.GetEnumerator();
			// As in XMPPBuddyList, copying stops quietly at the end of the array.
			while(e.MoveNext() && index < array.Length) {
				array.SetValue(WrapHelper(e.Current), index++);
			}
		}

		public System.Collections.Generic.IEnumerator<XMPPUserInfo> GetEnumerator() {
			return new XMPPUserInfoEnumerator(m_List.GetEnumerator(), Wrap);
		}

		// wrapper/unwrapper:
		private static object Wrap(object o) {
			if(o is XMPPUserInfo) {
				return o;
			}

			return new XMPPUserInfo((Asn1Codec.NameValuePair2) o);
		}

		private static object Unwrap(object o) {
			if(o is Asn1Codec.NameValuePair2) {
				return o;
			}

			return ((XMPPUserInfo) o).Unwrap();
		}

		private object WrapHelper(object o) {
			if(o != null) {
				return Wrap(o);
			}

			return null;
		}

		private object UnwrapHelper(object o) {
			if(o != null) {
				return Unwrap(o);
			}

			return null;
		}

		public int Count {
			get {
				return m_List.Count;
			}
		}

		public void Clear() {
			if(readOnly) {
				throw new System.NotSupportedException("Operation prohibited: list is read-only.");
			}

			m_List.Clear();
		}

		public bool IsReadOnly {
			get {
				return readOnly;
			}
		}

		// enumerators:
		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() {
			// Non-generic enumeration wraps items through Asn1Codec.WrappingEnumerator with the
			// same transform.
			return new Asn1Codec.WrappingEnumerator(m_List.GetEnumerator(), Wrap);
		}
	}

	/// <summary>
	/// Applies the given transform to each Current read, giving typed XMPPUserInfo items from a
	/// non-generic enumerator.
	/// </summary>
	public class XMPPUserInfoEnumerator : System.Collections.Generic.IEnumerator<XMPPUserInfo> {
		private System.Collections.IEnumerator m_Enumerator;
		private Asn1Codec.ObjectTransform Wrap;

		internal XMPPUserInfoEnumerator(System.Collections.IEnumerator enumerator, Asn1Codec.ObjectTransform wrap) {
			m_Enumerator = enumerator;
			Wrap = wrap;
		}

		// helper:
		protected object WrapHelper(object o) {
			if(o != null) {
				return Wrap(o);
			}

			return null;
		}

		// properties:
		public XMPPUserInfo Current {
			get {
				return (XMPPUserInfo) WrapHelper(m_Enumerator.Current);
			}
		}

		// non-generic overloads:
		object System.Collections.IEnumerator.Current {
			get {
				return WrapHelper(m_Enumerator.Current);
			}
		}

		// methods:
		public bool MoveNext() {
			return m_Enumerator.MoveNext();
		}

		public void Reset() {
			m_Enumerator.Reset();
		}

		public void Dispose() {
			m_Enumerator = null;
		}
	}

	/// <summary>
	/// Turns the DictionaryEntry items of a dictionary enumerator into KeyValuePair&lt;object,
	/// XMPPUserInfo&gt; values.
	/// </summary>
	public class XMPPUserInfoMapEnumerator : System.Collections.Generic.IEnumerator<System.Collections.Generic.KeyValuePair<object, XMPPUserInfo>> {
		private System.Collections.IEnumerator m_Enumerator;
		private Asn1Codec.ObjectTransform Wrap;
		internal XMPPUserInfoMapEnumerator(System.Collections.IEnumerator enumerator, Asn1Codec.ObjectTransform wrap) {
			this.m_Enumerator = enumerator;
			this.Wrap = wrap;
		}

		// helper:
		protected object WrapHelper(object o) {
			if(o != null) {
				return Wrap(o);
			}

			return null;
		}

		// properties:
		public System.Collections.Generic.KeyValuePair<object, XMPPUserInfo> Current {
			get {
				// The cast needs the inner enumerator to yield DictionaryEntry, as IDictionary
				// enumerators do; the key passes through unchanged and only the value is wrapped.
				System.Collections.DictionaryEntry ret = (System.Collections.DictionaryEntry) m_Enumerator.Current;
				return new System.Collections.Generic.KeyValuePair<object, XMPPUserInfo>(ret.Key, (XMPPUserInfo) WrapHelper(ret.Value));
			}
		}

		// non-generic overloads:
		object System.Collections.IEnumerator.Current {
			get {
				// Non-generic Current returns only the wrapped value, not a pair, so the key is
				// dropped.
				System.Collections.DictionaryEntry ret = (System.Collections.DictionaryEntry) m_Enumerator.Current;
				return WrapHelper(ret.Value);
			}
		}

		// methods:
		public bool MoveNext() {
			return m_Enumerator.MoveNext();
		}

		public void Reset() {
			m_Enumerator.Reset();
		}

		public void Dispose() {
			m_Enumerator = null;
		}
	}
}

namespace Asn1Codec {
	/// <summary>
	/// Holds a single internal build identifier constant and has no state of its own.
	/// </summary>
	public class ProductInfo {
		internal const string VersionString = "IPWorks 2020 [Build 8131]";
		public ProductInfo() {
		}
	}

	/// <summary>
	/// Has only a parameterless constructor, so it carries no message or inner exception of its
	/// own.
	/// </summary>
	internal class LicenseException : System.Exception {
		public LicenseException() {
		}
	}
}
