/*
 * Presents an untyped inner list of Asn1Codec.DirectoryAttribute values as a list of
 * LDAPAttribute. Every read wraps the stored value in a new LDAPAttribute that shares it, and
 * every write or lookup first unwraps its argument back to the DirectoryAttribute. A read-only
 * flag set at construction makes each mutator throw NotSupportedException but leaves reads and
 * searches open. LDAPAttributeEnumerator applies the same Wrap delegate item by item during
 * enumeration.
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
	
	public sealed class LDAPAttributeList : ICloneable, IList<LDAPAttribute>, IList
	{
		/// <summary>
		/// Kept by reference, so the owner of the inner list and this wrapper see the same
		/// contents.
		/// </summary>
		private IList m_List;
		private bool readOnly;
		
		internal LDAPAttributeList(IList list, bool readOnly)
		{
			m_List = list;
			this.readOnly = readOnly;
		}

		// mutator methods:
		
		public void Add(LDAPAttribute value)
		{
			if (readOnly)
				throw new System.NotSupportedException("Operation prohibited: list is read-only.");
			// Unwrap hands over the attribute's inner object itself, so later changes through that
			// LDAPAttribute, such as setting Value, alter the stored entry.
			m_List.Add(UnwrapHelper(value));
		}
		
		public bool Contains(LDAPAttribute value)
		{
			// A wrapper read from this list unwraps to the very DirectoryAttribute stored here, so
			// it is found even though it is a different wrapper object.
			return m_List.Contains(UnwrapHelper(value));
		}
		
		public int IndexOf(LDAPAttribute value)
		{
			return m_List.IndexOf(UnwrapHelper(value));
		}
		
		public void Insert(int index, LDAPAttribute value)
		{
			if (readOnly)
				throw new System.NotSupportedException("Operation prohibited: list is read-only.");
			m_List.Insert(index, UnwrapHelper(value));
		}
		
		public bool Remove(LDAPAttribute value)
		{
			if (readOnly)
				throw new System.NotSupportedException("Operation prohibited: list is read-only.");
			// IList.Remove gives no result, so Contains runs first; a missing value returns false
			// and changes nothing.
			bool wasInList = m_List.Contains(UnwrapHelper(value));
			m_List.Remove(UnwrapHelper(value));
			return wasInList;
		}
		
		public void CopyTo(LDAPAttribute[] array, int index)
		{
			IEnumerator e = GetEnumerator();
			
			// Stops quietly at the end of the array; with four items, length 3 and index 1, items
			// 0 and 1 land in slots 1 and 2 and the rest are dropped.
			while (e.MoveNext() && index < array.Length)
				array.SetValue(WrapHelper(e.Current), index++);
		}

		public IEnumerator<LDAPAttribute> GetEnumerator()
		{
			return (IEnumerator<LDAPAttribute>)(new LDAPAttributeEnumerator(m_List.GetEnumerator(), new Asn1Codec.ObjectTransform(Wrap)));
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
				// A fresh LDAPAttribute is built on every get, but it wraps the same
				// DirectoryAttribute, so setting AttributeType on it renames the stored attribute.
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
			if (o is LDAPAttribute)
				return o;
			// Anything that is neither wrapper nor DirectoryAttribute throws InvalidCastException
			// here.
			return new LDAPAttribute((Asn1Codec.DirectoryAttribute)o);
		}
		
		private static System.Object Unwrap(Object o)
		{
			if (o is Asn1Codec.DirectoryAttribute)
				return o;
			// A disposed LDAPAttribute has dropped its inner object, so it unwraps to null.
			return ((LDAPAttribute)o).Unwrap();
		}

		private Object WrapHelper(Object o)
		{
			return o != null ? (LDAPAttributeList.Wrap(o)) : null;
		}
		
		private Object UnwrapHelper(Object o)
		{
			// Null passes through unchanged in both directions.
			return o != null ? (LDAPAttributeList.Unwrap(o)) : null;
		}
		
		// IList & ICollection implementation:
		
		public int Count { get { return m_List.Count; } }
		public bool IsSynchronized { get { return m_List.IsSynchronized; } }
		public Object SyncRoot { get { return m_List.SyncRoot; } }
		
		public void AddRange(LDAPAttributeList coll)
		{
			// Clones each attribute, which clones its DirectoryAttribute, so the two lists never
			// share attribute objects; Add enforces read-only.
			foreach (LDAPAttribute ws in coll)
				this.Add((LDAPAttribute)ws.Clone());
		}
		
		public void Clear()
		{
			if (readOnly)
				throw new System.NotSupportedException("Operation prohibited: list is read-only.");
			m_List.Clear();
		}

		public bool IsFixedSize { get { return m_List.IsFixedSize; } }

		/// <summary>
		/// Reflects the wrapper's flag, independent of the inner list's own IsReadOnly.
		/// </summary>
		public bool IsReadOnly { get { return this.readOnly; } }

		public void RemoveAt(int index)
		{
			if (readOnly)
				throw new System.NotSupportedException("Operation prohibited: list is read-only.");
			m_List.RemoveAt(index);
		}
		
		public LDAPAttribute this[int index]
		{
			get
			{
				return (LDAPAttribute)(WrapHelper(m_List[index]));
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
			// Produces a deep copy in a new ArrayList, each entry the unwrapped DirectoryAttribute
			// clone, with the same read-only setting.
			for(int i = 0; i < this.Count; i++)
				tempList.Add(UnwrapHelper(this[i].Clone()));
			return new LDAPAttributeList(tempList, this.readOnly);
		}
	}
	
	// Wrapper for LDAPAttributeList.GetEnumerator; also wraps items as they are returned.

	public class LDAPAttributeEnumerator : IEnumerator<LDAPAttribute>
	{
		private IEnumerator m_Enumerator;
		private Asn1Codec.ObjectTransform Wrap = null;
		
		internal LDAPAttributeEnumerator(IEnumerator enumerator, Asn1Codec.ObjectTransform wrap)
		{
			m_Enumerator = enumerator;
			Wrap = wrap;
		}
		
		protected object WrapHelper(Object o)
		{
			return o != null ? Wrap(o) : null;
		}

		public LDAPAttribute Current
		{
			// Wraps on each access via the list's Wrap, so repeated reads of Current create
			// separate wrappers over one attribute.
			get {return (LDAPAttribute)(WrapHelper(m_Enumerator.Current));}
		}
			
		Object IEnumerator.Current {get{return WrapHelper(m_Enumerator.Current);}}
		
		/// <summary>
		/// MoveNext and Reset forward directly; no wrapping happens until Current is read.
		/// </summary>
		public bool MoveNext(){ return m_Enumerator.MoveNext(); }
		
		public void Reset(){ m_Enumerator.Reset(); }
		
		public void Dispose()
		{
			// Releases only the reference; the inner enumerator is not disposed, and this one is
			// unusable afterwards.
			m_Enumerator = null;
		}
	}
}
