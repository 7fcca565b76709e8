using System.IO;

namespace Support
{
	/// <summary>
	/// A path in the file system, which may name a file or a directory.
	/// </summary>
	internal class FilePath
	{
		public static readonly string Separator = Path.DirectorySeparatorChar.ToString();

		private readonly string path;

		public FilePath(string path)
		{
			this.path = path ?? "";
		}

		public FilePath(string directory, string name)
			: this(Path.Combine(directory ?? "", name ?? ""))
		{
		}

		public FilePath(FilePath directory, string name)
			: this(directory.GetPath(), name)
		{
		}

		public string GetPath()
		{
			return path;
		}

		public string GetName()
		{
			return Path.GetFileName(path.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar));
		}

		public bool Exists()
		{
			return File.Exists(path) || Directory.Exists(path);
		}

		/// <summary>
		/// True when the path names an existing file.
		/// </summary>
		public bool _XxC()
		{
			return File.Exists(path);
		}

		/// <summary>
		/// True when the path is well formed.
		/// </summary>
		public bool IsValid()
		{
			if (path.Length == 0 || path.IndexOfAny(Path.GetInvalidPathChars()) >= 0)
			{
				return false;
			}
			try
			{
				Path.GetFullPath(path);
				return true;
			}
			catch (System.Exception)
			{
				return false;
			}
		}

		public bool IsDirectory()
		{
			return Directory.Exists(path);
		}

		/// <summary>
		/// The size of the file in bytes; 0 when it is no file.
		/// </summary>
		public long Length
		{
			get { return File.Exists(path) ? new FileInfo(path).Length : 0L; }
		}

		public long _Ewb
		{
			get { return Length; }
		}

		public bool RenameTo(FilePath target)
		{
			try
			{
				if (Directory.Exists(path))
				{
					Directory.Move(path, target.GetPath());
				}
				else
				{
					File.Move(path, target.GetPath());
				}
				return true;
			}
			catch (IOException)
			{
				return false;
			}
			catch (System.UnauthorizedAccessException)
			{
				return false;
			}
		}

		public override string ToString()
		{
			return path;
		}
	}
}
