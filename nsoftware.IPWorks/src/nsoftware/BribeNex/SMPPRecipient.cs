/*
 * Presents recipient records held by the codec layer as SMPPRecipient objects and as typed lists
 * of them. Each SMPPRecipient keeps a reference to one TextValue record and forwards property
 * reads and writes to it, turning codec failures into BribeNexException. SMPPRecipientList stores
 * bare records in an untyped IList, unwrapping values on the way in and wrapping them on the way
 * out. SMPPRecipientEnumerator applies the same wrapping during enumeration. Wrappers share the
 * stored record rather than copying it, so an edit made through an item read from the list changes
 * the list's own entry.
 */
namespace nsoftware.BribeNex {
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;

/// <summary>
/// Wraps one TextValue record and rethrows its MailException as BribeNexException, so callers only
/// ever see the library's own exception type.
/// </summary>
public class SMPPRecipient : System.ICloneable, System.IDisposable, Asn1Codec.IDescriptiveProperties {
	/// <summary>
	/// The record every property reads and writes. It is shared with whoever supplied it, including
	/// a list, and Dispose sets it to null.
	/// </summary>
	private Asn1Codec.TextValue obj;

	public SMPPRecipient() { 
		obj = new Asn1Codec.TextValue();
	}


	public SMPPRecipient(string address) {
		obj = new Asn1Codec.TextValue(address);
	}


	public SMPPRecipient(string address, int recipientType) {
		obj = new Asn1Codec.TextValue(address, recipientType);
	}


	/// <summary>
	/// Keeps the given record by reference, so setters on this wrapper change that same record.
	/// </summary>
	internal SMPPRecipient(Asn1Codec.TextValue obj) {
		this.obj = obj;
	}

	/// <summary>
	/// The list helpers call this so they can store the bare record instead of the wrapper.
	/// </summary>
	internal Asn1Codec.TextValue Unwrap() {
		return this.obj;
	}





	[DefaultValue("")]
	public string Address
	{
		get {
			try {
				return obj.GetText();
			}
			catch(Asn1Codec.MailException e) { throw new BribeNexException(e); }
		}
		set {
			try {
				obj.SetText(value);
			}
			catch(Asn1Codec.MailException e) { throw new BribeNexException(e); }
		}

	}

	[DefaultValue(SMPPRecipientTypes.smppRecipientTypeNormal)]
	public SMPPRecipientTypes RecipientType
	{
		get {
			try {
				// The record's kind is an int cast straight to the enum with no range check, so a
				// kind outside the defined members comes back as an unnamed enum value.
				return (SMPPRecipientTypes)obj.GetKind();
			}
			catch(Asn1Codec.MailException e) { throw new BribeNexException(e); }
		}
		set {
			try {
				obj.SetKind((int)value);
			}
			catch(Asn1Codec.MailException e) { throw new BribeNexException(e); }
		}

	}



	/// <summary>
	/// Disposes the record only when it implements IDisposable, then drops the reference. A wrapper
	/// taken from a list shares that list's record, so disposing it also disposes the record the
	/// list still holds.
	/// </summary>
	public void Dispose() {
		if (obj != null && (obj is IDisposable)) {
			((IDisposable) obj).Dispose();
		}
		obj = null;
	}

	public object Clone() {
		// Deep copy: the record itself is cloned, so edits to the copy never reach this instance
		// or any list holding the original.
		return new SMPPRecipient((Asn1Codec.TextValue) obj.Clone());
	}



	[EditorBrowsable(EditorBrowsableState.Never)]
	public string[] GetDescriptiveProps() {
		if (obj is Asn1Codec.IDescriptiveProperties) {
			return ((Asn1Codec.IDescriptiveProperties) obj).GetDescriptiveProps();
		}
		// Records that do not implement the interface yield an empty array rather than null.
		return new string[0];
	}

	[EditorBrowsable(EditorBrowsableState.Never)]
	public bool GetShouldSerialize() {
		// Short-circuits to false when the record does not implement the interface.
		return obj is Asn1Codec.IDescriptiveProperties && ((Asn1Codec.IDescriptiveProperties) obj).GetShouldSerialize();
	}

}

/// <summary>
/// Adapts an untyped IList of records to IList&lt;SMPPRecipient&gt;. A read-only flag fixed at
/// construction makes each mutating member throw NotSupportedException before the inner list is
/// touched, while reads and lookups keep working.
/// </summary>
public sealed class SMPPRecipientList : System.ICloneable, IList<SMPPRecipient>, System.Collections.IList {
	/// <summary>
	/// Normally holds bare records. Because Wrap passes SMPPRecipient items through, a list built
	/// over wrappers still reads back correctly.
	/// </summary>
	IList m_List;
	bool readOnly;

	internal SMPPRecipientList(IList list, bool readOnly) {
		m_List = list;
		this.readOnly = readOnly;
	}

	public void Add(SMPPRecipient value) {
		if (readOnly) { throw new System.NotSupportedException("Operation prohibited: list is read-only."); }
		m_List.Add(UnwrapHelper(value));
	}

	public bool Contains(SMPPRecipient value) {
		// The lookup runs on the unwrapped record, so a different wrapper object around a stored
		// record still matches it.
		return m_List.Contains(UnwrapHelper(value));
	}

	public int IndexOf(SMPPRecipient value) {
		return m_List.IndexOf(UnwrapHelper(value));
	}

	public void Insert(int index, SMPPRecipient value) {
		if (readOnly) { throw new System.NotSupportedException("Operation prohibited: list is read-only."); }
		m_List.Insert(index, UnwrapHelper(value));
	}

	public bool Remove(SMPPRecipient value) {
		if (readOnly) { throw new System.NotSupportedException("Operation prohibited: list is read-only."); }
		// The result reports presence before removal. A value that is absent gives false and
		// leaves the list unchanged, but a read-only list throws even then.
		bool contains = m_List.Contains(UnwrapHelper(value));
		m_List.Remove(UnwrapHelper(value));
		return contains;
	}

	public void CopyTo(SMPPRecipient[] array, int index) {
		IEnumerator e = this.GetEnumerator();
		// Copying stops when the array is full instead of throwing. With three items, an array of
		// length 4 and index 2, slots 2 and 3 get the first two items and the third is skipped.
		// Items already come wrapped from the enumerator, and Wrap passes them through.
		while (e.MoveNext() && index < array.Length) {
			array.SetValue(WrapHelper(e.Current), index++);
		}
	}

	public new IEnumerator<SMPPRecipient> GetEnumerator() {
		// Each read of Current builds a new wrapper over the stored record.
		return (IEnumerator<SMPPRecipient>) new SMPPRecipientEnumerator(m_List.GetEnumerator(), new Asn1Codec.ObjectTransform(Wrap));
	}


	// IList implementation
	public int Add(object value) {
		if (readOnly) { throw new System.NotSupportedException("Operation prohibited: list is read-only."); }
		// Returns the position reported by the inner list.
		return m_List.Add(UnwrapHelper(value));
	}

	public bool Contains(object value) {
		return m_List.Contains(UnwrapHelper(value));
	}

	public int IndexOf(object value) {
		return m_List.IndexOf(UnwrapHelper(value));
	}

	public void Insert(int index, object value) {
		if (readOnly) { throw new System.NotSupportedException("Operation prohibited: list is read-only."); }
		m_List.Insert(index, UnwrapHelper(value));
	}

	object IList.this[int index] {
		get {
			return WrapHelper(m_List[index]);
		}
		set {
			if (readOnly) { throw new System.NotSupportedException("Operation prohibited: list is read-only."); }
			m_List[index] = UnwrapHelper(value);
		}
	}

	public void Remove(object value) {
		if (readOnly) { throw new System.NotSupportedException("Operation prohibited: list is read-only."); }
		m_List.Remove(UnwrapHelper(value));
	}

	// ICollection implementation
	public void CopyTo(Array array, int index){
		IEnumerator e = m_List.GetEnumerator();
		while (e.MoveNext() && index < array.Length) {
			array.SetValue(WrapHelper(e.Current), index++);
		}
	}


	// Helper methods
	static object Wrap(object o) {
		// Items that are already wrappers pass through. Anything else is cast to TextValue, so an
		// item of another type throws InvalidCastException.
		if (o is SMPPRecipient) { return o; }
		return new SMPPRecipient((Asn1Codec.TextValue) o);
	}

	static object Unwrap(object o) {
		// Raw records are accepted as they are, so the object-typed members take either records or
		// wrappers.
		if (o is Asn1Codec.TextValue) { return o; }
		return ((SMPPRecipient) o).Unwrap();
	}

	object WrapHelper(object o) {
		if (o != null) return Wrap(o);
		return null;
	}

	object UnwrapHelper(object o) {
		// Null skips unwrapping and reaches the inner list as null, so storing null depends on
		// what that list allows.
		if (o != null) return Unwrap(o);
		return null;
	}


	// ICollection Implementation




	public new int Count { get { return m_List.Count; } }

	int ICollection<SMPPRecipient>.Count { get { return this.Count; } }

	int ICollection.Count { get { return this.Count; } }


	public bool IsSynchronized { get { return m_List.IsSynchronized; } }

	public object SyncRoot { get { return m_List.SyncRoot; } }


	public void AddRange(SMPPRecipientList coll) {
		// Clones each incoming item so the two lists never share records. The read-only check
		// happens in Add, so a read-only target throws on the first item, and an empty source
		// changes nothing.
		foreach (SMPPRecipient o in coll) {
			Add((SMPPRecipient) o.Clone());
		}
	}

	public void Clear() {
		if (readOnly) { throw new System.NotSupportedException("Operation prohibited: list is read-only."); }
		m_List.Clear();
	}

	void ICollection<SMPPRecipient>.Clear() {
		this.Clear();
	}

	void IList.Clear() {
		this.Clear();
	}


	public new bool IsFixedSize { get { return m_List.IsFixedSize; } }

	public new bool IsReadOnly { get { return readOnly; } }

	bool IList.IsReadOnly { get { return this.IsReadOnly; } }

	bool ICollection<SMPPRecipient>.IsReadOnly { get { return this.IsReadOnly; } }



	public void RemoveAt(int index) {
		if (readOnly) { throw new System.NotSupportedException("Operation prohibited: list is read-only."); }
		m_List.RemoveAt(index);
	}

	void IList<SMPPRecipient>.RemoveAt(int index) {
		this.RemoveAt(index);
	}

	void IList.RemoveAt(int index) {
		this.RemoveAt(index);
	}



	public new SMPPRecipient this[int index] {
		get {
			// Each read builds a new wrapper around the stored record, and setting a property on
			// that wrapper changes the list's entry directly.
			return (SMPPRecipient) WrapHelper(m_List[index]);
		}
		set {
			if (readOnly) { throw new System.NotSupportedException("Operation prohibited: list is read-only."); }
			m_List[index] = UnwrapHelper(value);
		}
	}



	// IEnumerable Implementation
	IEnumerator IEnumerable.GetEnumerator() {
		return new Asn1Codec.WrappingEnumerator(m_List.GetEnumerator(), new Asn1Codec.ObjectTransform(Wrap));
	}




	// ICloneable implementation
	public object Clone() {
		// Deep copy: each element is cloned and unwrapped into a fresh ObjectList. The copy keeps
		// the same read-only flag, so a clone of a read-only list is read-only too.
		Support.ObjectList newList = new Support.ObjectList();
		for (int i = 0; i < this.Count; i++) {
			newList.Add(UnwrapHelper(this[i].Clone()));
		}
		return new SMPPRecipientList(newList, readOnly);
	}
}

/// <summary>
/// Adapts an untyped enumerator to IEnumerator&lt;SMPPRecipient&gt; by passing each current item
/// through the supplied wrap function. Position and Reset come straight from the source enumerator.
/// </summary>
public class SMPPRecipientEnumerator : System.Collections.Generic.IEnumerator<SMPPRecipient> {
	System.Collections.IEnumerator m_Enumerator;
	Asn1Codec.ObjectTransform Wrap;

	internal SMPPRecipientEnumerator(System.Collections.IEnumerator enumerator, Asn1Codec.ObjectTransform wrap) {
		m_Enumerator = enumerator;
		this.Wrap = wrap;
	}

	protected object WrapHelper(object o) {
		// Nulls in the source come out as null without calling the transform.
		if (o != null) return Wrap(o);
		return null;
	}



	public new SMPPRecipient Current { get { return (SMPPRecipient) WrapHelper(m_Enumerator.Current); } }

	object IEnumerator.Current { get { return WrapHelper(m_Enumerator.Current); } }


	public bool MoveNext() {
		return m_Enumerator.MoveNext();
	}

	public void Reset() {
		m_Enumerator.Reset();
	}

	public new void Dispose() {
		// Only drops the reference to the source enumerator.
		m_Enumerator = null;
	}

}



}
