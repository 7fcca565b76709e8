/*
 * Event data for a connection that has been set up, with a connection ID, status code and
 * description. Handlers can only read these values; the internal fields are filled in by code
 * inside this assembly.
 */
using System;

namespace nsoftware.IPWorks {
        public class IpdaemonConnectedEventArgs : EventArgs {

        internal string Charset;
        internal string _ConnectionId;
        internal int _StatusCode;
        internal string _Description;

	public string ConnectionId { get { return this._ConnectionId; } }

	public int StatusCode { get { return this._StatusCode; } }

	public string Description { get { return this._Description; } }

	public IpdaemonConnectedEventArgs() : base()
	{
	}

	}
}
