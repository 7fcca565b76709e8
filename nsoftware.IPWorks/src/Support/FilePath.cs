using System;
using System.IO;

namespace Support
{
	/// <summary>
	/// A path in the file system, which may name a file or a directory.
	/// </summary>
	internal class FilePath
	{
		public static readonly string Separator = Path.DirectorySeparatorChar.ToString();
		public static readonly char SeparatorChar = Path.DirectorySeparatorChar;
		private static readonly DateTime Epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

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
		public bool FileExists()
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

		public static FilePath Of(string path)
		{
			return new FilePath(path);
		}

		/// <summary>
		/// Creates a new empty file with a unique name in the temporary folder.
		/// </summary>
		public static FilePath CreateTempFile(string prefix, string suffix)
		{
			string name = Path.Combine(Path.GetTempPath(), prefix + Guid.NewGuid().ToString("N") + "." + suffix);
			using (new FileStream(name, FileMode.CreateNew))
			{
			}
			return new FilePath(name);
		}

		/// <summary>
		/// Opens the named file as a stream.
		/// </summary>
		public static Stream OpenStream(string path, FileMode mode, FileAccess access, FileShare share)
		{
			return new FileStream(path, mode, access, share);
		}

		public string GetAbsolutePath()
		{
			return Path.GetFullPath(path);
		}

		public FilePath GetAbsoluteFile()
		{
			return new FilePath(GetAbsolutePath());
		}

		/// <summary>
		/// The time of the last change in milliseconds since 1970-01-01 UTC; 0 when the path does
		/// not exist.
		/// </summary>
		public long LastModified()
		{
			if (!Exists())
			{
				return 0L;
			}
			return (long) (File.GetLastWriteTimeUtc(path) - Epoch).TotalMilliseconds;
		}

		public bool SetLastModified(long millis)
		{
			try
			{
				DateTime time = Epoch.AddMilliseconds(millis);
				if (Directory.Exists(path))
				{
					Directory.SetLastWriteTimeUtc(path, time);
				}
				else
				{
					File.SetLastWriteTimeUtc(path, time);
				}
				return true;
			}
			catch (Exception)
			{
				return false;
			}
		}

		/// <summary>
		/// Deletes the file or the empty directory; false when that fails or nothing is there.
		/// </summary>
		public bool Delete()
		{
			try
			{
				if (Directory.Exists(path))
				{
					Directory.Delete(path, false);
					return true;
				}
				if (File.Exists(path))
				{
					File.Delete(path);
					return true;
				}
			}
			catch (IOException)
			{
			}
			catch (UnauthorizedAccessException)
			{
			}
			return false;
		}

		/// <summary>
		/// Creates the file when none of that name exists; false when it exists already.
		/// </summary>
		public bool CreateNewFile()
		{
			try
			{
				using (new FileStream(path, FileMode.CreateNew))
				{
				}
				return true;
			}
			catch (IOException)
			{
				return false;
			}
		}

		/// <summary>
		/// Creates the directory, whose parent must exist.
		/// </summary>
		public bool MakeDirectory()
		{
			try
			{
				string parent = Path.GetDirectoryName(Path.GetFullPath(path));
				if (Exists() || (parent != null && !Directory.Exists(parent)))
				{
					return false;
				}
				Directory.CreateDirectory(path);
				return true;
			}
			catch (IOException)
			{
				return false;
			}
			catch (UnauthorizedAccessException)
			{
				return false;
			}
		}

		/// <summary>
		/// Creates the directory together with any missing parents.
		/// </summary>
		public bool CreateDirectories()
		{
			try
			{
				if (Exists())
				{
					return false;
				}
				Directory.CreateDirectory(path);
				return true;
			}
			catch (IOException)
			{
				return false;
			}
			catch (UnauthorizedAccessException)
			{
				return false;
			}
		}

		/// <summary>
		/// The names of the entries of the directory, or null when it is no directory.
		/// </summary>
		public string[] List()
		{
			if (!Directory.Exists(path))
			{
				return null;
			}
			string[] entries = Directory.GetFileSystemEntries(path);
			for (int i = 0; i < entries.Length; i++)
			{
				entries[i] = Path.GetFileName(entries[i]);
			}
			return entries;
		}

		/// <summary>
		/// The names of the entries that the filter selects.
		/// </summary>
		public string[] ListSelected(ICertificateSelector filter)
		{
			string[] names = List();
			if (names == null)
			{
				return new string[0];
			}
			System.Collections.Generic.List<string> selected = new System.Collections.Generic.List<string>();
			foreach (string name in names)
			{
				if (filter == null || filter.SelectCertificate(this, name))
				{
					selected.Add(name);
				}
			}
			return selected.ToArray();
		}

		public FilePath[] ListFiles()
		{
			string[] names = List();
			if (names == null)
			{
				return null;
			}
			FilePath[] files = new FilePath[names.Length];
			for (int i = 0; i < names.Length; i++)
			{
				files[i] = new FilePath(this, names[i]);
			}
			return files;
		}

		public override string ToString()
		{
			return path;
		}
	}
}
