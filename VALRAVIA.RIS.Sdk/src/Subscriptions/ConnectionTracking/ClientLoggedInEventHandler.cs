/*
 * Turns a protocol client-logged-in event into a ConnectionInformation for the subscriber's
 * callback, filling only the id, name, description and username. Unlike the connected event, the
 * connection and socket fields keep their defaults.
 */
using System;

namespace VALRAVIA.RIS.Sdk.Subscriptions.ConnectionTracking
{
    internal class ClientLoggedInEventHandler : IEventHandler<Protocol.v1.ClientLoggedInEvent>
    {
        private readonly Action<EventSubscriptionCallbackArgs<Types.ConnectionInformation>> _Callback;
        private readonly ConnectionTrackingEventKind _EventKind;

        public ClientLoggedInEventHandler(EventKind kind, Action<EventSubscriptionCallbackArgs<Types.ConnectionInformation>> callback)
        {
            // The cast throws InvalidCastException when the kind is not a
            // ConnectionTrackingEventKind.
            _EventKind = (ConnectionTrackingEventKind) kind;
            _Callback = callback;
        }

        public void Handle(Protocol.v1.ClientLoggedInEvent @event)
        {
            _Callback(new EventSubscriptionCallbackArgs<Types.ConnectionInformation>
            {
                Kind = _EventKind,
                Object = new Types.ConnectionInformation
                {
                    Id = @event.ClientId,
                    Name = @event.Name,
                    Description = @event.Description,
                    Username = @event.Username
                }
            });
        }
    }
}
