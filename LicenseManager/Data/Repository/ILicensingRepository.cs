using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Jalvalix.Licensing.Repository
{
    /// <summary>
    /// Keeps products with their editions, versions and issued licences.
    /// </summary>
    public interface ILicensingRepository
    {
        /// <summary>
        /// The stored entities of type T that match; they are tracked from then on.
        /// </summary>
        IEnumerable<T> Find<T>(Func<T, bool> predicate) where T : class;

        /// <summary>
        /// The collection of entities of type T that this repository shows: Add puts new ones in
        /// it, and callers add what they found.
        /// </summary>
        ObservableCollection<T> GetLocalObservable<T>() where T : class;

        /// <summary>
        /// Tracks a new entity, so that SaveChanges stores it.
        /// </summary>
        void Add<T>(T entity) where T : class;

        bool IsTracking(object entity);

        /// <summary>
        /// Stores every tracked product with its editions, versions and licences, then raises Saved.
        /// </summary>
        void SaveChanges();

        event EventHandler Saved;
    }
}
