/*
 * Holds an inclusive range whose constructor takes the maximum first, so IntRange(10, 1) accepts 1
 * through 10.
 */
namespace Asn1Codec {
	internal class IntRange {
		private int max;
		private int min;

		internal IntRange(int maximum, int minimum) {
			max = maximum;
			min = minimum; }

		public bool IsAtMost(int value) { return value <= max; }

		public bool IsAtLeast(int value) { return value >= min; }
	}
}
