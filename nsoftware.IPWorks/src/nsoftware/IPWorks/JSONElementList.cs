/*
 * Presents an untyped inner list of Asn1Codec.PathNode values as a list of JSONElement. Reads
 * through the indexers, the enumerators and CopyTo pass each stored value through Wrap, which
 * builds a new JSONElement around it. Arguments to writes and lookups pass through Unwrap before
 * they reach the inner list. A read-only flag fixed at construction makes every mutator throw
 * NotSupportedException, while reads, Contains and IndexOf stay allowed. JSONElementEnumerator
 * carries the Wrap delegate, so foreach wraps items one at a time as they are read.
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
	
	public sealed class JSONElementList : ICloneable, IList<JSONElement>, IList
	{
		/// <summary>
		/// Held by reference and not copied, so changes made through any other reference to this
		/// list appear here too.
		/// </summary>
		private IList m_List;
		/// <summary>
		/// Gates only this wrapper's mutators, not the inner list itself.
		/// </summary>
		private bool readOnly;
		
		internal JSONElementList(IList list, bool readOnly)
		{
			m_List = list;
			this.readOnly = readOnly;
		}

		// mutator methods:
		
		public void Add(JSONElement value)
		{
			if (readOnly)
				throw new System.NotSupportedException("Operation prohibited: list is read-only.");
			// Null is stored as null; any object that is neither a JSONElement nor a PathNode
			// fails the cast in Unwrap.
			m_List.Add(UnwrapHelper(value));
		}
		
		public bool Contains(JSONElement value)
		{
			// The lookup runs on the unwrapped value, because every read hands out a fresh wrapper
			// object.
			return m_List.Contains(UnwrapHelper(value));
		}
		
		public int IndexOf(JSONElement value)
		{
			return m_List.IndexOf(UnwrapHelper(value));
		}
		
		public void Insert(int index, JSONElement value)
		{
			if (readOnly)
				throw new System.NotSupportedException("Operation prohibited: list is read-only.");
			m_List.Insert(index, UnwrapHelper(value));
		}
		
		public bool Remove(JSONElement value)
		{
			if (readOnly)
				throw new System.NotSupportedException("Operation prohibited: list is read-only.");
			// IList.Remove returns nothing, so membership is tested first to produce the result;
			// an absent value leaves the list unchanged and returns false.
			bool wasInList = m_List.Contains(UnwrapHelper(value));
			m_List.Remove(UnwrapHelper(value));
			return wasInList;
		}
		
		public void CopyTo(JSONElement[] array, int index)
		{
			// This enumerator already wraps items, and Wrap returns an existing JSONElement
			// unchanged, so nothing is wrapped twice.
			IEnumerator e = GetEnumerator();
			
			// Copying stops without error when the array is full: five items, an array of length 4
			// and index 2 fill slots 2 and 3 with items 0 and 1 and skip the rest.
			while (e.MoveNext() && index < array.Length)
				array.SetValue(WrapHelper(e.Current), index++);
		}

		public IEnumerator<JSONElement> GetEnumerator()
		{
			return (IEnumerator<JSONElement>)(new JSONElementEnumerator(m_List.GetEnumerator(), new Asn1Codec.ObjectTransform(Wrap)));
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
				// Each get builds a new wrapper around the stored node, so two reads of one index
				// return different objects.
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
			// Unlike the typed overload, this walks the raw inner list and wraps each item here.
			IEnumerator e = m_List.GetEnumerator();
			while (e.MoveNext() && index < array.Length)
				array.SetValue(WrapHelper(e.Current), index++);
		}
		
		// helper methods

		private static System.Object Wrap(Object o)
		{
			// An already wrapped value comes back as is, so applying Wrap twice has no further
			// effect.
			if (o is JSONElement)
				return o;
			// Every other non-null value must be a PathNode, or the cast throws
			// InvalidCastException.
			return new JSONElement((Asn1Codec.PathNode)o);
		}
		
		private static System.Object Unwrap(Object o)
		{
			if (o is Asn1Codec.PathNode)
				return o;
			return ((JSONElement)o).Unwrap();
		}

		private Object WrapHelper(Object o)
		{
			return o != null ? (JSONElementList.Wrap(o)) : null;
		}
		
		private Object UnwrapHelper(Object o)
		{
			return o != null ? (JSONElementList.Unwrap(o)) : null;
		}
		
		// IList & ICollection implementation:
		
		public int Count { get { return m_List.Count; } }
		public bool IsSynchronized { get { return m_List.IsSynchronized; } }
		public Object SyncRoot { get { return m_List.SyncRoot; } }
		
		/// <summary>
		/// Each source element is cloned before Add, so the lists hold separate objects; Add's
		/// read-only check throws on the first item.
		/// </summary>
		public void AddRange(JSONElementList coll)
		{
			foreach (JSONElement ws in coll)
				this.Add((JSONElement)ws.Clone());
		}
		
		public void Clear()
		{
			if (readOnly)
				throw new System.NotSupportedException("Operation prohibited: list is read-only.");
			m_List.Clear();
		}

		public bool IsFixedSize { get { return m_List.IsFixedSize; } }

		public bool IsReadOnly { get { return this.readOnly; } }

		public void RemoveAt(int index)
		{
			if (readOnly)
				throw new System.NotSupportedException("Operation prohibited: list is read-only.");
			m_List.RemoveAt(index);
		}
		
		public JSONElement this[int index]
		{
			get
			{
				// The cast holds because Wrap yields only a JSONElement, and WrapHelper only that
				// or null.
				return (JSONElement)(WrapHelper(m_List[index]));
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
			// The copy always uses an ArrayList, holds a clone of each element in unwrapped form
			// and keeps this list's read-only flag.
			ArrayList tempList = new ArrayList();
			for(int i = 0; i < this.Count; i++)
				tempList.Add(UnwrapHelper(this[i].Clone()));
			return new JSONElementList(tempList, this.readOnly);
		}
	}
	
	// Wrapper for JSONElementList.GetEnumerator; also wraps items as they are returned.

	public class JSONElementEnumerator : IEnumerator<JSONElement>
	{
		private IEnumerator m_Enumerator;
		private Asn1Codec.ObjectTransform Wrap = null;
		
		internal JSONElementEnumerator(IEnumerator enumerator, Asn1Codec.ObjectTransform wrap)
		{
			m_Enumerator = enumerator;
			Wrap = wrap;
		}
		
		protected object WrapHelper(Object o)
		{
			return o != null ? Wrap(o) : null;
		}

		public JSONElement Current
		{
			// Wraps again on every access, so reading Current twice yields two wrapper objects
			// over one item.
			get {return (JSONElement)(WrapHelper(m_Enumerator.Current));}
		}
			
		Object IEnumerator.Current {get{return WrapHelper(m_Enumerator.Current);}}
		
		public bool MoveNext(){ return m_Enumerator.MoveNext(); }
		
		public void Reset(){ m_Enumerator.Reset(); }
		
		public void Dispose()
		{
			// Only drops the reference to the inner enumerator; this enumerator cannot be used
			// afterwards.
			m_Enumerator = null;
		}
	}
}
