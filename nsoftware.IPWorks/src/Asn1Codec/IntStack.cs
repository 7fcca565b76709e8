/*
 * A growable int stack whose array starts at 16 and doubles once it fills.
 */
namespace Asn1Codec
{
	using Support;

	internal class IntStack
	{
		private int[]	items = new int[16];
		private int		count, capacity = 16;

		public void Clear()											{ count = 0; }

		public void Push(int value)
		{
			items[count++] = value;

			// Growth happens right after the push that fills the array, so a free slot always
			// remains for the next push.
			if(count == capacity)
			{
				capacity *= 2;

				int[]	newItems = new int[capacity];

				ArrayUtil.Copy(items, 0, newItems, 0, count);

				items = newItems;
			}
		}

		public int Pop()											{ return items[--count]; }
		public int Peek()											{ return items[count - 1]; }
		public int Count()											{ return count; }
	}
}
