/*
 * Represents one socket accepted by a TcpServer and routes that socket's transport events back to
 * the server. Each event is tagged with this connection's ConnectionId so the server can tell
 * connections apart. Connect, ready-to-send, disconnect, status and TLS callbacks are forwarded
 * directly. Incoming data is filtered first through the flags value that UpdateFlags arms. The
 * class also holds a per-connection payload byte array and a SecureMode switch set through
 * SetEnabled.
 */
using System;
using System.Runtime.CompilerServices;

namespace Asn1Codec
{
	/// <summary>
	///   <para>
	/// (This class is internal, not for client use.)
	/// </para>
	/// </summary>
	///
	internal class ClientConnection: TcpClientControl, System.ICloneable, ISslConnectionEvents
	{
		#region Private Members
		/// <summary>
		/// Owning server; every Raise and Fire callback forwards to it, so it must be set before
		/// any event arrives.
		/// </summary>
		private TcpServer server;
		#endregion

		#region Protected Members

		/// <summary>
		/// UpdateFlags sets this to 16 when SSL is enabled and to 0 otherwise; a nonzero value arms
		/// the one-time check in RaiseDataIn.
		/// </summary>
		private int flags;
		protected internal bool SecureMode;
		protected internal String ConnectionId;
		/// <summary>
		/// Starts as the shared empty array rather than null, so GetPayload returns a non-null
		/// array unless SetPayload is given null.
		/// </summary>
		private byte[] payload = EmptyBytes.Empty;

		internal ClientConnection(TcpServer server, System.Net.Sockets.Socket socket, object state, String connectionId) : base(null, socket, state)
		{
			this.server = server;
			ConnectionId = connectionId;
		}

		/// <summary>
		/// Hands the host to the transport's stream handler; with no handler present the call does
		/// nothing.
		/// </summary>
		public void Send(String host)
		{
			if (transport.GetStreamHandler() != null)
			{
				transport.GetStreamHandler().SetHost(host);
			}
		}

		public String GetRemoteUser()
		{
			if (transport.GetStreamHandler() != null)
			{
				// Assumes that any stream handler present is a TlsConnection; for any other
				// handler type the cast throws InvalidCastException.
				return((TlsConnection)(transport.GetStreamHandler())).GetServerNameFilter();
			}
			return("*");
		}

		public override void SetEnabled(bool enabled)
		{
			SecureMode = enabled;
		}

		public override bool IsEnabled()
		{
			return(SecureMode);
		}

		public virtual void ProcessPacket(Support.StreamAdapter stream)
		{
			SendStream(stream);
		}

		public String GetConnectionId()
		{
			return(ConnectionId);
		}

		public byte[] GetPayload()
		{
			return(payload);
		}

		public void SetPayload(byte[] value)
		{
			payload = value;
		}

		public void SetPayloadSegment(byte[] buffer, int offset, int length)
		{
			SetPayload(CodecUtilities.SliceBytes(buffer, offset, length));
		}

		public String GetDisplayName()
		{
			return(GetLocalHost());
		}

		/// <summary>
		/// Calling this again while SSL is enabled re-arms the RaiseDataIn check for the next
		/// incoming chunk.
		/// </summary>
		public override void UpdateFlags()
		{
			flags = (IsSslEnabled() ? 16 : 0);
		}

		public override void RaiseConnected(int code, String description)
		{
			server.HandleConnected(ConnectionId, code, description);
		}

		public override void RaiseReadyToSend()
		{
			server.HandleReadyToSend(ConnectionId);
		}

		/// <summary>
		/// While flags is armed, a chunk starting 20, 0, 0, 12 is dropped without reaching the
		/// server. Any chunk clears flags, so only the first chunk after UpdateFlags is checked.
		/// The check reads data[0..3] only when that first chunk holds at least four bytes.
		/// </summary>
		public override void RaiseDataIn(byte[] data, bool endOfMessage)
		{
			if (flags > 0 && data.Length >= 4 && data[0] == 20 && data[1] == 0 && data[2] == 0 && data[3] == 12)
			{
				flags = 0;
			}
			else
			{
				flags = 0;
				server.HandleDataIn(ConnectionId, data, endOfMessage);
			}
		}

		public override void RaiseDisconnected(int code, String description)
		{
			server.HandleDisconnected(ConnectionId, code, description);
		}

		public override void OnStatus(int code, String description)
		{
			server.HandleError(ConnectionId, code, description);
		}

		public override void FireSSLServerAuthentication(byte[] certEncoded, String certSubject, String certIssuer, String status, bool[] accept)
		{
			server.OnSslClientAuthentication(ConnectionId, certEncoded, certSubject, certIssuer, status, accept);
		}

		public override void FireSSLStatus(String message)
		{
			server.OnSslStatus(ConnectionId, message);
		}

		/// <summary>
		/// This overload and the two that follow ignore their connectionId argument and report this
		/// connection's own ConnectionId to the server.
		/// </summary>
		public void FireSSLClientAuthentication(String connectionId, byte[] certEncoded, String certSubject, String certIssuer, String status, bool[] accept)
		{
			server.OnSslClientAuthentication(ConnectionId, certEncoded, certSubject, certIssuer, status, accept);
		}

		public void FireSSLStatus(String connectionId, String message)
		{
			server.OnSslStatus(ConnectionId, message);
		}

		public void FireSSLConnectionRequest(String connectionId, String supportedCipherSuites, String supportedSignatureAlgs, int[] certStoreType, String[] certStore, String[] certPassword, String[] certSubject)
		{
			server.OnSslConnectionRequest(ConnectionId, supportedCipherSuites, supportedSignatureAlgs, certStoreType, certStore, certPassword, certSubject);
		}

		#region ICloneable implementation

		/// <summary>
		/// Always throws MailException, so a connection cannot be copied through ICloneable.
		/// </summary>
		public virtual object Clone()
		{
			throw new MailException(UnsupportedOperationCode, "Clone is not supported by Connection.");
		}
		#endregion
		#endregion
	}
}
