namespace Asn1Codec {
	internal class ProtocolHandler: IClientEventSink, ISslEvents {
		private IConnectionSettings settings;
		private IStatusEvents statusEvents;
		private TcpClientControl client;
		private bool active;
		private System.Collections.Hashtable remoteBuffers = new System.Collections.Hashtable();
		public ProtocolHandler(object events, object owner, IConnectionSettings connectionSettings) {
			settings = connectionSettings;
			if (events is IStatusEvents) {
				statusEvents = (IStatusEvents)events;
			}
			client = new TcpClientControl(this, owner);
		}

		public void SetControlActive(bool value) {
			client.HandleInterruptRequest(value);
		}
		public bool IsActive() {
			return active;
		}
		public void Activate(bool value) {
			if (IsActive() & value) {
				throw new MailException(104, "Control is already Active.");
			}
			active = value;
			remoteBuffers = new System.Collections.Hashtable();
			
			if (!value) {
				//close the remote peer connection
				SetPeerConnected(false);
			}
		}
		public void SendData(byte[] data, int length) {
			if (data == null || length == 0) {
				return;
			}

			//Prepend the 4-byte length so the remote peer can reassemble the aggregate
			data = CodecUtilities.ConcatBytes(CodecUtilities.ToBytes32(length), data);
			length += 4;
			string remotePeerHost = settings.GetRemoteHost();
			int remotePeerPort = settings.GetRemotePort();
			client.WaitFor(0);

            if ((client.IsConnected2() == true) ) {
                if ((!client.GetRemoteHost().Equals(remotePeerHost)) || (client.GetRemotePort() != remotePeerPort)) {
                    //this remote peer has changed what port / host it wants to be contacted on!
                    SetPeerConnected(false);            //Get rid of old one
                    client.SetRemoteHost(remotePeerHost); //Now create a new one...
                    client.SetRemotePort(remotePeerPort);
                    SetPeerConnected(true);
                }
            }
            else {
				//first time we are dealing with this peer. Set the local binding
				client.SetLocalHost(settings.GetLocalHost());
				client.SetLocalPort(settings.GetLocalPort());
                client.SetRemoteHost(remotePeerHost);
                client.SetRemotePort(remotePeerPort);
                SetPeerConnected(true);
            }

			//now that all is set, pass this packet on to the peer
			client.WriteBytes(data, 0, length);
		}
		public string GetProperty(PropertyRequest request) {
			return "";
		}
		public void Reset() {
			client.WaitRemaining();
		}
		public void HandleException(System.Exception ex) {
			client.HandleException(ex);
		}
		public void Shutdown() {
			client.RaiseInterrupt();
		}
		//Connects or disconnects the peer using a temporary timeout of 60, then restores the configured timeout.
		private void SetPeerConnected(bool connect) {
            client.SetTimeoutCount(60); 
            client.ConnectInternal(connect);  
            client.SetTimeoutCount(settings.GetTimeoutCount());
		}
		private void ProcessIncomingData(byte[] data, string host, int port) {
			//	this might not necessarily be a complete data packet though...need to reassemble until we get a complete packet
			// We also need to note the remote peer.
			string remoteHost = host + ":" + port;
			ByteBuffer byteList = null;
			
			if (!remoteBuffers.ContainsKey(remoteHost)) {
				//we don't know this host. Create a typical byte[] structure to wait for an aggregate reassemble
				byteList = new ByteBuffer();
				SystemUtil.SetDictionaryValue(remoteBuffers, remoteHost, byteList);
			}
			else {
				//known host, scarf up the old bits
				byteList = (ByteBuffer)(SystemUtil.GetDictionaryValue(remoteBuffers, remoteHost));
			}
			byteList.Append(data);


			//Another chanllenge, we need to convert the bytes to uint32 to get the aggregate size(which is the first 4 chars)
			while (byteList.GetLength() >= 4) {
				byte[] buffered = byteList.ToArray();
				int aggregateSize = CodecUtilities.ReadBigEndianInt(buffered, 0, 4);
				if (aggregateSize < 0) {
					//not a usable length prefix; drop what was collected for this peer
					remoteBuffers.Remove(remoteHost);
					return;
				}
				if (byteList.GetLength() - 4 >= aggregateSize) {
					//extract this aggregate, fire event, then remove it from the list
					byte[] newRemoteData = new byte[aggregateSize];
					System.Array.Copy(buffered, 4, newRemoteData, 0, aggregateSize);
					settings.DeliverData(newRemoteData, host, port);
					byteList.RemoveRange(0, aggregateSize + 4);	//removed size + 4 to account for the size characters at the beggining
				}
				else {
					return;
				}
			}
		}

        public void FireConnected(int statusCode, string description){
        }
        public void FireConnectionStatus(string connectionEvent, int statusCode, string description){
        }
        public void FireDataIn(byte[] text, bool EOL) {
			ProcessIncomingData(text, client.GetRemoteHost(), client.GetRemotePort());
		}
        public void FireDisconnected(int statusCode, string description){
        }
        public void FireError(int errorCode, string description) {
			RaiseError(errorCode, description);
		}
        public void FireReadyToSend(){
        }
        public void FireSSLStatus(string message){
        }	
		public void OnSslClientCertificates(string issuers, string subject, string store, int[] storeTypes, string[] subjects, string[] certStores, string[] passwords) {
		}
		public void FireSSLServerAuthentication(byte[] certEncoded, string certSubject, string certIssuer, string status, bool[] accept) {
		}
		public void OnSslHandshakeData(string name, byte[] data, string subject, string issuer, string status, bool[] accept) {
		}
		public void OnInfo(string name, string value)
		{
		}
		public void RaiseWarning(int code, string description) {
			if (statusEvents != null) {
				statusEvents.ReportWarning(code, description);
			}
		}
		public void RaiseError(int code, string description) {
			if (statusEvents != null) {
				statusEvents.ReportStatus(code, description);
			}
		}
	}
}
