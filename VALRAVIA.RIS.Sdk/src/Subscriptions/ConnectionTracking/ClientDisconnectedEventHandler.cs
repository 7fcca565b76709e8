/*
 * Turns a protocol client-disconnected event into a ConnectionInformation for the subscriber's
 * callback. Only Id is filled, so every other field keeps its default.
 */
using System;

namespace VALRAVIA.RIS.Sdk.Subscriptions.ConnectionTracking
{
    internal class ClientDisconnectedEventHandler : IEventHandler<Protocol.v1.ClientDisconnectedEvent>
    {
        private readonly Action<EventSubscriptionCallbackArgs<Types.ConnectionInformation>> _Callback;
        private readonly ConnectionTrackingEventKind _EventKind;

        public ClientDisconnectedEventHandler(EventKind kind, Action<EventSubscriptionCallbackArgs<Types.ConnectionInformation>> callback)
        {
            // The cast throws InvalidCastException for a kind that belongs to another EventKind
            // subclass.
            _EventKind = (ConnectionTrackingEventKind) kind;
            _Callback = callback;
        }

        public void Handle(Protocol.v1.ClientDisconnectedEvent @event)
        {
            _Callback(new EventSubscriptionCallbackArgs<Types.ConnectionInformation>
            {
                Kind = _EventKind,
                Object = new Types.ConnectionInformation {Id = @event.ClientId}
            });
        }
    }
}
