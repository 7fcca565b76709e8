/*
 * Runs a client WebSocket connection on top of an HTTP request client. Connect sends an upgrade
 * request, checks the server's 101 answer and handshake headers, then switches the socket to raw
 * auto-read mode. Outgoing data is wrapped in frames and sent either directly through SendFrame or
 * in chunks through the outgoing buffer. Incoming bytes reach RaiseDataIn, which parses frames,
 * answers pings and close requests, and passes payloads to the send stream and the owner's events.
 * The State field gates every public action as it moves from closed to connecting, connected,
 * closing and back to closed, while sendLock and sendingControl keep frames from interleaving.
 */
using System;
using System.Globalization;

namespace Asn1Codec
{
	internal class WebSocketConnection : HttpRequestClient2
	{
		/// <summary>
		/// Applied by ConnectInternal only while the base timeout count is zero, so a disconnect
		/// still ends if the server never answers the close.
		/// </summary>
		private const int DefaultDisconnectTimeout = 60;

		/// <summary>
		/// Connection life cycle; only StateConnected allows sending, and RaiseDataIn parses frames
		/// only in connected or closing.
		/// </summary>
		private const int StateConnecting = 0;
		private const int StateConnected = 1;
		private const int StateClosing = 2;
		private const int StateClosed = 3;

		/// <summary>
		/// Auto makes SendFragmented inspect each buffer; any value other than these three is used
		/// directly as the frame opcode.
		/// </summary>
		private const int MessageTypeAuto = 0;
		private const int MessageTypeText = 1;
		private const int MessageTypeBinary = 2;

		private const int OpcodeContinuation = 0;
		private const int OpcodeText = 1;
		private const int OpcodeBinary = 2;
		private const int OpcodeClose = 8;
		private const int OpcodePing = 9;
		private const int OpcodePong = 10;

		/// <summary>
		/// Stays null when the owner does not implement IDataReceiveEvents; every Fire call below
		/// checks for that.
		/// </summary>
		private IDataReceiveEvents events;
		private int messageType;
		/// <summary>
		/// Set while SendFrame writes a frame and its children, so a second SendFrame waits instead
		/// of interleaving bytes.
		/// </summary>
		private bool sendingControl;
		private Support.StreamAdapter dataStream;
		/// <summary>
		/// When false, frames that are still incomplete are delivered as they arrive rather than
		/// held until the message ends.
		/// </summary>
		private bool bufferMessage;
		/// <summary>
		/// Reset at the start of each send and read back through GetBytesSent.
		/// </summary>
		private int bytesSent;
		/// <summary>
		/// A positive messageLength makes SendFragmented spread one message over several calls;
		/// messageBytesSent counts progress within it.
		/// </summary>
		private int messageLength;
		private int messageBytesSent;
		/// <summary>
		/// Makes RaiseReadyToSend fire its event once; it is set again on connect and after a
		/// partial write.
		/// </summary>
		private bool notifyReadyToSend;
		public bool KeepAlive;

		/// <summary>
		/// Starts closed, so sending before Connect throws the not-connected error.
		/// </summary>
		protected internal int State = StateClosed;
		private string origin = "";
		private string subProtocol = "";
		private int maxFrameSize = 131072;
		private WebSocketFrame currentFrame = new WebSocketFrame();
		private ByteBuffer receiveBuffer = new ByteBuffer();
		/// <summary>
		/// Filled from received pong frames; Ping compares it with the payload it sent.
		/// </summary>
		private byte[] pongData = EmptyBytes.Empty;
		private int closeStatusCode = 1000;
		private string closeStatusText = WebSocketFrame.GetCloseStatusText(1000);
		/// <summary>
		/// A value of -1 means no code was set, and the next disconnect uses the normal closure
		/// code.
		/// </summary>
		private int disconnectStatusCode = -1;
		private string disconnectStatusDescription = "";
		private string secWebSocketKey = "";
		private int disconnectTimeout = DefaultDisconnectTimeout;
		/// <summary>
		/// Holds serialized frame bytes the base class has not yet accepted.
		/// </summary>
		private TextBuilder2 outgoingBuffer = new TextBuilder2();

		public WebSocketConnection(object owner, object context) : base(owner, context)
		{
			if (owner is IDataReceiveEvents)
			{
				events = (IDataReceiveEvents) owner;
			}
			InitializeState();
		}

		/// <summary>
		/// Puts every option and protocol field back to its default; the constructor and Reset both
		/// call it.
		/// </summary>
		private void InitializeState()
		{
			State = StateClosed;
			messageType = MessageTypeAuto;
			origin = "";
			subProtocol = "";
			maxFrameSize = 131072;
			currentFrame.Reset();
			receiveBuffer.Clear();
			sendingControl = false;
			closeStatusCode = NormalClosureCode;
			closeStatusText = WebSocketFrame.GetCloseStatusText(NormalClosureCode);
			disconnectStatusCode = -1;
			disconnectStatusDescription = "";
			secWebSocketKey = "";
			dataStream = null;
			bufferMessage = false;
			bytesSent = 0;
			disconnectTimeout = DefaultDisconnectTimeout;
			messageLength = 0;
			messageBytesSent = 0;
			SetFollowRedirects(1);
			// Sets the scheme names the base client uses for URLs in place of HTTP and HTTPS.
			defaultScheme = httpScheme = "WS";
			httpsScheme = "WSS";
			SetTcpKeepAlive(true);
		}

		/// <summary>
		/// During the handshake only the transport is checked; afterwards the WebSocket state must
		/// also be connected.
		/// </summary>
		public override bool IsConnected2()
		{
			if (State == StateConnecting)
			{
				return base.IsConnected2();
			}
			return base.IsConnected2() && State == StateConnected;
		}

		/// <summary>
		/// With connect true it runs the handshake; with false it performs the closing handshake
		/// and waits for the reply or a dropped connection.
		/// </summary>
		public override void ConnectInternal(bool connect)
		{
			if (connect)
			{
				if (State == StateConnected)
				{
					throw new MailException(104, "Already connected. If you want to reconnect, close the current connection first.");
				}
				bytesSent = 0;
				State = StateConnecting;
				notifyReadyToSend = true;
				SetFollowRedirects(1);
				// The upgrade request runs here, after which the status line holds the server's
				// answer.
				ExecuteAction(1);
				int statusCode = IntegerValue.ParseInt(GetStatusCode(GetStatusLine()));

				string statusText = GetStatusReason(GetStatusLine());

				if (statusCode == 101)
				{
					// A failed header check sends a close frame with code 1002 and leaves the
					// state at closing, so a later Disconnect waits for the reply.
					if (!ValidateHandshake())
					{
						statusCode = 1002;
						statusText = WebSocketFrame.GetCloseStatusText(1002);
						OnStatus(4003, "Invalid handshake packet.");
						RaiseConnectionStatus("Websocket connection broken.", statusCode, statusText, "");
						SendFrame(WebSocketFrame.CreateCloseFrame(13, statusCode, statusText, true));
						State = StateClosing;
						return;
					}
					// Switches reading from line mode to raw data for frames.
					SetReadMode(false, GetMaxLineLength());
					RaiseConnectionStatus("Websocket connection complete.", 0, "OK", "");
					OnConnected(0, "OK");
					// State must be connected before the calls below: RaiseDataIn only parses
					// frames, and RaiseReadyToSend only fires, in that state.
					State = StateConnected;
					// An empty call parses any frame bytes that reached receiveBuffer during the
					// handshake.
					RaiseDataIn(EmptyBytes.Empty, false);
					SetAutoRead(true);
					RaiseReadyToSend();
					return;
				}
				// Any status other than 101 ends the attempt without throwing; the owner learns of
				// it from the connection status event.
				State = StateClosed;
				RaiseConnectionStatus("Websocket connection broken.", statusCode, statusText, "");
				return;
			}

			// Nothing to do when closed, or when a close is already in progress.
			if (State == StateClosed || State == StateClosing)
			{
				return;
			}

			try
			{
				// Wait for the handshake to finish.
				while (State == StateConnecting)
				{
					// A disconnect called during the handshake first lets it finish, so the close
					// frame goes out on an upgraded connection.
					ProcessPending();
				}

				if (State == StateConnected)
				{
					State = StateClosing;

					// For example, DisconnectStatusCode 4000 with an empty description sends 4000
					// with the text from GetCloseStatusText(4000); both options then reset, so the
					// next disconnect uses normal closure.
					closeStatusCode = disconnectStatusCode > -1 ? disconnectStatusCode : NormalClosureCode;
					closeStatusText = IsNullOrEmpty(disconnectStatusDescription) ? WebSocketFrame.GetCloseStatusText(closeStatusCode) : disconnectStatusDescription;
					disconnectStatusCode = -1;
					disconnectStatusDescription = "";
					try
					{
						SendFrame(WebSocketFrame.CreateCloseFrame(13, closeStatusCode, closeStatusText, true));
					}
					catch (MailException ex)
					{
						// Send failures are rethrown with error 4002 and keep the original
						// description.
						throw new MailException(4002, ex.GetDescription());
					}
				}

				// Only when no timeout is set does the disconnect timeout apply for the wait; the
				// old value is restored in the finally block.
				int previousTimeout = GetTimeoutCount();
				bool useDisconnectTimeout = previousTimeout == 0 && disconnectTimeout > 0;
				if (useDisconnectTimeout)
				{
					SetTimeoutCount(disconnectTimeout);
					UpdateWaitStart();
				}

				try
				{
					// Keep reading until the server answers the closing handshake or the connection drops.
					while (base.IsConnected2() && State == StateClosing)
					{
						ProcessPending();
						// CheckTimeout ends the wait by throwing once the applied timeout passes.
						CheckTimeout();
					}
					return;
				}
				finally
				{
					if (useDisconnectTimeout)
					{
						SetTimeoutCount(previousTimeout);
					}
				}
			}
			finally
			{
				// Runs on every path, so a failed or timed-out close still leaves the connection
				// closed.
				State = StateClosed;
			}
		}

		public int GetMessageType()
		{
			return messageType;
		}

		public void SetMessageType(int value)
		{
			messageType = value;
		}

		/// <summary>
		/// Routes the base class's plain byte writes into WebSocket frames.
		/// </summary>
		public override void WriteBytes(byte[] buffer, int offset, int count)
		{
			SendFragmented(buffer, offset, count, 5);
		}

		/// <summary>
		/// Frames a buffer slice and sends it. With a timeout set, it sends one frame through
		/// SendFrame. Without one, it splits the slice into chunks of at most maxFrameSize and
		/// writes them through the outgoing buffer. Empty or null buffers are ignored.
		/// </summary>
		public void SendFragmented(byte[] buffer, int offset, int count, int encoding)
		{
			if (buffer == null || buffer.Length == 0)
			{
				return;
			}

			if (State != StateConnected)
			{
				throw new MailException(NotConnectedError, "Action impossible while not connected.");
			}

			lock (sendLock)
			{
				// Set the opcode based on what the user tells us is in the buffer.
				int opcode = OpcodeBinary;
				switch (messageType)
				{
				case MessageTypeAuto:
					// In auto mode the opcode is text when WebSocketFrame.VerifyAccept returns
					// true for the slice, else binary.
					if (WebSocketFrame.VerifyAccept(buffer, offset, count))
					{
						opcode = OpcodeText;
					}
					else
					{
						opcode = OpcodeBinary;
					}
					break;
				case MessageTypeText:
					opcode = OpcodeText;
					break;
				case MessageTypeBinary:
					opcode = OpcodeBinary;
					break;
				default:
					opcode = messageType;
					break;
				}

				bytesSent = 0;
				// Blocking path: maxFrameSize goes to the frame, which SendFrame sends together
				// with any child frames.
				if (GetTimeoutCount() > 0)
				{
					WebSocketFrame frame = new WebSocketFrame(13, opcode, true, buffer, offset, count, maxFrameSize, encoding);
					SendFrame(frame);
					bytesSent = count;
					return;
				}

				// Example with maxFrameSize 131072, messageLength 200000 and count 300000: the
				// first chunk is 131072 bytes with the given opcode and no FIN; the second is cut
				// to the remaining 68928 bytes as a continuation with FIN; the last 100000 bytes
				// begin a new message without FIN. With messageLength 0, every chunk is its own
				// final frame with the given opcode.
				do // break up the buffer into maxFrameSize or smaller chunks.
				{
					int chunkSize = System.Math.Min(count, maxFrameSize);
					if (messageLength > messageBytesSent)
					{
						int remainingInMessage = messageLength - messageBytesSent;
						if (remainingInMessage < chunkSize)
						{
							chunkSize = remainingInMessage;
						}
					}
					// Only the first packet in a multi-packet fragment uses the opcode provided by the developer.
					//	The rest use continuation.
					WebSocketFrame chunkFrame = new WebSocketFrame(13, messageBytesSent > 0 ? OpcodeContinuation : opcode, true, buffer, bytesSent + offset, chunkSize, -1, encoding);
					bytesSent += chunkSize;
					count -= chunkSize; // Decrease the amount to send.

					// If there was a length given then mark a newly framed packet with the FIN.
					if (messageLength > 0)
					{
						chunkFrame.SetFinal(false);
						messageBytesSent += chunkSize;
						if (messageBytesSent >= messageLength)
						{
							// The remainder brings messageBytesSent back to zero once a message is
							// exactly complete, so the next chunk uses the given opcode again.
							messageBytesSent %= messageLength;
							chunkFrame.SetFinal(true);
						}
					}

					byte[] frameBytes = chunkFrame.Serialize();
					// May throw error 135 partway; unsent bytes stay in outgoingBuffer for
					// RaiseReadyToSend to flush.
					WriteOutgoing(frameBytes, 0, frameBytes.Length);
				} while (count > 0);
				RaiseReadyToSend();
			}
		}

		public string GetOrigin()
		{
			return origin;
		}

		public void SetOrigin(string value)
		{
			origin = value;
		}

		public string GetSubProtocol()
		{
			return subProtocol;
		}

		public void SetSubProtocol(string value)
		{
			subProtocol = value;
		}

		/// <summary>
		/// Reports this class's counter, not the base class's, so callers see payload bytes rather
		/// than frame bytes.
		/// </summary>
		public override int GetBytesSent()
		{
			return bytesSent;
		}

		public void Connect(string url)
		{
			LogMessage("Connecting to: " + url, InfoLogLevel);
			SetUrl(url);
			ConnectInternal(true);
		}

		public override void Disconnect()
		{
			ConnectInternal(false);
		}

		/// <summary>
		/// Always sends a text frame, whatever messageType is set to; null or empty text is
		/// ignored.
		/// </summary>
		public void SendText(string text)
		{
			if (IsNullOrEmpty(text))
			{
				return;
			}

			if (State != StateConnected)
			{
				throw new MailException(NotConnectedError, "Action impossible while not connected.");
			}

			bytesSent = 0;
			byte[] textBytes = CodecUtilities.EncodeUtf8Direct(text);
			SendFrame(new WebSocketFrame(13, OpcodeText, true, textBytes, 0, textBytes.Length, maxFrameSize));
			bytesSent = textBytes.Length;
		}

		public override void SetSendStream(Support.StreamAdapter stream)
		{
			dataStream = stream;
		}

		/// <summary>
		/// Sends a ping with four random bytes and blocks until a pong with the same bytes is
		/// parsed, with no timeout of its own.
		/// </summary>
		public void Ping()
		{
			if (State != StateConnected)
			{
				throw new MailException(NotConnectedError, "Action impossible while not connected.");
			}

			byte[] payload = CryptoHelper.GenerateRandomBytes(4);
			// Cleared first so an earlier pong cannot satisfy the wait.
			pongData = EmptyBytes.Empty;
			SendFrame(new WebSocketFrame(13, OpcodePing, true, payload, 0, payload.Length, -1));

			// wait for the pong
			while (!ByteBuffer.AreEqual(payload, pongData))
			{
				ProcessPending();
			}
		}

		/// <summary>
		/// Resets the base client, then restores every WebSocket field to its default.
		/// </summary>
		public override void Reset()
		{
			base.Reset();
			InitializeState();
		}

		/// <summary>
		/// For each known name, a query returns the current value and a set stores the new one and
		/// returns an empty string. StatusLine, TransferredData and URL ignore sets. Unknown names
		/// go to the base class.
		/// </summary>
		protected internal override string ApplyOption(PropertyRequest request)
		{
			if (request.Matches("StatusLine"))
			{
				if (request.IsQuery())
				{
					return GetStatusLine();
				}
			}
			else if (request.Matches("TransferredData"))
			{
				if (request.IsQuery())
				{
					return CodecUtilities.DecodeUtf8Bytes(GetTransferredData());
				}
			}
			else if (request.Matches("MaxFrameSize"))
			{
				if (request.IsQuery())
				{
					return "" + maxFrameSize;
				}
				maxFrameSize = request.GetInt();
			}
			else if (request.Matches("DisconnectStatusCode"))
			{
				if (request.IsQuery())
				{
					return "" + disconnectStatusCode;
				}
				disconnectStatusCode = request.GetInt();
			}
			else if (request.Matches("DisconnectStatusDescription"))
			{
				if (request.IsQuery())
				{
					return disconnectStatusDescription;
				}
				disconnectStatusDescription = request.GetValue();
			}
			else if (request.Matches("BufferMessage"))
			{
				if (request.IsQuery())
				{
					return "" + bufferMessage;
				}
				bufferMessage = request.GetBool();
			}
			else if (request.Matches("URL"))
			{
				if (request.IsQuery())
				{
					return GetRequestUrl() ?? "";
				}
			}
			else if (request.Matches("DisconnectTimeout"))
			{
				if (request.IsQuery())
				{
					return "" + disconnectTimeout;
				}
				disconnectTimeout = request.GetInt();
			}
			else if (request.Matches("MessageLength"))
			{
				if (request.IsQuery())
				{
					return "" + messageLength;
				}
				// A new length starts a fresh message, so bytes already counted are dropped.
				messageLength = request.GetInt();
				messageBytesSent = 0;
			}
			else
			{
				return base.ApplyOption(request);
			}
			return "";
		}

		protected internal override void ResetRequestState()
		{
			base.ResetRequestState();
		}

		/// <summary>
		/// Generates a new random key for each request and keeps it for ValidateHandshake to check
		/// the server's accept header.
		/// </summary>
		protected internal override void OnBuildHeaders(Support.TextBuilder headers)
		{
			headers.Append("Upgrade: websocket").Append(LineEnd);
			if (KeepAlive)
			{
				headers.Append("Connection: Upgrade,Keep-Alive").Append(LineEnd);
			}
			else
			{
				headers.Append("Connection: Upgrade").Append(LineEnd);
			}
			secWebSocketKey = CodecUtilities.EncodeBase64ToString(CryptoHelper.GenerateRandomBytes(16));
			headers.Append("Sec-WebSocket-Key: " + secWebSocketKey).Append(LineEnd);
			headers.Append("Sec-WebSocket-Version: " + 13).Append(LineEnd);
			if (!IsNullOrEmpty(subProtocol))
			{
				headers.Append("Sec-WebSocket-Protocol: " + subProtocol).Append(LineEnd);
			}
			// An empty origin is sent as the literal text null.
			headers.Append("Origin: " + (IsNullOrEmpty(origin) ? "null" : origin)).Append(LineEnd);
		}

		/// <summary>
		/// While connecting, passes data to the HTTP parser, except in response state 3, where
		/// bytes are held in receiveBuffer. Once connected or closing, it parses as many frames as
		/// the buffer holds and handles each by opcode. Errors are reported through HandleException
		/// rather than thrown.
		/// </summary>
		public override void RaiseDataIn(byte[] data, bool isEnd)
		{
			try
			{
				int currentState = State;
				if (currentState == StateConnecting)
				{
					if (responseState == 3)
					{
						receiveBuffer.Append(data);
						if (isEnd)
						{
							// The end marker adds a line break to the held bytes.
							receiveBuffer.Append(EmptyBytes.LineBreak);
						}
						return;
					}
					base.RaiseDataIn(data, isEnd);
					return;
				}

				if (currentState != StateConnected && currentState != StateClosing)
				{
					base.RaiseDataIn(data, isEnd);
					return;
				}

				receiveBuffer.Append(data);
				int consumed;
				do
				{
					// Parse returns how many bytes it used; those are cut from the front of the
					// buffer, and any partial frame stays behind.
					consumed = currentFrame.Parse(receiveBuffer.ToArray(), 0);
					receiveBuffer.RemoveRange(0, consumed);
					// Stops when the bytes so far form neither a whole frame nor any deliverable
					// data.
					if (!currentFrame.IsComplete() && !currentFrame.HasData())
					{
						break;
					}

					if (currentFrame.IsComplete() || !bufferMessage)
					{
						int opcode = currentFrame.GetOpcode();
						if (opcode == OpcodePing)
						{
							byte[] pingPayload = currentFrame.ToBytes();
							// A pong echoes the ping's payload back to the server.
							SendFrame(new WebSocketFrame(13, OpcodePong, true, pingPayload, 0, pingPayload.Length, -1));
						}
						else if (opcode == OpcodeClose)
						{
							// A close received while closing is the server's reply to our close,
							// so the code and text stored when we sent it are reported.
							if (State == StateClosing)
							{
								// The server answered our closing handshake.
								OnDisconnected(closeStatusCode, closeStatusText);
								State = StateClosed;
								DisconnectInternal(false, false);
							}
							else
							{
								// A server-initiated close reads the status code from the first
								// two payload bytes and the text from the rest, using the standard
								// text when that part is empty.
								State = StateClosing;
								closeStatusCode = NormalClosureCode;
								closeStatusText = WebSocketFrame.GetCloseStatusText(closeStatusCode);
								byte[] closePayload = currentFrame.ToBytes();
								if (closePayload != null && closePayload.Length != 0)
								{
									closeStatusCode = (int) WebSocketFrame.ReadUInt(closePayload, 0, 2);
									closeStatusText = CodecUtilities.DecodeUtf8Segment(closePayload, 2, closePayload.Length - 2);
									if (IsNullOrEmpty(closeStatusText))
									{
										closeStatusText = WebSocketFrame.GetCloseStatusText(closeStatusCode);
									}
								}
								// Failure to send the reply close is ignored; the finally block
								// still reports the disconnect and drops the connection.
								try
								{
									SendFrame(WebSocketFrame.CreateCloseFrame(13, NormalClosureCode, WebSocketFrame.GetCloseStatusText(NormalClosureCode), true));
								}
								catch (Exception)
								{
								}
								finally
								{
									OnDisconnected(closeStatusCode, closeStatusText);
									State = StateClosed;
									DisconnectInternal(false, false);
								}
							}
						}
						else
						{
							byte[] payload = null;
							if (currentFrame.IsComplete())
							{
								payload = currentFrame.ToBytes();
							}
							else
							{
								// For a message still in progress, only the newest part is
								// delivered.
								payload = currentFrame.ToLastFrameBytes();
							}

							if (currentFrame.GetOpcode() != OpcodePong)
							{
								try
								{
									if (dataStream != null)
									{
										dataStream.Write(payload);
									}
								}
								catch (Exception ex)
								{
									HandleException(ex);
								}
							}
							else
							{
								// Pong payloads are stored for Ping instead of going to the send
								// stream.
								pongData = CodecUtilities.CopyBytesOrEmpty(payload);
							}

							// The opcode is passed as the data format, so the owner sees text,
							// binary, continuation or pong.
							OnDataIn(currentFrame.GetOpcode(), payload, currentFrame.IsComplete());
						}

						// A complete message clears all frame state; a partial one keeps its
						// header state and drops only the payload already delivered.
						if (currentFrame.IsComplete())
						{
							currentFrame.Reset();
						}
						else
						{
							currentFrame.ClearPayload();
						}
					}

					// Stops when nothing was consumed, so leftover bytes cannot loop forever.
					if (consumed <= 0)
					{
						break;
					}
				} while (receiveBuffer.Length() > 0);
			}
			catch (Exception ex)
			{
				HandleException(ex is MailException ? (MailException) ex : new MailException(ex));
			}
		}

		/// <summary>
		/// Reads the stream in blocks of maxFrameSize and sends each as one frame. The first frame
		/// uses the chosen opcode and later ones use continuation. The stream is closed afterwards
		/// if asked, even on failure.
		/// </summary>
		public override void SendStreamData(Support.StreamAdapter stream, bool closeStream)
		{
			if (State != StateConnected)
			{
				throw new MailException(NotConnectedError, "Action impossible while not connected.");
			}

			try
			{
				// Requires either a transport that can block or a timeout, since every frame goes
				// through SendFrame, which waits.
				if (!transport.CanBlock() && GetTimeoutCount() == 0)
				{
					throw new MailException(NonBlockingError, "This operation cannot be performed in a non-blocking manner.");
				}

				byte[] readBuffer = new byte[maxFrameSize];
				int bytesRead = -1;
				int lastRead = 0;
				WebSocketFrame pendingFrame = null;
				int opcode = OpcodeBinary;
				// Text mode uses messageType itself, which equals the text opcode; auto and binary
				// both send binary.
				switch (messageType)
				{
					case MessageTypeAuto:
					case MessageTypeBinary:
						opcode = OpcodeBinary;
						break;
					case MessageTypeText:
						opcode = messageType;
						break;
				}
				// Will be re-used below for total amount sent.
				bytesSent = 0;
				while ((bytesRead = stream.Read(readBuffer, 0, readBuffer.Length)) > 0)
				{
					lock (sendLock)
					{
						// The end of the stream is only known once it is reached, so each read is sent
						//	as a non-final frame and the last one is sent with the FIN afterwards.

						// Send the packet read before this one, without the FIN.
						if (pendingFrame != null)
						{
							pendingFrame.SetFinal(false);
							SendFrame(pendingFrame);
							bytesSent += readBuffer.Length;
						}

						// Create a new packet
						pendingFrame = new WebSocketFrame(13, opcode, true, readBuffer, 0, bytesRead, -1);
						lastRead = bytesRead;

						// Use the developer-set opcode only on the first read. The rest are CONTINUATION FRAMES
						opcode = OpcodeContinuation;
					}
				}

				// This will be true if the read loop read at least 1 time.
				if (pendingFrame != null)
				{
					// Set the FIN bit before sending the last packet to complete the fragment or transfer.
					pendingFrame.SetFinal(true);
					SendFrame(pendingFrame);
					// lastRead here is the size of the last positive read kept in the pending
					// frame, since the loop condition failed on the read after it.
					bytesSent += lastRead;
				}
				return;
			}
			catch (System.IO.IOException ex)
			{
				// Read failures are rethrown as a stream read error with the IO message.
				throw new MailException(StreamReadError, "Cannot read from stream: " + MailException.GetMessageText(ex));
			}
			finally
			{
				try
				{
					if (closeStream && stream != null)
					{
						stream.Close();
					}
				}
				catch (System.IO.IOException)
				{
				}
			}
		}

		/// <summary>
		/// Log lines go only to the owner's events; nothing is logged when there is no owner.
		/// </summary>
		public override void RaiseLog(int level, string message, string logType)
		{
			if (events != null)
			{
				events.FireLog(level, message, logType);
			}
		}

		// Queues data in the outgoing buffer and pushes it through the base class.
		private void WriteOutgoing(byte[] buffer, int offset, int count)
		{
			// New bytes are added to any that are still pending, so frame bytes keep their order.
			if (buffer != null && count > 0)
			{
				outgoingBuffer.Append(CodecUtilities.SliceBytes(buffer, offset, count));
			}

			if (outgoingBuffer.Length() > 0)
			{
				try
				{
					byte[] pending = outgoingBuffer.ToArray();
					base.WriteBytes(pending, 0, pending.Length);
					outgoingBuffer.Clear();
				}
				catch (MailException ex)
				{
					// Error 135 marks a write the base class could not finish; the bytes it did
					// send are dropped from the buffer, and the error is still rethrown.
					if (ex.ErrorCode() == 135)
					{
						// Drop what the base class managed to send and keep the rest pending.
						int sent = base.GetBytesSent();
						if (sent > 0)
						{
							outgoingBuffer.Consume(sent);
						}

						notifyReadyToSend = true;
					}
					throw ex;
				}
			}
		}

		// Checks the server's answer to the upgrade request.
		private bool ValidateHandshake()
		{
			// Look for "Upgrade: websocket"
			FtpCommand header = HeaderParser.FindHeader(responseHeaders, "Upgrade");
			if (header == null)
			{
				return false;
			}
			string value = header.GetArgument().ToLower(CultureInfo.InvariantCulture);
			if (value.IndexOf("websocket", StringComparison.Ordinal) < 0)
			{
				return false;
			}

			// Look for "Connection: Upgrade"
			header = HeaderParser.FindHeader(responseHeaders, "Connection");
			if (header == null)
			{
				return false;
			}
			value = header.GetArgument().ToLower(CultureInfo.InvariantCulture);
			if (value.IndexOf("upgrade", StringComparison.Ordinal) < 0)
			{
				return false;
			}

			// Calculate the accept value on this end so we can compare to what was received.
			byte[] expectedAccept = CodecUtilities.EncodeUtf8Bytes(secWebSocketKey + "258EAFA5-E914-47DA-95CA-C5AB0DC85B11");
			expectedAccept = CodecUtilities.TransformBytesNoFlag(7, expectedAccept);

			// Look for "Sec-WebSocket-Accept" response to what we sent.
			header = HeaderParser.FindHeader(responseHeaders, "Sec-WebSocket-Accept");
			if (header == null)
			{
				return false;
			}
			value = header.GetArgument().ToLower(CultureInfo.InvariantCulture);
			if (value.IndexOf(CodecUtilities.EncodeBase64ToString(expectedAccept).ToLower(CultureInfo.InvariantCulture), StringComparison.Ordinal) < 0)
			{
				return false;
			}

			// Look for "Sec-WebSocket-Protocol"
			header = HeaderParser.FindHeader(responseHeaders, "Sec-WebSocket-Protocol");
			if (header != null)
			{
				value = header.GetArgument().ToLower(CultureInfo.InvariantCulture);
				// A protocol header is accepted only if its value appears in the requested
				// subProtocol text; for example, requested "chat, superchat" and answered "chat"
				// passes, and subProtocol becomes "chat".
				if (IsNullOrEmpty(subProtocol) || subProtocol.ToLower(CultureInfo.InvariantCulture).IndexOf(
					value, StringComparison.Ordinal) < 0)
				{
					return false;
				}
				subProtocol = header.GetArgument();
			}

			return true;
		}

		// Sends a whole frame and its child frames directly, after flushing any pending outbound data.
		private void SendFrame(WebSocketFrame frame)
		{
			if (frame == null)
			{
				return;
			}

			if (outgoingBuffer.Length() > 0)
			{
				UpdateWaitStart();
				while (!IsSendComplete())
				{
					ProcessPending();
				}
				WriteOutgoing(null, 0, 0); // Flush the outbound buffer.
			}

			// Waits while another SendFrame is in progress; the flag is set under the lock and
			// cleared in the finally block.
			while (sendingControl)
			{
				ProcessPending();
			}

			lock (sendLock)
			{
				sendingControl = true;
			}

			try
			{
				lock (sendLock) // Make sure nothing else is getting sent.
				{
					try
					{
						SendData(frame.Serialize(), 1);
					}
					catch (Exception ex)
					{
						DisconnectInternal(false, false);
						string message = "Error sending packet: " + MailException.GetMessageText(ex);
						throw new MailException(ex, 4001, message);
					}
				}
				// Child frames follow the parent, each written under the lock, and a failure on
				// any of them drops the connection.
				for (int index = 0; index < frame.GetChildCount(); index++)
				{
					lock (sendLock)
					{
						try
						{
							SendData(frame.GetChild(index).Serialize(), 1);
						}
						catch (Exception ex)
						{
							DisconnectInternal(false, false);
							string message = "Error sending packet: " + MailException.GetMessageText(ex);
							throw new MailException(ex, 4001, message);
						}
					}
				}
			}
			finally
			{
				// We can now send more data.
				sendingControl = false;
			}
		}

		public virtual void OnConnected(int statusCode, string description)
		{
			LogMessage("WebSocket Connection Complete", InfoLogLevel);
			if (events != null)
			{
				events.FireConnected(statusCode, description);
			}
		}

		public override void RaiseConnectionStatus(string connectionEvent, int statusCode, string description, string extra)
		{
			if (events != null)
			{
				events.FireConnectionStatus(connectionEvent, statusCode, description);
			}
		}

		public virtual void OnDataIn(int dataFormat, byte[] text, bool isEndOfMessage)
		{
			if (events != null)
			{
				events.FireDataIn(dataFormat, text, isEndOfMessage);
			}
		}

		public virtual void OnDisconnected(int statusCode, string description)
		{
			RaiseConnectionStatus("Websocket disconnected.", statusCode, description, "");
			LogMessage("WebSocket Connection Closed: " + description, InfoLogLevel);
			if (events != null)
			{
				events.FireDisconnected(statusCode, description);
			}
		}

		/// <summary>
		/// Called when the transport closes. While closing it reports the stored close code;
		/// otherwise, unless already closed, it reports 1001 with its standard text.
		/// </summary>
		public override void RaiseDisconnected(int statusCode, string description)
		{
			if (State == StateClosing)
			{
				OnDisconnected(closeStatusCode, closeStatusText);
			}
			else if (State != StateClosed)
			{
				// The connection went down without a closing handshake.
				OnDisconnected(1001, WebSocketFrame.GetCloseStatusText(1001));
			}

			State = StateClosed;
		}

		public override void OnError(int errorCode, string description)
		{
			if (events != null)
			{
				events.FireError(errorCode, description);
			}
		}

		public override void FireHeader(string field, string value)
		{
			if (events != null)
			{
				events.FireHeader(field, value);
			}
		}

		/// <summary>
		/// Flushes pending outgoing bytes first; if error 135 says there is still no room, it
		/// returns without firing, so the event waits for a later call.
		/// </summary>
		public override void RaiseReadyToSend()
		{
			if (State != StateConnected)
			{
				return;
			}

			// Flush any outbound bytes before signalling that more can be sent.
			lock (sendLock)
			{
				if (outgoingBuffer != null && outgoingBuffer.Length() > 0)
				{
					try
					{
						WriteOutgoing(null, 0, 0);
					}
					catch (MailException ex)
					{
						if (ex.ErrorCode() == 135) // No room to send, wait for another time.
						{
							return;
						}
						throw ex;
					}
				}
			}

			// Fires at most once until a partial write or a new connect sets the flag again.
			if (events != null && notifyReadyToSend)
			{
				notifyReadyToSend = false;
				events.FireReadyToSend();
			}
		}

		public override void FireRedirect(string location, bool[] accept)
		{
			if (events != null)
			{
				events.FireRedirect(location, accept);
			}
		}

		public override void FireSetCookie(string name, string value, string expires, string domain, string path, bool secure)
		{
			if (events != null)
			{
				events.FireSetCookie(name, value, expires, domain, path, secure);
			}
		}

		/// <summary>
		/// Local helper: returns true for null or a zero-length string.
		/// </summary>
		private static bool IsNullOrEmpty(string value)
		{
			return value == null || !(value.Length > 0);
		}
	}
}
