using Support;

namespace Asn1Codec
{
	/// <summary>
	/// An archive's input read straight through from its source; the archive code leaves it open
	/// when an entry is done, since the rest of the archive follows in it.
	/// </summary>
	internal class SkipStream : StreamAdapter
	{
		public SkipStream(StreamAdapter source)
			: base(source)
		{
		}
	}
}
