namespace nsoftware.IPWorks {
	using System;

	/// <summary>
	///   The event arguments for the ConnectionStatus event.
	/// </summary>
	public class HtmlmailerConnectionStatusEventArgs : EventArgs {
		/// <summary>
		/// Every Charset field here is internal, so only the component can choose how its byte
		/// values are decoded.
		/// </summary>
		internal string Charset;

		internal string _ConnectionEvent;

		internal int _StatusCode;

		internal string _Description;

		/// <summary>
		/// The type of connection event.
		/// </summary>
		public string ConnectionEvent {
			get { return _ConnectionEvent; }
		}

		/// <summary>
		/// The status code the server returned with last response. 
		/// </summary>
		public int StatusCode {
			get { return _StatusCode; }
		}

		/// <summary>
		/// The status of the last server response.
		/// </summary>
		public string Description {
			get { return _Description; }
		}	
	}

	/// <summary>
	///   The event arguments for the EndTransfer event.
	/// </summary>
	public class HtmlmailerEndTransferEventArgs : EventArgs {
		internal string Charset;

		internal int _Direction;




		/// <summary>
		/// The transfer direction (0-send, 1-receive).
		/// </summary>
		public int Direction {
			get { return _Direction; }
		}	
	}

	/// <summary>
	///   The event arguments for the Error event.
	/// </summary>
	public class HtmlmailerErrorEventArgs : EventArgs {
		internal string Charset;

		internal int _ErrorCode;

		internal string _Description;

		/// <summary>
		/// The error code sent in the ERROR event.
		/// </summary>
		public int ErrorCode {
			get { return _ErrorCode; }
		}

		/// <summary>
		/// The error message sent in the ERROR event.
		/// </summary>
		public string Description {
			get { return _Description; }
		}	
	}

	/// <summary>
	///   The event arguments for the PITrail event.
	/// </summary>
	public class HtmlmailerPITrailEventArgs : EventArgs {
		internal string Charset;

		internal int _Direction;

		internal string _Message;

		/// <summary>
		/// The direction that the PITrail message was sent (0-outgoing, 1-inbound).
		/// </summary>
		public int Direction {
			get { return _Direction; }
		}

		/// <summary>
		/// The PI message that was sent or received.
		/// </summary>
		public string Message {
			get { return _Message; }
		}	
	}

	/// <summary>
	///   The event arguments for the SSLServerAuthentication event.
	/// </summary>
	public class HtmlmailerSSLServerAuthenticationEventArgs : EventArgs {
		internal string Charset;

		internal byte[] _CertEncodedB;
		/// <summary>
		/// Returns the same array the component stored, not a copy, so a handler that edits it also
		/// changes what CertEncoded decodes.
		/// </summary>
		public byte[] CertEncodedB {
			get { return _CertEncodedB; }
		}
		public string CertEncoded {
		// Decodes the raw certificate bytes with this instance's Charset on every read, so
		// CertEncodedB stays the source and the two never disagree.
		get { return Support.TextCodec.GetString(CertEncodedB, Charset); }
		}

		internal string _CertSubject;

		internal string _CertIssuer;

		internal string _Status;

		/// <summary>
		/// Starts as false unless the component sets it before raising the event, so a handler that
		/// never touches Accept leaves the certificate refused.
		/// </summary>
		internal bool _Accept;

		/// <summary>
		/// The Subject field of the certificate the server provided.
		/// </summary>
		public string CertSubject {
			get { return _CertSubject; }
		}

		/// <summary>
		/// The Issuer field of the certificate.
		/// </summary>
		public string CertIssuer {
			get { return _CertIssuer; }
		}

		/// <summary>
		/// If the certificate's credentials fail Status will hold more detailed information.
		/// </summary>
		public string Status {
			get { return _Status; }
		}

		/// <summary>
		/// A flag to accept or refuse the certificate received by the server.
		/// </summary>
		public bool Accept {
			get {
				return _Accept;
			}
			// This is the only settable member in these classes, because the handler's choice has
			// to flow back to the component after the event returns.
			set {
				_Accept = value;
			}
		}
	}


	/// <summary>
	///   The event arguments for the SSLStatus event.
	/// </summary>
	public class HtmlmailerSSLStatusEventArgs : EventArgs {
		internal string Charset;

		internal string _Message;

		/// <summary>
		/// Message describing the status of the SSL negotiation.
		/// </summary>
		public string Message {
			get { return _Message; }
		}	
	}

	/// <summary>
	///   The event arguments for the StartTransfer event.
	/// </summary>
	public class HtmlmailerStartTransferEventArgs : EventArgs {
		internal string Charset;

		internal int _Direction;




		/// <summary>
		/// The transfer direction (0-send, 1-receive).
		/// </summary>
		public int Direction {
			get { return _Direction; }
		}	
	}

	/// <summary>
	///   The event arguments for the Transfer event.
	/// </summary>
	public class HtmlmailerTransferEventArgs : EventArgs {
		internal string Charset;

		internal int _Direction;

		/// <summary>
		/// Held as a long so that counts above int.MaxValue, about 2 GB, do not wrap around.
		/// </summary>
		internal long _BytesTransferred;

		internal int _PercentDone;



		/// <summary>
		/// The transfer direction (0-send, 1-receive).
		/// </summary>
		public int Direction {
			get { return _Direction; }
		}

		/// <summary>
		/// The total number of bytes transferred.
		/// </summary>
		public long BytesTransferred {
			get { return _BytesTransferred; }
		}

		/// <summary>
		/// The percent of file that is sent. Set to -1 if percent done can not be calculated.
		/// </summary>
		public int PercentDone {
			get { return _PercentDone; }
		}	
	}
	/// <summary>
	/// Unlike the other event-data classes this one has no Charset field, since its values are not
	/// decoded from bytes.
	/// </summary>
	public class HtmlmailerAsyncCompletedEventArgs : EventArgs {

		internal int _ErrorCode;

		internal string _Description;
		/// <summary>
		/// The error code sent in the ASYNCCOMPLETE event.
		/// </summary>
		public int ErrorCode {
			get { return _ErrorCode; }
		}

		/// <summary>
		/// The error message sent in the ASYNCCOMPLETE event.
		/// </summary>
		public string Description {
			get { return _Description; }
		}	
	}

}
