/*
 * Builds and processes a list of TarEntry records for an archive component. AddPatterns expands
 * pipe-separated patterns into entries through AddPattern, ScanDirectory and AddEntry.
 * PrepareSelection and RunExtract then mark each index in SelectedFlags and total the bytes to
 * handle, before ExtractSelected hands every kept entry to the subclass's ProcessEntry. Entries
 * are left out in two ways: their file mode shares a bit with the attributes mask, or their path
 * matches the ExcludeFilter list through MatchesAny. Most setters refuse to run while IsBusy is
 * true, and State is 3 while entries are processed and 1 afterwards.
 */
namespace Asn1Codec
{
    using Support;
    using System;
    using System.IO;
    using System.Globalization;

    internal abstract class ArchiveTaskBase : ArchiveComponent3
    {
        /// <summary>
        /// Bit mask of file-mode bits that exclude an entry, set either as a number or as the
        /// letters H (2), S (4), A (0x20) and R (1) through ParseExcludedAttributes.
        /// </summary>
        protected internal int attributes;
        private bool extractFilesOnly;
        /// <summary>
        /// Per-index inclusion flags, where true keeps the entry at that index; the array is only
        /// grown to the entry count and never shrunk, so it can be longer than Entries.
        /// </summary>
        protected internal bool[] SelectedFlags;
        protected internal bool Recurse;
        /// <summary>
        /// Pipe-separated path patterns to leave out, read through MatchesAny by IsEntrySelected
        /// and RunExtract and stored by SetPassword.
        /// </summary>
        protected internal string ExcludeFilter;
        /// <summary>
        /// Prefix joined in front of each extracted path by ExtractFile; SetBasePath keeps it
        /// either empty or ending in a separator.
        /// </summary>
        protected internal string BasePath;
        /// <summary>
        /// Every access in this class casts items to TarEntry, so anything AddNewEntry adds must be
        /// a TarEntry.
        /// </summary>
        protected internal ObjectList Entries;

        /// <summary>
        /// Called by ExtractSelected once for each kept index, inside a try that reports a
        /// MailException for that entry and then goes on with the next one.
        /// </summary>
        protected internal abstract void ProcessEntry(int i);
        public abstract void Initialize();
        public abstract void BeginRun();
        protected internal abstract void ResetState3();
        protected internal abstract void FinishRun();

        public ArchiveTaskBase(object obj) : base(obj)
        {
            // Defaults: overwrite allowed, recursion on, no base path, no exclusion patterns and
            // no entries.
            base.ConfirmOverwrite = true;
            this.BasePath = "";
            this.Recurse = true;
            this.SelectedFlags = new bool[0];
            this.Entries = new ObjectList();
            this.ExcludeFilter = "";
        }
        protected internal override bool UsesPositionTracking()
        {
            return true;
        }

        public ObjectList GetEntries()
        {
            return this.Entries;
        }

        /// <summary>
        /// Before the base setter runs, both size values of every entry are set to -1 and state is
        /// reset; an IOException from any of these steps is handed to ThrowWrapped.
        /// </summary>
        public override void SetArchivePath(string p0)
        {
            if (this.IsBusy())
            {
                base.ThrowError(0x7d, "Component is busy.");
            }
            try
            {
                this.ClearEntryStamps();
                this.ResetState();
                base.SetArchivePath(p0);
            }
            catch (IOException e) {
                this.ThrowWrapped(e);
            }
        }

        protected internal void ClearEntryStamps()
        {
            // Sets both the explicit size and the size of every entry to -1; used when the archive
            // path changes and when an entry is renamed outside State 2.
            for (int i = 0; i < this.Entries.GetCount(); i++)
            {
                ((TarEntry)this.Entries.GetItem(i)).SetExplicitSize(-1L);
                ((TarEntry)this.Entries.GetItem(i)).SetSize((long)-1L);
            }
        }

        public void SetEntryName(int p0, string p1)
        {
            // Only State 3 blocks a rename here. Outside State 2, state is reset and all entry
            // sizes are cleared before the index check, and an index outside 0..count-1 raises
            // 0x75. The new name goes through NormalizeEntryName before it is stored.
            if (this.State == 3)
            {
                base.ThrowError(0x7d, "Component is busy.");
            }
            try
            {
                if (this.State != 2)
                {
                    this.ResetState();
                    this.ClearEntryStamps();
                }
                if ((p0 < 0) || (p0 >= this.Entries.GetCount()))
                {
                    base.ThrowError(0x75, "Index out of range.");
                }
                ((TarEntry)this.Entries.GetItem(p0)).SetEntryName(this.NormalizeEntryName(p1));
            }
            catch (IOException e) {
                this.ThrowWrapped(e);
            }
        }

        public void SetPassword(string p0)
        {
            if (this.IsBusy())
            {
                base.ThrowError(0x7d, "Component is busy.");
            }
            // Stores the value as the exclusion pattern list used by IsEntrySelected and
            // RunExtract; GetPassword returns the same field.
            this.ExcludeFilter = p0;
        }

        public string GetPassword()
        {
            return this.ExcludeFilter;
        }

        private void SetExcludedAttributes(int p0)
        {
            if (this.IsBusy())
            {
                base.ThrowError(0x7d, "Component is busy.");
            }
            this.attributes = p0;
        }

        /// <summary>
        /// A string that parses as an integer becomes the mask as it is. Any other string is read
        /// letter by letter, ignoring case: H adds 2, S adds 4, A adds 0x20, R adds 1, and other
        /// characters are ignored. So "rh" becomes "RH" and gives 1 | 2 = 3, while "5" sets the
        /// mask to 5 directly.
        /// </summary>
        private void ParseExcludedAttributes(string p0)
        {
            int num;
            try
            {
                int num2 = IntegerValue.ParseInt(p0);
                this.SetExcludedAttributes(num2);
                return;
            }
            catch (Exception) {
                num = 0;
                p0 = p0.ToUpper(CultureInfo.InvariantCulture);
                if (p0.IndexOf('H') != -1)
                {
                    num |= 2;
                }
                if (p0.IndexOf('S') != -1)
                {
                    num |= 4;
                }
                if (p0.IndexOf('A') != -1)
                {
                    num |= 0x20;
                }
                if (p0.IndexOf('R') != -1)
                {
                    num |= 1;
                }
            }
            this.SetExcludedAttributes(num);
        }

        /// <summary>
        /// Turns the mask back into letters in the fixed order H, S, A, R, so a mask of 3 yields
        /// "HR". Bits other than these four give no letter, so a numeric mask of 8 formats as an
        /// empty string.
        /// </summary>
        public string FormatAttributes()
        {
            string str = "";
            if ((this.attributes & 2) == 2)
            {
                str = str + "H";
            }
            if ((this.attributes & 4) == 4)
            {
                str = str + "S";
            }
            if ((this.attributes & 0x20) == 0x20)
            {
                str = str + "A";
            }
            if ((this.attributes & 1) == 1)
            {
                str = str + "R";
            }
            return str;
        }

        public bool GetExtractFilesOnly()
        {
            return this.extractFilesOnly;
        }

        public void SetExtractFilesOnly(bool p0)
        {
            this.extractFilesOnly = p0;
        }

        public void SetOverwrite(bool p0)
        {
            this.ConfirmOverwrite = p0;
        }

        public bool GetOverwrite()
        {
            return this.ConfirmOverwrite;
        }

        public void SetRecurse(bool p0)
        {
            if (this.IsBusy())
            {
                base.ThrowError(0x7d, "Component is busy.");
            }
            this.Recurse = p0;
        }

        public bool GetRecurse()
        {
            return this.Recurse;
        }

        /// <summary>
        /// Separators are converted first. A non-empty path gets ArchiveComponent3.PathSeparator
        /// appended unless it already ends with a forward slash or backslash, so "out" becomes
        /// "out" plus the separator, while "" stays empty.
        /// </summary>
        public virtual void SetBasePath(string p0)
        {
            this.BasePath = base.ConvertSeparators(p0);
            if (!p0.Equals("") && !this.EndsWithSeparator(p0))
            {
                this.BasePath = this.BasePath + ArchiveComponent3.PathSeparator;
            }
        }

        public string GetBasePath()
        {
            return this.BasePath;
        }

        /// <summary>
        /// Handles the excludedattributes, GuiAvailable and ExtractFilesOnly options. A query
        /// returns the current value, and a set returns an empty string; any other option name goes
        /// to the base class.
        /// </summary>
        protected internal override string ApplyOption(PropertyRequest ps)
        {
            if (ps.Matches("excludedattributes"))
            {
                if (ps.IsQuery())
                {
                    return this.FormatAttributes();
                }
                this.ParseExcludedAttributes(ps.GetValue());
                return "";
            }
            if (ps.Matches("GuiAvailable"))
            {
                if (ps.IsQuery())
                {
                    return this.GetGuiAvailable().ToString();
                }
                base.SetGuiAvailable(ps.GetBool());
                return "";
            }
            if (ps.Matches("ExtractFilesOnly"))
            {
                if (ps.IsQuery())
                {
                    return this.GetExtractFilesOnly().ToString();
                }
                this.SetExtractFilesOnly(ps.GetBool());
                return "";
            }
            return base.ApplyOption(ps);
        }

        /// <summary>
        /// p0 is the target path relative to BasePath, p1 the entry name, p2 the data source, p3
        /// the modification time, and p4 is passed on to ExtractEntry. When writing to files, the
        /// joined path must stay under BasePath, or error 0x70 is thrown before any directory is
        /// created.
        /// </summary>
        protected internal bool ExtractFile(string p0, string p1, StreamAdapter p2, long p3, int p4)
        {
            if (!p0.Equals("") && base.WriteToFile)
            {
                p0 = this.BasePath + p0;
                if (!this.IsUnderBasePath(p0))
                {
                    throw new MailException(0x70, "Can't write file " + p0 + ": the path lies outside the base path.");
                }
                base.CreateOutputDirectory(p0);
                // An existing directory at the target is accepted only for entry names ending in
                // "/". In that case only its modification time may be set, ExtractEntry is skipped
                // and true is returned.
                if (this.IsDirectory(p0))
                {
                    if (!p1.EndsWith("/", StringComparison.Ordinal))
                    {
                        throw new MailException(0x70, "Can't write file " + p0 + ": a directory of that name already exists.");
                    }
                    if (base.PreserveModifiedTime)
                    {
                        new FilePath(p0).SetLastModified(p3);
                    }
                    return true;
                }
            }
            try {
                return base.ExtractEntry(p0, p1, p2, p3, p4, false);
            }
            catch (IOException e) {
                this.ThrowWrapped(e);
            }
            return false;
        }

        /// <summary>
        /// Resolves the base (or the current directory when BasePath is empty) and the candidate to
        /// full paths. The candidate passes if it starts with the base plus a separator, or if it
        /// is the base directory itself. For BasePath "out/" and candidate "out/../x.txt", the full
        /// candidate no longer starts with the full out path, so the result is false. Any exception
        /// while resolving also gives false.
        /// </summary>
        private bool IsUnderBasePath(string p0)
        {
            try
            {
                string root = Path.GetFullPath(this.BasePath.Length == 0 ? "." : this.BasePath);
                if (!this.EndsWithSeparator(root))
                {
                    root = root + Path.DirectorySeparatorChar;
                }
                string full = Path.GetFullPath(p0);
                return this.PathStartsWith(full, root) || this.PathEquals(full + Path.DirectorySeparatorChar, root);
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Returns true for an entry that is to be left out. That happens when its file mode shares
        /// a bit with the attributes mask, when its source path resolves to the archive file
        /// itself, or when its source path matches ExcludeFilter with absolute resolution. An entry
        /// with an empty source path is always kept.
        /// </summary>
        protected internal bool IsEntrySelected(int indx)
        {
            if (((TarEntry)this.Entries.GetItem(indx)).GetSourcePath().Equals(""))
            {
                return false;
            }
            if ((this.attributes & ((TarEntry)this.Entries.GetItem(indx)).GetFileMode()) != 0)
            {
                return true;
            }
            if (!base.ArchivePath.Equals(""))
            {
                string str = new FilePath(((TarEntry)this.Entries.GetItem(indx)).GetSourcePath()).GetAbsolutePath();
                string str2 = new FilePath(base.ArchivePath).GetAbsolutePath();
                if (str.Equals(str2))
                {
                    return true;
                }
            }
            return this.MatchesAny(((TarEntry)this.Entries.GetItem(indx)).GetSourcePath(), this.ExcludeFilter, true);
        }

        /// <summary>
        /// Returns false when the entry can be read: it has a content stream (which then needs an
        /// entry name, or 0x7c is thrown), its path is a directory, or the file opens. Returns true
        /// for an empty path, and after reporting 0x6f when opening throws IOException. With
        /// CheckFileLocks, the file is opened allowing only shared reading, so a file another
        /// process holds open for writing fails.
        /// </summary>
        protected internal bool CanReadFile(string p0, int indx)
        {
            if (((TarEntry)this.Entries.GetItem(indx)).GetContentStream() != null)
            {
                if (((TarEntry)this.Entries.GetItem(indx)).GetEntryName().Length == 0)
                {
                    throw new MailException(0x7c, "Must specify a compressed name when using the InputStream functionality.");
                }
                return false;
            }
            if (p0.Equals(""))
            {
                return true;
            }
            if (new FilePath(p0).IsDirectory())
            {
                return false;
            }
            try {
                if (base.CheckFileLocks)
                {
                    new FileStream(p0, FileMode.Open, FileAccess.Read, FileShare.Read).Close();
                    return false;
                }
                new FileReadStream(p0).Close();
                return false;
            }
            catch (IOException) {
            }
            this.ReportError("Could not open file for read.", 0x6f, indx, p0);
            return true;
        }

        /// <summary>
        /// Recomputes SelectedFlags and TotalSize for a write pass, starting BytesProcessed at
        /// zero; it always returns true.
        /// </summary>
        protected internal bool PrepareSelection()
        {
            TarEntry entry;
            int indx;
            bool flag;

            if (this.IsBusy()) {
                base.ThrowError(0x7d, "Component is busy.");
            }
            this.ResetState();
            this.BytesProcessed = 0L;
            this.TotalSize = 0L;
            if (this.SelectedFlags.Length < this.Entries.GetCount()) {
                this.SelectedFlags = new bool[this.Entries.GetCount()];
            }
            for (indx = 0; indx < this.Entries.GetCount(); indx++) {
                // An entry added without a name takes its GetFileName result from the source path
                // and keeps it afterwards.
                if (((TarEntry)this.Entries.GetItem(indx)).GetEntryName().Equals("")) {
                    ((TarEntry)this.Entries.GetItem(indx)).SetEntryName(this.GetFileName(((TarEntry)this.Entries.GetItem(indx)).GetSourcePath()));
                }
                flag = this.IsEntrySelected(indx);
                // A kept entry adds to TotalSize the length of its content stream's underlying
                // stream when one is set, and its recorded size otherwise.
                this.SelectedFlags[indx] = !flag;
                if (!(flag)) {
                    entry = (TarEntry)this.Entries.GetItem(indx);
                    if (entry.GetContentStream() != null) {
                        this.TotalSize += entry.GetContentStream().BaseStream.Length;
                    } else {
                        this.TotalSize += entry.GetSize();
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// The base preparation runs first, and entry selection follows only when it succeeds.
        /// </summary>
        protected internal override bool TryPrepareOutput() {
            if (this.IsBusy()) {
                base.ThrowError(0x7d, "Component is busy.");
            }
            this.ResetState();
            if (!base.TryPrepareOutput()) {
                return false;
            }
            return this.PrepareSelection();
        }

        /// <summary>
        /// p0 decides whether SelectedFlags gives the initial skip value. RequestWarning gets that
        /// value in a one-element array and may change it. An entry is processed only when the
        /// final value is false and its file mode shares no bit with the attributes mask, so the
        /// mask applies even under ExtractAll.
        /// </summary>
        private void ExtractSelected(bool p0)
        {
            int i;

            this.State = 3;
            for (i = 0; i < this.Entries.GetCount(); i++)
            {
                // An abort stops the loop before the next entry; State still goes back to 1 below.
                if (this.Aborted)
                {
                    break;
                }
                bool[] flag = new bool[] { p0 ? !this.SelectedFlags[i] : false };
                this.RequestWarning(i, flag);
                if (!flag[0] && ((((TarEntry)this.Entries.GetItem(i)).GetFileMode() & this.attributes) == 0))
                {
                    this.OnEntryStart(i);
                    try
                    {
                        // With ExtractFilesOnly set, the entry's source path is replaced for good
                        // by its GetFileName result before ProcessEntry runs.
                        if (this.GetExtractFilesOnly())
                        {
                            ((TarEntry)this.Entries.GetItem(i)).SetSourcePath(this.GetFileName(((TarEntry)this.Entries.GetItem(i)).GetSourcePath()));
                        }
                        this.ProcessEntry(i);
                    }
                    catch (MailException ex) {
                        // A MailException only ends this entry. It is reported with State set to
                        // 1, and State 3 is restored before the loop goes on; NotifyStage runs for
                        // the entry either way.
                        this.State = 1;
                        this.ReportError(ex.GetDescription(), ex.ErrorCode(), i, ((TarEntry)this.Entries.GetItem(i)).GetSourcePath());
                        this.State = 3;
                    }
                    this.NotifyStage(i);
                }
            }
            this.State = 1;
        }

        protected internal virtual void OnEntryStart(int indx)
        {
        }

        /// <summary>
        /// ExtractMatching passes true with its pattern list, and ExtractAll passes false with an
        /// empty one. BeginRun runs only when State is not 1, while ResetState3 runs on every call.
        /// </summary>
        private void RunExtract(bool eExcludeExisting, string itemFilter)
        {
            int i;
            if (this.IsBusy())
            {
                base.ThrowError(0x7d, "Component is busy.");
            }
            try {
                this.Aborted = false;
                if (this.State != 1)
                {
                    this.BeginRun();
                }
                this.ResetState3();
                this.BytesProcessed = 0L;
                this.TotalSize = 0L;
                // An entry is selected when its entry name matches itemFilter and does not match
                // ExcludeFilter, both compared without absolute resolution, so an empty itemFilter
                // selects nothing. Only selected entries add to TotalSize, while the other branch
                // totals every entry.
                if (eExcludeExisting)
                {
                    if (this.SelectedFlags.Length < this.Entries.GetCount())
                    {
                        this.SelectedFlags = new bool[this.Entries.GetCount()];
                    }
                    for (i = 0; i < this.Entries.GetCount(); i++)
                    {
                        this.SelectedFlags[i] = this.MatchesAny(((TarEntry)this.Entries.GetItem(i)).GetEntryName(), itemFilter, false) && !this.MatchesAny(((TarEntry)this.Entries.GetItem(i)).GetEntryName(), this.ExcludeFilter, false);
                        if (this.SelectedFlags[i])
                        {
                            this.TotalSize += ((TarEntry)this.Entries.GetItem(i)).GetSize();
                        }
                    }
                }
                else
                {
                    for (i = 0; i < this.Entries.GetCount(); i++)
                    {
                        this.TotalSize += ((TarEntry)this.Entries.GetItem(i)).GetSize();
                    }
                }
                this.ExtractSelected(eExcludeExisting);
                this.FinishRun();
            }
            catch (Exception e)
            {
                // Any failure clears all entries and resets state before the exception is wrapped,
                // so the entry list must be built again after a failed run.
                this.Entries.Clear();
                this.ResetState();
                this.ThrowWrapped(e);
                return;
            }
        }

        public virtual void ExtractAll()
        {
            this.RunExtract(false, "");
        }

        public virtual void ExtractMatching(string p0)
        {
            this.RunExtract(true, p0);
        }

        /// <summary>
        /// p0 is the source path and p1 the entry name. p2 holds the absolute paths already added.
        /// p3 is an optional FilePath for p0, p4 tells whether it is a directory, and p5 whether to
        /// descend into it. When p3 is null, both p3 and p4 are worked out from p0.
        /// </summary>
        protected internal void AddEntry(string p0, string p1, ObjectList p2, FilePath p3, bool p4, bool p5)
        {
            if (p3 == null)
            {
                p3 = new FilePath(p0);
                p4 = p3.IsDirectory();
            }
            string str = p3.GetAbsolutePath();
            // The archive file itself is never added. A path already in p2 is skipped together
            // with its children, which keeps patterns from adding the same file twice.
            if (!base.ArchivePath.Equals(""))
            {
                string str2 = new FilePath(base.ArchivePath).GetAbsolutePath();
                if (str.Equals(str2))
                {
                    return;
                }
            }
            if (!p2.Contains(str))
            {
                p2.Add(str);
                // A directory with an empty entry name gets no entry of its own, though its
                // children are still visited; directory names get a trailing "/". For source
                // "docs" named "docs", the entry is "docs/". Its child "a.txt" then recurses with
                // source "docs" plus PathSeparator plus "a.txt" and entry name "docs/a.txt".
                if (!p4 || (p1.Length > 0))
                {
                    this.AddNewEntry();
                    if (p4 && !this.EndsWithSeparator(p1))
                    {
                        p1 = p1 + "/";
                    }
                    ((TarEntry)this.Entries.GetItem(this.Entries.GetCount() - 1)).SetEntryName(p1);
                    ((TarEntry)this.Entries.GetItem(this.Entries.GetCount() - 1)).SetSourcePath(p0);
                    // The file mode stored on the new entry comes from GetAttributeFlags for the
                    // file and its directory flag.
                    int p = this.GetAttributeFlags(p3, p4);
                    ((TarEntry)this.Entries.GetItem(this.Entries.GetCount() - 1)).SetFileMode(new IntegerValue(p).GetValue());
                }
                if (p4 && p5)
                {
                    // Children are passed with p3 null, so each works out its own directory flag;
                    // a null listing adds nothing.
                    string[] strArray = p3.GetAbsoluteFile().List();
                    if (strArray != null)
                    {
                        for (int i = 0; i < strArray.Length; i++)
                        {
                            string str3 = AppendSeparator(p0) + strArray[i];
                            string str4 = AppendSeparator(p1) + strArray[i];
                            this.AddEntry(str3, str4, p2, null, false, p5);
                        }
                    }
                }
            }
        }
        protected internal virtual void AddNewEntry()
        {
            this.Entries.Add(new TarEntry());
        }
        /// <summary>
        /// Empty text stays empty, so children of an unnamed directory get bare names; otherwise a
        /// separator is added unless the text already ends in a forward slash or PathSeparator.
        /// </summary>
        private static string AppendSeparator(string p0)
        {
            if (p0.Length == 0)
            {
                return "";
            }
            char ch = p0[p0.Length - 1];
            if ((ch == '/') || (ch == ArchiveComponent3.PathSeparator))
            {
                return p0;
            }
            return (p0 + ArchiveComponent3.PathSeparator);
        }

        /// <summary>
        /// p0 is a file-name pattern and p1 the directory to list, or the current directory when
        /// empty. p2 is the entry-name prefix and p3 the list of paths already seen. Only leaf
        /// names are matched against p0.
        /// </summary>
        protected internal void ScanDirectory(string p0, string p1, string p2, ObjectList p3)
        {
            if (p1.Equals(""))
            {
                p1 = ".";
            }
            string[] strArray = new FilePath(p1).GetAbsoluteFile().List();

            string str2 = "";
            if (strArray != null)
            {
                for (int i = 0; i < strArray.Length; i++)
                {
                    // Checked before each child, so an abort keeps the entries added so far;
                    // AddPatterns then calls Reset.
                    if (this.Aborted) {
                        return;
                    }
                    this.WaitFor(0);
                    str2 = p1;
                    char ch = p1[p1.Length - 1];
                    if ((ch != ArchiveComponent3.PathSeparator) && (ch != '/'))
                    {
                        str2 = str2 + ArchiveComponent3.PathSeparator;
                    }
                    str2 = str2 + strArray[i];
                    FilePath file = new FilePath(str2);
                    bool flag = file.IsDirectory();
                    // Subdirectories are visited only with Recurse set. A matching directory is
                    // added without recursing through AddEntry, and it is scanned below whether it
                    // matched or not, with its name and "/" added to the prefix. For pattern
                    // "*.cs" in "src", the file "src/lib/b.cs" is added under entry name
                    // "lib/b.cs".
                    if (flag)
                    {
                        if (this.Recurse)
                        {
                            if (this.PathMatches(strArray[i], p0))
                            {
                                this.AddEntry(str2, p2 + strArray[i] + "/", p3, file, flag, false);
                            }
                            this.ScanDirectory(p0, str2, p2 + strArray[i] + "/", p3);
                        }
                    }
                    else if (this.PathMatches(strArray[i], p0))
                    {
                        this.AddEntry(str2, p2 + strArray[i], p3, file, flag, false);
                    }
                }
            }
        }

        /// <summary>
        /// A pattern without wildcards names one path. It is added with its file name as entry
        /// name, backslash-escaped brackets unescaped, and recursion following Recurse. A wildcard
        /// pattern is split into directory and file-name pattern and scanned.
        /// </summary>
        protected internal void AddPattern(string p0, ObjectList p1)
        {
            if (!this.HasWildcards(p0))
            {
                this.AddEntry(this.UnescapeBrackets(p0), this.GetFileName(this.UnescapeBrackets(p0)), p1, null, false, this.Recurse);
            }
            else
            {
                this.ScanDirectory(this.GetFileName(p0), this.GetDirectoryName(p0), "", p1);
            }
        }

        /// <summary>
        /// Seeds the list of seen paths with the absolute source paths of entries already present,
        /// so AddPatterns does not add them again.
        /// </summary>
        private ObjectList GetExistingPaths()
        {
            ObjectList existing = new ObjectList();
            for (int i = 0; i < this.Entries.GetCount(); i++)
            {
                existing.Add(new FilePath(((TarEntry)this.Entries.GetItem(i)).GetSourcePath()).GetAbsolutePath());
            }
            return existing;
        }

        /// <summary>
        /// p0 is split on "|", and each part is trimmed. If an abort stops the loop, Reset clears
        /// every entry and setting, including entries that existed before this call.
        /// </summary>
        public void AddPatterns(string p0)
        {
            Exception ex;
            if (this.IsBusy()) {
                base.ThrowError(0x7d, "Component is busy.");
            }
            try {
                this.ResetState();
                ObjectList existing = this.GetExistingPaths();
                StringTokenizer tokenizer = new StringTokenizer(p0, "|");
                while (tokenizer.HasMoreTokens() && !this.Aborted)
                {
                    this.AddPattern(tokenizer.NextToken().Trim(), existing);
                }
                if (this.Aborted)
                {
                    this.Reset();
                }
            }
            catch (IOException e) {
                ex = e;
                this.ThrowWrapped(ex);
            }
        }

        /// <summary>
        /// Restores defaults through the setters, so their busy checks apply. SetArchivePath runs
        /// before Entries.Clear, so the entries being dropped also have their sizes reset.
        /// </summary>
        public virtual void Reset()
        {
            this.SetArchivePath("");
            this.Entries.Clear();
            this.SetExcludedAttributes(0);
            this.SetAllowOverwrite(false);
            this.SetStreaming(false);
            this.SetPassword("");
            this.SetBasePath("");
            this.SetOverwrite(true);
            this.SetRecurse(true);
            this.SetEncodingName("");
            this.Aborted = false;
        }

        public override void HandleInterruptRequest(bool p0)
        {
            this.Reset();
            base.HandleInterruptRequest(p0);
        }

        /// <summary>
        /// p0 is the path to test and p1 a pipe-separated pattern list; p2 asks for the directory
        /// parts of both to be made absolute first, and a pattern whose resolving throws
        /// IOException is skipped. Blank patterns are ignored, so an empty list matches nothing.
        /// </summary>
        protected internal bool MatchesAny(string p0, string p1, bool p2)
        {
            StringTokenizer tokenizer = new StringTokenizer(p1, "|");
            while (tokenizer.HasMoreTokens())
            {
                string str = tokenizer.NextToken().Trim();
                if (str.Length != 0)
                {
                    if (p2)
                    {
                        if (!this.GetDirectoryName(str).Equals(""))
                        {
                            try
                            {
                                string str2 = new FilePath(this.GetDirectoryName(str)).GetAbsolutePath();
                                if (!this.EndsWithSeparator(str2))
                                {
                                    str2 = str2 + ArchiveComponent3.PathSeparator;
                                }
                                str = str2 + this.GetFileName(str);
                            }
                            catch (IOException)
                            {
                                continue;
                            }
                        }
                        if (!this.GetDirectoryName(p0).Equals(""))
                        {
                            try
                            {
                                string str3 = new FilePath(this.GetDirectoryName(p0)).GetAbsolutePath();
                                if (!this.EndsWithSeparator(str3))
                                {
                                    str3 = str3 + ArchiveComponent3.PathSeparator;
                                }
                                p0 = str3 + this.GetFileName(p0);
                            }
                            catch (IOException)
                            {
                                continue;
                            }
                        }
                    }
                    // A pattern ending in a separator names a directory. It matches any path under
                    // that directory, or the directory itself written without a trailing
                    // separator, so "logs/" matches both "logs/a.txt" and "logs".
                    if (this.PathEquals(p0, str))
                    {
                        return true;
                    }
                    if (this.EndsWithSeparator(str))
                    {
                        if (str.Length <= p0.Length)
                        {
                            if (this.PathEquals(CodecUtilities.SubstringRange(p0, 0, str.Length), str))
                            {
                                return true;
                            }
                        }
                        else if (!this.EndsWithSeparator(p0) && (this.PathEquals(p0 + "\\", str) || this.PathEquals(p0 + "/", str)))
                        {
                            return true;
                        }
                    }
                    // A pattern with a directory part compares leaf names by wildcard when both
                    // directories are equal. With Recurse set and a wildcard in the pattern, it
                    // also does so when the path's directory starts with the pattern's. A pattern
                    // without a directory part matches only by wildcard against the leaf, so
                    // "*.tmp" matches "x/y/z.tmp".
                    string str4 = this.GetFileName(str);
                    if (!str4.Equals(str))
                    {
                        if (this.PathEquals(this.GetDirectoryName(str), this.GetDirectoryName(p0)) || ((this.Recurse && this.PathStartsWith(this.GetDirectoryName(p0), this.GetDirectoryName(str))) && this.HasWildcards(str)))
                        {
                            string str5 = this.GetFileName(p0);
                            if ((str5.Length > 0) && this.PathMatches(str5, str4))
                            {
                                return true;
                            }
                        }
                    }
                    else if (this.HasWildcards(str) && this.PathMatches(this.GetFileName(p0), str))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Treats PathSeparator and forward slash as the same and ignores case when
        /// IsSlashSeparator is false. PathStartsWith and PathMatches follow the same case rule but
        /// do not convert separators.
        /// </summary>
        protected internal bool PathEquals(string p0, string p1)
        {
            p0 = p0.Replace(ArchiveComponent3.PathSeparator, '/');
            p1 = p1.Replace(ArchiveComponent3.PathSeparator, '/');
            if (!ArchiveComponent3.IsSlashSeparator)
            {
                p0 = p0.ToUpper(CultureInfo.InvariantCulture);
                p1 = p1.ToUpper(CultureInfo.InvariantCulture);
            }
            return p0.Equals(p1);
        }

        protected internal bool PathStartsWith(string p0, string p1)
        {
            if (!ArchiveComponent3.IsSlashSeparator)
            {
                p0 = p0.ToUpper(CultureInfo.InvariantCulture);
                p1 = p1.ToUpper(CultureInfo.InvariantCulture);
            }
            return p0.StartsWith(p1, StringComparison.Ordinal);
        }

        protected internal bool PathMatches(string p0, string p1)
        {
            if (!ArchiveComponent3.IsSlashSeparator)
            {
                p0 = p0.ToUpper(CultureInfo.InvariantCulture);
                p1 = p1.ToUpper(CultureInfo.InvariantCulture);
            }
            return WildcardMatcher.Matches(p0, p1);
        }

        /// <summary>
        /// A question mark or asterisk always counts. An opening bracket counts unless a backslash
        /// stands right before it, so a\[1].txt has no wildcard while a[1].txt has one.
        /// </summary>
        protected internal bool HasWildcards(string p0)
        {
            for (int i = 0; i < p0.Length; i++)
            {
                char ch = p0[i];
                if ((ch == '?') || (ch == '*'))
                {
                    return true;
                }
                if ((ch == '[') && ((i == 0) || (p0[i - 1] != '\\')))
                {
                    return true;
                }
            }
            return false;
        }

        protected internal bool IsDirectory(string p0)
        {
            return new FilePath(p0).IsDirectory();
        }

        /// <summary>
        /// Forward slash and backslash both count on every platform.
        /// </summary>
        protected internal bool EndsWithSeparator(string p0)
        {
            if (p0.Length == 0)
            {
                return false;
            }
            char ch = p0[p0.Length - 1];
            return ((ch == '/') || (ch == '\\'));
        }

        protected internal bool EndsWithWildcardDir(string p0)
        {
            if (p0.Length < 2)
            {
                return false;
            }
            char ch = p0[p0.Length - 1];
            char ch2 = p0[p0.Length - 2];
            return ((ch == '*') && ((ch2 == '/') || (ch2 == '\\')));
        }
        protected internal static int ChunkSize = 0x100;
    }
}
