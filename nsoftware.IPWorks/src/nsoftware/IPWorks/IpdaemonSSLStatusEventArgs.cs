/*
 * Passes a status message for one connection to handlers; both values are read-only.
 */
using System;

namespace nsoftware.IPWorks {
        public class IpdaemonSSLStatusEventArgs : EventArgs {

        internal string Charset;
        internal string _ConnectionId;
        internal string _Message;

	public string ConnectionId { get { return this._ConnectionId; } }

	public string Message { get { return this._Message; } }

	public IpdaemonSSLStatusEventArgs() : base()
	{
	}

	}
}
