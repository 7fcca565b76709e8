using System;
using System.Net;

namespace VALRAVIA.RIS.Networking
{
    public class NetworkAddressParser
    {
        public NetworkAddressParser(string address)
        {
            address = address.Replace("localhost", "127.0.0.1");

            // A string with at most one colon whose host part is not a dotted IP, such as
            // "server:8080" or "example.com:8080", is treated as a hostname.
            if (AddressLooksLikeAHostname(address))
            {
                ParseHostnameAndPort(address);
            }
            else if (TryParseIpAddressWithoutPort(address, out var ipAddress))
            {
                Address = ipAddress.ToString();
            }
            else
            {
                var portSepIndex = GetPortSeperatorIndex(address);

                Address = IPAddress.Parse(address.Substring(0, portSepIndex)).ToString();
                Port = Convert.ToInt32(address.Substring(portSepIndex + 1));
            }

            Address = Address.Replace("127.0.0.1", "localhost");
        }

        public string Address { get; private set; }

        public int Port { get; private set; }

        private static bool AddressLooksLikeAHostname(string address)
        {
            return !string.IsNullOrWhiteSpace(address) && address.Split(':').Length <= 2
                && (!address.Contains(".") || !IPAddress.TryParse(address.Split(':')[0], out _));
        }

        private void ParseHostnameAndPort(string address)
        {
            var parts = address.Split(':');
            Address = parts[0];

            if (parts.Length == 2)
            {
                Port = int.Parse(parts[1]);
            }
        }

        private static bool TryParseIpAddressWithoutPort(string address, out IPAddress ipAddress)
        {
            // Rejects bracketed IPv6 with a port, such as "[::1]:80", leaving it to the
            // port-splitting branch.
            return IPAddress.TryParse(address, out ipAddress) && !address.Contains("]:");
        }

        private static int GetPortSeperatorIndex(string address)
        {
            var index = address.LastIndexOf(':');
            if (index < 0)
            {
                throw new FormatException("An invalid IP address was specified.");
            }

            return index;
        }
    }
}
