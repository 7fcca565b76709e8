/*
 * Declares untyped and typed protobuf event subscriptions. The typed one narrows Handle to T, and
 * the callback arguments carry a settable ConnectionTrackingEventKind.
 */
using Google.Protobuf;
using VALRAVIA.RIS.Sdk.Subscriptions.ConnectionTracking;

namespace VALRAVIA.RIS.Sdk.Subscriptions
{
    public interface IEventSubscription
    {
        void Handle(IMessage message);
    }

    public interface IEventSubscriptionCallbackArgs
    {
        ConnectionTrackingEventKind Kind { get; set; }
    }

    interface IEventSubscription<in T> : IEventSubscription where T: IMessage
    {
        void Handle(T message);
    }
}
