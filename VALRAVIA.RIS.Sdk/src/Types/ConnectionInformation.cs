using System;
using System.Net.Sockets;

namespace VALRAVIA.RIS.Sdk.Types
{
    /// <summary>
    /// A client connected to the server, as reported by the connected clients query and the
    /// connection tracking events.
    /// </summary>
    public class ConnectionInformation
    {
        public string Id { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        public string Username { get; set; }

        public bool IsEncrypted { get; set; }

        public string ClientIpAddress { get; set; }

        public DateTime ConnectedAt { get; set; }

        public string ServerIpAddress { get; set; }

        public AddressFamily AddressFamily { get; set; }

        public ProtocolType ProtocolType { get; set; }

        public SocketType SocketType { get; set; }

        public int Ttl { get; set; }
    }
}
