namespace VALRAVIA.RIS.Sdk.Subscriptions.CustomObjects
{
    /// <summary>
    /// Passed to a custom object callback. CustomObject is null (the default of T) for a delete.
    /// </summary>
    public class CustomObjectEventSubscriptionCallbackArgs<T>
    {
        public string CustomObjectIdentifier { get; set; }

        public T CustomObject { get; set; }
    }
}
