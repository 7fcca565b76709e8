/*
 * Holds only the ID of the connection that the event is raised for.
 */
using System;

namespace nsoftware.IPWorks {
        public class IpdaemonReadyToSendEventArgs : EventArgs {

        internal string Charset;
        internal string _ConnectionId;

	public string ConnectionId { get { return this._ConnectionId; } }

	public IpdaemonReadyToSendEventArgs() : base()
	{
	}

	}
}
