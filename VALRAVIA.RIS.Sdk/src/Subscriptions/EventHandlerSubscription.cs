using Google.Protobuf;

namespace VALRAVIA.RIS.Sdk.Subscriptions
{
    /// <summary>
    /// Subscribes one event handler to the messages of its type; other messages are passed over.
    /// </summary>
    internal class EventHandlerSubscription<T> : IEventSubscription<T> where T : IMessage
    {
        private readonly IEventHandler<T> _Handler;

        public EventHandlerSubscription(IEventHandler<T> handler)
        {
            _Handler = handler;
        }

        public void Handle(T message)
        {
            _Handler.Handle(message);
        }

        public void Handle(IMessage message)
        {
            if (message is T typedMessage)
            {
                Handle(typedMessage);
            }
        }
    }
}
