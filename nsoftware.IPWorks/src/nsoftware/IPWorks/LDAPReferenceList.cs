/*
 * Presents an untyped inner list of Asn1Codec.StringValue values as a list of LDAPReference. Reads
 * wrap each stored value in a new LDAPReference that shares it, and writes or lookups unwrap their
 * argument back to the StringValue before touching the inner list. A read-only flag chosen at
 * construction makes each mutator throw NotSupportedException while reads, Contains and IndexOf
 * keep working. LDAPReferenceEnumerator applies Wrap lazily as enumeration advances.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using nsoftware.IPWorks;

namespace nsoftware.IPWorks
{
	// IList wrapper which wraps items as they are returned and unwraps them as they
	// are used by any of the mutator methods.  This eliminates the need to manually
	// unwrap all collections returned by IPWorksX.NET.
	
	public sealed class LDAPReferenceList : ICloneable, IList<LDAPReference>, IList
	{
		/// <summary>
		/// Stored by reference, so contents are shared with whoever supplied the list.
		/// </summary>
		private IList m_List;
		private bool readOnly;
		
		internal LDAPReferenceList(IList list, bool readOnly)
		{
			m_List = list;
			this.readOnly = readOnly;
		}

		// mutator methods:
		
		public void Add(LDAPReference value)
		{
			if (readOnly)
				throw new System.NotSupportedException("Operation prohibited: list is read-only.");
			// Unwrap gives the reference's own StringValue, so the list stores that object rather
			// than a copy.
			m_List.Add(UnwrapHelper(value));
		}
		
		public bool Contains(LDAPReference value)
		{
			// An LDAPReference taken from this list unwraps to the stored StringValue, so it is
			// found even though each read made a new wrapper.
			return m_List.Contains(UnwrapHelper(value));
		}
		
		public int IndexOf(LDAPReference value)
		{
			return m_List.IndexOf(UnwrapHelper(value));
		}
		
		public void Insert(int index, LDAPReference value)
		{
			if (readOnly)
				throw new System.NotSupportedException("Operation prohibited: list is read-only.");
			m_List.Insert(index, UnwrapHelper(value));
		}
		
		public bool Remove(LDAPReference value)
		{
			if (readOnly)
				throw new System.NotSupportedException("Operation prohibited: list is read-only.");
			// Since IList.Remove returns void, Contains supplies the bool; an absent reference
			// leaves the list untouched and yields false.
			bool wasInList = m_List.Contains(UnwrapHelper(value));
			m_List.Remove(UnwrapHelper(value));
			return wasInList;
		}
		
		public void CopyTo(LDAPReference[] array, int index)
		{
			IEnumerator e = GetEnumerator();
			
			// Ends quietly when the array runs out: three references, length 2 and index 0 copy
			// items 0 and 1 and skip item 2.
			while (e.MoveNext() && index < array.Length)
				array.SetValue(WrapHelper(e.Current), index++);
		}

		public IEnumerator<LDAPReference> GetEnumerator()
		{
			return (IEnumerator<LDAPReference>)(new LDAPReferenceEnumerator(m_List.GetEnumerator(), new Asn1Codec.ObjectTransform(Wrap)));
		}
		
		public int Add(System.Object value)
		{
			if (readOnly)
				throw new System.NotSupportedException("Operation prohibited: list is read-only.");
			return m_List.Add(UnwrapHelper(value));
		}
		
		public bool Contains(System.Object value)
		{
			return m_List.Contains(UnwrapHelper(value));
		}
		
		public int IndexOf(System.Object value)
		{
			return m_List.IndexOf(UnwrapHelper(value));
		}
		
		public void Insert(int index, System.Object value)
		{
			if (readOnly)
				throw new System.NotSupportedException("Operation prohibited: list is read-only.");
			m_List.Insert(index, UnwrapHelper(value));
		}

		Object IList.this[int index]
		{
			get
			{
				// Each get creates a new LDAPReference over the same StringValue, so its URL reads
				// the stored text.
				return WrapHelper(m_List[index]);
			}
			set
			{
				if (readOnly)
					throw new System.NotSupportedException("Operation prohibited: list is read-only.");
				m_List[index] = UnwrapHelper(value);
			}
		}

		public void Remove(Object value)
		{
			if (readOnly)
				throw new System.NotSupportedException("Operation prohibited: list is read-only.");
			m_List.Remove(UnwrapHelper(value));
		}

		public void CopyTo(Array array, int index)
		{
			IEnumerator e = m_List.GetEnumerator();
			while (e.MoveNext() && index < array.Length)
				array.SetValue(WrapHelper(e.Current), index++);
		}
		
		// helper methods

		private static System.Object Wrap(Object o)
		{
			if (o is LDAPReference)
				return o;
			// A value of any other type throws InvalidCastException at this cast.
			return new LDAPReference((Asn1Codec.StringValue)o);
		}
		
		private static System.Object Unwrap(Object o)
		{
			if (o is Asn1Codec.StringValue)
				return o;
			// After Dispose an LDAPReference holds no inner object, so it unwraps to null.
			return ((LDAPReference)o).Unwrap();
		}

		private Object WrapHelper(Object o)
		{
			return o != null ? (LDAPReferenceList.Wrap(o)) : null;
		}
		
		private Object UnwrapHelper(Object o)
		{
			return o != null ? (LDAPReferenceList.Unwrap(o)) : null;
		}
		
		// IList & ICollection implementation:
		
		public int Count { get { return m_List.Count; } }
		public bool IsSynchronized { get { return m_List.IsSynchronized; } }
		public Object SyncRoot { get { return m_List.SyncRoot; } }
		
		public void AddRange(LDAPReferenceList coll)
		{
			// Adds clones, each wrapping a cloned StringValue, so the lists do not share entries;
			// Add applies the read-only check.
			foreach (LDAPReference ws in coll)
				this.Add((LDAPReference)ws.Clone());
		}
		
		public void Clear()
		{
			if (readOnly)
				throw new System.NotSupportedException("Operation prohibited: list is read-only.");
			m_List.Clear();
		}

		public bool IsFixedSize { get { return m_List.IsFixedSize; } }

		/// <summary>
		/// Comes from the wrapper's flag, not from the inner list.
		/// </summary>
		public bool IsReadOnly { get { return this.readOnly; } }

		public void RemoveAt(int index)
		{
			if (readOnly)
				throw new System.NotSupportedException("Operation prohibited: list is read-only.");
			m_List.RemoveAt(index);
		}
		
		public LDAPReference this[int index]
		{
			get
			{
				return (LDAPReference)(WrapHelper(m_List[index]));
			}
			set
			{
				if (readOnly)
					throw new System.NotSupportedException("Operation prohibited: list is read-only.");
				m_List[index] = UnwrapHelper(value);
			}
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return (IEnumerator)(new Asn1Codec.WrappingEnumerator(m_List.GetEnumerator(), new Asn1Codec.ObjectTransform(Wrap)));
		}

		public Object Clone()
		{
			ArrayList tempList = new ArrayList();
			// Builds a new ArrayList of unwrapped StringValue clones and carries over the
			// read-only flag.
			for(int i = 0; i < this.Count; i++)
				tempList.Add(UnwrapHelper(this[i].Clone()));
			return new LDAPReferenceList(tempList, this.readOnly);
		}
	}
	
	// Wrapper for LDAPReferenceList.GetEnumerator; also wraps items as they are returned.

	public class LDAPReferenceEnumerator : IEnumerator<LDAPReference>
	{
		private IEnumerator m_Enumerator;
		private Asn1Codec.ObjectTransform Wrap = null;
		
		internal LDAPReferenceEnumerator(IEnumerator enumerator, Asn1Codec.ObjectTransform wrap)
		{
			m_Enumerator = enumerator;
			Wrap = wrap;
		}
		
		protected object WrapHelper(Object o)
		{
			return o != null ? Wrap(o) : null;
		}

		public LDAPReference Current
		{
			// Each access wraps anew via the list's Wrap, so two reads of Current give two
			// distinct objects.
			get {return (LDAPReference)(WrapHelper(m_Enumerator.Current));}
		}
			
		Object IEnumerator.Current {get{return WrapHelper(m_Enumerator.Current);}}
		
		/// <summary>
		/// Moving and resetting go straight to the inner enumerator; wrapping waits for Current.
		/// </summary>
		public bool MoveNext(){ return m_Enumerator.MoveNext(); }
		
		public void Reset(){ m_Enumerator.Reset(); }
		
		public void Dispose()
		{
			// Drops the reference without disposing the inner enumerator; this enumerator cannot
			// be used afterwards.
			m_Enumerator = null;
		}
	}
}
