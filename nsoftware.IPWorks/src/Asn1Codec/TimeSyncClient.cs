/*
 * Obtains the current time from a server using either NTP or the time protocol, selected by
 * protocol, and turns the reply into UTC and local time strings. RunAction marks currentAction
 * under _Jlb, builds the request and calls _MNb. It then loops on _qdB until OnDataIn fills
 * timeText. The finally block always resets currentAction, so a failed run does not leave the
 * client busy.
 */
using System;

using Support;


//Time Configure
namespace Asn1Codec {
	internal class TimeSyncClient : RawDataChannel
	{
		public const int ControlBusyCode = 1000;

		private const long EpochOffsetEasternMs = 2208970800000L;
		private const long EasternOffsetMs = 18000000L;
		private const long EpochOffsetMs = 2208988800000L;

		private const int ActionNone = 0;
		private const int ActionSetSystemTime = 1;
		private const int ActionQuery = 2;
		protected internal const int ProtocolTime = 0;
		protected internal const int ProtocolNtp = 1;
		private const int HeaderOffset = 0;
		private const int HeaderLeapBits = 2;
		private const int HeaderVersionModeBits = 5;
		private const int StratumOffset = 1;
		private const int PollOffset = 2;
		private const int PrecisionOffset = 3;
		private const int RootDelayOffset = 4;
		private const int RootDispersionOffset = 8;
		private const int ReferenceIdOffset = 12;
		private const int ReferenceTimestampOffset = 16;
		private const int OriginateTimestampOffset = 24;
		private const int ReceiveTimestampOffset = 32;
		private const int TransmitSecondsOffset = 40;
		private const int TransmitFractionOffset = 44;
		private const int NtpPacketLength = 48;

		/// <summary>
		/// 1 selects NTP (48-byte request, seconds read at offset 40); 0 selects the time protocol
		/// (seconds read at offset 0).
		/// </summary>
		protected internal int protocol = 1;
		/// <summary>
		/// Non-zero while a Query or SetSystemTime run is in progress; a second run started then
		/// throws ControlBusyCode.
		/// </summary>
		private int currentAction;
		private string timeText = "";
		private string localTimeText = "";
		private int port = 123;
		private string server = "pool.ntp.org";
		private bool returnSecondsFraction;
		private IErrorEvents errorEvents;

		public TimeSyncClient(Object e, Object o) : base(e,o) {
			if (e is IErrorEvents) errorEvents = (IErrorEvents)e;
			ResetState();
		}

		public override void Reset() {
			ResetState();
		}

		private void ResetState() {
			protocol = 1;
			currentAction = 0;
			timeText = "";
			localTimeText = "";
			port = 123;
			server = "pool.ntp.org";
			returnSecondsFraction = false;
		}

		public void Query() {
			Execute(2);
		}
		public void SetSystemTime() {
			Execute(1);
		}

		/// <summary>
		/// Only "ReturnSecondsFraction" is handled here. A query returns the flag's text, a set
		/// returns an empty string, and any other name goes to the base class.
		/// </summary>
		protected internal override string HandleSetting(PropertyRequest request) {
			if (request.Matches("ReturnSecondsFraction")) {
				if (request.IsQuery()) return returnSecondsFraction.ToString();
				returnSecondsFraction = request.GetBool();
			} else return base.HandleSetting(request);
			return "";
		}

		public int GetCurrentAction() { return currentAction; }

		internal override void ClearResults() {
			timeText = localTimeText = "";
			base.ClearResults();
		}

		internal override void Cancel() {
			lock (_Jlb) {
				base.Cancel();
				timeText = localTimeText = "";
				SystemUtil.PulseAll(_Jlb);
			}
		}


		public bool IsIdle() { return currentAction == 0; }
		public void Execute(int action) {
			RunAction(action);
		}
		private void RunAction(int action) {
			if (action == ActionNone) {
				Cancel();
				return;
			}

			ByteBuffer packet;

			lock (_Jlb) {
				if (currentAction != ActionNone) {
					throw new MailException(ControlBusyCode, "Control is busy performing current action.");
				}

				ClearResults();
				currentAction = action;
			}
			
			// The port and server are applied anew on every run, so setters called between runs
			// take effect on the next one.
			_62(port);
			_Hvb(server);

			packet = new ByteBuffer();
			try {
				if (protocol == ProtocolNtp) {
					packet.Append((byte)27);               // Leap Indicator : 00, Version Number : 011, Mode : 011
					for (int index = 1; index < NtpPacketLength; index++) packet.Append((byte)0);  // Rest of fields are all 0          
				}
				else {
					packet.Append(CodecUtilities.EncodeLatin1Bytes("time?"));
				}

				_YFb(true);
				_MNb(packet.ToArray());
				lock (_Jlb) {
					// Blocks until OnDataIn sets a non-empty timeText.
					while (timeText.Length == 0) {
						_qdB();
					}
				}
			}
			finally {
				currentAction = 0;
				_YFb(false);
			}
		}

		public string GetLocalTime() { return localTimeText; }

		public string GetTime() { return timeText; }

		public int GetPort() { return port; }

		public void SetPort(int value) { port = value; }

		public string GetServer() { return server; }

		public void SetServer(string value) { server = value; }

		public int GetProtocol() { return protocol; }

		/// <summary>
		/// Changing the protocol also resets the port: 123 for NTP, 37 otherwise. Values outside
		/// 0..1 throw error 202.
		/// </summary>
		public void SetProtocol(int value) {
			if (value < 0 || value > 1)
				throw new MailException(202, "Invalid Protocol.");

			protocol = value;
			if (value == ProtocolNtp)
				SetPort(123);
			else
				SetPort(37);
		}

		//
		// base interface methods
		//

		public override void OnError(int code, string description) {
			if (errorEvents != null) errorEvents.FireError(code, description);
		}

		public override void OnDataIn(byte[] data, string host, int remotePort) {

			try {
				_YFb(false);
			} catch (MailException) {
			}

			int secondsOffset = 0;
			int fractionOffset = -1;

			if (protocol == ProtocolNtp) {
				secondsOffset = TransmitSecondsOffset;
				fractionOffset = TransmitFractionOffset;
			}

			// Masking to 32 bits reads the seconds as unsigned.
			long seconds = CodecUtilities.ReadBigEndianLong(data, secondsOffset, 4) & 0xffffFFFFL;
			long fraction = 0;

			// The time protocol leaves fractionOffset at -1, so fraction stays 0. An NTP reply
			// shorter than 48 bytes is also left without a fraction.
			if (fractionOffset > 0 && data.Length >= fractionOffset + 4) {
				fraction = CodecUtilities.ReadBigEndianLong(data, fractionOffset, 4) & 0xffffFFFFL;
				// Scales the 32-bit binary fraction to four decimal digits with rounding:
				// 0x80000000 gives 0.5 × 10000 = 5000.
				fraction = (int)((double)fraction / 0x100000000 * 10000 + .5);
			}

			DateTime utcTime = new DateTime(1900, 1, 1, 0, 0, 0, 0, DateTimeKind.Utc);
			// Seconds count from 1900-01-01 UTC; the local string is converted from that UTC
			// value.
			utcTime = utcTime.AddMilliseconds(seconds * 1000);
			DateTime localTime = utcTime.ToLocalTime();
			// A SetSystemTime run always reaches the catch, which passes error _tK to _5. The time
			// strings are still filled afterwards.
			try {
				if (currentAction == ActionSetSystemTime)
					throw new MailException(_tK, "Operation not supported on this buid");
			}
			catch (Exception ex) {
				string message = "Could not set system time: " + MailException.GetMessageText(ex);
				_5(new MailException(_tK, message));
			}
			timeText = utcTime.ToString("MM/dd/yyyy HH:mm:ss");
			// With the flag set, the four-digit fraction is appended, as in ".5000".
			if (returnSecondsFraction)
				timeText = timeText + "." + fraction.ToString("d4");
			localTimeText = localTime.ToString("MM/dd/yyyy HH:mm:ss");
		}


	}
}
