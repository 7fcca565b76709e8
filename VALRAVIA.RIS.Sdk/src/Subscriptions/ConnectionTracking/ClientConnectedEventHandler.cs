/*
 * Turns a protocol client-connected event into a ConnectionInformation and hands it to the
 * subscriber's callback, together with the event kind given at construction. The enum fields
 * arrive as strings and are parsed case-insensitively.
 */
using System;

namespace VALRAVIA.RIS.Sdk.Subscriptions.ConnectionTracking
{
    internal class ClientConnectedEventHandler : IEventHandler<Protocol.v1.ClientConnectedEvent>
    {
        private readonly Action<EventSubscriptionCallbackArgs<Types.ConnectionInformation>> _Callback;
        private readonly ConnectionTrackingEventKind _EventKind;

        public ClientConnectedEventHandler(EventKind kind, Action<EventSubscriptionCallbackArgs<Types.ConnectionInformation>> callback)
        {
            // This is an explicit cast, so a kind that is not a ConnectionTrackingEventKind throws
            // InvalidCastException here rather than later in Handle.
            _EventKind = (ConnectionTrackingEventKind) kind;
            _Callback = callback;
        }

        public void Handle(Protocol.v1.ClientConnectedEvent @event)
        {
            // ConnectedAt is read as a tick count, which gives a DateTime whose Kind is
            // Unspecified.
            _Callback(new EventSubscriptionCallbackArgs<Types.ConnectionInformation>
            {
                Kind = _EventKind,
                Object = new Types.ConnectionInformation
                {
                    Id = @event.ClientId,
                    Name = @event.Name,
                    Description = @event.Description,
                    Username = @event.Username,
                    IsEncrypted = @event.IsEncrypted,
                    ClientIpAddress = @event.ClientIpAddress,
                    ConnectedAt = new DateTime(@event.ConnectedAt),
                    ServerIpAddress = @event.ServerIpAddress,
                    AddressFamily = GetAddressFamily(@event.AddressFamily),
                    ProtocolType = GetProtocolType(@event.ProtocolType),
                    SocketType = GetSocketType(@event.SocketType),
                    Ttl = @event.Ttl
                }
            });
        }

        /// <summary>
        /// The result of Enum.TryParse is ignored, so an unparsable string yields 0, which is
        /// AddressFamily.Unspecified. Because case is ignored, "interNetwork" becomes InterNetwork,
        /// and a numeric string such as "23" is accepted as it is.
        /// </summary>
        private static System.Net.Sockets.AddressFamily GetAddressFamily(string value)
        {
            Enum.TryParse(value, true, out System.Net.Sockets.AddressFamily addressFamily);
            return addressFamily;
        }

        private System.Net.Sockets.ProtocolType GetProtocolType(string value)
        {
            Enum.TryParse(value, true, out System.Net.Sockets.ProtocolType protocolType);
            return protocolType;
        }

        private System.Net.Sockets.SocketType GetSocketType(string value)
        {
            Enum.TryParse(value, true, out System.Net.Sockets.SocketType socketType);
            return socketType;
        }
    }
}
