/*
 * Runs a listening TCP server that, while capturing, gathers incoming data into records and passes
 * the target of each GET request, with the sender's address, to the client's HandleRedirect.
 * BeginSession first tears down any earlier session, then listens on the given port.
 */
using ipworks;

namespace Asn1Codec {

	internal class RequestSession : TcpServer {

		private OAuthClient _client;

		private bool _capturing;

		private TextBuilder2 _buffer = new TextBuilder2();

		public RequestSession(OAuthClient customServerInstance, object creatorInstance)
			: base(customServerInstance, creatorInstance) {
			_client = customServerInstance;

			SetSingleLineMode(true);
			SetMaxLineLength(65536);
		}

		public void SetCapturing(bool sContinuous) {
			_capturing = sContinuous;
		}

		public bool IsCapturing() {
			return _capturing;
		}

		public void BeginSession(string sHost, int sPort) {
			ResetSession2();
			ResetSession();		// reset to new buffer.

			if (!CodecUtilities.IsNullOrEmpty(sHost)) {
				SetLocalHost(sHost);
			}
			SetLocalPort(sPort);

			SetLogEnabled(true);
			SetListening(true);
			SetAutoRead(true);
		}

		public void ResetSession2() {
			_capturing = false;

			SetAutoRead(false);

			DisconnectInternal(false, false);
			// Waits in 20-unit steps until the disconnect completes, calling ProcessPending on
			// each pass; listening is switched off only after that.
			while (!IsDisconnected()) {
				_client.ProcessPending();	// allow Pending to happen
				WaitFor(20);	// sleep a bit
			}

			SetListening(false);
		}

		protected internal override void OnDataIn(string address, byte[] dtaBuffer, bool bEOR) {
			if (_capturing && dtaBuffer.Length > 0) {
				_buffer.Append(dtaBuffer);
				//parse for prefix and get request
			
				if (!bEOR) {
					return;
				}

				// Only GET records are forwarded, cut from offset 4 up to the next space; any
				// other record is dropped by the Clear below.
				if (_buffer.StartsWith("GET ")) {
					_buffer.Slice(4, _buffer.GetString().IndexOf(' ', 4));
					_client.HandleRedirect(address, _buffer.GetString());
				}

				_buffer.Clear();

			}
		}

		protected internal override bool HasFreeSlot() {
			return true;
		}

		protected internal override void OnConnectionRequest(string address, int port, bool[] abortAcceptingClients) {
			abortAcceptingClients[0] = true;
		}

	}
}
