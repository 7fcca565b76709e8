using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using VALRAVIA.RIS.Sdk.Subscriptions;
using VALRAVIA.RIS.Sdk.Types;

namespace VALRAVIA.RIS.Sdk
{
    /// <summary>
    /// Client-side copy of one data set whose objects are grouped by CLR type; the type argument on
    /// each member selects which object set is used.
    /// </summary>
    public interface IClientDataSet : IDisposable
    {
        /// <summary>
        /// Occurs when a client data set has been resynchronized. This might have been manually triggered by calling SynchronizeAsync, or it might have
        /// been triggered to resync as part of an automatic process.
        /// </summary>
        event EventHandler Resynchronized;

        /// <summary>
        /// Returns true if the local data set has scheduled synchronization that hasn't yet been completed.
        /// </summary>
        bool IsSynchronizing { get; }
        
        /// <summary>
        /// Yields identifier and object pairs held locally for the given type.
        /// </summary>
        IEnumerable<(string, TCustomObject)> All<TCustomObject>();

        void Create<TCustomObject>(string identifier, TCustomObject customObject);
        
        Task CreateAsync<TCustomObject>(string identifier, TCustomObject customObject);

        void Delete(string identifier, Type type);

        Task DeleteAsync(string identifier, Type type);

        /// <summary>
        /// Reads from the local copy rather than querying the server.
        /// </summary>
        TCustomObject GetCustomObject<TCustomObject>(string identifier);
        
        Task<DataSet> GetDataSetAsync();

        DataSet GetDataSet();

        void Modify<TCustomObject>(string identifier, TCustomObject customObject);

        Task ModifyAsync<TCustomObject>(string identifier, TCustomObject customObject);
        
        /// <summary>
        /// Synchronization is per object type, so each type used must be synchronized on its own.
        /// </summary>
        void Synchronize<TCustomObject>();

        Task SynchronizeAsync<TCustomObject>();
        
        event CustomObjectEventHandler OnCustomObjectCreated;

        event CustomObjectEventHandler OnCustomObjectDeleted;

        event CustomObjectEventHandler OnCustomObjectModified;
    }
}
