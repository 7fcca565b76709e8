/*
 * Moves one attachment between a file or caller stream and the transfer, counting bytes for
 * progress. Callers set the source or destination first, read or write through ReadData and
 * WriteData, and finish with CloseStreams, which closes only the file streams this class opened
 * unless forced.
 */
using System;
using System.IO;
namespace Asn1Codec {
	class FileAttachment2 : ProgressTracker {

		internal Support.StreamAdapter Destination;
		internal bool WritesToFile;
		internal Support.StreamAdapter Source;
		internal bool ReadsFromFile;
		internal long BytesTransferred;
		internal int SpareCounter;
		internal int MaxLength;
		internal bool IsFinished;
		internal string MimeType = "";
		internal string Encoding = "";
		internal string FileName = "";
		internal string LastModified = "";

		internal FileAttachment2(int maxLength) {
			this.MaxLength = maxLength;
		}

		/// <summary>
		/// A supplied stream wins over the directory. With neither a stream nor both a directory
		/// and a FileName, Destination is left as it was. The path is the directory plus FileName
		/// joined with "/", and an existing file stops with error 613 unless overwrite is true.
		/// </summary>
		public void SetLocalDestination(string directory, Support.StreamAdapter stream, bool overwrite) {
			if (stream != null) {
				this.WritesToFile = false;
				this.Destination = stream;
			} else if (directory != null && directory.Length > 0 && this.FileName != null && this.FileName.Length > 0) {
				this.WritesToFile = true;
				if (!directory.EndsWith("/", StringComparison.Ordinal)) {
					directory += "/";
				}
				if (!overwrite && new Support.FilePath(directory + this.FileName).Exists()) {
					throw new MailException(613, "LocalFile exists and Overwrite is set to False.");
				}
				try {
					this.Destination = Support.StreamAdapter.FromStream(new Support.BufferedReaderAdapter(Support.StreamAdapter.ToStream(new Support.FileSource(directory + this.FileName))));
				} catch (IOException ex) {
					throw new MailException(ex);
				}
			}
		}

		/// <summary>
		/// A stream without a name gets "unnamedfile"; a path sets FileName to its last segment and
		/// LastModified from the file's write time. The total size for progress comes from
		/// whichever source was set.
		/// </summary>
		public void SetSource(string path, Support.StreamAdapter stream, string name) {
			if (stream != null) {
				this.ReadsFromFile = false;
				this.Source = stream;
				if (name != null && name.Length > 0) {
					this.FileName = name;
				} else {
					this.FileName = "unnamedfile";
				}
			} else if (path != null && path.Length > 0) {
				this.ReadsFromFile = true;
				this.Source = Support.StreamAdapter.FromStream(new Support.BufferedReadStream(Support.StreamAdapter.ToStream(new Support.FileReadStream(path))));
				FileInfo info = new FileInfo(path);
				this.FileName = info.Name;
				this.LastModified = DateTimeHelper.FormatDate(info.LastWriteTime, "yyyy'-'MM'-'dd'T'HH':'mm':'ss'Z'");
			}
			if (this.Source != null) {
				this.SetTotalSize(this.Source.GetLength());
			}
		}

		/// <summary>
		/// Bytes are counted even when Destination is null; null or empty data changes nothing.
		/// </summary>
		public void WriteData(byte[] data) {
			if (data != null && data.Length != 0) {
				this.BytesTransferred += (long) data.Length;
				if (this.Destination != null) {
					this.Destination.Write(data);
				}
			}
		}

		public int ReadData(byte[] buffer) {
			int count = this.Source.Read(buffer);
			if (count > 0) {
				this.BytesTransferred += (long) count;
			}
			return count;
		}

		/// <summary>
		/// Caller-supplied streams stay open unless force is true.
		/// </summary>
		public void CloseStreams(bool force) {
			if (this.Destination != null && (this.WritesToFile || force)) {
				this.Destination.Close();
			}
			if (this.Source != null && (this.ReadsFromFile || force)) {
				this.Source.Close();
			}
		}

		public void TryCloseStreams(bool force) {
			
			try {this.CloseStreams(force); } catch (IOException) {}
		}

		/// <summary>
		/// Returns the base class's percentage for BytesTransferred, not a size.
		/// </summary>
		public int GetEncodedSize() {
			return base.GetPercent(this.BytesTransferred);
		}
	}
}
