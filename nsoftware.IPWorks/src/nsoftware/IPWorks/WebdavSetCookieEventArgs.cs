using System;

namespace nsoftware.IPWorks
{
	/// <summary>
	///	Arguments supporting the WebdavSetCookie event.
	/// </summary>
	public class WebdavSetCookieEventArgs : EventArgs
	{
        /// <summary>
        /// Charset is unused here because every cookie attribute is already held as a string.
        /// </summary>
        internal string Charset;

		internal string _Name;
		/// <summary>
		///	A cookie's name.
		/// </summary>
		public string Name { get { return _Name; } }

		internal string _Value;
		/// <summary>
		///	A cookie's value.
		/// </summary>
		public string Value { get { return _Value; } }

		internal string _Expires;
		/// <summary>
		///	The expiration attribute for the cookie.
		/// </summary>
		public string Expires { get { return _Expires; } }

		internal string _Domain;
		/// <summary>
		///	The domain attribute for the cookie.
		/// </summary>
		public string Domain { get { return _Domain; } }

		internal string _Path;
		/// <summary>
		///	The path attribute for the cookie.
		/// </summary>
		public string Path { get { return _Path; } }

		/// <summary>
		/// Secure is a plain bool, so an absent attribute reads as false rather than null.
		/// </summary>
		internal bool _Secure;
		/// <summary>
		///	The secure attribute for the cookie.
		/// </summary>
		public bool Secure { get { return _Secure; } }
	} // WebdavSetCookieEventArgs
} // end namespace nsoftware.IPWorks
