/*
 * Declares the main client contract: connecting and disconnecting, and exposing configuration,
 * management and instrumentation facets. It also covers creating, modifying, deleting, reading,
 * listing and counting custom objects within a data set, subscribing to their events, finding
 * schemas and reading server information. Connection state is exposed as a property paired with a
 * change event. Most operations come in blocking and Task-returning pairs with a
 * millisecondsTimeout defaulting to 15000.
 */
using System;
using System.Threading.Tasks;
using VALRAVIA.RIS.Networking;
using VALRAVIA.RIS.Sdk.Logging;
using VALRAVIA.RIS.Sdk.Subscriptions;
using VALRAVIA.RIS.Sdk.Subscriptions.CustomObjects;
using VALRAVIA.RIS.Sdk.Types;

namespace VALRAVIA.RIS.Sdk
{
    public interface IRisServerSdk : IDisposable
    {
        IConfiguration Configuration { get; }
        
        IManagement Management { get; }
        
        IInstrumentation Instrumentation { get; }
        
        RisConnectionState ConnectionState { get; }
        
        event EventHandler<RisConnectionStateChangedEventArgs> ConnectionStateChanged;
        
        /// <summary>
        /// Connect uses its own connectionTimeoutMs, defaulting to 30000, instead of the 15000
        /// millisecondsTimeout used elsewhere. Encryption defaults to EncryptionMethod.None, and
        /// clientInformation is optional.
        /// </summary>
        void Connect(string networkAddress, string username, string password, EncryptionMethod encryptionMethod = EncryptionMethod.None, ClientInformation clientInformation = null, int connectionTimeoutMs = 30000);

        Task ConnectAsync(string networkAddress, string username, string password, EncryptionMethod encryptionMethod = EncryptionMethod.None, ClientInformation clientInformation = null, int connectionTimeoutMs = 30000);

        void Disconnect();
        
        /// <summary>
        /// Custom objects are addressed by an object identifier plus a dataSetIdentifier. Create
        /// and modify take the type from TObject, while delete needs an explicit Type because it is
        /// given no object.
        /// </summary>
        void CreateCustomObject<TObject>(string identifier, string dataSetIdentifier, TObject obj, int millisecondsTimeout = 15000);

        Task CreateCustomObjectAsync<TObject>(string identifier, string dataSetIdentifier, TObject obj, int millisecondsTimeout = 15000);

        void ModifyCustomObject<TObject>(string identifier, string dataSetIdentifier, TObject obj, int millisecondsTimeout = 15000);
        
        Task ModifyCustomObjectAsync<TObject>(string identifier, string dataSetIdentifier, TObject obj, int millisecondsTimeout = 15000);

        void DeleteCustomObject(string identifier, string dataSetIdentifier, Type type, int millisecondsTimeout = 15000);

        Task DeleteCustomObjectAsync(string identifier, string dataSetIdentifier, Type type, int millisecondsTimeout = 15000);

        T GetCustomObject<T>(string identifier, string dataSetIdentifier, int millisecondsTimeout = 15000);

        Task<T> GetCustomObjectAsync<T>(string identifier, string dataSetIdentifier, int millisecondsTimeout = 15000);

        /// <summary>
        /// Type names come back as strings. The string-typed GetCustomObjects and
        /// CountCustomObjects overloads accept such a name where no CLR type is at hand, and they
        /// return CustomObject&lt;object&gt;.
        /// </summary>
        string[] GetCustomObjectTypeNames(string dataSetIdentifier, int millisecondsTimeout = 15000);

        Task<string[]> GetCustomObjectTypeNamesAsync(string dataSetIdentifier, int millisecondsTimeout = 15000);

        /// <summary>
        /// Results are fetched in pages, given a starting sequence number and a maximum count per
        /// call.
        /// </summary>
        CustomObject<T>[] GetCustomObjects<T>(string dataSetIdentifier, long fromSequenceNumber, int maxResults, int millisecondsTimeout = 15000);

        Task<CustomObject<T>[]> GetCustomObjectsAsync<T>(string dataSetIdentifier, long fromSequenceNumber, int maxResults, int millisecondsTimeout = 15000);

        CustomObject<object>[] GetCustomObjects(string dataSetIdentifier, string type, long fromSequenceNumber, int maxResults, int millisecondsTimeout = 15000);
        
        Task<CustomObject<object>[]> GetCustomObjectsAsync(string dataSetIdentifier, string type, long fromSequenceNumber, int maxResults, int millisecondsTimeout = 15000);

        long CountCustomObjects<T>(string dataSetIdentifier, int millisecondsTimeout = 15000);

        Task<long> CountCustomObjectsAsync<T>(string dataSetIdentifier, int millisecondsTimeout = 15000);

        long CountCustomObjects(string dataSetIdentifier, string type, int millisecondsTimeout = 15000);

        Task<long> CountCustomObjectsAsync(string dataSetIdentifier, string type, int millisecondsTimeout = 15000);

        /// <summary>
        /// Subscribe returns the IEventSubscription handle that Unsubscribe later needs, alongside
        /// its timeout. The callback receives CustomObjectEventSubscriptionCallbackArgs&lt;T&gt;
        /// for the chosen CustomObjectEventKind.
        /// </summary>
        IEventSubscription Subscribe<T>(string dataSetIdentifier, CustomObjectEventKind eventKind, Action<CustomObjectEventSubscriptionCallbackArgs<T>> callback, int millisecondsTimeout = 15000);
        
        Task<IEventSubscription> SubscribeAsync<T>(string dataSetIdentifier, CustomObjectEventKind eventKind, Action<CustomObjectEventSubscriptionCallbackArgs<T>> callback, int millisecondsTimeout = 15000);

        void Unsubscribe(IEventSubscription subscription, int millisecondsTimeout = 15000);
        
        Task UnsubscribeAsync(IEventSubscription subscription, int millisecondsTimeout = 15000);
        
        /// <summary>
        /// Schema lookup accepts the type as T or as a Type; only the async form also accepts a
        /// type name string.
        /// </summary>
        string FindSchema<T>(string datasetIdentifier, int millisecondsTimeout = 15000);

        string FindSchema(string datasetIdentifier, Type type, int millisecondsTimeout = 15000);

        Task<string> FindSchemaAsync<T>(string datasetIdentifier, int millisecondsTimeout = 15000);

        Task<string> FindSchemaAsync(string datasetIdentifier, Type type, int millisecondsTimeout = 15000);

        Task<string> FindSchemaAsync(string datasetIdentifier, string typeName, int millisecondsTimeout = 15000);

        /// <summary>
        /// Using takes an ILogger and returns IRisServerSdk, so attaching a logger can be chained
        /// with other calls.
        /// </summary>
        IRisServerSdk Using(ILogger logger);

        ServerInformation GetServerInformation(int millisecondsTimeout = 15000);

        Task<ServerInformation> GetServerInformationAsync(int millisecondsTimeout = 15000);
    }
}
