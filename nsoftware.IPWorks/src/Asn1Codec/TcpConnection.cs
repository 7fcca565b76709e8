/*
 * Client side of a TCP connection built on BufferedSocketBase. SetRemoteHost and SetLocalHost turn
 * a literal IP into an address directly, or run a DNS lookup on a background task while the caller
 * waits. StartConnect then creates or adopts a socket, and ConnectWorker binds and connects it on
 * a task. CompleteConnect applies the stored options and reports success or failure. Receiving is
 * driven by Close, which posts ReceiveAsync calls that complete in OnReceiveCompleted, while
 * SendCore loops over Send and hands would-block waits to WaitForWritable. Lookup tokens and
 * socket identity checks let background work that belongs to an earlier host or socket exit
 * without touching current state.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Support;

namespace Asn1Codec
{
	/// <summary>
	/// TCP client connection: resolves RemoteHost and LocalHost, binds and connects on a background
	/// task, applies socket options once connected, and sends in blocking or non-blocking mode.
	/// Every field that the callbacks touch is guarded by SyncRoot.
	/// </summary>
	internal class TcpConnection : BufferedSocketBase, IConfigurationBag
	{
		/// <summary>
		/// Identity of the current remote lookup; ResolveRemoteHost does nothing unless the token
		/// it was given is still this object.
		/// </summary>
		private object remoteLookupToken = null;
		private IPAddress remoteAddress;
		private object localLookupToken = null;
		private IPAddress localAddress;
		private int remotePort;
		/// <summary>
		/// Set together with ipVersion: ipVersion 0 means IPv4, 1 means IPv6, and 2 lets the
		/// resolved remote address decide useIPv6.
		/// </summary>
		private bool useIPv6;
		private int ipVersion;
		private int localPort;
		/// <summary>
		/// Seconds passed to LingerOption; 0 with lingering enabled turns SO_LINGER off rather than
		/// lingering for zero seconds.
		/// </summary>
		private int lingerTime;
		private bool debug;
		private bool keepAlive;
		/// <summary>
		/// Time and interval for the KeepAliveValues control, in the milliseconds it takes; 0
		/// selects 7200000 and 1000 in SetKeepAlive.
		/// </summary>
		private int keepAliveTime;
		private int keepAliveInterval;
		/// <summary>
		/// True from the start of ConnectWorker until CompleteConnect; ResetState skips the
		/// shutdown calls on a socket that is still connecting.
		/// </summary>
		private bool connecting;
		/// <summary>
		/// Reused for every receive while its UserToken is the current socket; EnsureReceiveArgs
		/// replaces it when the socket changes.
		/// </summary>
		private SocketAsyncEventArgs receiveArgs = null;
		private string remoteHost = "";
		private string localHost = "";
		/// <summary>
		/// Receive buffer defaults to 65536 bytes when PlatformInfo.OsMajorVersion() is below 6, otherwise
		/// 1048576.
		/// </summary>
		private int recvBufferSize = (PlatformInfo.GetOsMajorVersion() < 6) ? 65536 : 1048576;
		/// <summary>
		/// Same OS-version split as the receive size: 65536 bytes below 6, otherwise 262144.
		/// </summary>
		private int sendBufferSize = (PlatformInfo.GetOsMajorVersion() < 6) ? 65536 : 262144;
		private bool lingerEnabled = true;
		/// <summary>
		/// Microseconds given to Socket.Poll in each blocking round of SendCore; 1000 is one
		/// millisecond.
		/// </summary>
		public int pollTimeout = 1000;
		/// <summary>
		/// When positive, SendCore waits this many milliseconds through host.WaitFor between polls;
		/// otherwise it uses host.WaitRemaining.
		/// </summary>
		public int selectWaitMs = -1;
		internal TcpConnection(TcpClientControl control, Socket connectedSocket, Object options)
			: base(control, connectedSocket, options)
		{
		}

		/// <summary>
		/// Runs on a task started by SetRemoteHost. It waits for the DNS task in 1 ms steps through
		/// host.WaitFor, and prefers the first address of the wanted family. Any failure goes to
		/// host.BackgroundError instead of being thrown.
		/// </summary>
		private void ResolveRemoteHost(Object token)
		{
			lock (SyncRoot)
			{
				if (token != remoteLookupToken)
					return;
				try
				{
					Task<IPHostEntry> task = Dns.GetHostEntryAsync(remoteHost);
					while (!task.IsCompleted)
						host.WaitFor(1);
					IPHostEntry entry = task.Result;
					// Starts from the first entry in case no address matches the wanted family; an
					// empty AddressList throws here and the error ends up in host.BackgroundError.
					remoteAddress = entry.AddressList[0];
					for (int i = 0; i < entry.AddressList.Length; i++)
					{
						if (entry.AddressList[i].AddressFamily == (useIPv6 ? AddressFamily.InterNetworkV6 : AddressFamily.InterNetwork))
						{
							remoteAddress = entry.AddressList[i];
							break;
						}
					}
					// In mode 2 the remote address fixes the family; a local address of the other
					// family is dropped so StartConnect falls back to the matching wildcard.
					if (ipVersion == 2)
					{
						useIPv6 = remoteAddress.AddressFamily == AddressFamily.InterNetworkV6;
						if (localAddress != null && localAddress.AddressFamily != remoteAddress.AddressFamily)
							localAddress = null;
					}
				}
				catch (System.Exception ex)
				{
					host.BackgroundError = new MailException(ex);
				}
				// Wakes threads waiting on SyncRoot, after both success and failure.
				SystemUtil.PulseAll(SyncRoot);
			}
		}

		/// <summary>
		/// Keeps the existing args if they already belong to token. Otherwise it unhooks and
		/// disposes them, and builds new ones tagged with token; a null token leaves none.
		/// </summary>
		private void EnsureReceiveArgs(Object token)
		{
			if (receiveArgs != null && receiveArgs.UserToken == token)
				return;
			if (receiveArgs != null)
			{
				receiveArgs.Completed -= new EventHandler<SocketAsyncEventArgs>(OnReceiveCompleted);
				receiveArgs.Dispose();
				receiveArgs = null;
			}
			if (token != null)
			{
				receiveArgs = new SocketAsyncEventArgs();
				receiveArgs.SocketFlags = SocketFlags.None;
				receiveArgs.Completed += new EventHandler<SocketAsyncEventArgs>(OnReceiveCompleted);
				receiveArgs.UserToken = token;
			}
		}

		/// <summary>
		/// Completion of a ReceiveAsync posted by Close. Completions tagged with a socket other
		/// than the current one are ignored.
		/// </summary>
		private void OnReceiveCompleted(object sender, SocketAsyncEventArgs args)
		{
			lock (SyncRoot)
			{
				if (args.UserToken != socket)
					return;
				int transferred = args.BytesTransferred;
				SocketException error = null;
				// Errors count only when HasData() is true. Abort and reset codes are dropped
				// unless a send is in progress (pendingClose), and other errors become
				// closingError, which SendCore throws.
				if (args.SocketError != SocketError.Success && HasData())
				{
					error = new SocketException((int)args.SocketError);
					SocketError code = args.SocketError;
					if (code == SocketError.OperationAborted || code == SocketError.NetworkReset || code == SocketError.ConnectionAborted || code == SocketError.ConnectionReset)
					{
						if (!pendingClose)
							error = null;
					}
					if (error != null)
						closingError = new MailException(error);
				}
				// Called even when an error was recorded or zero bytes arrived, so the base class
				// sees every completion.
				OnDataReceived(transferred);
			}
		}

		/// <summary>
		/// Counterpart of ResolveRemoteHost for the local address, started by SetLocalHost; it
		/// never changes useIPv6.
		/// </summary>
		private void ResolveLocalHost(Object token)
		{
			lock (SyncRoot)
			{
				if (token != localLookupToken)
					return;
				try
				{
					Task<IPHostEntry> task = Dns.GetHostEntryAsync(localHost);
					while (!task.IsCompleted)
						host.WaitFor(1);
					IPHostEntry entry = task.Result;
					localAddress = entry.AddressList[0];
					for (int i = 0; i < entry.AddressList.Length; i++)
					{
						if (entry.AddressList[i].AddressFamily == (useIPv6 ? AddressFamily.InterNetworkV6 : AddressFamily.InterNetwork))
						{
							localAddress = entry.AddressList[i];
							break;
						}
					}
				}
				catch (System.Exception ex)
				{
					host.BackgroundError = new MailException(ex);
				}
				// Unlike the remote lookup, the token is cleared here too; SetLocalHost also exits
				// its wait loop when host.BackgroundError gets set.
				localLookupToken = null;
				SystemUtil.PulseAll(SyncRoot);
			}
		}

		/// <summary>
		/// The receive args are disposed before the base release so a later Close builds fresh
		/// ones.
		/// </summary>
		public override void Release(bool value)
		{
			if (receiveArgs != null)
			{
				receiveArgs.Dispose();
				receiveArgs = null;
			}
			base.Release(value);
		}

		/// <summary>
		/// Runs on a task after Send reported would-block. It polls for writability for 1 ms per
		/// round, pausing up to 10 ms on SyncRoot between rounds, and leaves if the socket was
		/// replaced. When no blocking sender is waiting (keepWaiting false), it calls Commit
		/// itself; the pulse wakes a blocked SendCore.
		/// </summary>
		private void WaitForWritable(Object state)
		{
			WriteWaitState waitState = (WriteWaitState)state;
			Object target = waitState.socket;
			lock (SyncRoot)
			{
				while (!nonBlockingReady)
				{
					if (socket == null || target != socket)
					{
						return;
					}
					try
					{
						nonBlockingReady = socket.Poll(1000, SelectMode.SelectWrite);
						SystemUtil.WaitWithTimeout(SyncRoot, 10);
						if (!waitState.keepWaiting)
							host.WaitFor(1);
					}
					catch (System.Exception) { }
				}
				if (target != socket)
				{
					return;
				}
				nonBlockingReady = true;
				if (!waitState.keepWaiting)
					Commit();
				SystemUtil.PulseAll(SyncRoot);
			}
		}

		/// <summary>
		/// Called by CompleteConnect under SyncRoot on a connected socket. When an option cannot be
		/// set, the field is refreshed from the socket's actual value, so the getters report what
		/// took effect.
		/// </summary>
		private void ApplySocketOptions()
		{
			socket.Blocking = defaultBlocking;
			try { socket.SetSocketOption(SocketOptionLevel.Tcp, SocketOptionName.Debug, debug ? 1 : 0); }
			catch 
			{ 
				try { debug = (int)socket.GetSocketOption(SocketOptionLevel.Tcp, SocketOptionName.Debug) == 1; }
				catch { } 
			}
			try { SetKeepAlive(keepAlive); }
			catch
			{
				try { keepAlive = (int)socket.GetSocketOption(SocketOptionLevel.Socket, SocketOptionName.KeepAlive) == 1; }
				catch { }
			}
			// Sizes of 2048 or less are not applied, here or in the buffer-size setters, and the
			// socket keeps its own value.
			try { if (recvBufferSize > 2048) socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReceiveBuffer, recvBufferSize); }
			catch 
			{ 
				try { recvBufferSize = (int)socket.GetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReceiveBuffer); }
				catch { } 
			}
			try { if (sendBufferSize > 2048) socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.SendBuffer, sendBufferSize); }
			catch 
			{
				try { sendBufferSize = (int)socket.GetSocketOption(SocketOptionLevel.Socket, SocketOptionName.SendBuffer); }
				catch { }
			}
			LingerOption opt = null;
			try
			{
				// Linger mapping shared with SetLingerEnabled: enabled with time 0 means no
				// linger, enabled with time t lingers t seconds, and disabled sets linger on with
				// 0 seconds, the standard abortive close.
				if (lingerEnabled)
				{
					if (lingerTime == 0)
						opt = new LingerOption(false, 0);
					else
						opt = new LingerOption(true, lingerTime);
				}
				else
				{
					opt = new LingerOption(true, 0);
				}
				socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Linger, opt);
			}
			catch { }
		}

		/// <summary>
		/// Once the socket has a remote endpoint this reports the connected address; before that it
		/// returns the configured string.
		/// </summary>
		public string Host()
		{
			lock (SyncRoot)
			{
				if (socket != null && socket.RemoteEndPoint != null)
				{
					try
					{
						return ((IPEndPoint)(socket.RemoteEndPoint)).Address.ToString();
					}
					catch (System.Exception ex)
					{
						throw new MailException(ex);
					}
				}
				return remoteHost;
			}
		}

		/// <summary>
		/// Refused with error 101 while a socket exists. An empty value only clears the address,
		/// and a literal IP is taken as is (mode 2 adopts its family). Any other name is resolved
		/// on a task while this call waits for remoteAddress.
		/// </summary>
		public void SetRemoteHost(String value)
		{
			lock (SyncRoot)
			{
				if (socket != null)
					throw new MailException(101, "Cannot change the RemoteHost at this time. A connection is in progress.");
				remoteHost = (value != null) ? value : "";
				remoteAddress = null;
				if (remoteHost.Length == 0)
					return;
				if (IPAddress.TryParse(remoteHost, out remoteAddress))
				{
					if (ipVersion == 2)
					{
						useIPv6 = remoteAddress.AddressFamily == AddressFamily.InterNetworkV6;
						if (localAddress != null && localAddress.AddressFamily != remoteAddress.AddressFamily)
							localAddress = null;
					}
					return;
				}
				remoteAddress = null;
				// A new token per call, so a lookup still running from an earlier call sees a
				// mismatch and leaves the fields alone.
				remoteLookupToken = new object();
				try
				{
					host.ResetSession();
					Task.Run(() =>
				{
					ResolveRemoteHost(remoteLookupToken);
				});
					while (remoteAddress == null)
					{
						host.WaitRemaining();
					}
				}
				finally
				{
					remoteLookupToken = null;
				}
			}
		}

		/// <summary>
		/// Connected remote port when known, otherwise the stored remotePort.
		/// </summary>
		public int Port()
		{
			lock (SyncRoot)
			{
				if (socket != null && socket.RemoteEndPoint != null)
				{
					try
					{
						return ((IPEndPoint)(socket.RemoteEndPoint)).Port;
					}
					catch (System.Exception ex)
					{
						throw new MailException(ex);
					}
				}
				return remotePort;
			}
		}

		/// <summary>
		/// Local address of the socket once bound; otherwise the configured LocalHost, or the
		/// machine's host name when that is empty.
		/// </summary>
		public string Label()
		{
			lock (SyncRoot)
			{
				if (socket != null && socket.LocalEndPoint != null)
				{
					try
					{
						return ((IPEndPoint)(socket.LocalEndPoint)).Address.ToString();
					}
					catch (System.Exception ex)
					{
						throw new MailException(ex);
					}
				}
				if (localHost.Length > 0)
					return localHost;
				return Dns.GetHostName();
			}
		}

		/// <summary>
		/// Like SetRemoteHost, but a literal IP never changes the family, and the wait also ends
		/// when the lookup sets host.BackgroundError.
		/// </summary>
		public void SetLocalHost(String value)
		{
			lock (SyncRoot)
			{
				if (socket != null)
					throw new MailException(ErrorCodeI, "Cannot change the LocalHost at this time. A connection is in progress.");
				if (value == null)
					value = "";
				localHost = value;
				localAddress = null;
				if (localHost.Length == 0)
					return;
				if (IPAddress.TryParse(localHost, out localAddress))
					return;
				localLookupToken = new object();
				try
				{
					host.ResetSession();
					Task.Run(() =>
				{
					ResolveLocalHost(localLookupToken);
				});
					while (localAddress == null && host.BackgroundError == null)
						host.WaitRemaining();
				}
				finally
				{
					localLookupToken = null;
				}
			}
		}

		/// <summary>
		/// Bound local port when known, otherwise the stored localPort.
		/// </summary>
		public int Priority()
		{
			lock (SyncRoot)
			{
				if (socket != null && socket.LocalEndPoint != null)
				{
					try
					{
						return ((IPEndPoint)(socket.LocalEndPoint)).Port;
					}
					catch (System.Exception ex)
					{
						throw new MailException(ex);
					}
				}
				return localPort;
			}
		}

		public void SetRemotePort(int value)
		{
			lock (SyncRoot)
			{
				if (socket == null)
					remotePort = value;
				else
					throw new MailException(100, "Cannot change the RemotePort at this time. A connection is in progress.");
			}
		}

		public void SetLocalPort(int value)
		{
			lock (SyncRoot)
			{
				if (socket != null)
					throw new MailException(106, "Cannot change the LocalPort at this time. A connection is in progress.");
				localPort = value;
			}
		}

		/// <summary>
		/// true maps to ipVersion 1 and false to 0; mode 2 is only reachable through SetIPVersion.
		/// </summary>
		public void SetIPv6(bool value)
		{
			useIPv6 = value;
			ipVersion = value ? 1 : 0;
		}

		public bool IsVisible()
		{
			return useIPv6;
		}

		/// <summary>
		/// Mode 2 starts with useIPv6 true until a remote address decides the family; other values
		/// throw a plain Exception.
		/// </summary>
		public void SetIPVersion(int value)
		{
			if (value != 0 && value != 1 && value != 2)
				throw new System.Exception("Invalid IPVersion value.");
			ipVersion = value;
			useIPv6 = (value == 1 || value == 2);
		}

		public int Length()
		{
			return ipVersion;
		}

		/// <summary>
		/// Reports the ring buffer length, which can differ from recvBufferSize after
		/// SetRecvBufferSizeHint.
		/// </summary>
		public int GetRecvBufferCapacity()
		{
			lock (SyncRoot)
			{
				return ringBuffer.Length;
			}
		}

		/// <summary>
		/// Refused with code 0 while connected. It reallocates ringBuffer and scratchBuffer to
		/// value, so any buffered bytes are dropped, and unlike the hint it lets socket errors
		/// propagate.
		/// </summary>
		public void SetRecvBufferSize(int value)
		{
			lock (SyncRoot)
			{
				if (socket != null && socket.Connected)
					throw new MailException(0, "Cannot change the RecvBufferSize at this time. A connection is in progress.");
				if (socket != null)
					socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReceiveBuffer, value);
				recvBufferSize = value;
				ringBuffer = new byte[value];
				scratchBuffer = new byte[value];
			}
		}

		/// <summary>
		/// Records the size and applies it only to a connected socket, ignoring errors; the ring
		/// buffer keeps its size.
		/// </summary>
		public void SetRecvBufferSizeHint(int value)
		{
			lock (SyncRoot)
			{
				if (socket != null && socket.Connected)
				{
					try
					{
						if (value > 2048)
							socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReceiveBuffer, value);
					}
					catch { }
				}
				recvBufferSize = value;
			}
		}

		public int RetryCount()
		{
			lock (SyncRoot)
			{
				return recvBufferSize;
			}
		}

		/// <summary>
		/// Stored always; applied only to a connected socket and only above 2048 bytes, with errors
		/// ignored.
		/// </summary>
		public void SetSendBufferSize(int value)
		{
			lock (SyncRoot)
			{
				if (socket != null && socket.Connected)
				{
					try
					{
						if (value > 2048)
							socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.SendBuffer, value);
					}
					catch { }
				}
				sendBufferSize = value;
			}
		}

		public int MaxRetries()
		{
			lock (SyncRoot)
			{
				return sendBufferSize;
			}
		}

		/// <summary>
		/// Acts only when IsConnectedState() is true; the value is not stored, so nothing happens
		/// before a connection exists.
		/// </summary>
		public void SetOutOfBandInline(bool value)
		{
			lock (SyncRoot)
			{
				if (IsConnectedState())
				{
					try
					{
						socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.OutOfBandInline, value ? 1 : 0);
						return;
					}
					catch (System.Exception ex)
					{
						String message = "Could not set OutOfBand: " + ex.Message;
						throw new MailException(202, message);
					}
				}
			}
		}

		/// <summary>
		/// Reads the live socket option; false whenever not connected.
		/// </summary>
		public bool IsHidden()
		{
			lock (SyncRoot)
			{
				if (IsConnectedState())
				{
					return ((int)socket.GetSocketOption(SocketOptionLevel.Socket, SocketOptionName.OutOfBandInline)) != 0;
				}
				return false;
			}
		}

		/// <summary>
		/// Applies the linger mapping to a connected socket, ignoring errors, and always stores the
		/// flag for ApplySocketOptions.
		/// </summary>
		public void SetLingerEnabled(bool value)
		{
			lock (SyncRoot)
			{
				if (socket != null && socket.Connected)
				{
					try
					{
						LingerOption opt = null;
						if (value)
						{
							if (lingerTime == 0)
								opt = new LingerOption(false, 0);
							else
								opt = new LingerOption(true, lingerTime);
						}
						else
						{
							opt = new LingerOption(true, 0);
						}
						socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Linger, opt);
					}
					catch { }
				}
				lingerEnabled = value;
			}
		}

		public bool IsDirty()
		{
			lock (SyncRoot)
			{
				return lingerEnabled;
			}
		}

		/// <summary>
		/// Re-applies the current enabled flag so a new time takes effect on a connected socket.
		/// </summary>
		public void SetLingerTime(int value)
		{
			lingerTime = value;
			SetLingerEnabled(lingerEnabled);
		}

		public int Flags()
		{
			lock (SyncRoot)
			{
				return lingerTime;
			}
		}

		/// <summary>
		/// With a custom time or interval it sends KeepAliveValues as three uints (on, time,
		/// interval). Example: time 0 and interval 5000 send {1, 7200000, 5000}. Otherwise it sets
		/// plain SO_KEEPALIVE. Errors are ignored and the flag is always stored.
		/// </summary>
		public void SetKeepAlive(bool value)
		{
			lock (SyncRoot)
			{
				if (socket != null && socket.Connected)
				{
					try
					{
						if (value && (keepAliveTime > 0 || keepAliveInterval > 0))
						{
							byte[] opt = new byte[3 * sizeof(uint)];
							BitConverter.GetBytes(value ? (uint)1 : (uint)0).CopyTo(opt, 0);
							BitConverter.GetBytes(keepAliveTime > 0 ? (uint)keepAliveTime : (uint)7200000).CopyTo(opt, sizeof(uint));
							BitConverter.GetBytes(keepAliveInterval > 0 ? (uint)keepAliveInterval : (uint)1000).CopyTo(opt, 2 * sizeof(uint));
							socket.IOControl(IOControlCode.KeepAliveValues, opt, null);
						}
						else
						{
							socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.KeepAlive, value ? 1 : 0);
						}
					}
					catch { }
				}
				keepAlive = value;
			}
		}

		public bool IsTrusted()
		{
			lock (SyncRoot)
			{
				return keepAlive;
			}
		}

		/// <summary>
		/// A positive time switches keepalive on; 0 leaves it on only if the interval or the
		/// existing flag asks for it.
		/// </summary>
		public void SetKeepAliveTime(int value)
		{
			lock (SyncRoot)
			{
				keepAliveTime = value;
				SetKeepAlive(value > 0 || keepAliveInterval > 0 || keepAlive);
			}
		}

		public int Size()
		{
			lock (SyncRoot)
			{
				return keepAliveTime;
			}
		}

		public void SetKeepAliveInterval(int value)
		{
			lock (SyncRoot)
			{
				keepAliveInterval = value;
				SetKeepAlive(keepAliveTime > 0 || value > 0 || keepAlive);
			}
		}

		public int Timeout()
		{
			lock (SyncRoot)
			{
				return keepAliveInterval;
			}
		}

		/// <summary>
		/// Stored always; applied to a connected socket with errors ignored.
		/// </summary>
		public void SetDebug(bool value)
		{
			lock (SyncRoot)
			{
				if (socket != null && socket.Connected)
				{
					try { socket.SetSocketOption(SocketOptionLevel.Tcp, SocketOptionName.Debug, value); }
					catch { }
				}
				debug = value;
			}
		}

		public bool IsRequired()
		{
			lock (SyncRoot)
			{
				return debug;
			}
		}

		/// <summary>
		/// defaultBlocking is what ApplySocketOptions gives the next connected socket.
		/// </summary>
		public void SetBlocking(bool value)
		{
			lock (SyncRoot)
			{
				if (IsConnectedState())
				{
					socket.Blocking = value;
				}
				defaultBlocking = value;
			}
		}

		public bool IsActive()
		{
			lock (SyncRoot)
			{
				if (socket != null)
					return socket.Blocking;
				return defaultBlocking;
			}
		}

		public new bool IsEnabled()
		{
			return base.IsEnabled();
		}

		/// <summary>
		/// Starts the next read when the hasReceivedData flag allows it and the ring has free
		/// space. Clearing the flag keeps a single read outstanding; connect and each synchronous
		/// transport read set it again. With a readable transport, data is read into the ring at
		/// writePosition and passed to host.SendRange. Otherwise the socket reads into the ring, or
		/// into scratchBuffer when a transport exists.
		/// </summary>
		public override void Close()
		{
			if (!hasReceivedData)
				return;
			int free = GetFreeSpace();
			if (free > 0)
			{
				hasReceivedData = false;
				byte[] target = ringBuffer;
				int start = writePosition;
				if (transport != null)
				{
					if (transport.CanRead())
					{
						int read = transport.ReadChunk(target, start, free);
						host.SendRange(1, target, start, read);
						// WrapIndex advances writePosition past the bytes just stored, wrapping
						// within the ring.
						writePosition = WrapIndex(writePosition, read);
						hasReceivedData = true;
						Reset2();
						return;
					}
					target = scratchBuffer;
					start = 0;
					free = scratchBuffer.Length;
				}
				try
				{
					EnsureReceiveArgs(socket);
					receiveArgs.SetBuffer(target, start, free);
					// A false return means ReceiveAsync finished synchronously and Completed will
					// not fire, so the handler is run on a task instead.
					if (!socket.ReceiveAsync(receiveArgs))
					{
						Task.Run(() =>
					{
						OnReceiveCompleted(this, receiveArgs);
					});
					}
				}
				catch (System.Exception ex)
				{
					// The error is queued. The connection then closes later when closeWhenEmpty
					// and IsEnabled() allow it, or now through Negotiate.
					Enqueue(new MailException(ex));
					try
					{
						if (closeWhenEmpty && IsEnabled())
						{
							closePending = true;
						}
						else
						{
							Negotiate(false, false);
						}
					}
					catch { }
				}
			}
		}

		/// <summary>
		/// Sends urgent data with SocketFlags.OutOfBand in one blocking call, outside SendCore; it
		/// does nothing for empty data or when not connected.
		/// </summary>
		public void Append(byte[] data)
		{
			if (data == null || data.Length == 0)
				return;
			if (IsConnectedState())
			{
				try
				{
					socket.Send(data, 0, data.Length, SocketFlags.OutOfBand);
				}
				catch (System.Exception ex)
				{
					string message = "Error sending TCP urgent data: " + ex.Message;
					throw new MailException(0, message);
				}
			}
		}

		/// <summary>
		/// Sends count bytes from offset, adding each chunk to replyCode. pendingClose makes
		/// OnReceiveCompleted report reset errors during the send, and workerThread keeps
		/// ResetState from waiting on this thread. Each round checks state under SyncRoot, then
		/// calls Send outside the lock; non-blocking mode stops after one Send.
		/// </summary>
		public override void SendCore(byte[] buffer, int offset, int count, int mode, bool blocking)
		{
			replyCode = 0;
			try
			{
				pendingClose = true;
				workerThread = SystemUtil.GetCurrentThread();
				Socket current = socket;
				for (; count > 0; )
				{
					object lockObject = SyncRoot;
					bool lockTaken = false;
					try
					{
						Monitor.Enter(lockObject, ref lockTaken);
						// Blocking mode polls for writability every pollTimeout and waits between
						// polls, until writable, failed or the socket changes.
						while (closingError == null & blocking && socket != null && current == socket)
						{
							if (socket.Poll(pollTimeout, SelectMode.SelectWrite))
								break;
							if (selectWaitMs > 0)
								host.WaitFor(selectWaitMs);
							else
								host.WaitRemaining();
						}
						if (closingError != null)
							throw closingError;
						ThrottleWait();
						if (current != socket || socket == null)
							throw new MailException(NotConnectedError, "Action impossible while not connected.");
					}
					finally
					{
						if (lockTaken)
							Monitor.Exit(lockObject);
					}
					try
					{
						int sent = socket.Send(buffer, offset, count, SocketFlags.None);
						host.RefreshWait(sent);
						// Mode 1 skips WriteFrame. Otherwise only the sent bytes are passed: with
						// a 100-byte buffer at offset 0 and 60 bytes sent, a 60-byte slice goes to
						// WriteFrame.
						if (mode != 1)
						{
							byte[] data;
							if (sent < buffer.Length)
								data = CodecUtilities.SliceBytes(buffer, offset, sent);
							else
								data = buffer;
							WriteFrame(sent, data);
						}
						replyCode += sent;
						offset += sent;
						count -= sent;
						lockObject = SyncRoot;
						lockTaken = false;
						try
						{
							Monitor.Enter(lockObject, ref lockTaken);
							// Marks the time of the latest send and adds to the counter that
							// GetBytesSent returns.
							windowStartMs = ArrayUtil.CurrentTimeMillis();
							bytesSinceWindow += sent;
						}
						finally
						{
							if (lockTaken)
								Monitor.Exit(lockObject);
						}
						if (!blocking)
						{
							break;
						}
					}
					catch (System.Exception ex)
					{
						// Anything but a SocketException with 10035, the Winsock would-block code,
						// ends the send. The connection is reset if still connected, the error is
						// handed to Pop, and then it is thrown.
						if (!(ex is SocketException) || MailException.GetErrorCode(ex) != 10035)
						{
							MailException error = new MailException(ex);
							lockObject = SyncRoot;
							lockTaken = false;
							try
							{
								Monitor.Enter(lockObject, ref lockTaken);
								pendingClose = false;
								if (socket != null && socket.Connected)
								{
									ResetState();
									Pop(error);
								}
							}
							finally
							{
								if (lockTaken)
									Monitor.Exit(lockObject);
							}
							throw error;
						}
						lockObject = SyncRoot;
						lockTaken = false;
						try
						{
							Monitor.Enter(lockObject, ref lockTaken);
							// On would-block a WriteWaitState for this socket starts
							// WaitForWritable. Non-blocking callers get error 135 and the waiter
							// later calls Commit. Blocking callers wait until nonBlockingReady is
							// set, then clear it and retry.
							object waitState = new WriteWaitState(socket, blocking);
							Task.Run(() =>
						{
							WaitForWritable(waitState);
						});
							if (!blocking)
							{
								NotifyWouldBlock();
								throw new MailException(135, "Operation would block.");
							}
							while (!nonBlockingReady)
							{
								try
								{
									host.WaitRemaining();
								}
								catch (System.Exception waitError)
								{
									(waitState as WriteWaitState).keepWaiting = false;
									throw waitError;
								}
							}
							nonBlockingReady = false;
						}
						finally
						{
							if (lockTaken)
								Monitor.Exit(lockObject);
						}
					}
				}
				// All bytes were sent, so the socket is marked ready for the next caller.
				nonBlockingReady = true;
			}
			finally
			{
				pendingClose = false;
				workerThread = null;
			}
		}

		/// <summary>
		/// With reset true the count is returned and set to zero in one call.
		/// </summary>
		public long GetBytesReceived(bool reset)
		{
			if (!reset)
				return totalBytesReceived;
			long total = totalBytesReceived;
			totalBytesReceived = 0;
			return total;
		}

		public long GetBytesSent(bool reset)
		{
			if (!reset)
				return bytesSinceWindow;
			long total = bytesSinceWindow;
			bytesSinceWindow = 0;
			return total;
		}

		/// <summary>
		/// Clears earlier errors and ring indexes, then requires a resolved remote address (error
		/// 102; the message names FirewallHost when host._NPb() is true). An unset local address
		/// becomes the wildcard of the chosen family. A pendingSocket is adopted if present; a
		/// socket that is not yet connected is connected on a task, and one already connected
		/// completes at once.
		/// </summary>
		protected override void StartConnect()
		{
			host.BackgroundError = null;
			readStart = readPosition = writePosition = 0;
			connectionState = 0;
			if (remoteAddress == null)
			{
				if (host._NPb())
					throw new MailException(102, "The FirewallHost address is invalid.");
				throw new MailException(102, "The RemoteHost address is invalid.");
			}
			if (localAddress == null)
			{
				if (useIPv6)
					localAddress = IPAddress.IPv6Any;
				else
					localAddress = IPAddress.Any;
			}
			else
			{
				// Reference comparisons, so they match the static wildcard objects stored here by
				// an earlier StartConnect, and swap them when the family changed.
				if (localAddress == IPAddress.IPv6Any && !useIPv6)
				{
					localAddress = IPAddress.Any;
				}
				else if (localAddress == IPAddress.Any && useIPv6)
				{
					localAddress = IPAddress.IPv6Any;
				}
			}
			if (pendingSocket != null)
			{
				socket = pendingSocket;
				pendingSocket = null;
			}
			else
			{
				socket = new Socket(remoteAddress.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
				IsDefault();
			}
			if (!socket.Connected)
			{
				Task.Run(() =>
				{
					ConnectWorker(socket);
				});
			}
			else
			{
				CompleteConnect(socket);
			}
		}

		/// <summary>
		/// Runs on the task started by StartConnect and leaves if the socket was replaced. Failures
		/// are left in closingError rather than thrown, and CompleteConnect then decides success
		/// from socket.Connected.
		/// </summary>
		private void ConnectWorker(object target)
		{
			lock (SyncRoot)
			{
				if (target != socket)
					return;
				connecting = true;
			}
			try
			{
				if (!socket.Connected)
				{
					if (localPort == 0 && IsSecure())
					{
						bool succeeded = false;
						// Tries ports from 512 + (ms % 300) upward until one binds or 1000 is
						// reached; example: ms % 300 = 250 gives ports 762 to 999.
						int tryCount = 512 + (int)(ArrayUtil.CurrentTimeMillis() % 300);
						while (!succeeded && tryCount < 1000)
						{
							try
							{
								socket.Bind(new IPEndPoint(localAddress, tryCount));
								succeeded = true;
							}
							catch (SocketException)
							{
								host.RefreshWait(0);
							}
							tryCount++;
						}
						if (!succeeded)
							closingError = new MailException(ErrorCodeG, "All addresses are in use at this moment.");
					}
					else
					{
						try { socket.Bind(new IPEndPoint(localAddress, localPort)); }
						catch (System.Exception ex)
						{
							// With no explicit port, a failed bind is ignored when
							// EmptyBytes.MayDeferBind() is true, and Connect then binds implicitly.
							if (!EmptyBytes.MayDeferBind() || localPort != 0)
							{
								if (localPort == 0)
									closingError = new MailException(ex, ErrorCodeG, String.Format("Could not bind to LocalAddress ({0}). Error: {1}", localAddress, ex.Message));
								else
									closingError = new MailException(ex, ErrorCodeG, String.Format("Could not bind to LocalAddress or LocalPort ({0}:{1}). Error: {2}", localAddress, localPort, ex.Message));
							}
						}
					}
					// Connect runs only when binding left no error.
					if (closingError == null)
					{
						try { socket.Connect(new IPEndPoint(remoteAddress, remotePort)); }
						catch (System.Exception ex) { closingError = new MailException(ex, ConnectionRefusedCode, "Connection failed: " + ex.Message); }
					}
				}
				// host.reduceMemoryAllocation decides whether a ring-sized userBuffer is allocated
				// for this connection.
				userBuffer = host.reduceMemoryAllocation ? new byte[ringBuffer.Length] : null;
				CompleteConnect(socket);
			}
			catch { }
		}

		/// <summary>
		/// Shuts down receive, waits while another thread is mid-send and connectionState is
		/// neither 0 nor 2, shuts down send, and then closes. Errors are queued with Enqueue
		/// instead of thrown.
		/// </summary>
		protected override void ResetState()
		{
			hasReceivedData = autoFlush = false;
			if (socket != null)
			{
				if (!connecting || socket.Connected)
				{
					try { socket.Shutdown(SocketShutdown.Receive); }
					catch (System.Exception ex) { Enqueue(new MailException(ex)); }
					while (pendingClose && connectionState != 0 && connectionState != 2)
					{
						// SendCore calls this from its own error path, so waiting here on that
						// thread would never end.
						if (workerThread == SystemUtil.GetCurrentThread())
							break;
						host.WaitRemaining();
					}
					try { socket.Shutdown(SocketShutdown.Send); }
					catch (System.Exception ex) { Enqueue(new MailException(ex)); }
				}
				try { socket.Close(); }
				catch (System.Exception ex) { Enqueue(new MailException(ex)); }
				socket = null;
			}
			readStart = readPosition = writePosition = 0;
			connectionState = 0;
		}

		/// <summary>
		/// Called under SyncRoot after connect. Success applies options, sets connectionState 1 and
		/// both flags so Close can start the first read and sends can proceed. Failure resets and
		/// reports closingError through OnFailed.
		/// </summary>
		private void CompleteConnect(object target)
		{
			try
			{
				lock (SyncRoot)
				{
					connecting = false;
					if (socket != null && socket.Connected)
					{
						ApplySocketOptions();
						connectionState = 1;
						nonBlockingReady = hasReceivedData = true;
						try
						{
							OnConnected();
						}
						catch (MailException ex)
						{
							// An error from OnConnected, such as a RecordToFile file that cannot be opened,
							// turns the connect into a failure rather than an exception.
							try { ResetConnection(); }
							catch { }
							OnFailed(ex);
							return;
						}
						// A socket replaced during OnConnected belongs to a newer connect, so the
						// rest is skipped for it.
						if (target != socket)
							return;
						Reset2();
					}
					else
					{
						ResetConnection();
						OnFailed(closingError);
						closingError = null;
					}
					// Wakes callers waiting on SyncRoot for the connect outcome.
					SystemUtil.PulseAll(SyncRoot);
				}
			}
			catch { }
		}

		/// <summary>
		/// Per-wait data for WaitForWritable: socket ties the wait to one connection, and
		/// keepWaiting says whether a blocking sender is still waiting, in which case the waiter
		/// does not call Commit.
		/// </summary>
		private class WriteWaitState
		{
			public object socket;
			public bool keepWaiting;

			public WriteWaitState(object socket, bool keepWaiting)
			{
				this.socket = socket;
				this.keepWaiting = keepWaiting;
			}
		}
	}
}
