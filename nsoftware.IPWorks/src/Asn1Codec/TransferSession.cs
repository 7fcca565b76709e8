/*
 * Runs a line-based TCP exchange: commands go out as text, and replies collect in ReceiveBuffer
 * until the delimiter from GetCustomData appears, when the text before it becomes ResponseText.
 * RaiseDataIn takes incoming data while auto-read is on; ReceiveResponse turns auto-read on and
 * waits until ResponseText is filled, and RaiseDataIn turns auto-read off again once a reply is
 * complete. Uploads come from UploadStream or the file named by FileName and pass through
 * WriteData to the socket or to a target stream. Downloads go through OpenLocalFile, WriteChunkTo
 * and CloseOutputs into LocalStream or the file at FilePath.
 */
using System;
using System.IO;
using System.Net.Sockets;
using System.Globalization;
using System.Security.Cryptography;

using Support;

namespace Asn1Codec
{
	internal partial class TransferSession:TcpClientControl
	{	protected internal const int ModeDefault = 0;
		/// <summary>
		/// In WriteData, mode 1 writes to a target stream without calling ReportBytes, so byte
		/// counts and OnData skip it.
		/// </summary>
		protected internal const int ModeRaw = 1;
		protected internal string ResponseText;
		protected internal StreamAdapter UploadStream;
		/// <summary>
		/// Chooses what OpenLocalFile does when the file can't be opened: 0 throws, 1 raises the
		/// error and goes on, and any other value drops it.
		/// </summary>
		protected internal int ErrorAction;
		protected internal StreamAdapter LocalStream;
		/// <summary>
		/// Holds the open download file between OpenLocalFile and CloseOutputs; while it is null,
		/// WriteChunkTo writes nothing to disk.
		/// </summary>
		private FileStreamOpener fileWriter;
		protected internal int RetryCount;
		internal long BytesTransferred;
		internal int DefaultMode;
		protected internal ByteBuffer ReceiveBuffer = new ByteBuffer();
		protected internal string FileName = "";
		protected internal string FilePath = "";
		protected internal ProgressTracker[] ProgressTrackers = new ProgressTracker[] { new ProgressTracker(), new ProgressTracker() };
		internal TransferSession(object owner, object options)
			: this(owner, null, options)
		{
		}

		internal TransferSession(object owner, Socket socket, object options)
			: base(owner, socket, options)
		{
			// Sets a timeout count of 60, and sets events to be raised synchronously.
			SetTimeoutCount(60);
			SetSynchronizeEvents(true);
		}

		internal static string DeriveToken(string source, string key)
		{
			return CodecUtilities.GetHeaderValue(source, key);
		}

		internal override void UpdateState()
		{
			// A mode of 0 is resolved from the port: 2 when the remote port equals DefaultMode,
			// otherwise 1.
			sslModeResolved = GetSslMode();
			if (sslModeResolved == 0)
			{
				sslModeResolved = ((GetRemotePort() == DefaultMode) ? 2 : 1);
			}
		}

		public int GetRetryCount()
		{
			return RetryCount;
		}

		public virtual void SetRetryCount(int value)
		{
			RetryCount = value;
		}

		public string GetResponse()
		{
			if (ResponseText == null)
			{
				return "";
			}
			return ResponseText;
		}

		public virtual string GetFilePath()
		{
			return FilePath;
		}

		/// <summary>
		/// A non-empty path clears LocalStream, so the file wins. Setting a stream later does not
		/// clear the path, and WriteChunkTo then uses the stream first.
		/// </summary>
		public virtual void SetFilePath(string value)
		{
			FilePath = CodecUtilities.NullToEmptyString(value);
			if (FilePath.Length != 0)
			{
				LocalStream = null;
			}
		}

		public StreamAdapter GetLocalStream()
		{
			return LocalStream;
		}

		public void SetLocalStream(StreamAdapter value)
		{
			LocalStream = value;
		}

		public string GetFileName()
		{
			return FileName;
		}

		/// <summary>
		/// A non-empty name clears UploadStream, so SendFileTo reads the named file instead of a
		/// stream set earlier.
		/// </summary>
		public void SetFileName(string value)
		{
			FileName = CodecUtilities.NullToEmptyString(value);
			if (FileName.Length != 0)
			{
				UploadStream = null;
			}
		}

		public StreamAdapter GetUploadStream()
		{
			return UploadStream;
		}

		public virtual void SetUploadStream(StreamAdapter value)
		{
			UploadStream = value;
		}

		internal override void ResetSession()
		{
			base.ResetSession();
			SessionState = 1;
		}

		internal void SendAndReceive(byte[] data)
		{
			SendData(data, 1);
			ReceiveResponse();
		}

		internal void SendCommand(string command, string terminator)
		{
			SendLine(command, null, terminator);
		}

		/// <summary>
		/// The argument is joined with one space only when it is non-empty. A null command sends
		/// nothing but still waits for a reply, which can read an unprompted greeting.
		/// </summary>
		internal void SendLine(string command, string argument, string terminator)
		{
			if (command != null)
			{
				if (argument != null && argument.Length > 0)
				{
					command = command + " " + argument;
				}
				SendString(command + terminator);
			}
			ReceiveResponse();
		}

		internal void SendText(string text, int mode)
		{
			SendData(TextEncoder.GetBytes(text), mode);
		}

		internal void SendString(string text)
		{
			SendStringTo(text, null);
		}

		internal void SendStringTo(string text, StreamAdapter target)
		{
			SendDataTo(TextEncoder.GetBytes(text), 1, target);
		}

		internal void SendRaw2(byte[] data)
		{
			SendData(data, 1);
		}

		internal override void SendData(byte[] data, int mode)
		{
			WriteData(data, 0, data.Length, mode, null);
		}

		internal void SendDataTo(byte[] data, int mode, StreamAdapter target)
		{
			WriteData(data, 0, data.Length, mode, target);
		}

		/// <summary>
		/// With a target, the bytes go to that stream and never reach the socket. Count bytes from
		/// offset are written, and an IOException becomes a MailException with WriteErrorCode.
		/// </summary>
		internal void WriteData(byte[] data, int offset, int count, int mode, StreamAdapter target)
		{
			if (target != null)
			{
				try
				{
					target.Write(data, offset, count);
					if (mode != 1)
					{
						ReportBytes(count, data);
					}
					return;
				}
				catch (IOException ex)
				{
					throw new MailException(WriteErrorCode, ex.Message);
				}
			}
			SendRange(data, offset, count, mode);
		}

		internal virtual void Disconnect2()
		{
			lock (SyncRoot)
			{
				// The session is torn down only when IsConnected2 reports false. Teardown turns
				// off auto-read and empties ReceiveBuffer before DisconnectInternal, so no stale
				// reply survives.
				if (IsConnected2())
				{
					return;
				}
				SetAutoRead(false);
				ReceiveBuffer.Clear();
				DisconnectInternal(true, true);
			}
		}

		internal void Drain()
		{
			lock (SyncRoot)
			{
				// Keeps reading and waiting until IsConnected2 turns false.
				SetAutoRead(true);
				do
				{
					WaitRemaining();
				}
				while (IsConnected2());
			}
		}

		protected internal static string TrimToHeader(string value)
		{
			if (value == null || value.Length == 0)
			{
				return "";
			}
			// Adds a blank line so a terminator always exists. A trailing lone CR is completed
			// with "\n\r\n". For "A: 1\r\nB: 2", the first "\r\n\r\n" is found at 10 and "A:
			// 1\r\nB: 2\r\n" is returned, keeping the final CRLF.
			string text = (value.EndsWith("\r", StringComparison.Ordinal) ? (value + "\n\r\n") : (value + "\r\n\r\n"));
			int num = text.IndexOf("\r\n\r\n", StringComparison.Ordinal);
			return CodecUtilities.SubstringRange(text, 0, num + 2);
		}

		internal byte[] ComputeHmacMd5(byte[] challenge, string user, string password)
		{
			// Decodes the challenge with the codec set to format 1 and no line breaks. The
			// HMAC-MD5, keyed with the UTF-8 password, is then computed over the decoded bytes.
			ByteStream encoder = new ByteStream(null, SyncRoot);
			encoder.SetFormat(1);
			encoder.SetLineBreaks(false);
			encoder.SetInput(challenge);
			encoder.Decode();
			try
			{
				KeyedHashAlgorithm hmac = CryptoHelper.CreateKeyedHashAlgorithm("hmacmd5");
				CryptoHelper.SetKeyedHashKey(hmac, CodecUtilities.EncodeUtf8Bytes(password));
				byte[] hash = hmac.ComputeHash(encoder.GetOutput());
				string digest = "";
				// Each hash byte becomes two lowercase hex digits, left-padded with 0, so a
				// 16-byte MD5 gives 32 characters.
				for (int i = 0; i < hash.Length; i++)
				{
					string hex = CodecUtilities.FormatHexUpper(hash[i] & 0xFF).ToLower(CultureInfo.InvariantCulture);
					digest += ((hex.Length == 1) ? ("0" + hex) : hex);
				}
				// The reply is the user name, a space and the hex digest, encoded with the same
				// codec settings as the decoded challenge.
				encoder.SetDecodedData(CodecUtilities.EncodeUtf8Bytes(user + " " + digest));
				encoder.Encode();
			}
			catch (InvalidPaddingException ex)
			{
				throw new MailException(ex.Message);
			}
			return encoder.GetEncodedData();
		}

		protected internal bool HasTarget()
		{
			return LocalStream != null || FilePath.Length != 0;
		}

		/// <summary>
		/// Returns the number of bytes left to upload. An empty in-memory stream whose adapter
		/// reports a positive length uses the adapter's length. An IOException falls back to the
		/// adapter length, and any other failure gives 0.
		/// </summary>
		protected internal long GetUploadSize()
		{
			if (UploadStream != null)
			{
				try
				{
					try
					{
						Stream stream = UploadStream.BaseStream;
						if (stream.Length == 0 && stream.Position == 0 && stream is MemoryStream && UploadStream.GetLength() > 0)
						{
							return UploadStream.GetLength();
						}
						return stream.Length - stream.Position;
					}
					catch (IOException)
					{
					}
					return UploadStream.GetLength();
				}
				catch (Exception)
				{
					return 0L;
				}
			}
			// A named file that doesn't exist is an error here, before any transfer starts.
			if (FileName != null && FileName.Length > 0)
			{
				Support.FilePath file = new Support.FilePath(FileName);
				if (!file.Exists())
				{
					throw new MailException(FileErrorCode, "Specified file does not exist.");
				}
				return file.Length;
			}
			return 0L;
		}

		protected internal virtual void OpenLocalFile(long offset)
		{
			try
			{
				// Offset 0 means a fresh download, so an existing file is deleted. A positive
				// offset resumes: the file is cut to offset bytes and writing starts there.
				if (offset == 0)
				{
					Support.FilePath file = new Support.FilePath(FilePath);
					if (file.Exists())
					{
						file.Delete();
					}
				}
				fileWriter = new FileStreamOpener(FilePath, "w");
				fileWriter.SetLength(offset);
				if (offset > 0)
				{
					fileWriter.Seek(offset);
				}
				return;
			}
			catch (IOException)
			{
				MailException error = new MailException(WriteErrorCode, "Cannot open/write file \"" + FilePath + "\".");
				switch (ErrorAction)
				{
				case 0:
					throw error;
				case 1:
					RaiseError(error);
					break;
				}
			}
		}

		protected internal void WriteChunk(byte[] data, byte[] suffix)
		{
			WriteChunkTo(data, 0, data.Length, suffix);
		}

		/// <summary>
		/// LocalStream takes priority over the file writer. The suffix is written after the data
		/// only when non-empty, so it must not be null. On a write failure, outputs are closed
		/// before the error is thrown.
		/// </summary>
		protected internal void WriteChunkTo(byte[] data, int offset, int count, byte[] suffix)
		{
			if (LocalStream != null)
			{
				try
				{
					LocalStream.Write(data, offset, count);
					if (suffix.Length != 0)
					{
						LocalStream.WriteBytes(suffix);
					}
					return;
				}
				catch (IOException)
				{
					CloseOutputs();
					throw new MailException(WriteErrorCode, "Cannot write to local stream.");
				}
			}
			if (fileWriter == null)
			{
				return;
			}
			try
			{
				fileWriter.Write(data, offset, count);
				if (suffix.Length != 0)
				{
					fileWriter.WriteBytes(suffix);
				}
			}
			catch (IOException)
			{
				CloseOutputs();
				throw new MailException(WriteErrorCode, "Cannot write file \"" + FilePath + "\".");
			}
		}

		protected internal void CloseOutputs()
		{
			// A caller's stream is closed only when close-after-transfer is set. The file writer
			// is always closed, and close errors are ignored.
			if (LocalStream != null && GetCloseStreamAfterTransfer())
			{
				try
				{
					LocalStream.Close();
				}
				catch (IOException)
				{
				}
				finally
				{
					LocalStream = null;
				}
			}
			if (fileWriter == null)
			{
				return;
			}
			try
			{
				fileWriter.Close();
			}
			catch (IOException)
			{
			}
			finally
			{
				fileWriter = null;
			}
		}

		protected internal void SendFile(string fileName, int mode, int format, bool append)
		{
			SendFileTo(fileName, mode, format, append, null);
		}

		protected internal void SendFileTo(string fileName, int mode, int format, bool append, StreamAdapter target)
		{
			// A set UploadStream is sent as it is; otherwise the named file is opened.
			if (UploadStream == null)
			{
				OpenAndSendFile(fileName, mode, format, append, target);
			}
			else
			{
				SendStreamTo(UploadStream, mode, format, append, target);
			}
		}

		protected internal void SendFileData(string fileName, int mode, int format, bool append)
		{
			OpenAndSendFile(fileName, mode, format, append, null);
		}

		protected internal void OpenAndSendFile(string fileName, int mode, int format, bool append, StreamAdapter target)
		{
			StreamAdapter source = null;
			try
			{
				// The file is read through a buffered stream. Format 1 wraps it in a
				// DotStuffingReader, which changes the bytes on their way out.
				source = StreamAdapter.FromStream(new BufferedReadStream(StreamAdapter.FromStream(new FileReadStream(fileName))));
				if (format == 1)
				{
					source = new DotStuffingReader(source);
				}
				SendStreamTo(source, mode, format, append, target);
			}
			catch (IOException)
			{
				throw new MailException(FileErrorCode, "Cannot open file \"" + fileName + "\".");
			}
			finally
			{
				try
				{
					// If opening failed, source is still null here, and the catch below absorbs
					// that too.
					source.Close();
				}
				catch (Exception)
				{
				}
			}
		}

		protected internal void SendStream(StreamAdapter source, int mode, int format, bool append)
		{
			SendStreamTo(source, mode, format, append, null);
		}

		protected internal void SendStreamTo(StreamAdapter source, int mode, int format, bool append, StreamAdapter target)
		{
			try
			{
				CopyStream(source, mode, target);
			}
			finally
			{
				// The source is closed when there is no UploadStream, so it was opened here or
				// passed in directly, or when close-after-transfer is set.
				if (UploadStream == null || GetCloseStreamAfterTransfer())
				{
					try
					{
						source.Close();
					}
					catch (Exception)
					{
					}
				}
			}
		}

		private void CopyStream(StreamAdapter source, int mode, StreamAdapter target)
		{
			// The chunk size is the output buffer size, or 65536 when that is 0.
			byte[] buffer = new byte[(GetOutBufferSize() == 0) ? 65536 : GetOutBufferSize()];
			while (true)
			{
				int read;
				try
				{
					read = source.Read(buffer, 0, buffer.Length);
				}
				catch (IOException ex)
				{
					throw new MailException(ReadErrorCode, ex.Message);
				}
				// End of input is signalled by -1, not 0.
				if (read == -1)
				{
					break;
				}
				WriteData(buffer, 0, read, mode, target);
			}
		}

		internal bool TryReceive()
		{
			return TryReadBuffer(true);
		}

		internal bool TryReadBuffer(bool consume)
		{
			int index = -1;
			int delimiterLength = 0;
			// An empty delimiter never matches, so no reply can be taken from the buffer.
			byte[] delimiter = GetCustomData();
			if (delimiter.Length != 0)
			{
				index = ReceiveBuffer.Find(delimiter);
				delimiterLength = delimiter.Length;
			}
			// Example: buffer "250 OK\r\nX" with delimiter "\r\n" gives index 6 and ResponseText
			// "250 OK", and removes 8 bytes, leaving "X". With consume false, only the match is
			// reported.
			if (index != -1 && consume)
			{
				byte[] buffered = ReceiveBuffer.ToArray();
				ResponseText = DecodeResponse(buffered, 0, index);
				ReceiveBuffer.RemoveRange(0, index + delimiterLength);
			}
			return index != -1;
		}

		internal virtual void ReceiveResponse()
		{
			ClearLastError();
			ResponseText = null;
			// A reply already buffered from an earlier read is used without waiting on the socket.
			if (ReceiveBuffer.GetLength() > 0 && TryReceive())
			{
				return;
			}
			SetAutoRead(true);
			WaitFor(0);
			// Keeps waiting until RaiseDataIn sets ResponseText. A closed connection throws the
			// last error, or "Connection closed." if there is none.
			while (ResponseText == null)
			{
				if (!IsConnected2())
				{
					throw (LastError == null) ? new MailException(ConnectionClosedCode, "Connection closed.") : LastError;
				}
				WaitRemaining();
			}
		}

		/// <summary>
		/// Waits once and then stops auto-read, so ResponseText may still be null when this
		/// returns.
		/// </summary>
		internal virtual void ReceiveResponseOnce()
		{
			lock (SyncRoot)
			{
				ClearLastError();
				ResponseText = null;
				if (ReceiveBuffer.GetLength() <= 0 || !TryReceive())
				{
					SetAutoRead(true);
					WaitRemaining();
					SetAutoRead(false);
				}
			}
		}

		protected internal virtual string DecodeResponse(byte[] data, int offset, int count)
		{
			return CodecUtilities.DecodeLatin1Range(data, offset, count);
		}

		public override void RaiseDataIn(byte[] data, bool complete)
		{
			// A complete chunk with nothing buffered becomes the reply whole, with no delimiter
			// search. Otherwise a complete chunk gets the delimiter appended so TryReceive can end
			// it.
			if (ReceiveBuffer.GetLength() == 0 && complete)
			{
				ResponseText = DecodeResponse(data, 0, data.Length);
			}
			else
			{
				ReceiveBuffer.Append(data);
				if (complete)
				{
					ReceiveBuffer.AppendString(CodecUtilities.DecodeUtf8Bytes(GetCustomData()));
				}
				if (!TryReceive())
				{
					return;
				}
			}
			// Turning off auto-read once a reply exists makes ReceiveResponse's wait loop stop
			// reading further data.
			SetAutoRead(false);
		}

		public override void ReportBytes(int count, byte[] data)
		{
			// Counting stops once an error is recorded. OnData gets the running total, not the
			// chunk size.
			if (LastError == null)
			{
				BytesTransferred += count;
				OnData(0, BytesTransferred, data);
			}
		}

		internal static int ComputePercent(long done, long total)
		{
			// Returns -1 when done exceeds total; for example, 50 of 200 gives 25, truncated
			// toward zero.
			if (done > total)
			{
				return -1;
			}
			return (int)(done * 100 / total);
		}

		public override void OnStatus(int code, string text)
		{
		}

		public virtual void OnMessage(int code, string text)
		{
		}

		public virtual void OnProgress(int percent)
		{
		}

		public virtual void OnBlockReceived(int kind, long position, byte[] buffer, int offset, int count)
		{
			// Passes only the count bytes at offset as a new array.
			OnData(kind, position, CodecUtilities.SliceBytes(buffer, offset, count));
		}

		public virtual void OnData(int kind, long position, byte[] data)
		{
		}

		public virtual void OnFinished(int code)
		{
		}

		/// <summary>
		/// Single Latin-1 byte constants for a space and a dash.
		/// </summary>
		protected internal static byte[] SpaceBytes = CodecUtilities.EncodeLatin1Bytes(" ");
		protected internal static byte[] DashBytes = CodecUtilities.EncodeLatin1Bytes("-");
	}

	/// <summary>
	/// Turns a byte count into a percentage of a stored total size.
	/// </summary>
	internal class ProgressTracker
	{
		public void SetTotalSize(long size)
		{
			TotalSize = size;
		}

		public void Reset()
		{
			TotalSize = 0L;
			percent = -1;
		}

		internal int GetPercent(long done)
		{
			// Recalculates only when both values are positive; otherwise the last percentage is
			// kept, -1 after Reset. For example, 100 of 400 gives 25.
			if (TotalSize > 0 && done > 0)
			{
				percent = (int)(100 * done / TotalSize);
			}
			return percent;
		}

		internal long TotalSize;
		private int percent = -1;
		internal long Total { get { return TotalSize; } set { TotalSize = value; } }
	}
}
