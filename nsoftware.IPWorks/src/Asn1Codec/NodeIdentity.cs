using System.Net.NetworkInformation;
using System.Text;

namespace Asn1Codec
{
	/// <summary>
	/// Identifies this machine: the hardware address of its first active network interface.
	/// </summary>
	internal static class NodeIdentity
	{
		public static string GetNodeId()
		{
			try
			{
				foreach (NetworkInterface nic in NetworkInterface.GetAllNetworkInterfaces())
				{
					if (nic.OperationalStatus != OperationalStatus.Up || nic.NetworkInterfaceType == NetworkInterfaceType.Loopback)
					{
						continue;
					}
					byte[] address = nic.GetPhysicalAddress().GetAddressBytes();
					if (address.Length == 0)
					{
						continue;
					}
					StringBuilder id = new StringBuilder();
					foreach (byte b in address)
					{
						id.Append(b.ToString("X2"));
					}
					return id.ToString();
				}
			}
			catch (NetworkInformationException)
			{
			}
			return System.Environment.MachineName;
		}
	}
}
