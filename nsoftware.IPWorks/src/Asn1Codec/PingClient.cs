using System;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using Support;

namespace Asn1Codec
{
	/// <summary>
	/// Sends one echo request per PingHost call and reports the reply or unreachable notice through
	/// IResponseEvents.
	/// </summary>
	internal class PingClient : IcmpSocket
	{
		public const int ErrorMessageCode = 127;
		private IResponseEvents events;

		internal PingClient(object owner, object syncObject) : base(null, syncObject)
		{
			if (owner is IResponseEvents)
			{
				events = (IResponseEvents)owner;
			}
			Reset();
		}


		public override void Reset()
		{
			packetSize = 64;
			unreachableCode = -1;
#pragma warning disable 612, 618
			identifier = 0;
			sentTicks = 0L;
			roundTripTime = 0L;
#pragma warning restore 612, 618
			responderAddress = "";
			responseStatus = "";

			dataCharValue = -1;
			// Despite its name, this sets the ICMP type to 8, the echo request.
			SetTimeToLive2(0x00000008);
			SetUseConnection(true);
			PadOddLength = false;
		}

		private long GetTicks()
		{
			// On Windows a positive high-resolution timestamp is preferred; otherwise
			// Environment.TickCount is used, in milliseconds.
			if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
			{
				try
				{
					long retVal = DomainLocator.GetTimestamp();
					if (retVal > 0) return retVal;
				}
				catch (Exception) { }
			}
			return Environment.TickCount;
		}

		protected internal override string HandleOption( PropertyRequest e )
		{
			if (e.Matches("ResponseStatus") && e.IsQuery()) { return responseStatus; }
			else if (e.Matches("DataCharValue"))
			{
				if (e.IsQuery())
				{
					return dataCharValue.ToString();
				}
				dataCharValue = e.GetInt();
			}
			else
			{
			       return base.HandleOption(e);
			}
			return "";
		}

		private long sentTicks = 0;
		private long roundTripTime = 0;

		private int packetSize = 64;
		internal int GetPacketSize()
		{
			return packetSize;
		}

		internal void SetPacketSize(int val)
		{
			// Clamped to 8..65515. The message buffer is grown to hold the size plus 4 bytes. For
			// example, 100 needs at least 104.
			if (val < 0x00000008) val = 0x00000008;
			if (val > 65515) val = 65515;
			packetSize = val;
			if (val + 4 > GetMaxMessageSize())
			{
				SetMaxMessageSize(val + 4);
			}
		}

		protected override bool ExpectsSingleReply()
		{
			return true;
		}


		private int unreachableCode = -1;

		private int identifier = 0;

		internal void SetTimeToLive2(int val)
		{
			SetIcmpType(val);
		}

		internal int GetTimeToLive2()
		{
			return GetIcmpType();
		}

		internal int GetIdentifier()
		{
			return identifier;
		}

		internal void SetIdentifier(int val)
		{
			identifier = val;
		}

		private string responderAddress = "";

		internal string GetResponderAddress()
		{
			return responderAddress;
		}

		private string responseStatus = "";
		private int dataCharValue = -1;

		internal void SendWithPattern(string host, string patternText)
		{
			RawDataChannel channel = new RawDataChannel(null, syncRoot);

			// Layout: 6 bytes of 0xFF, then 16 copies of the pattern. This fits the 102 bytes only
			// when the encoded pattern is 6 bytes long.
			byte[] packet = new byte[102];
			byte[] pattern = CodecUtilities.EncodeUtf8Bytes(CodecUtilities.TransformUtf8ToText(0x00000008, patternText));
			for (int i = 0; i < 6; i++)
			{
				packet[i] = 0xff;
			}
			for (int j = 0; j < 16; j++)
			{
				pattern.CopyTo(packet, 6 + j * pattern.Length);
			}
			channel.SetRemoteHost(host);
			// UDP port 9.
			channel.SetRemotePort(9);
			channel.SetActive(true);
			channel.SendData(packet);
		}

		internal int GetRoundTripTime()
		{
			return (int) roundTripTime;
		}

		internal bool IsComplete()
		{
			if (!IsActive()) return true;
			return (TimeoutCount <= 0);
		}

		internal void PingHost(string host)
		{
			try
			{
				responderAddress = "";
				if (host == null || host.Length == 0)
				{
					SetActive(false);
					return;
				}

				// A timeout requires a fresh connected session, so any open one is closed first.
				if (GetTimeoutCount() != 0x00000000)
				{
					SetActive(false);
					SetUseConnection(true);
				}
				SetRemoteHost(host);

				if (useIPv6 || (remoteAddress != null && remoteAddress.AddressFamily ==
					AddressFamily.InterNetworkV6))
				{
					// Over IPv6 the default type 8 is replaced by 128, the ICMPv6 echo request.
					if (GetTimeToLive2() == 0x00000008)
					{
						SetTimeToLive2(0x00000080);
					}
				}
				if (!IsActive())
				{
					if (GetTimeoutCount() == 0x00000000 || IsNonBlocking())
					{
						SetUseConnection(false);
					}
				}
				unreachableCode = -1;
				// The payload is the packet size minus 4, so the default 64 gives 60 bytes.
				byte[] payload = new byte[(int)packetSize - 4];
#pragma warning disable 612, 618
				sentTicks = GetTicks();
				// Mixing the send time, the previous id and this object's hash makes each
				// request's id differ, so stale replies can be ignored.
				identifier = (int)((uint) sentTicks + (uint)identifier ^ (uint)GetHashCode());
#pragma warning restore 612, 618
				byte[] idBytes = CodecUtilities.EncodeIntFixed(identifier, 4);
				Array.Copy(idBytes, 0, payload, 0, (int)idBytes.Length);
				// By default, bytes 0-3 hold the id, bytes 4-7 the send ticks and the rest 0x2A.
				// With DataCharValue set, everything after the id is that byte.
				if (dataCharValue < 0)
				{
					if (payload.Length > 4)
					{
						idBytes = CodecUtilities.ToBytesWithLength(sentTicks, 4);
						Array.Copy(idBytes, 0, payload, 4, Math.Min(payload.Length - 4, 4));
					}
					for (uint i = 8; i < payload.Length; i++)
						payload[i] = 0x2a;
				}
				else
				{
					for (uint i = 4; i < payload.Length; i++)
						payload[i] = (byte)dataCharValue;
				}

				if (!IsActive())
				{
					SetActive(true);
				}
				ResetSession();
				SendEchoRequest(payload, 0, (int)payload.Length);

				// With no timeout, or in non-blocking mode, results come only through events.
				if (GetTimeoutCount() == 0x00000000)
				{
					return;
				}
				else if (IsNonBlocking())
				{
					return;
				}
				lock (syncRoot)
				{
					while (IsActive())
					{
						WaitRemaining();
					}
				}
				if (unreachableCode != -1)
				{
					string message = GetUnreachableMessage(unreachableCode);
					ReportException(new MailException(ErrorMessageCode, message));
				}
			}
			catch (Exception ex)
			{
				roundTripTime = sentTicks = 0;
				throw ex;
			}
			finally
			{
				if (GetTimeoutCount() != 0x00000000)
				{
					if (IsActive())
					{
						if (!IsNonBlocking())
						{
							SetActive(false);
						}
					}
				}
				RaisePendingError();
			}
		}

		private string GetUnreachableMessage(int code)
		{
			switch (code)
			{
				case 0x00000000:
					return "Network unreachable.";
				case 0x00000001:
					return "Host unreachable.";
				case 0x00000002:
					return "Protocol unreachable.";
				case 0x00000003:
					return "Port unreachable.";
				case 0x00000004:
					return "Fragmentation needed and DF is set.";
				case 0x00000005:
					return "Source route failed.";
				case 0x00000006:
					return "Destination network down.";
				case 0x00000007:
					return "Destination host unknown.";
				case 0x00000008:
					return "Source host isolated.";
				case 0x00000009:
					return "Communication with destination network administratively prohibited.";
				case 0x0000000a:
					return "Communication with destination host administratively prohibited.";
				case 0x0000000b:
					return "Network unreachable for this type of service.";
				case 0x0000000c:
					return "Host unreachable for this type of service.";
			}
			return "Destination unreachable: " + code.ToString() + ".";
		}


		public override void RaiseMessageReceived(int messageType, int code, byte[] data, bool isFinal,
	                 string source, long dllRoundTrip)
		{
			int replyId = 0;
			int roundTrip = 0;

			// When the system ICMP helper is in use, the reply can arrive reported as type 8, so
			// it is treated as an echo reply.
			if (messageType == 8 && (IsIcmpDllEnabled() || IsIphlpDllEnabled()))
			{
				messageType = 0;
			}

			switch (messageType)
			{
				case 0:	// ICMP Reply
				case 129:	// ICMPv6 Reply
					if (data.Length < 4) return;
					replyId = CodecUtilities.ReadInt32At(data, 0);
					// With a timeout, only replies to the current id count; with no timeout, every
					// reply is reported.
					if (GetTimeoutCount() != 0 && replyId != identifier) return;
					roundTrip = CodecUtilities.ReadInt32At(data, 4);
#pragma warning disable 612, 618
					roundTripTime = (int)(GetTicks() - sentTicks);
#pragma warning restore 612, 618
					responderAddress = source;
					responseStatus = "OK";
					if (roundTrip != 0)
					{
						// A nonzero echoed timestamp yields the round trip from that timestamp.
						// The helper's own time takes priority when the helper is enabled.
						roundTrip = (int)(GetTicks() - roundTrip);
					}
					if (dllRoundTrip > 0)
					{
						if (IsIcmpDllEnabled() || IsIphlpDllEnabled())
						{
							roundTrip = (int)dllRoundTrip;
						}
					}
					RaiseResponse(replyId, source, responseStatus, roundTrip);
					if (GetTimeoutCount() != 0x00000000 && !IsNonBlocking())
					{
						SetActive(false);
					}
					break;
				case 1:	// ICMPv6 Destination Unreachable
				case 3:	// ICMP Destination Unreachable
					if (data.Length < 32) return;
					// The id sits at byte 28 of the quoted original datagram, so 32 bytes are
					// needed.
					replyId = System.BitConverter.ToInt32(data, 28);
					if (GetTimeoutCount() != 0 && replyId != identifier) return;
					unreachableCode = code;
					responseStatus = GetUnreachableMessage(unreachableCode);
#pragma warning disable 612, 618
					roundTripTime = (int)(GetTicks() - sentTicks);
#pragma warning restore 612, 618
					responderAddress = source;
					if (dllRoundTrip > 0)
					{
						if (IsIcmpDllEnabled() || IsIphlpDllEnabled())
						{
							roundTrip = (int)dllRoundTrip;
						}
					}
					RaiseResponse(replyId, source, responseStatus, roundTrip);
					if (GetTimeoutCount() != 0x00000000 && !IsNonBlocking())
					{
						SetActive(false);
					}
					break;
			}
		}

		public override void RaiseError(int code, string description)
		{
			if (events != null)
			{
				events.FireError(code, description);
			}
		}

		public void RaiseResponse(int requestId, string responseSource, string status, int responseTime)
		{
			if (events != null && lastError == null)
			{
				events.FireResponse(requestId, responseSource, status, responseTime);
			}
		}
	}
}
