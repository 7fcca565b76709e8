/*
 * Reports the remote address and port of an incoming connection to handlers.
 */
using System;

namespace nsoftware.IPWorks {
        public class IpdaemonConnectionRequestEventArgs : EventArgs {

        internal string Charset;
        internal string _Address;
        internal int _Port;
        internal bool _Accept;

	public string Address { get { return this._Address; } }

	public int Port { get { return this._Port; } }

	/// <summary>
	/// The only writable member, so a handler's decision flows back through it; it stays false
	/// unless the assembly's code sets _Accept before raising the event.
	/// </summary>
	public bool Accept {
	get { return this._Accept; }
	set { this._Accept = value; }
}

	public IpdaemonConnectionRequestEventArgs() : base()
	{
	}

	}
}
