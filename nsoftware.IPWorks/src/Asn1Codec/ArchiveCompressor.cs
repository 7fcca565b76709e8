/*
 * Compresses data into an archive in one of two modes. In the first, Compress streams one input (a
 * set stream, a byte array or the file named by inputFileName) through a ProgressWriter into
 * OutputStream or a file at ArchivePath. In the second, CompressParts first calls OpenArchive,
 * which creates an ArchiveWriter once and writes its header, and then calls AddEntry, which names
 * an entry and writes it with ExtractEntry. The shared writer and the entryCount and
 * archiveCreated fields carry state from one call to the next. FinishOperation drops the writer,
 * so the next call starts again with a new header and entryCount back at zero.
 */
using System;
using System.IO;

using Support;
using Asn1Codec;

namespace Asn1Codec {
	internal class ArchiveCompressor : ArchiveComponent3, IArchiveComponent  {
		public const int StateIdle = 0;
		public const int StateReady2 = 1;
		public const int NoLevel = 0;

		
		/// <summary>
		/// Counts the entries AddEntry has handled on the current writer, including skipped ones;
		/// it supplies the "N_" name prefix and the merge decision.
		/// </summary>
		private int entryCount = 0;		// read count
		/// <summary>
		/// True once OpenArchive has written the header; AddEntry clears it again, so the next
		/// OpenArchive writes a header on the same writer.
		/// </summary>
		private bool archiveCreated = false;	// arch created?
		private bool mergeExtractedData = false;
		private StreamAdapter inputSource = null;
		private ArchiveWriter writer = null;
		private int compressionLevel = 0;
		private string inputFileName = "";
		private string baseDirectory = "";
		private byte[] inputBytes = new byte[0];
		
		public ArchiveCompressor(object input, object owner):base(owner) {

			if (input is ArchiveInput) {
				Callbacks = (ArchiveInput) input;
			}
		}
  
		public void SetCompressionLevel2(int value) {
			compressionLevel = value;
		}
		
		public int GetCompressionLevel2() {
			return compressionLevel;
		}
		
		protected internal override string ApplyOption(PropertyRequest request) {
			if (request.Matches("writetoprogressevent")) {
				if (request.IsQuery()) {
					return IsStreamingEnabled().ToString();
				}
				else {
					// The same setting decides in WriteCompressed whether the ProgressWriter gets
					// this component as its sink or whether progress is reported once per chunk.
					this.SetStreaming(request.GetBool());
					return "";
				}
			}
			else if (request.Matches("MergeExtractedData")) {
				if (request.IsQuery()) {
					return mergeExtractedData.ToString();
				}
				else {
					mergeExtractedData = request.GetBool();
					return "";
				}
			} 
			else {
				return base.ApplyOption(request);
			}
		}
		
		public string GetInputFileName() {
			return inputFileName;
		}
		public void SetInputFileName(string value) {
			// State 2 is set only while WriteCompressed is running.
			if (State == 2) {
				ThrowError(125, "Component is busy.");
			}
			inputFileName = ConvertSeparators(value);
		}
		public void SetInputStream(StreamAdapter value) {
			inputSource = value;
		}
		
		public override void SetArchivePath(string value) {
			base.SetArchivePath(value);
			// Changing the archive closes any open writer, so the next EnsureWriter builds a new
			// one and entryCount restarts at zero.
			this.FinishOperation();
		}
		
		public void CompressBytes(byte[] data) {
			if (IsBusy()) {
				ThrowError(125, "Component is busy.");
			}
			ResetState();
			this.SetInputBytes4(data);
			// ArchivePath is cleared after the input is set, so the output goes to OutputStream
			// rather than to a file.
			ArchivePath = "";
		}
	
		
		/// <summary>
		/// The data to be archived, as a byte array.
		/// </summary>
		public void SetInputBytes4(byte[] data) {

			if (IsBusy()) {
				ThrowError(125, "Component is busy.");
			}
			
			ResetState();
		
			StreamAdapter source = new ByteArrayStream(data);
			inputBytes = data;		
			SetInputStream(source);
		}
		
		public byte[] GetInputBytes() {	
			// A null array is returned as an empty one, so callers never get null.
			if ( inputBytes == null ) {
				return new byte[0];
			}
			return inputBytes;
		}
		
		public void SetArchiveStream(StreamAdapter value) {
			InputStream = value;
			FinishOperation();
		}
		public void SetOutputStream(StreamAdapter value) {
			OutputStream = value;
		}

		/// <summary>
		/// The prefix of the filenames in the archive.
		/// </summary>
		public string GetBaseDirectory() {
			return baseDirectory;
		}	
		public void SetBaseDirectory(string value) {
			baseDirectory = ConvertSeparators(value);
			// prefix should end with path delim
			if (!value.Equals("") && !EndsWithSeparator(value) ) {
				baseDirectory += ArchiveComponent3.PathSeparator.ToString();
			}
		}
	
		public void Compress() {
			
			if (IsBusy()) {
				ThrowError(125, "Component is busy.");
			}
		
			Aborted = false;

			try {
				WriteCompressed(false);
			}
			catch (Exception ex) {
				// Any failure inside the write, including errors that are already wrapped, comes
				// out wrapped once more.
				throw new MailException(ex);
			}
		}
		
		public void CompressParts() {
			if (IsBusy()) {
				ThrowError(125, "Component is busy.");
			}		
			Aborted = false;
			this.OpenArchive();
			this.AddEntry();
			// AddEntry leaves State at 1 in its finally block, and here it drops to 0.
			State = 0;
		}
		
		/// <summary>
		/// Reset this component.
		/// </summary>
		public void Reset() {
			SetArchivePath("");
			SetAllowOverwrite(false);
			SetStreaming(false);
			SetBaseDirectory("");
			SetEncodingName("");
			Aborted = false;
			
			// compressionLevel, mergeExtractedData and OutputStream keep their values across a
			// reset.
			archiveCreated = false; // archive created?
			entryCount = 0;	 // read count
			inputSource = null;
			
			inputFileName = "";
			inputBytes = new byte[0];
		}
	
		// close and release output stream
		protected internal override void FinishOperation() {
			if (writer != null) {
				try {
					writer.Close();
				}
				catch (Exception ex) {
					throw new MailException(ex);
				}
				finally {
					// The writer is dropped even when Close throws, so a later EnsureWriter still
					// builds a new one.
					writer = null;
				}
			}
		}
		
		
		public void OpenArchive() {

			if (IsBusy()) {
				ThrowError(125, "Component is busy.");
			}

			if ( InputStream == null && ArchivePath.Equals("") ) {
				ThrowError(119, "A valid archive filename must be specified.");
			}
		
			if (!archiveCreated) {
			
				try {
					EnsureWriter();

					try {
						writer.WriteHeader();
					}
					catch (Exception ex) {
						throw new MailException(ex);
					}
					
					archiveCreated = true;
				}
				catch ( MailException ex) {
					if (writer != null) {
						// The writer is closed only when it reads from a file this class opened; a
						// stream the caller supplied stays open.
						if (InputStream == null) {
							try {
								writer.Close();
							}
							catch(Exception closeException) {
								throw new MailException(closeException);
							}
						}
						writer = null;
					}
					throw ex;
				}
			}
		}
		
		public void ReportProgress(byte[] data, int offset, int count) {
			// The offset is not passed on; progress carries the chunk length and the running
			// BytesProcessed.
			ReportProgress(data, count, ArchivePath, BytesProcessed);
		}
		
		private void WriteCompressed(bool append) {
			BytesProcessed = 0;
			
			StreamAdapter source = inputSource;
			StreamAdapter target = OutputStream;
			ProgressWriter progressWriter = null; 
           
			long totalSize = 0;

			if (source != null) {
				totalSize = source.GetLength();
			}
			
			try {
				bool[] skip = new bool[1];
				// The warning hook can set skip[0], and then nothing is written; the finally block
				// still sets State back to 1.
				RequestWarning(0, skip);
				
				if (skip[0]) {
					return;
				}

				// This check runs before the input file is opened, so compressing a file onto
				// itself fails without opening anything.
				ValidateOutputPath(append);
				
				if (source == null) {
					source = new FileReadStream(inputFileName);
					totalSize = (new FilePath(inputFileName)).Length;
				}

				TotalSize = totalSize;
				State = 2;
				
				if (target == null) {	// no output stream
					target = ArchivePath.Equals("") ? null : new FileSource(ArchivePath, append);
				}
				
				progressWriter = new ProgressWriter( target, StreamingEnabled ? this : null, totalSize, compressionLevel );
									
				byte[] buffer = new byte[BufferSize];   
			
				int num;
				// Read runs before the Aborted check, so after an abort one more chunk may be read
				// but is never written.
				while ((num = source.Read(buffer, 0, BufferSize)) > 0 && !Aborted) {
					BytesProcessed += num;
			
					if (!StreamingEnabled) {
						ReportProgress(null, 0, ArchivePath, BytesProcessed);
					}	
					progressWriter.Write(buffer, 0, num);
					WaitFor(0);
				}

				source.Close();

				progressWriter.Finish();
				
				// Close the FOS if no external stream 
				if (OutputStream == null || CloseStreamAfterCompress) {
					if (target != null) {
						target.Close();
					}
				}
				
				if (Aborted && DeleteOnAbort) {
					FilePath outputFile = new FilePath(ArchivePath);
					outputFile.Delete();
					
					// Aborted is cleared only after the partial output file has been deleted.
					Aborted = false;
				}
				
				NotifyStage(0);
				WaitFor(0);
			}
			catch (Exception error) {
				// Cleanup is best effort: errors from closing are swallowed so that ThrowWrapped
				// reports the first error.
				try {
					if (source != null) {
						source.Close();
					}
					if (target != null) {
						target.Close();
					}
					if (progressWriter != null) {
						progressWriter.Finish();
					}
				}
				catch (Exception) {}
				
				ThrowWrapped(error);
			}
			finally {
				State = 1;
			}
		}

		private void AddEntry() {
			
			if (InputStream == null && ArchivePath.Equals("")) {
				ThrowError(119, "A valid archive stream or filename must be specified.");
			}
			
			string savedFileName = inputFileName;
			string entryName = BuildEntryName();
			
			// inputFileName holds the built entry name while the warning hook runs; the old value
			// is put back in finally.
			inputFileName = entryName;
			
			try {
				BytesProcessed = 0;
				
				EnsureWriter();		
				
				TotalSize = writer.GetLength();
				
				State = 3;
				
				bool[] skip = new bool[1];
				string requestedName = inputFileName;
				RequestWarning(entryCount, skip);
				
				// If inputFileName changed during RequestWarning (compared without case), the
				// entry name is built again from the new value.
				if (!CodecUtilities.EqualsIgnoreCase(inputFileName, requestedName)) {
					entryName = BuildEntryName();
				}
				
				bool skipped = skip[0];
				if ( skipped ) {
					SkipEntry();
				}
				else {
					long timestamp = ( DateTimeConverter.FromDateTimeTicks( DateTime.Now.Ticks));
					// The last argument merges later entries into the same target only when
					// MergeExtractedData is on; the first entry (entryCount 0) never merges.
					if (!this.ExtractEntry(entryName, entryName, writer, timestamp, 0, ( entryCount != 0 && mergeExtractedData))) {	//Writing to same file
						SkipEntry();
					}
				}
				
				if (!Aborted && !skipped) {
					NotifyStage(entryCount);				
					WaitFor(0);
				}
				
				// The count goes up for skipped entries too, so the next entry's number prefix
				// still moves forward.
				entryCount++;
			}
			catch (Exception error) {
				try {
					if ( writer != null) {
						writer.Close();
					}
					writer = null;
				}
				catch (Exception) {}
				ThrowWrapped(error);
			}
			finally {
				inputFileName = savedFileName;
				State = 1;
				// On success the writer stays open, but the header flag is reset for the next
				// OpenArchive.
				archiveCreated = false;
			}
		}

		private bool EndsWithSeparator(string value) {
			if (value.Length == 0) {
				return false;
			}
			char last = value[ value.Length - 1 ];
			return ( last == '/' || last == '\\' );
		}
		
		private void ValidateOutputPath(bool append) {
			if (!ArchivePath.Equals("")) {
				if (!append) {
					// convert the filename to normalized absolute name
					string[] paths = {ArchivePath};
					// CheckOutputFile takes an array so it can replace the path with its
					// normalized form.
					this.CheckOutputFile(paths, 0, false);
					ArchivePath = paths[0];
				}
	
				String outputPath = new FilePath(ArchivePath).GetAbsolutePath();
				// With a stream as input there is no input path, so the self-compression check
				// cannot match.
				String inputPath = inputSource == null ? new FilePath(inputFileName).GetAbsolutePath() : "";
				
				if ( outputPath.Equals(inputPath)) {
					ThrowError(112, "File cannot be compressed to itself.");
				}
			}
		}
		
		private void SkipEntry() {
			if (writer != null) {
				// Reads the current entry to its end (-1) so the writer moves past it without
				// storing anything.
				do {
				} while (writer.Read() != -1 );
			}
		}

		private void EnsureWriter() {
			if (writer == null) {
				try {	
					if ( InputStream != null) {
						writer = new ArchiveWriter(InputStream, compressionLevel);
						// A writer over the caller's InputStream closes that stream only if
						// CloseStreamAfterExtract is set.
						writer.SetCloseStream(CloseStreamAfterExtract);
					}
					else if (ArchivePath.Length > 0)	{
						new FilePath(ArchivePath);
						writer = new ArchiveWriter(new FileReadStream(ArchivePath), compressionLevel);
					}
				}
				catch (IOException ex) {
					try {
						if (writer != null) {
							writer.Close();
						}
					}
					catch (Exception) {}
		
					throw new MailException(ex);
				}
				// These counters reset only when a new writer is created; an existing writer keeps
				// its count.
				entryCount = 0;
				archiveCreated = false;
			}
		}
		
		private string BuildEntryName() {
			string entryName = "";
			if ( baseDirectory.Length > 0 ) {
				CreateOutputDirectory( baseDirectory );
				entryName = baseDirectory;
			}
			
			string directoryName = GetDirectoryName(inputFileName);
			
			// With no base directory, a non-empty inputFileName is used as the entry name
			// unchanged.
			if ( baseDirectory.Length == 0 && inputFileName.Length > 0 ) {
				entryName += inputFileName;
			}
			else {
				// is either a dir name or ends with /	
				bool isFileNameOnly = directoryName.Length == 0 && inputFileName.Length > 0;
	
				// entry must be at least base filename
				string fileName = GetFileName( isFileNameOnly ? inputFileName : ArchivePath);

				// get rid of .bz2 extension
				if ( fileName.ToLower(System.Globalization.CultureInfo.InvariantCulture).EndsWith(".bz2", StringComparison.Ordinal) ) {
					// Example: an ArchivePath ending in "log.txt.bz2" gives "log.txt", because the
					// last four characters are cut.
					fileName = CodecUtilities.SubstringRange(fileName, 0, fileName.Length - 4);
				}
				
				// Example: with baseDirectory "out/", no input file name and entryCount 2, the
				// name becomes "out/2_log.txt"; a bare input name such as "a.txt" gets no number
				// prefix.
				if ( entryCount > 0 && ! isFileNameOnly && ! mergeExtractedData ) {
					entryName += entryCount + "_";
				}

				entryName += fileName;				
			}
			
			if (entryName.Length == 0) {
				// When the base, the input name and the archive file name are all empty, the entry
				// gets the fixed name "noname".
				entryName = "noname";
			}
			return entryName;
		}

	}
}
