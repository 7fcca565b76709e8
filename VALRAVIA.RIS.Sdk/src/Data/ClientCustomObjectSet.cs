/*
 * Keeps an in-memory copy of the custom objects of one type in one data set, and keeps that copy
 * in step with the server. Writes go through IRisServerSdk first and update the dictionary only
 * after that call returns, so a failed server call leaves the copy unchanged. Synchronize
 * subscribes to created, modified and deleted events and then pages every object into the
 * dictionary. While the flag is set, reads and writes throw and incoming events are queued;
 * EndSynchronization replays that queue after the bulk load. Events received afterwards update the
 * dictionary directly and raise the matching public event.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using VALRAVIA.RIS.Networking;
using VALRAVIA.RIS.Sdk.ErrorHandling;
using VALRAVIA.RIS.Sdk.Subscriptions;
using VALRAVIA.RIS.Sdk.Subscriptions.CustomObjects;
using VALRAVIA.RIS.Sdk.Types;

namespace VALRAVIA.RIS.Sdk.Data
{
    internal class ClientCustomObjectSet<T> : IClientCustomObjectSet<T>
    {
        /// <summary>
        /// Number of objects requested per call. A data set of 600 objects is fetched in calls
        /// returning 250, 250, 100 and then an empty batch that ends the loop, four calls in all.
        /// </summary>
        internal const int SynchronizationBatchSize = 250;

        readonly string _DataSetId;
        readonly IRisServerSdk _Sdk;
        readonly Type _Type = typeof(T);
        /// <summary>
        /// Maps identifier to object. It is concurrent because event callbacks, the parallel bulk
        /// load and caller methods can write to it from different threads.
        /// </summary>
        readonly ConcurrentDictionary<string, T> _Cache = new ConcurrentDictionary<string, T>();
        /// <summary>
        /// Holds events that arrive while IsSynchronizing is set, in arrival order. Only
        /// ProcessPublishedCachedEvents drains it.
        /// </summary>
        readonly ConcurrentQueue<(string Identifier, T CustomObject)> _PublishedEventCache = new ConcurrentQueue<(string Identifier, T CustomObject)>();
        /// <summary>
        /// Holds the subscriptions made by Synchronize, so that disposal can unsubscribe them.
        /// </summary>
        readonly List<IEventSubscription> _Subscriptions = new List<IEventSubscription>();
        /// <summary>
        /// Taken by the callbacks to check the flag and queue, and by synchronization to reset the
        /// flag and drain the queue, so no event is queued after the drain.
        /// </summary>
        readonly object _Sync = new object();

        public ClientCustomObjectSet(IRisServerSdk sdk, string dataSetId)
        {
            _Sdk = sdk;
            _DataSetId = dataSetId;
        }

        /// <summary>
        /// Also unsubscribes when the set is collected without Dispose having been called.
        /// </summary>
        ~ClientCustomObjectSet()
        {
            Dispose(false);
        }

        public event CustomObjectEventHandler CustomObjectCreated;

        public event CustomObjectEventHandler CustomObjectDeleted;

        public event CustomObjectEventHandler CustomObjectModified;

        /// <summary>
        /// Set by the synchronize methods and cleared in EndSynchronization. While it is true,
        /// every public read and write throws TypeIsSynchronizingException. The setter is public,
        /// so outside code can also change it.
        /// </summary>
        public bool IsSynchronizing { get; set; }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Because this is an iterator, the IsSynchronizing check runs when enumeration starts, not
        /// when All is called. Enumerating the concurrent dictionary takes no lock, so writes made
        /// during enumeration may or may not be seen.
        /// </summary>
        public IEnumerable<(string, T)> All()
        {
            if (IsSynchronizing)
            {
                throw new TypeIsSynchronizingException(_Type);
            }

            foreach (var customObject in _Cache)
            {
                yield return (customObject.Key, customObject.Value);
            }
        }

        public void Create(string identifier, T customObject)
        {
            if (IsSynchronizing)
            {
                throw new TypeIsSynchronizingException(_Type);
            }

            // The server call comes first, so if it throws, the dictionary is not touched.
            _Sdk.CreateCustomObject(identifier, _DataSetId, customObject);
            Cache(identifier, customObject);
        }

        public async Task CreateAsync(string identifier, T customObject)
        {
            if (IsSynchronizing)
            {
                throw new TypeIsSynchronizingException(_Type);
            }

            await _Sdk.CreateCustomObjectAsync(identifier, _DataSetId, customObject).ConfigureAwait(false);
            Cache(identifier, customObject);
        }

        public void Modify(string identifier, T customObject)
        {
            if (IsSynchronizing)
            {
                throw new TypeIsSynchronizingException(typeof(T));
            }

            _Sdk.ModifyCustomObject(identifier, _DataSetId, customObject);
            Cache(identifier, customObject);
        }

        public async Task ModifyAsync(string identifier, T customObject)
        {
            if (IsSynchronizing)
            {
                throw new TypeIsSynchronizingException(typeof(T));
            }

            await _Sdk.ModifyCustomObjectAsync(identifier, _DataSetId, customObject).ConfigureAwait(false);
            Cache(identifier, customObject);
        }

        public void Delete(string identifier)
        {
            if (IsSynchronizing)
            {
                throw new TypeIsSynchronizingException(typeof(T));
            }

            // If the server call throws, the object stays in the dictionary.
            _Sdk.DeleteCustomObject(identifier, _DataSetId, _Type);
            RemoveFromCache(identifier);
        }

        public async Task DeleteAsync(string identifier)
        {
            if (IsSynchronizing)
            {
                throw new TypeIsSynchronizingException(typeof(T));
            }

            await _Sdk.DeleteCustomObjectAsync(identifier, _DataSetId, _Type).ConfigureAwait(false);
            RemoveFromCache(identifier);
        }

        /// <summary>
        /// Returns default(T) for an unknown identifier, which is null for reference types. A
        /// stored default value therefore looks the same as a missing one.
        /// </summary>
        public T GetCustomObjectOrDefault(string identifier)
        {
            if (IsSynchronizing)
            {
                throw new TypeIsSynchronizingException(typeof(T));
            }

            if (!_Cache.TryGetValue(identifier, out var customObject))
            {
                return default;
            }

            return customObject;
        }

        public void Resynchronize()
        {
            // Unlike Synchronize, this adds no subscriptions and only reloads the dictionary.
            // Events reach it only if Synchronize subscribed earlier.
            IsSynchronizing = true;

            try
            {
                // Clearing first removes objects deleted on the server, but the set stays empty
                // until retrieval ends, and after a failed retrieval.
                _Cache.Clear();
                var customObjects = RetrieveAllCustomObjects();
                Cache(customObjects);
            }
            finally
            {
                EndSynchronization();
            }
        }

        public async Task ResynchronizeAsync()
        {
            IsSynchronizing = true;

            try
            {
                // Follows the same order as Resynchronize: clear, page in every object, then
                // replay the queued events.
                _Cache.Clear();
                var customObjects = await RetrieveAllCustomObjectsAsync().ConfigureAwait(false);
                Cache(customObjects);
            }
            finally
            {
                EndSynchronization();
            }
        }

        public void Synchronize()
        {
            IsSynchronizing = true;

            try
            {
                // Subscribing before retrieval means a change made while pages are loading is
                // queued rather than missed. Each call adds three entries to the subscription
                // list.
                _Subscriptions.Add(_Sdk.Subscribe<T>(_DataSetId, CustomObjectEventKind.Created, CustomObjectCreatedCallback));
                _Subscriptions.Add(_Sdk.Subscribe<T>(_DataSetId, CustomObjectEventKind.Modified, CustomObjectModifiedCallback));
                _Subscriptions.Add(_Sdk.Subscribe<T>(_DataSetId, CustomObjectEventKind.Deleted, CustomObjectDeletedCallback));

                var customObjects = RetrieveAllCustomObjects();
                Cache(customObjects);
            }
            finally
            {
                EndSynchronization();
            }
        }

        public async Task SynchronizeAsync()
        {
            IsSynchronizing = true;

            try
            {
                // Follows the same order as Synchronize, awaiting each subscription before making
                // the next.
                _Subscriptions.Add(await _Sdk.SubscribeAsync<T>(_DataSetId, CustomObjectEventKind.Created, CustomObjectCreatedCallback).ConfigureAwait(false));
                _Subscriptions.Add(await _Sdk.SubscribeAsync<T>(_DataSetId, CustomObjectEventKind.Modified, CustomObjectModifiedCallback).ConfigureAwait(false));
                _Subscriptions.Add(await _Sdk.SubscribeAsync<T>(_DataSetId, CustomObjectEventKind.Deleted, CustomObjectDeletedCallback).ConfigureAwait(false));

                var customObjects = await RetrieveAllCustomObjectsAsync().ConfigureAwait(false);
                Cache(customObjects);
            }
            finally
            {
                EndSynchronization();
            }
        }

        /// <summary>
        /// Dispose implementation.
        /// </summary>
        /// <param name="disposing">Indicates whether Dispose() has been called.</param>
        protected virtual void Dispose(bool disposing)
        {
            // Runs on both the Dispose path and the finalizer path; the disposing flag is not
            // used.
            UnsubscribeAllSubscriptions();
        }

        private void UnsubscribeAllSubscriptions()
        {
            // Nothing is unsubscribed unless the connection is streaming.
            if (_Sdk.ConnectionState != RisConnectionState.Streaming)
            {
                return;
            }

            foreach (var eventSubscription in _Subscriptions)
            {
                _Sdk.Unsubscribe(eventSubscription);
            }
        }

        private void CustomObjectCreatedCallback(CustomObjectEventSubscriptionCallbackArgs<T> args)
        {
            // The flag is read under the lock, so this check cannot interleave with
            // EndSynchronization resetting it and draining the queue. Caching and raising the
            // event happen outside the lock.
            lock (_Sync)
            {
                if (IsSynchronizing)
                {
                    _PublishedEventCache.Enqueue((args.CustomObjectIdentifier, args.CustomObject));
                    return;
                }
            }

            Cache(args.CustomObjectIdentifier, args.CustomObject);

            // Queued events replayed later update the dictionary but raise no public event. Only
            // events received after synchronization ends reach subscribers.
            CustomObjectCreated?.Invoke(args.CustomObjectIdentifier, _Type, args.CustomObject);
        }

        private void CustomObjectModifiedCallback(CustomObjectEventSubscriptionCallbackArgs<T> args)
        {
            lock (_Sync)
            {
                if (IsSynchronizing)
                {
                    _PublishedEventCache.Enqueue((args.CustomObjectIdentifier, args.CustomObject));
                    return;
                }
            }

            Cache(args.CustomObjectIdentifier, args.CustomObject);

            CustomObjectModified?.Invoke(args.CustomObjectIdentifier, _Type, args.CustomObject);
        }

        private void CustomObjectDeletedCallback(CustomObjectEventSubscriptionCallbackArgs<T> args)
        {
            lock (_Sync)
            {
                if (IsSynchronizing)
                {
                    _PublishedEventCache.Enqueue((args.CustomObjectIdentifier, args.CustomObject));
                    return;
                }
            }

            // The handler receives the object removed from the dictionary, or default(T) if the
            // identifier was not cached, rather than the object carried by the event.
            _Cache.TryRemove(args.CustomObjectIdentifier, out var customObject);

            CustomObjectDeleted?.Invoke(args.CustomObjectIdentifier, _Type, customObject);
        }

        private IEnumerable<CustomObject<T>> RetrieveAllCustomObjects()
        {
            var result = new List<CustomObject<T>>();
            // Paging starts at sequence number 0. Each later request passes the sequence number of
            // the last object received, and the loop stops on the first empty batch.
            long lastSequenceNumber = 0;

            CustomObject<T>[] customObjects;
            do
            {
                customObjects = _Sdk.GetCustomObjects<T>(_DataSetId, lastSequenceNumber, SynchronizationBatchSize);

                result.AddRange(customObjects);

                if (customObjects.Any())
                {
                    lastSequenceNumber = customObjects.Last().SequenceNumber;
                }
            } while (customObjects.Any());

            return result;
        }

        private async Task<IEnumerable<CustomObject<T>>> RetrieveAllCustomObjectsAsync()
        {
            var customObjects = new List<CustomObject<T>>();
            long lastSequenceNumber = 0;

            CustomObject<T>[] batch;
            do
            {
                batch = await _Sdk.GetCustomObjectsAsync<T>(_DataSetId, lastSequenceNumber, SynchronizationBatchSize).ConfigureAwait(false);

                customObjects.AddRange(batch);

                if (batch.Any())
                {
                    lastSequenceNumber = batch.Last().SequenceNumber;
                }
            } while (batch.Any());

            return customObjects;
        }

        /// <summary>
        /// Resets the flag, also when retrieval threw, so the set stays usable and the exception
        /// still reaches the caller. Queued events are then replayed after the bulk load, so
        /// changes made during retrieval overwrite the snapshot.
        /// </summary>
        private void EndSynchronization()
        {
            lock (_Sync)
            {
                IsSynchronizing = false;
                ProcessPublishedCachedEvents();
            }
        }

        private void ProcessPublishedCachedEvents()
        {
            // Entries are applied in arrival order, so for a given identifier the last queued
            // event decides the final value.
            while (_PublishedEventCache.TryDequeue(out var publishedEvent))
            {
                // Replay treats an entry as a removal only when its object is null; otherwise the
                // object is stored.
                if (publishedEvent.CustomObject is null)
                {
                    RemoveFromCache(publishedEvent.Identifier);
                }
                else
                {
                    Cache(publishedEvent.Identifier, publishedEvent.CustomObject);
                }
            }
        }

        private void Cache(IEnumerable<CustomObject<T>> customObjects)
        {
            // The writes run in parallel and do not follow list order. If an identifier appears
            // more than once, which value remains is not determined.
            Parallel.ForEach(customObjects, customObject => { _Cache[customObject.ObjectIdentifier] = customObject.Object; });
        }

        private void Cache(string id, T customObject)
        {
            _Cache[id] = customObject;
        }

        private void RemoveFromCache(string id)
        {
            _Cache.TryRemove(id, out _);
        }
    }
}
