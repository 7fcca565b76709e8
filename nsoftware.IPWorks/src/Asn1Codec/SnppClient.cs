/*
 * Drives an SNPP paging session on top of the inherited transfer session. Every public action goes
 * through PerformAction, which lets one action run at a time by checking and setting currentAction
 * under SyncRoot. Connecting handles the server's first reply with no command sent, then sends
 * LOGI and CALL when a login or caller id is set. Sending a page connects first if needed, then
 * issues PAGE, the message and SEND. Every command passes through SendCommand, which reports the
 * outgoing and incoming lines as trail events and reads replies until a final one arrives or a
 * protocol error is thrown.
 */
namespace Asn1Codec {
using System;
using Support;


	internal class SnppClient : TransferSession {
		/// <summary>
		/// The error codes this class throws: 321 for an unexpected or empty reply, 322 for a
		/// failed connect or disconnect event, 323 when an action is already running, and 324 for a
		/// page with no pager id.
		/// </summary>
		public const int ProtocolErrorCode = 321;
		public const int ConnectionErrorCode = 322;
		public const int BusyErrorCode = 323;
		public const int MissingPagerIdCode = 324;
		/// <summary>
		/// Action ids stored in currentAction; 0 means idle. Connect, Disconnect, SendPage, Reset
		/// and QueueMessage pass the literal numbers that match these values.
		/// </summary>
		private const int ActionNone = 0;
		private const int ActionConnect = 1;
		private const int ActionDisconnect = 2;
		private const int ActionSend = 3;
		private const int ActionReset = 4;
		private const int ActionCommand = 5;
		/// <summary>
		/// Direction values for trail messages. OnMessage is called with 0 for lines sent, 1 for
		/// replies received and 2 for status notes.
		/// </summary>
		private const int TrailOutgoing = 0;
		private const int TrailIncoming = 1;
		private const int TrailInfo = 2;
		/// <summary>
		/// Nonzero while an action runs. It is read and written under SyncRoot in PerformAction,
		/// and is always reset to 0 in its finally block.
		/// </summary>
		private int currentAction;
		private const int DefaultPort = 444;
		private bool singleLineMessage;
		private IPiEvents events;
		private string pendingCommand = "";
		private string callerId = "";
		private string loginId = "";
		private string messageText = "";
		private string pagerId = "";
		public SnppClient(Object target, Object context) : base(target, context) {
			if (target is IPiEvents) {
				events = (IPiEvents)(target);
			}

			// The session is given CRLF as its custom data and put in single-line mode before any
			// connection is made.
			SetCustomData(EmptyBytes.CrLfBytes);
			SetSingleLineMode(true);
			// A failure to set the default port 444 is swallowed, so construction always
			// completes.
			try {
				SetRemotePort(DefaultPort);
			}
			catch (MailException ) {
			}

			ClearFields();
		}

		public override void SetEventTargets(Object target) {
			if (target is IPiEvents) {
				events = (IPiEvents)(target);
			}

			base.SetEventTargets(target);
		}

		/// <summary>
		/// On a query the option's current value is returned as text; on a set the field is updated
		/// and an empty string is returned. Names not handled here fall through to the base class.
		/// </summary>
		protected internal override string ApplyOption(PropertyRequest request) {
			if (request.Matches("SingleLineMessage")) {
				if (request.IsQuery()) {
					return (singleLineMessage).ToString();
				}

				singleLineMessage = request.GetBool();
			}
			else if (request.Matches("LoginId")) {
				if (request.IsQuery()) {
					return loginId;
				}

				loginId = request.GetValue();
			}
			else {
					return base.ApplyOption(request);
				}

			
			return "";
		}

		public void Connect() {
			StartAction(1);
		}

		public override void Disconnect() {
			StartAction(2);
		}

		public override void Reset() {
			StartAction(4);
		}

		public void SendPage() {
			StartAction(3);
		}

		/// <summary>
		/// A null command skips the outgoing trail event and goes straight to reply handling;
		/// EnsureConnected uses this for the first reply after connecting.
		/// </summary>
		internal void SendCommand(String command) {
			if (command!=null)
				OnMessage(0, command);

			SendCommand(command, CrLfText);
			bool failed = false;
			// Replies are classed by their first digit. For example, "250 OK" returns, "214 help
			// text" is followed by reading another line, and "550 Failed" throws error 321 with
			// the reply text in the message.
			while (true ) {
				OnMessage(1, ResponseText);
				if (ResponseText.Length>0) {
				switch (ResponseText[0]) {
					// A reply starting with '1' is not final, so the loop reads the next line.
					case '1' :
					{
							break;
						}

					case '2' :
					{
							// A 214 reply is treated like a '1' reply and reading goes on; any
							// other '2' reply ends the command successfully.
							if (ResponseText.StartsWith("214", StringComparison.Ordinal)) {
								break;
							} else {
							return ;
						}

						}

					// Replies starting with '3', '8' or '9' also end the command without error.
					case '3' :
					case '8' :
					case '9' :
					{
							return ;
						}

					default :
					{
							failed = true;
							break;
						}

				}
				} else {
					// An empty reply counts as a protocol error, just like an unknown first digit.
					failed = true;
				}

				if (failed) {
					throw (new MailException(ProtocolErrorCode, "SNPP protocol error. " + ResponseText + "."));
				}

				// Only reached for replies that are not final; the next line is read and the loop
				// classifies it again.
				ReceiveResponse();
			}
		}

		/// <summary>
		/// Requires a pager id and throws 324 before anything is sent. The commands go in a fixed
		/// order: PAGE, then the message, then SEND.
		/// </summary>
		private void SendPageCommands() {
			if (pagerId.Length==0) {
				throw (new MailException(MissingPagerIdCode, "Please specify a pagerId."));
			}

			SendCommand("PAGE " + pagerId);
			// With SingleLineMessage the whole text goes in one MESS command. Otherwise DATA is
			// sent first, then the text followed by a lone "." line. For example, "Hi" goes out as
			// "Hi\r\n.\r\n" once SendCommand adds its own CRLF.
			if (singleLineMessage) {
				SendCommand("MESS " + messageText);
			}
			else {
			SendCommand("DATA");
			SendCommand(messageText + "\r\n.");
			}

			SendCommand("SEND");
		}

		private void ClearFields() {
			pendingCommand = callerId = messageText = pagerId = "";
		}

		/// <summary>
		/// Does nothing when already connected, so Connect and SendPage can both call it.
		/// </summary>
		private void EnsureConnected() {
			if (!IsConnected2()) {
				OnMessage(2, "Connecting to SNPP server.");
				// Any leftover connection state is dropped before the first reply is handled.
				Disconnect2();
				try {
					SendCommand(null);
					if (loginId.Length>0) {
						SendCommand("LOGI " + loginId);
					}

					if (callerId.Length>0) {
						SendCommand("CALL " + callerId);
					}
				}
				catch (MailException error) {
					// When any step of the login sequence fails, the connection is torn down. An
					// error from that teardown is ignored, so the caller sees the original error.
					try {
						ForceDisconnect();
					}
					catch (MailException ) {
					}

					throw (error);
				}

			}
		}

		/// <summary>
		/// Sends QUIT only while connected. The finally block closes the connection even when QUIT
		/// fails or is rejected.
		/// </summary>
		private void ForceDisconnect() {
			if (IsConnected2()) {
				try {
					OnMessage(2, "Forcing disconnection from SNPP server.");
					SendCommand("QUIT");
				}
				finally {
					ConnectInternal(false);
				}
			}
		}

		public bool IsIdle() {
			return (currentAction==0);
		}

		public void StartAction(int action) {
			PerformAction(action);
		}

		/// <summary>
		/// Action 0 is handled without taking the lock or the busy check, so it can interrupt an
		/// action running on another thread.
		/// </summary>
		private void PerformAction(int action) {
			if (action == 0) {
				RaiseInterrupt();
				return;
			}

			lock(SyncRoot) {
				// A second action started while one is running fails at once with 323 and leaves
				// the running action untouched.
				if (currentAction != 0) {
					throw (new MailException(BusyErrorCode, "Busy performing current action."));
				}

				// Session state is reset under the same lock that claims currentAction, so no
				// other action can run between the two steps.
				ResetSession();
				currentAction = action;
			}

			try {
				switch (action) {
					case 3 :
					{
							EnsureConnected();
							SendPageCommands();
							break;
						}

					case 1 :
					{
							EnsureConnected();
							break;
						}

					case 2 :
					{
							ForceDisconnect();
							break;
						}

					case 4 :
					{
							ClearFields();
							break;
						}

					case 5 :
					{
							// QueueMessage with a null or empty command stores an empty string, so
							// nothing is sent.
							if (pendingCommand.Length>0) {
								SendCommand(pendingCommand);
							}

							break;
						}

				}
			}
			finally {
				// Errors thrown by the switch propagate from the try block. After that, any error
				// kept in BackgroundError is rethrown by ThrowKeptError. An error with code 201
				// first forces an internal disconnect, and a failure of that disconnect is
				// ignored.
				lock (SyncRoot) {
					try {
						if (BackgroundError != null) {
							if (BackgroundError.ErrorCode() == 201) {
							try {
								DisconnectInternal(false, false);
							}
							catch (MailException ) {
							}

							}

							ThrowKeptError();
						}
					}
					finally {
						// Runs even when ThrowKeptError throws, so the client always returns to
						// idle and the previous thread is restored.
						currentAction = 0;
						RestorePreviousThread();
					}
				}
			}
		}

		public int GetCurrentAction() {
			return currentAction;
		}

		public string ReadResponse() {
			return GetRemoteHost();
		}

		public void SendRaw(String host) {
			try {
				SetRemoteHost(host);
			}
			catch (MailException error) {
				throw (error);
			}
		}

		public int GetTimeout2() {
			return GetRemotePort();
		}

		public void SetTimeout3(int port) {
			SetRemotePort(port);
		}

		public string GetPagerId() {
			return pagerId;
		}

		public void SetPagerId(String value) {
			// A null value is stored as an empty string, so the Length checks in SendPageCommands
			// and EnsureConnected never meet null. The other setters below follow the same rule.
			pagerId = ((value!=null)?(value):"");
		}

		public string GetMessageText() {
			return messageText;
		}

		public void SetMessageText(String value) {
			messageText = ((value!=null)?(value):"");
		}

		public string GetCallerId() {
			return callerId;
		}

		public void SetCallerId(String value) {
			callerId = ((value!=null)?(value):"");
		}

		/// <summary>
		/// Stores the command and runs it at once, on the calling thread, as action 5. Its reply is
		/// handled by SendCommand.
		/// </summary>
		public void QueueMessage(String command) {
			pendingCommand = ((command!=null)?(command):"");
			PerformAction(5);
		}

		public override void RaiseConnectionStatus(String connectionEvent, int statusCode, String description, String extra) {
			if (events != null) {
				events.FireConnectionStatus(connectionEvent, statusCode, description);
			}
		}

		/// <summary>
		/// A nonzero status is not thrown here. It is reported as a kept error with code 322, which
		/// PerformAction can rethrow when the action ends.
		/// </summary>
		public override void RaiseConnected(int statusCode, String description) {
			if (statusCode == 0) {
				OnMessage(2, "Connected.");
			}
			else {
				ReportInboundError(new MailException(ConnectionErrorCode, "Error communicating with server."));
			}
		}

		public override void RaiseDisconnected(int statusCode, String description) {
			if (statusCode == 0) {
				OnMessage(2, "Disconnected.");
			}
			else {
				ReportInboundError(new MailException(ConnectionErrorCode, "Error communicating with server."));
			}
		}

		/// <summary>
		/// Trail, connection status and error events are forwarded only when the target given to
		/// the constructor or to SetEventTargets implements IPiEvents. Otherwise they are dropped.
		/// </summary>
		public override void OnMessage(int direction, String message) {
			if (events != null) {
				events.FirePITrail(direction, message);
			}
		}

		public override void OnStatus(int errorCode, String description) {
			if (events != null) {
				events.FireError(errorCode, description);
			}
		}
	}

}
