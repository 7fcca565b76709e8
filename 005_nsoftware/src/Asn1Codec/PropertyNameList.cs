using System.Collections.Generic;

namespace Asn1Codec
{
	/// <summary>
	/// An ordered list of strings: _brA adds one and _3Ic gives them all as an array.
	/// </summary>
	internal class PropertyNameList
	{
		private readonly List<string> names = new List<string>();

		public void _brA(string name)
		{
			names.Add(name);
		}

		public string[] _3Ic()
		{
			return names.ToArray();
		}
	}
}
