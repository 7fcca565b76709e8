using System;

namespace nsoftware.IPWorks
{
	/// <summary>
	///	Arguments supporting the WebdavStartTransfer event.
	/// </summary>
	public class WebdavStartTransferEventArgs : EventArgs
	{
        internal string Charset;

		/// <summary>
		/// A value of zero means upload and one means download, as the summary states for a known
		/// direction.
		/// </summary>
		internal int _Direction;
		/// <summary>
		///	Indicates the direction of the transfer (0, Upload | 1, Download) if known.
		/// </summary>
		public int Direction { get { return _Direction; } }
	} // WebdavStartTransferEventArgs
} // end namespace nsoftware.IPWorks
