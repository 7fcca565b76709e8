using System.IO;

namespace Support
{
	/// <summary>
	/// Buffers the writes (and reads) of the stream it wraps; Flush or Close hands the buffered
	/// bytes on.
	/// </summary>
	internal class BufferedReaderAdapter : StreamAdapter
	{
		public BufferedReaderAdapter(Stream stream)
			: base(new BufferedStream(stream))
		{
		}
	}
}
