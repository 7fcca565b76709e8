using System;
using System.Collections;
using System.Collections.Generic;

namespace Asn1Codec
{
	/// <summary>
	/// A snapshot of a dictionary's keys as a generic collection; it can be made read-only.
	/// </summary>
	internal class NativeKeyCollection : ICollection<object>
	{
		private readonly ArrayList keys;
		private readonly bool readOnly;

		internal NativeKeyCollection(ICollection source, bool readOnly)
		{
			keys = new ArrayList(source);
			this.readOnly = readOnly;
		}

		public int Count
		{
			get { return keys.Count; }
		}

		public bool IsReadOnly
		{
			get { return readOnly; }
		}

		public void Add(object item)
		{
			CheckWritable();
			keys.Add(item);
		}

		public void Clear()
		{
			CheckWritable();
			keys.Clear();
		}

		public bool Contains(object item)
		{
			return keys.Contains(item);
		}

		public void CopyTo(object[] array, int index)
		{
			keys.CopyTo(array, index);
		}

		public bool Remove(object item)
		{
			CheckWritable();
			bool exists = keys.Contains(item);
			keys.Remove(item);
			return exists;
		}

		public IEnumerator<object> GetEnumerator()
		{
			foreach (object key in keys)
			{
				yield return key;
			}
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return keys.GetEnumerator();
		}

		private void CheckWritable()
		{
			if (readOnly)
			{
				throw new NotSupportedException("Operation prohibited: collection is read-only.");
			}
		}
	}
}
