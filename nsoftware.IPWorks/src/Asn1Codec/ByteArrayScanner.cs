/*
 * Searches and slices one byte array, held by reference rather than copied. SetData swaps that
 * array, and every index-based method reads whichever array was given last.
 */
using Asn1Codec.Support;

namespace Asn1Codec {
	internal class ByteArrayScanner {
		private byte[] data = new byte[0];

		public ByteArrayScanner(byte[] bytes) {
			data = bytes; 
		}

		public void SetData(byte[] bytes) {
			data = bytes; 
		}

		public int IndexOf(byte value) { return IndexOf(value, 0); }

		public int IndexOf(byte value, int start) {
			for (int i = start; i < data.Length; i++) {
				if (data[i] == value) {
					return i; 
				} 
			}

			return -1; 
		}

		/// <summary>
		/// Returns the first index at or after start where the whole pattern matches, or -1. A
		/// match that would run past the end is rejected. For example, "abcab" searched for "ab"
		/// from 1 gives 3. pattern needs at least one byte.
		/// </summary>
		public int IndexOfSequence(byte[] pattern, int start) {
			for (int i = start; i < data.Length; i++) {
				if (data[i] == pattern[0]) {
					if (pattern.Length == 1) { return i; }
					int j;
					for (j = 1; j < pattern.Length; j++) {
						if (i + j >= data.Length || data[i + j] != pattern[j]) { break; }
						if (j == pattern.Length - 1) { return i; }
					}
				}
			}
			
			return -1; 
		}

		public byte[] GetTail(int start) { return GetRange(start, data.Length); }

		/// <summary>
		/// end is exclusive and must not be below start.
		/// </summary>
		public byte[] GetRange(int start, int end) {
			byte[] range = new byte[end - start];
			for(int i=0; i<range.Length; i++) {
				range[i] = this.data[start+i]; }
			return range; }

		/// <summary>
		/// Strips only ASCII spaces from both ends. Empty or all-space input yields an empty array,
		/// because the second loop stops at i.
		/// </summary>
		public static byte[] TrimSpaces(byte[] bytes) {
			int i=0, j = bytes.Length-1;
			for(; i<bytes.Length; i++) {
				if (bytes[i] != ' ') { break; } }
			for(; j>i; j--) {
				if (bytes[j] != ' ') { break; } }
			byte[] trimmed = new byte[j+1-i];
			ArrayUtil.Copy(bytes, i, trimmed, 0, j+1-i);
			return trimmed; }
	}
}
