using System;
using nsoftware.IPWorks;

namespace nsoftware.IPWorks
{
	/// <summary>
	///	Arguments supporting the WebdavSSLStatus event.
	/// </summary>
	public class WebdavSSLStatusEventArgs : EventArgs
	{
        /// <summary>
        /// Charset is set by the component but never read in this class.
        /// </summary>
        internal string Charset;

		internal string _Message;
		/// <summary>
		///	The message from the security layer about the status of the connection.
		/// </summary>
		public string Message { get { return _Message; } }
	} // WebdavSSLStatusEventArgs
} // end namespace nsoftware.IPWorks
