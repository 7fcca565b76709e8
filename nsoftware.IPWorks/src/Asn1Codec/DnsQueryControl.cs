/*
 * Sends DNS query bytes to the server set on a DnsClient, over either a TCP connection or an HTTPS
 * request, and hands replies back through client.OnDataIn. The constructor picks the transport
 * once: transport type 3 builds only the HTTP client with SSL, and any other type builds only the
 * TCP client, with SSL when the type is 2. Every other method acts on whichever of the two is
 * non-null. Replies from either path go through ProcessResponse, which gathers bytes per host:port
 * before delivering them. Error and SSL events go to the owner only when it implements
 * IResponseSslEvents.
 */
#define __ALLAUTH__
#define __ALLCOMP__
#define __ASPCOMPAT__
#define __CS2__
#define VCWNET
#define VCWCL
#define VCWDL
#define VCWBES
namespace Asn1Codec {
internal class DnsQueryControl : IClientEventSink, ISslEvents {
	private DnsClient client;
	private IResponseSslEvents sslEvents;
	private TcpClientControl tcpClient;
	private HttpRequestClient2 httpClient;
	private bool active;
	/// <summary>
	/// Maps a "host:port" string to a ByteBuffer holding reply bytes not yet delivered; each
	/// Activate call replaces it with an empty table.
	/// </summary>
	private System.Collections.Hashtable buffers = new System.Collections.Hashtable();
	public DnsQueryControl(object owner, object context, DnsClient dnsClient) {
		client = dnsClient;
		if (owner is IResponseSslEvents) {
			sslEvents = (IResponseSslEvents)owner;
		}
		if (client.GetTransportType() == 3) {
			tcpClient = null;
			httpClient = new HttpRequestClient2(this, context);
			httpClient.SetSslEnabled(true);
			return;
		}
		httpClient = null;
		tcpClient = new TcpClientControl(this, context);
		if (client.GetTransportType() == 2) {
			tcpClient.SetSslEnabled(true);
		}
	}
	public void SetTransportFlag(bool value) {
		if (tcpClient != null) {
			tcpClient.HandleInterruptRequest(value);
		}
		if (httpClient != null) {
			httpClient.HandleInterruptRequest(value);
		}
	}
	public bool IsActive() {
		return active;
	}
	public void Activate(bool value) {
		// The non-short-circuit & still throws only when already active and activating again;
		// deactivating, or activating from inactive, passes and resets the buffers.
		if (IsActive() & value) {
			throw new MailException(104, "Control is already Active.");
		}
		if (tcpClient != null) {
			tcpClient.SetTimeoutCount(client.GetTimeout());
		}
		if (httpClient != null) {
			httpClient.SetTimeoutCount(client.GetTimeout());
		}
		active = value;
		buffers = new System.Collections.Hashtable();
	}
	public void SendQuery(byte[] query, int length) {
		// A null or zero-length query sends nothing and leaves the connection as it is.
		if (query == null || length == 0) {
			return;
		}
		string host = client.GetDnsServer();
		int port = client.GetDnsPort();
		if (tcpClient != null) {
			// TCP framing puts a two-byte length before the query, so a 29-byte query is written
			// as 31 bytes.
			query = CodecUtilities.ConcatBytes(CodecUtilities.ToBytesWithLength(length, 2), query);
			length += 2;
			tcpClient.WaitFor(0);
			if (tcpClient.IsConnected2()) {
				// An open connection is reused only while it still points at the configured server
				// and port.
				if (!tcpClient.GetRemoteHost().Equals(host) || tcpClient.GetRemotePort() != port) {
					// need to disco and reconnect to new host/port
					SetConnected(false);
					tcpClient.SetRemoteHost(host);
					tcpClient.SetRemotePort(port);
					SetConnected(true);
				}
			}
			else {
				// Local host and port are applied only when opening a fresh connection.
				tcpClient.SetLocalHost(client.GetLocalHost());
				tcpClient.SetLocalPort(client.GetLocalPort());
				tcpClient.SetRemoteHost(host);
				tcpClient.SetRemotePort(port);
				SetConnected(true);
			}
			tcpClient.WriteBytes(query, 0, length);
			return;
		}
		if (httpClient != null) {
			// Method 0 posts the raw query, method 1 sends it in a dns URL parameter by GET, and
			// method 2 asks by query name and type with a JSON content type.
			if (client.GetDohMethod() == 0) {
				httpClient.SetUrl(client.GetDohUrl());
				httpClient.SetPostDataRange(query, 0, length);
				httpClient.SetContentType("application/dns-message");
				httpClient.SetAcceptTypes("application/dns-message");
				httpClient.ExecuteActionCore(2);
			}
			else if (client.GetDohMethod() == 1) {
				httpClient.SetUrl(CodecUtilities.TrimChars(client.GetDohUrl() + "?dns="+CodecUtilities.DecodeToLatin1Text(query), new char[]{'='}));
				httpClient.SetAcceptTypes("application/dns-message");
				httpClient.ExecuteActionCore(1);
			}
			else if (client.GetDohMethod() == 2) {
				string url = client.GetDohUrl() + "?name=" + client.GetQueryName() + "&ct=application/dns-json&do=false&cd=1&type="+client.GetQueryType();
				httpClient.SetUrl(url);
				httpClient.ExecuteActionCore(1);
			}
			// The HTTP path does not wait for events: the reply body is read straight after the
			// request and processed here.
			ProcessResponse(httpClient.GetTransferredData(), httpClient.GetRemoteHost(), httpClient.GetRemotePort());
		}
	}
	private void SetConnected(bool connected) {
		// Connecting uses a fixed timeout of 60, then restores the client's own timeout for later
		// reads and writes.
		tcpClient.SetTimeoutCount(60);
		tcpClient.ConnectInternal(connected);
		tcpClient.SetTimeoutCount(client.GetTimeout());
	}
	public string ConvertEventData(PropertyRequest request) {
		return "";
	}
	public void Reset() {
		if (tcpClient != null) {
			tcpClient.WaitRemaining();
		}
		if (httpClient != null) {
			httpClient.ProcessPending();
		}
	}
	public void Disconnect() {
		if (tcpClient != null) {
			tcpClient.RaiseInterrupt();
		}
		if (httpClient != null) {
			httpClient.RaiseInterrupt();
		}
	}
	public void SetTimeout(int timeout) {
		if (tcpClient != null) {
			tcpClient.SetTimeoutCount(timeout);
		}
		if (httpClient != null) {
			httpClient.SetTimeoutCount(timeout);
		}
	}
	public void Connect() {
		if (tcpClient != null) {
			tcpClient.UpdateWaitStart();
		}
		if (httpClient != null) {
			httpClient.UpdateWaitStart();
		}
	}
	private void ProcessResponse(byte[] data, string host, int port) {
		string key = host + ":" + port;
		ByteBuffer buffer = null;
		if (!buffers.ContainsKey(key)) {
			buffer = new ByteBuffer();
			SystemUtil.SetDictionaryValue(buffers, key, buffer);
		}
		else {
			buffer = (ByteBuffer)SystemUtil.GetDictionaryValue(buffers, key);
		}
		buffer.Append(data);
		if (tcpClient != null) {
			// The first two buffered bytes give the reply length; with a prefix of 40, delivery
			// waits until at least 42 bytes are held, and later FireDataIn calls keep appending.
			int length = CodecUtilities.ReadBigEndianInt(buffer.ToArray(), 0, 2);
			if (buffer.Length() >= length + 2) {
				client.OnDataIn(buffer.GetBytesFrom(2), host, port);
				// Once delivered, the frame is removed and the connection is closed, ignoring
				// MailException, so the next SendQuery reconnects.
				buffer.RemoveRange(0, length + 2);
				try {
					tcpClient.DisconnectInternal(false,false);
				}
				catch (MailException) {
				}
			}
		}
		else if (httpClient != null) {
			// An HTTP reply arrives whole, so it is delivered at once and the buffer is emptied.
			client.OnDataIn(buffer.ToArray(), host, port);
			try {
				httpClient.DisconnectInternal(false,false);
			}
			catch (MailException) {
			}
			buffer.Clear();
		}
	}

	// Event Emulation

	public void FireConnected(int statusCode, string description) {}
	public void FireConnectionStatus(string connectionEvent, int statusCode, string description) {}
	public void FireReadyToSend() {}
	public void FireDisconnected(int statusCode, string description) {}
	public void FireDataIn(byte[] text, bool EOL) {
		// TCP bytes are keyed by the connection's current remote host and port.
		ProcessResponse(text, tcpClient.GetRemoteHost(), tcpClient.GetRemotePort());
	}

	public void FireError(int errorCode, string description) {
		if (sslEvents != null) {
			sslEvents.FireError(errorCode, description);
		}
	}

	public void FireSSLStatus(string message) {
		if (sslEvents != null) {
			if (tcpClient != null) {
				// TCP status reports the remote IP, while server authentication below reports the
				// host name.
				sslEvents.FireSSLStatus(tcpClient.GetRemoteHostIp(), tcpClient.GetRemotePort(), message);
			}
			if (httpClient != null) {
				sslEvents.FireSSLStatus(httpClient.GetRemoteHost(), httpClient.GetRemotePort(), message);
			}
		}
	}

	public void FireSSLServerAuthentication(byte[] certEncoded, string certSubject, string certIssuer, string status, bool[] accept) {
		if (sslEvents != null) {
			if (tcpClient != null) {
				sslEvents.FireSSLServerAuthentication(tcpClient.GetRemoteHost(), tcpClient.GetRemotePort(), certEncoded, certSubject, certIssuer, status, accept);
			}
			if (httpClient != null) {
				sslEvents.FireSSLServerAuthentication(httpClient.GetRemoteHost(), httpClient.GetRemotePort(), certEncoded, certSubject, certIssuer, status, accept);
			}
		}
	}
}
}
