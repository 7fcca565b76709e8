/*
 * Declares the internal contract for a typed set of custom objects. A non-generic base offers
 * deletion by identifier, synchronization, resynchronization and change events, and a generic
 * layer adds typed listing, lookup, creation and modification. Every mutating and synchronizing
 * operation comes as a blocking and a Task-returning pair.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using VALRAVIA.RIS.Sdk.Subscriptions;

namespace VALRAVIA.RIS.Sdk.Data
{
	internal interface IClientCustomObjectSet : IDisposable
	{
	    bool IsSynchronizing { get; set; }

        void Delete(string identifier);

		Task DeleteAsync(string identifier);

		void Synchronize();

		Task SynchronizeAsync();

		void Resynchronize();

		Task ResynchronizeAsync();

        event CustomObjectEventHandler CustomObjectCreated;

        event CustomObjectEventHandler CustomObjectDeleted;

        event CustomObjectEventHandler CustomObjectModified;
    }

	internal interface IClientCustomObjectSet<T> : IClientCustomObjectSet
	{
        IEnumerable<(string, T)> All();

		void Create(string identifier, T customObject);

		Task CreateAsync(string identifier, T customObject);

		T GetCustomObjectOrDefault(string identifier);

		void Modify(string identifier, T customObject);

		Task ModifyAsync(string identifier, T customObject);
	}
}
