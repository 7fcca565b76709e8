using System;
using System.Collections;

namespace Support
{
	/// <summary>
	/// Growable list of objects (a vector), also used as a stack through Push, Peek and IsEmpty.
	/// </summary>
	internal class ObjectList : IList
	{
		private readonly ArrayList items;

		public ObjectList()
		{
			items = new ArrayList();
		}

		public ObjectList(int capacity)
		{
			items = new ArrayList(capacity < 0 ? 0 : capacity);
		}

		public int Count
		{
			get { return items.Count; }
		}

		public object this[int index]
		{
			get { return items[index]; }
			set { items[index] = value; }
		}

		public void Add(object item)
		{
			items.Add(item);
		}

		public void Push(object item)
		{
			items.Add(item);
		}

		/// <summary>
		/// Appends every element of the other list.
		/// </summary>
		public void AddAll(ObjectList other)
		{
			items.AddRange(other.items);
		}

		public int GetCount()
		{
			return items.Count;
		}

		public bool IsEmpty()
		{
			return items.Count == 0;
		}

		public object GetItem(int index)
		{
			return items[index];
		}

		/// <summary>
		/// The last element, or null when the list is empty.
		/// </summary>
		public object Peek()
		{
			return items.Count == 0 ? null : items[items.Count - 1];
		}

		public object Last()
		{
			return items[items.Count - 1];
		}

		public void SetItem(object item, int index)
		{
			items[index] = item;
		}

		/// <summary>
		/// Cuts the list to the given size, or fills it up to that size with nulls.
		/// </summary>
		public void SetSize(int size)
		{
			if (size < items.Count)
			{
				items.RemoveRange(size, items.Count - size);
			}
			while (items.Count < size)
			{
				items.Add(null);
			}
		}

		public void Insert(object item, int index)
		{
			items.Insert(index, item);
		}

		public void RemoveAt(int index)
		{
			items.RemoveAt(index);
		}

		/// <summary>
		/// Removes the first element equal to the given one.
		/// </summary>
		public void Remove(object item)
		{
			items.Remove(item);
		}

		public void Clear()
		{
			items.Clear();
		}

		public bool Contains(object item)
		{
			return items.Contains(item);
		}

		public int IndexOf(object item)
		{
			return items.IndexOf(item);
		}

		/// <summary>
		/// Copies the elements into the given array and returns it.
		/// </summary>
		public object[] ToArray(object[] target)
		{
			if (target == null || target.Length < items.Count)
			{
				target = (object[]) Array.CreateInstance(target == null ? typeof(object) : target.GetType().GetElementType(), items.Count);
			}
			items.CopyTo(target, 0);
			return target;
		}

		public Array ToArray(Type elementType)
		{
			return items.ToArray(elementType);
		}

		public IEnumerator GetEnumerator()
		{
			return items.GetEnumerator();
		}

		int IList.Add(object item)
		{
			return items.Add(item);
		}

		void IList.Insert(int index, object item)
		{
			items.Insert(index, item);
		}

		bool IList.IsReadOnly
		{
			get { return false; }
		}

		bool IList.IsFixedSize
		{
			get { return false; }
		}

		void ICollection.CopyTo(Array array, int index)
		{
			items.CopyTo(array, index);
		}

		object ICollection.SyncRoot
		{
			get { return items.SyncRoot; }
		}

		bool ICollection.IsSynchronized
		{
			get { return false; }
		}
	}

}

/// <summary>
/// Lets callers write list.Count() beside the Count property, with or without "using Support".
/// </summary>
internal static class ObjectListExtensions
{
	public static int Count(this Support.ObjectList list)
	{
		return list.GetCount();
	}
}
