/*
 * Event data for an error on one connection: its ID, a numeric code and a text description.
 * Handlers can only read these values.
 */
using System;

namespace nsoftware.IPWorks {
        public class IpdaemonErrorEventArgs : EventArgs {

        internal string Charset;
        internal string _ConnectionId;
        internal int _ErrorCode;
        internal string _Description;

	public string ConnectionId { get { return this._ConnectionId; } }

	public int ErrorCode { get { return this._ErrorCode; } }

	public string Description { get { return this._Description; } }

	public IpdaemonErrorEventArgs() : base()
	{
	}

	}
}
