using System.IO;

namespace Support
{
	/// <summary>
	/// Reads a file.
	/// </summary>
	internal class FileReadStream : StreamAdapter
	{
		public FileReadStream(string path)
			: base(new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
		{
		}

		public FileReadStream(FilePath path)
			: this(path.GetPath())
		{
		}
	}
}
