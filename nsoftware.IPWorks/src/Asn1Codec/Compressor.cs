namespace Asn1Codec {
internal class Compressor : ArchiveComponent3, IArchiveComponent {
	internal const int MethodZip = 0, MethodUnixCompress = 1;

	/// <summary>
	/// Position of the current gzip member within the archive. OpenGzipInput resets it to 0 on a
	/// fresh open and Decompress increments it after each finished member. It feeds RequestWarning,
	/// NotifyStage, the trailing-data report in DecompressAll and the default name built by
	/// BuildDecompressedName.
	/// </summary>
	private int memberIndex;

	/// <summary>
	/// Set once ScanHeader has read the current member's header, or derived the Unix names.
	/// Decompress clears it after each member so the next ScanHeader reads the following header.
	/// GetDecompressedSize uses it to choose the header's size over the on-disk file length.
	/// </summary>
	private bool headerRead;

	/// <summary>
	/// Opened lazily by OpenGzipInput and shared by ScanHeader, Decompress and DecompressAll.
	/// SetArchivePath, FinishOperation and a failed ScanHeader set it to null so the next call
	/// reopens the source from the start.
	/// </summary>
	private GzipInputStream gzipInput;

	/// <summary>
	/// 0 selects the gzip paths and 1 selects the LZW paths, matching MethodZip and
	/// MethodUnixCompress.
	/// </summary>
	private int compressionMethod;

	private Support.StreamAdapter sourceStream;

	/// <summary>
	/// In-memory archive, used only when there is no InputStream and ArchivePath is empty.
	/// SetArchivePath clears it and SetArchiveBytes clears ArchivePath, so only one of the two is
	/// in effect.
	/// </summary>
	private byte[] archiveBytes;

	/// <summary>
	/// When true, a gzip header with no stored file name gets one from BuildCompressedName.
	/// </summary>
	private bool suggestCompressedName;

	/// <summary>
	/// Modification time read from the gzip header, converted on request by GetLastModified.
	/// </summary>
	private long lastModifiedMillis;

	protected internal string TargetFolder = "";

	/// <summary>
	/// Kept only so GetInputBytes can return it. Compression reads the same bytes through the
	/// stream that SetInputBytes installs as sourceStream.
	/// </summary>
	private byte[] inputBytes = EmptyBytes.Value;

	private string fileComment = "";

	private string compressedName = "";

	private string decompressedFile = "";

	public Compressor(object handler, object owner) : base(owner) {
		// Callbacks is replaced only when the handler is a ProgressHandler; any other handler
		// leaves whatever the base constructor set.
		if (handler is ProgressHandler) {
			Callbacks = (ProgressHandler)handler;
		}
	}

	public void WriteBuffer(byte[] data, int offset, int length) {
		// Reached through IArchiveComponent when Compress or Append pass this component to
		// GzipOutputStream. It reports the chunk together with the archive path and the running
		// BytesProcessed count.
		ReportProgress(data, length, ArchivePath, BytesProcessed);
	}

	public string GetCompressedName() {
		return compressedName;
	}

	public void SetCompressedName(string name) {
		if (IsBusy()) {
			ThrowError(125, "Component is busy.");
		}
		// The name is normalized the same way as entry names before it is written into the gzip
		// header.
		compressedName = NormalizeEntryName(name);
	}

	public string GetDecompressedFile() {
		return decompressedFile;
	}

	public void SetDecompressedFile(string path) {
		// Only state 2, which is compressing, is rejected here, while other setters use IsBusy.
		if (State == 2) {
			ThrowError(125, "Component is busy.");
		}
		decompressedFile = ConvertSeparators(path);
	}

	/// <summary>
	/// When no header has been read and decompressedFile does not exist on disk, the result is -1.
	/// </summary>
	public long GetDecompressedSize() {
		if (headerRead) {
			return gzipInput.GetExpectedSize();
		}
		Support.FilePath file = new Support.FilePath(GetDecompressedFile());
		if (file.Exists()) {
			return file.Length;
		}
		return -1L;
	}

	public int GetCompressionMethod() {
		return compressionMethod;
	}

	public void SetCompressionMethod(int method) {
		// Any other value is ignored and the previous method stays in effect.
		if (method == 0 || method == 1) {
			compressionMethod = method;
		}
	}

	public void SetInputBytes(byte[] data) {
		if (IsBusy()) {
			ThrowError(125, "Component is busy.");
		}
		ResetState();

		// Wrapping the bytes as sourceStream makes Compress and Append read from them instead of
		// from the decompressedFile path.
		Support.StreamAdapter stream = new Support.ByteArrayStream(data);

		inputBytes = data;

		SetSourceStream(stream);
	}

	public byte[] GetInputBytes() {
		if (inputBytes == null) {
			return EmptyBytes.Value;
		}
		return inputBytes;
	}

	/// <summary>
	/// Sources are tried in order: InputStream, then the file at ArchivePath, then archiveBytes.
	/// With none of them, gzipInput stays null. An open reader is reused, so member position and
	/// header state survive between calls. On an IO failure any partly built reader is closed and
	/// the error is rethrown as MailException.
	/// </summary>
	private void OpenGzipInput() {
		if (gzipInput == null) {
			try {
				if (InputStream != null) {
					gzipInput = new GzipInputStream(InputStream);
					// For a caller's stream, CloseStreamAfterExtract decides whether closing the
					// reader also closes that stream.
					gzipInput.SetCloseUnderlying(CloseStreamAfterExtract);
				} else {
					if (ArchivePath.Length > 0) {
						gzipInput = new GzipInputStream(new Support.FileReadStream(ArchivePath));
					} else {
						if (archiveBytes != null && archiveBytes.Length != 0) {
							gzipInput = new GzipInputStream(new Support.ByteArrayStream(archiveBytes));
						}
					}
				}
			} catch (System.IO.IOException ex) {
				try {
					if (gzipInput != null) {
						gzipInput.Close();
					}
				} catch (System.IO.IOException) {
				}
				throw new MailException((System.Exception) ex);
			}
			// Member counting and header state restart only when a new reader is opened.
			memberIndex = 0;
			headerRead = false;
		}
	}

	/// <summary>
	/// Open failures are swallowed here, so a missing or unreadable source reports no more data
	/// instead of throwing.
	/// </summary>
	public bool HasMoreData() {
		try {
			OpenGzipInput();
		} catch (MailException) {
		}
		if (gzipInput == null || gzipInput.IsClosed()) {
			return false;
		}
		return gzipInput.HasAvailable();
	}

	/// <summary>
	/// Each handled name returns its current value as a string when queried, or stores the new
	/// value and returns "". Unhandled names go to the base class.
	/// </summary>
	protected internal override string ApplyOption(PropertyRequest request) {
		if (request.Matches("writetoprogressevent")) {
			if (request.IsQuery()) {
				return IsStreamingEnabled().ToString() ?? "";
			}
			SetStreaming(request.GetBool());
		} else {
			if (request.Matches("FileComment")) {
				if (request.IsQuery()) {
					return fileComment;
				}
				fileComment = request.GetValue();
			} else {
				// FileDecompressedSize is answered only for queries. An attempt to set it falls
				// through to the SuggestCompressedName check and then to the base class.
				if (request.Matches("FileDecompressedSize") && request.IsQuery()) {
					return string.Concat((object) GetDecompressedSize()) ?? "";
				} else {
					if (request.Matches("SuggestCompressedName")) {
						if (request.IsQuery()) {
							return suggestCompressedName.ToString() ?? "";
						}
						suggestCompressedName = request.GetBool();
					} else {
						return base.ApplyOption(request);
					}
				}
			}
		}
		return "";
	}

	public override void SetArchivePath(string path) {
		// Switching to a file drops any in-memory archive and closes the open reader. gzipInput is
		// nulled in the finally block even if Close throws, so the next read opens the new path.
		base.SetArchivePath(path);
		archiveBytes = null;
		if (gzipInput != null) {
			try {
				gzipInput.Close();
			} catch (System.IO.IOException ex) {
				throw new MailException((System.Exception) ex);
			} finally {
				gzipInput = null;
			}
		}
	}

	public void SetArchiveBytes(byte[] data) {
		if (IsBusy()) {
			ThrowError(125, "Component is busy.");
		}
		// State is reset before the bytes replace the file path as the archive source.
		ResetState();
		archiveBytes = data;
		ArchivePath = "";
	}

	public void SetTargetFolder(string folder) {
		TargetFolder = ConvertSeparators(folder);
		// The separator is appended only to a non-empty folder. For example, "out" becomes "out"
		// followed by PathSeparator, so the later concatenation TargetFolder + decompressedFile
		// forms a path.
		if (!folder.Equals("")) {
			if (!EndsWithSeparator(folder)) {
				TargetFolder += ArchiveComponent3.PathSeparator.ToString();
			}
		}
	}

	public string GetTargetFolder() {
		return TargetFolder;
	}

	/// <summary>
	/// Both '/' and '\\' count as separators whatever the platform; an empty string returns false.
	/// </summary>
	protected internal bool EndsWithSeparator(string path) {
		if (path.Length == 0) {
			return false;
		}
		char last = path[path.Length - 1];
		return last == '/' || last == '\\';
	}

	public long GetLastModified() {
		return Support.DateTimeConverter.FromUnixMillis(lastModifiedMillis);
	}

	public void SetSourceStream(Support.StreamAdapter stream) {
		sourceStream = stream;
	}

	public void SetInputStream(Support.StreamAdapter stream) {
		InputStream = stream;
	}

	public void SetOutputStream(Support.StreamAdapter stream) {
		OutputStream = stream;
	}

	/// <summary>
	/// Writes one gzip member from sourceStream, or from the decompressedFile file when no stream
	/// is set. The steps run in order: busy check, TryPrepareOutput, self-compression check,
	/// cancellable warning, size, state 2, copy loop, close, abort cleanup, stage notice. The
	/// finally block returns State to 1 on every path, including the early returns.
	/// </summary>
	public void Compress() {
		if (compressionMethod == 1) {
			CompressUnix();
			return;
		}
		if (IsBusy()) {
			ThrowError(125, "Component is busy.");
		}

		Support.StreamAdapter output = OutputStream;
		GzipOutputStream gzipOut = null;
		Support.StreamAdapter source = sourceStream;
		try {
			if (!TryPrepareOutput()) {
				return;
			}
			if (!ArchivePath.Equals("")) {
				string archiveFullPath = new Support.FilePath(ArchivePath).GetAbsolutePath();
				// With a sourceStream set, sourceFullPath is "", so the self-compression check
				// cannot match.
				string sourceFullPath = source == null ? new Support.FilePath(decompressedFile).GetAbsolutePath() : "";
				if (archiveFullPath.Equals(sourceFullPath)) {
					ThrowError(112, "File cannot be compressed to itself.");
				}
			}
			// The one-element array lets RequestWarning hand back a cancel flag. If it comes back
			// true, the method returns before anything is opened or written.
			bool[] cancel = new bool[1];
			RequestWarning(0, cancel);
			if (cancel[0]) {
				return;
			}
			if (source == null) {
				TotalSize = new Support.FilePath(decompressedFile).Length;
			} else {
				// If the stream cannot report Available, the total is treated as unknown, which is
				// 0.
				try {
					TotalSize = source.Available();
				} catch (System.Exception) {
					TotalSize = 0L;
				}
			}

			State = 2;
			if (output == null) {
				// Without a caller stream, output goes to a file at ArchivePath, or stays null
				// when that path is empty.
				output = ArchivePath.Equals("") ? null : new Support.FileSource(ArchivePath);
			}
			// Passing this makes the gzip writer call WriteBuffer with its output. When streaming
			// is off, null is passed and progress is reported once per read in the loop below.
			gzipOut = new GzipOutputStream(output, EncodingName, (IArchiveComponent) (StreamingEnabled ? this : null));
			if (source == null) {
				source = new Support.FileReadStream(decompressedFile);
			}
			if (compressedName.Equals("")) {
				// The derived name is stored in the field, so later calls reuse it until it is
				// changed.
				compressedName = BuildCompressedName();
			}
			gzipOut.SetComment(fileComment);
			gzipOut.SetFileName(compressedName);
			// A file's modification time goes into the header only when the data comes from
			// decompressedFile.
			if (sourceStream == null) {
				gzipOut.SetModificationTimeMillis(new Support.FilePath(decompressedFile).LastModified());
			}
			gzipOut.SetLevel(CompressionLevel);
			byte[] buffer = new byte[ArchiveComponent3.BufferSize];

			int read;
			// The loop stops at end of input or as soon as Aborted is set. WaitFor(0) runs between
			// chunks.
			while ((read = source.Read(buffer, 0, ArchiveComponent3.BufferSize)) > 0 && !Aborted) {
				BytesProcessed += read;

				if (!StreamingEnabled) {
					ReportProgress(null, 0, ArchivePath, BytesProcessed);
				}

				gzipOut.Write(buffer, 0, read);
				WaitFor(0);
			}
			source.Close();
			gzipOut.Close();
			// A caller's OutputStream is closed only when CloseStreamAfterCompress is set. A
			// stream the component opened is always closed.
			if (OutputStream == null || CloseStreamAfterCompress) {
				output.Close();
			}

			// After an abort with DeleteOnAbort, the partial archive file is deleted and Aborted
			// is cleared so the next operation does not inherit it.
			if (Aborted && DeleteOnAbort) {
				new Support.FilePath(ArchivePath).Delete();
				Aborted = false;
			}
			State = 1;
			NotifyStage(0);
			WaitFor(0);
			return;
		} catch (System.Exception ex) {
			// Cleanup is best effort: every close error is ignored so that ThrowWrapped reports
			// the original exception.
			try {
				if (source != null) {
					source.Close();
				}
				if (gzipOut != null) {
					gzipOut.Close();
				}
				if (output != null) {
					output.Close();
				}
				if (gzipInput != null) {
					gzipInput.Close();
				}
			} catch (System.Exception) {
			}
			ThrowWrapped(ex);
			return;
		} finally {
			State = 1;
		}
	}

	/// <summary>
	/// LZW variant of Compress. Output goes to OutputStream or to a new file at ArchivePath, and
	/// input comes from sourceStream or the decompressedFile file. Open failures become codes 112
	/// and 111, and IO failures while coding become 150. The finally block closes both streams,
	/// including a caller's OutputStream.
	/// </summary>
	private void CompressUnix() {
		Support.StreamAdapter output = OutputStream;
		if (output == null) {
			try {
				output = new Support.FileSource(ArchivePath);
			} catch (System.IO.IOException) {
				throw new MailException(112, "Unable to write to specified archive file.");
			}
		}

		Support.StreamAdapter source = sourceStream;
		if (source == null) {
			try {
				source = new Support.FileReadStream(decompressedFile);
			} catch (System.IO.IOException) {
				throw new MailException(111, "File " + decompressedFile + " not found.");
			}
		}
		try {
			try {
				TotalSize = source.Available();
			} catch (System.Exception) {
				TotalSize = 0L;
			}
			LzwCodec.Compress(source, output, Callbacks, TotalSize);
			return;
		} catch (System.IO.IOException ex) {
			throw new MailException(150, ex.Message);
		} finally {
			try {
				if (output != null) {
					output.Close();
				}
				if (source != null) {
					source.Close();
				}
			} catch (System.IO.IOException) {
			}
		}
	}

	/// <summary>
	/// Decompresses every gzip member in turn, each pass doing ScanHeader and then Decompress,
	/// until HasMoreData returns false. Error 102 after at least one member is reported through
	/// ReportError as trailing data instead of thrown; on the first member it propagates. The
	/// reader is closed at the end, ignoring close errors.
	/// </summary>
	public void DecompressAll() {
		PrepareRun();
		if (compressionMethod == 1) {
			DecompressUnix();
			return;
		}
		OpenGzipInput();
		PrepareRun();
		try {
			while (HasMoreData()) {
				ScanHeader();
				Decompress();
			}
		} catch (MailException ex) {
			if (memberIndex > 0 && ex.ErrorCode() == 102) {
				ReportError("Trailing garbage data detected.", 154, memberIndex, "");
			} else {
				throw ex;
			}
		}
		try {
			if (gzipInput != null) {
				gzipInput.Close();
			}
		} catch (System.IO.IOException) {
		}
	}

	/// <summary>
	/// Extracts one gzip member. ScanHeader does nothing if the header is already read. A cancelled
	/// warning turns extraction into draining the member's data. The finally block sets State to 0
	/// on every path.
	/// </summary>
	public void Decompress() {
		Aborted = false;
		if (IsBusy()) {
			ThrowError(125, "Component is busy.");
		}
		if (InputStream == null && ArchivePath.Equals("")) {
			if (archiveBytes == null || archiveBytes.Length == 0) {
				ThrowError(119, "A valid archive stream or filename must be specified.");
			}
		}
		if (compressionMethod == 1) {
			DecompressUnix();
			return;
		}
		try {
			BytesProcessed = 0L;
			TotalSize = new Support.FilePath(ArchivePath).Length;
			OpenGzipInput();
			ScanHeader();
			State = 3;
			bool[] skip = new bool[1];
			RequestWarning(memberIndex, skip);
			if (skip[0]) {
				SkipData(gzipInput, 0);
			} else {
				// The target folder is created on demand, including any missing parents.
				if (!TargetFolder.Equals("")) {
					new Support.FilePath(TargetFolder).CreateDirectories();
				}
				// SetTargetFolder guarantees a trailing separator, so plain concatenation yields a
				// path.
				string outputPath = TargetFolder.Length > 0 ? TargetFolder + decompressedFile : decompressedFile;
				// When ExtractEntry returns false, the member's data is still read to its end, so
				// the shared reader is left past this member.
				if (!ExtractEntry(outputPath, compressedName, gzipInput, gzipInput.GetLastModifiedMillis(), 0, false)) {
					SkipData(gzipInput, 0);
				}
			}
			// Only a member read to completion advances memberIndex. These calls run before the
			// next ScanHeader reads from the same reader.
			if (!Aborted) {
				gzipInput.OnEndOfStream();
				gzipInput.PushBackInput();
				NotifyStage(memberIndex++);
				WaitFor(0);
			}
			State = 1;
			// Clearing the flag makes the next ScanHeader read the following member's header
			// instead of returning at once.
			headerRead = false;
			return;
		} catch (System.Exception ex) {
			try {
				if (gzipInput != null) {
					gzipInput.Close();
				}
			} catch (System.Exception) {
			}
			ThrowWrapped(ex);
			return;
		} finally {
			State = 0;
		}
	}

	/// <summary>
	/// Reads and discards data until end of stream or abort. BytesProcessed follows the reader's
	/// position, so the stream passed in must be a GzipInputStream.
	/// </summary>
	private void SkipData(Support.StreamAdapter stream, int mode) {
		byte[] buffer = new byte[ArchiveComponent3.BufferSize];
		while (stream.Read(buffer, 0, buffer.Length) > 0 && !Aborted) {
			BytesProcessed = ((GzipInputStream) stream).GetPosition();
			WaitFor(0);
		}
	}

	/// <summary>
	/// Does nothing while headerRead is set. For the Unix method, names come from the archive path:
	/// "data.txt.Z" gives "data.txt", "data" gives "data.uncompressed", and in-memory bytes give
	/// "temp.uncompressed". The same name is stored as both compressedName and decompressedFile.
	/// For gzip, the header supplies the comment, name and time. On an IO error the reader is
	/// closed and nulled so the next call reopens it.
	/// </summary>
	public void ScanHeader() {
		if (IsBusy()) {
			ThrowError(125, "Component is busy.");
		}
		if (InputStream == null && ArchivePath.Equals("")) {
			if (archiveBytes == null || archiveBytes.Length == 0) {
				ThrowError(119, "A valid archive filename must be specified.");
			}
		}
		try {
			if (!headerRead) {
				if (compressionMethod == 1) {
					string name = "";
					if (ArchivePath.Equals("")) {
						if (archiveBytes == null || archiveBytes.Length == 0) {
							// With no in-memory bytes, the method returns without setting
							// headerRead, so a later call tries again.
							return;
						}
						name = "temp.uncompressed";
					} else {
						name = GetFileName(ArchivePath);
						if (name.EndsWith(".Z", System.StringComparison.Ordinal)) {
							// The match is case-sensitive, so a lower-case ".z" takes the
							// ".uncompressed" branch.
							name = CodecUtilities.SubstringRange(name, 0, name.LastIndexOf(".Z", System.StringComparison.Ordinal));
						} else {
							name += ".uncompressed";
						}
					}
					compressedName = name;
					decompressedFile = name;
					headerRead = true;
					return;
				}
				OpenGzipInput();
				// When no data remains, headerRead is still set and the previous names are kept.
				if (HasMoreData()) {
					gzipInput.ReadHeader(EncodingName);
					gzipInput.ReadTrailerSize();
					fileComment = gzipInput.GetComment();
					compressedName = gzipInput.GetFileName();
					if (CodecUtilities.IsNullOrEmpty(compressedName) && suggestCompressedName) {
						compressedName = BuildCompressedName();
					}
					decompressedFile = BuildDecompressedName();
					lastModifiedMillis = gzipInput.GetLastModifiedMillis();
				}
				headerRead = true;
			}
		} catch (System.IO.IOException ex) {
			try {
				if (gzipInput != null) {
					gzipInput.Close();
				}
			} catch (System.IO.IOException) {
			}
			gzipInput = null;
			throw new MailException((System.Exception) ex);
		}
	}

	/// <summary>
	/// SetArchivePath("") also closes any open reader before the other fields are restored.
	/// </summary>
	public void ResetComponent() {
		SetArchivePath("");
		SetAllowOverwrite(false);
		SetStreaming(false);
		SetTargetFolder("");
		SetEncodingName("");
		Aborted = false;
		compressionMethod = 0;
		sourceStream = null;
		archiveBytes = null;
		inputBytes = EmptyBytes.Value;
		fileComment = "";
		decompressedFile = "";
		compressedName = "";
		lastModifiedMillis = 0L;
		headerRead = false;
	}

	/// <summary>
	/// Chooses, in order: decompressedFile; ArchivePath without a case-insensitive ".gz";
	/// ArchivePath plus ".zipped". The result is cut down to its file name, so "dir/a.txt.gz" gives
	/// "a.txt". The length test needs more than one character before ".gz".
	/// </summary>
	private string BuildCompressedName() {
		string name = ArchivePath + ".zipped";

		if (!decompressedFile.Equals("")) {
			name = decompressedFile;
		} else {
			if (ArchivePath.Length > 4 && ArchivePath.ToLower(System.Globalization.CultureInfo.InvariantCulture).EndsWith(".gz", System.StringComparison.Ordinal)) {
				name = CodecUtilities.SubstringRange(ArchivePath, 0, ArchivePath.Length - 3);
			}
		}
		return GetFileName(name);
	}

	/// <summary>
	/// Prefers the header's name. Otherwise ".gz" is stripped and a member suffix added after the
	/// first member, so "logs.gz" gives "logs" for member 0 and "logs.2" for member 2. "x.bin" at
	/// member 1 falls back to "x.bin.1.unzipped". Only the file name part is kept, so directories
	/// in a header name are dropped.
	/// </summary>
	private string BuildDecompressedName() {
		string name = ArchivePath + "." + memberIndex + ".unzipped";
		if (!compressedName.Equals("")) {
			name = compressedName;
		} else {
			if (ArchivePath.Length > 4 && ArchivePath.ToLower(System.Globalization.CultureInfo.InvariantCulture).EndsWith(".gz", System.StringComparison.Ordinal)) {
				name = CodecUtilities.SubstringRange(ArchivePath, 0, ArchivePath.Length - 3) + (memberIndex > 0 ? "." + memberIndex : "");
			}
		}
		name = GetFileName(name);
		return name;
	}

	private void DecompressUnix() {
		if (IsBusy()) {
			ThrowError(125, "Component is busy.");
		}
		if (ArchivePath.Equals("")) {
			if (archiveBytes == null || archiveBytes.Length == 0) {
				ThrowError(119, "A valid archive filename must be specified.");
			}
		}
		// Names are derived through ScanHeader unless State is already 1.
		if (State != 1) {
			ScanHeader();
		}

		Support.StreamAdapter input = null;
		Support.StreamAdapter output = null;
		bool closeInput = true;
		try {
			// Sources are tried in order: InputStream, then the ArchivePath file, then
			// archiveBytes. A caller's stream is closed afterwards only if CloseStreamAfterExtract
			// is set.
			if (InputStream != null) {
				input = InputStream;
				closeInput = CloseStreamAfterExtract;
			} else {
				if (!ArchivePath.Equals("")) {
					input = new Support.FileReadStream(ArchivePath);
				} else {
					input = new Support.ByteArrayStream(archiveBytes);
				}
			}
			// The output file is TargetFolder followed by the name ScanHeader derived. Failing to
			// open either side is reported as code 119.
			output = new Support.FileSource(TargetFolder + decompressedFile);
		} catch (System.IO.IOException) {
			throw new MailException(119, "Archive file " + ArchivePath + " was not found.");
		}
		try {
			try {
				TotalSize = input.Available();
			} catch (System.Exception) {
				TotalSize = 0L;
			}
			LzwCodec.Decompress(input, output, Callbacks, TotalSize);
			return;
		} catch (System.IO.IOException ex) {
			throw new MailException((System.Exception) ex);
		} finally {
			try {
				if (closeInput && input != null) {
					input.Close();
				}
				if (output != null) {
					output.Close();
				}
			} catch (System.IO.IOException) {
			}
		}
	}

	/// <summary>
	/// Adds a new gzip member to the end of an existing archive file, opened in append mode.
	/// DecompressAll later reads it as a separate member. Only the gzip method and file archives
	/// are accepted. The copy loop, abort cleanup and error handling match Compress, but the output
	/// here is always closed.
	/// </summary>
	public void Append() {
		if (compressionMethod == 1) {
			throw new MailException(UnsupportedErrorCode, "Append is not supported by the UnixCompress compression method.");
		}
		if (archiveBytes != null && archiveBytes.Length != 0) {
			ThrowError(121, "Append not supported for in-memory archives.");
		}
		if (ArchivePath.Length == 0) {
			ThrowError(119, "A valid archive filename must be specified.");
		}
		if (IsBusy()) {
			ThrowError(125, "Component is busy.");
		}

		bool[] cancel = new bool[1];
		RequestWarning(0, cancel);
		if (cancel[0]) {
			return;
		}

		Support.StreamAdapter output = null;
		GzipOutputStream gzipOut = null;
		Support.StreamAdapter source = sourceStream;
		try {
			BytesProcessed = 0L;
			if (!ArchivePath.Equals("")) {
				string archiveFullPath = new Support.FilePath(ArchivePath).GetAbsolutePath();
				string sourceFullPath = source == null ? new Support.FilePath(decompressedFile).GetAbsolutePath() : "";
				if (archiveFullPath.Equals(sourceFullPath)) {
					ThrowError(112, "File cannot be compressed to itself.");
				}
			}
			if (source == null) {
				TotalSize = new Support.FilePath(decompressedFile).Length;
			} else {
				try {
					TotalSize = source.Available();
				} catch (System.Exception) {
					TotalSize = 0L;
				}
			}
			State = 2;
			// The second argument opens the file for appending, so the existing members stay in
			// front of the new one.
			output = ArchivePath.Equals("") ? null : new Support.FileSource(ArchivePath, true);
			gzipOut = new GzipOutputStream(output, EncodingName, (IArchiveComponent) (StreamingEnabled ? this : null));
			if (source == null) {
				source = new Support.FileReadStream(decompressedFile);
			}
			if (compressedName.Equals("")) {
				compressedName = BuildCompressedName();
			}

			gzipOut.SetComment(fileComment);
			gzipOut.SetFileName(compressedName);
			if (sourceStream == null) {
				gzipOut.SetModificationTimeMillis(new Support.FilePath(decompressedFile).LastModified());
			}
			gzipOut.SetLevel(CompressionLevel);
			byte[] buffer = new byte[ArchiveComponent3.BufferSize];

			int read;
			while ((read = source.Read(buffer, 0, ArchiveComponent3.BufferSize)) > 0 && !Aborted) {
				BytesProcessed += read;
				if (!StreamingEnabled) {
					ReportProgress(null, 0, ArchivePath, BytesProcessed);
				}

				gzipOut.Write(buffer, 0, read);
				WaitFor(0);
			}
			source.Close();
			gzipOut.Close();
			output.Close();
			if (Aborted && DeleteOnAbort) {
				new Support.FilePath(ArchivePath).Delete();
				Aborted = false;
			}
			State = 1;
			NotifyStage(0);
			return;
		} catch (System.Exception ex) {
			try {
				if (source != null) {
					source.Close();
				}
				if (gzipOut != null) {
					gzipOut.Close();
				}
				if (output != null) {
					output.Close();
				}
				if (gzipInput != null) {
					gzipInput.Close();
				}
			} catch (System.Exception) {
			}
			ThrowWrapped(ex);
			return;
		} finally {
			State = 1;
		}
	}

	/// <summary>
	/// The reader is nulled even if Close throws, so the next operation starts from a fresh open.
	/// </summary>
	protected internal override void FinishOperation() {
		if (gzipInput != null) {
			try {
				gzipInput.Close();
			} catch (System.Exception ex) {
				throw new MailException(ex);
			} finally {
				gzipInput = null;
			}
		}
	}
}

/// <summary>
/// LZW codec for the Unix compress format. Codes start at 9 bits and widen up to 16 bits. They are
/// packed into bytes least significant bit first.
/// </summary>
internal class LzwCodec {
	/// <summary>
	/// Each Compress call works on its own hash tables, so concurrent calls do not share them.
	/// Each call clears hashKeys before use.
	/// </summary>
	private static int[] hashKeys = new int[69019], hashCodes = new int[69019];

	/// <summary>
	/// Codes 0 to 255 stand for literal bytes and 256 is the block-mode clear code, so new entries
	/// start at 257. HashSize is also the modulus that probing wraps by. MaxBits caps the code
	/// width.
	/// </summary>
	private const int FirstCode = 257, HashSize = 69019, MaxBits = 16;

	public static void Compress(Support.StreamAdapter input, Support.StreamAdapter output, IMessageSink sink, long totalSize) {
		// Decompress accepts 31 and 157 as the magic pair 0x1f9d. It reads 144 as flags: bit 0x80
		// is set, meaning block mode, and the low five bits give 16 maximum bits. This encoder
		// never emits the clear code.
		output.WriteByte(31);
		output.WriteByte(157);
		output.WriteByte(144);
		// -1 marks an empty slot. The tables are local to each call.
		int[] hashKeys = new int[HashSize], hashCodes = new int[HashSize];
		for (int i = 0; i < HashSize; i++) {
			hashKeys[i] = -1;
		}
		int bitCount = 9;
		int maxCode = 1 << bitCount;
		int nextCode = FirstCode;
		bool tableFull = false;
		long bytesRead = 0L, shifted = 0L, bitAccumulator = 0L;
		int bitsPending = 0, prefix = 0;

		int value;
		while ((value = input.ReadByte()) != -1) {
			short current = (short) (value & 0xff);
			bytesRead++;
			// The first byte only seeds the prefix; no code can be emitted before a second byte
			// arrives.
			if (bytesRead <= 1L) {
				prefix = current;
			} else {
				// The width grows once nextCode passes maxCode. At 9 bits maxCode is 512, and
				// nextCode 513 moves it to 10 bits with maxCode 1024. Reaching 16 bits sets
				// maxCode to 65535, and passing that sets tableFull, which stops adding entries
				// while still using existing ones.
				if (!tableFull && nextCode > maxCode) {
					if (bitCount < MaxBits) {
						if ((bitCount = bitCount + 1) >= MaxBits) {
							maxCode = (1 << bitCount) - 1;
						} else {
							maxCode = 1 << bitCount;
						}
					} else {
						tableFull = true;
					}
				}
				// The key packs the byte above bit 16 and the prefix code below it, so each
				// (prefix, byte) pair has a unique key. The index is at most 255<<8 xor 65535,
				// which is 65535, inside the table.
				int hashIndex = (current << 8) ^ prefix;
				int key = (current << MaxBits) | prefix;
				int entry = hashKeys[hashIndex];
				if (entry != -1 && entry != key) {
					// On a collision, probing steps backward by HashSize - hashIndex - 1 and wraps
					// by adding HashSize. For example, index 100 steps by 68918 and lands on 100 -
					// 68918 + 69019, which is 201.
					int step = HashSize - hashIndex - 1, probe;
					do {
						if ((hashIndex = hashIndex - step) < 0) {
							hashIndex += HashSize;
						}
					} while ((probe = hashKeys[hashIndex]) != key && (entry = probe) != -1);
				}
				// When the pair is not found, the prefix code is emitted, the pair becomes a new
				// entry and matching restarts at the current byte. When it is found, the prefix
				// grows to the pair's code.
				if (entry == -1) {
					// Each code is placed above the pending bits. Once more than 32 bits are
					// pending, the low 32 go out as four bytes. For example, 27 pending bits plus
					// a 9-bit code make 36, so four bytes are written and 4 bits stay pending.
					shifted = (long) prefix << bitsPending;
					bitAccumulator |= shifted;
					if ((bitsPending += bitCount) > 32) {
						byte[] chunk = ToLittleEndianBytes(bitAccumulator);
						if (sink != null) {
							int percent = 0;
							if (totalSize != 0L) {
								// The percentage compares bytes of input read so far with
								// totalSize, and is 0 when the size is unknown.
								percent = (int) (100L * bytesRead / totalSize);
							}
							sink.SendData(chunk, "", bytesRead, percent);
						}
						output.Write(chunk, 0, chunk.Length);
						bitAccumulator >>= 32;
						bitsPending -= 32;
					}
					if (!tableFull) {
						hashKeys[hashIndex] = key;
						hashCodes[hashIndex] = nextCode++;
					}
					prefix = current;
				} else {
					prefix = hashCodes[hashIndex];
				}
			}
		}
		// Empty input produces only the three header bytes. Otherwise the last prefix code is
		// emitted, then the pending bits are written rounded up to whole bytes: 12 pending bits
		// give 2 bytes.
		if (bytesRead > 0L) {
			shifted = (long) prefix << bitsPending;
			bitAccumulator |= shifted;
			if ((bitsPending += bitCount) > 32) {
				byte[] chunk = ToLittleEndianBytes(bitAccumulator);
				if (sink != null) {
					int percent = 0;
					if (totalSize != 0L) {
						percent = (int) (100L * bytesRead / totalSize);
					}
					sink.SendData(chunk, "", bytesRead, percent);
				}
				output.Write(chunk, 0, chunk.Length);
				bitAccumulator >>= 32;
				bitsPending -= 32;
			}
			for (int count = 0; bitsPending > 0 && count < 4; bitsPending -= 8, count++) {
				byte b = (byte) (bitAccumulator & 0xff);
				if (sink != null) {
					int percent = 0;
					if (totalSize != 0L) {
						percent = (int) (100L * bytesRead / totalSize);
					}
					sink.SendData(new[]{b}, "", bytesRead, percent);
				}
				output.WriteByte(b);
				bitAccumulator >>= 8;
			}
		}
	}

	/// <summary>
	/// Returns the low 32 bits, least significant byte first.
	/// </summary>
	private static byte[] ToLittleEndianBytes(long value) {
		byte[] result = new byte[4];
		for (int i = 0; i < 4; i++) {
			byte b = (byte) (value & 0xff);
			result[i] = b;
			value >>= 8;
		}
		return result;
	}

	/// <summary>
	/// Checks the magic pair and the flag byte, rejecting a width outside 9 to 16 or bits 0x20 or
	/// 0x40 set. Codes are read through BitBuffer and widen as nextCode passes maxCode. In block
	/// mode, code 256 resets the table. Each code's string is written out, and previous plus the
	/// first byte of the current string becomes the next entry.
	/// </summary>
	public static void Decompress(Support.StreamAdapter input, Support.StreamAdapter output, IMessageSink sink, long totalSize) {
		// The count includes the header bytes and is used only for the progress percentage.
		long bytesRead = 1L;
		int b = input.ReadByte();
		if (b < 0) {
			throw new MailException(102, "Unable to read magic number");
		}
		bytesRead++;
		int magic = (b & 0xff) << 8;
		b = input.ReadByte();
		if (b < 0) {
			throw new MailException(102, "Unable to read magic number");
		}
		if (magic + (b & 0xff) != (0x1f << 8 | (0x9d & 0xff))) {
			throw new MailException(102, "Invalid input magic number.");
		}
		bytesRead++;
		int header = input.ReadByte();
		if (header < 0) {
			throw new MailException(102, "Unable to read header");
		}
		bool blockMode = (header & 0x80) > 0;
		int maxBits = header & 0x1f;
		if (maxBits > MaxBits) {
			throw new MailException(102, "Data compressed with " + maxBits + " but can only handle 16.");
		}
		if (maxBits < 9) {
			throw new MailException(102, "Data compressed with " + maxBits + " but requires at least 9.");
		}
		if ((header & 0x20) > 0) {
			throw new MailException(102, "Header extension bit set");
		}
		if ((header & 0x40) > 0) {
			throw new MailException(102, "Header bit 6 set");
		}
		int bitCount = 9;
		int maxCode = (1 << bitCount) - 1;
		bool moreInput = true;
		byte[] previous = null;
		// The table is indexed by code number and sized 2^maxBits. Slots 0 to 255 stay null
		// because those codes are treated as literal bytes.
		byte[][] table = new byte[1 << maxBits][];
		int nextCode = blockMode ? FirstCode : 256;
		BitBuffer bits = new BitBuffer();
		while (moreInput || bits.BitsAvailable() >= bitCount) {
			// On widening, the read position skips to the next boundary of bitCount bytes before
			// the wider codes start. maxCode goes from 511 to 1023, then to 2047, and so on.
			if (nextCode > maxCode && bitCount < maxBits) {
				bits.AlignTo(bitCount);
				bits.Compact();
				bitCount++;
				maxCode = (1 + maxCode) * 2 - 1;
			}
			if (moreInput && bits.NeedsMoreData(bitCount)) {
				int read = bits.Fill(input);
				bytesRead += read > 0 ? read : 0;
				moreInput = read > 0;
			}
			// Once input has ended, fewer than bitCount leftover bits are treated as padding and
			// ignored.
			if (!moreInput && bits.BitsAvailable() < bitCount) {
				break;
			}
			int code = bits.ReadBits(bitCount);
			if (blockMode && code == 256) {
				bits.AlignTo(bitCount);
				bits.Compact();
				table = new byte[1 << maxBits][];
				nextCode = FirstCode;
				bitCount = 9;
				maxCode = (1 << bitCount) - 1;
				previous = null;
			} else {
				byte[] entry;
				// For a known code, its stored string is used. A code above 255 that is not yet
				// defined must be the entry being built, which is previous plus its own first
				// byte. Anything else is a literal byte.
				if (code > 255 && table[code] != null && table[code].Length != 0) {
					entry = table[code];
				} else {
					if (previous != null && code > 255 && (table[code] == null || table[code].Length == 0)) {
						entry = Append(previous, previous[0]);
					} else {
						entry = new[]{(byte) code};
					}
				}
				if (sink != null) {
					int percent = 0;
					if (totalSize != 0L) {
						percent = (int) (100L * bytesRead / totalSize);
					}
					sink.SendData(entry, "", bytesRead, percent);
				}
				if (output != null) {
					output.Write(entry);
				}
				// No entry is added for the first code after a start or a clear, because previous
				// is null, nor once the table is full.
				if (previous != null && nextCode < table.Length) {
					table[nextCode++] = Append(previous, entry[0]);
				}
				previous = entry;
			}
		}
	}

	/// <summary>
	/// Returns a new array holding the prefix followed by the one byte; the prefix array is left
	/// unchanged.
	/// </summary>
	private static byte[] Append(byte[] prefix, byte value) {
		byte[] result = new byte[prefix.Length + 1];
		for (int i = 0; i < prefix.Length; i++) {
			result[i] = prefix[i];
		}
		result[prefix.Length] = value;
		return result;
	}
}

/// <summary>
/// Holds up to 65536 bytes of input. bitPosition is the read offset in bits from the start of the
/// buffer, and bytesBuffered counts the valid bytes.
/// </summary>
internal class BitBuffer {
	internal int bitPosition, bytesBuffered;

	internal byte[] buffer = new byte[65536];

	/// <summary>
	/// Drops whole consumed bytes and moves the rest to the front, keeping the offset within the
	/// first byte. For example, bitPosition 21 with 10 bytes buffered leaves 8 bytes and
	/// bitPosition 5.
	/// </summary>
	public void Compact() {
		int consumed = bitPosition / 8;
		bytesBuffered -= consumed;
		Support.ArrayUtil.Copy(buffer, consumed, buffer, 0, bytesBuffered);
		bitPosition %= 8;
	}

	public bool NeedsMoreData(int bits) {
		// Buffered bytes are rounded down to a multiple of bits before converting to bits. For
		// example, 20 bytes with 9-bit codes give 18 bytes, so a refill is needed once bitPosition
		// reaches 144.
		int limit = (bytesBuffered - bytesBuffered % bits) << 3;
		return bitPosition >= limit;
	}

	public int Fill(Support.StreamAdapter stream) {
		Compact();
		// Compact runs first so the free space is at the end, and the last byte of the buffer is
		// never filled.
		int read = stream.Read(buffer, bytesBuffered, buffer.Length - bytesBuffered - 1);
		if (read <= 0) {
			return read;
		}
		bytesBuffered += read;
		return read;
	}

	public int BitsAvailable() {
		// Equals bytesBuffered*8 - bitPosition. For example, 4 bytes buffered with bitPosition 10
		// leave 22 bits.
		return (bytesBuffered - bitPosition / 8) * 8 - bitPosition % 8;
	}

	public int ReadBits(int count) {
		int index = bitPosition / 8;
		// Three bytes are joined little-endian, shifted right by the bit offset and masked to
		// count bits. A 16-bit code at offset 7 needs 23 bits, which fit in the 24 read.
		int value = (int) (((buffer[index] & 0xff) | ((buffer[index + 1] & 0xff) << 8) | ((buffer[index + 2] & 0xff) << 16)) >> (bitPosition % 8) & ~((~0 << count)));
		bitPosition += count;
		return value;
	}

	public void AlignTo(int bits) {
		int span = bits * 8;
		// Rounds bitPosition up to the next multiple of bits*8, and leaves an exact multiple,
		// including 0, unchanged. With 9 bits and position 100, the span is 72, so 171 - 171 % 72
		// gives 144.
		bitPosition = bitPosition - 1 + span - ((bitPosition - 1 + span) % span);
	}
}

/// <summary>
/// Adds no members of its own; each constructor passes its arguments to TarEntry.
/// </summary>
internal class ZipItem : TarEntry {
	public ZipItem() {
	}

	public ZipItem(string name) : base(name) {
	}

	public ZipItem(string name, string source) : base(name, source) {
	}

	public ZipItem(string name, Support.StreamAdapter source) : base(name, source) {
	}
}

/// <summary>
/// Has no state or behaviour beyond its empty constructor.
/// </summary>
internal class Defaults {
	public Defaults() {
	}
}

/// <summary>
/// Builds and reads JAR archives on top of ArchiveComponent. Before a write, Initialize makes sure
/// META-INF/ and META-INF/MANIFEST.MF entries exist, and ProcessEntry writes them itself when they
/// have no source data. When extracting, the manifest can be sent to the path in manifestPath.
/// </summary>
internal class JarArchive : ArchiveComponent {
	/// <summary>
	/// Attached as extra data only to the META-INF/ directory entry written by ProcessEntry.
	/// </summary>
	private byte[] jarExtraField;

	/// <summary>
	/// Set by Initialize and cleared when ProcessEntry writes the matching entry, so each special
	/// entry is written at most once per run.
	/// </summary>
	private bool writeMetaInfDirectory, writeDefaultManifest;

	private void InitExtraField() {
		jarExtraField = new byte[4];
		jarExtraField[0] = (byte) 0xfe;
		jarExtraField[1] = (byte) 0xca;
		jarExtraField[2] = 0x00;
		jarExtraField[3] = 0x00;
	}

	/// <summary>
	/// On write, this is the source file for the manifest entry. BeginRun replaces it with the
	/// manifest entry's source path, which ProcessEntry(int) then uses as the extraction target.
	/// </summary>
	private string manifestPath = "";

	public JarArchive(object handler, object owner) : base(handler, owner) {
		InitExtraField();
		// UTF-8 is the default here and is restored by Reset.
		SetEncodingName("UTF-8");
		if (handler is ZipSource) {
			Callbacks = (ZipSource)handler;
		}
	}

	private byte[] BuildDefaultManifest() {
		// The content is a single version line followed by a blank line.
		return CodecUtilities.EncodeUtf8Bytes("Manifest-Version: 1.0\n\n");
	}

	public string GetManifestFile() {
		return manifestPath;
	}

	public void SetManifestFile(string path) {
		// Only state 2 is rejected, as in the other setters of this kind.
		if (State == 2) {
			ThrowError(125, "Component is busy.");
		}
		manifestPath = NormalizeEntryName(path);
	}

	protected internal override void AddNewEntry() {
		Entries.Add(new ZipEntry());
	}

	/// <summary>
	/// Looks for both special entries, ignoring case and a leading '/'. A missing manifest is
	/// inserted at 0, then a missing META-INF/ is inserted before it. With no entries at all, the
	/// order becomes META-INF/ at 0 and the manifest at 1. A non-empty manifestPath overrides the
	/// manifest's source. The default manifest is written only when that source is empty.
	/// </summary>
	public override void Initialize() {
		if (IsBusy()) {
			ThrowError(125, "Component is busy.");
		}
		int metaInfIndex = -1, manifestIndex = -1;
		for (int i = 0; i < Entries.Count() && (metaInfIndex == -1 || manifestIndex == -1); i++) {
			string name = ((ZipEntry) Entries.GetItem(i)).GetEntryName();
			if (name.ToUpper(System.Globalization.CultureInfo.InvariantCulture).Equals("META-INF/")) {
				metaInfIndex = i;
			} else {
				if (name.ToUpper(System.Globalization.CultureInfo.InvariantCulture).Equals("/META-INF/")) {
					metaInfIndex = i;
				} else {
					if (name.ToUpper(System.Globalization.CultureInfo.InvariantCulture).Equals("META-INF/MANIFEST.MF") || name.ToUpper(System.Globalization.CultureInfo.InvariantCulture).Equals("/META-INF/MANIFEST.MF")) {
						manifestIndex = i;
					}
				}
			}
		}
		if (manifestIndex == -1) {
			Entries.Insert(0, new ZipEntry());
			((ZipEntry) Entries.GetItem(0)).SetEntryName("META-INF/MANIFEST.MF");
			((ZipEntry) Entries.GetItem(0)).SetSourcePath(manifestPath);
			((ZipEntry) Entries.GetItem(0)).SetFileMode(0x20);
			((ZipEntry) Entries.GetItem(0)).SetUserName("");
			manifestIndex = 0;
		}
		if (metaInfIndex == -1) {
			Entries.Insert(0, new ZipEntry());
			((ZipEntry) Entries.GetItem(0)).SetEntryName("META-INF/");
			((ZipEntry) Entries.GetItem(0)).SetSourcePath("");
			((ZipEntry) Entries.GetItem(0)).SetFileMode(0x10);
			((ZipEntry) Entries.GetItem(0)).SetUserName("");
			// Inserting at 0 moves the manifest entry down by one place.
			manifestIndex++;
		}
		if (!manifestPath.Equals("")) {
			((ZipEntry) Entries.GetItem(manifestIndex)).SetSourcePath(manifestPath);
		}
		writeMetaInfDirectory = true;
		writeDefaultManifest = ((ZipEntry) Entries.GetItem(manifestIndex)).GetSourcePath().Equals("");
		base.Initialize();
	}

	/// <summary>
	/// The first entry named like the manifest supplies manifestPath; if there is none, it stays
	/// "".
	/// </summary>
	public override void BeginRun() {
		base.BeginRun();
		manifestPath = "";
		for (int i = 0; i < Entries.Count(); i++) {
			string name = ((ZipEntry) Entries.GetItem(i)).GetEntryName().ToUpper(System.Globalization.CultureInfo.InvariantCulture);
			if (name.Equals("META-INF/MANIFEST.MF") || name.Equals("/META-INF/MANIFEST.MF")) {
				manifestPath = ((ZipEntry) Entries.GetItem(i)).GetSourcePath();
				break;
			}
		}
	}

	/// <summary>
	/// Only the exact upper-case names "META-INF/" and "META-INF/MANIFEST.MF" are written here,
	/// which are the forms Initialize inserts. Each is registered with method 8 and the current
	/// time. The directory gets the extra field and attributes 16, and the manifest gets the
	/// default content. Every other entry goes to the base class.
	/// </summary>
	protected internal override void ProcessEntry(int index, ICommandBuffer output) {
		string name = ((ZipEntry) Entries.GetItem(index)).GetEntryName().ToUpper(System.Globalization.CultureInfo.InvariantCulture);
		if (writeMetaInfDirectory && name.Equals("META-INF/")) {
			bool[] cancel = new bool[1];
			RequestWarning(index, cancel);
			writeMetaInfDirectory = false;

			ZipEntryData entry = new ZipEntryData("META-INF/");
			entry.SetExtraData(jarExtraField);
			entry.SetCompressionMethod(8);
			entry.SetTimeToNow();
			entry.SetAttributes(16);
			output.Register(entry);
			output.Start();
			NotifyStage(index);
		} else {
			if (writeDefaultManifest && name.Equals("META-INF/MANIFEST.MF")) {
				bool[] cancel = new bool[1];
				RequestWarning(index, cancel);
				writeDefaultManifest = false;
				ZipEntryData entry = new ZipEntryData("META-INF/MANIFEST.MF");
				entry.SetCompressionMethod(8);
				entry.SetTimeToNow();
				output.Register(entry);
				byte[] content = BuildDefaultManifest();
				output.WriteBytes(content, 0, content.Length);
				output.Start();
				NotifyStage(index);
			} else {
				base.ProcessEntry(index, output);
			}
		}
	}

	/// <summary>
	/// A manifest entry is sent to manifestPath when that path is set and the run is not aborted;
	/// otherwise the base extraction runs.
	/// </summary>
	protected internal override void ProcessEntry(int index) {
		string name = ((ZipEntry) Entries.GetItem(index)).GetEntryName().ToUpper(System.Globalization.CultureInfo.InvariantCulture);
		if (name.Equals("META-INF/MANIFEST.MF") || name.Equals("/META-INF/MANIFEST.MF")) {
			if (!manifestPath.Equals("") && !Aborted) {
				try {
					string sourcePath = ((ZipEntry) Entries.GetItem(index)).GetSourcePath();
					ExtractFile(sourcePath, manifestPath, Reader.GetEntryStream(index), Reader.GetEntryData(index).GetLastModifiedTicks(), index);
				} catch (System.IO.IOException ex) {
					ThrowWrapped(ex);
				}
			} else {
				base.ProcessEntry(index);
			}
		} else {
			base.ProcessEntry(index);
		}
	}

	public override void Reset() {
		// The base reset runs first, then the manifest path is cleared and UTF-8 is set again.
		base.Reset();
		SetManifestFile("");
		SetEncodingName("UTF-8");
	}

	public void SetArchiveBytes(byte[] data) {
		// Bytes are passed straight to LoadFromBytes, with no busy check here.
		LoadFromBytes(data);
	}
}

/// <summary>
/// JarArchive casts its entries to this type. Each constructor passes its arguments to TarEntry.
/// </summary>
internal class ZipEntry : TarEntry {
	public ZipEntry() {
	}

	public ZipEntry(string name) : base(name) {
	}

	public ZipEntry(string name, string source) : base(name, source) {
	}

	public ZipEntry(string name, Support.StreamAdapter source) : base(name, source) {
	}
}
}
