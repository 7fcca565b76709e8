/*
 * Builds FTP directory-listing replies and maps client paths onto a local directory tree, plus a
 * few small helper types. WriteListing reads the live file system, and WriteCachedListing reads a
 * flat list that holds six strings per entry. Both turn an MLST, NLST, MLSD or LIST command into
 * reply text, and both treat a wildcard in the last path segment as a name filter. LIST rows take
 * their owner, group and permissions from a FileEntry, and FormatPermissions, ParseModifiedTime,
 * ParseFacts and GetMaxWidth build and align the columns. Separately, HeaderParameter parses
 * name=value parameter lists with RFC 2231 continuations, HmacCalculator computes an HMAC over a
 * caller-supplied hash, and the remaining classes hold values.
 */
using System.IO;
using System;
using System.Text;
using System.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Globalization;
using Support;

namespace Asn1Codec
{
  /// <summary>
  /// Static helpers only. Results and errors come back through one-element arrays that the caller
  /// allocates and then reads at index 0.
  /// </summary>
  internal class FtpListing
  {
    /// <summary>
    /// 24*60*60*1000 = 86,400,000 ms. The thirty-day constant is 2,592,000,000 ms and is the
    /// default span for "recent" dates in LIST output.
    /// </summary>
    public const long MillisPerDay = 24L*60L*60L*1000L;
    public const long MillisPerThirtyDays = (long)30*24L*60L*60L*1000L;

    /// <summary>
    /// On success the text goes to result[0]. On failure errorCode[0] and errorMessage[0] are set
    /// and result is left alone. A command other than MLST, NLST, MLSD or LIST leaves every output
    /// untouched.
    /// </summary>
    public static void WriteListing(string localPath, string path, string command, string lineEnd, string[] result, FileEntry entry, int
        recentDays, int[] errorCode, string[] errorMessage)
    {
		// Only LIST and MLSD look for a wildcard in the last segment. The path is split at its
		// final '/'.
		int slash = path.LastIndexOf("/", StringComparison.Ordinal);
      string pattern = "";
		if (slash >= 0)
      {
        if (command.Equals("LIST") || command.Equals("MLSD"))
        {
			string parentPath = CodecUtilities.SubstringRange(path, 0, slash);
			string parentLocal = CodecUtilities.SubstringRange(localPath, 0, localPath.Length-(path.Length - parentPath.Length));
			string lastPart = CodecUtilities.SubstringFrom(path, slash + 1);
          // A segment counts as a pattern when it holds '*' or '?', or a '[' followed later by a
          // ']'. Here && binds tighter than ||.
          if (lastPart.Contains("*") || lastPart.Contains("?") || lastPart.IndexOf("[", StringComparison.Ordinal)>=0 && lastPart.IndexOf("]", StringComparison.Ordinal)>lastPart.IndexOf("[", StringComparison.Ordinal))
          {
            // The code falls back to the parent only when the literal path does not exist and the
            // parent does. A real entry whose name contains '*' is therefore still listed
            // directly.
            if (!(new FilePath(localPath)).Exists()&&(new FilePath(parentLocal)).Exists())
            {
              localPath = parentLocal;
              path = parentPath;
              pattern = lastPart;
              // An empty parent (the pattern sat directly under the root) is turned into "/" so
              // the existence check below has something to test.
              if (localPath.Length == 0)
					localPath = "/";
              if (path.Length == 0)
					path = "/";
            }
          }
        }
      }
      FilePath dir = new FilePath(localPath);
      if (!dir.Exists())
      {
        // Code 303 covers both the missing-path error and the not-a-directory error.
        errorCode[0] = 303;
        errorMessage[0] = "The directory \"" + localPath + "\" does not exist.";
        return;
      }
      else if (dir.FileExists()&&!command.Equals("MLST"))
      {
        errorCode[0] = 303;
        errorMessage[0] = "The \"" + localPath + "\" is a file, not a directory.";
        return;
      }
		TextBuilder output = new TextBuilder();
      if (command.Equals("MLST"))
      {
        // The modify fact is written in UTC as yyyyMMddHHmmss, the same layout the cached path
        // expects in its third field.
        DateTimeHelper modified = new DateTimeHelper(dir.LastModified());
        string modifyTime = modified.FormatUtc("yyyyMMddHHmmss");
        if (dir.IsDirectory())
        {
          output.Append("250-Listing " +path+ lineEnd);
          output.Append(" type=dir;modify="+modifyTime+"; "+path + lineEnd);
          output.Append("250 End");
        }
        else
        {
          output.Append("250-Listing " + path + lineEnd);
			output.Append(" type=file;size=" + dir.Length + ";modify=" + modifyTime + "; "
				+ path + lineEnd);
		  output.Append("250 End");
        }
        result[0] = output.GetText();
        return;
      }
      // Every branch below works on this single snapshot of the directory's children.
      FilePath[] files = dir.ListFiles();
      // NLST writes bare names, one per lineEnd, and ignores any wildcard pattern.
      if (command.Equals("NLST"))
      {
        for (int i = 0; i < files.Length; i++)
        {
          output.Append(files[i].GetName());
                output.Append(lineEnd);
			}
        result[0] = output.GetText();
        return;
      }
      if (command.Equals("MLSD"))
      {
        for (int i = 0; i < files.Length; i++)
        {
          // The wildcard filter is applied only when a pattern was extracted above.
          if (pattern.Length > 0 && !WildcardMatcher.Matches(files[i].GetName(), pattern))
            continue;
			
          output.Append("type=");

          // Anything that is not a regular file is reported as dir, and only files get a size
          // fact.
          if (files[i].FileExists())
          {
                output.Append("file;");
                output.Append("size="+ files[i].Length + ";");
          }
          else
                output.Append("dir;");
                
          output.Append("modify=");
                
          DateTimeHelper modified = new DateTimeHelper(files[i].LastModified());
				
          output.Append(modified.FormatUtc("yyyyMMddHHmmss"));

		  output.Append("; " + files[i].GetName());
		  output.Append(lineEnd);
        }
        result[0] = output.GetText();
        return;
      }
      if (command.Equals("LIST"))
      {
        // A negative recentDays selects the thirty-day default. Example: 7 gives 7 * 86,400,000 =
        // 604,800,000 ms.
        long recentSpan =recentDays >= 0 ? ((long) recentDays) * MillisPerDay :
          MillisPerThirtyDays;
        ObjectList permissions = new ObjectList();
        ObjectList owners = new ObjectList();
        ObjectList groups = new ObjectList();
        ObjectList sizes = new ObjectList();
        ObjectList dates = new ObjectList();
        ObjectList names = new ObjectList();

        TextBuilder2 listing = new TextBuilder2();
        for (int i = 0; i < files.Length; i++)
        {
          if (pattern.Length > 0 && !WildcardMatcher.Matches(files[i].GetName(), pattern))
            continue;
          AddEntryColumns(files[i], entry, permissions, owners, groups);
          // Non-files show size 0. The value is stored as a string so GetMaxWidth and the
          // formatter treat all columns alike.
          sizes.Add((files[i].FileExists() ? files[i].Length : 0L) + "");
          // Both date layouts are 12 characters wide; the double space keeps the year form aligned
          // with the "HH:mm" form.
          string dateFormat = "MMM dd  yyyy";
          // A future timestamp gives a negative difference, so it also counts as recent and shows
          // a time instead of a year.
          if (ArrayUtil.CurrentTimeMillis() - files[i].LastModified()< recentSpan)
            dateFormat = "MMM dd HH:mm";
          DateTimeHelper modified = new DateTimeHelper(files[i].LastModified());
          dates.Add(modified.FormatUtc(dateFormat));
          names.Add(files[i].GetName());
        }
        // Owner and group columns are padded to their longest value, so every row lines up.
        int ownerWidth = GetMaxWidth(owners);
        int groupWidth = GetMaxWidth(groups);
        // In this branch the link-count column is always the literal 1, and the size is
        // right-aligned in 20 characters.
        string format = "%s 1 %" + ownerWidth + "s %" + groupWidth + "s %20s %s %s" + lineEnd;
        // All six lists are filled in the same loop iteration, so index i refers to the same entry
        // in each of them.
        for (int i = 0; i < permissions.Count(); i++)
        {
          listing.AppendFormat(format, permissions.GetItem(i), owners.GetItem(i),
          groups.GetItem(i), sizes.GetItem(i), dates.GetItem(i), names.GetItem(i));
        }
        result[0] = listing.GetText();
      }
    }

    /// <summary>
    /// Each entry in entries takes six consecutive items: name, size, modify time (yyyyMMddHHmmss),
    /// "true" for a file, permission digits, and a facts string. The method returns reply text, a
    /// 550 line for an MLST miss, or "" for an unknown command.
    /// </summary>
    public static string WriteCachedListing(string command, string path,
      string lineEnd, FileEntry entry, ObjectList entries, int recentDays,
      FtpSession session) 
    {
      // Special case for cmdMLST and cmdMLSD, to see if the
      // last part of the path is * or it is some file with
      // some wild cards.
      int fieldCount = 6;
			// Unlike WriteListing, the path is never rewritten here. A pattern only filters names,
			// because there is no file system to test.
			int slash = path.LastIndexOf("/", StringComparison.Ordinal);
      string pattern = "";
      if (slash >= 0)
      {
        if (command.Equals("LIST")||command.Equals("MLSD"))
        {
			// The same wildcard test as in WriteListing, applied only for LIST and MLSD.
			string lastPart = CodecUtilities.SubstringFrom(path, slash + 1);
          if (lastPart.Contains("*") || lastPart.Contains("?") || lastPart.IndexOf("[", StringComparison.Ordinal) >= 0 && lastPart.IndexOf("]", StringComparison.Ordinal) > lastPart.IndexOf("[", StringComparison.Ordinal))
					pattern = lastPart;
        }
      }


      // For MLST, construct the MLlist form of the return
      // string.
      TextBuilder output = new TextBuilder();
      if (command.Equals("MLST"))
      {
        // MLST compares only the last path segment with each cached name, using an exact,
        // case-sensitive comparison, and stops at the first match.
        string target = path;
        if (slash >= 0)
        {
			target = CodecUtilities.SubstringFrom(target, slash + 1);
        }

        int index = 0;
        while (index < entries.Count())
        {
		  string name = (string)entries.GetItem(index);
		  string size = (string)entries.GetItem(index + 1);
		  string modified = (string)entries.GetItem(index + 2);
		  // The file flag is case-insensitive "true". Any other text marks the entry as a
		  // directory.
		  bool isFile = "true".Equals(((string) entries.GetItem(index + 3)).ToLower(CultureInfo.InvariantCulture));
			if(name.Equals(target))
			{
				output.Append("250-Listing "+path+lineEnd);
				if(!isFile)
				{
					output.Append(" type=dir;modify="+modified+"; "+path+lineEnd);
				}
				else
				{
					output.Append(" type=file;size="+size+";modify="+modified+"; "+path+lineEnd);
				}
				output.Append("250 End");
				return output.GetText();
			}
          
          index += fieldCount;
        }
        // This is the reply when no cached name matches the target.
        return "550 File or directory not found.";
      }
      // Do the normal LIST style output
      if (command.Equals("NLST"))
      {
        // NLST steps through the list six items at a time and writes every name, without any
        // pattern filter.
        int index = 0;
        while (index < entries.Count())
        {
          string name = (string) entries.GetItem(index);
          output.Append(name);
          output.Append(lineEnd);
          index+=fieldCount;
        }
        return output.GetText(); 
      }   

      if (command.Equals("MLSD"))
      {
        int index = 0;
        while (index < entries.Count())
        {
          string name = (string) entries.GetItem(index);
          string size = (string) entries.GetItem(index+1);
          string modified =(string) entries.GetItem(index+2);
          bool isFile = "true".Equals(((string) entries.GetItem(index + 3)).ToLower(CultureInfo.InvariantCulture));

          // The index is advanced before each continue, so the loop stays on a six-item boundary.
          if (pattern.Length > 0 && !WildcardMatcher.Matches(name, pattern))
          {
            index += fieldCount;
            continue;
          }

          output.Append("type=");
          if (!isFile)
          {
          output.Append("dir;");
          }
          else
          {
            output.Append("file;");
            output.Append("size="+size+";");
          }
          output.Append("modify=");
          output.Append(modified);
          output.Append("; " + name+lineEnd);
          index+=fieldCount;
        }
        return output.GetText();
      }

      if (command.Equals("LIST"))
      {
        // This is the same calculation as the MillisPerDay and MillisPerThirtyDays constants.
        long recentSpan = recentDays >= 0 ? 24L*60L*60L*1000L* ((long) recentDays) :
          (long)30*24L*60L*60L*1000L;
        ObjectList permissions = new ObjectList();
        ObjectList names = new ObjectList();
        ObjectList linkCounts = new ObjectList();
        ObjectList owners = new ObjectList();
        ObjectList groups = new ObjectList();
        ObjectList sizes = new ObjectList();
        ObjectList dates = new ObjectList();

        TextBuilder2 listing = new TextBuilder2();
        int index = 0;
        while (index < entries.Count())
        {
          string name = (string) entries.GetItem(index);
          string size = (string) entries.GetItem(index+1);
          string modifiedText = (string) entries.GetItem(index+2);
          bool isFile = "true".Equals(((string) entries.GetItem(index + 3)).ToLower(CultureInfo.InvariantCulture));
          // The permission field holds decimal digits in octal style, such as "755".
          // FormatPermissions interprets them.
          int permissionBits = (int) CodecUtilities.ParseDecimalLong((string) entries.GetItem(index + 4));
          string facts = (string) entries.GetItem(index+5);

          string permissionText = FormatPermissions(permissionBits);
          if (permissionText is null)
          {
            // Invalid entries are reported with status 202 and skipped. This check runs before the
            // pattern test, so invalid entries that would not match the pattern are reported too.
            session.OnStatus(202, "The DirEntry \"" +
              name + "\" has an invalid permission value \"" +
                       permissionBits + "\", ignore it.");
            index += fieldCount;
            continue;
          }
          DateTimeHelper modified = ParseModifiedTime(modifiedText);
          if (modified is null)
          {
            session.OnStatus(202, "The DirEntry \"" +
              name + "\" has an invalid modified time string \"" + modifiedText
                       + "\", ignore it.");
            index += fieldCount;
            continue;
          }
          // The pattern filter runs only after the entry has passed validation.
          if (pattern.Length > 0 && !WildcardMatcher.Matches(name, pattern))
          {
            index += fieldCount;
            continue;
          }
          // The defaults come from the type flag and the session's FileEntry. ParseFacts may
          // overwrite any of these one-element holders.
          char[] fileType = new char[1] {isFile ? '-' : 'd'};
			int[] linkCount = new int[1] {1};
			string[] owner = new string[1] {entry.GetOwner()};
			string[] group = new string[1] {entry.GetGroupName()};
			string[] linkName = new string[1] {""};
          ParseFacts(facts, fileType, linkCount, owner, group, linkName);
          linkCounts.Add(linkCount[0]+"");
          owners.Add(owner[0]);
          groups.Add(group[0]);
          sizes.Add(isFile ? size : "0");
          // The type letter plus nine permission letters, such as 'd' + "rwxr-xr-x".
          permissions.Add(fileType[0] + permissionText + "");
          if (linkName[0].Length > 0)
          {
            // Symbolic links are shown ls-style as "name -> target".
            name = name + " -> " + linkName[0];
          }
          string dateFormat = "MMM dd  yyyy";
          // The parsed modify time is compared on a local-time basis against the current time,
          // with the same recent-span rule as WriteListing.
          if (ArrayUtil.CurrentTimeMillis() - modified.ToUnixMillisecondsLocal() < recentSpan)
            dateFormat = "MMM dd HH:mm";
          dates.Add(modified.FormatAs(dateFormat));
          names.Add(name);
          index += fieldCount;
        }
        int linkWidth = GetMaxWidth(linkCounts);
        int ownerWidth = GetMaxWidth(owners);
        int groupWidth = GetMaxWidth(groups);
        // The cached format adds a padded link-count column in place of the fixed 1.
        string format =
          "%s %" + linkWidth + "s %" + ownerWidth + "s %" + groupWidth + "s %20s %s %s" + lineEnd;
        for (int i = 0; i < permissions.Count(); i++)
        {
          listing.AppendFormat(format, permissions.GetItem(i), linkCounts.GetItem(i),
                           owners.GetItem(i), groups.GetItem(i), sizes.GetItem(i),
                           dates.GetItem(i), names.GetItem(i));
        }
         return listing.GetText();
      }

      return "";
    }


    /// <summary>
    /// Returns "" when prefix is empty, when path does not start with prefix, or when the result
    /// resolves outside root. Example: root "/srv/ftp", prefix "/pub", path "/pub/docs" leaves
    /// "/docs", then "docs", giving "/srv/ftp/docs".
    /// </summary>
    public static string CombineLocalPath(string root, string prefix, string path)
    {
      if (prefix.Length > 0 && path.StartsWith(prefix, StringComparison.Ordinal))
      {
        path = CodecUtilities.SubstringFrom(path, prefix.Length).Trim();
        // One leading separator is stripped because Path.Combine discards root whenever its second
        // argument is rooted.
        if ( path.StartsWith("/", StringComparison.Ordinal) || path.StartsWith("\\", StringComparison.Ordinal) )
        {
          if (path.Length == 1)
          {
                path = "";
          }
          else
          {
                path = CodecUtilities.SubstringFrom(path, 1);
          }
        
            
        }
      }
      else
        return "";
      FilePath rootPath = new FilePath(root);
      // The root is made absolute first, so the result and the containment check use the same
      // base.
      root = rootPath.GetAbsolutePath();
      string combined = Path.Combine(root, path);
      if (!IsWithinRoot(root, combined))
        return "";
      return combined;
    }

    /// <summary>
    /// Both sides go through Path.GetFullPath, which resolves "." and ".." segments, and are
    /// stripped of trailing separators before they are compared.
    /// </summary>
    private static bool IsWithinRoot(string root, string combined)
    {
      string rootFull = Path.GetFullPath(root).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
      string full = Path.GetFullPath(combined).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
      if (full.Equals(rootFull, StringComparison.Ordinal))
        return true;
      // The appended separator stops "/srv/ftp2" from matching root "/srv/ftp". The comparison is
      // ordinal, so it is case-sensitive.
      return full.StartsWith(rootFull + Path.DirectorySeparatorChar, StringComparison.Ordinal);
    }

    /// <summary>
    /// A path outside the prefix is refused. With no root configured every prefixed path is
    /// accepted. Otherwise the mapped local path must be an existing directory.
    /// </summary>
    public static bool IsAccessiblePath(string root, string prefix, string path)
    {
		if(!path.StartsWith(prefix, StringComparison.Ordinal))
			return false;
		if(CodecUtilities.IsNullOrEmpty(root))
			return true;
		return new FilePath(CombineLocalPath(root, prefix, path)).IsDirectory();
	}

    /// <summary>
    /// An absolute path is returned as it is, without normalizing. A relative path is joined to
    /// currentDir, and "." and ".." segments are then folded.
    /// </summary>
    public static String NormalizePath(String currentDir, String path)
    {
      String fullPath = "";
      if (path.StartsWith("/", StringComparison.Ordinal))
        return path;
      if (currentDir.EndsWith("/", StringComparison.Ordinal))
        fullPath = currentDir + path;
      else
        fullPath = currentDir + "/" + path;

      // Break it down into pieces by "/"
      String[] parts = CodecUtilities.SplitByAnyChar(fullPath, "/", true, false);
      bool changed = false;
      for (int i = 0; i < parts.Length; ++i)
      {
        // A "." segment is simply dropped.
        if (parts[i].Equals("."))
        {
          parts[i] = null;
          changed = true;
          continue;
        }
        if (parts[i].Equals(".."))
        {
          // A ".." segment removes the nearest earlier live segment that is not itself "..". If
          // there is none, the ".." stays. For segments a, b, .., c the result is a and c.
          for (int j = i - 1; j >= 0; j--)
          {
            if (parts[j] != null && !parts[j].Equals(".."))
            {
              parts[j] = null;
              parts[i] = null;
              changed = true;
              break;
            }
          }

        }
      }
      // When nothing was folded, the joined string is returned unchanged.
      if (!changed)
        return fullPath;
      TextBuilder builder = new TextBuilder();
      if (fullPath.StartsWith("/", StringComparison.Ordinal))
        builder.Append("/");
      for (int j = 0; j < parts.Length; ++j)
      {
        if (parts[j] != null)
        {
          builder.Append(parts[j]);
          builder.Append("/");
        }
      }
      string normalized = builder.GetText();
      // The rebuild leaves a trailing '/', which is removed unless the joined path had one.
      if (!fullPath.EndsWith("/", StringComparison.Ordinal))
			normalized = CodecUtilities.SubstringRange(normalized, 0, normalized.Length-1);
      return normalized;
    }

    /// <summary>
    /// Sets a file's timestamp from a 14-character (yyyyMMddHHmmss) or 18-character (with ".fff")
    /// value. It returns false and fills errorMessage[0] if the file is missing, the length is
    /// wrong or parsing fails.
    /// </summary>
    public static bool SetModifiedTime(string fileName, string timeValue,
      string[] errorMessage)
    {
      FilePath file = new FilePath(fileName);
      if (!file.FileExists())
      {
        errorMessage[0] = "The file \"" + fileName + "\" does not exist.";
        return false;
      }
      if (timeValue.Length != 14 && timeValue.Length != 18)
      {
        errorMessage[0] = "Invalid time value \"" + timeValue
          + "\"; it should be in the format of 'yyyyMMddHHmmss' or 'yyyyMMddHHmmss.fff'.";
        return false;
      }
      try
      {
        DateTime time = DateTimeHelper.ParseDateWithFormats(timeValue, new[] {"yyyyMMddHHmmss", "yyyyMMddHHmmss.fff"}, false);
        // The parsed value is turned into milliseconds since 1970 without any time-zone
        // adjustment.
        file.SetLastModified(ToUnixMilliseconds(time));
      }
      catch (Exception ex)
      {
        errorMessage[0] = MailException.GetMessageText(ex);
        return false;
      }
      return true;
    }

    /// <summary>
    /// Tries base0.ext, base1.ext and so on, and returns the first name that does not exist.
    /// Example: "report.txt" with "report0.txt" present gives "report1.txt", with extension[0]
    /// ".txt" and counter[0] "1".
    /// </summary>
    public static FilePath GetUniqueName(string fileName, string[] extension,
      string[] counter)
    {
        string baseName = fileName;
        string suffix = "";
        int dot = fileName.LastIndexOf(".", StringComparison.Ordinal);
        // The split uses the last dot, so "a.tar.gz" gives base "a.tar" and suffix ".gz". A name
        // whose only dot is at index 0 is kept whole as the base.
        if (dot > 0)
        {
          baseName = CodecUtilities.SubstringRange(fileName, 0, dot);
          suffix = CodecUtilities.SubstringFrom(fileName, dot);
        }
        int number = 0;
        while ((new FilePath(baseName + number + suffix)).Exists())
        {
          number++;
        }
        extension[0] = suffix;
        counter[0] = number + "";

        return new FilePath(baseName + number + suffix);
    }

    /// <summary>
    /// The epoch has an unspecified Kind and the subtraction ignores Kind, so the input is read as
    /// if it were UTC. Example: one day after the epoch gives 86,400,000. Fractional milliseconds
    /// are truncated.
    /// </summary>
    public static long ToUnixMilliseconds(DateTime time)
    {
      DateTime epoch = new DateTime(1970, 1, 1, 0, 0, 0);
      return (long) (time - epoch).TotalMilliseconds;
    }

    /// <summary>
    /// Reads the last three decimal digits as owner, group and other. Example: 755 gives "rwx" +
    /// "r-x" + "r-x", and 644 gives "rw-r--r--". It returns null for negative values, more than
    /// three digits, or any digit above 7.
    /// </summary>
    public static string FormatPermissions(int mode)
    {
      if (mode < 0)
        return null;
      int other = mode % 10;
      mode /= 10;
      int group = mode % 10;
      mode /= 10;
      int owner = mode % 10;
      mode /= 10;
      if (mode != 0 || other <0 || group <0|| owner <0 || other >7 || group >7|| owner > 7)
        return null;
      return PermissionLetters[owner] + PermissionLetters[group] + PermissionLetters[other];
    }

	/// <summary>
	/// Accepts exactly 14 ASCII digits in yyyyMMddHHmmss form. Out-of-range fields, such as month
	/// 13, make the constructor throw, and that is turned into null.
	/// </summary>
	public static DateTimeHelper ParseModifiedTime(string text)
    {
      if (text.Length != 14)
        return null;
      for (int i = 0; i < text.Length; i++)
      {
        if (text[i] < '0' || text[i] > '9')
          return null;
      }
      try
      {
		return new DateTimeHelper(text, "yyyyMMddHHmmss");
      }
      catch (Exception)
      {
        return null;
      }
    }

    /// <summary>
    /// Returns the length of the longest item's ToString(), or 0 for an empty list.
    /// </summary>
    private static int GetMaxWidth(ObjectList column)
    {
      int width = 0;
      for (int i = 0; i < column.Count(); i++)
      {
        if (column.GetItem(i).ToString().Length > width)
          width = column.GetItem(i).ToString().Length;
      }
      return width;
    }

	/// <summary>
	/// Each row gets the same owner and group from the entry. Only the permission string changes,
	/// depending on whether the path is a regular file.
	/// </summary>
	private static void AddEntryColumns(FilePath file, FileEntry entry,
		ObjectList permissions, ObjectList owners, ObjectList groups)
      {
        string permissionText = file.FileExists() ? entry.GetFilePermissions() : entry.GetDirectoryPermissions();
        string owner = entry.GetOwner();
        string group = entry.GetGroupName();
        permissions.Add(permissionText);
		owners.Add(owner);
        groups.Add(group);
      }



    /// <summary>
    /// Reads semicolon-separated key=value facts with case-insensitive keys into the one-element
    /// holders. Example: "owner=web;linkname=/x" sets the owner to "web" and the link name to "/x",
    /// and switches the type to 'l'.
    /// </summary>
    private static void ParseFacts(string facts, char[] fileType, int[] linkCount,
      string[] owner, string[] group, string[] linkName)
    {
      string[] pairs = CodecUtilities.SplitByAnyChar(facts, ";", true, false);
      bool hasLink = false;
      bool hasFileType = false;
      for (int i = 0; i < pairs.Length; i++)
      {
        string[] pair = CodecUtilities.SplitByAnyChar(pairs[i], "=", true, false);
        // Pieces that do not split into exactly two parts, or whose value is empty, are ignored.
        if (pair.Length != 2 || pair[1].Length <= 0)
          continue;
        string key = pair[0].ToLower(CultureInfo.InvariantCulture);
        if (key.Equals("filetype"))
        {
          // A filetype value longer than one character is not applied, but it still counts as
          // present and so blocks the 'l' default below.
          if (pair[1].Length == 1)
            fileType[0] = pair[1][0];
          hasFileType = true;
        }
        else if (key.Equals("nlink"))
        {
          try
          {
            // If nlink cannot be parsed, the exception is swallowed and the previous link count
            // stays.
            linkCount[0] = (int) CodecUtilities.ParseDecimalLong(pair[1]);
          }
          catch (Exception)
          {
          }
        }
        else if (key.Equals("owner"))
        {
          owner[0] = pair[1];
        }
        else if (key.Equals("ownergroup"))
        {
          group[0] = pair[1];
        }
        else if (key.Equals("linkname"))
        {
          linkName[0] = pair[1];
          hasLink = true;
        }
      }
      if (hasLink && !hasFileType)
        fileType[0] = 'l';
    }

    // Unix Permission Letters.
    private static string[] PermissionLetters = new[]
      {"---", "--x", "-w-", "-wx", "r--", "r-x", "rw-", "rwx", "---",
      "--x"} ;
  } // FtpListing

  /// <summary>
  /// Holds a user's owner, group, paths and a permission bitmask. The read and write queries and
  /// the two permission-string methods are derived from that bitmask.
  /// </summary>
  internal class FileEntry
  {

    // Access permisions
	public const int UserWriteFlag = 0x01;
	public const int GroupWriteFlag = 0x02;
	/// <summary>
	/// Write flags sit in the low byte and read flags in the second byte.
	/// </summary>
	public const int OwnerReadFlag = 0x0100;
	public const int GroupReadFlag = 0x0200;
	public const int OtherReadFlag = 0x0400;
	/// <summary>
	/// This is the default for new entries, so every flag tests as set until SetPermissionBits is
	/// called.
	/// </summary>
	public const int AllPermissions = 0xFFFF;

    /// <summary>
    /// This stays null until SetFileSystem is called. IsAttachedToFileSystem depends on it.
    /// </summary>
    private FtpServer fileSystem;
    private string owner = "";
    private string ownerGroup = "";
    private string path = "";
    private string homePath = "";
    private string linkName = "";
    private int permissions = AllPermissions;

    public FileEntry()
    {
    }

    public FileEntry(string owner,
      string ownerGroup, string path, string homePath, int permissions)
    {
      this.owner = owner;
      this.ownerGroup = ownerGroup;
      this.path = path;
      this.homePath = homePath;
      this.permissions = permissions;
      this.linkName = "";
    }
    public string GetOwner()
    {
      return owner;
    }

    public string GetOwnerGroup()
    {
      return ownerGroup;
    }

    public string GetPath()
    {
      return path;
    }

    /// <summary>
    /// An empty home path is reported as "/".
    /// </summary>
    public string GetHomePath()
    {
      if (!CodecUtilities.IsNullOrEmpty(homePath))
		  return homePath;
	 return "/";
    }

  // Name of the symbolic link target, if any.
  public string GetLinkName()
  {

    return linkName;

  }

  public int GetPermissionBits()
  {

    return permissions;

  }
    /// <summary>
    /// Returns the same field as GetOwnerGroup.
    /// </summary>
    public string GetGroupName()
    {
      return ownerGroup;
    }

	/// <summary>
	/// True only when a server is set and that server reports a session for this exact entry.
	/// </summary>
	public bool IsAttachedToFileSystem()
  {

    return fileSystem!=null && fileSystem.FindSessionByUser(this) != null;
  }

	public void SetOwner(string owner)
    {
      this.owner = owner;
    }

	public void SetOwnerGroup(string ownerGroup)
    {

		this.ownerGroup = ownerGroup;
    }

	public void SetPath(string path)
    {

    this.path = path;

    }

	public void SetHomePath(string homePath)
    {

		this.homePath = homePath;
    }

	public void SetLinkName(string linkName)
    {

    this.linkName = linkName;
    }

	public void SetPermissionBits(int permissions)
    {

		this.permissions = permissions;
    }

  // Get a copy of the dir entry.
  public FileEntry CopyEntry()
    {

      // The fileSystem reference is shared with the copy, not duplicated.
      return new FileEntry(owner, ownerGroup, path,
					homePath, permissions) {linkName = linkName, fileSystem = fileSystem};
    }

    public bool IsUserWritable()
    {
      return (permissions & UserWriteFlag) == UserWriteFlag;
    }

    public bool IsGroupWritable()
    {
      return (permissions & GroupWriteFlag) == GroupWriteFlag;
    }

    public bool IsOwnerReadable()
    {
      return (permissions & OwnerReadFlag) == OwnerReadFlag;
    }

    public bool IsGroupReadable()
    {
      return (permissions & GroupReadFlag) == GroupReadFlag;
    }

    public bool IsOtherReadable()
    {
      return (permissions & OtherReadFlag) == OtherReadFlag;
    }

    // Permission strings for a file like -rw-r--r--
	// or a directory like drwxr-xr-x

    public string GetFilePermissions()
    {
      // The read-only string is used only when none of the three read flags is set. Any single
      // read flag gives the writable form.
      if (!IsOwnerReadable() && !IsOtherReadable() && !IsGroupReadable())
        return "-r--r--r--";
      return "-rw-r--r--";
    }

    public string GetDirectoryPermissions()
    {
      // A directory is shown without write permission only when both the user and group write
      // flags are clear.
      if (!IsUserWritable() && !IsGroupWritable())
        return "dr-xr-xr-x";
      return "drwxr-xr-x";
    }

    public FtpServer GetFileSystem()
    {
      return fileSystem;
    }
    public void SetFileSystem(FtpServer fileSystem)
    {
      this.fileSystem = fileSystem;
    }

  } // FileEntry

  /// <summary>
  /// An immutable record of a file's name, size, modify time and directory flag. There are no
  /// setters after construction.
  /// </summary>
  class FileSnapshot : CloneableBase
  {
    string name;
    long size;
    long modifiedTime;
    bool isDirectory;

    public FileSnapshot(string name, long size,
      long modifiedTime, bool isDirectory)
    {
      this.name = name;
      this.size = size;
      this.modifiedTime = modifiedTime;
      this.isDirectory = isDirectory;
    }
    public FileSnapshot()
    {
      name = "";
      size = 0;
      modifiedTime = 0;
      isDirectory = false;
    }
    public string GetName()
    {
      return name;
    }
    public long GetSize()
    {
      return size;
    }
    public long GetModifiedTime()
    {
      return modifiedTime;
    }
    public bool IsDirectory()
    {
      return isDirectory;
    }

    /// <summary>
    /// MemberwiseClone makes a shallow copy. Every field here is a string or a value type.
    /// </summary>
    public override object Clone()
    {
      return MemberwiseClone();
    }
	} // FileSnapshot

  /// <summary>
  /// An FTP command verb together with its argument text. Both start as "" when the default
  /// constructor is used.
  /// </summary>
  class FtpCommand :CloneableBase
  {
	  public FtpCommand() : this("", "")
    {
    }
    string command = "";
    string argument = "";

    public FtpCommand(string command, string argument)
    {
      this.command = command;
      this.argument = argument;
    }
    public void SetCommand(string command)
    {
      this.command = command;
    }
    public string GetCommand()
    {
      return command;
    }
    public void SetArgument(string argument)
    {
      this.argument = argument;
    }

    public string GetArgument()
    {
      return argument;
    }

    // Convenience methods
    public void AppendArgument(string text)
    {
      // Auto add space.
      if (argument.Length > 0)
        argument += " ";
      // Example: argument "a" and AppendArgument("b") give "a b". If the argument was empty, the
      // result is just "b".
      argument += text;
    }

    public void AppendArgumentSpaced(string text, bool addSpace)
    {
      // The non-short-circuit & evaluates both operands, but the result is the same as with &&.
      if (argument.Length > 0 & addSpace)
        argument += " ";
      argument += text;
    }

	/// <summary>
	/// The verb comparison is case-insensitive.
	/// </summary>
	public bool MatchesCommand(string name)
    {

      return CodecUtilities.EqualsIgnoreCase(name, command);
    }


	} 
  /// <summary>
  /// Parses "name=value" lists into HeaderParameter items, joins RFC 2231 continuation segments,
  /// and decodes charset-tagged values.
  /// </summary>
  internal class HeaderParameter
  {
	  private const int NameState = 0;
    private const int ValueState = 1;

    /// <summary>
    /// These three fields are set only by ParseParameterList, and Decode reads them.
    /// </summary>
    private string charset;
    private string language;
    private bool encoded;
    // Extract a substring, but skip leading & trailing whitespace,
    // and don't include any whitespace that's present at the end of the
    // extracted substring.
    //
    // If the substring is quoted, then ignore any whitespace inside the
    // quotes.
    private static string ExtractSubstring(char[] data, int start, int end,
                                      bool stripSpaces, bool stripQuotes)
    {
      // Don't include any leading whitespace in the result.
      if (stripSpaces)
      {
        // Leading whitespace is skipped up to the end of the array, and trailing whitespace is
        // trimmed back no further than start, so the resulting length is never negative.
        while (start < data.Length && char.IsWhiteSpace(data[start]))
          start++;
        // Don't include any trailing blanks in the result.
        while (end > start && char.IsWhiteSpace(data[end - 1]))
          end--;
      }
      // Now extract the unquoted data.
      if (stripQuotes)
      {
        // Only get a leading " if the string ends with a trailing "
        if (start < end && data[start] == '"')
          start++;
        // Only remove a trailing " if there is a leading one.
        if (start < end && data[end - 1] == '"')
          end--;
      }
      return new string(data, start, end - start);
    }

    /// <summary>
    /// Uses ';' as the separator between values.
    /// </summary>
    public static ObjectList ParseParameters(string text)
    {
      return ParseParameterList(text, ';');
    }
    /// <summary>
    /// Converts the value to Latin-1 bytes and turns each "%XY" into the byte 0xXY, so "%20"
    /// becomes 0x20. The collected bytes are decoded with the given charset.
    /// </summary>
    private static string DecodeValue(string value, string charset,
      string language)
    {
      byte[] bytes = CodecUtilities.EncodeLatin1Bytes(value);
      ByteBuffer buffer = new ByteBuffer();
      buffer.SetEncoding(charset);
      int pos = 0;
      while (pos < bytes.Length)
      {
        byte b = bytes[pos++];
        if (b == '%')
        {
          b = ByteStream.HexToByte(bytes, pos);
          pos += 2;
        }
        buffer.Append(b);
      }
      return buffer.GetString();
    }


    // Parse a string into a separated list of
    // name/value pairs where the separator and = characters are
    // significant.

    public static ObjectList ParseParameterList(string text, char separator)
    {
      // A two-state scan: state 0 reads a name up to '=', and state 1 reads a value up to an
      // unquoted separator. Example: a=1; b="x;y" yields ("a","1") and ("b","x;y").
      ObjectList result = new ObjectList();

      int state = 0; // 0 parsing name, 1 parsing value/

      // This is the beginning index into the source
      // data array for name/value pairs.
      int start = 0;
      int pos = 0;

      // These hold the results of extracting a substring
      // bracketed by the character ranges specified above,
      // but stripping off any leading whitespace and trailing
      // whitespace and quotes.

      string name = "";
      string value = "";
      bool inQuotes = false;

      // Ensure that the buffer is not null.

      char[] data = new char[0];

      if (text != null && text.Length > 0)
      {
        data = text.ToCharArray();
      }

      start = pos = 0;
      while (pos < data.Length)
      {
        char c = data[pos];

        switch (state)
        {
          case 0:
            // A ';' before any '=' throws away the pending text, so a bare token with no value
            // produces no parameter.
            if (c == ';')
              start = pos + 1;
            else if (c == '=')
            {
              name = ExtractSubstring(data, start, pos, true /* strip spaces */, false /* don't strip quotes */);
              start = pos + 1;
              state = 1;
            }
            break;

          case 1:
            // Quotes only toggle inside a value. A separator inside quotes is kept as part of the
            // value.
            if (c == '"')
              inQuotes = !inQuotes;
            else if (c == separator && !inQuotes)
            {
              value = ExtractSubstring(data, start, pos, true /* strip spaces */, true /* strip quotes */);
              result.Add(new HeaderParameter(name, value));
              start = pos + 1;
              state = 0;
            }
            break;
        }
        pos++;
      }
      // A value that runs to the end of the text is closed here. A trailing name with no '=' is
      // dropped.
      if (state == 1)
      {
        value = ExtractSubstring(data, start, pos, true /* strip spaces */, true /* strip quotes */);
        result.Add(new HeaderParameter(name, value));
      }

      // If any names end in '*0', then concatenate this
	  // with any following names. The name may also have a
	  // charset or language designator.
      // Make another pass through the Collection carrying
      // out any indicated substitutions.

      // prefix is the name up to and including the '*', and first
      // is the parameter that collects the continuation segments.

      string prefix = "";
      string paramCharset = "";
      string paramLanguage = "";
      HeaderParameter first = null;
      for (int i = 0; i < result.Count(); i++)
      {
        HeaderParameter param = (HeaderParameter) result.GetItem(i);
        string paramName = param.GetName(); // Encoded name
        string paramValue = param.GetValue(); // Encoded value
        // See if the current name is xxx*0.
        int star = paramName.IndexOf("*0", StringComparison.Ordinal);
        // A name containing "*0" starts a continuation group. Example: "title*0*" gets the prefix
        // "title*" and is renamed "title", and later segments append to it.
        if (star > 0)
        {
          prefix = CodecUtilities.SubstringRange(paramName, 0, star + 1);
          first = param;
          param.SetName(CodecUtilities.SubstringRange(paramName, 0, star));
        }

        // See if the current name is xxx* (with or without
        // a previous *0), and if so, mark the data for decoding.
        if (paramName.EndsWith("*", StringComparison.Ordinal))
        {
          // At this point, the value will still be
          // encoded.
          if (star < 0)
            param.SetName(CodecUtilities.SubstringRange(paramName, 0, paramName.Length - 1));

          // The charset'language'value split applies only when a non-empty charset comes before
          // the first quote. Otherwise the whole value is kept.
          int firstQuote = paramValue.IndexOf('\'', 0);
          int secondQuote = paramValue.IndexOf('\'', firstQuote + 1);
          if (firstQuote > 0 && secondQuote > firstQuote)
          {
            paramCharset = CodecUtilities.SubstringRange(paramValue, 0, firstQuote);
            paramLanguage = CodecUtilities.SubstringRange(paramValue, firstQuote + 1, secondQuote);
            paramValue = CodecUtilities.SubstringFrom(paramValue, secondQuote + 1);
            param.charset = paramCharset;
            param.language = paramLanguage;
          }

          // The content is encoded per RFC 2231
          // section 4.1 (e.g. us-ascii'en-US'This%20is...)
          // and is decoded in the final pass.

          param.encoded = true;
          param.SetValue(paramValue);
        }

        // After a group start, each later item whose name begins with the prefix is appended to
        // the first item's value and removed. The i-- that follows re-checks the same index, which
        // now holds the next item or is re-examined once the group has ended.
        if (first != null && star < 0)
          // Indicates current item follows a *0. Next
          // check to see if we've hit the end.
        {
          if (paramName.StartsWith(prefix, StringComparison.Ordinal))
          {
			  first.SetValue(first.GetValue() + paramValue);
            result.RemoveAt(i);
          }
          else
          {
            first = null;
            prefix = "";
          }

          // We need to back up one more iteration to
          // pick up the first *2, *3, etc.
          i--;
        }
      }
      // This pass through decodes the values that
      // were marked as encoded.
      for (int i = 0; i < result.Count(); i++)
      {
        HeaderParameter param = (HeaderParameter) result.GetItem(i);
        // Decoding runs after joining, so a percent-encoded value split across segments is decoded
        // as one string.
        if (param.encoded)
        {
          param.Decode();
        }
      }
      return result;
    }

    /// <summary>
    /// Names are matched case-insensitively.
    /// </summary>
    public static bool HasParameter(ObjectList list, string name)
    {
      for (int i = 0; i < list.Count(); i++)
      {
        HeaderParameter param = (HeaderParameter) list.GetItem(i);
        if (param.MatchesName(name))
          return true;
      }
      return false;
    }
    /// <summary>
    /// Returns the first match's value, or "" when the name is absent.
    /// </summary>
    public static string GetParameterValue(ObjectList list, string name)
    {
      for (int i = 0; i < list.Count(); i++)
      {
        HeaderParameter param = (HeaderParameter) list.GetItem(i);
        if (param.MatchesName(name))
          return param.GetValue();
      }
      return "";
    }

    private string name = "";
    private string value = "";

    public HeaderParameter(string name, string value)
    {
      this.name = name;
      this.value = value;
    }

    public void SetName(string name)
    {
      this.name = name;
    }

    public string GetName()
    {
      return name;
    }
    public void SetValue(string value)
    {
      this.value = value;
    }
    public string GetValue()
    {
      return value;
    }
    public bool MatchesName(string other)
    {
      return CodecUtilities.EqualsIgnoreCase(other, name);
    }
    /// <summary>
    /// The value is wrapped in quotes without escaping any quotes inside it.
    /// </summary>
    public override string ToString()
    {
      return name + "=\"" + value + "\"";
    }
    /// <summary>
    /// Does nothing unless the value was marked as charset-encoded during parsing.
    /// </summary>
    private void Decode()
    {
      if (!encoded)
        return;
		value = DecodeValue(value, charset, language);
    }
	} // HeaderParameter
  /// <summary>
  /// Computes HMAC as H((K xor 0x5c) || H((K xor 0x36) || data)), with the block size chosen per
  /// hash type.
  /// </summary>
  class HmacCalculator
  {
    private const int BlockSize = 64;
    private const int InnerPad = 0x36;
    private const int OuterPad = 0x5c;
    /// <summary>
    /// The key is read directly for blockSize bytes, so it must already be at least that long, or
    /// indexing throws IndexOutOfRangeException.
    /// </summary>
    internal static byte[] ComputeHmac(HashAlgorithm hash, byte[] key,
      byte[] data)
    {
      int blockSize = GetBlockSize(hash);
      byte[] innerKey = new byte[blockSize];
      for (int i = 0; i < blockSize; i++)
        innerKey[i] = (byte) (key[i] ^ InnerPad);
      byte[] outerKey = new byte[blockSize];
      for (int i = 0; i < blockSize; i++)
        outerKey[i] = (byte) (key[i] ^ OuterPad);
      byte[] innerData = new byte[blockSize + data.Length];
      ArrayUtil.Copy(innerKey, 0, innerData, 0, blockSize);
      ArrayUtil.Copy(data, 0, innerData, blockSize, data.Length);
      // The same hash instance is used for both passes. ComputeHash starts a fresh computation on
      // each call.
      byte[] innerHash = hash.ComputeHash(innerData);
      byte[] outerData = new byte[blockSize + innerHash.Length];
      ArrayUtil.Copy(outerKey, 0, outerData, 0, blockSize);
      ArrayUtil.Copy(innerHash, 0, outerData, blockSize, innerHash.Length);
      return hash.ComputeHash(outerData);
    }

    internal static int GetBlockSize(HashAlgorithm hash)
    {
		// The block size is 64 bytes, except for the 512-bit family which uses 128.
	    if (hash is Md5Hash)
		    return BlockSize;

	    if (hash is Sha1Hash)
		    return BlockSize;

	    if (hash is Sha256Hash)
		    return BlockSize;

	    if (hash is Hash512Base)
		    return BlockSize * 2;

	    // Any other hash type falls back to 64 bytes.
	    return BlockSize;
    }
  } // HmacCalculator

/// <summary>
/// Binary content stored on top of ResourceEntry. The title is kept in the base location and the
/// label in the base MIME type.
/// </summary>
class DataBlob : ResourceEntry
{
	protected internal byte[] Content;

	public DataBlob() : this("", "", "")
	{
	}
	public DataBlob( string title) : this(title, "", "")
	{
	}
	public DataBlob( string title, string label, string type) : base(title, label, type)
	{
	}
	/// <summary>
	/// The label is passed to the base as both the title and the label.
	/// </summary>
	public DataBlob( byte[] content, string label, string type) : base(label, label, type)
	{
		Content = content;
	}
	public string GetTitle()
	{
		return GetLocation();
	}
	public void SetTitle(string title)
	{
		SetLocation(title);
	}
	public string GetLabel()
	{
		return GetMimeType();
	}
	public void SetLabel( string label)
	{
		SetMimeType(label);
	}
	public byte[] GetBytes()
	{
		return Content;
	}
	public void SetBytes( byte[] bytes)
	{
		if (CodecUtilities.IsHexDigits(bytes))
			bytes = CodecUtilities.TransformBytes(8, bytes);
		// When IsHexDigits reports true, the bytes pass through TransformBytes(8, ...) before they
		// are stored.
		Content = CodecUtilities.CopyBytesOrEmpty(bytes);
	}
	public void SetBytesRange( byte[] bytes, int offset, int length)
	{
		Content = CodecUtilities.SliceBytes(bytes, offset, length);
	}

	/// <summary>
	/// MemberwiseClone is shallow, so the clone and the original share the same Content array.
	/// </summary>
	public override object Clone()
	{
		return MemberwiseClone();
	}

}
}
