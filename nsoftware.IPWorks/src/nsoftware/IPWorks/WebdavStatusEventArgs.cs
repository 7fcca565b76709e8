using System;

namespace nsoftware.IPWorks
{
	/// <summary>
	///	Arguments supporting the WebdavStatus event.
	/// </summary>
	public class WebdavStatusEventArgs : EventArgs
	{
        /// <summary>
        /// Charset is carried for consistency with the other event classes but is not used here.
        /// </summary>
        internal string Charset;

		internal string _HTTPVersion;
		/// <summary>
		///	The HTTP version of the response.
		/// </summary>
		public string HTTPVersion { get { return _HTTPVersion; } }

		internal int _StatusCode;
		/// <summary>
		///	Contains the status code returned by the server.
		/// </summary>
		public int StatusCode { get { return _StatusCode; } }

		/// <summary>
		/// Description holds the whole status line, so it repeats HTTPVersion and StatusCode as
		/// text.
		/// </summary>
		internal string _Description;
		/// <summary>
		///	Contains the full status line returned by the server.
		/// </summary>
		public string Description { get { return _Description; } }
	} // WebdavStatusEventArgs
} // end namespace nsoftware.IPWorks
