/*
 * Exposes internal Asn1Codec.DavProperty objects to callers as a public DAVProperty type and as a
 * list of those. DAVProperty holds one internal object and forwards each property to one of its
 * getters or setters, converting Asn1Codec.MailException into IPWorksException. DAVPropertyList is
 * a view over an existing non-generic IList of internal objects. Every write unwraps the
 * DAVProperty so the inner object is stored, and every read wraps the stored object in a new
 * DAVProperty. DAVPropertyEnumerator applies the same wrapping while iterating, and a read-only
 * flag set at construction blocks every method that changes the list.
 */
namespace nsoftware.IPWorks {
    using System;

    public class DAVProperty : ICloneable, IDisposable, Asn1Codec.IDescriptiveProperties {
        /// <summary>
        /// The wrapped object that every property reads and writes. Dispose sets it to null, and
        /// any property access after that fails with NullReferenceException, which the
        /// MailException handlers do not catch.
        /// </summary>
        private Asn1Codec.DavProperty obj;
        
        public DAVProperty() {
            obj = new Asn1Codec.DavProperty();
        }
        public DAVProperty(string name) {
            obj = new Asn1Codec.DavProperty(name);
        }
        /// <summary>
        /// Adopts an existing internal object without copying it, so changes made through this
        /// wrapper show up wherever that object is stored, such as in the list behind a
        /// DAVPropertyList.
        /// </summary>
        internal DAVProperty(Asn1Codec.DavProperty obj) {
            this.obj = obj;
        }

        internal Asn1Codec.DavProperty Unwrap() {
            return obj;
        }

        /// <summary>
        /// Forwards to the wrapped object's description accessors. As with every property here,
        /// only Asn1Codec.MailException is converted, and other exceptions pass through unchanged.
        /// </summary>
        [System.ComponentModel.DefaultValue("")]
        public string Attr {
            get {
                try { return obj.GetDescription(); }
                catch (Asn1Codec.MailException e) { throw new IPWorksException(e); }
            }
            set {
                try { obj.SetDescription(value); }
                catch (Asn1Codec.MailException e) { throw new IPWorksException(e); }
            }
        }

        /// <summary>
        /// Reads and writes the wrapped object's href.
        /// </summary>
        [System.ComponentModel.DefaultValue("")]
        public string Name {
            get {
                try { return obj.GetHref(); }
                catch (Asn1Codec.MailException e) { throw new IPWorksException(e); }
            }
            set {
                try { obj.SetHref(value); }
                catch (Asn1Codec.MailException e) { throw new IPWorksException(e); }
            }
        }

        /// <summary>
        /// Backed by the wrapped object's XML namespace accessors.
        /// </summary>
        [System.ComponentModel.DefaultValue("")]
        public string NamespaceURI {
            get {
                try { return obj.GetXmlNamespace(); }
                catch (Asn1Codec.MailException e) { throw new IPWorksException(e); }
            }
            set {
                try { obj.SetXmlNamespace(value); }
                catch (Asn1Codec.MailException e) { throw new IPWorksException(e); }
            }
        }

        /// <summary>
        /// Stored as an integer through the depth accessors. The setter writes the enum's numeric
        /// value and the getter casts the stored integer back, so an integer with no matching
        /// member comes back as an unnamed enum value rather than an error.
        /// </summary>
        [System.ComponentModel.DefaultValue(DAVPropertyOperations.opNone)]
        public DAVPropertyOperations Operation {
            get {
                try { return (DAVPropertyOperations)obj.GetDepth(); }
                catch (Asn1Codec.MailException e) { throw new IPWorksException(e); }
            }
            set {
                try { obj.SetDepth((int)value); }
                catch (Asn1Codec.MailException e) { throw new IPWorksException(e); }
            }
        }

        /// <summary>
        /// Has no setter, so its value comes only from what the wrapped object already holds.
        /// </summary>
        [System.ComponentModel.DefaultValue("")]
        public string Status {
            get {
                try { return obj.GetValue(); }
                catch (Asn1Codec.MailException e) { throw new IPWorksException(e); }
            }
        }

        /// <summary>
        /// Backed by the wrapped object's item type accessors.
        /// </summary>
        [System.ComponentModel.DefaultValue("")]
        public string Value {
            get {
                try { return obj.GetItemType(); }
                catch (Asn1Codec.MailException e) { throw new IPWorksException(e); }
            }
            set {
                try { obj.SetItemType(value); }
                catch (Asn1Codec.MailException e) { throw new IPWorksException(e); }
            }
        }
   
        /// <summary>
        /// Disposes the wrapped object only if it implements IDisposable, then drops the reference
        /// in every case. A second call is harmless because the null check skips it.
        /// </summary>
        public void Dispose() {
            if (obj != null && obj is IDisposable) {
            ((IDisposable)obj).Dispose();
        }
        obj = null;
    }

    /// <summary>
    /// Returns a new wrapper around whatever the wrapped object's Clone returns, so the copy never
    /// shares this wrapper instance. It throws if called after Dispose.
    /// </summary>
    public object Clone() {
        return new DAVProperty((Asn1Codec.DavProperty) obj.Clone());
    }

    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public string[] GetDescriptiveProps() {
            // Returns an empty array rather than null when the wrapped object does not implement
            // the interface, so callers can iterate the result directly.
            if (obj is Asn1Codec.IDescriptiveProperties) {
                return ((Asn1Codec.IDescriptiveProperties) obj).GetDescriptiveProps();
            }
            return new String[0];
        }

        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public bool GetShouldSerialize() {
            // Returns false when the wrapped object does not implement the interface.
            return obj is Asn1Codec.IDescriptiveProperties && ((Asn1Codec.IDescriptiveProperties)obj).GetShouldSerialize();
        }
    }

    public sealed class DAVPropertyList : ICloneable, System.Collections.Generic.IList<DAVProperty>, System.Collections.IList, System.Collections.ICollection {
        /// <summary>
        /// The shared backing list. It holds internal Asn1Codec.DavProperty objects or nulls, never
        /// DAVProperty wrappers, because every write path goes through UnwrapHelper.
        /// </summary>
        private System.Collections.IList m_List;
        private bool readOnly   = false;
        
        /// <summary>
        /// Keeps a reference to the given list rather than copying it, so the owner of that list
        /// sees every change made here.
        /// </summary>
        internal DAVPropertyList(System.Collections.IList list, bool readOnly) {
            m_List = list;
            this.readOnly = readOnly;
        }
        
        public void Add(DAVProperty value) {
            if (readOnly) { throw new System.NotSupportedException("Operation prohibited: list is read-only.");}
            m_List.Add(UnwrapHelper(value));
        }
        
        /// <summary>
        /// Compares the unwrapped inner object, so a wrapper read from this list still matches even
        /// though each read creates a new wrapper instance.
        /// </summary>
        public bool Contains(DAVProperty value) {
            return m_List.Contains(UnwrapHelper(value));
        }
        
        public int IndexOf(DAVProperty value) {
            return m_List.IndexOf(UnwrapHelper(value));
        }
        
        public void Insert(int index, DAVProperty value) {
            if (readOnly) { throw new System.NotSupportedException("Operation prohibited: list is read-only.");}
            m_List.Insert(index, UnwrapHelper(value));
        }
        
        /// <summary>
        /// Checks membership first because the non-generic IList.Remove returns nothing. The result
        /// is true only if the inner object was present before removal.
        /// </summary>
        public bool Remove(DAVProperty value) {
            if (readOnly) { throw new System.NotSupportedException("Operation prohibited: list is read-only.");}
            bool result = m_List.Contains(UnwrapHelper(value));
            m_List.Remove(UnwrapHelper(value));
            return result;
        }

        /// <summary>
        /// Copies until either the source or the array runs out, and does not throw when space is
        /// short. For example, five items copied into an array of length 4 starting at index 2 fill
        /// slots 2 and 3 with items 0 and 1. The generic enumerator already yields wrappers, and
        /// Wrap returns a DAVProperty unchanged, so no item is wrapped twice.
        /// </summary>
        public void CopyTo(DAVProperty[] array, int index) {
            System.Collections.IEnumerator e = GetEnumerator();
            while (e.MoveNext() && index < array.Length) {
                array.SetValue(WrapHelper(e.Current), index++);
            }
        }

        public System.Collections.Generic.IEnumerator<DAVProperty> GetEnumerator() {
            return new DAVPropertyEnumerator(m_List.GetEnumerator(), new Asn1Codec.ObjectTransform(Wrap));
        }
        
        /// <summary>
        /// Returns the position reported by the backing list.
        /// </summary>
        public int Add(object value) {
            if (readOnly) { throw new System.NotSupportedException("Operation prohibited: list is read-only.");}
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
        
        /// <summary>
        /// Reads raw inner objects from the backing list and wraps each one once. The same
        /// stop-when-full rule as the generic CopyTo applies.
        /// </summary>
        public void CopyTo(System.Array array, int index) {
            System.Collections.IEnumerator e = m_List.GetEnumerator();
            while (e.MoveNext() && index < array.Length) {
                array.SetValue(WrapHelper(e.Current), index++);
            }
        }
        
        /// <summary>
        /// Passes an existing wrapper through unchanged and wraps anything else, so it is safe to
        /// run on values that are already wrapped. An object of any other type throws
        /// InvalidCastException.
        /// </summary>
        private static object Wrap(object o) {
            if (o is DAVProperty)
                return o;
            return new DAVProperty((Asn1Codec.DavProperty)o);
        }

        /// <summary>
        /// The reverse of Wrap. It accepts either form and returns the inner object, so the generic
        /// and object-typed members can share it.
        /// </summary>
        private static object Unwrap(object o) {
            if (o is Asn1Codec.DavProperty)
                return o;
            return ((DAVProperty)o).Unwrap();
        }

        /// <summary>
        /// Keeps null as null in both directions, so null entries in the backing list round-trip
        /// without a failing cast.
        /// </summary>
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
            get { return m_List.Count; }
        }

        int System.Collections.Generic.ICollection<DAVProperty>.Count {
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
        /// Adds a clone of each item rather than the item itself, so the two lists do not share
        /// wrappers. Each add goes through Add, so a read-only target throws on the first item.
        /// </summary>
        public void AddRange(DAVPropertyList coll) {
            foreach (DAVProperty o in coll) {
                Add((DAVProperty)o.Clone());
            }
        }

        public void Clear() {
            if (readOnly) { throw new System.NotSupportedException("Operation prohibited: list is read-only.");}
            m_List.Clear();
        }

        void System.Collections.Generic.ICollection<DAVProperty>.Clear() { Clear(); }

        void System.Collections.IList.Clear() { Clear(); }

        /// <summary>
        /// Comes from the backing list and does not depend on the read-only flag.
        /// </summary>
        public bool IsFixedSize {
            get { return m_List.IsFixedSize; }
        }

        /// <summary>
        /// Reports only the flag passed at construction, not the backing list's own read-only
        /// state.
        /// </summary>
        public bool IsReadOnly {
            get { return readOnly; }
        }

        bool System.Collections.IList.IsReadOnly {
            get { return IsReadOnly; }
        }

        bool System.Collections.Generic.ICollection<DAVProperty>.IsReadOnly {
            get { return IsReadOnly; }
        }

        public void RemoveAt(int index) {
            if (readOnly) { throw new System.NotSupportedException("Operation prohibited: list is read-only.");}
            m_List.RemoveAt(index);
        }

        void System.Collections.Generic.IList<DAVProperty>.RemoveAt(int index) { RemoveAt(index); }

        void System.Collections.IList.RemoveAt(int index) { RemoveAt(index); }

        /// <summary>
        /// Each get returns a new wrapper around the stored object, so two reads of the same index
        /// give different DAVProperty instances that share one inner object.
        /// </summary>
        public DAVProperty this[int index] {
            get { return (DAVProperty)WrapHelper(m_List[index]); }
            set {
                if (readOnly) { throw new System.NotSupportedException("Operation prohibited: list is read-only.");}
                m_List[index] = UnwrapHelper(value);
            }
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() {
            return new Asn1Codec.WrappingEnumerator(m_List.GetEnumerator(), new Asn1Codec.ObjectTransform(Wrap));
        }

        /// <summary>
        /// Builds a new backing list of cloned inner objects, so the copy shares no items with this
        /// list, and keeps the same read-only flag.
        /// </summary>
        public object Clone() {
            Support.ObjectList l = new Support.ObjectList();
            for (int i = 0; i < Count; i++) {
                l.Add(UnwrapHelper(this[i].Clone()));
            }
            return new DAVPropertyList(l, this.readOnly);
        }
    }

    /// <summary>
    /// Walks the backing list's enumerator and converts each raw item through the transform every
    /// time Current is read, so reading Current twice gives two separate wrappers.
    /// </summary>
    public class DAVPropertyEnumerator : System.Collections.Generic.IEnumerator<DAVProperty> {
        private System.Collections.IEnumerator m_Enumerator;
        private Asn1Codec.ObjectTransform Wrap;
        
        internal DAVPropertyEnumerator(System.Collections.IEnumerator enumerator, Asn1Codec.ObjectTransform wrap) {
            m_Enumerator = enumerator;
            Wrap = wrap;
        }
        
        protected object WrapHelper(object o) {
            if (o != null)
                return Wrap(o);
            return null;
        }

        public DAVProperty Current {
            get { return (DAVProperty)WrapHelper(m_Enumerator.Current); }
        }

        object System.Collections.IEnumerator.Current {
            get { return WrapHelper(m_Enumerator.Current); }
        }
        
        public bool MoveNext() {
            return m_Enumerator.MoveNext();
        }
        
        public void Reset() {
            m_Enumerator.Reset();
        }

        /// <summary>
        /// Drops the reference without disposing the inner enumerator. Any later call to MoveNext,
        /// Reset or Current throws NullReferenceException.
        /// </summary>
        public void Dispose() {
            m_Enumerator = null;
        }
    }
}
