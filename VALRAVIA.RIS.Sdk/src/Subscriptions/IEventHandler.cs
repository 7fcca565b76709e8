/*
 * Declares a handler for a single protobuf message type, contravariant in T.
 */
using Google.Protobuf;

namespace VALRAVIA.RIS.Sdk.Subscriptions
{
    interface IEventHandler<in T> where T : IMessage
    {
        void Handle(T message);
    }
}
