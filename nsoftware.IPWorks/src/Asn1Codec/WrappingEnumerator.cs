using System.Collections;

namespace Asn1Codec
{
	/// <summary>
	/// Enumerates a list and hands each element through a transform, so callers see the public
	/// wrapper of each stored object.
	/// </summary>
	internal class WrappingEnumerator : IEnumerator
	{
		private readonly IEnumerator inner;
		private readonly ObjectTransform transform;

		internal WrappingEnumerator(IEnumerator inner, ObjectTransform transform)
		{
			this.inner = inner;
			this.transform = transform;
		}

		public object Current
		{
			get
			{
				object o = inner.Current;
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
