/*
 * Manages a session's timeouts, interrupts, thread tracking and traffic recording, and provides a
 * buffered byte reader. ScriptedSession keeps wait and interval start times, which ResetSession
 * and RefreshWait restart. WaitFor waits on SyncRoot in short slices and throws either a timeout
 * once the deadline has passed or the pending error that RaiseInterrupt sets and pulses.
 * ApplyOption reports or changes named settings and passes unknown names to the base class. While
 * recording is on, sent and received bytes are escaped and written as expect-style script lines to
 * a file, an in-memory buffer, or both.
 */
using System;
using System.IO;
using System.Text;
using System.Threading;
using Asn1Codec;
using Support;

namespace Asn1Codec
{
	/// <summary>
	/// Pairs a numeric id with an active flag, exposed through accessors.
	/// </summary>
	internal class SessionToken
	{
		internal int Id = 0;
		internal bool Active;

		internal SessionToken(int id)
		{
			this.Id = id;
		}

		public int GetId()
		{
			return this.Id;
		}

		public bool IsActive()
		{
			return this.Active;
		}

		public void SetActive(bool value)
		{
			this.Active = value;
		}
	}

	internal class ScriptedSession : EmptyBytes
	{
		internal const int WaitNone = 0;
		internal const int WaitSingle = 1;
		internal const int WaitAll = 2;
		/// <summary>
		/// These values are also the direction codes in RecordSendCommand: LevelOff (0) marks
		/// server data and LevelBasic (1) marks client data.
		/// </summary>
		internal const int LevelOff = 0;
		internal const int LevelBasic = 1;
		internal const int LevelVerbose = 2;
		internal static string[] LogCategories = new string[] { "CLIENT", "SERVER", "INFO" };

		protected internal SessionToken Token;
		protected internal int TimeoutCount = 0;
		/// <summary>
		/// Start of the current timeout window in milliseconds. A value of 0 means no deadline,
		/// because TimeoutCount was 0 when the window was last set.
		/// </summary>
		protected internal long WaitStart;
		protected internal bool AbsoluteTimeout;
		protected internal int Interval;
		/// <summary>
		/// Start of the current interval, or 0 when Interval is 0.
		/// </summary>
		protected internal long IntervalStart;
		protected internal bool UseDaemonThreads = true;
		private bool useMasterThread = true;
		protected internal int logLevel = 1;
		protected internal System.Threading.Thread CurrentThread;
		/// <summary>
		/// Stack of earlier CurrentThread values, pushed by SetCurrentThread and popped by
		/// RestorePreviousThread.
		/// </summary>
		private Support.ObjectList previousThreads = new Support.ObjectList();
		protected internal bool SynchronizeEvents;
		private bool guiAvailable;
		private bool useCustomAwtEventQueue = true;
		private string recordToFile = "";
		private Support.FileSource recordFile;
		protected internal ByteBuffer RecordToString;
		private string threadCulture = "";
		/// <summary>
		/// Unit for TimeoutCount: 1000 makes the count seconds, and 1 makes it milliseconds.
		/// </summary>
		protected internal int TimeoutInMilliseconds = 1000;
		private string threadUiCulture = "";

		// non-shared constructor for the type
		internal ScriptedSession(System.Object owner)
			: base(owner)
		{
			try
			{
				try
				{
					// GUI availability is taken from whether the constructing thread has a
					// SynchronizationContext. If that check throws, the static default is used
					// instead, and a MailException from either call is ignored.
					SetGuiAvailable(SynchronizationContext.Current != null);
					return;
				}
				catch (System.Exception)
				{
				}
				SetGuiAvailable(defaultGuiAvailable);
			}
			catch (MailException)
			{
			}
		}

		// instance methods

		protected internal void SetUseMasterThread(bool value)
		{
			useMasterThread = value;
		}

		protected internal bool GetUseMasterThread()
		{
			return useMasterThread;
		}

		protected internal void SetSynchronizeEvents(bool value)
		{
			SynchronizeEvents = value;
		}

		protected internal bool GetSynchronizeEvents()
		{
			return SynchronizeEvents;
		}

		public virtual int GetLogLevel()
		{
			return logLevel;
		}

		public virtual void SetLogLevel(int value)
		{
			logLevel = value;
		}

		internal void ApplyMasterThread()
		{
			if (this.useMasterThread)
			{
				this.SetCurrentThread(SystemUtil.GetCurrentThread());
			}
		}

		internal System.Threading.Thread GetCurrentThread()
		{
			return this.CurrentThread;
		}

		/// <summary>
		/// The old thread is pushed only when the thread changes, so repeated calls with the same
		/// thread leave the stack as it is. The first push can store null.
		/// </summary>
		internal void SetCurrentThread(System.Threading.Thread thread)
		{
			if (this.CurrentThread != thread)
			{
				this.previousThreads.Add(this.CurrentThread);
				this.CurrentThread = thread;
			}
		}

		/// <summary>
		/// Pops the most recently replaced thread. With an empty stack, CurrentThread becomes null.
		/// </summary>
		internal virtual void RestorePreviousThread()
		{
			if (this.previousThreads.Count() > 0)
			{
				this.CurrentThread = (System.Threading.Thread) this.previousThreads.GetItem(previousThreads.Count() - 1);
				this.previousThreads.RemoveAt(previousThreads.Count() - 1);
			}
			else
			{
				this.CurrentThread = null;
			}
		}

		public string GetThreadCulture()
		{
			return this.threadCulture;
		}
		public void SetThreadCulture(string value)
		{
			this.threadCulture = value;
		}

		public string GetThreadUiCulture()
		{
			return this.threadUiCulture;
		}
		public void SetThreadUiCulture(string value)
		{
			this.threadUiCulture = value;
		}

		/// <summary>
		/// A query returns the current value as text, with booleans as "True" or "False". A set
		/// applies the new value and returns an empty string.
		/// </summary>
		protected internal override string ApplyOption(PropertyRequest request)
		{
			if (request.Matches("AbsoluteTimeout"))
			{
				if (request.IsQuery())
				{
					return ("" + GetAbsoluteTimeout());
				}
				SetAbsoluteTimeout(request.GetBool());
			}
			else if (request.Matches("UseMasterThread"))
			{
				if (request.IsQuery())
				{
					return ("" + GetUseMasterThread());
				}
				SetUseMasterThread(request.GetBool());
			}
			else if (request.Matches("SynchronizeEvents"))
			{
				if (request.IsQuery())
				{
					return ("" + GetSynchronizeEvents());
				}
				SetSynchronizeEvents(request.GetBool());
			}
			else if (request.Matches("TimeoutInMilliseconds"))
			{
				if (request.IsQuery())
				{
					// Exposed as a boolean: true selects the 1 ms unit and false the 1000 ms unit.
					return ("" + (TimeoutInMilliseconds == 1));
				}
				TimeoutInMilliseconds = request.GetBool() ? 1 : 1000;
			}
			else if (request.Matches("GuiAvailable"))
			{
				if (request.IsQuery())
				{
					return ("" + GetGuiAvailable());
				}
				SetGuiAvailable(request.GetBool());
			}
			else if (request.Matches("RecordToFile"))
			{
				if (request.IsQuery())
				{
					return (GetRecordToFile());
				}
				SetRecordToFile(request.GetValue());
			}
			else if (request.Matches("RecordToString"))
			{
				if (request.IsQuery())
				{
					// Returns the recorded bytes decoded as UTF-8, or an empty string when string
					// recording is off.
					return ((RecordToString != null) ? CodecUtilities.DecodeUtf8Bytes(RecordToString.ToArray()) : "");
				}
				else if (CodecUtilities.EqualsIgnoreCase(request.GetValue(), "on"))
				{
					// "on" in any case starts a new buffer and discards anything recorded so far.
					// Any other value turns string recording off.
					this.RecordToString = new ByteBuffer();
				}
				else
				{
					this.RecordToString = null;
				}
			}
			else if (request.Matches("UseCustomAWTEventQueue"))
			{
				if (request.IsQuery())
				{
					return ("" + GetUseCustomAwtEventQueue());
				}
				SetUseCustomAwtEventQueue(request.GetBool());
			}
			else if (request.Matches("ThreadCulture"))
			{
				if (request.IsQuery())
				{
					return (GetThreadCulture());
				}
				SetThreadCulture(request.GetValue());
			}
			else if (request.Matches("ThreadUICulture"))
			{
				if (request.IsQuery())
				{
					return (GetThreadUiCulture());
				}
				SetThreadUiCulture(request.GetValue());
			}
			else if (request.Matches("UseDaemonThreads"))
			{
				if (request.IsQuery())
				{
					return ("" + UseDaemonThreads);
				}
				UseDaemonThreads = request.GetBool();
			}
			else if (request.Matches("LogLevel"))
			{
				if (request.IsQuery())
				{
					return ("" + GetLogLevel());
				}
				SetLogLevel(request.GetInt());
			}
			else
			{
				return base.ApplyOption(request);
			}
			return "";
		}

		public virtual void SetAbsoluteTimeout(bool value)
		{
			AbsoluteTimeout = value;
		}

		public virtual bool GetAbsoluteTimeout()
		{
			return AbsoluteTimeout;
		}

		public void SetRecordToFile(string value)
		{
			this.recordToFile = value;
		}
		public string GetRecordToFile()
		{
			return this.recordToFile;
		}

		public virtual void SetTimeoutCount(int value)
		{
			lock (SyncRoot)
			{
				// 2147483 × 1000 = 2,147,483,000, which is just under int.MaxValue. With either
				// unit, TimeoutCount * TimeoutInMilliseconds in WaitRemaining therefore stays in
				// int range. PulseAll then wakes any waiters so they see the new count.
				if (value > 2147483)
				{
					value = 2147483;
				}
				this.TimeoutCount = value;
				SystemUtil.PulseAll(SyncRoot);
			}
		}

		public virtual int GetTimeoutCount()
		{
			return TimeoutCount;
		}

		public void SetInterval(int value)
		{
			this.Interval = value;
			// Restarting the interval clock makes a changed interval count from now.
			UpdateIntervalStart();
		}

		public int GetInterval()
		{
			return this.Interval;
		}

		public bool GetUseCustomAwtEventQueue()
		{
			return useCustomAwtEventQueue;
		}

		public void SetUseCustomAwtEventQueue(bool value)
		{
			useCustomAwtEventQueue = value;
		}

		/// <summary>
		/// Under the lock this optionally captures the calling thread as master, restarts the
		/// timeout and interval clocks, and clears any pending error left from earlier.
		/// </summary>
		internal virtual void ResetSession()
		{
			lock (SyncRoot)
			{
				if (this.SynchronizeEvents)
				{
					this.ApplyMasterThread();
				}
				this.UpdateWaitStart();
				this.PendingError = null;
			}
		}

		internal virtual void UpdateWaitStart()
		{
			this.UpdateIntervalStart();
			// When TimeoutCount is 0, WaitStart stays 0, which WaitRemaining and RefreshWait read
			// as no deadline.
			this.WaitStart = TimeoutCount == 0 ? 0 : Support.ArrayUtil.CurrentTimeMillis();
		}

		internal virtual void UpdateIntervalStart()
		{
			this.IntervalStart = Interval == 0 ? 0 : Support.ArrayUtil.CurrentTimeMillis();
		}

		public virtual void Interrupt()
		{
			this.RaiseInterrupt();
		}

		/// <summary>
		/// The pending error is set and SyncRoot pulsed under the lock, which wakes a thread inside
		/// WaitFor; its ThrowPendingError then raises the interrupt.
		/// </summary>
		internal virtual void RaiseInterrupt()
		{
			lock (SyncRoot)
			{
				SetPendingError(new MailException(ErrorInterrupted, "Interrupted."));
				SystemUtil.PulseAll(SyncRoot);
			}
		}

		/// <summary>
		/// The interrupt is raised only for a true request on a session that is not yet disposed.
		/// </summary>
		public override void HandleInterruptRequest(bool interrupt)
		{
			if (interrupt)
			{
				if (!Disposed)
				{
					this.RaiseInterrupt();
				}
			}
		}

		public override void SetGuiAvailable(bool value)
		{
			lock (SyncRoot)
			{
				guiAvailable = value;
			}
		}

		public override bool GetGuiAvailable()
		{
			return guiAvailable;
		}

		/// <summary>
		/// Activity always restarts the interval clock. In relative mode with a deadline running,
		/// it also restarts the timeout window, which moves the deadline forward. With
		/// AbsoluteTimeout, the deadline stays where ResetSession set it.
		/// </summary>
		public virtual void RefreshWait(int value)
		{
			UpdateIntervalStart();
			if (!this.AbsoluteTimeout)
			{
				if (this.WaitStart != 0)
				{
					this.UpdateWaitStart();
				}
			}
		}

		/// <summary>
		/// Although 50 ms is requested, WaitFor waits at most 20 ms per call.
		/// </summary>
		public virtual void WaitBriefly()
		{
			WaitFor(50);
		}

		internal void WaitRemaining()
		{
			// Computes the milliseconds left before the deadline. With WaitStart 10000,
			// TimeoutCount 5 and unit 1000, time 14200 gives 800, while time 15100 gives -100 and
			// WaitFor throws Timeout. With no deadline, 100 is passed, which is still capped at 20
			// ms.
			int timeout = this.WaitStart == 0 ? 100 : (int) (this.WaitStart + TimeoutCount * TimeoutInMilliseconds - Support.ArrayUtil.CurrentTimeMillis());
			WaitFor(timeout);
		}

		/// <summary>
		/// A timeout of exactly 0 does no waiting but still checks for a pending error. A pulse on
		/// SyncRoot ends the wait early.
		/// </summary>
		internal virtual void WaitFor(int timeout)
		{
			lock (SyncRoot)
			{
				if (timeout < 0)
				{
					throw new MailException(201, "Timeout.");
				}
				// check for interrupt flag
				ThrowPendingError();
				// wait in 20ms chunks for activity
				if (timeout > 0)
				{
					SystemUtil.WaitWithTimeout(SyncRoot, timeout > 20 ? 20 : timeout);
				}
				ThrowPendingError();
			}
		}

		internal void StartRecording()
		{
			// Any file from an earlier recording is closed before a new one is opened. An
			// IOException while opening becomes ErrorFileOpen, and the string buffer is emptied
			// but stays enabled.
			StopRecording();
			if (recordToFile.Length > 0)
			{
				try
				{
					recordFile = new Support.FileSource(recordToFile, true, System.IO.FileShare.ReadWrite);
				}
				catch (System.IO.IOException)
				{
					throw new MailException(ErrorFileOpen, "Error opening file specified by RecordToFile.");
				}
			}
			if (RecordToString != null)
			{
				RecordToString.Clear();
			}
		}

		/// <summary>
		/// Close errors are ignored. recordFile is cleared in finally, so later writes skip the
		/// file sink.
		/// </summary>
		internal void StopRecording()
		{
			if (recordFile != null)
			{
				try
				{
					recordFile.Close();
				}
				catch (System.IO.IOException)
				{
				}
				finally
				{
					recordFile = null;
				}
			}
		}

		/// <summary>
		/// Writes go to every active sink. If the file write fails, the exception is thrown before
		/// the string buffer receives that data.
		/// </summary>
		internal void WriteRecording(byte[] data)
		{
			if (recordFile != null)
			{
				try
				{
					recordFile.Write(data);
				}
				catch (System.IO.IOException)
				{
					throw new MailException(ErrorFileWrite, "Error writing recorded data to file.");
				}
			}
			if (RecordToString != null)
			{
				RecordToString.Append(data);
			}
		}

		internal void SendBytes(int direction, byte[] data)
		{
			SendRange(direction, data, 0, data.Length);
		}

		internal void SendRange(int direction, byte[] data, int offset, int length)
		{
			RecordSendCommand(direction, data, offset, length, "");
		}

		internal void RecordSendCommand(int direction, byte[] data, int offset, int length, string text)
		{
			// if not recording, skip this
			if (recordFile != null || RecordToString != null)
			{
				// Empty data together with empty text records nothing.
				if (length > 0 || text.Length > 0)
				{
					// Each call writes one script line between line breaks. Client bytes "USER a"
					// become send -nonewline "USER a", and server bytes use expect -exact instead.
					// The byte range is escaped before the Latin-1 text, and directions other than
					// 0 and 1 record nothing.
					switch (direction)
					{
						case LevelOff:
							// server
							WriteRecording(CodecUtilities.EncodeUtf8Bytes("\r\nexpect -exact \""));
							WriteEscaped(CodecUtilities.SliceBytes(data, offset, length));
							WriteEscaped(CodecUtilities.EncodeLatin1Bytes(text));
							WriteRecording(CodecUtilities.EncodeUtf8Bytes("\"\r\n"));
							break;

						case LevelBasic:
							// client
							WriteRecording(CodecUtilities.EncodeUtf8Bytes("\r\nsend -nonewline \""));
							WriteEscaped(CodecUtilities.SliceBytes(data, offset, length));
							WriteEscaped(CodecUtilities.EncodeLatin1Bytes(text));
							WriteRecording(CodecUtilities.EncodeUtf8Bytes("\"\r\n"));
							break;
					}
				}
			}
		}

		// escape any special characters
		internal void WriteEscaped(byte[] data)
		{
			byte[] b = new byte[1];
			for (int i = 0; i < data.Length; i++)
			{
				// Each byte is treated as a character code from 0 to 255. CR and LF are written
				// raw. Any other byte below 32 or above 122 becomes a backslash and three octal
				// digits, so 233 gives \351 and a tab gives \011.
				char c = (char) data[i];
				switch (c)
				{
					case '\n':
					case '\r':

						break;

					default:

						if (c < 32 || c > 122)
						{
							int code = (data[i]);
							string s = "\\" + ((code >> 6) & 7) + ((code >> 3) & 7) + (code & 7);
							WriteRecording(CodecUtilities.EncodeUtf8Bytes(s));
							// The octal form replaces the byte, so the raw write below is skipped.
							continue;
						}
						break;
				}
				// Backslash, dollar, double quote and square brackets get a leading backslash, so
				// $ is written as \$.
				if (c == '\\' || c == '$' || c == '\"' || c == '{' || c == '}' || c == '[' || c == ']')
				{
					WriteRecording(CodecUtilities.EncodeUtf8Bytes("\\"));
				}
				b[0] = data[i];
				WriteRecording(b);
			}
		}

		private static bool defaultGuiAvailable = true;
	}

	/// <summary>
	/// Reads from the source in blocks into a 64 KB buffer. The unread part lies between position
	/// and count, and a refill happens only when position reaches count.
	/// </summary>
	internal class BufferedStreamReader : StreamAdapter
	{
		private StreamAdapter source;
		private int count;
		private int position;
		private byte[] buffer = new byte[64 * 1024];

		public BufferedStreamReader(StreamAdapter source)
		{
			this.source = source;
		}

		/// <summary>
		/// Can refill from the source. Returns false once a refill yields no bytes.
		/// </summary>
		public bool HasMoreData()
		{
			if (position >= count)
			{
				count = source.Read(buffer);
				position = 0;
			}
			return position < count;
		}

		public override int Available()
		{
			return source.Available();
		}

		/// <summary>
		/// Returns 0 to 255 for a byte. When a refill gives 0 or less, that count is returned
		/// instead, such as -1 at end of data.
		/// </summary>
		public override int ReadByte()
		{
			if (position >= count)
			{
				count = source.Read(buffer);
				position = 0;
			}
			if (count <= 0)
				return count;
			return (buffer[position++] & 0xff);
		}

		public override int Read(byte[] data)
		{
			return ReadRange(data, 0, data.Length);
		}

		/// <summary>
		/// Loops until length bytes are copied, refilling as needed. If the source runs dry
		/// partway, the partial count is returned: 10 buffered bytes and a request for 25 give 10.
		/// If nothing was read at all, the result is -1.
		/// </summary>
		public override int ReadRange(byte[] data, int offset, int length)
		{
			int read = 0;
			while (read < length)
			{
				if (position >= count)
				{
					count = source.Read(buffer);
					position = 0;
				}
				if (count <= 0)
				{
					if (read != 0)
						return read;
					return -1;
				}
				int chunk = System.Math.Min(count - position, length - read);
				ArrayUtil.Copy(buffer, position, data, offset, chunk);
				position += chunk;
				offset += chunk;
				read += chunk;
			}
			return read;
		}

		/// <summary>
		/// Closing passes straight to the source.
		/// </summary>
		public override void Close()
		{
			source.Close();
		}
	}
}
