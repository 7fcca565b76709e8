using System;

namespace nsoftware.IPWorks
{
	/// <summary>
	///	Arguments supporting the WebdavResourceProperties event.
	/// </summary>
	public class WebdavResourcePropertiesEventArgs : EventArgs
	{
        /// <summary>
        /// Charset is set by the component but read by nothing in this class; the raw strings are
        /// already decoded.
        /// </summary>
        internal string Charset;

		internal string _ResourceURI;
		/// <summary>
		///	The URI of the resource being listed.
		/// </summary>
		public string ResourceURI { get { return _ResourceURI; } }

		internal string _ResourceProperties;
		/// <summary>
		///	The properties of the resource.
		/// </summary>
		public string ResourceProperties { get { return _ResourceProperties; } }
	} // WebdavResourcePropertiesEventArgs
} // end namespace nsoftware.IPWorks
