using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Support;

namespace Asn1Codec
{
	/// <summary>
	/// Runs one command on a remote host over the inherited transport, with a second, accepted
	/// connection that the remote side opens back to a local listener.
	/// </summary>
	internal class ProcessSession : TransferSession
	{
		internal const int BaseErrorCode = 5000;
		public const int AddressInUseCode = 5001;
		public const int BusyCode = 5002;

		private class AcceptedConnection : TcpClientControl
		{
			internal ProcessSession session;

			/// <summary>
			/// The stdin data set before the accept is handed to the new connection as its custom
			/// data.
			/// </summary>
			internal AcceptedConnection(Socket socket, object syncObject, ProcessSession owner) : base(null, socket, syncObject)
			{
				session = owner;
				SetCustomData(session.stdinData);
			}

			public override void RaiseDataIn(byte[] buf, bool forceflush)
			{
				// Data from a connection that has since been replaced or cleared is dropped.
				if (session.connection == this)
				{
					session.OnStdoutData(buf, forceflush);
				}
			}
		}

		private AcceptedConnection connection;
		private object pendingListener;
		private bool headerReceived;
		private int stderrPort;
		private byte[] stdinData = EmptyBytes.Default;
		private ByteBuffer stdoutBuffer = new ByteBuffer();
		private ByteBuffer stderrBuffer = new ByteBuffer();
		private bool stderrEnabled = true;

		internal ProcessSession(object syncObject) : base(null, syncObject)
		{
#pragma warning disable 612, 618
			SetCustomData(stdinData);
#pragma warning restore 612, 618
			transport.SetEnabled(true);
		}

		protected internal override string ApplyOption( PropertyRequest e )
		{
			if (e.Matches("EnableStderr"))
			{
				if (e.IsQuery())
				{
					return IsStderrEnabled() ? "True" : "False";
				}
				SetStderrEnabled(e.GetBool());
			}
			else if (e.Matches("StderrPort"))
			{
				if (e.IsQuery())
				{
					return GetStderrPort().ToString();
				}
				SetStderrPort(e.GetInt());
			}
			else if (e.Matches("MaxStdOut"))
			{
				if (e.IsQuery())
				{
					return GetMaxStdOut().ToString();
				}
				SetMaxStdOut(e.GetInt());
			}
			else if (e.Matches("MaxStdErr"))
			{
				if (e.IsQuery())
				{
					return GetMaxStdErr().ToString();
				}
				SetMaxStdErr(e.GetInt());
			}
			else
			{
			       return base.ApplyOption(e);
			}
			return "";
		}

		internal void ClearCommand()
		{
			StartCommand(null);
		}

		internal void SetCommand(string cmdLine)
		{
			StartCommand(cmdLine);
		}

		protected internal string command = "";

		internal void WriteStdin(byte[] val)
		{
			WriteRawStdin(val);
		}

		protected internal int maxStdOutBytes = -1;

		public int GetMaxStdOut()
		{
			return maxStdOutBytes;
		}

		public void SetMaxStdOut(int val)
		{
			maxStdOutBytes = val;
		}

		protected internal int maxStdErrBytes = -1;

		public int GetMaxStdErr()
		{
			return maxStdErrBytes;
		}

		public void SetMaxStdErr(int val)
		{
			maxStdErrBytes = val;
		}

		private void OnAccept(IAsyncResult result)
		{
			try
			{
				ProbeSocket listener = (ProbeSocket)result.AsyncState;
				Socket accepted = listener.EndAccept(result);
				// Only the listener opened by the latest RunCommand may install a connection; an
				// accept from an older or interrupted run is ignored, since RaiseInterrupt clears
				// pendingListener.
				lock (syncRoot)
				{
					if (pendingListener == result.AsyncState)
					{
						connection = new AcceptedConnection(accepted, syncRoot, this);
						try
						{
							connection.ConnectInternal(true);
						}
						catch (MailException)
						{
						}
					}
				}
				// The listener is closed after one accept, used or not.
				listener.Close();

			}
			catch (IOException)
			{
			}
		}

		internal void SetStderrEnabled(bool val)
		{
			stderrEnabled = val;
			// Disabling stderr also forgets any fixed port, so the next run scans again if it is
			// re-enabled.
			if (stderrEnabled == false) stderrPort = 0;
		}

		internal bool IsStderrEnabled()
		{
			return stderrEnabled;
		}

		internal void SetStderrPort(int val)
		{
			stderrPort = val;
		}

		internal int GetStderrPort()
		{
			return stderrPort;
		}

		public byte[] GetStderrBytes()
		{
			return stderrBuffer.ToArray();
		}

		public byte[] GetStdoutBytes()
		{
			return stdoutBuffer.ToArray();
		}

		public bool IsIdle()
		{
			return !IsConnected2();
		}

		private ProbeSocket OpenListener()
		{
			ProbeSocket listener;
			// A positive port is used as given and fails outright if it is taken; zero or less
			// scans upward from 512 until maxPort, taking the first port that binds.
			if (stderrPort > 0)
			{
				try
				{
					listener = CreateListener(stderrPort);
				}
				catch (Exception)
				{
					throw new MailException(AddressInUseCode, "All address are currently in use.");
				}
			}
			else
			{
				stderrPort = 512;
				while (true)
				{
					if (stderrPort >= maxPort)
					{
						throw new MailException(AddressInUseCode, "All address are currently in use.");
					}
					try
					{
						listener = CreateListener(stderrPort);
					}
					catch (Exception)
					{
						// The scan writes into stderrPort so the chosen port is the one sent in
						// the request header; RunCommand restores the caller's value afterwards.
						++stderrPort;
						continue;
					}
					break;
				}
			}
			return listener;
		}

		private ProbeSocket CreateListener(int port)
		{
			string addr = GetLocalHost();
			if (addr == null || addr.Length == 0)
			{
				addr = Dns.GetHostName();
			}
			ProbeSocket socket;
			try
			{
				// If binding to the local host name fails, the socket is opened on the port alone.
				socket = new ProbeSocket(port, 10, addr);
			}
			catch (Exception)
			{
				socket = new ProbeSocket(port);
			}
			try
			{
				// The accept callback receives the listener itself as its state, which is how
				// OnAccept matches it against pendingListener.
				socket.BeginAccept(new AsyncCallback(this.OnAccept), socket);
				socket.Listen(100);
			}
			catch (Exception ex)
			{
				socket.Close();
				throw ex;
			}
			return socket;
		}

		internal override void RaiseInterrupt()
		{
			lock (syncRoot)
			{
				base.RaiseInterrupt();
				if (connection != null)
				{
					try
					{
						connection.DisconnectInternal(false, false);
						connection = null;
					}
					catch (MailException) { }
				}
				command = "";
				stderrPort = 0;
				pendingListener = null;
			}
		}

		internal string GetCommand()
		{
			return command;
		}

		internal void StartCommand(string cmdLine)
		{
			RunCommand(cmdLine, false);
		}

		internal void RunCommand(string cmdLine, bool detach)
		{
			lock (syncRoot)
			{
				// An empty or null command line acts as a cancel instead of a run.
				if (cmdLine == null || cmdLine.Length == 0)
				{
					RaiseInterrupt();
					return;
				}
				else if (IsConnected2())
				{
					throw new MailException(BusyCode, "Busy performing other action.");
				}
				ResetSession();
				RestorePreviousThread();
				command = cmdLine;
				headerReceived = false;
				statusMessage = "";
				// Kept so an automatically chosen listener port is not left in stderrPort after
				// this run.
				int savedPort = stderrPort;
				stdoutBuffer.Clear();
				stderrBuffer.Clear();
				try
				{
					DisconnectInternal(true, true);
					if (stderrEnabled)
					{
						ProbeSocket listener = OpenListener();
						pendingListener = listener;
					}
					SetAutoRead(true);
					// Request header is four NUL-terminated fields: listener port, arguments,
					// working directory, command. With stderr disabled the port field is 0.
					SendString(stderrPort + "\0" + arguments + "\0" + workingDirectory + "\0" + cmdLine + "\0");
					if (detach)
					{
						// In detached mode the output is drained and the command cleared before
						// returning.
						Drain();
						command = "";
						return;
					}
				}
				catch (MailException ex)
				{
					ReportException(ex);
				}
				finally
				{
					lock (syncRoot)
					{
						stderrPort = savedPort;
						if (lastError != null)
						{
							// Error 201 also tears down the session before the pending error is
							// raised.
							if (lastError.ErrorCode() == 201)
							{
								RaiseInterrupt();
							}
							RaisePendingError();
						}
					}
				}
			}
		}

		protected internal string arguments = "";
		
		internal string GetArguments()
		{
			return arguments;
		}

		internal void SetArguments(string val)
		{
			arguments = val != null ? val : "";
		}

		protected internal string workingDirectory = "";
		
		internal string GetWorkingDirectory()
		{
			return workingDirectory;
		}

		internal void SetWorkingDirectory(string val)
		{
			workingDirectory = val != null ? val : "";
		}

		internal void WriteRawStdin(byte[] val)
		{
			SendBytesChecked(val);
		}

		internal void WriteStdinRange(byte[] buffer, int start, int length)
		{
			WriteBytes(buffer, start, length);
		}

		protected internal string statusMessage = "";

		internal string GetStatusMessage()
		{
			return statusMessage;
		}

		internal byte[] GetStdinData()
		{
			return stdinData;
		}

		internal void SetStdinData(byte[] val)
		{
			// A null array becomes an empty one; otherwise the whole array is copied.
			SetStdinRange(val, 0, val == null ? 0 : val.Length);
		}

		internal void SetStdinRange(byte[] val, int start, int len)
		{
			lock (syncRoot)
			{
				if (val == null)
				{
					stdinData = EmptyBytes.None;
				}
				else
				{
					// A copy is kept, so later changes to the caller's array do not reach the
					// session.
					stdinData = new byte[len];
					Array.Copy(val, start, stdinData, 0, len);
				}
				if (connection != null)
				{
#pragma warning disable 612, 618
					connection.SetCustomData(stdinData);
#pragma warning restore 612, 618
				}
			}
		}

		public override void RaiseDataIn(byte[] data, bool forceflush)
		{
			// The first block of a run carries a one-byte status flag ahead of the data. The flag
			// is stripped, and a nonzero flag turns the rest of that block into statusMessage.
			if (!headerReceived)
			{
				headerReceived = true;
				int dcount = data.Length;
				if (dcount > 0)
				{
					byte[] odata = data;
					data = new byte[dcount - 1];
					Array.Copy(odata, 1, data, 0, dcount - 1);
					if (odata[0] != 0)
					{
						statusMessage = CodecUtilities.DecodeUtf8Bytes(data);
					}
				}
			}
			base.RaiseDataIn(data, forceflush);
			// A limit of -1 means unbounded and 0 means nothing is kept. For example, a limit of
			// 100 with 90 bytes held keeps only 10 of an incoming 25.
			if (maxStdOutBytes != 0)
			{
				int bytesToAdd = data.Length;
				if (maxStdOutBytes != -1)
				{
					bytesToAdd = Math.Min(data.Length, maxStdOutBytes - stderrBuffer.GetLength());
				}
				stderrBuffer.Append(data, 0, bytesToAdd);
				if (forceflush)
				{
					byte[] pending = GetCustomData();
					bytesToAdd = pending.Length;
					if (maxStdOutBytes != -1)
					{
						bytesToAdd = Math.Min(pending.Length, maxStdOutBytes - stderrBuffer.GetLength());
					}
					stderrBuffer.Append(pending, 0, bytesToAdd);
				}
			}
			OnDataComplete(data, forceflush);
			SetAutoRead(true);
		}

		/// <summary>
		/// Data from the accepted connection. Its buffer is capped by maxStdErrBytes, with -1
		/// meaning unbounded and 0 meaning nothing is kept.
		/// </summary>
		public virtual void OnStdoutData(byte[] data, bool forceflush)
		{
			if (maxStdErrBytes != 0)
			{
				int bytesToAdd = data.Length;
				if (maxStdErrBytes != -1)
				{
					bytesToAdd = Math.Min(data.Length, maxStdErrBytes - stdoutBuffer.GetLength());
				}
				stdoutBuffer.Append(data, 0, bytesToAdd);
				if (forceflush)
				{
					bytesToAdd = stdinData.Length;
					if (maxStdErrBytes != -1)
					{
						bytesToAdd = Math.Min(stdinData.Length, maxStdErrBytes - stdoutBuffer.GetLength());
					}
					stdoutBuffer.Append(stdinData, 0, bytesToAdd);
				}
			}
		}

		public virtual void OnDataComplete(byte[] data, bool forceflush)
		{
		}

		protected static string NulText = "\0";
		protected static byte[] NulTextBytes = CodecUtilities.EncodeUtf8Bytes(NulText);

	}
}
