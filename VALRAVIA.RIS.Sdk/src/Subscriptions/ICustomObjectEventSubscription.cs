/*
 * Extends IEventSubscription with the data set, type name and event kind it targets. It adds a
 * Handles check that takes a data set, a type name and an EventKind.
 */
using VALRAVIA.RIS.Sdk.Subscriptions.CustomObjects;

namespace VALRAVIA.RIS.Sdk.Subscriptions
{
    interface ICustomObjectEventSubscription : IEventSubscription
    {
        string DataSetIdentifier { get; }

        string CustomObjectTypeName { get; }

        CustomObjectEventKind EventKind { get; }

        bool Handles(string dataSetIdentifier, string customObjectTypeName, EventKind eventKind);
    }
}
