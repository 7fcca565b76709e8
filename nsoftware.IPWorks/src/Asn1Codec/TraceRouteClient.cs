using System;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using Support;

namespace Asn1Codec
{
	/// <summary>
	/// Sends echo requests with a TTL that rises by one per hop until the target replies,
	/// maxHopCount is reached or the run stops.
	/// </summary>
	internal class TraceRouteClient : IcmpSocket
	{
		internal const int TraceErrorBase = 17000;
		internal const int BusyErrorCode = 17312;
		internal const int HopTimeoutCode = 17302;
		internal const int HopUnreachableCode = 17303;

		internal const int HopPending = 0;
		internal const int HopReplied = 1;
		internal const int HopUnreachable = 2;
		internal const int HopDestinationReached = 3;
		internal const int HopTimedOut = 4;
		
		private int currentHop;

		/// <summary>
		/// The sizes of hopStates and resolveResults; a hop index must stay below this.
		/// </summary>
		private const int MaxHops = 256;

		private int traceId;
		private bool resolveNames;
		private AsyncCallback resolveCallback;
		private int completedCount;

		private int maxHopCount = 64;

		private int hopTimeoutCount = 10;

		/// <summary>
		/// 1000 means hopTimeoutCount is in seconds, 1 means it is in milliseconds.
		/// </summary>
		private int timeoutUnit = 1000;

		private const int PayloadLength = 20;

		private int[] hopStates = new int[MaxHops];
		private IAsyncResult[] resolveResults = new IAsyncResult[MaxHops];

		private ITraceRouteEvents events;
		private ObjectList hops = new ObjectList();

		internal TraceRouteClient(object owner, object syncObject) : base(null, syncObject)
		{
			if (owner is ITraceRouteEvents)
			{
				events = (ITraceRouteEvents)owner;
			}
			resolveCallback = new AsyncCallback(this.OnResolved);
			Reset();
		}


		public override void Reset()
		{
			base.Reset();
			maxHopCount = 64;
			currentHop = 0;
			hopTimeoutCount = 10;
			timeoutUnit = 1000;
			traceId = 0;
			hopStates = new int[MaxHops];
			resolveNames = false;
			resolveResults = new IAsyncResult[MaxHops];
			completedCount = 0;
			hops = new ObjectList();
			running = false;
			SetTimeoutCount(0x0000003c);
			SetAbsoluteTimeout(true);
			// The ICMP helper is turned on only when the OS major version is greater than 5.
			if (Environment.OSVersion.Version.Major > 5)
			{
				SetIcmpDllEnabled(true);
			}
		}

		private long GetTicks()
		{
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
			if (e.Matches("HopTimeoutInMilliseconds"))
			{
				if (e.IsQuery())
				{
					if (timeoutUnit == 1)
					{ return "True"; }
					else
					{ return "False"; }
				}
				if (e.GetBool())
				{ timeoutUnit = 1; }
				else
				{ timeoutUnit = 1000; }
			}
			else
			{
			       return base.HandleOption(e);
			}
			return "";
		}

		private void ClearHops()
		{
			currentHop = 0;
			for (int i = 0; i < MaxHops; i++) hopStates[i] = 0;
			hops.Clear();
		}

		private bool IsHopInRange(int hop)
		{
			return hop >= 0 && hop <= currentHop && hop < MaxHops;
		}

		public ObjectList GetHops()
		{
			return hops;
		}

		public int GetCurrentHop()
		{
			return currentHop;
		}

		public int GetMaxHopCount()
		{
			return maxHopCount;
		}

		internal void SetMaxHopCount(int val)
		{
			maxHopCount = (val < 0) ? 0 : val;
		}

		internal int GetHopTimeoutCount()
		{
			return hopTimeoutCount;
		}

		internal void SetHopTimeoutCount(int val)
		{
			hopTimeoutCount = val;
		}



		private bool running = false;


		private void SetRunning(bool value)
		{
			if (running == value)
				return;
			running = value;
			SetActive(value);
		}

		private bool IsRunning()
		{
			return running;
		}

		public bool IsNotRunning()
		{
			return !running;
		}

		protected override int GetReceiveTimeout()
		{
			// Waits until the nearer of the overall deadline and one hop timeout; if both have
			// passed, the base timeout applies.
			int remaining =
				(int)(WaitStart + GetTimeoutCount() * TimeoutInMilliseconds - ArrayUtil.GetTicks());
			remaining = Math.Min(remaining, GetHopTimeoutCount() * timeoutUnit);
			if (remaining > 0) return remaining;
			return base.GetReceiveTimeout();
		}

		protected override bool ExpectsSingleReply()
		{
			return false;
		}

		internal void TraceRoute(string host)
		{
			if (host == null || host.Length == 0)
			{
				SetActive(false);
				return;
			}
			if (IsRunning())
			{
				throw new MailException(BusyErrorCode, "Busy performing current action.");
			}
			ResetSession();
			SetRunning(true);
			ClearHops();
			SetRemoteHost(host);

			if (useIPv6 || (remoteAddress != null && remoteAddress.AddressFamily ==
				AddressFamily.InterNetworkV6))
			{
				SetIcmpType(0x00000080);
			}
			else
			{
				SetIcmpType(0x00000008);
			}
			SetCode(0);
			// Lower 24 bits of the clock, written into payload bytes 1-3 so replies from other
			// traces are rejected. Byte 0 carries the hop index.
			traceId = (int)((GetTicks() & 0x00FFFFFF));

			byte[] payload = new byte[PayloadLength + 1];

			payload[1] = (byte)(traceId);
			payload[2] = (byte)(traceId >> 8);
			payload[3] = (byte)(traceId >> 16);
			int i;
			for (i = 4; i < PayloadLength; i++) { payload[i] = 0x2A; }

			try
			{
				completedCount = 0;
				HopRecord record = null;
				currentHop = 0;
				// A maxHopCount of 0 means up to 255 hops.
				while (currentHop < (maxHopCount == 0 ? 255 : maxHopCount) && IsActive())
				{
					record = new HopRecord();
					hops.Add(record);
					resolveResults[currentHop] = null;
					payload[0] = (byte)(currentHop);
					SetTimeToLive(currentHop + 1);
					record.sentTicks = GetTicks();

					while (true)
					{
						try
						{
							SendEchoRequest(payload, 0, payload.Length);
							break;
						}
						catch (MailException ex)
						{
							// Codes 135 and 201 make the send wait and retry; after 201 the hop is
							// given up and its reply is awaited without sending.
							if (ex.ErrorCode() == 135 ||
								ex.ErrorCode() == 201)
							{
								lock (syncRoot)
								{
									WaitRemaining();
								}
								if (ex.ErrorCode() == 201)
								{
									break;
								}
							}
							else
							{
								throw ex;
							}
						}
					}
					lock (syncRoot)
					{
						while (hopStates[currentHop] == 0 && IsActive())
						{
#pragma warning disable 612, 618
							// The hop is marked timed out (state 4) once the hop timeout has
							// passed since its send.
							if (GetTicks() > record.sentTicks + hopTimeoutCount * timeoutUnit)
							{
								record.SetAddress("");
								hopStates[currentHop] = 4;
								break;
							}
#pragma warning restore 612, 618
							WaitRemaining();
						}
						string message = "Hop " + currentHop;
						if (hopStates[currentHop] == 4)
						{
							record.SetRoundTrip(-1);
							message += " timed out.";
							record.SetStatusCode(HopTimeoutCode);
							record.SetStatusText(message);
							RaiseError(HopTimeoutCode, message);
							// A timed-out hop has no address to resolve, so it counts as completed
							// at once.
							++completedCount;
						}
						else if (hopStates[currentHop] == 2)
						{
							message += " destination unreachable.";
							record.SetStatusCode(HopUnreachableCode);
							record.SetStatusText(message);
							RaiseError(HopUnreachableCode, message);
						}
						ReportHop(currentHop, record.GetAddress(),  record.GetRoundTrip());
					}
					currentHop++;
				}
			}
			finally
			{
				try
				{
					if (resolveNames)
					{
						lock (syncRoot)
						{
							// With name resolution on, the run stays active until every hop's
							// lookup callback has arrived.
							while ((completedCount < currentHop) && IsRunning())
							{
								WaitRemaining();
							}
						}
					}
				}
				finally
				{
					SetRunning(false);
				}
			}
		}

		internal bool IsResolvingNames()
		{
			return resolveNames;
		}

		internal void SetResolveNames(bool value)
		{
			resolveNames = value;
		}

		internal void StartTraceRoute(string host)
		{
			TraceRoute(host);
		}

		internal void ReportHop(int hop, string address, int roundTrip)
		{
			if (resolveNames)
			{
				if (address.Length > 0)
				{
					if (resolveResults[hop] == null)
					{
						// The hop index travels as the async state, so OnResolved can find the
						// record.
						resolveResults[hop] = Dns.BeginResolve(address, resolveCallback, hop);
					}
				}
			}
			// Hop numbers reported to events are 1-based.
			OnHop(hop + 1, address, roundTrip);
		}

		private void OnResolved(IAsyncResult ar)
		{
			int hop = (int)(ar.AsyncState);
			// A lookup from an earlier trace, whose slot has since been reused, is not applied.
			if (resolveResults[hop] == ar)
			{
				HopRecord record = (HopRecord)hops.GetItem(hop);

				try
				{
					IPHostEntry entry = Dns.EndResolve(ar);
					record.SetHostName(entry.HostName);
				}
				catch (Exception ex)
				{
					record.SetHostName("Address could not be resolved. " + ex.Message);
				}
				OnHopResolved(hop + 1, 0, record.GetHostName());
			}
			lock (syncRoot)
			{
				++completedCount;
				SystemUtil.PulseAll(syncRoot);
			}
		}

		private bool IsIPv6Target()
		{
			return useIPv6 || (remoteAddress != null && remoteAddress.AddressFamily ==
				AddressFamily.InterNetworkV6);
		}


		public override void RaiseMessageReceived(int messageType, int code, byte[] data, bool isFinal,
	                 string source, long dllRoundTrip)
		{
#pragma warning disable 612, 618
			long now = GetTicks();
#pragma warning restore 612, 618
			int hop = 0;
			switch (messageType)
			{
				case 8:		// ICMP Echo
					// Our own echo request is seen only when the helper is in use, and it is then
					// handled with hop 0.
					if (!IsIcmpDllEnabled() && !IsIphlpDllEnabled()) return;
					break;
				case 0:		// ICMP Reply
				case 129:		// ICMPv6 Reply
					if (!IsIcmpDllEnabled() && !IsIphlpDllEnabled())
					{
						if (data.Length < 4) return;
						if ((data[1] |
							((data[2]) << 8) |
							((data[3]) << 16))
							!= traceId) return;
					}
					hop = data[0];
					if (!IsHopInRange(hop)) return;
					hopStates[hop] = 1;
					break;
				case 1:		// ICMPv6 Destination Unreachable
				case 3:		// ICMP Destination Unreachable
				case 11:		// ICMP Time Exceeded
					if (!IsIcmpDllEnabled() && !IsIphlpDllEnabled())
					{
						if (data.Length < 32) return;
						// The trace id is read from the quoted probe. IPv6 places it PayloadLength
						// bytes further on. The hop index is the byte just before the id.
						int offset = 29 + (IsIPv6Target()?PayloadLength:0);
						if ((data[offset] |
							((data[(offset + 1)]) << 8) +
							((data[(offset + 2)]) << 16))
							!= traceId) return;
						hop = data[offset-1]; 
					}
					else
					{
						// The helper does not quote the probe, so the reply is assigned to the hop
						// in progress.
						hop = currentHop;
					}
					if (!IsHopInRange(hop)) return;
					// Destination unreachable becomes state 2 and anything else becomes state 3,
					// taking the codes for the family in use.
					hopStates[hop] =(IsIPv6Target()) ? (messageType == 1 ? 2 : 3) :
						(messageType == 3 ? 2 : 3);
					break;
				default:
					return;
			}
			HopRecord record =(HopRecord)hops.GetItem(hop);
			// The difference is masked to 32 bits to survive a wrapped tick count.
			int roundTrip = (int)( (now - record.sentTicks) & 0x00000000FFFFFFFF);
			if (dllRoundTrip > 0)
			{
				if (IsIcmpDllEnabled() || IsIphlpDllEnabled())
				{
					roundTrip = (int)dllRoundTrip;
				}
			}
			// A reply slower than the hop timeout counts as a timeout.
			if (roundTrip < hopTimeoutCount * timeoutUnit)
			{
				record.SetAddress(source);
				record.SetRoundTrip(roundTrip);
			}
			else
			{
				hopStates[hop] = 4;
			}
			if (hopStates[hop] == 1)
			{
				// An echo reply means the target was reached, which ends the main loop.
				SetActive(false);
			}
			SystemUtil.PulseAll(syncRoot);
		}

		public override void RaiseError(int code, string description)
		{
			if (events != null)
			{
				events.FireError(code, description);
			}
		}

		public virtual void OnHop(int hopNumber, string hostAddress, int responseTime)
		{
			if (events != null && lastError == null)
			{
				events.FireHop(hopNumber, hostAddress, responseTime);
			}
		}

		public virtual void OnHopResolved(int hopNumber, int statusCode, string hostName)
		{
			if (events != null && lastError == null)
			{
				events.FireHopResolved(hopNumber, statusCode, hostName);
			}
		}
	}
}
