namespace Support
{
	/// <summary>
	/// Raised when text is not an IP address.
	/// </summary>
	internal class IpAddressException : System.Exception
	{
		public IpAddressException(string message)
			: base(message)
		{
		}
	}
}
