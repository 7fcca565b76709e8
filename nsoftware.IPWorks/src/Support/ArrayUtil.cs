using System;

namespace Support
{
	/// <summary>
	/// Array copy and clock helpers shared by the codecs and the socket classes.
	/// </summary>
	internal static class ArrayUtil
	{
		private static readonly DateTime Epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
		private static readonly Random random = new Random();

		public static void Copy(Array source, int sourceIndex, Array destination, int destinationIndex, int length)
		{
			Array.Copy(source, sourceIndex, destination, destinationIndex, length);
		}

		public static void BlockCopy(Array source, int sourceOffset, Array destination, int destinationOffset, int count)
		{
			Buffer.BlockCopy(source, sourceOffset, destination, destinationOffset, count);
		}

		/// <summary>
		/// Milliseconds since 1970-01-01 UTC.
		/// </summary>
		public static long CurrentTimeMillis()
		{
			return (long) (DateTime.UtcNow - Epoch).TotalMilliseconds;
		}

		public static long GetTicks()
		{
			return DateTime.UtcNow.Ticks;
		}

		public static int CreateRandomValue()
		{
			lock (random)
			{
				return random.Next();
			}
		}
	}
}
