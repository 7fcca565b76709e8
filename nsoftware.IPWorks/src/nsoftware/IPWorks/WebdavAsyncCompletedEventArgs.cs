using System;

namespace nsoftware.IPWorks
{
	/// <summary>
	///	Arguments supporting the WebdavAsyncCompleted event.
	/// </summary>
	public class WebdavAsyncCompletedEventArgs : EventArgs
	{
		/// <summary>
		/// These fields are internal so only this assembly fills them in; callers see them
		/// read-only through the properties below.
		/// </summary>
		internal int _ErrorCode;
		/// <summary>
		///	The error code that is supplied if an error was encountered during the async method.
		/// </summary>
		public int ErrorCode { get { return _ErrorCode; } }

		internal string _Description;
		/// <summary>
		///	The error description that is supplied if an error was encountered during the async method.
		/// </summary>
		public string Description { get { return _Description; } }
	} // WebdavAsyncCompletedEventArgs
} // end namespace nsoftware.IPWorks
