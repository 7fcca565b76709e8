/*
 * Exposes engine lock-info objects to callers as DAVResource wrappers, as a DAVResourceList view
 * over an engine list, and through a DAVResourceEnumerator. The list stores only raw engine
 * objects. Values are unwrapped on the way in and wrapped again on the way out by the static Wrap
 * and Unwrap pair, and WrapHelper and UnwrapHelper let null pass through. A wrapper adopts its
 * engine object instead of copying it, so a wrapper read from the list shares state with the list
 * entry, while Clone and AddRange copy the engine objects. Every mutator checks the read-only flag
 * before it touches the inner list.
 */
namespace nsoftware.IPWorks {
    using System;

    /// <summary>
    /// Read-only view of one engine lock-info object. It has no setters, and engine errors come
    /// back as IPWorksException.
    /// </summary>
    public class DAVResource : ICloneable, IDisposable, Asn1Codec.IDescriptiveProperties {
        /// <summary>
        /// Every getter reads this one engine object. It becomes null after Dispose, and it may be
        /// the same object that an entry in a DAVResourceList stores.
        /// </summary>
        private Asn1Codec.LockInfo obj;
        
        public DAVResource() {
            obj = new Asn1Codec.LockInfo();
        }
        /// <summary>
        /// Adopts the given engine object without copying it, so the wrapper and the list entry
        /// share state.
        /// </summary>
        internal DAVResource(Asn1Codec.LockInfo obj) {
            this.obj = obj;
        }

        /// <summary>
        /// Returns the same reference, not a copy, so the list's Unwrap can store it, and a change
        /// made to it is seen through every wrapper over that object.
        /// </summary>
        internal Asn1Codec.LockInfo Unwrap() {
            return obj;
        }

        /// <summary>
        /// ContentLanguage reads GetOwner, ContentLength reads GetToken, ContentType reads
        /// GetTimeout, DisplayName reads GetLockType, LastModified reads GetPath and ResourceURI
        /// reads GetScope. Each returns the engine string with no parsing. The DefaultValue
        /// attributes are component-model metadata only and set no value.
        /// </summary>
        [System.ComponentModel.DefaultValue("")]
        public string ContentLanguage {
            get {
                // Only MailException is translated. Any other exception, including the
                // NullReferenceException thrown after Dispose, passes through unchanged.
                try { return obj.GetOwner(); }
                catch (Asn1Codec.MailException e) { throw new IPWorksException(e); }
            }
        }

        [System.ComponentModel.DefaultValue("")]
        public string ContentLength {
            get {
                try { return obj.GetToken(); }
                catch (Asn1Codec.MailException e) { throw new IPWorksException(e); }
            }
        }

        [System.ComponentModel.DefaultValue("")]
        public string ContentType {
            get {
                try { return obj.GetTimeout(); }
                catch (Asn1Codec.MailException e) { throw new IPWorksException(e); }
            }
        }

        [System.ComponentModel.DefaultValue("")]
        public string DisplayName {
            get {
                try { return obj.GetLockType(); }
                catch (Asn1Codec.MailException e) { throw new IPWorksException(e); }
            }
        }

        [System.ComponentModel.DefaultValue("")]
        public string LastModified {
            get {
                try { return obj.GetPath(); }
                catch (Asn1Codec.MailException e) { throw new IPWorksException(e); }
            }
        }

        [System.ComponentModel.DefaultValue("")]
        public string ResourceURI {
            get {
                try { return obj.GetScope(); }
                catch (Asn1Codec.MailException e) { throw new IPWorksException(e); }
            }
        }
   
        /// <summary>
        /// Sets obj to null after disposing it, so any later access or Clone throws
        /// NullReferenceException.
        /// </summary>
        public void Dispose() {
            // A wrapper read from a list adopted the list's engine object, so disposing that
            // wrapper also disposes the object the list still holds. The null check makes a second
            // Dispose call do nothing.
            if (obj != null && obj is IDisposable) {
            ((IDisposable)obj).Dispose();
        }
        obj = null;
    }

    /// <summary>
    /// Deep copy: the engine object is cloned and then wrapped.
    /// </summary>
    public object Clone() {
        // The cast relies on the engine's Clone returning a LockInfo and throws
        // InvalidCastException if it does not.
        return new DAVResource((Asn1Codec.LockInfo) obj.Clone());
    }

    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public string[] GetDescriptiveProps() {
            // After Dispose obj is null, so the is test fails and this returns an empty array
            // instead of throwing. An engine object without the interface gives the same result.
            if (obj is Asn1Codec.IDescriptiveProperties) {
                return ((Asn1Codec.IDescriptiveProperties) obj).GetDescriptiveProps();
            }
            return new String[0];
        }

        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public bool GetShouldSerialize() {
            // The && short-circuits, so a disposed wrapper or a non-descriptive engine object
            // returns false without reaching the cast.
            return obj is Asn1Codec.IDescriptiveProperties && ((Asn1Codec.IDescriptiveProperties)obj).GetShouldSerialize();
        }
    }

    /// <summary>
    /// Typed view over a list of engine objects. Every read wraps again, so each read yields a new
    /// DAVResource over the same engine object.
    /// </summary>
    public sealed class DAVResourceList : ICloneable, System.Collections.Generic.IList<DAVResource>, System.Collections.IList, System.Collections.ICollection {
        /// <summary>
        /// Held by reference, not copied, so changes made through another reference to this list
        /// show up here, and Count, SyncRoot and IsFixedSize come straight from it.
        /// </summary>
        private System.Collections.IList m_List;
        private bool readOnly   = false;
        
        /// <summary>
        /// Internal only. The caller sets the read-only flag here, and no member changes it
        /// afterwards.
        /// </summary>
        internal DAVResourceList(System.Collections.IList list, bool readOnly) {
            m_List = list;
            this.readOnly = readOnly;
        }
        
        public void Add(DAVResource value) {
            if (readOnly) { throw new System.NotSupportedException("Operation prohibited: list is read-only.");}
            // UnwrapHelper lets null through, so a null value is stored as null and reads back as
            // null.
            m_List.Add(UnwrapHelper(value));
        }
        
        /// <summary>
        /// Compares the engine objects, not the wrapper references.
        /// </summary>
        public bool Contains(DAVResource value) {
            return m_List.Contains(UnwrapHelper(value));
        }
        
        public int IndexOf(DAVResource value) {
            return m_List.IndexOf(UnwrapHelper(value));
        }
        
        public void Insert(int index, DAVResource value) {
            if (readOnly) { throw new System.NotSupportedException("Operation prohibited: list is read-only.");}
            m_List.Insert(index, UnwrapHelper(value));
        }
        
        /// <summary>
        /// IList.Remove gives no result, so presence is checked first. It returns false when the
        /// item was absent.
        /// </summary>
        public bool Remove(DAVResource value) {
            if (readOnly) { throw new System.NotSupportedException("Operation prohibited: list is read-only.");}
            // Both UnwrapHelper calls return the same engine reference, so Contains and Remove
            // test the same object.
            bool result = m_List.Contains(UnwrapHelper(value));
            m_List.Remove(UnwrapHelper(value));
            return result;
        }

        /// <summary>
        /// Stops when the array is full and never throws for lack of room. For example, 3 items
        /// copied into a length-2 array at index 1 writes only the first item.
        /// </summary>
        public void CopyTo(DAVResource[] array, int index) {
            // The typed enumerator already yields DAVResource objects. Wrap returns a wrapper
            // unchanged, so WrapHelper does not build a second one here.
            System.Collections.IEnumerator e = GetEnumerator();
            while (e.MoveNext() && index < array.Length) {
                array.SetValue(WrapHelper(e.Current), index++);
            }
        }

        public System.Collections.Generic.IEnumerator<DAVResource> GetEnumerator() {
            // Each call makes a new enumerator over a new inner enumerator, so separate loops keep
            // separate positions.
            return new DAVResourceEnumerator(m_List.GetEnumerator(), new Asn1Codec.ObjectTransform(Wrap));
        }
        
        public int Add(object value) {
            if (readOnly) { throw new System.NotSupportedException("Operation prohibited: list is read-only.");}
            // Returns the index the inner list reports for the new entry.
            return m_List.Add(UnwrapHelper(value));
        }
        
        public bool Contains(object value) {
            return m_List.Contains(UnwrapHelper(value));
        }
        
        public int IndexOf(object value) {
            return m_List.IndexOf(UnwrapHelper(value));
        }
        
        public void Insert(int index, object value) {
            if (readOnly) { throw new System.NotSupportedException("Operation prohibited: list is read-only.");}
            m_List.Insert(index, UnwrapHelper(value));
        }

        object System.Collections.IList.this[int index] {
            get { return WrapHelper(m_List[index]); }
            set {
                if (readOnly) { throw new System.NotSupportedException("Operation prohibited: list is read-only.");}
                m_List[index] = UnwrapHelper(value);
            }
        }

        public void Remove(object value) {
            if (readOnly) { throw new System.NotSupportedException("Operation prohibited: list is read-only.");}
            m_List.Remove(UnwrapHelper(value));
        }
        
        public void CopyTo(System.Array array, int index) {
            // This overload walks the inner list directly, so e.Current is a raw engine object and
            // WrapHelper builds the wrapper. If the array's element type cannot hold a
            // DAVResource, SetValue throws.
            System.Collections.IEnumerator e = m_List.GetEnumerator();
            while (e.MoveNext() && index < array.Length) {
                array.SetValue(WrapHelper(e.Current), index++);
            }
        }
        
        /// <summary>
        /// Passes through an object that is already wrapped. Other types throw
        /// InvalidCastException.
        /// </summary>
        private static object Wrap(object o) {
            if (o is DAVResource)
                return o;
            return new DAVResource((Asn1Codec.LockInfo)o);
        }

        private static object Unwrap(object o) {
            // Returning a raw engine object unchanged lets the non-generic IList members accept
            // LockInfo values as well as wrappers.
            if (o is Asn1Codec.LockInfo)
                return o;
            return ((DAVResource)o).Unwrap();
        }

        /// <summary>
        /// Without this null check, a null slot would become a DAVResource over a null engine
        /// object, because casting null to LockInfo succeeds.
        /// </summary>
        private object WrapHelper(object o) {
            if (o != null)
                return Wrap(o);
            return null;
        }
        private object UnwrapHelper(object o) {
            // Without this check, a null argument would throw NullReferenceException when Unwrap
            // is called on it.
            if (o != null)
                return Unwrap(o);
            return null;
        }

        public int Count {
            get { return m_List.Count; }
        }

        int System.Collections.Generic.ICollection<DAVResource>.Count {
            get { return Count; }
        }

        int System.Collections.ICollection.Count {
            get { return Count; }
        }

        public bool IsSynchronized {
            get { return m_List.IsSynchronized; }
        }

        public object SyncRoot {
            get { return m_List.SyncRoot; }
        }

        /// <summary>
        /// Adds clones, so the lists share nothing. On a read-only list, the first Add throws
        /// before any change is made.
        /// </summary>
        public void AddRange(DAVResourceList coll) {
            // A null coll, or a null entry in it, throws NullReferenceException, and the entries
            // added before that point stay in the list.
            foreach (DAVResource o in coll) {
                Add((DAVResource)o.Clone());
            }
        }

        public void Clear() {
            if (readOnly) { throw new System.NotSupportedException("Operation prohibited: list is read-only.");}
            m_List.Clear();
        }

        void System.Collections.IList.Clear() { Clear(); }

        void System.Collections.Generic.ICollection<DAVResource>.Clear() { Clear(); }

        public bool IsFixedSize {
            get { return m_List.IsFixedSize; }
        }

        /// <summary>
        /// Only the constructor flag counts here, not the inner list's own read-only state.
        /// </summary>
        public bool IsReadOnly {
            get { return readOnly; }
        }

        bool System.Collections.Generic.ICollection<DAVResource>.IsReadOnly {
            get { return IsReadOnly; }
        }

        bool System.Collections.IList.IsReadOnly {
            get { return IsReadOnly; }
        }

        public void RemoveAt(int index) {
            if (readOnly) { throw new System.NotSupportedException("Operation prohibited: list is read-only.");}
            m_List.RemoveAt(index);
        }

        void System.Collections.Generic.IList<DAVResource>.RemoveAt(int index) { RemoveAt(index); }

        void System.Collections.IList.RemoveAt(int index) { RemoveAt(index); }

        public DAVResource this[int index] {
            // Each read builds a new wrapper, so two reads of the same index return two different
            // references that share one engine object.
            get { return (DAVResource)WrapHelper(m_List[index]); }
            set {
                if (readOnly) { throw new System.NotSupportedException("Operation prohibited: list is read-only.");}
                m_List[index] = UnwrapHelper(value);
            }
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() {
            // The non-generic path uses the same Wrap transform, so foreach over the list as a
            // plain IEnumerable also yields wrappers.
            return new Asn1Codec.WrappingEnumerator(m_List.GetEnumerator(), new Asn1Codec.ObjectTransform(Wrap));
        }

        /// <summary>
        /// Deep copy that keeps the read-only flag.
        /// </summary>
        public object Clone() {
            // Each item is cloned as a wrapper and then unwrapped, so the new list holds new
            // engine objects. A null entry makes this[i].Clone() throw NullReferenceException.
            Support.ObjectList l = new Support.ObjectList();
            for (int i = 0; i < Count; i++) {
                l.Add(UnwrapHelper(this[i].Clone()));
            }
            return new DAVResourceList(l, this.readOnly);
        }
    }

    /// <summary>
    /// Forwards MoveNext and Reset to the inner enumerator and applies the list's Wrap only when
    /// Current is read, so each read of Current yields a new DAVResource.
    /// </summary>
    public class DAVResourceEnumerator : System.Collections.Generic.IEnumerator<DAVResource> {
        private System.Collections.IEnumerator m_Enumerator;
        /// <summary>
        /// Holds the list's static Wrap, which also returns an existing wrapper unchanged.
        /// </summary>
        private Asn1Codec.ObjectTransform Wrap;
        
        internal DAVResourceEnumerator(System.Collections.IEnumerator enumerator, Asn1Codec.ObjectTransform wrap) {
            m_Enumerator = enumerator;
            Wrap = wrap;
        }
        
        /// <summary>
        /// Null items stay null and are never passed to the delegate.
        /// </summary>
        protected object WrapHelper(object o) {
            if (o != null)
                return Wrap(o);
            return null;
        }

        public DAVResource Current {
            get { return (DAVResource)WrapHelper(m_Enumerator.Current); }
        }

        object System.Collections.IEnumerator.Current {
            get { return WrapHelper(m_Enumerator.Current); }
        }
        
        public bool MoveNext() {
            // No snapshot is taken. Whether changing the list during a loop throws depends on the
            // inner enumerator.
            return m_Enumerator.MoveNext();
        }
        
        public void Reset() {
            m_Enumerator.Reset();
        }

        /// <summary>
        /// Only drops the inner enumerator reference. Any later call throws NullReferenceException.
        /// </summary>
        public void Dispose() {
            m_Enumerator = null;
        }
    }
}
