/*
 * Provides the shared base for archive components: busy and abort state, output-file checks,
 * directory creation, attribute mapping, the copy of one entry's bytes to a file, progress
 * reporting and string options. Callers usually run TryPrepareOutput before writing an archive,
 * and run ExtractEntry for each entry when extracting. ExtractEntry reads the source stream in
 * BufferSize chunks, updates BytesProcessed, raises progress, writes to the target and then fixes
 * the file's timestamp. Decisions about overwrites, errors and warnings go through the Callbacks
 * sink as one-element flag arrays the sink may change; with no sink the preset flag value decides.
 * Errors are raised as MailException with a numeric code.
 */
using System;
using System.Security;

using Support;

#pragma warning disable CS0649
#pragma warning disable CS0168
#pragma warning disable CS1591

namespace Asn1Codec {
	internal abstract class ArchiveComponent3 : ScriptedSession {
		protected internal static  int BufferSize = 4096;
		protected internal static char PathSeparator = FilePath.SeparatorChar;
		protected internal static bool IsSlashSeparator = '/' == ArchiveComponent3.PathSeparator;
		/// <summary>
		/// State values: IsBusy treats only StateProcessing and StateFinalizing as busy, and
		/// ResetState returns any other state to StateReady.
		/// </summary>
		protected internal const int StateReady = 0;
		protected internal const int StateOpened = 1;
		protected internal const int StateProcessing = 2;
		protected internal const int StateFinalizing = 3;
		protected internal long Offset;
		protected internal int State;
		protected internal bool Aborted;
		protected internal StreamAdapter OutputStream;
		protected internal StreamAdapter InputStream;
		/// <summary>
		/// When set, ExtractEntry compares the bytes it copied with the source's Available() count
		/// taken before reading, and raises code 156 on a mismatch.
		/// </summary>
		protected internal bool HasKnownSize;
		protected internal bool CheckFileLocks;
		internal IMessageSink Callbacks;
		protected internal const char DirectorySeparator = '/';
		protected internal bool AllowOverwrite;
		protected internal bool OverwriteReadOnlyFiles;
		protected internal bool StreamingEnabled;
		protected internal long BytesProcessed;
		/// <summary>
		/// Denominator for progress percentages; zero means unknown, so percentages stay 0 and
		/// ExtractEntry sends a final 100 report.
		/// </summary>
		protected internal long TotalSize;

		protected internal abstract void FinishOperation();

		protected internal bool IsBusy() {
			return (State == 2) || (State == 3);
		}

		public bool IsPreservingTime() {
			return PreserveModifiedTime;
		}

		public bool IsAborted() {
			return Aborted;
		}

		protected internal string EncodingName = "";
		protected internal bool DeleteOnAbort = true;
		protected internal bool CloseStreamAfterCompress = true;
		protected internal bool CloseStreamAfterExtract = true;
		protected internal bool WriteToFile = true;
		protected internal bool PreserveModifiedTime = true;
		protected internal string FileHashAlgorithm = "";
		protected internal bool ConfirmOverwrite = true;
		protected internal int CompressionLevel = 4;
		protected internal string ArchivePath = "";

		public ArchiveComponent3(object e)
			: base(e) {
			SetTimeoutCount(0);
		}

		/// <summary>
		/// The second argument is used as the directory flag as given, while GetFileAttributeFlags
		/// asks the file system instead.
		/// </summary>
		protected internal int GetAttributeFlags(FilePath e, bool o) {
			return BuildAttributeFlags(e, o, true);
		}

		protected internal int GetFileAttributeFlags(FilePath e) {
			return BuildAttributeFlags(e, false, false);
		}

		/// <summary>
		/// The bit values match System.IO.FileAttributes (ReadOnly 1, Hidden 2, System 4, Directory
		/// 16, Archive 32), so SetFileAttributes can cast the int straight back. For example, a
		/// hidden read-only file gives 2 | 1 = 3.
		/// </summary>
		protected internal int BuildAttributeFlags(FilePath e, bool o, bool @as) {
			int result = 0;
			if (!@as) {
				o = e.IsDirectory();
			}
			if (o) {
				result |= 16;
			}
			System.IO.FileAttributes fileAttributes = new System.IO.FileInfo(e.GetAbsolutePath()).Attributes;
			if ((fileAttributes & System.IO.FileAttributes.Hidden) == System.IO.FileAttributes.Hidden) {
				result |= 2;
			}
			if ((fileAttributes & System.IO.FileAttributes.ReadOnly) == System.IO.FileAttributes.ReadOnly) {
				result |= 1;
			}
			if ((fileAttributes & System.IO.FileAttributes.Archive) == System.IO.FileAttributes.Archive) {
				result |= 32;
			}
			if ((fileAttributes & System.IO.FileAttributes.System) == System.IO.FileAttributes.System) {
				result |= 4;
			}
			return result;
		}

		protected internal void SetFileAttributes(FilePath e, int o) {
			new System.IO.FileInfo(e.GetAbsolutePath()).Attributes = (System.IO.FileAttributes)o;
		}

		public bool IsWritingToFile() {
			return WriteToFile;
		}

		public void SetWritingToFile(bool e) {
			WriteToFile = e;
		}

		public string GetFileHashAlgorithm() {
			return FileHashAlgorithm;
		}

		public void SetFileHashAlgorithm(string e) {
			FileHashAlgorithm = e;
		}

		protected internal void ThrowError(int e, string o) {
			BeforeThrow();
			throw new MailException(e, o);
		}

		protected internal void ThrowUnspecifiedError() {
			BeforeThrow();
			throw new MailException(0, "Unspecified error.");
		}

		/// <summary>
		/// A MailException is rethrown as is so its error code survives; any other exception is
		/// wrapped.
		/// </summary>
		protected internal void ThrowWrapped(Exception e) {
			BeforeThrow();
			if (e is MailException) {
				throw (MailException)e;
			}
			throw new MailException(e);
		}

		protected internal void ReportError(string e, int o, int @as, string by) {
			ReportErrorWithPrompt(e, o, @as, by, false);
		}

		/// <summary>
		/// The continue flag starts as AllowOverwrite OR the last argument, and the sink may change
		/// it. If it ends false, the error is thrown; if true, the caller goes on.
		/// </summary>
		protected internal void ReportErrorWithPrompt(string e, int o, int @as, string by, bool ce) {
			bool[] array = new bool[1];
			array[0] = (AllowOverwrite | ce);
			RequestErrorDecision(e, o, @as, by, array);
			if (!array[0]) {
				throw new MailException(o, e);
			}
		}

		private void BeforeThrow() {
		}

		/// <summary>
		/// Refuses while busy, finishes any open operation, then reads input from the given bytes
		/// and clears ArchivePath so no file path competes with the in-memory input.
		/// </summary>
		protected internal void SetInputBytes(byte[] e) {
			if (IsBusy()) {
				ThrowError(125, "Component is busy.");
			}
			ResetState();
			InputStream = new ByteArrayStream(e);
			ArchivePath = "";
		}

		/// <summary>
		/// IOExceptions from finishing are dropped so the state is always set back to StateReady.
		/// </summary>
		protected internal void ResetState() {
			if (State != 0) {
				try {
					FinishOperation();
				} catch (System.IO.IOException) {
				}
			}
			State = 0;
		}

		public override void HandleInterruptRequest(bool e) {
			// Pending work is only finished when an interrupt is requested and the work was not
			// aborted; any failure there is ignored so the base handler still runs.
			if (e && !Aborted) {
				try {
					FinishOperation();
				} catch (Exception) {
				}
			}
			base.HandleInterruptRequest(e);
		}

		public long GetBytesProcessed() {
			return BytesProcessed;
		}

		public void SetBytesProcessed(long e) {
			BytesProcessed = e;
		}

		public long GetTotalSize() {
			return TotalSize;
		}

		public void SetTotalSize(long e) {
			TotalSize = e;
		}

		public int GetCompressionLevel() {
			return CompressionLevel;
		}

		/// <summary>
		/// Clamps to the range 0..6, so 9 becomes 6 and -3 becomes 0.
		/// </summary>
		public virtual void SetCompressionLevel(int e) {
			CompressionLevel = e;
			if (CompressionLevel < 0) {
				CompressionLevel = 0;
			}
			if (CompressionLevel > 6) {
				CompressionLevel = 6;
			}
		}

		public bool GetAllowOverwrite() {
			return AllowOverwrite;
		}

		public void SetAllowOverwrite(bool e) {
			AllowOverwrite = e;
		}

		public void SetStreaming(bool e) {
			if (IsBusy()) {
				ThrowError(125, "Component is busy.");
			}
			StreamingEnabled = e;
		}

		public bool IsStreamingEnabled() {
			return StreamingEnabled;
		}

		protected internal void SetEncodingName(string e) {
			EncodingName = e;
		}

		public virtual void SetArchivePath(string e) {
			if (IsBusy()) {
				ThrowError(125, "Component is busy.");
			}
			ArchivePath = e;
		}

		public string GetArchivePath() {
			return ArchivePath;
		}

		public virtual void Abort() {
			Aborted = true;
		}

		/// <summary>
		/// The path is passed in a one-element array so the confirmation callback can replace it. A
		/// changed name counts as approval even if the flag came back false. An existing read-only
		/// file is unlocked and deleted only when OverwriteReadOnlyFiles is set; otherwise error
		/// 112 is reported. When the last argument is false, the path is probed by opening and
		/// closing a FileSource, and an IOException there reports 112 and returns false.
		/// </summary>
		internal bool CheckOutputFile(string[] e, int o, bool @as) {
			bool result = false;
			string value = e[0];
			FilePath transient = new FilePath(e[0]);
			if (!transient.FileExists()) {
				result = true;
			} else {
				bool[] array = new bool[1];
				array[0] = ConfirmOverwrite;
				RequestConfirmation(e, array);
				result = (!value.Equals(e[0]) || array[0]);
			}
			// The path is built again because the callback may have replaced e[0].
			transient = new FilePath(e[0]);
			if (transient.FileExists() && result) {
				System.IO.FileInfo fileInfo = new System.IO.FileInfo(e[0]);
				if ((fileInfo.Attributes & System.IO.FileAttributes.ReadOnly) == System.IO.FileAttributes.ReadOnly) {
					if (OverwriteReadOnlyFiles) {
						fileInfo.Attributes &= ~System.IO.FileAttributes.ReadOnly;
						transient.Delete();
					} else {
						result = false;
						ReportError("File " + e[0] + " exists and is readonly.", 112, o, e[0]);
					}
				}
			}
			if (result && !@as) {
				try {
					new FileSource(e[0]).Close();
				} catch (System.IO.IOException ex) {
					ReportError("Unable to write file: " + MailException.GetMessageText(ex), 112, o, e[0]);
					return false;
				}
			}
			return result;
		}

		/// <summary>
		/// Resets the byte count and the abort flag for a new run. With no ArchivePath, output must
		/// go to OutputStream or to streaming callbacks, or error 119 is raised. Otherwise the path
		/// is checked, possibly renamed by the callback, and its parent directory is created.
		/// </summary>
		protected internal virtual bool TryPrepareOutput() {
			if (IsBusy()) {
				ThrowError(125, "Component is busy.");
			}
			BytesProcessed = 0L;
			Aborted = false;
			if (ArchivePath.Equals("")) {
				if (OutputStream == null && !StreamingEnabled) {
					ThrowError(119, "No output would be produced. Specify an archive or enable streaming.");
				}
				return true;
			}
			try {
				string[] array = new string[1];
				array[0] = ArchivePath;
				bool result = CheckOutputFile(array, 0, false);
				ArchivePath = array[0];
				if (result) {
					CreateOutputDirectory(ArchivePath);
				}
				return result;
			} catch (System.IO.IOException ex) {
				ThrowWrapped(ex);
				return false;
			}
		}

		/// <summary>
		/// Only the parent directory is created; for a bare file name GetDirectoryName returns ""
		/// and nothing is done.
		/// </summary>
		protected internal void CreateOutputDirectory(string e) {
			string text = GetDirectoryName(e);
			if (text != null && text.Length != 0) {
				FilePath transient = new FilePath(text);
				if (!transient.FileExists() && !TryCreateDirectories(text)) {
					ThrowError(113, "Failed to create necessary directories.");
				}
			}
		}

		private bool TryCreateDirectories(string e) {
			try {
				System.IO.Directory.CreateDirectory(System.IO.Path.GetFullPath(new FilePath(e).GetAbsolutePath()));
			} catch (Exception) {
				return false;
			}
			return true;
		}

		/// <summary>
		/// Arguments: target path ("" means no file), entry name for progress, source stream,
		/// modification time, entry index for error reports, and a flag passed on to
		/// CheckOutputFile and FileSource. Returns false when there is neither a target nor
		/// streaming, or when the output check declines. Refuses to write over the archive being
		/// read, comparing absolute paths.
		/// </summary>
		internal bool ExtractEntry(string e, string o, StreamAdapter @as, long by, int ce, bool dn) {
			if (e.Equals("") && !StreamingEnabled) {
				return false;
			}
			StreamAdapter output = null;
			if (!e.Equals("") && WriteToFile) {
				if (!ArchivePath.Equals("") && new FilePath(e).GetAbsolutePath().Equals(new FilePath(ArchivePath).GetAbsolutePath())) {
					throw new System.IO.IOException("Archive may not be overwritten when decompressing.");
				}
				string[] array = new string[1];
				array[0] = e;
				if (!CheckOutputFile(array, ce, dn)) {
					return false;
				}
				e = array[0];
				output = StreamAdapter.FromStream(new BufferedReaderAdapter(StreamAdapter.ToStream(new FileSource(e, dn))));
			}
			try {
				byte[] array2 = new byte[ArchiveComponent3.BufferSize];
				int num;
				int num2 = 0;
				int num3 = 0;
				if (HasKnownSize) {
					num3 = @as.Available();
				}
				// After an abort the loop still drains the source, but it stops counting,
				// reporting and writing.
				while ((num = @as.Read(array2, 0, array2.Length)) > 0) {
					if (!Aborted) {
						// Streams that expose a position report progress from that position unless
						// a subclass opts out through UsesPositionTracking; otherwise the chunk
						// sizes are summed.
						if ((object)@as is ILengthProvider && !UsesPositionTracking()) {
							BytesProcessed = ((ILengthProvider)(object)@as).GetPosition();
						} else {
							BytesProcessed += (long)num;
						}
						if (StreamingEnabled) {
							ReportProgress(array2, num, o, BytesProcessed);
						} else {
							ReportProgress(null, 0, o, BytesProcessed);
						}
						num2 += num;
						if (output != null) {
							output.Write(array2, 0, num);
						}
						// WaitFor(0) runs once per chunk, between chunks.
						WaitFor(0);
					}
				}
				if (TotalSize == 0L) {
					OnProgress(EmptyBytes.NoBytes, o, 0L, 100);
				}
				if (HasKnownSize && num2 != num3 && !Aborted) {
					bool[] array3 = new bool[1];
					string text = "Unexpected EOF in archive.";
					RequestErrorDecision(text, 156, ce, e, array3);
					if (!array3[0]) {
						ThrowError(156, text);
					}
				}
			} catch (Exception ex) {
				try {
					if (output != null) {
						output.Close();
					}
				} catch (Exception) {
				}
				ThrowWrapped(ex);
			}
			try {
				// Gzip and skip streams are left open here; other sources are closed. Closing may
				// raise code 127, which is turned into a CRC error report unless the run was
				// aborted.
				if (!((object)@as is GzipInputStream) && !((object)@as is SkipStream)) {
					@as.Close();
				}
			} catch (MailException ex2) {
				try {
					if (output != null) {
						output.Close();
					}
				} catch (Exception) {
				}
				if (ex2.ErrorCode() != 127) {
					throw ex2;
				}
				if (!Aborted) {
					ReportError("The CRC checksum is incorrect.", 127, ce, e);
				}
			}
			// The output is non-null in this branch because CheckOutputFile approved the same path
			// earlier. An aborted entry is deleted when DeleteOnAbort is set; otherwise the
			// modification time is applied, and a failure is reported as code 128.
			if (!e.Equals("") && WriteToFile) {
				output.Close();
				if (Aborted && DeleteOnAbort) {
					try {
						new FilePath(e).Delete();
					} catch (Exception) {
					}
				} else if (PreserveModifiedTime) {
					try {
						if (!new FilePath(e).SetLastModified(by)) {
							ReportError("Unable to set file date.", 128, ce, e);
						}
					} catch (Exception) {
						ReportError("Unable to set file date.", 128, ce, e);
					}
				}
			}
			return true;
		}

		/// <summary>
		/// Each option is read when the request is a query and returns "" after it is set. Names
		/// not handled here go to the base class.
		/// </summary>
		protected internal override string ApplyOption(PropertyRequest e) {
			if (e.Matches("encoding")) {
				if (e.IsQuery()) {
					return EncodingName;
				}
				SetEncodingName(e.GetValue());
				return "";
			} else if (e.Matches("overwritereadonlyfiles")) {
				if (e.IsQuery()) {
					return OverwriteReadOnlyFiles.ToString();
				}
				OverwriteReadOnlyFiles = e.GetBool();
				return "";
			} else if (e.Matches("DeleteOnAbort")) {
				if (e.IsQuery()) {
					return DeleteOnAbort.ToString();
				}
				DeleteOnAbort = e.GetBool();
				return "";
			} else if (e.Matches("CloseStreamAfterCompress")) {
				if (e.IsQuery()) {
					return CloseStreamAfterCompress.ToString();
				}
				CloseStreamAfterCompress = e.GetBool();
				return "";
			} else if (e.Matches("CloseStreamAfterExtract")) {
				if (e.IsQuery()) {
					return CloseStreamAfterExtract.ToString();
				}
				CloseStreamAfterExtract = e.GetBool();
				return "";
			} else if (e.Matches("WriteToFile")) {
				if (e.IsQuery()) {
					return WriteToFile.ToString();
				}
				WriteToFile = e.GetBool();
				return "";
			} else if (e.Matches("PreserveModifiedTime")) {
				if (e.IsQuery()) {
					return PreserveModifiedTime.ToString();
				}
				PreserveModifiedTime = e.GetBool();
				return "";
			} else if (e.Matches("fileHashAlgorithm")) {
				if (e.IsQuery()) {
					return FileHashAlgorithm ?? "";
				}
				FileHashAlgorithm = e.GetValue();
				return "";
			} else {
				if (!e.Matches("CheckForFileLocks")) {
					return base.ApplyOption(e);
				}
				if (e.IsQuery()) {
					return CheckFileLocks.ToString();
				}
				CheckFileLocks = e.GetBool();
				return "";
			}
		}

		/// <summary>
		/// The percentage is 100 * done / TotalSize, so 512 of 2048 bytes gives 25. When the chunk
		/// is shorter than the buffer it is copied so the callback sees only the bytes read; a zero
		/// count passes the array through unchanged, which is null in non-streaming mode.
		/// </summary>
		public void ReportProgress(byte[] e, int o, string @as, long by) {
			long num = 0L;
			if (TotalSize != 0L) {
				num = 100L * by / TotalSize;
			}
			if (o != 0 && o < e.Length) {
				byte[] array = new byte[o];
				ArrayUtil.Copy(e, 0, array, 0, o);
				OnProgress(array, @as, by, (int)num);
				return;
			}
			OnProgress(e, @as, by, (int)num);
		}

		protected internal virtual void OnProgress(byte[] e, string o, long @as, int by) {
			if (Callbacks != null) {
				Callbacks.SendData(e, o, @as, by);
			}
		}

		/// <summary>
		/// These forwarders do nothing without a sink, so the flag arrays keep the values the
		/// caller preset.
		/// </summary>
		public void RequestConfirmation(string[] e, bool[] o) {
			if (Callbacks != null) {
				Callbacks.SetFilters(e, o);
			}
		}

		public void RequestErrorDecision(string e, int o, int @as, string by, bool[] ce) {
			if (Callbacks != null) {
				Callbacks.ValidateRequest(e, o, @as, by, ce);
			}
		}

		public void RequestWarning(int e, bool[] o) {
			if (Callbacks != null) {
				Callbacks.SetAllowed(e, o);
			}
		}

		public void NotifyStage(int e) {
			if (Callbacks != null) {
				Callbacks.SetDepth(e);
			}
		}

		protected internal string ConvertSeparators(string e) {
			return e.Replace('/', ArchiveComponent3.PathSeparator);
		}

		/// <summary>
		/// Drops everything up to the last ':' (a drive prefix), then turns platform separators
		/// into '/'. For example, with '\\' as the separator, "C:\\dir\\f" becomes "/dir/f".
		/// </summary>
		protected internal string NormalizeEntryName(string e) {
			int num = e.LastIndexOf(':');
			if (num != -1) {
				e = CodecUtilities.SubstringFrom(e, num + 1);
			}
			return e.Replace(ArchiveComponent3.PathSeparator, '/');
		}

		/// <summary>
		/// Examples: "/a" gives the root "/", "f.txt" gives "", "dir/sub/f" gives "dir/sub". When a
		/// ':' comes just before the separator, the separator is kept, so a drive root such as
		/// "C:\\" stays a root.
		/// </summary>
		protected internal string GetDirectoryName(string e) {
			int num = LastSeparatorIndex(e);
			if (num == 0) {
				return CodecUtilities.SubstringRange(e, 0, 1);
			}
			if (num == -1) {
				return "";
			}
			if (num > 1 && e[num - 1] == ':') {
				return CodecUtilities.SubstringRange(e, 0, num + 1);
			}
			return CodecUtilities.SubstringRange(e, 0, num);
		}

		protected internal string UnescapeBrackets(string e) {
			return e.Replace("\\[", "[").Replace("\\]", "]");
		}

		protected internal string GetFileName(string e) {
			int num = LastSeparatorIndex(e);
			if (num == -1) {
				return e;
			}
			return CodecUtilities.SubstringFrom(e, num + 1);
		}

		/// <summary>
		/// Either slash style counts, and the later of the two wins; -1 means neither is present.
		/// </summary>
		protected internal int LastSeparatorIndex(string e) {
			int num = e.LastIndexOf('\\');
			int num2 = e.LastIndexOf('/');
			if (num > num2) {
				num2 = num;
			}
			return num2;
		}

		protected internal virtual bool UsesPositionTracking() {
			return false;
		}
	}
}
