using VALRAVIA.RIS.Sdk.Subscriptions.ConnectionTracking;

namespace VALRAVIA.RIS.Sdk.Subscriptions
{
    /// <summary>
    /// Passed to a connection tracking callback: which event it was and the object it concerns.
    /// </summary>
    public class EventSubscriptionCallbackArgs<T> : IEventSubscriptionCallbackArgs
    {
        public ConnectionTrackingEventKind Kind { get; set; }

        public T Object { get; set; }
    }
}
