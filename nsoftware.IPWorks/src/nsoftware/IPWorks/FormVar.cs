/*
 * Exposes engine form-field objects as FormVar wrappers, together with a FormVarList view and a
 * FormVarEnumerator. FormVar forwards each property to one engine accessor and rethrows
 * MailException as IPWorksException. The list keeps raw engine objects, unwraps values on the way
 * in and wraps them again on every read, with null stored and returned as null. A wrapper shares
 * its engine object with the list entry it came from, while Clone and AddRange work with copies.
 * Mutators check the read-only flag before the inner list changes.
 */
namespace nsoftware.IPWorks {
    using System;

    /// <summary>
    /// Wraps one engine form-field object. Engine MailException is rethrown as IPWorksException.
    /// </summary>
    public class FormVar : ICloneable, IDisposable, Asn1Codec.IDescriptiveProperties {
        /// <summary>
        /// The wrapped engine object. It may be shared with a FormVarList entry and becomes null
        /// after Dispose.
        /// </summary>
        private Asn1Codec.FormFieldPart obj;
        
        public FormVar() {
            obj = new Asn1Codec.FormFieldPart();
        }
        public FormVar(string name, string value) {
            // Name and value go straight to the engine constructor, which has no try block, so a
            // MailException thrown here is not translated.
            obj = new Asn1Codec.FormFieldPart(name, value);
        }
        /// <summary>
        /// Adopts the given engine object without copying it. Lists use this, so the wrapper shares
        /// state with the list entry.
        /// </summary>
        internal FormVar(Asn1Codec.FormFieldPart obj) {
            this.obj = obj;
        }

        /// <summary>
        /// Returns the adopted reference itself, so anything the list does with it affects every
        /// wrapper over the same object.
        /// </summary>
        internal Asn1Codec.FormFieldPart Unwrap() {
            return obj;
        }

        /// <summary>
        /// ContentType maps to the engine's content-type accessors and Name maps to its name
        /// accessors. Each setter passes the value through as given, null included.
        /// </summary>
        [System.ComponentModel.DefaultValue("")]
        public string ContentType {
            get {
                // Only MailException is translated. Other exceptions, including
                // NullReferenceException after Dispose, pass through unchanged.
                try { return obj.GetContentType(); }
                catch (Asn1Codec.MailException e) { throw new IPWorksException(e); }
            }
            set {
                try { obj.SetContentType(value); }
                catch (Asn1Codec.MailException e) { throw new IPWorksException(e); }
            }
        }

        [System.ComponentModel.DefaultValue("")]
        public string Name {
            get {
                try { return obj.GetName(); }
                catch (Asn1Codec.MailException e) { throw new IPWorksException(e); }
            }
            set {
                try { obj.SetName(value); }
                catch (Asn1Codec.MailException e) { throw new IPWorksException(e); }
            }
        }

        [System.ComponentModel.DefaultValue("")]
        public string Value {
            get {
                // Value reads and writes the engine's field-name accessors, GetFieldName and
                // SetFieldName.
                try { return obj.GetFieldName(); }
                catch (Asn1Codec.MailException e) { throw new IPWorksException(e); }
            }
            set {
                try { obj.SetFieldName(value); }
                catch (Asn1Codec.MailException e) { throw new IPWorksException(e); }
            }
        }
   
        /// <summary>
        /// Sets obj to null after disposing it, so any later access or Clone throws
        /// NullReferenceException.
        /// </summary>
        public void Dispose() {
            // Disposing a wrapper read from a list also disposes the engine object the list still
            // stores. A repeated Dispose does nothing, because obj is already null.
            if (obj != null && obj is IDisposable) {
            ((IDisposable)obj).Dispose();
        }
        obj = null;
    }

    /// <summary>
    /// Deep copy: the engine object is cloned and then wrapped, so the two do not share state.
    /// </summary>
    public object Clone() {
        // The cast relies on the engine's Clone returning a FormFieldPart. After Dispose, obj is
        // null and this throws NullReferenceException.
        return new FormVar((Asn1Codec.FormFieldPart) obj.Clone());
    }

    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public string[] GetDescriptiveProps() {
            // After Dispose the is test fails on null, so this returns an empty array instead of
            // throwing.
            if (obj is Asn1Codec.IDescriptiveProperties) {
                return ((Asn1Codec.IDescriptiveProperties) obj).GetDescriptiveProps();
            }
            return new String[0];
        }

        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public bool GetShouldSerialize() {
            // The && short-circuits, so a disposed wrapper gives false without reaching the cast.
            return obj is Asn1Codec.IDescriptiveProperties && ((Asn1Codec.IDescriptiveProperties)obj).GetShouldSerialize();
        }
    }

    /// <summary>
    /// Typed view over a list of engine objects. Items are unwrapped when stored and wrapped again
    /// on every read.
    /// </summary>
    public sealed class FormVarList : ICloneable, System.Collections.Generic.IList<FormVar>, System.Collections.IList, System.Collections.ICollection {
        /// <summary>
        /// A reference to the caller's list, not a copy, so Count, SyncRoot and IsFixedSize reflect
        /// that list directly.
        /// </summary>
        private System.Collections.IList m_List;
        private bool readOnly   = false;
        
        /// <summary>
        /// Internal only. The read-only flag is fixed here and cannot be changed later.
        /// </summary>
        internal FormVarList(System.Collections.IList list, bool readOnly) {
            m_List = list;
            this.readOnly = readOnly;
        }
        
        public void Add(FormVar value) {
            if (readOnly) { throw new System.NotSupportedException("Operation prohibited: list is read-only.");}
            // A null value is stored as null, because UnwrapHelper passes null through.
            m_List.Add(UnwrapHelper(value));
        }
        
        /// <summary>
        /// Compares the engine objects, so different wrappers over one engine object match.
        /// </summary>
        public bool Contains(FormVar value) {
            return m_List.Contains(UnwrapHelper(value));
        }
        
        public int IndexOf(FormVar value) {
            return m_List.IndexOf(UnwrapHelper(value));
        }
        
        public void Insert(int index, FormVar value) {
            if (readOnly) { throw new System.NotSupportedException("Operation prohibited: list is read-only.");}
            m_List.Insert(index, UnwrapHelper(value));
        }
        
        /// <summary>
        /// Checks presence first, because IList.Remove gives no result.
        /// </summary>
        public bool Remove(FormVar value) {
            if (readOnly) { throw new System.NotSupportedException("Operation prohibited: list is read-only.");}
            // Unwrapping twice yields the same engine reference, so the presence test and the
            // removal act on the same object.
            bool result = m_List.Contains(UnwrapHelper(value));
            m_List.Remove(UnwrapHelper(value));
            return result;
        }

        /// <summary>
        /// Stops quietly when the array is full. For example, 4 items copied into a length-3 array
        /// at index 0 writes only items 0 to 2.
        /// </summary>
        public void CopyTo(FormVar[] array, int index) {
            // e.Current is already a FormVar, and Wrap returns it unchanged, so no extra wrapper
            // is built.
            System.Collections.IEnumerator e = GetEnumerator();
            while (e.MoveNext() && index < array.Length) {
                array.SetValue(WrapHelper(e.Current), index++);
            }
        }

        public System.Collections.Generic.IEnumerator<FormVar> GetEnumerator() {
            // Each call creates a fresh enumerator, so separate loops do not share position.
            return new FormVarEnumerator(m_List.GetEnumerator(), new Asn1Codec.ObjectTransform(Wrap));
        }
        
        public int Add(object value) {
            if (readOnly) { throw new System.NotSupportedException("Operation prohibited: list is read-only.");}
            // Returns the index the inner list gives for the new entry.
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
            // This overload walks the raw inner list, so WrapHelper creates each wrapper. If the
            // array's element type cannot hold a FormVar, SetValue throws.
            System.Collections.IEnumerator e = m_List.GetEnumerator();
            while (e.MoveNext() && index < array.Length) {
                array.SetValue(WrapHelper(e.Current), index++);
            }
        }
        
        /// <summary>
        /// A FormVar passes through unchanged. Any other non-engine type throws
        /// InvalidCastException at the cast.
        /// </summary>
        private static object Wrap(object o) {
            if (o is FormVar)
                return o;
            return new FormVar((Asn1Codec.FormFieldPart)o);
        }

        /// <summary>
        /// Accepts either a wrapper or a raw engine object. Other types throw InvalidCastException.
        /// </summary>
        private static object Unwrap(object o) {
            if (o is Asn1Codec.FormFieldPart)
                return o;
            return ((FormVar)o).Unwrap();
        }

        /// <summary>
        /// Without this check, a null slot would become a FormVar over a null engine object,
        /// because casting null succeeds.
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

        int System.Collections.Generic.ICollection<FormVar>.Count {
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
        /// Adds clones so the lists share no entries. On a read-only list, the first Add throws
        /// before any change.
        /// </summary>
        public void AddRange(FormVarList coll) {
            // A null coll or a null entry throws NullReferenceException, and the entries already
            // added stay in the list.
            foreach (FormVar o in coll) {
                Add((FormVar)o.Clone());
            }
        }

        public void Clear() {
            if (readOnly) { throw new System.NotSupportedException("Operation prohibited: list is read-only.");}
            m_List.Clear();
        }

        void System.Collections.Generic.ICollection<FormVar>.Clear() { Clear(); }

        void System.Collections.IList.Clear() { Clear(); }

        public bool IsFixedSize {
            get { return m_List.IsFixedSize; }
        }

        public bool IsReadOnly {
            // Reflects only the constructor flag, not whether the inner list itself is read-only.
            get { return readOnly; }
        }

        bool System.Collections.Generic.ICollection<FormVar>.IsReadOnly {
            get { return IsReadOnly; }
        }

        bool System.Collections.IList.IsReadOnly {
            get { return IsReadOnly; }
        }

        public void RemoveAt(int index) {
            if (readOnly) { throw new System.NotSupportedException("Operation prohibited: list is read-only.");}
            m_List.RemoveAt(index);
        }

        void System.Collections.Generic.IList<FormVar>.RemoveAt(int index) { RemoveAt(index); }

        void System.Collections.IList.RemoveAt(int index) { RemoveAt(index); }

        public FormVar this[int index] {
            // Each read returns a new wrapper, so two reads of one index differ by reference but
            // share an engine object.
            get { return (FormVar)WrapHelper(m_List[index]); }
            set {
                if (readOnly) { throw new System.NotSupportedException("Operation prohibited: list is read-only.");}
                m_List[index] = UnwrapHelper(value);
            }
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() {
            // Uses the same Wrap transform, so a non-generic foreach yields wrappers as well.
            return new Asn1Codec.WrappingEnumerator(m_List.GetEnumerator(), new Asn1Codec.ObjectTransform(Wrap));
        }

        /// <summary>
        /// Deep copy that keeps the read-only flag.
        /// </summary>
        public object Clone() {
            Support.ObjectList l = new Support.ObjectList();
            for (int i = 0; i < Count; i++) {
                // The cloned wrapper is unwrapped, so the new list holds new engine objects. A
                // null entry makes this[i].Clone() throw NullReferenceException.
                l.Add(UnwrapHelper(this[i].Clone()));
            }
            return new FormVarList(l, this.readOnly);
        }
    }

    /// <summary>
    /// Moves through the inner enumerator and applies Wrap only when Current is read, so every read
    /// of Current returns a new FormVar.
    /// </summary>
    public class FormVarEnumerator : System.Collections.Generic.IEnumerator<FormVar> {
        private System.Collections.IEnumerator m_Enumerator;
        /// <summary>
        /// Holds the list's static Wrap, which also returns an existing FormVar unchanged.
        /// </summary>
        private Asn1Codec.ObjectTransform Wrap;
        
        internal FormVarEnumerator(System.Collections.IEnumerator enumerator, Asn1Codec.ObjectTransform wrap) {
            m_Enumerator = enumerator;
            Wrap = wrap;
        }
        
        /// <summary>
        /// Null items are returned as null and never reach the delegate.
        /// </summary>
        protected object WrapHelper(object o) {
            if (o != null)
                return Wrap(o);
            return null;
        }

        public FormVar Current {
            get { return (FormVar)WrapHelper(m_Enumerator.Current); }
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
        /// Only drops the inner enumerator reference. Any later MoveNext, Current or Reset throws
        /// NullReferenceException.
        /// </summary>
        public void Dispose() {
            m_Enumerator = null;
        }
    }
}
