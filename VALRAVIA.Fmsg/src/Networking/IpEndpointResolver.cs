/*
 * Turns an address string and a port into an endpoint. An IPv4 or IPv6 literal is used directly;
 * otherwise the name is looked up through DNS and its first IPv4 address is taken. A failed
 * lookup, or a host with no IPv4 address, yields null, which Connect reports as an invalid
 * endpoint.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;

namespace VALRAVIA.Fmsg.Networking
{
    static class IpEndpointResolver
    {
        public static IPEndPoint Resolve(string address, int port) => TryResolveByIp(address, port) ?? TryResolveByHostname(address, port);

        static IPEndPoint TryResolveByIp(string address, int port)
        {
            if (IPAddress.TryParse(address, out var ip))
            {
                if (ip.AddressFamily == AddressFamily.InterNetwork || ip.AddressFamily == AddressFamily.InterNetworkV6)
                {
                    return new IPEndPoint(ip, port);
                }
            }

            return null;
        }

        static IPEndPoint TryResolveByHostname(string address, int port)
        {
            try
            {
                return new IPEndPoint(Dns.GetHostEntry(address).AddressList.First(x => x.AddressFamily == AddressFamily.InterNetwork), port);
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
