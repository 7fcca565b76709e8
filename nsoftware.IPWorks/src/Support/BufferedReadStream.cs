using System.IO;

namespace Support
{
	/// <summary>
	/// Reads another stream through a buffer.
	/// </summary>
	internal class BufferedReadStream : StreamAdapter
	{
		public BufferedReadStream(Stream source)
			: base(new BufferedStream(source is StreamAdapter ? StreamAdapter.ToStream((StreamAdapter) source) : source))
		{
		}
	}
}
