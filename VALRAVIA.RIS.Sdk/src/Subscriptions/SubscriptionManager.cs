using System;
using System.Collections.Generic;
using System.Linq;
using Google.Protobuf;
using VALRAVIA.RIS.Protocol.v1;
using VALRAVIA.RIS.Sdk.Subscriptions.ConnectionTracking;
using VALRAVIA.RIS.Sdk.Subscriptions.CustomObjects;

namespace VALRAVIA.RIS.Sdk.Subscriptions
{
    /// <summary>
    /// Holds the local subscriptions and hands each received event to those it concerns. Custom
    /// object events go to the subscriptions for their data set, type name and kind; client events
    /// go to the connection tracking subscriptions.
    /// </summary>
    internal class SubscriptionManager
    {
        private readonly object _Sync = new object();
        private readonly List<IEventSubscription> _Subscriptions = new List<IEventSubscription>();

        /// <summary>
        /// A copy, so callers may enumerate it while subscriptions change.
        /// </summary>
        public IEnumerable<IEventSubscription> Subscriptions
        {
            get
            {
                lock (_Sync)
                {
                    return _Subscriptions.ToArray();
                }
            }
        }

        public IEventSubscription Subscribe<T>(string dataSetIdentifier, CustomObjectEventKind eventKind,
            Action<CustomObjectEventSubscriptionCallbackArgs<T>> callback)
        {
            return Add(new CustomObjectEventSubscription<T>(dataSetIdentifier, eventKind, callback));
        }

        /// <summary>
        /// Connection tracking events carry ConnectionInformation, so T must be that type; any other
        /// T throws InvalidCastException.
        /// </summary>
        public IEventSubscription Subscribe<T>(EventKind eventKind, Action<EventSubscriptionCallbackArgs<T>> callback)
        {
            var connectionCallback = (Action<EventSubscriptionCallbackArgs<Types.ConnectionInformation>>) (object) callback;

            if (eventKind == ConnectionTrackingEventKind.ClientConnected)
            {
                return Add(new EventHandlerSubscription<ClientConnectedEvent>(new ClientConnectedEventHandler(eventKind, connectionCallback)));
            }

            if (eventKind == ConnectionTrackingEventKind.ClientDisconnected)
            {
                return Add(new EventHandlerSubscription<ClientDisconnectedEvent>(new ClientDisconnectedEventHandler(eventKind, connectionCallback)));
            }

            return Add(new EventHandlerSubscription<ClientLoggedInEvent>(new ClientLoggedInEventHandler(eventKind, connectionCallback)));
        }

        /// <summary>
        /// Null and unknown subscriptions are ignored.
        /// </summary>
        public void Unsubscribe(IEventSubscription subscription)
        {
            lock (_Sync)
            {
                _Subscriptions.Remove(subscription);
            }
        }

        public bool ContainsSubscription(string dataSetIdentifier)
        {
            return Subscriptions.OfType<ICustomObjectEventSubscription>()
                .Any(subscription => subscription.DataSetIdentifier == dataSetIdentifier);
        }

        public void Clear()
        {
            lock (_Sync)
            {
                _Subscriptions.Clear();
            }
        }

        /// <summary>
        /// Runs the callbacks on the calling thread. UserCreatedEvent and
        /// SynchronizationAvailableEvent have no subscriptions and are dropped.
        /// </summary>
        public void Handle(IMessage message)
        {
            switch (message)
            {
                case CustomObjectCreatedEvent created:
                    Handle(message, created.DataSetIdentifier, created.Type, CustomObjectEventKind.Created);
                    break;
                case CustomObjectModifiedEvent modified:
                    Handle(message, modified.DataSetIdentifier, modified.Type, CustomObjectEventKind.Modified);
                    break;
                case CustomObjectDeletedEvent deleted:
                    Handle(message, deleted.DataSetIdentifier, deleted.Type, CustomObjectEventKind.Deleted);
                    break;
                case ClientConnectedEvent _:
                case ClientDisconnectedEvent _:
                case ClientLoggedInEvent _:
                    foreach (var subscription in Subscriptions.Where(s => !(s is ICustomObjectEventSubscription)))
                    {
                        subscription.Handle(message);
                    }
                    break;
            }
        }

        private void Handle(IMessage message, string dataSetIdentifier, string typeName, EventKind eventKind)
        {
            foreach (var subscription in Subscriptions.OfType<ICustomObjectEventSubscription>()
                         .Where(s => s.Handles(dataSetIdentifier, typeName, eventKind)))
            {
                subscription.Handle(message);
            }
        }

        private IEventSubscription Add(IEventSubscription subscription)
        {
            lock (_Sync)
            {
                _Subscriptions.Add(subscription);
            }

            return subscription;
        }
    }
}
