using System;
using Google.Protobuf;
using Newtonsoft.Json;
using VALRAVIA.RIS.Protocol.v1;

namespace VALRAVIA.RIS.Sdk.Subscriptions.CustomObjects
{
    /// <summary>
    /// One callback for one kind of event on the custom objects of type T in one data set. The
    /// server names the type by its simple name, as the SDK sends it.
    /// </summary>
    internal class CustomObjectEventSubscription<T> : ICustomObjectEventSubscription
    {
        private readonly Action<CustomObjectEventSubscriptionCallbackArgs<T>> _Callback;

        public CustomObjectEventSubscription(string dataSetIdentifier, CustomObjectEventKind eventKind,
            Action<CustomObjectEventSubscriptionCallbackArgs<T>> callback)
        {
            DataSetIdentifier = dataSetIdentifier;
            EventKind = eventKind;
            _Callback = callback;
        }

        public string DataSetIdentifier { get; }

        public string CustomObjectTypeName => typeof(T).Name;

        public CustomObjectEventKind EventKind { get; }

        public bool Handles(string dataSetIdentifier, string customObjectTypeName, EventKind eventKind)
        {
            return dataSetIdentifier == DataSetIdentifier && customObjectTypeName == CustomObjectTypeName &&
                   eventKind == EventKind;
        }

        public void Handle(IMessage message)
        {
            switch (message)
            {
                case CustomObjectCreatedEvent created:
                    Callback(created.Identifier, JsonConvert.DeserializeObject<T>(created.ObjectJson));
                    break;
                case CustomObjectModifiedEvent modified:
                    Callback(modified.Identifier, JsonConvert.DeserializeObject<T>(modified.ObjectJson));
                    break;
                case CustomObjectDeletedEvent deleted:
                    Callback(deleted.Identifier, default);
                    break;
            }
        }

        private void Callback(string identifier, T customObject)
        {
            _Callback(new CustomObjectEventSubscriptionCallbackArgs<T>
            {
                CustomObjectIdentifier = identifier,
                CustomObject = customObject
            });
        }
    }
}
