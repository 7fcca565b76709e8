using System.Collections.Generic;

namespace Asn1Codec
{
	/// <summary>
	/// An ordered list of strings: Add adds one and ToArray gives them all as an array.
	/// </summary>
	internal class PropertyNameList
	{
		private readonly List<string> names = new List<string>();

		public void Add(string name)
		{
			names.Add(name);
		}

		public string[] ToArray()
		{
			return names.ToArray();
		}
	}
}
