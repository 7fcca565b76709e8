using System.Net;
using System.Net.Sockets;

namespace Support
{
	/// <summary>
	/// IP address helpers: parsing text into an address, the address bytes, and the wildcard
	/// address to listen on when none is given.
	/// </summary>
	internal static class IpAddressCodec
	{
		/// <summary>
		/// The IPv6 wildcard address where the system has IPv6, else the IPv4 one.
		/// </summary>
		public static IPAddress GetFallbackAnyAddress()
		{
			return Socket.OSSupportsIPv6 ? IPAddress.IPv6Any : IPAddress.Any;
		}

		/// <summary>
		/// Parses a literal IPv4 or IPv6 address; IpAddressException when the text is none.
		/// </summary>
		public static IPAddress _WFb(string text)
		{
			IPAddress address;
			if (text == null || !IPAddress.TryParse(text.Trim(), out address))
			{
				throw new IpAddressException("Not an IP address: " + text);
			}
			return address;
		}

		public static byte[] _M5(IPAddress address)
		{
			return address.GetAddressBytes();
		}
	}
}
