namespace Support
{
	/// <summary>
	/// Fills arrays, for example to wipe key material.
	/// </summary>
	internal static class ArrayFiller
	{
		public static void Fill<T>(T[] array, T value)
		{
			for (int i = 0; i < array.Length; i++)
			{
				array[i] = value;
			}
		}
	}
}
