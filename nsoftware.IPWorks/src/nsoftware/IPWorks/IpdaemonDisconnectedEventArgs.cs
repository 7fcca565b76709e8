/*
 * Event data for a closed connection, with a connection ID, status code and description. All three
 * are read-only to handlers and filled in through internal fields.
 */
using System;

namespace nsoftware.IPWorks {
        public class IpdaemonDisconnectedEventArgs : EventArgs {

        internal string Charset;
        internal string _ConnectionId;
        internal int _StatusCode;
        internal string _Description;

	public string ConnectionId { get { return this._ConnectionId; } }

	public int StatusCode { get { return this._StatusCode; } }

	public string Description { get { return this._Description; } }

	public IpdaemonDisconnectedEventArgs() : base()
	{
	}

	}
}
