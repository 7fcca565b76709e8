/*
 * Collects characters into a char array that doubles when full, and returns all or part of them as
 * strings; Clear resets the length but keeps the array for reuse.
 */
namespace Asn1Codec
{
	using System.Text;
	using Support;

	/// <summary>
	/// A very fast and light, somewhat expandable StringBuilder
	/// </summary>
	internal class CharBuffer
	{
		private char[]	chars;
		private int		length;
		private int		capacity;

		public CharBuffer() : this(16)									{ }
		public CharBuffer(int size) { chars = new char[size]; capacity = size; }

		private void Grow()
		{
			capacity = (2 * capacity);
			// Doubling past int.MaxValue wraps to a negative number, so the capacity is clamped.
			if(capacity < 0) capacity = int.MaxValue;
			char[] grown = new char[capacity];
			ArrayUtil.Copy(chars, 0, grown, 0, length);
			chars = grown;
		}

		public void Append(char value)
		{
			chars[length++] = value;

			// Growing right after the write that fills the array keeps one free slot ready for the
			// next Append.
			if(length == capacity)
				Grow();
		}

		public int Length												{ get { return length; } }
		public void Clear()												{ length = 0; }
		public override string ToString()								{ return new string(chars, 0, length); }

		public string Substring(
		int	start,
		int	end)
		{
			// Out-of-range bounds are clamped, and an empty or reversed range gives an empty
			// string, e.g. (3, 2) returns "".
			if(start < 0)	start = 0;
			if(end > length)	end = length;
			if(end <= start)	return "";

			return new string(chars, start, end - start);
		}
	}
}
