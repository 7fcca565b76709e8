using System.IO;

namespace Support
{
	/// <summary>
	/// Writes a file, from its start or appending to it.
	/// </summary>
	internal class FileSource : StreamAdapter
	{
		public FileSource(string path)
			: this(path, false)
		{
		}

		public FileSource(string path, bool append)
			: this(path, append, FileShare.Read)
		{
		}

		public FileSource(string path, bool append, FileShare share)
			: base(new FileStream(path, append ? FileMode.Append : FileMode.Create, FileAccess.Write, share))
		{
		}

		public FileSource(FilePath path)
			: this(path.GetPath())
		{
		}

		public FileSource(FilePath path, bool append)
			: this(path.GetPath(), append)
		{
		}
	}
}
