/*
 * Looks up a domain's mail servers over DNS by building a single MX query, sending it and blocking
 * until a matching reply arrives or a deadline passes. QueryMailServers writes the request id into
 * the packet and, when _rWb is positive, records it in busyRequestId. It then calls _MNb and waits
 * under the _Jlb lock while busyRequestId stays non-zero. OnDataIn parses the reply with
 * ReadDomainName and reports each MX record through RaiseResponse. RaiseResponse clears
 * busyRequestId when the reply id matches, which ends the wait; OnError and the finally block also
 * clear it. The lowest-preference exchange is kept as bestMailServer.
 */
using System;

using Support;

//SMTP DNS Lookup
namespace Asn1Codec {
	internal class MailExchangeQuery : RawDataChannel
	{
		/// <summary>
		/// Id of the query a QueryMailServers call is waiting on; 0 means idle and lets a new query
		/// start.
		/// </summary>
		private int busyRequestId;                                   // Busy == 0 .. All other values are busy
		/// <summary>
		/// Id placed in the next query header; the increment in QueryMailServers and SetRequestId
		/// both keep it within 1..0x7fff.
		/// </summary>
		protected internal int requestId = 1;
		public const int BusyErrorCode = 530;
		private string bestMailServer = "";
		private string queryDomain = "";
		private string errorText = "";
		private IDnsEvents dnsEvents;
		private const int DnsPort = 53;

		public MailExchangeQuery(Object e, Object o) : base(e, o) {
			if (e is IDnsEvents) dnsEvents = (IDnsEvents)e;
			ResetState();
		}

		public override void Reset() {
			ResetState();
		}

		private void ResetState() {
			bestMailServer = "";
			queryDomain = "";
			requestId = 1;
			busyRequestId = 0;
			errorText = "";

			try {
				SetPort(DnsPort);
			} catch (MailException) {
			}
		}

		/// <summary>
		/// Appends the dotted name at offset to name and returns the offset just past the name as
		/// it appears at that position, or packet.Length if the data is malformed. For example,
		/// "\x03abc\x03com\x00" at 12 yields "abc.com" and returns 21. A compression pointer C0 0C
		/// at offset 30 jumps to 12 but returns 32.
		/// </summary>
		private int ReadDomainName(byte[] packet, int offset, TextBuilder name) {
			int resumeOffset;
			int result;
			int jumps;

			if (offset >= packet.Length) return packet.Length;

			resumeOffset = 0;
			jumps = 0;

			while (packet[offset] != 0)
				if ((packet[offset] & 0xc0) > 0) {
					// Counting jumps against half the packet length stops a loop of pointers that
					// refer to each other.
					if (offset + 2 > packet.Length || ++jumps > packet.Length / 2) return packet.Length;
					// Only the first pointer sets the resume point, because the caller continues
					// after the name's first occurrence.
					if (resumeOffset == 0) resumeOffset = offset + 2;
					offset = CodecUtilities.ReadBigEndianInt(packet, offset, 2) & 0x3fff;
					if (offset >= packet.Length) return packet.Length;
				} else {
					// Rejects a label whose bytes, plus the next length byte, would run past the
					// packet.
					if (offset + 1 + packet[offset] >= packet.Length) return packet.Length;
					if (name.Length > 0) name.Append('.');
					name.Append(CodecUtilities.DecodeLatin1Range(packet, offset + 1, packet[offset]));
					offset += packet[offset] + 1;
				}

			if (resumeOffset > 0) result = resumeOffset;
			else result = offset + 1;

			return result;
		}

		public override void OnDataIn(byte[] data, string host, int port) {
			TextBuilder domain = new TextBuilder();
			int responseId;
			int responseCode;
			int offset;
			int questionCount;
			int answerCount;

			// A DNS header is 12 bytes; shorter data is dropped without raising anything.
			if (data.Length < 12) return;

			responseId = CodecUtilities.ReadBigEndianInt(data, 0, 0x002);
			// The low four bits of the fourth byte carry the response code.
			responseCode = data[3] & 0x0f;
			offset = 12;

			if (responseCode != 0)
				switch (responseCode) {
					case 1:
						errorText = "Format error";
						break;
					case 2:
						errorText = "Server failure";
						break;
					case 3:
						errorText = "Name error";
						break;
					case 4:
						errorText = "Not implemented";
						break;
					case 5:
						errorText = "Refused";
						break;
					default:
						errorText = "Unknown Error";
						break;
				}
			else {
				questionCount = CodecUtilities.ReadBigEndianInt(data, 4, 0x002);
				answerCount = CodecUtilities.ReadBigEndianInt(data, 6, 0x002);

				if (answerCount == 0) {
					errorText = "No mail servers were found.";
					RaiseResponse(responseId, domain.GetText(), "", 0, 0, 100, errorText, false);
					return;
				}

				// Each question is a name followed by 4 bytes of type and class. All question
				// names go into the one domain builder, so several questions join with dots.
				for (int question = 0; question < questionCount; question++) {
					offset = ReadDomainName(data, offset, domain) + 4;
				}

				string bestServer;
				int bestPreference;
				bestServer = "";
				bestPreference = 65535;
				bool mxFound = false;

				for (int answer = 0; answer < answerCount; answer++)
				{
					TextBuilder exchange = new TextBuilder();
					offset = ReadDomainName(data, offset, exchange);
					int recordType = CodecUtilities.ReadBigEndianInt(data, offset, 0x002);
					offset += 2;
					int recordClass = CodecUtilities.ReadBigEndianInt(data, offset, 0x002);
					offset += 2;
					int timeToLive = CodecUtilities.ReadBigEndianInt(data, offset, 0x004);
					offset += 4;
					int dataLength = CodecUtilities.ReadBigEndianInt(data, offset, 0x002);
					offset += 2;
					// Type 15 with class 1 is an MX record. Other records are skipped by
					// dataLength at the end of the loop.
					if (recordType == 15 && recordClass == 1)
					{
						int preference = CodecUtilities.ReadBigEndianInt(data, offset, 0x002);
						mxFound = true;
						exchange = new TextBuilder();
						ReadDomainName(data, offset + 2, exchange);
						// The strict comparison keeps the earlier record on a tie: preferences 10,
						// 5, 5 select the second record.
						if (preference < bestPreference) {
							bestPreference = preference;
							bestServer = exchange.GetText();
						}
						RaiseResponse(responseId, domain.GetText(), exchange.GetText(), preference, timeToLive, responseCode, "OK", false);
					}
					offset += dataLength;
				}
				// Status 100 marks a reply that had answers but none of them MX.
				if (!mxFound) {
					errorText = "No mail servers were found.";
					RaiseResponse(responseId, domain.GetText(), "", 0, 0, 100, errorText, false);
					return;
				}
				bestMailServer = bestServer;
				errorText = "OK";
				return;
			}

			ReadDomainName(data, offset, domain);
			RaiseResponse(responseId, domain.GetText(), "", 0, 0, responseCode, errorText, false);
		}

		public virtual void RaiseResponse(int responseId, string domain, string mailServer, int preference, int timeToLive, int statusCode, string description, bool lastResponse) {
			// A reply carrying the awaited id clears the busy mark and pulses _Jlb, waking the
			// loop in QueryMailServers.
			if (responseId == busyRequestId) {
				busyRequestId = 0;
				SystemUtil.PulseAll(_Jlb);
			}

			if (dnsEvents != null) dnsEvents.FireResponse(responseId, domain, mailServer, preference, timeToLive, statusCode, description, lastResponse);
		}

		public override void OnError(int code, string description) {
			busyRequestId = 0;  // needed to reset object
			if (dnsEvents != null) dnsEvents.FireError(code, description);
		}

		public void QueryMailServers(string address) {
			// The busy check and the mark are done under _Jlb, so two callers cannot both start a
			// query.
			lock (_Jlb) {
                // A null or empty address only clears state and calls _YFb(false); Cancel relies
                // on this.
                if (address == null || address.Length == 0)
                {
					bestMailServer = "";
					errorText = "";
					busyRequestId = 0;
					try {
						_YFb(false);
					} catch (MailException) {
					}
					return;
				}
				else
				{
					if (busyRequestId != 0)
				    {
					    throw new MailException(BusyErrorCode, "Busy performing current action.");
				    }
                    else
                    {
					    // When _rWb is not positive, busyRequestId stays 0, so the wait loop below
					    // does not run.
					    if (_rWb > 0) busyRequestId = requestId;
                    }
				}
			}

			bestMailServer = "";
			errorText = "";

			byte[] addressBytes;
			string name;
			byte[] packet;
			int position;
			int labelStart;
			int dotIndex;

			queryDomain = address;
			addressBytes = CodecUtilities.EncodeUtf8Bytes(address);
			name = address;
			labelStart = name.LastIndexOf('@') + 1;
			packet = new byte[13 + address.Length - labelStart + 5];
			position = 0;
			packet[position++] = (byte)(requestId >> 0x08);
			packet[position++] = (byte)requestId;
			// Flags 0x0100 ask for recursion; the next pair sets the question count to 1.
			packet[position++] = 0x01;
			packet[position++] = 0x00;
			packet[position++] = 0x00;
			packet[position++] = 0x01;
			packet[position++] = 0x00;
			packet[position++] = 0x00;
			packet[position++] = 0x00;
			packet[position++] = 0x00;
			packet[position++] = 0x00;
			packet[position++] = 0x00;
			// Each dot-separated part becomes a length byte followed by its bytes: "ex.com"
			// becomes 02 'e' 'x' 03 'c' 'o' 'm'.
			do
			{
				dotIndex = address.IndexOf('.', labelStart);
				int labelLength;
				if (dotIndex == -1)
				    labelLength = name.Length - labelStart;
				else
					labelLength = dotIndex - labelStart;
				packet[position++] = (byte)labelLength;
				ArrayUtil.Copy(addressBytes, labelStart, packet, position, labelLength);
				position += labelLength;
				labelStart = dotIndex + 1;
			} while (dotIndex != -1);
			// The zero byte ends the name, followed by type 15 (MX) and class 1.
			packet[position++] = 0x00;
			packet[position++] = 0x00;
			packet[position++] = 0x0f;
			packet[position++] = 0x00;
			packet[position++] = 0x01;

			// The id wraps inside 1..0x7fff: 0x7fff + 1 masks to 0, which is bumped to 1.
			requestId++;
			requestId &= 0x7fff;
			if (requestId == 0)
				requestId++;
			try
			{
				long startTime;
				startTime = ArrayUtil.CurrentTimeMillis();

				if (!_PeA()) _YFb(true);
				_MNb(packet);
				lock (_Jlb)
				{
					while (_PeA() && busyRequestId != 0)
					{
						int remaining;
						// Milliseconds left before startTime plus _rWb * _HAB; reaching zero
						// throws error 201.
						remaining = (int)(startTime + _rWb * _HAB - ArrayUtil.CurrentTimeMillis());
						if (remaining <= 0) throw new MailException(201, "Timeout.");
						_feB(remaining);
					}
				}
			}
			finally
			{
			    // Clearing the mark even after a timeout or send failure lets the next query
			    // start.
			    lock (_Jlb)
				{
				    busyRequestId = 0;
				}
			}
		}

		internal override void Cancel() {
			QueryMailServers(null);
		}

		public int GetPort() { return _6J(); }
		public void SetPort(int value) { _62(value); }

		public string GetHost() { return _fb(); }
		public virtual void SetHost(string value) { _Hvb(value); }
		public string GetQueryDomain() { return queryDomain; }

		public bool IsIdle() { return busyRequestId == 0 ? true : false; }

		public string GetBestMailServer() { return bestMailServer; }
		public int GetRequestId()
        {
            lock (_Jlb)
            {
                return requestId;
            }
        }

		public void SetRequestId(int value) {
			lock (_Jlb)
            {
                // Ids outside 1..0x7fff throw error 202, matching the wraparound range above.
                if (value < 1 || value > 0x7fff)
                    throw new MailException(202, "RequestId out of range.");
                requestId = value;
            }
        }

		public virtual string GetErrorText() { return errorText; }

		public virtual int GetRetryDelay() {return 0;}
	}
}
