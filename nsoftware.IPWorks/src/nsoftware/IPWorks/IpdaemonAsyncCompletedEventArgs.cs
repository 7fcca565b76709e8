/*
 * Carries an error code and description to event handlers; only code inside this assembly can set
 * them.
 */
using System;

namespace nsoftware.IPWorks {
        public class IpdaemonAsyncCompletedEventArgs : EventArgs {

        internal int _ErrorCode;
        internal string _Description;

	public int ErrorCode { get { return this._ErrorCode; } }

	public string Description { get { return this._Description; } }

	public IpdaemonAsyncCompletedEventArgs() : base()
	{
	}

	}
}
