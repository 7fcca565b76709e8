using System;
using nsoftware.IPWorks;
using Asn1Codec;
using Support;


namespace nsoftware.IPWorks {

public sealed class FileAttachmentList: System.ICloneable, System.Collections.Generic.IList<FileAttachment>, System.Collections.IList {


		private System.Collections.IList m_List;
		private bool readOnly;
		internal FileAttachmentList(System.Collections.IList list, bool readOnly) {
			m_List = list;
			this.readOnly = readOnly;
		}

		public void Add(FileAttachment value) {
			if (readOnly) {
        throw new System.NotSupportedException("Operation prohibited: list is read-only.");
			}
			m_List.Add(this.UnwrapHelper(value));
		}

		public bool Contains(FileAttachment value) {
			return m_List.Contains(this.UnwrapHelper(value));
		}

		public int IndexOf(FileAttachment value) {
			return m_List.IndexOf(this.UnwrapHelper(value));
		}

		public void Insert(int index, FileAttachment value) {
			if (readOnly) {
        throw new System.NotSupportedException("Operation prohibited: list is read-only.");
			}
			m_List.Insert(index, this.UnwrapHelper(value));
		}

		public bool Remove(FileAttachment value) {
			if (readOnly) {
        throw new System.NotSupportedException("Operation prohibited: list is read-only.");
			}
			bool existed = m_List.Contains(this.UnwrapHelper(value));
			m_List.Remove(this.UnwrapHelper(value));
			return existed;
		}

		public void CopyTo(FileAttachment[] array, int index) {
			System.Collections.IEnumerator it = this.GetEnumerator();
			while (it.MoveNext() && index < array.Length) {
				array.SetValue(WrapHelper(it.Current), index++);
			}
		}

		public System.Collections.Generic.IEnumerator<FileAttachment> GetEnumerator() {
      return new FileAttachmentEnumerator(m_List.GetEnumerator(), new Asn1Codec.ObjectTransform(Wrap));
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
				return WrapHelper(m_List[index]);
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
			System.Collections.IEnumerator it = m_List.GetEnumerator();
			while (it.MoveNext() && index < array.Length) {
				array.SetValue(WrapHelper(it.Current), index++);
			}
		}

		private static object Wrap(object o) {
			if (o is FileAttachment) {
				return o;
			}
			return new FileAttachment((Asn1Codec.MailAttachment)o);
		}

		private static object Unwrap(object o) {
			if (o is Asn1Codec.MailAttachment) {
				return o;
			}
			return ((FileAttachment)o).Unwrap();
		}

		private object WrapHelper(object o) {
			return (o == null) ? null : Wrap(o);
		}

		private object UnwrapHelper(object o) {
			return (o == null) ? null : Unwrap(o);
		}

		int System.Collections.Generic.ICollection<FileAttachment>.Count {
			get { return this.get_Count(); }
		}
		int System.Collections.ICollection.Count {
			get { return this.get_Count(); }
		}
		public int get_Count() {
			return m_List.Count;
		}

		bool System.Collections.ICollection.IsSynchronized {
			get { return this.get_IsSynchronized(); }
		}
		public bool get_IsSynchronized() {
			return m_List.IsSynchronized;
		}

		object System.Collections.ICollection.SyncRoot {
			get { return this.get_SyncRoot(); }
		}
		public object get_SyncRoot() {
			return m_List.SyncRoot;
		}

		public void AddRange(FileAttachmentList coll) {
			foreach (FileAttachment o in coll)
				Add((FileAttachment)o.Clone());
		}

		void System.Collections.Generic.ICollection<FileAttachment>.Clear() {
			this.Clear();
		}
		void System.Collections.IList.Clear() {
			this.Clear();
		}
		public void Clear() {
			if (readOnly) {
        throw new System.NotSupportedException("Operation prohibited: list is read-only.");
			}
			m_List.Clear();
		}

		bool System.Collections.IList.IsFixedSize {
			get { return this.get_IsFixedSize(); }
		}
		public bool get_IsFixedSize() {
			return m_List.IsFixedSize;
		}

		bool System.Collections.IList.IsReadOnly {
			get { return this.get_IsReadOnly (); }
		}
		bool System.Collections.Generic.ICollection<FileAttachment>.IsReadOnly {
			get { return this.get_IsReadOnly (); }
		}
		public bool get_IsReadOnly() {
			return readOnly;
		}


		void System.Collections.Generic.IList<FileAttachment>.RemoveAt(int index) {
			this.RemoveAt(index);
		}
		void System.Collections.IList.RemoveAt(int index) {
			this.RemoveAt(index);
		}
		public void RemoveAt(int index) {
			if (readOnly) {
        throw new System.NotSupportedException("Operation prohibited: list is read-only.");
			}
			m_List.RemoveAt(index);
		}

		public FileAttachment this[int index] {
			get {
				return (FileAttachment)WrapHelper(m_List[index]);
			}
			set {
				if (readOnly) {
          throw new System.NotSupportedException("Operation prohibited: list is read-only.");
				}
				m_List[index] = this.UnwrapHelper(value);
			}
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator () {
      return new Asn1Codec.WrappingEnumerator(m_List.GetEnumerator (), new Asn1Codec.ObjectTransform(Wrap));
		}

		public object Clone() {
			Support.ObjectList newList = new Support.ObjectList();
			for (int i = 0; i < get_Count(); i++)
        newList.Add(((FileAttachment)this[i]).Clone());
			return new FileAttachmentList(newList, this.readOnly);
    }
}

public class FileAttachmentEnumerator: System.Collections.Generic.IEnumerator<FileAttachment>  {

		private System.Collections.IEnumerator m_Enumerator;
    private Asn1Codec.ObjectTransform Wrap;
    internal FileAttachmentEnumerator(System.Collections.IEnumerator enumerator, Asn1Codec.ObjectTransform wrap) {
			m_Enumerator = enumerator;
      Wrap = wrap;
		}

		protected object WrapHelper(object o) {
			return (o == null) ? null : Wrap(o);
		}

		public FileAttachment Current {
			get {return (FileAttachment)WrapHelper(m_Enumerator.Current);}
		}

    System.Object System.Collections.IEnumerator.Current {
      get { return this.WrapHelper(m_Enumerator.Current); }
    }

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

public class MessageRecipient: System.ICloneable, System.IDisposable, Asn1Codec.IDescriptiveProperties {


		private Asn1Codec.NamedAddress obj;
		public MessageRecipient() { obj = new Asn1Codec.NamedAddress(); }
		public MessageRecipient(string address) { obj = new Asn1Codec.NamedAddress(address); }
		public MessageRecipient(string address, int recipientType) { obj = new Asn1Codec.NamedAddress(address, recipientType); }

		internal MessageRecipient(Asn1Codec.NamedAddress obj) {
			this.obj = obj;
		}
		internal Asn1Codec.NamedAddress Unwrap() {
			return obj;
		}

		[System.ComponentModel.DefaultValue("")]
		public string Address {
      get {
			  try {
        return obj.GetAddress();
        } catch (Asn1Codec.MailException exc) {
          throw new IPWorksException(exc); 
        }
			}
			set {
			  try {
        obj.SetAddress(value);

        } catch (Asn1Codec.MailException exc) {
          throw new IPWorksException(exc); 
        }
			}
		}

		[System.ComponentModel.DefaultValue("")]
		public string Name {
      get {
			  try {
        return obj.GetDisplayName();
        } catch (Asn1Codec.MailException exc) {
          throw new IPWorksException(exc); 
        }
			}
			set {
			  try {
        obj.SetDisplayName(value);

        } catch (Asn1Codec.MailException exc) {
          throw new IPWorksException(exc); 
        }
			}
		}

		[System.ComponentModel.DefaultValue("")]
		public string Options {
      get {
			  try {
        return obj.GetNote();
        } catch (Asn1Codec.MailException exc) {
          throw new IPWorksException(exc); 
        }
			}
			set {
			  try {
        obj.SetNote(value);

        } catch (Asn1Codec.MailException exc) {
          throw new IPWorksException(exc); 
        }
			}
		}


        [System.ComponentModel.DefaultValue(EmailRecipientTypes.rtTo)]
        public EmailRecipientTypes RecipientType {
            get {
                try {
                    return (EmailRecipientTypes)obj.GetKind();
                }
                catch (Asn1Codec.MailException exc) {
                    throw new IPWorksException(exc);
                }
            }
            set {
                try {
                    obj.SetKind((int)value);

                }
                catch (Asn1Codec.MailException exc) {
                    throw new IPWorksException(exc);
                }
            }
        }

		public void Dispose () {
			if (obj != null)
				if (obj is System.IDisposable)
					((System.IDisposable)obj).Dispose();
			obj = null;
		}

		public object Clone() {
			return new MessageRecipient((Asn1Codec.NamedAddress) obj.Clone());
		}
		
		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
		public string[] GetDescriptiveProps() {
			if (obj is Asn1Codec.IDescriptiveProperties) {
			  return ((Asn1Codec.IDescriptiveProperties)obj).GetDescriptiveProps();
			}

			return new string[0];
		}

		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
		public bool GetShouldSerialize() {
			return (obj is Asn1Codec.IDescriptiveProperties && ((Asn1Codec.IDescriptiveProperties)obj).GetShouldSerialize());
		}
}

public sealed class MessageRecipientList: System.ICloneable, System.Collections.Generic.IList<MessageRecipient>, System.Collections.IList {


		private System.Collections.IList m_List;
		private bool readOnly;
		internal MessageRecipientList(System.Collections.IList list, bool readOnly) {
			m_List = list;
			this.readOnly = readOnly;
		}

		public void Add(MessageRecipient value) {
			if (readOnly) {
        throw new System.NotSupportedException("Operation prohibited: list is read-only.");
			}
			m_List.Add(this.UnwrapHelper(value));
		}

		public bool Contains(MessageRecipient value) {
			return m_List.Contains(this.UnwrapHelper(value));
		}

		public int IndexOf(MessageRecipient value) {
			return m_List.IndexOf(this.UnwrapHelper(value));
		}

		public void Insert(int index, MessageRecipient value) {
			if (readOnly) {
        throw new System.NotSupportedException("Operation prohibited: list is read-only.");
			}
			m_List.Insert(index, this.UnwrapHelper(value));
		}

		public bool Remove(MessageRecipient value) {
			if (readOnly) {
        throw new System.NotSupportedException("Operation prohibited: list is read-only.");
			}
			bool existed = m_List.Contains(this.UnwrapHelper(value));
			m_List.Remove(this.UnwrapHelper(value));
			return existed;
		}

		public void CopyTo(MessageRecipient[] array, int index) {
			System.Collections.IEnumerator it = this.GetEnumerator();
			while (it.MoveNext() && index < array.Length) {
				array.SetValue(WrapHelper(it.Current), index++);
			}
		}

		public System.Collections.Generic.IEnumerator<MessageRecipient> GetEnumerator() {
      return new MessageRecipientEnumerator(m_List.GetEnumerator(), new Asn1Codec.ObjectTransform(Wrap));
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
				return WrapHelper(m_List[index]);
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
			System.Collections.IEnumerator it = m_List.GetEnumerator();
			while (it.MoveNext() && index < array.Length) {
				array.SetValue(WrapHelper(it.Current), index++);
			}
		}

		private static object Wrap(object o) {
			if (o is MessageRecipient) {
				return o;
			}
			return new MessageRecipient((Asn1Codec.NamedAddress)o);
		}

		private static object Unwrap(object o) {
			if (o is Asn1Codec.NamedAddress) {
				return o;
			}
			return ((MessageRecipient)o).Unwrap();
		}

		private object WrapHelper(object o) {
			return (o == null) ? null : Wrap(o);
		}

		private object UnwrapHelper(object o) {
			return (o == null) ? null : Unwrap(o);
		}

		int System.Collections.Generic.ICollection<MessageRecipient>.Count {
			get { return this.get_Count(); }
		}
		int System.Collections.ICollection.Count {
			get { return this.get_Count(); }
		}
		public int get_Count() {
			return m_List.Count;
		}

		bool System.Collections.ICollection.IsSynchronized {
			get { return this.get_IsSynchronized(); }
		}
		public bool get_IsSynchronized() {
			return m_List.IsSynchronized;
		}

		object System.Collections.ICollection.SyncRoot {
			get { return this.get_SyncRoot(); }
		}
		public object get_SyncRoot() {
			return m_List.SyncRoot;
		}

		public void AddRange(MessageRecipientList coll) {
			foreach (MessageRecipient o in coll)
				Add((MessageRecipient)o.Clone());
		}

		void System.Collections.Generic.ICollection<MessageRecipient>.Clear() {
			this.Clear();
		}
		void System.Collections.IList.Clear() {
			this.Clear();
		}
		public void Clear() {
			if (readOnly) {
        throw new System.NotSupportedException("Operation prohibited: list is read-only.");
			}
			m_List.Clear();
		}

		bool System.Collections.IList.IsFixedSize {
			get { return this.get_IsFixedSize(); }
		}
		public bool get_IsFixedSize() {
			return m_List.IsFixedSize;
		}

		bool System.Collections.IList.IsReadOnly {
			get { return this.get_IsReadOnly (); }
		}
		bool System.Collections.Generic.ICollection<MessageRecipient>.IsReadOnly {
			get { return this.get_IsReadOnly (); }
		}
		public bool get_IsReadOnly() {
			return readOnly;
		}


		void System.Collections.Generic.IList<MessageRecipient>.RemoveAt(int index) {
			this.RemoveAt(index);
		}
		void System.Collections.IList.RemoveAt(int index) {
			this.RemoveAt(index);
		}
		public void RemoveAt(int index) {
			if (readOnly) {
        throw new System.NotSupportedException("Operation prohibited: list is read-only.");
			}
			m_List.RemoveAt(index);
		}

		public MessageRecipient this[int index] {
			get {
				return (MessageRecipient)WrapHelper(m_List[index]);
			}
			set {
				if (readOnly) {
          throw new System.NotSupportedException("Operation prohibited: list is read-only.");
				}
				m_List[index] = this.UnwrapHelper(value);
			}
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator () {
      return new Asn1Codec.WrappingEnumerator(m_List.GetEnumerator (), new Asn1Codec.ObjectTransform(Wrap));
		}

		public object Clone() {
			Support.ObjectList newList = new Support.ObjectList();
			for (int i = 0; i < get_Count(); i++)
        newList.Add(((MessageRecipient)this[i]).Clone());
			return new MessageRecipientList(newList, this.readOnly);
    }
}

public class MessageRecipientEnumerator: System.Collections.Generic.IEnumerator<MessageRecipient>  {

		private System.Collections.IEnumerator m_Enumerator;
    private Asn1Codec.ObjectTransform Wrap;
    internal MessageRecipientEnumerator(System.Collections.IEnumerator enumerator, Asn1Codec.ObjectTransform wrap) {
			m_Enumerator = enumerator;
      Wrap = wrap;
		}

		protected object WrapHelper(object o) {
			return (o == null) ? null : Wrap(o);
		}

		public MessageRecipient Current {
			get {return (MessageRecipient)WrapHelper(m_Enumerator.Current);}
		}

    System.Object System.Collections.IEnumerator.Current {
      get { return this.WrapHelper(m_Enumerator.Current); }
    }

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

public class DirEntry: System.ICloneable, System.IDisposable, Asn1Codec.IDescriptiveProperties {


		private Asn1Codec.ResourceInfo obj;
		public DirEntry() { obj = new Asn1Codec.ResourceInfo(); }

		internal DirEntry(Asn1Codec.ResourceInfo obj) {
			this.obj = obj;
		}
		internal Asn1Codec.ResourceInfo Unwrap() {
			return obj;
		}

		[System.ComponentModel.DefaultValue("")]
		public string Entry {
      get {
			  try {
        return obj.GetName();
        } catch (Asn1Codec.MailException exc) {
          throw new IPWorksException(exc); 
        }
			}
		}

		[System.ComponentModel.DefaultValue("")]
		public string FileName {
      get {
			  try {
        return obj.GetPath();
        } catch (Asn1Codec.MailException exc) {
          throw new IPWorksException(exc); 
        }
			}
		}

		[System.ComponentModel.DefaultValue(0)]
		public long FileSize {
      get {
			  try {
        return obj.GetSize();
        } catch (Asn1Codec.MailException exc) {
          throw new IPWorksException(exc); 
        }
			}
		}

		[System.ComponentModel.DefaultValue("")]
		public string FileTime {
      get {
			  try {
        return obj.GetContentType();
        } catch (Asn1Codec.MailException exc) {
          throw new IPWorksException(exc); 
        }
			}
		}

		[System.ComponentModel.DefaultValue(false)]
		public bool IsDir {
      get {
			  try {
        return obj.IsCollection();
        } catch (Asn1Codec.MailException exc) {
          throw new IPWorksException(exc); 
        }
			}
		}


		public void Dispose () {
			if (obj != null)
				if (obj is System.IDisposable)
					((System.IDisposable)obj).Dispose();
			obj = null;
		}

		public object Clone() {
			return new DirEntry((Asn1Codec.ResourceInfo) obj.Clone());
		}
		
		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
		public string[] GetDescriptiveProps() {
			if (obj is Asn1Codec.IDescriptiveProperties) {
			  return ((Asn1Codec.IDescriptiveProperties)obj).GetDescriptiveProps();
			}

			return new string[0];
		}

		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
		public bool GetShouldSerialize() {
			return (obj is Asn1Codec.IDescriptiveProperties && ((Asn1Codec.IDescriptiveProperties)obj).GetShouldSerialize());
		}
}

public sealed class DirEntryList: System.ICloneable, System.Collections.Generic.IList<DirEntry>, System.Collections.IList {


		private System.Collections.IList m_List;
		private bool readOnly;
		internal DirEntryList(System.Collections.IList list, bool readOnly) {
			m_List = list;
			this.readOnly = readOnly;
		}

		public void Add(DirEntry value) {
			if (readOnly) {
        throw new System.NotSupportedException("Operation prohibited: list is read-only.");
			}
			m_List.Add(this.UnwrapHelper(value));
		}

		public bool Contains(DirEntry value) {
			return m_List.Contains(this.UnwrapHelper(value));
		}

		public int IndexOf(DirEntry value) {
			return m_List.IndexOf(this.UnwrapHelper(value));
		}

		public void Insert(int index, DirEntry value) {
			if (readOnly) {
        throw new System.NotSupportedException("Operation prohibited: list is read-only.");
			}
			m_List.Insert(index, this.UnwrapHelper(value));
		}

		public bool Remove(DirEntry value) {
			if (readOnly) {
        throw new System.NotSupportedException("Operation prohibited: list is read-only.");
			}
			bool existed = m_List.Contains(this.UnwrapHelper(value));
			m_List.Remove(this.UnwrapHelper(value));
			return existed;
		}

		public void CopyTo(DirEntry[] array, int index) {
			System.Collections.IEnumerator it = this.GetEnumerator();
			while (it.MoveNext() && index < array.Length) {
				array.SetValue(WrapHelper(it.Current), index++);
			}
		}

		public System.Collections.Generic.IEnumerator<DirEntry> GetEnumerator() {
      return new DirEntryEnumerator(m_List.GetEnumerator(), new Asn1Codec.ObjectTransform(Wrap));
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
				return WrapHelper(m_List[index]);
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
			System.Collections.IEnumerator it = m_List.GetEnumerator();
			while (it.MoveNext() && index < array.Length) {
				array.SetValue(WrapHelper(it.Current), index++);
			}
		}

		private static object Wrap(object o) {
			if (o is DirEntry) {
				return o;
			}
			return new DirEntry((Asn1Codec.ResourceInfo)o);
		}

		private static object Unwrap(object o) {
			if (o is Asn1Codec.ResourceInfo) {
				return o;
			}
			return ((DirEntry)o).Unwrap();
		}

		private object WrapHelper(object o) {
			return (o == null) ? null : Wrap(o);
		}

		private object UnwrapHelper(object o) {
			return (o == null) ? null : Unwrap(o);
		}

		int System.Collections.Generic.ICollection<DirEntry>.Count {
			get { return this.get_Count(); }
		}
		int System.Collections.ICollection.Count {
			get { return this.get_Count(); }
		}
		public int get_Count() {
			return m_List.Count;
		}

		bool System.Collections.ICollection.IsSynchronized {
			get { return this.get_IsSynchronized(); }
		}
		public bool get_IsSynchronized() {
			return m_List.IsSynchronized;
		}

		object System.Collections.ICollection.SyncRoot {
			get { return this.get_SyncRoot(); }
		}
		public object get_SyncRoot() {
			return m_List.SyncRoot;
		}

		public void AddRange(DirEntryList coll) {
			foreach (DirEntry o in coll)
				Add((DirEntry)o.Clone());
		}

		void System.Collections.Generic.ICollection<DirEntry>.Clear() {
			this.Clear();
		}
		void System.Collections.IList.Clear() {
			this.Clear();
		}
		public void Clear() {
			if (readOnly) {
        throw new System.NotSupportedException("Operation prohibited: list is read-only.");
			}
			m_List.Clear();
		}

		bool System.Collections.IList.IsFixedSize {
			get { return this.get_IsFixedSize(); }
		}
		public bool get_IsFixedSize() {
			return m_List.IsFixedSize;
		}

		bool System.Collections.IList.IsReadOnly {
			get { return this.get_IsReadOnly (); }
		}
		bool System.Collections.Generic.ICollection<DirEntry>.IsReadOnly {
			get { return this.get_IsReadOnly (); }
		}
		public bool get_IsReadOnly() {
			return readOnly;
		}


		void System.Collections.Generic.IList<DirEntry>.RemoveAt(int index) {
			this.RemoveAt(index);
		}
		void System.Collections.IList.RemoveAt(int index) {
			this.RemoveAt(index);
		}
		public void RemoveAt(int index) {
			if (readOnly) {
        throw new System.NotSupportedException("Operation prohibited: list is read-only.");
			}
			m_List.RemoveAt(index);
		}

		public DirEntry this[int index] {
			get {
				return (DirEntry)WrapHelper(m_List[index]);
			}
			set {
				if (readOnly) {
          throw new System.NotSupportedException("Operation prohibited: list is read-only.");
				}
				m_List[index] = this.UnwrapHelper(value);
			}
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator () {
      return new Asn1Codec.WrappingEnumerator(m_List.GetEnumerator (), new Asn1Codec.ObjectTransform(Wrap));
		}

		public object Clone() {
			Support.ObjectList newList = new Support.ObjectList();
			for (int i = 0; i < get_Count(); i++)
        newList.Add(((DirEntry)this[i]).Clone());
			return new DirEntryList(newList, this.readOnly);
    }
}

public class DirEntryEnumerator: System.Collections.Generic.IEnumerator<DirEntry>  {

		private System.Collections.IEnumerator m_Enumerator;
    private Asn1Codec.ObjectTransform Wrap;
    internal DirEntryEnumerator(System.Collections.IEnumerator enumerator, Asn1Codec.ObjectTransform wrap) {
			m_Enumerator = enumerator;
      Wrap = wrap;
		}

		protected object WrapHelper(object o) {
			return (o == null) ? null : Wrap(o);
		}

		public DirEntry Current {
			get {return (DirEntry)WrapHelper(m_Enumerator.Current);}
		}

    System.Object System.Collections.IEnumerator.Current {
      get { return this.WrapHelper(m_Enumerator.Current); }
    }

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

public class HTMLImage: System.ICloneable, System.IDisposable, Asn1Codec.IDescriptiveProperties {


		private Asn1Codec.DataBlob obj;
		public HTMLImage() { obj = new Asn1Codec.DataBlob(); }
		public HTMLImage(string file) { obj = new Asn1Codec.DataBlob(file); }

		internal HTMLImage(Asn1Codec.DataBlob obj) {
			this.obj = obj;
		}
		internal Asn1Codec.DataBlob Unwrap() {
			return obj;
		}

		public byte[] DataB {
      get {
			  try {
        return obj.GetBytes();
        } catch (Asn1Codec.MailException exc) {
          throw new IPWorksException(exc); 
        }
			}
			set {
			  try {
        obj.SetBytes( value != null ? (byte[]) value.Clone() : null);

        } catch (Asn1Codec.MailException exc) {
          throw new IPWorksException(exc); 
        }
			}
		}

		public string Data {
      get {
			  try {
        return Support.TextCodec.GetString(obj.GetBytes(), obj.ToDisplayString());
        } catch (Asn1Codec.MailException exc) {
          throw new IPWorksException(exc); 
        }
			}
			set {
			  try {
        obj.SetBytes(Support.TextCodec.GetBytes(value, obj.ToDisplayString()));

        } catch (Asn1Codec.MailException exc) {
          throw new IPWorksException(exc); 
        }
			}
		}
		public void SetData(byte[] data, int offset, int length) {
			try {
			  obj.SetBytesRange(data, offset, length);

			} catch (Asn1Codec.MailException exc) {
		    throw new IPWorksException(exc); 
			}
		}


		[System.ComponentModel.DefaultValue("")]
		public string File {
      get {
			  try {
        return obj.GetTitle();
        } catch (Asn1Codec.MailException exc) {
          throw new IPWorksException(exc); 
        }
			}
			set {
			  try {
        obj.SetTitle(value);

        } catch (Asn1Codec.MailException exc) {
          throw new IPWorksException(exc); 
        }
			}
		}

		[System.ComponentModel.DefaultValue("")]
		public string Id {
      get {
			  try {
        return obj.GetContentId();
        } catch (Asn1Codec.MailException exc) {
          throw new IPWorksException(exc); 
        }
			}
			set {
			  try {
        obj.SetContentId(value);

        } catch (Asn1Codec.MailException exc) {
          throw new IPWorksException(exc); 
        }
			}
		}

		[System.ComponentModel.DefaultValue("")]
		public string ImageType {
      get {
			  try {
        return obj.GetLabel();
        } catch (Asn1Codec.MailException exc) {
          throw new IPWorksException(exc); 
        }
			}
			set {
			  try {
        obj.SetLabel(value);

        } catch (Asn1Codec.MailException exc) {
          throw new IPWorksException(exc); 
        }
			}
		}


		public void Dispose () {
			if (obj != null)
				if (obj is System.IDisposable)
					((System.IDisposable)obj).Dispose();
			obj = null;
		}

		public object Clone() {
			return new HTMLImage((Asn1Codec.DataBlob) obj.Clone());
		}
		
		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
		public string[] GetDescriptiveProps() {
			if (obj is Asn1Codec.IDescriptiveProperties) {
			  return ((Asn1Codec.IDescriptiveProperties)obj).GetDescriptiveProps();
			}

			return new string[0];
		}

		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
		public bool GetShouldSerialize() {
			return (obj is Asn1Codec.IDescriptiveProperties && ((Asn1Codec.IDescriptiveProperties)obj).GetShouldSerialize());
		}
}

}
