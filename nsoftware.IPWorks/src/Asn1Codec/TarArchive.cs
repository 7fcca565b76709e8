/*
 * Reads tar archives, writes new ones, and appends to or deletes from them; the archive may be
 * wrapped in gzip or bzip2. BeginRun calls ReadHeaders, which walks the 512-byte header records
 * and fills two parallel lists: Entries2 holds the raw headers with their data offsets, and
 * Entries holds TarItem metadata. A compressed archive is first decompressed to a temp file, and
 * the two relay classes pass position callbacks back to this class while that runs. Initialize
 * writes the selected entries, through a compressing stream if one is set, and then adds trailing
 * zero bytes. ArchiveStream, reopenPending, streamClosed and lastModified are shared state that
 * decide whether a later run reopens the stream and rereads the headers.
 */
using System;
using System.IO;
using System.Collections;

using Support;

namespace Asn1Codec {
	internal class TarArchive : ArchiveTaskBase, IArchiveComponent, IPositionReporter, ISeekable {
		public const int OpRead = 0;
		public const int OpWrite = 1;
		internal ArchiveStream ArchiveStream;
		/// <summary>
		/// Raw headers in archive order. Index i matches index i of Entries, and ProcessEntry and
		/// DeleteFromArchive take DataOffset and Size from here.
		/// </summary>
		internal ObjectList Entries2;
		/// <summary>
		/// When this or useBzip2 is set, reading goes through a decompressed temp file, and
		/// appending and deleting are refused.
		/// </summary>
		private bool isGzip = false;
		private bool useBzip2 = false;
		/// <summary>
		/// Set by FinishRun for compressed archives. The next ResetState3 then keeps the open
		/// temp-file stream instead of decompressing again, and ResetStreamState clears the flag
		/// when it closes the stream.
		/// </summary>
		private bool reopenPending = false;
		private bool preservePermissions = false;
		/// <summary>
		/// True after FinishRun has closed a plain archive file, so that ResetStreamState does not
		/// close it a second time.
		/// </summary>
		private bool streamClosed = false;
		/// <summary>
		/// The archive file's timestamp, recorded when FinishRun closed the file. ResetState3 and
		/// ArchiveChanged compare it with the file to decide whether the headers must be reread,
		/// and ResetStreamState sets it to 0, which forces a reread.
		/// </summary>
		private long lastModified;
		private int blockSize = 9;
		private int symlinkAction;
		/// <summary>
		/// Path of the decompressed tar for gzip and bzip2 archives, set by DecompressToTemp and
		/// opened by ReadHeaders and ResetState3.
		/// </summary>
		internal string tempArchiveFile = "";
		private string tempPath = "";
		/// <summary>
		/// Zero bytes written after the last entry by Initialize and AppendFile; the default of
		/// 1024 is two 512-byte records. It can be changed through the "extranullbytes" option.
		/// </summary>
		private int extraNullBytes = 1024;
		/// <summary>
		/// Holds a MailException caught in SetPosition or Seek during decompression, so it does not
		/// unwind through the decompressor; DecompressToTemp throws it once decompression returns.
		/// </summary>
		internal MailException pendingException;
		internal Compressor gzipWriter;
		internal ArchiveWriter2 bzip2Writer;
		/// <summary>
		/// ASCII codes of '0', '7' and space. They bound the octal digit test and pad the numeric
		/// header fields.
		/// </summary>
		private const int OctalZero = 48;
		private const int OctalSeven = 55;
		private const int Space = 32;
		/// <summary>
		/// Every temp file made by CreateTempFile, so HandleInterruptRequest can delete them all.
		/// </summary>
		private ArrayList tempFiles = new ArrayList();
		private const int RecordSize = 512;
		private const int HeaderSize = 512;
		private const int MaxNameLength = 99;
		private const int ModeOffset = 100;
		private const int SizeOffset = 124;
		private const int ModifiedTimeOffset = 136;
		private const int ChecksumOffset = 148;
		private const int TypeFlagOffset = 156;
		private const int SizeLength = 12;
		private const int ModifiedTimeLength = 12;
		private const int ChecksumLength = 8;
		/// <summary>
		/// Callbacks is set only when e is a ComponentEvents; any other object leaves it unchanged.
		/// </summary>
		public TarArchive(object e, object owner) : base(owner) {
			if (e is ComponentEvents) {
				Callbacks = (ComponentEvents)e;
			}
			HasKnownSize = true;
			symlinkAction = 0;
		}

		/// <summary>
		/// Clears the archive path, ignoring any failure, so that the temp files are still deleted
		/// and the list emptied afterwards.
		/// </summary>
		public override void HandleInterruptRequest(bool b/*false*/) {

			try {
				SetArchivePath("");
			} catch (Exception) {
			}
			
			IEnumerator en = tempFiles.GetEnumerator();
			while (en.MoveNext()) {
				((FilePath)en.Current).Delete();
			}
			tempFiles.Clear();
		}

		public void WriteBytes(byte[] e/*null*/, int o/*0*/, int dn/*0*/) {
			ReportProgress(e, dn, ArchivePath, BytesProcessed);
		}
		/// <summary>
		/// Reads bytes until the first zero. ReadByte gives -1 at end of data, which also ends the
		/// loop but throws, so a name without a terminator is an error. A leading zero byte returns
		/// an empty name, which ReadHeader treats as an empty record.
		/// </summary>
		private string ReadNullTerminatedName() {
			ByteBuffer tbyte = new ByteBuffer();
			int ti;
			while ((ti = ArchiveStream.ReadByte()) > 0) {
				tbyte.Add((byte)(ti & 0xFF));
			}

			if (ti == -1) {
				throw new IOException("Expected null character not found.");
			}
			return DecodeName(tbyte.ToArray());
		}
		/// <summary>
		/// Seeks to o+dn and reads tlong bytes, accumulating octal digits. Spaces and NULs are
		/// skipped wherever they occur; for example "0000644 \0" gives 420. Any other byte raises
		/// error 103. After the byte cast, end of data reads as 255 and raises the same error.
		/// </summary>
		private long ReadOctalField(long o, long dn, int tlong) {
			long tval = 0;
			long fileptr = o + dn;
			ArchiveStream.Seek(fileptr);

			for (int i = 0; i < tlong; i++) {
				byte ch = (byte)ArchiveStream.ReadByte();
				if (ch >= OctalZero && ch <= OctalSeven) {
					tval = tval * 8 + (ch - OctalZero);
				} else if (ch != Space && ch != 0) {
					throw new MailException(103, "A numeric field in the header contains non-numeric data. The file entry starts at pos:" + o + ", off=" + dn);
				}
			}
			return tval;
		}
		/// <summary>
		/// Builds the digits by repeated division by 8, putting each remainder in front; for
		/// example 420 gives 4, then 4, then 6, which reads as "644".
		/// </summary>
		private string ToOctalString(long v) {
			if (v == 0) {
				return "0";
			}
			string res = "";
			while (v != 0) {
				long nv = v / 8;
				res = (v - nv * 8) + res;
				v = nv;
			}

			return res;
		}
		/// <summary>
		/// A header takes 512 bytes and its data is rounded up to the next multiple of 512. For
		/// example, from 0 with a size of 1000: x=1512, r=488, and the next header is at 2048.
		/// Returns -1 at or past the end of the stream, which ends the header walk.
		/// </summary>
		private long GetNextHeaderOffset(long currentptr, long filesize) {
			long nextptr;
			long x = currentptr + 512 + filesize;
			long r = x % 512;
			if (r == 0) {
				nextptr = x;
			} else {
				nextptr = x + (512 - r);
			}
			if (nextptr >= ArchiveStream.Length) {
				return -1;
			}
			return nextptr;
		}
		/// <summary>
		/// For len 8 this gives four spaces, '0', space, space, NUL, which is an octal zero. It
		/// fills the user and group id fields.
		/// </summary>
		private byte[] CreateIdField(int len) {
			byte[] b = new byte[len];
			for (int i = 0; i < len; i++) {
				b[i] = Space;
			}
			b[len - 3] = OctalZero;
			b[len - 1] = 0;
			return b;
		}
		/// <summary>
		/// Digits are right-aligned just before a single trailing space, with spaces in front and
		/// no NUL. For v=420 and len=12 the field is eight spaces, "644" and a space. More than
		/// len-1 digits throws; for 12-byte fields that means anything above 11 octal digits.
		/// </summary>
		private byte[] CreateOctalField(long v, int len) {
			byte[] b = new byte[len];
			for (int i = 0; i < len - 1; i++) {
				b[i] = Space;
			}
			b[len - 1] = Space;
			string s = ToOctalString(v);
			if (s.Length > len - 1) {
				throw new IOException("Value too large");
			}
			ArrayUtil.Copy(CodecUtilities.EncodeUtf8Bytes(s), 0, b, len - 1 - s.Length, s.Length);
			return b;
		}
		/// <summary>
		/// The usual tar checksum layout: up to six right-aligned octal digits, then NUL, then
		/// space. For example, 4000 is octal 7640, giving two spaces, "7640", NUL, space.
		/// </summary>
		private byte[] CreateChecksumField(long chk) {
			byte[] b = new byte[8];
			for (int i = 0; i < 8; i++) {
				b[i] = Space;
			}
			
			b[6] = 0;

			string s = ToOctalString(chk);
			if (s.Length > 6) {
				throw new IOException("Checksum too large");
			}

			ArrayUtil.Copy(CodecUtilities.EncodeUtf8Bytes(s), 0, b, 6 - s.Length, s.Length);
			return b;
		}
		/// <summary>
		/// Adds up the unsigned header bytes while the checksum field is still all zero. The extra
		/// 256 counts that field as eight spaces (8×32), as the tar checksum rule requires, so this
		/// must run before the checksum field is written.
		/// </summary>
		internal long ComputeChecksum(byte[] h) {
			long sum = 0;
			for (int i = 0; i < h.Length; i++) {
				sum += h[i];
			}
			return sum + 256; //256 for checkfield
		}
		/// <summary>
		/// A 0x80 marker, three zero bytes, then the low 8 bytes of the value, most significant
		/// first. For example, s=2^33 puts 0x02 in byte 7 and zero in the other value bytes.
		/// IsBase256Field and ReadBase256Value expect this exact shape: the marker at the start of
		/// the field and the value at field+4.
		/// </summary>
		private byte[] CreateBase256Field(long s) {
			byte[] b = new byte[12];
			b[0] = 128;
			b[1] = b[2] = b[3] = 0;
			for (int i = 0; i < 8; i++) {
				b[11 - i] = (byte)(s & 0xFF);
				s >>= 8;
			}

			return b;
		}
		/// <summary>
		/// Uses the EncodingName charset when one is set, otherwise UTF-8. DecodeName mirrors this,
		/// so reading and writing must use the same setting.
		/// </summary>
		private byte[] EncodeName(string n) {
			if (! CodecUtilities.IsNullOrEmpty(EncodingName)) {
				return CodecUtilities.EncodeWithCharset(n, EncodingName);
			} else {
				return CodecUtilities.EncodeUtf8Bytes(n);
			}
		}
		/// <summary>
		/// Builds one zero-filled 512-byte header. h.Mode is copied as 8 bytes, so it must be at
		/// least that long, and the user and group ids are always octal zero.
		/// </summary>
		private byte[] BuildHeader(TarHeader h) {
			byte[] hdr = new byte[512];
			
			int i;
			for (i = 0; i < 512; i++) {
				hdr[i] = 0;
			}

			byte[] fn = EncodeName(h.Name);
			// At most 99 bytes, so the 100-byte name field always keeps the NUL that
			// ReadNullTerminatedName stops on.
			if (fn.Length > MaxNameLength) {
				ThrowError(103, "Compressed name of file is too long for tar header.");
			}
			
			ArrayUtil.Copy(fn, 0, hdr, 0, fn.Length); //set file name
			ArrayUtil.Copy(h.Mode, 0, hdr, ModeOffset, 8); //set mode -- 100

			ArrayUtil.Copy(CreateIdField(8), 0, hdr, 108, 8); //set user id -- 108
			ArrayUtil.Copy(CreateIdField(8), 0, hdr, 116, 8); //set group id -- 116
			
			// 8589934592 is 8^11, the first value that no longer fits in 11 octal digits plus the
			// trailing space, so larger sizes switch to base-256.
			if (h.Size >= 8589934592L) {
				ArrayUtil.Copy(CreateBase256Field(h.Size), 0, hdr, SizeOffset, 12); //set size -- 124
			} else {
				ArrayUtil.Copy(CreateOctalField(h.Size, 12), 0, hdr, SizeOffset, 12);
			}

			// Modified time is kept in milliseconds, but tar stores seconds.
			long mtime = h.ModifiedTime / 1000;
			if (mtime >= 8589934592L) {
				ArrayUtil.Copy(CreateBase256Field(mtime), 0, hdr, ModifiedTimeOffset, 12);
			} else {
				ArrayUtil.Copy(CreateOctalField(mtime, 12), 0, hdr, ModifiedTimeOffset, 12);
			}

			//set type
			if (!h.SymlinkTarget.Equals("")) {
				hdr[TypeFlagOffset] = (byte)'2';
				byte[] link = EncodeName(h.SymlinkTarget);
				if (link.Length > MaxNameLength) {
					ThrowError(103, "SymLink name of file is too long for tar header.");
				}
				// The link target goes into the 100-byte link field at offset 157, hence the same
				// 99-byte limit. With no link and no directory, the type byte stays zero.
				ArrayUtil.Copy(link, 0, hdr, 157, link.Length);
			} else if (!h.HardlinkTarget.Equals("")) {
				hdr[TypeFlagOffset] = (byte)'1';
				byte[] link = EncodeName(h.HardlinkTarget);
				if (link.Length > MaxNameLength) {
					ThrowError(103, "HardLink name of file is too long for tar header.");
				}
				ArrayUtil.Copy(link, 0, hdr, 157, link.Length);
			} else if (h.IsDirectory) {
				hdr[TypeFlagOffset] = (byte)'5';
			}

			//set checksum
			long cksum = ComputeChecksum(hdr);
			// The checksum is taken while its own field is still zero, and it must come last
			// because it covers every other byte.
			ArrayUtil.Copy(CreateChecksumField(cksum), 0, hdr, ChecksumOffset, 8);
			return hdr;
		}
		public ObjectList GetEntryList() {
			return Entries;
		}
		/// <summary>
		/// For compressed archives the temp stream stays open and reopenPending marks it for reuse.
		/// For a plain archive file, the file is closed and its timestamp recorded so that a later
		/// run can detect outside changes. A caller's input stream is left open.
		/// </summary>
		protected internal override void FinishRun() {
			if (isGzip || useBzip2) {
				reopenPending = true;
				return;
			}

			if (InputStream == null) {
				ArchiveStream.Close();
				streamClosed = true;
				lastModified = new FilePath(ArchivePath).LastModified();
			}
		}

		/// <summary>
		/// Closes the stream unless FinishRun already closed a plain file. Either way, lastModified
		/// becomes 0, so the next ResetState3 that checks it rereads the headers unless State is 1.
		/// </summary>
		protected internal void ResetStreamState() {
			if (streamClosed && !reopenPending) {
				streamClosed = false;
			} else {
				ArchiveStream.Close();
				reopenPending = false;
			}
			lastModified = 0;
		}
		/// <summary>
		/// Gets the stream ready for the next operation. It keeps a pending temp stream as it is,
		/// rewinds a plain input stream, and otherwise reopens the temp file or the archive file.
		/// Headers are reread only when State is not 1 and the file's time differs from
		/// lastModified.
		/// </summary>
		protected internal override void ResetState3() {
			streamClosed = false;
			if (reopenPending) {
				return;
			}

			if (! isGzip && ! useBzip2 && InputStream != null) {	//rewind the input stream
				ArchiveStream.Seek(0);
				return;
			}

			FilePath file = new FilePath(isGzip || useBzip2 ? tempArchiveFile : ArchivePath);
			ArchiveStream = new ArchiveStream(file, "r");

			if (State != 1 && lastModified != file.LastModified()) {
				try {
					ReadHeaders();
				} catch (IOException e) {
					// Closes the new stream before rethrowing, so that a failed reread does not
					// leave the file open.
					ArchiveStream.Close();
					throw e;
				}
			}
		}

		public void SetInputStream(StreamAdapter value) {
			InputStream = value;
		}
		public void SetOutputStream(StreamAdapter value) {
			OutputStream = value;
		}
		/// <summary>
		/// Always false while reopenPending is set, since the temp file is reused. Otherwise it
		/// compares the recorded timestamp with the archive file's current one; AppendFile uses it
		/// to decide whether the headers must be reread.
		/// </summary>
		private bool ArchiveChanged() {
			if (reopenPending) {
				return false;
			}
			return ! (lastModified == new FilePath(ArchivePath).LastModified());
		}

		public bool IsGzip() {
			return isGzip;
		}
		/// <summary>
		/// Compression settings change how the archive is opened and written, so they are refused
		/// while an operation runs.
		/// </summary>
		public void SetIsGzip(bool b) {
			if (IsBusy()) {
				ThrowError(125, "Component is busy.");
			}
			
			isGzip = b;
		}

		public bool GetUseBzip2() {
			return useBzip2;
		}
		public void SetUseBzip2(bool b) {
			if (IsBusy()) {
				ThrowError(125, "Component is busy.");
			}
			
			useBzip2 = b;
		}

		public int GetBlockSize() {
			return blockSize;
		}
		public void SetBlockSize(int i) {
			if (IsBusy()) {
				ThrowError(125, "Component is busy.");
			}
			
			blockSize = i;
		}

		public bool GetPreservePermissions() {
			return preservePermissions;
		}
		/// <summary>
		/// Only false is accepted; true throws error 131 and leaves preservePermissions false.
		/// </summary>
		public void SetPreservePermissions(bool b) {
			if (b) {
				throw new MailException(131, "Tar permissions not supported in .NET.");
			}
			
			preservePermissions = b;
		}

		/// <summary>
		/// Writes one entry: a header, the data in BufferSize chunks, and zero padding to a
		/// 512-byte boundary.
		/// </summary>
		private void WriteEntry(int idx, StreamAdapter owner) {
			TarItem h = (TarItem)Entries.GetItem(idx);
			string fn = h.GetSourcePath();
			TarHeader hh = new TarHeader();
			hh.Name = NormalizeEntryName(h.GetEntryName());
			// ReadHeaders stores a symlink target through SetMagic and a hardlink target through
			// SetGroupName. Such entries are written as a header only, with size 0 and the current
			// time.
			if (! h.GetMagic().Equals("") || ! h.GetGroupName().Equals("")) {
				hh.Size = 0;
				hh.ModifiedTime = ArrayUtil.CurrentTimeMillis();
				hh.SymlinkTarget = h.GetMagic();
				hh.HardlinkTarget = h.GetGroupName();
				byte[] hd = BuildHeader(hh);
				if (owner != null) {
					owner.Write(hd);
				}
				if (StreamingEnabled) {
					ReportProgress(hd, hd.Length, ArchivePath, BytesProcessed);
				}
				return;
			}

			// The one-element array lets RequestWarning change the skip decision made by
			// CanReadFile.
			bool[] skip = new bool[] {CanReadFile(fn, idx)};
			RequestWarning(idx, skip);
			if (skip[0]) {
				return;
			}

			FilePath f = new FilePath(fn);
			StreamAdapter fin = h.GetContentStream();
			byte[] hw = h.GetModeField();
			if (hw != null) {
				hh.Mode = hw;
			}
			if (f.IsDirectory()) {
				hh.Size = 0;
				hh.SetDirectoryMode();
				hh.IsDirectory = true;
				hh.ModifiedTime = f.LastModified();
			} else if (fin != null) {
				// The header size is fixed before any data is copied, so a content stream must
				// report its full remaining length here.
				hh.Size = fin.Available();
				hh.ModifiedTime = DateTimeConverter.ToMillis(h.GetModifiedTime());
			} else {
				hh.Size = f.Length; //size
				hh.ModifiedTime = f.LastModified(); //last modified
			}
			// Negative times become 0, so the time field always gets a plain octal value.
			if (hh.ModifiedTime < 0) {
				hh.ModifiedTime = 0;
			}
			
			h.SetExplicitSize(hh.Size); //used for progress
			h.SetSize(hh.Size);

			if (fin == null && ! f.Exists()) { //file not found since doesn't exist, & wasn't memory based
				throw new MailException(111, "File not found: " + fn);
			}

			byte[] hdr = BuildHeader(hh);

			if (owner != null) {
				owner.Write(hdr); //write the header
			}
			// Raw bytes are reported only for uncompressed output. For compressed output,
			// Initialize passes this object to the compressing stream instead.
			if (! isGzip && ! useBzip2 && StreamingEnabled) {
				ReportProgress(hdr, hdr.Length, ArchivePath, BytesProcessed); //signal event
			}

			if (f.IsDirectory()) {
				return; //if dir, return
			}

			byte[] buf = new byte[ArchiveComponent3.BufferSize];
			int len = 0;
			if (fin == null) {
				fin = new FileReadStream(fn);
			}

			// stot counts the bytes copied, and spadbytes is the padding still needed after them.
			// For example, stot=1000 gives 24. An exact multiple gives 512, which is reset to 0
			// below.
			long stot = 0, spadbytes = 0;
			while ((len = fin.Read(buf, 0, ArchiveComponent3.BufferSize)) != -1 && !Aborted) {
				BytesProcessed += len;
				if (! (StreamingEnabled)) {
					ReportProgress(null, 0, ArchivePath, BytesProcessed);
				} else {
					if (!isGzip && !useBzip2) {
						ReportProgress(buf, len, ArchivePath, BytesProcessed);
					}
				}

				if (owner != null) {
					owner.Write(buf, 0, len);
				}

				stot += len;
				spadbytes = 512 - (stot % 512);			
				WaitFor(0);
			}

			fin.Close();

			if (spadbytes == 512) {
				spadbytes = 0;
			}
			
			byte[] spad = new byte[(int)spadbytes];
			for (int i = 0; i < (int)spadbytes; i++) {
				spad[i] = 0;
			}
			
			if (owner != null) {
				owner.Write(spad);
			}
			if (! isGzip && !useBzip2 && StreamingEnabled) {
				ReportProgress(spad, (int)spadbytes, ArchivePath, BytesProcessed); //signal event
			}

			NotifyStage(idx);
		}

		/// <summary>
		/// Gives the name that Initialize stores in the gzip stream, taken after GetFileName.
		/// "a.tar.gz" gives "a.tar", "a.tgz" gives "a.tar", "a.gz" gives "a.gz.temp.tar", and an
		/// empty path gives "temp.tar".
		/// </summary>
		private string GetInnerTarName(string fn) {
			if (fn.Equals("")) {
				return "temp.tar";
			}
			fn = GetFileName(fn);
			if (fn.EndsWith(".tar.gz", System.StringComparison.Ordinal)) {
				return fn.Substring(0, (fn.Length - 3) - (0));
			}
			if (fn.EndsWith(".tgz", System.StringComparison.Ordinal)) {
				return fn.Substring(0, (fn.Length - 4) - (0)) + ".tar";
			}
			return fn + ".temp.tar";
		}
		/// <summary>
		/// Rebuilds a plain tar without the entries that match fn and are not excluded. Every other
		/// entry's bytes are copied to a temp file, which then replaces the archive.
		/// </summary>
		public void DeleteFromArchive(string fn) {
			if (IsBusy()) {
				ThrowError(125, "Component is busy.");
			}
			
			if (isGzip) { 	
				ThrowError(122, ".tar.gz files cannot be deleted from.");
			}
			if (useBzip2) { 	
				ThrowError(122, ".bz2 files cannot be deleted from.");
			}

			try {
				Aborted = false;
				BeginRun();
				// BeginRun has just closed the stream; ResetState3 reopens the archive file
				// without rereading, because State is 1.
				ResetState3();
				State = 2;

				FilePath of = FilePath.CreateTempFile("ipwz", "tmp");
				FileSource fout = new FileSource(of);


				//loop through chunks, and copy each out if it's not the chunk to be removed
				ArchiveStream.Seek(0);
				byte[] buf = new byte[1024];

				for (int i = 0; i < Entries.Count(); i++) {
					long clen;
					// The difference between two data offsets is the difference between their
					// header offsets, which is one whole entry: its header plus its padded data.
					// For example, headers at 0 and 1536 give 1536. The last entry runs from its
					// header to the end of the file, including the trailing zeros.
					if (i == Entries2.Count() - 1) {
						clen = (ArchiveStream.Length - ((TarHeader)Entries2.GetItem(i)).DataOffset) + 512;
					} else {
						clen = ((TarHeader)Entries2.GetItem(i + 1)).DataOffset - ((TarHeader)Entries2.GetItem(i)).DataOffset;
					}

					string fn2 = ((TarItem)Entries.GetItem(i)).GetEntryName();
					if (MatchesAny(fn2, fn, false) && !MatchesAny(fn2, ExcludeFilter, false)) {
						ArchiveStream.SkipBytes((int)clen);
					} else {
						int clent = (int)clen;
						while(clent > 0 && ! Aborted) {
							int bl = (clent < 1024 ? clent : 1024);
							ArchiveStream.Read(buf, 0, bl);
							fout.Write(buf, 0, bl);
							clent -= bl;
							WaitFor(0);
						}

						if (Aborted) {
							fout.Close();
							// delete temp file
							of.Delete();
							Aborted = false;
							State = 1;
							return;
						}
					}
				}

				fout.Close();

				// The archive stream must be closed before the original file can be deleted and
				// replaced by the temp copy.
				ResetStreamState();
				
				//delete archive
				new FilePath(ArchivePath).Delete();
				
				//move temp archive to original archive
				of.RenameTo(new FilePath(ArchivePath));

				//reopen & reread file
				ArchiveStream = new ArchiveStream(ArchivePath, "r");
				State = 1;
				// Rereads the headers of the rebuilt file, so Entries matches what is left.
				BeginRun();
			} catch (IOException e) {
				ThrowWrapped(e);
			}
		}

		/// <summary>
		/// Adds the file at fn under the entry name filename to a plain tar, writing over the
		/// trailing zero records.
		/// </summary>
		public void AppendFile(string fn, string filename) {
			if (IsBusy()) {
				ThrowError(125, "Component is busy.");
			}
			
			if (isGzip) {
				ThrowError(121, ".tar.gz files cannot be appended to.");
			}
			if (useBzip2) {
				ThrowError(121, ".bz2 files cannot be appended to.");
			}

			Aborted = false;

			try {
				BytesProcessed = 0;
				TotalSize = new FilePath(fn).Length;

				// Headers are reread unless the archive is already open and unchanged on disk.
				if (State != 1 || ArchiveChanged()) {
					BeginRun();
				}
				State = 2;
				ArchiveStream = new ArchiveStream(ArchivePath, "rw");

				TarHeader h = new TarHeader();
				h.Name = filename;
				FilePath tmpf = new FilePath(fn);
				h.ModifiedTime = tmpf.LastModified();
				if (h.ModifiedTime < 0) {
					h.ModifiedTime = 0;
				}
				if (IsDirectory(fn)) {
					h.Size = 0;
				} else {
					h.Size = tmpf.Length;
				}

				if (!new FilePath(fn).Exists()) { //file not found since it doesn't exist
					throw new MailException(111, "File not found: " + fn);
				}

				byte[] hdr = BuildHeader(h);

				// Steps back from the end until r holds the position of the last non-zero byte.
				long r = ArchiveStream.Length;
				while (r-- >= 0) {
					ArchiveStream.Seek(r);
					if (ArchiveStream.ReadByteValue() != 0) {
						break;
					}
				}

				// Rounds up to the next record after that byte. For example, a last non-zero byte
				// at 2000 gives r=(3+1)×512=2048, and the new header is written there after the
				// file is cut to that length.
				r = ((r / 512) + 1) * 512;
				ArchiveStream.SetLength(r);
				ArchiveStream.Seek(r);
				ArchiveStream.Write(hdr);

				if (StreamingEnabled) {
					ReportProgress(hdr, hdr.Length, ArchivePath, BytesProcessed);
				}

				if (IsDirectory(fn)) {
					return;
				}

				FileReadStream fin = new FileReadStream(fn);
				byte[] buf = new byte[ArchiveComponent3.BufferSize];
				int len = 0;

				while ((len = fin.Read(buf, 0, ArchiveComponent3.BufferSize)) != -1 && !Aborted) {
					BytesProcessed += len;
					if (StreamingEnabled) {
						ReportProgress(buf, len, ArchivePath, BytesProcessed);
					} else {
						ReportProgress(null, 0, ArchivePath, BytesProcessed);
					}

					ArchiveStream.Write(buf, 0, len);
					WaitFor(0);
				}

				fin.Close();
				if (Aborted) {
					// Cutting the file back to r removes the partial entry written before the
					// abort.
					ArchiveStream.SetLength(r);
					ResetStreamState();
					State = 0;
					return;
				}

				// Pads the data to a 512-byte boundary and then adds extraNullBytes zero bytes as
				// a new end marker. Only padlen is reported as progress.
				int padlen = (int)(512 - (tmpf.Length% 512));
				if (padlen == 512) {
					padlen = 0;
				}
				byte[] pad = new byte[padlen + extraNullBytes];
				for (int i = 0; i < padlen + extraNullBytes; i++) {
					pad[i] = 0;
				}

				ArchiveStream.Write(pad);

				if (StreamingEnabled) {
					ReportProgress(pad, padlen, ArchivePath, BytesProcessed); //progress event
				}

				ResetStreamState();
				State = 0;
				// Rereads the headers, so Entries includes the new entry.
				BeginRun();
			} catch (IOException e) {
				ThrowWrapped(e);
			} finally {
				// Any exit that does not leave State at 1 resets it to 0.
				if (State != 1) {
					State = 0;
				}
			}
		}

		/// <summary>
		/// Writes a new archive from the selected entries. The output is the caller's stream, the
		/// archive file, or nothing when ArchivePath is empty; with no output, entries are still
		/// walked and progress reported, but no bytes are written.
		/// </summary>
		public override void Initialize() {
			if (IsBusy()) {
				ThrowError(125, "Component is busy.");
			}
			
			StreamAdapter myOutput = null;
			try {
				bool b = TryPrepareOutput();
				if (!b) {
					return;
				}
				
				State = 2;
				StreamAdapter fout;
				
				if (OutputStream != null) {
					fout = OutputStream;
				} else if (ArchivePath.Equals("")) {
					fout = null;
				} else {
					fout = new FileSource(ArchivePath);
				}

				if (isGzip) {
					GzipOutputStream t = new GzipOutputStream(fout, EncodingName, StreamingEnabled ? this : null);
					myOutput = t;
					t.SetFileName(GetInnerTarName(ArchivePath));
					t.SetLevel(GetCompressionLevel());
					t.SetLeaveOpen(OutputStream == null || CloseStreamAfterCompress);
				} else if (useBzip2) {
					Bzip2OutputStream x = new Bzip2OutputStream(fout, blockSize, StreamingEnabled ? this : null);
					myOutput = x;
					x.SetLeaveOpen(OutputStream == null || CloseStreamAfterCompress);
				} else {
					myOutput = fout;
				}

				for (int i = 0; i < Entries.Count(); i++) {
					if (SelectedFlags[i] && !Aborted) {
						WriteEntry(i, myOutput);
					}
				}

				if (extraNullBytes > 0) {
					byte[] xbytes =  new byte[extraNullBytes];
					for (int ib = 0; ib < extraNullBytes; ib++) {
						xbytes[ib] = 0;
					}
					
					if (myOutput != null) {
						myOutput.Write(xbytes, 0, extraNullBytes);
					}
					
					if (! isGzip && !useBzip2 && StreamingEnabled) {
						ReportProgress(xbytes, extraNullBytes, GetArchivePath(), BytesProcessed);
					}
				}

				// Closes the output when it is a compressing wrapper, a file this method opened,
				// or when CloseStreamAfterCompress is set. A caller's plain stream otherwise stays
				// open.
				if (isGzip || useBzip2 || OutputStream == null || CloseStreamAfterCompress) {
					if (myOutput != null) {
						myOutput.Close();
					}
				}
			} catch (Exception e) {
				// Applies the same close rule on failure, ignoring close errors so the original
				// exception is the one rethrown.
				try {
					if (isGzip || useBzip2 || OutputStream == null || CloseStreamAfterCompress) {
						if (myOutput != null) {
							myOutput.Close();
						}
					}
				} catch (Exception) {
				}
				ThrowWrapped(e);
			} finally {
				State = 0;
			}

			// An aborted run deletes the partial archive file and resets the component.
			if (Aborted) {
				//delete archive
				try {
					new FilePath(ArchivePath).Delete();
				} catch (Exception) {
				}
				
				Reset();
			}
		}

		/// <summary>
		/// Called through CompressorProgressRelay while gzip data is decompressed. It forwards the
		/// position to Callbacks and runs WaitFor(0), keeping any MailException for
		/// DecompressToTemp to throw.
		/// </summary>
		public void SetPosition(long pos, int len) {
			if (Callbacks != null) {
				Callbacks.SendData(null, "", pos, len);
			}
			try {
				WaitFor(0);
			} catch (MailException e) {
				pendingException = e;
			}
		}
		/// <summary>
		/// The bzip2 counterpart of SetPosition, called through ArchiveProgressRelay with the same
		/// exception handling.
		/// </summary>
		public void Seek(long p, int pbytes) {
			if (Callbacks != null) {
				Callbacks.SendData(null, "", p, pbytes);
			}
			
			try {
				WaitFor(0);
			} catch (MailException e) {
				pendingException = e;
			}
		}

		/// <summary>
		/// Uses the system temp folder unless TempPath is set. Every file it makes is recorded for
		/// HandleInterruptRequest to delete.
		/// </summary>
		private FilePath CreateTempFile(string pre, string suf) {
			if (CodecUtilities.IsNullOrEmpty(GetTempPath())) {
				FilePath f = FilePath.CreateTempFile(pre, suf);
				tempFiles.Add(f);
				return f;
			} else {
				FilePath f = new FilePath(GetTempPath());
				FilePath fo = FilePath.CreateTempFileIn(pre, suf, f);
				tempFiles.Add(fo);
				return fo;
			}
		}

		/// <summary>
		/// Entries must hold TarItem objects, since WriteEntry and ReadHeaders cast every item to
		/// it.
		/// </summary>
		protected internal override void AddNewEntry() {
			Entries.Add(new TarItem());
		}
		/// <summary>
		/// Decompresses the input stream, or else the archive file, into a new temp file named by
		/// tempArchiveFile. gzipWriter and bzip2Writer are set only while this runs, so Abort can
		/// reach them.
		/// </summary>
		private void DecompressToTemp() {
			FilePath tmpf = CreateTempFile("tmp", ".tmp");
			tempArchiveFile = tmpf.GetPath();
			
			// Clears any exception left from an earlier run, so only one raised during this
			// decompression is thrown.
			pendingException = null;
			StreamAdapter isin = InputStream;
			if (isin == null) {
				isin = new FileReadStream(ArchivePath);
			}

			if (isGzip) {
				CompressorProgressRelay gs = new CompressorProgressRelay(this);
				gzipWriter = new Compressor(gs, this);
				gzipWriter.SetInputStream(isin);
				gzipWriter.Open();
				gzipWriter.SetOutputPath(tempArchiveFile);
				gzipWriter.Decompress();
				gzipWriter.SetArchivePath("");
				gzipWriter = null;
			} else if (useBzip2) {
				ArchiveProgressRelay gs = new ArchiveProgressRelay(this);
				bzip2Writer = new ArchiveWriter2(gs, this);
				bzip2Writer.SetArchiveStream(isin);
				bzip2Writer.OpenArchive();
				bzip2Writer.SetOutputPath(tempArchiveFile);
				bzip2Writer.CompressNextVolume();
				bzip2Writer.SetArchivePath("");
				bzip2Writer = null;
			}

			if (pendingException != null) {
				throw pendingException;
			}
		}

		public void LoadFromBytes(byte[] pData) {
			if (IsBusy()) {
				ThrowError(125, "Component is busy.");
			}
			
			try {
				ClearEntryStamps();				
				ResetState();
				SetInputBytes(pData);
				// ArchivePath is emptied after the bytes are loaded, so no archive file path
				// remains set.
				ArchivePath = "";
			} catch (IOException ex) {
				ThrowWrapped(ex);
			}
		}

		public override void Abort() {
			base.Abort();
			// The decompressors are non-null only inside DecompressToTemp, so the abort reaches
			// them only then.
			if (gzipWriter != null) {
				gzipWriter.Abort();
			}
			if (bzip2Writer != null) {
				bzip2Writer.Abort();
			}
		}

		/// <summary>
		/// Opens the source, walks the header records into Entries2, and then rebuilds Entries from
		/// them.
		/// </summary>
		private void ReadHeaders() {
			long offset = 0;
			string lname = null;

			if (isGzip || useBzip2) {
				DecompressToTemp();
				if (Aborted) {
					return;
				}

				ArchiveStream = new ArchiveStream(tempArchiveFile, "r");
			} else if (InputStream != null) {
				ArchiveStream = new ArchiveStream(InputStream);
			} else {
				ArchiveStream = new ArchiveStream(ArchivePath, "r");
			}

			//read metadata
			Entries2 = new ObjectList();
			// An empty stream gives no entries at all.
			if (ArchiveStream.Length == 0) {
				offset = -1;
			}
			while (offset != -1) {
				TarHeader h = null;
				try {
					h = ReadHeader(offset);
				} catch (MailException e) {
					ReportError(e.GetDescription(), e.ErrorCode(), Entries2.Count(), "");
				}
				// Tar ends with zero records. After an empty or unreadable record, the next record
				// is tried once, and a second failure ends the walk. Parse errors are reported
				// with the entry index and are not thrown.
				if (h == null) {
					if ((offset = GetNextHeaderOffset(offset, 0)) != -1) {
						//read another chunk
						try {
							h = ReadHeader(offset);
						} catch (MailException e) {
							ReportError(e.GetDescription(), e.ErrorCode(), Entries2.Count(), "");
						}
					}
				}

				if (h == null) {
					break;
				}
				
				// A long-name header ('L') is not an entry. Its name replaces the name of the next
				// real header.
				if (h.IsLongName) {
					lname = h.Name;
				} else {
					if (!CodecUtilities.IsNullOrEmpty(lname)) {
						h.Name = lname;
						lname = null;
					}

					Entries2.Add(h);
				}
				// Moves past the header and the padded data. For a long-name header, this skips
				// the record that holds the name.
				offset = GetNextHeaderOffset(offset, h.Size);
			}

			//load metadata
			Entries.Clear();
			for (int i = 0; i < Entries2.Count(); i++) {
				TarHeader h = (TarHeader)Entries2.GetItem(i);
				Entries.Add(new TarItem());
				((TarItem)Entries.GetItem(i)).SetModifiedTime(DateTimeConverter.FromMillis(h.ModifiedTime * 1000));
				((TarItem)Entries.GetItem(i)).SetEntryName(NormalizeEntryName(h.Name));
				((TarItem)Entries.GetItem(i)).SetSourcePath(ConvertSeparators(h.Name));
				((TarItem)Entries.GetItem(i)).SetExplicitSize(h.Size);
				((TarItem)Entries.GetItem(i)).SetSize(((TarItem)Entries.GetItem(i)).GetExplicitSize());
				((TarItem)Entries.GetItem(i)).SetFileMode(0);
				((TarItem)Entries.GetItem(i)).SetModeField(h.Mode);
				((TarItem)Entries.GetItem(i)).SetMagic(h.SymlinkTarget);
				((TarItem)Entries.GetItem(i)).SetGroupName(h.HardlinkTarget);
			}
		}
		/// <summary>
		/// Matches only the shape CreateBase256Field writes: 0x80 followed by three zero bytes. Any
		/// other non-octal field fails in ReadOctalField with error 103.
		/// </summary>
		private bool IsBase256Field(long p) {
			ArchiveStream.Seek(p);
			if (ArchiveStream.ReadByte() == 128 && (byte)ArchiveStream.ReadByte() == 0 && (byte)ArchiveStream.ReadByte() == 0 && (byte)ArchiveStream.ReadByte() == 0) {
				return true;
			} else {
				return false;
			}
		}
		/// <summary>
		/// Reads 8 bytes, most significant first. For example, 00 00 00 02 00 00 00 00 gives 2^33.
		/// </summary>
		private long ReadBase256Value(long p) {
			ArchiveStream.Seek(p);
			long val = 0;
			for (int i = 0; i < 8; i++) {
				val <<= 8; val |= ArchiveStream.ReadByte();
			}

			return val;
		}

		private string DecodeName(byte[] val) {
			if (! CodecUtilities.IsNullOrEmpty(EncodingName)) {
				return CodecUtilities.DecodeBytesCharsetChecked(val, EncodingName);
			} else {
				return CodecUtilities.DecodeUtf8Bytes(val);
			}
		}
		/// <summary>
		/// offset is the start of the header, and the entry's data begins 512 bytes later. An empty
		/// name returns null, which ReadHeaders treats as an empty record.
		/// </summary>
		private TarHeader ReadHeader(long offset) {
			ArchiveStream.Seek(offset);
			TarHeader h = new TarHeader();
			
			h.DataOffset = offset + 512;
			h.Name = ReadNullTerminatedName();
			
			if (h.Name.Equals("")) {
				return null;
			}

			if (IsBase256Field(offset + 124)) {
				h.Size = ReadBase256Value(offset + 124 + 4);
			} else {
				h.Size = ReadOctalField(offset, 124, 12);
			}
			
			if (IsBase256Field(offset + 136)) {
				h.ModifiedTime = ReadBase256Value(offset + 136 + 4);
			} else {
				h.ModifiedTime = ReadOctalField(offset, 136, 12);
			}
			h.Checksum = ReadOctalField(offset, 148, 8);

			ArchiveStream.Seek(offset + 156);
			byte ftype = ArchiveStream.ReadByteValue();
			// The type byte sits just before the link field, so reading continues straight into
			// the link target until a NUL. Link headers do not read the mode field.
			if (ftype == '2') {
				ByteBuffer ti = new ByteBuffer();
				while ((ftype = ArchiveStream.ReadByteValue()) > 0) {
					ti.Append(ftype);
				}
				h.SymlinkTarget = DecodeName(ti.ToArray());
			} else if (ftype == '1') {
				ByteBuffer ti = new ByteBuffer();
				while ((ftype = ArchiveStream.ReadByteValue()) > 0) {
					ti.Append(ftype);
				}
				h.HardlinkTarget = DecodeName(ti.ToArray());
			} else {
				h.IsDirectory = (ftype == '5' ? true : false);
				h.IsLongName = (ftype == 'L' ? true : false);
				
				ArchiveStream.Seek(offset + 100);
				if (ArchiveStream.Read(h.Mode, 0, 8) < 8) { //read mode
					throw new MailException(103, "Unable to read Tar headers.");
				}

				if (ftype == 'L') {
					ArchiveStream.Seek(h.DataOffset);
					// The long-name data ends with a NUL, so Size-1 bytes are read; for example, a
					// Size of 120 gives a 119-byte name.
					byte[] lbuf = new byte[(int)h.Size - 1];
					if (ArchiveStream.ReadFully(lbuf) > 0) {
						h.Name = DecodeName(lbuf);
					}
				}
			}

			return h;
		}

		/// <summary>
		/// Checks that an input stream or an existing archive file is present, then rereads all
		/// headers. The stream is closed again afterwards, and ResetState3 reopens it for the next
		/// operation.
		/// </summary>
		public override void BeginRun() {
			Aborted = false;
			if (IsBusy()) {
				ThrowError(125, "Component is busy.");
			}
			if (InputStream == null && ArchivePath.Equals("")) {
				ThrowError(119, "A valid archive filename must be specified.");
			}

			if (InputStream == null && !new FilePath(ArchivePath).Exists()) { //file not found since it doesn't exist
				ThrowError(119, "Archive does not exist. Please specify a valid archive filename.");
			}

			try {
				if (ArchiveStream != null) {
					ResetStreamState();
				}
								
				State = 1;
				Aborted = false;
				ReadHeaders();
				ResetStreamState();
			} catch (IOException e) {
				// On a read failure, the entry list and state are cleared before the wrapped error
				// is thrown.
				Entries.Clear();
				ResetState();
				ThrowWrapped(e);
			}
		}

		/// <summary>
		/// Handles the tar-specific option names and passes all others to the base class. A query
		/// returns the current value as a string, and a set returns an empty string.
		/// </summary>
		protected internal override string ApplyOption(PropertyRequest pargs) {
			if (pargs.Matches("setfilepermissions")) {
				if (pargs.IsQuery()) {
					return GetPreservePermissions().ToString() ?? "";
				}
				SetPreservePermissions(pargs.GetBool());
				return "";
			}

			if (pargs.Matches("writetoprogressevent")) {
				if (pargs.IsQuery()) {
					return IsStreamingEnabled().ToString() ?? "";
				}
				SetStreaming(pargs.GetBool());
				return "";
			}

			if (pargs.Matches("extranullbytes")) {
				if (pargs.IsQuery()) {
					return extraNullBytes + "" ?? "";
				}
				extraNullBytes = pargs.GetInt();
				return "";
			}

			if (pargs.Matches("UseBzip2Compression")) {
				if (pargs.IsQuery()) {
					return GetUseBzip2().ToString() ?? "";
				}
				SetUseBzip2(pargs.GetBool());
				return "";
			}

			if (pargs.Matches("BlockSize")) {
				if (pargs.IsQuery()) {
					return GetBlockSize() + "" ?? "";
				}
				SetBlockSize(pargs.GetInt());
				return "";
			}

			if (pargs.Matches("TempPath")) {
				if (pargs.IsQuery()) {
					return GetTempPath() ?? "";
				}
				SetTempPath(pargs.GetValue());
				return "";
			}

			if (pargs.Matches("SymlinkAction")) {
				if (pargs.IsQuery()) {
					return GetSymlinkAction() + "" ?? "";
				}
				SetSymlinkAction(pargs.GetInt());
				return "";
			}
			
			if (pargs.Matches("CompressionLevel")) {
				if (pargs.IsQuery()) {
					return GetCompressionLevel() + "" ?? "";
				}
				SetCompressionLevel(pargs.GetInt());
				return "";
			}

			return base.ApplyOption(pargs);
		}
		/// <summary>
		/// Always throws error 131. It is reached only when preservePermissions is true.
		/// </summary>
		private void ApplyPermissions(int i) {
			throw new MailException(131, "Tar permissions are not supported in .NET.");
		}
		/// <summary>
		/// An empty or null path counts as contained. A rooted path, or any ".." segment split on
		/// either slash, is rejected. For example, "a/b" passes, while "a/../b" and "/x" fail.
		/// </summary>
		private static bool IsContainedRelativePath(string path) {
			if (string.IsNullOrEmpty(path)) {
				return true;
			}
			if (Path.IsPathRooted(path)) {
				return false;
			}
			foreach (string part in path.Split('/', '\\')) {
				if (part == "..") {
					return false;
				}
			}
			return true;
		}
		/// <summary>
		/// Extracts entry i, using the raw header in Entries2, so this must run after ReadHeaders
		/// and before FinishOperation clears that list.
		/// </summary>
		protected internal override void ProcessEntry(int i) {
			TarHeader h = (TarHeader)Entries2.GetItem(i);

			// A path leaving the extraction folder is reported as error 113 and the entry is
			// skipped.
			if (!IsContainedRelativePath(((TarItem)Entries.GetItem(i)).GetSourcePath())) {
				ReportError("The entry path points outside of the extraction folder.", 113, i, h.Name);
				return;
			}

			if (h.IsDirectory) {
				FilePath dest = new FilePath(BasePath + ((TarItem)Entries.GetItem(i)).GetSourcePath());
				dest.CreateDirectories();
				if (! dest.IsDirectory()) {
					ThrowError(113, "Failed to create necessary directories.");
				}
			} else if (h.SymlinkTarget.Length > 0) {
				ReportErrorWithPrompt("The current file is a symlink, and extracting symlinked files is not supported on the current platform.", 134, i, h.Name, symlinkAction == 0);
			} else if (h.HardlinkTarget.Length > 0) {
				ReportError("The current file is a hardlink, and extracting hardlinked files is not supported on the current platform.", 135, i, h.Name);
			} else {
				// Reads the entry's data as a slice of the archive stream starting at DataOffset,
				// with Size bytes; the header time in seconds is converted to milliseconds.
				StreamAdapter fin = new SliceStream(ArchiveStream, h.DataOffset, h.Size);
				ExtractFile(((TarItem)Entries.GetItem(i)).GetSourcePath(), ((TarItem)Entries.GetItem(i)).GetEntryName(), fin, h.ModifiedTime * 1000, i);
			}

			if (preservePermissions) {
				ApplyPermissions(i);
			}
		}

		/// <summary>
		/// Drops Entries2, so the next operation that needs raw headers must call ReadHeaders
		/// again.
		/// </summary>
		protected internal override void FinishOperation() {
			if (ArchiveStream != null) {
				ResetStreamState();
			}
			Entries2 = null;
		}

		public string GetTempPath() {
			return tempPath;
		}
		public void SetTempPath(string value) {
			tempPath = value;
		}
		/// <summary>
		/// The default is 0. ProcessEntry passes symlinkAction == 0 to ReportErrorWithPrompt when
		/// it meets a symlink.
		/// </summary>
		public void SetSymlinkAction(int value) {
			symlinkAction = value;
		}
		public int GetSymlinkAction() {
			return symlinkAction;
		}
	}

	/// <summary>
	/// Only forwards its constructors to TarEntry. TarArchive casts every item in Entries to this
	/// type.
	/// </summary>
	internal class TarItem : TarEntry {
		public TarItem() {}
		public TarItem(string filename) : base(filename) {
		}
		public TarItem(string filename, string text) : base(filename, text) {
		}
		public TarItem(string filename, StreamAdapter fin) : base(filename, fin) {
		}
	}

	/// <summary>
	/// The message sink that DecompressToTemp gives to ArchiveWriter2. SendData passes the position
	/// to owner.Seek, and the other sink methods do nothing.
	/// </summary>
	internal class ArchiveProgressRelay : WriterProgressHandler, IMessageSink {
		internal ISeekable owner;
		
		public ArchiveProgressRelay(ISeekable gzipArchiver) {
			owner = gzipArchiver;
		}

		public void SendData(byte[] pData, string status, long pos, int len) {
			if (owner != null) {
				owner.Seek(pos, len);
			}
		}
		public void SetFilters(string[] a, bool[] b) {
		}
		public void ValidateRequest(string a, int b, int c, string d, bool[] e) {
		}
		public void SetAllowed(int a, bool[] b) {
		}
		public void SetDepth(int a) {
		}
	}
	/// <summary>
	/// The message sink that DecompressToTemp gives to Compressor. SendData passes the position to
	/// owner.SetPosition, and the other sink methods do nothing.
	/// </summary>
	internal class CompressorProgressRelay : ProgressHandler, IMessageSink {
		internal IPositionReporter owner;
		
		public CompressorProgressRelay(IPositionReporter tarArchiver) {
			owner = tarArchiver;
		}

		public void SendData(byte[] pData, string status, long pos, int len) {
			if (owner != null) {
				owner.SetPosition(pos, len);
			}
		}
		
		public void SetFilters(string[] a, bool[] b) {
		}
		public void ValidateRequest(string a, int b, int c, string d, bool[] e) {
		}
		public void SetAllowed(int a, bool[] b) {
		}
		public void SetDepth(int a) {
		}
	}
}
