using System.Collections;

namespace Asn1Codec
{
	/// <summary>
	/// Enumerates a dictionary and yields only the values, each handed through a transform.
	/// </summary>
	internal class NativeMapEnumerator : IEnumerator
	{
		private readonly IDictionaryEnumerator inner;
		private readonly ObjectTransform transform;

		internal NativeMapEnumerator(IDictionaryEnumerator inner, ObjectTransform transform)
		{
			this.inner = inner;
			this.transform = transform;
		}

		public object Current
		{
			get
			{
				object o = inner.Value;
				return o == null ? null : transform(o);
			}
		}

		public bool MoveNext()
		{
			return inner.MoveNext();
		}

		public void Reset()
		{
			inner.Reset();
		}
	}
}
