using System;
using nsoftware.IPWorks;
using Support;

namespace nsoftware.IPWorks
{
	/// <summary>
	///	Arguments supporting the WebdavTransfer event.
	/// </summary>
	public class WebdavTransferEventArgs : EventArgs
	{
        internal string Charset;

		internal int _Direction;
		/// <summary>
		///	Indicates the direction of the transfer (0, Upload | 1, Download).
		/// </summary>
		public int Direction { get { return _Direction; } }

		/// <summary>
		/// BytesTransferred is a long so running totals beyond two gigabytes do not overflow.
		/// </summary>
		internal long _BytesTransferred;
		/// <summary>
		///	Contains the total number of bytes transferred in the transfer of the resource.
		/// </summary>
		public long BytesTransferred { get { return _BytesTransferred; } }

		internal int _PercentDone;
		/// <summary>
		///	Indicates the percent of the total resource transferred.
		/// </summary>
		public int PercentDone { get { return _PercentDone; } }

		/// <summary>
		/// TextB is the chunk for this event only, and Text re-decodes it with Charset every time
		/// it is read.
		/// </summary>
		internal byte[] _TextB;
		/// <summary>
		///	The current chunk of data that has been read.
		/// </summary>
		public byte[] TextB { get { return _TextB; } }
		/// <summary>
		///	The current chunk of data that has been read.
		/// </summary>
		public string Text { get { return TextCodec.GetString(TextB, Charset); } }
	} // WebdavTransferEventArgs
} // end namespace nsoftware.IPWorks
