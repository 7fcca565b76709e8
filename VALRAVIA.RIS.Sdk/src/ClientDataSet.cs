/*
 * Gives typed access to the custom objects of one server data set, chosen by its identifier, with
 * one custom object set kept per CLR type. A type must first go through Synchronize or
 * SynchronizeAsync. That builds its set through the builder, hooks up its events, synchronizes it
 * and stores it in the map. Create, Modify and Delete throw ArgumentException for a type that has
 * not gone through this step. All and GetCustomObject return empty or default instead. Created,
 * modified and deleted events from every set are raised again through this class's own events.
 * When the SDK connection reports Resynchronizing, every stored set resynchronizes in parallel,
 * and Resynchronized is raised afterwards.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using VALRAVIA.RIS.Networking;
using VALRAVIA.RIS.Sdk.Data;
using VALRAVIA.RIS.Sdk.ErrorHandling;
using VALRAVIA.RIS.Sdk.Types;

namespace VALRAVIA.RIS.Sdk
{
    public class ClientDataSet : IClientDataSet
    {
        /// <summary>
        /// Compared with DataSet.Identifier in GetDataSet and GetDataSetAsync, and handed to the
        /// default builder by the public constructor.
        /// </summary>
        private readonly string _DataSetId;

        private readonly IRisServerSdk _Sdk;

        private readonly ICustomObjectSetBuilder _CustomObjectSetBuilder;

        /// <summary>
        /// A type's set is added here only after its Synchronize call returns. While that call is
        /// still running, the type is already in _SynchronizedTypes, so writes pass the assertion
        /// but find no set and return without doing anything.
        /// </summary>
        private readonly ConcurrentDictionary<Type, IClientCustomObjectSet> _ClientCustomObjectSets =
            new ConcurrentDictionary<Type, IClientCustomObjectSet>();

        /// <summary>
        /// A type is added here before its set is built and synchronized, and removed again if
        /// building or synchronizing throws, so a later call for that type can try again.
        /// </summary>
        private readonly HashSet<Type> _SynchronizedTypes = new HashSet<Type>();

        /// <summary>
        /// Builds the default CustomObjectSetBuilder for the same SDK and data set identifier.
        /// </summary>
        public ClientDataSet(IRisServerSdk sdk, string dataSetId)
            : this(sdk, dataSetId, new CustomObjectSetBuilder(sdk, dataSetId))
        {
        }

        /// <summary>
        /// The builder can be supplied from inside the assembly. The subscription made here is what
        /// lets a server resynchronization reach the stored sets.
        /// </summary>
        internal ClientDataSet(IRisServerSdk sdk, string dataSetId, ICustomObjectSetBuilder customObjectSetBuilder)
        {
            _Sdk = sdk;
            _DataSetId = dataSetId;
            _CustomObjectSetBuilder = customObjectSetBuilder;

            _Sdk.ConnectionStateChanged += SdkOnConnectionStateChanged;
        }

        /// <summary>
        /// The finalizer runs the same teardown as Dispose, so the stored sets are disposed even if
        /// Dispose is never called.
        /// </summary>
        ~ClientDataSet()
        {
            Dispose(disposing: false);
        }

        public event CustomObjectEventHandler? OnCustomObjectCreated;

        public event CustomObjectEventHandler? OnCustomObjectModified;

        public event CustomObjectEventHandler? OnCustomObjectDeleted;

        public event EventHandler? Resynchronized;

        /// <summary>
        /// False when no type has been synchronized, because Any over an empty map is false.
        /// </summary>
        public bool IsSynchronizing => _ClientCustomObjectSets.Any(pair => pair.Value.IsSynchronizing);

        public void Dispose()
        {
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Fetches every data set from management and returns the first whose Identifier equals
        /// _DataSetId, or null when none matches.
        /// </summary>
        public async Task<DataSet?> GetDataSetAsync()
        {
            var dataSets = await _Sdk.Management.GetDataSetsAsync().ConfigureAwait(false);
            return dataSets.FirstOrDefault(dataset => dataset.Identifier == _DataSetId);
        }

        public DataSet? GetDataSet()
        {
            return _Sdk.Management.GetDataSets().FirstOrDefault(dataset => dataset.Identifier == _DataSetId);
        }

        public async Task ModifyAsync<TCustomObject>(string identifier, TCustomObject customObject)
        {
            // The set is chosen by the static type argument, not by the runtime type of
            // customObject. For example, a derived object passed as its base type goes to the base
            // type's set.
            var type = typeof(TCustomObject);
            AssertTypeIsSynchronized(type);

            if (_ClientCustomObjectSets.TryGetValue(
                    type,
                    out var clientCustomObjectSet)
                && clientCustomObjectSet is IClientCustomObjectSet<TCustomObject> customObjectSet)
            {
                await customObjectSet.ModifyAsync(identifier, customObject).ConfigureAwait(false);
            }
        }

        public void Synchronize<TCustomObject>()
        {
            var type = typeof(TCustomObject);
            // This also throws when another call for the same type is still building or
            // synchronizing, since the type is added before that work starts.
            if (_SynchronizedTypes.Contains(type))
            {
                throw new TypeAlreadySynchronizedException(type);
            }

            _SynchronizedTypes.Add(type);

            try
            {
                var customObjectSet = _CustomObjectSetBuilder.BuildCustomObjectSet<TCustomObject>();
                // Handlers are attached before the set synchronizes. The set reaches the map only
                // after Synchronize returns, so a set whose synchronization failed is never
                // reachable from this class.
                customObjectSet.CustomObjectCreated += CustomObjectSet_OnCustomObjectCreated;
                customObjectSet.CustomObjectModified += CustomObjectSet_OnCustomObjectModified;
                customObjectSet.CustomObjectDeleted += CustomObjectSet_OnCustomObjectDeleted;

                customObjectSet.Synchronize();

                _ClientCustomObjectSets.TryAdd(type, customObjectSet);
            }
            catch
            {
                _SynchronizedTypes.Remove(type);
                throw;
            }
        }

        /// <summary>
        /// Follows the same order as Synchronize, but awaits the set's asynchronous
        /// synchronization.
        /// </summary>
        public async Task SynchronizeAsync<TCustomObject>()
        {
            var type = typeof(TCustomObject);
            if (_SynchronizedTypes.Contains(type))
            {
                throw new TypeAlreadySynchronizedException(type);
            }

            _SynchronizedTypes.Add(type);

            try
            {
                var customObjectSet = _CustomObjectSetBuilder.BuildCustomObjectSet<TCustomObject>();
                customObjectSet.CustomObjectCreated += CustomObjectSet_OnCustomObjectCreated;
                customObjectSet.CustomObjectModified += CustomObjectSet_OnCustomObjectModified;
                customObjectSet.CustomObjectDeleted += CustomObjectSet_OnCustomObjectDeleted;

                await customObjectSet.SynchronizeAsync().ConfigureAwait(false);

                _ClientCustomObjectSets.TryAdd(type, customObjectSet);
            }
            catch
            {
                _SynchronizedTypes.Remove(type);
                throw;
            }
        }

        public IEnumerable<(string, TCustomObject)> All<TCustomObject>()
        {
            var type = typeof(TCustomObject);

            // The pattern check also rejects a stored set that does not implement the generic
            // interface for this exact type.
            if (_ClientCustomObjectSets.TryGetValue(type, out var customObjectSet)
                && customObjectSet is IClientCustomObjectSet<TCustomObject> set)
            {
                return set.All();
            }

            // No exception is thrown for a type that was never synchronized; callers get an empty
            // sequence.
            return Array.Empty<(string, TCustomObject)>();
        }

        /// <summary>
        /// Takes a runtime Type, so it goes through the non-generic set interface and needs no
        /// cast.
        /// </summary>
        public async Task DeleteAsync(string identifier, Type type)
        {
            AssertTypeIsSynchronized(type);

            if (_ClientCustomObjectSets.TryGetValue(
                type,
                out var clientCustomObjectSet))
            {
                await clientCustomObjectSet.DeleteAsync(identifier).ConfigureAwait(false);
            }
        }

        public TCustomObject? GetCustomObject<TCustomObject>(string identifier)
        {
            var type = typeof(TCustomObject);

            if (_ClientCustomObjectSets.TryGetValue(
                    type,
                    out var clientCustomObjectSet)
                && clientCustomObjectSet is IClientCustomObjectSet<TCustomObject> customObjectSet)
            {
                return customObjectSet.GetCustomObjectOrDefault(identifier);
            }

            // Returned both when the type was never synchronized and when the set has no object
            // for the identifier, so callers cannot tell the two apart.
            return default;
        }

        public void Create<TCustomObject>(string identifier, TCustomObject customObject)
        {
            var type = typeof(TCustomObject);
            AssertTypeIsSynchronized(type);

            if (_ClientCustomObjectSets.TryGetValue(type,
                out var clientCustomObjectSet)
                && clientCustomObjectSet is IClientCustomObjectSet<TCustomObject> customObjectSet)
            {
                customObjectSet.Create(identifier, customObject);
            }
        }

        public async Task CreateAsync<TCustomObject>(string identifier, TCustomObject customObject)
        {
            var type = typeof(TCustomObject);
            AssertTypeIsSynchronized(type);

            if (_ClientCustomObjectSets.TryGetValue(type,
                out var clientCustomObjectSet)
                && clientCustomObjectSet is IClientCustomObjectSet<TCustomObject> customObjectSet)
            {
                await customObjectSet.CreateAsync(identifier, customObject).ConfigureAwait(false);
            }
        }

        public void Modify<TCustomObject>(string identifier, TCustomObject customObject)
        {
            var type = typeof(TCustomObject);
            AssertTypeIsSynchronized(type);

            if (_ClientCustomObjectSets.TryGetValue(type,
                out var clientCustomObjectSet)
                && clientCustomObjectSet is IClientCustomObjectSet<TCustomObject> customObjectSet)
            {
                customObjectSet.Modify(identifier, customObject);
            }
        }

        public void Delete(string identifier, Type type)
        {
            AssertTypeIsSynchronized(type);
            if (_ClientCustomObjectSets.TryGetValue(
                type,
                out var clientCustomObjectSet))
            {
                clientCustomObjectSet.Delete(identifier);
            }
        }

        private void SdkOnConnectionStateChanged(object sender, RisConnectionStateChangedEventArgs e)
        {
            // Every other connection state is ignored here.
            if (e.State == RisConnectionState.Resynchronizing)
            {
                Resynchronize();
            }
        }

        /// <summary>
        /// The disposing flag is not read, so Dispose and the finalizer take the same path.
        /// _SynchronizedTypes is not cleared, so a later Synchronize for an earlier type throws
        /// TypeAlreadySynchronizedException.
        /// </summary>
        private void Dispose(bool disposing)
        {
            foreach (var pair in _ClientCustomObjectSets)
            {
                pair.Value.Dispose();
            }

            _ClientCustomObjectSets.Clear();
        }

        private void Resynchronize()
        {
            // Parallel.ForEach blocks the thread that raised ConnectionStateChanged until every
            // set has resynchronized. If any set throws, an AggregateException propagates and
            // Resynchronized is not raised.
            Parallel.ForEach(
                _ClientCustomObjectSets,
                clientCustomObjectSet =>
                {
                    clientCustomObjectSet.Value.Resynchronize();
                });

            Resynchronized?.Invoke(this, EventArgs.Empty);
        }

        private void CustomObjectSet_OnCustomObjectDeleted(string identifier, Type type, object customObject)
        {
            // The identifier, type and object from the set are passed on unchanged. Nothing
            // happens when there are no subscribers.
            OnCustomObjectDeleted?.Invoke(identifier, type, customObject);
        }

        private void CustomObjectSet_OnCustomObjectModified(string identifier, Type type, object customObject)
        {
            OnCustomObjectModified?.Invoke(identifier, type, customObject);
        }

        private void CustomObjectSet_OnCustomObjectCreated(string identifier, Type type, object customObject)
        {
            OnCustomObjectCreated?.Invoke(identifier, type, customObject);
        }

        private void AssertTypeIsSynchronized(Type type)
        {
            // Only registration is checked, not whether the set already exists in
            // _ClientCustomObjectSets.
            if (!_SynchronizedTypes.Contains(type))
            {
                throw new ArgumentException(
                    $"Type {type.Name} is not synchronized. Please invoke Synchronize<{type.Name}>() first be executing this operation.");
            }
        }
    }
}
