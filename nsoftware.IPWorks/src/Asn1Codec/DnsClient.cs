/*
 * Builds DNS query packets and sends them over UDP, over TCP, or through a query control used for
 * other transports. It decodes the replies into three record lists: answer, authority and
 * additional. Each lookup clears earlier results, encodes the name as labels and sends the packet.
 * When a timeout is set, it then waits on the shared sync root until the reply handler has set the
 * error text. Replies reach OnDataIn either as wire-format bytes or, for transport 3 with DoH
 * method 2, as JSON; both paths fill the record lists, write the optional protocol log and raise
 * the response event. Over TCP, ClientEventAdapter removes the two-byte length prefix and passes
 * each complete message to the same handler.
 */
using Support;
using System;
using System.Collections;
using System.Globalization;
using System.Text;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography;

namespace Asn1Codec {
	internal class DnsClient : MailExchangeQuery {
		// record source values
		public const int SourceAnswer = 0;
		public const int SourceAuthority = 1;
		public const int SourceAdditional = 2;
		public const int SourceAll = 3;

		// connection mode values
		public const int ConnectionAuto = 0;
		public const int ConnectionUdp = 1;
		public const int ConnectionTcp = 2;

		// error codes
		protected internal const int ErrorNone = 0;
		protected internal const int ErrorInvalidRecordIndex = 220;
		protected internal const int ErrorInvalidLength = 221;
		protected internal const int ErrorInvalidRecordSource = 222;
		protected internal const int ErrorUnsupported = 223;
		protected internal const int ErrorNoServer = 224;
		protected internal const int ErrorInvalidAddress = 225;

		/// <summary>
		/// Used as the multiplier that joins big-endian bytes, so a high byte of 1 and a low byte
		/// of 44 give 1 * 256 + 44 = 300.
		/// </summary>
		private const int ByteRange = 256;

		public const int AnswerSection = 0;
		public const int AuthoritySection = 1;
		public const int AdditionalSection = 2;

		/// <summary>
		/// Picks the list CurrentRecordSet returns: values 0 to 2 index recordSets directly, and 3
		/// merges all three lists.
		/// </summary>
		private int recordSource;

		private string queryName = "";
		/// <summary>
		/// Holds a wire type number, except that 100 is turned into a reverse lookup by DoLookup.
		/// </summary>
		private int queryType = 1;
		private bool recursionDesired = true;
		private int replyCode;
		private int queryClass = 1;
		private string errorText = "";
		/// <summary>
		/// Comes from the 512 bit of the flags in a binary reply and is readable only through the
		/// ResponseTruncated setting.
		/// </summary>
		private bool responseTruncated;
		private ByteBuffer responseBuffer = new ByteBuffer(); // Response buffer
		/// <summary>
		/// Index 0 holds answer records, 1 authority and 2 additional, matching the Section and
		/// Source constants.
		/// </summary>
		private ObjectList[] recordSets = new ObjectList[3];

		/// <summary>
		/// True while the response event runs, so DoLookup waits instead of clearing the lists the
		/// event handler may still be reading.
		/// </summary>
		private bool firingResponse;
		private bool protocolLogEnabled;
		private IResponseSslEvents events;
		private TextBuilder protocolLog = new TextBuilder();
		private TcpClientControl tcpClient;
		private ClientEventAdapter tcpAdapter;
		/// <summary>
		/// Chosen again on every lookup: Lookup sets it from connectionMode, and in mode 0 a
		/// truncated reply switches it on.
		/// </summary>
		private bool useTcp;
		/// <summary>
		/// Uses the Connection constants: 0 is auto, 1 is UDP and 2 is always TCP.
		/// </summary>
		private int connectionMode = 1;
		private int transportType;
		private string dohUrl = "";
		/// <summary>
		/// Null when transportType is 0; in that case the base class socket methods do the sending
		/// and waiting.
		/// </summary>
		private DnsQueryControl queryControl;
		private int dohMethod;
		private bool useIdns;

		public DnsClient(object eventTarget, object syncRoot) : base(eventTarget, syncRoot) {
			if (eventTarget is IResponseSslEvents) {
				events = (IResponseSslEvents)eventTarget;
			}
			// Runs after events is assigned, because SetTransportType inside Initialize passes
			// events to any DnsQueryControl it builds.
			Initialize();
		}

		public override void Reset() {
			Initialize();
		}

		private void Initialize() {
			queryName = "";
			queryType = 1;
			recursionDesired = true;
			queryClass = 1;
			recordSource = 0;
			replyCode = 0;
			errorText = "";
			responseBuffer = new ByteBuffer();
			recordSets = new ObjectList[3];
			firingResponse = false;
            protocolLogEnabled = false;
			protocolLog = new TextBuilder();
			tcpClient = null;
			tcpAdapter = null;
			useTcp = false;
			connectionMode = 1;
			// Transport 0 leaves queryControl null, so a fresh client sends through the base class
			// socket.
			SetTransportType(0);
			dohUrl = "";
			dohMethod = 0;
			useIdns = false;

			// Creates the TCP client and adapter so that TCP fallback is ready; the adapter feeds
			// reassembled replies back into OnDataIn.
			tcpClient = new TcpClientControl(null, SyncRoot);
			tcpAdapter = new ClientEventAdapter(this, tcpClient);
			tcpClient.SetEventTargets(tcpAdapter);

			// The lists must exist before ClearResults runs, because it calls Clear on every slot.
			for (int i = 0; i < recordSets.Length; i++) {
				recordSets[i] = new ObjectList();
			}
			SetRecursionDesired(true);

            ClearResults();
			try {
				// Any MailException from enabling data reception is swallowed, so construction and
				// Reset do not fail on it.
				SetAcceptData(true);
			} catch (MailException) {
			}
		}

		/// <summary>
		/// Resets everything a reply sets; the protocol log is emptied only while logging is on, so
		/// text logged earlier survives while it is off.
		/// </summary>
		private void ClearResults() {
			replyCode = 0;
			errorText = "";
			queryClass = 1;
			responseTruncated = false;
			for (int i = 0; i < recordSets.Length; i++) {
				recordSets[i].Clear();
			}
			if (protocolLogEnabled) {
				protocolLog.SetLength(0);
			}
		}

		public override void SetHost(string host) {
			if (IsActive()) {
				SetActive(false);
			}
			if (!CodecUtilities.IsNullOrEmpty(host) && host.ToLower(CultureInfo.InvariantCulture).StartsWith("https://", StringComparison.Ordinal)) {
				dohUrl = host;
			} else {
				base.SetHost(host);
			}
		}

		/// <summary>
		/// For SourceAll, a new merged list is built on each call in answer, authority, additional
		/// order. Otherwise the live list is returned, so later lookups change what callers hold.
		/// </summary>
		public ObjectList CurrentRecordSet() {
			if (recordSource == SourceAll) {
				ObjectList all = new ObjectList();
				for (int i = 0; i < recordSets.Length; i++) {
					for (int j = 0; j < recordSets[i].GetCount(); j++) {
						all.Add(recordSets[i].GetItem(j));
					}
				}
				return all;
			}
			return recordSets[recordSource];
		}

		public string GetRecordData(int index, string fieldName) {
			ObjectList records = CurrentRecordSet();
			// Indices count within the list CurrentRecordSet returns. With SourceAll, index 0 is
			// the first answer record, or the first authority record when there are no answers.
			if (index < 0 || index >= records.GetCount()) {
				string message = "Invalid record index (out of range).";
				throw new MailException(ErrorInvalidRecordIndex, message);
			}
			return CodecUtilities.DecodeUtf8Bytes(((DnsRecord)records.GetItem(index)).GetFieldBytesByName(fieldName));
		}

		public void SetQueryType(int value) {
			queryType = value;
		}

		public int GetQueryType() {
			return queryType;
		}

		public string GetQueryName() {
			return queryName;
		}

		public void SetRecursionDesired(bool value) {
			recursionDesired = value;
		}

		public bool IsRecursionDesired() {
			return recursionDesired;
		}

		public override int GetRetryDelay() {
			return replyCode;
		}

		public override string GetErrorText() {
			return errorText;
		}

		public int GetQueryClass() {
			return queryClass;
		}

		public void SetQueryClass(int value) {
			queryClass = value;
		}

		public void SetTransportType(int value) {
			// Each call replaces queryControl: any nonzero type builds a new DnsQueryControl, and
			// 0 falls back to the base class transport.
			transportType = value;
			queryControl = (transportType == 0 ? null : new DnsQueryControl(events, SyncRoot, this));
		}

		public int GetTransportType() {
			return transportType;
		}

		public string GetDohUrl() {
			return dohUrl;
		}

		public int GetDohMethod() {
			return dohMethod;
		}

		public int GetRecordSource() {
			return recordSource;
		}

		public void SetRecordSource(int value) {
			// Accepts 0 to 3 only, matching SourceAnswer through SourceAll.
			if (value < 0 || value > 3) {
				string message = "Invalid record source.";
				throw new MailException(ErrorInvalidRecordSource, message);
			}
			recordSource = value;
		}

		/// <summary>
		/// Stops the active transport and, when a TCP lookup is connected, interrupts the TCP
		/// client as well.
		/// </summary>
		public override void Flush() {
			DisconnectTransport();
			if (useTcp && tcpClient.IsConnected2()) {
				tcpClient.Interrupt();
			}
		}

		internal override void Tick(int value) {
			base.Tick(value);
			// Lets the TCP client wait on the same tick, so TCP lookups advance along with the
			// base class timer.
			tcpClient.WaitFor(value);
		}

		/// <summary>
		/// These helpers send each transport step either to queryControl or, when it is null, to
		/// the matching base class method.
		/// </summary>
		private bool IsTransportActive() {
			if (queryControl != null) {
				return queryControl.IsActive();
			}
			return IsActive();
		}

		private void SetTransportActive(bool active) {
			if (queryControl != null) {
				queryControl.Activate(active);
			} else {
				SetActive(active);
			}
		}

		private void SendOverTransport(byte[] packet) {
			if (queryControl != null) {
				queryControl.SendQuery(packet, packet.Length);
			} else {
				SendData(packet);
			}
		}

		private void WaitForTransport() {
			if (queryControl != null) {
				queryControl.Reset();
			} else {
				WaitRemaining();
			}
		}

		private void ConnectTransport() {
			if (queryControl != null) {
				queryControl.Connect();
			} else {
				UpdateWaitStart();
			}
		}

		private void DisconnectTransport() {
			if (queryControl != null) {
				queryControl.Disconnect();
			} else {
				Cancel();
			}
		}

		/// <summary>
		/// Clears any error left by the previous TCP exchange. For TCP it copies the server
		/// address, port and timeout into the TCP client only while it is disconnected. For other
		/// transports it activates them once.
		/// </summary>
		private void OpenConnection() {
			tcpClient.SetPendingError(null);
			if (useTcp) {
				if (!tcpClient.IsConnected2()) {
					tcpClient.SetTimeoutCount(GetTimeoutCount());
					tcpClient.SetRemoteHost(GetServerAddress());
					tcpClient.SetRemotePort(GetServerPort());
					tcpClient.DisconnectInternal(true, true);
				}
			} else if (!IsTransportActive()) {
				SetTransportActive(true);
			}
		}

		/// <summary>
		/// Shuts down both the datagram or query-control transport and the TCP client.
		/// </summary>
		private void CloseConnection() {
			SetTransportActive(false);
			tcpClient.DisconnectInternal(false, true);
		}

		private void DoLookup(string name) {
			// Holds SyncRoot for the whole exchange; the wait calls below are how the reply
			// handler gets a chance to run.
			lock (SyncRoot) {
				// A lookup started from inside the response event, or alongside it, waits here
				// until that event returns.
				while (firingResponse) {
					WaitForTransport();
				}

				ClearResults();

				queryName = CodecUtilities.NullToEmptyString(name);
				// An empty or null name sends nothing: it only closes the connection after the
				// results have been cleared.
				if (queryName.Length == 0) {
					CloseConnection();
					return;
				}
				if (GetHost().Length == 0) {
					string message = "Could not determine DNS Server address. Please supply in DNSServer property.";
					throw new MailException(ErrorNoServer, message);
				}
				OpenConnection();

				int type = queryType;
				if (type == 100) {
					queryName = ToReverseName(queryName);
					type = 12;
				}

				ByteBuffer packet;
				if (transportType == 3)
					// DoH must use 0 per RFC8484
					requestId = 0;
				packet = new ByteBuffer();
				// header
				packet.AppendByte((byte)((requestId & 65280) >> 8));
				packet.AppendByte((byte)(requestId & 255));
				if (recursionDesired) {
					packet.AppendByte(1);
				}
				else {
					packet.AppendByte(0);
				}
				packet.AppendByte(0);
				packet.AppendByte(0);
				packet.AppendByte(1);
				packet.AppendByte(0);
				packet.AppendByte(0);
				packet.AppendByte(0);
				packet.AppendByte(0);
				packet.AppendByte(0);
				packet.AppendByte(0);
				// question
				byte position = 0;
				byte[] nameBytes = CodecUtilities.EncodeUtf8Bytes(queryName);
				// With UseIDNs on, a name with non-ASCII characters is converted to its ASCII
				// domain form before encoding.
				if (useIdns && !CodecUtilities.IsAsciiOnly(queryName)) {
					nameBytes = CodecUtilities.EncodeUtf8Bytes(CodecUtilities.ToAsciiDomainName(queryName));
				}
				while (position < nameBytes.Length) {
					byte labelStart = position;
					while (position < nameBytes.Length && nameBytes[position] != 46) {
						position++;
					}
					packet.AppendByte((byte)(position - labelStart));
					packet.Append(nameBytes, labelStart, position);
					if (position < nameBytes.Length) {
						position++;
					}
				}
				// After the name comes QTYPE, with a zero high byte and the type as the low byte,
				// then QCLASS 1, which is IN.
				packet.AppendByte(0);
				packet.AppendByte(0);
				packet.AppendByte((byte)type);
				packet.AppendByte(0);
				packet.AppendByte(1);
				// The ID is advanced after it is written and kept to 15 bits, so 32767 wraps to 0.
				requestId++;
				requestId &= 32767;
				ConnectTransport();
				tcpClient.UpdateWaitStart();
				SendPacket(packet.GetBytes());
				// Only when a timeout is set does the call block until OnDataIn has set errorText
				// and any response event has finished. With a zero timeout, the call returns right
				// after sending.
				if (GetTimeoutCount() > 0) {
					while (errorText.Length == 0 || firingResponse) {
						WaitForTransport();
					}
				}
			}
		}

		public void AddRecord(string name, int recordClass, int ttl, int type, string section, string typeName, string data, ArrayList fields) {
			// Any section name other than answer or authority, compared without case, puts the
			// record in the additional list.
			int target = 2;
			if (CodecUtilities.EqualsIgnoreCase("additional", section)) {
				target = 2;
			}
			else if (CodecUtilities.EqualsIgnoreCase("authority", section)) {
				target = 1;
			}
			else if (CodecUtilities.EqualsIgnoreCase("answer", section)) {
				target = 0;
			}
			recordSets[target].Add(new DnsRecord(fields, type, name, ttl, recordClass));
		}

		/// <summary>
		/// TCP messages go through the adapter, which adds the two-byte length prefix; all other
		/// sends go out as bare packets.
		/// </summary>
		private void SendPacket(byte[] packet) {
			if (useTcp) {
				tcpAdapter.SendMessage(packet);
			} else {
				SendOverTransport(packet);
			}
		}

		public void Lookup(string name) {
			useTcp = false;
			// Mode 2 always uses TCP. Modes 0 and 1 start with UDP, and mode 0 can switch to TCP
			// after a truncated reply.
			if (connectionMode == 2) {
				useTcp = true;
			}
			DoLookup(name);
		}

		/// <summary>
		/// Tries IPv4 first: four dotted integers are reversed in front of in-addr.arpa. Any parse
		/// failure, such as too few parts, leaves the result empty so the IPv6 form is tried.
		/// </summary>
		private string ToReverseName(string address) {
			StringTokenizer tokenizer = new StringTokenizer(address, ".");
			string result = "";
			try {
				for (int i = 0; i < 4; i++) {
					result = ((CodecUtilities.ParsePositiveInt(tokenizer.NextToken())) + (".")) + (result);
				}
				result += "in-addr.arpa";
			} catch (Exception) {
				result = "";
			}
			if (result.Length == 0) {
				// Every colon group is padded to four hex digits and its digits are put in front
				// of the result one at a time, so the last digit of the address comes first. An
				// empty group away from both ends stands for the missing groups and adds 8 minus
				// the count of non-empty groups all-zero groups.
				string[] groups = CodecUtilities.SplitByAnyChar(address, ":", true, true);
				try {
					int groupCount = 0;
					for (int i = 0; i < groups.Length; i++) {
						if (groups[i].Length > 0) {
							groupCount++;
						}
					}
					for (int i = 0; i < groups.Length; i++) {
						string group = groups[i];
						if (group.Length == 0) {
							if (i != 0 && i < groups.Length - 1) {
								for (int j = 0; j < 8 - groupCount; j++) {
									result = ("0.0.0.0" + "." + result);
								}
							}
						} else {
							for (int j = 4 - group.Length; j > 0; j--) {
								result = ("0" + "." + result);
							}
							for (int j = 0; j < group.Length; j++) {
								result = ((group[j].ToString()) + (".")) + (result);
							}
						}
					}
					result += "ip6.arpa";
				} catch (Exception) {
					result = "";
				}
			}
			// Neither form parsed, so the lookup fails with ErrorInvalidAddress.
			if (result.Length == 0) {
				throw new MailException(ErrorInvalidAddress, ("Could not parse address <" + address + ">."));
			}
			return result;
		}

		public Certificate2 GetProxy() {
			return null;
		}

		public void SetProxy(Certificate2 value) {

		}

		public Certificate2 GetFirewall() {
			return null;
		}

		public void SetFirewall(Certificate2 value) {

		}

		public Certificate2 GetCredentials() {
			return null;
		}

		/// <summary>
		/// Reports true only when the path exists and its text is exactly true.
		/// </summary>
		private bool IsJsonTrue(JsonStreamWriter json, string path) {
			return json.IsValidXmlName(path) && json.GetErrorMessage().Equals("true");
		}

		/// <summary>
		/// A missing path yields an empty node, so the counts and loops below treat absent sections
		/// as having zero items.
		/// </summary>
		private PathNode GetJsonNode(JsonStreamWriter json, string path) {
			if (json.IsValidXmlName(path)) {
				return json.GetValueInfo();
			}
			return new PathNode();
		}

		/// <summary>
		/// Builds records from the JSON items TTL, type, name (with trailing or leading dots
		/// trimmed) and data. The section label both heads the log and chooses the target list.
		/// </summary>
		private void AddJsonRecords(PathNode records, string section) {
			if (records.GetItemCount() <= 0) {
				return;
			}
			Log("\t" + section + ":").Log(NewLine);
			for (int i = 0; i < records.GetItemCount(); i++) {
				PathNode item = records.GetChildAt(i);
				int ttl = (int) CodecUtilities.ParseDecimalLong(item.FindChild("TTL").GetNameText());
				int type = (int) CodecUtilities.ParseDecimalLong(item.FindChild("type").GetNameText());
				DnsRecord record = new DnsRecord(CodecUtilities.TrimChars(item.FindChild("name").GetNameText(), new char[]{'.'}), type, ttl, item.FindChild("data").GetNameText());
				if (section.Equals("ANSWERS")) {
					recordSets[0].Add(record);
				}
				else if (section.Equals("AUTHORITY RECORDS")) {
					recordSets[1].Add(record);
				}
				else if (section.Equals("ADDITIONAL RECORDS")) {
					recordSets[2].Add(record);
				}
                if (protocolLogEnabled) {
                    LogRecord(record);
                }
			}
		}

		/// <summary>
		/// One handler serves every transport; the JSON branch applies only when transport 3 is
		/// paired with DoH method 2.
		/// </summary>
		public override void OnDataIn(byte[] data, string remoteHost, int remotePort) {
			if (transportType == 3 && dohMethod == 2) {
				// DoH using the JSON DNS format
				
				errorText = "OK";

				JsonStreamWriter json = new JsonStreamWriter(this, SyncRoot);
				json.SetInputText(CodecUtilities.DecodeUtf8Bytes(data));

				json.SetBuildDom(true);
				json.SetStringProcessing(1);
				json.Process();

				// The text read after selecting /json/Status is parsed as the reply code, and
				// int.Parse throws if it is not numeric.
				json.SetErrorDetail("/json/Status");
				replyCode = int.Parse(json.GetErrorMessage());

				Log("Go answer:").Log(NewLine);
				Log("\tHEADER:").Log(NewLine);
				Log("rcode = ").Log(ReplyCodeText(replyCode)).Log(NewLine);
				Log("\t\theader flags: ").Log("response");
				if (IsJsonTrue(json, "/json/AD")) {
					Log(", answer was verified with DNSSEC");
				}
				if (IsJsonTrue(json, "/json/TC")) {
					Log(", response truncated");
				}
				if (IsJsonTrue(json, "/json/RD")) {
					Log(", recursion desired");
				}
				if (IsJsonTrue(json, "/json/RA")) {
					Log(", recursion available");
				}
				Log(".").Log(NewLine);

				PathNode questions = GetJsonNode(json, "/json/Question");
				PathNode answers = GetJsonNode(json, "/json/Answer");
				PathNode additional = GetJsonNode(json, "/json/Additional");
				PathNode authority = GetJsonNode(json, "/json/Authority");
				// list the counts of each section
				Log("\t\tquestions = ").Log("" + questions.GetItemCount()).Log(", answers = ").Log("" + answers.GetItemCount());
				Log(", authority records = ").Log("" + authority.GetItemCount()).Log(", additional = ").Log("" + additional.GetItemCount());

				string questionName = "";
				for (int i = 0; i < questions.GetItemCount(); i++) {
					if (i == 0) {
						Log("\tQUESTIONS:").Log(NewLine);
					}
					
					PathNode question = questions.GetChildAt(i);
					questionName = CodecUtilities.TrimChars(question.FindChild("name").GetNameText(), new char[]{'.'});
					Log("\t\t").Log(questionName).Log(", type = ").Log(question.FindChild("type").GetNameText()).Log(NewLine);
				}
				if (replyCode != 0) {
					errorText = ReplyCodeText(replyCode);
				}
				// With no Answer and no Additional items, the reply code becomes 100 and the text
				// becomes No records were found, which replaces any server error text set above.
				if ((answers.GetItemCount() + additional.GetItemCount()) == 0) {
					replyCode = 100;
					errorText = "No records were found.";
				}
				AddJsonRecords(answers, "ANSWERS");
				AddJsonRecords(authority, "AUTHORITY RECORDS");
				AddJsonRecords(additional, "ADDITIONAL RECORDS");
				if (json.IsValidXmlName("/json/Comment")) {
					Log("\tComment: " + json.GetErrorMessage()).Log(NewLine);
				}
				// Marked as firing while the event runs, so DoLookup waits rather than clearing
				// these results. The request ID is reported because JSON replies carry no ID.
				firingResponse = true;
				RaiseResponse(requestId, questionName, replyCode, errorText, false);
				firingResponse = false;
			}
			else {
				try {
					int position = 0;
					errorText = "OK";
					ByteBuffer questionName = new ByteBuffer();
					// A reply shorter than the 12-byte header is dropped without an event. The
					// finally block still runs and still wakes any waiting lookup.
					if ((data.Length) < 12) {
						return;
					}
					
					Log("Got answer:").Log(NewLine);
					Log("\tHEADER:").Log(NewLine);
					// Header words are big-endian: ID, flags, then the four section counts. In the
					// flags, bit 1024 is authoritative, bit 512 is truncated, and the low four
					// bits are the reply code.
					int id = (data[position++] & 255) * ByteRange + (data[position++] & 255);
					int flags = ((data[position++] & 255) * ByteRange + (data[position++] & 255));
					int authoritative = ((flags & 1024) >> 10);
					replyCode = flags & 15;
					responseTruncated = (flags & 512) == 512;
					// In auto mode the truncated bit decides the transport; the finally block
					// below then repeats the lookup over TCP.
					if (connectionMode == 0) {
						if ((flags & 512) != 0) {
							useTcp = true;
						}
						else {
							useTcp = false;
						}
					}
					Log("\t\topcode = ").Log(OpcodeName((flags & 30720) >> 16));
					Log(", id = ").Log("" + id);
					Log(", rcode = ").Log(ReplyCodeText(replyCode)).Log(NewLine);
					Log("\t\theader flags: ").Log(FlagsText(flags)).Log(NewLine);
					int questionCount = ((data[position++] & 255) * ByteRange + (data[position++] & 255));
					int answerCount = ((data[position++] & 255) * ByteRange + (data[position++] & 255));
					int authorityCount = ((data[position++] & 255) * ByteRange + (data[position++] & 255));
					int additionalCount = ((data[position++] & 255) * ByteRange + (data[position++] & 255));
					Log("\t\tquestions = ").Log("" + questionCount).Log(", answers = ").Log("" + answerCount);
					Log(", authority records = ").Log("" + authorityCount).Log(", additional = ").Log("" + additionalCount).Log(NewLine).Log(NewLine);
					// The whole reply is copied so that ReadName can follow compression pointers
					// back to any earlier offset.
					responseBuffer.Assign(data, data.Length);
					int index = 0;
					for (; index < questionCount; index++) {
						position = ReadName(responseBuffer, position, questionName);
						int type = ((data[position++] & 255) * ByteRange + (data[position++] & 255));
						int recordClass = ((data[position++] & 255) * ByteRange + (data[position++] & 255));
						if (index == 0) {
							Log("\tQUESTIONS:").Log(NewLine);
						}
						Log("\t\t").Log(questionName.GetString()).Log(", type = ").Log(TypeName(type));
						Log(", class = ").Log(ClassName(recordClass)).Log(NewLine);
					}
					if (replyCode != 0) {
						errorText = (ReplyCodeText(replyCode));
					}
					// No answer or authority records counts as not found: code 100, and its text
					// replaces any server error text.
					if ((answerCount + authorityCount) == 0) {
						replyCode = 100;
						errorText = "No records were found.";
					}
					index = 0;
					int slot = 0;
					// Reads at most 256 resource records. Slots follow the counts: with 2 answers,
					// 1 authority record and 1 additional record, indices 0 to 1 go to slot 0,
					// index 2 to slot 1 and index 3 to slot 2.
					for (; index < answerCount + authorityCount + additionalCount; index++) {
						if (index >= ByteRange) {
							break;
						}
						
						ByteBuffer name = new ByteBuffer();
						position = (ReadName(responseBuffer, position, name));
						int type = ((data[position++] & 255) * ByteRange + (data[position++] & 255));
						// Skips the two class bytes; next come a four-byte big-endian TTL and a
						// two-byte data length that marks where the next record starts.
						position += 2;
						int ttl = ((data[position++] & 255) * ByteRange * ByteRange * ByteRange + (data[position++] & 255) * ByteRange * ByteRange + (data[position++] & 255) * ByteRange + (data[position++] & 255));
						int length = ((data[position++] & 255) * ByteRange + (data[position++] & 255));
						if (index < answerCount) {
							slot = 0;
						}
						else if (index < (answerCount + authorityCount)) {
							slot = 1;
						}
						else if (index < (answerCount + authorityCount + additionalCount)) {
							slot = 2;
						}
						recordSets[slot].Add(new DnsRecord(data, position, length, name.GetString(), ttl, type));
						position += length;
					}
					for (index = 0; index < 3 && protocolLogEnabled; index++) {
						if (recordSets[index].GetCount() > 0) {
							if (index == 0) {
								Log("\tANSWERS:").Log(NewLine);
							}
							else if (index == 1) {
								Log("\tAUTHORITY RECORDS:").Log(NewLine);
							}
							else if (index == 2) {
								Log("\tADDITIONAL RECORDS:").Log(NewLine);
							}
							slot = 0;
							for (; slot < recordSets[index].GetCount(); slot++) {
								LogRecord((DnsRecord) recordSets[index].GetItem(slot));
							}
						}
					}
					firingResponse = true;
					RaiseResponse(id, questionName.GetString(), replyCode, errorText, (authoritative != 0));
				} finally {
					// Once a reply has been handled under a timeout, the connection is closed and
					// close errors are ignored, so the next lookup reopens it.
					if (TimeoutCount > 0 && errorText.Length > 0) {
						try {
							CloseConnection();
						}
						catch (MailException) {
						}
					}
					firingResponse = false;
					// An auto-mode reply that turned on TCP causes an immediate repeat lookup. Its
					// failure is stored as a pending exception rather than thrown from this
					// handler.
					if (connectionMode == 0 && useTcp) {
						try {
							DoLookup(queryName);
						}
						catch (MailException ex) {
							SetPendingException(ex);
						}
					}
					// Wakes any DoLookup waiting on SyncRoot so it can check errorText again.
					SystemUtil.PulseAll(SyncRoot);
				}
			}

		}

		/// <summary>
		/// Returns the offset just past the name in the record being read, whether the name was
		/// written out or reached through pointers.
		/// </summary>
		private int ReadName(ByteBuffer buffer, int offset, ByteBuffer name) {
			name.Clear();
			return ReadNameParts(buffer, offset, name);
		}

		private int ReadNameParts(ByteBuffer buffer, int offset, ByteBuffer name) {
			int length = buffer.GetLength();
			byte[] bytes = buffer.GetBytes();
			int end = -1;
			int jumps = 0;
			while (offset < length) {
				if (bytes[offset] == 0) {
					// A zero byte ends the name. Without a pointer that is the next byte; after a
					// pointer it is the position saved when the first pointer was met.
					return end < 0 ? offset + 1 : end;
				}
				// A byte with either of the two top bits set is treated as a two-byte pointer: its
				// low six bits and the next byte form the target offset, so C0 0C points to offset
				// 12.
				if ((bytes[offset] & 192) != 0) {
					if (offset + 1 >= length) {
						return end < 0 ? length : end;
					}
					int pointer = (ByteRange * (bytes[offset] & 63) + (bytes[offset + 1] & 255));
					if (end < 0) {
						// Only the first pointer sets end, because the caller resumes right after
						// the pointer that appears in the record itself.
						end = offset + 2;
					}
					// a chain of pointers can never be longer than the message itself
					jumps++;
					// Caps the pointer count at the message length, so pointers that form a loop
					// stop instead of spinning forever.
					if (jumps > length) {
						return end;
					}
					offset = pointer;
					continue;
				}
				// Labels are joined with dots; the length byte is read as unsigned, and the offset
				// moves past the length byte and its label.
				if (name.GetLength() > 0) {
					name.AppendByte(46);
				}
				name.Append(bytes, offset + 1, offset + 1 + bytes[offset]);
				offset = offset + 1 + (bytes[offset] & 255);
			}
			// Running off the end of the buffer returns the buffer length, unless a pointer was
			// already followed.
			return end < 0 ? length : end;
		}

		public void RaiseResponse(int id, string domain, int code, string description, bool authoritative) {
			if (events != null) {
				events.FireResponse(id, domain, code, description, authoritative);
			}
		}

		public override void OnError(int code, string description) {
			if (events != null) {
				events.FireError(code, description);
			}
		}

		/// <summary>
		/// Handles the DNS-specific settings and passes every other name to the base class.
		/// Settings that are assigned return an empty string. ResponseTruncated can only be read.
		/// </summary>
		protected internal override string HandleSetting(PropertyRequest request) {
			if (request.Matches("DNSProtocolLog")) {
				if (request.IsQuery()) {
					return protocolLog.GetText();
				}
				else {
					protocolLogEnabled = request.GetBool();
				}
			}
			else if (request.Matches("ConnectionMode")) {
				if (request.IsQuery()) {
					return "" + connectionMode;
				}
				else {
					connectionMode = request.GetInt();
				}
			}
			else if (request.Matches("DoHMethod")) {
				if (request.IsQuery()) {
					return "" + dohMethod;
				}
				else {
					dohMethod = request.GetInt();
				}
			}
			else if (request.Matches("ResponseTruncated") && request.IsQuery()) {
				return "" + responseTruncated;
			}
			else if (request.Matches("UseIDNs")) {
				if (request.IsQuery()) {
					return "" + useIdns;
				}
				else {
					useIdns = request.GetBool();
				}
			}
			else {
				return base.HandleSetting(request);
			}
			return "";
		}

		
		/// <summary>
		/// Returns this so calls can be chained; when logging is off, the text is dropped.
		/// </summary>
		private DnsClient Log(string text) {
			if (protocolLogEnabled) {
				protocolLog.Append(text);
			}
			return this;
		}

		private DnsClient LogRecord(DnsRecord record) {
			Log("\t->\t").Log(record.GetName()).Log(NewLine);
			Log("\t\ttype\t= ").Log("" + record.GetTypeName()).Log(NewLine);
			Log("\t\tttl\t= ").Log("" + record.GetClass()).Log(NewLine);
			for (int i = 0; i < record.GetFieldCount(); i++) {
				record.SetFieldIndex(i);
				Log("\t\t").Log(record.GetFieldName()).Log("\t= ");
				Log(record.GetCurrentFieldText()).Log(NewLine);
			}
			return this;
		}

		private static string OpcodeName(int opcode) {
			switch (opcode) {
				case 0: return "QUERY";
				case 1: return "IQUERY";
				case 2: return "STATUS";
				default: return "UNKNOWN";
			}
		}

		private static string ReplyCodeText(int code) {
			switch (code) {
				case 0: return "No error";
				case 1: return "Format error";
				case 2: return "Server failure";
				case 3: return "Name error";
				case 4: return "Not implemented";
				case 5: return "Refused";
				default: return "Unknown Error";
			}
		}

		/// <summary>
		/// ByteRange also serves as the 256 mask of the recursion-desired bit; bit 128 is recursion
		/// available.
		/// </summary>
		private static string FlagsText(int flags) {
			string text = "";
			if ((flags & 32768) != 0) {
				text = "query";
			}
			else {
				text = "response";
			}
			if ((flags & 1024) != 0) {
				text = (text) + (", authoritative answer");
			}
			if ((flags & 512) != 0) {
				text = (text) + (", response truncated");
			}
			if ((flags & ByteRange) != 0) {
				text = (text) + (", recursion desired");
			}
			if ((flags & 128) != 0) {
				text = (text) + (", recursion available");
			}
			return (text) + (".");
		}

		/// <summary>
		/// Maps DNS type numbers to their standard mnemonics; any number not listed, including 100,
		/// is shown as UNKNOWN.
		/// </summary>
		private static string TypeName(int type) {
			switch (type) {
				case 1: return "A";
				case 2: return "NS";
				case 3: return "MD";
				case 4: return "MF";
				case 5: return "CNAME";
				case 6: return "SOA";
				case 7: return "MB";
				case 8: return "MG";
				case 9: return "MR";
				case 10: return "NULL";
				case 11: return "WKS";
				case 12: return "PTR";
				case 13: return "HINFO";
				case 14: return "MINFO";
				case 15: return "MX";
				case 16: return "TXT";
				case 17: return "RP";
				case 18: return "AFSDB";
				case 19: return "X25";
				case 20: return "ISDN";
				case 21: return "RT";
				case 28: return "AAAA";
				case 33: return "SRV";
				case 35: return "NAPTR";
				case 37: return "CERT";
				case 38: return "A6";
				case 39: return "DNAME";
				case 252: return "AXFR";
				case 253: return "MAILB";
				case 254: return "MAILA";
				case 255: return "*";
				default: return "UNKNOWN";
			}
		}

		private static string ClassName(int recordClass) {
			switch (recordClass) {
				case 1: return "IN";
				case 2: return "CS";
				case 3: return "CH";
				case 4: return "HS";
				case 255: return "*";
				default: return "UNKNOWN";
			}
		}

	}

	/// <summary>
	/// Bridges TCP client events to DnsClient: it frames outgoing queries and rebuilds
	/// length-prefixed replies that may arrive in pieces.
	/// </summary>
	internal class ClientEventAdapter : IClientEventSink, ISslEvents {

		private DnsClient client;
		private TcpClientControl tcp;
		/// <summary>
		/// Counts the reply bytes still expected; it is filled from the two prefix bytes and
		/// reduced as payload arrives.
		/// </summary>
		private int remainingLength;
		private int lengthBytesRead;
		private ByteBuffer pending = new ByteBuffer();

		public ClientEventAdapter(DnsClient client, TcpClientControl tcp) {
			this.client = client;
			this.tcp = tcp;
			remainingLength = 0;
			lengthBytesRead = 0;
		}

		/// <summary>
		/// Resets the framing state before each query, so leftover bytes from an unfinished earlier
		/// reply are thrown away.
		/// </summary>
		public void SendMessage(byte[] message) {
			remainingLength = 0;
			lengthBytesRead = 0;
			pending.Clear();

			ByteBuffer packet = new ByteBuffer();
			// Adds the two-byte big-endian length prefix that DNS over TCP uses, for example 0 and
			// 33 for a 33-byte query.
			packet.AppendByte((byte)((message.Length >> 8) & 255));
			packet.AppendByte((byte)(message.Length & 255));
			packet.Append(message);
			tcp.SendBytesChecked(packet.GetBytes());
		}

		public void FireConnected(int statusCode, string description) {
		}

		public void FireConnectionStatus(string connectionEvent, int statusCode, string description) {
		}

		public void FireSSLStatus(string message) {
		}

		public void FireSSLServerAuthentication(byte[] certEncoded, string certSubject, string certIssuer, string status, bool[] accept) {
		}

		public void FireDataIn(byte[] text, bool EOL) {
			int offset = 0;
			// The prefix may be split across chunks: the first byte is shifted left by 8 and the
			// second by 0, so bytes 1 and 44 give 300.
			for (; lengthBytesRead < 2 && offset < text.Length; offset++) {
				lengthBytesRead++;
				remainingLength |= ((255 & text[offset]) << 8 * (2 - lengthBytesRead));
			}
			// A chunk that held only prefix bytes stops here; payload bytes after the prefix are
			// copied out so the prefix is not stored.
			if (lengthBytesRead == 2 && offset < text.Length) {
				if (offset > 0) {
					byte[] payload = new byte[text.Length - offset];
					Array.Copy(text, offset, payload, 0, payload.Length);
					text = payload;
				}
				pending.Append(text);
				remainingLength -= text.Length;
				// Once the declared length has arrived, the message is passed on as a whole and
				// the TCP connection is closed. Errors from closing are ignored.
				if (remainingLength <= 0) {
					byte[] message = pending.GetBytes();
					pending.Clear();
					client.OnDataIn(message, tcp.GetRemoteHost(), tcp.GetRemotePort());
					try {
						tcp.DisconnectInternal(false, false);
					}
					catch (MailException) {
					}
				}
			}
		}

		public void FireDisconnected(int statusCode, string description) {
		}

		/// <summary>
		/// Errors from the TCP client go to the DnsClient error event.
		/// </summary>
		public void FireError(int errorCode, string description) {
			client.OnError(errorCode, description);
		}

		public void FireReadyToSend() {

		}
	}

}
