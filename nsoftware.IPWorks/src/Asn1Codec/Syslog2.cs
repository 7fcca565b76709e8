/*
 * Sends and receives syslog messages, over UDP through the base channel or over TCP (optionally
 * with SSL) through TcpTransport. SendMessage builds each outgoing packet from per-message fields
 * that HandleSetting fills and that are cleared after every send. Incoming packets reach OnDataIn
 * either from the base channel or from TcpTransport's framing code. OnDataIn parses them as the
 * version-1 format or the older month-name format and reports them through RaisePacketIn to the
 * parent's ISyslogEvents sink. The isTcp flag decides whether activation, sending and unrecognised
 * settings go to the base class or to the TCP transport. TcpTransport calls back into Syslog2 for
 * hosts, ports, timeouts and received data.
 */
using System;
using System.Collections;
using System.Collections.Generic;
namespace Asn1Codec {
internal class Syslog2 : RawDataChannel {
	/// <summary>
	/// Capture groups: 1 is the priority digits, 2 the whole optional timestamp, 3 the day of
	/// month, 4 an optional year, 5 optional fractional seconds, 6 the first space-free token after
	/// the timestamp (reported as the tag), and 7 the rest of the line as the message.
	/// </summary>
	private const String logPattern = 
	"<(\\d{1,3})>((?:Jan|Feb|Mar|Apr|May|Jun|Jul|Aug|Sep|Oct|Nov|Dec) ([ \\d]?\\d)( \\d{4})? \\d{2}:\\d{2}:\\d{2}(:\\d{2,3})?)? ([^ ]+)? (.*)";
	private static PatternMatcher logMatcher = new PatternMatcher(logPattern, 5);

	/// <summary>
	/// SendData appends a terminator only for values 1 to 4; DelimiterNone, and any value outside
	/// that range, selects length-prefixed framing instead.
	/// </summary>
	public const int DelimiterNone = 0;
	public const int DelimiterCr   = 1;
	public const int DelimiterLf   = 2;
	public const int DelimiterCrLf = 3;
	public const int DelimiterNul  = 4;

	/// <summary>
	/// SendMessage uses aVersion to pick the header layout, while OnDataIn detects the version of
	/// each received packet from its bytes instead.
	/// </summary>
	public const int VersionRfc3164 = 0;
	public const int VersionRfc5424 = 1;

	/// <summary>
	/// Indexed by facility code 0 to 23. Decoding masks the facility to 0..31, so codes 24 to 31
	/// fall past the end, and RaisePacketIn reports them as unknown.
	/// </summary>
	private static String[] facilityNameList = new String[] { 
		"Kernel", "User-level",	"Mail System", "System Daemons", "Security/authorization", "Internal", 
		"Line Printer Subsystem", "Network News Subsystem", "UUCP Subsystem", "Clock Daemon",
		"Security/Authorization", "FTP", "NTP Subsystem", "Log Audit", "Log Alert", "Clock Daemon",
		"Local Use 0", "Local Use 1", "Local Use 2", "Local Use 3", "Local Use 4", "Local Use 5", "Local Use 6", "Local Use 7"
	};

	/// <summary>
	/// Indexed by severity 0 to 7, which matches the three-bit severity mask used when encoding and
	/// decoding.
	/// </summary>
	private static String[] severityNameList = new String[] {
		"Emergency: System Is Unusable", "Alert: Action Must Be Taken Immediately", "Critical Condition", "Error Condition", 
		"Warning Condition", "Notice: Normal But Significant Condition", "Informational Message", "Debug-level Messages"
	};

	private bool				useHostName = true;
	private bool				useLocalTime;
	private int					aVersion;
	private int					tcpMessageDelimiter;
	/// <summary>
	/// Stays null when the parent does not implement ISyslogEvents; every Raise method checks for
	/// that before firing.
	/// </summary>
	private ISyslogEvents		_NotifyParentLoggerEvents;
	/// <summary>
	/// Per-message send fields. SendMessage may overwrite them with "-" defaults, and resetSendData
	/// clears them after each send.
	/// </summary>
	private string  			appName;
	private string  			procId;
	private string  			msgId;
	private string  			structData;
	/// <summary>
	/// Outgoing structured-data elements; aSDElementIndex is the cursor that the SDElementId and
	/// SDParam* settings act on.
	/// </summary>
	private List<BbCodeTag> 	aSDElementList = new List<BbCodeTag>();
	private int					aSDElementIndex;
	/// <summary>
	/// OnDataIn fills these just before RaisePacketIn and clears them right after, so they describe
	/// a packet only while the PacketIn handler runs.
	/// </summary>
	private string 			receivedAppName;
	private string 			receivedProcId;
	private string 			receivedMsgId;
	private string 			receivedStructData;
	private List<BbCodeTag> 	rSDElementList = new List<BbCodeTag>();
	private int					rSDElementIndex;

	/// <summary>
	/// SetUseTcp keeps tcp non-null exactly while isTcp is true, so every tcp dereference is
	/// guarded by isTcp or a null check.
	/// </summary>
	private bool        isTcp;
	private int         asyncTimeout;

	private TcpTransport tcp;

	public Syslog2(object notifyEvents, object notifyErrors)
	    :base(notifyEvents, notifyErrors)
	{
		// The same object serves as the base error target and, if it implements ISyslogEvents, as
		// the syslog event sink.
		if (notifyEvents is ISyslogEvents)
		{
			this._NotifyParentLoggerEvents = (ISyslogEvents)notifyEvents;        
		}
		this.resetDefaults();
	}

	/// <summary>
	/// With TCP in use, both the TCP transport and the base channel receive the value; otherwise
	/// only the base channel does.
	/// </summary>
	public override void SetLocalPortSharing(bool value) {
		if (isTcp) {
			tcp.SetLocalPortSharing(value);
		}
		base.SetLocalPortSharing(value);
	}

	public override void Reset()
	{
		resetDefaults();
	}

	/// <summary>
	/// Restores the settings and clears both message field sets, then applies UDP defaults: port
	/// 514 locally and remotely, and the broadcast address as the target. A MailException from any
	/// base setter is swallowed, which leaves the setters after it in the try block unapplied.
	/// </summary>
	private void resetDefaults()
	{
		this.useHostName	= true;
		this.useLocalTime = false;
		this.aVersion = VersionRfc3164;
		resetSendData();
		resetReceivedData();

		try 
		{
			SetTimeoutCount(0);
			SetLocalPort(514);
			SetRemotePort(514);
			SetRemoteHost("255.255.255.255");			
		} 
		catch (MailException)
		{
		}
	}

	/// <summary>
	/// Under TCP, activity is the transport's own flag, not the base channel's state.
	/// </summary>
	public override bool IsActive() {
		if (!isTcp) {
			return base.IsActive();
		}
		return tcp.IsActive();
	}

	public override void SetActive(bool active) {
		if (isTcp) {
			tcp.SetActive(active);
			return;
		}
		base.SetActive(active);
	}

	/// <summary>
	/// The base channel always gets the value; the TCP transport gets it as well when TCP is in
	/// use.
	/// </summary>
	internal override void SetIdleTimeout(int value) {
		base.SetIdleTimeout(value);
		if (isTcp) {
			tcp.SetIdleTimeout(value);
		}
	}

	/// <summary>
	/// Each branch answers a query by returning the current value as a string, or stores the
	/// request's value and falls through to return "". Names matched by no branch are passed to the
	/// base channel, or to the TCP client when TCP is in use.
	/// </summary>
	protected internal override string HandleSetting(PropertyRequest request) {
		if (request.Matches("UseHostname")) {
			if (request.IsQuery()) {
				return useHostName.ToString();
			}
			useHostName = request.GetBool();
		}
		else if (request.Matches("UseLocalTime")) {
			if (request.IsQuery()) {
				return useLocalTime.ToString();
			}
			useLocalTime = request.GetBool();
		}
		else if (request.Matches("Version")) {
			if (request.IsQuery()) {
				return aVersion.ToString();
			}
			aVersion = request.GetInt();
		}
		else if (request.Matches("AppName")) {
			if (request.IsQuery()) {
				return appName;
			}
			appName = request.GetValue();
		}
		else if (request.Matches("ProcId")) {
			if (request.IsQuery()) {
				return procId;
			}
			procId = request.GetValue();
		}
		else if (request.Matches("MsgId")) {
			if (request.IsQuery()) {
				return msgId;
			}
			msgId = request.GetValue();
		}
		else if (request.Matches("StructData")) {
			if (request.IsQuery()) {
				return structData;
			}
			structData = request.GetValue();
		}
		else if (request.Matches("SDElementCount")) {
			if (request.IsQuery()) {
				return aSDElementList.Count.ToString();
			}
			// Growing appends empty elements; shrinking drops elements from the end, see
			// resizeSDElementList.
			resizeSDElementList(aSDElementList, request.GetInt());
		}
		else if (request.Matches("SDElementIndex")) {
			if (request.IsQuery()) {
				return aSDElementIndex.ToString();
			}
			// The index is stored before it is checked. An out-of-range value resets the cursor to
			// 0 before throwing, so later element settings act on the first element.
			aSDElementIndex = request.GetInt();
			if (aSDElementIndex >= aSDElementList.Count) {
				aSDElementIndex = 0;
				throw new MailException(202, "Invalid Index (SDElementIndex).");
			}
		}
		else if (request.Matches("SDElementId")) {
			// Element-scoped settings need the cursor inside the list, so with an empty list every
			// one of them throws.
			if (aSDElementIndex >= aSDElementList.Count) {
				throw new MailException(202, "Invalid Index (SDElementIndex).");
			}
			if (request.IsQuery()) {
				return aSDElementList[aSDElementIndex].GetName();
			}
			aSDElementList[aSDElementIndex].SetName(request.GetValue());
		}
		else if (request.Matches("SDParamCount")) {
			if (aSDElementIndex >= aSDElementList.Count) {
				throw new MailException(202, "Invalid Index (SDElementIndex).");
			}
			if (request.IsQuery()) {
				return aSDElementList[aSDElementIndex].GetAttributeCount().ToString();
			}
			aSDElementList[aSDElementIndex].RemoveAttribute(request.GetInt());
		}
		else if (request.Matches("SDParamName")) {
			if (aSDElementIndex >= aSDElementList.Count) {
				throw new MailException(202, "Invalid Index (SDElementIndex).");
			}
			BbCodeTag element = aSDElementList[aSDElementIndex];
			// The parameter position comes from the request's index, while the element comes from
			// the stored cursor.
			int paramIndex = request.GetIndex();
			if (paramIndex >= element.GetAttributeCount()) {
				throw new MailException(202, "Invalid Index (SDParamIndex).");
			}
			if (request.IsQuery()) {
				return element.GetAttributeName(paramIndex);
			}
			element.SetAttributeName(request.GetValue(), paramIndex);
		}
		else if (request.Matches("SDParamValue")) {
			if (aSDElementIndex >= aSDElementList.Count) {
				throw new MailException(202, "Invalid Index (SDElementIndex).");
			}
			BbCodeTag element = aSDElementList[aSDElementIndex];
			int paramIndex = request.GetIndex();
			if (paramIndex >= element.GetAttributeCount()) {
				throw new MailException(202, "Invalid Index (SDParamIndex).");
			}
			if (request.IsQuery()) {
				return element.GetAttributeValue(paramIndex);
			}
			element.SetAttributeValue(request.GetValue(), paramIndex);
		}
		else if (request.Matches("ReceivedAppName")) {
			if (request.IsQuery()) {
				return receivedAppName;
			}
			receivedAppName = request.GetValue();
		}
		else if (request.Matches("ReceivedProcId")) {
			if (request.IsQuery()) {
				return receivedProcId;
			}
			receivedProcId = request.GetValue();
		}
		else if (request.Matches("ReceivedMsgId")) {
			if (request.IsQuery()) {
				return receivedMsgId;
			}
			receivedMsgId = request.GetValue();
		}
		else if (request.Matches("ReceivedStructData")) {
			if (request.IsQuery()) {
				return receivedStructData;
			}
			receivedStructData = request.GetValue();
		}
		else if (request.Matches("ReceivedSDElementCount")) {
			if (request.IsQuery()) {
				return rSDElementList.Count.ToString();
			}
			// Same behaviour as the outgoing list, applied to the received elements; they are
			// cleared again after each packet event.
			resizeSDElementList(rSDElementList, request.GetInt());
		}
		else if (request.Matches("ReceivedSDElementIndex")) {
			if (request.IsQuery()) {
				return rSDElementIndex.ToString();
			}
			rSDElementIndex = request.GetInt();
			if (rSDElementIndex >= rSDElementList.Count) {
				rSDElementIndex = 0;
				throw new MailException(202, "Invalid Index (SDElementIndex).");
			}
		}
		else if (request.Matches("ReceivedSDElementId")) {
			if (rSDElementIndex >= rSDElementList.Count) {
				throw new MailException(202, "Invalid Index (SDElementIndex).");
			}
			if (request.IsQuery()) {
				return rSDElementList[rSDElementIndex].GetName();
			}
			rSDElementList[rSDElementIndex].SetName(request.GetValue());
		}
		else if (request.Matches("ReceivedSDParamCount")) {
			if (rSDElementIndex >= rSDElementList.Count) {
				throw new MailException(202, "Invalid Index (SDElementIndex).");
			}
			if (request.IsQuery()) {
				return rSDElementList[rSDElementIndex].GetAttributeCount().ToString();
			}
			rSDElementList[rSDElementIndex].RemoveAttribute(request.GetInt());
		}
		else if (request.Matches("ReceivedSDParamName")) {
			if (rSDElementIndex >= rSDElementList.Count) {
				throw new MailException(202, "Invalid Index (SDElementIndex).");
			}
			BbCodeTag element = rSDElementList[rSDElementIndex];
			int paramIndex = request.GetIndex();
			if (paramIndex >= element.GetAttributeCount()) {
				throw new MailException(202, "Invalid Index (SDParamIndex).");
			}
			if (request.IsQuery()) {
				return element.GetAttributeName(paramIndex);
			}
			element.SetAttributeName(request.GetValue(), paramIndex);
		}
		else if (request.Matches("ReceivedSDParamValue")) {
			if (rSDElementIndex >= rSDElementList.Count) {
				throw new MailException(202, "Invalid Index (SDElementIndex).");
			}
			BbCodeTag element = rSDElementList[rSDElementIndex];
			int paramIndex = request.GetIndex();
			if (paramIndex >= element.GetAttributeCount()) {
				throw new MailException(202, "Invalid Index (SDParamIndex).");
			}
			if (request.IsQuery()) {
				return element.GetAttributeValue(paramIndex);
			}
			element.SetAttributeValue(request.GetValue(), paramIndex);
		}
		else if (request.Matches("TCPMessageDelimiter")) {
			if (request.IsQuery()) {
				return tcpMessageDelimiter.ToString();
			}
			tcpMessageDelimiter = request.GetInt();
		}
		else {
			// Anything not recognised above is delegated, so its meaning is decided by the base
			// channel or the TCP client.
			if (!isTcp) {
				return base.HandleSetting(request);
			}
			return tcp.AccessSetting(request);
		}
		return "";
	}

	public void SendMessage(int facility, int severity, string message) {
		// The priority is the facility times 8 plus the severity, each masked to its bit range.
		// For example, facility 4 and severity 2 give (4 << 3) & 248 = 32, then 32 | 2 = 34.
		int priority = facility << 3 & 248 | severity & 7;
		DateTimeHelper now = new DateTimeHelper();
		string timeFormat = "";
		if (aVersion == VersionRfc5424) {
			timeFormat = "yyyy-MM-ddTHH:mm:ss.fffZ";
		}
		else if (now.GetDay() < 10) {
			timeFormat = "MMM  d HH:mm:ss";
		}
		else {
			timeFormat = "MMM dd HH:mm:ss";
		}

		string timestamp = "";
		// The same format string is rendered in local time or in UTC depending on the UseLocalTime
		// setting.
		if (useLocalTime) {
			timestamp = now.FormatAs(timeFormat);
		}
		else {
			timestamp = now.FormatUtc(timeFormat);
		}

		string hostName = "";
		try {
			if (useHostName) {
				hostName = SystemUtil.GetHostName();
			}
			else {
				hostName = GetLocalHost();
				if (hostName.Length == 0 || hostName.Equals("0.0.0.0")) {
					hostName = SystemUtil.GetLocalHost();
				}
			}
		}
		catch (Exception) {
			// A failed lookup does not stop the send; the host field goes out empty instead.
			hostName = "";
		}

		string packet;
		if (aVersion == VersionRfc5424) {
			// Empty fields become the "-" nil value. This writes to the fields themselves, which
			// resetSendData clears after the send.
			if (appName.Length == 0) appName = "-";
			if (procId.Length == 0) procId = "-";
			if (msgId.Length == 0) msgId = "-";
			// An explicit StructData string takes precedence; only when it is empty is the element
			// list encoded, or "-" used if the list is empty too.
			if (structData.Length == 0) structData = encodeStructuredData();
			// Example: "<34>1 2024-01-02T03:04:05.678Z host app 12 ID1 - text", where the message
			// and its leading space are left out when the message is empty.
			packet = "<" + priority + ">1 " + timestamp + " " + hostName + " " + appName + " " + procId + " " + msgId + " " + structData;
			if (message.Length > 0) {
				packet += " " + message;
			}
		}
		else {
			// Older format: priority, month-name timestamp, host and message, with no version
			// digit.
			packet = "<" + priority + ">" + timestamp + " " + hostName + " " + message;
		}

		// The lock serializes sends, and a channel that is not yet active is activated on first
		// send.
		lock (_NotifyErrorEvents) {
			if (!IsActive()) {
				SetActive(true);
			}
			if (isTcp) {
				tcp.SendData(CodecUtilities.EncodeWithCharset(packet, TextEncoder.GetEncodeCharset()), tcpMessageDelimiter);
			}
			else {
				SendBytes(CodecUtilities.EncodeWithCharset(packet, TextEncoder.GetEncodeCharset()));
			}
		}
		// Clears the per-message fields and structured data, so each message must set them again.
		resetSendData();
	}

	/// <summary>
	/// Accepts the "-" nil value, or any of the listed timestamp layouts; a parse failure reported
	/// as MailException yields false.
	/// </summary>
	private bool isValidRFC3339Date(string rawDate) 
	{
		if ("-".Equals(rawDate)) {
			return true;
		}

		string[] patterns = new string[] {"yyyy-MM-ddTHH:mm:ssZ", "yyyy-MM-ddTHH:mm:ss.ffZ", "yyyy-MM-ddTHH:mm:ss.fffZ", "yyyy-MM-ddTHH:mm:ss.ffffffZ", "yyyy-MM-ddTHH:mm:ss.fffffffffZ", "yyyy-MM-ddTHH:mm:ss zzz"};

		try
		{
			DateTimeHelper.ParseDateWithFormats(rawDate, patterns, false);
			return true;
		}
		catch (MailException)
		{
			return false;
		}
	}

	private void resetSendData()
	{
		appName = "";
		procId = "";
		msgId = "";
		structData = "";
		aSDElementList.Clear();
		aSDElementIndex = 0;
	}

	private void resetReceivedData()
	{
		receivedAppName = "";
		receivedProcId = "";
		receivedMsgId = "";
		receivedStructData = "";
		rSDElementList.Clear();
		rSDElementIndex = 0;
	}

	private void parseStructuredData()
	{
		// Splits on ']' and drops each piece's leading '['. For example, "[a x=\"1\"][b]" splits
		// into "[a x=\"1\"", "[b" and "", which yields two elements; pieces of one character or
		// less are skipped.
		String[] sdStringList = receivedStructData.Split(new char[] { ']' });
		for (int i = 0; i < sdStringList.Length; i++) {
			if (sdStringList[i].Length > 1) {
				BbCodeTag sdElement = new BbCodeTag();
				sdElement.TryParse(sdStringList[i].Substring(1));
				rSDElementList.Add(sdElement);
			}
		}
	}

	/// <summary>
	/// Concatenates each element's text form with no separator; an empty list encodes as "-".
	/// </summary>
	private string encodeStructuredData() 
	{
		if (aSDElementList.Count == 0) {
			return "-";
		}
		String s = "";
		for (int i = 0; i < aSDElementList.Count; i++) {
			s += aSDElementList[i].ToString();
		}
		return s;
	}

	/// <summary>
	/// Resizes the list in place. For example, from 2 to 5 appends three empty elements, and from 5
	/// to 2 removes the last three.
	/// </summary>
	private void resizeSDElementList(List<BbCodeTag> sdElementList, int num) 
	{
		int numElements = sdElementList.Count;
		if (num >= numElements) {
			sdElementList.Capacity = num;
			for (int i = numElements; i < num; i++)
			{
				sdElementList.Add(new BbCodeTag());
			}
		}
		else
		{
			sdElementList.RemoveRange(num, numElements - num);
		}
	}

	public override void OnDataIn(byte[] data, string remoteHost, int remotePort)
 	{
		String s = CodecUtilities.DecodeBytesCharsetChecked(data, TextEncoder.GetDecodeCharset());
		int version;

		// A version-1 packet has "1" right after the closing '>' of a one-, two- or three-digit
		// priority: "<5>1" puts '>' at index 2, "<34>1" at index 3, and "<165>1" at index 4.
		if (data.Length > 5 &&
				((data[2] == '>' && data[3] == '1')
				 || (data[3] == '>' && data[4] == '1')
				 || (data[4] == '>' && data[5] == '1'))) {
			version = VersionRfc5424;
		}
		else {
			version = VersionRfc3164;
		}

		if (version == VersionRfc5424) {
			// Splits into at most seven parts, so the seventh keeps the structured data and
			// message with their spaces intact; fewer than seven parts is reported as an invalid
			// packet.
			String[] st = s.Split(new char[] { ' ' }, 7);
			if (st.Length < 7) {
				RaisePacketIn(0, 0, "", "", "", false, data, remoteHost, remotePort);
			}
			else {
				int pri = 0;
				bool validHeader = false;
				String priVersion = st[0];
				// Only a first token of the form "<digits>1" counts as a valid header; otherwise
				// the priority stays 0 and the packet will be reported invalid.
				if (priVersion[0] == '<' && priVersion.EndsWith(">1", StringComparison.Ordinal)) {
					pri = ParseLeadingInt(CodecUtilities.SubstringFrom(priVersion, 1));
					validHeader = true;
				}
				// Decodes the priority back into its parts. For example, 165 gives facility 165 >>
				// 3 = 20 and severity 165 & 7 = 5.
				int facility = pri >> 3 & 31;
				int severity = pri & 7;
				String time = st[1];
				// A "-" nil value in a header field is exposed as an empty string.
				String hostName = st[2].Equals("-") ? "" : st[2];
				receivedAppName = st[3].Equals("-") ? "" : st[3];
				receivedProcId = st[4].Equals("-") ? "" : st[4];
				receivedMsgId = st[5].Equals("-") ? "" : st[5];
				String message = "";
				// "- " means no structured data, and the message follows it; exactly "- " with
				// nothing after it marks the packet invalid.
				if (st[6].StartsWith("- ", StringComparison.Ordinal)) {
					receivedStructData = "";
					if (st[6].Length < 3) {
						validHeader = false;
					}
					else {
						message = st[6].Substring(2);
					}
				}
				else { // structured data
					// The first "] " ends the structured data. If there is none, the remainder is
					// accepted only when all of it is structured data ending in ']', in which case
					// there is no message.
					int idx = st[6].IndexOf("] ", StringComparison.Ordinal);
					if (idx <= 0) {
						if (st[6].EndsWith("]", StringComparison.Ordinal)) {
							receivedStructData = st[6];
							parseStructuredData();
						}
						else {
							receivedStructData = "";
							validHeader = false;
						}
					}
					else {
						// For example, with "[x] hi" the index is 2, so the structured data is
						// "[x]" and the message is "hi".
						receivedStructData = st[6].Substring(0, idx+1);
						parseStructuredData();
						if (st[6].Length > 2) {
							message = st[6].Substring(idx+2);
						} 
					}
				}
				// The event reports parsed values only when both the header and the timestamp
				// check out; otherwise it reports zeros and empty strings with the valid flag
				// false.
				if (validHeader && isValidRFC3339Date(st[1])) {
					RaisePacketIn(facility, severity, time, hostName, message, true, data, remoteHost, remotePort);
				}
				else {
					RaisePacketIn(0, 0, "", "", "", false, data, remoteHost, remotePort);
				}
			}
		}
		else {
			// Older-format path. A regex match always yields a packet with parsed fields, and the
			// valid flag records whether the timestamp had the expected shape.
			MatchCursor m = logMatcher.FindMatches(s);
			if (m.HasAnyMatch()) {
				int pri = int.Parse(m.GetGroupValue(1));
				int facility = pri >> 3 & 31;
				int severity = pri & 7;
				String time = m.GetGroupValue(2);
				// The timestamp is valid only with a day present and no year or fractional
				// seconds. A packet with no timestamp at all is still delivered, but marked
				// invalid.
				bool isValid = !m.IsGroupEmpty(3) && m.IsGroupEmpty(4) && m.IsGroupEmpty(5);
				String tag = m.GetGroupValue(6);
				String message = m.GetGroupValue(7);
				if (time == null) {
					time = "";
				}
				if (tag == null) {
					tag = "";
				}
				if (message == null) {
					message = "";
				}
				RaisePacketIn(facility, severity, time, tag, message, isValid, data, remoteHost, remotePort);
			}
			else {
				RaisePacketIn(0, 0, "", "", "", false, data, remoteHost, remotePort);
			}
		}

		// Received fields are cleared after the event, whichever branch was taken.
		resetReceivedData();
	}

	/// <summary>
	/// Adds readable names for the facility and severity. Values outside the name tables, such as
	/// facility 25 from priority 200, get the unknown placeholders.
	/// </summary>
	public void RaisePacketIn(int facility, int severity, String time, String tag, String message, bool isValid, byte[] data, String remoteHost, int remotePort)
	{
		if (_NotifyParentLoggerEvents != null) {
			String facilityDescription = "<unknown facility>";
			if (facility > -1 && facility < facilityNameList.Length) {
				facilityDescription = facilityNameList[facility];
			}
			String severityDescription = "<unknown severity>";
			if (severity > -1 && severity < severityNameList.Length) {
				severityDescription = severityNameList[severity];
			}
			_NotifyParentLoggerEvents.FirePacketIn(facility, facilityDescription, severity, severityDescription, time, tag, message, isValid, data, remoteHost, remotePort);
		}
	}

	public bool IsTcpEnabled() {
		return isTcp;
	}
	/// <summary>
	/// The transport can only change while inactive. Each call with true builds a fresh
	/// TcpTransport, discarding SSL settings made on the previous one.
	/// </summary>
	public void SetUseTcp(bool useTcp) {
        if(IsActive()) {
            throw new MailException(117, "You cannot change the enable TCP when control is Active.");
        }
		this.isTcp = useTcp;
		if (isTcp) {
			tcp = new TcpTransport(_NotifyParentLoggerEvents, _NotifyErrorEvents, this);
			return;
		}
		tcp = null;
	}

	public bool IsTcpActive() {
		return tcp != null && tcp.IsClientActive();
	}
	/// <summary>
	/// The SSL setters all require an inactive component and TCP already enabled, so UseTCP must be
	/// set before them.
	/// </summary>
	public void SetSslEnabled(bool sslEnabled) {
        if(IsActive()) {
            throw new MailException(117, "You cannot change the SSLEnabled when control is Active.");
        }
		if (tcp == null) {
			throw new MailException(_UseTCPError, "Please set UseTCP to true before using the feature.");
		}
		tcp.SetSslEnabled(sslEnabled);
	}

	public Certificate2 GetSslAcceptServerCert() {
		if (tcp != null) {
			return tcp.GetSslAcceptServerCert();
		}
		return null;
	}
	public void SetSslAcceptServerCert(Certificate2 sslAcceptServerCert) {
        if(IsActive()) {
            throw new MailException(117, "You cannot change the SSLAcceptServerCert when control is Active.");
        }
		if (tcp == null) {
			throw new MailException(_UseTCPError, "Please set UseTCP to true before using the feature.");
		}
		tcp.SetSslAcceptServerCert(sslAcceptServerCert);
	}
	
	public bool IsSslAuthenticateClients() {
		return tcp != null && tcp.IsSslAuthenticateClients();
	}
	public void SetSslAuthenticateClients(bool sslAuthenticateClients) {
        if(IsActive()) {
            throw new MailException(117, "You cannot change the SSLAuthenticateClients when control is Active.");
        }
		if (tcp == null) {
			throw new MailException(_UseTCPError, "Please set UseTCP to true before using the feature.");
		}
		tcp.SetSslAuthenticateClients(sslAuthenticateClients);
	}

	public Certificate2 GetSslCert() {
		if (tcp != null) {
			return tcp.GetServerCert();
		}
		return null;
	}
	
	public void SetSslCert(Certificate2 sslCert) {
        if(IsActive()) {
            throw new MailException(117, "You cannot change the SSLCert when control is Active.");
        }
		if (tcp == null) {
			throw new MailException(_UseTCPError, "Please set UseTCP to true before using the feature.");
		}
		tcp.SetSslCert(sslCert);
	}

	public Certificate2 GetSslLocalCert() {
		if (tcp != null) {
			return tcp.GetSslLocalCert();
		}
		return null;
	}

	public int GetTimeout() {
		return asyncTimeout;
	}

	public void SetTimeout(int value) {
		asyncTimeout = value;
	}

	public void RaiseConnected(String remoteHost, int remotePort, int statusCode, String description) {
		if (_NotifyParentLoggerEvents != null) {
			_NotifyParentLoggerEvents.FireConnected(remoteHost, remotePort, statusCode, description);
		}
	}

	public void RaiseDisconnected(String remoteHost, int remotePort, int statusCode, String description) {
		if (_NotifyParentLoggerEvents != null) {
			_NotifyParentLoggerEvents.FireDisconnected(remoteHost, remotePort, statusCode, description);
		}
	}

	public void RaiseConnectionStatus(String connectionEvent, int statusCode, String description) {
		if (_NotifyParentLoggerEvents != null) {
			_NotifyParentLoggerEvents.FireConnectionStatus(connectionEvent, statusCode, description);
		}
	}

	public void RaiseSslClientAuthentication(String remoteHost, int remotePort, byte[] certEncoded, String certSubject, String certIssuer, String status, bool[] accept) {
		if (_NotifyParentLoggerEvents != null) {
			_NotifyParentLoggerEvents.FireSSLClientAuthentication(remoteHost, remotePort, certEncoded, certSubject, certIssuer, status, accept);
		}
	}

	public void RaiseSslServerAuthentication(String remoteHost, int remotePort, byte[] certEncoded, String certSubject, String certIssuer, String status, bool[] accept) {
		if (_NotifyParentLoggerEvents != null) {
			_NotifyParentLoggerEvents.FireSSLServerAuthentication(remoteHost, remotePort, certEncoded, certSubject, certIssuer, status, accept);
		}
	}

	public void RaiseSslStatus(String remoteHost, int remotePort, String message) {
		if (_NotifyParentLoggerEvents != null) {
			_NotifyParentLoggerEvents.FireSSLStatus(remoteHost, remotePort, message);
		}
	}

}
/// <summary>
/// Provides TCP transport for Syslog2. It listens through a server for inbound peers and uses a
/// single client for outbound sends. It also receives both objects' events: server events carry a
/// connection id, and client events do not. Inbound bytes are reassembled per peer and passed back
/// to Syslog2.OnDataIn.
/// </summary>
internal class TcpTransport : IClientEventSink, ISslEvents, ISslMultiConnectionEvents, ISslConnectionEvents  {
	private Syslog2 			syslog;
	private TcpServer 			_tcpServer;
	private TcpClientControl 	_tcpClient;
	private bool 				_active;
	private ISyslogEvents 		_eventTarget;
	/// <summary>
	/// Maps "host:port" to that peer's pending bytes; SetActive replaces it, which drops partial
	/// frames.
	/// </summary>
	private Hashtable 			_buffer = new Hashtable();
	/// <summary>
	/// Reused for every send and cleared at the start of each SendData call.
	/// </summary>
	private ByteBuffer 			sendBuffer = new ByteBuffer();

	public TcpTransport(object eventTarget, object errorTarget, Syslog2 syslog) {
		this.syslog = syslog;
		if (eventTarget is ISyslogEvents) {
			this._eventTarget = (ISyslogEvents)eventTarget;
		}
		this._tcpClient = new TcpClientControl((object)this, errorTarget);
		this._tcpServer = new TcpServer(this, errorTarget);
		// Client and server share the local port, and the server runs on a background thread.
		_tcpServer.Config("ShareLocalPort=true");
		_tcpServer.Config("UseBackgroundThread=true");
		_tcpClient.Config("ShareLocalPort=true");	
	}

	public void SetLocalPortSharing(bool value) {
		_tcpClient.HandleInterruptRequest(value);
		_tcpServer.HandleInterruptRequest(value);
	}

	public bool IsClientActive() {
		return _tcpClient.IsSslEnabled();
	}

	public void SetSslEnabled(bool sslEnabled) {
		// Returns early when the client's current value already matches; otherwise both client and
		// server are updated, and only while inactive.
		if (IsClientActive() == sslEnabled) {
			return;
		}
		if (IsActive()) {
			throw new MailException(104, "Control is already Active.");
		}
		_tcpClient.SetSslEnabled(sslEnabled);
		_tcpServer.SetSslEnabled(sslEnabled);
	}

	public Certificate2 GetServerCert() {
		return _tcpServer.GetState();
	}

	public void SetSslCert(Certificate2 sslCert) {
		_tcpClient.SetState(sslCert);
		_tcpServer.SetState(sslCert);
	}

	public Certificate2 GetSslLocalCert() {
		return _tcpClient.GetServerCertificate();
	}

	public bool IsSslAuthenticateClients() {
		return _tcpServer.IsEnabled();
	}

	public void SetSslAuthenticateClients(bool sslAuthenticateClients) {
		_tcpServer.SetEnabled(sslAuthenticateClients);
	}

	public Certificate2 GetSslAcceptServerCert() {
		return _tcpClient.GetSslCertificate();
	}

	public void SetSslAcceptServerCert(Certificate2 sslAcceptServerCert) {
		_tcpClient.SetSslCertificate(sslAcceptServerCert);
	}

	public bool IsActive() {
		return _active;
	}

	/// <summary>
	/// Activating twice throws. Activation starts the listener on Syslog2's local host and port;
	/// deactivation stops listening and disconnects the client. Both paths reset the reassembly
	/// buffers.
	/// </summary>
	public void SetActive(bool active) {
		if (IsActive() && active) {
			throw new MailException(104, "Control is already Active.");
		}
		if (active) {
			_tcpServer.SetLocalHost(syslog.GetLocalHost());
			_tcpServer.SetLocalPort(syslog.GetLocalPort());
			_tcpServer.SetListening(true);
			// When port 0 was requested, the port the listener actually bound to is copied back
			// into Syslog2, and likewise the host when it was empty.
			if (syslog.GetLocalPort() == 0) {
				syslog.SetLocalPort(_tcpServer.GetLocalPort());
			}
			if (CodecUtilities.IsNullOrEmpty(syslog.GetLocalHost())) {
				syslog.SetLocalHost(_tcpServer.GetLocalHost());
			}
		}
		else {
			_tcpServer.SetListening(false);
			connectClient(false);
		}
		_active = active;
		_buffer = new Hashtable();
	}

	public void SendData(byte[] data, int delimiter) {
		// Empty payloads are dropped without sending anything.
		if (data.Length == 0) {
			return;
		}
		sendBuffer.Clear();
		// Values 1 to 4 append CR, LF, CRLF or a single zero byte. Any other value prefixes the
		// decimal length and a space, so a 25-byte message goes out as "25 " followed by its
		// bytes.
		if (delimiter > 0 && delimiter <= 4) {
			sendBuffer.Append(data);
			if (delimiter == Syslog2.DelimiterCr) {
				sendBuffer.Append(EmptyBytes.Cr);
			}
			else if (delimiter == Syslog2.DelimiterLf) {
				sendBuffer.Append(EmptyBytes.Lf);
			}
			else if (delimiter == Syslog2.DelimiterCrLf) {
				sendBuffer.Append(EmptyBytes.CrLf);
			}
			else if (delimiter == Syslog2.DelimiterNul) {
				sendBuffer.Append(new byte[1]);
			}
		}
		else {
			// octet counting: "<length> <message>"
			sendBuffer.Append(CodecUtilities.EncodeLatin1Bytes(data.Length + " "));
			sendBuffer.Append(data);
		}
		SendToConnection(sendBuffer.ToArray(), sendBuffer.GetLength());
	}

	/// <summary>
	/// Prefers an inbound server connection whose remote host and port exactly equal the configured
	/// target. Failing that, it writes through the outbound client.
	/// </summary>
	public void SendToConnection(byte[] data, int length) {
		if (data == null || length == 0) {
			return;
		}
		string remoteHost = syslog.GetRemoteHost();
		int remotePort = syslog.GetRemotePort();
		Hashtable connections = _tcpServer.GetConnections();
		IEnumerator keys = SystemUtil.GetDictionaryKeyEnumerator(connections);
		while (keys.MoveNext()) {
			TcpClientControl connection = (TcpClientControl)SystemUtil.GetDictionaryValue(connections, keys.Current);
			// Host matching is an exact string comparison, so a name and an address for the same
			// peer do not match.
			if (connection != null && connection.GetRemotePort() == remotePort && connection.GetRemoteHost().Equals(remoteHost)) {
				connection.WriteBytes(data, 0, length);
				return;
			}
		}
		// A connected client aimed elsewhere is disconnected, retargeted and reconnected. An
		// unconnected client is bound to Syslog2's local endpoint first.
		if (_tcpClient.IsConnected2()) {
			if (!_tcpClient.GetRemoteHost().Equals(remoteHost) || _tcpClient.GetRemotePort() != remotePort) {
				connectClient(false);
				_tcpClient.SetRemoteHost(remoteHost);
				_tcpClient.SetRemotePort(remotePort);
				connectClient(true);
			}
		}
		else {
			_tcpClient.SetLocalHost(syslog.GetLocalHost());
			_tcpClient.SetLocalPort(syslog.GetLocalPort());
			_tcpClient.SetRemoteHost(remoteHost);
			_tcpClient.SetRemotePort(remotePort);
			connectClient(true);
		}
		_tcpClient.WriteBytes(data, 0, length);
	}

	public string AccessSetting(PropertyRequest request) {
		return _tcpClient.ApplyOption(request);
	}

	public void SetIdleTimeout(int value) {
		_tcpClient.WaitFor(value);
	}

	/// <summary>
	/// A fixed timeout count of 60 is used only during the connect or disconnect call, then
	/// Syslog2's own count is restored.
	/// </summary>
	private void connectClient(bool connect) {
		_tcpClient.SetTimeoutCount(60);
		_tcpClient.ConnectInternal(connect);
		_tcpClient.SetTimeoutCount(syslog.GetTimeoutCount());
	}

	/// <summary>
	/// Appends the new bytes to the peer's buffer and extracts every complete frame from it. Any
	/// incomplete tail is kept for the next call. A leading digit 1 to 9 selects length-prefixed
	/// framing; anything else is read up to a delimiter.
	/// </summary>
	private void processTCPData(byte[] text, string remoteHost, int remotePort) {
		// Frames are tracked separately per remote host and port, so interleaved data from
		// different peers cannot mix.
		string key = remoteHost + ":" + remotePort;
		ByteBuffer buffer = null;
		if (!_buffer.ContainsKey(key)) {
			buffer = new ByteBuffer();
			SystemUtil.SetDictionaryValue(_buffer, key, buffer);
		}
		else {
			buffer = (ByteBuffer)SystemUtil.GetDictionaryValue(_buffer, key);
		}
		buffer.Append(text);
		byte[] data = buffer.ToArray();
		int length = buffer.GetLength();
		int offset = 0;
		while (offset < length) {
			// Example: "5 hello3 abc" delivers "hello" (offset moves to 7), then "abc". A frame
			// starting with '0' is handled by delimiter framing instead.
			if (data[offset] >= '1' && data[offset] <= '9') {
				// octet counting framing
				int messageLength = 0;
				int pos = offset;
				for (; pos < length; pos++) {
					if (data[pos] >= '0' && data[pos] <= '9') {
						int digit = data[pos] - '0';
						// Checked before multiplying. With 214748364 already read and digit 8, the
						// limit is (2147483647 - 8) / 10 = 214748363, so it rejects and discards
						// the whole buffer.
						if (messageLength > (int.MaxValue - digit) / 10) {
							RaiseError(-1, "Received invalid log message '" + CodecUtilities.DecodeUtf8Segment(data, 0, length) + "', ignore it.");
							buffer.Clear();
							return;
						}
						messageLength = messageLength * 10 + digit;
					}
					else {
						// Only a space may end the length. Any other byte is reported as an error
						// and clears the buffer; digits running to the end of the data just wait
						// for more.
						if (data[pos] == ' ') {
							pos++;
							break;
						}
						RaiseError(-1, "Received invalid log message '" + CodecUtilities.DecodeUtf8Segment(data, 0, length) + "', ignore it.");
						buffer.Clear();
						return;
					}
				}
				// If the declared length is not yet available, consumed frames are trimmed and the
				// partial frame waits in the buffer.
				if (pos < length && length - pos >= messageLength) {
					syslog.OnDataIn(CodecUtilities.SliceBytes(data, pos, messageLength), remoteHost, remotePort);
					offset = pos + messageLength;
				}
				else {
					if (offset > 0) {
						buffer.RemoveRange(0, offset);
					}
					return;
				}
			}
			else {
				// delimiter framing
				int end = offset;
				// LF, CR and a zero byte each end a frame. Without one, or with an empty frame,
				// the remaining bytes stay buffered.
				while (end < length && data[end] != '\n' && data[end] != '\r' && data[end] != 0) {
					end++;
				}
				if (end < length && end - offset > 0) {
					syslog.OnDataIn(CodecUtilities.SliceBytes(data, offset, end - offset), remoteHost, remotePort);
					// CR followed by LF is consumed as a single terminator, so CRLF does not
					// produce an extra empty frame.
					if (data[end] == '\r' && end + 1 < length && data[end + 1] == '\n') {
						end++;
					}
					offset = end + 1;
				}
				else {
					if (offset > 0) {
						buffer.RemoveRange(0, offset);
					}
					return;
				}
			}
		}
		// Trims everything already delivered, so the buffer holds only unprocessed bytes.
		if (offset > 0) {
			buffer.RemoveRange(0, offset);
		}
	}

	/// <summary>
	/// Server-side events resolve the connection id to report the peer's address. An unknown id is
	/// ignored, except for FireDataIn, which performs no lookup check.
	/// </summary>
	public void FireConnected(String connectionId, int statusCode, String description) {
		TcpClientControl connection = _tcpServer.GetConnection(connectionId);
		if (connection != null) {
			RaiseConnected(connection.GetRemoteHostIp(), connection.GetRemotePort(), statusCode, description);
		}
	}

	public void FireConnectionRequest(String address, int port, bool[] accept) {
	}

	public void FireDataIn(String connectionId, byte[] text, bool EOL) {
		TcpClientControl connection = _tcpServer.GetConnection(connectionId);
		processTCPData(text, connection.GetRemoteHost(), connection.GetRemotePort());
	}

	public void FireDisconnected(String connectionId, int statusCode, String description) {
		TcpClientControl connection = _tcpServer.GetConnection(connectionId);
		if (connection != null) {
			RaiseDisconnected(connection.GetRemoteHostIp(), connection.GetRemotePort(), statusCode, description);
		}
	}

	public void FireError(String connectionId, int errorCode, String description) {
		RaiseError(errorCode, "Connection[" + connectionId + "]: " + description);
	}

	public void FireReadyToSend(String connectionId) {
	}

	/// <summary>
	/// Client-side events report the outbound client's current remote endpoint.
	/// </summary>
	public void FireConnected(int statusCode, String description) {
		RaiseConnected(_tcpClient.GetRemoteHostIp(), _tcpClient.GetRemotePort(), statusCode, description);
	}

	public void FireConnectionStatus(String connectionEvent, int statusCode, String description) {
		RaiseConnectionStatus(connectionEvent, statusCode, description);
	}

	public void FireDataIn(byte[] text, bool EOL) {
		processTCPData(text, _tcpClient.GetRemoteHost(), _tcpClient.GetRemotePort());
	}

	public void FireDisconnected(int statusCode, String description) {
		RaiseDisconnected(_tcpClient.GetRemoteHostIp(), _tcpClient.GetRemotePort(), statusCode, description);
	}

	public void FireError(int errorCode, String description) {
		RaiseError(errorCode, description);
	}

	public void FireReadyToSend() {
	}

	public void FireSSLStatus(String message) {
		RaiseSslStatus(_tcpClient.GetRemoteHostIp(), _tcpClient.GetRemotePort(), message);
	}

	public void FireSSLConnectionRequest(String connectionId, String supportedCipherSuites, String supportedSignatureAlgs, int[] certStoreType, String[] certStore, String[] certPassword, String[] certSubject) {
	}

	public void FireSSLServerAuthentication(byte[] certEncoded, String certSubject, String certIssuer, String status, bool[] accept) {
		RaiseSslServerAuthentication(_tcpClient.GetRemoteHost(), _tcpClient.GetRemotePort(), certEncoded, certSubject, certIssuer, status, accept);
	}

	public void FireSSLClientAuthentication(String connectionId, byte[] certEncoded, String certSubject, String certIssuer, String status, bool[] accept) {
		TcpClientControl connection = _tcpServer.GetConnection(connectionId);
		if (connection != null) {
			RaiseSslClientAuthentication(connection.GetRemoteHostIp(), connection.GetRemotePort(), certEncoded, certSubject, certIssuer, status, accept);
		}
	}

	public void FireSSLStatus(String connectionId, String message) {
		TcpClientControl connection = _tcpServer.GetConnection(connectionId);
		if (connection != null) {
			RaiseSslStatus(connection.GetRemoteHostIp(), connection.GetRemotePort(), message);
		}
	}

	/// <summary>
	/// Each Raise method forwards to the ISyslogEvents sink given at construction, and does nothing
	/// when there is none.
	/// </summary>
	public void RaiseConnected(String remoteHost, int remotePort, int statusCode, String description) {
		if (_eventTarget != null) {
			_eventTarget.FireConnected(remoteHost, remotePort, statusCode, description);
		}
	}

	public void RaiseDisconnected(String remoteHost, int remotePort, int statusCode, String description) {
		if (_eventTarget != null) {
			_eventTarget.FireDisconnected(remoteHost, remotePort, statusCode, description);
		}
	}

	public void RaiseConnectionStatus(String connectionEvent, int statusCode, String description) {
		if (_eventTarget != null) {
			_eventTarget.FireConnectionStatus(connectionEvent, statusCode, description);
		}
	}

	public void RaiseSslClientAuthentication(String remoteHost, int remotePort, byte[] certEncoded, String certSubject, String certIssuer, String status, bool[] accept) {
		if (_eventTarget != null) {
			_eventTarget.FireSSLClientAuthentication(remoteHost, remotePort, certEncoded, certSubject, certIssuer, status, accept);
		}
	}

	public void RaiseSslServerAuthentication(String remoteHost, int remotePort, byte[] certEncoded, String certSubject, String certIssuer, String status, bool[] accept) {
		if (_eventTarget != null) {
			_eventTarget.FireSSLServerAuthentication(remoteHost, remotePort, certEncoded, certSubject, certIssuer, status, accept);
		}
	}

	public void RaiseSslStatus(String remoteHost, int remotePort, String message) {
		if (_eventTarget != null) {
			_eventTarget.FireSSLStatus(remoteHost, remotePort, message);
		}
	}

	public void RaiseError(int errorCode, String description) {
		if (_eventTarget != null) {
			_eventTarget.FireError(errorCode, description);
		}
	}
}
}
