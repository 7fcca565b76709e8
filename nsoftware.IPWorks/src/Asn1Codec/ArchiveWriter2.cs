/*
 * Compresses one input into an archive and extracts the volumes of an archive back to files.
 * CompressCore reads the stream from SetInputStream or SetInputBytes3, or else the file named by
 * outputPath, and writes it through a BlockEncoder to OutputStream or to a file at ArchivePath.
 * Extraction uses one lazily opened SkipStream in reader. OpenArchive begins each volume,
 * CompressNextVolume calls ExtractVolume to write it to the path from BuildOutputPath, and
 * FinishArchive repeats this while HasMoreVolumes reports more. Setting a new archive path or
 * stream closes the reader, and opening a new one resets volumeIndex.
 */
namespace Asn1Codec
{
    using Support;
    using System;
    using System.IO;
    using System.Globalization;
    using System.Runtime.InteropServices;

    internal class ArchiveWriter2 : ArchiveComponent3, IArchiveComponent
    {
        /// <summary>
        /// Number of volumes handled since the reader was opened; a nonzero value prefixes output
        /// names and allows merging.
        /// </summary>
        private int volumeIndex;
        private string outputPath;
        private string outputDirectory;
        /// <summary>
        /// Set once OpenArchive has begun a volume; cleared when ExtractVolume finishes and
        /// whenever a new reader is opened.
        /// </summary>
        private bool archiveOpened;
        private bool mergeExtractedData;
        /// <summary>
        /// Input for compression; when null, CompressCore reads the file at outputPath instead.
        /// </summary>
        private StreamAdapter sourceStream;
        private SkipStream reader;
        /// <summary>
        /// Bytes last given to SetInputBytes3, returned by GetArchiveBytes, which gives an empty
        /// array when this is null.
        /// </summary>
        private byte[] dataBytes;
        /// <summary>
        /// Passed to BlockEncoder; 9 by default and after Reset, and the BlockSize option sets it
        /// with no range check in this class.
        /// </summary>
        private int blockSize;

        public ArchiveWriter2(object connection, object controlObject) : base(controlObject)
        {
            // Callbacks are set only when connection is an ArchiveCallbacks; any other object is
            // ignored.
            if (connection is ArchiveCallbacks)
            {
                this.Callbacks = (ArchiveCallbacks)connection;
            }
            this.dataBytes = EmptyBytes.Value;
            this.blockSize = 9;
            this.outputPath = "";
            this.outputDirectory = "";
        }

        /// <summary>
        /// With writetoprogressevent on, CompressCore hands this object to the BlockEncoder instead
        /// of null and reports no per-read progress of its own.
        /// </summary>
        protected internal override string ApplyOption(PropertyRequest ps)
        {
            if (ps.Matches("writetoprogressevent"))
            {
                if (ps.IsQuery())
                {
                    return this.IsStreamingEnabled().ToString();
                }
                base.SetStreaming(ps.GetBool());
                return "";
            }
            if (ps.Matches("BlockSize"))
            {
                if (ps.IsQuery())
                {
                    return this.blockSize.ToString();
                }
                this.blockSize = ps.GetInteger();
                return "";
            }
            if (ps.Matches("MergeExtractedData"))
            {
                if (ps.IsQuery())
                {
                    return this.mergeExtractedData.ToString();
                }
                this.mergeExtractedData = ps.GetBool();
                return "";
            }
            return base.ApplyOption(ps);
        }

        public string GetOutputPath()
        {
            return this.outputPath;
        }

        /// <summary>
        /// Only State 2, which CompressCore sets while compressing, blocks this setter.
        /// </summary>
        public void SetOutputPath(string p0)
        {
            if (this.State == 2)
            {
                base.ThrowError(0x7d, "Component is busy.");
            }
            this.outputPath = base.ConvertSeparators(p0);
        }

        public void SetInputStream(StreamAdapter p0)
        {
            this.sourceStream = p0;
        }

        /// <summary>
        /// Closing the reader here makes the next OpenReader open the new path and restart the
        /// volume count.
        /// </summary>
        public override void SetArchivePath(string p0) {
            base.SetArchivePath(p0);
            this.FinishOperation();	// close the archive
        }

        /// <summary>
        /// Hands the bytes to the base SetInputBytes and clears ArchivePath.
        /// </summary>
        public void SetArchiveBytes(byte[] p0)
        {
            if (this.IsBusy())
            {
                base.ThrowError(0x7d, "Component is busy.");
            }
            this.ResetState();
            this.SetInputBytes(p0);
            base.ArchivePath = "";
        }

        /// <summary>
        /// Wraps the bytes in a ByteArrayStream as the compression input and keeps the array for
        /// GetArchiveBytes.
        /// </summary>
        public void SetInputBytes3(byte[] p0)
        {
            if (this.IsBusy())
            {
                base.ThrowError(0x7d, "Component is busy.");
            }
            this.ResetState();
            StreamAdapter stream = new ByteArrayStream(p0);
            this.dataBytes = p0;
            this.SetInputStream(stream);
        }

        public byte[] GetArchiveBytes()
        {
            if (this.dataBytes == null)
            {
                return EmptyBytes.Value;
            }
            return this.dataBytes;
        }

        /// <summary>
        /// Like SetArchivePath, this drops the current reader, so the next read uses the new
        /// stream.
        /// </summary>
        public void SetArchiveStream(StreamAdapter p0)
        {
            base.InputStream = p0;
            this.FinishOperation();	// close the archive
        }

        public void SetOutputStream(StreamAdapter p0)
        {
            base.OutputStream = p0;
        }

        public string GetOutputDirectory()
        {
            return this.outputDirectory;
        }

        /// <summary>
        /// A non-empty directory ends with a separator, so BuildOutputPath can append a file name
        /// directly.
        /// </summary>
        public void SetOutputDirectory(string p0)
        {
            this.outputDirectory = base.ConvertSeparators(p0);
            if (!p0.Equals("") && !this.HasTrailingSeparator(p0))
            {
                this.outputDirectory = this.outputDirectory + ArchiveComponent3.PathSeparator;
            }
        }

        /// <summary>
        /// Compress and CompressAndReplace differ only in the flag passed to CompressCore, which
        /// skips CheckOutputFile and is passed on to FileSource.
        /// </summary>
        public void Compress()
        {
            if (this.IsBusy())
            {
                base.ThrowError(0x7d, "Component is busy.");
            }
            this.Aborted = false;
            this.CompressCore(false);
        }

        public void CompressAndReplace()
        {
            if (this.IsBusy())
            {
                base.ThrowError(0x7d, "Component is busy.");
            }
            this.Aborted = false;
            this.CompressCore(true);
        }

        /// <summary>
        /// Extracts every remaining volume in turn. OpenReader can throw here, unlike inside
        /// HasMoreVolumes, while errors from the final Close are ignored.
        /// </summary>
        public void FinishArchive()
        {
            this.DoEvents();
            this.OpenReader();
            this.DoEvents();
            this.Aborted = false;
            while (this.HasMoreVolumes())
            {
                this.OpenArchive();
                this.CompressNextVolume();
            }
            try {
                if (this.reader != null) {
                    this.reader.Close();
                }
            }
            catch (Exception) {
            }
        }

        /// <summary>
        /// OpenArchive and ExtractVolume handle one volume. Afterwards State is 0 while volumes
        /// remain, or 1 with the reader closed once the last one is done.
        /// </summary>
        public void CompressNextVolume()
        {
            if (this.IsBusy())
            {
                base.ThrowError(0x7d, "Component is busy.");
            }
            this.Aborted = false;
            this.OpenArchive();
            this.ExtractVolume();
            if (this.HasMoreVolumes())
            {
                this.State = 0;
            }
            else
            {
                this.State = 1;
                if (this.reader != null)
                {
                    this.reader.Close();
                }
            }
        }

        /// <summary>
        /// SetArchivePath("") also closes the reader before the fields are restored.
        /// </summary>
        public void Reset()
        {
            this.SetArchivePath("");
            base.SetAllowOverwrite(false);
            base.SetStreaming(false);
            this.SetOutputDirectory("");
            base.SetEncodingName("");
            this.Aborted = false;
            this.archiveOpened = false;
            this.volumeIndex = 0;
            this.sourceStream = null;
            this.outputPath = "";
            this.blockSize = 9;
            this.dataBytes = EmptyBytes.Value;
        }

        /// <summary>
        /// The reader is set to null even when closing fails and the failure is rethrown as
        /// MailException.
        /// </summary>
        protected internal override void FinishOperation() {
            if (this.reader != null) {
                try {
                    this.reader.Close();
                }
                catch (Exception e) {
                    throw new MailException(e);
                }
                finally {
                    this.reader = null;
                }
            }
        }

        /// <summary>
        /// Open failures are swallowed, so false means either no further volume or no readable
        /// archive.
        /// </summary>
        public bool HasMoreVolumes()
        {
            try
            {
                this.OpenReader();
            }
            catch (MailException)
            {
            }
            if (this.reader == null)
            {
                return false;
            }
            return this.reader.HasNextVolume();
        }

        /// <summary>
        /// Needs an input stream or an archive path, or 0x77 is raised. Only the first call per
        /// volume opens the reader and begins the volume. If that fails, a reader over a file is
        /// closed, while one over the caller's InputStream is only dropped, and the error is
        /// rethrown.
        /// </summary>
        public void OpenArchive()
        {
            if (this.IsBusy())
            {
                base.ThrowError(0x7d, "Component is busy.");
            }
            if ((this.InputStream == null) && base.ArchivePath.Equals(""))
            {
                base.ThrowError(0x77, "A valid archive filename must be specified.");
            }
            if (!this.archiveOpened)
            {
                try
                {
                    this.OpenReader();
                    if (this.HasMoreVolumes())
                    {
                        this.reader.BeginVolume();
                    }
                    this.archiveOpened = true;
                }
                catch (MailException ex)
                {
                    if (this.reader != null)
                    {
                        if (this.InputStream == null)
                        {
                            this.reader.Close();
                        }
                        this.reader = null;
                    }
                    throw ex;
                }
            }
        }

        /// <summary>
        /// Reports the buffer and its length as progress against ArchivePath and the current
        /// BytesProcessed.
        /// </summary>
        public void WriteBuffer(byte[] p0, int p1, int p2)
        {
            this.ReportProgress(p0, p2, base.ArchivePath, this.BytesProcessed);
        }

        /// <summary>
        /// p0 is the replace flag. RequestWarning for index 0 may set the skip flag, and then
        /// nothing is read or written, though State is still set to 1 at the end.
        /// </summary>
        private void CompressCore(bool p0)
        {
            this.BytesProcessed = 0L;
            StreamAdapter inputStream = this.sourceStream;
            StreamAdapter outputStream = base.OutputStream;
            BlockEncoder encoder = null;
            try
            {
                bool[] flag = new bool[1];
                this.RequestWarning(0, flag);
                if (!flag[0])
                {
                    this.CheckCompressTarget(p0);
                    if (inputStream == null)
                    {
                        // Without an input stream, the file at outputPath is the source.
                        inputStream = new FileReadStream(this.outputPath);
                    }
                    this.TotalSize = inputStream.GetLength();
                    this.State = 2;
                    if (outputStream == null)
                    {
                        // With no output stream and an empty ArchivePath, the encoder is given
                        // null as its output.
                        outputStream = base.ArchivePath.Equals("") ? null : new FileSource(base.ArchivePath, p0);
                    }
                    encoder = new BlockEncoder(outputStream, this.blockSize, this.StreamingEnabled ? this : null);
                    byte[] buffer = new byte[ArchiveComponent3.BufferSize];
                    int len = 0;
                    // Each chunk of up to BufferSize bytes is counted in BytesProcessed before it
                    // is encoded; an abort stops the loop after the current chunk.
                    while ((((len = inputStream.Read(buffer, 0, ArchiveComponent3.BufferSize)) > 0) && !this.Aborted))
                    {
                        this.BytesProcessed += len;
                        if (!this.StreamingEnabled)
                        {
                            this.ReportProgress(null, 0, base.ArchivePath, this.BytesProcessed);
                        }
                        encoder.Write(buffer, 0, len);
                        this.WaitFor(0);
                    }
                    inputStream.Close();
                    encoder.Close();
                    // The output is closed only when this method created it or
                    // CloseStreamAfterCompress is set; otherwise a caller's stream stays open.
                    if ((base.OutputStream == null) || base.CloseStreamAfterCompress)
                    {
                        if (outputStream != null)
                        {
                            outputStream.Close();
                        }
                    }
                    // On abort with DeleteOnAbort set, the partial archive file is deleted and
                    // Aborted is cleared.
                    if (this.Aborted && base.DeleteOnAbort)
                    {
                        new FilePath(base.ArchivePath).Delete();
                        this.Aborted = false;
                    }
                    this.NotifyStage(0);
                    this.WaitFor(0);
                }
            }
            catch (Exception e)
            {
                // On failure the input, output and encoder are all closed, errors from closing are
                // ignored, and the original exception is wrapped.
                try
                {
                    if (inputStream != null)
                    {
                        inputStream.Close();
                    }
                    if (outputStream != null)
                    {
                        outputStream.Close();
                    }
                    if (encoder != null)
                    {
                        encoder.Close();
                    }
                }
                catch (Exception)
                {
                }
                this.ThrowWrapped(e);
            }
            finally
            {
                this.State = 1;
            }
        }

        /// <summary>
        /// The target from BuildOutputPath is kept in outputPath only while RequestWarning runs, so
        /// its handler can read or change it; the finally block puts the caller's value back.
        /// </summary>
        private void ExtractVolume()
        {
            if ((this.InputStream == null) && base.ArchivePath.Equals(""))
            {
                base.ThrowError(0x77, "A valid archive stream or filename must be specified.");
            }
            string str = this.outputPath;
            string str2 = this.BuildOutputPath();
            this.outputPath = str2;
            try
            {
                this.BytesProcessed = 0L;
                this.OpenReader();
                this.TotalSize = this.reader.GetLength();
                if (this.HasMoreVolumes())
                {
                    this.reader.SetEndReached(false);
                }
                this.State = 3;
                bool[] flag = new bool[] { false };
                string str3 = this.outputPath;
                this.RequestWarning(this.volumeIndex, flag);
                // If the handler changed outputPath (compared ignoring case), the target is
                // rebuilt from the new value.
                if (!CodecUtilities.EqualsIgnoreCase(this.outputPath, str3))
                {
                    str2 = this.BuildOutputPath();
                }
                bool flag2 = flag[0];
                // A skipped volume, or one that ExtractEntry declines, is drained byte by byte
                // through SkipRemaining; volumeIndex still increases.
                if (flag2)
                {
                    this.SkipRemaining();
                }
                else
                {
                    long fileTime = DateTimeConverter.ToFileTime(DateTime.Now.Ticks);
                    // The time stamp is the current time. Merging into existing output is asked
                    // for only on volumes after the first, and only with MergeExtractedData on.
                    if (!this.ExtractEntry(str2, str2, this.reader, fileTime, 0, (this.volumeIndex != 0) && this.mergeExtractedData))
                    {
                        this.SkipRemaining();
                    }
                }
                if (!this.Aborted && !flag2)
                {
                    this.NotifyStage(this.volumeIndex);
                    this.WaitFor(0);
                }
                this.volumeIndex++;
            }
            catch (Exception e)
            {
                // A failed volume closes and drops the reader, so the next call starts from a
                // fresh OpenReader with volumeIndex 0.
                try
                {
                    if (this.reader != null)
                    {
                        this.reader.Close();
                    }
                    this.reader = null;
                }
                catch (Exception)
                {
                }
                this.ThrowWrapped(e);
            }
            finally
            {
                // State goes back to 1 and archiveOpened is cleared, so the next OpenArchive
                // begins the following volume.
                this.outputPath = str;
                this.State = 1;
                this.archiveOpened = false;
            }
        }
        private bool HasTrailingSeparator(string p0)
        {
            if (p0.Length == 0)
            {
                return false;
            }
            char ch = p0[p0.Length - 1];
            return ((ch == '/') || (ch == '\\'));
        }

        /// <summary>
        /// Runs only when ArchivePath is set. Without replace, CheckOutputFile may change the
        /// archive path through the one-element array. The archive's absolute path is then compared
        /// with that of the input file at outputPath, raising 0x70 when they are equal; with an
        /// input stream, the comparison is against an empty string.
        /// </summary>
        private void CheckCompressTarget(bool p0)
        {
            if (!base.ArchivePath.Equals(""))
            {
                string str2;
                if (!p0)
                {
                    string[] strArray = new string[1];
                    strArray[0] = base.ArchivePath;
                    this.CheckOutputFile(strArray, 0, false);
                    base.ArchivePath = strArray[0];
                }
                string str = new FilePath(base.ArchivePath).GetAbsolutePath();
                if (this.sourceStream == null)
                {
                    str2 = new FilePath(this.outputPath).GetAbsolutePath();
                }
                else
                {
                    str2 = "";
                }
                if (str.Equals(str2))
                {
                    base.ThrowError(0x70, "File cannot be compressed to itself.");
                }
            }
        }

        private void SkipRemaining()
        {
            if (this.reader != null)
            {
                while (this.reader.ReadByte() != -1)
                {
                }
            }
        }

        /// <summary>
        /// Builds the reader only when none exists. It reads over InputStream, with
        /// CloseStreamAfterExtract passed to SetCloseUnderlying, or else over the archive file
        /// together with its length. With neither, the reader stays null. The volume count and
        /// archiveOpened reset whenever the reader was null on entry, and an IOException closes any
        /// partial reader and is rethrown as MailException.
        /// </summary>
        private void OpenReader()
        {
            if (this.reader == null)
            {
                try
                {
                    if (this.InputStream != null)
                    {
                        this.reader = new SkipStream(this.InputStream);
                        this.reader.SetCloseUnderlying(this.CloseStreamAfterExtract);
                    }
                    else if (base.ArchivePath.Length > 0)
                    {
                        FilePath file = new FilePath(base.ArchivePath);
                        this.reader = new SkipStream(new FileReadStream(base.ArchivePath), file.Length);
                    }
                }
                catch (IOException e)
                {
                    try
                    {
                        if (this.reader != null)
                        {
                            this.reader.Close();
                        }
                    }
                    catch (Exception)
                    {
                    }
                    throw new MailException(e);
                }
                this.volumeIndex = 0;
                this.archiveOpened = false;
            }
        }

        /// <summary>
        /// Both paths empty give "". An output directory is created and used as prefix; without
        /// one, outputPath is used as is. Otherwise the name is outputPath when it has no directory
        /// part, and the archive's file name when it does, in both cases with a trailing ".bz2"
        /// removed, ignoring case. Archive-derived names get the volume index and "_" in front for
        /// later volumes unless MergeExtractedData is on. For directory "out/" and archive
        /// "data.txt.bz2", volume 0 gives "out/data.txt" and volume 2 "out/2_data.txt".
        /// </summary>
        private string BuildOutputPath()
        {
            if ((this.outputDirectory.Length == 0) && (this.outputPath.Length == 0))
            {
                return "";
            }
            string path = "";
            if (this.outputDirectory.Length > 0)
            {
                this.CreateOutputDirectory(this.outputDirectory);
                path = this.outputDirectory;
            }
            string str2 = this.GetDirectoryName(this.outputPath);
            if ((this.outputDirectory.Length == 0) && (this.outputPath.Length > 0))
            {
                path = path + this.outputPath;
            }
            else
            {
                bool flag = (str2.Length == 0) && (this.outputPath.Length > 0);
                string str4 = this.GetFileName(flag ? this.outputPath : base.ArchivePath);
                if (str4.ToLower(CultureInfo.InvariantCulture).EndsWith(".bz2", StringComparison.Ordinal))
                {
                    str4 = CodecUtilities.SubstringRange(str4, 0, str4.Length - 4);
                }
                if (this.volumeIndex > 0 && !flag && !this.mergeExtractedData)
                {
                    path = path + this.volumeIndex + "_";
                }
                path = path + str4;
            }
            if (path.Length == 0)
            {
                path = "noname";
            }
            return path;
        }
    }
}
