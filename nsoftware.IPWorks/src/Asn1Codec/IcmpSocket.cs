/*
 * Sends and receives ICMP messages, either over a raw socket or, on Windows, through native helper
 * calls, and passes what arrives to an IPacketHandler. On the raw path, SendPacket and
 * SendEchoRequest put a type, code and checksum header in front of the payload, adding an IPv6
 * pseudo header to the checksum when _tVA is set. ProcessReceived then strips the header, checks
 * the checksum and calls RaiseMessageReceived. On the helper path, CreateHandle opens a native
 * handle and SendThroughHelper fills a PingRequest and runs ExecuteEcho, inline or on a task. It
 * then walks the reply records in native memory and raises one message per record. HandleOption
 * maps option names onto these settings, and sends share the lock on _Jlb.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Diagnostics;

namespace Asn1Codec
{
	#region ICMP type

	internal class IcmpSocket : SocketBase
	{
		#region Constants

		// Errors
		public const int ErrorMessageTooLong = 118;		
		public const int ErrorMessageTooShort = 119;


		// Status codes reported by the ICMP helper functions
		private const int StatusBase = 11000;
		/// <summary>
		/// Compared against each native reply record's status and against _KkB() after a failed
		/// helper call; only the unreachable, timed-out and TTL-expired values change the outcome.
		/// </summary>
		private const int StatusSuccess = 0;
		private const int StatusBufferTooSmall = 11001;
		private const int StatusDestNetUnreachable = 11002;
		private const int StatusDestHostUnreachable = 11003;
		private const int StatusDestProtocolUnreachable = 11004;
		private const int StatusDestPortUnreachable = 11005;
		private const int StatusNoResources = 11006;
		private const int StatusBadOption = 11007;

		private const int StatusHardwareError = 11008;
		private const int StatusPacketTooBig = 11009;
		private const int StatusRequestTimedOut = 11010;
		private const int StatusBadRequest = 11011;

		private const int StatusBadRoute = 11012;
		private const int StatusTtlExpiredTransit = 11013;
		private const int StatusTtlExpiredReassembly = 11014;
		private const int StatusParameterProblem = 11015;
		private const int StatusSourceQuench = 11016;
		private const int StatusOptionTooBig = 11017;

		private const int StatusBadDestination = 11018;

		#endregion


		#region Private Members

		private byte icmpType, icmpCode;
		private bool useIcmpDll;
		private bool useIphlpDll;
		/// <summary>
		/// Cleared at the start of each SendPacket and set by ProcessReceived; SendPacket's wait
		/// loop ends once it turns true.
		/// </summary>
		private bool replyReceived;
		private int multicastTtl;
		/// <summary>
		/// -1 means no ReceiveAll mode has been applied; RestoreSocketOptions reapplies whatever
		/// value is cached here.
		/// </summary>
		private int receiveAllMode = -1; // ReceiveAll settings

		/// <summary>
		/// Native handle used only in helper mode; IntPtr.Zero means none is open, which
		/// SendThroughHelper treats as not active.
		/// </summary>
		private IntPtr icmpHandle = IntPtr.Zero;
		private System.Threading.WaitCallback sendCallback;


		private bool useThreads = true;

		private IPacketHandler handler; // The caller

		/// <summary>
		/// When true, a raw packet of odd length gets one zero byte appended, so the payload handed
		/// in is not changed.
		/// </summary>
		protected bool PadOddLength = true;

		#endregion

		#region Construction

		/// <summary>
		/// A caller that does not implement IPacketHandler leaves handler null, and received
		/// messages and errors are then dropped silently.
		/// </summary>
		public IcmpSocket(Object caller, object owner) : base(owner)
		{
			if (caller is IPacketHandler)
			{
				handler = (IPacketHandler)caller;
			}

			sendCallback = new System.Threading.WaitCallback(ExecuteEcho);			
		}

		#endregion

		#region Properties

		/// <summary>
		/// Puts receiveAllMode back to -1, so a later RestoreSocketOptions makes no ReceiveAll
		/// control call.
		/// </summary>
		public override void Reset()
		{
			icmpType = icmpCode = 0;
			useIcmpDll = false;
			useIphlpDll = false;
			icmpHandle = IntPtr.Zero;
			replyReceived = false;
			multicastTtl = 0;
            useThreads = true;

			receiveAllMode = -1;
		}

		protected bool IsIcmpDllEnabled() { return useIcmpDll; }
		/// <summary>
		/// Turning either helper mode on also calls _JOB(60), the same call the timeout options
		/// make with their own value; turning it off leaves that setting as it was.
		/// </summary>
		protected void SetIcmpDllEnabled(bool enabled)
		{
			useIcmpDll = enabled;
			if (useIcmpDll) _JOB(60);
		}

		protected bool IsIphlpDllEnabled() { return useIphlpDll; }
		protected void SetIphlpDllEnabled(bool enabled)
		{
			useIphlpDll = enabled;
			if (useIphlpDll) _JOB(60);
		}

		internal int GetReceiveAllMode() { return receiveAllMode; }
		/// <summary>
		/// Only modes 0 through 3 reach the IOControl call, sent as a 4-byte buffer with the mode
		/// in the first byte; other values, such as -1, are just cached.
		/// </summary>
		internal void SetReceiveAllMode(int mode)
		{
			try
			{
				// Put the socket in promiscuous mode.
				if(_rEA != null && mode >= 0 && mode <= 3)
					_rEA.IOControl(IOControlCode.ReceiveAll, new byte[] { (byte)mode, 0 ,0 ,0 }, EmptyBytes.NoBytes);

				// The mode is cached even when _rEA is null, so RestoreSocketOptions can apply it
				// once a socket exists.
				receiveAllMode = mode;
			}
			catch (Exception ex)
			{
				// Any failure, including one from IOControl, is rethrown as MailException 202 with
				// the original message appended.
				string msg = "Could not set ReceiveAll: " + MailException.GetMessageText(ex);
				throw new MailException(202, msg);
			}
		}

		#endregion

		#region Virtual methods

		/// <summary>
		/// Passed as the wait argument to every native echo call in ExecuteEcho.
		/// </summary>
		protected virtual int GetReceiveTimeout()
		{
			return _bAA() * _HAB;
		}

		#endregion

		#region Overrides/Overloads

		/// <summary>
		/// Each known name either answers a query with its current value as text or applies the new
		/// value and returns an empty string; unknown names go to the base class.
		/// </summary>
		protected internal override string HandleOption(PropertyRequest request)
		{
			if (request.Matches("UseICMPDLL"))
			{
				if(request.IsQuery()) return IsIcmpDllEnabled().ToString() ?? "";
				// Enabling on a non-Windows platform throws, while setting false is accepted
				// everywhere.
				if (!EmptyBytes.IsWindowsPlatform() && request.GetBool())
					throw new MailException(_ty, "UseICMPDLL is not supported on this operating system.");

				SetIcmpDllEnabled(request.GetBool());
			}
			else if (request.Matches("UseIPHLPDLL"))
			{
				if (request.IsQuery()) return IsIphlpDllEnabled().ToString() ?? "";
				if (!EmptyBytes.IsWindowsPlatform() && request.GetBool())
					throw new MailException(_ty, "UseIPHLPDLL is not supported on this operating system.");

				SetIphlpDllEnabled(request.GetBool());
			}
			else if (request.Matches("IcmpDllTimeout") || request.Matches("IphlpDllTimeout"))
			{
				if (request.IsQuery()) return (_bAA() + "") ?? "";
				// Unlike the enable flags, any set on a non-Windows platform throws, whatever the
				// value; queries still work there.
				if (!EmptyBytes.IsWindowsPlatform())
					throw new MailException(_ty, request._iz() + " is not supported on this operating system.");

				_JOB(request.GetInt());
			}
			else if (request.Matches("MaxMessageSize"))
			{
				if (request.IsQuery()) return GetMaxMessageSize() + "";
				SetMaxMessageSize(request.GetInt());
			}
			else if (request.Matches("MulticastTTL"))
			{
				if (request.IsQuery()) return GetMulticastTtl() + "";
				SetMulticastTtl(request.GetInt());
			}
			else if (request.Matches("UseThreads"))
			{
				if (request.IsQuery()) return useThreads.ToString() ?? "";
				useThreads = request.GetBool();
			}
			else if (request.Matches("ReceiveAllMode"))
			{
				if (request.IsQuery()) return GetReceiveAllMode() + "";
				SetReceiveAllMode(request.GetInt());
			}
			else if (request.Matches("UseConnection"))
			{
				if (request.IsQuery()) return _tic().ToString() ?? "";
				_6EB(request.GetBool());
			}
			else
				return base.HandleOption(request);


			return "";
		}

		#endregion

		#region Private Class Methods

		// Computes the Internet checksum of "length" bytes of data starting at
		// "offset", preceded by an optional pseudo header.
		private ushort ComputeChecksum(
			byte[] data, 
			int offset, 
			int length, 
			byte[] pseudoHeader)
		{
			// An odd length gets one extra word for the trailing byte; for length 5, wordCount is
			// 2 + 1 = 3.
			int wordCount = (length/2) + length%2;
			ushort[] words = new ushort[wordCount];
			int index = 0;
			int headerLength = 0;
			int position, sum;

			if (pseudoHeader != null)
			{
				headerLength = pseudoHeader.Length;
				// With a pseudo header, its words go first in a larger array; its length is taken
				// as even, and both callers pass 40 bytes.
				words = new ushort[wordCount+(pseudoHeader.Length/2)];
				
				int headerPosition = 0;
				for (; index < headerLength/2; index++)				
				{
					words[index] = BitConverter.ToUInt16(pseudoHeader, headerPosition);
					headerPosition+=2;
				}
			}

			// position counts data bytes only, while index carries on from the pseudo header
			// words.
			for (position = 0; index < ((headerLength/2) + (length/2)); index++)				
			{
				words[index] = BitConverter.ToUInt16(data, position + offset);
				position += 2;
			}

			// For length 5 the loop stops at position 4, and the last byte is paired with a zero
			// byte as the final word.
			if (position < length)
				words[index] = BitConverter.ToUInt16(new byte[]{data[position + offset], (byte)0x00}, 0);

			sum = 0;
			for (int i = 0; i < words.Length; i++)
				sum += Convert.ToInt32(words[i]);

			// Carries above 16 bits are folded back twice, then complemented; a sum of 0x23456
			// folds to 0x3458, giving 0xCBA7.
			sum = (sum >> 16) + (sum & 0xffff);
			sum += (sum >> 16);
			return (ushort)(~sum);
		}

		/// <summary>
		/// Truncated to a byte, so 256 is stored as 0; type and code fill the first two bytes of
		/// every raw packet.
		/// </summary>
		internal void SetIcmpType(int type) { icmpType = (byte)type; }
		internal int GetIcmpType() { return icmpType; }

		internal void SetCode(int code) { icmpCode = (byte)code; }
		internal int GetCode() { return icmpCode; }

		protected override SocketType GetSocketType()
		{
			return SocketType.Raw;
		}

		protected override ProtocolType GetProtocolType()
		{
			// _tVA selects ICMPv6 here and the IPv6 branches throughout the class.
			if (_tVA) return ProtocolType.IcmpV6;
			return ProtocolType.Icmp;
		}

        protected override void EnsureRemoteEndPoint()
        {
            // Built once from _9cB and _6J(); later calls keep the existing _kJB even if those
            // values change.
            if (_kJB == null)
            {
                if (_9cB == null)
                    throw new MailException(102, "The RemoteHost address is invalid.");

                _kJB = new IPEndPoint(_9cB, _6J());
            }
        }

		protected override void CreateHandle()
		{
			// An open handle is reused; IP Helper wins when both flags are on, and with _tVA set
			// it uses a different open call.
			if (IsIcmpDllEnabled() || IsIphlpDllEnabled())
			{
				if (icmpHandle == IntPtr.Zero)
				{
					if (IsIphlpDllEnabled())
					{
						icmpHandle = _tVA ? DomainLocator._hoA() : DomainLocator._rKA();
					}
					else
					{
						icmpHandle = DomainLocator._1c();
					}
				}
				// A failed open throws with the text from _R6A(), and the socket path is never
				// used in helper mode.
				if (icmpHandle == IntPtr.Zero)
				{
					string msg = "Can't create ICMP handle: " + DomainLocator._R6A();
					throw new MailException(0, msg);
				}
			}
			else base.CreateHandle();
		}

		protected override void CloseHandle()
		{
			// If we're using the helper functions, and not the Socket obj, close the handle
			if (IsIcmpDllEnabled() || IsIphlpDllEnabled())
			{
				// The close function is chosen by the flags at close time, not by the open call
				// that made the handle; the handle is zeroed either way.
				if (icmpHandle != IntPtr.Zero)
				{
					if (IsIphlpDllEnabled())
						DomainLocator._BEb(icmpHandle);
					else
						DomainLocator._NCC(icmpHandle);
				}

				icmpHandle = IntPtr.Zero;
			}
			else base.CloseHandle();
		}

		internal override void SendPacket(byte[] data, int offset, int length)
		{
			// Null data or zero length returns without sending or waiting.
			if(data == null || length == 0) return;

			// Make sure only 1 send at a time can happen!
			lock (_Jlb) 
			{				
				replyReceived = false;
				// Only the raw path waits, since helper calls block until replies are in; after
				// sending, _qdB() repeats until ProcessReceived flags a reply or _PeA() turns
				// false.
				bool waitForReply = _bAA() > 0 && !IsIcmpDllEnabled() && !IsIphlpDllEnabled();
				if (waitForReply) _IxB();

				SendEchoRequest(data, offset, length);

				while (waitForReply && _PeA() && !replyReceived)
					_qdB();

			}	// end lock semaphore	
		}

		internal void SendEchoRequest(byte[] data, int offset, int length)
		{
			if(data == null || length == 0) return;

			lock (_Jlb)
			{
				// If we're using the helper functions, and not the socket 
				// functions, it's blocking.  Just handle it inline.
				if (IsIcmpDllEnabled() || IsIphlpDllEnabled())
				{
					// Only IP Helper has an IPv6 open call, so IPv6 with just the ICMP DLL flag is
					// rejected before any native call.
					if (_tVA && !IsIphlpDllEnabled())
					{
						throw new MailException(_ty, "IPv6 is not supported when the UseICMPDLL configuration is set to true. Please set UseIPHLPDLL instead.");
					}
					SendThroughHelper(data, offset, length);
					return;
				}

				if (!_PeA())
					throw new MailException(109, "Control must be Active for this operation.");

				// The raw path checks against _Ls() itself, while SendThroughHelper checks against
				// GetMaxMessageSize(), which is 20 less.
				if (length > _Ls())
					throw new MailException(118, "Message can't be longer than MaxMessageSize.");

				// Allocate a new msg, with necessary space for the header.
				byte[] pseudoHeader = null;
				int packetLength = length + 4; // 4 bytes is checksum [2] + skip [2]
				// For length 5, packetLength is 9 and padding makes it 10; the extra zero byte is
				// both checksummed and sent.
				if (PadOddLength) { if ((packetLength)%2 == 1) packetLength++;}  //make sure the packet we send is always even, 
						
				//instead of changing the data size sent to the host.
				byte[] packet = new byte[packetLength];
			
				// if it's IPv6, we'll need the pseudo header.
				if (_tVA)
				{
					// source and destination addresses, payload length, next header
					pseudoHeader = new byte[40];
					// Layout: local address at 0, remote at 16, packet length at 32, and 58 (the
					// ICMPv6 next-header value) at 36; the length includes any pad byte.
					byte[] address = null;
					if (_rEA.LocalEndPoint != null)
						address = ((IPEndPoint)(_rEA.LocalEndPoint)).Address.GetAddressBytes();
					else
						address = _XZc.GetAddressBytes();
					Array.Copy(address, 0, pseudoHeader, 0, address.Length);

					address = _9cB.GetAddressBytes();
					Array.Copy(address, 0, pseudoHeader, 16, address.Length);

					CodecUtilities.WriteInt32(packet.Length, pseudoHeader, 32);
					CodecUtilities.WriteInt32(58, pseudoHeader, 36);
				}

				packet[0] = icmpType;
				packet[1] = icmpCode;
				// The checksum field must be zero while the checksum is computed; the result then
				// overwrites it.
				Array.Copy(BitConverter.GetBytes((ushort)0), 0, packet, 2, 2);
				Array.Copy(data, offset, packet, 4, length);

				Array.Copy(BitConverter.GetBytes(ComputeChecksum(packet, 0, packet.Length, pseudoHeader)), 0, packet, 2, 2);

				// When _myc is set, the packet is still built and checksummed but not handed to
				// the base send.
				if(!_myc)
					base.SendPacket(packet, 0, packet.Length);
			}
		}

		/// <summary>
		/// Runs one blocking echo through the native handle and raises a message for each reply
		/// record; a native failure comes back through request.Error and is rethrown here.
		/// </summary>
		private void SendThroughHelper(byte[] data, int offset, int length)
		{
			if (_9cB == null)
				throw new MailException(102, "The RemoteHost address is invalid.");

			if (icmpHandle == IntPtr.Zero)
				throw new MailException(109, "Control must be Active for this operation.");

			if (length > GetMaxMessageSize())
				throw new MailException(118, "Message can't be longer than MaxMessageSize.");


			// Specific settings for this request.
			PingRequest request = new PingRequest();

			// Assign struct members
			request.Payload = CodecUtilities.SliceBytes(data, offset, length);

			request.Options = new DomainLocator.IpOptionInfo();
			// A TTL of 0 or less from GetTimeToLive() is replaced by 255.
			request.Options._o1B = (byte)(GetTimeToLive() > 0 ? GetTimeToLive() : 255);
			request.Options._VB = icmpType;

			request.Options._deA = 0;
			request.Options._82 = 0;

			request.Options._KLc = IntPtr.Zero;

			if (!_tiA)  _IxB();

			request.ReplyBufferSize = GetMaxMessageSize();

			request.ReplyBuffer = DomainLocator._J8c(request.ReplyBufferSize);
			request.Completed = false;

			// Send and receive the messages.
			if (useThreads)
            {
                lock (_Jlb)
                {
                    // The echo runs on a task while this thread loops on _qdB() until Completed
                    // turns true; with useThreads off, it runs inline on the caller's thread.
                    System.Threading.Tasks.Task.Run(() => ExecuteEcho(request));
					while (!request.Completed) _qdB();

					_ne();
				}
            }
            else
            {
                ExecuteEcho(request);
            }

			// If the call threw an exception up there, now is when we'll know
			if (request.Error != null)
			{
				// The native reply buffer is freed before the stored exception is rethrown.
				DomainLocator._8O(ref request.ReplyBuffer);
				throw request.Error;
			}

			// current walks the native buffer one record at a time, and each branch sets step to
			// that record's size.
			long current = (long)request.ReplyBuffer;
			long step = DomainLocator._HqC();
			int index = 0;

			while (index < request.ReplyCount)
			{
				int status = 0;
				IntPtr replyData;
				int replySize = 0;
				IPAddress address;
				if (_tVA)
				{
					DomainLocator.IcmpV6Reply reply6 = DomainLocator._zeC((System.IntPtr)current);
					status = (int)(reply6._D8B);
					// IPv6 records carry reply data 36 bytes past their start, with its size taken
					// from the sent array's length, so the next record begins 36 plus that many
					// bytes later.
					replyData = new System.IntPtr(current + 36);
					replySize = data.Length;
					step = (36 + replySize);

					// remote address (in byte[16])
					address = new IPAddress(reply6._BIA._lfc);
				}
				else
				{
					// The IPv4 address field is cast through uint, so a value with the high bit
					// set becomes a positive long; IPAddress(long) rejects negatives.
					DomainLocator.IcmpV4Reply reply4 = DomainLocator._efc((System.IntPtr)current);
					status = reply4._vGB;
					replyData = reply4._xEC;
					replySize = reply4._Ajc;
					step = DomainLocator._HqC();

					// remote address
					address = new IPAddress((long)(uint)(reply4._gYA));
				}

				// Unreachable statuses report ICMP type 3, TTL-expired ones 11, and all others
				// stay 0; a timed-out status returns at once, skipping this record and any later
				// ones.
				int messageType = 0;
				switch (status)
				{
					case StatusDestNetUnreachable:
					case StatusDestHostUnreachable:
					case StatusDestProtocolUnreachable:
					case StatusDestPortUnreachable: messageType = 3; break;
					case StatusRequestTimedOut: return;
					case StatusTtlExpiredTransit:
					case StatusTtlExpiredReassembly: messageType = 11; break;
				}

				byte[] replyBytes = DomainLocator._fYA(replyData, replySize);

				// Each reply goes to the handler with the round-trip time measured once in
				// ExecuteEcho, so every record carries the same value.
				_jxc(replyBytes.Length);
				RaiseMessageReceived(messageType, 0, replyBytes, false, address.ToString(), request.RoundTripMs);
				
				index++;
				current += step;
			}

			// Free Memory
			DomainLocator._8O(ref request.ReplyBuffer);
		}

		/// <summary>
		/// Makes the native echo call for a PingRequest and records the reply count, elapsed time
		/// and any error on it; it never throws to its caller.
		/// </summary>
		private void ExecuteEcho(object state)
		{
			PingRequest request = (PingRequest)state;

			if (request == null) return;

			request.Completed = false;
			request.ReplyCount = 0;
			request.Error = null;

			// Setup some socket options
			DomainLocator._kBB();

			// The timer starts before the lock is taken, so RoundTripMs includes any wait for
			// _Jlb.
			Stopwatch timer = new Stopwatch();
			timer.Start();
			try
			{
				// Use the IcmpDLL's settings but the IPHlpApi.Dll's code.
				lock (_Jlb)
				{
					// IP Helper wins when both flags are on; for IPv6 the source is _XZc when that
					// is an IPv6 address, otherwise 16 zero bytes.
					if (IsIphlpDllEnabled())
					{
						if (_tVA)
						{
							
							DomainLocator.Ipv6SocketAddress source = _XZc.AddressFamily == AddressFamily.InterNetworkV6 ? new DomainLocator.Ipv6SocketAddress(0, 0, _XZc.GetAddressBytes(), 0) : new DomainLocator.Ipv6SocketAddress(0, 0, new byte[16], 0);

							DomainLocator.Ipv6SocketAddress dest = new DomainLocator.Ipv6SocketAddress(0, 0, _9cB.GetAddressBytes(), 0);
							request.ReplyCount = DomainLocator._UvA(icmpHandle, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero,
												ref source, ref dest, request.Payload, (short)request.Payload.Length, ref request.Options,
												request.ReplyBuffer, request.ReplyBufferSize, GetReceiveTimeout());
						}
						else
						{
							request.ReplyCount = DomainLocator._pDb(icmpHandle, (int)_9cB.Address, request.Payload, (short)request.Payload.Length,
												ref request.Options, request.ReplyBuffer, request.ReplyBufferSize, GetReceiveTimeout());
						}
					}
					else
					{
						request.ReplyCount = DomainLocator._sVb(icmpHandle, (int)_9cB.Address, request.Payload, (short)request.Payload.Length,
											ref request.Options, request.ReplyBuffer, request.ReplyBufferSize, GetReceiveTimeout());
					}

					timer.Stop();
					request.RoundTripMs = timer.ElapsedMilliseconds;
				}
			}
			catch (Exception ex)
			{
				// The exception is kept on the request for SendThroughHelper to rethrow, since
				// this may run on a task thread.
				request.Error = ex;
			}
			finally
			{
				timer.Stop();
				request.Completed = true;

				// A zero reply count replaces Error, even one caught above: StatusRequestTimedOut
				// from _KkB() gives MailException 201, and anything else gives _tK with the text
				// of _R6A().
				if (request.ReplyCount == 0)
				{
					// An error occurred.
					if (DomainLocator._KkB() == StatusRequestTimedOut)
						request.Error = new MailException(201, "Timeout.");
					else
						request.Error = new MailException(_tK, DomainLocator._R6A());
				}
			}
		}

		/// <summary>
		/// Sizes above 65516 are clamped, so _v7b gets at most 65516 + 20 = 65536;
		/// GetMaxMessageSize subtracts the same 20 from _Ls().
		/// </summary>
		internal void SetMaxMessageSize(int size)
		{
            if (size > 65516) size = 65516;
			_v7b(size + 20);
		}

		internal int GetMaxMessageSize() { return _Ls() - 20; }
		/// <summary>
		/// With a socket, the live value is read into _Vob and read failures are ignored;
		/// otherwise, or on failure, the cached _Vob is returned.
		/// </summary>
		internal override int GetTimeToLive()
		{
			// Need to override in order to ask the underlying socket.
			if (_rEA != null)
			{
				try
				{
					_Vob = (int)_rEA.GetSocketOption((_tVA ? SocketOptionLevel.IPv6 : SocketOptionLevel.IP), SocketOptionName.IpTimeToLive);
				}
				catch { }
			}
			return _Vob;
		}

		internal override void SetTimeToLive(int ttl)
		{
			// 0 or less is stored as 255, and the value is cached even when no socket exists.
			_Vob = ttl > 0 ? ttl : 255;

			if (_rEA != null && _Vob != 0)
			{
				try
				{
					_rEA.SetSocketOption((_tVA ? SocketOptionLevel.IPv6 : SocketOptionLevel.IP), SocketOptionName.IpTimeToLive, _Vob);
				}
				catch (Exception ex)
				{
					// The failure is rethrown with code _tK and the full exception text.
					throw new MailException(_tK, "Could not set TimeToLive [" + ex.ToString() + "].");
				}
			}
		}

		// Multicast TTL functions
		private int GetMulticastTtl()
		{
			if (_rEA != null)
			{
				try
				{
					multicastTtl = (int)_rEA.GetSocketOption((_tVA ? SocketOptionLevel.IPv6 : SocketOptionLevel.IP), SocketOptionName.MulticastTimeToLive);
				}
				catch { }
			}

			return multicastTtl;
		}

		private void SetMulticastTtl(int ttl)
		{
			// 0 or less is cached as 1, but the socket option is set only for a nonzero argument,
			// and the argument is used as given.
			multicastTtl = ttl > 0 ? ttl : 1;

			if (_rEA != null && ttl != 0)
			{
				try
				{
					_rEA.SetSocketOption((_tVA ? SocketOptionLevel.IPv6 : SocketOptionLevel.IP), SocketOptionName.MulticastTimeToLive, ttl);
				}
				catch (Exception ex)
				{
					throw new MailException(_tK, "Could not set Multicast TimeToLive [" + ex.ToString() + "].");
				}
			}
		}

		protected override void RestoreSocketOptions() 
		{
			try
			{
				// If SetReceiveAllMode throws, the multicast TTL is skipped; any failure is
				// swallowed and multicastTtl re-read from the socket, and the base options are
				// restored regardless.
				SetReceiveAllMode(receiveAllMode);
				SetMulticastTtl(multicastTtl);
			}
			catch { multicastTtl = GetMulticastTtl(); }

			base.RestoreSocketOptions();
		}

		/// <summary>
		/// replyReceived is set first, so a waiting SendPacket finishes even when the packet is
		/// then dropped.
		/// </summary>
		public override void ProcessReceived(byte[] packet, string remoteAddress, int length)
        {
            replyReceived = true;
						
			// 
			// +--------+--------+--------+--------+
			// |type    | code	   |      checksum   |
			// +--------+--------+--------+--------+ 
			//
			// 0        1     2     3   ->  32 bits

			if (_tVA)
			{
				// For IPv6 the packet starts at the ICMP header, with no IP header before it.
				int type = packet[0];
				int code = packet[1];
				int headerSize = 4; // skip 4 bytes

				byte[] payload = new byte[packet.Length - headerSize];
				Array.Copy(packet, headerSize, payload, 0, payload.Length);

				// w/ v6 the checksum field is cleared before verifying.
				ushort receivedChecksum = BitConverter.ToUInt16(packet, 2);
				// The checksum field is zeroed in the caller's array itself, so the buffer is
				// changed by this call.
				Array.Copy(BitConverter.GetBytes((ushort)0), 0, packet, 2, 2);

				// v6 has a pseudo header which we need for the checksum.
				byte[] pseudoHeader = new byte[40];

				// Destination
				byte[] address = IPAddress.Parse(remoteAddress).GetAddressBytes();
				// Remote goes at 0 and local at 16, the reverse of the send side; since the
				// checksum just sums words, the order does not change it.
				Array.Copy(address, 0, pseudoHeader, 0, address.Length);

				// Source
				if (_rEA.LocalEndPoint != null)
					address = ((IPEndPoint)_rEA.LocalEndPoint).Address.GetAddressBytes();
				else
					address = _XZc.GetAddressBytes();
				Array.Copy(address, 0, pseudoHeader, 16, address.Length);

				CodecUtilities.WriteInt32(packet.Length, pseudoHeader, 32);
				CodecUtilities.WriteInt32(58, pseudoHeader, 36);

				ushort computedChecksum = ComputeChecksum(packet, 0, packet.Length, pseudoHeader);

				RaiseMessageReceived(type, code, payload, receivedChecksum == computedChecksum, remoteAddress, 0);
			}
			else
			{
				// IPv4
				//
				// 0					  15					   31
				// |     version header	|		  type of service		|	 total length		   |
				// |		 identification		|	    flags	|		  fragment offset	  |
				// | time to live			|	  protocol		|	  header checksum		   |
				// |				       source IP 							   |
				// |				     destination IP 							|
				// |		        options			  		    |     padding     | 
				// |	      option data				  				  |
				// |				data				   |
				//
				int icmpLength = (packet.Length - 20); //packet.Length contains ip data, icmpLength contains icmp only
				// The raw IPv4 packet carries a fixed 20-byte IP header first; with nothing after
				// it, the packet is ignored without an error.
				if (icmpLength <= 0) return;

				//if we get message too short, raise the error
				if (icmpLength < 8)
				{
					// Packets with 1 to 7 ICMP bytes raise ErrorMessageTooShort to the handler and
					// are dropped.
					MailException error = new MailException(ErrorMessageTooShort, "Message too short.");

					RaiseError(error.ErrorCode(), error.GetDescription());

						return;
				}

				// Check our checksum
				// does the checksum fail?
				ushort receivedChecksum = BitConverter.ToUInt16(packet, 22);
				// The checksum sits at bytes 22 and 23, after type and code at 20 and 21; it is
				// zeroed in place and recomputed over the ICMP part only.
				Array.Copy(BitConverter.GetBytes((ushort)0), 0, packet, 22, 2);

				ushort computedChecksum = ComputeChecksum(packet, 20, icmpLength, null);

				// NOTE: ip header length is NOT part of the data size
				int type = packet[20]; // Type
				int code = packet[21]; // Code
				int skip = 4;  //skip 4 bytes which are the type, code and checksum					

				// For a 28-byte packet, icmpLength is 8 and the payload is the 4 bytes from offset
				// 24.
				byte[] payload = new byte[icmpLength - skip];

				Array.Copy(packet, 20 + skip, payload, 0, payload.Length);


				RaiseMessageReceived(type, code, payload, receivedChecksum == computedChecksum, remoteAddress, 0);
			}
		}

		/// <summary>
		/// Delivered only when a handler exists and _IKA is null; the checksum result becomes 1 or
		/// 0, and elapsed is not passed to the handler.
		/// </summary>
		public virtual void RaiseMessageReceived(int type, int code, byte[] data, bool checksumValid, string remoteAddress, long elapsed)
		{
			if (handler != null && _IKA == null)
				handler.HandlePacket(type, code, data, checksumValid ? 1 : 0, remoteAddress);
		}

		public override void RaiseError(int code, string description)
		{
			if (handler != null)
				handler.HandleMessage(code, description);
		}

		#endregion //Private Class Methods

	} // class IcmpSocket

	// Define an internal class to hold message information.
	internal class PingRequest
	{
		/// <summary>
		/// Set false at the start of ExecuteEcho and true in its finally block, so it turns true
		/// even when the native call throws.
		/// </summary>
		public bool Completed; // to decide if we're done running asynchronously
		/// <summary>
		/// The number of reply records in ReplyBuffer; 0 makes ExecuteEcho set Error.
		/// </summary>
		public int ReplyCount; 
		public byte[] Payload = new byte[0]; // data sent

		public DomainLocator.IpOptionInfo Options;

		/// <summary>
		/// Native memory from DomainLocator._J8c; SendThroughHelper frees it with _8O on its error
		/// path and after the reply loop.
		/// </summary>
		public IntPtr ReplyBuffer = IntPtr.Zero;
		
		public int ReplyBufferSize;

		public System.Exception Error;

		public long RoundTripMs; // elapsed milliseconds
	}

	#endregion //type
}
