using System;
using System.Collections.Generic;
using JetBrains.Annotations; // Used for color coding with ReSharper

//------------------------------------------------------------------------------
namespace FastVSL.Core.Data
//------------------------------------------------------------------------------
{
    #region Interface of a data container

    /// <summary>
    /// A keyed store of values. An entry is identified by its type and its key; a null (default)
    /// key is the "single instance" entry of a type. The short forms (Get&lt;T&gt;(), Put(value),
    /// Put(value, key) ...) are extension methods, see <see cref="FastVSL.ContainerExtension"/>.
    /// </summary>
    public interface IContainer
    //------------------------------------------------------------------------------
    {
        /// <summary>
        /// Asked to supply a model the container does not hold.
        /// </summary>
        [CanBeNull]
        IContainerDelegate Delegate { get; set; }

        /// <summary>
        /// Listeners of this container's changes. Notifications arrive on the main thread.
        /// </summary>
        [NotNull]
        ISubscriberManager SubscriberManager { get; }

        /// <summary>
        /// Whether an entry exists: the memory cache first, then the storage unless localCacheOnly.
        /// </summary>
        bool Contains<TKey>([CanBeNull] TKey key, bool localCacheOnly, [NotNull] Type type);

        /// <summary>
        /// Drops the memory cache only; stored entries stay.
        /// </summary>
        void ClearCache();

        /// <summary>
        /// Drops the memory cache and deletes every stored entry.
        /// </summary>
        void ClearAll();

        /// <summary>
        /// Stores the value at once and notifies ObjectWasAdded or ObjectWasModified.
        /// </summary>
        void Put<TKey, TValue>(TValue value, [CanBeNull] TKey key, [NotNull] Type type);

        /// <summary>
        /// Reads an entry; throws when there is none.
        /// </summary>
        TValue Get<TKey, TValue>([CanBeNull] TKey key, [NotNull] Type type);

        /// <summary>
        /// Deletes the entry of type TValue and notifies ObjectWasRemoved.
        /// </summary>
        void Remove<TKey, TValue>([CanBeNull] TKey key = default(TKey));

        /// <summary>
        /// The keys stored for the type.
        /// </summary>
        [NotNull]
        IEnumerable<TKey> Query<TKey, TQuery>([NotNull] Type type, [CanBeNull] TQuery query = default(TQuery));
    } //End of interface
    #endregion
} //End of namespace
