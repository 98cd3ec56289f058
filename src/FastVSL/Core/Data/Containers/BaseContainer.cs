using System;
using System.Collections;
using System.Collections.Generic;
using JetBrains.Annotations; // Used for color coding with ReSharper

//------------------------------------------------------------------------------
namespace FastVSL.Core.Data.Containers
//------------------------------------------------------------------------------
{
    #region Abstract class implementing IContainer interface

    /// <summary>
    /// Shared part of the containers: the memory cache, the delegate and the subscriber manager
    /// that sends the change notifications. Subclasses store the entries.
    /// </summary>
    public abstract class BaseContainer : IContainer
    //------------------------------------------------------------------------------
    {
        #region Protected Properties
        //------------------------------------------------------------------------------
        /// <summary>
        /// The values read or written, keyed by a boxed KeyValuePair&lt;Type, TKey&gt;. The indexer
        /// returns null for an absent key. Safe for several writers.
        /// </summary>
        [NotNull]
        protected Hashtable DataCache { get; } = Hashtable.Synchronized(new Hashtable());

        /// <summary>
        /// The values whose write is in progress, with the keys of DataCache. ClearCache keeps them
        /// in DataCache, so a read during the write does not meet a half-written file.
        /// </summary>
        [NotNull]
        protected Hashtable TemporaryCache { get; } = Hashtable.Synchronized(new Hashtable());
        #endregion

        #region External Methods
        //------------------------------------------------------------------------------
        /// <summary>
        /// Initializes a new instance of the <see cref="BaseContainer"/> class.
        /// </summary>
        //------------------------------------------------------------------------------
        protected BaseContainer()
        {
            SubscriberManager = new Detail.SubscriberManager();
        }
        #endregion

        #region IContainer Interface Implementation
        //------------------------------------------------------------------------------
        /// <inheritdoc />
        //------------------------------------------------------------------------------
        public IContainerDelegate Delegate { get; set; }

        //------------------------------------------------------------------------------
        /// <inheritdoc />
        //------------------------------------------------------------------------------
        public ISubscriberManager SubscriberManager { get; }

        //------------------------------------------------------------------------------
        /// <inheritdoc />
        //------------------------------------------------------------------------------
        public abstract bool Contains<TKey>(TKey key, bool localCacheOnly, Type type);

        //------------------------------------------------------------------------------
        /// <inheritdoc />
        //------------------------------------------------------------------------------
        public void ClearCache()
        {
            // Values being written stay cached until their write ends (see TemporaryCache).
            lock (TemporaryCache.SyncRoot)
            {
                DataCache.Clear();
                foreach (DictionaryEntry entry in TemporaryCache)
                {
                    DataCache[entry.Key] = entry.Value;
                }
            }
        }

        //------------------------------------------------------------------------------
        /// <inheritdoc />
        //------------------------------------------------------------------------------
        public virtual void ClearAll()
        {
            DataCache.Clear();
        }

        //------------------------------------------------------------------------------
        /// <inheritdoc />
        //------------------------------------------------------------------------------
        public abstract void Put<TKey, TValue>(TValue value, TKey key, Type type);

        //------------------------------------------------------------------------------
        /// <inheritdoc />
        //------------------------------------------------------------------------------
        public abstract TValue Get<TKey, TValue>(TKey key, Type type);

        //------------------------------------------------------------------------------
        /// <inheritdoc />
        //------------------------------------------------------------------------------
        public abstract void Remove<TKey, TValue>(TKey key = default(TKey));

        //------------------------------------------------------------------------------
        /// <inheritdoc />
        //------------------------------------------------------------------------------
        public abstract IEnumerable<TKey> Query<TKey, TQuery>(Type type, TQuery query = default(TQuery));
        #endregion
    } //End of class
    #endregion
} //End of namespace
